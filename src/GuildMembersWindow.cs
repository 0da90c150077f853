/*
 * Lists the members of another guild. ShowGuildMembersWindow stores the guild, Show requests its
 * members through JalviRo, and RecieveGuildMembers builds the elements and selects the influence
 * tab. Passing no guild sets showPrevious, which redisplays the current list without a new
 * request. Hide clears the list unless HideWithOutDel was set, and both flags reset after one use.
 */
using System.Collections.Generic;
using UnityEngine;

public class GuildMembersWindow : WindowScriptCore<GuildMembersWindow> 
{
    public GuildMemberElementsController MembersController;
    public UIAnchor LeftElementBorder;
    public UIAnchor RightElementBorder;
    public UIAnchor TopElementBorder;
    public GuildTabButton CloseButton;
    public GuildTabButton InfluenceButton;
    public GuildTabButton StatisticsButton;
    public UILabel Title_Tf;
    public UILabel Loading_TF;
    private bool AnchorsInited;
    private GuildInfoData cur_guild;


    public static bool WaitingForGuildMembers;
    public static bool showPrevious;
    /// <summary>
    /// One-shot flag: the next Hide keeps the member elements, then resets the flag.
    /// </summary>
    public static bool HideWithOutDel = false;

    void Start()
    {
        ButtonEventListener.AddFunctionToButton(CloseButton.gameObject, OnCloseButtonClick);
        ButtonEventListener.AddFunctionToButton(InfluenceButton.gameObject, OnInfluenceButtonClick);
        ButtonEventListener.AddFunctionToButton(StatisticsButton.gameObject, OnStatisticsButtonClick);
    }

    public static void ShowGuildMembersWindow(GuildInfoData guild = null)
    {
        if (guild != null)
        {
            // Set before ShowWindow because Show reads cur_guild for the title.
            instance.cur_guild = guild;
        }
        else
        {
            showPrevious = true;
        }
        WindowManager.ShowWindow(GuildMembersWindow.NAME);
    }

    public override void Show()
    {
        base.Show();
        Title_Tf.text = cur_guild.name;
        InfluenceButton.SetChosen(false);
        StatisticsButton.SetChosen(false);

        if (!showPrevious)
        {
            // The first load waits 0.1 seconds before requesting; AnchorsInited becomes true only
            // after the first member response, and later loads request at once.
            if (!AnchorsInited)
            {
                Initializer.WaitForProcedure(0.1f, Init);
            }
            else
            {
                Init();
            }
        }
        else
        {
            showPrevious = false;
        }
    }

    public override void Hide()
    {
        base.Hide();
        if (!HideWithOutDel)
        {
            MembersController.RemoveAllItems();
        }
        else
        {
            HideWithOutDel = false;
        }
        
        WaitingForGuildMembers = true;
        showPrevious = false;
    }

    private void Init()
    {
        WaitingForGuildMembers = true;
        Loading_TF.gameObject.SetActive(true);
        JalviRo.GetEnemyGuildMembers(cur_guild.id);
    }

    public void RecieveGuildMembers(GuildMemberData[] members_arr)
    {
        WaitingForGuildMembers = false;
        Loading_TF.gameObject.SetActive(false);

        List<GuildMemberData> members = new List<GuildMemberData>();
        if (members_arr != null && members_arr.Length > 0)
        {
            members.AddRange(members_arr);
        }

        // The borders are set from the anchors before the items are created.
        MembersController.SetBorders(TopElementBorder.transform, LeftElementBorder.transform, RightElementBorder.transform);
        MembersController.InitItems(members, null, null, GuildMemberElement.State.OTHER_GUILD, true);
        AnchorsInited = true;
        // Starts on the influence tab, which also applies the influence sort.
        OnInfluenceButtonClick();
    }

    public void SetGuildMemberElementsState(GuildMemberElement.State _state, GuildMemberElementsController.SortElementsType sortType = GuildMemberElementsController.SortElementsType.No)
    {
        MembersController.SetElementsState(_state, sortType);
    }

    private void OnInfluenceButtonClick()
    {
        InfluenceButton.SetChosen(true);
        StatisticsButton.SetChosen(false);
        SetGuildMemberElementsState(GuildMemberElement.State.OTHER_GUILD, GuildMemberElementsController.SortElementsType.Influence);
    }

    private void OnStatisticsButtonClick()
    {
        StatisticsButton.SetChosen(true);
        InfluenceButton.SetChosen(false);
        // Both tabs sort by influence; they differ only in the element state.
        SetGuildMemberElementsState(GuildMemberElement.State.GUILD_STATS, GuildMemberElementsController.SortElementsType.Influence);
    }

    private void OnCloseButtonClick()
    {
        Common.VoidDelegate onComplete = delegate()
        {
            WindowManager.HideWindow(GuildMembersWindow.NAME);
        };
        WindowManager.instance.TweenWindowChangeFadeWithDelegate(onComplete, 1);
    }
}
