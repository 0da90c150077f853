/*
 * Loads tips from the XML table into per-type lists and picks which tip id to show after a level
 * or when a monster is captured. The static getters read through the instance set by the
 * constructor and load the lists lazily. A tip's showed flag lives only on the loaded Tip objects,
 * so reloading the table starts every tip unshown. The targeted lookups skip shown tips and fall
 * back to GetSituationString, which picks a random general tip of that type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TipsDataHelper : XMLHandler
{
	private static TipsDataHelper instance;

	public TipsDataHelper (bool read_xml)
	{
		_initPaths ("XLS/Player/Tips.xlsx", "XML/Tips");
		
		instance = this;
		
		if (read_xml) {
			ReadObjectsListFromXml ();
		}
	}

	private Dictionary<TipType, List<Tip>> _tips;
	
	private Dictionary<TipType, List<Tip>> tips {
		get {
			if (_tips == null) {
				ReadObjectsListFromXml ();
			}
			return _tips;
		}
	}

	public override void SaveToXML ()
	{
		MyDataTable dt = Read_XLS (_xlsPath, "List");
		WriteDataTableToXml (dt, _fullXmlPath);
	}

	public override void ReadObjectsListFromXml ()
	{
		base.ReadObjectsListFromXml ();
		
		_tips = ReadFromXML ();
	}

	public class Tip
	{
		public int startLevel;
		public int endLevel;
		public int id;

		public bool showed;

		public List<int> targetIDs;
		public MonsterData.Race targetRace;
		public MonsterData.Class targetClass;
		public MonsterData.Rarity targetRarity;
		public string targetString;
	}

	public enum TipType
	{
		NO,
		CAPTURE,
		LEVEL,
		PREMIUM_CHEST
	}
	
	private Dictionary<TipType, List<Tip>> ReadFromXML ()
	{
		List<XMLHandler.ColumnItem> mc = new List<XMLHandler.ColumnItem> ();
		mc.Add (new XMLHandler.ColumnItem ("id", typeof(string)));
		mc.Add (new XMLHandler.ColumnItem ("start_level", typeof(string)));
		mc.Add (new XMLHandler.ColumnItem ("end_level", typeof(string)));
		mc.Add (new XMLHandler.ColumnItem ("type", typeof(string)));
		mc.Add (new XMLHandler.ColumnItem ("target", typeof(string)));
		
		MyDataTable dt = _readXml (mc);
		
		Dictionary<TipType, List<Tip>> items_data = new Dictionary<TipType, List<Tip>> ();

		// Only these three types get a list. A row whose type resolves to NO has no list, so that
		// row is skipped.
		items_data.Add (TipType.CAPTURE, new List<Tip> ());
		items_data.Add (TipType.LEVEL, new List<Tip> ());
		items_data.Add (TipType.PREMIUM_CHEST, new List<Tip>());

		TipType key = TipType.NO;

		for (int i = 0; i < dt.Rows.Count; i++) {
			MyDataRow dr = dt.Rows [i];
			if (!string.IsNullOrEmpty (dr.ItemArray [0].ToString ())) {
				Tip shots = new Tip ();
				for (int j = 0; j < dr.ItemArray.Length; j++) {
					string k = dr.Columns [j];
					
					// Empty cells become "-1", except target, which becomes empty. -1 in
					// start_level or end_level means no bound in the lookups, and an empty type
					// resolves to NO.
					string value = dr.ItemArray [j] != null && (dr.ItemArray [j].ToString () != string.Empty) ? dr.ItemArray [j].ToString () : (k == "target" ? string.Empty : "-1");
					
					switch (k) {
					case "id":
						shots.id = System.Convert.ToInt32 (value);
						break;
					case "start_level":
						shots.startLevel = System.Convert.ToInt32 (value);
						break;
					case "end_level":
						shots.endLevel = System.Convert.ToInt32 (value);
						break;
					case "type":
						key = getTypeByString (value);
						break;
					case "target":
						shots = ParceTarget(value, shots);
						break;
					default: 
						break;
					} 
				}
				if (items_data.ContainsKey (key)) {
					items_data [key].Add (shots);
				}
			}

		}		
		return items_data;
	}

	/// <summary>
	/// Same splitting as SpeechBubblesDataHelper.ParceTarget, except the remainder always advances
	/// past the next comma wherever it is. Example: ",4" first tries ",4", which fails to parse,
	/// then continues with "4" and adds 4. "1, 2" gives ids 1 and 2.
	/// </summary>
	private static Tip ParceTarget(string _target, Tip _tip){
		_tip.targetClass = MonsterData.GetClassByString(_target);
		_tip.targetIDs = new List<int>();
		_tip.targetRace = MonsterData.GetRaceByString(_target);
		_tip.targetRarity = MonsterData.GetRarityByFullName(_target);
		_tip.targetString = _target;
		int res;
		if(_target.Contains(",") || int.TryParse(_target, out res)) {
			if(_target != string.Empty) {
				string tmp = _target.Replace(" ", string.Empty);
				while(tmp.Contains(",") || int.TryParse(tmp, out res)) {
					string parce = tmp.IndexOf(",")>0?tmp.Substring(0, tmp.IndexOf(",")):tmp;
					if(int.TryParse(parce, out res)) {
						_tip.targetIDs.Add(res);
					}
					tmp = tmp.IndexOf(",") >= 0 ? tmp.Substring(tmp.IndexOf(",") + 1) : string.Empty;
				}
			}
		}
		return _tip;
	}

	/// <summary>
	/// Matches LEVEL tips whose target is sector_location_level, where sector 1, location 2, level
	/// 3 gives "1_2_3", and whose level range holds the player's level. The first unshown match is
	/// marked shown and returned. Otherwise a general LEVEL tip is tried, and -1 means none.
	/// </summary>
	public static int GetLevelEndedString(MapLevelDataObscured level) {
		string levelIndex = level.sector_id+"_"+level.location_id+"_"+level.level_id;
		Tip tip = instance.tips[TipType.LEVEL].Find(delegate(Tip obj) {
				return !obj.showed && obj.targetString == levelIndex && (obj.startLevel == -1 || UserDataStorage.Level >= obj.startLevel) && (obj.endLevel == -1 || UserDataStorage.Level <= obj.endLevel);
		});
		if(tip != null) {
			tip.showed = true;
			return tip.id;
		}
		return GetSituationString(TipType.LEVEL);
	}

	/// <summary>
	/// Two passes, so a tip listing the monster's id wins over one matching by class, race or
	/// rarity. Both passes skip shown tips and need the player's level in range.
	/// </summary>
	public static int GetMonsterString(MonsterData monster) {
		Tip tip = instance.tips[TipType.CAPTURE].Find(delegate(Tip obj) {
			return obj.targetIDs.Contains(monster.monster_id) && !obj.showed && (obj.startLevel==-1 || UserDataStorage.Level>=obj.startLevel) && (obj.endLevel == -1 || UserDataStorage.Level<=obj.endLevel);
		});
		if(tip != null) {
			tip.showed = true;
			return tip.id;
		}
		tip = instance.tips[TipType.CAPTURE].Find(delegate(Tip obj) {
			return (((obj.targetClass == monster.monster_class || obj.targetRace == monster.race || obj.targetRarity == monster.rarity) && 
				!obj.showed && (obj.startLevel==-1 || UserDataStorage.Level>=obj.startLevel) && (obj.endLevel == -1 || UserDataStorage.Level <= obj.endLevel)));
		});
		if(tip != null) {
			tip.showed = true;
			return tip.id;
		}
		return GetSituationString(TipType.CAPTURE);
	}

	/// <summary>
	/// A general tip is in level range, lists no ids, has class, race and rarity NO or was already
	/// shown, and for LEVEL has no target text. showed does not exclude a tip here, so the same
	/// general tip can come up again. NO has no list and gives -1.
	/// </summary>
	public static int GetSituationString(TipType type) {
		if (!instance.tips.ContainsKey (type)) {
			return -1;
		}
		List<Tip> all = instance.tips [type].FindAll (delegate(Tip obj) {
			return (obj.startLevel == -1 || UserDataStorage.Level >= obj.startLevel) && (obj.endLevel == -1 || UserDataStorage.Level <= obj.endLevel) && obj.targetIDs.Count == 0 && (obj.targetClass == MonsterData.Class.NO || obj.showed) && (obj.targetRace == MonsterData.Race.NO || obj.showed) && (obj.targetRarity == MonsterData.Rarity.NO || obj.showed) && (type != TipType.LEVEL || string.IsNullOrEmpty (obj.targetString));
		});
		
		if (all.Count < 1) {
			return -1;
		}
		
		int index = UnityEngine.Random.Range (0, all.Count);
		all [index].showed = true;
		
		return all [index].id;
	}

	/// <summary>
	/// Case-insensitive; anything else, including the "-1" used for an empty cell, is NO.
	/// </summary>
	private static TipType getTypeByString (string str)
	{
		if (str.ToLower () == "level") {
			return TipType.LEVEL;
		} else if (str.ToLower () == "capture") {
			return TipType.CAPTURE;
		} else if(str.ToLower () == "premium_chest") {
			return TipType.PREMIUM_CHEST;
		} else {
			return TipType.NO;
		}
	}
}
