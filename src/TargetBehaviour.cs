using UnityEngine;

/// <summary>
/// A click on an enemy on the field makes it the army's chosen target (marked, and it counts as
/// striking); the target is dropped when it dies or is clicked again.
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
		EnemyMonster clicked = obj as EnemyMonster;
		bool again = clicked == monsterToHit;
		SetTarget(null);
		if (!again)
			SetTarget(clicked);
		return true;
	}

	void SetTarget(EnemyMonster target)
	{
		if (monsterToHit != null)
		{
			monsterToHit.isTargeted = false;
			if (!monsterToHit.isDead)
				monsterToHit.SetTargetEnabled(false);
		}
		monsterToHit = target;
		if (target != null)
		{
			target.isTargeted = true;
			target.SetTargetEnabled(true);
		}
	}

	protected override void ProcessEthernalSignal(MonsterActionListener.EthernalSignals signal)
	{
		if (signal == MonsterActionListener.EthernalSignals.EnemyDied || signal == MonsterActionListener.EthernalSignals.LevelCompleted)
			SetTarget(null);
	}
}
