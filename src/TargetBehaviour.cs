using UnityEngine;

/// <summary>
/// A click on an enemy during the battle makes it the army's chosen target; the target is dropped
/// when it dies.
/// </summary>
public class TargetBehaviour : MonsterActionBehaviour<TargetBehaviour>
{
	public EnemyMonster monsterToHit;

	public bool hasTarget
	{
		get { return monsterToHit != null && !monsterToHit.isDead; }
	}

	public override bool SignalAndObjectFitsBehaviour(MonsterActionListener.ActionType action, Object obj, Object prevObject = null, bool recheck = false)
	{
		return actionAllowed && action == MonsterActionListener.ActionType.Click && obj is EnemyMonster && FieldController.inField;
	}

	public override bool ProcessAction(MonsterActionListener.ActionType action, Object obj)
	{
		if (hasTarget)
			monsterToHit.SetTargetEnabled(false);
		monsterToHit = obj as EnemyMonster;
		monsterToHit.SetTargetEnabled(true);
		return true;
	}

	protected override void ProcessEthernalSignal(MonsterActionListener.EthernalSignals signal)
	{
		if (!hasTarget)
			monsterToHit = null;
	}
}
