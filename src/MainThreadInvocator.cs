/*
 * Forwards delegates to MainThreadDispatcher for main-thread or background execution. Update runs
 * every delegate in a static list once per frame.
 */
using UnityEngine;

using System.Collections.Generic;

using static Common;

using static JalviRo;

public class MainThreadInvocator : MonoBehaviourExt
{
	public static void InvokeInMainThread(Common.VoidDelegate del)
	{
		MainThreadDispatcher.Invoke(del);
	}

	public static void InvokeInBackgroundThread(Common.VoidDelegate del)
	{
		MainThreadDispatcher.InvokeInBackgroundThread(del);
	}

	void Update()
	{
		if(queue.Count == 0)
		{
			return;
		}

		foreach(Common.VoidDelegate del in queue)
		{
			del();
		}

		// Empties the list after running its delegates, so each one runs only once.
		queue.Clear();
	}

	static List<Common.VoidDelegate> queue = new List<Common.VoidDelegate>();
	static object _lock;
}
