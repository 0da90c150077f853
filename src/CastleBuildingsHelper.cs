using System;
using System.Collections.Generic;

/// <summary>
/// The castle's towers: one row per level of a tower part (subTypeId names the tower). Lists in a
/// cell are separated by ','.
/// </summary>
public class CastleBuildingsHelper : XMLHandler
{
	static CastleBuildingsHelper instance;
	List<CastleBuildinsData> _buildings;

	public CastleBuildingsHelper(bool read_xml)
	{
		_initPaths("XLS/Castle/CastleBuildings.xlsx", "XML/CastleBuildings");
		instance = this;
		if (read_xml)
			ReadObjectsListFromXml();
	}

	public override void ReadObjectsListFromXml()
	{
		base.ReadObjectsListFromXml();
		_buildings = _readRows("id", "level", "type", "sub_type", "sub_type_id", "sprite", "upgrade_time", "upgrade_cost_type", "upgrade_cost_count",
			"unlock_upgrade_building", "unlock_upgrade_rank", "research_place", "research_unlock", "research_cost_type", "research_cost_count", "research_time")
			.ConvertAll(row =>
		{
			Func<int, string> s = i => row.ItemArray[i].ToString();
			Func<int, int> n = i => s(i) == string.Empty ? 0 : int.Parse(s(i));
			Func<int, List<int>> l = i => new List<int>(Array.ConvertAll(s(i).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries), int.Parse));
			return new CastleBuildinsData
			{
				id = n(0), level = n(1),
				type = (CastleBuildinsData.buildingType)Enum.Parse(typeof(CastleBuildinsData.buildingType), s(2), true),
				subType = s(3) == string.Empty ? CastleBuildinsData.buildingSubType.NONE : (CastleBuildinsData.buildingSubType)Enum.Parse(typeof(CastleBuildinsData.buildingSubType), s(3), true),
				subTypeId = n(4), sprite = s(5), upgradeTime = n(6), upgradeCost = VipDataHelper.ParseRewards(s(7), s(8)),
				unlockUpgradeBuilding = n(9), unlockUpgradeRank = n(10), researchPlace = l(11), researchUnlock = l(12),
				researchCost = VipDataHelper.ParseRewards(s(13), s(14)), researchTime = l(15)
			};
		});
	}

	static List<CastleBuildinsData> Buildings
	{
		get
		{
			if (instance._buildings == null)
				instance.ReadObjectsListFromXml();
			return instance._buildings;
		}
	}

	public static CastleBuildinsData getCurrentTowerPartByCastleId(int id)
	{
		return Buildings.Find(x => x.id == id);
	}

	public static CastleBuildinsData getCurrentTowerPartByLevelAndSub(int subTypeId, int level)
	{
		return Buildings.Find(x => x.subTypeId == subTypeId && x.level == level);
	}

	/// <summary>
	/// The next level of the same tower part, or null at its top level.
	/// </summary>
	public static CastleBuildinsData getNextCastleId(int id)
	{
		CastleBuildinsData cur = getCurrentTowerPartByCastleId(id);
		return cur == null ? null : getCurrentTowerPartByLevelAndSub(cur.subTypeId, cur.level + 1);
	}

	/// <summary>
	/// The top level of the tower part.
	/// </summary>
	public static CastleBuildinsData getLastCastleId(int id)
	{
		List<CastleBuildinsData> parts = getCurrentTowerByCastleId(id);
		parts.Sort((x, y) => y.level.CompareTo(x.level));
		return parts.Count == 0 ? null : parts[0];
	}

	/// <summary>
	/// Every level of the tower part the building belongs to.
	/// </summary>
	public static List<CastleBuildinsData> getCurrentTowerByCastleId(int id)
	{
		CastleBuildinsData cur = getCurrentTowerPartByCastleId(id);
		return cur == null ? new List<CastleBuildinsData>() : Buildings.FindAll(x => x.subTypeId == cur.subTypeId);
	}

	/// <summary>
	/// The buildings whose upgrade waits for this one.
	/// </summary>
	public static List<CastleBuildinsData> getWhatUnlockThisTowerPart(int id)
	{
		return Buildings.FindAll(x => x.unlockUpgradeBuilding == id);
	}
}
