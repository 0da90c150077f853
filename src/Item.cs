/*
 * Builds and drives one item cell in a UI widget tree. CreateItem clones a prefab and attaches
 * ItemData, then Init fills labels and sprites from that data. UpdateItem reloads the data from
 * UserDataStorage and works out whether the button buys or uses the item. Child widgets are found
 * by path on first access and cached, and a has* flag records each optional child that is absent.
 * A click goes through OnButtonClicked to a buy window, a usage window, a floating refusal
 * message, or UseItem, which consumes one unit and refreshes the cell.
 */
using UnityEngine;
using Holoville.HOTween;
using TweenCallback = Holoville.HOTween.Core.TweenDelegate.TweenCallback;

public class Item : MonoBehaviourExt {
	/// <summary>
	/// Prefab shared by every instance; it is loaded from Resources on first use and reused
	/// afterwards.
	/// </summary>
	private static GameObject _ItemPref = null;
	private static GameObject ItemPref {
		get {
			if (_ItemPref == null) _ItemPref = (GameObject)Resources.Load("Prefabs/Item");
			return _ItemPref;
		}
	}
	
	/// <summary>
	/// Clones the prefab under item_parent at coords with z fixed at -1, names it item_&lt;id&gt;
	/// and stores the data. The prefab's scale is copied back because setting transform.parent
	/// keeps the world scale. Init is not called here, so the caller must call Init afterwards to
	/// fill the widgets.
	/// </summary>
	public static Item CreateItem(Transform item_parent, Vector3 coords, ItemData i_data) {
		GameObject item = (GameObject)Instantiate(ItemPref);
		item.transform.parent = item_parent;
		item.transform.localPosition = new Vector3(coords.x, coords.y, -1);
		item.transform.localScale = ItemPref.transform.localScale;
		item.name = "item_" + i_data.item_id;
		Item item_prefab = item.GetComponent<Item>();
		item_prefab.Data = i_data;
		return item_prefab;
	}
	
	/// <summary>
	/// Button, Count_TF and ItemImage have no presence flag. The prefab must contain the children
	/// Button, ItemCount_TF and ItemImage, or the lookup dereferences a null Transform and throws.
	/// </summary>
	GameObject 	_Button;
	GameObject 	Button {get {
		if (_Button == null) { 
			_Button = transform.Find("Button").gameObject;
		}
		return _Button;
	}} 
	
	/// <summary>
	/// Each optional widget uses the same pattern. The first access searches the child path and
	/// caches the component. If the child is missing, its has* flag goes false, so later accesses
	/// return null without searching again, and callers null-check the result.
	/// </summary>
	UILabel 	_ButtonLabel_TF;
	UILabel 	ButtonLabel_TF { get {
		if (_ButtonLabel_TF == null && hasButtonLabel) {
			Transform lbl_2 = Button.transform.Find("Label");
			if(lbl_2 == null) {
				hasButtonLabel = false;
				
			}else {
				_ButtonLabel_TF = lbl_2.GetComponent<UILabel>();
			}
		}
		return _ButtonLabel_TF;
	}}
	
	UILabel 	_ItemTitle_TF; 	
	UILabel 	ItemTitle_TF { get {
		if (_ItemTitle_TF == null && hasItemTitle) {
			Transform titleT = transform.Find("ItemTitle_TF");
			if(titleT == null) {
				hasItemTitle = false;
			
			}else {
				_ItemTitle_TF = titleT.GetComponent<UILabel>();
			}
		}
		return _ItemTitle_TF;
	}}
	
	UILabel 	_Price_TF; 		
	UILabel 	Price_TF { get {
		// Price_TF and PriceSprite sit inside PriceContainer. When that container is absent they
		// return null without clearing their own flags.
		if (_Price_TF == null && hasPriceTF && PriceContainer != null) {
			Transform price_tf = PriceContainer.Find("ItemPrice_TF");
			if(price_tf == null) {
				hasPriceTF = false;
			}else {
				_Price_TF = price_tf.GetComponent<UILabel>();
			}
		}
		return _Price_TF;
	}}
	
