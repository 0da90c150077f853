/*
 * Shows one DLC offer by loading a prefab named from its number out of Resources, caching it by
 * name and placing a copy as the window's only child. The copy's SteamDlcItem gets the number
 * before the window opens; HideWindow closes it.
 */
using UnityEngine;
using System.Collections.Generic;

public class SteamDLCWindow : WindowScriptCore<SteamDLCWindow>
{
	/// <summary>
	/// Loaded prefabs by name, so each DLC prefab goes through Resources.Load at most once.
	/// </summary>
	private readonly Dictionary<string, GameObject> _preloadedPrefabs = new Dictionary<string, GameObject>();
	
	static string dlc_prefix = "SteamDlc_";

	public void ShowDLC(int dlc)
	{
		ClearDlc();
		string prefabName = dlc_prefix + dlc;
		if (!_preloadedPrefabs.ContainsKey(prefabName))
		{
			GameObject prefab = Resources.Load<GameObject>("Prefabs/" + prefabName);
			_preloadedPrefabs.Add(prefabName, prefab);
		}


		// A prefab that loaded is copied here, while the cached one stays untouched and provides
		// the scale.
		GameObject dlcPrefab = Object.Instantiate(_preloadedPrefabs[prefabName]) as GameObject;
		if (dlcPrefab != null)
		{
			dlcPrefab.transform.parent = transform;
			dlcPrefab.transform.localScale = _preloadedPrefabs[prefabName].transform.localScale;
			dlcPrefab.transform.localPosition = new Vector3(0, 0, 0);
			dlcPrefab.GetComponent<SteamDlcItem>().Init(dlc);
			
			WindowManager.ShowWindow(NAME);
		}
		else
		{
			Debug.LogError("No prefab for bundle " + prefabName);
		}

	}
	
	void ClearDlc()
	{
		// Walks children from last to first and destroys each, clearing the last offer before a
		// new one is placed.
		for(int i = transform.childCount-1; i>-1; i--)
		{
			GameObject.Destroy(transform.GetChild(i).gameObject);
		}
	}
	
	public void HideWindow()
	{
		WindowManager.HideWindow(NAME, true);
	}
}
