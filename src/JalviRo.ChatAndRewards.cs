/*
 * Wraps the client side of server calls for store payments, chat, ticket billing, reward
 * acceptance and PvP match logs, all as static members of the shared JalviRo class. Each public
 * request method subscribes a private handler to an event on a singleton (WebPayments,
 * ChatRequests, TicketBilling, Rewards, PVP) and then sends the request. The handler removes
 * itself when the reply arrives and stores the result in static state such as chatMessagesState,
 * UserDataStorage message lists, ticket flags or revenge_count. Ticket and reward replies only
 * raise flags. CheckForTicketOperationRecieved and CheckForRecievedRewards later consume those
 * flags, so they must be called repeatedly, for example every frame, for the results to reach the
 * UI.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Diagnostics;

using Ionic.Zlib;
using static JalviRo;
using Debug = UnityEngine.Debug;

public partial class JalviRo
{
    #region XSOLLA_PAYMENTS
    /// <summary>
    /// Handles the Facebook payments reply. When CheckForErrorRecieved reports an error, it
    /// unsubscribes and logs. On NoError it passes the raw item list string to
    /// RbkAPI.UserItemsLoaded. Any other code that CheckForErrorRecieved lets through is ignored.
    /// The handler unsubscribes on every path, so each subscription yields one call.
    /// </summary>
    private static void OnGetFbPaymentsResponse(GSErrorDescription operationResult, string itemsList)
    {
        if (CheckForErrorRecieved(operationResult, "OnGetFbPaymentsResponse"))
        {
            WebPayments.Instance.GetFbPaymentsResponse -= OnGetFbPaymentsResponse;

			Debug.LogError("OnGetFbPaymentsResponse error: " + operationResult.ErrorCode);
            return;
        }

        if (operationResult.ErrorCode == ErrorCodes.NoError)
        {
            Debug.LogWarning("**" + itemsList);
            RbkAPI.UserItemsLoaded(itemsList);
        }
        WebPayments.Instance.GetFbPaymentsResponse -= OnGetFbPaymentsResponse;
    }

	/// <summary>
	/// An empty steamId returns before subscribing, so no handler is left waiting. The send call
	/// receives the description before the lot id, the reverse of this method's parameter order.
	/// </summary>
	public static void GetSteamCheckOut(string steamId, string lot_id, string lot_descr)
	{

		if (string.IsNullOrEmpty(steamId)) {
            return;
        }
        
		Debug.Log (steamId + " " + lot_id + " " + lot_descr);

		WebPayments.Instance.GetSteamCheckOutResponse += OnGetSteamCheckOutResponse;
		WebPayments.Instance.SendGetSteamCheckOut (steamId, lot_descr, lot_id);
	}

	/// <summary>
	/// Nothing from the checkout reply is stored. The only effects are whatever
	/// CheckForErrorRecieved does with the result, a log on error, and removing this handler on
	/// both paths.
	/// </summary>
	private static void OnGetSteamCheckOutResponse(GSErrorDescription operationResult)
	{
		if (CheckForErrorRecieved (operationResult, "OnGetSteamCheckOutResponse", true)) {
			WebPayments.Instance.GetSteamCheckOutResponse -= OnGetSteamCheckOutResponse;
			Debug.LogError("OnGetSteamCheckOutResponse error: " + operationResult.ErrorCode);
            return;
		}

		WebPayments.Instance.GetSteamCheckOutResponse -= OnGetSteamCheckOutResponse;
	}

	/// <summary>
	/// As with checkout, an empty steamId returns before subscribing. lot_id and orderid go to the
	/// server unchecked.
	/// </summary>
	public static void GetSteamFinalize(string steamId, string lot_id, string orderid)
	{
		if (string.IsNullOrEmpty(steamId)) {
            return;
        }
        
		Debug.Log (steamId + " " + lot_id + " " + orderid);
		WebPayments.Instance.GetSteamFinalizeResponse += OnGetSteamFinalizeResponse;
		WebPayments.Instance.SendGetSteamFinalize (steamId, lot_id, orderid);
	}

	/// <summary>
	/// Both branches unsubscribe, so the handler runs once per finalize request. No result is kept.
	/// </summary>
	private static void OnGetSteamFinalizeResponse(GSErrorDescription operationResult)
	{
		if (CheckForErrorRecieved (operationResult, "OnGetSteamFinalizeResponse")) {
			WebPayments.Instance.GetSteamFinalizeResponse -= OnGetSteamFinalizeResponse;
			Debug.LogError("OnGetSteamFinalizeResponse error: " + operationResult.ErrorCode);
            return;
		}

		else {
			WebPayments.Instance.GetSteamFinalizeResponse -= OnGetSteamFinalizeResponse;
		}
	}
	#endregion

	#region CHAT
	/// <summary>
	/// Both the text and the recipient id must be non-empty. The sender name always comes from
	/// UserDataStorage.UserName, and to_nickname is passed through unchecked.
	/// </summary>
	public static void PushPrivateMessageToChat(string message, string user_id, string to_nickname) 
	{
		if( string.IsNullOrEmpty(message) ) {
			return;
		}

		if( string.IsNullOrEmpty(user_id) ) {
			return;
		}
		
		Debug.Log("message send: " + message );
		ChatRequests.Instance.pushPrivateMessageInvoker += OnPushPrivateMessageToChatResponse;

		ChatRequests.Instance.SendPushPrivateMessage (message, user_id, UserDataStorage.UserName, to_nickname);
	}

	/// <summary>
	/// Reply handler for private sends. It only logs failures and unsubscribes; the sent text is
	/// not added to any local list here.
	/// </summary>
	private static void OnPushPrivateMessageToChatResponse(GSErrorDescription operationResult)
	{
		if (CheckForErrorRecieved (operationResult, "OnPushPrivateMessageToChatResponse")) {
			ChatRequests.Instance.pushPrivateMessageInvoker -= OnPushPrivateMessageToChatResponse;
			Debug.LogError("OnPushPrivateMessageToChatResponse error: " + operationResult.ErrorCode);
            return;
		}
		else {
			ChatRequests.Instance.pushPrivateMessageInvoker -= OnPushPrivateMessageToChatResponse;
		}
	}

	/// <summary>
	/// Only the message text is validated. The current user's name is both appended to the log line
	/// and sent as the author.
	/// </summary>
	public static void PushOfficerMessageToChat(string message) {
		if( string.IsNullOrEmpty(message) ) {
			return;
		}

		Debug.Log("message send: " + message + UserDataStorage.UserName);
		ChatRequests.Instance.pushOfficerMessageInvoker += OnPushOfficerMessageToChatResponse;

		ChatRequests.Instance.SendPushOfficerMessage (message, UserDataStorage.UserName);
	}

	private static void OnPushOfficerMessageToChatResponse(GSErrorDescription operationResult)
	{
		if (CheckForErrorRecieved (operationResult, "OnPushOfficerMessageToChatResponse")) {
			ChatRequests.Instance.pushOfficerMessageInvoker -= OnPushOfficerMessageToChatResponse;
			Debug.LogError("OnPushOfficerMessageToChatResponse error: " + operationResult.ErrorCode);
            return;
		}
		else {
			ChatRequests.Instance.pushOfficerMessageInvoker -= OnPushOfficerMessageToChatResponse;
		}
	}

	/// <summary>
	/// Returns before subscribing until JalviRoInited is set, so no chat-state request is sent
	/// before initialisation.
	/// </summary>
	public static void UpdateChatsStates() {
		if (!JalviRoInited) return;

		ChatRequests.Instance.getChatStateInvoker += OnUpdateChatsStates;

		ChatRequests.Instance.SendGetChatStates ();
	}

	/// <summary>
	/// On success, stores the reply in chatMessagesState and then refreshes the map chat counter
	/// and the chat window indicators, but only for windows currently shown. Unlike the message
	/// handlers, these window calls run directly on the thread that raised the event, not through
	/// MainThreadInvocator.
	/// </summary>
	private static void OnUpdateChatsStates (GSErrorDescription operationResult, ChatState chState)
	{
		if (CheckForErrorRecieved (operationResult, "OnPushPrivateMessageToChatResponse")) {
			ChatRequests.Instance.getChatStateInvoker -= OnUpdateChatsStates;
			Debug.LogError("OnUpdateChatsStates error: " + operationResult.ErrorCode);
            return;
		}

		else {
			ChatRequests.Instance.getChatStateInvoker -= OnUpdateChatsStates;
			chatMessagesState = chState;

			// update pimp if needed
			if (WindowScriptCore<MapWindow>.IsInstantiatedAndShown()) {
				MapWindow.UpdateChatCount ();
			}

			if (WindowScriptCore<ChatWindow>.IsInstantiatedAndShown()) {
				WindowScriptCore<ChatWindow>.instance.updatePimps ();
			}
		}
	}

	/// <summary>
	/// There is no JalviRoInited check here, unlike UpdateChatsStates. Each call adds one more
	/// subscription until a reply removes it.
	/// </summary>
	public static void GetPrivateChatMessages ()
	{
		ChatRequests.Instance.getPrivateMessageInvoker += OnGetPrivateChatMessages;
		ChatRequests.Instance.GetPrivateMessage ();
	}

	/// <summary>
	/// The reply array goes into the shared recieved_common_posts field, which the officer handler
	/// also writes. The queued action reads that field when it runs, so it passes whichever private
	/// or officer reply was stored last.
	/// </summary>
	private static void OnGetPrivateChatMessages (GSErrorDescription operationResult, CommonMessage[] msg)
	{
		if (CheckForErrorRecieved (operationResult, "OnGetPrivateChatMessages")) {
			ChatRequests.Instance.getPrivateMessageInvoker -= OnGetPrivateChatMessages;
			Debug.LogError("OnGetPrivateChatMessages error: " + operationResult.ErrorCode);
            return;
		}

		ChatRequests.Instance.getPrivateMessageInvoker -= OnGetPrivateChatMessages;

		recieved_common_posts = msg;

		// The window update is deferred to the main thread. Even then it delivers only if the chat
		// window is shown and ChatWindow.WaitingForPosts() is true; otherwise the posts remain
		// only in recieved_common_posts.
		MainThreadInvocator.InvokeInMainThread(() => 	
		{
			// update pimp if needed
			if (WindowScriptCore<ChatWindow>.IsInstantiatedAndShown() && ChatWindow.WaitingForPosts() ) {
				WindowScriptCore<ChatWindow>.instance.RecievePrivatePosts(recieved_common_posts);
			}
		});
	}

	/// <summary>
	/// Officer channel request, mirroring GetPrivateChatMessages, with the reply routed to
	/// OnGetOfficerChatMessages.
	/// </summary>
	public static void GetOfficerChatMessages ()
	{
		ChatRequests.Instance.getOfficerMessageInvoker += OnGetOfficerChatMessages;
		ChatRequests.Instance.GetOfficerMessage ();
	}

	/// <summary>
	/// Same flow as the private handler: it writes the shared recieved_common_posts field and
	/// defers delivery to RecieveOfficersPosts on the main thread.
	/// </summary>
	private static void OnGetOfficerChatMessages (GSErrorDescription operationResult, CommonMessage[] msg)
	{
		if (CheckForErrorRecieved (operationResult, "OnGetOfficerChatMessages")) {
			ChatRequests.Instance.getOfficerMessageInvoker -= OnGetOfficerChatMessages;
			Debug.LogError("OnGetOfficerChatMessages error: " + operationResult.ErrorCode);
            return;
		}

		ChatRequests.Instance.getOfficerMessageInvoker -= OnGetOfficerChatMessages;

		recieved_common_posts = msg;

		MainThreadInvocator.InvokeInMainThread(() => 	
			{
				// update pimp if needed
				if (WindowScriptCore<ChatWindow>.IsInstantiatedAndShown() && ChatWindow.WaitingForPosts() ) {
					WindowScriptCore<ChatWindow>.instance.RecieveOfficersPosts(recieved_common_posts);
				}
		});
	}
		


	/// <summary>
	/// The global channel is addressed by passing an empty string as the country.
	/// PushMessageToCountryChat uses the same SendPushMessage call with a language code instead.
	/// </summary>
	public static void PushMessageToChat(string message) {

		if( string.IsNullOrEmpty(message) ) {
			return;
		}
		
		Debug.Log("message send: " + message );
		ChatRequests.Instance.pushMessageInvoker += OnPushMessageToChatResponse;

		ChatRequests.Instance.SendPushMessage (message, string.Empty);
	}

	/// <summary>
	/// This handler shares pushMessageInvoker with the country-chat handler. If both are
	/// subscribed, one reply invokes both, and each removes itself.
	/// </summary>
	private static void OnPushMessageToChatResponse(GSErrorDescription operationResult)
	{
		if (CheckForErrorRecieved (operationResult, "OnPushMessageToChatResponse")) {
			ChatRequests.Instance.pushMessageInvoker -= OnPushMessageToChatResponse;
			Debug.LogError("OnPushMessageToChatResponse error: " + operationResult.ErrorCode);
            return;
		}
		else {
			ChatRequests.Instance.pushMessageInvoker -= OnPushMessageToChatResponse;
		}
	}

	/// <summary>
	/// Requests the global channel. The reply is merged into UserDataStorage.AllMessages by
	/// OnGetChatMessages.
	/// </summary>
	public static void GetChatMessages ()
	{
		ChatRequests.Instance.getMessageInvoker += OnGetChatMessages;
		ChatRequests.Instance.SendGetMessage ();
	}

	/// <summary>
	/// A reply carrying a non-empty country belongs to a country channel and is dropped after
	/// unsubscribing. Otherwise new messages are merged into AllMessages, deduplicated by
	/// message_id through AllMessagesIds, and the whole list is handed to the chat window.
	/// </summary>
	private static void OnGetChatMessages (GSErrorDescription operationResult, CommonMessage[] msg, string country)
	{
		if (CheckForErrorRecieved (operationResult, "OnGetChatMessages")) {
			ChatRequests.Instance.getMessageInvoker -= OnGetChatMessages;
			Debug.LogError("OnGetChatMessages error: " + operationResult.ErrorCode);
            return;
		}

		ChatRequests.Instance.getMessageInvoker -= OnGetChatMessages;
		
		if( !string.IsNullOrEmpty( country ) ) {
			Debug.LogError( "has country! " + country );
			return;
		}

		// Worked example: stored ids {a, b} and a reply of [b, c]. Only c is added, MessagesSorted
		// becomes true, and the list is sorted once. A reply of only known ids skips the sort.
		if (msg.Length > 0) {

			bool MessagesSorted = false;

			foreach (CommonMessage singleMessage in msg) {

				// if not contains -> add
				if( UserDataStorage.AllMessagesIds.Contains(singleMessage.message_id) == false ) {

					// NEW TIME
					if (string.IsNullOrEmpty(singleMessage.from_profile_id)) {
						// A message with no sender profile gets the current server time as its
						// publish time. It therefore sorts at the moment it was first received,
						// not at its server date.
						singleMessage.publishDateTime = UserDataStorage.serverNowTime;
					}


					UserDataStorage.AllMessagesIds.Add(singleMessage.message_id);
					UserDataStorage.AllMessages.Add(singleMessage);
					MessagesSorted = true;
				}
			}

			if( MessagesSorted ) {
				// Sorts ascending by publishDateTime. List.Sort is not stable, so messages with
				// equal timestamps may change relative order between merges.
				UserDataStorage.AllMessages.Sort(delegate(CommonMessage x, CommonMessage y) {
					return x.publishDateTime.CompareTo(y.publishDateTime);
				});
			}
		}

		MainThreadInvocator.InvokeInMainThread(() => 	
		{
			// update pimp if needed
			if (WindowScriptCore<ChatWindow>.IsInstantiatedAndShown() && ChatWindow.WaitingForPosts() ) {
				WindowScriptCore<ChatWindow>.instance.RecieveAllPosts(UserDataStorage.AllMessages);
			}
		});
	}

	/// <summary>
	/// The ids string goes to the server as given. An empty second argument marks these as
	/// global-channel messages, in contrast with SetCountryMessageToViewed.
	/// </summary>
	public static void SetMessageToViewed(string ids) {
		
		if( string.IsNullOrEmpty(ids) ) {
			return;
		}
		
		Debug.Log("ids send: " + ids );
		ChatRequests.Instance.viewedMessageInvoker += OnSetMessageToViewedResponse;
		
		ChatRequests.Instance.SendViewedMessage (ids, string.Empty);
	}

	private static void OnSetMessageToViewedResponse(GSErrorDescription operationResult)
	{
		if (CheckForErrorRecieved (operationResult, "OnSetMessageToViewedResponse")) {
			ChatRequests.Instance.viewedMessageInvoker -= OnSetMessageToViewedResponse;
			Debug.LogError("OnSetMessageToViewedResponse error: " + operationResult.ErrorCode);
            return;
		}
		else {
			ChatRequests.Instance.viewedMessageInvoker -= OnSetMessageToViewedResponse;
		}
	}

	/// --------------- COUNTRY -----------------

	public static void PushMessageToCountryChat(string message) {
		
		// Empty text is dropped before subscribing. Otherwise the lowercase name of Localization's
		// currentLanguage is the channel key passed to SendPushMessage.
		if( string.IsNullOrEmpty(message) ) {
			return;
		}
		
		Debug.Log("message send: " + message + " " + Localization.instance.currentLanguage.ToString().ToLower());
		ChatRequests.Instance.pushMessageInvoker += OnPushMessageToCountryChatResponse;

		ChatRequests.Instance.SendPushMessage (message, Localization.instance.currentLanguage.ToString().ToLower());
	}
	
	/// <summary>
	/// This handler shares pushMessageInvoker with OnPushMessageToChatResponse, so a pending global
	/// send and a pending country send both react to the same raised event.
	/// </summary>
	private static void OnPushMessageToCountryChatResponse(GSErrorDescription operationResult)
	{
		if (CheckForErrorRecieved (operationResult, "OnPushMessageToCountryChatResponse")) {
			ChatRequests.Instance.pushMessageInvoker -= OnPushMessageToCountryChatResponse;
			Debug.LogError("OnPushMessageToCountryChatResponse error: " + operationResult.ErrorCode);
            return;
		}
		else {
			ChatRequests.Instance.pushMessageInvoker -= OnPushMessageToCountryChatResponse;
		}
	}
	
	/// <summary>
	/// The country channel is chosen by the lowercase current language, the same key the country
	/// push uses.
	/// </summary>
	public static void GetChatCountryMessages ()
	{
		ChatRequests.Instance.getCountryMessageInvoker += OnGetChatCountryMessages;
		ChatRequests.Instance.SendGetCountryMessage (Localization.instance.currentLanguage.ToString().ToLower());
	}
	
	/// <summary>
	/// This mirrors OnGetChatMessages, but with the country test inverted: a reply without a
	/// country is dropped. New messages are deduplicated by CountryMessagesIds. Publish times are
	/// never rewritten here, so sorting uses the server's own values.
	/// </summary>
	private static void OnGetChatCountryMessages (GSErrorDescription operationResult, CommonMessage[] msg, string country)
	{
		if (CheckForErrorRecieved (operationResult, "OnGetChatCountryMessages")) {
			ChatRequests.Instance.getCountryMessageInvoker -= OnGetChatCountryMessages;
			Debug.LogError("OnGetChatCountryMessages error: " + operationResult.ErrorCode);
            return;
		}

		ChatRequests.Instance.getCountryMessageInvoker -= OnGetChatCountryMessages;

		if( string.IsNullOrEmpty( country ) ) {
			Debug.LogError( "no country");
			return;
		}
		
		if (msg.Length > 0) {
			
			bool MessagesSorted = false;
			
			foreach (CommonMessage singleMessage in msg) {

				// if not contains -> add
				if( UserDataStorage.CountryMessagesIds.Contains(singleMessage.message_id) == false ) {
					UserDataStorage.CountryMessagesIds.Add(singleMessage.message_id);
					UserDataStorage.CountryMessages.Add(singleMessage);
					MessagesSorted = true;
				}
			}
			
			if( MessagesSorted ) {
				UserDataStorage.CountryMessages.Sort(delegate(CommonMessage x, CommonMessage y) {
					return x.publishDateTime.CompareTo(y.publishDateTime);
				});
			}
		}
		
		MainThreadInvocator.InvokeInMainThread(() => 	
		{
			// update pimp if needed
			if (WindowScriptCore<ChatWindow>.IsInstantiatedAndShown() && ChatWindow.WaitingForPosts() ) {
				WindowScriptCore<ChatWindow>.instance.RecieveCountryPosts(UserDataStorage.CountryMessages);
			}
		});
	}
	
	/// <summary>
	/// Unlike the country push and get calls, this one derives its key from GetPreferedLanguage
	/// rather than currentLanguage. It shares viewedMessageInvoker with SetMessageToViewed.
	/// </summary>
	public static void SetCountryMessageToViewed(string ids) {
		
		if( string.IsNullOrEmpty(ids) ) {
			return;
		}
		
		Debug.Log("ids send: " + ids );
		ChatRequests.Instance.viewedMessageInvoker += OnSetCountryMessageToViewedResponse;

		ChatRequests.Instance.SendViewedMessage (ids, Localization.instance.GetPreferedLanguage().ToString().ToLower() );
	}
	
	/// <summary>
	/// Like the other single-shot handlers, this only unsubscribes and logs on error. The viewed
	/// state is not mirrored locally.
	/// </summary>
	private static void OnSetCountryMessageToViewedResponse(GSErrorDescription operationResult)
	{
		if (CheckForErrorRecieved (operationResult, "OnSetCountryMessageToViewedResponse")) {
			ChatRequests.Instance.viewedMessageInvoker -= OnSetCountryMessageToViewedResponse;
			Debug.LogError("OnSetCountryMessageToViewedResponse error: " + operationResult.ErrorCode);
            return;
		}
		else {
			ChatRequests.Instance.viewedMessageInvoker -= OnSetCountryMessageToViewedResponse;
		}
	}

	#endregion

	#region XSOLLA_PAYMENTS
	/// <summary>
	/// Only userId is required. projectId may be empty and is still sent.
	/// </summary>
	public static void GetXsollaPayments(string userId, string projectId)
	{
        if (string.IsNullOrEmpty(userId))
            return;

		Debug.Log (userId + " " + projectId + " ");

		WebPayments.Instance.GetXsollaPaymentsResponse += OnGetXsollaPaymentsResponse;
		WebPayments.Instance.SendGetXsollaPayments(userId, projectId);
	}

	/// <summary>
	/// Same handling as the Facebook payments reply. Only a NoError result forwards the item list
	/// to RbkAPI.UserItemsLoaded, and the handler is removed on both exits.
	/// </summary>
	private static void OnGetXsollaPaymentsResponse(GSErrorDescription operationResult, string itemsList)
	{


		if (CheckForErrorRecieved(operationResult, "OnGetXsollaPaymentsResponse"))
        {
            Debug.LogError("OnGetXsollaPaymentsResponse error: " + operationResult.ErrorCode);
            WebPayments.Instance.GetXsollaPaymentsResponse -= OnGetXsollaPaymentsResponse;
			return;
        }

		if (operationResult.ErrorCode == ErrorCodes.NoError)
        {
            Debug.LogWarning("**" + itemsList);

			RbkAPI.UserItemsLoaded(itemsList);
        }
        WebPayments.Instance.GetXsollaPaymentsResponse -= OnGetXsollaPaymentsResponse;
    }
    #endregion

	#region FACEBOOK&KONGREGATE LOGIN & UPDATE
	/// <summary>
	/// This is a fire-and-forget call: no handler is subscribed, so the caller never learns the
	/// outcome. An empty id sends nothing.
	/// </summary>
	public static void SendUpdateFacebookLogIn(string fb_id)
    {
        if (string.IsNullOrEmpty(fb_id) )
        {
            return;
        }

        WebPayments.Instance.SendUpdateFacebookLogInData(fb_id);
    }

    /// <summary>
    /// Both values are required. If either is empty, the call is logged with its arguments and no
    /// request is sent.
    /// </summary>
    public static void SendSyncKongPayments(string user_Id, string project_url)
    {
        if (string.IsNullOrEmpty(user_Id) || string.IsNullOrEmpty(project_url) )
        {
			Debug.Log ("888WebPayments.Instance.SendSyncKongPaymentsData (user_Id, project_url);" + user_Id + " " + project_url);
			return;
        }

        WebPayments.Instance.SendSyncKongPaymentsData(user_Id, project_url);
    }

    #endregion
	#region BILLING

	/// <summary>
	/// The ticket list reply is handled by OnGetTicketsRecieved, which sets hasTicketsRecieved for
	/// later readers.
	/// </summary>
	public static void GetAllTickets( )	{

		TicketBilling.Instance.TicketGetResponse += OnGetTicketsRecieved;
		TicketBilling.Instance.GetTicketData();
	}


	/// <summary>
	/// Unsubscribes before the error check, so a failure also leaves no handler behind. A null
	/// payload keeps the previous _dailyTicketXml, but still sets hasTicketsRecieved. The error
	/// path leaves that flag unchanged.
	/// </summary>
	private static void OnGetTicketsRecieved(GSErrorDescription operationResult, byte[] xmlData)
	{
		
		TicketBilling.Instance.TicketGetResponse -= OnGetTicketsRecieved;
		
		if (CheckForErrorRecieved(operationResult, "OnGetTicketsRecieved"))
		{
			Debug.LogError("OnGetTicketsRecieved error: " + operationResult.ErrorCode);
            return;
		}
		
		if (xmlData != null)
		{
			_dailyTicketXml = MyUtil.BytesToObject<DailyTicketXml[]>(xmlData);
		}

		hasTicketsRecieved = true;
	}

	/// <summary>
	/// Records the outcome for CheckForTicketOperationRecieved. On a reported error both flags are
	/// cleared, so polling does nothing. Otherwise the operation is marked received, and success
	/// means ErrorCode is NoError. This handler does not unsubscribe itself.
	/// </summary>
	private static void OnTicketSendResponse(
		GSErrorDescription operationResult,
		byte[] xmlData
	)
	{
		if (CheckForErrorRecieved(operationResult, "OnTicketSendResponse"))
		{
			Debug.LogError("OnTicketSendResponse error: " + operationResult.ErrorCode);
			HasTicketOperationRecieved = false;
			TicketRecievedSuccess = false;
            return;
		}
		
		Debug.Log("OnTicketSendResponse error: " + operationResult.ErrorCode);
		HasTicketOperationRecieved = true;
		TicketRecievedSuccess = (operationResult.ErrorCode == ErrorCodes.NoError);

	}

	/// <summary>
	/// Follows the same flag protocol as OnTicketSendResponse, so send and upgrade results are
	/// reported through the same poll.
	/// </summary>
	private static void OnTicketUpgradeResponse(
		GSErrorDescription operationResult,
		byte[] xmlData
	)
	{
		if (CheckForErrorRecieved(operationResult, "OnTicketUpgradeResponse"))
		{
			Debug.LogError("OnTicketUpgradeResponse error: " + operationResult.ErrorCode);
			HasTicketOperationRecieved = false;
			TicketRecievedSuccess = false;
            return;
		}
		
		Debug.Log("OnTicketUpgradeResponse error: " + operationResult.ErrorCode);
		HasTicketOperationRecieved = true;
		TicketRecievedSuccess = (operationResult.ErrorCode == ErrorCodes.NoError);
	}

	#endregion

	#region PVP_REWARDS

	/// <summary>
	/// Sets an empty array rather than null, so CheckForRecievedRewards can loop over zero rewards
	/// once the flag is consumed.
	/// </summary>
	private static void HandleNoRewardsRecieved()
	{
		allRecievedRewards = new RemoteRewardData[0];
		HasAllRewardsRecieved = true;
	}

	/// <summary>
	/// Paid-rewards counterpart of HandleNoRewardsRecieved. It sets an empty array and raises
	/// HasAllPaideRewardsRecieved.
	/// </summary>
	private static void HandleNoPaidRewardsRecieved()
	{
		allPaidRecievedRewards = new RemotePaidRewardData[0];
		HasAllPaideRewardsRecieved = true;
	}

	#endregion

	#region REWARDS

	/// <summary>
	/// The key is id, an underscore, and quantity. For example, id "r7" with quantity 50 gives
	/// "r7_50". AcceptRewardsList stores 50 under that key, so a lookup hit returns true. A reward
	/// with no entry returns false.
	/// </summary>
	public static bool RewardIsAccepting(RemoteRewardData reward) {
		int acceptingRewardCount = -1;
		string id_count = reward.id + "_" + reward.reward.quantity;
		if (acceptingRewardsIdsAndCounts.TryGetValue(id_count, out acceptingRewardCount))
		{
			return (acceptingRewardCount == reward.reward.quantity);
		}
		else
		{	
			return false;
		}	
	}

	/// <summary>
	/// Adds gems to the running GemsForRewardsRecieveid total. Unlike AcceptRewardsList, it does
	/// not record the reward in acceptingRewardsIdsAndCounts, so RewardIsAccepting stays false for
	/// it.
	/// </summary>
	public static void AcceptReward (RemoteRewardData reward)
	{
		if (reward.reward.Type == LevelReward.RewardType.GEMS) {
			GemsForRewardsRecieveid = GemsForRewardsRecieveid + reward.reward.quantity;
		}

		Rewards.Instance.AcceptRewardsReceived += OnAcceptRewardsReceived;
		string id = reward.id;
		string quantity = reward.reward.quantity.ToString();
		Rewards.Instance.AcceptRewards(id, quantity, Account.Instance.Revision);
	}

	/// <summary>
	/// Sums gem quantities and registers each id_quantity key as pending acceptance. A duplicate
	/// key is logged and not re-added. Ids and counts are joined in list order, so position n in
	/// both strings refers to the same reward.
	/// </summary>
	public static void AcceptRewardsList(List<RemoteRewardData> rewards)
	{
		foreach (RemoteRewardData rew in rewards) {
			if (rew.reward.Type == LevelReward.RewardType.GEMS) {
				GemsForRewardsRecieveid = GemsForRewardsRecieveid + rew.reward.quantity;
			}
		}

		List<string> ids = rewards.ConvertAll<string>(new Converter<RemoteRewardData, string>((RemoteRewardData rew) => rew.id));
		foreach (RemoteRewardData rew in rewards)
		{
			string id_count = rew.id + "_" + rew.reward.quantity;
			if (!acceptingRewardsIdsAndCounts.ContainsKey(id_count))
			{
				acceptingRewardsIdsAndCounts.Add(id_count, rew.reward.quantity);
			} else {
				Debug.LogError("acceptingRewardsIdsAndCounts Contains reward: " + id_count);
			}	
		}
	
		string id_s =  MyUtil.StringListToString( ids );

		// The counts sent to the server come from RewardQuantity, while the pending keys above use
		// reward.quantity.
		List<string> counts = rewards.ConvertAll<string>(new Converter<RemoteRewardData, string>((RemoteRewardData rew) => rew.reward.RewardQuantity.ToString()));
		string counts_s = MyUtil.StringListToString( counts );

		Debug.Log( "AcceptRewardsList " + id_s + ", reward_counts " + counts_s );

		Rewards.Instance.AcceptRewardsReceived += OnAcceptRewardsReceived;
		Rewards.Instance.AcceptRewards(id_s, counts_s, Account.Instance.Revision);
	}

	/// <summary>
	/// Unsubscribes first. If the server answers RewardAlreadyAccepted and includes data,
	/// allRecievedRewards is replaced by that array and each entry is logged. This handler never
	/// removes keys from acceptingRewardsIdsAndCounts, so those rewards keep being skipped by
	/// CheckForRecievedRewards.
	/// </summary>
	private static void OnAcceptRewardsReceived(GSErrorDescription operationResult, byte[] rewardsData)
	{
		string logMsg = "OnAcceptRewardsReceived . Error: " + operationResult.ErrorCode
			+ ", Message: "+ operationResult.Message;

		Rewards.Instance.AcceptRewardsReceived -= OnAcceptRewardsReceived;

		if(rewardsData != null && operationResult.ErrorCode == ErrorCodes.RewardAlreadyAccepted)
		{	
			allRecievedRewards = MyUtil.BytesToObject<RemoteRewardData[]>(rewardsData);
			for (int i = 0 ; i < allRecievedRewards.Length ; i++) {
				RemoteRewardData reward = allRecievedRewards [i];
				Debug.LogError ("ALREADY ACCEPTED: " + reward.ToString());
			}
		}

		if (CheckForErrorRecieved(operationResult, "OnAcceptRewardsReceived", true))
		{
			Debug.LogError(logMsg);
			// Only transport-level failures clear ShouldSkipServerErrorAfterUnpause and go to
			// HandleWebError. Other errors are only logged.
			if (operationResult.ErrorCode == ErrorCodes.WebError ||
				operationResult.ErrorCode == ErrorCodes.GSRequestFail)
			{
				Initializer.ShouldSkipServerErrorAfterUnpause = false;
				HandleWebError(operationResult, "OnAcceptRewardsReceived", false);
			}
            return;
		}

		Debug.Log(logMsg);
	}


	#endregion

	/// <summary>
	/// Consumes the flag before notifying UserDataBankModule, so each ticket reply is reported once
	/// even if this is polled every frame.
	/// </summary>
	public static void CheckForTicketOperationRecieved () {
		if (HasTicketOperationRecieved) {
			HasTicketOperationRecieved = false;
			UserDataBankModule.OnTicketOperationRecieved(TicketRecievedSuccess);
		}
	}

	/// <summary>
	/// Polls two independent reward flags, clearing each before processing. The general rewards
	/// pass clears the storage lists for rewardTypesToRecieve, then refills them from
	/// allRecievedRewards.
	/// </summary>
	public static void CheckForRecievedRewards() {
		if (HasAllRewardsRecieved)
		{
			HasAllRewardsRecieved = false;

			List<RemoteRewardData> rewardsToAccept = new List<RemoteRewardData>();
			UserDataStorage.CleatRewardListsByTypes(rewardTypesToRecieve);
            bool isHiddenReward = false;
            bool notHiddenRewardRecieved = false;
			for (int i = 0 ; i < allRecievedRewards.Length ; i++) {
				RemoteRewardData reward = allRecievedRewards [i];
				// A reward whose id_quantity key is pending acceptance is skipped entirely: it is
				// neither stored nor applied.
				if (RewardIsAccepting (reward)) {
					Debug.LogError ("REWARD WITH ID =  " + reward.id + " IS ACCEPTING, NOT COUNTING IT: " + reward.ToString ());
				} else {
					if (reward.reward.Type == LevelReward.RewardType.ITEM) {
						reward.reward.SetRewardItemId ();
					}

                    // Hidden rewards are applied and accepted automatically below. Visible rewards
                    // go into UserDataStorage by type, and types other than custom, social and
                    // daily are ignored.
                    if (reward.is_hidden == 1)
                    {
                        isHiddenReward = true;

                        rewardsToAccept.Add(reward);
                        Debug.Log("Accept hidden reward: " + reward.ToString());
                    }
                    else
                    {
                        switch (reward.type)
                        {
                            case RemoteRewardType.custom:
                            case RemoteRewardType.social:
                                // AddRewardFromServer is called first, so it runs for every custom
                                // or social reward even after the flag is already true. Daily
                                // rewards never set the flag.
                                notHiddenRewardRecieved = UserDataStorage.AddRewardFromServer(reward) || notHiddenRewardRecieved;
                                break;
                            case RemoteRewardType.daily:
                                UserDataStorage.AddDailyRewardFromServer(reward);
                                break;
                            default:
                                break;
                        }
                    }
                }
			}

			// If the map is shown, counts refresh at once. Otherwise MapWindow.HasRewardsRecieved
			// records them for later, but only while the map is waiting for custom rewards.
			if (MapWindow.WaitingForCustomRewards) {
				if (WindowScriptCore<MapWindow>.IsInstantiatedAndShown ()) {
					WindowScriptCore<MapWindow>.instance.UpdateRewardCount ();
					WindowScriptCore<MapWindow>.instance.RecieveCustomRewards ();
				} else {
					MapWindow.HasRewardsRecieved = true;
				}
			}

			// Each hidden gem reward commits its gems with the reward id as offer id. Every hidden
			// reward is applied locally, then all are accepted in one AcceptRewardsList request,
			// which also marks them pending.
			if (rewardsToAccept.Count > 0) {

				foreach (RemoteRewardData rew in rewardsToAccept) {

					if (rew.reward.Type == LevelReward.RewardType.GEMS) {
						string offer_id = rew.id;
						int gems = rew.reward.quantity;
						string cashQuantity = gems.ToString ();
						changeGemsAddNew (GemsCommitReasons.REWARDS, offer_id.ToString (), string.Empty, cashQuantity, string.Empty);
					}

					UserDataStorage.ApplyReward (rew.reward);
				}

				AcceptRewardsList (rewardsToAccept);
			}

            // The partial attribute save runs when a hidden reward was applied or a visible custom
            // or social reward was added.
            if (isHiddenReward || notHiddenRewardRecieved)
            {
                UserDataStorage.SaveCurrentUserData(UserData.GetFieldsForPartialCommit(PartialCommitType.Attributes));
            }
        }

		// For PvP, copies pvp_Rewards, sorts the copy with RemoteRewardData.SortFunction, and
		// empties stored PvP rewards before adding back only the strike and win subtypes.
		if (HasPvPRewardsRecieved)
		{
			HasPvPRewardsRecieved = false;

			List<RemoteRewardData> rewardsData = new List<RemoteRewardData>(pvp_Rewards);
			rewardsData.Sort(RemoteRewardData.SortFunction);
			UserDataStorage.EmptyRecievedPvP_Rewards();
			for (int i = 0 ; i < rewardsData.Count ; i++)
			{
				var data = rewardsData[i];
				if (data.subtype == PVPRemoteRewardSubtype.strike || data.subtype == PVPRemoteRewardSubtype.win) {
					UserDataStorage.AddPvPRewardFromServer (data);
				}
            }

			// Delivers the rebuilt PvP list once to LevelCompletedWindow.instance. There is no
			// shown check, so the window instance must exist while WaitingForPvPWinRewards is set.
			if (WaitingForPvPWinRewards) {
				WaitingForPvPWinRewards = false;
				WindowScriptCore<LevelCompletedWindow>.instance.RecieveExternalVictoryRewards (UserDataStorage.GetPvPRewardsFromServer ());
			}

		}


	}
	
	/// <summary>
	/// Requests defence matches only, through GetOnlyDefenceMatchLog.
	/// </summary>
	public static void GetPvPMatchLog()
	{
		GetOnlyDefenceMatchLog ();
	}

	/// <summary>
	/// Uses the same window parameters as the match log (seconds left, timestamp up to now, limit)
	/// but sets no match type.
	/// </summary>
	public static void GetRevengeCount()
	{
		PVP.Instance.OnGetRevengeCountResponse += HandleOnGetRevengeCountResponse;

		int timestamp = GetTimestampForMatchLog();

		PVP.GetMatchesLogParams p = new PVP.GetMatchesLogParams();
		p.SetSecondsLeftParam(Constants.MATCH_LOG_SECONDS_LEFT);
		p.SetToTimetampParam(timestamp);
		p.SetLimitParam(Constants.PVP_MATCH_LOG_LIMIT);

		PVP.Instance.GetRevengeCount(p);
	}

	/// <summary>
	/// Unsubscribes before checking. revenge_count and HasRevengeCountRecieved change only on
	/// NoError, so a failure leaves the previous count in place.
	/// </summary>
	private static void HandleOnGetRevengeCountResponse(GSErrorDescription operationResult, int _revenge_count)
	{
		PVP.Instance.OnGetRevengeCountResponse -= HandleOnGetRevengeCountResponse;

		bool revengeCountError = CheckForErrorRecieved(operationResult, "HandleOnGetRevengeCountResponse");
		if (revengeCountError)
		{
            return;
		}

		if (operationResult.ErrorCode == ErrorCodes.NoError)
		{
			revenge_count = _revenge_count;

			HasRevengeCountRecieved = true;
		}
	}

	/// <summary>
	/// Converts serverNowTime to whole Unix seconds, truncating fractions. For example, a server
	/// time 1,000,000.7 seconds after the UTC epoch returns 1000000.
	/// </summary>
	private static int GetTimestampForMatchLog()
	{
		DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		TimeSpan diff = UserDataStorage.serverNowTime - unixEpoch;
		return (int)diff.TotalSeconds;
	}

	/// <summary>
	/// Requests defence matches with the seconds-left window, the current server timestamp, and
	/// Constants.PVP_MATCH_LOG_LIMIT. The reply goes to OnGetOnlyDefenceMatchesResponse.
	/// </summary>
	private static void GetOnlyDefenceMatchLog()
	{
		PVP.Instance.OnGetMatchesLogResponse += OnGetOnlyDefenceMatchesResponse;
		
		int timestamp = GetTimestampForMatchLog();
		
		PVP.GetMatchesLogParams p = new PVP.GetMatchesLogParams();
		p.SetMatchTypeParam(PvPMatchType.Defence);
		p.SetSecondsLeftParam(Constants.MATCH_LOG_SECONDS_LEFT);
		p.SetToTimetampParam(timestamp);
		p.SetLimitParam(Constants.PVP_MATCH_LOG_LIMIT);
		
		PVP.Instance.GetMatchesLog(p);
	}

	/// <summary>
	/// Builds the same defence query as GetOnlyDefenceMatchLog but without a limit parameter, and
	/// routes the reply to OnGetDefenceMatchesResponse instead.
	/// </summary>
	private static void GetDefenceMatchLog()
	{
		PVP.Instance.OnGetMatchesLogResponse += OnGetDefenceMatchesResponse;
		
		int timestamp = GetTimestampForMatchLog();
		
		PVP.GetMatchesLogParams p = new PVP.GetMatchesLogParams();
		p.SetMatchTypeParam(PvPMatchType.Defence);
		p.SetSecondsLeftParam(Constants.MATCH_LOG_SECONDS_LEFT);
		p.SetToTimetampParam(timestamp);
		
		PVP.Instance.GetMatchesLog(p);
	}
}
