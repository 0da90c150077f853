/*
 * Drives one tile of the bank window. CreateItem builds the tile from a prefab, and Init fills its
 * labels, medals, discount ribbon, price, counts and countdown from a BankItemData. Init also
 * wires the buy button to one of four click handlers. Multi-day lots (days > 1) go through
 * UpgradeTicketWindow first and park a follow-up in the static onTicket. The static buyBlock is
 * set whenever a purchase starts, blocking starts from every tile, and CancelPurchase and
 * FailPurchase clear it. Purchase plays the reward effects, runs any pending onTicket and records
 * the sale through Data.Purchase.
 */
using static Common;
using System;
using System.Collections.Generic;
using UnityEngine;

public class BankItem : MonoBehaviourExt {
	private const string RUB_CURRENCY_SYMBOL = "₽";
	/// <summary>
	/// RUB_RUS and RUB_ENG replace the ruble sign in GetFormattedPrice, picked by the current
	/// localization language.
	/// </summary>
	private const string RUB_ENG = "RUB";
	private const string RUB_RUS = "РУБ";
	/// <summary>
	/// Shared by every tile; the ItemPref getter fills it with Resources.Load on first use and
	/// reuses it while the loaded object is alive.
	/// </summary>
	private static GameObject _itemPref;
	/// <summary>
	/// Captured once, the first time the image getter resolves the icon, so it holds the icon's
	/// local position from the prefab.
	/// </summary>
	private Vector3 _imageLocalPosition = default(Vector3);
	private UISprite _image;
	private GameObject _ticketContainer;
	private GameObject _topLight;
	private UILabel _titleTf;
	private UILabel _buyReplaceLabel;
	private UILabel _titleCenterTf;
	private UISprite _frame;
	private UILabel _oneTimeLabel;
	private GameObject _buyButton;
	private UILabel _countTf;
	private UILabel _countTicketTf;
	private UILabel _countCrossedTf;
	private UISprite _countLine;
	private UISprite _countLineCenter;
	private UISprite _luckyGem;
	private UILabel _ticketDescr;
	private UILabel _ticketSublabel;
	private UILabel _ticketEarnedSublabel;
	private UISprite _check;
	private UISprite _bg;
	private UISprite _bg_light;
	private UISprite _bg_front;
	private GameObject _Special;
	private UILabel _SpecialTF;
	private UISprite _SpecialLenta;
	private GameObject _redMedalContainer;
	private UILabel _redMedalBigText;
	private UILabel _redMedalSmallText;
	private GameObject _goldMedalContainer;
	private UILabel _goldMedalBigText;
	private UILabel _goldMedalSmallText;
	private GameObject _PrevPriceContainer;
	private UILabel _PrevPriceTF;
	private GameObject _NewPriceContainer;
	private UILabel _NewPriceTF;
	private UILabel _price_TF;
	private UILabel _bosterDescription;
	/// <summary>
	/// Set by Init and read by nearly every other method, so Init or InitTicket must run before any
	/// click or Purchase reaches this tile.
	/// </summary>
	public BankItemData Data;
	private bool updateLabelRequired = false;
	/// <summary>
	/// End of the countdown read by UpdateLabel. Init sets it either to the lot's first appearance
	/// plus Data.time seconds or to the covering action's EndDate.
	/// </summary>
	private DateTime countToDate = default(DateTime);
	/// <summary>
	/// Init sets this to days - 1, for example 6 for a 7-day lot, and InitTicket overrides it with
	/// its argument. It is passed to the upgrade window and carried into InitTicket after a ticket
	/// purchase.
	/// </summary>
	private int ticketsLeft = 0;
	/// <summary>
	/// Holds the sku name of the lot this tile's current flow will buy. It is reset to Data.name by
	/// Init, moved to the upgrade target by InitTicket, and to the chosen lot by the ticket buy
	/// confirmations.
	/// </summary>
	public string compareToSku = string.Empty;
	/// <summary>
	/// Id of the furthest already-bought lot along the upgradeToLot chain that starts at this lot's
	/// upgrade target, or -1 when none was found.
	/// </summary>
	private int lastBoughtInLine = -1;
	/// <summary>
	/// Cleared by PurchaseBankItem when a purchase starts on this tile and set back by Purchase;
	/// every click path returns early while it is false.
	/// </summary>
	public bool isClickable = true;
	private static List<string> Currencies_Postfix_List = new List<string>() {
		"руб.",
		"rub",
		"rur",
		"р.",
		"[kongr]",
		"tl"
	};
	/// <summary>
	/// Static, so one pending purchase on any tile blocks the buy handlers of all tiles.
	/// </summary>
	public static bool buyBlock = false;
	/// <summary>
	/// Static follow-up for ticket flows, stored by the ticket click handlers. Purchase invokes it
	/// and then nulls it, but only when the purchased tile's lot has days &gt; 1.
	/// </summary>
	private static VoidDelegate onTicket = null;
	private static GameObject ItemPref {
		get {
			return _itemPref != null ? _itemPref : (_itemPref = (Resources.Load("Prefabs/BankItem") as GameObject));
		}
	}
	/// <summary>
	/// Besides caching the sprite, the first access records the icon's local position into
	/// _imageLocalPosition.
	/// </summary>
	private UISprite image {
		get {
			if (this._image == null) {
				this._image = this.transform.Find("IconContainer/Icon").GetComponent<UISprite>();
				this._imageLocalPosition = this._image.transform.localPosition;
			}
			return this._image;
		}
	}
	/// <summary>
	/// Each getter below finds its child by hierarchy path on first access and caches it, so
	/// renaming a node in the prefab breaks the matching getter.
	/// </summary>
	private GameObject ticketContainer {
		get {
			return this._ticketContainer != null ? this._ticketContainer : (this._ticketContainer = this.transform.Find("IconContainer/TicketContainer").gameObject);
		}
	}
	private GameObject topLight {
		get {
			return this._topLight != null ? this._topLight : (this._topLight = transform.Find("Light").gameObject);
		}
	}
	private UILabel titleTf {
		get {
			return this._titleTf != null ? this._titleTf : (this._titleTf = this.transform.Find("Title_TF").GetComponent<UILabel>());
		}
	}
	private UILabel buyReplaceLabel {
		get {
			return this._buyReplaceLabel != null ? this._buyReplaceLabel : (this._buyReplaceLabel = transform.Find("BuyReplaceLabel").GetComponent<UILabel>());
		}
	}
	private UILabel titleCenterTf {
		get {
			return this._titleCenterTf != null ? this._titleCenterTf : (this._titleCenterTf = transform.Find("TitleCenter_TF").GetComponent<UILabel>());
		}
	}
	private UISprite frame {
		get {
			return this._frame != null ? this._frame : (this._frame = transform.Find("frame").GetComponent<UISprite>());
		}
	}
	private UILabel oneTimeLabel {
		get {
			return this._oneTimeLabel != null ? this._oneTimeLabel : (this._oneTimeLabel = transform.Find("OneTime_Label").GetComponent<UILabel>());
		}
	}
	private GameObject buyButton {
		get {
			return this._buyButton != null ? this._buyButton : (this._buyButton = this.transform.Find("BuyButton").gameObject);
		}
	}
	private UILabel countTf {
		get {
			return this._countTf != null ? this._countTf : (this._countTf = this.transform.Find("ResourceCount_TF").GetComponent<UILabel>());
		}
	}
	private UILabel countTicketTf {
		get {
			return this._countTicketTf != null ? this._countTicketTf : (this._countTicketTf = this.transform.Find("ResourceTicketCount_TF").GetComponent<UILabel>());
		}
	}
	private UILabel countCrossedTf {
		get {
			return this._countCrossedTf != null ? this._countCrossedTf : (this._countCrossedTf = this.transform.Find("ResourceCountCrossed_TF").GetComponent<UILabel>());
		}
	}
	private UISprite countLine {
		get {
			return this._countLine != null ? this._countLine : (this._countLine = this.transform.Find("ResourceLine").GetComponent<UISprite>());
		}
	}
	private UISprite countLineCenter {
		get {
			return this._countLineCenter != null ? this._countLineCenter : (this._countLineCenter = this.transform.Find("ResourceLineCenter").GetComponent<UISprite>());
		}
	}
	private UISprite luckyGem {
		get {
			return this._luckyGem != null ? this._luckyGem : (this._luckyGem = this.transform.Find("LuckyGemSprite").GetComponent<UISprite>());
		}
	}
	private UILabel ticketDescr {
		get {
			return this._ticketDescr != null ? this._ticketDescr : (this._ticketDescr = this.transform.Find("TicketDescrTF").GetComponent<UILabel>());
		}
	}
	private UILabel ticketSublabel {
		get {
			return this._ticketSublabel != null ? this._ticketSublabel : (this._ticketSublabel = this.transform.Find("TicketSubLabelTF").GetComponent<UILabel>());
		}
	}
	private UILabel ticketEarnedSublabel {
		get {
			return this._ticketEarnedSublabel != null ? this._ticketEarnedSublabel : (this._ticketEarnedSublabel = this.transform.Find("TicketEarnedSubLabelTF").GetComponent<UILabel>());
		}
	}
	private UISprite check {
		get {
			return this._check != null ? this._check : (this._check = this.transform.Find("Check").GetComponent<UISprite>());
		}
	}
	private UISprite bg {
		get {
			if (this._bg == null) {
				this._bg = this.transform.Find("frame_bg").GetComponent<UISprite>();
			}
			return this._bg;
		}
	}
	private UISprite bg_light {
		get {
			if (this._bg_light == null) {
				this._bg_light = this.transform.Find("light_back").GetComponent<UISprite>();
			}
			return this._bg_light;
		}
	}
	private UISprite bg_front {
		get {
			if (this._bg_front == null) {
				this._bg_front = this.transform.Find("light_middle").GetComponent<UISprite>();
			}
			return this._bg_front;
		}
	}
	private GameObject Special {
		get {
			if (this._Special == null) {
				this._Special = transform.Find("Special").gameObject;
			}
			return _Special;
		}
	}
	private UILabel SpecialTF {
		get {
			if (this._SpecialTF == null) {
				this._SpecialTF = transform.Find("Special/Special_TF").GetComponent<UILabel>();
			}
			return _SpecialTF;
		}
	}
	private UISprite SpecialLenta {
		get {
			if (this._SpecialLenta == null) {
				this._SpecialLenta = transform.Find("Special/lenta").GetComponent<UISprite>();
			}
			return _SpecialLenta;
		}
	}
	private GameObject redMedalContainer {
		get {
			if (this._redMedalContainer == null) {
				this._redMedalContainer = transform.Find("MedalRed").gameObject;
			}
			return _redMedalContainer;
		}
	}
	/// <summary>
	/// Resolved relative to redMedalContainer, which is looked up first through its own getter.
	/// </summary>
	private UILabel redMedalBigText {
		get {
			if (this._redMedalBigText == null) {
				this._redMedalBigText = redMedalContainer.transform.Find("BigLabel").GetComponent<UILabel>();
			}
			return _redMedalBigText;
		}
	}
	private UILabel redMedalSmallText {
		get {
			if (this._redMedalSmallText == null) {
				this._redMedalSmallText = redMedalContainer.transform.Find("SmallLabel").GetComponent<UILabel>();
			}
			return _redMedalSmallText;
		}
	}
	private GameObject goldMedalContainer {
		get {
			if (this._goldMedalContainer == null) {
				this._goldMedalContainer = transform.Find("MedalGold").gameObject;
			}
			return _goldMedalContainer;
		}
	}
	private UILabel goldMedalBigText {
		get {
			if (this._goldMedalBigText == null) {
				this._goldMedalBigText = goldMedalContainer.transform.Find("BigLabel").GetComponent<UILabel>();
			}
			return _goldMedalBigText;
		}
	}
	private UILabel goldMedalSmallText {
		get {
			if (this._goldMedalSmallText == null) {
				this._goldMedalSmallText = goldMedalContainer.transform.Find("SmallLabel").GetComponent<UILabel>();
			}
			return _goldMedalSmallText;
		}
	}
	private GameObject PrevPriceContainer {
		get {
			if (this._PrevPriceContainer == null) {
				this._PrevPriceContainer = transform.Find("PrevPriceContainer").gameObject;
			}
			return _PrevPriceContainer;
		}
	}
	private UILabel PrevPriceTF {
		get {
			if (this._PrevPriceTF == null) {
				this._PrevPriceTF = transform.Find("PrevPriceContainer/PevPrice_TF").GetComponent<UILabel>();
			}
			return _PrevPriceTF;
		}
	}
	private GameObject NewPriceContainer {
		get {
			if (this._NewPriceContainer == null) {
				this._NewPriceContainer = transform.Find("NewPriceContainer").gameObject;
			}
			return _NewPriceContainer;
		}
	}
	private UILabel NewPriceTF {
		get {
			if (this._NewPriceTF == null) {
				this._NewPriceTF = transform.Find("NewPriceContainer/NewPrice_TF").GetComponent<UILabel>();
			}
			return _NewPriceTF;
		}
	}
	private UILabel price_TF {
		get {
			if (this._price_TF == null) {
				// The single-price label is the child of the buy button, unlike the new/previous
				// price labels.
				this._price_TF = buyButton.transform.Find("Label").GetComponent<UILabel>();
			}
			return _price_TF;
		}
	}
	private UILabel bosterDescription {
		get {
			return this._bosterDescription != null ? this._bosterDescription : (this._bosterDescription = transform.Find("BoostersLabel").GetComponent<UILabel>());
		}
	}
	/// <summary>
	/// Does not call Init; the caller must call Init or InitTicket on the returned component before
	/// the tile is usable.
	/// </summary>
	public static BankItem CreateItem(Transform item_parent, Vector3 coords, int index) {
		GameObject newItem = UnityEngine.Object.Instantiate<GameObject>(BankItem.ItemPref);
		// Assigning transform.parent keeps the world transform, so localScale is reset to the
		// prefab's value afterwards. The z of coords is ignored and forced to -1.
		newItem.transform.parent = item_parent;
		newItem.transform.localPosition = new Vector3(coords.x, coords.y, -1f);
		newItem.transform.localScale = BankItem.ItemPref.transform.localScale;
		newItem.name = "BankItem_" + index;
		BankItem newScript = newItem.GetComponent<BankItem>();
		return newScript;
	}
	/// <summary>
	/// Every time the tile is enabled, the ribbon and its text restart a fade from alpha 0 to 1
	/// over 0.5 s after a 0.2 s delay. Running tweens are killed first so two fades never fight
	/// over the same alpha.
	/// </summary>
	private void OnEnable() {
		Holoville.HOTween.HOTween.Kill(SpecialLenta);
		Holoville.HOTween.HOTween.Kill(SpecialTF);
		SpecialLenta.alpha = 0;
		SpecialTF.alpha = 0;
		Holoville.HOTween.HOTween.To(SpecialLenta, 0.5f, new Holoville.HOTween.TweenParms().Prop("alpha", 1).Delay(0.2f));
		Holoville.HOTween.HOTween.To(SpecialTF, 0.5f, new Holoville.HOTween.TweenParms().Prop("alpha", 1).Delay(0.2f));
	}
	/// <summary>
	/// The countdown is redrawn every frame only after Init has turned updateLabelRequired on.
	/// Init turns it off for a tile without a timer, and it is turned off once the timer ends.
	/// </summary>
	private void Update() {
		if (this.updateLabelRequired) {
			this.UpdateLabel();
		}
	}
	/// <summary>
	/// Hit test against a box around the icon: width is lossyScale.x centred on the icon's x,
	/// height is lossyScale.y measured upward from its y. For example, an icon at x 100 with scale
	/// 40 accepts x from 80 to 120.
	/// </summary>
	private bool PositionCollideImage(Vector3 position) {
		if (position.x > this.image.transform.position.x + this.image.transform.lossyScale.x / 2f) {
			return false;
		}
		if (position.x < this.image.transform.position.x - this.image.transform.lossyScale.x / 2f) {
			return false;
		}
		if (position.y > this.image.transform.position.y + this.image.transform.lossyScale.y) {
			return false;
		}
		if (position.y < this.image.transform.position.y) {
			return false;
		}
		return true;
	}
	/// <summary>
	/// Shows a ticket the player already owns. Init runs first because it resets the button, labels
	/// and handlers; the lines after it then override that state with the upgrade look and
	/// OnTicketUpgradeClick. For example, ticketsLeft 5 puts 5 into %days% of the description.
	/// </summary>
	public void InitTicket(BankItemData itemData, int ticketsLeft) {
		this.Init(itemData);
		this.InitPrice(Localization.instance.Get("#upgrade_ticket_button"));
		this.redMedalContainer.SetActive(false);
		this.goldMedalContainer.SetActive(false);
		this.luckyGem.enabled = false;
		this.oneTimeLabel.enabled = false;
		this.ticketSublabel.enabled = false;
		this.ticketSublabel.text = Localization.instance.Get("#ticket_bought_active");
		this.ticketEarnedSublabel.enabled = false;
		this.ticketDescr.text = Localization.instance.Get("#ticket_bought_days_count").Replace("%days%", string.Empty + ticketsLeft);
		this.check.enabled = true;
		ButtonEventListener.RemoveFunctionFromButton(this.buyButton);
		ButtonEventListener.AddFunctionToButton(this.buyButton, new VoidDelegate(this.OnTicketUpgradeClick));
		this.ticketsLeft = ticketsLeft;
		// A lot with no upgrade target hides the button and shows a fixed text instead. Otherwise
		// compareToSku is moved from the owned lot to its upgrade target, provided the id
		// resolves.
		if (this.Data.upgradeToLot == -1) {
			this.buyButton.SetActive(false);
			this.buyReplaceLabel.text = string.Empty + Localization.instance.Get("#ticket_no_upgrade_available");
		}
		else if (BankDataHelper.GetBankItemById(this.Data.upgradeToLot) != null) {
			this.compareToSku = BankDataHelper.GetBankItemById(this.Data.upgradeToLot).name;
		}
	}
	public void Init(BankItemData itemData) {
		// Listeners are removed before rewiring, so calling Init again on a reused tile never
		// stacks click handlers.
		ButtonEventListener.RemoveFunctionFromButton(this.buyButton);
		this.Data = itemData;
		this.updateLabelRequired = false;
		this.buyReplaceLabel.text = string.Empty;
		this.buyButton.SetActive(true);
		this.ticketsLeft = this.Data.days - 1;
		// Walks the upgrade chain while each lot is bought. For example, if this lot upgrades to B
		// and B to C, and B and C are bought but C upgrades to -1, lastBoughtInLine ends as C. The
		// walk stops at the first unbought lot or at -1.
		if (this.Data.days > 1 && this.Data.upgradeToLot != -1) {
			this.lastBoughtInLine = -1;
			int searchedLot = this.Data.upgradeToLot;
			while (UserDataBankModule.GetBoughtCountByItem(BankDataHelper.GetBankItemById(searchedLot), true) > 0) {
				this.lastBoughtInLine = searchedLot;
				searchedLot = BankDataHelper.GetBankItemById(searchedLot).upgradeToLot;
				if (searchedLot == -1) {
					break;
				}
			}
		}
		ButtonEventListener.RemoveFunctionFromButton(this.buyButton);
		// Handler choice: a bought lot in the chain opens the two-choice ticket dialog; any other
		// multi-day lot opens the first-buy dialog; single-day lots buy directly.
		if (this.lastBoughtInLine != -1) {
			ButtonEventListener.AddFunctionToButton(this.buyButton, new VoidDelegate(this.OnTicketBuyClick));
			this.compareToSku = this.Data.name;
		}
		else if (itemData.days > 1) {
			ButtonEventListener.AddFunctionToButton(this.buyButton, new VoidDelegate(this.OnFirstTicketBuyClick));
			this.compareToSku = this.Data.name;
		}
		else {
			ButtonEventListener.AddFunctionToButton(this.buyButton, new VoidDelegate(this.OnBuyClick));
			this.compareToSku = this.Data.name;
		}
		this.buyButton.SetActive(true);
		this.check.enabled = false;
		this.ticketEarnedSublabel.enabled = false;
		this.ticketContainer.SetActive((this.Data.days > 1));
		this.topLight.SetActive(this.Data.isAction);
		float price;
		float unibillerPrice;
		string priceString;
		string localizedPriceStr;
		string localizedPrevPriceStr;
		// Displayed amount: the base count times luckyGemMultiplier when the player has lucky
		// gems, times the VIP bank multiplier only for single-day lots, then rounded. For example,
		// 100 × 1.5 × 1.2 gives 180.
		int count = Mathf.RoundToInt(this.Data.count * ((UserDataStorage.LuckyGems > 0f) ? this.Data.luckyGemMultiplier : 1f) * ((this.Data.days == 1) ? VipDataHelper.GetBankMultiplier() : 1f));
		this.Data.GetPrices(out price, out unibillerPrice, out priceString, out localizedPriceStr, out localizedPrevPriceStr);
		bg.color = Data.back_1_color;
		bg_light.color = Data.back_2_color;
		bg_front.color = Data.back_3_color;
		this.titleTf.text = this.Data.GetName();
		this.titleCenterTf.text = this.Data.GetName();
		this.image.spriteName = this.Data.GetImageSprite();
		this.image.MakePixelPerfect();
		this.frame.spriteName = this.Data.GetFrameSprite();
		this.frame.color = this.Data.frame_color;
		// This local bool shadows the luckyGem sprite property; this.luckyGem further down still
		// reaches the sprite.
		bool luckyGem = (this.Data.luckyGemMultiplier > 1f && UserDataStorage.LuckyGems > 0f);
		string sale_resource_i = string.Empty;
		int prevCount_resource_i = -1;
		// The bonus percentage comes from the first matching source, in this order: previous
		// count, previous lot, lucky gems, previous price. prevCount_resource_i also becomes the
		// crossed-out count for single-day lots. Example: prevCount 100 and count 150 on a one-day
		// lot give 100 crossed out and "50".
		if (this.Data.hasPrevCount) {
			prevCount_resource_i = this.Data.prevCount * this.Data.days;
			sale_resource_i = string.Empty + (int)Mathf.Floor((float)(count * this.Data.days - this.Data.prevCount) / (float)this.Data.prevCount * 100f);
		}
		else if (this.Data.hasPrevId) {
			// Scales the previous lot's total by the price ratio to get what this price would have
			// bought there. For example, prices 4.99 and 1.99 with 100 gems give 250, and a count
			// of 300 gives a bonus of 20.
			prevCount_resource_i = (int)(this.Data.price / BankDataHelper.GetBankItemById(this.Data.prevID).price * BankDataHelper.GetBankItemById(this.Data.prevID).count * BankDataHelper.GetBankItemById(this.Data.prevID).days);
			float proc1 = (float)(count * this.Data.days) - (float)prevCount_resource_i;
			sale_resource_i = string.Empty + (int)Mathf.Floor(proc1 * 100f / (float)prevCount_resource_i);
		}
		else if (luckyGem) {
			// With lucky gems, the unmultiplied count is the baseline: 100 base shown as 150 gives
			// 50.
			prevCount_resource_i = this.Data.count * this.Data.days;
			sale_resource_i = string.Empty + (int)Mathf.Floor((float)(count * this.Data.days - prevCount_resource_i) / (float)prevCount_resource_i * 100f);
		}
		else if (this.Data.hasPrevPrice) {
			// Price-based bonus: prevPrice 10 and price 5 give (2 - 1) × 100 = 100.
			sale_resource_i = "" + (int)Mathf.Floor((this.Data.prevPrice / this.Data.price - 1) * 100) + "";
		}
		bool showBestValueMedal = false;
		// Best value applies only to recurring, non-best-selling gem lots. The medal shows when no
		// actual gem lot (not one-time, not an action) has a strictly higher gems-per-price ratio.
		// Both sides use the same multipliers, so a tie, including this lot matching itself in the
		// list, keeps the medal.
		if (!this.Data.one_time && !this.Data.best_selling && this.Data.type == ResourceType.GEMS) {
			float saveProc = (float)count / this.Data.price;
			showBestValueMedal = (BankDataHelper.ActualBankItems().Find(delegate (BankItemData fdata) {
				if (!fdata.one_time && !fdata.isAction && fdata.type == ResourceType.GEMS) {
					float bb = (float)((fdata.luckyGemMultiplier != 1f && UserDataStorage.LuckyGems > 0f) ? (float)fdata.count * fdata.luckyGemMultiplier : (float)fdata.count) * ((fdata.days == 1) ? VipDataHelper.GetBankMultiplier() : 1f);
					float bd = (bb / fdata.price);
					if (bd > saveProc) {
						return true;
					}
				}
				return false;
			}) == null);
		}
		// First active action of metatype None that targets the bank window and covers this lot's
		// id; null when there is none.
		ActionData itemAction = ActionDataHelper.GetAllActionDataOfMetatype(ActionData.ActionMetatype.None).Find(x => x.IsActive && x.MoveToWindow == ChangeWindowHandler.MoveToWindow.Bank && x.IsIdAffected(this.Data.id));
		// The gold medal is suppressed by lucky gems or by a covering action, and then the red
		// medal may take over.
		bool showBestSellingsMedal = ((this.Data.best_selling || this.Data.one_time) && !luckyGem && itemAction == null);
		string bigStrBest = Localization.instance.Get("#best_selling_best");
		string smallStrBest = Localization.instance.Get("#best_selling_selling");
		if (this.Data.one_time) {
			bigStrBest = Localization.instance.Get("#one_time_one");
			smallStrBest = Localization.instance.Get("#one_time_time");
		}
		// The red medal never appears alongside the gold one or the lucky gem. A one-time lot
		// therefore gets the first-buy red medal only when an action covers it. Priority is
		// one-time, then action, then best value.
		bool showOtherMedals = (!showBestSellingsMedal && !luckyGem && (this.Data.one_time || this.Data.isAction || showBestValueMedal));
		string bigStrSpecial = string.Empty;
		string smallStrSpecial = string.Empty;
		if (showOtherMedals) {
			if (this.Data.one_time) {
				bigStrSpecial = Localization.instance.Get("#first_buy_first");
				smallStrSpecial = Localization.instance.Get("#first_buy_buy");
			}
			else if (this.Data.isAction) {
				bigStrSpecial = Localization.instance.Get("#special_offer_special");
				smallStrSpecial = Localization.instance.Get("#special_offer_offer");
			}
			else if (showBestValueMedal) {
				bigStrSpecial = Localization.instance.Get("#best_value_best");
				smallStrSpecial = Localization.instance.Get("#best_value_value");
			}
		}
		this.InitRedMedal(showOtherMedals, bigStrSpecial, smallStrSpecial);
		this.InitGoldMedal(showBestSellingsMedal, bigStrBest, smallStrBest);
		this.luckyGem.enabled = luckyGem;
		// int.Parse is reached only when a prev flag is set, and each such case leaves a number in
		// sale_resource_i, so the empty default is never parsed. A lucky-gem-only bonus shows in
		// the crossed-out count but not on the ribbon.
		this.InitSpecial((this.Data.hasPrevId || this.Data.hasPrevCount || this.Data.hasPrevPrice) && int.Parse(sale_resource_i) != 0, sale_resource_i, true);
		// Read right after InitSpecial, because the ribbon's visibility decides whether the top or
		// the centred title is shown further down.
		bool specialActive = this.Special.activeSelf;
		// A previous price switches to the two-price layout. Multi-day lots then overwrite this
		// with the buy-ticket text and no previous price, which hides both containers again.
		this.InitPrice(localizedPriceStr, this.Data.hasPrevPrice ? localizedPrevPriceStr : string.Empty);
		if (this.Data.days > 1) {
			InitPrice(Localization.instance.Get("#buy_ticket_button"));
		}
		// Only single-day lots get a crossed-out previous count; tickets pass -1.
		this.InitCount(count, (this.Data.days == 1) ? prevCount_resource_i : -1);
		// InitCount enables countTf and hides countTicketTf, so tickets swap the two back here
		// after it runs.
		if (this.Data.days != 1) {
			this.countTf.enabled = false;
			this.countTicketTf.enabled = true;
			countTicketTf.text = Localization.instance.Get("#ticket_count_mask").Replace("%val%", string.Empty + count).Replace("%res%", UserDataStorage.GetStringSpriteByResourceType(this.Data.type));
		}
		countTf.color = (this.Data.days == 1) ? Color.white : Color.yellow;
		countTicketTf.color = (this.Data.days == 1) ? Color.white : Color.yellow;
		this.oneTimeLabel.enabled = false;
		// Two countdown sources: the lot's own time limit, counted from when it first appeared,
		// and a covering action's end date. When both apply, the action's date wins because it is
		// assigned second. UpdateLabel runs at once so the text is filled before the first Update.
		if (this.Data.time > 0 && this.Data.days == 1) {
			Debug.LogWarning(string.Empty + Data.time);
			this.oneTimeLabel.enabled = true;
			this.updateLabelRequired = true;
			this.countToDate = UserDataBankModule.GetBankSaveData(this.Data.id).FirstAppearTime.AddSeconds(this.Data.time);
			UpdateLabel();
		}
		if (itemAction != null && this.Data.days == 1) {
			this.oneTimeLabel.enabled = true;
			this.updateLabelRequired = true;
			this.countToDate = itemAction.EndDate;
			UpdateLabel();
		}
		this.ticketDescr.enabled = this.Data.days > 1;
		ticketSublabel.enabled = false;
		ticketDescr.text = Localization.instance.Get("#ticket_days_count").Replace("%days%", string.Empty + this.Data.days);
		// The display reward is preferred over the actual bonus reward. The bonus text takes the
		// label only if no countdown has already claimed it.
		LevelReward showReward = Data.bonusShowReward;
		if (showReward == null) {
			showReward = Data.bonusReward;
		}
		if (showReward != null && this.Data.days <= 1) {
			bool bonusRewardIsMonster = (showReward.Type == LevelReward.RewardType.MONSTER);
			if (bonusRewardIsMonster) {
				if (!oneTimeLabel.enabled) {
					oneTimeLabel.enabled = true;
					oneTimeLabel.text = Localization.instance.Get("#bank_bonus_monster_label");
				}
			}
			else if (!oneTimeLabel.enabled) {
				oneTimeLabel.enabled = true;
				oneTimeLabel.text = Localization.instance.Get("#bank_bonus_item_label");
			}
		}
		this.titleTf.enabled = specialActive;
		this.titleCenterTf.enabled = !specialActive;
		string bosterDescriptionString = string.Empty;
		// Collects short descriptions of level-gold and level-experience boosters only. Unknown
		// ids, empty texts and texts starting with "#" are skipped, and the rest are joined with
		// spaces before one color tag is swapped for another.
		for (int boosterI = 0; boosterI < Data.boosts.Count; boosterI++) {
			BoostersData bData = BoostersDataHelper.GetBoosterById(Data.boosts[boosterI]);
			if (bData == null) {
				continue;
			}
			if (bData.currentType != BoostersData.BoosterType.LevelGold && bData.currentType != BoostersData.BoosterType.LevelPlayerExperience) {
				continue;
			}
			string desc = bData.GetShortValueDescription();
			if (desc.StartsWith("#") || desc == string.Empty) {
				continue;
			}
			bosterDescriptionString += desc;
			if (boosterI != Data.boosts.Count - 1) {
				bosterDescriptionString += " ";
			}
		}
		this.bosterDescription.text = bosterDescriptionString.Replace("[77ff00]", "[00ffff]");
	}
	private void UpdateLabel() {
		// Remaining time against server time. The days shown are Days + 1, and the days template
		// is used once a full day remains. For example, 1 day 3:05:09 shows 2, 03, 05, 09.
		TimeSpan remainder = this.countToDate - UserDataStorage.serverNowTime;
		string daysStr = string.Empty + (remainder.Days + 1);
		string hourStr = (remainder.Hours >= 10) ? string.Empty + remainder.Hours : "0" + remainder.Hours;
		string minutesStr = (remainder.Minutes >= 10) ? string.Empty + remainder.Minutes : "0" + remainder.Minutes;
		string secondsStr = (remainder.Seconds >= 10) ? string.Empty + remainder.Seconds : "0" + remainder.Seconds;
		string langKey = "#bank_action_time_count";
		if (remainder.Days > 0) {
			langKey = "#bank_action_time_count_days";
		}
		this.oneTimeLabel.text = Localization.instance.Get(langKey).Replace("%hrs%", hourStr).Replace("%mns%", minutesStr).Replace("%scs%", secondsStr).Replace("%days%", daysStr);
		// Once the deadline passes, the per-frame refresh stops and the bank window's item list is
		// re-initialised through its itemsController.
		if (countToDate <= UserDataStorage.serverNowTime) {
			this.updateLabelRequired = false;
			WindowScriptCore<ShopWindow>.instance.bankWindow.itemsController.Init();
		}
	}
	private void InitRedMedal(bool active, string bigStr = "", string smallStr = "") {
		this.redMedalContainer.SetActive(active);
		this.redMedalBigText.text = bigStr;
		this.redMedalSmallText.text = smallStr;
	}
	private void InitGoldMedal(bool active, string bigStr = "", string smallStr = "") {
		this.goldMedalContainer.SetActive(active);
		this.goldMedalBigText.text = bigStr;
		this.goldMedalSmallText.text = smallStr;
	}
	/// <summary>
	/// With plusValue the ribbon reads like "+50%"; otherwise the value goes into a localized sale
	/// template. Init always passes true.
	/// </summary>
	private void InitSpecial(bool active, string str = "", bool plusValue = false) {
		this.Special.SetActive(active);
		if (plusValue) {
			this.SpecialTF.text = "+" + str + "%";
		}
		else {
			this.SpecialTF.text = Localization.instance.Get("#special_bank_sale").Replace("%val%", str);
		}
	}
	/// <summary>
	/// A prev of -1 means no crossed-out value. Otherwise the count is prefixed with a color tag
	/// and the old value is shown crossed out: count 150 and prev 100 give "[77ff00]150" and "100",
	/// each followed by the resource sprite.
	/// </summary>
	private void InitCount(int count, int prev = -1) {
		this.countTf.enabled = true;
		this.countCrossedTf.enabled = (prev != -1);
		this.countLine.gameObject.SetActive(prev != -1);
		this.countTf.text = ((prev != -1) ? ("[77ff00]" + count) : ("" + count)) + UserDataStorage.GetFontSpriteByResourceType(this.Data.type);
		this.countCrossedTf.text = prev + UserDataStorage.GetFontSpriteByResourceType(this.Data.type);
		this.countTicketTf.enabled = false;
		this.countLineCenter.gameObject.SetActive(false);
	}
	/// <summary>
	/// An empty prevPrice uses the label on the buy button. A non-empty one hides that label and
	/// shows both price containers, the new one carrying the same text.
	/// </summary>
	private void InitPrice(string price, string prevPrice = "") {
		this.price_TF.text = this.NewPriceTF.text = price;
		this.PrevPriceTF.text = prevPrice;
		this.price_TF.enabled = (prevPrice == string.Empty);
		this.NewPriceContainer.SetActive(prevPrice != string.Empty);
		this.PrevPriceContainer.SetActive(prevPrice != string.Empty);
	}
	/// <summary>
	/// Direct purchase for single-day lots. Clicks are ignored while any purchase is pending or
	/// while this tile is waiting.
	/// </summary>
	private void OnBuyClick() {
		if (buyBlock || !this.isClickable) {
			Debug.Log("bank item. id = " + this.Data.id + " buyBlock = " + buyBlock);
			return;
		}
		buyBlock = true;
		PurchaseBankItem(this.Data, this);
	}
	/// <summary>
	/// onTicket is stored as soon as the dialog opens, and the purchase starts only when the dialog
	/// invokes click. After a successful purchase, the tile re-initialises as the upgraded ticket
	/// and keeps its ticketsLeft.
	/// </summary>
	private void OnTicketUpgradeClick() {
		BankItemData upgradeTicket = BankDataHelper.GetBankItemById(this.Data.upgradeToLot);
		onTicket = delegate () {
			CongratulationWindow.ShowTicketBought(upgradeTicket, false);
			this.InitTicket(upgradeTicket, this.ticketsLeft);
		};
		VoidDelegate click = delegate () {
			if (buyBlock || !this.isClickable) {
				Debug.Log("bank item. id = " + this.Data.id + " buyBlock = " + buyBlock);
				return;
			}
			buyBlock = true;
			PurchaseBankItem(upgradeTicket, this);
		};
		WindowScriptCore<UpgradeTicketWindow>.instance.ShowUpgrade(this.Data, upgradeTicket, click, this.ticketsLeft);
	}
	/// <summary>
	/// Offers two lots: this one (firstClick) and the furthest bought lot in its chain
	/// (secondClick). Each confirmation sets compareToSku and onTicket for its own lot just before
	/// buying it.
	/// </summary>
	private void OnTicketBuyClick() {
		if (!this.isClickable) {
			return;
		}
		BankItemData lastTicket = BankDataHelper.GetBankItemById(this.lastBoughtInLine);
		VoidDelegate secondClick = delegate () {
			if (buyBlock || !this.isClickable) {
				Debug.Log("bank item. id = " + this.Data.id + " buyBlock = " + buyBlock);
				return;
			}
			buyBlock = true;
			compareToSku = lastTicket.name;
			onTicket = delegate () {
				CongratulationWindow.ShowTicketBought(lastTicket, true);
				this.InitTicket(lastTicket, this.ticketsLeft);
			};
			PurchaseBankItem(lastTicket, this);
		};
		VoidDelegate firstClick = delegate () {
			if (buyBlock || !this.isClickable) {
				Debug.Log("bank item. id = " + this.Data.id + " buyBlock = " + buyBlock);
				return;
			}
			buyBlock = true;
			this.compareToSku = this.Data.name;
			onTicket = delegate () {
				CongratulationWindow.ShowTicketBought(this.Data, true);
				this.InitTicket(this.Data, this.ticketsLeft);
			};
			PurchaseBankItem(this.Data, this);
		};
		WindowScriptCore<UpgradeTicketWindow>.instance.ShowBuy(this.Data, lastTicket, firstClick, secondClick);
	}
	/// <summary>
	/// First purchase of a multi-day lot. After success, onTicket redraws the tile as an owned
	/// ticket of this lot.
	/// </summary>
	private void OnFirstTicketBuyClick() {
		if (!this.isClickable) {
			return;
		}
		onTicket = delegate () {
			CongratulationWindow.ShowTicketBought(this.Data, true);
			this.InitTicket(this.Data, this.ticketsLeft);
		};
		VoidDelegate click = delegate () {
			if (buyBlock || !this.isClickable) {
				Debug.Log("bank item. id = " + this.Data.id + " buyBlock = " + buyBlock);
				return;
			}
			buyBlock = true;
			PurchaseBankItem(this.Data, this);
		};
		WindowScriptCore<UpgradeTicketWindow>.instance.ShowFirstBuy(this.Data, click);
	}
	/// <summary>
	/// Locks this tile, turns off the quit procedure on app pause, then starts the store purchase
	/// by sku name. Nothing here waits for the result.
	/// </summary>
	private static void PurchaseBankItem(BankItemData data, BankItem visual) {
		visual.isClickable = false;
		Initializer.SetStartQuitProcedureOnAppPause(false);
		Unibiller.initiatePurchase(data.name, string.Empty);
	}
	public void Purchase(string purchaseId) {
		SoundManager.Play("int_buy", false, 1000, false, 1f, false, null);
		SkillEffect.CreateEffect(this.transform, new Vector3(0f, -20f, 0f), SkillEffect.EffectType.DAILY_REWARD, true, true);
		// Read before Data.Purchase records this sale, so it is true only for the player's first
		// bank purchase.
		bool firstPurchase = !UserDataBankModule.HasBoughtAnyBankItem();
		float gemsValue = (UserDataStorage.LuckyGems > 0f) ? Data.luckyGemMultiplier : 1f;
		// Ticket follow-ups run only for multi-day lots and are cleared after one use.
		if (onTicket != null && this.Data.days > 1) {
			onTicket();
			onTicket = null;
		}
		this.isClickable = true;
		this.Data.Purchase(purchaseId);
		// One-time lots and first purchases rebuild the whole list, but only for single-day lots.
		if (this.Data.one_time || firstPurchase) {
			if (this.Data.days <= 1) {
				WindowScriptCore<ShopWindow>.instance.bankWindow.itemsController.Init();
			}
		}
		// Recomputes the shown amount with the same multipliers as Init: 100 gems with lucky
		// multiplier 1.5 and VIP 1.2 on a one-day lot fly as 180.
		LevelReward reward = new LevelReward(Mathf.RoundToInt((float)Data.count * gemsValue * ((this.Data.days == 1) ? VipDataHelper.GetBankMultiplier() : 1f)), "gems", false);
		MapRewardEffect.CustomSettings settings = new MapRewardEffect.CustomSettings();
		// Subtracting (0, -50, 25) moves the start 50 units up and 25 toward negative z from the
		// icon.
		Vector3 startPos = this.image.transform.position - new Vector3(0f, -50f, 25f);
		settings.useCustomLabelPosition = true;
		settings.customLabelPosition = new Vector3(0f, -30f, -1f);
		settings.useCustomSprite = true;
		settings.customSprite = (this.Data.type == ResourceType.GEMS) ? "bank_icon" : "coins_big_2";
		settings.useCustomEndPosition = true;
		settings.customEndPosition = new Vector3(Initializer.instance.RightScreenPos() - 50f, Initializer.instance.BottomScreenPos() + 50f, 0f);
		if (this.Data.days <= 1) {
			MapRewardEffect.CreateRewardEffect(WindowScriptCore<ShopWindow>.instance.bankWindow.transform, startPos, reward, settings, false, null);
		}
		// The bonus reward flies 1.1 s later from the countdown label, and again only for
		// single-day lots.
		if (Data.bonusReward != null) {
			startPos = this.oneTimeLabel.transform.position - new Vector3(0f, 0f, 25f);
			MapRewardEffect.CustomSettings settings_bonusItem = new MapRewardEffect.CustomSettings();
			settings_bonusItem.useCustomLabel = true;
			settings_bonusItem.customLabel = Localization.instance.Get("#bonus");
			Common.VoidDelegate showBonusRewardDelegate = delegate () {
				if (this.Data.days <= 1) {
					MapRewardEffect.CreateRewardEffect(WindowScriptCore<ShopWindow>.instance.bankWindow.transform, startPos, this.Data.bonusReward, settings_bonusItem, false, null);
				}
			};
			Initializer.WaitForProcedure(1.1f, showBonusRewardDelegate);
		}
	}
	/// <summary>
	/// CancelPurchase and FailPurchase both only release the shared buyBlock.
	/// </summary>
	public void CancelPurchase() {
		buyBlock = false;
	}
	public void FailPurchase() {
		buyBlock = false;
	}
	public static string GetFormattedPrice(PurchasableItem purchasable_item, string _replacePrice = "") {
		Debug.Log("GetFormattedPrice. " + purchasable_item.Id + ", localizedPriceString: " + purchasable_item.localizedPriceString + ", " + purchasable_item.isoCurrencySymbol);
		string localizedPrice = purchasable_item.localizedPriceString;
		string prevPrice = purchasable_item.priceInLocalCurrency.ToString();
		// Adds a space after the currency symbol when the string has none. For example, a price
		// "€4,99" with symbol "€" becomes "€ 4,99".
		if (!localizedPrice.Contains(" ")) {
			localizedPrice = localizedPrice.Replace(purchasable_item.isoCurrencySymbol, purchasable_item.isoCurrencySymbol + " ");
		}
		// The ruble sign becomes the ISO symbol, or RUB / РУБ by language when the ISO symbol
		// itself contains the sign.
		if (localizedPrice.Contains("₽")) {
			string newString = purchasable_item.isoCurrencySymbol;
			if (newString.Contains("₽")) {
				newString = (Localization.instance.currentLanguage == Language.Russian) ? RUB_RUS : RUB_ENG;
			}
			localizedPrice = localizedPrice.Replace("₽", newString);
		}
		// Swaps the numeric text of priceInLocalCurrency for the caller's value. It takes effect
		// only when that ToString text appears in the localized string.
		if (_replacePrice != string.Empty) {
			localizedPrice = localizedPrice.Replace(prevPrice, _replacePrice);
		}
	   //Если сумма цельная - то копейки не отображаем. Странно, что при этом пробел между цифрой и знаком валюты сохраняется
		if (localizedPrice.Contains(".00")) {
			localizedPrice = localizedPrice.Replace(".00", string.Empty);
		}
		if (localizedPrice.Contains(",00")) {
			localizedPrice = localizedPrice.Replace(",00", string.Empty);
		}
		return localizedPrice;
	}
}
