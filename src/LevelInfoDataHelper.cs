/*
 * Keeps per-level LevelInfoData in numbered XML configs (LevelsInfo_1, LevelsInfo_2, and so on)
 * and serves it as a dictionary keyed by MapLevelData. The constructor must run first, because it
 * stores the shared static instance that every static member works through, and it can load the
 * data at once. Writes are queued: SaveLevelInfo and RecieveLevelsDeleted fill two static lists.
 * SaveAllLevelsInfo flushes those lists only while CanSaveInfoData is true, merging the queue with
 * what is already on disk, removing deleted levels, sorting, and splitting the result into files
 * of LEVELS_IN_ONE_FILE entries. SetCanSaveState(false) drops both queues unsaved.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

/// <summary>
/// Use this class to save levelInfoData from XLS to XML
/// Use LevelsInfo instead of reading from this instance!
/// </summary>
public class LevelInfoDataHelper : XMLHandler
{
    /// <summary>
    /// Starts false, so SaveLevelInfo only queues entries until SetCanSaveState(true) or
    /// RecieveLevelsDeleted turns saving on and triggers a flush.
    /// </summary>
    private static bool CanSaveInfoData = false;

    /// <summary>
    /// Pending entries; duplicates are checked with Contains on the object itself, and each
    /// successful flush replaces both queues with fresh lists.
    /// </summary>
    private static List<LevelInfoData> LevelInfoDataWaitingForSave = new List<LevelInfoData>();
    /// <summary>
    /// Levels whose entries are removed from the merged data on the next flush, after entries
    /// already on disk have been merged in.
    /// </summary>
    private static List<MapLevelDataObscured> LevelsWaitingForDelete = new List<MapLevelDataObscured>();

	private const bool READ_ONLY_FROM_RESOURCES = false;

    public const string CONFIG_NAME_PREFIX = "LevelsInfo_";

    private const int LEVELS_IN_ONE_FILE = 100;
    
    private static LevelInfoDataHelper instance;

    /// <summary>
    /// Cache filled by the constructor or lazily by LevelsInfo; when two files hold the same
    /// mapLevel, the first entry read is kept.
    /// </summary>
    private static Dictionary<MapLevelData, LevelInfoData> _LevelsInfo;

    /// <summary>
    /// Gets the key-value list of the Levels info.
    /// </summary>
    /// <value>The levels info.</value>
    public static Dictionary<MapLevelData, LevelInfoData> LevelsInfo
    {
        get
        {
            // An empty dictionary counts as not loaded, so if the files hold no entries every
            // access reads them again; instance must already be set by the constructor.
            if (_LevelsInfo == null || _LevelsInfo.Count == 0)
            {
                _LevelsInfo = instance.ReadFromXML();
            }
            return _LevelsInfo;
        }
    }

    private void InitThisPath()
    {
        _initPaths("no_xls_path", @"XML/LevelsInfo_", false);
    }

    public LevelInfoDataHelper(bool read_xml)
    {
        InitThisPath();
        // Static members reach the instance methods through this field, so constructing another
        // helper replaces the one they use.
        instance = this;
        if (read_xml)
        {
            ReadObjectsListFromXml();            
        }
    }

    /// <summary>
    /// Queues level info for saving and saves all levels info to xml when saving is allowed
    /// </summary>
    /// <param name="level_info"></param>
    public static void SaveLevelInfo(LevelInfoData level_info)
    {
        // A repeated call with the same object queues it once; saving still waits for
        // CanSaveInfoData.
        if (!LevelInfoDataWaitingForSave.Contains(level_info))
        {
            LevelInfoDataWaitingForSave.Add(level_info);
        }

        if (CanSaveInfoData)
        {
            instance.SaveAllLevelsInfo();
        }
    }

    /// <summary>
    /// Converts sheet level names to levels, queues them for removal and turns saving on, which
    /// flushes both queues immediately; names for which GetMapLevelDataFromXlsName returns null are
    /// skipped.
    /// </summary>
    public static void RecieveLevelsDeleted(List<string> deleted_levels)
    {
        UnityEngine.Debug.LogError("RecieveLevelsDeleted " + deleted_levels.Count);

        foreach (string cur_level in deleted_levels)
        {
            UnityEngine.Debug.LogError("cur_level " + cur_level);
            MapLevelDataObscured map_level = NewLevelDataHelper.GetMapLevelDataFromXlsName(cur_level);
            if (map_level != null)
            {
                LevelsWaitingForDelete.Add(map_level);                
            }
        }

        SetCanSaveState(true);
    }

    void SaveAllLevelsInfo()
    {
		// The loops below leave the inherited paths on the last numbered file they touched, so the
		// prefix paths are set again before anything else.
		InitThisPath ();
        if (CanSaveInfoData)
        {
			if(LevelInfoDataWaitingForSave.Count == 0 && LevelsWaitingForDelete.Count == 0)
			{
				UnityEngine.Debug.LogWarning("No Level Info are to be sved. LevelInfoDataWaitingForSave.Count == 0");
				return;
			}
			// Keep previously saved levels that are not waiting for save
			LevelInfoData[] prevSavedInfoArray = ReadArrayFromXml(true);
			if(prevSavedInfoArray != null)
			{
				List<LevelInfoData> tmpList = new List<LevelInfoData>();
				for (int i = 0; i < prevSavedInfoArray.Length; i++) 
				{
					LevelInfoData prevSavedInfo = prevSavedInfoArray[i];
					bool contains = LevelInfoDataWaitingForSave.Find(cur_info=>cur_info.mapLevel == prevSavedInfo.mapLevel) != null;
					if(!contains)
					{
						tmpList.Add(prevSavedInfo);
					}
				}
				// From here the queue holds the whole data set, which is why every numbered file
				// can be rewritten from it alone.
				LevelInfoDataWaitingForSave.AddRange(tmpList);
			}

            if (LevelsWaitingForDelete.Count != 0)
            {
                UnityEngine.Debug.LogWarning("LevelInfoDataWaitingForSave Count before " + LevelInfoDataWaitingForSave.Count + ", levels to delete: " + LevelsWaitingForDelete.Count);
                // Deletion runs after the merge so that it also removes entries that came from
                // disk.
                LevelInfoDataWaitingForSave.RemoveAll(lev_info=>LevelsWaitingForDelete.Contains(lev_info.mapLevel));
                UnityEngine.Debug.LogWarning("LevelInfoDataWaitingForSave Count after " + LevelInfoDataWaitingForSave.Count);
            }

            UnityEngine.Debug.Log("LevelInfoDataWaitingForSave : " + LevelInfoDataWaitingForSave.Count );

            // The sort order decides which levels land in which numbered file.
            LevelInfoDataWaitingForSave.Sort(delegate(LevelInfoData x, LevelInfoData y)
            {
                return MapLevelDataObscured.SortLevelDataForLevelInfo(x.mapLevel, y.mapLevel);
            });

            
            // The serialized array text has each occurrence of ArrayOf plus the full type name of
            // LevelInfoData replaced by DocumentElement.
            string value = typeof(LevelInfoData).ToString();
            string value_sub = "ArrayOf" + value;
            string value_new = "DocumentElement";


            // Example: 250 entries give CeilToInt(2.5) = 3 files; if deletions empty the list,
            // files_count is 0 and the cleanup loop below removes every numbered file from
            // LevelsInfo_1 on.
            int files_count = Mathf.CeilToInt(LevelInfoDataWaitingForSave.Count / (float)LEVELS_IN_ONE_FILE);
            for (int i = 0; i < files_count; i++)
            {
                int start_index = i * LEVELS_IN_ONE_FILE;
                // end_index is the count passed to GetRange, not an end position: for the third
                // file of 250 entries start_index is 200 and the count is Min(100, 50) = 50.
                int end_index = Mathf.Min(LEVELS_IN_ONE_FILE, LevelInfoDataWaitingForSave.Count - start_index);

                List<LevelInfoData> levelInfosList = LevelInfoDataWaitingForSave.GetRange(start_index, end_index);

                string s = MyUtil.ObjectToString(levelInfosList.ToArray(), false);

                s = s.Replace(value_sub, value_new);

                // Files are numbered from 1, so the first chunk goes to LevelsInfo_1.
                string config_name = CONFIG_NAME_PREFIX + (i + 1).ToString();
                _initPaths("no_xls_path", @"XML/" + config_name, false);
                // Deleting first makes AppendAllText rewrite the file instead of appending to old
                // content. Numbered files beyond files_count are removed after this loop.
                File.Delete(_fullXmlPath);
                File.AppendAllText(_fullXmlPath, s);
            }

            // Deletes LevelsInfo_(files_count+1), then the next number, and stops at the first
            // number with no file, so files after a gap in the numbering are left in place.
            for (int extra = files_count + 1; ; extra++)
            {
                _initPaths("no_xls_path", @"XML/" + CONFIG_NAME_PREFIX + extra.ToString(), false);
                if (!File.Exists(_fullXmlPath))
                {
                    break;
                }
                File.Delete(_fullXmlPath);
            }

			// Both queues are emptied only after all writes; if a write throws, the entries stay
			// queued.
			LevelInfoDataWaitingForSave = new List<LevelInfoData>();       
			LevelsWaitingForDelete = new List<MapLevelDataObscured>();
		}
		else
		{
			UnityEngine.Debug.LogError("Cant save levels info! CanSaveInfoData == false!");
		}
    }

    /// <summary>
    /// Turning saving on flushes at once; turning it off discards everything still queued.
    /// </summary>
    public static void SetCanSaveState(bool can_save)
    {
        CanSaveInfoData = can_save;
        if(can_save)
        {
            instance.SaveAllLevelsInfo();
        }
		else
		{
			LevelInfoDataWaitingForSave = new List<LevelInfoData>();
			LevelsWaitingForDelete = new List<MapLevelDataObscured>();
		}
    }
    
	/// <summary>
	/// Saves to xml. Usually this method is inside helper for xls-> xml parsing, but this class wont save anything to xml!
	/// </summary>
	public override void SaveToXML()
	{
		UnityEngine.Debug.LogError("This script can not save from XLS to XML!");
	}

    /// <summary>
    /// Reads the objectsDictionary from xml.
    /// </summary>
    public override void ReadObjectsListFromXml()
    {
        // After the base load, the dictionary is rebuilt from every numbered file, replacing any
        // cached one.
        base.ReadObjectsListFromXml();
        _LevelsInfo = ReadFromXML();
    }

    Dictionary<MapLevelData, LevelInfoData> ReadFromXML()
    {
        Dictionary<MapLevelData, LevelInfoData> levelsInfo = new Dictionary<MapLevelData, LevelInfoData>();

        // Entries arrive in the order GetAllLevelsInfoConfigFiles lists the files, which decides
        // which duplicate is kept below.
        LevelInfoData[] levelsInfo_array = ReadArrayFromXml(false);

        foreach(LevelInfoData level_info in levelsInfo_array)
        {
			if(!levelsInfo.ContainsKey(level_info.mapLevel))
			{
				levelsInfo.Add(level_info.mapLevel, level_info);
			}
        }
        return levelsInfo;
    }

    LevelInfoData[] ReadArrayFromXml(bool force_from_xml_path)
    {
        // The file list comes from XmlHelpersInitializer, not from the files_count of the last
        // save.
        List<string> configNames = XmlHelpersInitializer.instance.GetAllLevelsInfoConfigFiles();

        List<LevelInfoData> levelInfosList = new List<LevelInfoData>();
        
        foreach (string config_name in configNames)
        {  
            // Re-points the inherited paths at each config in turn, so Config_Name and
            // _fullXmlPath name the current file inside the loop.
            _initPaths(@"no_xls_path", @"XML/" + config_name);

            LevelInfoData[] levelsArray = null;
            
            string xmlText = _readXmlText(false, force_from_xml_path);

            // A missing or empty config is only logged and adds nothing; with no data at all the
            // result is an empty array.
            if (String.IsNullOrEmpty(xmlText))
            {
				Debug.LogWarning("Config " + Config_Name + " does not exist in " + _fullXmlPath);
            }
            else
            {
                levelsArray = MyUtil.StringToObject<LevelInfoData[]>(xmlText);
                levelInfosList.AddRange(levelsArray);
            }
        }
        return levelInfosList.ToArray();
    }
        
    public static LevelInfoData GetLevelInfoData(MapLevelDataObscured map_level)
    {
        LevelInfoData level_info = null;
        // The obscured level is cast to MapLevelData to match the dictionary keys; on a miss the
        // error is logged and null is returned.
        MapLevelData level_data = (MapLevelData)map_level;
        bool contains = LevelsInfo.TryGetValue(level_data, out level_info);
        if(!contains)
        {
            UnityEngine.Debug.LogError("No Level Info is saved for " + level_data.ToString());   
        }
		return level_info;
    }

    /// <summary>
    /// Returns and sorts all levels for needed location
    /// </summary>
    /// <param name="sector_id"></param>
    /// <param name="location_id"></param>
    /// <param name="type"></param>
    /// <param name="sector_type"></param>
    /// <returns></returns>
    public static List<MapLevelDataObscured> GetLevelsForLocation(int sector_id, int location_id, string type, string sector_type)
    {
        // A level matches only when sector_id, location_id, type and sector_type are all equal,
        // the strings compared exactly and case-sensitively; no match gives an empty list.
        List<MapLevelData> allKeys = new List<MapLevelData>(LevelsInfo.Keys);
        List<MapLevelDataObscured> res = new List<MapLevelDataObscured>();

        foreach (var key in allKeys)
        {
            if (key.sector_id == sector_id && key.location_id == location_id && key.type == type && key.sector_type == sector_type)
            { 
                res.Add(key);
            }
        }

        // Results follow SortLevelData rather than dictionary order.
        res.Sort(MapLevelDataObscured.SortLevelData);

        return res;
    }

    /// <summary>
    /// Skips entries with isOnlyFirstLocation, with catch_coef of zero or less, and the first two
    /// levels, then returns the lowest qualifying level whose sector_type is Sector, or null if
    /// there is none.
    /// </summary>
    public static MapLevelDataObscured GetMostRecentMonsterCompletedLevel(MonsterData mon)
    {
        MapLevelData res_level = null;
        foreach (var kvp in LevelsInfo)
        {
            if (!kvp.Value.isOnlyFirstLocation && kvp.Value.catch_coef > 0F && kvp.Key != (MapLevelData)MapLevelDataObscured.FirstLevel && kvp.Key != (MapLevelData)MapLevelDataObscured.SecondLevel)
            {
                // An uncompleted level qualifies when the monster is in its guaranteed set; a
                // completed level, or an uncompleted one without that guarantee, falls through to
                // the most-recent-monsters check.
                if (!UserDataStorage.LevelCompleted(kvp.Key) && kvp.Value.GetGuaranteedDicOnLevel().Contains(mon.monster_id))
                {
                    // Replacing whenever res_level >= key keeps the smallest key under that
                    // operator, so with qualifying levels A < B the result is A whichever is
                    // visited first.
                    if (res_level == null || res_level >= kvp.Key)
                    {
                        // The Sector check comes after the comparison, so other sector types never
                        // change res_level.
                        if (kvp.Key.sector_type == "Sector")
                        {
                            res_level = kvp.Key;
                        }
                    }
                }
                else if (kvp.Value.GetMostRecentMonsters().Contains(mon.monster_id))
                {
                    if (res_level == null || res_level >= kvp.Key)
                    {
                        if (kvp.Key.sector_type == "Sector")
                        {
                            res_level = kvp.Key;
                        }
                    }
                }
            }
        }

        return res_level;
    }

    static void GetAllFieldsOfLevelInfoData()
    {
        // Logs the names of the public fields of LevelInfoData, each followed by a comma and
        // space, the last one included.
        Type myType = (typeof(LevelInfoData));
        FieldInfo[] myFieldInfo = myType.GetFields();
        string fields_names = string.Empty;
        for (int i = 0; i < myFieldInfo.Length; i++)
        {
            fields_names += myFieldInfo[i].Name + ", ";
        }
        UnityEngine.Debug.LogWarning("LevelInfoData fields: \n" + fields_names);
    }
}
