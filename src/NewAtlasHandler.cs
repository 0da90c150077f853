using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The atlases of the big pictures (one atlas per picture, "Atlases/Pictures/&lt;picture&gt;"), loaded when first
/// needed, and the Facebook avatars.
/// </summary>
public static class NewAtlasHandler
{
	public static Dictionary<string, UIAtlas> fbSpritesCash = new Dictionary<string, UIAtlas>();
	public static bool isAtlasHandlerReady;

	private static Dictionary<string, UIAtlas> pictureAtlases = new Dictionary<string, UIAtlas>();

	/// <summary>
	/// The static content (where picture atlases come from) is ready.
	/// </summary>
	public static void RecieveStaticContentUpdaterIsReady()
	{
		isAtlasHandlerReady = true;
	}

	/// <summary>
	/// Loads the atlas of the picture if it is not loaded yet, and gives it.
	/// </summary>
	public static UIAtlas CheckForPictureAndLoadAtlas(string picture)
	{
		UIAtlas atlas;
		if (!pictureAtlases.TryGetValue(picture, out atlas))
		{
			GameObject obj = Resources.Load("Atlases/Pictures/" + picture) as GameObject;
			atlas = obj == null ? null : obj.GetComponent<UIAtlas>();
			pictureAtlases[picture] = atlas;
		}
		return atlas;
	}

	/// <summary>
	/// Removes the picture loaders under the transform (its sprites keep what they show).
	/// </summary>
	public static void RemoveLoadFromAtlasRecursively(Transform root)
	{
		foreach (LoadFromAtlasChangeable loader in root.GetComponentsInChildren<LoadFromAtlasChangeable>(true))
		{
			Object.Destroy(loader);
		}
	}
}
