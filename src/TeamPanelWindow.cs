/*
 * Drives the army-setup panel that works together with BackPackWindow. It shows the current
 * preset's strength, preset buttons gated by player level, an optional contract block, and one
 * bottom button that either skips or goes back to the map, level choice, PvP, trials, raid boss or
 * PvP sub-windows. Scene children are found by path on first use and cached in lazy properties.
 * Show rebuilds decor and army tiles, Hide tears them down, and SwitchToArmy switches between
 * opening the backpack and leaving it. onBackClick and SwitchToArmy both read
 * cameFromWindowNeedToBackIn, curState and currentFightState, which SwitchToArmy or outside code
 * set before the panel navigates.
 */
using System.Collections.Generic;
using UnityEngine;
public class TeamPanelWindow : WindowScriptCore<TeamPanelWindow>
{
    /// <summary>
    /// Chooses which window the panel hides or returns to: ChooseLevelWindow for SINGLEPLAYER,
    /// PvPWindow for MULTIPLAYER. Leaving through onBackClick with no backpack shown resets it to
    /// SINGLEPLAYER.
    /// </summary>
    public FightState currentFightState;

    private GameObject _MyArmyContainer;
    /// <summary>
    /// Each child lookup below is done by path on first access and then cached. The path must exist
    /// under this transform, or reading .gameObject or calling GetComponent on the null result
    /// throws.
    /// </summary>
    private GameObject MyArmyContainer
    {
        get
        {
            if (_MyArmyContainer == null)
            {
                _MyArmyContainer = transform.Find("MyArmyContainer").gameObject;
            }
            return _MyArmyContainer;
        }
    }

    /// <summary>
    /// True only while the contract block is visible. Show re-enables TopPanel depth from it, and
    /// onBackClick clears it.
    /// </summary>
    private bool _levelInfoShown;

    private GameObject _LevelInfo;
    private GameObject LevelInfo
    {
        get
        {
            if (_LevelInfo == null)
            {
                _LevelInfo = transform.Find("LevelInfo").gameObject;
            }
            return _LevelInfo;
        }
    }

    private ContractDescription _CurrentContract;
    /// <summary>
    /// onBackClick and SwitchToArmy's visibility check read the field directly, so a null field
    /// means no contract has been set up. Reading this property instead creates the reference.
    /// </summary>
    public ContractDescription CurrentContract
    {
        get
        {
            if (_CurrentContract == null)
            {
                _CurrentContract = LevelInfo.transform.Find("CurrentContract").GetComponent<ContractDescription>();
            }
            return _CurrentContract;
        }
    }

    private UILabel _Strength_TF;
    private UILabel Strength_TF
    {
        get
        {
            if (_Strength_TF == null)
            {
                _Strength_TF = transform.Find("Top/Strength_TF").GetComponent<UILabel>();
            }
            return _Strength_TF;
        }
    }

    public enum CameFrom
    {
        CHOOSELEVEL,
        TRIALS,
        FIGHT_RAID_BOSS,
        NONE
    }

    public enum FightState
    {
        SINGLEPLAYER,
        MULTIPLAYER
    }

    /// <summary>
    /// Records which window opened the panel. Together with cameFromWindowNeedToBackIn, it picks
    /// the trials or raid boss return path in onBackClick.
    /// </summary>
    public CameFrom curState = CameFrom.NONE;
    /// <summary>
    /// Holds the decor name last applied. Hide resets it to empty, so the next reInitDecor call
    /// applies its decor again unless that name is also empty.
    /// </summary>
    private string curDecor = string.Empty;

    /// <summary>
    /// These lists are indexed by zero-based preset id, the same index as
    /// UserDataArmyModule.curPreset that SetPresetIconActive uses for presetButtons and
    /// presetBackgrounds.
    /// </summary>
    public List<GameObject> presetButtons;
    public List<UILabel> presetButtonsUILabels;
    public List<UISprite> presetButtonsUIBacks;
    public List<UISprite> presetBackgrounds;

