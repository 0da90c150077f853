/*
 * Drives one row of a trials list. The public setCurState(data, place) classifies the trial as
 * locked by the player's level, complete by its repeat count, or open. It then fills the labels,
 * wires the buttons and calls the private setCurState to show only the matching container. Child
 * widgets are found by path under the row's transform on first access and cached. In the open
 * state the row builds a trial contract from the first level of the trial's location. The fight
 * and army handlers rebuild that contract before using it, while the plain button opens the level
 * chooser. RescaleToWidth lays the row out for a width whatever the state.
 */
using System;
using UnityEngine;

public class TrialElement : MonoBehaviourExt
{
	/// <summary>
	/// Each state has one child container ("Complete", "Locked", "Open") that the private
	/// setCurState switches on.
	/// </summary>
	public enum TrialsState
	{
		COMPLETE,
		LOCKED,
		OPEN
	}
	
	TrialsState curState;
	/// <summary>
	/// One-based: setCurState stores place + 1, so the first row has position 1.
	/// </summary>
	public int curPosition;
	TrialeData curData;
	/// <summary>
	/// Built only on the open path of setCurState; OnArmyClick and OnFightClick rebuild it from
	/// curLevInfo before use.
	/// </summary>
	public ContractHandler.ContractVO curContract;

	LevelInfoData curLevInfo;
	/// <summary>
	/// First level of the trial's location, or the trial's own level when that lookup returns null;
	/// completion counts are read from it and battles start on it.
	/// </summary>
	MapLevelDataObscured firstMapLevel;

	private UISprite __background;
	/// <summary>
	/// The row must have a "Background" child, otherwise Find returns null and the GetComponent
	/// call throws; the other non-button getters follow the same rule.
	/// </summary>
	private UISprite _background {
		get {
			if (__background == null) {
				Transform trans = transform.Find ("Background");
				__background = trans.GetComponent<UISprite> ();
			}
			return __background;
		}
	}

	UIPanel _panelItem;
	UIPanel panelItem { 
		get {
			if (_panelItem == null) {
				_panelItem = transform.GetComponent<UIPanel>();
			}
			return _panelItem;
		}
	}

	UISlicedSprite _frame;
	UISlicedSprite frame { 
		get {
			if (_frame == null) {
				Transform trans = transform.Find ("Frame");
				_frame = trans.GetComponent<UISlicedSprite>();
			}
			return _frame;
		}
	}

	private GameObject __button;
	/// <summary>
	/// Unlike the other getters, the three button getters return null when the child is absent;
	/// setCurState uses that to choose between the fight/army layout and the single-button layout.
	/// </summary>
	GameObject _button {
		get {
			if (__button == null){
				Transform btn_trans = transform.Find ("Open/Button");
				if (btn_trans != null){
					__button = btn_trans.gameObject;
				}
			}
			return __button;
		}
	}

	private GameObject __Armybutton;
	GameObject _Armybutton {
		get {
			if (__Armybutton == null){
				Transform btn_trans = transform.Find ("Open/ArmyButton");
				if (btn_trans != null){
					__Armybutton = btn_trans.gameObject;
				}
			}
			return __Armybutton;
		}
	}

	private GameObject __Fightbutton;
	GameObject _Fightbutton {
		get {
			if (__Fightbutton == null){
				Transform btn_trans = transform.Find ("Open/FightButton");
				if (btn_trans != null){
					__Fightbutton = btn_trans.gameObject;
				}
			}
			return __Fightbutton;
		}
	}

	
	private UILabel __timesString;
	private UILabel _timesString {
		get {
			if (__timesString == null) {
				Transform trans = transform.Find ("Open/Times_TF");
				__timesString = trans.GetComponent<UILabel> ();
			}
			return __timesString;
		}
	}
	
	UILabel _playButtonTF;
	/// <summary>
	/// Looked up under the fight button, so it can only be read where _Fightbutton is non-null, as
	/// setCurState does.
	/// </summary>
	UILabel playButtonTF
	{
		get {
			if(_playButtonTF == null)
			{
				Transform tf = _Fightbutton.transform.Find("Label");
				_playButtonTF = tf.GetComponent<UILabel>();
			}
			return _playButtonTF;
		}
	}
	
	private Transform __center;
	private Transform _center {
		get {
			if (__center == null) {
				__center = transform.Find ("Center");
			}
			return __center;
		}
	}
	
