using System.Collections.Generic;
using System.Text.RegularExpressions;

/// <summary>
/// Words not allowed in chat, one row each.
/// </summary>
public class ChatFilterDataHelper : XMLHandler
{
	static ChatFilterDataHelper instance;
	List<string> _words;

	public ChatFilterDataHelper(bool read_xml)
	{
		_initPaths("XLS/Chat/ChatFilter.xlsx", "XML/ChatFilter");
		instance = this;
		if (read_xml)
			ReadObjectsListFromXml();
	}

	public override void ReadObjectsListFromXml()
	{
		base.ReadObjectsListFromXml();
		_words = _readRows("word").ConvertAll(row => row.ItemArray[0].ToString());
	}

	/// <summary>
	/// The message with every filtered word (any case) replaced by as many '*'.
	/// </summary>
	public static string validateString(string message)
	{
		if (instance._words == null)
			instance.ReadObjectsListFromXml();
		foreach (string word in instance._words)
			message = Regex.Replace(message, Regex.Escape(word), m => new string('*', m.Length), RegexOptions.IgnoreCase);
		return message;
	}
}
