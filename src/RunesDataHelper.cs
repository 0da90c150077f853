/*
 * Loads rune definitions from an XML table into a list that is filled on first use, and answers
 * lookups against it by returning Clone() results instead of the list entries. The constructor
 * sets the spreadsheet and XML paths and stores itself in the static instance that every static
 * member reads through. TryGetRune returns null until the unlock level is completed. After that it
 * filters the runes that are valid for the current level and picks one by summing their chances
 * against a single random number.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class RunesDataHelper : XMLHandler
{
	/// <summary>
	/// The most recently constructed helper. The static members read through it, so a helper must
	/// be constructed before any of them is used.
	/// </summary>
	private static RunesDataHelper instance;

	private List<RuneData> _AllRunesList;
	public static List<RuneData> AllRunesList
	{
		get{
			// When the helper was built with read_xml false, the first access reads the XML here.
			if (instance._AllRunesList == null)
				instance.ReadObjectsListFromXml();
			return instance._AllRunesList;
		}
	}

	public RunesDataHelper (bool read_xml)
	{
		_initPaths("XLS/Items/Runes.xlsx", "XML/Runes");

		instance = this;

		if(read_xml)
			ReadObjectsListFromXml();
	}

	public override void SaveToXML()
	{
		// Reads the sheet "List_1" of the spreadsheet path and writes it as XML to the path set by
		// _initPaths.
		MyDataTable dt = Read_XLS(_xlsPath, "List_1");
		
		WriteDataTableToXml(dt, _fullXmlPath);
	}

	public override void ReadObjectsListFromXml ()
	{
		base.ReadObjectsListFromXml ();
		_AllRunesList = ReadFromXML ();
	}

	private List<RuneData> ReadFromXML()
	{
		List<XMLHandler.ColumnItem> columns = new List<XMLHandler.ColumnItem>();
		
		columns.Add(new XMLHandler.ColumnItem("id", typeof(string)));
		columns.Add(new XMLHandler.ColumnItem("parameter", typeof(string)));
		columns.Add(new XMLHandler.ColumnItem("value", typeof(string)));
		columns.Add(new XMLHandler.ColumnItem("image", typeof(string)));

		columns.Add(new XMLHandler.ColumnItem("chance", typeof(string)));
		columns.Add(new XMLHandler.ColumnItem("start_storyline_level", typeof(string)));
		columns.Add(new XMLHandler.ColumnItem("end_storyline_level", typeof(string)));

		columns.Add(new XMLHandler.ColumnItem("stamp", typeof(string)));

		MyDataTable dt = _readXml (columns);
		
		List<RuneData> items = new List<RuneData>();
		// Rows whose first cell (id) is empty are skipped, so blank spreadsheet rows yield no
		// RuneData.
		for(int i = 0; i < dt.Rows.Count; ++i)
		{
			MyDataRow row = dt.Rows[i];
			
			if (!string.IsNullOrEmpty(row.ItemArray[0].ToString()))
			{
				RuneData _newData = new RuneData(row);
				items.Add(_newData);
			}
		}

		return items;
	}
	
	public static RuneData GetRuneDataByID (int id){
		RuneData item = AllRunesList.Find(obj => obj.id == id);
		if(item != null)
			item = item.Clone();
		return item;
	}


	public static List<RuneData> GetRunesDataByParam (ItemData.ParameterType param){
		// Only runes for the given parameter with a positive val are returned, each one cloned.
		List<RuneData> found = AllRunesList.FindAll(obj => obj.parameter == param && obj.val > 0f);

		List<RuneData> items = new List<RuneData>();
		foreach (RuneData item in found){
			if(item != null) items.Add(item.Clone());
		}
		return items;
	}



	public static RuneData TryGetRune()
	{
		if(!UserDataStorage.LevelCompleted(MapLevelDataObscured.RuneUnlockLevel))
			return null;
		
		float rand = UnityEngine.Random.Range(0f, 1f);
		float randCounter = 0f;
		List<RuneData> runes  = AllRunesList.FindAll(rune => 
		                                             {
														// A null start or end bound leaves that side of the
														// range open.
														bool start_storyline_level_contain = rune.startStorylineLevel == null;
														bool end_storyline_level_contain = rune.endStorylineLevel == null;

														MapLevelDataObscured ld = UserDataStorage.currentLevel.mapLevel;
														// Compares positions in order: sector type must
														// match, then sector_id, location_id and level_id.
														// The level is inclusive. For a start of 2/3/5, the
														// levels 2/3/5 and 2/4/1 pass, and 2/3/4 fails.
														bool in_location_range = start_storyline_level_contain || (ld.sector_type == rune.startStorylineLevel.sector_type && (ld.sector_id > rune.startStorylineLevel.sector_id || (ld.sector_id == rune.startStorylineLevel.sector_id 
                                                		    && ld.location_id > rune.startStorylineLevel.location_id) || (ld.sector_id == rune.startStorylineLevel.sector_id && ld.location_id == rune.startStorylineLevel.location_id && ld.level_id >= rune.startStorylineLevel.level_id)));

														bool out_location_range = end_storyline_level_contain || (ld.sector_type == rune.endStorylineLevel.sector_type && (ld.sector_id < rune.endStorylineLevel.sector_id || (ld.sector_id == rune.endStorylineLevel.sector_id 
														    && ld.location_id < rune.endStorylineLevel.location_id) || (ld.sector_id == rune.endStorylineLevel.sector_id && ld.location_id == rune.endStorylineLevel.location_id && ld.level_id <= rune.endStorylineLevel.level_id)));

														// A stamp match applies only when the current level
														// has a non-empty stamp. For an EventSector level
														// with no stamp, runes stamped "default" qualify
														// instead.
														bool by_level = (UserDataStorage.currentLevel.runeStamp != string.Empty && rune.stamp == UserDataStorage.currentLevel.runeStamp) || 
															(UserDataStorage.currentLevel.mapLevel.sector_type == (CodeStage.AntiCheat.ObscuredTypes.ObscuredString)"EventSector" && UserDataStorage.currentLevel.runeStamp == string.Empty && rune.stamp == "default");

														bool allowed = UserDataStorage.currentLevel.allowedRunes.Contains(rune.id);

														// A rune qualifies if it lies inside both bounds,
														// matches by stamp, or is listed in allowedRunes.
														return (in_location_range && out_location_range) || by_level || allowed; 
															} );

		// Find stops at the first rune whose running total exceeds rand. With chances 0.2 and 0.3
		// and rand 0.35, the totals are 0.2 and then 0.5, so the second rune is chosen. If all
		// chances sum to no more than rand, the result is null.
		RuneData selectedRune = runes.Find(obj => 
		              { 
						randCounter = randCounter + obj.chance;
						return randCounter > rand; 
						} );

		if(selectedRune != null)
			selectedRune = selectedRune.Clone();

		return selectedRune;
	}
}
