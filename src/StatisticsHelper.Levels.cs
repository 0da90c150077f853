using UnityEngine;

/// <summary>
/// StatisticsHelper's count of the starts of each level before it is completed.
/// </summary>
public static partial class StatisticsHelper
{
	public static void IncrementStartedBeforeComplete(MapLevelDataObscured level)
	{
		PlayerPrefs.SetInt("stat_started_" + level.ToShortString(), StartedBeforeComplete(level) + 1);
	}

	public static int StartedBeforeComplete(MapLevelDataObscured level)
	{
		return PlayerPrefs.GetInt("stat_started_" + level.ToShortString(), 0);
	}
}
