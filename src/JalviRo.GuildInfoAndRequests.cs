/*
 * Sends guild requests through the Guilds singleton and turns each answer into updates on
 * AllGuildInfo or into static flags on JalviRo. Every public request method follows the same
 * order: it attaches one handler to the matching Guilds event, then sends the request. The handler
 * first detaches itself, so it runs for a single answer. It then runs CheckForErrorRecieved, and
 * it only acts when that check passes and the code is NoError. Several requests share one event,
 * and in those cases the handler chosen at send time decides how the answer is read.
 */
using UnityEngine;

using static JalviRo;

using System.Security.Cryptography;
using System.Collections.Generic;


public partial class JalviRo {
	
	// Guilds
	
	static void OnDonateRecieved(GSErrorDescription operationResult)
	{
		// Detaching first means this handler runs for one donate answer only; a later donation
		// must subscribe it again.
		Guilds.Instance.DonateCallback -= OnDonateRecieved;
		bool is_error = CheckForErrorRecieved(operationResult, "OnDonateRecieved", true, null);
		
		// Both flags are set before the error branch, so a caller waiting on them sees the answer
		// arrive whether or not the donation failed.
		WaitingForDonateAnswer = false;
		DonateResultRecieved = true;
		
		if (is_error)
		{
			Debug.Log("ShouldRevertDonation");
			// This handler only raises the flag on error; undoing the donation is left to code
			// that reads ShouldRevertDonation.
			ShouldRevertDonation = true;
		}
		
		// Необходимо обновить информацию о donations_in_day в GuildPlayerInfo.
		GetPlayerGuildSummary();

		// The pay button is refreshed only while the guild window exists and is shown, so a closed
		// window is not touched.
		if (WindowScriptCore<GuildWindow>.IsInstantiatedAndShown())
		{
			WindowScriptCore<GuildWindow>.instance.donateTab.checkPayButtonState();
		}
	}
	
	
	// GetGuildsAssortment()
	public static void GetGuildsAssortment()
	{
		// The handler is attached before the request is sent, so it is already in place even if
		// the answer is raised before GetGuildsAssortment returns.
		Guilds.Instance.OnGetGuildsAssortmentReceived += HandleGetGuildsAssortmentReceived;
		int guilds_count = Constants.MAX_GUILDS_IN_ASSORTMENT;
		// The count and the invite-seconds limit are fixed constants, so callers cannot change the
		// page size.
		Guilds.Instance.GetGuildsAssortment(guilds_count, Constants.MAX_GUILD_INVITE_SECONDS_LEFT);
	}
	
	
	/// <summary>
	/// totalCount is the server's full number of guilds, not the length of the array in
	/// result_data.
	/// </summary>
	private static void HandleGetGuildsAssortmentReceived(GSErrorDescription operationResult, int totalCount, byte[] result_data)
	{
		Guilds.Instance.OnGetGuildsAssortmentReceived -= HandleGetGuildsAssortmentReceived;
		
		bool is_error = CheckForErrorRecieved(operationResult, "HandleGetGuildsAssortmentReceived", true, null);
		
		if (is_error)
			return;
			
		// This branch is reached only when the check reported no error; a code that passes the
		// check but is not NoError leaves the stored assortment as it was.
		if (operationResult.ErrorCode == ErrorCodes.NoError) {
			guildsTotalCount = totalCount;
			
			// Есть гильдии в ответе.
			GuildInfoData[] guilds = new GuildInfoData[0];
			
			// Вычисляем позиции гильдий, которые в ответе не было.
			if (totalCount > 0) {
				guilds  = MyUtil.BytesToObject<GuildInfoData[]>(result_data, true, false, "guilds");
				
				// Guilds that arrive without a rank (position -1) get positions counted down from
				// the end of the list, in array order. Example: totalCount 50 with two unranked
				// entries gives them 49 and then 48, while ranked entries keep their server
				// positions.
				int bot_pos = 1;
				foreach (GuildInfoData g in guilds) {
					if (g.position == -1) {
						g.position = totalCount - bot_pos;
						bot_pos++;
					}
				}
			}
				
			Debug.Log("guilds_recieved " + guilds.Length);
			// An empty array is still passed on when totalCount is 0, so the stored assortment is
			// cleared rather than left stale.
			AllGuildInfo.UpdateGuildsAssortment(guilds);
		}
		
	}
	
	
	
	
	// GetGuildsRating()
	public static void GetGuildsRating()
	{
		// Subscribed before sending for the same reason as in GetGuildsAssortment; the rating size
		// is fixed by Constants.MAX_GUILDS_IN_RATING.
		Guilds.Instance.OnGetGuildsRatingReceived += HandleGetGuildsRatingReceived;
		Guilds.Instance.GetGuildsRating( Constants.MAX_GUILDS_IN_RATING );
	}
	private static void HandleGetGuildsRatingReceived(GSErrorDescription operationResult, int totalCount, byte[] result_data)
	{
		Guilds.Instance.OnGetGuildsRatingReceived -= HandleGetGuildsRatingReceived;
		
		bool is_error = CheckForErrorRecieved(operationResult, "HandleGetGuildsRatingReceived", true, null);
		
		if (is_error)
			return;
			
		if (operationResult.ErrorCode == ErrorCodes.NoError) {
			// The same guildsTotalCount is written by both the assortment and the rating answers,
			// and the search handler reads it as a fallback.
			guildsTotalCount = totalCount;
			
			
			GuildInfoData[] guilds = new GuildInfoData[0];
			// Unlike the assortment handler, unranked positions are not filled in here, so entries
			// keep whatever position the server sent.
			if (totalCount > 0) {
				guilds = MyUtil.BytesToObject<GuildInfoData[]>(result_data, true, false, "guilds");
			}
			Debug.Log("guilds_rating_recieved " + guilds.Length);
			// totalCount is passed along with the array, so the rating view can know the full
			// count even when fewer guilds were returned.
			AllGuildInfo.UpdateGuildsRating(guilds, totalCount);
		}
	}

	
	// SearchGuildsByName
	public static void SearchGuildsByName(string guild_name)
	{
		Guilds.Instance.OnSearchGuildsReceived += HandleOnSearchGuildsByNameReceived;
		
		SearchGuildsParams search_params = new SearchGuildsParams();
		
		// A search asks for at most 10 guilds whose name matches guild_name.
		search_params.SetGuildsCount(10).SetGuildName(guild_name);
		
		Guilds.Instance.SearchGuilds(search_params);
	}
	/// <summary>
	/// dataCount is the number of entries in result_data; guildCount is the total used for position
	/// filling, with -1 meaning the server did not provide one.
	/// </summary>
	static void HandleOnSearchGuildsByNameReceived(GSErrorDescription operationResult, int dataCount, int guildCount, byte[] result_data )
	{
		Guilds.Instance.OnSearchGuildsReceived -= HandleOnSearchGuildsByNameReceived;
		
		bool is_error = CheckForErrorRecieved(operationResult, "HandleOnSearchGuildsByNameReceived", true, null);
		
		if (is_error)
			return;
			
		if (operationResult.ErrorCode == ErrorCodes.NoError) {
			
			// Both the count and a non-null buffer are required before deserializing; otherwise
			// the search is treated as having found nothing.
			if (dataCount > 0 && result_data != null) {
				searchedGuilds  = MyUtil.BytesToObject<GuildInfoData[]>(result_data, true, false, "guilds");
				
				Debug.Log("searchedGuilds " + searchedGuilds.Length);
				
				int bot_pos = 1;
				// When guildCount is -1 the total from the last assortment or rating answer is
				// used instead. Example: guildCount -1 and guildsTotalCount 120 give the first
				// unranked result 119 and the next one 118.
				int total_count = (guildCount != -1) ? guildCount : guildsTotalCount; 
				foreach (GuildInfoData g in searchedGuilds) {
					if (g.position == -1) {
						g.position = total_count - bot_pos;
						bot_pos++;
					}
				}
			}
			else
			{ // no guild have been found.
				// A null result, not an empty array, marks an empty search, so readers of
				// searchedGuilds must check for null.
				searchedGuilds = null;
			}
			// The flag is set for both found and not-found results, but not when the check fails
			// or the code is not NoError.
			HasSearchGuildsRecieved = true;
		}
	}
	
	
	// StartUpgradeGuildCastle
	public static void StartUpgradeGuildCastle(int guild_id, int guild_type)
	{
		// The castle upgrade is started for the given guild id and type, which are passed straight
		// to the server.
		Guilds.Instance.OnStartGuildCastleUpgradeReceived += HandleOnStartUpgradeGuildCastleReceived;
		Guilds.Instance.SetStartGuildCastleUpgrade(guild_id, guild_type);
	}
	static void HandleOnStartUpgradeGuildCastleReceived(GSErrorDescription operationResult)
	{
		Guilds.Instance.OnStartGuildCastleUpgradeReceived -= HandleOnStartUpgradeGuildCastleReceived;
		
		// CannotGetGuildCastle is passed to the check as an ignored code; if the check lets it
		// through, the code is not NoError, so the handler ends with no change and no message.
		List<ErrorCodes> ignored_errors = new List<ErrorCodes>();
		ignored_errors.Add(ErrorCodes.CannotGetGuildCastle);
		bool is_error = CheckForErrorRecieved(operationResult, "HandleOnStartUpgradeGuildCastleReceived", true, ignored_errors);
		
		// The listed codes also show the validation message when the check does not flag them, so
		// each of these outcomes is reported to the player the same way as a flagged error.
		if (is_error || 
			operationResult.ErrorCode == ErrorCodes.CastleAlreadyUpdate	||
			operationResult.ErrorCode == ErrorCodes.NoNextLevelException ||
			operationResult.ErrorCode == ErrorCodes.BuildingAlreadyUpdated	||
			operationResult.ErrorCode == ErrorCodes.NotEnoughInfluence ||
			operationResult.ErrorCode == ErrorCodes.GuildWasDisbandedBecauseOfInfluence)
		{
			ErrorPictureWindow.ShowMessage(ErrorPictureWindow.ErrorType.VALIDATION_FAILED);
			
			return;
		}
		
		// On success the handler changes no state.
		if (operationResult.ErrorCode == ErrorCodes.NoError) {
		}
	}
	
	
	// SpendContributionCastle
	public static void SpendContributionCastle(int spend_count)
	{
		Guilds.Instance.OnSpendContributionReceived += HandleOnSpendContributionReceived;
		// spend_count is sent as the amount of contribution to spend on the castle.
		Guilds.Instance.SetSpendContribution(spend_count);
	}
	static void HandleOnSpendContributionReceived(GSErrorDescription operationResult)
	{
		Guilds.Instance.OnSpendContributionReceived -= HandleOnSpendContributionReceived;
		
		List<ErrorCodes> ignored_errors = new List<ErrorCodes>();
		ignored_errors.Add(ErrorCodes.CannotGetGuildCastle);
		bool is_error = CheckForErrorRecieved(operationResult, "HandleOnSpendContributionReceived", true, ignored_errors);
		
		
		if (is_error)
		{
			// Among flagged errors, only a lack of contribution shows the validation message;
			// other errors return without one.
			if (operationResult.ErrorCode == ErrorCodes.NotEnoughContribution )
			{
				ErrorPictureWindow.ShowMessage(ErrorPictureWindow.ErrorType.VALIDATION_FAILED);
			}
			
			return;
		}
		
		if (operationResult.ErrorCode == ErrorCodes.NoError) {
		}
	}
	
	
	// EndUpgradeGuildCastle
	public static void EndUpgradeGuildCastle()
	{
		Guilds.Instance.OnEndGuildCastleUpgradeReceived += HandleOnEndUpgradeGuildCastleReceived;
		Guilds.Instance.SetEndGuildCastleUpgrade();
	}
	static void HandleOnEndUpgradeGuildCastleReceived(GSErrorDescription operationResult)
	{
		// Same pattern as the start handler, with CannotGetGuildCastle ignored and no state
		// changed on success.
		Guilds.Instance.OnEndGuildCastleUpgradeReceived -= HandleOnEndUpgradeGuildCastleReceived;
		
		List<ErrorCodes> ignored_errors = new List<ErrorCodes>();
		ignored_errors.Add(ErrorCodes.CannotGetGuildCastle);
		bool is_error = CheckForErrorRecieved(operationResult, "HandleOnEndUpgradeGuildCastleReceived", true, ignored_errors);
		
		
		if (is_error)
		{
			// Among flagged errors, only an inactive building or a guild disbanded for influence
			// shows the validation message.
			if ( operationResult.ErrorCode == ErrorCodes.NotActiveBuilding || 
				operationResult.ErrorCode == ErrorCodes.GuildWasDisbandedBecauseOfInfluence)
			{
				ErrorPictureWindow.ShowMessage(ErrorPictureWindow.ErrorType.VALIDATION_FAILED);
			}
			
			return;
		}
		
		if (operationResult.ErrorCode == ErrorCodes.NoError) {
		}
	}
	
	
	
