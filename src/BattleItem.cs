/*
 * Drives one item slot in battle. It shows an item's image, name, count and price according to one
 * of four states, and on a click it buys, uses, or passes the click to callbacks. Start stores the
 * resting scale and hooks up the click handler. Callers set Data, State and Settings, then call
 * FireVisualInition, which turns an item with no data or NO_TYPE into EMPTY before drawing.
 * RecountItem reloads Data from UserDataStorage, switches between CAN_USE and CAN_BUY as the count
 * crosses zero, and redraws; every handled click ends with such a recount.
 */
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;

public class BattleItem : MonoBehaviourExt {

	/// <summary>
	/// Backing fields for the child widgets below, filled lazily by the matching properties.
	/// </summary>
	private GameObject _Button;
	private UILabel _FlyMessage_TF;
	private UILabel _ItemCount_TF;
	private UISprite _ItemDisabledImage;
	private UISprite _ItemImage;
	private UILabel _ItemPrice_TF;
	private UILabel _ItemName_TF;
	
	private ItemData _Data;
	private BattleItemState _State;
	private BattleItemSettings _Settings;

	/// <summary>
	/// When true, OnButtonClicked returns at once whatever the state.
	/// </summary>
	private bool usingBlocked;

	/// <summary>
	/// Captured in Start; BounceItem scales relative to it, so it is only meaningful after Start
	/// has run.
	/// </summary>
	private Vector3 NormalScale;
	
	public enum BattleItemState {
		CAN_BUY, CAN_USE, EMPTY, LOCKED
	}

	/// <summary>
	/// Each widget property finds its child by name on first access and caches it; if the child is
	/// absent, the chained access throws.
	/// </summary>
	private GameObject Button {
		get {
			if(_Button == null) {
				_Button = transform.Find("Button").gameObject;
			}
			return _Button;
		}
	}
	
	private UILabel FlyMessage_TF {
		get {
			if(_FlyMessage_TF == null) {
				_FlyMessage_TF = transform.Find("FlyMessage_TF").GetComponent<UILabel>();
			}
			return _FlyMessage_TF;
		}
	}
	
	private UILabel ItemCount_TF {
		get {
			if(_ItemCount_TF == null) {
				_ItemCount_TF = transform.Find("ItemCount_TF").GetComponent<UILabel>();
			}
			return _ItemCount_TF;
		}
	}

	private UISprite ItemDisabledImage {
		get {
			if(_ItemDisabledImage == null) {
				_ItemDisabledImage = transform.Find("ItemDisabledImage").GetComponent<UISprite>();
			}
			return _ItemDisabledImage;
		}
	}

	private UISprite ItemImage {
		get {
			if(_ItemImage == null) {
				_ItemImage = transform.Find("ItemImage").GetComponent<UISprite>();
			}
			return _ItemImage;
		}
	}
	
	private UILabel ItemPrice_TF {
		get {
			if(_ItemPrice_TF == null) {
				_ItemPrice_TF = transform.Find("Price_TF").GetComponent<UILabel>();
			}
			return _ItemPrice_TF;
		}
	}
	
	private UILabel ItemName_TF {
		get {
			if(_ItemName_TF == null) {
				_ItemName_TF = transform.Find("Name_TF").GetComponent<UILabel>();
			}
			return _ItemName_TF;
		}
	}
	
	public ItemData Data {
		get {
			return _Data;
		}
		set {
			_Data = value;
		}
	}
	
	public BattleItemState State {
		get {
			return _State;
		}
		set {
			_State = value;
		}
	}
	
	public BattleItemSettings Settings {
		get {
			return _Settings;
		}
		set {
			_Settings = value;
		}
	}


	/// <summary>
	/// The fly message starts at y=55 and rises to y=90 over FLY_TIME * 3 = 0.6 s.
	/// </summary>
	private readonly Vector3 START_FLY_POS = new Vector3(0, 55, 0);
	private readonly Vector3 END_FLY_POS = new Vector3(0, 90, 0);
	private readonly float FLY_TIME = 0.2f;
	
	void Start() {
		NormalScale = transform.localScale;
		ButtonEventListener.AddFunctionToButton(Button, OnButtonClicked);
	}

	public void SetUsingBlocked(bool _usingBlocked) {
		usingBlocked = _usingBlocked;
	}

	public void SetButtonEnabled(bool _enabled) {
		Button.GetComponent<UIImageButton>().isEnabled = _enabled;
	}

	public void SetColliderEnabled(bool _enabled) {
		Button.GetComponent<BoxCollider>().enabled = _enabled;
	}
	
