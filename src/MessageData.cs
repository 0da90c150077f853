/*
 * Holds one chat message with its timestamp stored as ISO 8601 text. It builds outgoing messages
 * for the current account, orders messages by date and expands localization tags inside message
 * text.
 */
using System;
using UnityEngine;

public class MessageData
{
	public string ID;

	public string playerFromName;

	public string playerToName;

	public string from;

	public string to;

	public string player_country;

	public string message;

	public string createdOn;

	public int isNew;

	public MessageData()
	{
	}

	/// <summary>
	/// Builds a filler message from the given sender, with random text and a random time within the
	/// last two days.
	/// </summary>
	public MessageData(string _account_id, string _player_country)
	{
		this.from = _account_id;
		this.player_country = _player_country;
		this.message = MyUtil.RandomString();
		DateTime dateTime = DateTime.Now.AddDays(-2.0);
		DateTime value = MyUtil.RandomDate(dateTime, DateTime.Now);
		this.createdOn = MyUtil.GetISO8601DateFormat(value);
		this.isNew = 0;
	}

	public bool ThisPlayerMessage
	{
		get
		{
			return this.from == JalviRo.GetAccountId();
		}
	}

	public DateTime GetCreatedOnDate()
	{
		return MyUtil.GetDateFromISO8601StringFormat(this.createdOn);
	}

	public static MessageData CreateThisPlayerMessage(string message_str, string to_account_id)
	{
		MessageData messageData = new MessageData();
		messageData.from = JalviRo.GetAccountId();
		messageData.to = to_account_id;
		messageData.createdOn = MyUtil.GetISO8601DateFormat(DateTime.Now);
		messageData.ID = MyUtil.GetNewGuidString();
		messageData.isNew = 0;
		messageData.message = message_str;
		messageData.player_country = UserDataStorage.user_country;
		return messageData;
	}

	public override string ToString()
	{
		return string.Format("Message: id: {0}, from_social_id: {1}, to_social_id: {2}, player_country: {3}, message: {4}, created_on: {5}, is_new: {6}, playerFromName: {7}", new object[]
		{
			this.ID,
			this.from,
			this.to,
			this.player_country,
			this.message,
			this.createdOn,
			this.isNew,
			this.playerFromName
		});
	}

	/// <summary>
	/// Sorts oldest first. A null first argument gives -1 and a null second argument gives 1.
	/// </summary>
	public static int SortByDate(MessageData m_1, MessageData m_2)
	{
		if (m_1 == null || m_2 == null)
		{
			if (m_1 == null)
			{
				return -1;
			}
			if (m_2 == null)
			{
				return 1;
			}
			return 0;
		}
		else
		{
			DateTime date = m_1.GetCreatedOnDate();
			DateTime date2 = m_2.GetCreatedOnDate();
			TimeSpan timeSpan = date - date2;
			// If m_1 is one minute earlier, the difference is -60000 ms and the result is -1.
			return Math.Sign(timeSpan.TotalMilliseconds);
		}
	}

	/// <summary>
	/// Replaces each tag such as [localize=key;replace=a:1,b:2] with the localized text for "key",
	/// turning %a% into 1 and %b% into 2. A key with no ";" ends at "]".
	/// </summary>
	public string GetOverparcedMessage()
	{
		string text = this.message;
		string tagStart = "[localize";
		while (text.Contains(tagStart) && text.Contains("]"))
		{
			// Spans from the first tag start to the first "]" that follows it.
			int tagBegin = text.IndexOf(tagStart);
			int tagEnd = text.IndexOf("]", tagBegin);
			// The loop condition only checks for "]" anywhere in the text. If the only "]" lies
			// before the tag, the loop stops here instead of repeating.
			if (tagEnd == -1)
			{
				break;
			}
			string tag = text.Substring(tagBegin, tagEnd - tagBegin + 1);
			string localized = string.Empty;
			int keyBegin = tag.IndexOf("=") + 1;
			int end = tag.IndexOf(";");
			end = ((end != -1) ? end : tag.IndexOf("]"));
			string key = tag.Substring(keyBegin, end - keyBegin);
			localized = Localization.instance.Get(key);
			string replacePrefix = "replace=";
			if (tag.Contains(replacePrefix))
			{
				string replacements = tag.Substring(tag.IndexOf(replacePrefix));
				replacements = replacements.Replace(replacePrefix, string.Empty);
				end = replacements.IndexOf(";");
				end = ((end != -1) ? end : replacements.IndexOf("]"));
				replacements = replacements.Substring(0, end);
				string[] pairs = replacements.Split(new char[]
				{
					','
				});
				for (int i = 0; i < pairs.Length; i++)
				{
					string[] pair = pairs[i].Split(new char[]
					{
						':'
					});
					// Pairs that do not split into exactly two parts on ":" are skipped.
					if (pair.Length == 2)
					{
						localized = localized.Replace("%" + pair[0] + "%", pair[1]);
					}
				}
			}
			// Replace swaps every identical copy of the tag at once. The loop continues until no
			// "[localize" remains.
			text = text.Replace(tag, localized);
		}
		return text;
	}
}
