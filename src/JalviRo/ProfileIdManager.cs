/*
 * Wraps four profile endpoints of a game server: previews of profiles by id, lookup of parent
 * links, merging source profiles into a parent, and a list of accounts outside statistics. Init
 * must run first, because it builds every endpoint URL from the root. Each public method stores
 * the caller's delegate in a static field and then sends an asynchronous POST. If sending fails at
 * once, the delegate is called with an empty result. Otherwise the matching response handler
 * parses the property-list reply and later calls the delegate on the main thread.
 */
using System;
using System.Collections.Generic;
using PList.PListPrimitives;
using static PList.PListContainer;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// Serializable so it can be rebuilt from the array of source and parent pairs that the get_parent
/// response carries.
/// </summary>
[Serializable]
public class ParentKey
{
	public ParentKey() { }
	public string source;
	public string parent;
}

public partial class JalviRo
{
	/// <summary>
	/// Holds one callback slot for each operation, so a second call of the same kind before the
	/// first reply comes back replaces the delegate, and both replies then go to the newer one.
	/// </summary>
	public static class ProfileIdManager
	{
		public delegate void GetProfilePreviewCallback(GSErrorDescription operationResult, List<PreviewProfile> preview);
		public delegate void GetProfileSubmittionCallback(GSErrorDescription operationResult, List<ParentKey> data);
		public delegate void PushProfileSubmittionCallback(GSErrorDescription operationResult, string resultId);
		public delegate void GetStatisticslessAccounts(GSErrorDescription operationResult, List<string> resultIds);

		private static string profilePreviewUrl;
		private static string profileSubmissionGetUrl;
		private static string profileSubmissionPushUrl;
		private static string nonStatisticUrl;

		private static GetProfilePreviewCallback profilePreviewCallback;
		private static GetProfileSubmittionCallback getProfileSubmittionCallback;
		private static PushProfileSubmittionCallback pushProfileSubmittionCallback;
		private static GetStatisticslessAccounts nonStatisticIdsCallback;
		
		public static void Init(string rootUrl)
		{
			profilePreviewUrl = rootUrl + "gs_api/profile/profiles_preview";
			profileSubmissionGetUrl = rootUrl + "gs_api/profile/get_parent";
			profileSubmissionPushUrl = rootUrl + "gs_api/profile/merge_profiles";
			nonStatisticUrl = rootUrl + "gs_api/profile/get_accs_outside_stat";
		}

		/// <summary>
		/// Returns true for the preview, get_parent and non-statistic URLs but not for the merge
		/// URL, so only merge failures are left out of the soft-handled group.
		/// </summary>
		public static bool UrlForSoftHandleError(string url)
		{
			return url == profilePreviewUrl || url == profileSubmissionGetUrl || url == nonStatisticUrl;
		}
		
		/// <summary>
		/// The ids are joined into one string by MyUtil.ListToString before the overload that takes
		/// a string sends them.
		/// </summary>
		public static void GetProfilePreview(GetProfilePreviewCallback callback, List<string> ids)
		{
			profilePreviewCallback = callback;
			GetProfilePreview(MyUtil.ListToString(ids));
		}

	    public static void GetProfileSubmittion(GetProfileSubmittionCallback callback, List<string> ids)
	    {
	        getProfileSubmittionCallback = callback;
	        GetProfileSubmittions(ids);
	    }
        
	    public static void PushProfileSubmittion(PushProfileSubmittionCallback callback, List<string> ids, string toId)
	    {
		    pushProfileSubmittionCallback = callback;
		    PushProfileSubmittions(ids, toId);
	    }


	    public static void GetNonStatisticsProfiles(GetStatisticslessAccounts callback)
	    {
		    nonStatisticIdsCallback = callback;
		    GetNonStatisticProfiles();
	    }
        
