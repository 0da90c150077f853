/*
 * Keeps guild results as static boolean flags: service callbacks such as RecieveEnteredGuild only
 * set a flag, and CheckForGuildsRecieved, called repeatedly, clears each raised flag and hands the
 * result to the matching window. ResetGuildVariables lowers every flag and drops the search
 * results. Guild data lives in AllGuildInfo, which is created once guilds are unlocked and it is
 * neither ready nor already starting. Donate changes the local contribution and guild influence as
 * soon as the request is sent, without waiting for the reply.
 */
using System.Collections.Generic;
using static JalviRo;
using UnityEngine;
using static Common;

public partial class JalviRo
{
    /// <summary>
    /// Clears only flags and searchedGuilds; AllGuildInfo and the other received data stay as they
    /// are.
    /// </summary>
    static void ResetGuildVariables()
    {
        AllGuildsInfoRecieved = false;
        UpdatedGuildRecieved = false;
        MustUpdateGuildRecieved = false;
        MemberChangedRecieved = false;
        GuildWarsRecieved = false;
        HasSearchGuildsRecieved = false;

        EnteredGuildRecieved = false;
        EnteredGuildFailedRecieved = false;
        CreatedGuildRecieved = false;
        LeavedGuildRecieved = false;
        DropGuildRecieved = false;
        ChangedRankRecieved = false;

        searchedGuilds = null;

        EditGuildResultRecieved = false;
        EditGuildResultRecievedError = false;

        UpgradeGuildResultRecieved = false;
        UpgradeGuildResultRecievedError = false;

        HasGuildWarMatchRecieved = false;

        HasGuildPostsRecieved = false;

        HasNewGuildPostsRecieved = false;

        EnemyGuildWarsRecieved = false;
    }

