using UnityEngine;
using System;
using System.Collections.Generic;

public class PvPWindow : WindowScriptCore<PvPWindow>
{
    /// <summary>
    /// Backpack tiles laid out by Resize as columns of five. showEnemyArmy finds a monster's tile
    /// in this list by row and column, and Show and EmptyEnemyTilesAndMonsters refresh every entry
    /// in it.
    /// </summary>
    private List<BackpackTile> tiles = new List<BackpackTile>();

    /// <summary>
    /// The selected rival's army as MonsterData, rebuilt from its save data each time showEnemyArmy
    /// runs.
    /// </summary>
    public List<MonsterData> curArmy = new List<MonsterData>();
    private const float FLAG_OFFSET = 5f;

    private GameObject _closeButton;
    /// <summary>
    /// Child objects are looked up once by path and cached. A Unity object that has been destroyed
    /// compares equal to null, so it is looked up again. The child must exist at this path, because
    /// calling .gameObject on a failed Find throws.
    /// </summary>
    private GameObject closeButton
    {
        get {
            if (_closeButton == null) {
                _closeButton = transform.Find("TopContainer/CloseButton").gameObject;
            }
            return _closeButton;
        }
    }

    private GameObject _HelpButton;
    private GameObject HelpButton
    {
        get {
            if (_HelpButton == null) {
                _HelpButton = transform.Find("TopContainer/HelpButton").gameObject;
            }
            return _HelpButton;
        }
    }

    private UILabel _TeamTitle_TF;
    private UILabel TeamTitle_TF
    {
        get {
            if (_TeamTitle_TF == null) {
                _TeamTitle_TF = transform.Find("TopContainer/TeamTitle_TF").GetComponent<UILabel>();
            }
            return _TeamTitle_TF;
        }
    }

    private UISprite _TeamTitle_BG;
    private UISprite TeamTitle_BG
    {
        get {
            if (_TeamTitle_BG == null) {
                _TeamTitle_BG = transform.Find("TopContainer/TeamTitle_BG").GetComponent<UISprite>();
            }
            return _TeamTitle_BG;
        }
    }

    private UILabel _PlayDays_TF;
    private UILabel PlayDays_TF
    {
        get {
            if (_PlayDays_TF == null) {
                _PlayDays_TF = transform.Find("TopContainer/PlayDays_TF").GetComponent<UILabel>();
            }
            return _PlayDays_TF;
        }
    }

    private UISprite _Flag_Sprite;
    private UISprite Flag_Sprite
    {
        get {
            if (_Flag_Sprite == null) {
                _Flag_Sprite = transform.Find("TopContainer/Flag_Sprite").GetComponent<UISprite>();
            }
            return _Flag_Sprite;
        }
    }

    private GameObject _Player_info;
    private GameObject Player_info
    {
        get {
            if (_Player_info == null) {
                _Player_info = transform.Find("TopContainer/Player_info").gameObject;
            }
            return _Player_info;
        }
    }

    private GameObject _FightButton;
    private GameObject FightButton
    {
        get {
            if (_FightButton == null) {
                _FightButton = transform.Find("BottomContainer/PlayButton").gameObject;
            }
            return _FightButton;
        }
    }

    private GameObject _SummonButton;
    private GameObject SummonButton
    {
        get {
            if (_SummonButton == null) {
                _SummonButton = transform.Find("BottomContainer/SummonButton").gameObject;
            }
            return _SummonButton;
        }
    }

    private UISprite _summonCount_BG;

    

    /// <summary>
    /// Found under SummonButton rather than under this window, so it relies on that getter
    /// resolving first.
    /// </summary>
    private UISprite summonCount_BG
    {
        get {
            if (_summonCount_BG == null) {
                _summonCount_BG = SummonButton.transform.Find("Pimp").GetComponent<UISprite>();
            }
            return _summonCount_BG;
        }
    }

    private UILabel _summonCount_TF;
    private UILabel summonCount_TF
    {
        get {
            if (_summonCount_TF == null) {
                _summonCount_TF = SummonButton.transform.Find("Pimp_TF").GetComponent<UILabel>();
            }
            return _summonCount_TF;
        }
    }

    private GameObject _ArmyButton;
    private GameObject ArmyButton
    {
        get {
            if (_ArmyButton == null) {
                _ArmyButton = transform.Find("BottomContainer/ArmyButton").gameObject;
            }
            return _ArmyButton;
        }
    }

    private UISprite _armyCount_BG;
    private UISprite armyCount_BG
    {
        get {
            if (_armyCount_BG == null) {
                _armyCount_BG = ArmyButton.transform.Find("Pimp").GetComponent<UISprite>();
            }
            return _armyCount_BG;
        }
    }

    private UILabel _armyCount_TF;
    private UILabel armyCount_TF
    {
        get {
            if (_armyCount_TF == null) {
                _armyCount_TF = ArmyButton.transform.Find("Pimp_TF").GetComponent<UILabel>();
            }
            return _armyCount_TF;
        }
    }

	
	private GameObject _SkipButton;
	private GameObject SkipButton
	{
		get {
			if (_SkipButton == null) {
				_SkipButton = transform.Find("RightContainer/SkipButton").gameObject;
			}
			return _SkipButton;
		}
	}
	
	private GameObject _SkipBackButton;
	private GameObject SkipBackButton
	{
		get {
			if (_SkipBackButton == null) {
				_SkipBackButton = transform.Find("RightContainer/SkipBackButton").gameObject;
			}
			return _SkipBackButton;
		}
	}

    private Transform _rivalContainerTransp;
    private Transform rivalContainerTransp
    {
        get {
            if (_rivalContainerTransp == null) {
                _rivalContainerTransp = transform.Find("RightContainer/RivalContainer");
            }
            return _rivalContainerTransp;
        }
    }
	

    private Transform _rightContainerTransp;
    private Transform rightContainerTransp
    {
        get {
            if (_rightContainerTransp == null) {
                _rightContainerTransp = transform.Find("RightContainer");
            }
            return _rightContainerTransp;
        }
    }
    private List<RivalInfo> _rivalContainers;

    /// <summary>
    /// Built on first access from children named Rival_1 up to Rival_N, where N is the container's
    /// child count, so the children must follow that naming. The Add goes through the property,
    /// which is fine because the backing field is already set and the getter just returns it. List
    /// index i holds Rival_(i+1).
    /// </summary>
    private List<RivalInfo> rivalContainers
    {
        get {
            if (_rivalContainers == null) {
                _rivalContainers = new List<RivalInfo>();
                for (int i = 1; i <= rivalContainerTransp.childCount; i++) {
                    RivalInfo obj = rivalContainerTransp.Find("Rival_" + i).GetComponent<RivalInfo>();
                    rivalContainers.Add(obj);
                }
            }
            return _rivalContainers;
        }
    }
	
