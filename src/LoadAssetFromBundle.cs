using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Loads an asset that is not built into the game from the static content ("Bundles/&lt;name&gt;" in Resources).
/// </summary>
public class LoadAssetFromBundle : MonoBehaviour
{
	public static LoadAssetFromBundle GetNewLoadAssetFromBundle(GameObject host)
	{
		return host.AddComponent<LoadAssetFromBundle>();
	}

	/// <summary>
	/// Gives the asset (null when there is none) to onLoaded on the next frame, then removes this loader.
	/// </summary>
	public IEnumerator DownloadAndReturnBundle(string name, Action<UnityEngine.Object> onLoaded)
	{
		yield return null;
		onLoaded(Resources.Load("Bundles/" + name));
		Destroy(this);
	}
}
