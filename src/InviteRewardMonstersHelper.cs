/*
 * Loads the invite reward monster table from XML and exposes it as a static list. The constructor
 * sets the spreadsheet and XML paths and stores the shared instance used by RewardMonsters, so it
 * has to run before that property is read. SaveToXML rebuilds the XML from the spreadsheet's
 * "List_1" sheet.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loads the monsters given as invite rewards. Blank rows (empty id) are skipped.
/// </summary>
public class InviteRewardMonstersHelper : XMLHandler
{
	private static InviteRewardMonstersHelper instance;
	private List<InviteRewardMonsterData> _RewardMonsters;

	public InviteRewardMonstersHelper(bool read_xml)
	{
		_initPaths("XLS/Player/InviteRewardMonsters.xlsx", "XML/InviteRewardMonsters");
		instance = this;

		if(read_xml)
			ReadObjectsListFromXml();
	}

	public static List<InviteRewardMonsterData> RewardMonsters
	{
		get
		{
			// Only a null list triggers a read, so an empty table is cached as empty.
			if (instance._RewardMonsters == null)
				instance._RewardMonsters = instance.ReadFromXML();
			
			return instance._RewardMonsters;
		}
	}

	public override void SaveToXML()
	{
		MyDataTable myDataTable = Read_XLS(_xlsPath, "List_1");
		WriteDataTableToXml(myDataTable, _fullXmlPath);
	}
	
	public override void ReadObjectsListFromXml()
	{
		base.ReadObjectsListFromXml();
		// Re-reading replaces the cached list, so later RewardMonsters reads see the new rows.
		_RewardMonsters = ReadFromXML();
	}

	private List<InviteRewardMonsterData> ReadFromXML()
	{
		List<ColumnItem> columns = new List<ColumnItem>();	

		ColumnItem column1 = new ColumnItem("id", typeof(string));
		ColumnItem column2 = new ColumnItem("invite_num", typeof(string));
		ColumnItem column3 = new ColumnItem("reward_monster_id", typeof(string));
		
		columns.Add(column1);
		columns.Add(column2);
		columns.Add(column3);
		
		
		MyDataTable myDataTable = _readXml(columns);
		List<InviteRewardMonsterData> list = new List<InviteRewardMonsterData>();

		for(int i = 0; i < myDataTable.Rows.Count; i++)
		{
			MyDataRow dataRow = myDataTable.Rows[i];
			// A blank row (empty id) is skipped; its empty cells do not parse as numbers.
			if (string.IsNullOrWhiteSpace(dataRow.ItemArray[0].ToString())) continue;

			InviteRewardMonsterData data = new InviteRewardMonsterData(dataRow);
			list.Add(data);
		}

		return list;
	}
}
