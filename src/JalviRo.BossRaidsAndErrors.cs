/*
 * Sends guild boss-raid requests through the JalviRo.Guilds.Instance singleton and turns server
 * results into client state and error flags. Each request method subscribes a handler to the
 * matching Guilds event and then issues the call. The handler unsubscribes itself, passes the
 * result through CheckForErrorRecieved, deserializes the byte payload, and hands it to
 * AllGuildInfo, UserDataStorage or the rating window, marshalling to the main thread where UI is
 * touched. CheckForErrorRecieved and HandleWebError set shared static error flags and
 * picture-window fields instead of throwing, and the timing loggers keep per-category timestamps
 * between calls.
 */
using System;
using System.Collections.Generic;
using static JalviRo;
using UnityEngine;
using Ionic.Zlib;
using System.Threading;
using static Common;
using System.ComponentModel;
using System.Net;
using Debug = UnityEngine.Debug;

public partial class JalviRo
{
    public enum CachedActions
    {
        EnergySend,
        WarlordUsed,
        Unfriend,
        Accept,
        Decline
    }

    /// <summary>
    /// Test path for the rating window that needs no server: it builds the fake list on the calling
    /// thread, waits 2.5 s on a BackgroundWorker thread, then delivers the list on the main thread.
    /// It throws at once if AllGuildInfo reports no active raid, so callers must check first.
    /// </summary>
    public static void GetBossRaidRatingFake()
    {
        // Sets how many fake rating rows GetFakeElements produces.
        int player_count = 10;

        if (!AllGuildInfo.HasActiveBossRaid())
        {
            throw new Exception("GetBossRaidRating. !AllGuildInfo.HasBossRaid()");
        }

        List<GuildBossRaidRatingData> guildBossRatingList = GuildBossRaidRatingData.GetFakeElements(AllGuildInfo.GetActiveBossRaid(false), player_count);

        // DoWork runs on a thread-pool thread, so the Sleep below delays delivery without blocking
        // the caller.
        var background_worker = new BackgroundWorker();
        background_worker.WorkerReportsProgress = true;
        background_worker.DoWork += (object o, DoWorkEventArgs args) =>
        {
            System.Threading.Thread.Sleep(2500);

            try
            {
                MainThreadInvocator.InvokeInMainThread(() =>
                {
                    // The window may have been closed or may have stopped waiting during the
                    // delay, so the list is only delivered when both conditions still hold;
                    // otherwise it is dropped.
                    if (WindowScriptCore<BossRaidRatingWindow>.IsInstantiatedAndShown() && BossRaidRatingWindow.WaitingForRatingsListToRecieve)
                    {
                        WindowScriptCore<BossRaidRatingWindow>.instance.RecieveRaitingList(guildBossRatingList);
                    }
                });
            }
            catch (Exception e)
            {
                Debug.LogError("GetBossRaidRating. " + e.ToString());
            }
            

            return;
        };

        background_worker.RunWorkerAsync();
    }

    /// <summary>
    /// Subscribes before sending so that a reply arriving immediately is not missed; each call adds
    /// one subscription, which the handler removes on the first reply. The raidId is passed through
    /// unchanged, with -1 as the default.
    /// </summary>
    public static void GetBossRaidRating(long raidId = -1)
    {
        JalviRo.Guilds.Instance.OnGetRaidRatingRecieved += OnGetRaidRatingRecieved;
        JalviRo.Guilds.Instance.GetBossRaidRating(raidId);
    }

    /// <summary>
    /// Handles the rating reply: errors that CheckForErrorRecieved handles end here; NoError fills
    /// the rating window if it is open and waiting; GuildHasNoActiveRaids clears the cached raid;
    /// any other code is ignored.
    /// </summary>
    private static void OnGetRaidRatingRecieved(GSErrorDescription operationResult, byte[] result_data)
    {
        // Unsubscribing first keeps a later rating reply from reaching this handler again unless
        // GetBossRaidRating subscribes it anew.
        JalviRo.Guilds.Instance.OnGetRaidRatingRecieved -= OnGetRaidRatingRecieved;

        // Passing true as can_continue_without_reset means web failures here are logged without
        // raising the internet or web error flags.
        bool needToReturn = JalviRo.CheckForErrorRecieved(operationResult, "OnGetRaidRatingRecieved", true);
        if (needToReturn)
        {
            return;
        }

        if (operationResult.ErrorCode == ErrorCodes.NoError)
        {
            List<GuildBossRaidRatingData> guildBossRatingList = new List<GuildBossRaidRatingData>();
            // A null result from deserialization leaves the list empty, so a waiting window still
            // receives a list with zero entries rather than nothing.
            GuildBossRaidRatingData[] serializedRating = MyUtil.BytesToObject<GuildBossRaidRatingData[]>(result_data, true, false, "players");
            if (serializedRating != null)
            {
                guildBossRatingList.AddRange(serializedRating);
            }

            try
            {
                // Window access is moved to the main thread because this reply can arrive on
                // another thread and Unity objects are meant to be touched from the main thread.
                MainThreadInvocator.InvokeInMainThread(() =>
                 {
                     if (WindowScriptCore<BossRaidRatingWindow>.IsInstantiatedAndShown() && BossRaidRatingWindow.WaitingForRatingsListToRecieve)
                     {
                         WindowScriptCore<BossRaidRatingWindow>.instance.RecieveRaitingList(guildBossRatingList);
                     }
                 });
            }
            catch (Exception e)
            {
                Debug.LogError("GetBossRaidRating. " + e.ToString());
            }
        }
        else if(operationResult.ErrorCode == ErrorCodes.GuildHasNoActiveRaids)
        {
            AllGuildInfo.UpdateBossRaid(null);
        }
        
    }

