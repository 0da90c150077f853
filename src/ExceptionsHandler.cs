using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the errors and exceptions logged in this session (sent with a message to support).
/// </summary>
public static class ExceptionsHandler
{
	private static List<string> sessionLog = new List<string>();

	static ExceptionsHandler()
	{
		Application.logMessageReceived += OnLog;
	}

	private static void OnLog(string condition, string stackTrace, LogType type)
	{
		if (type == LogType.Exception || type == LogType.Error)
		{
			sessionLog.Add(type + ": " + condition + "\n" + stackTrace);
		}
	}

	public static List<string> GetSessionLog()
	{
		return sessionLog;
	}
}