    // GETTING
    public static void CheckForGuildsRecieved()
    {
        // These branches form one else-if chain, so at most one of them is delivered per call; any
        // other raised flag in the chain stays set for a later call, taken in this priority order.
        // E.g. with EnteredGuildRecieved and LeavedGuildRecieved both set, the first call handles
        // the enter result and the next call the leave result.
        if (AllGuildsInfoRecieved)
        {
            AllGuildsInfoRecieved = false;

            // deny attack if player already finished the fight, but we have old info
            CheckForFinishGvGWithDraw();

            WindowScriptCore<MapWindow>.instance.RecieveGuilds();
        }
        else if (EnteredGuildRecieved)
        {
            EnteredGuildRecieved = false;
            GuildWaitWindow.RecieveEnterGuildResult(true);
        }
        else if (EnteredGuildFailedRecieved)
        {
            EnteredGuildFailedRecieved = false;
            GuildWaitWindow.RecieveEnterGuildResult(false);
        }
        else if (CreatedGuildRecieved)
        {
            CreatedGuildRecieved = false;
            GuildWaitWindow.RecieveCreateGuildResult(true);
        }
        else if (LeavedGuildRecieved)
        {
            LeavedGuildRecieved = false;
            GuildWaitWindow.RecieveLeaveGuildResult(true);
        }
        else if (DropGuildRecieved)
        {
            DropGuildRecieved = false;
            GuildWaitWindow.RecieveDropGuildResult(true);
        }
        else if (ChangedRankRecieved)
        {
            ChangedRankRecieved = false;
            GuildWaitWindow.RecieveChangeGuildPlayerRankResult(true);
        }
        else if (UpdatedGuildRecieved)
        {
            UpdatedGuildRecieved = false;
            GuildWaitWindow.RecieveGuildUpdated();
        }
        else if (MustUpdateGuildRecieved)
        {
            MustUpdateGuildRecieved = false;
            GuildWaitWindow.ShowWaitingForUpdateGuild();
        }
        else if (MemberChangedRecieved)
        {
            MemberChangedRecieved = false;
            GuildWaitWindow.RecieveChangedMembers();
        }

        // From here each block is independent and runs in the same call as the chain above. Each
        // flag is cleared even when the target window is not waiting, so a result that arrives
        // while nothing waits is dropped.
        if (HasSearchGuildsRecieved)
        {
            HasSearchGuildsRecieved = false;
            if (WindowScriptCore<GuildWindow>.IsInstantiatedAndShown() &&
                GuildWindow.WaitingForSearchGuilds())
            {
                // A null searchedGuilds, as left by ResetGuildVariables, becomes an empty list, so
                // the window always receives a list; otherwise it gets a copy rather than the
                // shared field.
                List<GuildInfoData> recievedGuilds = new List<GuildInfoData>();
                if (searchedGuilds != null)
                {
                    recievedGuilds = new List<GuildInfoData>(searchedGuilds);
                }
                WindowScriptCore<GuildWindow>.instance.RecieveAllSearchGuildData(recievedGuilds);
            }
        }

        // Success is checked before the error flag; if both are set, only the success is delivered
        // and the error flag waits for the next call. The upgrade pair below works the same way.
        if (EditGuildResultRecieved)
        {
            EditGuildResultRecieved = false;
            if (WindowScriptCore<GuildEditWindow>.IsInstantiatedAndShown() &&
                GuildEditWindow.WaitingForEditResult)
            {
                WindowScriptCore<GuildEditWindow>.instance.RecieveGuildEdited();
            }
        }
        else if (EditGuildResultRecievedError)
        {
            EditGuildResultRecievedError = false;
            if (WindowScriptCore<GuildEditWindow>.IsInstantiatedAndShown() &&
                GuildEditWindow.WaitingForEditResult)
            {
                WindowScriptCore<GuildEditWindow>.instance.RecieveGuildEditedError();
            }
        }

        if (UpgradeGuildResultRecieved)
        {
            UpgradeGuildResultRecieved = false;
            if (WindowScriptCore<GuildEditWindow>.IsInstantiatedAndShown() &&
                GuildEditWindow.WaitingForUpgradeResult)
            {
                WindowScriptCore<GuildEditWindow>.instance.RecieveGuildUpgraded();
            }
        }
        else if (UpgradeGuildResultRecievedError)
        {
            UpgradeGuildResultRecievedError = false;
            if (WindowScriptCore<GuildEditWindow>.IsInstantiatedAndShown() &&
                GuildEditWindow.WaitingForUpgradeResult)
            {
                WindowScriptCore<GuildEditWindow>.instance.RecieveGuildUpgradedError();
            }
        }

        if (GuildWarsRecieved)
        {
            GuildWarsRecieved = false;
            if (WindowScriptCore<GuildWindow>.IsInstantiatedAndShown() &&
                GuildWindow.WaitingForGuildWars())
            {
                WindowScriptCore<GuildWindow>.instance.RecieveGuildWars();
            }
        }

        if (EnemyGuildWarsRecieved)
        {
            EnemyGuildWarsRecieved = false;
            if (WindowScriptCore<GuildInfoWindow>.IsInstantiatedAndShown() &&
               GuildInfoWindow.WaitingForGuildWars)
            {
                WindowScriptCore<GuildInfoWindow>.instance.RecieveGuildWars(recieved_enemy_guild_wars);
            }
        }

        if (HasGuildWarMatchRecieved)
        {
            HasGuildWarMatchRecieved = false;
            // The defending player is read from AllGuildInfo's current match, so AllGuildInfo must
            // be non-null when this flag is raised.
            WaitForResultWindow.PvPPlayerRecievedHandler(AllGuildInfo.GetGuildMatch().defencePVPPlayer, false);
        }

        // One posts reply can feed two windows: GuildWindow and ChatWindow each get it when shown
        // and waiting.
        if (HasGuildPostsRecieved)
        {
            HasGuildPostsRecieved = false;
            if (WindowScriptCore<GuildWindow>.IsInstantiatedAndShown() &&
                GuildWindow.WaitingForGuildPosts())
            {
                WindowScriptCore<GuildWindow>.instance.RecieveGuildPosts(recieved_guild_posts);
            }

            if (WindowScriptCore<ChatWindow>.IsInstantiatedAndShown() &&
                ChatWindow.WaitingForPosts())
            {
                WindowScriptCore<ChatWindow>.instance.RecieveGuildPosts(recieved_guild_posts);
            }
        }

        if (HasNewGuildPostsRecieved)
        {
            HasNewGuildPostsRecieved = false;
            if (WindowScriptCore<GuildWindow>.IsInstantiatedAndShown() &&
                GuildWindow.WaitingForNewGuildPosts())
            {
                WindowScriptCore<GuildWindow>.instance.RecieveNewGuildPosts(recieved_new_guild_posts);
            }

            if (WindowScriptCore<ChatWindow>.IsInstantiatedAndShown() &&
                ChatWindow.WaitingForPosts())
            {
                // New posts reach the chat window through the same RecieveGuildPosts method used
                // for full post lists.
                WindowScriptCore<ChatWindow>.instance.RecieveGuildPosts(recieved_new_guild_posts);
            }
        }
    }

