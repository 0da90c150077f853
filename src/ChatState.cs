using System;
using System.Globalization;

// общее состояние чата игрока 
public class ChatState
{
    // когда было послед. сообщение в чате гильдии  
    public string last_guild_message_created_on;

    // когда было послед. сообщение в чате внутренней гильдии
    public string last_interguild_message_created_on;

    // True - есть сообщения в pricate чате с другими игроками , которые этот игрок еще не выдел в чате
    public string private_chat_has_new_messages;


    public ChatState()
    {
    }

    /// <summary>
    /// "None" gives default(DateTime), 0001-01-01. Any other value must match the format exactly,
    /// e.g. "2020-05-01T13:45:00", or ParseExact throws.
    /// </summary>
    public DateTime lastGuildMessage
    {
        get
        {
            DateTime dateTime = new DateTime();
            if (last_guild_message_created_on != "None")
            {
                dateTime = DateTime.ParseExact(last_guild_message_created_on, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            }
            return dateTime;
        }
    }
    /// <summary>
    /// Reads last_interguild_message_created_on, with the same "None" rule and exact format as
    /// lastGuildMessage.
    /// </summary>
    public DateTime lastOfficerGuildMessage
    {
        get
        {
            DateTime dateTime = new DateTime();
            if (last_interguild_message_created_on != "None")
            {
                dateTime = DateTime.ParseExact(last_interguild_message_created_on, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            }
            return dateTime;
        }
    }

    /// <summary>
    /// Only the exact string "True" counts, so null, "true" or "1" read as false.
    /// </summary>
    public bool hasPrivateNewMessages
    {
        get
        {
            return private_chat_has_new_messages == "True";
        }
        set
        {
            // Writes the same "True"/"False" strings the getter compares against.
            if (value == false)
                private_chat_has_new_messages = "False";
            else
                private_chat_has_new_messages = "True";
        }
    }

    public override string ToString()
    {

        return
            "last_guild_message_created_on: " + last_guild_message_created_on +
            "last_interguild_message_created_on: " + last_interguild_message_created_on +
            "private_chat_has_new_messages: " + private_chat_has_new_messages
            ;

    }
}
