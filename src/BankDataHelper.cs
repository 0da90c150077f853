/*
 * Loads bank item rows from XML into BankItemData objects sorted by position and serves them
 * through static members backed by the most recently constructed instance. BankItems reads the
 * base list lazily. When PatchRequired reports patches, it parses each patch file not yet seen,
 * merges the patches to use over the base list by id, re-sorts the result and caches it until
 * ResetCache. Lookup helpers search that list. GetVisibleBankItems filters buyable visible items,
 * resolves upgrade chains against the player's active tickets and caps the result at six. A
 * BankDataHelper must be constructed first, because every static member except ResetCache
 * dereferences instance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class BankDataHelper : XMLHandler
{
	/// <summary>
	/// Overwritten by each constructor call, so the last instance built backs all static members.
	/// </summary>
	private static BankDataHelper instance;
	/// <summary>
	/// Maps a patch file path to its parsed items. It is created lazily in GetPathcesToParce and is
	/// not cleared by ResetCache, so each patch file is parsed once per instance.
	/// </summary>
	private Dictionary<string, List<BankItemData>> _patches;
	/// <summary>
	/// Merged and sorted list from the last patch pass; null means the next BankItems read rebuilds
	/// it.
	/// </summary>
	private List<BankItemData> _bankItemsCache;

	public BankDataHelper(bool read_xml)
	{
		_initPaths(
			xls_path : "XLS/Items/Bank_Items.xlsx",
			xml_file_name : "XML/Bank_Items",
			isPatch : false);

		instance = this;

		// With read_xml false, the base list is read on the first BankItems access instead.
		if(read_xml) ReadObjectsListFromXml();
	}

	public static void ResetCache()
	{
		if (instance != null)
		{
			// Only the merged list is dropped; _BankItems and the parsed patches stay, so the next
			// read re-merges without re-reading files already in _patches.
			instance._bankItemsCache = null;
		}
	}

	private List<BankItemData> _BankItems;
	public static List<BankItemData> BankItems
	{
		get
		{
			if(instance._BankItems == null)
			{
				instance._BankItems = instance.ReadFromXML();
			}

			// The cache is checked only after the base list exists, and it wins over any change in
			// which patches apply until ResetCache runs.
			if(instance._bankItemsCache != null)
				return instance._bankItemsCache;

			if(instance.PatchRequired())
			{
				List<string> list = instance.GetPathcesToParce();

				for(int i = 0; i < list.Count; ++i)
				{
					List<BankItemData> path_list = instance.ReadFromXML(list[i]);
					// GetPathcesToParce returns only paths absent from _patches, so each file read
					// here gets a new dictionary key.
					instance._patches.Add(list[i], path_list);
				}

				list = instance.GetPathcesToUse();
				
				// Patches are gathered in GetPathcesToUse order; PatchList lets an earlier patch
				// win when two patches carry the same id.
				List<List<BankItemData>> patches = new List<List<BankItemData>>();
				foreach (string path in list)
				{
					patches.Add(instance._patches[path]);
				}

				List<BankItemData> patched_list = instance.PatchList(instance._BankItems, patches);

				// PatchList appends patch items after the kept base items, so this sort restores
				// position order.
				patched_list.Sort(SortItemsFunction);

				instance._bankItemsCache = patched_list;

				return patched_list;
			}
			else
			{
				// Without patches, the base list itself is returned and nothing is cached.
				return instance._BankItems;
			}
		}
	}

	public override void SaveToXML ()
	{
		// Converts sheet "List_1" of the spreadsheet into the XML file that ReadFromXML later
		// parses.
		MyDataTable table = Read_XLS(_xlsPath, "List_1");

		WriteDataTableToXml(table, _fullXmlPath);
	}

	public override void ReadObjectsListFromXml ()
	{
		base.ReadObjectsListFromXml ();
		_BankItems = ReadFromXML();
	}

	private List<BankItemData> ReadFromXML(string path = "")
	{	
		List<ColumnItem> headers = new List<ColumnItem>()
		{
			new ColumnItem("id", typeof(string)),
			new ColumnItem("position", typeof(string)),
			new ColumnItem("name", typeof(string)),
			new ColumnItem("type", typeof(string)),
			new ColumnItem("count", typeof(string)),
            new ColumnItem("lucky_gem_multiplier", typeof(string)),
			new ColumnItem("price", typeof(string)),
			new ColumnItem("bonus_item", typeof(string)),
            new ColumnItem("one_time", typeof(string)),
			new ColumnItem("invisible", typeof(string)),
			new ColumnItem("frame_sprite", typeof(string)),
			new ColumnItem("image_sprite", typeof(string)),
			new ColumnItem("frame_color", typeof(string)),
			new ColumnItem("back_1_color", typeof(string)),
			new ColumnItem("back_2_color", typeof(string)),
			new ColumnItem("back_3_color", typeof(string)),
			new ColumnItem("prev_id", typeof(string)),
			new ColumnItem("is_action", typeof(string)),
			new ColumnItem("prev_price", typeof(string)),
			new ColumnItem("prev_count", typeof(string)),
			new ColumnItem("show_after_buy", typeof(string)),
			new ColumnItem("best_selling", typeof(string)),
			new ColumnItem("start_payment", typeof(string)),
			new ColumnItem("end_payment", typeof(string)),
			new ColumnItem("time", typeof(string)),
			new ColumnItem("ok_price", typeof(string)),
			new ColumnItem("days", typeof(string)),
			new ColumnItem("bonus_item_name_to_show", typeof(string)),
			new ColumnItem("prev_lot_lock", typeof(string)),
			new ColumnItem("upgrade_to_lot", typeof(string)),
			new ColumnItem("boosts", typeof(string))
		};

		// path is empty for the base file; BankItems passes a patch path when reading patches.
		MyDataTable table = _readXml(headers, false, "", false, path);
		List<BankItemData> lList = new List<BankItemData>();
		
		foreach(MyDataRow row in table.Rows)
		{
			// A row with an empty first column (id) is treated as a comment line and skipped.
			bool is_comment = string.IsNullOrEmpty(row.ItemArray[0].ToString());

			if(is_comment) continue;

			BankItemData item = new BankItemData(row);
			lList.Add(item);
		}

		// List.Sort is not stable, so items that share a position may come out in any order.
		lList.Sort(SortItemsFunction);

		return lList;
	}

	public static BankItemData GetBankItemById(int id)
	{
		BankItemData item = BankItems.Find((BankItemData bankItem) => bankItem.id == id);

		// Callers get item.Clone() rather than the entry held in the shared list.
		return item != null ? item.Clone() : null;
	}

	public static bool ExistTicketByName(string itemName)
	{
		BankItemData item = BankItems.Find((BankItemData x) => x.name == itemName);
		// days above 1 marks a multi-day ticket; a matching item with days 1 or less gives false,
		// the same cut GetVisibleBankItems uses.
		return item != null && item.days > 1;
	}

	public static BankItemData GetBankItemByName(string itemName)
	{
		// Only the empty string returns early; null goes on to Find and can match an item whose
		// name is null.
		if(itemName == string.Empty) return null;

		BankItemData item = BankItems.Find((BankItemData x) => x.name == itemName);

		return item != null ? item.Clone() : null;
	}

	public static float PricePerOne(ResourceType r_type)
	{
		BankItemData itemForOne = null;

		foreach(BankItemData item_data in BankItems)
		{
			if(item_data.type == r_type)
			{
				// Keeps the cheapest item of the type, with the first one winning a tie. For
				// example, price 100 and count 50 give 2. If no item has the type, itemForOne
				// stays null and the division throws NullReferenceException.
				if(itemForOne == null || itemForOne.price > item_data.price)
				{
					itemForOne = item_data;
				}
			}
		}

		return itemForOne.price / itemForOne.count;
	}

	public static List<BankItemData> GetVisibleBankItems()
	{
		List<BankItemData> actual = ActualBankItems();

		List<DailyTicketXml> active_tickets = UserDataBankModule.GetActiveTickets();
		List<int> lockedLots = new List<int>();
		List<int> unlockedLots = new List<int>();

		// For each owned ticket, its item is hidden, its id is marked unlocked, and its upgrade
		// target, if any, is marked locked.
		foreach(DailyTicketXml ticket in  active_tickets)
		{
			BankItemData data = GetBankItemByName(ticket.product_id);

			if (data.upgradeToLot != -1)
				lockedLots.Add(data.upgradeToLot);

			unlockedLots.Add(data.id);

			actual = actual.FindAll((BankItemData x) => x.id != data.id);
		}

		foreach(BankItemData bankItem in actual)
		{
			// Only multi-day tickets count here. A ticket that no remaining item upgrades into is
			// a chain head, so its upgrade target is locked and stays hidden until the head is
			// bought.
			if (bankItem.days <= 1) continue;
			var inputList = actual.Find((x) => x.upgradeToLot == bankItem.id);

			if(bankItem.upgradeToLot != -1 && inputList == null)
			{
				lockedLots.Add(bankItem.upgradeToLot);
			}
		}
		
		// Passes repeat until nothing changes. The backward index keeps Remove from skipping
		// unvisited items. Example: owned A upgrades to B and B upgrades to C. Start with locked
		// {B} and unlocked {A}. B is removed and passes its lock to C, then C is removed. An item
		// that upgrades into A takes over A's unlock and is removed as well.
		while(true)
		{
			bool isModified = false;

			for(int i = actual.Count - 1; i > -1; i--)		
			{
				BankItemData bankItem = actual[i];

				if(lockedLots.Contains(bankItem.id) && unlockedLots.Contains(bankItem.upgradeToLot))
				{
					lockedLots.Remove(bankItem.id);
					unlockedLots.Remove(bankItem.upgradeToLot);
					actual.Remove(bankItem);
					isModified = true;
				}
				else if(lockedLots.Contains(bankItem.id))
				{
					if(bankItem.upgradeToLot != -1)
					{
						lockedLots.Add(bankItem.upgradeToLot);
					}

					lockedLots.Remove(bankItem.id);
					
					actual.Remove(bankItem);

					isModified = true;
				}
				else if(unlockedLots.Contains(bankItem.upgradeToLot))
				{
					unlockedLots.Add(bankItem.id);
					unlockedLots.Remove(bankItem.upgradeToLot);
					
					actual.Remove(bankItem);

					isModified = true;
				}
			}
			
			if(!isModified)
				break;
		}

		// Applied after position sorting, so the six lowest positions are kept.
		if(actual.Count > 6)
			actual = actual.GetRange(0, 6);

		return actual;
	}

	public static List<BankItemData> ActualBankItems()
	{
		// FindAll returns a new list, so GetVisibleBankItems can remove entries without touching
		// BankItems.
		List<BankItemData> data = BankItems.FindAll((BankItemData b_data) => b_data.CanBuy() && !b_data.invisible);

		return data;
	}

	private static int SortItemsFunction(BankItemData b_1, BankItemData b_2)
	{
		if(b_1.position < b_2.position)
		{
			return -1;
		}
		else if(b_1.position > b_2.position)
		{
			return 1;
		}
		else
		{
			return 0;
		}
	}

	private List<string> GetPathcesToParce()
	{
		if(_patches == null)
		{
			_patches = new Dictionary<string, List<BankItemData>>();
		}
		
		// Returns the paths in use that have not been parsed yet, in GetPathcesToUse order.
		return GetPathcesToUse().FindAll(x => !_patches.ContainsKey(x));
	}
	
	private List<BankItemData> PatchList(
		List<BankItemData> toPatch,
		List<List<BankItemData>> pathces)
	{
		// Keeps base items whose id appears in no patch, then appends each patch's items whose id
		// is not yet present. Example: base {1,2}, patch1 {2,3} and patch2 {3,4} give {1}, then
		// {1,2,3}, then {1,2,3,4}, with 3 taken from patch1. Each FindAll completes before its
		// AddRange, so ids repeated inside a single patch are all added.
		List<BankItemData> patchedList = toPatch.FindAll(
			x => pathces.Find(
				y => 
				y.Find(
					z => 
					z.id == x.id) != null) == null);
		
		foreach(List<BankItemData> list in pathces)
		{
			patchedList.AddRange(list.FindAll(
				x => patchedList.Find(
					y => y.id == x.id) == null));
		}

		return patchedList;
	}
}
