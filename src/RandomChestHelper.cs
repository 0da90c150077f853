/*
 * Reads weighted chest contents from the RandomChests sheet and draws one at random, with each
 * row's rarity acting as its weight. The chest list loads in the constructor when asked, or lazily
 * through chests on the first draw. Ids that begin with r bypass the table and give a fixed gold
 * chest.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class RandomChestHelper : XMLHandler
{	
	private static RandomChestHelper instance;
	private List<RandomChest> _chests = null;
	private List<RandomChest> chests
	{
		get
		{
			if(_chests == null)
				_chests = ReadFromXML();
			
			return _chests;
		}
	}
	
	public RandomChestHelper(bool read_xml)
	{
		_initPaths("XLS/Items/RandomChests.xlsx", "XML/RandomChests", false);
		instance = this;
		if(read_xml)
			ReadObjectsListFromXml();	
	}
	
	private class RandomChest
	{
		public string type;
		public int qty;
		public int rarity;
	}
	
	public override void SaveToXML()
	{
		MyDataTable table = Read_XLS(_xlsPath, "List_1");
		WriteDataTableToXml(table, _fullXmlPath);
	}
	
	public override void ReadObjectsListFromXml()
	{
		base.ReadObjectsListFromXml();
		_chests = ReadFromXML();
	}
	
	private List<RandomChest> ReadFromXML()
	{
		List<ColumnItem> columns = new List<ColumnItem>();
		columns.Add(new ColumnItem("reward", typeof(string)));
		columns.Add(new ColumnItem("qty", typeof(string)));
		columns.Add(new ColumnItem("rarity", typeof(string)));
		
		MyDataTable table = _readXml(columns, false, string.Empty, false, string.Empty);
		List<RandomChest> data = new List<RandomChest>();
		for (int i=0;i<table.Rows.Count;i++)
		{
			MyDataRow row = table.Rows[i];
			// Only index 0 is checked here, while the values below are matched by column name.
			bool is_reward = (!string.IsNullOrEmpty(row.ItemArray[0].ToString()));
			if (is_reward)
			{
				RandomChest chest = new RandomChest();
				for(int j = 0; j < row.ItemArray.Length; j++)
				{
					string key = row.Columns[j];
					// Empty or missing cells become -1, so an empty qty or rarity converts to -1
					// instead of throwing.
					string val = row.ItemArray[j] != null && row.ItemArray[j].ToString() != string.Empty ? row.ItemArray[j].ToString() : "-1";
	                switch(key)
	                { 
	                	case "qty":
	                		chest.qty = Convert.ToInt32(val);
	                    	break;
	                	case "rarity":
	                		chest.rarity = Convert.ToInt32(val);
	                    	break;
						case "reward":
							chest.type = val;
							break;	
					}
				}
				data.Add(chest);
			}
		}
		return data;
	}
	
	public static ChestData getRandomChest(string id)
	{
		int totalRarity = 0;
		if(id.Substring(0, 1) == "r")
		{
			ChestData data = new ChestData(id, Constants.RANDOM_CHEST_GOLD_REWARD, "gold");

			return data;
		}
		
		// FindAll keeps every chest; it is used only to sum the rarities into totalRarity.
		List<RandomChest> tmpList = instance.chests.FindAll(tmpChest => {
			totalRarity += tmpChest.rarity;
			return true;
		});
		// The integer overload of Random.Range excludes its upper bound, so the roll runs from 0
		// to totalRarity - 1.
		int rarity = UnityEngine.Random.Range(0, totalRarity);
		RandomChest chosenChest = tmpList[0];

		// Walks the list, subtracting each weight until one exceeds the remaining roll. With
		// rarities 10, 30 and 60 and a roll of 45: 10 is not above 45, leaving 35; 30 is not above
		// 35, leaving 5; 60 is above 5, so the third chest is chosen.
		chosenChest = tmpList.Find(tmpChest => {
			if(tmpChest.rarity > rarity)
				return true;
			rarity -= tmpChest.rarity;
			return false;
		});
		return new SmallChestData(id, chosenChest.qty, chosenChest.type);
	}
}
