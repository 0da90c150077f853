using System;
using System.Globalization;
using static PList.PListContainer;

public partial class JalviRo {
	/// <summary>
	/// This class provides the messaging mechanism for the friends
	/// functionality in Game Server
	/// </summary>
	public class Friends {
		// Variables
		/// <summary>
		/// The instance of the service.
		/// </summary>
		private static Friends instance;

		/// <summary>
		/// The url for the method "Get friends data"
		/// </summary>
		private static string getListUrl;

		/// <summary>
		/// The url for the method "Get friends data"
		/// </summary>
		private static string getListUrlTest;

		/// <summary>
		/// The url for the method "GetFriendsStats"
		/// </summary>
		private static string getFriendsStatsUrl;

		/// <summary>
		/// The remove url.
		/// </summary>
		private static string removeUrl;

		/// <summary>
		/// The use warlord url.
		/// </summary>
		private static string useWarlordUrl;

		/// <summary>
		/// The url for the method "Send energy to friend"
		/// </summary>
		private static string sendEnergyUrl;

		/// <summary>
		/// The url for the method "Send energy to all friends"
		/// </summary>
		public static string sendAllEnergyUrl;

		/// <summary>
		/// The url for the method "GetSocialPlayerIdWithLogin"
		/// </summary>
		private static string getSocialIdUrl;

		/// <summary>
		/// The url for sending kong message
		/// </summary>
		private static string sendKongMessOnAwake;
		
		private static string sendSupportMessage;

		private static string getFbInviteSocial;

		//hack

		static SendAllEnergyCallback _sendAllEnergyCallback;

		private GetSocialByFbInviteCallback							_onGetSocialByFbInvite;

		/// <summary>
		/// Callbacks
		/// </summary>
		public event GetSocialByFbInviteCallback onGetSocialByFbInvite{
			add{
				// Every event accessor locks _lock so that concurrent subscribe and unsubscribe
				// calls do not lose one another's changes. Raising reads the field without the
				// lock.
				lock(_lock){_onGetSocialByFbInvite += value;}
			}
			
			remove{
				lock(_lock){_onGetSocialByFbInvite -= value;}
			}
		}

		private SendMessageToSupportCallback						_onMessageToSupportSend;
		
		public event SendMessageToSupportCallback onMessageToSupportSend {
			add{ 
				lock(_lock) { _onMessageToSupportSend += value; }
			}
			
			remove{
				lock(_lock) { _onMessageToSupportSend -= value; }
			}
		}

		/// <summary>
		/// The on friends list received invoker.
		/// </summary>
		private FriendsListCallback _onFriendsListReceivedInvoker;

		/// <summary>
		/// The on friends stats received invoker.
		/// </summary>
		private FriendsStatsCallback _onFriendsStatsReceivedInvoker;

		private NetworkOperationCallback _onRemoveInvoker;

		private NetworkOperationCallback _onUseWarlordInvoker;

		/// <summary>
		/// The on send energy invoker.
		/// </summary>
		private SendEnergyCallback _onSendEnergyInvoker;

		/// <summary>
		/// The get social id invoker.
		/// </summary>
		private GetSocialIdCallback _getSocialIdInvoker;

		/// <summary>
		/// The lock.
		/// </summary>
		private readonly object _lock = new object ();

		/// <summary>
		/// Private so that Init is the only way to create the instance.
		/// </summary>
		private Friends () {
		}

		/// <summary>
		/// Occurs when the friends list is received.
		/// </summary>
		public event FriendsListCallback OnFriendsListReceived {
			add{
				lock(_lock) { _onFriendsListReceivedInvoker += value; }
			}
			
			remove{
				lock(_lock) { _onFriendsListReceivedInvoker -= value; }
			}
		}

		/// <summary>
		/// Occurs when the friends stats are received.
		/// </summary>
		public event FriendsStatsCallback OnFriendsStatsReceived {
			add{
				lock(_lock) { _onFriendsStatsReceivedInvoker += value; }
			}
			
			remove{
				lock(_lock) { _onFriendsStatsReceivedInvoker -= value; }
			}
		}

