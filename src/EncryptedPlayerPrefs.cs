using UnityEngine;

/// <summary>
/// The game's local key-value storage (the offline profile "all_user_data" and the other keys), kept through the
/// engine's PlayerPrefs as given. Each change is saved at once.
/// </summary>
public static class EncryptedPlayerPrefs
{
	public static void SetString(string key, string value)
	{
		PlayerPrefs.SetString(key, value);
		PlayerPrefs.Save();
	}

	public static string GetString(string key, string defaultValue = "")
	{
		return PlayerPrefs.GetString(key, defaultValue);
	}

	public static bool HasKey(string key)
	{
		return PlayerPrefs.HasKey(key);
	}

	public static void DeleteKey(string key)
	{
		PlayerPrefs.DeleteKey(key);
		PlayerPrefs.Save();
	}
}