	UILabel 	_Price_Label; 	
	/// <summary>
	/// Resolves the same Button/Label child as ButtonLabel_TF, so both properties reach one label.
	/// SetButton colours it and the State setter writes the buy or use text into it.
	/// </summary>
	UILabel 	Price_Label { get {
		if (_Price_Label == null && hasPriceLabel) {
			Transform buttonLabel = Button.transform.Find("Label");
			if(buttonLabel == null) {
				hasPriceLabel = false;
			
			}else {
				_Price_Label = buttonLabel.GetComponent<UILabel>();
			}
		}
		return _Price_Label;
	}}
	
	UILabel 	_Descr_Label; 	
	UILabel 	Descr_Label { get {
		if (_Descr_Label == null && hasDescrLabel) {
			Transform descr_l = transform.Find("ItemDescr_TF");
			if(descr_l == null) { 
				hasDescrLabel = false;
			
			}else {
				_Descr_Label = descr_l.GetComponent<UILabel>();
			}
		}
		return _Descr_Label;
	}}
	
	UILabel 	_Percent_Label;
	UILabel 	Percent_Label { get {
		if (_Percent_Label == null && hasPercentLabel) {
			Transform percentT = transform.Find("ItemPercent_TF");
			if(percentT == null) {
				hasPercentLabel = false;
			
			}else {
				_Percent_Label = percentT.GetComponent<UILabel>();
			}
		}
		return _Percent_Label;
	}}
	
	UILabel 	_ShortDescrLabel;
	UILabel 	ShortDescrLabel { get {
		if (_ShortDescrLabel == null && hasShortDescrLabel) {
			Transform shortDescrT = transform.Find("ShortDescr_TF");
			if(shortDescrT == null) {
				hasShortDescrLabel = false;
			
			}else {
				_ShortDescrLabel = shortDescrT.GetComponent<UILabel>();
			}
		}
		return _ShortDescrLabel;
	}}

	UILabel 	_Count_TF; 		
	UILabel 	Count_TF { get {
		if (_Count_TF == null) {
			_Count_TF = transform.Find("ItemCount_TF").GetComponent<UILabel>();
		}
		return _Count_TF;
	}}
	
	UISprite 	_ItemImage; 	
	UISprite 	ItemImage { get {
		if (_ItemImage == null) {
			_ItemImage = transform.Find("ItemImage").GetComponent<UISprite>();
		}
		return _ItemImage;
	}}
	
	UISprite 	_PriceSprite; 	
	UISprite 	PriceSprite { get {
		if (_PriceSprite == null && hasPriceSprite && PriceContainer != null) {
			Transform price_sprite = PriceContainer.Find("Price_Sprite");
			if(price_sprite == null) {
				hasPriceSprite = false;
			
			}else {
				_PriceSprite = price_sprite.GetComponent<UISprite>();
			}
		}
		return _PriceSprite;
	}}
	
	GameObject 	_SaveContainer; 	
	GameObject 	SaveContainer { get {
		if (_SaveContainer == null && hasSaveContainer) {
			Transform saveContainerT = transform.Find("SaveContainer");
			if(saveContainerT == null) {
				hasSaveContainer = false;
			
			}else {
				_SaveContainer = saveContainerT.gameObject;
			}
		}
		return _SaveContainer;
	}}
	
	UILabel 	_SaveContainerTF; 	
	UILabel 	SaveContainerTF { get {
		if (_SaveContainerTF == null && hasSaveContainerTF) {
			// Looks up the path through SaveContainer directly, so it does not depend on the
			// SaveContainer property or its flag.
			Transform containerTF = transform.Find("SaveContainer/Procent_TF");
			if(containerTF == null) {
				hasSaveContainerTF = false;
			
			}else {
				_SaveContainerTF = containerTF.GetComponent<UILabel>();
			}
		}
		return _SaveContainerTF;
	}}
	
	private Transform 	_PriceContainer;
	/// <summary>
	/// Here the Find result goes straight into the field, so a missing container leaves it null and
	/// sets hasPrice false.
	/// </summary>
	private Transform 	PriceContainer { get {
		if (_PriceContainer == null && hasPrice) {
			_PriceContainer = transform.Find("PriceContainer");
			if(_PriceContainer == null) {
				hasPrice = false;
			}
		}
		return _PriceContainer;
	}}