		/// <summary>
		/// Occurs when a friend is removed.
		/// </summary>
		public event NetworkOperationCallback OnRemove {
			add{
				lock(_lock) { _onRemoveInvoker += value; }
			}
			
			remove{
				lock(_lock) { _onRemoveInvoker -= value; }
			}
		}

		/// <summary>
		/// Occurs when a friend's warlord is used.
		/// </summary>
		public event NetworkOperationCallback OnUseWarlord {
			add{
				lock(_lock) { _onUseWarlordInvoker += value; }
			}
			
			remove{
				lock(_lock) { _onUseWarlordInvoker -= value; }
			}
		}

		/// <summary>
		/// Occurs when energy is sent.
		/// </summary>
		public event SendEnergyCallback OnSendEnergy {
			add{
				lock(_lock) { _onSendEnergyInvoker += value; }
			}
			
			remove{
				lock(_lock) { _onSendEnergyInvoker -= value; }
			}
		}

		/// <summary>
		/// Occurs when the social id is received.
		/// </summary>
		public event GetSocialIdCallback OnGetSocialId {
			add{
				lock(_lock) { _getSocialIdInvoker += value; }
			}
			
			remove{
				lock(_lock) { _getSocialIdInvoker -= value; }
			}
		}
	
		
		/// <summary>
		/// Initializes the JalviRo.Friends class.
		/// Should be called before first usage.
		/// </summary>
		/// <param name="mainPartUrl">
		/// A <see cref="System.String"/>
		/// </param>
		public static void Init (string mainPartUrl) {
			// Init may run only once until Reset is called; a second call throws before any URL is
			// rewritten.
			if (instance != null) {
				throw new ApplicationException ("Already initialized!");
			}
			
			if (mainPartUrl == null) {
				throw new ArgumentNullException ("mainPartUrl");
			}
			
			getListUrlTest				= mainPartUrl	 	+ "/gs_api/friends/get_friend_list";
			getListUrl					= mainPartUrl	 	+ "/gs_api/friends/get_light_friend_list";
			getFriendsStatsUrl			= mainPartUrl		+ "/gs_api/friends/get_resources_usage_stats_by_friends";
			removeUrl					= mainPartUrl + "/gs_api/friends/remove";
			useWarlordUrl				= mainPartUrl + "/gs_api/friends/use_warlord";
			sendEnergyUrl				= mainPartUrl	 	+ "/gs_api/friends/send_energy";
			sendAllEnergyUrl			= mainPartUrl	 	+ "/gs_api/friends/send_energy_all_friends";
			getSocialIdUrl				= mainPartUrl		+ "/gs_api/friends/load_social_id";
			sendKongMessOnAwake			= mainPartUrl 		+ "gs_api/friends/kong_private_message";
			sendSupportMessage			= mainPartUrl 		+ "gs_api/friends/create_support_message";
			getFbInviteSocial			= mainPartUrl 		+ "gs_api/friends/get_fb_invite";



			// The instance is created last, so Instance keeps throwing if building the URLs
			// failed.
			instance = new Friends ();
		}

		/// <summary>
		/// Compares by string equality against the URLs built in Init. Before Init those fields are
		/// null, so only a null url matches them.
		/// </summary>
		public static bool UrlForSoftHandleError(string url)
		{
			return 	url == getListUrl 	|| 
					url == getListUrlTest||
					url == sendAllEnergyUrl ;
		}
		
		/// <summary>
		/// Reset this instance of the service.
		/// Next call to Init will be successful.
		/// Should be used for test purpose only.
		/// </summary>
		public static void Reset () {
			// Only the instance is cleared; the static URLs and the send-all callback keep their
			// values, and subscribers on the old instance are dropped with it.
			instance = null;
		}

