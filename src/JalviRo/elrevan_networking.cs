/*
 * A partial class holding the enums and callback delegates of a game's server client: error codes,
 * login, tournament, rating, PvP, invite and purchase-history kinds, and one delegate per request
 * type. Nearly every delegate takes a GSErrorDescription first and then that request's payload,
 * which is most often raw bytes with an item count, a string or a dictionary. Every enum starts at
 * 0, so a field left at its default reads as its first member. For most enums that member is a
 * none or unknown value, but for PVPSelectionMode it is InInterval.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class JalviRo
{
	/// <summary>
	/// Takes no arguments and reports no result, unlike the operation callbacks below.
	/// </summary>
	public delegate void SimpleCallback();

	/// <summary>
	/// Server result codes numbered without gaps from 0 to 118, so each integer in that range maps
	/// to exactly one member. NoError is 2 rather than 0, and a zero value is Unknown. A success
	/// test must therefore compare against NoError and cannot treat zero as success.
	/// </summary>
	public enum ErrorCodes
	{
		Unknown = 0,
		WebError = 1,
		NoError = 2,
		GSRequestFail = 3,
		GSFailForGuest = 4,
		ServerMaintenanceError = 5,
		StaticContentManagerError = 6,
		PackNotFoundError = 7,
		DiffPackNotFoundError = 8,
		NotReachedParamsInQuery = 9,
		ConfigNotFoundError = 10,
		StoredProfileRevisionGreaterError = 11,
		/// <summary>
		/// Codes 11 to 17 cover stored-profile checks: revision, decoding, unserializing, lookup,
		/// update, commit and integrity.
		/// </summary>
		ProfileBase64DecodeError = 12,
		ProfileUnserializeError = 13,
		ProfileNotFoundError = 14,
		ProfileNotUpdated = 15,
		ProfileCommitError = 16,
		ProfileIntegrityError = 17,
		StrictByAppVersionError = 18,
		ClientAppVersionIsGreaterError = 19,
		StrictByLevelError = 20,
		OffersProviderNotFoundError = 21,
		OffersNotFoundError = 22,
		RewardNotFoundError = 23,
		RewardAlreadyAccepted = 24,
		QueryParamValidationError = 25,
		PayloadUnserializeError = 26,
		SaveSessionError = 27,
		/// <summary>
		/// Codes 28 to 32 cover purchase receipt verification.
		/// </summary>
		VerificationFailed = 28,
		GoogleVerificationDisabledError = 29,
		GoogleReceiptVerificationRequestError = 30,
		AppleReceiptVerificationRequestError = 31,
		AppleVerificationDisabledError = 32,
		ActionValidationError = 33,
		CriticalActionValidationError = 34,
		/// <summary>
		/// Codes 35 to 44 cover PvP players and matches.
		/// </summary>
		PVPPlayerNotFound = 35,
		PVPMatchNotFoundError = 36,
		PVPOpponentsNotFoundError = 37,
		PVPPlayerHasActiveMatch = 38,
		PVPMatchCreateError = 39,
		PVPMatchCanFinishError = 40,
		PVPMatchFinishError = 41,
		PVPMatchCanRevengeError = 42,
		PVPMatchDistributeRewardsError = 43,
		PVPMathFinishError = 44,
		/// <summary>
		/// Codes 45 to 53 cover social players, relations, invites and the friends limit.
		/// </summary>
		SocialPlayerError = 45,
		SocialPlayerNotFound = 46,
		RelationAlreadyExists = 47,
		WarlordAlreadyUsed = 48,
		InviteError = 49,
		InviteOutgoingAlreadyExistsError = 50,
		InviteIncomingAlreadyExistsError = 51,
		InviteNotFoundError = 52,
		FriendsLimitExceed = 53,
		/// <summary>
		/// Codes 54 to 57 cover tournaments.
		/// </summary>
		TournamentNotFound = 54,
		DidNotStartTournament = 55,
		LevelNotEnoughForTournament = 56,
		TournamentPlayersMigrationError = 57,
		BankItemNotTicket = 58,
		TransactionDoesNotExist = 59,
		TicketProcessingError = 60,
		/// <summary>
		/// Codes 61 to 99 are mostly guild errors: castle, membership, ranks, wars, raids and
		/// donations.
		/// </summary>
		GuildNotFoundException = 61,
		GuildFoundException = 62,
		CannotGetGuildCastle = 63,
		NotEnoughContribution = 64,
		CastleAlreadyUpdate = 65,
		NoNextLevelException = 66,
		NotActiveBuilding = 67,
		PlayerNotInGuildException = 68,
		PlayerAlreadyInGuildException = 69,
		SelfPlayerNotInGuildException = 70,
		SelfPlayerAlreadyInGuildException = 71,
		SwapWithYourselfException = 72,
		MemberRequestNotExistException = 73,
		RequirementsException = 74,
		MemberRequestExistException = 75,
		RankPermissionException = 76,
		GuildIntegrityException = 77,
		MemberExceedException = 78,
		ProfilePermissionError = 79,
		CurrentOfficersCountIsCrowded = 80,
		RankProfileLessThenRankMember = 81,
		GuildNotEnoughResource = 82,
		GuildWarExistException = 83,
		GuildWarLimitException = 84,
		NewGuildMemberRankEqualOld = 85,
		PvpMatchIntegrityException = 86,
		GuildMemberRankIsNotValid = 87,
		UpgradeNotExists = 88,
		GuildContainsNotOnlyGuildMasterError = 89,
		YouCannotAddMemberInGuild = 90,
		YouCannotJoinGuild = 91,
		GuildWasDisbandedBecauseOfInfluence = 92,
		GuildHasActiveRaid = 93,
		GuildHasNoCompletedRaids = 94,
		MemberHasNoCompletedRaids = 95,
		NotEnoughInfluence = 96,
		GuildHasNoActiveRaids = 97,
		BuildingAlreadyUpdated = 98,
		NewGuildMemberCannotDonate = 99,
		ShieldExists = 100,
		ReceiptAlreadyRegistered = 101,
		WrongBundleId = 102,
		ServiceDisabled = 103,
		ServiceUnavailable = 104,
		InternalValidationError = 105,
		ProfileIsCheater = 106,
		BankItemNotFound = 107,
		NotEnoughtMoneyForPurchase = 108,
		RbkBuyExeption = 109,
		RedeemAlreadyUsed = 110,
		SenderFriendsMaxCountError = 111,
		AddressFriendsMaxCountError = 112,
		SteamBuyException = 113,
		SteamFinalizeFailure = 114,
		SteamDeadlineException = 115,
		IncorrectEmailError = 116,
		EmailAlreadyInUseError = 117,
		/// <summary>
		/// The last and highest member, 118; an integer above it cast to this enum has no named
		/// member.
		/// </summary>
		UNFINISHED_ERROR_CODE = 118,
	}

	/// <summary>
	/// Implicit values are Unknown 0, Guest 1, GameCenter 2 and Facebook 3. Reordering the members
	/// changes these numbers wherever they are stored or sent as integers.
	/// </summary>
	public enum LoginType
	{
		Unknown,
		Guest,
		GameCenter,
		Facebook
	}

	/// <summary>
	/// NO is 0 and QUEST is 4, so the zero value stands for no tournament type.
	/// </summary>
	public enum TournamentType
	{
		NO,
		PVP,
		RAID,
		BOSS_RAID,
		QUEST
	}

	public enum RatingType
	{
		No,
		PvP,
		PvE
	}

	/// <summary>
	/// No is 0, followed by Daily through AllTime as 1 to 4.
	/// </summary>
	public enum RatingDurationType
	{
		No,
		Daily,
		Weekly,
		Monthly,
		AllTime
	}

	/// <summary>
	/// The default value, 0, is InInterval, since this enum has no none member.
	/// </summary>
	public enum PVPSelectionMode {
		InInterval,
		GreaterInterval,
		LessInterval
	}

	/// <summary>
	/// Passed back in InvitesGetListCallback; Default is 0, alongside the two real directions.
	/// </summary>
	public enum InviteDirection
	{
		Default,
		Incoming,
		Outgoing
	}

	/// <summary>
	/// Default is 0, and the two real history kinds are 1 and 2.
	/// </summary>
	public enum PurchasesHistoryType
	{
		Default,
		All_Purchases,
		Recent_Purchases
	}

	/// <summary>
	/// Default is 0, and Attack and Defence are 1 and 2.
	/// </summary>
	public enum PvPMatchType
	{
		Default,
		Attack,
		Defence
	}

	/// <summary>
	/// Four general operation callbacks that differ only in payload: none, a string-keyed
	/// dictionary, a string, or bytes plus an int timestamp.
	/// </summary>
	public delegate void NetworkOperationCallback(GSErrorDescription operationResult);
	public delegate void NetworkOperationWithDictCallback(GSErrorDescription operationResult, Dictionary<string, object> data);
	public delegate void NetworkOperationWithDataCallback(GSErrorDescription operationResult, string data);
	public delegate void NetworkOperationWithDataAndTimestampCallback(GSErrorDescription operationResult, byte[] data, int timestamp);

	/// <summary>
	/// Receives the configs that changed as a sequence.
	/// </summary>
	public delegate void OnConfigsUpdated(IEnumerable<ConfigData> updatedConfigs);

	/// <summary>
	/// Returns the purchase history as JSON bytes.
	/// </summary>
	public delegate void PurchasesHistoryCallback(GSErrorDescription operationResult, byte[] json_data);

	/// <summary>
	/// Guild callbacks follow three shapes. List-style calls pass a dataCount with the serialized
	/// bytes, single-item calls pass bytes alone, and actions with no payload pass only the result.
	/// </summary>
	public delegate void LeaveGuildCallback(GSErrorDescription operationResult);
	/// <summary>
	/// Search is the only guild call with two counts, dataCount and guildCount, ahead of the bytes.
	/// </summary>
	public delegate void SearchGuildsCallback(GSErrorDescription operationResult, int dataCount, int guildCount, byte[] result_data);
	public delegate void GetGuildSummaryCallback(GSErrorDescription operationResult, byte[] result_data);
	public delegate void GetGuildMembersCallback(GSErrorDescription operationResult, int dataCount, byte[] result_data);
	public delegate void GetRecruitsListCallback(GSErrorDescription operationResult, int dataCount, byte[] result_data);
	public delegate void GetRequestListCallback(GSErrorDescription operationResult, int dataCount, byte[] result_data);
	public delegate void ExcludeFromGuildCallback(GSErrorDescription operationResult);
	public delegate void SwapGuildMasterCallback(GSErrorDescription operationResult, byte[] result_data);
	public delegate void GetGuildsAssortmentCallback(GSErrorDescription operationResult, int dataCount, byte[] result_data);
	public delegate void GetGuildsRatingCallback(GSErrorDescription operationResult, int dataCount, byte[] result_data);
	public delegate void UpgradeGuildCallback(GSErrorDescription operationResult, byte[] result_data);
	public delegate void GetPlayerGuildCastleCallback(GSErrorDescription operationResult, byte[] result_data);
	public delegate void StartGuildCastleUpgradeCallback(GSErrorDescription operationResult);
	public delegate void GetMemberRequestListCallback(GSErrorDescription operationResult, int dataCount, byte[] result_data);
	/// <summary>
	/// Reports the join outcome as three flags: entered the guild, member request created, and
	/// auto-accept.
	/// </summary>
	public delegate void GuildEntryCallback(GSErrorDescription operationResult, bool entered_guild, bool member_request_created, bool auto_accept);
	public delegate void GetGuildLevelsCompletedCallback(GSErrorDescription operationResult, int dataCount, byte[] result_data);
	public delegate void GetGuildPostsCallback(GSErrorDescription operationResult, int dataCount, byte[] result_data);
	public delegate void GetGuildWarsCallback(GSErrorDescription operationResult, byte[] result_data);
	public delegate void GetOtherGuildWarsCallback(GSErrorDescription operationResult, byte[] result_data);

	/// <summary>
	/// Reports through a bool whether the guild PvP match finished.
	/// </summary>
	public delegate void FinishGuildPvPMatchCallback(GSErrorDescription operationResult, bool finished);

	/// <summary>
	/// Raw response handlers receive the request URL along with the result and the body bytes. The
	/// second form also receives the response headers as a string-to-string map.
	/// </summary>
	public delegate void GSResponceDelegate(string requestUrl, GSErrorDescription errorDescription, byte[] data);
	public delegate void GSResponceDelegateWithHeaders(string requestUrl, GSErrorDescription errorDescription, byte[] data, Dictionary<string, string> headers);

	/// <summary>
	/// Besides the opponent count and bytes, returns three float strike values (current, interval
	/// start, interval end) and a clientSet flag.
	/// </summary>
	public delegate void PVPGetOpponentsCallback(GSErrorDescription operationResult, int playersCount, byte[] xmlPlayersData, float strikeCurrent, float strikeIntervalStart, float strikeIntervalEnd, bool clientSet);
	public delegate void PVPRevengePreviewCallback(GSErrorDescription operationResult, byte[] xmlPlayersData);
	/// <summary>
	/// Carries the match id, the defender's social bytes, a friend-add flag, a reward count with
	/// its reward bytes, and the wins count.
	/// </summary>
	public delegate void PVPFinishCallback(GSErrorDescription operationResult, string matchId, byte[] defenceSocialXmlData, bool canAddToFriend, int rewardsCount, byte[] rewardsXmlData, int wins_count);
	public delegate void GetProfilePreviewCallback(GSErrorDescription operationResult, List<PreviewProfile> preview);
	/// <summary>
	/// Both dictionaries are keyed by RatingTypeAndDuration. One maps each key to player bytes, and
	/// the other maps it to the player count for that key.
	/// </summary>
	public delegate void GetRatingCallback(GSErrorDescription operationResult, Dictionary<RatingTypeAndDuration, byte[]> players_dict, Dictionary<RatingTypeAndDuration, int> players_count_dict);

	/// <summary>
	/// Both return one PvP player as bytes.
	/// </summary>
	public delegate void GetPlayerByIdCallback(GSErrorDescription operationResult, byte[] pvp_player);
	public delegate void SkipPvPMatchCallback(GSErrorDescription operationResult, byte[] pvp_player);
	/// <summary>
	/// Returns the match log as a count plus XML bytes.
	/// </summary>
	public delegate void PVPMatchesLogCallback(GSErrorDescription operationResult, int dataCount, byte[] xmlData);
	public delegate void OnDeleteMatchCallback(GSErrorDescription operationResult);

	/// <summary>
	/// Returns the revenge count as an int. The revenge and attack callbacks below both return
	/// bytes together with a wins count.
	/// </summary>
	public delegate void OnGetRevengeCountCallback(GSErrorDescription operationResult, int revenge_count);
	public delegate void OnRevengeCallback(GSErrorDescription operationResult, byte[] data, int wins_count);
	public delegate void OnAttackCallback(GSErrorDescription operationResult, byte[] data, int wins_count);

	/// <summary>
	/// Returns a tournament string with the result.
	/// </summary>
	public delegate void SendPointsCallback(GSErrorDescription operationResult, string tournament);
	public delegate void GetLeagueCallback(GSErrorDescription operationResult, byte[] xml_data);

	public delegate void SetShieldToUserCallback(GSErrorDescription operationResult, byte[] result_data);

	public delegate void SendAllEnergyCallback(GSErrorDescription operationResult);
	/// <summary>
	/// Returns two ids for the energy sent, energy_link_id and energy_reward_id.
	/// </summary>
	public delegate void SendEnergyCallback(GSErrorDescription operationResult, int energy_link_id, int energy_reward_id);

	public delegate void SendMessageToSupportCallback(GSErrorDescription operationResult);

	/// <summary>
	/// Echoes the ActionType that was validated, so a shared handler can tell which action a result
	/// belongs to.
	/// </summary>
	public delegate void ValidateActionCallback(GSErrorDescription operationResult, Dictionary<string, object> data, ActionType validated_action);

	public delegate void GetBossRaidCallback(GSErrorDescription operationResult, byte[] result_data);

	public delegate void SpendContributionCallback(GSErrorDescription operationResult);

	public delegate void SendGuildLevelCompletedCallback(GSErrorDescription operationResult);

	public delegate void ViewedMessageCallback(GSErrorDescription operationResult);
	/// <summary>
	/// Chat callbacks return CommonMessage arrays. The general and country forms also pass a
	/// country string.
	/// </summary>
	public delegate void GetPrivateMessageCallback(GSErrorDescription operationResult, CommonMessage[] msg);
	public delegate void GetOfficerMessageCallback(GSErrorDescription operationResult, CommonMessage[] msg);
	public delegate void GetMessageCallback(GSErrorDescription operationResult, CommonMessage[] msg, string country);

    public delegate void GetCountryMessageCallback(GSErrorDescription operationResult, CommonMessage[] msg, string country);
    public delegate void PushPrivateMessageCallback(GSErrorDescription operationResult);
    public delegate void PushOfficerMessageCallback(GSErrorDescription operationResult);
    public delegate void PushMessageCallback(GSErrorDescription operationResult);

	/// <summary>
	/// These return message XML as bytes; only the list form adds a message count.
	/// </summary>
	public delegate void GetMesasgesCallback(GSErrorDescription operationResult, byte[] messages_xml_bytes, int messages_count);
	public delegate void GetAllNewMessagesCallback(GSErrorDescription operationResult, byte[] new_messages_xml_bytes);
	public delegate void SendMessageCallback(GSErrorDescription operationResult, byte[] message_xml_bytes);

	public delegate void GetLastFriendMesasgesCallback(GSErrorDescription operationResult, byte[] last_messages_xml_bytes);

	/// <summary>
	/// Returns the transaction id as a string.
	/// </summary>
	public delegate void IosTicketCallback(GSErrorDescription operationResult, string transactionId);

	public delegate void GetPlayerGuildInfoCallback(GSErrorDescription operationResult, byte[] result_data);

	/// <summary>
	/// Both return a social id string.
	/// </summary>
	public delegate void GetSocialIdCallback(GSErrorDescription operationResult, string social_id);
	public delegate void GetSocialByFbInviteCallback(GSErrorDescription operationResult, string social_id);

	public delegate void TicketResponseCallback(GSErrorDescription operationResult, byte[] xmlData);

	/// <summary>
	/// Returns rewards as a count plus XML bytes.
	/// </summary>
	public delegate void RewardsDataCallback(GSErrorDescription operationResult, int dataCount, byte[] xmlData);

	/// <summary>
	/// Create returns a created flag and an invite id. List returns the direction that was asked
	/// for, with a count and bytes. Accept returns a flag and a social id.
	/// </summary>
	public delegate void InvitesCreateCallback(GSErrorDescription operationResult, bool isCreated, int inviteID);
	public delegate void InvitesGetListCallback(GSErrorDescription operationResult, InviteDirection direction, int dataCount, byte[] xmlData);
	public delegate void InvitesAcceptCallback(GSErrorDescription operationResult, bool isAccepted, string social_id);

	/// <summary>
	/// Adds the current player id and that player's own social bytes to the friend-list count and
	/// bytes.
	/// </summary>
	public delegate void FriendsListCallback(GSErrorDescription operationResult, string currentPlayerID, int dataCount, byte[] xmlData, byte[] currentSocialPlayerXmlData);
	public delegate void FriendsStatsCallback(GSErrorDescription operationResult, byte[] xmlData);

	/// <summary>
	/// Payment callbacks return a URL, token, XML text or transaction id as a string. The check-out
	/// and finalize forms return only the result.
	/// </summary>
	public delegate void GetFbPaymentsCallback(GSErrorDescription operationResult, string urlTo);
	public delegate void GetFbPaymentsAndroidForCallback(GSErrorDescription operationResult, string urlTo);
	public delegate void GetXsollaTokenCallback(GSErrorDescription operationResult, string token);
    public delegate void GetXsollaPaymentsCallback(GSErrorDescription operationResult, string urlTo);
	public delegate void RbkInfoResponseCallback(GSErrorDescription operationResult, string xmlData);
	public delegate void RbkBuyResponseCallback(GSErrorDescription operationResult, string transactionId);
	public delegate void GetSteamCheckOutCallback(GSErrorDescription operationResult);
	public delegate void GetSteamFinalizeCallback(GSErrorDescription operationResult);
	public delegate void GetSteamBoughtItemsCallback(GSErrorDescription operationResult, string urlTo);

	/// <summary>
	/// Returns the like result as XML bytes.
	/// </summary>
	public delegate void LikeCallback(GSErrorDescription operationResult, byte[] xmlData);

	public delegate void SendEmailDelegate(GSErrorDescription operationResult);

}
