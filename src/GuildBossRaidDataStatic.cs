/*
 * Builds one boss raid config from a data row. Named columns are parsed in a switch, and then the
 * reward and contribution columns are read by name. contributionDistr maps inclusive place ranges
 * to contribution values, checked against the member cap of the highest guild level. The query
 * methods sum, bound and look up those values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class GuildBossRaidDataStatic
{
    public int id;

    public MapLevelDataObscured level;

    public MonsterData bossMonster;

    public int minLevel; // min guild level for this raid available
    
    public int maxLevel;

    public int influenceCost;

    public TimeSpan fightTime;

    public TimeSpan fightInterval;

    public TimeSpan startNextDelay;

    public List<LevelReward> completedRewards;

    public Dictionary<Pair, int> contributionDistr;

    public GuildBossRaidDataStatic(MyDataRow row)
    {
        for (var i = 0; i < row.Columns.Length; ++i)
        {
            var type = row.Columns[i];
            // A null cell becomes a placeholder word, which int.Parse rejects with FormatException
            // on numeric columns; columns not listed below are ignored.
            var value = row.ItemArray[i] != null ? row.ItemArray[i].ToString() : "no attribute";
            switch (type)
            {
                case "id":
                    id = int.Parse(value);
                    break;
                
                case "level":
                    level = new MapLevelDataObscured(value, "GuildSector");
                    break;
                
                case "boss_monster_id":
                    var boss_monster_id = int.Parse(value);
                    bossMonster = MonsterDataHelper.GetMonsterDataById(boss_monster_id, true);
                    break;
                
                case "guild_level":
                    // Expects "min-max", e.g. "3-7" gives 3 and 7; a value without a dash throws
                    // IndexOutOfRangeException.
                    var splits = value.Split('-');
                    minLevel = int.Parse(splits[0]);
                    maxLevel = int.Parse(splits[1]);
                    break;
                
                case "influence_cost":
                    influenceCost = int.Parse(value);
                    break;

                case "fight_time":
                    var fight_time = int.Parse(value);
                    // Durations in the row are whole seconds.
                    fightTime = TimeSpan.FromSeconds(fight_time);
                    break;
                 
                case "fight_interval":
                    var fight_interval = int.Parse(value);
                    fightInterval = TimeSpan.FromSeconds(fight_interval);
                    break;

                case "boss_lock_delay":
                    var startNextlock_delay = int.Parse(value);
                    startNextDelay = TimeSpan.FromSeconds(startNextlock_delay);
                    break;
            }
        }
        
        var compRewTypes = row.GetValueByColumn("completed_reward_types").ToString();
        var compRewValues = row.GetValueByColumn("completed_reward_values").ToString();
        
        var rewTypes = MyUtil.StringToStringList(compRewTypes);
        var rewValues = MyUtil.StringToIntList(compRewValues, ',');
        
        // Reward types and values are paired by index, so their counts must match.
        if (rewTypes.Count != rewValues.Count)
        {
            throw new Exception("GuildBossRaidDataStatic " + id + " rewTypes.Count != rewValues.Count");
        }

        completedRewards = new List<LevelReward>();
        for (var i = 0; i < rewTypes.Count; ++i)
        {
            completedRewards.Add(new LevelReward(rewTypes[i], rewValues[i]));
        }

        
        // parse contribution values and places for contributionDistr
        var contrValues = row.GetValueByColumn("contribution_values").ToString();
        var contrPlaces = row.GetValueByColumn("contribution_places").ToString();
        
        var intValues = MyUtil.StringToIntList(contrValues, ',');
        var stringPlaces = MyUtil.StringToStringList(contrPlaces);
        
        if (intValues.Count != stringPlaces.Count)
        {
            throw new Exception("GuildBossRaidDataStatic " + id + " contrValues.Count != contrPlaces.Count");
        }
        
        // The member cap at the highest guild level bounds every place range, whatever the raid's
        // own guild level.
        var maxMembers = GuildsDataHelper.GetMaxMembersByLevel(GuildsDataHelper.MaxGuildLevel());
        contributionDistr = new Dictionary<Pair, int>();
        
        for (var i = 0; i < stringPlaces.Count; ++i)
        {
            // "a-b" is an explicit range, and a lone "a" means that single place; if the lone "a"
            // is the last entry, it stretches to maxMembers − 1. With cap 30, places "0","1-2","3"
            // give (0,0), (1,2), (3,29).
            var szDistr = stringPlaces[i].Split('-');

            var a = -1;
            var b = -1;

            
            if (!int.TryParse(szDistr[0], out a))
            {
                throw new Exception("GuildBossRaidDataStatic " + id + " cant parse " + szDistr[0]);
            }
            if (szDistr.Length == 2)
            {
                if (!int.TryParse(szDistr[1], out b))
                {
                    throw new Exception("GuildBossRaidDataStatic " + id + " cant parse " + szDistr[1]);
                }
            }
            else if (szDistr.Length == 1)
            {
                if (i < stringPlaces.Count - 1)
                {
                    b = a;    
                }
                else
                {
                    b = maxMembers - 1;
                }
            }
            
            // A three-part entry such as "1-2-3" leaves b at −1, so this check rejects it.
            if (a > b)
            {
                throw new Exception("GuildBossRaidDataStatic " + id + ". placeFrom = " + a + " > placeTo " + b);
            }
            
            if (a > maxMembers)
            {
                throw new Exception("GuildBossRaidDataStatic " + id + ". placeFrom = " + a + " > maxMembers " + maxMembers);   
            }
            if (b > maxMembers)
            {
                throw new Exception("GuildBossRaidDataStatic " + id + ". placeTo = " + b + " > maxMembers " + maxMembers);
            }

            var range = new Pair(a, b);
            contributionDistr.Add(range, intValues[i]);
        }
    }

    public int GetTotalContribution()
    {
        var contr = 0;
        foreach (var it in contributionDistr)
        {
            // Each range counts b − a + 1 places; (0,0)→100 and (1,2)→50 give 100 + 2×50 = 200.
            var crCount = it.Key.b - it.Key.a + 1;
            contr += crCount * it.Value;
        }
        return contr;
    }

    public int GetMinContribution()
    {
        // An empty distribution returns int.MaxValue here and int.MinValue from
        // GetMaxContribution.
        var minContr = int.MaxValue;
        foreach (var it in contributionDistr)
        {
            minContr = Math.Min(minContr, it.Value);
        }
        return minContr;
    }

    public int GetMaxContribution()
    {
        var maxContr = int.MinValue;
        foreach (var it in contributionDistr)
        {
            maxContr = Math.Max(maxContr, it.Value);
        }
        return maxContr;
    }

    public bool IsLocked(int guildLevel)
    {
        // Both bounds are inclusive: the raid is open for minLevel ≤ guildLevel ≤ maxLevel.
        return minLevel > guildLevel || guildLevel > maxLevel;
    }

    

    public bool ShouldShow()
    {
        // Shown only when the current BOSS_RAID building level is one of the tower levels listed
        // for this raid id.
        var bossRaidLevel = GuildCastleDataHelper.GetBuildingUpgradeLvlByType(GuildCastleData.guildBuildingType.BOSS_RAID);
        var bossTowers = GuildCastleDataHelper.GetTowerLevelForUnlockBossRaid(id);
        return bossTowers.Contains(bossRaidLevel);
    }

    // get contribution for user by place
    public int GetContributionByPosition(int position)
    {
        var contribution = 0;
        
        // The first inclusive range containing the position wins, in dictionary enumeration order;
        // a position outside every range gives 0.
        foreach (var it in contributionDistr)
        {
            if (position >= it.Key.a && position <= it.Key.b)
            {
                contribution = it.Value;
                break;
            }
        }
        
        return contribution;
    }
}
