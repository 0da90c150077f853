/*
 * Loads guild shop rows from XML into GuildShopData objects and serves them through static
 * lookups. The constructor records the spreadsheet and XML paths and stores itself as the shared
 * instance. The static guildShopData getter re-reads the table through that instance, so the
 * constructor must run before any static member is used. Every filter runs over that cached list.
 * The castle shop draw is seeded, so equal inputs give equal picks.
 */
using System;
using System.Collections.Generic;

public class GuildShopDataHelper : XMLHandler
{
	private static GuildShopDataHelper _instance;

	//-------------------------------------------------------------------------
	// конструктор

	public GuildShopDataHelper(bool readXml)
	{
		_initPaths("XLS/GuildShop.xlsx", "XML/GuildShop");
		_instance = this;

		if (readXml)
			ReadObjectsListFromXml();
	}

	//-------------------------------------------------------------------------
	// Use this method only when really need to update XML file.

	public override void SaveToXML()
	{
		// Regenerates the XML from the spreadsheet's "List" sheet; the other handlers read
		// "List_1".
		MyDataTable myDataTable = Read_XLS(_xlsPath, "List");
		WriteDataTableToXml(myDataTable, _fullXmlPath);
	}

	//-------------------------------------------------------------------------

	public sealed override void ReadObjectsListFromXml()
	{
		base.ReadObjectsListFromXml();

		_guildShopData = ReadFromXml();
	}

	//-------------------------------------------------------------------------
	// собственно, само чтение

	private List<GuildShopData> ReadFromXml()
	{
		List<ColumnItem> columns = new List<ColumnItem>()
		{
			new ColumnItem("id", typeof(string)),
			new ColumnItem("reward_name", typeof(string)),
			new ColumnItem("reward_small_quantity", typeof(string)),
			new ColumnItem("reward_big_quantity", typeof(string)),
			new ColumnItem("price_small", typeof(string)),
			new ColumnItem("price_big", typeof(string)),
			new ColumnItem("mode", typeof(string)),
			new ColumnItem("image", typeof(string)),
			new ColumnItem("image_color", typeof(string)),
			new ColumnItem("frame_color", typeof(string)),
			new ColumnItem("back_1_color", typeof(string)),
			new ColumnItem("back_2_color", typeof(string)),
			new ColumnItem("back_3_color", typeof(string)),
			new ColumnItem("member_can_buy", typeof(string)),
			new ColumnItem("weightCoeff", typeof(string)),
		};

		MyDataTable myDataTable = _readXml(columns);

		List<GuildShopData> list = new List<GuildShopData>();
		// No row is skipped here, so every row in the table reaches the GuildShopData constructor.
		foreach (MyDataRow dataRow in myDataTable.Rows)
		{
			GuildShopData data = new GuildShopData(dataRow);
			list.Add(data);
		}

		return list;
	}

	//-------------------------------------------------------------------------
	// методы для доступа к настроечным данным
	private static List<GuildShopData> _guildShopData;

	public static List<GuildShopData> guildShopData
	{
		get
		{
			// An empty list counts as unloaded too, so a table with no rows is re-read from XML on
			// every access.
			if (_guildShopData == null || _guildShopData.Count == 0)
			{
				_guildShopData = _instance.ReadFromXml();
			}

			return _guildShopData;
		}
	}

	//-------------------------------------------------------------------------

	public static List<GuildShopData> GetGuildMode(GuildShopData.ShopMode mode)
	{
		// Returns a new list; a mode with no rows gives an empty list, not null.
		return guildShopData.FindAll(x => x.mode == mode);
	}

	public static List<GuildShopData> GetAllUnlockedItems(List<int> unlockedIds)
	{
		List<GuildShopData> unlockedList = guildShopData.FindAll(delegate(GuildShopData item)
		{
			return unlockedIds.Contains(item.id);
		});

		return unlockedList;
	}

	//Специфичный метод для замка гильдии
	//Отдает рандомно count-countBought по весу weight_coeff, с одинаковым randomSeed
	//unlockedIds - разлоченные предметы, boughtIds - уже купленные, count - всего наборов, которые будут показаны
	public static List<GuildShopData> GetAllUnlockedShuffledItems(List<int> unlockedIds, List<int> boughtIds, int randomSeed, int count)
	{
		// A fixed seed makes the draw repeatable: the same seed, unlocked ids, bought count and
		// table give the same items in the same order.
		System.Random rand = new System.Random(randomSeed);
		List<GuildShopData> itemsList = guildShopData.FindAll(delegate(GuildShopData item)
		{
			return unlockedIds.Contains(item.id) && item.canBuyInGuildCastleShop();
		});
		// Sorting by weightCoeff fixes the order the weighted draw sees, so it does not depend on
		// row order in the XML, apart from items with equal weights.
		itemsList.Sort((item1,item2) => item1.weightCoeff.CompareTo(item2.weightCoeff));
		List<GuildShopData> result = new List<GuildShopData>();
		// Picks count minus boughtIds.Count items. For example, count 6 with 2 bought gives 4
		// picks. If the difference is zero or negative, nothing is picked.
		for (int i = 1; i <= count - boughtIds.Count; i++)
		{
			// With fewer eligible items than picks, for example 3 eligible for 4 picks, the result
			// holds all 3.
			if (itemsList.Count == 0) break;
			List<KeyValuePair<GuildShopData,float>> WeightedList = itemsList.ConvertAll(item => new KeyValuePair<GuildShopData, float>(item,item.weightCoeff));
			GuildShopData result0 = WeightedList.GetRandomElementByWeight(rand);
			result.Add(result0);
			// Removing the pick keeps any item from appearing twice in one result, and the next
			// pass rebuilds the weight list without it.
			itemsList.Remove(result0);
		}
		return result;
	}

}
