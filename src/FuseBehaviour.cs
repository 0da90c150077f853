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
		if (action != MonsterActionListener.ActionType.Click || !(obj is BackpackMonster) || !WindowScriptCore<FuseWindow>.IsInstantiatedAndShown())
			return false;
		bool fits = actionAllowed && !oneActionBlock;
		oneActionBlock = false;
		return fits;
	}

	public override bool ProcessAction(MonsterActionListener.ActionType action, Object obj)
	{
		WindowScriptCore<FuseWindow>.instance.CheckForFuseMonster((obj as Monster).Data);
		return true;
	}
}
