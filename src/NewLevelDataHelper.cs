/*
 * Turns location spreadsheets and location XML tables into per-level LevelData objects and caches
 * them in the static Levels dictionary keyed by MapLevelDataObscured. On the write side,
 * SaveLocationToXML merges a location's level sheets into one flat table with a level_id marker
 * row before each level. It writes that table as XML, records the tile width through
 * LocationRowsHelper and saves LevelInfoData for each level. On the read side, GetLevelData and
 * LoadLevels call ReadLocationLevelsFromXml, which rebuilds the schema from that stored width,
 * splits the table at the markers and parses each block with GetLevelDataFromTable. The static
 * entry points go through a shared instance, so InitInstance or the constructor must run first.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.IO;

/// <summary>
/// Derives from XMLHandler, whose _initPaths, _xlsPath, _fullXmlPath, Config_Name, Read_XLS,
/// _readXml and WriteDataTableToXml supply the paths and table input and output used here; most
/// state is static, and one instance is kept to reach those inherited members.
/// </summary>
public class NewLevelDataHelper : XMLHandler
{
    /// <summary>
    /// Spreadsheet folder relative to the excluded resources root; XLS_Path prepends it, and
    /// GetMapLevelDataFromXlsName strips the same folder with an Assets/Resources_Excluded/ prefix.
    /// </summary>
    public const string XLS_FOLDER = "XLS/Map/Map_Sectors/";
    #region Instance Part
    private const int ATTRIBUTES_COUNT = 4;
	/// <summary>
	/// Number of table rows at the top of each level block that GetLevelDataFromTable reads as
	/// tiles; each r_ column yields one RowData holding this many tiles.
	/// </summary>
	private const int LEVEL_WIDTH = 5;
	/// <summary>
	/// Written into column 0 of the marker row that starts each level's block in the location
	/// table, and also appended as the last column of the merged table;
	/// GetLevelTablesFromLocationTable splits on it.
	/// </summary>
	private const string LEVEL_ATTR = "level_id";

    /// <summary>
    /// Shared instance through which the static methods reach the inherited path and XML members;
    /// null until InitInstance or the constructor runs.
    /// </summary>
    private static NewLevelDataHelper instance;
    public static void InitInstance() { instance = new NewLevelDataHelper(); }
    /// <summary>
    /// Every construction overwrites the shared instance, so the most recently created helper is
    /// the one the static methods use.
    /// </summary>
    public NewLevelDataHelper() { instance = this; }
    #endregion

    /// <summary>
    /// Cache of parsed levels. ReadLocationLevelsFromXml fills it for a whole location at once with
    /// Dictionary.Add, so no level of a location being read may already be cached; the callers
    /// check ContainsKey first.
    /// </summary>
    private static Dictionary<MapLevelDataObscured, LevelData> Levels = new Dictionary<MapLevelDataObscured, LevelData>();

    /// <summary>
    /// Monster id to the non-event levels containing it; null until
    /// InitMonstersInstancesFromLevelsInfo builds it on the first lookup.
    /// </summary>
    private static Dictionary<int, List<MapLevelDataObscured>> MonstersInstances = null;
    /// <summary>
    /// Same index for levels whose sector_type is EventSector, built together with
    /// MonstersInstances.
    /// </summary>
    private static Dictionary<int, List<MapLevelDataObscured>> MonstersEventInstances = null;

    #region Paths
    /// <summary>
    /// Builds the relative spreadsheet path of one level, e.g. sector 2, location 3, level 4, type
    /// Level gives XLS/Map/Map_Sectors/Sector_2/Level_3_4.xlsx.
    /// </summary>
    public static string XLS_Path(int sector_id, int location_id, int level_id, string type, string sector_type = "Sector")
    {
        return XLS_FOLDER + sector_type + "_" + sector_id + "/" +
          type + "_" + location_id + "_" + level_id + ".xlsx";
    }
    /// <summary>
    /// Absolute folder of a sector's spreadsheets under Application.dataPath; sector 2 gives a path
    /// ending in /Resources_Excluded/XLS/Map/Map_Sectors/Sector_2/.
    /// </summary>
    public static string Sector_Folder_XLS_Path(int sector_id, string sector_type = "Sector")
    {
        return Application.dataPath +
          "/Resources_Excluded/XLS/Map/Map_Sectors/" +
         sector_type + "_" + sector_id + "/";
    }
    /// <summary>
    /// Per-level XML resource path without extension, e.g. XML/Sector_2_Level_3_4 for sector 2,
    /// location 3, level 4.
    /// </summary>
    private static string XML_Path(int sector_id, int location_id, int level_id, string type, string
        sector_type = "Sector")
    {
      return "XML/" + sector_type + "_" + sector_id + "_" + type + "_" + location_id +
				"_" + level_id;
    }
    /// <summary>
    /// Only the type and location id shape the pattern: type Level and location 3 give Level_3_,
    /// the prefix of that location's level sheet names.
    /// </summary>
    private static string Location_XLS_Path_Pattern(int sector_id, int location_id, string type, string sector_type = "Sector") {
        return type + "_" + location_id + "_";
    }
    /// <summary>
    /// Path of the single XML file holding every level of a location, e.g. XML/Sector_2_Level_3;
    /// the part after XML/ has the four underscore parts IsLocationXmlName tests for.
    /// </summary>
    private static string Location_XML_Path(int sector_id, int location_id, string type, string
        sector_type)
    {
        return "XML/" + sector_type + "_" + sector_id + "_" + type + "_" + location_id;
    }
    #endregion

    /// <summary>
    /// Returns the cached level, reading its whole location from XML on a miss. The lookup after
    /// the read relies on a key built in ReadLocationLevelsFromXml matching map_level; if the
    /// location XML has no block for this level id, the indexer throws KeyNotFoundException.
    /// </summary>
    public static LevelData GetLevelData(MapLevelDataObscured map_level)
    {
        if (!Levels.ContainsKey(map_level))
        {
            instance.ReadLevelDataFromXML(map_level);
        }
        return Levels[map_level];
    }

    /// <summary>
    /// Preloads levels; once one level of a location is read, its siblings are cached too, so later
    /// entries of the same location are skipped by the ContainsKey check.
    /// </summary>
    public static void LoadLevels(List<MapLevelDataObscured> levels)
    {
        foreach (MapLevelDataObscured l in levels)
        {
          if (!Levels.ContainsKey(l))
          {
            instance.ReadLevelDataFromXML(l);
          }
        }
    }

    /// <summary>
    /// Returns every cached level of the given location, first reading the location XML when no
    /// cached key matches all four fields; checking before reading keeps ReadLocationLevelsFromXml
    /// from adding duplicate keys.
    /// </summary>
    private static List<MapLevelDataObscured> GetLevelsForLocation(int sector_id, int location_id, string type, string sector_type) {
				List<MapLevelDataObscured> levels = new List<MapLevelDataObscured>(Levels.Keys);
				bool is_location_load = levels.Find(m_level =>
					m_level.sector_id == sector_id && m_level.sector_type == sector_type &&
					m_level.location_id == location_id && m_level.type == type) != null;

				if (!is_location_load) // если не загружены данные о локации - загрузить их
        {
            instance.ReadLocationLevelsFromXml(sector_id, location_id, type, sector_type);
        }
        // The key list is copied again because the read above may have added the location's levels
        // to Levels.
        levels = new List<MapLevelDataObscured>(Levels.Keys);
        List<MapLevelDataObscured> find_levels = levels.FindAll(m_level =>
            m_level.sector_id == sector_id && m_level.sector_type == sector_type &&
            m_level.location_id == location_id && m_level.type == type);

        return find_levels;
    }

    #region XML -> XLS
    /// <summary>
    /// level_id is not used: the whole location is rebuilt and written, since one XML file holds
    /// all of its levels.
    /// </summary>
    public static void SaveLevelDataToXML(int sector_id, int location_id, int level_id, string type = "Level", string sector_type = "Sector")
    {
        instance.SaveLocationToXML(sector_id, location_id, type,sector_type);
    }
    /// <summary>
    /// Merges the level sheets of one location into one table, giving each level a marker row
    /// followed by its sheet's rows padded to the widest sheet, with the level id in the last
    /// column. It writes that table to the location XML and stores the tile column count for the
    /// reader. Afterwards each sheet is parsed again on its own to save its LevelInfoData.
    /// </summary>
    private void SaveLocationToXML(int sector_id, int location_id, string type, string sector_type)
    {
        List<int> levels_ids = GetLevelsIdsForLocation(sector_id, location_id, type, sector_type);
        MyDataTable location_table = new MyDataTable();

        List<string> max_location_columns = new List<string>();
        List<MyDataTable> levels_xls_tables = new List<MyDataTable>();
        foreach (int level_id in levels_ids)
        {
            // _initPaths points _xlsPath at this level's sheet while the XML target stays the
            // location file, so _fullXmlPath used after the loop names the location XML.
            _initPaths(XLS_Path(sector_id, location_id, level_id, type, sector_type), Location_XML_Path(sector_id, location_id, type, sector_type), false);
            // Sheets that cannot be read come back null and are left out of the merge.
            MyDataTable xls_table = Read_XLS(_xlsPath, "List_1");
            if (xls_table != null) {
                levels_xls_tables.Add(xls_table);
                // The column list of the widest sheet becomes the schema of the merged table;
                // narrower sheets are padded below.
                if (max_location_columns.Count < xls_table.Columns.Count) {
                    max_location_columns = xls_table.Columns;
                }
            }
        }
        // The extra trailing column carries the level id on every merged row.
        max_location_columns.Add(LEVEL_ATTR);
        
        for (int i = 0; i < levels_xls_tables.Count; i++) {
            MyDataTable level_xls_table = levels_xls_tables[i];

            #region level number row
            // Marker row: column 0 is LEVEL_ATTR and column 1 the level id, which
            // GetLevelTablesFromLocationTable reads back as the name and value columns. For level
            // 7 and four columns the row is level_id, 7, empty, 7.
            object[] level_number_row = new object[max_location_columns.Count];
            level_number_row[0] = LEVEL_ATTR;
            level_number_row[1] = levels_ids[i];
            for (int j = 2; j < max_location_columns.Count; j++) {
                level_number_row[j] = string.Empty;
            }
            level_number_row[level_number_row.Length - 1] = levels_ids[i].ToString();
            location_table.LoadDataRow(level_number_row);
            #endregion
            // записать данные из таблицы для каждого уровня
            for (int row_index = 0; row_index < level_xls_table.Rows.Count; row_index++)
            {
                object[] level_table_row = new object[max_location_columns.Count];
				object[] mapLevelDataList = level_xls_table.Rows[row_index].ItemArray;
				// Cells past the end of a narrower sheet's row are filled with empty strings so
				// every merged row has the full width.
				for (int col_index = 0; col_index < level_table_row.Length; col_index++)
				{
					if (col_index < mapLevelDataList.Length) 
					{
						level_table_row[col_index] = mapLevelDataList[col_index];
					}
					else
					{
						level_table_row[col_index] = string.Empty;
					}
				}

                // Overwrites the trailing column with the level id, tagging the row with its
                // level.
                level_table_row[level_table_row.Length - 1] = levels_ids[i].ToString();
                location_table.LoadDataRow(level_table_row);
            }
        }
        // Tile width is the count of column names containing r_, e.g. name, value, r_1, r_2, r_3
        // gives 3; ReadLocationLevelsFromXml rebuilds r_1 to r_N from this stored number, so it
        // has to match the written columns.
        int level_width = max_location_columns.FindAll(curColumn => curColumn.Contains("r_")).Count;
        location_table.Columns = max_location_columns;
        WriteDataTableToXml(location_table, _fullXmlPath);

        // Stored under Config_Name, which the later read passes to
        // LocationRowsHelper.GetLocationRows to size its schema.
        LocationRowsHelper.SaveLocationRows(Config_Name, level_width);

        // сохранение инфы о уровне для NewController
		for (int i = 0; i < levels_xls_tables.Count; i++) {
            MyDataTable level_table = levels_xls_tables[i];
            // Each level is parsed here with its own sheet's tile width, whereas the XML read uses
            // the location's stored width for every level.
            int table_width = level_table.Columns.FindAll(curColumn => curColumn.Contains("r_")).Count;
            MapLevelDataObscured level = new MapLevelDataObscured(sector_id, location_id, levels_ids[i], type, sector_type);
            // Parsing also fills and then clears the chest buffers for this level's key.
            LevelData levelData = GetLevelDataFromTable(level_table, level, table_width);
            LevelInfoData levelInfoData = levelData.GetLevelInfoData();
            LevelInfoDataHelper.SaveLevelInfo(levelInfoData);
        }
    }
    private static List<int> GetLevelsIdsForLocation(int sector_id, int location_id, string type, string sector_type) {
        List<int> levelsList = new List<int>();
        string location_pattern = Location_XLS_Path_Pattern(sector_id, location_id, type, sector_type);
        return levelsList;
    }
    #endregion


    #region XML -> Level
    /// <summary>
    /// Splits the flat location table into one table per level. A row whose name column equals
    /// LEVEL_ATTR starts a new level keyed by its value column; every other row is appended to the
    /// current level, and marker rows are not copied. A row before the first marker targets key -1,
    /// present only if a marker carries that id, and a repeated level id makes Dictionary.Add
    /// throw.
    /// </summary>
    private Dictionary<int, MyDataTable> GetLevelTablesFromLocationTable(MyDataTable location_table) {
        Dictionary<int, MyDataTable> level_tables = new Dictionary<int, MyDataTable>();
        int current_level_id = -1;
        // перебираем каждую запись
        for (int i = 0; i < location_table.Rows.Count; i++)
        {
            MyDataRow row = location_table.Rows[i];
            string name = row.GetValueByColumn("name").ToString();
            if (name == LEVEL_ATTR) { // если строка - строка создания таблицы
                int curLevelId = int.Parse(row.GetValueByColumn("value").ToString());
                // Each level table reuses the location table's columns, so the name, value and r_
                // lookups work on it.
                MyDataTable levelTable = new MyDataTable(location_table.Columns);
                level_tables.Add(curLevelId, levelTable);
                current_level_id = curLevelId;
            }
            else { 
                level_tables[current_level_id].LoadDataRow(row.ItemArray);
            }
        }
        return level_tables;
    }

    /// <summary>
    /// Reads the level's whole location, which caches every level in it, this one included.
    /// </summary>
    private void ReadLevelDataFromXML(MapLevelDataObscured map_level) {
        int sector_id = map_level.sector_id;
        int location_id = map_level.location_id;
        string type = map_level.type;
        string sector_type = map_level.sector_type;
        ReadLocationLevelsFromXml(sector_id, location_id, type, sector_type);
    }

    /// <summary>
    /// Reads the location XML into a table whose schema is name, value and r_1 to r_N as strings, N
    /// being the width stored by SaveLocationToXML; for N = 3 that is name, value, r_1, r_2, r_3.
    /// It then splits the table into level blocks, parses each, adds each to Levels and returns
    /// them keyed by level id.
    /// </summary>
    private Dictionary<int, LevelData> ReadLocationLevelsFromXml(int sector_id, int location_id, string type, string sector_type) {
        // The spreadsheet path is built with level id 0; the XML path names the whole location
        // file.
        _initPaths(XLS_Path(sector_id, location_id, 0, type, sector_type), Location_XML_Path(sector_id, location_id, type, sector_type), false);

        List<ColumnItem> schema = new List<ColumnItem>();
        schema.Add(new ColumnItem("name", typeof(string)));
        schema.Add(new ColumnItem("value", typeof(string)));
        int location_width = LocationRowsHelper.GetLocationRows(Config_Name);
        for (int i = 1;i <= location_width; i++) {
            schema.Add(new ColumnItem("r_" + i, typeof(string)));
        }
        MyDataTable location_table = _readXml(schema);

        int levelWidth = location_width;

        Dictionary<int, MyDataTable> level_tables = GetLevelTablesFromLocationTable(location_table);

        Dictionary<int, LevelData> levelsDataList = new Dictionary<int, LevelData>();
        foreach (KeyValuePair<int, MyDataTable> level_table in level_tables)
        {
            int level_id = level_table.Key;
            MyDataTable table = level_table.Value;
            MapLevelDataObscured map_level = new MapLevelDataObscured(sector_id, location_id, level_id, type, sector_type);
            // An empty block is logged but still passed on; GetLevelDataFromTable reads its first
            // LEVEL_WIDTH rows as tiles.
            if (table.Rows.Count == 0)
            {
                Debug.LogError("0 Rows in " + map_level.ToString());
            }
            LevelData levelData = GetLevelDataFromTable(table, map_level, levelWidth);
            levelsDataList.Add(level_table.Key, levelData);
            // Add throws if this key is already cached, which is why GetLevelData, LoadLevels and
            // GetLevelsForLocation check before reading.
            Levels.Add(map_level, levelData);
        }


        return levelsDataList;
    }

    /// <summary>
    /// Names whose values go to float parsing even when they look like integers: a catch_chance of
    /// 1 passes Int32.TryParse, but this returns true, so the row takes the string branch and
    /// becomes 1.0f. Any name containing catch_chance_monster_coef_ is covered by the Contains
    /// test.
    /// </summary>
    private static bool IsFloatSetting(string name)
    {
        return name == "difficulty_coeff" || name == "catch_chance" || name == "replay_catch_chance" ||
            name == "capture_chance" || name == "elite_catch_chance" || name == "exp_for_kill" ||
            name.Contains("catch_chance_monster_coef_");
    }
    /// создление объекта LevelData 
    /// индентификатор уровня передается в качестве аргумента
    private LevelData GetLevelDataFromTable(MyDataTable level_table, MapLevelDataObscured map_level, int size)
    {
        // Builds one LevelData in three passes: every row is scanned as a name and value
        // attribute, the r_ cells of the first LEVEL_WIDTH rows become tiles, and the chest rows
        // buffered during the scan are collected per difficulty. size is the number of r_ columns
        // and so the number of RowData created.
        int attributesRowsCount = level_table.Rows.Count;
        #region Поиск Атрибутов Уровня
        List<DayOfWeek> levelUnlockDays = new List<DayOfWeek>();
        List<DayOfWeek> levelVisibleDays = new List<DayOfWeek>();
        bool dailyUnlock = false;
        List<LevelEnchantment> levelEnchantments = new List<LevelEnchantment>();
        List<ChestWithRewardIn> levelRewards = new List<ChestWithRewardIn>();
        IncomingEffectData incomingEffect = IncomingEffectData.StandartIncomingEffect;
        List<RowData> levelData = new List<RowData>();
        List<LevelReward> successRewards = new List<LevelReward>();

      List<KeyValuePair<LevelReward, string>> successStringedRewards = new List<KeyValuePair<LevelReward, string>>();

      List<ContractHandler.ContractSaveVO> contracts = new List<ContractHandler.ContractSaveVO> ();

        Dictionary<int, int> monstersLevelIndents = new Dictionary<int, int>();
		List<int> ForcedDoors = new List<int>();
        List<int> coverMonsters = new List<int>();
        // The defaults below stay in effect when a level has no row for the setting.
        int monsters_level = 1;
        int enemies_sight = 5;
				List<int> guaranteed_monsters = new List<int> ();
        List<FieldEffectData> effects = new List<FieldEffectData>();
        Dictionary<string, string> tileEffects = new Dictionary<string, string>();
        Dictionary<int, string> doorDescr = new Dictionary<int, string>();
        string decorName = "wood";
        string doorDecorName = string.Empty;
        string colorTintS = "white";

        string colorTintTileS = string.Empty;
        string colorTintDecorS = string.Empty;
        string colorTintBackS = string.Empty;
        string colorTintDoorS = string.Empty;
        string colorTintMonsterS = string.Empty;
        string colorTintChestS = string.Empty;

        string colorTintEndS = string.Empty;
        int buildingId = 0;
        int recommendRank = 0;
        int moveEnergyCost = -1;
        bool recipeAuto = true;
        bool pvpBeforeAllowed = true;
        bool pvpAfterAllowed = true;
        int colorTintStartMove = -1;
        int colorTintEndMove = -1;
        float exp_for_kill = 1.0f;
        Dictionary<int, string> currentDoorDecors = new Dictionary<int, string>();
        Dictionary<int, int> tutorialTriggers = new Dictionary<int, int>();
        Dictionary<int, List<int>> monsterRandomizationNormal = new Dictionary<int, List<int>>();
        Dictionary<int, List<int>> monsterRandomizationHeroic = new Dictionary<int, List<int>>();
        Dictionary<int, List<int>> monsterRandomizationChampion = new Dictionary<int, List<int>>();
        Dictionary<int, List<int>> monsterRandomizationEmp = new Dictionary<int, List<int>>();
        Dictionary<int, List<int>> monsterRandomizationGod = new Dictionary<int, List<int>>();
        Dictionary<int, int> monsterShift = new Dictionary<int, int>();
        Dictionary<int, float> catchChanceCoeff = new Dictionary<int, float>();
        float difficulty = 1;
        float catch_chance = 1;
        float capture_chance = 1;
        float elite_catch_chance = -1;
        float replay_catch_chance = 1;

        int custom_appear_range = int.MaxValue;
        bool isPVE = false;
        bool isEvo = false;
        bool is_first_only = false;
        bool is_variable_strenght = false;

        TimeSpan completeTimeModulation = new TimeSpan(0, 0, 0, 0);
        bool hasCompleteTimeModulation = false;
        List<DayOfWeek> daysOfWeekModulation = new List<DayOfWeek>();
        bool hasCompleteDayModulation = false;
        int dayOfMonthModulation = -1;
        bool hasCompleteDayOfMonthModulation = false;

        int energyNormalCost = 0;
        int energyHeroicCost = 0;
        int energyChampCost = 0;
        int energyEmpCost = 0;
        int energyGodCost = 0;

        int recipe_price = -1;

        // Flag names default to their own row names and are replaced by red_flag, green_flag,
        // yellow_flag or disabled_flag rows.
        string red_flag = "red_flag";
        string green_flag = "green_flag";
        string yellow_flag = "yellow_flag";
        string disabled_flag = "disabled_flag";
        // Key for the chest buffers, e.g. level_2_3_4; it carries the sector, location and level
        // ids but not type or sector_type. Rows are pushed under it during the scan, and the
        // buffers are read and cleared at the end of this call.
        string level_key = "level_" + map_level.sector_id + "_" + map_level.location_id + "_" + map_level.level_id;
        int flagMonsterId = -1;

        string runeStamp = string.Empty;
        List<int> allowedRunes = new List<int>();

        for (int i = 0; i < attributesRowsCount; i++)
        {
            // Column 0 is the attribute name and column 1 its value; a row with either cell empty
            // contributes no attribute.
            MyDataRow row = level_table.Rows[i];
            string name = row.ItemArray[0].ToString();
            string value = row.ItemArray[1].ToString();
            // Rows whose value parses as an integer take the first branch, except float settings.
            // Every other row, including chest and door rows with text values, takes the string
            // branch below.
            if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(value))
            {
                int intValue = 0;
                bool isintValue = Int32.TryParse(value, out intValue) && !IsFloatSetting(name);
                if (isintValue)
                {
                    int monsterId;
                    // A name starting with p whose digits up to the first underscore parse is a
                    // premium chest: p3_2 gives Substring(1, 1), which is 3. Without an underscore
                    // the rest of the name is tried, so p3 also gives 3.
                    bool isPremiumChest = name.StartsWith("p") && int.TryParse(name.Substring(1, name.Contains("_") &&
                      !name.EndsWith("heroic") && 
                      !name.EndsWith("champion") ? name.IndexOf("_") - 1 : name.Length - 1), out monsterId);
                    if (isPremiumChest)
                    { // р(номер)_повтор
                        // These chests belong to levels of type Level in a Sector; for other
                        // levels an error is logged, but the row is still pushed as a NORMAL
                        // chest.
                        if (map_level.type != "Level" || map_level.sector_type != "Sector")
                        {
                            Debug.LogError("CAn add premium chest ONLY to levels with type == \"Level\" and sector_type == \"Sector\"");
                        }
                        SerializeChestsDataHelper.PushBuffer(row, level_key, LevelData.HardType.NORMAL);
                    }
                    else if (name == "forced_door")
                    {
						ForcedDoors.Add(intValue);
					}
                    else if (name == "custom_appear_range") {
                        custom_appear_range = intValue;
                    }
					else if (name == "guaranteed_monster")
					{
						guaranteed_monsters.Add(intValue);
					}
                    else if (name == "flag_monster_id") {
                        flagMonsterId = intValue;
                    }
                    else {
                        // Rows not matched above are tried as rewards first, so a name that
                        // GetRewardTypeByString recognizes, or that starts with item_, does not
                        // reach the later branches of this chain.
                        intValue = Convert.ToInt32(value);
                        LevelReward.RewardType rType = LevelReward.GetRewardTypeByString(name);
                        if (name.StartsWith("item_"))
                        {
                            rType = LevelReward.RewardType.ITEM;
                        }
                        if (rType != LevelReward.RewardType.NO)
                        {
                            LevelReward reward = new LevelReward(intValue, name);
                            // A third cell starting with # puts the reward into StringedRewards
                            // paired with that string instead of the plain reward list.
                            if (row.ItemArray.Length > 2 &&
                                !string.IsNullOrEmpty(row.ItemArray[2].ToString()) &&
                                row.ItemArray[2].ToString().StartsWith("#"))
                            {
                                string guid = row.ItemArray[2].ToString();
                                successStringedRewards.Add(new KeyValuePair<LevelReward, string>(reward, guid));
                            }
                            else {
                                successRewards.Add(reward);
                            }
                        }
                        else if (name == "recipe_allowed")
                        {
                            // 0 disables; any other integer enables.
                            recipeAuto = !(intValue == 0);
                        }
                        else
													if (name == "monsters_level")
													{
                            monsters_level = intValue;
                        }
                        else if (name == "enemies_sight")
                        {
                            enemies_sight = intValue;
                        }
                        else if (name == "cover_monster") {
                            coverMonsters.Add(intValue);
                            // Adds the value and then the cells from column 2 onward until a null
                            // or empty cell, e.g. value 5 with cells 8, 9, empty gives 5, 8, 9.
                            int j = 2;
                            while (row.ItemArray[j] != null && !string.IsNullOrEmpty(row.ItemArray[j].ToString()))
                            {
                                coverMonsters.Add(Convert.ToInt32(row.ItemArray[j].ToString()));
                                j++;
                            }
                        }
                        else if (name.StartsWith("m") && name.EndsWith("heroic") && int.TryParse(name.Split(new char[] { '_' })[0].Substring(1), out monsterId))
                        {
                            if (!monsterRandomizationHeroic.ContainsKey(monsterId)) {
                            monsterRandomizationHeroic.Add(monsterId, new List<int>());
                            }
                            int monstRandom = 1;
                            int monstRow = 0;
                            // Collection starts at column 1, the value itself, and stops at the
                            // first empty or non-integer cell or at the row end: m4_heroic with
                            // cells 2, 6, 9, empty gives [2, 6, 9].
                            while (monstRandom < row.ItemArray.Length && row.ItemArray[monstRandom].ToString() != string.Empty && int.TryParse(row.ItemArray[monstRandom].ToString(), out monstRow)) {
                                monsterRandomizationHeroic[monsterId].Add(monstRow);
                                monstRandom += 1;
                            }
                        }
                        else if (name.StartsWith("m") && name.EndsWith("champion") && int.TryParse(name.Split(new char[] { '_' })[0].Substring(1), out monsterId))
                        {
                            // The first row seen for a monster id sets its shift for all
                            // difficulties; later rows for that id keep the earlier shift.
                            if (!monsterShift.ContainsKey(monsterId))
                            {
                                monsterShift.Add(monsterId, intValue);
                            }
                            if (!monsterRandomizationChampion.ContainsKey(monsterId))
                            {
                                monsterRandomizationChampion.Add(monsterId, new List<int>());
                            }
                            int monstRandom = 1;
                            int monstRow = 0;
                            while (monstRandom < row.ItemArray.Length && row.ItemArray[monstRandom].ToString() != string.Empty && int.TryParse(row.ItemArray[monstRandom].ToString(), out monstRow)) {
                                monsterRandomizationChampion[monsterId].Add(monstRow);
                                monstRandom += 1;
                            }
                        }
                        // адд эмперор
                        else if (name.StartsWith("m") && name.EndsWith("emperor") && int.TryParse(name.Split(new char[] { '_' })[0].Substring(1), out monsterId))
                        {
                            if (!monsterShift.ContainsKey(monsterId))
                            {
                                monsterShift.Add(monsterId, intValue);
                            }
                            if (!monsterRandomizationEmp.ContainsKey(monsterId))
                            {
                                monsterRandomizationEmp.Add(monsterId, new List<int>());
                            }
                            int monstRandom = 1;
                            int monstRow = 0;
                            while (monstRandom < row.ItemArray.Length && row.ItemArray[monstRandom].ToString() != string.Empty && int.TryParse(row.ItemArray[monstRandom].ToString(), out monstRow))
                            {
                                monsterRandomizationEmp[monsterId].Add(monstRow);
                                monstRandom += 1;
                            }
                        }
                        else if (name.StartsWith("m") && name.EndsWith("god") && int.TryParse(name.Split(new char[] { '_' })[0].Substring(1), out monsterId))
                        {
                            if (!monsterShift.ContainsKey(monsterId))
                            {
                                monsterShift.Add(monsterId, intValue);
                            }
                            if (!monsterRandomizationGod.ContainsKey(monsterId))
                            {
                                monsterRandomizationGod.Add(monsterId, new List<int>());
                            }
                            int monstRandom = 1;
                            int monstRow = 0;
                            while (monstRandom < row.ItemArray.Length && row.ItemArray[monstRandom].ToString() != string.Empty && int.TryParse(row.ItemArray[monstRandom].ToString(), out monstRow))
                            {
                                monsterRandomizationGod[monsterId].Add(monstRow);
                                monstRandom += 1;
                            }
                        }
                        else if (name.StartsWith("m") && int.TryParse(name.Split(new char[] { '_' })[0].Substring(1), out monsterId))
                        {
                            // Plain m rows: m4 with value 2 and next cell 5 sets shift 2 for
                            // monster 4 if unset, and its normal list becomes 2, 5.
                            if (!monsterShift.ContainsKey(monsterId))
                            {
                                monsterShift.Add(monsterId, intValue);
                            }
                            if (!monsterRandomizationNormal.ContainsKey(monsterId))
                            {
                                monsterRandomizationNormal.Add(monsterId, new List<int>());
                            }
                            int monstRandom = 1;
                            int monstRow = 0;
                            while (monstRandom < row.ItemArray.Length && row.ItemArray[monstRandom].ToString() != string.Empty && int.TryParse(row.ItemArray[monstRandom].ToString(), out monstRow)) {
                                monsterRandomizationNormal[monsterId].Add(monstRow);
                                monstRandom += 1;
                            }
                        }
                        else if (name == "time_modulation")
                        {
							// An integer time_modulation is a day of the month; a text value is
							// handled in the string branch below.
							hasCompleteDayOfMonthModulation = true;
							dayOfMonthModulation = intValue;
						}
                        else if (name == "energy_cost_normal") {
                            energyNormalCost = intValue;
						}
                        else if (name == "energy_cost_heroic") {
                            energyHeroicCost = intValue;
						}
                        else if (name == "energy_cost_champion") {
                            energyChampCost = intValue;
                        }
                        else if (name == "energy_cost_emperor") {
                            energyEmpCost = intValue;
                        }
                        else if (name == "energy_cost_god") {
                            energyGodCost = intValue;
                        }
                        else if (name == "energy_move_cost") {
                            moveEnergyCost = intValue;
						}
                        else if (name == "castle") {
                            buildingId = intValue;
                        }
                        else if (name == "level_recommend_rank") {
                            recommendRank = intValue;
                        }
                        else if (name == "autocomplete_cost")
                        {
                            recipe_price = int.Parse(value);
                        }
                        else if (name.StartsWith("n") && int.TryParse(name.Substring(1), out monsterId))
                        {
                            // n followed by a monster id with an integer value records that
                            // monster's level indent; a repeated id makes Add throw.
                            monstersLevelIndents.Add(monsterId, intValue);
                        }
                    }
                }
                else
                { // значение value строковое
                    // First character of the name, used by the e, f, n and chest tests near the
                    // end of the chain.
                    string difficulty_mark = name.Substring(0, 1);
                    // This test is a separate if, so an unlock_days row also runs through the
                    // else-if chain below, where no branch matches it.
                    if (name == "unlock_days") {
                        dailyUnlock = true;
                        levelUnlockDays = MyUtil.ParseDaysOfWeekToArray(value);
                    }
                    if (name == "visible_days") {
                        levelVisibleDays = MyUtil.ParseDaysOfWeekToArray(value);
                    }
                    else if (name == "enchantment")
                    {

                        // Enchantment rows need cells 1 to 5; cover_rewards rows below need cells
                        // 1 to 4.
                        levelEnchantments.Add(new LevelEnchantment(row.ItemArray[1].ToString(),
                          row.ItemArray[2].ToString(), row.ItemArray[3].ToString(), row.ItemArray[4].ToString(), row.ItemArray[5].ToString()));
                    }
                    
                    else if (name == "cover_rewards")
                    {
                        levelRewards.Add(new ChestWithRewardIn(row.ItemArray[1].ToString(),
                          row.ItemArray[2].ToString(), row.ItemArray[3].ToString(), row.ItemArray[4].ToString()));
                    }
                    else if (name == "income_effect")
                    {
                        // Replaces the standard incoming effect: the value names the type, cell 2
                        // holds the time, and cells from 3 onward are gathered as the effect
                        // values.
                        incomingEffect = new IncomingEffectData();
                        incomingEffect.type = IncomingEffectData.GetEffectTypeByString(value);
                        incomingEffect.time = MyUtil.ParseStringToFloat(row.ItemArray[2].ToString());
                        incomingEffect.values = new List<string>();
                        int valuesIndex = 3;
                        string valueStr = row.ItemArray[valuesIndex].ToString();
                        while (valuesIndex < row.ItemArray.Length && !string.IsNullOrEmpty(valueStr) && valueStr != string.Empty)
                        {
                            valueStr = row.ItemArray[valuesIndex].ToString();
                            incomingEffect.values.Add(valueStr);
                            valuesIndex++;
                        }
                    }
                    else if (name == "red_flag") {
                        red_flag = value;
					}
                    else if (name == "yellow_flag") {
                        yellow_flag = value;
                    }
                    else if (name == "green_flag") {
                        green_flag = value;
                    }
                    else if (name == "disabled_flag") {
                        disabled_flag = value;
                    }
                    else if (name == "rune_stamp") {
                        runeStamp = value;
                    }
                    else if (name == "allowed_runes") {
                        allowedRunes.AddRange(MyUtil.IntListFromString(value));
                    }
                    else if (name == "time_modulation")
                    {
                        // HH:MM sets a time of day: 18:30 gives hours 18, then the substring :30
                        // minus the colon gives 30, so TimeSpan(18, 30, 0). Any other text is
                        // parsed as days of the week.
                        if (value.Contains(":"))
                        {
                            hasCompleteTimeModulation = true;
                            int hours = Convert.ToInt32(value.Substring(0, value.IndexOf(":")));
                            int minutes = Convert.ToInt32(value.Substring(value.IndexOf(":")).Replace(":", string.Empty));
                            completeTimeModulation = new TimeSpan(hours, minutes, 0);
                        }
                        else {
                            hasCompleteDayModulation = true;
                            daysOfWeekModulation = MyUtil.ParseDaysOfWeekToArray(value);
                        }
                    }
                    else if (name == "exp_for_kill") {
                        // exp_for_kill is one of the float settings, so integer-looking values
                        // also arrive here.
                        exp_for_kill = MyUtil.ValueToFloat(value);
                    }
					else if (name == "effect") {
						FieldEffectData eff = new FieldEffectData();
						eff.EffectName = value;
						// An empty start or end cell becomes -1.
						int st_row = row.ItemArray[2].ToString() != string.Empty ? Convert.ToInt32 (row.ItemArray[2].ToString ()) : -1;
						int en_row = row.ItemArray[3].ToString() != string.Empty ? Convert.ToInt32(row.ItemArray[3].ToString()) : -1;
						eff.StartRow = st_row;
						eff.EndRow = en_row;
						effects.Add (eff);
					}
                    else if (name == "catch_chance") {
                        catch_chance = MyUtil.ParseStringToFloat(value);
                    }
                    else if (name == "replay_catch_chance") {
                        replay_catch_chance = MyUtil.ParseStringToFloat(value);
                    }
                    else if (name.Contains("catch_chance_monster_coef_"))
                    {
                        // e.g. catch_chance_monster_coef_12 with value 0.5 maps monster 12 to 0.5;
                        // a repeated id makes Add throw.
                        catchChanceCoeff.Add(int.Parse(name.Replace("catch_chance_monster_coef_", string.Empty)), MyUtil.ParseStringToFloat(value));
                    }
					else if (name == "pvp_before")
					{
                        // Any value except false, in any letter case, allows PvP; the next three
                        // flags instead require exactly true.
                        pvpBeforeAllowed = value.ToLower() != "false";
                    }

					else if (name == "pvp_after")
					{
						pvpAfterAllowed = value.ToLower() != "false";
					}
					else if (name == "show_first")
					{
						is_first_only = value == "true";
					}
					else if (name == "strenght_modif")
					{
						is_variable_strenght = value == "true";
					}
					else if (name == "is_pve") 
					{
						isPVE = value == "true";
					}
                    else if (name == "evo_location") {
                        // Any non-empty value marks an evo location.
                        isEvo = true;
                    }
                    else if (name == "decor_name")
                    {
                        decorName = value;
                    }
                    else if (name == "color_tint")
                    {
                        // The base tint, also the fallback for every tint left unset; cell 2 may
                        // hold an integer start position.
                        colorTintS = value;
                        int intCol = -1;
						try {
							if (row.ItemArray[2].ToString() != string.Empty && Int32.TryParse(row.ItemArray[2].ToString(), out intCol))
							{
								colorTintStartMove = intCol;
							}
						}catch {
							Debug.LogError ("Error");
						}
                    }
                    else if (name == "color_tint_end")
                    {
                        colorTintEndS = value;
                        int intCol = -1;
                        if (row.ItemArray[2].ToString() != string.Empty && Int32.TryParse(row.ItemArray[2].ToString(), out intCol))
                        {
                            colorTintEndMove = intCol;
                        }
                    }
                    else if (name == "color_tint_tile")
                    {
                        colorTintTileS = value;
                    }
                    else if (name == "color_tint_decor")
                    {
                        colorTintDecorS = value;
                    }
                    else if (name == "color_tint_back")
                    {
                        colorTintBackS = value;
                    }
                    else if (name == "color_tint_door")
                    {
                        colorTintDoorS = value;
                    }
                    else if (name == "color_tint_monster")
                    {
                        colorTintMonsterS = value;
                    }
                    else if (name == "color_tint_chest")
                    {
                        colorTintChestS = value;
                    }
                    else if (difficulty_mark == "e" && Int32.TryParse(name.Substring(1), out intValue))
                    {
                        // e followed by digits, e.g. e7, is stored under its full name with the
                        // text value.
                        tileEffects.Add(name, value);
                    }
                    else if (name.Length >= 10 &&
                      name.Substring(0, 10) == "door_decor")
                    {
                        // door_decor sets the default door decor; door_decor3 sets the decor of
                        // door 3, taking the id from the characters after the first ten.
                        if (name == "door_decor")
                        {
                            doorDecorName = value;
                        }
                        else {
                            currentDoorDecors.Add(Convert.ToInt32(name.Substring(10)), value);
                        }
                    }
                    else if (name == "capture_chance")
                    {
                        capture_chance = MyUtil.ParseStringToFloat(value);
                    }
                    else if (name == "elite_catch_chance") {
                        elite_catch_chance = MyUtil.ParseStringToFloat(value);
                    }
                    else if (name == "contract")
                    {
                        // Contract rows: the value gives the rules type, cell 2 the target value,
                        // cell 3 the reward name and cell 4 the quantity. A reward name that
                        // resolves to an item after removing item_ becomes an ITEM reward.
                        ContractHandler.ContractVO con = new ContractHandler.ContractVO();
                        con.isNumberIndicated = true;
                        con.type = TrialeData.getRulesTypeByStr(value);

                        string valueS = row.ItemArray[2].ToString();
                        string rewardS = row.ItemArray[3].ToString();
                        string rewardCStr = row.ItemArray[4].ToString();
                        con.val = valueS;
                        con.reward = LevelReward.GetRewardTypeByString(rewardS);
                        if (ItemsDataHelper.GetItemDataByName(rewardS.Replace("item_", string.Empty)) != null)
                        {
                            con.reward = LevelReward.RewardType.ITEM;
                        }
                        con.rewardName = rewardS;
                        con.rewardQty = Convert.ToInt32(rewardCStr);

                        // For the two finish-with types, cell 5 holds a counter; if it is empty or
                        // not an integer, isNumberIndicated is cleared.
                        if (con.type == ContractHandler.ContractTypes.FINISH_ONLY_WITH ||
                          con.type == ContractHandler.ContractTypes.FINISH_WITH_COUNTED)
                        {
                            int cValInt = 1;
                            if (row.ItemArray[5].ToString() != string.Empty && Int32.TryParse(row.ItemArray[5].ToString(), out cValInt))
                            {
                                con.counter = cValInt;
                            }
                            else
                            {
                                con.isNumberIndicated = false;
                            }
                        }

                        contracts.Add(con.saveData);
                    }
                    else if (name == "difficulty_coeff")
                    {
                        difficulty = MyUtil.ParseStringToFloat(value);
                    }
                    else if (difficulty_mark == "f")
                    {
                        // f rows list door rows separated by commas: f2, f5 with value X maps rows
                        // 2 and 5 to X; the first description given for a row is kept.
                        string[] rowsForLine = name.Split(new char[] { ',' });
                        foreach (string curRowStr in rowsForLine)
                        {
                            string valRowStr = curRowStr.Replace("f", string.Empty).Replace(" ", string.Empty);
                            int rowInd = Convert.ToInt32(valRowStr);
                            if (!doorDescr.ContainsKey(rowInd))
                            {
                                doorDescr.Add(rowInd, value);
                            }
                        }
                    }
					else
					{
                        // Named rows beginning with c, r, p or i are matched earlier in the chain
                        // and must stay above this fallback. Here c, r, p or i followed by digits
                        // is a chest row pushed to the buffer of its difficulty suffix, e.g.
                        // c3_heroic gives HEROIC and r2 gives NORMAL; if the digits don't parse,
                        // the row is dropped.
                        if (
                          (difficulty_mark == "c" || difficulty_mark == "r"
                          || difficulty_mark == "p" || difficulty_mark == "i")
                          && name.EndsWith("champion")) {
                            int tempVal;
                            if (Int32.TryParse(name.Substring(1).Split(new char[] { '_' })[0], out tempVal)) {
                                SerializeChestsDataHelper.PushBuffer(row, level_key, LevelData.HardType.CHAMPION);
                            }
                            continue;
                        }
                        if ((difficulty_mark == "c" || difficulty_mark == "r"
                        || difficulty_mark == "p" || difficulty_mark == "i")
                        && name.EndsWith("emperor")) {
                            int tempVal;
                            if (Int32.TryParse(name.Substring(1).Split(new char[] { '_' })[0], out tempVal))
                            {
                                SerializeChestsDataHelper.PushBuffer(row, level_key, LevelData.HardType.EMPEROR);
                            }
                            continue;
                        }
                        if ((difficulty_mark == "c" || difficulty_mark == "r"
                          || difficulty_mark == "p" || difficulty_mark == "i")
                          && name.EndsWith("god"))
                        {
                            int tempVal;
                            if (Int32.TryParse(name.Substring(1).Split(new char[] { '_' })[0], out tempVal))
                            {
                                SerializeChestsDataHelper.PushBuffer(row, level_key, LevelData.HardType.GOD);
                            }
                            continue;
                        }
                        if ((difficulty_mark == "c" || difficulty_mark == "r"
                          || difficulty_mark == "p" || difficulty_mark == "i")
                          && name.EndsWith("heroic"))
                        {
                            int tempVal;
                            if (Int32.TryParse(name.Substring(1).Split(new char[] { '_' })[0], out tempVal)) {
                                SerializeChestsDataHelper.PushBuffer(row, level_key, LevelData.HardType.HEROIC);
                            }
                            continue;
                        }
                        if (difficulty_mark == "c" || difficulty_mark == "r"
                        || difficulty_mark == "p" || difficulty_mark == "i") {
                            int tempVal;
                            if (Int32.TryParse(name.Substring(1).Split(new char[] { '_' })[0], out tempVal)) {
                                SerializeChestsDataHelper.PushBuffer(row, level_key, LevelData.HardType.NORMAL);
                            }
                        }
                        else if (difficulty_mark == "n")
                        {
                            // Text-valued n rows drop the value's first character before parsing
                            // the rest as the indent.
                            monstersLevelIndents.Add(Convert.ToInt32(name.Substring(1)), Convert.ToInt32(value.Substring(1)));
                        }
                    }
                }
            }
        }

        int tiles_rows_count = LEVEL_WIDTH;
        // One RowData per r_ column, numbered from 1; its tiles come from the first LEVEL_WIDTH
        // table rows, so the table is read column by column.
        for (int row_id = 1; row_id <= size; row_id++)
        {
            RowData rowData = new RowData(row_id, new List<TileData>(), null);
            levelData.Add(rowData);
        }
        // The level table must have at least LEVEL_WIDTH rows, since these rows are indexed
        // directly.
        for (int row_index = 0; row_index < tiles_rows_count; row_index++)
        {
            MyDataRow tiles_row = level_table.Rows[row_index];
            // Reset for each table row, so a missing cell reuses the previous column's tile in the
            // same row, or an empty tile in the first column.
            string tile_str = string.Empty;
            for (int column_index = 0; column_index < size; column_index++)
            {
                object cell = tiles_row.GetValueByColumn("r_" + (column_index + 1));
                if (cell != null)
                {
                    tile_str = cell.ToString();
                }
                else
                {
                    Debug.LogError("row " + row_index + ", column " + column_index + " is empty");
                }
                levelData[column_index].tiles.Add(new TileData(tile_str));
                // A tile such as l12 in column r_4 registers tutorial trigger 12 for row 4; only
                // the first trigger per row is kept.
                bool is_trigger_tile = tile_str.StartsWith("l") && tile_str.Length > 1;
                if (is_trigger_tile)
                {
                    int trigger_id = -1;
                    bool is_parsed = int.TryParse(tile_str.Substring(1), out trigger_id);
                    if (is_parsed && !tutorialTriggers.ContainsKey(column_index + 1))
                    {
                        tutorialTriggers.Add(column_index + 1, trigger_id);
                    }
                }
            }
        }

      // Chests pushed during the scan are collected per difficulty and their buffers cleared, so a
      // later parse under the same key starts empty.
      List<ChestData> buff = SerializeChestsDataHelper.ConvertToList (SerializeChestsDataHelper.GetBuffer (level_key, LevelData.HardType.NORMAL));
      SerializeChestsDataHelper.ClearBuffer (level_key, LevelData.HardType.NORMAL);
      List<ChestData> buff_heroic = SerializeChestsDataHelper.ConvertToList (SerializeChestsDataHelper.GetBuffer (level_key, LevelData.HardType.HEROIC));
      SerializeChestsDataHelper.ClearBuffer (level_key, LevelData.HardType.HEROIC);
      List<ChestData> buff_champ = SerializeChestsDataHelper.ConvertToList (SerializeChestsDataHelper.GetBuffer (level_key, LevelData.HardType.CHAMPION));
      SerializeChestsDataHelper.ClearBuffer (level_key, LevelData.HardType.CHAMPION);
      List<ChestData> buff_Emp = SerializeChestsDataHelper.ConvertToList (SerializeChestsDataHelper.GetBuffer (level_key, LevelData.HardType.EMPEROR));
      SerializeChestsDataHelper.ClearBuffer (level_key, LevelData.HardType.EMPEROR);
      List<ChestData> buff_God = SerializeChestsDataHelper.ConvertToList (SerializeChestsDataHelper.GetBuffer (level_key, LevelData.HardType.GOD));
      SerializeChestsDataHelper.ClearBuffer (level_key, LevelData.HardType.GOD);

        #endregion

        #region запись данных в уровень

		// Only these values go through the constructor; the rest are assigned as fields below.
		LevelData level = new LevelData(map_level, levelData, size, successRewards, buff, buff_heroic, buff_champ, buff_Emp, buff_God,
			monsters_level, enemies_sight, contracts, monstersLevelIndents, coverMonsters, difficulty, catch_chance, capture_chance, replay_catch_chance, recipe_price);
      level.StringedRewards = successStringedRewards;
        level.unlockDays = levelUnlockDays;
        level.visibleDaysOfWeek = levelVisibleDays;
        level.dailyUnlock = dailyUnlock;
        level.enchantments = levelEnchantments;
        level.levelRewards = levelRewards;
        level.tileEffects = tileEffects;
        level.custom_appear_range = custom_appear_range;
        level.monsterShift = monsterShift;
        level.monsterRandomizationNormal = monsterRandomizationNormal;
        // A difficulty with no randomization rows shares the normal dictionary object, so a level
        // with only plain m rows uses monsterRandomizationNormal for all five difficulties.
        level.monsterRandomizationHeroic = monsterRandomizationHeroic.Count == 0 ? monsterRandomizationNormal : monsterRandomizationHeroic;
        level.monsterRandomizationChampion = monsterRandomizationChampion.Count == 0 ? monsterRandomizationNormal : monsterRandomizationChampion;
        level.monsterRandomizationEmp = monsterRandomizationEmp.Count == 0 ? monsterRandomizationNormal : monsterRandomizationEmp;
        level.monsterRandomizationGod = monsterRandomizationGod.Count == 0 ? monsterRandomizationNormal : monsterRandomizationGod;
        level.ForcedDoors = ForcedDoors;
        level.monster_exp_coef = exp_for_kill;
        level.elite_catch_chance = elite_catch_chance;
        level.decorName = decorName;
        // Without a door_decor row, doors use the level's decor name.
        level.doorDecor = doorDecorName == string.Empty ? decorName : doorDecorName;
        level.currentDoorDecor = currentDoorDecors;
        level.buildingId = buildingId;
        level.recommendRank = recommendRank;
        level.startTintPos = colorTintStartMove;
        level.endTintPos = colorTintEndMove;
        level.effects = effects;
        level.recipe_allowed = recipeAuto;
        level.guaranteed_ids = guaranteed_monsters;
                level.catch_chance_monster_coef = catchChanceCoeff;
        
        #region Color Tints
        // Each unset tint falls back to the base colorTintS string, which defaults to white.
        level.colorTint = MyUtil.ColorByString(colorTintS, 1);
        level.colorTintBack = MyUtil.ColorByString(colorTintBackS == string.Empty ? colorTintS : colorTintBackS, 1);
        level.colorTintDecor = MyUtil.ColorByString(colorTintDecorS == string.Empty ? colorTintS : colorTintDecorS, 1);
        level.colorTintDoor = MyUtil.ColorByString(colorTintDoorS == string.Empty ? colorTintS : colorTintDoorS, 1);
        level.colorTintMonster = MyUtil.ColorByString(colorTintMonsterS == string.Empty ? colorTintS : colorTintMonsterS, 1);
        level.colorTintTile = MyUtil.ColorByString(colorTintTileS == string.Empty ? colorTintS : colorTintTileS, 1);
      level.colorTintChest = MyUtil.ColorByString(colorTintChestS == string.Empty ? colorTintS : colorTintChestS, 1);
      #endregion
      level.incomeEffect = incomingEffect;
        // At most one modulation is applied, by priority: time of day, then days of the week, then
        // day of the month.
        if (hasCompleteTimeModulation)
        {
            level.hasCompleteTimeModulation = hasCompleteTimeModulation;
            level.completeTimeModulation = completeTimeModulation;
        }
		else if (hasCompleteDayModulation) 
		{
			level.hasCompleteDayModulation = hasCompleteDayModulation;
			level.daysOfWeekModulation = daysOfWeekModulation;
		}
		else if (hasCompleteDayOfMonthModulation) 
		{
			level.hasCompleteDayOfMonthModulation = hasCompleteDayOfMonthModulation;
			level.dayOfMonthModulation = dayOfMonthModulation;
		}
		level.energyChampCost = energyChampCost;
		level.energyHeroicCost = energyHeroicCost;
		level.energyNormalCost = energyNormalCost;
		level.energyEmpCost = energyEmpCost;
		level.energyGodCost = energyGodCost;
		level.energyMoveCost = moveEnergyCost;
        level.pvpAfterAllowed = pvpAfterAllowed;
        level.pvpBeforeAllowed = pvpBeforeAllowed;
        level.tutorialTriggers = tutorialTriggers;
        level.colorTintEnd = MyUtil.ColorByString(colorTintEndS == string.Empty ? colorTintS : colorTintEndS, 1);
        level.isPVE = isPVE;
        level.isEvoLocation = isEvo;
        level.isOnlyFirstLocation = is_first_only;
        level.useStrenghtModifXml = is_variable_strenght;
        level.doorDescr = doorDescr;
        level.SetLastRowIndicators();

        level.red_flag = red_flag;
        level.green_flag = green_flag;
        level.yellow_flag = yellow_flag;
        level.disabled_flag = disabled_flag;
        level.flagMonsterId = flagMonsterId;

        level.runeStamp = runeStamp;
        level.allowedRunes = allowedRunes;
        #endregion

		return level;
    }
    #endregion

    #region XLS Name Parse
    /// <summary>
    /// Parses an asset path such as
    /// Assets/Resources_Excluded/XLS/Map/Map_Sectors/Sector_2/Level_3_4.xlsx into sector type
    /// Sector and sector 2, then hands Level_3_4 to the overload. Only IOException is caught, in
    /// which case null is returned; a malformed name throws FormatException or
    /// IndexOutOfRangeException to the caller.
    /// </summary>
    public static MapLevelDataObscured GetMapLevelDataFromXlsName(string xls_path) {
        MapLevelDataObscured map_level_data = null;
        try {
            string stripped_from_path = xls_path.Replace("Assets/Resources_Excluded/XLS/Map/Map_Sectors/", string.Empty);
            string stripped_xls = stripped_from_path.StripFromXlsxExt();
            string sector_folder_name = stripped_xls.Split(new char[] { '/' })[0];
            string level_xls_name = stripped_xls.Split(new char[] { '/' })[1];
            string sector_type = sector_folder_name.Split(new char[] { '_' })[0];
            string str_sector_id = sector_folder_name.Split(new char[] { '_' })[1];
            int sector_id = Int32.Parse(str_sector_id);
            map_level_data = GetMapLevelDataFromXlsName(sector_id, sector_type, level_xls_name);
        }
        catch (IOException e) {
            Debug.LogError(e.Message + ". Cant parse " + xls_path);
        }
        return map_level_data;
    }
    /// <summary>
    /// Reads the type, location and level from a name like Level_3_4: the first underscore at index
    /// 5 gives type Level, the second at index 7 gives location 3, and the rest gives level 4. The
    /// type must not contain an underscore.
    /// </summary>
    public static MapLevelDataObscured GetMapLevelDataFromXlsName(int sector_id, string sector_type, string level_name) {
      int firstUnderScore = level_name.IndexOf('_') + 1;
      int secondUnderscore = level_name.IndexOf('_', firstUnderScore);
      string type = level_name.Substring(0, firstUnderScore - 1);
      int location_id = Int32.Parse(level_name.Substring(firstUnderScore, secondUnderscore - firstUnderScore));
      int level_id = Int32.Parse(level_name.Substring(secondUnderscore + 1));
      MapLevelDataObscured levelData = new MapLevelDataObscured(sector_id, location_id, level_id, type, sector_type);
      return levelData;
    }
    #endregion



    #region LocationData
    /// <summary>
    /// True for names with exactly four underscore parts, like Sector_2_Level_3; a level name such
    /// as Sector_2_Level_3_4 has five.
    /// </summary>
    public static bool IsLocationXmlName(string location_name) {
        string[] substrings = location_name.Split(new char[] { '_' });
        return (substrings.Length == 4);
    }
    /// <summary>
    /// Builds a location from a name like Sector_2_Level_3, taking its level list from
    /// LevelInfoDataHelper rather than from the Levels cache.
    /// </summary>
    public static LocationData GetLocationDataFromXmlName(string location_name, bool isCastleLocation)
    {
        string[] substrings = location_name.Split(new char[] { '_' });
        string sector_type = substrings[0];
        int sector_id = int.Parse(substrings[1]);
        string type = substrings[2];
        int location_id = int.Parse(substrings[3]);
        List<MapLevelDataObscured> levels = LevelInfoDataHelper.GetLevelsForLocation(sector_id, location_id, type, sector_type);
        LocationData location = new LocationData(sector_id, location_id, type, sector_type);
        location.isCastleLocation = isCastleLocation;
        // поиск уровней так долго, могло бы быть лучше но не вижу разницы
        for (int i = 0; i < levels.Count; i++)
        {
            location.AddLevel(levels[i].level_id, type);
        }
        return location;
    }
    #endregion

    /// <summary>
    /// Builds both indexes on first use, then returns the event or non-event list for the monster.
    /// The returned list is the one stored in the index, so changing it changes later results; an
    /// unknown monster gets a fresh empty list.
    /// </summary>
    public static List<MapLevelDataObscured> GetMonsterInstances(MonsterData mon, bool fromEventSector = false)
    {
        if (MonstersInstances == null || MonstersEventInstances == null)
        {
            InitMonstersInstanses();
        }
        // fromEventSector chooses the index; a monster listed only in the other index gets the
        // empty result.
        if (MonstersInstances.ContainsKey(mon.monster_id) && !fromEventSector)
        {
            return MonstersInstances[mon.monster_id];
        }
        else if (MonstersEventInstances.ContainsKey(mon.monster_id) && fromEventSector)
        {
            return MonstersEventInstances[mon.monster_id];
        }
        return new List<MapLevelDataObscured>();
    }
    /// <summary>
    /// Same lookup, returning the first level or null when the monster has no entry in the chosen
    /// index.
    /// </summary>
    public static MapLevelDataObscured FindFirstMonsterInstance(MonsterData mon, bool fromEventSector = false) {
        if (MonstersInstances == null || MonstersEventInstances == null) {
            InitMonstersInstanses();
        }
        if (MonstersInstances.ContainsKey(mon.monster_id) && !fromEventSector) {
            // Each stored list is created holding one level, so index 0 exists.
            return MonstersInstances[mon.monster_id][0];
        }
        else if (MonstersEventInstances.ContainsKey(mon.monster_id) && fromEventSector) {
            return MonstersEventInstances[mon.monster_id][0];
        }
        return null;
    }

    /// <summary>
    /// Rebuilds both indexes from LevelInfoDataHelper.LevelsInfo, replacing any earlier ones.
    /// FirstLevel, SecondLevel and levels flagged isOnlyFirstLocation are skipped. Each remaining
    /// level is added under every monster id from GetAllLevelMonstersExcludeFT, in the event index
    /// when its sector_type is EventSector and otherwise in the normal one.
    /// </summary>
    public static void InitMonstersInstancesFromLevelsInfo() {
        MonstersInstances = new Dictionary<int, List<MapLevelDataObscured>>();
        MonstersEventInstances = new Dictionary<int, List<MapLevelDataObscured>>();

        MapLevelData firstLevel = MapLevelDataObscured.FirstLevel;
        MapLevelData secondLevel = MapLevelDataObscured.SecondLevel;

        foreach (KeyValuePair<MapLevelData, LevelInfoData> levelInfo in LevelInfoDataHelper.LevelsInfo) {
            // не добавляется обучение
            if (levelInfo.Key != firstLevel && levelInfo.Key != secondLevel && !levelInfo.Value.isOnlyFirstLocation) {
                List<int> monsterTypves = levelInfo.Value.GetAllLevelMonstersExcludeFT();
                for (int i = 0; i < monsterTypves.Count; i++)
                {
                    if (levelInfo.Key.sector_type == "EventSector")
                    {
                        if (!MonstersEventInstances.ContainsKey(monsterTypves[i]))
                        {
                            MonstersEventInstances.Add(monsterTypves[i], new List<MapLevelDataObscured> { levelInfo.Key });
                        }
                        else
                        {
                            MonstersEventInstances[monsterTypves[i]].Add(levelInfo.Key);
                        }
                    }
                    else
                    {
                        if (!MonstersInstances.ContainsKey(monsterTypves[i]))
                        {
                            MonstersInstances.Add(monsterTypves[i], new List<MapLevelDataObscured> { levelInfo.Key });
                        }
                        else
                        {
                            MonstersInstances[monsterTypves[i]].Add(levelInfo.Key);
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Delegates to InitMonstersInstancesFromLevelsInfo, which GetMonsterInstances and
    /// FindFirstMonsterInstance call when either index is null.
    /// </summary>
    public static void InitMonstersInstanses()
    {
        InitMonstersInstancesFromLevelsInfo();
    }

    protected override MyDataTable Read_XLS(string path, string table_name)
    {
        return base.Read_XLS(path, table_name);
    }
}