		/// <summary>
		/// Gets the instance of the service.
		/// Init should be called before first usage.
		/// </summary>
		/// <exception cref="ApplicationException">
		/// Throws when Init method was not called before first usage.
		/// </exception>
		public static Friends Instance {
			get {
				if (instance == null) {
					throw new ApplicationException ("Not initialized!");
				}
				return instance;
			}
		}	

		/// <summary>
		/// Removes from friends.
		/// </summary>
		/// <param name='friendID'>
		/// Friend ID.
		/// </param>
		public void Remove (string friendID) {
			GSErrorDescription localErrDesc = GSErrorDescription.NoErrorDescription;

			try
			{
				if (friendID == null) {
					throw new ArgumentNullException ("friendID");
				}
				
				GSRequest request		= GSRequest.CreateGSRequest (removeUrl, string.Empty);
				request.AddPostData ("player_unique_id", 	friendID);
				
				// A failure at send time is reported through the same event that the response
				// callback raises, so subscribers handle both kinds of failure in one place.
				GSErrorDescription errDesc = request.SendRequestAsync (OnRemoveResponseCallback);
				
				if (errDesc.ErrorCode != ErrorCodes.NoError) {
					localErrDesc = errDesc;
				}
			}
			catch (Exception exc) {				
				localErrDesc = new GSErrorDescription (exc);
			}

			if (localErrDesc.ErrorCode != ErrorCodes.NoError) {
				// The delegate is copied to a local before the null check, so a subscriber removed
				// on another thread between the check and the call cannot cause a null invocation.
				NetworkOperationCallback invokerCopy = _onRemoveInvoker;

				if (invokerCopy != null) {
					invokerCopy (localErrDesc);
				}
			}
		}

		/// <summary>
		/// Uses the warlord.
		/// </summary>
		/// <param name='friendID'>
		/// Friend I.
		/// </param>
		public void UseWarlord (string friendID) {
			GSErrorDescription localErrDesc = GSErrorDescription.NoErrorDescription;

			try
			{
				if (friendID == null) {
					throw new ArgumentNullException ("friendID");
				}
				
				GSRequest request		= GSRequest.CreateGSRequest (useWarlordUrl, string.Empty);
				request.AddPostData ("player_unique_id", 	friendID);
				
				GSErrorDescription errDesc = request.SendRequestAsync (OnUseWarlordResponseCallback);
				
				if (errDesc.ErrorCode != ErrorCodes.NoError) {
					localErrDesc = errDesc;
				}
			}
			catch (Exception exc) {				
				localErrDesc = new GSErrorDescription (exc);
			}
			
			if (localErrDesc.ErrorCode != ErrorCodes.NoError) {
				NetworkOperationCallback invokerCopy = _onUseWarlordInvoker;
				
				if (invokerCopy != null) {
					invokerCopy (localErrDesc);
				}
			}
		}

		/// <summary>
		/// Corresponds to Remove response.
		/// </summary>
		/// <param name='requestUrl'>
		/// Request URL.
		/// </param>
		/// <param name='errorDescription'>
		/// Error description.
		/// </param>
		/// <param name='data'>
		/// Data.
		/// </param>
		private void OnRemoveResponseCallback (string requestUrl, GSErrorDescription errorDescription, byte[] data) {
			try {
				PListDict resultDict;
				// The result dictionary is not used; only the error description read from it is
				// forwarded.
				errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListDict>(errorDescription, data, out resultDict);

			} catch (Exception exc) {
				errorDescription = new GSErrorDescription (exc);
			}

			NetworkOperationCallback invokerCopy = _onRemoveInvoker;

			if (invokerCopy != null) {
				invokerCopy (errorDescription);
			}
		}