	private UILabel _LockDescr;
	private UILabel LockDescr { get {
		if (_LockDescr == null && hasLockDescr) {
			Transform lDescr = transform.Find("LockDescr_TF");
			if(lDescr != null) {
				_LockDescr =  lDescr.GetComponent<UILabel>();
			}else {
				hasLockDescr = false;
			}
		}
		return _LockDescr;
	}}

	private UISprite _LockImage;
	private UISprite LockImage { get {
		if (_LockImage == null && hasLockImage) {
			Transform lockImage = transform.Find("LockImage");
			if(lockImage != null) {
				_LockImage =  lockImage.GetComponent<UISprite>();
			}else {
				hasLockImage = false;
			}
		}
		return _LockImage;
	}}
	
	private UISprite _ItemDisabledImage;
	private UISprite ItemDisabledImage { get {
		if (_ItemDisabledImage == null && hasItemDisabledImage) {
			Transform itemDisabled = transform.Find("ItemDisabledImage");
			if(itemDisabled != null) {
				_ItemDisabledImage =  itemDisabled.GetComponent<UISprite>();
			}else {
				hasItemDisabledImage = false;
			}
		}
		return _ItemDisabledImage;
	}}
	
	private UISprite _Frame;
	private UISprite Frame { get {
		if (_Frame == null && hasFrame) {
			Transform frameT = transform.Find("frame");
			if(frameT == null) {
				hasFrame = false;
			
			}else {
				_Frame = frameT.GetComponent<UISprite>();
			}
		}
		return _Frame;
	}}
	
	private UISprite _BG;
	private UISprite BG { get {
		if (_BG == null && hasBG) {
			Transform bgT = transform.Find("bg");
			if(bgT == null) {
				hasBG = false;
			
			}else {
				_BG = bgT.GetComponent<UISprite>();
			}
		}
		return _BG;
	}}
	
	
	private UILabel _FlyMessage_TF;
	private UILabel FlyMessage_TF { get {
		if (_FlyMessage_TF == null && hasFlyMessage) {
			Transform _flyMessage_TF = transform.Find("FlyMessage_TF");
			if(_flyMessage_TF != null) {
				_FlyMessage_TF =  _flyMessage_TF.GetComponent<UILabel>();
			}else {
				hasFlyMessage = false;
			}
		}
		return _FlyMessage_TF;
	}}
	
	/// <summary>
	/// When true, Init hides the title of a locked item.
	/// </summary>
	public bool hideNameOnLock = true;
	/// <summary>
	/// Presence flags start true and are only ever cleared, by the matching property when its child
	/// is missing.
	/// </summary>
	private bool hasButtonLabel = true;
	private bool hasItemTitle = true;
	private bool hasPriceTF = true;
	private bool hasPriceLabel = true;
	private bool hasDescrLabel = true;
	private bool hasPercentLabel = true;
	private bool hasShortDescrLabel = true;
	private bool hasPriceSprite = true;
	private bool hasSaveContainer = true;
	private bool hasSaveContainerTF = true;
	private bool hasPrice = true;
	private bool hasLockDescr = true;
	private bool hasLockImage = true;
	private bool hasItemDisabledImage = true;
	private bool hasFrame = true;
	private bool hasBG = true;
	/// <summary>
	/// Local start and end positions of the refusal message in OnButtonClicked, plus its base tween
	/// time in seconds.
	/// </summary>
	private Vector3 START_FLY_POS = new Vector3(0, 55, 0);
	private Vector3 END_FLY_POS = new Vector3(0, 90, 0);
	private float FLY_TIME = 0.2f;
	private bool hasFlyMessage = true;
	
	/// <summary>
	/// Localization keys for the button text in the buy and use states; Init overwrites them from
	/// its arguments.
	/// </summary>
	public string buyKey = "#buy";
	public string useKey = "#use";
	public ItemData Data;
	
	/// <summary>
	/// Set from Init's ask_for_use; when true, a usable item opens the usage window instead of
	/// being used at once.
	/// </summary>
	private bool 			AskForTrue;
	
	/// <summary>
	/// Swaps which state gets the yellow button in SetButton.
	/// </summary>
	public bool 			isRevertColors = false;
	
	/// <summary>
	/// The options below are set through expandedOptions and read at update and click time.
	/// </summary>
	private bool show_fly_text_on_use_option = false;
	private bool buy_state_delegate_replace = false;
	private Common.VoidDelegate buy_state_delegate = null;
	