    /// <summary>
    /// Asks the server for the guild's current raid; the reply is handled by
    /// OnGetActiveRaidRecieved, which updates AllGuildInfo.
    /// </summary>
    public static void GetActiveBossRaid()
    {
        JalviRo.Guilds.Instance.OnGetActiveRaidRecieved += OnGetActiveRaidRecieved;
        JalviRo.Guilds.Instance.GetActiveBossRaid();
    }

    /// <summary>
    /// NoError with a payload stores the decoded raid; NoError with no payload and
    /// GuildHasNoActiveRaids both store null, so AllGuildInfo ends up with no raid either way.
    /// </summary>
    private static void OnGetActiveRaidRecieved(GSErrorDescription operationResult, byte[] result_data)
    {
        JalviRo.Guilds.Instance.OnGetActiveRaidRecieved -= OnGetActiveRaidRecieved;

        bool needToReturn = JalviRo.CheckForErrorRecieved(operationResult, "OnGetActiveRaidRecieved", true);
        if (needToReturn)
        {
            return;
        }

        if (operationResult.ErrorCode == ErrorCodes.NoError)
        {
            GuildBossRaidData guildBossRaid = null;
            if (result_data != null)
            {
                // Decodes the payload using the "guild_raid" name, with the same flag values as
                // the completed-raid and start-raid replies.
                guildBossRaid = MyUtil.BytesToObject<GuildBossRaidData>(result_data, true, true, "guild_raid");
                Debug.Log("guildBossRaid " + guildBossRaid.ToString());
            }

            AllGuildInfo.UpdateBossRaid(guildBossRaid);
        }
        else if (operationResult.ErrorCode == ErrorCodes.GuildHasNoActiveRaids)
        {
            AllGuildInfo.UpdateBossRaid(null);
        }
    }


    /// <summary>
    /// Requests the guild's last completed raid; OnGetLastCompletedRaidRecieved stores the result
    /// through UpdateCompletedBossRaid.
    /// </summary>
    public static void GetCompletedBossRaid()
    {
        JalviRo.Guilds.Instance.OnGetLastCompletedRaidRecieved += OnGetLastCompletedRaidRecieved;
        JalviRo.Guilds.Instance.GetLastCompletedGuildBossRaid();
    }

    /// <summary>
    /// Same shape as the active-raid handler, but it writes the completed-raid slot, and two
    /// distinct codes (member has none, guild has none) both clear it.
    /// </summary>
    private static void OnGetLastCompletedRaidRecieved(GSErrorDescription operationResult, byte[] result_data)
    {
        JalviRo.Guilds.Instance.OnGetLastCompletedRaidRecieved -= OnGetLastCompletedRaidRecieved;

        bool needToReturn = JalviRo.CheckForErrorRecieved(operationResult, "OnGetLastCompletedRaidRecieved", true);
        if (needToReturn)
        {
            return;
        }

        if (operationResult.ErrorCode == ErrorCodes.NoError)
        {
            GuildBossRaidData lastBossRaid = null;
            if (result_data != null)
            {
                lastBossRaid = MyUtil.BytesToObject<GuildBossRaidData>(result_data, true, true, "guild_raid");
                Debug.Log("lastBossRaid " + lastBossRaid.ToString());
            }

            AllGuildInfo.UpdateCompletedBossRaid(lastBossRaid);
        }
        else if(operationResult.ErrorCode == ErrorCodes.MemberHasNoCompletedRaids || operationResult.ErrorCode == ErrorCodes.GuildHasNoCompletedRaids)
        {
            AllGuildInfo.UpdateCompletedBossRaid(null);
        }
    }