		/// <summary>
		/// Corresponds to UseWarlord response.
		/// </summary>
		/// <param name='requestUrl'>
		/// Request URL.
		/// </param>
		/// <param name='errorDescription'>
		/// Error description.
		/// </param>
		/// <param name='data'>
		/// Data.
		/// </param>
		private void OnUseWarlordResponseCallback (string requestUrl, GSErrorDescription errorDescription, byte[] data) {
			try {
				PListDict resultDict;
				// As with Remove, only the error description from the response matters.
				errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListDict>(errorDescription, data, out resultDict);
				
			} catch (Exception exc) {
				errorDescription = new GSErrorDescription (exc);
			}
			
			NetworkOperationCallback invokerCopy = _onUseWarlordInvoker;
			
			if (invokerCopy != null) {
				invokerCopy (errorDescription);
			}
		}

	
		/// <summary>
		/// Gets the list.
		/// </summary>
		/// <param name='maxSize'>
		/// Count of first returned entities in xml.
		/// </param>		
		public void GetList (int maxSize, bool isTest = false) {
			GSErrorDescription localErrDesc = GSErrorDescription.NoErrorDescription;

			try
			{
				// isTest selects the full list endpoint instead of the light one.
				string url = isTest? getListUrlTest: getListUrl;
				GSRequest request = GSRequest.CreateGSRequest (url, string.Empty);
				// A negative maxSize omits "max" entirely, while 0 is sent as "0".
				if (maxSize >= 0)
					request.AddPostData ("max", maxSize.ToString(CultureInfo.InvariantCulture));
				
				GSErrorDescription errDesc = request.SendRequestAsync (OnFriendsListReceivedCallback);
				
				if (errDesc.ErrorCode != ErrorCodes.NoError) {
					localErrDesc = errDesc;
				}
			} catch (Exception exc) {			
				localErrDesc = new GSErrorDescription (exc);
			}
			
			if (localErrDesc.ErrorCode != ErrorCodes.NoError) {
				FriendsListCallback invokerCopy = _onFriendsListReceivedInvoker;
				
				if (invokerCopy != null) {
					// On a send-time failure subscribers get a null player id, a count of 0 and
					// null data arrays.
					invokerCopy (localErrDesc, null, 0, null, null);
				}
			}
		}
		
		/// <summary>
		/// Corresponds to Get friends data response.
		/// </summary>
		/// <param name='requesturl'>
		/// Requesturl.
		/// </param>
		/// <param name='errorDescription'>
		/// Error description.
		/// </param>
		/// <param name='data'>
		/// Data.
		/// </param>
		private void OnFriendsListReceivedCallback (string requesturl, GSErrorDescription errorDescription, byte[] data) {
			int friends_count = 0;
			string current_player_id = null;
			byte[] xmldata = null;
			byte[] current_social_player_data = null;

			try {
				PListDict resultDict;
				errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListDict>(errorDescription, data, out resultDict);
				
				if (errorDescription.ErrorCode == ErrorCodes.NoError) {
					friends_count = Tools.GetPListInt(resultDict, "count", 0);
					// xml data is required only when count is positive; with a count of 0 xmldata
					// stays null and no error is raised.
					if (friends_count > 0) {
						xmldata = Tools.UnpackNetworkData(Tools.GetPListString (resultDict, "friends_b64_gzip_xml_data"));
						if (xmldata == null) {
							throw new ApplicationException ("No xml data found, but it must be present.");
						}
					}
					
					// The current player's id and social data are read even when the friend list
					// is empty.
					current_player_id = Tools.GetPListString(resultDict, "current_unique_id");
					current_social_player_data = Tools.UnpackNetworkData (Tools.GetPListString (resultDict, "current_social_player_b64_gzip_xml_data"));
				}
				
			} catch (Exception exc) {
				errorDescription = new GSErrorDescription (exc);
			}
			
			FriendsListCallback invokerCopy = _onFriendsListReceivedInvoker;
			
			if (invokerCopy != null) {
				// If reading the response failed after "count" was already read, xmldata is still
				// null, so the count is forced to 0. For example, count 5 with an unpack that
				// throws gives subscribers an error, a count of 0 and null data, never a nonzero
				// count with no data.
				if (xmldata == null) {
					friends_count = 0;
				}

				invokerCopy (errorDescription, current_player_id, friends_count, xmldata, current_social_player_data);
			}
		}