	private bool update_on_use = false;
	
	private bool show_x_option = true;
	private bool set_buy_state_button = true;
	private bool hideCountOnZero = true;
	
	/// <summary>
	/// OnClicked runs on the next UseItem and is then cleared; OnUseItem is passed to
	/// ItemData.UseItem on every use.
	/// </summary>
	private Common.VoidDelegate	OnClicked;
	private Common.VoidDelegate	OnUseItem;
	
	private Common.VoidDelegate	onWindowsShown;
	private Common.VoidDelegate	onWindowHided;
	
	private ItemState _State = ItemState.CAN_BUY;
	/// <summary>
	/// Setting the state changes only visuals. CAN_BUY shows the price container and the buy text,
	/// while CAN_USE hides the price and shows the use text. When set_buy_state_button and
	/// hideCountOnZero are both on, the count label is enabled only for a count above zero, so Data
	/// must be set before assigning.
	/// </summary>
	public Item.ItemState State {
		get {
			return _State;
		}
		set {
			_State = value;
			if (set_buy_state_button && hideCountOnZero) {
				Count_TF.enabled = (Data.count > 0);
			}
			switch (_State) {
				case ItemState.CAN_BUY :
					// Item UI element
					if(PriceContainer != null) PriceContainer.gameObject.SetActive(true);
					if(Price_Label != null) Price_Label.text = Localization.instance.Get(buyKey);
					break;
				case ItemState.CAN_USE :
					// Item UI element
					if(PriceContainer != null) PriceContainer.gameObject.SetActive(false);
					if(Price_Label != null) Price_Label.text = Localization.instance.Get(useKey);
					break;
			}
		}
	}
	
	/// <summary>
	/// While hasLockedState is true, SetState skips the usability checks and applies LockedState,
	/// still falling back to CAN_BUY when the count is zero.
	/// </summary>
	public bool hasLockedState;
	public ItemState LockedState = ItemState.CAN_BUY;
	public void SetLockedState(ItemState lockedState, bool locked) {
		hasLockedState = locked;
		LockedState = lockedState;
	}
	
	public bool blockUsing = false;
	
