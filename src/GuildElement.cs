/*
 * Fills one row of a guild list from its GuildInfoData and handles that row's buttons. Start wires
 * seven buttons to click handlers. Init must run after Data is set: it derives labels, the badge,
 * which action buttons show, the attack button's style and text, the info line and the colors,
 * using the guild's data, the view state and the global guild info in JalviRo. Several click
 * handlers change Data's flags and call Init again, so the row redraws before the server answers.
 * GetGuildElementStateByRank maps a player's guild rank to the state Init expects.
 */
using UnityEngine;
using System.Collections.Generic;
using static Common;

public class GuildElement : MonoBehaviourExt
{
    /// <summary>
    /// Selects how Init lays out the row. GUILD_VIEW shows member counts and join or invite
    /// controls, while GUILD_MASTER and GUILD_MEMBER render identically, with no join controls and
    /// the reward shown instead of members.
    /// </summary>
    public enum State
    {
        GUILD_VIEW,
        GUILD_MASTER,
        GUILD_MEMBER
    }

    public UISprite BG;
    public UISprite Frame;

    public Transform IconContainer;
    public UIPanel IconContainerPanel;
    private static Vector3 BADGE_SCALE = new Vector3(0.4f, 0.4f, 1f);

    public UILabel Place_TF;
    public DraggableDescriptionShower PlaceContainerDescription;

    public UILabel Level_TF;
    public UILabel Name_TF;
    public UILabel NameSublabel;
    public UISprite InfoButton;
    
    public DraggableDescriptionShower MembersContainerTip;
    public UILabel Members_TF;
    public DraggableDescriptionShower PointsContainerTip;
    public UILabel Points_TF;
    
    public UIImageButton JoinButton;
    public UIImageButton SubmitButton;
    public UIImageButton CancelRequestButton;
    public UIImageButton AttackButton;
    public TabButton AcceptButton;
    public TabButton DeclineButton;

    public UILabel Attack_Label;
    public UILabel Info_TF;

    public GameObject RewardContainer;
    public GameObject MembersContainer;
    public GameObject PointsContainer;

    public UILabel RewardCount_TF;
    public UISprite Reward_Sprite;

    public UISprite Attack_Sprite;

    public GuildInfoData Data;

    /// <summary>
    /// Holds PointsContainer's designed position from the first time Init moves it. Zero means
    /// nothing has been saved yet, so a designed position of exactly zero is never saved.
    /// </summary>
    private Vector3 defaultPointsPosition = Vector3.zero;

    /// <summary>
    /// Set to true by OnSubmitClick; this class never resets it.
    /// </summary>
    public bool waitingForRequest = false;

    /// <summary>
    /// Handlers are registered only here, so repeated calls to Init do not register them again.
    /// </summary>
    void Start()
    {
        ButtonEventListener.AddFunctionToButton(JoinButton.gameObject, OnJoinClick);
        ButtonEventListener.AddFunctionToButton(SubmitButton.gameObject, OnSubmitClick);
        ButtonEventListener.AddFunctionToButton(CancelRequestButton.gameObject, OnCancelRequest);
        ButtonEventListener.AddFunctionToButton(AcceptButton.gameObject, OnAcceptClick);
        ButtonEventListener.AddFunctionToButton(DeclineButton.gameObject, OnDeclineClick);
        ButtonEventListener.AddFunctionToButton(AttackButton.gameObject, OnAttackClick);
        ButtonEventListener.AddFunctionToButton(InfoButton.gameObject, OnInfoClick);
    }

