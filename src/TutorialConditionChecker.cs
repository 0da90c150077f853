/*
 * Checks once per enable whether the player meets a tutorial step's requirement and, if not, fires
 * every non-empty signal as a tutorial trigger. OnEnable only raises checkFrame, so the check runs
 * on the next Update and is then cleared until the component is enabled again.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialConditionChecker : MonoBehaviour {

	public Type type;
	public List<string> signals;

	private bool checkFrame;

	void OnEnable()
	{
		checkFrame = true;
	}

	void Update()
	{
		if (checkFrame)
		{
			checkFrame = false;

			Debug.Log(" " + CanContinue());

			// A null signals list skips the loop; empty strings in it are ignored.
			if (!CanContinue() && signals != null)
			foreach(string str in signals)
			{
				if (!string.IsNullOrEmpty(str))
				{
					TutorialListener.GetTrigger(str);
				}
			}
		}
	}

	/// <summary>
	/// Summon needs at least 1 Essence and 50 Gems. The evolve and fuse types need given counts of
	/// specific monster ids, and Fuse also needs the warlord below max level. Any unmatched type
	/// returns false.
	/// </summary>
	private bool CanContinue()
	{
		switch (type)
		{
			case Type.Summon: 
				bool isShown = WindowScriptCore<ShopWindow>.instance.isShown;
				if (UserDataStorage.Essence >= 1f && UserDataStorage.Gems >= 50)
				{
					return true;
				}
				break;
			case Type.FirstEvolve: 
			case Type.SecondEvolve: 
				isShown = WindowScriptCore<EvolveWindow>.instance.isShown;
				if (UserDataStorage.GetMonsterCount(40) >= 2)
				{
					return true;
				}
				break;
			case Type.ThirdEvolve: 
				isShown = WindowScriptCore<EvolveWindow>.instance.isShown;
				if (UserDataStorage.GetMonsterCount(41) >= 2 && UserDataStorage.GetMonsterCount(266) >= 1)
				{
					return true;
				}
				break;
			case Type.Fuse:
				isShown = WindowScriptCore<FuseWindow>.instance.isShown;
				if (UserDataStorage.GetMonsterCount(999972) >= 1 && UserDataStorage.GetWarlordMonsterData().level != UserDataStorage.GetWarlordMonsterData().max_level)
				{
					return true;
				}
				break;
		}

		return false;
	}

	public enum Type
	{
		FirstEvolve,
		Summon,
		SecondEvolve,
		ThirdEvolve,
		Fuse
	}
}
