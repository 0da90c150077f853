using UnityEngine;

/// <summary>
/// The app's version and the link to its store page.
/// </summary>
public static class VersionHelper
{
	public static string GetCurrentAppVersionForBuildPlatform(RuntimePlatform platform)
	{
		return Application.version;
	}

	public static string GetLinkString()
	{
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			return "itms-apps://itunes.apple.com/app/" + GameSettings.GetBundleIdentifier();
		}
		return "https://play.google.com/store/apps/details?id=" + GameSettings.GetBundleIdentifier();
	}
}
