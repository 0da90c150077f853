/*
 * Loads the buyable-warlord config into a list of WarlordBuyData, one per row whose id cell is
 * non-empty. The constructor sets the config paths and the static instance, then reads at once
 * when asked; warlordsToBuy reads lazily through that instance.
 */
using System.Collections.Generic;

/// <summary>
/// Warlords the player can buy, one row each.
/// </summary>
public class WarlordBuyDataHelper : XMLHandler
{
	static WarlordBuyDataHelper instance;
	List<WarlordBuyData> _warlords;

	public WarlordBuyDataHelper(bool read_xml)
	{
		_initPaths("XLS/Monsters/WarlordBuy.xlsx", "XML/WarlordBuy");
		instance = this;
		if (read_xml)
			ReadObjectsListFromXml();
	}

	public override void ReadObjectsListFromXml()
	{
		base.ReadObjectsListFromXml();
		// Cells arrive in the order named here, so ItemArray[4] is vip_lock; a missing cell reads
		// as "", giving vipLock 0.
		_warlords = _readRows("id", "monster_id", "resource", "price", "vip_lock", "effect").ConvertAll(row => new WarlordBuyData
		{
			id = int.Parse(row.ItemArray[0].ToString()),
			monsterId = int.Parse(row.ItemArray[1].ToString()),
			resource = UserDataStorage.GetResourceTypeByString(row.ItemArray[2].ToString()),
			price = MyUtil.ParseStringToFloat(row.ItemArray[3].ToString()),
			vipLock = row.ItemArray[4].ToString() == string.Empty ? 0 : int.Parse(row.ItemArray[4].ToString()),
			effect = SkillEffect.GetEffectTypeByString(row.ItemArray[5].ToString())
		});
	}

	public static List<WarlordBuyData> warlordsToBuy
	{
		get
		{
			// Needs a helper constructed first, since instance is set only there.
			if (instance._warlords == null)
				instance.ReadObjectsListFromXml();
			return instance._warlords;
		}
	}
}