    public void Init(State _state)
    {
        // The level is shown in Roman numerals through MyUtil.Int2Roman.
        Level_TF.text = MyUtil.Int2Roman(Data.level, true);
        Name_TF.text = Localization.instance.Get("#guild_name").Replace("%val%", Data.name);
        Members_TF.text = Localization.instance.Get("#guild_members").Replace("%val_1%", Data.current_members.ToString()).Replace("%val_2%", Data.max_members.ToString());
        // Position is zero-based, so the top guild shows 1.
        Place_TF.text = (Data.position + 1).ToString();
        string perkText = string.Empty;
        // Picks the subtitle key from the requirements: both set, only power, only rank, or
        // neither, which shows the slogan. All three placeholders are replaced afterwards
        // whichever key was chosen, and a text without a given placeholder stays unchanged.
        if (Data.min_army_strength > 0 && Data.min_member_rank > 0)
        {
            perkText = "#guild_recommendation_all_descr";
        }
        else if (Data.min_army_strength > 0)
        {
            perkText = "#guild_recommendation_power_descr";
        }
        else if (Data.min_member_rank > 0)
        {
            perkText = "#guild_recommendation_rank_descr";
        }
        else
        {
            perkText = "#guild_recommendation_motto_descr";
        }
        string perk = Localization.instance.Get(perkText);
        perk = perk.Replace("%rank%", Data.min_member_rank.ToString());
        perk = perk.Replace("%strength%", Data.min_army_strength.ToString());
        perk = perk.Replace("%slogan%", Data.slogan);
        NameSublabel.text = perk;
        // The label shows the shortened points value, while the tooltip set later shows the full
        // number.
        string pointsValue = MyUtil.GetShortNumberString(Data.points);
        Points_TF.text = Localization.instance.Get("#guild_points").Replace("%val%", pointsValue);

        GuilDBadgesLoader.InstantiateBadgeByName(Data.badge, IconContainer, Vector3.zero, BADGE_SCALE);

        // True only when the player belongs to a guild whose id equals this row's id.
        bool this_is_my_guild = false;
        if (JalviRo.AllGuildInfo.PlayerInGuild())
        {
            this_is_my_guild = Data.id == JalviRo.AllGuildInfo.GetPlayerGuild(false).id;
        }

        // Every flag starts hidden except the place label. The state switch turns on the ones that
        // apply, and the attack flag is decided after it.
        bool showJoin = false;
        bool showSubmit = false;
        bool showCancelRequest = false;
        bool showAcceptInvite = false;
        bool showDeclineInvite = false;
        bool showAttack = false;
        bool showPlace = true;
        bool showMembers = false;
        bool showAttackLockInfo = false;
        bool attackLocked = false;
        string infoTextKey = string.Empty;

        switch (_state)
        {
            // Both member states leave every flag at its default, so they show no join, request or
            // invite controls.
            case State.GUILD_MASTER:
                showPlace = true;
                break;

            case State.GUILD_MEMBER:
                 showPlace = true;
                break;

            case State.GUILD_VIEW:
                showMembers = true;
                // An invite takes precedence over a pending request, and either one hides both
                // Join and Submit.
                if (Data.HasInvite)
                {
                    showJoin = false;
                    showSubmit = false;

                    showAcceptInvite = true;
                    showDeclineInvite = true;
                }
                else if (Data.HasRequest)
                {
                    showCancelRequest = true;

                    showJoin = false;
                    showSubmit = false;
                    showAcceptInvite = false;
                    showDeclineInvite = false;
                }
                else
                {
                    //для всех
                    bool has_requirements = UserDataStorage.HasRequirementsForGuild(Data);

                    if (has_requirements)
                    {
                        // Join and Submit exclude each other. Join appears only for an
                        // auto-accepting guild with free places; for example, an auto-accepting
                        // but full guild shows Submit instead.
                        showJoin = Data.AutoAccept && Data.HaveFreeSpaces;//кнопку вступить только в случае автоакцепта
                        showSubmit = !Data.AutoAccept || !Data.HaveFreeSpaces;//подать заявку только если не автоакцепт или нет свободных мест
                        showCancelRequest = false;
                        showAcceptInvite = false;
                        showDeclineInvite = false;
                    }
                    else
                    {    
                        // Unmet requirements show an info line instead of buttons. Rank is checked
                        // first, so a player short on both rank and power sees the rank message.
                        showAttackLockInfo = true;
                        if (!UserDataStorage.HasMinRankForGuild(Data)) 
                        {
                            infoTextKey = "#guild_requirements_low_rank_descr";
                        }
                        else //мощь слишком мала
                        {
                            infoTextKey = "#guild_requirements_low_power_descr";
                        }

                    }
                }
                break;
        }

        // Attack visibility is independent of the state: every row except the player's own guild
        // shows it whenever the global info says the player's rank may attack.
        showAttack = !this_is_my_guild && JalviRo.AllGuildInfo.HasRankToAttackGuilds();

        MembersContainer.SetActive(showMembers);

        // Without the members block, the points block moves into the members' slot and this
        // guild's reward is shown. With the members block, the points block returns to its saved
        // position if one was saved.
        if (!showMembers)
        {
            if (defaultPointsPosition == Vector3.zero)
            {
                defaultPointsPosition = PointsContainer.transform.localPosition;
            }
            PointsContainer.transform.localPosition = MembersContainer.transform.localPosition;

            // The reward depends on this guild's position among the total guild count.
            LevelReward reward = GuildEchelonsRewardsDataHelper.GetRewardForEchelonByPosition(JalviRo.guildsTotalCount, Data.position).reward;
            Reward_Sprite.spriteName = reward.GetFieldSpriteByType();
            // Keeps the sprite's current height while fixing its aspect ratio. MakePixelPerfect
            // sets native size, then the width is scaled by the ratio that restores the old
            // height. For example, height 40 and a native size of 20x80 give a ratio of 0.5, so
            // the final scale is 10x40.
            float rewardHeight = Reward_Sprite.transform.localScale.y;
            Reward_Sprite.MakePixelPerfect();
            float rewardRatio = rewardHeight / Reward_Sprite.transform.localScale.y;
            Reward_Sprite.transform.localScale = new Vector3(Reward_Sprite.transform.localScale.x * rewardRatio, rewardHeight, 1f);
            RewardCount_TF.text = reward.quantity + string.Empty;
        }
        else if(defaultPointsPosition != Vector3.zero)
        {
            PointsContainer.transform.localPosition = defaultPointsPosition;
        }        
       
        JoinButton.gameObject.SetActive(showJoin);
        SubmitButton.gameObject.SetActive(showSubmit);
        CancelRequestButton.gameObject.SetActive(showCancelRequest);
        AcceptButton.gameObject.SetActive(showAcceptInvite);
        DeclineButton.gameObject.SetActive(showDeclineInvite);
        AttackButton.gameObject.SetActive(showAttack);
        Place_TF.gameObject.SetActive(showPlace);

        // The reward block is always the inverse of the members block.
        RewardContainer.SetActive(!showMembers);

        Color alarmfieldTextColor = Color.white;
        Color alarmBgColor = Color.white;

        if (showAttack)
        {
            string attackLabelKey = string.Empty;

            // The button is red when CanAttackGuild passes and grey otherwise, and the label then
            // explains which case applies.
            bool canAttackGuild = JalviRo.AllGuildInfo.CanAttackGuild(Data);

            UIButtonType attackButtonStyle = canAttackGuild ? UIButtonType.RED_button : UIButtonType.GREY_button;
            MyUtil.SetUIButtonSprite(attackButtonStyle, AttackButton, Attack_Label);

            if (canAttackGuild)
            {
               
                // The label key is numbered by the current attack-war count plus one, so two wars
                // give #guild_element_attack_button_3, and %val% becomes the next attack's price.
                int attack_times = JalviRo.AllGuildInfo.GetAttackGuildWars(false).Count + 1;
                int priceForNextAttack = JalviRo.AllGuildInfo.GetPriceForAttackNextGuild();
                attackLabelKey = "#guild_element_attack_button_" + attack_times;

                attackLabelKey = Localization.instance.Get(attackLabelKey);
                attackLabelKey = attackLabelKey.Replace("%val%", priceForNextAttack.ToString());
            }
            else if(!JalviRo.AllGuildInfo.NextAttackUnlocked())
            {
                attackLabelKey = Localization.instance.Get("#guild_attack_locked_by_level");
                int level = JalviRo.AllGuildInfo.GuildLevelForNextAttack();
                attackLabelKey = attackLabelKey.Replace("%unlock_level%", level.ToString());
                attackLocked = true;
            }
            else
            {
                attackLabelKey = Localization.instance.Get("#guild_element_attack_button");
            }

            Attack_Label.text = attackLabelKey;
        }

        // Overrides the info line. The player's own guild always shows its own text. A pending
        // request sets the request text but hides the line, because showAttackLockInfo becomes
        // false.
        if (this_is_my_guild)
        {
            showAttackLockInfo = true;
            infoTextKey = "#your_guild_element_info";
        }
        else if(Data.HasRequest)
        {
            showAttackLockInfo = false;
            infoTextKey = "#guild_has_request_info";
        }

        if (showAttackLockInfo)
        {
            Info_TF.text = Localization.instance.Get(infoTextKey);
        }

        Info_TF.gameObject.SetActive(showAttackLockInfo);

        PointsContainerTip.tipString = Localization.instance.Get("#guild_element_points_tip").Replace("%val%", Data.points + string.Empty);
        MembersContainerTip.tipString = Localization.instance.Get("#guild_element_members_tip");

        PlaceContainerDescription.tipString = Localization.instance.Get("#guild_element_place_tip");
        // Always true here, so frame and background follow the guild's position unless the row is
        // the player's own guild.
        bool colorByPosition = true;
        SetFrameAndBG(this_is_my_guild, colorByPosition);

        SetAttackIcon(attackLocked);


    }

