using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's statistics: session count, money spent, local progress and the events for the analytics services.
/// No analytics service is linked in: events go to the log. The counters are kept in PlayerPrefs.
/// </summary>
public static partial class StatisticsHelper
{
	public static bool STATISTIC_INITED;
	public static string UserFriendId;

	public static int CurrentSessionNum
	{
		get { return PlayerPrefs.GetInt("stat_session_num", 0); }
	}

	public static float CurrentDolarsSpend
	{
		get { return PlayerPrefs.GetFloat("stat_dollars_spend", 0f); }
		set { PlayerPrefs.SetFloat("stat_dollars_spend", value); }
	}

	public static int localProgress
	{
		get { return PlayerPrefs.GetInt("stat_local_progress", 0); }
		set { PlayerPrefs.SetInt("stat_local_progress", value); }
	}

	/// <summary>
	/// Starts a session (counted once per run).
	/// </summary>
	public static void InitStatistics(object options)
	{
		if (STATISTIC_INITED) return;
		PlayerPrefs.SetInt("stat_session_num", CurrentSessionNum + 1);
		STATISTIC_INITED = true;
	}

	public static void ResetLocalProgress()
	{
		localProgress = 0;
	}

	public static void SendFlury(string eventName, Dictionary<string, string> parameters = null)
	{
		Send("event", eventName + (parameters == null ? string.Empty : " " + MyUtil.ObjectToJsonString(parameters)));
	}

	public static void SendGameProgress(string progress)
	{
		Send("progress", progress);
	}

	public static void SendEventToMAT(string eventName)
	{
		Send("event", eventName);
	}

	public static void SendEventToAppsFlyer(string eventName, string value = "")
	{
		Send("event", eventName + " " + value);
	}

	public static void TrySendEventToFacebook(string eventName)
	{
		Send("event", eventName);
	}

	public static void SendLevelToMAT(int level)
	{
		Send("level", level.ToString());
	}

	public static void SendPurchaseToMAT(object item)
	{
		Send("purchase", item.ToString());
	}

	public static void SendPurchaseToAppsFlyer(object item)
	{
		Send("purchase", item.ToString());
	}

	private static void Send(string kind, string text)
	{
		Debug.Log("Statistics " + kind + ": " + text);
	}
}
