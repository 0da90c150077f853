/*
 * Runs one battlefield session for the level and PvP modes. The two Init methods reset the shared
 * static flags, build the field, start field effects and play the intro. The turn loop then cycles
 * through BattlePhase, RecountFightingUnits and MonsterStrike. From there the cycle continues
 * through the MonsterStriked event, StrikedEventHandler, GetNextStrikeIndex and
 * MonsterPrepareStrike, then back through TurnCompleted and OnNewTurnStarted. EndBattlePhase
 * decides what comes after a fight: level end, teleport, stage camp, restart or normal movement.
 * Static flags (IsBattlePhase, LevelEnded, LightningIsStriking and the boss-death gate) are read
 * by many other classes. Effects live in a static dictionary keyed by their level data.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Holoville.HOTween;
using CodeStage.AntiCheat.ObscuredTypes;

public class FieldController : MonoBehaviourExt
{
	/// <summary>
	/// Offset between a stage row and the camp row that is saved for it. Camps are saved with row +
	/// 3, and GoToCamp teleports to camp_row - 3, so the two shifts cancel. For example, stage row
	/// 20 is saved as 23 and the teleport goes back to row 20.
	/// </summary>
	public const int ROWS_BEFORE_STAGES = 3;
	/// <summary>
	/// Probability passed to Common.IsChance when an enemy is out of sight in MoveEnemyUnits, so
	/// roughly four idle turns in ten end with a random step. The same value is also passed as
	/// timing arguments to ShowBattleMessage.
	/// </summary>
	private const float CHANCE_TO_RANDOM_MOVE = 0.4f;
    private const float BUBBLE_ON_ENABLE_BUTTON_CHANCE = 1.3f;
    /// <summary>
    /// Base pause between two monster strikes. TIME_BETWEEN_MONSTER_STRIKES multiplies it by 1 once
    /// the player has completed SLOW_ANIM_LEVELS levels and by 3 before that, giving 0.06 s or 0.18
    /// s.
    /// </summary>
    private const float TIME_BETWEEN_MONSTER_STRIKES_DEFAULT = 0.06f;
    /// <summary>
    /// Stagger between big chests in AddAllFieldItemsToRewards: the k-th chest, counting from zero,
    /// is collected after k * 0.35 s. The third chest therefore starts at 0.7 s. The value is also
    /// passed as a timing argument to the stage-title battle message.
    /// </summary>
    private const float END_LEVEL_COLLECT_DELAY = 0.35f;

    private static FieldController _instance;
    /// <summary>
    /// Lazy singleton. The component is looked up once under a fixed path below Battle_UI_Root and
    /// cached. If the lookup finds nothing, the field stays null and the search runs again on the
    /// next access.
    /// </summary>
    public static FieldController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = Initializer.Battle_UI_Root.transform.Find("Anchor/Panel/BattlefieldContainer").GetComponent<FieldController>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// True while a battlefield is set up. Set by both Init methods and cleared by
    /// LeaveBattlefieldBeforeRestart.
    /// </summary>
    public static bool inField;
    private static int _totalTurnsCount = 0;
    /// <summary>
    /// Turns played inside the current battle phase. The IsBattlePhase setter resets it to 0 when
    /// the phase ends, and BattlePhase increments it after each turn. Zero therefore means the
    /// first turn of a fight, which BattlePhase uses to skip its distance checks.
    /// </summary>
    public static int TurnsCount = 0;
    public static int ItemCountOnLevel = 0;

    /// <summary>
    /// The setter sends the "armyMonsterHit" contract signal only when the count rises by exactly
    /// one. Going from 4 to 5 signals; a reset from 5 to 0 or a jump from 2 to 7 does not.
    /// </summary>
    public static int TotalTurnsCount
    {
        get
        {
            return _totalTurnsCount;
        }
        set
        {
            int previousCount = _totalTurnsCount;
            _totalTurnsCount = value;
            if (previousCount == _totalTurnsCount - 1)
            {
                ContractHandler.instance.GetSignal("armyMonsterHit", string.Empty);
            }
        }
    }

	/// <summary>
	/// Paused is the general pause flag. swipePaused marks a soft pause from Pause(true) that
	/// leaves HOTween running, so strike animations can finish while the loop waits for input.
	/// </summary>
	public bool Paused = false;
    public bool swipePaused = false;
    /// <summary>
    /// Cleared by StrikedEventHandler when the MonsterStriked event arrives. MonsterStrike sets it
    /// again before each real strike.
    /// </summary>
    public static bool Striking = false;
    /// <summary>
    /// True for the whole lightning chain, from ApplyLightning until UnpauseAfterLightning. Pause
    /// and Unpause check it so a soft pause taken during lightning is not undone halfway through.
    /// </summary>
    public static bool LightningIsStriking = false;
    public static bool JustWon = false;
    public static bool JustWonLevel = false;

	/// <summary>
	/// The boss-death gate. RecieveBossDied closes CanProceedAfterBossDeath, and ModulateBossDead
	/// queues callbacks while it is closed. RecieveBossRewardsCollected reopens it and runs the
	/// queue. The leave methods reopen it without running queued callbacks.
	/// </summary>
	public static bool AlmostKilledBoss = false;
	public bool CanMoveAfterBossDeath = true;
    private static bool CanProceedAfterBossDeath  = true;
    private static bool BossDiedOnLevel = false;

    public static bool isPvE = false;

    /// <summary>
    /// PvP scaling state. -1 means no scaling has started; BattlePhase sets it to 1, then raises it
    /// each melee turn past Constants.pvp_buff_step. Both values are reset whenever isMultiplayer
    /// is cleared and at the start of a PvP battle.
    /// </summary>
    public static bool isPVPBuffsAdded = false;
    public static int PvPBuffsScale = -1;

    /// <summary>
    /// Inspector toggles read once per frame by Update. Each is switched back to false after its
    /// action runs, so setting one fires exactly once.
    /// </summary>
    public bool hideAllEffects = false;
    public bool showAllEffects = false;

    public bool killAllEnemies = false;
    /// <summary>
    /// While true, EndBattlePhase never ends the level or teleports, even with all army units dead.
    /// It only falls through to the restart or normal-movement branches.
    /// </summary>
    public bool waitForResurrect = false;

    public static bool LevelEnded = false;
    public static bool infoBlocked = false;
    public static int skillTurnsCount = 0;

    public float level_progress = 0;

    /// <summary>
    /// Energy recorded at the end of InitBattlefield. The first-level restart paths write it back
    /// into UserDataStorage.Energy, undoing any energy spent during the attempt.
    /// </summary>
    private static float energy_in_level_start;

    private static bool _isBattlePhase = false;
    public static bool IsBattlePhase {
        get {
            return _isBattlePhase;
        }
        // Besides storing the flag, the setter updates the move button and the move mode. The
        // second argument to SetMoveButtonEnabled is true when energy minus costPerMove stays at
        // or above zero, or in multiplayer. With energy 4 and cost 5 it is false. Leaving the
        // phase also zeroes TurnsCount and restores normal time scale.
        set {
            _isBattlePhase = value;
            
            BattlefieldWindow.SetMoveButtonEnabled(!_isBattlePhase, UserDataStorage.Energy - costPerMove >= 0 || isMultiplayer, _isBattlePhase);

            if (_isBattlePhase) {
                MoveMonstersController.SetMoveMode(MoveMonstersController.MoveMode.NO_MOVE);
            } else {
                TurnsCount = 0;
                FieldUtils.SetTimeScale(1);
                MoveMonstersController.SetMoveMode(MoveMonstersController.MoveMode.CAN_MOVE);
            }
        }
    }
    /// <summary>
    /// Predicate for CollectFieldRewards: returns true for each field item that should be
    /// collected.
    /// </summary>
    public delegate bool CollectRewardDelegate(FieldItem item);
	/// <summary>
	/// Counts strikes by army units in MonsterStrike; reset to 0 at the start of every
	/// EndBattlePhase.
	/// </summary>
	public int armyStrikeCount = 0;
    public int pall_points_count = 0;

	/// <summary>
	/// One-shot callback. Unpause invokes it only when it actually resumes, and clears it on every
	/// call that gets past its early returns. onUnpauseBattleEnd runs only when the resumed turn
	/// ends the battle phase at once.
	/// </summary>
	public Common.VoidDelegate onUnpaused;
    public Common.VoidDelegate onUnpauseBattleEnd;
    public Common.VoidDelegate onBossDead = null;

    public static Common.VoidDelegate afterShiftDel = null;
    /// <summary>
    /// VisibleMonsters is rebuilt by recountVisibleMonsters and serves as the target pool for the
    /// lightning chain. Dead targets are removed from it as they are found.
    /// </summary>
    public List<EnemyMonster> EnemyMonsters;
    public List<EnemyMonster> VisibleMonsters;

    /// <summary>
    /// Item id to quantity picked up during this level. deleteAllItemsOnLeave removes exactly these
    /// amounts from the user's storage when the level is abandoned or restarted. Every Init
    /// replaces the dictionary.
    /// </summary>
    public Dictionary<int, int> itemsGrabbedInLevel;
    /// <summary>
    /// Both lists are rebuilt together by RecountFightingUnits. FightingMonsters is used as a
    /// membership test in GetNextStrikeIndex. FightingMonstersStash gives the strike order, sorted
    /// by speed, and its index 0 marks the start of a new turn.
    /// </summary>
    public List<FieldMonster> FightingMonsters = new List<FieldMonster>();
    public List<FieldMonster> FightingMonstersStash = new List<FieldMonster>();
    public List<FieldMonster> npcMonsters = new List<FieldMonster>();

    public List<SpeechBubble> bubbles = new List<SpeechBubble>();

    public List<int> capturedMonsters = new List<int>();
    public string friendId = string.Empty;				//friendly users id
    public string friendAccountId = string.Empty;			//friendly users account id

    private static bool _isMultiplayer = false;
    public static bool isMultiplayer
    {
        get
        {
            return _isMultiplayer;
        }
        // Setting the flag to false also resets the PvP buff state, so a level played after a PvP
        // match starts without PvP scaling.
        set
        {
            _isMultiplayer = value;
            if (!_isMultiplayer)
            {
                FieldController.isPVPBuffsAdded = false;
                FieldController.PvPBuffsScale = -1;
            }
        }
    }
    public static bool StartedAutoCompleteLevel {
        get;
        private set;
    }
    public static bool AutoCompleteLevelPaused {
        get;
        private set;
    }
    public static bool SoftAutoCompleteLevel {
        get;
        private set;
    }
    /// <summary>
    /// True only while auto-complete is started and not paused. A soft auto-complete alone does not
    /// make it true.
    /// </summary>
    public static bool AutoCompletingLevel {
        get {
            return StartedAutoCompleteLevel && !AutoCompleteLevelPaused;
        }
    }
	
	/// <summary>
	/// Multiplayer moves are free. Otherwise the level's energyMoveCost applies, with -1 or a
	/// missing level falling back to Constants.energy_cost_per_move. A level cost of 3 gives 3; a
	/// cost of -1 gives the default.
	/// </summary>
	public static int costPerMove
	{
		get {
            if (isMultiplayer)
                return 0;

			if (UserDataStorage.currentLevel == null || UserDataStorage.currentLevel.energyMoveCost == -1)
				return Constants.energy_cost_per_move;
			else
				return UserDataStorage.currentLevel.energyMoveCost;
		}
	}
	
	/// <summary>
	/// The friend warlord's placement point moves forward with progress: completedRows is added to
	/// the x coordinate of the base position, so after 12 rows x is 12 greater.
	/// </summary>
	public static Vector2 warlordPlaceCoords {
		get {
			return UnlockTilesDataHelper.FriendWarlordPlace + new Vector2(instance.completedRows, 0);
		}
	}

    /// <summary>
    /// Early players get slower strikes: below SLOW_ANIM_LEVELS completed levels the multiplier is
    /// 3 (0.18 s), from that level on it is 1 (0.06 s).
    /// </summary>
    private static float TIME_BETWEEN_MONSTER_STRIKES {
        get {
            int level = UserDataStorage.CompletedLevels();
            float timeMod = 0;
            if (level >= Constants.SLOW_ANIM_LEVELS) {
                timeMod = 1;
            } else {
                timeMod = 3;
            }

            return timeMod * TIME_BETWEEN_MONSTER_STRIKES_DEFAULT;
        }
    }

    /// <summary>
    /// Public backing field. Writing through completedRows also recomputes level_progress.
    /// CloseBattlefield writes this field directly, so no progress update runs there.
    /// </summary>
    public int _completedRows = 0;
    public int completedRows
    {
        get {
			return _completedRows;
        }
        set {
            _completedRows = value;
            UpdateProgres();
        }
    }

    private FieldMovementModule _movementModule;
    /// <summary>
    /// Created on first access and bound to this controller with Init(this). Every later access
    /// returns the same instance.
    /// </summary>
    public FieldMovementModule movementModule
    {
        get
        {
            if (_movementModule != null) return _movementModule;
            _movementModule = new FieldMovementModule();
            _movementModule.Init(this);
            return _movementModule;
        }
    }

    #region private props
    /// <summary>
    /// Set by CheckForEndBattlePhaseAfterResurrect so the following EndBattlePhase counts the field
    /// as not calm. Cleared at the end of every EndBattlePhase.
    /// </summary>
    bool afterResurrect = false;
	/// <summary>
	/// Set when the strike loop is halted by a pause. Unpause reads it to know that strikes must
	/// continue. sartStrikingFromZero then chooses between restarting the turn and resuming at
	/// PausedMonsterIndex.
	/// </summary>
	bool continueStrikingRequired = false;
	bool sartStrikingFromZero = false;
	bool hasMeleFightingUnit = false;
	bool wasSwipePaused = false;
	/// <summary>
	/// Set by BroadcastMonsterDead when the warlord dies on the first level. EndBattlePhase then
	/// restarts the level with a fade instead of continuing.
	/// </summary>
	bool restartRequired = false;
    /// <summary>
    /// True for a turn in which no enemy fights and every fighting army unit has a heal-on-attack
    /// skill. It is passed to HealOnAttackTurn_New.
    /// </summary>
    bool onlyHealActionOnTurn = false;

    /// <summary>
    /// Number of enemy move or appear animations still running. SignalMoveEnded counts it down and
    /// calls onMoved when it reaches zero.
    /// </summary>
    int movingCount = 0;
	
	Common.VoidDelegate onMoved;
	
	private Camera _BattleCamera;
	/// <summary>
	/// Each of these accessors finds its object by name or path under this transform on first use
	/// and caches it. The lookup runs again only while the backing field holds a C# null.
	/// </summary>
	private Camera BattleCamera {
		get {
			return _BattleCamera ?? (_BattleCamera = GameObject.Find("BattleCamera").GetComponent<Camera>());
		}
	}

    private UISprite _fade;
    public UISprite fade {
        get {
            return _fade ?? (_fade = transform.Find("Fade").GetComponent<UISprite>());
        }
    }
	
	private Transform _EffectContainer;
	public Transform EffectContainer {
		get {
			return _EffectContainer ?? (_EffectContainer = transform.Find("FieldContainer/EffectsContainer")); 
		}
	}
    private Transform _MonsterAndObjects;
	public Transform MonsterAndObjects {
		get {
			return _MonsterAndObjects ?? (_MonsterAndObjects = transform.Find("FieldContainer/Monsters&Objects")); 
		}
	}
    private Transform _TilesContainer;
    public Transform TilesContainer
    {
        get
        {
            return _TilesContainer ?? (_TilesContainer = transform.Find("FieldContainer/TilesContainer"));
        }
    }
    private UISprite __sky_1;
    public UISprite _sky_1
    {
        get
        {
            return __sky_1 ?? (__sky_1 = transform.Find("Sky_1").GetComponent<UISprite>());
        }
    }
    private UISprite __sky_2;
    public UISprite _sky_2
    {
        get
        {
            return __sky_2 ?? (__sky_2 = transform.Find("Sky_2").GetComponent<UISprite>());
        }
    }
    private UISprite __sky_fade;
    public UISprite _sky_fade
    {
        get
        {
            return __sky_fade ?? (__sky_fade = transform.Find("FieldContainer/Sky_Fade").GetComponent<UISprite>());
        }
    }
	
	/// <summary>
	/// Ids already announced as new monsters, so CheckForSeenNewMonsters reveals each id once per
	/// controller.
	/// </summary>
	private List<int> shownUnknownMonstersIDs = new List<int>();

    /// <summary>
    /// Index in FightingMonstersStash where the strike loop stopped because of a pause; -2 before
    /// any such pause. Unpause passes it back to MonsterPrepareStrike.
    /// </summary>
    private int PausedMonsterIndex = -2;
    #endregion
	
	/// <summary>
	/// Sets up a PvP match. The static flags are reset first and isMultiplayer is set before the
	/// battlefield object is enabled. InitBackground and costPerMove both read that flag. Tiles are
	/// built from the opponent, the state is reset and the start window is shown immediately.
	/// </summary>
	public static void InitMultiplayerBattlefield(PVPPlayer enemy)
    {
        FieldController.PvPBuffsScale = -1;
        FieldController.isPVPBuffsAdded = false;

        TotalTurnsCount = 0;
        skillTurnsCount = 0;
        BattlefieldWindow.UpdateTurnCount();
        
        isMultiplayer = true;
        // Activates the battlefield GameObject so the later Find calls under its transform can
        // succeed.
        SetBattlefieldEnabled(true);
        JustWon = false;
        JustWonLevel = false;
        instance.restartRequired = false;
        LevelEnded = false;
        inField = true;
        CanProceedAfterBossDeath = true;
        BossDiedOnLevel = false;

        //Create field
        FieldCreator.instance.CreateMultiplayerTiles(enemy);

        FieldController.InitBackground();

        // Goes through the setter, which re-enables the move button, zeroes TurnsCount, sets time
        // scale 1 and move mode CAN_MOVE.
        FieldController.IsBattlePhase = false;
        instance.completedRows = 0;
        instance.pall_points_count = 0;
        instance.movingCount = 0;
        instance.itemsGrabbedInLevel = new Dictionary<int, int>();
        WindowScriptCore<BattlefieldWindow>.instance.itemCount = 0;
        WindowScriptCore<BattlefieldWindow>.instance.updateItem();

        WindowScriptCore<BattlefieldWindow>.instance.SetMoveButtonIcon(true);
        FieldHighlightController.highlightAvailable = true;
        MoveMonstersController.SetMoveMode(MoveMonstersController.MoveMode.CAN_MOVE);

        NewEnemyController.instance.Clear();

        // PvP has no contracts, so every indicator is reset to NONE.
        foreach (ContractIndicator indicator in WindowScriptCore<BattlefieldWindow>.instance.contractIndicators) {
            indicator.initContract(ContractHandler.ContractTypes.NONE);
        }

        Common.VoidDelegate startPVPBattle = () => {
            MonsterData playerMonster = UserDataStorage.GetMonsterByRealId(UserDataStorage.WarlordRealId);
            
            PvPStartWindow.VOPvPStartParams startParams = new PvPStartWindow.VOPvPStartParams();
            startParams.RightMonsterId = enemy.warlord_monster_id;
            startParams.LeftMonsterId = playerMonster.monster_id;
            startParams.RightName = enemy.user_id;
            startParams.LeftName = UserDataStorage.UserName;
            startParams.LeftRank = (int)UserDataStorage.Level;
            startParams.RightRank = enemy.level;
            startParams.MatchBank = string.Empty;

            // Picks the opponent's skin. Every active skin id that belongs to the warlord's skin
            // families is applied in turn, so the last match in enemy.skins.active wins. With no
            // match, rightMonsterSkin keeps its default.
            List<int> monsterSkinFamilies = SkinDataHelper.GetMonsterSkinFamilies(enemy.warlord_monster_id);
            foreach (int activeSkinId in enemy.skins.active) {
                if (monsterSkinFamilies.Contains(activeSkinId)) {
                    startParams.rightMonsterSkin = SkinDataHelper.GetSkin(activeSkinId, enemy.warlord_monster_id);
                }
            }

            startParams.leftMonsterSkin = UserDataStorage.GetActualSkin(playerMonster.monster_id);

            WindowScriptCore<PvPStartWindow>.instance.ShowPvPStart(startParams);
            BattlefieldWindow.SetPvPInfo();
            WindowScriptCore<BattlefieldWindow>.instance.hideBattleFade(0.5f);
            WindowScriptCore<BattlefieldWindow>.instance.hideBattleMessage();
        };
        SoundManager.ChangeTweenMusic(DecorDataHelper.getMusicByName(UserDataStorage.currentLevel.decorName));
        // A hard destroy stops effect music and removes every leftover effect object from an
        // earlier level before auras are recalculated.
        FieldController.DestroyAllEffects(true);
        instance.UpdateAuras(false);
        startPVPBattle();

        BattlefieldWindow.setMoveButtonIcon(true);
    }

	/// <summary>
	/// Sets up a normal level. State reset and tile loading happen first. A friend-warlord window
	/// may then come before the deferred proceedLevelStart, which plays the stage title, the
	/// incoming effect and any opening dialog. infoBlocked stays true until that intro chain
	/// completes.
	/// </summary>
	public static void InitBattlefield(MapLevelDataObscured map_level)
    {
        instance.level_progress = 0;
        infoBlocked = true;

        TotalTurnsCount = 0;
        skillTurnsCount = 0;
        BattlefieldWindow.UpdateTurnCount();

        SetBattlefieldEnabled(true);
        instance.restartRequired = false;
        JustWon = false;
        ItemCountOnLevel = 0;
        JustWonLevel = false;
        LevelEnded = false;
        // Runs before tiles are loaded. The setter still reads costPerMove from
        // UserDataStorage.currentLevel to decide whether the move button can be afforded.
        IsBattlePhase = false;

        WindowScriptCore<BattlefieldWindow>.instance.SetMoveButtonIcon(false);
        FieldHighlightController.highlightAvailable = false;
        LightningIsStriking = false;
        inField = true;

        FieldCreator.instance.LoadLevelTiles(map_level);
        FieldController.InitBackground();

        instance.completedRows = 0;
        instance.pall_points_count = 0;
        instance.movingCount = 0;

        NewEnemyController.instance.Clear();

        //check for camp
        string description = Localization.instance.Get("#level_stage_title_1");
        bool hasBlood = false;
        
        if (UserDataSaveModule.hasCamp) {
            description = Localization.instance.Get("#level_stage_title_" + (UserDataSaveModule.getCamp.camp.campNum + 1));
            if (UserDataStorage.currentLevel.GetUnicStagesOnLevel().Count == UserDataSaveModule.getCamp.camp.campNum) {
                description = Localization.instance.Get("#level_stage_title_final");
                hasBlood = true;
            }
            // Resumes from the saved camp: resets rows, rebuilds army tiles and teleports to the
            // camp row.
            GoToCamp();
        }
        instance.itemsGrabbedInLevel = new Dictionary<int, int>();
        WindowScriptCore<BattlefieldWindow>.instance.itemCount = 0;
        WindowScriptCore<BattlefieldWindow>.instance.updateItem();

        MoveMonstersController.SetMoveMode(MoveMonstersController.MoveMode.CAN_MOVE);

        // Looks for a dialog within DIALOG_DISTANCE rows ahead, inclusive at both ends. Because ||
        // short-circuits, TryGetValue is not called after the first hit, so dialogId keeps the
        // nearest dialog. While no dialog is found, each miss writes 0 into dialogId.
        bool HasDialogs = false;
        int dialogId = -1;
        for (int i = 0; i <= Constants.DIALOG_DISTANCE; i++) {
            HasDialogs = HasDialogs || FieldCreator.instance.dialogIndicators.TryGetValue(instance.completedRows + i, out dialogId);
        }

        // Scenery bubble for the next row. The warlord speaks if present, otherwise the first unit
        // whose data is marked speaking. Existing bubbles are destroyed first so only one scenery
        // bubble shows.
        Common.VoidDelegate createBubble = () => {
            if (FieldCreator.instance.SceneryArmyBubblesIndicators.ContainsKey(instance.completedRows + 1)) {
                instance.DestroyAllBubbles();
                ArmyMonster warlord = FieldArmyController.instance.ArmyUnits.Find(mon => mon.Data.real_id == UserDataStorage.WarlordRealId);
                if (warlord == null) {
                    warlord = FieldArmyController.instance.ArmyUnits.Find(mon => mon.Data.speaking);
                }
                
                if (warlord != null) {
                    instance.bubbles.Add(SpeechBubble.CreateScenerySpeechBubble(warlord, FieldCreator.instance.SceneryArmyBubblesIndicators[instance.completedRows + 1]));
                }
            }
        };

        Common.VoidDelegate proceedLevelStart = () => {
            instance.PrepareIncomeEffect(UserDataStorage.currentLevel.incomeEffect);
            if (UserDataStorage.currentLocation == null) {
                UserDataStorage.currentLocation = MapManager.GetLocationByMapLevelData(UserDataStorage.currentLevel.mapLevel);
            }
            
            // Builds the difficulty suffix for the stage title. NORMAL gives an empty string.
            // HEROIC and CHAMPION each get their own colour markup prefix, followed by the
            // localized hard-type name.
            string heroic_marker = string.Empty;
            if (UserDataStorage.currentLevel.mapLevel.currentHard != LevelData.HardType.NORMAL) {

                if (UserDataStorage.currentLevel.mapLevel.currentHard == LevelData.HardType.HEROIC) {
                    heroic_marker = "[ff7700]";
                }
                if (UserDataStorage.currentLevel.mapLevel.currentHard == LevelData.HardType.CHAMPION) {
                    heroic_marker = "[ff0000]";
                }
                heroic_marker += LevelData.getHardTypeNameByType(UserDataStorage.currentLevel.mapLevel.currentHard);
            }

            // Runs after the stage title, or after 0.2 s on the first level. It removes the battle
            // fade and plays the level's incoming effect, then calls onComplete. With no current
            // level, onComplete is called at once.
            Common.VoidDelegate action = () => {
                WindowScriptCore<BattlefieldWindow>.instance.hideBattleFade(0.5f);

                Common.VoidDelegate onComplete = () => {
                    // Dialog path. Buttons are locked and movement is disabled while the intro
                    // settles. After 0.5 s the previously saved move mode is restored and the
                    // dialog opens. Only when the dialog closes are buttons, the bank and info
                    // unlocked and the scenery bubble scheduled.
                    if (HasDialogs) { // Show Dialog or Bubble
                        MoveMonstersController.SetMoveMode(MoveMonstersController.MoveMode.CAN_MOVE);
                        ButtonListener.SetAllButtonsInteractive(false);
                        
                        MoveMonstersController.SetMoveMode(MoveMonstersController.MoveMode.NO_MOVE, true);
                        Common.VoidDelegate AfterSpeakingComplete = () => {
                            ButtonListener.SetAllButtonsInteractive(true);
                            MoveMonstersController.SetMoveMode(MoveMonstersController.prevSavedMoveMode);
                            
                            Common.VoidDelegate afterDialog = () => {
                                BattlefieldWindow.setMoveButtonIcon(true);
                                WindowScriptCore<BattlefieldWindow>.instance.isButtonsBlocked = false;
                                TopPanel.bankBlocked = false;
                                Initializer.WaitForProcedure(0.2f, createBubble);
                                infoBlocked = false;
                            };
                            
                            ShowDialog(dialogId, afterDialog);
                        };
                        
                        Initializer.WaitForProcedure(0.5f, AfterSpeakingComplete);
                    } else { // Do nothing
                        ButtonListener.SetAllButtonsInteractive(true);
                        Common.VoidDelegate prepareAction = () => {
                            infoBlocked = false;
                            MoveMonstersController.SetMoveMode(MoveMonstersController.MoveMode.CAN_MOVE);
                        };
                        BattlefieldWindow.setMoveButtonIcon(true);
                        
                        WindowManager.instance.SetCinemaFadeEnabled(false, 0.15f, prepareAction);
                        CheatButtonListener.EnableHUD(true);
                        Initializer.WaitForProcedure(0.2f, createBubble);
                    }
                };

                if (UserDataStorage.currentLevel != null) {
                    instance.AnimateIncomingEffect(UserDataStorage.currentLevel.incomeEffect, onComplete);
                } else {
                    onComplete();
                }
            };

            // Locks the whole HUD and all movement for the intro. Whichever intro branch runs
            // later unlocks them.
            WindowManager.instance.SetCinemaFadeEnabled(true, 0, null);

            MoveMonstersController.SetMoveMode(MoveMonstersController.MoveMode.DISABLE_ALL_MODE);
            CheatButtonListener.EnableHUD(false);
            ButtonListener.SetAllButtonsInteractive(false);
            // The first level skips the stage title and starts the intro after 0.2 s. Every other
            // level plays the title sound and message, which calls action when done.
            if (UserDataStorage.currentLevel.mapLevel != MapLevelDataObscured.FirstLevel) {
                SoundManager.Play("int_newrank", false, 1000, false, 1, false, null);
                WindowScriptCore<BattlefieldWindow>.instance.ShowBattleMessage(description, END_LEVEL_COLLECT_DELAY, 
                    CHANCE_TO_RANDOM_MOVE, 1f, EaseType.EaseOutCubic, 0.8f, 
                    action, CHANCE_TO_RANDOM_MOVE, 
                    string.Empty, 1f, heroic_marker, hasBlood);
            } else {
                WindowScriptCore<BattlefieldWindow>.instance.hideBattleMessage();
                Initializer.WaitForProcedure(0.2f, action);
            }
            ContractHandler.instance.ShowTweenIndicator();
            FieldCreator.UpdateTileEffects();
        };

        #region HIDE THIS!!!
        // With a dialog ahead, the move buttons and bank stay blocked until afterDialog releases
        // them.
        if (HasDialogs) {
            WindowScriptCore<BattlefieldWindow>.instance.isButtonsBlocked = true;
            TopPanel.bankBlocked = true;
        }

        // The friend-warlord window is offered only on a fresh start: no camp resume, no
        // auto-complete and not a guild raid boss level. Without the server any warlord is
        // allowed; with it, JalviRo.CanUseAnyWarlord must agree. Either way proceedLevelStart runs
        // next, after the window or after 0.1 s.
        bool canPlaceWarlord = UserDataStorage.CanPlaceWarlord && !UserDataSaveModule.hasCamp && !StartedAutoCompleteLevel;
        bool canUseAnyWarlord = !GameSettings.USE_SERVER || JalviRo.CanUseAnyWarlord();
        bool inRaidBossLevel = UserDataStorage.InGuildRaidBossLevel;

        if (canPlaceWarlord && canUseAnyWarlord && !inRaidBossLevel) {
            FriendWarlordWindow.ShowFriendWarlordWindow(proceedLevelStart);
        }
        else {
            Initializer.WaitForProcedure(0.1f, proceedLevelStart);
        }
        #endregion


        
        // These run right away, before the deferred intro. The level's effects, colour tints and
        // auras are therefore in place while the title plays.
        SoundManager.ChangeTweenMusic(DecorDataHelper.getMusicByName(UserDataStorage.currentLevel.decorName));
        FieldController.DestroyAllEffects(true);
        
        FieldController.CheckForEffects();
        instance.recountColorTint();
        instance.UpdateAuras(false);

        // Taken last, after any energy change made during setup, so a restart returns the player
        // to exactly this amount.
        energy_in_level_start = UserDataStorage.Energy;
    }

    /// <summary>
    /// An empty decorName means the current level's decor. Both sky sprites get that decor's sky
    /// and the level's temporary back tint. The sky fade is placed at x = 98.5 * (visible_rows + 3)
    /// - 150; with 7 visible rows that is 835. It is shown only when backFadeActive is set outside
    /// multiplayer, moved left 99 per empty row.
    /// </summary>
    public static void InitBackground(string decorName = "")
    {
        instance._sky_1.spriteName = DecorDataHelper.getSkyByName(decorName == string.Empty ? UserDataStorage.currentLevel.decorName : decorName);
        instance._sky_2.spriteName = DecorDataHelper.getSkyByName(decorName == string.Empty ? UserDataStorage.currentLevel.decorName : decorName);

        instance._sky_1.color = UserDataStorage.currentLevel.tempBackTint;
        instance._sky_2.color = UserDataStorage.currentLevel.tempBackTint;
        
        instance._sky_1.gameObject.SetActive(true);
        instance._sky_2.gameObject.SetActive(true);
        instance._sky_fade.gameObject.SetActive(true);
        
        instance._sky_fade.enabled = false;
        instance._sky_fade.transform.localPosition = new Vector3(98.5f * (FieldCreator.visible_rows + 3) - 150, instance._sky_fade.transform.localPosition.y, instance._sky_fade.transform.localPosition.z);
        if (FieldCreator.instance.backFadeActive) {
            instance._sky_fade.enabled = !isMultiplayer;
            instance._sky_fade.transform.localPosition += new Vector3(-99 * FieldCreator.instance.emptyNumber, 0f, 0f);
        } else {
            instance._sky_fade.enabled = false;
        }
    }

    /// <summary>
    /// Only the soft flag changes here. Monster actions are re-enabled or disabled from
    /// AutoCompletingLevel, which ignores the soft flag.
    /// </summary>
    public static void SetSoftAutoCompleteLevel(bool soft_auto_complete) {
        SoftAutoCompleteLevel = soft_auto_complete;
        MonsterActionListener.SetMonsterActionsEnabled(!AutoCompletingLevel);
    }
    /// <summary>
    /// Runs only on a real change unless force is set. GoToCamp and the restart path force it so
    /// the UI and monster actions are refreshed even when the value is the same. Starting
    /// auto-complete always clears its paused state.
    /// </summary>
    public static void SetAutoCompeteLevel(bool auto_complete, bool force = false) {
        if (StartedAutoCompleteLevel != auto_complete || force) {
            StartedAutoCompleteLevel = auto_complete;
            if (StartedAutoCompleteLevel) {
                FieldController.AutoCompleteLevelPaused = false;
            }
            WindowScriptCore<BattlefieldWindow>.instance.SetAutoCompleteMode(StartedAutoCompleteLevel);
            MonsterActionListener.SetMonsterActionsEnabled(!AutoCompletingLevel);	
        }
    }
    /// <summary>
    /// Pausing auto-complete unblocks info (infoBlocked = !pause). The speed-up time scale is
    /// applied only while AutoCompletingLevel is true. Resuming with pause = false sets
    /// AUTOCOMPLETE_TIME_SCALE_MULT. Pausing leaves the time scale unchanged here.
    /// </summary>
    public static void PauseAutoCompleteLevel(bool pause) {
        FieldController.AutoCompleteLevelPaused = pause;
        infoBlocked = !pause;
        MonsterActionListener.SetMonsterActionsEnabled(!AutoCompletingLevel);

        float timeScale = 1;
        if (AutoCompletingLevel) {
            timeScale = Constants.AUTOCOMPLETE_TIME_SCALE_MULT;
        } else if (SoftAutoCompleteLevel) {
            timeScale = Constants.AUTOCLICK_TIME_SCALE_MULT;	
        }

        if (AutoCompletingLevel) {
            FieldUtils.SetTimeScale(timeScale, true);
        }
    }
    /// <summary>
    /// Extra stat multiplier for player-owned monsters during a started auto-complete in PvE; 0 for
    /// enemies, in PvP or without auto-complete.
    /// </summary>
    public static float GetAutocompleteStatsBonus(MonsterData.OwnerType owner) {
        if (StartedAutoCompleteLevel && !isMultiplayer && owner == MonsterData.OwnerType.PLAYER) {
            return Constants.AUTOCOMPLETE_STATS_MULT;
        }
        else {
            return 0;
        }
    }

    /// <summary>
    /// Restores a saved camp in this order: progress counters are reset, the camp's auto-complete
    /// mode is forced, the camp data is applied, army tiles are rebuilt, and the field teleports to
    /// camp_row - ROWS_BEFORE_STAGES. With a friend warlord placed, a quest signal is also sent.
    /// </summary>
    public static void GoToCamp()
    {
        instance.completedRows = 0;
        instance.pall_points_count = 0;
        instance.movingCount = 0;

        FieldController.SetAutoCompeteLevel(UserDataSaveModule.getCamp.AutocompleteMode, true);

        UserDataSaveModule.ApplyCamp();

        FieldArmyController.instance.ClearArmyTiles(false);
        FieldArmyController.instance.CreateArmyTiles();

        instance.movementModule.TryTeleport(UserDataSaveModule.getCamp.camp.camp_row - ROWS_BEFORE_STAGES, false, -1, false, true);

        if (UserDataStorage.HasFriendWarlord) {
            QuestHandler.GetSignal(QuestHandler.QuestSignal.FriendWarlordUsed, null, 1);
        }
    }

	/// <summary>
	/// Shows one scripted dialog and then clears its NPCs. The first indicator holding this dialog
	/// id is removed, so the same dialog cannot trigger again from the row scan. The loop breaks
	/// right after Remove, so the dictionary is not enumerated after it has changed.
	/// </summary>
	public static void ShowDialog(int dialogID, Common.VoidDelegate onDialogShown) {
        int dialog = dialogID;
        
        if (FieldCreator.instance.dialogIndicators.ContainsValue(dialog)) {
            foreach (int key in FieldCreator.instance.dialogIndicators.Keys) {
                if (FieldCreator.instance.dialogIndicators[key] == dialog) {
                    FieldCreator.instance.dialogIndicators.Remove(key);
                    break;
                }
            }
        }

        // Runs when the dialog closes, or at once when there is no warlord. If nothing is left to
        // fight or collect and the end is declared with no pending teleport, camp or resurrect,
        // the battle phase is ended. Otherwise every NPC tied to this dialog is destroyed and the
        // HUD and cinema fade are restored. onDialogShown is called in both cases.
        Common.VoidDelegate deleteNPCs = () => {
            int alive_strikingEnemies = instance.EnemyMonsters.FindAll(m => m.health > 0 && m.ShouldStrike(true, true)).Count;
            int killBossRewards = FieldCreator.instance.FieldItems.FindAll(obj => obj is RewardItem && (obj as RewardItem).fromBoss).Count;

            if (alive_strikingEnemies == 0 && !FieldCreator.instance.teleportDeclared && FieldCreator.instance.GetActiveTeleportCamp() == null 
                && FieldCreator.instance.endDeclared && !instance.waitForResurrect && killBossRewards == 0) 
            {
                instance.EndBattlePhase();
            } else {
                for (int i = instance.npcMonsters.Count - 1; i > -1; i--) {
                    if (instance.npcMonsters[i].DialogRemoveNum == dialog) {
                        FieldMonster m = instance.npcMonsters[i];
                        instance.npcMonsters.Remove(m);
                        if (m != null && m.gameObject != null) {
                            Destroy(m.gameObject);
                        }
                    }
                }

                CheatButtonListener.EnableHUD(true);
                WindowManager.instance.SetCinemaFadeEnabled(false, 0.15f, null);
            }

            if (onDialogShown != null)
                onDialogShown();
        };

        ArmyMonster warlord = FieldArmyController.instance.ArmyUnits.Find(mon => mon.Data.real_id == UserDataStorage.WarlordRealId);
        if (warlord != null) {
            FieldMonster dialogMonster = null;

            DialogData dialog_data = DialogDataHelper.getDialogById(dialog);
            // Chooses the speaker. For NPC dialogs the NPC list is searched from the end. The
            // enemy search runs afterwards, so a matching enemy dialogID overrides an NPC. For
            // withYourUnit dialogs a permanent (turns_before_unsummon == -1) non-warlord unit is
            // used, preferring speaking ones. The speaker may end up null.
            if (!dialog_data.withYourUnit) { // check for npc first
                for (int i = instance.npcMonsters.Count - 1; i > -1; i--) {
                    if (instance.npcMonsters[i].DialogRemoveNum == dialog) {
                        dialogMonster = instance.npcMonsters[i];
                        break;
                    }
                }
                for (int i = 0; i < instance.EnemyMonsters.Count; i++) {
                    if (instance.EnemyMonsters[i].dialogID == dialog) {
                        dialogMonster = instance.EnemyMonsters[i];
                        break;
                    }
                }
            } else {
                // try to find from your army
                dialogMonster = FieldArmyController.instance.ArmyUnits.Find(mon => mon.Data.real_id != UserDataStorage.WarlordRealId && mon.Data.speaking && mon.turns_before_unsummon == -1);
                if (dialogMonster == null) {
                    dialogMonster = FieldArmyController.instance.ArmyUnits.Find(mon => mon.Data.real_id != UserDataStorage.WarlordRealId && mon.turns_before_unsummon == -1);
                }
            }
            WindowScriptCore<SpeechWindow>.instance.showDialog(dialog_data, warlord, dialogMonster, deleteNPCs);
        } else {
            deleteNPCs();
        }
    }

	/// <summary>
	/// The end screen is delayed until boss rewards are collected. If the boss-death gate is open
	/// it shows immediately.
	/// </summary>
	public static void TryShowLevelEnded(bool win) {
        instance.ModulateBossDead(() => {
            instance.ShowLevelEnded(win);
        });
    }
	
	/// <summary>
	/// Tears down a finished battlefield. The strike handler is removed and onUnpaused is dropped
	/// before the object is deactivated, so no queued strike or resume callback runs on a hidden
	/// field. Buffs and health are reset and move controls returned to their idle state.
	/// </summary>
	public static void CloseBattlefield()
    {
        DestroyAllEffects(true);
        instance.RemoveHandler();
        instance.onUnpaused = null;
        IsBattlePhase = false;

        NewEnemyController.instance.Clear();

        SetBattlefieldEnabled(false);

        instance._completedRows = 0;

        UserDataStorage.ResetBuffsAndHealth();

        MoveMonstersController.SetMoveMode(MoveMonstersController.MoveMode.NO_MOVE);

        BattlefieldWindow.setMoveButtonForPause(false, true);
        BattlefieldWindow.setMoveButtonIcon(true);
    }

    /// <summary>
    /// Abandons the level. Stuns are cleared, items picked up this level are taken back, and tweens
    /// are killed before the window change. PvP with the server reports a loss via
    /// FinishPvPBattleWithCasualties(false). The boss gate and lightning state are reset last for
    /// the next level.
    /// </summary>
    public static void LeaveBattlefield()
    {
        instance.ResetStunForAll();

        instance.Paused = false;
        UserDataStorage.ResetAllMonstersLevelExp();
        instance.deleteAllItemsOnLeave();
        WindowScriptCore<CollectInfoWindow>.instance.ClearLists();

        instance.movementModule.KillTweens();

        if (isMultiplayer)
        {
            if (GameSettings.USE_SERVER)
            {
                Debug.Log("Leave from revenge: " + JalviRo.IsRevenge);
                JalviRo.FinishPvPBattleWithCasualties(false);
                
            }
            WindowScriptCore<BattlefieldWindow>.instance.GoToMap(PvPLeaveWindow.NAME);
        }
        else
        {
            WindowScriptCore<BattlefieldWindow>.instance.GoToMap(DefeatConfirmationWindow.NAME);
        }

        instance.movementModule.WipeParams();

        LevelEnded = false;
        WindowScriptCore<BattlefieldWindow>.instance.isButtonsBlocked = false;
        LightningIsStriking = false;
        FieldController.CanProceedAfterBossDeath = true;
        FieldController.BossDiedOnLevel = false;
		instance.CanMoveAfterBossDeath = true;
    }

    /// <summary>
    /// Leaves so the level can be restarted. PvE runs that are still within ENERGY_RETURN_ROWS rows
    /// get the level's energy cost back. With ENERGY_RETURN_ROWS 2, leaving at row 2 refunds and at
    /// row 3 does not. Auto-complete is switched off with force and the collect and capture window
    /// handlers are reset.
    /// </summary>
    public static  void LeaveBattlefieldBeforeRestart()
    {
        if (instance.completedRows <= Constants.ENERGY_RETURN_ROWS && !isMultiplayer)
        {
            UserDataStorage.Energy += WindowScriptCore<ChooseLevelWindow>.instance.getCurrentEnergyCost();
        }

        instance.Paused = false;
        instance.movementModule.WipeParams();

        LevelEnded = false;
        WindowScriptCore<BattlefieldWindow>.instance.isButtonsBlocked = false;
        LightningIsStriking = false;
        inField = false;

        FieldController.SetSoftAutoCompleteLevel(false);
        FieldController.SetAutoCompeteLevel(false, true);

        instance.movementModule.KillTweens();

        UserDataStorage.ResetAllMonstersLevelExp();
        instance.deleteAllItemsOnLeave();
        WindowScriptCore<CollectInfoWindow>.instance.ClearLists();

        CollectInfoWindow.ResetOnHideHandler();
        CaptureInfoWindow.ResetOnHideHandler();

        if (isMultiplayer)
        {
            WindowScriptCore<BattlefieldWindow>.instance.GoToMapBeforeReset(PvPLeaveWindow.NAME);
        }
        else
        {
            WindowScriptCore<BattlefieldWindow>.instance.GoToMapBeforeReset(DefeatConfirmationWindow.NAME);
        }
		FieldController.CanProceedAfterBossDeath = true;
		FieldController.BossDiedOnLevel = false;
		instance.CanMoveAfterBossDeath = true;
    }

    /// <summary>
    /// Stops the looping music of every active effect without destroying the effects; the
    /// dictionary is recreated if null so the key copy cannot fail.
    /// </summary>
    public static void StopEffMusic()
    {
        if (effectsOnLevel == null)
        {
            effectsOnLevel = new Dictionary<FieldEffectData, FieldEffect>();
        }

        List<FieldEffectData> effectDatas = new List<FieldEffectData>(effectsOnLevel.Keys);
        foreach (FieldEffectData effectData in effectDatas)
        {
                SoundManager.Stop("eff_mus_" + effectData.EffectName);
        }
    }

    /// <summary>
    /// Each FieldEffectData is spawned once; a second call with the same key returns early. The
    /// effect is parented to the controller and shown from a hidden start. Effects that hide units
    /// put an alpha appear effect on enemies without one and mark them with fieldEffectApearEffect,
    /// so only those are released later. Effect music starts 0.2 s later.
    /// </summary>
    public static void CreateFieldEffect(FieldEffectData eff)
    {
        if (effectsOnLevel == null)
        {
            effectsOnLevel = new Dictionary<FieldEffectData, FieldEffect>();
        }
        if (effectsOnLevel.ContainsKey(eff))
        {
            return;
        }
        GameObject effect_gameObject = eff.GetEffectObject();

        effect_gameObject.transform.parent = instance.transform;
        effectsOnLevel.Add(eff, effect_gameObject.GetComponent<FieldEffect>());

        effectsOnLevel[eff].Hide(true);
        effectsOnLevel[eff].Show();
        if (effectsOnLevel[eff].hideUnitsInRange)
        {
            foreach(EnemyMonster m in instance.EnemyMonsters)
            {
                if (!m.hasAppearEffect)
                {
                    m.hasAppearEffect = true;
                    m.InitAppearEffect("alpha");
                    m.fieldEffectApearEffect = true;
                }
            }
        }
        if (effectsOnLevel[eff].hasMusic)
        {
            Common.VoidDelegate obsolete = () => {
                SoundManager.Play("eff_mus_" + eff.EffectName, true, 1000, true, 1, true, null);
            };

            Initializer.WaitForProcedure(0.2f, obsolete);
        }
    }

    /// <summary>
    /// An effect is active for StartRow &lt;= completedRows &lt; EndRow, with EndRow -1 meaning no
    /// end. StartRow 2 and EndRow 6 is active on rows 2 to 5 and destroyed on row 6. Keys are
    /// copied to a list first because DestroyEffect removes entries. PvP has no level effects.
    /// </summary>
    public static void CheckForEffects()
    {
        if (isMultiplayer) {
            return;
        }

        foreach(FieldEffectData eff in UserDataStorage.currentLevel.effects)
        {
            if (eff.StartRow <= instance.completedRows)
            {
                if (eff.EndRow == -1 || eff.EndRow > instance.completedRows)
                {
                    CreateFieldEffect(eff);
                }
            }
        }

        List<FieldEffectData> effectDatas = new List<FieldEffectData>(effectsOnLevel.Keys);
        foreach (FieldEffectData effectData in effectDatas)
        {
            if (effectData.EndRow != -1 && effectData.EndRow <= instance.completedRows)
                DestroyEffect(effectData);
        }
    }

    /// <summary>
    /// Same row window as CheckForEffects, but ending effects are removed with ForceDestroyEffect,
    /// which passes true to Hide, for use after a teleport jump.
    /// </summary>
    public static void CheckForEffectsOnTeleport()
    {
        if (isMultiplayer) {
            return;
        }

        FieldEffectData eff;
        for (int i = 0; i < UserDataStorage.currentLevel.effects.Count; i++)
        {
            eff = UserDataStorage.currentLevel.effects[i];

            if (eff.StartRow <= instance.completedRows)
            {
                if (eff.EndRow == -1 || eff.EndRow > instance.completedRows)
                {
                    CreateFieldEffect(eff);
                }
            }
        }

        List<FieldEffectData> effectDatas = new List<FieldEffectData>(effectsOnLevel.Keys);
        foreach (FieldEffectData effectData in effectDatas)
        {
            if (effectData.EndRow != -1 && effectData.EndRow <= instance.completedRows)
                ForceDestroyEffect(effectData);
        }

    }

    /// <summary>
    /// Passes the range through every active effect in turn, each receiving the previous result, so
    /// effects stack. With no effects the range is returned unchanged.
    /// </summary>
    public static int ModulateRange(int range)
    {
        int res = range;
        List<FieldEffect> effectArray = new List<FieldEffect> (effectsOnLevel.Values);
        foreach (FieldEffect ef in effectArray)
        {
            res = ef.ModulateRange(res);
        }
        return res;
    }

    /// <summary>
    /// True if any active effect hides units; false when no effects exist.
    /// </summary>
    public static bool ShouldHideMonster()
    {
        if (effectsOnLevel == null)
        {
            return false;
        }
        List<FieldEffect> effectArray = new List<FieldEffect>(effectsOnLevel.Values);
        foreach (FieldEffect ef in effectArray)
        {
            if (ef.hideUnitsInRange)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A tile is usable only if every active effect allows it; one refusal is enough to return
    /// false.
    /// </summary>
    public static bool CheckCoordsForAvailability(Vector2 coords)
    {
        if (effectsOnLevel == null)
        {
            return true;
        }
        List<FieldEffect> effectArray = new List<FieldEffect>(effectsOnLevel.Values);
        foreach (FieldEffect ef in effectArray)
        {
            if (!ef.tileAvailable(coords))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Guards against showing the end-of-stage sequence twice. It is set before the rewards wait
    /// and cleared only at the end of mainActionDelegate.
    /// </summary>
    private static bool _endStageShowing = false;
    private static void ShowEndStage(Stage curStage) {
        // dont show end stage while end stage is already showing
        if (_endStageShowing) {
            return;
        }

        // dont show action window if it is instantiated (camp window it is actions window)
        if (WindowScriptCore<ActionWindow>.IsInstantiatedAndShown()) {
            WindowManager.HideWindow(ActionWindow.NAME, force: true);
        }

        _endStageShowing = true;

        WindowScriptCore<BattlefieldWindow>.instance.SetAllButtonsEnabled(false);
        TopPanel.bankBlocked = true;

        Common.VoidDelegate mainActionDelegate = () => {
            if (WindowScriptCore<ActionWindow>.IsInstantiatedAndShown()) {
                WindowManager.HideWindow(ActionWindow.NAME, force: true);
            }

            // Without an explicit teleport_to, the target is the stage row + ROWS_BEFORE_STAGES +
            // 2. Stage row 20 gives 25, and the camp is then saved at 25 + 3 = 28.
            int targetRow = (curStage.teleport_to == -1 ? (curStage.row + ROWS_BEFORE_STAGES + 2) : curStage.teleport_to);
            TopPanel.bankBlocked = false;
            WindowScriptCore<BattlefieldWindow>.instance.SetAllButtonsEnabled(true);

            instance.movementModule.TryTeleport(targetRow, true, -1, true, true);

            ShowStageLabel(curStage);
            // The camp is saved only after the teleport, with the target row plus the same offset
            // GoToCamp later subtracts.
            UserDataSaveModule.SaveCamp(CampData.GenerateCampData(UserDataStorage.currentLevel.mapLevel, targetRow + FieldController.ROWS_BEFORE_STAGES, curStage.number));

            _endStageShowing = false;
        };
        
        // Rewards are collected first, and the teleport waits one second so the collect animations
        // can play. The whole sequence is itself delayed by ModulateBossDead until any boss
        // rewards are taken.
        Common.VoidDelegate collectRewards = () => {
            instance.AddAllFieldItemsToRewards();
            Initializer.WaitForProcedure(1, mainActionDelegate);
        };

        instance.ModulateBossDead(collectRewards);
    }
    /// <summary>
    /// The stage number is shown one-based (number + 1). When the number equals the count of unique
    /// stages, the final-stage label with hasBlood is used instead.
    /// </summary>
    private static void ShowStageLabel(Stage curStage) {
        string description = Localization.instance.Get("#level_stage_title_" + (curStage.number + 1));
        SoundManager.Play("int_newrank", false, 1000, false, 1, false, null);

        bool hasBlood = false;
        if (UserDataStorage.currentLevel.GetUnicStagesOnLevel().Count == curStage.number) {
            description = Localization.instance.Get("#level_stage_title_final");
            hasBlood = true;
        }

        WindowScriptCore<BattlefieldWindow>.instance.ShowBattleMessage(description, END_LEVEL_COLLECT_DELAY, 
            CHANCE_TO_RANDOM_MOVE, 1f, EaseType.EaseOutCubic, 0.8f, 
            null, CHANCE_TO_RANDOM_MOVE, 
            string.Empty, 1f, string.Empty, hasBlood);
    }

    /// <summary>
    /// Shared by every static effect method; the key is the level's effect data, the value the
    /// spawned component.
    /// </summary>
    private static Dictionary<FieldEffectData, FieldEffect> effectsOnLevel = new Dictionary<FieldEffectData, FieldEffect>();
    /// <summary>
    /// The soft path hides each effect with its animation and releases the monsters it was hiding.
    /// The hard path stops music and destroys the objects at once. Both clear the dictionary, and
    /// the soft path also removes entries one by one as it goes.
    /// </summary>
    private static void DestroyAllEffects(bool hard = false)
    {
        if (effectsOnLevel == null)
        {
            effectsOnLevel = new Dictionary<FieldEffectData, FieldEffect>();
        }
        List<FieldEffectData> effectDatas = new List<FieldEffectData>(effectsOnLevel.Keys);
        if (!hard)
        {
            foreach (FieldEffectData effectData in effectDatas)
            {
                DestroyEffect(effectData);
            }
        }
        else
        {
            foreach (FieldEffectData effectData in effectDatas)
            {
                SoundManager.Stop("eff_mus_" + effectData.EffectName);
                Destroy(effectsOnLevel[effectData].gameObject);
            }
        }
        effectsOnLevel.Clear();
    }
    
    /// <summary>
    /// Like DestroyEffect, but passes true to Hide. The GameObject is destroyed from the Hide
    /// callback, so it stays alive until hiding finishes while the entry is removed at once.
    /// </summary>
    private static void ForceDestroyEffect(FieldEffectData eff)
    {
        if (effectsOnLevel == null)
        {
            effectsOnLevel = new Dictionary<FieldEffectData, FieldEffect>();
        }
        if (!effectsOnLevel.ContainsKey(eff))
        {
            return;
        }

        GameObject effect = effectsOnLevel[eff].gameObject;
        SoundManager.Stop("eff_mus_" + eff.EffectName);

        Common.VoidDelegate FightingStatusUpdate = () => {
            Destroy(effect);
        };
        effectsOnLevel[eff].Hide(true, FightingStatusUpdate);

        if (effectsOnLevel[eff].hideUnitsInRange)
        {
            foreach (EnemyMonster m in instance.EnemyMonsters)
            {
                if (m.hasAppearEffect)
                {
                    if (m.fieldEffectApearEffect)
                    {
                        m.ReleaseAppearEffect();
                    }
                }
            }
        }
        effectsOnLevel.Remove(eff);
    }

    /// <summary>
    /// Only enemies whose appear effect was added by a field effect are released. Enemies with
    /// their own appear effect keep it.
    /// </summary>
    private static void DestroyEffect(FieldEffectData eff)
    {
        if (effectsOnLevel == null)
        {
            effectsOnLevel = new Dictionary<FieldEffectData, FieldEffect>();
        }
        if (!effectsOnLevel.ContainsKey(eff))
        {
            return;
        }

        GameObject effect = effectsOnLevel[eff].gameObject;
        SoundManager.Stop("eff_mus_" + eff.EffectName);

        Common.VoidDelegate FightingStatusUpdate = () => {
            Destroy(effect);
        };
        effectsOnLevel[eff].Hide(false, FightingStatusUpdate);

        if (effectsOnLevel[eff].hideUnitsInRange)
        {
            foreach (EnemyMonster m in instance.EnemyMonsters)
            {
                if (m.hasAppearEffect)
                {
                    if (m.fieldEffectApearEffect)
                    {
                        m.ReleaseAppearEffect();
                    }
                }
            }
        }
        effectsOnLevel.Remove(eff);
    }

    private static void SetBattlefieldEnabled(bool _enabled)
    {
        instance.gameObject.SetActive(_enabled);
    }

    /// <summary>
    /// Closes the boss gate: level-end and stage callbacks are queued, and CanMoveAfterBossDeath
    /// blocks movement until the boss rewards are collected.
    /// </summary>
    public void RecieveBossDied() {
        BossDiedOnLevel = true;
		CanProceedAfterBossDeath = false;
		instance.CanMoveAfterBossDeath = false;
    }

    /// <summary>
    /// Opens the gate and flushes every queued callback once, in the order they were added, then
    /// clears the queue.
    /// </summary>
    public void RecieveBossRewardsCollected() {
		CanMoveAfterBossDeath = true;
		CanProceedAfterBossDeath = true;

        if (bossDeadDelegate != null) {
            bossDeadDelegate();
            bossDeadDelegate = null;
        }
    }

    /// <summary>
    /// Runs onDead now when the gate is open. Otherwise it adds onDead to a multicast delegate, so
    /// several waiting actions all run on RecieveBossRewardsCollected.
    /// </summary>
    public void ModulateBossDead(Common.VoidDelegate onDead) {
        if (CanProceedAfterBossDeath) {
            onDead();
        } else {
            if (bossDeadDelegate == null) {
                bossDeadDelegate = onDead;
            } else {
                bossDeadDelegate += onDead;
            }
        }
    }
    private Common.VoidDelegate bossDeadDelegate = null;

    /// <summary>
    /// Handles a camp only when the active camp sits on the next row (Coords.x == completedRows +
    /// 1); otherwise onEnded runs at once. For a camp, field items are collected, the camp is saved
    /// and destroyed, and the army is healed. After one second onFound gets a continuation that
    /// calls onEnded and shows the stage label.
    /// </summary>
    public void CheckForCamp(Common.DelegatedDelegate onFound, Common.VoidDelegate onEnded)
    {
		Camp camp = FieldCreator.instance.GetActiveCamp();

		if (camp == null || (int)camp.Coords.x != (completedRows + 1))
        {
            onEnded();
            return;
        }

        AddAllFieldItemsToRewards();
        
		UserDataSaveModule.SaveCamp(CampData.GenerateCampData(UserDataStorage.currentLevel.mapLevel, camp.Data.row + FieldController.ROWS_BEFORE_STAGES, camp.Data.number));

        Common.VoidDelegate campDelegae = () => {
            onFound(() => {
                onEnded();
                ShowStageLabel(camp.Data);
            });
        };
        
        FieldCreator.instance.DestroyCamp(camp);
        Initializer.WaitForProcedure(1, campDelegae);

        FieldArmyController.instance.HealAllArmy(SkillData.ModifierType.FRIENDS, (float)Constants.camp_heal_volume, false);
    }

    /// <summary>
    /// Blends each level tint toward colorTintEnd by progress. The blend factor is (completedRows -
    /// startTintPos) / (main length - endTintPos), with -1 positions treated as 0. With start 10,
    /// no end offset, length 50 and row 30 it is 20 / 50 = 0.4. Outside 0 to 1 nothing changes, and
    /// nothing runs when start and end tints are equal.
    /// </summary>
    public void recountColorTint()
    {
        if (UserDataStorage.currentLevel.colorTintEnd != UserDataStorage.currentLevel.colorTint)
        {
			float punkt = (float)(instance.completedRows - ((UserDataStorage.currentLevel.startTintPos > -1) ? UserDataStorage.currentLevel.startTintPos : 0)) / (float)(FieldCreator.instance.getLevelMainLength() - ((UserDataStorage.currentLevel.endTintPos > -1) ? UserDataStorage.currentLevel.endTintPos : 0));
            if (punkt <= 1 && punkt >= 0)
            {
                UserDataStorage.currentLevel.tempBackTint = Color.Lerp(UserDataStorage.currentLevel.colorTintBack, UserDataStorage.currentLevel.colorTintEnd, punkt);
                UserDataStorage.currentLevel.tempChestTint = Color.Lerp(UserDataStorage.currentLevel.colorTintChest, UserDataStorage.currentLevel.colorTintEnd, punkt);
                UserDataStorage.currentLevel.tempDecorTint = Color.Lerp(UserDataStorage.currentLevel.colorTintDecor, UserDataStorage.currentLevel.colorTintEnd, punkt);
                UserDataStorage.currentLevel.tempDoorTint = Color.Lerp(UserDataStorage.currentLevel.colorTintDoor, UserDataStorage.currentLevel.colorTintEnd, punkt);
                UserDataStorage.currentLevel.tempMonsterTint = Color.Lerp(UserDataStorage.currentLevel.colorTintMonster, UserDataStorage.currentLevel.colorTintEnd, punkt);
                UserDataStorage.currentLevel.tempTileTint = Color.Lerp(UserDataStorage.currentLevel.colorTintTile, UserDataStorage.currentLevel.colorTintEnd, punkt);

                instance._sky_1.color = UserDataStorage.currentLevel.tempBackTint;
                instance._sky_2.color = UserDataStorage.currentLevel.tempBackTint;

                foreach (FieldMonster monster in instance.EnemyMonsters)
                {
                    monster.applyColorTint(UserDataStorage.currentLevel.tempMonsterTint);
                }
                foreach(Tile tl in FieldCreator.instance.FieldTiles)
                {
                    tl.applyColorTint(UserDataStorage.currentLevel.tempTileTint, UserDataStorage.currentLevel.tempDecorTint);
                }
                foreach (FieldItem fitem in FieldCreator.instance.FieldItems)
                {
                    if (fitem is Chest)
                    {
                        (fitem as Chest).Picture.color = UserDataStorage.currentLevel.tempChestTint;
                    }
                }
                foreach (ArmyMonster monster in FieldArmyController.instance.ArmyUnits)
                {
                    monster.applyColorTint(UserDataStorage.currentLevel.tempMonsterTint);
                }
                foreach (Door d in FieldCreator.instance.Doors)
                {
                    if (d != null)
                        d.transform.Find("Door_BG").GetComponent<UISprite>().color = UserDataStorage.currentLevel.tempDoorTint;
                }
            }
        }
    }

    /// <summary>
    /// level_progress is the share of the main length completed; 15 of 60 rows gives 0.25.
    /// </summary>
    public void UpdateProgres()
    {
        level_progress = (float)_completedRows / (float)FieldCreator.instance.getLevelMainLength();
        BattlefieldWindow.UpdateProgress();
    }

    /// <summary>
    /// PvP and PvE use different movement rules; both call onMoved when their moves finish.
    /// </summary>
    public void MoveEnemyMonsters(Common.VoidDelegate onMoved)
    {
        if (isMultiplayer)
        {
            instance.MoveAllEnemiesInPvP(onMoved);
        }
		else
		{
        	instance.MoveEnemyUnits(onMoved);
		}
    }

    /// <summary>
    /// Starts a new turn. Auras are recomputed and enemy ranges refreshed before the army is
    /// re-initialized, so healers see current positions. BattlePhase then decides whether fighting
    /// continues.
    /// </summary>
    public void OnNewTurnStarted(bool animateAuraFly = true) {
        instance.UpdateAuras(animateAuraFly);
        for (int i = 0; i < EnemyMonsters.Count; i++)
        {
            EnemyMonsters[i].InitEnemiesInRange();
        }

        //Recount for healers...
        FieldArmyController.instance.InitArmyUnits();
        instance.BattlePhase();
    }

    /// <summary>
    /// Subscribes only while no handler is registered, so the strike handler never runs twice for
    /// one strike.
    /// </summary>
    public void AddHandler()
    {
        if (FieldMonster.GetHandlersCount == 0)
        {
            FieldMonster.MonsterStriked += new EventHandler(StrikedEventHandler);
        }
    }

    /// <summary>
    /// Pause(false) stops every HOTween tween. Pause(true) is a soft pause that leaves tweens
    /// running and shows the move button. A soft pause requested while lightning already holds a
    /// soft pause is ignored, and the earlier swipe state is kept in wasSwipePaused for Unpause.
    /// </summary>
    public void Pause(bool finishTweens = false)
    {
        wasSwipePaused = swipePaused;
        if (LightningIsStriking && swipePaused) return;

        TopPanel.instance.SetDescriptionShowerState(false);
        Paused = true;
        swipePaused = finishTweens;

		if (!finishTweens)
		{
			HOTween.Pause();
		}
		else if (!LightningIsStriking)
		{
	        BattlefieldWindow.setMoveButtonIcon(true);
		}
	}

    /// <summary>
    /// Resumes from Pause. A resume that arrives during lightning after a soft pause is swallowed,
    /// so the chain keeps control. Otherwise tweens resume, and a halted strike loop either
    /// restarts the turn or continues at PausedMonsterIndex. onUnpaused runs last.
    /// </summary>
    public void Unpause()
    {
        if (!Paused) return;
        if (LightningIsStriking && wasSwipePaused) {
            wasSwipePaused = false;
            return;
        }
        wasSwipePaused = false;

        TopPanel.instance.SetDescriptionShowerState(true);

        bool wasPaused = Paused;

        if (swipePaused && !LightningIsStriking)
        {
            BattlefieldWindow.setMoveButtonIcon(false);
        }
        swipePaused = false;
        Paused = false;

		if (wasPaused)
		{
            HOTween.Play();
            if (continueStrikingRequired)
            {
                continueStrikingRequired = false;
                // Restarting from zero: fighters are recounted with army vision refreshed. If the
                // army can move or nobody fights, the phase ends and onUnpauseBattleEnd runs.
                // Otherwise enemies move first, then a new turn starts with the fastest fighter.
                // There is a 0.3 s pause first when nothing moved.
                if (sartStrikingFromZero)
                {
                    sartStrikingFromZero = false;
                    MoveMonstersController.SetMoveMode(MoveMonstersController.prevSavedMoveMode);
                    RecountFightingUnits(true);
        			if (instance.movementModule.CanMove() || FightingMonstersStash.Count == 0)
                    { EndBattlePhase(); BroadcastUpdateTiles();
            		    if (onUnpauseBattleEnd != null) {
                            onUnpauseBattleEnd();
                            onUnpauseBattleEnd = null;
                        }
                    }
        			else {
                        Common.VoidDelegate UpdateMonstersInFightAfterMove = () => {
                            if (!wasUnitsMoved) {
                                Initializer.WaitForProcedure(0.3f, () => {
                                    RecountFightingUnits();
                                    BroadcastNewTurn(); 
                                    MonsterStrike(FightingMonstersStash[0]);
                                });
                            }
                            else
                            {
                                RecountFightingUnits();
                                BroadcastNewTurn();
                                MonsterStrike(FightingMonstersStash[0]);
                            }
                            wasUnitsMoved = false;
                        };

                        MoveEnemyMonsters(UpdateMonstersInFightAfterMove);
                    }
                }
                else
                {
                    MonsterPrepareStrike(PausedMonsterIndex);
                }
            }
            onUnpauseBattleEnd = null;
			if (onUnpaused != null)
				onUnpaused();
        }
		onUnpaused = null;
	}

    /// <summary>
    /// Every other living monster on both sides is told about the death. A dead boss lifts the
    /// movement block. A dead warlord on the first level schedules a restart for the next
    /// EndBattlePhase.
    /// </summary>
    public void BroadcastMonsterDead(FieldMonster dead_monster)
    {
        for (int i = 0; i < EnemyMonsters.Count; i++)
        {
            EnemyMonster em = EnemyMonsters[i];
            if (dead_monster != em) em.RecieveDeadMonster(dead_monster);
        }

        for (int i = 0; i < FieldArmyController.instance.ArmyUnits.Count; i++)
        {
            ArmyMonster am = FieldArmyController.instance.ArmyUnits[i];
            if (dead_monster != am) am.RecieveDeadMonster(dead_monster);
        }

		if (dead_monster is BossMonster)
		{
			CanMoveAfterBossDeath = true;
		}
		if (dead_monster.Data.IsWarlord && UserDataStorage.currentLevel.mapLevel == MapLevelDataObscured.FirstLevel)
        {
            restartRequired = true;
        }
    }

    /// <summary>
    /// Decides what follows a fight. alive_fightingTurnsCount is read before IsBattlePhase is set
    /// false, because that resets TurnsCount. Once a level is already won, only the move button,
    /// highlight, strike counter and new levels are updated.
    /// </summary>
    public void EndBattlePhase()
    {
        WindowScriptCore<BattlefieldWindow>.instance.SetMoveButtonIcon(false);
        FieldHighlightController.highlightAvailable = false;
        var alive_fightingTurnsCount = TurnsCount;
        armyStrikeCount = 0;
		FieldArmyController.instance.ShowAllFieldNewLevels();
        if (JustWonLevel) return;
		HealFriends();
		RemoveHandler();
        BattlefieldWindow.setMoveButtonForPause(false);
        BattlefieldWindow.SetLevelBarInBattle(false);
		CheckAllForUnsummon();
        UpdateAuras();
        if (UserDataStorage.currentLevel.tutorialTriggers.ContainsKey(completedRows))
        {
            TutorialListener.GetTrigger("LEVEL_TILE_TRIGGER_" + UserDataStorage.currentLevel.tutorialTriggers[completedRows]);
        }
		int ArmyAliveCount = FieldArmyController.instance.ArmyUnits.FindAll(m => m.health > 0).Count;
        int EnemyLiveCount = EnemyMonsters.FindAll(m => m.health > 0 && m.ShouldStrike(true, false)).Count;
        int killBossRewards = FieldCreator.instance.FieldItems.FindAll(obj => obj is RewardItem && (obj as RewardItem).fromBoss).Count;
        // True when an NPC stands beyond the dialog distance and is still tied to a pending
        // dialog. On levels other than the first, an NPC without a dialog (-1) also counts.
        bool haveDialogs = npcMonsters.Find(obj => obj.Coords.x > completedRows + Constants.DIALOG_DISTANCE && (FieldCreator.instance.dialogIndicators.ContainsValue(obj.DialogRemoveNum) || (obj.DialogRemoveNum == -1 && UserDataStorage.currentLevel.mapLevel != MapLevelDataObscured.FirstLevel))) != null;
        bool haveOpenedDialogs = new List<int>(FieldCreator.instance.dialogIndicators.Keys).FindAll(obj => obj >= instance.completedRows + Constants.DIALOG_DISTANCE).Count > 0;
        bool haveEndDeclare = FieldCreator.instance.endDeclared;
        int notTakenRunes = FieldCreator.instance.Runes.FindAll(obj => obj.Data.val > 0 && obj.Coords.x >= completedRows).Count;
        int hasNotOpenedCaves = FieldCreator.instance.Doors.FindAll(x => x.goFromRow >= completedRows && !x.isOpenedBefore).Count;

        // && binds tighter than ||. The level ends either when enemies are cleared, or the PvE end
        // row is reached, with no teleport, end declared, no pending dialogs and no boss rewards;
        // or when the whole army is dead. In every case waitForResurrect must be false.
        if (((EnemyLiveCount == 0 || (completedRows == FieldCreator.instance.endRow && !isMultiplayer)) && !FieldCreator.instance.teleportDeclared && haveEndDeclare
            && !haveDialogs && killBossRewards == 0 && !haveOpenedDialogs || ArmyAliveCount == 0) && !waitForResurrect)
		{
            LevelEnded = true;
            IsBattlePhase = false;

            // Runs after any remaining dialogs. The bank stays locked after a win. Buffs and
            // health are reset, movement stops, and the end screen waits behind the boss gate.
            Common.VoidDelegate endBattle = () => {
                if (ArmyAliveCount != 0) {
                    TopPanel.bankBlocked = true;
                }

	            UserDataStorage.ResetBuffsAndHealth();
                MoveMonstersController.SetMoveMode(MoveMonstersController.MoveMode.NO_MOVE);
	            TryShowLevelEnded(!(ArmyAliveCount == 0));
			};

            // On a win, tutorial triggers for rows not yet reached are fired so none are missed
            // when the level ends early.
            if (ArmyAliveCount != 0) {
                foreach(int k in UserDataStorage.currentLevel.tutorialTriggers.Keys)
                {
                    if (k > completedRows)
                    {
                        TutorialListener.GetTrigger("LEVEL_TILE_TRIGGER_" + UserDataStorage.currentLevel.tutorialTriggers[k]);
                    }
                }	
            }

            if (FieldCreator.instance.dialogIndicators.Count > 0 && ArmyAliveCount != 0)
            {
                // Plays the remaining dialogs one at a time. The closure is declared before it is
                // assigned so it can pass itself as the dialog-closed callback. Each call removes
                // the first indicator and shows it if a warlord exists; once none are left,
                // endBattle runs.
                Common.VoidDelegate completeDialogs = () => {};
                completeDialogs = () => {
                    if (FieldCreator.instance.dialogIndicators.Count > 0)
                    {
                        Dictionary<int, int>.Enumerator dialogEnumerator = FieldCreator.instance.dialogIndicators.GetEnumerator();
                        dialogEnumerator.MoveNext();
                        KeyValuePair<int, int> kVal = dialogEnumerator.Current;
                        int dialog = kVal.Value;
                        int pos = kVal.Key;
                        FieldCreator.instance.dialogIndicators.Remove(pos);
                        
                        ArmyMonster warlord = FieldArmyController.instance.ArmyUnits.Find(mon => mon.Data.real_id == UserDataStorage.WarlordRealId);
                        if (warlord != null)
                        {
                            DialogData dialog_data = DialogDataHelper.getDialogById(dialog);
                            FieldMonster dialogMonster = null;

                            if (!dialog_data.withYourUnit)
                            {
                                for (int i = npcMonsters.Count - 1; i > -1; i--)
                                {
                                    if (instance.npcMonsters[i].DialogRemoveNum == dialog)
                                    {
                                        dialogMonster = npcMonsters[i];
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                dialogMonster = FieldArmyController.instance.ArmyUnits.Find(mon => mon.Data.real_id != UserDataStorage.WarlordRealId && mon.Data.speaking && mon.turns_before_unsummon == -1);
                            }
                            
                            WindowScriptCore<SpeechWindow>.instance.showDialog(dialog_data, warlord, dialogMonster, completeDialogs);
                        } else {
                            completeDialogs();
                        }
                    }
                    else
                    {
                        endBattle();
                    }
                };
                completeDialogs();
            }
            else
            {
                endBattle();
            }
        }
        else if (EnemyLiveCount == 0 && FieldCreator.instance.teleportDeclared && !waitForResurrect && ArmyAliveCount != 0 && notTakenRunes == 0 && hasNotOpenedCaves == 0) {
            AddAllFieldItemsToRewards();
            FieldCreator.instance.teleportDeclared = false;
            movementModule.TryTeleport(FieldCreator.instance.teleportWay, true, -1, true, true);
        }
        else if (EnemyLiveCount == 0 && FieldCreator.instance.GetActiveTeleportCamp() != null && !waitForResurrect && ArmyAliveCount != 0 && notTakenRunes == 0 && hasNotOpenedCaves == 0) {
            Stage curStage = FieldCreator.instance.GetActiveTeleportCamp().Data;
            if (curStage != null) {
                ShowEndStage(curStage);
                return;
            }
        }
        else if (restartRequired)
        {
            Common.VoidDelegate restart = () => {
                restartRequired = false;
                UserDataStorage.Energy = energy_in_level_start;

                UserDataStorage.ResetAllMonstersLevelExp();
                WindowScriptCore<CollectInfoWindow>.instance.ClearLists();
                instance.deleteAllItemsOnLeave();

                WindowScriptCore<BattlefieldWindow>.instance.GoToMap(BattlefieldWindow.NAME);

                if ((int)UserDataStorage.currentLevel.mapLevel.location_id == 1 && (int)UserDataStorage.currentLevel.mapLevel.level_id == 1)
                {
                    ItemsWindow.instance.itemsController.RemoveAllItems();
                    UserDataStorage.ResetUser();
                    TopPanel.instance.ResourcesChanged();
                    UserDataStorage.chooseZeroLevelArmy();
                    TutorialListener.instance.ResetTutorials();
                }
                Common.VoidDelegate openBattlefield = () => {
                    BattlefieldWindow.ShowBattleWindow(UserDataStorage.currentLevel.mapLevel);
                };

                Initializer.WaitForProcedure(0.05f, openBattlefield);
            };

            Color color_1 = new Color(0, 0, 0, 0f);
            Color color_2 = new Color(0, 0, 0, 1f);

            MyUtil.BounceTweenColor(WindowManager.instance.BattleFade, 0.4f, color_1, color_2, null, restart,
                false, EaseType.EaseInOutCubic, EaseType.EaseInOutCubic, 0f);
        }
        else
        {
            CheatButtonListener.EnableHUD(true);
            WindowManager.instance.SetCinemaFadeEnabled(false, 0.15f, null);

			if (UserDataStorage.Level < 5 && UserDataStorage.currentLevel.mapLevel.type == (ObscuredString)"Level"
                && UserDataStorage.currentLevel.mapLevel.sector_type == (ObscuredString)"Sector")
            {
                if (FieldCreator.instance.FieldItems.Find(obj => obj is CapturedMonsterItem) != null)
                    TutorialListener.GetTrigger("SOUL_DROPPED_" + UserDataStorage.currentLevel.mapLevel.sector_id +
                                            "_" + UserDataStorage.currentLevel.mapLevel.location_id + "_" + UserDataStorage.currentLevel.mapLevel.level_id);
                if (FieldCreator.instance.FieldItems.Find(obj => obj is RewardItem) != null)
                    TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.BAG_DROPPED);
            }

            CheckForFoundCommonChests();

            IsBattlePhase = false;

            Door lineDoor = FieldCreator.instance.Doors.Find(door => door.goFromRow == instance.completedRows && !door.isOpenedBefore);
            if (lineDoor != null)
            {
                if (UserDataStorage.currentLevel.ForcedDoors.Contains(lineDoor.goFromRow))
                {
                    lineDoor.useDoor(false);
                }
                else
                {
                    // onDialogClickedYes closes the dialog and resumes. onDialogClickedNo also
                    // calls lineDoor.useDoor(false) after resuming, so choosing that button is
                    // what opens this door. Auto-complete calls the No handler directly.
                    Common.VoidDelegate onDialogClickedYes = () => {
                        WindowManager.HideWindow(DialogWindow.NAME, force: true);
                        Unpause();
                    };
                    Common.VoidDelegate onDialogClickedNo = () => {
                        WindowManager.HideWindow(DialogWindow.NAME, force: true);
                        Unpause();
                        lineDoor.useDoor(false);
                    };
                    
                    string caveName = (UserDataStorage.currentLevel.doorDescr.ContainsKey(lineDoor.goToRow)) 
                        ? UserDataStorage.currentLevel.doorDescr[lineDoor.goToRow]
                        : "cave";

                    // Fills the cave description's %mon%, %chest% and %length% placeholders with
                    // counts taken from the door's target row.
                    string caveDescription = Localization.instance.Get("#cave_count_descr");
                    caveDescription = caveDescription.Replace("%mon%", UserDataStorage.currentLevel.CountMonstersFromPoint(lineDoor.goToRow) + string.Empty);
                    caveDescription = caveDescription.Replace("%chest%", UserDataStorage.currentLevel.CountChestsFromPoint(lineDoor.goToRow) + string.Empty);
                    caveDescription = caveDescription.Replace("%length%", UserDataStorage.currentLevel.CountLengthFromPoint(lineDoor.goToRow) + string.Empty);
                    
                    Pause();
                    if (!FieldController.AutoCompletingLevel) {
                        DialogWindow.ShowDialogWindow(DialogWindow.DialogType.EnterCave, 
                            onDialogClickedYes, onDialogClickedNo, caveName, caveDescription);
                    } else {
                        onDialogClickedNo();
                    }
                }
            }
            else 
            {
                if (!isMultiplayer)
                {
                    #region Открытие неизвестного монстра из скрола
                    CheckForSeenNewMonsters();
                    #endregion
                }
            }
        }

        // The field is calm when no level end, resurrect, teleport, speech or dialog window is in
        // progress. Fighting turns must also be zero, or at least one non-healer army unit must be
        // fighting. A scenery bubble for the next row is created only when this is false.
        bool fieldIsCalm = !LevelEnded && !afterResurrect && !movementModule.isTeleporting && !WindowScriptCore<SpeechWindow>.IsInstantiatedAndShown()
            && (alive_fightingTurnsCount == 0 || FieldArmyController.instance.FightingArmy().FindAll(m => !m.Data.IsHealer()).Count > 0) && !WindowScriptCore<DialogWindow>.IsInstantiatedAndShown();
        if (FieldCreator.instance.SceneryArmyBubblesIndicators.ContainsKey(instance.completedRows + 1) && !fieldIsCalm)
        {
            instance.DestroyAllBubbles();
            ArmyMonster warlord = FieldArmyController.instance.ArmyUnits.Find(mon => mon.Data.real_id == UserDataStorage.WarlordRealId);
            if (warlord == null) {
                warlord = FieldArmyController.instance.ArmyUnits.Find(mon => mon.Data.speaking);
            }

            if (warlord != null) {
                instance.bubbles.Add(SpeechBubble.CreateScenerySpeechBubble(warlord, FieldCreator.instance.SceneryArmyBubblesIndicators[instance.completedRows + 1]));
            }
        }

        afterResurrect = false;
    }

    /// <summary>
    /// Called after lightning ends. If not soft-paused and either side has nothing fighting, the
    /// battle phase is ended with afterResurrect set so the field does not count as calm.
    /// </summary>
    public void CheckForEndBattlePhaseAfterResurrect()
    {
        if (!swipePaused && armiesOutOfRange())
        {
            afterResurrect = true;
            EndBattlePhase();
        }
    }

    /// <summary>
    /// Every aura is rebuilt from scratch. All enemies and current army units are cleaned, then
    /// each aura holder tries its aura on every moving monster on both sides, itself included, and
    /// TryCastAura decides. Finally each monster checks for added auras, animated or not.
    /// </summary>
    public void UpdateAuras(bool showAurasAnimate = true) {
        List <FieldMonster> monsterArray = new List<FieldMonster>();
        for (int i = 0; i < EnemyMonsters.Count; i++)
        {
            monsterArray.Add(EnemyMonsters[i]);
            EnemyMonsters[i].CleanAuras(true);
        }
        
        var armyUnits = MoveMonstersController.curArmyController.ArmyUnits;
        for (int i = 0; i < armyUnits.Count; i++)
        {
            monsterArray.Add(armyUnits[i]);
            armyUnits[i].CleanAuras(true);
        }
        
        for (int i = 0; i < monsterArray.Count; i++)
        {
            FieldMonster actionMonster = monsterArray[i];
            if (actionMonster.hasAuraSkill()) {
                for (int s = 0; s < monsterArray.Count; s++) {
                    if (monsterArray[s].Data.moving) {
                        actionMonster.TryCastAura(monsterArray[s]);
                    }
                }
            }
        }

        if (monsterArray != null) {
            foreach (FieldMonster monster in monsterArray) {
                monster.CheckForAurasAdded(animate: showAurasAnimate);
            }
        }
    }

    /// <summary>
    /// An enemy fights when it has an army unit in range, or a heal-on-attack skill with a target,
    /// and is not hidden by an appear effect. Ranges are refreshed first, so the result reflects
    /// current positions.
    /// </summary>
    public List<EnemyMonster> FightingEnemies(bool _trace = false)
    {
        List<EnemyMonster> alive_monsters = new List<EnemyMonster>();
        for (int i = 0; i < EnemyMonsters.Count; i++)
        {
            EnemyMonsters[i].InitEnemiesInRange();

            bool hasInRange = EnemyMonsters[i].HasEnemiesInRange();
            bool hasHealSkill = EnemyMonsters[i].HasHealSkillOnAttack() && EnemyMonsters[i].HasHealTarget();
            bool canInRange = !EnemyMonsters[i].hasAppearEffect;
            if (_trace)
            {
                Debug.Log("fighting enemies: " + EnemyMonsters[i].name + ", hasInRange: " + hasInRange + ", hasSkill: " + hasHealSkill);
            }
            if (hasInRange || hasHealSkill)
            {
                if (canInRange)
                {
                    alive_monsters.Add(EnemyMonsters[i]);
                }
            }
        }

        return alive_monsters;
    }

    /// <summary>
    /// Changes sides by swapping the monster's component on the same GameObject. The old component
    /// is removed from its side's list and destroyed. A new ArmyMonster or EnemyMonster is added
    /// with the same data and coordinates, reparented and rotated to its side's angle. Start is
    /// called directly so it is ready in the same frame.
    /// </summary>
    public FieldMonster SetNewOwner(FieldMonster monster, MonsterData.OwnerType new_owner)
    {
        GameObject monster_gameObject = monster.gameObject;
        MonsterData monsterData = monster.Data;
        Vector2 monster_coords = monster.Coords;
        FieldMonster new_monster = null;

        if (new_owner == MonsterData.OwnerType.PLAYER)
        {
            EnemyMonsters.Remove(monster as EnemyMonster);
        }
        else
        {
            ArmyMonster arm = monster as ArmyMonster;
            FieldArmyController.instance.ArmyUnits.Remove(arm);
        }
        monsterData.Owner = new_owner;
        FightingMonsters.Remove(monster);
        Destroy(monster);

        if (new_owner == MonsterData.OwnerType.PLAYER)
        {
            new_monster = monster_gameObject.AddComponent<ArmyMonster>();
            ArmyMonster arm = new_monster as ArmyMonster;
            FieldArmyController.instance.ArmyUnits.Add(arm);
            monster_gameObject.transform.parent = FieldArmyController.instance.ArmyUnitsCont;
            new_monster.ApplyEulerAngles(Vector3.zero);
        }
        else
        {
            new_monster = monster_gameObject.AddComponent<EnemyMonster>();
            instance.EnemyMonsters.Add(new_monster as EnemyMonster);
            monster_gameObject.transform.parent = MonsterAndObjects;
            new_monster.ApplyEulerAngles(FieldCreator.ENEMY_ANGLE);
        }
        new_monster.Data = monsterData;
        new_monster.Coords = monster_coords;
        
        new_monster.Start();

        return new_monster;
    }

    /// <summary>
    /// Kills enemies whose left edge (x minus centerShift.x) is at or behind the leftmost tile,
    /// with drops turned off. The loop runs backwards because Death may remove entries.
    /// </summary>
    public void KillInvisibleUnits()
    {
        int minTileX = FieldCreator.instance.GetMinTileX();
        for (int i = EnemyMonsters.Count - 1; i > -1; i--)
        {
            EnemyMonster em = EnemyMonsters[i];
            if (em.Coords.x - em.centerShift.x <= minTileX)
            {
                EnemyMonsters[i].dropAvailable = false;
                em.Death(null, false);
            }
        }
    }

	/// <summary>
	/// Counts as visible any enemy with x below FieldCreator.RowCount. With 8 rows, x 0 to 7 is
	/// visible.
	/// </summary>
	public void recountVisibleMonsters()
	{
		VisibleMonsters = new List<EnemyMonster>();

		int VisibleRows = FieldCreator.instance.RowCount + 1;

		foreach (EnemyMonster em in EnemyMonsters)
		{
			if (em.Coords.x < VisibleRows - 1)
			{
				VisibleMonsters.Add(em);
			}
		}
	}

    /// <summary>
    /// Starts a lightning chain once movement allows it. The strike counter starts at 0 with the
    /// visible pool refreshed. During a battle the game soft-pauses so strikes wait. The first
    /// target is hit after 0.1 s.
    /// </summary>
    public void ApplyLightning(ItemData item)
    {
		Common.VoidDelegate invoke = () => {
	        int s = 0;
	        object[] new_lightning_args = {
	            s,
	            item
	        };

            recountVisibleMonsters();

	        SoundManager.Play("fight_light_bolt", false, 1000, false, 1, false, null);
	        if (IsBattlePhase){
                instance.Pause(true);
            }
	        LightningIsStriking = true;

            Common.VoidDelegate NextLightningTarget = () => {
                instance.NextLightningTarget(new_lightning_args);
            };

            Initializer.WaitForProcedure(0.1f, NextLightningTarget);
        };
		movementModule.ModulateMoveAction(invoke);
	}

    /// <summary>
    /// Adds to the per-level tally, creating the dictionary on first use. Adding id 5 twice with
    /// quantity 1 gives a count of 2.
    /// </summary>
    public void addItem(int id, int quantity = 1)
    {
        //wind updateitem
        WindowScriptCore<BattlefieldWindow>.instance.updateItem();
        if (itemsGrabbedInLevel == null)
        {
            itemsGrabbedInLevel = new Dictionary<int, int>();
        }

        if (itemsGrabbedInLevel.ContainsKey(id))
        {
            itemsGrabbedInLevel[id] += quantity;
        }
        else
        {
            itemsGrabbedInLevel.Add(id, quantity);
        }
    }

    /// <summary>
    /// Never lets a count go below zero; unknown ids and zero counts are left as they are.
    /// </summary>
    public void removeItem(int id)
    {
        //wind updateitem
        WindowScriptCore<BattlefieldWindow>.instance.updateItem();
        if (itemsGrabbedInLevel.ContainsKey(id) && itemsGrabbedInLevel[id] > 0)
        {
            itemsGrabbedInLevel[id]--;
        }
    }

    /// <summary>
    /// Each effect is moved along with the field. Running tweens on it are completed first, then it
    /// tweens by ShiftVector for 0.21 s, and on completion ShiftVector is subtracted from its local
    /// position. shiftedEffect is a fresh local per iteration so each closure keeps its own effect.
    /// </summary>
    public void InformEffectShift(Vector3 ShiftVector)
    {
        foreach (FieldEffect eff in effectsOnLevel.Values)
        {
            FieldEffect shiftedEffect = eff;
            HOTween.Complete(shiftedEffect.transform);
            shiftedEffect.InformShift();

            Common.VoidDelegate onShifted = () => {
                shiftedEffect.transform.localPosition -= ShiftVector;
            };

            MyUtil.TweenShiftTransform(shiftedEffect.transform, 0.21f, ShiftVector, onShifted, EaseType.Linear, 0f);
        }
    }

    /// <summary>
    /// Takes back from the user's storage every item counted this level, by id and quantity.
    /// </summary>
    public void deleteAllItemsOnLeave()
    {
        foreach (KeyValuePair<int, int> item in itemsGrabbedInLevel)
        {
            UserDataStorage.RemoveItem(ItemsDataHelper.GetItemDataById(item.Key), item.Value);
        }
    }

    /// <summary>
    /// Random chatter. Speaker and listener come from opposite sides. One index covers both lists:
    /// with 3 enemies and 2 army units, 0 to 2 picks an enemy and 3 or 4 picks army unit index - 3.
    /// Units within 100 of the right screen edge are too far right. Only MOVE bubbles continue:
    /// without a listener, or by retrying with a new random speaker.
    /// </summary>
    public void CreateBubble(SpeechBubblesDataHelper.BubbleType type = default(SpeechBubblesDataHelper.BubbleType))
    {
        if (WindowScriptCore<BattlefieldWindow>.instance.bubbleShown)
        {
            return;
        }
        if (EnemyMonsters.Count == 0 || FieldArmyController.instance.ArmyUnits.Count == 0)
        {
            return;
        }

        int speakerIndex = UnityEngine.Random.Range(0, EnemyMonsters.Count + FieldArmyController.instance.ArmyUnits.Count);
        FieldMonster speaker;
        FieldMonster listener = null;
        if (speakerIndex >= EnemyMonsters.Count)
        {
            speaker = FieldArmyController.instance.ArmyUnits[speakerIndex - EnemyMonsters.Count];
            if (EnemyMonsters.Count > 0)
            {
                listener = EnemyMonsters[UnityEngine.Random.Range(0, EnemyMonsters.Count)];
            }
            if (listener != null)
            {
                if (listener.transform.position.x > Initializer.instance.RightScreenPos() - 100)
                {
                    listener = null;
                    if (type != SpeechBubblesDataHelper.BubbleType.MOVE)
                    {
                        return;
                    }
                }
            }
        }
        else
        {
            speaker = EnemyMonsters[speakerIndex];
            if (speaker.transform.position.x > Initializer.instance.RightScreenPos() - 100)
            {
                if (type != SpeechBubblesDataHelper.BubbleType.MOVE)
                {
                    return;
                }
                CreateBubble(type);
                return;
            }
            listener = FieldArmyController.instance.ArmyUnits[UnityEngine.Random.Range(0, FieldArmyController.instance.ArmyUnits.Count)];
        }

        // No bubble for a speaker on the y = 1 line, for hidden or blocked enemies, or when the
        // text resolves to the "#bubble_0" key.
        if (speaker.Coords.y == 1)
        {
            return;
        }
        if ((speaker is EnemyMonster && (speaker as EnemyMonster).hasAppearEffect) || (listener is EnemyMonster && (listener as EnemyMonster).hasAppearEffect))
        {
            return;
        }
        if ((speaker is EnemyMonster && !CheckCoordsForAvailability(speaker.Coords)) || (listener is EnemyMonster && !CheckCoordsForAvailability(listener.Coords)))
        {
            return;
        }

        string bubbleText = SpeechBubblesDataHelper.GetBubble(speaker.Data, listener == null ? null : listener.Data, type);
        if (bubbleText == "#bubble_0")
        {
            return;
        }
        bubbles.Add(SpeechBubble.CreateSpeechBubble(speaker, listener, type));
    }

    /// <summary>
    /// Hides and destroys every bubble and empties the list. Resetting bubbleTimer to -2 restarts
    /// the window's bubble timing.
    /// </summary>
    public void DestroyAllBubbles()
    {
        for (int i = bubbles.Count - 1; i > -1; i--)
        {
            if (bubbles[i] != null)
            {
                bubbles[i].HideNDestroy();
            }
        }
        bubbles.Clear();
        if (WindowScriptCore<BattlefieldWindow>.instance != null)
        {
            WindowScriptCore<BattlefieldWindow>.instance.bubbleTimer = -2f;
        }
    }

    /// <summary>
    /// Shows or hides effect objects by name across the monster, army, reward, top-panel and window
    /// containers. "_Effect" children are toggled except floor blood, and so are "EffectText"
    /// children. Field rewards use SetHided instead of being deactivated.
    /// </summary>
    public void HideAllEffects(bool hide = false)
    {
        for (int i = 0; i < MonsterAndObjects.childCount; i++)
        {
            Transform child = MonsterAndObjects.GetChild(i);
            if ((child.name.Contains("_Effect") && !child.name.Contains("FLOOR_BLOOD")) || child.name.Contains("EffectText"))
            {
                child.gameObject.SetActive(!hide);
            }
        }

        Transform armyContainer = FieldArmyController.instance.ArmyUnitsCont;
        for (int i = 0; i < armyContainer.childCount; i++)
        {
            Transform child = armyContainer.GetChild(i);
            if ((child.name.Contains("_Effect") && !child.name.Contains("FLOOR_BLOOD")) || child.name.Contains("EffectText"))
            {
                child.gameObject.SetActive(!hide);
            }
        }

        Transform rewardEffectsRoot = WindowManager.instance.transform.parent.parent.parent;
        for (int i = 0; i < rewardEffectsRoot.childCount; i++)
        {
            Transform child = rewardEffectsRoot.GetChild(i);
            if (child.name.Contains("ChestRewardEffect"))
            {
                child.gameObject.SetActive(!hide);
            }
        }

        Transform topPanel = TopPanel.instance.transform;
        for (int i = 0; i < topPanel.childCount; i++)
        {
            Transform child = topPanel.GetChild(i);
            if (child.name.Contains("reward_"))
            {
                child.gameObject.SetActive(!hide);
            }
        }

        for (int i = 0; i < EffectContainer.childCount; i++)
        {
            Transform child = EffectContainer.GetChild(i);
            if (child.name.Contains("fieldReward") && child.GetComponent<RewardItem>() != null)
            {
                child.GetComponent<RewardItem>().SetHided(hide);
            }
        }

        Transform windowsRoot = WindowManager.instance.transform.parent;
        for (int i = 0; i < windowsRoot.childCount; i++)
        {
            Transform child = windowsRoot.GetChild(i);
            if (child.name.Contains("FILL_ITEM_USED") && child.GetComponent<UILabel>() != null)
            {
                child.gameObject.SetActive(!hide);
            }
        }
    }

    public void KillAllEnemies()
    {
        for (int i = EnemyMonsters.Count - 1; i > -1; i--)
        {
            EnemyMonsters[i].Death(null, false);
        }
    }

    /// <summary>
    /// Walks backwards because AnimateAndCollect may remove items from FieldItems. Returns how many
    /// items the predicate accepted.
    /// </summary>
    public int CollectFieldRewards(CollectRewardDelegate del)
    {
        int collectedCount = 0;
        for (int i = FieldCreator.instance.FieldItems.Count - 1; i > -1; i--)
        {
            if (del(FieldCreator.instance.FieldItems[i]))
            {
                FieldCreator.instance.FieldItems[i].AnimateAndCollect(0f);
                collectedCount++;
            }
        }
        PictureWindow.ShowAllBoostItems();
        return collectedCount;
    }

    /// <summary>
    /// Collects everything on screen. Big chests are staggered by END_LEVEL_COLLECT_DELAY, runes
    /// use their own level-end collect and the rest are collected at once. Items past the right
    /// screen edge stay and are subtracted from the returned count: 10 items with 2 off screen
    /// returns 8.
    /// </summary>
    public int AddAllFieldItemsToRewards()
    {
        List<FieldItem> fieldItems = FieldCreator.instance.FieldItems;
        int rewardsCount = fieldItems.Count;
        int chestIndex = 0;
        for (int i = fieldItems.Count - 1; i > -1; i--)
        {
            if (fieldItems[i].transform.position.x > Initializer.instance.RightScreenPos())
            {
                rewardsCount--;
            }
            else if (fieldItems[i] is Chest && !((fieldItems[i] as Chest).Data is SmallChestData))
            {
                fieldItems[i].AnimateAndCollect(chestIndex * END_LEVEL_COLLECT_DELAY);
                chestIndex++;
            }
            else if (fieldItems[i] is Rune)
            {
                (fieldItems[i] as Rune).CollectInLevelEnded();
            }
            else
            {
                fieldItems[i].AnimateAndCollect(0f);
            }
        }
        return rewardsCount;
    }

    private void Update()
    {
        if (killAllEnemies)
        {
            killAllEnemies = false;
            KillAllEnemies();
        }
        if (hideAllEffects)
        {
            hideAllEffects = false;
            HideAllEffects(true);
        }
        if (showAllEffects)
        {
            showAllEffects = false;
            HideAllEffects(false);
        }
    }

    /// <summary>
    /// Drives auto-play. While any auto-complete mode is on, the move button is pressed each
    /// physics step, but only while the battlefield window is shown and no cave dialog is open.
    /// </summary>
    private void FixedUpdate()
    {
        if (AutoCompletingLevel || UtilFunctions.FakeAutoComplete || SoftAutoCompleteLevel)
        {
            if (WindowScriptCore<BattlefieldWindow>.IsInstantiatedAndShown() && !DialogWindow.CaveDialogIsShown())
            {
                BattlefieldWindow.AutoMoveForward();
            }
        }
    }

    #region HELPERS

	/// <summary>
	/// FROM_ALPHA makes every army unit fully transparent and locks movement, buttons and HUD
	/// behind a cinema fade. AnimateIncomingEffect later fades them in and unlocks. NONE and
	/// LEFT_STEPPING change nothing here.
	/// </summary>
	private void PrepareIncomeEffect(IncomingEffectData eff)
    {
        if (eff.type == IncomingEffectData.IncomingEffectType.NONE)
        {
            return;
        }
        if (eff.type == IncomingEffectData.IncomingEffectType.FROM_ALPHA)
        {
            foreach (ArmyMonster mon in FieldArmyController.instance.ArmyUnits)
            {
                mon.GetComponent<UIPanel>().alpha = 0;
            }
            MoveMonstersController.SetMoveMode(MoveMonstersController.MoveMode.DISABLE_ALL_MODE, true);
            CheatButtonListener.EnableHUD(false);
            ButtonListener.SetAllButtonsInteractive(false);

            WindowManager.instance.SetCinemaFadeEnabled(true, 0f, null);
        }
        else if (eff.type == IncomingEffectData.IncomingEffectType.LEFT_STEPPING) 
        {
        }
    }

    /// <summary>
    /// FROM_ALPHA reads its settings from eff.values. Index 0 is the alpha tween duration, 1 its
    /// start delay, 2 the prefab name, 3 the spawn delay and 4 the cinema fade delay. At eff.time
    /// controls are restored and onComplete runs. The fade is then lifted unless a speech window is
    /// open.
    /// </summary>
    private void AnimateIncomingEffect(IncomingEffectData eff, Common.VoidDelegate onComplete)
    {
        if (eff.type == IncomingEffectData.IncomingEffectType.NONE)
        {
            onComplete();
            return;
        }
        if (eff.type == IncomingEffectData.IncomingEffectType.FROM_ALPHA)
        {
            float time = MyUtil.ParseStringToFloat(eff.values[1]);
            float delay = MyUtil.ParseStringToFloat(eff.values[0]);

            foreach (ArmyMonster mon in FieldArmyController.instance.ArmyUnits)
            {
                UIPanel panel = mon.GetComponent<UIPanel>();
                HOTween.To(panel, delay, new TweenParms().Prop("alpha", 1).Delay(time));
            }

            float delayTime = MyUtil.ParseStringToFloat(eff.values[3]);
            string effName = eff.values[2];
            float cinemaFadeDelay = MyUtil.ParseStringToFloat(eff.values[4]);

            Common.VoidDelegate instantiatDelegate = () => {
                IncomingEffectData.LoadIncomeEffectPrefab(effName, EffectContainer);
            };
            
            Common.VoidDelegate endWatcher = () => {
                MoveMonstersController.SetMoveMode(MoveMonstersController.prevSavedMoveMode);
                CheatButtonListener.EnableHUD(true);
                ButtonListener.SetAllButtonsInteractive(true);
                onComplete();

                Common.VoidDelegate hideCinema = () => {
                    if (!WindowScriptCore<SpeechWindow>.IsInstantiatedAndShown()) {
                        WindowManager.instance.SetCinemaFadeEnabled(false, 0.5f, null);
                    }
                };

                Initializer.WaitForProcedure(cinemaFadeDelay, hideCinema);
            };

            Initializer.WaitForProcedure(delayTime, instantiatDelegate); 
            Initializer.WaitForProcedure(eff.time, endWatcher); 
        }
        else if (eff.type == IncomingEffectData.IncomingEffectType.LEFT_STEPPING)
        {
            onComplete();
        }
    }

    /// <summary>
    /// Ignores calls when no move is pending. Otherwise onMoved fires once the last running move or
    /// appear animation reports back.
    /// </summary>
    public void SignalMoveEnded()
    {
        if (movingCount == 0) {
            return;
        }

        --movingCount;
        if (movingCount <= 0) {
            onMoved();
        }
    }

    /// <summary>
    /// Moves or reveals enemies for one turn. `to` holds tiles already taken: item tiles except
    /// gold and coin rewards, plus each planned destination. `from` holds the origins of moves.
    /// Units wait in place when movement is not needed. Units that appear or move count in
    /// movingCount, and OnEnemiesMoved runs via SignalMoveEnded, or at once if nothing moved.
    /// </summary>
    private void MoveEnemyUnits(Common.VoidDelegate OnEnemiesMoved)
    {
        int enemySight = UserDataStorage.currentLevel.enemies_sight;

        int fieldItemsCount = FieldCreator.instance.FieldItems.Count;
        int YRows = completedRows + 8;
        bool actuallyMoved = false;
		movingCount = 0;

        List<Vector2> to = new List<Vector2>();
        List<Vector2> from = new List<Vector2>();
        for (int i = 0; i < fieldItemsCount; i++)
        {
            if (!(FieldCreator.instance.FieldItems[i] is RewardItem) || ((FieldCreator.instance.FieldItems[i] as RewardItem).Data.Type != LevelReward.RewardType.GOLD && (FieldCreator.instance.FieldItems[i] as RewardItem).Data.Type != LevelReward.RewardType.COIN))
                to.Add(FieldCreator.instance.FieldItems[i].Coords);
        }

        foreach (EnemyMonster unit in EnemyMonsters)
        {
            if (unit.hasAppearEffect)
			{
				unit.InitNearestArmyUnit();
                int dist = FieldUtils.TilesBetweenMonsters(unit, unit.NearestArmyUnit);
				// A hidden unit appears when its nearest army unit is within its range, or within
				// the level's custom appear range when that range is set, or when the army has
				// passed its row.
				if (dist <= unit.range || ((dist <= UserDataStorage.currentLevel.custom_appear_range && UserDataStorage.currentLevel.custom_appear_range < int.MaxValue || unit.Coords.x <= completedRows)))
				{
					unit.ReleaseAppearEffect(SignalMoveEnded);
					actuallyMoved = true;
					++movingCount;
				}
			}
            else
            {
                if (unit.Data.moving && unit.CanStrike)
                {
                    unit.InitNearestArmyUnit();
                    
                    int dist = FieldUtils.TilesBetweenMonsters(unit, unit.NearestArmyUnit);
                    int bigDist = FieldUtils.TilesBetweenMonsters(unit, unit.NearestArmyUnit);
                    // Only units with no target in range, no heal skill and the nearest army unit
                    // beyond their range move. Within enemies_sight they step toward it, backwards
                    // steps being refused for non-moving-monster types.
                    if (!unit.HasEnemiesInRange() && dist > unit.Data.range && !unit.HasHealSkillOnAttack())
                    {
                        if (bigDist <= enemySight)
                        {
                            Vector2 SF = unit.ShiftCoords(unit.NearestArmyUnit, to, from);
                            if (SF != Vector2.zero)
                            {
                                if (unit.isMovingMonster || SF.x + unit.centerShift.x >= 0)
                                {
                                    unit.Move(SF);
                                    to.Add(SF + unit.Coords);
                                    from.Add(unit.Coords);
                                    actuallyMoved = true;
                                    ++movingCount;
                                }
                            }
                        }
                        else if (bigDist > enemySight)
                        {
                            // Out of sight, a unit has a CHANCE_TO_RANDOM_MOVE roll for a step to
                            // a free, existing, unlocked, chest-free neighbour that does not move
                            // forward in x. Non-moving-monster types may only change y. A length
                            // under 1.5 allows straight or diagonal single steps (diagonal is
                            // about 1.41).
                            bool ranDomMove = Common.IsChance(CHANCE_TO_RANDOM_MOVE);

                            if (ranDomMove)
                            {
                                Vector2 N = unit.GetRandomNeighboorCoords(false);
                                if (!unit.isMovingMonster)
                                {
                                    N = new Vector2(unit.Coords.x, N.y);
                                }

                                bool isOccupied = to.Contains(N) || FieldUtils.TileIsOccupied(N);
                                bool HasChest = FieldUtils.HasChestOnTile(N);
                                bool exists = unit.ShiftTileExists(N);
                                bool isLocked = FieldCreator.instance.LockedCoords.Contains(N);

                                if (!isOccupied && !HasChest && exists && N.x - unit.Coords.x <= 0 && !isLocked)
                                {
                                    if (Mathf.Abs((N - unit.Coords).magnitude) < 1.5f)
                                    {
                                        unit.Move(N - unit.Coords);

                                        to.Add(N);
                                        actuallyMoved = true;
                                        ++movingCount;
                                    }
                                }
                            }
                        }
                    }
                    if (unit is BossMonster && !(unit as BossMonster).isMessageShown)
                    {
                        // Announces the boss once, when its x is within five rows of the army (x +
                        // 3 < completedRows + 8). It plays the boss sound and music, fires the
                        // tutorial trigger and, outside the first level, shows the boss message.
                        if (unit.Coords.x + 3 < YRows)
                        {
                            TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.BOSS_ENTERED_FIELD);
                            SoundManager.Play("fight_boss", false, 1000, false, 1, false, null);
                            SoundManager.ChangeTweenMusic("mus_boss");
                            (unit as BossMonster).isMessageShown = true;
                            if (UserDataStorage.currentLevel.mapLevel != MapLevelDataObscured.FirstLevel)
                            {
                                WindowScriptCore<BattlefieldWindow>.instance.ShowBattleMessage(Localization.instance.Get("#boss_battle"), 0.6f,
                                    CHANCE_TO_RANDOM_MOVE, 1f, EaseType.EaseOutCubic, 1.0f,
                                    null, 1.4f,
                                    Localization.instance.Get("#boss_battle_descr"), 1f);

                                BattleItemsController.instance.BounseTweenItems();
                            }
                        }
                    }
                }
            }
        }
		if (actuallyMoved)
		{
			onMoved = OnEnemiesMoved;
            wasUnitsMoved = true;
            FieldCreator.UpdateTileEffects();
		}
		else
		{
			OnEnemiesMoved();
		}
    }

    /// <summary>
    /// Shared between turns. When enemies moved, the next turn strikes at once because the move
    /// already took time; otherwise BattlePhase and Unpause wait 0.3 s first.
    /// </summary>
    private static bool wasUnitsMoved = false;
    /// <summary>
    /// PvP enemies move front to back: sorting by ascending x lets units closer to the army claim
    /// tiles in `to` first. Only single steps are allowed, and completion is a fixed wait of
    /// MOVE_TIME + 0.02 s instead of move signals. The strike handler is re-added before the
    /// callback.
    /// </summary>
    private void MoveAllEnemiesInPvP(Common.VoidDelegate onMovesCompleted)
    {
        bool actuallyMoved = false;
        List<EnemyMonster> monsters = new List<EnemyMonster>(EnemyMonsters);
        monsters.Sort((EnemyMonster x, EnemyMonster y) => {
            return (int)x.Coords.x - (int)y.Coords.x;
        });
        
        List<Vector2> to = new List<Vector2>();
        List<Vector2> from = new List<Vector2>();

        foreach (EnemyMonster unit in monsters)
        {
            if (!unit.Data.moving || !unit.CanStrike) {
                continue;
            }

            unit.InitEnemiesInRange();
            unit.InitNearestArmyUnit();
            int dist = FieldUtils.TilesBetweenMonsters(unit, unit.NearestArmyUnit);
            bool HasNoEnemiesInRange = unit.EnemiesInRange.Count == 0;
            if (HasNoEnemiesInRange && dist > unit.Data.range && !unit.HasHealSkillOnAttack()) {
                Vector2 SF = unit.ShiftCoords(unit.NearestArmyUnit, to, from);
                if (SF != Vector2.zero && Mathf.Abs(SF.magnitude) < 1.5f) {
                    unit.Move(SF);
                    to.Add(SF + unit.Coords);
                    from.Add(unit.Coords);
                    actuallyMoved = true;
                }
            }
        }


        Common.VoidDelegate onMoveCompleted = () => {
            AddHandler();
            onMovesCompleted();
        };

        if (actuallyMoved) {
            wasUnitsMoved = true;
            Initializer.WaitForProcedure(FieldMonster.MOVE_TIME + 0.02f, onMoveCompleted);
		} else {
			onMoveCompleted();
		}
    }

    /// <summary>
    /// Decides whether a turn is fought. It ends the phase when nobody fights, or after the first
    /// turn when no army and enemy pair is adjacent. Otherwise a melee turn adds to TotalTurnsCount
    /// and the PvP scaling and soft-pauses for the player. The strikes then start, now or on
    /// Unpause. TurnsCount grows by one either way.
    /// </summary>
    private void BattlePhase()
    {
        RecountFightingUnits();
        List<ArmyMonster> alive_fightingArmyUnits = FieldArmyController.instance.FightingArmy();
        List<EnemyMonster> alive_fightingMonsters = instance.FightingEnemies();

        onlyHealActionOnTurn = (alive_fightingMonsters.Count == 0 && alive_fightingArmyUnits.Find(x => !x.HasHealSkillOnAttack()) == null);

        // The smallest distance from any fighting army unit to the nearest tile of any striking
        // enemy, or int.MaxValue when either side has no fighters.
        int minDistBetweenArmyAndEnemies = int.MaxValue;
        for (int i = 0; i < alive_fightingArmyUnits.Count; i++)
        {
            for (int j = 0; j < alive_fightingMonsters.Count; j++)
            {
                if (alive_fightingMonsters[j].ShouldStrike(false, true))
                {
                    int tempDist = FieldUtils.Distance(alive_fightingArmyUnits[i].Coords, alive_fightingMonsters[j].GetNearestCoords(alive_fightingArmyUnits[i].Coords));
                    minDistBetweenArmyAndEnemies = System.Math.Min(minDistBetweenArmyAndEnemies, tempDist);
                }
            }
        }
        if (NoFightingUnits() || (minDistBetweenArmyAndEnemies > 1 && TurnsCount > 0))
        {
            EndBattlePhase();
            BroadcastUpdateTiles();

            float need_to_show_bubble_roll = UnityEngine.Random.Range(0.0f, 1.0f);
            if (need_to_show_bubble_roll < BUBBLE_ON_ENABLE_BUTTON_CHANCE && !FieldCreator.instance.dialogIndicators.ContainsKey(instance.completedRows + Constants.DIALOG_DISTANCE - 1)
                && !FieldCreator.instance.dialogIndicators.ContainsKey(instance.completedRows + Constants.DIALOG_DISTANCE) && WindowScriptCore<SpeechWindow>.IsInstantiatedAndShown()
                && !movementModule.isTeleporting)
            {
               CreateBubble(SpeechBubblesDataHelper.BubbleType.MOVE);
            }
            return;
        }

        BattlefieldWindow.setMoveButtonForPause(true);
        BattlefieldWindow.SetLevelBarInBattle(true);
        
        BroadcastUpdateTiles();

        WindowScriptCore<BattlefieldWindow>.instance.SetMoveButtonIcon(true);
        FieldHighlightController.highlightAvailable = true;

        // Distance below 2 means adjacent, and the first turn of a phase never counts as melee.
        hasMeleFightingUnit = minDistBetweenArmyAndEnemies < 2 && TurnsCount > 0;

        if (hasMeleFightingUnit)
        {
            
            // PvP scaling by turn count. Up to pvp_buff_step turns the scale is 1; each turn after
            // it adds one. With a step of 10, turns 1 to 10 give 1, turn 11 gives 2 and turn 12
            // gives 3.
            TotalTurnsCount++;
            if (TotalTurnsCount > Constants.pvp_buff_step)
            {
                isPVPBuffsAdded = true;
                PvPBuffsScale++;
            }
            else
            {
                PvPBuffsScale = 1;
            }

            if (UserDataStorage.Level < 5 && UserDataStorage.currentLevel.mapLevel.type == (ObscuredString)"Level"
                && UserDataStorage.currentLevel.mapLevel.sector_type == (ObscuredString)"Sector")
            {
                if (FieldCreator.instance.FieldItems.Find(obj => obj is CapturedMonsterItem) != null)
                    TutorialListener.GetTrigger("SOUL_DROPPED_" + UserDataStorage.currentLevel.mapLevel.sector_id + 
                        "_" + UserDataStorage.currentLevel.mapLevel.location_id + "_" + UserDataStorage.currentLevel.mapLevel.level_id);
                if (FieldCreator.instance.FieldItems.Find(obj => obj is RewardItem) != null)
                    TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.BAG_DROPPED);
            }
            // A melee turn waits for the player. Pause(true) leaves animations running, and
            // Unpause resumes from strike index zero because the pause flags are set below.
            Pause(true);
            MoveMonstersController.SetMoveMode(MoveMonstersController.MoveMode.CAN_MOVE, true);
        }

        if (!Paused)
        {
            if (!wasUnitsMoved) {
                Initializer.WaitForProcedure(0.3f, () => {
                    BroadcastNewTurn();
                    MonsterStrike(FightingMonstersStash[0]);
                });
            } else {
                BroadcastNewTurn();
                MonsterStrike(FightingMonstersStash[0]);
            }
            wasUnitsMoved = false;
        }
        else
        {
            continueStrikingRequired = true;
            sartStrikingFromZero = true;
        }

        TurnsCount++;
        FieldCreator.UpdateTileEffects();
    }

    /// <summary>
    /// Both lists are rebuilt with army fighters first, then enemy fighters, and the stash is
    /// sorted by speed. Passing true re-initializes army units first so PvP positions are current.
    /// </summary>
    private void RecountFightingUnits(bool recountOurVision = false)
    {
        FightingMonsters = new List<FieldMonster>();
        FightingMonstersStash = new List<FieldMonster>();

        #region FIX MULTIPLAYER BUG
        //for pvp compatibility
        if (recountOurVision)
            FieldArmyController.instance.InitArmyUnits();
        #endregion

        List<ArmyMonster> alive_fightingArmyUnits = FieldArmyController.instance.FightingArmy();
        alive_fightingArmyUnits = FieldArmyController.instance.FightingArmy();
        List<EnemyMonster> alive_fightingMonsters = instance.FightingEnemies();

        foreach (var unit in alive_fightingArmyUnits)
        {
            FightingMonsters.Add(unit);
            FightingMonstersStash.Add(unit);
        }
        foreach (var unit in alive_fightingMonsters)
        {
            FightingMonsters.Add(unit);
            FightingMonstersStash.Add(unit);
        }
        FightingMonstersStash.Sort(FieldUtils.SortBySpeed);
    }

    /// <summary>
    /// Unsubscribes repeatedly until the handler count reaches zero, so stacked subscriptions are
    /// all removed.
    /// </summary>
    private void RemoveHandler()
    {
        while (FieldMonster.GetHandlersCount > 0)
        {
            FieldMonster.MonsterStriked -= StrikedEventHandler;
        }
    }

    private void BroadcastUpdateTiles()
    {
        foreach (EnemyMonster m in EnemyMonsters)
        {
            m.UpdateTiles();
        }
        foreach (FieldMonster m in npcMonsters)
        {
            if (m != null && m.transform != null)
            {
                m.UpdateTiles();
            }
        }
        foreach (ArmyMonster m in FieldArmyController.instance.ArmyUnits)
        {
            m.UpdateTiles();
        }
    }
    private void BroadcastNewTurn()
    {
        for (int i = EnemyMonsters.Count - 1; i > -1; i--)
        {
            EnemyMonsters[i].newTurn();
        }
        for (int i = npcMonsters.Count - 1; i > -1; i--)
        {
            if (npcMonsters[i] != null && npcMonsters[i].transform != null)
            {
                npcMonsters[i].newTurn();
            }
        }
        for (int i = FieldArmyController.instance.ArmyUnits.Count - 1; i > -1; i--)
        {
            FieldArmyController.instance.ArmyUnits[i].newTurn();
        }
    }

    private void CheckAllForUnsummon()
    {
        for (int i = EnemyMonsters.Count - 1; i > -1; i--)
        {
            EnemyMonsters[i].BroadcastEndTurn();
        }
        for (int i = FieldArmyController.instance.ArmyUnits.Count - 1; i > -1; i--)
        {
            FieldArmyController.instance.ArmyUnits[i].BroadcastEndTurn();
        }
    }

    /// <summary>
    /// Reacts to one finished strike. After TIME_BETWEEN_MONSTER_STRIKES the next fighter after the
    /// striker's index gets its turn. An index of -1 is logged. Other event argument types only log
    /// an error.
    /// </summary>
    private void StrikedEventHandler(object sender, EventArgs e)
    {
        if (e is MonsterStrikedArgs)
        {
            Striking = false;
            MonsterStrikedArgs data = e as MonsterStrikedArgs;

            Common.VoidDelegate monsterStrike = () => {
                if (data.monster_index == -1) {
                    Debug.Log(data.ToString());
                }
                int nextStrikeIndex = GetNextStrikeIndex(data.monster_index);
                MonsterPrepareStrike(nextStrikeIndex);
            };

            Initializer.WaitForProcedure(TIME_BETWEEN_MONSTER_STRIKES, monsterStrike);
        }
        else
        {
            Debug.LogError(e + " wrong event arg");
        }
    }

    /// <summary>
    /// Returns the next stash index after curMonster_index whose monster is alive, still in
    /// FightingMonsters, and either has a heal target or a target in range without a heal skill.
    /// Returns 0 when none remain, which MonsterPrepareStrike treats as the end of the turn.
    /// </summary>
    private int GetNextStrikeIndex(int curMonster_index)
    {
        for (int i = curMonster_index + 1; i < FightingMonstersStash.Count; i++)
        {
            FieldMonster mon = FightingMonstersStash[i];
            bool isAlive = mon.health > 0;
            mon.InitEnemiesInRange();
            bool hasInRange = mon.HasEnemiesInRange();
            bool hasHealSkill = mon.HasHealSkillOnAttack();
            bool hasHealTarget = mon.HasHealTarget();
            if (isAlive)
            {
                if ((hasHealSkill && hasHealTarget) || (hasInRange && !hasHealSkill))
                {
                    if (FightingMonsters.Contains(mon))
                    {
                        return i;
                    }
                }
            }
        }
        return 0;
    }

    /// <summary>
    /// While paused, the index is stored and the loop stops, with index 0 also marking a restart
    /// from zero. Index 0 ends the turn; any other index strikes. An index past the end, caught
    /// below, ends the turn the same way. At turn end the phase ends when one side has nothing
    /// fighting and no attacking enemy has health; otherwise the next turn starts.
    /// </summary>
    private void MonsterPrepareStrike(int curMonster_index)
    {
        if (Paused)
        {
            PausedMonsterIndex = curMonster_index;
            continueStrikingRequired = true;
            if (PausedMonsterIndex == 0)
            {
                sartStrikingFromZero = true;
            }

            return;
        }

        if (NoFightingUnits())
        {
            EndBattlePhase();
            return;
        }
        FieldMonster strikeMonster = null;
        try
        {
            strikeMonster = FightingMonstersStash[curMonster_index];
        }
        catch (Exception)
        {
            if (armiesOutOfRange())
            {
                bool someone_alive = GetFightingEnemiesHealth() > 0;
                if (!someone_alive)
                {
                    FieldArmyController.instance.InitArmyUnits();
                    EndBattlePhase();
                    return;
                }
            }

            TurnCompleted();
            return;
        }

        if (strikeMonster != null)
        {
            if (curMonster_index == 0)
            {
                if (armiesOutOfRange())
                {
                    bool someone_alive = GetFightingEnemiesHealth() > 0;
                    if (!someone_alive)
                    {
                        FieldArmyController.instance.InitArmyUnits();
                        EndBattlePhase();
                        return;
                    }
                }

                TurnCompleted();
                return;
            }

            MonsterStrike(strikeMonster);

        }
        else
        {
            Debug.Log("strikeMonster == null");
            EndBattlePhase();
        }
    }

    /// <summary>
    /// A heal-on-attack skill takes priority over attacking. A unit with no heal skill and no
    /// target, or zero attack, passes its turn straight to the next fighter.
    /// </summary>
    private void MonsterStrike(FieldMonster curMonster)
    {
        curMonster.InitEnemiesInRange();

        bool hasInRange = curMonster.HasEnemiesInRange() && curMonster.Data.attack > 0;
        bool hasHealSkill = curMonster.HasHealSkillOnAttack();

        if (hasHealSkill)
        {
            curMonster.HealOnAttackTurn_New(true, onlyHealActionOnTurn);
        }
        else if (hasInRange)
        {
            Striking = true;
            curMonster.Strike();
            if (curMonster is ArmyMonster)
            {
                armyStrikeCount++;
            }
        }
        else
        {
            int nextStrikeIndex = GetNextStrikeIndex(FightingMonstersStash.IndexOf(curMonster));
            MonsterPrepareStrike(nextStrikeIndex);
        }
    }

    private void TurnCompleted() {
        CheckAllForUnsummon();
        OnNewTurnStarted(true);
    }

    /// <summary>
    /// True when either side has no fighting health left. NoFightingUnits needs both sides empty.
    /// </summary>
    private bool armiesOutOfRange()
    {
        var u1 = GetFightingArmyHealth();
        var u2 = GetAttackingEnemiesHealth();
        return (u1 == 0) || (u2 == 0);
    }
    private bool NoFightingUnits()
    {
        var u1 = GetFightingArmyHealth();
        var u2 = GetAttackingEnemiesHealth();
        return (u1 == 0) && (u2 == 0);
    }

    /// <summary>
    /// Sums health of fighting army units that can be in a fight; 0 if none.
    /// </summary>
    private int GetFightingArmyHealth()
    {
        List<ArmyMonster> alive_fightingArmyUnits = FieldArmyController.instance.FightingArmy();
        int armyHealth = 0;
        foreach (ArmyMonster unit in alive_fightingArmyUnits)
        {
            if (unit.CanBeInFight()) {
                armyHealth += unit.health;
            }
        }
        return armyHealth;
    }

    /// <summary>
    /// Counts only enemies that fight, can be in a fight and ShouldStrike(true, true) approves.
    /// </summary>
    private int GetAttackingEnemiesHealth()
    {
        List<EnemyMonster> alive_enemies = FightingEnemies();
        int enemiesHealth = 0;
        foreach (EnemyMonster unit in alive_enemies)
        {
            if (unit.CanBeInFight() && unit.ShouldStrike(true, true))
            {
                enemiesHealth += unit.health;
            }
        }
        return enemiesHealth;
    }

    /// <summary>
    /// Shows the end of a level. Time scale returns to 1 and PvP buffs and indestructibility are
    /// cleared. PvP results go to the server. Guild raid damage is applied, then rewards and the
    /// win screen show, or a defeat screen or early-level restart.
    /// </summary>
    private void ShowLevelEnded(bool win)
    {
        FieldUtils.SetTimeScale(1, true);
        isPVPBuffsAdded = false;
        UtilFunctions.IsIndestructible = false;

        if (isMultiplayer)
        {
            if (GameSettings.USE_SERVER)
            {
                MatchLogWindow.ResetLastGeneratedOpponent();
                JalviRo.FinishPvPBattleWithCasualties(win);
            }
        }

        WindowScriptCore<BattlefieldWindow>.instance.SetAllButtonsEnabled(false);
        if (win)
        {
            ResetStunForAll();
        }

        if (win)
        {
            JustWonLevel = true;
        }
        else
        {
            SoundManager.Play("fight_all_dead", false, 1000, false, 1, false, null);
        }

        if (WindowScriptCore<ShopWindow>.IsInstantiatedAndShown())
        {
            WindowManager.HideWindow(ShopWindow.NAME, force: true);
        }
        if (UserDataStorage.currentLevel.mapLevel != MapLevelDataObscured.FirstLevel) {
            FieldArmyController.instance.CheckForTransformBackAndUnsummonAll();
        }

        FieldArmyController.instance.ResetActiveSkills();
        JustWon = win;

        // Raid damage is starting boss HP minus what is left. With 1000 HP and the boss alive at
        // 640 that is 360. If the boss is gone, a boss death gives 1000, and otherwise it is taken
        // as unhurt, giving 0. Negative results are logged and raised to 0.
        if (!isMultiplayer && UserDataStorage.currentLevel != null && UserDataStorage.InGuildRaidBossLevel)
        {
            GuildBossRaidData bossRaid = JalviRo.AllGuildInfo.GetActiveBossRaid(false);

            EnemyMonster bossMonster = EnemyMonsters.Find(mon => mon.Data.monster_id == bossRaid.bossMonster.monster_id);
            int curBossHealth = 0;
            if (bossMonster != null)
            {
                curBossHealth = bossMonster.health;
            }
            else
            {
                curBossHealth = (BossDiedOnLevel) ? 0 : bossRaid.bossHp;
            }

            int bossDamage = bossRaid.bossHp - curBossHealth;
            if (bossDamage < 0)
            {
                Debug.LogError("bossDamage = " + bossDamage);
            }
            bossDamage = Math.Max(0, bossDamage);
            Debug.LogWarning("bossRaid.bossHp " + bossRaid.bossHp + ", curBossHealth " + curBossHealth);
            JalviRo.AllGuildInfo.ApplyRaidBossDamage(bossDamage);
        }

        if (win)
        {
            FieldArmyController.instance.CheckForNoCasualties();
            AddAllFieldItemsToRewards();

            if (isMultiplayer)
            {
                JalviRo.WaitForPvPWinRewards();
            }

            WindowScriptCore<LevelCompletedWindow>.instance.ShowLevelCompleted();
        }
        else
        {
            if (!isMultiplayer && UserDataStorage.GetCollectedOnLevelGems() > 0 )
            {
                LevelInfoData d = LevelInfoDataHelper.GetLevelInfoData(UserDataStorage.currentLevel.mapLevel);
                string levelNum = MyUtil.ObjectToJsonString(d.mapLevel);
                Debug.Log("LEVEL END FAILD" + levelNum + " but with gems!");
                JalviRo.changeGemsAddNew(GemsCommitReasons.LEVEL_END, levelNum, string.Empty, string.Empty, string.Empty);
            }
            // Lost early levels (sector 1, locations 1 and 2, not yet completed) restart
            // automatically behind a fade instead of showing defeat, restoring the starting energy
            // as the first-level restart does.
            if (!isMultiplayer && (int)UserDataStorage.currentLevel.mapLevel.sector_id == 1 && (int)UserDataStorage.currentLevel.mapLevel.location_id <= 2 
                && UserDataStorage.currentLevel.mapLevel.type == (ObscuredString)"Level"
                && UserDataStorage.currentLevel.mapLevel.sector_type == (ObscuredString)"Sector" && !UserDataStorage.LevelCompleted(UserDataStorage.currentLevel.mapLevel))
            {
                Common.VoidDelegate restart = () => {
                    UserDataStorage.Energy = energy_in_level_start;

                    UserDataStorage.ResetAllMonstersLevelExp();
                    WindowScriptCore<CollectInfoWindow>.instance.ClearLists();
                    instance.deleteAllItemsOnLeave();

                    WindowScriptCore<BattlefieldWindow>.instance.GoToMap(BattlefieldWindow.NAME);

                    if ((int)UserDataStorage.currentLevel.mapLevel.location_id == 1 && (int)UserDataStorage.currentLevel.mapLevel.level_id == 1) {
                        ItemsWindow.instance.itemsController.RemoveAllItems();
                        UserDataStorage.ResetUser();
                        TopPanel.instance.ResourcesChanged();
                        UserDataStorage.chooseZeroLevelArmy();
                        TutorialListener.instance.ResetTutorials();
                    }
                    Common.VoidDelegate openBattlefield = () => {
                        BattlefieldWindow.ShowBattleWindow(UserDataStorage.currentLevel.mapLevel);
                    };

                    Initializer.WaitForProcedure(0.05f, openBattlefield);
                };

                ResetStunForAll();

                Color color_1 = new Color(0, 0, 0, 0f);
                Color color_2 = new Color(0, 0, 0, 1f);
                MyUtil.BounceTweenColor(WindowManager.instance.BattleFade, 0.4f,
                    color_1, color_2, null, restart,
                    false, EaseType.EaseInOutCubic, EaseType.EaseInOutCubic, 0f);
            }
            else
            {
                if (isMultiplayer)
                {
                    ResetStunForAll();
                    PvPDefeatWindow.ShowPvPDefeat();
                }
                else
                {
                    ResetStunForAll();
                    WindowScriptCore<LevelCompletedWindow>.instance.ShowLevelDefeat();
                }
            }
        }
        AlmostKilledBoss = false;
    }

    /// <summary>
    /// Collects small chests and draggable NPCs that have an army unit on the tile one step back in
    /// x. They are marked collecting before the animation so a later check cannot take them twice.
    /// </summary>
    private void CheckForFoundCommonChests()
    {
        List<FieldItem> nearestItems = GetItemsNear();
        List<FieldItem> chests_and_rewards_in_radius = new List<FieldItem>();
        for (int i = 0; i < nearestItems.Count; i++)
        {
            FieldItem potential_found_item = nearestItems[i];
            bool monsterInRadius = MoveMonstersController.curArmyController.GetUnitOnCoords(potential_found_item.Coords - new Vector2(1, 0)) != null;
            if (!potential_found_item.collecting) {
                if ((potential_found_item is Chest && (potential_found_item as Chest).Data is SmallChestData) || potential_found_item is DraggableNPC) {
                    if (monsterInRadius) {
                        potential_found_item.collecting = true;
                        chests_and_rewards_in_radius.Add(potential_found_item);
                    }
                }
            }
        }

        CheckForFoundChestsAndRewards(chests_and_rewards_in_radius);
    }

    /// <summary>
    /// Items that can be collected and have an army unit on the tile one step back in x. With
    /// onlyRewards, only RewardItem instances qualify.
    /// </summary>
    private List<FieldItem> GetItemsNear(bool onlyRewards = false)
    {
        List<FieldItem> nearestItems = new List<FieldItem>();
        for (int i = 0; i < FieldCreator.instance.FieldItems.Count; i++)
        {
            FieldItem item = FieldCreator.instance.FieldItems[i];
            bool canCollect = item.CanCollect() && !nearestItems.Contains(item);
            bool checkForReward = !onlyRewards || (onlyRewards && item is RewardItem);
            bool monsterInRadius = MoveMonstersController.curArmyController.GetUnitOnCoords(item.Coords - new Vector2(1, 0)) != null;
            if (canCollect && checkForReward && monsterInRadius)
            {
                nearestItems.Add(item);
            }
        }
        return nearestItems;
    }
    
    private void CheckForFoundChestsAndRewards(List<FieldItem> chests_and_rewards)
    {
        for (int i = 0; i < chests_and_rewards.Count; i++)
        {
            FieldItem curFieldItem = chests_and_rewards[i];
            curFieldItem.AnimateAndCollect(0f);
        }
        PictureWindow.ShowAllBoostItems();
    }

    private void ResetStunForAll()
    {
        foreach (EnemyMonster m in EnemyMonsters)
        {
            m.RemoveStun();
        }
        foreach (ArmyMonster m in FieldArmyController.instance.ArmyUnits)
        {
            m.RemoveStun();
        }
    }

    /// <summary>
    /// Sums health of fighting enemies that can hit (attack above 0 with a target in range) or
    /// heal. It is used at turn end to decide whether the phase ends.
    /// </summary>
    private int GetFightingEnemiesHealth(bool _trace = false)
    {
        List<EnemyMonster> alive_monsters = FightingEnemies(_trace);
        int enemiesHealth = 0;
        foreach (EnemyMonster unit in alive_monsters)
        {
            bool hasInRange = (unit.attack > 0) && unit.HasEnemiesInRange();
            bool hasHealSkill = unit.HasHealSkillOnAttack();
            if (hasInRange || hasHealSkill)
            {
                enemiesHealth += unit.health;
            }
        }
        return enemiesHealth;
    }

	/// <summary>
	/// Lets army healers that have not healed this turn heal once more as the phase ends.
	/// </summary>
	private void HealFriends()
	{
		for (int i = 0; i < FieldArmyController.instance.ArmyUnits.Count; i++)
        {
            ArmyMonster unit = FieldArmyController.instance.ArmyUnits[i];
            if (unit.HasHealSkillOnAttack() && !unit.HealedThisTurn)
            {
                unit.HealOnAttackTurn_New(false, false);
            }
        }
	}

    #region UnknownMonster
    /// <summary>
    /// Reveals at most one new monster per call. It must be an enemy within three rows ahead, not
    /// yet known, reported, a wall or summoned, and not an already beaten boss. It only runs from
    /// the unlock level on and while no tutorial is visible.
    /// </summary>
    private void CheckForSeenNewMonsters()
    {
        if (UserDataStorage.currentLevel.mapLevel >= MapLevelDataObscured.new_enemy_window_unlock_level)
        {
            if (shownUnknownMonstersIDs == null)
            {
                shownUnknownMonstersIDs = new List<int>();
            }
            if (!TutorialListener.HasVisibleTutorials)
            {
                foreach (EnemyMonster m in EnemyMonsters) {
                    bool inRevealDistance = m.Coords.x <= this.completedRows + 3;
                    bool isBoss = m.Data.monster_class == MonsterData.Class.BOSS;
                    bool bossKilled = UserDataStorage.LevelCompleted(UserDataStorage.currentLevel.mapLevel);

                    bool showMonster = true;
                    showMonster = showMonster && inRevealDistance;
                    showMonster = showMonster && !(isBoss && bossKilled);

                    if (showMonster)
                    {
                        bool reported = shownUnknownMonstersIDs.Contains(m.Data.monster_id);
                        bool safeToReveal = !UserDataStorage.KnownMonstersIDs.Contains(m.Data.monster_id) && !m.Data.IsWall && !m.Data.IsSummoned;
                        if (safeToReveal && !reported)
                        {
                            UserDataStorage.AddMonsterRecipe(m.Data.monster_id);
                            m.ShowEffect(SkillEffect.EffectType.NEW_MONSTER);
                            shownUnknownMonstersIDs.Add(m.Data.monster_id);
                            NewEnemyController.instance.AddNewMonster(m.Data);
                            break;
                        }
                    }
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// One step of the lightning chain. It waits while an info, compare or shop window is open.
    /// Each step picks a random visible enemy without an appear effect. Hitting a living target
    /// counts toward LIGHTNING_TARGETS; a dead one is only dropped from the pool. The chain ends
    /// when the count is reached or the pool is empty.
    /// </summary>
    private void NextLightningTarget(object[] args)
    {
        int num = Convert.ToInt32(args[0]);
        ItemData item = args[1] as ItemData;
        if (WindowScriptCore<MonsterInfoWindow>.IsInstantiatedAndShown()
            || WindowScriptCore<MonsterCompareWindow>.IsInstantiatedAndShown()
            || WindowScriptCore<ShopWindow>.IsInstantiatedAndShown())
        {
            Common.VoidDelegate lightningMethod = () => {
                NextLightningTarget(args);
            };

            Initializer.WaitForProcedure(0.15f, lightningMethod);
        }
        else
        {
            List<EnemyMonster> SortedMonsters = this.VisibleMonsters.FindAll(x => !x.hasAppearEffect);
            if (num < Constants.LIGHTNING_TARGETS && SortedMonsters.Count > 0)
            {
                int randomInd = UnityEngine.Random.Range(0, SortedMonsters.Count);
                EnemyMonster st = SortedMonsters[randomInd];
                if (st != null && st.health > 0 && st.gameObject != null)
                {
                    st.ApplyDamageFromItem(item, SkillEffect.EffectType.LIGHTNING_LARGE);
                    num++;
                    SoundManager.Play("fight_light_bolt", false, 1000, false, 1, false, null);
                }
                else
                {
                    VisibleMonsters.Remove(st);
                }

                object[] new_lightning_args = { num, item };
                Common.VoidDelegate lightningMethod = () => {
                    NextLightningTarget(new_lightning_args);
                };

                Initializer.WaitForProcedure(0.15f, lightningMethod);
            }
            else
            {
                Initializer.WaitForProcedure(0.15f, new Common.VoidDelegate(UnpauseAfterLightning));
            }
        }
    }

    /// <summary>
    /// Closes the lightning chain: the flag is cleared before the end-of-phase check so the check
    /// runs without lightning state, and movement is allowed again.
    /// </summary>
    private void UnpauseAfterLightning()
    {
        LightningIsStriking = false;
		FieldArmyController.instance.ShowAllFieldNewLevels();
        this.CheckForEndBattlePhaseAfterResurrect();
        MoveMonstersController.SetMoveMode(MoveMonstersController.MoveMode.CAN_MOVE);
    }
    #endregion
}
