/*
 * Holds one chat message: sender, recipient, text, id, type, extra data and a publish time kept as
 * a string. The publishDateTime property converts between that string and a DateTime.
 * CreateThisPlayerMessage fills a MY message from the current user's name, account id and server
 * time.
 */
using System;
public class CommonMessage
{
    /// <summary>
    /// NO is the first member, so it is the value a field of this type has before anything is
    /// assigned.
    /// </summary>
    public enum MESSAGETYPE
    {
        NO,
        //сообщение игрока
        MY,
        //автоматическое сообщение БИ. Покеры фишки.
        AUTO,
        //сообщение оппонента/другого игрока
        OPPONENT,
        //автоматическое сообщение БИ для гильдии. Пришел новый оффер
        AUTOGUILD,
        // ГМ message
        GM,
        //офицерское собющение
        OFFICER
    }

    public string from_profile_id;
    public string nickname;
    public string message;
    public string publish_time;
    public string message_id;
    public string to_profile_id;
    public string to_nickname;
    public MESSAGETYPE type;
    public DateTime publishDateTime
    {
        get
        {
            DateTime dateTime = new DateTime();
            // The text "None" means no time and yields the default DateTime, year 1 at midnight.
            if (publish_time != "None")
            {
                dateTime = MyUtil.ParseDateTimeFromString(publish_time.ToString());
            }
            return dateTime;
        }
        set
        {
            // Writes invariant text with a literal T and no fraction or zone, so 2:07:09 PM ends
            // in T14:07:09 after the date part.
            publish_time = value.ToString("yyyy-MM-dd'T'HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
    public string extra;

    public CommonMessage(string name, string id, string mess, DateTime CreatedDate, MESSAGETYPE tp, string ex = "")
    {
        type = tp;
        nickname = name;
        from_profile_id = id;
        message = mess;
        // Set through the property so publish_time holds formatted text; message_id, to_profile_id
        // and to_nickname stay null.
        publishDateTime = CreatedDate;
        extra = ex;
    }
    public static CommonMessage CreateThisPlayerMessage(string _message)
    {
        CommonMessage message = new CommonMessage(
                UserDataStorage.UserName,
                JalviRo.GetAccountId(),
                _message,
                UserDataStorage.serverNowTime,
                CommonMessage.MESSAGETYPE.MY,
                string.Empty);
        return message;
    }

    public override string ToString()
    {
        string res = "from_profile_id: " + from_profile_id +
                     "nickname: " + nickname +
                     "message: " + message +
                     "publishTime: " + publish_time;

        return res;
    }
}
