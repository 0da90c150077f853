/*
 * Stores a row count for each location name in the two-column Locations_Rows table and serves the
 * counts from a static cache. The constructor sets the shared instance and can load the cache;
 * otherwise LocationRows loads it on first access. SaveLocationRows edits the table read from the
 * device path, writes it back and updates the cache, so GetLocationRows sees the new count at
 * once.
 */
using UnityEngine;
using System.Collections.Generic;

public class LocationRowsHelper : XMLHandler
{
	private const string LOCATION_NAME_COLUMN = "location_name";
	private const string LOCATION_ROWS_COLUMN = "location_rows";
	static LocationRowsHelper instance;

	static Dictionary<string, int> _LocationRows;

	static Dictionary<string, int> LocationRows
	{
		get
		{
			// Only null triggers a read, so an empty dictionary stays cached.
			if(_LocationRows == null)
			{
				_LocationRows = instance.ReadFromXML();
			}
			return _LocationRows;
		}
	}

	public LocationRowsHelper(bool read_xml)
	{
		_initPaths(@"XLS/Map/Locations_Rows.xlsx", @"XML/Locations_Rows", false);
		instance = this;
		if(read_xml)
		{
			ReadObjectsListFromXml();
		}
	}

	public static void SaveLocationRows(string locationStr, int locationRows)
	{
		Debug.Log("SaveLocationRows locationStr: " + locationStr + ", locationRows: " + locationRows);
		// Reads with the device-path flag set; if no table comes back, a new one with the two
		// columns is started.
		MyDataTable dataTable = instance.ReadDataTable(true);
		if(dataTable == null)
		{
			dataTable = new MyDataTable(new List<string>(){LOCATION_NAME_COLUMN, LOCATION_ROWS_COLUMN});
		}
		
		bool found = false;
		foreach(MyDataRow row in dataTable.Rows)
		{
			// found is reassigned for each row, so the break on a match is what keeps it true;
			// with no match it ends false and a new row is appended.
			found = (row.GetValueByColumn(LOCATION_NAME_COLUMN).ToString() == locationStr);
			if(found)
			{
				row.SetValueByColumn(LOCATION_ROWS_COLUMN, locationRows);
				break;
			}
		}
		
		if(!found)
		{
			object[] itemsToInsert = new object[]{locationStr, locationRows};
			dataTable.LoadDataRow(itemsToInsert);
		}
		
		// The cached location rows are updated here, so GetLocationRows returns the saved count.
		instance.WriteDataTableToXml(dataTable, instance._fullXmlPath);
		LocationRows[locationStr] = locationRows;
	}

	public override void SaveToXML()
	{
		Debug.LogError("This script can not save from XLS to XML!");
	}

	public override void ReadObjectsListFromXml ()
	{
		base.ReadObjectsListFromXml ();
		_LocationRows = ReadFromXML ();
	}

	/// <summary>
	/// Rows with an empty name or count, or a count that is not an int, are logged and skipped, and
	/// for a repeated name the first count is kept; for example the row forest, 5 maps forest to 5.
	/// </summary>
	Dictionary<string, int> ReadFromXML()
	{
		MyDataTable allTables = ReadDataTable (false);
		Dictionary<string, int> locationRows = new Dictionary<string, int>();
		
		for(int count = 0; count < allTables.Rows.Count; count++)
		{
			MyDataRow row = allTables.Rows[count];
			string locStr = row.ItemArray[0].ToString();
			string rowsStr = row.ItemArray[1].ToString();
			int rows = -1;
			bool all_parames_parsed = !string.IsNullOrEmpty(locStr) && !string.IsNullOrEmpty(rowsStr);
			if(all_parames_parsed)
			{
				bool rows_parsed = int.TryParse(rowsStr, out rows);
				if(rows_parsed)
				{
					bool contains_key = locationRows.ContainsKey(locStr);
					if(contains_key)
					{
						Debug.LogError(Config_Name + " dictionary already contains value for " + locStr);
					}
					else
					{
						locationRows.Add(locStr, rows);
					}
				}
				else
				{
					Debug.LogError(Config_Name + " cant parse " + rowsStr + " to int");
				}
			}
			else
			{
				Debug.LogError(Config_Name + " has empty values at row: " + count);
			}
		}
		return locationRows;
	}

	MyDataTable ReadDataTable(bool force_from_device_xml_path)
	{
		List<ColumnItem> columnsList = new List<ColumnItem>();
		columnsList.Add(new ColumnItem(LOCATION_NAME_COLUMN, typeof(string)));
		// Both columns are read as strings; ReadFromXML parses the counts.
		columnsList.Add(new ColumnItem(LOCATION_ROWS_COLUMN, typeof(string)));

		return _readXml(columnsList, false, "", force_from_device_xml_path);
	}

	public static int GetLocationRows(string locationStr)
	{
		int res = -1;
		// On a miss TryGetValue sets res to the int default, so an unknown location is logged and
		// returns 0.
		bool contains = LocationRows.TryGetValue(locationStr, out res);
		if(!contains)
		{
			Debug.LogError(instance.Config_Name + " Has no data for location: " + locationStr);
		}
		return res;
	}
}
