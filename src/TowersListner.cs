/*
 * Tracks timed research items, castle upgrades and time boosters in static dictionaries of end
 * times, shared by every instance. Each fixed step, FixedUpdate compares the entries with
 * UserDataStorage.serverNowTime. Expired keys are only queued in the *ToDel lists, and are removed
 * once all loops have finished, because changing a Dictionary while a foreach walks it throws.
 * Research and upgrade expiry refreshes the map's collect state through MapManager. Time-booster
 * expiry reports to GuildBoostSaveDataHelper.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class TowersListner : MonoBehaviourExt
{
    /// <summary>
    /// Counter that gives each research entry its own key. resetCastleProgress does not reset it,
    /// so keys keep rising across resets.
    /// </summary>
    static int boostKey = 0;
    static Dictionary<int, DateTime> boostersToAply = new Dictionary<int, DateTime>();
    static Dictionary<int, DateTime> upgradesToAply = new Dictionary<int, DateTime>();

    static List<int> BoostersToDel = new List<int>();
    static List<int> UpgradesToDel = new List<int>();

    /// <summary>
    /// An expired entry stays in its dictionary until the deletion pass below, so the same frame
    /// cannot act on it twice.
    /// </summary>
    void FixedUpdate()
    {
        if (GuildCastleUpgradeBuilding != GuildCastleData.guildBuildingType.NONE)
        {
            if ((GuildCastleUpgradeBuildingEnd - UserDataStorage.serverNowTime).TotalSeconds <= 0)
            {
            }
        }

        if (GuildCastleReseachBuilding != GuildCastleData.guildBuildingType.NONE)
        {
            if ((GuildCastleReseachBuildingEnd - UserDataStorage.serverNowTime).TotalSeconds <= 0)
            {
            }
        }

        foreach (KeyValuePair <int, DateTime> data in boostersToAply)
        {
            if ((data.Value - UserDataStorage.serverNowTime).TotalSeconds <= 0)
            {
                AplyBooster(data.Key);
            }
        }

        foreach (KeyValuePair <int, DateTime> data in upgradesToAply)
        {
            if ((data.Value - UserDataStorage.serverNowTime).TotalSeconds <= 0)
            {
                AplyUpgrade(data.Key);
            }
        }

        foreach (KeyValuePair <int, DateTime> data in TimeBoosterEnds)
        {
            if ((data.Value - UserDataStorage.serverNowTime).TotalSeconds <= 0)
            {
                CheckTimeBooster(data.Key);
            }
        }

        // Deletions run only after every enumeration has ended, so no dictionary changes while a
        // foreach is still reading it.
        for (var m = 0;m < TimeBoostersToDel.Count; ++m)
        {
            delTimeBooster(TimeBoostersToDel[m]);
        }

        for (var i = 0;i < UpgradesToDel.Count; ++i)
        {
            delUpgradeItem(UpgradesToDel[i]);
        }

        for (var j = 0;j < BoostersToDel.Count; ++j)
        {
            delResearchItem(BoostersToDel[j]);
        }

        // Clearing the queues means each expired key is processed in one frame only.
        if (BoostersToDel.Count != 0)
        {
            BoostersToDel.Clear();
        }

        if (UpgradesToDel.Count != 0)
        {
            UpgradesToDel.Clear();
        }

        if (TimeBoostersToDel.Count != 0)
        {
            TimeBoostersToDel.Clear();
        }
    }

    static DateTime GuildCastleReseachBuildingEnd;
    static DateTime GuildCastleUpgradeBuildingEnd;

    static List<int> TimeBoostersToDel = new List<int>();
    static Dictionary<int, DateTime> TimeBoosterEnds = new Dictionary<int, DateTime>();

    /// <summary>
    /// Only queues the key. The actual removal and callback happen in delTimeBooster after the
    /// loop.
    /// </summary>
    public static void CheckTimeBooster(int key)
    {
        TimeBoostersToDel.Add(key);
    }

    /// <summary>
    /// The ContainsKey check means OnBoostTimeEnd fires once per stored booster, and ids that are
    /// not stored are ignored.
    /// </summary>
    public static void delTimeBooster(int castleId)
    {
        if (TimeBoosterEnds.ContainsKey(castleId))
        {
            GuildBoostSaveDataHelper.OnBoostTimeEnd(castleId);
            TimeBoosterEnds.Remove(castleId);
        }
    }

    /// <summary>
    /// If the id is already present, the first end time is kept and the new one is ignored.
    /// </summary>
    static public void addTimeBooster(int boostId, DateTime endTime)
    {
        if (!TimeBoosterEnds.ContainsKey(boostId))
        {
            TimeBoosterEnds.Add(boostId, endTime);
        }
    }

    /// <summary>
    /// Time is added in seconds, and a negative value brings the end closer. Ids that are not
    /// stored are ignored.
    /// </summary>
    public static void addTimeToTimeBooster(int boostId, int Time)
    {
        if (TimeBoosterEnds.ContainsKey(boostId))
        {
            TimeBoosterEnds[boostId] = TimeBoosterEnds[boostId].AddSeconds(Time);
        }
    }

    /// <summary>
    /// Moves the end time under a new key. Add throws if that key already exists.
    /// </summary>
    public static void changeTimeBoosterId(int oldId, int newTime)
    {
        if (TimeBoosterEnds.ContainsKey(oldId))
        {
            DateTime EndTime = TimeBoosterEnds[oldId];
            TimeBoosterEnds.Add(newTime, EndTime);
            TimeBoosterEnds.Remove(oldId);
        }
    }

    /// <summary>
    /// Replaces the dictionary, so any keys still queued for deletion will not match and are
    /// skipped.
    /// </summary>
    public static void resetTimeBooster()
    {
        TimeBoosterEnds = new Dictionary<int, DateTime>();
    }


    static GuildCastleData.guildBuildingType GuildCastleReseachBuilding = GuildCastleData.guildBuildingType.NONE;
    static GuildCastleData.guildBuildingType GuildCastleUpgradeBuilding = GuildCastleData.guildBuildingType.NONE;


    /// <summary>
    /// Queued rather than removed at once, because FixedUpdate calls this from inside the foreach
    /// over upgradesToAply.
    /// </summary>
    public static void AplyUpgrade(int key)
    {
        MapManager.instance.UpdateLocationCollectState();
        UpgradesToDel.Add(key);
    }

    public static void AplyBooster(int key)
    {
        MapManager.instance.UpdateLocationCollectState();
        BoostersToDel.Add(key);
    }

    /// <summary>
    /// Duplicate end times are allowed, because each one gets a fresh boostKey.
    /// </summary>
    public static void addNewResearch(DateTime endTime)
    {
        boostersToAply.Add(boostKey, endTime);
        boostKey++;


    }

    static void delResearchItem(int boosterId)
    {
        if (boostersToAply.ContainsKey(boosterId))
        {
            boostersToAply.Remove(boosterId);
        }
    }

    public static void addNewUpgrade(int castleId, DateTime endTime)
    {
        if (!upgradesToAply.ContainsKey(castleId))
        {
            upgradesToAply.Add(castleId, endTime);
        }
    }

    public static void delUpgradeItem(int castleId)
    {
        if (upgradesToAply.ContainsKey(castleId))
        {
            upgradesToAply.Remove(castleId);
        }
    }

    /// <summary>
    /// Returns -1 when no upgrade is pending. Otherwise it returns the key of the last entry
    /// enumerated, which with a single pending upgrade is that castle id.
    /// </summary>
    public static int getCurrentUpgradedItem()
    {
        int retVal = -1;
        foreach (KeyValuePair <int, DateTime> curupgrade in upgradesToAply)
        {
            retVal = curupgrade.Key;
        }

        return retVal;
    }

    /// <summary>
    /// Replaces both dictionaries but leaves boostKey and any queued deletions unchanged.
    /// </summary>
    public static void resetCastleProgress()
    {
        boostersToAply = new Dictionary<int, DateTime>();
        upgradesToAply = new Dictionary<int, DateTime>();
    }

    void Start()
    {
    }
}
