/*
 * Reads a guild sector from a data row: its level, entry resource type, quantity, the reward
 * category to show and a table of rewards keyed by completion count. The three completed_* columns
 * are lists joined by index into CompletedTimesRewards, which the two lookup methods then scan for
 * completion thresholds.
 */
using System;
using System.Collections.Generic;

public class GuildSectorData {
	public GuildSectorData() {
		
	}
	public GuildSectorData(MyDataRow row) {
		CompletedTimesRewards = new Dictionary<int, LevelReward>();
		List<int> levels = new List<int>();
		List<string> rewIds = new List<string>();
		List<int> rewQtys = new List<int>();
		for (int i = 0; i < row.ItemArray.Length; i++) {
			string columnname = row.Columns[i];
			string item = row.ItemArray[i] != null ? row.ItemArray[i].ToString() : string.Empty;
			switch (columnname) {
			case "level":
				level = new MapLevelDataObscured(item, "GuildSector");
				break;
			case "statue_type":
				enterType = UserDataStorage.GetResourceTypeByString(item);
				break;
			case "quantity":
				// int.Parse throws if the quantity cell is empty or not numeric.
				quantity = int.Parse(item);
				break;
			case "reward_show":
				rewardsType = getRewardsToShowAtGuildByString(item);
				break;
			case "completed_times":
				levels = MyUtil.StringToIntList(item, ',');
				break;
			case "completed_reward_type":
				rewIds = MyUtil.StringToStringList(item);
				break;
			case "completed_reward_count":
				rewQtys = MyUtil.StringToIntList(item, ',');
				break;
			default:
				break;
			}
		}
		// The lists are joined by position, so rewIds and rewQtys must be at least as long as
		// levels. A repeated completion count makes Dictionary.Add throw.
		for (int i = 0; i < levels.Count; i++) {
			LevelReward rew = new LevelReward(rewIds[i], rewQtys[i]);
			CompletedTimesRewards.Add(levels[i], rew);
		}
	}

	public enum RewardsToShowAtGuild {
		COVER_ELIT,
		COVER_EVO,
		RESOURSES,
		ITEMS,
		EXPERIENCE
	}

	public MapLevelDataObscured level;
	public ResourceType enterType;
	public int quantity;
	public RewardsToShowAtGuild rewardsType;
	public Dictionary<int, LevelReward> CompletedTimesRewards;

	/// <summary>
	/// Parse a string to ENUM RewardsToShowAtGuild
	/// </summary>
	/// <param name="str">the string to parse</param>
	/// <returns>the parsed ENUM RewardsToShowAtGuild</returns>
	public RewardsToShowAtGuild getRewardsToShowAtGuildByString(string str) {
		// Any string not matched below, including an empty one, falls back to COVER_ELIT.
		RewardsToShowAtGuild result = RewardsToShowAtGuild.COVER_ELIT;
		switch (str) {
		case "cover_elit":
			result = RewardsToShowAtGuild.COVER_ELIT;
			break;
		case "cover_evo":
			result = RewardsToShowAtGuild.COVER_EVO;
			break;
		case "resourses":
			result = RewardsToShowAtGuild.RESOURSES;
			break;
		case "items":
			result = RewardsToShowAtGuild.ITEMS;
			break;
		case "experience":
			result = RewardsToShowAtGuild.EXPERIENCE;
			break;
		}
		return result;
	}
	public int GetMaxCompletedTimes() {
		// Returns -1 when the table is empty.
		int maxTimes = -1;
		foreach (KeyValuePair<int, LevelReward> item in CompletedTimesRewards) {
			maxTimes = Math.Max(maxTimes, item.Key);
		}
		return maxTimes;
	}
	/// <summary>
	/// Walks entries in enumeration order with a running maximum and stops at the first that
	/// exceeds count. With keys 5, 10, 20 and count 7 it returns 10; if no key exceeds count it
	/// returns the largest key.
	/// </summary>
	public int GetMoreCompletedTimes(int count) {
		int maxTimes = -1;
		foreach (KeyValuePair<int, LevelReward> item in CompletedTimesRewards) {
			maxTimes = Math.Max(maxTimes, item.Key);
			if (maxTimes > count) {
				break;
			}
		}
		return maxTimes;
	}
}
