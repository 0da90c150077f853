/*
 * Shows a batch of rewards one at a time and applies each one as it is dismissed.
 * ShowAllLevelRewards copies and reorders the batch, binds the button to rewardSwitch and hands
 * the first reward to ShowReward. ShowReward routes a monster reward to MonsterWindow and any
 * other reward to this window, whose Show fills in the labels and plays the tween. rewardSwitch
 * applies and removes the current reward, then shows the next, inserts the PvP strike message, or
 * closes and fires OnAllShowed. These methods share curReward, RewardsToShow, messageCounter and
 * isMessageShown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;

public class RewardWindow : WindowScriptCore<RewardWindow>
{
    #region Constants

    /// <summary>
    /// The whole window fades from this alpha up to 1 in tweenShow.
    /// </summary>
    private const float ALPHA_FOR_TWEEN      = 0.3f;
    private const float THIS_TWEEN_TIME      = 0.18f;
    private const float REWARD_TWEEN_TIME    = 0.15f;
    /// <summary>
    /// The reward panel waits 0.25s, so it starts animating only after the window's 0.18s tween has
    /// finished.
    /// </summary>
    private const float REWARD_TWEEN_DELAY   = 0.25f;
    private const float DESCR_SCALE_MULT     = 1.5f;

    #endregion Constants

    #region Vars

    /// <summary>
    /// The window starts at 1.7x scale and shrinks back to Vector3.one.
    /// </summary>
    private static Vector3 ScaleForTween = new Vector3(1.7f, 1.7f, 1.0f);
    private static Vector3 Reward_ScaleForTween = new Vector3(1.5f, 1.5f, 1.0f);
    private static float REWARD_ALPHA_FOR_TWEEN = 0.0f;
    /// <summary>
    /// When true, ShowReward waits for the front fade tween to finish before it shows anything.
    /// </summary>
    public static bool ShowTweenFade = false;

    private UIPanel _thisPanel;
    private UIPanel _rewardPanel;
    private UILabel _RewardTitle_TF;
    private UILabel _RewardDescr_TF;
    private UILabel _RewardCount_TF;
    private UISprite _RewardPic;
    private UISprite _MonsterPic;
    private GameObject _getRewardButton;
    private BoxCollider _getRewardButtonCollider;

    /// <summary>
    /// Show uses this title only when the reward has no title of its own. It is set for level
    /// batches and cleared once the queue empties.
    /// </summary>
    private string rewardTitle = string.Empty;
    /// <summary>
    /// When not empty, Show builds the description from this text in place of the reward's own,
    /// filling in %reward% and %count%.
    /// </summary>
    private string descrMask = string.Empty;
    private bool isMessageShown = true;
    /// <summary>
    /// Counts down once per rewardSwitch; the strike message appears when it reaches 0. With
    /// pvpStrikeLabelIndex 2, the first two rewards show as usual and the message comes before the
    /// third. With -1 it never reaches 0.
    /// </summary>
    private int messageCounter = -1;
    /// <summary>
    /// Selects ApplyLevelReward (true) or ApplyReward (false) when a reward is dismissed.
    /// </summary>
    private bool shouldValidateReward = true;

    /// <summary>
    /// Working copy of the batch. Index 0 is always the reward being shown or the next one to show.
    /// </summary>
    private List<LevelReward> RewardsToShow;
    private LevelReward curReward;
    private Common.VoidDelegate OnAllShowed;

    /// <summary>
    /// Holds the show tween when tweenShow runs before the window is visible. Show runs it once and
    /// then clears it.
    /// </summary>
    private Common.VoidDelegate onShowDelegate;

    #endregion Vars

    #region Properties

    private UIPanel thisPanel
    {
        get
        {
            if (_thisPanel == null)
            {
                _thisPanel = GetComponent<UIPanel>();
            }
            return _thisPanel;
        }
    }

    /// <summary>
    /// Each accessor finds its child by a fixed hierarchy path on first use and caches it. A
    /// renamed child makes Find return null, and GetComponent on that null then throws.
    /// </summary>
    private UIPanel rewardPanel
    {
        get
        {
            if (_rewardPanel == null)
            {
                _rewardPanel = transform.Find("Reward").GetComponent<UIPanel>();
            }
            return _rewardPanel;
        }
    }

    private UILabel RewardTitle_TF
    {
        get
        {
            if (_RewardTitle_TF == null)
            {
                _RewardTitle_TF = transform.Find("Top/RewardTitle_TF").GetComponent<UILabel>();
            }
            return _RewardTitle_TF;
        }
    }

    private UILabel RewardDescr_TF
    {
        get
        {
            if (_RewardDescr_TF == null)
            {
                _RewardDescr_TF = transform.Find("Bottom/RewardDescr_TF").GetComponent<UILabel>();
            }
            return _RewardDescr_TF;
        }
    }

    private UILabel RewardCount_TF
    {
        get
        {
            if (_RewardCount_TF == null)
            {
                _RewardCount_TF = rewardPanel.transform.Find("Reward_TF").GetComponent<UILabel>();
            }
            return _RewardCount_TF;
        }
    }

    private UISprite RewardPic
    {
        get
        {
            if (_RewardPic == null)
            {
                _RewardPic = rewardPanel.transform.Find("Reward_Icon").GetComponent<UISprite>();
            }
            return _RewardPic;
        }
    }

    private UISprite MonsterPic
    {
        get
        {
            if (_MonsterPic == null)
            {
                _MonsterPic = rewardPanel.transform.Find("MonsterImage").GetComponent<UISprite>();
            }
            return _MonsterPic;
        }
    }

    private GameObject getRewardButton
    {
        get
        {
            if (_getRewardButton == null)
            {
                _getRewardButton = transform.Find("Bottom/GetRewardButton").gameObject;
            }
            return _getRewardButton;
        }
    }

    private BoxCollider getRewardButtonCollider
    {
        get
        {
            if (_getRewardButtonCollider == null)
            {
                _getRewardButtonCollider = getRewardButton.GetComponent<BoxCollider>();
            }
            return _getRewardButtonCollider;
        }
    }

    #endregion Properties

    /// <summary>
    /// Sizes the button collider to the screen and moves its centre by the button's negated world
    /// y. The clickable area then spans the screen rather than the button alone.
    /// </summary>
    public override void Resize()
    {
        base.Resize();
        Vector3 new_size = (Vector3)Initializer.instance.ScreenSize();
        Vector3 new_center = new Vector3(0f, -getRewardButton.transform.position.y, 0f);
        getRewardButtonCollider.size = new_size;
        getRewardButtonCollider.center = new_center;
    }

    /// <summary>
    /// Public entry that advances the queue as if the button had been pressed.
    /// </summary>
    public void FakeRewardSwitch()
    {
        rewardSwitch();
    }

    /// <summary>
    /// Runs when a reward is dismissed, whether by the button or by MonsterWindow's close callback.
    /// </summary>
    private void rewardSwitch()
    {
        if (curReward != null)
        {
            // PALPOINTS rewards are removed from the queue without being applied here.
            if (curReward.Type != LevelReward.RewardType.PALPOINTS)
            {
                if (shouldValidateReward)
                {
                    UserDataStorage.ApplyLevelReward(curReward);
                }
                else
                {
                    UserDataStorage.ApplyReward(curReward);
                }
            }
            // Remove drops only the first matching entry, so duplicates of the same reward leave
            // one at a time.
            RewardsToShow.Remove(curReward);
        }

        if (RewardsToShow.Count == 0)
        {
            // Resets the strike state so the next batch starts fresh.
            isMessageShown = true;
            messageCounter = -1;
            WindowManager.HideWindow(NAME);
            rewardTitle = string.Empty;
            descrMask = string.Empty;
            if (OnAllShowed != null)
            {
                OnAllShowed();
            }
        }
        else
        {
            // Counts down even when no message is armed. It then only goes further below zero and
            // never reaches 0 again.
            messageCounter--;
            if (!isMessageShown && messageCounter == 0)
            {
                // Set now, so that the Show triggered by showStrikes displays the next reward
                // after the message closes.
                curReward = RewardsToShow[0];
                Common.VoidDelegate showStrikes = () =>
                {
                    isMessageShown = true;
                    messageCounter = -1;
                    WindowManager.ShowWindow(NAME);
                };
                // The window stays hidden while the fly message is up and reopens from its
                // callback.
                WindowManager.HideWindow(NAME);
                FlyMessageWindow.instance.showMessage(Localization.instance.Get("#pvp_strike_reward").Replace("%count%", UserDataStorage.pvpStrikes + string.Empty), showStrikes);
            }
            else
            {
                // Clears any override so the next reward's own description is used.
                descrMask = string.Empty;
                ShowReward(RewardsToShow[0]);
            }
        }
    }

    #region Virtual

    /// <summary>
    /// Runs any deferred tween first. curReward must already be set by ShowReward or the strike
    /// path; Show dereferences it without a null check.
    /// </summary>
    public override void Show()
    {
        base.Show();
        if (onShowDelegate != null) { Common.VoidDelegate onShow = onShowDelegate; onShowDelegate = null; onShow(); }

        // Title order: the reward's own title, then rewardTitle, then the localized "#reward_"
        // plus the type name, e.g. "#reward_GEMS".
        string _title = string.IsNullOrEmpty(curReward.title) ? (string.IsNullOrEmpty(rewardTitle) ? Localization.instance.Get("#reward_" + curReward.Type) : rewardTitle) : curReward.title;
        RewardTitle_TF.text = _title;
        RewardCount_TF.text = string.Empty + curReward.quantity;

        RewardPic.spriteName = curReward.GetInterfaceSpriteByType();

        // A monster reward hides the icon and count and shows the monster image instead.
        RewardPic.enabled = curReward.Type != LevelReward.RewardType.MONSTER;
        RewardCount_TF.enabled = curReward.Type != LevelReward.RewardType.MONSTER;
        MonsterPic.enabled = curReward.Type == LevelReward.RewardType.MONSTER;

        string _description = string.Empty;
        if (!string.IsNullOrEmpty(curReward.description))
        {
            _description = curReward.description;
        }
        else
        {
            _description = Localization.instance.Get("#medium_chest_descr");
            _description = _description.Replace("%reward%", curReward.Description());
            // Monsters get an empty count, which can leave a double space in the text.
            string rewardCount = (curReward.Type == LevelReward.RewardType.MONSTER) ? string.Empty : curReward.quantity.ToString();
            _description = _description.Replace("%count%", rewardCount);
            // Collapses that double space into one.
            _description = _description.Replace("  ", " ");
        }
        if (descrMask != string.Empty)
        {
            _description = descrMask.Replace("%reward%", curReward.Description()).Replace("%count%", curReward.quantity.ToString());
        }
        RewardDescr_TF.text = _description;

        SoundManager.Play("int_reward");
        // The fade argument is not used by this override.
        tweenShow(null);
    }

    public override void tweenShow(UISprite fade, float time = 0.2f)
    {
        Common.VoidDelegate showTween = () =>
        {
            transform.localScale = ScaleForTween;
            thisPanel.alpha = ALPHA_FOR_TWEEN;

            HOTween.To(thisPanel, THIS_TWEEN_TIME, new TweenParms()
                .Prop("alpha", 1)
                .Ease(EaseType.EaseInCubic)
            );

            HOTween.To(transform, THIS_TWEEN_TIME, new TweenParms()
                .Prop("localScale", Vector3.one)
                .Ease(EaseType.EaseInCubic)
            );

            rewardPanel.transform.localScale = Reward_ScaleForTween;
            rewardPanel.alpha = REWARD_ALPHA_FOR_TWEEN;
            RewardDescr_TF.alpha = REWARD_ALPHA_FOR_TWEEN;

            HOTween.To(rewardPanel, REWARD_TWEEN_TIME, new TweenParms()
                .Prop("alpha", 1)
                .Ease(EaseType.EaseInCubic)
                .Delay(REWARD_TWEEN_DELAY)
            );

            HOTween.To(rewardPanel.transform, REWARD_TWEEN_TIME, new TweenParms()
                .Prop("localScale", Vector3.one)
                .Ease(EaseType.EaseInCubic)
                .Delay(REWARD_TWEEN_DELAY)
            );

            HOTween.To(RewardDescr_TF, REWARD_TWEEN_TIME, new TweenParms()
                .Prop("alpha", 1)
                .Ease(EaseType.EaseInCubic)
                .Delay(REWARD_TWEEN_DELAY)
            );

            SoundManager.Play("int_window");
        };

        // Before the window is visible, the tween is stored and Show plays it after base.Show.
        if (isShown)
        {
            showTween();
        }
        else
        {
            onShowDelegate = showTween;
        }
    }

    public override void Hide()
    {
        base.Hide();
    }

    #endregion Virtual

    #region Reward converter

    /// <summary>
    /// Toggling the collider stops taps from reaching rewardSwitch while the window is on its way
    /// in.
    /// </summary>
    private void EnableRewardButon(bool _enable)
    {
        getRewardButtonCollider.enabled = _enable;
    }

    /// <summary>
    /// Static, so the monster callback and ShowAllLevelRewards both go through the singleton
    /// instance.
    /// </summary>
    private static void ShowReward(LevelReward reward)
    {
        instance.curReward = reward;

        // This window is hidden while MonsterWindow is up. Its close callback is rewardSwitch, so
        // the queue advances from there.
        if (reward.Type == LevelReward.RewardType.MONSTER)
        {
            WindowManager.HideWindow(NAME);
            Common.VoidDelegate showMonster = () =>
            {
                WindowManager.SetFrontFadeEnabled(false);
                SoundManager.Play("int_reward");
                MonsterWindow.instance.ShowMonster(MonsterDataHelper.GetMonsterDataById(instance.curReward.item_reward_id, true), instance.rewardSwitch, true, instance.curReward.subDescription);
            };
            if (ShowTweenFade)
            {
                WindowManager.TweenFrontFade(true, showMonster);
            }
            else
            {
                showMonster();
            }
        }
        else
        {
            // The button stays off until the window is actually shown, so a tap during the fade
            // cannot skip a reward.
            instance.EnableRewardButon(false);
            Common.VoidDelegate enableReward = () =>
            {
                instance.EnableRewardButon(true);
                WindowManager.SetFrontFadeEnabled(false);
                WindowManager.ShowWindow(NAME);
            };
            if (ShowTweenFade)
            {
                WindowManager.TweenFrontFade(true, enableReward);
            }
            else
            {
                enableReward();
            }
        }
    }

    /// <summary>
    /// The caller's list is copied and left unchanged. An empty list closes the window and calls
    /// _OnAllShowed at once.
    /// </summary>
    public void ShowAllLevelRewards(List<LevelReward> rewards, Common.VoidDelegate _OnAllShowed, bool firstTimeGemFilter = false, int pvpStrikeLabelIndex = -1, bool should_validate = true)
    {
        OnAllShowed = _OnAllShowed;
        shouldValidateReward = should_validate;
        // The identity ConvertAll builds a new list, so the later Clear and Remove calls never
        // touch the caller's list.
        RewardsToShow = rewards.ConvertAll(reward => { return reward; });

        if (RewardsToShow.Count > 0)
        {
            // Order becomes gems, then others, then EXP, and FindAll keeps relative order. For
            // example, [EXP, GEMS, MONSTER, GEMS] becomes [GEMS, GEMS, MONSTER, EXP].
            List<LevelReward> gemRewards = RewardsToShow.FindAll(rew => rew.Type == LevelReward.RewardType.GEMS);
            List<LevelReward> expRewards = RewardsToShow.FindAll(rew => rew.Type == LevelReward.RewardType.EXP);
            List<LevelReward> otherRewards = RewardsToShow.FindAll(rew => rew.Type != LevelReward.RewardType.EXP && rew.Type != LevelReward.RewardType.GEMS);
            RewardsToShow.Clear();
            RewardsToShow.AddRange(gemRewards);
            RewardsToShow.AddRange(otherRewards);
            RewardsToShow.AddRange(expRewards);

            rewardTitle = Localization.instance.Get("#level_reward");
            descrMask = string.Empty;

            // Only multiplayer arms the strike message; otherwise isMessageShown keeps its last
            // value, true by default.
            if (FieldController.isMultiplayer)
            {
                isMessageShown = false;
                messageCounter = pvpStrikeLabelIndex;
            }

            // Index 0 puts the strike message before the first reward.
            if (!isMessageShown && messageCounter == 0)
            {
                curReward = RewardsToShow[0];
                Common.VoidDelegate showStrikes = () =>
                {
                    isMessageShown = true;
                    messageCounter = -1;
                    WindowManager.ShowWindow(NAME);
                    // On this path ShowReward runs after ShowWindow, so the button's collider is
                    // turned off again until enableReward runs.
                    ShowReward(RewardsToShow[0]);
                };
                WindowManager.HideWindow(NAME);
                FlyMessageWindow.instance.showMessage(Localization.instance.Get("#pvp_strike_reward").Replace("%count%", UserDataStorage.pvpStrikes + string.Empty), showStrikes);
            }
            else
            {
                ShowReward(RewardsToShow[0]);
            }

            // The button is bound to rewardSwitch again for every non-empty batch.
            ButtonEventListener.AddFunctionToButton(getRewardButton, rewardSwitch);
        }
        else
        {
            rewardTitle = string.Empty;
            descrMask = string.Empty;
            WindowManager.HideWindow(NAME);
            if (OnAllShowed != null)
            {
                OnAllShowed();
            }
        }
    }

    #endregion Reward converter

    #region Remote Reward

    /// <summary>
    /// title and message are localization keys. Their translations are written into the reward
    /// object itself. Validation is off, so the reward goes through ApplyReward.
    /// </summary>
    public static void ShowRemoteReward(RemoteRewardData remoteReward, Common.VoidDelegate OnClosed)
    {
        LevelReward LR = remoteReward.reward;
        LR.title = Localization.instance.Get(remoteReward.title);
        LR.description = Localization.instance.Get(remoteReward.message);
        List<LevelReward> rewards = new List<LevelReward>();
        rewards.Add(LR);
        instance.ShowAllLevelRewards(rewards, OnClosed, false, -1, false);
    }

    /// <summary>
    /// Same as ShowRemoteReward for several rewards. They then share the gems/others/EXP reordering
    /// and a single OnClosed call at the end.
    /// </summary>
    public static void ShowAllRemoteRewards(List<RemoteRewardData> remoteRewards, Common.VoidDelegate OnClosed)
    {
        List<LevelReward> rewards = new List<LevelReward>();
        for (int i = 0; i < remoteRewards.Count; i++)
        {
            RemoteRewardData remoteReward = remoteRewards[i];
            LevelReward LR = remoteReward.reward;
            LR.title = Localization.instance.Get(remoteReward.title);
            LR.description = Localization.instance.Get(remoteReward.message);
            rewards.Add(LR);
        }
        instance.ShowAllLevelRewards(rewards, OnClosed, false, -1, false);
    }

    #endregion Remote Reward
}
