/*
 * Keeps a map level in two forms, a plain serializable one and one whose ids and counters are held
 * as obscured values, and converts between them implicitly so either can be passed where the other
 * is expected. Both compare by value on sector id, location id, level id, type and sector type,
 * and ordering uses the ids alone. The obscured form does the runtime work. It round-trips the
 * short "type_sector_location_level" string, reads completion counts per difficulty, and loads
 * sector data from a static cache to find its location. It walks the level lists from
 * LevelInfoDataHelper to step to neighbouring levels, and joins that order with UserDataStorage's
 * completed levels to decide whether a level is open.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

/// <summary>
/// Plain (saved) form of a map level: where it is, the chosen difficulty and how often each
/// difficulty was completed. Two levels are equal when sector, location, level and types match.
/// </summary>
[Serializable]
public class MapLevelData
{
	public int sector_id { get; set; }
	public int location_id { get; set; }
	public int level_id { get; set; }
	public string type { get; set; }
	public string sector_type { get; set; }
	public LevelData.HardType currentHard { get; set; }
	public int normal_completed_times { get; set; }
	public int heroic_completed_times { get; set; }
	public int champion_completed_times { get; set; }
	public int emperor_completed_times { get; set; }
	public int god_completed_times { get; set; }
	public DateTime completeTime { get; set; }

	/// <summary>
	/// The parameterless constructor sets the default type and sector type; the ids stay 0 and
	/// every count stays 0.
	/// </summary>
	public MapLevelData()
	{
		type = "Level";
		sector_type = "Sector";
	}

	/// <summary>
	/// Builds a new obscured object with every field copied, so later changes to the result do not
	/// reach this instance.
	/// </summary>
	public MapLevelDataObscured ToMapLevelDataObscured()
	{
		return new MapLevelDataObscured(sector_id, location_id, level_id, type, sector_type)
		{
			currentHard = currentHard,
			normal_completed_times = normal_completed_times,
			heroic_completed_times = heroic_completed_times,
			champion_completed_times = champion_completed_times,
			emperor_completed_times = emperor_completed_times,
			god_completed_times = god_completed_times,
			completeTime = completeTime
		};
	}

	public static implicit operator MapLevelDataObscured(MapLevelData value)
	{
		// The cast to object makes this a reference check, so the overloaded == is not called from
		// inside a conversion.
		if ((object)value == null)
			return null;
		return value.ToMapLevelDataObscured();
	}

	public override string ToString()
	{
		return type + "_" + sector_id + "_" + location_id + "_" + level_id + " (" + sector_type + ")";
	}

	/// <summary>
	/// Only another MapLevelData matches here, because "as" ignores user-defined conversions.
	/// Difficulty, counts and completeTime are left out, so the same level with different progress
	/// is still equal.
	/// </summary>
	public override bool Equals(object obj)
	{
		MapLevelData other = obj as MapLevelData;
		return (object)other != null && other.sector_id == sector_id && other.location_id == location_id &&
			other.level_id == level_id && other.type == type && other.sector_type == sector_type;
	}

	/// <summary>
	/// Hashes only the fields that Equals compares, so equal levels hash alike. For example, sector
	/// 1, location 3, level 1 gives ((1*397+3)*397+1)*31 = 4922831, plus the hash of "LevelSector".
	/// </summary>
	public override int GetHashCode()
	{
		return ((sector_id * 397 + location_id) * 397 + level_id) * 31 + (type + sector_type).GetHashCode();
	}

	public static bool operator ==(MapLevelData a, MapLevelData b)
	{
		// Two nulls, or the same reference, count as equal. Exactly one null counts as unequal,
		// and Equals is never reached with a null.
		if (ReferenceEquals(a, b)) return true;
		if ((object)a == null || (object)b == null) return false;
		return a.Equals(b);
	}

	public static bool operator !=(MapLevelData a, MapLevelData b) { return !(a == b); }
	/// <summary>
	/// Both sides go through the implicit conversion into SortLevelData, which reads their ids, so
	/// both must be non-null. Type is ignored here, so two different levels with the same ids
	/// satisfy both &gt;= and &lt;=.
	/// </summary>
	public static bool operator >=(MapLevelData a, MapLevelData b) { return MapLevelDataObscured.SortLevelData(a, b) >= 0; }
	public static bool operator <=(MapLevelData a, MapLevelData b) { return MapLevelDataObscured.SortLevelData(a, b) <= 0; }
}

/// <summary>
/// Runtime form of a map level with obscured values. Holds the level order (SortLevelData, next and
/// previous levels) and the map levels where game features unlock.
/// </summary>
public class MapLevelDataObscured
{
	/// <summary>
	/// These instances compare by value through ==, so a feature check matches any level with the
	/// same ids and types, not only this object. Several names share one level, e.g. every
	/// "Level_1_3_1" entry.
	/// </summary>
	public static readonly MapLevelDataObscured FirstLevel = new MapLevelDataObscured("Level_1_1_1", "Sector");
	public static readonly MapLevelDataObscured SecondLevel = new MapLevelDataObscured("Level_1_1_2", "Sector");
	public static readonly MapLevelDataObscured COMPARE_TUTOR_FINISH_LEVEL = new MapLevelDataObscured("Level_1_1_3", "Sector");
	public static readonly MapLevelDataObscured ARMY_HINT_ICONS_LEVEL = new MapLevelDataObscured("Level_1_1_3", "Sector");
	public static readonly MapLevelDataObscured squad_to_army_drag_level = new MapLevelDataObscured("Level_1_1_3", "Sector");
	public static readonly MapLevelDataObscured MainMenuArmyLockLevel = new MapLevelDataObscured("Level_1_1_2", "Sector");
	public static readonly MapLevelDataObscured EvolveArrowUnlockLevel = new MapLevelDataObscured("Level_1_2_1", "Sector");
	public static readonly MapLevelDataObscured CaptureCloseUnlockLevel = new MapLevelDataObscured("Level_1_2_1", "Sector");
	public static readonly MapLevelDataObscured capture_delete_unlock_level = new MapLevelDataObscured("Level_1_2_2", "Sector");
	public static readonly MapLevelDataObscured can_capture_alternate_descr = new MapLevelDataObscured("Level_1_2_1", "Sector");
	public static readonly MapLevelDataObscured FuseUnlockLevel = new MapLevelDataObscured("Level_1_2_2", "Sector");
	public static readonly MapLevelDataObscured SellUnlockLevel = new MapLevelDataObscured("Level_1_2_3", "Sector");
	public static readonly MapLevelDataObscured EvolveUnlockLevel = new MapLevelDataObscured("Level_1_3_1", "Sector");
	public static readonly MapLevelDataObscured SummonUnlockLevel = new MapLevelDataObscured("Level_1_3_1", "Sector");
	public static readonly MapLevelDataObscured summon_search_level = new MapLevelDataObscured("Level_1_3_1", "Sector");
	public static readonly MapLevelDataObscured level_search_level = new MapLevelDataObscured("Level_1_3_1", "Sector");
	public static readonly MapLevelDataObscured evolve_find_block_level = new MapLevelDataObscured("Level_1_3_1", "Sector");
	public static readonly MapLevelDataObscured ShowMegaEvolveInfoLevel = new MapLevelDataObscured("Level_1_3_2", "Sector");
	public static readonly MapLevelDataObscured BattleItemsUnlockLevel = new MapLevelDataObscured("Level_1_3_2", "Sector");
	public static readonly MapLevelDataObscured FAST_ITEMS_BUTTON_ENABLE_LEVEL = new MapLevelDataObscured("Level_1_3_2", "Sector");
	public static readonly MapLevelDataObscured capture_item_buy_unlock_level = new MapLevelDataObscured("Level_1_3_3", "Sector");
	public static readonly MapLevelDataObscured backpack_slide_enable_level = new MapLevelDataObscured("Level_1_3_3", "Sector");
	public static readonly MapLevelDataObscured new_enemy_window_unlock_level = new MapLevelDataObscured("Level_1_3_3", "Sector");
	public static readonly MapLevelDataObscured new_enemy_force_show_level = new MapLevelDataObscured("Level_1_4_1", "Sector");
	public static readonly MapLevelDataObscured show_essence_window_level = new MapLevelDataObscured("Level_1_4_1", "Sector");
	public static readonly MapLevelDataObscured SetsUnlockLevel = new MapLevelDataObscured("Level_1_4_1", "Sector");
	public static readonly MapLevelDataObscured SetsDropUnlockLevel = new MapLevelDataObscured("Level_1_4_1", "Sector");
	public static readonly MapLevelDataObscured RuneUnlockLevel = new MapLevelDataObscured("Level_1_4_2", "Sector");
	public static readonly MapLevelDataObscured quest_bullon_unlock_level = new MapLevelDataObscured("Level_1_4_2", "Sector");
	public static readonly MapLevelDataObscured arrow_quest_start = new MapLevelDataObscured("Level_1_4_2", "Sector");
	public static readonly MapLevelDataObscured arrow_quest_end = new MapLevelDataObscured("Level_1_5_1", "Sector");
	public static readonly MapLevelDataObscured daily_quests_unlock_level = new MapLevelDataObscured("Level_1_5_1", "Sector");
	public static readonly MapLevelDataObscured DailyMissionUnlockLevel = new MapLevelDataObscured("Level_1_5_1", "Sector");
	public static readonly MapLevelDataObscured DAILY_BONUS_UNLOCK_LEVEL = new MapLevelDataObscured("Level_1_5_1", "Sector");
	public static readonly MapLevelDataObscured UNLOCK_FIRST_VICTORY_OF_DAY_LEVEL = new MapLevelDataObscured("Level_1_5_1", "Sector");
	public static readonly MapLevelDataObscured personal_info_unlock_level = new MapLevelDataObscured("Level_1_5_1", "Sector");
	public static readonly MapLevelDataObscured MapWindowShopButtonLockLevel = new MapLevelDataObscured("Level_1_5_1", "Sector");
	public static readonly MapLevelDataObscured MapWindowFriendButtonLockLevel = new MapLevelDataObscured("Level_1_5_2", "Sector");
	public static readonly MapLevelDataObscured action_button_unlock_level = new MapLevelDataObscured("Level_1_5_2", "Sector");
	public static readonly MapLevelDataObscured ok_invite_window_show = new MapLevelDataObscured("Level_1_5_2", "Sector");
	public static readonly MapLevelDataObscured PvPUnlockLevel = new MapLevelDataObscured("Level_1_6_1", "Sector");
	public static readonly MapLevelDataObscured RATING_UNLOCK_LEVEL = new MapLevelDataObscured("Level_1_6_1", "Sector");
	public static readonly MapLevelDataObscured FriendWarlordUnlockLevel = new MapLevelDataObscured("Level_1_6_1", "Sector");
	public static readonly MapLevelDataObscured automode_items_drop_unlock_level = new MapLevelDataObscured("Level_1_6_1", "Sector");
	public static readonly MapLevelDataObscured SOFT_AUTOCOMPLETE_UNLOCK_LEVEL = new MapLevelDataObscured("Level_1_6_1", "Sector");
	public static readonly MapLevelDataObscured HARD_ENEMY_STATS_LEVEL = new MapLevelDataObscured("Level_1_6_1", "Sector");
	public static readonly MapLevelDataObscured LevelSwipingUnlockLevel = new MapLevelDataObscured("Level_1_6_2", "Sector");
	public static readonly MapLevelDataObscured EpicQuestUnlockLevel = new MapLevelDataObscured("Level_1_7_1", "Sector");
	public static readonly MapLevelDataObscured AmbushUnlockLevel = new MapLevelDataObscured("Level_1_7_1", "Sector");
	public static readonly MapLevelDataObscured castle_unlock_level = new MapLevelDataObscured("Level_1_7_1", "Sector");
	public static readonly MapLevelDataObscured GUILDS_UNLOCK_LEVEL = new MapLevelDataObscured("Level_1_8_1", "Sector");
	public static readonly MapLevelDataObscured GOLD_CHEATER_LEVEL = new MapLevelDataObscured("Level_1_3_1", "Sector");
	public static readonly MapLevelDataObscured RANK_CHEATER_LEVEL = new MapLevelDataObscured("Level_1_3_1", "Sector");

	/// <summary>
	/// These setters take plain ints and strings through ObscuredInt and ObscuredString implicit
	/// conversions, which is how both constructors assign them.
	/// </summary>
	public ObscuredInt sector_id { get; set; }
	public ObscuredInt location_id { get; set; }
	public ObscuredInt level_id { get; set; }
	public ObscuredString type { get; set; }
	public ObscuredString sector_type { get; set; }
	public LevelData.HardType currentHard { get; set; }
	public ObscuredInt normal_completed_times { get; set; }
	public ObscuredInt heroic_completed_times { get; set; }
	public ObscuredInt champion_completed_times { get; set; }
	public ObscuredInt emperor_completed_times { get; set; }
	public ObscuredInt god_completed_times { get; set; }
	public DateTime completeTime { get; set; }

	public MapLevelDataObscured()
	{
		type = "Level";
		sector_type = "Sector";
	}

	/// <summary>
	/// Counts stay 0, currentHard keeps its enum default, and completeTime stays the default
	/// DateTime.
	/// </summary>
	public MapLevelDataObscured(int _sector_id, int _location_id, int _level_id, string _type, string _sector_type)
	{
		sector_id = _sector_id;
		location_id = _location_id;
		level_id = _level_id;
		type = _type;
		sector_type = _sector_type;
	}

	/// <summary>
	/// Parses the short form "type_sector_location_level", e.g. "Level_1_3_1".
	/// </summary>
	public MapLevelDataObscured(string short_string, string _sector_type)
	{
		// Splitting "Level_1_3_1" gives type "Level", sector 1, location 3, level 1. A type with
		// its own underscore would shift the parts, and fewer than four parts, or a non-number,
		// makes this throw.
		string[] parts = short_string.Split('_');
		type = parts[0];
		sector_id = int.Parse(parts[1]);
		location_id = int.Parse(parts[2]);
		level_id = int.Parse(parts[3]);
		sector_type = _sector_type;
	}

	/// <summary>
	/// This is the inverse of the short-string constructor, so "Level_1_3_1" comes back unchanged.
	/// </summary>
	public string ToShortString()
	{
		return (string)type + "_" + (int)sector_id + "_" + (int)location_id + "_" + (int)level_id;
	}

	public override string ToString()
	{
		return ToShortString() + " (" + (string)sector_type + ")";
	}

	public SectorTypeEnum currentSectorType
	{
		// Enum.Parse throws when sector_type names no SectorTypeEnum member.
		get { return (SectorTypeEnum)Enum.Parse(typeof(SectorTypeEnum), sector_type); }
	}

	public int GetCompletedTimes(LevelData.HardType hard)
	{
		// NORMAL and any value not listed fall to the default branch and read the normal counter.
		switch (hard)
		{
			case LevelData.HardType.HEROIC: return heroic_completed_times;
			case LevelData.HardType.CHAMPION: return champion_completed_times;
			case LevelData.HardType.EMPEROR: return emperor_completed_times;
			case LevelData.HardType.GOD: return god_completed_times;
			default: return normal_completed_times;
		}
	}

	public int cur_completed_time { get { return GetCompletedTimes(currentHard); } }

	public int total_complete_times
	{
		// Sums all five difficulty counters, so any completion on any difficulty makes the total
		// non-zero.
		get { return normal_completed_times + heroic_completed_times + champion_completed_times + emperor_completed_times + god_completed_times; }
	}

	public bool CompletedHard(LevelData.HardType hard)
	{
		return GetCompletedTimes(hard) > 0;
	}

	public string GetHardTypeString()
	{
		// For example, HEROIC gives "heroic".
		return currentHard.ToString().ToLower();
	}

	/// <summary>
	/// NORMAL and any value not listed give 1, meaning no multiplier. The others read their
	/// multiplier from Constants.
	/// </summary>
	public static float getExpForKillByHard(LevelData.HardType hard)
	{
		switch (hard)
		{
			case LevelData.HardType.HEROIC: return Constants.MULTI_HEROIC;
			case LevelData.HardType.CHAMPION: return Constants.MULTI_CHAMPION;
			case LevelData.HardType.EMPEROR: return Constants.MULTI_EMPEROR;
			case LevelData.HardType.GOD: return Constants.MULTI_GOD;
			default: return 1f;
		}
	}

	/// <summary>
	/// Sector data is kept here for the life of the process, keyed by sector type and id (e.g.
	/// "Sector_1"), so each sector's XML is read only once.
	/// </summary>
	static Dictionary<string, SectorData> sectors = new Dictionary<string, SectorData>();

	public LocationData GetThisLocation()
	{
		string key = (string)sector_type + "_" + (int)sector_id;
		SectorData sector;
		if (!sectors.TryGetValue(key, out sector))
		{
			// The third argument tells the loader whether this is the castle sector.
			sector = SectorsDataHelper.GetSectorDataFromXml(sector_id, sector_type, currentSectorType == SectorTypeEnum.CastleSector);
			sectors[key] = sector;
		}
		// The location is found by location id and this level's type inside the cached sector.
		return sector.GetLocationByIdAndType(location_id, type);
	}

	public string GetLevelName()
	{
		// Strips "Sector" from the sector type before lowercasing. So "Sector" gives an empty
		// prefix and the key for sector 1, location 3 is "#level_1_3_name", while "EventSector"
		// gives "#eventlevel_1_3_name".
		string sector = ((string)sector_type).Replace("Sector", string.Empty).ToLower();
		// The suffix is " level/count", e.g. " 1/3". Text before the '/' is the location name plus
		// the level number.
		return Localization.instance.Get("#" + sector + ((string)type).ToLower() + "_" + (int)sector_id + "_" + (int)location_id + "_name")
			+ " " + (int)level_id + "/" + GetLevelsInLocationCount(this);
	}

	public bool IsGuildRaidBossLevel()
	{
		// The short-circuit means the raid list is fetched only for guild sector levels.
		return currentSectorType == SectorTypeEnum.GuildSector &&
			GuildBossRaidsDataHelper.GetAllVisibleBossRaids().Exists(raid => raid.level == this);
	}

	public bool isEvoAndLockedByRank()
	{
		LocationData location = GetThisLocation();
		// A location that cannot be found counts as not locked.
		return location != null && location.isEvoAndLockedByRank();
	}

	static List<MapLevelDataObscured> LevelsOfLocation(MapLevelDataObscured level, int location_id)
	{
		// The list keeps this level's sector, type and sector type and swaps in the given location
		// id. Neighbour lookups rely on it to stay inside one sector and one chain type.
		return LevelInfoDataHelper.GetLevelsForLocation(level.sector_id, location_id, level.type, level.sector_type);
	}

	public static int GetLevelsInLocationCount(MapLevelDataObscured level)
	{
		return LevelsOfLocation(level, level.location_id).Count;
	}

	public bool IsLastLevelForLocation()
	{
		List<MapLevelDataObscured> levels = LevelsOfLocation(this, location_id);
		// The last entry is matched by value through ==, not by reference.
		return levels.Count > 0 && levels[levels.Count - 1] == this;
	}

	public static MapLevelDataObscured GetFirstLevelOfLocation(MapLevelDataObscured level)
	{
		List<MapLevelDataObscured> levels = LevelsOfLocation(level, level.location_id);
		// Gives null when the location has no levels.
		return levels.Count > 0 ? levels[0] : null;
	}

	/// <summary>
	/// The level after this one: the next in its location, else the first of the next location (or
	/// of the next sector). Null after the last level.
	/// </summary>
	public static MapLevelDataObscured GetNextLevel(MapLevelDataObscured level)
	{
		// IndexOf finds the level through the overridden Equals, so a copy of a listed level is
		// found too.
		List<MapLevelDataObscured> levels = LevelsOfLocation(level, level.location_id);
		int index = levels.IndexOf(level);
		if (index >= 0 && index < levels.Count - 1)
			return levels[index + 1];
		// After the last level of location 2, this tries location 3, and then location 1 of the
		// next sector when location 3 has no levels. After the last level of the last sector both
		// lists are empty and the result is null.
		List<MapLevelDataObscured> next = LevelsOfLocation(level, level.location_id + 1);
		if (next.Count == 0)
			next = LevelInfoDataHelper.GetLevelsForLocation(level.sector_id + 1, 1, level.type, level.sector_type);
		return next.Count > 0 ? next[0] : null;
	}

	/// <summary>
	/// Unlike GetNextLevel, this looks back only one location within the same sector. It gives null
	/// when the previous location has no levels.
	/// </summary>
	public static MapLevelDataObscured GetPrevLevel(MapLevelDataObscured level)
	{
		List<MapLevelDataObscured> levels = LevelsOfLocation(level, level.location_id);
		int index = levels.IndexOf(level);
		if (index > 0)
			return levels[index - 1];
		List<MapLevelDataObscured> prev = LevelsOfLocation(level, level.location_id - 1);
		// The previous location's last level comes before the first level of this one.
		return prev.Count > 0 ? prev[prev.Count - 1] : null;
	}

	public static MapLevelDataObscured GetLastLevelOnNextLocation(MapLevelDataObscured level)
	{
		// Despite the name, this returns the last level of the next location, or null when that
		// location is empty.
		List<MapLevelDataObscured> next = LevelsOfLocation(level, level.location_id + 1);
		return next.Count > 0 ? next[next.Count - 1] : null;
	}

	/// <summary>
	/// A level is open when it is completed or the level before it is completed (the first level of
	/// a chain is always open).
	/// </summary>
	public static bool IsLevelUnlocked(MapLevelDataObscured level)
	{
		// Null is closed, and a completed level is open whatever came before it.
		if (level == null) return false;
		if (UserDataStorage.LevelCompleted(level)) return true;
		MapLevelDataObscured prev = GetPrevLevel(level);
		// A level is open when its predecessor is completed. It is also open when GetPrevLevel
		// finds no predecessor, for example when the previous location has no levels.
		return prev == null || UserDataStorage.LevelCompleted(prev);
	}

	/// <summary>
	/// Orders levels by sector, location, then level: -1, 0 or 1.
	/// </summary>
	public static int SortLevelData(MapLevelDataObscured a, MapLevelDataObscured b)
	{
		// The values are cast to int so the comparison runs on plain numbers. Type and sector type
		// do not take part, so levels of different chains with equal ids return 0.
		int res = ((int)a.sector_id).CompareTo((int)b.sector_id);
		if (res == 0) res = ((int)a.location_id).CompareTo((int)b.location_id);
		if (res == 0) res = ((int)a.level_id).CompareTo((int)b.level_id);
		// Math.Sign turns any CompareTo result into -1, 0 or 1.
		return Math.Sign(res);
	}

	/// <summary>
	/// Level info order: by sector type and type first, then as SortLevelData.
	/// </summary>
	public static int SortLevelDataForLevelInfo(MapLevelDataObscured a, MapLevelDataObscured b)
	{
		// An ordinal comparison puts "EventSector" before "Sector" because 'E' sorts before 'S'.
		// Ids are compared only within one sector type and type.
		int res = string.Compare(a.sector_type, b.sector_type, StringComparison.Ordinal);
		if (res == 0) res = string.Compare(a.type, b.type, StringComparison.Ordinal);
		return res != 0 ? Math.Sign(res) : SortLevelData(a, b);
	}

	public MapLevelData ToMapLevelData()
	{
		// The assignments convert the obscured values back to plain ints and strings, and the
		// result is a separate object.
		return new MapLevelData
		{
			sector_id = sector_id,
			location_id = location_id,
			level_id = level_id,
			type = type,
			sector_type = sector_type,
			currentHard = currentHard,
			normal_completed_times = normal_completed_times,
			heroic_completed_times = heroic_completed_times,
			champion_completed_times = champion_completed_times,
			emperor_completed_times = emperor_completed_times,
			god_completed_times = god_completed_times,
			completeTime = completeTime
		};
	}

	public static implicit operator MapLevelData(MapLevelDataObscured value)
	{
		if ((object)value == null)
			return null;
		return value.ToMapLevelData();
	}

	public override bool Equals(object obj)
	{
		MapLevelDataObscured other = obj as MapLevelDataObscured;
		// A plain MapLevelData is converted into a fresh obscured copy, so an obscured level can
		// equal a plain one with the same identity.
		if ((object)other == null && obj is MapLevelData) other = (MapLevelData)obj;
		// The string casts compare the text values rather than the obscured wrappers.
		return (object)other != null && other.sector_id == sector_id && other.location_id == location_id &&
			other.level_id == level_id && (string)other.type == (string)type && (string)other.sector_type == (string)sector_type;
	}

	public override int GetHashCode()
	{
		// Hashing through the plain form gives an obscured level and its plain copy the same hash.
		// Each call builds a new MapLevelData.
		return ((MapLevelData)this).GetHashCode();
	}

	public static bool operator ==(MapLevelDataObscured a, MapLevelDataObscured b)
	{
		if (ReferenceEquals(a, b)) return true;
		// Null handling matches the plain type's ==, so "level == null" checks stay reference
		// checks.
		if ((object)a == null || (object)b == null) return false;
		return a.Equals(b);
	}

	public static bool operator !=(MapLevelDataObscured a, MapLevelDataObscured b) { return !(a == b); }
	/// <summary>
	/// These operators need both sides non-null, because SortLevelData reads their ids directly.
	/// </summary>
	public static bool operator <(MapLevelDataObscured a, MapLevelDataObscured b) { return SortLevelData(a, b) < 0; }
	public static bool operator >(MapLevelDataObscured a, MapLevelDataObscured b) { return SortLevelData(a, b) > 0; }
	public static bool operator <=(MapLevelDataObscured a, MapLevelDataObscured b) { return SortLevelData(a, b) <= 0; }
	public static bool operator >=(MapLevelDataObscured a, MapLevelDataObscured b) { return SortLevelData(a, b) >= 0; }
}
