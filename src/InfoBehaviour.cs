using UnityEngine;

/// <summary>
/// A click on a monster (field or backpack) opens its info window.
/// </summary>
public class InfoBehaviour : MonsterActionBehaviour<InfoBehaviour>
{
	public override bool SignalAndObjectFitsBehaviour(MonsterActionListener.ActionType action, Object obj, Object prevObject = null, bool recheck = false)
	{
		return actionAllowed && action == MonsterActionListener.ActionType.Click && obj is Monster && (obj as Monster).Data != null
			&& !FieldController.IsBattlePhase && !MonsterActionBehaviour<MoveBehaviour>.instance.dragging;
	}

	public override bool ProcessAction(MonsterActionListener.ActionType action, Object obj)
	{
		MonsterInfoWindow.ShowInfo((obj as Monster).Data, null, obj is BackpackMonster);
		return true;
	}
}
