using System.Collections.Generic;

/// <summary>
/// Reward chests placed on the map, keyed by ChestOnMap_&lt;sector&gt;_&lt;location&gt;_&lt;l|s&gt;_&lt;n&gt;.
/// </summary>
public class ChestOnMapHelper : XMLHandler
{
	static ChestOnMapHelper instance;
	List<ChestOnMapData> _chests;

	public ChestOnMapHelper(bool read_xml)
	{
		_initPaths("XLS/Map/ChestsOnMap.xlsx", "XML/ChestsOnMap");
		instance = this;
		if (read_xml)
			ReadObjectsListFromXml();
	}

	public override void ReadObjectsListFromXml()
	{
		base.ReadObjectsListFromXml();
		_chests = _readRows("name", "reward_name", "reward_qty", "sprite_type", "chestStars").ConvertAll(row => new ChestOnMapData(row));
	}

	/// <summary>
	/// A copy of the chest with this name, or null.
	/// </summary>
	public static ChestOnMapData GetChestByName(string name)
	{
		if (instance._chests == null)
			instance.ReadObjectsListFromXml();
		ChestOnMapData chest = instance._chests.Find(x => x.fullName == name);
		return chest == null ? null : chest.Clone;
	}
}
