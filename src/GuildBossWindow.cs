/*
 * Shows a guild's boss raids one at a time in a carousel and lets a player with enough rank and
 * influence start the selected raid. ShowGuildBossWindow loads the visible raids and lays out the
 * first one. The arrows and the slider step curBossIndex through ShowGuildBoss and Init, which
 * slide the monster view and rebuild the arrows and labels. While raid start is on cooldown, a
 * coroutine named CheckForCooldownEnum reruns every 0.3 seconds to update the countdown, and it
 * re-initialises the view when the cooldown state changes. Hide stops that coroutine and fires
 * onComplete once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static Common;

public class GuildBossWindow : WindowScriptCore<GuildBossWindow>
{
    /// <summary>
    /// Seconds between cooldown checks, also used as the delay in SetSliderActive.
    /// </summary>
    private const float UPDATE_TIME_INTERVAL = 0.3f;

    [SerializeField] private UILabel Title_TF;
    [SerializeField] private UILabel Subtitle_TF;
    [SerializeField] private GuildBossElementsController MonsterContainer;

    [SerializeField] private Slider slider;

    [SerializeField] private UIImageButton ChooseButton;
    [SerializeField] private UIImageButton RewardsButton;
    [SerializeField] private UILabel Choose_TF;
    [SerializeField] private UILabel BottomInfo_TF;
    [SerializeField] private UILabel TopInfo_TF;
    [SerializeField] private GameObject CloseButton;
    [SerializeField] private GameObject RatingsButton;

    [Header("Arrows")]
    [SerializeField] private GameObject LeftArrow;
    [SerializeField] private BoxCollider LeftArrowCollider;
    [SerializeField] private GameObject RightArrow;
    [SerializeField] private BoxCollider RightArrowCollider;

    /// <summary>
    /// Cooldown state seen at the last label refresh; CheckForRaidCooldown compares against it to
    /// notice when the cooldown starts or ends.
    /// </summary>
    private bool _inCooldown = false;
    List<GuildBossRaidDataStatic> AllGuildBosses;
    /// <summary>
    /// Index into AllGuildBosses of the shown raid; it stays within 0..Count-1 because the arrow
    /// handlers only step when a neighbour exists.
    /// </summary>
    private int curBossIndex;
    /// <summary>
    /// Run by Hide and then cleared, so each ShowGuildBossWindow call gets at most one invocation.
    /// </summary>
    public VoidDelegate onComplete;

    /// <summary>
    /// How Init updates the monster view: FIRST and NO_MOVE lay out all three slots at once, while
    /// PREV and NEXT animate a slide with input locked until it ends.
    /// </summary>
    private enum MoveState
    {
        FIRST,
        NEXT,
        PREV,
        NO_MOVE,
    };


    void Start()
    {
        ButtonEventListener.AddFunctionToButton(RatingsButton, OnRatingClick);
        ButtonEventListener.AddFunctionToButton(ChooseButton.gameObject, onChooseClick);
        ButtonEventListener.AddFunctionToButton(RewardsButton.gameObject, onRewardsClick);
        ButtonEventListener.AddFunctionToButton(CloseButton, OnCloseClick);
        ButtonEventListener.AddFunctionToButton(LeftArrow, onLeftArrowClick);
        ButtonEventListener.AddFunctionToButton(RightArrow, onRightArrowClick);
        // The slider's swipe callbacks reuse the arrow handlers, so swipes and clicks go through
        // the same bounds checks.
        slider.InitSlider(onRightArrowClick, onLeftArrowClick);
        Resize();
    }

    public override void Resize()
    {
        base.Resize();
        // Keeps the window horizontally centred after the base resize, preserving y and z.
        transform.localPosition = new Vector3(0f, transform.localPosition.y, transform.localPosition.z);
    }

    public static void ShowGuildBossWindow(VoidDelegate _onComplete = null)
    {
        // Reset to the first raid, since the instance keeps its index from the last time it was
        // open.
        instance.curBossIndex = 0;
        int buildingLevel = GuildCastleDataHelper.GetBuildingUpgradeLvlByType(GuildCastleData.guildBuildingType.BOSS_RAID);
        instance.Subtitle_TF.text = Localization.instance.Get("#guild_building_level").Replace("%val%", buildingLevel.ToString());
        instance.RatingsButton.SetActive(JalviRo.AllGuildInfo.HasCompletedBossRaid());
        WindowManager.ShowWindow(NAME);
        instance.AllGuildBosses = GuildBossRaidsDataHelper.GetAllVisibleBossRaids();
        // Init indexes into AllGuildBosses, so the list must be loaded on the line above first.
        instance.Init(MoveState.FIRST);
        instance.onComplete = _onComplete;
    }

    private void ShowGuildBoss(int bossIndex, MoveState moveState)
    {
        curBossIndex = bossIndex;
        Init(moveState);
    }

    private void Init(MoveState moveState)
    {
        Title_TF.text = Localization.instance.Get("#guild_boss_window_title");
        // With no visible raids the monster view is hidden and the method returns before the
        // arrows and labels, since InitLabels would index an empty list.
        if (AllGuildBosses.Count == 0)
        {
            MonsterContainer.gameObject.SetActive(false);
            return;
        }

        // Neighbours of the current raid; each is null when the current raid sits at that end of
        // the list.
        GuildBossRaidDataStatic prevBoss = null;
        if (curBossIndex > 0)
        {
            prevBoss = AllGuildBosses[curBossIndex - 1];
        }
        GuildBossRaidDataStatic curBoss = AllGuildBosses[curBossIndex];
        GuildBossRaidDataStatic nextBoss = null;
        if (curBossIndex < AllGuildBosses.Count - 1)
        {
            nextBoss = AllGuildBosses[curBossIndex + 1];
        }
        GuildBossRaidDataStatic secondBoss = null;
        if (AllGuildBosses.Count > 1)
        {
            secondBoss = AllGuildBosses[1];
        }

        switch (moveState)
        {
            case MoveState.FIRST:
                // FIRST is used only with curBossIndex at 0, so the left slot is empty and the
                // second raid, or null if there is only one, fills the right.
                MonsterContainer.InitMonsters(new List<GuildBossRaidDataStatic>() { null, curBoss, secondBoss });
                break;
            case MoveState.PREV:
                // ShowGuildBoss has already moved curBossIndex, so prevBoss is the raid that
                // becomes the new left neighbour: moving left from index 2 to 1 passes raid 0, and
                // moving to index 0 passes null. The direction is 1f here and -1f for NEXT.
                DisableWhileSliding();
                MonsterContainer.Show(prevBoss, EnableAfterSlide, 1f);
                break;
            case MoveState.NEXT:
                DisableWhileSliding();
                MonsterContainer.Show(nextBoss, EnableAfterSlide, -1f);
                break;
            case MoveState.NO_MOVE:
                MonsterContainer.InitMonsters(new List<GuildBossRaidDataStatic>() { prevBoss, curBoss, nextBoss });
                break;
        }

        // An arrow appears only where a neighbour exists; with three raids at index 2, only the
        // left arrow shows.
        LeftArrow.SetActive(curBossIndex > 0);
        RightArrow.SetActive(curBossIndex < AllGuildBosses.Count - 1);
        InitLabels();
    }

    private void InitLabels()
    {
        // The poll is started by name below; stopping it first keeps repeated refreshes from
        // running several copies.
        StopCoroutine("CheckForCooldownEnum");
        GuildBossRaidDataStatic boss = AllGuildBosses[curBossIndex];
        int guildLevel = JalviRo.AllGuildInfo.GetPlayerGuild(false).level;
        bool inCooldown = !JalviRo.AllGuildInfo.CanStartBossRaid();
        _inCooldown = inCooldown;
        bool isLocked = boss.IsLocked(guildLevel);
        bool hasRank = JalviRo.AllGuildInfo.HasRankToStartBossRaid();
        bool showChoose = false;
        bool showBottomInfo = false;
        bool showTopInfo = false;
        string bottomInfo = string.Empty;
        string topInfo = string.Empty;

        // Cooldown text takes priority over the lock message, and the choose button shows only
        // when the raid is neither on cooldown nor locked.
        if (inCooldown)
        {
            showTopInfo = true;
            topInfo = GetStringForCooldown();
        }
        else if (isLocked)
        {
            showTopInfo = true;
            topInfo = Localization.instance.Get("#need_to_unlock_boss_raid").Replace("%min_level%", boss.minLevel.ToString()).Replace("%max_level%", boss.maxLevel.ToString());
        }
        else
        {
            showChoose = true;
        }

        // Lacking the rank hides the choose button whatever the cooldown or lock state, and it
        // shows the explanation at the bottom instead.
        showBottomInfo = !hasRank;
        bottomInfo = Localization.instance.Get("#you_cant_start_boss_raid");
        if (!hasRank)
        {
            showChoose = false;
        }

        ChooseButton.gameObject.SetActive(showChoose);
        BottomInfo_TF.gameObject.SetActive(showBottomInfo);
        BottomInfo_TF.text = bottomInfo;
        TopInfo_TF.gameObject.SetActive(showTopInfo);
        TopInfo_TF.text = topInfo;
        Choose_TF.text = Localization.instance.Get("#boss_raid_button").Replace("%val%", boss.influenceCost.ToString());

        if (inCooldown)
        {
            StartCoroutine("CheckForCooldownEnum");
        }
    }

    /// <summary>
    /// Runs as a chain: each pass waits, checks, then starts a fresh copy of itself, so
    /// StopCoroutine with the same name is what ends it.
    /// </summary>
    IEnumerator CheckForCooldownEnum()
    {
        yield return new WaitForSeconds(UPDATE_TIME_INTERVAL);
        CheckForRaidCooldown();
        StartCoroutine("CheckForCooldownEnum");
    }

    private void CheckForRaidCooldown()
    {
        bool inCooldown = !JalviRo.AllGuildInfo.CanStartBossRaid();
        // A change in either direction rebuilds the view in place, so the buttons and info labels
        // match the new state.
        if (_inCooldown != inCooldown)
        {
            Init(MoveState.NO_MOVE);
        }
        // While the cooldown lasts, only the countdown text is refreshed on each tick.
        if (inCooldown)
        {
            TopInfo_TF.text = GetStringForCooldown();
        }
    }

    private string GetStringForCooldown()
    {
        System.TimeSpan timeLeft = JalviRo.AllGuildInfo.TimeUntilCanStartBossRaid();
        string result = string.Empty;
        // With a day or more left, days and hours are shown unpadded, so 1 day 5 hours gives 1 and
        // 5. Otherwise all three parts are padded to two digits, so 3h 7m 45s gives 03, 07 and 45.
        if (timeLeft.Days > 0)
        {
            result = Localization.instance.Get("#guild_boss_window_start_cooldown_days");
            result = result.Replace("%day%", timeLeft.Days.ToString()).Replace("%hour%", timeLeft.Hours.ToString());
        }
        else
        {
            result = Localization.instance.Get("#guild_boss_window_start_cooldown_hours");
            string hoursString = timeLeft.Hours >= 10 ? timeLeft.Hours.ToString() : "0" + timeLeft.Hours.ToString();
            string minutesString = timeLeft.Minutes >= 10 ? timeLeft.Minutes.ToString() : "0" + timeLeft.Minutes.ToString();
            string secondsString = timeLeft.Seconds >= 10 ? timeLeft.Seconds.ToString() : "0" + timeLeft.Seconds.ToString();
            result = result.Replace("%hour%", hoursString).Replace("%minute%", minutesString).Replace("%second%", secondsString);
        }
        return result;
    }

    public void SetSliderActive()
    {
        // After the delay, the press flag is cleared before the slider is switched on.
        Initializer.WaitForProcedure(UPDATE_TIME_INTERVAL, () => {
            slider.mouseDown = false;
            slider.SetActive();
        });
    }

    public override void Show()
    {
        base.Show();
        // Turns the slider and arrow colliders back on, in case DisableWhileSliding left them off
        // when the window was last hidden mid-slide.
        EnableAfterSlide();
        Initializer.WaitForProcedure(0.5f, () => {
            slider.SetActive();
        });
    }

    public override void Hide()
    {
        base.Hide();
        StopCoroutine("CheckForCooldownEnum");
        slider.activeSlider = false;
        slider.mouseDown = false;
        // Cleared after the call so later hides do not repeat it.
        if (onComplete != null)
        {
            onComplete();
            onComplete = null;
        }
    }

    private void onChooseClick()
    {
        // Rechecks the cooldown at click time rather than relying on the button's visibility; a
        // blocked start is only logged.
        if (!JalviRo.AllGuildInfo.CanStartBossRaid())
        {
            Debug.LogError("Cant StartBossRaid " + JalviRo.AllGuildInfo.TimeUntilCanStartBossRaid());
            return;
        }
        GuildBossRaidDataStatic boss = AllGuildBosses[curBossIndex];
        int cost = boss.influenceCost;
        int influence = JalviRo.AllGuildInfo.GetPlayerGuild(false).influence;
        // When influence is short, the other window is given the shortfall; a cost of 500 with 320
        // influence passes 180.
        if (influence < cost)
        {
            NoMoneyWindow.ShowNoGuildInfluence(cost - influence);
        }
        else
        {
            JalviRo.AllGuildInfo.StartBossRaid(boss.id);
            // The raid is started before the fade, and the start window opens with the active raid
            // once this window is hidden.
            WindowManager.instance.TweenWindowChangeFadeWithDelegate(() => {
                WindowManager.HideWindow(NAME, true);
                GuildBossRaidStartWindow.ShowBossGuildRaidStart(JalviRo.AllGuildInfo.GetActiveBossRaid(false));
            });
        }
    }

    private void onRewardsClick()
    {
        GuildBossRewardsWindow.ShowGuildBossRewardsWindow(AllGuildBosses[curBossIndex]);
    }

    private void OnRatingClick()
    {
        // The ratings button is shown only when a completed raid exists, so the else branch only
        // logs.
        if (JalviRo.AllGuildInfo.HasCompletedBossRaid())
        {
            BossRaidRatingWindow.ShowBossRaidRatingWindow(BossRaidRatingWindow.State.COMPLETED_RAID);
        }
        else
        {
            Debug.LogError("HasCompletedBossRaid == false");
        }
    }

    private void OnCloseClick()
    {
        WindowManager.instance.TweenWindowChangeFadeWithDelegate(() => {
            WindowManager.HideWindow(NAME, true);
        });
    }

    private void onLeftArrowClick()
    {
        if (curBossIndex > 0)
        {
            ShowGuildBoss(curBossIndex - 1, MoveState.PREV);
        }
    }

    private void onRightArrowClick()
    {
        if (curBossIndex + 1 < AllGuildBosses.Count)
        {
            ShowGuildBoss(curBossIndex + 1, MoveState.NEXT);
        }
    }

    public bool SlideEnabled()
    {
        return isShown;
    }

    /// <summary>
    /// Locks monster movement, the slider and both arrow colliders for the length of a slide;
    /// EnableAfterSlide, passed to MonsterContainer.Show as the completion callback, undoes each
    /// step.
    /// </summary>
    private void DisableWhileSliding()
    {
        MoveMonstersController.SetMoveMode(MoveMonstersController.MoveMode.DISABLE_ALL_MODE, false);
        slider.enabled = false;
        RightArrowCollider.enabled = false;
        LeftArrowCollider.enabled = false;
    }

    private void EnableAfterSlide()
    {
        MoveMonstersController.SetMoveMode(MoveMonstersController.MoveMode.CAN_MOVE, false);
        slider.enabled = true;
        RightArrowCollider.enabled = true;
        LeftArrowCollider.enabled = true;
    }
}
