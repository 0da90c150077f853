using UnityEngine;

/// <summary>
/// With the sell window open, a click on a backpack monster adds it to the sale; oneTimeBlock
/// skips one click.
/// </summary>
public class SellBehaviour : MonsterActionBehaviour<SellBehaviour>
{
	public bool oneTimeBlock;

	public override bool SignalAndObjectFitsBehaviour(MonsterActionListener.ActionType action, Object obj, Object prevObject = null, bool recheck = false)
	{
		bool fits = action == MonsterActionListener.ActionType.Click && obj is BackpackMonster && WindowScriptCore<SellWindow>.IsInstantiatedAndShown()
			&& actionAllowed && !oneTimeBlock;
		// any signal ends the block (as EvolveBehaviour's), so it skips only the click of the tap that opened the window
		oneTimeBlock = false;
		return fits;
	}

	public override bool ProcessAction(MonsterActionListener.ActionType action, Object obj)
	{
		WindowScriptCore<SellWindow>.instance.AddSellMonster((obj as Monster).Data);
		return true;
	}
}