	UILabel _rule_desc_tf;
	UILabel rule_desc_tf {
		get {
			if (_rule_desc_tf == null) {
				Transform tf = transform.Find ("Center/Rule_descr_TF");
				_rule_desc_tf = tf.GetComponent<UILabel> ();
			}
			return _rule_desc_tf;
		}
	}	

	GameObject _OpenContainer;
	GameObject OpenContainer {
		get {
			if (_OpenContainer == null) {
				Transform tf = transform.Find ("Open");
				_OpenContainer = tf.gameObject;
			}
			return _OpenContainer;
		}
	}

	GameObject _LockedContainer;
	GameObject LockedContainer {
		get {
			if (_LockedContainer == null) {
				Transform tf = transform.Find ("Locked");
				_LockedContainer = tf.gameObject;
			}
			return _LockedContainer;
		}
	}

	UILabel _Locked_TF;
	UILabel Locked_TF {
		get {
			if (_Locked_TF == null) {
				Transform tf = transform.Find ("Locked/Locked_TF");
				_Locked_TF = tf.GetComponent<UILabel> ();
			}
			return _Locked_TF;
		}
	}

	GameObject _CompleteContainer;
	GameObject CompleteContainer {
		get {
			if (_CompleteContainer == null) {
				Transform tf = transform.Find ("Complete");
				_CompleteContainer = tf.gameObject;
			}
			return _CompleteContainer;
		}
	}
	
	/// <summary>
	/// Maps a one-based row position 1..7 to the player level that row needs; any other value, such
	/// as 0 or 8, falls through and needs level 1.
	/// </summary>
	public static int getCurrentPlaceUnlock(int curPlace){
		int curPlaceUnlock = 1;
		switch (curPlace) {
		case 1:
				curPlaceUnlock = Constants.trials_unlock_position_1;
			break;
		case 2:
				curPlaceUnlock = Constants.trials_unlock_position_2;
			break;
		case 3:
				curPlaceUnlock = Constants.trials_unlock_position_3;
			break;
		case 4:
				curPlaceUnlock = Constants.trials_unlock_position_4;
			break;
		case 5:
				curPlaceUnlock = Constants.trials_unlock_position_5;
			break;
		case 6:
				curPlaceUnlock = Constants.trials_unlock_position_6;
			break;
		case 7:
				curPlaceUnlock = Constants.trials_unlock_position_7;
			break;
		}
		return curPlaceUnlock;
	}
	
