/*
 * Wraps the chat endpoints of a game server behind one singleton: Init builds every endpoint URL
 * from a base address and creates the instance, and each chat operation is a Send/Get method plus
 * a matching On... handler. A request method builds a GSRequest, adds any form fields and passes
 * its handler as the async callback. If building or sending throws or reports an error at once, it
 * raises its event right away with null results. Otherwise the handler later decodes the plist
 * response, turns the JSON string it holds into typed objects and raises the same event with the
 * error status and the result. Init must run before Instance is read, and Reset allows Init to run
 * again.
 */
using System;
using UnityEngine;
using PList;
using static PList.PListContainer;

public partial class JalviRo
{
	/// <summary>
	/// Singleton nested in the partial JalviRo class. The private constructor means Init is the
	/// only place an instance is created, and every caller reaches it through Instance.
	/// </summary>
	public class ChatRequests
	{
		#region API requests

		/// <summary>
		/// Null until Init runs and null again after Reset. Instance throws while it is null.
		/// </summary>
		private static ChatRequests _instance;

		/// <summary>
		/// The endpoint URLs are static and Reset does not clear them, so they keep the last base
		/// address until the next Init overwrites them. UrlForSoftHandleError compares against
		/// these values.
		/// </summary>
		private static string _pushPrivateMessageUrl;
		private static string _pushOfficerMessageUrl;
		private static string _pushMessageUrl;
		private static string _getMessagesUrl;
		private static string _getCountryMessagesUrl;
		private static string _getPrivateMessagesUrl;
		private static string _getOfficerMessagesUrl;
		private static string _viewedMessageUrl;
		private static string _getChatStates;

		/// <summary>
		/// One lock object guards the add and remove accessors of every event, so subscribing to
		/// different events is serialized on the same lock. Raising an event does not take this
		/// lock.
		/// </summary>
		private readonly object _lock = new object();

		/// <summary>
		/// Private, so instances can only come from Init.
		/// </summary>
		private ChatRequests()
		{
		}

		/// <summary>
		/// Throws instead of creating an instance lazily, because the endpoint URLs only exist
		/// after Init has been given a base address.
		/// </summary>
		public static ChatRequests Instance 
		{
			get
			{
				if(_instance == null)
				{
					throw new System.ApplicationException("Not initialized!");
				}
				return _instance;
			}
		}
		
		/// <summary>
		/// Drops only the instance. The event delegates are instance fields, so subscribers
		/// attached to the old instance are not carried to the one the next Init creates.
		/// </summary>
		public static void Reset()
		{
			_instance = null;
		}

		/// <summary>
		/// Returns true when url is exactly equal, by ordinal string comparison, to one of the nine
		/// chat endpoints built by Init. A url with an added query string or a different base does
		/// not match. Before any Init every field is null, so a null url returns true. After Init,
		/// or after Reset, which keeps the URLs, a null url returns false.
		/// </summary>
		public static bool UrlForSoftHandleError(string url)
		{
			return url == _pushMessageUrl || 
				url == _getMessagesUrl || 
					url == _getCountryMessagesUrl || 
					url == _viewedMessageUrl || 
					url == _pushPrivateMessageUrl || 
					url == _getPrivateMessagesUrl || 
					url == _getChatStates || 
					url == _pushOfficerMessageUrl ||
					url == _getOfficerMessagesUrl;
		}
		
		/// <summary>
		/// The instance check comes first, so a second Init throws "Already initialized!" even when
		/// url is null. To initialize again, call Reset first.
		/// </summary>
		public static void Init(string url)
		{
			if(_instance != null)
			{
				throw new System.ApplicationException("Already initialized!");
			}
			
			if(url == null)
			{
				throw new System.ArgumentNullException("url");
			}
			
			
			// Paths are appended by plain concatenation with no separator added, so the base must
			// end with one. For example, "a/" gives "a/gs_api/private_chat/send_message", while
			// "a" gives "ags_api/private_chat/send_message".
			_pushPrivateMessageUrl = url + "gs_api/private_chat/send_message";
			_getPrivateMessagesUrl = url + "gs_api/private_chat/retrieve_history";

			_getOfficerMessagesUrl = url + "gs_api/interguild_chat/retrieve_history";
			_pushOfficerMessageUrl = url + "gs_api/interguild_chat/send_message";

			_pushMessageUrl = url + "gs_api/global_chat/push_message";
			_getMessagesUrl = url + "gs_api/global_chat/get_messages";
			_getCountryMessagesUrl = url + "gs_api/global_chat/get_country_messages";
			_viewedMessageUrl = url + "gs_api/global_chat/acknowledge_messages";
			_getChatStates = url + "gs_api/chat/get_states";

			// The instance is assigned only after every URL is set, so Instance never returns an
			// object whose endpoints are still unset.
			_instance = new ChatRequests();
		}
		#endregion
		