	/// <summary>
	/// Requires Data to be set first, as CreateItem does. An empty titleKey shows the item's own
	/// name. For an item that is not unlocked while CheatMenu.itemsLocked is set, it shows the lock
	/// visuals and returns early, so the callbacks, the button listener and UpdateItem are skipped.
	/// Otherwise it restores every widget to its normal look, stores the callbacks, hooks the
	/// button and calls UpdateItem.
	/// </summary>
	public void Init(Common.VoidDelegate on_click = null
	                , Common.VoidDelegate on_use_item = null
	                , bool ask_for_use = true
	                , Common.VoidDelegate on_windows_shown = null
	                , Common.VoidDelegate on_windows_hided = null
	                , string buyKey = "#buy"
	                , string useKey = "#use"
	                , string titleKey = ""
	                , bool showShortDescr = false) {		
		ItemImage.enabled = true;
		Count_TF.enabled = true;
		
		if(ItemTitle_TF != null) {
			if (titleKey == string.Empty) {
				ItemTitle_TF.text = Data.GetName();
			} else {
				ItemTitle_TF.text = Localization.instance.Get(titleKey);
			}
		}
		
		if (ShortDescrLabel != null) {
			ShortDescrLabel.text = Data.GetShortDescription();
			ShortDescrLabel.enabled = showShortDescr;
		}
		
		if(Price_TF != null) Price_TF.text = Data.price.ToString();
		
		ItemImage.spriteName = Data.image;
		
		if (ItemImage.GetComponent<DescriptionShower>() != null) {
			ItemImage.GetComponent<DescriptionShower>().tipString = Data.GetDescription(true);
		}
		
		this.buyKey = buyKey;
		this.useKey = useKey;
		
		// Hidden for locked items; the unlocked path below replaces this with the discount test.
		if(SaveContainer != null) SaveContainer.SetActive(Data.isUnlocked);
		
		if (!Data.isUnlocked && CheatMenu.itemsLocked) {
			Button.SetActive(false);
			if(Frame != null) Frame.enabled = false;
			if(PriceContainer != null) PriceContainer.gameObject.SetActive(false);
			Count_TF.gameObject.SetActive(false);
			ItemImage.color = Color.gray;
			
			if(Price_Label != null) {
				Price_Label.color = MyUtil.BUTTON_LABEL_DISABLED;
				Price_Label.text = Localization.instance.Get("#locked");
			}
			
			if ((ItemTitle_TF != null) && hideNameOnLock) ItemTitle_TF.enabled = false;
			
			if (LockImage != null) LockImage.enabled = true;
			if (BG != null) ((UIWidget)BG).enabled = false;
			
			if (LockDescr != null) {
				LockDescr.enabled = true;
				// Concatenation turns the level number into text for the %lev% placeholder; level
				// 5 becomes "5".
				string lvl = Data.unlock_level + string.Empty;
				LockDescr.text = Localization.instance.Get("#lock_item_descr").Replace("%lev%", lvl);
			}
			
			if (Descr_Label != null) Descr_Label.enabled = false;
			if (Percent_Label != null) Percent_Label.enabled = false;
			
			return;
		}
		
		// disabled and enable save container
		bool hasSave = Data.prev_small_price > Data.price || Data.prev_big_price > Data.big_price;
		if (SaveContainer != null) SaveContainer.SetActive(hasSave);
		if (SaveContainerTF != null) {
			// Shows the larger of two discount percentages. With prev_small_price 100, price 80
			// and big_price 800: small_m = 20*100/100 = 20; bigPrice = 100; big_m =
			// (1000-800)*100/1000 = 20; the label reads "20%". The big price is measured against
			// ten times the higher unit price. The text is computed even when hasSave is false and
			// the container is hidden.
			int small_m = (int)((Data.prev_small_price - Data.price) * 100 / Data.prev_small_price);
			float bigPrice = Data.prev_small_price > Data.price ? Data.prev_small_price : Data.price;
			int big_m = (int)((bigPrice * 10 - Data.big_price) * 100 / (bigPrice * 10));
			int maxProc = small_m > big_m ? small_m : big_m;
			SaveContainerTF.text = maxProc + "%";
		}
		
		Button.SetActive(true);
		if(Frame != null) Frame.enabled = true;
		if(ItemTitle_TF != null) ItemTitle_TF.enabled = true;
		
		ItemImage.color = Color.white;

		if(PriceContainer != null) PriceContainer.gameObject.SetActive(true);
		Count_TF.gameObject.SetActive(true);
		
		gameObject.SetActive(true);
		
		if(BG != null) BG.enabled = true;
		if(LockImage != null) LockImage.enabled = false;
		
		if (LockDescr != null) LockDescr.enabled = false;
		
		if (Descr_Label != null) Descr_Label.enabled = true;
		
		if (Percent_Label != null) Percent_Label.enabled = true;
		
		// The refusal message starts invisible; OnButtonClicked fades it in.
		if (FlyMessage_TF != null) FlyMessage_TF.alpha = 0;

		OnClicked = on_click;
		OnUseItem = on_use_item;
		AskForTrue = ask_for_use;
		this.onWindowsShown = on_windows_shown;
		this.onWindowHided = on_windows_hided;
		
		ButtonEventListener.AddFunctionToButton(Button, OnButtonClicked);
		
		UpdateItem();
	}
	
	/// <summary>
	/// Styles the button for the given state and returns early if there is no Background child.
	/// With buy_state false, isRevertColors false and an ordinary parent, it uses
	/// button_green_normal and button_green_pressed with the green label colour. With buy_state
	/// true it uses the yellow sprites. Hover reuses the normal sprite. Price_Label is used without
	/// a null check, so Button/Label must exist.
	/// </summary>
	private void SetButton(bool buy_state) {
		if (Button.transform.Find("Background") == null) return;
		
		UIImageButton buttonSprite = Button.GetComponent<UIImageButton>();
		UISprite backgroundSprite = Button.transform.Find("Background").GetComponent<UISprite>();
		
		bool is_yellow = isRevertColors ? !buy_state : buy_state;
		
		string _set = "green";
		// Only a cell named Item_1 directly under CaptureWindow switches its non-yellow set to
		// yellow.
		if (Button.transform.parent.name == "Item_1" && Button.transform.parent.parent.name == "CaptureWindow") {
			_set = "yellow";
		}
		
		string normal = is_yellow ? "button_yellow_normal" : ("button_" + _set + "_normal"); 
		string pressed = is_yellow ? "button_yellow_pressed" : ("button_" + _set + "_pressed");
		Color label_color = is_yellow ? MyUtil.BUTTON_LABEL_YELLOW_COLOR : 
									   (_set == "green" ? MyUtil.BUTTON_LABEL_GREEN_COLOR : MyUtil.BUTTON_LABEL_YELLOW_COLOR);
		
		Price_Label.color = label_color;
		
		backgroundSprite.spriteName = normal;
		
		buttonSprite.normalSprite = normal;
		buttonSprite.hoverSprite = normal;
		buttonSprite.pressedSprite = pressed;
	}