    private Transform _enemyTileContainer;
    private Transform enemyTileContainer
    {
        get {
            if (_enemyTileContainer == null) {
                _enemyTileContainer = transform.Find("EnemyArmyContainer/TileContainer");
            }
            return _enemyTileContainer;
        }
    }
	
    private Transform _enemyUnitContainer;
    private Transform enemyUnitContainer
    {
        get {
            if (_enemyUnitContainer == null) {
                _enemyUnitContainer = transform.Find("EnemyArmyContainer/UnitContainer");
            }
            return _enemyUnitContainer;
        }
    }
	
	private UISprite _sky;
	private UISprite sky
	{
		get {
			if (_sky == null) {
				_sky = transform.Find("EnemyArmyContainer/Sky").GetComponent<UISprite>();
			}
			return _sky;
		}
	}
	
    private UILabel _Load_TF;
    private UILabel Load_TF
    {
        get {
            if (_Load_TF == null) {
                _Load_TF = transform.Find("EnemyArmyContainer/Load_TF").GetComponent<UILabel>();
            }
            return _Load_TF;
        }
    }

    private UISprite _big_bg;
    private UISprite big_bg
    {
        get {
            if (_big_bg == null) {
                _big_bg = transform.Find("bg").GetComponent<UISprite>();
            }
            return _big_bg;
        }
    }

    /// <summary>
    /// Index of the selected rival, used both in curEnemies and in rivalContainers. It is reset to
    /// 0 when a new enemy list arrives, and it is clamped before a battle starts.
    /// </summary>
    private int curRival;

    public List<PVPPlayer> curEnemies;

    /// <summary>
    /// PVP shows rivals from curEnemies. PVE shows the level at
    /// currentPVElocation.current_level_index. Show, LoadPvPBattlefield and the rival panels branch
    /// on this value.
    /// </summary>
    public enum PvpState
    {
        PVP,
        PVE
    }

    public PvpState curState;

    public LocationData currentPVElocation;

    /// <summary>
    /// Set while a server request for opponents is outstanding. The received handlers, Hide and the
    /// close button all clear it.
    /// </summary>
    public static bool WaitingForPvPOpponents = false;
    public static bool WaitingPvPPlayerByAccountId = false;
    /// <summary>
    /// Records whether the opponent arrived through the match-log overload of
    /// OpponetsRecievedHandler.
    /// </summary>
    public static bool ShowMatchLogAfter = false;

    /// <summary>
    /// Return targets for the close button, checked in this order: match log, tournament, rating.
    /// They also stop Show from pointing the team panel's back button at PVP, and Hide clears all
    /// three.
    /// </summary>
    public static bool BackToMatchLog = false;
    public static bool BackToTournament = false;
    public static bool BackToRating = false;


    public Transform frame;
    public Transform frame2;
    public Transform TopWood;
    public Transform BotWood;

    /// <summary>
    /// Registers the click handlers and gives every rival slot its zero-based index. Fight, close,
    /// player info, summon and army are wired here.
    /// </summary>
    void Start()
    {
        ButtonEventListener.AddFunctionToButton(FightButton, onFightButtonClick);
        ButtonEventListener.AddFunctionToButton(closeButton, onCloseButtonClicked);
        ButtonEventListener.AddFunctionToButton(Player_info, OnInfoClick);
        ButtonEventListener.AddFunctionToButton(SummonButton, onSummonClick);
        ButtonEventListener.AddFunctionToButton(ArmyButton, onArmyClick);

        for (int i = 0; i < rivalContainers.Count; i++) {
            rivalContainers[i].InitRivalInfo(i);
        }
    }

    /// <summary>
    /// Returns without doing anything while TutorialListener.HasShownTutorials is true. Otherwise
    /// it fades out, closes this window and the team panel, and opens the player info of
    /// curEnemies[curRival]. cameFrom is set so that the info window knows it was opened from here.
    /// </summary>
    private void OnInfoClick()
    {
        if (TutorialListener.HasShownTutorials) {
            return;
        }

        Common.VoidDelegate showPlayerInfoFromPvP = () => {
            WindowManager.HideWindow(NAME);
            WindowManager.HideWindow(TeamPanelWindow.NAME);

            PlayerInfoWindow.cameFrom = PlayerInfoWindow.PreviusWindow.TeamWindowPvP;
            PlayerInfoWindow.initPlayerInfoWindow(curEnemies[curRival].account_id, false);
        };
        WindowManager.instance.TweenWindowChangeFadeWithDelegate(showPlayerInfoFromPvP, 1.0f);
    }