	// Привилегия гильдейского щита.
	public static void SetGvgShield(int price, int duration)
	{
		Guilds.Instance.OnSetShieldToUserReceived += HandleOnSetGvgShieldReceived;
		// The Guilds call takes duration first and then price, the reverse of this method's
		// parameter order.
		Guilds.Instance.SetShieldOnUser(duration, price);
	}
	static void HandleOnSetGvgShieldReceived(GSErrorDescription operationResult, byte[] result_data)
	{
		Guilds.Instance.OnSetShieldToUserReceived -= HandleOnSetGvgShieldReceived;
		
		// The third argument is false here, unlike in the other handlers, and a flagged error is
		// also written with Debug.LogError.
		bool is_error = CheckForErrorRecieved(operationResult, "HandleOnSetGvgShieldReceived", false, null);
		
		if (is_error)
		{
			Debug.LogError("HandleOnSetGvgShieldReceived " + operationResult.ErrorCode);
			return;
		}
		
		if (operationResult.ErrorCode == ErrorCodes.NoError) {
		}
	}
	
	
	
	// GetGuildCastle
	public static void GetGuildCastle()
	{
		Guilds.Instance.OnGetPlayerGuildCastleReceived += HandleOnGetPlayerGuildCastleReceived;
		// Fetches the castle of the player's own guild, so no guild id is passed.
		Guilds.Instance.GetPlayerGuildCastle();
	}
	
	
	private static void HandleOnGetPlayerGuildCastleReceived(GSErrorDescription operationResult, byte[] result_data)
	{
		Guilds.Instance.OnGetPlayerGuildCastleReceived -= HandleOnGetPlayerGuildCastleReceived;
		
		List<ErrorCodes> ignored_errors = new List<ErrorCodes>();
		ignored_errors.Add(ErrorCodes.CannotGetGuildCastle);
		// CannotGetGuildCastle is ignored by the check; when it arrives, the code is not NoError,
		// so the stored castle stays unchanged.
		bool is_error = CheckForErrorRecieved(operationResult, "HandleOnGetPlayerGuildCastleReceived", true, ignored_errors);

		if (is_error)
			return;
			
		if (operationResult.ErrorCode == ErrorCodes.NoError) {
			// Есть информация в ответе.
			
			GuildCastleSaveData guild_castle  = MyUtil.BytesToObject<GuildCastleSaveData>(result_data, true, false, string.Empty);
				
			// The castle is stored first and then logged; ToString is called on the result, so it
			// must have deserialized to a non-null object.
			AllGuildInfo.UpdateGuildCastle(guild_castle);
			Debug.LogWarning("guild_player_castle " + guild_castle.ToString());
		}
	}
	
	
	
	
	// GetPlayerGuildInfo()
	public static void GetGuildInfo()
	{
		Guilds.Instance.OnGetPlayerGuildInfoReceived += HandleOnGetPlayerGuildInfoReceived;
		// Same server call as CheckForUpdateGuildInfo, but the answer overwrites the stored player
		// guild info instead of being compared with it.
		Guilds.Instance.GetPlayerGuildInfo();
	}
	
	
	private static void HandleOnGetPlayerGuildInfoReceived(GSErrorDescription operationResult, byte[] result_data)
	{
		Guilds.Instance.OnGetPlayerGuildInfoReceived -= HandleOnGetPlayerGuildInfoReceived;
		
		List<ErrorCodes> ignored_errors = new List<ErrorCodes>();
		// Ignoring PlayerNotInGuildException keeps a guildless player from being treated as an
		// error; the NoError branch is skipped, so no guild info is stored.
		ignored_errors.Add(ErrorCodes.PlayerNotInGuildException);
		bool is_error = CheckForErrorRecieved(operationResult, "HandleOnGetPlayerGuildInfoReceived", true, ignored_errors);

		if (is_error)
			return;
			
		if (operationResult.ErrorCode == ErrorCodes.NoError) {
			// Есть информация в ответе, гильдия у игрока есть.
			
			GuildPlayerInfo player_guild_info  = MyUtil.BytesToObject<GuildPlayerInfo>(result_data, true, false, string.Empty);
				
			AllGuildInfo.UpdatePlayerGuildInfo(player_guild_info);
			
			// The enter date of the current guild is copied into UserDataStorage each time the
			// full info is loaded.
			UserDataStorage.EnterInNewGuild = player_guild_info.GetEnterDateTime;
		}
	}
	
	
	/// <summary>
	/// Nothing is sent until AllGuildInfo.GuildInfoReady is true, so this check only runs after the
	/// guild info has been loaded once.
	/// </summary>
	public static void CheckForUpdateGuildInfo() {
		if (AllGuildInfo.GuildInfoReady)
		{
			Guilds.Instance.OnGetPlayerGuildInfoReceived += HandleOnCheckForUpdateGuildInfoReceived;
			Guilds.Instance.GetPlayerGuildInfo();
		}
	}
	
	
	