		#region Get Chat States methods
		
		/// <summary>
		/// Backing delegate for getChatStateInvoker. It is invoked both on a synchronous send
		/// failure and from OnGetChatStates.
		/// </summary>
		private ChatStateCallback _getChatStateInvoker;
		
		/// <summary>
		/// Occurs when GetChatStates response is retrieved.
		/// </summary>
		public event ChatStateCallback getChatStateInvoker 
		{
			add 
			{
				// Delegate combination creates a new delegate, so the lock keeps two subscriptions
				// made at the same moment from losing one another.
				lock (_lock) 
				{
					_getChatStateInvoker += value;
				}
			}
			remove 
			{
				lock (_lock) 
				{
					_getChatStateInvoker -= value;
				}
			}
		}
		
		/// <summary>
		/// Send GetChatStates GS request.
		/// Is called after initialization.
		/// If success:
		/// 	OnGetChatStates callback is called.
		/// </summary>
		public void SendGetChatStates()
		{
			// Starts as no error and is replaced only when creating or sending the request fails
			// synchronously.
			GSErrorDescription errorDescription = GSErrorDescription.NoErrorDescription;
			try
			{
				GSRequest req = GSRequest.CreateGSRequest(_getChatStates, string.Empty);
				// The returned value only reports whether the request could be started. The
				// response arrives later through OnGetChatStates.
				GSErrorDescription reqResult = req.SendRequestAsync(OnGetChatStates);
				if (reqResult.ErrorCode != ErrorCodes.NoError)
				{
					errorDescription = reqResult;
				}
			}
			catch(Exception ex)
			{
				errorDescription = new GSErrorDescription(ex);
			}
			
			// Only a synchronous failure raises the event here, with null states. On success the
			// event comes later from the handler. Without subscribers, the failure is not reported
			// anywhere.
			if (errorDescription.ErrorCode != ErrorCodes.NoError)
			{
				if(_getChatStateInvoker != null)
				{
					_getChatStateInvoker(errorDescription, null);
				}
			}
		} 
		
		/// <summary>
		/// Called when the chat states response is received.
		/// Fires: getChatStateInvoker
		/// </summary>
		/// <param name='errorDescription'>
		/// Contains error description.
		/// </param>
		public void OnGetChatStates(string requestUrl, GSErrorDescription errorDescription, byte[] data)
		{
			// A default ChatState means subscribers receive a non-null object from this handler
			// even when decoding fails or the "states" key is missing.
			ChatState csRes = new ChatState();
			try
			{
				PListContainer.PListDict arg;
				// The network error that came in is passed through to the reader, which returns
				// the status that applies. arg is only read when that status is NoError.
				errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out arg);
				if(errorDescription.ErrorCode != ErrorCodes.NoError)
				{
					Debug.LogError(errorDescription.ErrorCode + ": " + errorDescription.Message);
				}
				else
				{
					// The "states" entry holds a JSON string, not a plist structure, so it is
					// deserialized separately into ChatState.
					string jsResult = Tools.GetPListString(arg, "states");
					if(jsResult != null)
					{
						csRes = MyUtil.JsonStringToObject<ChatState>(jsResult);
					}
					else
					{
					}
				}
			}
			catch(System.Exception ex)
			{
				// A throw from decoding or deserialization replaces the status. csRes then stays
				// at its default value, because the assignment never completed.
				errorDescription = new GSErrorDescription(ex);
			}
			// The handler raises the event on every path, pairing whatever status resulted with
			// csRes.
			if(_getChatStateInvoker != null) 
			{
				_getChatStateInvoker(errorDescription, csRes);
			}
		}
	
		#endregion
		
		#region Get Loyalty Chat Messages
		