    /// <summary>
    /// Runs two requests in sequence, last completed raid first, then active raid, and reports both
    /// together through one ReceiveCheckForBossRaids call on the main thread. If either reply is an
    /// error that CheckForErrorRecieved handles, the chain stops there and ReceiveCheckForBossRaids
    /// is not called.
    /// </summary>
    public static void CheckForBossRaids()
    {
        // Closure locals carry the first reply's result into the second callback; they stay null
        // when a reply has no payload or a non-NoError code that is not handled.
        GuildBossRaidData lastBossRaid = null;
        GuildBossRaidData curBossRaid = null;
        // Declared as null before assignment so each lambda can refer to itself when
        // unsubscribing; a delegate variable cannot be used inside its own initializer.
        GetBossRaidCallback onCheckForLast = null;
        GetBossRaidCallback onCheckForCur = null;
        onCheckForLast = (GSErrorDescription operationResult, byte[] result_data) =>
        {
            JalviRo.Guilds.Instance.OnGetLastCompletedRaidRecieved -= onCheckForLast;

            bool needToReturn = JalviRo.CheckForErrorRecieved(operationResult, "onCheckForLast", true);
            if (needToReturn)
            {
                Debug.LogError("onCheckForLast has error");
                return;
            }
            // Codes other than NoError that CheckForErrorRecieved did not handle (for example
            // GuildHasNoCompletedRaids) fall through with lastBossRaid still null, and the chain
            // continues.
            if (operationResult.ErrorCode == ErrorCodes.NoError)
            {
                if (result_data != null)
                {
                    lastBossRaid = MyUtil.BytesToObject<GuildBossRaidData>(result_data, true, true, "guild_raid");
                    Debug.Log("lastBossRaid " + lastBossRaid.ToString());
                    
                }
            }

            // The active-raid callback is created and subscribed only inside the first reply,
            // which guarantees the second request is not sent before the first result is stored.
            onCheckForCur = (GSErrorDescription curOperationResult, byte[] cur_result_data) =>
            {
                JalviRo.Guilds.Instance.OnGetActiveRaidRecieved -= onCheckForCur;

                bool curNeedToReturn = JalviRo.CheckForErrorRecieved(curOperationResult, "onCheckForCur", true);
                if (curNeedToReturn)
                {
                    Debug.LogError("onCheckForCur has error");
                    return;
                }

                if (curOperationResult.ErrorCode == ErrorCodes.NoError)
                {
                    if (cur_result_data != null)
                    {
                        curBossRaid = MyUtil.BytesToObject<GuildBossRaidData>(cur_result_data, true, true, "guild_raid");
                        Debug.Log("curBossRaid " + curBossRaid.ToString());
                    }
                }

                // This is the only place the combined result is reported; either raid may be null,
                // for example both are null when the guild has no raids of either kind.
                MainThreadInvocator.InvokeInMainThread(() =>
                {
                    AllGuildInfo.ReceiveCheckForBossRaids(curBossRaid, lastBossRaid);
                });
            };

            JalviRo.Guilds.Instance.OnGetActiveRaidRecieved += onCheckForCur;
            JalviRo.Guilds.Instance.GetActiveBossRaid();
        };

        JalviRo.Guilds.Instance.OnGetLastCompletedRaidRecieved += onCheckForLast;
        JalviRo.Guilds.Instance.GetLastCompletedGuildBossRaid();

        
    }

    /// <summary>
    /// Starts a raid by id; on success the handler records the returned raid both in
    /// UserDataStorage and in AllGuildInfo.
    /// </summary>
    public static void StartBossRaid(int raidId)
    {
        JalviRo.Guilds.Instance.OnStartRaidRecieved += OnStartRaidRecieved;
        JalviRo.Guilds.Instance.StartBossRaid(raidId);
    }

    /// <summary>
    /// Only NoError leads to any state change; other unhandled codes leave both stores untouched.
    /// </summary>
    private static void OnStartRaidRecieved(GSErrorDescription operationResult, byte[] result_data)
    {
        JalviRo.Guilds.Instance.OnStartRaidRecieved -= OnStartRaidRecieved;

        bool needToReturn = JalviRo.CheckForErrorRecieved(operationResult, "OnStartRaidRecieved", true);
        if (needToReturn)
        {
            return;
        }

        if (operationResult.ErrorCode == ErrorCodes.NoError)
        {
            GuildBossRaidData guildBossRaid = null;
            if (result_data != null)
            {
                guildBossRaid = MyUtil.BytesToObject<GuildBossRaidData>(result_data, true, true, "guild_raid");
                Debug.Log("Start guildBossRaid " + guildBossRaid.ToString());
            }

            // Both stores receive the same reference, which is null when the success reply carried
            // no payload.
            UserDataStorage.AddActiveBossRaid(guildBossRaid);
            AllGuildInfo.UpdateBossRaid(guildBossRaid);
        }
    }

