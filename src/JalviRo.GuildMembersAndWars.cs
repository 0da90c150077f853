/*
 * Sends guild requests through Guilds.Instance and applies the answers to local state. Each public
 * method subscribes one static handler to the matching Guilds.Instance event and then sends its
 * request. The handler removes itself, asks CheckForErrorRecieved about the result, and on NoError
 * deserializes the bytes with MyUtil.BytesToObject. The result goes either to AllGuildInfo or to
 * static fields and flags that windows poll. A guild PvP match in progress is kept in
 * EncryptedPlayerPrefs from its start until the server confirms its finish, so an unfinished match
 * can later be reported as lost. Shop purchases are counted so the guild summary is refreshed once
 * the last pending answer arrives.
 */
using System;
using static JalviRo;
using static Common;
using UnityEngine;

public partial class JalviRo
{
	#region guild

	/// <summary>
	/// Withdraws a membership request by sending AcceptMemberRequest with false as its second
	/// argument; ids of zero or below are only logged and nothing is sent.
	/// </summary>
	public static void CancelRequestToGuild(int request_id)
	{
		if (request_id > 0)
		{
			// Subscribed before sending so the answer always finds a listener; the handler removes
			// itself on the first answer it gets.
			Guilds.Instance.OnAcceptMemberRequestReceived += HandleOnCancelRequestToGuildReceived;
			Guilds.Instance.AcceptMemberRequest(request_id,false);
		}
		else
		{
			Debug.LogError("CancelRequestToGuild. invalid request_id: " + request_id + ". Minor.Will be fixed later");
		}
	}

	private static void HandleOnCancelRequestToGuildReceived(GSErrorDescription operationResult, byte[] result_data)
	{
		// Unsubscribing first limits this handler to one answer, so later AcceptMemberRequest
		// answers are not taken as cancellations.
		Guilds.Instance.OnAcceptMemberRequestReceived-=HandleOnCancelRequestToGuildReceived;
		bool hasError = CheckForErrorRecieved(operationResult, "HandleOnCancelRequestToGuildReceived", true);
		if (hasError)
		{			
			return;
		}	

		// The helper may not flag every code other than NoError, so only NoError is acted on; here
		// that means a log line, with no local state changed.
		if (operationResult.ErrorCode == ErrorCodes.NoError)
		{
			Debug.Log("HandleOnCancelRequestToGuildReceived operationResult: " + operationResult.ErrorCode);
		}
	}


	public static void GetEnemyGuildMembers(int guild_id)
	{
		Debug.LogError("GetEnemyGuildMembers " + guild_id);

		// Unlike most requests here, the answer goes to windows rather than to AllGuildInfo.
		Guilds.Instance.OnGetEnemyGuildMembersReceived += HandleOnGeEnemyGuildMembersReceived;
		Guilds.Instance.GetEnemyGuildMembers(guild_id);
	}


	public static void RemoveGetEnemyGuildMembersReciever()
	{
	}

	private static void HandleOnGeEnemyGuildMembersReceived(GSErrorDescription operationResult, int dataCount, byte[] result_data)
	{
		Guilds.Instance.OnGetEnemyGuildMembersReceived -= HandleOnGeEnemyGuildMembersReceived;
		bool hasError = CheckForErrorRecieved(operationResult, "HandleOnGeEnemyGuildMembersReceived", true);
		if (hasError)
		{			
			return;
		}		
		if (operationResult.ErrorCode == ErrorCodes.NoError)
		{
			// Cleared first so an empty answer leaves null and no window is called.
			recieved_enemy_members = null;
			if (dataCount > 0 && result_data != null)
			{
				recieved_enemy_members = MyUtil.BytesToObject<GuildMemberData[]>(result_data, true, false, "members");		
				// The guild id of the first member is read only for the log line, which relies on
				// the parse giving at least one member whenever dataCount is positive.
				int recievedGuildId = recieved_enemy_members[0].guild_id;
				Debug.LogError("members_recieved " + recieved_enemy_members.Length + ", recievedGuildId " + recievedGuildId);

				// Windows are touched only on the main thread. The list goes to the guild window
				// when it is shown and waiting for enemy members, otherwise to the members window
				// when it waits for guild members, and is dropped if neither is waiting.
				MainThreadInvocator.InvokeInMainThread(()=>
				{
					if (GuildWindow.IsInstantiatedAndShown() && GuildWindow.WaitingForEnemyMembers())
					{
						GuildWindow.instance.RecieveEnemyMembers(recieved_enemy_members);
					}
					else if (GuildMembersWindow.IsInstantiatedAndShown() && GuildMembersWindow.WaitingForGuildMembers)
					{
						GuildMembersWindow.instance.RecieveGuildMembers(recieved_enemy_members);
					}
				});
			}
		}
	}