	/// <summary>
	/// Does nothing until Data is set. Reloads Data by item id from UserDataStorage, so counts
	/// changed elsewhere show up, and writes the count as "x3" or "3" for a count of 3. It then
	/// recomputes State and, if enabled, restyles the button.
	/// </summary>
	public void UpdateItem() {
		if (Data == null) return;
		
		ItemData updated_data = UserDataStorage.GetUpdatedItem(Data.item_id);
		
		Data  = updated_data;
		Count_TF.text = (show_x_option) ? "x" + Data.count : Data.count + string.Empty;
		
		SetState();
		if (set_buy_state_button) SetButton(this.State == ItemState.CAN_BUY);
	}
	
	/// <summary>
	/// Decides from the item type and the game context whether the item can be used now. Unless a
	/// locked state is set, the result is CAN_USE only when that check passes and the count is
	/// above zero.
	/// </summary>
	private void SetState()
	{
		bool getItemState = true;
		switch (Data.Type) {
			// Capture items need the capture window shown in its Capture state. The battlefield
			// types, like this one, are blocked once FieldController.JustWonLevel is set.
			case ItemData.ItemType.CAPTURE:
				getItemState = WindowScriptCore<CaptureInfoWindow>.IsInstantiatedAndShown() && 
												WindowScriptCore<CaptureInfoWindow>.instance.state == CaptureInfoWindow.State.Capture &&
												!FieldController.JustWonLevel;
				break;
			case ItemData.ItemType.HEAL:
				getItemState = WindowScriptCore<BattlefieldWindow>.IsInstantiatedAndShown() && 
												FieldArmyController.instance.HasDamagedUnits() &&
												!FieldController.JustWonLevel;
				break;
			case ItemData.ItemType.RESURRECT:
				getItemState = WindowScriptCore<BattlefieldWindow>.IsInstantiatedAndShown() && 
												FieldArmyController.instance.HasDeadAndCanResurrectUnits() &&
												!FieldController.JustWonLevel;
				break;
			case ItemData.ItemType.LIGHTNING:
				// тут сложный расчет количество видимых монстров, если монстры видимы (!invis) и небыли поражены ( !haslightning)
				getItemState = false;
				// Usable only while LightningIsStriking. The visible monsters are recounted first
				// so the check sees current ones, and at least one must lack hasAppearEffect.
				bool lightningIsStriking = FieldController.LightningIsStriking;
				if (lightningIsStriking) {
					FieldController.instance.recountVisibleMonsters();

					getItemState = WindowScriptCore<BattlefieldWindow>.IsInstantiatedAndShown() && FieldController.instance.VisibleMonsters.FindAll(x => !x.hasAppearEffect).Count > 0;
				}
				break;
			case ItemData.ItemType.STAT_BOOST:
				getItemState = WindowScriptCore<BattlefieldWindow>.IsInstantiatedAndShown() && !FieldController.JustWonLevel;
				break;
			case ItemData.ItemType.FILL:
				// FILL items are usable only while the filled value is below its maximum; other
				// parameters are always usable.
				if (Data.parameter == ItemData.ParameterType.RAGE) {
					getItemState = (UserDataStorage.Rage < UserDataStorage.MaxRage);
				} else if (Data.parameter == ItemData.ParameterType.ENERGY) {
					getItemState = (UserDataStorage.Energy < UserDataStorage.MaxEnergy);
				} else {
					getItemState = true;
				}
				break;
			default:
				getItemState = true;
				break;
		}
		
		if (hasLockedState) {
			if (LockedState == ItemState.CAN_USE && Data.count > 0) {
				State = ItemState.CAN_USE;
			} else {
				State = ItemState.CAN_BUY;
			}
		} else {
			State = (getItemState && Data.count > 0) ? ItemState.CAN_USE : ItemState.CAN_BUY;
		}
	}
	
