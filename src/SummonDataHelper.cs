/*
 * Holds summon lot records read from the XML table and answers lookups by lot id, window type,
 * resource and monster. SummonItems returns the base list unless PatchRequired reports that
 * patches apply. In that case it returns a merged list built from the base and each patch file in
 * GetPathcesToUse order, cached until ResetCache. Every public lookup goes through SummonItems, so
 * all of them see patched data. The lists are sorted by position, which decides which lot Find and
 * FindLast return.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SummonDataHelper : XMLHandler {
	private static SummonDataHelper instance;
	
	public SummonDataHelper(bool read_xml) : base() {
		_initPaths( "XLS/Items/Summon_Items.xlsx", "XML/Summon_Items", false);
		instance = this;
		
		if(read_xml) {
			ReadObjectsListFromXml();
		}
	}

	/// <summary>
	/// Drops only the merged list. Patch files already parsed stay in _patches, so the next
	/// SummonItems read re-merges without re-reading them; the base list and the static MonsterLots
	/// cache are left as they are.
	/// </summary>
	public static void ResetCache () {
		if (instance !=  null) {
			instance._patchedListCache = null;
		}
	}

	/// <summary>
	/// Maps a patch path to its parsed lots. It is created in GetPathcesToParce, which SummonItems
	/// calls before it adds or indexes entries.
	/// </summary>
	Dictionary<string, List<SummonData>> _patches;
	List<SummonData> _patchedListCache;
	private List<SummonData> _SummonItems;
	public static List<SummonData> SummonItems {
		get{
			// A null or empty base list is re-read. Re-reading does not clear _patchedListCache,
			// so a cached merge keeps being returned until ResetCache.
			if(instance._SummonItems == null || instance._SummonItems.Count == 0) {
				instance.ReadObjectsListFromXml();//for relaod
			}
			if (instance._patchedListCache != null) {
					return instance._patchedListCache;
			}
			if (instance.PatchRequired()) {
				List<string> toParce = instance.GetPathcesToParce();
				for (int i = 0; i < toParce.Count; i++) {
					List<SummonData> newPatch = instance.ReadFromXML(toParce[i]);
					instance._patches.Add(toParce[i], newPatch);
				}
				List<string> paths = instance.GetPathcesToUse();
				List<List<SummonData>> patches = new List<List<SummonData>>();
				foreach (string s in paths) {
					patches.Add(instance._patches[s]);
				}
				List<SummonData> patchedList =  instance.PatchList(instance._SummonItems, patches);
				patchedList.Sort(SortItemsFunction);
				instance._patchedListCache = patchedList;
				return patchedList;
					
			}
			return instance._SummonItems;
		}
		
	}
	
	public override void SaveToXML() {
		MyDataTable dt = Read_XLS( _xlsPath, "List_1" );
		WriteDataTableToXml(dt, _fullXmlPath);
	}
	
	public override void ReadObjectsListFromXml() {
		base.ReadObjectsListFromXml();
		_SummonItems = ReadFromXML();
	}
	
	private List<SummonData> ReadFromXML (string path = "")
	{
						
		List<XMLHandler.ColumnItem> mc = new List<XMLHandler.ColumnItem>();
		mc.Add( new XMLHandler.ColumnItem("id", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("position", typeof(string)));
		mc.Add( new XMLHandler.ColumnItem("color", typeof(string)));
		mc.Add( new XMLHandler.ColumnItem("monster_color", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("bg_color", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("frame", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("frame_color", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("sprite", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("summon_window_type", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("prefab", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("stand", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("cover_monsters", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("cover_multiplier", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("lot_gold", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("summon_count", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("prices", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("prev_price", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("resource_type", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("special_offer", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("essence_type", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("essence_sale", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("first_time", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("time", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("type", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("start_payment", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("end_payment", typeof(string)));
		mc.Add( new XMLHandler.ColumnItem("invisible", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("lock_max_rank", typeof(string) ));
		mc.Add(new XMLHandler.ColumnItem("lock_min_rank", typeof(string)));
		mc.Add(new XMLHandler.ColumnItem("lock_slot_id", typeof(string)));
		mc.Add(new XMLHandler.ColumnItem("lock_min_army_power", typeof(string)));
		mc.Add(new XMLHandler.ColumnItem("lock_max_army_power", typeof(string)));
		// Adds the rarity columns rar_i-j for i from 1 to 7 and j from 4 to 7, with i not above j.
		// That is four each for i from 1 to 4, then three, two and one, 22 in all, from rar_1-4 to
		// rar_7-7.
		for (int i = 1; i <= 7; i++ ) {
			for (int j = 4; j <= 7; j++) {
				if (i <= j) {
					mc.Add( new XMLHandler.ColumnItem("rar_"+i+"-"+j, typeof(string)));
				}
			}
		}

		mc.Add( new XMLHandler.ColumnItem("inborn_min", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("inborn_max", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("inborn_chance", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("megaevolve_chance", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("help_type", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("help_id", typeof(string) ));

		mc.Add( new XMLHandler.ColumnItem("increase_interval_min", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("increase_interval_max", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("increase_step", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("increase_time_modifier", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("elite_increase_interval_min", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("elite_increase_interval_max", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("elite_increase_step", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("elite_increase_time_modifier", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("force_allowed_monsters", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("force_forbidden_monsters", typeof(string) ));
		// path is passed through, so the base table and every patch file are read with this same
		// column layout.
		MyDataTable dt = _readXml(mc, false, string.Empty, false, path);

		List<SummonData> items_data = new List<SummonData>();
		for(int i=0; i<dt.Rows.Count; i++) {
			MyDataRow dr = dt.Rows[i];
			if( !string.IsNullOrEmpty( dr.ItemArray[0].ToString() ) ) {
				SummonData shots = new SummonData(dr);
				
				items_data.Add(shots);
			}
		}		
		// List.Sort is not stable, so lots with equal position may come out in any order.
		items_data.Sort(SortItemsFunction);
		return items_data;
	}

	/// <summary>
	/// -1 accepts every window type. Hidden lots and those whose IsActual is false are left out.
	/// </summary>
	public static List<SummonData> GetActualSummonItems(int summon_window_type = -1){
		return SummonItems.FindAll(delegate(SummonData s_data) {
			bool res = summon_window_type == -1 || s_data.summon_window_type == summon_window_type;
			return res && s_data.IsActual() && !s_data.invisible;
		});
	}

	public static SummonData GetSummonDataByID(int id) {
		return SummonItems.Find(delegate(SummonData s_data) {
			return s_data.lot_id == id;
		});
	}

	private static int SortItemsFunction(SummonData s_1, SummonData s_2) {
		if(s_1.position < s_2.position) return -1;
		if(s_1.position > s_2.position) return 1;
		return 0;
	}

	private static Dictionary<int, int> MonsterLots;
	/// <summary>
	/// Caches monster_id to lot_id across calls in a static dictionary. A cached lot is reused only
	/// while it can still be found and is actual; otherwise the entry is dropped. The actual,
	/// visible lots are then scanned in position order, and the first that CanGetMonster accepts is
	/// cached and returned. -1 is not cached, so a miss rescans next time.
	/// </summary>
	public static int GetMonsterLotID( MonsterData mon) {
		if(MonsterLots == null) {
			MonsterLots = new Dictionary<int, int>();
		}
		if(MonsterLots.ContainsKey(mon.monster_id)) {
			SummonData cachedLot = GetSummonDataByID( MonsterLots[mon.monster_id] );
			if(cachedLot == null || !cachedLot.IsActual()) {
				MonsterLots.Remove(mon.monster_id);
			} else {
				return MonsterLots[mon.monster_id];
			}
		}
		List<SummonData> AllSummons = GetActualSummonItems();
		foreach( SummonData sDat in AllSummons ) {
			if(sDat.CanGetMonster( mon )) {
				MonsterLots.Add(mon.monster_id, sDat.lot_id);
				return sDat.lot_id;
			}
		}
		return -1;
	}

	/// <summary>
	/// ESSENCE without findBoth searches by resource_type only. Any other type without findBoth
	/// searches only lots whose essence sale uses that resource. findBoth searches by resource_type
	/// first and falls back to the essence-sale search when nothing fits. FindLast picks the match
	/// with the highest position, checkForActual also demands IsActual and visibility, and the
	/// result is -1 when nothing fits.
	/// </summary>
	public static int GetFirstLotIdByResourceType( ResourceType type, bool checkForActual = false, bool findBoth = false ) {
		SummonData sAct = null;
		if( type == ResourceType.ESSENCE || findBoth) {
			sAct = SummonItems.FindLast(delegate(SummonData x) {
				return x.resource_type == type && (!checkForActual || (x.IsActual() && !x.invisible));
			});
		}
		if(type != ResourceType.ESSENCE && !findBoth || (findBoth && sAct == null) ) {
			sAct = SummonItems.FindLast(delegate(SummonData x) {
				return x.hasEssenceSale && x.essenceSaleResource == type && (!checkForActual || (x.IsActual() && !x.invisible));
			});
		}
		
		int res = -1;
		
		if( sAct != null ) {
			res = sAct.lot_id;
		}
		
		return res;
	}

	/// <summary>
	/// Unlike GetFirstLotIdByResourceType, this takes the first match (the lowest position) and
	/// always requires the lot to be actual and visible. It returns null when none fits.
	/// </summary>
	public static SummonData GetSummonDataWithEssenceSale(ResourceType type) {
		return SummonItems.Find( delegate(SummonData s_data) {
				return s_data.hasEssenceSale && s_data.essenceSaleResource == type && s_data.IsActual() && !s_data.invisible;
		});
	}

	/// <summary>
	/// Same lot_id match as GetSummonDataByID; null when absent, and the first in position order on
	/// duplicates.
	/// </summary>
	public static SummonData GetSummonLotById(int lot_id) {
		return SummonItems.Find(delegate(SummonData x) {
			return x.lot_id == lot_id;
		});
	}
	
	/// <summary>
	/// Returns the paths in use that have not been parsed yet, so each patch file is read once per
	/// instance.
	/// </summary>
	private List<string> GetPathcesToParce() {
		if (_patches == null) {
				_patches = new Dictionary<string, List<SummonData>>();
		}
		
		return GetPathcesToUse().FindAll(x=> (!_patches.ContainsKey(x)));
	}
	
	/// <summary>
	/// Base lots whose lot_id appears in any patch are removed. Then each patch adds the lots whose
	/// lot_id is not yet in the result, so for an id found in two patches the earlier one wins.
	/// Example: base {1,2,3}, patch A {2,4} and patch B {2,5} give 1 and 3 from base, 2 and 4 from
	/// A, and 5 from B.
	/// </summary>
	private List<SummonData> PatchList(List<SummonData> toPatch, List<List<SummonData>> pathces ) {
		
		List<SummonData> patchedList = toPatch.FindAll(x =>  pathces.Find(y =>  y.Find(z => z.lot_id == x.lot_id)!= null) == null);

		foreach (List<SummonData> dataList in pathces) {
			patchedList.AddRange(dataList.FindAll(x => patchedList.Find(y=>y.lot_id == x.lot_id) == null));
		}
		return patchedList;
	}
}
