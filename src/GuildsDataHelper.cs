/*
 * Loads per-level guild settings from XML into GuildStaticData rows and answers static queries by
 * guild level. The constructor sets the paths and the shared instance that every static helper
 * reads through. The row list is filled at construction, by ReadObjectsListFromXml, or lazily on
 * first access. Level lookups take the first row with a matching guild_level. The creation helpers
 * reuse the upgrade values of the lowest level in the table.
 */
using System.Collections.Generic;
using UnityEngine;

public class GuildsDataHelper : XMLHandler
{
	private static GuildsDataHelper instance;
	private List<GuildStaticData> _AllStaticGuildsList;

	//ctor
	public GuildsDataHelper(bool read_xml)
	{
		_initPaths("XLS/Guilds.xlsx", "XML/Guilds");
		instance = this;

		if(read_xml)
			ReadObjectsListFromXml();
	}

	////properties
	private List<GuildStaticData> AllStaticGuildsList
	{ 
		get
		{
			// Only null triggers a read, so an empty table stays cached as empty.
			if (_AllStaticGuildsList == null)
				_AllStaticGuildsList = ReadFromXML();

			return _AllStaticGuildsList;
		}
	}

	public override void SaveToXML()
	{
		// Regenerates the XML from the spreadsheet's "List_1" sheet.
		MyDataTable myDataTable = Read_XLS(_xlsPath, "List_1");

		WriteDataTableToXml(myDataTable, _fullXmlPath);
	}

	public override void ReadObjectsListFromXml()
	{
		base.ReadObjectsListFromXml();

		_AllStaticGuildsList = ReadFromXML();
	}

	//////READER
	
	private List<GuildStaticData> ReadFromXML(string path = "")
	{
		List<ColumnItem> columns = new List<ColumnItem>();	

		ColumnItem column1 = new ColumnItem("guild_level", typeof(string));
	    ColumnItem column2 = new ColumnItem("unlock_rank", typeof(string));
		ColumnItem column3 = new ColumnItem("level_up_gems", typeof(string));
		ColumnItem column4 = new ColumnItem("members_max_count", typeof(string));
		ColumnItem column5 = new ColumnItem("officers_max_count", typeof(string));
		ColumnItem column6 = new ColumnItem("day_reward_type", typeof(string));
		ColumnItem column7 = new ColumnItem("day_reward_count", typeof(string));
		ColumnItem column8 = new ColumnItem("attack_count", typeof(string));
		ColumnItem column9 = new ColumnItem("influence_cost", typeof(string));

		columns.Add(column1);
		columns.Add(column2);
		columns.Add(column3);
		columns.Add(column4);
		columns.Add(column5);
		columns.Add(column6);
		columns.Add(column7);
		columns.Add(column8);
		columns.Add(column9);
		
		
		MyDataTable myDataTable = _readXml(columns);
		List<GuildStaticData> list = new List<GuildStaticData>();

		for(int i = 0; i < myDataTable.Rows.Count; i++)
		{
			MyDataRow dataRow = myDataTable.Rows[i];

			// Rows whose first cell is empty are skipped before GuildStaticData sees them.
			if (!string.IsNullOrEmpty(dataRow.ItemArray[0].ToString())) {
				GuildStaticData data = new GuildStaticData(dataRow);
				list.Add(data);
			}
		}
		return list;
	}
	
	//////HELPERS

	public static GuildStaticData GetGuildDataByLevel(int guild_level)
	{
		// Returns the first row with that level, or null when the level is absent.
		GuildStaticData data = instance.AllStaticGuildsList.Find(obj => obj.guild_level == guild_level);
		return data;
	}
	
	public static int MaxGuildLevel()
	{
		// Starts at 0, so an empty table gives 0.
		int max = 0;
		foreach(GuildStaticData data in instance.AllStaticGuildsList)
		{
			max = Mathf.Max(max, data.guild_level);
		}
		return max;
	}
	
	public static int MinGuildLevel()
	{
		// Starts at int.MaxValue, so an empty table returns int.MaxValue.
		int min = int.MaxValue;
		foreach(GuildStaticData data in instance.AllStaticGuildsList)
		{
			min = Mathf.Min(min, data.guild_level);
		}
		return min;
	}
	
	public static int GemsForUpgrade(int level)
	{
		GuildStaticData data = GetGuildDataByLevel(level);
		
		return data.level_up_gems;
	}
	
	public static int RankForUpgrade(int level)
	{
		GuildStaticData data = GetGuildDataByLevel(level);
		
		return data.unlock_rank;
	}
	
	public static int GetMaxMembersByLevel(int level)
	{
		GuildStaticData data = GetGuildDataByLevel(level);
		return data.members_max_count;
	}
	
	public static int GetMaxOfficersByLevel(int level)
	{
		GuildStaticData data = GetGuildDataByLevel(level);
		return data.officers_max_count;
	}

	public static int GetAttackCountByLevel(int level)
	{
		GuildStaticData data = GetGuildDataByLevel(level);
		// A level absent from the table yields 0.
		if (data!=null)
			return data.attack_count;
		return 0;
	}

	public static int GetInfluenceCost(int level)
	{
		GuildStaticData data = GetGuildDataByLevel(level);
		if (data!=null)
			return data.influence_cost;
		return 0;
	}

	public static int GetGuildLevelForAttack(int attack_num)
	{
		int guild_level = 0;
		// Scans in table order and returns the level of the first row whose attack_count reaches
		// attack_num. For example, attack counts 1, 3 and 5 for levels 1, 2 and 3 with attack_num
		// 2 give level 2. If no row reaches it, the result is 0.
		for (int i=0;i<instance.AllStaticGuildsList.Count;i++)
		{
			if (instance.AllStaticGuildsList[i].attack_count>=attack_num)
			{
				guild_level = instance.AllStaticGuildsList[i].guild_level;
				break;
			}
		}
		return guild_level;
	}

	public static int RankForCreate()
	{
		// Creating a guild costs what upgrading from the lowest level in the table costs.
		int level = MinGuildLevel();
		return RankForUpgrade(level);
	}

	public static int GemsForCreate()
	{
		int level = MinGuildLevel();
		return GemsForUpgrade(level);
	}

}
