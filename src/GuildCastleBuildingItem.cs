/*
 * Shows one guild-castle building card: its picture, title with grade, upgrade time and cost, and
 * a countdown for the building currently being upgraded. InitGuildCastleItem reads the building
 * data and the castle's upgradedType and upgradedEnd to pick between the static upgrade info and a
 * running TimerContainer. When the timer runs, is_counted lets FixedUpdate keep rewriting
 * NeeedToCount with the remaining time. The upgrade click passes the stored data back to
 * GuildCastleWindow.openCurrentBuilding.
 */
using System;
using UnityEngine;

public class GuildCastleBuildingItem : MonoBehaviourExt
{
	private GuildCastleWindow.GuildCastleStates curState;

	public UISprite BuildingSprite;

	public UISprite LockSprite;

	public GameObject TimeContainer;

	public UILabel TimeLabel;

	public UILabel BuildingTitle;

	public TimerContainerController TimerContainer;

	public UIImageButton UpgradeBtn;

	public UILabel NeedToUpgrade;

	public UILabel NeeedToCount;

	public LoadFromAtlasChangeable loadPicture;

	public UILabel UpgradeBtnTF;

	public int id;

	private GuildCastleData Data;

	private Common.VoidDelegate action;

	/// <summary>
	/// True only while this card shows a live countdown; it gates the per-step subtitle update.
	/// </summary>
	private bool is_counted;

	public GuildCastleBuildingItem()
	{
	}

	public void InitGuildCastleItem(GuildCastleData curData)
	{
		this.is_counted = false;
		bool hasNextLevel = GuildCastleDataHelper.HasNextBuildingLevel(curData.type, curData.level);
		if (hasNextLevel)
		{
			TimeSpan timeSpan = new TimeSpan(0, 0, curData.upgradeTime);
			this.TimeLabel.text = CastleWindow.getTimeString(timeSpan);
			this.UpgradeBtnTF.text = Localization.instance.Get("#guild_building_upgrade_btn").Replace("%val%", string.Concat(curData.upgradeCostCount, string.Empty));
		}
		// The upgrade button appears only while the castle window is in WATCHING state and a next
		// level exists.
		this.UpgradeBtn.gameObject.SetActive(WindowScriptCore<GuildCastleWindow>.instance.windowState == GuildCastleWindow.GuildCastleStates.WATCHING && hasNextLevel);
		bool locked = false;
		bool isUpgradedType = curData.type == JalviRo.AllGuildInfo.GuildCastle.upgradedType;
		DateTime upgradedEnd = JalviRo.AllGuildInfo.GuildCastle.upgradedEnd;
		// The one-second margin keeps the timer treated as running until a second past
		// upgradedEnd.
		bool ticks = upgradedEnd.AddSeconds(1) - UserDataStorage.serverNowTime > TimeSpan.Zero;
		this.curState = GuildCastleWindow.GuildCastleStates.WATCHING;
		this.BuildingSprite.spriteName = curData.sprite;
		this.loadPicture.setPictureName(curData.sprite);
		// Upgrade info is shown only for buildings with a next level that are not the one being
		// upgraded; that building shows the timer instead.
		this.TimeContainer.gameObject.SetActive(hasNextLevel && !isUpgradedType);
		this.TimerContainer.gameObject.SetActive(isUpgradedType);
		if (isUpgradedType)
		{
			if (!ticks)
			{
				this.TimerContainer.setFull();
			}
			else
			{
				// When the countdown ends the timer is filled, and for a GM the castle window is
				// sent to state 0.
				Common.VoidDelegate voidDelegate = () => {
					this.TimerContainer.setFull();
					if (JalviRo.AllGuildInfo.GetPlayerGuildRank() == PlayerGuildRank.GM)
					{
						WindowScriptCore<GuildCastleWindow>.instance.setCurrentState(0);
					}
				};
				// The timer's full span is the upgrade time plus the same one-second margin used
				// for the end time.
				TimeSpan timeSpan1 = new TimeSpan(0, 0, curData.upgradeTime + 1);
				TimerContainerController timerContainerController = this.TimerContainer;
				upgradedEnd = JalviRo.AllGuildInfo.GuildCastle.upgradedEnd;
				timerContainerController.setEnd(upgradedEnd.AddSeconds(1), timeSpan1, voidDelegate);
				this.is_counted = true;
			}
		}
		// In COLLECTING state the timer is cleared after any setup above.
		if (WindowScriptCore<GuildCastleWindow>.instance.windowState == GuildCastleWindow.GuildCastleStates.COLLECTING)
		{
			this.TimerContainer.setClear();
		}
		this.LockSprite.gameObject.SetActive(locked);
		string str = string.Empty;
		// Levels 1 to 16 get a grade tag; for example, level 3 appends "[grade_3]" to the
		// localized building name.
		if (curData.level > 0 && curData.level < 17)
		{
			str = string.Concat("[grade_", curData.level, "]");
		}
		this.BuildingTitle.text = string.Concat(Localization.instance.Get(string.Concat("#guild_building_", curData.type.ToString().ToLower())), str);
		this.NeedToUpgrade.text = string.Empty;
		this.NeeedToCount.text = string.Empty;
		this.id = curData.id;
		this.Data = curData;
	}

	private void onUpgradeBtnClick()
	{
		WindowScriptCore<GuildCastleWindow>.instance.openCurrentBuilding(this.Data);
	}

	private void FixedUpdate()
	{
		if (this.NeeedToCount != null)
		{
			this.setSubtitleLabel();
		}
	}

	/// <summary>
	/// Only the hours, minutes and seconds parts are formatted; for example, 1 day 2:03:04 shows
	/// "02:03:04".
	/// </summary>
	private void setSubtitleLabel()
	{
		if (this.is_counted && this.Data != null)
		{
			TimeSpan timeSpan = JalviRo.AllGuildInfo.GuildCastle.upgradedEnd.AddSeconds(1) - UserDataStorage.serverNowTime;
			this.NeeedToCount.text = string.Format("{0:D2}:{1:D2}:{2:D2}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
		}
	}

	private void Start()
	{
		ButtonEventListener.AddFunctionToButton(this.UpgradeBtn.gameObject, new Common.VoidDelegate(this.onUpgradeBtnClick));
	}
}
