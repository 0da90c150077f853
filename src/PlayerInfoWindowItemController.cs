/*
 * Builds and refreshes the achievement list shown in a player info window. Init runs once per
 * instance: it places a guild container, then one block of achievement rows per subtype with a
 * title for every block but the guild one, and finally a social ID label. Each new row is stacked
 * by EACH_ITEM_SHIFT according to how many rows already exist. Static helpers map each achievement
 * type to its subtype, sprite name, two display values and localized description, reading the
 * player data from PlayerInfoWindow.curAchiev. setToDefaultState blanks the rows, label and guild
 * container, and updateItems refills them from that data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlayerInfoWindowItemController : ElementSlider
{
    /// <summary>
    /// Prefabs loaded lazily from Resources by the properties below and shared by all instances
    /// once loaded.
    /// </summary>
    private static GameObject _achievPref=null;
    private static GameObject _achievTytlePref=null;
    private static GameObject _achievSocialID=null;
    private static GameObject _achievGuildCont=null;
    
    /// <summary>
    /// Rows in creation order; the count drives the vertical offset of each new row, title and the
    /// social ID label.
    /// </summary>
    public List<PlayerInfoWindowItem> achieves = new List<PlayerInfoWindowItem>();

    public static float START_SHIFT = -100f;
    public static float GUILD_CONTAINER_SHIFT = -150f;
    public static float EACH_ITEM_SHIFT = -50f;

    UILabel _SocialID;
    PlayerInfoWindowGuildItem curGuildItem;
    
    /// <summary>
    /// Set at the end of Init so a second Init call builds nothing more.
    /// </summary>
    private bool isInited=false;
    /// <summary>
    /// Static, so the last value passed to Init is the one every instance uses when rows are
    /// positioned.
    /// </summary>
    public static float seperatorPosition;

    /// <summary>
    /// Each prefab property loads on first use and keeps the result in its static field; a failed
    /// load leaves the field null, so the next access tries again.
    /// </summary>
    private static GameObject achievPref
    {
        get
        {
            if(_achievPref==null)
                _achievPref = (GameObject)Resources.Load("Prefabs/PlayerInfoWindowItem");
            return _achievPref;
        }
    }
    private static GameObject achievTytlePref
    {
        get
        {
            if(_achievTytlePref==null)
                _achievTytlePref = (GameObject)Resources.Load("Prefabs/PlayerInfoWindowItemsTytle");
            return _achievTytlePref;
        }
    }

    private static GameObject achievSocialID
    {
        get
        {
            if(_achievSocialID==null)
                _achievSocialID = (GameObject)Resources.Load("Prefabs/PlayerInfoWindowItemsID");
            return _achievSocialID;
        }
    }

    private static GameObject achievGuildCont
    {
        get
        {
            if(_achievGuildCont==null)
                _achievGuildCont = (GameObject)Resources.Load("Prefabs/PlayerInfoWindowGuildItem");
            return _achievGuildCont;
        }
    }

    /// <summary>
    /// Starts from CREATURES and moves the type to GUILD, PVP or ADVENTURE when it is in one of
    /// those groups; the groups do not overlap, so check order does not change the result, and any
    /// unlisted type stays CREATURES.
    /// </summary>
    public static ArchievementsSubType getSubTypeByType(ArchievementsType curType)
    {
        ArchievementsSubType res = ArchievementsSubType.CREATURES;
        if(curType == ArchievementsType.GUILDWARPOINTS || curType == ArchievementsType.GUILDDONATED)
            res = ArchievementsSubType.GUILD;
        if (curType == ArchievementsType.PVPWINRATE ||
            curType == ArchievementsType.PVPBATTLES ||
            curType == ArchievementsType.LONGESTSTRIKE ||
            curType == ArchievementsType.REVENGE ||
            curType == ArchievementsType.TOURNAMENTS ||
            curType == ArchievementsType.TOURNAMENTPOINTS)
        {
            res = ArchievementsSubType.PVP;
        }
        if(curType == ArchievementsType.PLAYDAYS ||
           curType == ArchievementsType.FRIENDS ||
           curType == ArchievementsType.QUESTDAILY ||
           curType == ArchievementsType.QUESTEPIC ||
           curType == ArchievementsType.QUESTMAIN ||
           curType == ArchievementsType.TRIALS ||
           curType == ArchievementsType.STRONGESTHIT ||
           curType == ArchievementsType.GOLDMINEGOLD ||
           curType == ArchievementsType.DEATHS ||
           curType == ArchievementsType.UNITSRAISED ||
           curType == ArchievementsType.PALLPOINTS)
        {
            res = ArchievementsSubType.ADVENTURE;
        }
        return res;
    }

    /// <summary>
    /// Adds a row for each achievement type of the given subtype in enum order, optionally preceded
    /// by a title; TOURNAMENTPOINTS gets a row only when HasAvailableTournament(NO) returns true.
    /// </summary>
    public void creatBySubType(ArchievementsSubType curSyb, bool withTop=true)
    {
        if (withTop)
        {
            GameObject curTop = (GameObject)Instantiate(achievTytlePref);
            curTop.transform.parent = transform;
            // With the default shifts, subtype value n and k rows already added, the title lands
            // at y = -75 - 100n - 50k and the next row at y = -150 - 100n - 50k, so the title sits
            // 75 units above that row.
            curTop.transform.localPosition = new Vector3(0f, -25f + GUILD_CONTAINER_SHIFT + START_SHIFT * (int)(curSyb-1) + EACH_ITEM_SHIFT*(achieves.Count), 1f);
            curTop.name = "tytle_" + curSyb.ToString();
            UILabel curLabel = curTop.GetComponent<UILabel>();
            // The title key is built from the subtype's integer value.
            curLabel.text = Localization.instance.Get("#player_info_sub_type_" + ((int)(curSyb)) + "_title");
        }
        foreach (ArchievementsType curType in Enum.GetValues(typeof(ArchievementsType)))
        {
            if (getSubTypeByType(curType) == curSyb)
            {
                if(curType != ArchievementsType.TOURNAMENTPOINTS || (curType == ArchievementsType.TOURNAMENTPOINTS 
                   && UserDataStorage.HasAvailableTournament(JalviRo.TournamentType.NO)))
                {
                    GameObject curItem = (GameObject)Instantiate(achievPref);
                    curItem.transform.parent = transform;
                    // Local y stacks the row under the earlier ones; the world x is then
                    // overwritten so each row lines up 40 units right of seperatorPosition while
                    // keeping its world y and z.
                    curItem.transform.localPosition = new Vector3(0f, START_SHIFT * (int)curSyb + GUILD_CONTAINER_SHIFT + EACH_ITEM_SHIFT*(achieves.Count), 1f);
                    curItem.transform.position = new Vector3(seperatorPosition + 40f, curItem.transform.position.y, curItem.transform.position.z);
                    curItem.name = "achieve_" + curType;
                    PlayerInfoWindowItem curAchieve = curItem.GetComponent<PlayerInfoWindowItem>();
                    curAchieve.InitAchieve(curType);
                    achieves.Add(curAchieve);
                }
            }
        }
    }

    /// <summary>
    /// Order matters. The guild container goes at START_SHIFT with world x 240 right of the
    /// separator. The GUILD rows follow without a title, then PVP, ADVENTURE and CREATURES each
    /// with a title, and the social ID label last. Each row's height depends on achieves.Count at
    /// the moment it is created.
    /// </summary>
    public void Init(float seperatePos)
    {
        if (isInited)
            return;
        seperatorPosition = seperatePos;
        GameObject curItemGuild = (GameObject)Instantiate(achievGuildCont);
        curItemGuild.transform.parent = transform;
        curItemGuild.transform.localPosition = new Vector3(0f, START_SHIFT, 2f);
        curItemGuild.transform.position = new Vector3(seperatorPosition + 240f, curItemGuild.transform.position.y, curItemGuild.transform.position.z);
        curItemGuild.name = "guilde_conteiner";
        curGuildItem = curItemGuild.GetComponent<PlayerInfoWindowGuildItem>(); 
        // Null shows the container with no guild until updateItems supplies data.
        curGuildItem.Init(null);
        
        
        creatBySubType(ArchievementsSubType.GUILD, false);
        creatBySubType(ArchievementsSubType.PVP);
        creatBySubType(ArchievementsSubType.ADVENTURE);
        creatBySubType(ArchievementsSubType.CREATURES);

        GameObject curSocial = (GameObject)Instantiate(achievSocialID);
        curSocial.transform.parent = transform;
        // Uses a fixed START_SHIFT * 3 instead of a subtype value, plus the height of all rows
        // created above.
        curSocial.transform.localPosition = new Vector3(0f, START_SHIFT*3 + GUILD_CONTAINER_SHIFT + EACH_ITEM_SHIFT * (achieves.Count), 1f);
        curSocial.name = "tytle_socialID";
        
        _SocialID = curSocial.GetComponent<UILabel>();
        // Left empty until updateItems fills in the player's social ID.
        _SocialID.text = string.Empty;
        isInited = true;
    }

    /// <summary>
    /// Returns the window to its blank state without destroying anything, so the same rows can be
    /// reused for another player.
    /// </summary>
    public void setToDefaultState()
    {
        foreach (PlayerInfoWindowItem item in achieves)
        {
            item.Reset();
        }
        if (_SocialID != null)
        {
            _SocialID.text = string.Empty;
        }
        if (curGuildItem != null)
        {
            curGuildItem.Init(null);
        }
    }

    /// <summary>
    /// Refreshes each row and fills the social ID and guild data from PlayerInfoWindow.curAchiev,
    /// so that object has to be set before this runs.
    /// </summary>
    public void updateItems()
    {
        foreach (PlayerInfoWindowItem item in achieves)
        {
            item.UpdateItem();
        }
        if (_SocialID != null)
        {
            _SocialID.text = Localization.instance.Get("#player_info_window_socialid_str").Replace("%val%", PlayerInfoWindow.curAchiev.UserSocialId);
        }
        if (curGuildItem != null)
        {
            PlayerInfoWindowGuildItem.PlayerInfowWindowGuildData curData = new PlayerInfoWindowGuildItem.PlayerInfowWindowGuildData();
            // Concatenating string.Empty turns the place value into a string.
            curData.guild_place = PlayerInfoWindow.curAchiev.GuildPlace + string.Empty;
            curData.guild_pref = PlayerInfoWindow.curAchiev.GuildBadge;
            curData.guld_name = PlayerInfoWindow.curAchiev.GuildName;
            curData.guild_status = PlayerInfoWindow.curAchiev.GuildStatus;
            // A player with no guild name gets null, the same empty container state that
            // setToDefaultState sets.
            if (string.IsNullOrEmpty(curData.guld_name))
                curData = null;
            curGuildItem.Init(curData);
        }
    }

    /// <summary>
    /// FindLast returns null when no PLAYDAYS row exists, for example before Init, and the value is
    /// then dropped.
    /// </summary>
    public void updatePlayDays(int value)
    {
        PlayerInfoWindowItem curAchieve = achieves.FindLast(x => x.curType == ArchievementsType.PLAYDAYS);
        if (curAchieve != null)
        {
            curAchieve.ManualSet(value);
        }
    }
    
    /// <summary>
    /// Types without a case here return an empty string.
    /// </summary>
    public static string getArchievSpriteByType(ArchievementsType type)
    {
        string spriteName = string.Empty;
        switch (type)
        {
            case ArchievementsType.GUILDDONATED:
                spriteName = "bank_icon";
                break;
            case ArchievementsType.GUILDWARPOINTS:
                spriteName = "gorn";
                break;
            case ArchievementsType.PLAYDAYS:
                spriteName = "clock";
                break;
            case ArchievementsType.FRIENDS:
                spriteName = "invite_icon";
                break;
            case ArchievementsType.LONGESTSTRIKE:
                spriteName = "blood_sword";
                break;
            case ArchievementsType.PVPBATTLES:
                spriteName = "swords";
                break;
            case ArchievementsType.PVPWINRATE:
                spriteName = "crown";
                break;
                
            case ArchievementsType.UNITSSUMMONED:
                spriteName = "summon_icon";
                break;
            case ArchievementsType.SETSCOMPLETED:
                spriteName = "beastiary_icon";
                break;
            case ArchievementsType.UNITSMET:
                spriteName = "all";
                break;
                
            case ArchievementsType.QUESTEPIC:
                spriteName = "quest_scen_icon";
                break;
            case ArchievementsType.QUESTDAILY:
                spriteName = "quest_daily_icon";
                break;
            case ArchievementsType.QUESTMAIN:
                spriteName = "quest_main_icon";
                break;
            case ArchievementsType.TRIALS:
                spriteName = "skull_rune";
                break;

            case ArchievementsType.MONSTERSCATCH:
                spriteName = "cage";
                break;
            case ArchievementsType.UNITSELIT:
                spriteName = "skill_blind";
                break;
            case ArchievementsType.UNITSORBS:
                spriteName = "skill_plus_atk";
                break;
            case ArchievementsType.ALLUNITS:
                spriteName = "shater_1";
                break;
            case ArchievementsType.STRONGESTHIT:
                spriteName = "skill_strela";
                break;
            case ArchievementsType.PALLPOINTS:
                spriteName = "cursor_klass";
                break;
            case ArchievementsType.REVENGE:
                spriteName = "skill_crit";
                break;
            case ArchievementsType.TOURNAMENTS:
                spriteName = "star_gold";
                break;
            case ArchievementsType.TOURNAMENTPOINTS:
                spriteName = "cup";
                break;
            case ArchievementsType.UNITSSHADOWS:
                spriteName = "buy_slot";
                break;
            case ArchievementsType.GOLDMINEGOLD:
                spriteName = "gold_bag";
                break;
            case ArchievementsType.UNITSEVOLVE:
                spriteName = "evolve_icon";
                break;
            case ArchievementsType.UNITSMEGAEVOLVED:
                spriteName = "evolve_icon";
                break;
            case ArchievementsType.UNITSFUSE:
                spriteName = "fuse_icon";
                break;
            case ArchievementsType.UNITSEVO:
                spriteName = "egg_icon";
                break;
            case ArchievementsType.DEATHS:
                spriteName = "no_die";
                break;
            case ArchievementsType.UNITSRAISED:
                spriteName = "all_death";
                break;
        }
        return spriteName;
    }

    /// <summary>
    /// Returns 0 when no achievement data is loaded and for any type without a case; PLAYDAYS is
    /// read from curEnemy instead and is 0 when that is null.
    /// </summary>
    public static int getArchievVal1ByType(ArchievementsType type)
    {
        int val=0;
        if(PlayerInfoWindow.curAchiev==null)
            return val;
        switch (type)
        {
            case ArchievementsType.GUILDDONATED:
                val = PlayerInfoWindow.curAchiev.GuildDonated;
                break;
            case ArchievementsType.GUILDWARPOINTS:
                val = PlayerInfoWindow.curAchiev.GuildWarPoints;
                break;
            case ArchievementsType.PLAYDAYS:
                val = PlayerInfoWindow.curEnemy!=null ? PlayerInfoWindow.curEnemy.totalPlayDays : 0;
                break;
                
            case ArchievementsType.ALLUNITS:
                val = PlayerInfoWindow.curAchiev.UnitsInArmy;
                break;
            case ArchievementsType.DEATHS:
                val = PlayerInfoWindow.curAchiev.PVEDefeated;
                break;
            case ArchievementsType.FRIENDS:
                val = PlayerInfoWindow.curAchiev.FriendsCount;
                break;
            case ArchievementsType.GOLDMINEGOLD:
                val = PlayerInfoWindow.curAchiev.GoldInGoldMineGot;
                break;
            case ArchievementsType.LONGESTSTRIKE:
                val = PlayerInfoWindow.curAchiev.TheLongestStrike;
                break;
            case ArchievementsType.MONSTERSCATCH:
                val = PlayerInfoWindow.curAchiev.UnitsCatched;
                break;
            case ArchievementsType.PALLPOINTS:
                val = PlayerInfoWindow.curAchiev.PalPointsGot;
                break;
            // PVPBATTLES and PVPWINRATE both take the win count here, and getArchievVal2ByType
            // gives both the played count, so the win rate is derived from the pair.
            case ArchievementsType.PVPBATTLES:
                val = PlayerInfoWindow.curAchiev.PvpWins;
                break;
            case ArchievementsType.PVPWINRATE:
                val = PlayerInfoWindow.curAchiev.PvpWins;
                break;
            case ArchievementsType.QUESTEPIC:
                val = PlayerInfoWindow.curAchiev.EpicQuestsCompleted;
                break;
            case ArchievementsType.QUESTDAILY:
                val = PlayerInfoWindow.curAchiev.DailyQuestsCompleted;
                break;
            case ArchievementsType.QUESTMAIN:
                val = PlayerInfoWindow.curAchiev.MainQuestsCompleted;
                break;
            case ArchievementsType.TRIALS:
                val = PlayerInfoWindow.curAchiev.TrialsCompleted;
                break;
            case ArchievementsType.REVENGE:
                val = PlayerInfoWindow.curAchiev.RevengeSuccessTimes;
                break;
            case ArchievementsType.SETSCOMPLETED:
                val = PlayerInfoWindow.curAchiev.SetsCompleted;
                break;
            case ArchievementsType.STRONGESTHIT:
                val = PlayerInfoWindow.curAchiev.StrongestHit;
                break;
            case ArchievementsType.TOURNAMENTS:
                val = PlayerInfoWindow.curAchiev.TournamentsPlayed;
                break;
            case ArchievementsType.TOURNAMENTPOINTS:
                // Tournament points count only while a tournament is available and its id matches
                // the last tournament this player played; otherwise the value stays 0.
                if(UserDataStorage.HasAvailableTournament(JalviRo.TournamentType.NO)
                    && TournamentsDataHelper.GetActualTournamentId()==PlayerInfoWindow.curAchiev.LastPlayTournamentId)
                    val = PlayerInfoWindow.curAchiev.TournamentPoints;
                break;
            case ArchievementsType.UNITSELIT:
                val = PlayerInfoWindow.curAchiev.EliteUnitsGot;
                break;
            case ArchievementsType.UNITSORBS:
                val = PlayerInfoWindow.curAchiev.OrbUnitsGot;
                break;
            case ArchievementsType.UNITSEVO:
                val = PlayerInfoWindow.curAchiev.EvoCatched;
                break;
            case ArchievementsType.UNITSEVOLVE:
                val = PlayerInfoWindow.curAchiev.UnitsEvolved;
                break;
            case ArchievementsType.UNITSFUSE:
                val = PlayerInfoWindow.curAchiev.UnitsFused;
                break;
            case ArchievementsType.UNITSMEGAEVOLVED:
                val = PlayerInfoWindow.curAchiev.MegaEvolvedCount;
                break;
            case ArchievementsType.UNITSMET:
                val = PlayerInfoWindow.curAchiev.UnitsMet;
                break;
            case ArchievementsType.UNITSRAISED:
                val = PlayerInfoWindow.curAchiev.UnitsRevived;
                break;
            case ArchievementsType.UNITSSHADOWS:
                val = PlayerInfoWindow.curAchiev.ShadowsInShadowCastleGot;
                break;
            case ArchievementsType.UNITSSUMMONED:
                val = PlayerInfoWindow.curAchiev.UnitsSummoned;
                break;
        }

        return val;
    }
    /// <summary>
    /// Second value for types shown as a pair, such as wins out of battles played or sets completed
    /// out of all sets; every other type gets 0, as does a missing data object.
    /// </summary>
    public static int getArchievVal2ByType(ArchievementsType type)
    {
        int val=0;
        if(PlayerInfoWindow.curAchiev==null)
            return val;
        switch (type)
        {
            case ArchievementsType.PVPBATTLES:
                val = PlayerInfoWindow.curAchiev.PvpPlayed;
                break;
            case ArchievementsType.PVPWINRATE:
                val = PlayerInfoWindow.curAchiev.PvpPlayed;
                break;
            case ArchievementsType.FRIENDS:
                val = PlayerInfoWindow.curAchiev.MaxFriendsCount;
                break;
            case ArchievementsType.SETSCOMPLETED:
                val = SetsDataHelper.AllSetsList.Count;
                break;
            case ArchievementsType.UNITSMET:
                val = MonsterDataHelper.All_Monsters_Can_Meet_Count;
                break;
        }
        return val;
    }

    /// <summary>
    /// Looks up the key "#achieve_" + upper-case type name + "_descr" and fills %val1% and %val2%;
    /// values of zero or below are written as "0".
    /// </summary>
    public static string getArchievDescrByTypeAndVal(ArchievementsType type, int val1=0, int val2=0)
    {
        string descrRes = "#achieve_" + type.ToString().ToUpper() + "_descr";
        descrRes = Localization.instance.Get(descrRes);
        string val1Str = val1 > 0 ? val1 + string.Empty : "0";
        string val2Str = val2 > 0 ? val2 + string.Empty : "0";
        if (type == ArchievementsType.GOLDMINEGOLD)
        {
            // Values of at least one million are shown in thousands with a "k" suffix, truncated:
            // 2,500,000 becomes "2500k", while 999,999 stays "999999".
            string goldVal = val1 / 1000000 > 0 ? val1 / 1000 + "k" : val1 + string.Empty;
            val1Str = string.Empty + goldVal;
        }
        if (type == ArchievementsType.PVPWINRATE)
        {
            // Win percentage truncated to an integer, with 0 when no battles were played: 37 wins
            // of 50 gives 74, and 2 of 3 gives 66. The second placeholder is then set to "0".
            int curPercent = val2 == 0 ? 0 : (int) (100.0 * ((double) val1 / (double) val2));
            val1Str = curPercent + string.Empty;
            val2Str =  "0";
        }
        descrRes = descrRes.Replace("%val1%", val1Str);
        descrRes = descrRes.Replace("%val2%", val2Str);
        return descrRes;
    }
} 
