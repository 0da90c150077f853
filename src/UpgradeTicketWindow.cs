/*
 * Displays ticket bank items as one or two cards, in one of three modes. ShowUpgrade compares the
 * current and next ticket and shows a single upgrade button. ShowFirstBuy centres one card with a
 * buy button. ShowBuy shows two cards, each with its own price button. Every mode fills the cards
 * from BankItemData, stores the caller's callback and rebinds the visible button before opening
 * the window. The click handlers run the stored callback and then hide the window.
 */
using UnityEngine;

public class UpgradeTicketWindow : WindowScriptCore<UpgradeTicketWindow> {
	
	public GameObject leftElement;
	public GameObject rightElement;

	public UILabel leftTitle;
	public UILabel rightTitle;

	public UISprite leftIcon;
	public UISprite rightIcon;

	public UILabel leftDaysLable;
	public UILabel rightDaysLable;
	
	public UILabel leftLabel1;
	public UILabel leftLabel2;
	public UILabel leftLabel3;
	public UILabel leftLabel4;

	public UILabel rightLabel1;
	public UILabel rightLabel2;
	public UILabel rightLabel3;
	public UILabel rightLabel4;

	public GameObject upgradeButton;
	public UILabel upgradeButtonLabel;
	
	public GameObject closeButton;

	public GameObject buyButtonContainer;
	public GameObject leftBuyButton;
	public UILabel leftButtonLabel;
	public GameObject rightBuyButton;
	public UILabel rightButtonLabel;

	public GameObject buyButton;
	public UILabel buyButtonLabel;

	/// <summary>
	/// Each mode keeps its callback in its own field for the matching click handler. A callback
	/// stored by an earlier mode stays set, but a later mode hides that mode's button.
	/// </summary>
	Common.VoidDelegate upgradeDelegate;
	Common.VoidDelegate smallDelegate;
	Common.VoidDelegate bigDelegate;
	Common.VoidDelegate firstDelegate;

	public void ShowUpgrade(BankItemData prev, BankItemData next, Common.VoidDelegate onUpgrade, int LeftTicketsLeft)
	{
		// Each mode activates exactly one of the three purchase controls, so only that mode's
		// handler can be clicked.
		upgradeButton.SetActive(true);
		buyButtonContainer.SetActive(false);
		buyButton.SetActive(false);
		
		rightElement.SetActive(true);
		// With both cards visible the left card sits at x = -185; ShowFirstBuy centres it at 0, so
		// every mode has to set the position itself.
		leftElement.transform.localPosition = new Vector3(-185.0f, leftElement.transform.localPosition.y, leftElement.transform.localPosition.z);

		// The left card shows the remaining count the caller passes in; the right card shows the
		// next item's full day count.
		leftDaysLable.text = Localization.instance.Get("#upgrade_ticket_descr_prev_days_count").Replace("%days%", LeftTicketsLeft.ToString());
		rightDaysLable.text = Localization.instance.Get("#upgrade_ticket_descr_next_days_count").Replace("%days%", next.days.ToString());

		InitLeftBankData(prev);
		InitRightBankData(next);
		upgradeDelegate = onUpgrade;

		float realUSD = 0.0f;
		float strUSD = 0.0f;
		string gemString = string.Empty;
		string price = "not_inited";
		string gtinOrSku = string.Empty;
		// Only the display price string is used, and the other out values are discarded. An out
		// parameter must be assigned by the callee, so the "not_inited" starting value never
		// reaches the label.
		next.GetPrices(out realUSD, out strUSD, out gemString, out price, out gtinOrSku);
		upgradeButtonLabel.text = price;

		// The same window instance is reopened many times, so the button is cleared of its earlier
		// handler before the new one is added.
		ButtonEventListener.RemoveFunctionFromButton(upgradeButton);
		ButtonEventListener.AddFunctionToButton(upgradeButton, OnUpgradeClicked);
		WindowManager.ShowWindow(NAME, null, false, false, false, string.Empty);
	}