	/// <summary>
	/// Replaces the %chance% placeholder in the percent label's current text. After the first
	/// replacement the placeholder is gone, so later calls change nothing, and the default argument
	/// leaves the text as it is.
	/// </summary>
	public void SetPercentAndDescrState(string chn = "%chance%") {
		if (Percent_Label != null) Percent_Label.text = Percent_Label.text.Replace("%chance%", "" + chn);
	}
	
	public enum ItemState {CAN_BUY = 1, CAN_USE = 2 }
	
	/// <summary>
	/// Click handler hooked up in Init. Clicks are ignored while blockUsing is set or just after a
	/// drag in the shown items window. Data is refreshed from storage before deciding, but State
	/// stays as last computed unless update_on_use is on.
	/// </summary>
	private void OnButtonClicked() {
		if (blockUsing) return;

		if (ItemsWindow.instance.isShown && ItemsWindow.instance.itemsController.JustDragged) return;
		
		if (Data == null) {
			// A cell without data can only run the replacement buy delegate.
			if (buy_state_delegate_replace && buy_state_delegate != null) buy_state_delegate();
			return;
		}
		
		ItemsDataHelper.CheckForPatch();
		
		Data = UserDataStorage.GetUpdatedItem(Data.item_id);
		if (update_on_use) UpdateItem();
		
		if (this.State == ItemState.CAN_BUY) {
			// With a zero count and the replace option, the delegate takes the place of the buy
			// window. With fly text enabled, a refusal message is shown instead. Otherwise the buy
			// window opens with UpdateItem as its callback.
			if (Data.count == 0 && buy_state_delegate_replace) {
				if (buy_state_delegate != null) buy_state_delegate();
			} else if (show_fly_text_on_use_option) {
				if (FlyMessage_TF != null) {
					// Fades in to alpha 1 over FLY_TIME (0.2 s), then on completion waits 0.2 s
					// and fades back to 0 over 0.2 s. Meanwhile the label moves from START_FLY_POS
					// to END_FLY_POS over 0.6 s. The key comes from the lowercased type, so HEAL
					// gives #cant_use_heal.
					TweenCallback show_up = () => {
						HOTween.To(FlyMessage_TF, FLY_TIME, new TweenParms().Prop("alpha", 0)
							.Delay(FLY_TIME));
					};
					FlyMessage_TF.text = Localization.instance.Get("#cant_use_" + Data.Type.ToString().ToLower());
					FlyMessage_TF.transform.localPosition = START_FLY_POS;
					HOTween.To(FlyMessage_TF, FLY_TIME, new TweenParms().Prop("alpha", 1)
						.OnComplete(show_up));
					HOTween.To(FlyMessage_TF.transform, FLY_TIME * 3, new TweenParms().Prop("localPosition", END_FLY_POS));
				}
			} else {
				if (onWindowsShown != null) onWindowsShown();
				BuyItemWindow.ShowBuyItemWindow(Data, UpdateItem, onWindowHided);
			}
		} else if (AskForTrue) {
			// onWindowsShown runs before the usage window opens, and onWindowHided is handed to
			// that window together with this cell.
			if (onWindowsShown != null) onWindowsShown();
			ItemUsageWindow.ShowUseItemWindow(this, onWindowHided);
		} else {
			// 2014-06-07 for capturing
			if (Data.Type == ItemData.ItemType.CAPTURE && Data.count < 1) {
				// Without confirmation, a capture item with no units left still opens the buy
				// window; anything else is used directly.
				BuyItemWindow.ShowBuyItemWindow(Data, UpdateItem, null);
			} else {
				UseItem();
			}
		}
	}
	
