/*
 * When enabled, fires a named tutorial trigger if a backpack or warlord-position condition holds
 * and the trigger is registered as a custom trigger. Only the first matching check runs. The
 * trigger is scheduled 0.01 seconds later through Initializer.WaitForProcedure instead of being
 * raised during OnEnable.
 */
using UnityEngine;

public class TutorChecker : MonoBehaviour
{
	public CheckType checkType;
	public Vector2 position;
	public int id;
	public string trigger = string.Empty;

	private void OnEnable()
	{
		if (trigger == null) return;

		// Requires the monster with this id to be in the backpack.
		if (checkType == CheckType.HasInBackPack && UserDataStorage.GetBackpackMonsterById(id) != null && TutorialListener.HasCustomTrigger(trigger))
		{
			Common.VoidDelegate del = delegate {
				TutorialListener.GetTrigger( trigger );
			};
			
			Initializer.WaitForProcedure(0.01f, del);
		}
		else
		if (checkType == CheckType.HasNotInBackPack && UserDataStorage.GetBackpackMonsterById(id) == null && TutorialListener.HasCustomTrigger(trigger))
		{
			Common.VoidDelegate del = delegate {
				TutorialListener.GetTrigger( trigger );
			};
			
			Initializer.WaitForProcedure(0.01f, del);
		}
		else
		if (checkType == CheckType.WarlordOnTile && UserDataStorage.GetWarlordMonsterData().ArmyPlace == position
		    && TutorialListener.HasCustomTrigger(trigger))
		{
			Common.VoidDelegate del = delegate {
				TutorialListener.GetTrigger( trigger );
			};
			
			Initializer.WaitForProcedure(0.01f, del);
		}


	}

	public enum CheckType
	{
		HasInBackPack,
		HasNotInBackPack,
		WarlordOnTile
	}
}
