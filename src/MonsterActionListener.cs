using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Turns the pointer into monster actions (mouse down, click, drag, hold) and hands each one to
/// the registered behaviours (MonsterActionBehaviour&lt;T&gt;): a behaviour whose
/// SignalAndObjectFitsBehaviour accepts the action and the object under the pointer processes it.
/// While a state has a delegate set (SetStateDelegate), it runs every frame of that state.
/// </summary>
public class MonsterActionListener : MonoBehaviour
{
	public enum ActionType
	{
		MouseDown,
		NoDelayClick,
		Click,
		DragStarts,
		DragEnds,
		HoldingStarts,
		HoldingEnds
	}

	public enum ListenerState
	{
		Idle,
		Pressed,
		Dragging,
		Holding
	}

	public enum EthernalSignals
	{
		EnemyDied,
		LevelCompleted
	}

	const float DRAG_DISTANCE = 10f;
	const float HOLD_TIME = 0.5f;

	public static Vector3 mouseDownPosition;
	static ListenerState state = ListenerState.Idle;
	static bool actionsEnabled = true;
	static float downTime;
	static Object downObject, prevDownObject;
	static readonly Dictionary<ListenerState, Common.VoidDelegate> stateDelegates = new Dictionary<ListenerState, Common.VoidDelegate>();
	internal static readonly List<IMonsterActionBehaviour> behaviours = new List<IMonsterActionBehaviour>();
	static MonsterActionListener listener;

	internal static void Register(IMonsterActionBehaviour behaviour)
	{
		behaviours.Add(behaviour);
		if (listener == null)
		{
			listener = new GameObject("MonsterActionListener").AddComponent<MonsterActionListener>();
			// Taps on field items and on the capture window's monsters: no other code asks for these two; nor
			// for the target that a tap on an enemy chooses before the army's first strike reads it.
			_ = MonsterActionBehaviour<FieldItemCollectBehaviour>.instance;
			_ = MonsterActionBehaviour<CaptureBehaviour>.instance;
			_ = MonsterActionBehaviour<TargetBehaviour>.instance;
		}
	}

	public static void SetMonsterActionsEnabled(bool enabled)
	{
		actionsEnabled = enabled;
	}

	public static void SetStateDelegate(ListenerState forState, Common.VoidDelegate del)
	{
		stateDelegates[forState] = del;
	}

	/// <summary>
	/// Asks the behaviours again about the object under the pointer, as at the start of a drag.
	/// </summary>
	public static void FireRecheck()
	{
		Fire(ActionType.DragStarts, ObjectUnderPointer(), true);
	}

	public static void GetEthernalSignal(EthernalSignals signal)
	{
		foreach (IMonsterActionBehaviour behaviour in behaviours.ToArray())
			behaviour.EthernalSignal(signal);
	}

	/// <summary>
	/// The shown monster (army, enemy or backpack) under the pointer, else the field item there.
	/// </summary>
	static Object ObjectUnderPointer()
	{
		Vector3 pos = Initializer.UI_camera.ScreenToWorldPoint(Input.mousePosition);
		foreach (Monster monster in Resources.FindObjectsOfTypeAll<Monster>())
		{
			if (monster.gameObject.activeInHierarchy && monster.Data != null && monster.Collided(pos))
				return monster;
		}
		if (FieldController.inField)
			return FieldCreator.instance.FieldItems.Find(item => item.Collided(pos));
		return null;
	}

	static void Fire(ActionType action, Object obj, bool recheck = false)
	{
		if (!actionsEnabled)
			return;
		foreach (IMonsterActionBehaviour behaviour in behaviours.ToArray())
		{
			// A behaviour that answers true has taken the action for itself.
			if (behaviour.Fits(action, obj, prevDownObject, recheck) && behaviour.Process(action, obj))
				return;
		}
	}

	void Update()
	{
		if (Input.GetMouseButtonDown(0))
		{
			mouseDownPosition = Input.mousePosition;
			downTime = Time.time;
			prevDownObject = downObject;
			downObject = ObjectUnderPointer();
			state = ListenerState.Pressed;
			Fire(ActionType.MouseDown, downObject);
			Fire(ActionType.NoDelayClick, downObject);
		}
		else if (Input.GetMouseButtonUp(0))
		{
			ListenerState ended = state;
			state = ListenerState.Idle;
			Fire(ended == ListenerState.Dragging ? ActionType.DragEnds : ended == ListenerState.Holding ? ActionType.HoldingEnds : ActionType.Click, downObject);
		}
		else if (state == ListenerState.Pressed)
		{
			if ((Input.mousePosition - mouseDownPosition).magnitude > DRAG_DISTANCE)
			{
				state = ListenerState.Dragging;
				Fire(ActionType.DragStarts, downObject);
			}
			else if (Time.time - downTime > HOLD_TIME)
			{
				state = ListenerState.Holding;
				Fire(ActionType.HoldingStarts, downObject);
			}
		}
		Common.VoidDelegate del;
		if (stateDelegates.TryGetValue(state == ListenerState.Holding ? ListenerState.Dragging : state, out del) && del != null)
			del();
	}
}

internal interface IMonsterActionBehaviour
{
	bool Fits(MonsterActionListener.ActionType action, Object obj, Object prevObject, bool recheck);
	bool Process(MonsterActionListener.ActionType action, Object obj);
	void EthernalSignal(MonsterActionListener.EthernalSignals signal);
}