	/// <summary>
	/// Only CAN_BUY and CAN_USE fall back to EMPTY when there is no real item; LOCKED is kept.
	/// RecountItem then returns early in that case, so the count label keeps its previous text.
	/// </summary>
	public void FireVisualInition() {
		if(Data == null || Data.Type == ItemData.ItemType.NO_TYPE) {
			if(State == BattleItemState.CAN_BUY || State == BattleItemState.CAN_USE) {
				State = BattleItemState.EMPTY;
			}
		}
		RedrawVisualElements();
		RecountItem();
	}
	
	public void FireItemRecount() {
		RecountItem();
	}

	/// <summary>
	/// The button is disabled while bouncing. The first tween grows to 1.1x over 0.5 s; the second
	/// starts after 0.6 s and returns to NormalScale by about 1.1 s, then re-enables the button.
	/// </summary>
	public void BounceItem() {
		float time = 0.5f;
		TweenDelegate.TweenCallback callback = delegate() {
			SetButtonEnabled(true);
		};
		SetButtonEnabled (false);
		HOTween.To(transform, time, new TweenParms().Prop("localScale", NormalScale * 1.1f));
		HOTween.To(transform, time, new TweenParms().Prop("localScale", NormalScale).Delay(time + 0.1f).OnComplete(callback));
	}
	
	/// <summary>
	/// Filled by RedrawVisualElements in the CAN_BUY and CAN_USE states; TweenFlyMessage shows it
	/// when given an empty message.
	/// </summary>
	private string flyMessageStandartText = string.Empty;
	
	#region Private Methods
	
	/// <summary>
	/// Replaces Data with the instance UserDataStorage returns for the same item_id. With the
	/// default masks, a count of 3 shows "3" and a count of 0 shows an empty label. EMPTY and
	/// LOCKED are never changed here.
	/// </summary>
	private void RecountItem() {
		if(Data == null || Data.Type == ItemData.ItemType.NO_TYPE) {
			return;
		}
		ItemData inventoryItem = UserDataStorage.GetUpdatedItem(Data.item_id);
		Data = inventoryItem;
		string itemCountMask = Data.count > 0 ? Settings.CountMask : Settings.ZeroCountMask;
		itemCountMask = itemCountMask.Replace("%count%", Data.count + string.Empty);
		
		if(State == BattleItemState.CAN_USE && Data.count <= 0) {
			State = BattleItemState.CAN_BUY;
		} else if(State == BattleItemState.CAN_BUY && Data.count > 0) {
			State = BattleItemState.CAN_USE;
		}
		
		RedrawVisualElements();
		
		// Written after the redraw; in EMPTY or LOCKED the label is disabled but still receives
		// the text.
		ItemCount_TF.text = itemCountMask;
	}
	