    /// <summary>
    /// Reports damage dealt to the current raid boss; the reply carries the raid's updated state,
    /// which replaces the cached raid.
    /// </summary>
    public static void SendRaidBossDamage(int damage)
    {
        JalviRo.Guilds.Instance.OnSendRaidBossDamageRecieved += OnSendRaidBossDamageRecieved;
        JalviRo.Guilds.Instance.SendRaidBossDamage(damage);
    }

    private static void OnSendRaidBossDamageRecieved(GSErrorDescription operationResult, byte[] result_data)
    {
        JalviRo.Guilds.Instance.OnSendRaidBossDamageRecieved -= OnSendRaidBossDamageRecieved;

        bool needToReturn = JalviRo.CheckForErrorRecieved(operationResult, "OnSendRaidBossDamageRecieved", true);
        if (needToReturn)
        {
            return;
        }

        if (operationResult.ErrorCode == ErrorCodes.NoError)
        {
            GuildBossRaidData guildBossRaid = null;
            if (result_data != null)
            {
                // Unlike the other raid replies, this decode passes false as its third argument.
                guildBossRaid = MyUtil.BytesToObject<GuildBossRaidData>(result_data, true, false, "guild_raid");
                Debug.Log("Send Damage guildBossRaid " + guildBossRaid.ToString());
            }
            AllGuildInfo.UpdateBossRaid(guildBossRaid);
        }
    }

    /// <summary>
    /// Sends a guild check-in; the reply carries only a result code, and the handler does nothing
    /// beyond the shared error handling.
    /// </summary>
    public static void CheckInGuild()
    {
        JalviRo.Guilds.Instance.OnCheckInGuildReceived += HandleOnCheckInGuildReceived;
        JalviRo.Guilds.Instance.CheckInGuild();
    }

    /// <summary>
    /// The return value of CheckForErrorRecieved is not needed here because nothing follows it in
    /// this handler.
    /// </summary>
    static void HandleOnCheckInGuildReceived(GSErrorDescription operationResult)
    {
        JalviRo.Guilds.Instance.OnCheckInGuildReceived -= HandleOnCheckInGuildReceived;
        CheckForErrorRecieved(operationResult, "HandleOnCheckInGuildReceived", true);
    }

    /// <summary>
    /// Sets a flag only; no UI is shown here.
    /// </summary>
    public static void RecieveVersionError()
    {
    	HasVersionErrorRecieved = true;
    }
    
    public static void RecieveInternetError()
    {
    	HasInternetErrorRecieved = true;
    }
    
    /// <summary>
    /// Unlike the neighbouring setters, this one also sets HasErrorAndForbidToCommit and shows the
    /// install error picture immediately.
    /// </summary>
    public static void ReceiveInstallFromWrongLocationError()
    {
    	HasErrorAndForbidToCommit = true;
        ErrorPictureWindow.ShowMessage(ErrorPictureWindow.ErrorType.INSTALL_ERROR);
    }
    
    public static void RecieveCheaterError()
    {
    	HasCheaterErrorRecieved = true;
    }

