using System.Collections.Generic;

/// <summary>
/// Chat smileys: the code typed in a message and its sprite.
/// </summary>
public class ChatSmileyDataHelper : XMLHandler
{
	static ChatSmileyDataHelper instance;
	Dictionary<string, string> _smileys;

	public ChatSmileyDataHelper(bool read_xml)
	{
		_initPaths("XLS/Chat/ChatSmileys.xlsx", "XML/ChatSmileys");
		instance = this;
		if (read_xml)
			ReadObjectsListFromXml();
	}

	public override void ReadObjectsListFromXml()
	{
		base.ReadObjectsListFromXml();
		_smileys = new Dictionary<string, string>();
		foreach (MyDataRow row in _readRows("name", "sprite"))
			_smileys[row.ItemArray[0].ToString()] = row.ItemArray[1].ToString();
	}

	/// <summary>
	/// Smiley code to sprite name, in config order.
	/// </summary>
	public static Dictionary<string, string> getAllSmiley()
	{
		if (instance._smileys == null)
			instance.ReadObjectsListFromXml();
		return instance._smileys;
	}
}
