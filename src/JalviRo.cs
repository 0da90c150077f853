/*
 * Holds the static client state used to talk to the game server: choosing the server base URL,
 * caching the player's social id, and keeping many paired "waiting" and "received" flags with
 * their payloads. The base URL is built lazily. Reading GS_URL calls Init_GS_URL, which picks a
 * build type from GameSettings and maps the web build type to a url type. It then looks up a
 * constant through Get_GS_URL and its per-build helpers, and lets a GS_URL environment variable
 * replace the result. The social id is kept in a field and persisted through EncryptedPlayerPrefs,
 * with NO_SOCIAL_ID, null and empty treated as unset. ResetAllVariables returns most of the shared
 * flags and collections to their starting values.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

public partial class JalviRo
{
	/// <summary>
	/// Starts as RELEASE and is overwritten on every Init_GS_URL(ServerBuildType) call, including
	/// the lazy one made by GS_URL. Before the first URL lookup it therefore need not match the
	/// server actually used.
	/// </summary>
	public static ServerBuildType curServerBuildType = ServerBuildType.RELEASE;

	/// <summary>
	/// Each build type has four variants, plain or HTTPS and DEFAULT or STEAM url type, and the
	/// Get_GS_URL_* helpers pick among them. Every constant ends with a slash.
	/// </summary>
	const string GS_URL_RELEASE = "http://gameserver.example/";
	const string GS_URL_RELEASE_STEAM = "http://steamgameserver.example/";
	const string GS_URL_HTTPS_RELEASE = "https://gameserver.example/";
	const string GS_URL_HTTPS_RELEASE_STEAM = "https://steamgameserver.example/";

	const string GS_URL_STAGE = "http://stage.gameserver.example/";
	const string GS_URL_STAGE_STEAM = "http://stage-dot-default-dot-steamgameserver.example/";
	const string GS_URL_HTTPS_STAGE = "https://stage-dot-default-dot-gameserver.example/";
	const string GS_URL_HTTPS_STAGE_STEAM = "https://stage-dot-default-dot-steamgameserver.example/";

	const string GS_URL_DEV = "http://dev.gameserver.example/";
	const string GS_URL_DEV_STEAM = "http://dev-dot-default-dot-steamgameserver.example/";
	const string GS_URL_HTTPS_DEV = "https://dev-dot-default-dot-gameserver.example/";
	const string GS_URL_HTTPS_DEV_STEAM = "https://dev-dot-default-dot-steamgameserver.example/";
    const string GS_URL_DEV_WIP = "https://wip-dot-default-dot-gameserver.example/";

	public static string xsolla_current_token = string.Empty;

	/// <summary>
	/// The empty string doubles as the "not computed yet" marker, which is what the GS_URL getter
	/// tests.
	/// </summary>
	private static string gs_server_url = string.Empty;
	public static string GS_URL
	{
		get
		{
			// If the lookup itself produces an empty string, as it does for a url type the helpers
			// don't handle, this branch runs again on every read and logs the warning each time.
			if (string.IsNullOrEmpty(gs_server_url))
			{
				Init_GS_URL();
			}
			return gs_server_url;
		}
	}
	/// <summary>
	/// Derives a sibling host by rewriting the current base URL. The Contains checks are
	/// case-sensitive, and Replace changes every occurrence of the substring, not only the host
	/// prefix.
	/// </summary>
	public static string WIP_2_GS_URL
	{
		get
		{
			string result = GS_URL;
			// For example, a dev host beginning "dev-dot-default-dot-" becomes
			// "wip2-dot-default-dot-". A stage host is rewritten the same way by the next branch.
			if (result.Contains("dev"))
			{
				result = result.Replace("dev", "wip2");
			}
			else if (result.Contains("stage")) 
			{
				result = result.Replace("stage", "wip2");
			}
			else
			{
				// Release hosts carry no build prefix, so one is inserted right after the scheme.
				// Only one of the two Replace calls can match, because the URL starts with a
				// single scheme.
				result = result.Replace("http://", "http://wip2-dot-default-dot-");
				result = result.Replace("https://", "https://wip2-dot-default-dot-");
			}
			return result;
		}
	}

	/// <summary>
	/// Because this returns true, every Get_GS_URL_* call made from Init_GS_URL picks the HTTPS
	/// constant rather than the plain one.
	/// </summary>
	private static bool USE_HTTPS
	{
		get { return true; }
	}

	private static Common.VoidDelegate OnConfigsReady = null;
	private static List<JalviRo.ConfigData> updatedConfigs = null;
	private static UserData updatedUserData = null;
	private static UserData waitingForCommitData = null;
	
	/// <summary>
	/// A sentinel that ValidSocialId rejects just like null or empty. It is also the fallback value
	/// when the stored social id is read.
	/// </summary>
	public const string NO_SOCIAL_ID = "no_social_id";
	private const string DEV_VERSION_POSTFIX = "-dev";
	const string STRING_FOR_REMOVE_CONFIG = "remove_this_config";

	/// <summary>
	/// Read by opponentStrength when no guild match is active, and cleared to null by
	/// ResetAllVariables.
	/// </summary>
	public static PVPMatch currentPvPMatch {get; private set;}

    /// <summary>
    /// Chooses only between RELEASE and DEV from the setting, so a STAGE URL is reached only by
    /// calling the overload directly.
    /// </summary>
    public static void Init_GS_URL()
    {
        ServerBuildType buildType;
        if (GameSettings.USER_RELEASE_SERVER_URL == true)
        {
            buildType = ServerBuildType.RELEASE;
        }
        else
        {
            buildType = ServerBuildType.DEV;
        }
        Init_GS_URL(buildType);
    }

    public static void Init_GS_URL(ServerBuildType server_build_type)
    {
        string gs_url = string.Empty;

        // Recorded before the lookup, so the build type is stored even when the lookup returns an
        // empty string.
        curServerBuildType = server_build_type;

        // The url type decides between the DEFAULT and STEAM constants inside the per-build
        // helper.
        serverUrls URL_TYPE = GetServerUrlByWebBuildType(GameSettings.usingWebBuildType);

        gs_url = Get_GS_URL(server_build_type, URL_TYPE, USE_HTTPS);
        // GS_URL in the environment points the client at another server (e.g. a local one).
        gs_url = string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GS_URL")) ? gs_url : Environment.GetEnvironmentVariable("GS_URL");

        gs_server_url = gs_url;

        Debug.LogWarning("Init_GS_URL. server_build_type " + server_build_type + ", gs_server_url " + gs_server_url);
    }

    /// <summary>
    /// Dispatches on the build type. A value outside the three handled cases leaves the empty
    /// string, which GS_URL then treats as "not computed".
    /// </summary>
    private static string Get_GS_URL(ServerBuildType build_type, serverUrls url_type, bool use_https)
    {
        string gs_url = string.Empty;
        switch (build_type)
        {
            case ServerBuildType.DEV:
                gs_url = Get_GS_URL_DEV(url_type, use_https);
                break;
            case ServerBuildType.STAGE:
                gs_url = Get_GS_URL_STAGE(url_type, use_https);
                break;
            case ServerBuildType.RELEASE:
                gs_url = Get_GS_URL_RELEASE(url_type, use_https);
                break;
        }
        return gs_url;
    }
    /// <summary>
    /// Each per-build helper handles only serverUrls.DEFAULT and serverUrls.STEAM. Any other url
    /// type, such as serverUrls.RBK, returns an empty string.
    /// </summary>
    private static string Get_GS_URL_DEV(serverUrls url_type, bool use_https)
    {
        string gs_url = string.Empty;
        switch (url_type)
        {
            case serverUrls.DEFAULT:
                gs_url = use_https ? GS_URL_HTTPS_DEV : GS_URL_DEV;
                break;
            case serverUrls.STEAM:
                gs_url = use_https ? GS_URL_HTTPS_DEV_STEAM : GS_URL_DEV_STEAM;
                break;
        }
        return gs_url;
    }
    private static string Get_GS_URL_STAGE(serverUrls url_type, bool use_https)
    {
        string gs_url = string.Empty;
        switch (url_type)
        {
            case serverUrls.DEFAULT:
                gs_url = use_https ? GS_URL_HTTPS_STAGE : GS_URL_STAGE;
                break;
            case serverUrls.STEAM:
                gs_url = use_https ? GS_URL_HTTPS_STAGE_STEAM : GS_URL_STAGE_STEAM;
                break;
        }
        return gs_url;
    }
    /// <summary>
    /// Same shape as the dev and stage helpers, using the release constants.
    /// </summary>
    private static string Get_GS_URL_RELEASE(serverUrls url_type, bool use_https)
    {
        string gs_url = string.Empty;
        switch (url_type)
        {
            case serverUrls.DEFAULT:
                gs_url = use_https ? GS_URL_HTTPS_RELEASE : GS_URL_RELEASE;
                break;
            case serverUrls.STEAM:
                gs_url = use_https ? GS_URL_HTTPS_RELEASE_STEAM : GS_URL_RELEASE_STEAM;
                break;
        }
        return gs_url;
    }

    /// <summary>
    /// Every listed web build type except RBK maps to DEFAULT, and unlisted values keep the initial
    /// DEFAULT. No case here produces STEAM.
    /// </summary>
    static private serverUrls GetServerUrlByWebBuildType(WebBuildTypes web_build_type)
    {
        serverUrls url_type = serverUrls.DEFAULT;

        switch (web_build_type)
        {
            case WebBuildTypes.KONGREGATE:
                url_type = serverUrls.DEFAULT;
                break;

            case WebBuildTypes.ADDICT:
                url_type = serverUrls.DEFAULT;
                break;

            case WebBuildTypes.IDNET:
                url_type = serverUrls.DEFAULT;
                break;

            case WebBuildTypes.RBK:
                url_type = serverUrls.RBK;
                break;

            case WebBuildTypes.FORGAMER:
                url_type = serverUrls.DEFAULT;
                break;
            case WebBuildTypes.ARMOR:
                url_type = serverUrls.DEFAULT;
                break;
            case WebBuildTypes.FOGSITE:
                url_type = serverUrls.DEFAULT;
                break;
            case WebBuildTypes.FBCANVAS:
                url_type = serverUrls.DEFAULT;
                break;
        }
        return url_type;
    }

    /// <summary>
    /// Returns the shared session state to its start values. Arrays become zero-length arrays and
    /// dictionaries become new empty instances, while most received-data fields go back to null and
    /// most flags back to false.
    /// </summary>
    private static void ResetAllVariables()
    {
        OnConfigsReady = null;
        updatedConfigs = null;
        updatedUserData = null;
        waitingForCommitData = null;
        waitingForCommitLevelPermittion = false;
        AssetsNeededToUpload = null;
        ChangedAssetsNames = null;
        allRecievedRewards = new RemoteRewardData[0];
        _dailyTicketXml = new DailyTicketXml[0];
        allPaidRecievedRewards = new RemotePaidRewardData[0];
        pvp_Rewards = new RemoteRewardData[0];
        acceptingRewardsIdsAndCounts = new Dictionary<string, int>();
        currentPvPMatch = null;
        recievedOpponets = null;
        recievedPvPPlayersByAccounts = null;
        revengeOpponent = null;
        Can_Add_PvP_Opponent_ToFriends = false;
        PvPPlayer_Friend = null;
        RevengeMatch = null;
        PvPRatingForMatch = 0;
		PvPRatingBonusForMatch = 0;
        PvPTournamentRatingForMatch = 0;
        attackLog = null;
        defenceLog = null;
        // Reset to -1, the same value as its initializer, rather than to 0.
        revenge_count = -1;
        recievedIncomingInvites = null;
        recievedOutgoingInvites = null;
        recievedFriends = null;
        recievedMessagesCounts = null;
        recievedMessages = null;
        configsLoaded = false;
        configsWaitingForUpdate = false;
        accountWaitingForUpdate = false;
        HasContentWaitingForUpdate = false;
        HasPvPOpponetsRecieved = false;
        HasPvPPlayersByAccounts = false;
        HasRevengeOpponentRecieved = false;
        HasNoRevengeOpponentRecieved = false;
        AttackFromRating = false;
        JustWonRating = false;
        AttackFromTournament = false;
        WaitingForAttackResponse = false;
        WaitingForAttackResponseToFinishMatch = false;
        RecievedForAttackResponse = false;
        HasMatchLogRecieved = false;
        HasRevengeCountRecieved = false;
        WaitingForWinPvPFinishMatchResponse = false;
        HasRatingsListRecieved = false;
        HasPlayerRatingsRecieved = false;
        RatingsListsCachedAndReady = false;
        RecievedForRatingsListCached = false;
        // A new dictionary drops every cached rating list, whatever RatingTypeAndDuration it was
        // keyed under.
        CachedPlayerRatings = new Dictionary<RatingTypeAndDuration, List<EnvRatingPlayer>>();
        recievedLeagueData = null;
        HasPvPRewardsRecieved = false;                
        HasTicketOperationRecieved = false;
        HasAllRewardsRecieved = false;
        HasAllPaideRewardsRecieved = false;
        WaitingForPvPWinRewards = false;
        HasUsedFriendWarlordSucsess = false;
        HasIncomingInvitesRecieved = false;
        HasOutgoingInvitesRecieved = false;
        HasFriendsRecieved = false;
        HasMessagesCountsRecieved = false;
        HasMessagesRecieved = false;
        HasInviteResultRecieved = false;
        inviteResult = InviteResult.NO;
        ContentIsDownloaded = false;
        StartedInstantiateContentNeededOnStart = false;
        HasValidationError = false;
        ValidationErrorRecieved = false;
        ValidatingActions = 0;
        // These two lists are declared null but receive new empty lists here, so after a reset
        // they are non-null.
        RecievedAndWaitingForCommitActions = new List<ActionType>();
        AdditionalFieldsForActions = new List<FieldsForPartialCommit>();
        // Goes through the property setter. Assigning false leaves waitForCommitDateTime
        // unchanged.
        WaitingForCommitAnswer = false;
        ShouldCommitAfterValidation = false;
        AccountCommitedRecieved = false;
        HasDelayedCommit = false;
        HasWebErrorRecieved = false;
        HasInternetErrorRecieved = false;
        HasErrorAndForbidToCommit = false;
        HasVersionError = false;
        thisFriendObject = null;
        SentAndAppliedInvites = 0;
        StartSessionTime = DateTime.MinValue;
        CurrentTransaction = null;
        WaitingForTransactionResultToRecieve = false;
        TransactionResultOkRecieved = false;
        TransactionHistoryRecieved = false;
        TransactionFbHistoryRecieved = false;
        CanCommitWithDecreasedMonstersNum = false;

        GuildStatusSuccesfullyRecieved = false;

        WaitingForDonateAnswer = false;
        DonateResultRecieved = false;
        ShouldRevertDonation = false;
        JustSummoned = false;
        HasRecievedSocialID = false;
        recieved_social_id = string.Empty;

        WaitingForBuyInGuildShopAnswer = false;
        GuildShopWaitingPrice = 0.0f;
        MonstersErrorRecieved = false;
        totalMonstersCount = 0;
        allMonstersRealIds = new List<int>();
        
        // With MinValue, LastCommitResponseTimeSpan reports the time since DateTime.MinValue,
        // which is a very large span.
        LastCommitResponseTime = DateTime.MinValue;
    }

    /// <summary>
    /// Makes the preference key per account by appending the account id, so accounts on one device
    /// never share an entry. For example, account "42" gives "PVP_MATCH_TO_FINISH_WITH_DRAW_42".
    /// GetAccountId is called on every read.
    /// </summary>
    private static string PVP_MATCH_TO_FINISH_WITH_DRAW
    {
        get { return "PVP_MATCH_TO_FINISH_WITH_DRAW_" + GetAccountId(); }
    }
    private static string GVG_MATCH_ID_KEY
    {
        get { return "GVG_MATCH_KEY_PREF_" + GetAccountId(); }
    }

    #region social_id
    const string SOCIAL_ID_KEY = "SOCIAL_ID_KEY";
    /// <summary>
    /// In-memory copy of the social id. It stays null until loaded from storage or set through
    /// SetSocialIdToPlayerPrefs.
    /// </summary>
    private static string _Social_Id = null;
    /// <summary>
    /// Reads storage only while the cached id is invalid and the key exists. If the stored value is
    /// itself NO_SOCIAL_ID, the cache stays invalid and the next call reads storage again. With
    /// nothing stored and nothing cached, the result is null.
    /// </summary>
    public static string GetSocialIdFromPlayerPrefs()
    {
        if (!SocialIdIsSet() && EncryptedPlayerPrefs.HasKey(SOCIAL_ID_KEY))
        {
            _Social_Id = EncryptedPlayerPrefs.GetString(SOCIAL_ID_KEY, NO_SOCIAL_ID);
        }
        return _Social_Id;
    }
    /// <summary>
    /// Writes when no valid id is cached, or when the new id differs from the cached one, logging
    /// both values. An equal id causes no write. An invalid new id is still refused inside
    /// SetSocialIdToPlayerPrefs.
    /// </summary>
    private static void CheckAndSetSocialIdToPlayerPrefs(string _social_id)
    {
        bool social_id_is_set = SocialIdIsSet();
        bool equal_social_ids = _Social_Id == _social_id;
        if (!social_id_is_set)
        {
            SetSocialIdToPlayerPrefs(_social_id);
        }
        else if (!equal_social_ids)
        {
            UnityEngine.Debug.LogWarning("Different social_id! old: " + _Social_Id + ", new: " + _social_id);
            SetSocialIdToPlayerPrefs(_social_id);
        }
    }
    /// <summary>
    /// Invalid ids are logged and ignored, leaving both storage and cache as they were. Valid ids
    /// update storage first, then the cache.
    /// </summary>
    private static void SetSocialIdToPlayerPrefs(string _social_id)
    {
        if (!ValidSocialId(_social_id))
        {
            UnityEngine.Debug.LogWarning("Cant set _Social_Id to " + _social_id);
            return;
        }
        EncryptedPlayerPrefs.SetString(SOCIAL_ID_KEY, _social_id);
        _Social_Id = _social_id;
    }
    /// <summary>
    /// Returns true only for a non-empty value that is not the NO_SOCIAL_ID sentinel.
    /// </summary>
    public static bool ValidSocialId(string soc_id)
    {
        return (!string.IsNullOrEmpty(soc_id) && soc_id != NO_SOCIAL_ID);
    }
    private static bool SocialIdIsSet()
    {
        return ValidSocialId(_Social_Id);
    }
    #endregion

	/// <summary>
	/// The explicit cast converts LoginHelper.accountId to a string. The per-account preference
	/// keys above are built from its result.
	/// </summary>
	public static string GetAccountId()
	{
		return (string)LoginHelper.accountId;
		
	}

    #region api urls

    /// <summary>
    /// These paths are relative and have no leading slash, whereas every base URL constant ends
    /// with one.
    /// </summary>
    const string ProfileLoadURL = "gs_api/profile/load";
    const string ProfileCommitURL = "gs_api/profile/commit";
    const string ProfileCloneURL = "gs_api/profile/clone";
    const string PROFILE_MIGRATE_URL = "gs_api/profile/check_migrate";
    const string PROFILE_REQUEST_RESET_URL = "gs_api/profile/request_reset";
    /// <summary>
    /// Unlike the other paths, this one ends with a slash.
    /// </summary>
    const string ValidateActionURL = "gs_api/validate_action/";
    const string StaticContentCheckURL = "gs_api/static_content/check_updates_no_diff";

    #endregion

    #region Profile Load And Commit

    /// <summary>
    /// Timeout in seconds used by the WaitingForCommitAnswer getter to drop a stale waiting flag.
    /// </summary>
    const int seconds_to_wait_for_commit = 60;
	
	private static Common.VoidDelegate completeMigrateDelegate = null;

	#endregion

	private const string MILLISECONDS_PASSED = "m";
	private const string START_MILLISECONDS_PASSED = "s_m";

	#region reward_decreased

	/// <summary>
	/// ObscuredLong, from the anti-cheat library, keeps its value masked in memory and converts
	/// implicitly from the literal 0.
	/// </summary>
	private static CodeStage.AntiCheat.ObscuredTypes.ObscuredLong last_commitet_resurse = 0;

	#endregion

	#region pvp_rewards

	/// <summary>
	/// These arrays start as zero-length arrays, and ResetAllVariables restores them to empty
	/// arrays instead of null.
	/// </summary>
	static RemoteRewardData[] allRecievedRewards = new RemoteRewardData[0];
	static RemotePaidRewardData[] allPaidRecievedRewards = new RemotePaidRewardData[0];
    static List<RemoteRewardType> rewardTypesToRecieve = new List<RemoteRewardType>();

	static RemoteRewardData[] pvp_Rewards = new RemoteRewardData[0];

	static Dictionary<string, int> acceptingRewardsIdsAndCounts = new Dictionary<string, int>();

	static DailyTicketXml[] _dailyTicketXml = new DailyTicketXml[0];
	#endregion


	// Assets upload

	private static Dictionary<string, Stream> AssetsNeededToUpload = null;
	private static List<string> ChangedAssetsNames = null;	
	
	private static bool JalviRoInited = false;
	
	private static bool TRACE_TIME_STRING = false;
	private static bool TRACE_ASSETS_TIME_STRING = false;
	private static bool TRACE_SECTORS_XML_TIME_STRING = false;
	
	public static DateTime TestData = DateTime.MinValue;
	public static DateTime TestAssetsData = DateTime.MinValue;
	public static DateTime TestSectorsXmlData = DateTime.MinValue;
	
	public static DateTime StartTestData = DateTime.MinValue;

    static bool HasRecievedSocialID = false;
		
	private static Dictionary<int, List<SubData.GemsCommitReasonData>> whyChangeGemsHistory = new Dictionary<int, List<SubData.GemsCommitReasonData>>();
	private static List<SubData.GemsCommitReasonData> whyChangeGems = new List<SubData.GemsCommitReasonData>();
	
	public static DateTime StartSessionTime;

	//==============Billing errors

	static List<JalviRo.ErrorCodes> BillingErrorCodes = new List<JalviRo.ErrorCodes>()
		{JalviRo.ErrorCodes.ReceiptAlreadyRegistered, 
			JalviRo.ErrorCodes.WrongBundleId, 
			JalviRo.ErrorCodes.ServiceDisabled, 
			JalviRo.ErrorCodes.ServiceUnavailable,
			JalviRo.ErrorCodes.InternalValidationError};
	
	public static Common.VoidDelegate onCommitFailed = null;

    // friends actions
	public static List<KeyValuePair<string,CachedActions>> CachedFriendsActions = new List<KeyValuePair<string,CachedActions>>();
	/// <summary>
	/// These are lists of pairs rather than dictionaries, so the same string key can appear more
	/// than once and order is kept.
	/// </summary>
	public static List<KeyValuePair<string,CachedActions>> CachedInvitesActions = new List<KeyValuePair<string,CachedActions>>();
	public static List<KeyValuePair<string,CachedActions>> CachedRequestsActions = new List<KeyValuePair<string,CachedActions>>();

	public static List<LightFriend> cachedFriends = new List<LightFriend>();
	public static List<FriendInvitationRequest> cachedInvites = new List<FriendInvitationRequest>();
	public static List<FriendInvitationRequest> cachedRequests = new List<FriendInvitationRequest>();

	public static List<string> ok_friends_list = new List<string>();

	private static int _PvP_Wins_Count = 0;

	public static int PvP_Wins_Count
	{
		get { return _PvP_Wins_Count; }
		private set { _PvP_Wins_Count = value;}
	}

	public static bool AllGuildsInfoRecieved = false;
	public static bool UpdatedGuildRecieved = false;
	public static bool MustUpdateGuildRecieved = false;
	public static bool MemberChangedRecieved = false;

	public static int guildsTotalCount = 0;

	private static int _GuildNewMessagesCount = 0;
	public static int GuildNewMessagesCount
	{
		get { return _GuildNewMessagesCount; }
		set { _GuildNewMessagesCount = value;}
	}
	
	/// <summary>
	/// False while chatMessagesState is null. Private new messages alone make it true. Otherwise it
	/// is true only for a guild member whose last view time is earlier than the latest guild
	/// message, or, for a GM or OFFICER, earlier than the latest officer message.
	/// </summary>
	public static bool HasNewMessages
	{
		get
		{
			bool result = false;
			if (chatMessagesState != null)
			{
				if (chatMessagesState.hasPrivateNewMessages)
				{
					result = true;
				}
				else if (GuildInfoReady() && AllGuildInfo.PlayerInGuild() )
				{
					if (AllGuildInfo.GetPlayerGuildRank() == PlayerGuildRank.GM || AllGuildInfo.GetPlayerGuildRank() == PlayerGuildRank.OFFICER)
					{
						// Combined with ||, so the officer check can only raise the result, never
						// clear it.
						result = result || (UserDataStorage.lastGuildOfficerMessageView < chatMessagesState.lastOfficerGuildMessage);
					}
					result = result || (UserDataStorage.lastGuildMessageView < chatMessagesState.lastGuildMessage);
					
					
				}
			}
			
			return result;
		}
	}

	/// <summary>
	/// The two revenge checks test different fields: RevengeMatch here and revengeOpponent below.
	/// One can be true while the other is false.
	/// </summary>
	public static bool IsRvengePreview
	{
		get { return RevengeMatch != null;}
	}
	
	public static bool IsRevenge
	{
		get { return revengeOpponent != null;}
	}

	/// <summary>
	/// An active guild match takes precedence over the PvP match. With neither present the result
	/// is 0.
	/// </summary>
	public static float opponentStrength
	{
		get
		{
			if (AllGuildInfo.InGuildMatch())
			{
				return AllGuildInfo.GetGuildMatch().CurrentOpponentStrength;
			}
			return currentPvPMatch != null ? currentPvPMatch.CurrentOpponentStrength : 0f;
		}
	}
	
	private static int this_player_pvp_casualties = 0;
	private static int opponent_pvp_casualties = 0;

	/// <summary>
	/// Shares its text with the prefix of the per-account key above, but has no trailing underscore
	/// and no account id.
	/// </summary>
	private const string PVP_MATCH_TO_FINISH_WITH_DRAW_PREF = "PVP_MATCH_TO_FINISH_WITH_DRAW";

	private const string GVG_MATCH_ID_KEY_PREF = "GVG_MATCH_KEY_PREF";


	private static PVPMatch RevengeMatch = null;

	private static PVPMatch[] attackLog = null;
	private static PVPMatch[] defenceLog = null;

	private static int PvPRatingForMatch = 0;

	private static int PvPRatingBonusForMatch = 0;
	
	private static int PvPTournamentRatingForMatch = 0;
	//for AttackFromRating
	public static bool AttackFromRating = false;

	static int revenge_count = -1;
	
	public static bool AttackFromTournament = false;
	
	public static bool WasInMatchLog = false;
	
	static bool WaitingForAttackResponse = false;
	static bool WaitingForAttackResponseToFinishMatch = false;
	static bool RecievedForAttackResponse = false;
	
	static bool Won_PvP_Match = false;
	static bool JustWonRating = false;

	public static Friend PvPPlayer_Friend = null;
	public static bool Can_Add_PvP_Opponent_ToFriends = false;

	public static bool WebPlatformIsInitialised = false;

	public static bool CheckConfigsReady = false;

	static FriendInvitationRequest[] recievedIncomingInvites = null;
	static FriendInvitationRequest[] recievedOutgoingInvites = null;
	static LightFriend[] recievedFriends = null;
	static MessageCount[] recievedMessagesCounts = null;
	static MessageData[] recievedMessages = null;
	
	
	public static bool configsLoaded = false;

	static bool configsWaitingForUpdate = false;
	
	static bool accountWaitingForUpdate = false;
	static bool accountWaitingForUpdateIsNull = false;
	
	static bool HasContentWaitingForUpdate = false;
	
	static bool HasPvPOpponetsRecieved = false;
	static bool hasTicketsRecieved = false;
	static bool HasPvPPlayersByAccounts = false;


	static PVPPlayer[] recievedOpponets = null;
	static PVPPlayer[] recievedPvPPlayersByAccounts = null;

	static PVPPlayer revengeOpponent = null;
	public static ChatState chatMessagesState;
	
	static bool HasRevengeOpponentRecieved = false;
	static bool HasNoRevengeOpponentRecieved = false;

	static UserAchievements recievedPlayersAchievementsByAccounts = null;	
	static bool HasPlayerAchievByAccounts = false;

	static bool HasAnswerOnSupport = false;
	static bool SupportAnswer = false;
	
	static bool HasMatchLogRecieved = false;
	static bool HasRevengeCountRecieved = false;	

    static public bool RatingsListsCachedAndReady = false;
    static public bool RecievedForRatingsListCached = false;

	static bool HasPlayerRatingsRecieved = false;
	static bool HasRatingsListRecieved = false;
	static List<EnvRatingPlayer> recieved_ratings = null;
    /// <summary>
    /// Keyed by RatingTypeAndDuration, so each rating type and duration keeps one cached list.
    /// ResetAllVariables replaces the whole dictionary.
    /// </summary>
    static Dictionary<RatingTypeAndDuration, List<EnvRatingPlayer>> CachedPlayerRatings = new Dictionary<RatingTypeAndDuration, List<EnvRatingPlayer>>();

    static bool WaitingForWinPvPFinishMatchResponse = false;
	static bool HasPvPRewardsRecieved = false;
	static bool HasAllRewardsRecieved = false;
    static bool HasTicketOperationRecieved = false;
    static bool TicketRecievedSuccess = false;
	static bool HasAllPaideRewardsRecieved = false;

	static bool WaitingForPvPWinRewards = false;
    static bool HasUsedFriendWarlordSucsess = false;
    static bool HasIncomingInvitesRecieved = false;
	static bool HasOutgoingInvitesRecieved = false;
	static bool HasFriendsRecieved = false;
	static bool HasMessagesCountsRecieved = false;
	static bool HasMessagesRecieved = false;
	static bool HasInviteResultRecieved = false;	
	static InviteResult inviteResult = InviteResult.NO;

	
	static bool ContentIsDownloaded = false;
    static bool StartedInstantiateContentNeededOnStart = false;
	
	public static bool HasValidationError = false;
	public static bool ValidationErrorRecieved = false;
	
	/// <summary>
	/// A counter rather than a flag. ResetAllVariables sets it back to 0.
	/// </summary>
	static int ValidatingActions = 0;

	static List<ActionType> RecievedAndWaitingForCommitActions = null;
	static List<FieldsForPartialCommit> AdditionalFieldsForActions = null;
	
	static LeagueServerData recievedLeagueData = null;
	
	static bool MonstersErrorRecieved = false;
	
	static int totalMonstersCount = 0;
	static List<int> allMonstersRealIds = new List<int>();
	
	private static bool StaticContentUpdaterIsReadyRecieved = false;
	public static bool StaticContentUpdaterIsReady {get; private set;}
	public static bool ShowNoCommitWarning
	{
		get
		{ 
			return false;
		}
	}
	public static DateTime LastCommitResponseTime = DateTime.MinValue;

    /// <summary>
    /// Uses local DateTime.Now. For example, a response recorded at 12:00:00 and read at 12:00:30
    /// gives 30 seconds.
    /// </summary>
    public static TimeSpan LastCommitResponseTimeSpan
    {
        get { return DateTime.Now - LastCommitResponseTime; }
    }

	private static DateTime waitForCommitDateTime = DateTime.MinValue;
	static bool _WaitingForCommitAnswer = false;
	/// <summary>
	/// Reading this property has a side effect: once more than seconds_to_wait_for_commit seconds
	/// have passed since the flag was last set true, the getter clears it. For example, set true at
	/// t=0 and read at t=61 s, it returns false. Setting true again restarts the timer.
	/// </summary>
	public static bool WaitingForCommitAnswer
	{
		get 
		{
			// waitForCommitDateTime starts at MinValue, so the elapsed seconds are huge until the
			// flag is first set, while the backing flag starts false anyway.
			double secondsFromLastRequest = (DateTime.Now - waitForCommitDateTime).TotalSeconds;
			if (secondsFromLastRequest > seconds_to_wait_for_commit)
			{
				_WaitingForCommitAnswer = false;
			}
			return _WaitingForCommitAnswer;
		}
		set
		{
			_WaitingForCommitAnswer = value;
			if (_WaitingForCommitAnswer)
			{
				waitForCommitDateTime = DateTime.Now;
			}			
		}
	}
	
	static bool AccountCommitedRecieved = false;
	public static bool HasDelayedCommit = false;
	static bool ShouldCommitAfterValidation = false;
	
	static bool HasWebErrorRecieved = false;
	static bool HasInternetErrorRecieved = false;
	public static bool HasServerMaintenanceRecieved = false;
	public static bool NeedToShowPictureWindowOnAnswer = false;

	static  PictureWindow.ShowMessageType PictureWindowTypeToShow = PictureWindow.ShowMessageType.NO;
	static long pictureWindowIntInfo = -1;
	
	static bool _HasErrorAndForbidToCommit = false;
	/// <summary>
	/// Only this class can change the flag. ResetAllVariables clears it through the private setter.
	/// </summary>
	public static bool HasErrorAndForbidToCommit
	{
		get { return _HasErrorAndForbidToCommit; }
		private set { _HasErrorAndForbidToCommit = value;}
	}
	
	static bool HasVersionErrorRecieved = false;
	public static bool HasVersionError = false;

	static bool HasProfileIntegrityErrorRecieved = false;

	static bool HasCheaterErrorRecieved = false;

	public static Friend thisFriendObject = null;
    public static int SentAndAppliedInvites = 0;

    public static int GemsForRewardsRecieveid = 0;

	
	static int VersionCheckAttempts = 0;
	
	static bool CanCommitWithDecreasedMonstersNum = false;
	/// <summary>
	/// Write-only access to CanCommitWithDecreasedMonstersNum, which ResetAllVariables sets back to
	/// false.
	/// </summary>
	public static bool SetCanCommitWithDecreasedMonstersNum { set { CanCommitWithDecreasedMonstersNum = value; } }
	
	static bool GuildStatusSuccesfullyRecieved = false;

	public static bool WaitingForDonateAnswer = false;
	
	static bool DonateResultRecieved = false;
	static bool ShouldRevertDonation = false;
	
	
	static bool JustSummoned = false;
	
	private static Dictionary<string, string> AtlasesAssets = new Dictionary<string, string>();
	
	private static Dictionary<string, string> MusicAssets = new Dictionary<string, string>();


	static bool waitingForCommitLevelPermittion = false;

	static PurchasableItem CurrentTransaction = null;
	static bool WaitingForTransactionResultToRecieve = false;
	static bool TransactionResultOkRecieved = false;
	static bool TransactionHistoryRecieved = false;
	static bool TransactionFbHistoryRecieved = false;

	public static GooglePlaySimplePurchase[] purchasesHstory;

	public static GuildInfoCashed AllGuildInfo;

	static bool EditGuildResultRecieved = false;
	static bool EditGuildResultRecievedError = false;
	
	static bool UpgradeGuildResultRecieved = false;
	static bool UpgradeGuildResultRecievedError = false;

	static bool GuildWarsRecieved = false;

	static bool EnteredGuildRecieved = false;
	static bool EnteredGuildFailedRecieved = false;
	static bool CreatedGuildRecieved = false;
	static bool LeavedGuildRecieved = false;
	static bool DropGuildRecieved = false;
	static bool ChangedRankRecieved = false;

	static bool EnemyMembersRecieved = false;
	static GuildMemberData[] recieved_enemy_members = null;

	public static bool HasSearchGuildsRecieved = false;
	static GuildInfoData[] searchedGuilds = null;

	static bool HasGuildWarMatchRecieved = false;
	
	static bool HasGuildPostsRecieved = false;
	static bool HasNewGuildPostsRecieved = false;
	static CommonMessage[] recieved_common_posts = null;
	static DateTime guildPostsUpdatedDate;
	static GuildMessageData[] recieved_guild_posts = null;
	static GuildMessageData[] recieved_new_guild_posts = null;

	static bool EnemyGuildWarsRecieved = false;
	static GuildWarData[] recieved_enemy_guild_wars = null;

	private static string _FakeAccointId = null;

	/// <summary>
	/// Reads GameSettings.IS_FAKE_USER on every access rather than caching it.
	/// </summary>
	public static bool FAKE_ACCOUNT
	{
		get { return GameSettings.IS_FAKE_USER; }
	}

	/// <summary>
	/// Fetched from GameSettings on first use and cached. If the fetched id is null or empty, the
	/// next read asks GameSettings again.
	/// </summary>
	private static string FakeAccointId
	{
		get
		{
			if (string.IsNullOrEmpty(_FakeAccointId))
			{
				_FakeAccointId = GameSettings.GetFakeAccountId();
			}
			return _FakeAccointId;
		}
	}

	private static string recieved_social_id = string.Empty;
	
	public static int guildBuyCount = 0;
	public static bool shouldRequestRewardsOnBuyEnded = false;
	public static bool WaitingForBuyInGuildShopAnswer = false;
	
	private static float GuildShopWaitingPrice = 0.0f;
}
