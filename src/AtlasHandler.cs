using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The sprite atlases, loaded by name from Resources ("Atlases/&lt;name&gt;") once and kept, so the same name
/// always gives the same atlas.
/// </summary>
public static class AtlasHandler
{
	private static Dictionary<string, UIAtlas> atlases = new Dictionary<string, UIAtlas>();

	public static UIAtlas GetAtlasByString(string name)
	{
		UIAtlas atlas;
		if (!atlases.TryGetValue(name, out atlas))
		{
			GameObject obj = Resources.Load("Atlases/" + name) as GameObject;
			atlas = obj == null ? null : obj.GetComponent<UIAtlas>();
			atlases[name] = atlas;
		}
		return atlas;
	}

	/// <summary>
	/// Interface atlas 0 is "Interface_Atlas", atlas 1 "Interface_2_Atlas" and so on.
	/// </summary>
	public static UIAtlas GetInterfaceAtlas(int index)
	{
		return GetAtlasByString(index == 0 ? "Interface_Atlas" : "Interface_" + (index + 1) + "_Atlas");
	}

	public static UIAtlas GetSmallMonsterAtlas(int number)
	{
		return GetAtlasByString("SmallMonsters_" + number + "_Atlas");
	}

	/// <summary>
	/// The flag sprite of a country code ("flag_ru").
	/// </summary>
	public static string GetSpriteByCountry(string country)
	{
		return "flag_" + (country ?? string.Empty).ToLowerInvariant();
	}
}