    /// <summary>
    /// Translates a server error code into a picture-window message type and sets the flag asking
    /// for that window. Unmapped codes, NoError among them, clear the flag and leave
    /// PictureWindowTypeToShow at its previous value. pictureWindowIntInfo is reset to -1 on every
    /// call and only the two cannot-join codes overwrite it.
    /// </summary>
    public static void HasErrorToShowInPictWindow(GSErrorDescription operationResult)
    {
        NeedToShowPictureWindowOnAnswer = true;
        pictureWindowIntInfo = -1;

        switch (operationResult.ErrorCode)
        {
            case ErrorCodes.CurrentOfficersCountIsCrowded:
                PictureWindowTypeToShow = PictureWindow.ShowMessageType.CURRENT_OFFICERS_COUNT_IS_CROWDED; break;
            case ErrorCodes.GuildNotFoundException:
                PictureWindowTypeToShow = PictureWindow.ShowMessageType.GUILD_NOT_FOUND_EXCEPTION; break;
            case ErrorCodes.GuildIntegrityException:
                PictureWindowTypeToShow = PictureWindow.ShowMessageType.GUILD_INTEGRITY_EXCEPTION; break;
            case ErrorCodes.GuildWarExistException:
                PictureWindowTypeToShow = PictureWindow.ShowMessageType.GUILD_WAR_EXIST_EXCEPTION; break;
            case ErrorCodes.GuildWarLimitException:
                PictureWindowTypeToShow = PictureWindow.ShowMessageType.GUILD_WAR_LIMIT_EXCEPTION; break;
            case ErrorCodes.RequirementsException:
                PictureWindowTypeToShow = PictureWindow.ShowMessageType.REQUIREMENTS_EXCEPTION; break;
            // The mapped type is not always named after the code: UpgradeNotExists becomes
            // GUILD_ACCESS_DENIED and ProfileNotFoundError becomes GUILD_MEMBER_NOT_EXIST.
            case ErrorCodes.UpgradeNotExists:
                PictureWindowTypeToShow = PictureWindow.ShowMessageType.GUILD_ACCESS_DENIED; break;
            case ErrorCodes.GuildFoundException:
                PictureWindowTypeToShow = PictureWindow.ShowMessageType.GUILD_FOUND_EXCEPTION; break;
            case ErrorCodes.MemberExceedException:
                PictureWindowTypeToShow = PictureWindow.ShowMessageType.MEMBER_EXCEED_EXCEPTION; break;
            case ErrorCodes.MemberRequestExistException:
                PictureWindowTypeToShow = PictureWindow.ShowMessageType.MEMBER_REQUEST_EXIST_EXCEPTION; break;
            case ErrorCodes.ProfileNotFoundError:
                PictureWindowTypeToShow = PictureWindow.ShowMessageType.GUILD_MEMBER_NOT_EXIST; break;
            case ErrorCodes.GuildNotEnoughResource:
                PictureWindowTypeToShow = PictureWindow.ShowMessageType.GUILD_NOT_ENOUGH_RESOURCE; break;
            case ErrorCodes.NewGuildMemberRankEqualOld:
                PictureWindowTypeToShow = PictureWindow.ShowMessageType.NEW_GUILD_MEMBER_RANK_EQUAL_OLD; break;
            case ErrorCodes.RankProfileLessThenRankMember:
                PictureWindowTypeToShow = PictureWindow.ShowMessageType.RANK_PROFILE_LESS_THEN_RANK_MEMBER; break;
            case ErrorCodes.ProfilePermissionError:
                PictureWindowTypeToShow = PictureWindow.ShowMessageType.PROFILE_PERMISSION_ERROR; break;
            case ErrorCodes.GuildMemberRankIsNotValid:
                PictureWindowTypeToShow = PictureWindow.ShowMessageType.GUILD_MEMBER_RANK_IS_NOT_VALID; break;
            case ErrorCodes.PlayerNotInGuildException:
                PictureWindowTypeToShow = PictureWindow.ShowMessageType.PLAYER_NOT_IN_GUILD_ERROR; break;
            case ErrorCodes.PlayerAlreadyInGuildException:
                PictureWindowTypeToShow = PictureWindow.ShowMessageType.PLAYER_ALREADY_IN_GUILD_ERROR; break;
            case ErrorCodes.SelfPlayerNotInGuildException:
                PictureWindowTypeToShow = PictureWindow.ShowMessageType.SELF_PLAYER_NOT_IN_GUILD_ERROR; break;
            case ErrorCodes.SelfPlayerAlreadyInGuildException:
                PictureWindowTypeToShow = PictureWindow.ShowMessageType.SELF_PLAYER_ALREADY_IN_GUILD_ERROR; break;
            case ErrorCodes.SwapWithYourselfException:
                PictureWindowTypeToShow = PictureWindow.ShowMessageType.SWAP_WITH_YOURSELF_ERROR; break;
            case ErrorCodes.MemberRequestNotExistException:
                PictureWindowTypeToShow = PictureWindow.ShowMessageType.MEMBER_REQUEST_NOT_EXIST_EXCEPTION; break;
            case ErrorCodes.GuildContainsNotOnlyGuildMasterError:
                PictureWindowTypeToShow = PictureWindow.ShowMessageType.GUILD_HAS_MEMBERS; break;
            // Both codes share one branch because each needs the seconds-left value from the
            // derived GSCantJoinGuildErrorDescription; the result must be of that type for these
            // codes, and the message type is chosen afterwards from the code.
            case ErrorCodes.YouCannotAddMemberInGuild:
            case ErrorCodes.YouCannotJoinGuild:
                GSCantJoinGuildErrorDescription allInfo = operationResult as GSCantJoinGuildErrorDescription;
                pictureWindowIntInfo = allInfo.secondsLeft;
                if(operationResult.ErrorCode == ErrorCodes.YouCannotAddMemberInGuild)
                {
                    PictureWindowTypeToShow = PictureWindow.ShowMessageType.CAN_NOT_ADD_GUILD_MEMBER;
                }
                else
                {
                    PictureWindowTypeToShow = PictureWindow.ShowMessageType.CAN_NOT_JOIN_GUILD;
                }
            break;
            case ErrorCodes.GuildWasDisbandedBecauseOfInfluence:
                PictureWindowTypeToShow = PictureWindow.ShowMessageType.GUILD_DISBANNED_CAUSE_INFLUENCE; break;
            default:
                NeedToShowPictureWindowOnAnswer = false; break;
        }
    }