	private static void HandleOnCheckForUpdateGuildInfoReceived(GSErrorDescription operationResult, byte[] result_data)
	{
		Guilds.Instance.OnGetPlayerGuildInfoReceived -= HandleOnCheckForUpdateGuildInfoReceived;
		
		List<ErrorCodes> ignored_errors = new List<ErrorCodes>();
		ignored_errors.Add(ErrorCodes.PlayerNotInGuildException);
		bool is_error = CheckForErrorRecieved(operationResult, "HandleOnCheckForUpdateGuildInfoReceived", true, ignored_errors);

		if (is_error)
			return;
			
		if (operationResult.ErrorCode == ErrorCodes.NoError) {
			GuildPlayerInfo player_guild_info  = MyUtil.BytesToObject<GuildPlayerInfo>(result_data, true, false, string.Empty);
				
			Debug.Log("guild_player_info " + player_guild_info.ToString());
			
			// The fresh info is handed to AllGuildInfo to compare with the stored info, so
			// deciding what changed is left to AllGuildInfo.
			AllGuildInfo.CheckForGuildInfoChanged(player_guild_info);
		}
	}
	
	
	
	// CreateGuild()
	public static void CreateGuild(string guild_name, string slogan, string badge, bool auto_accept)
	{
		Guilds.Instance.OnCreateGuildReceived += HandleCreateGuildReceived;
		// The name, slogan, badge and auto-accept setting are sent unchanged; uniqueness is
		// checked separately by CheckUniqueGuildName.
		Guilds.Instance.CreateGuild(guild_name, slogan, badge, auto_accept);
	}
	private static void HandleCreateGuildReceived(GSErrorDescription operationResult, byte[] result_data)
	{
		Guilds.Instance.OnCreateGuildReceived -= HandleCreateGuildReceived;
		
		bool is_error = CheckForErrorRecieved(operationResult, "HandleCreateGuildReceived", true, null);
		
		if (is_error)
			return;
			
		if (operationResult.ErrorCode == ErrorCodes.NoError) {
			// Есть гильдии в ответе.
			GuildInfoData guild  = MyUtil.BytesToObject<GuildInfoData>(result_data, true, false, "guild");
			
			Debug.Log("guild_recieved " + guild.ToString());
			
			
			// The new guild is stored before OnCreatedGuild runs, so code reacting to the creation
			// can already read it through AllGuildInfo.
			AllGuildInfo.UpdatePlayerGuild(guild, true);
			AllGuildInfo.OnCreatedGuild();
		}
		
	}
	
	
	// EditGuild()
	public static void EditGuild(EditGuildParams edit_params)
	{
		Guilds.Instance.OnEditGuildReceived += HandleOnEditGuildReceived;
		Guilds.Instance.EditGuild(edit_params);
	}
	