		/// <summary>
		/// Backing delegate for getOfficerMessageInvoker. It is raised with a null array on a
		/// synchronous failure and with an array from the handler.
		/// </summary>
		private GetOfficerMessageCallback _getOfficerMessageInvoker;
		
		/// <summary>
		/// Occurs when GetOfficerMessages response is retrieved.
		/// </summary>
		public event GetOfficerMessageCallback getOfficerMessageInvoker 
		{
			add 
			{
				lock (_lock) 
				{
					_getOfficerMessageInvoker += value;
				}
			}
			remove 
			{
				lock (_lock) 
				{
					_getOfficerMessageInvoker -= value;
				}
			}
		}
		
		/// <summary>
		/// Send GetOfficerMessage GS request.
		/// Is called after initialization.
		/// If success:
		/// 	OnGetOfficerMessage callback is called.
		/// </summary>
		public void GetOfficerMessage()
		{
			// Same pattern as SendGetChatStates, but with no form fields, against the interguild
			// history endpoint.
			GSErrorDescription errorDescription = GSErrorDescription.NoErrorDescription;
			try
			{
				GSRequest req = GSRequest.CreateGSRequest(_getOfficerMessagesUrl, string.Empty);
				GSErrorDescription reqResult = req.SendRequestAsync(OnGetOfficerMessage);
				if (reqResult.ErrorCode != ErrorCodes.NoError)
				{
					errorDescription = reqResult;
				}
			}
			catch(Exception ex)
			{
				errorDescription = new GSErrorDescription(ex);
			}
			
			// A null message array reaches subscribers only through this synchronous failure path.
			if (errorDescription.ErrorCode != ErrorCodes.NoError)
			{
				if(_getOfficerMessageInvoker != null)
				{
					_getOfficerMessageInvoker(errorDescription, null);
				}
			}
		}
		
