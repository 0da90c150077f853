/*
 * Runs a singleton shop window that switches between three tab panels (bank, items and summon)
 * under one bottom button bar. It also pushes back, hides or pauses other UI while it is open. The
 * static ShowShop is the entry point. It turns away the bank tab when the server is in use but
 * there is no connection; otherwise it stores the back callback, opens the window through
 * WindowManager if needed and calls ShowState. ShowState resets the bottom bar, enables or
 * disables tabs from the field and multiplayer flags, shows at most one panel, records curState
 * and may pop up a windowed action. Show and Hide change the state of many other windows and then
 * put it back, and child objects are found by hierarchy path on first access and then cached.
 */
using UnityEngine;
using static Common;
using System.Collections.Generic;

public class ShopWindow : WindowScriptCore<ShopWindow>
{
	/// <summary>
	/// NO_STATE means all three panels are hidden; Hide switches to it.
	/// </summary>
	public enum State{
		NO_STATE,
		BANK,
		ITEMS,
		SUMMON
	};
	private BankWindow _bankWindow = null;
	/// <summary>
	/// Each lazy accessor looks up its child by a fixed path on first use and caches the result. If
	/// the path does not exist, transform.Find returns null and the chained GetComponent or
	/// gameObject access throws.
	/// </summary>
	public BankWindow bankWindow {
		get {
			if (_bankWindow == null) {
				_bankWindow = transform.Find("BankWindow").GetComponent<BankWindow>();
			}
			return _bankWindow;
		}
	}

	private ItemsWindow _itemsWindow = null;
	public ItemsWindow itemsWindow {
		get {
			if (_itemsWindow == null) {
				_itemsWindow = transform.Find("ItemsWindow").GetComponent<ItemsWindow>();
			}
			return _itemsWindow;
		}
	}

	private SummonWindow _summonWindow = null;
	public SummonWindow summonWindow {
		get {
			if (_summonWindow == null) {
				_summonWindow = transform.Find("SummonWindow").GetComponent<SummonWindow>();
			}
			return _summonWindow;
		}
	}

	private GameObject _BackButton = null;
	private GameObject BackButton {
		get {
			if (_BackButton == null) {
				_BackButton = transform.Find("Bottom/BackButton").gameObject;
			}
			return _BackButton;
		}
	}

	private SummonButtonsController _summonButtonsController = null;
	private SummonButtonsController summonButtonsController {
		get {
			if (_summonButtonsController == null) {
				_summonButtonsController = transform.Find("Bottom/SummonButtonsContainer").GetComponent<SummonButtonsController>();
			}
			return _summonButtonsController;
		}
	}

	private GameObject _ItemsButtonOfferLabel = null;
	private GameObject ItemsButtonOfferLabel {
		get {
			if (_ItemsButtonOfferLabel == null) {
				_ItemsButtonOfferLabel = ItemsButton.transform.Find("OfferLabel").gameObject;
			}
			return _ItemsButtonOfferLabel;
		}
	}
	
	/// <summary>
	/// Grey that SetItemsButtonEnabled puts on both the items icon and its label while the items
	/// tab is disabled.
	/// </summary>
	private static Color itemsDisabledColor = new Color(0.6f, 0.6f, 0.6f, 1f);
	
	UISprite ItemsButtonIcon;
	UILabel ItemsButtonLabel;
	Color itemsIconNormalColor;
	Color itemsLabelNormalColor;
	private TabButton _ItemsButton;
	/// <summary>
	/// The first access also caches the icon and label and records their starting colors, which
	/// SetItemsButtonEnabled restores. ItemsButtonIcon and ItemsButtonLabel stay null until this
	/// getter has run once.
	/// </summary>
	private TabButton ItemsButton {
		get {
			if (_ItemsButton == null) {
				_ItemsButton = transform.Find("Bottom/CenterButtonGrid/ItemsButton").GetComponent<TabButton>();
				ItemsButtonIcon = _ItemsButton.transform.Find("button_icon").GetComponent<UISprite>();
				ItemsButtonLabel = _ItemsButton.transform.Find("Label").GetComponent<UILabel>();
				
				itemsIconNormalColor = ItemsButtonIcon.color;
				itemsLabelNormalColor = ItemsButtonLabel.color;
			}
			return _ItemsButton;
		}
	}
	