    private void SetAttackIcon(bool attack_locked)
    {
        // A locked attack shows the lock sprite and any other case shows swords; the sprite is
        // then resized to fit its height.
        string spriteName = attack_locked ? "lock_white" : "swords";
        Attack_Sprite.spriteName = spriteName;
        MyUtil.ResizeSpriteByHeight(Attack_Sprite);
    }

    /// <summary>
    /// Positions 0, 1 and 2 get first, second and third place colors, and any other position gets
    /// the default. The player's own guild overrides background and frame regardless of position
    /// and also gets the highlighted name color.
    /// </summary>
    private void SetFrameAndBG(bool thisPlayerGuild, bool colorByPosition)
    {
        Color frameColor = Color.white;
        Color bgColor = Color.white;
        Color titleColor = Color.white;
        if (colorByPosition)
        {
            switch (Data.position)
            {
                case 0:
                    bgColor = MyUtil.GUILD_FIRST_BG_COLOR;
                    frameColor = MyUtil.GUILD_FIRST_FRAME_COLOR;
                    break;
                case 1:
                    bgColor = MyUtil.GUILD_SECOND_BG_COLOR;
                    frameColor = MyUtil.GUILD_SECOND_FRAME_COLOR;
                    break;
                case 2:
                    bgColor = MyUtil.GUILD_THIRD_BG_COLOR;
                    frameColor = MyUtil.GUILD_THIRD_FRAME_COLOR;
                    break;
                default:
                    bgColor = MyUtil.GUILD_DEFAULT_BG_COLOR;
                    frameColor = MyUtil.GUILD_DEFAULT_FRAME_COLOR;
                    break;
            }
        }
        else
        {
            bgColor = MyUtil.GUILD_DEFAULT_BG_COLOR;
            frameColor = MyUtil.GUILD_DEFAULT_FRAME_COLOR;
        }

        if (thisPlayerGuild)
        {
            bgColor = MyUtil.GUILD_MY_BG_COLOR;
            frameColor = MyUtil.GUILD_MY_FRAME_COLOR;
            titleColor = MyUtil.THIS_PLAYER_NAME_COLOR;
        }
        else
        {
            titleColor = MyUtil.NORMAL_NAME_COLOR;
        }

        Frame.color = frameColor;
        BG.color = bgColor;

        Name_TF.color = titleColor;
    }

