using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// A location (tower) on the map: its LocationData, whether it is open and finished, its name and
/// marks. A tap opens the choose level window for it; a closed one shows the "can't take" bubble.
/// </summary>
public class MapLocation : MonoBehaviour
{
	public static readonly Color fadedCastleIconColor = new Color(0.5f, 0.5f, 0.5f, 1f);

	public int location_id;
	public bool specialLocation;
	public bool pveLocation;

	public LocationData Data { get; private set; }
	public bool FinishedLocation { get; private set; }
	public bool AvailableLocation { get; private set; }

	public Vector3 iconPosition { get { return transform.position; } }

	public bool LocationInited()
	{
		return Data != null;
	}

	public void InitLocation(LocationData data, bool onlyDataLoading)
	{
		Data = data;
		if (onlyDataLoading) return;
		InitLevels();
		updateLocationName();
		setCollectState();
		SetEnbled(true);
		// The location's map chests: each can be taken once the location is finished.
		foreach (ChestOnMap chest in GetComponentsInChildren<ChestOnMap>(true))
		{
			chest.Init(Data.sector_id, location_id, !specialLocation, FinishedLocation);
			if (!MapColiderController.currentChests.Contains(chest))
				MapColiderController.currentChests.Add(chest);
		}
	}

	/// <summary>
	/// Counts the location's levels: finished when all are completed, available when its first level
	/// is open.
	/// </summary>
	public void InitLevels()
	{
		FinishedLocation = Data.mapLevels.Count > 0 && Data.allLocationsAreCompleted();
		AvailableLocation = Data.mapLevels.Count > 0 && MapLevelDataObscured.IsLevelUnlocked(Data.mapLevels[0]);
	}

	/// <summary>
	/// Open by its levels and rank, or bought for gems since the last daily reset.
	/// </summary>
	public bool isUnlocked()
	{
		return Data != null && (AvailableLocation && !Data.isEvoAndLockedByRank()
			|| UserDataStorage.LocationBoughtCount(Data.sector_id, Data.sector_type, location_id, Data.type) > 0);
	}

	/// <summary>
	/// Takes the completed copies of the location's levels, so their difficulty and contract state
	/// are the saved ones.
	/// </summary>
	public void ReinitMapLevelDataContracts()
	{
		if (Data == null) return;
		for (int i = 0; i < Data.mapLevels.Count; i++)
		{
			MapLevelDataObscured completed = UserDataStorage.GetCompletedLevel(Data.mapLevels[i], true);
			if (completed != null) Data.mapLevels[i] = completed;
		}
		InitLevels();
	}

	public void updateLocationName()
	{
		Transform label = transform.Find("Name");
		if (label == null || Data == null || Data.mapLevels.Count == 0) return;
		label.GetComponent<UILabel>().text = Data.mapLevels[0].GetLevelName().Split('/')[0];
	}

	/// <summary>
	/// Shows the chest mark while a chest of the location is not taken; on a castle tower, while it
	/// has mined resources or a finished upgrade or research to collect.
	/// </summary>
	public void setCollectState()
	{
		Transform chest = transform.Find("Chest");
		if (chest == null || Data == null) return;
		bool hasChest = Data.isCastleLocation ? UserDataStorage.hasResourseToCollect(Data.buildingId) || UserDataStorage.hasItemToCollect(Data.buildingId)
			: Data.levelChest != null && Data.levelChest.Exists(id => !UserDataStorage.CheckMapRewardForTaken(id));
		chest.gameObject.SetActive(hasChest && (Data.isCastleLocation || AvailableLocation));
	}

	public void SetEnbled(bool enabled)
	{
		BoxCollider box = GetComponent<BoxCollider>();
		if (box != null) box.enabled = enabled;
		foreach (UIWidget widget in GetComponentsInChildren<UIWidget>())
			widget.color = enabled ? Color.white : fadedCastleIconColor;
	}

	public void inFightPosition(bool inFight)
	{
		Transform fight = transform.Find("Fight");
		if (fight != null) fight.gameObject.SetActive(inFight);
	}

	public void RescaleMarks(float scale)
	{
		Transform marks = transform.Find("Marks");
		if (marks != null) marks.localScale = new Vector3(scale, scale, 1f);
	}

	public void HideTweened(float time)
	{
		foreach (UIWidget widget in GetComponentsInChildren<UIWidget>())
			HOTween.To(widget, time, new TweenParms().Prop("alpha", 0f));
	}

	public void onUnavailableChestClick()
	{
		Transform bubble = transform.Find("CantTakeBubble");
		if (bubble == null) return;
		bubble.gameObject.SetActive(true);
		Initializer.WaitForProcedure(2f, () => { if (bubble != null) bubble.gameObject.SetActive(false); });
	}

	/// <summary>
	/// The tap on the location: a tower of the castle is tapped as a tower; an open one opens the
	/// choose level window on its first level not completed yet (the last one when all are), with
	/// the ambush check of a tap on the map.
	/// </summary>
	public void FakeClick()
	{
		if (Data == null) return;
		if (Data.isCastleLocation)
			TapTower();
		else if (isUnlocked() || Data.sector_type == "EventSector")
		{
			MapLevelDataObscured lastCompleted = Data.GetLastOpenedLevel();
			Data.current_level_index = lastCompleted == null ? 0 : Mathf.Min((int)lastCompleted.level_id, Data.mapLevels.Count - 1);
			ChooseLevelWindow.ShowChooseLevel(Data, true);
		}
		else
			onUnavailableChestClick();
	}

	/// <summary>
	/// A tower of the castle (the building of the location's first level): what it has mined is
	/// taken when ready; a tower the player has not built on yet is announced first, its button
	/// opens the castle window on it; later taps open the castle window.
	/// </summary>
	void TapTower()
	{
		int subTypeId = CastleBuildingsHelper.getCurrentTowerPartByCastleId(Data.buildingId).subTypeId;
		if (UserDataStorage.hasResourseToCollect(Data.buildingId))
		{
			UserDataStorage.ApplyReward(UserDataStorage.getResourseToCollect(subTypeId));
			UserDataStorage.setCollectedToTower(subTypeId);
			UserDataStorage.SaveCurrentUserData();
			setCollectState();
		}
		else if (UserDataStorage.getCurrentTowerProgress(subTypeId).Count == 0)
			TowerUnlockedWindow.ShowTowerUnlockedWindow(Data.buildingId);
		else
			CastleWindow.OpenCastelWindow(Data.buildingId);
	}

	public bool Collided(Vector3 pressPosition)
	{
		BoxCollider box = GetComponent<BoxCollider>();
		if (box == null || !box.enabled || !gameObject.activeInHierarchy) return false;
		pressPosition = Initializer.Map_Camera.ScreenToWorldPoint(pressPosition);
		Vector3 half = Vector3.Scale(box.size, transform.lossyScale) / 2f;
		Vector3 center = transform.position + Vector3.Scale(box.center, transform.lossyScale);
		if (Mathf.Abs(pressPosition.x - center.x) > half.x || Mathf.Abs(pressPosition.y - center.y) > half.y) return false;
		FakeClick();
		return true;
	}
}
