/*
 * Holds the player's profile state as static members of a partial class. Most properties read and
 * write through the NUserData instance returned by NUserData.GetInstance() on each access, while
 * some values (contribution, the trial cache, messages, friend lists, army snapshots) live in this
 * class's own static fields. Feature gates combine a completed map level with a minimum Level
 * rank. Resource setters store the new amount, usually clamped at zero, take the whole-number
 * change from the old amount, send ResourceEarned or ResourceSpend quest signals with its size,
 * then call BroadcastResourcesChange. Sound and music settings persist in PlayerPrefs instead of
 * the user data.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;

public partial class UserDataStorage {
    /// <summary>
    /// The dataobj getter overwrites this on every read instead of returning it, so it only mirrors
    /// the most recent NUserData.GetInstance() result.
    /// </summary>
    private static NUserData _dataobj;
    public static string firstLvlRedeemLink;
    /// <summary>
    /// Filled by Locale on the first Android call and reused after that; on other platforms it
    /// stays null.
    /// </summary>
    private static AndroidJavaObject _locale;
    /// <summary>
    /// Backing store for Contribution, kept in this class instead of in NUserData.
    /// </summary>
    private static float _Contribution;
    public static System.DateTime sendData;
    private static BoosterBonusData _EnemyRaidBoosterBonuses;
    private static BoosterBonusData _BossRaidBoosterBonuses;
    private static BoosterBonusData _TimeBoosterBonuses;

    public const int ALL_ARMIES_COUNT = 2;
    /// <summary>
    /// -1 marks "no friend warlord". HasFriendWarlord counts only positive ids as set, so 0 is also
    /// treated as none.
    /// </summary>
    public static int friend_warlord_id = -1;

    public static bool HasFriendWarlord { get { return friend_warlord_id > 0; } }

    /// <summary>
    /// Returns the raw id, including -1 when no warlord is set, so callers should check
    /// HasFriendWarlord first.
    /// </summary>
    public static int GetFriendWarlordRealId { get { return friend_warlord_id; } }

    /// <summary>
    /// All five checks must pass, evaluated in order with short-circuiting. No warlord is set, the
    /// match is not multiplayer, the unlock level is completed, at least one friend or pending
    /// invite exists (0 friends plus 1 invite is enough), and the rank is reached.
    /// </summary>
    public static bool CanPlaceWarlord {
        get {
            return !HasFriendWarlord
            && !FieldController.isMultiplayer
            && LevelCompleted(MapLevelDataObscured.FriendWarlordUnlockLevel)
            && CurFriends_IDs_List.Count + CurInvites_UserId_InvID_Dic.Count > 0
            && Level >= Constants.friend_warlord_unlock_rank;
        }
    }

    /// <summary>
    /// Like most gates below, requires both a completed map level and a minimum rank; failing
    /// either one returns false.
    /// </summary>
    public static bool PvP_Available {
        get {
            return LevelCompleted(MapLevelDataObscured.PvPUnlockLevel)
            && Level >= Constants.revenge_button_open_rank;
        }
    }

    public static bool Ambush_Available {
        get {
            return LevelCompleted(MapLevelDataObscured.AmbushUnlockLevel)
            && Level >= Constants.ambush_open_rank;
        }
    }

    public static bool Rating_Available {
        get {
            return LevelCompleted(MapLevelDataObscured.RATING_UNLOCK_LEVEL)
            && Level >= Constants.rating_button_open_rank;
        }
    }

    /// <summary>
    /// Gated only by the completed map level, with no rank requirement.
    /// </summary>
    public static bool Castle_Available {
        get {
            return LevelCompleted(MapLevelDataObscured.castle_unlock_level);
        }
    }

    public static bool ShopOnMapButtonUnlock {
        get {
            return LevelCompleted(MapLevelDataObscured.MapWindowShopButtonLockLevel)
            && Level >= Constants.shop_button_open_rank;
        }
    }

    public static bool EpicQuestUnlock {
        get {
            return LevelCompleted(MapLevelDataObscured.EpicQuestUnlockLevel)
            && Level >= Constants.epic_quest_unlock_rank;
        }
    }

    /// <summary>
    /// Gated only by rank, with no map-level requirement.
    /// </summary>
    public static bool SecondSummonUnlock {
        get {
            return Level >= Constants.second_summon_unlock_button_level;
        }
    }

    /// <summary>
    /// Memo for TrialsUnlock. Once trialAvailabilityCached is true, later calls return the stored
    /// answer without re-reading Level or LevelCompleted, even if the player ranks up afterwards.
    /// </summary>
    static bool trialAvailabilityCached = false;
    static bool trialAvailabilityCache = false;

    public static bool TrialsUnlock()
    {
        if (trialAvailabilityCached)
        {
            return trialAvailabilityCache;
        }
        // The flag is set before computing, and the rank is compared first, so LevelCompleted runs
        // only when the rank requirement is met.
        trialAvailabilityCached = true;
        trialAvailabilityCache = Constants.trials_unlock_rank <= Level && LevelCompleted(MapLevelDataObscured.DailyMissionUnlockLevel);
        return trialAvailabilityCache;
    }

    public static bool GuildsUnlock {
        get {
            return Level >= Constants.GUILDS_UNLOCK_RANK && LevelCompleted(MapLevelDataObscured.GUILDS_UNLOCK_LEVEL);
        }
    }

    public static bool FriendsButtonUnlock {
        get {
            return LevelCompleted(MapLevelDataObscured.MapWindowFriendButtonLockLevel)
            && Level >= Constants.friends_button_open_rank;
        }
    }

    public static bool RedeemUnlock {
        get {
            return Level >= Constants.redeem_open_rank;
        }
    }

    public static bool AutoCompleteUnlocked {
        get {
            return Level >= Constants.AUTOCOMPLETE_UNLOCK_RANK;
        }
    }

    /// <summary>
    /// Plain session flags, read and written by other code without any synchronisation here.
    /// </summary>
    public static bool fullyCompleted = false;
    public static bool NeedMapToUpdate = false;
    public static bool User_Loaded = false;
    public static bool Static_Content_Loaded = false;
    public static bool Need_Wait_For_Static_Content = false;

    /// <summary>
    /// True when static content is not required or has already loaded. For example,
    /// Need_Wait_For_Static_Content true with Static_Content_Loaded false gives false.
    /// </summary>
    static bool CheckedStaticContent { get { return !Need_Wait_For_Static_Content || Static_Content_Loaded; } }

    public static bool All_ConfigsXmlLoaded = false;
    /// <summary>
    /// An ObscuredBool, so the flag is not held in memory as a plain bool.
    /// </summary>
    public static ObscuredBool Detected_As_Cheater = false;


    /// <summary>
    /// Created when the class loads, so each of these three records is non-null before first use.
    /// </summary>
    public static KingMidasInfo memoryHackInfo = new KingMidasInfo();
    public static KingMidasInfo speedHackInfo = new KingMidasInfo();
    public static KingMidasInfo monstersHackInfo = new KingMidasInfo();

    /// <summary>
    /// Fetches NUserData.GetInstance() on every access and stores it in _dataobj. Every delegating
    /// property below goes through this.
    /// </summary>
    public static NUserData dataobj {
        get {
            _dataobj = NUserData.GetInstance();
            return _dataobj;
        }
    }
    /// <summary>
    /// Country as stored in the user data, unlike CurrentCountry, which asks the device.
    /// </summary>
    public static string user_country { get { return dataobj.user_country; } }

    public static string firstRedeemLink {
        get {
            return dataobj.firstRedeemLink;
        }
        set {
            dataobj.firstRedeemLink = value;
        }
    }

    /// <summary>
    /// On Android, walks UnityPlayer.currentActivity, then the application context, resources and
    /// configuration, and reads its locale field. The result is cached only when this path runs;
    /// other platforms return null each call without caching.
    /// </summary>
    public static AndroidJavaObject Locale {
        get {
            if (_locale != null)
                return _locale;

            if (Application.platform != RuntimePlatform.Android)
                return null;

            AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject appContext = activity.Call<AndroidJavaObject>("getApplicationContext");
            AndroidJavaObject resources = appContext.Call<AndroidJavaObject>("getResources");
            AndroidJavaObject configuration = resources.Call<AndroidJavaObject>("getConfiguration");
            _locale = configuration.Get<AndroidJavaObject>("locale");
            return _locale;
        }
    }

    /// <summary>
    /// Returns the device locale's ISO 3166 three-letter country code on Android, or "NO_COUNTRY"
    /// on other platforms or when Locale is null.
    /// </summary>
    public static string CurrentCountry {
        get {
            string country = "NO_COUNTRY";
            if (Application.platform != RuntimePlatform.Android || Locale == null) {
                country = "NO_COUNTRY";
            } else {
                country = Locale.Call<string>("getISO3Country");
            }
            return country;
        }
    }

    public static bool ShouldResetPvPStrikes = false;
    /// <summary>
    /// Lists of received and pending remote rewards, plus the reward types already accepted; all
    /// start empty.
    /// </summary>
    static List<RemoteRewardData> RecievedPvP_Rewards = new List<RemoteRewardData>();
    static List<RemoteRewardData> RecievedDailyRewards = new List<RemoteRewardData>();
    static private List<LevelReward.RewardType> AcceptedRewardTypes = new List<LevelReward.RewardType>();
    static private List<RemoteRewardData> RewardsWaitingForAccept = new List<RemoteRewardData>();

    /// <summary>
    /// Each id list runs alongside the CommonMessage list that follows it: one pair for all
    /// messages, one for country-specific messages.
    /// </summary>
    public static List<string> AllMessagesIds = new List<string>();
    public static List<CommonMessage> AllMessages = new List<CommonMessage>();
    public static List<string> CountryMessagesIds = new List<string>();
    public static List<CommonMessage> CountryMessages = new List<CommonMessage>();

    /// <summary>
    /// The first read writes the default 1 (on) to PlayerPrefs, so the key always exists after any
    /// get. The value is stored as 1 or 0.
    /// </summary>
    public static bool Sound {
        get {
            if (!PlayerPrefs.HasKey("Sound_Param_setting"))
                PlayerPrefs.SetInt("Sound_Param_setting", 1);
            return (PlayerPrefs.GetInt("Sound_Param_setting") == 1);
        }
        set {
            PlayerPrefs.SetInt("Sound_Param_setting", value ? 1 : 0);
        }
    }

    /// <summary>
    /// Defaults to on the same way Sound does. The setter also resumes or stops music through
    /// SoundManager right away, so the change is heard at once.
    /// </summary>
    public static bool Music {
        get {
            if (!PlayerPrefs.HasKey("Music_Param_setting"))
                PlayerPrefs.SetInt("Music_Param_setting", 1);
            return (PlayerPrefs.GetInt("Music_Param_setting") == 1);
        }
        set {
            PlayerPrefs.SetInt("Music_Param_setting", value ? 1 : 0);

            if (value) {
                SoundManager.resumeMusic();
            } else {
                SoundManager.stopMusic();
            }
        }
    }

    /// <summary>
    /// Defaults to 100 on first read. The setter clamps to 0..100, so 150 stores 100 and -5 stores
    /// 0; the getter returns the stored value unchanged.
    /// </summary>
    public static int SoundVal {
        get {
            if (!PlayerPrefs.HasKey("SoundVal_Param_setting"))
                PlayerPrefs.SetInt("SoundVal_Param_setting", 100);
            return PlayerPrefs.GetInt("SoundVal_Param_setting");
        }
        set {
            PlayerPrefs.SetInt("SoundVal_Param_setting",
                Mathf.Max(Mathf.Min(value, 100), 0));
        }
    }
    /// <summary>
    /// Same default and clamp as SoundVal. After storing, it calls SoundManager.ChangePlaingValume
    /// so music that is already playing uses the new level.
    /// </summary>
    public static int MusicVal {
        get {
            if (!PlayerPrefs.HasKey("MusicVal_Param_setting"))
                PlayerPrefs.SetInt("MusicVal_Param_setting", 100);
            return PlayerPrefs.GetInt("MusicVal_Param_setting");
        }
        set {
            PlayerPrefs.SetInt("MusicVal_Param_setting",
                Mathf.Max(Mathf.Min(value, 100), 0));
            SoundManager.ChangePlaingValume();
        }
    }

    /// <summary>
    /// Stored as an int in the user data: 1 means on, any other value reads as off.
    /// </summary>
    public static bool PushMessages {
        get { return dataobj.push_on == 1; }
        set { dataobj.push_on = value ? 1 : 0; }
    }

    public static bool FriendWasInvited {
        get { return dataobj.friend_invited; }
        set { dataobj.friend_invited = value; }
    }

    /// <summary>
    /// Negative input is stored as 0 with a warning, and quest signals use the clamped change. For
    /// example, 40 set to -10 stores 0 and reports a spend of 40. The change is truncated to int,
    /// so a change of 0.5 sends no signal.
    /// </summary>
    public static double Gold {
        get {
            return dataobj.gold;
        }
        set {
            double before = dataobj.gold;
            dataobj.gold = System.Math.Max(value, 0);
            if (value < 0)
                Debug.LogWarning("Negative number of Gold " + value);
            // Truncation goes toward zero, so the sign of count matches the direction of any
            // whole-unit change; a change below one unit gives 0 and no signal.
            int count = (int)(dataobj.gold - before);
            if (count > 0)
                QuestHandler.GetSignal(QuestHandler.QuestSignal.ResourceEarned, ResourceType.COINS, count);
            if (count < 0)
                QuestHandler.GetSignal(QuestHandler.QuestSignal.ResourceSpend, ResourceType.COINS, -count);
            BroadcastResourcesChange();
        }
    }

    /// <summary>
    /// Unlike Gold and the essences, this setter does not clamp, so a negative value is stored as
    /// given. The spend signal still reports the full drop, for example 10 to -5 reports 15.
    /// </summary>
    public static double Gems {
        get {
            return dataobj.gems;
        }
        set {
            double before = dataobj.gems;
            dataobj.gems = value;
            int count = (int)(dataobj.gems - before);
            if (count > 0)
                QuestHandler.GetSignal(QuestHandler.QuestSignal.ResourceEarned, ResourceType.GEMS, count);
            if (count < 0)
                QuestHandler.GetSignal(QuestHandler.QuestSignal.ResourceSpend, ResourceType.GEMS, -count);
            BroadcastResourcesChange();
        }
    }

    /// <summary>
    /// Same pattern as Gold: clamps at zero, logs an error instead of a warning, signals the
    /// truncated change under ESSENCE, then broadcasts.
    /// </summary>
    public static float Essence {
        get {
            return dataobj.essence;
        }
        set {
            float before = dataobj.essence;
            dataobj.essence = System.Math.Max(value, 0);
            if (value < 0)
                Debug.LogError("Negative number of Essence " + value);
            int count = (int)(dataobj.essence - before);
            if (count > 0)
                QuestHandler.GetSignal(QuestHandler.QuestSignal.ResourceEarned, ResourceType.ESSENCE, count);
            if (count < 0)
                QuestHandler.GetSignal(QuestHandler.QuestSignal.ResourceSpend, ResourceType.ESSENCE, -count);
            BroadcastResourcesChange();
        }
    }

    /// <summary>
    /// Same clamp-signal-broadcast pattern, reported under ESSENCE_BLUE.
    /// </summary>
    public static float EssenceBlue {
        get {
            return dataobj.essence_blue;
        }
        set {
            float before = dataobj.essence_blue;
            dataobj.essence_blue = System.Math.Max(value, 0);
            if (value < 0)
                Debug.LogError("Negative number of EssenceBlue " + value);
            int count = (int)(dataobj.essence_blue - before);
            if (count > 0)
                QuestHandler.GetSignal(QuestHandler.QuestSignal.ResourceEarned, ResourceType.ESSENCE_BLUE, count);
            if (count < 0)
                QuestHandler.GetSignal(QuestHandler.QuestSignal.ResourceSpend, ResourceType.ESSENCE_BLUE, -count);
            BroadcastResourcesChange();
        }
    }

    /// <summary>
    /// Same clamp-signal-broadcast pattern, reported under ESSENCE_GOLD.
    /// </summary>
    public static float EssenceGold {
        get {
            return dataobj.essence_gold;
        }
        set {
            float before = dataobj.essence_gold;
            dataobj.essence_gold = System.Math.Max(value, 0);
            if (value < 0)
                Debug.LogError("Negative number of EssenceGold " + value);
            int count = (int)(dataobj.essence_gold - before);
            if (count > 0)
                QuestHandler.GetSignal(QuestHandler.QuestSignal.ResourceEarned, ResourceType.ESSENCE_GOLD, count);
            if (count < 0)
                QuestHandler.GetSignal(QuestHandler.QuestSignal.ResourceSpend, ResourceType.ESSENCE_GOLD, -count);
            BroadcastResourcesChange();
        }
    }

    /// <summary>
    /// Same clamp-signal-broadcast pattern as the other essences.
    /// </summary>
    public static float EssenceGreen {
        get {
            return dataobj.essence_green;
        }
        set {
            float before = dataobj.essence_green;
            dataobj.essence_green = System.Math.Max(value, 0);
            if (value < 0)
                Debug.LogError("Negative number of EssenceGreen " + value);
            int count = (int)(dataobj.essence_green - before);
            // This setter reports its changes to quests under ESSENCE_GREEN.
            if (count > 0)
                QuestHandler.GetSignal(QuestHandler.QuestSignal.ResourceEarned, ResourceType.ESSENCE_GREEN, count);
            if (count < 0)
                QuestHandler.GetSignal(QuestHandler.QuestSignal.ResourceSpend, ResourceType.ESSENCE_GREEN, -count);
            BroadcastResourcesChange();
        }
    }

    /// <summary>
    /// Same clamp-signal-broadcast pattern, reported under ESSENCE_RED.
    /// </summary>
    public static float EssenceRed {
        get {
            return dataobj.essence_red;
        }
        set {
            float before = dataobj.essence_red;
            dataobj.essence_red = System.Math.Max(value, 0);
            if (value < 0)
                Debug.LogError("Negative number of EssenceRed " + value);
            int count = (int)(dataobj.essence_red - before);
            if (count > 0)
                QuestHandler.GetSignal(QuestHandler.QuestSignal.ResourceEarned, ResourceType.ESSENCE_RED, count);
            if (count < 0)
                QuestHandler.GetSignal(QuestHandler.QuestSignal.ResourceSpend, ResourceType.ESSENCE_RED, -count);
            BroadcastResourcesChange();
        }
    }

    /// <summary>
    /// Clamps at zero and broadcasts but sends no quest signal. It then refreshes the map window's
    /// resource display if that window has been instantiated.
    /// </summary>
    public static float Statue_1 {
        get {
            return dataobj.statue_1;
        }
        set {
            float before = dataobj.statue_1;
            dataobj.statue_1 = System.Math.Max(value, 0);
            if (value < 0)
                Debug.LogError("Negative number of statue_1 " + value);
            int count = (int)(dataobj.statue_1 - before);
            BroadcastResourcesChange();
            if (WindowScriptCore<MapWindow>.IsInstantiated())
                WindowScriptCore<MapWindow>.instance.UpdateResourses();
        }
    }

    public static float Statue_2 {
        get {
            return dataobj.statue_2;
        }
        set {
            float before = dataobj.statue_2;
            dataobj.statue_2 = System.Math.Max(value, 0);
            if (value < 0)
                Debug.LogError("Negative number of statue_2 " + value);
            int count = (int)(dataobj.statue_2 - before);
            BroadcastResourcesChange();
            if (WindowScriptCore<MapWindow>.IsInstantiated())
                WindowScriptCore<MapWindow>.instance.UpdateResourses();
        }
    }

    /// <summary>
    /// Same as Statue_1, except the map window is detected by a non-null instance rather than
    /// IsInstantiated().
    /// </summary>
    public static float Statue_3 {
        get {
            return dataobj.statue_3;
        }
        set {
            float before = dataobj.statue_3;
            dataobj.statue_3 = System.Math.Max(value, 0);
            if (value < 0)
                Debug.LogError("Negative number of statue_3 " + value);
            int count = (int)(dataobj.statue_3 - before);
            BroadcastResourcesChange();
            if (WindowScriptCore<MapWindow>.instance != null)
                WindowScriptCore<MapWindow>.instance.UpdateResourses();
        }
    }

    public static float Statue_4 {
        get {
            return dataobj.statue_4;
        }
        set {
            float before = dataobj.statue_4;
            dataobj.statue_4 = System.Math.Max(value, 0);
            if (value < 0)
                Debug.LogError("Negative number of statue_4 " + value);
            int count = (int)(dataobj.statue_4 - before);
            BroadcastResourcesChange();
            if (WindowScriptCore<MapWindow>.instance != null)
                WindowScriptCore<MapWindow>.instance.UpdateResourses();
        }
    }

    public static float Statue_5 {
        get {
            return dataobj.statue_5;
        }
        set {
            float before = dataobj.statue_5;
            dataobj.statue_5 = System.Math.Max(value, 0);
            if (value < 0)
                Debug.LogError("Negative number of statue_5 " + value);
            int count = (int)(dataobj.statue_5 - before);
            BroadcastResourcesChange();
            if (WindowScriptCore<MapWindow>.instance != null)
                WindowScriptCore<MapWindow>.instance.UpdateResourses();
        }
    }

    /// <summary>
    /// Stored in _Contribution. Broadcasts happen only once User_Loaded is true, so values set
    /// during loading stay silent. The map window is refreshed only when it is instantiated and
    /// shown.
    /// </summary>
    public static float Contribution {
        get {
            return _Contribution;
        }
        set {
            float before = _Contribution;
            _Contribution = System.Math.Max(value, 0);
            if (value < 0)
                Debug.LogError("Negative number of contribution " + value);
            int count = (int)(_Contribution - before);
            if (User_Loaded) {
                BroadcastResourcesChange();
                if (WindowScriptCore<MapWindow>.IsInstantiatedAndShown())
                    WindowScriptCore<MapWindow>.instance.UpdateResourses();
            }
        }
    }

    /// <summary>
    /// Same clamp-signal-broadcast pattern as the essences, reported under LUCKY_GEMS.
    /// </summary>
    public static float LuckyGems {
        get {
            return dataobj.lucky_gems;
        }
        set {
            float before = dataobj.lucky_gems;
            dataobj.lucky_gems = System.Math.Max(value, 0);
            if (value < 0)
                Debug.LogError("Negative number of LuckyGems " + value);
            int count = (int)(dataobj.lucky_gems - before);
            if (count > 0)
                QuestHandler.GetSignal(QuestHandler.QuestSignal.ResourceEarned, ResourceType.LUCKY_GEMS, count);
            if (count < 0)
                QuestHandler.GetSignal(QuestHandler.QuestSignal.ResourceSpend, ResourceType.LUCKY_GEMS, -count);
            BroadcastResourcesChange();
        }
    }

    /// <summary>
    /// Passes straight through to the user data with no clamp, signal or broadcast.
    /// </summary>
    public static int EssenceWindowCounter {
        get {
            return dataobj.essence_window_counter;
        }
        set {
            dataobj.essence_window_counter = value;
        }
    }

    /// <summary>
    /// Both timestamps pass straight through to the user data with no checks or broadcast.
    /// </summary>
    public static System.DateTime lastLevelStart { get { return dataobj.lastLevelStart; } set { dataobj.lastLevelStart = value; } }
    public static System.DateTime lastBundleOnMapShown { get { return dataobj.lastBundleOnMapShown; } set { dataobj.lastBundleOnMapShown = value; } }

    /// <summary>
    /// While Level is below energy_rank_lock, any decrease is ignored: energy 5 set to 3 stays 5,
    /// while increases still apply. The restore timestamp resets when energy reaches MaxEnergy or
    /// leaves it. The value is not clamped to zero or to MaxEnergy.
    /// </summary>
    public static float Energy {
        get { return dataobj.energy; }
        set {
            if (value < dataobj.energy && Level < Constants.energy_rank_lock)
                return;
            float before = dataobj.energy;
            // Compares the incoming value and the stored value with MaxEnergy, which includes the
            // time-booster bonus, before the store.
            if (value == MaxEnergy || dataobj.energy == MaxEnergy)
                dataobj.lastTimeEnergyRestored = serverNowTime;
            dataobj.energy = value;
            int count = (int)(dataobj.energy - before);
            if (count > 0)
                QuestHandler.GetSignal(QuestHandler.QuestSignal.ResourceEarned, ResourceType.ENERGY, count);
            if (count < 0)
                QuestHandler.GetSignal(QuestHandler.QuestSignal.ResourceSpend, ResourceType.ENERGY, -count);
            BroadcastResourcesChange();

        }
    }

    /// <summary>
    /// The getter adds the time-booster bonus to the stored base; the setter stores only the base.
    /// For example, base 30 with bonus 5 reads 35, and setting 40 then reads 45.
    /// </summary>
    public static float MaxEnergy {
        get { return dataobj.max_energy + TimeBoosterBonuses.EnergyMaxValueBonus; }
        set {
            dataobj.max_energy = value;
            BroadcastResourcesChange();
        }
    }

    /// <summary>
    /// Negative input becomes 0 with an error, and the result is capped at MaxRage. For example,
    /// MaxRage 10, rage 4, value 15 stores 10 and reports an earned amount of 6.
    /// </summary>
    public static float Rage {
        get { return dataobj.rage; }
        set {
            float new_value = value;
            float before = dataobj.rage;
            // This restore-timestamp check uses the unclamped value, so it runs before the
            // negative and max corrections below.
            if (new_value == MaxRage || dataobj.rage == MaxRage)
                dataobj.lastTimeRageRestored = serverNowTime;
            if (new_value < 0) {
                Debug.LogError("Rage < 0. Set to 0");
                new_value = 0;
            }
            dataobj.rage = System.Math.Min(new_value, MaxRage);
            int count = (int)(dataobj.rage - before);
            if (count > 0)
                QuestHandler.GetSignal(QuestHandler.QuestSignal.ResourceEarned, ResourceType.RAGE, count);
            if (count < 0)
                QuestHandler.GetSignal(QuestHandler.QuestSignal.ResourceSpend, ResourceType.RAGE, -count);
            Debug.Log("prevRage " + before + ", value: " + new_value + ", rage: " + dataobj.rage);
            BroadcastResourcesChange();
        }
    }

    /// <summary>
    /// The log shows the old MaxRage before the store. Lowering MaxRage here does not reduce the
    /// current Rage; only the next Rage set applies the cap.
    /// </summary>
    public static float MaxRage {
        get { return dataobj.max_rage; }
        set {
            Debug.Log("MaxRage " + MaxRage + ", value: " + value);
            dataobj.max_rage = value;
            BroadcastResourcesChange();
        }
    }

    static bool HasDailyBonusRecievedFromServer = false;

    public static bool LostThisLevel = false;

    public static bool ShouldRecountBackPack = true;

    public static List<int> overextentionIds = new List<int>();

    /// <summary>
    /// Cache pair for event-sector availability, laid out like the trial cache above.
    /// </summary>
    static bool eventSectorAvailabilityCached = false;
    static bool eventSectorAvailabilityCache = false;

    public static SectorData currentSector;

    public static LocationData _currentLocation;
    /// <summary>
    /// Keyed by string. It maps to the last opened MapLevelDataObscured for each key.
    /// </summary>
    static Dictionary<string, MapLevelDataObscured> lastOpenedLevelsCache = new Dictionary<string, MapLevelDataObscured>();

    public static int LastCompletedLocationID;

    static LevelData _currentLevel;
    static LevelInfoData _currentLevelInfo;
    public static List<CompletedContract> completedContracts = new List<CompletedContract>();


    //----castle guild boosts-----
    private static List<GuildBoostSaveDataObscured> _guildCastleBoosts;


    private static List<string> _CurFriends_IDs_List = new List<string>();


    /// <summary>
    /// Maps a user id to its invitation id. CanPlaceWarlord adds its count to the friend count.
    /// </summary>
    public static Dictionary<string, string> CurInvites_UserId_InvID_Dic = new Dictionary<string, string>();
    public static List<string> CurRequests_IDs_List = new List<string>();

    /// <summary>
    /// Separate army lists; ArmyInBeginLevel holds the army as it was when the level began.
    /// </summary>
    public static List<MonsterData> ArmyShallowCopy = new List<MonsterData>();
    public static List<MonsterData> ArmyInBeginLevel = new List<MonsterData>();

    private static List<HeapedMonsterData> _heapedBackPack = new List<HeapedMonsterData>();

    /// <summary>
    /// Rewards and monsters gathered during or after a level, kept in separate lists by source.
    /// </summary>
    public static List<LevelReward> CollectedAfterLevelRewards = new List<LevelReward>();

    public static List<LevelReward> CollectedOnLevelRewards = new List<LevelReward>();

    public static List<MonsterData> CapturedAfterLevelMonsters = new List<MonsterData>();

    public static List<MonsterData> SummonedOnLevelMonsters = new List<MonsterData>();

    public static List<int> newMonsterID = new List<int>();   //th list have new id to say user about new monsters




    /// <summary>
    /// Time offset from the server, zero until set. It appears to work with _serverNowTime and the
    /// tick stamp below to give the server's current time.
    /// </summary>
    private static TimeSpan withServerDiff = new TimeSpan(0);
    private static DateTime _serverNowTime = DateTime.MinValue;

    /// <summary>
    /// Set from Environment.TickCount, the milliseconds since system start, when the class loads.
    /// </summary>
    private static int TicksServerTimeUpdated = Environment.TickCount;


    //---------------------------------------------------------------------------------------------------------------------

    private static bool setsModified = false;
    /// <summary>
    /// Each buffered set list pairs with the modified flag declared just before it.
    /// </summary>
    private static List<SetData> bufferedSets = new List<SetData>();

    private static bool knownSetsModified = false;
    private static List<SetData> bufferedKnownSets = new List<SetData>();

    /// <summary>
    /// Maps one int key to one active skin id per key; an empty dictionary means no entries are
    /// recorded.
    /// </summary>
    private static Dictionary<int, int> activeSkinData = new Dictionary<int, int>();
}
