using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A debug (cheat) button of the battle HUD. The HUD is shown only when cheats are enabled.
/// </summary>
public class CheatButtonListener : MonoBehaviour
{
	private static List<CheatButtonListener> buttons = new List<CheatButtonListener>();
	private static bool hudEnabled = true;

	void Awake()
	{
		buttons.Add(this);
		gameObject.SetActive(hudEnabled && GameSettings.ENABLE_CHEATS_AND_5TH_ISLAND);
	}

	void OnDestroy()
	{
		buttons.Remove(this);
	}

	public static void EnableHUD(bool enable)
	{
		hudEnabled = enable;
		foreach (CheatButtonListener button in buttons)
		{
			button.gameObject.SetActive(enable && GameSettings.ENABLE_CHEATS_AND_5TH_ISLAND);
		}
	}
}
