/*
 * Shows one purchasable guild-castle boost: its title, icon, price, remaining time and apply
 * button. InitGuildCastleItem fills the labels from the boost's save data and booster definition.
 * PvP shields get a price multiplier that grows with each shield bought in the current calendar
 * week. The upgrade click re-checks the price against the player's contribution. It then hands a
 * purchase callback to the research window's EffectsShow. Only when that callback runs is
 * contribution deducted, the purchase sent and the user data saved. Boost icon prefabs are cached
 * in a static dictionary shared by all items.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class GuildCastleBoostItem : MonoBehaviourExt
{
	/// <summary>
	/// Maps a boost name to its loaded prefab. The fallback prefab is stored under the requested
	/// name, so a missing prefab is looked up in Resources only once.
	/// </summary>
	private static Dictionary<string, GameObject> boostAllPrefabs;

	private GuildCastleResearchWindow.GuildCastleStates curState;

	public GameObject TimeContainer;

	public UILabel TimeLabel;

	public UILabel BuildingTitle;

	public UIImageButton UpgradeBtn;

	public UILabel UpgradeBtnTF;

	public UILabel ApplyBtnDescr;

	public int id;

	private GuildCastleData Data;

	private Common.VoidDelegate action;

	private bool IsShieldItem;

	private BoostersData curBoost;

	/// <summary>
	/// Base price before any shield multiplier; the multiplier is applied again at click time.
	/// </summary>
	private int curCost;

	static GuildCastleBoostItem()
	{
		GuildCastleBoostItem.boostAllPrefabs = new Dictionary<string, GameObject>();
	}

	public GuildCastleBoostItem()
	{
	}

	public static GameObject getBoostPref(string boostName)
	{
		if (!GuildCastleBoostItem.boostAllPrefabs.ContainsKey(boostName))
		{
			GameObject gameObject = (GameObject)Resources.Load(string.Concat("Prefabs/BoostsPrefabs/", boostName));
			if (gameObject == null)
			{
				gameObject = (GameObject)Resources.Load("Prefabs/BoostsPrefabs/bad_link");
			}
			GuildCastleBoostItem.boostAllPrefabs.Add(boostName, gameObject);
		}
		return GuildCastleBoostItem.boostAllPrefabs[boostName];
	}

	/// <summary>
	/// If no booster definition exists for boostId, the method returns before setting id, labels or
	/// cost. Clicks then do nothing, because curBoost stays null.
	/// </summary>
	public void InitGuildCastleItem(int boostId, int cost)
	{
		GuildBoostSaveData boostById = GuildBoostSaveDataHelper.getBoostById(boostId);
		bool boostActive = !(boostById == null);
		this.curBoost = BoostersDataHelper.GetBoosterById(boostId);
		if (this.curBoost == null)
		{
			return;
		}
		this.IsShieldItem = this.curBoost.currentType == BoostersData.BoosterType.PvpShield;
		this.id = boostId;
		string str = Localization.instance.Get("#guild_boost_title");
		// The localized type name gets its own %val% replaced with the boost amount, then the
		// result replaces %name% in the title template.
		str = str.Replace("%name%", Localization.instance.Get(string.Concat("#guild_boost_", this.curBoost.currentType.ToString())).Replace("%val%", string.Concat(this.curBoost.boostCount, string.Empty)));
		this.BuildingTitle.text = str;
		this.curCost = cost;
		if (this.curBoost != null)
		{
			this.setIcon(this.curBoost.boosterSprite);
		}
		int priceMult = 1;
		if (this.IsShieldItem)
		{
			priceMult = this.getShieldMult();
		}
		// Example: a cost of 50 with two shields already bought this week gives a multiplier of 3
		// and a shown price of 150.
		this.UpgradeBtnTF.text = Localization.instance.Get("#guild_boost_apply_btn").Replace("%val%", string.Concat(cost * priceMult, string.Empty));
		if (!boostActive)
		{
			this.TimeLabel.text = Localization.instance.Get("#guild_boost_not_active");
			// For shields, the work time in seconds is shown as whole days. For example, 172800
			// seconds shows 2, and the hours left over are dropped.
			this.ApplyBtnDescr.text = (!this.IsShieldItem ? Localization.instance.Get("#guild_boost_new_time") : Localization.instance.Get("#guild_boost_shield_work_time").Replace("%val%", string.Concat(TimeSpan.FromSeconds((double)this.curBoost.workTime).Days, string.Empty)));
		}
		else
		{
			// The end time is the start time plus workTime for every bought stack. For example, a
			// start at 10:00 with workTime 3600 and boughtCount 2 ends at 12:00, so at 11:15 the
			// label shows 45 minutes.
			TimeSpan timeSpan = boostById.time_start.AddSeconds((double)(this.curBoost.workTime * boostById.boughtCount)) - UserDataStorage.serverNowTime;
			string timeString = CastleWindow.getTimeString(timeSpan);
			this.TimeLabel.text = Localization.instance.Get("#guild_boost_end_in").Replace("%val%", string.Concat(timeString, string.Empty));
			this.ApplyBtnDescr.text = Localization.instance.Get("#guild_boost_add_time").Replace("%val%", string.Concat(this.curBoost.workTime, string.Empty));
		}
		if (this.IsShieldItem)
		{
			// The shield apply button is hidden while the player is under a shield.
			this.UpgradeBtn.gameObject.SetActive(!UserDataStorage.TimeBoosterBonuses.isUnderShield);
		}
	}

	/// <summary>
	/// Compares the calendar week of the last shield purchase with the server's current week, using
	/// the current culture's week rule. In a new week the stored counter is reset to 0 and 1 is
	/// returned. Otherwise the result is one more than the shields bought this week.
	/// </summary>
	private int getShieldMult()
	{
		int num = 1;
		CultureInfo currentCulture = CultureInfo.CurrentCulture;
		int weekOfYear = currentCulture.Calendar.GetWeekOfYear(UserDataStorage.lastGuildShieldBought, currentCulture.DateTimeFormat.CalendarWeekRule, currentCulture.DateTimeFormat.FirstDayOfWeek);
		int currentWeekOfYear = currentCulture.Calendar.GetWeekOfYear(UserDataStorage.serverNowTime, currentCulture.DateTimeFormat.CalendarWeekRule, currentCulture.DateTimeFormat.FirstDayOfWeek);
		if (weekOfYear != currentWeekOfYear)
		{
			UserDataStorage.thisWeekShieldBought = 0;
		}
		else
		{
			num = UserDataStorage.thisWeekShieldBought + 1;
		}
		return num;
	}

	private void onUpgradeBtnClick()
	{
		if (this.curBoost == null)
		{
			return;
		}
		// The multiplier is recomputed here rather than reused from Init, so a purchase made after
		// the item was drawn is counted.
		int cost = this.curCost * (this.IsShieldItem ? this.getShieldMult() : 1);
		if (cost > UserDataStorage.Contribution)
		{
			// Example: a price of 150 against 120 contribution asks for the missing 30.
			int missingContribution = cost - (int)UserDataStorage.Contribution;
			NoMoneyWindow.ShowNoContribution(missingContribution);
		}
		else
		{
			// Runs only when EffectsShow invokes it, so nothing is charged or saved until then.
			Common.VoidDelegate onApplied = () => {
				GuildBoostSaveDataHelper.boughtGuildCastleItem(this.curBoost);
				// Local contribution is lowered by the price shown on the button, including the
				// shield multiplier.
				UserDataStorage.Contribution -= cost;
				if (!this.IsShieldItem)
				{
					JalviRo.SpendContributionCastle(cost);
				}
				else
				{
					JalviRo.SetGvgShield(cost, this.curBoost.workTime);
					// Raising the weekly counter and stamping the purchase time is what makes
					// getShieldMult return a higher multiplier next time.
					UserDataStorage.thisWeekShieldBought++;
					UserDataStorage.lastGuildShieldBought = UserDataStorage.serverNowTime;
				}
				// Only the guild-castle fields are committed, then the research window is
				// refreshed.
				UserDataStorage.SaveCurrentUserData(UserData.GetFieldsForPartialCommit(PartialCommitType.Guild_castle), false, false);
				WindowScriptCore<GuildCastleResearchWindow>.instance.onStartUpdating(-1);
			};
			string title = Localization.instance.Get("#guild_boost_title");
			title = title.Replace("%name%", Localization.instance.Get(string.Concat("#guild_boost_", this.curBoost.currentType.ToString())).Replace("%val%", string.Concat(this.curBoost.boostCount, string.Empty)));
			WindowScriptCore<GuildCastleResearchWindow>.instance.EffectsShow.setBoostCompleted(title, this.curBoost.boosterSprite, onApplied);
		}
	}

	private void setIcon(string boostName)
	{
		// Each call adds a new icon instance at a fixed local offset, without removing earlier
		// ones.
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(GuildCastleBoostItem.getBoostPref(boostName));
		gameObject.transform.parent = base.transform;
		gameObject.transform.localPosition = new Vector3(315f, -30f, -1f);
	}

	private void Start()
	{
		ButtonEventListener.AddFunctionToButton(this.UpgradeBtn.gameObject, new Common.VoidDelegate(this.onUpgradeBtnClick));
	}
}
