using UnityEngine;

/// <summary>
/// Takes back the field objects (monsters, tiles) that PrefabCreator made once they leave the field.
/// </summary>
public class InstantiateHelper
{
	public static readonly InstantiateHelper instance = new InstantiateHelper();

	public void PushFieldMonster(GameObject monster)
	{
		Release(monster);
	}

	public void PushTile(GameObject tile)
	{
		Release(tile);
	}

	public void PushBackpackTile(GameObject tile)
	{
		Release(tile);
	}

	private static void Release(GameObject obj)
	{
		obj.SetActive(false);
		Object.Destroy(obj);
	}
}