	private static void HandleOnEditGuildReceived(GSErrorDescription operationResult, byte[] result_data)
	{
		Guilds.Instance.OnEditGuildReceived -= HandleOnEditGuildReceived;
		
		bool is_error = CheckForErrorRecieved(operationResult, "HandleOnEditGuildReceived", true, null);
		
		if (is_error)
			return;
			
		if (operationResult.ErrorCode == ErrorCodes.NoError) {
			// Есть гильдии в ответе.
			GuildInfoData guild  = MyUtil.BytesToObject<GuildInfoData>(result_data, true, false, "guild");
			
			Debug.Log("guild_recieved " + guild.ToString());
			
			AllGuildInfo.UpdatePlayerGuild(guild, true);
			// EditGuildResultRecieved is raised only after the edited guild has been stored.
			EditGuildResultRecieved = true;
		
		} else
		{
			// This flag is set only when the check passed but the code is not NoError; a flagged
			// error returns earlier and sets neither flag.
			EditGuildResultRecievedError = true;
		}
		
	}
	
	// UpgradeGuild()
	public static void UpgradeGuild()
	{
		// The id is read from the stored player guild before sending, so the player's guild must
		// already be loaded in AllGuildInfo.
		int guild_id = AllGuildInfo.GetPlayerGuild(false).id;
		Guilds.Instance.OnUpgradeGuildReceived += HandleOnUpgradeGuildReceived;
		Guilds.Instance.UpgradeGuild(guild_id);
	}
	
