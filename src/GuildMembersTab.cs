/*
 * Drives the guild members tab: it wires the tab buttons, loads the member list into
 * GuildMemberElementsController and switches the list's display mode. Show activates the tab and
 * runs Init, which is deferred by 0.1 s on the first show. Init sets the controller's borders,
 * fills the list with a full rebuild and selects the influence view. Officers and the GM also see
 * join requests and recruits and get the exclude button. RecieveMemberChanged refreshes the list
 * in place, keeping the scroll position and the current display state.
 */
using System.Collections.Generic;
using UnityEngine;

public class GuildMembersTab : MonoBehaviourExt
{
    public GuildMemberElementsController MembersController;

    public UIAnchor LeftElementBorder;
    public UIAnchor RightElementBorder;
    public UIAnchor TopElementBorder;

    public GuildTabButton InfluenceButton;
    public GuildTabButton StatisticsButton;
    public GuildTabButton InviteButton;
    public GuildTabButton TrainingButton;
    public GuildTabButton ExcludeButton;

    /// <summary>
    /// Each tab button calls its handler through ButtonEventListener.
    /// </summary>
    private void Start()
    {
        ButtonEventListener.AddFunctionToButton(InfluenceButton.gameObject, OnInfluenceButtonClick);
        ButtonEventListener.AddFunctionToButton(StatisticsButton.gameObject, OnStatisticsButtonClick);
        ButtonEventListener.AddFunctionToButton(InviteButton.gameObject, OnInviteButtonClick);
        ButtonEventListener.AddFunctionToButton(TrainingButton.gameObject, OnTrainingButtonClick);
        ButtonEventListener.AddFunctionToButton(ExcludeButton.gameObject, OnExcludeButtonClick);
    }

    /// <summary>
    /// False until Init has run once; decides whether Show defers Init.
    /// </summary>
    bool AnchorsInited = false;

