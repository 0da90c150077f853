/*
 * Builds and sends game-server HTTP POST requests through Unity's WWW, with one coroutine per
 * attempt and limited retry. Init must run once to build the shared user-agent value before
 * CreateGSRequest can make a GSRequest. The constructor then fills a header dictionary with
 * identity, format and encoding values. Callers add form fields, then SendRequestAsync hashes the
 * body into a header and starts the Request coroutine, whose outcome reaches one stored callback.
 * A static counter shared by every instance tracks consecutive failures of the profile-commit URL,
 * and the remaining classes are fluent parameter holders for guild searches, edits and request
 * listings.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Specialized;
using System.Threading;
using PList;
using static PList.PListContainer;
using UnityEngine;

public partial class JalviRo
{
	//net
	public class HttpWebRequest
	{
		public int Timeout;
		/// <summary>
		/// Counts failed sends of this request. It lives on the request object, so it carries over
		/// across retry coroutines and caps them at RequestAttemts.
		/// </summary>
		public int Attempts;
		/// <summary>
		/// Passed as the request headers of the WWW call. Dictionary keys are unique, so adding the
		/// same header name twice throws.
		/// </summary>
		public Dictionary<string,string> Headers = new Dictionary<string, string>();
		public string Url;

		public WWW www;

		public static HttpWebRequest Create(string url)
		{
			return new HttpWebRequest()
			{
				Url = url
			};
		}
	}

	/// <summary>
	/// Each instance holds one prepared request: its header dictionary, its form fields and the
	/// callback that receives the outcome.
	/// </summary>
	public class GSRequest
	{
		/// <summary>
		/// Used twice: as the number of sends a soft-handled request gets before its error is
		/// reported, and as the number of consecutive commit failures after which the commit error
		/// is reported.
		/// </summary>
		private const int RequestAttemts = 3;
		/// <summary>
		/// The retry delay in seconds is BaseRequestDelay + Attempts * RequestDelayStep, which
		/// gives 0.7 s after the first failure and 0.9 s after the second.
		/// </summary>
		private const float BaseRequestDelay = .5f;
		private const float RequestDelayStep = .2f;

		// for app to server only
		private const bool USE_GZIP = true;
		private const bool USE_PLAIN_DATA = true;

		private const bool SHOW_LOGS = false;
		
		internal const DataFormat Format = DataFormat.PlistELREVAN;
		private const string POSTMethod = "POST";

		private const string UserAgentName = "X-GS-User-Agent";
		private const string AcceptName = "X-GS-Accept";
		private const string CookieName = "X-GS-Cookie";
		private const string ContentTypeName = "Content-Type";
		private const string AcceptEncodingName = "Accept-Encoding";
		private const string ContentEncodingName = "Content-Encoding";

		public const string ContentTypeString = "application/json";
		public static Encoding Encoding = new UTF8Encoding();
		public static int DefaultTimeout = 60000;

		/// <summary>
		/// Built once by Init and copied into every request's user-agent header. CreateGSRequest
		/// refuses to run while the flag below is unset.
		/// </summary>
		private static string userAgentValue;
		private static bool isInited;

		private readonly object _lock = new object ();
		private readonly HttpWebRequest _webRequest;
		private NameValueCollection formData = new NameValueCollection();
		private StringBuilder _postData;
		
		public string URL { get; private set; }
		private GSResponceDelegate _responseCallback;
		private GSResponceDelegateWithHeaders _responseCallbackWithHeaders;
		private string ResponseFormat;
		
		/// <summary>
		/// An empty format falls back to the name of the PlistELREVAN data format, and the chosen
		/// name goes into the accept header. The cookie header reads Account.Instance and throws
		/// through GetLoginTypeName for login types other than guest and Facebook.
		/// </summary>
		internal GSRequest(string url, string format = "")
		{
			URL = url;
			
			var defaultFormat = Tools.GSDataFormatName(DataFormat.PlistELREVAN);
			
			string requestFormat = string.IsNullOrEmpty(format) ? defaultFormat : format;
			
			ResponseFormat = requestFormat;
			
			_webRequest = HttpWebRequest.Create(url);
			if (_webRequest == null)
				throw new ArgumentException("Couldn't create web request for url");

			_webRequest.Headers.Add(UserAgentName, userAgentValue);
			_webRequest.Headers.Add(AcceptName, string.Format("protocol/GSAPI.1, format/{0}", requestFormat));

			var curAccount = Account.Instance;
			_webRequest.Headers.Add(CookieName, string.Format("device_identifer={0};account_type={1};account_id={2};account_secure={3}",
				ClientParams.GetParams().DeviceUid, 
				GetLoginTypeName(curAccount.loginType), 
				curAccount.ID, 
				curAccount.HashedID()));
			_webRequest.Headers.Add("Cache-Control", "no-cache");
			_webRequest.Headers.Add(ContentTypeName, ContentTypeString);
			// Declares every body gzipped, and SendRequestAsyncInternal builds the body to match.
			_webRequest.Headers.Add(ContentEncodingName , "gzip");
		}

		/// <summary>
		/// A second call throws until Reset clears the flag, so the user-agent value stays fixed
		/// between resets.
		/// </summary>
		public static void Init()
		{
			if (isInited)
				throw new ApplicationException("Already initialized!");

			var cp = ClientParams.GetParams();
			userAgentValue = string.Format("{0}/{1}/{2}/{3}", cp.AppVersion,	cp.Environment, cp.ClientVersion, cp.GamePlatform);
		
			isInited = true;
		}

		/// <summary>
		/// Clears only the flag, so CreateGSRequest throws again until Init rebuilds the user-agent
		/// value.
		/// </summary>
		public static void Reset()
		{
			isInited = false;
		}

		public static GSRequest CreateGSRequest(string url, string format = "")
		{
			if (!isInited)
				throw new ApplicationException("Call GSRequest.Init() first!");
			return new GSRequest(url, format);
		}

		/// <summary>
		/// Setting a key that already exists replaces its value instead of adding a second entry.
		/// </summary>
		public void AddPostData(string key, string value)
		{
			if (formData == null)
				formData = new NameValueCollection();
			
			formData[key] = value;
		}

		/// <summary>
		/// Hashes the body text followed by the account id, the hidden revision and a fixed salt
		/// with MD5, and sends the digest as the secure_string header. The header dictionary's Add
		/// throws on a repeated key, so this can run only once per request object, and one
		/// GSRequest can therefore be sent only once.
		/// </summary>
		public void GenerateSecureString(string content){
			var accountId = LoginHelper.accountId;
			var hiddenRevision = Account.Instance.HiddenRevision;
			var salt = "hache";
			var actArray = accountId + hiddenRevision + salt;
			var ArrayForMD5 = content + actArray;
			var key = Tools.GetMD5(ArrayForMD5);
			_webRequest.Headers.Add("secure_string", key);
		}

		/// <summary>
		/// Returns at once with no error, and the real outcome arrives later through the callback.
		/// If both overloads are used on one request, Request invokes only the plain callback.
		/// </summary>
		public GSErrorDescription SendRequestAsync(GSResponceDelegate callback)
		{
			_responseCallback = callback;
			return SendRequestAsyncInternal();
		}

		public GSErrorDescription SendRequestAsync(GSResponceDelegateWithHeaders callback)
		{
			_responseCallbackWithHeaders = callback;
			return SendRequestAsyncInternal();
		}
		
		/// <summary>
		/// The post_test field is added on every send, so both the hash and the body always include
		/// it. The MD5 is taken over the unzipped form of plain_data, so it covers the same text
		/// the server decompresses.
		/// </summary>
		private GSErrorDescription SendRequestAsyncInternal()
		{
			var form = new WWWForm();
			AddPostData("post_test", "test");
			// The body is always the gzipped JSON of the fields, as the headers declare it and the
			// server reads it, whatever the data format.
			var plain_data = MyUtil.GetPlainFormData(formData, true);
			if (JalviRo.GetDataFormat() != DataFormat.Json){
				foreach(var curKey in formData.AllKeys)
					form.AddField(curKey, formData[curKey]);
			}
			
			GenerateSecureString(MyUtil.GetUnzipString(plain_data));
			
			// The coroutine starts with zero delay. Errors surface only in the callback, never in
			// this return value.
			NetClientListener.instance.RunCoroutine(Request(_webRequest, form, plain_data), 0f);
			return GSErrorDescription.NoErrorDescription;
		}
		
		/// <summary>
		/// Any login type other than Guest and Facebook throws, which makes the constructor throw
		/// too.
		/// </summary>
		private static string GetLoginTypeName(LoginType loginType)
		{
			switch (loginType)
			{
				case LoginType.Guest:
					return "guest";
				case LoginType.Facebook:
					return "fb";
				default:
					throw new ArgumentOutOfRangeException("loginType");
			}
		}

        /// <summary>
        /// Static, so it counts consecutive commit failures across all GSRequest instances. It is
        /// reset by any successful request, and also by a commit failure that ends up reported as
        /// an error.
        /// </summary>
        private static int CommitFailCount = 0;

		/// <summary>
		/// Posts plain_data with the stored headers and waits for the reply. On success it resets
		/// CommitFailCount and hands the bytes to the callback. On error, a commit or soft-handled
		/// URL with an empty response body gets soft handling: a commit is reported as success, and
		/// any other URL is resent after a growing delay. Every other error is reported with
		/// ErrorCodes.GSRequestFail.
		/// </summary>
		private IEnumerator Request(HttpWebRequest wRequest, WWWForm form, byte[] plain_data){
			bool sendAgain = false;
			// Passing a body makes WWW send a POST. The using block disposes the WWW after the
			// callback has run or the retry has been scheduled.
			using (var www = new WWW(wRequest.Url, plain_data, wRequest.Headers))
			{
				yield return www;
                var www_bytes = www.bytes;

			    var isCommitRequest = wRequest.Url == Account.profileCommitUrl;
                if (!string.IsNullOrEmpty(www.error))
				{
				    var raizeErrorAfterCommit = false;
                    // Example: three commits fail in a row with empty bodies. The first two reach
                    // the callback as successes; the third sets raizeErrorAfterCommit, is reported
                    // as an error and resets the count to zero.
                    if (isCommitRequest)
                    {
                        CommitFailCount++;
                        if (CommitFailCount >= RequestAttemts)
                        {
                            raizeErrorAfterCommit = true;
                        }
                    }
                    Debug.LogError("NEW TRACE WWW: ");
					TraceWWWResponse(www);

					// Incremented on the shared request object, so the third failed attempt fails
					// the Attempts < RequestAttemts check and ends retries.
					wRequest.Attempts++;
					
					var hasInternetError = false; 
					if (isCommitRequest)
						Debug.Log("CommitFailCount " + CommitFailCount + ", hasInternetError " + hasInternetError + ", Error " + www.error);
					
					if (wRequest.Attempts >= RequestAttemts)
					{
						Debug.LogError("wRequest.Attempts " + wRequest.Attempts +", url " + wRequest.Url);
					}
					
					// Only an empty body qualifies for soft handling, so an error reply that
					// carries content is always reported.
					var emptyBody = www.size == 0;
						
					var urlToSoftHandleError = isCommitRequest || UrlToSoftHandleError(wRequest.Url);

					var softHandleError = urlToSoftHandleError 
                        && !raizeErrorAfterCommit
                        && !hasInternetError 
						&& wRequest.Attempts < RequestAttemts 
						&& emptyBody;

					if (softHandleError)
					{
                        // Commit failures are never resent here. The callback gets no error,
                        // together with whatever bytes arrived.
                        if (isCommitRequest)
					    {
					        if (_responseCallback != null)
					            _responseCallback(_webRequest.Url, GSErrorDescription.NoErrorDescription, www_bytes);
					        else if (_responseCallbackWithHeaders != null)
					            _responseCallbackWithHeaders(_webRequest.Url, GSErrorDescription.NoErrorDescription,
					                www_bytes, www.responseHeaders);
					    }
                        else
						{
                            sendAgain = true;
							// Attempts has already been incremented: a value of 1 gives 0.5 + 0.2
							// = 0.7 s, and 2 gives 0.9 s.
							var requestDelay = BaseRequestDelay + wRequest.Attempts * RequestDelayStep;
                            Debug.LogWarning("Send request again. Attempts "+wRequest.Attempts+", requestDelay " + requestDelay);

						    // The retry reuses the same headers and body. Setting sendAgain keeps
						    // the callbacks alive for it.
						    NetClientListener.instance.RunCoroutine(Request(wRequest, form, plain_data), requestDelay);
						}
					}
					else
					{
                        if (isCommitRequest)
                        {
                            CommitFailCount = 0;
                        }
						if (_responseCallback != null)
							_responseCallback(_webRequest.Url, new GSErrorDescription(new Exception(www.error), ErrorCodes.GSRequestFail), www_bytes);
						else if (_responseCallbackWithHeaders != null)
							_responseCallbackWithHeaders(_webRequest.Url, new GSErrorDescription(new Exception(www.error), ErrorCodes.GSRequestFail), www_bytes, www.responseHeaders);
					}
				}
				else
				{
				    // Resets the shared counter even when this request is not a commit.
				    CommitFailCount = 0;
					if (_responseCallback != null)
						_responseCallback(_webRequest.Url, GSErrorDescription.NoErrorDescription, www_bytes);
					else if (_responseCallbackWithHeaders != null)
						_responseCallbackWithHeaders(_webRequest.Url, GSErrorDescription.NoErrorDescription, www_bytes, www.responseHeaders);
				}
			}

			// Callbacks are cleared only once a final outcome has been delivered, so a pending
			// retry can still use them.
			if (!sendAgain)
			{
				_responseCallback = null;
				_responseCallbackWithHeaders = null;
			}
		}
		
		/// <summary>
		/// True if any module claims the URL. The checks run in order and stop at the first match.
		/// </summary>
		private static bool UrlToSoftHandleError(string url)
		{
			return PVP.UrlForSoftHandleError(url) 
				|| Guilds.UrlForSoftHandleError(url)
				|| Ratings.UrlForSoftHandleError(url)
				|| Friends.UrlForSoftHandleError(url)
				|| WebPayments.UrlForSoftHandleError(url)
                || ChatRequests.UrlForSoftHandleError(url)
                || Account.UrlForSoftHandleError(url)
                || Invites.UrlForSoftHandleError(url)
                || ProfileIdManager.UrlForSoftHandleError(url)
                || TicketBilling.UrlForSoftHandleError(url)
                || StaticContentUpdater.UrlForSoftHandleError(url)
                ||ActionValidator.UrlForSoftHandleError(url);
		}

		/// <summary>
		/// Logging only: dumps the status and headers and, when the body is non-empty, each key and
		/// value of the body parsed as a PList dictionary.
		/// </summary>
		private static void TraceWWWResponse(WWW www)
		{
            
			Debug.LogError("TraceWWWResponse. yield request Request. " 
			                             + "Error: " + www.error 
			                             + ", isDone: " + www.isDone
			                             + ", bytesDownloaded: " + www.bytesDownloaded
			                             + ", uploadProgress: " + www.uploadProgress
			                             + ", size: " + www.size
			                             +", text: " + www.text
								);
			foreach(var cur_header in www.responseHeaders)
			{
				Debug.Log("cur_header: key: "+ cur_header.Key + ", value: "+cur_header.Value);
			}
			var www_bytes = www.bytes;
			if (www_bytes == null)
				Debug.LogError("Request. www_bytes == null");
			else if (www_bytes.Length == 0)
				Debug.LogError("Request. www_bytes.Length == 0");
			else
			{
				PListDict responseDict = null;
				var Str = string.Empty;
				Tools.ReadPListTypeResultFromNetworkBytes(GSErrorDescription.NoErrorDescription, www.bytes, out responseDict);	

				// When parsing yields no dictionary, Str stays empty and only the byte length is
				// logged.
				if (responseDict != null)
				{
					foreach (KeyValuePair<string, IPListElement> entry in responseDict)
					{
						Str += "Key: "+entry.Key + ", val: "+ entry.Value + ". ";
					}
				}
				
				Debug.LogError("Request. www_bytes.Length: " + www.bytes.Length +", string_from_bytes " + Str);
			}
		}
	}

	public class GvGMatchInfo
	{
		public string matchId;
		public int guildWarId;
		public bool isDraw;
	}

	/// <summary>
	/// Fluent builder: each setter returns this so that calls chain. The nullable fields let an
	/// unset value be told apart from zero or false.
	/// </summary>
	public class SearchGuildsParams
	{
		internal string guild_name;
		internal int? guild_id;
		internal int? count;
		internal bool? have_free_spaces;

		public SearchGuildsParams()
		{
		}

		public SearchGuildsParams SetGuildName(string _guild_name)
		{
			guild_name = _guild_name;
			return this;
		}

		public SearchGuildsParams SetGuildId(int _guild_id)
		{
			guild_id = _guild_id;
			return this;
		}

		public SearchGuildsParams SetGuildsCount(int _count)
		{
			count = _count;
			return this;
		}

		public SearchGuildsParams SetHasFreeSpaces(bool _have_free_spaces)
		{
			have_free_spaces = _have_free_spaces;
			return this;
		}
	}

	public class EditGuildParams
	{
		internal string guild_name;
		internal string slogan;
		internal string gm_message;
		internal string badge;
		internal bool? auto_accept;
		internal int? min_army_strength;
		internal int? min_member_rank;

		public EditGuildParams()
		{
		}

		public EditGuildParams SetGuildName(string _guild_name)
		{
			guild_name = _guild_name;
			return this;
		}

		public EditGuildParams SetGuildSlogan(string _slogan)
		{
			slogan = _slogan;
			return this;
		}

		public EditGuildParams SetGM_Message(string _gm_message)
		{
			gm_message = _gm_message;
			return this;
		}

		public EditGuildParams SetGuildBadge(string _badge)
		{
			badge = _badge;
			return this;
		}

		public EditGuildParams SetAutoAccept(bool _auto_accept)
		{
			auto_accept = _auto_accept;
			return this;
		}

		public EditGuildParams SetMinArmyStrength(int _min_army_strength)
		{
			min_army_strength = _min_army_strength;
			return this;
		}

		public EditGuildParams SetMinMemberRank(int _min_member_rank)
		{
			min_member_rank = _min_member_rank;
			return this;
		}

		/// <summary>
		/// True when the name, slogan or badge is non-empty, or any of the three nullable settings
		/// is set. gm_message is not checked, so a message set on its own yields false.
		/// </summary>
		public bool HasParams()
		{
			if (!string.IsNullOrEmpty(guild_name))
				return true;

			if (!string.IsNullOrEmpty(slogan))
				return true;

			if (!string.IsNullOrEmpty(badge))
				return true;

			if (auto_accept.HasValue)
				return true;

			if (min_army_strength.HasValue)
				return true;

			if (min_member_rank.HasValue)
				return true;

			return false;
		}
	}

	public class GuildRequestsParams
	{
		/// <summary>
		/// SetGuildStates keeps the caller's list itself, so later SetGuildState calls add to that
		/// same list.
		/// </summary>
		internal List<GuildRequestState> states;
		internal bool? review;
		internal float? min_create_timestamp;
		internal int? count;

		public GuildRequestsParams()
		{
		}

		public GuildRequestsParams SetGuildStates(List<GuildRequestState> _states)
		{
			states = _states;
			return this;
		}

		/// <summary>
		/// A null or empty list is replaced with a new one, so an empty list passed earlier is left
		/// unchanged. A state already present is not added again.
		/// </summary>
		public GuildRequestsParams SetGuildState(GuildRequestState _state)
		{
			if (states == null || states.Count == 0)
				states = new List<GuildRequestState>();

			if (!states.Contains(_state))
				states.Add(_state);
				
			return this;
		}

		public GuildRequestsParams SetIsReview(bool _review)
		{
			review = _review;
			return this;
		}

		public GuildRequestsParams SetTimeStamp(float _min_create_timestamp)
		{
			min_create_timestamp = _min_create_timestamp;
			return this;
		}

		public GuildRequestsParams SetCount(int _count)
		{
			count = _count;
			return this;
		}

		public bool HasParams()
		{
			if (HasStatesParam())
				return true;

			if (review.HasValue)
				return true;

			if (min_create_timestamp.HasValue)
				return true;

			if (count.HasValue)
				return true;

			return false;
		}

		/// <summary>
		/// Casts each state to its underlying int value for GetIntStatesString.
		/// </summary>
		static Converter<GuildRequestState, int> stateToInt = s => (int)s;

		public bool HasStatesParam()
		{
			return states!=null && states.Count > 0;
		}
		
		/// <summary>
		/// Requires states to be non-null, which HasStatesParam checks; otherwise ConvertAll is
		/// called on null and throws.
		/// </summary>
		public string GetIntStatesString()
		{
			var stateInts = states.ConvertAll(stateToInt);
			return MyUtil.IntListToString(stateInts);
		}
	}
}
