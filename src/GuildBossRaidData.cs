/*
 * Holds the state of one guild boss raid: shared raid info (boss HP, start, end, deadline for
 * sending damage) and the player's own participation record. Properties read and write straight
 * through to these two objects. The static raid config and a boss monster copy are loaded lazily
 * on first use. Timing checks compare server time with these dates and with the configured fight
 * interval.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

[Serializable]
public class GuildRaidInfo
{
    public long raidId;

    public int raidDataId;

    public int bossHp;

    public DateTime startRaidDate;
    
    public DateTime endRaidDate;

    public DateTime endSendDamageTime;
}

[Serializable]
public class GuildRaidParticipantInfo
{
    public DateTime lastFoughtDate;

    public int lastDealtDamage;

    public int position;

    public int damage;
}

[Serializable]
public class GuildBossRaidData
{
    public GuildRaidInfo guildRaidInfo;

    public GuildRaidParticipantInfo guildRaidParticipantInfo;

    private GuildBossRaidDataStatic _staticData = null;
    private MonsterData _bossMonster = null;
    

    /// <summary>
    /// Leaves both info objects null until deserialization fills them, and every property
    /// dereferences them.
    /// </summary>
    public GuildBossRaidData()
    {
        
    }

    public GuildBossRaidData(int raidDataId, DateTime startRaidDate, int bossHp)
    {
        _staticData = GuildBossRaidsDataHelper.GetAllBossRaidById(raidDataId);
        // Damage can still be sent for Constants.GuildBossRaidEndTime after the fight window
        // closes.
        var endRaidDate = startRaidDate.Add(_staticData.fightTime);  
        var endSendDamageTime = endRaidDate.Add(Constants.GuildBossRaidEndTime);

        guildRaidInfo = new GuildRaidInfo()
        {
            raidDataId = raidDataId,
            bossHp = bossHp,
            startRaidDate = startRaidDate,
            endRaidDate = endRaidDate,
            endSendDamageTime = endSendDamageTime
        };

        guildRaidParticipantInfo = new GuildRaidParticipantInfo()
        {
            lastFoughtDate = DateTime.MinValue     
        };
    }

    public long raidId
    {
        get { return guildRaidInfo.raidId; }
    }
    public DateTime startRaidDate
    {
        get { return guildRaidInfo.startRaidDate; }
    }
    public DateTime endRaidDate
    {
        get { return guildRaidInfo.endRaidDate; }
    }

    public DateTime endSendDamageTime
    {
        get { return guildRaidInfo.endSendDamageTime; }
    }
    
    public int bossHp
    {
        get { return guildRaidInfo.bossHp; }
        set { guildRaidInfo.bossHp = value; }
    }

    public DateTime lastFoughtDate
    {
        get { return guildRaidParticipantInfo.lastFoughtDate; }
        set { guildRaidParticipantInfo.lastFoughtDate = value; }
    }
    
    public int lastDamage
    {
        get { return guildRaidParticipantInfo.lastDealtDamage; }
        set { guildRaidParticipantInfo.lastDealtDamage = value; }
    }

    public int damage
    {
        get { return guildRaidParticipantInfo.damage; }
        set { guildRaidParticipantInfo.damage = value; }
    }

    public bool IsWon
    {
        // Overkill that drives HP negative still counts as won.
        get { return bossHp <= 0; }
    }
    
    public GuildBossRaidDataStatic staticData
    {
        get
        {
            if (_staticData == null)
            {
                _staticData = GuildBossRaidsDataHelper.GetAllBossRaidById(guildRaidInfo.raidDataId);
            }
            return _staticData;
        }
    }

    public MonsterData bossMonster
    {
        get
        {
            if (_bossMonster == null)
            {
                // The clone is made once and takes bossHp as it is at that moment; later changes
                // to bossHp do not reach the cached monster.
                _bossMonster = staticData.bossMonster.Clone(true, false);
                _bossMonster.health = bossHp;
            }
            return _bossMonster;
        }
    }

    public bool CanSendDamage()
    {
        return UserDataStorage.serverNowTime < endSendDamageTime;
    }

    public TimeSpan UntilEndRaid()
    {
        return endRaidDate - UserDataStorage.serverNowTime;
    }

    public bool CanStartFightBossRaid()
    {
        var isInRaid = UserDataStorage.serverNowTime < endRaidDate;
        var interval = UserDataStorage.serverNowTime - lastFoughtDate;
        // Fighting needs the raid still running and strictly more than fightInterval since the
        // last fight.
        return isInRaid && interval > staticData.fightInterval;
    }

    public TimeSpan TimeLeftUntilCanStartFightBossRaid()
    {
        var interval = UserDataStorage.serverNowTime - lastFoughtDate;
        // Turns zero or negative once a new fight is allowed.
        return staticData.fightInterval - interval;
    }

    public string GetUntilEndShort()
    {
        var value = UntilEndRaid();

        // Days fold into hours, so 1 day 2 h 5 min 3 s prints as "26:05:03".
        var hours = value.Hours + value.Days * 24;
        var hStr = (hours < 10 ? "0" : string.Empty) + hours;
        var mStr = (value.Minutes < 10 ? "0" : string.Empty) + value.Minutes;
        var sStr = (value.Seconds < 10 ? "0" : string.Empty) + value.Seconds;

        return hStr + ":" + mStr + ":" + sStr;
    }
    
}
