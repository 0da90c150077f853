/*
 * Describes one map location: its sector and location ids, the kind of sector it belongs to, its
 * levels and flags gathered from per-level info. Levels are added through AddLevel, and the lookup
 * methods read that list, asking UserDataStorage about completion and the player's level. Other
 * methods build a localization key, decide rank gating for event and guild locations, and resolve
 * the matching MapSector or MapLocation from MapManager, initialising event, guild and castle
 * sectors on first use.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class LocationData{
	public LocationData(int _sector_id, int _id, string type = "Level", string _sector_type = "Sector" ) {
		sector_id = _sector_id;
		location_id = _id;
		this.type = type;
		this.sector_type = _sector_type;
		mapLevels = new List<MapLevelDataObscured>();
	}
	public int sector_id;
	public int location_id;
	public int buildingId; 
	public List<MapLevelDataObscured> mapLevels;
	public bool isEvoLocation;
	public bool isOnlyFirstLocation;
	public bool isCastleLocation;
	public List<string> levelChest;
	public string type;
	public bool JustOpenedNewHard;

	public string sector_type = "Sector";

	/// <summary>
	/// Starts at -1 and HardType.NONE; the properties below only pass values through.
	/// </summary>
	public int _current_level_index = -1;
	public LevelData.HardType _current_level_hard = LevelData.HardType.NONE;
	public int current_level_index {
		get {
			return _current_level_index;
		}
		set {
			_current_level_index = value;
		}
	}
	public LevelData.HardType current_level_hard {
		get {
			return _current_level_hard;
		}
		set {
			_current_level_hard = value;
		}
	}

	public void AddLevel(int level_id, string type) {
		MapLevelDataObscured levelData = new MapLevelDataObscured(sector_id, location_id, level_id, type, sector_type);
		mapLevels.Add(levelData);
		LevelInfoData info = LevelInfoDataHelper.GetLevelInfoData(levelData);
		// These flags are sticky: once any added level reports true, the location keeps true.
		isEvoLocation = isEvoLocation || info.isEvoLocation;
		isOnlyFirstLocation = isOnlyFirstLocation || info.isOnlyFirstLocation;
		// buildingId is taken only from level 1, and only if isCastleLocation was already set
		// before that level is added.
		if (level_id == 1 && isCastleLocation)
			buildingId = info.buildingId;
	}

	public MapLevelDataObscured GetLastOpenedLevel() {
		if (mapLevels == null) {
			return null;
		}
		MapLevelDataObscured result = null;
		// Assumes ids run from 1 to Count and returns the last level in the unbroken completed run
		// from level 1. With levels 1 to 4 and levels 1, 2 and 4 completed it returns level 2; it
		// returns null if level 1 is not completed.
		for (int i = 1; i < mapLevels.Count + 1; i++) {
			MapLevelDataObscured level = mapLevels.Find(x => x.level_id == i);
			if (UserDataStorage.LevelCompleted(level)) {
				result = level;
				continue;
			}
			else {
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Returns the level with the highest level_id, or null for an empty list; on equal ids the
	/// first one wins.
	/// </summary>
	public MapLevelDataObscured GetLastLevel() {
		if (mapLevels == null) {
			return null;
		}
		MapLevelDataObscured result = null;
		int maxLevel = -1;
		foreach (MapLevelDataObscured level in mapLevels) {
			if (level.level_id > maxLevel) {
				result = level;
				maxLevel = level.level_id;
			}
		}
		return result;
	}
	public MapLevelDataObscured GetFirstLevel() {
		if (mapLevels == null) {
			return null;
		}
		MapLevelDataObscured result = null;
		// Levels with id 99999 or above are never picked.
		int minLevel = 99999;
		foreach (MapLevelDataObscured level in mapLevels) {
			if (level.level_id < minLevel) {
				result = level;
				minLevel = level.level_id;
			}
		}
		return result;
	}
	public MapLevelDataObscured GetLevel(int level_id) {
		if (mapLevels == null) {
			return null;
		}
		return mapLevels.Find(item => item.level_id == level_id);
	}

	public string GetLocationName() {
		// Example: sector_type EventSector, type Level, sector 2, location 3 gives the key
		// #eventlevel_2_3_name. For plain Sector the prefix part is empty, giving #level_2_3_name.
		string sectortype = sector_type.Replace("Sector", string.Empty).ToLower();
		string key = "#" + sectortype + type.ToLower() + "_" + sector_id + "_" + location_id + "_name";
		return Localization.instance.Get(key);
	}
	public override string ToString() {
		string res = "LocationData{sector_id=" + sector_id + ",location_id=" + location_id + ",type='" + type + "',mapLevels={";
		foreach (MapLevelDataObscured ld in mapLevels) {
			res += ld.ToString() + ",";
		}
		res += "}, current_level_index=" + current_level_index + "}";
		return res;
	}
	/// <summary>
	/// Returns true when mapLevels is empty.
	/// </summary>
	public bool allLocationsAreCompleted() {
		foreach (MapLevelDataObscured md in mapLevels) {
			if (!UserDataStorage.LevelCompleted(md)) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Event-sector locations 1 to 5, 7, 8 and 9 are locked while the player's level is below their
	/// Constants threshold, and only when type is Level. Guild-sector location 9 is locked
	/// regardless of type or level.
	/// </summary>
	public bool isEvoAndLockedByRank() {
		if (sector_type == "EventSector") {
			if (location_id == 8 && UserDataStorage.Level < Constants.daily_gold_mine_open_rank && type == "Level") {
				return true;
			}
			if (location_id == 7 && UserDataStorage.Level < Constants.daily_sunday_loc_open_rank && type == "Level") {
				return true;
			}
			if (location_id == 9 && UserDataStorage.Level < Constants.daily_shadow_castle_open_rank && type == "Level") {
				return true;
			}
			if (location_id == 5 && UserDataStorage.Level < Constants.daily_5_open_rank && type == "Level") {
				return true;
			}
			if (location_id == 4 && UserDataStorage.Level < Constants.daily_4_open_rank && type == "Level") {
				return true;
			}
			if (location_id == 1 || location_id == 2 || location_id == 3) {
				if (UserDataStorage.Level < Constants.daily_all_loc_open_rank && type == "Level") {
					return true;
				}
			}
		}
		if (sector_type == "GuildSector" && location_id == 9) {
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Returns the same thresholds as isEvoAndLockedByRank without checking type or the player's
	/// level, and 0 for any other location or sector.
	/// </summary>
	public int getLevelEvoAndLockedByRank() {
		int rank = 0;
		if (sector_type == "EventSector") {
			if (location_id == 8) {
				rank = Constants.daily_gold_mine_open_rank;
			}
			if (location_id == 7) {
				rank = Constants.daily_sunday_loc_open_rank;
			}
			if (location_id == 9) {
				rank = Constants.daily_shadow_castle_open_rank;
			}
			if (location_id == 4) {
				rank = Constants.daily_4_open_rank;
			}
			if (location_id == 5) {
				rank = Constants.daily_5_open_rank;
			}
			if (location_id == 1 || location_id == 2 || location_id == 3) {
				rank = Constants.daily_all_loc_open_rank;
			}
		}
		return rank;
	}

	/// <summary>
	/// Only plain and event sectors resolve; any other sector_type returns null. The event sector
	/// is initialised before its locations are searched.
	/// </summary>
	public MapLocation GetMapLocation() {
		if (sector_type == "Sector") {
			return MapManager.instance._Sectors.Find(x => x.sector_id == sector_id).Locations.Find(x => x.location_id == location_id);
		}
		else if (sector_type == "EventSector") {
			MapSector sectorEvo = MapManager.instance._EventSectors.Find(x => x.sector_id == sector_id);
			if (!sectorEvo.SectorInited) {
				sectorEvo.InitSector();
			}
			return sectorEvo.Locations.Find(x => x.location_id == location_id);
		}
		else {
			return null;
		}
	}
	/// <summary>
	/// Handles four sector kinds and returns null for any other; all but plain sectors are
	/// initialised on first access.
	/// </summary>
	public MapSector GetMapSector() {
		if (sector_type == "Sector") {
			return MapManager.instance._Sectors.Find(x => x.sector_id == sector_id);
		}
		else if (sector_type == "EventSector") {
			MapSector sectorEvo = MapManager.instance._EventSectors.Find(x => x.sector_id == sector_id);
			if (!sectorEvo.SectorInited) {
				sectorEvo.InitSector();
			}
			return sectorEvo;
		}
		else if (sector_type == "GuildSector") {
			MapSector sectorGuild = MapManager.instance._GuildSectors.Find(x => x.sector_id == sector_id);
			if (!sectorGuild.SectorInited) {
				sectorGuild.InitSector();
			}
			return sectorGuild;
		}
		else if (sector_type == "CastleSector") {
			MapSector sectorCastle = MapManager.instance._CastleSectors.Find(x => x.sector_id == sector_id);
			if (!sectorCastle.SectorInited) {
				sectorCastle.InitSector();
			}
			return sectorCastle;
		}
		else {
			return null;
		}
	}
	/// <summary>
	/// True for every sector kind except event and guild sectors.
	/// </summary>
	public bool AmbushCountLocation() {
		return sector_type != "EventSector" && sector_type != "GuildSector";
	}
}