	//---------------------------------------------------------------------------
	public static void GetGuildMembers()
	{		
		Guilds.Instance.OnGetGuildMembersReceived += HandleOnGetGuildMembersReceived;
		Guilds.Instance.GetGuildMembers();
	}

	private static void HandleOnGetGuildMembersReceived(GSErrorDescription operationResult, int dataCount, byte[] result_data)
	{
		Guilds.Instance.OnGetGuildMembersReceived -= HandleOnGetGuildMembersReceived;
		bool hasError = CheckForErrorRecieved(operationResult, "HandleOnGetGuildMembersReceived", true);
		if (hasError)
		{			
			return;
		}		
		if (operationResult.ErrorCode == ErrorCodes.NoError)
		{
			GuildMemberData[] members = null;
			// An empty answer or missing bytes passes null to UpdateGuildMembers, which therefore
			// has to accept null.
			if (dataCount > 0 && result_data != null)
			{
				members = MyUtil.BytesToObject<GuildMemberData[]>(result_data, true, true, "members");		
			}
			else
			{
				members = null;
			}
			AllGuildInfo.UpdateGuildMembers(members);
		}
	}

	//---------------------------------------------------------------------------
	public static void GetGuildRecruits()
	{
		// Asks for as many recruit profiles as there are free member slots plus a fixed margin,
		// limited to recruits newer than RECRUIT_TIMESTAMP seconds before
		// UserDataStorage.serverNowTime, converted by MyUtil.DateToTimestamp.
		GuildPlayerInfo myGuildInfo = AllGuildInfo.GetGuildPlayerInfo(false);
		int currentGuildCapacity = GuildsDataHelper.GetMaxMembersByLevel(myGuildInfo.guild_level);		
		// Example: a level capacity of 20 with a margin of 5, 18 members and 3 pending requests
		// gives 20 + 5 - 18 - 3 = 4. The result is not clamped, so a full guild sends zero or a
		// negative count.
		int count = currentGuildCapacity + Constants.MAX_GUILD_EXTRA_ELEMENTS_COUNT - myGuildInfo.current_members - myGuildInfo.current_requests;
		DateTime dt = UserDataStorage.serverNowTime.AddSeconds(-Constants.RECRUIT_TIMESTAMP);
		int date = MyUtil.DateToTimestamp(dt);

		Guilds.Instance.OnGetRecruitsListReceived += HandleOnGetRecruitsListReceived;
		Guilds.Instance.GetRecruits(count, date);
	}

	private static void HandleOnGetRecruitsListReceived(GSErrorDescription operationResult, int dataCount, byte[] result_data)
	{
		Guilds.Instance.OnGetRecruitsListReceived -= HandleOnGetRecruitsListReceived;
		bool hasError = CheckForErrorRecieved(operationResult, "HandleOnGetRecruitsListReceived", true);
		if (hasError)
		{			
			return;
		}		
		if (operationResult.ErrorCode == ErrorCodes.NoError)
		{
			RequestProfile[] profiles = null;
			// No profiles, or no bytes, passes null to UpdateGuildMemberRecruits.
			if (dataCount > 0 && result_data != null)
			{
				profiles = MyUtil.BytesToObject<RequestProfile[]>(result_data, true, false, "profiles");		
				Debug.Log("recruit_profiles " + profiles.Length);
			}
			else
			{
				profiles = null;
			}
			AllGuildInfo.UpdateGuildMemberRecruits(profiles);			
		}
	}

	//---------------------------------------------------------------------------
	public static void GetPlayerGuildSummary()
	{
		Guilds.Instance.OnGetGuildSummaryReceived += HandleOnGetGuildSummaryReceived;
		Guilds.Instance.GetGuildSummary();
	}

	private static void HandleOnGetGuildSummaryReceived(GSErrorDescription operationResult, byte[] result_data)
	{
		Guilds.Instance.OnGetGuildSummaryReceived -= HandleOnGetGuildSummaryReceived;
		bool hasError = CheckForErrorRecieved(operationResult, "HandleOnGetGuildSummaryReceived", true);
		if (hasError)
		{			
			return;
		}
		if (operationResult.ErrorCode == ErrorCodes.NoError)
		{			
			GuildInfoData guild = null;
			// The success flag is set only when bytes came back; a NoError answer without bytes
			// still calls UpdatePlayerGuild, with null.
			if (result_data != null)
			{
				guild = MyUtil.BytesToObject<GuildInfoData>(result_data, true, false, "guild");					
				GuildStatusSuccesfullyRecieved = true;
			}
			else
			{
				guild = null;
			}
			AllGuildInfo.UpdatePlayerGuild(guild, true);
			// the guild shop's balance follows a purchase (this refresh comes after the last purchase answer)
			if (WindowScriptCore<GuildShopWindow>.IsInstantiatedAndShown())
				WindowScriptCore<GuildShopWindow>.instance.UpdateGemLabel();
		}
	}