	/// <summary>
	/// The CAN_BUY and CAN_USE branches dereference Data, so they depend on FireVisualInition
	/// having moved a missing item to EMPTY.
	/// </summary>
	private void RedrawVisualElements() {
		switch(State) {
		case BattleItemState.CAN_BUY:
			ItemPrice_TF.enabled = true;
			ItemCount_TF.enabled = true;
			ItemName_TF.enabled = true;
			ItemDisabledImage.enabled = false;
			ItemImage.enabled = true;
			FlyMessage_TF.enabled = true;
			Button.GetComponent<UIImageButton>().pressedSprite = "item_back_light";
			ItemImage.spriteName = Data.image;
			// The key comes from the lowercased type name, e.g. RESURRECT gives
			// "#cant_use_resurrect". When dead units exist but none can be resurrected, the
			// "_place" key is used instead.
			string message = Localization.instance.Get("#cant_use_" + Data.Type.ToString().ToLower());
			if (Data.Type == ItemData.ItemType.RESURRECT && FieldArmyController.instance.HasDeadUnits() && !FieldArmyController.instance.HasDeadAndCanResurrectUnits()) {
				message = Localization.instance.Get("#cant_use_" + Data.Type.ToString().ToLower() + "_place");
			}
			flyMessageStandartText = message;
			// Keeps the message invisible until TweenFlyMessage fades it in.
			FlyMessage_TF.alpha = 0f;
			// The price is truncated to int; with the default mask, a price of 5 shows "5[gem]".
			ItemPrice_TF.text = Settings.PriceMask.Replace("%price%", ((int)Data.price) + string.Empty);
			break;
		case BattleItemState.CAN_USE:
			ItemPrice_TF.enabled = false;
			ItemCount_TF.enabled = true;
			ItemName_TF.enabled = true;
			ItemDisabledImage.enabled = false;
			ItemImage.enabled = true;
			FlyMessage_TF.enabled = true;
			Button.GetComponent<UIImageButton>().pressedSprite = "item_back_light";
			ItemImage.spriteName = Data.image;
			flyMessageStandartText = Localization.instance.Get("#cant_use_" + Data.Type.ToString().ToLower());
			FlyMessage_TF.alpha = 0f;
			break;
		case BattleItemState.EMPTY:
			ItemPrice_TF.enabled = false;
			ItemCount_TF.enabled = false;
			ItemName_TF.enabled = (Data != null) && (Data.Type != ItemData.ItemType.NO_TYPE);
			ItemDisabledImage.enabled = true;
			ItemImage.enabled = false;
			FlyMessage_TF.enabled = false;
			Button.GetComponent<UIImageButton>().pressedSprite = "item_back_light";
			ItemDisabledImage.spriteName = "lock_icon";
			ItemDisabledImage.MakePixelPerfect();
			// The 0.65 factor applies to the scale left by MakePixelPerfect, so these two lines
			// must stay in this order.
			ItemDisabledImage.transform.localScale *= 0.65f;
			break;
		case BattleItemState.LOCKED:
			ItemPrice_TF.enabled = false;
			ItemCount_TF.enabled = false;
			ItemName_TF.enabled = (Data != null) && (Data.Type != ItemData.ItemType.NO_TYPE);
			ItemDisabledImage.enabled = true;
			ItemImage.enabled = false;
			FlyMessage_TF.enabled = false;
			// LOCKED differs from EMPTY only in this pressed sprite and in which settings delegate
			// a click invokes.
			Button.GetComponent<UIImageButton>().pressedSprite = "item_back";
			ItemDisabledImage.spriteName = "lock_icon";
			ItemDisabledImage.MakePixelPerfect();
			ItemDisabledImage.transform.localScale *= 0.65f;
			break;
		}
		
		// In EMPTY or LOCKED the name label is on only for a real item, so Data is non-null
		// whenever this runs.
		if(ItemName_TF.enabled) {
			ItemName_TF.text = Data.GetShortName();
		}
	}
	
	/// <summary>
	/// Clicks are ignored while blocked, during soft auto-complete, or within 1.5 s of the speech
	/// window hiding (e.g. hidden 1.0 s ago means ignored).
	/// </summary>
	private void OnButtonClicked() {
		if(usingBlocked)
			return;
		if(FieldController.SoftAutoCompleteLevel)
			return;
		if((System.DateTime.Now-SpeechWindow.lastHideTime).TotalSeconds<1.5)
			return;		
		ItemsDataHelper.CheckForPatch();
		switch(State) {
		case BattleItemState.CAN_BUY:			
			if(Settings.ImmediateBuyAction) {
				if (CanUseItem()) {
					// With a price of 10 and 4 gems, the no-money window asks for 10 - 4 = 6 gems.
					if (Data.price <= (uint) UserDataStorage.Gems) {
						// Buys one unit and spends it immediately; the recount after the switch
						// then runs a second time.
						UserDataStorage.BuyItemCount(Data, 1);
						UseItem();
						FireItemRecount();
					}
					else {
						NoMoneyWindow.ShowNoMoneyWindow(ResourceType.GEMS, (int) (Data.price - (ulong) UserDataStorage.Gems));
					}
				}
				else {
					string message = string.Empty;
					if (Data.Type == ItemData.ItemType.LIGHTNING && FieldController.LightningIsStriking) {
						message = Localization.instance.Get("#cant_use_" + Data.Type.ToString().ToLower() + "_second_time");
					}
					// An empty message makes TweenFlyMessage show the standard text; only a
					// lightning item while lightning is striking gets the "_second_time" text.
					TweenFlyMessage(message);
				}
			} else {
				// The purchase window recounts through the callback once it finishes.
				BuyItemWindow.ShowBuyItemWindow(Data, new Common.VoidDelegate(FireItemRecount), null);
			}
			break;
		case BattleItemState.CAN_USE:	
			if (CanUseItem()) {
				if(Settings.AskForUse) {
					// With AskForUse, the item is used only when the window confirms.
					ItemUsageWindow.ShowUseItemWindow(Data, delegate { UseItem(); });
				} else {
					UseItem();
				}
			}
			else {
				string message = string.Empty;
				if (Data.Type == ItemData.ItemType.LIGHTNING && FieldController.LightningIsStriking) {
					message = Localization.instance.Get("#cant_use_" + Data.Type.ToString().ToLower() + "_second_time");
				}
				TweenFlyMessage(message);				
			}
			break;
		case BattleItemState.EMPTY:
			if(Settings.EmptyStateDelegate != null) {
				Settings.EmptyStateDelegate();
			}
			break;
		case BattleItemState.LOCKED:
			if(Settings.LockedStateDelegate != null) {
				Settings.LockedStateDelegate();
			}
			break;
		}
		// Runs on every click that passes the guards, including EMPTY and LOCKED, where
		// RecountItem may return early.
		FireItemRecount();
	}