		/// <summary>
		/// Gets the friends stats.
		/// </summary>
		public void GetFriendsStats(){
			GSErrorDescription localErrDesc = GSErrorDescription.NoErrorDescription;
			
			try
			{
				GSRequest request = GSRequest.CreateGSRequest (getFriendsStatsUrl, string.Empty);
				
				GSErrorDescription errDesc = request.SendRequestAsync (OnGetFriendsStatsReceivedCallback);
				
				if (errDesc.ErrorCode != ErrorCodes.NoError) {
					localErrDesc = errDesc;
				}
			} catch (Exception exc) {			
				localErrDesc = new GSErrorDescription (exc);
			}
			
			if (localErrDesc.ErrorCode != ErrorCodes.NoError) {
				FriendsStatsCallback invokerCopy = _onFriendsStatsReceivedInvoker;
				
				if (invokerCopy != null) {
					invokerCopy (localErrDesc, null);
				}
			}
		}

		/// <summary>
		/// Corresponds to GetFriendsStats response.
		/// </summary>
		/// <param name="requesturl">Requesturl.</param>
		/// <param name="errorDescription">Error description.</param>
		/// <param name="data">Data.</param>
		private void OnGetFriendsStatsReceivedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data) {
			byte[] b64_gzip_xml_data = null;

			try {
				PListDict resultDict;
				errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListDict>(errorDescription, data, out resultDict);
				
				if (errorDescription.ErrorCode == ErrorCodes.NoError) {
					b64_gzip_xml_data = Tools.UnpackNetworkData(Tools.GetPListString(resultDict, "usage_stats_by_friends"));

				}	
				
			} catch (Exception exc) {
				errorDescription = new GSErrorDescription (exc);
			}
			
			FriendsStatsCallback invokerCopy = _onFriendsStatsReceivedInvoker;
			
			if (invokerCopy != null) {
				invokerCopy (errorDescription, b64_gzip_xml_data);
			}
		}

		/// <summary>
		/// Send meat to friend.
		/// </summary>
		/// <param name='friend_unique_id'>
		/// Friend unique id.
		/// </param>
	     public void SendEnergy (string friend_unique_id) {
	         GSErrorDescription localErrDesc = GSErrorDescription.NoErrorDescription;

	         try
	         {
				if (friend_unique_id == null) {
					throw new ArgumentNullException ("friend_unique_id");
				}
	             GSRequest request = GSRequest.CreateGSRequest (sendEnergyUrl, string.Empty);
				request.AddPostData("friend_unique_id", friend_unique_id.ToString(CultureInfo.InvariantCulture));
	             GSErrorDescription errDesc = request.SendRequestAsync (OnSendEnergyCallback);
	             if (errDesc.ErrorCode != ErrorCodes.NoError) {
	                 localErrDesc = errDesc;
	             }
	         } catch (Exception exc) {			
	             localErrDesc = new GSErrorDescription (exc);
	         }
	         if (localErrDesc.ErrorCode != ErrorCodes.NoError) {
	             SendEnergyCallback invokerCopy = _onSendEnergyInvoker;
	             if (invokerCopy != null) {
	                 // Send-time failures report -1 for both ids, while the response callback
	                 // reports 0 when the response cannot be read or lacks the keys, so
	                 // subscribers can tell the two cases apart.
	                 invokerCopy (localErrDesc, -1,-1);
	             }
	         }
	     }

