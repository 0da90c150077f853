using System.Collections.Generic;
using System.Threading;
using UnityEngine;

/// <summary>
/// Runs delegates handed over from any thread on the main thread, in order, in the next Update
/// of its own GameObject (made on first use).
/// </summary>
public class MainThreadDispatcher : MonoBehaviour
{
	static MainThreadDispatcher _instance;
	static readonly Queue<Common.VoidDelegate> queue = new Queue<Common.VoidDelegate>();

	public static void Invoke(Common.VoidDelegate del)
	{
		lock (queue)
		{
			if (_instance == null)
				_instance = new GameObject("MainThreadDispatcher").AddComponent<MainThreadDispatcher>();
			queue.Enqueue(del);
		}
	}

	public static void InvokeInBackgroundThread(Common.VoidDelegate del)
	{
		ThreadPool.QueueUserWorkItem(state => del());
	}

	void Update()
	{
		while (true)
		{
			Common.VoidDelegate del;
			lock (queue)
			{
				if (queue.Count == 0)
					return;
				del = queue.Dequeue();
			}
			del();
		}
	}
}
