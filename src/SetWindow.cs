/*
 * Builds and animates a scrollable window with three tabs: uncollected sets, collected selections
 * and a bestiary of monster families. Each tab change goes through SetLayout, which records the
 * tab, refreshes the title, highlights the tab button and calls one builder. The builders destroy
 * the set and collected rows, hide the bestiary rows, lay out new rows at fixed vertical gaps and
 * size the drag collider to fit them. ShowWindow fades the backdrop in and then the buttons,
 * container and rows; it reads the row lists, so SetLayout must run before it. Child objects are
 * found by path on first use and cached.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using CodeStage.AntiCheat.ObscuredTypes;

public class SetWindow : WindowScriptCore<SetWindow> {
	public enum ShowType {
		Collected,
		Available,
		Bestiary
	}

	/// <summary>
	/// Vertical distance between rows on the available tab; RemoveSet also uses it to shift the
	/// rows below a removed one up by one slot.
	/// </summary>
	public static readonly float ELEMENTS_GAP = 170f;

	public static readonly float COMPLETED_ELEMENTS_GAP = 165f;

	public static readonly float BESTIARY_ELEMENTS_GAP = 165f;

	/// <summary>
	/// Duration in seconds of the backdrop fade and of the row shift after a removal.
	/// </summary>
	public static readonly float CHANGES_TWEEN_TIME = 0.2f;

	/// <summary>
	/// Cleared while the reward fade animation runs and set again when it ends.
	/// </summary>
	public static bool isClickable = true;
	
	/// <summary>
	/// Loads the prefab from Resources on first access and keeps it in a static field, so every
	/// window instance shares one loaded copy.
	/// </summary>
	private static GameObject setElementPrefab {
		get {
			if (_setElementPrefab == null) {
				_setElementPrefab = Resources.Load("Prefabs/SetElement") as GameObject;
			}
			return _setElementPrefab;
		}
	}

	private static GameObject setElementCompletedPrefab {
		get {
			if (_setElementCompletedPrefab == null) {
				_setElementCompletedPrefab = Resources.Load("Prefabs/SetCollectedElement") as GameObject;
			}
			return _setElementCompletedPrefab;
		}
	}

	private static GameObject bestiaryPrefab {
		get {
			if (_bestiaryPrefab == null) {
				_bestiaryPrefab = Resources.Load("Prefabs/BestiaryElement") as GameObject;
			}
			return _bestiaryPrefab;
		}
	}

	private static GameObject _setElementPrefab;
	private static GameObject _setElementCompletedPrefab;
	private static GameObject _bestiaryPrefab;

	private UISprite _fade;
	private UIPanel _rewardFade;
	private Transform _setContainer;

	private GameObject _closeButton;
	private GameObject _knownButton;
	private GameObject _ownedButton;
	private GameObject _bestiaryButton;
	private BoxCollider _collider;
	private UIDraggablePanel _dragPanel;

	private UILabel _title;
	private UILabel _subtitle;

	private ShowType _curShowType;

	/// <summary>
	/// Like the other child getters below, finds the object by its path under this window on first
	/// access and caches it, so the hierarchy must contain that path.
	/// </summary>
	private UISprite fade {
		get {
			if (_fade == null) {
				_fade = transform.Find ("BackContainer/Fade").GetComponent<UISprite> ();
			}
			return _fade;
		}
	}

	private UIPanel rewardFade {
		get {
			if (_rewardFade == null) {
				_rewardFade = transform.Find ("BackContainer/RewardFade").GetComponent<UIPanel> ();
			}
			return _rewardFade;
		}
	}

	private Transform setContainer {
		get {
			if (_setContainer == null) {
				_setContainer = transform.Find ("SetAnchor/SetContainer");
			}
			return _setContainer;
		}
	}

	private GameObject closeButton {
		get {
			if (_closeButton == null) {
				_closeButton = transform.Find ("RightAnchor/CloseButton").gameObject;
			}
			return _closeButton;
		}
	}

	private GameObject knownButton {
		get {
			if (_knownButton == null) {
				_knownButton = transform.Find ("RightAnchor/KnownButton").gameObject;
			}
			return _knownButton;
		}
	}

	private GameObject ownedButton {
		get {
			if (_ownedButton == null) {
				_ownedButton = transform.Find ("RightAnchor/OwnedButton").gameObject;
			}
			return _ownedButton;
		}
	}

	private GameObject bestiaryButton {
		get {
			if (_bestiaryButton == null) {
				_bestiaryButton = transform.Find ("RightAnchor/BestiaryButton").gameObject;
			}
			return _bestiaryButton;
		}
	}

	private BoxCollider dragCollider {
		get {
			if (_collider == null) {
				_collider = transform.Find ("SetAnchor/SetContainer/DragObject").GetComponent<BoxCollider> ();
			}
			return _collider;
		}
	}

	private UIDraggablePanel dragPanel {
		get {
			if (_dragPanel == null) {
				_dragPanel = setContainer.GetComponent<UIDraggablePanel>();
			}
			return _dragPanel;
		}
	}

	private UILabel title {
		get {
			if (_title == null) {
				_title = transform.Find("SetAnchor/SetContainer/Label").GetComponent<UILabel>();
			}
			return _title;
		}
	}

	private UILabel subtitle {
		get {
			if (_subtitle == null) {
				_subtitle = transform.Find("SetAnchor/SetContainer/SubLabel").GetComponent<UILabel>();
			}
			return _subtitle;
		}
	}

	/// <summary>
	/// Rows of each tab; created together by whichever builder runs first and read by ShowWindow,
	/// so they are null until SetLayout has run once.
	/// </summary>
	private List<SetElement> _shownSets;
	private List<SetCollectedElement> _shownCollected;
    private List<BestiaryElement> _shownBestiary;

	/// <summary>
	/// Set in Start; before that the builders skip moving the drag panel.
	/// </summary>
	private bool started;

    /// <summary>
    /// Rebuilds whichever tab is currently selected, for example after the underlying data changed.
    /// </summary>
    public void UpdateCurrent()
    {
        SetLayout(this._curShowType);
    }

	/// <summary>
	/// Builds the available tab, shows the window, then scrolls the drag panel to its start
	/// position and presses and releases it so it settles there and refreshes its scrollbars.
	/// </summary>
	public void ShowAvailableSets() {
		SetLayout (ShowType.Available);
		ShowWindow ();
		this.dragPanel.MoveToLocalPosition (new Vector3 (68, -30, 0));
		this.dragPanel.Press (true);
		this.dragPanel.Press (false);
		this.dragPanel.UpdateScrollbars ();
	}

	public void ShowCollectedSets() {
		SetLayout (ShowType.Collected);
		ShowWindow ();
		this.dragPanel.MoveToLocalPosition (new Vector3 (68, -30, 0));
		this.dragPanel.Press (true);
		this.dragPanel.Press (false);
		this.dragPanel.UpdateScrollbars ();
	}

	/// <summary>
	/// Has an effect only while the available tab is shown. Every row lower than the removed one
	/// (smaller y) tweens up by ELEMENTS_GAP; for example, removing the row at -340 moves the row
	/// at -510 to -340 and the row at -680 to -510.
	/// </summary>
	public void RemoveSet(SetElement element) {
		if (_curShowType == ShowType.Available) {
			float pos = element.transform.localPosition.y;
			_shownSets.Remove(element);
			GameObject.Destroy(element.gameObject);
			foreach (SetElement el in _shownSets) {
				if (el.transform.localPosition.y < pos) {
					HOTween.To(el.transform, CHANGES_TWEEN_TIME, new TweenParms()
					         .Prop("localPosition", el.transform.localPosition + new Vector3(0,ELEMENTS_GAP,0)));
				}
			}
			// The drag panel is pressed now and released 0.1 s later through
			// Initializer.WaitForProcedure, while the rows are already moving.
			this.dragPanel.Press (true);
			Common.VoidDelegate progressFunc = () => {
				this.dragPanel.Press (false);
			};
			Initializer.WaitForProcedure (0.1f, progressFunc);
		}
	}

	/// <summary>
	/// Fades the reward overlay to full alpha in 0.4 s, holds it for 1.5 s, fades it out in 0.4 s,
	/// and only then makes the window clickable again, about 2.3 s in total.
	/// </summary>
	public void TweenRewardFade() {
        isClickable = false;
        TweenDelegate.TweenCallback fadeOut = () => {
            HOTween.To(rewardFade, 0.4f, new TweenParms().Prop("alpha", 0).Delay(1.5f)
                       .OnComplete(()=>{
                           isClickable = true;
                       }));
        };
        HOTween.To(rewardFade, 0.4f, new TweenParms().Prop("alpha", 1).OnComplete(fadeOut));
	}

    /// <summary>
    /// The bestiary title counts monsters across all families and how many of them are known; the
    /// other tabs show a shared title plus a per-tab subtitle.
    /// </summary>
    public void UpdateTitle()
    {
        if(_curShowType == ShowType.Bestiary)
        {
            int count = 0, known = 0;
            List<ObscuredInt> obscKnown = UserDataStorage.KnownBackpackMonsters;

            // GetFamilies is called repeatedly here but returns its cached list after the first
            // call when any family exists. Example: families of 3 and 2 monsters with 2 known ids
            // give known 2 and total 5.
            for(int i = 0; i < GetFamilies().Count; i++)
            {
                count += GetFamilies()[i].Count;
                for (int j = 0; j < GetFamilies()[i].Count; j++)
                {
                    if(obscKnown.Contains(GetFamilies()[i][j].monster_id))
                    {
                        known++;
                    }
                }
            }

            this.title.text = Localization.instance.Get("#set_window_bestiary_title")
                .Replace("%known%", known + string.Empty)
                .Replace("%total%", count + string.Empty);
        } else
        {
            // The subtitle key is built from the enum name, such as
            // "#set_window_subtitle_Available". The Replace calls apply only to that subtitle
            // text, not to the title in front of it; %val% becomes the number of known sets that
            // are not actual.
            this.title.text = Localization.instance.Get("#set_window_title") + " " + Localization.instance.Get("#set_window_subtitle_" + _curShowType)
				.Replace("%val%", UserDataStorage.KnownSets.FindAll(x => 
				                                                    !UserDataStorage.IsSetActual(x.id)).Count + string.Empty)
				.Replace("%maxVal%",Constants.max_uncollected_set_num + string.Empty);
        }

        this.subtitle.text = string.Empty;
    }

	/// <summary>
	/// Wires the close and tab buttons and hides the reward overlay; started lets later rebuilds
	/// reposition the drag panel.
	/// </summary>
	void Start() {
		ButtonEventListener.AddFunctionToButton(closeButton, OnCloseClicked);
		ButtonEventListener.AddFunctionToButton(ownedButton, OnOwnedClicked);
        ButtonEventListener.AddFunctionToButton(bestiaryButton, OnBestiaryClicked);
        ButtonEventListener.AddFunctionToButton(knownButton, OnKnownClicked);

        started = true;

		rewardFade.alpha = 0f;
	}

	void ShowWindow() {

		// The effect is detached before Destroy because Destroy only takes effect at the end of
		// the frame; left as a child, Find would keep returning it and the loop would never end.
		while (transform.Find ("LEVEL_VICTORY_SPARKS_Effect") != null) {
			Transform effect = transform.Find ("LEVEL_VICTORY_SPARKS_Effect");
			effect.gameObject.SetActive(false);
			effect.parent = WindowManager.instance.transform;
			Destroy(effect.gameObject);
		}

		WindowManager.ShowWindow (NAME);

		// Every element starts fully transparent so that the sequence below fades it in from
		// nothing each time the window opens.
		fade.alpha = 0;

		for (int i = 0; i < _shownSets.Count; i++) {
			_shownSets [i].TweenAlpha (0, 0);
		}

		for (int i = 0; i < _shownCollected.Count; i++) {
			_shownCollected [i].TweenAlpha (0, 0);
		}

        for(int i = 0; i < _shownBestiary.Count; i++)
        {
            _shownBestiary[i].TweenAlpha(0f, 0f);
        }

        closeButton.GetComponent<UIPanel>().alpha = 0f;
        knownButton.GetComponent<UIPanel>().alpha = 0f;
        ownedButton.GetComponent<UIPanel>().alpha = 0f;
        bestiaryButton.GetComponent<UIPanel>().alpha = 0f;
        setContainer.GetComponent<UIPanel>().alpha = 0f;

		// Runs only after the backdrop reaches 0.8 alpha, so the buttons, container and rows
		// appear after the backdrop rather than with it.
		TweenDelegate.TweenCallback callback = () => {
            HOTween.To(closeButton.GetComponent<UIPanel>(), 0.2f, new TweenParms().Prop("alpha", 1f));
            HOTween.To(knownButton.GetComponent<UIPanel>(), 0.2f, new TweenParms().Prop("alpha", 1f));
            HOTween.To(ownedButton.GetComponent<UIPanel>(), 0.2f, new TweenParms().Prop("alpha", 1f));
            HOTween.To(bestiaryButton.GetComponent<UIPanel>(), 0.2f, new TweenParms().Prop("alpha", 1f));
            HOTween.To(setContainer.GetComponent<UIPanel>(), 0.2f, new TweenParms().Prop("alpha", 1f));

			for (int i = 0; i < _shownSets.Count; i++) {
				_shownSets [i].TweenAlpha (1, 0.2f);
			}
			
			for (int i = 0; i < _shownCollected.Count; i++) {
				_shownCollected [i].TweenAlpha (1, 0.2f);
			}

            for(int i = 0; i < _shownBestiary.Count; i++)
            {
                _shownBestiary[i].TweenAlpha(1f, 0.2f);
            }
		};

		HOTween.To (fade, CHANGES_TWEEN_TIME, new TweenParms ().Prop ("alpha", 0.8f)
				.OnComplete (callback));
	}
	
	/// <summary>
	/// Central tab switch: stores the type first because UpdateTitle and later calls read
	/// _curShowType, then updates the title, highlights exactly one tab button and builds the
	/// matching rows.
	/// </summary>
	private void SetLayout(ShowType type) {
		_curShowType = type;

        UpdateTitle();
	
		List<SetData> sets = new List<SetData>();

        knownButton.GetComponent<TabButton>().SetHightlighted(type == ShowType.Available);
        ownedButton.GetComponent<TabButton>().SetHightlighted(type == ShowType.Collected);
        bestiaryButton.GetComponent<TabButton>().SetHightlighted(type == ShowType.Bestiary);

        if (type == ShowType.Collected)
        {
            ShowCollected();
        }
		else if (type == ShowType.Available) {
			// FindAll returns a new list, so the sort below does not reorder
			// UserDataStorage.KnownSets itself.
			sets = UserDataStorage.KnownSets;
			sets = sets.FindAll(x => 
			                               !UserDataStorage.IsSetActual (x.id));
			// Sets with more collected parts come first and equal counts sort by ascending id, as
			// long as ids differ by less than 100. Example: x id 5 with 2 collected, y id 3 with 1
			// gives 2 - 100 = -98, so x comes first.
			sets.Sort (delegate(SetData x, SetData y) {
				return x.id - y.id + (y.collectedNum() - x.collectedNum())*100;
			});

			ShowSets(sets);
		} else if (type == ShowType.Bestiary)
        {
            ShowBestiary();
        }
	}

	/// <summary>
	/// Lists are created lazily here because any of the three builders may run first.
	/// </summary>
	private void ShowSets(List<SetData> sets) {

		if (_shownSets == null) {
			_shownSets = new List<SetElement> ();
		}

		if (_shownCollected == null) {
			_shownCollected = new List<SetCollectedElement> ();
		}

        if (_shownBestiary == null)
        {
            _shownBestiary = new List<BestiaryElement>();
        }

		// Removes from the front once per original element, destroying each game object so that no
		// old row is left on screen.
		int num = _shownSets.Count;
		for (int i=num; i>0; i--) {
			GameObject.Destroy(_shownSets[0].gameObject);
			_shownSets.RemoveAt(0);
		}

        num = _shownCollected.Count;
		for (int i=num; i>0; i--) {
			GameObject.Destroy(_shownCollected[0].gameObject);
            _shownCollected.RemoveAt(0);
		}

        // Bestiary rows are only hidden, not destroyed, so ShowBestiary can reuse them instead of
        // creating them again.
        num = _shownBestiary.Count;
        for (int i = num; i > 0; i--)
        {
            _shownBestiary[i - 1].gameObject.SetActive(false);
        }

		for (int i=0; i<sets.Count; i++) {
			// Row i sits at y = -(i + 1) * ELEMENTS_GAP, so the first row is at -170 and the tab
			// starts one gap below the container's origin.
			SetElement el = CreateSetElement(setContainer, new Vector3(0, (i+1)*-ELEMENTS_GAP, 0), sets[i]);
			_shownSets.Add(el);
		}

		// The collider spans one gap more than the rows and is centred at minus half its height so
		// it reaches from y = 0 downward; with 4 sets it is 850 high and centred at -425.
		dragCollider.size = new Vector3 (dragCollider.size.x, (sets.Count+1)*ELEMENTS_GAP, dragCollider.size.z);
		dragCollider.center = new Vector3 (dragCollider.center.x, -dragCollider.size.y/2, dragCollider.center.z);

		if (started) {
			this.dragPanel.MoveToLocalPosition (new Vector3 (68, -30, 0));
			this.dragPanel.Press (true);
			this.dragPanel.Press (false);
		}

		// Dragging is turned on only when there are more than three rows; with three or fewer the
		// list stays fixed.
		dragCollider.enabled = sets.Count > 3;
	}

	private void ShowCollected() {
		
		if (_shownSets == null) {
			_shownSets = new List<SetElement> ();
		}
		
		if (_shownCollected == null) {
			_shownCollected = new List<SetCollectedElement> ();
		}

        if (_shownBestiary == null)
        {
            _shownBestiary = new List<BestiaryElement>();
        }
		
		int num = _shownSets.Count;
		for (int i=num; i>0; i--) {
			GameObject.Destroy(_shownSets[0].gameObject);
			_shownSets.RemoveAt(0);
		}
		
		num = _shownCollected.Count;
		for (int i=num; i>0; i--) {
			GameObject.Destroy(_shownCollected[0].gameObject);
			_shownCollected.RemoveAt(0);
		}

        num = _shownBestiary.Count;
        for (int i = num; i > 0; i--)
        {
            _shownBestiary[i - 1].gameObject.SetActive(false);
        }

        // Fixed set of selection keys, each tried as one row; all start with the value false.
        Dictionary<string, bool> selections = new Dictionary<string, bool>();
        selections.Add("warlord", false);
        selections.Add("all", false);
        selections.Add("human", false);
        selections.Add("beast", false);
        selections.Add("demon", false);
        selections.Add("attack", false);
        selections.Add("defence", false);
        selections.Add("hp", false);
        selections.Add("range", false);
        selections.Add("male", false);
        selections.Add("female", false);

        int shownCount = 0;
        foreach(KeyValuePair<string, bool> pair in selections)
        {
            // x is 20 plus half of the width beyond 800, so a world width of 1024 gives 132; y
            // uses shownCount so accepted rows stay contiguous.
            SetCollectedElement el = CreateCollectedElement(setContainer, new Vector3(20f + (Initializer.instance.GetWorldWidth() - 800f)/2, (shownCount + 1) * -COMPLETED_ELEMENTS_GAP, 0));
            // InitSelection decides whether this selection is shown; a rejected row is destroyed
            // and its slot is taken by the next key, as shownCount does not advance.
            if(el.InitSelection(pair.Key, pair.Value))
            {
                shownCount++;
                _shownCollected.Add(el);
            } else
            {
                Destroy(el.gameObject);
            }
        }

		dragCollider.size = new Vector3 (dragCollider.size.x, (shownCount+1)*COMPLETED_ELEMENTS_GAP, dragCollider.size.z);
		dragCollider.center = new Vector3 (dragCollider.center.x, -dragCollider.size.y/2, dragCollider.center.z);

		if (started) {
			this.dragPanel.MoveToLocalPosition (new Vector3 (68, -30, 0));
			this.dragPanel.Press (true);
			this.dragPanel.Press (false);
		}

        dragCollider.enabled = shownCount > 3;
	}

    /// <summary>
    /// Builds the bestiary rows once and afterwards only reactivates them and asks each to recount
    /// its family, so the family list is read once per window.
    /// </summary>
    private void ShowBestiary()
    {
        if (_shownSets == null)
        {
            _shownSets = new List<SetElement>();
        }

        if (_shownCollected == null)
        {
            _shownCollected = new List<SetCollectedElement>();
        }

        if (_shownBestiary == null)
        {
            _shownBestiary = new List<BestiaryElement>();
        }

        int num = _shownSets.Count;
        for (int i = num; i > 0; i--)
        {
            GameObject.Destroy(_shownSets[0].gameObject);
            _shownSets.RemoveAt(0);
        }

        num = _shownCollected.Count;
        for (int i = num; i > 0; i--)
        {
            GameObject.Destroy(_shownCollected[0].gameObject);
            _shownCollected.RemoveAt(0);
        }

        // Holds the row count used to size the drag collider on either branch.
        int famLength = 0;
        if (_shownBestiary.Count == 0)
        {
            List<List<MonsterData>> families = GetFamilies();
            famLength = families.Count;
            for (int i = 0; i < families.Count; i++)
            {
                // Half of any width beyond 780 is added as a left offset, never negative; a world
                // width of 1024 gives 122, placing rows at x = 72.
                float left = Initializer.instance.GetWorldWidth() - 100 - 680f;
                left = Mathf.Max(0, left) / 2f;
                BestiaryElement el = CreateBestiaryElement(setContainer, new Vector3(-50f + left, (i + 1) * -BESTIARY_ELEMENTS_GAP, 0), families[i]);
                _shownBestiary.Add(el);
            }
        } else
        {
            foreach(BestiaryElement el in _shownBestiary)
            {
                el.gameObject.SetActive(true);
                el.RecountFamily();
            }
            famLength = _shownBestiary.Count;
        }

        dragCollider.size = new Vector3(dragCollider.size.x, (famLength + 1) * BESTIARY_ELEMENTS_GAP, dragCollider.size.z);
        dragCollider.center = new Vector3(dragCollider.center.x, -dragCollider.size.y / 2, dragCollider.center.z);

        if (started)
        {
            this.dragPanel.MoveToLocalPosition(new Vector3(68, -30, 0));
            this.dragPanel.Press(true);
            this.dragPanel.Press(false);
        }

        dragCollider.enabled = famLength > 3;
    }

	private void OnCloseClicked() {
		WindowManager.HideWindow (NAME);
	}

	/// <summary>
	/// Each tab button rebuilds only when its tab is not already shown, so repeated clicks do
	/// nothing.
	/// </summary>
	private void OnKnownClicked() {
		if (_curShowType != ShowType.Available) {
			SetLayout (ShowType.Available);
		}
	}

	private void OnOwnedClicked() {
		if (_curShowType != ShowType.Collected) {
			SetLayout (ShowType.Collected);
		}
	}

    private void OnBestiaryClicked()
    {
        if (_curShowType != ShowType.Bestiary)
        {
            SetLayout(ShowType.Bestiary);
        }
    }

	/// <summary>
	/// Copies the prefab's scale and rotation onto the clone before parenting and placing it, then
	/// initialises the row from the set data and resizes it.
	/// </summary>
	private static SetElement CreateSetElement(Transform parent, Vector3 localPosition, SetData data) {
		GameObject cell = (GameObject)GameObject.Instantiate (setElementPrefab);
		cell.transform.localScale = SetWindow.setElementPrefab.transform.localScale;
		cell.transform.localRotation = SetWindow.setElementPrefab.transform.localRotation;
		cell.transform.parent = parent;
		cell.transform.localPosition = localPosition;
		
		SetElement script = cell.GetComponent<SetElement>();
		script.InitSet(data);
		script.Resize();
		
		return script;
	}

	/// <summary>
	/// Same placement steps as CreateSetElement, but the row gets no data here; ShowCollected calls
	/// InitSelection on it afterwards.
	/// </summary>
	private static SetCollectedElement CreateCollectedElement(Transform parent, Vector3 localPosition) {
		GameObject cell = (GameObject)GameObject.Instantiate (setElementCompletedPrefab);
		cell.transform.localScale = SetWindow.setElementCompletedPrefab.transform.localScale;
		cell.transform.localRotation = SetWindow.setElementCompletedPrefab.transform.localRotation;
		cell.transform.parent = parent;
		cell.transform.localPosition = localPosition;

		SetCollectedElement script = cell.GetComponent<SetCollectedElement>();
		script.Resize();

		return script;
	}

    /// <summary>
    /// Takes scale and rotation from the collected-element prefab, then initialises the row with
    /// its monster family.
    /// </summary>
    private static BestiaryElement CreateBestiaryElement(Transform parent, Vector3 localPos, List<MonsterData> family)
    {
        GameObject cell = (GameObject)GameObject.Instantiate(bestiaryPrefab);
        cell.transform.localScale = SetWindow.setElementCompletedPrefab.transform.localScale;
        cell.transform.localRotation = SetWindow.setElementCompletedPrefab.transform.localRotation;
        cell.transform.parent = parent;
        cell.transform.localPosition = localPos;

        BestiaryElement script = cell.GetComponent<BestiaryElement>();
        script.InitFamily(family);

        return script;
    }

	/// <summary>
	/// The tutorial trigger fires only when the window goes from hidden to shown. Title and
	/// subtitle are then placed at x = (world width - 170) / 2, for example 427 for a width of
	/// 1024.
	/// </summary>
	public override void Show ()
	{
		if (!isShown) {
			TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.SET_WINDOW_OPENED);
		}
		base.Show ();

		title.transform.localPosition = new Vector3 ((Initializer.instance.GetWorldWidth() - 170)/2, title.transform.localPosition.y, title.transform.localPosition.z);
		subtitle.transform.localPosition = new Vector3 ((Initializer.instance.GetWorldWidth() - 170)/2, subtitle.transform.localPosition.y, subtitle.transform.localPosition.z);
	}

	public override void Hide ()
	{
		base.Hide ();
	}

    /// <summary>
    /// Cache for GetFamilies; stays null until the first call.
    /// </summary>
    private List<List<MonsterData>> formattedFamilies = null;

    /// <summary>
    /// The cache is returned only when it holds at least one family, so with no grouped monsters
    /// the list is rebuilt on every call.
    /// </summary>
    private List<List<MonsterData>> GetFamilies()
    {
        if(formattedFamilies != null && formattedFamilies.Count > 0)
        {
            return formattedFamilies;
        }

        Dictionary<int, List<MonsterData>> map = new Dictionary<int, List<MonsterData>>();

        // Groups clones of every monster with a positive bestiaryGroup by that group; monsters
        // with group 0 or below are left out of the bestiary.
        for(int i = 0; i < MonsterDataHelper.MonstersList.Count; i++)
        {
            if(MonsterDataHelper.MonstersList[i].bestiaryGroup > 0)
            {
                if(!map.ContainsKey(MonsterDataHelper.MonstersList[i].bestiaryGroup))
                {
                    map.Add(MonsterDataHelper.MonstersList[i].bestiaryGroup, new List<MonsterData>());
                }
                map[MonsterDataHelper.MonstersList[i].bestiaryGroup].Add(MonsterDataHelper.MonstersList[i].Clone(true));
            }
        }

        formattedFamilies = new List<List<MonsterData>>();

        List<int> keys = new List<int>(map.Keys);
        // Group ids are unique keys, so this comparison orders families by ascending group id.
        keys.Sort(delegate(int x, int y) {
            return (int) Mathf.Sign(x - y);
        });

        for(int i = 0; i < keys.Count; i++)
        {
            // Inside a family, monsters are ordered from the lowest rarity to the highest, with
            // equal rarities treated as equal.
            map[keys[i]].Sort(delegate(MonsterData x, MonsterData y) {
                return x.rarity == y.rarity ? 0 : (int) Mathf.Sign((int)x.rarity - (int)y.rarity);
            });
            formattedFamilies.Add(map[keys[i]]);
        }

        return formattedFamilies;
    }
}
