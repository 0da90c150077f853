/*
 * Loads the item table from XML and serves it through static lookups, merged with patch tables
 * when patches apply. CheckForPatch asks GetPathcesToUse which patch paths apply and reads each
 * patch table only once into _patches. It also caches one merged list per distinct set of paths in
 * _patchedLists. AllItemsList returns the merged list for _curPatchList when that list is
 * non-empty, and the base list otherwise. After a patch switch, CheckForPatch reloads user item
 * data and refreshes battle items during a battle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ItemsDataHelper:XMLHandler
{
	private static ItemsDataHelper instance;

	/// <summary>
	/// Maps a patch path to the items read from that path's XML, so each patch file is parsed at
	/// most once.
	/// </summary>
	private Dictionary<string, List<ItemData>> _patches;
	/// <summary>
	/// Each entry pairs a set of patch paths with the merged item list built for exactly that set.
	/// </summary>
	private List<KeyValuePair< List<string>, List<ItemData> > > _patchedLists;
    private List<string> _curPatchList;
    private List<ItemData> _AllItemsList;

	public ItemsDataHelper(bool read_xml)
	{
		_initPaths("XLS/Items/Items.xlsx", "XML/Items");
		instance = this;
		if(read_xml)
			ReadObjectsListFromXml();
	}

	public static List<ItemData> AllItemsList
	{
		get
		{
			if(instance._AllItemsList == null)
			{
				instance._AllItemsList = instance.ReadFromXML();
				// The first load also applies any patches that are already due.
				CheckForPatch();
			}			
			if (instance._curPatchList != null && instance._curPatchList.Count > 0) {
				// The lookup compares by reference. It works because CheckForPatch always sets
				// _curPatchList to the same list object stored as a key.
				return instance._patchedLists.Find(x => x.Key == instance._curPatchList).Value;
			}
			else {
				return instance._AllItemsList;
			}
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
		_AllItemsList = ReadFromXML();
		CheckForPatch();
	}

	private List<ItemData> ReadFromXML(string path = "")
	{
		List<ColumnItem> columns = new List<ColumnItem>();	
		
		ColumnItem column1 = new ColumnItem("id", typeof(string));
	    ColumnItem column2 = new ColumnItem("sort_id", typeof(string));
		ColumnItem column3 = new ColumnItem("type", typeof(string));
		ColumnItem column4 = new ColumnItem("target", typeof(string));
	    ColumnItem column5 = new ColumnItem("value", typeof(string));
		ColumnItem column6 = new ColumnItem("parameter", typeof(string));
		ColumnItem column7 = new ColumnItem("price", typeof(string));
		ColumnItem column8 = new ColumnItem("big_price", typeof(string));
		ColumnItem column9 = new ColumnItem("image", typeof(string));
		ColumnItem column10 = new ColumnItem("item_name", typeof(string));
		ColumnItem column11 = new ColumnItem("start_count", typeof(string));
		ColumnItem column12 = new ColumnItem("start_count_gold", typeof(string));
		ColumnItem column13 = new ColumnItem("item_image1", typeof(string));
		ColumnItem column14 = new ColumnItem("item_image2", typeof(string));
		ColumnItem column15 = new ColumnItem("item_image3", typeof(string));
		ColumnItem column16 = new ColumnItem("prev_small_price", typeof(string));
		ColumnItem column17 = new ColumnItem("prev_big_price", typeof(string));
		ColumnItem column18 = new ColumnItem("unlock_level", typeof(string));
		ColumnItem column19 = new ColumnItem("standart_position", typeof(string));
		ColumnItem column20 = new ColumnItem("available_in_battle", typeof(string));

		columns.Add(column1);
		columns.Add(column2);
		columns.Add(column3);
		columns.Add(column4);
		columns.Add(column5);
		columns.Add(column6);
		columns.Add(column7);
		columns.Add(column8);
		columns.Add(column9);
		columns.Add(column10);
		columns.Add(column11);
		columns.Add(column12);
		columns.Add(column13);
		columns.Add(column14);
		columns.Add(column15);
		columns.Add(column16);
		columns.Add(column17);
		columns.Add(column18);
		columns.Add(column19);

		columns.Add(column20);

		// The path is empty for the base table and a patch path when CheckForPatch reads a patch
		// table.
		MyDataTable myDataTable = _readXml(columns, false, "", false, path);
		List<ItemData> list = new List<ItemData>();
		for(int i = 0; i < myDataTable.Rows.Count; i++)
		{
			MyDataRow dataRow = myDataTable.Rows[i];

			if (!string.IsNullOrEmpty(dataRow.ItemArray[0].ToString())) {
				ItemData data = new ItemData(dataRow);
				list.Add(data);
			}
		}

		return list;
	}

	//----------------------------------------------------------------------------------------------------------------------
	// returns itemData only if there is specific item in ItemsList, otherwise returns null 

	public static ItemData GetItemDataById(int item_id)
	{
		ItemData item_data = null;

		ItemData found_item = AllItemsList.Find(delegate(ItemData item) {
			return item.item_id == item_id;
		});
		
		if (found_item != null) {
			// Callers get the result of Clone on the match rather than the cached entry; a missing
			// id logs an error and returns null.
			item_data = found_item.Clone();
		} else {
			Debug.LogError("ItemsDataHelper. No such Item wiht id == " + item_id);
		}
		
		return item_data;
	}

	public static ItemData GetItemDataByName(string item_name)
	{
		ItemData item_data = null;
		for (int i = 0; i < AllItemsList.Count; i++) {
			if (AllItemsList[i].item_name_id == item_name) {
				item_data = AllItemsList[i];
				break;
			}
		}

		return item_data == null ? null : item_data.Clone();
	}

	public static ItemData GetItemByNameId(string nameId)
	{
		// Unlike the two lookups above, this returns the last match, and it returns the list's own
		// entry without Clone.
		ItemData data = AllItemsList.FindLast(x => x.item_name_id == nameId);
		return data;
	}

	public static List<ItemData> GetUnlockItemInLevel(int level)
	{
		List<ItemData> list  = new List<ItemData>();
		list = AllItemsList.FindAll(obj => obj.unlock_level == level);
		return list;
	}

	//----------------------------------------------------------------------------------------------------------------------
	// Patch Manager
	//----------------------------------------------------------------------------------------------------------------------
	public static void CheckForPatch()
	{
		if (instance.IsPatchRequired())
		{
			if (instance._patchedLists == null) {
				instance._patchedLists = new List<KeyValuePair<List<string>, List<ItemData>>>();
			}
			
			if (instance._patches == null) {
				instance._patches = new Dictionary<string, List<ItemData>>();
			}
			
			List<string> pathes = instance.GetPathcesToUse();
			instance._curPatchList = pathes;
			// Matches a cached entry whose paths form the same set as the current ones, in any
			// order; for example, [a, b] matches a stored [b, a].
			var item = instance._patchedLists.Find(x => x.Key.Count == instance._curPatchList.Count &&
			                                            x.Key.FindAll(y => instance._curPatchList.Contains(y)).Count == x.Key.Count);
			// A failed Find returns a default KeyValuePair, whose Key is null.
			if (item.Key == null) {
				List<List<ItemData>> itemDatas = new List<List<ItemData>>();
				foreach (var patch in instance._curPatchList) {
					if (instance._patches.ContainsKey(patch)) {
						itemDatas.Add(instance._patches[patch]);
					}
					else {
						List<ItemData> tempItemData = instance.ReadFromXML(patch);
						instance._patches.Add(patch, tempItemData);
						itemDatas.Add(tempItemData);
					}
				}
				// The new key is _curPatchList itself, which keeps the reference match in
				// AllItemsList valid.
				instance._patchedLists.Add(new KeyValuePair<List<string>, List<ItemData>>(instance._curPatchList, instance.InjectPatchesToList(instance._AllItemsList, itemDatas)));
			}
			else {
				// Reusing the stored key object instead of the freshly fetched list is what lets
				// AllItemsList find the entry by reference.
				instance._curPatchList = item.Key;
			}
			
			// Runs after every patch switch, whether the merged list was new or cached.
			UserDataStorage.ReloadItems();
			if (FieldController.inField && BattleItemsController.instance != null) {
				BattleItemsController.instance.UpdateBattleItems();
			}
		}

	}

	public bool IsPatchRequired()
	{
        if (_curPatchList == null) {
            // An empty list stands for no patches applied, so an empty wanted set is not seen as a
            // change on the first check.
            _curPatchList = new List<string>();
        }
		List<string> patchList = GetPathcesToUse();
		// A patch is required when the wanted path set differs from the applied one, judged by
		// equal counts and by every applied path being wanted.
		return !(patchList.Count == _curPatchList.Count && 
		       _curPatchList.FindAll(x => patchList.Contains(x)).Count == patchList.Count);
	}

	private List<ItemData> InjectPatchesToList(List<ItemData> items, List<List<ItemData>> patches) {

		List<ItemData> result = new List<ItemData>();

		//logic to add items

		foreach (var list in patches) {
			foreach (ItemData item in list) {
				if (result.Find(x => x.item_id == item.item_id) == null) {
					result.Add(item);
				}
			}
		}

		//logic to add original item if not in patches
		foreach (ItemData item in items) {
			if (result.Find(x => x.item_id == item.item_id) == null) {
				result.Add(item);
			}
		}

		return result;
	}
}
