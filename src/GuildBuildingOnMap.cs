/*
 * Handles one guild building, or the castle itself, on the map. Collided takes a raw screen point,
 * converts it with the map camera and tests it against the object's BoxCollider; on a hit it opens
 * the window that matches curType. setNameWithLevel and setTimeToCount refresh the title with the
 * research level and switch between the research timer and the collect icon. The collider and
 * sprite are looked up on first use and cached.
 */
using UnityEngine;
using System;

public class GuildBuildingOnMap : MonoBehaviourExt {

	BoxCollider _curGameObject;

	private BoxCollider curGameObject
	{
		get
		{
			if (_curGameObject == null)
			{
				_curGameObject = transform.GetComponent<BoxCollider>();
			}
			return _curGameObject;
		}
	}

	UISprite _GuildSprite;

	public UISprite GuildSprite
	{
		get
		{
			if (_GuildSprite == null)
			{
				_GuildSprite = transform.GetComponent<UISprite>();
			}
			return _GuildSprite;
		}
	}

	public GuildCastleData.guildBuildingType curType;

	public UILabel BuildingName;

	public BarProgressOnMap time;

	public UISprite CollectImg;

	/// <summary>
	/// Reached only through Collided: a locked player guild gets a flying message and stops, an
	/// uninitialized castle only logs, and otherwise the sound plays before a window opens.
	/// </summary>
	void onGuildClick()
	{
		JalviRo.CheckInGuild();
		if(JalviRo.AllGuildInfo.GetPlayerGuild(false).Locked)
		{
			string logicMsg = Localization.instance.Get("#guild_locked_by_debt");
			TextField.MakeFlyingText(transform.parent, transform.localPosition + new Vector3(0, 0, -15), logicMsg, Color.white, new Vector3(1.35f, 1.35f, 1f), "Badaboom", 9);
			return;
		}
		
		if(!JalviRo.AllGuildInfo.GuildCastleInited)
		{
			Debug.LogWarning("GuildCastleInited = false");	
			return;
		}			
						
		SoundManager.Play("int_window");						
		if(curType == GuildCastleData.guildBuildingType.BOSS_RAID)
		{
			JalviRo.AllGuildInfo.CheckForBossRaids(false);
			// When boss raids are locked the sound has still played but no window opens; with
			// raids unlocked, an active raid opens the fight window and otherwise the boss window
			// opens.
			bool unlocked = false;			
			unlocked = Constants.GuildBossRaidsUnlocked;
			if(unlocked)
			{
				if(JalviRo.AllGuildInfo.HasActiveBossRaid())
				{
					GuildBossFightWindow.ShowGuildBossFightWindow();
				}else
				{
					GuildBossWindow.ShowGuildBossWindow();
				}
			}
		} else if(curType == GuildCastleData.guildBuildingType.NONE)
		{
			// the castle itself (no research type): its buildings' upgrades
			GuildCastleWindow.OpenGuildCastelWindow();
		} else 
		{
			GuildCastleResearchWindow.OpenGuildCastelWindow(curType);
		}		
	}

	public bool Collided(Vector2 cur)
	{
		// The collider's center z is used as depth so the converted point lies in the collider's
		// plane; true means the tap was handled and the caller stops searching.
		Vector3 curPosition = new Vector3(cur.x, cur.y, curGameObject.bounds.center.z);
		curPosition = Initializer.Map_Camera.ScreenToWorldPoint(curPosition);
		if(curGameObject.bounds.Contains(curPosition))
		{
			onGuildClick();
			return true;
		}
		return false;
	}
		
	public void setCheckFadedState(bool buttonEnable)
	{
        GuildSprite.color = buttonEnable ? Color.white : MapLocation.fadedCastleIconColor;
	}
	
	public void setNameWithLevel()
	{		
		if(UserDataStorage.User_Loaded && JalviRo.AllGuildInfo != null && 
			JalviRo.AllGuildInfo.GuildCastleInited == true && BuildingName != null)
		{
			int lvl = GuildCastleDataHelper.GetBuildingResearchLvlByType(curType);
			string s = string.Empty;
			// Levels 1 to 16 append a grade tag and 17 or more append a localized text with %val%
			// replaced, so level 5 gives [grade_5] and level 20 the text with 20; level 0 shows
			// only the title.
			if( lvl < 17 )
			{
				s = "[grade_"+lvl+"]";
			}else
			{
				s = Localization.instance.Get("#guild_sector_hight_lvl").Replace("%val%", lvl+string.Empty);
			}
			if(lvl == 0)
			{
				s = string.Empty;
			}				
				
			// The title key is built from the lowercased enum name of curType.
			BuildingName.text = Localization.instance.Get("#guild_sector_"+curType.ToString().ToLower()+"_title")+ s ;
		}
	}
	

	public void setTimeToCount()
	{		
		if(time != null && CollectImg != null)
		{			
			// The timer is used only on the building whose type matches the running research, and
			// NONE never shows it.
			if(UserDataStorage.User_Loaded && JalviRo.AllGuildInfo != null && JalviRo.AllGuildInfo.GuildCastleInited == true 
					&& curType == UserDataStorage.guildCastleResearch.ResearchType && curType != GuildCastleData.guildBuildingType.NONE)
			{				
				GuildCastleData curStartedTower = GuildCastleDataHelper.getCurrentTowerByType(curType);
				if(curStartedTower != null)
				{
					// With researchTime 59 the end is start plus 60 seconds; until the server time
					// passes it the bar counts down, and afterwards the collect icon shows
					// instead.
					DateTime endDtTo = UserDataStorage.guildCastleResearch.ResearchStart.AddSeconds(curStartedTower.researchTime + 1); 
					TimeSpan ts = (endDtTo - UserDataStorage.serverNowTime);
					bool timeToFinished = ts.Ticks >= 0;
					if(timeToFinished)
					{
						time.setTime(endDtTo , curStartedTower.researchTime + 1);			
						CollectImg.enabled = false;
					}else
					{					
						time.setState(false);
						CollectImg.enabled = true;
					}
				}else
				{					
					time.setState(false);
					CollectImg.enabled = false;
				}
			}else
			{				
				time.setState(false);
				CollectImg.enabled = false;
			}
		}
	}
}
