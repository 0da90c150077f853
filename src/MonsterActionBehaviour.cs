using UnityEngine;

/// <summary>
/// Base of the monster actions (move, capture, evolve, dialog, info, target, sell, fuse...): one
/// instance per kind, registered with MonsterActionListener. SignalAndObjectFitsBehaviour says
/// whether an action on an object is for this behaviour, ProcessAction carries it out.
/// SetActionAllowed switches the behaviour; LoadActionAllowing restores the state before the last
/// switch.
/// </summary>
public class MonsterActionBehaviour<T> : IMonsterActionBehaviour where T : MonsterActionBehaviour<T>, new()
{
	private static T _instance;
	public static T instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new T();
				MonsterActionListener.Register(_instance);
			}
			return _instance;
		}
	}

	protected bool actionAllowed = true;
	private bool savedActionAllowed = true;

	public void SetActionAllowed(bool allowed)
	{
		savedActionAllowed = actionAllowed;
		actionAllowed = allowed;
	}

	public void LoadActionAllowing()
	{
		actionAllowed = savedActionAllowed;
	}

	public virtual bool SignalAndObjectFitsBehaviour(MonsterActionListener.ActionType action, Object obj, Object prevObject = null, bool recheck = false)
	{
		return false;
	}

	public virtual bool ProcessAction(MonsterActionListener.ActionType action, Object obj)
	{
		return false;
	}

	protected virtual void ProcessEthernalSignal(MonsterActionListener.EthernalSignals signal)
	{
	}

	bool IMonsterActionBehaviour.Fits(MonsterActionListener.ActionType action, Object obj, Object prevObject, bool recheck)
	{
		return SignalAndObjectFitsBehaviour(action, obj, prevObject, recheck);
	}

	bool IMonsterActionBehaviour.Process(MonsterActionListener.ActionType action, Object obj)
	{
		return ProcessAction(action, obj);
	}

	void IMonsterActionBehaviour.EthernalSignal(MonsterActionListener.EthernalSignals signal)
	{
		ProcessEthernalSignal(signal);
	}
}