		/// <summary>
		/// The result of this request is reported along one of two paths. An immediate error is
		/// reported here, and a sent request is reported by OnGetProfilePreviewCallback.
		/// </summary>
		private static void GetProfilePreview(string ids)
		{
			GSErrorDescription errorDesc;

			try
			{
				GSRequest request = GSRequest.CreateGSRequest(profilePreviewUrl, string.Empty);
				request.AddPostData("ids", ids);

				// The request may fail before any response arrives. Its return value is kept so
				// that case can still be reported.
				errorDesc = request.SendRequestAsync(OnGetProfilePreviewCallback);
			}
			catch (Exception ex)
			{
				Debug.LogWarning(ex.Message);
				errorDesc =  new GSErrorDescription(ex);
			}
			
			if(errorDesc.ErrorCode != ErrorCodes.NoError)
			{
				// The lambda captures errorDesc, so the delegate receives the exception or send
				// error together with an empty list.
				Common.VoidDelegate promiseInMainThread = () =>
				{
					profilePreviewCallback(errorDesc, new List<PreviewProfile>());
				};

				MainThreadInvocator.InvokeInMainThread(promiseInMainThread);
			}
		}

		/// <summary>
		/// Runs when the response arrives. The reply must be a dictionary whose keys are device ids
		/// and whose values are packed strings holding serialized UserSaveData.
		/// </summary>
		private static void OnGetProfilePreviewCallback(string requestUrl, GSErrorDescription errorDescription, byte[] data)
		{
			List<PreviewProfile> preview = new List<PreviewProfile>();

			try
			{
				PListDict resultDictionary;
				// A transport error passed in is kept, and a parse failure replaces it. The loop
				// below runs only when neither happened.
				errorDescription = Tools.ReadPListTypeResultFromNetworkBytes(errorDescription, data, out resultDictionary);
				if (errorDescription.ErrorCode == ErrorCodes.NoError)
				{
					Dictionary<string, object> resultDict = Tools.PListDictToDictionary(resultDictionary);
					foreach (var pair in resultDict)
					{
						PreviewProfile tmp = new PreviewProfile();
						tmp.deviceId = pair.Key;
						UserSaveData biTmp =
						MyUtil.BytesToObject<UserSaveData>(Tools.UnpackNetworkData((string)pair.Value), false, true);
						tmp.userSaveData = biTmp;
						
						preview.Add(tmp);
					}
				}
			}
			catch (Exception ex)
			{
				// If an entry fails, the entries added before it stay in preview and are delivered
				// together with the error.
				Debug.LogError(ex.Message);
				errorDescription = new GSErrorDescription(ex);
			}

			// The callback always fires, whether the result is success, error or a partial list.
			// It is marshalled to the main thread because the callback may touch Unity objects.
			Common.VoidDelegate promiseInMainThread = () =>
			{
				profilePreviewCallback(errorDescription, preview);
			};

			MainThreadInvocator.InvokeInMainThread(promiseInMainThread);
		}

		private static void GetProfileSubmittions(List<string> ids)
		{
			GSErrorDescription errorDesc;

			try
			{
				string idsStr = MyUtil.ListToString(ids);
				GSRequest request = GSRequest.CreateGSRequest(profileSubmissionGetUrl, string.Empty);
				request.AddPostData("ids", idsStr);

				errorDesc = request.SendRequestAsync(OnGetProfileSubmittionCallback);
			}
			catch (Exception ex)
			{
				Debug.LogWarning(ex.Message);
				errorDesc =  new GSErrorDescription(ex);
			}
			
			if(errorDesc.ErrorCode != ErrorCodes.NoError)
			{
				Debug.LogWarning(errorDesc.ErrorCode);
				Common.VoidDelegate promiseInMainThread = () =>
				{
					getProfileSubmittionCallback(errorDesc, new List<ParentKey>());
				};

				MainThreadInvocator.InvokeInMainThread(promiseInMainThread);
			}
		}

		/// <summary>
		/// The reply is one packed string. Once unpacked and deserialized, it holds an array of
		/// ParentKey records.
		/// </summary>
		private static void OnGetProfileSubmittionCallback(string requestUrl, GSErrorDescription errorDescription, byte[] data)
		{
			List<ParentKey> preview = new List<ParentKey>();
			string packedData = String.Empty;
			try
			{
				PListString resultString;
				errorDescription = Tools.ReadPListTypeResultFromNetworkBytes(errorDescription, data, out resultString);
				if (errorDescription.ErrorCode == ErrorCodes.NoError)
				{
					packedData = resultString.Value;
					byte[] unpackedData = Tools.UnpackNetworkData(packedData);
					// The array is copied into a new list. On any error, preview stays the empty
					// list created above.
					preview = new List<ParentKey>(MyUtil.BytesToObject<ParentKey[]>(unpackedData, true, true));
				}
			}
			catch (Exception ex)
			{
				errorDescription = new GSErrorDescription(ex);
			}
			
			Common.VoidDelegate promiseInMainThread = () =>
			{
				getProfileSubmittionCallback(errorDescription, preview);
			};

			MainThreadInvocator.InvokeInMainThread(promiseInMainThread);
		}

