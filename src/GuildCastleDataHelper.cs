/*
 * Loads the guild castle building table once and answers lookups by building type and level. Every
 * static call goes through the lazily loaded list, so a helper must have been constructed first.
 * Upgrade levels come from the counters on the guild's castle save data; research levels come from
 * how many times a type appears in the player's research list. The current tower follows the
 * research level, while the tower list follows the upgrade level. Next-level queries look one
 * level above the level given, and the boss raid bonuses are rebuilt from the current boss raid
 * tower.
 */
using System.Collections.Generic;

/// <summary>
/// The guild castle's buildings, one row per building type and level (GuildCastleData). Upgrade
/// levels are the guild's (JalviRo.AllGuildInfo.GuildCastle); research levels are the player's
/// (UserDataStorage.guildCastleResearch, kept with the profile).
/// </summary>
public class GuildCastleDataHelper : XMLHandler
{
	/// <summary>
	/// Set by the latest constructor; every static member reads the table through it.
	/// </summary>
	static GuildCastleDataHelper instance;
	List<GuildCastleData> _buildings;

	public GuildCastleDataHelper(bool read_xml)
	{
		_initPaths("XLS/GuildCastle.xlsx", "XML/GuildCastle");
		instance = this;
		if (read_xml)
			ReadObjectsListFromXml();
	}

	public override void ReadObjectsListFromXml()
	{
		base.ReadObjectsListFromXml();
		_buildings = _readRows("id", "type", "sprite", "level", "unlock_guild_rank", "upgrade_cost", "upgrade_time", "research_cost", "research_time",
			"boosters_unlocked", "boosters_cost", "boss_boosters").ConvertAll(row => new GuildCastleData(row));
	}

	static List<GuildCastleData> Buildings
	{
		get
		{
			// Loads the table on first use when the constructor was told not to read it.
			if (instance._buildings == null)
				instance.ReadObjectsListFromXml();
			return instance._buildings;
		}
	}

	static GuildCastleData GetBuilding(GuildCastleData.guildBuildingType type, int level)
	{
		// Returns the first row matching both type and level, or null when the table has no row
		// for that level.
		return Buildings.Find(x => x.type == type && x.level == level);
	}

	public static int GetBuildingUpgradeLvlByType(GuildCastleData.guildBuildingType type)
	{
		GuildCastleSaveData castle = JalviRo.AllGuildInfo.GuildCastle;
		switch (type)
		{
			case GuildCastleData.guildBuildingType.BOOSTERS_ANIMALS: return castle.animals;
			case GuildCastleData.guildBuildingType.BOOSTERS_HUMANS: return castle.humans;
			case GuildCastleData.guildBuildingType.BOOSTERS_DEMONS: return castle.demons;
			case GuildCastleData.guildBuildingType.BOOSTERS_ALL: return castle.all;
			case GuildCastleData.guildBuildingType.SHOP: return castle.shop;
			case GuildCastleData.guildBuildingType.BOSS_RAID: return castle.boss_raid;
		}
		// Types without a counter in this switch report upgrade level 0.
		return 0;
	}

	public static void IncBuildingUpgradeLvlByType(GuildCastleData.guildBuildingType type)
	{
		GuildCastleSaveData castle = JalviRo.AllGuildInfo.GuildCastle;
		switch (type)
		{
			case GuildCastleData.guildBuildingType.BOOSTERS_ANIMALS: castle.animals++; break;
			case GuildCastleData.guildBuildingType.BOOSTERS_HUMANS: castle.humans++; break;
			case GuildCastleData.guildBuildingType.BOOSTERS_DEMONS: castle.demons++; break;
			case GuildCastleData.guildBuildingType.BOOSTERS_ALL: castle.all++; break;
			case GuildCastleData.guildBuildingType.SHOP: castle.shop++; break;
			case GuildCastleData.guildBuildingType.BOSS_RAID: castle.boss_raid++; break;
		}
	}

	public static int GetBuildingResearchLvlByType(GuildCastleData.guildBuildingType type)
	{
		// The research level is a count of entries: a list of SHOP, SHOP, BOSS_RAID gives SHOP
		// level 2. An empty list gives 0, so the lookup is for the level-0 row.
		return UserDataStorage.guildCastleResearch.Researched.FindAll(x => x == type).Count;
	}

	public static void IncBuildingResearchLvlByType(GuildCastleData.guildBuildingType type)
	{
		// Adds one entry per research step, so the research level goes up by exactly one.
		UserDataStorage.guildCastleResearch.Researched.Add(type);
	}

	/// <summary>
	/// The building of this type at the player's research level.
	/// </summary>
	public static GuildCastleData getCurrentTowerByType(GuildCastleData.guildBuildingType type)
	{
		return GetBuilding(type, GetBuildingResearchLvlByType(type));
	}

	/// <summary>
	/// Every building type at the guild's upgrade level.
	/// </summary>
	public static List<GuildCastleData> getCurrentTowersList()
	{
		// Keeps a row when its level equals the upgrade counter of its own type; a type with no
		// row at that level is left out.
		return Buildings.FindAll(x => x.level == GetBuildingUpgradeLvlByType(x.type));
	}

	public static string GetBuildingSpriteByType(GuildCastleData.guildBuildingType type)
	{
		GuildCastleData cur = getCurrentTowerByType(type);
		// Falls back to an empty sprite name when there is no row at the research level.
		return cur == null ? string.Empty : cur.sprite;
	}

	public static GuildCastleData GetNextBuildingLevel(GuildCastleData.guildBuildingType type, int level)
	{
		return GetBuilding(type, level + 1);
	}

	public static bool HasNextBuildingLevel(GuildCastleData.guildBuildingType type, int level)
	{
		return GetNextBuildingLevel(type, level) != null;
	}

	/// <summary>
	/// What the next level brings: its boosters' descriptions, one a line.
	/// </summary>
	public static string GetNextBuildingDescr(GuildCastleData.guildBuildingType type, int level)
	{
		GuildCastleData next = GetNextBuildingLevel(type, level);
		List<string> lines = new List<string>();
		// Gives an empty string when there is no next level or nothing to unlock; booster ids the
		// booster table doesn't know are skipped.
		if (next != null && next.boostersUnlock != null)
			foreach (int id in next.boostersUnlock)
			{
				BoostersData booster = BoostersDataHelper.GetBoosterById(id);
				if (booster != null)
					lines.Add(booster.GetValueDescription());
			}
		return string.Join("\n", lines.ToArray());
	}

	/// <summary>
	/// The boss raid building levels whose unlocked list holds this raid.
	/// </summary>
	public static List<int> GetTowerLevelForUnlockBossRaid(int raidId)
	{
		// For boss raid rows, the unlock list is matched against a raid id rather than a booster
		// id.
		return Buildings.FindAll(x => x.type == GuildCastleData.guildBuildingType.BOSS_RAID && x.boostersUnlock != null && x.boostersUnlock.Contains(raidId))
			.ConvertAll(x => x.level);
	}

	/// <summary>
	/// Sets the boss raid bonuses to the boss boosters of the guild's boss raid building.
	/// </summary>
	public static void applyBossRaidBoost()
	{
		// Resets the bonuses first; when no boss raid row exists at the research level, or it
		// lists no boss boosters, they stay at this fresh value.
		UserDataStorage.BossRaidBoosterBonuses = new BoosterBonusData();
		GuildCastleData raid = getCurrentTowerByType(GuildCastleData.guildBuildingType.BOSS_RAID);
		if (raid != null && raid.boostersBoss != null)
			foreach (int id in raid.boostersBoss)
				BoostersDataHelper.ApplyBossBoost(id);
	}
}
