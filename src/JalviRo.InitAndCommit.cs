/*
 * Builds the client's startup chain and its profile-commit path. Init resets static state,
 * rebuilds the client parameters and points every service at GS_URL. It ends in InitOnStart, which
 * attaches event handlers once and starts a version check whose handler triggers
 * XmlHelpersInitializer.StartLoadAll. Config loading is split across calls: InitClientConfigs
 * sends the local MD5 list, OnConfigsUpdatedReceived stores the server reply behind a flag, and a
 * later CheckForUpdateConfigs saves the configs and fires the stored ready callback. Commits go
 * through CommitNotValidated, then CommitProfile, then CheckIfCanCommit, and are gated by the
 * shared WaitingForCommitAnswer flag. Gem-change reasons move from a pending list into
 * per-revision history that is sent with every commit until pruned.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static JalviRo;
using CodeStage.AntiCheat.ObscuredTypes;

using LoginUtils = LoginHelper.LoginUtils;

public partial class JalviRo
{
    public static string GetLocalId()
    {
        // Returns the login id registered for the Local login type.
        return LoginHelper.GetLoginId(LoginUtils.LoginType.Local);
    }

    /// <summary>
    /// Returns "google_play" whatever the runtime platform is; ReinitClientParams passes it to
    /// ClientParams.Init as the game-platform argument.
    /// </summary>
    private static string GetGamePlatform() {
        string platform = "unknown_platform";
        platform = "google_play";

        return platform;
    }

    /// <summary>
    /// Subscribes a one-shot handler to AccountMigrate and then starts the migration; the handler
    /// picks onError or onComplete by the result's error code.
    /// </summary>
    [Obsolete]
    public static void Migrate(string fromId, Common.VoidDelegate onComplete, Common.VoidDelegate onError, bool force = false)
    {
        // The empty delegate gives the local a value first, so the real handler below can refer to
        // itself when it unsubscribes; C# rejects a lambda that reads its own still-unassigned
        // variable.
        JalviRo.NetworkOperationCallback onMigrateCompllete = delegate(GSErrorDescription operationResult)
        {
        };
        onMigrateCompllete = delegate(GSErrorDescription operationResult)
        {
			if (operationResult.ErrorCode != ErrorCodes.NoError)
			{
				// The chosen callback is only stored in completeMigrateDelegate here; it is not
				// invoked by this handler.
				completeMigrateDelegate = onError;
			}
			else
			{
				completeMigrateDelegate = onComplete;
			}
			
			// Removing itself keeps the handler from reacting to any later migration result.
			Account.Instance.AccountMigrate -= onMigrateCompllete;
		};
        // The handler is attached before Migrate is called so it is already in place when the
        // result event is raised.
        Account.Instance.AccountMigrate += onMigrateCompllete;
		Account.Instance.Migrate(fromId, force);
    }
	
	/// <summary>
	/// Requests CST with the given string through Config, using the same self-removing handler
	/// pattern as Migrate; the response data is only logged.
	/// </summary>
	public static void SteamCST(string pr) {
		JalviRo.NetworkOperationWithDataCallback callback = delegate(
			GSErrorDescription operationResult, string data) {
		};
		
		callback = delegate(GSErrorDescription operationResult, string data) {
			Debug.Log("NetworkOperationWithDataCallback response" + data);
			Config.Instance.OnRequestCst -= callback;

		};
		
		Debug.Log("SteamCST(string pr)");
		Config.Instance.OnRequestCst += callback;
		Config.Instance.RequestCST(pr);

	}

    /// <summary>
    /// Returns true on every call, because the initial false is overwritten straight away.
    /// </summary>
    public static bool UseJsonFormat()
    {
        bool useJson = false;
        useJson = true;
        return useJson;
    }

    /// <summary>
    /// Returns Json on every call; Init passes this format to Account.Init, while Config.Init gets
    /// Xml directly.
    /// </summary>
    public static DataFormat GetDataFormat()
    {
        DataFormat dataFormat = DataFormat.Xml;
		dataFormat = DataFormat.Json;
        return dataFormat;
    }

    /// <summary>
    /// Order matters here: variables are reset and ClientParams/GSRequest are rebuilt before any
    /// service is initialised, and InitOnStart runs last, once every service already has its URL.
    /// </summary>
    public static void Init()
    {
        Debug.Log("Initing JalviRo");

        TestData = DateTime.Now;
        TestAssetsData = DateTime.Now;
        StartTestData = DateTime.Now;
        TestSectorsXmlData = DateTime.Now;

		ResetAllVariables();
		ReinitClientParams();

        // Config is fixed to Xml here, unlike Account below, which uses GetDataFormat (Json).
        Config.Init(GS_URL, DataFormat.Xml);
        DataFormat dataFormat = GetDataFormat();
		// Each account endpoint is GS_URL followed by a path constant, so changing GS_URL moves
		// load, commit, clone, migrate and reset together.
		Account.Init("Temp", dataFormat, GS_URL + ProfileLoadURL, GS_URL + ProfileCommitURL, GS_URL + ProfileCloneURL, GS_URL + PROFILE_MIGRATE_URL, GS_URL + PROFILE_REQUEST_RESET_URL);
        ActionValidator.Init(GS_URL + ValidateActionURL);
        BillingValidator.Init(GS_URL);

		// только на самом самом старте, когда ещё не было ни одного конфига. А дальше её запускаем уже после, когда получили все конфиги
		if (!StaticContentUpdater.HasInstance())
		{
			// With no updater instance yet it is created; an existing instance that already holds
			// static content is left untouched.
			StaticContentUpdater.Init(GS_URL + StaticContentCheckURL);
		}
		else if (!StaticContentUpdater.Instance.HasStaticContent())
		{
			// An existing instance without content keeps its state and only has its check URL
			// replaced.
			StaticContentUpdater.SetCheckUrl(GS_URL + StaticContentCheckURL);
		}

        Rewards.Init(GS_URL);
        PaidRewards.Init(GS_URL);
        PVP.Init(GS_URL);
        Achievements.Init(GS_URL);
        Likes.Init(GS_URL);
        TicketBilling.Init(GS_URL);
        RbkBuy.Init(GS_URL);
        ChatRequests.Init(GS_URL);
		WebPayments.Init(GS_URL);
        Invites.Init(GS_URL);
		Friends.Init(GS_URL);
		Messages.Init(GS_URL);
        Ratings.Init(GS_URL);
        Tournaments.Init(GS_URL);
        Guilds.Init(GS_URL);

        ProfileIdManager.Init(GS_URL);

        // Every Init replaces the guild info cache with an empty one, as ResetJalviRo does.
        AllGuildInfo = new GuildInfoCashed();

        InitOnStart();
    }

    /// <summary>
    /// Rebuilds the parameters sent with requests: both ClientParams and GSRequest are reset, new
    /// values are gathered, then both are initialised again in that order.
    /// </summary>
    public static void ReinitClientParams()
    {
        ClientParams.Reset();
        GSRequest.Reset();

        string version_for_content = "0.1";

        // The platform enum name is used as is, except on Android, where it is lowercased; for
        // example RuntimePlatform.Android gives "android".
        string platform = Application.platform.ToString();
        if (Application.platform == RuntimePlatform.Android)
            platform = platform.ToLower();

        string client_version = VersionHelper.GetCurrentAppVersionForBuildPlatform(Application.platform);

        string dorreroGamePlatform = GetGamePlatform();

        Debug.LogWarning("ReinitClientParams environment " + platform + ", version_for_content " + version_for_content
            + ", client_version: " + client_version + ", GetAccountId() = " + GetAccountId());
        // The account id is set on ClientParams before Init, which receives the same id again
        // together with the other values.
        ClientParams.ReinitAccountId(GetAccountId());
		ClientParams.Init(version_for_content, platform, GetAccountId(), client_version, dorreroGamePlatform);
		// GSRequest is initialised only after ClientParams holds the new values.
		GSRequest.Init();
    }

    public static void InitStaticContent(Common.VoidDelegate _onConfigsReady)
    {
        // InitClientConfigs stores the callback, or fires it at once when configs are already
        // loaded, before CheckForStaticContent runs.
        InitClientConfigs(_onConfigsReady);
        CheckForStaticContent();
    }
    //-------------------------------СТАРТОВЫЕ ИНИЦИАЛИЗАЦИИ И ПРОВЕРКИ    

    public static void InitOnStart()
    {
        // Startup continues only with internet and an accepted install location.
        bool has_internet = Initializer.HasInternetConnection();
        bool installed_from_right_location = AndroidUnityUtilWrapper.InstalledFromRightLocation();
        // The install location matters only when GameSettings.USER_RELEASE_SERVER_URL is true;
        // otherwise the check passes whatever InstalledFromRightLocation returned.
        bool check_installed_location = !GameSettings.USER_RELEASE_SERVER_URL || installed_from_right_location;

        if (has_internet && check_installed_location)
        {
            LoadingScreen.SetLoadingState(0);

            // The handlers are attached only once. ResetJalviRo clears JalviRoInited, so after
            // a reset they are attached again.
            if (!JalviRoInited)
            {
                // AccountCommited is attached through the Account type itself, while the other
                // events below are attached on instances.
                Account.AccountCommited += OnAccountCommited;
                Account.Instance.AccountUpdated += OnAccountUpdated;  

                //update Configs from server
                Config.Instance.ConfigsUpdated += OnConfigsUpdatedReceived;

                TicketBilling.Instance.TicketSendResponse += OnTicketSendResponse;
                TicketBilling.Instance.TicketUpgradeSendResponse += OnTicketUpgradeResponse;

                JalviRoInited = true;
                LogTimeString("End JalviRo Init");
            }

            // The version check runs on every InitOnStart call, even when the handlers were
            // already attached earlier.
            CheckVersionOnStart();
        }
        else
        {
            // A missing connection is reported first; the wrong-location error is reported only
            // when the connection is present.
            LoadingScreen.StopShowLoading();
            if (!has_internet)
                RecieveInternetError();
			else
				ReceiveInstallFromWrongLocationError();
        }
    }

	private static void CheckVersionOnStart()
    {
		UnityEngine.Debug.LogWarning("CheckVersionOnStart");
        // The handler is attached just before the request and removes itself in OnCheckVersion, so
        // each check gets exactly one response handler.
        Config.Instance.OnCheckVersion += OnCheckVersion;
        Config.Instance.CheckVersion();
        
    }


    /// <summary>
    /// Handles the version response: a "client version greater" error is retried against STAGE up
    /// to two times, and any other result goes through CheckForErrorRecieved. For example, the
    /// first and second such errors raise VersionCheckAttempts to 1 and 2, switch the build type to
    /// STAGE and continue to StartLoadAll. A third raises it to 3, takes the else branch, resets
    /// the counter and hands the error to CheckForErrorRecieved.
    /// </summary>
    private static void OnCheckVersion(GSErrorDescription operationResult)
    {
        Debug.Log("OnVersionCheck " + operationResult.ErrorCode + ", Message: " + operationResult.Message);

        Config.Instance.OnCheckVersion -= OnCheckVersion;
       
        VersionCheckAttempts++;
        if (VersionCheckAttempts < 3 && operationResult.ErrorCode == ErrorCodes.ClientAppVersionIsGreaterError)
        {
            //сначала пробуем на STAGE конфликт версий, т.к. шлют релизную думая что не релиз и нвоую версию клиента, хотя она старая на релизе
            Debug.Log("OnVersionCheck ClientAppVersionIsGreaterError: " + operationResult.ErrorCode + ", Message: " + operationResult.Message);

            MainThreadInvocator.InvokeInMainThread(delegate()
            {
                // The build-type change is queued through MainThreadInvocator rather than made in
                // the callback directly.
                GameSettings.SetServerBuildType(ServerBuildType.STAGE);
            });
            

        }
        else
        {
            // The counter resets on any result that is not retried, so a later version check
            // starts counting again from zero.
            VersionCheckAttempts = 0;
            bool recieved_error = CheckForErrorRecieved(operationResult, "OnVersionCheck", false, null);
            if (recieved_error)
            {
                return;
            }
        }

        // Both the STAGE-retry path and a result without error reach this point and start loading
        // all XML data on the main thread.
        MainThreadInvocator.InvokeInMainThread(delegate()
        {
            XmlHelpersInitializer.instance.StartLoadAll();
        });
	}

    /// <summary>
    /// Resets the services and clears JalviRoInited. ProfileIdManager, StaticContentUpdater and
    /// Init's test timestamps are left as they are.
    /// </summary>
    public static void ResetJalviRo()
	{
		Config.Reset();
        Account.Reset();
        ActionValidator.Reset();
        BillingValidator.Reset();
        PaidRewards.Reset();
        Rewards.Reset();
        PVP.Reset();
		Messages.Reset();
        Ratings.Reset();
		Achievements.Reset();
		Likes.Reset();
        TicketBilling.Reset();
        RbkBuy.Reset();
        WebPayments.Reset();
        ChatRequests.Reset();
        Tournaments.Reset();
        Invites.Reset();
        Friends.Reset();
        Guilds.Reset();

        // The guild cache is replaced with an empty one here, as in Init.
        AllGuildInfo = new GuildInfoCashed();

        // Clearing this lets the next InitOnStart attach the service event handlers again.
        JalviRoInited = false;
    }

    //from start

    static void InitClientConfigs(Common.VoidDelegate _onConfigsReady)
    {
        LoadingScreen.SetLoadingState(1);

        OnConfigsReady = _onConfigsReady;
        if (configsLoaded)
        {
            OnAllConfigsLoaded();
            return;
        }

        LogTimeString("Start Get_Configs_MD5_List");
        // The MD5 list of local configs is sent so the server can compare it with its own; the
        // result arrives through the ConfigsUpdated event in OnConfigsUpdatedReceived.
        List<KeyValuePair<string, string>> localConfigsMD5List = XmlHelpersInitializer.Get_Configs_MD5_List();
        LogTimeString("End Get_Configs_MD5_List");

        LogTimeString("Start Downloading And Updating Configs");
        //update Configs from server
        Config.Instance.CheckForUpdatesAndReceiveData(false, localConfigsMD5List);
    }

    /// <summary>
    /// Only copies the received configs into updatedConfigs and raises configsWaitingForUpdate;
    /// saving is left to CheckForUpdateConfigs. A second reply before that runs replaces the first
    /// list.
    /// </summary>
    static void OnConfigsUpdatedReceived(IEnumerable<ConfigData> _updatedConfigs)
    {        
        updatedConfigs = new List<ConfigData>(_updatedConfigs);
        Debug.LogWarning("Updated configs " + updatedConfigs.Count);
        configsWaitingForUpdate = true;        
    }

    public static void CheckForReadyToLoadStatic()
    {
    }


    /// <summary>
    /// Saves the configs only when a reply is waiting; the flag is cleared on every call, so each
    /// reply is processed once.
    /// </summary>
    public static void CheckForUpdateConfigs()
    {
        if (configsWaitingForUpdate)
        { 
            LoadingScreen.SetLoadingState(2);

            UpdateAllConfigs();
        }

        configsWaitingForUpdate = false;
    }

    /// <summary>
    /// Saves each received config, empties the list, marks configs as loaded so later
    /// InitClientConfigs calls skip the network, and then fires the ready callback.
    /// </summary>
    static void UpdateAllConfigs()
    {
        LogTimeString("Start Saving All Configs");

        foreach (ConfigData config in updatedConfigs)
        {
            XmlHelpersInitializer.SaveUpdatedConfig(config);
        }

        LogTimeString("End Saving All Configs");

        updatedConfigs = new List<ConfigData>();

        LoadingScreen.SetLoadingState(3);
        LogTimeString("End Downloading And Updating Configs");

        configsLoaded = true;

        

        OnAllConfigsLoaded();
    }

    static void OnAllConfigsLoaded()
    {
        // The callback runs at most once per registration, because it is cleared after it is
        // invoked; with no callback stored nothing happens.
        bool need_reload_onconfigsready = OnConfigsReady != null;
        if (need_reload_onconfigsready)
        {
            OnConfigsReady();
            OnConfigsReady = null;
        }
    }
    //после загрузки UserData и AMTPlatform
    public static void CheckForReadyToLoadProfile()
    {
        bool config_xml_loaded = UserDataStorage.All_ConfigsXmlLoaded;
        bool account_inited = LoginHelper.accountInited;
        bool resources_ready = true;
        bool ready_to_load_profile = config_xml_loaded && account_inited && resources_ready;

        if (ready_to_load_profile)
        {            
            MainThreadInvocator.InvokeInMainThread(() => NUserData.InitUserData());
        }
    }

    /// <summary>
    /// Shows the pending picture-window message in whichever guild-related window is open. With
    /// GuildWindow shown, the first pending guild wait in the order create, enter, leave, rank
    /// change is reported as failed before the message is shown. GuildShopWindow shows only two
    /// message types but clears the flag for any type. The second check runs regardless of the
    /// first. When no listed window matches, the flag stays set for a later call.
    /// </summary>
    public static void CheckForNeedPictureWindow()
    {
        if (NeedToShowPictureWindowOnAnswer)
        {
            if (WindowScriptCore<GuildWindow>.IsInstantiatedAndShown())
            {
                if (GuildWaitWindow.WaitingForCreateGuild)
                {
                    GuildWaitWindow.RecieveCreateGuildResult(false);
                }
                else if (GuildWaitWindow.WaitingFoEnterGuild)
                {
                    GuildWaitWindow.RecieveEnterGuildResult(false);
                }
                else if (GuildWaitWindow.WaitingForLeaveGuild)
                {
                    GuildWaitWindow.RecieveLeaveGuildResult(false);
                }
                else if (GuildWaitWindow.WaitingForChangeGuildPlayerRank)
                {
                    GuildWaitWindow.RecieveChangeGuildPlayerRankResult(false);
                }
                PictureWindow.ShowMessage(PictureWindowTypeToShow, pictureWindowIntInfo);
                NeedToShowPictureWindowOnAnswer = false;
            }
            else if (WindowScriptCore<GuildShopWindow>.IsInstantiatedAndShown())
            {
                if (PictureWindowTypeToShow == PictureWindow.ShowMessageType.RANK_PROFILE_LESS_THEN_RANK_MEMBER || PictureWindowTypeToShow == PictureWindow.ShowMessageType.SELF_PLAYER_NOT_IN_GUILD_ERROR)
                {
                    PictureWindow.ShowMessage(PictureWindowTypeToShow, pictureWindowIntInfo);
                }
                NeedToShowPictureWindowOnAnswer = false;
            }

            // A pending guild drop is reported as failed in GuildEditWindow, but the message flag
            // is not cleared on this path.
            if (WindowScriptCore<GuildEditWindow>.IsInstantiatedAndShown())
            {
                if (GuildWaitWindow.WaitingForDropGuild)
                {
                    GuildWaitWindow.RecieveDropGuildResult(false);
                }
            }
            else if (WindowScriptCore<MapWindow>.IsInstantiatedAndShown() && MapManager.instance.MapNowAtSectorType == SectorTypeEnum.GuildSector)
            {
                PictureWindow.ShowMessage(PictureWindowTypeToShow, pictureWindowIntInfo);
                NeedToShowPictureWindowOnAnswer = false;
            }
        }
        else
        {
            NeedToShowPictureWindowOnAnswer = false;
        }
    }

    /// <summary>
    /// Turns received-error flags into at most one error window per call. Internet and web errors
    /// are always cleared but can be suppressed after an unpause; later in the chain only the first
    /// set flag among maintenance, version, integrity, cheater and monsters is cleared, and it
    /// overrides any earlier type. For example, with web and cheater errors set, both are cleared
    /// and CHEATER_ERROR is shown; with maintenance and cheater set, MAINTENANCE_BREAK is shown and
    /// the cheater flag waits for the next call.
    /// </summary>
    public static void CheckForWebErrorRecieved()
    {
        if (HasInternetErrorRecieved || HasWebErrorRecieved || HasServerMaintenanceRecieved || HasVersionErrorRecieved ||
            HasProfileIntegrityErrorRecieved || HasCheaterErrorRecieved || MonstersErrorRecieved)
        {
            ErrorPictureWindow.ErrorType error_type = ErrorPictureWindow.ErrorType.NO;
            if (HasInternetErrorRecieved)
            {
                HasInternetErrorRecieved = false;

                if (Initializer.ShouldSkipServerErrorAfterUnpause)
                {
                    Debug.LogWarning("ShouldSkipServerErrorAfterUnpause");
                }
                else
                {
                    Debug.LogWarning("CheckForWebErrorRecieved HasInternetErrorRecieved");
                    error_type = ErrorPictureWindow.ErrorType.NO_INTERNET;
                }
            }
            if (HasWebErrorRecieved)
            {
                HasWebErrorRecieved = false;
                if (Initializer.ShouldSkipServerErrorAfterUnpause)
                {
                    Debug.LogWarning("ShouldSkipServerErrorAfterUnpause");
                }
                else
                {
                    error_type = ErrorPictureWindow.ErrorType.SERVER_ERROR;
                    Debug.LogWarning("CheckForWebErrorRecieved HasErrorAndForbidToCommit");
                }
            }

            if (HasServerMaintenanceRecieved)
            {
                HasServerMaintenanceRecieved = false;
                Debug.LogWarning("CheckForWebErrorRecieved HasServerMaintenanceRecieved");
                error_type = ErrorPictureWindow.ErrorType.MAINTENANCE_BREAK;
            }
            else if (HasVersionErrorRecieved)
            {
                // HasVersionError stays set after the window is shown, unlike the received flag
                // cleared next.
                HasVersionError = true;
                HasVersionErrorRecieved = false;
                error_type = ErrorPictureWindow.ErrorType.VERSION_ERROR;
            }
            else if (HasProfileIntegrityErrorRecieved)
            {
                HasProfileIntegrityErrorRecieved = false;
                error_type = ErrorPictureWindow.ErrorType.PROFILE_INTEGRITY_ERROR;
            }
            else if (HasCheaterErrorRecieved)
            {
                HasCheaterErrorRecieved = false;
                error_type = ErrorPictureWindow.ErrorType.CHEATER_ERROR;
            }
            else if (MonstersErrorRecieved)
            {
                MonstersErrorRecieved = false;
                error_type = ErrorPictureWindow.ErrorType.MONSTERS_ERROR;
            }

            if (error_type != ErrorPictureWindow.ErrorType.NO)
            {
                // From here on CheckIfCanCommit refuses every commit, because this flag is set
                // whenever an error window is shown.
                HasErrorAndForbidToCommit = true;

                ErrorPictureWindow.ShowMessage(error_type);

                if (LoadingScreen.isLoadingShown)
                    LoadingScreen.StopShowLoading();

                if (currentPvPMatch != null)
                {
                    // The PvP match is saved as a withdraw for any error except NO_INTERNET, and
                    // for NO_INTERNET only while a win-finish response is still awaited.
                    bool save_pvp_result_withdraw = error_type != ErrorPictureWindow.ErrorType.NO_INTERNET || WaitingForWinPvPFinishMatchResponse;
                    if (save_pvp_result_withdraw)
                    {
                        SaveToFinishPvPBattleWithDraw(currentPvPMatch.matchID);
                        WaitingForWinPvPFinishMatchResponse = false;
                    }
                }
                if (AllGuildInfo.InGuildMatch())
                {
                    bool was_error = error_type != ErrorPictureWindow.ErrorType.NO_INTERNET;
                    // Passes true for every error type except NO_INTERNET.
                    SetGvGMatchInfoIsDraw(was_error);
                }
            }
        }
    }
    public static bool IsRemovedConfig(ConfigData conf)
    {
        // A config counts as removed when its unzipped data equals STRING_FOR_REMOVE_CONFIG
        // exactly.
        string unzip_data = MyUtil.GetUnzipStringFromBytesArray(conf.Data);
        return unzip_data == STRING_FOR_REMOVE_CONFIG;
    }
    //после загрузки конфигов
    public static void InitProfile()
    {
        LogTimeString("Start Load And Init Profile");
        LoadingScreen.SetLoadingState(4);

        Account.Instance.LinkWithDevice(0);
    }

    /// <summary>
    /// Decides whether a commit may be sent. A null or empty field list means a full commit. A
    /// partial list that contains backpack, army, items or attributes also gets the full-commit
    /// checks, and backpack and army must come together. For example, [items_save] runs the army
    /// and warlord checks, [backpack_monsters_save] alone returns false, and a list with none of
    /// the four skips straight to the general gates.
    /// </summary>
    static bool CheckIfCanCommit(UserData user_data, List<FieldsForPartialCommit> fields_to_commit)
    {
        bool full_commit = false;
        if (fields_to_commit == null || fields_to_commit.Count == 0)
        {
            full_commit = true;
        }
        else
        { //проверяем на норм комит и на полный комит
            bool partial_commit_backpack = fields_to_commit.Contains(FieldsForPartialCommit.backpack_monsters_save);
            bool partial_commit_army = fields_to_commit.Contains(FieldsForPartialCommit.army_monsters_save);
            bool partial_commit_items = fields_to_commit.Contains(FieldsForPartialCommit.items_save);
            bool partial_commit_attributes = fields_to_commit.Contains(FieldsForPartialCommit.attributes);
            full_commit = partial_commit_backpack || partial_commit_army || partial_commit_items || partial_commit_attributes;
            if (full_commit)
            {
                bool can_not_commit_backpack_without_army = partial_commit_backpack && !partial_commit_army;
                bool can_not_commit_army_without_backpack = !partial_commit_backpack && partial_commit_army;
                if (can_not_commit_backpack_without_army)
                {
                    Debug.LogError("Can not commit backpack without army!");
                    return false;
                }
                else if (can_not_commit_army_without_backpack)
                {
                    Debug.LogError("Can not commit army without backpack!");
                    return false;
                }
            }
        }

        if (full_commit)
        {//проверки перед ПОЛНЫМ комитом

            if (user_data.army_monsters_save == null || user_data.army_monsters_save.Count == 0)
            {
                // The three checks that set HasDelayedCommit (empty army, no warlord, units in
                // fuse/evolve/sell places) mark the commit as postponed; the later gates refuse
                // without setting it.
                HasDelayedCommit = true;
                StatisticsHelper.SendFlury("Army Monsters Is Empty!");
                return false;
            }

            if (!user_data.HasWarlordInArmy())
            {
                HasDelayedCommit = true;
                Debug.LogWarning("Commit Profile. Warlord not in army(probably in fuse or evolve ingredients)! Will commit when user closes backpack");
                return false;
            }

            bool units_in_places = FuseWindow.HasUnitsInPlaces() || EvolveWindow.HasUnitsInPlaces() || SellWindow.HasUnitsInPlaces();
            if (units_in_places)
            {
                HasDelayedCommit = true;
                Debug.LogWarning("Can't Commit Profile. Remove monsters from fuse,evolve, or sell places first!");
                return false;
            }

            // If the lost/cloned monster check fails, the commit is refused without setting
            // HasDelayedCommit.
            bool monsters_check_passed = CheckLostAndClonnedMonsters(0);

            if (!monsters_check_passed)
                return false;
        }

        if (!UtilFunctions.CanSaveUser)
        {
            Debug.LogError("Save User Is Off!");
            return false;
        }

        if (HasValidationError)
        {
            Debug.LogError("Can not Commit Profile! Has validation error!");
            return false;
        }

        if (HasErrorAndForbidToCommit)
        {
            Debug.LogError("Has Error And Forbid To Commit. Need to Reload Game");
            // Raising HasWebErrorRecieved makes the next CheckForWebErrorRecieved show a server
            // error again, unless errors are skipped after an unpause.
            HasWebErrorRecieved = true;
            return false;
        }

        if (TutorialListener.hasSaveBlock)
        {
            Debug.LogWarning("Commit Profile. Has tutorial block!");
            return false;
        }

        return true;
    }
    /// <summary>
    /// Shows the no-commit warning only when it is enabled, a commit response time has been
    /// recorded (not DateTime.MinValue), and the time since then exceeds Constants.MaxNoCommitTime.
    /// </summary>
    static void CheckForShowCommitWarning()
    {
        if (!ShowNoCommitWarning)
            return;

        if (LastCommitResponseTime != DateTime.MinValue && LastCommitResponseTimeSpan > Constants.MaxNoCommitTime)
        {
            ErrorPictureWindow.ShowMessage(ErrorPictureWindow.ErrorType.NO_COMMIT_WARNING);
        }
    }

    public static void changeGemsAddNew(GemsCommitReasons res, string first_id = "", string param_sub_id = "", string param_gem = "", string param_vip = "")
    {
        Debug.Log("add changeGemsAddNew " + res.ToString() + " chgGems " + param_gem);
        // Each call appends one reason to the pending whyChangeGems list; CommitProfile later
        // moves it into the history.
        SubData.GemsCommitReasonData rs = new SubData.GemsCommitReasonData(res, first_id, param_sub_id, param_gem, param_vip);

        whyChangeGems.Add(rs);
    }

    /// <summary>
    /// Moves pending gem reasons into whyChangeGemsHistory under the current revision, putting them
    /// ahead of reasons already stored there. For example, revision 5 holding [a] with pending [b]
    /// becomes [b, a]. Pending is then emptied; with nothing pending the method returns without
    /// changes.
    /// </summary>
    private static void cleanWhyChangeGems()
    {
        if ( whyChangeGems == null || whyChangeGems.Count < 1)
            return;

        if (whyChangeGemsHistory == null)
            whyChangeGemsHistory = new Dictionary<int, List<SubData.GemsCommitReasonData>>();

        List<SubData.GemsCommitReasonData> adds = new List<SubData.GemsCommitReasonData>();
        foreach (SubData.GemsCommitReasonData rs in whyChangeGems)
        {
            adds.Add(rs);
        }

        if (whyChangeGemsHistory.ContainsKey(Account.Instance.Revision))
        {
            foreach (SubData.GemsCommitReasonData rs in whyChangeGemsHistory[Account.Instance.Revision])
            {
                adds.Add(rs);
            }
        }
        if (adds.Count > 0)
            whyChangeGemsHistory[Account.Instance.Revision] = adds;

        Debug.Log("add on revision " + Account.Instance.Revision + " whyChangeGemsHistory " + whyChangeGemsHistory.Count);
        
        whyChangeGems = new List<SubData.GemsCommitReasonData>();
    }

    /// <summary>
    /// Drops history entries at least three revisions older than rev; with rev 10, keys 7 and below
    /// are removed and 8, 9 and 10 stay.
    /// </summary>
    public static void cleanWhyListHistory(int rev)
    {
        List<int> to_del = new List<int>();
        // Keys are collected first and removed afterwards, because changing a Dictionary while
        // enumerating it throws.
        foreach (int key in whyChangeGemsHistory.Keys)
        {
            if (key + 3 <= rev)
                to_del.Add(key);
        }
        Debug.Log("cleanWhyListHistory " + to_del.Count + " rev " + rev);
        foreach (int i in to_del)
        {
            whyChangeGemsHistory.Remove(i);
        }
    }

    public static void setResOnLoad(long it)
    {
        last_commitet_resurse = it;
    }

    /// <summary>
    /// Sends the profile: after CheckIfCanCommit and the in-flight gate it gathers Midas and
    /// spending info, attribute values and gem-change reasons. It then calls CommitAll for a full
    /// commit or CommitPartial for a field list, and finally reports statistics. When nothing is
    /// sent, the no-commit warning check runs instead.
    /// </summary>
    static void CommitProfile(UserData user_data, bool force_commit, List<FieldsForPartialCommit> fields_to_commit, bool forceOnLevelCommit = false)
    {
        //check if can commit
        bool can_commit = CheckIfCanCommit(user_data, fields_to_commit);
        if (!can_commit)
        {
            CheckForShowCommitWarning();
            return;
        }
        if (WaitingForCommitAnswer)
        {
            // While an answer is awaited, a forced commit is stored as waitingForCommitData with
            // its level flag; a non-forced one is only rejected.
            if (force_commit)
            {
                Debug.LogWarning("Waiting For Commit Answer. Will Force Commit Later");
                waitingForCommitData = user_data.Clone();
                Debug.LogWarning("waitingForCommitData " + waitingForCommitData.GetInfoString());
                waitingForCommitLevelPermittion = forceOnLevelCommit;
                CheckForShowCommitWarning();
            }
            else
            {
                Debug.LogWarning("Can not Commit Profile! Waiting For Commit Answer!");
                CheckForShowCommitWarning();
            }
            return;
        }
        bool result_processing_succeeded = false;

        KingMidasInfo midas_info = user_data.IsKingMidas();
        bool hasDollars = midas_info.isMidas;

        string commitResInfo = midas_info.infoString;
        int dollarsSpent = user_data.GetDollarsSpent();
        // Counts as a bought product only when a bank item was bought and the dollars spent reach
        // Constants.DOLLARS_SPENT_NOT_CHEATER.
        bool product_bought_cond1 = user_data.HasBoughtBankItem() && dollarsSpent >= Constants.DOLLARS_SPENT_NOT_CHEATER;

        long gems = (long)user_data.attributes.gems;
        long gold = (long)user_data.attributes.gold;
        long exp = (long)user_data.attributes.exp;
        int level = (int)user_data.attributes.level;
        string commitReasons = string.Empty;

        // Because && binds tighter than ||, reasons are gathered when either pending reasons or
        // history exist.
        if (whyChangeGems != null && whyChangeGems.Count > 0 || whyChangeGemsHistory != null && whyChangeGemsHistory.Count > 0)
        {
            List<SubData.GemsCommitReasonData> allReasons = new List<SubData.GemsCommitReasonData>();
            if (whyChangeGemsHistory != null && whyChangeGemsHistory.Count > 0)
            {
                Debug.Log("whyChangeGemsHistory " + whyChangeGemsHistory.Count + " whyChangeGems  " + whyChangeGems.Count);

                // Merged order is every history entry, in dictionary enumeration order, followed
                // by the pending reasons; without history the pending list itself is used.
                foreach (int i in whyChangeGemsHistory.Keys)
                {
                    foreach (SubData.GemsCommitReasonData md in whyChangeGemsHistory[i])
                    {
                        allReasons.Add(md);
                    }
                }

                foreach (SubData.GemsCommitReasonData md in whyChangeGems)
                {
                    allReasons.Add(md);
                }
            }
            else
            {
                allReasons = whyChangeGems;
            }
            // Reasons go to the server as one JSON string; an empty string means no reasons were
            // collected.
            commitReasons = MyUtil.ObjectToJsonString(allReasons);
            string log = string.Empty;
            foreach (SubData.GemsCommitReasonData md in allReasons)
            {
                log += md.ToString() + " ; ";
            }
            Debug.Log("reason more gems to commit: " + log);
        }

        bool adding_possible = true;
        bool is_full_commit = fields_to_commit == null || fields_to_commit.Count == 0;
        // Commits that carry army or backpack data count as full for the monster-count rules, even
        // when they are sent as partial.
        bool need_to_use_fullcommit = is_full_commit || fields_to_commit.Contains(FieldsForPartialCommit.army_monsters_save) || fields_to_commit.Contains(FieldsForPartialCommit.backpack_monsters_save);
        bool just_summoned = false;
        // This refusal happens after reasons are gathered but before they are moved, so in-field
        // rejections leave the pending reasons in place.
        if (FieldController.inField && !forceOnLevelCommit)
        {
            Debug.LogWarning("Can not commit monsters while in Field!");
            CheckForShowCommitWarning();
            return;
        }
        if (need_to_use_fullcommit)
        {
            // For commits carrying monsters, a lower monster count is allowed only when
            // CanCommitWithDecreasedMonstersNum is set or the level is at most 1; other commits
            // keep adding_possible true.
            adding_possible = CanCommitWithDecreasedMonstersNum || (float)user_data.attributes.level <= 1;
        }

        // JustSummoned is consumed only by a commit carrying monsters, so a partial items commit
        // leaves it set for the next one.
        if (JustSummoned && need_to_use_fullcommit)
        {
            JustSummoned = false;
            just_summoned = true;
        }

        if (is_full_commit)
        {//полный комит + доп пермишены ( мидас, ресы, курка)

            if (!String.IsNullOrEmpty(commitReasons))
            {
                // Reasons move into history before sending, so they are resent with later commits
                // until cleanWhyListHistory prunes their revision.
                cleanWhyChangeGems();
            }
            user_data.attributes.new_json_format = true;//new format for gems, exp etc
            string data_string = UserData.UserDataToString(user_data);
            // The flag is raised before the request, so further commits are rejected or stored as
            // waitingForCommitData until it is cleared.
            WaitingForCommitAnswer = true;

            Account.Instance.CommitAll(data_string, adding_possible, hasDollars, commitResInfo, product_bought_cond1, dollarsSpent, gems, gold, exp, level, just_summoned, commitReasons);
            result_processing_succeeded = true;
        }
        else
        {
            if (!String.IsNullOrEmpty(commitReasons))
            {
                cleanWhyChangeGems();
            }
            if (Account.Instance.Revision > 0)
            {//обязательно хоть один раз должен пройти полный комит до частичного
                string fields_string = MyUtil.ListToString(fields_to_commit);
                // Only the listed fields are projected into the sent data, and fields_string tells
                // the server which ones they are.
                UserData user_data_projection = user_data.GetProjectionPartialCommit(fields_to_commit);
                string data_string = UserData.UserDataToString(user_data_projection);
                WaitingForCommitAnswer = true;
                Account.Instance.CommitPartial(data_string, adding_possible, hasDollars, commitResInfo, product_bought_cond1, dollarsSpent, gems, gold, exp, level, just_summoned, fields_string, commitReasons);
                result_processing_succeeded = true;
            }
            else
            {
                // By this point any pending reasons have already been moved into history, even
                // though nothing is sent.
                Debug.LogWarning("First commit must be full, can not part commit!");
            }
        }
        if (need_to_use_fullcommit)
        {
            // Reset whenever monsters were involved, even when the partial commit was refused
            // because no full commit had happened yet.
            CanCommitWithDecreasedMonstersNum = false;
        }

        Dictionary<string, string> dict = new Dictionary<string, string>();
        dict.Add("Army_Count", user_data.army_monsters_save.Count.ToString());
        dict.Add("Backpack_Count", user_data.backpack_monsters_save.Count.ToString());

        // Army and backpack counts are reported for every call that gets this far, whether or not
        // a request was sent.
        StatisticsHelper.SendFlury("Commit_Profile", dict);

        if (!result_processing_succeeded)
        {
            CheckForShowCommitWarning();
        }
    }

    public static void CommitNotValidated(UserData user_data, bool force_commit, List<FieldsForPartialCommit> fields_to_commit, bool _forceOnLevelCommit = false)
    {
        // Without a connection the internet error is recorded and CommitProfile is not reached.
        if (Initializer.HasInternetConnection())
        {            
            CommitProfile(user_data, force_commit, fields_to_commit, _forceOnLevelCommit);
        }
        else
        {
            RecieveInternetError();
        }            
    }

    public static void CloneProfile()
    {
    }
    //Wipe_Profile
    public static void WipeProfile()
    {
        // Builds the reset checksum as the MD5 of the account id, a fixed separator and the float
        // constant's string form; the handler is attached before the request is sent.
        ObscuredFloat gg_const = 1337f;
        ObscuredString md_key = GetAccountId();
        md_key = (string)md_key + ":_foG:" + gg_const.ToString();
        ObscuredString checkSum = JalviRo.Tools.GetMD5(md_key);
        Account.Instance.OnRequestReset += OnRequestReset;
        Account.Instance.RequestReset(checkSum);
    }

    static void OnRequestReset(GSErrorDescription operationResult)
    {
        // Detached first so the handler runs once per request; after an error, nothing else is
        // logged.
        Account.Instance.OnRequestReset -= OnRequestReset;
        bool recieved_error = CheckForErrorRecieved(operationResult, "OnRequestReset", true, null);
        if (recieved_error)
            return;

        Debug.Log("OnRequestReset.  ErrorCode: " + operationResult.ErrorCode + ", Message: " +
        operationResult.Message);
    }
    //-------------------------------СОЦ СЕТИ--------------------------------
    public static void GetSocialId()
    {
        Friends.Instance.OnGetSocialId += OnGetSocialId;
        Friends.Instance.GetSocialId();
    }

    public static void KongAwakeMessageSend(string id, string server, bool notFromLevel = false)
    {
        // The "from info" text replaces the default text only when notFromLevel is true.
        string text = Localization.instance.Get("#kong_awake_text");
        if (notFromLevel)
            text = Localization.instance.Get("#kong_awake_text_from_info");
        Friends.Instance.KongAwakeMessageSend(id, server, text);
    }

    public static void MessegToSupportSend(string contacts, string msg, string provider, int bought_count, string loc_id, bool isSpecial)
    {
        // HasAnswerOnSupport is cleared before sending so callers can wait for
        // OnMessegToSupportAns to set it; the session exception log is sent as JSON with the
        // message.
        HasAnswerOnSupport = false;
        string exceptions_json = MyUtil.ObjectToJsonString(ExceptionsHandler.GetSessionLog());
        Friends.Instance.onMessageToSupportSend += OnMessegToSupportAns;
        Friends.Instance.SendMessegToSupport(contacts, msg, provider, bought_count, loc_id, exceptions_json, isSpecial);
    }

    public static void OnMessegToSupportAns(GSErrorDescription operationResult)
    {
        Friends.Instance.onMessageToSupportSend -= OnMessegToSupportAns;
        // SupportAnswer is true when CheckForErrorRecieved reports no error; HasAnswerOnSupport is
        // set in both cases.
        SupportAnswer = !CheckForErrorRecieved(operationResult, "OnMessegToSupportAns", true, null);
        HasAnswerOnSupport = true;
        Debug.Log("OnMessegToSupportAns.  ErrorCode: " + operationResult.ErrorCode + ", Message: " + operationResult.Message);
    }

    public static void GetByFbInviteSocial(string userId, string requestId)
    {
        // The handler is attached before the request, like the other social calls here.
        Friends.Instance.onGetSocialByFbInvite += OnGetByFbInviteSocial;
        Friends.Instance.GetFbInviteSocial(userId, requestId);
    }
}