	//---------------------------------------------------------------------------
	public static void LeaveGuild()
	{		
		Guilds.Instance.OnLeaveGuildReceived += HandleOnLeaveGuildReceived;
		Guilds.Instance.LeaveGuild();
	}

	private static void HandleOnLeaveGuildReceived(GSErrorDescription operationResult)
	{		
		Guilds.Instance.OnLeaveGuildReceived -= HandleOnLeaveGuildReceived;
		bool hasError = CheckForErrorRecieved(operationResult, "HandleOnLeaveGuildReceived", true);
		if (hasError)
		{			
			return;
		}		
		if (operationResult.ErrorCode == ErrorCodes.NoError)
		{
			AllGuildInfo.OnLeaveGuild();
		}
	}

	//---------------------------------------------------------------------------
	public static void DropGuild()
	{
		// The id is read from the player's guild in AllGuildInfo and sent as a string, so that
		// guild must be loaded before this is called.
		string guild_id = AllGuildInfo.GetPlayerGuild(false).id.ToString();
		Guilds.Instance.OnDropGuildReceived += OnDropGuildReceived;
		Guilds.Instance.DropGuild(guild_id);
	}

	private static void OnDropGuildReceived(GSErrorDescription operationResult)
	{
		Guilds.Instance.OnDropGuildReceived -= OnDropGuildReceived;
		// Unlike the other handlers here, this one passes false as the helper's third argument.
		bool hasError = CheckForErrorRecieved(operationResult, "OnDropGuildReceived", false);
		if (hasError)
		{			
			return;
		}		
		if (operationResult.ErrorCode == ErrorCodes.NoError)
		{
			AllGuildInfo.OnDropGuild();
		}
	}

	//---------------------------------------------------------------------------
	public static void ChangeGuildMemberRank(int member_id, PlayerGuildRank rank)
	{		
		// ChangeGuildMemberRank and ChangeMyGuildMemberRank send the same request and listen on
		// the same event with different handlers, so only one of them should be pending at a time;
		// otherwise every subscribed handler takes the first answer.
		Guilds.Instance.OnChangeMemberRankReceived += HandleOnChangeMemberRankReceived;
		Guilds.Instance.ChangeMemberRank(member_id, rank);
	}

	private static void HandleOnChangeMemberRankReceived(GSErrorDescription operationResult, byte[] result_data)
	{		
		bool hasError = CheckForErrorRecieved(operationResult, "HandleOnChangeMemberRankReceived", true);		
		Guilds.Instance.OnChangeMemberRankReceived -= HandleOnChangeMemberRankReceived;
		if (hasError)
		{			
			return;
		}		
		if (operationResult.ErrorCode == ErrorCodes.NoError)
		{			
			GuildMemberData changedMember = MyUtil.BytesToObject<GuildMemberData>(result_data, true, true, "member");
			Debug.Log("HandleOnChangeMemberRankReceived operationResult: " + operationResult.ErrorCode + ", changedMember " + changedMember);

			// The My variant below parses with a different second flag and passes the member to
			// OnChangeMyMemberRank instead.
			AllGuildInfo.OnChangeMemberRank(changedMember);
		}
	}

	//---------------------------------------------------------------------------
	public static void ChangeMyGuildMemberRank(int member_id, PlayerGuildRank rank)
	{		
		Guilds.Instance.OnChangeMemberRankReceived += HandleOnChangeMyGuildMemberRankReceived;
		Guilds.Instance.ChangeMemberRank(member_id, rank);
	}

	private static void HandleOnChangeMyGuildMemberRankReceived(GSErrorDescription operationResult, byte[] result_data)
	{		
		bool hasError = CheckForErrorRecieved(operationResult, "HandleOnChangeMyGuildMemberRankReceived", true);		
		Guilds.Instance.OnChangeMemberRankReceived -= HandleOnChangeMyGuildMemberRankReceived;
		if (hasError)
		{			
			return;
		}		
		if (operationResult.ErrorCode == ErrorCodes.NoError)
		{			
			GuildMemberData changedMember = MyUtil.BytesToObject<GuildMemberData>(result_data, true, false, "member");
			Debug.Log("HandleOnChangeMyGuildMemberRankReceived operationResult: " + operationResult.ErrorCode + ", changedMember " + changedMember);

			AllGuildInfo.OnChangeMyMemberRank(changedMember);
		}
	}

