/*
 * Holds a guild's castle save state: one integer per building kind plus the single upgrade in
 * progress, kept as an integer code and a date string. The upgradedType and upgradedEnd properties
 * convert those raw fields to a building type and a DateTime, with -1 and "None" meaning no
 * upgrade. Two factory methods build empty instances, and ToString dumps every field as text.
 */
using System;
using System.Globalization;
using UnityEngine;

[Serializable]
public class GuildCastleSaveData
{
    public int guild_id;
    /// <summary>
    /// Raw upgrade code matching the guildBuildingType numbers. Read and write it through
    /// upgradedType, which maps it to and from the enum.
    /// </summary>
    public int update_building;
    /// <summary>
    /// Holds either "None" or a timestamp in the exact pattern that upgradedEnd reads and writes.
    /// </summary>
    public string end_update_datetime;
    public int animals;
    public int humans;
    public int demons;
    public int shop;
    public int summon;
    public int warcamp;
    public int boss_raid;
    public int all;

    public GuildCastleSaveData()
    {
    }
    public DateTime upgradedEnd
    {
        get
        {
            // A missing end time comes back as a default DateTime rather than null, so callers
            // cannot tell it apart from a stored value of that same minimum date.
            DateTime dateTime = new DateTime();
            if (end_update_datetime != "None")
            {
                // ParseExact accepts only this pattern, including exactly six fractional digits. A
                // value with fewer digits or other separators throws FormatException instead of
                // being read loosely.
                dateTime = DateTime.ParseExact(end_update_datetime, "yyyy-MM-dd HH:mm:ss.ffffff", CultureInfo.InvariantCulture);
            }
            return dateTime;
        }
        set
        {
            // Writing and reading both use the invariant culture, so the string matches the
            // exact pattern on every device.
            end_update_datetime = value.ToString("yyyy-MM-dd HH:mm:ss.ffffff", CultureInfo.InvariantCulture);
        }
    }
    public GuildCastleData.guildBuildingType upgradedType 
    {
        get
        {
            GuildCastleData.guildBuildingType resultType = GuildCastleData.guildBuildingType.NONE;
            // Codes 4, 5 and any value outside 0 to 7, including the -1 marker, read as NONE.
            switch (update_building)
            {
                case 0:
                    resultType = GuildCastleData.guildBuildingType.BOOSTERS_ANIMALS;
                    break;
                case 1:
                    resultType = GuildCastleData.guildBuildingType.BOOSTERS_HUMANS;
                    break;
                case 2:
                    resultType = GuildCastleData.guildBuildingType.BOOSTERS_DEMONS;
                    break;
                case 3:
                    resultType = GuildCastleData.guildBuildingType.SHOP;
                    break;
                case 4:
                    break;
                case 5:
                    break;
                case 6:
                    resultType = GuildCastleData.guildBuildingType.BOOSTERS_ALL;
                    break;
                case 7:
                    resultType = GuildCastleData.guildBuildingType.BOSS_RAID;
                    break;
            }
            return resultType;
        }
        set
        {
            // NONE, and any value without a case, is stored as -1. A stored 4 or 5 therefore reads
            // as NONE and becomes -1 if written back.
            int resultType = -1;
            switch (value)
            {
                case GuildCastleData.guildBuildingType.BOOSTERS_ANIMALS:
                    resultType = 0;
                    break;
                case GuildCastleData.guildBuildingType.BOOSTERS_HUMANS:
                    resultType = 1;
                    break;
                case GuildCastleData.guildBuildingType.BOOSTERS_DEMONS:
                    resultType = 2;
                    break;
                case GuildCastleData.guildBuildingType.SHOP:
                    resultType = 3;
                    break;
                case GuildCastleData.guildBuildingType.BOOSTERS_ALL:
                    resultType = 6;
                    break;
                case GuildCastleData.guildBuildingType.BOSS_RAID:
                    resultType = 7;
                    break;
                
            }
            update_building = resultType;
        }
    } 

    /// <summary>
    /// Unlike CreatedGuildCastleSaveData, this leaves guild_id at 0. Only the two upgrade fields
    /// are set, to their no-upgrade markers, and every counter stays at its default of 0.
    /// </summary>
    public static GuildCastleSaveData GetFakeGuildCastleSaveData()
    {
        return new GuildCastleSaveData { update_building = -1, end_update_datetime = "None" };
    }

    /// <summary>
    /// The name, slogan, badge and auto_accept arguments are not stored. guild_id -1 marks a guild
    /// with no id yet. No upgrade is running: update_building -1 reads back as NONE and
    /// end_update_datetime "None" as default(DateTime).
    /// </summary>
    public static GuildCastleSaveData CreatedGuildCastleSaveData(string name, string slogan, string badge, int auto_accept)
    {
        GuildCastleSaveData result = new GuildCastleSaveData();
        result.guild_id = -1;
        result.update_building = -1;
        result.end_update_datetime = "None";
        result.animals = 0;
        result.humans = 0;
        result.demons = 0;
        result.shop = 0;
        result.summon = 0;
        result.warcamp = 0;
        result.boss_raid = 0;
        result.all = 0;

        return result;
    }

    /// <summary>
    /// Prints the raw end_update_datetime string and does not parse it, so "None" or any other
    /// stored text appears exactly as it is.
    /// </summary>
    public override string ToString()
    {
        string result = "LocationData{" +
             "guild_id=" + guild_id +
             ",update_building=" + update_building +
             ",animals='" + animals +
             "',humans= " + humans +
             " warcamp " + warcamp +
             " demons " + demons +
             " shop " + shop +
             " summon " + summon +
             " all " + all +
             " end_update_datetime " + end_update_datetime +
             " boss_raid " + boss_raid;
        return result;
    }

}
