/*
 * Shows another guild's details. initGuildInfoWindow stores the guild in the static guildData
 * before opening. Show fills the container and item controller from it, requests the guild's wars
 * and hides the top panel, remembering whether it was already hidden. The wars arrive later in
 * RecieveGuildWars; WaitingForGuildWars is set while they are pending and is cleared on Hide.
 * Closing restores the top panel and, after a fade, reopens the window named by the static
 * cameFrom.
 */
using System.Collections.Generic;
using UnityEngine;

public class GuildInfoWindow : WindowScriptCore<GuildInfoWindow> 
{
    private const bool SHOW_GUILD_INFO_ITEMS = false;

    public static GuildInfoData guildData;
    /// <summary>
    /// Callers set this before opening; it decides which window the close button returns to, and it
    /// defaults to the rating window.
    /// </summary>
    public static PlayerInfoWindow.PreviusWindow cameFrom = PlayerInfoWindow.PreviusWindow.RatingWindow;
    
    public GameObject closeButton;
    public GuildContainerController guildContainer;
    public GuildInfoWindowItemController guildItemController;

    public GuildWarInfoController guildWarsController;
    public Transform frame;
    public Transform LeftBorder;

    /// <summary>
    /// Records whether the top panel was already hidden when the window opened, so closing does not
    /// show a panel that was hidden before.
    /// </summary>
    private bool TopPanelPrevHided;
    private bool ElementsResized;

    public static bool WaitingForGuildWars;

    public static void initGuildInfoWindow(GuildInfoData curData)
    {
        guildData = curData;

        WindowManager.ShowWindow(GuildInfoWindow.NAME);
    }

    public override void Show()
    {
        guildItemController.gameObject.SetActive(false);        
        guildItemController.updateItems();
        guildContainer.InitOnStart(guildData);
        GetGuildwars();

        TopPanelPrevHided = TopPanel.instance.isTopPanelHided();
        TopPanel.instance.hide(0);

        base.Show();

        // The resize runs once per instance, 0.1 seconds after the first Show, and the result is
        // kept for later openings.
        if (!ElementsResized)
        {
            //fix small bug
            Initializer.WaitForProcedure(0.1f, ResizeElements);
        }
    }

    /// <summary>
    /// Sets the frame's x scale to the horizontal distance between the frame and the left border,
    /// and centers the wars controller between them. Example: a frame at x 200 and a border at -300
    /// give a width of 500 and a wars x of -50.
    /// </summary>
    private void ResizeElements()
    {
        Vector3 newTabScale = frame.transform.localScale;
        float dif = Mathf.Abs(frame.transform.localPosition.x - LeftBorder.localPosition.x);
        newTabScale.x = dif;
        frame.transform.localScale = newTabScale;

        Vector3 newWarsPos = guildWarsController.transform.localPosition;
        float newWarPos = (frame.transform.localPosition.x + LeftBorder.transform.localPosition.x) / 2;
        newWarsPos.x = newWarPos;
        guildWarsController.transform.localPosition = newWarsPos;
        guildWarsController.SetElementOffset(dif);

        ElementsResized = true;
    }

    public void updateInfo()
    {
        guildItemController.updateItems();
    }

    private void Start ()
    {
        ButtonEventListener.AddFunctionToButton(closeButton, onCloseButtonClicked);
    }

    private void onCloseButtonClicked()
    {
        guildItemController.setToDefaultState();
        if (!TopPanelPrevHided)
        {
            TopPanel.instance.show();
        }

        // The previous window is shown only after the fade finishes; the chat window case and
        // unlisted values show nothing.
        Common.VoidDelegate onComplete = delegate()
        {
            WindowManager.HideWindow(GuildInfoWindow.NAME);
            switch (cameFrom)
            {
                case PlayerInfoWindow.PreviusWindow.RatingWindowFromLevelCompleted:
                    WindowManager.SetBackFadeEnabled(true);
                    WindowManager.ShowWindow(LevelCompletedWindow.NAME);
                    RatingWindow.ShowPrevRatingWindow();
                    break;
                case PlayerInfoWindow.PreviusWindow.RatingWindowFromPvPDefeat:
                    WindowManager.SetBackFadeEnabled(true);
                    WindowManager.ShowWindow(PvPDefeatWindow.NAME);
                    RatingWindow.ShowPrevRatingWindow();
                    break;
                case PlayerInfoWindow.PreviusWindow.RatingWindow:
                    RatingWindow.ShowPrevRatingWindow();
                    break;
                case PlayerInfoWindow.PreviusWindow.RevengeWindow:
                    MatchLogWindow.ShowPrevMatchesLogWindow();
                    break;
                case PlayerInfoWindow.PreviusWindow.FriendsWindow:
                    WindowManager.ShowWindow(FriendsWindow.NAME);
                    break;                
                case PlayerInfoWindow.PreviusWindow.TeamWindow:
                    WindowManager.ShowWindow(BackPackWindow.NAME);
                    WindowManager.ShowWindow(TeamPanelWindow.NAME);
                    break;
                case PlayerInfoWindow.PreviusWindow.RatingWindowFromMatchLog:
                    RatingWindow.ShowPrevRatingWindow();
                    MatchLogWindow.ShowPrevMatchesLogWindow();
                    break;
                case PlayerInfoWindow.PreviusWindow.TeamWindowPvP:
                    WindowManager.ShowWindow(TeamPanelWindow.NAME);
                    WindowManager.ShowWindow(PvPWindow.NAME);
                    break;
                case PlayerInfoWindow.PreviusWindow.TournamentWindow:
                    TournamentWindow.ShowPrevTournamentWindow();
                    break;
                case PlayerInfoWindow.PreviusWindow.GuildWindow:
                    GuildWindow.ShowGuildWindow(true);
                    break;
                case PlayerInfoWindow.PreviusWindow.BossRaidRatingWindow:
                    GuildBossFightWindow.ShowPrevGuildBossFightWindow();
                    BossRaidRatingWindow.ShowPrevRatingWindow();
                    break;
                case PlayerInfoWindow.PreviusWindow.ChatWindow:
                    break;
                default:
                    break;
            }

        };

        WindowManager.instance.TweenWindowChangeFadeWithDelegate(onComplete, 1);
    }

    public override void Hide ()
    {
	    base.Hide();
        WaitingForGuildWars = false;
    }

    private void GetGuildwars()
    {
        WaitingForGuildWars = true;
        JalviRo.GetOtherGuildWars(guildData.id);
        // The wars panel stays hidden until the response arrives.
        guildWarsController.gameObject.SetActive(false);
    }

    public void RecieveGuildWars(GuildWarData[] guild_wars)
    {
        WaitingForGuildWars = false;
        guildWarsController.gameObject.SetActive(true);

        List<GuildWarData> war_data = new List<GuildWarData>();
        // A null response gives an empty list, and each entry is tagged with the viewed guild's id
        // before being passed to the controller.
        if (guild_wars != null)
        {
            war_data.AddRange(guild_wars);
        }
        foreach (var item in war_data)
        {
            item.cur_guild_id = guildData.id;
        }

        guildWarsController.RecieveWarElements(war_data);
    }
}
