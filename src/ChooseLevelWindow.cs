/*
 * Runs the level-selection window that sits over the map. For one location it shows up to five
 * stage covers, a difficulty selector, contracts, reward and capture previews, and the bottom
 * Play, Army, Unlock and Auto-complete buttons, and from there it launches a battle. The static
 * ShowChooseLevel stores the location in location_info, whose setter toggles the check and road
 * sprites, then picks the ambush, PvE or normal path before showing the window. Show calls
 * InitMonsterslInfoAndOpenHard, which picks a difficulty through recountCompleteOnHard and
 * setOpenedDiff and ends in SwitchToLevel. SwitchToLevel rebuilds the per-stage UI and finishes
 * with playButtonState, RecountButton and checkNotEvoButtons, so the buttons always reflect the
 * last switch. Play and auto-complete clicks check energy, statues or auto-complete items, deduct
 * them, then call LoadBattlefield, which fades the window out and opens the battle.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Holoville.HOTween.Core;
using Holoville.HOTween;
using static Common;
using System.Xml.Serialization;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;

public class ChooseLevelWindow : WindowScriptCore<ChooseLevelWindow> {
	
	/// <summary>
	/// Base duration for the pulse tweens in ShowTweened and ShowSwordsTweened. Each grow or shrink
	/// leg takes twice this value and the grow starts after five times it, so with 0.07 each leg
	/// lasts 0.14 s after a 0.35 s wait.
	/// </summary>
	protected static float SHOW_IN_TWEEN_TIME = 0.07f;
	
	private static GameObject _RewardPref;
	/// <summary>
	/// The reward icon prefab is loaded from Resources on first use and kept in a static field, so
	/// every window instance shares one loaded asset. CreateReward instantiates it once per icon.
	/// </summary>
	private static GameObject RewardPref{
		get {
			if (_RewardPref == null) {
				_RewardPref = Resources.Load <GameObject> ("Prefabs/ChooseLevelReward");
			}
			return ChooseLevelWindow._RewardPref;
		}
	}
	
    public static bool wasShownAfterLevel = false;
    /// <summary>
    /// Set by playButtonState when the player lacks energy and the Play button turned yellow. The
    /// next playButtonState call turns the button green again and clears this flag, as long as
    /// guild statues suffice.
    /// </summary>
    private bool notEnoughtCost;
    private LocationData _location_info;
    /// <summary>
    /// Assigning a location immediately hides the check and road sprites of the stage covers for
    /// evo locations and shows them otherwise. The value must not be null, because the setter reads
    /// isEvoLocation right away. The first assignment also builds the cached sprite lists from the
    /// covers.
    /// </summary>
    public LocationData location_info {
        get {
            return _location_info;
        }
        set {
            _location_info = value;
            setCheckStates(!_location_info.isEvoLocation);
            setRoadState(!_location_info.isEvoLocation);
        }
    }
    /// <summary>
    /// Holds the location's JustOpenedNewHard value while setOpenedDiff runs, so the difficulty
    /// selector animates only once. It is cleared together with that location flag at the end of
    /// setOpenedDiff.
    /// </summary>
    private bool needAnimate;
    /// <summary>
    /// The stage label's original scale, captured the first time a mastered stage is pulsed in
    /// SwitchToLevel. Vector3.zero means it has not been captured yet. Keeping the first value
    /// makes later pulses settle back to the true size and not to a scale caught mid-tween.
    /// </summary>
    private Vector3 oldScale;

    /// <summary>
    /// True while the shown level can drop monsters in a regular (non-event, non-guild) sector. It
    /// is set in SwitchToLevel and polled by Update to refresh the elite-chance text once the
    /// reduction timeout passes.
    /// </summary>
    private bool shouldCountReduction;
    /// <summary>
    /// Original scale of a contract description label, captured once in StartFight before its first
    /// pulse. It works like oldScale and uses Vector3.zero as "not yet captured".
    /// </summary>
    private Vector3 oldContractSize;
    /// <summary>
    /// Guild data for the shown level. SwitchToLevel assigns it only when the location is a
    /// GuildSector and sets it to null otherwise. Guild branches elsewhere dereference it without a
    /// null check, so they depend on that assignment having run first.
    /// </summary>
    private GuildSectorData guildData;
    /// <summary>
    /// Level info of the level last passed to SwitchToLevel. updateRecomendRank,
    /// UpdateCanCaptureText and FixedUpdate read it, so it is stale until the first switch.
    /// </summary>
    private LevelInfoData curLevelInfo;


    /// <summary>
    /// Gate for onPlayButtonClick, OnAutoCompleteClick and StartFight: while it is true, those
    /// handlers start nothing. It starts true and is cleared only by playButtonState when statues
    /// suffice. It is set again whenever the selected contract is not possible.
    /// </summary>
    private bool contractNotGood = true;

    /// <summary>
    /// Scale factor for the swords pulse. ShowSwordsTweened multiplies only x and y, so a 1×1×1
    /// sprite grows to 1.3×1.3×1.
    /// </summary>
    private static Vector3 CHOSEN_SCALE = new Vector3(1.3f, 1.3f, 1f);
    private static Color NORMAL_COLOR = new Color(1f, 1f, 1f);
    /// <summary>
    /// Half-grey tint that setMonsterBlackColor applies to the stand and suit of stages after a
    /// given index.
    /// </summary>
    private static Color BLACK_COLOR = new Color(0.5f, 0.5f, 0.5f);
    /// <summary>
    /// Set just before leaving for the army view. On the next Show, the stage and difficulty
    /// re-initialisation is skipped, only playButtonState runs, and the flag is reset.
    /// </summary>
    public static bool fromArmy = false;
    /// <summary>
    /// Cap on how many reward icons SwitchToLevel lays out in the level rewards row; any extra
    /// rewards are dropped from the display.
    /// </summary>
    private static int maxCompleteLevelRewards = 4;
    /// <summary>
    /// Original swords sprite scale, captured on the first ShowSwordsTweened call. Vector3.zero
    /// means not yet captured.
    /// </summary>
    private Vector3 swordsScale = Vector3.zero;

    private bool has_not_usable;
    /// <summary>
    /// When true, a guild level counts as fully completed in SetBottomButtonsState and
    /// InitCompletedTimesGuildRewards, whatever the real completion count is.
    /// </summary>
    public bool allCompletedFake;

    public GameObject _SlideCollider;
    /// <summary>
    /// Like every lazy property below, this looks up a child by hierarchy path on first access and
    /// caches it. The child must exist at that exact path, or Find returns null and the .gameObject
    /// or GetComponent access throws.
    /// </summary>
    public GameObject SlideCollider {
        get {
            if (_SlideCollider == null) {
                _SlideCollider = transform.Find("Middle/ChooseLevelColider").gameObject;
            }
            return _SlideCollider;
        }
    }

    private GameObject _CanCaptureEvo;
    private GameObject CanCaptureEvo {
        get {
            if (_CanCaptureEvo == null) {
                _CanCaptureEvo = transform.Find("Middle/CanCaptureEvo").gameObject;
            }
            return _CanCaptureEvo;
        }
    }

    private GameObject _GoldMine;
    private GameObject GoldMine {
        get {
            if (_GoldMine == null) {
                _GoldMine = transform.Find("Middle/GoldMine").gameObject;
            }
            return _GoldMine;
        }
    }

    private UILabel _GoldMineCount;
    private UILabel GoldMineCount {
        get {
            if (_GoldMineCount == null) {
                _GoldMineCount = GoldMine.transform.Find("GoldCount").GetComponent <UILabel> ();
            }
            return _GoldMineCount;
        }
    }

    private UILabel _GoldMineLable;
    private UILabel GoldMineLable {
        get {
            if (_GoldMineLable == null) {
                _GoldMineLable = GoldMine.transform.Find("Label").GetComponent <UILabel> ();
            }
            return _GoldMineLable;
        }
    }
    
    private Slider _slider;
    /// <summary>
    /// Slider on the window itself. The handlers that leave the window clear its mouseDown first,
    /// and Show activates it after a delay.
    /// </summary>
    public Slider slider {
        get {
            if (_slider == null) {
                _slider = transform.GetComponent <Slider> ();
            }
            return _slider;
        }
    }

    private GameObject _LeftArrow;

    private GameObject LeftArrow {
        get {
            if (_LeftArrow == null) {
                _LeftArrow = transform.Find("Left/ArrowLeft").gameObject;
            }
            return _LeftArrow;
        }
    }

    private GameObject _RightArrow;

    private GameObject RightArrow {
        get {
            if (_RightArrow == null) {
                _RightArrow = transform.Find("Right/ArrowRight").gameObject;
            }
            return _RightArrow;
        }
    }

    private Transform _GuildRewardsContainer;

    private Transform GuildRewardsContainer {
        get {
            if (_GuildRewardsContainer == null) {
                // The guild rewards container sits under the CanCapture object, so it is visible
                // only while CanCapture is active, whatever its own active flag says.
                _GuildRewardsContainer = CanCapture.transform.Find("GuildRewards");
            }
            return _GuildRewardsContainer;
        }
    }

    private Transform _GuildCompletedCountContainer;

    private Transform GuildCompletedCountContainer {
        get {
            if (_GuildCompletedCountContainer == null) {
                _GuildCompletedCountContainer = transform.Find("Middle/GuildCompletedCountContainer");
            }
            return _GuildCompletedCountContainer;
        }
    }

    private Transform _GuildCompletedCountRewardsContainer;

    private Transform GuildCompletedCountRewardsContainer {
        get {
            if (_GuildCompletedCountRewardsContainer == null) {
                _GuildCompletedCountRewardsContainer = GuildCompletedCountContainer.Find("GuildCompletedCountRewardsContainer");
            }
            return _GuildCompletedCountRewardsContainer;
        }
    }

    private UILabel _GuildSectorCompleted_TF;
    private UILabel GuildSectorCompleted_TF {
        get {
            if (_GuildSectorCompleted_TF == null) {
                _GuildSectorCompleted_TF = GuildCompletedCountContainer.Find("GuildSectorCompleted_TF").GetComponent <UILabel> ();
            }
            return _GuildSectorCompleted_TF;
        }
    }

    private UILabel _GuildSectorLocked_TF;
    private UILabel GuildSectorLocked_TF {
        get {
            if (_GuildSectorLocked_TF == null) {
                _GuildSectorLocked_TF = GuildCompletedCountContainer.Find("GuildSectorLocked_TF").GetComponent <UILabel> ();
            }
            return _GuildSectorLocked_TF;
        }
    }

    private UILabel _GuildSectorInfo_TF;
    private UILabel GuildSectorInfo_TF {
        get {
            if (_GuildSectorInfo_TF == null) {
                _GuildSectorInfo_TF = GuildCompletedCountContainer.Find("GuildSectorInfo_TF").GetComponent <UILabel> ();
            }
            return _GuildSectorInfo_TF;
        }
    }


    private GameObject _CanCapture;

    private GameObject CanCapture {
        get {
            if (_CanCapture == null) {
                _CanCapture = transform.Find("Middle/CanCapture").gameObject;
            }
            return _CanCapture;
        }
    }

    private UILabel _CanCaptureDescr;

    private UILabel CanCaptureDescr {
        get {
            if (_CanCaptureDescr == null) {
                _CanCaptureDescr = CanCapture.transform.Find("Label").GetComponent <UILabel> ();
            }
            return _CanCaptureDescr;
        }
    }

    private UILabel _CanCaptureElite;

    private UILabel CanCaptureElite {
        get {
            if (_CanCaptureElite == null) {
                _CanCaptureElite = CanCapture.transform.Find("LabelElit").GetComponent <UILabel> ();
            }
            return _CanCaptureElite;
        }
    }

    private TimeDescritionShower _CanCaptureEliteDescr;
    /// <summary>
    /// The same LabelElit object as CanCaptureElite, read as its timed tip component. Its enabled
    /// flag mirrors shouldCountReduction and is one of the conditions for sending elite chances to
    /// the battlefield window.
    /// </summary>
    private TimeDescritionShower CanCaptureEliteDescr {
        get {
            if (_CanCaptureEliteDescr == null) {
                _CanCaptureEliteDescr = CanCapture.transform.Find("LabelElit").GetComponent <TimeDescritionShower> ();
            }
            return _CanCaptureEliteDescr;
        }
    }

    private GameObject _ShowLevelRewards;

    private GameObject ShowLevelRewards {
        get {
            if (_ShowLevelRewards == null) {
                _ShowLevelRewards = transform.Find("Middle/ShowLevelRewards").gameObject;
            }
            return _ShowLevelRewards;
        }
    }

    private GameObject _GuildBuyButton;

    private GameObject GuildBuyButton {
        get {
            if (_GuildBuyButton == null) {
                _GuildBuyButton = ShowGuildRules.transform.Find("BuyButton").gameObject;
            }
            return _GuildBuyButton;
        }
    }

    private UILabel _GuildRuleDescr;

    private UILabel GuildRuleDescr {
        get {
            if (_GuildRuleDescr == null) {
                _GuildRuleDescr = ShowGuildRules.transform.Find("GuildRuleDescr").GetComponent <UILabel> ();
            }
            return _GuildRuleDescr;
        }
    }

    private UISprite _GuildBuyIcon;

    private UISprite GuildBuyIcon {
        get {
            if (_GuildBuyIcon == null) {
                _GuildBuyIcon = GuildBuyButton.transform.Find("Icon").GetComponent <UISprite> ();
            }
            return _GuildBuyIcon;
        }
    }

    private GameObject _ShowGuildRules;

    private GameObject ShowGuildRules {
        get {
            if (_ShowGuildRules == null) {
                _ShowGuildRules = transform.Find("Middle/ShowGuildRules").gameObject;
            }
            return _ShowGuildRules;
        }
    }

    private DifficultyItemsController _DifItemsController;

    /// <summary>
    /// Main difficulty selector. Its currentType drives every cost, multiplier, title and
    /// completion lookup in this class, and its lock state comes from hard_to_unlock.
    /// </summary>
    public DifficultyItemsController DifItemsController {
        get {
            if (_DifItemsController == null) {
                _DifItemsController = transform.Find("Middle/HardContainer").GetComponent <DifficultyItemsController> ();
            }
            return _DifItemsController;
        }
    }

    private DifficultyItemsController _DiffEvoController;

    /// <summary>
    /// Second difficulty selector. Show activates it only for evo locations, where SwitchToLevel
    /// sets its evo state from the main controller's fakeType.
    /// </summary>
    public DifficultyItemsController DiffEvoController {
        get {
            if (_DiffEvoController == null) {
                _DiffEvoController = transform.Find("Middle/HardEvo").GetComponent <DifficultyItemsController> ();
            }
            return _DiffEvoController;
        }
    }

    private GameObject _closeButton;

    private GameObject closeButton {
        get {
            if (_closeButton == null) {
                _closeButton = transform.Find("TopRight/CloseBtn").gameObject;
            }
            return _closeButton;
        }
    }

    private UIGrid _BottomButtonsGrid;

    private UIGrid BottomButtonsGrid {
        get {
            if (_BottomButtonsGrid == null) {
                _BottomButtonsGrid = transform.Find("Bottom").GetComponent <UIGrid> ();
            }
            return _BottomButtonsGrid;
        }
    }

    private UIAnchor _BottomButtonsAnchor;

    private UIAnchor BottomButtonsAnchor {
        get {
            if (_BottomButtonsAnchor == null) {
                _BottomButtonsAnchor = transform.Find("Bottom").GetComponent <UIAnchor> ();
            }
            return _BottomButtonsAnchor;
        }
    }

    /// <summary>
    /// Result of the last playButtonState call. SwitchToLevel reads it before recomputing it, so
    /// moving the map's current level depends on the previously shown level's state.
    /// </summary>
    public bool playEnabled;
    private UIImageButton _playButton;

    private UIImageButton playButton {
        get {
            if (_playButton == null) {
                _playButton = transform.Find("Bottom/PlayButton").GetComponent <UIImageButton> ();
            }
            return _playButton;
        }
    }

    private UIImageButton _UnlockButton;

    /// <summary>
    /// The Unlock button shares onPlayButtonClick. That handler sends locked or mastered event
    /// levels to the buying window before any battle logic runs.
    /// </summary>
    private UIImageButton UnlockButton {
        get {
            if (_UnlockButton == null) {
                _UnlockButton = transform.Find("Bottom/UnlockButton").GetComponent <UIImageButton> ();
            }
            return _UnlockButton;
        }
    }

    private UILabel _Unlock_TF;
    private UILabel Unlock_TF {
        get {
            if (_Unlock_TF == null) {
                _Unlock_TF = UnlockButton.transform.Find("Unlock_TF").GetComponent <UILabel> ();
            }
            return _Unlock_TF;
        }
    }

    private UIImageButton _armyButton;

    private UIImageButton armyButton {
        get {
            if (_armyButton == null) {
                _armyButton = transform.Find("Bottom/ArmyButton").GetComponent <UIImageButton> ();
            }
            return _armyButton;
        }
    }

    private UILabel _armyButtonTF;

    private UILabel armyButtonTF {
        get {
            if (_armyButtonTF == null) {
                _armyButtonTF = armyButton.transform.Find("Army_TF").GetComponent <UILabel> ();
            }
            return _armyButtonTF;
        }
    }

    private UISprite _armyCount_BG;
    
    /// <summary>
    /// Badge behind the new-monster count on the Army button. ReCount hides it together with the
    /// count label when there are no new monsters.
    /// </summary>
    private UISprite armyCount_BG {
        get {
            if (_armyCount_BG == null) {
                _armyCount_BG = armyButton.transform.Find("Pimp").GetComponent <UISprite> ();
            }
            return _armyCount_BG;
        }
    }

    private UILabel _armyCount_TF;

    private UILabel armyCount_TF {
        get {
            if (_armyCount_TF == null) {
                _armyCount_TF = armyButton.transform.Find("Pimp_TF").GetComponent <UILabel> ();
            }
            return _armyCount_TF;
        }
    }

    private UILabel _playButtonTF;

    private UILabel playButtonTF {
        get {
            if (_playButtonTF == null) {
                _playButtonTF = playButton.transform.Find("Play_TF").GetComponent <UILabel> ();
            }
            return _playButtonTF;
        }
    }

    private UIImageButton _AutoCompleteButton;

    private UIImageButton AutoCompleteButton {
        get {
            if (_AutoCompleteButton == null) {
                _AutoCompleteButton = transform.Find("Bottom/AutoCompleteButton").GetComponent <UIImageButton> ();
            }
            return _AutoCompleteButton;
        }
    }

    private UILabel _AutoComplete_TF;

    private UILabel AutoComplete_TF {
        get {
            if (_AutoComplete_TF == null) {
                _AutoComplete_TF = AutoCompleteButton.transform.Find("AutoComplete_TF").GetComponent <UILabel> ();
            }
            return _AutoComplete_TF;
        }
    }

    private UILabel _AutoComplete_current;

    private UILabel AutoComplete_current {
        get {
            if (_AutoComplete_current == null) {
                _AutoComplete_current = AutoCompleteButton.transform.Find("AutoComplete_Current").GetComponent <UILabel> ();
            }
            return _AutoComplete_current;
        }
    }

    private UILabel _Tilte_TF;

    /// <summary>
    /// Title inside the difficulty container. It is written only when the title is not shown in the
    /// top panel instead.
    /// </summary>
    private UILabel Tilte_TF {
        get {
            if (_Tilte_TF == null) {
                _Tilte_TF = transform.Find("Middle/HardContainer/Title_TF").GetComponent <UILabel> ();
            }
            return _Tilte_TF;
        }
    }

    private UILabel _ExtraTilte_TF;

    private UILabel ExtraTilte_TF {
        get {
            if (_ExtraTilte_TF == null) {
                _ExtraTilte_TF = transform.Find("Top/Title_TF").GetComponent <UILabel> ();
            }
            return _ExtraTilte_TF;
        }
    }

    private UILabel _Rewards_TF;
    private UILabel Rewards_TF {
        get {
            if (_Rewards_TF == null) {
                _Rewards_TF = transform.Find("Middle/InformLabels/Rewards_TF").GetComponent <UILabel> ();
            }
            return _Rewards_TF;
        }
    }

    private UILabel _LevelStrong_TF;

    private UILabel LevelStrong_TF {
        get {
            if (_LevelStrong_TF == null) {
                _LevelStrong_TF = transform.Find("Middle/ShowLevelRewards/LevelStrong_TF").GetComponent <UILabel> ();
            }
            return _LevelStrong_TF;
        }
    }

    private UILabel _SecondDescr_Tf;

    private UILabel SecondDescr_Tf {
        get {
            if (_SecondDescr_Tf == null) {
                _SecondDescr_Tf = transform.Find("Middle/InformLabels/LevelSecondDescr_TF").GetComponent <UILabel> ();
            }
            return _SecondDescr_Tf;
        }
    }

    private UILabel _RecomendRankTF;

    private UILabel RecomendRankTF {
        get {
            if (_RecomendRankTF == null) {
                _RecomendRankTF = transform.Find("Middle/InformLabels/RecomendRankTF").GetComponent <UILabel> ();
            }
            return _RecomendRankTF;
        }
    }

    private UILabel _FirstDescr_Tf;

    private UILabel FirstDescr_Tf {
        get {
            if (_FirstDescr_Tf == null) {
                _FirstDescr_Tf = transform.Find("Middle/InformLabels/LevelFirstDescr_TF").GetComponent <UILabel> ();
            }
            return _FirstDescr_Tf;
        }
    }

    private UILabel _RecomendCurRankTF;

    private UILabel RecomendCurRankTF {
        get {
            if (_RecomendCurRankTF == null) {
                _RecomendCurRankTF = transform.Find("Middle/HardContainer/RecomendCurRankTF").GetComponent <UILabel> ();
            }
            return _RecomendCurRankTF;
        }
    }

    private List<ContractDescription> _contractDescriptions;
    /// <summary>
    /// Built once from Contract1 to Contract3. Entry i gets difficulty BRONSE + i, so the list
    /// order is BRONSE, SILVER, GOLD when those enum values are consecutive. Elsewhere the list is
    /// also indexed by the selected difficulty's integer from getIntByHard, so an index serves as
    /// both a contract tier and a difficulty slot.
    /// </summary>
    public List<ContractDescription> contractDescriptions {
        get {
            if (_contractDescriptions == null) {
                _contractDescriptions = new List <ContractDescription> ();
                for (int i = 0; i < 3; i++) {
                    ContractDescription _ref = transform.Find("Middle/Contracts/Contract" + (i + 1)).GetComponent <ContractDescription> ();
                    _contractDescriptions.Add(_ref);
                    // The cast adds i to BRONSE's integer value, so entries 0, 1 and 2 map to the
                    // next three enum members in order.
                    _ref.positionDifficulty = (ContractDescription.ContractDificulty)((int)ContractDescription.ContractDificulty.BRONSE + i);
                }
            }
            return _contractDescriptions;
        }
    }

    public int fakeCurCompletedTimes = 10;

    /// <summary>
    /// Maps a contract tier to its slot. Any value other than the three listed falls back to the
    /// first description.
    /// </summary>
    public ContractDescription GetDescriptionByDifficulty(ContractDescription.ContractDificulty difficulty) {
        switch (difficulty) {
        case ContractDescription.ContractDificulty.BRONSE:
            return contractDescriptions[0];
        case ContractDescription.ContractDificulty.SILVER:
            return contractDescriptions[1];
        case ContractDescription.ContractDificulty.GOLD:
            return contractDescriptions[2];
        }
        return contractDescriptions[0];
    }

    private Transform __monsterCoverContainer;
    private Transform _monsterCoverContainer {
        get {
            if (__monsterCoverContainer == null) {
                __monsterCoverContainer = transform.Find("Middle/LevelMonsters");
            }
            return __monsterCoverContainer;
        }
    }

    private List <Monster> __monsterCovers;
    /// <summary>
    /// Collects LevelMonster_1 up to LevelMonster_N, where N is the container's child count, and
    /// skips names that are not found. The list can therefore be shorter than the child count.
    /// Stage indexes used everywhere else assume the names run without gaps.
    /// </summary>
    private List <Monster> _monsterCovers {
        get {
            if (__monsterCovers == null) {
                __monsterCovers = new List <Monster> ();
                for (int i = 0; i < _monsterCoverContainer.childCount; ++i) {
                    // Looking up by name and not with GetChild(i) keeps the list in stage order
                    // whatever the sibling order is.
                    Transform monsterCoverTransform = _monsterCoverContainer.Find("LevelMonster_" + (i + 1));
                    if (monsterCoverTransform != null) {
                        Monster cover = monsterCoverTransform.GetComponent <Monster> ();
                        __monsterCovers.Add(cover);
                    }
                }
            }
            return __monsterCovers;
        }
    }

    private Transform _CanCatchMonsterContainer;
    private Transform CanCatchMonsterContainer {
        get {
            if (_CanCatchMonsterContainer == null) {
                _CanCatchMonsterContainer = CanCapture.transform.Find("LevelMonsters");
            }
            return _CanCatchMonsterContainer;
        }
    }

    private List <Monster> __CanCatchMonster;
    /// <summary>
    /// Same name-based collection as the stage covers, but for the capture-preview slots under
    /// CanCapture. The path is looked up from CanCapture each time, not from the cached container.
    /// </summary>
    private List <Monster> _CanCatchMonster {
        get {
            if (__CanCatchMonster == null) {
                __CanCatchMonster = new List <Monster> ();
                for (int i = 0; i < CanCatchMonsterContainer.childCount; ++i) {
                    Transform monsterCoverTransform = CanCapture.transform.Find("LevelMonsters/LevelMonster_" + (i + 1));
                    if (monsterCoverTransform != null) {
                        Monster cover = monsterCoverTransform.GetComponent <Monster> ();
                        __CanCatchMonster.Add(cover);
                    }
                }
            }
            return __CanCatchMonster;
        }
    }

    private List <Monster> __CanCatchEvo;
    /// <summary>
    /// Capture-preview slots for evo locations. The LevelMonsters child is looked up again on every
    /// loop test, and only covers that exist by name are added.
    /// </summary>
    private List <Monster> _CanCatchEvo {
        get {
            if (__CanCatchEvo == null) {
                __CanCatchEvo = new List <Monster> ();
                for (int i = 0; i < CanCaptureEvo.transform.Find("LevelMonsters").childCount; ++i) {
                    Transform monsterCoverTransform = CanCaptureEvo.transform.Find("LevelMonsters/LevelMonster_" + (i + 1));
                    if (monsterCoverTransform != null) {
                        Monster cover = monsterCoverTransform.GetComponent <Monster> ();
                        __CanCatchEvo.Add(cover);
                    }
                }
            }
            return __CanCatchEvo;
        }
    }

    private List <CheckItemsController> _monsterChecks;
    /// <summary>
    /// One check controller per stage cover that has a Check child. Code indexes it by level index,
    /// so a cover without that child shifts every later entry.
    /// </summary>
    private List <CheckItemsController> monsterChecks {
        get {
            if (_monsterChecks == null) {
                _monsterChecks = new List <CheckItemsController> ();
                for (int i = 0; i < _monsterCovers.Count; ++i) {
                    Transform monsterCheckTransform = _monsterCovers[i].transform.Find("Check");
                    if (monsterCheckTransform != null) {
                        var check = monsterCheckTransform.GetComponent <CheckItemsController> ();
                        _monsterChecks.Add(check);
                    }
                }
            }
            return _monsterChecks;
        }
    }

    private List <UISprite> _monsterChecksSpites;
    private List <UISprite> monsterChecksSpites {
        get {
            if (_monsterChecksSpites == null) {
                _monsterChecksSpites = new List <UISprite> ();
                for (int i = 0; i < _monsterCovers.Count; ++i) {
                    Transform monsterCheckSpriteTransform = _monsterCovers[i].transform.Find("CheckSprite");
                    if (monsterCheckSpriteTransform != null) {
                        var sprite = monsterCheckSpriteTransform.GetComponent <UISprite> ();
                        _monsterChecksSpites.Add(sprite);
                    }
                }
            }
            return _monsterChecksSpites;
        }
    }

    private List <UISprite> _monsterRoad;
    private List <UISprite> monsterRoad {
        get {
            if (_monsterRoad == null) {
                _monsterRoad = new List <UISprite> ();
                for (int i = 0; i < _monsterCovers.Count; ++i) {
                    Transform monsterRoadTransform = _monsterCovers[i].transform.Find("Road");
                    if (monsterRoadTransform != null) {
                        var sprite = monsterRoadTransform.GetComponent <UISprite> ();
                        _monsterRoad.Add(sprite);
                    }
                }
            }
            return _monsterRoad;
        }
    }

    private List <UISprite> _monsterFightSpites;
    private List <UISprite> monsterFightSpites {
        get {
            if (_monsterFightSpites == null) {
                _monsterFightSpites = new List <UISprite> ();
                for (int i = 0; i < _monsterCovers.Count; ++i) {
                    Transform monsterFightTransform = _monsterCovers[i].transform.Find("FightSprite");
                    if (monsterFightTransform != null) {
                        var sprite = monsterFightTransform.GetComponent <UISprite> ();
                        _monsterFightSpites.Add(sprite);
                    }
                }
            }
            return _monsterFightSpites;
        }
    }

    private List <UISprite> _monsterSuitSpites;
    private List <UISprite> monsterSuitSpites {
        get {
            if (_monsterSuitSpites == null) {
                _monsterSuitSpites = new List <UISprite> ();
                for (int i = 0; i < _monsterCovers.Count; ++i) {
                    Transform monsterSuitTransform = _monsterCovers[i].transform.Find("Suit");
                    if (monsterSuitTransform != null) {
                        var sprite = monsterSuitTransform.GetComponent <UISprite> ();
                        _monsterSuitSpites.Add(sprite);
                    }
                }
            }
            return _monsterSuitSpites;
        }
    }

    private List <UILabel> _monsterInfoLabel;
    /// <summary>
    /// Unlike the neighbouring lists, this one does no null check, so every cover must have a Label
    /// child or the first access throws.
    /// </summary>
    private List <UILabel> monsterInfoLabel {
        get {
            if (_monsterInfoLabel == null) {
                _monsterInfoLabel = new List <UILabel> ();
                foreach (Monster cover in _monsterCovers) {
                    _monsterInfoLabel.Add(cover.transform.Find("Label").GetComponent <UILabel> ());
                }
            }
            return _monsterInfoLabel;
        }
    }

    private List <UILabel> _monsterBossLabels;
    private List <UILabel> monsterBossLabels {
        get {
            if (_monsterBossLabels == null) {
                _monsterBossLabels = new List <UILabel> ();
                foreach (Monster cover in _monsterCovers) {
                    _monsterBossLabels.Add(cover.transform.Find("BossTitle").GetComponent <UILabel> ());
                }
            }
            return _monsterBossLabels;
        }
    }

    private UISprite _MonsterBackSky;
    private UISprite MonsterBackSky {
        get {
            if (_MonsterBackSky == null) {
                _MonsterBackSky = transform.Find("Middle/LevelDecor/sky").GetComponent <UISprite> ();
            }
            return _MonsterBackSky;
        }
    }

    private UISprite _MonsterOldBackSky;
    private UISprite MonsterOldBackSky {
        get {
            if (_MonsterOldBackSky == null) {
                _MonsterOldBackSky = transform.Find("Middle/LevelDecor/old_sky").GetComponent <UISprite> ();
            }
            return _MonsterOldBackSky;
        }
    }

    /// <summary>
    /// Picks the contract handed to the army view. Any description whose contract is already opened
    /// wins. Otherwise it returns the selected difficulty's description, or null for evo locations,
    /// mastered stages, or a difficulty index beyond the three slots.
    /// </summary>
    private ContractDescription GetOpenedContract() {
        foreach (ContractDescription descripist in contractDescriptions) {
            if (descripist.curContract != null && descripist.curContract.description.opened) {
                return descripist;
            }
        }
        
        int curSelectedInd = DifficultyItemsController.getIntByHard(DifItemsController.currentType);
        // With five difficulties but three contract slots, the two highest difficulty indexes get
        // no description and this returns null.
        if (location_info.isEvoLocation || monsterChecks[location_info.current_level_index].isMastered || contractDescriptions.Count <= curSelectedInd) {
            return null;
        }
        return contractDescriptions[curSelectedInd];
    }
    
    /// <summary>
    /// Shows how many monsters are newly obtained on the Army button. For example, 3 shows "3" with
    /// its badge, and 0 hides both label and badge.
    /// </summary>
    private void ReCount() {
        int counter =  UserDataStorage.newMonsterID.Count;

        armyCount_TF.text = counter + string.Empty;
        armyCount_TF.enabled = armyCount_BG.enabled = counter > 0;
    }

    /// <summary>
    /// Number of difficulties unlocked for the whole location, counted from 1 where 1 means NORMAL
    /// only. recountCompleteOnHard recomputes it, and setOpenedDiff passes it to the selector's
    /// lock state.
    /// </summary>
    public int hard_to_unlock = 1;
    /// <summary>
    /// Like hard_to_unlock, but limited to what the current level may open. recountCompleteOnHard
    /// also requires the level to lie within the completed stretch of the difficulty below.
    /// </summary>
    public int curLevel_hard_to_unlock = 1;

    /// <summary>
    /// Multiplier applied to a level's base recommended rank. NORMAL and any unlisted difficulty
    /// keep 1.
    /// </summary>
    public float getCurrentRankAddByHard() {
        float curMult = 1f;

        switch (DifItemsController.currentType) {
        case LevelData.HardType.HEROIC:
            curMult = Constants.level_recommend_rank_heroic_coef;
            break;
        case LevelData.HardType.CHAMPION:
            curMult = Constants.level_recommend_rank_champion_coef;
            break;
        case LevelData.HardType.EMPEROR:
            curMult = Constants.level_recommend_rank_emperor_coef;
            break;
        case LevelData.HardType.GOD:
            curMult = Constants.level_recommend_rank_god_coef;
            break;
        }

        return curMult;

    }
    /// <summary>
    /// Additive offset for the recommended rank, used after the multiplier in updateRecomendRank.
    /// NORMAL adds 0, while an unlisted value such as NONE keeps the initial 1.
    /// </summary>
    public float getCurrentFakeRankMultByHard() {
        float curMult = 1f;
        
        switch (DifItemsController.currentType) {
        case LevelData.HardType.NORMAL:
            curMult = 0f;
            break;
        case LevelData.HardType.HEROIC:
            curMult = Constants.level_recommend_rank_heroic_fake_coef;
            break;
        case LevelData.HardType.CHAMPION:
            curMult = Constants.level_recommend_rank_champion_fake_coef;
            break;
        case LevelData.HardType.EMPEROR:
            curMult = Constants.level_recommend_rank_emperor_fake_coef;
            break;
        case LevelData.HardType.GOD:
            curMult = Constants.level_recommend_rank_god_fake_coef;
            break;
        }

        return curMult;
        
    }

    /// <summary>
    /// General difficulty multiplier from Constants. NORMAL and any unlisted difficulty return 1.
    /// </summary>
    public float getCurrentMultByHard() {
        float curMult = 1f;
        
        switch (DifItemsController.currentType) {
        case LevelData.HardType.HEROIC:
            curMult = Constants.MULTI_HEROIC;
            break;
        case LevelData.HardType.CHAMPION:
            curMult = Constants.MULTI_CHAMPION;
            break;
        case LevelData.HardType.EMPEROR:
            curMult = Constants.MULTI_EMPEROR;
            break;
        case LevelData.HardType.GOD:
            curMult = Constants.MULTI_GOD;
            break;
        }
        
        return curMult;
        
    }
    
    /// <summary>
    /// Shows or hides every stage's check sprite. It is called from the location_info setter with
    /// the inverse of isEvoLocation.
    /// </summary>
    private void setCheckStates(bool state) {
        foreach (UISprite spr in monsterChecksSpites) {
            spr.enabled = state;
        }
    }
    
    /// <summary>
    /// Shows or hides the road segments between stage covers, in step with setCheckStates.
    /// </summary>
    private void setRoadState(bool state) {
        foreach (UISprite roadPart in monsterRoad) {
            roadPart.enabled = state;
        }
    }
    
    /// <summary>
    /// Sets one stage cover's label and icon state. The label reads "stage N" with N = index + 1,
    /// or the boss title when the boss label was enabled earlier. A completed stage shows a check,
    /// the stage equal to the completion count on the current difficulty shows swords, and any
    /// other stage shows the suit.
    /// </summary>
    public void setCurrentMonsterDescription(int index, bool first_completed) {
        monsterInfoLabel[index].pivot = UIWidget.Pivot.Center;
        monsterInfoLabel[index].text = Localization.instance.Get("#choose_window_stage_name").Replace("%val%", (index + 1) + string.Empty);
        // monsterBossLabels are enabled by InitMonsterslInfoAndOpenHard when the cover's monster
        // is a boss, so that call must come first for boss names to appear.
        if (monsterBossLabels[index].enabled) {
            monsterInfoLabel[index].text = Localization.instance.Get("#choose_window_boss");
        }
        if (first_completed && !location_info.isEvoLocation) {
            monsterChecksSpites[index].enabled = true;
            monsterFightSpites[index].gameObject.SetActive(false);
            monsterSuitSpites [index].enabled = false;
            _monsterCovers[index].InfoBlocked = true;
        } else if (getOpenedDiff(index) == index && !location_info.isEvoLocation) {
            monsterChecksSpites[index].enabled = false;
            monsterFightSpites[index].gameObject.SetActive(true);
            monsterSuitSpites [index].enabled = false;
            _monsterCovers[index].InfoBlocked = true;
        } else {
            monsterChecksSpites[index].enabled = false;
            monsterFightSpites[index].gameObject.SetActive(false);
            monsterSuitSpites [index].enabled = true;
            _monsterCovers[index].InfoBlocked = false;
        }
    }

    /// <summary>
    /// Gem reward multiplier for the selected difficulty from Constants. NORMAL and any unlisted
    /// value keep 1.
    /// </summary>
    public int getRewMultByHard() {
        int curMult = 1;
        
        switch (DifItemsController.currentType) {
        case LevelData.HardType.HEROIC:
            curMult = Constants.MULTI_GEMS_HEROIC;
            break;
        case LevelData.HardType.CHAMPION:
            curMult = Constants.MULTI_GEMS_CHAMPION;
            break;
        case LevelData.HardType.EMPEROR:
            curMult = Constants.MULTI_GEMS_CHAMPION;
            break;
        case LevelData.HardType.GOD:
            curMult = Constants.MULTI_GEMS_CHAMPION;
            break;
        }
        
        return curMult;
    }
    
    /// <summary>
    /// Sets the "enemies strength" label under the rewards row for the selected difficulty. Any
    /// unlisted difficulty leaves the label empty.
    /// </summary>
    public void resetStrongTitle() {
        string curTitle = string.Empty;
        
        switch (DifItemsController.currentType) {
        case LevelData.HardType.NORMAL:
            curTitle = Localization.instance.Get("#enemies_normal_strong_title");
            break;
        case LevelData.HardType.HEROIC:
            curTitle = Localization.instance.Get("#enemies_heroic_strong_title");
            break;
        case LevelData.HardType.CHAMPION:
            curTitle = Localization.instance.Get("#enemies_champ_strong_title");
            break;
        case LevelData.HardType.EMPEROR:
            curTitle = Localization.instance.Get("#enemies_emp_strong_title");
            break;
        case LevelData.HardType.GOD:
            curTitle = Localization.instance.Get("#enemies_god_strong_title");
            break;
        }
        
        LevelStrong_TF.text = curTitle;
    }
    
	/// <summary>
	/// Entry point for opening a location's level choice. It binds the location, refreshes the
	/// buttons, clears contracts, then closes the window, offers an ambush, opens the PvE window or
	/// shows this window. Called again with checkForPvP false, it skips the ambush branch.
	/// </summary>
	public static void ShowChooseLevel(LocationData location, bool checkForPvP = false, bool afterGoToMap = false, bool showCurLevel = false) {
        // The window is drawn over the map, so the map window is shown first if needed and then
        // dimmed with SetDepthed.
        if (!MapWindow.IsInstantiatedAndShown()) {
            MapWindow.instance.Show();
        }
        // OpenOnNormal is a static one-shot flag. It is true only when showing the current level
        // of a plain "Sector". setOpenedDiff reads it and InitMonsterslInfoAndOpenHard resets it.
        OpenOnNormal = showCurLevel && location.sector_type == "Sector";
        MapWindow.instance.SetDepthed(true);
        JalviRo.LogTimeString("ShowChooseLevel Start");
        // The setter toggles check and road sprites. RecountButton then needs current_level_index
        // to be a valid index into mapLevels.
        ChooseLevelWindow.instance.location_info = location;
        ChooseLevelWindow.instance.RecountButton();
        if (BattlefieldWindow.IsInstantiatedAndShown()) {
            WindowManager.HideWindow(BattlefieldWindow.NAME);
        }
        // Clearing every contract slot keeps the newly bound location from showing contracts left
        // over from the previous one.
        foreach (var description in ChooseLevelWindow.instance.contractDescriptions) {
        	description.curContract = null;
        }
        // With afterGoToMap the location is still bound, but the window is closed at once through
        // the close handler.
        if (afterGoToMap) {
            ChooseLevelWindow.instance.OnCloseBtnClicked();
        } else {
            bool divorLocation = location.AmbushCountLocation();
            bool isPvPAvailable = UserDataStorage.pvpWaitingLevels >= Constants.pvp_levels_gap;
            // An ambush is offered only if the location allows it, enough levels were played since
            // the last one, ambush is available, and no tutorial is visible.
            if (checkForPvP && divorLocation && isPvPAvailable && UserDataStorage.Ambush_Available && !TutorialListener.HasVisibleTutorials) {
                VoidDelegate pvpDel = delegate {
                	StatisticsHelper.SendFlury("PVP_Accepted");
                	PvPWindow.initPVPWindow();                    
                    TeamPanelWindow.instance.currentFightState = TeamPanelWindow.FightState.MULTIPLAYER;
                };
                // Skipping the ambush re-enters ShowChooseLevel behind a fade with checkForPvP
                // false, which cannot offer the ambush a second time.
                VoidDelegate nonpvpDel = delegate {
                	StatisticsHelper.SendFlury("PVP_skipped");
                    VoidDelegate tween = delegate {
                        ChooseLevelWindow.ShowChooseLevel(location, false, afterGoToMap, showCurLevel);
                    };
                    WindowManager.instance.TweenWindowChangeFadeWithDelegate(tween);
                };
                // The waiting-levels counter is reset before the ambush window opens, whatever the
                // choice, so another ambush needs the full gap again.
                UserDataStorage.pvpWaitingLevels = 0;
                AmbushWindow.ShowAmbushWindow(pvpDel, nonpvpDel);
            } else {
                
                // Builds a level key for the level just before
                // Constants.SUMMON_BUTTON_UNLOCK_LEVEL in location 2 of sector 1. Its completion
                // decides whether the evolve tutorial trigger applies.
                MapLevelDataObscured curLevelBef = new MapLevelDataObscured ();
                curLevelBef.level_id = Constants.SUMMON_BUTTON_UNLOCK_LEVEL - 1;
                curLevelBef.location_id = 2;
                curLevelBef.sector_id = 1;
                curLevelBef.type = "Level";
                
                // The trigger name uses the 1-based level number. For example, sector 1, location
                // 3, level index 0 gives "CHOOSE_LEVEL_WINDOW_OPENED_1_3_1", and a CastleSector
                // adds "_CASTLE".
                string curTriggerName = "CHOOSE_LEVEL_WINDOW_OPENED_" + location.sector_id + "_" + location.location_id + "_" + (location.current_level_index + 1);
                bool tutorShown = false;
                
                if (location.sector_type == "CastleSector") {
                    curTriggerName += "_CASTLE";
                }
                
                // Tutorial triggers are tried in order: a custom trigger for this exact level (not
                // for Special locations), then the evolve trigger, then the special-window
                // trigger. Only the first matching one fires.
                if (TutorialListener.HasCustomTrigger(curTriggerName) && location.type != "Special") {
                    TutorialListener.GetTrigger(curTriggerName);
                    tutorShown = true;
                } else if (UserDataStorage.LevelCompleted(curLevelBef) && !UserDataStorage.SummonAvailable()) {
                    TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.CHOOSE_LEVEL_WINDOW_OPENED_WITH_EVOLVE);
                    tutorShown = true;
                } else if (location.type == "Special") {
                    TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.CHOOSE_SPECIAL_WINDOW_OPENED);
                    // For Special locations, the fallback below is skipped only if
                    // TutorialListener reports that tutorial as shown.
                    tutorShown = TutorialListener.TutorialShown(17, 1);
                }  
                // When no earlier trigger fired, the high-essence trigger is used if summoning is
                // available, essence is high and the player's level is low enough; otherwise the
                // generic one is used.
                if (!tutorShown) {
                    if (UserDataStorage.SummonAvailable() && UserDataStorage.Essence >= Constants.TUTORIAL_HIGH_ESSENCE_NUMBER && UserDataStorage.Level <= Constants.TUTORIAL_HIGH_ESSENCE_MAX_LEVEL) {
                        TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.CHOOSE_LEVEL_WINDOW_OPENED_WITH_HIGH_ESSENCE);
                    } else {
                        TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.CHOOSE_LEVEL_WINDOW_OPENED);
                    }
                }
                // A locked map location can have its own per-level trigger, which fires only if
                // one is registered under that name.
                if (ChooseLevelWindow.instance.location_info.GetMapLocation() != null && !ChooseLevelWindow.instance.location_info.GetMapLocation().isUnlocked()) {
                    string trigger_name = "LOCKED_DAILY_SECTOR_" + location.sector_id + "_" + location.location_id + "_" + (location.current_level_index + 1) + "_OPENED";
                    
                    if (TutorialListener.HasCustomTrigger(trigger_name)) {
                        TutorialListener.GetTrigger(trigger_name);
                    }  
                }
                if (InviteFBWindow.IsInstantiatedAndShown()) {
                    TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.INVITE_WINDOW_FAKE_OPENED);
                }
                // Singleplayer is the default. A PvE level switches to multiplayer and opens the
                // PvP window in place of this one.
                TeamPanelWindow.instance.currentFightState = TeamPanelWindow.FightState.SINGLEPLAYER;
                // When the level index is out of range, an error is logged and no window is shown.
                if (location.mapLevels.Count <= location.current_level_index) {
                    Debug.LogError("Index is out of range! Try to get level " + location.current_level_index);
                } else if (LevelInfoDataHelper.GetLevelInfoData(location.mapLevels[location.current_level_index]).isPVE) {
                    TeamPanelWindow.instance.currentFightState = TeamPanelWindow.FightState.MULTIPLAYER;
                    PvPWindow.initPVEWindow(location);
                } else {
                    WindowManager.HideWindow(PvPWindow.NAME);
                    TeamPanelWindow.instance.currentFightState = TeamPanelWindow.FightState.SINGLEPLAYER;
                    WindowManager.ShowWindow(ChooseLevelWindow.NAME);
                }
            }
        }
        // Monster moving is re-enabled on every path, including the close and ambush paths.
        MoveMonstersController.SetMoveMode(MoveMonstersController.MoveMode.CAN_MOVE);
        JalviRo.LogTimeString("ShowChooseLevel End");
	}

    /// <summary>
    /// While the shown level counts elite chance reduction, this checks every frame whether the
    /// reduction timeout has passed. It refreshes the capture text on each frame the condition
    /// holds.
    /// </summary>
    private void Update() {
        if (shouldCountReduction) {
            int secondsTimeout = Constants.elite_reduction_timeout;
            // The deadline is the last reduction time plus the Constants.elite_reduction_timeout
            // span, compared with server time and not with the device clock. UpdateCanCaptureText
            // builds the same span for its countdown tip.
            if (UserDataStorage.lastEliteReducionTime + new TimeSpan(secondsTimeout / 60, secondsTimeout % 60, 0) < UserDataStorage.serverNowTime) {
                UpdateCanCaptureText();
            }
        }
    }

    /// <summary>
    /// Wires the buttons once when the object starts. The stage loop registers exactly five covers,
    /// so _monsterCovers must hold at least five entries.
    /// </summary>
    private void Start() {
        //window tap initialization
        ButtonEventListener.AddFunctionToButton(armyButton.gameObject, onArmyButtonClick);
        
        ButtonEventListener.AddFunctionToButton(playButton.gameObject, onPlayButtonClick);

        ButtonEventListener.AddFunctionToButton(UnlockButton.gameObject, onPlayButtonClick);
        
        ButtonEventListener.AddFunctionToButton(AutoCompleteButton.gameObject, OnAutoCompleteClick);

        ButtonEventListener.AddFunctionToButton(closeButton, OnCloseBtnClicked);
        
        ButtonEventListener.AddFunctionToButton(RightArrow, ShowNextLvl);
        
        ButtonEventListener.AddFunctionToButton(LeftArrow, ShowPrevLvl);

        VoidDelegate buyGuildStatueDel = delegate {
            GuildShopWindow.ShowShop(OnCloseBtnClicked);
        };
        ButtonEventListener.AddFunctionToButton(GuildBuyButton, buyGuildStatueDel);
        
        for (int i = 0; i < 5; i++) {
            // The loop variable is copied so each delegate captures its own index. Capturing i
            // directly would leave every cover switching to the index the loop ended with.
            int ind = i;
            VoidDelegate d = delegate {
                SwitchToLevel(ind);
            };
            ButtonEventListener.AddFunctionToButton(_monsterCovers[ind].gameObject, d);
        }
    }

    public void SimulatePlayClick() {
        onPlayButtonClick();
    }

    /// <summary>
    /// True only if a saved completion exists for the current level, it covers the selected
    /// difficulty, and the level belongs to a plain "Sector". Any other sector type returns false.
    /// </summary>
    private bool CurrentLevelCompletedHard() {
        bool res = false;
        MapLevelDataObscured curLevel = location_info.mapLevels[location_info.current_level_index];
        MapLevelDataObscured completed = UserDataStorage.GetCompletedSaveLevel(curLevel);
        if (completed != null) {
            res = completed.CompletedHard(DifItemsController.currentType) && completed.sector_type == "Sector";
        }
        return res;
    }

    /// <summary>
    /// Layouts of the bottom button row: the Unlock button alone, Army and Play, or Army, Play and
    /// Auto-complete.
    /// </summary>
    private enum BottomButtonsState {
        UNLOCK,
        NORMAL,
        AUTO_COMPLETE
    }

    /// <summary>
    /// The need to buy wins over everything, then a completed-or-forced auto-complete, then the
    /// normal pair. The initial value is always overwritten.
    /// </summary>
    private BottomButtonsState GetBottomButtonsState(bool need_buy, bool curLevCompletedHard) {
        BottomButtonsState result = BottomButtonsState.UNLOCK;
        if (need_buy) {
            result = BottomButtonsState.UNLOCK;
        } else if (curLevCompletedHard) {
            result = BottomButtonsState.AUTO_COMPLETE;
        } else {
            result = BottomButtonsState.NORMAL;
        }
        return result;
    }

    /// <summary>
    /// Applies only to non-evo EventSector locations, where a mastered stage needs unlocking.
    /// SwitchToLevel calls it after RecountButton, so for those locations its state replaces the
    /// one RecountButton chose.
    /// </summary>
    public void checkNotEvoButtons() {
        if (location_info.sector_type != "EventSector" || location_info.isEvoLocation) {
            return;            
        }
        var mapLev = location_info.mapLevels[location_info.current_level_index];
        var curLevInfo = LevelInfoDataHelper.GetLevelInfoData(mapLev);
        // A mastered stage counts as "buy needed". For only-first locations this applies only when
        // the type is "Level".
        bool needBuyItemsForLev = monsterChecks[location_info.current_level_index].isMastered && (!location_info.isOnlyFirstLocation || location_info.type == "Level");
        bool curLevCompletedHard = CurrentLevelCompletedHard();
        // Any auto-complete cost other than -1 puts the level in the auto-complete layout even if
        // it was never completed on this difficulty.
        bool mustAutoComplete = !(curLevInfo.autocomplete_cost == -1);
        BottomButtonsState nextState = GetBottomButtonsState(needBuyItemsForLev, curLevCompletedHard || mustAutoComplete);
        SetBottomButtonsState(nextState);
        if (nextState == BottomButtonsState.UNLOCK) {
            Unlock_TF.text = Localization.instance.Get("#unlock_notevo_level");
        }
    }

    /// <summary>
    /// Chooses the bottom layout from whether the map location is locked and whether auto-complete
    /// applies. It is called from ShowChooseLevel and at the end of SwitchToLevel, and the Unlock
    /// label gets the level-unlock text.
    /// </summary>
    public void RecountButton() {
        MapLocation curLocationMapLoc = location_info.GetMapLocation();
        var mapLev = location_info.mapLevels[location_info.current_level_index];
        var curLevInfo = LevelInfoDataHelper.GetLevelInfoData(mapLev);
        // A missing map location never needs buying. Only-first locations need buying only when
        // their type is "Level".
        bool needBuyLocation = curLocationMapLoc != null && !curLocationMapLoc.isUnlocked() && (!location_info.isOnlyFirstLocation || location_info.type == "Level");
        bool curLevCompletedHard = CurrentLevelCompletedHard();
        bool mustAutoComplete = !(curLevInfo.autocomplete_cost == -1);
        BottomButtonsState nextState = GetBottomButtonsState(needBuyLocation, curLevCompletedHard || mustAutoComplete);
        SetBottomButtonsState(nextState);
        if (nextState == BottomButtonsState.UNLOCK) {
            Unlock_TF.text = Localization.instance.Get("#unlock_level");
        }
    }

    /// <summary>
    /// Applies a bottom layout. It decides which buttons are active, sets the auto-complete texts
    /// and colour, and sets the grid cell width and anchor offset. Unlock uses one 220-wide cell at
    /// offset 0, Normal uses 300-wide cells at -125, and Auto-complete uses 250-wide cells at -230.
    /// </summary>
    private void SetBottomButtonsState(BottomButtonsState buttons_state) {
        bool enableUnlockButton = false;
        bool enableArmyButton = false;
        bool enablePlayButton = false;
        bool enableAutoCompleteButton = false;
        float posX = 0f;
        float cellWidth = 220f;
        
        string autocomplete_name = string.Empty;
        string autocomplete_count_text = string.Empty;

        // Outside guild levels guildData is null and the statue check passes. Inside them, the
        // auto-complete button turns grey when statues are short even if auto-complete is
        // unlocked.
        bool guildEnoughtStatues = true;
        if (guildData != null) {
            guildEnoughtStatues = enoughtStatues(guildData.enterType, guildData.quantity);
        }
        // The grey sprite only changes the look. OnAutoCompleteClick still runs and shows its own
        // locked message or returns early.
        UIButtonType buttonType = UserDataStorage.AutoCompleteUnlocked && guildEnoughtStatues ? UIButtonType.Green : UIButtonType.Grey;

        switch (buttons_state) {
        case BottomButtonsState.UNLOCK:
            enableUnlockButton = true;
            enableArmyButton = false;
            enablePlayButton = false;
            enableAutoCompleteButton = false;
            posX = 0f;
            cellWidth = 220f;
            break;
        case BottomButtonsState.NORMAL:
            enableUnlockButton = false;
            enableArmyButton = true;
            enablePlayButton = true;
            enableAutoCompleteButton = false;
            posX = -125f;
            cellWidth = 300f;
            break;
        case BottomButtonsState.AUTO_COMPLETE:
            enableUnlockButton = false;
            enableArmyButton = true;
            enablePlayButton = true;
            enableAutoCompleteButton = true;
            posX = -230f;
            cellWidth = 250f;

            autocomplete_name = Localization.instance.Get("#autocomplete_button_text");
            int cost = GetCurrentAutoCompleteCost();
            autocomplete_name = autocomplete_name.Replace("%val%", cost.ToString());

            autocomplete_count_text = Localization.instance.Get("#autocomplete_button_text_count");
            // The second auto-complete label shows how many auto-complete items the player owns,
            // next to the cost shown on the first label.
            autocomplete_count_text = autocomplete_count_text.Replace("%val%", UserDataStorage.GetItemForAutoComplete().count + string.Empty);
            break;
        }
        // On a guild level whose clan completion count has reached its cap, every bottom button is
        // hidden.
        bool isGuildSectorLevelNowWatching = MapManager.instance.MapNowAtSectorType == SectorTypeEnum.GuildSector && guildData != null;
        if (isGuildSectorLevelNowWatching) {
            int curClanLev = JalviRo.AllGuildInfo.GetGuildLevelCompletedTimes(guildData.level);
            int curLevMaxCompleted = guildData.GetMaxCompletedTimes();
            bool completedMax = curClanLev >= curLevMaxCompleted || allCompletedFake;
            // A cap of -1 means no limit and never hides the buttons, even with allCompletedFake.
            // For example, 3 clan completions with a cap of 3 hide all four buttons.
            if (completedMax && curLevMaxCompleted > -1) {
                enableUnlockButton &= !completedMax;
                enableArmyButton &= !completedMax;
                enablePlayButton &= !completedMax;
                enableAutoCompleteButton &= !completedMax;
            }
        }

        UnlockButton.gameObject.SetActive(enableUnlockButton);
        armyButton.gameObject.SetActive(enableArmyButton);
        playButton.gameObject.SetActive(enablePlayButton);
        AutoCompleteButton.gameObject.SetActive(enableAutoCompleteButton);

        AutoComplete_TF.text = autocomplete_name;
        AutoComplete_current.text = autocomplete_count_text;
        MyUtil.SetUIButtonSprite(buttonType, AutoCompleteButton, AutoComplete_TF);

        // The anchor is forced to update before the grid repositions, so the new offset and cell
        // width apply in the same frame.
        BottomButtonsGrid.cellWidth = cellWidth;
        BottomButtonsAnchor.localPixelOffset.x = posX;
        BottomButtonsAnchor.ForceUpdate();
        BottomButtonsGrid.Reposition();
    }
    
    /// <summary>
    /// Handles both Play and Unlock. Locked or mastered event levels open the buying window. If the
    /// contract check passes, an overloaded backpack asks first; otherwise a guild level pays
    /// statues and any other level pays energy, and then the battle loads.
    /// </summary>
    private void onPlayButtonClick() {
        
		if(location_info.sector_type == "EventSector" && location_info.type == "Level" && location_info.GetMapLocation() != null)
		{
			// && binds tighter than ||, so this reads: location locked, or (not evo and the stage
			// is mastered).
			if(!location_info.GetMapLocation().isUnlocked() || !location_info.isEvoLocation && monsterChecks[location_info.current_level_index].isMastered)
			{
				WindowScriptCore<UnlockLocationWindow>.instance.ShowBuying(location_info);
				FieldController.SetAutoCompeteLevel(false, true);
				return;
			}
		}
		
        // Nothing starts until playButtonState has cleared contractNotGood, which starts true and
        // is set again for impossible contracts.
        if(!contractNotGood)
        {
            slider.mouseDown = false;
            JalviRo.LogTimeString("onPlayButtonClick Start");
            // With more items in the backpack than its capacity, the overload window opens and
            // StartFight resumes the attempt afterwards, unless that window is already changing.
            if (UserDataStorage.BackPackMaxCount < UserDataStorage.BackPackCount && !BackPackOverloadedWindow.instance.isWindowChanging) {
                WindowScriptCore<BackPackOverloadedWindow>.instance.ShowBackPackOverloaded(delegate {
                    StartFight();
                }, BackPackOverloadedWindow.State.Fight);
            } else if (location_info.sector_type == "GuildSector") {
                PayStatues(guildData.enterType, guildData.quantity);
                LoadBattlefield(true);
            } else {
                // If energy is short, the energy window opens and asks for the difference. For
                // example, a cost of 8 with 5 energy asks for 3.
                int energyNeed = getCurrentEnergyCost();
                if (energyNeed > UserDataStorage.Energy) {
                    EnergyWindow.ShowEnergyWindow((int)(energyNeed - UserDataStorage.Energy));
                } else {
                    // A cost of -1 is treated as free before deducting.
                    if (energyNeed == -1) {
                        energyNeed = 0;
                    }
                    goingToBattle = true;
                    UserDataStorage.Energy -= energyNeed;
                    
                    // Contract slots are cleared before the fight so the window reopens without
                    // them.
                    foreach (var description in contractDescriptions) {
                        description.curContract = null;
                    }
                    
                    LoadBattlefield(true);
                }
            }
        }
        // This runs on every path, even when no battle started, and marks the next level as not
        // auto-completed.
        FieldController.SetAutoCompeteLevel(false, true);
    }

    /// <summary>
    /// Auto-complete works like Play but also spends auto-complete items. It returns early when the
    /// feature is locked (with a flying message naming the unlock rank) or when guild statues are
    /// short. Missing items open the item shop, and energy is checked before items.
    /// </summary>
    private void OnAutoCompleteClick() {
        if (!UserDataStorage.AutoCompleteUnlocked) {
            int unlockRank = Constants.AUTOCOMPLETE_UNLOCK_RANK;
            string msg = Localization.instance.Get("#autocomplete_locked").Replace("%val%", unlockRank.ToString());
            TextField.MakeFlyingText(AutoCompleteButton.transform, new Vector3(0f, 40f, -3f), msg, Color.white, MapWindow.flyTextSize, "Badaboom", 0);
            return;
        } 

        bool itemsEnoughtForAutocomplete = true;
        bool guildEnoughtStatues = true;
        if (guildData != null) {
            guildEnoughtStatues = enoughtStatues((ResourceType)(int)guildData.enterType, guildData.quantity);
        }
        // When statues are short, the click is ignored without any message; the grey button from
        // SetBottomButtonsState is the only hint.
        if (!guildEnoughtStatues) {
            return;
        }

        

        if (!itemsEnoughtForAutocomplete) {
            PictureWindow.ShowMessageType msgType = PictureWindow.ShowMessageType.AUTO_COMPLETE_NOT_ENOUGHT;
            PictureWindow.ShowMessage(msgType);
            return;
        }
        
        // Guarded by the same contractNotGood gate as the Play button.
        if(!contractNotGood)
        {
            slider.mouseDown = false;
            // When the backpack is overloaded, StartFight(true) resumes the attempt as an
            // auto-complete after the overload window.
            if (UserDataStorage.BackPackMaxCount < UserDataStorage.BackPackCount && !BackPackOverloadedWindow.instance.isWindowChanging) {
                WindowScriptCore<BackPackOverloadedWindow>.instance.ShowBackPackOverloaded(delegate {
                    StartFight(true);
                }, BackPackOverloadedWindow.State.Fight);
            } else {
                int itemNeed = GetCurrentAutoCompleteCost();
                ItemData userItem = UserDataStorage.GetItemForAutoComplete();
                // Guild levels pay statues and items together, and only when the items suffice.
                // Otherwise the shop for that item opens and nothing is paid.
                if (location_info.sector_type == "GuildSector") {
                    if (userItem.count >= itemNeed) {
                        PayStatues(guildData.enterType, guildData.quantity);
                        UserDataStorage.UseItem(userItem, itemNeed);
                        
                        foreach (var description in contractDescriptions) {
                            description.curContract = null;
                        }
                        
                        LoadBattlefield(true);
                    } else {
                        BuyItemWindow.ShowBuyItemWindow(userItem);
                    }
                } else {
                    // Energy is checked first. For example, with a cost of 6, 4 energy and enough
                    // items, the energy window asks for 2 and no items are used.
                    int energyNeed = getCurrentEnergyCost();
                    if (energyNeed > UserDataStorage.Energy) {
                        EnergyWindow.ShowEnergyWindow((int)(energyNeed - UserDataStorage.Energy));
                    } else if (userItem.count >= itemNeed) {
                        if (energyNeed == -1) {
                            energyNeed = 0;
                        }
                        goingToBattle = true;
                        UserDataStorage.Energy -= energyNeed;
                        UserDataStorage.UseItem(userItem, itemNeed);
                        
                        foreach (var description in contractDescriptions) {
                            description.curContract = null;
                        }
                        
                        LoadBattlefield(true);
                    } else {
                        BuyItemWindow.ShowBuyItemWindow(userItem);
                    }
                }
            }
        }
        // Runs on every path and flags the next level as auto-completed even if no battle started.
        FieldController.SetAutoCompeteLevel(true, false);
    }

    /// <summary>
    /// Resumes a fight after the backpack-overload window, for either Play or auto-complete. It
    /// repeats the resource checks because they may have changed meanwhile. When contractNotGood is
    /// set, it only pulses the contract labels.
    /// </summary>
    public void StartFight(bool autocomplete = false) {
        // Only event "Level" locations with a locked map location need buying here; mastered
        // stages are not checked on this path.
        bool needBuy = location_info.sector_type == "EventSector" && location_info.type == "Level" && location_info.GetMapLocation() != null && !location_info.GetMapLocation().isUnlocked();
        if (needBuy) {
            WindowScriptCore<UnlockLocationWindow>.instance.ShowBuying(location_info);
        } else if(!contractNotGood) {
            if (location_info.sector_type == "GuildSector") {
                int itemNeed = GetCurrentAutoCompleteCost();
                ItemData userItem = UserDataStorage.GetItemForAutoComplete();
                // Guild auto-complete pays statues and items only when the items suffice. A plain
                // guild fight pays statues with no further check.
                if (autocomplete) {
                    if (userItem.count >= itemNeed) {
                        PayStatues(guildData.enterType, guildData.quantity);
                        UserDataStorage.UseItem(userItem, itemNeed);
                        
                        foreach (var description in contractDescriptions) {
                            description.curContract = null;
                        }
                        
                        LoadBattlefield(true);
                    } else {
                        BuyItemWindow.ShowBuyItemWindow(userItem);
                    }
                } else {
                    PayStatues(guildData.enterType, guildData.quantity);
                    LoadBattlefield(true);
                }
            } else {
                slider.mouseDown = false;
                JalviRo.LogTimeString("onPlayButtonClick Start");
                int energyNeed = getCurrentEnergyCost();
                if (energyNeed > UserDataStorage.Energy) {
                    EnergyWindow.ShowEnergyWindow((int)(energyNeed - UserDataStorage.Energy));
                }  else {
                    ItemData autoCompleteItem = UserDataStorage.GetItemForAutoComplete();
                    int need = GetCurrentAutoCompleteCost();
                    // For auto-complete the item check comes after the energy check, and missing
                    // items open the shop without spending energy.
                    if (autocomplete && autoCompleteItem.count < need) {
                        BuyItemWindow.ShowBuyItemWindow(autoCompleteItem);
                    } else {
                        if (energyNeed == -1) {
                            energyNeed = 0;
                        }
                        // Items are spent and contracts cleared only for auto-complete. Energy is
                        // deducted in both cases.
                        if (autocomplete) {
                            UserDataStorage.UseItem(autoCompleteItem, need);
                            foreach (var description in contractDescriptions) {
                                description.curContract = null;
                            }
                        }
                        goingToBattle = true;
                        UserDataStorage.Energy -= energyNeed;
                        // This loads without the fade tween, unlike the click handlers, which use
                        // the default fade.
                        LoadBattlefield(true, false);
                    }
                }
            }
        } else {
            // With the contract not satisfied, every contract description's label pulses toward
            // its first captured scale as feedback.
            foreach (var description in contractDescriptions) {
                UILabel _ContractDescr_TF = description.transform.Find ("ContractDescr_TF").GetComponent <UILabel> ();
                if (oldContractSize == Vector3.zero) {
                    oldContractSize = _ContractDescr_TF.transform.localScale;
                }
                ShowTweened(_ContractDescr_TF, oldContractSize);
            }
        }
    }

    /// <summary>
    /// Set when energy is deducted for a fight and cleared in LoadBattlefield's delegate once the
    /// battle window is shown.
    /// </summary>
    public static bool goingToBattle = false;
    /// <summary>
    /// Without the backpack window open, this fades into the team panel in army view and passes the
    /// currently opened contract. With the backpack window open, it only hides this window.
    /// </summary>
    private void onArmyButtonClick() {
        if (!BackPackWindow.IsInstantiatedAndShown()) {
            VoidDelegate armyButtonDel = delegate {
                slider.mouseDown = false;
                WindowManager.HideAllWindows(String.Empty, true);

                WindowManager.ShowWindow(TeamPanelWindow.NAME);
                // fromArmy is set so that the next Show of this window refreshes only the Play
                // button and does not re-initialise the stages.
                if (!BackPackWindow.IsInstantiatedAndShown()) {
                    ChooseLevelWindow.fromArmy = true;
                    TeamPanelWindow.instance.SwitchToArmy(true, GetOpenedContract(), TeamPanelWindow.CameFrom.NONE);
                    BackPackWindow.instance.currentState = BackPackWindow.State.ARMY_VIEW;
                }
            };
            WindowManager.instance.TweenWindowChangeFadeWithDelegate(armyButtonDel);
        }
        else
        {
            WindowManager.HideWindow(ChooseLevelWindow.NAME);
        }
    }

    
    /// <summary>
    /// Loads the battle for the current level at the selected difficulty. Only-first locations pick
    /// their level here, contracts are cleared, and the bottom colliders stay off until the battle
    /// window is shown.
    /// </summary>
    public void LoadBattlefield(bool logStarted = false, bool withTween = true) {
		int level_ind = location_info.current_level_index;
        // An only-first "Level" location plays a random level, and the index is stored back.
        // Random.Range's upper bound is exclusive for ints, so 3 levels give 0, 1 or 2. Other
        // only-first types always use level 0.
        if (location_info.isOnlyFirstLocation) {
            if (location_info.type == "Level") {
                level_ind = UnityEngine.Random.Range(0, location_info.mapLevels.Count);
                location_info.current_level_index = level_ind;
            } else {
                int compl = (int)UserDataStorage.GetUserArmyStrength();
                level_ind = 0;
                location_info.current_level_index = level_ind;
            }
        }
        foreach (var description in contractDescriptions) {
            description.curContract = null;
        }
        MapLevelDataObscured curLevel = location_info.mapLevels[level_ind];
        // The chosen difficulty is stored on the level object itself, so the battle reads it from
        // the level passed to ShowBattleWindow.
        curLevel.currentHard = DifItemsController.currentType;
        
        // The started-before-complete statistic counts only plain "Sector" levels of type "Level",
        // and only when the caller asks for logging.
        if (curLevel.sector_type == "Sector" && curLevel.type == "Level" && logStarted) {
            StatisticsHelper.IncrementStartedBeforeComplete(curLevel);
        }
        
        // Turning off the Play, Army and Auto-complete colliders stops repeated clicks from
        // starting a second load during the fade.
        SetBottomButtonsColliders(false);
        
        // Runs after the fade, or at once without tween. It fires the fight tutorial trigger,
        // saves the user, hides the team panel, opens the battle, then restores the colliders and
        // clears goingToBattle.
        VoidDelegate partialDelegate = delegate {
            TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.FIGHT_BUTTON_CLICKED);
            UserDataStorage.SaveUserBeforeLevelStart();
            WindowManager.HideWindow(TeamPanelWindow.NAME);
            
            BattlefieldWindow.ShowBattleWindow(curLevel);       

            SetBottomButtonsColliders(true);
            goingToBattle = false;
        };
        
        if (withTween) {
            WindowManager.instance.TweenWindowChangeFadeWithDelegate(partialDelegate);
        } else {
            partialDelegate();
        }
    }

    private void SetBottomButtonsColliders(bool _enabled) {
        playButton.GetComponent <Collider>().enabled = _enabled;
        armyButton.GetComponent <Collider>().enabled = _enabled;
        AutoCompleteButton.GetComponent <Collider>().enabled = _enabled;                
    }
        
    /// <summary>
    /// Loads a battle for a given location and difficulty. The location_info setter runs first, and
    /// the load uses the default fade with no statistics logging.
    /// </summary>
    public void LoadBattlefield(LocationData location, LevelData.HardType curHard) {
        location_info = location;
        DifItemsController.currentType = curHard;
        LoadBattlefield();
    }
        
    private void onBeastClick() {
        
    }

    /// <summary>
    /// Shows the window over the map. If no location was bound, it falls back to the stored current
    /// location. It then either re-initialises stages and difficulty or, after the army view, only
    /// refreshes the Play button.
    /// </summary>
    public override void Show() {
        if (!MapWindow.IsInstantiatedAndShown()) {
            MapWindow.instance.Show();
        }
        MapWindow.instance.SetDepthed(true);
        if (location_info == null) {
            Debug.LogError(name + ". location_info == null! set userdata cur Location");
            location_info = UserDataStorage.currentLocation;
        }
        DiffEvoController.gameObject.SetActive(location_info.isEvoLocation);
        // For evo locations with location id 7 the evo selector is put into its fake shield state.
        DiffEvoController.setShieldToFakeState(location_info.isEvoLocation && location_info.location_id == 7);
        base.Show();
        if (TeamPanelWindow.IsInstantiatedAndShown()) {
            WindowManager.HideWindow(TeamPanelWindow.NAME);
        }
        TopPanel.instance.depthEnabled(true);
        ReCount();
        // A normal open re-initialises everything. Returning from the army view keeps the stages
        // and refreshes only the Play button.
        if (!fromArmy) {
            InitMonsterslInfoAndOpenHard();
        } else {
            playButtonState();
            fromArmy = false;
        }
        VoidDelegate slideProtocol = delegate {
            slider.SetActive();
            // && binds tighter than ||, so evo locations always allow sliding. Guild locations
            // allow it only with more than one level and when they are not only-first.
            slider.activeSlider = location_info.isEvoLocation || (location_info.sector_type == "GuildSector" && location_info.mapLevels.Count > 1) && !location_info.isOnlyFirstLocation;          
        };
        // The slider is activated half a second after showing rather than at once.
        Initializer.WaitForProcedure(0.5f, slideProtocol);
        TeamPanelWindow.instance.currentFightState = TeamPanelWindow.FightState.SINGLEPLAYER;
        FieldController.isMultiplayer = FieldController.isPvE = false;
        HasEssenceWindow.TryShowHasEssenceWindow();
    }

    /// <summary>
    /// Restores the map's depth, and restores the top panel's depth only if the team panel is not
    /// open, before hiding.
    /// </summary>
    public override void Hide() {
        MapWindow.instance.SetDepthed(false);
        if (!TeamPanelWindow.IsInstantiatedAndShown()) {
            TopPanel.instance.depthEnabled(false);
        }
        TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.CHOOSE_LEVEL_WINDOW_CLOSED);
        base.Hide();
    }
    
    /// <summary>
    /// Clears the slider drag and the contract slots, makes sure the map is shown, then hides this
    /// window.
    /// </summary>
    private void OnCloseBtnClicked() {
        slider.mouseDown = false;
        if (!MapWindow.IsInstantiatedAndShown()) {
            WindowManager.ShowWindow(MapWindow.NAME);
        }
        foreach (var description in contractDescriptions) {
            description.curContract = null;
        }
        WindowManager.HideWindow(ChooseLevelWindow.NAME);
    }

	/// <summary>
	/// Only plain "Sector" locations react. The difficulty is set without going through
	/// setOpenedDiff, then the nearest open level at or below the current index is opened.
	/// </summary>
	public void TryToOpenByCurrentHard(LevelData.HardType curHard) {
        if (location_info.sector_type == "Sector") {
            // The difficulty is turned into its integer and back, so the selector receives the
            // value its own mapping produces.
            DifItemsController.setCurrentHard(DifficultyItemsController.getHardByInt(DifficultyItemsController.getIntByHard(curHard)), false);
            openLastAvaibleLevel(location_info.current_level_index);           
        }
    }

    /// <summary>
    /// For evo locations the difficulty's integer is used as a level index. It switches only when
    /// that index exists in mapLevels.
    /// </summary>
    public void OpenByCurrentHardEvo(LevelData.HardType curHard) {
        int ind = DifficultyItemsController.getIntByHard(curHard);
        if (ind < location_info.mapLevels.Count) {
            SwitchToLevel(ind);
        }
    }

    /// <summary>
    /// Moves to the next active location of the main sector, if there is one, through the full
    /// ShowChooseLevel path.
    /// </summary>
    private void ShowNextLvl() {
        LocationData nextLocationData = MapManager.GetNextActiveLocationOnMainSector(location_info);
        if (nextLocationData != null) {
			ShowChooseLevel(nextLocationData);
        }
    }

	/// <summary>
	/// One-shot flag that makes setOpenedDiff pick the highest difficulty allowed for the current
	/// level. It is set in ShowChooseLevel and reset in InitMonsterslInfoAndOpenHard.
	/// </summary>
	private static bool OpenOnNormal = false;
	/// <summary>
	/// Walks down from the requested index until a level is not past the completion count on the
	/// selected difficulty. For example, trying 3 with 1 completion refuses 3 and 2 and switches to
	/// 1. Completion counts are never negative, so index 0 always opens.
	/// </summary>
	private void openLastAvaibleLevel(int tryToOpenLevel) {
		if (cantSwitchToCurrentLock(tryToOpenLevel)) {
			int prevLevIndex = tryToOpenLevel - 1;
			if (prevLevIndex >= 0) {
				openLastAvaibleLevel(prevLevIndex);
			}
		} else {
			SwitchToLevel(tryToOpenLevel);
		}
	}
    
    /// <summary>
    /// Moves to the previous active location of the main sector, if there is one.
    /// </summary>
    private void ShowPrevLvl() {
        LocationData prevLocationData = MapManager.GetPrevActiveLocationOnMainSector(location_info);
        if (prevLocationData != null) {
			ShowChooseLevel(prevLocationData);
        }
    }
    
    /// <summary>
    /// Activates or deactivates all three contract descriptions at once. UpdateContract then
    /// re-enables only the selected one.
    /// </summary>
    private void ContractsState(bool state) {
        foreach (var description in contractDescriptions) {
            description.gameObject.SetActive(state);
        }
    }
    
    /// <summary>
    /// Writes an hh:mm:ss countdown to the next 18:00 in server time. For example, at 20:30:15 the
    /// target is 18:00 the next day, which shows "21:29:45". At 10:00:00 the same day's 18:00 is
    /// used, which shows "08:00:00".
    /// </summary>
    private void SetFirstDescrTf() {
        TimeSpan timeLeft = UserDataStorage.serverNowTime.Date.AddDays(1) - UserDataStorage.serverNowTime;
        // The check is strictly after 18:00, so at exactly 18:00:00 the countdown reads "00:00:00"
        // and does not roll over a full day.
        if(UserDataStorage.serverNowTime > UserDataStorage.serverNowTime.Date.AddHours(18))
        {
            timeLeft = UserDataStorage.serverNowTime.Date.AddDays(1).AddHours(18) - UserDataStorage.serverNowTime;
        }
        else
        {
            timeLeft = UserDataStorage.serverNowTime.Date.AddHours(18) - UserDataStorage.serverNowTime;  
        }

        // Each component is padded to two digits. Hours come from TimeSpan.Hours, which never
        // exceeds 23 here because the target is under 24 hours away.
        string hour = timeLeft.Hours.ToString();
        if (hour.Length == 1) {
            hour = "0" +  hour;
        }
        string min = timeLeft.Minutes.ToString();
        if (min.Length == 1) {
            min = "0" + min;
        }
        string sec = timeLeft.Seconds.ToString();
        if (sec.Length == 1) {
            sec = "0" +  sec;
        }
        string day = hour + ":" + min + ":" + sec;
        
        FirstDescr_Tf.text = Localization.instance.Get("#event_refresh_in") + day;
    }

    /// <summary>
    /// Refreshes the countdown on every fixed step for event-sector levels that are available all
    /// seven days and have a description.
    /// </summary>
    private void FixedUpdate() {
        if (MapManager.instance.MapNowAtSectorType == SectorTypeEnum.EventSector && SecondDescr_Tf.text != string.Empty && curLevelInfo != null
            && curLevelInfo.unlockDays.Length == 7) {
            SetFirstDescrTf();
        }
    }
    
    /// <summary>
    /// Shows at most one contract: the one at the selected difficulty's index, if that slot exists,
    /// is not empty and holds a contract.
    /// </summary>
    public void UpdateContract() {
        ContractsState(false);
        int curSelectedInd = DifficultyItemsController.getIntByHard(DifItemsController.currentType);
        if (contractDescriptions.Count > curSelectedInd && !contractDescriptions[curSelectedInd].isEmpty && contractDescriptions[curSelectedInd].curContract != null) {
            contractDescriptions[curSelectedInd].gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Deducts guild statues of the given type. It has no floor check, so callers must check
    /// enoughtStatues first. Any other resource type deducts nothing.
    /// </summary>
    public void PayStatues(ResourceType curType, int quantity) {
        switch (curType) {
        case ResourceType.STATUE_1:
            UserDataStorage.Statue_1 -= quantity;
            break;
        case ResourceType.STATUE_2:
            UserDataStorage.Statue_2 -= quantity;
            break;
        case ResourceType.STATUE_3:
            UserDataStorage.Statue_3 -= quantity;
            break;
        case ResourceType.STATUE_4:
            UserDataStorage.Statue_4 -= quantity;
            break;
        case ResourceType.STATUE_5:
            UserDataStorage.Statue_5 -= quantity;
            break;
        }
    }
    
    /// <summary>
    /// True when the stock of that statue type covers the quantity. For example, 5 owned covers 3
    /// but not 6. Any non-statue type returns false.
    /// </summary>
    public bool enoughtStatues(ResourceType curType, int quantity) {
        bool res = false;
        switch (curType) {
        case ResourceType.STATUE_1:
            res = UserDataStorage.Statue_1 - quantity >= 0f;
            break;
        case ResourceType.STATUE_2:
            res = UserDataStorage.Statue_2 - quantity >= 0f;
            break;
        case ResourceType.STATUE_3:
            res = UserDataStorage.Statue_3 - quantity >= 0f;
            break;
        case ResourceType.STATUE_4:
            res = UserDataStorage.Statue_4 - quantity >= 0f;
            break;
        case ResourceType.STATUE_5:
            res = UserDataStorage.Statue_5 - quantity >= 0f;
            break;
        }
        return res;
    }
    
    /// <summary>
    /// Sets the Play button's state, sprite colour and label from the level's lock, mastery,
    /// contract, statues and cost. Later steps override earlier ones: green when earlier flags were
    /// set and statues suffice, grey for an impossible contract, yellow when energy is short.
    /// </summary>
    public void playButtonState() {
        MapLevelDataObscured curLev = location_info.mapLevels[location_info.current_level_index];
        bool isGuild = location_info.sector_type == "GuildSector";
        int curHardInd = DifficultyItemsController.getIntByHard(DifItemsController.currentType);

        ContractDescription curSelectedDescription = null;

        if (contractDescriptions.Count > curHardInd) {
            curSelectedDescription = contractDescriptions[curHardInd];
        }
        
        // The contract is treated as possible when there is no slot for this difficulty, no
        // contract, an empty slot, a possible contract, or an evo location.
        bool contractPossible = curSelectedDescription == null || curSelectedDescription.curContract == null || curSelectedDescription.curContract.isPossible || curSelectedDescription.isEmpty
			|| location_info.isEvoLocation;
        
        // With CheatMenu.levelsLocked off, every level counts as unlocked.
        bool curLevelIsUnlocked = MapLevelDataObscured.IsLevelUnlocked(curLev) || !CheatMenu.levelsLocked;
        // Non-guild levels always pass. Guild levels need enough statues of the entry type.
        bool guildEnoughtStatues = isGuild && enoughtStatues((ResourceType)(int)guildData.enterType, guildData.quantity) || !isGuild;
        // Operator precedence makes this (unlocked and not mastered) or evo or only-first, and the
        // whole result is then ANDed with the statue check.
        playEnabled = (curLevelIsUnlocked && !monsterChecks[location_info.current_level_index].isMastered || (location_info.isEvoLocation || location_info.isOnlyFirstLocation)) && guildEnoughtStatues;
        playButton.isEnabled = playEnabled;
        // This is the only place contractNotGood is cleared, and it requires enough statues. While
        // statues are short, Play and Auto-complete clicks stay gated.
        if (notEnoughtCost || contractNotGood) {
            if(guildEnoughtStatues)
            {
                MyUtil.SetUIButtonSprite(UIButtonType.Green, playButton, playButtonTF);
                notEnoughtCost = false;
                contractNotGood = false;
            }
        }
        playButtonTF.color = playEnabled ? MyUtil.BUTTON_LABEL_GREEN_COLOR : MyUtil.BUTTON_LABEL_DISABLED;
        // An impossible contract greys the button and re-arms the gate even if it was just cleared
        // above.
        if (!contractPossible) {
            MyUtil.SetUIButtonSprite(UIButtonType.Grey, playButton, playButtonTF);
            contractNotGood = true;
        }
        // Guild levels show the statue quantity as their cost. Other levels show the energy cost,
        // where -1 means no cost label.
        int needEnergy = isGuild ? guildData.quantity : getCurrentEnergyCost();
        // The yellow "not enough" state appears only if the button is enabled, energy is below the
        // cost, and the contract is possible.
        if (needEnergy != -1) {
            if (playEnabled && UserDataStorage.Energy < needEnergy && contractPossible) {
                playButtonTF.color = Color.red;
                notEnoughtCost = true;
                MyUtil.SetUIButtonSprite(UIButtonType.Yellow, playButton, playButtonTF);
            }
            // The suffix is the entry type's name in lower case inside brackets; other levels use
            // the energy tag.
            string isGuildText = isGuild ?  "[" + guildData.enterType.ToString().ToLower() + "]" : "[energy]  ";
            // The label reads "fight" for a zero cost or when the player's level is below
            // Constants.energy_rank_lock; otherwise it shows the cost and tag, for example
            // "6[energy]  ".
            playButtonTF.text = needEnergy == 0 || UserDataStorage.Level < Constants.energy_rank_lock ? Localization.instance.Get("#fight") : needEnergy + isGuildText;
        } else {
            playButtonTF.text = string.Empty;
        }
        
    }

    /// <summary>
    /// Energy cost for a level at a difficulty, or 0 for null info. Higher difficulties use their
    /// own cost when it is non-zero. Otherwise they add the heroic modifier to the normal cost, so
    /// a normal cost of 6 with a modifier of 2 gives 8 on any higher difficulty.
    /// </summary>
    public static int getCurrentEnergyCostByLevel(LevelInfoData curLevInfo, LevelData.HardType curHard = LevelData.HardType.NORMAL) {
        int curEnergyNeed = 0;
        if (curLevInfo != null) {
            switch (curHard) {
            case LevelData.HardType.NORMAL:
                curEnergyNeed = curLevInfo.energyNormalCost;
                break;
            case LevelData.HardType.HEROIC:
                // Every higher difficulty falls back to the same heroic modifier, not to one of
                // its own.
                curEnergyNeed = curLevInfo.energyHeroicCost != 0 ? curLevInfo.energyHeroicCost : curLevInfo.energyNormalCost + Constants.energy_cost_heroic_modif;
                break;
            case LevelData.HardType.CHAMPION:
                curEnergyNeed = curLevInfo.energyChampCost != 0 ? curLevInfo.energyChampCost : curLevInfo.energyNormalCost + Constants.energy_cost_heroic_modif;
                break;
            case LevelData.HardType.EMPEROR:
                curEnergyNeed = curLevInfo.energyEmpCost != 0 ? curLevInfo.energyEmpCost : curLevInfo.energyNormalCost + Constants.energy_cost_heroic_modif;
                break;
            case LevelData.HardType.GOD:
                curEnergyNeed = curLevInfo.energyGodCost != 0 ? curLevInfo.energyGodCost : curLevInfo.energyNormalCost + Constants.energy_cost_heroic_modif;
                break;
            }
        }

        return curEnergyNeed;
    }
    
    /// <summary>
    /// The current level's energy cost at the selected difficulty. It returns 0 when no location is
    /// bound, the index is out of range, or the level entry is null.
    /// </summary>
    public int getCurrentEnergyCost() {
        int curEnergyNeed = 0;
        if (location_info != null && location_info.current_level_index < location_info.mapLevels.Count) {
            MapLevelDataObscured curLevel = location_info.mapLevels[location_info.current_level_index];
            if (curLevel != null) {
                LevelInfoData curLevInfo = LevelInfoDataHelper.GetLevelInfoData(curLevel);
                curEnergyNeed = getCurrentEnergyCostByLevel(curLevInfo, DifItemsController.currentType);                
            }
        }
        return curEnergyNeed;
    }

    /// <summary>
    /// Item count needed to auto-complete the current level. Missing level info falls back to the
    /// default constant and logs an error.
    /// </summary>
    public int GetCurrentAutoCompleteCost() {
        int cost = 0;
        MapLevelDataObscured curLevel = location_info.mapLevels[location_info.current_level_index];
        LevelInfoData curLevInfo = LevelInfoDataHelper.GetLevelInfoData(curLevel);
        if (curLevInfo != null) {
            cost = curLevInfo.GetAutoCompleteCost();
        } else {
            cost = Constants.DEFAULT_AUTOCOMPLETE_COST;
            Debug.LogError("GetCurrentAutoCompleteCost. curLevInfo == null!");
        }
        return cost;
    }
        
    /// <summary>
    /// Pulses a label. After 0.35 s it grows over 0.14 s to the given size plus 10 units in x and
    /// y, then shrinks back to that size. Callers pass the first captured scale so repeated pulses
    /// do not grow the base size.
    /// </summary>
    public void ShowTweened(UILabel labelToSize, Vector3 oldSize) {
        Vector3 textSize = oldSize;   
        Vector3 buttonBaseScale = textSize;
        // The growth is an absolute +10 and not a factor, so small labels pulse relatively more
        // than large ones.
        buttonBaseScale.x += 10;
        buttonBaseScale.y += 10;
        
        // Runs when the grow tween ends and tweens the label back to the passed size.
        TweenDelegate.TweenCallback callback = delegate {
            Holoville.HOTween.HOTween.To(labelToSize.transform,
                                         ChooseLevelWindow.SHOW_IN_TWEEN_TIME * 2,
                                         new TweenParms().Prop("localScale", textSize)
                                         );
        };
        
        Holoville.HOTween.HOTween.To(labelToSize.transform,
                                     ChooseLevelWindow.SHOW_IN_TWEEN_TIME * 2,
                                     new TweenParms().Prop("localScale", buttonBaseScale).Delay(ChooseLevelWindow.SHOW_IN_TWEEN_TIME * 5).OnComplete(callback)
                                     );
        
    }

    /// <summary>
    /// Pulses the swords sprite to 1.3 times its first captured scale and back, with the same
    /// timing as ShowTweened.
    /// </summary>
    public virtual void ShowSwordsTweened(UISprite SwordsSprite) {
        // The scale is captured only once, so a pulse that starts while another runs still returns
        // to the true size.
        if (swordsScale == Vector3.zero) {
            swordsScale = SwordsSprite.transform.localScale;
        }
        Vector3 befBaseScale = swordsScale;   
        Vector3 buttonBaseScale = befBaseScale;
        buttonBaseScale.x *= ChooseLevelWindow.CHOSEN_SCALE.x;
        buttonBaseScale.y *= ChooseLevelWindow.CHOSEN_SCALE.y;

        TweenDelegate.TweenCallback callback = delegate {
            Holoville.HOTween.HOTween.To(SwordsSprite.transform,
                                         ChooseLevelWindow.SHOW_IN_TWEEN_TIME * 2,
                                         new TweenParms().Prop("localScale", swordsScale)
                                         );
        };
        
        Holoville.HOTween.HOTween.To(SwordsSprite.transform,
                                     ChooseLevelWindow.SHOW_IN_TWEEN_TIME * 2,
                                     new TweenParms().Prop("localScale", buttonBaseScale).Delay(ChooseLevelWindow.SHOW_IN_TWEEN_TIME * 5).OnComplete(callback)
                                     );
        
    }

    /// <summary>
    /// Writes the recommended-rank hint. The rank is round(base × difficulty multiplier +
    /// difficulty offset), and the player's level minus that rank picks the template and difficulty
    /// word. For example, base 10, multiplier 1.5 and offset 2 give 17, and a level-12 player (−5)
    /// gets the "hard" template and word.
    /// </summary>
    private void updateRecomendRank() {
        // The hint shows only when the level has a base recommendation above 0. The current-rank
        // label is always hidden here.
        RecomendRankTF.enabled = curLevelInfo.recommendRank > 0;
        RecomendCurRankTF.enabled = false;
        int recommendRank = Mathf.RoundToInt(curLevelInfo.recommendRank * getCurrentRankAddByHard() + getCurrentFakeRankMultByHard());
        float rankdif = UserDataStorage.Level - recommendRank;

        // The template uses three bands: −3 or less, +3 or more, and the range in between.
        if (rankdif <= -3) {
            RecomendRankTF.text = Localization.instance.Get("#choose_lvl_recomend_level_to_open_hard");
        } else if (rankdif >= 3) {
            RecomendRankTF.text = Localization.instance.Get("#choose_lvl_recomend_level_to_open_easy");
        } else {
            RecomendRankTF.text = Localization.instance.Get("#choose_lvl_recomend_level_to_open");
        }

        // The hidden current-rank label holds the base rank, not the adjusted one.
        RecomendCurRankTF.text = curLevelInfo.recommendRank + string.Empty;

        // The %dif% word uses six bands: 3 and up casual, 1 to 2 easy, −2 to 0 normal, −5 to −3
        // hard, −9 to −6 extreme, and below −9 nightmare.
        if (rankdif >= 3) {
            RecomendRankTF.text = RecomendRankTF.text.Replace("%dif%", Localization.instance.Get("#choose_lvl_recomend_level_casual"));
        } else if (rankdif >= 1) {
            RecomendRankTF.text = RecomendRankTF.text.Replace("%dif%", Localization.instance.Get("#choose_lvl_recomend_level_easy"));
        } else if (rankdif >= -2) {
            RecomendRankTF.text = RecomendRankTF.text.Replace("%dif%", Localization.instance.Get("#choose_lvl_recomend_level_normal"));
        } else if (rankdif >= -5) {
            RecomendRankTF.text = RecomendRankTF.text.Replace("%dif%", Localization.instance.Get("#choose_lvl_recomend_level_hard"));
        } else if (rankdif >= -9) {
            RecomendRankTF.text = RecomendRankTF.text.Replace("%dif%", Localization.instance.Get("#choose_lvl_recomend_level_extrime"));
        } else {
            RecomendRankTF.text = RecomendRankTF.text.Replace("%dif%", Localization.instance.Get("#choose_lvl_recomend_level_nightmare"));
        }
        // %val% is the adjusted rank, so it can differ from the base shown in the hidden label.
        RecomendRankTF.text = RecomendRankTF.text.Replace("%val%", recommendRank + string.Empty);
    }
    
    /// <summary>
    /// Makes a level current and rebuilds the UI around it. It resets elite state, applies the
    /// mastered and lock refusals, and then updates the titles, contracts, capture text, rewards,
    /// decor and progress. It ends by refreshing all bottom buttons. start_show skips the mastered
    /// refusal for the opening call.
    /// </summary>
    public void SwitchToLevel(int cur_level_ind, bool start_show = false) {
        // The elite countdown and the battlefield's elite and rainbow chances are cleared first,
        // so a refused switch does not leave the old level's values visible.
        CanCaptureEliteDescr.enabled = false;
        shouldCountReduction = false;
        UserDataStorage.UpdateEliteChanceReduction();
        UserDataStorage.UpdateRainbowChanceReduction();
        BattlefieldWindow.instance.SetEliteChance(false, 0f);
        BattlefieldWindow.instance.SetRainbowChance(false, 0);
        int index = cur_level_ind;
        MapLevelDataObscured curLevel = location_info.mapLevels[index];
        
        // Indexes beyond the number of stage covers are ignored.
        if (index + 1 > _monsterCovers.Count) {
            return;
        }
         
        // A user click on a mastered stage in a non-evo location does not switch. It pulses that
        // stage's label if it is not already current.
        if (monsterChecks[index].isMastered && !location_info.isEvoLocation && !start_show) {
            if (location_info.current_level_index != index) {
                if (oldScale == Vector3.zero) {
                    oldScale = monsterInfoLabel[index].transform.localScale;
                }
                ShowTweened(monsterInfoLabel[index], oldScale);
            }
            return;
        }
        // With level locking on, a locked level or one past the completion count is refused for
        // regular locations. The current cover and its swords pulse as feedback. Evo, only-first
        // and guild levels continue.
        if (CheatMenu.levelsLocked) {
            if (!MapLevelDataObscured.IsLevelUnlocked(curLevel) || cantSwitchToCurrentLock(index)) {
                if (!location_info.isEvoLocation && !location_info.isOnlyFirstLocation && curLevel.sector_type != "GuildSector") {
                    if (location_info.current_level_index != index) {  
                        _monsterCovers [location_info.current_level_index].ShowNewTweened(false);
                        ShowSwordsTweened(monsterFightSpites[location_info.current_level_index]);
                    }            
                    return;
                }
            }
        }
        // The index is stored unless the location is only-first and not a "Level", which stays at
        // index 0.
        if (!location_info.isOnlyFirstLocation || (location_info.isOnlyFirstLocation && location_info.type == "Level")) {
            location_info.current_level_index = index;
        }

        if (location_info.sector_type == "GuildSector") {
            guildData = GuildSectorDataHelper.getGuildLevelData(curLevel);
        } else {
            guildData = null;
        }
        // curLevelInfo must be set before updateRecomendRank and all the later steps that read it.
        curLevelInfo = LevelInfoDataHelper.GetLevelInfoData(curLevel);
        updateRecomendRank();

		// The map's current level moves forward to this level only outside event sectors, when
		// SortLevelData orders the old one before it, and when Play was enabled after the previous
		// refresh.
		bool curStakeCompareResult = MapLevelDataObscured.SortLevelData(MapManager.instance.curent_level, curLevel) == -1;
		if (MapManager.instance != null && MapManager.instance.MapNowAtSectorType != SectorTypeEnum.EventSector && curStakeCompareResult && playEnabled) {
			MapManager.instance.curent_level = curLevel;
		}
        
        // The Army button is usable when the level is unlocked, locking is off, or the location is
        // evo or only-first.
        bool curLevelIsUnlocked = MapLevelDataObscured.IsLevelUnlocked(curLevel) || !CheatMenu.levelsLocked || location_info.isEvoLocation || location_info.isOnlyFirstLocation;
        armyButton.GetComponent <UIImageButton> ().isEnabled = curLevelIsUnlocked;
        armyButtonTF.color = curLevelIsUnlocked ? MyUtil.BUTTON_LABEL_YELLOW_COLOR : MyUtil.BUTTON_LABEL_DISABLED;
        // The sector type loses "Sector" and is lower-cased to build a localisation key. For
        // example, "EventSector", type "Level", sector 2, location 5 and index 2 give
        // "#eventlevel_2_5_name" followed by " 3".
        string curDebugSectorString = location_info.sector_type.Replace("Sector", string.Empty).ToLower();
        
        string unlockLevelDescr = Localization.instance.Get("#" + curDebugSectorString + location_info.type.ToLower() + "_" + location_info.sector_id + "_" + location_info.location_id + "_name") + " " + (location_info.current_level_index + 1);
        // Statue tags are removed from the localised name so the title shows plain text.
        unlockLevelDescr = unlockLevelDescr.Replace("[statue_1]", string.Empty);
        unlockLevelDescr = unlockLevelDescr.Replace("[statue_2]", string.Empty);
        unlockLevelDescr = unlockLevelDescr.Replace("[statue_3]", string.Empty);
        unlockLevelDescr = unlockLevelDescr.Replace("[statue_4]", string.Empty);
        unlockLevelDescr = unlockLevelDescr.Replace("[statue_5]", string.Empty);
        
        // This groups as only-first, or (not evo and event sector), or guild, or castle. Guild and
        // castle titles therefore go to the top panel even for evo locations.
        bool needToShowCurLevelTitleAtTopPanel = 
            location_info.isOnlyFirstLocation ||
                (
                    !location_info.isEvoLocation && 
                    MapManager.instance.MapNowAtSectorType == SectorTypeEnum.EventSector ||
                ChooseLevelWindow.instance.location_info.sector_type == "GuildSector" ||
                ChooseLevelWindow.instance.location_info.sector_type == "CastleSector"
                );

        if (!needToShowCurLevelTitleAtTopPanel) {
            Tilte_TF.text = unlockLevelDescr;
        }
        ExtraTilte_TF.text =  unlockLevelDescr;
        ExtraTilte_TF.gameObject.SetActive(needToShowCurLevelTitleAtTopPanel);
        // Evo locations mirror the main selector's fake type on the evo selector.
        if (location_info.isEvoLocation) {
            DiffEvoController.setEvoState(DifItemsController.fakeType);
        }
        
        MapLevelDataObscured curMapLevel = location_info.mapLevels[location_info.current_level_index];

        CheckActiveGuildContainers();

        // Outside event sectors contracts are shown. Guild levels fill their guild rewards, other
        // levels write the capture text and count elite reduction only when monsters can be
        // caught, and both initialise contracts for the level.
        if (MapManager.instance.MapNowAtSectorType != SectorTypeEnum.EventSector) {

            Rewards_TF.enabled = false;
            ContractsState(true);
            SecondDescr_Tf.text = string.Empty;
            FirstDescr_Tf.text = string.Empty;
            if (MapManager.instance.MapNowAtSectorType == SectorTypeEnum.GuildSector) {
                InitGuildRewardsContainer();
                ContractHandler.instance.initLevelContracts(this.curLevelInfo);
            } else {
                string descr = string.Empty;
                shouldCountReduction = true;
                if (this.curLevelInfo.catch_coef != 0) {
                    descr = Localization.instance.Get("#choose_level_can_capture");
                } else if (MapLevelDataObscured.can_capture_alternate_descr == curMapLevel) {
                    descr = Localization.instance.Get("#choose_level_can_capture_alternate_descr");
                } else {
                    descr = Localization.instance.Get("#choose_level_cant_capture");
                    shouldCountReduction = false;
                }

                // The capture label sits at y 20 when the level can catch monsters and at −20
                // otherwise.
                float wtf = this.curLevelInfo.catch_coef != 0f ? 20f : -20f;

                CanCaptureDescr.text = descr;
                CanCaptureDescr.transform.localPosition = new Vector3(CanCaptureDescr.transform.localPosition.x, wtf, CanCaptureDescr.transform.localPosition.z);
                // The elite countdown tip shows only while reduction is being counted, which the
                // capture branches above decide.
                CanCaptureEliteDescr.enabled = shouldCountReduction;
                UpdateCanCaptureText();
                CanCatchMonsterContainer.gameObject.SetActive(this.curLevelInfo.catch_coef != 0);
                ContractHandler.instance.initLevelContracts(this.curLevelInfo);
            }
        } else {
            // In event sectors only "Special" locations keep contracts. Other event locations
            // remove them from the contract handler and clear every slot.
            ContractsState(location_info.type == "Special");
            if (location_info.type != "Special") {
                ContractHandler.instance.RemuveContracts();
                foreach (var description in contractDescriptions) {
                    description.curContract = null;
                }
            } else {
                ContractHandler.instance.initLevelContracts(this.curLevelInfo);
            }
            if (location_info.type != "Special") {
                SecondDescr_Tf.text = Localization.instance.Get("#event_description_" + curLevel.sector_id + "_" + curLevel.location_id);
            } else {
                SecondDescr_Tf.text = Localization.instance.Get("#event_description_special");
            }
            Rewards_TF.enabled = true;
            Rewards_TF.text = Localization.instance.Get("#event_rewards_" + curLevel.sector_id + "_" + curLevel.location_id);
            // Levels open on all seven days show the 18:00 countdown; others list their opening
            // days.
            if (this.curLevelInfo.unlockDays.Length == 7) {
                SetFirstDescrTf();
            } else {
                string listOfDays = string.Empty;
                for (int i = 0; i < this.curLevelInfo.unlockDays.Length; i++) {
                    DayOfWeek more = this.curLevelInfo.unlockDays[i];
                    listOfDays += MyUtil.GetDayStringWithLoc(more) + " / ";
                }
                // The final " / " is removed, so two days give for example "Mon / Thu" in the
                // localised day names.
                if (listOfDays != string.Empty) {
                    listOfDays = listOfDays.Remove(listOfDays.Length - 3);
                }
                FirstDescr_Tf.text = Localization.instance.Get("#event_avaibale_in") + listOfDays;
            }
        }

        UpdateContract();
        
        // The stored furthest progress grows as an ordered (sector, location, level) triple, and
        // only for regular "Sector" levels. For example, a stored 2/3/4 and a shown 2/4/1 become
        // 2/4/1 because the location is greater.
        if (curLevel.type == "Level" && curLevel.sector_type == "Sector") {
            if ((int)curLevel.sector_id > UserDataStorage.lastSectorId) {
                UserDataStorage.lastSectorId = curLevel.sector_id;
                UserDataStorage.lastLocationId = curLevel.location_id;
                UserDataStorage.lastLevelId = curLevel.level_id;
            } else if ((int)curLevel.sector_id == UserDataStorage.lastSectorId && (int)curLevel.location_id > UserDataStorage.lastLocationId) {
                UserDataStorage.lastLocationId = curLevel.location_id;
                UserDataStorage.lastLevelId = curLevel.level_id;
            } else if ((int)curLevel.sector_id == UserDataStorage.lastSectorId && (int)curLevel.location_id == UserDataStorage.lastLocationId && (int)curLevel.level_id > UserDataStorage.lastLevelId) {
                UserDataStorage.lastLevelId = curLevel.level_id;
            }
        }
        
        // The sky crossfades unless this is the opening call. All covers are unlit first, then the
        // selected cover gets its light and swaps its normal stand for the current-stand marker.
        InitMonsterDecor(this.curLevelInfo.decorName, start_show);
        setAllLightsOff();
        Transform lightMonsterTransform = _monsterCovers[index].transform.Find("light");
        if(lightMonsterTransform != null) lightMonsterTransform.gameObject.SetActive(true);
                
        Transform podstavkaMonsterTransform = _monsterCovers[index].transform.Find("currentPodstavka");
        if(podstavkaMonsterTransform != null) podstavkaMonsterTransform.gameObject.SetActive(true);
        
        podstavkaMonsterTransform = _monsterCovers[index].transform.Find("podstavka");
        if(podstavkaMonsterTransform != null) podstavkaMonsterTransform.gameObject.SetActive(false);

        // Checks and stage labels are refreshed before SetBottompartToEvo decides which sections
        // are visible.
        reSetCompletedCount();
        SetBottompartToEvo();
        // Evo capture slots are centred on x = (i + 1 − (n + 1) / 2) × 100, so five slots sit at
        // −200 to 200. Each unused slot shifts the container by 50. For example, 3 monsters out of
        // 5 slots move the container from 34 to 134, which puts the visible ones at −66, 34 and
        // 134, centred on 34.
        if (location_info.isEvoLocation) {
            List<int> monsters_to_show = new List<int>();
            Transform monstersContainer = CanCaptureEvo.transform.Find("LevelMonsters");
            monstersContainer.localPosition = new Vector3(34f, monstersContainer.localPosition.y, monstersContainer.localPosition.z);
            if (this.curLevelInfo.monsterCover.Length > 0) {
                monsters_to_show = new List<int>(this.curLevelInfo.monsterCover);
            }
            for (int i = 0; i < _CanCatchEvo.Count; i++) {
                _CanCatchEvo[i].transform.localPosition = new Vector3((i + 1 - (_CanCatchEvo.Count + 1) / 2f) * LEVEL_REV_DIST, _CanCatchEvo[i].transform.localPosition.y, _CanCatchEvo[i].transform.localPosition.z);
                if (i < monsters_to_show.Count) {
                    _CanCatchEvo[i].gameObject.SetActive(true);
                    _CanCatchEvo[i].Data = MonsterDataHelper.GetMonsterDataById(monsters_to_show[i], true);                
                    _CanCatchEvo[i].Data.Owner = MonsterData.OwnerType.ENEMY;
                    // A boss stays a black silhouette until its level has been completed.
                    if (_CanCatchEvo[i].Data.monster_class == MonsterData.Class.BOSS && !UserDataStorage.LevelCompleted(this.curLevelInfo.mapLevel)) {
                        _CanCatchEvo[i].Image.color = Color.black;
                    }
                } else {
                    _CanCatchEvo[i].gameObject.SetActive(false);
                    monstersContainer.localPosition = new Vector3(monstersContainer.localPosition.x + LEVEL_REV_DIST / 2f, monstersContainer.localPosition.y, monstersContainer.localPosition.z);
                }
            }
        } else if (location_info.sector_type != "EventSector") {
            // Regular sectors fill the capture slots from the level's cover list, starting the
            // container at x 205.
            List<int> monsters_to_show = new List<int>();
            Transform monstersContainer = CanCatchMonsterContainer;
            monstersContainer.localPosition = new Vector3(205f, monstersContainer.localPosition.y, monstersContainer.localPosition.z);
            if (this.curLevelInfo.monsterCover.Length > 0) {
                monsters_to_show = new List<int>(this.curLevelInfo.monsterCover);
            }
            // When the cover list leaves slots free outside guilds, guaranteed monsters are added
            // while the level is uncompleted, then the most recent monsters. Anything past the
            // slot count is not shown.
            if (monsters_to_show.Count < _CanCatchMonster.Count && location_info.sector_type != "GuildSector") {
                bool curLevelCompleted = UserDataStorage.LevelCompleted (this.curLevelInfo.mapLevel);
                foreach (int curGuarentedMonster in this.curLevelInfo.GetGuaranteedDicOnLevel()) {
                    if (!curLevelCompleted) {
                        monsters_to_show.Add(curGuarentedMonster);
                    }
                }
                List<int> curmostRecent = this.curLevelInfo.GetMostRecentMonsters();
                foreach (int curMonst in curmostRecent) {
                    monsters_to_show.Add(curMonst);
                }
            }
            // Slots are positioned and filled like the evo row, but unused slots here do not shift
            // the container.
            for (int i = 0; i < _CanCatchMonster.Count; i++) {
                _CanCatchMonster[i].transform.localPosition = new Vector3((i + 1 - (_CanCatchMonster.Count + 1) / 2f) * LEVEL_REV_DIST, _CanCatchMonster[i].transform.localPosition.y, _CanCatchMonster[i].transform.localPosition.z);
                if (i < monsters_to_show.Count) {
                    _CanCatchMonster[i].gameObject.SetActive(true);
                    _CanCatchMonster[i].Data = MonsterDataHelper.GetMonsterDataById(monsters_to_show[i], true);                
                    _CanCatchMonster[i].Data.Owner = MonsterData.OwnerType.ENEMY;
                    var labelShower = _CanCatchMonster [i].transform.Find("RarityContainer").GetComponent <RarityContainer> ();
                    labelShower.SetMonsterData(_CanCatchMonster[i].Data);   
                } else {
                    _CanCatchMonster[i].gameObject.SetActive(false);
                }
            }
            
            // Builds the reward preview. A completed level keeps only gold from its base list. Gem
            // and experience rewards for the current difficulty are added when positive. Wood,
            // stone and gold chests appear only while the level is not completed on that
            // difficulty, and the premium chest only before the first completion.
            List<LevelReward> ShowRewards = new List<LevelReward>(this.curLevelInfo.Rewards);
            bool curLevelCompleted_1 = UserDataStorage.LevelCompleted(curLevel);
            bool curLevelCompletedAtCurrentHard = this.curLevelInfo.LevelIsCompletedAtCurrentHard(DifItemsController.currentType);
            if (curLevelCompleted_1) {
                ShowRewards = ShowRewards.FindAll(delegate(LevelReward obj) {
                    return obj.Type == LevelReward.RewardType.GOLD;
                });
            }
            LevelReward gemRew = this.curLevelInfo.GetGemRewardForHardType(DifItemsController.currentType);
            if (gemRew != null && gemRew.quantity > 0) {
                ShowRewards.Add(gemRew);
            }  
            LevelReward expRew = this.curLevelInfo.GetExpRewardForHardType(DifItemsController.currentType);
            if (expRew != null && expRew.quantity > 0) {
                ShowRewards.Add(expRew);
            } 
            if (!curLevelCompletedAtCurrentHard) {
                if (this.curLevelInfo.woodRewardQuantity > 0) {
                    LevelReward wood = new LevelReward(LevelReward.RewardType.WOOD, this.curLevelInfo.woodRewardQuantity);
                    ShowRewards.Add(wood);
                }
                if (this.curLevelInfo.stoneRewardQuantity > 0) {
                    LevelReward stone = new LevelReward(LevelReward.RewardType.STONE, this.curLevelInfo.stoneRewardQuantity);
                    ShowRewards.Add(stone);
                }
                if (this.curLevelInfo.goldChestCount > 0) {
                    LevelReward goldChest = new LevelReward(LevelReward.RewardType.GOLD_CHEST, this.curLevelInfo.goldChestCount);
                    ShowRewards.Add(goldChest);
                }
            }
            if (this.curLevelInfo.premChestCount > 0 && !curLevelCompleted_1) {
                LevelReward prem = new LevelReward(LevelReward.RewardType.PREMIUM_CHEST, this.curLevelInfo.premChestCount);
                ShowRewards.Add(prem);
            }
            Transform ShowRewardsParent = ShowLevelRewards.transform.Find("Rewards");
            // Old icons are destroyed in reverse order. Destroy takes effect at the end of the
            // frame, so they still count as children until then.
            for (int i = ShowRewardsParent.childCount - 1; i > -1; i--) {
                Destroy(ShowRewardsParent.GetChild(i).gameObject);
            }
            // At most four icons are shown, with totalNum = shown + 1. For example, 3 rewards sit
            // at −100, 0 and 100. Four rewards use the tighter 80 spacing with a −15 shift, giving
            // −135, −55, 25 and 105.
            for (int i = 0; i < Mathf.Min(ShowRewards.Count, maxCompleteLevelRewards); i++) {
                CreateReward(ShowRewards[i], i + 1, Mathf.Min(ShowRewards.Count, maxCompleteLevelRewards) + 1, ShowLevelRewards.transform.Find("Rewards"));
            }
        } else {
            // Event sectors show the gold mine, one gold icon per chest quantity, and sum the
            // quantities into the total label.
            List<LevelReward> ShowRewards = new List<LevelReward>();
            int totalCount = 0;
            foreach (var quant in this.curLevelInfo.GoldMineChestQuantity) {
                LevelReward goldMine = new LevelReward(LevelReward.RewardType.GOLD, quant);
                ShowRewards.Add(goldMine);
                totalCount += quant;
            }
            
            UILabel toShowOrNotToShow = GoldMineLable;
            // The gold mine labels and icons show only for location id 8, not for "Special"
            // locations, and only when the total is non-zero.
            bool needshow = totalCount != 0 && location_info.location_id == 8 && location_info.type != "Special";
            GoldMineCount.enabled = toShowOrNotToShow.enabled = needshow;
            GoldMineCount.text = Localization.instance.Get("#gold_mine_quant_descr").Replace("%val%", totalCount + string.Empty);
            
            Transform ShowRewardsParent = GoldMine.transform.Find("Rewards");
            for (int i = ShowRewardsParent.childCount - 1; i > -1; i--) {
                Destroy(ShowRewardsParent.GetChild(i).gameObject);
            }
            // All chest icons are created, but their spacing uses the count capped at four.
            for (int i = 0; i < ShowRewards.Count; i++) {
                if (location_info.location_id == 8 && location_info.type != "Special") {
                    CreateReward(ShowRewards[i], i + 1, Mathf.Min(ShowRewards.Count, maxCompleteLevelRewards) + 1, GoldMine.transform.Find("Rewards"), true);
                }
            }
        }
        
        
        // Outside event sectors, an "armyModified" signal is sent to the contract handler after
        // the level's contracts have been set up.
        if (MapManager.instance.MapNowAtSectorType != SectorTypeEnum.EventSector) {
            ContractHandler.instance.GetSignal("armyModified", string.Empty);
        }
        
        // Button state is refreshed in this order: Play first, then the layout, then the
        // event-level override, so the last call decides the final layout.
        playButtonState();

        RecountButton();
        checkNotEvoButtons();
    }

    /// <summary>
    /// Writes the elite and rainbow catch chances for the selected difficulty and the player's
    /// reduction tip, then passes both chances to the battlefield window. It is called from
    /// SwitchToLevel and from Update once the reduction timeout passes.
    /// </summary>
    private void UpdateCanCaptureText() {
        UserDataStorage.UpdateRainbowChanceReduction();
        UserDataStorage.UpdateEliteChanceReduction();
        
        MapLevelDataObscured curLevel = location_info.mapLevels[location_info.current_level_index];
        var curLevelData = NewLevelDataHelper.GetLevelData(curLevel);

        // Both chances come from the level data after the reductions were brought up to date.
        float probability = curLevelData.GetEliteCatchChance(DifItemsController.currentType);
        float rainbowProb = curLevelData.GetRainbowCatchChance(DifItemsController.currentType);
        string inLevelTip = string.Empty;
        string subFromPlayerTip = string.Empty;
        switch (DifItemsController.currentType) {
            case LevelData.HardType.NORMAL:
            inLevelTip = "#choose_level_elit_chance_normal";
            subFromPlayerTip = Mathf.RoundToInt(Constants.INBORN_CHANCE_SUBTR * 100f) +string.Empty;
            break;
            case LevelData.HardType.HEROIC:
            inLevelTip = "#choose_level_elit_chance_heroic";
            subFromPlayerTip = Mathf.RoundToInt(Constants.INBORN_HEROIC_CHANCE_SUBTR * 100f) +string.Empty;
            break;
            case LevelData.HardType.CHAMPION:
            inLevelTip = "#choose_level_elit_chance_champ";
            subFromPlayerTip = Mathf.RoundToInt(Constants.INBORN_CHAMPION_CHANCE_SUBTR * 100f) +string.Empty;
            break;
            case LevelData.HardType.EMPEROR:
            inLevelTip = "#choose_level_elit_chance_emp";
            subFromPlayerTip = Mathf.RoundToInt(Constants.INBORN_EMPEROR_CHANCE_SUBTR * 100f) +string.Empty;
            break;
            case LevelData.HardType.GOD:
            inLevelTip = "#choose_level_elit_chance_god";
            subFromPlayerTip = Mathf.RoundToInt(Constants.INBORN_GOD_CHANCE_SUBTR * 100f) +string.Empty;
            break;
        }
        // A chance of 0 or less switches to the "chance ended" template.
        if (probability <= 0f) {
            inLevelTip = "#choose_level_elit_chance_end";
        }
        // Chances are shown as rounded percentages, so 0.137 becomes 14. Mathf.RoundToInt sends
        // exact halves to the even neighbour.
        string curText = Localization.instance.Get(inLevelTip).Replace("%val%", Mathf.RoundToInt(100f * probability) + string.Empty);
        curText = curText.Replace("%val1%", Mathf.RoundToInt(100f * rainbowProb) + string.Empty);
        // Levels that cannot catch monsters get an empty elite text.
        CanCaptureElite.text = curLevelInfo.catch_coef != 0 ? curText : string.Empty;

        // The full-description tip is used when the player has no elite reduction; otherwise the
        // partial one is used with the difficulty's subtraction percentage.
        string playerTip = Localization.Localize(UserDataStorage.eliteChanceReduction == 0 ? "#elite_chance_description_full" : "#elite_chance_description");
        playerTip = playerTip.Replace("%val%", subFromPlayerTip);
        CanCaptureEliteDescr.tipString = playerTip;
        int tipStringSecondsTimeout = Constants.elite_reduction_timeout;
        // The countdown ends at the last reduction time plus the Constants.elite_reduction_timeout
        // span, the same deadline Update checks.
        CanCaptureEliteDescr.timeToCount = UserDataStorage.lastEliteReducionTime + new TimeSpan(tipStringSecondsTimeout / 60, tipStringSecondsTimeout % 60, 0);
        
        bool isEventSector = location_info.sector_type == "EventSector";
        bool isGuildSector = location_info.sector_type == "GuildSector";
        // Guild levels with completion rewards show no capture section, so they never pass chances
        // to the battlefield.
        bool hasRewards = isGuildSector && guildData != null && guildData.CompletedTimesRewards.Count > 0;

        // The elite chance is passed only outside evo and event locations, without guild
        // completion rewards, while the countdown tip is enabled, and after the PvP unlock level
        // is completed.
        BattlefieldWindow.instance.SetEliteChance(
            !location_info.isEvoLocation && 
            !isEventSector && 
            !hasRewards && 
            CanCaptureEliteDescr.enabled && 
            UserDataStorage.LevelCompleted(MapLevelDataObscured.PvPUnlockLevel),
            probability);
        // Rainbow uses the same conditions and also requires a positive rainbow chance.
        BattlefieldWindow.instance.SetRainbowChance(
            !location_info.isEvoLocation && 
            !isEventSector && 
            !hasRewards && 
            CanCaptureEliteDescr.enabled && 
            UserDataStorage.LevelCompleted(MapLevelDataObscured.PvPUnlockLevel) && 
            rainbowProb > 0f
            , rainbowProb
            );
    }
    
    /// <summary>
    /// Creates one reward icon under the parent at slot num of totalNum. It sets the sprite, scale
    /// and quantity by reward type, shows monster art for monster and recipe rewards, and fades the
    /// icon in.
    /// </summary>
    private void CreateReward(LevelReward reward, float num, float totalNum, Transform parent, bool isGoldMaine = false) {
        GameObject obj = Instantiate(RewardPref) as GameObject;
        obj.transform.parent = parent;      
        obj.transform.localScale = new Vector3(1f, 1f, 1f);

        float xDist = LEVEL_REV_DIST;
        int basicDist = 0;
        // Rows wider than four switch to 80 spacing with a −15 shift for level rewards. Gold mine
        // rows keep 100 spacing and shift by −50.
        if (totalNum > 4) {
            if (!isGoldMaine) {
                xDist = 80;
                basicDist = -15;
            } else {
                basicDist = -50; 
            }
        }

        // x = (num − totalNum / 2) × spacing + shift. For example, num 1 of totalNum 4 with 100
        // spacing gives −100.
        obj.transform.localPosition = new Vector3((num - totalNum / 2f) * xDist + basicDist, 0f, 0f);
        string spr = reward.GetInterfaceSpriteByType();
        float coef = 1f;
        // Gem, essence and item icons are scaled down by the factor set here. Gold switches atlas
        // and moves up 15 units before the sprite name is applied below.
        switch (reward.Type) {
        case LevelReward.RewardType.GEMS:
            spr = "bank_icon";
            coef = 0.9f;
            break;
        case LevelReward.RewardType.ESSENCE:
        case LevelReward.RewardType.ESSENCE_BLUE:
        case LevelReward.RewardType.ESSENCE_GOLD:
        case LevelReward.RewardType.ESSENCE_GREEN:
        case LevelReward.RewardType.ESSENCE_RED:
            coef = 0.74f;
            break;
        case LevelReward.RewardType.EXP:
            spr = "orden_xp_small";
            break;
        case LevelReward.RewardType.ITEM:
            coef = 0.65f;
            break;
        case LevelReward.RewardType.WOOD:
            spr = "wood_resource";
            break;
        case LevelReward.RewardType.STONE:
            spr = "stone_resource";
            break;
        case LevelReward.RewardType.GOLD:
            spr = "coins_bank";
            obj.transform.Find("RewardImage").GetComponent <UISprite> ().atlas = AtlasHandler.GetAtlasByString("Interface_2_Atlas");
            obj.transform.Find("RewardImage").localPosition += new Vector3(0f, 15f, 0f);
            break;
        }
        Transform rewardImageTransform = obj.transform.Find("RewardImage");
        rewardImageTransform.GetComponent <UISprite>().spriteName = spr;
        rewardImageTransform.GetComponent <UISprite>().MakePixelPerfect();
        rewardImageTransform.localScale *= coef;
        // Monster and recipe rewards hide their count, and gold mine icons hide every count.
        string str = reward.quantity + string.Empty;
        if (reward.Type == LevelReward.RewardType.MONSTER || reward.Type == LevelReward.RewardType.RECIPE || reward.Type == LevelReward.RewardType.WARLORD_RECIPE) {
            str = string.Empty;
        }
        obj.transform.Find("RewardCount").GetComponent <UILabel>().text = isGoldMaine ? string.Empty : str;

        DescriptionShower showerHere = obj.GetComponent <DescriptionShower>();
        showerHere.tipString = reward.GetTip();

        // The tooltip collider is enabled only for the listed currency, chest, resource and item
        // types. Monster and recipe icons get no tooltip.
        obj.GetComponent <BoxCollider>().enabled =
                        reward.Type == LevelReward.RewardType.ESSENCE ||
                        reward.Type == LevelReward.RewardType.EXP ||
                        reward.Type == LevelReward.RewardType.ESSENCE_BLUE ||
                        reward.Type == LevelReward.RewardType.ESSENCE_GOLD ||
                        reward.Type == LevelReward.RewardType.ESSENCE_GREEN ||
                        reward.Type == LevelReward.RewardType.ESSENCE_RED ||
                        reward.Type == LevelReward.RewardType.GOLD ||
                        reward.Type == LevelReward.RewardType.GEMS ||
                        reward.Type == LevelReward.RewardType.GOLD_CHEST ||
                        reward.Type == LevelReward.RewardType.PREMIUM_CHEST ||
                        reward.Type == LevelReward.RewardType.WOOD ||
                        reward.Type == LevelReward.RewardType.STONE ||
                        reward.Type == LevelReward.RewardType.ITEM;
        // The left marker shows only for recipes. Monster and recipe rewards show monster art with
        // a shadow in place of the reward image.
        obj.transform.Find("LeftIndicator").gameObject.SetActive(reward.Type == LevelReward.RewardType.RECIPE);
        obj.transform.Find("RewardMonsterImage").gameObject.SetActive(reward.Type == LevelReward.RewardType.RECIPE || reward.Type == LevelReward.RewardType.MONSTER);
        obj.transform.Find("RewardMonsterShadow").gameObject.SetActive(reward.Type == LevelReward.RewardType.RECIPE || reward.Type == LevelReward.RewardType.MONSTER);
        obj.transform.Find("RewardImage").gameObject.SetActive(reward.Type != LevelReward.RewardType.RECIPE && reward.Type != LevelReward.RewardType.MONSTER);
        // Recipe rewards show the monster the recipe makes, and monster rewards use their item id
        // directly.
        if (reward.Type == LevelReward.RewardType.RECIPE || reward.Type == LevelReward.RewardType.MONSTER) {
            int reciped_id = reward.GetRecipedMonsterId();
            if (reward.Type == LevelReward.RewardType.MONSTER) {
                reciped_id = reward.item_reward_id;
            }
            UISprite reciped_sprite = obj.transform.Find("RewardMonsterImage").GetComponent <UISprite>();
            reciped_sprite.atlas = AtlasHandler.GetSmallMonsterAtlas(MonsterDataHelper.GetMonsterDataById(reciped_id, true).small_atlas_num);
            reciped_sprite.spriteName = MonsterDataHelper.GetMonsterDataById(reciped_id, true).image;
            reciped_sprite.color = MonsterDataHelper.GetMonsterDataById(reciped_id, true).color;
            reciped_sprite.MakePixelPerfect();
            Transform bgSprite = obj.transform.Find("RewardRingBG");
            // After MakePixelPerfect, the monster art is scaled by the smaller of the two axis
            // ratios to the ring background, so it fits inside the ring without distortion.
            float relative_scale = Mathf.Min(bgSprite.localScale.x / reciped_sprite.transform.localScale.x, bgSprite.localScale.y / reciped_sprite.transform.localScale.y);
            reciped_sprite.transform.localScale *= relative_scale;
        }
        // Each icon starts transparent and fades to full alpha over 0.2 s.
        obj.GetComponent <UIPanel>().alpha = 0;
        Holoville.HOTween.HOTween.To(obj.GetComponent <UIPanel>(), 
                                     0.2f,
                                     new TweenParms().Prop("alpha", 1f)
                                     );     
    }

    /// <summary>
    /// Sets which window sections are visible for the location's kind and which main-sector arrows
    /// can be used.
    /// </summary>
    private void SetBottompartToEvo() {
        bool isUsualSector = location_info.sector_type == "Sector";
        bool isEventSector = location_info.sector_type == "EventSector";
        bool isGuildSector = location_info.sector_type == "GuildSector";
        // A guild level with completion-count rewards hides the guild rules and the capture
        // section.
        bool hasGuildRewards = isGuildSector && guildData != null && guildData.CompletedTimesRewards.Count > 0;

        // Guild rules show for guild levels without completion rewards. Capture shows outside evo,
        // event and rewarded guild levels, and the level rewards row shows only outside evo, event
        // and guild locations.
        ShowGuildRules.SetActive(isGuildSector && !hasGuildRewards);
        CanCapture.SetActive(!location_info.isEvoLocation && !isEventSector && !hasGuildRewards);
        ShowLevelRewards.SetActive(!location_info.isEvoLocation && !isEventSector && !isGuildSector);
        // The second description shows for evo locations and for event location ids 9, 4, 5 or any
        // "Special" event location.
        SecondDescr_Tf.enabled = location_info.isEvoLocation || (isEventSector && (location_info.location_id == 9 || location_info.location_id == 4 || location_info.location_id == 5 || location_info.type == "Special"));
        _monsterCoverContainer.gameObject.SetActive(!location_info.isEvoLocation);

        LocationData nextLocationData = MapManager.GetNextActiveLocationOnMainSector(location_info);
        // Arrows apply only to "Level" locations in the main "Sector" that have a neighbouring
        // active location.
        bool needShowRIghtArrow = nextLocationData != null && location_info.type == "Level" && location_info.sector_type == "Sector";
        ShowArrowState(RightArrow, needShowRIghtArrow);

        LocationData prevLocationData = MapManager.GetPrevActiveLocationOnMainSector(location_info);
        bool needShowLeftArrow = prevLocationData != null && location_info.type == "Level" && location_info.sector_type == "Sector";
        ShowArrowState(LeftArrow, needShowLeftArrow);

        CanCaptureEvo.SetActive(location_info.isEvoLocation);
        GoldMine.SetActive(!location_info.isEvoLocation && isEventSector);
    }
        
    /// <summary>
    /// The collider is toggled at once while alpha fades over 0.25 s, so a hiding arrow cannot be
    /// clicked during its fade.
    /// </summary>
    public void ShowArrowState(GameObject arrow, bool state) {
        int state_bin = state ? 1 : 0;
        arrow.GetComponent <BoxCollider>().enabled = state;
        Holoville.HOTween.HOTween.To(arrow.GetComponent <UIPanel>(), 
                                     0.25f,
                                     new TweenParms().Prop("alpha", state_bin)
                                     );     
        arrow.GetComponent <UIImageButton>().UpdateImage();
    }

    /// <summary>
    /// Resets every cover's stand to white. A suit is reset too unless the cover's data colour
    /// equals the one checked below.
    /// </summary>
    public void setMonstersNormalColor() {
        foreach (Monster cover in _monsterCovers) {
            ((UISprite)cover.transform.Find("podstavka").GetComponent <UISprite>()).color = ChooseLevelWindow.NORMAL_COLOR;
            if (cover.Data.color != new Color(0f, 0f, 0f, 1.2f)) { //HARDCODE
                ((UISprite)cover.transform.Find("Suit").GetComponent <UISprite>()).color = ChooseLevelWindow.NORMAL_COLOR;
            }
        }
    }

    /// <summary>
    /// Dims every stage after index_first. For example, index_first 1 with five covers dims stages
    /// 2, 3 and 4.
    /// </summary>
    public void setMonstersBlackColor(int index_first) {
        for (int i = index_first + 1; i < _monsterCovers.Count; i++) {
            setMonsterBlackColor(i);
        }
    }

    /// <summary>
    /// Dims one stage's stand and, unless its data colour equals the checked value, its suit.
    /// </summary>
    public void setMonsterBlackColor(int index) {
        ((UISprite)_monsterCovers[index].transform.Find("podstavka").GetComponent <UISprite>()).color = ChooseLevelWindow.BLACK_COLOR;
        if (_monsterCovers[index].Data.color != new Color(0f, 0f, 0f, 1.2f)) { //HARDCODE
            ((UISprite)_monsterCovers[index].transform.Find("Suit").GetComponent <UISprite>()).color = ChooseLevelWindow.BLACK_COLOR;
        }
    }

    /// <summary>
    /// Turns off the light, the stand and the current-stand marker of every cover. SwitchToLevel
    /// then turns on the light and current marker of the selected cover only.
    /// </summary>
    private void setAllLightsOff() {
        foreach (Monster cover in _monsterCovers) {
            var light = cover.transform.Find("light");
            if (light != null) {
                light.gameObject.SetActive(false);
            }
            
            var podstavka = cover.transform.Find("podstavka");
            if (podstavka != null) {
                podstavka.gameObject.SetActive(false);
            }
            
            podstavka = cover.transform.Find("currentPodstavka");
            if (podstavka != null) {
                podstavka.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Spacing of the stage covers (140) and of the capture and reward icons (100). Both are used
    /// in the centring formula x = (i + 1 − (n + 1) / 2) × spacing.
    /// </summary>
    private float LEVEL_MONSTER_DIST = 140f;
    private float LEVEL_REV_DIST = 100f;

    /// <summary>
    /// Prepares stages for a freshly shown location. It picks one monster per level, lays out and
    /// centres the covers, picks the difficulty, sets the titles, moves the current level to the
    /// completion count on that difficulty where allowed, and calls SwitchToLevel with start_show.
    /// </summary>
    public void InitMonsterslInfoAndOpenHard() {
        // The stored current location follows this window's location.
        if (UserDataStorage.currentLocation != location_info) {
            UserDataStorage.currentLocation = location_info;
        }
        has_not_usable = false;
        List<int> monsters_to_show = new List<int>();
        // Regular locations take one monster per level, and only-first locations take one from
        // their first level.
        for (int j = 0; (j < location_info.mapLevels.Count && !location_info.isOnlyFirstLocation) || (location_info.isOnlyFirstLocation && j < 1); j++) {
            MapLevelDataObscured curLevel = location_info.mapLevels[j];
            LevelInfoData curLevelInfo = LevelInfoDataHelper.GetLevelInfoData(curLevel);
            _monsterCoverContainer.localPosition = new Vector3(34f, monsters_to_show.Count < 3 ? _monsterCoverContainer.localPosition.y : _monsterCoverContainer.localPosition.y, _monsterCoverContainer.localPosition.z);
            for (int i = 0; i < _monsterCovers.Count; i++) {
                monsterInfoLabel[i].enabled = true;
            }
            // The level's first cover monster wins. Otherwise the last boss key enumerated is
            // used, else the first most recent monster. A level with none adds nothing, which
            // moves the monsters of later levels one cover earlier.
            if (curLevelInfo.monsterCover.Length > 0) {
                monsters_to_show.Add(curLevelInfo.monsterCover[0]);
            } else {
                List<int> mostrecent = curLevelInfo.GetMostRecentMonsters();
                Dictionary<int, int> bossesCounts = curLevelInfo.GetBossesCountsOnLevel();
                List<int> BossesIds = new List<int>();
                foreach (int curBossId in bossesCounts.Keys) {
                    BossesIds.Add(curBossId);
                }
                if (BossesIds.Count > 0) {
                    monsters_to_show.Add(BossesIds[(BossesIds.Count - 1)]);
                } else if (mostrecent.Count > 0) {
                    monsters_to_show.Add(mostrecent[0]);
                }
            }
        }
        // Covers sit at (i + 1 − (n + 1) / 2) × 140, so five covers span −280 to 280. Each unused
        // cover shifts the container by 70 to recentre the used ones.
        for (int i = 0; i < _monsterCovers.Count; i++) {
            _monsterCovers[i].transform.localPosition = new Vector3((i + 1 - (_monsterCovers.Count + 1) / 2f) * LEVEL_MONSTER_DIST, _monsterCovers[i].transform.localPosition.y, _monsterCovers[i].transform.localPosition.z);
            if (i < monsters_to_show.Count) {
                _monsterCovers[i].gameObject.SetActive(true);
                _monsterCovers[i].Data = MonsterDataHelper.GetMonsterDataById(monsters_to_show[i], true);                
                _monsterCovers[i].Data.Owner = MonsterData.OwnerType.ENEMY;
                monsterBossLabels[i].enabled = _monsterCovers[i].Data.monster_class == MonsterData.Class.BOSS;
            } else {
                _monsterCovers[i].gameObject.SetActive(false);
                _monsterCoverContainer.localPosition = new Vector3(_monsterCoverContainer.localPosition.x + LEVEL_MONSTER_DIST / 2f, _monsterCoverContainer.localPosition.y, _monsterCoverContainer.localPosition.z);
            }
        }
        // setOpenedDiff must run before the title and index logic, because getOpenedDiff below
        // reads the difficulty it picks.
        setOpenedDiff(location_info.current_level_index);
        setAllLightsOff();
        string curDebugSectorString = location_info.sector_type.Replace("Sector", string.Empty).ToLower();
        // Same grouping as in SwitchToLevel: only-first, or (not evo and event sector), or guild,
        // or castle.
        bool needToShowCurLevelTitleAtTopPanel = 
            location_info.isOnlyFirstLocation ||
                (
                    !location_info.isEvoLocation &&
                    MapManager.instance.MapNowAtSectorType == SectorTypeEnum.EventSector ||
                ChooseLevelWindow.instance.location_info.sector_type == "GuildSector" ||
                ChooseLevelWindow.instance.location_info.sector_type == "CastleSector"
                );
        if (!needToShowCurLevelTitleAtTopPanel) {
            Tilte_TF.text = Localization.instance.Get("#" + curDebugSectorString + location_info.type.ToLower() + "_" + location_info.sector_id + "_" + location_info.location_id + "_name");
        }
        ExtraTilte_TF.text = Localization.instance.Get("#" + curDebugSectorString + location_info.type.ToLower() + "_" + location_info.sector_id + "_" + location_info.location_id + "_name");

        // The completion count on the chosen difficulty becomes the new current index. For
        // example, 2 of 5 completed opens level index 2. With all 5 completed the count equals the
        // level count and the index stays unchanged.
        int setToLevelIndex = getOpenedDiff(location_info.current_level_index);
        if (location_info.mapLevels.Count > setToLevelIndex && !location_info.isOnlyFirstLocation && !location_info.isEvoLocation && !OpenOnNormal) {
            location_info.current_level_index = setToLevelIndex;
        }
        int setUpLevelIndex = location_info.current_level_index;
        // Only-first locations always start at index 0.
        if (location_info.isOnlyFirstLocation) {
            location_info.current_level_index = 0;
            setUpLevelIndex = 0;
        }
        // OpenOnNormal is used up here, so later Show calls without a new ShowChooseLevel request
        // ignore it.
        OpenOnNormal = false;
        SwitchToLevel(setUpLevelIndex, true);
    }

    /// <summary>
    /// Recomputes how many levels are completed on each difficulty and how many difficulties are
    /// unlocked, for the location and for cur_level_ind. Evo locations have their difficulty forced
    /// from the level position. The counters and both unlock counts are reset first, so every call
    /// starts from scratch.
    /// </summary>
    private void recountCompleteOnHard(int cur_level_ind) {
        bool eventCompleted = false;
        normal_completed_times = 0;
        heroic_completed_times = 0;
        champ_completed_times = 0;
        emp_completed_times = 0;
        god_completed_times = 0;
        hard_to_unlock = 1;
        curLevel_hard_to_unlock = 1;
        // Levels are walked in order and the walk stops at the first level with no completion, so
        // only the completed leading levels are counted. Only-first locations count their first
        // level only when the type is "Level".
        for (int j = 0; (j < location_info.mapLevels.Count && !location_info.isOnlyFirstLocation) || (location_info.isOnlyFirstLocation && (location_info.type == "Level" && j < 1)); j++) {
            MapLevelDataObscured checkLevel = location_info.mapLevels[j];
            // Each counter goes up by one per level completed at least once on that difficulty,
            // not by the number of completions.
            if (UserDataStorage.LevelCompleted(checkLevel)) {
                MapLevelDataObscured curData = UserDataStorage.GetCompletedLevel(checkLevel, true);
                if (curData.normal_completed_times > 0) {
                    normal_completed_times++;
                }
                if (curData.heroic_completed_times > 0) {
                    heroic_completed_times++;
                }
                if (curData.champion_completed_times > 0) {
                    champ_completed_times++;
                }
                if (curData.emperor_completed_times > 0) {
                    emp_completed_times++;
                }
                if (curData.god_completed_times > 0) {
                    god_completed_times++;
                }
            } else if (location_info.sector_type == "EventSector" && UserDataStorage.EventLevelCompleted(checkLevel)) {
                normal_completed_times++;
                eventCompleted = true;
            } else {
                break;
            }
        }
        // Location unlocks form a chain: all levels normal unlock heroic, all heroic unlock
        // champion, all champion unlock emperor if the player's level is high enough, and all
        // emperor unlock god under the same kind of rank rule. For only-first "Level" locations
        // each step needs only the first level completed on normal.
        if ((normal_completed_times == location_info.mapLevels.Count && !location_info.isOnlyFirstLocation) || (location_info.isOnlyFirstLocation && location_info.type == "Level" && normal_completed_times == 1)) {
            if (!eventCompleted) {
                hard_to_unlock++;
                if ((heroic_completed_times == location_info.mapLevels.Count && !location_info.isOnlyFirstLocation) || (location_info.isOnlyFirstLocation && location_info.type == "Level" && normal_completed_times == 1)) {
                    hard_to_unlock++;
                    if ((champ_completed_times == location_info.mapLevels.Count && !location_info.isOnlyFirstLocation) || (location_info.isOnlyFirstLocation && location_info.type == "Level" && normal_completed_times == 1)) {
                        if (UserDataStorage.Level >= Constants.difficulty_emperor_unlock_rank) {
                            hard_to_unlock++;
                            if ((emp_completed_times == location_info.mapLevels.Count && !location_info.isOnlyFirstLocation) || (location_info.isOnlyFirstLocation && location_info.type == "Level" && normal_completed_times == 1)) {
                                if (UserDataStorage.Level >= Constants.difficulty_god_unlock_rank) {
                                    hard_to_unlock++;
                                }
                            }
                        }
                    }
                }
            }
        }
        // The current level's unlocks also need the level to lie within the completed stretch of
        // the difficulty below. For example, with 5 levels all normal and 2 heroic, index 2 gets
        // heroic and index 3 does not. The champion, emperor and god checks here are separate ifs
        // and are not nested.
        if ((normal_completed_times == location_info.mapLevels.Count && heroic_completed_times + 1 > cur_level_ind && !location_info.isOnlyFirstLocation) || (location_info.isOnlyFirstLocation && location_info.type == "Level" && normal_completed_times == 1)) {
            if (!eventCompleted) {
                curLevel_hard_to_unlock++;
                if ((heroic_completed_times == location_info.mapLevels.Count && champ_completed_times + 1 > cur_level_ind && !location_info.isOnlyFirstLocation) || (location_info.isOnlyFirstLocation && location_info.type == "Level" && normal_completed_times == 1)) {
                    curLevel_hard_to_unlock++;
                }
                if ((champ_completed_times == location_info.mapLevels.Count && emp_completed_times + 1 > cur_level_ind && !location_info.isOnlyFirstLocation) || (location_info.isOnlyFirstLocation && location_info.type == "Level" && normal_completed_times == 1)) {
                    if (UserDataStorage.Level >= Constants.difficulty_emperor_unlock_rank) {
                        curLevel_hard_to_unlock++;
                    }
                }
                if ((emp_completed_times == location_info.mapLevels.Count && god_completed_times + 1 > cur_level_ind && !location_info.isOnlyFirstLocation) || (location_info.isOnlyFirstLocation && location_info.type == "Level" && normal_completed_times == 1)) {
                    if (UserDataStorage.Level >= Constants.difficulty_god_unlock_rank) {
                        curLevel_hard_to_unlock++;
                    }
                }
            }
        }
        // Evo locations set the difficulty from level position: 1 NORMAL, 2 HEROIC, 3 CHAMPION, 4
        // EMPEROR, 5 GOD, and NORMAL otherwise. Location id 7 is fixed to CHAMPION unless the
        // location is "Special".
        if (location_info.isEvoLocation) {
            DifItemsController.setCurrentHard(LevelData.HardType.NORMAL, false);
            if (location_info.location_id == 7 && location_info.type != "Special") {
                DifItemsController.setCurrentHard(LevelData.HardType.CHAMPION);
            } else {
                switch (location_info.current_level_index + 1) {
                case 1:
                    DifItemsController.setCurrentHard(LevelData.HardType.NORMAL);
                    break;
                case 2:
                    DifItemsController.setCurrentHard(LevelData.HardType.HEROIC);
                    break;
                case 3:
                    DifItemsController.setCurrentHard(LevelData.HardType.CHAMPION);
                    break;
                case 4:
                    DifItemsController.setCurrentHard(LevelData.HardType.EMPEROR);
                    break;
                case 5:
                    DifItemsController.setCurrentHard(LevelData.HardType.GOD);
                    break;
                default:
                    DifItemsController.setCurrentHard(LevelData.HardType.NORMAL);
                    break;
                }
            }
        }
        resetStrongTitle();
    }

    /// <summary>
    /// Per-difficulty counts of completed leading levels. recountCompleteOnHard overwrites them,
    /// which getOpenedDiff calls every time it is asked.
    /// </summary>
    public int normal_completed_times;
    public int heroic_completed_times;
    public int champ_completed_times;
    public int emp_completed_times;
    public int god_completed_times;

    /// <summary>
    /// Sets the lock state to hard_to_unlock and selects a difficulty. A plain Sector's saved
    /// difficulty is kept when its integer is below curLevel_hard_to_unlock. Otherwise OpenOnNormal
    /// selects the highest difficulty allowed for the current level, and without it the highest
    /// difficulty unlocked for the location is selected.
    /// </summary>
    private void setOpenedDiff(int cur_level_ind) {
        recountCompleteOnHard(cur_level_ind);
			
        if (!location_info.isEvoLocation) {
            needAnimate = _location_info.JustOpenedNewHard;
            
            // The saved difficulty's enum integer is compared with the count, so which values pass
            // depends on the enum's numbering.
            if (location_info != null && location_info._current_level_hard != LevelData.HardType.NONE && location_info.sector_type == "Sector" && (int)location_info._current_level_hard < curLevel_hard_to_unlock) {
                DifItemsController.setLockState(hard_to_unlock);
                DifItemsController.setCurrentHard(location_info._current_level_hard, false, needAnimate);
            } else if (OpenOnNormal) {
                DifItemsController.setLockState(hard_to_unlock);
                switch (curLevel_hard_to_unlock) {
                    case 1:
                        DifItemsController.setCurrentHard(LevelData.HardType.NORMAL, false);
                        break;
                    case 2:
                        DifItemsController.setCurrentHard(LevelData.HardType.HEROIC, false, needAnimate);
                        break;
                    case 3:
                        DifItemsController.setCurrentHard(LevelData.HardType.CHAMPION, false, needAnimate);
                        break;
                    case 4:
                        DifItemsController.setCurrentHard(LevelData.HardType.EMPEROR, false, needAnimate);
                        break;
                    case 5:
                        DifItemsController.setCurrentHard(LevelData.HardType.GOD, false, needAnimate);
                        break;
                    default:
                        DifItemsController.setCurrentHard(LevelData.HardType.NORMAL, false);
                        break;
                }
            } else {
                // Default: the highest unlocked difficulty is selected. For example,
                // hard_to_unlock 3 selects CHAMPION. Animation is requested only for difficulties
                // above NORMAL.
                DifItemsController.setLockState(hard_to_unlock);
                switch (hard_to_unlock) {
                    case 1:
                        DifItemsController.setCurrentHard(LevelData.HardType.NORMAL, false);
                        break;
                    case 2:
                        DifItemsController.setCurrentHard(LevelData.HardType.HEROIC, false, needAnimate);
                        break;
                    case 3:
                        DifItemsController.setCurrentHard(LevelData.HardType.CHAMPION, false, needAnimate);
                        break;
                    case 4:
                        DifItemsController.setCurrentHard(LevelData.HardType.EMPEROR, false, needAnimate);
                        break;
                    case 5:
                        DifItemsController.setCurrentHard(LevelData.HardType.GOD, false, needAnimate);
                        break;
                    default:
                        DifItemsController.setCurrentHard(LevelData.HardType.NORMAL, false);
                        break;
                }
            }
            // The location's "just opened" flag is cleared, so the unlock animation plays once.
            needAnimate = _location_info.JustOpenedNewHard = false;
        }
        resetStrongTitle();
    }

    /// <summary>
    /// Number of completed leading levels on the selected difficulty, which is also the index of
    /// the next level to play there. It recounts first, with all of recountCompleteOnHard's side
    /// effects.
    /// </summary>
    private int getOpenedDiff(int cur_level_ind) {
        recountCompleteOnHard(cur_level_ind);
        int result = 0;
        switch (DifItemsController.currentType) {
        case LevelData.HardType.NORMAL:
            result = normal_completed_times;
            break;
        case LevelData.HardType.HEROIC:
            result = heroic_completed_times;
            break;
        case LevelData.HardType.CHAMPION:
            result = champ_completed_times;
            break;
        case LevelData.HardType.EMPEROR:
            result = emp_completed_times;
            break;
        case LevelData.HardType.GOD:
            result = god_completed_times;
            break;
        }
        return result;
    }

    /// <summary>
    /// A level is locked when its index is greater than the completion count. For example, with 2
    /// completed, indices 0 to 2 open and 3 does not.
    /// </summary>
    private bool cantSwitchToCurrentLock(int cur_level_ind) {
        int opened = getOpenedDiff(cur_level_ind);
        return opened < cur_level_ind;
    }

    /// <summary>
    /// Number of completions of one level on the selected difficulty from its saved record, or 0
    /// when there is no record.
    /// </summary>
    public int getCompletedTimes(MapLevelDataObscured level) {
        int result = 0;
        MapLevelDataObscured curData = UserDataStorage.GetCompletedLevel(level, true);
        if (curData != null) {
            switch (DifItemsController.currentType) {
            case LevelData.HardType.NORMAL:
                result = curData.normal_completed_times;
                break;
            case LevelData.HardType.HEROIC:
                result = curData.heroic_completed_times;
                break;
            case LevelData.HardType.CHAMPION:
                result = curData.champion_completed_times;
                break;
            case LevelData.HardType.EMPEROR:
                result = curData.emperor_completed_times;
                break;
            case LevelData.HardType.GOD:
                result = curData.god_completed_times;
                break;
            }
        }
        return result;
    }
    
    /// <summary>
    /// Refreshes the check marks and stage state of every level that has a check controller. It
    /// loops to the smaller of the level count and the check count.
    /// </summary>
    public void reSetCompletedCount() {
        for (int i = 0; i < Mathf.Min(location_info.mapLevels.Count, monsterChecks.Count); i++) {
            bool isEvent = false;
            MapLevelDataObscured level = location_info.mapLevels[i];
            int completedTimes = 0;
            if (UserDataStorage.LevelCompleted(level)) {
                completedTimes = getCompletedTimes(level);
            }
            // In non-evo event sectors an event completion shows as a single check flagged as an
            // event.
            if (!location_info.isEvoLocation && location_info.sector_type == "EventSector" && UserDataStorage.EventLevelCompleted(level)) {
                completedTimes = 1;
                isEvent = true;
            }
            monsterChecks[i].setCkecksState(completedTimes, isEvent);
            // The 5 only makes the count positive, so the stage is drawn as completed; the check
            // itself was already set with 1.
            if (isEvent) {
                completedTimes = 5;
            }
            setCurrentMonsterDescription(i, completedTimes > 0);
        }
    }
    
    /// <summary>
    /// Changes the sky sprite for the level's decor. A normal switch crossfades old and new skies
    /// over 0.2 s with cubic easing. The opening call swaps the sprite at once, and an unchanged
    /// name does nothing.
    /// </summary>
    private void InitMonsterDecor(string decor, bool start_show) {
        string SpriteName = DecorDataHelper.getSkyByName(decor);
        string oldSpriteName = MonsterBackSky.spriteName;
        float duration = 0.2f;
        if (oldSpriteName != SpriteName) {
            if (!start_show) {
                MonsterOldBackSky.alpha = 1f;
                MonsterOldBackSky.spriteName = oldSpriteName;
                MonsterBackSky.alpha = 0f;
                MonsterBackSky.spriteName = SpriteName;
                Holoville.HOTween.HOTween.To(MonsterBackSky,
                                             duration,
                                             new TweenParms().Prop("alpha", 1).Ease(EaseType.EaseInCubic)
                                             );
                Holoville.HOTween.HOTween.To(MonsterOldBackSky,
                                             duration,
                                             new TweenParms().Prop("alpha", 0).Ease(EaseType.EaseInCubic)
                                             );
            } else {
                // On the opening call the old-sky layer is left as it is.
                MonsterBackSky.spriteName = SpriteName;
            }
        }
    }

    /// <summary>
    /// Both guild containers turn on in guild sectors and off elsewhere. InitGuildRewardsContainer
    /// then keeps only one of them on.
    /// </summary>
    private void CheckActiveGuildContainers() {
        bool isGuildSectorActive = MapManager.instance.MapNowAtSectorType == SectorTypeEnum.GuildSector;
        GuildRewardsContainer.gameObject.SetActive(isGuildSectorActive);
        GuildCompletedCountContainer.gameObject.SetActive(isGuildSectorActive);
    }

    /// <summary>
    /// Clears old completion rewards and shows either the completion-count rewards or the standard
    /// guild rewards, never both. Outside guild levels both containers end up off.
    /// </summary>
    private void InitGuildRewardsContainer() {
        ClearGuildRewards();

        bool isGuildSectorLevelNowWatching = MapManager.instance.MapNowAtSectorType == SectorTypeEnum.GuildSector && guildData != null;
        bool curLevelHasRewards = false;
        bool curLevelNoRewards = false;
        if (isGuildSectorLevelNowWatching) {
            curLevelHasRewards = guildData.CompletedTimesRewards.Count > 0;
            curLevelNoRewards = guildData.CompletedTimesRewards.Count == 0;
        }

        // A level with completion rewards shows the count container, and a level without them
        // shows the standard rewards container.
        GuildCompletedCountContainer.gameObject.SetActive(curLevelHasRewards);
        GuildRewardsContainer.gameObject.SetActive(curLevelNoRewards);

        if (curLevelHasRewards) {
            InitCompletedTimesGuildRewards(guildData);
        } 
        if (curLevelNoRewards) {
            InitStandartGuildRewards();
        }   
    }

    /// <summary>
    /// Fills the standard guild section. It sets the statue icon and rule text, then the capture or
    /// reward description for the level's reward kind, and places one reward prefab loaded by name
    /// from Resources.
    /// </summary>
    private void InitStandartGuildRewards() {
        GuildBuyIcon.spriteName = UserDataStorage.GetSpriteByResourceType((ResourceType)(int)guildData.enterType);
        GuildRuleDescr.text = Localization.instance.Get("#choose_level_guild_rule_decr").Replace("%val%", Localization.instance.Get("#" + guildData.enterType.ToString().ToLower()));

        string prefabName = string.Empty;

        switch (guildData.rewardsType) {
        case GuildSectorData.RewardsToShowAtGuild.COVER_ELIT:
        case GuildSectorData.RewardsToShowAtGuild.COVER_EVO:
            // The elite percentage reads 100 only when the reward kind's integer is 0; otherwise
            // the elite text is left empty.
            float curCastShow = (int)guildData.rewardsType == 0 ? 1f : 0f;
            string inLevelTip = Localization.instance.Get("#choose_level_elit").Replace("%val%", (100f * curCastShow) + string.Empty);
            CanCaptureElite.text = curCastShow != 0 ? inLevelTip : string.Empty;
            CanCatchMonsterContainer.gameObject.SetActive(true);
            CanCaptureDescr.text = Localization.instance.Get("#choose_level_can_capture");
            break;
        case GuildSectorData.RewardsToShowAtGuild.EXPERIENCE:
            CanCatchMonsterContainer.gameObject.SetActive(false);
            CanCaptureDescr.text = Localization.instance.Get("#choose_level_rewards");
            CanCaptureElite.text = Localization.instance.Get("#choose_level_exp_descr");
            prefabName = "reward_exp";
            break;
        case GuildSectorData.RewardsToShowAtGuild.ITEMS:
            CanCatchMonsterContainer.gameObject.SetActive(false);
            CanCaptureDescr.text = Localization.instance.Get("#choose_level_rewards");
            CanCaptureElite.text = Localization.instance.Get("#choose_level_items_descr");
            prefabName = "reward_items";
            break;
        case GuildSectorData.RewardsToShowAtGuild.RESOURSES:
            CanCatchMonsterContainer.gameObject.SetActive(false);
            CanCaptureDescr.text = Localization.instance.Get("#choose_level_rewards");
            CanCaptureElite.text = Localization.instance.Get("#choose_level_resourse_descr");
            prefabName = "reward_resourses";
            break;
        }

        float toFit = 20f;
        CanCaptureDescr.transform.localPosition = new Vector3(CanCaptureDescr.transform.localPosition.x, toFit, CanCaptureDescr.transform.localPosition.z);

        for (int i = GuildRewardsContainer.childCount - 1; i > -1; i--) {
            Destroy(GuildRewardsContainer.GetChild(i).gameObject);
        }
        // Reward kinds without a prefab name leave the container empty.
        if (!string.IsNullOrEmpty(prefabName)) {
            GameObject pref = (GameObject)Resources.Load("Prefabs/ChslvlRewardPrefabs/" + prefabName);
            GameObject rewBox = (GameObject)Instantiate(pref);
            rewBox.transform.parent = GuildRewardsContainer.transform;
            // After parenting, the prefab's own local position and scale are copied, so the box
            // keeps the layout stored in the prefab.
            rewBox.transform.localPosition = pref.transform.localPosition;
            rewBox.transform.localScale = pref.transform.localScale;
            rewBox.name = prefabName;
        }
    }

    /// <summary>
    /// Lays out completion-count rewards 130 units apart and centres the row. It also shows the
    /// completed label when the cap is reached and the locked label for a locked clan. A locked
    /// clan gets no reward icons.
    /// </summary>
    private void InitCompletedTimesGuildRewards(GuildSectorData guildLevData) {
        float curVectorX = 0f;
        float reward_voffset = 130f;
        
        int curClanLev = JalviRo.AllGuildInfo.GetGuildLevelCompletedTimes(guildData.level);
        int curLevMaxCompleted = guildLevData.GetMaxCompletedTimes();
        bool completedMax = curClanLev >= curLevMaxCompleted || allCompletedFake;
        bool clanLocked = JalviRo.AllGuildInfo.GetPlayerGuild().Locked;

        if (!clanLocked) {
            foreach (var curReward in guildLevData.CompletedTimesRewards) {
                Vector3 curVectorPrev = new Vector3(curVectorX, 0f, 0f);
                GuildLevelReward guildLevRewardGOScript = GuildLevelReward.CreateGuildLevelReward(GuildCompletedCountRewardsContainer, curVectorPrev);
                guildLevRewardGOScript.Init(curReward.Value, curClanLev, curReward.Key, curLevMaxCompleted);		

                curVectorX += reward_voffset;
            }

            Vector3 ContainerPos = GuildCompletedCountRewardsContainer.localPosition;
            // The container moves left by half the span from first to last icon. For example,
            // three rewards at 0, 130 and 260 end with curVectorX 390, so the container moves to
            // −130 and the icons sit at −130, 0 and 130.
            ContainerPos.x = -(curVectorX - reward_voffset) / 2f;
            GuildCompletedCountRewardsContainer.localPosition = ContainerPos;
        }

        // The completed label shows when the clan reached the cap or allCompletedFake is set. The
        // info label shows whenever the clan is not locked.
        GuildSectorCompleted_TF.gameObject.SetActive(completedMax);
        GuildSectorLocked_TF.gameObject.SetActive(clanLocked);
        GuildSectorInfo_TF.gameObject.SetActive(!clanLocked);
    }

    /// <summary>
    /// Destroys every completion-count reward icon. Destroy takes effect at the end of the frame,
    /// so new icons created in the same frame briefly sit alongside them.
    /// </summary>
    private void ClearGuildRewards() {
        for (int i = GuildCompletedCountRewardsContainer.childCount - 1; i > -1; i--) {
            Destroy(GuildCompletedCountRewardsContainer.GetChild(i).gameObject);
        }
    }
}