	/// <summary>
	/// Locked is checked first, so the repeat count is never read for locked rows; the rule text is
	/// filled in every state.
	/// </summary>
	public void setCurState (TrialeData dataToSet, int place){
		curData = dataToSet;
		curPosition = place+1;
		string color = String.Empty;
		int curPlaceUnlock = getCurrentPlaceUnlock(curPosition);
		// Example: if position 3 needs level 10 and the player is level 9, the row locks, the
		// label shows 10 in place of %val% and the whole panel is drawn at half alpha.
		if(UserDataStorage.Level < curPlaceUnlock){
			curState = TrialsState.LOCKED;
			Locked_TF.text = Localization.instance.Get("#trial_item_locked_by_rank").Replace("%val%", curPlaceUnlock+string.Empty);
			panelItem.alpha = 0.5f;
		}else{
			int times_repeat = 0;
			// The null fallback keeps the rest of this method running on the trial level itself,
			// after logging the missing location start.
			firstMapLevel = MapLevelDataObscured.GetFirstLevelOfLocation(curData.level);
			if (firstMapLevel == null){
				Debug.LogError("There is no first level at location" + curData.level.location_id);
				firstMapLevel = curData.level;
			}
			// times_repeat stays 0 when the first level has never been completed.
			if(UserDataStorage.LevelCompleted(firstMapLevel)){
				MapLevelDataObscured completedLevel = UserDataStorage.GetCompletedLevel(firstMapLevel);
				times_repeat = completedLevel.normal_completed_times;
			}
			// Example: with curData.times 3, three normal completions make the row complete, while
			// two leave it open.
			if(times_repeat >= curData.times){
				curState = TrialsState.COMPLETE;
			}else{
				curState = TrialsState.OPEN;
                curLevInfo = LevelInfoDataHelper.GetLevelInfoData(firstMapLevel);
				curContract = ContractHandler.instance.initTrialContracts(curLevInfo);
				
				string timesString = Localization.instance.Get("#trial_item_times").Replace("%val1%", times_repeat+string.Empty);
				// A times value of 999 shows the unlimited text; otherwise, with times 5 and two
				// completions, %val1% becomes 2 and %val2% becomes 5.
				_timesString.text = curData.times == 999 ? Localization.instance.Get("#trial_item_times_unlime") : timesString.Replace("%val2%", curData.times+string.Empty);
				if (_Fightbutton != null && _Armybutton != null){
					ButtonEventListener.AddFunctionToButton(_Fightbutton, OnFightClick);
					ButtonEventListener.AddFunctionToButton(_Armybutton, OnArmyClick);
					// Exactly one of these is visible: the fight button when the contract is
					// possible, the army button when it is not.
					_Armybutton.SetActive(!curContract.isPossible);
					_Fightbutton.SetActive(curContract.isPossible);
					if (_button != null) { _button.SetActive (false); }
					int energyCost = ChooseLevelWindow.getCurrentEnergyCostByLevel(curLevInfo);
					// A cost below 1 shows the localized fight text; a cost of 6 shows "6[energy]
					// ".
					playButtonTF.text = energyCost < 1 ? Localization.instance.Get("#trials_fight") : energyCost + "[energy]  ";

					// Set only on this layout, so the rule-text recoloring below can happen only
					// here.
					color = Localization.instance.Get("#trials_bad_contract_color");
				} else if (_button != null) {
					ButtonEventListener.AddFunctionToButton(_button, OnButtonClick);
				}
			}
		}
		int modul;
		// A numeric modulation is shown as the parsed integer ("05" becomes "5"); any other value
		// is treated as a rarity name and localized through "#trial_" plus formatRarity.
		bool isModIsNumeric = int.TryParse (curData.ruleModulation, out modul);
		string ruleModul = isModIsNumeric ? modul+string.Empty : Localization.instance.Get("#trial_"+ContractHandler.formatRarity(curData.ruleModulation));
		// The key comes from the lowercased enum name of rulesType.
		string ruleDescr = "#trial_"+ curData.rulesType.ToString().ToLower();
		ruleDescr = Localization.instance.Get(ruleDescr).Replace("%val%", ruleModul).Replace("%count%", curData.ruleModulationCount+string.Empty);
		// Because color is non-empty only on the fight/army path, the && stops before curContract
		// is read on the locked, complete and single-button paths. When the contract is
		// impossible, existing color tags are stripped and the localized color is prefixed.
		if (!String.IsNullOrEmpty(color) && !curContract.isPossible) {
			ruleDescr = MyUtil.DelAllColorsFromString(ruleDescr);
			ruleDescr = color + ruleDescr;
		}
		rule_desc_tf.text = ruleDescr;

		setCurState();
	}

	/// <summary>
	/// Hides all three containers before showing the one for curState; "Center" stays visible
	/// except when locked.
	/// </summary>
	private void setCurState() {
		OpenContainer.SetActive (false);
		LockedContainer.SetActive (false);
		CompleteContainer.SetActive (false);
		_center.gameObject.SetActive (true);
		switch (curState) {
		case TrialsState.COMPLETE:
			CompleteContainer.SetActive (true);
			break;
		case TrialsState.LOCKED:
			LockedContainer.SetActive (true);
			_center.gameObject.SetActive (false);
			break;
		case TrialsState.OPEN:
			OpenContainer.SetActive (true);
			break;
		}
	}

	/// <summary>
	/// Example: width 400 sets the frame x-scale to 400 and the background to 375, moves the three
	/// containers to x 385 and moves the centre to x 200.
	/// </summary>
	public void RescaleToWidth(float width) {
		float frameScale = frame.transform.localScale.x / width;
		frame.transform.localScale = new Vector3 (width, frame.transform.localScale.y, frame.transform.localScale.z);
		_background.transform.localScale = new Vector3 (width - 25f, _background.transform.localScale.y, _background.transform.localScale.z);

		OpenContainer.transform.localPosition = new Vector3 (width - 15f, OpenContainer.transform.localPosition.y, OpenContainer.transform.localPosition.z);
		LockedContainer.transform.localPosition = new Vector3 (width - 15f, LockedContainer.transform.localPosition.y, LockedContainer.transform.localPosition.z);
		CompleteContainer.transform.localPosition = new Vector3 (width - 15f, CompleteContainer.transform.localPosition.y, CompleteContainer.transform.localPosition.z);
		if (_center != null){
			_center.localPosition = new Vector3 (width / 2, _center.localPosition.y, _center.localPosition.z);
		}
	}

