/*
 * Loads guild badge prefabs from Resources: one by name, parented and placed under a given
 * transform, falling back to Badge_No, or every prefab in the badge folder.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The guild badges ("Prefabs/GuildBadgePrefabs/&lt;badge&gt;"; "Badge_No" when a badge is missing).
/// </summary>
public static class GuilDBadgesLoader
{
	private const string BADGES_PATH = "Prefabs/GuildBadgePrefabs/";

	public static GameObject InstantiateBadgeByName(string badge, Transform parent, Vector3 localPosition, Vector3 localScale)
	{
		// A null or empty name skips the load and goes straight to the fallback.
		GameObject prefab = string.IsNullOrEmpty(badge) ? null : Resources.Load(BADGES_PATH + badge) as GameObject;
		if (prefab == null)
		{
			prefab = Resources.Load(BADGES_PATH + "Badge_No") as GameObject;
		}
		GameObject obj = (GameObject)Object.Instantiate(prefab);
		// Keeps the prefab's name instead of Unity's "(Clone)" suffix.
		obj.name = prefab.name;
		obj.transform.parent = parent;
		obj.transform.localPosition = localPosition;
		obj.transform.localScale = localScale;
		return obj;
	}

	public static List<GameObject> GetAllBadgesPrefabs()
	{
		// Loads the folder path without its trailing slash.
		return new List<GameObject>(Resources.LoadAll<GameObject>(BADGES_PATH.TrimEnd('/')));
	}
}
