using System.Collections.Generic;

/// <summary>
/// Items a camp on the map can offer, one row each.
/// </summary>
public class CampDataHelper : XMLHandler
{
	static CampDataHelper instance;
	List<CampItem> _campItems;

	public CampDataHelper(bool read_xml)
	{
		_initPaths("XLS/Player/CampItems.xlsx", "XML/CampItems");
		instance = this;
		if (read_xml)
			ReadObjectsListFromXml();
	}

	public override void ReadObjectsListFromXml()
	{
		base.ReadObjectsListFromXml();
		_campItems = _readRows("id", "stat", "item_sprite", "value").ConvertAll(row => new CampItem(row));
	}

	/// <summary>
	/// Up to count different items, picked at random.
	/// </summary>
	public static CampItem[] GetTwoRandowCampItems(int count)
	{
		if (instance._campItems == null)
			instance.ReadObjectsListFromXml();
		List<CampItem> left = new List<CampItem>(instance._campItems);
		List<CampItem> res = new List<CampItem>();
		while (res.Count < count && left.Count > 0)
		{
			int i = UnityEngine.Random.Range(0, left.Count);
			res.Add(left[i]);
			left.RemoveAt(i);
		}
		return res.ToArray();
	}
}
