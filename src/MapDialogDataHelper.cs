/*
 * Loads map dialog rows from the MapDialogs XML, which SaveToXML builds from the List sheet of
 * MapDialogs.xlsx, into a list of MapDialogData and answers lookups by id or by anchor. The
 * constructor sets the static instance that both lookups use; the list loads at once when read_xml
 * is true, otherwise on first access.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MapDialogDataHelper : XMLHandler
{
	private static MapDialogDataHelper instance;

	private List<MapDialogData> _allDialogsList = null;

	private List<MapDialogData> allDialogsList 
	{
		get
		{
			if(_allDialogsList == null)
			{
				_allDialogsList = ReadFromXML();
			}
			return _allDialogsList;
		}
	}

	public MapDialogDataHelper(bool read_xml)
	{
		_initPaths(@"XLS/Player/MapDialogs.xlsx", @"XML/MapDialogs", false);
		instance = this;
		if(read_xml)
		{
			ReadObjectsListFromXml();
		}
	}

	/// <summary>
	/// Reads the objectsDictionary from xml.
	/// </summary>
	public override void ReadObjectsListFromXml()
	{
		base.ReadObjectsListFromXml();
		_allDialogsList = ReadFromXML();
	}

	public override void SaveToXML()
	{
		MyDataTable dataTable = Read_XLS(_xlsPath, "List");
		WriteDataTableToXml(dataTable, _fullXmlPath);
	}
    
	
	List<MapDialogData> ReadFromXML()
	{
		List<ColumnItem> columnsList = new List<ColumnItem>();
		columnsList.Add(new ColumnItem("id", typeof(string)));
		columnsList.Add(new ColumnItem("anchor", typeof(string)));
		columnsList.Add(new ColumnItem("num", typeof(string)));
		columnsList.Add(new ColumnItem("step", typeof(string)));
		columnsList.Add(new ColumnItem("faded", typeof(string)));
		columnsList.Add(new ColumnItem("opponent_monster_id", typeof(string)));
		columnsList.Add(new ColumnItem("unlock", typeof(string)));
		columnsList.Add(new ColumnItem("action", typeof(string)));

		
		MyDataTable dataTable = _readXml(columnsList);
		List<MapDialogData> dialogsList = new List<MapDialogData>();
		for (int i = 0; i < dataTable.Rows.Count; i++) 
		{
			MyDataRow row = dataTable.Rows[i];
			// Rows whose first cell is empty are skipped.
			bool contains = !String.IsNullOrEmpty(row.ItemArray[0].ToString());
			if(contains)
			{
				MapDialogData curDialog = new MapDialogData();
				for (int j = 0; j < row.ItemArray.Length; j++) 
				{
					string columnName = dataTable.Columns[j];
					// Null or empty cells become the text -1, so numeric fields get -1 and string
					// fields get -1 as text; non-numeric text in id, num, step or
					// opponent_monster_id makes Convert.ToInt32 throw a FormatException.
					string rowNameStr = (row.ItemArray[j] != null && row.ItemArray[j].ToString() != string.Empty) ? row.ItemArray[j].ToString() : "-1";
					// Cells are matched by column name, so the column order in the file does not
					// matter, and unknown columns are ignored.
					switch (columnName)
					{
					case "id":
						curDialog.id = Convert.ToInt32 (rowNameStr);
						break;
					case "anchor":
						curDialog.anchorString = rowNameStr;
						break;
					case "num":
						curDialog.num = Convert.ToInt32 (rowNameStr);
						break;
					case "step":
						curDialog.step = Convert.ToInt32 (rowNameStr);
						break;
					case "opponent_monster_id":
						curDialog.opponentMonsterId = (rowNameStr == string.Empty) ? -1 : Convert.ToInt32 (rowNameStr);
						break;
					case "faded":
						curDialog.fadedString = rowNameStr;
						break;
					case "unlock":
						curDialog.unlockString = rowNameStr;
						break;
					case "action":
						curDialog.command = rowNameStr;
						break;
					default:
						break;
					}
				}
				dialogsList.Add(curDialog);
			}
		}
		return dialogsList;
	}
	
	public static List<MapDialogData> GetDialogsById(int id)
	{
		// Returns every dialog with that id, or an empty list if there is none; the constructor
		// must have run first.
		return instance.allDialogsList.FindAll(x=>x.id == id);
	}

	public static List<MapDialogData> GetAll1StepDialogsByAnchor(string anchor)
	{
		// Returns an empty list when no helper has been constructed; otherwise only dialogs with
		// step 1 and an exactly equal anchor.
		if(instance == null)
			return new List<MapDialogData>();
		return instance.allDialogsList.FindAll(x=>x.step == 1 && x.anchorString == anchor);
	}
}