	public void ShowFirstBuy(BankItemData data, Common.VoidDelegate onDelegate)
	{
		upgradeButton.SetActive(false);
		buyButtonContainer.SetActive(false);
		buyButton.SetActive(true);
		
		rightElement.SetActive(false);
		leftElement.transform.localPosition = new Vector3(0.0f, leftElement.transform.localPosition.y, leftElement.transform.localPosition.z);

		// With no right card, the single card uses the "next" day-count text together with this
		// item's own days.
		leftDaysLable.text = Localization.instance.Get("#upgrade_ticket_descr_next_days_count").Replace("%days%", data.days.ToString());

		InitLeftBankData(data);
		firstDelegate = onDelegate;

		float realUSD = 0.0f;
		float strUSD = 0.0f;
		string gemString = string.Empty;
		string price = "not_inited";
		string gtinOrSku = string.Empty;
		data.GetPrices(out realUSD, out strUSD, out gemString, out price, out gtinOrSku);
		buyButtonLabel.text = price;

		ButtonEventListener.RemoveFunctionFromButton(buyButton);
		ButtonEventListener.AddFunctionToButton(buyButton, OnBuyClicked);
		WindowManager.ShowWindow(NAME, null, false, false, false, string.Empty);
	}

	public void ShowBuy(BankItemData small, BankItemData big, Common.VoidDelegate onSmall, Common.VoidDelegate onBig)
	{
		upgradeButton.SetActive(false);
		buyButtonContainer.SetActive(true);
		buyButton.SetActive(false);

		rightElement.SetActive(true);
		leftElement.transform.localPosition = new Vector3(-185.0f, leftElement.transform.localPosition.y, leftElement.transform.localPosition.z);
		
		InitLeftBankData(small);
		InitRightBankData(big);
		
		smallDelegate = onSmall;
		bigDelegate = onBig;

		float realUSD = 0.0f;
		float strUSD = 0.0f;
		string gemString = string.Empty;
		string price = "not_inited";
		string gtinOrSku = string.Empty;
		// The two items are priced separately: the small item's price goes on the left button and
		// the big item's on the right.
		small.GetPrices(out realUSD, out strUSD, out gemString, out price, out gtinOrSku);
		float realUSD2 = 0.0f;
		float strUSD2 = 0.0f;
		string gemString2 = string.Empty;
		string price2 = "not_inited";
		string gtinOrSku2 = string.Empty;
		big.GetPrices(out realUSD2, out strUSD2, out gemString2, out price2, out gtinOrSku2);
		leftButtonLabel.text = price;
		rightButtonLabel.text = price2;

		ButtonEventListener.RemoveFunctionFromButton(leftBuyButton);
		ButtonEventListener.RemoveFunctionFromButton(rightBuyButton);
		ButtonEventListener.AddFunctionToButton(leftBuyButton, OnSmallClicked);
		ButtonEventListener.AddFunctionToButton(rightBuyButton, OnBigClicked);

		WindowManager.ShowWindow(NAME, null, false, false, false, string.Empty);
	}

	void Start()
	{
		ButtonEventListener.AddFunctionToButton(closeButton, OnCloseClicked);
	}
	
	void OnCloseClicked()
	{
		WindowManager.HideWindow(NAME, true);
	}

	/// <summary>
	/// Runs the callback before hiding, and still hides when no callback was supplied.
	/// </summary>
	void OnBuyClicked()
	{
		if (firstDelegate != null)
		{
			firstDelegate();
		}
		WindowManager.HideWindow(NAME, true);
	}

	void OnUpgradeClicked()
	{
		if (upgradeDelegate != null)
		{
			upgradeDelegate();
		}
		WindowManager.HideWindow(NAME, true);
	}

	void OnSmallClicked()
	{
		if (smallDelegate != null)
		{
			smallDelegate();
		}
		WindowManager.HideWindow(NAME, true);
	}

	void OnBigClicked()
	{
		if (bigDelegate != null)
		{
			bigDelegate();
		}
		WindowManager.HideWindow(NAME, true);
	}