    // returns if needed to return from caller
    public static bool CheckForErrorRecieved(JalviRo.GSErrorDescription operationResult, string add_string, bool can_continue_without_reset = false, List<ErrorCodes> ignore_errors = null, bool dont_add_to_queue = false)
    {
        // Returns true when the error was fully dealt with here, so the caller stops; it returns
        // false for NoError, for BankItemNotTicket and for any code not listed, leaving the caller
        // to branch on ErrorCode itself. The codes in this local list are routed to HandleWebError
        // and marked handled.
        List<ErrorCodes> ignoreErrorsList = new List<ErrorCodes>
                                                {
                                                    ErrorCodes.PVPMatchCreateError,
                                                    ErrorCodes.PVPMatchNotFoundError,
                                                    ErrorCodes.PVPMatchCanRevengeError,
                                                    ErrorCodes.PVPPlayerNotFound,
                                                    ErrorCodes.PVPMatchCanFinishError,
                                                    ErrorCodes.PVPMatchFinishError,
                                                    ErrorCodes.PVPMatchDistributeRewardsError
                                                };

        bool isErrorSuccessfullyHandled = false;
        // Checked before any window mapping so a cheater result only raises the cheater flag and
        // returns true at once.
        if (operationResult.ErrorCode == ErrorCodes.ProfileIsCheater)
        {
            RecieveCheaterError();
            return true;
        }

        // With a non-empty ignore_errors list, the picture-window mapping runs only for codes that
        // are in that list; for example a list holding GuildFoundException suppresses the window
        // for MemberExceedException. With a null or empty list, every code is mapped.
        bool showWindow = true;
        if (ignore_errors != null && ignore_errors.Count > 0)
        {
            showWindow = ignore_errors.Contains(operationResult.ErrorCode);
        }

        if (showWindow)
        {
            HasErrorToShowInPictWindow(operationResult);
        }

        if (ignoreErrorsList.Contains(operationResult.ErrorCode))
        {
            isErrorSuccessfullyHandled = true;
            HandleWebError(operationResult, add_string, can_continue_without_reset);
        }

        // Transport, commit and parsing failures go to HandleWebError, which may raise the
        // internet or web error flags depending on can_continue_without_reset.
        if (operationResult.ErrorCode == ErrorCodes.WebError || operationResult.ErrorCode == ErrorCodes.GSRequestFail ||
            operationResult.ErrorCode == ErrorCodes.ProfileCommitError || operationResult.ErrorCode == ErrorCodes.TransactionDoesNotExist ||
            operationResult.ErrorCode == ErrorCodes.ProfileUnserializeError || operationResult.ErrorCode == ErrorCodes.UNFINISHED_ERROR_CODE)
        {
            isErrorSuccessfullyHandled = true;
            HandleWebError(operationResult, add_string, can_continue_without_reset);
        }
        else if (operationResult.ErrorCode == ErrorCodes.BankItemNotTicket)
        {
            Debug.LogError("CheckForErrorRecieved " + add_string + ". " + operationResult.ErrorCode + " " + operationResult.Message);
        }
        else if (operationResult.ErrorCode == ErrorCodes.ServerMaintenanceError)
        {
            isErrorSuccessfullyHandled = true;
            // Maintenance, version and integrity results set their own flags and never reach
            // HandleWebError.
            HasServerMaintenanceRecieved = true;
        }
        else if (operationResult.ErrorCode == ErrorCodes.StrictByAppVersionError)
        {
            isErrorSuccessfullyHandled = true;
            HasVersionErrorRecieved = true;
        }
        else if (operationResult.ErrorCode == ErrorCodes.ClientAppVersionIsGreaterError)
        {
            isErrorSuccessfullyHandled = true;
            HasInternetErrorRecieved = true;
        }
        else if (operationResult.ErrorCode == ErrorCodes.ProfileIntegrityError)
        {
            isErrorSuccessfullyHandled = true;
            HasProfileIntegrityErrorRecieved = true;
        }
        else if (operationResult.ErrorCode == ErrorCodes.NoError)
        {
            // A successful result keeps the client's server clock in step using the reply's
            // timestamp.
            UserDataStorage.SetServerTime(operationResult.timestamp);
        }
        else if (operationResult.ErrorCode == ErrorCodes.SteamFinalizeFailure || operationResult.ErrorCode == ErrorCodes.SteamDeadlineException)
        {
            // The codes in this and the following branches are marked handled with no further
            // action here, so the caller returns; any picture window was already requested by the
            // mapping above.
            isErrorSuccessfullyHandled = true;
        }
        else if (operationResult.ErrorCode == ErrorCodes.SteamBuyException)
        {
            isErrorSuccessfullyHandled = true;
        }
        else if (operationResult.ErrorCode == ErrorCodes.IncorrectEmailError || operationResult.ErrorCode == ErrorCodes.IncorrectEmailError)
        {
            isErrorSuccessfullyHandled = true;
        }
        else if (operationResult.ErrorCode == ErrorCodes.NotEnoughContribution || operationResult.ErrorCode == ErrorCodes.ShieldExists)
        {
            isErrorSuccessfullyHandled = true;
        }
        else if (operationResult.ErrorCode == ErrorCodes.CastleAlreadyUpdate ||
            operationResult.ErrorCode == ErrorCodes.NoNextLevelException ||
            operationResult.ErrorCode == ErrorCodes.BuildingAlreadyUpdated ||
            operationResult.ErrorCode == ErrorCodes.NewGuildMemberCannotDonate)
        {
            isErrorSuccessfullyHandled = true;
        }

        return isErrorSuccessfullyHandled;
    }