	/// <summary>
	/// Both field steps run only while inField. Bubbles are cleared before the item is consumed,
	/// and the field then drops the item by its id.
	/// </summary>
	private void UseItem() {
		if (FieldController.inField) {
			FieldController.instance.DestroyAllBubbles();
		}
		TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.ITEM_USED);
		Data.UseItem();
		if (FieldController.inField) {
			FieldController.instance.removeItem(Data.item_id);
		}
	}
	
	/// <summary>
	/// HEAL, RESURRECT, STAT_BOOST and LIGHTNING all require the battlefield window to be shown;
	/// any other type is always usable.
	/// </summary>
	private bool CanUseItem() {
		bool canUse = false;
		
		switch (Data.Type) {
		case ItemData.ItemType.HEAL:
			canUse = BattlefieldWindow.IsInstantiatedAndShown() && FieldArmyController.instance.HasDamagedUnits();
			break;
		case ItemData.ItemType.RESURRECT:
			canUse = BattlefieldWindow.IsInstantiatedAndShown() && FieldArmyController.instance.HasDeadAndCanResurrectUnits();
			break;
		case ItemData.ItemType.STAT_BOOST:
			canUse = BattlefieldWindow.IsInstantiatedAndShown();
			break;
		case ItemData.ItemType.LIGHTNING:
			Debug.Log(FieldController.LightningIsStriking + string.Empty);
			bool lightningIsStriking = FieldController.LightningIsStriking;
			// Lightning cannot be used while it is striking. Otherwise visible monsters are
			// recounted first, and at least one must lack hasAppearEffect.
			if (!lightningIsStriking) {
				FieldController.instance.recountVisibleMonsters();
				canUse = BattlefieldWindow.IsInstantiatedAndShown() && 
					FieldController.instance.VisibleMonsters.FindAll(x=>!x.hasAppearEffect).Count > 0;
			}
			break;
		default:
			canUse = true;
			break;
		}
		
		return canUse;
	}

	/// <summary>
	/// The message jumps to START_FLY_POS and fades in over 0.2 s. The completion callback then
	/// waits 0.2 s and fades it out over 0.2 s, ending at 0.6 s, the same moment the 0.6 s rise to
	/// END_FLY_POS finishes.
	/// </summary>
	private void TweenFlyMessage(string message = "") {
		if(message == string.Empty) {
			FlyMessage_TF.text = flyMessageStandartText;
		} else {
			FlyMessage_TF.text = message;
		}
		TweenDelegate.TweenCallback callback = delegate() {
			HOTween.To(FlyMessage_TF, FLY_TIME, new TweenParms().Prop("alpha", 0).Delay(FLY_TIME));
		};
		FlyMessage_TF.transform.localPosition = START_FLY_POS;
		HOTween.To(FlyMessage_TF, FLY_TIME, new TweenParms().Prop("alpha", 1).OnComplete(callback));
		HOTween.To(FlyMessage_TF.transform, FLY_TIME * 3f, new TweenParms().Prop("localPosition", END_FLY_POS));
	}
	
	#endregion
	
	/// <summary>
	/// The defaults show the raw count, a blank label at zero, and the price with a gem tag. They
	/// buy immediately without asking and use no-op delegates, so the null checks in
	/// OnButtonClicked pass.
	/// </summary>
	public class BattleItemSettings {
		public Common.VoidDelegate EmptyStateDelegate;
		public Common.VoidDelegate LockedStateDelegate;
		public bool AskForUse;
		public string CountMask;
		public string ZeroCountMask;
		public string PriceMask;
		public bool ImmediateBuyAction;

		public BattleItemSettings() {
			EmptyStateDelegate = delegate() {};
			LockedStateDelegate = delegate() {};
			AskForUse = false;
			CountMask = "%count%";
			ZeroCountMask = string.Empty;
			PriceMask = "%price%[gem]";
			ImmediateBuyAction = true;
		}
	}
}