	//---------------------------------------------------------------------------
	public static void SwapGuildMaster(int member_id)
	{
		Guilds.Instance.OnSwapGuildMasterReceived += HandleOnSwapGuildMasterReceived;
		Guilds.Instance.SwapGuildMaster(member_id);
	}

	private static void HandleOnSwapGuildMasterReceived(GSErrorDescription operationResult, byte[] result_data)
	{		
		bool hasError = CheckForErrorRecieved(operationResult, "HandleOnSwapGuildMasterReceived", true);
		Guilds.Instance.OnSwapGuildMasterReceived -= HandleOnSwapGuildMasterReceived;
		if (hasError)
		{			
			return;
		}		
		if (operationResult.ErrorCode == ErrorCodes.NoError)
		{			
			GuildMemberData changedMember = MyUtil.BytesToObject<GuildMemberData>(result_data, true, false, "member");
			Debug.Log("OnSwapGuildMasterReceived operationResult: " + operationResult.ErrorCode + ", changedMember " + changedMember);

			// A master swap is applied with the same OnChangeMyMemberRank update used by
			// ChangeMyGuildMemberRank.
			AllGuildInfo.OnChangeMyMemberRank(changedMember);
		}	
	}

	//---------------------------------------------------------------------------
	public static void ExcludeFromGuild(int member_id)
	{		
		Guilds.Instance.OnExcludeFromGuildReceived += HandleExcludeFromGuildReceived;
		Guilds.Instance.ExcludeFromGuild(member_id);
	}

	private static void HandleExcludeFromGuildReceived(GSErrorDescription operationResult)
	{		
		bool hasError = CheckForErrorRecieved(operationResult, "HandleExcludeFromGuildReceived", true);
		Guilds.Instance.OnExcludeFromGuildReceived -= HandleExcludeFromGuildReceived;
		if (hasError)
		{			
			return;
		}		
		if (operationResult.ErrorCode == ErrorCodes.NoError)
		{
			Debug.Log("HandleExcludeFromGuildReceived operationResult: " + operationResult.ErrorCode);

			// The answer carries no data, so OnExcludeMember is called without the excluded
			// member's id.
			AllGuildInfo.OnExcludeMember();
		}	
	}

	//---------------------------------------------------------------------------
	public static void AttackGuild(int guild_id, int attack_price)
	{		
		Guilds.Instance.OnAttackGuildReceived += HandleOnAttackGuildReceived;
		// attack_price is only sent; no local balance is changed here.
		Guilds.Instance.AttackGuild(guild_id, attack_price);
	}

	private static void HandleOnAttackGuildReceived(GSErrorDescription operationResult, bool attacked)
	{		
		bool hasError = CheckForErrorRecieved(operationResult, "HandleOnAttackGuildReceived", true);
		Guilds.Instance.OnAttackGuildReceived -= HandleOnAttackGuildReceived;
		if (hasError)
		{			
			return;
		}	
		if (operationResult.ErrorCode == ErrorCodes.NoError)
		{
			Debug.Log("HandleOnAttackGuildReceived operationResult: attacked: " + attacked);

			// A NoError answer with attacked false changes nothing locally; only true starts the
			// war in AllGuildInfo.
			if (attacked)
			{				
				AllGuildInfo.OnStartGuildWar();
			}		
		}	
	}

	/// <summary>
	/// Persists the current guild PvP match as JSON under GVG_MATCH_ID_KEY, replacing any earlier
	/// record. The record lives from the start answer until a successful finish answer, so it
	/// outlasts an app restart in between.
	/// </summary>
	private static void SaveGvGMatchInfo(string match_id, int guild_war_id, bool is_draw)
	{
		GvGMatchInfo info = new GvGMatchInfo()
		{
			matchId = match_id,
			guildWarId = guild_war_id,
			isDraw = is_draw
		};
		string saveInfo = MyUtil.ObjectToJsonString(info);
		EncryptedPlayerPrefs.SetString(GVG_MATCH_ID_KEY, saveInfo);
	}

	private static void RemoveGvGMatchInfo()
	{
		EncryptedPlayerPrefs.DeleteKey(GVG_MATCH_ID_KEY);
	}