	private static void HandleOnUpgradeGuildReceived(GSErrorDescription operationResult, byte[] result_data)
	{
		Guilds.Instance.OnUpgradeGuildReceived -= HandleOnUpgradeGuildReceived;
		
		bool is_error = CheckForErrorRecieved(operationResult, "HandleOnUpgradeGuildReceived", true, null);
		
		if (is_error)
			return;
			
		if (operationResult.ErrorCode == ErrorCodes.NoError) {
			// Есть гильдии в ответе.
			GuildInfoData guild  = MyUtil.BytesToObject<GuildInfoData>(result_data, true, false, "guild");
			
			Debug.Log("guild_recieved " + guild.ToString());
			
			AllGuildInfo.UpdatePlayerGuild(guild, true);
			// The upgraded guild replaces the stored one before the success flag is raised; the
			// else branch below has the same reach as in the edit handler.
			UpgradeGuildResultRecieved = true;
		
		} else
		{
			UpgradeGuildResultRecievedError = true;
		}
	}
	
	
	// CheckUniqueGuildName()
	public static void CheckUniqueGuildName(string guild_name)
	{
		Guilds.Instance.OnCheckGuildNameCallbackReceived += HandleOnCheckGuildNameCallbackReceived;
		Guilds.Instance.CheckGuildName(guild_name);
	}

