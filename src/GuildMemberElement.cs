/*
 * Fills one row of a guild member list from its GuildMemberElementData and turns the row's buttons
 * into guild actions. The owner sets Data and then calls Init with a State. Init writes the
 * labels, works out which buttons, stat containers and info text to show from that State, the
 * row's membership state and rank, and the viewer's own rank. It then builds the hover tips and
 * colours the row. Start binds each button once to a click handler. Those handlers confirm where
 * needed, put the row into a waiting look and pass the row's id or profile_id to JalviRo calls or
 * to another window.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GuildMemberElement : MonoBehaviourExt
{
    public UISprite BG;
    public UISprite Frame_Sprite;
    public UILabel Level_TF;
    public UISprite Flag_Sprite;
    public UILabel Name_TF;
    public ButtonListener InfoButton;
    /// <summary>
    /// Tip for the strength container; InitTipStrings fills it on every Init, like the other
    /// DraggableDescriptionShower tips.
    /// </summary>
    public DraggableDescriptionShower StrengthContainerTip;

    [Header("Gems")] 
    public DraggableDescriptionShower GemsContainerTip;
    public UILabel Gems_TF;
    
    [Header("Points")] 
    public DraggableDescriptionShower PointsContainerTip;
    public GameObject PointsContainer;
    public UILabel Points_TF;
    
    [Header("Levles")] 
    public GameObject LevelsCompletedContainer;
    public DraggableDescriptionShower LevelsCompletedTip;
    public UILabel LevelsCompleted_TF;
    
    [Header("Influence")] 
    public UIWidget InfluenceAnchorWidgetNormal;
    public UIWidget InfluenceAnchorWidgetStatistics;
    public UIAnchor InfluenceAnchor;
    public DraggableDescriptionShower InfluenceContainerTip;
    public GameObject InfluenceContainer;
    public UILabel Influence_TF;
    
    [Header("Strength")] 
    public UIWidget StrengthAnchorWidgetNormal;
    public UIWidget StrengthAnchorWidgetStatistics;
    public UIAnchor StrengthAnchor;
    public GameObject StrengthContainer;
    public UILabel Strength_TF;
    public GameObject GemsContainer;
    
    [Header("Rest")] 
    public DraggableDescriptionShower JoinedContainerTip;
    public UILabel Info_TF;
    public UILabel Date_TF;
    public UILabel Attack_Label;
    public UIImageButton ResignButton;
    public UIImageButton SetMasterButton;
    public UIImageButton AttackButton;
    public UIImageButton PromoteButton;
    public UIImageButton ReduceButton;
    public UIImageButton RemoveButton;
    public UIImageButton AcceptButton;
    public UIImageButton DeclineButton;
    public UIImageButton InviteButton;
    public UIImageButton TrainingButton;

    /// <summary>
    /// Must be assigned before Init runs. Init, InitTipStrings, SetFrameAndBG and every click
    /// handler read it without a null check.
    /// </summary>
    public GuildMemberElementData Data;

    /// <summary>
    /// The list this row belongs to. Init reads it to choose which actions and stats to show, and
    /// OnResignClick and OnSetMasterClick switch every row between MY_GUILD and SWAP_GM through
    /// GuildWindow.
    /// </summary>
    public enum State
    {
        MY_GUILD,
        GUILD_STATS,
        ENEMY_GUILD,
        OTHER_GUILD,
        EXCLUDE,
        SWAP_GM,
        TRAINING
    }

    /// <summary>
    /// Tint of the attack button while the war still allows victories; Init uses the disabled
    /// colour once the victory cap is reached.
    /// </summary>
    private static Color ATTACK_ENABLED_COLOR = MyUtil.GetColor(163,0,0);
    private static Color ATTACK_DISABLED_COLOR = MyUtil.GetColor(255,255,255);

    /// <summary>
    /// Handlers are bound here, not in Init, so they are bound once per component even if Init runs
    /// many times.
    /// </summary>
    private void Start()
    {
        ButtonEventListener.AddFunctionToButton(ResignButton.gameObject, OnResignClick);
        ButtonEventListener.AddFunctionToButton(SetMasterButton.gameObject, OnSetMasterClick);

        ButtonEventListener.AddFunctionToButton(AttackButton.gameObject, OnAttackClick);
        ButtonEventListener.AddFunctionToButton(PromoteButton.gameObject, OnPromoteClick);
        ButtonEventListener.AddFunctionToButton(ReduceButton.gameObject, OnReduceClick);
        ButtonEventListener.AddFunctionToButton(RemoveButton.gameObject, OnRemoveClick);
        ButtonEventListener.AddFunctionToButton(AcceptButton.gameObject, OnAcceptClick);
        ButtonEventListener.AddFunctionToButton(DeclineButton.gameObject, OnDeclineClick);
        ButtonEventListener.AddFunctionToButton(InviteButton.gameObject, OnInviteClick);
        ButtonEventListener.AddFunctionToButton(TrainingButton.gameObject, OnTrainingClick);

        ButtonEventListener.AddFunctionToButton(InfoButton.gameObject, OnInfoClick);
    }

    public void Init(State _state)
    {
        // The viewer's own rank. Together with the row's Data.rank it decides rank actions in
        // MY_GUILD and EXCLUDE.
        PlayerGuildRank my_rank = JalviRo.AllGuildInfo.GetPlayerGuildRank();

        // True when the row is the viewer. TRAINING and the rank description text depend on it.
        bool thisIsMyAccount = Data.profile_id == JalviRo.GetAccountId();
        string update_date_string = Data.GetUpdateDatetimeFormatted();

        Level_TF.text = Data.player_level.ToString();
        Flag_Sprite.spriteName = Data.GetSpriteByCountry();
        Name_TF.text = Data.player_name;
        Date_TF.text = Localization.instance.Get("#guild_member_last_visit_date").Replace("%val%", update_date_string);

        // Set text to containers
        string pointsString = string.Empty;
        // Rows of an enemy guild show the points a win against them would bring.
        // GetGuildPointsForPvPMatch derives this from the member's max army strength. Other rows
        // show the points the member has already gained.
        if(_state == State.ENEMY_GUILD)
        {
            int ptsPreview = GuildInfoCashed.GetGuildPointsForPvPMatch(true, Data.MaxArmyStrength());
            pointsString = Localization.instance.Get("#member_guild_points_attack").Replace("%val%", ptsPreview.ToString());
        }else
        {
            pointsString = Localization.instance.Get("#member_guild_points").Replace("%val%", Data.points.ToString());
        }
        
        Points_TF.text = pointsString;
        // Influence is shortened by MyUtil.GetShortNumberString before it goes into the template.
        // Gems and strength are written in full.
        string shortenedInfluenceString = MyUtil.GetShortNumberString(Data.influence);
        Influence_TF.text = Localization.instance.Get("#member_guild_influence").Replace("%val%", shortenedInfluenceString);
        Gems_TF.text = Data.gems.ToString();
        int maxArmyStrength = (int)Data.MaxArmyStrength();
        Strength_TF.text = maxArmyStrength.ToString();
        LevelsCompleted_TF.text =
            Localization.instance.Get("#guild_member_element_raids_count")
                .Replace("%val%", Data.GetLevelsCompleted().ToString());

        // Set visibility
        bool resign = false;
        bool setMaster = false;
        bool attack = false;
        bool promote = false;
        bool reduce = false;
        bool remove = false;
        bool accept = false;
        bool decline = false;
        bool invite = false;
        bool training = false;
        bool gems = false;
        bool strength = false;
        bool points = false;
        bool influence = false;
        bool levels = false;
        bool other_guild = false;
        bool defeated = false;
        bool hasShield = false;
        bool visible = true;
        bool joined = false;
        bool changeInfluenceSize = false;
        // An enemy row shows the attack button while CanAttack holds. Otherwise it is marked
        // defeated, which later shows the defeated text instead.
        if (_state == State.ENEMY_GUILD)
        {
            attack = Data.CanAttack;
            defeated = !Data.CanAttack;
            strength = true;
            points = true;
            hasShield = Data.HasShield;
        } else if (_state == State.OTHER_GUILD)
        {
            strength = true;
            gems = true;
            influence = true;
            other_guild = true;
        } else if (_state == State.MY_GUILD)
        {
            // Only accepted members get rank actions. Requests and recruits fall to the branches
            // below.
            if (Data.state == GuildMemberElementData.State.MEMBER)
            {
                switch (Data.rank)
                {
                    case PlayerGuildRank.MEMBER:
                    case PlayerGuildRank.SERGEANT:
                    case PlayerGuildRank.TREASURER:
                        // Only a GM viewer can promote member, sergeant and treasurer rows. Any
                        // other viewer rank gets the rank description.
                        promote = my_rank == PlayerGuildRank.GM;
                        remove = false;
                        other_guild = my_rank == PlayerGuildRank.MEMBER || my_rank == PlayerGuildRank.OFFICER || my_rank == PlayerGuildRank.SERGEANT || my_rank ==  PlayerGuildRank.TREASURER;
                        break;
                    case PlayerGuildRank.OFFICER:
                        // An officer row can be demoted only by a GM viewer. Viewers of any other
                        // listed rank get the rank description.
                        reduce = my_rank == PlayerGuildRank.GM;
                        if (my_rank == PlayerGuildRank.OFFICER)
                        {
                            other_guild = true;
                        }
                        else if (my_rank == PlayerGuildRank.MEMBER || my_rank == PlayerGuildRank.SERGEANT || my_rank == PlayerGuildRank.TREASURER)
                        {
                            other_guild = true;
                        }
                        break;
                    case PlayerGuildRank.GM:
                        // The GM row gets the resign button only when the viewer is GM. Any other
                        // viewer sees the rank description.
                        resign = my_rank == PlayerGuildRank.GM;
                        other_guild = my_rank != PlayerGuildRank.GM;
                        break;
                }

                gems = true;
                influence = true;
                levels = false;

                joined = true;
            }
            else if (Data.state == GuildMemberElementData.State.REQUEST)
            {
                strength = true;
                accept = true;
            }
            else if (Data.state == GuildMemberElementData.State.RECRUIT)
            {
                strength = true;
                invite = true;
            }
            
            // Strength shows in MY_GUILD for every membership state, so the REQUEST and RECRUIT
            // assignments above are covered by this one too.
            strength = true;
        }else if (_state == State.GUILD_STATS)
        {
            // The statistics layout shows all five stat containers and moves the influence and
            // strength anchors to their statistics widgets. Requests and recruits are hidden here.
            changeInfluenceSize = true;
            gems = true;
            strength = true;
            points = true;
            influence = true;
            levels = true;
            joined = true;
            visible = Data.state == GuildMemberElementData.State.MEMBER;
        }else if (_state == State.TRAINING)
        {
            // A member can train against any other member but not against themselves. The viewer's
            // own row shows its rank text instead, through other_guild.
            training = !thisIsMyAccount && Data.state == GuildMemberElementData.State.MEMBER;
            visible = Data.state == GuildMemberElementData.State.MEMBER;
            other_guild = thisIsMyAccount;
            gems = true;
            influence = true;
            levels = false;
            joined = true;
            strength = true;
        }else if (_state == State.EXCLUDE)
        {
            // EXCLUDE lists members and pending requests. Requests can be declined. Member,
            // sergeant and treasurer rows can be removed whatever the viewer's rank. Officer rows
            // can be removed only by a GM viewer. The GM row only shows its rank text.
            visible = Data.state == GuildMemberElementData.State.MEMBER || Data.state == GuildMemberElementData.State.REQUEST;
            decline = Data.state == GuildMemberElementData.State.REQUEST;
            switch (Data.rank)
            {
                case PlayerGuildRank.MEMBER:
                case PlayerGuildRank.SERGEANT:
                case PlayerGuildRank.TREASURER:
                    remove = true;
                    break;
                case PlayerGuildRank.OFFICER:
                    remove = my_rank == PlayerGuildRank.GM;
                    other_guild = my_rank == PlayerGuildRank.OFFICER;
                    break;
                case PlayerGuildRank.GM:
                    other_guild = true;
                    break;
            }
            strength = true;
            gems = true;
            influence = true;
            joined = Data.state == GuildMemberElementData.State.MEMBER;
        }else if (_state == State.SWAP_GM)
        {
            // SWAP_GM is entered from the GM's resign button. Officer rows offer the set-master
            // button to take over. The GM row offers it as well, and OnSetMasterClick uses that
            // row to return to MY_GUILD.
            visible = Data.state == GuildMemberElementData.State.MEMBER;
            switch (Data.rank)
            {
                case PlayerGuildRank.MEMBER:
                case PlayerGuildRank.SERGEANT:
                case PlayerGuildRank.TREASURER:
                    other_guild = true;
                    break;
                case PlayerGuildRank.OFFICER:
                    setMaster = true;
                    break;
                case PlayerGuildRank.GM:
                    setMaster = true;
                    break;
            }
            
            strength = true;
            gems = true;
            influence = true;
            joined = Data.state == GuildMemberElementData.State.MEMBER;
        }

        // Update visibility
        ResignButton.gameObject.SetActive(resign);
        SetMasterButton.gameObject.SetActive(setMaster);
        // A shield hides the attack button even when attacking would be allowed. hasShield then
        // shows the shield text in Info_TF.
        AttackButton.gameObject.SetActive(attack && !hasShield);
        PromoteButton.gameObject.SetActive(promote);
        ReduceButton.gameObject.SetActive(reduce);
        RemoveButton.gameObject.SetActive(remove);
        AcceptButton.gameObject.SetActive(accept);
        DeclineButton.gameObject.SetActive(decline);
        InviteButton.gameObject.SetActive(invite);
        TrainingButton.gameObject.SetActive(training);
        JoinedContainerTip.gameObject.SetActive(joined);

        if (changeInfluenceSize)
        {
            InfluenceAnchor.widgetContainer = InfluenceAnchorWidgetStatistics;
            StrengthAnchor.widgetContainer = StrengthAnchorWidgetStatistics;
        }else
        {
            InfluenceAnchor.widgetContainer = InfluenceAnchorWidgetNormal;
            StrengthAnchor.widgetContainer = StrengthAnchorWidgetNormal;
        }

        // Info_TF shows only for rank text, defeat or shield. If an enemy is both defeated and
        // shielded, the shield text is written last and is the one shown.
        bool showInfo = other_guild || defeated || hasShield;
        Info_TF.gameObject.SetActive(showInfo);
        if (other_guild)
        {
            if (thisIsMyAccount)
            {
                // The viewer's own row uses a separate description from GetMyRankDescription,
                // while other rows use GetRankDescription.
                Info_TF.text = Data.GetMyRankDescription();
            }else
            {
                Info_TF.text = Data.GetRankDescription();
            }
        }else
        {
            if (defeated)
            {
                Info_TF.text = Localization.instance.Get("#guild_element_member_defeated");
            }

            if (hasShield)
            {
                Info_TF.text = Localization.instance.Get("#guild_element_member_shield");
            }
        }

        // The attack button's look follows the current guild war's victory cap. Example:
        // cur_victories 3 and max_victories 3 gives RED_STATE with the disabled colour. The button
        // is still active and clickable, and OnAttackClick then shows the max-wins flying text.
        if (attack)
        {
            int activeGuildWarID = GuildWindow.GetCurGuildWarId();
            GuildWarData guildWar = JalviRo.AllGuildInfo.GetGuildWar(activeGuildWarID);
            int cur_victories = guildWar.cur_victories;
            int max_victories = guildWar.max_victories;
            
            // attack is set only from CanAttack, so inside this block CanAttack is already true.
            // Only the victory count decides the result.
            bool hasAttacksLeft = Data.CanAttack && cur_victories < max_victories;
            UIButtonType buttonType = hasAttacksLeft ? UIButtonType.RED : UIButtonType.RED_STATE;
            MyUtil.SetUIButtonSprite(buttonType, AttackButton, Attack_Label);
            AttackButton.target.color = hasAttacksLeft ? ATTACK_ENABLED_COLOR : ATTACK_DISABLED_COLOR;
        }

        // Tips are built before the containers are switched, for every container including hidden
        // ones.
        InitTipStrings(_state);
        GemsContainer.SetActive(gems);
        StrengthContainer.SetActive(strength);
        PointsContainer.SetActive(points);
        InfluenceContainer.SetActive(influence);
        LevelsCompletedContainer.SetActive(levels);

        SetFrameAndBG(Data.rank);

        // If object wasn't active at least once - all UI works wrong
        gameObject.SetActive(false);
        gameObject.SetActive(visible);
    }

    /// <summary>
    /// Sets the text every stat container shows on hover. Day counts are whole days from the server
    /// time, cut toward zero by the int cast. For example, 1.9 days gives 1, which picks a
    /// "yesterday" key, and 0.4 days gives 0, which picks a "today" key.
    /// </summary>
    void InitTipStrings(State _state)
    {
        GemsContainerTip.tipString = Localization.instance.Get("#guild_member_element_gems_tip");
        StrengthContainerTip.tipString = Localization.instance.Get("#guild_member_element_strength_tip");
        
        string pointsString = string.Empty;
        // Worked out before the MinValue test, so for a member who never attacked the count is
        // very large. That case takes the "never" key, and %last_time% stays unused unless the
        // text holds it.
        int days_left = (int)(UserDataStorage.serverNowTime - Data.last_attack).TotalDays;
        // The key order matters: enemy rows always get the win-preview tip, and only the other
        // rows are told apart by when they last attacked.
        if (_state == State.ENEMY_GUILD)
        {
            pointsString = "#guild_member_points_for_win_tip";
            int ptsPreview = GuildInfoCashed.GetGuildPointsForPvPMatch(true, Data.MaxArmyStrength());
        }else if (Data.last_attack == DateTime.MinValue)
        {
            pointsString = "#guild_member_element_point_tip_never";
        }else if(days_left > 1)
        {
            pointsString = "#guild_member_element_point_tip";
        }else if (days_left == 1)
        {
            pointsString = "#guild_member_element_point_tip_yesterday";
        }else
        {
            pointsString = "#guild_member_element_point_tip_today";
        }
            
        // Each key's text may hold any of the placeholders below. Replace leaves text without a
        // placeholder unchanged, so one chain serves every key.
        string pointsTipString = Localization.Localize(pointsString);
        pointsTipString = pointsTipString
            .Replace("%val%", Data.points.ToString())
            .Replace("%won%", Data.points_gained.ToString());
        pointsTipString = pointsTipString
            .Replace("%lost%", Data.points_lost.ToString())
            .Replace("%last_time%", days_left.ToString());
        pointsTipString = pointsTipString
            .Replace("%cur_attacks%", Data.cur_victories.ToString())
            .Replace("%max_attacks%", Data.max_victories.ToString());
        PointsContainerTip.tipString = pointsTipString;
        
        GuildLevelInfo lastLevel = Data.GetLastCompletedLevel();
        string levelsTipString = string.Empty;
        // A member with no completed level gets the "never" text, but %val% is still replaced with
        // the count on the following lines.
        if (lastLevel == null)
        {
            levelsTipString = Localization.Localize("#guild_member_element_raids_tip_never");
        }
        else
        {
            string keyString = string.Empty;
            int days_left_from_last_level = (int)(UserDataStorage.serverNowTime - lastLevel.completed_time).TotalDays;
            // The level name comes from the location of the completed map level. It is only looked
            // up when a last level exists.
            string levelName = lastLevel.GetMapLevel().GetThisLocation().GetLocationName();
            if(days_left_from_last_level > 1)
            {
                keyString = "#guild_member_element_raids_tip";
            }
            else if (days_left_from_last_level == 1)
            {
                keyString = "#guild_member_element_raids_tip_yesterday";
            }
            else
            {
                keyString = "#guild_member_element_raids_tip_today";
            }
        
            levelsTipString = Localization.Localize(keyString);
            levelsTipString = levelsTipString.Replace("%level_name%", levelName).Replace("%days_left%", days_left_from_last_level.ToString());
        }
        levelsTipString = levelsTipString.Replace("%val%", Data.GetLevelsCompleted().ToString());
        LevelsCompletedTip.tipString = levelsTipString;
        
        if (_state == State.GUILD_STATS)
        {
            InfluenceContainerTip.tipString = Localization.Localize("#guild_member_element_influence_statistics_tip");
        }
        else
        {
            // Outside statistics the influence tip has no text of its own. It shows the points tip
            // and the levels tip joined by a newline.
            InfluenceContainerTip.tipString = pointsTipString + "\n" + levelsTipString;
        }

        // Built for every row, but JoinedContainerTip itself is visible only where Init set
        // joined.
        int days_left_from_joined = (int)(UserDataStorage.serverNowTime - Data.joined_guild_time).TotalDays;
        string keyString1 = string.Empty;
        if(days_left_from_joined > 1)
        {
            keyString1 = "#guild_member_element_join_tip";
        }
        else if (days_left_from_joined == 1)
        {
            keyString1 = "#guild_member_element_join_tip_yesterday";
        }
        else
        {
            keyString1 = "#guild_member_element_join_tip_today";
        }

        JoinedContainerTip.tipString = Localization.Localize(keyString1).Replace("%days_left%", days_left_from_joined.ToString());
    }

    /// <summary>
    /// Opens the member's player info after the fade. The window to return to is chosen by whether
    /// the guild window is showing; otherwise the members and guild info windows are hidden.
    /// </summary>
    void OnInfoClick()
    {
        Common.VoidDelegate del = delegate
        {
            if (GuildWindow.IsInstantiatedAndShown())
            {
                PlayerInfoWindow.cameFrom = PlayerInfoWindow.PreviusWindow.GuildWindow;
                WindowManager.HideWindow(GuildWindow.NAME);
            }else
            {
                PlayerInfoWindow.cameFrom = PlayerInfoWindow.PreviusWindow.GuildMembersWindow;
                // Set before the members window is hidden; GuildMembersWindow reads HideWithOutDel
                // while hiding.
                GuildMembersWindow.HideWithOutDel = true;
                WindowManager.HideWindow(GuildMembersWindow.NAME);
                WindowManager.HideWindow(GuildInfoWindow.NAME);
            }
            // Player info is opened by profile_id, while rank and exclusion calls elsewhere in
            // this class use Data.id.
            PlayerInfoWindow.initPlayerInfoWindow(Data.profile_id);
        };
        WindowManager.instance.TweenWindowChangeFadeWithDelegate(del);
    }

    /// <summary>
    /// Colours the frame and background by rank group, and the name by whether the row is the
    /// viewer. A rank outside the listed cases leaves frame and background white.
    /// </summary>
    void SetFrameAndBG(PlayerGuildRank rank)
    {
        bool myElement = Data.profile_id == JalviRo.GetAccountId();
        Color frameColor = Color.white;
        Color bgColor = Color.white;
        Color nameColor = Color.white;

        switch (rank)
        {
            case PlayerGuildRank.GM:
                frameColor = MyUtil.GUILD_MASTER_BG_COLOR;
                bgColor = MyUtil.GUILD_MASTER_FRAME_COLOR;
                break;
            case PlayerGuildRank.OFFICER:
                frameColor = MyUtil.GUILD_OFFICER_BG_COLOR;
                bgColor = MyUtil.GUILD_OFFICER_FRAME_COLOR;
                break;
            case PlayerGuildRank.MEMBER:
            case PlayerGuildRank.SERGEANT:
            case PlayerGuildRank.TREASURER:
                frameColor = MyUtil.GUILD_MEMBER_BG_COLOR;
                bgColor = MyUtil.GUILD_MEMBER_FRAME_COLOR;
                break;
            // PlayerGuildRank.None has its own request colours, separate from the three lower
            // ranks.
            case PlayerGuildRank.None:
                frameColor = MyUtil.GUILD_REQUEST_BG_COLOR;
                bgColor = MyUtil.GUILD_REQUEST_FRAME_COLOR;
                break;
        }

        if(myElement)
        {
            nameColor = MyUtil.THIS_PLAYER_NAME_COLOR;
        }else
        {
            nameColor = MyUtil.NORMAL_NAME_COLOR;
        }
        
        Frame_Sprite.color = frameColor;
        BG.color = bgColor;
        Name_TF.color = nameColor;
    }
    
    /// <summary>
    /// Puts the row into a waiting look while a server call is pending. It opens the guild wait
    /// window, hides the resign, master, attack, promote, reduce, remove, accept, decline and
    /// invite buttons, and shows a localized message in Info_TF.
    /// </summary>
    void SetWaitingState(string waiting_key = "")
    {
        GuildWaitWindow.ShowWaitForChangeGuildPlayerRank();
        ResignButton.gameObject.SetActive(false);
        SetMasterButton.gameObject.SetActive(false);
        AttackButton.gameObject.SetActive(false);
        PromoteButton.gameObject.SetActive(false);
        ReduceButton.gameObject.SetActive(false);
        RemoveButton.gameObject.SetActive(false);
        AcceptButton.gameObject.SetActive(false);
        DeclineButton.gameObject.SetActive(false);
        InviteButton.gameObject.SetActive(false);
        Info_TF.gameObject.SetActive(true);

        // A null or empty key falls back to the default waiting text, so callers may pass nothing.
        if(String.IsNullOrEmpty(waiting_key))
        {
            waiting_key = "#guild_mnember_waiting";
        }
        Info_TF.text = Localization.instance.Get(waiting_key);
    }

    /// <summary>
    /// Scales only the background width, and it multiplies the current scale, so repeated calls
    /// stack: an x scale of 1 becomes 1.5 after SetBGMult(1.5) and 2.25 after a second call.
    /// </summary>
    public void SetBGMult(float mult)
    {
        Vector3 bgScale = BG.transform.localScale;
        bgScale.x *= mult;
        BG.transform.localScale = bgScale;
    }

    /// <summary>
    /// Re-reads the current war instead of trusting the button look from Init, so the victory count
    /// is checked again at click time.
    /// </summary>
    void OnAttackClick()
    {
        int activeGuildWarID = GuildWindow.GetCurGuildWarId();
        GuildWarData guildWar = JalviRo.AllGuildInfo.GetGuildWar(activeGuildWarID);
        int cur_victories = guildWar.cur_victories;
        int max_victories = guildWar.max_victories;
        
        bool hasAttacksLeft = Data.CanAttack && cur_victories < max_victories;
        
        if (hasAttacksLeft)
        {
            // With no rage left, the rage window opens and gets Attack as its callback. With rage,
            // the attack starts at once. Either way EnergyWindow is hidden when the attack starts.
            if (UserDataStorage.Rage <= 0)
            {
                EnergyWindow.ShowRageWindow(1, Attack);
            }else
            {
                Attack();
            }
        }else
        {
            // Holds the localized flying text, not a key. Since hasAttacksLeft is false here,
            // exactly one of the two branches sets it.
            string flyTipKey = string.Empty;
            if (!Data.CanAttack)
            {
                flyTipKey = Localization.instance.Get("#cant_attack_guild_member_tip");
            }else if (cur_victories >= max_victories)
            {
                flyTipKey = Localization.instance.Get("#cant_attack_guild_member_tip_max_wins");
                flyTipKey = flyTipKey.Replace("%maxVal%", max_victories + "");
            }
            
            TextField.MakeFlyingText(AttackButton.transform, TextField.GUILD_FLY_TEXT_SHIFT, flyTipKey, Color.white, TextField.DEFAULT_FLY_TEXT_SCALE, "Badaboom");
        }
    }
    
    /// <summary>
    /// Ends the viewer's own PvP shield first if it is active, then finds the war against this
    /// member's guild and starts the attack after the fade.
    /// </summary>
    void Attack()
    {
        if (UserDataStorage.TimeBoosterBonuses.isUnderShield)
        {
            BoostersDataHelper.OnSetEndPvpShield();
        }
        
        // Stays -1 when no attack war has this member's guild as its enemy, and the wait window is
        // then given -1.
        int guild_war_id = -1;
        List<GuildWarData> war_list = JalviRo.AllGuildInfo.GetAttackGuildWars();
        foreach (GuildWarData war in war_list)
        {
            GuildInfoData enemy = war.GetEnemyGuild();
            if (enemy.id == Data.memberData.guild_id)
            {
                guild_war_id = war.id;
                break;
            }
        }
        
        Common.VoidDelegate del = delegate
        {
            WindowManager.HideWindow(EnergyWindow.NAME);
            // The quest signal is sent after the fade, together with opening the wait window, not
            // at click time.
            QuestHandler.GetSignal(QuestHandler.QuestSignal.GuildAttack);
            WaitForResultWindow.ShowWaitForAttackGuildMember(Data.profile_id, guild_war_id);
        };
        WindowManager.instance.TweenWindowChangeFadeWithDelegate(del);
    }

    /// <summary>
    /// Training needs no rage or confirmation. It only fades and opens the wait window for this
    /// member's profile_id.
    /// </summary>
    void OnTrainingClick()
    {
        Common.VoidDelegate del = delegate
        {
            WindowManager.HideWindow(EnergyWindow.NAME);
            WaitForResultWindow.ShowWaitForTrainingGuildMember(Data.profile_id);
        };
        WindowManager.instance.TweenWindowChangeFadeWithDelegate(del);
    }

    void OnPromoteClick()
    {
        // Only the three lower ranks are promoted, and always straight to OFFICER. Other ranks
        // ignore the click.
        if(Data.rank == PlayerGuildRank.MEMBER || 
           Data.rank == PlayerGuildRank.SERGEANT ||
           Data.rank == PlayerGuildRank.TREASURER)
        {
            SetWaitingState();
            JalviRo.ChangeGuildMemberRank(Data.id, PlayerGuildRank.OFFICER);
        }
    }

    void OnReduceClick()
    {
        if (Data.rank == PlayerGuildRank.OFFICER)
        {
            // Starts as an empty delegate, so when neither condition below holds the confirmation
            // still appears but confirming changes nothing.
            Common.VoidDelegate del = delegate { };
            PlayerGuildRank my_rank = JalviRo.AllGuildInfo.GetPlayerGuildRank();
            if(my_rank == PlayerGuildRank.GM)
            {
                del = delegate
                {
                    SetWaitingState();
                    JalviRo.ChangeGuildMemberRank(Data.id, PlayerGuildRank.MEMBER);
                };
            }
            else if (my_rank == PlayerGuildRank.OFFICER && Data.profile_id == JalviRo.GetAccountId()) // remove officer from his own
            {
                del = delegate
                {
                    SetWaitingState();
                    // Demoting oneself goes through ChangeMyGuildMemberRank, not the call used by
                    // a GM.
                    JalviRo.ChangeMyGuildMemberRank(Data.id, PlayerGuildRank.MEMBER);
                };
            }

            DecisionWindow.ShowMessage(DecisionWindow.ShowMessageType.ARE_YOU_SURE, del);
        }
    }

    /// <summary>
    /// Resigning only switches every row into SWAP_GM so the GM can pick a successor. Nothing is
    /// sent to the server here.
    /// </summary>
    void OnResignClick()
    {
        if (Data.rank == PlayerGuildRank.GM)
        {
            GuildWindow.SetGuildMemberElementsState(State.SWAP_GM);
        }
    }

    void OnSetMasterClick()
    {
        // In SWAP_GM, the GM's own set-master button cancels the swap by switching all rows back
        // to MY_GUILD.
        if (Data.rank == PlayerGuildRank.GM)
        {
            GuildWindow.SetGuildMemberElementsState(State.MY_GUILD);
        }
        else if (Data.rank == PlayerGuildRank.OFFICER)
        {
            Common.VoidDelegate del = delegate
            {
                GuildWaitWindow.ShowWaitForChangeGuildPlayerRank();
                JalviRo.SwapGuildMaster(Data.id);
            };
            DecisionWindow.ShowMessage(DecisionWindow.ShowMessageType.ARE_YOU_SURE, del);
        }
    }
    
    void OnRemoveClick()
    {
        // The viewer's rank is checked again here, so the remove button does nothing for viewers
        // below officer.
        PlayerGuildRank rank = JalviRo.AllGuildInfo.GetPlayerGuildRank();
        if (rank == PlayerGuildRank.OFFICER || rank == PlayerGuildRank.GM)
        {
            Common.VoidDelegate del = delegate
            {
                // The member is flagged as waiting both in Data and in AllGuildInfo before the
                // exclude call, and only after the user confirms.
                Data.waitingForRemove = true;
                JalviRo.AllGuildInfo.SetMemberWaitingForExclude(Data.id);
                SetWaitingState();
                JalviRo.ExcludeFromGuild(Data.id);
            };

            DecisionWindow.ShowMessage(DecisionWindow.ShowMessageType.ARE_YOU_SURE, del);
        }
    }

    void OnAcceptClick()
    {
        // Accepting a request needs no confirmation; AcceptMemberRequest with true accepts and
        // with false declines.
        SetWaitingState();
        JalviRo.AcceptMemberRequest(Data.id, true);
    }

    void OnInviteClick()
    {
        // The invite text replaces the default waiting text in Info_TF.
        SetWaitingState("#guild_mnember_invite_sent");

        int playerGuildID = JalviRo.AllGuildInfo.GetPlayerGuild().id;
        GuildWaitWindow.ShowWaitForChangeGuildPlayerRank();
        // The recruit is flagged as invited locally, in Data and in AllGuildInfo by profile_id,
        // before the invite is sent.
        Data.waitingForInvite = true;
        JalviRo.AllGuildInfo.SetRecruitWaitingForInvite(Data.profile_id);
        JalviRo.SendInviteToPlayer(playerGuildID, Data.profile_id);
    }

    /// <summary>
    /// Declining is marked both as an exclusion and as a decline before the request is answered
    /// with false.
    /// </summary>
    void OnDeclineClick()
    {
        Data.waitingForRemove = true;
        JalviRo.AllGuildInfo.SetMemberWaitingForExclude(Data.id);
        SetWaitingState();
        JalviRo.AllGuildInfo.SetRequestWaitingForDecline(Data.id);
        JalviRo.AcceptMemberRequest(Data.id, false);
    }
}