	/// <summary>
	/// Consumes one unit: clears field bubbles, runs OnClicked once, fires the ITEM_USED tutorial
	/// trigger, and calls Data.UseItem with OnUseItem and an amount of 1. It then plays the fill
	/// animation, removes the item id from the field and refreshes the cell.
	/// </summary>
	public void UseItem() {
		if (FieldController.inField) FieldController.instance.DestroyAllBubbles();
		
		if (OnClicked != null) {
			OnClicked();
			OnClicked = null;
		}
		
		TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.ITEM_USED);
		
		Data.UseItem(OnUseItem, 1);
		ShowFlyEffect();
		
		if (FieldController.inField) FieldController.instance.removeItem(Data.item_id);
		
		UpdateItem();
	}
	
	/// <summary>
	/// Only FILL items animate. An energy item with is_procent and Value 0.5 shows "+50%[energy]",
	/// and without is_procent a Value of 20 shows "+20[energy]". A new label object with its own
	/// UIPanel goes under WindowManager's parent, on this cell's layer, with z set to 5 less than
	/// this cell's z.
	/// </summary>
	public void ShowFlyEffect() {
		if (Data.Type == ItemData.ItemType.FILL) {
			string l_text = string.Empty;
			Vector3 endPosition = Vector3.zero;
			
			if (Data.parameter == ItemData.ParameterType.ENERGY) {
				endPosition = TopPanel.energyBarPosition + new Vector3(0f, 0f, -10f);
				string valueText = (Data.is_procent) ? Data.Value * 100 + "%" : Data.Value + string.Empty;
				l_text += "+" + valueText + "[energy]";
			} else if (Data.parameter == ItemData.ParameterType.RAGE) {
				endPosition = TopPanel.rageBarPosition + new Vector3(0f, 0f, -10f);
				string valueText = (Data.is_procent) ? Data.Value * 100 + "%" : Data.Value + string.Empty;
				l_text += "+" + valueText + "[rage]";
			}
			
			GameObject plusLabelObject = new GameObject("FILL_ITEM_USED");
			plusLabelObject.transform.parent = WindowManager.instance.transform.parent;
			plusLabelObject.transform.position = new Vector3(0f, 0f, transform.position.z - 5f);
			plusLabelObject.AddComponent<UIPanel>();
			plusLabelObject.layer = gameObject.layer;
			
			UILabel plusLabel = plusLabelObject.AddComponent<UILabel>();
			plusLabel.font = TopPanel.energyFont;
			
			plusLabel.transform.localScale = new Vector3(110f, 110f, 1f);
			plusLabel.text = l_text;
			
			// The scale pops from 110 to 120 over 0.3 s. From 0.3 s the label moves to the bar
			// position over 0.55 s while shrinking to 40 from 0.31 s, and the object is destroyed
			// when the move completes. For other parameters the text stays empty and the label
			// flies to the world origin.
			TweenCallback fly = () => {
				Destroy(plusLabelObject);
			};
			
			HOTween.To(plusLabel.transform, 0.55f, new TweenParms().Prop("position", endPosition)
				.OnComplete(fly).Delay(0.3f).Ease(EaseType.EaseInCubic));
			HOTween.To(plusLabel.transform, 0.55f, new TweenParms().Prop("localScale", new Vector3(40f, 40f, 1f)).Delay(0.31f)
				.Ease(EaseType.EaseInCubic));
			HOTween.To(plusLabel.transform, 0.3f, new TweenParms().Prop("localScale", new Vector3(120f, 120f, 1f))
				.Ease(EaseType.EaseOutCubic));			
		}
	}
	
	/// <summary>
	/// Stores display and click options read by UpdateItem, the State setter and OnButtonClicked.
	/// Call it before Init so the first UpdateItem already uses them.
	/// </summary>
	public void expandedOptions(bool showXinCount = true, bool showFlyTextOnUse = false, bool buyStateDelegateReplace = false, Common.VoidDelegate buyStateDelegate = null, bool updateOnUse = false, bool setBuyStateButton = true, bool _hideCountOnZero = true) {
		show_x_option = showXinCount;
		show_fly_text_on_use_option = showFlyTextOnUse;
		buy_state_delegate_replace = buyStateDelegateReplace;
		buy_state_delegate = buyStateDelegate;
		update_on_use = updateOnUse;
		set_buy_state_button = setBuyStateButton;
		hideCountOnZero = _hideCountOnZero;
	}
	
}