	private static void HandleOnCheckGuildNameCallbackReceived(GSErrorDescription operationResult, bool guild_exists) {
		Guilds.Instance.OnCheckGuildNameCallbackReceived -= HandleOnCheckGuildNameCallbackReceived;
	
		bool is_error = CheckForErrorRecieved(operationResult, "HandleOnCheckGuildNameCallbackReceived", true, null);
		
		if (is_error)
			return;
		
		// An existing name only raises the flag and sets the message type; showing the window is
		// left to the code that reads them. Since this runs before the NoError check, the flag is
		// also set for any unflagged code.
		if (guild_exists)
		{
			NeedToShowPictureWindowOnAnswer = true;
			PictureWindowTypeToShow = PictureWindow.ShowMessageType.GUILD_NAME_ALREADY_EXIST;
		}

		
		if (operationResult.ErrorCode == ErrorCodes.NoError) {
			
			Debug.Log ("HandleOnCheckGuildNameCallbackReceived. guild_exists = " + guild_exists);
		}
	}
	
	
	// SendRequestToGuild()
	public static void SendRequestToGuild(int guild_id)
	{
		// Sending a request and joining use the same GuildEntry call with an empty profile id;
		// only the handler attached decides how the answer is read.
		Guilds.Instance.OnGuildEntryReceived += HandleSendRequestToGuildReceived;
		Guilds.Instance.GuildEntry(guild_id, string.Empty);
	}
	
	// JoinGuild()
	public static void JoinGuild(int guild_id)
	{
		Guilds.Instance.OnGuildEntryReceived += HandleJoinGuildReceived;
		Guilds.Instance.GuildEntry(guild_id, string.Empty);
	}
	
	// SendInviteToPlayer()
	public static void SendInviteToPlayer(int guild_id, string profile_invite_id)
	{
		Guilds.Instance.OnGuildEntryReceived += HandleSendInviteToPlayerReceived;
		// A non-empty profile id makes the same GuildEntry call an invite for that player; its
		// answer goes to the invite handler.
		Guilds.Instance.GuildEntry(guild_id, profile_invite_id);
	}
	
	/// <summary>
	/// Same invite flow, but the player is named by social id through GuildEntryWithSocialId, and
	/// the answer still arrives on OnGuildEntryReceived.
	/// </summary>
	public static void SendInviteToPlayerWithSocialId(int guild_id, string invite_social_id)
	{
		Guilds.Instance.OnGuildEntryReceived += HandleSendInviteToPlayerReceived;
		Guilds.Instance.GuildEntryWithSocialId(guild_id, invite_social_id);
	}
	
	private static void HandleSendRequestToGuildReceived(GSErrorDescription operationResult, bool entered_guild, bool member_request_created, bool auto_accept) {
		// All three entry handlers share OnGuildEntryReceived, so each one that is subscribed
		// takes the next entry answer raised and then detaches itself.
		Guilds.Instance.OnGuildEntryReceived -= HandleSendRequestToGuildReceived;
	
		bool is_error = CheckForErrorRecieved(operationResult, "HandleOnGuildEntryReceived", true, null);
		
		if (is_error)
			return;
		
		if (operationResult.ErrorCode == ErrorCodes.NoError) {
			
			Debug.Log ("HandleSendRequestToGuildReceived. entered_guild = " + entered_guild);
			
			// entered_guild is the only answer field read: true means the player is already in the
			// guild, false is reported as a failed entry.
			if (entered_guild)
			{
				AllGuildInfo.OnEnteredGuild();
			} else {
				EnteredGuildFailedRecieved = true;
			}
			
		} else {
			// An unflagged code other than NoError is also reported as a failed entry.
			EnteredGuildFailedRecieved = true;
		}
	}
	
	private static void HandleJoinGuildReceived(GSErrorDescription operationResult, bool entered_guild, bool member_request_created, bool auto_accept) {
		Guilds.Instance.OnGuildEntryReceived -= HandleJoinGuildReceived;
	
		bool is_error = CheckForErrorRecieved(operationResult, "HandleJoinGuildReceived", true, null);
		
		if (is_error)
			return;
		
		if (operationResult.ErrorCode == ErrorCodes.NoError) {
			
			Debug.Log ("HandleJoinGuildReceived. entered_guild = " + entered_guild);
			
			if (entered_guild)
			{
				// A successful join runs the same OnEnteredGuild path as a request that entered
				// the guild directly.
				AllGuildInfo.OnEnteredGuild();
			} else {
				EnteredGuildFailedRecieved = true;
			}
			
		} else {
			EnteredGuildFailedRecieved = true;
		}
	}
	
	private static void HandleSendInviteToPlayerReceived(GSErrorDescription operationResult, bool entered_guild, bool member_request_created, bool auto_accept) {
		Guilds.Instance.OnGuildEntryReceived -= HandleSendInviteToPlayerReceived;
	
		bool is_error = CheckForErrorRecieved(operationResult, "HandleSendInviteToPlayerReceived", true, null);
		
		if (is_error)
			return;
		
		if (operationResult.ErrorCode == ErrorCodes.NoError) {
			
			Debug.Log ("HandleSendInviteToPlayerReceived. entered_guild = " + entered_guild);
			
			// Success is reported whatever entered_guild says, since sending an invite does not
			// put the current player in a guild.
			AllGuildInfo.OnInviteSent(true);
		} else
		{
			// Only unflagged codes reach this false report; a flagged error returns without
			// calling OnInviteSent.
			AllGuildInfo.OnInviteSent(false);
		}
	}
	
	
	// GetMemberRequestsForPlayer()
	
