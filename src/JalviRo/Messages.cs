using static PList.PListContainer;

public partial class JalviRo
{
	/// <summary> Private messages between players; texts go base64-encoded, lists come as packed xml. </summary>
	public class Messages : GSService<Messages>
	{
		public event SendMessageCallback OnSendMesage;
		public event GetMesasgesCallback OnGetMesasges;
		public event GetAllNewMessagesCallback OnGetAllNewMessages;
		public event GetLastFriendMesasgesCallback OnGetLastFriendMessages;

		public void SendMessage(string toAccountId, string message)
		{
			Send("messages/send", (errDesc, result) =>
			{
				byte[] xmlData = UnpackField(ref errDesc, result, "message_b64_gzip_xml_data");
				if (OnSendMesage != null)
					OnSendMesage(errDesc, xmlData);
			}, "to_account_id", toAccountId, "message", message);
		}

		public void GetMessagesFromPlayer(string fromAccountId)
		{
			Send("messages/get_messages", (errDesc, result) =>
			{
				byte[] xmlData = UnpackField(ref errDesc, result, "messages_b64_gzip_xml_data");
				// The count is read from the result only when the packed field gave data; with no
				// data, listeners get 0 whatever count the answer holds.
				if (OnGetMesasges != null)
					OnGetMesasges(errDesc, xmlData, xmlData == null ? 0 : Tools.GetPListInt(result, "count"));
			}, "from_account_id", fromAccountId);
		}

		public void GetAllNewMessages()
		{
			Send("messages/get_all_new", (errDesc, result) =>
			{
				byte[] xmlData = UnpackField(ref errDesc, result, "new_messages_b64_gzip_xml_data");
				if (OnGetAllNewMessages != null)
					OnGetAllNewMessages(errDesc, xmlData);
			});
		}

		public void GetLastFriendsMessages()
		{
			Send("messages/get_last_friends_messages", (errDesc, result) =>
			{
				byte[] xmlData = UnpackField(ref errDesc, result, "last_messages_b64_gzip_xml_data");
				if (OnGetLastFriendMessages != null)
					OnGetLastFriendMessages(errDesc, xmlData);
			});
		}
	}
}
