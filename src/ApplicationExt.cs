using UnityEngine;

/// <summary>
/// The engine's Application values the game reads through one place.
/// </summary>
public static class ApplicationExt
{
	public static string dataPath
	{
		get { return Application.dataPath; }
	}

	public static string persistentDataPath
	{
		get { return Application.persistentDataPath; }
	}

	public static bool IsPlaying
	{
		get { return Application.isPlaying; }
	}
}
