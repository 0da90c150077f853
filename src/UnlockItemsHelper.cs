/*
 * Loads unlock entries from XML, then answers lookups by type and id, by exact level, and for the
 * friend and energy caps reached by a level. The static methods go through the instance stored by
 * the constructor, and UnlockItems reparses whenever the cached list is null or empty. Army slot
 * lookups consult UnlockTilesDataHelper to see whether any free tile is left.
 */
using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

public class UnlockItemsHelper : XMLHandler
{
	private static UnlockItemsHelper instance;
	
	public UnlockItemsHelper(bool read_xml) 
	{
		_initPaths("XLS/Player/Unlock_Items.xlsx", "XML/Unlock_Items", path_in_streaming_assets: false);
		instance = this;
		if (read_xml)
		{
			ReadObjectsListFromXml();
		}
	}

	private List<UnlockItem> _UnlockItems;
	private List<UnlockItem> UnlockItems 
	{ 
		get 
		{
			// An empty list also triggers a reload, so a file with no usable rows is parsed again
			// on every access.
			if (_UnlockItems == null || _UnlockItems.Count == 0)
			{
				ReadObjectsListFromXml();
			}
			return _UnlockItems; 
		} 
	}

	public override void SaveToXML()
	{
		MyDataTable data_table = Read_XLS(_xlsPath, "List_1");
		WriteDataTableToXml(data_table, _fullXmlPath);
	}

	public override void ReadObjectsListFromXml()
	{
		base.ReadObjectsListFromXml();
		_UnlockItems = ReadFromXML();
	}

	private List<UnlockItem> ReadFromXML()
	{
		List<ColumnItem> columns = new List<ColumnItem>();
		columns.Add (new ColumnItem ("type", typeof(string)));
		columns.Add (new ColumnItem ("unlock_items", typeof(string)));
		columns.Add (new ColumnItem ("id", typeof(string)));
		columns.Add (new ColumnItem ("price", typeof(string)));
        columns.Add (new ColumnItem ("prev_price", typeof(string)));
        columns.Add (new ColumnItem ("level", typeof(string)));
		
		MyDataTable data_table = _readXml(columns, false);
		
		List<UnlockItem> result = new List<UnlockItem>();
		
		for (int i = 0; i < data_table.Rows.Count; i++)
		{
			MyDataRow row = data_table.Rows[i];
			// Rows with an empty first cell are skipped.
			string item_type = row.ItemArray[0].ToString();
			if (!string.IsNullOrEmpty(item_type))
			{
				UnlockItem data = new UnlockItem(row);
				result.Add(data);
			}		
		}
		
		return result;
	}

    /// <summary>
    /// Returns null when no entry has both the type and the id.
    /// </summary>
    public static UnlockItem GetUnlockItem(UnlockItem.UnlockType _type, int _id)
    {
        return instance.UnlockItems.Find(obj => obj.type == _type && obj.id == _id);
    }

    /// <summary>
    /// Takes the first entry for the exact level. For ARMY_SLOT, Vector2.zero from
    /// GetUnlockTileById means both candidate tiles are already in the army; only when
    /// withoutReplacement is false is the entry then swapped for the first REWARD entry paying
    /// GEMS, which is null if there is none.
    /// </summary>
    public static UnlockItem GetUnlockItemForLevel(int level, bool withoutReplacement = true)
    {
        UnlockItem item = instance.UnlockItems.Find(obj => obj.level == level);

        if (item == null)
            return item;

        if (item.type == UnlockItem.UnlockType.ARMY_SLOT)
        {
            Vector2 pos = UnlockTilesDataHelper.GetUnlockTileById(item.id, UserDataStorage.ArmyTiles);
            if (pos == Vector2.zero && !withoutReplacement)
            {
                item = instance.UnlockItems.Find(obj => obj.type == UnlockItem.UnlockType.REWARD &&
                                                        obj.reward.Type == LevelReward.RewardType.GEMS);
            }
        }

        return item;
    }

    /// <summary>
    /// For MAX_FRIENDS_COUNT entries the id field holds the count. The result is the largest such
    /// id at or below the level, never less than START_FRIENDS_COUNT: with a start value of 5 and
    /// entries (level 3, id 10) and (level 7, id 15), level 5 gives 10.
    /// </summary>
    public static int GetMaxFriendsCountForPrevLevel(int level)
    {
        int maxCount = Constants.START_FRIENDS_COUNT;
        int tempLevel = 0;
        foreach (var item in instance.UnlockItems)
        {
            if (item.type == UnlockItem.UnlockType.MAX_FRIENDS_COUNT && item.level <= level)
            {
                tempLevel = Mathf.Max(tempLevel, item.level);
                maxCount = Mathf.Max(maxCount, item.id);
            }
        }

        return maxCount;
    }

    /// <summary>
    /// Uses the same rule for MAX_ENERGY entries, with START_ENERGY as the floor, so the result
    /// never drops when a lower entry appears later in the list.
    /// </summary>
    public static int GetMaxEnergyForPrevLevel(int level)
    {
        int maxCount = Constants.START_ENERGY;
        int tempLevel = 0;
        foreach (var item in instance.UnlockItems)
        {
            if (item.type == UnlockItem.UnlockType.MAX_ENERGY && item.level <= level)
            {
                tempLevel = Mathf.Max(tempLevel, item.level);
                maxCount = Mathf.Max(maxCount, item.id);
            }
        }

        return maxCount;
    }

}
