using UnityEngine;

/// <summary>
/// A click on a monster (army, backpack, or an enemy off the field) opens its info in the compare
/// window (compare, skins, warlord); a click on an enemy on the field is a target choice
/// (TargetBehaviour). While the fuse, sell or evolve window is shown, the click is theirs.
/// </summary>
public class InfoBehaviour : MonsterActionBehaviour<InfoBehaviour>
{
	public override bool SignalAndObjectFitsBehaviour(MonsterActionListener.ActionType action, Object obj, Object prevObject = null, bool recheck = false)
	{
		return actionAllowed && action == MonsterActionListener.ActionType.Click && obj is Monster && (obj as Monster).Data != null
			&& !(obj is EnemyMonster && FieldController.inField)
			&& !FieldController.IsBattlePhase && !MonsterActionBehaviour<MoveBehaviour>.instance.dragging
			&& !WindowScriptCore<FuseWindow>.IsInstantiatedAndShown() && !WindowScriptCore<SellWindow>.IsInstantiatedAndShown() && !WindowScriptCore<EvolveWindow>.IsInstantiatedAndShown();
	}

	public override bool ProcessAction(MonsterActionListener.ActionType action, Object obj)
	{
		// while a monster's info is shown, a tap on one of the listed monsters compares the two
		if (MonsterCompareWindow.CanShowSecondMonster)
			MonsterCompareWindow.ShowSecondMonsterInfo((obj as Monster).Data);
		else
			MonsterCompareWindow.ShowMonsterInfo((obj as Monster).Data);
		return true;
	}
}