	    /// <summary>
	    /// Sends the profiles to merge as "sources" and the target profile as "parent".
	    /// </summary>
	    private static void PushProfileSubmittions(List<string> ids, string toId)
	    {
		    GSErrorDescription errorDesc;
		    
		    try
		    {
			    GSRequest request = GSRequest.CreateGSRequest(profileSubmissionPushUrl, string.Empty);
			    request.AddPostData("sources", MyUtil.ListToString(ids));
			    request.AddPostData("parent", toId);

			    errorDesc = request.SendRequestAsync(OnPushProfileSubmittionCallback);
		    }
		    catch (Exception ex)
		    {
			    Debug.LogWarning(ex.Message);
			    errorDesc =  new GSErrorDescription(ex);
		    }

		    if (errorDesc.ErrorCode != ErrorCodes.NoError)
		    {
			    Common.VoidDelegate promiseInMainThread = () =>
			    {
				    // An empty id marks that no merge result exists.
				    pushProfileSubmittionCallback(errorDesc, string.Empty);
			    };

			    MainThreadInvocator.InvokeInMainThread(promiseInMainThread);
		    }
	    }

	    /// <summary>
	    /// On success the reply string is passed on as resultId. On error the callback receives an
	    /// empty string.
	    /// </summary>
	    private static void OnPushProfileSubmittionCallback(string requestUrl, GSErrorDescription errorDescription, byte[] data)
	    {
		    string parentId = string.Empty;
		    try
		    {
			    PListString result;
			    errorDescription = Tools.ReadPListTypeResultFromNetworkBytes(errorDescription, data, out result);
			    if (errorDescription.ErrorCode == ErrorCodes.NoError)
			    {
				    parentId = result.Value;
			    }
		    }
		    catch (Exception ex)
		    {
			    errorDescription = new GSErrorDescription(ex);
		    }
			
		    Common.VoidDelegate promiseInMainThread = () =>
		    {
			    pushProfileSubmittionCallback(errorDescription, parentId);
		    };

		    MainThreadInvocator.InvokeInMainThread(promiseInMainThread);
	    }


	    /// <summary>
	    /// The request sends no POST fields.
	    /// </summary>
	    private static void GetNonStatisticProfiles()
	    {
		    GSErrorDescription errorDesc;
		    
		    try
		    {
			    GSRequest request = GSRequest.CreateGSRequest(nonStatisticUrl, string.Empty);

			    errorDesc = request.SendRequestAsync(OnGetNonStatisticProfilesCallback);
		    }
		    catch (Exception ex)
		    {
			    Debug.LogWarning(ex.Message);
			    errorDesc = new GSErrorDescription(ex);
		    }
		    
		    if(errorDesc.ErrorCode != ErrorCodes.NoError)
		    {
			    Common.VoidDelegate promiseInMainThread = () =>
			    {
				    nonStatisticIdsCallback(errorDesc, new List<string>());
			    };

			    MainThreadInvocator.InvokeInMainThread(promiseInMainThread);
		    }
	    }

	    /// <summary>
	    /// Reads the reply as a dictionary. Like the others, it reports to the stored callback on
	    /// the main thread.
	    /// </summary>
	    private static void OnGetNonStatisticProfilesCallback(string requestUrl, GSErrorDescription errorDescription, byte[] data)
	    {
		    string resultStr = string.Empty;
			try
			{
				PListDict resultContainer;
				errorDescription = Tools.ReadPListTypeResultFromNetworkBytes(errorDescription, data, out resultContainer);
				if (errorDescription.ErrorCode == ErrorCodes.NoError)
				{
				}
			}
			catch (Exception ex)
			{
				errorDescription = new GSErrorDescription(ex);
			}

			Common.VoidDelegate promiseInMainThread = () =>
			{
				// Semicolons in resultStr become commas before MyUtil.StringToStringList splits
				// the string into ids.
				nonStatisticIdsCallback(errorDescription, MyUtil.StringToStringList(resultStr.Replace(";",",")));
			};

			MainThreadInvocator.InvokeInMainThread(promiseInMainThread);
	    }
	}
}
