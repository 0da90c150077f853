/*
 * Keeps guild castle boosts in two forms: a plain record whose properties serialize as XML
 * attributes, and a runtime copy with ObscuredInt id and count. Copy methods and implicit
 * operators convert between the two, and the operators turn null into null. The helper works on
 * the runtime list UserDataStorage.guildCastleBoosts. Buying adds a record or raises its count,
 * and pruning drops records that are past their end time (start plus workTime times count) or
 * whose booster id is unknown. InitGuildBoosts rebuilds the timers and bonuses from what is left
 * after pruning.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;
using System.Xml.Serialization;

[Serializable]
public class GuildBoostSaveData
{
    public GuildBoostSaveData()
    {
        booster_id = 0;
        boughtCount = 0;
        boost_type = BoostersData.BoosterType.None;
        // Tick zero is the earliest DateTime, so a record built this way counts as expired in
        // CheckGuildBoosts unless time_start is set later.
        time_start = new DateTime(0);
    }

    public GuildBoostSaveData(int id, int count, BoostersData.BoosterType is_serv)
    {
        booster_id = id;
        boughtCount = count;
        boost_type = is_serv;
        // The boost window starts when the record is created, measured on server time rather than
        // device time.
        time_start = UserDataStorage.serverNowTime;

    }
    [XmlAttribute]
    public int booster_id { get; set; }
    [XmlAttribute]
    public DateTime time_start { get; set; }
    [XmlAttribute]
    public int boughtCount { get; set; }
    [XmlAttribute]
    public BoostersData.BoosterType boost_type { get; set; }


    /// <summary>
    /// Copies each member into a new object, so changing the clone leaves the source alone; a null
    /// argument throws NullReferenceException.
    /// </summary>
    public static GuildBoostSaveData Clone(GuildBoostSaveData c)
    {
        return new GuildBoostSaveData
        {
            booster_id = c.booster_id,
            boughtCount = c.boughtCount,
            boost_type = c.boost_type,
            time_start = c.time_start
        };
    }

    public void PrintCurAchievments()
    {
        UnityEngine.Debug.Log(" booster_id " + booster_id + " boughtCount " + boughtCount + " boost_type " + boost_type + " time_start " + time_start);
    }

    public GuildBoostSaveDataObscured ToGuildBoostSaveDataObscured()
    {
        return new GuildBoostSaveDataObscured
        {
            booster_id = booster_id, 
            boughtCount = boughtCount, 
            boost_type = boost_type,
            time_start = time_start
        };
    }
    
    /// <summary>
    /// Lets a plain record be assigned where the obscured type is expected; null stays null instead
    /// of throwing.
    /// </summary>
    public static implicit operator GuildBoostSaveDataObscured(GuildBoostSaveData value)
    {
        return value != null ? value.ToGuildBoostSaveDataObscured() : null;
    }

}


public class GuildBoostSaveDataObscured
{
    public GuildBoostSaveDataObscured()
    {
        booster_id = 0;
        boughtCount = 0;
        boost_type = BoostersData.BoosterType.None;
        time_start = new DateTime(0);
    }

    public GuildBoostSaveDataObscured(int id, int count, BoostersData.BoosterType is_serv)
    {
        booster_id = id;
        boughtCount = count;
        boost_type = is_serv;
        time_start = UserDataStorage.serverNowTime;

    }
    
    public ObscuredInt booster_id { get; set; }
    public DateTime time_start { get; set; }
    public ObscuredInt boughtCount { get; set; }
    public BoostersData.BoosterType boost_type { get; set; }


    public static GuildBoostSaveDataObscured Clone(GuildBoostSaveDataObscured c)
    {
        return new GuildBoostSaveDataObscured
        {
            booster_id = c.booster_id,
            boughtCount = c.boughtCount,
            boost_type = c.boost_type,
            time_start = c.time_start
        };
    }

    public void PrintCurAchievments()
    {
        UnityEngine.Debug.Log(" booster_id " + booster_id + " boughtCount " + boughtCount + " boost_type " + boost_type + " time_start " + time_start);
    }

    public GuildBoostSaveData ToGuildBoostSaveData()
    {
        return new GuildBoostSaveData
        {
            booster_id = booster_id, 
            boughtCount = boughtCount, 
            boost_type = boost_type,
            time_start = time_start
        };
    }
    
    
    public static implicit operator GuildBoostSaveData(GuildBoostSaveDataObscured value)
    {
        return value != null ? value.ToGuildBoostSaveData() : null;
    }

}
public class GuildBoostSaveDataHelper  {
    /// <summary>
    /// FindLast returns the most recently added record when an id appears more than once; the
    /// result is a new plain copy, so changing it does not touch the stored list.
    /// </summary>
    public static GuildBoostSaveData getBoostById(int id)
    {
        GuildBoostSaveDataObscured dataMin = UserDataStorage.guildCastleBoosts.FindLast(x => x.booster_id == id);
        if (dataMin != null)
            return dataMin.ToGuildBoostSaveData();
        return null;
    }

    public static void boughtGuildCastleItem(BoostersData BoostToApply)
    {
        GuildBoostSaveDataObscured existing = UserDataStorage.guildCastleBoosts.FindLast(x => x.booster_id == BoostToApply.boosterId);
        // A first purchase creates a record with count 1, applies the boost and registers its end
        // timer.
        if(existing == null)
        {
            GuildBoostSaveDataObscured value = new GuildBoostSaveDataObscured(BoostToApply.boosterId, 1, BoostToApply.currentType);
            UserDataStorage.guildCastleBoosts.Add(value);
            BoostersDataHelper.ApplyTimeBoost(BoostToApply.boosterId);
            // End time is start + workTime × count + 1 s; with workTime 3600 the timer fires 3601
            // seconds after the purchase.
            TowersListner.addTimeBooster(BoostToApply.boosterId, value.time_start.AddSeconds((BoostToApply.workTime * value.boughtCount) + (1)));
        }
        else
        {
            // A repeat purchase keeps the original time_start and extends the timer by one
            // workTime, which matches CheckGuildBoosts' end of start + workTime × count.
            existing.boughtCount += 1;
            TowersListner.addTimeToTimeBooster(existing.booster_id, BoostToApply.workTime);
        }
    }

    public static void updateGuildBoosts(GuildCastleData curData) 
    {
        // With no next building level nothing changes; otherwise each stored boost unlocked at the
        // current level takes the id of the first next-level booster of the same type, keeping its
        // start time and count.
        GuildCastleData newData = GuildCastleDataHelper.GetNextBuildingLevel(curData.type, curData.level);
        if (newData == null)
            return;

        foreach (int id in curData.boostersUnlock)
        {
            GuildBoostSaveDataObscured existing = UserDataStorage.guildCastleBoosts.FindLast(x => x.booster_id == id);
            if(existing != null)
            {
                BoostersData curBooster   = BoostersDataHelper.GetBoosterById(id);
                if(curBooster != null)
                {
                    foreach (int newBoostId in newData.boostersUnlock)
                    {
                        BoostersData newBoost = BoostersDataHelper.GetBoosterById(newBoostId);
                        if (newBoost != null && newBoost.currentType == curBooster.currentType)
                        {
                            existing.booster_id = newBoost.boosterId;
                            break;
                        }
                    }
                }
            }
        }
    }


    public static void CheckGuildBoosts()
    {
        // Ids are gathered first and removed afterwards, because removing from the list while the
        // foreach is still walking it would throw InvalidOperationException.
        List<int> ids_to_del = new List<int>();
        foreach(GuildBoostSaveDataObscured data in UserDataStorage.guildCastleBoosts)
        {
            BoostersData db_data = BoostersDataHelper.GetBoosterById(data.booster_id);
            if (db_data != null)
            {
                // With workTime 600 and count 3 the end is start + 1800 s; a difference of exactly
                // zero is not below zero, so the record survives that instant.
                DateTime time_end = data.time_start.AddSeconds(db_data.workTime * data.boughtCount);
                TimeSpan difference = time_end - UserDataStorage.serverNowTime;
                if(difference.TotalSeconds < 0 && !ids_to_del.Contains(db_data.boosterId))
                {
                    ids_to_del.Add(db_data.boosterId);
                }
            }
            else
            {
                // Records whose booster id no longer resolves are removed too.
                if (!ids_to_del.Contains(data.booster_id))
                {
                    ids_to_del.Add(data.booster_id);
                }
            }
        }
        foreach (int curid in ids_to_del)
        {
            // RemoveAll drops every record with this id, duplicates included.
            UserDataStorage.guildCastleBoosts.RemoveAll(x => x.booster_id == curid);
        }
    }

    public static void ApplyGuildBoosts()
    {
        foreach (GuildBoostSaveDataObscured data in UserDataStorage.guildCastleBoosts)
        {
            BoostersDataHelper.ApplyTimeBoost(data.booster_id);
        }
    }


    
    /// <summary>
    /// Order matters: expired records are pruned before bonuses are reset and reapplied, so only
    /// live boosts feed the fresh BoosterBonusData.
    /// </summary>
    public static void InitGuildBoosts()
    {
        TowersListner.resetTimeBooster();
        CheckGuildBoosts();
        UserDataStorage.TimeBoosterBonuses = new BoosterBonusData();
        ApplyGuildBoosts();

        foreach(GuildBoostSaveDataObscured data in UserDataStorage.guildCastleBoosts)
        {
            // CheckGuildBoosts has just dropped records with unknown ids, which is what lets bird
            // be dereferenced here.
            BoostersData bird = BoostersDataHelper.GetBoosterById(data.booster_id);
            TowersListner.addTimeBooster(bird.boosterId, data.time_start.AddSeconds((bird.workTime * data.boughtCount) + (1)));
        }
    }

    /// <summary>
    /// Ends the boost's effect first, then prunes expired records from the stored list.
    /// </summary>
    public static void OnBoostTimeEnd(int id)
    {
        BoostersDataHelper.SetEndTimeBoost(id);
        CheckGuildBoosts();
    }
}
