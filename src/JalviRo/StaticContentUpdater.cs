/*
 * Keeps the downloadable-content table fetched by one check request. Init sets the check address
 * and creates the single instance. GetAllStaticContentInfo posts to that address, keeps the answer
 * only when there is no error and a result, then raises StaticContentInfoCallback. Lookups read
 * "url" and "version" under a content name from whichever table was kept last.
 */
using static PList.PListContainer;

public partial class JalviRo
{
	/// <summary>
	/// Where the downloadable content (asset bundles) lies: the check answer maps each content name
	/// to its "url" and "version". Made once at the first start and kept across restarts.
	/// </summary>
	public class StaticContentUpdater
	{
		static StaticContentUpdater instance;
		static string checkUrl;
		/// <summary>
		/// Starts empty. A failed check leaves the previous table in place, so HasStaticContent
		/// stays true after a later failure.
		/// </summary>
		PListDict contents = new PListDict();

		public event NetworkOperationCallback StaticContentInfoCallback;

		public static void Init(string url)
		{
			if (instance != null)
				throw new System.ApplicationException("Already initialized!");
			checkUrl = url;
			instance = new StaticContentUpdater();
		}

		public static bool HasInstance()
		{
			return instance != null;
		}

		/// <summary>
		/// Leaves the instance alone; the next GetAllStaticContentInfo posts to the new address.
		/// </summary>
		public static void SetCheckUrl(string url)
		{
			checkUrl = url;
		}

		public static StaticContentUpdater Instance
		{
			get
			{
				if (instance == null)
					throw new System.ApplicationException("Not initialized!");
				return instance;
			}
		}

		public static bool UrlForSoftHandleError(string url)
		{
			return url == checkUrl;
		}

		public bool HasStaticContent()
		{
			return contents.Count > 0;
		}

		public void GetAllStaticContentInfo()
		{
			SendGS(checkUrl, (errDesc, result) =>
			{
				// The callback below runs on failure too, with contents unchanged.
				if (errDesc.ErrorCode == ErrorCodes.NoError && result != null)
					contents = result;
				if (StaticContentInfoCallback != null)
					StaticContentInfoCallback(errDesc);
			});
		}

		public string GetUrlByContentName(string name)
		{
			return Tools.GetPListString(Tools.GetPlistDict(contents, name), "url");
		}

		public int GetVersionByContentName(string name)
		{
			return Tools.GetPListInt(Tools.GetPlistDict(contents, name), "version");
		}
	}
}
