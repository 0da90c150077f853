/*
 * Converts the map-sector spreadsheets into per-level XML and builds SectorData from the stored
 * level configs. Each public save entry point initialises the XML handler instances and switches
 * LevelInfoDataHelper saving off while its levels are written. The full and changed-only entry
 * points then switch it back on. Sector id and type are parsed from the folder path. Each level is
 * written through NewLevelDataHelper.SaveLevelDataToXML. GetSectorDataFromXml goes the other way:
 * it picks the config names that carry the sector prefix and sorts their locations into three
 * lists by type.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class SectorsDataHelper : XMLHandler
{
	/// <summary>
	/// Built from Application.dataPath on first use and reused afterwards.
	/// </summary>
	private static string _Full_XLS_Path;

	private static string Full_XLS_Path
	{	get{
			if(string.IsNullOrEmpty(_Full_XLS_Path))
				_Full_XLS_Path = Application.dataPath + "/Resources_Excluded/XLS/Map/Map_Sectors/";

			return _Full_XLS_Path;
		}
	}



	public static void SaveAllSectors_From_XLS_To_XML()
	{
		XmlHelpersInitializer.InitHandlersInstances ();

		LevelInfoDataHelper.SetCanSaveState(false);

		// Each subfolder of the map sectors folder is treated as one sector, named like
		// "Sector_3".
		string[] Sector_Folder_Levels = Directory.GetDirectories(Full_XLS_Path);

		for(int k = 0; k < Sector_Folder_Levels.Length; k++)
		{
			Debug.LogWarning("SaveSectorToXml sector_folder " + Sector_Folder_Levels[k]);
			SaveSectorToXml(Sector_Folder_Levels[k]);
		}

		LevelInfoDataHelper.SetCanSaveState(true);
	}

	public static void SaveSectorFrom_XLS_To_XML(int sector_id, string sector_type)
	{
		XmlHelpersInitializer.InitHandlersInstances ();
		
		LevelInfoDataHelper.SetCanSaveState(false);
		
		string sector_path = NewLevelDataHelper.Sector_Folder_XLS_Path(sector_id, sector_type);
		// Strips a trailing slash so that the text after the last '_' is just the number. For
		// example, "Sector_3/" becomes "Sector_3", and GetSectorId then reads 3.
		if(sector_path.EndsWith("/"))
			sector_path = sector_path.Remove(sector_path.Length - 1, 1);
		SaveSectorToXml(sector_path);
		
		LevelInfoDataHelper.SetCanSaveState(true);
	}
	

	private static void SaveSectorToXml(string sector_folder)
	{
		int sector_id = GetSectorId(sector_folder);
		string sector_type = GetSectorType(sector_folder);

		DirectoryInfo info = new DirectoryInfo (sector_folder);
		// Only spreadsheet files in the folder are considered, as judged by IsXlsxFile.
		List<FileInfo> Sector_Folder_Levels_Repack = new List<FileInfo> (info.GetFiles ()).FindAll (f => XmlHelpersInitializer.IsXlsxFile (f.Name));

		Dictionary<string, MapLevelDataObscured> dict = new Dictionary<string, MapLevelDataObscured>();
		for(int k = 0; k < Sector_Folder_Levels_Repack.Count; k++)
		{
			string level_name = XmlHelpersInitializer.StripFromXlsxExt(Sector_Folder_Levels_Repack[k].Name);

			MapLevelDataObscured mapLevel = NewLevelDataHelper.GetMapLevelDataFromXlsName(sector_id, sector_type, level_name);

			//check if sector already has this location
			string key = (string)mapLevel.type + "_" + mapLevel.location_id;
			if(!dict.ContainsKey(key)){
				dict.Add(key, mapLevel);
			}
		}

		foreach(var kv in dict){
			Debug.Log("Save To Xml: " + kv.Value.ToString());
			SaveLevelToXml(kv.Value);
		}
	}


	public static void SaveChangedSectors_From_XLS_To_XML(List<string> changed_levels)
	{
		XmlHelpersInitializer.InitHandlersInstances ();

		string[] Sector_Folder_Levels = Directory.GetDirectories(Full_XLS_Path);
		if(changed_levels.Count > 0)
		{
			LevelInfoDataHelper.SetCanSaveState(false);
			for(int k = 0; k < Sector_Folder_Levels.Length; k++)
			{
				SaveChangedSectorToXml(Sector_Folder_Levels[k], changed_levels);
			}
			LevelInfoDataHelper.SetCanSaveState(true);
		}
	}


	private static void SaveChangedSectorToXml(string sector_folder, List<string> changed_levels)
	{
		// The id and type are parsed from the path with "XLS" replaced by "XML". This leaves the
		// trailing "_<number>" and the sector-type prefix intact.
		string sector_path = sector_folder.Replace("XLS", "XML");
		int sector_id = GetSectorId(sector_path);
		string sector_type = GetSectorType(sector_path);
		
		string[] Sector_Folder_Levels_Repack = Directory.GetFiles(sector_folder, "*.xlsx");
		for(int file_num = 0; file_num < Sector_Folder_Levels_Repack.Length; file_num++)
		{
			string xls_path = Sector_Folder_Levels_Repack[file_num];
			// Normalises separators so that changed_levels entries written with forward slashes
			// can match the paths returned by GetFiles.
			xls_path = xls_path.Replace("\\", "/");
			for(int change_index = 0; change_index < changed_levels.Count; change_index++)
			{
				// This is a plain substring test. A file that matches several entries is saved
				// once per matching entry.
				if(xls_path.Contains(changed_levels[change_index]))
				{
					SaveLevelToXml(sector_id, Sector_Folder_Levels_Repack[file_num], sector_type);
				}
			}
		}
	}
	
	
	private static void SaveLevelToXml(int sector_id, string level_path, string sector_type)
	{
		string file_name = Path.GetFileName(level_path);
		// The level name is everything before the first dot in the file name.
		string level_name = file_name.Remove(file_name.IndexOf('.'));
		
		MapLevelDataObscured mapLevel = NewLevelDataHelper.GetMapLevelDataFromXlsName(sector_id, sector_type, level_name);
		SaveLevelToXml(mapLevel);
	}
	
	private static void SaveLevelToXml(MapLevelDataObscured _level)
	{
		NewLevelDataHelper.SaveLevelDataToXML((int)_level.sector_id, (int)_level.location_id, (int)_level.level_id, (string)_level.type, (string)_level.sector_type);
	}


	public static SectorData GetSectorDataFromXml(int sector_id, string sector_type = "Sector", bool isCastleSector = false)
	{
		SectorData sector = new SectorData();
		sector.sector_id = sector_id;
		sector.sector_type = sector_type;
		sector.Locations = new List<LocationData>();
		sector.SpecialLocations = new List<LocationData>();
		sector.PVELocations = new List<LocationData> ();

		// The trailing underscore keeps "Sector_3_" from also matching configs of "Sector_30".
		string sector_name = sector_type + "_" + sector_id + "_";
		List<string> level_names = GetSectorLocations(sector_name);
		
		for(int loc_id = 0; loc_id < level_names.Count; loc_id++)
		{
			string loc_name = level_names[loc_id];
			string file_name = loc_name;
			file_name = file_name.Replace(XmlHelpersInitializer.ConfigExt, string.Empty);
			
			LocationData location = NewLevelDataHelper.GetLocationDataFromXmlName(file_name, isCastleSector);
			// Locations whose type is not Level, Special or PVE are left out of the sector.
			switch(location.type)
			{
			case("Level"):
				sector.Locations.Add(location);
				break;
			case("Special"):
				sector.SpecialLocations.Add(location);
				break;
			case("PVE"):
				sector.PVELocations.Add(location);
				break;
			default:
				break;
			}
		}
		
		return sector;
	}
	
	private static int GetSectorId(string sector_string)
	{
		// Reads the number after the last underscore, so ".../EventSector_4" gives 4. A
		// non-numeric suffix makes Convert.ToInt32 throw.
		int underscore_index = sector_string.LastIndexOf('_');
		string sector_str = sector_string.Substring(underscore_index + 1);
		int sector_id = System.Convert.ToInt32(sector_str);
		return sector_id;
	}
	
	private static string GetSectorType(string sector_string)
	{
		// Checked in this order. A path that contains none of the prefixes counts as a plain
		// "Sector".
		if(sector_string.Contains("EventSector_"))
			return "EventSector";
		if(sector_string.Contains("CastleSector_"))
			return "CastleSector";
		if (sector_string.Contains ("GuildSector_"))
			return "GuildSector";
		return "Sector";
	}

	
	private static List<string> GetSectorLocations(string sector_name)
	{
		List<string> names = XmlHelpersInitializer.LevelConfigsInStorage
			.FindAll (f_name => 
			          	f_name.StartsWith (sector_name) && NewLevelDataHelper.IsLocationXmlName (f_name)
			);
		
		return names;
	}
	
}
