/*
 * Shows one guild castle building type: its research list or, for the shop, the item list with a
 * countdown to the next 18:00 server time. OpenGuildCastelWindow stores the type and calls
 * setCurrentState, which sets windowState from the saved research. When research of this type has
 * finished, it plays the completion effect and applies the result in that effect's callback.
 * EffectsIsShowing blocks rebuilding while the effect plays. For the shop, a coroutine named
 * CheckReInitItems polls every 0.3 seconds for a new shop seed, and FixedUpdate keeps the
 * countdown current.
 */
using UnityEngine;
using System;
using System.Collections;
using static Common;

public class GuildCastleResearchWindow : WindowScriptCore<GuildCastleResearchWindow>
{

	public UILabel TitleLable;
	public UILabel SubTitleLabel;
	public GameObject CloseButton;
	public GameObject BackButton;
	
	
	public GuildCastleCollectEffectController EffectsShow;
	public enum GuildCastleStates
	{
		RESEARCHING,
		COLLECTING,
		WATCHING
	};
	/// <summary>
	/// RESEARCHING, COLLECTING or WATCHING, as last decided by setCurrentState.
	/// </summary>
	public GuildCastleStates windowState;
	
	public GuildCastleResearchController UpgradeItems;
	public GuildCastleResearchPartController UpgradeFullDescr;
	
	GuildCastleData.guildBuildingType curType;
	/// <summary>
	/// True while the completion effect plays; setCurrentState returns early while it is set.
	/// </summary>
	public bool EffectsIsShowing;
	
	void Start ()
	{
		ButtonEventListener.AddFunctionToButton (CloseButton, onCloseClick);
		ButtonEventListener.AddFunctionToButton (BackButton, onBackClick);
	}
	void onCloseClick()
	{
		WindowManager.instance.TweenWindowChangeFadeWithDelegate(() => {
			Hide ();
			TopPanel.instance.depthEnabled(false);
			MapManager.instance.UpdateLocationCollectState();
		});
	}
	void setSubtitleLabel()
	{
		TimeSpan secondsLeft;
		// Counts down to 18:00 today, or to tomorrow's 18:00 once today's has passed. At 20:30 the
		// label shows 21:30:00, and at 09:15:30 it shows 08:44:30.
		if (UserDataStorage.serverNowTime > UserDataStorage.serverNowTime.Date.AddHours (18))
		{
			secondsLeft = UserDataStorage.serverNowTime.Date.AddDays(1).AddHours(18) - UserDataStorage.serverNowTime;
		}
		else
		{
			secondsLeft = UserDataStorage.serverNowTime.Date.AddHours (18) - UserDataStorage.serverNowTime;
		}

        string hoursString = secondsLeft.Hours.ToString();
        if (hoursString.Length == 1)
        {
            hoursString = "0" + hoursString;
        }
        string minutesString = secondsLeft.Minutes.ToString();
        if (minutesString.Length == 1)
        {
            minutesString = "0" + minutesString;
        }
        string secondsString = secondsLeft.Seconds.ToString();
        if (secondsString.Length == 1)
        {
            secondsString = "0" + secondsString;
        }
		string fullTmLeft = hoursString + ":" + minutesString + ":" + secondsString;
        SubTitleLabel.text = Localization.instance.Get("#guild_castle_refresh_in").Replace("%val%", fullTmLeft);
	}

	void onBackClick ()
	{

	}
	public override void Show ()
	{
		base.Show ();
		TopPanel.instance.depthEnabled(true);
	}

	public override void Resize ()
	{
		base.Resize ();
		

		Vector4 tmpPanel = UpgradeItems.gameObject.GetComponent<UIPanel>().clipRange ;
		// Keeps the clip centre and sets the clip size to the world width and height.
		UpgradeItems.gameObject.GetComponent<UIPanel>().clipRange = new Vector4(tmpPanel.x,
		                                                                  tmpPanel.y,
				Initializer.instance.GetWorldWidth(),
				Initializer.instance.GetWorldHeight()
		                                                                  );
	}
	