    private GameObject _backpackButton;

    private GameObject backpackButton
    {
        get
        {
            if (_backpackButton == null)
            {
                _backpackButton = transform.Find("BackpackButton").gameObject;
            }
            return _backpackButton;
        }
    }

    public GameObject PresetContainer;
    private UILabel _Play_TF;

    private UILabel Play_TF
    {
        get
        {
            if (_Play_TF == null)
            {
                _Play_TF = transform.Find("BackpackButton/Play_TF").GetComponent<UILabel>();
            }
            return _Play_TF;
        }
    }

    private Transform _podlozha_bottom;
    private Transform podlozha_bottom
    {
        get
        {
            if (_podlozha_bottom == null)
            {
                _podlozha_bottom = transform.Find("LevelInfo/podlozha_bottom");
            }
            return _podlozha_bottom;
        }
    }

    private UISprite _backwardArrow;

    private UISprite backwardArrow
    {
        get
        {
            if (_backwardArrow == null)
            {
                _backwardArrow = transform.Find("BackpackButton/BackwardArrow").GetComponent<UISprite>();
            }
            return _backwardArrow;
        }
    }

    private UISlicedSprite _Sky;
    private UISlicedSprite Sky
    {
        get
        {
            if (_Sky == null)
            {
                _Sky = transform.Find("Sky").GetComponent<UISlicedSprite>();
            }
            return _Sky;
        }
    }

    /// <summary>
    /// Maps a one-based preset number to the player level that unlocks it. Numbers outside 1..5
    /// return 0, which any level of zero or more passes.
    /// </summary>
    private int getLockArmyLevel(int id)
    {
        var lockArmyLevel = 0;
        switch (id)
        {
            case 1:
                lockArmyLevel = Constants.switch_army_open_rank_1;
                break;
            case 2:
                lockArmyLevel = Constants.switch_army_open_rank_2;
                break;
            case 3:
                lockArmyLevel = Constants.switch_army_open_rank_3;
                break;
            case 4:
                lockArmyLevel = Constants.switch_army_open_rank_4;
                break;
            case 5:
                lockArmyLevel = Constants.switch_army_open_rank_5;
                break;
        }
        return lockArmyLevel;
    }

    private void updatePlacearmyState()
    {
        var level = (int) UserDataStorage.Level;

        // Only indices present in both lists are styled, so the shorter list limits the loop.
        var count = Mathf.Min(presetButtonsUILabels.Count, presetButtonsUIBacks.Count);

        for (var item = 0; item < count; item++)
        {
            var lockPvp = false;

            // The button index is zero-based while the lock table is one-based, so index 0 reads
            // rank 1.
            var lockArmyLevel = getLockArmyLevel(item + 1);

            // For example, with level 4 and a rank of 5, lockPvp is true and the button gets the
            // grey back and a half-transparent label. At level 5 it unlocks.
            lockPvp = !(level >= lockArmyLevel);


            var opacity = lockPvp ? 0.5f : 1;

            presetButtonsUIBacks[item].color = lockPvp ? fadedColor : new Color(1, 1, 1, 1);
            // Only the alpha changes, so the label keeps the tint set in the scene.
            var curCol = presetButtonsUILabels[item].color;
            presetButtonsUILabels[item].color = new Color(curCol.r, curCol.g, curCol.b, opacity);
        }
    }

    /// <summary>
    /// Grey used for the back of a locked preset button. Its alpha stays 1, so only the label
    /// fades.
    /// </summary>
    private Color fadedColor = new Color(0.5f, 0.5f, 0.5f, 1);

