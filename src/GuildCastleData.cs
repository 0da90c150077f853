/*
 * Builds one guild castle building entry from a table row of column names and values, turning each
 * known column into a typed field. Integer columns go through int.TryParse, the type column
 * through getBuildingTypeByString, and the three booster columns through getIntListFromString. The
 * enum's numeric values are the same codes that GuildCastleSaveData stores in update_building.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[Serializable]
public class GuildCastleData
{
    public int id;
    public GuildCastleData.guildBuildingType type;
    public string sprite;
    public int level;
    public int unlockGuildRank;
    public int upgradeCostCount;
    public int upgradeTime;
    public int researchCostCount;
    public int researchTime;
    public List<int> boostersUnlock;
    public List<int> boostersCost;
    public List<int> boostersBoss;

    /// <summary>
    /// Values are explicit and not consecutive: 4 and 5 have no member, and NONE (-1) is the result
    /// for any unrecognized type name.
    /// </summary>
    public enum guildBuildingType
    {
        SHOP = 3,
        BOOSTERS_ANIMALS = 0,
        BOOSTERS_DEMONS = 2,
        BOOSTERS_HUMANS = 1,
        BOOSTERS_ALL = 6,
        BOSS_RAID = 7,
        NONE = -1
    }

    /// <summary>
    /// Columns are matched by exact name and unknown columns are skipped. A field whose column is
    /// absent keeps its default, so the booster lists stay null rather than empty.
    /// </summary>
    public GuildCastleData(MyDataRow row)
    {
        for (int i = 0; i < row.Columns.Length; i++)
        {
            string columns = row.Columns[i];
            // A null cell becomes the text "no attribute", which parses to 0, maps to NONE and
            // yields an empty list.
            string str = row.ItemArray[i] != null ? row.ItemArray[i].ToString() : "no attribute";

            int attributeInt = 0;
            // A failed parse leaves attributeInt at 0, so a non-numeric cell in an integer column
            // is stored as 0 rather than rejected.
            int.TryParse(str, out attributeInt);

            switch (columns)
            {
                case "id":
                    this.id = attributeInt;
                    break;
                case "type":
                    this.type = GuildCastleData.getBuildingTypeByString(str);
                    break;
                case "sprite":
                    this.sprite = str;
                    break;
                case "level":
                    this.level = attributeInt;
                    break;
                case "unlock_guild_rank":
                    this.unlockGuildRank = attributeInt;
                    break;
                case "upgrade_cost":
                    this.upgradeCostCount = attributeInt;
                    break;
                case "upgrade_time":
                    this.upgradeTime = attributeInt;
                    break;
                case "research_cost":
                    this.researchCostCount = attributeInt;
                    break;
                case "research_time":
                    this.researchTime = attributeInt;
                    break;
                case "boosters_unlocked":
                    this.boostersUnlock = getIntListFromString(str);
                    break;
                case "boosters_cost":
                    this.boostersCost = getIntListFromString(str);
                    break;
                case "boss_boosters":
                    this.boostersBoss = getIntListFromString(str);
                    break;

            }
        }
    }

    /// <summary>
    /// Matching ignores case because the name is upper-cased first, so "boss_raid" gives BOSS_RAID.
    /// Any other text, including an empty string, gives NONE.
    /// </summary>
    public static guildBuildingType getBuildingTypeByString(string name)
    {
        guildBuildingType resultType = GuildCastleData.guildBuildingType.NONE;

        switch (name.ToUpper())
        {
            case "BOOSTERS_ANIMALS":
                resultType = GuildCastleData.guildBuildingType.BOOSTERS_ANIMALS;
                break;
            case "BOOSTERS_DEMONS":
                resultType = GuildCastleData.guildBuildingType.BOOSTERS_DEMONS;
                break;
            case "BOOSTERS_HUMANS":
                resultType = GuildCastleData.guildBuildingType.BOOSTERS_HUMANS;
                break;
            case "BOOSTERS_ALL":
                resultType = GuildCastleData.guildBuildingType.BOOSTERS_ALL;
                break;
            case "BOSS_RAID":
                resultType = GuildCastleData.guildBuildingType.BOSS_RAID;
                break;
            case "SHOP":
                resultType = GuildCastleData.guildBuildingType.SHOP;
                break;
        }
        return resultType;
        
    }

    /// <summary>
    /// Spaces are stripped, the text is split on commas, and pieces that fail to parse are dropped
    /// without error. For example, "1, 2,x,3" becomes "1,2,x,3" and then the list 1, 2, 3, while an
    /// empty string gives an empty list.
    /// </summary>
    private List<int> getIntListFromString(string curStr)
    {

        string[] array = curStr.Replace(" ", string.Empty).Split(new char[]
        {
            ','
        });

        int attributeInt = 0;
        List<int> list = new List<int>();

        foreach (string text in array)
        {
            attributeInt = 0;
            if (int.TryParse(text, out attributeInt))
            {
                list.Add(attributeInt);
            }
        }

        return list;
    }

}