	public override void Hide ()
	{
		base.Hide ();
		StopCoroutine("CheckReInitItems");
	}
	public static void OpenGuildCastelWindow(GuildCastleData.guildBuildingType toOpen)
	{
		if (!JalviRo.AllGuildInfo.GuildCastleInited)
		{ // если крепость не построена - выходим
			return;
        }
        // curType must be set before setCurrentState, which reads it for the title, the research
        // check and the list.
        instance.curType = toOpen;
        WindowManager.ShowWindow(NAME);
		instance.BackButton.SetActive (false);
		instance.EffectsIsShowing = false;

		instance.setCurrentState();
	}
	public void setCurrentState(int id = 0)
	{
		// Stops the shop poll so it is not left running for a non-shop type and is not started
		// twice below.
		StopCoroutine("CheckReInitItems");
		if (instance.EffectsIsShowing) return;

		SubTitleLabel.gameObject.SetActive (curType == GuildCastleData.guildBuildingType.SHOP);
		UpgradeItems.gameObject.SetActive (true);  
		UpgradeFullDescr.gameObject.SetActive(false);
		
		EffectsShow.gameObject.SetActive(false);
	
		setSubtitleLabel ();
		GuildCastleData curCastleData = GuildCastleDataHelper.getCurrentTowerByType(curType);
		
		TitleLable.text = Localization.instance.Get ("#guild_building_"+ curType.ToString().ToLower());
		
		// Only research of this same building type counts; research on another type leaves this
		// window in WATCHING.
		bool tower_isResearching = (UserDataStorage.guildCastleResearch.ResearchType != GuildCastleData.guildBuildingType.NONE && UserDataStorage.guildCastleResearch.ResearchType == curType);
		
		// Completed once ResearchStart plus researchTime seconds is not after the server time; a
		// start at 10:00 with 3600 seconds completes at 11:00, and exactly 11:00 counts as done.
		bool tower_isCompleted = tower_isResearching && curCastleData != null && !((UserDataStorage.guildCastleResearch.ResearchStart.AddSeconds(curCastleData.researchTime) - UserDataStorage.serverNowTime).Ticks > 0);
		if (tower_isCompleted)
		{
			instance.EffectsIsShowing = true;
			instance.EffectsShow.gameObject.SetActive(true); 
			windowState = GuildCastleStates.COLLECTING;
			
			string _text = Localization.instance.Get("#guild_castle_researched_descr");
			
			string buildingName = Localization.instance.Get ("#guild_building_"+UserDataStorage.guildCastleResearch.ResearchType.ToString().ToLower());
			// The message shows the level the research is about to reach, one above the stored
			// level.
			string lvlTxt = (GuildCastleDataHelper.GetBuildingResearchLvlByType(UserDataStorage.guildCastleResearch.ResearchType) + 1).ToString() + string.Empty;
			_text = _text.Replace("%val%", buildingName);
			_text = _text.Replace("%level%", lvlTxt );
			
			string sprBuildName = GuildCastleDataHelper.GetBuildingSpriteByType(UserDataStorage.guildCastleResearch.ResearchType);
			
			// Applies the finished research after the effect: boosts from this tier, a level
			// increment, clearing the saved research, reloading boosts and saving the guild castle
			// data. The flag is cleared first so the closing setCurrentState call is not blocked.
			VoidDelegate onComlete = () => {
				
				instance.EffectsIsShowing = false;
				
				GuildBoostSaveDataHelper.updateGuildBoosts(curCastleData);
				
				GuildCastleDataHelper.IncBuildingResearchLvlByType(curCastleData.type);
				
				UserDataStorage.guildCastleResearch.ResearchType = GuildCastleData.guildBuildingType.NONE;
				UserDataStorage.guildCastleResearch.ResearchStart = new DateTime(0);
				GuildBoostSaveDataHelper.InitGuildBoosts();
				UserDataStorage.SaveCurrentUserData(UserData.GetFieldsForPartialCommit(PartialCommitType.Guild_castle), false, false);
				
				setCurrentState();
				MapManager.setCurrentTowersName();
				MapManager.setCurrentCollectState();
			};
			EffectsShow.setBuildCompleted(_text, sprBuildName, onComlete);
		}
		else if (tower_isResearching)
		{
			windowState = GuildCastleStates.RESEARCHING;
		}
		else
		{
			windowState = GuildCastleStates.WATCHING;
		}

        if (curType == GuildCastleData.guildBuildingType.SHOP)
        {
            // The seed is renewed before the list is built, so the first display already uses the
            // current items.
            if (UserDataStorage.ShouldReInitGuildCastleShopSeed())
            {
                UserDataStorage.ReInitGuildCastleShopSeed();
            }
            UpgradeItems.InitializeGuildShop(id);

			StartCoroutine("CheckReInitItems");
        }
        else
        {
            UpgradeItems.InitializeBuildings(curType, id);
		}
	}
	/// <summary>
	/// Self-restarting poll; when a new seed is due, it rebuilds the shop from position 0.
	/// </summary>
	IEnumerator CheckReInitItems()
	{
		yield return new WaitForSeconds(0.3f);
		if (UserDataStorage.ShouldReInitGuildCastleShopSeed())
		{
			UserDataStorage.ReInitGuildCastleShopSeed();
			UpgradeItems.InitializeGuildShop(0);
			Debug.LogWarning("ReInitGuildCastleShopSeed and InitializeGuildShop");
		}
		StartCoroutine("CheckReInitItems");
	}
	public void openCurrentBuilding(GuildCastleData oppeningItem)
	{		
		// Swaps the list for the detail view of one entry and hides the countdown there.
		UpgradeItems.gameObject.SetActive(false);
		UpgradeFullDescr.gameObject.SetActive(true);
		UpgradeFullDescr.Init(oppeningItem);
		if (SubTitleLabel != null)
		{
			SubTitleLabel.gameObject.SetActive(false);
		}
	}
	
	public void onStartUpdating(int id)
	{
		setCurrentState(id);
	}
	void FixedUpdate()
	{
		// Runs on every physics step, so the countdown text stays current even while the label is
		// hidden.
		if (SubTitleLabel != null)
		{
			setSubtitleLabel ();
		}
	}
}