    private void Start()
    {
        // Puts the bottom button into back mode before any preset handlers are bound.
        SetBackButtonToPVP();
        for (var i = 0; i < presetButtons.Count; i++)
        {
            // Copied per iteration so each delegate keeps its own index and lock level instead of
            // the loop variable's final value.
            var targetIndex = i;
            var LockArmyLevel = getLockArmyLevel(targetIndex + 1);

            Common.VoidDelegate OnClick = delegate
            {
                // The level is checked again at click time, so a level gained after Start unlocks
                // the preset without rebinding.
                if (UserDataStorage.Level >= LockArmyLevel)
                {
                    SelectArmyPreset(targetIndex);
                    UpdateArmyStrength();
                }
                else
                {
                     // A locked preset only shows a flying message with the required level in
                     // place of %val%. The current preset stays unchanged.
                     string res = Localization.instance.Get("#team_panel_level_lock").Replace ("%val%", ""+LockArmyLevel+"");
                    TextField.MakeFlyingText(PresetContainer.transform, new Vector3(0, 20, -10), res, Color.white,
                        MapWindow.flyTextSize, "Badaboom", 0);
                }
            };

            ButtonEventListener.AddFunctionToButton(presetButtons[i], OnClick);
        }
    }

    public override void Resize()
    {
        base.Resize();
        // The bottom strip is stretched 100 units wider than the world width, and the panel is
        // pinned 298 units right of the left screen edge.
        podlozha_bottom.localScale = new Vector3(Initializer.instance.GetWorldWidth() + 100,
            podlozha_bottom.localScale.y, podlozha_bottom.localScale.z);
        transform.position = new Vector3(Initializer.instance.LeftScreenPos() + 298, transform.position.y,
            transform.position.z);

        var rightMostPoint = Initializer.instance.BottomRightPoint.x;

        // Places the three contract reward icons leftward from the right screen edge in 50-unit
        // steps. With the right edge at x 500, Reward1 lands at 450, Reward2 at 400 and Reward3 at
        // 350.
        for (var i = 0; i < 3; i++)
        {
            var reward = LevelInfo.transform.Find("CurrentContract/Reward" + (i + 1));
            reward.position = new Vector3(rightMostPoint - 50 * (i + 1), reward.position.y, reward.position.z);
        }
    }

    public void setMonstersState(bool state)
    {
        MyArmyContainer.SetActive(state);
    }


    public void Update()
    {
        // On Android, releasing Escape queues onBackClick as the back action. This happens only
        // when fewer than three windows are open and TutorialListener.HasShownTutorials is false.
        if (Application.platform == RuntimePlatform.Android && Input.GetKeyUp(KeyCode.Escape) &&
            WindowManager.instance.openedCount < 3 && !TutorialListener.HasShownTutorials)
        {
            WindowManager.addDelegateToBackAction(onBackClick);
        }
    }

    /// <summary>
    /// Passing true turns the button into a skip button that closes the PvP window and hides the
    /// arrow. Passing false restores the back behaviour.
    /// </summary>
    public void SetBackButtonToPVP(bool enable = false)
    {
        // Removing first keeps a single handler on the button when this method is called
        // repeatedly.
        ButtonEventListener.RemoveFunctionFromButton(backpackButton);
        backwardArrow.enabled = !enable;
        if (enable)
        {
            ButtonEventListener.AddFunctionToButton(backpackButton, onSkipClick);
        }
        else
        {
            ButtonEventListener.AddFunctionToButton(backpackButton, onBackClick);
        }
        skipButtonText = enable;
        UpdateButtonLabel();
    }

    private void UpdateButtonLabel()
    {
        // The map label shows when the backpack is in NO_BUTTON_BESTIARY or ARMY_VIEW state and no
        // caller waits to be returned to. The skip label overrides both.
        var needBackpack = (WindowScriptCore<BackPackWindow>.instance.currentState == BackPackWindow.State.NO_BUTTON_BESTIARY || WindowScriptCore<BackPackWindow>.instance.currentState == BackPackWindow.State.ARMY_VIEW) && !cameFromWindowNeedToBackIn;
        Play_TF.text = skipButtonText ? Localization.instance.Get("#skip") : (needBackpack ? Localization.instance.Get("#backpack_map") : Localization.instance.Get("#backpack_back"));
    }

