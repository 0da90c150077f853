/*
 * Holds one row of a boss raid damage rating. GetFakeElements builds count random rows and puts
 * the current user's name, level and account id at a randomly chosen index.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Random = UnityEngine.Random;

[Serializable]
public class GuildBossRaidRatingData
{
    public string accountId;

    public string playerName;

    public float level;

    public string playerCountry;

    public int isFriend;

    public int position;

    public int damage;
    


    public string GetSpriteByCountry()
    {
        return AtlasHandler.GetSpriteByCountry(playerCountry);
    }

    /// <summary>
    /// True only when isFriend is exactly 1.
    /// </summary>
    public bool Is_Friend
    {
        get { return isFriend == 1; }
    }
    
    public override string ToString()
    {
        return string.Format("GuildBossRaidRatingData. accountId: {0}, playerName: {1}, position: {2}, damage: {3}", 
            accountId, playerName, position, damage);
    }

    public static List<GuildBossRaidRatingData> GetFakeElements(GuildBossRaidData raidData, int count)
    {
        var array = new List<GuildBossRaidRatingData>();
                
        // Only the index equal to userPos gets the user's data; every other index gets random
        // data.
        var userPos = MyUtil.GlobalRandomInt(0, count); // set user position - for fake rating

        for (var i = 0; i < count; ++i)
        {
            string accountId, pName, country;
            int level, isFriend;
                    
            if (i == userPos) // should add user - fake
            {
                accountId = JalviRo.GetAccountId();
                pName = UserDataStorage.UserName;
                // Level is cast to int here and then widened back into the float field.
                level = (int) UserDataStorage.Level;
                country = "RU";
                isFriend = 0;
            }
            else // not user - just fake
            {
                accountId = MyUtil.RandomString(10);    
                pName = MyUtil.GetRandomGuestName();
                level = MyUtil.GlobalRandomInt(10, 50);
                country = "RU";
                isFriend = Common.IsChance(0.3f, false) ? 1 : 0;
            }
            
            // construct rating element
            var element = new GuildBossRaidRatingData
            {
                accountId = accountId,
                playerName = pName,
                level = level,
                playerCountry = country,
                isFriend = isFriend,
                position = i,
                damage = MyUtil.GlobalRandomInt(0, 10000000)
            };

            array.Add(element);
        }
        
        return array;
    }
}
