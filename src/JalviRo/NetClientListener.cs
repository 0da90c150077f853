using System.Collections;
using UnityEngine;

/// <summary>
/// Runs the library's request coroutines on a GameObject of its own, made on first use.
/// </summary>
public class NetClientListener : MonoBehaviour
{
	static NetClientListener _instance;

	public static NetClientListener instance
	{
		get
		{
			if (_instance == null)
				_instance = new GameObject("NetClientListener").AddComponent<NetClientListener>();
			return _instance;
		}
	}

	/// <summary> Starts the routine after delay seconds (at once when delay is 0). </summary>
	public void RunCoroutine(IEnumerator routine, float delay)
	{
		StartCoroutine(Run(routine, delay));
	}

	IEnumerator Run(IEnumerator routine, float delay)
	{
		if (delay > 0f)
			yield return new WaitForSeconds(delay);
		yield return routine;
	}
}