	private GameObject _bankOfferLabel;
	private GameObject bankOfferLabel{
		get{
			if (_bankOfferLabel == null){
				_bankOfferLabel = BankButton.transform.Find("OfferLabel").gameObject;
			}
			return _bankOfferLabel;
		}
	}
	
	private TabButton _BankButton;
	private TabButton BankButton {
		get {
			if (_BankButton == null) {
				_BankButton = transform.Find("Bottom/CenterButtonGrid/BankButton").GetComponent<TabButton>();
			}
			return _BankButton;
		}
	}

	private GameObject _resourceCounter;
	private GameObject resourceCounter {
		get {
			if (_resourceCounter == null) {
				_resourceCounter = transform.Find("Bottom/ResourceCounter").gameObject;
			}
			return _resourceCounter;
		}
	}

	private GameObject _ItemHelpButton = null;
	private GameObject ItemHelpButton {
		get {
			if (_ItemHelpButton == null) {
				_ItemHelpButton = transform.Find("Bottom/ItemHelpButton").gameObject;
			}
			return _ItemHelpButton;
		}
	}
	
	private GameObject _BankHelpButton = null;
	private GameObject BankHelpButton {
		get {
			if (_BankHelpButton == null) {
				_BankHelpButton = transform.Find("Bottom/BankHelpButton").gameObject;
			}
			return _BankHelpButton;
		}
	}

	private GameObject _BankLocker;
	public GameObject BankLocker {
		get {
			if (_BankLocker == null){
				_BankLocker = transform.Find("LockContainer").gameObject;
			}
			return _BankLocker;
		}
	}

	/// <summary>
	/// Shows or hides the LockContainer overlay on the singleton; ShowShop clears it before it does
	/// anything else.
	/// </summary>
	public static void setLockState(bool setState){
		instance.BankLocker.SetActive(setState);
	}

	private UILabel _resourceCounterLabel = null;
	private UILabel resourceCounterLabel {
		get {
			if (_resourceCounterLabel == null) {
				_resourceCounterLabel = transform.Find("Bottom/ResourceCounter/Label").GetComponent<UILabel>();
			}
			return _resourceCounterLabel;
		}
	}
	
	/// <summary>
	/// Redraws the gem count and leaves the counter's current visibility unchanged.
	/// </summary>
	void ResourcesChanged() {
		EnableResourceCounter(resourceCounter.activeSelf);
	}
	
	/// <summary>
	/// prevState is written only when the bank is entered from another tab, so a back press from
	/// the bank can return there. curState is updated at the end of ShowState.
	/// </summary>
	public State prevState = State.NO_STATE;
	public State curState  = State.NO_STATE;
	/// <summary>
	/// Callback that runs on leaving the bank or closing the window through the back button; it is
	/// nulled once it has run.
	/// </summary>
	VoidDelegate onBackClick = null;
	VoidDelegate onSummonBackClick = null;

	/// <summary>
	/// If the state is BANK, USE_SERVER is on and there is no connection, an internet error is
	/// reported and nothing opens; the lock overlay is cleared in both cases. A summonWindowType of
	/// -1 means the last summon type is reused.
	/// </summary>
	public static void ShowShop(State _state, VoidDelegate on_back_click = null, int summonWindowType = -1) {
		bool isInetAvailable = Initializer.HasInternetConnection();
		bool useServer = GameSettings.USE_SERVER;

		bool bankNeedNet = _state == State.BANK && useServer && !isInetAvailable;

		setLockState(false);
		if (bankNeedNet){
			JalviRo.RecieveInternetError();
		}
		else {
			// A null argument here clears any callback stored by an earlier call.
			instance.onBackClick = on_back_click;
			if (!IsInstantiatedAndShown()) {
				WindowManager.ShowWindow(NAME, null);
			}
			instance.ShowState(_state, summonWindowType);
		}
	}

