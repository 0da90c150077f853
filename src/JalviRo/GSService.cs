using System;
using static PList.PListContainer;

public partial class JalviRo
{
	/// <summary>
	/// Posts one request to url with the given name/value pairs. onAnswer gets the read answer, or
	/// the send-time error with no data.
	/// </summary>
	static void SendGS(string url, Action<GSErrorDescription, PListDict> onAnswer, params string[] fields)
	{
		GSErrorDescription errDesc;
		try
		{
			GSRequest request = GSRequest.CreateGSRequest(url, string.Empty);
			for (int i = 0; i + 1 < fields.Length; i += 2)
				request.AddPostData(fields[i], fields[i + 1]);
			errDesc = request.SendRequestAsync((requestUrl, errorDescription, data) =>
			{
				PListDict result;
				errorDescription = Tools.ReadPListTypeResultFromNetworkBytes(errorDescription, data, out result);
				onAnswer(errorDescription, result);
			});
		}
		catch (Exception exc)
		{
			errDesc = new GSErrorDescription(exc);
		}
		if (errDesc.ErrorCode != ErrorCodes.NoError)
			onAnswer(errDesc, null);
	}

	/// <summary> The unpacked *_b64_gzip_xml_data field, or null; a field that cannot be unpacked becomes the error. </summary>
	static byte[] UnpackField(ref GSErrorDescription errDesc, PListDict result, string key)
	{
		try
		{
			return Tools.UnpackNetworkData(Tools.GetPListString(result, key));
		}
		catch (Exception exc)
		{
			errDesc = new GSErrorDescription(exc);
			return null;
		}
	}

	/// <summary>
	/// Singleton client for one group of gs_api endpoints, built like Friends and PVP: Init once
	/// with the server's address, Reset before the next Init, Instance in between.
	/// </summary>
	public abstract class GSService<T> where T : GSService<T>, new()
	{
		static T instance;
		static string mainUrl;

		public static void Init(string mainPartUrl)
		{
			if (instance != null)
				throw new ApplicationException("Already initialized!");
			if (mainPartUrl == null)
				throw new ArgumentNullException("mainPartUrl");
			mainUrl = mainPartUrl;
			instance = new T();
		}

		public static void Reset()
		{
			instance = null;
		}

		public static T Instance
		{
			get
			{
				if (instance == null)
					throw new ApplicationException("Not initialized!");
				return instance;
			}
		}

		protected static string Url(string action)
		{
			return mainUrl + "gs_api/" + action;
		}

		protected static void Send(string action, Action<GSErrorDescription, PListDict> onAnswer, params string[] fields)
		{
			SendGS(Url(action), onAnswer, fields);
		}

		/// <summary> Answers of requests nobody waits for: only errors are logged. </summary>
		protected static void LogError(GSErrorDescription errDesc, PListDict result)
		{
			if (errDesc.ErrorCode != ErrorCodes.NoError)
				UnityEngine.Debug.LogError(typeof(T).Name + ": " + errDesc.ErrorCode + " " + errDesc.Message);
		}
	}
}
