/*
 * Builds the reward for one place in a rating type and duration from a table row. Columns are
 * matched by name and unknown columns are skipped. The reward is made from the reward_type and
 * reward_quantity columns.
 */
using UnityEngine;

public class GuildPlaceRewardsData
{
	public int id;
	public int place;
	public JalviRo.RatingType type;
	public JalviRo.RatingDurationType duration_type;
	public LevelReward reward;

	public GuildPlaceRewardsData()
	{
	}

	public GuildPlaceRewardsData(MyDataRow row)
	{
		string rewardType = string.Empty;
		string rewardCount = string.Empty;

		for (int i = 0; i < row.ItemArray.Length; i++)
		{
			string attribute = row.Columns[i];
			// Null cells become empty text, so int.Parse throws for an empty id or place.
			string value = (row.ItemArray[i] != null) ? row.ItemArray[i].ToString() : string.Empty;

			switch(attribute)
			{
			case "id":
			{
				id = int.Parse(value);
				break;
			}
			case "place":
			{
				place = int.Parse(value);
				break;
			}
			case "type":
			{
				type = JalviRo.EnumHandler.GetRatingTypeByString(value);
				break;
			}
			case "duration_type":
			{
				duration_type = JalviRo.EnumHandler.GetRatingDurationTypeByString(value);
				break;
			}
			case "reward_type":
			{
				rewardType = value;
				break;
			}
			case "reward_quantity":
			{
				rewardCount = value;
				break;
			}
			}
			
			// Checked after every column, so the reward is built once both reward columns have
			// been read, in either order, and is built again for each column after that.
			if(!string.IsNullOrEmpty(rewardType) && !string.IsNullOrEmpty(rewardCount))
			{
				int amount = int.Parse(rewardCount);
				reward = new LevelReward(amount, rewardType, false);
			}
		}
	}
}
