/*
 * A popup shown when the backpack holds more items than its capacity. It offers to buy enough
 * extra columns with gems, to open the army reserve view, to close, or to carry on anyway with a
 * fight or exit action. Callers go through ShowBackPackOverloaded, which stores a close callback
 * and restyles the carry-on button for the given State, and Show then fills the count and price
 * labels through InitStats. The carry-on and reserve buttons do their work inside a fade
 * transition, while the close button hides the window at once and drops the stored callback.
 */
using UnityEngine;
using System;

public class BackPackOverloadedWindow : WindowScriptCore<BackPackOverloadedWindow>
{
	public enum State
	{
		Fight,
		Exit,
	}
	
	private GameObject __backpackButton;
	private GameObject __buyButton;
	private GameObject __closeButton;
	private UILabel __countLabel;
	private UILabel __buyButtonLabel;
	private UILabel __buyButtonRowCount;
	private GameObject __anywayButton;
	private UISprite __anywayImage;
	private UILabel __anywayLabel;
	
	/// <summary>
	/// Each getter looks up its child by path on first use and caches it in the matching
	/// double-underscore field; if Transform.Find finds nothing, reading .gameObject throws.
	/// </summary>
	GameObject _backpackButton {
		get {
			if (__backpackButton == null) {
				__backpackButton = transform.Find("Bottom/ArmyButton").gameObject;
			}
			return __backpackButton;
		}
	}
	
	GameObject _buyButton {
		get {
			if (__buyButton == null) {
				__buyButton = transform.Find("Bottom/BuyButton").gameObject;
			}
			return __buyButton;
		}
	}
	
	GameObject _closeButton {
		get {
			if (__closeButton == null) {
				__closeButton = transform.Find("Top/CloseButton").gameObject;
			}
			return __closeButton;
		}
	}
	
	UILabel _countLabel {
		get {
			if (__countLabel == null) {
				__countLabel = transform.Find("Middle/Count_TF").GetComponent<UILabel>();
			}
			return __countLabel;
		}
	}
	
	UILabel _buyButtonLabel {
		get {
			if (__buyButtonLabel == null) {
				__buyButtonLabel = _buyButton.transform.Find("Label").GetComponent<UILabel>();
			}
			return __buyButtonLabel;
		}
	}
	
	UILabel _buyButtonRowCount {
		get {
			if (__buyButtonRowCount == null) {
				__buyButtonRowCount = _buyButton.transform.Find("BuyCount_TF").GetComponent<UILabel>();
			}
			return __buyButtonRowCount;
		}
	}
	
	GameObject _anywayButton {
		get {
			if (__anywayButton == null) {
				__anywayButton = transform.Find("Bottom/AnywayButton").gameObject;
			}
			return __anywayButton;
		}
	}
	
	UISprite _anywayImage {
		get {
			if (__anywayImage == null) {
				__anywayImage = _anywayButton.transform.Find("Icon").GetComponent<UISprite>();
			}
			return __anywayImage;
		}
	}
	
	UILabel _anywayLabel {
		get {
			if (__anywayLabel == null) {
				__anywayLabel = _anywayButton.transform.Find("Label").GetComponent<UILabel>();
			}
			return __anywayLabel;
		}
	}
	
	private void Start()
	{
		ButtonEventListener.AddFunctionToButton(_backpackButton, OnReserveClicked);
		ButtonEventListener.AddFunctionToButton(_buyButton, OnBuyClicked);
		ButtonEventListener.AddFunctionToButton(_closeButton, OnCloseClicked);
		ButtonEventListener.AddFunctionToButton(_anywayButton, OnAnywayClicked);
	}
	
	/// <summary>
	/// Set to true when the reserve button is clicked and back to false only when the faded
	/// transition delegate has finished.
	/// </summary>
	public bool isWindowChanging = false;
	Common.VoidDelegate onClose;
	
