/*
 * Builds and shows the actions window in one of two layouts: one large action panel, or a
 * scrollable list of small bundle and action entries. The public static entry points pick the
 * layout with PrepareState, rebuild the matching container's children, then call
 * ShowActionsWindow, which fades the backdrop in before fading the entries in. Child transforms
 * are found lazily by path and cached. Loaded prefabs are cached per name, so each prefab is
 * loaded from Resources only once. ShowActions also records every visible action id not yet seen
 * in UserDataStorage.SeenActions and then refreshes the map's action button.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class ActionWindow : WindowScriptCore<ActionWindow>
{
    enum ShowState
    {
        OneAction = 0,
        ManyActions = 1
    }

    /// <summary>
    /// ELEMENT_GAP is the vertical spacing between list entries and also sets the slider height per
    /// entry; WIDTH_GAP is taken off the world width when rescaling entries and placing the label.
    /// </summary>
    private static readonly float ELEMENT_GAP                   = 160f;
    private static readonly float WIDTH_GAP                     = 160f;

    /// <summary>
    /// Each backing field and property pair runs transform.Find on first access and caches the
    /// result; because Unity's null check is true for destroyed objects, a destroyed target is
    /// looked up again.
    /// </summary>
    private Transform          __fade;
    private Transform _fade { get {
            if (__fade == null) __fade = transform.Find("BackContainer/Fade");
            return __fade; } } 

    private GameObject         __bigActionContainer;
    private GameObject _bigActionContainer { get {
            if (__bigActionContainer == null) __bigActionContainer = transform.Find("BigActionContainer").gameObject;
            return __bigActionContainer; }
    }

    private GameObject __bigActionCloseButton;
    private GameObject _bigActionCloseButton
    {
        get
        {
            if (__bigActionCloseButton == null) __bigActionCloseButton = transform.Find("BigActionContainer/CloseButton").gameObject;
            return __bigActionCloseButton;
        }
    }

    private Transform          __bigActionElementContainer;
    private Transform _bigActionElementContainer { get {
            if (__bigActionElementContainer == null) __bigActionElementContainer = transform.Find("BigActionContainer/ActionContainer");
            return __bigActionElementContainer; }
    }

    private GameObject         __smallActionsContainer;
    private GameObject _smallActionsContainer { get {
            if (__smallActionsContainer == null) __smallActionsContainer = transform.Find("SmallActionsContainer").gameObject;
            return __smallActionsContainer; }
    }

    private GameObject         __smallActionsCloseButton;
    private GameObject _smallActionsCloseButton { get {
            if (__smallActionsCloseButton == null) __smallActionsCloseButton = transform.Find("SmallActionsContainer/RightAnchor/CloseButton").gameObject;
            return __smallActionsCloseButton; }
    }

    private Transform          __smallActionsElementContainer;
    private Transform _smallActionsElementContainer { get {
            if (__smallActionsElementContainer == null) __smallActionsElementContainer = transform.Find("SmallActionsContainer/ActionsContainer/ActionsElementContainer");
            return __smallActionsElementContainer; }
    }

    /// <summary>
    /// Resized by InitSmallActions so that the drag area covers the whole rebuilt list.
    /// </summary>
    private BoxCollider _sliderCollider;
    private BoxCollider sliderCollider { get {
            if (_sliderCollider == null) _sliderCollider = transform.Find("SmallActionsContainer/ActionsContainer/DragObject").GetComponent<BoxCollider>();
            return _sliderCollider;
        }
    }

    public Transform smallActionsElementLabel;

    /// <summary>
    /// Prefab caches keyed by prefab name; bundle entries share the small dictionary under a
    /// "SmallBundleElementPrefabs/" prefix so their keys stay apart from action prefab names.
    /// </summary>
    private Dictionary<string, GameObject> smallActionsPrefabs = new Dictionary<string, GameObject>();
    private Dictionary<string, GameObject> bigActionPrefabs = new Dictionary<string, GameObject>();

    /// <summary>
    /// Shows exactly one of the two containers; any other state value leaves both containers as
    /// they were.
    /// </summary>
    private void PrepareState(ShowState state)
    {
        if (state == ShowState.OneAction)
        {
            _smallActionsContainer.SetActive(false);
            _bigActionContainer.SetActive(true);
        }
        else
        {
            if (state == ShowState.ManyActions)
            {
                _smallActionsContainer.SetActive(true);
                _bigActionContainer.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Rebuilds the small list: bundles with a small prefab come first, then windowed actions that
    /// are bindable and visible, each placed one ELEMENT_GAP below the previous one.
    /// </summary>
    private void InitSmallActions()
    {
        List<BundleData> bundles = BundleDataHelper.GetActualBundleData().FindAll( x => x.smallPrefabName != string.Empty );
        List<ActionData> actions = ActionDataHelper.GetAllActionDataOfMetatype(ActionData.ActionMetatype.WindowedAction)
            .FindAll(x => x.IsBindingAvailable && x.IsVisible);

        // Orders active actions first, then coming ones, then the rest; for example [plain,
        // coming, active] becomes [active, coming, plain]. List.Sort is not stable, so entries
        // that compare equal may change their relative order.
        actions.Sort(delegate(ActionData x, ActionData y)
        {
            if (x.IsActive && y.IsActive)
                return 0;
            if (x.IsActive)
                return -1;
            if (y.IsActive)
                return 1;

            if (x.IsComing && y.IsComing)
                return 0;
            if (x.IsComing)
                return -1;
            if (y.IsComing)
                return 1;

            return 0;
        });

        // Iterates from the last child down because destroying children changes indices; Unity's
        // Destroy runs at the end of the frame.
        for (int i = _smallActionsElementContainer.childCount - 1; i > -1; --i)
        {
            Destroy(_smallActionsElementContainer.GetChild(i).gameObject);
        }

        for (int i = 0; i < bundles.Count; i++)
        {
            CreateSmallBundleElement(bundles[i], i);
        }

        // Action slots are offset by the bundle count, so with 2 bundles the first action goes in
        // slot 2, directly below the last bundle.
        for (int i = 0; i < actions.Count; i++)
        {
            CreateSmallActionElement(actions[i], i + bundles.Count);
        }

        // Height holds every entry plus one spare gap: 2 bundles and 3 actions give (5 + 1) * 160
        // = 960.
        sliderCollider.size = new Vector3(sliderCollider.size.x, (actions.Count + bundles.Count + 1) * ELEMENT_GAP, sliderCollider.size.z);
        // Moves the collider centre down by half its height, so it extends downward from the top
        // entry, with a further shift by the collider's local x position and 15 units.
        sliderCollider.center = new Vector3(sliderCollider.center.x, - sliderCollider.size.y / 2f - sliderCollider.transform.localPosition.x - 15f, sliderCollider.center.z);
    }

    /// <summary>
    /// Keeps one big action element at a time by clearing the container before creating the new
    /// one.
    /// </summary>
    private void InitBigAction(ActionData action, bool onlyCloseMode = false)
    {
        for (int i = _bigActionElementContainer.childCount - 1; i > -1; --i )
        {
            Destroy(_bigActionElementContainer.GetChild(i).gameObject);
        }

        CreateBigActionElement(action, onlyCloseMode);
    }

    /// <summary>
    /// Loads the prefab named by action.PrefabName once, instantiates it at the container origin
    /// with unit scale, and hands it the action and onlyCloseMode.
    /// </summary>
    ActionElement CreateBigActionElement(ActionData action, bool onlyCloseMode = false)
    {
        if (!bigActionPrefabs.ContainsKey(action.PrefabName))
            bigActionPrefabs.Add(action.PrefabName, (GameObject)Resources.Load("Prefabs/ActionElementPrefabs/" + action.PrefabName));
        
        GameObject newElement = Instantiate(bigActionPrefabs[action.PrefabName]) as GameObject;

        newElement.name = "action_" + action.IconSprite;
        newElement.transform.parent = _bigActionElementContainer;
        newElement.transform.localScale = new Vector3(1f, 1f, 1f);
        newElement.transform.localPosition = new Vector3(0f, 0f, 0f);
        newElement.GetComponent<ActionElement>().InitAction(action, onlyCloseMode);

        return newElement.GetComponent<ActionElement>();
    }

    /// <summary>
    /// Instantiates the action's small prefab at slot number, y = -number * 160 (slot 2 sits at
    /// -320), and rescales it to the world width minus WIDTH_GAP.
    /// </summary>
    SmallActionElement CreateSmallActionElement(ActionData action, int number)
    {
        if (!smallActionsPrefabs.ContainsKey(action.SmallPrefabName))
            smallActionsPrefabs.Add(action.SmallPrefabName, (GameObject)Resources.Load("Prefabs/SmallActionElementPrefabs/" + action.SmallPrefabName));

        GameObject newElement = Instantiate(smallActionsPrefabs[action.SmallPrefabName]) as GameObject;

        newElement.name = "smallAction_" + action.IconSprite;
        newElement.transform.parent = _smallActionsElementContainer;
        newElement.transform.localPosition = new Vector3(0f, -number * ELEMENT_GAP, 0f);
        newElement.GetComponent<SmallActionElement>().InitAction(action);
        newElement.GetComponent<SmallActionElement>().RescaleToWidth(Initializer.instance.GetWorldWidth() - WIDTH_GAP);

        return newElement.GetComponent<SmallActionElement>();
    }

    SmallActionElement CreateSmallBundleElement(BundleData bundle, int number)
    {
        if (!smallActionsPrefabs.ContainsKey("SmallBundleElementPrefabs/" + bundle.smallPrefabName))
            smallActionsPrefabs.Add("SmallBundleElementPrefabs/" + bundle.smallPrefabName, (GameObject)Resources.Load("Prefabs/SmallBundleElementPrefabs/" + bundle.smallPrefabName));

        // The instance is activated explicitly, unlike action entries, so it is visible whatever
        // the prefab's saved active state.
        var newElement = (GameObject)Instantiate(smallActionsPrefabs["SmallBundleElementPrefabs/" + bundle.smallPrefabName]);
        newElement.SetActive(true);

        newElement.name = "smallBundle_" + bundle.iconSprite;
        newElement.transform.parent = _smallActionsElementContainer;
        newElement.transform.localPosition = new Vector3(0f, -number * ELEMENT_GAP, 0f);
        newElement.GetComponent<SmallActionElement>().InitBundle(bundle);
        newElement.GetComponent<SmallActionElement>().RescaleToWidth(Initializer.instance.GetWorldWidth() - WIDTH_GAP);

        return newElement.GetComponent<SmallActionElement>();
    }

    /// <summary>
    /// The backdrop and every entry panel are set to alpha 0 before the window is shown, so nothing
    /// appears until the tweens run; children queued for Destroy earlier in the same frame are
    /// still counted in these loops.
    /// </summary>
    private void ShowActionsWindow(bool tweenPanel = false)
    {
        // apply "hide" props of all subelements
        _fade.GetComponent<UISprite>().alpha = 0f;
        for (int i = 0; i < _smallActionsElementContainer.transform.childCount; i++)
        {
            _smallActionsElementContainer.transform.GetChild(i).GetComponent<UIPanel>().alpha = 0f;
        }
        for (int i = 0; i < _bigActionElementContainer.transform.childCount; i++)
        {
            _bigActionElementContainer.transform.GetChild(i).GetComponent<UIPanel>().alpha = 0f;
        }

        WindowManager.ShowWindow(ActionWindow.NAME, null, false, false, false, string.Empty);

        // Entries start fading in only when the 0.2 s backdrop fade completes, each one over 0.3
        // s.
        HOTween.To(_fade.GetComponent<UISprite>(), 0.2f, new TweenParms().Prop("alpha", 0.8627451f).OnComplete(delegate()
        {
            for (int i = 0; i < _smallActionsElementContainer.transform.childCount; i++)
                HOTween.To(_smallActionsElementContainer.transform.GetChild(i).GetComponent<UIPanel>(), 0.3f, new TweenParms().Prop("alpha", 1));

            for (int i = 0; i < _bigActionElementContainer.transform.childCount; i++)
                HOTween.To(_bigActionElementContainer.transform.GetChild(i).GetComponent<UIPanel>(), 0.3f, new TweenParms().Prop("alpha", 1));
        }));

        // With tweenPanel set and not in the field, scrolls the list panel to local y 250, then
        // sends a press and a release to the draggable panel.
        if (!FieldController.inField && tweenPanel)
        {
            _smallActionsElementContainer.parent.GetComponent<UIDraggablePanel>().MoveToLocalPosition(
                new Vector3(_smallActionsElementContainer.parent.localPosition.x, 250f, _smallActionsElementContainer.parent.localPosition.z));
            _smallActionsElementContainer.parent.GetComponent<UIDraggablePanel>().Press(true);
            _smallActionsElementContainer.parent.GetComponent<UIDraggablePanel>().Press(false);
        }
    }

	private void HideActionsWindow()
	{
		WindowManager.HideWindow(ActionWindow.NAME, true);
	}

    /// <summary>
    /// Clears the depthed flag after the base hide has run.
    /// </summary>
    public override void Hide()
    {
        base.Hide();
        SetDepthed(false);
    }

    /// <summary>
    /// Order matters: PrepareState activates the big container before it is filled, and
    /// ShowActionsWindow reads the freshly created children to hide and fade them.
    /// </summary>
    public static void ShowWindowedAction(ActionData action, bool onlyCloseMode = false)
    {
        instance.PrepareState(ShowState.OneAction);
        instance.InitBigAction(action, onlyCloseMode);
        instance.ShowActionsWindow();
    }

    /// <summary>
    /// Rebuilds the small list in place without changing container visibility or running the show
    /// animation.
    /// </summary>
    public static void RecountActions()
    {
        instance.InitSmallActions();
    }

    public static void ShowActions()
    {
        instance.PrepareState(ShowState.ManyActions);
        instance.InitSmallActions();
        instance.ShowActionsWindow(true);

        // new actions - calculate, then make seen
        var newActions = ActionDataHelper.GetAllActionDataOfMetatype(ActionData.ActionMetatype.WindowedAction)
            .FindAll(x => x.IsBindingAvailable && !UserDataStorage.SeenActions.Contains(x.id) && x.IsVisible);

        // Ids already in SeenActions are filtered out above, so calling this again does not add
        // them a second time; each id is stored as an ObscuredInt.
        var seenActions = newActions.ConvertAll(x => (CodeStage.AntiCheat.ObscuredTypes.ObscuredInt)x.id);
        UserDataStorage.SeenActions.AddRange(seenActions);

        // Runs after SeenActions has been updated, so the refreshed button sees the actions as
        // seen.
        MapWindow.instance.RefreshActionButton();
    }

    /// <summary>
    /// Stretches the fade 20 units wider than the world and centres the label on the rescaled entry
    /// width; a world width of 1280 puts it at x = (1280 - 160) / 2 = 560.
    /// </summary>
    public override void Resize()
    {
        base.Resize();
        _fade.localScale = new Vector3(Initializer.instance.GetWorldWidth() + 20f, _fade.localScale.y, _fade.localScale.z);
        smallActionsElementLabel.localPosition = new Vector3((Initializer.instance.GetWorldWidth() - WIDTH_GAP) / 2f, smallActionsElementLabel.localPosition.y, smallActionsElementLabel.localPosition.z);
    }

    /// <summary>
    /// Both close buttons close the window by name through WindowManager.
    /// </summary>
    void Start()
    {
        ButtonEventListener.AddFunctionToButton(_bigActionCloseButton, delegate { HideActionsWindow(); });
        ButtonEventListener.AddFunctionToButton(_smallActionsCloseButton, delegate { HideActionsWindow(); });
    }
}
