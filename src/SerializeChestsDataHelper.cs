/*
 * Builds chest definitions row by row into per-level ChestsData buffers, keeping a separate
 * dictionary for each difficulty. It also converts between the grouped form, a flat list and save
 * arrays. The static currentHardType selects the dictionary that chestsBuffer reads and writes.
 * PushBuffer, GetBuffer and ClearBuffer each set it from their argument first, and InitBuffer
 * relies on the caller having done so. Premium chests are assembled from several rows that share
 * an id, and the other chest kinds come from a single row each.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SerializeChestsDataHelper {

	/// <summary>
	/// The difficulty whose dictionary chestsBuffer currently targets. It is overwritten by every
	/// public buffer call.
	/// </summary>
	private static LevelData.HardType currentHardType = LevelData.HardType.NORMAL;

	public class ChestsData{
		public List<ChestData> chests;
		public List<SmallChestData> smallChests;
		public List<PremiumChestData> premiumChests;
		public List<LuckyChestData> luckyChests;
	}

	public class ChestsSaveData {
		public ChestSaveData[] chests;
		public PremiumChestSaveData[] premiumChests;
		public LuckyChestSaveData[] luckyChests;
	}

	private static Dictionary<string, ChestsData> normalChestsBuffer = new Dictionary<string, ChestsData>();
	private static Dictionary<string, ChestsData> heroicChestsBuffer = new Dictionary<string, ChestsData>();
	private static Dictionary<string, ChestsData> championChestsBuffer = new Dictionary<string, ChestsData>();
	private static Dictionary<string, ChestsData> emperorChestsBuffer = new Dictionary<string, ChestsData>();
	private static Dictionary<string, ChestsData> godChestsBuffer = new Dictionary<string, ChestsData>();

	/// <summary>
	/// NORMAL, and any difficulty not listed in the switch, maps to the normal dictionary for both
	/// reading and writing.
	/// </summary>
	private static Dictionary<string, ChestsData> chestsBuffer {
		get{
			Dictionary<string, ChestsData> currentBuffer = normalChestsBuffer;

			switch(currentHardType)
			{
				case LevelData.HardType.HEROIC:
					currentBuffer = heroicChestsBuffer;
					break;
				case LevelData.HardType.CHAMPION:
					currentBuffer = championChestsBuffer;
					break;
				case LevelData.HardType.EMPEROR:
					currentBuffer = emperorChestsBuffer;
					break;
				case LevelData.HardType.GOD:
					currentBuffer = godChestsBuffer;
					break;
			}

			return currentBuffer;
		}
		set{

			switch(currentHardType)
			{
				case LevelData.HardType.HEROIC:
					heroicChestsBuffer = value;
					break;
				case LevelData.HardType.CHAMPION:
					championChestsBuffer = value;
					break;
				case LevelData.HardType.EMPEROR:
					emperorChestsBuffer = value;
					break;
				case LevelData.HardType.GOD:
					godChestsBuffer = value;
					break;
				default:
					normalChestsBuffer = value;
					break;
			}
		}
	}

	private static void InitBuffer(string levelStr){

		if(chestsBuffer.ContainsKey(levelStr))
			ClearBuffer(levelStr);
		
		// Every list is created empty, so callers can add to or enumerate a fresh buffer without
		// null checks.
		ChestsData chestsData = new ChestsData();
		chestsData.chests = new List<ChestData>();
		chestsData.smallChests = new List<SmallChestData>();
		chestsData.premiumChests = new List<PremiumChestData>();
		chestsData.luckyChests = new List<LuckyChestData>();
		chestsBuffer.Add(levelStr, chestsData);
	}
	
	public static void PushBuffer(MyDataRow row, string levelStr, LevelData.HardType curHard){
		currentHardType = curHard;

		if(!chestsBuffer.ContainsKey(levelStr))
			InitBuffer(levelStr);
		
		// The chest id is the first cell's text before its first '_'. Its first letter picks the
		// kind: "p" is premium, "c" is small and "r" is regular or lucky. Rows with any other
		// prefix add nothing.
		string chestId = row.ItemArray[0].ToString().Split('_')[0];

		if(chestId.StartsWith("p")){
			// The level suffix keeps premium ids distinct across levels. Rows with the same id
			// update one shared premium chest.
			chestId = chestId + "_" + levelStr;
			PremiumChestData premiumChestData = chestsBuffer[levelStr].premiumChests.Find(x => x.id == chestId);
			if(premiumChestData == null){
				premiumChestData = new PremiumChestData();
				premiumChestData.id = chestId;
				chestsBuffer[levelStr].premiumChests.Add(premiumChestData);
			}


			// The first cell decides the row's role: "price" sets the price, "free_level" sets
			// freeLevel, and any other text adds a reward row.
			if(row.ItemArray[0].ToString().Contains("price"))
				premiumChestData.price = Convert.ToInt32(row.ItemArray[1].ToString());
			else if(row.ItemArray[0].ToString().Contains("free_level"))
				premiumChestData.freeLevel = Convert.ToInt32(row.ItemArray[1].ToString());
			else{
				PremiumChestData.PremiumRewardItem item = new PremiumChestData.PremiumRewardItem();
				item.reward = new LevelReward(Convert.ToInt32(row.ItemArray[2].ToString()), row.ItemArray[1].ToString(), false);
				// The percent sign is stripped before dividing, so "25%" becomes 25 and then 0.25.
				item.chance = Convert.ToInt32(row.ItemArray[3].ToString().Replace("%", string.Empty))/100f;
				premiumChestData.AddReward(item);
			}
		}
		else if(chestId.StartsWith("c")){
			string type = row.ItemArray[1].ToString();
			int count = Convert.ToInt32(row.ItemArray[2].ToString());
			
			SmallChestData smallChestData = new SmallChestData(chestId, count, type);

			chestsBuffer[levelStr].smallChests.Add(smallChestData);
		}
		else if(chestId.StartsWith("r")){
			List<string> types = new List<string>();
			List<int> counts = new List<int>();
			// Reads type/count pairs from column 1 onward and stops at the first empty or null
			// type cell. For example, "r1, gold, 10, gem, 2" yields two pairs.
			for(int i = 1; i < row.ItemArray.Length && row.ItemArray[i] != null && !string.IsNullOrEmpty(row.ItemArray[i].ToString()); i += 2){
				string type = row.ItemArray[i].ToString();
				types.Add(type);
				counts.Add(Convert.ToInt32(row.ItemArray[i+1].ToString()));
			}
			
			// Two or more pairs make a lucky chest, and a single pair makes a plain ChestData. An
			// "r" row needs at least one pair, because the else branch reads counts[0].
			if(types.Count > 1){
				LuckyChestData luckyChestData = new LuckyChestData(chestId, counts, types);
				
				chestsBuffer[levelStr].luckyChests.Add(luckyChestData);
			}
			else{
				ChestData chestData = new ChestData(chestId, counts[0], types[0]);
				
				chestsBuffer[levelStr].chests.Add(chestData);
			}
		}
		
	}
	
	/// <summary>
	/// Returns the live buffer for the level, creating an empty one if needed. Changes made by the
	/// caller therefore stay in the buffer.
	/// </summary>
	public static ChestsData GetBuffer(string levelStr, LevelData.HardType curHard){
		currentHardType = curHard;
		if(!chestsBuffer.ContainsKey(levelStr))
			InitBuffer(levelStr);
		
		return chestsBuffer[levelStr];
	}

	/// <summary>
	/// An empty levelStr replaces the whole dictionary, but only for the difficulty passed in.
	/// </summary>
	public static void ClearBuffer(string levelStr = "", LevelData.HardType curHard = LevelData.HardType.NORMAL){
		currentHardType = curHard;
		if(levelStr == string.Empty)
			chestsBuffer = new Dictionary<string, ChestsData>();
		else if(chestsBuffer.ContainsKey(levelStr))
			chestsBuffer.Remove(levelStr);
	}

	
	/// <summary>
	/// The flat list is ordered as regular, then lucky, then premium, then small chests.
	/// </summary>
	public static List<ChestData> ConvertToList(ChestsData data){
		List<ChestData> list = new List<ChestData>();
		
		list.AddRange(data.chests);
		foreach(ChestData luc in data.luckyChests)
			list.Add(luc);
		foreach(ChestData pre in data.premiumChests)
			list.Add(pre);
		foreach(ChestData sm in data.smallChests)
			list.Add(sm);
		
		return list;
	}

	public static ChestsData ConvertToChestsData(List<ChestData> list){
		
		ChestsData data = new ChestsData();
		data.chests = new List<ChestData>();
		data.luckyChests = new List<LuckyChestData>();
		data.premiumChests = new List<PremiumChestData>();
		data.smallChests = new List<SmallChestData>();

		// Sorts each chest by its runtime type. Anything that is not a small, lucky or premium
		// chest goes into the regular list.
		foreach(ChestData chest in list){
			if(chest is SmallChestData)
				data.smallChests.Add(chest as SmallChestData);
			else if(chest is LuckyChestData)
				data.luckyChests.Add(chest as LuckyChestData);
			else if(chest is PremiumChestData)
				data.premiumChests.Add(chest as PremiumChestData);
			else data.chests.Add(chest);
		}
		
		return data;
	}

	public static ChestsSaveData ConvertToChestsSaveData(ChestsData data){

		// Small chests are not carried into the save data, because ChestsSaveData has no field for
		// them.
		ChestsSaveData sData = new ChestsSaveData(){
			chests = data.chests.ConvertAll<ChestSaveData>(x=>x.GetSaveData()).ToArray(), 
			premiumChests = data.premiumChests.ConvertAll<PremiumChestSaveData>(x=>x.GetSaveData() as PremiumChestSaveData).ToArray(), 
			luckyChests = data.luckyChests.ConvertAll<LuckyChestSaveData>(x=>x.GetSaveData() as LuckyChestSaveData).ToArray()
		};

		return sData;
	}
}