    //INIT GUILDS
    public static void CheckUnlockedAndInitGuilds()
    {
        // Once AllGuildInfo reports InitStarted or GuildInfoReady, later calls do nothing, so the
        // info object is not rebuilt on every check.
        if (UserDataStorage.GuildsUnlock && !GuildInfoReady() && !InitGuildsStarted())
        {
            InitGuilds();
        }
    }

    static void InitGuilds()
    {
        // Replaces any previous instance before starting its load.
        AllGuildInfo = new GuildInfoCashed();
        AllGuildInfo.InitAllInfo();
    }

    public static bool GuildInfoReady()
    {
        // False while AllGuildInfo is null or still loading.
        return AllGuildInfo != null && AllGuildInfo.GuildInfoReady;
    }

    static bool InitGuildsStarted()
    {
        return AllGuildInfo != null && AllGuildInfo.InitStarted;
    }

    // GUILD RESULT CALLBACKS ////////
    public static void RecieveGuildsInfoReady() { AllGuildsInfoRecieved = true; }
    public static void RecieveEnteredGuild() { EnteredGuildRecieved = true; }
    public static void RecieveCreatedGuild() { CreatedGuildRecieved = true; }
    public static void RecieveLeavedGuild() { LeavedGuildRecieved = true; }
    public static void RecieveDropGuild() { DropGuildRecieved = true; }
    public static void RecieveChangedRank() { ChangedRankRecieved = true; }
    public static void RecieveGuildUpdatedReady() { UpdatedGuildRecieved = true; }
    public static void RecieveMustUpdateGuild() { MustUpdateGuildRecieved = true; }
    public static void RecieveMemberChanged() { MemberChangedRecieved = true; }
    public static void RecieveGuildWars() { GuildWarsRecieved = true; }
    public static void RecieveGuildWarMatch() { HasGuildWarMatchRecieved = true; }

    public static void Donate(int count)
    {
        // The revision counter is raised before the donate request is sent.
        JalviRo.Account.Instance.HiddenRevision++;
        JalviRo.Guilds.Instance.DonateCallback += OnDonateRecieved;
        JalviRo.Guilds.Instance.Donate(count);

        // Local values move immediately by count times the donate rates; e.g. donating 10 with a
        // contribution rate of 2 adds 20 to Contribution. Influence changes only when the player
        // is in a guild, and AllGuildInfo must already exist at this point.
        UserDataStorage.Contribution += count * Constants.guild_contribution_donate_rate;
        if (AllGuildInfo.PlayerInGuild())
        {
            AllGuildInfo.GetPlayerGuild(false).influence += count * Constants.guild_influence_donate_rate;
        }


        // Marks the reply, handled by OnDonateRecieved, as still pending.
        WaitingForDonateAnswer = true;
    }
}
