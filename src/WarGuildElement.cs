/*
 * Displays one guild war slot, seen from the attack or the defence side, either in a guild info
 * view or in an attack tab. Init picks one of three layouts: an ongoing war with the enemy badge,
 * name, score or victories and a countdown; a free attack tab slot that is either unlocked with
 * its price or locked with a required rank; or a guild info slot with no war. During a war a
 * self-restarting coroutine refreshes the remaining time every 0.5 s, and it tells GuildWindow
 * once no time is left. Clicks reach the callback only while the element is not chosen.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class WarGuildElement : MonoBehaviourExt {
    public enum State {
        ATTACK, DEFENCE   
    }

    public enum ViewState {
        IN_GUILD_INFO,
        IN_ATTACK_TAB
    }    

    public UISprite         BG;
    public GameObject       AttackContainer;
    public GameObject       DefenceContainer;
    public GameObject       DefaultContainer;
    public GameObject       BottomFrameContainer;
    public Transform        GuildBadgeContainer;
    public UISprite         RibbonSprite;
    public UILabel          TopInfo_TF;
    public UILabel          CenterName_TF;
    public UILabel          Time_TF;
    public UILabel          Attack_TF;
    public ButtonListener   ButtonContainer;
    public DescriptionShower CurrentDescriprion;
    public GameObject       LockedContainer;
    public UILabel          LockLevel_TF;
    public UILabel          Locked_Label;
    public UILabel          UnlockLevel_TF;

    /// <summary>
    /// Init reads state but never assigns it, so callers must set state before calling Init.
    /// </summary>
    public State            state;
    public ViewState        viewState;
    public GuildWarData     Data;

    private static Vector3      GUILD_BADGE_SCALE        = new Vector3(0.46f, 0.46f, 1);
    private static Color        ATTACK_RIBBON_COLOR      = new Color(255, 0, 0); 
    private static Color        DEFENCE_RIBBON_COLOR     = new Color(255, 0, 0);

    /// <summary>
    /// Supplied to Init; onButtonClick invokes it only when it is non-null and the element is not
    /// chosen.
    /// </summary>
    private Common.VoidDelegate on_button_click;
    private bool                is_chosen;


    void Start()
    {
        ButtonEventListener.AddFunctionToButton(ButtonContainer.gameObject, onButtonClick);
    }

    private void onButtonClick()
    {
        if (!IsChosen() && on_button_click != null)
        {
            on_button_click();
        }
    }

    /// <summary>
    /// The background sprite doubles as the chosen marker, and a chosen element ignores clicks.
    /// </summary>
    public void SetChosen(bool chosen)
    {
        BG.gameObject.SetActive(chosen);
        is_chosen = chosen;
    }

    public bool IsChosen()
    {
        return is_chosen;
    }

    /// <summary>
    /// Only x is replaced; y and z keep their current local values.
    /// </summary>
    public void SetXPosition(float x_pos)
    {
        Vector3 v3 = transform.localPosition;
        v3.x = x_pos;
        transform.localPosition = v3;
    }

    /// <summary>
    /// The badge left by a previous call is removed first, and any earlier timer is stopped before
    /// a new one may start, so Init can be called again on the same element.
    /// </summary>
    public void Init( GuildWarData guild_war_data,
                      Common.VoidDelegate click_delegate, 
                      int index, 
                      ViewState view_state)
    {
        this.on_button_click = click_delegate;
        this.Data = guild_war_data;
        this.viewState = view_state;
        RemoveGuildBadge();

        bool hasWar = false;
        bool needUpdateTime = true;
        bool visibleEnemyInfo = true;

        string descr = string.Empty;
        string action = string.Empty;
        string enemyName = string.Empty;
        string finishString = string.Empty;

        string topInfoDescr = string.Empty;
        string guildInfoDescr = string.Empty;

        // A non-null war always ends with the badge shown, the bottom frame on and a running
        // timer.
        if (guild_war_data != null)
        {
            hasWar = true;
            DefaultContainer.SetActive(false);

            if (view_state == ViewState.IN_ATTACK_TAB)
            {
                LockedContainer.SetActive(false);
            }

            BottomFrameContainer.SetActive(true);
            GuildBadgeContainer.gameObject.SetActive(true);
            
            // The enemy is the side opposite this element: an attacking slot shows the defending
            // guild's badge and name in its tip.
            GuildInfoData enemy = state == State.ATTACK 
                ? guild_war_data.defend_guild : guild_war_data.attack_guild;

            GuilDBadgesLoader.InstantiateBadgeByName(   enemy.badge, 
                                                        GuildBadgeContainer, 
                                                        Vector3.zero, 
                                                        GUILD_BADGE_SCALE );

            CurrentDescriprion.tipString = Localization.instance.Get("#war_guild_element_tip").Replace("%val%", enemy.name);
            CurrentDescriprion.enabled = true;

            if (state == State.ATTACK)
            {
                descr       = "#guild_attack_window_tab_attack_descr";
                action      = "#guild_attack_window_is_attack_title";
            }
            else
            {
                descr       = "#guild_attack_window_tab_defence_descr";
                action      = "#guild_attack_window_is_defence_title";
            }

            string guildName = Data.GetEnemyGuild().name;
            enemyName = Localization.instance.Get(action).Replace("%val%", guildName);

            // The attack tab shows victories as current over maximum; the guild info view shows
            // this guild's points instead.
            if (view_state == ViewState.IN_ATTACK_TAB)
            {
                int cur = Data.cur_victories;
                int max = Data.max_victories;

                guildInfoDescr = Localization.instance.Get("#guild_war_victories");
                guildInfoDescr = guildInfoDescr.Replace("%val1%", cur.ToString());
                guildInfoDescr = guildInfoDescr.Replace("%val2%", max.ToString());
            }
            else
            {
                guildInfoDescr = Localization.instance.Get("#guild_info_element_score");
                guildInfoDescr = guildInfoDescr.Replace("%val%", Data.GetCurGuildPoints().ToString());
            }
        }
        else
        {
            // Without a war, the attack tab lets a slot be clicked only when that index is
            // unlocked, and a locked slot shows the rank required for it.
            if (viewState == ViewState.IN_ATTACK_TAB)
            {
                BottomFrameContainer.SetActive(false);

                if (state == State.ATTACK)
                {
                    descr = "#guild_attack_window_attack_price_" + index;
                    action = "#guild_attack_window_attack_title";
                }
                else
                {
                    descr = "#guild_attack_window_no_defence_descr";
                    action = "#guild_attack_window_no_defence_title";
                }

                int rank_for_elem = GuildsDataHelper.GetGuildLevelForAttack(index);

                bool is_unlocked = JalviRo.AllGuildInfo.AttackUnlocked(index);
                ButtonContainer.SetClickEnabled(is_unlocked);

                if (is_unlocked)
                {
                    DefaultContainer.SetActive(true);
                    LockedContainer.SetActive(false);

                    AttackContainer.SetActive(  state == State.ATTACK);
                    DefenceContainer.SetActive( state == State.DEFENCE);
                }
                else
                {
                    DefaultContainer.SetActive(false);
                    LockedContainer.SetActive(true);

                    LockLevel_TF.text = Localization.instance.Get("#guild_war_elem_lock_rank").
                        Replace("%val%", rank_for_elem.ToString());

                    Locked_Label.text = Localization.instance.Get("#guild_war_elem_lock_label");

                    UnlockLevel_TF.text = Localization.instance.Get("#guild_war_elem_unlock_str").
                        Replace("%val%", rank_for_elem.ToString());

                    // A locked slot hides the enemy name label and the top info label.
                    visibleEnemyInfo = false;
                    needUpdateTime = false;
                }
            }
            else
            {
                // In the guild info view an empty slot always shows its default art with the "no
                // wars" score and time texts.
                DefaultContainer.SetActive(true);
                AttackContainer.SetActive(state == State.ATTACK);
                DefenceContainer.SetActive(state == State.DEFENCE);

                BottomFrameContainer.SetActive(true);
                if (state == State.ATTACK)
                {
                    action = "#guild_info_no_attack_title";
                }
                else
                {
                    action = "#guild_info_no_defence_title";
                }

                guildInfoDescr  = Localization.instance.Get("#guild_info_element_score_no_wars");
                finishString    = Localization.instance.Get("#guild_info_element_no_wars");
            }

            hasWar = false;

            // No badge or tooltip appears without an enemy guild.
            GuildBadgeContainer.gameObject.SetActive(false);
            CurrentDescriprion.enabled = false;

            enemyName = Localization.instance.Get(action);
            topInfoDescr = Localization.instance.Get(descr);

            // Prices are looked up with index - 1, so index 1 reads the first entry of
            // GUILD_ATTACK_PRICES.
            if (state == State.ATTACK )
            {
                int price = Constants.GUILD_ATTACK_PRICES[index - 1];
                topInfoDescr = topInfoDescr.Replace("%val%", price.ToString());
            }
        }


        Color ribbon_color = Color.white;


        if (state == State.ATTACK)
        {
            ribbon_color = ATTACK_RIBBON_COLOR;
        }
        else
        {
            ribbon_color = DEFENCE_RIBBON_COLOR;
        }

        CenterName_TF.text = enemyName;
        CenterName_TF.gameObject.SetActive(visibleEnemyInfo);

        if (TopInfo_TF != null)
        {
            TopInfo_TF.text = topInfoDescr;
            TopInfo_TF.gameObject.SetActive(needUpdateTime);
        }

        Attack_TF.text = guildInfoDescr;
        RibbonSprite. color = ribbon_color;

        // Time_TF always starts from finishString, which is empty during a war until CheckTime
        // fills it.
        Time_TF.gameObject.SetActive( true );
        Time_TF.text = finishString;

        // Stopping here also covers the no-war case, where no timer should keep polling.
        StopTimer();

        if (hasWar)
        {
            StartTimer();
        }
    }


    /// <summary>
    /// CheckTime runs immediately so the time text is filled without waiting for the first 0.5 s
    /// delay.
    /// </summary>
    private void StartTimer()
    {
        CheckTime();
        StartCoroutine("CheckUpdateTime", 0.5f);
    }

    private void StopTimer()
    {
        StopAllCoroutines();
    }

    /// <summary>
    /// The coroutine waits 0.5 s, updates the time, then starts itself again by name, so
    /// StopAllCoroutines can end the chain.
    /// </summary>
    IEnumerator CheckUpdateTime()
    {
        yield return new WaitForSeconds(0.5f);

        CheckTime();
        StartCoroutine("CheckUpdateTime", 0.5f);
    }

    /// <summary>
    /// The remaining time comes from Data; the time label is updated only while time remains, and
    /// the next poll is already scheduled when this runs from the coroutine.
    /// </summary>
    void CheckTime()
    {
        TimeSpan left = Data.GetTimeStringUntilExpired();

        if (left.TotalSeconds > 0)
        {
            string timeString = string.Empty;
            // Branches on the Hours component, not TotalHours: 1 h 30 min takes the hours format,
            // while 45 min or 1 day 0 h 20 min takes the minutes format.
            if (left.Hours > 0)
            {
                if (viewState == ViewState.IN_ATTACK_TAB)
                {
                    timeString = MyUtil.GetHoursTimeFormat(left);
                }
                else
                {
                    timeString = Localization.instance.Get("#guild_info_element_hours");
                    timeString = timeString.Replace("%h%", left.Hours.ToString());
                }
            }
            else
            {
                if (viewState == ViewState.IN_ATTACK_TAB)
                {
                    timeString = MyUtil.GetMinutesTimeFormat(left);
                }
                else
                {
                    timeString = Localization.instance.Get("#guild_info_element_minutes");
                    timeString = timeString.Replace("%m%", left.Minutes.ToString());
                }
            }

            Time_TF.text = timeString;
        }
        else
        {
            // Called on every poll that finds no time left, for as long as the coroutine keeps
            // running.
            GuildWindow.OnGuildWarEnded();
        }
    }

    /// <summary>
    /// Iterates from the last child down so that removing children does not shift the indices still
    /// to be visited.
    /// </summary>
    private void RemoveGuildBadge()
    {
        for (int i = GuildBadgeContainer.childCount - 1; i > -1; --i)
        {
            Destroy(GuildBadgeContainer.GetChild(i).gameObject);
        }
    }
}
