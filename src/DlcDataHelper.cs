using System.Collections.Generic;

/// <summary>
/// Rewards of the store DLCs, one row per DLC id.
/// </summary>
public class DlcDataHelper : XMLHandler
{
	static DlcDataHelper instance;
	List<DlcData> _dlcs;

	public DlcDataHelper(bool read_xml)
	{
		_initPaths("XLS/Items/Dlc.xlsx", "XML/Dlc");
		instance = this;
		if (read_xml)
			ReadObjectsListFromXml();
	}

	public override void ReadObjectsListFromXml()
	{
		base.ReadObjectsListFromXml();
		_dlcs = _readRows("id", "reward_type", "reward_count").ConvertAll(row => new DlcData
		{
			id = row.ItemArray[0].ToString(),
			rewards = VipDataHelper.ParseRewards(row.ItemArray[1].ToString(), row.ItemArray[2].ToString())
		});
	}

	/// <summary>
	/// The DLC with this id, or null.
	/// </summary>
	public static DlcData GetAllDlcIds(int id)
	{
		if (instance._dlcs == null)
			instance.ReadObjectsListFromXml();
		return instance._dlcs.Find(x => x.id == id.ToString());
	}
}