    /// <summary>
    /// Clears the chosen markers, and Init later marks the influence tab. The first Init is
    /// scheduled 0.1 s later through Initializer.WaitForProcedure, while later shows call it at
    /// once.
    /// </summary>
    public void Show()
    {
        gameObject.SetActive(true);

        InfluenceButton.SetChosen(false);
        StatisticsButton.SetChosen(false);
        TrainingButton.SetChosen(false);
        ExcludeButton.SetChosen(false);

        if (!AnchorsInited)
        {
            Initializer.WaitForProcedure(0.1f, Init);
        }
        else
        {
            Init();
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Full rebuild of the member list. SetBorders must come before InitItems, because InitItems
    /// reads the top border and the stretched row size.
    /// </summary>
    private void Init()
    {
        List<MemberRequestInfo> RequestsData = null;
        List<RequestProfile> RecruitData = null;
        PlayerGuildRank playerGuildRank = JalviRo.AllGuildInfo.GetPlayerGuildRank();
        GuildInfoData curPlayerGuild = JalviRo.AllGuildInfo.GetPlayerGuild(false);

        // Requests and recruits are loaded only for OFFICER and GM; for other ranks they stay null
        // and the controller lists members alone.
        if (playerGuildRank == PlayerGuildRank.OFFICER || playerGuildRank == PlayerGuildRank.GM)
        {
            RequestsData = JalviRo.AllGuildInfo.GetGuildMemberRequests(true);
            RecruitData = JalviRo.AllGuildInfo.GetGuildMemberRecruits(true);
        }

        MembersController.SetBorders(TopElementBorder.transform, LeftElementBorder.transform, RightElementBorder.transform);
        MembersController.InitItems(JalviRo.AllGuildInfo.GetGuildMembers(true), RequestsData, RecruitData, GuildMemberElement.State.MY_GUILD, true);
        AnchorsInited = true;

        OnInfluenceButtonClick();

        bool showExclude = playerGuildRank == PlayerGuildRank.GM || playerGuildRank == PlayerGuildRank.OFFICER;
        // Invite is also shown to other ranks when the guild has AutoAccept set.
        bool showInvite = playerGuildRank == PlayerGuildRank.GM || playerGuildRank == PlayerGuildRank.OFFICER || curPlayerGuild.AutoAccept;

        ExcludeButton.gameObject.SetActive(showExclude);
        InviteButton.gameObject.SetActive(showInvite);
    }

    public void SetGuildMemberElementsState(GuildMemberElement.State _state, GuildMemberElementsController.SortElementsType sortType = GuildMemberElementsController.SortElementsType.No)
    {
        MembersController.SetElementsState(_state, sortType);
    }

    /// <summary>
    /// Partial refresh after a membership change. Rows are reused and the current element state is
    /// kept, and the data comes back in the controller's rank-then-influence order.
    /// </summary>
    public void RecieveMemberChanged()
    {
        List<GuildMemberData> membersData = JalviRo.AllGuildInfo.GetGuildMembers(false);

        List<MemberRequestInfo> RequestsData = null;
        List<RequestProfile> RecruitData = null;
        PlayerGuildRank playerGuildRank = JalviRo.AllGuildInfo.GetPlayerGuildRank();
        if (playerGuildRank == PlayerGuildRank.OFFICER || playerGuildRank == PlayerGuildRank.GM)
        {
            RequestsData = JalviRo.AllGuildInfo.GetGuildMemberRequests(false);
            RecruitData = JalviRo.AllGuildInfo.GetGuildMemberRecruits(false);
        }

        MembersController.InitItems(membersData, RequestsData, RecruitData, MembersController.elementState, false);
    }

    /// <summary>
    /// Opens an input window for a social id; RecieveSocialIdInputed handles the entered value.
    /// </summary>
    private void OnInviteButtonClick()
    {
        InputWindow.ShowInputWindow(InputWindow.InputType.Invite_Guild_Member, RecieveSocialIdInputed);
    }

    /// <summary>
    /// Each tab handler marks only its own tab as chosen and switches the row display mode;
    /// Training and Exclude keep the current order.
    /// </summary>
    private void OnTrainingButtonClick()
    {
        InfluenceButton.SetChosen(false);
        StatisticsButton.SetChosen(false);
        TrainingButton.SetChosen(true);
        ExcludeButton.SetChosen(false);

        SetGuildMemberElementsState(GuildMemberElement.State.TRAINING);
    }

    private void OnInfluenceButtonClick()
    {
        InfluenceButton.SetChosen(true);
        StatisticsButton.SetChosen(false);
        TrainingButton.SetChosen(false);
        ExcludeButton.SetChosen(false);

        SetGuildMemberElementsState(GuildMemberElement.State.MY_GUILD, GuildMemberElementsController.SortElementsType.Influence);
    }

    /// <summary>
    /// Statistics uses the Influence sort, which ignores rank in GUILD_STATS.
    /// </summary>
    private void OnStatisticsButtonClick()
    {
        StatisticsButton.SetChosen(true);
        InfluenceButton.SetChosen(false);
        TrainingButton.SetChosen(false);
        ExcludeButton.SetChosen(false);

        SetGuildMemberElementsState(GuildMemberElement.State.GUILD_STATS, GuildMemberElementsController.SortElementsType.Influence);
    }

    private void OnExcludeButtonClick()
    {
        InfluenceButton.SetChosen(false);
        StatisticsButton.SetChosen(false);
        TrainingButton.SetChosen(false);
        ExcludeButton.SetChosen(true);

        SetGuildMemberElementsState(GuildMemberElement.State.EXCLUDE);
    }

    /// <summary>
    /// Sends the invite for the player's current guild id.
    /// </summary>
    private void RecieveSocialIdInputed(string social_id)
    {
        int guild_id = JalviRo.AllGuildInfo.GetPlayerGuild(false).id;
        JalviRo.SendInviteToPlayerWithSocialId(guild_id, social_id);
    }
}
