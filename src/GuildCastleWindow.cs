/*
 * Shows the guild castle's building list and, for a guild master, finishes a building upgrade
 * whose end time has passed. setCurrentState picks UPGRADING, COLLECTING or WATCHING. On
 * completion it plays an effect whose callback raises the building level, clears the saved
 * upgrade, calls JalviRo.EndUpgradeGuildCastle and rebuilds the list. EffectsIsShowing keeps the
 * window from rebuilding while the effect plays.
 */
using UnityEngine;
using System;
using static Common;

public class GuildCastleWindow : WindowScriptCore<GuildCastleWindow>
{

	public UILabel TitleLable;
	public GameObject CloseButton;
	public GameObject BackButton;
	
	
	public GuildCastleCollectEffectController EffectsShow;
	public enum GuildCastleStates
	{
		UPGRADING,
		COLLECTING,
		WATCHING
	};
	public GuildCastleStates windowState;
	public GuildCastleBuildingsController UpgradeItems;
	public GuildCastleUpgradePartController UpgradeFullDescr;
	
	
	/// <summary>
	/// Set while the completion effect plays; the effect's callback clears it before calling
	/// setCurrentState again, so that call is not blocked.
	/// </summary>
	public bool EffectsIsShowing;
	void Start ()
	{
		ButtonEventListener.AddFunctionToButton (CloseButton, onCloseClick);
		ButtonEventListener.AddFunctionToButton (BackButton, onBackClick);
	}
	void onCloseClick ()
	{
		WindowManager.instance.TweenWindowChangeFadeWithDelegate(() => {
			Hide ();
			TopPanel.instance.depthEnabled(false);
			MapManager.instance.UpdateLocationCollectState();
		});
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
		UpgradeItems.gameObject.GetComponent<UIPanel>().clipRange = new Vector4(tmpPanel.x,
		                                                                  tmpPanel.y,
				Initializer.instance.GetWorldWidth(),
				Initializer.instance.GetWorldHeight()
		                                                                  );
	}
	
	public override void Hide ()
	{
		base.Hide ();
	}
	public static void OpenGuildCastelWindow()
	{
		if (!JalviRo.AllGuildInfo.GuildCastleInited)
		{ // если крепость не построена - выходим
			return;
        }
        WindowManager.ShowWindow(NAME);
		instance.BackButton.SetActive (false);
		instance.EffectsIsShowing = false;
		
		instance.setCurrentState();
	}
	public void setCurrentState(int move_to = 0)
	{
		if (instance.EffectsIsShowing)
		{
			return;
		}
		
		UpgradeItems.gameObject.SetActive (true);
		UpgradeFullDescr.gameObject.SetActive(false);
		
		EffectsShow.gameObject.SetActive(false);
		
		TitleLable.text = Localization.instance.Get ("#guild_building_main_title");
		
		bool showUpgrade = JalviRo.AllGuildInfo.GetPlayerGuildRank() == PlayerGuildRank.GM;
		
		// Only a guild master sees the upgrade state, so for any other rank the window stays in
		// WATCHING.
		bool tower_isUpgrading = (JalviRo.AllGuildInfo.GuildCastle.upgradedType != GuildCastleData.guildBuildingType.NONE && showUpgrade);
		
		// Done when upgradedEnd is not after the server time; an end time equal to now counts as
		// done.
		bool tower_isCompleted = tower_isUpgrading && !((JalviRo.AllGuildInfo.GuildCastle.upgradedEnd - UserDataStorage.serverNowTime).Ticks > 0);
		if (tower_isCompleted)
		{
			instance.EffectsIsShowing = true;
			instance.EffectsShow.gameObject.SetActive(true); 
			windowState = GuildCastleStates.COLLECTING;
			
			string _text = Localization.instance.Get("#guild_castle_upgrade_descr");
			
			string buildingName = Localization.instance.Get ("#guild_building_"+JalviRo.AllGuildInfo.GuildCastle.upgradedType.ToString().ToLower());
			// The level shown is the one the upgrade reaches, one above the stored level.
			string lvlTxt = (GuildCastleDataHelper.GetBuildingUpgradeLvlByType(JalviRo.AllGuildInfo.GuildCastle.upgradedType) + 1).ToString() + string.Empty;
			_text = _text.Replace("%val%", buildingName);
			_text = _text.Replace("%level%", lvlTxt );
			
			string sprBuildName = GuildCastleDataHelper.GetBuildingSpriteByType(JalviRo.AllGuildInfo.GuildCastle.upgradedType);
			
			VoidDelegate onComlete = () => {
				
				instance.EffectsIsShowing = false;
				
				// The type is read before it is reset to NONE on the next line, since it selects
				// which level to raise.
				GuildCastleDataHelper.IncBuildingUpgradeLvlByType(JalviRo.AllGuildInfo.GuildCastle.upgradedType);
				JalviRo.AllGuildInfo.GuildCastle.upgradedType = GuildCastleData.guildBuildingType.NONE;
				JalviRo.AllGuildInfo.GuildCastle.upgradedEnd = new DateTime(0);
				
				JalviRo.EndUpgradeGuildCastle();
				
				// The rebuilt list gets -1 as its move_to value instead of the default 0.
				setCurrentState(-1);
				MapManager.setCurrentCollectState();
			};
			EffectsShow.setBuildCompleted(_text, sprBuildName, onComlete);
		}
		else if (tower_isUpgrading)
		{
			windowState = GuildCastleStates.UPGRADING;
		}
		else
		{
			windowState = GuildCastleStates.WATCHING;
		}
		UpgradeItems.InitializeBuildings(move_to);
	}
	public void openCurrentBuilding(GuildCastleData oppeningItem)
	{
		// Switches from the list to the detail view and titles it with the chosen building's name.
		TitleLable.text = Localization.instance.Get ("#guild_building_"+oppeningItem.type.ToString().ToLower());
		
		UpgradeItems.gameObject.SetActive(false);
		UpgradeFullDescr.gameObject.SetActive(true);
		UpgradeFullDescr.Init(oppeningItem);
	}
	
	public void onStartUpdating(int id)
	{
		setCurrentState(id);
	}
}
