using System;

/// <summary>
/// MyUtil's helpers that need the game's localization.
/// </summary>
public static partial class MyUtil
{
	/// <summary>
	/// The localized name of the day ("#monday" ... "#sunday").
	/// </summary>
	public static string GetDayStringWithLoc(DayOfWeek day)
	{
		return Localization.instance.Get("#" + day.ToString().ToLowerInvariant());
	}
}