	/// <summary>
	/// Steps run in this order: reset the counter and help buttons, show the bar, mark the chosen
	/// tabs, set which tabs are usable (skipped for NO_STATE), swap panels, then store curState and
	/// check for actions.
	/// </summary>
	public void ShowState(State _state, int summon_window_type = -1) {
		EnableResourceCounter(true);
		ItemHelpButton.SetActive(false);
		BankHelpButton.SetActive(false);
		
		SetBottomButtonsEnabled(true);
		
		BankButton.SetChosen(_state == State.BANK);
		ItemsButton.SetChosen(_state == State.ITEMS);
		if (_state != State.NO_STATE) {
			// Summon tabs are usable only outside the field and when UserDataStorage allows. Items
			// stay usable unless the player is in a multiplayer field. For example, inField true
			// and isMultiplayer false gives summon disabled and items enabled.
			bool summonEnabled = !FieldController.inField && UserDataStorage.SummonAvailable();
			summonButtonsController.SetSummonButtonsEnabled(summonEnabled);
			if (summonEnabled)
				summonButtonsController.SetChosen(summonEnabled, summon_window_type);
			bool itemEnabled = !FieldController.isMultiplayer || !FieldController.inField;
			SetItemsButtonEnabled(itemEnabled);
		}
		
		switch(_state){
		case State.BANK:
			// Going from ITEMS to BANK sets prevState to ITEMS. Coming from NO_STATE leaves
			// prevState unchanged.
			if (curState != State.NO_STATE)
				prevState = instance.curState;
			
			itemsWindow.HideItemsWindow();
			summonWindow.HideSummon();
			bankWindow.ShowBank();
			break;
		case State.ITEMS:
			bankWindow.HideBank();
			itemsWindow.ShowItemsWindow();
			summonWindow.HideSummon();
			break;
		case State.SUMMON:
			bankWindow.HideBank();
			itemsWindow.HideItemsWindow();
			// -1 falls back to the last remembered summon type, and the type shown is saved as the
			// new last one.
			if (summon_window_type == -1){
				summon_window_type = SummonButtonsController.lastSummonWindowType;
			}
			summonWindow.ShowSummon(summon_window_type);
			SummonButtonsController.lastSummonWindowType = summon_window_type;
			break;
		case State.NO_STATE:
			bankWindow.HideBank();
			itemsWindow.HideItemsWindow();
			summonWindow.HideSummon();
			break;
		}
		// This is written after the switch, so the BANK case above reads the old curState while
		// CheckForActions reads the new one.
		curState = _state;
		
		CheckForActions();
	}
	
	void Update() {
		// The Android back key queues onBackButtonClick with WindowManager only when no purchase,
		// no-money or upgrade-ticket window and no tutorial sits over the shop.
		if (Application.platform == RuntimePlatform.Android && Input.GetKeyUp(KeyCode.Escape) &&
		    !BuyItemWindow.IsInstantiatedAndShown() && !NoMoneyWindow.IsInstantiatedAndShown() &&
		    !TutorialListener.HasShownTutorials && !UpgradeTicketWindow.IsInstantiatedAndShown()) {
			WindowManager.addDelegateToBackAction(onBackButtonClick);
		}
	}
	
	/// <summary>
	/// Before base.Show, other open windows are pushed behind or hidden, and the field is paused
	/// unless swipe pause is already on. Two flags let Hide undo this: depthTopPanelOnHide when the
	/// top panel was depthed, and showEnergyOnClose when the energy window was open.
	/// </summary>
	public override void Show(){
		if (ChooseHeroWindow.IsInstantiatedAndShown())
			ChooseHeroWindow.instance.gameObject.SetActive(false);
		
		if (GuildWindow.IsInstantiatedAndShown())
			GuildWindow.instance.gameObject.SetActive(false);
		
		if (ActionWindow.IsInstantiatedAndShown())
			WindowManager.HideWindow(ActionWindow.NAME);
		
		if (ChooseLevelWindow.IsInstantiatedAndShown())
			ChooseLevelWindow.instance.SetDepthed(true);
		
		if (UnlockLocationWindow.IsInstantiatedAndShown())
			UnlockLocationWindow.instance.SetDepthed(true);
		
		if (BackPackOverloadedWindow.IsInstantiatedAndShown())
			BackPackOverloadedWindow.instance.SetDepthed(true);
		
		if (BuyBackpackSlotWindow.IsInstantiatedAndShown())
			BuyBackpackSlotWindow.instance.SetDepthed(true);
		
		if (FieldController.inField && NewEnemyWindow.IsInstantiatedAndShown())
			NewEnemyWindow.instance.HideNewMonster();
		
		BackpackUnitsController.EnbleSlider(false);
		
		if (FieldController.inField && !FieldController.instance.swipePaused) {
			FieldController.instance.Pause(false);
		}
		
		if (TopPanel.instance.isDepthed) {
			depthTopPanelOnHide = true;
			TopPanel.instance.depthEnabled(false);
		}

		if (PremiumChestUnlockWindow.IsInstantiatedAndShown())
			PremiumChestUnlockWindow.instance.SetDepthed(true);
		
		if (EnergyWindow.IsInstantiatedAndShown()){
			showEnergyOnClose = true;
			WindowManager.HideWindow(EnergyWindow.NAME);
		}

		if (BuyItemWindow.IsInstantiatedAndShown())
			BuyItemWindow.instance.SetDepthed(true);

		if (InviteFBWindow.IsInstantiatedAndShown())
			InviteFBWindow.instance.SetDepthed(true);
		
		if (FriendsWindow.IsInstantiatedAndShown())
			FriendsWindow.instance.SetDepthed(true);
		
		CaptureInfoWindow.instance.TryTempHide();
		
		MoveMonstersController.SetMoveMode(MoveMonstersController.MoveMode.NO_MOVE);
		
		// isShown still has its old value before base.Show, so the open trigger fires only when
		// the window goes from hidden to shown.
		if (!isShown){
			TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.SHOP_WINDOW_OPENED);
		}
		