    /// <summary>
    /// Lays out the frame, buttons, title bar, enemy backdrop and tile grid for the current screen
    /// width. Positions are measured from the left frame (frame2) or from the right screen edge.
    /// </summary>
    public override void Resize()
    {
        base.Resize();

        frame2.position = new Vector3(Initializer.instance.LeftScreenPos() + 303, frame2.position.y, frame2.position.z);
        frame.localScale = new Vector3(Initializer.instance.GetWorldWidth() + 19, frame.localScale.y, frame.localScale.z);

        Transform _close = closeButton.transform;
        Transform _help = HelpButton.transform;
        Transform _summon = SummonButton.transform;
        Transform _army = ArmyButton.transform;
        Transform _fight = FightButton.transform;

        // Help and army sit at fixed offsets from frame2, and summon sits 100 units right of army.
        // Close and fight are anchored to the right screen edge.
        _help.position = new Vector3(frame2.position.x + 40, _help.position.y, _help.position.z);
        _close.position = new Vector3(Initializer.instance.RightScreenPos() - 50, _close.position.y, _close.position.z);
        _fight.position = new Vector3(Initializer.instance.RightScreenPos() - 110, _fight.position.y, _fight.position.z);

        _army.position = new Vector3(frame2.position.x + 71, _army.position.y, _army.position.z);
        _summon.position = new Vector3(_army.position.x + 100, _summon.position.y, _summon.position.z);

        Vector3 help = HelpButton.transform.localPosition;
        Vector3 close = closeButton.transform.localPosition;

		// The title background is stretched to span from the help button to the close button. Its
		// x scale equals the gap between them, for example 300 when help is at 40 and close is at
		// 340, and it starts at help.x.
		Vector3 teamTitleScale = TeamTitle_BG.transform.localScale;
		teamTitleScale.x = close.x - help.x;
		TeamTitle_BG.transform.localScale = teamTitleScale;
		
		Vector3 teamTitleTransform = TeamTitle_BG.transform.localPosition;
		teamTitleTransform.x = help.x;
		TeamTitle_BG.transform.localPosition = teamTitleTransform;
		
		Vector3 teamTitleTFTransform = TeamTitle_TF.transform.localPosition;
		// The title text starts 64 units right of the help button, and the last-visit label sits
		// 36 units left of the close button.
		teamTitleTFTransform.x = help.x + 10 + 54;
		TeamTitle_TF.transform.localPosition = teamTitleTFTransform;
		
		Vector3 PlayDaysTransform = PlayDays_TF.transform.localPosition;
		PlayDaysTransform.x = close.x - 36;
		PlayDays_TF.transform.localPosition = PlayDaysTransform;
		
		Transform skyTransform = sky.transform.parent;
		skyTransform.position = new Vector3(frame2.position.x + 70 + 100, skyTransform.position.y, skyTransform.position.z);
		
		rightContainerTransp.position = new Vector3(Initializer.instance.RightScreenPos() - 103, rightContainerTransp.position.y, rightContainerTransp.position.z);

		Transform _back = SkipBackButton.transform;
		_back.position = new Vector3(frame2.position.x + 30, _back.position.y, _back.position.z);
		
		// Both wood strips start just left of frame2 and are scaled to reach the right screen
		// edge, plus a margin of 20 on top and 15 on the bottom.
		TopWood.position = new Vector3(frame2.position.x - 12, TopWood.position.y, TopWood.position.z);
        TopWood.localScale = new Vector3(Initializer.instance.RightScreenPos() - frame2.position.x + 20, TopWood.localScale.y, TopWood.localScale.z);

        BotWood.position = new Vector3(frame2.position.x - 10, BotWood.position.y, BotWood.position.z);
        BotWood.localScale = new Vector3(Initializer.instance.RightScreenPos() - frame2.position.x + 15, BotWood.localScale.y, BotWood.localScale.z);
		
        Vector3 bgtransp = big_bg.transform.localPosition;
        bgtransp.x = frame2.position.x - 120;
        big_bg.transform.localPosition = bgtransp;

        bgtransp = big_bg.transform.localScale;
        bgtransp.x = Initializer.instance.GetWorldWidth();
        big_bg.transform.localScale = bgtransp;

        // One tile column per 99 units between frame2 and the right edge, plus one. For example,
        // if the right edge is at 600 and frame2 is at 100, then 500 / 99 truncates to 5, giving 6
        // columns and 30 tiles. The 99-unit step matches the monster spacing in showEnemyArmy and
        // initPVEEnemies.
        int tilesCount = (int)((Initializer.instance.RightScreenPos() - frame2.position.x) / 99) + 1;

        // The list is replaced on every call, so only tiles from the latest layout pass are
        // refreshed or matched to monsters.
        tiles = new List<BackpackTile>();

        for (int i = 0; i < tilesCount; i++) {
            GameObject obj = new GameObject("TileRow_" + i);
			
			obj.transform.parent = enemyTileContainer;
			obj.transform.localScale = new Vector3(1, 1, 1);
			// Column i is placed i * 99 units along x inside enemyTileContainer and gets the
			// container's layer, so it renders with the rest of the enemy view.
			obj.transform.localPosition = new Vector3(i * 99, 0);

			MyUtil.SetLayerRecursively(obj, enemyTileContainer.gameObject.layer);

			for (int j = 0; j < 5; j++) {
                // Each column holds five tiles, j from 0 to 4, built from an empty row.
                var tile = PrefabCreator.CreateTile(obj.transform, RowData.EmptyRow(i, 5), j, 0, "backpack_tile", "wood", -0.1f);
				// Tiles start plain: white tint, decor from the current level when one exists,
				// indicators off, state OPEN and collider disabled. This makes the grid
				// display-only.
				tile.applyColorTint(Color.white, Color.white);
				if (UserDataStorage.currentLevel != null) {
					tile.GenerateDecorAndBg(UserDataStorage.currentLevel.decorName);
				}
                (tile as BackpackTile).SetIndicatorsEnabled(false, false, -1, false, false, ModifierType.GOLD, 999.0f);
                (tile as BackpackTile).tileState = BackpackTile.State.OPEN;
                tile.GetComponent<BoxCollider>().enabled = false;
                tiles.Add(tile as BackpackTile);
			}
		}
    }

    /// <summary>
    /// Refreshes the badges on the summon and army buttons. Each badge and its number are shown
    /// only when the count is above zero, so a count of 0 hides both.
    /// </summary>
    private void ResourcesChanged()
    {
        int essenceCount = UserDataStorage.GetEssenceCount();
        summonCount_TF.text = essenceCount.ToString();
        summonCount_BG.enabled = summonCount_TF.enabled = essenceCount > 0;

        int newCount = UserDataStorage.newMonsterID.Count;
        armyCount_TF.text = newCount + "";
        armyCount_TF.enabled = armyCount_BG.enabled = newCount > 0;
    }

    /// <summary>
    /// Opens the window in PVE mode for the given location. The back-skip button appears when the
    /// current level index is above 0. The forward-skip button appears when a next level exists and
    /// that level is completed or CheatMenu.levelsLocked is false. With three levels and index 2,
    /// the forward button stays hidden.
    /// </summary>
    public static void initPVEWindow(LocationData data)
    {
		instance.SkipBackButton.SetActive(data.current_level_index > 0);
		instance.SkipButton.SetActive(data.current_level_index < data.mapLevels.Count - 1 && (UserDataStorage.LevelCompleted(data.GetLevel(data.current_level_index + 1)) || !CheatMenu.levelsLocked));

        TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.PVE_WINDOW_OPENED);

        instance.curState = PvpState.PVE;
        instance.currentPVElocation = data;
        // ShowWindow leads to Show, which reads curState and currentPVElocation, so both are set
        // first. The level chooser is closed afterwards if it is open.
        WindowManager.ShowWindow(NAME);