	/// <summary>
	/// Logs an error and returns null when nothing is saved, which is also the state outside any
	/// match, so every caller checks for null.
	/// </summary>
	private static GvGMatchInfo GetGvGMatchInfo()
	{
		if (EncryptedPlayerPrefs.HasKey(GVG_MATCH_ID_KEY))
		{
			string saved = EncryptedPlayerPrefs.GetString(GVG_MATCH_ID_KEY);
        	return MyUtil.JsonStringToObject<GvGMatchInfo>(saved);
		}
		else
		{
			Debug.LogError("GetGvGMatchInfo. has no key");
			return null;
		}
	}

	/// <summary>
	/// Reads, changes and writes the whole record back; with nothing saved it only warns and
	/// creates no record.
	/// </summary>
	private static void SetGvGMatchInfoIsDraw(bool is_draw)
	{
		GvGMatchInfo info = GetGvGMatchInfo();
        if (info != null)
        {
			info.isDraw = is_draw;
			SaveGvGMatchInfo(info.matchId, info.guildWarId, info.isDraw);
        }
        else
        {
			Debug.LogWarning("SetGvGMatchInfoIsDraw no info");
        }
	}

	/// <summary>
	/// Reports a saved match that was never marked as a draw as lost (is_win false), using the
	/// saved war id. A record marked as a draw is left alone. Guilds is called directly rather than
	/// through FinishGuildPvPMatch, so no contribution or influence is added.
	/// </summary>
	private static void CheckForFinishGvGWithDraw()
	{
		GvGMatchInfo info = GetGvGMatchInfo();
        if (info != null)
        {
			if (info.isDraw == false) 
			{//send draw
				int match_id_int = -1;
				// The match id is stored as a string; if it does not parse as an int nothing is
				// sent and the record stays saved.
				bool canParse = int.TryParse(info.matchId, out match_id_int);
				if (canParse)
				{	
					// The shared finish handler deletes the record once the server answers with
					// NoError.
					Guilds.Instance.OnFinishGuildPvPMatchReceived += HandleOnFinishGuildPvPMatchReceived;
					Guilds.Instance.FinishGuildPvPMatch(match_id_int, false, info.guildWarId);
				}
                else
                {
					Debug.LogError("Cant parse match id " + info.matchId);
                }
			}
        }
	}

	public static void AttackGuildMember(string player_id, int guild_war_id)
	{		
		Guilds.Instance.OnAttackGuildMemberReceived += HandleOnAttackGuildMemberReceived;
		Guilds.Instance.AttackGuildMember(player_id, guild_war_id);
	}

	/// <summary>
	/// Free practice attack: its match is flagged freeGuildPvP and never saved to prefs, so
	/// CheckForFinishGvGWithDraw never reports it.
	/// </summary>
	public static void AttackTrainGuildMember(string player_id)
	{		
		Guilds.Instance.OnAttackGuildMemberFreeReceived += HandleOnAttackGuildMemberFreeReceived;
		Guilds.Instance.AttackGuildMemberFree(player_id);
	}

	private static void HandleOnAttackGuildMemberReceived(GSErrorDescription operationResult, byte[] result_data)
	{
		bool hasError = CheckForErrorRecieved(operationResult, "HandleOnAttackGuildMemberReceived");
		Guilds.Instance.OnAttackGuildMemberReceived -= HandleOnAttackGuildMemberReceived;
		if (hasError)
		{			
			return;
		}
		if (operationResult.ErrorCode == ErrorCodes.NoError)
		{			
			PVPMatch match = MyUtil.BytesToObject<PVPMatch>(result_data, true, false, string.Empty);
			AllGuildInfo.RecieveStartGuildPvPMatch(match);

			// Saved with isDraw false after AllGuildInfo has the match, so an interrupted match
			// can later be reported as lost.
			SaveGvGMatchInfo(match.matchID, match.guildWarId, false);
		}		
	}

	private static void HandleOnAttackGuildMemberFreeReceived(GSErrorDescription operationResult, byte[] result_data)
	{
		bool hasError = CheckForErrorRecieved(operationResult, "HandleOnAttackGuildMemberFreeReceived");
		Guilds.Instance.OnAttackGuildMemberFreeReceived -= HandleOnAttackGuildMemberFreeReceived;
		if (hasError)
		{			
			return;
		}		
		if (operationResult.ErrorCode == ErrorCodes.NoError)
		{		
			PVPMatch match = MyUtil.BytesToObject<PVPMatch>(result_data, true, false, string.Empty);
			match.freeGuildPvP = true;
			AllGuildInfo.RecieveStartGuildPvPMatch(match);
		}		
	}