	public void ShowBackPackOverloaded(Common.VoidDelegate _onClose, State state)
	{
		onClose = _onClose;
		WindowManager.ShowWindow(NAME, null, false, false, false, string.Empty);
		// The window is shown first, then the carry-on icon and label are switched: a door for
		// Exit, a sword for Fight, each scaled by its own factor after MakePixelPerfect.
		if (state == State.Exit) {
			_anywayImage.spriteName = "door";
			_anywayImage.MakePixelPerfect();
			_anywayImage.transform.localScale *= 1.2f;
			_anywayLabel.text = Localization.instance.Get("#backpack_overloaded_exit");
		} else if (state == State.Fight) {
			_anywayImage.spriteName = "sword_big";
			_anywayImage.MakePixelPerfect();
			_anywayImage.transform.localScale *= 1.25f;
			_anywayLabel.text = Localization.instance.Get("#backpack_overloaded_fight");
		}
	}
	
	void OnAnywayClicked()
	{
		Common.VoidDelegate chg = delegate() {
			WindowManager.HideWindow(NAME);
		};
		
		if (onClose != null)
		{
			// Delegate.Combine puts the hide step first, so the window is hidden before the
			// caller's callback runs.
			onClose = (Common.VoidDelegate)Delegate.Combine(chg, onClose);
		} else {
			onClose = chg; 
		}
		
		// The combined delegate runs inside the fade and is cleared afterwards, so the callback
		// fires at most once per show.
		Common.VoidDelegate windowChangeDelegate = delegate { 
			onClose();
			onClose = null;
			}; 
		
		WindowManager.instance.TweenWindowChangeFadeWithDelegate(windowChangeDelegate);
	}
	
	/// <summary>
	/// Closing hides the window without invoking onClose; the callback is discarded.
	/// </summary>
	void OnCloseClicked()
	{
		WindowManager.HideWindow(NAME);
		if (onClose != null)
		{
			onClose = null;
		}
	}
	
	void OnReserveClicked()
	{
		isWindowChanging = true;
		
		Common.VoidDelegate chg = delegate()
		{
			var flurryDict = new System.Collections.Generic.Dictionary<string, string>();
			flurryDict.Add("Action", "Reserve");
			StatisticsHelper.SendFlury("Window_opened:" + transform.name, flurryDict);
			
			// When the backpack window is not already up, all windows are hidden, a current
			// location is ensured, and the team panel opens in army view; otherwise only this
			// popup is hidden.
			if (!BackPackWindow.IsInstantiatedAndShown()) {
				WindowManager.HideAllWindows(string.Empty, true);
				initCurrentLevel();
				WindowManager.ShowWindow(TeamPanelWindow.NAME);
				if (!BackPackWindow.IsInstantiatedAndShown()) {
					TeamPanelWindow.instance.SwitchToArmy(ChooseLevelWindow.IsInstantiatedAndShown());
					BackPackWindow.instance.currentState = BackPackWindow.State.ARMY_VIEW;
				}
			} else {
				WindowManager.HideWindow(NAME);
			}
			
			isWindowChanging = false;
		};
		WindowManager.instance.TweenWindowChangeFadeWithDelegate(chg);
	}
	
	void OnBuyClicked()
	{
		// Does nothing once capacity has reached the maximum of MAX_RESERVE_ROWS columns.
		if (UserDataStorage.BackPackMaxCount >= Constants.MAX_RESERVE_ROWS * Constants.ITEMS_IN_COLUMN) {
			return;
		}
		
		int itemCount = UserDataStorage.BackPackCount;
		int deltaCount = itemCount - UserDataStorage.BackPackMaxCount;
		// Columns are rounded up: with 5 items per column and 12 items over capacity, 12/5 = 2
		// plus 1 for the remainder gives 3 columns, times RESERVE_ONE_COLUMN_PRICE.
		int cost = (deltaCount/Constants.ITEMS_IN_COLUMN + (deltaCount%Constants.ITEMS_IN_COLUMN == 0 ? 0 : 1))* Constants.RESERVE_ONE_COLUMN_PRICE;
		if (UserDataStorage.Gems < cost) {
			// Passes the shortfall, cost minus current gems, to the no-money window.
			NoMoneyWindow.ShowNoMoneyWindow(ResourceType.GEMS, (int)(cost - UserDataStorage.Gems));
			return;
		}
		
		// Keeps buying tiles while items still exceed capacity and the maximum has not been
		// reached.
		while (itemCount > UserDataStorage.BackPackMaxCount && UserDataStorage.BackPackMaxCount < Constants.MAX_RESERVE_ROWS * Constants.ITEMS_IN_COLUMN) {
			UserDataStorage.BuyBackpackTiles();
		}
		
		if (StatisticsHelper.STATISTIC_INITED) {
			var flurryDict = new System.Collections.Generic.Dictionary<string, string>();
			flurryDict.Add("Action", "Buy");
			StatisticsHelper.SendFlury("Window_opened:" + transform.name, flurryDict);
		}
		
		// Still overloaded means the cap stopped the purchase, so the labels are refreshed;
		// otherwise the window closes.
		if (itemCount > UserDataStorage.BackPackMaxCount) {
			InitStats();
		} else {
			OnCloseClicked();
		}
	}
	
