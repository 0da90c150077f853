using System;
using UnityEngine;

/// <summary>
/// Delegate types shared by the whole game, and the chance rolls.
/// </summary>
public partial class Common
{
	public delegate void VoidDelegate();
	public delegate void DelegatedDelegate(VoidDelegate onDone);
	public delegate string StringDelegate();
	public delegate void GameObjectDelegate(GameObject obj);
	public delegate void OnInputReady(string input);

	private static System.Random systemRandom = new System.Random();

	/// <summary>
	/// True with the given chance (0..1). The engine's random is used unless useUnityRandom is false.
	/// </summary>
	public static bool IsChance(float chance, bool useUnityRandom = true)
	{
		float roll = useUnityRandom ? UnityEngine.Random.value : (float)systemRandom.NextDouble();
		return roll < chance;
	}

	/// <summary>
	/// True with the given chance (0..1), rolled from randomVal: the same value always gives the same roll.
	/// </summary>
	public static bool IsChance(float chance, int randomVal)
	{
		return new System.Random(randomVal).NextDouble() < chance;
	}

	public static int GetRandomInt()
	{
		return UnityEngine.Random.Range(0, int.MaxValue);
	}

	public static int GetRandomEvenInt()
	{
		return GetRandomInt() & ~1;
	}

	public static int GetRandomOddInt()
	{
		return GetRandomInt() | 1;
	}
}
