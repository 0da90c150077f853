/*
 * Describes a small chest whose reward is built from an id, a quantity and a reward string id, and
 * picks sprite names from that reward's type. Wood and stone rewards show their resource sprite,
 * and any other case shows a tree-chest sprite.
 */
using UnityEngine;

public class SmallChestData : ChestData
{
	/// <summary>
	/// Leaves reward null, so every sprite property returns the tree-chest default.
	/// </summary>
	public SmallChestData()
	{
		_saveData = new ChestSaveData();
	}

	public SmallChestData(string id, int rewQty, string rewStrId)
	{
		_saveData = new ChestSaveData();
		this.id = id;
		rewId = rewStrId;
		this.rewQty = rewQty;
		// The reward is built once here from the same values kept in rewQty and rewId, which Clone
		// reuses.
		reward = new LevelReward(rewQty, rewStrId, false);
	}

	public override string sprite
	{
		get
		{
			// Kept when reward is null or its type is neither WOOD nor STONE.
			string result = "chest_tree_lock";
			if (reward != null)
			{
				switch (reward.Type)
				{
				case LevelReward.RewardType.WOOD:
					result = "wood_resource";
					break;
				case LevelReward.RewardType.STONE:
					result = "stone_resource";
					break;
				}
			}
			return result;
		}
	}

	public override string bigSprite
	{
		get
		{
			string result = "chest_tree_lock";
			if (reward != null)
			{
				switch (reward.Type)
				{
				case LevelReward.RewardType.WOOD:
					result = "wood_resource";
					break;
				case LevelReward.RewardType.STONE:
					result = "stone_resource";
					break;
				}
			}
			return result;
		}
	}

	public override string openedSprite
	{
		get
		{
			// The opened variants fall back to the open tree-chest sprite instead of the locked
			// one.
			string result = "chest_tree_open";
			if (reward != null)
			{
				switch (reward.Type)
				{
				case LevelReward.RewardType.WOOD:
					result = "wood_resource";
					break;
				case LevelReward.RewardType.STONE:
					result = "stone_resource";
					break;
				}
			}
			return result;
		}
	}

	public override string bigOpenedSprite
	{
		get
		{
			string result = "chest_tree_open";
			if (reward != null)
			{
				switch (reward.Type)
				{
				case LevelReward.RewardType.WOOD:
					result = "wood_resource";
					break;
				case LevelReward.RewardType.STONE:
					result = "stone_resource";
					break;
				}
			}
			return result;
		}
	}

	public SmallChestData Clone()
	{
		// Builds a new chest from id, rewQty and rewId, so it gets a new reward and an empty
		// ChestSaveData instead of this chest's save state.
		return new SmallChestData(id, rewQty, rewId);
	}
}