        if (ChooseLevelWindow.IsInstantiatedAndShown()) {
            WindowManager.HideWindow(ChooseLevelWindow.NAME);
        }
    }

    /// <summary>
    /// Starts PVP with several opponents. With the server enabled, it shows the placeholder state
    /// and sets WaitingForPvPOpponents, and OpponetsRecievedHandler later fills the window. Without
    /// the server, three generated opponents are used immediately.
    /// </summary>
    public static void initPVPWindow()
    {
        JalviRo.LogTimeString("Start initPVPWindow");

        TeamPanelWindow.instance.currentFightState = TeamPanelWindow.FightState.MULTIPLAYER;

        if (GameSettings.USE_SERVER) {
            instance.ShowEmptyPvpWindow();
            WaitingForPvPOpponents = true;
            JalviRo.Load_Pvp_Enemies();
        } else {
            RecievePvPEnemies(GetFakeEnemies());
        }
    }

    /// <summary>
    /// Same flow as the parameterless overload, but for one opponent by account id. It sets
    /// WaitingPvPPlayerByAccountId instead, which PvPPlayerByAccountIdRecievedHandler clears, and
    /// the offline path generates a single opponent.
    /// </summary>
    public static void initPVPWindow(string opponent_account_id)
    {
        JalviRo.LogTimeString("Start initPVPWindow");

        TeamPanelWindow.instance.currentFightState = TeamPanelWindow.FightState.MULTIPLAYER;
        
        if (GameSettings.USE_SERVER) {
            instance.ShowEmptyPvpWindow();
            WaitingPvPPlayerByAccountId = true;
            JalviRo.GetPvPPlayerByAccountId(opponent_account_id);
        } else {
            RecievePvPEnemies(GetFakeEnemies(1));
        }
    }

    /// <summary>
    /// Puts the window into its waiting state while opponents load. It sets PVP mode and an empty
    /// curEnemies, hides Fight and disables buttons except exceptions, blocks the bank, and shows
    /// the waiting title and the loading label over the big background. Rival slots are shown
    /// unloaded and unhighlighted, and the enemy field is cleared. RecievePvPEnemies or
    /// RecieveNoEnemies undoes the input blocking.
    /// </summary>
    private void ShowEmptyPvpWindow()
    {
        SkipButton.SetActive(false);
        SkipBackButton.SetActive(false);

        if (UserDataStorage.FinishedTutorialsContains(22))                                         // Second PVP
        {
            TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.PVP_WINDOW_OPENED_SECOND_TIME);
        }
        else
        {
            TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.PVP_WINDOW_OPENED);
        }

        if (InviteFBWindow.IsInstantiatedAndShown())
        {
            TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.INVITE_WINDOW_FAKE_OPENED);
        }

        curState = PvpState.PVP;
        curEnemies = new List<PVPPlayer>();
        FightButton.SetActive(false);
        SetAllButtonsClickEnabled(false);
        TopPanel.bankBlocked = true;

        TeamTitle_TF.text = Localization.instance.Get("#waiting_for_opponents_title");

        Load_TF.enabled = true;
        Load_TF.text = Localization.instance.Get("#pvp_loading_title");
        big_bg.enabled = true;

        SetOpponentsLoadedState(false);

        foreach (var item in rivalContainers) {
            item.switchHighlightState(false);
        }
        EmptyEnemyTilesAndMonsters();

        WindowManager.ShowWindow(NAME);
    }

    /// <summary>
    /// PlayDays_TF is always hidden here, and showEnemyArmy turns it back on. In the unloaded state
    /// every rival slot is activated. In the loaded state InitPvPEnemies decides which slots stay
    /// visible.
    /// </summary>
    private void SetOpponentsLoadedState(bool _loaded)
    {
        PlayDays_TF.enabled = false;

        Flag_Sprite.enabled = _loaded;
        Player_info.SetActive(_loaded);
        
        for (int i = 0; i < rivalContainers.Count; i++) {
            rivalContainers[i].SetMonsterState(_loaded);
            
            if (!_loaded)
                rivalContainers[i].gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Switches the displayed rival to the given index into curEnemies and rivalContainers, then
    /// redraws the enemy army.
    /// </summary>
    public void SetCurrentEnemy(int rivNum){
        TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.PVP_RIVAL_CHANGED);
        curRival = rivNum;
        showEnemyArmy();
    }

    /// <summary>
    /// Turns off every tile indicator and destroys every spawned enemy unit. Children are removed
    /// from the last to the first, so indices stay valid while the loop runs.
    /// </summary>
    private void EmptyEnemyTilesAndMonsters()
    {
        for (int i = 0; i < tiles.Count; i++)
        {
            tiles[i].SetIndicatorsEnabled(false, false, -1, false, false, ModifierType.GOLD, 999.0f);
        }

        for (int i = enemyUnitContainer.childCount - 1; i > -1; i--)
        {
            Destroy(enemyUnitContainer.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// An empty or null array is treated as no opponents. Otherwise the array is copied into a new
    /// list that becomes curEnemies.
    /// </summary>
    public static void OpponetsRecievedHandler(PVPPlayer[] opponents)
    {
        WaitingForPvPOpponents = false;

        if (opponents == null || opponents.Length == 0) {
            RecieveNoEnemies();
        } else {
            RecievePvPEnemies(new List<PVPPlayer>(opponents));
        }
    }

    /// <summary>
    /// Single-opponent variant. backToMatchLog is passed on and stored in ShowMatchLogAfter.
    /// </summary>
    public static void OpponetsRecievedHandler(PVPPlayer opponent, bool backToMatchLog = false)
    {
        WaitingForPvPOpponents = false;

        if (opponent == null) {
            RecieveNoEnemies();
        } else {
            RecievePvPEnemies(new List<PVPPlayer>() {opponent}, backToMatchLog);
        }
    }

    /// <summary>
    /// Clears the by-account waiting flag rather than WaitingForPvPOpponents. A null player leads
    /// to the no-opponents state.
    /// </summary>
    public static void PvPPlayerByAccountIdRecievedHandler(PVPPlayer pvp_player)
    {
        WaitingPvPPlayerByAccountId = false;

        if (pvp_player == null) {
            RecieveNoEnemies();
        } else {
            RecievePvPEnemies(new List<PVPPlayer>() { pvp_player });
        }
    }

    /// <summary>
    /// Common end point for every PVP opponent source. It closes the waiting popup, restores Fight,
    /// button input and the bank, and hides the skip buttons, which apply only to PVE. It fires the
    /// same tutorial triggers as ShowEmptyPvpWindow, which covers the offline path where that
    /// method never ran. It then stores the enemies and rebuilds the rival slots and army view.
    /// </summary>
    private static void RecievePvPEnemies(List<PVPPlayer> pvp_players, bool MatchLogFrom = false)
    {
        WaitForResultWindow.HideWaitForResultWindow();

        instance.FightButton.SetActive(true);
        instance.SetAllButtonsClickEnabled(true);
        TopPanel.bankBlocked = false;
		
		instance.SkipButton.SetActive(false);
		instance.SkipBackButton.SetActive(false);
		
        if (UserDataStorage.FinishedTutorialsContains(22))                                         // Second PVP
        {
            TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.PVP_WINDOW_OPENED_SECOND_TIME);
        }
        else
        {
            TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.PVP_WINDOW_OPENED);
        }

        if (InviteFBWindow.IsInstantiatedAndShown())
        {
            TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.INVITE_WINDOW_FAKE_OPENED);
        }

        ShowMatchLogAfter = MatchLogFrom;

        instance.curState = PvpState.PVP;
        instance.curEnemies = pvp_players;
        // The slots are switched to loaded before ShowWindow runs Show, and InitPvPEnemies runs
        // last so it can pick which slots stay visible.
        instance.SetOpponentsLoadedState(true);
        WindowManager.ShowWindow(NAME);
        instance.InitPvPEnemies();
    }

    /// <summary>
    /// Leaves curEnemies and the Fight button as ShowEmptyPvpWindow set them, so no battle can
    /// start. The loading label changes to the no-opponents text.
    /// </summary>
    private static void RecieveNoEnemies()
    {
        WaitForResultWindow.HideWaitForResultWindow();

        instance.SetAllButtonsClickEnabled(true);
        TopPanel.bankBlocked = false;
        instance.Load_TF.text = Localization.instance.Get("#no_opponents_recieved");
        Debug.LogError("RecieveNoEnemies");
    }

    /// <summary>
    /// Shows exactly the first curEnemies.Count rival slots. The column is reset to y = 8 and then
    /// lowered by 64 for each hidden slot. With three slots and one enemy, y ends at 8 - 2 * 64 =
    /// -120. The first rival is then selected and drawn.
    /// </summary>
    private void InitPvPEnemies()
    {
        for (int i = 0; i < rivalContainers.Count; i++) {
            bool val = i < curEnemies.Count;
            rivalContainers[i].gameObject.SetActive(val);
        }

        rivalContainerTransp.localPosition = new Vector3(rivalContainerTransp.localPosition.x, 8, rivalContainerTransp.localPosition.z);
        rivalContainerTransp.localPosition -= new Vector3(0, (rivalContainers.Count - curEnemies.Count) * 64, 0);

        initEnemies();
        curRival = 0;
        showEnemyArmy();
    }

    /// <summary>
    /// Builds offline opponents that mirror the player's own army. Each slot keeps the player
    /// monster's exp and ArmyPlace but takes a random monster of the same rarity and class, or id 1
    /// when none is found. A slot that matches the player's warlord becomes the enemy warlord.
    /// Login names are drawn without replacement, so the opponents get different names. Account ids
    /// come from the array by opponent index.
    /// </summary>
    public static List<PVPPlayer> GetFakeEnemies(int opponents_count = 3)
    {
        List<PVPPlayer> enemies = new List<PVPPlayer>();
        List<MonsterData> user_army = UserDataStorage.GetCurrentArmy();

        string[] loginNames = new string[] { "Jacob", "Michael", "Joshua", "Daniel", "Ryan", "Nicholas", "Dylan", "James", "John", "Tyler", "Brandon" };
        string[] account_ids = new string[] { "111111", "222222", "333333", };

        List<string> local_login_names = new List<string>(loginNames);

        for (int i = 0; i < opponents_count; i++) {
            int rndNum = UnityEngine.Random.Range(0, local_login_names.Count);

            string loginName = local_login_names[rndNum];
            local_login_names.RemoveAt(rndNum);

            PVPPlayer enemy = new PVPPlayer();
            enemy.account_id = account_ids[i];
            enemy.user_id = loginName;
            enemy.level = (int)UserDataStorage.Level;
            enemy.lastLoginDays = 1;
            enemy.totalPlayDays = 2;
            enemy.player_country = "RU";
            enemy.ArmyMonsterSaveData = new MonsterSaveDataObscured[user_army.Count];

            for (int k = 0; k < user_army.Count; k++) {
                MonsterData user_monster = user_army[k];
                MonsterSaveDataObscured mon = new MonsterSaveDataObscured();
                MonsterData next_monster = MonsterDataHelper.getRandomMonsterWithParams(user_monster.rarity, user_monster.monster_class);

                if (next_monster != null) {
                    mon.monster_id = next_monster.monster_id;
                } else {
                    mon.monster_id = 1;
                }
                mon.real_id = -999;
                mon.exp = user_monster.Exp;
                mon.ArmyPlace = user_monster.ArmyPlace;

                if (user_monster.IsWarlord)
                {
                    enemy.warlord_monster_id = mon.monster_id;
                }

                enemy.ArmyMonsterSaveData[k] = mon;
            }
            // Strength is computed from the generated slots, not copied from the player.
            enemy.armyStrength = MonsterDataHelper.GetListMonstersStrength(enemy.ArmyMonsterSaveData);
            enemies.Add(enemy);
        }
        return enemies;
    }

    /// <summary>
    /// Clears the waiting and return flags, so a later response or reopen starts fresh. It also
    /// restores the team panel's back button before the base hide.
    /// </summary>
    public override void Hide()
    {
        WaitingForPvPOpponents = false;
        WaitingPvPPlayerByAccountId = false;

        BackToMatchLog = false;
        BackToTournament = false;
        BackToRating = false;

        TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.PVP_WINDOW_CLOSED);
        TeamPanelWindow.instance.SetBackButtonToPVP(false);
        base.Hide();
    }

    /// <summary>
    /// Prepares the surrounding windows and then draws this one. The map is hidden, the team panel
    /// is shown in multiplayer state, and in PVP the team panel's back button points here unless a
    /// return target is set.
    /// </summary>
    public override void Show()
    {
        if (MapWindow.IsInstantiatedAndShown()) {
            WindowManager.HideWindow(MapWindow.NAME);
        }

        TeamPanelWindow.instance.currentFightState = TeamPanelWindow.FightState.MULTIPLAYER;

        if (!TeamPanelWindow.IsInstantiatedAndShown()) {
            WindowManager.ShowWindow(TeamPanelWindow.NAME);
        }

        if (curState == PvpState.PVP) {
            TeamPanelWindow.instance.SetBackButtonToPVP(!(BackToMatchLog || BackToTournament || BackToRating));
        }
		
		// In PVP with no current level, the location is rebuilt from the last saved sector,
		// location and level ids, so that the level lookup below has a location. The sector index
		// is one less than lastSectorId, capped at the last sector. With 5 sectors, an id of 3
		// gives index 2 and an id of 7 gives index 4. The level index is capped at the location's
		// last level.
		if (UserDataStorage.currentLevel == null && curState == PvpState.PVP)
        {
        	int lastIndex = UserDataStorage.lastSectorId > MapManager.instance._Sectors.Count ? MapManager.instance._Sectors.Count - 1 : UserDataStorage.lastSectorId - 1;
        	
			MapSector sector = MapManager.instance._Sectors[lastIndex];
			
			sector.InitSector(false);
			
			SectorData sectorData = sector.Data;

			UserDataStorage.currentLocation = sectorData.GetLocation(UserDataStorage.lastLocationId);

			UserDataStorage.currentLocation.current_level_index = Math.Min(UserDataStorage.currentLocation.mapLevels.Count - 1, UserDataStorage.lastLevelId);
		}

        base.Show();

		// The rival list and the right-hand background are shown only in PVP, and the list is
		// reset to y = 8 until InitPvPEnemies shifts it.
		rivalContainerTransp.gameObject.SetActive(curState == PvpState.PVP);
        rightContainerTransp.Find("bg").gameObject.SetActive(curState == PvpState.PVP);

        rivalContainerTransp.localPosition = new Vector3(rivalContainerTransp.localPosition.x, 8, rivalContainerTransp.localPosition.z);

        if (curState == PvpState.PVE) {
            initPVEEnemies();
        }

        // Picks the level whose decor dresses the view, in this order. First the level chooser's
        // current level, clamped to its last level when out of range. Then the current location's
        // current level, when in range. Then the current level. Finally
        // backpack_slide_enable_level. PVE mode overrides all of these with the PVE location's
        // current level.
        LevelInfoData last_level;
        if (ChooseLevelWindow.instance.location_info != null && ChooseLevelWindow.instance.location_info.mapLevels.Count > 0) {
            int curLevel = ChooseLevelWindow.instance.location_info.current_level_index > -1 && ChooseLevelWindow.instance.location_info.current_level_index < ChooseLevelWindow.instance.location_info.mapLevels.Count
                ? ChooseLevelWindow.instance.location_info.current_level_index
                : ChooseLevelWindow.instance.location_info.mapLevels.Count - 1;
            last_level = LevelInfoDataHelper.GetLevelInfoData(ChooseLevelWindow.instance.location_info.mapLevels[curLevel]);
        } else if (UserDataStorage.currentLocation.current_level_index < UserDataStorage.currentLocation.mapLevels.Count) {
            last_level = LevelInfoDataHelper.GetLevelInfoData(UserDataStorage.currentLocation.mapLevels[UserDataStorage.currentLocation.current_level_index]);
        } else if (UserDataStorage.currentLevel != null) {
            last_level = LevelInfoDataHelper.GetLevelInfoData(UserDataStorage.currentLevel.mapLevel);
        } else {
            last_level = LevelInfoDataHelper.GetLevelInfoData(MapLevelDataObscured.backpack_slide_enable_level);
        }

        if (curState == PvpState.PVE) {
            last_level = LevelInfoDataHelper.GetLevelInfoData(currentPVElocation.mapLevels[currentPVElocation.current_level_index]);
        }

        TeamPanelWindow.instance.reInitDecor(last_level);

        ResourcesChanged();

        string decorName = last_level.decorName;

		// The sky sprite and every tile's decor follow the chosen level's decor name, and the team
		// panel's decor follows the same level.
		sky.spriteName = DecorDataHelper.getSkyByName(decorName);

        foreach (BackpackTile tile in tiles) {
            tile.GenerateDecorAndBg(decorName);
        }
    }

    /// <summary>
    /// Fills rival slot i with enemy i's warlord portrait and level, so there can be no more
    /// enemies than slots. The warlord takes the first active skin whose family has an entry for
    /// that monster id, and the search stops at the first match.
    /// </summary>
    private void initEnemies()
    {
        for (int i = 0; i < curEnemies.Count; i++) {
            string lvl = curEnemies[i].level + "";
            MonsterData monster = MonsterDataHelper.GetMonsterDataById(curEnemies[i].warlord_monster_id, true);
            foreach (int skinId in curEnemies[i].skins.active) {
                SkinData skin = SkinDataHelper.GetSkinFamily(skinId).Find(x => x.monsterId == monster.monster_id);
                if (skin != null) {
                    monster.ApplySkin(skin);
                    break;
                }
            }
            rivalContainers[i].initEnemie(monster.image, lvl, monster.small_atlas_num);
        }
    }

	/// <summary>
	/// Draws a PVE level's enemies. The title comes from a key built from the level's type in
	/// lowercase, its sector id and its location id. A type X in sector 2, location 5 gives
	/// "#x_2_5_name".
	/// </summary>
	private void initPVEEnemies()
	{
		EmptyEnemyTilesAndMonsters();
		TeamTitle_TF.text = Localization.instance.Get("#" + currentPVElocation.mapLevels[currentPVElocation.current_level_index].type.ToString().ToLower() + "_" + currentPVElocation.mapLevels[currentPVElocation.current_level_index].sector_id + "_" + currentPVElocation.mapLevels[currentPVElocation.current_level_index].location_id + "_name");

		LevelData data = NewLevelDataHelper.GetLevelData(currentPVElocation.mapLevels[currentPVElocation.current_level_index]);

        // Rows before the first row containing a monster or boss are skipped. From that row on,
        // every row is drawn, and row i is still placed at i * 99, so skipped rows leave their
        // space empty.
        bool foundMonster = false;

        for (int i = 0; i < data.Rows.Count; i++) {
            if (!foundMonster) {
                for (int j = 0; j < data.Rows[i].tiles.Count; j++) {
                    if (data.Rows[i].tiles[j].HasMonster || data.Rows[i].tiles[j].HasBoss) {
                        foundMonster = true;
                        break;
                    }
                }
            }

            if (foundMonster) {
                for (int j = 0; j < data.Rows[i].tiles.Count; j++) {
                    if (data.Rows[i].tiles[j].HasMonster) {
                        MonsterData monster = MonsterDataHelper.GetMonsterDataById(data.Rows[i].tiles[j].MonsterId, true);
                        monster.Owner = MonsterData.OwnerType.ENEMY;
                        // Tile j is stacked upward as 4 - j, with z rising to match. Row 2, tile 1
                        // lands at (198, 219, 0.3).
                        var mons = PrefabCreator.CreateFieldMonster(enemyUnitContainer, new Vector3(i * 99, (4 - j) * 73, 0.1f * (4 - j)), monster, new Vector2(i, j), MonsterData.OwnerType.ENEMY, false);
                        mons.gameObject.name = "monster_" + i + "_" + j;
                        mons.ApplyEulerAngles(FieldCreator.ENEMY_ANGLE);
                        mons.SetRarityInfoEnabled(true);
                    } else if (data.Rows[i].tiles[j].HasBoss) {
                        MonsterData boss = MonsterDataHelper.GetMonsterDataById(data.Rows[i].tiles[j].BossId, true);
                        boss.Owner = MonsterData.OwnerType.ENEMY;
						
						// Bosses get grid position (i, j + 1). The image position is saved before
						// the pivot changes to bottom-right and restored afterwards, so changing
						// the pivot does not move the drawn boss.
						var mons = PrefabCreator.CreateBoss(enemyUnitContainer, new Vector3(i * 99, (4 - j) * 73, 0.1f * (4 - j)), boss, new Vector2(i, j + 1));
						mons.gameObject.name = "boss_" + i + "_" + j;

						mons.Data.Owner = MonsterData.OwnerType.ENEMY;
                        Vector3 bossImagePosition = mons.Image.transform.localPosition;

                        mons.ApplyEulerAngles(FieldCreator.ENEMY_ANGLE);
                        mons.Image.pivot = UIWidget.Pivot.BottomRight;
                        mons.Image.transform.localPosition = bossImagePosition;
                    }
                }
            }
        }
	}

    /// <summary>
    /// Redraws the field for curEnemies[curRival]. It hides the loading overlay, clears the field
    /// and highlights, then highlights the chosen slot. It returns before that when there are no
    /// enemies. The last-visit label shows the date lastLoginDays days before now, so 3 shows the
    /// date three days ago.
    /// </summary>
    private void showEnemyArmy()
    {
        TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.FOUND_NEW_HEROES);

        Load_TF.enabled = false;
        big_bg.enabled = false;

        EmptyEnemyTilesAndMonsters();

        foreach (var item in rivalContainers) {
            item.switchHighlightState(false);
        }

        if (curEnemies.Count == 0)
            return;

        rivalContainers[curRival].switchHighlightState(true);

		var enemy = curEnemies[curRival];

        DateTime lastLoginTime = DateTime.Now.AddDays(-enemy.lastLoginDays);
        string lastLoginText = Localization.instance.Get("#last_visit") + " " + MyUtil.GetDateFormat(lastLoginTime);

        PlayDays_TF.text = lastLoginText;
        PlayDays_TF.enabled = true;

        SetOpponentName(enemy.user_id);
        Flag_Sprite.spriteName = enemy.GetSpriteByCountry();

        curArmy = new List<MonsterData>();

        // Each displayed monster gets a local real_id counting up from 4050, so the first is 4050
        // and the second is 4051.
        int real_id = 4050;
        foreach (MonsterSaveDataObscured mon in enemy.ArmyMonsterSaveData) {
            MonsterData m = MonsterData.ApplySaveData(mon);
            List<int> skin = SkinDataHelper.GetMonsterSkinFamilies(m.monster_id);
            // Looks for the first active skin in one of the monster's skin families.
            // List<int>.Find returns 0 when nothing matches, so 0 is then passed to GetSkin.
            int skin_id = new List<int>(enemy.skins.active).Find(x => skin.Contains(x));
            m.ApplySkin(SkinDataHelper.GetSkin(skin_id, m.monster_id));
            m.real_id = real_id; real_id++;
            curArmy.Add(m);

            m.Owner = MonsterData.OwnerType.ENEMY;
            // The army place maps to the field as x = -ArmyPlace.x * 99 and y = (5 - ArmyPlace.y)
            // * 73, with z growing as y grows. ArmyPlace (-2, 3) gives (198, 146, 0.2).
            float x = -mon.ArmyPlace.x * 99;
            float y = (5 - mon.ArmyPlace.y) * 73;
            float z = 0.1f * (5 - mon.ArmyPlace.y);

            Vector3 position = new Vector3(x, y, z);
            
            FieldMonster mons = PrefabCreator.CreateFieldMonster(enemyUnitContainer, position, m, mon.ArmyPlace, MonsterData.OwnerType.ENEMY, false);
            mons.gameObject.name = "monster_" + mon.ArmyPlace.x + "_" + mon.ArmyPlace.y;

            mons.ApplyEulerAngles(FieldCreator.ENEMY_ANGLE);
            mons.SetRarityInfoEnabled(true);

            // The matching tile is the one whose column equals ArmyPlace.y and whose row equals
            // -ArmyPlace.x. Monsters without such a tile get no indicators. The inborn flag and
            // its modifier type are passed only when an inborn bonus exists, and GOLD is passed
            // otherwise.
            var _tile = tiles.Find(tl => tl.column == mon.ArmyPlace.y && tl.row == -mon.ArmyPlace.x);
            if (_tile != null) {
                bool isWarlord = mon.monster_id == curEnemies[curRival].warlord_monster_id;
                _tile.SetIndicatorsEnabled(true, m.inbornModificator != null && m.inbornModificator.HasInbornBonus(), m.level, m.level == m.max_level, isWarlord, m.inbornModificator != null && m.inbornModificator.HasInbornBonus() ? m.inbornModificator.modifierType : ModifierType.GOLD, 999.0f);
            }
        }
    }

    /// <summary>
    /// Shows the opponent's name in the title label, then measures the label's width and computes a
    /// position just past the name, FLAG_OFFSET units to its right.
    /// </summary>
    private void SetOpponentName(string opponent_name)
    {
        TeamTitle_TF.text = opponent_name;
        float name_width = NGUIMath.CalculateAbsoluteWidgetBounds(TeamTitle_TF.transform, false).size.x;
        float flag_pos = TeamTitle_TF.transform.localPosition.x + name_width + FLAG_OFFSET;
    }

    /// <summary>
    /// Selects the first rival and runs the normal fight path, including the rage check. Nothing
    /// happens when there are no enemies.
    /// </summary>
    public void fakeFight()
    {
        if (curEnemies.Count > 0) {
            curRival = 0;
            onFightButtonClick();
        }
    }

    /// <summary>
    /// With no rage left, the rage window opens with StartFight as its callback instead of starting
    /// the fight directly.
    /// </summary>
    private void onFightButtonClick()
    {
        if (UserDataStorage.Rage <= 0) {
            // Show rage shop
            EnergyWindow.ShowRageWindow(1, StartFight);
            return;
        }
        StartFight();
    }

    /// <summary>
    /// The battlefield is loaded inside a fade transition, and the energy window is closed first in
    /// case the rage path opened it.
    /// </summary>
    private void StartFight()
    {
        Common.VoidDelegate loadPvPBattlefield = () => {
            WindowManager.HideWindow(EnergyWindow.NAME);
            LoadPvPBattlefield();
        };
        WindowManager.instance.TweenWindowChangeFadeWithDelegate(loadPvPBattlefield, 1.0f);
    }

    /// <summary>
    /// Spends one rage and saves the user before the battle starts. curRival is clamped into 0 to
    /// Count - 1, so 5 becomes 1 with two enemies.
    /// </summary>
    private void LoadPvPBattlefield()
    {
        if (BackToMatchLog && !JalviRo.IsRevenge)
        {
            MatchLogWindow.ResetLastGeneratedOpponent();
        }

        UserDataStorage.Rage--;
        UserDataStorage.SaveUserBeforeLevelStart();

        TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.PVP_FIGHT_PRESSED);
        UserDataStorage.SaveCurrentUserData(null);
        WindowManager.HideWindow(TeamPanelWindow.NAME);

        if (curRival >= curEnemies.Count) {
            curRival = curEnemies.Count - 1;
        }

        if (curRival < 0) {
            curRival = 0;
        }

        // With the server enabled, a PVP fight first reports either a revenge or an attack on the
        // selected enemy. The battle window opens with that enemy in both the online and offline
        // cases. PVE sets FieldController.isPvE and opens the current level of the PVE location.
        if (curState == PvpState.PVP) {
            if (GameSettings.USE_SERVER) {
                if (JalviRo.IsRevenge)
                {
                    QuestHandler.GetSignal(QuestHandler.QuestSignal.RevengePlayed);
                    JalviRo.RevengePlayer();
                }
                else
                {
                    JalviRo.AttackPvpEnemy(curEnemies[curRival]);
                }
            }
            BattlefieldWindow.ShowBattleWindow(curEnemies[curRival]);
        } else if (curState == PvpState.PVE) {
            FieldController.isPvE = true;

            BattlefieldWindow.ShowBattleWindow(currentPVElocation.mapLevels[currentPVElocation.current_level_index]);
        }
    }

    public void Close()
    {
        onCloseButtonClicked();
    }

    /// <summary>
    /// Waiting flags are cleared at once, before the fade. Inside the fade, the first return flag
    /// that is set is cleared and its screen is reopened through the team panel. In every case,
    /// this window and the team panel are then hidden, single-player state is restored and the map
    /// is shown.
    /// </summary>
    private void onCloseButtonClicked()
    {
        Common.VoidDelegate goBackToMainMenu = () => {
            if (BackToMatchLog)
            {
                BackToMatchLog = false;
                TeamPanelWindow.instance.BackToMatchLog();
            }
            else if (BackToTournament)
            {
                BackToTournament = false;
                TeamPanelWindow.instance.BackToTournamentWindow();
            }
			else if (BackToRating)
            {
                BackToRating = false;
                TeamPanelWindow.instance.BackToRatingWindow();
            }
			
			WindowManager.HideWindow(NAME);
			WindowManager.HideWindow(TeamPanelWindow.NAME);
			TeamPanelWindow.instance.currentFightState = TeamPanelWindow.FightState.SINGLEPLAYER;
			WindowManager.ShowWindow(MapWindow.NAME, null, true);
        };

        WaitingForPvPOpponents = false;
        WaitingPvPPlayerByAccountId = false;

        WindowManager.instance.TweenWindowChangeFadeWithDelegate(goBackToMainMenu, 1.0f);
    }

    /// <summary>
    /// Moves the level chooser to the level after the PVE location's current one and reopens it.
    /// The left-arrow method below does the same for the previous level.
    /// </summary>
    private void onRightArrowClicked()
    {
        SoundManager.Play("int_map_slide", false, 1000);
        ChooseLevelWindow.instance.location_info.current_level_index = currentPVElocation.current_level_index + 1;
        ChooseLevelWindow.ShowChooseLevel(ChooseLevelWindow.instance.location_info, false, false, false);
    }

    private void onLeftArrowClicked()
    {
        SoundManager.Play("int_map_slide", false, 1000);
        ChooseLevelWindow.instance.location_info.current_level_index = currentPVElocation.current_level_index - 1;
        ChooseLevelWindow.ShowChooseLevel(ChooseLevelWindow.instance.location_info, false, false, false);
    }

    /// <summary>
    /// Opens the shop on its summon page with an empty callback.
    /// </summary>
    private void onSummonClick()
    {
        Common.VoidDelegate showShopWindow = () => {
        };

        ShopWindow.ShowShop(ShopWindow.State.SUMMON, showShopWindow);
    }

    /// <summary>
    /// Switches the team panel to the army view inside a fade.
    /// </summary>
    private void onArmyClick()
    {
        Common.VoidDelegate showTeamPanel = () => {
            TeamPanelWindow.instance.SwitchToArmy(true);
        };

        WindowManager.instance.TweenWindowChangeFadeWithDelegate(showTeamPanel, 1.0f);
    }

    /// <summary>
    /// Disabling blocks every button through ButtonListener, then re-allows the invite window's
    /// exception buttons and the tutorial OK button when it exists. Enabling just unblocks all
    /// buttons. In both cases this window's buttons and the team panel's buttons follow the same
    /// setting.
    /// </summary>
    private void SetAllButtonsClickEnabled(bool click_enabled)
    {
        if (!click_enabled) {
            List<GameObject> exceptObjects = InviteOpponentWindow.instance.ExceptionButtonsForDisable();
            Transform tutorialTransform = transform.Find("TutorialContainer/Tutorial800/Anchor/Objects/OkButton");

            if (tutorialTransform != null) {
                exceptObjects.Add(tutorialTransform.gameObject);
            }

            ButtonListener.SetAllButtonsInteractive(click_enabled);
            ButtonListener.AddExceptionButton(exceptObjects);
        } else {
            ButtonListener.SetAllButtonsInteractive(click_enabled);
        }
        SetThisButtonsClickEnabled(click_enabled);

        TeamPanelWindow.instance.SetThisButtonsClickEnabled(click_enabled);
    }

    /// <summary>
    /// Covers the six buttons that this window owns.
    /// </summary>
    private void SetThisButtonsClickEnabled(bool click_enabled)
    {
        FightButton.GetComponent<ButtonListener>().SetClickEnabled(click_enabled);
        closeButton.GetComponent<ButtonListener>().SetClickEnabled(click_enabled);
        SummonButton.GetComponent<ButtonListener>().SetClickEnabled(click_enabled);
        ArmyButton.GetComponent<ButtonListener>().SetClickEnabled(click_enabled);

        SkipButton.GetComponent<ButtonListener>().SetClickEnabled(click_enabled);
        SkipBackButton.GetComponent<ButtonListener>().SetClickEnabled(click_enabled);
    }
}
