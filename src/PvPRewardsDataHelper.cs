/*
 * Holds the PvP win-streak rewards read from the PvP_Rewards sheet, sorted by streak length, and
 * answers streak questions through static methods on the single instance. The list loads on first
 * access through rewards, so the constructor only sets paths and the instance. The largest streak
 * defines a cycle: win counts past it wrap around, so the same rewards repeat for each further
 * cycle of wins.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PvPRewardsDataHelper : XMLHandler
{
    private static PvPRewardsDataHelper instance;
    private List<PvPReward> _rewards;

    private static List<PvPReward> rewards
    {
        get
        {
            // Loading goes through ReadObjectsListFromXml, so the list is sorted before its first
            // use.
            if (instance._rewards == null)
                instance.ReadObjectsListFromXml();
            return instance._rewards;
        }
    }

    public PvPRewardsDataHelper(bool read_xml)
    {
        _initPaths("XLS/Items/PvP_Rewards.xlsx", "XML/PvP_Rewards", false);
        instance = this;
    }

    public override void SaveToXML()
    {
        MyDataTable table = Read_XLS(_xlsPath, "List_1");
        WriteDataTableToXml(table, _fullXmlPath);
    }

    private class PvPReward
    {
        public LevelReward reward;
        public int reward_number;
        public int strike;
        public float rating_coef;

        public override string ToString()
        {
            return string.Format("PvPReward. strike: {0}, reward: {1}", strike.ToString(), reward.ToString());
        }
    }

    public override void ReadObjectsListFromXml()
    {
		base.ReadObjectsListFromXml();
        _rewards = ReadFromXML();
        // Orders by streak and then by sheet row. Several rewards for the same streak keep their
        // sheet order, and the last entry holds the largest streak.
        _rewards.Sort((PvPReward x, PvPReward y) =>
        {
            int first = x.strike.CompareTo(y.strike);
            if (first == 0)
                return x.reward_number.CompareTo(y.reward_number);
            return first;
        });
    }

    // PvP-rewards
    // id	wins	reward	count rating_coef
    private List<PvPReward> ReadFromXML()
    {
        List<ColumnItem> columns = new List<ColumnItem>();
        columns.Add(new ColumnItem("wins", typeof(string)));
        columns.Add(new ColumnItem("reward", typeof(string)));
        columns.Add(new ColumnItem("count", typeof(string)));
        columns.Add(new ColumnItem("rating_coef", typeof(string)));

        MyDataTable table = _readXml(columns, false, string.Empty, false, string.Empty);
        List<PvPReward> data = new List<PvPReward>();
        for (int i = 0; i < table.Rows.Count; i++)
        {
            MyDataRow row = table.Rows[i];
            object _wins = row.GetValueByColumn("wins");
            object _reward = row.GetValueByColumn("reward");
            object _count = row.GetValueByColumn("count");
            object _rating_coef = row.GetValueByColumn("rating_coef");
            // A row becomes a reward only when all four cells are filled. Filled cells must then
            // parse, or int.Parse throws.
            bool is_reward = (!string.IsNullOrEmpty(_wins.ToString()) && !string.IsNullOrEmpty(_reward.ToString())
                             && !string.IsNullOrEmpty(_count.ToString())
                             && !string.IsNullOrEmpty(_rating_coef.ToString()));
            if (is_reward)
            {
                PvPReward pvp_reward = new PvPReward();
                // This is the 1-based row index, used only to break ties in the sort.
                pvp_reward.reward_number = i + 1;
                pvp_reward.strike = int.Parse(_wins.ToString());
                pvp_reward.rating_coef = MyUtil.ValueToFloat(_rating_coef.ToString());
                pvp_reward.reward = new LevelReward(int.Parse(_count.ToString()), _reward.ToString());
                pvp_reward.reward.Pvp_Subtype = PVPRemoteRewardSubtype.strike;
                data.Add(pvp_reward);
            }
        }
        return data;
    }

    // Gets reward for current strike of wins
    public static List<LevelReward> GetStrikeRewards(int strike)
    {
        // Wraps streaks that go past the last one. With a last streak of 10, a streak of 23
        // becomes 3, and 20 becomes 10 rather than 0.
        int max_strike = GetLastStrike();
        if (strike > max_strike)
        {
            strike %= max_strike;
            if (strike == 0) strike = max_strike;
        }
        List<PvPReward> wins_strike = rewards.FindAll(obj => obj.strike == strike && obj.reward != null);
        List<LevelReward> rewards_list = new List<LevelReward>();
        foreach (PvPReward reward_xml in wins_strike)
        {
            rewards_list.Add(reward_xml.reward);
        }
        return rewards_list;
    }

    public static float GetRatingCoef(int wins)
    {
        // Takes the first entry for exactly this win count. A win count with no matching row gets
        // a neutral coefficient of 1.
        PvPReward reward = rewards.Find(r => r.strike == wins);
        if (reward != null) return reward.rating_coef;
        return 1;
    }

    // Gets wins for next reward strike
    public static int GetWinsForNextStrike(int wins)
    {
        int wins_mod = wins;
        int max_strike = GetLastStrike();
        int wins_result = 0;

        wins_mod = wins % max_strike;

        // The sort by streak makes Find return the smallest streak at or above the remainder. With
        // a last streak of 10 and rewards at 5 and 10, 13 wins gives a remainder of 3, a next
        // streak of 5, and a result of 1 * 10 + 5 = 15.
        PvPReward next_wins = rewards.Find(obj => obj.strike >= wins_mod);
        if (next_wins != null) wins_result = next_wins.strike;

        int strike_number = wins / max_strike;
        wins_result = strike_number * max_strike + wins_result;

        return wins_result;
    }

    public static int GetNextWinsCount(int wins)
    {
        // Below the last streak this is simply the next win, so 4 wins gives 5.
        int next_win_count = wins + 1;
        int max_strike = GetLastStrike();
        // Past the last streak this returns the remainder, or the last streak when the remainder is 0,
        // so with a last streak of 10, 10 wins gives 1.
        if (next_win_count <= max_strike) return next_win_count;
        int reward_number = next_win_count % max_strike;
        if (reward_number == 0) reward_number = max_strike;
        return reward_number;

    }

    public static int GetLastStrike()
    {
        // Needs at least one reward row. After the sort, the last entry has the largest streak.
        int max_strike = rewards[rewards.Count - 1].strike;
        return max_strike;
    }

}
