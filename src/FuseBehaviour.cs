using UnityEngine;

/// <summary>
/// With the fuse window open, a click on a backpack monster offers it for fusing; oneActionBlock
/// skips one click.
/// </summary>
public class FuseBehaviour : MonsterActionBehaviour<FuseBehaviour>
{
	public bool oneActionBlock;

	public override bool SignalAndObjectFitsBehaviour(MonsterActionListener.ActionType action, Object obj, Object prevObject = null, bool recheck = false)
	{
		bool fits = action == MonsterActionListener.ActionType.Click && obj is BackpackMonster && WindowScriptCore<FuseWindow>.IsInstantiatedAndShown()
			&& actionAllowed && !oneActionBlock;
		// any signal ends the block (as EvolveBehaviour's), so it skips only the click of the tap that opened the window
		oneActionBlock = false;
		return fits;
	}

	public override bool ProcessAction(MonsterActionListener.ActionType action, Object obj)
	{
		WindowScriptCore<FuseWindow>.instance.CheckForFuseMonster((obj as Monster).Data);
		return true;
	}
}
