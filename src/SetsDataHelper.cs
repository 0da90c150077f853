/*
 * Loads set definitions from an XML table into a list that is filled on first use, and offers id
 * and dependency lookups. The constructor stores itself as the static instance that AllSetsList
 * reads through. Unlike the rune lookups, these return the list's own entries, so changes made by
 * callers alter the shared data.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class SetsDataHelper : XMLHandler
{
	/// <summary>
	/// The last constructed helper. It must exist before AllSetsList or any lookup is used.
	/// </summary>
	private static SetsDataHelper instance;
	
	private List<SetData> _AllSetsList;
	public static List<SetData> AllSetsList
	{
		get{
			if (instance._AllSetsList == null)
				instance.ReadObjectsListFromXml();
			return instance._AllSetsList;
		}
	}
	
	public SetsDataHelper (bool read_xml)
	{
		_initPaths("XLS/Player/Sets.xlsx", "XML/Sets");

		instance = this;
		
		if(read_xml)
			ReadObjectsListFromXml();
	}
	
	public override void SaveToXML()
	{
		// Reads the sheet "List" and writes it as XML to the path set by _initPaths.
		MyDataTable dt = Read_XLS(_xlsPath, "List");
		
		WriteDataTableToXml(dt, _fullXmlPath);
	}
	
	public override void ReadObjectsListFromXml ()
	{
		base.ReadObjectsListFromXml ();
		_AllSetsList = ReadFromXML ();
	}
	
	private List<SetData> ReadFromXML()
	{
		List<XMLHandler.ColumnItem> columns = new List<XMLHandler.ColumnItem>();
		
		columns.Add(new XMLHandler.ColumnItem("id", typeof(string)));

		columns.Add(new XMLHandler.ColumnItem("icon", typeof(string)));
		columns.Add(new XMLHandler.ColumnItem("background", typeof(string)));

		columns.Add(new XMLHandler.ColumnItem("required_monsters", typeof(string)));
		columns.Add(new XMLHandler.ColumnItem("required_sets", typeof(string)));

		columns.Add(new XMLHandler.ColumnItem("filter", typeof(string)));

		columns.Add(new XMLHandler.ColumnItem("modified_param", typeof(string)));
		columns.Add(new XMLHandler.ColumnItem("modifier", typeof(string)));

		columns.Add(new XMLHandler.ColumnItem("skill_monster_id", typeof(string)));

		columns.Add(new XMLHandler.ColumnItem("next_set", typeof(string)));

		MyDataTable dt = _readXml (columns);
		
		List<SetData> items = new List<SetData>();
		for(int i = 0; i < dt.Rows.Count; ++i)
		{
			MyDataRow row = dt.Rows[i];
			
			// Rows with an empty id cell are skipped.
			if (!string.IsNullOrEmpty(row.ItemArray[0].ToString()))
			{
				SetData _newData = new SetData(row);
				items.Add(_newData);
			}
		}
		
		return items;
	}


	public static SetData GetSetById(int id){
		// Returns null when no set has this id.
		return AllSetsList.Find (x => x.id == id);
	}

	public static List<SetData> GetSetsRequireSet(int id){
		// Returns the sets whose requiredSets contain the given id. The result is empty if none
		// do.
		return AllSetsList.FindAll (x => x.requiredSets.Contains (id));
	}

	public static List<SetData> GetSetsRequireMonster(int id){
		return AllSetsList.FindAll (x => x.requiredMonsters.Contains (id));
	}
}