    /// <summary>
    /// Logs the failure and, when the exception is a WebException with a response, also logs the
    /// HTTP status. With can_continue_without_reset false it raises HasInternetErrorRecieved for
    /// WebError and GSRequestFail and HasWebErrorRecieved for other codes; for example
    /// ProfileCommitError raises the web error flag. With it true, nothing beyond logging happens.
    /// </summary>
    static void HandleWebError(GSErrorDescription operationResult, string add_string, bool can_continue_without_reset = false)
    {
        bool showError = false;

        string debugString = add_string + " HandleWebError. ErrorCode: " + operationResult.ErrorCode + ", Message: " + operationResult.Message;
        string webStatusString = string.Empty;

        Debug.LogError(debugString);
        if (operationResult.Exception is WebException)
        {
            WebException webException = operationResult.Exception as WebException;
            // Stays -1 when there is no response, such as a connection that never reached the
            // server.
            int statusCodeInt = -1;

            var webResponse = webException.Response;
            if (webResponse != null)
            {
                UnityEngine.Debug.Log("resp url" + webResponse.ResponseUri);
                // Treats any response as an HTTP response so its status code can be read.
                HttpWebResponse responseHttpWeb = (HttpWebResponse)webResponse;
                if (responseHttpWeb != null)
                {
                    UnityEngine.Debug.Log("http_resp " + responseHttpWeb.Server);
                    HttpStatusCode statusCode = responseHttpWeb.StatusCode;
                    // The enum is cast to its numeric HTTP code for the log line, for example
                    // NotFound becomes 404.
                    statusCodeInt = (int)statusCode;
                    webStatusString = add_string + ". HandleWebError. WebException Status: " + webException.Status + ", statusCode: " + statusCode + ", status_code_int " + statusCodeInt;
                    Debug.LogError(webStatusString);
                }
            }

            // Every branch, including default, sets showError to true, so whenever the exception
            // is a WebException, whatever its status, the flags below depend only on
            // can_continue_without_reset.
            switch (webException.Status)
            {
                case WebExceptionStatus.ProtocolError:
                    showError = true;
                    break;
                case WebExceptionStatus.ConnectFailure:
                    showError = true;
                    break;
                case WebExceptionStatus.Timeout:
                    showError = true;
                    break;
                default:
                    showError = true;
                    break;
            }
        }
        else
        {
            showError = true;
        }

        if (showError && !can_continue_without_reset)
        {
            if (operationResult.ErrorCode == ErrorCodes.WebError || operationResult.ErrorCode == ErrorCodes.GSRequestFail)
            {
                HasInternetErrorRecieved = true;
            }
            else
            {
                HasWebErrorRecieved = true;
            }
        }
    }