		base.Show();

		BattlefieldWindow.instance.SetPauseVisible(false);
		TopPanel.instance.hide(0f);
		
		ReconfigureOffersLabel();
	}
	
	/// <summary>
	/// Undoes Show. ShowState(NO_STATE) first hides every panel, then base.Hide runs, and then the
	/// windows pushed back in Show are restored.
	/// </summary>
	public override void Hide() {
		if (BattlefieldWindow.IsInstantiated())
			BattlefieldWindow.instance.SetPauseVisible(true);
		
		if (BackPackWindow.IsInstantiatedAndShown())
			BackPackWindow.instance.hideMonsters(false);
		
		if (depthTopPanelOnHide)
			TopPanel.instance.depthEnabled(true);
		
		BackpackUnitsController.EnbleSlider(true);
		
		ShowState(State.NO_STATE);
		if (isShown){
			TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.SHOP_WINDOW_CLOSED);
		}
		
		// Read before base.Hide changes isShown, so the backpack refresh below runs only if the
		// shop was really open.
		bool wasShown = isShown;
		base.Hide();

		if (UnlockLocationWindow.IsInstantiatedAndShown())
			UnlockLocationWindow.instance.SetDepthed(false);

		if (PremiumChestUnlockWindow.IsInstantiatedAndShown())
			PremiumChestUnlockWindow.instance.SetDepthed(false);
		
		if (BackPackWindow.IsInstantiatedAndShown() && wasShown)
			BackPackWindow.instance.UpdateCurrentMonstersView();

		if (MapWindow.IsInstantiatedAndShown())
			MapWindow.instance.updateButtonsPanel();

		if (CaptureInfoWindow.IsInstantiated())
			CaptureInfoWindow.instance.TryTempShow();

		// Reopens the energy window that Show closed; clearing the flag makes this happen once.
		if (showEnergyOnClose){
			WindowManager.ShowWindow(EnergyWindow.NAME, null);
			showEnergyOnClose = false;
		}
		
		if (FieldController.inField && NewEnemyWindow.IsInstantiatedAndShown())
			NewEnemyWindow.instance.SetDepthed(false);

		if (BuyItemWindow.IsInstantiatedAndShown())
			BuyItemWindow.instance.SetDepthed(false);
		
		if (ChooseLevelWindow.IsInstantiatedAndShown())
			ChooseLevelWindow.instance.SetDepthed(false);

		if (BackPackOverloadedWindow.IsInstantiatedAndShown())
			BackPackOverloadedWindow.instance.SetDepthed(false);
		
		if (BuyBackpackSlotWindow.IsInstantiatedAndShown())
			BuyBackpackSlotWindow.instance.SetDepthed(false);
		
		if (InviteFBWindow.IsInstantiatedAndShown())
			InviteFBWindow.instance.SetDepthed(false);
		
		if (FriendsWindow.IsInstantiatedAndShown())
			FriendsWindow.instance.SetDepthed(false);
		
		MoveMonstersController.BackToSavedMode();
		
		// The top panel is shown again only when none of these windows is open; otherwise a
		// warning is logged and it stays hidden.
		if (!MatchLogWindow.IsInstantiatedAndShown() && !BattlefieldWindow.IsInstantiatedAndShown() &&
		    !InviteFBWindow.IsInstantiatedAndShown() && !MonsterCompareWindow.IsInstantiatedAndShown() &&
		    !GuildWindow.IsInstantiatedAndShown() && !GuildEditWindow.IsInstantiatedAndShown()) {
	    	TopPanel.instance.show(0f);
		} else {
			Debug.LogWarning("Cant show TopPanel while MatchLogWindow or BattlefieldWindow is Shown");
		}
		
		if (ChooseHeroWindow.IsInstantiatedAndShown())
			ChooseHeroWindow.instance.gameObject.SetActive(true);
		
		if (GuildWindow.IsInstantiatedAndShown())
			GuildWindow.instance.gameObject.SetActive(true);

		if (EvolveWindow.IsInstantiatedAndShown())
			EvolveWindow.instance.UpdateEvolve();
		
		// onHide runs once and is cleared, so a later Hide will not call it again.
		if (onHide != null) {
			onHide();
			onHide = null;
		}
		
		if (FieldController.inField && !FieldController.instance.swipePaused)
			FieldController.instance.Unpause();
		
		summonWindow.RecetSummon();
		
		if (BackPackWindow.IsInstantiatedAndShown()) {
			BackPackWindow.instance.highlightNewMonsters();
		}
	}
	
	/// <summary>
	/// Takes the first active, unseen, binding-available ShowInWindowAction whose updateSource
	/// matches the current tab. It shows that action and marks it seen, so each action appears
	/// once. Nothing happens for NO_STATE or while tutorials are visible.
	/// </summary>
	void CheckForActions() {
		ActionData fullObject = null;
		switch (curState) {
			case State.BANK:
				List<ActionData> allData = ActionDataHelper.GetAllActionDataOfMetatype(ActionData.ActionMetatype.ShowInWindowAction);
				allData = allData.FindAll(x => x.IsActive && x.updateSource == "Bank_Items" && !UserDataStorage.IsWindowedActionSeen(x.id) && x.IsBindingAvailable );
				
				if (allData.Count > 0) {
					fullObject = allData[0];
				}
				break;
			case State.ITEMS:
				allData = ActionDataHelper.GetAllActionDataOfMetatype(ActionData.ActionMetatype.ShowInWindowAction);
				allData = allData.FindAll(x => x.IsActive && x.updateSource == "Items" && !UserDataStorage.IsWindowedActionSeen(x.id) && x.IsBindingAvailable );
				
				if (allData.Count > 0) {
					fullObject = allData[0];
				}
				break;
			case State.SUMMON:
				allData = ActionDataHelper.GetAllActionDataOfMetatype(ActionData.ActionMetatype.ShowInWindowAction);
				allData = allData.FindAll(x => x.IsActive && x.updateSource == "Summon_Items" && !UserDataStorage.IsWindowedActionSeen(x.id) && x.IsBindingAvailable );
				
				if (allData.Count > 0) {
					fullObject = allData[0];
				}
				break;
		}
		
		if (fullObject != null && !TutorialListener.HasVisibleTutorials) {
			ActionWindow.ShowWindowedAction(fullObject);
			UserDataStorage.SetWindowedActionSeen(fullObject.id);
		}
	}
	
	void ReconfigureOffersLabel() {
		// The bank label shows when any current bank item is an action. The items label shows when
		// any user item has a previous big or small price.
		bankOfferLabel.SetActive((BankDataHelper.ActualBankItems().Find(x=>x.isAction)!=null));
		ItemsButtonOfferLabel.gameObject.SetActive(UserDataStorage.AllUserItems.Find (
			x => x.has_prev_big_price || x.has_prev_small_price) != null);
		summonButtonsController.ReconfigureOffersLabels();
	}
	
	/// <summary>
	/// Reading ItemsButton first makes sure ItemsButtonLabel and ItemsButtonIcon are cached before
	/// their colors are set. The enabled colors are the ones recorded in that getter.
	/// </summary>
	private void SetItemsButtonEnabled (bool _enabled) {
		ItemsButton.SetEnabled(_enabled, false);
		ItemsButtonLabel.color = _enabled? itemsLabelNormalColor: itemsDisabledColor;
		ItemsButtonIcon.color = _enabled? itemsIconNormalColor: itemsDisabledColor;
		ItemsButtonOfferLabel.GetComponent<UILabel>().enabled = _enabled;
		ReconfigureOffersLabel();
	}
	
	/// <summary>
	/// The summon, items, bank and back buttons are shown or hidden together.
	/// </summary>
	public void SetBottomButtonsEnabled(bool _enabled) {
		summonButtonsController.SetButtonsActive(_enabled);
		ItemsButton.gameObject.SetActive(_enabled);
		BankButton.gameObject.SetActive(_enabled);
		BackButton.gameObject.SetActive(_enabled);
	}
	
	public void EnableResourceCounter(bool enable) {
		instance.resourceCounter.SetActive(enable);
		// Once the integer gem count reaches 10000, it is shown in whole thousands with "k": 12345
		// gives "12k" and 19999 gives "19k" because integer division truncates. 9999 is shown as
		// "9999".
		var gemText = ((int)UserDataStorage.Gems/10000 > 0) ? ((int)UserDataStorage.Gems/1000)+"k" : UserDataStorage.Gems + "";
		resourceCounterLabel.text = gemText + "[gem]";
	}

	// Use this for initialization
	void Start () {
		// Click handlers are attached once, when the object starts.
		ButtonEventListener.AddFunctionToButton(BackButton.gameObject, onBackButtonClick);
		ButtonEventListener.AddFunctionToButton(ItemsButton.gameObject, onItemsButtonClick);
		ButtonEventListener.AddFunctionToButton(BankButton.gameObject, onBankButtonClick);
	}
	
	public override void Resize() {
		base.Resize();
		
		// The background is widened to the world width plus 10 units, keeping its y and z scale,
		// and the summon window is resized too.
		BG.localScale = new Vector3(Initializer.instance.GetWorldWidth()+10.0f, BG.localScale.y, BG.localScale.z);
        summonWindow.Resize();
	}
	
	/// <summary>
	/// From the bank with prevState set, this returns to that tab, clears prevState and runs
	/// onBackClick once. Otherwise it fades out over 1 second, then hides the window and runs
	/// onBackClick.
	/// </summary>
	private void onBackButtonClick () {
		if (prevState != State.NO_STATE && curState == State.BANK){
			ShowState(prevState);
			prevState = State.NO_STATE;
			if (onBackClick != null){
				// onBackClick is cleared before the call, so the callback can store a new
				// onBackClick without it being wiped.
				VoidDelegate backDel = onBackClick;
				onBackClick = null;
				backDel();
			}
		} else {
			VoidDelegate TmpFunc = () => {
				WindowManager.HideWindow(WindowScriptCore<ShopWindow>.NAME);
				if (onBackClick != null) {
					onBackClick();
					onBackClick = null;
				}
			};
			WindowManager.instance.TweenWindowChangeFadeWithDelegate(TmpFunc, 1f);
		}
	}
	
	private void onItemsButtonClick () {
		// Opening the items tab drops any pending back callback.
		onBackClick = null;
		ShowState(State.ITEMS);
	}
	
	/// <summary>
	/// This wraps the current callback. A back press that returns from the bank runs newDel, which
	/// only puts the earlier callback back, so it is still pending on the tab that was restored.
	/// </summary>
	private void onBankButtonClick () {
		VoidDelegate prevBackDel = onBackClick;
		VoidDelegate newDel = ()=>{
			onBackClick = prevBackDel;
		};
		onBackClick = newDel;

		ShowState(State.BANK);
	}

	/// <summary>
	/// Set in Show when the energy window was open; Hide reads it and clears it.
	/// </summary>
	private bool showEnergyOnClose = false;

	public VoidDelegate onHide = null;
	
	/// <summary>
	/// Set in Show when the top panel was depthed, so Hide can depth it again.
	/// </summary>
	private bool depthTopPanelOnHide = false;

    /// <summary>
    /// Background transform that Resize stretches horizontally; it must be assigned before Resize
    /// runs.
    /// </summary>
    public Transform BG;
}