	     private void OnSendEnergyCallback (string requesturl, GSErrorDescription errorDescription, byte[] data) {
			int linkId = 0;
			int rewardId = 0;

			try {
				PListDict resultDict;
				errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListDict>(errorDescription, data, out resultDict);
				if (errorDescription.ErrorCode == ErrorCodes.NoError) {
					// Missing keys default to 0.
					linkId = Tools.GetPListInt(resultDict, "energy_link_id", 0);
					rewardId = Tools.GetPListInt(resultDict, "energy_reward_id", 0);
				}
			} catch (Exception exc) {
				errorDescription = new GSErrorDescription (exc);
			}
			SendEnergyCallback invokerCopy = _onSendEnergyInvoker;
			if (invokerCopy != null) {
				invokerCopy (errorDescription, linkId, rewardId);
			}    
		}

		/// <summary>
		/// Gets the social id.
		/// </summary>
		public void GetSocialId () {
			// Both paths assign errorDesc, so it needs no NoError default.
			GSErrorDescription errorDesc;
			try	{
				GSRequest request = GSRequest.CreateGSRequest (getSocialIdUrl, string.Empty);
				errorDesc = request.SendRequestAsync (OnGetSocialIdCallback);
			}
			catch (Exception exc) {				
				errorDesc = new GSErrorDescription (exc);
			}

			if (errorDesc.ErrorCode != ErrorCodes.NoError) {
				GetSocialIdCallback invokerCopy = _getSocialIdInvoker;

				if (invokerCopy != null) {
					// A send-time failure yields "no_social_id", whereas an error in the response
					// yields an empty string.
					invokerCopy (errorDesc, "no_social_id");
				}
			}
		}	

		/// <summary>
		/// If a Kongregate user is awake then send him a kongregate message
		/// </summary>
		public void KongAwakeMessageSend(string userId, string playInterface, string send_text) {
			GSErrorDescription localErrDesc = GSErrorDescription.NoErrorDescription;
			
			try
			{
				GSRequest request = GSRequest.CreateGSRequest (sendKongMessOnAwake, string.Empty);
				request.AddPostData ("user_id", userId);
				request.AddPostData ("interface", playInterface);
				request.AddPostData ("content", send_text);
				request.AddPostData ("img_url", Localization.instance.Get("#kong_awake_url"));
				
				GSErrorDescription errDesc = request.SendRequestAsync (OnKongAwakeMessageSend);
				
				if (errDesc.ErrorCode != ErrorCodes.NoError) {
					localErrDesc = errDesc;
				}
			} catch (Exception exc) {
				localErrDesc = new GSErrorDescription (exc);
			}

		}
		
		public void OnKongAwakeMessageSend(string requestUrl, GSErrorDescription errorDescription, byte[] data) {
			try {
				PListDict resultDict;
				errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListDict>(errorDescription, data, out resultDict);

				// This response is only logged; no event is raised for it.
				if (errorDescription.ErrorCode != ErrorCodes.NoError) {
					UnityEngine.Debug.LogError(errorDescription.ErrorCode + ": " + errorDescription.Message);
				}
			} catch (Exception exc) {
				errorDescription = new GSErrorDescription (exc);
			}
		}
		

