/*
 * Keeps a client-side cache of the player's guild state: their own membership record, their guild,
 * the lists of guilds to join and the guild ranking, members, join requests, recruits, wars, guild
 * levels, castle and boss raids. The lifecycle methods (InitAllInfo, OnCreatedGuild,
 * OnEnteredGuild, OnLeaveGuild, OnDropGuild, OnChangeMyMemberRank, OnUpdateGuild) clear some
 * readiness flags, mark at most one pending notification and call JalviRo fetches. The public
 * Update methods take the fetched data, store it, set their flag and call CheckForAllReady. Once
 * eight flags hold, CheckForAllReady sets GuildInfoReady and raises one JalviRo notification.
 * UpdatePlayerGuildInfo decides, from membership and rank, which further fetches to start and
 * which lists to fill with empty data itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The list fields start null, except Guild_Levels. Any lookup that loops over one of them needs
/// that list's Update method to have run first.
/// </summary>
public class GuildInfoCashed
{
	/// <summary>
	/// Starts empty rather than null, so GetGuildLevelCompletedTimes and SetGuildLevelCompleted can
	/// loop over it before any levels have been fetched.
	/// </summary>
	List<GuildLevelInfo> Guild_Levels = new List<GuildLevelInfo>();
	/// <summary>
	/// Written only by UpdateGuildCastle. ResetGuild clears GuildCastleInited but leaves the old
	/// GuildCastle value in place.
	/// </summary>
	public GuildCastleSaveData GuildCastle;
	public bool GuildCastleInited = false;

	/// <summary>
	/// Guilds the player can join, kept in SortGuildsInAssortment order. SetGuildHasInvite removes
	/// an entry when its invite is cleared.
	/// </summary>
	List<GuildInfoData> Guilds_Assortment;

	/// <summary>
	/// Kept in ascending position order. Unranked guilds get positions assigned in
	/// UpdateGuildsRating.
	/// </summary>
	List<GuildInfoData> Guilds_Rating;

	List<GuildMemberData> Guild_Members;

	GuildPlayerInfo playerGuildInfo;

	GuildInfoData playerGuild;

	/// <summary>
	/// Neither request list has a readiness flag, so CheckForAllReady never waits for them.
	/// </summary>
	List<GuildRequestInfo> fromGuildRequests;
	List<GuildRequestInfo> fromPlayerRequests;

	/// <summary>
	/// Holds at most one request per profile id; UpdateGuildMemberRequests drops later duplicates.
	/// </summary>
	List<MemberRequestInfo> Member_Requests;

	List<RequestProfile> Member_Recruits;

	List<GuildWarData> Guild_Wars;

    private GuildBossRaidData BossRaid;
    private GuildBossRaidData CompletedBossRaid;

	/// <summary>
	/// CheckForAllReady needs all eight of these flags true, with GuildWarsInited read through
	/// GuildWarsReady.
	/// </summary>
	bool GuildPlayerInfoInited = false;
	bool GuildsAssortmentInited = false;
	bool GuildsRatingInited = false;
	bool GuildMembersInited = false;
	bool PlayerGuildInied = false;

	bool MemberRequestsInited = false;
	bool MemberRecruitsInited = false;

	bool GuildWarsInited = false;

	/// <summary>
	/// Pending notifications. CheckForAllReady checks them in a fixed order and clears and fires
	/// only the first one it finds set.
	/// </summary>
	bool WaitingOnUpdateGuild = false;
	bool WaitingOnEnteredGuild = false;
	bool WaitingOnCreatedGuild = false;

	bool WaitingOnLeaveGuild = false;
	bool WaitingOnDropGuild = false;
	bool WaitingOnChangeRank = false;

	/// <summary>
	/// Non-null while a guild PvP match is running. UpdateGuildPointsAfterPvP and
	/// GetRewardForGuildMatch read its opponent.
	/// </summary>
	PVPMatch guildWarMatch = null;

	/// <summary>
	/// Set by InitAllInfo; nothing in this class clears it.
	/// </summary>
	public bool InitStarted = false;

	/// <summary>
	/// Only CheckForAllReady sets this true. Each Update method calls CheckForAllReady only while
	/// it is false, so once it is true, later updates raise no ready notification until a lifecycle
	/// method sets it false again.
	/// </summary>
	public bool GuildInfoReady
	{
		get;
		private set;
	}

	/// <summary>
	/// Starts a full reload. It clears the eight flags and most pending notifications, drops any
	/// guild match, then fetches the player's guild record. UpdatePlayerGuildInfo, which takes that
	/// record, starts the remaining fetches.
	/// </summary>
	public void InitAllInfo()
	{
		GuildPlayerInfoInited = GuildsAssortmentInited = GuildsRatingInited = GuildMembersInited = PlayerGuildInied = MemberRequestsInited = MemberRecruitsInited = GuildWarsInited = false;
		WaitingOnUpdateGuild = false;
		WaitingOnLeaveGuild = false;
		WaitingOnCreatedGuild = false;
		WaitingOnEnteredGuild = false;
		WaitingOnChangeRank = false;
		guildWarMatch = null;
		InitStarted = true;
		JalviRo.GetGuildInfo();
	}

	public void OnCreatedGuild()
	{
		// A guild that was just created has no requests, recruits or wars. Those three flags are
		// set true at once and their data emptied, so the ready check waits only for the player
		// record, members and rating.
		GuildPlayerInfoInited = GuildMembersInited = GuildsRatingInited = false;
		GuildInfoReady = false;
		MemberRequestsInited = true;
		MemberRecruitsInited = true;
		GuildWarsInited = true;
		fromPlayerRequests = null;
		Member_Requests = null;
		Member_Recruits = null;
		Guild_Wars = new List<GuildWarData>();
		Guild_Levels = new List<GuildLevelInfo>();


		WaitingOnEnteredGuild = false;
		// Makes the ready pass call RecieveCreatedGuild instead of the generic ready notification.
		WaitingOnCreatedGuild = true;

		// The castle and map sector are refreshed along with the guild info because the player's
		// guild has changed.
		JalviRo.GetGuildInfo();
		JalviRo.GetGuildCastle();
		MapManager.instance.updateCastleSector();
    }

	public void UpdateGuildCastle(GuildCastleSaveData curData)
	{
		// The castle data is stored before the three MapManager setters run.
		GuildCastle = curData;
		GuildCastleInited = true;
		MapManager.setCurrentCollectState ();
		MapManager.setCurrentTowersName ();
		MapManager.setCurrentLockState ();
	}

	public void OnEnteredGuild()
	{
		// Unlike a new guild, an existing one may already have wars. GuildWarsInited is therefore
		// cleared so the ready pass waits for the war fetch.
		GuildPlayerInfoInited = GuildMembersInited = PlayerGuildInied  = GuildsRatingInited = false;
		MemberRequestsInited = true;
		MemberRecruitsInited = true;
		GuildInfoReady = false;

		GuildWarsInited = false;

		// Records the join time from server time; leaving or being dropped resets it to
		// DateTime.MinValue.
		UserDataStorage.EnterInNewGuild = UserDataStorage.serverNowTime;

		fromPlayerRequests = null;
		Member_Requests = null;
		Member_Recruits = null;

		WaitingOnEnteredGuild = true;
		WaitingOnCreatedGuild = false;

		JalviRo.GetGuildInfo();
		JalviRo.GetGuildCastle();
		MapManager.instance.updateCastleSector();

	}

	public void OnLeaveGuild()
	{
		// ResetGuild already starts the guild info fetch. The pending flag then makes the ready
		// pass call RecieveLeavedGuild.
		ResetGuild();
		WaitingOnLeaveGuild = true;
		UserDataStorage.EnterInNewGuild = new DateTime();
    }

	public void OnDropGuild()
	{
		WaitingOnDropGuild = true;
		ResetGuild();
		UserDataStorage.EnterInNewGuild = new DateTime();
	}

	/// <summary>
	/// Clears everything tied to the old guild. Requests and recruits are marked ready because a
	/// player outside a guild has none. The not-in-guild branch of UpdatePlayerGuildInfo fills the
	/// rest with empty data.
	/// </summary>
	void ResetGuild()
	{
		GuildCastleInited = false;

		GuildPlayerInfoInited = GuildsAssortmentInited = false;
		MemberRequestsInited = true;
		MemberRecruitsInited = true;
		GuildInfoReady = false;
		fromGuildRequests = null;
		fromPlayerRequests = null;
		Guild_Members = null;
		playerGuildInfo = null;
		playerGuild = null;

		Member_Requests = null;
		Member_Recruits = null;

		JalviRo.GetGuildInfo();
	}

	public void OnChangeMyMemberRank(GuildMemberData changedMember)
	{
		// Requires playerGuildInfo to be set. The new rank is copied locally before the reload so
		// that rank checks already see it.
		playerGuildInfo.rank = changedMember.rank;
		WaitingOnChangeRank = true;

		// Whether requests and recruits are fetched depends on rank (GM and OFFICER only), so both
		// must be reloaded.
		MemberRecruitsInited = false;
		MemberRequestsInited = false;

		GuildInfoReady = false;

		JalviRo.GetGuildInfo();
	}

	public void OnUpdateGuild()
	{
		// Full refresh like InitAllInfo, but it also resets GuildInfoReady so the ready pass runs
		// and calls RecieveGuildUpdatedReady. The assortment flag is kept.
		GuildPlayerInfoInited = GuildsRatingInited = GuildMembersInited = PlayerGuildInied = MemberRequestsInited = MemberRecruitsInited = GuildWarsInited = false;
		GuildInfoReady = false;
		WaitingOnLeaveGuild = false;
		WaitingOnDropGuild = false;
		WaitingOnCreatedGuild = false;
		WaitingOnEnteredGuild = false;
		WaitingOnChangeRank = false;
		guildWarMatch = null;
		WaitingOnUpdateGuild = true;
		JalviRo.GetGuildInfo();
	}

	public void CheckForGuildInfoChanged(GuildPlayerInfo _player_guild_info)
	{
		// Only compares the rank and does not store the incoming record. With nothing cached yet,
		// no signal is raised.
		if (playerGuildInfo != null)
			if (playerGuildInfo.rank != _player_guild_info.rank)
			{
				JalviRo.RecieveMustUpdateGuild();
			}
	}

	/// <summary>
	/// The incoming record is stored and flagged first, so PlayerInGuild and the rank checks below
	/// use the new value.
	/// </summary>
	public void UpdatePlayerGuildInfo(GuildPlayerInfo _player_guild_info)
	{
		playerGuildInfo = _player_guild_info;

		GuildPlayerInfoInited = true;

		if (PlayerInGuild())
		{
			UserDataStorage.achievements.GuildStatus = playerGuildInfo.rank.ToString();
			UserDataStorage.achievements.GuildStatusInt = (int)playerGuildInfo.rank;
			UserDataStorage.achievements.GuildDonated = playerGuildInfo.gems;
			UserDataStorage.achievements.GuildWarPoints = playerGuildInfo.points;

			// Only GM and OFFICER fetch requests and recruits. Other ranks get empty lists at
			// once, which sets both flags true without a server round trip.
			if (playerGuildInfo.rank == PlayerGuildRank.GM || playerGuildInfo.rank == PlayerGuildRank.OFFICER)
			{
				JalviRo.GetGuildMemberRequests();
				JalviRo.GetGuildRecruits();
			}
			else
			{
				UpdateGuildMemberRequests(null);
				UpdateGuildMemberRecruits(null);
			}

			// A member has no use for the list of guilds to join, so it is emptied unless it was
			// already loaded.
			if (!GuildsAssortmentInited)
			{
				UpdateGuildsAssortment(null);
			}

			JalviRo.GetGuildMembers();
			JalviRo.GetPlayerGuildSummary();
			JalviRo.GetGuildWars();
			JalviRo.GetGuildLevelsCompleted();
			JalviRo.GetActiveBossRaid();
        }
		else
		{
			UserDataStorage.achievements.GuildStatus = string.Empty;
			UserDataStorage.achievements.GuildStatusInt = 0;
			UserDataStorage.achievements.GuildDonated = 0;
            UserDataStorage.achievements.GuildWarPoints = 0;
            UserDataStorage.ResetBossRaids();
            UpdateGuildMemberRequests(null);
			UpdateGuildMemberRecruits(null);
			UpdateGuildMembers(null);
			UpdatePlayerGuild(null, false);
			GuildWarsInited = true;
			UpdateGuildLevels(null);
			// The list of guilds to join is fetched only for players outside a guild.
			JalviRo.GetGuildsAssortment();
		}

		// The ranking is fetched in both branches.
		JalviRo.GetGuildsRating();

		if (!GuildInfoReady)
			CheckForAllReady();
	}

	/// <summary>
	/// Like the other Get methods with an update flag, it starts a fetch when update is true and
	/// then returns whatever the field holds when the call returns.
	/// </summary>
	public GuildPlayerInfo GetGuildPlayerInfo(bool update = true)
	{
		if (update)
		{
			JalviRo.GetGuildInfo();
		}
		return playerGuildInfo;
	}

	public void OnChangeMemberRank(GuildMemberData changedMember)
	{
		// There is no break, so every entry with the matching id is replaced.
		for (int i = 0; i < Guild_Members.Count; i++)
		{
			GuildMemberData curMember = Guild_Members[i];
			if (curMember.id == changedMember.id)
			{
				Guild_Members[i] = changedMember;
			}
		}

		JalviRo.RecieveMemberChanged();
	}

	public void OnNewMember(GuildMemberData changedMember)
	{
		// Requires Member_Requests and Guild_Members to be non-null. Only the first request with
		// the new member's profile id is removed.
		for (int i = 0; i < Member_Requests.Count; i++)
		{
			if (Member_Requests[i].member_request.profile_id == changedMember.profile_id)
			{
				Member_Requests.RemoveAt(i);
				break;
			}
		}
		Guild_Members.Add(changedMember);
		JalviRo.RecieveMemberChanged();
	}

	public void SetGuildHasInvite(int guild_id, bool has_invite)
	{
		int index = -1;
		for (int i = 0; i < Guilds_Assortment.Count; i++)
		{
			GuildInfoData curGuild = Guilds_Assortment[i];
			if (curGuild.id == guild_id)
			{
				curGuild.HasInvite = has_invite;
				index = i;
				break;
			}
		}

		// Clearing an invite removes the guild from the list. Setting one only marks the entry,
		// and the list is not re-sorted.
		if (!has_invite && index != -1)
		{
			Guilds_Assortment.RemoveAt(index);
		}
	}

	public void SetGuildHasRequest(int guild_id, bool has_request)
	{
		foreach (GuildInfoData curGuild in Guilds_Assortment)
		{
			if (curGuild.id == guild_id)
			{
				curGuild.HasRequest = has_request;
				break;
			}
		}
	}

	/// <summary>
	/// First step of a two-step removal: the request is marked here, and OnDeclineRequest removes
	/// it later.
	/// </summary>
	public void SetRequestWaitingForDecline(int request_id)
	{
		for (int i = 0; i < Member_Requests.Count; i++)
		{
			if (Member_Requests[i].member_request.id == request_id)
			{
				Member_Requests[i].waitingForRemove = true;
				break;
			}
		}
	}

	/// <summary>
	/// Marks the recruit. OnInviteSent then removes it on success or clears the mark on failure.
	/// </summary>
	public void SetRecruitWaitingForInvite(string profile_id)
	{
		for (int i = 0; i < Member_Recruits.Count; i++)
		{
			if (Member_Recruits[i].profile_id == profile_id)
			{
				Member_Recruits[i].waitingForInvite = true;
				break;
			}
		}
	}

	public void OnDeclineRequest()
	{
		// Removes only the first marked request. If several are marked, each call removes one of
		// them.
		for (int i = 0; i < Member_Requests.Count; i++)
		{
			if (Member_Requests[i].waitingForRemove)
			{
				Member_Requests.RemoveAt(i);
				break;
			}
		}
		JalviRo.RecieveMemberChanged();
	}

	/// <summary>
	/// Marks the member; OnExcludeMember later removes the first marked entry.
	/// </summary>
	public void SetMemberWaitingForExclude(int member_id)
	{
		for (int i = 0; i < Guild_Members.Count; i++)
		{
			if (Guild_Members[i].id == member_id)
			{
				Guild_Members[i].waitingForRemove = true;
				break;
			}
		}
	}

	public void OnInviteSent(bool success)
	{
		for (int i = 0; i < Member_Recruits.Count; i++)
		{
			if (Member_Recruits[i].waitingForInvite)
			{
				if(success)
					Member_Recruits.RemoveAt(i);
				else
					Member_Recruits[i].waitingForInvite = false;
				break;
			}
		}
		JalviRo.RecieveMemberChanged();
	}

	public void OnExcludeMember()
	{
		for (int i = 0; i < Guild_Members.Count; i++)
		{
			if (Guild_Members[i].waitingForRemove)
			{
				Guild_Members.RemoveAt(i);
				break;
			}
		}
		JalviRo.RecieveMemberChanged();
	}

	public void OnStartGuildWar()
	{
		// GuildInfoReady is not cleared, so the war fetch refreshes the list without raising a
		// ready notification.
		GuildWarsInited = false;
		JalviRo.GetGuildWars();
    }

	public void OnEndGuildWar()
	{
		// Iterates backwards so RemoveAt does not shift unvisited entries and skip one.
		for (int i = Guild_Wars.Count - 1; i > -1; i--)
		{
			if (Guild_Wars[i].isExpired)
			{
				Guild_Wars.RemoveAt(i);
			}
		}
		JalviRo.RecieveGuildWars();
	}

	public void RecieveStartGuildPvPMatch(PVPMatch match)
	{
		guildWarMatch = match;
		JalviRo.RecieveGuildWarMatch();
	}

	/// <summary>
	/// Only logs the result; the match stays in guildWarMatch until DeletePvPMatch.
	/// </summary>
	public void RecieveFinishGuildPvPMatch(bool finished)
	{
		Debug.Log("RecieveFinishGuildPvPMatch finished: " + finished);
	}

	public PVPMatch GetGuildMatch()
	{
		return guildWarMatch;
	}

	public bool InGuildMatch()
	{
		return guildWarMatch!= null;
	}

	public bool InFreeGuildMatch()
	{
		return guildWarMatch != null && guildWarMatch.freeGuildPvP;
	}

	public void DeletePvPMatch()
	{
		guildWarMatch = null;
	}

	public bool PlayerInGuild()
	{
		// False when no record has arrived yet or when the rank is None.
		return playerGuildInfo != null && playerGuildInfo.rank != PlayerGuildRank.None;
	}

	/// <summary>
	/// Rank ladder: GM, OFFICER and SERGEANT may attack; HasRankToSeeOfficerChat allows GM and
	/// OFFICER; HasRankToStartBossRaid allows GM only; any member may use the guild shop.
	/// </summary>
	public bool HasRankToAttackGuilds()
	{
		return PlayerInGuild() && (playerGuildInfo.rank == PlayerGuildRank.GM || playerGuildInfo.rank == PlayerGuildRank.OFFICER || playerGuildInfo.rank == PlayerGuildRank.SERGEANT);
	}

	public bool HasRankToSeeOfficerChat()
	{
		return PlayerInGuild() && (playerGuildInfo.rank == PlayerGuildRank.GM || playerGuildInfo.rank == PlayerGuildRank.OFFICER);
	}

	public bool HasRankToStartBossRaid()
	{
		return PlayerInGuild() && playerGuildInfo.rank == PlayerGuildRank.GM;
	}

	public bool HasRightToBuyInGuildShop()
	{
		return PlayerInGuild();
	}

	public bool MustBuyForOwnGems()
	{
		// True only for MEMBER and SERGEANT. GM, OFFICER and players outside a guild (None) get
		// false.
		return GetPlayerGuildRank() == PlayerGuildRank.MEMBER || GetPlayerGuildRank() == PlayerGuildRank.SERGEANT;
	}

	public string getPlayerGuildName()
	{
		// Requires playerGuild to be non-null.
		return playerGuild.name;
	}

	public string getPlayerGuildLvl()
	{
		// Requires playerGuild to be non-null. Level 0 gives an empty string; level 3 gives
		// "[grade_3]".
		return playerGuild.level == 0 ? string.Empty : "[grade_" + playerGuild.level + "]";
	}

	public void UpdatePlayerGuild(GuildInfoData player_guild, bool check_for_exclude = true)
	{
		// If a guild was cached and null now arrives, an error window is shown and an exception is
		// thrown. playerGuild stays unchanged and PlayerGuildInied is not set.
		if(check_for_exclude)
			if (playerGuild != null && player_guild == null)
			{
				JalviRo.GSErrorDescription desc = JalviRo.GSErrorDescription.GetGuildErrorDescription();
				JalviRo.HasErrorToShowInPictWindow(desc);
				throw new Exception("You got sacked from your guild, you looser!");
			}
		playerGuild = player_guild;
		if(player_guild != null)
		{
			UserDataStorage.achievements.GuildName = playerGuild.name;
			UserDataStorage.achievements.GuildBadge = playerGuild.badge;
			// Converts the 0-based position to a 1-based place: position 0 becomes place 1.
			UserDataStorage.achievements.GuildPlace = playerGuild.position + 1;
			UserDataStorage.achievements.isOpenGuild = playerGuild.AutoAccept;

			// Each war is stamped with the player's guild id. UpdateGuildWars does the same when
			// wars arrive after the guild.
			if (Guild_Wars != null)
			{
				foreach (GuildWarData curWar in Guild_Wars)
				{
					curWar.cur_guild_id = playerGuild.id;
				}
			}
        }
		else
		{
			UserDataStorage.achievements.GuildName = string.Empty;
			UserDataStorage.achievements.GuildBadge = string.Empty;
			UserDataStorage.achievements.GuildPlace = 0;
			UserDataStorage.achievements.isOpenGuild = false;
        }
		PlayerGuildInied = true;
		if(!GuildInfoReady)
			CheckForAllReady();
	}

	public GuildInfoData GetPlayerGuild(bool update = true)
	{
		if(update)
		{
			JalviRo.GetPlayerGuildSummary();
		}
		return playerGuild;
	}

	public void UpdateGuildsAssortment(GuildInfoData[] guilds)
	{
		// A null array becomes an empty list, so Guilds_Assortment is always non-null after this
		// call.
		if (guilds != null)
		{
			Guilds_Assortment = new List<GuildInfoData>(guilds);
		}else
		{
			Guilds_Assortment = new List<GuildInfoData>();
		}

		Guilds_Assortment.Sort(SortGuildsInAssortment);

		GuildsAssortmentInited = true;
		if (!GuildInfoReady)
			CheckForAllReady();
		// The window is told only while it is shown and once the guild is known or the player is
		// outside a guild.
		if (GuildWindow.IsInstantiatedAndShown() && (playerGuild != null || !PlayerInGuild()))
			GuildWindow.instance.RecieveGuildsChanged();
	}

	public List<GuildInfoData> GetGuildsAssortment(bool update = true)
	{
		if(update)
		{
			JalviRo.GetGuildsAssortment();
		}
		return Guilds_Assortment;
	}

	public void UpdateGuildsRating(GuildInfoData[] guilds, int total_count)
	{
		// guilds must not be null, because the List constructor throws on null.
		Guilds_Rating = new List<GuildInfoData>(guilds);
		int added = 1;
		foreach (GuildInfoData guild in Guilds_Rating)
		{
			// Unranked guilds (position -1) are placed at the bottom in array order. With
			// total_count 100 and two unranked guilds, they get 99 and 98.
			if (guild.position == -1)
			{
				guild.position = total_count - added;
				added++;
			}
		}

		Guilds_Rating.Sort(SortGuildsInRating);

		GuildsRatingInited = true;
		if (!GuildInfoReady)
			CheckForAllReady();
		if (GuildWindow.IsInstantiatedAndShown() && (playerGuild != null || !PlayerInGuild()))
			GuildWindow.instance.RecieveGuildsChanged();
	}

	public List<GuildInfoData> GetGuildsRating(bool update = true)
	{
		if(update)
		{
			JalviRo.GetGuildsRating();
		}
		return Guilds_Rating;
	}

	public void UpdateGuildMembers(GuildMemberData[] members)
	{
		// A null array leaves an empty list rather than null.
		Guild_Members = new List<GuildMemberData>();
		if (members != null)
		{
			Guild_Members = new List<GuildMemberData>(members);
		}

		GuildMembersInited = true;
		if (!GuildInfoReady)
			CheckForAllReady();
	}

	public List<GuildMemberData> GetGuildMembers(bool update = true)
	{
		if(update)
		{
			JalviRo.GetGuildMembers();
		}
		return Guild_Members;
	}

	public PlayerGuildRank GetPlayerGuildRank()
	{
		PlayerGuildRank result = PlayerGuildRank.None;
		if(PlayerInGuild())
		{
			result = playerGuildInfo.rank;
		}
		return result;
	}

	public void UpdateFromGuildRequests(GuildRequestInfo[] requests_arr)
	{
		// The array must not be null, because the List constructor throws on null.
		fromGuildRequests = new List<GuildRequestInfo>(requests_arr);
	}

	public List<GuildRequestInfo> GetFromGuildRequests(bool update = true)
	{
		if(update)
		{
			JalviRo.GetMemberRequestsForPlayer();
		}
		return fromGuildRequests;
	}

	public GuildRequestInfo GetRequestFromGuildToPlayer(int guild_id)
	{
		// Find returns null when no request comes from that guild.
		GuildRequestInfo result = fromGuildRequests.Find(
			delegate(GuildRequestInfo obj)
			{
				return obj.guild_id == guild_id;
			});
		return result;
	}

	public void UpdateFromPlayerRequests(GuildRequestInfo[] requests_arr)
	{
		fromPlayerRequests = new List<GuildRequestInfo>(requests_arr);
	}

	public List<GuildRequestInfo> GetFromPlayerRequests(bool update = true)
	{
		if(update)
		{
			JalviRo.GetMemberRequestsForGuild();
		}
		return fromPlayerRequests;
	}

	public GuildRequestInfo GetRequestFromPlayerToGuild(string account_id)
	{
		// Find returns null when this profile has no request.
		GuildRequestInfo result = fromPlayerRequests.Find(
			delegate(GuildRequestInfo obj)
			{
				return obj.profile_id == account_id;
			});
		return result;
	}

	public void UpdateGuildMemberRequests(MemberRequestInfo[] member_requests)
	{
		Member_Requests = new List<MemberRequestInfo>();

		if (member_requests != null)
		{
			// Duplicate check by profile id keeps the first occurrence. Ids A, B, A keep the first
			// A and B.
			for(int i = 0; i < member_requests.Length; i++)
			{
				MemberRequestInfo curRequest = member_requests[i];
				bool inList = Member_Requests.Find(
					delegate(MemberRequestInfo x)
					{
						return x.profile.profile_id == curRequest.profile.profile_id;
					}) != null;

				if (!inList)
				{
					Member_Requests.Add(curRequest);
				}
			}
		}

		MemberRequestsInited = true;
		if (!GuildInfoReady)
			CheckForAllReady();
	}

	public List<MemberRequestInfo> GetGuildMemberRequests(bool update = true)
	{
		if(update)
		{
			JalviRo.GetGuildMemberRequests();
		}
		return Member_Requests;
	}

	public void UpdateGuildMemberRecruits(RequestProfile[] member_recruits)
	{
		Member_Recruits = new List<RequestProfile>();

		if (member_recruits != null)
		{
			Member_Recruits.AddRange(member_recruits);
		}

		MemberRecruitsInited = true;
		if (!GuildInfoReady)
			CheckForAllReady();
	}

	public List<RequestProfile> GetGuildMemberRecruits(bool update = true)
	{
		if(update)
		{
			JalviRo.GetGuildRecruits();
		}
		return Member_Recruits;
	}

	/// <summary>
	/// Sets no readiness flag; guild levels are not part of CheckForAllReady.
	/// </summary>
	public void UpdateGuildLevels(GuildLevelInfo[] guild_levels)
	{
		Guild_Levels = new List<GuildLevelInfo>();

		if(guild_levels != null && guild_levels.Length > 0)
		{
			Guild_Levels.AddRange(guild_levels);
		}
	}

	public List<GuildLevelInfo> GetGuildLevels(bool update = true)
	{
		if (update)
		{
			// Outside a guild, no fetch is made; an error is logged and the cached list is
			// returned.
			if (PlayerInGuild())
			{
				JalviRo.GetGuildLevelsCompleted();
			}
			else
			{
				Debug.LogError("GetGuildLevels. Player Not In Guild");
			}
		}
		return Guild_Levels;
	}

	public void SetGuildLevelCompleted(MapLevelDataObscured map_level)
	{
		if (!PlayerInGuild())
		{
			Debug.LogError("SetGuildLevelCompleted. Player Not In Guild");
			return;
		}

		if (map_level.currentSectorType != SectorTypeEnum.GuildSector)
		{
			Debug.LogError("SetGuildLevelCompleted. " + map_level.ToShortString() + " is not guild level");
			return;
		}

		bool levelAdded = false;
		// The local count is updated before the server call, so GetGuildLevelCompletedTimes
		// reflects the completion at once.
		foreach(GuildLevelInfo guildLevel in Guild_Levels)
		{
			if(guildLevel.GetMapLevel() == map_level)
			{
				guildLevel.count++;
				levelAdded = true;
				break;
			}
		}

		if(!levelAdded)
		{
			GuildLevelInfo newGuildLevel = new GuildLevelInfo(map_level);
			Guild_Levels.Add(newGuildLevel);
		}

		JalviRo.SendGuildLevelCompleted(map_level);
	}

	public int GetGuildId()
	{
		// Returns 0 when no guild is cached.
		int id = 0;
		if(playerGuild != null)
		{
			id = playerGuild.id;
		}
		return id;
	}

	public int GetGuildLevelCompletedTimes(MapLevelDataObscured map_level)
	{
		// Returns 0 for a level with no entry.
		int completedTimes = 0;
		foreach (GuildLevelInfo guildLevel in Guild_Levels)
		{
			if (guildLevel.GetMapLevel() == map_level)
			{
				completedTimes = guildLevel.count;
				break;
			}
		}
		return completedTimes;
	}

	public void UpdateGuildWars(GuildWarData[] guild_wars, bool check_for_expired = true)
	{
		Guild_Wars = new List<GuildWarData>();
		if (guild_wars != null)
		{
			Guild_Wars.AddRange(guild_wars);
		}

		// The ready check runs before the wars are stamped, checked for expiry and sorted.
		GuildWarsInited = true;
		if (!GuildInfoReady)
			CheckForAllReady();

		if (playerGuild != null)
		{
			foreach (GuildWarData curWar in Guild_Wars)
			{
				curWar.cur_guild_id = playerGuild.id;
			}
		}

		// The update from OnEndGuildWar-style refreshes can skip the expiry check by passing
		// false.
		if (check_for_expired)
			UserDataStorage.CheckForExpiredGuildWars(Guild_Wars);

		Guild_Wars.Sort(SortGuildWarsByMaxVictories);
		JalviRo.RecieveGuildWars();
	}

	static int SortGuildWarsByMaxVictories(GuildWarData g1, GuildWarData g2)
	{
		// The negated comparison sorts in descending order: max_victories 5, 2, 9 become 9, 5, 2.
		return -g1.max_victories.CompareTo(g2.max_victories);
	}

	public List<GuildWarData> GetGuildWars(bool update = true)
	{
		if (update)
		{
			JalviRo.GetGuildWars();
		}
		return Guild_Wars;
	}

	/// <summary>
	/// Throws when the war is missing, unlike GetGuildWar, which returns null.
	/// </summary>
	public int GetCurGuildWarIndex(GuildWarData guildWar)
	{
		for (int i = 0; i < Guild_Wars.Count; i++)
		{
			if (Guild_Wars[i].id == guildWar.id)
			{
				return i;
			}
		}

		throw new Exception("GetCurGuildWarIndex. " + guildWar.id + " not in Guild_Wars");
	}

	public int GetCurGuildWarIndex(int guildWarId)
	{
		for (int i = 0; i < Guild_Wars.Count; i++)
		{
			if (Guild_Wars[i].id == guildWarId)
			{
				return i;
			}
		}

		throw new Exception("GetCurGuildWarIndex. " + guildWarId + " not in Guild_Wars");
	}

	public GuildWarData GetCurGuildWar(int guildWarId)
	{
		for (int i = 0; i < Guild_Wars.Count; i++)
		{
			if (Guild_Wars[i].id == guildWarId)
			{
				return Guild_Wars[i];
			}
		}

		// Throws with the same message as GetCurGuildWarIndex when the id is missing.
		throw new Exception("GetCurGuildWarIndex. " + guildWarId + " not in Guild_Wars");
	}

	public List<GuildWarData> GetAttackGuildWars(bool update = true)
	{
		if (update)
		{
			JalviRo.GetGuildWars();
		}
		// The attack and defence lists are split by IsAttackWar, so together they cover Guild_Wars
		// with no overlap.
		List<GuildWarData> attackWars = Guild_Wars.FindAll(
			delegate(GuildWarData w)
			{
				return w.IsAttackWar();
			}
			);
		return attackWars;
	}

	public List<GuildWarData> GetDefenceGuildWars(bool update = true)
	{
		if (update)
		{
			JalviRo.GetGuildWars();
		}
		List<GuildWarData> defenceWars = Guild_Wars.FindAll(
			delegate(GuildWarData w)
			{
				return !w.IsAttackWar();
			}
			);
		return defenceWars;
	}

	public GuildWarData GetGuildWar(int war_id)
	{
		GuildWarData result = Guild_Wars.Find(
			delegate(GuildWarData w)
			{
				return w.id == war_id;
			});
		return result;
	}

	public bool HasAttackWar(int guild_id)
	{
		bool result = false;
		if(Guild_Wars != null && Guild_Wars.Count > 0)
		{
			foreach(GuildWarData war in Guild_Wars)
			{
				// Matches only wars in which the given guild is the defender.
				if(war.defend_guild.id == guild_id)
				{
					result = true;
					break;
				}
			}
		}
		return result;
	}

	public bool HasGuildWar(int guild_id)
	{
		bool result = false;
		if (Guild_Wars != null && Guild_Wars.Count > 0)
		{
			foreach (GuildWarData war in Guild_Wars)
			{
				// Matches wars on either side.
				if (war.defend_guild.id == guild_id || war.attack_guild.id == guild_id)
				{
					result = true;
					break;
				}
			}
		}
		return result;
	}

	public bool CanAttackGuild(GuildInfoData guild)
	{
		if (HasAttackWar(guild.id))
			return false;

		if (!guild.HasFreeDefenceSlot)
			return false;

		if (!HasFreeAttackSlot())
			return false;

		if (guild.id == playerGuild.id)
			return false;

		if (!NextAttackUnlocked())
			return false;

		if (!CanAttackGuildLevelDiff(guild, playerGuild))
			return false;

		if (!CanAttackGuildWithZeroLevel(playerGuild, guild))
			return false;

		return true;
	}

	public bool AttackUnlocked(int attack_number)
	{
		// GuildsDataHelper gives the guild level needed for the attack with this ordinal number.
		int requireLevel = GuildsDataHelper.GetGuildLevelForAttack(attack_number);
		bool unlocked = playerGuild.level >= requireLevel;
		return unlocked;
	}

	public int AttackWarsCount()
	{
		return GetAttackGuildWars(false).Count;
	}

	public bool NextAttackUnlocked()
	{
		// With two attack wars running, this checks the level needed for attack number 3.
		int attackWarsCount = GetAttackGuildWars(false).Count;
		return AttackUnlocked(attackWarsCount + 1);
	}

	public int GuildLevelForNextAttack()
	{
		int attackWarsCount = AttackWarsCount() + 1;
		int requireLevel = GuildsDataHelper.GetGuildLevelForAttack(attackWarsCount);
		return requireLevel;
	}

	public bool HasFreeAttackSlot()
	{
		int total_attacks = GetAttackGuildWars(false).Count;
		return total_attacks < Constants.MAX_ATTACK_WARS;
	}

	public int GetPriceForAttackNextGuild()
	{
		int total_attacks = GetAttackGuildWars(false).Count;
		return GetPriceForAttackGuild(total_attacks);
	}

	public int GetPriceForAttackGuild(int cur_attacks_count)
	{
		int attackWarsCount = cur_attacks_count;
		// Clamps to the last price. With three prices and five attacks, index 2 is used, so the
		// last price repeats.
		attackWarsCount = Math.Min(attackWarsCount, Constants.GUILD_ATTACK_PRICES.Count - 1);
		return Constants.GUILD_ATTACK_PRICES[attackWarsCount];
	}

	public bool GuildWarsReady()
	{
		return GuildWarsInited;
	}

	public void TestCheckForAllReady()
	{
		CheckForAllReady();
	}

	void CheckForAllReady()
	{
		// The eight flags are set by separate Update methods in whatever order the data arrives,
		// so every one of those methods calls this check.
		if (GuildsAssortmentInited && GuildsRatingInited && GuildMembersInited && GuildPlayerInfoInited && PlayerGuildInied && MemberRequestsInited && MemberRecruitsInited && GuildWarsReady())
		{
			GuildInfoReady = true;
			// Only one notification fires per ready pass. Update takes precedence over entered,
			// created, leave, drop and rank change.
			if (WaitingOnUpdateGuild)
			{
				WaitingOnUpdateGuild = false;
				JalviRo.RecieveGuildUpdatedReady();
			}
			else if (WaitingOnEnteredGuild)
			{
				WaitingOnEnteredGuild = false;
				JalviRo.RecieveEnteredGuild();
			}
			else if (WaitingOnCreatedGuild )
			{
				WaitingOnCreatedGuild = false;
				JalviRo.RecieveCreatedGuild();
			}
			else if (WaitingOnLeaveGuild)
			{
				WaitingOnLeaveGuild = false;
				JalviRo.RecieveLeavedGuild();
			}
			else if (WaitingOnDropGuild)
			{
				WaitingOnDropGuild = false;
				JalviRo.RecieveDropGuild();
			}
			else if (WaitingOnChangeRank)
			{
				WaitingOnChangeRank = false;
				JalviRo.RecieveChangedRank();
			}
			else
			{
				JalviRo.RecieveGuildsInfoReady();
			}
		}
	}

	static int SortGuildsInRating(GuildInfoData g_1, GuildInfoData g_2)
	{
		return g_1.position.CompareTo(g_2.position);
	}

	static int SortGuildsInAssortment(GuildInfoData g_1, GuildInfoData g_2)
	{
		// bool.CompareTo puts false before true, so negating it puts guilds with an invite first,
		// then those with free spaces, then those with auto-accept.
		int compare_has_invite = (-g_1.has_invite.CompareTo(g_2.has_invite));
		if(compare_has_invite == 0)
		{
			int compare_has_spaces = (-g_1.have_free_spaces.CompareTo(g_2.have_free_spaces));
			if(compare_has_spaces == 0)
			{
				int compare_is_auto_accept = (-g_1.auto_accept.CompareTo(g_2.auto_accept));
				return compare_is_auto_accept;
			}
			return compare_has_spaces;
		}
		return compare_has_invite;
	}

	public static int GetGuildPointsForPvPMatch(bool win, float maxEnemyStrength)
	{
		float guildPointsDelta = 0;
		if (win)
		{
			// Points scale with the square root of enemy strength: strength 400 gives 20 before
			// the coefficients. The int cast truncates toward zero, so 12.7 becomes 12 and -12.7
			// becomes -12.
			guildPointsDelta = Mathf.Sqrt(maxEnemyStrength) * Constants.PVP_GUILD_MATCH_WIN_COEFF * Constants.GUILD_WAR_ATTACK_COEF;
		}
		else
		{
			guildPointsDelta = -Mathf.Sqrt(maxEnemyStrength) * Constants.PVP_GUILD_MATCH_WIN_COEFF * Constants.PVP_GUILD_MATCH_LOOSE_COEFF;
		}

		return (int)guildPointsDelta;
	}

	public void UpdateGuildPointsAfterPvP(bool win)
	{
		// Requires a running guild match, the player's guild, the player record and the member
		// list to be present.
		float opponentMaxArmyStrength = guildWarMatch.Opponent.MaxArmyStrength();
		int guildPointsDelta = GetGuildPointsForPvPMatch(win, opponentMaxArmyStrength);
		playerGuild.points += guildPointsDelta;
		playerGuildInfo.points += guildPointsDelta;
		foreach (GuildMemberData curMember in Guild_Members)
		{
			if (curMember.profile_id == JalviRo.GetAccountId())
			{
				curMember.points += guildPointsDelta;
				if (win)
				{
					curMember.points_gained += guildPointsDelta;
				}
				else
				{
					// The delta is negative on a loss, so subtracting it raises points_lost: a
					// delta of -12 adds 12.
					curMember.points_lost -= guildPointsDelta;
				}

				break;
			}
		}
	}

	public LevelReward GetRewardForGuildMatch(bool win)
	{
		int guildPointsDelta = GetGuildPointsForPvPMatch(win, guildWarMatch.Opponent.MaxArmyStrength());
		return new LevelReward(LevelReward.RewardType.GUILD_POINTS, guildPointsDelta) {Pvp_Subtype = PVPRemoteRewardSubtype.win };
	}

	public static TimeSpan GetTimeUntilGuildsRatingRefresh()
	{
		// Counts down in UTC to the end of the Sunday returned by MyUtil.Next.
		DateTime universalTimeNow = DateTime.Now.ToUniversalTime();
		DateTime universalSundayEnd = GetSundayEndUniversal(universalTimeNow);
		return universalSundayEnd - universalTimeNow;
	}

	public static DateTime GetDateNowUniversal()
	{
		DateTime universalTimeNow = DateTime.Now.ToUniversalTime();
		return universalTimeNow;
	}

	public static DateTime GetSundayEndUniversal(DateTime universalTimeNow)
	{
		DateTime universalSunday = MyUtil.Next(universalTimeNow, DayOfWeek.Sunday);
		// Takes the date part, then adds 23:59:59 to reach the last second of that Sunday.
		DateTime result = universalSunday.Date;
		result = result.AddHours(23);
		result = result.AddMinutes(59);
		result = result.AddSeconds(59);
		return result;
	}

	public static TimeSpan GetTimeUntilCanAttackRefresh(GuildWarData curGuildWar)
	{
		DateTime curTime = UserDataStorage.serverNowTime;
		DateTime createdTime = curGuildWar.GetCreatedDate();
		int secRefresh = Constants.GUILD_WARS_DEFEATED_REFRESH;
		TimeSpan deltaTime = curTime - createdTime;
		// Refreshes come in whole periods counted from the war's creation. With a period of 3600 s
		// and 9000 s elapsed, two periods have passed, the next refresh falls at 10800 s, and 1800
		// s remain.
		int refreshedIntervals = (int)(deltaTime.TotalSeconds / secRefresh);
		int secondsUntilRefresh = (refreshedIntervals + 1) * secRefresh;
		DateTime refreshTime = createdTime.AddSeconds(secondsUntilRefresh);
		TimeSpan deltaRefreshTime = refreshTime - curTime;
		return deltaRefreshTime;
	}

	/// <summary>
	/// The defender may be at most GuildAttackLevelDiff levels above the attacker: a guild may not
	/// attack a much stronger guild.
	/// </summary>
	public static bool CanAttackGuildLevelDiff(GuildInfoData defenceGuild, GuildInfoData attackGuild)
	{
		// With a level difference of 2, a level 3 attacker may attack level 5 but not level 6.
		return defenceGuild.level <= (attackGuild.level + Constants.GuildAttackLevelDiff);
	}

	/// <summary>
	/// The parameter order is attacker first, the reverse of CanAttackGuildLevelDiff. A level 0
	/// defender can be attacked only by a level 0 attacker.
	/// </summary>
	public static bool CanAttackGuildWithZeroLevel(GuildInfoData attackGuild, GuildInfoData defenceGuild)
	{
		if (defenceGuild.level == 0)
		{
			return attackGuild.level == 0;
		}

		return true;
	}

	/// <summary>
	/// Unlike the other getters, update defaults to false, so no fetch is made unless one is asked
	/// for.
	/// </summary>
	public GuildBossRaidData GetActiveBossRaid(bool update = false)
	{
        if (update)
        {
            JalviRo.GetActiveBossRaid();
        }
        return BossRaid;
	}

	public void UpdateBossRaid(GuildBossRaidData bossRaid)
	{
		BossRaid = bossRaid;
    }

	public GuildBossRaidData GetCompletedBossRaid(bool update = false)
	{
		if (update)
		{
			JalviRo.GetCompletedBossRaid();
		}

		return CompletedBossRaid;
	}

	public void UpdateCompletedBossRaid(GuildBossRaidData bossRaid)
	{
		CompletedBossRaid = bossRaid;
	}

	public bool HasActiveBossRaid()
	{
		return BossRaid != null && BossRaid.CanSendDamage();
	}

	public bool HasCompletedBossRaid()
	{
		return CompletedBossRaid != null;
	}

	public void ApplyRaidBossDamage(int damage)
	{
		if (BossRaid != null)
		{
            // The damage goes to the server only while both raid checks pass. The local values
            // below change either way.
            if (BossRaid.CanSendDamage() && BossRaid.CanStartFightBossRaid())
            {
                JalviRo.SendRaidBossDamage(damage);
            }
			// bossHp is not clamped, so damage beyond the remaining hp makes it negative. The
			// monster's health mirrors it.
			BossRaid.bossHp -= damage;
            BossRaid.bossMonster.health = BossRaid.bossHp;
            BossRaid.lastDamage = damage;
            BossRaid.damage += damage;
            BossRaid.lastFoughtDate = UserDataStorage.serverNowTime;
		}
	}

	public bool CanStartBossRaid()
	{
		// With no completed raid, or no static data for it, a new raid may start at once.
		if (CompletedBossRaid == null)
		{
			return true;
		}

		if (CompletedBossRaid.staticData == null)
		{
			return true;
		}

		// A new raid may start once startNextDelay has passed since the completed raid ended.
		DateTime readyToStartTime = CompletedBossRaid.endRaidDate.Add(CompletedBossRaid.staticData.startNextDelay);
		bool ready = UserDataStorage.serverNowTime >= readyToStartTime;
		return ready;
	}

	public TimeSpan TimeUntilCanStartBossRaid()
	{
		// Requires a completed raid with static data. The result turns negative once the wait is
		// over.
		DateTime readyToStartTime = CompletedBossRaid.endRaidDate.Add(CompletedBossRaid.staticData.startNextDelay);
		TimeSpan timeLeft = readyToStartTime - UserDataStorage.serverNowTime;
		return timeLeft;
	}

	public void StartBossRaid(int raidId)
	{
		JalviRo.StartBossRaid(raidId);
		GuildBossRaidDataStatic raidStaticData = GuildBossRaidsDataHelper.GetAllBossRaidById(raidId);
		// The raid is also created locally at the boss's full health, and its influence cost is
		// deducted from the cached guild.
		BossRaid = new GuildBossRaidData(raidId, UserDataStorage.serverNowTime, (int)raidStaticData.bossMonster.max_health);
		int guildCost = BossRaid.staticData.influenceCost;
		playerGuild.influence -= guildCost;
	}

	public void CheckForBossRaids(bool forceShowEnded = false)
	{
		JalviRo.CheckForBossRaids();
	}

	public void ReceiveCheckForBossRaids(GuildBossRaidData newBossRaid, GuildBossRaidData completedBossRaid)
	{
		// The seen checks run before the raids are recorded below, so they reflect the state
		// before this call.
		bool hasNewActive = newBossRaid != null && !UserDataStorage.SeenActiveBossRaid(newBossRaid);
		bool hasNewCompleted = completedBossRaid != null && !UserDataStorage.SeenCompletedBossRaid(completedBossRaid);
		UpdateBossRaid(newBossRaid);
		UpdateCompletedBossRaid(completedBossRaid);
		if (completedBossRaid != null)
		{
			UserDataStorage.AddCompletedBossRaid(completedBossRaid);
		}

		if (newBossRaid != null)
		{
			UserDataStorage.AddActiveBossRaid(newBossRaid);
		}

		// Saves only when something unseen arrived.
		if (hasNewActive || hasNewCompleted)
			UserDataStorage.SaveCurrentUserData(new List<FieldsForPartialCommit> { FieldsForPartialCommit.seenBossRaids, FieldsForPartialCommit.completedBossRaids }, true, false);

		Common.VoidDelegate endDelegate = () =>
		{
			if (hasNewActive)
			{
				GuildBossRaidStartWindow.ShowBossGuildRaidStart(newBossRaid);
			}
		};
		// The end window for a completed raid comes first, and the start window for a new raid
		// follows through its callback. With no completed raid, the callback runs at once.
		if (hasNewCompleted)
		{
			GuildBossEndWindow.ShowGuildBossEndWindow(completedBossRaid, endDelegate);
		}
		else
		{
			endDelegate();
		}
    }

	public void DropGuildRaid()
	{
		BossRaid = null;
    }
}