	//---------------------------------------------------------------------------
	public static void FinishGuildPvPMatch(int match_id, bool is_win)
	{		
		Guilds.Instance.OnFinishGuildPvPMatchReceived += HandleOnFinishGuildPvPMatchReceived;

		// The war id comes from the match AllGuildInfo holds, so this must follow
		// RecieveStartGuildPvPMatch for the same match.
		int guild_war_id = AllGuildInfo.GetGuildMatch().guildWarId;

		//contribution rewards
		if (AllGuildInfo.PlayerInGuild() && is_win)
		{
			UserDataStorage.Contribution   	 += Constants.guild_contribution_wars_rate;
			AllGuildInfo.GetPlayerGuild(false).influence += Constants.guild_influence_wars_rate;
		}

		Guilds.Instance.FinishGuildPvPMatch(match_id, is_win, guild_war_id);
	}

	private static void HandleOnFinishGuildPvPMatchReceived(GSErrorDescription operationResult, bool finished)
	{		
		bool hasError = CheckForErrorRecieved(operationResult, "HandleOnFinishGuildPvPMatchReceived");
		Guilds.Instance.OnFinishGuildPvPMatchReceived -= HandleOnFinishGuildPvPMatchReceived;
		if (hasError)
		{			
			return;
		}		
		if (operationResult.ErrorCode == ErrorCodes.NoError)
		{		
			// On NoError the saved record is deleted after AllGuildInfo gets the result, whether
			// finished is true or false.
			AllGuildInfo.RecieveFinishGuildPvPMatch(finished);

			RemoveGvGMatchInfo();
		}		
	}

	//---------------------------------------------------------------------------

    public static void SendBuy(int id, string type, float price)
	{
		// GuildShopWaitingPrice holds one price, so with several buys pending only the latest one
		// is kept for a refund; guildBuyCount counts pending buys and the handler lowers it.
		Account.Instance.HiddenRevision++;
		Guilds.Instance.onSendBuy += HandleOnSendBuyReceived;		
		// Set before sending and cleared by the first answer that arrives, whichever buy it
		// belongs to.
		WaitingForBuyInGuildShopAnswer = true;
		GuildShopWaitingPrice = price;
		Guilds.Instance.SendBuy(id, type, AllGuildInfo.GetPlayerGuildRank());

		guildBuyCount++;
	}

	static void HandleOnSendBuyReceived(string url, GSErrorDescription operationResult, byte[] result_data)
	{		
		Debug.Log("HandleOnSendBuyReceived " + operationResult.ErrorCode + ", Message: " + operationResult.Message);
		Guilds.Instance.onSendBuy -= HandleOnSendBuyReceived;
		// The helper's result does not stop this handler: the waiting flag, the pending count and
		// the summary refresh are handled for every answer.
		bool hasError = CheckForErrorRecieved(operationResult, "HandleOnSendBuyReceived", true);
		WaitingForBuyInGuildShopAnswer = false;
		if (operationResult.ErrorCode != ErrorCodes.NoError)
		{			
			// Gems are given back only when user data is loaded and the purchase was paid from the
			// player's own gems; otherwise the price is just reset.
			if (UserDataStorage.User_Loaded)
			{
				if (AllGuildInfo.MustBuyForOwnGems())
				{
					// The gem change is posted to the main thread, since this handler may run
					// elsewhere; the price is read now, as GuildShopWaitingPrice is set to 0 below
					// before the dispatcher runs the delegate.
					float refund = GuildShopWaitingPrice;
					VoidDelegate restoreGems = delegate
					{
						UserDataStorage.Gems += refund;
					};
					MainThreadDispatcher.Invoke(restoreGems);
                    Debug.LogWarning("HandleOnSendBuyReceived. Has Error. Restoring Gems: " + GuildShopWaitingPrice);
				}
			}

			GuildShopWaitingPrice = 0;
		}	
		
		// Example: two buys raise the count to 2; the first answer lowers it to 1 with no refresh,
		// the second to 0, which runs any deferred reward request and then the summary refresh.
		guildBuyCount--;
		if (guildBuyCount == 0 && shouldRequestRewardsOnBuyEnded)
		{
			shouldRequestRewardsOnBuyEnded = false;
			GetCustomAndSocialAndPvPRewards();
			// Set after the request so the map window treats the coming rewards as awaited.
			MapWindow.WaitingForCustomRewards = true;
		}

		if (guildBuyCount == 0)
		{
			// The summary is fetched once, after the last pending purchase, not after each one.
			GetPlayerGuildSummary();
		}
	}