		/// <summary>
		/// Sends the messeg to support.
		/// </summary>
		/// <param name="contact_info">Contact info.</param>
		/// <param name="msg">Message.</param>
		/// <param name="provider">Provider.</param>
		/// <param name="bought_count">Bought count.</param>
		/// <param name="loc_id">Local id.</param>
		/// <param name="logs_str">Logs string.</param>
		public void SendMessegToSupport(string contact_info, string msg, string provider, int bought_count, string loc_id, string logs_str, bool isSpecial)
		{
			GSErrorDescription errorDescription = GSErrorDescription.NoErrorDescription;

			try
			{
				GSRequest request = GSRequest.CreateGSRequest (sendSupportMessage, string.Empty);
				request.AddPostData ("contact_info", contact_info);
				request.AddPostData ("msg", msg);
				request.AddPostData ("provider", provider);
				request.AddPostData ("payments_number", bought_count.ToString());
				request.AddPostData ("local_device_id", loc_id);
				request.AddPostData ("log", logs_str);

				if(isSpecial)
				{
					// The flag is sent only for special messages; otherwise the field is absent.
					request.AddPostData ("is_special_message", 1.ToString());
				}

				GSErrorDescription errDesc = request.SendRequestAsync (OnSendMessegToSupport);
				
				if (errDesc.ErrorCode != ErrorCodes.NoError) {
					errorDescription = errDesc;
				}
			}
			catch (Exception exc) {				
				errorDescription = new GSErrorDescription (exc);
			}


			if (errorDescription.ErrorCode != ErrorCodes.NoError) {
				// This event is raised through MainThreadInvocator, unlike the events above, which
				// are invoked directly. The lambda reads the field when it runs, not when it is
				// queued.
				Common.VoidDelegate d = () => { 
					SendMessageToSupportCallback invokerCopy = _onMessageToSupportSend;
					if (invokerCopy != null) {
						invokerCopy(errorDescription);
					}
				};
				MainThreadInvocator.InvokeInMainThread(d);
			}
		}

		/// <summary>
		/// Notify when support message was sent.
		/// </summary>
		/// <param name="requestUrl">Request URL.</param>
		/// <param name="errorDescription">Error description.</param>
		/// <param name="data">Data.</param>
		public void OnSendMessegToSupport(string requestUrl, GSErrorDescription errorDescription, byte[] data) {
			try {
				PListDict resultDict;
				errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListDict>(errorDescription, data, out resultDict);

				if (errorDescription.ErrorCode != ErrorCodes.NoError) {
					UnityEngine.Debug.LogError(errorDescription.ErrorCode + ": " + errorDescription.Message);
				}
			}
			catch (Exception exc) { 
				errorDescription = new GSErrorDescription (exc);
			}

			// Raised whether or not the response was an error; subscribers must check the error
			// description.
			Common.VoidDelegate d = () => { 
				SendMessageToSupportCallback invokerCopy = _onMessageToSupportSend;
				if (invokerCopy != null) {
					invokerCopy(errorDescription);
				}
			};
			MainThreadInvocator.InvokeInMainThread (d);
		}
		
		/// <summary>
		/// Callbacks when some some player invite me
		/// </summary>
		public void GetFbInviteSocial(string user_id, string request_id) {
			GSErrorDescription errorDescription = GSErrorDescription.NoErrorDescription;
			try{
				GSRequest request = GSRequest.CreateGSRequest(getFbInviteSocial, string.Empty);
				request.AddPostData("user_id", user_id);
				request.AddPostData("request_id", request_id);
				
				GSErrorDescription errDesc = request.SendRequestAsync(OnGetFbInviteSocial);
				
				if (errDesc.ErrorCode != ErrorCodes.NoError) {
					errorDescription = errDesc;
				}
			}
			catch (Exception exc) {
				errorDescription = new GSErrorDescription (exc);
			}
			
				if (errorDescription.ErrorCode != ErrorCodes.NoError) {
					UnityEngine.Debug.LogWarning(errorDescription.ErrorCode);
					Common.VoidDelegate d = () => { 
						// A send-time failure passes an empty social id.
						GetSocialByFbInviteCallback invokerCopy = _onGetSocialByFbInvite;
						if (invokerCopy != null) {
							invokerCopy(errorDescription, string.Empty);
						}
					};
					MainThreadInvocator.InvokeInMainThread(d);
				}
		}