	/// <summary>
	/// Fills the left card. The title key is built from the item id. Each boost row takes the first
	/// boost id whose booster has the wanted type and shows that booster's boostCount cast to int,
	/// which truncates, so 2.9 shows as 2. If no boost has the type, Find returns the element
	/// type's default and that id is looked up instead.
	/// </summary>
	void InitLeftBankData(BankItemData data)
	{
		leftTitle.text = Localization.instance.Get("#ticket_upgrade_title_" + data.id);
		leftIcon.spriteName = data.GetImageSprite();
		leftLabel1.text = Localization.instance.Get("#ticket_description_daily_gems").Replace("%val%", data.count.ToString());

		BoostersData bd = BoostersDataHelper.GetBoosterById(data.boosts.Find(x=>   BoostersDataHelper.GetBoosterById(x).currentType == BoostersData.BoosterType.LevelMonsterExperience));
		leftLabel2.text = Localization.instance.Get("#ticket_description_monster_exp").Replace("%val%", ((int)bd.boostCount).ToString());
		bd = BoostersDataHelper.GetBoosterById(data.boosts.Find(x=>   BoostersDataHelper.GetBoosterById(x).currentType == BoostersData.BoosterType.LevelPlayerExperience));
		leftLabel3.text = Localization.instance.Get("#ticket_description_level_exp").Replace("%val%", ((int)bd.boostCount).ToString());
		bd = BoostersDataHelper.GetBoosterById(data.boosts.Find(x=>   BoostersDataHelper.GetBoosterById(x).currentType == BoostersData.BoosterType.LevelGold));
		leftLabel4.text = Localization.instance.Get("#ticket_description_level_gold").Replace("%val%", ((int)bd.boostCount).ToString());
	}

	/// <summary>
	/// Mirrors InitLeftBankData for the right card, but reads the "_right_" variant of each text
	/// key.
	/// </summary>
	void InitRightBankData(BankItemData data)
	{
		rightTitle.text = Localization.instance.Get("#ticket_upgrade_title_" + data.id);
		rightIcon.spriteName = data.GetImageSprite();
		rightLabel1.text = Localization.instance.Get("#ticket_description_right_daily_gems").Replace("%val%", data.count.ToString());

		BoostersData bd = BoostersDataHelper.GetBoosterById(data.boosts.Find(x=>   BoostersDataHelper.GetBoosterById(x).currentType == BoostersData.BoosterType.LevelMonsterExperience));
		rightLabel2.text = Localization.instance.Get("#ticket_description_right_monster_exp").Replace("%val%", ((int)bd.boostCount).ToString());
		bd = BoostersDataHelper.GetBoosterById(data.boosts.Find(x=>   BoostersDataHelper.GetBoosterById(x).currentType == BoostersData.BoosterType.LevelPlayerExperience));
		rightLabel3.text = Localization.instance.Get("#ticket_description_right_level_exp").Replace("%val%", ((int)bd.boostCount).ToString());
		bd = BoostersDataHelper.GetBoosterById(data.boosts.Find(x=>   BoostersDataHelper.GetBoosterById(x).currentType == BoostersData.BoosterType.LevelGold));
		rightLabel4.text = Localization.instance.Get("#ticket_description_right_level_gold").Replace("%val%", ((int)bd.boostCount).ToString());
	}

	/// <summary>
	/// Builds multi-line text. The key of the first line depends on whether days &gt; 1. Its value
	/// multiplies count by luckyGemMultiplier while the user has lucky gems, and by the VIP bank
	/// multiplier only for one-day items. For example, count 100, multiplier 1.5, VIP 1.2 and one
	/// day gives 180. Each boost id then adds one line with that booster's value description.
	/// </summary>
	string GetItemDataDescription(BankItemData data)
	{
		string count = string.Empty;

		if (data.days > 1)
		{
			count = Localization.instance.Get("#upgrade_ticket_descr_count");
		}
		else
		{
			count = Localization.instance.Get("#upgrade_bank_lot_descr_count");
		}

		count = count.Replace("%val%",
			Mathf.RoundToInt(data.count * (UserDataStorage.LuckyGems > 0 ? data.luckyGemMultiplier : 1.0f) *
			                 (data.days == 1 ? VipDataHelper.GetBankMultiplier() : 1.0f)).ToString());


		foreach (int id in data.boosts)
		{
			count += "\n" + BoostersDataHelper.GetBoosterById(id).GetValueDescription();
		}

		return count;
	}
}