	public static void GetMemberRequestsForPlayer()
	{
		GuildRequestsParams request_params = new GuildRequestsParams();
		// Both request states are set on the same params object through chained calls, and both
		// requests then ask for at most 10 entries.
		request_params.SetGuildState(GuildRequestState.CREATED_BY_MEMBER).  SetGuildState(GuildRequestState.CREATED_BY_PLAYER);
		// SetIsReview(false) selects the player's own list, whose answer goes to
		// UpdateFromGuildRequests.
		request_params.SetCount(10).SetIsReview(false);
			
		Guilds.Instance.OnGetMemberRequestListReceived += HandleOnGetMemberRequestListReceivedForPlayer;
		Guilds.Instance.GetMemberRequestList(request_params);
	}
	
	private static void HandleOnGetMemberRequestListReceivedForPlayer(GSErrorDescription operationResult, int dataCount, byte[] result_data )
	{
		Guilds.Instance.OnGetMemberRequestListReceived -= HandleOnGetMemberRequestListReceivedForPlayer;
		
		bool is_error = CheckForErrorRecieved(operationResult, "HandleOnGetMemberRequestListReceivedForPlayer", true, null);
		
		if (is_error)
			return;
		
		if (operationResult.ErrorCode == ErrorCodes.NoError) {
			
			GuildRequestInfo[] requests = new GuildRequestInfo[0];
			// With dataCount 0 the buffer is not read, and an empty array still reaches
			// UpdateFromGuildRequests, clearing the player's list.
			if (dataCount > 0) {
				requests  = MyUtil.BytesToObject<GuildRequestInfo[]>(result_data, true, false, "member_requests");
				
				Debug.Log ("requests_recieved " + requests.Length);
			}
			AllGuildInfo.UpdateFromGuildRequests(requests);
		}
	}
	
	
	// GetMemberRequestsForGuild()
	public static void GetMemberRequestsForGuild()
	{
		GuildRequestsParams request_params = new GuildRequestsParams();
		request_params.SetGuildState(GuildRequestState.CREATED_BY_MEMBER).  SetGuildState(GuildRequestState.CREATED_BY_PLAYER);
		// The same params as the player query except SetIsReview(true); the answer goes to
		// UpdateFromPlayerRequests for the guild's side.
		request_params.SetCount(10).SetIsReview(true);
			
		Guilds.Instance.OnGetMemberRequestListReceived += HandleOnGetMemberRequestListReceivedForGuild;
		Guilds.Instance.GetMemberRequestList(request_params);
	}
	
	private static void HandleOnGetMemberRequestListReceivedForGuild(GSErrorDescription operationResult, int dataCount, byte[] result_data )
	{
		Guilds.Instance.OnGetMemberRequestListReceived -= HandleOnGetMemberRequestListReceivedForGuild;
		
		bool is_error = CheckForErrorRecieved(operationResult, "HandleOnGetMemberRequestListReceivedForGuild", true, null);
		
		if (is_error)
			return;
		
		if (operationResult.ErrorCode == ErrorCodes.NoError) {
			
			GuildRequestInfo[] requests  = MyUtil.BytesToObject<GuildRequestInfo[]>(result_data, true, false, "member_requests");
				
			Debug.Log ("requests_recieved " + requests.Length);
			
			AllGuildInfo.UpdateFromPlayerRequests(requests);
		}
	}
	
	// GetGuildMemberRequests()
	public static void GetGuildMemberRequests()
	{
		Guilds.Instance.OnGetRequestListReceived += HandleOnGetRequestListReceived;
		// Asks for at most 10 entries; the second argument is passed as -1.
		Guilds.Instance.GetRequestList(10, -1);
	}
	private static void HandleOnGetRequestListReceived(GSErrorDescription operationResult, int dataCount, byte[] result_data )
	{
		Guilds.Instance.OnGetRequestListReceived -= HandleOnGetRequestListReceived;
		
		bool is_error = CheckForErrorRecieved(operationResult, "HandleOnGetRequestListReceived", true, null);
		
		if (is_error)
			return;
		
		if (operationResult.ErrorCode == ErrorCodes.NoError) {
			
			MemberRequestInfo[] guildrequests = new MemberRequestInfo[0];
			if (dataCount > 0) {
				guildrequests  = MyUtil.BytesToObject<MemberRequestInfo[]>(result_data, true, false, "entries");
			}

			// An empty array is passed when dataCount is 0, so the stored member requests are
			// cleared rather than kept.
			AllGuildInfo.UpdateGuildMemberRequests(guildrequests);
		} else {
			// Unlike most handlers here, an unflagged code other than NoError is logged with its
			// message.
			Debug.LogError("HandleOnGetRequestListReceived. Error: " + operationResult.ErrorCode + ", message: " + operationResult.Message);
		}
	}
	
	
	// AcceptGuildInvite
	public static void AcceptGuildInvite(int request_id, bool accept)
	{
		// Accepting and declining send the same AcceptMemberRequest call; the handler attached
		// here is what makes an accepted invite enter the guild and a decline only log.
		if (accept) {
			Guilds.Instance.OnAcceptMemberRequestReceived += HandleOnAcceptGuildInviteReceived;
		} else {
			Guilds.Instance.OnAcceptMemberRequestReceived += HandleOnDeclineGuildInviteReceived;
		}
			
		Guilds.Instance.AcceptMemberRequest(request_id, accept);
	}
	