		/// <summary>
		/// Notify facebook user that some player sended him invite
		/// </summary>
		public void OnGetFbInviteSocial(string requestUrl, GSErrorDescription errorDescription, byte[] data) {
			string social_id = string.Empty;
			
			try {
				PListDict resultDict;
				errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListDict>(errorDescription, data, out resultDict);
				
				if (errorDescription.ErrorCode == ErrorCodes.NoError) {
					// Same defaults as OnGetSocialIdCallback: "no_social_id" for a missing key, an
					// empty string on error.
					social_id = Tools.GetPListString (resultDict, "social_id", "no_social_id");
					UnityEngine.Debug.Log(social_id);
				}
			}
			catch (Exception exc) {
				errorDescription = new GSErrorDescription (exc);
			}
			
			// Raised on the main thread in every case, with the error description deciding whether
			// social_id is meaningful.
			Common.VoidDelegate d = () => { 
				GetSocialByFbInviteCallback invokerCopy = _onGetSocialByFbInvite;
				if (invokerCopy != null) {
					invokerCopy(errorDescription, social_id);
				}
			};
			MainThreadInvocator.InvokeInMainThread(d);
		}
	
		/// <summary>
		/// Corresponds to get social id response.
		/// </summary>
		/// <param name='requestUrl'>
		/// Request URL.
		/// </param>
		/// <param name='errorDescription'>
		/// Error description.
		/// </param>
		/// <param name='data'>
		/// Data.
		/// </param>
		private void OnGetSocialIdCallback (string requesturl, GSErrorDescription errorDescription, byte[] data) {
			string social_id = string.Empty;

			try {
				PListDict resultDict;
				errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListDict>(errorDescription, data, out resultDict);
				
				if (errorDescription.ErrorCode == ErrorCodes.NoError) {
					// "no_social_id" is used only when the response succeeds but lacks the key; on
					// error social_id stays empty.
					social_id = Tools.GetPListString (resultDict, "social_id", "no_social_id");
				}
			}
			catch (Exception exc) {
				errorDescription = new GSErrorDescription (exc);
			}
			
			GetSocialIdCallback invokerCopy = _getSocialIdInvoker;
			
			if (invokerCopy != null) {
				invokerCopy (errorDescription, social_id);
			}
		}
		
		
		//meat_to_all hack...

		public static void SendMeatToAll(SendAllEnergyCallback callback){
			// The callback is held in one static field, so a second call before the first response
			// arrives replaces it and both responses go to the latest callback.
			_sendAllEnergyCallback = callback;
			SendMeatToAll();
		}

		/// <summary>
		/// Static and reached without Instance, so it does not check that Init ran; it only uses
		/// sendAllEnergyUrl, which Init sets.
		/// </summary>
		private static void SendMeatToAll() {
			GSErrorDescription errorDesc;
			try {

				GSRequest request = GSRequest.CreateGSRequest (Friends.sendAllEnergyUrl, string.Empty);
				errorDesc = request.SendRequestAsync (OnSendMeatToAllCallback);
			
			}
			catch (Exception exc) {				
				UnityEngine.Debug.LogWarning(exc.Message);
				errorDesc = new GSErrorDescription (exc);
			}
			
			if (errorDesc.ErrorCode != ErrorCodes.NoError) {
				UnityEngine.Debug.LogWarning(errorDesc.ErrorCode);
				Common.VoidDelegate eventDelegate = () => {
					_sendAllEnergyCallback(errorDesc);
				};
				MainThreadInvocator.InvokeInMainThread(eventDelegate);
			}
		}
		
		/// <summary>
		/// Corresponds to send meat to all response.
		/// </summary>
		/// <param name='requestUrl'>
		/// Request URL.
		/// </param>
		/// <param name='errorDescription'>
		/// Error description.
		/// </param>
		/// <param name='data'>
		/// Data.
		/// </param>
		private static void OnSendMeatToAllCallback(string requestUrl, GSErrorDescription errorDescription, byte[] data) {
			
			try {
				PListDict resultDict;
				errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListDict>(errorDescription, data, out resultDict);
				
					
			} catch (Exception exc) {
				errorDescription = new GSErrorDescription (exc);
			}

			// Raised on the main thread whether or not the response was an error.
			Common.VoidDelegate eventDelegate = () => {
				_sendAllEnergyCallback(errorDescription);
			};
			MainThreadInvocator.InvokeInMainThread(eventDelegate);
		}
			
		}
}
