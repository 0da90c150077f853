using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The atlases of the big pictures (one atlas per picture, "Atlases/Pictures/&lt;picture&gt;", through AtlasHandler), loaded when first
/// needed, and the Facebook avatars.
/// </summary>
public static class NewAtlasHandler
{
	public static Dictionary<string, UIAtlas> fbSpritesCash = new Dictionary<string, UIAtlas>();
	public static bool isAtlasHandlerReady;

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
		return AtlasHandler.GetAtlasByString("Pictures/" + picture);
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
