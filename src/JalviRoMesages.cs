/*
 * Sends and fetches player messages through the messages service, using the same subscribe,
 * request and unsubscribe-on-reply pattern as the other service wrappers. Replies are parsed from
 * XML into shared static fields: recievedMessages with HasMessagesRecieved, and
 * recievedMessagesCounts with HasMessagesCountsRecieved. GetMessagesFromPlayer and
 * GetLastFriendMessages fill the same field and flag, so a reader cannot tell which request
 * produced the current contents.
 */
using static JalviRo;
using UnityEngine;
using static Common;

public partial class JalviRo
{
    public static void SendMessageToPlayer(string to_account_id, string message)
    {
        JalviRo.Messages.Instance.OnSendMesage += OnSendMessage;
        //кодируем текст сообщений в Base64, т.к. кириллица приводит к ошибкам
        string encodedMessage = MyUtil.EncodeTo64(message);
        JalviRo.Messages.Instance.SendMessage(to_account_id, encodedMessage);
    }

    private static void OnSendMessage(JalviRo.GSErrorDescription operationResult, byte[] message_xml_bytes)
    {
        // Detaching first means each send handles exactly one reply.
        JalviRo.Messages.Instance.OnSendMesage -= OnSendMessage;
        bool stop = CheckForErrorRecieved(operationResult, "OnSendMessage", dont_add_to_queue: true);
        if (stop) return;

        // The sent message is parsed back only to be logged; nothing is stored.
        MessageData message = MyUtil.BytesToObject<MessageData>(message_xml_bytes, true, false, "Messages");
        Debug.Log("OnSendMessage ErrorCode: " + operationResult.ErrorCode
            + ", Message: " + operationResult.Message
            + ", sentMessage: " + message.ToString());
    }


    public static void GetMessagesFromPlayer(string from_account_id)
    {
        JalviRo.Messages.Instance.OnGetMesasges += OnGetMesasges;
        JalviRo.Messages.Instance.GetMessagesFromPlayer(from_account_id);
    }

    private static void OnGetMesasges(JalviRo.GSErrorDescription operationResult,
        byte[] messages_xml_bytes, int messages_count)
    {
        JalviRo.Messages.Instance.OnGetMesasges -= OnGetMesasges;
        bool stop = CheckForErrorRecieved(operationResult, "OnGetMesasges", dont_add_to_queue: true);
        if (stop) return;

        // On an error code the field becomes an empty array instead of keeping older messages, and
        // HasMessagesRecieved is raised on both paths so waiting code is released.
        if (operationResult.ErrorCode == ErrorCodes.NoError)
        {
            Debug.Log("OnGetMesasges ErrorCode: " + operationResult.ErrorCode
                + ", Message: " + operationResult.Message
                + ", messages_count: " + messages_count);
            recievedMessages = MyUtil.BytesToObject<MessageData[]>(messages_xml_bytes, true, false, "Messages");
        }
        else
        {
            Debug.LogError("OnGetMesasges ErrorCode: " + operationResult.ErrorCode
                + ", Message: " + operationResult.Message);
            recievedMessages = new MessageData[0];
        }

        HasMessagesRecieved = true;
    }


    public static void GetAllNewMessages()
    {
        JalviRo.Messages.Instance.OnGetAllNewMessages += OnGetAllNewMessages;
        JalviRo.Messages.Instance.GetAllNewMessages();
    }
    private static void OnGetAllNewMessages(JalviRo.GSErrorDescription operationResult,
        byte[] new_messages_xml_bytes)
    {
        JalviRo.Messages.Instance.OnGetAllNewMessages -= OnGetAllNewMessages;
        bool stop = CheckForErrorRecieved(operationResult, "OnGetAllNewMessages", dont_add_to_queue: true);
        if (stop) return;

        if (operationResult.ErrorCode == ErrorCodes.NoError)
        {
            // The counts are read under the same "Messages" root name that the message lists use.
            recievedMessagesCounts = MyUtil.BytesToObject<MessageCount[]>(new_messages_xml_bytes, true, false, "Messages");
            Debug.Log("OnGetAllNewMessages ErrorCode: " + operationResult.ErrorCode
                      + ", Message: " + operationResult.Message
                      + ", recieved_counts: " + recievedMessagesCounts.Length);
        }
        else
        {
            recievedMessagesCounts = new MessageCount[0];
            Debug.LogError("OnGetAllNewMessages ErrorCode: " + operationResult.ErrorCode
                           + ", Message: " + operationResult.Message);
        }

        // Raised on both paths; after a failure readers see an empty counts array.
        HasMessagesCountsRecieved = true;
    }

    public static void GetLastFriendMessages()
    {
        JalviRo.Messages.Instance.OnGetLastFriendMessages += OnGetLastFriendMessages;
        JalviRo.Messages.Instance.GetLastFriendsMessages();
    }
    private static void OnGetLastFriendMessages(JalviRo.GSErrorDescription operationResult, byte[] last_messages_xml_bytes)
    {
        JalviRo.Messages.Instance.OnGetLastFriendMessages -= OnGetLastFriendMessages;
        bool stop = CheckForErrorRecieved(operationResult, "OnGetLastFriendMessages", dont_add_to_queue: true);
        if (stop) return;
        if (operationResult.ErrorCode == ErrorCodes.NoError)
        {
            Debug.Log("OnGetLastFriendMessages ErrorCode: " + operationResult.ErrorCode + ", Message: " + operationResult.Message);
            // Overwrites any messages left by an earlier GetMessagesFromPlayer reply.
            recievedMessages = MyUtil.BytesToObject<MessageData[]>(last_messages_xml_bytes, true, false, "Messages");
        }
        else
        {
            Debug.LogError("OnGetLastFriendMessages ErrorCode: " + operationResult.ErrorCode + ", Message: " + operationResult.Message);
            recievedMessages = new MessageData[0];
        }

        HasMessagesRecieved = true;
    }
}
