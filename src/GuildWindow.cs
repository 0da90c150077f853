/*
 * Drives the main guild screen, which switches between overview, guild list (rating or
 * assortment), members, donate and attack tabs. ShowGuildWindow or ShowGuildWindowWithState opens
 * it through a fade. Show then picks a tab through UpdateWindowState unless ShowWithPreviousState
 * is set, and for guild members pops up any unexpired guild wars not seen before. stateToShow and
 * chosenWarId are one-shot requests consumed by UpdateWindowState and ShowAttackState. The static
 * Waiting/Get methods read flags from the tabs, and the Recieve methods pass server results on to
 * the matching tab.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using CodeStage.AntiCheat.ObscuredTypes;

public class GuildWindow : WindowScriptCore< GuildWindow >
{
    public enum GuildWindowState
    {
        No,
        Overview,
        Guilds,
        Members,
        Attack,
        Donate,
        Assortment,
        Rating,
        GuildSector
    }

    public GuildTabButton CloseButton;
    public GameObject helpButton;
    public GuildButtonsPanel guildButtonsPanel;
    public GuildOverviewTab overviewTab;
    public GuildsTab guildsTab;
    public GuildMembersTab guildMembersTab;
    public GuildDonateTab donateTab;
    public GuildAttackTab attackTab;
    public UILabel Waiting_TF;
    public UISprite blackFade;

    /// <summary>
    /// One-shot tab request; UpdateWindowState uses it for guild members and resets it to No.
    /// </summary>
    private GuildWindowState stateToShow = GuildWindowState.No;
    /// <summary>
    /// When true, Show leaves the current tab alone and skips the war popup; Show clears it at the
    /// end, so it applies to one opening only.
    /// </summary>
    public static bool ShowWithPreviousState = false;

    /// <summary>
    /// War to preselect the next time the attack tab opens; ShowAttackState passes it on and resets
    /// it to -1.
    /// </summary>
    int chosenWarId = -1;

    /// <summary>
    /// The fade sprite starts transparent and inactive; only ShowStateWithFade activates it.
    /// </summary>
    void Start()
    {
        ButtonEventListener.AddFunctionToButton( CloseButton.gameObject, OnCloseButtonClick );
        blackFade.alpha = 0;
        blackFade.gameObject.SetActive( false );
    }

    public static void ShowGuildWindow( bool showPreviousData = false )
    {
        // Asks JalviRo to check guild info before the fade starts.
        JalviRo.CheckForUpdateGuildInfo();

        ShowWithPreviousState = showPreviousData;

        Common.VoidDelegate showDelegate = () =>
            {
                WindowManager.ShowWindow( NAME, null, true, false, false );
            };

        WindowManager.instance.TweenWindowChangeFadeWithDelegate( showDelegate, 1 );
    }

    /// <summary>
    /// Stores the requested tab and war on the instance before opening; ShowGuildWindow is called
    /// with showPreviousData false, so Show runs UpdateWindowState and consumes them.
    /// </summary>
    public static void ShowGuildWindowWithState( GuildWindowState _state, int warId = -1 )
    {
        GuildWindow.instance.stateToShow = _state;
        GuildWindow.instance.chosenWarId = warId;
        GuildWindow.ShowGuildWindow();
    }

    public override void Show()
    {
        // TopPanel is hidden while this window is up; Hide shows it again.
        TopPanel.instance.hide(0);
        base.Show();

        if (!ShowWithPreviousState)
            UpdateWindowState();

        if ( !ShowWithPreviousState && JalviRo.AllGuildInfo.PlayerInGuild() )
        {
            if ( !PvPDefeatWindow.popupsBlocked )
            {
                PlayerGuildRank rank = JalviRo.AllGuildInfo.GetPlayerGuildRank();
                List<GuildWarData> wars = JalviRo.AllGuildInfo.GetGuildWars(true);

                // Keeps only unexpired wars whose id is not in SeenGuildWars and marks them seen
                // before the popup, so each war is announced once. Example: wars 3 (seen), 5 (new)
                // and 7 (expired) give a popup for 5 only. User data is saved only when at least
                // one war is new.
                List<GuildWarData> warsToShow = wars.FindAll( x => !x.isExpired && !UserDataStorage.SeenGuildWars.Contains( (ObscuredInt)x.id ) );
                foreach ( GuildWarData warData in warsToShow )
                {
                    UserDataStorage.SeenGuildWars.Add( (ObscuredInt)warData.id );
                }

                if ( warsToShow.Count > 0 )
                {
                    UserDataStorage.SaveCurrentUserData( null, true, false );
                    GuildPvPStartWindow.ShowGuildPvP( new List<GuildWarData>( warsToShow ) );
                }
            }
        }

        ShowWithPreviousState = false;
    }

    /// <summary>
    /// For guild members, boss raids are checked first; the help button shows only for players
    /// outside a guild. Guilds and Rating both open the rating view, and No or GuildSector switch
    /// no tab, though the buttons panel is still updated.
    /// </summary>
    void ShowState( GuildWindowState _state )
    {
        bool inGuild = JalviRo.AllGuildInfo.PlayerInGuild();
        if ( inGuild )
            JalviRo.AllGuildInfo.CheckForBossRaids(false);

        helpButton.gameObject.SetActive( !inGuild );
        Waiting_TF.gameObject.SetActive( false );
        switch ( _state )
        {
            case GuildWindowState.Guilds:
                ShowGuildsSate( GuildsTab.State.Rating );
                break;
            case GuildWindowState.Rating:
                ShowGuildsSate( GuildsTab.State.Rating );
                break;
            case GuildWindowState.Assortment:
                ShowGuildsSate( GuildsTab.State.Assortment );
                break;
            case GuildWindowState.Members:
                ShowMembersState();
                break;
            case GuildWindowState.Overview:
                ShowOverviewState();
                break;
            case GuildWindowState.Donate:
                ShowDonateState();
                break;
            case GuildWindowState.Attack:
                ShowAttackState();
                break;
        }
        guildButtonsPanel.ShowState( _state );
    }

    void HideAllTabs()
    {
        overviewTab.Hide();
        guildsTab.Hide();
        guildMembersTab.Hide();
        donateTab.Hide();
        attackTab.Hide();
    }

    /// <summary>
    /// Each ShowXState method hides the other four tabs and shows one, so only a single tab is
    /// visible at a time.
    /// </summary>
    void ShowGuildsSate( GuildsTab.State state )
    {
        overviewTab.Hide();
        guildsTab.Show( state );
        guildMembersTab.Hide();
        donateTab.Hide();
        attackTab.Hide();
    }

    void ShowMembersState()
    {
        overviewTab.Hide();
        guildsTab.Hide();
        guildMembersTab.Show();
        donateTab.Hide();
        attackTab.Hide();
    }

    void ShowDonateState()
    {
        overviewTab.Hide();
        guildsTab.Hide();
        guildMembersTab.Hide();
        donateTab.Show();
        // Refreshes the pay button's state once the donate tab is visible.
        GuildWindow.instance.donateTab.checkPayButtonState();
        attackTab.Hide();
    }

    void ShowOverviewState()
    {
        overviewTab.Show();
        guildsTab.Hide();
        guildMembersTab.Hide();
        donateTab.Hide();
        attackTab.Hide();
    }

    void ShowAttackState()
    {
        overviewTab.Hide();
        guildsTab.Hide();
        guildMembersTab.Hide();
        donateTab.Hide();
        attackTab.Show( chosenWarId );
        // Reset so a later switch to Attack opens without a preselected war.
        chosenWarId = -1;
    }

    /// <summary>
    /// Players outside a guild always get Assortment; stateToShow is consulted only for members,
    /// who otherwise get Overview.
    /// </summary>
    public void UpdateWindowState()
    {
        bool inGuild = JalviRo.AllGuildInfo.PlayerInGuild();
        GuildWindowState state = GuildWindowState.No;
        if ( inGuild )
        {
            if ( stateToShow != GuildWindowState.No )
            {
                state = stateToShow;
                stateToShow = GuildWindowState.No;
            }
            else
                state = GuildWindowState.Overview;
        }
        else
            state = GuildWindowState.Assortment;
        ShowState( state );
    }

    public override void Hide()
    {
        // RemoveGetEnemyGuildMembersReciever is called only if the window was actually shown.
        if ( this.isShown )
            JalviRo.RemoveGetEnemyGuildMembersReciever();

        base.Hide();

        TopPanel.instance.show(0);
    }

    public static void SetGuildMemberElementsState( GuildMemberElement.State _state )
    {
        GuildWindow.instance.guildMembersTab.SetGuildMemberElementsState( _state, GuildMemberElementsController.SortElementsType.No );
    }

    /// <summary>
    /// Picks the tab from membership alone, ignoring stateToShow: Overview for members, Assortment
    /// otherwise.
    /// </summary>
    public void RecieveUpdatedGuild()
    {
        bool inGuild = JalviRo.AllGuildInfo.PlayerInGuild();
        GuildWindowState state = inGuild ? GuildWindowState.Overview : GuildWindowState.Assortment;
        ShowState( state );
    }

    public void RecieveMemberChanged()
    {
        guildMembersTab.RecieveMemberChanged();
    }

    public static bool WaitingForSearchGuilds()
    {
        return GuildWindow.instance.guildsTab.WaitingForSearchGuilds;
    }

    public void RecieveAllSearchGuildData( List<GuildInfoData> guilds )
    {
        guildsTab.RecieveAllSearchGuildData( guilds );
    }

    public void RecieveGuildsChanged()
    {
        guildsTab.RecieveGuildsChanged();
    }

    public static bool WaitingForEnemyMembers()
    {
        return GuildWindow.instance.attackTab.WaitingForEnemyMembers;
    }

    public static int GetCurGuildWarIndex()
    {
        return GuildWindow.instance.attackTab.GetCurGuildWarIndex();
    }

    public static int GetCurGuildWarId()
    {
        return GuildWindow.instance.attackTab.GetCurGuildWarId();
    }

    public void RecieveEnemyMembers( GuildMemberData[] enemy_members )
    {
        attackTab.RecieveEnemyGuildMembers( enemy_members );
    }

    public static void OnGuildWarEnded()
    {
        // The attack tab is put into its waiting state and shown before OnEndGuildWar is called.
        ShowWaitingAttackTab();
        JalviRo.AllGuildInfo.OnEndGuildWar();
    }

    public static void ShowWaitingAttackTab()
    {
        GuildWindow.instance.attackTab.SetWaitingForWarsState();
        GuildWindow.instance.ShowState( GuildWindowState.Attack );
    }

    public static bool WaitingForGuildWars()
    {
        return GuildWindow.instance.attackTab.WaitingForGuildWars;
    }

    public static bool WaitingForGuildPosts()
    {
        return GuildWindow.instance.overviewTab.WaitingGuildPosts;
    }

    public static bool WaitingForNewGuildPosts()
    {
        return GuildWindow.instance.overviewTab.WaitingNewGuildPosts;
    }

    public void RecieveGuildWars()
    {
        // Wars arriving while the attack tab is not waiting for them are ignored here.
        if ( attackTab.WaitingForGuildWars )
        {
            attackTab.RecieveGuildWarsReady();
        }
    }

    public void RecieveGuildPosts( GuildMessageData[] guild_posts )
    {
        overviewTab.RecieveGuildPosts( guild_posts );
    }

    public void RecieveNewGuildPosts( GuildMessageData[] guild_posts )
    {
        overviewTab.RecieveNewGuildPosts( guild_posts );
    }

    public void RecieveFailedRequest()
    {
        guildsTab.RecieveFailedRequest();
    }

    void OnCloseButtonClick()
    {
        // Run at the midpoint of the fade: resets the map to the Sector state, shows the map
        // window, then hides this one.
        Common.VoidDelegate midDelegate = () =>
        {
            MapManager.instance.setNewSectorState( SectorTypeEnum.Sector );
            WindowManager.ShowWindow( MapWindow.NAME, null, true, false, false );
            WindowManager.HideWindow( NAME, true );
        };

        WindowManager.instance.TweenWindowChangeFadeWithDelegate( midDelegate, 1 );
    }

    /// <summary>
    /// Hides every tab and fades the black sprite in over 0.2 s. At full black it switches to the
    /// new state, then fades out over another 0.2 s and deactivates the sprite, about 0.4 s in all.
    /// </summary>
    public void ShowStateWithFade( GuildWindowState _state )
    {
        blackFade.gameObject.SetActive( true );
        HideAllTabs();

        TweenDelegate.TweenCallback step0 =
            delegate
            {
                ShowState( _state );
                TweenDelegate.TweenCallback step1 =
                    delegate
                   {
                       blackFade.gameObject.SetActive(false);
                   };
                HOTween.To( blackFade, 0.2f, new TweenParms().Prop( "alpha", 0 ).OnComplete( step1 ) );
            };

        HOTween.To( blackFade, 0.2f, new TweenParms().Prop( "alpha", 1 ).OnComplete( step0 ) );
    }
}
