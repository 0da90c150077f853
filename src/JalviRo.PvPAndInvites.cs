/*
 * Handles the server side of PvP match logs, match start and finish, player and achievement
 * lookups, and friend invites, keeping the results in shared static fields and flags. Each request
 * method subscribes a handler to a service event and then sends the call, and each handler
 * unsubscribes itself first so one subscription serves exactly one response. Handlers mostly store
 * data and raise a flag, and polling methods such as CheckForFriendsAndInvites later clear the
 * flag and hand the data to the waiting windows. Local caches of friends and invites are changed
 * at once when the player acts, then reconciled with the server lists when those arrive.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using Ionic.Zlib;

public partial class JalviRo
{
    /// <summary>
    /// Receives the defence half of the match log and starts the attack request, so the two logs
    /// are always fetched in that order.
    /// </summary>
    private static void OnGetDefenceMatchesResponse(JalviRo.GSErrorDescription operationResult, int dataCount, byte[] xmlData)
    {
        // Unsubscribing before anything else keeps the handler from running again on the next
        // OnGetMatchesLogResponse, for example the attack log response this method triggers below.
        JalviRo.PVP.Instance.OnGetMatchesLogResponse -= OnGetDefenceMatchesResponse;

        // When the shared error check reports the result as handled, nothing is stored and the
        // attack log is never requested.
        bool errorHandled = CheckForErrorRecieved(operationResult, "OnGetDefenceMatchesResponse", false);
        if (errorHandled)
            return;

        Debug.Log("" + "OnGetDefenceMatchesResponse " + operationResult.ErrorCode + ", Message: " + operationResult.Message);
        if (operationResult.ErrorCode == JalviRo.ErrorCodes.NoError)
        {
            // An empty array rather than null is kept when no data arrives, so defenceLog is never
            // null after a successful response.
            PVPMatch[] defenceMatchLog = new PVPMatch[0];
            if (xmlData != null && xmlData.Length > 0)
            {
                defenceMatchLog = MyUtil.BytesToObject<PVPMatch[]>(xmlData);

                for (int i = 0; i < defenceMatchLog.Length; i++)
                {
                    // Marks each match as one where the player defended, which is how the merged
                    // log tells the two kinds apart after attackLog is filled with false.
                    defenceMatchLog[i].thisIsDefencer = true;
                }
            }
            else
                Debug.LogWarning("No Defence PvP Matches in log recieved!");

            // defenceLog must be set before GetAttackMatchLog, because HasMatchLogRecieved is
            // raised only at the end of the attack handler and readers expect both logs then.
            defenceLog = defenceMatchLog;

            GetAttackMatchLog();
        }
        else
        {
            Debug.LogError("" + "OnGetDefenceMatchesResponse " + operationResult.ErrorCode + ", Message: " + operationResult.Message);

            // An active match on the server ends the chain here; HandleUnfinishedMatchInMatchLog
            // gets the result cast to the active-match description, which is null if the result is
            // of another type.
            if (operationResult.ErrorCode == JalviRo.ErrorCodes.PVPPlayerHasActiveMatch)
            {
                HandleUnfinishedMatchInMatchLog(operationResult as JalviRo.GSActiveMatchErrorDescription);
                return;
            }
        }
    }

    /// <summary>
    /// Second step of the match log chain; it mirrors the defence handler but marks matches as
    /// attacks and raises the completion flag.
    /// </summary>
    private static void OnGetAttackMatchesResponse(JalviRo.GSErrorDescription operationResult, int dataCount, byte[] xmlData)
    {
        // Removed first so that later match log responses do not reach this handler again.
        JalviRo.PVP.Instance.OnGetMatchesLogResponse -= OnGetAttackMatchesResponse;

        bool errorHandled = CheckForErrorRecieved(operationResult, "OnGetAttackMatchesResponse", false);
        if (errorHandled)
            return;

        Debug.Log("" + "OnGetMatchesLogResponse " + operationResult.ErrorCode + ", Message: " + operationResult.Message);
        if (operationResult.ErrorCode == JalviRo.ErrorCodes.NoError)
        {
            PVPMatch[] attackMatchLog = new PVPMatch[0];
            if (xmlData != null && xmlData.Length > 0)
            {
                attackMatchLog = MyUtil.BytesToObject<PVPMatch[]>(xmlData);

                for (int i = 0; i < attackMatchLog.Length; i++)
                {
                    attackMatchLog[i].thisIsDefencer = false;
                }
            }
            else
                Debug.LogWarning("No PvP Matches in log recieved!");

            // With an empty response attackLog still becomes an empty array, so a player with no
            // attacks still completes the chain.
            attackLog = attackMatchLog;

            // Set only on success; after a failure here or in the defence step the flag keeps its
            // earlier value.
            HasMatchLogRecieved = true;
        }
        else
        {
            Debug.LogError("" + "OnGetAttackMatchesResponse " + operationResult.ErrorCode + ", Message: " + operationResult.Message);

            if (operationResult.ErrorCode == JalviRo.ErrorCodes.PVPPlayerHasActiveMatch)
            {
                HandleUnfinishedMatchInMatchLog(operationResult as JalviRo.GSActiveMatchErrorDescription);
                return;
            }

        }
    }

    /// <summary>
    /// Applies the server's verdict on a finished match: friend offer data for the opponent, the
    /// new win streak, and clearing of the current match.
    /// </summary>
    private static void OnFinishResponse(JalviRo.GSErrorDescription operationResult, string matchId, byte[] defenceSocialXmlData, bool canAddToFriend, int rewardsCount, byte[] rewardsXmlData, int wins_count)
    {
        // One finish request, one handling; the handler is detached before any early return.
        JalviRo.PVP.Instance.OnFinishResponse -= OnFinishResponse;

        bool errorHandled = CheckForErrorRecieved(operationResult, "OnFinishResponse", false);
        if (errorHandled)
        {
            // A handled error still resets the friend offer, but returns before currentPvPMatch is
            // cleared at the end.
            HandleMatchFinishEror(operationResult, matchId);
            return;
        }

        Debug.Log("OnFinishResponse " + operationResult.ErrorCode + ", Message: " + operationResult.Message
            + ", matchId: " + matchId + ", canAddToFriend: " + canAddToFriend + ", wins_count: " + wins_count);
        
        if (operationResult.ErrorCode == JalviRo.ErrorCodes.NoError)
        {
            // On success the pending draw finish and the waiting flag for the win response are
            // both cleared before the social data is read.
            RemoveToFinishPvPBattleWithDraw();
            WaitingForWinPvPFinishMatchResponse = false;

            //update social data
            if (currentPvPMatch != null && currentPvPMatch.matchID == matchId)
            {
                Can_Add_PvP_Opponent_ToFriends = canAddToFriend;
                if (UserDataStorage.User_Loaded)
                {
                    // The friend entry is deserialized only when the server allows adding the
                    // opponent and the user data is loaded; otherwise PvPPlayer_Friend is reset to
                    // null.
                    if (Can_Add_PvP_Opponent_ToFriends)
                    {
                        PvPPlayer_Friend = MyUtil.BytesToObject<Friend>(defenceSocialXmlData);
                        Debug.Log("PvPPlayer_Friend = " + PvPPlayer_Friend.name);
                    }
                    else
                        PvPPlayer_Friend = null;
                }
            }

            // When a paid match was won but the server reports zero wins, the streak is taken from
            // PvPRewardsDataHelper.GetLastStrike; for example if that returns 5, both counters
            // below become 5 instead of 0.
            if (!IsFreePvP() && Won_PvP_Match && wins_count == 0) // UPDATE: same logic for warlords friends and pvp players
                wins_count = PvPRewardsDataHelper.GetLastStrike();

            // The displayed win count and the stored strike count are set to the same value.
            PvP_Wins_Count = wins_count;

            UserDataStorage.pvpStrikes = wins_count;
        }
        else
        {
            HandleMatchFinishEror(operationResult, matchId);
        }

        // The current match is cleared on success and on unhandled errors alike, but only when the
        // ids match, so a response for an older match leaves a newer current match alone.
        if (currentPvPMatch != null && currentPvPMatch.matchID == matchId)
            currentPvPMatch = null;
    }

    /// <summary>
    /// Resets the opponent friend offer, but only when the result carries an error code; a result
    /// with NoError leaves both fields unchanged.
    /// </summary>
    private static void HandleMatchFinishEror(JalviRo.GSErrorDescription operationResult, string matchId)
    {
        if (operationResult.ErrorCode != JalviRo.ErrorCodes.NoError)
        {
            Can_Add_PvP_Opponent_ToFriends = false;
            PvPPlayer_Friend = null;
        }
    }

    /// <summary>
    /// Receives the match created by an attack request, stores it as the current match and takes
    /// the server's win count.
    /// </summary>
    private static void OnAttackResponse(JalviRo.GSErrorDescription operationResult, byte[] data, int wins_count)
    {
        JalviRo.PVP.Instance.OnAttackResponse -= OnAttackResponse;

        bool errorHandled = CheckForErrorRecieved(operationResult, "OnAttackResponse", false);
        if (errorHandled)
        {
            // A handled error clears the gain flags so no rewards are expected from an attack that
            // never started.
            ResetShouldGainFlags();
            return;
        }

        // Success needs both NoError and a non-empty payload; NoError with an empty payload only
        // logs a warning below.
        if (operationResult.ErrorCode == JalviRo.ErrorCodes.NoError && data.Length > 0)
        {
            // A server count lower than the local one is logged as an error, yet the server value
            // still replaces the local one on the next line.
            if (UserDataStorage.pvpStrikes > wins_count)
                Debug.LogError("pvpStrikes = " + UserDataStorage.pvpStrikes + ", wins_count = " + wins_count);
            UserDataStorage.pvpStrikes = wins_count;

            currentPvPMatch = MyUtil.BytesToObject<PVPMatch>(data);

            Debug.LogWarning("PvP Match For Jordan: " + currentPvPMatch.matchID);

            // Raised only after currentPvPMatch is assigned, so code that sees the flag finds the
            // match already set.
            RecievedForAttackResponse = true;
        }
        else if (operationResult.ErrorCode != JalviRo.ErrorCodes.NoError)
        {
            Debug.LogError("OnAttackResponse " + operationResult.ErrorCode + ", Message: " + operationResult.Message);
        }
        else
        {
            Debug.LogWarning("No PvP Match Recieved");
        }
    }

    /// <summary>
    /// Handles the skip-match response; unlike the other handlers it logs the result before
    /// detaching itself.
    /// </summary>
    private static void OnSkipPvPResponse(JalviRo.GSErrorDescription operationResult, byte[] data)
    {
        Debug.Log("OnSkipPvPResponse " + operationResult.ErrorCode + ", Message: " + operationResult.Message);
        JalviRo.PVP.Instance.OnSkipPvPMatchResponse -= OnSkipPvPResponse;

		// As elsewhere, a handled error stops processing before the result codes are inspected.
		bool errorHandled = CheckForErrorRecieved(operationResult, "OnSkipPvPResponse", false);
        if (errorHandled)
            return;

        // A successful skip with data has no further handling here; only failures and empty
        // payloads are logged.
        if (operationResult.ErrorCode == JalviRo.ErrorCodes.NoError && data.Length > 0)
        {
        }
        else if (operationResult.ErrorCode != JalviRo.ErrorCodes.NoError)
        {
            Debug.LogError("OnSkipPvPResponse " + operationResult.ErrorCode + ", Message: " + operationResult.Message);
        }
        else
        {
            Debug.LogWarning("No PvP Event Skipped");
        }
    }



    /// <summary>
    /// Wraps the local strike count into the range of the rewards table by taking it modulo the
    /// value from GetLastStrike; with a last strike of 5, a count of 7 becomes 2 and a count of 5
    /// becomes 0.
    /// </summary>
    public static void CheckPvPStrikes()
    {
        int last_strike = PvPRewardsDataHelper.GetLastStrike();
        UserDataStorage.pvpStrikes = UserDataStorage.pvpStrikes % last_strike;
    }






    /// <summary>
    /// Looks up several players at once; the ids are joined by MyUtil.StringListToString and sent
    /// through the same request as the single-id overload.
    /// </summary>
    public static void GetPvPPlayerByAccountId(List<string> account_ids)
    {
        // The ready flag is lowered before the request so a waiting caller cannot read results
        // from an earlier lookup.
        HasPvPPlayersByAccounts = false;
        var ids = MyUtil.StringListToString(account_ids);

        JalviRo.PVP.Instance.OnGetPlayerByIdResponse += OnGetPvPPlayerByAccountId;
        JalviRo.PVP.Instance.GetPlayersByIds(ids);
    }

    /// <summary>
    /// Single-id form of the lookup; it shares the handler and flags with the list overload.
    /// </summary>
    public static void GetPvPPlayerByAccountId(string account_id)
    {
        HasPvPPlayersByAccounts = false;

        JalviRo.PVP.Instance.OnGetPlayerByIdResponse += OnGetPvPPlayerByAccountId;
        JalviRo.PVP.Instance.GetPlayersByIds(account_id);
    }

    private static void OnGetPvPPlayerByAccountId(JalviRo.GSErrorDescription operationResult, byte[] pvp_players)
    {
        Debug.Log("OnGetPvPPlayerByAccountId " + operationResult.ErrorCode + ", Message: " + operationResult.Message);
        JalviRo.PVP.Instance.OnGetPlayerByIdResponse -= OnGetPvPPlayerByAccountId;

        // On a handled error the flag stays false, so a caller waiting for HasPvPPlayersByAccounts
        // keeps waiting.
        bool errorHandled = CheckForErrorRecieved(operationResult, "OnGetPvPPlayerByAccountId", false);
        if (errorHandled)
            return;


        bool pvp_player_null = (pvp_players == null);
        // Success needs NoError and a non-null, non-empty payload; the two extra arguments are
        // passed to MyUtil.BytesToObject as they stand.
        if (operationResult.ErrorCode == JalviRo.ErrorCodes.NoError && !pvp_player_null && pvp_players.Length > 0)
        {
            recievedPvPPlayersByAccounts = MyUtil.BytesToObject<PVPPlayer[]>(pvp_players, true, true);
            HasPvPPlayersByAccounts = true;
        }
        else
        {
            Debug.LogError("OnGetPvPPlayerByAccountId " + operationResult.ErrorCode + ", Message: " + operationResult.Message + ", pvp_player_null: " + pvp_player_null);
            // Failure also raises the ready flag but leaves the result null, so callers must tell
            // success from failure by checking recievedPvPPlayersByAccounts for null.
            recievedPvPPlayersByAccounts = null;
            HasPvPPlayersByAccounts = true;
        }
    }




    // Ticket Billing
    public static void CreateTicket(string transactionId, string productId, JalviRo.BillingProvider provider, string userBillingId, string originalId)
    {
        // Logs the purchase fields except originalId, then forwards all of them unchanged to the
        // ticket billing service.
        Debug.Log("" + transactionId + " " + productId + " " + provider + " " + userBillingId);
        JalviRo.TicketBilling.Instance.SendTicketData(transactionId, productId, provider, userBillingId, originalId);
    }


    public static void UpgradeTicket(string transactionId, string prevTransactionId, string productId, JalviRo.BillingProvider provider, string userBillingId, string originalId)
    {
        // Forwards an upgrade, which carries the previous transaction id in addition to the fields
        // of CreateTicket.
        JalviRo.TicketBilling.Instance.SendTicketUpgrade(transactionId, prevTransactionId, productId, provider, userBillingId, originalId);
    }




    // Social Likes
    public static void SetLikeToPlayer(string account_id)
    {
        // Sends a like for the given account; no response handler is attached here.
        JalviRo.Likes.Instance.SetLikeData(account_id);
    }

    // Support
    public static void CheckForSupportAnswered()
    {
        // Polled check: the answer is handed over only when the support window is waiting and an
        // answer has arrived, and the flag is cleared first so it is delivered once.
        if (SupportWindow.WaitingSupportWindowAnswer && HasAnswerOnSupport)
        {
            HasAnswerOnSupport = false;
            SupportWindow.instance.OnSendToSupportResponse(SupportAnswer);
        }
    }

    // PlayerInfo Achievs
    public static void CheckForAchievRecieved()
    {
        // Same polling pattern for achievements; clearing the flag before the call prevents
        // delivering the same list twice.
        if (PlayerInfoWindow.WaitingPlayerAchievByAccountId && HasPlayerAchievByAccounts)
        {
            HasPlayerAchievByAccounts = false;
            PlayerInfoWindow.PlayerAchievByAccountIdRecievedHandler(recievedPlayersAchievementsByAccounts);
        }
    }

    /// <summary>
    /// Lowers the ready flag, subscribes the handler and requests achievements for one account.
    /// </summary>
    public static void GetPlayerAchievByAccountId(string account_id)
    {
        HasPlayerAchievByAccounts = false;

        JalviRo.Achievements.Instance.AchievementReceived += OnGetPlayerAchievByAccountId;
        JalviRo.Achievements.Instance.GetAchievementData(account_id);
    }

    private static void OnGetPlayerAchievByAccountId(JalviRo.GSErrorDescription operationResult, byte[] userAchiev)
    {
        Debug.Log("OnGetPlayerAchievByAccountId " + operationResult.ErrorCode + ", Message: " + operationResult.Message);
        // Detached at once so later achievement responses for other requests do not reach this
        // handler.
        JalviRo.Achievements.Instance.AchievementReceived -= OnGetPlayerAchievByAccountId;

        bool errorHandled = CheckForErrorRecieved(operationResult, "OnGetPlayerAchievByAccountId", false);
        if (errorHandled)
            return;


        bool achiev_null = (userAchiev == null);
        if (operationResult.ErrorCode == JalviRo.ErrorCodes.NoError && !achiev_null && userAchiev.Length > 0)
        {
            // The payload is turned into text, and quoted "True" and "False" values are rewritten
            // in lowercase before StringToObject parses it.
            string json_achiev = MyUtil.GetString(userAchiev);
            json_achiev = json_achiev.Replace("\"True\"", "\"true\"");
            json_achiev = json_achiev.Replace("\"False\"", "\"false\"");

            UserAchiev user_achievs = MyUtil.StringToObject<UserAchiev>(json_achiev);

            // Only the achievements list of the parsed object is kept; the flag raised next lets
            // CheckForAchievRecieved deliver it.
            recievedPlayersAchievementsByAccounts = user_achievs.achievements;
            HasPlayerAchievByAccounts = true;
        }
        else
        {
            Debug.LogError("OnGetAchievementsPlayerByAccountId " + operationResult.ErrorCode + ", Message: " + operationResult.Message + ", Achievements_null: " + userAchiev);
            // On failure the list is nulled but HasPlayerAchievByAccounts is not raised, so
            // CheckForAchievRecieved does not deliver anything for this request.
            recievedPlayersAchievementsByAccounts = null;
        }
    }


    // Guild Donation
    public static void CheckForGuildDonation()
    {
        // Polled: once a donation result has arrived, both waiting and result flags are cleared,
        // and a donation marked for reverting is undone through UserDataGuildModule.
        if (DonateResultRecieved)
        {
            WaitingForDonateAnswer = false;
            DonateResultRecieved = false;

            if (ShouldRevertDonation)
                UserDataGuildModule.RevertDonation();

            // Reset after use so a later successful donation is not reverted by a stale request.
            ShouldRevertDonation = false;
        }
    }

    public static void CheckForGuildStatus()
    {
        // Polled: each received guild status is consumed once, and the donate callback fires only
        // if the guild module is waiting for it.
        if (GuildStatusSuccesfullyRecieved)
        {
            GuildStatusSuccesfullyRecieved = false;

            if (UserDataGuildModule.waitingForDonateCheck)
            {
                UserDataGuildModule.onDonateChecked.Invoke();
            }
        }
    }





    // Friends And Invites
    public static void CheckForFriendsAndInvites()
    {
        // Polled dispatcher: every block clears its own flag before acting, so each received
        // response is processed once per arrival, whatever the window state.
        if (HasRecievedSocialID)
        {
            HasRecievedSocialID = false;

            // The received social id is written to player prefs and then read back, so the
            // statistics id is whatever ended up stored in prefs.
            CheckAndSetSocialIdToPlayerPrefs(recieved_social_id);
            StatisticsHelper.UserFriendId = GetSocialIdFromPlayerPrefs();
        }

        if (HasFriendsRecieved)
        {
            HasFriendsRecieved = false;

            // ok_friends_list is replaced by a new empty list before the friends list is rebuilt
            // and sent to the windows.
            ok_friends_list = new List<string>();
            onFriendListReceavedAndRerady();
        }

        if (HasIncomingInvitesRecieved)
        {
            HasIncomingInvitesRecieved = false;

            ok_friends_list = new List<string>();
            onInviteListReceavedAndRerady();
        }

        if (HasOutgoingInvitesRecieved)
        {
            HasOutgoingInvitesRecieved = false;
            // The outgoing invites are copied into a new list, cached, and reduced to the
            // candidates' ids that other code checks before inviting again.
            var req = new List<FriendInvitationRequest>(recievedOutgoingInvites);

            cachedRequests = req;
            UserDataStorage.CurRequests_IDs_List = req.ConvertAll(req1 => req1.friendCandidate.ID);

            // The friends window gets an invite count update only when it asked for one.
            if (FriendsWindow.WaitingForInvitesCount)
            {
                WindowScriptCore<FriendsWindow>.instance.RecieveInviesCount();
            }
        }

        if (HasInviteResultRecieved)
        {
            HasInviteResultRecieved = false;
            // Delivers the result set by OnCreateInviteInInviteWindow to the redeem window.
            RedeemWindow.instance.RecieveInviteResult(inviteResult);
        }

        if (HasMessagesCountsRecieved)
        {
            HasMessagesCountsRecieved = false;

            // Counts are passed on only when the friends window waits for them; the source is
            // nulled only in that case, otherwise the counts stay stored while the flag is already
            // cleared.
            if (FriendsWindow.WaitingForNewMesagesCounts)
            {
                List<MessageCount> recieved_messages_clone = new List<MessageCount>(recievedMessagesCounts);
                FriendsWindow.instance.ReceiveNewMessagesCounts(recieved_messages_clone);

                recievedMessagesCounts = null;
            }
        }

        if (HasMessagesRecieved)
        {
            HasMessagesRecieved = false;

            if (ChatController.WaitingForMessages)
            {
                // The copy is shallow, so the MessageData objects decoded below are the same
                // objects held in recievedMessages.
                List<MessageData> recieved_messages_clone = new List<MessageData>(recievedMessages);

                // Messages are ordered with MessageData.SortByDate before they reach the chat.
                recieved_messages_clone.Sort(MessageData.SortByDate);

                foreach (var mess in recieved_messages_clone)
                {
                    // Message text is Base64-decoded in place, once per item.
                    mess.message = MyUtil.DecodeFrom64(mess.message);
                }

                FriendsWindow.instance.FriendChatController.RecieveFriendMessages(recieved_messages_clone);

                recievedMessages = null;
            }
        }
    }

    /// <summary>
    /// Rebuilds the incoming invite cache from the server list after removing invites the player
    /// has already accepted or declined locally while the request was in flight.
    /// </summary>
    public static void onInviteListReceavedAndRerady()
    {
        List<FriendInvitationRequest> clone = new List<FriendInvitationRequest>(recievedIncomingInvites);
        for (int i = 0; i < CachedInvitesActions.Count; i++)
        {
            // Cached actions whose invite is not in the received list are skipped; for received
            // invites A, B, C and a cached Accept on B, the clone ends as A, C.
            FriendInvitationRequest invite = clone.Find(x => x.InvitationID == CachedInvitesActions[i].Key);
            if (invite == null)
            {
                continue;
            }

            if (CachedInvitesActions[i].Value == JalviRo.CachedActions.Accept)
            {
                clone.Remove(invite);
            }

            if (CachedInvitesActions[i].Value == JalviRo.CachedActions.Decline)
            {
                clone.Remove(invite);
            }
        }
        // The cached actions are cleared after one pass, so they apply to this received list only.
        CachedInvitesActions.Clear();

        cachedInvites = clone;

        // A fresh map from candidate id to invitation id replaces the old one; Dictionary.Add
        // needs each candidate id to occur once in the list.
        UserDataStorage.CurInvites_UserId_InvID_Dic = new Dictionary<string, string>();
        foreach (FriendInvitationRequest invite in clone)
        {
            UserDataStorage.CurInvites_UserId_InvID_Dic.Add(invite.friendCandidate.ID, invite.InvitationID);
        }


        if (FriendsWindow.WaitingForInvitesCount)
        {
            WindowScriptCore<FriendsWindow>.instance.RecieveInviesCount();
        }

        // The full list goes to the friends window if it waits, otherwise to the warlord friend
        // window if that one waits, never to both.
        if (FriendsWindow.WaitingForInvites)
            WindowScriptCore<FriendsWindow>.instance.RecieveInvitesList();
        else if (FriendWarlordWindow.WaitingForInvites)
            FriendWarlordWindow.instance.RecieveInvitesList();

        // The map window receives the filtered list whenever it is instantiated and shown,
        // independently of the waiting flags.
        if (MapWindow.IsInstantiatedAndShown())
        {
            MapWindow.instance.RecieveInvitesList(clone);
        }
    }

    /// <summary>
    /// Rebuilds the friends cache from the server list, applying actions taken locally since the
    /// request: sent energy and used warlord are zeroed, unfriended players are removed.
    /// </summary>
    public static void onFriendListReceavedAndRerady()
    {
        // A shallow copy: setting canSendEnergy or canUseWarlord changes the same LightFriend
        // objects held in recievedFriends.
        List<LightFriend> clone = new List<LightFriend>(recievedFriends);
        for (int i = 0; i < CachedFriendsActions.Count; i++)
        {
            // Actions for players no longer in the received list are ignored.
            LightFriend fr = clone.Find(x => x.ID == CachedFriendsActions[i].Key);
            if (fr == null)
            {
                continue;
            }

            if (CachedFriendsActions[i].Value == JalviRo.CachedActions.EnergySend)
            {
                fr.canSendEnergy = 0;
            }

            if (CachedFriendsActions[i].Value == JalviRo.CachedActions.WarlordUsed)
            {
                fr.canUseWarlord = 0;
            }

            if (CachedFriendsActions[i].Value == JalviRo.CachedActions.Unfriend)
            {
                clone.Remove(fr);
            }
        }
        // Cleared after the pass, so the actions affect only this received list.
        CachedFriendsActions.Clear();

        cachedFriends = clone;
        // The id list is rebuilt from the filtered clone, so removed friends also leave
        // UserDataStorage.CurFriends_IDs_List.
        UserDataStorage.CurFriends_IDs_List = clone.ConvertAll(fr => fr.ID);

        if (FriendsWindow.WaitingForFriends)
            WindowScriptCore<FriendsWindow>.instance.RecieveFriendsList();
        else if (FriendWarlordWindow.WaitingForFriends)
            FriendWarlordWindow.instance.RecieveFriendsList();

        // Shown map windows get the same filtered friends list.
        if (MapWindow.IsInstantiatedAndShown())
        {
            MapWindow.instance.RecieveFriendsList(clone);
        }
    }

    /// <summary>
    /// Creates an invite for a player met in PvP, passing the id with the prefix "pvp_invite__" and
    /// false as the second argument.
    /// </summary>
    public static void InvitePlayerAfterPvP(string player_id)
    {
        JalviRo.Invites.Instance.OnCreate += OnCreateInviteAfterPvP;
        var custom_data = "pvp_invite__" + player_id;
        JalviRo.Invites.Instance.Create(custom_data, false);

        // The player is marked as requested at once, without waiting for the response, and only if
        // not already in the list.
        if (!UserDataStorage.CurRequests_IDs_List.Contains(player_id))
            UserDataStorage.CurRequests_IDs_List.Add(player_id);
    }

    /// <summary>
    /// Creates an invite from the invite window; the result is reported later through inviteResult
    /// and HasInviteResultRecieved.
    /// </summary>
    public static void InvitePlayerInInviteWindow(string player_id)
    {
        // An invite to the player's own social id is refused before any request is sent.
        if (GetSocialIdFromPlayerPrefs() == player_id)
        {
            Debug.Log("Can't InvitePlayerInInviteWindow as id " + player_id + " is the same");
            return;
        }

        Debug.Log("InvitePlayerInInviteWindow " + player_id);

        JalviRo.Invites.Instance.OnCreate += OnCreateInviteInInviteWindow;
        // Reset before the request, so error codes the handler does not map are reported as NO
        // rather than as an earlier result.
        inviteResult = InviteResult.NO;
        JalviRo.Invites.Instance.Create(player_id, true);
    }

    /// <summary>
    /// Sends the accept and then applies it to the local caches without waiting for the server.
    /// </summary>
    public static void AcceptInvite(string invite_id)
    {
        JalviRo.Invites.Instance.OnAccept += OnAcceptInvite;
        JalviRo.Invites.Instance.Accept(invite_id);
        AcceptCachedInvite(invite_id);
    }

    /// <summary>
    /// The cached lists as the accepted invite leaves them (offline they are all there is).
    /// </summary>
    public static void AcceptCachedInvite(string invite_id)
    {
        //  Fake Logick
        FriendInvitationRequest invite = cachedInvites.Find(x => x.InvitationID == invite_id);
        // A found invite with a candidate moves that candidate into cachedFriends with
        // canUseWarlord set to 1; the invite is dropped from cachedInvites either way.
        if (invite != null && invite.friendCandidate != null)
        {
            invite.friendCandidate.canUseWarlord = 1;
            cachedFriends.Add(invite.friendCandidate);
        }

        cachedInvites = cachedInvites.FindAll(x => x.InvitationID != invite_id);
    }

    /// <summary>
    /// Sends the removal and also drops the invite from cachedInvites at once.
    /// </summary>
    public static void RemoveInvite(string invite_id)
    {
        JalviRo.Invites.Instance.OnRemove += OnRemoveInvite;
        JalviRo.Invites.Instance.Remove(invite_id);

        //  Fake Logick
        cachedInvites = cachedInvites.FindAll(x => x.InvitationID != invite_id);
    }

    public static void GetIncomingInviteList()
    {
        JalviRo.Invites.Instance.OnGetList += OnGetIncomingInvitesList;
        // Incoming invites are requested up to Constants.MAX_INVITES_COUNT.
        JalviRo.Invites.Instance.GetList(JalviRo.InviteDirection.Incoming, Constants.MAX_INVITES_COUNT);
    }

    public static void GetOutgoingInviteList()
    {
        JalviRo.Invites.Instance.OnGetList += OnGetOutgoingInvitesList;
        // Outgoing invites are requested with 0 passed as the count.
        JalviRo.Invites.Instance.GetList(JalviRo.InviteDirection.Outgoing, 0);
    }

    /// <summary>
    /// Only logs the result of an invite created after PvP; the requested list was already updated
    /// in InvitePlayerAfterPvP.
    /// </summary>
    private static void OnCreateInviteAfterPvP(JalviRo.GSErrorDescription operationResult, bool isCreated, int inviteID)
    {
        JalviRo.Invites.Instance.OnCreate -= OnCreateInviteAfterPvP;

        bool errorHandled = CheckForErrorRecieved(operationResult, "OnCreateInviteAfterPvP", false);
        if (errorHandled)
            return;

        Debug.Log("" + "OnCreateInvite " + operationResult.ErrorCode + ", message: " + operationResult.Message + ", isCreated: " + isCreated + ", inviteID: " + inviteID);
    }

    /// <summary>
    /// Turns the result of an invite-window invite into an InviteResult value and raises
    /// HasInviteResultRecieved for the polling dispatcher.
    /// </summary>
    private static void OnCreateInviteInInviteWindow(JalviRo.GSErrorDescription operationResult, bool isCreated, int inviteID)
    {
        Debug.Log("" + "OnCreateInviteInInviteWindow: " + operationResult.ErrorCode + ", message: " + operationResult.Message + ", isCreated: " + isCreated + ", inviteID: " + inviteID);

        JalviRo.Invites.Instance.OnCreate -= OnCreateInviteInInviteWindow;

        bool errorHandled = CheckForErrorRecieved(operationResult, "OnCreateInviteInInviteWindow", false);
        if (errorHandled)
            return;

        // A pending redeem link means this invite came from redeeming; the link is cleared on
        // outcomes that end the redeem attempt.
        bool player_redeeming = !string.IsNullOrEmpty(UserDataStorage.firstRedeemLink);

        if (operationResult.ErrorCode != JalviRo.ErrorCodes.NoError)
        {
            switch (operationResult.ErrorCode)
            {
                case JalviRo.ErrorCodes.SocialPlayerNotFound:
                    inviteResult = InviteResult.CANT_FOUND_PLAYER;
                    // Redeem link cleared: the invited player was not found.
                    if (player_redeeming)
                        UserDataStorage.firstRedeemLink = string.Empty;
                    break;

                case JalviRo.ErrorCodes.RelationAlreadyExists:
                    inviteResult = InviteResult.ALREADY_IN_FRIENDS;
                    // Redeem link cleared: the players are already friends.
                    if (player_redeeming)
                        UserDataStorage.firstRedeemLink = string.Empty;
                    break;

                case JalviRo.ErrorCodes.InviteIncomingAlreadyExistsError:
                    inviteResult = InviteResult.ALREADY_HAS_INCOMING_INVITE;
                    // Redeem link cleared: an incoming invite from this player already exists.
                    if (player_redeeming)
                        UserDataStorage.firstRedeemLink = string.Empty;
                    break;

                // Either side being at the friend limit gives the same result, and the redeem link
                // is kept.
                case JalviRo.ErrorCodes.SenderFriendsMaxCountError:
                case JalviRo.ErrorCodes.AddressFriendsMaxCountError:
                    inviteResult = InviteResult.MAX_FRIENDS_REACHED;
                    break;
            }
        }
        else if (operationResult.ErrorCode == JalviRo.ErrorCodes.NoError)
        {
            // With NoError, isCreated false means an outgoing invite to this player already
            // existed.
            if (isCreated)
                inviteResult = InviteResult.INVITE_CREATED;
            else
                inviteResult = InviteResult.ALREADY_HAS_OUTGOING_INVITE;
        }

        // Raised for every result that passes the error check, including unmapped errors that
        // leave inviteResult at NO.
        HasInviteResultRecieved = true;
    }

    /// <summary>
    /// Handles the server reply to an accept, undoing the local friend addition when the friend
    /// limit blocks it.
    /// </summary>
    private static void OnAcceptInvite(JalviRo.GSErrorDescription operationResult, bool isAccepted, string social_id)
    {
        JalviRo.Invites.Instance.OnAccept -= OnAcceptInvite;

        bool errorHandled = CheckForErrorRecieved(operationResult, "OnAcceptInvite", false);
        if (errorHandled)
            return;

        Debug.Log("" + "OnAcceptInvite " + operationResult.ErrorCode + ", message: " + operationResult.Message + ", isAccepted: " + isAccepted + ", social_id " + social_id);

        if (operationResult.ErrorCode == JalviRo.ErrorCodes.FriendsLimitExceed)
        {
            // Removes the candidate that AcceptCachedInvite added to cachedFriends, found by the
            // social id the server returns.
            cachedFriends = cachedFriends.FindAll(x => x.ID != social_id);
        }
    }

    /// <summary>
    /// Only logs the removal result; the local invite cache was already updated in RemoveInvite.
    /// </summary>
    private static void OnRemoveInvite(JalviRo.GSErrorDescription operationResult)
    {
        JalviRo.Invites.Instance.OnRemove -= OnRemoveInvite;

        bool errorHandled = CheckForErrorRecieved(operationResult, "OnRemoveInvite", false);
        if (errorHandled)
            return;

        Debug.Log("" + "OnRemoveInvite " + operationResult.ErrorCode + ", message: " + operationResult.Message);
    }

    /// <summary>
    /// Stores the incoming invite list, or an empty list when none arrived, and raises the flag
    /// read by CheckForFriendsAndInvites.
    /// </summary>
    private static void OnGetIncomingInvitesList(JalviRo.GSErrorDescription operationResult, JalviRo.InviteDirection direction, int dataCount, byte[] xmlData)
    {
        JalviRo.Invites.Instance.OnGetList -= OnGetIncomingInvitesList;

        bool errorHandled = CheckForErrorRecieved(operationResult, "OnGetIncomingInvitesList", false);
        if (errorHandled)
            return;

        // dataCount, not the byte length, decides whether xmlData is parsed.
        if (operationResult.ErrorCode == JalviRo.ErrorCodes.NoError && dataCount > 0)
        {
            var invites = MyUtil.BytesToObject<FriendInvitationRequest[]>(xmlData);
            recievedIncomingInvites = invites;

            HasIncomingInvitesRecieved = true;
        }
        else
        {
            HandleNoIncomingInvitesRecieved(operationResult);
        }
    }

    /// <summary>
    /// Makes a failed or empty incoming invite request look like an empty list, so the dispatcher
    /// still runs its invite step.
    /// </summary>
    private static void HandleNoIncomingInvitesRecieved(JalviRo.GSErrorDescription operationResult)
    {
        // The shared error check runs again here, this time under this method's name.
        bool errorHandled = CheckForErrorRecieved(operationResult, "HandleNoIncomingInvitesRecieved", false);
        if (errorHandled)
            return;

        if (operationResult.ErrorCode != JalviRo.ErrorCodes.NoError)
        {
            Debug.LogError("HandleNoIncomingInvitesRecieved " + operationResult.ErrorCode + ", message: " + operationResult.Message);
        }

        // An empty array rather than null keeps the list copy in onInviteListReceavedAndRerady
        // from failing.
        recievedIncomingInvites = new FriendInvitationRequest[0];
        HasIncomingInvitesRecieved = true;
    }

    /// <summary>
    /// Outgoing counterpart of OnGetIncomingInvitesList, filling recievedOutgoingInvites.
    /// </summary>
    private static void OnGetOutgoingInvitesList(JalviRo.GSErrorDescription operationResult, JalviRo.InviteDirection direction, int dataCount, byte[] xmlData)
    {
        JalviRo.Invites.Instance.OnGetList -= OnGetOutgoingInvitesList;

        bool errorHandled = CheckForErrorRecieved(operationResult, "OnGetOutgoingInvitesList", false);
        if (errorHandled)
            return;

        if (operationResult.ErrorCode == JalviRo.ErrorCodes.NoError && dataCount > 0)
        {
            var invites = MyUtil.BytesToObject<FriendInvitationRequest[]>(xmlData);
            recievedOutgoingInvites = invites;

            HasOutgoingInvitesRecieved = true;
        }
        else
        {
            HandleNoOutgoingInvitesRecieved(operationResult);
        }
    }

    /// <summary>
    /// Outgoing counterpart of HandleNoIncomingInvitesRecieved; the dispatcher then caches an empty
    /// request list.
    /// </summary>
    private static void HandleNoOutgoingInvitesRecieved(JalviRo.GSErrorDescription operationResult)
    {
        bool errorHandled = CheckForErrorRecieved(operationResult, "HandleNoOutgoingInvitesRecieved", false);
        if (errorHandled)
            return;

        if (operationResult.ErrorCode != JalviRo.ErrorCodes.NoError)
        {
            Debug.LogError("HandleNoOutgoingInvitesRecieved " + operationResult.ErrorCode + ", message: " + operationResult.Message);
        }

        recievedOutgoingInvites = new FriendInvitationRequest[0];
        HasOutgoingInvitesRecieved = true;
    }

    /// <summary>
    /// Stores the result as incoming invites and then always requests the outgoing list, unless the
    /// error check stops it first.
    /// </summary>
    private static void OnGetAllInvitesList(JalviRo.GSErrorDescription operationResult, JalviRo.InviteDirection direction, int dataCount, byte[] xmlData)
    {
        JalviRo.Invites.Instance.OnGetList -= OnGetAllInvitesList;

        bool errorHandled = CheckForErrorRecieved(operationResult, "OnGetAllInvitesList", false);
        if (errorHandled)
            return;

        if (operationResult.ErrorCode == JalviRo.ErrorCodes.NoError && dataCount > 0)
        {
            var invites = MyUtil.BytesToObject<FriendInvitationRequest[]>(xmlData);
            recievedIncomingInvites = invites;

            HasIncomingInvitesRecieved = true;
        }
        else
        {
            HandleNoIncomingInvitesRecieved(operationResult);
        }

        // Chained after storing, so both invite lists are fetched one after the other on the
        // shared OnGetList event.
        GetOutgoingInviteList();
    }

    private static void InitFriends()
    {
        // Initializes the friends service with GS_URL; it must run before Friends.Instance is used
        // by the list requests below.
        JalviRo.Friends.Init(GS_URL);
    }

    /// <summary>
    /// Same request as GetFriendsList, except that true is passed as the second argument.
    /// </summary>
    public static void GetFriendsListTest()
    {
        JalviRo.Friends.Instance.OnFriendsListReceived += OnGetFriendsList;
        JalviRo.Friends.Instance.GetList(UserDataStorage.MaxFriendsCount, true);
    }

    public static void GetFriendsList()
    {
        // Friends are requested up to UserDataStorage.MaxFriendsCount; OnGetFriendsList handles
        // the response.
        JalviRo.Friends.Instance.OnFriendsListReceived += OnGetFriendsList;
        JalviRo.Friends.Instance.GetList(UserDataStorage.MaxFriendsCount, false);
    }
}
