/*
 * Shows a scrollable strip of unit slots, so that the monster in MonsterCompareWindow can be
 * compared with the backpack, the current army or the PvP enemy army. Each Init*Units method
 * builds a list of the other monsters and hands it to InitMonsters. InitMonsters sorts the list,
 * keeps it in curMonsters and fills a fixed pool of places laid out in columns. While the strip is
 * dragged, the Drag_Zoom callbacks call RecountMove. It moves whole columns from one end of the
 * pool to the other and refills them from curMonsters, with columnShift counting how many columns
 * have scrolled past.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Holoville.HOTween;

public class MonsterCompareController : MonoBehaviourExt {
	private const float ITEM_WIDTH = 100f;	//pixels
	private const float ITEM_HEIGHT = 71f;
	//comparecontroller states
	public enum CompareControllerState {
		ARMY = 0,
		SQUAD,
		ENEMY
	}
	/// <summary>
	/// Set by each Init*Units method; the army button loads backpack units and sets SQUAD, while
	/// the squad button loads the current army and sets ARMY.
	/// </summary>
	public CompareControllerState curState;
	//cach
	private UISprite _Top_BG;
	/// <summary>
	/// Each cached property looks up its child once and reuses it, and looks it up again only when
	/// the cached reference compares equal to null.
	/// </summary>
	private UISprite Top_BG {
		get {
			if (_Top_BG == null)
				_Top_BG = transform.Find("podlozha_top").GetComponent<UISprite>();
			return _Top_BG;
		}
	}
	private UISprite _Bot_BG;
	private UISprite Bot_BG {
		get {
			if (_Bot_BG == null)
				_Bot_BG = transform.Find("podlozha_bottom").GetComponent<UISprite>();
			return _Bot_BG;
		}
	}
	private Transform _Descr;
	private Transform Descr {
		get {
			if (_Descr == null)
				_Descr = transform.Find("Descr");
			return _Descr;
		}
	}
	private UILabel _DescrLabel;
	private UILabel DescrLabel {
		get {
			if (_DescrLabel == null)
				_DescrLabel = transform.Find("Descr/Descr_Label").GetComponent<UILabel>();
			return _DescrLabel;
		}
	}
	private GameObject _CloseButton;
	private GameObject CloseButton {
		get {
			if (_CloseButton == null)
				_CloseButton = transform.Find("Button_Close").gameObject;
			return _CloseButton;
		}
	}
	private GameObject _ArmyButton;
	private GameObject ArmyButton {
		get {
			if (_ArmyButton == null)
				_ArmyButton = transform.Find("ArmyButton").gameObject;
			return _ArmyButton;
		}
	}
    private GameObject _EnemyButton;
    private GameObject EnemyButton {
        get {
            if (_EnemyButton == null) {
                _EnemyButton = transform.Find("EnemyButton").gameObject;
            }
            return _EnemyButton;
        }
    }
	private GameObject _SquadButton;
	private GameObject SquadButton {
		get {
			if (_SquadButton == null)
				_SquadButton = transform.Find("SquadButton").gameObject;
			return _SquadButton;
		}
	}
	private Transform _UnitController;
	private Transform UnitController {
		get {
			if (_UnitController == null)
				_UnitController = transform.Find("UnitController");
			return _UnitController;
		}
	}
	private Transform _UnitBG;
	private Transform UnitBG {
		get {
			if (_UnitBG == null)
				_UnitBG = transform.Find("UnitController/UnitContainer/UnitBG");
			return _UnitBG;
		}
	}
	private Transform _UnitContainer;
	private Transform UnitContainer {
		get {
			if (_UnitContainer == null)
				_UnitContainer = transform.Find("UnitController/UnitContainer");
			return _UnitContainer;
		}
	}
	Drag_Zoom _Slider;
	/// <summary>
	/// On first access this also registers the drag callbacks, so the slider can only trigger
	/// RecountMove after something has read this property.
	/// </summary>
	Drag_Zoom Slider {
		get {
			if (_Slider == null) {
				_Slider = UnitController.GetComponent<Drag_Zoom>();
				Common.VoidDelegate rightDrag = delegate {
					RecountMove(true);
				};
				Common.VoidDelegate leftDrag = delegate {
					RecountMove(false);
				};
				//initialize delegates for limits
				_Slider.InitDelegates(rightDrag, leftDrag);
			}
			return _Slider;
		}
	}

	#region MonoBehaviourExt implementation
	void Start() {
		ButtonEventListener.AddFunctionToButton(CloseButton, OnCloseClicked);
		ButtonEventListener.AddFunctionToButton(ArmyButton, OnArmyButtonClicked);
		ButtonEventListener.AddFunctionToButton(SquadButton, OnSquadButtonClicked);
        ButtonEventListener.AddFunctionToButton(EnemyButton, OnEnemyButtonClicked);
		DescrLabel.text = Localization.instance.Get ("#tap_to_compare");
	}
	#endregion
	/// <summary>
	/// Each button loads the list of the monster currently open in MonsterCompareWindow.
	/// </summary>
	void OnArmyButtonClicked() {
		InitBackPackUnits(MonsterCompareWindow.instance.oldMon);
	}
	void OnSquadButtonClicked() {
		InitArmyUnits(MonsterCompareWindow.instance.oldMon);
	}
    void OnEnemyButtonClicked() {
        InitEnemyUnits(MonsterCompareWindow.instance.oldMon);
    }
	void OnCloseClicked() {
		MonsterCompareWindow.SetMenuState();
	}
	int MinColumnsNum = 0;
	float _width;
	/// <summary>
	/// Lays out the panel around the given width. The pool gets one column more than fits; for
	/// example, width 750 gives CeilToInt(7.5) + 1 = 9 columns. InitMonsters reads a MinColumnsNum
	/// of 0 as "not yet sized".
	/// </summary>
	public void ResizeToWidth(float width) {
		Top_BG.transform.localScale = new Vector3(width + 22, Top_BG.transform.localScale.y, Top_BG.transform.localScale.z);
		Bot_BG.transform.localScale = new Vector3(width + 20, Bot_BG.transform.localScale.y, Bot_BG.transform.localScale.z);
		Descr.localPosition = new Vector3(-width / 2 + 160, Descr.localPosition.y, Descr.localPosition.z);
		CloseButton.transform.localPosition = new Vector3(width / 2 - 55, CloseButton.transform.localPosition.y, CloseButton.transform.localPosition.z);
		//move unit container to the left of a panel
		MinColumnsNum = Mathf.CeilToInt(width / ITEM_WIDTH) + 1;
		UnitController.localPosition = new Vector3(-width / 2 + 50, UnitController.localPosition.y, UnitController.localPosition.z);
		Slider.rightDragLimit = 0f;
		_width = width;
	}

    /// <summary>
    /// In PvP the enemy button replaces the army button; the two are never visible together.
    /// </summary>
    public void SetPvPState(bool isPvP) {
        ArmyButton.SetActive(!isPvP);
        EnemyButton.SetActive(isPvP);
    }

	/// <summary>
	/// Backpack mode: disables its own button and enables the other two. It removes the compared
	/// monster from the backpack stacks and, when the evolve window is open, adds that window's
	/// monsters, then refills the strip and tweens it back to the start.
	/// </summary>
	public void InitBackPackUnits(MonsterData shownMonster) {
		curState = CompareControllerState.SQUAD;
		SquadButton.GetComponent<UIImageButton>().isEnabled = true;
		ArmyButton.GetComponent<UIImageButton>().isEnabled = false;
        EnemyButton.GetComponent<UIImageButton>().isEnabled = true;
		List<HeapedMonsterData> monsters;
		//remove upgraded hero if open chest window is shown
		if (PremiumChestUnlockWindow.IsInstantiatedAndShown()) {
			// Makes sure that at most one backpack stack is dropped when the chest window is open.
			bool removed = false;
			// A stack is dropped when it is the first one whose monster_id equals the shown
			// monster's, whose Exp is 0 and which matches a MONSTER reward collected in the chest
			// window.
			monsters = UserDataStorage.BackPackMonsters.FindAll(
				delegate(HeapedMonsterData obj) {
					if (!removed && PremiumChestUnlockWindow.instance.collectedRewards.Find(
					delegate(LevelReward lr) {
						return  lr.Type == LevelReward.RewardType.MONSTER 
								&& lr.item_reward_id == shownMonster.monster_id 
								&& lr.item_reward_id == obj.data.monster_id
								&& obj.data.Exp == 0;
					}) != null) {
						removed = true;
						return false;
					} 
					return true;
			});
		}
		else {
			// Otherwise every stack that holds the shown monster's real_id is excluded.
			monsters = UserDataStorage.BackPackMonsters.FindAll(obj => !obj.realIds.Contains(shownMonster.real_id));
		}
		//add monsters in evolve window
		if (EvolveWindow.IsInstantiatedAndShown()) {
			// Each evolve-window monster becomes a one-element stack so that it fits the same list
			// type.
			monsters.AddRange(
				EvolveWindow.instance.MonstersInEvolve
				.FindAll(obj => obj.real_id != shownMonster.real_id)
				.ConvertAll<HeapedMonsterData>(mon => new HeapedMonsterData() {
					data = mon,
					realIds = new List<int>() {mon.real_id}
			}));
		}
		InitMonsters(monsters);
        Slider.TweenToPosition(0f, 0f, EaseType.EaseInCubic);
	}
	/// <summary>
	/// Army mode: uses the current army without the compared monster; an empty result falls back to
	/// the army kept in the backpack controller.
	/// </summary>
	public void InitArmyUnits(MonsterData shownMonster) {
		curState = CompareControllerState.ARMY;
		SquadButton.GetComponent<UIImageButton>().isEnabled = false;
		ArmyButton.GetComponent<UIImageButton>().isEnabled = true;
        EnemyButton.GetComponent<UIImageButton>().isEnabled = true;
		//if shown is in squad - get it from squad
		//but if shown in army - get others, if empty - get army from backpack
		List<HeapedMonsterData> monsters = UserDataStorage.GetCurrentArmy().
			FindAll(obj => obj.real_id != shownMonster.real_id).
			ConvertAll<HeapedMonsterData>(mon => new HeapedMonsterData() {
				data = mon, 
				realIds = new List<int>() {mon.real_id}
			});
		if (monsters.Count == 0) {
			monsters = BackpackUnitsController.instance.armyInBackpack.
				FindAll(obj => obj.real_id != shownMonster.real_id).
				ConvertAll<HeapedMonsterData>(mon => new HeapedMonsterData() {
					data = mon, 
					realIds = new List<int>() {mon.real_id}
			});
		}
		InitMonsters(monsters);
        Slider.TweenToPosition(0f, 0f, EaseType.EaseInCubic);
	}
    /// <summary>
    /// Enemy mode: uses the PvP window's current army without the compared monster.
    /// </summary>
    public void InitEnemyUnits(MonsterData shownMonster) {
        curState = CompareControllerState.ENEMY;
        SquadButton.GetComponent<UIImageButton>().isEnabled = true;
        ArmyButton.GetComponent<UIImageButton>().isEnabled = true;
        EnemyButton.GetComponent<UIImageButton>().isEnabled = false;
        List<HeapedMonsterData> monsters = PvPWindow.instance.curArmy.
            FindAll(obj => obj.real_id != shownMonster.real_id).
            ConvertAll<HeapedMonsterData>(mon => new HeapedMonsterData() {
                data = mon,
                realIds = new List<int>() {mon.real_id}
        });
        InitMonsters(monsters);
        Slider.TweenToPosition(0f, 0f, EaseType.EaseInCubic);
    }
	/// <summary>
	/// Creates MinColumnsNum column objects spaced ITEM_WIDTH apart, each with ITEMS_IN_COLUMN
	/// places stacked from the top down, and appends them to places in column-major order.
	/// </summary>
	private void InitPlaces() {
		for (int i = 0; i < MinColumnsNum; i++) {
			Transform column = new GameObject("Column_" + (i + 1)).transform;
			column.parent = UnitContainer;
			column.localPosition = new Vector3(ITEM_WIDTH * i, 0f, 0f);
			column.localScale = new Vector3(1f, 1f, 1f);
			for (int j = 0; j < Constants.ITEMS_IN_COLUMN; j++) {
				GameObject next = PrefabCreator.CreateUnitBackpackPlace(column,
					new Vector3(0f, (Constants.ITEMS_IN_COLUMN - j - 1) * ITEM_HEIGHT, -1f), "Place_" + i + "_" + j, i + j);
				UnitPlace place = next.GetComponent<UnitPlace>();
				places.Add(place);
			}
		}
	}
	/// <summary>
	/// The hint label stays visible only while TutorialListener.TutorialShown returns false for
	/// these arguments.
	/// </summary>
	public void FireShown() {
		DescrLabel.enabled = !TutorialListener.TutorialShown(313, 1);
	}
    public MonsterData.Class highlightClass;
	List<UnitPlace> places;
	List<HeapedMonsterData> curMonsters;
	int requiredColumns;
	/// <summary>
	/// Resets the scroll before refilling, because RecountMove may have rotated the pool and
	/// renumbered columnShift.
	/// </summary>
	void InitMonsters(List<HeapedMonsterData> monsters) {
		// Sizes the panel to the right screen position if ResizeToWidth has not run yet.
		if (MinColumnsNum == 0) {
			ResizeToWidth(Initializer.instance.RightScreenPos());
		}
		monsters.Sort(NUserData.SortInBackpack);
		//remember
		curMonsters = monsters;
		if (places == null)
			places = new List<UnitPlace>();
		//move units for themselfs
		requiredColumns = Mathf.CeilToInt((float)monsters.Count / (float)Constants.ITEMS_IN_COLUMN);
		// Move back to the start before new limits are set; columnShift and the column positions
		// are reset here too.
		Slider.Move_ByX(0f);
		// Column positions are rebuilt from the current pool order, so a rotated pool is laid out
		// from the left edge again.
		columnShift = 0;
		// Steps through the pool one column at a time; places[i] is the first place of each
		// column.
		for (int i = 0; i < places.Count; i += Constants.ITEMS_IN_COLUMN) {
			places[i].transform.parent.localPosition = new Vector3(ITEM_WIDTH * (i / Constants.ITEMS_IN_COLUMN), 0f, 0f);
		}
		// If the list fits in the pool, dragging left is disabled. Otherwise the limit is the
		// overflow; for example, width 800 and 12 columns give 800 - 1200 = -400.
		if (requiredColumns < MinColumnsNum) {
			//move units to the right edge of width
			requiredColumns = MinColumnsNum;
			Slider.leftDragLimit = 0f;
		}
		else {
			//move units to the left edge of width
			Slider.leftDragLimit = _width - requiredColumns * ITEM_WIDTH;
		}
		// The pool is built only once; later calls reuse and refill the same places.
		if (places.Count == 0) {
			InitPlaces();
		}

		// The first monsters fill the pool in sorted order, and the leftover places are emptied.
		for (int i = 0; i < places.Count && i < monsters.Count; i++) {
            places[i].InitUnitPlace(monsters[i].data, i, monsters[i].realIds, false, monsters[i].data.monster_class == highlightClass, Color.yellow, Color.yellow);
		}
		for (int i = monsters.Count; i < places.Count; i++) {
			places[i].initEmtyPlace(i);
		}
        // The background spans the visible width plus the scrollable overflow, plus a margin of
        // 20.
        UnitBG.localScale = new Vector3(-Slider.leftDragLimit + _width + 20, UnitBG.localScale.y, UnitBG.localScale.z);
	}

	/// <summary>
	/// Number of columns scrolled out past the left end; a place's index within the pool plus
	/// columnShift times ITEMS_IN_COLUMN gives its index in curMonsters.
	/// </summary>
	public int columnShift;
	/// <summary>
	/// With true, the pool's last column is moved to the front and gets the previous page of
	/// monsters, but only after a scroll and only when the first column has moved right past the
	/// origin. With false, the first column is moved to the end and gets the next monsters, but
	/// only while unshown columns remain and the last column has come within half an item of the
	/// right screen edge.
	/// </summary>
	public void RecountMove(bool toRightMove) {
		// The width of the whole pool; moving a column by this amount places it just beyond the
		// opposite end.
		float step = places.Count / Constants.ITEMS_IN_COLUMN * ITEM_WIDTH;
		bool suc = false;
		//to the left
		if (toRightMove && columnShift > 0) {
			// The check uses world position, so the result depends on where the slider has moved
			// the container.
			if (places[0].transform.parent.position.x - ITEM_WIDTH / 2 > 0) {
				//shift columns
				List<UnitPlace> newPlaces = new List<UnitPlace>();
				//take last 5
				for (int i = places.Count - Constants.ITEMS_IN_COLUMN; i < places.Count; i++) {
					newPlaces.Add(places[i]);
					// For example, with columnShift 2 the moved column takes the indexes that
					// start at 1 * ITEMS_IN_COLUMN, the column that sits just before the one now
					// shown first.
					int curId = (columnShift - 1) * Constants.ITEMS_IN_COLUMN + i - (places.Count - Constants.ITEMS_IN_COLUMN);
					if (curId < curMonsters.Count) {
                        places[i].InitUnitPlace(curMonsters[curId].data, curId, curMonsters[curId].realIds, false, curMonsters[curId].data.monster_class == highlightClass, Color.yellow, Color.yellow);
					} else {
						places[i].initEmtyPlace (curId);
					}
				}
				// The rest of the pool follows the moved column in its old order.
				for (int i = 0; i < places.Count - Constants.ITEMS_IN_COLUMN; i++) {
					newPlaces.Add(places[i]);
				}
				//change columns
				places = newPlaces;
				places[0].transform.parent.localPosition -= new Vector3(step, 0f, 0f);
				columnShift--;
				places[0].transform.parent.name = "UnitsColumn_" + (columnShift + 1);
				suc = true;
			}
		}
		//to the right
		if (!toRightMove && requiredColumns * Constants.ITEMS_IN_COLUMN > places.Count + columnShift * Constants.ITEMS_IN_COLUMN) {
			if (places[places.Count - 1].transform.parent.position.x < Initializer.instance.RightScreenPos() - ITEM_WIDTH / 2) {
				//shift columns
				List<UnitPlace> newPlaces = new List<UnitPlace>();
				//skip first 5
				for (int i = Constants.ITEMS_IN_COLUMN; i < places.Count; i++) {
					newPlaces.Add(places[i]);
				}
				//add first 5
				for (int i = 0; i < Constants.ITEMS_IN_COLUMN; i++) {
					newPlaces.Add(places[i]);
					// The moved column takes the indexes right after the last shown place; past
					// the end of the list it shows empty places.
					int curId = columnShift * Constants.ITEMS_IN_COLUMN + places.Count + i;
					if (curId < curMonsters.Count) {
                        places[i].InitUnitPlace(curMonsters[curId].data, curId, curMonsters[curId].realIds, false, curMonsters[curId].data.monster_class == highlightClass, Color.yellow, Color.yellow);
					} else {
						places[i].initEmtyPlace (curId);
					}
				}
				//change columns
				places = newPlaces;
				// Moves the recycled column from the front of the pool to its end.
				places[places.Count - 1].transform.parent.localPosition += new Vector3(step, 0f, 0f);
				columnShift++;
				places[places.Count - 1].transform.parent.name = "UnitsColumn_" + (places.Count /Constants.ITEMS_IN_COLUMN + columnShift);
				suc = true;
			}
		}
		//check once again
		if (suc) {
			// After a fast drag, more than one column can be out of range, so the check repeats
			// until no column moves.
			RecountMove(toRightMove);
		}
	}
}
