/*
 * Shows a horizontally scrolling carousel of warlord choices, lets the player step through it with
 * arrows or swipes, and reports the chosen entry's key back to the caller. InitChoosing stores the
 * caller's text and enablement delegates and rebuilds the data list. After a fade, it shows the
 * window and builds the visible elements around the start entry. ShiftMonsters creates one element
 * on the incoming side and tweens every element one slot over; after the tween it destroys the
 * element that left, while InitState refreshes the labels and choose button from the delegates.
 * The reset button opens a confirmation dialog, then swaps the player's current warlord for a
 * downgraded form of its base warlord. Resize fits the frame, background, clip area and arrows to
 * the screen width.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Holoville.HOTween;

public class ChooseHeroWindow : WindowScriptCore<ChooseHeroWindow>
{
    /// <summary>
    /// Receives the key from the caller's dictionary for the entry being confirmed, not its
    /// position in the internal list.
    /// </summary>
    public delegate void ElementChosenDelegate (int elementNum);
    /// <summary>
    /// Each of these is called with the current entry's dictionary key and returns text or a flag
    /// for it; InitState calls every one of them on each refresh.
    /// </summary>
    public delegate string LocalizeDelegate (int chosenNum);
    public delegate bool BoolDelegate (int chosenNum);
    
    /// <summary>
    /// Loaded from Resources on first use and cached in a static field shared by all windows; its
    /// scale is also the reference for every element's size and scale tweens.
    /// </summary>
    private static GameObject _warlordPref;
    private static GameObject warlordPref {
        get {
            if (_warlordPref == null)
                _warlordPref = (GameObject)Resources.Load ("Prefabs/WarlordChooseElement");

            return _warlordPref;
        }
    }
    
    /// <summary>
    /// Child lookups below are cached in backing fields on first access; each path must match the
    /// window's hierarchy for the lookup to succeed.
    /// </summary>
    private Transform _WarlordContainer;
    private Transform WarlordContainer {
        get {
            if (_WarlordContainer == null) {
                _WarlordContainer = transform.Find ("Container/WarlordPanel/WarlordContainer");
            }
                
            return _WarlordContainer;
        }
    }
    
    private GameObject _ChooseButton;
    private GameObject ChooseButton {
        get {
            return _ChooseButton ?? 
                    (_ChooseButton = transform.Find ("Container/ChooseButton").gameObject);
        }
    }
    
    private GameObject _resetButton;
    private GameObject resetButton {
        get {
            return _resetButton ?? (_resetButton = transform.Find ("Container/ResetButton").gameObject);
        }
    }
    
    private UILabel _title;
    private UILabel title {
        get {
            return _title ?? 
                    (_title = transform.Find ("Container/Warlord_Choose_TF").GetComponent<UILabel> ());
        }
    }
    
    private UILabel _chooseButtonLabel;
    private UILabel chooseButtonLabel {
        get {
            return _chooseButtonLabel ?? 
                    (_chooseButtonLabel = transform.Find ("Container/ChooseButton/Play_TF").GetComponent<UILabel> ());
        }
    }
    
    private UILabel _chooseButtonSubLabel;
    private UILabel chooseButtonSubLabel {
        get {
            return _chooseButtonSubLabel ?? 
                    (_chooseButtonSubLabel = transform.Find ("Container/WarlordTip").GetComponent<UILabel> ());
        }
    }
    
    private GameObject _LeftArrow;
    private GameObject LeftArrow {
        get {
            if (_LeftArrow == null)
                _LeftArrow = transform.Find ("Container/ArrowLeft").gameObject;

            return _LeftArrow;
        }
    }
    
    private GameObject _RightArrow;
    private GameObject RightArrow {
        get {
            if (_RightArrow == null)
                _RightArrow = transform.Find ("Container/ArrowRight").gameObject;

            return _RightArrow;
        }
    }
    
    private UILabel _WarlordName;
    private UILabel WarlordName {
        get {
            if (_WarlordName == null)
                _WarlordName = transform.Find ("Container/Warlord_Name").GetComponent<UILabel> ();

            return _WarlordName;
        }
    }
    
    private UILabel _WarlordDescr;
    private UILabel WarlordDescr {
        get {
            if (_WarlordDescr == null)
                _WarlordDescr = transform.Find ("Container/Warlord_Descr").GetComponent<UILabel> ();

            return _WarlordDescr;
        }
    }
    
    private GameObject _closeButton;
    private GameObject closeButton {
        get {
            if (_closeButton == null)
                _closeButton = transform.Find ("Container/CloseButton").gameObject;
            
            return _closeButton;
        }
    }
    
    /// <summary>
    /// Spawns a skill effect under this window at a fixed point 238 units below its origin.
    /// </summary>
    public void ShowEffect (SkillEffect.EffectType type)
    {
        SkillEffect.CreateEffect (transform, new Vector3 (0f, -238f, 0f), type, true, true);
    }

    /// <summary>
    /// Entries from the caller's dictionary in enumeration order; indices into this list are what
    /// the carousel wraps around.
    /// </summary>
    private List<MonsterData> _chooseData;
    /// <summary>
    /// Maps a position in _chooseData back to the key it had in the caller's dictionary, which is
    /// what the delegates and the chosen callback receive.
    /// </summary>
    private Dictionary<int, int> _indexConversions;
    
    /// <summary>
    /// List index of the centred entry.
    /// </summary>
    private int _currentIndex;
    /// <summary>
    /// Carousel key of the centred element. It starts at 0 and moves by one opposite to each shift,
    /// so keys are unbounded, and element x positions are computed relative to it.
    /// </summary>
    private int _curPosition;
    
    /// <summary>
    /// Carousel key to list index for each live element; entries are added in CreateElement and
    /// removed together with the element after a shift.
    /// </summary>
    private Dictionary<int, int> _positionConversion;
    /// <summary>
    /// Live element per carousel key; with one element per side this holds three, or four while a
    /// shift tween runs.
    /// </summary>
    private Dictionary<int, Monster> _elements;
    
    private ElementChosenDelegate _onElementChosen;
    private LocalizeDelegate _labelDelegate;
    private LocalizeDelegate _sublabelDelegate;
    private LocalizeDelegate _buttonDelegate;
    private LocalizeDelegate _subButtonDelegate;
    private BoolDelegate _buttonEnableDelegate;
    
    /// <summary>
    /// Text and button setup happen at once and ClearElements destroys the old elements
    /// immediately, but InitPosition runs inside the fade callback, so the new visible elements are
    /// created only once the window is shown.
    /// </summary>
    public void InitChoosing (
        Dictionary<int, MonsterData> chooseData,
        ElementChosenDelegate onComplete, 
        string titleStr,
        LocalizeDelegate labelDelegate,
        LocalizeDelegate sublabelDelegate,
        LocalizeDelegate buttonDelegate,
        LocalizeDelegate subButtonDelegate,
        BoolDelegate buttonEnableDelegate,
        int startIndex = 0,
        Common.VoidDelegate onShown = null,
        bool showCross = false,
        Common.VoidDelegate onCross = null,
        bool showReset = false)
    {
        title.text = titleStr;
        
        closeButton.SetActive (showCross);
        
        if (showCross) {
            // A no-op handler is substituted so the close button always has something to call; the
            // old handler is removed first so calling InitChoosing again does not stack handlers.
            if (onCross == null)
                onCross = delegate {
                };
            
            ButtonEventListener.RemoveFunctionFromButton (closeButton);
            ButtonEventListener.AddFunctionToButton (closeButton, onCross);
        }
        
        _onElementChosen = onComplete;
        _labelDelegate = labelDelegate;
        _sublabelDelegate = sublabelDelegate;
        _buttonDelegate = buttonDelegate;
        _subButtonDelegate = subButtonDelegate;
        _buttonEnableDelegate = buttonEnableDelegate;
        
        ClearElements ();
        
        InitElements (chooseData);
        
        resetButton.SetActive (showReset);
        
        // Run by the fade transition; startIndex is a key of chooseData that InitPosition looks
        // up, and onShown fires after the elements exist.
        Common.VoidDelegate dlg = delegate {
            WindowManager.ShowWindow (NAME);
            InitPosition (startIndex);
            
            if (onShown != null)
                onShown ();
        };
        
        WindowManager.instance.TweenWindowChangeFadeWithDelegate (dlg, 2f, null);
    }
    
    private void InitElements (Dictionary<int, MonsterData> elems)
    {
        // Example: {7: A, 3: B} gives _chooseData [A, B] and _indexConversions {0: 7, 1: 3}. Both
        // structures are rebuilt from scratch on each call.
        _chooseData = new List<MonsterData> ();
        _indexConversions = new Dictionary<int, int> ();
        
        foreach (var mon in elems) {
            _chooseData.Add (mon.Value);
            _indexConversions.Add (_chooseData.Count - 1, mon.Key);
        }
    }
    
    private void InitPosition (int index)
    {
        // Finds the list index whose caller key equals index. If no key matches, the loop runs to
        // the end and the last list index is used; with no entries dataIndex stays -1.
        int dataIndex = -1;
        
        foreach (var pos in _indexConversions) {
            dataIndex = pos.Key;
            
            if (pos.Value == index)
                break;
        }
        
        // Builds the centre element and SHOWN_WARLORDS_ON_SIDES neighbours on each side, wrapping
        // list indices. Example with 5 entries and dataIndex 0: i = -1 gives j = 4, i = 0 gives 0,
        // i = 1 gives 1, so keys -1, 0 and 1 hold entries 4, 0 and 1, and only key 0 is created as
        // chosen. With fewer entries than slots, the same entry fills more than one slot.
        for (int i = -SHOWN_WARLORDS_ON_SIDES; i < SHOWN_WARLORDS_ON_SIDES + 1; i++) {
            int j = dataIndex + i;
            
            while (j >= _chooseData.Count)
                j -= _chooseData.Count;
            
            while (j < 0)
                j += _chooseData.Count;

            CreateElement (_chooseData [j], i, j, i == 0);
        }
        
        // CreateElement computed positions with _curPosition still 0, so the centre element sits
        // at x 0.
        _curPosition = 0;
        
        _currentIndex = dataIndex;
        
        InitState ();
    }
    
    /// <summary>
    /// Number of elements shown on each side of the centre; InitPosition and the shift arithmetic
    /// both derive slot counts from it. WARLORD_WIDTH is the x distance between neighbouring slots.
    /// </summary>
    static int SHOWN_WARLORDS_ON_SIDES = 1;
    static float WARLORD_TWEEN_TIME = 0.2f;
    static float WARLORD_WIDTH = 250f;
    static float WARLORD_SIZE_MULTIPLIER = 2f;
    static float UNSELECTED_SIZE_MULTIPLIER = 0.6f;
    static float CHOSEN_WARLORD_SCALE_MULT = 0.8f;
    
    /// <summary>
    /// Set while a shift tween runs; further shifts are ignored until the delayed callback clears
    /// it.
    /// </summary>
    private bool _isTweening = false;
    
    /// <summary>
    /// Shifts the monsters by X coord.
    /// </summary>
    /// <param name="shift">
    /// Right: -1, Left: 1.
    /// </param>
    private void ShiftMonsters (int shift)
    {
        // The swipe sound plays before the checks, so it is heard even when a shift is rejected.
        SoundManager.Play ("int_swipe", false);
        
        if (shift != 1 && shift != -1)
            return;
        
        if (_isTweening)
            return;
        
        _isTweening = true;
        
        // Worked example with one element per side, _curPosition 0 and shift 1 (left arrow): the
        // new element gets key -2 and list index _currentIndex - 2, the new centre index is
        // _currentIndex - 1, and key 1, the far right element, is scheduled for deletion. With
        // shift -1 the new key is 2 and key -1 is deleted.
        int newElementPosition = _curPosition - shift * (SHOWN_WARLORDS_ON_SIDES + 1);
        
        int newElementIndex = _currentIndex + (-shift - shift * SHOWN_WARLORDS_ON_SIDES);
        while (newElementIndex < 0)
            newElementIndex += _chooseData.Count;
        while (newElementIndex >= _chooseData.Count)
            newElementIndex -= _chooseData.Count;
        
        int newCurrIndex = _currentIndex - shift;
        while (newCurrIndex < 0)
            newCurrIndex += _chooseData.Count;
        while (newCurrIndex >= _chooseData.Count)
            newCurrIndex -= _chooseData.Count;
        
        int indexToDelete = _curPosition + shift * SHOWN_WARLORDS_ON_SIDES;
        // Created before the loop so it is tweened with the rest. Passing shift makes
        // CreateElement place it one slot further out, at x -750 in the example, so its
        // double-width move brings it to -250.
        CreateElement (_chooseData [newElementIndex], newElementPosition, newElementIndex, false, shift);
        
        // The old centre is shrunk and greyed, and the neighbour on the incoming side becomes the
        // new centre. Every element moves one slot in the shift direction, except the entering and
        // leaving elements, which move two slots so they cross the edge: in the example key 1 goes
        // from 250 to 750.
        foreach (KeyValuePair<int, Monster> elem in _elements) {
            if (elem.Key == _curPosition) {
                HOTween.To (_elements [elem.Key].transform, WARLORD_TWEEN_TIME, new TweenParms ().Prop ("localScale", warlordPref.transform.localScale * UNSELECTED_SIZE_MULTIPLIER));
                HOTween.To (_elements [elem.Key].Image, WARLORD_TWEEN_TIME, new TweenParms ().Prop ("color", Color.gray));
                HOTween.To (_elements [elem.Key].transform.Find ("Podstavka").GetComponent<UISprite> (), WARLORD_TWEEN_TIME, new TweenParms ().Prop ("color", Color.gray));
            } else if (elem.Key == _curPosition - shift) {
                HOTween.To (_elements [elem.Key].transform, WARLORD_TWEEN_TIME, new TweenParms ().Prop ("localScale", warlordPref.transform.localScale * CHOSEN_WARLORD_SCALE_MULT));
                HOTween.To (_elements [elem.Key].Image, WARLORD_TWEEN_TIME, new TweenParms ().Prop ("color", Color.white));
                HOTween.To (_elements [elem.Key].transform.Find ("Podstavka").GetComponent<UISprite> (), WARLORD_TWEEN_TIME, new TweenParms ().Prop ("color", Color.white));
            }
            
            float newX = shift * WARLORD_WIDTH;
            if (indexToDelete == elem.Key || newElementPosition == elem.Key)
                newX = shift * WARLORD_WIDTH * 2;
            
            HOTween.To (elem.Value.transform, WARLORD_TWEEN_TIME, new TweenParms ().Prop ("localPosition", new Vector3 (elem.Value.transform.localPosition.x + newX, elem.Value.transform.localPosition.y, elem.Value.transform.localPosition.z)));
        }
        
        // After the tween the flag is cleared, labels are refreshed for the new centre, and the
        // element that left is destroyed and forgotten. indexToDelete is captured, so it refers to
        // the key computed for this shift.
        Initializer.WaitForProcedure (WARLORD_TWEEN_TIME, delegate {
            _isTweening = false;
            InitState ();
            
            Destroy (_elements [indexToDelete].gameObject);
            
            _elements.Remove (indexToDelete);
            _positionConversion.Remove (indexToDelete);
        });
        
        // Committed synchronously; the delayed InitState reads _currentIndex, and the next shift,
        // allowed only after the tween, starts from these values.
        _currentIndex = newCurrIndex;
        _curPosition -= shift;
    }
    
    
    /// <summary>
    /// Reports the centred entry by its key in the caller's dictionary.
    /// </summary>
    private void OnChooseClicked ()
    {
        _onElementChosen (_indexConversions [_currentIndex]);
    }
    
    /// <summary>
    /// Base scale of the choose sub label, captured on the first blink and reused so repeated
    /// blinks always return to it.
    /// </summary>
    private bool isLabelInited = false;
    private Vector3 labelSize;
    
    /// <summary>
    /// Bound to the choose button when the current entry is not enabled; blinks the tip label
    /// instead of choosing. Any running tween is killed and the scale reset first, so rapid clicks
    /// do not compound the 1.3 growth.
    /// </summary>
    private void OnClosedChooseClicked ()
    {
        if (!isLabelInited) {
            labelSize = chooseButtonSubLabel.transform.localScale;
            
            isLabelInited = true;
        }
        
        HOTween.Kill (chooseButtonSubLabel.transform);
        
        chooseButtonSubLabel.transform.localScale = labelSize;
        
        Holoville.HOTween.Core.TweenDelegate.TweenCallback afterBlink = delegate {
            HOTween.To (chooseButtonSubLabel.transform, 0.2f, new TweenParms ().Prop ("localScale", labelSize));
        };
        
        HOTween.To (chooseButtonSubLabel.transform, 0.2f, new TweenParms ().Prop ("localScale", labelSize * 1.3f).OnComplete (afterBlink));
    }
    
    /// <summary>
    /// Refreshes labels and the choose button for the centred entry, passing its caller key to each
    /// delegate. The button's handler is removed before one is added, so it only ever has the
    /// handler matching the current enabled state.
    /// </summary>
    public void InitState ()
    {
        chooseButtonLabel.text = _buttonDelegate (_indexConversions [_currentIndex]);
        chooseButtonSubLabel.text = _subButtonDelegate (_indexConversions [_currentIndex]);
        
        WarlordName.text = _labelDelegate (_indexConversions [_currentIndex]);
        WarlordDescr.text = _sublabelDelegate (_indexConversions [_currentIndex]);
        
        UIImageButton ui = ChooseButton.GetComponent<UIImageButton> ();
        
        bool isEnabled = _buttonEnableDelegate (_indexConversions [_currentIndex]);
        
        MyUtil.SetUIButtonSprite (isEnabled ? UIButtonType.ORANGE : UIButtonType.GREY, ui, chooseButtonLabel);
        
        ButtonEventListener.RemoveFunctionFromButton (ChooseButton);
        
        if (isEnabled)
            ButtonEventListener.AddFunctionToButton (ChooseButton, OnChooseClicked);
        else
            ButtonEventListener.AddFunctionToButton (ChooseButton, OnClosedChooseClicked);
    }
    
    /// <summary>
    /// Destroys all existing elements and starts empty maps. On the first call nothing exists yet,
    /// so it returns early and CreateElement creates the dictionaries.
    /// </summary>
    private void ClearElements ()
    {
        if (_elements == null)
            return;
        
        List<int> keys = new List<int> (_elements.Keys);
        
        foreach (int key in keys) {
            Destroy (_elements [key].gameObject);
        }

        _elements = new Dictionary<int, Monster> ();
        _positionConversion = new Dictionary<int, int> ();
        
        // Resetting to 0 makes InitPosition lay the new elements out around x 0.
        _curPosition = 0;
    }
    
    private void OnLeftArrowClick ()
    {
        ShiftMonsters (1);
    }
    
    private void OnRightArrowClick ()
    {
        ShiftMonsters (-1);
    }
    
    /// <summary>
    /// coords is the carousel key, index the list index, and shift pushes the start x one slot
    /// further out for an element that will slide in. x = (coords - _curPosition - shift) *
    /// WARLORD_WIDTH; for example key 2 with _curPosition 0 and shift -1 starts at 750.
    /// Dictionary.Add throws on a key that already exists, so each live element needs a distinct
    /// key.
    /// </summary>
    private void CreateElement (MonsterData monster, int coords, int index, bool chosen = false, float shift = 0)
    {        
        Monster elem = ((GameObject)Instantiate (warlordPref)).GetComponent<Monster> ();
        
        elem.transform.parent = WarlordContainer;
        float scale = chosen ? CHOSEN_WARLORD_SCALE_MULT : UNSELECTED_SIZE_MULTIPLIER;
        // Only x and y are multiplied; z keeps the prefab's value.
        elem.transform.localScale = new Vector3 (scale * warlordPref.transform.localScale.x, scale * warlordPref.transform.localScale.y, warlordPref.transform.localScale.z);

        elem.transform.localPosition = new Vector3 ((coords - _curPosition - shift) * WARLORD_WIDTH, 0f, 0f);
        
        elem.name = "warlord_" + coords;
        
        elem.Data = monster;
        
        elem.Image.color = chosen ? Color.white : Color.gray;
		elem.transform.Find ("Podstavka").GetComponent<UISprite> ().color = chosen ? Color.white : Color.gray;
		elem.transform.Find ("Class").GetComponent<UISprite> ().spriteName = elem.Data.GetClassSprite ();
        elem.GetMonsterRect ();
        
        if (_elements == null)
            _elements = new Dictionary<int, Monster> ();
        if (_positionConversion == null)
            _positionConversion = new Dictionary<int, int> ();
        
        _elements.Add (coords, elem);
        _positionConversion.Add (coords, index);
    }

    // Use this for initialization
    void Start ()
    {
        // Arrows and swipes share the same handlers, so both go through the _isTweening guard in
        // ShiftMonsters.
        ButtonEventListener.AddFunctionToButton (LeftArrow, OnLeftArrowClick);
        ButtonEventListener.AddFunctionToButton (RightArrow, OnRightArrowClick);
        ButtonEventListener.AddFunctionToButton (resetButton, OnResetClicked);
        
        GetComponent<Slider> ().InitSlider (OnRightArrowClick, OnLeftArrowClick);
        
        Resize ();
    }
    
    /// <summary>
    /// Opens a confirmation dialog with a handler that hides it and one that, through a fade,
    /// replaces the player's current warlord with a downgraded form of the matching base warlord
    /// and updates whichever backpack or army view is open.
    /// </summary>
    void OnResetClicked ()
    {
        Common.VoidDelegate afterShowingConf = delegate {
            Common.VoidDelegate resetWarlord = delegate {
                WindowManager.HideWindow (DialogWindow.NAME);
                WindowManager.HideWindow (NAME);
                
                // Open windows that show the old warlord are closed or reset before the data
                // changes.
                if (MonsterCompareWindow.IsInstantiatedAndShown ()) {
                    WindowManager.HideWindow (MonsterCompareWindow.NAME);
                }
                
                if (FuseWindow.IsInstantiatedAndShown ()) {
                    FuseWindow.instance.OnTargetClick (true);
                }
                
                if (EvolveWindow.IsInstantiatedAndShown ()) {
                    EvolveWindow.instance.EmptyAll ();
                    
                    var newFilters = BackpackUnitsController.instance.curFilters;
                    
                    BackPackWindow.instance.ShowByFilter (newFilters);
                }
                
                MonsterData curWarlord = UserDataStorage.GetWarlordMonsterData ();
                
                MonsterData warlord = null;
                
                bool done = false;
                // Looks for the start army whose warlord, followed along next_evolve_step until
                // its rarity matches the current warlord's or the chain ends, is the current
                // warlord. Key 0 is skipped. The done flag keeps the first match while the loop
                // continues over the remaining keys.
                foreach (int key in PlayerDataHelper.StartArmies.Keys) {
                    if (key == 0)
                        continue;
                    
                    MonsterData cur = MonsterDataHelper.GetMonsterDataById (PlayerDataHelper.StartArmies [key].warlordId);
                    
                    while (cur.rarity != curWarlord.rarity
                            && MonsterDataHelper.GetMonsterDataById (cur.next_evolve_step) != null)
                        cur = MonsterDataHelper.GetMonsterDataById (cur.next_evolve_step);
                    
                    if (cur.monster_id == curWarlord.monster_id && !done) {
                        warlord = MonsterDataHelper.GetMonsterDataById (PlayerDataHelper.StartArmies [key].warlordId);
                        
                        // From that base form, warlord is advanced along its evolution chain until
                        // its rarity equals Constants.warlord_downgrade_rarity; the loop only runs
                        // while cur's rarity is within warlord's max_rarity.
                        while ((int) warlord.rarity != Constants.warlord_downgrade_rarity
                                && (int) cur.rarity <= (int) warlord.max_rarity) {
                            warlord = MonsterDataHelper.GetMonsterDataById (warlord.next_evolve_step);
                        }
                        
                        done = true;
                    }
                }
                
                // Same search over purchasable warlords, used only when no start army matched.
                if (!done) {
                    for (int j = 0; j < WarlordBuyDataHelper.warlordsToBuy.Count; j++) {
                        MonsterData cur = MonsterDataHelper.GetMonsterDataById (WarlordBuyDataHelper.warlordsToBuy [j].monsterId);
                        
                        while (cur.rarity != curWarlord.rarity
                                && MonsterDataHelper.GetMonsterDataById (cur.next_evolve_step) != null)
                            cur = MonsterDataHelper.GetMonsterDataById (cur.next_evolve_step);
                        
                        if (cur.monster_id == curWarlord.monster_id && !done) {
                            warlord = MonsterDataHelper.GetMonsterDataById (WarlordBuyDataHelper.warlordsToBuy [j].monsterId);
                            
                            while ((int) warlord.rarity != Constants.warlord_downgrade_rarity
                                    && (int) cur.rarity <= (int) warlord.max_rarity) {
                                warlord = MonsterDataHelper.GetMonsterDataById (warlord.next_evolve_step);
                            }
                            
                            done = true;
                        }
                    }
                }
                
                // The code below dereferences warlord, so one of the searches must have matched.
                // The old warlord's skin is deactivated; the new one gets player ownership, the
                // old army place, full mega-evolve inborn modifiers, a level check and recounted
                // set bonuses before it is stored and made the warlord.
                UserDataStorage.DeactivateSkin (curWarlord.monster_id);
                
                warlord.ApplyPlayerSkin ();
                
                warlord.ArmyPlace = curWarlord.ArmyPlace;
                warlord.Owner = MonsterData.OwnerType.PLAYER;
                
                warlord.ApplyInbornModifiers (warlord.CreateFullMegaEvolveInbornModifier (false, false, false), false, false, false);
                warlord.CheckForNewLevel ();
                warlord.RecountSetBonuses ();
                
                UserDataStorage.PlaceMonsterToBackpack (warlord, true, true, false);
                UserDataStorage.WarlordRealId = warlord.real_id;
                
                // Three ways to swap the old warlord for the new one: through the army controller
                // when the team panel is shown and the old one is not in the backpack army list,
                // through the backpack lists when the backpack window is shown, and otherwise only
                // in stored data.
                if (!BackpackUnitsController.instance.armyInBackpack.Contains (curWarlord)
                        && TeamPanelWindow.IsInstantiatedAndShown ()) {
                    BackPackArmyController.instance.RemoveUnitFromArmy ((ArmyMonster)curWarlord.GetBackPackMonster ());
                    UserDataStorage.RemoveUnitFromArmyToBackpack (curWarlord.ArmyPlace, false);
                    
                    UserDataStorage.RemoveMonsterFromBackpack (curWarlord, false);
                    
                    UserDataStorage.PlaceUnitToArmyFromBackpack (curWarlord.ArmyPlace, warlord, true, false);
                    
                    BackPackArmyController.instance.PlaceArmyUnit (warlord.ArmyPlace, warlord);
                } else if (BackPackWindow.IsInstantiatedAndShown ()) {
                    UserDataStorage.RemoveMonsterFromBackpack (curWarlord);
                    
                    BackpackUnitsController.instance.armyInBackpack.Remove (curWarlord);
                    BackpackUnitsController.instance.armyInBackpack.Add (warlord);
                    
                    // The replacement entry wraps the new warlord as a heap of one real id.
                    HeapedMonsterData hmd = new HeapedMonsterData ();
                    
                    hmd.data = warlord;
                    
                    hmd.realIds = new List<int> () { warlord.real_id };
                    
                    BackpackUnitsController.instance.ReplaceCurMonster (curWarlord, hmd);
                    
                    BackpackUnitsController.instance.reInitMonsterPlaces ();
                } else {
                    UserDataStorage.RemoveUnitFromArmyToBackpack (curWarlord.ArmyPlace, false);
                    
                    UserDataStorage.RemoveMonsterFromBackpack (curWarlord, false);
                    
                    UserDataStorage.PlaceUnitToArmyFromBackpack (curWarlord.ArmyPlace, warlord, true, false);
                }
            };
            
            WindowManager.instance.TweenWindowChangeFadeWithDelegate (resetWarlord, 1f, null);
        };
        
        Common.VoidDelegate hideConfirm = delegate {
            WindowManager.HideWindow (DialogWindow.NAME);
        };
        
        DialogWindow.ShowDialogWindow (DialogWindow.DialogType.ResetWarlord, hideConfirm, afterShowingConf);
    }
    
    /// <summary>
    /// Fits the window to the screen: the frame spans the world width plus 16, the carousel clip
    /// area and background span the screen width, centred items sit on x 0, and the arrows sit 20
    /// units inside each edge.
    /// </summary>
    public override void Resize ()
    {
        base.Resize ();

        frame.localScale = new Vector3 (Initializer.instance.GetWorldWidth () + 16f, frame.localScale.y, frame.localScale.z);
        
        // scroll part
        float width = Initializer.instance.RightScreenPos () - Initializer.instance.LeftScreenPos ();
        WarlordContainer.parent.GetComponent<UIPanel> ().clipRange = new Vector4 (0f, 70f, width, 1000f);
        WarlordContainer.parent.position = new Vector3 (0f, WarlordContainer.parent.position.y, WarlordContainer.parent.position.z);
        
        WarlordName.transform.position = new Vector3 (0f, WarlordName.transform.position.y, WarlordName.transform.position.z);
        WarlordDescr.transform.position = new Vector3 (0f, WarlordDescr.transform.position.y, WarlordDescr.transform.position.z);

        LeftArrow.transform.position = new Vector3 (Initializer.instance.LeftScreenPos () + 20f, LeftArrow.transform.position.y, LeftArrow.transform.position.z);
        RightArrow.transform.position = new Vector3 (Initializer.instance.RightScreenPos () - 20f, RightArrow.transform.position.y, RightArrow.transform.position.z);

        bg.GetComponent<UISprite> ().MakePixelPerfect ();
        // Scales the background to the screen width keeping its pixel-perfect aspect: a native
        // 1000 by 500 sprite on an 800 wide screen gives k 1.25 and a height of 400.
        float k = bg.localScale.x / width;
        
        bg.localScale = new Vector3 (width, bg.localScale.y / k, bg.localScale.z);
        
        bg.position = new Vector3 (0f, bg.position.y, bg.position.z);
        
        // If y plus half the height is below TopScreenPos, the background is moved so that edge
        // lies on TopScreenPos; likewise, if y minus half the height is above BottomScreenPos,
        // that edge is moved onto BottomScreenPos.
        if (bg.position.y + bg.localScale.y / 2 < Initializer.instance.TopScreenPos ())
            bg.position = new Vector3 (0f, Initializer.instance.TopScreenPos () - bg.localScale.y / 2, bg.position.z);
        
        if (bg.position.y - bg.localScale.y / 2 > Initializer.instance.BottomScreenPos ())
            bg.position = new Vector3 (0f, Initializer.instance.BottomScreenPos () + bg.localScale.y / 2, bg.position.z);
        
        // The description wraps 40 units narrower than the screen.
        WarlordDescr.lineWidth = (int) width - 40;
    }
    
    /// <summary>
    /// Hides the top panel if it was visible and remembers to restore it in Hide; if no panel
    /// instance exists, it is flagged to hide when created. The slider is activated after a 0.1
    /// second delay rather than at once.
    /// </summary>
    public override void Show ()
    {
        base.Show ();
        
        if (!TopPanel.instance.isHided) {
            _showTopPanelOnHide = true;
            
            if (TopPanel.instance != null)
                TopPanel.instance.hide (0f);
            else
                TopPanel.hideOnCreation = true;
        }
        
        Common.VoidDelegate setMode = delegate {
            GetComponent<Slider> ().SetActive ();
        };
        
        Initializer.WaitForProcedure (0.1f, setMode);
    }
    
    /// <summary>
    /// True only when Show hid the top panel, so Hide restores it just once.
    /// </summary>
    private bool _showTopPanelOnHide = false;
    
    /// <summary>
    /// Stops slider input, including a press in progress, before hiding.
    /// </summary>
    public override void Hide ()
    {
        GetComponent<Slider> ().activeSlider = false;
        GetComponent<Slider> ().mouseDown = false;
        base.Hide ();
        
        if (_showTopPanelOnHide) {
            _showTopPanelOnHide = false;
            
            TopPanel.instance.show ();
        }
    }
    
    /// <summary>
    /// Assigned outside this class; Resize scales frame to the world width and bg to the screen
    /// width.
    /// </summary>
    public Transform frame;
    public Transform bg;
}