    /// <summary>
    /// Scales only the background's width, and calls compound; for example, two calls with 2 make
    /// it four times as wide.
    /// </summary>
    public void SetBGMult(float mult)
    {
        Vector3 scale = BG.transform.localScale;
        scale.x *= mult;
        BG.transform.localScale = scale;
    }

    /// <summary>
    /// Shown only for auto-accepting guilds with free places. It opens a wait window and sends the
    /// same request call that Submit uses.
    /// </summary>
    private void OnJoinClick()
    {
        GuildWaitWindow.ShowWaitForEnterGuild();
        JalviRo.SendRequestToGuild(Data.id);
    }

    /// <summary>
    /// Marks the request locally, on Data and in the global guild info, and redraws so Cancel
    /// appears before the request is sent.
    /// </summary>
    private void OnSubmitClick()
    {
        waitingForRequest = true;
        Data.HasRequest = true;
        JalviRo.AllGuildInfo.SetGuildHasRequest(Data.id, true);
        Init(State.GUILD_VIEW);
        JalviRo.SendRequestToGuild(Data.id);
    }

    /// <summary>
    /// Clears the local request flags and redraws first, then cancels on the server using
    /// request_id rather than the guild id.
    /// </summary>
    private void OnCancelRequest()
    {
        Data.HasRequest = false;
        JalviRo.AllGuildInfo.SetGuildHasRequest(Data.id, false);
        Init(State.GUILD_VIEW);
        JalviRo.CancelRequestToGuild(Data.request_id);
    }
    /// <summary>
    /// Shows the wait window before accepting, because accepting leads to entering the guild.
    /// </summary>
    private void OnAcceptClick()
    {
        GuildWaitWindow.ShowWaitForEnterGuild();
        OnInvite(true);
    }
    private void OnDeclineClick()
    {
        OnInvite(false);
    }

