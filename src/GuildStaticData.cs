/*
 * Holds one row of per-level guild settings: level, unlock rank, level-up gems, member and officer
 * caps, attack count, influence cost and a daily reward. Each value is parsed from a table row by
 * column name.
 */
using UnityEngine;

public class GuildStaticData
{
	public int guild_level;
	public int unlock_rank;
	public int level_up_gems;
	public int members_max_count;
	public int officers_max_count;
	public int attack_count;
	public int influence_cost;
	public LevelReward daily_reward;

	public GuildStaticData()
	{
	}

	public GuildStaticData(MyDataRow row)
	{
		string rewardType = string.Empty;
		string rewardCount = string.Empty;

		for (int i = 0; i < row.ItemArray.Length; i++)
		{
			string attribute = row.Columns[i];
			// Null cells become empty text, which makes int.Parse throw for any numeric column.
			string value = (row.ItemArray[i] != null) ? row.ItemArray[i].ToString() : string.Empty;
			
			switch(attribute)
			{
			case "guild_level":
			{
				guild_level = int.Parse(value);
				break;
			}
			case "unlock_rank":
			{
				unlock_rank = int.Parse(value);
				break;
			}
			case "level_up_gems":
			{
				level_up_gems = int.Parse(value);
				break;
			}
			case "members_max_count":
			{
				members_max_count = int.Parse(value);
				break;
			}
			case "officers_max_count":
			{
				officers_max_count = int.Parse(value);
				break;
			}
			case "day_reward_type":
			{
				rewardType = value;
				break;
			}
			case "day_reward_count":
			{
				rewardCount = value;
				break;
			}
			case "attack_count":
			{
				attack_count = int.Parse(value);
				break;
			}
			case "influence_cost":
            {
                influence_cost = int.Parse(value);
                break;
            }
            }
        }

		// The daily reward is built once, after all columns are read, and only when both the type
		// and the count are present. Otherwise it stays null.
		if(!string.IsNullOrEmpty(rewardType) && !string.IsNullOrEmpty(rewardCount))
		{
			int amount = int.Parse(rewardCount);
			daily_reward = new LevelReward(amount, rewardType, false);
		}
	}
}
