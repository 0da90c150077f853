using System;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Plain form of an item's per-player state. ItemSaveDataObscured is its runtime counterpart, and
/// the two convert implicitly in both directions.
/// </summary>
[Serializable]
public class ItemSaveData
{
    /// <summary>
    /// Defaults: locked, a buy multiplier of 1, and battlePlace -1, meaning no slot.
    /// </summary>
    public ItemSaveData()
    {
        isUnlocked = false;
        buyMultiplier = 1;
        battlePlace = -1;
    }
    public int item_id { get; set; } //static id заклинания
    public int count { get; set; } //доступное кол-во
    public bool isUnlocked { get; set; } //разблокировано ли заклинание
    public int buyMultiplier { get; set; } //множитель покупаемого за раз кол-ва и, соответственно, цены
    public int battlePlace { get; set; } //место в катапульте для заклинания
    public int gemsSpentOnItem { get; set; }

	public ItemSaveDataObscured ToItemSaveDataObscured()
	{
		return new ItemSaveDataObscured()
		{
			item_id = this.item_id,
			count = this.count,
			isUnlocked = this.isUnlocked,
			buyMultiplier = this.buyMultiplier,
			battlePlace = this.battlePlace,
			gemsSpentOnItem = this.gemsSpentOnItem
        };
	}
	
	/// <summary>
	/// A null input gives null, not a default save record.
	/// </summary>
	public static implicit operator ItemSaveDataObscured(ItemSaveData value)
	{
		if (value == null)
			return null;
				
		return value.ToItemSaveDataObscured();
	}

}

/// <summary>
/// Runtime form of ItemSaveData that keeps the values in obscured types. Its defaults must stay the
/// same as the plain class.
/// </summary>
public class ItemSaveDataObscured
{
	public ItemSaveDataObscured()
	{
		isUnlocked = false;
		buyMultiplier = 1;
		battlePlace = -1;
	}
	public ObscuredInt item_id { get; set; } //static id заклинания
	public ObscuredInt count { get; set; } //доступное кол-во
	public ObscuredBool isUnlocked { get; set; } //разблокировано ли заклинание
	public ObscuredInt buyMultiplier { get; set; } //множитель покупаемого за раз кол-ва и, соответственно, цены
	public ObscuredInt battlePlace { get; set; } //место в катапульте для заклинания
	public ObscuredInt gemsSpentOnItem { get; set; }

	public ItemSaveData ToItemSaveData()
	{
		return new ItemSaveData()
		{
			item_id = this.item_id,
			count = this.count,
			isUnlocked = this.isUnlocked,
			buyMultiplier = this.buyMultiplier,
			battlePlace = this.battlePlace,
			gemsSpentOnItem = this.gemsSpentOnItem
		};
	}
	
	public static implicit operator ItemSaveData(ItemSaveDataObscured value)
	{
		if (value == null)
			return null;
		
		return value.ToItemSaveData();
	}
}
