/*
 * Loads the starting armies from the PlayerData sheet and groups them by the army column, keeping
 * the result in the single instance so that static accessors can reach it. Construction sets the
 * paths and the instance; the static members then read through that instance, loading lazily if
 * the constructor skipped the read. SaveToXML converts the spreadsheet's List_1 sheet into the XML
 * that ReadFromXML later parses. Warlord id lists are built on first use and cached in static
 * lists.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

public class PlayerDataHelper : XMLHandler
{
	private static PlayerDataHelper instance;
	public static int WarlordId = 0;
	
	private Dictionary<int, StartArmy> _StartArmies = null;
	public static List<MonsterSaveDataObscured> StartMonstersList = new List<MonsterSaveDataObscured>();
	private static List<int> _cachedStartWarlordIds = new List<int>();
	private static List<int> _cachedWarlordIds = new List<int>();
	
	public PlayerDataHelper(bool read_xml = true)
	{
		_initPaths("XLS/Player/PlayerData.xlsx", "XML/PlayerData", false);
		instance = this;
		if(read_xml)
			ReadObjectsListFromXml();
	}
	
	public class StartArmy
	{
		public List<MonsterSaveDataObscured> army;
		public int warlordId;
	}
	
	/// <summary>
	/// Reads lazily when the constructor was told not to. A helper must have been constructed
	/// first, because this property goes through instance.
	/// </summary>
	public static Dictionary<int, StartArmy> StartArmies
	{
		get
		{
			if(instance._StartArmies == null)
				instance._StartArmies = instance.ReadFromXML();
			return instance._StartArmies;
		}
	}

	public override void SaveToXML()
	{
		MyDataTable table = Read_XLS(_xlsPath, "List_1");
		WriteDataTableToXml(table, _fullXmlPath);
	}
	
	public override void ReadObjectsListFromXml()
	{
		base.ReadObjectsListFromXml();
		_StartArmies = ReadFromXML();
	}
	
	// field order 
	// id	coords_x	coords_y	army	warlord
	private Dictionary<int, StartArmy> ReadFromXML()
	{
		// Cells are read by position through ItemArray, so this order must match the XML: index 0
		// is the monster id, indexes 1 and 2 are the coordinates, index 3 is the army key and
		// index 4 is the warlord flag.
		List<ColumnItem> columns = new List<ColumnItem>
		{
			new ColumnItem("monster_id", typeof(string)),
			new ColumnItem("coords_x", typeof(string)),
			new ColumnItem("coords_y", typeof(string)),
			new ColumnItem("army", typeof(string)),
			new ColumnItem("warlord", typeof(string))
		};
		
		MyDataTable table = _readXml(columns, false, string.Empty, false, string.Empty);
		Dictionary<int, StartArmy> data = new Dictionary<int, StartArmy>();
		
		for (int i=0;i<table.Rows.Count;i++)
		{
			MyDataRow row = table.Rows[i];
			string col_0 = row.ItemArray[0].ToString();
			string col_1 = row.ItemArray[1].ToString();
			string col_2 = row.ItemArray[2].ToString();
			string col_3 = row.ItemArray[3].ToString();
			string col_4 = row.ItemArray[4].ToString();

			int monster_id = 0;
			int pos = 0;
			int x = 0;
			int y = 0;
			
			// A failed TryParse resets this to 0, so a non-numeric or non-positive warlord cell
			// leaves the monster as an ordinary member.
			int is_warlord = -1;
			// Rows whose monster id or army key is not an integer are skipped entirely. When x
			// does not parse, both coordinates stay 0; when only y fails, the parsed x is kept and
			// y is 0.
			if (int.TryParse(col_0, out monster_id) && int.TryParse(col_3, out pos))
			{
				// coords are defined
				if (int.TryParse(col_1, out x) && int.TryParse(col_2, out y))
				{
					x = Convert.ToInt32(col_1);
					y = Convert.ToInt32(col_2);
				}
				
				// warlord field is defined
				if (int.TryParse(col_4, out is_warlord))
					is_warlord = Convert.ToInt32(col_4);
				
				monster_id = Convert.ToInt32(col_0);
				pos = Convert.ToInt32(col_3);
				
				// Only positive monster ids and non-negative army keys are kept. Rows sharing a
				// key join the same army in sheet order, so three rows with army 2 give data[2] a
				// three-monster list.
				if (monster_id > 0 && pos > -1)
				{
					MonsterSaveDataObscured monster = new MonsterSaveDataObscured();
					monster.monster_id = monster_id;
					monster.exp = 0;
					monster.ArmyPlace = new Vector2(x,y);
					if (!data.ContainsKey(pos))
					{
						data.Add(pos, new StartArmy());
						data[pos].army = new List<MonsterSaveDataObscured>();
					}
					data[pos].army.Add(monster);
					// When several rows of one army are marked, the last one wins; an army with no
					// marked row keeps warlordId 0.
					if (is_warlord > 0)
					{
						data[pos].warlordId = monster_id;
					}
				}
			}
		}
		
		return data;
	}
	
	public static List<int> StartWarlordIds()
	{
		// An empty list does not count as cached, so when there are no armies the scan repeats on
		// every call.
		if(_cachedStartWarlordIds != null && _cachedStartWarlordIds.Count > 0)
			return _cachedStartWarlordIds;
		_cachedStartWarlordIds = new List<int>();
		foreach(KeyValuePair<int, StartArmy> pair in StartArmies)
		{
			// Adds one id per army, including 0 for an army without a marked warlord.
			_cachedStartWarlordIds.Add(pair.Value.warlordId);
		}
		return _cachedStartWarlordIds;
	}
	
	public static List<int> AllWarlordIds()
	{
		if (_cachedWarlordIds != null && _cachedWarlordIds.Count > 0) 
			return _cachedWarlordIds;
		_cachedWarlordIds = new List<int>();
		// Collects the id of every monster in MonsterDataHelper.MonstersList that reports itself
		// as a warlord. Like StartWarlordIds, it caches only a non-empty result.
		foreach(MonsterData mdata in MonsterDataHelper.MonstersList)
		{
			if(mdata.GetIsWarlord())
				_cachedWarlordIds.Add(mdata.monster_id);
		}
		return _cachedWarlordIds;
	}
	
	public static List<MonsterSaveDataObscured> GetStartArmy(int army_key)
	{
		// Returns a new list, so adding or removing entries does not change the stored army. An
		// unknown key throws KeyNotFoundException.
		List<MonsterSaveDataObscured> monsters = StartArmies[army_key].army.ConvertAll<MonsterSaveDataObscured>((MonsterSaveDataObscured m_d) => {
																												return m_d;	
																													});
		return monsters;
	}
}