	/// <summary>
	/// Runs inside the fade: hides every window and shows the team panel. The contract and army
	/// view are set up only if the backpack window is not already shown.
	/// </summary>
	void OnArmyClick () {
		Common.VoidDelegate action = delegate () {
			WindowManager.HideAllWindows("", true, false);
			WindowManager.ShowWindow (TeamPanelWindow.NAME, null, false, false, false, "");
			if (!BackPackWindow.IsInstantiatedAndShown()) {
				curContract = ContractHandler.instance.initTrialContracts(curLevInfo);
				TeamPanelWindow.instance.CurrentContract.InitTeamPanelContract(curContract, ContractDescription.ContractDificulty.BRONSE);
				TeamPanelWindow.instance.SwitchToArmy(true, null, TeamPanelWindow.CameFrom.TRIALS);
				BackPackWindow.instance.currentState = BackPackWindow.State.ARMY_VIEW;
			}
			return;
		};
		WindowManager.instance.TweenWindowChangeFadeWithDelegate(action);
	}

	/// <summary>
	/// Example: a cost of 6 with 4 energy opens the energy window asking for 2. Otherwise it clears
	/// the elite and rainbow chances, rebuilds the contract, pays the cost and starts the battle on
	/// firstMapLevel inside the fade.
	/// </summary>
	void OnFightClick () {
		int energy_cost = ChooseLevelWindow.getCurrentEnergyCostByLevel(curLevInfo);
		if(energy_cost > UserDataStorage.Energy){
			EnergyWindow.ShowEnergyWindow((int)(energy_cost - UserDataStorage.Energy));
		}else{
			BattlefieldWindow.instance.SetEliteChance(false);
			BattlefieldWindow.instance.SetRainbowChance(false);
			curContract = ContractHandler.instance.initTrialContracts(curLevInfo);
						
			// Clamping a negative cost to 0 keeps the subtraction below from adding energy.
			if(energy_cost < 0){
				energy_cost = 0;
			}
			UserDataStorage.Energy -=energy_cost;
			FieldController.SetAutoCompeteLevel(false, true);
			Common.VoidDelegate action = delegate () {
				MapManager.StartBattleOnLevel(firstMapLevel);
				return;
			};
			WindowManager.instance.TweenWindowChangeFadeWithDelegate(action);
		}
	}
	/// <summary>
	/// Uses curData.level, not firstMapLevel, and converts its one-based ids to zero-based indexes:
	/// location_id 3 and level_id 2 give locationIndex 2 and levelIndex 1.
	/// </summary>
	void OnButtonClick(){
		Common.VoidDelegate action = delegate () {
			MapLevelDataObscured nextLevel = curData.level;
			if(nextLevel == null) {
				return;
			}
			//sectorIndex and levelIndex are actually zero-based index. That's why we should redo it!
			// Also, this is just not obligatory, because We always go to EventSector, that is equal to 0!!
			MapManager.instance.setNewSectorState(SectorTypeEnum.EventSector);

			int sectorIndex = 0;
			int locationIndex = (int)nextLevel.location_id - 1;
			int levelIndex = (int)nextLevel.level_id - 1;

			// Only the sector and location indexes are bounds-checked here; levelIndex is stored
			// as computed.
			if(sectorIndex >= MapManager.instance.Sectors.Count || MapManager.instance.Sectors[sectorIndex].Locations.Count <= locationIndex) {
				Debug.LogWarning("level or sector index is out of range" + nextLevel.ToString());
				return;
			}
			MapManager.instance.JumpToSector(sectorIndex);
			LocationData location = nextLevel.GetThisLocation();
			if (location != null) {
				location.current_level_index = levelIndex;
				UserDataStorage.currentLocation = location;
				// The trials window is hidden only when the location resolves, so a failed lookup
				// leaves the player on the trials list.
				WindowManager.HideWindow(TrialsWindow.NAME);
				ChooseLevelWindow.ShowChooseLevel(location, false, false, false); 
			}
			else {
				Debug.LogWarning("cur level not exist!" +nextLevel.ToString());
			}
		};
		WindowManager.instance.TweenWindowChangeFadeWithDelegate(action);
	}
}
