/*
 * Turns a short tap on the map into a click on the first map object under it. Update records the
 * press only while the map window is the only open window and two tutorial steps are not showing.
 * On release it calls tryToColided if the pointer moved less than 20 pixels and none of the listed
 * tutorial steps is shown. The static lists are shared by all instances, and the single-object
 * fields must be assigned before a tap reaches them. setCheckFadedState greys the castle and daily
 * markers until their unlock levels are completed.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapColiderController : MonoBehaviourExt
{
	/// <summary>
	/// These static lists are walked on every tap, so items added here take part in hit-testing.
	/// </summary>
	public static List<MapLocation> currentLocations = new List<MapLocation>();
	public static List<MapDialog> currentDialogs = new List<MapDialog>();
	public static List<ChestOnMap> currentChests = new List<ChestOnMap>();
	public CastleOnMap currentCastleOnMap;
	public GuildOnMap currentGuildOnMap;
	public GuildShopOnMap curGuildShop;
	public DailyOnMap currentDailyOnMap;
	public DailyOnMap currentFromDailyOnMap;

	public List<GuildBuildingOnMap> guildBuildings;

	/// <summary>
	/// Static, set on press and cleared on every release whether or not the release counts as a
	/// tap.
	/// </summary>
	public static bool isPressed = false;
	Vector3 pressPosition;

	void Update()
	{
		bool isMapShown = WindowScriptCore<MapWindow>.IsInstantiated() && WindowScriptCore<MapWindow>.IsInstantiatedAndShown();
		if (Input.GetMouseButtonDown(0) && isMapShown && WindowManager.instance.openedCount == 1
			&& !TutorialListener.TutorialShown(25, 1) && !TutorialListener.TutorialShown(28, 1))
		{
			// No press is recorded while the cheat menu is shown.
			if (WindowScriptCore<MapWindow>.instance == null || !WindowScriptCore<MapWindow>.instance.isShownCheatMenu)
			{
				isPressed = true;
				pressPosition = Input.mousePosition;
			}
		}

		if (isPressed && Input.GetMouseButtonUp(0))
		{
			// A press at (100,200) released at (110,210) moves about 14.1 pixels and counts as a
			// tap; a drag of 20 pixels or more does not.
			if ((Mathf.Abs((pressPosition - Input.mousePosition).magnitude) < 20)
				&& !TutorialListener.TutorialShown(55, 1)
				&& !TutorialListener.TutorialShown(55, 2)
				&& !TutorialListener.TutorialShown(5, 1)
				&& !TutorialListener.TutorialShown(5, 2)
				&& !TutorialListener.TutorialShown(5, 3)
				&& !TutorialListener.TutorialShown(6, 1)
				&& !TutorialListener.TutorialShown(6, 2)
				&& !TutorialListener.TutorialShown(6, 11)
				&& !TutorialListener.TutorialShown(6, 12)
				&& !TutorialListener.TutorialShown(6, 13)
				&& !TutorialListener.TutorialShown(324, 1)
				&& !TutorialListener.TutorialShown(11, 1)
				&& !TutorialListener.TutorialShown(11, 2)
				&& !TutorialListener.TutorialShown(11, 3)
				&& !TutorialListener.TutorialShown(14, 1)
				&& !TutorialListener.TutorialShown(14, 2)
				&& !TutorialListener.TutorialShown(19, 1)
				&& !TutorialListener.TutorialShown(19, 2)
				&& !TutorialListener.TutorialShown(19, 3)

				&& !TutorialListener.TutorialShown(13, 1)
				&& !TutorialListener.TutorialShown(13, 2)
				&& !TutorialListener.TutorialShown(54, 1)
				&& !TutorialListener.TutorialShown(19, 2) && !TutorialListener.TutorialShown(9, 2)
				&& !TutorialListener.TutorialShown(9, 1)
				&& !TutorialListener.TutorialShown(1001, 1)
				&& !TutorialListener.TutorialShown(100, 1)
				&& !TutorialListener.TutorialShown(335, 1)
				)
			{
				tryToColided();
			}
			isPressed = false;
		}
	}

	public void setCheckFadedState()
	{
		currentCastleOnMap.setCheckFadedState(UserDataStorage.LevelCompleted(MapLevelDataObscured.castle_unlock_level));
		currentDailyOnMap.setCheckFadedState(UserDataStorage.LevelCompleted(MapLevelDataObscured.DailyMissionUnlockLevel));
	}

	/// <summary>
	/// Hit-tests in priority order and stops at the first hit: the right panel buttons block the
	/// map below them, then guild buttons, map chests, locations, castle, daily, guild, shop, the
	/// other daily marker, guild buildings and dialogs.
	/// </summary>
	void tryToColided()
	{
		// Checked again on release, because windows may have opened or closed since the press.
		bool isMapShown = WindowScriptCore<MapWindow>.IsInstantiatedAndShown();
		if (!isMapShown || WindowManager.instance.openedCount != 1)
			return;
		if (isMapShown)
		{
			//for right panel
			foreach (Transform itr in WindowScriptCore<MapWindow>.instance._rightButtonsController.transform)
			{
				// Children without a BoxCollider are skipped; these buttons are tested with the UI
				// camera, unlike the map objects below.
				BoxCollider curGameObject = itr.GetComponent<BoxCollider>();
				if(curGameObject != null)
				{
					Vector3 curPosition = Initializer.UI_camera.ScreenToWorldPoint(new Vector3(pressPosition.x, pressPosition.y, curGameObject.bounds.center.z));
					if (curGameObject.bounds.Contains(curPosition))
					{
						return;
					}
				}
			}
		}

		if (isMapShown)
		{
			if (WindowScriptCore<MapWindow>.instance._guildButtonsController.Collided(pressPosition))
			{
				return;
			}
		}

		// A map chest sits on its location and takes the tap first; it tests map world points.
		Vector3 mapPosition = Initializer.Map_Camera.ScreenToWorldPoint(pressPosition);
		foreach (ChestOnMap chest in currentChests)
		{
			if (chest.Collided(mapPosition))
			{
				return;
			}
		}

		foreach (var itr in currentLocations)
		{
			if (itr.Collided(pressPosition))
			{
				return;
			}
		}

		// Each Collided call below performs its own click on a hit, so returning early keeps a tap
		// from reaching two objects.
		if (currentCastleOnMap.Collided(pressPosition))
		{
			return;
		}

		if (currentDailyOnMap.Collided(pressPosition))
		{
			return;
		}

		if (currentGuildOnMap.Collided(pressPosition))
		{
			return;
		}

		if(curGuildShop.Collided(pressPosition))
		{
			return;
		}

		if (currentFromDailyOnMap.Collided(pressPosition))
		{
			return;
		}

		// Each building opens its window from inside Collided when hit.
		foreach(var itr in guildBuildings)
		{
			if(itr.Collided(pressPosition))
			{
				return;
			}
		}

	    // Dialogs are tested last, so any object tested earlier wins a tap on an overlapping spot.
	    foreach (MapDialog itr in currentDialogs)
	    {
		    if (itr.Collided(pressPosition)) return;
	    }
	}
}