	//---------------------------------------------------------------------------
	public static void GetGuildWars()
	{		
		Guilds.Instance.OnGetGuildWarsReceived += HandleOnGetGuildWarsReceived;
		Guilds.Instance.GetGuildWars();
	}

	private static void HandleOnGetGuildWarsReceived(GSErrorDescription operationResult, byte[] result_data)
	{		
		bool hasError = CheckForErrorRecieved(operationResult, "HandleOnGetGuildWarsReceived", true);
		Guilds.Instance.OnGetGuildWarsReceived -= HandleOnGetGuildWarsReceived;
		if (hasError)
		{			
			return;
		}		
		if (operationResult.ErrorCode == ErrorCodes.NoError)
		{
			// The player's own wars go to AllGuildInfo; another guild's wars go to static fields
			// instead.
			GuildWarData[] data = MyUtil.BytesToObject<GuildWarData[]>(result_data, true, false, "guilds");
			AllGuildInfo.UpdateGuildWars(data,true);
		}
	}

	//---------------------------------------------------------------------------
	public static void GetOtherGuildWars(int guild_id)
	{		
		Guilds.Instance.OnGetOtherGuildWarsReceived += HandleOnGetOtherGuildWarsReceived;
		Guilds.Instance.GetOtherGuildWars(guild_id);
	}

	private static void HandleOnGetOtherGuildWarsReceived(GSErrorDescription operationResult, byte[] result_data)
	{		
		bool hasError = CheckForErrorRecieved(operationResult, "HandleOnGetOtherGuildWarsReceived", true);
		Guilds.Instance.OnGetOtherGuildWarsReceived -= HandleOnGetOtherGuildWarsReceived;
		if (hasError)
		{			
			// Even on error the flag is set with null data, so whatever waits on
			// EnemyGuildWarsRecieved stops waiting and must check recieved_enemy_guild_wars for
			// null.
			recieved_enemy_guild_wars = null;
			EnemyGuildWarsRecieved = true;
			return;
		}		
		if (operationResult.ErrorCode == ErrorCodes.NoError)
		{
			recieved_enemy_guild_wars = MyUtil.BytesToObject<GuildWarData[]>(result_data, true, false, "guilds");		
		}
		else
		{
			recieved_enemy_guild_wars = null;
		}
		EnemyGuildWarsRecieved = true;
	}

	//---------------------------------------------------------------------------
	public static void AddGuildPost(string message)
	{
		Guilds.Instance.OnAddGuildPostReceived += HandleAddGuildPostReceived;
		Guilds.Instance.AddGuildPost(message);
	}

	private static void HandleAddGuildPostReceived(GSErrorDescription operationResult)
	{
		// The answer is only checked and logged; no local post list changes here.
		bool hasError = CheckForErrorRecieved(operationResult, "HandleAddGuildPostReceived", true);
		Guilds.Instance.OnAddGuildPostReceived  -= HandleAddGuildPostReceived;
		if (hasError)
		{			
			Debug.LogError("HandleAddGuildPostReceived. Error: " + operationResult.ErrorCode + " , Message: " + operationResult.Message);					
			return;
		}		
	}

	public static void GetGuildPosts()
	{
		// Does nothing until JalviRoInited is set, and then subscribes no handler either.
		if (!JalviRoInited) return;
		Guilds.Instance.OnGetGuildPostsReceived += HandleGetGuildPostsReceived;
		// First page, with up to MAX_GUILD_POSTS_COUNT posts.
		Guilds.Instance.GetGuildPosts(1, Constants.MAX_GUILD_POSTS_COUNT);
	}

	private static void HandleGetGuildPostsReceived(GSErrorDescription operationResult, int dataCount, byte[] result_data)
	{
		bool hasError = CheckForErrorRecieved(operationResult, "HandleGetGuildPostsReceived", true);
		Guilds.Instance.OnGetGuildPostsReceived  -= HandleGetGuildPostsReceived;
		if (hasError)
		{			
			return;
		}

		if (operationResult.ErrorCode == ErrorCodes.NoError)
		{
			// An empty answer leaves an empty array rather than null, so readers can use Length
			// directly.
			recieved_guild_posts = new GuildMessageData[0];
			if (dataCount > 0)
			{
				recieved_guild_posts = MyUtil.BytesToObject<GuildMessageData[]>(result_data, true, false, "guild_posts");		
			}

			// The server time at the answer becomes the lower bound for the next GetNewGuildPosts.
			guildPostsUpdatedDate = UserDataStorage.serverNowTime;
			HasGuildPostsRecieved = true;
		}	
	}