    /// <summary>
    /// Logs two numbers when tracing is on: m, the milliseconds since the previous call of this
    /// logger, and s_m, the milliseconds since StartTestData. Intervals of 1000 ms or more are
    /// logged as errors and shorter ones as warnings. For example, if the previous call was at 200
    /// ms and this one is at 1700 ms, m is 1500 and the line is logged as an error.
    /// </summary>
    public static void LogTimeString(string string_descr)
    {
        if (!TRACE_TIME_STRING)
        {
            return;
        }

        TimeSpan allTimeSpan = DateTime.Now - StartTestData;
        int allInt = (int) allTimeSpan.TotalMilliseconds;

        TimeSpan mySpan = DateTime.Now - TestData;
        // Resetting the marker here makes each interval run from the previous call rather than
        // from start-up; the first call measures from whatever TestData already held.
        TestData = DateTime.Now;
        // The int cast drops the fractional milliseconds.
        int myInt = (int)mySpan.TotalMilliseconds;

        string addString = "LogTimeString. " + string_descr + ". m: " + myInt + ", s_m: " + allInt;
        if (myInt >= 1000)
        {
            UnityEngine.Debug.LogError(addString);
        }
        else
        {
            UnityEngine.Debug.LogWarning(addString);
        }

        Initializer.SetTimeTestString(addString, false);
    }

    /// <summary>
    /// Same scheme as LogTimeString, but with its own TestAssetsData marker, so asset timings do
    /// not disturb the general interval; it adds no prefix to the message.
    /// </summary>
    public static void LogAssetsTimeString(string string_descr)
    {
        if (!TRACE_ASSETS_TIME_STRING)
        {
            return;
        }

        TimeSpan allTimeSpan = DateTime.Now - StartTestData;
        int allInt = (int)allTimeSpan.TotalMilliseconds;

        TimeSpan mySpan = DateTime.Now - TestAssetsData;
        TestAssetsData = DateTime.Now;
        int myInt = (int)mySpan.TotalMilliseconds;

        string addString = string_descr + ". m: " + myInt + ", s_m: " + allInt;
        if (myInt >= 1000)
        {
            UnityEngine.Debug.LogError(addString);
        }
        else
        {
            UnityEngine.Debug.LogWarning(addString);
        }

        Initializer.SetTimeTestString(addString, false);
    }

    /// <summary>
    /// Uses its own marker and a lower 100 ms threshold, so a sector XML step of 150 ms is already
    /// logged as an error.
    /// </summary>
    public static void LogSectorsXmlTimeString(string string_descr)
    {
        if (!TRACE_SECTORS_XML_TIME_STRING)
        {
            return;
        }

        TimeSpan allTimeSpan = DateTime.Now - StartTestData;
        int allInt = (int)allTimeSpan.TotalMilliseconds;

        TimeSpan mySpan = DateTime.Now - TestSectorsXmlData;
        TestSectorsXmlData = DateTime.Now;
        int myInt = (int)mySpan.TotalMilliseconds;

        string addString = "LogSectorsXmlTimeString " + string_descr + ". m: " + myInt + ", s_m: " + allInt;
        if (myInt >= 100)
        {
            UnityEngine.Debug.LogError(addString);
        }
        else
        {
            UnityEngine.Debug.LogWarning(addString);
        }

        Initializer.SetTimeTestString(addString, false);
    }

    public static void RecieveApplicationPause(bool pause)
	{
		if (GameSettings.USE_SERVER && JalviRoInited)
		{
		}
	}
}

/// <summary>
/// Plain record of gem counts: gems bought, the player's gem balance, the profile data's gem figure
/// and gems spent per category, plus a cheater marker kept as a string.
/// </summary>
public class ProfileLoadInfo
{
    public int bought_in_bank_gems;
    public int bought_in_bundles_gems;

    public string detected_as_cheater;

    public int player_gems;

    public int profile_data_gems;

    public int spent_on_backpack_slots;

    public int spent_on_guild_donations;

    public int spent_on_items;

    public int spent_on_summon;

    public ProfileLoadInfo()
    {
    }

    public override string ToString()
    {
        // Placeholders 0 to 8 follow the argument order of the call below; a null
        // detected_as_cheater formats as an empty string.
        string txt = @"bought_in_bank_gems: {0}, bought_in_bundles_gems: {1}, detected_as_cheater: {2}, player_gems: {3}, profile_data_gems: {4}, spent_on_backpack_slots: {5}, spent_on_guild_donations: {6}, spent_on_items: 0,: {7}, spent_on_summon: 0: {8}";
        
        return string.Format(txt, bought_in_bank_gems, bought_in_bundles_gems, detected_as_cheater, player_gems, profile_data_gems, spent_on_backpack_slots, spent_on_guild_donations, spent_on_items, spent_on_summon);
    }
}
