/*
 * Drives the backpack screen: it lays out the frame and bottom buttons, shows the monster grid
 * through the backpack units controller, and moves between the plain backpack and the fuse,
 * evolve, sell, set and summon modes. Scene objects are found by child path on first use and
 * cached in private fields. Mode changes go through a short fade of the Fade sprite, and the
 * isTweeningLeftFade flag blocks a second change while one is running. currentState records the
 * active mode, and monstersToShowCache holds the monster subset last shown, so later refreshes can
 * redraw the same view. Show must run SetButonsPanels before AdjustCanEvolveNowCount, because the
 * badge fields are filled only by the button getters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class BackPackWindow :WindowScriptCore<BackPackWindow>
{
    /// <summary>
    /// Set back to true each time a fuse, evolve or sell mode opens and on close.
    /// </summary>
    public bool highlightOverrangedRows = true;
    /// <summary>
    /// Last effective evolution-monster flag from ShowByFilter; it is forced to false while the
    /// fuse window is shown, and ShowCurFilter reuses it.
    /// </summary>
    private bool showEvoMonsters = true;
    public Transform frame;
    public Transform topPodl;
    public Transform botPodl;
    public UIAnchor rightAnchor;

    const float CHOSEN_SCALE_MULT = 1.2f;

    MonsterData.Rarity[] All_Rarities = new MonsterData.Rarity[] 
        { 
            MonsterData.Rarity.NO,
            MonsterData.Rarity.COMMON, 
            MonsterData.Rarity.UNCOMMON, 
            MonsterData.Rarity.RARE, 
            MonsterData.Rarity.EPIC,
        	MonsterData.Rarity.HEROIC
        };
    MonsterData.Grade[] allGrades = new MonsterData.Grade[] {MonsterData.Grade.NO, MonsterData.Grade.COMMON, MonsterData.Grade.UNCOMMON, MonsterData.Grade.RARE, MonsterData.Grade.VERY_RARE, MonsterData.Grade.RESERVE};
    
    /// <summary>
    /// The six badge fields below are assigned only inside the evolveButton, recipeButton and
    /// summonButton getters, so one of those getters must run before the badges are used.
    /// </summary>
    UISprite evolveCount_BG;
    UISprite summonCount_BG;
    UISprite recipeCount_BG;
    UILabel evolveCount_TF;
    UILabel summonCount_TF;
    UILabel recipeCount_TF;
    List<TabButton> BottomTabButtons;
    /// <summary>
    /// Monster subset passed to the last ShowByFilter call that saved it; null means the full
    /// backpack list is shown.
    /// </summary>
    List<MonsterData> monstersToShowCache;

    /// <summary>
    /// Set by the fuse, evolve and sell switches to a count of backpack places (chests, essence
    /// places, plus distinct ids for fuse and evolve), and reset to 0 on close.
    /// </summary>
    public int highlightShift;

    /// <summary>
    /// Size of the filter grid; Resize scales the filter background to columns × width by rows ×
    /// height.
    /// </summary>
    public static readonly int filterRows = 5;
    public static readonly int filterColumns = 4;
    public static readonly float filterElementWidth = 75f;
    public static readonly float filterElementHeight = 65f;

    UISprite _allFiltersBG;
    UISprite allFiltersBG {
        get {
            if (_allFiltersBG == null) {
                _allFiltersBG =  transform.Find("TopPanel/LeftPanel/AllFilters/BackGround").GetComponent<UISprite>();
            }
            return _allFiltersBG;
        }
    }

    /// <summary>
    /// Reads the static instance, so it must only be used once the window exists; it is true only
    /// while the filter panel object is active.
    /// </summary>
    public static bool FiltersAreShown {
        get {
            bool ret = false;
            if (instance.AllFilters != null) {
                ret = instance.AllFilters.gameObject.activeSelf;
            }        
            return ret;
        }
    }

    BackPackFilterController _AllFilters;
    public BackPackFilterController AllFilters {
        get {
            if (_AllFilters == null) {
                _AllFilters =  transform.Find("TopPanel/LeftPanel/AllFilters").GetComponent<BackPackFilterController>();
            }
            return _AllFilters;
        }
    }

    GameObject _FilterButton;
    public GameObject FilterButton {
        get {
            return _FilterButton ?? (_FilterButton = transform.Find("TopPanel/LeftPanel/FilterButton").gameObject);
        }
    }
    GameObject _BackPackOverloadedButton;
    GameObject BackPackOverloadedButton {
        get {
            return _BackPackOverloadedButton ?? (_BackPackOverloadedButton = transform.Find("TopPanel/RightPanel/BackPackOverloadedButton").gameObject);
        }
    }
    
    UILabel _BackPackOverloadedLabel;
    UILabel BackPackOverloadedLabel {
        get {
            return _BackPackOverloadedLabel ?? (_BackPackOverloadedLabel =  BackPackOverloadedButton.transform.Find("ButtonText_TF").GetComponent<UILabel>());
        }
    }

    UILabel _UnitsTitle_TF;
    UILabel UnitsTitle_TF {
        get {
            return _UnitsTitle_TF ?? (_UnitsTitle_TF =  transform.Find("TopPanel/RightPanel/UnitsInArmy/UnitsTitle_TF").GetComponent<UILabel>());
        }
    }
    
    UILabel _playerName;
    UILabel playerName {
        get {
            return _playerName ?? (_playerName =  transform.Find("TopPanel/RightPanel/UnitsInArmy/PlayerName").GetComponent<UILabel>());
        }
    }
    UISprite _playerInfo;
    UISprite playerInfo {
        get {
            return _playerInfo ?? (_playerInfo =  transform.Find("TopPanel/RightPanel/UnitsInArmy/PlayerInfoButton").GetComponent<UISprite>());
        }
    }
    GameObject _changeNameButton;
    GameObject changeNameButton {
        get {
            return _changeNameButton ?? (_changeNameButton =  transform.Find("TopPanel/RightPanel/UnitsInArmy/ChangeNameButton").gameObject);
        }
    }

    BoxCollider _HelpColider;
    public BoxCollider HelpColider {
        get {
            return _HelpColider ?? (_HelpColider =  transform.Find("Button_Close").GetComponent<BoxCollider>());
        }
    }
    /// <summary>
    /// True whenever the battlefield window is not shown.
    /// </summary>
    public bool MapMode {
        get {
            return !WindowScriptCore<BattlefieldWindow>.IsInstantiatedAndShown();
        }
    }

    GameObject _left_border;
    GameObject left_border {
        get {
            return _left_border ?? (_left_border =  transform.Find("BorderSprite").gameObject);
        }
    }

    /// <summary>
    /// The field is filled once from the border position, but the getter returns the border's
    /// current position on each call.
    /// </summary>
    Vector3 _BG_Left_Pos = Vector3.zero;
    public Vector3 BG_Left_Pos {
        get {
            if (_BG_Left_Pos == Vector3.zero) {
                _BG_Left_Pos = left_border.transform.position;
            }
            return left_border.transform.position;
        }
    }
    GameObject _closeButton;
    GameObject closeButton {
        get {
            return _closeButton ?? (_closeButton =  transform.Find("Button_Close").gameObject);
        }
    }


    GameObject _RightPart;
    GameObject RightPart {
        get {
            if (_RightPart == null) {
                _RightPart =  transform.Find("Right").gameObject;
            }
            return _RightPart;

        }
    }

    GameObject _BottomPanel;
    GameObject BottomPanel {
        get {
            if (_BottomPanel == null) {
                _BottomPanel =  transform.Find("BottomButtonsPanel").gameObject;
            }
            return _BottomPanel;
        }
    }

    GameObject _playButton;
    GameObject playButton {
        get {
            if (_playButton == null) {
                _playButton =  transform.Find("BottomButtonsPanel/PlayButton").gameObject;
            }
            return _playButton;
        }
    }
    
    TabButton _fuseButtonTab;
    TabButton fuseButtonTab {
        get {
            if (_fuseButtonTab == null) {
                _fuseButtonTab =  transform.Find("BottomButtonsPanel/FuseStateButton").GetComponent<TabButton>();
            }
            return _fuseButtonTab;
        }
    }

    BackPackMenuButton _fuseButton;
    BackPackMenuButton fuseButton {
        get {
            if (_fuseButton == null) {
                _fuseButton =  transform.Find("BottomButtonsPanel/FuseStateButton").GetComponent<BackPackMenuButton>();
            }
            return _fuseButton;
        }
    }

    BackPackMenuButton _evolveButtonBackPack;
    BackPackMenuButton evolveButtonBackPack {
        get {
            if (_evolveButtonBackPack == null) {
                _evolveButtonBackPack =  transform.Find("BottomButtonsPanel/EvolveStateButton").GetComponent<BackPackMenuButton>();
            }
            return _evolveButtonBackPack;
        }
    }

    TabButton _evolveButton;
    TabButton evolveButton {
        get {
            if (_evolveButton == null) {
                _evolveButton =  transform.Find("BottomButtonsPanel/EvolveStateButton").GetComponent<TabButton>();
                evolveCount_BG = _evolveButton.transform.Find("Pimp").GetComponent<UISprite>();
                evolveCount_TF = _evolveButton.transform.Find("Pimp_TF").GetComponent<UILabel>();
            }
            return _evolveButton;
        }
    }

    BackPackMenuButton _recipeButtonBackPack;
    BackPackMenuButton recipeButtonBackPack {
        get {
            if (_recipeButtonBackPack == null) {
                _recipeButtonBackPack =  transform.Find("BottomButtonsPanel/ReceptButton").GetComponent<BackPackMenuButton>();
            }
            return _recipeButtonBackPack;
        }
    }

    TabButton _recipeButton;
    TabButton recipeButton {
        get {
            if (_recipeButton == null) {
                _recipeButton =  transform.Find("BottomButtonsPanel/ReceptButton").GetComponent<TabButton>();
                recipeCount_BG = _recipeButton.transform.Find("Pimp").GetComponent<UISprite>();
                recipeCount_TF = _recipeButton.transform.Find("Pimp_TF").GetComponent<UILabel>();
            }
            return _recipeButton;
        }
    }

    BackPackMenuButton _sellButtonBackPack;
    BackPackMenuButton sellButtonBackPack {
        get {
            if (_sellButtonBackPack == null) {
                _sellButtonBackPack =  transform.Find("BottomButtonsPanel/SellButton").GetComponent<BackPackMenuButton>();
            }
            return _sellButtonBackPack;
        }
    }

    TabButton _sellButton;
    TabButton sellButton {
        get {
            if (_sellButton == null) {
                _sellButton =  transform.Find("BottomButtonsPanel/SellButton").GetComponent<TabButton>();
            }
            return _sellButton;
        }
    }
    
    BackPackMenuButton _summonButton;
    BackPackMenuButton summonButton {
        get {
            if (_summonButton == null) {
                _summonButton =  transform.Find("BottomButtonsPanel/SummonButton").GetComponent<BackPackMenuButton>();
                summonCount_BG = summonButton.transform.Find("Pimp").GetComponent<UISprite>();
                summonCount_TF = summonButton.transform.Find("Pimp_TF").GetComponent<UILabel>();
            }
            return _summonButton;
        }
    }

    UISprite _fade;
    UISprite fade {
        get {
            return _fade ?? (_fade =  transform.Find("Fade").GetComponent<UISprite>());
        }
    }
    bool isTweeningLeftFade = false;

    public bool FromActionBestiary;
    private string ToReplace = string.Empty;
    
    /// <summary>
    /// Dragging is allowed only while the monster info window is not shown.
    /// </summary>
    public static bool CanDragBackpack() {
        return !WindowScriptCore<MonsterInfoWindow>.IsInstantiatedAndShown();
    }
    
    /// <summary>
    /// A screen x value counts as inside the backpack when it lies to the right of the left border
    /// sprite.
    /// </summary>
    public bool isBackPackClicked (float xPos) {
        return xPos > left_border.transform.position.x;
    }
    
    /// <summary>
    /// On Android the Escape key queues OnCloseClick as a back action, but only with fewer than 3
    /// windows open, no team panel shown and no tutorial running.
    /// </summary>
    public void Update() {
        if (Application.platform == RuntimePlatform.Android && Input.GetKeyUp(KeyCode.Escape))
        {
            if (WindowManager.instance.openedCount < 3 && !WindowScriptCore<TeamPanelWindow>.IsInstantiatedAndShown() && !TutorialListener.HasShownTutorials) {
                WindowManager.addDelegateToBackAction(OnCloseClick);
            }
        }
        // While the backpack is overloaded the countdown label is rewritten every frame.
        if (needToCount) {
            BackPackOverloadedLabel.text = GetCurTimeString();
        }
    }
    
    private bool needToCount = false;

    /// <summary>
    /// Builds the time left until local midnight from the localized template, padding each part to
    /// two digits. Example: at 21:05:07 the span is 2:54:53, giving "02", "54" and "53" for %hrs%,
    /// %mnts% and %scs%.
    /// </summary>
    public string GetCurTimeString() {
        TimeSpan timeBy = DateTime.Today.AddDays(1) - DateTime.Now;
        string hours = timeBy.Hours < 10 ? "0" + timeBy.Hours : timeBy.Hours + string.Empty;
        string minutes = timeBy.Minutes < 10 ? "0" + timeBy.Minutes : timeBy.Minutes + string.Empty;
        string seconds = timeBy.Seconds < 10 ? "0" + timeBy.Seconds : timeBy.Seconds + string.Empty;
        // The template is fetched once and kept in ToReplace; later calls only copy it and fill in
        // the placeholders.
        if (string.IsNullOrEmpty(ToReplace))
        {
            ToReplace = Localization.instance.Get("#backpack_overloaded_top_label_short");
        }
        string text = string.Copy(ToReplace);
        text = text.Replace("%hrs%", hours);
        text = text.Replace("%mnts%", minutes);
        text = text.Replace("%scs%", seconds);
        return text;
    }

    /// <summary>
    /// Wires every button to its handler and starts with the fade sprite fully transparent, so the
    /// mode fade begins from clear.
    /// </summary>
    void Start() {
        ButtonEventListener.AddFunctionToButton(RightPart, onRightPartClick);
        ButtonEventListener.AddFunctionToButton(closeButton, OnCloseClick);
        ButtonEventListener.AddFunctionToButton(FilterButton.gameObject, OnFilterButton);
        ButtonEventListener.AddFunctionToButton(fuseButton.gameObject, OnFuseClick);
        ButtonEventListener.AddFunctionToButton(evolveButton.gameObject, OnEvolveClick);
        ButtonEventListener.AddFunctionToButton(recipeButton.gameObject, OnBeastClick);
        ButtonEventListener.AddFunctionToButton(sellButton.gameObject, onSellClick);
        ButtonEventListener.AddFunctionToButton(summonButton.gameObject, OnSummonClick);
        ButtonEventListener.AddFunctionToButton(changeNameButton, OnNameClicked);
        ButtonEventListener.AddFunctionToButton(playerInfo.gameObject, OnInfoClick);
        ButtonEventListener.AddFunctionToButton(playButton, onPlayButtonClick);
        fade.alpha = 0;
    }

    /// <summary>
    /// A click on the monster area closes the filter panel if it is open.
    /// </summary>
    void onRightPartClick () {
        if (AllFilters.gameObject.activeSelf) {
            AllFilters.gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// Places the frame and buttons against the current screen edges after the base resize.
    /// </summary>
    public override void Resize() {
        base.Resize();
        Transform bgLeft = left_border.transform;
        // With 4 columns of 75 and 5 rows of 65, the filter background becomes 300 by 325.
        allFiltersBG.transform.localScale = new Vector3 (filterColumns * filterElementWidth, filterRows * filterElementHeight, allFiltersBG.transform.localScale.z);
        bgLeft.position = new Vector3(Initializer.instance.LeftScreenPos() + 303, bgLeft.position.y, bgLeft.position.z);
        frame.localScale = new Vector3(Initializer.instance.GetWorldWidth() + 19, frame.localScale.y, frame.localScale.z);

        Transform closeButtonT = closeButton.transform;
        Transform playButtonT = playButton.transform;
        Transform fuseButtonT = fuseButton.transform;
        Transform evolveButtonT = evolveButton.transform;
        Transform recepteButtonT = recipeButton.transform;
        Transform sellButtonT = sellButton.transform;
        Transform summonButtonT = summonButton.transform;
        sellButtonT.position = new Vector3(Initializer.instance.RightScreenPos() - 57, sellButtonT.position.y, sellButtonT.position.z);
        // Summon sits one button step (95.75) left of sell, which is pinned near the right edge.
        summonButtonT.position = new Vector3(sellButtonT.position.x - 95.75f, summonButtonT.position.y, summonButtonT.position.z);

        // Evolve, fuse and recipe run rightward from the left border in 95.75 steps; with the
        // border at x = 100 they land at 157, 252.75 and 348.5.
        evolveButtonT.position = new Vector3(bgLeft.position.x + 57f, evolveButtonT.position.y, evolveButtonT.position.z);
        fuseButtonT.position = new Vector3(evolveButtonT.position.x + 95.75f, fuseButtonT.position.y, fuseButtonT.position.z);
        recepteButtonT.position = new Vector3(fuseButtonT.position.x + 95.75f, recepteButtonT.position.y, recepteButtonT.position.z);

        closeButtonT.position = new Vector3(Initializer.instance.RightScreenPos() - 50f, closeButtonT.position.y, closeButtonT.position.z);
        playButtonT.position = new Vector3(Initializer.instance.RightScreenPos() - 150f, playButtonT.position.y, playButtonT.position.z);
        
        topPodl.position = new Vector3(bgLeft.position.x - 14, topPodl.position.y, topPodl.position.z);
        botPodl.position = new Vector3(bgLeft.position.x - 14, botPodl.position.y, botPodl.position.z);
        // Both strips stretch from just left of the border to 15 past the right screen edge.
        topPodl.localScale = new Vector3(Initializer.instance.RightScreenPos() - topPodl.position.x + 15, topPodl.localScale.y, topPodl.localScale.z);
        botPodl.localScale = new Vector3(Initializer.instance.RightScreenPos() - botPodl.position.x + 15, botPodl.localScale.y, botPodl.localScale.z);
        // Slide limits are recomputed after a 0.1 s delay instead of in this call.
        Common.VoidDelegate del = () => BackpackUnitsController.instance.InitSlideLimits();
        Initializer.WaitForProcedure(0.1f, del);
        
        // The anchor offset scales with the border position; with the border at 200 and the right
        // edge at 400 it is 200 × 1.215 / 400 + 0.235 = 0.8425.
        rightAnchor.relativeOffset = new Vector2((bgLeft.position.x * 1.215f)/Initializer.instance.RightScreenPos() + 0.235f, -0.04f);
    }

    /// <summary>
    /// Shows the overload button and turns the per-frame countdown in Update on or off together.
    /// </summary>
    public void setBackPackOverloardString (bool isOver) {
        BackPackOverloadedButton.SetActive(isOver);
        needToCount = isOver;
    }

    /// <summary>
    /// Negative counts are shown as 0; the text fills %count% and %maxCount% into the localized
    /// template.
    /// </summary>
    public void UpdateUnitsInBackPackShow(int backpackCount = 0) {
        if (backpackCount < 0) backpackCount = 0;
        UnitsTitle_TF.text = Localization.instance.Get("#backpack_count_top_label").Replace("%count%", backpackCount + string.Empty).Replace("%maxCount%", UserDataStorage.BackPackMaxCount + string.Empty);
    }
    void OnNameClicked() {
        ChangeNameWindow.ShowChangeName(UpdatePlayerName);
    }

    /// <summary>
    /// The info button's tint is refreshed on each click, even when the click is then refused.
    /// </summary>
    void OnInfoClick()
    {
        UpdsteInfoButton ();
        // Tutorials block the info button with no feedback.
        if (TutorialListener.HasShownTutorials) {
            return;
        }
        // Until the unlock level is done and PvP is open, a flying text is shown and nothing else
        // happens.
        if (!UserDataStorage.LevelCompleted(MapLevelDataObscured.personal_info_unlock_level) || !UserDataStorage.PvP_Available) {
            string locMes = Localization.instance.Get("#team_panel_achiev_bt_locked");
            TextField.MakeFlyingText(playerInfo.transform.parent, playerInfo.transform.localPosition + new Vector3(0,20,-22), locMes,Color.white, MapWindow.flyTextSize, "Badaboom");
            return;
        }
        // Runs once the fade covers the screen: it hides this window, records which window the
        // player info screen should return to, and opens it.
        Common.VoidDelegate onTweenEnds = delegate() {
            WindowManager.HideWindow(WindowScriptCore<BackPackWindow>.NAME);
            if (WindowScriptCore<PvPWindow>.IsInstantiatedAndShown()) {
                WindowManager.HideWindow(WindowScriptCore<PvPWindow>.NAME);
                PlayerInfoWindow.cameFrom = PlayerInfoWindow.PreviusWindow.TeamWindowPvP;
            } else {
                WindowManager.HideWindow(WindowScriptCore<BackPackWindow>.NAME);
                PlayerInfoWindow.cameFrom = PlayerInfoWindow.PreviusWindow.TeamWindow;
            }
            PlayerInfoWindow.initPlayerInfoWindow(JalviRo.GetAccountId(), true);
        };
        WindowManager.instance.TweenWindowChangeFadeWithDelegate(onTweenEnds, 1f);
    }

    public void UpdatePlayerName() { playerName.text = UserDataStorage.UserName; }
    /// <summary>
    /// Greys the info button while its unlock level is not done; nothing changes before user data
    /// has loaded.
    /// </summary>
    public void UpdsteInfoButton () {
        if(UserDataStorage.User_Loaded) {
            playerInfo.color = !UserDataStorage.LevelCompleted(MapLevelDataObscured.personal_info_unlock_level) ? new Color(0.5f, 0.5f, 0.5f) : new Color(1f, 1f, 1f);
        }
    }
    public void OnPlayerNameClicked() {
        
    }
    
    /// <summary>
    /// The new-monster list is cleared only when the window was actually shown, and the chosen
    /// monster is always reset before the base hide.
    /// </summary>
    public override void Hide()
    {
        if(isShown)
            UserDataStorage.newMonsterID = new List<int>();
        MoveMonstersController.SetCosenMonster(null, false);
        base.Hide();
    }

    public void ShowOrHideBackpack() {
        if (!isShown)
            WindowManager.ShowWindow(WindowScriptCore<BackPackWindow>.NAME);
        else
            WindowManager.HideWindow(WindowScriptCore<BackPackWindow>.NAME);
    }

    /// <summary>
    /// Does nothing without new monster ids; otherwise it plays the new-monster tween on each
    /// matching grid item.
    /// </summary>
    public void highlightNewMonsters() {
        if (UserDataStorage.newMonsterID == null || UserDataStorage.newMonsterID.Count == 0)
            return;
        List<Monster> ms = BackpackUnitsController.instance.getMonsterByID(UserDataStorage.newMonsterID);
        foreach (Monster mon in ms) {
            mon.ShowNewTweened();
        }
    }

    /// <summary>
    /// Boosts are recounted and the backpack sorted before anything is drawn, so the grid is built
    /// from current data.
    /// </summary>
    public override void Show() {
        UserDataStorage.RecountMonstersBoosts();
        UserDataStorage.SortMonstersInBackpack();

        AllFilters.gameObject.SetActive(false);
        UpdatePlayerName();
        UpdsteInfoButton ();
        base.Show();
        // Resets to the ALL filter and makes the monster area visible before the controller is
        // initialised.
        resetFilter(true);
        hideMonsters(false);
        // The tab list is built on first show; creating it also runs the evolve and recipe getters
        // that fill their badge fields.
        if (BottomTabButtons == null || BottomTabButtons.Count == 0) {
            TabButton[] carr = { fuseButtonTab, evolveButton, sellButton, recipeButton };
            BottomTabButtons = new List<TabButton>(carr);
        }
        BackpackUnitsController.instance.Init();
        // Must come before AdjustCanEvolveNowCount: the BACKPACK branch touches summonButton,
        // whose getter fills the summon badge fields.
        SetButonsPanels(State.BACKPACK);
        AdjustCanEvolveNowCount();
        // New-monster highlighting waits 0.05 s after the grid is initialised.
        Common.VoidDelegate del = ()=>highlightNewMonsters();
        Initializer.WaitForProcedure(0.05f, del);
    }

    /// <summary>
    /// A locked summon button only shows a flying text; otherwise the fade covers the screen, the
    /// monsters are hidden and the summon shop opens.
    /// </summary>
    void OnSummonClick() {
        string locked = Localization.instance.Get("#backpack_summon_locked");
        if (summonButton.isLocked) {
            TextField.MakeFlyingText(summonButton.transform, MapWindow.flyTextShift, locked, Color.white, MapWindow.flyTextSize, "Badaboom");
            return;
        }
        // Called when the shop closes; it reads currentState at that moment and reopens the
        // matching mode, or redraws the cached backpack view.
        Common.VoidDelegate OnBackFromShop = delegate() {
            switch (currentState) {
                case State.BESTIARY:
                    OnBeastClick();
                    break;
                case State.EVOLVE:
                    SwitchToEvolve();
                    break;
                case State.FUSE:
                    OnFuseClick();
                    break;
                case State.SELL:
                    onSellClick();
                    break;
                case State.BACKPACK:
                    ShowCurFilter();
                    break;
            }
        };
        Common.VoidDelegate tweenedInDel = delegate() {
            hideMonsters(true);
            ShopWindow.ShowShop(ShopWindow.State.SUMMON, OnBackFromShop, 1);
        };
        WindowManager.instance.TweenWindowChangeFadeWithDelegate(tweenedInDel, 1f);
    }

    /// <summary>
    /// Passing true hides the monster area and tells each shown team, evolve, fuse and sell window
    /// to hide its monsters; false shows them all again.
    /// </summary>
    public void hideMonsters(bool state) {
        RightPart.SetActive(!state);
        if (WindowScriptCore<TeamPanelWindow>.IsInstantiatedAndShown()) {
            WindowScriptCore<TeamPanelWindow>.instance.setMonstersState(!state);
        }
        if (WindowScriptCore<EvolveWindow>.IsInstantiatedAndShown()) {
            WindowScriptCore<EvolveWindow>.instance.setMonstersState(!state);
        }
        if (WindowScriptCore<FuseWindow>.IsInstantiatedAndShown()) {
            WindowScriptCore<FuseWindow>.instance.setMonstersState(!state);
        }
        if (WindowScriptCore<SellWindow>.IsInstantiatedAndShown()) {
            WindowScriptCore<SellWindow>.instance.setMonstersState(!state);
        }
    }
    /// <summary>
    /// User data is saved before the team panel is hidden and the battle starts at the level
    /// currently chosen in the level window.
    /// </summary>
    void onPlayButtonClick () {
        UserDataStorage.SaveUserBeforeLevelStart ();
        WindowManager.HideWindow(TeamPanelWindow.NAME);
        BattlefieldWindow.ShowBattleWindow (ChooseLevelWindow.instance.location_info.mapLevels [ChooseLevelWindow.instance.location_info.current_level_index]);
    }

    /// <summary>
    /// Values start at 1, so a default State of 0 matches no member.
    /// </summary>
    public enum State {
        BACKPACK = 1,
        FUSE = 2,
        EVOLVE = 3,
        SELL = 4,
        BESTIARY = 5,
        ARMY_VIEW = 6,
        NO_BUTTON_BESTIARY = 7,
        EVOLVE_FIELD = 8
    }
    
    public State currentState;
    /// <summary>
    /// Recorded only when fuse or sell opens from ARMY_VIEW or BACKPACK.
    /// </summary>
    public State prewState;
    public State curButtonState;

    /// <summary>
    /// Clears every tab highlight, stores the state, then sets which bottom buttons are on.
    /// NO_BUTTON_BESTIARY turns all five off and leaves the overload label, count and play button
    /// as they were.
    /// </summary>
    public void SetButonsPanels(State _state) {
        curButtonState = _state;
        if (BottomTabButtons == null || BottomTabButtons.Count == 0) {
            TabButton[] carr = { fuseButtonTab, evolveButton, sellButton, recipeButton };
            BottomTabButtons = new List<TabButton>(carr);
        }
        foreach(TabButton bt in BottomTabButtons) {
            bt.SetChosen(false);
        }
        currentState = _state;
        // Overload compares only the backpack count, while the shown count also includes a fuse
        // target. Example: 30 monsters with a target chosen shows 31.
        bool isOver = UserDataStorage.BackPackCount > UserDataStorage.BackPackMaxCount;
        int addAlso = UserDataStorage.BackPackCount;
        if (WindowScriptCore<FuseWindow>.IsInstantiatedAndShown()) {
            addAlso += WindowScriptCore<FuseWindow>.instance.HasFuseTarget ? 1 : 0;
        }
        if (_state == State.BACKPACK) {
            setBackPackOverloardString(isOver);
            UpdateUnitsInBackPackShow(addAlso);
            
            setBackPackButtonState(UserDataStorage.LevelCompleted(MapLevelDataObscured.FuseUnlockLevel), fuseButton);
            setBackPackButtonState(UserDataStorage.LevelCompleted(MapLevelDataObscured.EvolveUnlockLevel), evolveButtonBackPack);
            setBackPackButtonState(UserDataStorage.LevelCompleted(MapLevelDataObscured.SetsUnlockLevel), recipeButtonBackPack);
            setBackPackButtonState(UserDataStorage.LevelCompleted(MapLevelDataObscured.SellUnlockLevel), sellButtonBackPack);
            setBackPackButtonState(UserDataStorage.SummonAvailable(), summonButton);
            
            playButton.SetActive(false);
        } else if (_state == State.NO_BUTTON_BESTIARY) {
            setBackPackButtonState(false, fuseButton);
            setBackPackButtonState(false, evolveButtonBackPack);
            setBackPackButtonState(false, recipeButtonBackPack);
            setBackPackButtonState(false, sellButtonBackPack);
            setBackPackButtonState(false, summonButton);
        } else {

            setBackPackOverloardString(isOver);
            UpdateUnitsInBackPackShow(addAlso);
            setBackPackButtonState(UserDataStorage.LevelCompleted(MapLevelDataObscured.FuseUnlockLevel), fuseButton);
            setBackPackButtonState(UserDataStorage.LevelCompleted(MapLevelDataObscured.EvolveUnlockLevel), evolveButtonBackPack);
            setBackPackButtonState(UserDataStorage.LevelCompleted(MapLevelDataObscured.SetsUnlockLevel), recipeButtonBackPack);
            setBackPackButtonState(UserDataStorage.LevelCompleted(MapLevelDataObscured.SellUnlockLevel), sellButtonBackPack);
            setBackPackButtonState(UserDataStorage.SummonAvailable(), summonButton);
            
            playButton.SetActive(false);
            
            // For mode states the matching tab is highlighted after the shared button setup; the
            // rarity and grade copies are local to this call.
            List<MonsterData.Rarity> All_Rarities_List = new List<MonsterData.Rarity>(All_Rarities);
            List<MonsterData.Grade> allGrades_List = new List<MonsterData.Grade>(allGrades);
            switch (_state) {
                case State.FUSE:
                    fuseButtonTab.SetChosen(true);
                    break;
                case State.BESTIARY:
                    recipeButton.SetChosen(true);
                    break;
                case State.EVOLVE:
                    evolveButton.SetChosen(true);
                    All_Rarities_List.Remove(MonsterData.Rarity.LEGENDARY);
                    break;
                case State.SELL:
                    sellButton.SetChosen(true);
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Passes the on or off flag to the button itself.
    /// </summary>
    void setBackPackButtonState(bool isOn, BackPackMenuButton curButton) {
        curButton.setBackPackButtonState(isOn);
    }

    /// <summary>
    /// Draws the grid for a list of filters. With no monster list it uses the evolve-capable
    /// backpack while the evolve window is shown and the whole backpack otherwise; a given list is
    /// wrapped as one entry per monster. saveMons decides whether that list becomes the cache used
    /// by ShowCurFilter.
    /// </summary>
    public void ShowByFilter(List<BackPackFilterController.FilterType> _curFilter, List<MonsterData> monstersToShow = null, 
        bool slideToBeginning = false, bool emptyEvolve = true, bool showEvoMonsters = true, bool saveMons = true) {
        this.showEvoMonsters = showEvoMonsters && !WindowScriptCore<FuseWindow>.IsInstantiatedAndShown();
        // Compares list references, so any list other than the controller's own curFilters counts
        // as a change and empties the shown evolve window.
        bool clearEvo = BackpackUnitsController.instance.curFilters != _curFilter;
        if (clearEvo && WindowScriptCore<EvolveWindow>.IsInstantiatedAndShown()) {
            WindowScriptCore<EvolveWindow>.instance.EmptyAll();
        }
        List<HeapedMonsterData> allMonsters = new List<HeapedMonsterData>();
        if (monstersToShow == null) {
            if (WindowScriptCore<EvolveWindow>.IsInstantiatedAndShown()) {
                allMonsters = UserDataStorage.InBackpackAndCanEvolveFrom;
            } else {
                allMonsters = UserDataStorage.BackPackMonsters;
            }
            if (WindowScriptCore<FuseWindow>.IsInstantiatedAndShown() && WindowScriptCore<FuseWindow>.instance.HasFuseTarget) {
                // With a fuse target, a monster stays only if it has no Orb skill or its Orb
                // modifier is among the target's modifiers.
                allMonsters = allMonsters.FindAll(x => x.data.Skills.Find(y => y.skill_type == SkillData.SkillType.Orb) == null ||
                    WindowScriptCore<FuseWindow>.instance.Target_Monster.Data.Modifiers.Contains(
                        x.data.Skills.Find(y => y.skill_type == SkillData.SkillType.Orb).modifier));
            }
            if (saveMons) {
                monstersToShowCache = null;
            }
        } else {
            allMonsters = monstersToShow.ConvertAll(mon => new HeapedMonsterData { data = mon, realIds = new List<int> { mon.real_id } });
            if (WindowScriptCore<FuseWindow>.IsInstantiatedAndShown() && WindowScriptCore<FuseWindow>.instance.HasFuseTarget) {
                allMonsters = allMonsters.FindAll(x => x.data.Skills.Find(y => y.skill_type == SkillData.SkillType.Orb) == null ||
                    WindowScriptCore<FuseWindow>.instance.Target_Monster.Data.Modifiers.Contains(
                        x.data.Skills.Find(y => y.skill_type == SkillData.SkillType.Orb).modifier));
            }
            if (saveMons) {
                monstersToShowCache = monstersToShow;
            }
        }
        // The loop runs over a copy, so it stays valid even if ShowMonsters changes the list
        // passed in, which can be curFilters itself.
        List<BackPackFilterController.FilterType> chooseFilters = new List<BackPackFilterController.FilterType>();
        foreach (BackPackFilterController.FilterType currentFilter in _curFilter) {
            chooseFilters.Add(currentFilter);
        }        
        foreach (BackPackFilterController.FilterType currentFilter in chooseFilters) {
            BackpackUnitsController.instance.ShowMonsters(currentFilter, allMonsters, slideToBeginning, this.showEvoMonsters);
            BackPackFilterController.ChooseCurrentButton(currentFilter);
        }
    }

    /// <summary>
    /// Single-filter form of the method above; here the evolve window is emptied only when the
    /// filter is not already in curFilters.
    /// </summary>
    public void ShowByFilter(BackPackFilterController.FilterType _curFilter, List<MonsterData> monstersToShow = null, 
        bool slideToBeginning = false, bool emptyEvolve = true, bool showEvoMonsters = true, bool saveMons = true) {
        this.showEvoMonsters = showEvoMonsters && !WindowScriptCore<FuseWindow>.IsInstantiatedAndShown();
        bool clearEvo = !BackpackUnitsController.instance.curFilters.Contains(_curFilter);
        if (clearEvo && WindowScriptCore<EvolveWindow>.IsInstantiatedAndShown()) {
            WindowScriptCore<EvolveWindow>.instance.EmptyAll();
        }
        List<HeapedMonsterData> allMonsters = new List<HeapedMonsterData>();
        if (monstersToShow == null) {
            if (WindowScriptCore<EvolveWindow>.IsInstantiatedAndShown()) {
                allMonsters = UserDataStorage.InBackpackAndCanEvolveFrom;
            } else {
                allMonsters = UserDataStorage.BackPackMonsters;
            }
            if (WindowScriptCore<FuseWindow>.IsInstantiatedAndShown() && WindowScriptCore<FuseWindow>.instance.HasFuseTarget) {
                allMonsters = allMonsters.FindAll(x => x.data.Skills.Find(y => y.skill_type == SkillData.SkillType.Orb) == null || 
                    WindowScriptCore<FuseWindow>.instance.Target_Monster.Data.Modifiers.Contains(
                        x.data.Skills.Find(y => y.skill_type == SkillData.SkillType.Orb).modifier));
            }
            if (saveMons) {
                monstersToShowCache = null;
            }
        } else {
            allMonsters = monstersToShow.ConvertAll(mon => new HeapedMonsterData { data = mon, realIds = new List<int> { mon.real_id } });
            if (WindowScriptCore<FuseWindow>.IsInstantiatedAndShown() && WindowScriptCore<FuseWindow>.instance.HasFuseTarget) {
                allMonsters = allMonsters.FindAll(x => x.data.Skills.Find(y => y.skill_type == SkillData.SkillType.Orb) == null ||
                    WindowScriptCore<FuseWindow>.instance.Target_Monster.Data.Modifiers.Contains(
                        x.data.Skills.Find(y => y.skill_type == SkillData.SkillType.Orb).modifier));
            }
            if (saveMons) {
                monstersToShowCache = monstersToShow;
            }
        }
        BackpackUnitsController.instance.ShowMonsters(_curFilter, allMonsters, slideToBeginning, this.showEvoMonsters);
        BackPackFilterController.ChooseCurrentButton(_curFilter);
    }
    
    /// <summary>
    /// Maps a grade to a filter by offsetting from GRADE1. Example: a grade whose int value is 3
    /// gives the filter two steps after GRADE1.
    /// </summary>
    public void ShowGrade(MonsterData.Grade grade, List<MonsterData> monstersToShow = null, bool slideToBeginning = false,
        bool emptyEvolve = true, bool showEvoMonsters = true, bool saveMons = true) {
        ShowByFilter(BackPackFilterController.FilterType.GRADE1 + ((int)grade - 1), monstersToShow, slideToBeginning, emptyEvolve, showEvoMonsters, saveMons);
    }

    /// <summary>
    /// Filters the given list, or the whole backpack, by rarity and shows the result under the ALL
    /// filter, so the subset becomes the cache when saveMons is true.
    /// </summary>
    public void ShowRarity(MonsterData.Rarity rarity, List<MonsterData> monstersToShow = null, bool slideToBeginning = false,
        bool emptyEvolve = true, bool showEvoMonsters = true, bool saveMons = true) {
        List<MonsterData> all = monstersToShow ?? UserDataStorage.BackPackMonsters.ConvertAll(x => x.data);
        ShowByFilter(BackPackFilterController.FilterType.ALL, all.FindAll(x => x.rarity == rarity), slideToBeginning, emptyEvolve, showEvoMonsters, saveMons);
    }

    /// <summary>
    /// Redraws the current filters with the cached subset and never overwrites the cache. The
    /// monster being dragged is removed from a copy, so the cache itself keeps it.
    /// </summary>
    public void ShowCurFilter(bool slideToBeginning = true) {
        List<BackPackFilterController.FilterType> currentCurFilter = BackpackUnitsController.instance.curFilters;
        List<MonsterData> monsToShow = monstersToShowCache;
        if (monsToShow != null && MoveBehaviour.instance.draggingMonster != null) {
            monsToShow = new List<MonsterData>(monsToShow);
            monsToShow.Remove(MoveBehaviour.instance.draggingMonster.Data);
        }
        ShowByFilter(currentCurFilter, monsToShow, false, slideToBeginning, showEvoMonsters, false);
    }

    /// <summary>
    /// Redraws the current filters from the full backpack and clears the cache.
    /// </summary>
    public void RefreshCurrentMonstersView() {
        ShowByFilter(BackpackUnitsController.instance.curFilters, slideToBeginning: false);
    }

    public void UpdateCurrentMonstersView() {
        resetFilter(true);
    }

    /// <summary>
    /// Badge counts update only while the window is shown, but the grid is redrawn whenever an
    /// instance exists.
    /// </summary>
    public static void RecieveMonstersChanged(List<MonsterData> was_in_backpack = null) {
        if (instance != null && IsInstantiatedAndShown()) {
            instance.AdjustCanEvolveNowCount(was_in_backpack);
        }
        if (instance != null) {
            List<BackPackFilterController.FilterType> currentCurFilter = BackpackUnitsController.instance.curFilters;
            instance.ShowByFilter(currentCurFilter, slideToBeginning: false);
        }
    }

    /// <summary>
    /// Badges show only for counts above 0. The recipe badge counts known sets that are complete
    /// and not actual, and it also needs the sets unlock level. The summon badge uses the essence
    /// count.
    /// </summary>
    private void AdjustCanEvolveNowCount(List<MonsterData> was_in_backpack = null) {
        int count = UserDataStorage.CanEvolveFromNowCount(was_in_backpack);
        int setsCount = UserDataStorage.KnownSets.FindAll(x => x.isComplete() && !UserDataStorage.IsSetActual(x.id)).Count;
        evolveCount_TF.enabled = evolveCount_BG.enabled = (count > 0);
        evolveCount_TF.text = count.ToString();
        recipeCount_TF.enabled = recipeCount_BG.enabled = (setsCount > 0 && UserDataStorage.LevelCompleted(MapLevelDataObscured.SetsUnlockLevel));
        recipeCount_TF.text = setsCount.ToString();
        count = UserDataStorage.GetEssenceCount();
		summonCount_TF.text = count.ToString();
		summonCount_TF.enabled = summonCount_BG.enabled = (count > 0);
    }
    
    /// <summary>
    /// Opens fuse only once its level is done, otherwise the locked window. Nothing happens if fuse
    /// is already shown or a fade is running.
    /// </summary>
    public void SwitchToFuse(MonsterData monster = null, bool tween = true, bool clearEvolveStack = true)
    {
        if (UserDataStorage.LevelCompleted(MapLevelDataObscured.FuseUnlockLevel)) {
            resetFilter();
            if (!WindowScriptCore<FuseWindow>.IsInstantiatedAndShown()) {
                Common.VoidDelegate ShowFuseDelegate = delegate() {
                    MonsterActionBehaviour<FuseBehaviour>.instance.oneActionBlock = true;
                    if (currentState == State.ARMY_VIEW || currentState == State.BACKPACK) prewState = currentState;
                    highlightOverrangedRows = true;
                    // Example: chests 2, evolution monster ids [5, 5, 9] (two distinct) and 1
                    // essence place give highlightShift 5.
                    List<int> evolveIds = UserDataStorage.BackPack_Monsters.FindAll(x => x.monster_class == MonsterData.Class.EVO).ConvertAll(x => x.monster_id);
                    List<int> idsWithoutRepeats = new List<int>();
                    foreach(int id in evolveIds) {
                        if (!idsWithoutRepeats.Contains(id)) {
                            idsWithoutRepeats.Add(id);   
                        }
                    }
                    highlightShift = UserDataStorage.BackPackChests.Count + idsWithoutRepeats.Count + UserDataStorage.GetBackpackEssencePlaces;
                    // Evolve and sell are closed without their own effects before fuse opens, so
                    // only one mode window stays open.
                    if (WindowScriptCore<EvolveWindow>.IsInstantiatedAndShown()) WindowScriptCore<EvolveWindow>.instance.HideEvolve(false, clearEvolveStack);
                    if (WindowScriptCore<SellWindow>.IsInstantiatedAndShown()) WindowScriptCore<SellWindow>.instance.HideSellWindow(false);
                    WindowScriptCore<FuseWindow>.instance.ShowFuse(monster);
                };
                if(!tween) {
                    ShowFuseDelegate();
                }
                else if(!isTweeningLeftFade) {
                    TweenWithLeftFade(ShowFuseDelegate);   
                }
            }
        }
        else {
            FuseLockedWindow.ShowFuseLocked();   
        }
    }

    public void OnFuseClick() {
        SwitchToFuse();
    }

    /// <summary>
    /// Opens evolve unless it is already shown in EVOLVE state. A locked button only shows a flying
    /// text.
    /// </summary>
    public void SwitchToEvolve(bool tween = true) {
        string locMes = Localization.instance.Get("#backpack_evolve_locked");
        if (evolveButtonBackPack.isLocked) {
            TextField.MakeFlyingText(evolveButtonBackPack.transform, MapWindow.flyTextShift, locMes, Color.white, MapWindow.flyTextSize, "Badaboom");
            return;
        }
        if (!WindowScriptCore<EvolveWindow>.IsInstantiatedAndShown() || currentState != State.EVOLVE) {
            Common.VoidDelegate ShowEvolveDelegate = delegate() {
                EvolveWindow.ClearStack();
                MonsterActionBehaviour<EvolveBehaviour>.instance.oneTimeBlock = true;
                highlightOverrangedRows = true;
                // Distinct ids of backpack monsters that cannot be evolved from are counted, after
                // chests and essence places, into highlightShift.
                List<int> evolveIngrids = UserDataStorage.BackPack_Monsters.FindAll(x => !x.CanEvolveFrom()).ConvertAll(x => x.monster_id);
                List<int> idsWithoutRepeats = new List<int>();
                foreach(int id in evolveIngrids) {
                    if (!idsWithoutRepeats.Contains(id))
                        idsWithoutRepeats.Add(id);   
                }
                highlightShift = UserDataStorage.BackPackChests.Count + UserDataStorage.GetBackpackEssencePlaces + idsWithoutRepeats.Count;
                if (WindowScriptCore<FuseWindow>.IsInstantiatedAndShown()) WindowScriptCore<FuseWindow>.instance.HideFuse(false);
                if (WindowScriptCore<SellWindow>.IsInstantiatedAndShown()) WindowScriptCore<SellWindow>.instance.HideSellWindow(false);
                // The chosen monster is read before ShowEvolve and set again afterwards, so the
                // selection survives the mode change.
                Monster chosenMonster = MoveMonstersController.ChosenMonster;
                MonsterData chosenMondat = chosenMonster != null ? chosenMonster.Data : null;
                WindowScriptCore<EvolveWindow>.instance.ShowEvolve(chosenMondat, false, EvolveWindow.TargetMonsterState.Ingredient);
                MoveMonstersController.SetCosenMonster(chosenMonster, false);
                AdjustCanEvolveNowCount();
                resetFilter(true);
            };
            if(!tween) {
                ShowEvolveDelegate();
            }
            else if(!isTweeningLeftFade) {
                TweenWithLeftFade(ShowEvolveDelegate);   
            }
        }
    }

    void OnEvolveClick() {
        SwitchToEvolve();
    }

    /// <summary>
    /// Checks the recipe lock and then asks the set window to show the available sets.
    /// </summary>
    void OnBeastClick()
    {
        string locMes = Localization.instance.Get("#backpack_recipe_locked");
        if (recipeButtonBackPack.isLocked) {
            TextField.MakeFlyingText(recipeButtonBackPack.transform, MapWindow.flyTextShift, locMes, Color.white, MapWindow.flyTextSize, "Badaboom");
            return;
        }
        WindowScriptCore<SetWindow>.instance.ShowAvailableSets();
    }


    public void onSellClick() {
        string locMes = Localization.instance.Get("#backpack_sell_locked");
        if (sellButtonBackPack.isLocked) {
            TextField.MakeFlyingText(sellButtonBackPack.transform, MapWindow.flyTextShift, locMes, Color.white, MapWindow.flyTextSize, "Badaboom");
            return;
        }
        // Ignored while a fade runs; resetFilter with its default argument leaves the grid
        // unchanged.
        if (isTweeningLeftFade) return;
        resetFilter();
        if (!WindowScriptCore<SellWindow>.IsInstantiatedAndShown()) {
            // Runs under the fade: it closes evolve and fuse, sets the SELL panels and opens sell
            // with the monster that was chosen.
            Common.VoidDelegate ShowSellDelegate = delegate() {
                EvolveWindow.ClearStack();
                MonsterActionBehaviour<SellBehaviour>.instance.oneTimeBlock = true;
                if (currentState == State.ARMY_VIEW || currentState == State.BACKPACK) prewState = currentState;
                highlightOverrangedRows = true;
                highlightShift = UserDataStorage.BackPackChests.Count + UserDataStorage.GetBackpackEssencePlaces;
                if (WindowScriptCore<EvolveWindow>.IsInstantiatedAndShown()) WindowScriptCore<EvolveWindow>.instance.HideEvolve(false, true);
                if (WindowScriptCore<FuseWindow>.IsInstantiatedAndShown()) WindowScriptCore<FuseWindow>.instance.HideFuse(false);
                SetButonsPanels(State.SELL);
                Monster chosenMonster = MoveMonstersController.ChosenMonster;
                MonsterData chosenMondat = chosenMonster != null ? chosenMonster.Data : null;
                WindowScriptCore<SellWindow>.instance.ShowSellWindow(chosenMondat);
                MoveMonstersController.SetCosenMonster(chosenMonster, false);
            };
            TweenWithLeftFade(ShowSellDelegate);
        }
    }
    
    /// <summary>
    /// Closes the first shown mode in the order fuse, evolve, sell; with none shown it returns the
    /// team panel to the army view. Each mode branch is ignored while a fade runs, except the
    /// NO_BUTTON_BESTIARY evolve path.
    /// </summary>
    public void OnClose(bool withFade = true) {
        highlightOverrangedRows = true;
        highlightShift = 0;
        if (WindowScriptCore<FuseWindow>.IsInstantiatedAndShown()) {
            if(isTweeningLeftFade) return;
            Common.VoidDelegate HideFuseDelegate = delegate() {
                WindowScriptCore<FuseWindow>.instance.HideFuse(true);
                // After fuse, a saved evolve stack is resumed instead of going back to the army
                // view.
                if (EvolveWindow.hasStack) {
                    currentState = State.EVOLVE;
                    EvolveWindow.ResolveStack();
                }
                else {
                    currentState = State.ARMY_VIEW;
                    ShowCurFilter();
                }
                UpdateCurrentMonstersView();
            };
            if(withFade) {
                TweenWithLeftFade(HideFuseDelegate);
            }
            else {
                HideFuseDelegate();
            }
        }
        else if (WindowScriptCore<EvolveWindow>.IsInstantiatedAndShown()) {
            if (currentState != State.NO_BUTTON_BESTIARY) {
                if(isTweeningLeftFade) return;
                Common.VoidDelegate HideEvolveDelegate = delegate() {
                    // closeNotFromCompare is used for this one close and then set back to true.
                    WindowScriptCore<EvolveWindow>.instance.HideEvolve(closeNotFromCompare, true);
                    closeNotFromCompare = true;
                    currentState = State.ARMY_VIEW;
                    ShowCurFilter();
                };
                if(withFade) {
                    TweenWithLeftFade(HideEvolveDelegate);
                }
                else {
                    HideEvolveDelegate();
                }
            }
            else {
                // Opened as a bestiary with no buttons, closing leaves for the map, and also the
                // More window unless it came from the action bestiary.
                Common.VoidDelegate HideEvolveIntroDelegate = delegate() {
                    WindowScriptCore<EvolveWindow>.instance.HideEvolve(true, true);
                    WindowManager.HideAllWindows(string.Empty);
                    WindowManager.ShowWindow(WindowScriptCore<MapWindow>.NAME, null, true);
                    if (!FromActionBestiary) {
                        WindowManager.ShowWindow(WindowScriptCore<MoreWindow>.NAME);
                    }
                    FromActionBestiary = false;
                };
                WindowManager.instance.TweenWindowChangeFadeWithDelegate(HideEvolveIntroDelegate, 1f);
            }
        }
        else if (WindowScriptCore<SellWindow>.IsInstantiatedAndShown()){
            if(isTweeningLeftFade) return;
            Common.VoidDelegate HideSellSelegate = delegate() {
                WindowScriptCore<SellWindow>.instance.HideSellWindow(true);
                currentState = State.ARMY_VIEW;
                ShowCurFilter();
            };
            if(withFade) {
                TweenWithLeftFade(HideSellSelegate);
            }
            else {
                HideSellSelegate();
            }
        }
        else {
            // Sends a level-specific tutorial trigger when one exists, then the general one.
            // Example: sector 2, location 3, level index 4 gives "BACKPACK_WINDOW_CLOSED_2_3_5".
            string tutorMess = "BACKPACK_WINDOW_CLOSED";
            if (ChooseLevelWindow.instance.location_info != null) {
                tutorMess = "BACKPACK_WINDOW_CLOSED" + "_" + ChooseLevelWindow.instance.location_info.sector_id + "_" 
                    + ChooseLevelWindow.instance.location_info.location_id + "_" + (ChooseLevelWindow.instance.location_info.current_level_index + 1).ToString();
            }
            if (TutorialListener.HasCustomTrigger(tutorMess)) {
                TutorialListener.GetTrigger(tutorMess);
            }
            TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.BACKPACK_WINDOW_CLOSED);
            TeamPanelWindow.instance.SwitchToArmy(TeamPanelWindow.instance.cameFromWindowNeedToBackIn, null, TeamPanelWindow.instance.curState);
        }
        // When the fuse close is faded, fuse is still shown here, so its delegate refreshes the
        // view later instead.
        if (!WindowScriptCore<FuseWindow>.IsInstantiatedAndShown()) {
            UpdateCurrentMonstersView();
        }
    }

    public bool closeNotFromCompare = true;
    
    public void OnCloseClick(){
        OnClose();
    }

    /// <summary>
    /// Fades the overlay in over 0.13 s, runs the action while the screen is covered, then fades
    /// out over 0.13 s. The busy flag is cleared only when the fade-out ends.
    /// </summary>
    void TweenWithLeftFade(Common.VoidDelegate action) {
        isTweeningLeftFade = true;
        TweenDelegate.TweenCallback onTweenComplete = delegate() {
            TweenDelegate.TweenCallback tweenEnded = delegate() {
                isTweeningLeftFade = false;
            };
            action();
            HOTween.To(fade, 0.13f, new TweenParms().Prop("alpha", 0).OnComplete(tweenEnded));
        };
        HOTween.To(fade, 0.13f, new TweenParms().Prop("alpha", 1).OnComplete(onTweenComplete));
    }

    /// <summary>
    /// Only a true argument does anything: it shows the ALL filter from the full backpack, with
    /// evolution monsters hidden while fuse is shown.
    /// </summary>
    public void resetFilter(bool reset_backpack = false) {
        if(reset_backpack)
            ShowByFilter(BackPackFilterController.FilterType.ALL, showEvoMonsters: !FuseWindow.IsInstantiatedAndShown());
    }

    /// <summary>
    /// The filter panel cannot be toggled while the evolve window shows an evolution line. The
    /// panel is set up on its first opening, then each click flips it.
    /// </summary>
    void OnFilterButton() {
        if (WindowScriptCore<EvolveWindow>.IsInstantiatedAndShown() &&  WindowScriptCore<EvolveWindow>.instance.HasEvolveLine) {
            return;
        }
        if (AllFilters.inited == false) {
            AllFilters.Init(AllFilters.transform);
        }
        AllFilters.gameObject.SetActive(!AllFilters.gameObject.activeSelf);
    }
}