	/// <summary>
	/// Adds the full cost, not the shortfall, when gems are short, then runs the normal buy path,
	/// which computes the same cost.
	/// </summary>
	public void FakeOnBuyClick()
	{
		int itemCount = UserDataStorage.BackPackCount;
		int deltaCount = itemCount - UserDataStorage.BackPackMaxCount;
		int cost = (deltaCount/Constants.ITEMS_IN_COLUMN + (deltaCount%Constants.ITEMS_IN_COLUMN == 0 ? 0 : 1))* Constants.RESERVE_ONE_COLUMN_PRICE;
		if (UserDataStorage.Gems < cost) {
			UserDataStorage.Gems += cost;
		}

		OnBuyClicked();
	}
	
	private void initCurrentLevel() {
		if (UserDataStorage.currentLocation == null) {
			// Turns the 1-based lastSectorId into an index and falls back to the last sector when
			// the id is out of range: with 3 sectors, id 5 gives index 2 and id 2 gives index 1.
			int sectorIndex = UserDataStorage.lastSectorId > MapManager.instance._Sectors.Count ? (MapManager.instance._Sectors.Count - 1) : (UserDataStorage.lastSectorId - 1);
			MapSector sector = MapManager.instance._Sectors[sectorIndex];
			sector.InitSector(false, false);
			SectorData sectorData = sector.Data;
			
			UserDataStorage.currentLocation = sectorData.GetLocation(UserDataStorage.lastLocationId);
			// lastLevelId is 1-based and current_level_index is 0-based.
			UserDataStorage.currentLocation.current_level_index = UserDataStorage.lastLevelId - 1;
		}
	}
	
	public override void Show()
	{
		// Labels are filled before the base show, and monster movement stays off until Hide turns
		// it back on.
		InitStats();
		base.Show();
		MoveMonstersController.SetMoveEnabled(false);
	}
	public override void Hide() {
		base.Hide();
		MoveMonstersController.SetMoveEnabled(true);
	}
	
	void InitStats()
	{
		int itemCount = UserDataStorage.BackPackCount;
		// The item count is wrapped in NGUI colour markup so it shows in red.
		_countLabel.text = "[ff0000]" + itemCount + "[-]/" + UserDataStorage.BackPackMaxCount;
		
		if (UserDataStorage.BackPackMaxCount >= Constants.MAX_RESERVE_ROWS * Constants.ITEMS_IN_COLUMN) {
			MyUtil.SetUIButtonSprite(UIButtonType.Grey, _buyButton.GetComponent<UIImageButton>(), _buyButtonLabel);
		} else {
			MyUtil.SetUIButtonSprite(UIButtonType.Green, _buyButton.GetComponent<UIImageButton>(), _buyButtonLabel);
		}
		
		int deltaCount = itemCount - UserDataStorage.BackPackMaxCount;
		// Uses the same round-up column count as the purchase, so the price and the "+N" slot
		// count match what a click would buy.
		int colCount = deltaCount/Constants.ITEMS_IN_COLUMN + (deltaCount%Constants.ITEMS_IN_COLUMN == 0 ? 0 : 1);
		_buyButtonLabel.text = (colCount * Constants.RESERVE_ONE_COLUMN_PRICE) + "[gem]";
		_buyButtonRowCount.text = "+" + (colCount*Constants.ITEMS_IN_COLUMN);
	}
}