    private bool skipButtonText;
    public bool cameFromWindowNeedToBackIn;

    public override void Show()
    {
        // Restores the TopPanel depth that Hide switched off, if the contract block was left
        // visible.
        if (_levelInfoShown)
        {
            TopPanel.instance.depthEnabled(true);
        }

        setMonstersState(true);

        // Below level 9, owning a monster with id 41 fires the matching tutorial trigger.
        if (UserDataStorage.Level < 9f)
        {
            if (UserDataStorage.BackPack_Monsters.Find(obj => obj.monster_id == 41) != null)
            {
              TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.TEAM_PANEL_WINDOW_OPENED_WITH_WOLF);
            }
        }

        // Fires while tutorial 324 is finished and 328 is not, so it stops once 328 completes.
        if (UserDataStorage.FinishedTutorialsContains(324) && !UserDataStorage.FinishedTutorialsContains(328))
        {
            TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.TEAM_PANEL_WINDOW_OPENED_WITH_EVOLVED_WARLORD);
        }

        // Decor comes from the last opened level and is applied before base.Show and before
        // InitTeam, which reapplies curDecor to the rebuilt tiles.
        reInitDecor(LevelInfoDataHelper.GetLevelInfoData(UserDataStorage.GetLastOpenedLevel("Sector", "Level")));
        base.Show();

        InitTeam();
        UpdateArmyStrength();

        updatePlacearmyState();

        // Monster dragging is allowed while the panel is shown. Hide switches it back to NO_MOVE.
        MoveMonstersController.SetMoveMode(MoveMonstersController.MoveMode.CAN_MOVE, false);

        // The label is refreshed after a 0.01 second wait instead of immediately, so it reads
        // BackPackWindow's state at that later moment.
        Initializer.WaitForProcedure(0.01f, UpdateButtonLabel);
    }

    public void UpdateArmyStrength()
    {
        // Preset 0 uses the defence wording and other presets use the generic key. With strength
        // 1234.8 and preset 2, %val% becomes 1234 because the cast truncates, and %armyNum%
        // becomes 2.
        var moneTPref = "#team_panel_strength";
        if (UserDataArmyModule.curPreset == 0)
        {
            moneTPref = "#team_panel_strength_defence";
        }
        Strength_TF.text = Localization.instance.Get(moneTPref).Replace(
            "%val%",
            "" + (int) UserDataStorage.GetUserArmyStrength() + ""
        ).Replace(
            "%armyNum%", UserDataArmyModule.curPreset.ToString()
        );
    }

    public override void Hide()
    {
        TopPanel.instance.depthEnabled(false);
        // Tiles are cleared only if the window was shown, so hiding an already hidden panel leaves
        // the army controller alone.
        if (isShown)
        {
            BackPackArmyController.instance.ClearArmyTiles();
        }
        base.Hide();

        MoveMonstersController.SetMoveMode(MoveMonstersController.MoveMode.NO_MOVE, false);

        curDecor = string.Empty;
    }

    public void reInitDecor(LevelInfoData level_info)
    {
        // Only a changed decor name triggers work, so repeated calls for the same level do
        // nothing.
        if (curDecor != level_info.decorName)
        {
            curDecor = level_info.decorName;

            // The army controller may not exist yet. The sky sprite is updated either way.
            if (BackPackArmyController.instance != null)
            {
                BackPackArmyController.instance.reInitDecors(level_info.decorName);
            }

            Sky.spriteName = DecorDataHelper.getSkyByName(level_info.decorName);
        }
    }

    private void InitTeam()
    {
        // Tiles are cleared before being created, so a preset switch does not stack a second set.
        // Decor is then reapplied to the new tiles.
        BackPackArmyController.instance.ClearArmyTiles();
        BackPackArmyController.instance.CreateArmyTiles();
        BackPackArmyController.instance.reInitDecors(curDecor);

        BackPackArmyController.instance.SetAvailableTilesHighLighted();

        FieldController.instance.UpdateAuras();
        // Signals ContractHandler that the army changed, after auras are recalculated.
        ContractHandler.instance.GetSignal("armyModified");

        // Marks the active preset button. SelectArmyPreset unmarks the previous one before this
        // runs.
        SetPresetIconActive(UserDataArmyModule.curPreset, true);
    }

    private void onSkipClick()
    {
        // Closes PvPWindow only when it exists and is showing. Otherwise the click does nothing.
        if (WindowScriptCore<PvPWindow>.IsInstantiatedAndShown())
        {
            WindowScriptCore<PvPWindow>.instance.Close();
        }
    }

    private void onBackClick()
    {
        // Detaches the description from the contract and drops the cached reference, so the next
        // CurrentContract read looks up the component again.
        if (_CurrentContract != null && _CurrentContract.curContract != null)
        {
            _CurrentContract.curContract.TeamPanelDescription = null;
            _CurrentContract = null;
        }
        // Computed before any window changes, because the delegates below run later during the
        // fade.
        var showOnlyMap = (
            WindowScriptCore<BackPackWindow>.instance.currentState == BackPackWindow.State.BACKPACK
            || WindowScriptCore<BackPackWindow>.instance.currentState == BackPackWindow.State.NO_BUTTON_BESTIARY
            || WindowScriptCore<BackPackWindow>.instance.currentState == BackPackWindow.State.ARMY_VIEW
        ) && !cameFromWindowNeedToBackIn;

        // This fallback only logs a warning. Both branches below replace it.
        Common.VoidDelegate methodToCall = delegate { Debug.LogWarning("onBackClick action not inited!"); };

        // With no backpack shown, the panel returns to a flagged PvP sub-window, checked in the
        // order match log, tournament, rating. It always ends on the map.
        if (!WindowScriptCore<BackPackWindow>.IsInstantiatedAndShown())
        {
            methodToCall = delegate
            {
                // Map alpha is forced only when no PvP sub-window is being restored.
                var forceMapWindowAlpha = !PvPWindow.BackToMatchLog && !PvPWindow.BackToTournament && !PvPWindow.BackToRating;

                if (PvPWindow.BackToMatchLog)
                {
                    BackToMatchLog();
                }
                else if (PvPWindow.BackToTournament)
                {
                    BackToTournamentWindow();
                }
                else if (PvPWindow.BackToRating)
                {
                    BackToRatingWindow();
                }

                WindowManager.HideWindow(ChooseLevelWindow.NAME, animation: true);
                WindowManager.HideWindow(PvPWindow.NAME, animation: true);
                // Resets the mode so the next opening starts in single-player.
                currentFightState = FightState.SINGLEPLAYER;
                WindowManager.HideWindow(NAME, animation: true);
                WindowManager.ShowWindow(MapWindow.NAME, null, forceMapWindowAlpha);
            };
        }
        else
        {
            var triggerKey = "BACKPACK_WINDOW_CLOSED";
            // When a level is chosen, the trigger key names it. Sector 2, location 3 and level
            // index 0 give BACKPACK_WINDOW_CLOSED_2_3_1, because the index is shown one-based.
            if (WindowScriptCore<ChooseLevelWindow>.instance.location_info != null)
            {
                triggerKey = "BACKPACK_WINDOW_CLOSED_"
                    + WindowScriptCore<ChooseLevelWindow>.instance.location_info.sector_id + "_"
                    + WindowScriptCore<ChooseLevelWindow>.instance.location_info.location_id + "_"
                    + (WindowScriptCore<ChooseLevelWindow>.instance.location_info.current_level_index+1);
            }
            // The level-specific trigger fires only outside the bestiary and army-view states, and
            // only if a tutorial is registered for it. The generic trigger below fires in every
            // case.
            if (WindowScriptCore<BackPackWindow>.instance.currentState != BackPackWindow.State.NO_BUTTON_BESTIARY && WindowScriptCore<BackPackWindow>.instance.currentState != BackPackWindow.State.ARMY_VIEW && TutorialListener.HasCustomTrigger(triggerKey))
            {
                TutorialListener.GetTrigger(triggerKey);
            }

            TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.BACKPACK_WINDOW_CLOSED);

            methodToCall = delegate
            {
                // Covers an opening from the backpack itself with no caller to return to: every
                // window closes and the map shows.
                if (showOnlyMap)
                {
                    WindowManager.HideAllWindows();
                    WindowManager.ShowWindow(MapWindow.NAME, null, forceMapWindowAlpha: true);
                }
                else
                {
                    if (currentFightState == FightState.SINGLEPLAYER)
                    {
                        // The trials and raid boss returns need both the matching curState and a
                        // waiting caller. Otherwise the level choice window is shown.
                        if ((curState == CameFrom.TRIALS)
                            && cameFromWindowNeedToBackIn)
                        {
                            Common.VoidDelegate function = delegate {
                                WindowScriptCore<TrialsWindow>.instance.ShowTrialsWindow(UserDataStorage.TrialsToCollect());
                            };
                            // Trials are reopened inside their own fade delegate, and the raid
                            // boss path below does the same.
                            WindowManager.instance.TweenWindowChangeFadeWithDelegate(function);
                        }
                        else if ((curState == CameFrom.FIGHT_RAID_BOSS)
                            && cameFromWindowNeedToBackIn)
                        {
                            Common.VoidDelegate function = delegate {
                                WindowManager.HideAllWindows();
                                WindowManager.ShowWindow(MapWindow.NAME, null, forceMapWindowAlpha: true);
                                GuildBossFightWindow.ShowGuildBossFightWindow();
                            };
                            WindowManager.instance.TweenWindowChangeFadeWithDelegate(function);
                        }
                        else
                        {
                            WindowManager.ShowWindow(ChooseLevelWindow.NAME, null);
                        }
                    }
                    else if (currentFightState == FightState.MULTIPLAYER)
                    {
                        WindowManager.ShowWindow(PvPWindow.NAME, null);
                    }

                    WindowManager.HideWindow(BackPackWindow.NAME, animation: true);
                }
            };

            // These lines run at click time, before the fade delegate. The contract block is
            // hidden and user data is saved immediately.
            _CurrentContract = null;
            LevelInfo.SetActive(false);
            _levelInfoShown = false;
            UserDataStorage.SaveCurrentUserData();
        }

        WindowManager.instance.TweenWindowChangeFadeWithDelegate(methodToCall);
    }

    /// <summary>
    /// Entry point for opening or leaving the army view. FromWindowNeedToBackIn marks a caller that
    /// expects to be returned to. The contract is only (re)read for such a caller that is not
    /// trials (trials set it before calling); otherwise the previous contract is kept.
    /// </summary>
    public void SwitchToArmy(bool FromWindowNeedToBackIn = false, ContractDescription curContract = null,
        CameFrom curWind = CameFrom.NONE)
    {
        cameFromWindowNeedToBackIn = FromWindowNeedToBackIn;
        curState = curWind;

        if (FromWindowNeedToBackIn && curWind != CameFrom.TRIALS)
        {
            if (curContract != null && curContract.curContract != null && curContract.curContract.description != null &&
                !curContract.isEmpty)
            {
                // Reading CurrentContract here creates the cached reference, which makes the
                // visibility check below true.
                CurrentContract.InitTeamPanelContract(curContract.curContract, curContract.curContract.difficulty);
            }
            else
            {
                _CurrentContract = null;
            }
        }

        // The contract block shows only for a waiting caller that has a contract. A trials call
        // shows it only if a contract is still cached from an earlier call.
        _levelInfoShown = FromWindowNeedToBackIn && _CurrentContract != null;
        LevelInfo.SetActive(_levelInfoShown);
        if (_levelInfoShown)
        {
            TopPanel.instance.depthEnabled(true);
        }

        // When the backpack is not open yet, the source window for the current mode is hidden and
        // the backpack is opened.
        if (!WindowScriptCore<BackPackWindow>.IsInstantiatedAndShown())
        {
            if (currentFightState == FightState.SINGLEPLAYER)
            {
                WindowManager.HideWindow(ChooseLevelWindow.NAME, animation: true);
            }
            else if (currentFightState == FightState.MULTIPLAYER)
            {
                WindowManager.HideWindow(PvPWindow.NAME, animation: true);
            }
            WindowManager.ShowWindow(BackPackWindow.NAME);
            // Moves are recounted with both true and false after the backpack opens.
            BackpackUnitsController.instance.RecountMove(true);
            BackpackUnitsController.instance.RecountMove(false);
        }
        else
        {
            // When the backpack is already open, the same rule as onBackClick's showOnlyMap
            // chooses between map-only and returning to the source window, here without a fade.
            if (
                (
                    WindowScriptCore<BackPackWindow>.instance.currentState == BackPackWindow.State.BACKPACK
                    || WindowScriptCore<BackPackWindow>.instance.currentState == BackPackWindow.State.NO_BUTTON_BESTIARY
                    || WindowScriptCore<BackPackWindow>.instance.currentState == BackPackWindow.State.ARMY_VIEW
                )
                && !cameFromWindowNeedToBackIn
            ) {
                WindowManager.HideAllWindows();
                WindowManager.ShowWindow(MapWindow.NAME, null, forceMapWindowAlpha: true);
            }
            else
            {
                if (currentFightState == FightState.SINGLEPLAYER)
                {
                    WindowManager.ShowWindow(ChooseLevelWindow.NAME, null);
                }
                else if (currentFightState == FightState.MULTIPLAYER)
                {
                    WindowManager.ShowWindow(PvPWindow.NAME, null);
                }
                WindowManager.HideWindow(BackPackWindow.NAME, animation: true);
                WindowManager.HideWindow(NAME, animation: true);
            }
        }
    }

    public void BackToMatchLog()
    {
        WindowManager.HideWindow(NAME, animation: true);
        // SkipRevengePreview is called on JalviRo before the previous match log window is shown.
        JalviRo.SkipRevengePreview();

        MatchLogWindow.ShowPrevMatchesLogWindow();
    }

    public void BackToTournamentWindow()
    {
        WindowManager.HideWindow(NAME, animation: true);
        TournamentWindow.ShowPrevTournamentWindow();
    }

    public void BackToRatingWindow()
    {
        WindowManager.HideWindow(NAME, animation: true);
        RatingWindow.ShowPrevRatingWindow();
    }

    /// <summary>
    /// Enables or disables clicks on the back/skip button only. The preset buttons are unaffected.
    /// </summary>
    public void SetThisButtonsClickEnabled(bool click_enabled)
    {
        backpackButton.GetComponent<ButtonListener>()
            .SetClickEnabled(click_enabled);
    }

    private void SelectArmyPreset(int id)
    {
        // Selecting the active preset returns early, so nothing is rebuilt.
        if (UserDataArmyModule.curPreset == id)
        {
            return;
        }

        // The old icon is unmarked before ActivatePreset changes curPreset. InitTeam then marks
        // the new one.
        SetPresetIconActive(UserDataArmyModule.curPreset, false);
        UserDataArmyModule.ActivatePreset(id);

        InitTeam();

        WindowScriptCore<BackPackWindow>.instance.RefreshCurrentMonstersView();
    }

    private void SetPresetIconActive(int id, bool active)
    {
        presetBackgrounds[id].enabled = active;
        // The active icon is enlarged by 6.5 percent in x and y. An inactive icon returns to scale
        // 1.
        presetButtons[id].transform.localScale = active ? new Vector3(1.065f, 1.065f, 1) : Vector3.one;
    }
}
