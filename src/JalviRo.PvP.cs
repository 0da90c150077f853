public partial class JalviRo {
    /// <summary>
    /// Subscribes the response handler before sending the request, so the reply always has a
    /// listener. The request asks for attack-type matches up to the timestamp from
    /// GetTimestampForMatchLog, with Constants.MATCH_LOG_SECONDS_LEFT as the seconds-left
    /// parameter.
    /// </summary>
    private static void GetAttackMatchLog() {
        JalviRo.PVP.Instance.OnGetMatchesLogResponse += new JalviRo.PVPMatchesLogCallback(OnGetAttackMatchesResponse);
        int toTimestamp = GetTimestampForMatchLog();
        JalviRo.PVP.GetMatchesLogParams logParams = new JalviRo.PVP.GetMatchesLogParams();
        logParams.SetMatchTypeParam(JalviRo.PvPMatchType.Attack);
        logParams.SetSecondsLeftParam(Constants.MATCH_LOG_SECONDS_LEFT);
        logParams.SetToTimetampParam(toTimestamp);
        JalviRo.PVP.Instance.GetMatchesLog(logParams);
    }

    /// <summary>
    /// Consumes result flags that the response handlers in this class set, and passes the buffered
    /// data to whichever window reports it is waiting. Each flag is cleared before delivery, so one
    /// response is delivered at most once.
    /// </summary>
    public static void CheckForMatchesLogRecieved() {
        if (HasMatchLogRecieved) {
            HasMatchLogRecieved = false;
            // Defence matches go in first and attack matches second, then the merged list is
            // ordered with PVPMatch.SortByDate. Either array can be empty, because the handlers
            // that fail or find no matches store zero-length logs; the list is then one-sided or
            // empty.
            System.Collections.Generic.List<PVPMatch> matches = new System.Collections.Generic.List<PVPMatch>();
            matches.AddRange(defenceLog);
            matches.AddRange(attackLog);
            matches.Sort(PVPMatch.SortByDate);
            foreach (PVPMatch match in matches) {
                match.isRevenge = 1;
            }
            // If the window is not waiting, the merged list is dropped. The flag is already
            // cleared, so only a new log response can bring it back.
            if (MatchLogWindow.WaitingForMatchLogToRecieve) {
                MatchLogWindow.RecieveMatchLog(matches);
            }
        }
        if (HasRevengeCountRecieved) {
            HasRevengeCountRecieved = false;
            // revenge_count is set back to -1 only when MapWindow actually took the value;
            // otherwise just the flag is cleared and the count stays.
            if (MapWindow.WaitingForRevengeCount) {
                MapWindow.RecieveRevengeCount(revenge_count);
                revenge_count = -1;
            }
        }
    }

    /// <summary>
    /// The handler is attached before the request and detaches itself when the reply comes. Two
    /// calls made before a reply attach it twice, and each reply removes only one copy.
    /// </summary>
    public static void DeletePvPMatch(string matchId) {
        JalviRo.PVP.Instance.OnDeleteMatchResponse += new JalviRo.OnDeleteMatchCallback(OnDeleteMatchResponse);
        JalviRo.PVP.Instance.DeleteMatch(matchId);
    }

    private static void OnDeleteMatchResponse(JalviRo.GSErrorDescription operationResult) {
        UnityEngine.Debug.Log("OnDeleteMatchResponse " + operationResult.Message + ", Error: " + operationResult.ErrorCode);
        // A new delegate wrapping the same static method compares equal to the subscribed one, so
        // this removes the earlier subscription.
        JalviRo.PVP.Instance.OnDeleteMatchResponse -= new JalviRo.OnDeleteMatchCallback(OnDeleteMatchResponse);
        bool hasError = CheckForErrorRecieved(operationResult, "OnGetOpponentsResponse", true, null);
    }

    /// <summary>
    /// This and the other two loaders ask for opponents near the strength stored in
    /// UserDataStorage; they differ only in the count, 3 or 1. All of them share
    /// OnGetOpponentsResponse, so the results land in recievedOpponets.
    /// CheckForPvP_OpponetsRecieved then routes them by which window is waiting, not by which
    /// loader made the request.
    /// </summary>
    public static void LoadPvPEnemiesForMatchLogWindow() {
        float strength = UserDataStorage.GetPvPStrengthForOpponents();
        JalviRo.PVP.Instance.OnGetOpponentsResponse += new JalviRo.PVPGetOpponentsCallback(OnGetOpponentsResponse);
        JalviRo.PVP.Instance.GetOpponents(strength, 3);
    }

    public static void LoadOnePvPEnemy() {
        float strength = UserDataStorage.GetPvPStrengthForOpponents();
        JalviRo.PVP.Instance.OnGetOpponentsResponse += new JalviRo.PVPGetOpponentsCallback(OnGetOpponentsResponse);
        JalviRo.PVP.Instance.GetOpponents(strength, 1);
    }

    public static void Load_Pvp_Enemies() {
        float strength = UserDataStorage.GetPvPStrengthForOpponents();
        JalviRo.PVP.Instance.OnGetOpponentsResponse += new JalviRo.PVPGetOpponentsCallback(OnGetOpponentsResponse);
        JalviRo.PVP.Instance.GetOpponents(strength, 3);
    }

    /// <summary>
    /// Runs the stored completion callback once, then clears it. Because the clear comes after the
    /// call, a delegate that the callback itself assigns to completeMigrateDelegate is wiped out.
    /// </summary>
    public static void CheckMigrationFinished() {
        if (completeMigrateDelegate != null) {
            completeMigrateDelegate();
            completeMigrateDelegate = null;
        }
    }

    public static void CheckForTicketsRecieved() {
        // The ticket data is added to the bank module before BankManager is notified, so the bank
        // sees the remote tickets when it reacts.
        if (hasTicketsRecieved) {
            hasTicketsRecieved = false;
            UserDataBankModule.AddRemoteTicketData(_dailyTicketXml);
            BankManager.RecieveUserLoaded();
        }
    }

    public static void CheckForPvP_OpponetsRecieved() {
        // This replays a finish that FinishStandartPvPBattle put off because the battle ended
        // before the attack or revenge reply arrived. It runs only when that finish is pending and
        // the reply is in; OnRevengeResponse sets RecievedForAttackResponse for revenges. All
        // three flags are cleared first, so FinishPvPBattleWithCasualties, called with the stored
        // Won_PvP_Match, does not defer again. If currentPvPMatch is still null, it only logs that
        // no match is active.
        if (WaitingForAttackResponse && RecievedForAttackResponse && WaitingForAttackResponseToFinishMatch) {
            WaitingForAttackResponse = false;
            RecievedForAttackResponse = false;
            WaitingForAttackResponseToFinishMatch = false;
            MatchLogWindow.ResetLastGeneratedOpponent();
            FinishPvPBattleWithCasualties(Won_PvP_Match);
        }
        // Only one branch of this chain runs per call, in the order opponents, revenge opponent,
        // no revenge opponent, players by account. Any other flag that is set stays set until a
        // later call.
        if (HasPvPOpponetsRecieved) {
            HasPvPOpponetsRecieved = false;
            // Window priority is PvPWindow, then MatchLogWindow waiting for opponents, then
            // MatchLogWindow waiting for a refresh. If none of them is waiting, the received
            // opponents are dropped.
            if (PvPWindow.WaitingForPvPOpponents) {
                PvPWindow.OpponetsRecievedHandler(recievedOpponets);
            } else if (MatchLogWindow.WaitingForOpponentToRecieve) {
                MatchLogWindow.RecieveOpponents(recievedOpponets);
            } else if (MatchLogWindow.WaitingForRefreshOpponent()) {
                MatchLogWindow.RecieveRefreshedOpponents(recievedOpponets);
            }
        } else if (HasRevengeOpponentRecieved) {
            HasRevengeOpponentRecieved = false;
            if (PvPWindow.WaitingForPvPOpponents) {
                PvPWindow.OpponetsRecievedHandler(revengeOpponent, false);
            } else if (WaitForResultWindow.WaitingForRevengeOpponent) {
                WaitForResultWindow.PvPPlayerRecievedHandler(revengeOpponent, false);
            }
        } else if (HasNoRevengeOpponentRecieved) {
            HasNoRevengeOpponentRecieved = false;
            if (PvPWindow.WaitingForPvPOpponents) {
                // A missing revenge opponent reaches PvPWindow as an empty array but reaches
                // WaitForResultWindow as null.
                PvPWindow.OpponetsRecievedHandler(new PVPPlayer[0]);
            } else if (WaitForResultWindow.WaitingForRevengeOpponent) {
                WaitForResultWindow.PvPPlayerRecievedHandler(null, false);
            }
        } else if (HasPvPPlayersByAccounts) {
            HasPvPPlayersByAccounts = false;
            // Only the first player is used. player stays null when the array is null or empty.
            PVPPlayer player = null;
            if (recievedPvPPlayersByAccounts != null && recievedPvPPlayersByAccounts.Length > 0) {
                player = recievedPvPPlayersByAccounts[0];
            }
            // PlayerInfoWindow is checked on its own rather than in the else-if chain. It can
            // receive the same player as one of the windows below.
            if (PlayerInfoWindow.WaitingPvPPlayerByAccountId) {
                PlayerInfoWindow.PvPPlayerByAccountIdRecievedHandler(player);
            }
            if (PvPWindow.WaitingPvPPlayerByAccountId) {
                PvPWindow.PvPPlayerByAccountIdRecievedHandler(player);
            } else if (WaitForResultWindow.WaitingPvPPlayerByAccountId) {
                WaitForResultWindow.PvPPlayerRecievedHandler(player, false);
            } else if (MatchLogWindow.WaitingForOpponentToRecieve) {
                // MatchLogWindow gets the whole array, which may be null; the null case is only
                // logged.
                if (recievedPvPPlayersByAccounts == null) {
                    UnityEngine.Debug.LogError("No recievedPvPPlayerByAccount recieved for MatchLogWindow");
                }
                MatchLogWindow.RecieveOpponents(recievedPvPPlayersByAccounts);
            }
        }
    }

    public static void AddThisPlayerCasualty() {
        // The casualty counters are set to zero when an attack or a revenge starts, and
        // FinishStandartPvPBattle writes them to its log.
        this_player_pvp_casualties++;
    }

    public static void AddOpponentCasualty() {
        opponent_pvp_casualties++;
    }

    /// <summary>
    /// PvPRatingForMatch is the rating including the win streak, and the bonus is its difference
    /// from the streak-free base. For example, a streak value of 30 against a base of 20 gives a
    /// bonus of 10. The method reads currentPvPMatch.Opponent, so it is called only after the null
    /// check in FinishStandartPvPBattle.
    /// </summary>
    private static void CalculatePvPRatingForMatch(bool win, int wins_count) {
        PvPRatingForMatch = 0;
        PvPRatingBonusForMatch = 0;
        float maxEnemyStrength = currentPvPMatch.Opponent.MaxArmyStrength();
        PvPRatingForMatch = UserDataStorage.GetPvP_RatingPoints(maxEnemyStrength, win, wins_count);
        int basePoints = UserDataStorage.GetPvP_RatingPoints(maxEnemyStrength, win);
        PvPRatingBonusForMatch = PvPRatingForMatch - basePoints;
        UnityEngine.Debug.Log("CalculatePvPRatingForMatch. max_enemy_strength: " + maxEnemyStrength + ", win: " + win + ", PvPRatingForMatch: " + PvPRatingForMatch + ", PvPRatingBonusForMatch " + PvPRatingBonusForMatch);
    }

    public static int GetCurrentMatchRevengeNumber() {
        // This throws NullReferenceException while currentPvPMatch is null, for example before an
        // attack or revenge reply has set it.
        return currentPvPMatch.revengeNum;
    }

    private static void CalculatePvPTournamentRatingForMatch(int wins_count) {
        // A win is inferred from the streak passed in, not from the match result. After a non-free
        // loss, FinishStandartPvPBattle has already set pvpStrikes to zero, so isWin is false.
        bool isWin = wins_count > 0;
        PvPTournamentRatingForMatch = 0;
        float enemyStrength = currentPvPMatch.Opponent.MaxArmyStrength();
        PvPTournamentRatingForMatch = UserDataStorage.GetPvP_TournamentPoints(enemyStrength, isWin, wins_count);
        UnityEngine.Debug.Log("CalculatePvPTournamentRatingForMatch. enemy_strength: " + enemyStrength + ", win: " + isWin + ", wins_count: " + wins_count + ". PvPTournamentRatingForMatch: " + PvPTournamentRatingForMatch);
    }

    public static int GetPvPRatingForMatch() {
        return PvPRatingForMatch;
    }

    public static int GetPvPRatingBonusForMatch() {
        return PvPRatingBonusForMatch;
    }

    public static int GetPvPTournamentRatingForMatch() {
        return PvPTournamentRatingForMatch;
    }

    public static bool ShouldGainRatingPoints() {
        // Rating is earned only when the attack came from neither the rating screen nor a
        // tournament, and only if UserDataStorage allows it.
        return !AttackFromRating && !AttackFromTournament && UserDataStorage.CanWinRating();
    }

    public static bool ShouldShowJustoGainedRatingPoints() {
        return !AttackFromRating && !AttackFromTournament && UserDataStorage.CanShowJustWonRating() && JustWonRating;
    }

    public static bool ShouldGainTournamentPoints() {
        // Tournament points are earned by every attack except one from the rating screen.
        return !AttackFromRating;
    }

    public static bool IsFreePvP() {
        // A free match is exactly an attack from the rating screen. Such a match also earns no
        // rating and no tournament points.
        return AttackFromRating;
    }

    /// <summary>
    /// RevengePlayer calls this, so a revenge always counts as non-free and may earn rating.
    /// </summary>
    public static void ResetShouldGainFlags() {
        AttackFromRating = false;
        AttackFromTournament = false;
        JustWonRating = false;
    }

    public static void AttackPvpEnemy(PVPPlayer enemy) {
        // The handler is attached before the casualty counters and wait flags are reset and the
        // request is sent.
        JalviRo.PVP.Instance.OnAttackResponse += new JalviRo.OnAttackCallback(OnAttackResponse);
        string accountId = enemy.account_id;
        float enemyStrength = enemy.MaxArmyStrength();
        UnityEngine.Debug.Log("AttackPvpEnemy " + accountId);
        string armyXml = UserDataStorage.GetCurrentArmyXmlString();
        float armyStrength = UserDataStorage.GetUserArmyStrength();
        float maxArmyStrength = UserDataStorage.GetMaxArmyStrength;
        this_player_pvp_casualties = 0;
        opponent_pvp_casualties = 0;
        // These flags are set before the request, so a battle that ends before the reply is
        // deferred in FinishStandartPvPBattle instead of being dropped. AttackFromRating must
        // already be set by the caller, because IsFreePvP is read here and sent with the request.
        RecievedForAttackResponse = false;
        WaitingForAttackResponse = true;
        JalviRo.PVP.Instance.Attack(accountId, armyXml, armyStrength, enemyStrength, IsFreePvP());
    }

    public static void SkipPvPBattle() {
        JalviRo.PVP.Instance.OnSkipPvPMatchResponse += new JalviRo.SkipPvPMatchCallback(OnSkipPvPResponse);
        // The skip request is sent with the player's own account id, not an opponent's.
        UnityEngine.Debug.Log("SkipPvPattle " + GetAccountId());
        JalviRo.PVP.Instance.SkipPvPMatch(GetAccountId());
    }

    public static void RevengePlayer() {
        // RevengeMatch must have been set by ShowRevengePreviewForPlayer. Enemy strength is taken
        // from the opponent's saved monster data rather than from MaxArmyStrength as in
        // AttackPvpEnemy.
        UnityEngine.Debug.Log("RevengePlayer, match_id: " + RevengeMatch.ToString());
        JalviRo.PVP.Instance.OnRevengeResponse += new JalviRo.OnRevengeCallback(OnRevengeResponse);
        string armyXml = UserDataStorage.GetCurrentArmyXmlString();
        float armyStrength = UserDataStorage.GetUserArmyStrength();
        float enemyStrength = MonsterDataHelper.GetListMonstersStrength(RevengeMatch.Opponent.ArmyMonsterSaveData);
        this_player_pvp_casualties = 0;
        opponent_pvp_casualties = 0;
        RecievedForAttackResponse = false;
        WaitingForAttackResponse = true;
        ResetShouldGainFlags();
        JalviRo.PVP.Instance.Revenge(RevengeMatch.matchID.ToString(), armyXml, armyStrength, enemyStrength);
    }

    public static void ShowRevengePreviewForPlayer(PVPMatch revengeMatch) {
        UnityEngine.Debug.Log("ShowRevengePreviewForPlayer, match_id: " + revengeMatch.matchID);
        // The previous opponent and its flag are cleared before the request, so a result from an
        // earlier preview cannot be delivered for this one.
        revengeOpponent = null;
        RevengeMatch = revengeMatch;
        HasRevengeOpponentRecieved = false;
        JalviRo.PVP.Instance.OnRevengePreviewResponse += new JalviRo.PVPRevengePreviewCallback(OnRevengePreviewResponse);
        JalviRo.PVP.Instance.RevengePreview(revengeMatch.matchID.ToString());
    }

    public static void SkipRevengePreview() {
        // The preview handler stays subscribed, so a reply that arrives after this call can still
        // fill revengeOpponent and set its flag.
        revengeOpponent = null;
        RevengeMatch = null;
    }

    public static void WaitForPvPWinRewards() {
        // With a server, the rewards are delivered later and only a waiting flag is set. Without
        // one, the locally stored rewards go to LevelCompletedWindow immediately.
        if (GameSettings.USE_SERVER) {
            WaitingForPvPWinRewards = true;
        } else {
            WindowScriptCore<LevelCompletedWindow>.instance.RecieveExternalVictoryRewards(UserDataStorage.GetPvPRewardsFromServer());
        }
    }

    private static void FinishPvPBattleWithDraw(string match_id) {
        UnityEngine.Debug.LogError("FinishPvPBattleWithDraw match_id = " + match_id);
        // The fourth argument to Finish is true only here; the auto-loss path and the normal
        // finish pass false. Both this path and the auto-loss path report through
        // OnFinishUnfinishedMatchResponse, which only logs.
        JalviRo.PVP.Instance.OnFinishResponse += new JalviRo.PVPFinishCallback(OnFinishUnfinishedMatchResponse);
        JalviRo.PVP.Instance.Finish(match_id.ToString(), false, -1, true, true, true);
    }

    private static void FinishUnfinishedPvPBattleWithLoose(string match_id) {
        UnityEngine.Debug.LogError("FinishUnfinishedPvPBattleWithLoose match_id = " + match_id);
        JalviRo.PVP.Instance.OnFinishResponse += new JalviRo.PVPFinishCallback(OnFinishUnfinishedMatchResponse);
        JalviRo.PVP.Instance.Finish(match_id.ToString(), false, -1, false, true, true);
    }

    private static void SaveToFinishPvPBattleWithDraw(string match_id) {
        UnityEngine.Debug.LogError("SaveToFinishPvPBattleWithDraw " + match_id);
        // Only one id is kept under this key, and a later save overwrites it.
        EncryptedPlayerPrefs.SetString(PVP_MATCH_TO_FINISH_WITH_DRAW, match_id);
    }

    private static void RemoveToFinishPvPBattleWithDraw() {
        EncryptedPlayerPrefs.DeleteKey(PVP_MATCH_TO_FINISH_WITH_DRAW);
    }

    public static void CheckForUnfinishedMatch() {
        // A locally saved id takes priority. If one was found, it is finished as a draw and the
        // server is not asked. Otherwise the server is asked for a single defence match with the
        // unfinished-match check on, and any active match comes back as an error code.
        bool hasSavedMatch = CheckToFinishPvPBattleWithDraw();
        if (!hasSavedMatch) {
            JalviRo.PVP.GetMatchesLogParams logParams = new JalviRo.PVP.GetMatchesLogParams();
            logParams.SetMatchTypeParam(JalviRo.PvPMatchType.Defence);
            logParams.SetLimitParam(1);
            logParams.SetCheckUnfinishedMatchParam(1);
            JalviRo.PVP.Instance.OnGetMatchesLogResponse += new JalviRo.PVPMatchesLogCallback(OnCheckForUnfinishedMatchResponse);
            JalviRo.PVP.Instance.GetMatchesLog(logParams);
        }
    }

    private static bool CheckToFinishPvPBattleWithDraw() {
        string matchId = EncryptedPlayerPrefs.GetString(PVP_MATCH_TO_FINISH_WITH_DRAW, string.Empty);
        bool hasMatch = !string.IsNullOrEmpty(matchId);
        if (hasMatch) {
            FinishPvPBattleWithDraw(matchId);
            // The key is removed right after the draw request is sent, not when it succeeds. If
            // that request fails, the match is not retried from the stored id.
            RemoveToFinishPvPBattleWithDraw();
        }
        return hasMatch;
    }

    public static void FinishPvPBattleWithCasualties(bool win) {
        if (AllGuildInfo.InGuildMatch()) {
            FinishGuildWarPvPBattle(win);
        } else {
            FinishStandartPvPBattle(win);
        }
        // The partial save runs on both paths, even when the standard path deferred the finish.
        UserDataStorage.SaveCurrentUserData(new System.Collections.Generic.List<FieldsForPartialCommit>{ FieldsForPartialCommit.attributes, FieldsForPartialCommit.guild_war_victories }, true, true);
    }

    private static void FinishGuildWarPvPBattle(bool win) {
        UnityEngine.Debug.Log("FinishGuildWarPvPBattle win: " + win);
        PVPMatch guildMatch = AllGuildInfo.GetGuildMatch();
        if (guildMatch != null) {
            // A free guild match only sends an empty reward list and changes no counters.
            if (guildMatch.freeGuildPvP) {
                WindowScriptCore<LevelCompletedWindow>.instance.RecieveExternalVictoryRewards(new System.Collections.Generic.List<LevelReward>());
            } else {
                UserDataStorage.achievements.PvpPlayed++;
                // int.Parse throws FormatException if matchID is not numeric.
                int matchId = int.Parse(guildMatch.matchID);
                FinishGuildPvPMatch(matchId, win);
                AllGuildInfo.UpdateGuildPointsAfterPvP(win);
                // Victories, win achievements and the reward exist only for wins. On a loss,
                // nothing here calls RecieveExternalVictoryRewards.
                if (win) {
                    GuildWarData guildWar = AllGuildInfo.GetGuildWar(guildMatch.guildWarId);
                    guildWar.cur_victories++;
                    UserDataStorage.achievements.PvpWins++;
                    UserDataStorage.achievements.GvgWins++;
                    LevelReward reward = AllGuildInfo.GetRewardForGuildMatch(win);
                    System.Collections.Generic.List<LevelReward> rewards = new System.Collections.Generic.List<LevelReward>{ reward };
                    WindowScriptCore<LevelCompletedWindow>.instance.RecieveExternalVictoryRewards(rewards);
                }
            }
        } else {
            UnityEngine.Debug.LogWarning("No Active Guild Wars PvP Match!");
        }
    }

    private static void FinishStandartPvPBattle(bool win) {
        UnityEngine.Debug.Log("FinishPvPBattleWithCasualties win: " + win + ". this_player_pvp_casualties: " + this_player_pvp_casualties + ", opponent_pvp_casualties: " + opponent_pvp_casualties);
        // The result is stored before the deferral check, so the replay in
        // CheckForPvP_OpponetsRecieved finishes with this result.
        Won_PvP_Match = win;
        if (currentPvPMatch == null && WaitingForAttackResponse) {
            WaitingForAttackResponseToFinishMatch = true;
            UnityEngine.Debug.LogWarning("WaitingForAttackResponse");
            return;
        }
        // Streak rules: a non-free win advances pvpStrikes through GetNextWinsCount, a non-free
        // loss sets it to zero, and a free match leaves it unchanged. RevengeSuccessTimes counts
        // every revenge win, free or not.
        if (win) {
            if (!IsFreePvP()) {
                UserDataStorage.pvpStrikes = PvPRewardsDataHelper.GetNextWinsCount(UserDataStorage.pvpStrikes);
                UserDataStorage.achievements.PvpWins++;
                UserDataStorage.SetPvPStrengthForOpponents();
            }
            if (IsRevenge) {
                UserDataStorage.achievements.RevengeSuccessTimes++;
            }
        } else if (!IsFreePvP()) {
            UserDataStorage.pvpStrikes = 0;
        }
        if (!IsFreePvP()) {
            UserDataStorage.achievements.PvpPlayed++;
        }
        if (currentPvPMatch != null) {
            // The rating is computed from the streak as already updated above, then both result
            // windows are told it is ready.
            CalculatePvPRatingForMatch(win, UserDataStorage.pvpStrikes);
            LevelCompletedWindow.RecieveRatingCalculated();
            PvPDefeatWindow.RecieveRatingCalculated();
            if (ShouldGainRatingPoints() && !IsFreePvP()) {
                RatingInfo.AddPlayerRating(JalviRo.RatingType.PvP, JalviRo.RatingDurationType.Weekly, PvPRatingForMatch);
                RatingInfo.AddPlayerRating(JalviRo.RatingType.PvP, JalviRo.RatingDurationType.Monthly, PvPRatingForMatch);
            }
            if (IsRevenge || PvPWindow.ShowMatchLogAfter) {
                WasInMatchLog = true;
            }
            // The revenge state is cleared here, so a later revenge needs a new preview.
            revengeOpponent = null;
            RevengeMatch = null;
            // A revenge takes the stake stored in the match. A non-free attack takes the smaller
            // of Constants.PVP_STEAL_PERCENT times the opponent's gold and
            // Constants.pvp_gold_max_steal_coef times the opponent's level, truncated to int. For
            // example, a percent of 0.1 with 5000 gold and a coefficient of 50 at level 20 gives
            // min(500, 1000) = 500. The stake is computed whether or not the match was won.
            int goldStake = 0;
            if (currentPvPMatch.Is_Revenge) {
                goldStake = currentPvPMatch.stake;
            } else if (!IsFreePvP()) {
                goldStake = (int)UnityEngine.Mathf.Min(Constants.PVP_STEAL_PERCENT * currentPvPMatch.Opponent.gold, Constants.pvp_gold_max_steal_coef * currentPvPMatch.Opponent.level);
            }
            System.Collections.Generic.List<RemoteRewardData> winRewards = new System.Collections.Generic.List<RemoteRewardData>();
            // winReward is always built because its quantity is read later, but it is listed only
            // for a positive stake. Free matches end with an empty reward array.
            RemoteRewardData winReward = UserDataStorage.PvpRewardForWin(goldStake);
            if (goldStake > 0) {
                winRewards.Add(winReward);
            }
            System.Collections.Generic.List<RemoteRewardData> strikeRewards = UserDataStorage.PvPRewardsForStrike();
            System.Collections.Generic.List<RemoteRewardData> allRewards = new System.Collections.Generic.List<RemoteRewardData>();
            if (!IsFreePvP()) {
                allRewards.AddRange(winRewards);
                allRewards.AddRange(strikeRewards);
            }
            pvp_Rewards = allRewards.ToArray();
            int rewardQuantity = -1;
            CalculatePvPTournamentRatingForMatch(UserDataStorage.pvpStrikes);
            // Only non-free wins send a real reward quantity; every other case sends -1. The
            // strike rewards are serialized in the format chosen by UseJsonFormat and sent with
            // the win count for validation, and the opponent is marked as attacked.
            if (win && !IsFreePvP()) {
                rewardQuantity = winReward.reward.quantity;
                string strikeRewardsString = MyUtil.GetObjectString(strikeRewards.ToArray(), UseJsonFormat(), true, true, string.Empty);
                System.Collections.Generic.Dictionary<string, object> actionParams = new System.Collections.Generic.Dictionary<string, object>();
                actionParams.Add("wins", UserDataStorage.pvpStrikes.ToString());
                actionParams.Add("strike_rewards_xml_b64", strikeRewardsString);
                UserData userData = UserDataStorage.dataobj.user_data;
                ValidateAction(ActionType.PVPRewards, userData, actionParams);
                SetPlayerAttacked(currentPvPMatch.Opponent.account_id);
            }
            // This flag is set for losses and free matches too.
            HasPvPRewardsRecieved = true;
            UnityEngine.Debug.Log("FinishPvPBattleWithCasualties match_id = " + currentPvPMatch.matchID);
            if (win) {
                WaitingForWinPvPFinishMatchResponse = true;
            }
            JalviRo.PVP.Instance.OnFinishResponse += new JalviRo.PVPFinishCallback(OnFinishResponse);
            // The match id is saved before Finish is sent. Unless it is removed first, a later
            // CheckForUnfinishedMatch closes this match as a draw. A loss removes any saved id
            // instead.
            if (win) {
                SaveToFinishPvPBattleWithDraw(currentPvPMatch.matchID.ToString());
            } else {
                RemoveToFinishPvPBattleWithDraw();
            }
            JalviRo.PVP.Instance.Finish(currentPvPMatch.matchID.ToString(), win, rewardQuantity, false, ShouldGainRatingPoints(), ShouldGainTournamentPoints());
            // JustWonRating feeds ShouldShowJustoGainedRatingPoints and stays set until
            // ResetShouldGainFlags is called.
            if (win && ShouldGainRatingPoints()) {
                UserDataStorage.AddRatingWin();
                JustWonRating = true;
            }
        } else if (WaitingForAttackResponse) {
            WaitingForAttackResponseToFinishMatch = true;
            UnityEngine.Debug.LogWarning("WaitingForAttackResponse");
        } else {
            UnityEngine.Debug.LogWarning("No Active PvP Match!");
        }
    }

    private static void OnCheckForUnfinishedMatchResponse(JalviRo.GSErrorDescription operationResult, int dataCount, byte[] xmlData) {
        // The method continues only when CheckForErrorRecieved returns false. An active match is
        // then signalled by PVPPlayerHasActiveMatch, and its description carries the match id.
        JalviRo.PVP.Instance.OnGetMatchesLogResponse -= new JalviRo.PVPMatchesLogCallback(OnCheckForUnfinishedMatchResponse);
        bool hasError = CheckForErrorRecieved(operationResult, "OnCheckForUnfinishedMatchResponse", true, null);
        if (hasError) {
            return;
        }
        if (operationResult.ErrorCode == JalviRo.ErrorCodes.PVPPlayerHasActiveMatch) {
            JalviRo.GSActiveMatchErrorDescription activeMatchError = operationResult as JalviRo.GSActiveMatchErrorDescription;
            HandleUnfinishedMatch(activeMatchError);
        }
    }

    private static void OnFinishUnfinishedMatchResponse(JalviRo.GSErrorDescription operationResult, string matchId, byte[] defenceSocialXmlData, bool canAddToFriend, int rewardsCount, byte[] rewardsXmlData, int wins_count) {
        JalviRo.PVP.Instance.OnFinishResponse -= new JalviRo.PVPFinishCallback(OnFinishUnfinishedMatchResponse);
        bool hasError = CheckForErrorRecieved(operationResult, "OnFinishUnfinishedMatchResponse", false, null);
        if (hasError) {
            return;
        }
        if (operationResult.ErrorCode == JalviRo.ErrorCodes.NoError) {
            UnityEngine.Debug.Log("Unfinished match finished sucsessfully");
        } else {
            UnityEngine.Debug.LogError("OnFinishUnfinishedMatchResponse. Error: " + operationResult.ErrorCode + ", message: " + operationResult.Message);
        }
    }

    /// <summary>
    /// Both non-success outcomes, whether no players or a server error code, go to
    /// HandleNoOpponents. There, unless the error check stops it, an empty opponent array is
    /// published so the waiting window gets an answer.
    /// </summary>
    private static void OnGetOpponentsResponse(JalviRo.GSErrorDescription operationResult, int playersCount, byte[] xmlPlayersData, float strikeCurrent, float strikeIntervalStart, float strikeIntervalEnd, bool clientSet) {
        UnityEngine.Debug.Log("OnGetOpponentsResponse " + operationResult.Message + ", Error: " + operationResult.ErrorCode);
        JalviRo.PVP.Instance.OnGetOpponentsResponse -= new JalviRo.PVPGetOpponentsCallback(OnGetOpponentsResponse);
        bool hasError = CheckForErrorRecieved(operationResult, "OnGetOpponentsResponse", false, null);
        if (hasError) {
            return;
        }
        if (operationResult.ErrorCode == JalviRo.ErrorCodes.NoError && playersCount > 0) {
            HandleRecievedOpponents(xmlPlayersData);
        } else if (operationResult.ErrorCode != JalviRo.ErrorCodes.NoError) {
            HandleNoOpponents(operationResult);
        } else {
            HandleNoOpponents(operationResult);
        }
    }

    private static void HandleRecievedOpponents(byte[] xmlPlayersData) {
        // This overwrites any batch that CheckForPvP_OpponetsRecieved has not yet consumed.
        PVPPlayer[] players = MyUtil.BytesToObject<PVPPlayer[]>(xmlPlayersData, true, true, string.Empty);
        recievedOpponets = players;
        HasPvPOpponetsRecieved = true;
    }

    private static void HandleUnfinishedMatchOnOpponents(JalviRo.GSActiveMatchErrorDescription hasActiveError) {
        // The active match is closed as a loss, then an empty result is published so a window
        // waiting for opponents is not left waiting.
        HandleUnfinishedMatch(hasActiveError);
        recievedOpponets = new PVPPlayer[0];
        HasPvPOpponetsRecieved = true;
    }

    private static void HandleUnfinishedMatchInMatchLog(JalviRo.GSActiveMatchErrorDescription hasActiveError) {
        // Both logs are replaced with empty arrays, so the merge in CheckForMatchesLogRecieved
        // delivers an empty list.
        HandleUnfinishedMatch(hasActiveError);
        attackLog = new PVPMatch[0];
        defenceLog = new PVPMatch[0];
        HasMatchLogRecieved = true;
    }

    private static void HandleUnfinishedMatch(JalviRo.GSActiveMatchErrorDescription hasActiveError) {
        long matchId = hasActiveError.ActiveMatchID;
        UnityEngine.Debug.Log("HandleUnfinishedMatch " + matchId);
        // Only a non-free active match costs the streak. If user data is not loaded yet, just
        // ShouldResetPvPStrikes is set on UserDataStorage. The match is closed as a loss in both
        // cases.
        if (hasActiveError.is_free_pvp == 0) {
            if (UserDataStorage.User_Loaded) {
                UserDataStorage.pvpStrikes = 0;
            } else {
                UserDataStorage.ShouldResetPvPStrikes = true;
            }
        }
        FinishUnfinishedPvPBattleWithLoose(matchId.ToString());
    }

    private static void HandleNoOpponents(JalviRo.GSErrorDescription operationResult) {
        // The result goes through CheckForErrorRecieved a second time under this tag; only when
        // that returns false is an empty array published.
        bool hasError = CheckForErrorRecieved(operationResult, "HandleNoOpponents", false, null);
        if (hasError) {
            return;
        }
        UnityEngine.Debug.LogError("HandleNoPoopnents. Error: " + operationResult.ErrorCode + ", Message: " + operationResult.Message);
        recievedOpponets = new PVPPlayer[0];
        HasPvPOpponetsRecieved = true;
    }

    private static void OnRevengePreviewResponse(JalviRo.GSErrorDescription operationResult, byte[] xmlPlayersData) {
        UnityEngine.Debug.Log("OnRevengePreviewResponse " + operationResult.ErrorCode + ", Message: " + operationResult.Message);
        JalviRo.PVP.Instance.OnRevengePreviewResponse -= new JalviRo.PVPRevengePreviewCallback(OnRevengePreviewResponse);
        bool hasError = CheckForErrorRecieved(operationResult, "OnRevengePreviewResponse", false, null);
        if (hasError) {
            return;
        }
        // Only the first deserialized player becomes the revenge opponent. An empty byte array or
        // an error code goes to HandleNoRevengeOpponent.
        if (operationResult.ErrorCode == JalviRo.ErrorCodes.NoError && xmlPlayersData.Length > 0) {
            PVPPlayer[] players = MyUtil.BytesToObject<PVPPlayer[]>(xmlPlayersData, true, false, string.Empty);
            revengeOpponent = players[0];
            HasRevengeOpponentRecieved = true;
        } else {
            HandleNoRevengeOpponent(operationResult);
        }
    }

    private static void OnRevengeResponse(JalviRo.GSErrorDescription operationResult, byte[] data, int wins_count) {
        JalviRo.PVP.Instance.OnRevengeResponse -= new JalviRo.OnRevengeCallback(OnRevengeResponse);
        bool hasError = CheckForErrorRecieved(operationResult, "OnRevengeResponse", false, null);
        if (hasError) {
            return;
        }
        // On success, the streak is taken from the server's wins_count and currentPvPMatch is
        // replaced. RecievedForAttackResponse then lets CheckForPvP_OpponetsRecieved replay a
        // deferred finish. On failure nothing is stored, so such a finish stays pending.
        if (operationResult.ErrorCode == JalviRo.ErrorCodes.NoError && data.Length > 0) {
            UserDataStorage.pvpStrikes = wins_count;
            UnityEngine.Debug.Log("OnRevengeResponse " + operationResult.ErrorCode + ", Message: " + operationResult.Message);
            currentPvPMatch = MyUtil.BytesToObject<PVPMatch>(data, true, false, string.Empty);
            UnityEngine.Debug.LogWarning("PvP Match For Alex: " + currentPvPMatch.matchID);
            RecievedForAttackResponse = true;
        } else if (operationResult.ErrorCode != JalviRo.ErrorCodes.NoError) {
            UnityEngine.Debug.LogError("OnRevengeResponse " + operationResult.ErrorCode + ", Message: " + operationResult.Message);
        } else {
            UnityEngine.Debug.LogWarning("No Revenge PvP Match Recieved");
        }
    }

    private static void HandleNoRevengeOpponent(JalviRo.GSErrorDescription operationResult) {
        bool hasError = CheckForErrorRecieved(operationResult, "HandleNoRevengeOpponent", false, null);
        if (hasError) {
            return;
        }
        if (operationResult.ErrorCode != JalviRo.ErrorCodes.NoError) {
            UnityEngine.Debug.LogError("OnRevengeResponse " + operationResult.ErrorCode + ", Message: " + operationResult.Message);
        } else {
            UnityEngine.Debug.LogWarning("No PvP Match Recieved in Revenge");
        }
        // RevengeMatch is cleared, and the flag leads CheckForPvP_OpponetsRecieved to send
        // PvPWindow an empty array or WaitForResultWindow null.
        RevengeMatch = null;
        HasNoRevengeOpponentRecieved = true;
    }

    private static void OnGetOnlyDefenceMatchesResponse(JalviRo.GSErrorDescription operationResult, int dataCount, byte[] xmlData) {
        JalviRo.PVP.Instance.OnGetMatchesLogResponse -= new JalviRo.PVPMatchesLogCallback(OnGetOnlyDefenceMatchesResponse);
        bool hasError = CheckForErrorRecieved(operationResult, "OnGetOnlyDefenceMatchesResponse", false, null);
        if (hasError) {
            return;
        }
        UnityEngine.Debug.Log("OnGetOnlyDefenceMatchesResponse " + operationResult.ErrorCode + ", Message: " + operationResult.Message + ", dataCount " + dataCount);
        // Every match received here is marked as a defence, and the attack log is emptied, so the
        // merged list holds defence matches only. With no data, an empty defence log is still
        // published.
        if (operationResult.ErrorCode == JalviRo.ErrorCodes.NoError) {
            PVPMatch[] matches = new PVPMatch[0];
            if (xmlData != null && xmlData.Length > 0) {
                matches = MyUtil.BytesToObject<PVPMatch[]>(xmlData, true, true, string.Empty);
                for (int i = 0; i < matches.Length; i++) {
                    matches[i].thisIsDefencer = true;
                }
            } else {
                UnityEngine.Debug.LogWarning("No Defence PvP Matches in log recieved!");
            }
            attackLog = new PVPMatch[0];
            defenceLog = matches;
            HasMatchLogRecieved = true;
        } else {
            UnityEngine.Debug.LogError("OnGetOnlyDefenceMatchesResponse " + operationResult.ErrorCode + ", Message: " + operationResult.Message);
            // An active match is closed as a loss, and a missing player gives empty logs. Any
            // other error code sets no flag, so a waiting MatchLogWindow gets nothing from this
            // response.
            if (operationResult.ErrorCode == JalviRo.ErrorCodes.PVPPlayerHasActiveMatch) {
                HandleUnfinishedMatchInMatchLog(operationResult as JalviRo.GSActiveMatchErrorDescription);
            } else if (operationResult.ErrorCode == JalviRo.ErrorCodes.PVPPlayerNotFound) {
                attackLog = new PVPMatch[0];
                defenceLog = new PVPMatch[0];
                HasMatchLogRecieved = true;
            }
        }
    }
}
