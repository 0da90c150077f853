/*
 * Lays out the backpack as a horizontally scrolling grid of unit places that shows, in order,
 * chests, a holiday-resource slot, essence heaps, lucky gems, monsters and then empty slots. Only
 * enough columns are created to span from the right drag limit to the right screen edge, plus one.
 * As the Drag_Zoom slider moves, RecountMove recycles a column from one edge to the other and
 * rebinds its places to new logical indices through InitPlace, with columnShift recording how far
 * the pool has travelled. ShowMonsters narrows the monster list by the active filters and hands it
 * to InitMonstersPlaces, which rebuilds the essence heaps, binds every pooled place, positions the
 * buy-slot row and sky, and recomputes the drag limits. The class also moves army monsters into
 * the backpack for the time being and back, and finds the place or monster under the mouse.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BackpackUnitsController : MonoBehaviourExt {
    public const float ITEM_WIDTH = 100;
    const float ITEM_HEIGHT = 71;
    /// <summary>
    /// Size of one essence heap: each essence colour is split into slots of at most this amount,
    /// e.g. 2500 essence gives heaps of 1000, 1000 and 500.
    /// </summary>
    public static readonly int ESSENCE_IN_HEAP = 1000;

    /// <summary>
    /// Cached by the instance getter after the first lookup under the backpack window.
    /// </summary>
    private static BackpackUnitsController _instance;

    /// <summary>
    /// Total number of filled logical slots (monsters, chests and essence-type slots) from the last
    /// InitMonstersPlaces call.
    /// </summary>
    public int MonstersInBackPackCount;

    Transform __buySlotRow;
    bool hasPrevPosition = false;
    public Vector3 prevBackpackPosition = Vector3.zero;
    /// <summary>
    /// Cached count of whole item widths that fit across the visible area; zero means it has not
    /// been computed yet.
    /// </summary>
    static int _item_rows_visible = 0;
    /// <summary>
    /// The pool of recycled places, ordered column by column from left to right, so entries 0 to
    /// ITEMS_IN_COLUMN-1 form the leftmost column; RecountMove keeps this order when it moves a
    /// column.
    /// </summary>
    public List<UnitPlace> _BackPackUnits;
    /// <summary>
    /// Active filters. ALL never sits beside another entry, and ShowMonsters applies the others in
    /// turn, so a monster must pass each one.
    /// </summary>
    public List<BackPackFilterController.FilterType> curFilters = new List<BackPackFilterController.FilterType> {
        BackPackFilterController.FilterType.ALL
    };
    /// <summary>
    /// Army monsters moved into the backpack for the time being by PlaceArmyToBackpack or
    /// PlaceUnitToBackpack, kept so RestoreArmyFromBackpack can put them back.
    /// </summary>
    public List<MonsterData> armyInBackpack = new List<MonsterData>();
    /// <summary>
    /// Each list holds one entry per heap slot of that essence colour, with the amount shown in it;
    /// RecountMove and InitMonstersPlaces rebuild them from UserDataStorage.
    /// </summary>
    private List<int> essenceCount = new List<int>();
    private List<int> essenceBlueCount = new List<int>();
    private List<int> essenceGoldCount = new List<int>();
    private List<int> essenceGreenCount = new List<int>();
    private List<int> essenceRedCount = new List<int>();
    /// <summary>
    /// When false, InitPlace skips the holiday, essence and lucky-gem slots, so monsters follow the
    /// chests directly.
    /// </summary>
    bool showEssence = true;
    public static Vector2 PLACE_RECT = new Vector2(ITEM_WIDTH, ITEM_HEIGHT);
    Drag_Zoom _slider;
    /// <summary>
    /// Number of columns the pool has been shifted past the start. The pool keeps the rule that
    /// place j holds logical index j + columnShift * ITEMS_IN_COLUMN.
    /// </summary>
    public int columnShift = 0;
    /// <summary>
    /// Set by other code to request a RecountMove on the next Update instead of at once.
    /// </summary>
    public bool countRight = false;
    public bool countLeft = false;
    private int luckyGemCount;
    /// <summary>
    /// Rows of content beyond the paid capacity, never negative; RecountMove adds them to the
    /// capacity so recycling can reach those extra rows.
    /// </summary>
    public int overrangedRows = 0;
    /// <summary>
    /// Monster heaps and chests currently bound to places; InitMonstersPlaces sets them, so
    /// reInitMonsterPlaces and InitPlace need that call to have run first.
    /// </summary>
    private List<HeapedMonsterData> curMonsters;
    private List<PremiumChestData> curChests;

    /// <summary>
    /// Finds the component on the Right/Units child of the backpack window on first use and caches
    /// it.
    /// </summary>
    public static BackpackUnitsController instance {
        get {
            if (_instance == null) {
                _instance = WindowScriptCore<BackPackWindow>.instance.transform.Find("Right/Units").GetComponent<BackpackUnitsController>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Looks up the BuySlotRow child once and caches it; clearOldPlaces keeps that child, so the
    /// cached reference stays valid.
    /// </summary>
    Transform _buySlotRow {
        get {
            if (__buySlotRow == null) {
                __buySlotRow = transform.Find("BuySlotRow");
            }
            return __buySlotRow;
        }
    }

    public void SetBuySlotRowBlocked(bool blocked) {
        _buySlotRow.GetComponent<BuySlotRow>().SetBuyBlocked(blocked);
    }

    /// <summary>
    /// Computes the visible row count lazily on first read.
    /// </summary>
    static int item_rows_visible {
        get {
            if (_item_rows_visible == 0) {
                recountVisibleRows();
            }
            return _item_rows_visible;
        }
    }

    /// <summary>
    /// Divides the distance between the backpack background's left edge and the screen's
    /// bottom-right point by the item width and truncates, e.g. a 730-unit gap gives 7.
    /// </summary>
    static void recountVisibleRows() {
        float _visible_width = Mathf.Abs(WindowScriptCore<BackPackWindow>.instance.BG_Left_Pos.x - Initializer.instance.BottomRightPoint.x);
        _item_rows_visible = (int)(_visible_width / ITEM_WIDTH);
    }

    /// <summary>
    /// Builds the pool through Init on first access, so callers can read it without setup; Init
    /// also registers the buy-row click handler on every access.
    /// </summary>
    public List<UnitPlace> BackPackUnits {
        get {
            Init();
            return _BackPackUnits;
        }
    }

    /// <summary>
    /// Fetches Drag_Zoom once, wires its right and left callbacks to RecountMove, and triples its
    /// drag speed. The field is assigned before drag_speed is read through this getter, so that
    /// nested read returns the cached component instead of repeating the setup.
    /// </summary>
    Drag_Zoom slider {
        get {
            if (_slider == null) {
                _slider = GetComponent<Drag_Zoom>();
                Common.VoidDelegate rightFunc = () => { RecountMove(true); };
                Common.VoidDelegate leftFunc = () => { RecountMove(false); };
                _slider.InitDelegates(rightFunc, leftFunc);
                slider.drag_speed *= 3.0f;
            }
            return _slider;
        }
    }
    public float rightDragLimit {
        get {
            return slider.rightDragLimit;
        }
    }
    public float leftDragLimit {
        get {
            return slider.leftDragLimit;
        }
    }

    /// <summary>
    /// Collects monster pictures whose real_id is in the list. Only places currently in the pool
    /// are searched, so a monster bound to no pooled place is not returned; places without data are
    /// skipped.
    /// </summary>
    public List<Monster> getMonsterByID(List<int> id) {
        List<Monster> ret = new List<Monster>();
        for (int i = 0; i < BackPackUnits.Count; i++) {
            if (BackPackUnits[i].Monster_Pic.Data != null && id.Contains(BackPackUnits[i].Monster_Pic.Data.real_id)) {
                ret.Add(BackPackUnits[i].Monster_Pic);
            }
        }
        return ret;
    }
    /// <summary>
    /// Same search for a single real_id; more than one place can match.
    /// </summary>
    public List<Monster> getMonsterByID(int id) {
        List<Monster> ret = new List<Monster>();
        for (int i = 0; i < BackPackUnits.Count; i++) {
            if (BackPackUnits[i].Monster_Pic.Data != null && BackPackUnits[i].Monster_Pic.Data.real_id == id) {
                ret.Add(BackPackUnits[i].Monster_Pic);
            }
        }
        return ret;
    }

    /// <summary>
    /// Re-lays out the current contents without refiltering. It recounts rows, moves the buy row
    /// and sky, and rebinds each pooled place to the logical index it already holds, so list
    /// changes such as ReplaceCurMonster become visible. The essence lists are used as last built.
    /// </summary>
    public void reInitMonsterPlaces() {
        int essCount = showEssence ? (essenceCount.Count + essenceBlueCount.Count + essenceGoldCount.Count + essenceGreenCount.Count + essenceRedCount.Count + luckyGemCount + (UserDataStorage.holidayResource > 0 ? 1 : 0)) : 0;
        int _rowCount = (curMonsters.Count + curChests.Count + essCount) / Constants.ITEMS_IN_COLUMN;
        if ((curMonsters.Count + curChests.Count + essCount) % Constants.ITEMS_IN_COLUMN != 0) {
            _rowCount++;
        }
        // Rows of content beyond the capacity rows: with 3 places per column, 10 items need 4
        // rows, and a capacity of 9 slots gives 3 rows, so 1 row is over range.
        overrangedRows = _rowCount - (UserDataStorage.BackPackMaxCount - WindowScriptCore<BackPackWindow>.instance.highlightShift) / Constants.ITEMS_IN_COLUMN;
        overrangedRows = overrangedRows > 0 ? overrangedRows : 0;
        // The layout always spans at least the capacity rows, so empty slots up to the capacity
        // appear even when there are few items.
        _rowCount = Mathf.Max(_rowCount, (UserDataStorage.BackPackMaxCount - WindowScriptCore<BackPackWindow>.instance.highlightShift) / Constants.ITEMS_IN_COLUMN);
        // The buy row sits just after the last row, at rowCount item widths from the start.
        _buySlotRow.localPosition = new Vector3(_rowCount * ITEM_WIDTH, _buySlotRow.localPosition.y, _buySlotRow.localPosition.z);
        Transform MonstersBackgroundSky = transform.Find("BuySlotRow/SkyContainer");
        MonstersBackgroundSky.position = new Vector3(transform.position.x - 50 - 2, MonstersBackgroundSky.position.y, MonstersBackgroundSky.position.z);
        Transform sky = MonstersBackgroundSky.Find("Sky");
        // Stretches the sky to three item widths beyond the rows, divided by the container's x
        // scale because the sky is scaled inside that container.
        sky.localScale = new Vector3((_rowCount + 3) * ITEM_WIDTH / MonstersBackgroundSky.localScale.x, sky.localScale.y, sky.localScale.z);

        // Rebinding each place to its own index leaves columnShift and the pool order unchanged.
        for (int i = 0; i < _BackPackUnits.Count; i++) {
            InitPlace(_BackPackUnits[i].placeInd, i);
        }

        // Limits are computed first because the buy row has moved; a recount in each direction
        // then recycles columns if the new layout leaves an edge uncovered.
        InitSlideLimits();
        RecountMove(true);
        RecountMove(false);
        // Buying is disabled once capacity has reached the maximum number of rows, or while the
        // evolve window shows extra info.
        bool isMaxBPSize = UserDataStorage.BackPackMaxCount / Constants.ITEMS_IN_COLUMN >= Constants.MAX_RESERVE_ROWS;
        _buySlotRow.GetComponent<BuySlotRow>().SetBuyEnabled((!WindowScriptCore<EvolveWindow>.IsInstantiatedAndShown() || !WindowScriptCore<EvolveWindow>.instance.someInfoShown) && !isMaxBPSize);
    }

    /// <summary>
    /// Builds the pool and scrolls to the start only when the pool is missing or empty, so repeated
    /// calls keep the current scroll and bindings.
    /// </summary>
    public void Init() {
        if (_BackPackUnits == null || _BackPackUnits.Count == 0) {
            InitPlaces();
            SlideToBeginning();
            InitSlideLimits();
        }
        ButtonEventListener.AddFunctionToButton(_buySlotRow.gameObject, onBuyRowClicked);
    }

    void onBuyRowClicked() {
        WindowManager.ShowWindow(WindowScriptCore<BuyBackpackSlotWindow>.NAME);
    }

    /// <summary>
    /// A right limit of zero is treated as not yet set: the current local x becomes the right limit
    /// and the visible rows are recounted. horSize adds the buy row's world distance past the right
    /// screen position to a term built from the right limit and the current local x, divided by the
    /// x scale. The left limit is the right limit minus horSize.
    /// </summary>
    public void InitSlideLimits() {
        if (slider.rightDragLimit == 0) {
            slider.rightDragLimit = transform.localPosition.x;
            recountVisibleRows();
        }
        float horSize = _buySlotRow.transform.position.x - Initializer.instance.RightScreenPos() + (slider.rightDragLimit - transform.localPosition.x * transform.localScale.x + 150) / transform.localScale.x;
        slider.leftDragLimit = slider.rightDragLimit - horSize;
    }

    /// <summary>
    /// Moves the grid to the right limit, then recycles columns toward the front as needed.
    /// </summary>
    public void SlideToBeginning() {
        if (slider.rightDragLimit == 0) {
            InitSlideLimits();
        }
        transform.localPosition = new Vector3(slider.rightDragLimit, transform.localPosition.y, transform.localPosition.z);
        RecountMove(true);
    }

    /// <summary>
    /// Moves to the left limit. Recounting left first and then right lets the pool reach the end
    /// and then fill any gap at its front.
    /// </summary>
    public void SlideToEnd() {
        if (slider.rightDragLimit == 0) {
            InitSlideLimits();
        }
        transform.localPosition = new Vector3(slider.leftDragLimit, transform.localPosition.y, transform.localPosition.z);
        RecountMove(false);
        RecountMove(true);
    }

    /// <summary>
    /// Destroys every child except BuySlotRow and resets the pool, shift and overrange count. Unity
    /// destroys objects at the end of the frame, so the old children still exist until then.
    /// </summary>
    void clearOldPlaces() {
        _BackPackUnits = new List<UnitPlace>();
        for (int i = transform.childCount - 1; i > -1; i--) {
            if (transform.GetChild(i).name != "BuySlotRow")
                GameObject.Destroy(transform.GetChild(i).gameObject);
        }
        _BackPackUnits = new List<UnitPlace>();
        overrangedRows = 0;
        columnShift = 0;
    }

    /// <summary>
    /// Column count is the span from the right drag limit to the right screen edge in whole item
    /// widths, plus one: a 650-unit span gives 6 + 1 = 7 columns.
    /// </summary>
    void InitPlaces() {
        InitSlideLimits();
        float width = Initializer.instance.RightScreenPos() - slider.rightDragLimit;
        int columns = ((int)width / (int)ITEM_WIDTH) + 1;
        _BackPackUnits = new List<UnitPlace>();
        columnShift = 0;
        for (int c = 0; c < columns; c++) {
            Transform column_trans = new GameObject("UnitsColumn_" + (c + 1)).transform;
            column_trans.parent = transform;
            column_trans.localPosition = new Vector3(ITEM_WIDTH * c, 0, 0);
            column_trans.localScale = new Vector3(1, 1, 1);
            for (int i = 0; i < Constants.ITEMS_IN_COLUMN; i++) {
                // Place 0 is at the top: y runs from (ITEMS_IN_COLUMN-1) * ITEM_HEIGHT down to 0,
                // matching the column-major order of _BackPackUnits.
                Vector3 pos = new Vector3(0, (Constants.ITEMS_IN_COLUMN - i - 1) * ITEM_HEIGHT, 0);
                GameObject place = PrefabCreator.CreateUnitBackpackPlace(column_trans, pos, "UnitPlace_" + (i + 1), c + i + 10);
                _BackPackUnits.Add(place.GetComponent<UnitPlace>());
            }
        }
    }

    /// <summary>
    /// Handles requests raised through countRight and countLeft, clearing each flag first so one
    /// request gives one recount.
    /// </summary>
    void Update() {
        if (countRight) {
            countRight = false;
            RecountMove(true);
        }
        if (countLeft) {
            countLeft = false;
            RecountMove(false);
        }
    }

    /// <summary>
    /// Recycles at most one column per pass and calls itself again after a move, so one call keeps
    /// moving columns until no edge condition holds. Essence heaps and the lucky-gem count are
    /// rebuilt first, so every InitPlace during the move sees current amounts. true moves the last
    /// column to the front; false moves the first column to the back.
    /// </summary>
    public void RecountMove(bool toRightMove) {
        // Width of the whole pool, its column count times ITEM_WIDTH; a moved column jumps by this
        // distance to land past the opposite edge.
        float horSize = _BackPackUnits.Count / Constants.ITEMS_IN_COLUMN * ITEM_WIDTH;
        bool wasSlided = false;

        essenceCount = new List<int>();
        // Adds a full heap for every whole 1000: 2500 runs i = 0 and 1000 before i reaches 1501,
        // and the remainder step then adds 500. 2000 gives two full heaps and no remainder, and 0
        // gives an empty list.
        for (int i = 0; i < UserDataStorage.Essence - ESSENCE_IN_HEAP + 1; i += ESSENCE_IN_HEAP) {
            essenceCount.Add(ESSENCE_IN_HEAP);
        }
        if ((int)UserDataStorage.Essence % ESSENCE_IN_HEAP > 0) {
            essenceCount.Add((int)UserDataStorage.Essence % ESSENCE_IN_HEAP);
        }

        essenceBlueCount = new List<int>();
        for (int i = 0; i < UserDataStorage.EssenceBlue - ESSENCE_IN_HEAP + 1; i += ESSENCE_IN_HEAP) {
            essenceBlueCount.Add(ESSENCE_IN_HEAP);
        }
        if ((int)UserDataStorage.EssenceBlue % ESSENCE_IN_HEAP > 0) {
            essenceBlueCount.Add((int)UserDataStorage.EssenceBlue % ESSENCE_IN_HEAP);
        }

        essenceGoldCount = new List<int>();
        for (int i = 0; i < UserDataStorage.EssenceGold - ESSENCE_IN_HEAP + 1; i += ESSENCE_IN_HEAP) {
            essenceGoldCount.Add(ESSENCE_IN_HEAP);
        }
        if ((int)UserDataStorage.EssenceGold % ESSENCE_IN_HEAP > 0) {
            essenceGoldCount.Add((int)UserDataStorage.EssenceGold % ESSENCE_IN_HEAP);
        }

        essenceGreenCount = new List<int>();
        for (int i = 0; i < UserDataStorage.EssenceGreen - ESSENCE_IN_HEAP + 1; i += ESSENCE_IN_HEAP) {
            essenceGreenCount.Add(ESSENCE_IN_HEAP);
        }
        if ((int)UserDataStorage.EssenceGreen % ESSENCE_IN_HEAP > 0) {
            essenceGreenCount.Add((int)UserDataStorage.EssenceGreen % ESSENCE_IN_HEAP);
        }

        essenceRedCount = new List<int>();
        for (int i = 0; i < UserDataStorage.EssenceRed - ESSENCE_IN_HEAP + 1; i += ESSENCE_IN_HEAP) {
            essenceRedCount.Add(ESSENCE_IN_HEAP);
        }
        if ((int)UserDataStorage.EssenceRed % ESSENCE_IN_HEAP > 0) {
            essenceRedCount.Add((int)UserDataStorage.EssenceRed % ESSENCE_IN_HEAP);
        }

        // Each lucky gem takes its own slot, so the count adds directly to the slot total.
        luckyGemCount = (int)UserDataStorage.LuckyGems;

        if (toRightMove) {
            if (columnShift > 0) {
                // A column is taken from the back when isBackPackClicked reports a point 50 units
                // left of the first column, or when the last column has reached the buy row.
                // Nothing happens while columnShift is 0.
                if (WindowScriptCore<BackPackWindow>.instance.isBackPackClicked(_BackPackUnits[0].transform.parent.position.x - 50)
                    || _BackPackUnits[_BackPackUnits.Count - 1].transform.parent.localPosition.x >= _buySlotRow.localPosition.x) {
                    //move left border
                    List<UnitPlace> newBackPackUnits = new List<UnitPlace>();
                    for (int i = _BackPackUnits.Count - Constants.ITEMS_IN_COLUMN; i < BackPackUnits.Count; i++) {
                        newBackPackUnits.Add(_BackPackUnits[i]);
                        // Gives the moved column the indices of the column before the current
                        // first one: with columnShift 2 and four columns, ind covers
                        // ITEMS_IN_COLUMN to 2*ITEMS_IN_COLUMN-1. InitPlace indexes the old list,
                        // so it must run before _BackPackUnits is replaced.
                        int ind = (columnShift - 1) * Constants.ITEMS_IN_COLUMN + i - (_BackPackUnits.Count - Constants.ITEMS_IN_COLUMN);
                        InitPlace(ind, i);
                    }
                    // The other columns keep their order after the moved one.
                    for (int i = 0; i < _BackPackUnits.Count - Constants.ITEMS_IN_COLUMN; i++) {
                        newBackPackUnits.Add(_BackPackUnits[i]);
                    }
                    _BackPackUnits = newBackPackUnits;
                    // The moved column's parent jumps left by the pool width, landing just in
                    // front of the former first column.
                    _BackPackUnits[0].transform.parent.localPosition -= new Vector3(horSize, 0, 0);
                    columnShift--;

                    _BackPackUnits[0].transform.parent.name = "UnitsColumn_" + (columnShift + 1);
                    wasSlided = true;
                }
            }
        } else {
            // Recycles forward only while three conditions hold. Capacity plus over-range rows
            // must exceed the slots the pool covers, the last column must be within 50 units of
            // the right screen position, and a whole column must still fit before the buy row.
            if (UserDataStorage.BackPackMaxCount - WindowScriptCore<BackPackWindow>.instance.highlightShift + overrangedRows * Constants.ITEMS_IN_COLUMN > _BackPackUnits.Count + columnShift * Constants.ITEMS_IN_COLUMN) {
                if (_BackPackUnits[_BackPackUnits.Count - 1].transform.parent.position.x < Initializer.instance.RightScreenPos() - 50) {
                    if (_BackPackUnits[_BackPackUnits.Count - 1].transform.parent.localPosition.x + ITEM_WIDTH < _buySlotRow.localPosition.x) {
                        //move right border
                        List<UnitPlace> newBackPackUnits = new List<UnitPlace>();
                        for (int i = Constants.ITEMS_IN_COLUMN; i < _BackPackUnits.Count; i++) {
                            newBackPackUnits.Add(_BackPackUnits[i]);
                        }
                        for (int i = 0; i < Constants.ITEMS_IN_COLUMN; i++) {
                            newBackPackUnits.Add(_BackPackUnits[i]);
                            // Indices come right after the current last column: with columnShift 0
                            // and four columns, the moved places get 4*ITEMS_IN_COLUMN onward. As
                            // on the other side, InitPlace runs on the old list order.
                            int ind = columnShift * Constants.ITEMS_IN_COLUMN + _BackPackUnits.Count + i;
                            InitPlace(ind, i);
                        }
                        _BackPackUnits = newBackPackUnits;
                        _BackPackUnits[_BackPackUnits.Count - 1].transform.parent.localPosition += new Vector3(horSize, 0, 0);
                        columnShift++;
                        // The name is the pool's column count plus the new shift, which is the
                        // 1-based number of its new column.
                        _BackPackUnits[_BackPackUnits.Count - 1].transform.parent.name = "UnitsColumn_" + (((_BackPackUnits.Count) / Constants.ITEMS_IN_COLUMN) + columnShift);
                        wasSlided = true;
                    }
                }

            }

        }

        // Repeats until a pass moves no column.
        if (wasSlided) RecountMove(toRightMove);
    }

    /// <summary>
    /// Binds one pooled place to a logical index. Ranges follow in a fixed order: chests, one
    /// holiday slot when that resource is above zero, essence, blue, gold, green and red heaps, one
    /// slot per lucky gem, monsters, then empty. With 2 chests, holiday resource, essence heaps
    /// [1000, 500] and 1 gem, indices 0-1 are chests, 2 holiday, 3-4 essence and 5 the gem. From 6
    /// onward come monsters, with monster index placeInd - 6.
    /// </summary>
    void InitPlace(int placeInd, int arrayInd) {
        int armyCount = armyInBackpack.Count - (WindowScriptCore<FuseWindow>.instance.HasFuseTarget ? 1 : 0);
        _BackPackUnits[arrayInd].placeInd = placeInd;
        // The tint is reset on every bind because places are recycled; otherwise a red over-range
        // tint would stay on a place that now shows other content.
        _BackPackUnits[arrayInd].tintColor = Color.white;
        int h = UserDataStorage.holidayResource > 0 ? 1 : 0;
        // The h term counts the holiday heap, so the monster offset includes it here. The row
        // counts in reInitMonsterPlaces and InitMonstersPlaces include it in essCount too.
        int essCount = showEssence ? (essenceCount.Count + essenceBlueCount.Count + essenceGoldCount.Count + essenceGreenCount.Count + essenceRedCount.Count + luckyGemCount + h) : 0;
        if (placeInd < curChests.Count) {
            var chestData = curChests[placeInd];
            _BackPackUnits[arrayInd].InitChestPlace(chestData, placeInd);
        } else if (placeInd < curChests.Count + h && showEssence) {
            _BackPackUnits[arrayInd].InitEssencePlace(LevelReward.RewardType.holiday_resource, Mathf.RoundToInt(UserDataStorage.holidayResource), placeInd);
        } else if (placeInd < curChests.Count + h + essenceCount.Count && showEssence) {
            // Each heap offset subtracts the chests, the holiday slot and the heap counts of every
            // earlier colour to index into its own list.
            _BackPackUnits[arrayInd].InitEssencePlace(LevelReward.RewardType.ESSENCE, essenceCount[placeInd - curChests.Count - h], placeInd);
        } else if (placeInd < curChests.Count + h + essenceCount.Count + essenceBlueCount.Count && showEssence) {
            _BackPackUnits[arrayInd].InitEssencePlace(LevelReward.RewardType.ESSENCE_BLUE, essenceBlueCount[placeInd - curChests.Count - essenceCount.Count - h], placeInd);
        } else if (placeInd < curChests.Count + h + essenceCount.Count + essenceBlueCount.Count + essenceGoldCount.Count && showEssence) {
            _BackPackUnits[arrayInd].InitEssencePlace(LevelReward.RewardType.ESSENCE_GOLD, essenceGoldCount[placeInd - curChests.Count - essenceCount.Count - essenceBlueCount.Count - h], placeInd);
        } else if (placeInd < curChests.Count + h + essenceCount.Count + essenceBlueCount.Count + essenceGoldCount.Count + essenceGreenCount.Count && showEssence) {
            _BackPackUnits[arrayInd].InitEssencePlace(LevelReward.RewardType.ESSENCE_GREEN, essenceGreenCount[placeInd - curChests.Count - essenceCount.Count - essenceBlueCount.Count - essenceGoldCount.Count - h], placeInd);
        } else if (placeInd < curChests.Count + h + essenceCount.Count + essenceBlueCount.Count + essenceGoldCount.Count + essenceGreenCount.Count + essenceRedCount.Count && showEssence) {
            _BackPackUnits[arrayInd].InitEssencePlace(LevelReward.RewardType.ESSENCE_RED, essenceRedCount[placeInd - curChests.Count - essenceCount.Count - essenceBlueCount.Count - essenceGoldCount.Count - essenceGreenCount.Count - h], placeInd);
        } else if (placeInd < curChests.Count + h + essenceCount.Count + essenceBlueCount.Count + essenceGoldCount.Count + essenceGreenCount.Count + essenceRedCount.Count + luckyGemCount && showEssence) {
            // A lucky-gem slot always shows an amount of 1.
            _BackPackUnits[arrayInd].InitEssencePlace(LevelReward.RewardType.LUCKY_GEMS, 1, placeInd);
        } else if (placeInd < curMonsters.Count + curChests.Count + essCount) {
            var monData = curMonsters[placeInd - curChests.Count - essCount].data;
            var realIds = curMonsters[placeInd - curChests.Count - essCount].realIds;
            bool disabled = false;
            bool isCanBeSold = false;
            bool highlighted = false, conflicted = false;
            Color plateColor = UnitPlace.YELLOW;
            Color plateColorFaded = UnitPlace.YELLOW_FADED;
            // In the evolve window, conflicted takes the result of CanEvolveIngredientsFromNow.
            // isCanBeSold is set only in this branch and stays false elsewhere.
            if (WindowScriptCore<EvolveWindow>.IsInstantiatedAndShown()) {
                disabled = monData.CanEvolveIngredientsFromNow(WindowScriptCore<EvolveWindow>.instance.wasInBackpack);
                isCanBeSold = !monData.HasKnownEvolveMonster(); //Сделал тут переменную отдельно, потому что другая disabled имеет фактически ту же самую функцию "можно монстра пускать на эвольв", но если мы выбрали эвольв из найденных, то монстр станет backpack, и его нельзя будет продать.
                conflicted = disabled;
                // Below max level the plate is yellow, or grey when the monster is flagged and the
                // first unlock level of its next evolve step is above the player's level; at max
                // level it is green.
                if (monData.level < monData.max_level) {
                    plateColor = UnitPlace.YELLOW;
                    plateColorFaded = UnitPlace.YELLOW_FADED;
                    if (monData != null) {
                        var nextEvolveData = MonsterDataHelper.GetMonsterDataById(monData.next_evolve_step, true);
                        if (disabled && nextEvolveData != null && nextEvolveData.evolve_unlock_level.Length > 0 && nextEvolveData.evolve_unlock_level[0] > UserDataStorage.Level) {
                            plateColor = UnitPlace.GREY;
                            plateColorFaded = UnitPlace.GREY_FADED;
                        }
                    }
                } else {
                    plateColor = UnitPlace.GREEN;
                    plateColorFaded = UnitPlace.GREEN_FADED;
                }
            } else if (WindowScriptCore<FuseWindow>.IsInstantiatedAndShown() && WindowScriptCore<FuseWindow>.instance.HasFuseTarget) {
                highlighted = (monData.race == WindowScriptCore<FuseWindow>.instance.Target_Monster.Data.race);
                conflicted = highlighted;
                plateColor = UnitPlace.LIGHT_GREEN;
                plateColorFaded = UnitPlace.LIGHT_GREEN_FADED;
            }
            // Monsters listed in overextentionIds get a red tint and a skull while over-range
            // highlighting is on, unless the evolve window shows its ingredients.
            if (WindowScriptCore<BackPackWindow>.instance.highlightOverrangedRows && UserDataStorage.overextentionIds.Contains(monData.real_id)) {
                if (!WindowScriptCore<EvolveWindow>.IsInstantiatedAndShown() || !WindowScriptCore<EvolveWindow>.instance.isIngredientsShown) {
                    _BackPackUnits[arrayInd].tintColor = Color.red;
                    _BackPackUnits[arrayInd].EnableSkull(true);
                }
            }
            _BackPackUnits[arrayInd].InitUnitPlace(monData, placeInd, realIds, isCanBeSold, conflicted, plateColor, plateColorFaded);
            // Monsters listed as new play their new-marker animation after binding.
            if (UserDataStorage.newMonsterID.Contains(monData.real_id)) {
                _BackPackUnits[arrayInd].Monster_Pic.ShowNewTweened(false);
            }
        } else {
            // Indices past all content become empty places, which fill the capacity rows and any
            // columns beyond them.
            _BackPackUnits[arrayInd].initEmtyPlace(placeInd);
        }
    }

    /// <summary>
    /// True for every class except Orb, EVO and REWARD_MONSTER; the EVO filter keeps exactly those
    /// three by negating it.
    /// </summary>
    bool isNotOrbOrEvoOrReward(MonsterData.Class curClass) {
        return curClass != MonsterData.Class.Orb && curClass != MonsterData.Class.EVO && curClass != MonsterData.Class.REWARD_MONSTER;
    }

    /// <summary>
    /// Updates the filter set from the chosen filter, narrows monsters_to_show by each active
    /// filter, decides whether chests and essence appear, and passes the result to
    /// InitMonstersPlaces. Choosing a filter in the same category as an active one replaces it.
    /// </summary>
    public void ShowMonsters(BackPackFilterController.FilterType _curFilter, List<HeapedMonsterData> monsters_to_show, bool slide_to_beginning = false, bool show_evo_monsters = true, bool show_essence = true) {
        // Choosing an already active filter, or passing slide_to_beginning, resets the scroll to
        // the start.
        bool needCount = curFilters.Contains(_curFilter) || slide_to_beginning;
        // While the sell window is shown, the automatic slide to the start is blocked.
        bool windowLockExceptionCondition = WindowScriptCore<SellWindow>.IsInstantiatedAndShown();

        // Any specific filter removes ALL; choosing ALL clears every other filter.
        if (_curFilter != BackPackFilterController.FilterType.ALL) {
            if (!curFilters.Contains(_curFilter)) {
                curFilters.Add(_curFilter);
            }
            if (curFilters.Contains(BackPackFilterController.FilterType.ALL)) {
                curFilters.Remove(BackPackFilterController.FilterType.ALL);
            }
        } else {
            curFilters = new List<BackPackFilterController.FilterType> {
                BackPackFilterController.FilterType.ALL
            };
        }

        var curGradePref = FilterTabButton.isGradePref(_curFilter);
        var curSexPref = FilterTabButton.isSexPref(_curFilter);
        var curElitPref = FilterTabButton.isElitPref(_curFilter);
        var curClassPref = FilterTabButton.isClassPref(_curFilter);
        var curRacePref = FilterTabButton.isRacePref(_curFilter);

        var filterForDel = BackPackFilterController.FilterType.ALL;
        var filter = BackPackFilterController.FilterType.ALL;
        List<HeapedMonsterData> monsters = monsters_to_show;
        List<PremiumChestData> chests = null;
        bool isBPChestsNeeded = false;
        // Active filters narrow the list in turn. An older filter in the same category as
        // _curFilter is skipped and stored in filterForDel, so only the new choice in that
        // category applies.
        foreach (var checkedFilter in curFilters) {
            if (_curFilter != checkedFilter) {
                if ((FilterTabButton.isGradePref(checkedFilter) && curGradePref)
                    || (FilterTabButton.isSexPref(checkedFilter) && curSexPref)
                    || (FilterTabButton.isElitPref(checkedFilter) && curElitPref)
                    || (FilterTabButton.isClassPref(checkedFilter) && curClassPref)
                    || (FilterTabButton.isRacePref(checkedFilter) && curRacePref)
                    ) {
                    filterForDel = checkedFilter;
                    continue;
                }
            }
            filter = checkedFilter;

            // While the evolve window shows an evolve line, any filter acts as ALL.
            if (WindowScriptCore<EvolveWindow>.IsInstantiatedAndShown() && WindowScriptCore<EvolveWindow>.instance.HasEvolveLine) {
                filter = BackPackFilterController.FilterType.ALL;
            }

            // ALL restarts from the full input, dropping EVO monsters when show_evo_monsters is
            // false. It adds the backpack chests and ends the loop, so no other filter narrows the
            // result.
            if (filter == BackPackFilterController.FilterType.ALL) {
                monsters = monsters_to_show.FindAll(x => show_evo_monsters || x.data.monster_class != MonsterData.Class.EVO);
                chests = UserDataStorage.BackPackChests;
                isBPChestsNeeded = true;
                break;
            }

            switch (filter) {
                case BackPackFilterController.FilterType.ATTACKER:
                    monsters = monsters.FindAll(cur_mon => cur_mon.data.monster_class == MonsterData.Class.ATTACK);
                    break;
                case BackPackFilterController.FilterType.DEFENDER:
                    monsters = monsters.FindAll(cur_mon => cur_mon.data.monster_class == MonsterData.Class.DEFENCE);
                    break;
                case BackPackFilterController.FilterType.RANGE:
                    monsters = monsters.FindAll(cur_mon => cur_mon.data.monster_class == MonsterData.Class.RANGE);
                    break;
                case BackPackFilterController.FilterType.HP:
                    monsters = monsters.FindAll(cur_mon => cur_mon.data.monster_class == MonsterData.Class.HP);
                    break;
                case BackPackFilterController.FilterType.EVO:
                    // Keeps Orb, EVO and reward monsters, but drops EVO ones while the fuse window
                    // is shown.
                    monsters = monsters.FindAll(cur_mon => !isNotOrbOrEvoOrReward(cur_mon.data.monster_class)
                        && (!WindowScriptCore<FuseWindow>.IsInstantiatedAndShown() || cur_mon.data.monster_class != MonsterData.Class.EVO));
                    break;
                case BackPackFilterController.FilterType.DEMON:
                    monsters = monsters.FindAll(cur_mon => cur_mon.data.race == MonsterData.Race.DEMON);
                    break;
                case BackPackFilterController.FilterType.HUMAN:
                    monsters = monsters.FindAll(cur_mon => cur_mon.data.race == MonsterData.Race.HUMAN);
                    break;
                case BackPackFilterController.FilterType.BEAST:
                    monsters = monsters.FindAll(cur_mon => cur_mon.data.race == MonsterData.Race.BEAST);
                    break;
                case BackPackFilterController.FilterType.ELITE:
                    monsters = monsters.FindAll(
                        cur_mon => cur_mon.data.inbornModificator != null && (
                            cur_mon.data.inbornModificator.modifierType == ModifierType.GOLD || cur_mon.data.inbornModificator.modifierType == ModifierType.RAINBOW
                        )
                    );
                    break;
                case BackPackFilterController.FilterType.NONELITE:
                    monsters = monsters.FindAll(
                        cur_mon => cur_mon.data.inbornModificator == null || (
                            cur_mon.data.inbornModificator.modifierType != ModifierType.GOLD && cur_mon.data.inbornModificator.modifierType != ModifierType.RAINBOW
                        )
                    );
                    break;
                case BackPackFilterController.FilterType.MEN:
                    monsters = monsters.FindAll(cur_mon => cur_mon.data.gender == MonsterData.Gender.Male);
                    break;
                case BackPackFilterController.FilterType.WOMEN:
                    monsters = monsters.FindAll(cur_mon => cur_mon.data.gender == MonsterData.Gender.Female);
                    break;
                case BackPackFilterController.FilterType.GRADE1:
                    monsters = monsters.FindAll(cur_mon => cur_mon.data.grade == MonsterData.Grade.COMMON);
                    break;
                case BackPackFilterController.FilterType.GRADE2:
                    monsters = monsters.FindAll(cur_mon => cur_mon.data.grade == MonsterData.Grade.UNCOMMON);
                    break;
                case BackPackFilterController.FilterType.GRADE3:
                    monsters = monsters.FindAll(cur_mon => cur_mon.data.grade == MonsterData.Grade.RARE);
                    break;
                case BackPackFilterController.FilterType.GRADE4:
                    monsters = monsters.FindAll(cur_mon => cur_mon.data.grade == MonsterData.Grade.VERY_RARE);
                    break;
                case BackPackFilterController.FilterType.GRADE5:
                    monsters = monsters.FindAll(cur_mon => cur_mon.data.grade == MonsterData.Grade.EPIC);
                    break;
                case BackPackFilterController.FilterType.GRADE6:
                    monsters = monsters.FindAll(cur_mon => cur_mon.data.grade == MonsterData.Grade.HEROIC);
                    break;
                case BackPackFilterController.FilterType.GRADE7:
                    // Takes every grade whose numeric value is 7 or more.
                    monsters = monsters.FindAll(cur_mon => (int)cur_mon.data.grade >= 7);
                    break;
            }
        }

        // The replaced filter is removed only after the loop, since changing curFilters inside the
        // foreach would throw.
        if (filterForDel != BackPackFilterController.FilterType.ALL && curFilters.Contains(filterForDel)) {
            curFilters.Remove(filterForDel);
        }

        // Chests, and with them essence, are hidden while the evolve, fuse or sell window is
        // shown.
        bool needBPChestsAnuway = !WindowScriptCore<EvolveWindow>.IsInstantiatedAndShown()
            && !WindowScriptCore<FuseWindow>.IsInstantiatedAndShown()
            && !WindowScriptCore<SellWindow>.IsInstantiatedAndShown();

        if (!needBPChestsAnuway) {
            chests = null;
            isBPChestsNeeded = false;
        }

        // isBPChestsNeeded goes to the show_essence parameter, so essence heaps appear only when
        // ALL applies and none of those windows is shown.
        InitMonstersPlaces(monsters, chests, needCount, isBPChestsNeeded, windowLockExceptionCondition);
    }

    /// <summary>
    /// Swaps a shown heap for a new one at the same position. The old monster must be in a shown
    /// heap; otherwise IndexOf gives -1 and Insert throws. Only the list changes, and places are
    /// rebound by a later layout call such as reInitMonsterPlaces.
    /// </summary>
    public void ReplaceCurMonster(MonsterData old, HeapedMonsterData newMon) {
        HeapedMonsterData oldMon = curMonsters.Find(x => x.realIds.Contains(old.real_id));
        curMonsters.Insert(curMonsters.IndexOf(oldMon), newMon);
        curMonsters.Remove(oldMon);
    }

    public int CurShownMonstersNum {
        get {
            return curMonsters.Count;
        }
    }

    /// <summary>
    /// Sets the shown content and lays out the grid. Content and essence lists must be set before
    /// places are bound. The buy row must be placed before the slide limits are computed, because
    /// the left limit depends on its position.
    /// </summary>
    void InitMonstersPlaces(List<HeapedMonsterData> _monsters, List<PremiumChestData> _chests, bool shouldSlideToBeginning, bool show_essence = true, bool shouldBlockSlide = false) {
        if (_monsters == null) {
            _monsters = new List<HeapedMonsterData>();
        }
        if (_chests == null) {
            _chests = new List<PremiumChestData>();
        }
        curChests = _chests;

        // A shallow copy, so ReplaceCurMonster edits this controller's list and not the caller's.
        _monsters = _monsters.ConvertAll(m => m);
        showEssence = show_essence;
        curMonsters = _monsters;

        // Set bonuses are recounted for every shown monster before binding.
        foreach (var mon in curMonsters) {
            mon.data.RecountSetBonuses(true);
        }

        essenceCount = new List<int>();
        for (int i = 0; i < UserDataStorage.Essence - ESSENCE_IN_HEAP + 1; i += ESSENCE_IN_HEAP) {
            essenceCount.Add(ESSENCE_IN_HEAP);
        }
        if ((int)UserDataStorage.Essence % ESSENCE_IN_HEAP > 0) { essenceCount.Add((int)UserDataStorage.Essence % ESSENCE_IN_HEAP); }

        essenceBlueCount = new List<int>();
        for (int i = 0; i < UserDataStorage.EssenceBlue - ESSENCE_IN_HEAP + 1; i += ESSENCE_IN_HEAP) {
            essenceBlueCount.Add(ESSENCE_IN_HEAP);
        }
        if ((int)UserDataStorage.EssenceBlue % ESSENCE_IN_HEAP > 0) { essenceBlueCount.Add((int)UserDataStorage.EssenceBlue % ESSENCE_IN_HEAP); }

        essenceGoldCount = new List<int>();
        for (int i = 0; i < UserDataStorage.EssenceGold - ESSENCE_IN_HEAP + 1; i += ESSENCE_IN_HEAP) {
            essenceGoldCount.Add(ESSENCE_IN_HEAP);
        }
        if ((int)UserDataStorage.EssenceGold % ESSENCE_IN_HEAP > 0) { essenceGoldCount.Add((int)UserDataStorage.EssenceGold % ESSENCE_IN_HEAP); }

        essenceGreenCount = new List<int>();
        for (int i = 0; i < UserDataStorage.EssenceGreen - ESSENCE_IN_HEAP + 1; i += ESSENCE_IN_HEAP) {
            essenceGreenCount.Add(ESSENCE_IN_HEAP);
        }
        if ((int)UserDataStorage.EssenceGreen % ESSENCE_IN_HEAP > 0) { essenceGreenCount.Add((int)UserDataStorage.EssenceGreen % ESSENCE_IN_HEAP); }

        essenceRedCount = new List<int>();
        for (int i = 0; i < UserDataStorage.EssenceRed - ESSENCE_IN_HEAP + 1; i += ESSENCE_IN_HEAP) {
            essenceRedCount.Add(ESSENCE_IN_HEAP);
        }
        if ((int)UserDataStorage.EssenceRed % ESSENCE_IN_HEAP > 0) { essenceRedCount.Add((int)UserDataStorage.EssenceRed % ESSENCE_IN_HEAP); }

        luckyGemCount = UserDataStorage.GetResourceCount(ResourceType.LUCKY_GEMS);

        int essCount = showEssence ? (essenceCount.Count + essenceBlueCount.Count + essenceGoldCount.Count + essenceGreenCount.Count + essenceRedCount.Count + luckyGemCount + (UserDataStorage.holidayResource > 0 ? 1 : 0)) : 0;

        MonstersInBackPackCount = _monsters.Count + _chests.Count + essCount;

        // Binds each pooled place to its current logical index, keeping the scroll position.
        for (int i = 0; i < BackPackUnits.Count; i++) {
            var ind = i + columnShift * Constants.ITEMS_IN_COLUMN;
            InitPlace(ind, i);
        }

        // When the fuse window disables sliding, only binding happens: rows, buy row, limits and
        // scroll position are left as they are.
        bool DisableSlide = WindowScriptCore<FuseWindow>.instance.DisableSlide;
        if (DisableSlide)
            return;

        // Row count is the ceiling of the slot total over ITEMS_IN_COLUMN, as in
        // reInitMonsterPlaces.
        int _rowCount = (curMonsters.Count + curChests.Count + essCount) / Constants.ITEMS_IN_COLUMN;
        if ((curMonsters.Count + curChests.Count + essCount) % Constants.ITEMS_IN_COLUMN != 0) {
            _rowCount++;
        }
        overrangedRows = _rowCount - (UserDataStorage.BackPackMaxCount - WindowScriptCore<BackPackWindow>.instance.highlightShift) / Constants.ITEMS_IN_COLUMN;
        overrangedRows = overrangedRows > 0 ? overrangedRows : 0;
        _rowCount = Mathf.Max(_rowCount, (UserDataStorage.BackPackMaxCount - WindowScriptCore<BackPackWindow>.instance.highlightShift) / Constants.ITEMS_IN_COLUMN);
        _buySlotRow.localPosition = new Vector3(_rowCount * ITEM_WIDTH, _buySlotRow.localPosition.y, _buySlotRow.localPosition.z);
        bool isMaxBPSize = UserDataStorage.BackPackMaxCount / Constants.ITEMS_IN_COLUMN >= Constants.MAX_RESERVE_ROWS;
        _buySlotRow.GetComponent<BuySlotRow>().SetBuyEnabled((!WindowScriptCore<EvolveWindow>.IsInstantiatedAndShown() || !WindowScriptCore<EvolveWindow>.instance.someInfoShown) && !isMaxBPSize);

        Transform MonstersBackgroundSky = transform.Find("BuySlotRow/SkyContainer");
        MonstersBackgroundSky.position = new Vector3(transform.position.x - 50 - 2, MonstersBackgroundSky.position.y, MonstersBackgroundSky.position.z);
        Transform sky = MonstersBackgroundSky.Find("Sky");
        sky.localScale = new Vector3((_rowCount + 3) * ITEM_WIDTH / MonstersBackgroundSky.localScale.x, sky.localScale.y, sky.localScale.z);

        // Recounts in both directions so the pool covers the new layout before the button panels
        // refresh.
        InitSlideLimits();
        RecountMove(true);
        RecountMove(false);
        WindowScriptCore<BackPackWindow>.instance.SetButonsPanels(WindowScriptCore<BackPackWindow>.instance.curButtonState);

        // Slides to the start when asked or when the grid sits at or right of the right limit,
        // unless a monster is being dragged or the sell window blocks it. Otherwise it snaps to
        // the end if the grid has gone past the left limit.
        if ((shouldSlideToBeginning || transform.localPosition.x >= slider.rightDragLimit) && !MonsterActionBehaviour<MoveBehaviour>.instance.dragging && !shouldBlockSlide) {
            SlideToBeginning();
        } else if (transform.localPosition.x <= slider.leftDragLimit && !MonsterActionBehaviour<MoveBehaviour>.instance.dragging) {
            SlideToEnd();
        }
    }

    /// <summary>
    /// Moves every army monster into the backpack for the time being; any earlier temporary move is
    /// restored first so no monster is moved twice.
    /// </summary>
    public void PlaceArmyToBackpack(bool showMonsters = true) {
        RestoreArmyFromBackpack(false);
        armyInBackpack = new List<MonsterData>();
        // Walks the army from the end because each PlaceUnitToBackpack removes the unit from
        // ArmyUnits. Sorting and saving are skipped per unit, and the backpack is sorted once
        // afterwards.
        for (int i = BackPackArmyController.instance.ArmyUnits.Count - 1; i > -1; i--) {
            ArmyMonster armyMonster = BackPackArmyController.instance.ArmyUnits[i];
            PlaceUnitToBackpack(armyMonster.Data, false);
        }
        UserDataStorage.SortMonstersInBackpack();
        if (showMonsters) {
            List<BackPackFilterController.FilterType> curFilters = instance.curFilters;
            WindowScriptCore<BackPackWindow>.instance.ShowByFilter(curFilters);
        }
        FieldController.instance.UpdateAuras(true);
    }

    /// <summary>
    /// Puts every temporarily moved monster back, newest first, because each restore removes its
    /// entry from armyInBackpack. Monsters no longer in storage are skipped, and the later Clear
    /// drops them.
    /// </summary>
    public void RestoreArmyFromBackpack(bool shouldShow = true) {
        if (armyInBackpack == null || armyInBackpack.Count == 0) {
            return;
        }
        for (int i = armyInBackpack.Count - 1; i > -1; i--) {
            MonsterData _monster = armyInBackpack[i];
            RestoreArmyUnitFromBackpack(_monster);
        }
        if (shouldShow) {
            List<BackPackFilterController.FilterType> curFilters = instance.curFilters;
            WindowScriptCore<BackPackWindow>.instance.ShowByFilter(curFilters);
        }
        armyInBackpack.Clear();
        UserDataStorage.CheckForDelayedCommit();
    }

    /// <summary>
    /// The army unit is found by real_id before storage removes it, and is then removed from the
    /// army panel.
    /// </summary>
    public void PlaceUnitToBackpack(MonsterData _monster, bool sort_and_save = true) {
        if (armyInBackpack == null) {
            armyInBackpack = new List<MonsterData>();
        }
        var armyMonster = BackPackArmyController.instance.ArmyUnits.Find(armyMon => armyMon.Data.real_id == _monster.real_id);
        armyInBackpack.Add(_monster);
        UserDataStorage.RemoveUnitFromArmyToBackpack(_monster.ArmyPlace, sort_and_save);
        BackPackArmyController.instance.RemoveUnitFromArmy(armyMonster);
    }

    public void RestoreArmyUnitFromBackpack(MonsterData _monster) {
        // Returns without change if storage no longer holds the monster or it was not moved
        // temporarily. The storage copy, looked up by real_id, goes back into the army at the
        // saved ArmyPlace.
        if (UserDataStorage.GetMonsterByRealId(_monster.real_id) == null || armyInBackpack.IndexOf(_monster) == -1)
            return;
        armyInBackpack.Remove(_monster);

        var monDataInBp = UserDataStorage.GetMonsterByRealId(_monster.real_id);

        //isRetreatSwap == true потому что мы всех монстров деактивировали, кроме некоторых, которых восстанавливаем из рюкзака, и теперь актвируем
        UserDataStorage.PlaceUnitToArmyFromBackpack(_monster.ArmyPlace, monDataInBp, false, true);
        BackPackArmyController.instance.PlaceArmyUnit(_monster.ArmyPlace, monDataInBp, false);
    }

    /// <summary>
    /// Drops every temporary entry with the monster's real_id, walking backwards so RemoveAt does
    /// not skip entries.
    /// </summary>
    public void DeleteMonsterFromTempArmyInBackpack(MonsterData mon) {
        if (armyInBackpack == null || armyInBackpack.Count == 0)
            return;

        for (int i = armyInBackpack.Count - 1; i > -1; i--) {
            if (mon.real_id == armyInBackpack[i].real_id) {
                armyInBackpack.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Uses List.Contains, so it matches by MonsterData equality rather than by real_id as the
    /// delete method does.
    /// </summary>
    public bool ContainsMonsterInBackPack(MonsterData mon) {
        if (armyInBackpack == null)
            return false;

        return armyInBackpack.Contains(mon);
    }

    /// <summary>
    /// Adds nothing when the list is null, whereas PlaceUnitToBackpack creates it.
    /// </summary>
    public void AddMonsterToArmyInBackPack(MonsterData mon) {
        if (armyInBackpack == null)
            return;
        armyInBackpack.Add(mon);
    }

    /// <summary>
    /// Returns null while the pointer is over the team panel.
    /// </summary>
    public static UnitPlace GetUnitPlaceUnderMouse() {
        if (instance == null)
            return null;
        bool teamPanelHit = MoveMonstersController.TeamPanelHit();
        if (teamPanelHit)
            return null;

        return instance.GetUnitPlaceMouse();
    }

    /// <summary>
    /// Converts the mouse position with the UI camera and returns the first active place it hits.
    /// </summary>
    UnitPlace GetUnitPlaceMouse() {
        Vector3 mouseWorldPos = Initializer.UI_camera.ScreenToWorldPoint(Input.mousePosition);
        for (int i = 0; i < BackPackUnits.Count; i++) {
            if (BackPackUnits[i].Collided(mouseWorldPos) && BackPackUnits[i].gameObject.activeInHierarchy) {
                return BackPackUnits[i];
            }
        }
        return null;
    }




    /// <summary>
    /// Also returns null while the choose-level window is shown.
    /// </summary>
    public static ReserveMonster GetBackPackMonsterUnderMouse() {
        if (instance == null)
            return null;
        bool teamPanelHit = MoveMonstersController.TeamPanelHit();
        if (teamPanelHit)
            return null;
        if (WindowScriptCore<ChooseLevelWindow>.IsInstantiatedAndShown()) {
            return null;
        }

        return instance.GetBackPackMonsterMouse();
    }

    /// <summary>
    /// When several monster pictures overlap the pointer, the one lowest on screen wins. If none is
    /// hit, it falls back to the monster of the place under the mouse.
    /// </summary>
    ReserveMonster GetBackPackMonsterMouse() {
        ReserveMonster resMon = null;
        Vector3 mouseWorldPos = Initializer.UI_camera.ScreenToWorldPoint(Input.mousePosition);
        for (int i = 0; i < BackPackUnits.Count; i++) {
            if (BackPackUnits[i].HasMonster && BackPackUnits[i].gameObject.activeInHierarchy && BackPackUnits[i].Monster_Pic.Collided(mouseWorldPos)) {
                bool shouldTakeInHand = resMon == null || resMon.transform.position.y > BackPackUnits[i].Monster_Pic.transform.position.y;
                if (shouldTakeInHand)
                    resMon = BackPackUnits[i].Monster_Pic;
            }
        }
        if (resMon == null) {
            UnitPlace curPlace = GetUnitPlaceUnderMouse();
            if (curPlace != null && curPlace.HasMonster) {
                resMon = curPlace.Monster_Pic;
            }
        }
        return resMon;
    }

    /// <summary>
    /// Turns the Drag_Zoom component on or off; the getter's first-use setup runs if needed.
    /// </summary>
    public static void EnbleSlider(bool _enable) {
        if (instance != null)
            instance.slider.enabled = _enable;
    }

    /// <summary>
    /// Stores the local position for a single later BackToPreviousPosition.
    /// </summary>
    public void RememberPreviousPosition() {
        hasPrevPosition = true;
        prevBackpackPosition = slider.transform.localPosition;
    }

    /// <summary>
    /// Restores the stored position once, then recounts both ways so the pool's columns are rebound
    /// for that position.
    /// </summary>
    public void BackToPreviousPosition() {
        if (hasPrevPosition) {
            hasPrevPosition = false;
            slider.transform.localPosition = prevBackpackPosition;
            RecountMove(true);
            RecountMove(false);
        }
    }

    /// <summary>
    /// Drops the stored position, so BackToPreviousPosition then does nothing.
    /// </summary>
    public void ForgetPreviousPosition() {
        hasPrevPosition = false;
    }
}