	public static void GetNewGuildPosts()
	{
		// Asks only for posts newer than the last successful fetch, passing -1 for both paging
		// arguments instead of a page and a count.
		int from_timestamp = MyUtil.DateToTimestamp(guildPostsUpdatedDate);
		Debug.Log("guildPostsUpdatedDate " + guildPostsUpdatedDate + ", from_timestamp " + from_timestamp);

		// GetGuildPosts and GetNewGuildPosts share OnGetGuildPostsReceived, so if both are pending
		// each handler takes the first answer.
		Guilds.Instance.OnGetGuildPostsReceived += HandleNewGetGuildPostsReceived;
		Guilds.Instance.GetGuildPosts(-1, -1, from_timestamp);
	}

	private static void HandleNewGetGuildPostsReceived(GSErrorDescription operationResult, int dataCount, byte[] result_data)
	{
		bool hasError = CheckForErrorRecieved(operationResult, "HandleNewGetGuildPostsReceived", true);
		Guilds.Instance.OnGetGuildPostsReceived  -= HandleNewGetGuildPostsReceived;
		if (hasError)
		{			
			return;
		}

		if (operationResult.ErrorCode == ErrorCodes.NoError)
		{
			// New posts go to their own array and are not merged into recieved_guild_posts here.
			recieved_new_guild_posts = new GuildMessageData[0];
			if (dataCount > 0)
			{
				recieved_new_guild_posts = MyUtil.BytesToObject<GuildMessageData[]>(result_data, true, false, "guild_posts");		
			}

			guildPostsUpdatedDate = UserDataStorage.serverNowTime;
			HasNewGuildPostsRecieved = true;
		}	
	}

	//---------------------------------------------------------------------------
	public static void SendGuildLevelCompleted(MapLevelDataObscured map_level)
    {//finish level in guild
		// The revision is raised before the local rewards and the request, as SendBuy does.
		Account.Instance.HiddenRevision++;
    	// The level is sent in its short string form.
    	string level_name = map_level.ToShortString();

		// Contribution is added for every completed level, influence only while the player is in a
		// guild; both happen before sending and stay whatever the answer.
		UserDataStorage.Contribution       += Constants.guild_contribution_raids_rate;
		if (AllGuildInfo.PlayerInGuild())
		{
			AllGuildInfo.GetPlayerGuild(false).influence += Constants.guild_influence_raids_rate;
		}

    	Guilds.Instance.OnSendGuildLevelCompletedReceived += HandleOnSendGuildLevelCompletedReceived;
    	Guilds.Instance.SendGuildLevelCompleted(level_name);
    }

    private static void HandleOnSendGuildLevelCompletedReceived(GSErrorDescription operationResult)
    {
		bool hasError = CheckForErrorRecieved(operationResult, "HandleOnSendGuildLevelCompletedReceived", true);
		Guilds.Instance.OnSendGuildLevelCompletedReceived -= HandleOnSendGuildLevelCompletedReceived;
		if (hasError)
		{			
			return;
		}
		
		// Logging only; nothing local depends on this answer.
		Debug.Log("HandleOnSendGuildLevelCompletedReceived " + operationResult.ErrorCode + ", Message: " + operationResult.Message);
    }

    //---------------------------------------------------------------------------
    public static void GetGuildLevelsCompleted()
    {
    	Guilds.Instance.OnGetGuildLevelsCompletedReceived += HandleOnGetGuildLevelsCompletedReceived;
    	Guilds.Instance.GetGuildLevelsCompleted();
    }

    private static void HandleOnGetGuildLevelsCompletedReceived(GSErrorDescription operationResult, int dataCount, byte[] json_data)
    {
    	bool hasError = CheckForErrorRecieved(operationResult, "HandleOnGetGuildLevelsCompletedReceived", true);
		Guilds.Instance.OnGetGuildLevelsCompletedReceived -= HandleOnGetGuildLevelsCompletedReceived;
		if (hasError)
		{			
			return;
		}
		// Starts empty so that no data, or a code other than NoError that the helper did not flag,
		// still calls UpdateGuildLevels with an empty array rather than null.
		GuildLevelInfo[] info = new GuildLevelInfo[0];
		if (operationResult.ErrorCode == ErrorCodes.NoError)
		{
			if (dataCount > 0)
			{
				info = MyUtil.BytesToObject<GuildLevelInfo[]>(json_data, true, false, "levels_completed");		
			}
		}
		else
		{
			Debug.LogError("HandleOnGetGuildLevelsCompletedReceived " + operationResult.ErrorCode + ", Message: " + operationResult.Message);
		}

		AllGuildInfo.UpdateGuildLevels(info);
    }
	#endregion

}
