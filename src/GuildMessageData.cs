/*
 * Holds one guild chat message, either as received or as built here for the current player, and
 * parses its creation time once, on first request.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class GuildMessageData 
{
	public const int MAX_MESSAGE_LENGTH = 50;

	public static List<char> ExtraChars = new List<char> { ' ', '_', '?', '!' };

	public int id;
	public int guild_id;
	public string profile_id;
	public string type_message;
	public string created_on;
	public string message;
	public PlayerGuildRank rank;
	public string player_name;
    public string extra;

	private System.DateTime messageDate = System.DateTime.MinValue;

	public static GuildMessageData CreateThisPlayerMessage(string _message)
	{
		GuildMessageData data = new GuildMessageData();
		// A message built here always gets the id 1.
		data.id = 1;
		data.guild_id = JalviRo.AllGuildInfo.GetPlayerGuild(false).id;
		data.profile_id = JalviRo.GetAccountId();
		data.type_message = string.Empty;
		// Server time in invariant culture, with no fraction of a second and no zone. This is the
		// text GetMessageDateTime later parses.
		data.created_on = UserDataStorage.serverNowTime.ToString("yyyy-MM-dd'T'HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
		data.message = _message;
		data.rank = JalviRo.AllGuildInfo.GetPlayerGuildRank();
		data.player_name = UserDataStorage.UserName;

		return data;
	}

	public System.DateTime GetMessageDateTime()
	{
		// MinValue means the text is not parsed yet, so text that parses to MinValue is parsed
		// again on every call.
		if(messageDate == System.DateTime.MinValue)
		{
			messageDate = MyUtil.ParseDateTimeFromString(created_on);
		}
		
		return messageDate;
	}
}
