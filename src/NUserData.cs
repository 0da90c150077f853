/*
 * Keeps a player's whole profile in one serializable object. A UserData record (user_data) holds
 * the stored fields and is reached through pass-through properties, while runtime lists of
 * monsters, items and quests sit beside the save-form lists inside it. Each load path shown
 * replaces user_data and then rebuilds the runtime lists from the save lists in the order
 * monsters, items, quests; saving runs the opposite conversions before the record is serialized.
 * The two forms are separate copies, so edits to the runtime lists reach storage only after the
 * matching Save...ToSaveData call. The static _instance is the shared current profile, and a
 * static string holds an in-memory backup that outlives any instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using CodeStage.AntiCheat.ObscuredTypes;

[System.Serializable]
public class NUserData
{
	/// <summary>
	/// Names that InitUserName treats as unset: a user_id equal to either constant is swapped for a
	/// random guest name.
	/// </summary>
	public const string DEFAULT_NAME = "Stranger";
	public const string OLD_DEFAULT_NAME = "LSDManiac";
	
    /// <summary>
    /// Key for the serialized profile in EncryptedPlayerPrefs: LoadUserFromLocal reads it,
    /// SaveUserDataToLocal writes it and DeletePlayerPrefs removes it.
    /// </summary>
    private const string ALL_USER_DATA = "all_user_data";
    private const string BACKUP_BEFORE_CAMP_USER_DATA = "clone_user_data_before_camp";

    /// <summary>
    /// Current profile shared through static access; GetInstance builds one when it is null, and
    /// LoadUserFromLocal, SetLoadedUserData and LoadFromBackupData assign it.
    /// </summary>
    public static NUserData _instance;

    /// <summary>
    /// Every pass-through property below reads and writes through this reference, so assigning a
    /// new UserData, as the load methods do, changes what all of them return at once.
    /// </summary>
    public UserData user_data; //тут digits date только в обсфусц и json типы

	/// <summary>
	/// Runtime monster objects, rebuilt from user_data's save lists by LoadMonstersFromSaveData and
	/// turned back into them by SaveMonstersToSaveData.
	/// </summary>
	public List<MonsterData> backpack_monsters;
	public List<MonsterData> army_monsters;

	/// <summary>
	/// Runtime items; InitItems and LoadItemsFromSaveData replace this list, and
	/// SaveItemsToSaveData copies it to items_save.
	/// </summary>
	public List<ItemData> items;

	public List<RemoteRewardData> tournament_rewards;
    public List<RemoteRewardData> daily_rewards;
    public List<RemoteRewardData> custom_rewards;
    public List<RemoteRewardData> social_rewards;

    private static UserData backupedUserData;
    /// <summary>
    /// Serialized backup held only in memory; being static, it survives a new _instance. An empty
    /// string means no backup: SaveToBackupData fills it, and LoadFromBackupData, DeleteBackup and
    /// DeletePlayerPrefs clear it.
    /// </summary>
    private static string backupedUserDataString = string.Empty;

    /// <summary>
    /// Runtime quests; LoadQuestsFromSaveData rebuilds them from quests_save and
    /// SaveQuestsToSaveData writes them back.
    /// </summary>
    public List<QuestData> quests;

    /// <summary>
    /// Starts with a fresh UserData whose arrays its own InitArrays sets up. The runtime lists for
    /// monsters, items and quests stay null until a load or init method fills them, so list methods
    /// called before that throw NullReferenceException.
    /// </summary>
    public NUserData()
    {
        user_data = new UserData();
        user_data.InitArrays();
    }

    #region UserData
    /// <summary>
    /// None of these pass-through properties holds state of its own: each reads or writes the
    /// matching field in user_data.attributes, so every one of them throws if attributes is null.
    /// </summary>
    public string user_id
    {
        get { return user_data.attributes.user_id; }
        set { user_data.attributes.user_id = value; }
    }
    public string user_country
    {
        get { return user_data.attributes.user_country; }
        set { user_data.attributes.user_country = value; }
    }
    public string firstRedeemLink
    {
        get { return user_data.attributes.firstRedeemLink; }
        set { user_data.attributes.firstRedeemLink = value; }
    }
    public string kongRealId
    {
        get { return user_data.attributes.kongRealId; }
        set { user_data.attributes.kongRealId = value; }
    }
    public string webPlatformRealId
    {
        get { return user_data.attributes.webPlatformRealId; }
        set { user_data.attributes.webPlatformRealId = value; }
    }
    public string steamUsedDLC
    {
        get { return user_data.attributes.steamUsedDLC; }
        set { user_data.attributes.steamUsedDLC = value; }
    }
    public string TodayUsingRedeems
    {
        get { return user_data.attributes.TodayUsingRedeems; }
        set { user_data.attributes.TodayUsingRedeems = value; }
    }
    public string RateGameWindowShowAfter
    {
        get { return user_data.attributes.rate_game_window_showe_after; }
        set { user_data.attributes.rate_game_window_showe_after = value; }
    }
    public string facebookId
    {
        get { return user_data.attributes.facebookId; }
        set { user_data.attributes.facebookId = value; }
    }
	public string email
	{
		get { return user_data.attributes.email; }
		set { user_data.attributes.email = value; }
	}
	public string OkAlbumAid
	{
		get { return user_data.attributes.OkAlbumAid; }
		set { user_data.attributes.OkAlbumAid = value; }
	}
	public string lastDeviceId
	{
		get { return user_data.attributes.lastDeviceId; }
		set { user_data.attributes.lastDeviceId = value; }
	}
    
    ///resources
    public double gold
    {
        get { return user_data.attributes.gold; }
        set { user_data.attributes.gold = value; }
    }
    /// <summary>
    /// The value is stored before the range check, so an out-of-range amount is kept and only
    /// logged: setting -5 stores -5 and writes an error, as does 1,000,001, while 0 and 1,000,000
    /// pass silently.
    /// </summary>
    public double gems
    {
        get { return user_data.attributes.gems; }
        set { user_data.attributes.gems = value;
        if (value < 0f || value > 1000000f)
        {
            Debug.LogError("Wrong gems value: " + value);
        }
        }
    }
    public float essence
    {
        get { return user_data.attributes.essence; }
        set { user_data.attributes.essence = value; }
    }
    public float essence_blue
    {
        get { return user_data.attributes.essence_blue; }
        set { user_data.attributes.essence_blue = value; }
    }
    public float essence_gold
    {
        get { return user_data.attributes.essence_gold; }
        set { user_data.attributes.essence_gold = value; }
    }
    public float essence_green
    {
        get { return user_data.attributes.essence_green; }
        set { user_data.attributes.essence_green = value; }
    }
    public float essence_red
    {
        get { return user_data.attributes.essence_red; }
        set { user_data.attributes.essence_red = value; }
    }
    public float lucky_gems
    {
        get { return user_data.attributes.lucky_gems; }
        set { user_data.attributes.lucky_gems = value; }
    }
    public float statue_1
    {
        get { return user_data.attributes.statue_1; }
        set { user_data.attributes.statue_1 = value; }
    }
    public float statue_2
    {
        get { return user_data.attributes.statue_2; }
        set { user_data.attributes.statue_2 = value; }
    }
    public float statue_3
    {
        get { return user_data.attributes.statue_3; }
        set { user_data.attributes.statue_3 = value; }
    }
    public float statue_4
    {
        get { return user_data.attributes.statue_4; }
        set { user_data.attributes.statue_4 = value; }
    }
    public float statue_5
    {
        get { return user_data.attributes.statue_5; }
        set { user_data.attributes.statue_5 = value; }
    }
    public float energy
    {
        get { return user_data.attributes.energy; }
        set { user_data.attributes.energy = value; }
    }
    public float max_energy
    {
        get { return user_data.attributes.max_energy; }
        set { user_data.attributes.max_energy = value; }
    }
    public float rage
    {
        get { return user_data.attributes.rage; }
        set { user_data.attributes.rage = value; }
    }
    public float max_rage
    {
        get { return user_data.attributes.max_rage; }
        set { user_data.attributes.max_rage = value; }
    }
	public float pal_points
	{
		get { return user_data.attributes.pal_points; }
		set { user_data.attributes.pal_points = value; }
	}
	public float gemsSpentInGuild
	{
		get { return user_data.attributes.gemsSpentInGuild; }
		set { user_data.attributes.gemsSpentInGuild = value; }
	}

    public float wood
    {
        get { return user_data.attributes.wood; }
        set { user_data.attributes.wood = value; }
    }
    public float stones
    {
        get { return user_data.attributes.stones; }
        set { user_data.attributes.stones = value; }
    }
    public float glory
    {
        get { return user_data.attributes.glory; }
        set { user_data.attributes.glory = value; }
    }

	public float exp
    {
        get { return user_data.attributes.exp; }
        set { user_data.attributes.exp = value; }
    }
    public float level
    {
        get { return user_data.attributes.level; }
        set { user_data.attributes.level = value; }
    }
    public int holidayId
    {
        get { return user_data.attributes.holidayId; }
        set { user_data.attributes.holidayId = value; }
    }
    public float holidayResource
    {
        get { return user_data.attributes.holiday_resource; }
        set { user_data.attributes.holiday_resource = value; }
    }

    public int essence_window_counter
    {
        get { return user_data.attributes.essence_window_counter; }
        set { user_data.attributes.essence_window_counter = value; }
    }
    public int sound_on
    {
        get { return user_data.attributes.sound_on; }
        set { user_data.attributes.sound_on = value; }
    }
    public int music_on
    {
        get { return user_data.attributes.music_on; }
        set { user_data.attributes.music_on = value; }
    }
    public int push_on
    {
        get { return user_data.attributes.push_on; }
        set { user_data.attributes.push_on = value; }
    }
    public bool friend_invited
    {
        get { return user_data.attributes.friend_invited; }
        set { user_data.attributes.friend_invited = value; }
    }
    public int lastLevelId
    {
        get { return user_data.attributes.lastLevelId; }
        set { user_data.attributes.lastLevelId = value; }
    }
    public int lastSectorId
    {
        get { return user_data.attributes.lastSectorId; }
        set { user_data.attributes.lastSectorId = value; }
    }
    public int lastLocationId
    {
        get { return user_data.attributes.lastLocationId; }
        set { user_data.attributes.lastLocationId = value; }
    }
    public int maxReserveCount
    {
        get { return user_data.attributes.maxReserveCount; }
        set { user_data.attributes.maxReserveCount = value; }
    }
    public int pvpStrikes
    {
        get { return user_data.attributes.pvpStrikes; }
        set { user_data.attributes.pvpStrikes = value; }
    }
    public int pvpWaitingLevels
    {
        get { return user_data.attributes.pvpWaitingLevels; }
        set { user_data.attributes.pvpWaitingLevels = value; }
    }
    public bool GoldVersionWindowShowed
    {
        get { return user_data.attributes.gold_version_window_showed; }
        set { user_data.attributes.gold_version_window_showed = value; }
    }
    public bool RateGameWindowShowed
    {
        get { return user_data.attributes.rate_game_window_showed; }
        set { user_data.attributes.rate_game_window_showed = value; }
    }
    public bool OkInviteWindowShowed
    {
        get { return user_data.attributes.ok_invite_window_showed; }
        set { user_data.attributes.ok_invite_window_showed = value; }
    }
    public bool EmailSendToServer
    {
        get { return user_data.attributes.email_send_to_server; }
        set { user_data.attributes.email_send_to_server = value; }
    }
    public int warlordRealId
    {
        get { return user_data.attributes.warlordRealId; }
        set { user_data.attributes.warlordRealId = value; }
    }
    public int hard_level_attempts
    {
        get { return user_data.attributes.hard_level_attempts; }
        set { user_data.attributes.hard_level_attempts = value; }
    }

    //long values
    public DateTime lastLevelStart
    {
        get { return user_data.attributes.lastLevelStart; }
        set { user_data.attributes.lastLevelStart = value; }
    }
    public DateTime lastBundleOnMapShown
    {
        get { return user_data.attributes.lastBundleOnMapShown; }
        set { user_data.attributes.lastBundleOnMapShown = value; }
    }
    public DateTime lastTimeEnergyRestored
    {
        get { return user_data.attributes.lastTimeEnergyRestored; }
        set { user_data.attributes.lastTimeEnergyRestored = value; }
    }
    public DateTime lastTimeRageRestored
    {
        get { return user_data.attributes.lastTimeRageRestored; }
        set { user_data.attributes.lastTimeRageRestored = value; }
    }
    public DateTime lastVictoryTime
    {
        get { return user_data.attributes.lastVictoryTime; }
        set { user_data.attributes.lastVictoryTime = value; }
    }
    
    public DateTime lastBackPackCheckTime
    {
        get { return user_data.attributes.lastBackPackCheckTime; }
        set { user_data.attributes.lastBackPackCheckTime = value; }
    }
    /// <summary>
    /// The backpack check time is also kept as three separate int fields for day, month and year;
    /// these properties read and write them independently, and nothing here keeps them in step with
    /// the DateTime above.
    /// </summary>
    public int lastBackPackCheckTimeDay
    {
        get { return user_data.attributes.lastBackPackCheckTimeDay; }
        set { user_data.attributes.lastBackPackCheckTimeDay = value; }
    }
    public int lastBackPackCheckTimeMonth
    {
        get { return user_data.attributes.lastBackPackCheckTimeMonth; }
        set { user_data.attributes.lastBackPackCheckTimeMonth = value; }
    }
    public int lastBackPackCheckTimeYear
    {
        get { return user_data.attributes.lastBackPackCheckTimeYear; }
        set { user_data.attributes.lastBackPackCheckTimeYear = value; }
    }

    public DateTime lastTrialGenerateTime
    {
        get { return user_data.attributes.lastTrialGenerateTime; }
        set { user_data.attributes.lastTrialGenerateTime = value; }
    }

    public DateTime lastBoughtInGuildShop
    {
        get { return user_data.attributes.lastBoughtInGuildShop; }
        set { user_data.attributes.lastBoughtInGuildShop = value; }
    }
    //int, bool
    public int max_friends
    {
        get { return user_data.attributes.max_friends; }
        set { user_data.attributes.max_friends = value; }
    }
    public int rate_game_show_times
    {
        get { return user_data.attributes.rate_game_show_times; }
        set { user_data.attributes.rate_game_show_times = value; }
    }
    public int last_got_daily_bonus
    {
        get { return user_data.attributes.last_got_daily_bonus; }
        set { user_data.attributes.last_got_daily_bonus = value; }
    }
    public int cur_preset
    {
        get { return user_data.attributes.cur_preset; }
        set { user_data.attributes.cur_preset = value; }
    }
    public int today_wins_count
    {
        get { return user_data.attributes.today_wins_count; }
        set { user_data.attributes.today_wins_count = value; }
    }
    public int GameProgress
    {
        get { return user_data.attributes.game_progress; }
        set { user_data.attributes.game_progress = value; }
    }
    public float enemies_stats_coeff
    {
        get { return user_data.attributes.enemies_stats_coeff; }
        set { user_data.attributes.enemies_stats_coeff = value; }
    }
    public bool lost_last_level
    {
        get { return user_data.attributes.lost_last_level; }
        set { user_data.attributes.lost_last_level = value; }
    }

    public float army_strength_for_opponents //Army Value
    {
        get { return user_data.attributes.army_strength_for_opponents; }
        set { user_data.attributes.army_strength_for_opponents = value; }
    }
    public float max_army_strength //Top Power
    {
        get { return user_data.attributes.max_army_strength; }
        set { user_data.attributes.max_army_strength = value; }
    }
    public float cur_army_strength //Cur Power
    {
        get { return user_data.attributes.cur_army_strength; }
        set { user_data.attributes.cur_army_strength = value; }
    }

    public int level_seed
    {
        get { return user_data.attributes.level_seed; }
        set { user_data.attributes.level_seed = value; }
    }

    public int ok_close_shown_times
    {
        get { return user_data.attributes.ok_close_shown_times; }
        set { user_data.attributes.ok_close_shown_times = value; }
    }
    public int catch_seed
    {
        get { return user_data.attributes.catch_seed; }
        set { user_data.attributes.catch_seed = value; }
    }
    public int capture_seed
    {
        get { return user_data.attributes.capture_seed; }
        set { user_data.attributes.capture_seed = value; }
    }
    public DateTime lastTimeRageUsed
    {
        get { return user_data.attributes.lastTimeRageUsed; }
        set { user_data.attributes.lastTimeRageUsed = value; }
    }
    public int vip
    {
        get { return user_data.attributes.vip; }
        set { user_data.attributes.vip = value; }
    }
    public int vipPoints
    {
        get { return user_data.attributes.vipPoints; }
        set { user_data.attributes.vipPoints = value; }
    }
    public int holidayReduction
    {
        get { return user_data.attributes.holidayReduction; }
        set { user_data.attributes.holidayReduction = value; }
    }
    public int eliteChanceReduction
    {
        get { return user_data.attributes.eliteChanceReduction; }
        set { user_data.attributes.eliteChanceReduction = value; }
    }
    public int thisWeekShieldBought
    {
        get { return user_data.attributes.thisWeekShieldBought; }
        set { user_data.attributes.thisWeekShieldBought = value; }
    }
    public DateTime lastEliteReducionTime
    {
        get { return user_data.attributes.lastEliteReducionTime; }
        set { user_data.attributes.lastEliteReducionTime = value; }
    }
    public int rainbowChanceReduction
    {
        get { return user_data.attributes.rainbowChanceReduction; }
        set { user_data.attributes.rainbowChanceReduction = value; }
    }
    public DateTime lastRainbowReducionTime
    {
        get { return user_data.attributes.lastRainbowReducionTime; }
        set { user_data.attributes.lastRainbowReducionTime = value; }
    }
    public DateTime lastTimeGuildCastleShopShuffle
    {
        get { return user_data.attributes.lastTimeGuildCastleShopShuffle; }
        set { user_data.attributes.lastTimeGuildCastleShopShuffle = value; }
    }
    public int guildCastleShopSeed
    {
        get { return user_data.attributes.guildCastleShopSeed; }
        set { user_data.attributes.guildCastleShopSeed = value; }
    }
    public DateTime lastHolidayReducionTime
    {
        get { return user_data.attributes.lastHolidayReducionTime; }
        set { user_data.attributes.lastHolidayReducionTime = value; }
    }
    public DateTime enterInNewGuild
    {
        get { return user_data.attributes.enterInNewGuild; }
        set { user_data.attributes.enterInNewGuild = value; }
    }
    public DateTime lastGuildShieldBought
    {
        get { return user_data.attributes.lastGuildShieldBought; }
        set { user_data.attributes.lastGuildShieldBought = value; }
    }
    public DateTime lastGuildMessageView
    {
        get { return user_data.attributes.lastGuildMessageView; }
        set { user_data.attributes.lastGuildMessageView = value; }
    }
    public DateTime lastGuildOfficerMessageView
    {
        get { return user_data.attributes.lastGuildOfficerMessageView; }
        set { user_data.attributes.lastGuildOfficerMessageView = value; }
    }
	public DateTime lastGeneratedOpponentsTime
	{
		get { return user_data.attributes.lastGeneratedOpponentsTime; }
		set { user_data.attributes.lastGeneratedOpponentsTime = value; }
	}
    public int rageUsedForDay
    {
        get { return user_data.attributes.rageUsedForDay; }
        set { user_data.attributes.rageUsedForDay = value; }
    }
	public DateTime lastTimeRatingWinsReseted
	{
		get { return user_data.attributes.lastTimeRatingWinsReseted; }
		set { user_data.attributes.lastTimeRatingWinsReseted = value; }
	}
	public int ratingWins
	{
		get { return user_data.attributes.ratingWins; }
		set { user_data.attributes.ratingWins = value; }
	}
    /// <summary>
    /// Creates and stores an empty BoosterBonusData on the first read that finds none, so reads
    /// never return null; the setter still accepts null, which the next read replaces.
    /// </summary>
    public BoosterBonusData boosterBonuses
    {
        get
        {
            if (user_data.boosterBonuses == null)
            {
                user_data.boosterBonuses = new BoosterBonusData();
            }
            return user_data.boosterBonuses;
        }
        set { user_data.boosterBonuses = value; }
    }

    /// <summary>
    /// Uses the same lazy creation as boosterBonuses; SaveMonstersToSaveData writes UnitsInArmy
    /// through this getter, so that works on a profile stored without achievements.
    /// </summary>
    public UserAchievements achievements
    {
        get
        {
            if (user_data.achievements == null)
            {
                user_data.achievements = new UserAchievements();
            }
            return user_data.achievements;
        }
        set
        {
            user_data.achievements = value;
        }
    }

    /// <summary>
    /// Unlike the lazy properties around them, these list properties create nothing: if user_data
    /// holds null, they return null. ResetUser assigns empty lists to many of them through
    /// InitArrays and InitEmptyArmies.
    /// </summary>
    public List<ObscuredInt> last_trial_generated
    {
        get { return user_data.last_trial_generated; }
        set { user_data.last_trial_generated = value; }
    }
    public List<ObscuredInt> finished_tutorials
    {
        get { return user_data.finished_tutorials; }
        set { user_data.finished_tutorials = value; }
    }
	public List<ObscuredInt> owned_sets
	{
		get { return user_data.owned_sets; }
		set { user_data.owned_sets = value; }
	}
    public List<ObscuredInt> known_sets
    {
        get { return user_data.known_sets; }
        set { user_data.known_sets = value; }
    }
	public List<ObscuredInt> seen_actions
	{
		get { return user_data.seen_actions; }
		set { user_data.seen_actions = value; }
	}
	public List<ObscuredInt> seen_guild_wars
	{
		get { return user_data.seen_guild_wars; }
		set { user_data.seen_guild_wars = value; }
	}
	public List<GuildWarClientDataObscured> guild_war_victories
	{
		get { return user_data.guild_war_victories; }
		set { user_data.guild_war_victories = value; }
	}
	public List<ObscuredInt> seen_window_actions
	{
		get { return user_data.seen_window_actions; }
		set { user_data.seen_window_actions = value; }
	}
    public List<ObscuredInt> bought_skins
    {
        get { return user_data.bought_skins; }
        set { user_data.bought_skins = value; }
    }
    public List<ObscuredInt> active_skins
    {
        get { return user_data.active_skins; }
        set { user_data.active_skins = value; }
    }
	public List<ObscuredInt> bought_warlords
	{
		get { return user_data.bought_warlords; }
		set { user_data.bought_warlords = value; }
	}
	/// <summary>
	/// Exposed under a different name from the stored field, completedMapDialogsIds; InitArrays
	/// starts it empty.
	/// </summary>
	public List<ObscuredInt> completedMapDialogs
	{
		get
		{
			return user_data.completedMapDialogsIds;
		}
		set
		{
			user_data.completedMapDialogsIds = value;
		}
	}


	public List<ArmyPresetData> army_presets
    {
        get { return user_data.army_presets; }
        set { user_data.army_presets = value; }
    }


    public List<ObscuredInt> known_backpack_monsters //используется только для запомненных ранее показанных монстров. не зашифрованно
    {
        get { return user_data.known_backpacked_monsters; }
        set { user_data.known_backpacked_monsters = value; }
    }
    public List<ObscuredString> rewards_on_map_taken //случайные монстры на карте, которые игрок разоружил. используется как bool
    {
        get { return user_data.chest_taken; }
        set { user_data.chest_taken = value; }
    }
    public List<ObscuredString> last_generated_opponent_ids //id генерируемых врагов для txt уровней, используется чтобы обновлять данные, сохранять при восстановлении
    {
        get { return user_data.last_generated_opponent_ids; }
        set { user_data.last_generated_opponent_ids = value; }
    }
    public List<ObscuredString> visited_tournaments //список посещенных турниров для каждуего турнира свой флаг
    {
        get { return user_data.visited_tournaments; }
        set { user_data.visited_tournaments = value; }
    }
    public List<ObscuredString> friends_ids //list of friends ids
    {
        get { return user_data.friends_ids; }
        set { user_data.friends_ids = value; }
    }
    public List<ObscuredString> collectedCodes
    {
        get { return user_data.collectedCodes; }
        set { user_data.collectedCodes = value; }
    }
    public List<ObscuredString> tickets_taken_by_billing_id //used to store acheeved tickets
    {
        get { return user_data.tickets_taken_by_billing_id; }
        set { user_data.tickets_taken_by_billing_id = value; }
    }
	public List<ObscuredVector2> available_army_tiles
	{
		get { return user_data.available_army_tiles; }
		set { user_data.available_army_tiles = value; }
	}
	public List<ObscuredVector2> warlord_army_places
	{
		get { return user_data.warlord_army_places; }
		set { user_data.warlord_army_places = value; }
	}

    #region GuildCastle
	/// <summary>
	/// Lazily creates an empty research record on the first read that finds none, as boosterBonuses
	/// does.
	/// </summary>
	public GuildCastleResearchSaveDataObscured guildCastleResearch
	{
		get
		{
			if (user_data.guild_castle == null)
			{
				user_data.guild_castle = new GuildCastleResearchSaveDataObscured();
			}
			return user_data.guild_castle;
		}
		set
		{
			user_data.guild_castle = value;
		}
	}

	/// <summary>
	/// Creates an empty boost list on the first read that finds null, so callers can add to the
	/// result directly.
	/// </summary>
	public List<GuildBoostSaveDataObscured> guildCastleBoosts
	{
		get
		{
			if (user_data.guild_boosts == null)
			{
				user_data.guild_boosts = new List<GuildBoostSaveDataObscured>();
			}
			return user_data.guild_boosts;
		}
		set
		{
			user_data.guild_boosts = value;
		}
	}
	/// <summary>
	/// Creates an empty list on the first read that finds null, so callers can add to the result
	/// directly.
	/// </summary>
	public List<ObscuredInt> guidCastleShopItemsBoughtToday
	{
		get
		{
			if (user_data.guild_castle_shop_today_items == null)
			{
				user_data.guild_castle_shop_today_items = new List<ObscuredInt>();
			}
			return user_data.guild_castle_shop_today_items;
		}
		set
		{
			user_data.guild_castle_shop_today_items = value;
		}
	}
    #endregion GuildCastle
    #endregion UserData

    #region HERO
    /// <summary>
    /// SetLoadedUserData checks its Count to decide whether starting items are needed;
    /// LoadItemsFromSaveData reads it and SaveItemsToSaveData replaces it.
    /// </summary>
    private List<ItemSaveDataObscured> items_save
    {
        get { return user_data.items_save; }
        set { user_data.items_save = value; }
    }

    #endregion HERO

    #region MONSTERS
    //взаимная синхронизация с десериализованным профайлом
    //используется только для загрузки на сервер, иначе нужно сохранять в несколько весов и менять потом при сборке
    //всем остальным классам нужно обращаться только к обычному Data
    //если хочешь обратиться из обычного data, то просто вызывай функцию Save()

    public List<MapLevelDataObscured> levels_completed
    {
        get { return user_data.levels_completed; }
        set { user_data.levels_completed = value; }
    }
    public List<CastleProgress> castle_progress
    {
        get { return user_data.castle_progress; }
        set { user_data.castle_progress = value; }
    }
    public List<BoughtedLocationObscured> bought_locations //locations bought for bucks
    {
        get { return user_data.bought_locations; }
        set { user_data.bought_locations = value; }
    }
    public List<SavePaymentObscured> payments
    {
        get { return user_data.payments; }
        set { user_data.payments = value; }
    }
    public List<PremiumChestSaveData> backpack_premium_chests
    {
        get { return user_data.backpack_premium_chests; }
        set { user_data.backpack_premium_chests = value; }
    }
    public List<SummonSaveDataObscured> summon_items
    {
        get { return user_data.summon_items; }
        set { user_data.summon_items = value; }
    }
    public DateTime lastWindowActionWipe
    {
        get { return user_data.attributes.lastWindowActionWipe; }
        set { user_data.attributes.lastWindowActionWipe = value; }
    }

    public List<MonsterSaveDataObscured> backpack_monsters_save
    {
        // Save form of backpack monsters. After SaveMonstersToSaveData, a record may stand for
        // several identical monsters through its real_ids array, while a record with null or empty
        // real_ids stands for one monster identified by real_id.
        get { return user_data.backpack_monsters_save; }
        set { user_data.backpack_monsters_save = value; }
    }
    public List<MonsterSaveDataObscured> army_monsters_save
    {
        // Save form of army monsters, one record per monster; LoadMonstersFromSaveData reads each
        // record's real_id and may renumber it in place.
        get { return user_data.army_monsters_save; }
        set { user_data.army_monsters_save = value; }
    }

    //мы предполагаеи, что на клиенте сидит только ID монстров
    //информация о монстрах  с сервера получается вручную - SaveData, объект класса MonsterSaveDataObscured
    public List<RecipeDataObscured> known_monsters //запомненные поднятые монстры, которые можно будет собирать в лаборатории
    {
        // Holds one recipe entry per monster_id; AddRecipe increments an entry and AddAllToKnown
        // replaces the whole list.
        get { return user_data.known_monsters; }
        set { user_data.known_monsters = value; }
    }
    public List<RemoteRewardData> vip_rewards //список наград вип выдавая год
    {
        get { return user_data.vip_rewards; }
        set { user_data.vip_rewards = value; }
    }
	public List<RemoteRewardData> rating_rewards //список наград зарейтинг выдавая год
	{
		get { return user_data.rating_rewards; }
		set { user_data.rating_rewards = value; }
	}
    public List<BankItemSaveDataObscured> bought_bank_items //Куплеенные слоты в банке на локации
    {
        get { return user_data.bought_bank_items; }
        set { user_data.bought_bank_items = value; }
    }

    public List<BundleSaveDataObscured> boughtBundles //поинтересоваться на предмет выполнения бандла
    {
        get { return user_data.boughtBundles; }
        set { user_data.boughtBundles = value; }
    }

    public List<WakeUpInfo> friends_wake_up //информация о возможности раздать друзьям монстров в лагерь спасения
    {
        get { return user_data.friends_wake_up; }
        set { user_data.friends_wake_up = value; }
    }
	#endregion MONSTERS

	public List<long> seenBossRaids
	{
		get { return user_data.seenBossRaids; }
		set { user_data.seenBossRaids = value; }
	}

	public List<long> completedBossRaids
	{
		get { return user_data.completedBossRaids; }
		set { user_data.completedBossRaids = value; }
	}

    #region QUESTS
    public int last_scenery_id { get { return user_data.attributes.last_scenery_quest_id; } set { user_data.attributes.last_scenery_quest_id = value; } }
    public int last_epic_id { get { return user_data.attributes.last_epic_quest_id; } set { user_data.attributes.last_epic_quest_id = value; } }
    public DateTime lastQuestUpdateDay { get { return user_data.attributes.lastQuestUpdateDay; } set { user_data.attributes.lastQuestUpdateDay = value; } }

    public List<QuestSaveDataObscured> quests_save
    {
        get { return user_data.quests_save; }
        set { user_data.quests_save = value; }
    }

    /// <summary>
    /// Rebuilds quests from quests_save, first creating an empty quests_save when none is stored. A
    /// record that QuestData.ApplySaveData turns into null is left out of quests but stays in
    /// quests_save until the next SaveQuestsToSaveData, which rebuilds quests_save from quests and
    /// so drops it.
    /// </summary>
    private void LoadQuestsFromSaveData()
    {
        quests = new List<QuestData>();

        if (quests_save == null)
        {
            quests_save = new List<QuestSaveDataObscured>();
        }

        for (int i = 0; i < quests_save.Count; i++)
        {
            QuestData q = QuestData.ApplySaveData(quests_save[i]);
            if (q != null)
            {
                quests.Add(q);
            }
        }
    }

    /// <summary>
    /// Replaces quests_save with each quest's saveData in list order. quests must be non-null,
    /// because ConvertAll on null throws; InitQuests sets an empty list before calling this.
    /// </summary>
    public void SaveQuestsToSaveData()
    {
        quests_save = quests.ConvertAll(q => q.saveData);
    }

    /// <summary>
    /// Builds a new list without every quest whose id equals q.id, so duplicates of that id are
    /// removed too. References to the old list do not see the change, and quests_save is untouched
    /// until SaveQuestsToSaveData.
    /// </summary>
    public void RemoveQuest(QuestData q)
    {
        quests = quests.FindAll((x => x.id != q.id));
    }

    /// <summary>
    /// No duplicate check is made, so the same id can be added twice, and RemoveQuest would then
    /// remove both.
    /// </summary>
    public void AddQuest(QuestData q)
    {
        quests.Add(q);
    }
    #endregion QUESTS

    #region arrays

    /// <summary>
    /// Called by ResetUser after user_data.InitArrays. InitItems and InitQuests run first and also
    /// write items_save and quests_save; then the remaining save lists are replaced with empty
    /// ones. Monster lists and army tiles are not touched here; InitEmptyArmies handles them.
    /// </summary>
    private void InitArrays()
    {
        InitItems();
        InitSummonitems();
        InitQuests();
        levels_completed = new List<MapLevelDataObscured>();
        castle_progress = new List<CastleProgress>();
        bought_locations = new List<BoughtedLocationObscured>();
        backpack_premium_chests = new List<PremiumChestSaveData>();
        payments = new List<SavePaymentObscured>();
        boosterBonuses = new BoosterBonusData();
        friends_wake_up = new List<WakeUpInfo>();
        bought_bank_items = new List<BankItemSaveDataObscured>();
        boughtBundles = new List<BundleSaveDataObscured>();
        rating_rewards = new List<RemoteRewardData>();
        vip_rewards = new List<RemoteRewardData>();
        rewards_on_map_taken = new List<ObscuredString>();
        friends_ids = new List<ObscuredString>();
        collectedCodes = new List<ObscuredString>();
        tickets_taken_by_billing_id = new List<ObscuredString>();
        visited_tournaments = new List<ObscuredString>();
        finished_tutorials = new List<ObscuredInt>();
        last_trial_generated = new List<ObscuredInt>();
        owned_sets = new List<ObscuredInt>();
        known_sets = new List<ObscuredInt>();
		seen_actions = new List<ObscuredInt>();
		seen_guild_wars = new List<ObscuredInt>();
        completedMapDialogs = new List<ObscuredInt>();

		army_presets = new List<ArmyPresetData>();
    }

    /// <summary>
    /// Builds the starting inventory: one ItemData per entry in ItemsDataHelper.AllItemsList,
    /// fetched by id i + 1, so ids are taken to run from 1 to the list's count (three items give
    /// ids 1, 2 and 3). The start count comes from the gold field when GameSettings.IS_GOLD_VERSION
    /// is set, otherwise from the regular one. Ends with SaveItemsToSaveData so that items_save
    /// matches.
    /// </summary>
    private void InitItems()
    {
        items = new List<ItemData>();
        for (int i = 0; i < ItemsDataHelper.AllItemsList.Count; i++)
        {
            ItemData it = ItemsDataHelper.GetItemDataById(i + 1);

            int start_item_count_local = GameSettings.IS_GOLD_VERSION ? it.item_start_count_gold : it.item_start_count;

            it.count = start_item_count_local;
            it.BattlePlace = it.start_battle_position;
            it.isUnlocked = false;
            // An item starts unlocked only when its id appears in the list GetUnlockItemInLevel
            // returns for level 1; all other items stay locked.
            List<ItemData> unlockedList = ItemsDataHelper.GetUnlockItemInLevel(1);
            foreach (ItemData unlocked in unlockedList)
            {
                if (it.item_id == unlocked.item_id)
                    it.isUnlocked = true;
            }

            items.Add(it);
        }
        SaveItemsToSaveData();
    }

    /// <summary>
    /// Creates one save record per summon entry, in SummonDataHelper order, replacing any existing
    /// summon_items.
    /// </summary>
    private void InitSummonitems()
    {
        summon_items = new List<SummonSaveDataObscured>(); //инициализация призыва
        int n = SummonDataHelper.SummonItems.Count;
        for (int i = 0; i < n; i++)
        {
            SummonData smon = SummonDataHelper.SummonItems[i];
            SummonSaveDataObscured sd = new SummonSaveDataObscured(smon);
            summon_items.Add(sd);
        }
    }
    /// <summary>
    /// Sets an empty quest list and, through SaveQuestsToSaveData, an empty quests_save.
    /// </summary>
    private void InitQuests()
    {
        quests = new List<QuestData>();
        SaveQuestsToSaveData();
    }
    /// <summary>
    /// Only the two placeholder names are replaced; any other user_id, including null or empty, is
    /// kept.
    /// </summary>
    public void InitUserName()
    {
		if (user_id == DEFAULT_NAME || user_id == OLD_DEFAULT_NAME)
        {
            user_id = MyUtil.GetRandomGuestName();
        }
    }
    //армия заполняется полностью объектами монстров, разы их варианты могут хранить при себе такие же разные
    //перед загрузкой на сервер нужно синхронизировать их непосредственно в data и save 
    private List<MonsterSaveDataObscured> CopyRealArmy()
    {
        // Clones each army monster's save record with Clone(true) and copies ArmyPlace onto the
        // clone by hand, collecting the results in a new list.
        List<MonsterSaveDataObscured> monsters = new List<MonsterSaveDataObscured>();
        for (int i = 0; i < army_monsters.Count; i++)
        {
            MonsterSaveDataObscured military_serf = army_monsters[i].SaveData.Clone(true);
            military_serf.ArmyPlace = army_monsters[i].SaveData.ArmyPlace; //ArmyPlace не входит в сохранение монстра
            monsters.Add(military_serf);
        }
        return monsters;
    }

    /// <summary>
    /// The order matters. InitRecipes empties known_monsters before InitArmies calls AddRecipe for
    /// each start monster, and InitArmies must fill the save lists before LoadMonstersFromSaveData
    /// builds the runtime lists from them.
    /// </summary>
    private void InitAllMonsterArrays()
    {
        InitRecipes();
        InitArmies();

        //после инициализации монстров с одним real_id нужно реализовать вывод их наружу, список всех известных
        LoadMonstersFromSaveData();
    }
    private void InitRecipes()
    {
        known_monsters = new List<RecipeDataObscured>();
    }
    /// <summary>
    /// Fresh-profile counterpart of InitArmies, used by ResetUser: no start monsters, only the
    /// start tiles and no warlord places, so LoadMonstersFromSaveData ends with two empty runtime
    /// lists.
    /// </summary>
    private void InitEmptyArmies()
    {
        known_monsters = new List<RecipeDataObscured>();
        backpack_monsters_save = new List<MonsterSaveDataObscured>();

        available_army_tiles = UnlockTilesDataHelper.StartTiles.ConvertAll(delegate(Vector2 v)
        {
            return (ObscuredVector2)v;
        });
        warlord_army_places = new List<ObscuredVector2>();
        army_monsters_save = new List<MonsterSaveDataObscured>();

        LoadMonstersFromSaveData();
    }
    /// <summary>
    /// Builds the save lists from PlayerDataHelper.StartMonstersList, which chooseZeroLevelArmy
    /// fills before calling through InitAllMonsterArrays. Each start monster gets a real_id from
    /// AssignNewId(true), which counts the records already placed, so with an empty backpack list
    /// the ids run 1, 2, 3 in list order. The monster whose monster_id matches
    /// PlayerDataHelper.WarlordId sets warlordRealId, and every start monster adds a recipe.
    /// </summary>
    private void InitArmies()
    {
        if (backpack_monsters_save == null)
        {
            backpack_monsters_save = new List<MonsterSaveDataObscured>();
        }

        available_army_tiles = UnlockTilesDataHelper.StartTiles.ConvertAll(delegate(Vector2 v)
        {
            return (ObscuredVector2)v;
        });
        warlord_army_places = new List<ObscuredVector2>();
        army_monsters_save = new List<MonsterSaveDataObscured>();

        List<MonsterSaveDataObscured> startMonsterList = PlayerDataHelper.StartMonstersList;
        List<Vector2> filedTiles = new List<Vector2>();
        for (int i = 0; i < startMonsterList.Count; i++)
        {
            MonsterSaveDataObscured monsterData = startMonsterList[i];
            monsterData.real_id = AssignNewId(true);

            if (monsterData.monster_id == PlayerDataHelper.WarlordId)
            {
                warlordRealId = monsterData.real_id;
            }

            AddRecipe(monsterData.monster_id);

            // Two start monsters can name the same tile; the later one is moved to the first
            // available tile that no earlier monster holds.
            if (filedTiles.Contains(monsterData.ArmyPlace))
            {
                //order of avaliable places is random for warlord
                //need to find place that is not used
                monsterData.ArmyPlace = (Vector2)available_army_tiles.Find(avail =>
                {
                    // Find returns Vector2.zero when no filled tile matches, so a zero result
                    // marks avail as free. For avail (2,1) and filled tiles [(1,1)], the inner
                    // search gives zero and (2,1) is chosen.
                    Vector2 filed = filedTiles.Find(filled =>
                    {
                        return avail.x == filled.x && avail.y == filled.y;
                    });

                    return filed == Vector2.zero;
                });
            }
            // Records the tile, including zero, so later monsters asking for it are moved.
            filedTiles.Add(monsterData.ArmyPlace);

            // A zero tile means the monster is off the field, so it goes to the backpack list
            // instead.
            if (monsterData.ArmyPlace != Vector2.zero)
            {
                army_monsters_save.Add(monsterData);
                if (monsterData.monster_id == PlayerDataHelper.WarlordId)
                {
                    //order of avaliable places is random for warlord
                    for (int j = 0; j < Constants.ARMIES_COUNT; j++)
                    {
                        // The warlord's tile is written once for each of the
                        // Constants.ARMIES_COUNT armies, so every entry of warlord_army_places
                        // starts on the same tile.
                        warlord_army_places.Add(monsterData.ArmyPlace);
                    }
                }
            }
            else
            {
                backpack_monsters_save.Add(monsterData);
            }
        }

        backpack_monsters_save = new List<MonsterSaveDataObscured>();
        backpack_monsters = new List<MonsterData>();
        UserDataStorage.ShouldRecountBackPack = (true);

        JalviRo.SetMonstersForCheck(army_monsters_save, backpack_monsters_save);
    }

    /// <summary>
    /// Sets up the level-zero starting army. Each entry of PlayerDataHelper.GetStartArmy(0) is
    /// replaced by the SaveData of a fresh monster from MonsterDataHelper with the same monster_id,
    /// keeping only the entry's ArmyPlace. StartMonstersList and WarlordId must be set before
    /// InitAllMonsterArrays, because InitArmies reads both.
    /// </summary>
    public void chooseZeroLevelArmy()
    {
        List<MonsterSaveDataObscured> startMonsters = new List<MonsterSaveDataObscured>();
        List<MonsterSaveDataObscured> startArmy = PlayerDataHelper.GetStartArmy(0);
        foreach (MonsterSaveDataObscured startMonster in startArmy)
        {
            MonsterSaveDataObscured monster = MonsterDataHelper.GetMonsterDataById(startMonster.monster_id, true).SaveData;
            monster.ArmyPlace = startMonster.ArmyPlace;
            startMonsters.Add(monster);
        }
        PlayerDataHelper.StartMonstersList = startMonsters;
        PlayerDataHelper.WarlordId = PlayerDataHelper.StartArmies[0].warlordId;
        InitAllMonsterArrays();
        // The start army is the strongest army the player has had so far (the opponent search sends it).
        max_army_strength = Math.Max(max_army_strength, MonsterDataHelper.GetListMonstersStrength(army_monsters));
    }

    /// <summary>
    /// Rebuilds the monster arrays from the current StartMonstersList; the profile is committed
    /// through JalviRo only when server mode is on and the application is playing.
    /// </summary>
    public void initArmyChoosing()
    {
        InitAllMonsterArrays();
        if (GameSettings.USE_SERVER && ApplicationExt.IsPlaying)
        {
            JalviRo.CommitNotValidated(this.user_data, false, null, false);
        }
    }

    /// <summary>
    /// Removes the stored profile and also drops the in-memory backup, so no backup outlives a
    /// deleted profile.
    /// </summary>
    public static void DeletePlayerPrefs()
    {
        EncryptedPlayerPrefs.DeleteKey(ALL_USER_DATA);
        backupedUserDataString = string.Empty;
		backupedUserData = null;
	}

    /// <summary>
    /// Returns the profile to a fresh start. In local mode the stored copy is deleted first; in
    /// server mode it is left alone. A new UserData gets its own arrays, attributes and guild
    /// castle before this class's InitArrays and InitEmptyArmies fill the item, quest and monster
    /// lists. _instance is not changed here.
    /// </summary>
    public void ResetUser()
    {
        if (!GameSettings.USE_SERVER)
        {
            DeletePlayerPrefs();
        }
        StatisticsHelper.ResetLocalProgress();

        user_data = new UserData();

        user_data.InitArrays();
        user_data.InitUserAttributes();
        user_data.initGuildCastle();

        InitArrays();
        InitEmptyArmies();
    }
    #endregion arrays

    #region load/save

    /// <summary>
    /// Server mode hands loading to JalviRo.InitProfile; local mode reads EncryptedPlayerPrefs
    /// directly in LoadUserFromLocal.
    /// </summary>
    public void LoadUser()
    {
        if (GameSettings.USE_SERVER)
        {
            LoadUserFromServer();
        }
        else
        {
			LoadUserFromLocal();
        }
    }
    
    private void LoadUserFromServer()
    {
        JalviRo.InitProfile();
    }

    /// <summary>
    /// A missing or empty stored string leads to ResetUser and a fresh profile. Either way, the
    /// runtime lists are rebuilt from the save lists next.
    /// </summary>
    private void LoadUserFromLocal()
    {
		string dataSrc = EncryptedPlayerPrefs.GetString(ALL_USER_DATA);
        if (String.IsNullOrEmpty(dataSrc))
        {
            ResetUser();
        }
        else
        {
            // Local data is always parsed as Json here, while the backup loaders ask
            // JalviRo.GetDataFormat for the format.
            user_data = UserData.StringToUserData(dataSrc, JalviRo.DataFormat.Json);
        }

        LoadMonstersFromSaveData();
        LoadItemsFromSaveData();
		LoadQuestsFromSaveData();
		// Assigned before QuestHandler.UpdateQuests and RecieveUserLoaded run, so a GetInstance
		// call from inside them returns this object instead of building another through
		// InitUserData.
		_instance = this;

        QuestHandler.UpdateQuests();
        UserDataStorage.RecieveUserLoaded();
    }

    /// <summary>
    /// Wraps a UserData that was loaded elsewhere: the new instance becomes _instance at once, and
    /// its constructor's own UserData is replaced. An empty items_save gets the starting inventory
    /// from InitItems before the runtime lists are rebuilt; a null items_save would throw on Count.
    /// </summary>
    public static void SetLoadedUserData(UserData loaded_user_data)
    {
		_instance = new NUserData();
		_instance.user_data = loaded_user_data;

        if (_instance.items_save.Count == 0)
        {
			_instance.InitItems();
        }

        //здесь осуществляется обновление 
        _instance.LoadMonstersFromSaveData();
        _instance.LoadItemsFromSaveData();
		_instance.LoadQuestsFromSaveData();

        JalviRo.LogTimeString("End Load And Init Profile");

        UserDataStorage.RecieveUserLoaded();
    }
     
    /// <summary>
    /// Stops with an error when UtilFunctions.CanSaveUser is false. The three Save...ToSaveData
    /// calls come first because the runtime lists are separate copies; skipping them would store
    /// stale monsters, items or quests.
    /// </summary>
    public void SaveUserDataToLocal()
    {
        if (!UtilFunctions.CanSaveUser)
        {
            Debug.LogError("Save User Is Off!");
            return;
        }

        SaveMonstersToSaveData();
        SaveItemsToSaveData();
        SaveQuestsToSaveData();
        string dataSrc = UserData.UserDataToString(this.user_data);
        EncryptedPlayerPrefs.SetString(ALL_USER_DATA, dataSrc);
    }
    #endregion load/save
	
	#region MONSTERS
	
	/// <summary>
	/// Rebuilds backpack_monsters and army_monsters from the save lists in three steps: find
	/// real_ids used more than once, give such copies fresh ids while expanding grouped backpack
	/// records, then set aside warlords other than the recorded one. A record counts as single when
	/// real_ids is null or empty and then uses real_id; otherwise each entry of real_ids is one
	/// monster.
	/// </summary>
	private void LoadMonstersFromSaveData()
	{
		backpack_monsters = new List<MonsterData>();
		army_monsters = new List<MonsterData>();
		
		//merge army & backpack for real_ids checking
		List<MonsterSaveDataObscured> merged = new List<MonsterSaveDataObscured>();
		merged.AddRange(backpack_monsters_save);
		merged.AddRange(army_monsters_save);
		
		//check for same real_ids
		int maxId = 0;
		List<KeyValuePair<MonsterSaveDataObscured, int>> sameIds = new List<KeyValuePair<MonsterSaveDataObscured, int>>();
		// Every id found on two or more monsters goes here. Any monster carrying one, including
		// the first, is renumbered below.
		List<int> busyIds = new List<int>();
		
		// Compares each record once with every later record, so ids repeated inside one record's
		// own real_ids are not compared. maxId ends as the largest id seen. Example: a backpack
		// record with real_ids [3, 5] and an army record with real_id 5 put 5 in busyIds and leave
		// maxId at 5.
		for (int i = 0; i < merged.Count; i++)
		{
			if (merged[i].real_ids == null || merged[i].real_ids.Length == 0)
			{
				//has 1 id
				maxId = Math.Max(merged[i].real_id, maxId);
				
				for (int j = i + 1; j < merged.Count; j++)
				{
					//check next
					if (merged[j].real_ids == null || merged[j].real_ids.Length == 0)
					{
						//has 1 id
						if (merged[i].real_id == merged[j].real_id)
						{
							sameIds.Add(new KeyValuePair<MonsterSaveDataObscured, int>(merged[i], -1));
							Debug.LogWarning(merged[i].monster_id + " and " + merged[j].real_id + " has same real id: " + merged[i].real_id);
							busyIds.Add(merged[i].real_id);
						}
					}
					else
					{
						//has multiple
						for (int k = 0; k < merged[j].real_ids.Length; k++)
						{
							if (merged[i].real_id == merged[j].real_ids[k])
							{
								sameIds.Add(new KeyValuePair<MonsterSaveDataObscured, int>(merged[i], -1));
								Debug.LogWarning(merged[i].monster_id + " and " + merged[j].real_ids[k] + " has same real id: " + merged[i].real_id);
								busyIds.Add(merged[i].real_id);
							}
						}
					}
				}
			}
			else
			{
				//has multiple
				for (int k = 0; k < merged[i].real_ids.Length; k++)
				{
					maxId = Math.Max(merged[i].real_ids[k], maxId);
					
					for (int j = i + 1; j < merged.Count; j++)
					{
						//check next
						if (merged[j].real_ids == null || merged[j].real_ids.Length == 0)
						{
							//has 1 id
							if (merged[i].real_ids[k] == merged[j].real_id)
							{
								sameIds.Add(new KeyValuePair<MonsterSaveDataObscured, int>(merged[i], k));
								Debug.LogWarning(merged[i].monster_id + " and " + merged[j].real_id + " has same real id: " + merged[i].real_ids[k]);
								busyIds.Add(merged[i].real_ids[k]);
							}
						}
						else
						{
							//has multiple
							for (int l = 0; l < merged[j].real_ids.Length; l++)
							{
								if (merged[i].real_ids[k] == merged[j].real_ids[l])
								{
									sameIds.Add(new KeyValuePair<MonsterSaveDataObscured, int>(merged[i], k));
									Debug.LogWarning(merged[i].monster_id + " and " + merged[j].real_ids[l] + " has same real id: " + merged[i].real_ids[k]);
									busyIds.Add(merged[i].real_ids[k]);
								}
							}
						}
					}
				}
			}
		}

		//clonned warlord fix
		bool wasClone = false;
		bool hasWarlord = false;

		List<MonsterData> cloneWarlords = new List<MonsterData>();

		// Counts ids handed out so far, so fresh ids are maxId + 1, maxId + 2 and so on.
		// Continuing the example, the backpack copy of 5 becomes 6 and the army copy becomes 7.
		int extras = 0;
		for (int i = 0; i < backpack_monsters_save.Count; i++)
		{
			// Runs once for a single-id record and once per entry of real_ids for a grouped one.
			for (int k = 0;
				(backpack_monsters_save[i].real_ids == null || backpack_monsters_save[i].real_ids.Length == 0) ? k < 1 :
					k < backpack_monsters_save[i].real_ids.Length; k++)
			{
				// Each expanded monster gets its own Clone(false) holding one real_id, so the
				// grouped record itself is not changed; army records below are renumbered in place
				// instead.
				MonsterSaveDataObscured save = backpack_monsters_save[i].Clone(false);

				if (backpack_monsters_save[i].real_ids == null || backpack_monsters_save[i].real_ids.Length == 0)
				{
					//single id
					save.real_id = backpack_monsters_save[i].real_id;
				}
				else
				{
					//multiple ids
					save.real_id = backpack_monsters_save[i].real_ids[k];
				}
				
				if (busyIds.Contains(save.real_id))
				{
					//change id of save
					save.real_id = maxId + 1 + extras;
					extras ++;
					Debug.Log(" new real id " + save.real_id);
				}
				
				MonsterData data = MonsterData.ApplySaveData(save);
				// A warlord whose id is not warlordRealId is set aside rather than loaded; it is
				// kept in cloneWarlords for the recovery step.
				if (data.IsWarlord && data.real_id != warlordRealId)
				{
					wasClone = true;
					cloneWarlords.Add(data);
					Debug.LogWarning("removing clone warlord: " + data.image + " real_id: " + data.real_id + ", warlordRealId: " + warlordRealId);
					continue;
				}

				if (data.real_id == warlordRealId)
				{
					hasWarlord = true;
				}

				backpack_monsters.Add(data);
			}
		}

		for (int i = 0; i < army_monsters_save.Count; i++)
		{
			if (busyIds.Contains(army_monsters_save[i].real_id))
			{
				//change id of save
				army_monsters_save[i].real_id = maxId + 1 + extras;
				extras ++;
				Debug.Log(" new real id " + army_monsters_save[i].real_id);
			}

			MonsterData data = MonsterData.ApplySaveData(army_monsters_save[i]);
			if (data.IsWarlord && data.real_id != warlordRealId)
			{
				wasClone = true;
				cloneWarlords.Add(data);
				Debug.LogWarning("removing clone warlord: " + data.image + " real_id: " + data.real_id + ", warlordRealId: " + warlordRealId);
				continue;
			}

			if (data.real_id == warlordRealId)
			{
				hasWarlord = true;
			}

			army_monsters.Add(data);
		}

		// If no monster carried warlordRealId but copies were set aside, the first of them goes
		// into the army, even one read from the backpack, and its id becomes warlordRealId.
		if (!hasWarlord && wasClone)
		{
			army_monsters.Add(cloneWarlords[0]);
			warlordRealId = cloneWarlords[0].real_id;
			cloneWarlords.RemoveAt(0);
			wasClone = cloneWarlords.Count > 1;
		}

		UserDataStorage.ShouldRecountBackPack = (true);

		// When warlord copies were dropped, JalviRo is given their count as a negative number and
		// SetCanCommitWithDecreasedMonstersNum is set.
		if (wasClone)
		{
			JalviRo.CheckLostAndClonnedMonsters(-cloneWarlords.Count);
			JalviRo.SetCanCommitWithDecreasedMonstersNum = true;
		}
	}

	//save database to backpack_monsters but with count parameter and definite order
	public void SaveMonstersToSaveData()
	{
        // Rebuilds both save lists from the runtime lists and resets monstersHackInfo. Backpack
        // monsters with the same monster_id, exp and inborn modifier (both null, or both present
        // with equal modifier and modifierType) share one record whose real_ids lists them all.
        // For example, three monsters of id 7 with exp 100, 100 and 250 become two records: one
        // with two real_ids and one with a single real_id. Army monsters get one record each.
        backpack_monsters_save = new List<MonsterSaveDataObscured>();
        army_monsters_save = new List<MonsterSaveDataObscured>();

        UserDataStorage.monstersHackInfo = (new KingMidasInfo());

		//save backpack monsters with references
		Dictionary<int, List<MonsterSaveDataObscured>> tempConnected = new Dictionary<int, List<MonsterSaveDataObscured>>();

		foreach (MonsterData curMon in backpack_monsters)
		{
			//cheat check
			bool wallHack = (Constants.MarkCheaterForWalls && curMon.IsWall);
			// For backpack monsters, the wall and Cassandra checks count only when the matching
			// Constants flags are on; the army check below applies without those flags.
			// Detected_As_Cheater is set here but never cleared.
			bool cassandraHack = (Constants.MarkCheaterForCassandra && curMon.monster_id == (int)MonsterData.CASSANDRA_ID);
			if (wallHack || cassandraHack)
			{
				UserDataStorage.Detected_As_Cheater = true;
				UserDataStorage.monstersHackInfo.AddInfoString("wrong monster_id: " + curMon.monster_id + ", ");
			}

			//combine same monsters with the same exps into one object and store references to them
			if (tempConnected.ContainsKey(curMon.monster_id))
			{
				// Find matches on exp and the inborn rule; with no match, a new record starts for
				// that monster_id.
				MonsterSaveDataObscured save = tempConnected[curMon.monster_id].Find(x => x.exp == curMon.SaveData.exp &&
					((x.inbornModificator == null && curMon.SaveData.inbornModificator == null) || 
					 (x.inbornModificator != null && curMon.SaveData.inbornModificator != null &&
						x.inbornModificator.modifier == curMon.SaveData.inbornModificator.modifier &&
						x.inbornModificator.modifierType == curMon.SaveData.inbornModificator.modifierType))
				);
				
				if (save == null)
				{
					//new save object
					MonsterSaveDataObscured newSaveData = curMon.SaveData.Clone(false);
					// A new record's real_ids holds just this monster's id.
					newSaveData.real_ids = new int[1];
					newSaveData.real_ids[0] = curMon.real_id;

					tempConnected[curMon.monster_id].Add(newSaveData);
					backpack_monsters_save.Add(newSaveData);
				}
				else
				{
					//add new reference
					int[] newIDs = new int[save.real_ids.Length + 1];
					save.real_ids.CopyTo(newIDs, 0);
					newIDs[newIDs.Length - 1] = curMon.real_id;

					save.real_ids = newIDs;
				}
			}
			else
			{
				//new save object
				MonsterSaveDataObscured newSaveData = curMon.SaveData.Clone(false);
				newSaveData.real_ids = new int[1];
				newSaveData.real_ids[0] = curMon.real_id;

				tempConnected.Add(curMon.monster_id, new List<MonsterSaveDataObscured> (new MonsterSaveDataObscured[]{newSaveData}));
				backpack_monsters_save.Add(newSaveData);
			}
		}
		
		//save army monsters without references
		foreach(MonsterData curMon in army_monsters)
		{
			//cheat check
			if (curMon.IsWall || curMon.monster_id == (int)MonsterData.CASSANDRA_ID)
			{
				UserDataStorage.Detected_As_Cheater = true;
				UserDataStorage.monstersHackInfo.AddInfoString("wrong monster_id: " + curMon.monster_id + ", ");
			}

			//save 
			army_monsters_save.Add(curMon.SaveData);
		}
		
		// Counts every monster the player owns, backpack included, not only the army.
		achievements.UnitsInArmy = backpack_monsters.Count + army_monsters.Count;
	}

	/// <summary>
	/// Creates one runtime item per save record, in the same order; the earlier items list is
	/// replaced, not merged.
	/// </summary>
	public void LoadItemsFromSaveData()
    {
        items = new List<ItemData>();
        for (int i = 0; i < items_save.Count; i++)
        {
            ItemData it_dt = ItemData.ApplySaveData(items_save[i]);
            items.Add(it_dt);
        }
    }
    
    /// <summary>
    /// Replaces items_save with each item's SaveData in list order.
    /// </summary>
    public void SaveItemsToSaveData()
    {
        items_save = items.ConvertAll(it => it.SaveData);
    }

    static public NUserData GetInstance()
    {
        // When no instance exists, InitUserData runs; in local mode LoadUserFromLocal assigns
        // _instance during that call, so the loaded profile is returned.
        if (_instance == null) InitUserData();
        return _instance;
    }

    static public void InitUserData() //просто как-то создать, а потом сгенерировать правильный
    {
        // The new object is not assigned here; it becomes _instance only if its load path assigns
        // it.
        NUserData newUserData = new NUserData();
        newUserData.LoadUser();
    }

    static public UserData GetCurrentsUserData()
    {
        // Falls back to UserData.StartUserData() when there is no instance, no user_data or no
        // attributes; the fallback is returned but not stored.
        if (_instance != null && _instance.user_data != null && _instance.user_data.attributes != null)
        {
            return _instance.user_data;
        }
        return UserData.StartUserData();
    }
    #endregion MONSTERS

	private void AddAllToKnown()
	{
		// Replaces known_monsters with one entry per monster in MonsterDataHelper.MonstersList,
		// each with the full recipe count from EvolveRecipes.
		known_monsters = new List<RecipeDataObscured>();
		for(int i=0; i<MonsterDataHelper.MonstersList.Count; i++)
		{
			MonsterData m_data = MonsterDataHelper.MonstersList[i];
            known_monsters.Add(new RecipeDataObscured(m_data.monster_id, m_data.EvolveRecipes()));
		}
	}
	public void MaxProfile()
	{
		// Adds bulk content to this profile: every monster known with all recipes, 80 completed
		// levels, another record for every summon entry appended to summon_items, and 15 premium
		// chests.
		AddAllToKnown();

        for(int i=1; i <= 80; ++i)
        {
            // Level fields come from i modulo 10, 5 and 8, so level 13 is created with 3, 3 and 5.
            levels_completed.Add(new MapLevelDataObscured(i % 10, i % 5, i % 8, "Level", "Sector"));
        }

        for (int i = 0; i < SummonDataHelper.SummonItems.Count; i++)
        {
            SummonSaveDataObscured sd = new SummonSaveDataObscured(SummonDataHelper.SummonItems[i]);
            summon_items.Add(sd);
        }

        //eggs
        PremiumChestSaveData chest = new PremiumChestSaveData();
        // The chest gets four rewards, each 100 coins at chance 0.56, and a price of 23; the loop
        // below adds this one chest 15 times.
        chest.premiumRewards = new PremiumChestData.PremiumRewardItem[4];
        for (int i = 0; i < 4; ++i)
        {
            PremiumChestData.PremiumRewardItem reward = new PremiumChestData.PremiumRewardItem();
            reward.reward = new LevelReward(LevelReward.RewardType.COIN, 100);
            reward.chance = 0.56f;
            chest.premiumRewards[i] = reward;
        }
        chest.price = 23;
        for (int i = 0; i < 15; ++i)
        {
            backpack_premium_chests.Add(chest);
        }
    }

    //armies belong to NUserData
    #region BattleManipulations
    public int AssignNewId(bool fromSave = false, List<int> extraCount = null)
    {
        // Returns one more than the largest real_id found. It reads each record's real_id field in
        // the save lists when fromSave is set, or the runtime lists otherwise, and also counts any
        // ids in extraCount. Backpack id 3, army id 7 and extraCount [9] give 10; all empty gives
        // 1. The id is only computed, not reserved, so two calls without adding a monster between
        // them return the same value.
        int max_id = 0;

        if (extraCount == null)
            extraCount = new List<int>();

        if (fromSave)
        {
            for (int i = 0; i < backpack_monsters_save.Count; i++)
            {
                max_id = Math.Max(max_id, backpack_monsters_save[i].real_id);
            }

            for (int i = 0; i < army_monsters_save.Count; i++)
            {
                max_id = Math.Max(max_id, army_monsters_save[i].real_id);
            }
        }
        else
        {
            for (int i = 0; i < backpack_monsters.Count; i++)
            {
                max_id = Math.Max(max_id, backpack_monsters[i].real_id);
            }

            for (int i = 0; i < army_monsters.Count; i++)
            {
                max_id = Math.Max(max_id, army_monsters[i].real_id);
            }
        }

        for (int i = 0; i < extraCount.Count; i++)
        {
            max_id = Math.Max(max_id, extraCount[i]);
        }

        int assignedNewId = max_id + 1;
        return assignedNewId;
    }
    public MonsterData GetArmyMonsterByPlace(Vector2 place)
    {
        // Returns the first army monster on that tile, or null when the tile is empty.
        for (int i = 0; i < army_monsters.Count; i++)
        {
            if (army_monsters[i].ArmyPlace == place)
            {
                return army_monsters[i];
            }
        }
        return null;
    }
    public List<MonsterData> GetArmyMonstersByPlace(Vector2 place)
    {
        // Returns all army monsters on the tile, or an empty list when there are none.
        List<MonsterData> monsters = new List<MonsterData>();
        for (int i = 0; i < army_monsters.Count; i++)
        {
            if (army_monsters[i].ArmyPlace == place)
            {
                monsters.Add(army_monsters[i]);
            }
        }
        return monsters;
    }
	public MonsterData GetArmyMonsterById(int real_id)
	{
		// Searches the army linearly by real_id and returns null when no army monster has it.
		for(int i=0; i < army_monsters.Count; i++)
		{
			if(army_monsters[i].real_id == real_id)
			{
				return army_monsters[i];
			}
		}
		return null;
	}
    public void AddArmyMonster(Vector2 place, MonsterData monster, bool toBackpackReplace = false)
    {
        // Clears the tile first, moving its occupants to the backpack when toBackpackReplace is
        // set, then places and adds monster. The monster is not removed from backpack_monsters, so
        // a caller moving one out of the backpack must remove it there.
        RemoveArmyMonster(place, toBackpackReplace);
        monster.ArmyPlace = (place);
        army_monsters.Add(monster);
    }
    public void RemoveArmyMonster(Vector2 place, bool toBackPack = false)
    {
        // Walks backward so that removing an entry does not skip the next one; every monster on
        // the tile is removed.
        for (int i = army_monsters.Count - 1; i > -1; i--)
        {
            if (army_monsters[i].ArmyPlace == place)
            {
                if(toBackPack)
                {
                    backpack_monsters.Add(army_monsters[i]);
                    UserDataStorage.ShouldRecountBackPack = (true);
                }
                army_monsters.Remove(army_monsters[i]);
            }
        }
    }
	
	public void SwitchTwoArmyMonsters(int id_1, int id_2)
	{
		// Both ids must belong to army monsters; otherwise an error is logged and neither monster
		// moves. If both are found, their tiles are swapped.
		MonsterData mon_1 = GetArmyMonsterById(id_1);
		MonsterData mon_2 = GetArmyMonsterById(id_2);
		if(mon_1 == null)
		{
			Debug.LogError ("monster with id " + id_1 + " does not exist in the army");
			return;
		}
		if(mon_2 == null)
		{
			Debug.LogError ("monster with id " + id_2 + " does not exist in the army");
			return;
		}
		Vector2 vect_1 = mon_1.ArmyPlace;
		Vector2 vect_2 = mon_2.ArmyPlace;
		
		mon_1.ArmyPlace = vect_2;
		mon_2.ArmyPlace = vect_1;
	}
	public void PlaceArmyMonster(MonsterData monster, Vector2 place)
	{
		// Only sets the tile; it does not check whether another army monster already stands there.
		if(!army_monsters.Contains(monster))
		{
			Debug.LogError ("monster " + monster.monster_id + " with id " + monster.real_id + " does not exist in the army");
			return;
		}
		monster.ArmyPlace = place;
	}
    #endregion

    #region NUserData methods
    public bool HasWarlordInArmy()
	{
		return user_data.HasWarlordInArmy();
	}
    public bool HasBoughtBankItem()
    {
        return user_data.HasBoughtBankItem();
    }

    private void ShakerSortMonsters()
    {
        // Cocktail sort using SortInBackpack: each forward pass carries the monster that sorts
        // last to the end, and each backward pass carries the one that sorts first to the front.
        // Pass i skips the i - 1 places already settled at each end, and there are at most Count /
        // 2 passes, so five monsters get at most two. Sorting stops early when a pass swaps
        // nothing.
        for (int i = 1; i < backpack_monsters.Count / 2 + 1; ++i)
        {
            bool hasChanges = false;
            for (int x = i; x < backpack_monsters.Count; ++x)
            {
                int res = SortInBackpack(backpack_monsters[x - 1], backpack_monsters[x]);
                if (res > 0)
                {
                    // Reverse over two elements swaps the neighbours; only a result above zero
                    // swaps, so equal monsters keep their order.
                    backpack_monsters.Reverse(x - 1, 2);
                    hasChanges = true;
                }
            }

            if (!hasChanges)
            {
                return;
            }

            for (int y = backpack_monsters.Count - i; y > 0; --y)
            {
                int res = SortInBackpack(backpack_monsters[y - 1], backpack_monsters[y]);
                if (res > 0)
                {
                    backpack_monsters.Reverse(y - 1, 2);
                    hasChanges = true;
                }
            }

            if (!hasChanges)
            {
                return;
            }
        }
    }
    
    public void SortBackpack()
    {
        // Sorts in place and then sets UserDataStorage.ShouldRecountBackPack.
        ShakerSortMonsters();
        UserDataStorage.ShouldRecountBackPack = (true);
    }
    #endregion

    #region items

    public void AddNewItem(ItemData item)
    {
        // Appends without a duplicate check; AddOrCreateItem checks first.
        items.Add(item);
    }

    public void UseItem(ItemData item, int use_count)
    {
        // Subtracts from the first item with the same id. The count is not clamped (2 minus 3
        // leaves -1), and an unknown id changes nothing.
        foreach (ItemData it in items)
        {
            if (it.item_id == item.item_id)
            {
                it.count -= use_count;
                break;
            }
        }
    }

    public void AddItemCount(ItemData item, int add_count)
    {
        // Adds to the first matching item; an unknown id is ignored, which is why AddOrCreateItem
        // creates new items itself.
        foreach (ItemData it in items)
        {
            if (it.item_id == item.item_id)
            {
                it.count += add_count;
                break;
            }
        }
    }

	public void AddOrCreateItem(ItemData item, int add_count, bool sendQuest = false, int price = 0)
	{
		//if item has no appereance - create new
		bool alreadyExists = (items.Find (i_data => i_data.item_id == item.item_id) != null);
		// The quest signal goes out first, whether or not the item exists. A new item is stored as
		// the passed object with its count set to add_count; an existing one is increased instead.
		if (sendQuest)
		{
			QuestHandler.GetSignal(QuestHandler.QuestSignal.ItemEarned, item, add_count);
		}

		if (!alreadyExists)
		{
			item.count = add_count;
			AddNewItem(item);
		}
		else
		{
			//or increase existing's count 
			AddItemCount(item, add_count);
		}

		// The item is looked up again so that price always lands on the stored copy: an existing
		// item at 4 with add_count 2 and price 30 ends at 6, with gemsSpentOnItem raised by 30.
		item = items.Find (i_data => i_data.item_id == item.item_id);
		item.gemsSpentOnItem += price;
    }

    public void ItemBattlePlaceChange(ItemData item, int val)
    {
        // Keeps one item per battle place: the chosen item gets val, and any other item already at
        // val drops to -1. Unlike the other item methods, this one syncs items_save at once.
        foreach (ItemData it in items)
        {
            if (it.item_id == item.item_id)
            {
                it.BattlePlace = val;
            }
            else if (it.item_id != item.item_id && it.BattlePlace == val)
            {
                it.BattlePlace = -1;
            }
        }
        SaveItemsToSaveData();
    }

    public void ItemLock(ItemData item)
    {
        // Changes every item with that id; items_save is updated only by a later
        // SaveItemsToSaveData.
        foreach (ItemData it in items)
        {
            if (it.item_id == item.item_id)
            {
                it.isUnlocked = false;
            }
        }
    }

    public void ItemUnlock(ItemData item)
    {
        // Changes every item with that id; items_save is updated only by a later
        // SaveItemsToSaveData.
        foreach (ItemData it in items)
        {
            if (it.item_id == item.item_id)
            {
                it.isUnlocked = true;
            }
        }
    }

    public void ItemBuyCountChange(ItemData item, int val)
    {
        // Sets buyMultiplier on every item with that id; items_save is not synced here.
        foreach (ItemData it in items)
        {
            if (it.item_id == item.item_id)
            {
                it.buyMultiplier = val;
            }
        }
    }
    #endregion items

    #region recepies
    public void AddRecipe(int monster_id)
    {
        // known_monsters must already be set. An existing entry gains one known recipe, capped by
        // EvolveRecipes for that monster: with 2 known and a cap of 3 it becomes 3, and further
        // calls leave it at 3. A monster not yet known starts at 1.
        RecipeDataObscured existing = known_monsters.Find(obj => obj.monster_id == monster_id);
        if (existing != null)
        {
            MonsterData md = MonsterDataHelper.GetMonsterDataById(monster_id, true);
            existing.known_recipes = Math.Min(existing.known_recipes + 1, md.EvolveRecipes());
        }
        else
        {
            known_monsters.Add(new RecipeDataObscured(monster_id, 1));
        }
    }
	#endregion recepies

	#region sorting methods
	public static int SortInBackpack(HeapedMonsterData mon_1, HeapedMonsterData mon_2)
	{
		// Unwraps both heap entries and compares their MonsterData.
		return SortInBackpack(mon_1.data, mon_2.data);
	}
	public static int SortInBackpack(MonsterData mon_1, MonsterData mon_2)
	{
        // Comparator for backpack order, negative when mon_1 goes first. Identical real_ids are
        // equal. The warlord, taken from UserDataStorage.WarlordRealId rather than this object's
        // field, comes first. Then come ordinary monsters, then REWARD_MONSTER, then EVO, with Orb
        // last. Within a group, higher grade comes first, then lower monster_id, then higher Exp,
        // and then inborn bonus.
        if (mon_1.real_id == mon_2.real_id)
        {
			return 0;
        }
        
        int warlordRealId_2 = UserDataStorage.WarlordRealId;
		if (mon_1.real_id == warlordRealId_2)
			return -1;
        
        if (mon_2.real_id == warlordRealId_2)
			return 1;
        
		MonsterData.Class class_1 = mon_1.monster_class;
		MonsterData.Class class_2 = mon_2.monster_class;
        
		// Orb is tested before EVO, so an Orb compared with an EVO returns 1 and the Orb sorts
		// after it.
		if (class_1 == MonsterData.Class.Orb && class_2 != MonsterData.Class.Orb)		return 1;
		if (class_1 != MonsterData.Class.Orb && class_2 == MonsterData.Class.Orb)		return -1;
        
		if (class_1 == MonsterData.Class.EVO && class_2 != MonsterData.Class.EVO)		return 1;
		if (class_1 != MonsterData.Class.EVO && class_2 == MonsterData.Class.EVO)		return -1;
        
		if (class_1 == MonsterData.Class.REWARD_MONSTER && class_2 != MonsterData.Class.REWARD_MONSTER)		return 1;
		if (class_1 != MonsterData.Class.REWARD_MONSTER && class_2 == MonsterData.Class.REWARD_MONSTER)		return -1;
        
		// Grades compare by their integer values, larger first: grade 3 against grade 1 returns
		// -1.
		int m_1 = (int)mon_1.grade;
		int m_2 = (int)mon_2.grade;
        
		if (m_1 < m_2)		return 1;
		if (m_1 > m_2)		return -1;
        
		//если качество одинаковое,
		//то сортировка по монстру идет
		//сначала ньюбы, затем остальные
		if (mon_1.monster_id < mon_2.monster_id)
			return -1;
		if (mon_1.monster_id > mon_2.monster_id)
			return 1;
        
		//если одинаковый монстр, то сложнее прокачанный идет выше
		if (mon_1.Exp < mon_2.Exp)		return 1;
		if (mon_1.Exp > mon_2.Exp)		return -1;

		//if same monstere and exp, stronger inborm goes first
		bool mon1HasInbornBonus = mon_1.inbornModificator != null && mon_1.inbornModificator.HasInbornBonus();
		// A monster with an inborn bonus goes before one without; between two with bonuses, the
		// larger modifier goes first, and equal modifiers return 0.
		bool mon2HasInbornBonus = mon_2.inbornModificator != null && mon_2.inbornModificator.HasInbornBonus();
		if (mon1HasInbornBonus && !mon2HasInbornBonus)	return -1;
		if (!mon1HasInbornBonus && mon2HasInbornBonus)	return 1;
		if (mon1HasInbornBonus && mon2HasInbornBonus)
		{
			float mod1 = mon_1.inbornModificator.modifier;
			float mod2 = mon_2.inbornModificator.modifier;
			if (mod1 > mod2)	return -1;
			if (mod1 < mod2)	return 1;
			return 0;
		}

		return 0;
	}
    public static int SortInSummon(MonsterData mon_1, MonsterData mon_2)
    {
        // Orders by max_rarity, larger first, then by rarity, larger first; equal on both returns
        // 0.
        int m_1 = (int)mon_1.max_rarity;
        int m_2 = (int)mon_2.max_rarity;
        if (m_1 < m_2)
            return 1;
        if (m_1 > m_2)
            return -1;
        int l_1 = (int)mon_1.rarity;
        int l_2 = (int)mon_2.rarity;
        if (l_1 < l_2)
            return 1;
        if (l_1 > l_2)
            return -1;
        return 0;
    }
	#endregion

	#region EXTRA

    public void WriteUserDataInFile()
    {
    }

	public void SaveToBackupData()
    {
		// The save lists are synced even when the method then refuses because the army save list
		// is empty; in that case nothing is stored and any older backup stays. The backup lives
		// only in the static string, not in EncryptedPlayerPrefs.
		SaveMonstersToSaveData();
		SaveItemsToSaveData();
		SaveQuestsToSaveData();
        
        if (this.user_data.army_monsters_save == null || this.user_data.army_monsters_save.Count == 0)
        {
            Debug.LogWarning("SaveToBackupData. User Army Is Empty! Can not SaveToBackupData");
            return;
        }

		string dataSrc = UserData.UserDataToString(this.user_data);
		backupedUserDataString = dataSrc;
    }
    
    public void LoadFromBackupData()
    {
		// Restores the in-memory backup into this object, makes it _instance and then clears the
		// backup, so it can be restored only once. With no backup, it logs and leaves the profile
		// unchanged.
		string dataSrc = backupedUserDataString;

        if (String.IsNullOrEmpty(dataSrc))
        {
            Debug.LogWarning("No Backup UserData is stored!");
            return;
        }

		user_data = UserData.StringToUserData(dataSrc, JalviRo.GetDataFormat());
        
        Debug.Log("LoadCloneData");

        LoadMonstersFromSaveData();
        LoadItemsFromSaveData();
		LoadQuestsFromSaveData();
        JalviRo.SetMonstersForCheck(army_monsters_save, backpack_monsters_save);
		_instance = this;

        backupedUserDataString = string.Empty;
        backupedUserData = null;
    }

	public static NUserData GetBackedUpNUserData()
	{
		// Builds a separate NUserData from the backup with its runtime lists rebuilt; unlike
		// LoadFromBackupData, it leaves _instance and the backup untouched. Returns null when no
		// backup exists.
		string dataSrc = backupedUserDataString;
		
		if (String.IsNullOrEmpty(dataSrc))
		{
			Debug.LogWarning("No Backup UserData is stored!");
			return null;
		}

        Debug.Log("LoadCloneData");
        UserData inData = UserData.StringToUserData(dataSrc, JalviRo.GetDataFormat());
        NUserData regularData = new NUserData();
        regularData.user_data = inData;
        regularData.LoadMonstersFromSaveData();
        regularData.LoadItemsFromSaveData();
        regularData.LoadQuestsFromSaveData();

        return regularData;
    }

    public void DeleteBackup()
    {
        // Drops the in-memory backup only; the stored profile is untouched.
        backupedUserDataString = string.Empty;
        backupedUserData = null;
    }

	public void RemoveFriend(string friend_id)
	{
		// The string is converted to ObscuredString for the comparison, and only the first match
		// is removed.
		friends_ids.Remove(friend_id);
	}

    public void RemoveFriendFromWakeUpList(string friend_account_id)
    {
        // Removes only the first entry for the account; the list must not be null here.
        for (int i = 0; i < friends_wake_up.Count; i++)
        {
            if (friends_wake_up[i].friend_account_id == friend_account_id)
            {
                friends_wake_up.RemoveAt(i);
                break;
            }
        }
    }

    public void AddFriendToWakeUpList(string friend_account_id, DateTime wake_up_date)
    {
        // A null list is created first. An existing entry for the account has its date updated;
        // otherwise a new entry is appended, so an account added only through this method appears
        // once.
        if (this.friends_wake_up == null)
        {
            friends_wake_up = new List<WakeUpInfo>();
        }

        bool isFound = false;
        for (int i = 0; i < friends_wake_up.Count; i++)
        {
            if (friends_wake_up[i].friend_account_id == friend_account_id)
            {
                friends_wake_up[i].wake_up_date = wake_up_date;
                isFound = true;
                break;
            }
        }

        if (!isFound)
        {
            WakeUpInfo info = new WakeUpInfo(friend_account_id, wake_up_date);
            friends_wake_up.Add(info);
        }
    }

    public bool CanWakeUpFriend(string friend_account_id, DateTime serverNowTime)
    {
        // True when there is no list, no entry for the account, or at least one full day has
        // passed since wake_up_date: 23.5 hours later gives false, 24 hours gives true. Only the
        // first entry for the account is consulted.
        bool result = true;
        if (this.friends_wake_up != null)
        {
            WakeUpInfo info = null;
            for (int i = 0; i < friends_wake_up.Count; i++)
            {
                if (friends_wake_up[i].friend_account_id == friend_account_id)
                {
                    info = friends_wake_up[i];
                    break;
                }
            }

            if (info != null)
            {
                result = (serverNowTime - info.wake_up_date).TotalDays >= 1;
            }
        }
        return result;
    }
	#endregion
}
