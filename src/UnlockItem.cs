using System;
using System.Collections.Generic;

/// <summary>
/// What the player gets on reaching a rank (level): an army slot, a reserve column, friend slots,
/// more energy, a reward, or items unlocked or upgraded. id holds the count (energy cap, friend
/// slots) or the slot number; price is what an army slot costs.
/// </summary>
public class UnlockItem
{
	public enum UnlockType { NONE, ARMY_SLOT, FRIENDS_SLOT, RESERVE_COLUMN, REWARD, MAX_ENERGY, UNLOCK_ITEM, UPGRADE_ITEM, MAX_FRIENDS_COUNT }

	public UnlockType type;
	public int id;
	public int level;
	public float price;
	public float prev_price;
	public LevelReward reward;
	public List<ItemData> unlockItems = new List<ItemData>();

	public UnlockItem(MyDataRow row)
	{
		string items = string.Empty;
		for (int i = 0; i < row.ItemArray.Length; i++)
		{
			string v = row.ItemArray[i] != null ? row.ItemArray[i].ToString().Trim() : string.Empty;
			if (v == string.Empty) continue;
			switch (row.Columns[i])
			{
				case "type": Enum.TryParse(v, true, out type); break;
				case "unlock_items": items = v; break;
				case "id": id = int.Parse(v); break;
				case "level": level = int.Parse(v); break;
				case "price": price = MyUtil.ValueToFloat(v); break;
				case "prev_price": prev_price = MyUtil.ValueToFloat(v); break;
			}
		}
		if (type == UnlockType.REWARD)
			reward = new LevelReward(items, id);
		else
			foreach (string name in items.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				unlockItems.Add(ItemsDataHelper.GetItemByNameId(name.Trim()));
	}

	public int GetRewardQty()
	{
		switch (type)
		{
			case UnlockType.REWARD: return reward.quantity;
			case UnlockType.RESERVE_COLUMN: return Constants.ITEMS_IN_COLUMN;
			case UnlockType.MAX_ENERGY:
			case UnlockType.MAX_FRIENDS_COUNT: return id;
			default: return 0;
		}
	}

	string Key { get { return "#unlock_" + type.ToString().ToLower(); } }

	public string Description()
	{
		return Localization.instance.Get(Key + "_descr").Replace("%val%", GetRewardQty().ToString());
	}

	public string Tip()
	{
		return Localization.instance.Get(Key + "_tip").Replace("%val%", GetRewardQty().ToString());
	}

	public string GetSpriteName()
	{
		if (type == UnlockType.REWARD) return reward.GetInterfaceSpriteByType();
		if (unlockItems.Count > 0) return unlockItems[0].image;
		return "unlock_" + type.ToString().ToLower();
	}
}
