/*
 * Runs the capture screen for a static list of monsters waiting to be captured; the list survives
 * between openings of the window. AddCaptureItem fills the list, RemoveCapture and ForgetCapture
 * shrink it, and the nested class converts entries to and from save records. ShowPreview opens the
 * window in Observe mode and ShowCapture opens it in Capture mode; both run the callback at once
 * and skip the window when the list is empty. SetState resets every button before the
 * mode-specific setup. Results arrive through MonsterCaptured, and OnCloseClicked may ask for
 * confirmation before it runs the stored callback once.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

public class CaptureInfoWindow : WindowScriptCore<CaptureInfoWindow> {
	
	/// <summary>
	/// One list entry: the monster, whether it has died, and the coordinates it started from.
	/// </summary>
	public class CaptureMonsterData {
		public MonsterData mon;
		public bool isDead;
		public Vector2 initialMonsterCoords;
		
		/// <summary>
		/// Builds the monster's save record through MonsterData, then copies this entry's dead flag
		/// and starting coordinates onto it; ApplySaveData reverses this.
		/// </summary>
		public static MonsterCapturedSaveData GetCapturedSaveData(CaptureInfoWindow.CaptureMonsterData monData) {
			MonsterCapturedSaveData save = MonsterData.GetCapturedSaveData(monData.mon);
			save.isDead = monData.isDead;
			save.initialMonsterCoords = monData.initialMonsterCoords;
			
			return save;
		}
		
		public static CaptureInfoWindow.CaptureMonsterData ApplySaveData(MonsterCapturedSaveData save) {
			return new CaptureInfoWindow.CaptureMonsterData {
				mon = MonsterData.ApplyCapturedSaveData(save),
				isDead = save.isDead,
				initialMonsterCoords = save.initialMonsterCoords
			};
		}
	}
	
	/// <summary>
	/// Observe shows the list and offers Back; Capture runs the capture and may offer the close
	/// cross.
	/// </summary>
	public enum State {Observe, Capture}
	
	public State state { get; private set; }
	
	private CaptureMonstersController _monstersController;
	
	private UILabel _title;
	
	private UILabel _subtitle;
	
	private GameObject _bigItemButton;
	
	private GameObject _smallItemButton;
	
	private UILabel _bigItemLabel;
	
	private GameObject _countItemButton;
	
	private UILabel _countItemLabel;
	
	private UISprite _countItemImage;
	
	private GameObject _nextButton;
	
	private UILabel _nextButtonLabel;
	
	private GameObject _backButton;
	
	private UILabel _backButtonLabel;
	
	private GameObject _crossButton;
	
	/// <summary>
	/// Completion callback from ShowPreview or ShowCapture; the close path runs it at most once and
	/// then clears it.
	/// </summary>
	private Common.VoidDelegate onCompleted = null;
	
	/// <summary>
	/// Set the first time closing asks for confirmation, so the next close goes through without
	/// asking; ShowCapture resets it.
	/// </summary>
	private bool _exitConfirmationShowed = false;
	
	/// <summary>
	/// Set for 0.6 seconds after each Capture call; closing is ignored while it is set.
	/// </summary>
	private bool nextBlocked = false;	
	
	private static List<CaptureMonsterData> _capturedMonsters = new List<CaptureMonsterData>();
	
	public static List<CaptureMonsterData> capturedMonsters {
		get {
			return _capturedMonsters;
		}
		// Every replacement logs a warning with the old and new counts, writing null where a list
		// is absent.
		set {
			string s1 = "old count: null";
			if (_capturedMonsters != null) {
				s1 = "old count: " + _capturedMonsters.Count;
			}
			
			string s2 = "new count: null";
			if (value != null) {
				s2 = "new count: " + value.Count;
			}
			
			Debug.LogWarning ("Set capturedMonsters. " + s1 + ", " + s2);
			
			_capturedMonsters = value;
		}
	}
	
	/// <summary>
	/// Each child lookup below runs once and is then cached in its backing field.
	/// </summary>
	private CaptureMonstersController monstersController {
		get {
			return _monstersController ?? (_monstersController = transform.Find("ContainerAnchor/MonsterContainer").GetComponent<CaptureMonstersController>());
		}
	}
	
	private UILabel title {
		get {
			return _title ?? (_title = transform.Find("Top/Title_TF").GetComponent<UILabel>());
		}
	}
	
	private UILabel subtitle {
		get {
			return _subtitle ?? (_subtitle = transform.Find("Top/Title2_TF").GetComponent<UILabel>());
		}
	}
	
	private GameObject bigItemButton {
		get {
			return _bigItemButton ?? (_bigItemButton = transform.Find("BottomLeft/BigItemButton").gameObject);
		}
	}
	
	private GameObject smallItemButton {
		get {
			return _smallItemButton ?? (_smallItemButton = transform.Find("Bottom/SmallItemButton").gameObject);
		}
	}
	
	private UILabel bigItemLabel {
		get {
			return _bigItemLabel ?? (_bigItemLabel = bigItemButton.transform.Find("Label").GetComponent<UILabel>());
		}
	}
	
	private GameObject countItemButton {
		get {
			return _countItemButton ?? (_countItemButton = transform.Find("BottomLeft/ItemCount").gameObject);
		}
	}
	
	private UILabel countItemLabel {
		get {
			return _countItemLabel ?? (_countItemLabel = countItemButton.transform.Find("Label").GetComponent<UILabel>());
		}
	}
	
	private UISprite countItemImage {
		get {
			return _countItemImage ?? (_countItemImage = countItemButton.transform.Find("Image").GetComponent<UISprite>());
		}
	}
	
	private GameObject nextButton {
		get {
			return _nextButton ?? (_nextButton = transform.Find("BottomRight/NextButton").gameObject);
		}
	}
	
	private UILabel nextButtonLabel {
		get {
			return _nextButtonLabel ?? (_nextButtonLabel = nextButton.transform.Find("Label").GetComponent<UILabel>());
		}
	}
	
	private GameObject backButton {
		get {
			return _backButton ?? (_backButton = transform.Find("Bottom/BackButton").gameObject);
		}
	}
	
	private UILabel backButtonLabel {
		get {
			return _backButtonLabel ?? (_backButtonLabel = backButton.transform.Find("Label").GetComponent<UILabel>());
		}
	}
	
	private GameObject crossButton {
		get {
			return _crossButton ?? (_crossButton = transform.Find("TopRight/CloseButton").gameObject);
		}
	}
	
	/// <summary>
	/// New entries start alive, and the atlas for the monster's picture is requested right away.
	/// </summary>
	public static void AddCaptureItem (MonsterData captMon, Vector2 initialMonsterCoords) {
		CaptureMonsterData data = new CaptureMonsterData ();
		data.mon = captMon;
		data.isDead = false;
		data.initialMonsterCoords = initialMonsterCoords;
		
		capturedMonsters.Add(data);
		
		NewAtlasHandler.CheckForPictureAndLoadAtlas(captMon.image);
	}
	
	/// <summary>
	/// When the list becomes empty, the window is hidden behind a fade transition and the
	/// battlefield count is refreshed. Otherwise the monster view is rebuilt from the remaining
	/// entries, with deletion allowed only after the unlock level is completed.
	/// </summary>
	public static void RemoveCapture(int index) {
		capturedMonsters.RemoveAt(index);
		
		Debug.Log ("RemoveCapture capturedMonsters.RemoveAt " + index);
		
		if (capturedMonsters.Count == 0) {
			Common.VoidDelegate show_delegate = () => {
				WindowManager.HideWindow(CaptureInfoWindow.NAME);
				BattlefieldWindow.UpdateCapturedCount();
			};
			WindowManager.instance.TweenWindowChangeFadeWithDelegate(show_delegate);
		}
		else {
			WindowScriptCore<CaptureInfoWindow>.instance.monstersController.InitMonsters(capturedMonsters, UserDataStorage.LevelCompleted(MapLevelDataObscured.capture_delete_unlock_level));
			WindowScriptCore<CaptureInfoWindow>.instance.UpdateCounter(false);	
			BattlefieldWindow.UpdateCapturedCount();
		}
	}
	
	public static void CheckAtlasesForCapturedItems () {
		foreach (CaptureMonsterData mon in capturedMonsters) {
			NewAtlasHandler.CheckForPictureAndLoadAtlas(mon.mon.image);
		}
	}
	
	public static int getCapturedMonstersCount () {
		return capturedMonsters.Count;
	}
	
	/// <summary>
	/// True when any entry holds this monster id.
	/// </summary>
	public static bool CapturedMonsterCount (int mon_id) {
		return capturedMonsters.FindAll(x => x.mon.monster_id == mon_id).Count > 0;
	}
	
	public static void CapturedMonsterDead (MonsterData mon) {
	}
		
	/// <summary>
	/// With an empty list the callback runs immediately and the window stays closed; otherwise the
	/// view lists every entry, with deletion tied to the unlock level.
	/// </summary>
	public static void ShowPreview(Common.VoidDelegate onComplete = null) {
		if (capturedMonsters.Count == 0) {
			if (onComplete != null)
				onComplete();
			return;
		}
		
		instance.onCompleted = onComplete;
		
		instance.SetState(State.Observe);
		
		instance.monstersController.InitHand(false);
		instance.monstersController.InitMonsters(capturedMonsters, UserDataStorage.LevelCompleted(MapLevelDataObscured.capture_delete_unlock_level));			
		instance.UpdateCounter(false);
		
		WindowManager.ShowWindow(NAME);
	}
	
	/// <summary>
	/// Like ShowPreview but in Capture mode. The counter shows when some monster is dead. The big
	/// item button shows when some are dead or failed and none can still be captured. The small
	/// button shows only while none is dead.
	/// </summary>
	public static void ShowCapture(Common.VoidDelegate onComplete = null) {
		if (capturedMonsters.Count == 0) {
			if (onComplete != null)
				onComplete();
			return;
		}
		
		instance.onCompleted = onComplete;
		
		instance.SetState(State.Capture);
		
		instance.monstersController.InitMonsters(capturedMonsters, false);
		instance.monstersController.InitHand(true);
		instance.UpdateCounter(instance.monstersController.DeadCount > 0);
		instance.InitCenterItemButton(instance.monstersController.DeadCount + instance.monstersController.FailedCount > 0 && instance.monstersController.CanCaptureCount == 0);
		
		instance.smallItemButton.SetActive(instance.monstersController.DeadCount == 0);
		
		instance._exitConfirmationShowed = false;
		
		WindowManager.ShowWindow(NAME);
	}
	
	public static void ForgetCapture() {
		capturedMonsters.Clear();
	}
		
	/// <summary>
	/// Blocks closing, performs a guaranteed capture, runs the callback at once, then unblocks
	/// closing after 0.6 seconds.
	/// </summary>
	public void Capture(float chance, Common.VoidDelegate onComplete) {
		nextBlocked = true;
		
		monstersController.CaptureGuaranteed();
		
		if (onComplete != null)
			onComplete();
		
		Initializer.WaitForProcedure(0.6f, () => {
			nextBlocked = false;
		});
	}	
	
	/// <summary>
	/// Acts only while the window counts as shown, so TryTempShow never reactivates a hidden
	/// window.
	/// </summary>
	public void TryTempHide() {
		if (isShown) {
			gameObject.SetActive(false);
		}
	}
	
	public void TryTempShow() {
		if (isShown) {
			gameObject.SetActive(true);
		}
	}
	
	public static void ResetOnHideHandler() {
		instance.onCompleted = null;
	}
	
	public void PrepareCapture(MonsterData mon) {
		monstersController.UpdateHand();
	}
	
	/// <summary>
	/// Once nothing is left to capture, the finished layout applies: the counter is on, the small
	/// button is off, Next leads to the close path, and the big item button shows if any monster
	/// died or failed. Next turns green when CanCaptureFailedCount is 0, and the subtitle puts the
	/// captured and total counts into %val% and %count%, for example 3 and 5.
	/// </summary>
	public void MonsterCaptured(MonsterData mon, bool success) {
		if (monstersController.CanCaptureCount == 0) {
			UpdateCounter(true);
			smallItemButton.SetActive(false);
			InitNextButton(true, OnCloseClicked);
			InitCenterItemButton(monstersController.DeadCount + monstersController.FailedCount > 0);
		}
		SetNextColor(monstersController.CanCaptureFailedCount == 0);
		subtitle.text = Localization.instance.Get("#capture_counter").
			Replace("%val%", "" + monstersController.CapturedCount).
			Replace("%count%", "" + monstersController.AllCaptureCount);
	}
	
	/// <summary>
	/// Resets every button before the mode setup: Next is hidden, Back appears only in Observe and
	/// fades the window out, and the cross appears only in Capture after its unlock level.
	/// </summary>
	private void SetState(State s) {
		state = s;
		
		InitNextButton(false);
		InitCrossButton(s == State.Capture && UserDataStorage.LevelCompleted(MapLevelDataObscured.CaptureCloseUnlockLevel), OnCloseClicked);
		InitBackButton(s == State.Observe, () => {
			Common.VoidDelegate hide_delegate = () => {
				WindowManager.HideWindow(CaptureInfoWindow.NAME);
			};
			WindowManager.instance.TweenWindowChangeFadeWithDelegate(hide_delegate);
		});
		
		UpdateCounter(false);
		InitCenterItemButton(false);
		smallItemButton.SetActive(false);
		
		if (s == State.Observe) {
			subtitle.text = Localization.instance.Get("#finish_level_to_capture");
		}
		else if (s == State.Capture) {
			subtitle.text = Localization.instance.Get("#capture_counter").
				Replace("%val%", "" + monstersController.CapturedCount).
				Replace("%count%", "" + monstersController.AllCaptureCount);
		}
	}
	
	/// <summary>
	/// A disabled button returns before its label or handler is touched; the cross and back
	/// initializers follow the same rule.
	/// </summary>
	private void InitNextButton(bool enabled, Common.VoidDelegate onPress = null, bool green = false) {
		nextButton.SetActive(enabled);
		
		if (!enabled) return;
		
		nextButtonLabel.text = Localization.instance.Get("#capture_next");
		
		if (onPress != null)
			ButtonEventListener.AddFunctionToButton(nextButton, onPress);
		else
			ButtonEventListener.RemoveFunctionFromButton(nextButton);
	}
	
	private void SetNextColor(bool green = false) {
		if (green)
			MyUtil.SetUIButtonSprite(UIButtonType.Green, nextButton.GetComponent<UIImageButton>(), nextButtonLabel);
		else
			MyUtil.SetUIButtonSprite(UIButtonType.Yellow, nextButton.GetComponent<UIImageButton>(), nextButtonLabel);
	}
	
	private void InitCrossButton(bool enabled, Common.VoidDelegate onPress = null) {
		crossButton.SetActive(enabled);
		
		if (!enabled) return;
		
		if (onPress != null)
			ButtonEventListener.AddFunctionToButton(crossButton, onPress);
		else
			ButtonEventListener.RemoveFunctionFromButton(crossButton);
	}
	
	private void InitBackButton(bool enabled, Common.VoidDelegate onPress = null) {
		backButton.SetActive(enabled);
		
		if (!enabled) return;
		
		backButtonLabel.text = Localization.instance.Get("#capture_back");
		
		if (onPress != null)
			ButtonEventListener.AddFunctionToButton(backButton, onPress);
		else
			ButtonEventListener.RemoveFunctionFromButton(backButton);
	}
	
	public string buttonItemId;
	/// <summary>
	/// Hiding the button also disables the count label. When the button is shown and the item is in
	/// stock, a press uses the item, hides the button and refreshes; with none in stock it opens
	/// the buy window, which refreshes the counter afterwards.
	/// </summary>
	private void InitCenterItemButton(bool enabled) {
		countItemLabel.enabled = enabled;
		
		bigItemButton.SetActive(enabled);
		
		if (!enabled) return;
		
		ItemData it = UserDataStorage.GetUpdatedItem(buttonItemId);
		
		bigItemLabel.text = Localization.instance.Get("#capture_button_" + buttonItemId);
		
		Common.VoidDelegate onPress = () => {
			if (it.count > 0) {
				it.UseItem(null);
				InitCenterItemButton(false);
				UpdateCounter(false);
			}
			else {
				BuyItemWindow.ShowBuyItemWindow(it, () => { UpdateCounter(); }, null);
			}
		};
		ButtonEventListener.AddFunctionToButton(bigItemButton, onPress);
	}
	
	public string countItemId;
	/// <summary>
	/// Showing the count also requires its unlock level; when the count is not shown, the label
	/// text stays as it was.
	/// </summary>
	private void UpdateCounter(bool enabled = true) {
		if (enabled && !UserDataStorage.LevelCompleted(MapLevelDataObscured.capture_item_buy_unlock_level)) {
			enabled = false;
		}
		
		if (!enabled) return;
		
		ItemData it = UserDataStorage.GetUpdatedItem(countItemId);
		
		countItemLabel.text = it.count + "";
	}
	
	/// <summary>
	/// With monsters still capturable, the first close shows a dialog carrying that count, for
	/// example 2. Confirming runs and clears onCompleted and hides the dialog. Later closes, or
	/// closes with nothing left, take the confirm path directly.
	/// </summary>
	private void OnCloseClicked() {
		if (nextBlocked) return;
		
		bool needConfirmation = monstersController.CanCaptureCount > 0;
		
		Common.VoidDelegate yes_delegate = () => {
			if (onCompleted != null) {
				onCompleted();
				onCompleted = null;
			}
			WindowManager.HideWindow(DialogWindow.NAME);
		};
		
		Common.VoidDelegate no_delegate = () => {
			WindowManager.HideWindow(DialogWindow.NAME);
		};
		
		if (needConfirmation && !_exitConfirmationShowed) {
			_exitConfirmationShowed = true;
			DialogWindow.ShowDialogWindow(DialogWindow.DialogType.ConfirmExitFromCapture, yes_delegate, no_delegate, "", monstersController.CanCaptureCount.ToString());
		}
		else {
			yes_delegate();
		}
	}
	
	private void OnSmallClicked() {
		monstersController.CaptureAll();
		smallItemButton.SetActive(false);
	}
	
	/// <summary>
	/// Turns off battle items and hides the pause control and the top panel while the window is
	/// open.
	/// </summary>
	public override void Show() {
		BattleItemsController.instance.SetBattleItemsEnabled(false);
		
		base.Show();
		
		BattlefieldWindow.instance.SetPauseVisible(false);
		TopPanel.instance.hide(0);
	}
	
	/// <summary>
	/// Undoes Show: the top panel returns only if the battlefield window is not shown. The field
	/// unpauses only when a field is active, the level was not just won, the game is paused, and
	/// the pause did not come from a swipe.
	/// </summary>
	public override void Hide() {
		if (!BattlefieldWindow.IsInstantiatedAndShown())
			TopPanel.instance.show(0);
		
		if (BattleItemsController.instance != null) BattleItemsController.instance.SetBattleItemsEnabled(true); 
		
		if (FieldController.inField && !FieldController.JustWonLevel && FieldController.instance.Paused && !FieldController.instance.swipePaused) FieldController.instance.Unpause();
		
		BattlefieldWindow.instance.SetPauseVisible(true);
		
		base.Hide();
	}
	
	/// <summary>
	/// The small button gets its handler once here, while the other buttons get theirs each time
	/// they are set up.
	/// </summary>
	private void Start () {
		ButtonEventListener.AddFunctionToButton(smallItemButton, OnSmallClicked);
	}
	
	/// <summary>
	/// Presses the first active button in the order small, big item, Next.
	/// </summary>
	public void FakeClick () {
		if (smallItemButton.activeSelf)
		{
			OnSmallClicked();
		}
		else if (bigItemButton.activeSelf)
		{
			FakeBigItemClick();
		}
		else if (nextButton.activeSelf)
		{
			OnCloseClicked();
		}
	}
	
	/// <summary>
	/// Performs the big button press without the buy window: it adds one unit when the item is in
	/// stock, then uses the item, hides the button and refreshes.
	/// </summary>
	private void FakeBigItemClick()
	{
		ItemData it = UserDataStorage.GetUpdatedItem(buttonItemId);
		
		if (it.count > 0) {
			UserDataStorage.AddItemCount(it.item_id, 1, false, false);
		}
		
		it.UseItem(null);
		InitCenterItemButton(false);
		UpdateCounter(false);
	}
}
