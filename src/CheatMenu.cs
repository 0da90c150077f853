using UnityEngine;

/// <summary>
/// The debug menu on the map (shown only when cheats are enabled): unlocks levels and items.
/// </summary>
public class CheatMenu : MonoBehaviour
{
	public static bool levelsLocked = true;
	public static bool itemsLocked = true;

	public UILabel levelsLabel;
	public UILabel itemsLabel;
	public GameObject menu;

	public void UpdateLabels()
	{
		if (levelsLabel != null) levelsLabel.text = levelsLocked ? "Unlock levels" : "Lock levels";
		if (itemsLabel != null) itemsLabel.text = itemsLocked ? "Unlock items" : "Lock items";
	}

	public void OnCloseMenuButtonClick()
	{
		if (menu != null) menu.SetActive(false);
	}
}