		/// <summary>
		/// Called when the officer messages response is received.
		/// Fires: getOfficerMessageInvoker
		/// </summary>
		/// <param name='errorDescription'>
		/// Contains error description.
		/// </param>
		public void OnGetOfficerMessage(string requestUrl, GSErrorDescription errorDescription, byte[] data)
		{
			// An empty array rather than null, so the handler never passes null messages even when
			// the response is an error or holds no messages.
			CommonMessage[] resultMessages = new CommonMessage[0];

			try
			{
				PListContainer.PListDict arg;
				errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out arg);
				if(errorDescription.ErrorCode != ErrorCodes.NoError)
				{
					Debug.LogError(errorDescription.ErrorCode + ": " + errorDescription.Message);
				}
				else
				{
					string jsonMessages = Tools.GetPListString(arg, "data");
					// The literal "[]" skips deserialization and keeps the empty array. Any other
					// non-null text, including an empty list with spaces, goes to the JSON
					// converter.
					if(jsonMessages != null && jsonMessages != "[]")
					{
						resultMessages = MyUtil.JsonStringToObject<CommonMessage[]>(jsonMessages);
					}
					else
					{
					}
				}
			}
			catch(System.Exception ex)
			{
				// If deserialization throws, resultMessages keeps the empty array and the
				// exception becomes the reported error.
				errorDescription = new GSErrorDescription(ex);
			}
			if(_getOfficerMessageInvoker != null) 
			{
				_getOfficerMessageInvoker(errorDescription, resultMessages);
			}
		}

		#endregion

		#region Push Loyalty Chat message
		
		/// <summary>
		/// Backing delegate for pushOfficerMessageInvoker. It carries only an error status, with no
		/// payload.
		/// </summary>
		private PushOfficerMessageCallback _pushOfficerMessageInvoker;
		
		/// <summary>
		/// Occurs when PushOfficerMessage response is retrieved.
		/// </summary>
		public event PushOfficerMessageCallback pushOfficerMessageInvoker 
		{
			add 
			{
				lock (_lock) 
				{
					_pushOfficerMessageInvoker += value;
				}
			}
			remove 
			{
				lock (_lock) 
				{
					_pushOfficerMessageInvoker -= value;
				}
			}
		}
		
		/// <summary>
		/// Sends the PushOfficerMessage GS request.
		/// Is called after initialization.
		/// If success:
		/// 	OnSendPushOfficerMessage callback is called.
		/// </summary>
		/// <param name="message">
		/// Title message.<see cref="System.String"/>
		/// </param>
		/// <param name="nick_name">
		/// Nick name<see cref="System.String"/>
		/// </param>
		public void SendPushOfficerMessage(string message, string nick_name)
		{
			GSErrorDescription errorDescription = GSErrorDescription.NoErrorDescription;
			try
			{
				GSRequest req = GSRequest.CreateGSRequest(_pushOfficerMessageUrl, string.Empty);
				// Posted as the form fields "message" and "nickname", in that order. No recipient
				// is sent for this endpoint.
				req.AddPostData("message", message);
				req.AddPostData("nickname", nick_name);

				GSErrorDescription reqResult = req.SendRequestAsync(OnSendPushOfficerMessage);
				if (reqResult.ErrorCode != ErrorCodes.NoError)
				{
					errorDescription = reqResult;
				}
			}
			catch(Exception ex)
			{
				errorDescription = new GSErrorDescription(ex);
			}
			
			// Only a synchronous failure raises the event here. Otherwise OnSendPushOfficerMessage
			// raises it once the response is in.
			if (errorDescription.ErrorCode != ErrorCodes.NoError)
			{
				if(_pushOfficerMessageInvoker != null)
				{
					_pushOfficerMessageInvoker(errorDescription);
				}
			}
		}
		
		/// <summary>
		/// Called when the push officer message response is received.
		/// Fires: pushOfficerMessageInvoker
		/// </summary>
		/// <param name='errorDescription'>
		/// Contains error description.
		/// </param>
		public void OnSendPushOfficerMessage(string requestUrl, GSErrorDescription errorDescription, byte[] data)
		{
			// Nothing is read from a successful response. The handler only turns the response into
			// a status for subscribers.
			try
			{
				PListContainer.PListDict arg;
				errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out arg);
				if(errorDescription.ErrorCode != ErrorCodes.NoError)
				{
					Debug.LogError(errorDescription.ErrorCode + ": " + errorDescription.Message);
				}
				else
				{
				}
			}
			catch(System.Exception ex)
			{
				errorDescription = new GSErrorDescription(ex);
			}
			if(_pushOfficerMessageInvoker != null) 
			{
				// Raised whether the send succeeded or failed, so subscribers must check the
				// status to tell the two apart.
				_pushOfficerMessageInvoker(errorDescription);
			}
		}
		
		#endregion

		#region Get Private Chat Messages
		
		/// <summary>
		/// Backing delegate for getPrivateMessageInvoker, which receives a status and a message
		/// array.
		/// </summary>
		private GetPrivateMessageCallback _getPrivateMessageInvoker;
		
		/// <summary>
		/// Occurs when GetPrivateMessages response is retrieved.
		/// </summary>
		public event GetPrivateMessageCallback getPrivateMessageInvoker 
		{
			add 
			{
				lock (_lock) 
				{
					_getPrivateMessageInvoker += value;
				}
			}
			remove 
			{
				lock (_lock) 
				{
					_getPrivateMessageInvoker -= value;
				}
			}
		}
		
		/// <summary>
		/// Send GetPrivateMessages GS request.
		/// Is called after initialization.
		/// If success:
		/// 	OnGetPrivateMessage callback is called.
		/// </summary>
		public void GetPrivateMessage()
		{
			GSErrorDescription errorDescription = GSErrorDescription.NoErrorDescription;
			try
			{
				// Sends no form fields, so nothing here selects whose private history is returned.
				GSRequest req = GSRequest.CreateGSRequest(_getPrivateMessagesUrl, string.Empty);
				GSErrorDescription reqResult = req.SendRequestAsync(OnGetPrivateMessage);
				if (reqResult.ErrorCode != ErrorCodes.NoError)
				{
					errorDescription = reqResult;
				}
			}
			catch(Exception ex)
			{
				errorDescription = new GSErrorDescription(ex);
			}
			
			if (errorDescription.ErrorCode != ErrorCodes.NoError)
			{
				if(_getPrivateMessageInvoker != null)
				{
					_getPrivateMessageInvoker(errorDescription, null);
				}
			}
		}
		
		/// <summary>
		/// Called when the private messages response is received.
		/// Fires: getPrivateMessageInvoker
		/// </summary>
		/// <param name='errorDescription'>
		/// Contains error description.
		/// </param>
		public void OnGetPrivateMessage(string requestUrl, GSErrorDescription errorDescription, byte[] data)
		{
			// An empty default, so the handler never passes a null array, matching
			// OnGetOfficerMessage.
			CommonMessage[] resultMessages = new CommonMessage[0];

			try
			{
				PListContainer.PListDict arg;
				errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out arg);
				if(errorDescription.ErrorCode != ErrorCodes.NoError)
				{
					Debug.LogError(errorDescription.ErrorCode + ": " + errorDescription.Message);
				}
				else
				{
					string jsonMessages = Tools.GetPListString(arg, "data");
					// Reads the same "data" key as the officer history handler. A missing key or
					// "[]" leaves the array empty.
					if(jsonMessages != null && jsonMessages != "[]")
					{
						resultMessages = MyUtil.JsonStringToObject<CommonMessage[]>(jsonMessages);
					}
					else
					{
					}
				}
			}
			catch(System.Exception ex)
			{
				errorDescription = new GSErrorDescription(ex);
			}
			if(_getPrivateMessageInvoker != null) 
			{
				_getPrivateMessageInvoker(errorDescription, resultMessages);
			}
		}

		#endregion
		
		#region Push Private Chat message
		
		/// <summary>
		/// Backing delegate for pushPrivateMessageInvoker, which carries only a status.
		/// </summary>
		private PushPrivateMessageCallback _pushPrivateMessageInvoker;
		
		/// <summary>
		/// Occurs when PushPrivateMessage response is retrieved.
		/// </summary>
		public event PushPrivateMessageCallback pushPrivateMessageInvoker 
		{
			add 
			{
				lock (_lock) 
				{
					_pushPrivateMessageInvoker += value;
				}
			}
			remove 
			{
				lock (_lock) 
				{
					_pushPrivateMessageInvoker -= value;
				}
			}
		}
		
		/// <summary>
		/// Sends the PushPrivateMessage GS request.
		/// Is called after initialization.
		/// If success:
		/// 	OnSendPushPrivateMessage callback is called.
		/// </summary>
		/// <param name="message">
		/// Title message.<see cref="System.String"/>
		/// </param>
		/// <param name="profile_id">
		/// User ID.<see cref="System.String"/>
		/// </param>
		/// <param name="nick_name">
		/// Nick name<see cref="System.String"/>
		/// </param>
		/// <param name="to_nickname">
		/// Given nick name<see cref="System.String"/>
		/// </param>
		public void SendPushPrivateMessage(string message, string profile_id, string nick_name, string to_nickname)
		{
			GSErrorDescription errorDescription = GSErrorDescription.NoErrorDescription;
			try
			{
				// Posts four form fields: message, profile_id, nickname and to_nickname. The
				// values are passed as given, with no checks here.
				GSRequest req = GSRequest.CreateGSRequest(_pushPrivateMessageUrl, string.Empty);
				req.AddPostData("message", message);
				req.AddPostData("profile_id", profile_id);
				req.AddPostData("nickname", nick_name);
				req.AddPostData("to_nickname", to_nickname);

				GSErrorDescription reqResult = req.SendRequestAsync(OnSendPushPrivateMessage);
				if (reqResult.ErrorCode != ErrorCodes.NoError)
				{
					errorDescription = reqResult;
				}
			}
			catch(Exception ex)
			{
				errorDescription = new GSErrorDescription(ex);
			}
			
			// Subscribers hear about synchronous failures here and about server results from
			// OnSendPushPrivateMessage.
			if (errorDescription.ErrorCode != ErrorCodes.NoError)
			{
				if(_pushPrivateMessageInvoker != null)
				{
					_pushPrivateMessageInvoker(errorDescription);
				}
			}
		}
		
		/// <summary>
		/// Called when the push private message response is received.
		/// Fires: pushPrivateMessageInvoker
		/// </summary>
		/// <param name='errorDescription'>
		/// Contains error description.
		/// </param>
		public void OnSendPushPrivateMessage(string requestUrl, GSErrorDescription errorDescription, byte[] data)
		{
			// Any response payload is ignored. Only the decoded status is forwarded.
			try
			{
				PListContainer.PListDict arg;
				errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out arg);
				if(errorDescription.ErrorCode != ErrorCodes.NoError)
				{
					Debug.LogError(errorDescription.ErrorCode + ": " + errorDescription.Message);
				}
				else
				{
				}
			}
			catch(System.Exception ex)
			{
				errorDescription = new GSErrorDescription(ex);
			}
			if(_pushPrivateMessageInvoker != null) 
			{
				_pushPrivateMessageInvoker(errorDescription);
			}
		}
		
		#endregion

		#region Acknowledge messages
		
		/// <summary>
		/// Backing delegate for viewedMessageInvoker, which carries only a status.
		/// </summary>
		private ViewedMessageCallback _viewedMessageInvoker;
		
		/// <summary>
		/// Occurs when ViewedMessage response is retrieved.
		/// </summary>
		public event ViewedMessageCallback viewedMessageInvoker 
		{
			add 
			{
				lock (_lock) 
				{
					_viewedMessageInvoker += value;
				}
			}
			remove 
			{
				lock (_lock) 
				{
					_viewedMessageInvoker -= value;
				}
			}
		}
		
		/// <summary>
		/// Sends the Viewed Message GS request.
		/// Is called after initialization.
		/// If success:
		/// 	OnSendViewedMessage callback is called.
		/// </summary>
		/// <param name="ids">
		/// Ids of the viewed messages.<see cref="System.String"/>
		/// </param>
		/// <param name="country">
		/// Country, sent only if not empty.<see cref="System.String"/>
		/// </param>
		public void SendViewedMessage(string ids, string country = "")
		{
			GSErrorDescription errorDescription = GSErrorDescription.NoErrorDescription;
			try
			{
				GSRequest req = GSRequest.CreateGSRequest(_viewedMessageUrl, string.Empty);
				// ids is posted as one string, so any separator between several ids must already
				// be part of it.
				req.AddPostData ("ids", ids);
				// country is posted only when it is neither null nor empty, so the default ""
				// leaves the field out of the request.
				if(!string.IsNullOrEmpty(country))
				{
					req.AddPostData ("country", country);
				}

				GSErrorDescription reqResult = req.SendRequestAsync(OnSendViewedMessage);
				if (reqResult.ErrorCode != ErrorCodes.NoError)
				{
					errorDescription = reqResult;
				}
			}
			catch(Exception ex)
			{
				errorDescription = new GSErrorDescription(ex);
			}
			
			if (errorDescription.ErrorCode != ErrorCodes.NoError)
			{
				if(_viewedMessageInvoker != null)
				{
					_viewedMessageInvoker(errorDescription);
				}
			}
		}
		
		/// <summary>
		/// Called when the viewed message response is received.
		/// Fires: viewedMessageInvoker
		/// </summary>
		/// <param name='errorDescription'>
		/// Contains error description.
		/// </param>
		public void OnSendViewedMessage(string requestUrl, GSErrorDescription errorDescription, byte[] data)
		{
			// Reports only success or failure of the acknowledgement. The response body is not
			// otherwise used.
			try
			{
				PListContainer.PListDict arg;
				errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out arg);
				if(errorDescription.ErrorCode != ErrorCodes.NoError)
				{
					Debug.LogError(errorDescription.ErrorCode + ": " + errorDescription.Message);
				}
				else
				{
				}
			}
			catch(System.Exception ex)
			{
				errorDescription = new GSErrorDescription(ex);
			}
			if(_viewedMessageInvoker != null) 
			{
				_viewedMessageInvoker(errorDescription);
			}
		}
		
		#endregion

		#region Send Push Message
		/// <summary>
		/// Backing delegate for pushMessageInvoker, which carries only a status.
		/// </summary>
		private PushMessageCallback _pushMessageInvoker;
		
		/// <summary>
		/// Occurs when PushMessage response is retrieved.
		/// </summary>
		public event PushMessageCallback pushMessageInvoker 
		{
			add 
			{
				lock (_lock) 
				{
					_pushMessageInvoker += value;
				}
			}
			remove 
			{
				lock (_lock) 
				{
					_pushMessageInvoker -= value;
				}
			}
		}
		
		/// <summary>
		/// Sends the PushMessage GS request.
		/// Is called after initialization.
		/// If success:
		/// 	OnSendPushMessage callback is called.
		/// </summary>
		/// <param name="message">
		/// Title message.<see cref="System.String"/>
		/// </param>
		public void SendPushMessage(string message, string country = "")
		{
			GSErrorDescription errorDescription = GSErrorDescription.NoErrorDescription;
			try
			{
				GSRequest req = GSRequest.CreateGSRequest(_pushMessageUrl, string.Empty);
				req.AddPostData ("message", message);
				// The nickname comes from UserDataStorage.UserName at send time rather than from a
				// parameter, so it must be set before this call.
				req.AddPostData ("nickname", UserDataStorage.UserName);
				// As in SendViewedMessage, country is added only when it is non-empty.
				if(!string.IsNullOrEmpty(country))
				{
					req.AddPostData ("country", country);
				}

				GSErrorDescription reqResult = req.SendRequestAsync(OnSendPushMessage);
				if (reqResult.ErrorCode != ErrorCodes.NoError)
				{
					errorDescription = reqResult;
				}
			}
			catch(Exception ex)
			{
				errorDescription = new GSErrorDescription(ex);
			}
			
			if (errorDescription.ErrorCode != ErrorCodes.NoError)
			{
				if(_pushMessageInvoker != null)
				{
					_pushMessageInvoker(errorDescription);
				}
			}
		}
		
		/// <summary>
		/// Called when the push message response is received.
		/// Fires: pushMessageInvoker
		/// </summary>
		/// <param name='errorDescription'>
		/// Contains error description.
		/// </param>
		public void OnSendPushMessage(string requestUrl, GSErrorDescription errorDescription, byte[] data)
		{
			// Only the status is passed on. Nothing is read from a successful response.
			try
			{
				PListContainer.PListDict arg;
				errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out arg);
				if(errorDescription.ErrorCode != ErrorCodes.NoError)
				{
					Debug.LogError(errorDescription.ErrorCode + ": " + errorDescription.Message);
				}
				else
				{
				}
			}
			catch(System.Exception ex)
			{
				errorDescription = new GSErrorDescription(ex);
			}
			if(_pushMessageInvoker != null) 
			{
				_pushMessageInvoker(errorDescription);
			}
		}
		
		#endregion

		#region Get Chat Messages
		/// <summary>
		/// Backing delegate for getMessageInvoker, which receives a status, messages and a country.
		/// </summary>
		private GetMessageCallback _getMessageInvoker;
		
		/// <summary>
		/// Occurs when GetMessages response is retrieved.
		/// </summary>
		public event GetMessageCallback getMessageInvoker 
		{
			add 
			{
				lock (_lock) 
				{
					_getMessageInvoker += value;
				}
			}
			remove 
			{
				lock (_lock) 
				{
					_getMessageInvoker -= value;
				}
			}
		}
		
		/// <summary>
		/// Send GetChatMessages GS request.
		/// Is called after initialization.
		/// If success:
		/// 	OnSendGetMessage callback is called.
		/// </summary>
		public void SendGetMessage()
		{
			GSErrorDescription errorDescription = GSErrorDescription.NoErrorDescription;
			try
			{
				// Requests global messages with no form fields. SendGetCountryMessage covers a
				// single country.
				GSRequest req = GSRequest.CreateGSRequest(_getMessagesUrl, string.Empty);
				GSErrorDescription reqResult = req.SendRequestAsync(OnSendGetMessage);
				if (reqResult.ErrorCode != ErrorCodes.NoError)
				{
					errorDescription = reqResult;
				}
			}
			catch(Exception ex)
			{
				errorDescription = new GSErrorDescription(ex);
			}
			
			if (errorDescription.ErrorCode != ErrorCodes.NoError)
			{
				if(_getMessageInvoker != null)
				{
					// Both messages and country are null on a synchronous failure. The handler
					// never passes a null array.
					_getMessageInvoker(errorDescription, null, null);
				}
			}
		}
		
		/// <summary>
		/// Called when the get messages response is received.
		/// Fires: getMessageInvoker
		/// </summary>
		/// <param name='errorDescription'>
		/// Contains error description.
		/// </param>
		public void OnSendGetMessage(string requestUrl, GSErrorDescription errorDescription, byte[] data)
		{
			CommonMessage[] resultMessages = new CommonMessage[0];
			// country stays empty on error paths. On success it takes whatever GetPListString
			// returns for the "country" key.
			string country = string.Empty;
			try
			{
				PListContainer.PListDict arg;
				errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out arg);
				if(errorDescription.ErrorCode != ErrorCodes.NoError)
				{
					Debug.LogError(errorDescription.ErrorCode + ": " + errorDescription.Message);
				}
				else
				{
					// The messages are under "body_messages" here, not under "data" as in the
					// private and officer handlers.
					string jsonMessages = Tools.GetPListString(arg, "body_messages");
					country = Tools.GetPListString(arg, "country");
					// A missing list or "[]" leaves the empty array, but country is still passed
					// on with it.
					if(jsonMessages != null && jsonMessages != "[]")
					{
						resultMessages = MyUtil.JsonStringToObject<CommonMessage[]>(jsonMessages);
					}
					else
					{
					}
				}
			}
			catch(System.Exception ex)
			{
				errorDescription = new GSErrorDescription(ex);
			}
			if(_getMessageInvoker != null) 
			{
				_getMessageInvoker(errorDescription, resultMessages, country);
			}
		}

		#endregion

		#region Get Chat Messages in country
		/// <summary>
		/// Backing delegate for getCountryMessageInvoker, with the same arguments as
		/// getMessageInvoker.
		/// </summary>
		private GetCountryMessageCallback _getCountryMessageInvoker;
		
		/// <summary>
		/// Occurs when GetCountryMessages response is retrieved.
		/// </summary>
		public event GetCountryMessageCallback getCountryMessageInvoker 
		{
			add 
			{
				lock (_lock) 
				{
					_getCountryMessageInvoker += value;
				}
			}
			remove 
			{
				lock (_lock) 
				{
					_getCountryMessageInvoker -= value;
				}
			}
		}
		
		/// <summary>
		/// Send GetCountryMessages GS request.
		/// Is called after initialization.
		/// If success:
		/// 	OnSendGetCountryMessage callback is called.
		/// </summary>
		public void SendGetCountryMessage(string country)
		{
			GSErrorDescription errorDescription = GSErrorDescription.NoErrorDescription;
			try
			{
				GSRequest req = GSRequest.CreateGSRequest(_getCountryMessagesUrl, string.Empty);
				// Unlike SendPushMessage and SendViewedMessage, country is always posted here,
				// even when null or empty.
				req.AddPostData ("country", country);
				GSErrorDescription reqResult = req.SendRequestAsync(OnSendGetCountryMessage);
				if (reqResult.ErrorCode != ErrorCodes.NoError)
				{
					errorDescription = reqResult;
				}
			}
			catch(Exception ex)
			{
				errorDescription = new GSErrorDescription(ex);
			}
			
			if (errorDescription.ErrorCode != ErrorCodes.NoError)
			{
				if(_getCountryMessageInvoker != null)
				{
					// A synchronous failure gives null messages and a null country, matching
					// SendGetMessage.
					_getCountryMessageInvoker(errorDescription, null, null);
				}
			}
		}
		
		/// <summary>
		/// Called when the get messages for country response is received.
		/// Fires: getCountryMessageInvoker
		/// </summary>
		/// <param name='errorDescription'>
		/// Contains error description.
		/// </param>
		public void OnSendGetCountryMessage(string requestUrl, GSErrorDescription errorDescription, byte[] data)
		{
			CommonMessage[] resultMessages = new CommonMessage[0];
			string country = string.Empty;
			try
			{
				PListContainer.PListDict arg;
				errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out arg);
				if(errorDescription.ErrorCode != ErrorCodes.NoError)
				{
					Debug.LogError(errorDescription.ErrorCode + ": " + errorDescription.Message);
				}
				else
				{
					string jsonMessages = Tools.GetPListString(arg, "body_messages");
					// The reply's own "country" value is forwarded, not the country that was
					// requested.
					country = Tools.GetPListString(arg, "country");
					if(jsonMessages != null && jsonMessages != "[]")
					{
						resultMessages = MyUtil.JsonStringToObject<CommonMessage[]>(jsonMessages);
					}
					else
					{
						// Unlike OnSendGetMessage, an empty or missing list is logged here. The
						// event still follows with the empty array and the status unchanged.
						Debug.LogError ("[ehjnyz");
					}
				}
			}
			catch(System.Exception ex)
			{
				errorDescription = new GSErrorDescription(ex);
			}
			if(_getCountryMessageInvoker != null) 
			{
				// Raised on every path, as in the other handlers, so subscribers must check the
				// status before using the messages.
				_getCountryMessageInvoker(errorDescription, resultMessages, country);
			}
		}

		#endregion

	}
}