	private static void HandleOnAcceptGuildInviteReceived(GSErrorDescription operationResult, byte[] result_data) {
		Guilds.Instance.OnAcceptMemberRequestReceived -= HandleOnAcceptGuildInviteReceived;
		
		bool is_error = CheckForErrorRecieved(operationResult, "HandleOnAcceptGuildInviteReceived", true, null);
		
		if (is_error)
			return;
		
		if (operationResult.ErrorCode == ErrorCodes.NoError) {
			
			GuildMemberData newMember  = MyUtil.BytesToObject<GuildMemberData>(result_data, true, false, "member");
			
			Debug.Log ("HandleOnAcceptGuildInviteReceived operationResult: " + operationResult.ErrorCode + ", newMember " + newMember.ToString());
			
			// The member record is deserialized and logged, and accepting an invite then runs the
			// same OnEnteredGuild path as a direct join.
			AllGuildInfo.OnEnteredGuild();
		}
	}
	
	private static void HandleOnDeclineGuildInviteReceived(GSErrorDescription operationResult, byte[] result_data) {
		Guilds.Instance.OnAcceptMemberRequestReceived -= HandleOnDeclineGuildInviteReceived;
		
		bool is_error = CheckForErrorRecieved(operationResult, "HandleOnDeclineGuildInviteReceived", true, null);
		
		if (is_error)
			return;
		
		if (operationResult.ErrorCode == ErrorCodes.NoError) {
			
			Debug.Log ("HandleOnDeclineGuildInviteReceived operationResult: " + operationResult.ErrorCode);
		} 
	}
	
	
	// AcceptMemberRequest
	public static void AcceptMemberRequest(int request_id, bool accept)
	{
		if (accept) {
			Guilds.Instance.OnAcceptMemberRequestReceived += HandleOnAcceptMemberRequestReceived;
		} else {
			Guilds.Instance.OnAcceptMemberRequestReceived += HandleOnDeclineMemberRequestReceived;
		}
		
		// Shares the server call and event with AcceptGuildInvite; this path is for a guild
		// accepting or declining a player's request.
		Guilds.Instance.AcceptMemberRequest(request_id, accept);
	}
	
	private static void HandleOnAcceptMemberRequestReceived(GSErrorDescription operationResult, byte[] result_data) {
		Guilds.Instance.OnAcceptMemberRequestReceived -= HandleOnAcceptMemberRequestReceived;
		
		bool is_error = CheckForErrorRecieved(operationResult, "HandleOnAcceptMemberRequestReceived", true, null);
		
		if (is_error)
			return;
		
		if (operationResult.ErrorCode == ErrorCodes.NoError) {
			
			// The third argument to BytesToObject is true here, unlike in the invite handler, and
			// the new member is passed to OnNewMember instead of entering a guild.
			GuildMemberData newMember  = MyUtil.BytesToObject<GuildMemberData>(result_data, true, true, "member");
			
			Debug.Log ("HandleOnAcceptMemberRequestReceived operationResult: " + operationResult.ErrorCode + ", newMember " + newMember.ToString());
			
			AllGuildInfo.OnNewMember(newMember);
		}
	}
	
	private static void HandleOnDeclineMemberRequestReceived(GSErrorDescription operationResult, byte[] result_data) {
		Guilds.Instance.OnAcceptMemberRequestReceived -= HandleOnDeclineMemberRequestReceived;
		
		bool is_error = CheckForErrorRecieved(operationResult, "HandleOnDeclineMemberRequestReceived", true, null);
		
		if (is_error)
			return;
		
		if (operationResult.ErrorCode == ErrorCodes.NoError) {
			
			Debug.Log ("HandleOnDeclineMemberRequestReceived operationResult: " + operationResult.ErrorCode);
			
			// A declined request only tells AllGuildInfo through OnDeclineRequest; no request data
			// is read from result_data.
			AllGuildInfo.OnDeclineRequest();
		}
	}
}