    /// <summary>
    /// Only invite_id greater than 0 counts as a real invite, and anything else just logs an error.
    /// A decline clears the invite flags locally and tells the guild window to refresh. An accept
    /// leaves them in place.
    /// </summary>
    private void OnInvite(bool accept)
    {
        if (Data.invite_id > 0)
        {
            JalviRo.AcceptGuildInvite(Data.invite_id, accept);
            if (!accept)
            {
                Data.HasInvite = false;
                JalviRo.AllGuildInfo.SetGuildHasInvite(Data.id, false);
                WindowScriptCore<GuildWindow>.instance.RecieveGuildsChanged();
            }
        }
        else
        {
            Debug.LogError("No request for guild " + Data.name + ", id: " + Data.id);
        }
    }

    /// <summary>
    /// Checks run in a fixed order and the first failure supplies the reason: an existing war with
    /// this guild, no free defence slot on the target, no free attack slot, the player's own guild,
    /// next attack locked by level, guild level difference, then the zero-level rule.
    /// </summary>
    private void OnAttackClick()
    {
        GuildInfoData guild = JalviRo.AllGuildInfo.GetPlayerGuild(false);
        bool can_attack_guild = true;
        string reason = string.Empty;

        if (JalviRo.AllGuildInfo.HasAttackWar(Data.id))
        {
            can_attack_guild = false;
            reason = "#has_attack_guild_war_tip";
        }
        else if (!Data.HasFreeDefenceSlot)
        {
            can_attack_guild = false;
            reason = "#has_max_defence_wars";
        }
        else if (!JalviRo.AllGuildInfo.HasFreeAttackSlot())
        {
            can_attack_guild = false;
            reason = "#has_max_attack_wars";
        }
        else if (Data.id == guild.id)
        {
            can_attack_guild = false;
            reason = "#cant_attack_own_guild";
        }
        else if (!JalviRo.AllGuildInfo.NextAttackUnlocked())
        {
            can_attack_guild = false;
            reason = "#guild_attack_locked_by_level_tip";
        }
        else if (!GuildInfoCashed.CanAttackGuildLevelDiff(Data, guild))
        {
            reason = "#guild_wars_low_rank";
            can_attack_guild = false;
        }
        else if (!GuildInfoCashed.CanAttackGuildWithZeroLevel(guild, Data))
        {
            reason = "#cant_attack_zero_guild";
            can_attack_guild = false;
        }

        if (can_attack_guild)
        {
            int priceForNextAttack = JalviRo.AllGuildInfo.GetPriceForAttackNextGuild();
            // Price is compared against the player's guild gems. For example, a price of 50 with
            // 30 gems opens the no-resource window asking for the missing 20.
            bool have_enough_gems = priceForNextAttack <= guild.gems;
            if (have_enough_gems)
            {
                // Gems are deducted from the local guild object before the attack request is sent.
                guild.gems -= priceForNextAttack;
                GuildWindow.ShowWaitingAttackTab();
				
				JalviRo.AttackGuild(Data.id, priceForNextAttack);

				// A provisional war record built locally to open the PvP window, with id -1,
				// created at server now and expiring one day later, both as invariant-culture
				// timestamps.
				GuildWarData war = new GuildWarData();
                war.attack_guild = JalviRo.AllGuildInfo.GetPlayerGuild(true);
                war.defend_guild = Data;
                war.cur_guild_id = war.attack_guild.id;
                war.created_on = UserDataStorage.serverNowTime.ToString("yyyy-MM-dd'T'HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                war.expired_on = UserDataStorage.serverNowTime.AddDays(1.0).ToString("yyyy-MM-dd'T'HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                war.id = -1;

                GuildWarData _war = war;
                GuildPvPStartWindow.ShowGuildPvP(new List<GuildWarData> { _war });
            }
            else
            {
                int diff = priceForNextAttack - guild.gems;
                NoMoneyWindow.ShowNoGuildResource(diff);

                Debug.LogError("Need " + priceForNextAttack + " gems to attack guild!");
            }
        }
        else
        {
            // Both the maximum attack count and the unlock level are substituted into every reason
            // text, and texts without those placeholders stay unchanged.
            string textLocKey = Localization.instance.Get(reason);
            int level = JalviRo.AllGuildInfo.GuildLevelForNextAttack();
            textLocKey = textLocKey.Replace("%maxAttack%", Constants.MAX_ATTACK_WARS + string.Empty);
            textLocKey = textLocKey.Replace("%unlock_level%", level.ToString());
            TextField.MakeFlyingText(AttackButton.transform, TextField.GUILD_FLY_TEXT_SHIFT, textLocKey, Color.white, TextField.DEFAULT_FLY_TEXT_SCALE, "Badaboom");
        }
    }

    private void OnInfoClick()
    {
        // Runs during the fade transition. It records the guild window as the window to return to,
        // opens this row's guild info and hides the guild window.
        VoidDelegate callback = () =>
        {
            GuildInfoWindow.cameFrom = PlayerInfoWindow.PreviusWindow.GuildWindow;
            GuildInfoWindow.initGuildInfoWindow(Data);
            WindowManager.HideWindow(WindowScriptCore<GuildWindow>.NAME);
        };

        WindowManager.instance.TweenWindowChangeFadeWithDelegate(callback);
    }


    /// <summary>
    /// MEMBER, TREASURER, SERGEANT and OFFICER all map to GUILD_MEMBER, and GM maps to
    /// GUILD_MASTER. None and any rank not listed fall back to GUILD_VIEW.
    /// </summary>
    public static GuildElement.State GetGuildElementStateByRank(PlayerGuildRank player_rank)
    {
        GuildElement.State state = GuildElement.State.GUILD_VIEW;
        switch (player_rank)
        {
            case PlayerGuildRank.None:
                state = GuildElement.State.GUILD_VIEW;
                break;
            case PlayerGuildRank.MEMBER:
            case PlayerGuildRank.TREASURER:
            case PlayerGuildRank.SERGEANT:
                state = GuildElement.State.GUILD_MEMBER;
                break;
            case PlayerGuildRank.OFFICER:
                state = GuildElement.State.GUILD_MEMBER;
                break;
            case PlayerGuildRank.GM:
                state = GuildElement.State.GUILD_MASTER;
                break;
        }

        return state;
    }
}
