/*
 * Runs the battle heads-up display. It shows the window for a map level or for a PvP opponent,
 * builds the battlefield when the window is shown, and keeps labels, counters, progress bars and
 * buttons in step with the battle state held in FieldController and UserDataStorage. Nearly every
 * child widget is found by path under this transform on first access and then cached, so the
 * hierarchy names must match the scene. Static entry points reach the window through its static
 * instance. Start wires the buttons to click handlers, which check blocking flags before they
 * move, pause, leave or open other windows. Short HOTween tweens animate the battle messages,
 * collect-jumps and fades.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using CodeStage.AntiCheat.ObscuredTypes;
using static Common;


/// <summary>
/// Show, Hide and Resize override members of the WindowScriptCore base, and the static instance and
/// IsInstantiatedAndShown used throughout come through that base type.
/// </summary>
public class BattlefieldWindow : WindowScriptCore<BattlefieldWindow> {

    /// <summary>
    /// Opponent for a PvP battle. Only the PvP overload of ShowBattleWindow sets it. SetPvPInfo and
    /// Show read it, so it must be assigned before a multiplayer battle is shown.
    /// </summary>
    private PVPPlayer enemy;
    /// <summary>
    /// Level to play. The level overload of ShowBattleWindow sets it, and Show passes it to
    /// InitBattlefield and reads door, camp and stage rows from it. TutorLevelBackBlock and
    /// EnableItemsButton compare it against the tutorial levels.
    /// </summary>
    public MapLevelDataObscured map_level;
    private NewEnemyController _newEnemyController;

    /// <summary>
    /// Uses ?? rather than == null. ?? checks the real reference and bypasses Unity's overloaded
    /// equality, so once cached, a destroyed controller is not looked up again. If the path is
    /// missing, Find returns null and GetComponent throws.
    /// </summary>
    public NewEnemyController NewEnemiesController {
        get { return _newEnemyController ?? (_newEnemyController = transform.Find("BottomRight/NewEnemyController").GetComponent<NewEnemyController>()); }
    }

    private const string ARROW_SPRITE_NAME = "arrow_play";
    private const string PAUSE_SPRITE_NAME = "pause";

    private GameObject _menuButton;
    private UISprite _menuArrow;
    private UILabel _menuLabel;
    private UILabel _itemLabel;
    /// <summary>
    /// Getters like this one find the child by path on the first read and cache it. Unity's
    /// overloaded == makes a destroyed object compare equal to null, so a destroyed widget is
    /// looked up again on the next read.
    /// </summary>
    private GameObject menuButton {
        get {
            if (_menuButton == null) {
                _menuButton = transform.Find("BottomLeft/MenuButton").gameObject;
            }
            return _menuButton;
        }
    }
    private UISprite menuArrow {
        get {
            if (_menuArrow == null) {
                _menuArrow = transform.Find("BottomLeft/MenuButton/BackIcon").GetComponent<UISprite>();
            }
            return _menuArrow;
        }
    }
    private UILabel menuLabel {
        get {
            if (_menuLabel == null) {
                _menuLabel = transform.Find("BottomLeft/MenuButton/Button_Tf").GetComponent<UILabel>();
            }
            return _menuLabel;
        }
    }
    private UILabel itemLabel {
        get {
            if (_itemLabel == null) {
                _itemLabel = transform.Find("BottomLeft/ItemsButton/Button_Tf").GetComponent<UILabel>();
            }
            return _itemLabel;
        }
    }
    private UIImageButton _moveButton;
    private BoxCollider _moveButtonColider;
    /// <summary>
    /// The collider of this button is used by SetAllButtonsEnabled to block clicks and by
    /// MouseHitFight as the hit area.
    /// </summary>
    private UIImageButton moveButton {
        get {
            if (_moveButton == null) {
                _moveButton = transform.Find("BottomRight/MoveButton").GetComponent<UIImageButton>();
            }
            return _moveButton;
        }
    }
    private BoxCollider moveButtonColider {
        get {
            if (_moveButtonColider == null) {
                _moveButtonColider = moveButton.GetComponent<BoxCollider>();
            }
            return _moveButtonColider;
        }
    }
    private UILabel __moveButtonLabel;
    /// <summary>
    /// SetMoveButtonIcon changes the text of this label, and SetMoveButtonUiEnabled changes its
    /// colour.
    /// </summary>
    private UILabel _moveButtonLabel {
        get {
            if (__moveButtonLabel == null) {
                __moveButtonLabel = moveButton.transform.Find("MoveLabel").GetComponent<UILabel>();
            }
            return __moveButtonLabel;
        }
    }

    private GameObject __eliteChanceContainer;
    /// <summary>
    /// Badge that SetEliteChance shows or hides. Its PlusCount child holds the percentage text.
    /// </summary>
    private GameObject _eliteChanceContainer {
        get {
            return __eliteChanceContainer ?? (__eliteChanceContainer = transform.Find("BottomLeft/EliteChance").gameObject);
        }
    }

    UILabel __eliteChanceDescr;
    UILabel _eliteChanceDescr {
        get {
            return __eliteChanceDescr ?? (__eliteChanceDescr = _eliteChanceContainer.transform.Find("PlusCount").GetComponent<UILabel>());
        }
    }

    private GameObject __bossBoostContainer;
    /// <summary>
    /// Badge that SetBossBoost shows or hides. SetEliteChance always hides it first.
    /// </summary>
    private GameObject _bossBoostContainer {
        get {
            return __bossBoostContainer ?? (__bossBoostContainer = transform.Find("BottomLeft/BossBoost").gameObject);
        }
    }

    UILabel __bossBoostDescr;
    UILabel _bossBoostDescr {
        get {
            return __bossBoostDescr ?? (__bossBoostDescr = _bossBoostContainer.transform.Find("PlusCount").GetComponent<UILabel>());
        }
    }

    private GameObject __rainbowChanceContainer;
    /// <summary>
    /// Badge that SetRainbowChance shows or hides. Its PlusCount child holds the percentage text.
    /// </summary>
    private GameObject _rainbowChanceContainer {
        get {
            return __rainbowChanceContainer ?? (__rainbowChanceContainer = transform.Find("BottomLeft/RainbowChance").gameObject);
        }
    }

    private UILabel __rainbowChanceDescr;
    private UILabel _rainbowChanceDescr {
        get {
            return __rainbowChanceDescr ?? (__rainbowChanceDescr = _rainbowChanceContainer.transform.Find("PlusCount").GetComponent<UILabel>());
        }
    }

    /// <summary>
    /// Sprite names copied from the soft autocomplete button the first time it is read.
    /// SetSoftAutoComplete swaps between them to show the toggle state. Both stay empty until that
    /// first read, which Start performs.
    /// </summary>
    private string softAutocompleteNormal = String.Empty;
    private string softAutocompletePressed = String.Empty;
    private UIImageButton _SoftAutoCompleteButton;
    private BoxCollider _SoftAutoCompleteButtonCollider;
    /// <summary>
    /// The first read also records the normal and pressed sprite names and the collider. The
    /// collider field is set nowhere else.
    /// </summary>
    private UIImageButton SoftAutoCompleteButton {
        get {
            if (_SoftAutoCompleteButton == null) {
                _SoftAutoCompleteButton = transform.Find("BottomRight/SoftAutoCompleteButton").GetComponent<UIImageButton>();
                softAutocompleteNormal = _SoftAutoCompleteButton.normalSprite;
                softAutocompletePressed = _SoftAutoCompleteButton.pressedSprite;
                _SoftAutoCompleteButtonCollider = _SoftAutoCompleteButton.GetComponent<BoxCollider>();

            }
            return _SoftAutoCompleteButton;
        }
    }
    private UIImageButton _AutoCompleteButton;
    private UIImageButton AutoCompleteButton {
        get {
            if (_AutoCompleteButton == null) {
                _AutoCompleteButton = transform.Find("BottomRight/AutoCompleteButton").GetComponent<UIImageButton>();
            }
            return _AutoCompleteButton;
        }
    }

    private UILabel _AutoCompleteLabel;
    /// <summary>
    /// Text child of the autocomplete button. SetAutoCompleteButtonState fills it with the pause or
    /// resume wording.
    /// </summary>
    private UILabel AutoCompleteLabel {
        get {
            if (_AutoCompleteLabel == null) {
                _AutoCompleteLabel = AutoCompleteButton.transform.Find("Text_TF").GetComponent<UILabel>();
            }
            return _AutoCompleteLabel;
        }
    }

    private GameObject _pauseButton;
    private GameObject _itemsButton;
    private GameObject __itemsCountBG;
    /// <summary>
    /// Count badge of the items button. updateItem fills the text and then hides both the badge and
    /// the text.
    /// </summary>
    private GameObject _itemsCountBG {
        get {
            if (__itemsCountBG == null) {
                __itemsCountBG = itemsButton.transform.Find("ItemsCount_BG").gameObject;
            }
            return __itemsCountBG;
        }
    }
    private UILabel __itemsCountTF;
    private UILabel _itemsCountTF {
        get {
            if (__itemsCountTF == null) {
                __itemsCountTF = itemsButton.transform.Find("ItemsCount_Tf").GetComponent<UILabel>();
            }
            return __itemsCountTF;
        }
    }



    private GameObject pauseButton {
        get {
            if (_pauseButton == null) {
                _pauseButton = transform.Find("BottomRight/PauseButton").gameObject;
            }
            return _pauseButton;
        }
    }

    private GameObject itemsButton {
        get {
            if (_itemsButton == null) {
                _itemsButton = transform.Find("BottomLeft/ItemsButton").gameObject;
            }
            return _itemsButton;
        }
    }


    /// <summary>
    /// Tint for the chest and captured-monster icons when their count is zero. EnableColor restores
    /// full white once the count is positive.
    /// </summary>
    private readonly Color unEnableColor = new Color(0.5859375f, 0.5859375f, 0.5859375f, 0.5859375f);
    private readonly Color EnableColor = new Color(1f, 1f, 1f, 1f);
    private Transform __energy;
    /// <summary>
    /// Energy widget. It is the same path that EnergyGO finds, held here as a Transform so that its
    /// text and slider children can be found and its click registered in Start.
    /// </summary>
    private Transform _energy {
        get {
            if (__energy == null) {
                __energy = this.transform.Find("Top_Battle/TopLeft/Energy");
            }
            return __energy;
        }
    }

    private UILabel __energyText;
    private UILabel _energyText {
        get {
            if (__energyText == null) {
                __energyText = _energy.Find("Energy_TF").GetComponent<UILabel>();
            }
            return __energyText;
        }
    }

    private UISlider __energySlider;
    private UISlider _energySlider {
        get {
            if (__energySlider == null) {
                __energySlider = _energy.Find("EnergyBar").GetComponent<UISlider>();
            }
            return __energySlider;
        }
    }

    /// <summary>
    /// Resting scale of the chest icon, recorded when rewardChests is first read. Start reads it
    /// before any collect animation runs, so the scale the scene was built with is what
    /// OnNewChestCollected returns to.
    /// </summary>
    private Vector3 RewardChestScale;
    private GameObject _rewardChests;
    private GameObject rewardChests {
        get {
            if (_rewardChests == null) {
                _rewardChests = transform.Find("Top_Battle/TopRight/RewardChests").gameObject;
                RewardChestScale = _rewardChests.transform.localScale;
            }
            return _rewardChests;
        }
    }
    private BattlePauseElement __battlePauseElement;
    /// <summary>
    /// Pause panel script. SetBattlePanelEnabled uses it to show or hide help, and
    /// onMoveButtonClick uses it to report forward clicks.
    /// </summary>
    private BattlePauseElement _battlePauseElement {
        get {
            if (__battlePauseElement == null) {
                __battlePauseElement = _battlePause.GetComponent<BattlePauseElement>();
            }
            return __battlePauseElement;
        }
    }
    /// <summary>
    /// Static cache of the localized cave label. An empty string means not yet loaded, so the first
    /// read fetches "#cave". Assigning an empty string makes the next read localize again.
    /// </summary>
    public static string _caveName = String.Empty;
    public static string caveName {
        get {
            if (_caveName == String.Empty) {
                _caveName = Localization.instance.Get("#cave");
            }
            return _caveName;
        }
        set {
            _caveName = value;
        }
    }
    GameObject __battlePause;
    /// <summary>
    /// Pause panel under BottomCenter. Its UIPanel alpha is what SetPauseVisible toggles, and it
    /// holds the continue button and the static message labels.
    /// </summary>
    GameObject _battlePause {
        get {
            if (__battlePause == null) {
                __battlePause = transform.Find("BottomCenter/BattlePause").gameObject;
            }
            return __battlePause;
        }
    }
    GameObject __pauseContinueButton;
    /// <summary>
    /// Continue button in the pause panel. setMoveButtonIcon binds it to onMoveButtonClick only
    /// while pausing is allowed and the move button is enabled, and unbinds it otherwise.
    /// </summary>
    GameObject _pauseContinueButton {
        get {
            if (__pauseContinueButton == null) {
                __pauseContinueButton = _battlePause.transform.Find("ContinueButton").gameObject;
            }
            return __pauseContinueButton;
        }
    }
    /// <summary>
    /// World position of the chest icon, read through the static instance, so the window must
    /// exist.
    /// </summary>
    public static Vector3 RewardChestsPos {
        get {
            return BattlefieldWindow.instance.rewardChests.transform.position;
        }
    }
    private UILabel _chestsCount_TF;
    private UILabel chestsCount_TF {
        get {
            if (_chestsCount_TF == null) {
                _chestsCount_TF = rewardChests.transform.Find("RewardCount_Tf").GetComponent<UILabel>();
            }
            return _chestsCount_TF;
        }
    }
    private UISprite _chestsCount_BG;
    private UISprite chestsCount_BG {
        get {
            if (_chestsCount_BG == null) {
                _chestsCount_BG = rewardChests.transform.Find("RewardCount_BG").GetComponent<UISprite>();
            }
            return _chestsCount_BG;
        }
    }
    private UISprite _chestsImage;
    private UISprite chestsImage {
        get {
            if (_chestsImage == null) {
                _chestsImage = rewardChests.transform.Find("ImageButton").GetComponent<UISprite>();
            }
            return _chestsImage;
        }
    }
    private GameObject _goldBag;
    private GameObject goldBag {
        get {
            if (_goldBag == null) {
                _goldBag = transform.Find("Top_Battle/TopRight/GoldBag").gameObject;
            }
            return _goldBag;
        }
    }
    private UILabel _goldCount;
    private UILabel goldCount {
        get {
            if (_goldCount == null) {
                _goldCount = goldBag.transform.Find("RewardCount_Tf").GetComponent<UILabel>();
            }
            return _goldCount;
        }
    }

    GameObject _Crown;
    GameObject Crown {
        get {
            if (_Crown == null) {
                _Crown = transform.Find("Top_Battle/TopLeft/Crown").gameObject;
            }
            return _Crown;
        }
    }

    UILabel _CrownCount;
    UILabel CrownCount {
        get {
            if (_CrownCount == null) {
                _CrownCount = Crown.transform.Find("RewardCount_Tf").GetComponent<UILabel>();
            }
            return _CrownCount;
        }
    }


    GameObject _Glory;
    GameObject Glory {
        get {
            if (_Glory == null) {
                _Glory = transform.Find("Top_Battle/TopLeft/Glory").gameObject;
            }
            return _Glory;
        }
    }

    UILabel _GloryCount;
    UILabel GloryCount {
        get {
            if (_GloryCount == null) {
                _GloryCount = Glory.transform.Find("RewardCount_Tf").GetComponent<UILabel>();
            }
            return _GloryCount;
        }
    }

    /// <summary>
    /// Resting scale of the gold icon, recorded when goldIcon is first read. UpdateGoldLabel
    /// bounces the icon out from this scale and back to it.
    /// </summary>
    Vector3 bagNormalScale;
    UISprite _goldIcon;
    UISprite goldIcon {
        get {
            if (_goldIcon == null) {
                _goldIcon = goldBag.transform.Find("ImageButton").GetComponent<UISprite>();
                bagNormalScale = _goldIcon.transform.localScale;
            }
            return _goldIcon;
        }
    }

    /// <summary>
    /// World position of the gold icon. Reading it records bagNormalScale as a side effect if
    /// goldIcon has not been read yet.
    /// </summary>
    public Vector3 goldPosition {
        get { return goldIcon.transform.position; }
    }

    /// <summary>
    /// Resting scale of the captured-monsters widget, recorded on first read. OnNewSoulCollected
    /// bounces the widget out from it and back to it.
    /// </summary>
    private Vector3 MonsterCapturedScale;
    private GameObject _monstersCaptured;
    private GameObject monstersCaptured {
        get {
            if (_monstersCaptured == null) {
                _monstersCaptured = transform.Find("Top_Battle/TopRight/CapturedMonsters").gameObject;
                MonsterCapturedScale = _monstersCaptured.transform.localScale;
            }
            return _monstersCaptured;
        }
    }
    /// <summary>
    /// Returns the position of the count label, not the position of the icon.
    /// </summary>
    public static Vector3 MonstersCapturedPos {
        get {
            return BattlefieldWindow.instance.capturedCount_TF.transform.position;
        }
    }

    private UILabel _capturedCount_TF;
    private UILabel capturedCount_TF {
        get {
            if (_capturedCount_TF == null) {
                _capturedCount_TF = monstersCaptured.transform.Find("RewardCount_Tf").GetComponent<UILabel>();
            }
            return _capturedCount_TF;
        }
    }

    private UISprite _capturedCount_BG;
    private UISprite capturedCount_BG {
        get {
            if (_capturedCount_BG == null) {
                _capturedCount_BG = monstersCaptured.transform.Find("RewardCount_BG").GetComponent<UISprite>();
            }
            return _capturedCount_BG;
        }
    }

    private UISprite _ImageButton_Img;
    private UISprite ImageButton_Img {
        get {
            if (_ImageButton_Img == null) {
                _ImageButton_Img = monstersCaptured.transform.Find("ImageButton").GetComponent<UISprite>();
            }
            return _ImageButton_Img;
        }
    }

    private GameObject _EnergyGO;
    /// <summary>
    /// Same node as _energy, found again as a GameObject so that topPanelToPVPState can hide it in
    /// PvP.
    /// </summary>
    private GameObject EnergyGO {
        get {
            if (_EnergyGO == null) {
                _EnergyGO = transform.Find("Top_Battle/TopLeft/Energy").gameObject;
            }
            return _EnergyGO;
        }
    }

    private LevelProgress _LevelProgressBar;
    private LevelProgress LevelProgressBar {
        get {
            if (_LevelProgressBar == null) {
                _LevelProgressBar = transform.Find("Top_Battle/TopLeft/LevelProgress").transform.GetComponent<LevelProgress>();
            }
            return _LevelProgressBar;
        }
    }

    private BossProgress _BossProgressBar;
    private BossProgress BossProgressBar {
        get {
            if (_BossProgressBar == null) {
                _BossProgressBar = transform.Find("Top_Battle/TopLeft/BossProgress").transform.GetComponent<BossProgress>();
            }
            return _BossProgressBar;
        }
    }

    /// <summary>
    /// Static, so the choice made by SetLevelBarProgress survives until the next call.
    /// SetProgressVisible reads these flags so that it never reveals a bar or cave label that the
    /// current mode switched off.
    /// </summary>
    private static bool progressEnabled = false;
    private static bool caveNameEnabled = false;
    private UILabel _caveTF;
    public UILabel caveTF {
        get {
            if (_caveTF == null) {
                _caveTF = transform.Find("BottomCenter/Cave_TF").GetComponent<UILabel>();
            }
            return _caveTF;
        }
    }

    private UILabel _AutoComplete_TF;
    private UILabel AutoComplete_TF {
        get {
            if (_AutoComplete_TF == null) {
                _AutoComplete_TF = transform.Find("BottomCenter/AutoComplete_TF").GetComponent<UILabel>();
            }
            return _AutoComplete_TF;
        }
    }

    private UILabel _BattleMessage_TF;
    private UILabel BattleMessage_TF {
        get {
            if (_BattleMessage_TF == null) {
                _BattleMessage_TF = transform.Find("BottomCenter/BattleMessage_TF").GetComponent<UILabel>();
            }
            return _BattleMessage_TF;
        }
    }

    private UISprite _BattleMessageBlood;
    private UISprite BattleMessageBlood {
        get {
            if (_BattleMessageBlood == null) {
                _BattleMessageBlood = transform.Find("BottomCenter/Blood").GetComponent<UISprite>();
                battleMessageBloodSize = _BattleMessageBlood.transform.localScale;
                _BattleMessageBlood.alpha = 0;
            }
            return _BattleMessageBlood;
        }
    }

    private UILabel _BattleSecondMessage_TF;
    private UILabel BattleSecondMessage_TF {
        get {
            if (_BattleSecondMessage_TF == null) {
                _BattleSecondMessage_TF = transform.Find("BottomCenter/BattleSecondMessage_TF").GetComponent<UILabel>();
            }
            return _BattleSecondMessage_TF;
        }
    }

    private UILabel _BattleDescr_TF;
    private UILabel BattleDescr_TF {
        get {
            if (_BattleDescr_TF == null) {
                _BattleDescr_TF = transform.Find("BottomCenter/BattleDescr_TF").GetComponent<UILabel>();
            }
            return _BattleDescr_TF;
        }
    }

    List<ContractIndicator> _contractIndicators;
    /// <summary>
    /// Built once from ContractIndicator1 to ContractIndicator3: the loop runs i = 1, 2, 3. The
    /// path starts at TopLeft, not under Top_Battle like the other top widgets.
    /// </summary>
    public List<ContractIndicator> contractIndicators {
        get {
            if (_contractIndicators == null) {
                _contractIndicators = new List<ContractIndicator>();
                for (int i = 1; i < 4; i++) {
                    ContractIndicator indicator = transform.Find("TopLeft/ContractIndicator" + i).GetComponent<ContractIndicator>();
                    _contractIndicators.Add(indicator);
                }
            }
            return _contractIndicators;
        }
    }

    private UILabel __staticMessage_TF;
    private UILabel _staticMessage_TF {
        get {
            if (__staticMessage_TF == null) {
                __staticMessage_TF = transform.Find("BottomCenter/BattlePause/StaticMessage_TF").GetComponent<UILabel>();
            }
            return __staticMessage_TF;
        }
    }
    private UILabel __staticMessageDescr_TF;
    public UILabel _staticMessageDescr_TF {
        get {
            if (__staticMessageDescr_TF == null) {
                __staticMessageDescr_TF = transform.Find("BottomCenter/BattlePause/StaticMessageDescr_TF").GetComponent<UILabel>();
            }
            return __staticMessageDescr_TF;
        }
    }

    private GameObject _LowLevelArrow;
    private GameObject LowLevelArrow {
        get {
            if (_LowLevelArrow == null) {
                _LowLevelArrow = transform.Find("BottomRight/LowLevelArrow").gameObject;
            }
            return _LowLevelArrow;
        }
    }

    private UISprite _battle_fade;
    private UISprite battle_fade {
        get {
            if (_battle_fade == null) {
                _battle_fade = transform.Find("BottomCenter/battle_fade").GetComponent<UISprite>();
            }
            return _battle_fade;
        }
    }

    private Transform _PvP_Container;
    private Transform PvP_Container {
        get {
            if (_PvP_Container == null) {
                _PvP_Container = transform.Find("Top_PvP");
            }
            return _PvP_Container;
        }
    }
    private UILabel _PlayerName_TF;
    private UILabel PlayerName_TF {
        get {
            if (_PlayerName_TF == null) {
                _PlayerName_TF = PvP_Container.Find("PlayerName_TF").GetComponent<UILabel>();
            }
            return _PlayerName_TF;
        }
    }
    private UILabel _PlayerStrength_TF;
    private UILabel PlayerStrength_TF {
        get {
            if (_PlayerStrength_TF == null) {
                _PlayerStrength_TF = PvP_Container.Find("PlayerStrength_TF").GetComponent<UILabel>();
            }
            return _PlayerStrength_TF;
        }
    }

    private UILabel _OpponentName_TF;
    private UILabel OpponentName_TF {
        get {
            if (_OpponentName_TF == null) {
                _OpponentName_TF = PvP_Container.Find("OpponentName_TF").GetComponent<UILabel>();
            }
            return _OpponentName_TF;
        }
    }
    private UILabel _OpponentStrength_TF;
    private UILabel OpponentStrength_TF {
        get {
            if (_OpponentStrength_TF == null) {
                _OpponentStrength_TF = PvP_Container.Find("OpponentStrength_TF").GetComponent<UILabel>();
            }
            return _OpponentStrength_TF;
        }
    }

    /// <summary>
    /// Main message animation: the text starts at the origin at scale 100 and rises 20 units while
    /// growing to 130, times endSizeModifier. z stays at -4.5 throughout.
    /// </summary>
    private static Vector3 START_POS = new Vector3(0, 0, -4.5f);
    private static Vector3 END_POS = new Vector3(0, 20, -4.5f);
    private static Vector3 START_SIZE = new Vector3(100, 100, 1);
    private static Vector3 END_SIZE = new Vector3(130, 130, 1);
    /// <summary>
    /// Full scale of the blood sprite, recorded on first read of BattleMessageBlood, which also
    /// starts the sprite transparent. ShowBattleMessage starts it at half width and grows it back
    /// to this size.
    /// </summary>
    private Vector3 battleMessageBloodSize;

    /// <summary>
    /// The description sits 70 units below the main message and grows from scale 30 to 40, times
    /// endSizeModifier and descrSizeMult.
    /// </summary>
    private static Vector3 DESCR_POS_SHIFT = new Vector3(0, -70, 0);
    private static Vector3 DESCR_START_SCALE = new Vector3(30, 30, 1);
    private static Vector3 DESCR_END_SCALE = new Vector3(40, 40, 1);

    public static Vector3 ItemsButtonGlobalPos {
        get { return BattlefieldWindow.instance.itemsButton.transform.position; }
    }

    /// <summary>
    /// While true, Update adds frame time to LowLevelArrowTimer. SetMoveButtonEnabled arms it, and
    /// Update clears it once the arrow is shown.
    /// </summary>
    private bool levelTimer;
    public float LowLevelArrowTimer = 0;
    /// <summary>
    /// bubbleCount enables the speech-bubble cycle. bubbleTimer counts up and bubbleCountTime is
    /// the random wait for the current cycle. bubbleShown is not read in the shown code.
    /// </summary>
    public bool bubbleShown = false;
    public bool bubbleCount = false;
    public float bubbleTimer = 0;
    public float bubbleCountTime = 0;

    /// <summary>
    /// When true, the click handlers return at once, except onMoveButtonClick, which also checks
    /// many field states.
    /// </summary>
    public bool isButtonsBlocked = false;
    public int itemCount = 0;
    public float timestamp = 0f;

    /// <summary>
    /// Cleared in every LateUpdate, which Unity runs after all Update calls. A true value set
    /// during a frame is therefore visible only to code that runs later in that same frame.
    /// </summary>
    public bool pauseJustPressed = false;

    private bool chestTweening;
    private bool soulTweening;
    /// <summary>
    /// Duration of each half of a collect bounce. Out and back together take 0.4 seconds.
    /// </summary>
    private const float COLLECT_JUMP_TIME = 0.2f;

    /// <summary>
    /// Static flag set by setMoveButtonForPause. setMoveButtonIcon and onMoveButtonClick only offer
    /// the pause tip, the continue button and resume-and-move while it is true.
    /// </summary>
    public static bool pauseAllowed = false;


    /// <summary>
    /// Layout roots assigned in the inspector. Resize scales and positions them.
    /// </summary>
    public Transform bottomLeft;
    public Transform bottomRight;
    public Transform caveTf;
    public Transform pannelBG;
    public Transform topRight;

    /// <summary>
    /// Last effective move-button state computed by setMoveButtonIcon, after any autocomplete
    /// override has forced it to false.
    /// </summary>
    public static bool prevButtonEnable = true;

    void LateUpdate() {
        pauseJustPressed = false;
    }

    /// <summary>
    /// Parses the number currently shown and compares it with the stored level gold. Show resets
    /// the label to "0" so the first parse succeeds; Convert.ToInt32 throws on text that is not a
    /// number. For example, with the label at 40 and storage at 55, the label becomes 55 and the
    /// icon grows to 1.2 times over 0.2 s and shrinks back over 0.2 s. Equal or smaller values only
    /// update the text.
    /// </summary>
    public void UpdateGoldLabel() {
        int prevGold = Convert.ToInt32(goldCount.text);
        int newGold = (int)UserDataStorage.GetCollectedOnLevelGold();
        goldCount.text = newGold + string.Empty;

        if (prevGold < newGold) {
            TweenDelegate.TweenCallback outCallbak = delegate {
                HOTween.To(goldIcon.transform, COLLECT_JUMP_TIME, new TweenParms().Prop("localScale", bagNormalScale));
            };
            // Arguments are evaluated left to right, so goldIcon is read, and bagNormalScale
            // recorded, before bagNormalScale * 1.2f is computed, even on the first call.
            HOTween.To(goldIcon.transform, COLLECT_JUMP_TIME, new TweenParms().Prop("localScale", bagNormalScale * 1.2f).OnComplete(outCallbak));
        }
    }

    /// <summary>
    /// Fills the four PvP labels from localized templates by replacing %name_val% and
    /// %strength_val%. For example, an army strength of 1234 replaces %strength_val% with "1234".
    /// It reads instance.enemy, so it must run after the PvP overload of ShowBattleWindow has
    /// stored the opponent.
    /// </summary>
    public static void SetPvPInfo() {
        string user_name = UserDataStorage.UserName;
        string enemy_name = BattlefieldWindow.instance.enemy.user_id;
        int user_strength = (int)UserDataStorage.GetUserArmyStrength();
        int enemy_strength = (int)BattlefieldWindow.instance.enemy.armyStrength;

        string user_name_tmp = Localization.instance.Get("#pvp_battle_user_name");
        string enemy_name_tmp = Localization.instance.Get("#pvp_battle_enemy_name");
        string user_strength_tmp = Localization.instance.Get("#pvp_battle_user_strength");
        string enemy_strength_tmp = Localization.instance.Get("#pvp_battle_enemy_strength");

        user_name_tmp = user_name_tmp.Replace("%name_val%", user_name);
        enemy_name_tmp = enemy_name_tmp.Replace("%name_val%", enemy_name);
        user_strength_tmp = user_strength_tmp.Replace("%strength_val%", user_strength.ToString());
        enemy_strength_tmp = enemy_strength_tmp.Replace("%strength_val%", enemy_strength.ToString());


        instance.PvP_Container.gameObject.SetActive(true);
        instance.PlayerName_TF.text = user_name_tmp;
        instance.OpponentName_TF.text = enemy_name_tmp;
        instance.PlayerStrength_TF.text = user_strength_tmp;
        instance.OpponentStrength_TF.text = enemy_strength_tmp;
    }

    void Update() {
        #region escape_press
        // The back key is handled only on Android and in the Windows editor. GetKeyUp is true only
        // in the frame the key is released, so one press triggers at most once.
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsEditor) {
            if (Input.GetKeyUp(KeyCode.Escape)) {
                // Back is honoured only when this window is the sole open window, none of the
                // listed tutorial steps is showing, and the level has not ended.
                if ((WindowManager.instance.openedCount == 1) &&
                    !TutorialListener.TutorialShown(252, 1) && !TutorialListener.TutorialShown(252, 2)
                    && !TutorialListener.TutorialShown(253, 1) && !TutorialListener.TutorialShown(251, 1) &&
                    !FieldController.LevelEnded
                    ) {
                    // In multiplayer the back action is always offered. Otherwise it is withheld
                    // while TutorLevelBackBlock is true.
                    bool isPVhimself = FieldController.isMultiplayer || WindowScriptCore<TeamPanelWindow>.instance.currentFightState == TeamPanelWindow.FightState.MULTIPLAYER;
                    bool isBack = isPVhimself || !TutorLevelBackBlock;
                    if (isBack) {
                        WindowManager.addDelegateToBackAction(onMenuButtonClick);
                    }

                }
            }
        }
        #endregion

        if (levelTimer) {
            LowLevelArrowTimer += Time.deltaTime;
        }

        // A bubbleTimer of exactly zero marks the start of a cycle, so a fresh random wait is
        // chosen. SetMoveButtonEnabled and the bubble check below both reset the timer to zero,
        // which gives every cycle a new interval.
        if (bubbleCount) {
            if (bubbleTimer == 0) {
                bubbleCountTime = UnityEngine.Random.Range(Constants.MIN_BUBBLE_TIME, Constants.MAX_BUBBLE_TIME);
            }
            bubbleTimer = bubbleTimer + Time.deltaTime;
        }

        // Once the timer passes the threshold while this is the only open window, the arrow is
        // shown and levelTimer is cleared. The timer then stays idle until SetMoveButtonEnabled
        // arms it again.
        if ((LowLevelArrowTimer > Constants.LOW_LEVEL_BATTLE_ARROW_TIME) &&
            WindowScriptCore<BattlefieldWindow>.IsInstantiatedAndShown() && (WindowManager.instance.openedCount == 1)) {
            levelTimer = false;
            LowLevelArrowTimer = 0;
            SetLowLevelArrow(true);
        }

        // The timer resets even when no bubble is created, so a blocked bubble is retried after
        // the next random wait rather than on the following frame.
        if ((bubbleTimer > bubbleCountTime) && WindowScriptCore<BattlefieldWindow>.IsInstantiatedAndShown() && (WindowManager.instance.openedCount == 1)) {
            bubbleTimer = 0;
            if (!FieldCreator.instance.dialogIndicators.ContainsKey(FieldController.instance.completedRows + Constants.DIALOG_DISTANCE - 1) && //checking row before teleport
                !FieldCreator.instance.dialogIndicators.ContainsKey(FieldController.instance.completedRows + Constants.DIALOG_DISTANCE) && //checking teleport row and row after it because of swipes
                !WindowScriptCore<SpeechWindow>.IsInstantiatedAndShown()) {
                FieldController.instance.CreateBubble(SpeechBubblesDataHelper.BubbleType.ALL);
            }
        }
    }

    /// <summary>
    /// Reading the lazy properties here also records the resting scales of the chest and
    /// captured-monster icons and the soft-autocomplete sprite names. SetBattlePanelEnabled reads
    /// UserDataStorage.currentLevel.mapLevel, so a current level must already be set.
    /// </summary>
    void Start() {
        ButtonEventListener.AddFunctionToButton(menuButton, onMenuButtonClick);
        ButtonEventListener.AddFunctionToButton(moveButton.gameObject, onMoveButtonClick);
        ButtonEventListener.AddFunctionToButton(SoftAutoCompleteButton.gameObject, OnSoftAutoCompleteButtonClick);
        ButtonEventListener.AddFunctionToButton(_energy.gameObject, OnEnergyClick);

        ButtonEventListener.AddFunctionToButton(monstersCaptured, onCapturedMonstersClick);
        ButtonEventListener.AddFunctionToButton(itemsButton, onItemsButtonClick);
        ButtonEventListener.AddFunctionToButton(rewardChests, onCollectedChestsClicked);

        SetBattlePanelEnabled(false);
    }

    /// <summary>
    /// Shows energy as "current/max", for example "30/50". Mathf.Min caps the slider at 1 when
    /// energy exceeds the maximum.
    /// </summary>
    public void updateEnergyState() {
        _energyText.text = UserDataStorage.Energy + "/" + UserDataStorage.MaxEnergy;
        _energySlider.sliderValue = Mathf.Min(UserDataStorage.Energy / UserDataStorage.MaxEnergy, 1);
    }

    #region show/responce
    /// <summary>
    /// The progress bars get the world width minus 420. The corner groups scale to 0.8 when width
    /// divided by height is 1.5 or less, otherwise 1. For example, 1024x768 gives 1.33, so scale
    /// 0.8 and a NewEnemiesController scale of 1.0, while 1920x1080 gives 1.78, so scale 1 and a
    /// controller scale of 0.8. The panel background spans the world width plus 100, and the
    /// top-right group's x is set to LeftScreenPos() + 50.
    /// </summary>
    public override void Resize() {
        base.Resize();
        LevelProgressBar.setBarsSize(Initializer.instance.GetWorldWidth() - 420);
        BossProgressBar.setBarsSize(Initializer.instance.GetWorldWidth() - 420);
        float scale = (Initializer.instance.GetWorldWidth() / Initializer.instance.GetWorldHeight()) <= 1.5f ? 0.8f : 1f;
        bottomLeft.localScale = new Vector3(scale, scale, 1);//Чтобы все внутри корректно работало, скейлим ноду BottomLeft таким образом, чтобы после ныпы все из-за подложки умещалось в экране. все равно для телефонов экран шире.
        bottomRight.localScale = new Vector3(scale, scale, 1);
        caveTf.localScale = new Vector3(caveTf.localScale.x * scale, caveTf.localScale.y * scale, caveTf.localScale.z);
        pannelBG.localScale = new Vector3(Initializer.instance.GetWorldWidth() + 100, pannelBG.localScale.y* scale, pannelBG.localScale.z);
        NewEnemiesController.transform.localScale = new Vector3(1.8f - scale, 1.8f - scale, 1f);//Здесь целенаправленно координаты иконки будет поменьше при наличии большей доли свободной области, чтобы визуально была на одной прямой с иконкой покупки юнитов
        topRight.position = new Vector3(Initializer.instance.LeftScreenPos() + 50, topRight.position.y, topRight.position.z);

    }

    /// <summary>
    /// Hides the elite and rainbow badges left over from a previous level, and stores the opponent
    /// for Show and SetPvPInfo before the window opens.
    /// </summary>
    public static void ShowBattleWindow(PVPPlayer _enemy) {
        instance.SetEliteChance(false, 0);
        instance.SetRainbowChance (false, 0);
        instance.enemy = _enemy;
        WindowManager.ShowWindow(NAME, null, true, false, false, string.Empty);
    }
    /// <summary>
    /// Sends level-start statistics, records the start time, fires a tutorial trigger, stores the
    /// level and opens the window. The game-progress event is sent only for a plain Sector level
    /// that is not yet completed.
    /// </summary>
    public static void ShowBattleWindow(MapLevelDataObscured _map_level) {
        if (_map_level.sector_type == "Sector" && !UserDataStorage.LevelCompleted(_map_level)) {
            StatisticsHelper.SendGameProgress("LevelStarted_" + _map_level.type + "_" + _map_level.sector_id + "_" + _map_level.location_id + "_" + _map_level.level_id + ":"+_map_level.currentHard);
        }
        string levelString = _map_level.sector_type + "_" + _map_level.type + "_" + _map_level.sector_id + "_" + _map_level.location_id + "_" + _map_level.level_id;

        Dictionary<string, string> flurryParams = new Dictionary<string, string>();
        flurryParams.Add("Level", levelString);
        flurryParams.Add("Energy", UserDataStorage.Energy+string.Empty);
        flurryParams.Add("Hard", _map_level.currentHard.ToString ());

        StatisticsHelper.SendFlury("Level_started", flurryParams);

        // When a saved camp exists, its recorded start date is kept instead of now, so a resumed
        // level keeps its original start time.
        UserDataStorage.lastLevelStart = UserDataSaveModule.hasCamp ? UserDataSaveModule.getDateOfStartPlay : DateTime.Now;

        // For example, sector 2, location 3, level 5 on heroic in a castle sector gives
        // "LEVEL_STARTED_2_3_5_HEROIC_CASTLE". If no custom tutorial handles that name, the
        // generic LEVEL_STARTED trigger fires instead.
        string tutorTrigger = "LEVEL_STARTED_" + _map_level.sector_id + "_" + _map_level.location_id + "_" + _map_level.level_id;

        if (_map_level.currentHard == LevelData.HardType.HEROIC) {
            tutorTrigger += "_HEROIC";
        }

        if (_map_level.sector_type == "CastleSector") {
            tutorTrigger += "_CASTLE";
        }

        if (_map_level.sector_type == "EventSector") {
            tutorTrigger += "_EVENT";
        }

        if (_map_level == MapLevelDataObscured.COMPARE_TUTOR_FINISH_LEVEL) {
            TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.COMPARE_TUTOR_FINISHED);
        }

        if (TutorialListener.HasCustomTrigger(tutorTrigger)) {
            TutorialListener.GetTrigger(tutorTrigger);
        } else {
            TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.LEVEL_STARTED);
        }


        instance.map_level = _map_level;
        WindowManager.ShowWindow(NAME, null, true, false, true, string.Empty);
    }

    public static void UpdateProgress() {
        SetLevelBarProgress(FieldController.instance.level_progress);
    }
    /// <summary>
    /// A progress above 1, a PvE fight or multiplayer hides both bars and shows the cave name,
    /// though not in multiplayer. For example, progress 1.2 outside multiplayer shows the cave
    /// label. Otherwise a guild raid boss level shows the boss bar, and any other level shows the
    /// level bar initialised with the progress.
    /// </summary>
    private static void SetLevelBarProgress(float progress) {
        if (progress > 1 || FieldController.isPvE || FieldController.isMultiplayer) {
            caveNameEnabled = !FieldController.isMultiplayer;
            progressEnabled = false;
            instance.LevelProgressBar.gameObject.SetActive(false);
            instance.BossProgressBar.gameObject.SetActive(false);
            instance.caveTF.enabled = !FieldController.isMultiplayer;
            instance.caveTF.text = caveName;
        } else {
            caveNameEnabled = false;
            progressEnabled = true;
            instance.caveTF.enabled = false;
            if (UserDataStorage.currentLevel != null && UserDataStorage.InGuildRaidBossLevel) {
                instance.LevelProgressBar.gameObject.SetActive(false);
                instance.BossProgressBar.gameObject.SetActive(true);
            } else {
                instance.LevelProgressBar.gameObject.SetActive(true);
                instance.LevelProgressBar.InitProgress(progress);
                instance.BossProgressBar.gameObject.SetActive(false);
            }
        }
    }
    #endregion

    #region bossLevel

    /// <summary>
    /// Finds the first BossMonster among the enemies and the skill whose startActingTurns equals
    /// the current skill turn count. The bar shows that skill's name and the boss's name. With no
    /// boss or no matching skill, both strings are cleared.
    /// </summary>
    public static void UpdateTurnCount() {
        var bossMonster = FieldController.instance.EnemyMonsters.Find(x => x is BossMonster) as BossMonster;
        if (bossMonster != null) {
            SkillData activeSkill = bossMonster.Data.Skills.Find(x => x.startActingTurns == FieldController.skillTurnsCount);
            if (activeSkill != null) {
                instance.BossProgressBar.InitTurn(activeSkill.GetName(), bossMonster.Data.GetName());
            } else {
                instance.BossProgressBar.InitTurn(string.Empty, string.Empty);
            }
        } else {
            instance.BossProgressBar.InitTurn(String.Empty, String.Empty);
        }
    }

    /// <summary>
    /// Health and max health are truncated to int before the float division. For example, 1500.7 of
    /// 3000.2 gives 1500/3000 = 0.5. A max health of zero gives a float division by zero, which
    /// yields infinity or NaN rather than an exception. The level bar is hidden because the boss
    /// bar takes its place.
    /// </summary>
    public static void updateBossProgress(MonsterData mon) {
        MonsterData data = mon as MonsterData;
        string healthStr = MyUtil.GetShortNumberString((int)data.health);
        string maxHealthStr = MyUtil.GetShortNumberString((int)data.max_health);
        instance.BossProgressBar.InitProgress((float)(int)(data.health) / (float)(int)(data.max_health), healthStr + "/" + maxHealthStr);
        instance.LevelProgressBar.gameObject.SetActive(false);
    }

    #endregion
    public static void SetLevelBarInBattle(bool in_battle) {
        instance.LevelProgressBar.InitInBattle(in_battle);
    }
    /// <summary>
    /// Runs in two phases. Over time seconds, each widget moves from its start pose to its end pose
    /// and its alpha goes to endAlpha. When the main text's movement finishes, all widgets wait
    /// middleDelay and fade to 0 over time / 2, and OnMessageShowed fires when the main text's fade
    /// ends. For example, time 1 gives a 1 s rise, a 0.7 s hold and a 0.5 s fade, with the callback
    /// at about 2.2 s. An empty descr_text leaves the description disabled and untweened.
    /// </summary>
    public void ShowBattleMessage(string message, float time, float startAlpha = 0f, float endAlpha = 0.5f, EaseType ease = EaseType.Linear, float endSizeModifier = 1f, Common.VoidDelegate OnMessageShowed = null, float middleDelay = 0.7f, string descr_text = "", float descrSizeMult = 1, string extra_message = "", bool hasBlood = false) {

        bool hasDescr = descr_text != string.Empty;

        BattleMessage_TF.text = message;
        BattleMessage_TF.transform.position = START_POS;
        BattleMessage_TF.transform.localScale = START_SIZE;
        BattleMessage_TF.alpha = startAlpha;

        // The blood sprite starts at half width and grows to full width with EaseOutQuad. It is
        // disabled unless hasBlood is true, even though its alpha is still tweened.
        BattleMessageBlood.transform.localScale = new Vector3(battleMessageBloodSize.x / 2, battleMessageBloodSize.y, battleMessageBloodSize.z);
        BattleMessageBlood.alpha = 0;

        BattleSecondMessage_TF.text = extra_message;
        // The main text's scale was just set to 100, so the second line sits 100 - 20 = 80 units
        // below the main text, at 0.8 of its size.
        BattleSecondMessage_TF.transform.position = START_POS - new Vector3(0, BattleMessage_TF.transform.localScale.y - 20, 0);
        BattleSecondMessage_TF.transform.localScale = START_SIZE * 0.8f;
        BattleSecondMessage_TF.alpha = startAlpha;

        BattleDescr_TF.text = descr_text;
        BattleDescr_TF.transform.position = START_POS + DESCR_POS_SHIFT;
        BattleDescr_TF.transform.localScale = DESCR_START_SCALE;
        BattleDescr_TF.alpha = startAlpha;


        // Built before the tweens start and attached only to the main text's movement tween, so
        // the fade-out starts once the rise completes.
        TweenDelegate.TweenCallback outCallbak = delegate {
            TweenDelegate.TweenCallback inCallback = delegate {
                if (OnMessageShowed != null)
                    OnMessageShowed();
            };
            HOTween.To(BattleSecondMessage_TF, time / 2, new TweenParms().Prop("alpha", 0f).Ease(ease).Delay(middleDelay));
            HOTween.To(BattleMessage_TF, time / 2, new TweenParms().Prop("alpha", 0f).Ease(ease).Delay(middleDelay).OnComplete(inCallback));

            HOTween.To(BattleMessageBlood, time / 2, new TweenParms().Prop("alpha", 0f).Ease(ease).Delay(middleDelay));

            if (hasDescr)
                HOTween.To(BattleDescr_TF, time / 2, new TweenParms().Prop("alpha", 0f).Ease(ease).Delay(middleDelay));
        };

        BattleMessageBlood.enabled = hasBlood;
        BattleMessage_TF.enabled = true;
        BattleSecondMessage_TF.enabled = true;
        BattleDescr_TF.enabled = hasDescr;

        // localScale.y is still 100 when this line runs, because tweens apply only on later
        // updates. The second line therefore ends at END_POS minus 80, which is (0, -60, -4.5).
        HOTween.To(BattleSecondMessage_TF.transform, time, new TweenParms().Prop("position", END_POS - new Vector3(0, BattleMessage_TF.transform.localScale.y - 20, 0)).Prop("localScale", END_SIZE * endSizeModifier * 0.8f).Ease(ease));
        HOTween.To(BattleSecondMessage_TF, time, new TweenParms().Prop("alpha", endAlpha).Ease(ease));

        HOTween.To(BattleMessage_TF.transform, time, new TweenParms().Prop("position", END_POS).Prop("localScale", END_SIZE * endSizeModifier).Ease(ease).OnComplete(outCallbak));
        HOTween.To(BattleMessage_TF, time, new TweenParms().Prop("alpha", endAlpha).Ease(ease));

        HOTween.To(BattleMessageBlood, time, new TweenParms().Prop("alpha", endAlpha).Ease(ease));
        HOTween.To(BattleMessageBlood.transform, time, new TweenParms().Prop("localScale", battleMessageBloodSize).Ease(EaseType.EaseOutQuad));

        if (hasDescr) {
            HOTween.To(BattleDescr_TF.transform, time, new TweenParms().Prop("position", END_POS + DESCR_POS_SHIFT).Prop("localScale", DESCR_END_SCALE * endSizeModifier * descrSizeMult).Ease(ease));
            HOTween.To(BattleDescr_TF, time, new TweenParms().Prop("alpha", endAlpha).Ease(ease));
        }
    }

    /// <summary>
    /// The glory and crown counters are always hidden. PvP hides energy and resets the counter
    /// texts to "+0". The gold, captured and chest widgets are hidden in PvP and on guild raid boss
    /// levels.
    /// </summary>
    public void topPanelToPVPState(bool state) {
        bool isGuildRaidBossLevel = UserDataStorage.currentLevel != null && UserDataStorage.InGuildRaidBossLevel;
        Glory.SetActive(false);
        Crown.SetActive(false);
        EnergyGO.SetActive(!state);
        goldBag.SetActive(!state && !isGuildRaidBossLevel);
        monstersCaptured.SetActive(!state && !isGuildRaidBossLevel);
        rewardChests.SetActive(!state && !isGuildRaidBossLevel);
        if (state) {
            GloryCount.text = "+" + 0;
            CrownCount.text = "+" + 0;
        }
    }

    #region show/hide
    /// <summary>
    /// The tween can finish after the window has closed, so the callback checks that the window is
    /// still shown before it turns top-panel depth off.
    /// </summary>
    public void hideBattleFade(float time = 0.5f) {
        TweenDelegate.TweenCallback OnCompleteCallback = delegate {
            if (WindowScriptCore<BattlefieldWindow>.IsInstantiatedAndShown()) {
                TopPanel.instance.depthEnabled(false);
            }
        };

        HOTween.To(battle_fade, time, new TweenParms().Prop("alpha", 0).OnComplete(OnCompleteCallback));
    }
    /// <summary>
    /// Completes any running tweens on each message widget and on the fade, then forces every
    /// message alpha to 0. The message is hidden wherever the tweens ended, and the contract
    /// indicators finish their activation tweens.
    /// </summary>
    public void hideBattleMessage() {
        HOTween.Complete(battle_fade);

        HOTween.Complete(BattleDescr_TF);
        HOTween.Complete(BattleDescr_TF.transform);

        HOTween.Complete(BattleMessage_TF);
        HOTween.Complete(BattleMessage_TF.transform);

        HOTween.Complete(BattleSecondMessage_TF);
        HOTween.Complete(BattleSecondMessage_TF.transform);

        HOTween.Complete(BattleMessageBlood);
        HOTween.Complete(BattleMessageBlood.transform);

        BattleMessage_TF.alpha = 0f;
        BattleSecondMessage_TF.alpha = 0f;
        BattleDescr_TF.alpha = 0f;
        BattleMessageBlood.alpha = 0f;
        foreach (var item in contractIndicators) {
            item.finishTweenActivation();
        }
    }

    /// <summary>
    /// The chance is a multiplier. For example, 1.25 gives 125 - 100 = 25, which replaces %val% in
    /// the localized text.
    /// </summary>
    public void SetBossBoost(bool visible, float chance) {
        _bossBoostContainer.SetActive(visible);
        _bossBoostDescr.text = Localization.instance.Get ("#boss_boost_onlevel_descr").Replace("%val%",(Mathf.RoundToInt(chance*100-100))+String.Empty);
    }

    /// <summary>
    /// Always hides the boss boost badge first. For example, a chance of 0.15 shows "15%".
    /// </summary>
    public void SetEliteChance(bool visible, float chance = 0f) {
        SetBossBoost(false, 0);
        _eliteChanceContainer.SetActive(visible);
        _eliteChanceDescr.text = Mathf.RoundToInt(chance * 100) + "%";
    }

    public void SetRainbowChance(bool visible, float chance = 0f) {
        _rainbowChanceContainer.SetActive(visible);
        _rainbowChanceDescr.text = Mathf.RoundToInt(chance * 100) + "%";
    }

    /// <summary>
    /// Does nothing unless the window is shown. Each call restarts the bubble cycle and the
    /// low-level arrow timer and hides the arrow. Both timers are armed only while the button is
    /// enabled and no tutorial is showing, and the arrow timer also needs the player's level to be
    /// below LOW_LEVEL_BATTLE_ARROW_LEVEL.
    /// </summary>
    public static void SetMoveButtonEnabled(bool enable, bool has_energy, bool destroyBubbles = true) {

        if (WindowScriptCore<BattlefieldWindow>.IsInstantiatedAndShown()) {
            setMoveButtonIcon(enable);

            instance.bubbleCount = enable && !TutorialListener.HasShownTutorials;
            instance.bubbleTimer = 0;
            if (destroyBubbles) {
                FieldController.instance.DestroyAllBubbles();
            }

            instance.levelTimer = enable && (UserDataStorage.Level < Constants.LOW_LEVEL_BATTLE_ARROW_LEVEL) && !TutorialListener.HasShownTutorials;
            instance.LowLevelArrowTimer = 0;
            instance.SetLowLevelArrow(false);

        }
    }

    /// <summary>
    /// Only a forced disable also hides the battle panel; enabling just sets the flag.
    /// </summary>
    public static void setMoveButtonForPause(bool enable, bool force = false) {
        pauseAllowed = enable;

        if (!enable && force) {
            BattlefieldWindow.instance.SetBattlePanelEnabled(false);
        }
    }

    /// <summary>
    /// Changes colours only. Whether clicks are accepted depends on the collider and on the
    /// registered handler.
    /// </summary>
    void SetMoveButtonUiEnabled(bool _enable) {

        moveButton.target.color = _enable ? Color.white : Color.grey;
        _moveButtonLabel.color = _enable ? Color.white : new Color(0.7f, 0.7f, 0.7f, 0.7f);

    }
    /// <summary>
    /// Any autocomplete mode forces the button off. While it is off, isPauseEnable holds when more
    /// than PAUSE_ACTIVATION_STRIKE_NUM army strikes have happened during a battle phase and
    /// nothing is moving. In multiplayer that pause state keeps the button lit. Players at level 1
    /// or below also get a tutorial trigger for each state.
    /// </summary>
    public static void setMoveButtonIcon(bool enable) {

        if (FieldController.StartedAutoCompleteLevel || FieldController.SoftAutoCompleteLevel) {
            enable = false;
        }
        prevButtonEnable = enable;
        bool isPauseEnable = !enable && (FieldController.instance.armyStrikeCount > Constants.PAUSE_ACTIVATION_STRIKE_NUM) && FieldController.IsBattlePhase && !FieldController.instance.movementModule.isMoving;
        bool isMoveButtonEnable = enable || (isPauseEnable && FieldController.isMultiplayer);
        instance.SetMoveButtonUiEnabled(isMoveButtonEnable);

        if (UserDataStorage.Level <= 1) {
            if (enable || (isPauseEnable && FieldController.isMultiplayer)) {
                if (!TutorialListener.isForwardBlocked) {
                    TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.MOVE_FORWARD_BUTTON_ENABLED);
                } else {
                    TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.MOVE_FORWARD_BUTTON_ENABLED_WITH_BLOCK);
                }
            } else {
                TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.MOVE_FORWARD_BUTTON_DISABLED);
            }
        }
        // For example, with BATTLE_TIP_SHOW_TURNS of 5, the tip is due on turns 0, 5 and 10. In
        // multiplayer it is due only while the buff scale is above 1.
        bool isTipTime = FieldController.TotalTurnsCount % Constants.BATTLE_TIP_SHOW_TURNS == 0;
        if (FieldController.isMultiplayer) {
            isTipTime = FieldController.PvPBuffsScale > 1;
        }
        if (pauseAllowed && enable && isTipTime) {
            BattlefieldWindow.instance.SetBattlePanelEnabled(true);
        }


        // Army tiles are highlighted exactly while the move button is effectively enabled.
        FieldHighlightController.armyTilesHighlihgted = enable;

        if (pauseAllowed && enable) {
            ButtonEventListener.AddFunctionToButton(BattlefieldWindow.instance._pauseContinueButton, BattlefieldWindow.instance.onMoveButtonClick);
        } else {
            ButtonEventListener.RemoveFunctionFromButton(BattlefieldWindow.instance._pauseContinueButton);
        }
    }
    /// <summary>
    /// Instance method, distinct from the static setMoveButtonIcon. It only picks the fight or go
    /// label text.
    /// </summary>
    public void SetMoveButtonIcon(bool inFight) {
        _moveButtonLabel.text = inFight ? Localization.instance.Get("#fight_button_label") : Localization.instance.Get("#fight_button_label_go");
    }
    /// <summary>
    /// Visibility also needs the flags from SetLevelBarProgress. The level bar stays off on guild
    /// raid boss levels, and the cave label stays off in multiplayer.
    /// </summary>
    public void SetProgressVisible(bool visible) {
        BattlefieldWindow.instance.LevelProgressBar.gameObject.SetActive(visible && progressEnabled && (UserDataStorage.currentLevel == null || !UserDataStorage.InGuildRaidBossLevel));
        BattlefieldWindow.instance.caveTF.gameObject.SetActive(visible && caveNameEnabled && !FieldController.isMultiplayer);
    }

    public void SetPauseVisible(bool visible)
    {
        _battlePause.GetComponent<UIPanel>().alpha = visible ? 1 : 0;
    }

    /// <summary>
    /// The first two levels and guild raid boss levels never show the help. When enabling while the
    /// new-enemy window is open, the pause panel is made invisible, and that window is told to
    /// enable the pause when it hides.
    /// </summary>
    public void SetBattlePanelEnabled(bool _enabled) {
        bool _isBossLvl = UserDataStorage.currentLevel.mapLevel == MapLevelDataObscured.FirstLevel || UserDataStorage.currentLevel.mapLevel == MapLevelDataObscured.SecondLevel || UserDataStorage.InGuildRaidBossLevel;
        if (_enabled && !_isBossLvl) {
            _battlePauseElement.ShowHelp(Constants.BATTLE_TIP_STAY_TURNS);
        } else {
            _battlePauseElement.HideHelp();
        }
        if (_enabled)
        {
            SetPauseVisible(!WindowScriptCore<NewEnemyWindow>.IsInstantiatedAndShown());
            WindowScriptCore<NewEnemyWindow>.instance.enablePauseAtHiding = WindowScriptCore<NewEnemyWindow>.IsInstantiatedAndShown();
        }
    }

    /// <summary>
    /// False without a map level, as in PvP. Otherwise back is blocked until the swiping-unlock
    /// level is completed.
    /// </summary>
    private bool TutorLevelBackBlock {
        get {
            if (map_level == null) {
                return false;
            }
            return !UserDataStorage.LevelCompleted(MapLevelDataObscured.LevelSwipingUnlockLevel);
        }
    }
    /// <summary>
    /// Items are never enabled in a multiplayer fight. On the first and second levels they stay
    /// disabled until the second level has been completed. All other single-player levels allow
    /// them.
    /// </summary>
    private bool EnableItemsButton {
        get {
            bool pvData = FieldController.isMultiplayer || WindowScriptCore<TeamPanelWindow>.instance.currentFightState == TeamPanelWindow.FightState.MULTIPLAYER;
            bool blockPvpItemClick = (!FieldController.isMultiplayer) && (map_level == MapLevelDataObscured.FirstLevel);
            bool blockPveItemClick = (!FieldController.isMultiplayer) && (map_level == MapLevelDataObscured.SecondLevel);
            bool secondLevelCompleted = UserDataStorage.LevelCompleted(MapLevelDataObscured.SecondLevel);

            return !pvData && ((!blockPvpItemClick && !blockPveItemClick) || secondLevelCompleted);
        }
    }

    #region buttons
    /// <summary>
    /// The menu button is enabled only when leaving is allowed: in multiplayer, or when no tutorial
    /// back block applies.
    /// </summary>
    public void SetAllButtonsEnabled(bool _enabled) {
        monstersCaptured.GetComponent<BoxCollider>().enabled = _enabled;
        rewardChests.GetComponent<BoxCollider>().enabled = _enabled;
        moveButtonColider.enabled = _enabled;

        bool isPVHimself = FieldController.isMultiplayer || WindowScriptCore<TeamPanelWindow>.instance.currentFightState == TeamPanelWindow.FightState.MULTIPLAYER;
        SetMenuButtonEnabled(_enabled && (isPVHimself || !TutorLevelBackBlock), TutorLevelBackBlock || !isPVHimself);

        itemsButton.GetComponent<BoxCollider>().enabled = enabled;
        SetItemsButtonEnabled(_enabled && EnableItemsButton);
    }

    /// <summary>
    /// Opens the energy purchase window outside battle when energy is below maximum, asking for the
    /// difference. For example, 30 of 50 asks for 20.
    /// </summary>
    private void OnEnergyClick() {
        if (isButtonsBlocked) {
            return;
        }
        if (DescriptionListener.isDescrShown)
            return;
        // True when neither the capture window nor the collect window is shown. The next flag is
        // true when the level-completed window is neither shown nor showing.
        bool captureOrCollectShown = !CaptureInfoWindow.IsInstantiatedAndShown() && !WindowScriptCore<CollectInfoWindow>.IsInstantiatedAndShown();
        bool levelCompleteShown = !LevelCompletedWindow.IsInstantiatedAndShown() && !LevelCompletedWindow.instance.isLevelFinishedShowing;
        if (!FieldController.IsBattlePhase && UserDataStorage.Energy < UserDataStorage.MaxEnergy && levelCompleteShown && !TutorialListener.HasShownTutorials && captureOrCollectShown) {
            EnergyWindow.ShowEnergyWindow(
                (int)(UserDataStorage.MaxEnergy - UserDataStorage.Energy),
                null);
        }
    }
    private void SetItemsButtonEnabled(bool enabled = true) {
        itemsButton.GetComponent<UIImageButton>().isEnabled = enabled;
        itemLabel.color = enabled ? MyUtil.BUTTON_LABEL_BROWN_COLOR : MyUtil.BUTTON_LABEL_DISABLED;
    }
    private void SetMenuButtonEnabled(bool enabled = true, bool grey = true) {
        menuButton.GetComponent<UIImageButton>().isEnabled = enabled;
        menuArrow.color = enabled ? Color.white : new Color(0.592f, 0.592f, 0.8745f);
        menuLabel.color = enabled ? MyUtil.BUTTON_LABEL_BROWN_COLOR : MyUtil.BUTTON_LABEL_DISABLED;
    }

    /// <summary>
    /// Counts item stacks with a positive count, excluding capture items. The count is written to
    /// the badge, but the badge and its text are then always hidden.
    /// </summary>
    public void updateItem() {

        itemCount = UserDataStorage.AllUserItems.FindAll(obj => (obj.count > 0) && !(obj.Type == ItemData.ItemType.CAPTURE)).Count;

        _itemsCountTF.text = itemCount + string.Empty;

        _itemsCountBG.SetActive(false);
        _itemsCountTF.gameObject.SetActive(false);
            
        if (BattleItemsController.instance != null) {
            BattleItemsController.instance.UpdateBattleItems();
        }
    }
    /// <summary>
    /// Sums chests, premium chests, recipes and sets. For example, 2 + 1 + 0 + 1 shows 4.
    /// </summary>
    public static void UpdateRewardCount() {
        int reward_count = CollectInfoWindow.chests.Count + CollectInfoWindow.premiumChests.Count + CollectInfoWindow.recipes.Count + CollectInfoWindow.sets.Count;
        instance.SetRewardCount(reward_count);
    }
    /// <summary>
    /// A count of zero hides the number and its background and dims the icon.
    /// onCollectedChestsClicked relies on the label's enabled flag as "has rewards".
    /// </summary>
    private void SetRewardCount(int reward_count) {
        chestsCount_TF.text = string.Empty + reward_count;
        chestsCount_BG.enabled = chestsCount_TF.enabled = reward_count > 0;

        chestsImage.color = reward_count > 0 ? EnableColor : unEnableColor;
    }
    /// <summary>
    /// Only living captured monsters are counted.
    /// </summary>
    public static void UpdateCapturedCount() {
        int captured_count = CaptureInfoWindow.capturedMonsters.FindAll(x => !x.isDead).Count;
        instance.SetCapturedCount(captured_count);
    }

    /// <summary>
    /// A count of zero hides the number and dims the icon. onCapturedMonstersClick uses the label's
    /// enabled flag to decide whether there is anything to show.
    /// </summary>
    void SetCapturedCount(int captured_count) {
        capturedCount_TF.text = string.Empty + captured_count;
        capturedCount_TF.enabled = capturedCount_BG.enabled = captured_count > 0;
        ImageButton_Img.color = captured_count > 0 ? EnableColor : unEnableColor;
    }

    #region AutoComplete
    /// <summary>
    /// The button is set to its running state, which offers pause, whatever auto_complete is.
    /// </summary>
    public void SetAutoCompleteMode(bool auto_complete) {
        SetAutoCompleteUiActive(auto_complete,true);
        AutoComplete_TF.text = Localization.instance.Get("#autocomplete_battle_text");

        SetAutoCompleteButtonState(true);
    }

    /// <summary>
    /// Active mode hides the battle items and turns the move icon off. When affect_move_button is
    /// true, the move button and the autocomplete button swap places, and the soft autocomplete
    /// button appears only in inactive mode once its unlock level has been completed. Pause and
    /// resume pass false so that the buttons stay as they are. Soft autocomplete is always switched
    /// off.
    /// </summary>
    void SetAutoCompleteUiActive(bool _active, bool affect_move_button) {
        AutoComplete_TF.gameObject.SetActive(_active);
    

        BattleItemsController.SetBattleItemsActive(!_active);
        setMoveButtonIcon(!_active);

        if (affect_move_button) {
            moveButton.gameObject.SetActive(!_active);
            AutoCompleteButton.gameObject.SetActive(_active);
            
            bool isNeedSoftautocomplete = !_active && UserDataStorage.LevelCompleted(MapLevelDataObscured.SOFT_AUTOCOMPLETE_UNLOCK_LEVEL);
            SoftAutoCompleteButton.gameObject.SetActive(isNeedSoftautocomplete);
        }
        SetSoftAutoComplete(false);

        bool setArrow = !TutorialListener.HasShownTutorials && !_active && !FieldController.StartedAutoCompleteLevel;
        SetLowLevelArrow(setArrow);
    }

    /// <summary>
    /// Even an explicit request is refused while an autocomplete level is running.
    /// </summary>
    private void SetLowLevelArrow(bool _active) {
        LowLevelArrow.SetActive(_active && !FieldController.StartedAutoCompleteLevel);
    }
    #endregion
    #endregion

    #region delegates
    /// <summary>
    /// The order matters. The widgets are reset before base.Show, the field is built for the
    /// current fight state, and the counters and progress markers are filled after the field
    /// exists.
    /// </summary>
    public override void Show() {
        goldCount.text = "0";
        TopPanel.instance.ResourcesChanged();

        TopPanel.instance.hide(0f);
        TopPanel.instance.depthEnabled(true);
        PvP_Container.gameObject.SetActive(FieldController.isMultiplayer);
        battle_fade.alpha = 0.5f;

        foreach (var item in contractIndicators) {
            item.setHided();
        }

        UpdateTurnCount();

        goldCount.text = "0";
        base.Show();

        SetItemsButtonEnabled(EnableItemsButton);
            

        if (WindowScriptCore<TeamPanelWindow>.instance.currentFightState == TeamPanelWindow.FightState.SINGLEPLAYER) {
            FieldController.InitBattlefield(map_level);
        } else if (WindowScriptCore<TeamPanelWindow>.instance.currentFightState == TeamPanelWindow.FightState.MULTIPLAYER) {
            if (PvPWindow.instance.curState == PvPWindow.PvpState.PVP) {
                FieldController.InitMultiplayerBattlefield(enemy);
            } else if (PvPWindow.instance.curState == PvPWindow.PvpState.PVE) {
                FieldController.InitBattlefield(map_level);
            }
        }

        updateEnergyState();
        UpdateRewardCount();
        UpdateCapturedCount();

        BattlefieldWindow.SetLevelBarInBattle(false);

        BattleItemsController.BroadcastBattlefieldWindowShowed();

        if (BattleItemsController.instance != null) {
            BattleItemsController.instance.SetBattleItemsEnabled(true);
        }

        if (WindowScriptCore<TeamPanelWindow>.instance.currentFightState == TeamPanelWindow.FightState.MULTIPLAYER) {
            LevelProgressBar.InitCaves(new List<float>());
        } else {

            LevelInfoData info = LevelInfoDataHelper.GetLevelInfoData(map_level);
            Dictionary<int, int> doors = info.GetDoorsOnLevel();
            List<float> doorPositions = new List<float>();
            // Each marker row becomes a fraction of the main length minus 3. For example, a length
            // of 53 puts a door at row 25 at 0.5. The same scaling is used for camps and stages.
            foreach (var door in doors.Keys) {
                doorPositions.Add((float)door / (FieldCreator.instance.getLevelMainLength() - 3));
            }
            LevelProgressBar.InitCaves(doorPositions);

            List<int> camps = info.GetCampsOnLevel();
            List<float> campPositions = new List<float>();
            foreach (int camp in camps) {
                campPositions.Add((float)camp / (FieldCreator.instance.getLevelMainLength() - 3));
            }
            LevelProgressBar.InitCamps(campPositions);

            List<int> stages = info.GetUnicStagesOnLevel();
            List<float> stagesPositions = new List<float>();
            foreach (int stage in stages) {
                stagesPositions.Add((float)stage / (FieldCreator.instance.getLevelMainLength() - 3));
            }
            LevelProgressBar.InitStages(stagesPositions);
        }
        SetAllButtonsEnabled(true);
        BattleItemsController.BroadcastLevelStarted();
        updateItem();

        JalviRo.LogTimeString("onPlayButtonClick End");

        // Gold is hidden in multiplayer and on the first level.
        goldBag.SetActive(!FieldController.isMultiplayer && (UserDataStorage.currentLevel.mapLevel != MapLevelDataObscured.FirstLevel));


        if (!LevelCompletedWindow.IsInstantiated()) {
            Common.VoidDelegate delegateInitDefeatWindow = delegate() {
                LevelCompletedWindow.LoadWindow();
            };
            // The defeat and completion window is loaded through Initializer.WaitForProcedure with
            // a value of 10, and only if it does not exist yet.
            Initializer.WaitForProcedure(10, delegateInitDefeatWindow);
        }
        topPanelToPVPState(FieldController.isMultiplayer);

        // The first two levels and multiplayer always start with autocomplete off.
        if (UserDataStorage.currentLevel.mapLevel == MapLevelDataObscured.FirstLevel || UserDataStorage.currentLevel.mapLevel == MapLevelDataObscured.SecondLevel || FieldController.isMultiplayer) {
            FieldController.SetAutoCompeteLevel(false, true);
        }
    }
    /// <summary>
    /// Brings back the top panel that Show hid.
    /// </summary>
    public override void Hide() {
        TopPanel.instance.show(0f);
        base.Hide();
    }
    /// <summary>
    /// Pauses the field and asks for confirmation. Cancel closes the dialogs and unpauses, and
    /// confirm leaves the battle.
    /// </summary>
    void onMenuButtonClick() {
        if (WindowScriptCore<FriendWarlordWindow>.IsInstantiatedAndShown()) {
            return;
        }
        if (isButtonsBlocked) {
            return;
        }
        if (CaptureInfoWindow.IsInstantiatedAndShown() || FieldController.LevelEnded || WindowScriptCore<FriendWarlordWindow>.IsInstantiatedAndShown()) {
            return;
        }
        if (NewEnemyWindow.IsInstantiatedAndShown()) {
            WindowScriptCore<NewEnemyWindow>.instance.HideNewMonster();
        }
        // Captured at click time, so the refund check uses the rows completed when the player
        // pressed the button.
        int CompletedRows = FieldController.instance.completedRows;
        Common.VoidDelegate loseCallback = delegate {
            UserDataSaveModule.ForgetCamp();

            if (!FieldController.isMultiplayer) {
                var levelFullName = UserDataStorage.currentLevel.mapLevel.sector_type + "_" + UserDataStorage.currentLevel.mapLevel.type + "_" + UserDataStorage.currentLevel.mapLevel.sector_id + "_" + UserDataStorage.currentLevel.mapLevel.location_id + "_" + UserDataStorage.currentLevel.mapLevel.level_id;
                GA.API.Design.NewEvent(string.Format("LevelLeave:{0}", levelFullName));
            }

            FieldController.LeaveBattlefield();
            SoundManager.ChangeTweenMusic("mus_menu");

        };
        Common.VoidDelegate cacelCallback = delegate {
            WindowManager.HideWindow(DefeatConfirmationWindow.NAME, true);
            WindowManager.HideWindow(PvPLeaveWindow.NAME, true);
            if (!FieldController.instance.swipePaused) {
                FieldController.instance.Unpause();
            }
        };
        // A swipe pause already in progress is left alone. The cancel callback makes the same
        // check, so it only unpauses when the field was not swipe-paused.
        if (!FieldController.instance.swipePaused) {
            FieldController.instance.Pause(false);
        }
        if (FieldController.isMultiplayer) {
            PvPLeaveWindow.instance.showDefeat(cacelCallback, loseCallback);
        } else {
            // Adding with += appends to the multicast delegate, so the refund runs after the
            // battle is left and the music changes. Energy is refunded only within the first
            // ENERGY_RETURN_ROWS rows, outside guild sectors and guild raid boss levels.
            loseCallback += delegate {
                if (CompletedRows <= Constants.ENERGY_RETURN_ROWS && UserDataStorage.currentLocation != null && UserDataStorage.currentLocation.sector_type != "GuildSector" && !UserDataStorage.currentLevel.mapLevel.IsGuildRaidBossLevel()) {
                    UserDataStorage.Energy += ChooseLevelWindow.instance.getCurrentEnergyCost();
                }
            };
            DefeatConfirmationWindow.instance.showDefeat(cacelCallback, loseCallback);
        }
    }

    /// <summary>
    /// Flips the flag in FieldController, then syncs the button visuals from the new value.
    /// </summary>
    void OnSoftAutoCompleteButtonClick() {
        FieldController.SetSoftAutoCompleteLevel(!FieldController.SoftAutoCompleteLevel);
        SetSoftAutoComplete(FieldController.SoftAutoCompleteLevel);
    }

    /// <summary>
    /// Hover uses the same sprite as normal, so hovering does not show the other state. While soft
    /// autocomplete is on, the move button is greyed and its click handler is removed. Turning it
    /// off registers the handler again.
    /// </summary>
    public void SetSoftAutoComplete(bool soft_auto_complete) {
        string normalSp = soft_auto_complete ? softAutocompletePressed : softAutocompleteNormal;
        string hoverSp = soft_auto_complete ? softAutocompletePressed : softAutocompleteNormal;

        SoftAutoCompleteButton.normalSprite = normalSp;
        SoftAutoCompleteButton.hoverSprite = hoverSp;

        SoftAutoCompleteButton.target.spriteName = soft_auto_complete ? softAutocompletePressed : softAutocompleteNormal;

        SetMoveButtonUiEnabled(!soft_auto_complete);

        if (soft_auto_complete) {
            ButtonEventListener.RemoveFunctionFromButton(moveButton.gameObject);
        } else {
            ButtonEventListener.AddFunctionToButton(moveButton.gameObject, onMoveButtonClick);
        }
    }

    /// <summary>
    /// Besides the listed states, it also refuses while the new-enemy window is shown or moving is
    /// blocked after a boss death.
    /// </summary>
    void onMoveButtonClick() {

        if (WindowScriptCore<FriendWarlordWindow>.IsInstantiatedAndShown()) {
            return;
        }
        if (FieldController.instance.movementModule.isTeleporting ||
            TutorialListener.isForwardBlocked ||
            FieldController.instance.movementModule.isMoving ||
            FieldController.LevelEnded || isButtonsBlocked || FieldController.LightningIsStriking) {
            return;
        }
        if (!FieldController.instance.CanMoveAfterBossDeath) {
            return;
        }
        if (NewEnemyWindow.IsInstantiatedAndShown()) {
            return;
        }

        timestamp = Time.time;
        Common.VoidDelegate moveForvard = delegate {
            // For example, with 3 energy and a move cost of 2, 3 - 2 = 1 is not below 0, so the
            // move happens. With 1 energy, the window asks for 2 - 1 = 1. In multiplayer, energy
            // is not checked.
            if (UserDataStorage.Energy - FieldController.costPerMove >= 0 || FieldController.isMultiplayer) {
                FieldController.instance.movementModule.TryMove();

            } else if (!FieldController.JustWonLevel)
                EnergyWindow.ShowEnergyWindow(
                            (int)(FieldController.costPerMove - UserDataStorage.Energy), null
                            );
        };

        // Outside battle and pause, the move runs at once.
        if (!FieldController.IsBattlePhase && !FieldController.JustWonLevel && !FieldController.instance.Paused) {
            moveForvard();
            _battlePauseElement.ForwardClicked();
        } else if (pauseAllowed && FieldController.instance.swipePaused) {
            FieldController.instance.onUnpauseBattleEnd = moveForvard;
            if (FieldController.instance.Paused) {
                _battlePauseElement.ForwardClicked();
            }
            FieldController.instance.Unpause();

            TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.BATTLE_UNSET_FOR_PAUSE);
        }
    }

    /// <summary>
    /// Pausing flips the button to resume and restores the normal battle UI without swapping the
    /// buttons. Resume reverses this.
    /// </summary>
    void OnPauseAutoComplete() {
        SetAutoCompleteButtonState(false);
        SetAutoCompleteUiActive(false, false);
        FieldController.PauseAutoCompleteLevel(true);
    }

    void OnResumeAutoComplete() {
        SetAutoCompleteButtonState(true);
        SetAutoCompleteUiActive(true, false);

        FieldController.PauseAutoCompleteLevel(false);
    }

    /// <summary>
    /// Running autocomplete shows a red pause button, and paused autocomplete shows a green resume
    /// button. Each click handler calls the opposite action.
    /// </summary>
    void SetAutoCompleteButtonState(bool auto_complete) {
        Common.VoidDelegate OnAutoComplete = null;
        if (auto_complete) {
            OnAutoComplete = delegate {
                OnPauseAutoComplete();
            };
        } else {
            OnAutoComplete = delegate {
                OnResumeAutoComplete();
            };
        }

        string label = auto_complete ? "#pause_auto_complete" : "#resume_auto_complete";
        UIButtonType buttonType = auto_complete ? UIButtonType.RED : UIButtonType.GREEN;
        MyUtil.SetUIButtonSprite(buttonType, AutoCompleteButton);
        AutoCompleteLabel.text = Localization.instance.Get(label);


        ButtonEventListener.AddFunctionToButton(AutoCompleteButton.gameObject, OnAutoComplete);
    }

    /// <summary>
    /// Does nothing while the army is already moving. Otherwise it goes through the same checks as
    /// a player click.
    /// </summary>
    public static void AutoMoveForward() {
        if (!FieldController.instance.movementModule.isMoving) {
            instance.onMoveButtonClick();
        }
    }

    /// <summary>
    /// Fades out the screen, then opens the shop on its items tab.
    /// </summary>
    void onItemsButtonClick() {
        if (isButtonsBlocked) {
            return;
        }
        Common.VoidDelegate OnItemsWindowsShowed = delegate {
            ShopWindow.ShowShop(ShopWindow.State.ITEMS);
        };
        WindowManager.instance.TweenWindowChangeFadeWithDelegate(OnItemsWindowsShowed, 1f, null);
    }

    /// <summary>
    /// Allowed outside battle or while swipe-paused, and only when at least one living capture is
    /// shown and neither info window is open.
    /// </summary>
    void onCapturedMonstersClick() {
        if (isButtonsBlocked || FieldController.AutoCompletingLevel || FieldController.SoftAutoCompleteLevel) {
            return;
        }
        bool captureOrCollectShown = !CaptureInfoWindow.IsInstantiatedAndShown() && !CollectInfoWindow.IsInstantiatedAndShown();
        if (!FieldController.IsBattlePhase || FieldController.instance.swipePaused) {
            if (capturedCount_TF.enabled && captureOrCollectShown) {
                Common.VoidDelegate showCapturedMonstersBlock = delegate {
                    if (NewEnemyWindow.IsInstantiatedAndShown()) {
                        WindowScriptCore<NewEnemyWindow>.instance.HideNewMonster();
                    }
                    CaptureInfoWindow.ShowPreview();
                };
                WindowManager.instance.TweenWindowChangeFadeWithDelegate(showCapturedMonstersBlock, 1f, null);
            }
        }
    }

    /// <summary>
    /// Allowed only outside battle, and only when rewards exist and neither info window is open.
    /// </summary>
    void onCollectedChestsClicked() {
        if (isButtonsBlocked || FieldController.AutoCompletingLevel || FieldController.SoftAutoCompleteLevel) {
            return;
        }
        bool captureOrCollectShown = !CaptureInfoWindow.IsInstantiatedAndShown() && !CollectInfoWindow.IsInstantiatedAndShown();
        if (!FieldController.IsBattlePhase && chestsCount_TF.enabled && captureOrCollectShown) {
            Common.VoidDelegate showRewards = delegate {
                if (NewEnemyWindow.IsInstantiatedAndShown()) {
                    WindowScriptCore<NewEnemyWindow>.instance.HideNewMonster();
                }
                CollectInfoWindow.showCollectedChestsAndScrolls();
            };
            WindowManager.instance.TweenWindowChangeFadeWithDelegate(showRewards, 1f, null);
        }
    }

    /// <summary>
    /// Grows the icon to 1.4 times over 0.2 s and shrinks it back over 0.2 s. The flag ignores
    /// further collects until the bounce ends, so bounces never overlap.
    /// </summary>
    public void OnNewChestCollected() {
        if (chestTweening) {
            return;
        }
        chestTweening = true;

        TweenDelegate.TweenCallback onTweenOut = delegate {
            chestTweening = false;
        };

        TweenDelegate.TweenCallback onTweenIn = delegate {
            HOTween.To(rewardChests.transform, COLLECT_JUMP_TIME, new TweenParms().Prop("localScale", RewardChestScale).OnComplete(onTweenOut));
        };

        HOTween.To(rewardChests.transform, COLLECT_JUMP_TIME, new TweenParms().Prop("localScale", RewardChestScale * 1.4f).OnComplete(onTweenIn));
    }

    /// <summary>
    /// Same bounce and guard as for chests, applied to the captured-monsters widget.
    /// </summary>
    public void OnNewSoulCollected() {
        if (soulTweening) {
            return;
        }
        soulTweening = true;

        TweenDelegate.TweenCallback onTweenOut = delegate {
            soulTweening = false;
        };

        TweenDelegate.TweenCallback onTweenIn = delegate {
            HOTween.To(monstersCaptured.transform, COLLECT_JUMP_TIME, new TweenParms().Prop("localScale", MonsterCapturedScale).OnComplete(onTweenOut));
        };

        HOTween.To(monstersCaptured.transform, COLLECT_JUMP_TIME, new TweenParms().Prop("localScale", MonsterCapturedScale * 1.4f).OnComplete(onTweenIn));
    }


    #endregion

    #endregion

    /// <summary>
    /// Converts the mouse position through the battle camera and tests it against a box centred at
    /// the button position plus the collider centre. For example, a centre of (100, 50) and a size
    /// of (80, 40) accept x from 60 to 140 and y from 30 to 70. The collider's centre and size are
    /// used as world units, without the transform's scale.
    /// </summary>
    public bool MouseHitFight() {
        Vector3 mousePosition = Initializer.Battle_Camera.ScreenToWorldPoint(Input.mousePosition);
        Vector3 pos = moveButton.transform.position + moveButtonColider.center;
        Vector3 size = moveButtonColider.size;
        return mousePosition.x <= (pos.x + size.x / 2) && mousePosition.x >= (pos.x - size.x / 2) && mousePosition.y <= (pos.y + size.y / 2) && mousePosition.y >= (pos.y - size.y / 2);
    }
}
