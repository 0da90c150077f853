using System;
using System.Collections.Generic;

/// <summary>
/// A chest on a level with one reward; its state lives in a ChestSaveData.
/// </summary>
public class ChestData
{
	protected ChestSaveData _saveData;
	public LevelReward reward;

	public ChestData()
	{
		_saveData = new ChestSaveData();
	}

	public ChestData(string id, int rewQty, string rewStrId)
	{
		_saveData = new ChestSaveData();
		this.id = id;
		this.rewQty = rewQty;
		rewId = rewStrId;
		reward = new LevelReward(rewQty, rewStrId, false);
	}

	public virtual string id
	{
		get { return _saveData.id; }
		set { _saveData.id = value; }
	}

	public string rewId
	{
		get { return _saveData.rewId; }
		set { _saveData.rewId = value; }
	}

	public int rewQty
	{
		get { return _saveData.rewQty; }
		set { _saveData.rewQty = value; }
	}

	public virtual string sprite { get { return "chest_lock"; } }
	public virtual string bigSprite { get { return "chest_big_lock"; } }
	public virtual string openedSprite { get { return "chest_open"; } }
	public virtual string bigOpenedSprite { get { return "chest_big_open"; } }

	public virtual ChestSaveData GetSaveData()
	{
		return _saveData;
	}

	public virtual void ApplySaveData(ChestSaveData save)
	{
		_saveData = save;
		reward = string.IsNullOrEmpty(save.rewId) ? null : new LevelReward(save.rewQty, save.rewId, false);
	}
}

/// <summary>
/// Saved state of a chest: its id and reward.
/// </summary>
[Serializable]
public class ChestSaveData
{
	public string id;
	public string rewId;
	public int rewQty;
}

/// <summary>
/// A premium chest: bought for gems (free from freeLevel on), it gives one of its rewards by chance.
/// Its id is "pN_level_sector_location_level".
/// </summary>
public class PremiumChestData : ChestData
{
	[Serializable]
	public class PremiumRewardItem
	{
		public LevelReward reward { get; set; }
		public float chance { get; set; }
	}

	PremiumChestSaveData PremiumSave { get { return (PremiumChestSaveData)_saveData; } }

	public PremiumChestData()
	{
		_saveData = new PremiumChestSaveData { premiumRewards = new PremiumRewardItem[0] };
	}

	public int price
	{
		get { return UserDataStorage.Level >= freeLevel ? 0 : PremiumSave.price; }
		set { PremiumSave.price = value; }
	}

	public int freeLevel
	{
		get { return PremiumSave.freeLevel; }
		set { PremiumSave.freeLevel = value; }
	}

	public List<PremiumRewardItem> premiumRewards
	{
		get { return new List<PremiumRewardItem>(PremiumSave.premiumRewards ?? new PremiumRewardItem[0]); }
	}

	public void AddReward(PremiumRewardItem item)
	{
		List<PremiumRewardItem> items = premiumRewards;
		items.Add(item);
		PremiumSave.premiumRewards = items.ToArray();
	}

	public override ChestSaveData GetSaveData()
	{
		return _saveData;
	}

	public override void ApplySaveData(ChestSaveData save)
	{
		PremiumChestSaveData premium = save as PremiumChestSaveData;
		_saveData = premium ?? new PremiumChestSaveData { id = save.id, premiumRewards = new PremiumRewardItem[0] };
	}

	public MapLevelDataObscured GetMapLevelDataFromId()
	{
		string[] parts = id.Split('_');
		return new MapLevelDataObscured(int.Parse(parts[2]), int.Parse(parts[3]), int.Parse(parts[4]), "Level", "Sector");
	}
}

/// <summary>
/// Saved state of a premium chest: price, free level and the rewards with their chances.
/// </summary>
[Serializable]
public class PremiumChestSaveData : ChestSaveData
{
	public int price;
	public int freeLevel;
	public PremiumChestData.PremiumRewardItem[] premiumRewards;
}
