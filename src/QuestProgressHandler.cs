/*
 * Queues quest progress notifications and shows them as a column of popup elements under a shared
 * fade sprite. ShowQuestProgress filters a quest through unlock, coin and epic rules and puts it
 * on a static wait stack with a zero timer. Update ages every entry, and while no tutorial is
 * visible and ShowingBlocked is false it turns entries older than 0.2 s into elements. New
 * elements are stacked above the highest existing one, and the whole column is then tweened down
 * so its top lands at zero. RemoveElement drops an element from the list and fades the backdrop
 * out once the list is empty.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class QuestProgressHandler : MonoBehaviourExt
{
	private static float STACK_RESOLUTION_TIMEOUT = 0.2f;
	private static float PROGRESS_GAP = 85;
	private static float PROGRESS_SHIFT_TIME = 0.5f;
	public static float PROGRESS_WAIT_TIME = 3f;
	public static float PROGRESS_REMOVE_TIME = 0.2f;
	private static QuestProgressHandler _instance;
	/// <summary>
	/// Found by scene object name on first use and cached; every static method goes through it, so
	/// an object with that name and this component must exist in the scene.
	/// </summary>
	private static QuestProgressHandler instance
	{
		get 
		{
			if (_instance == null) {
				_instance = GameObject.Find("QuestProgressHandler").GetComponent<QuestProgressHandler>();
			}
			return _instance;
		}
	}
	private static GameObject _questProgressElementPrefab;
	private static GameObject questProgressElementPrefab
	{
		get 
		{
			if (_questProgressElementPrefab == null) {
				_questProgressElementPrefab = Resources.Load("Prefabs/QuestProgressElement") as GameObject;
			}
			return _questProgressElementPrefab;
		}
	}
	private static GameObject _sceneryQuestProgressElementPrefab;
	private static GameObject sceneryQuestProgressElementPrefab
	{
		get 
		{
			if (_sceneryQuestProgressElementPrefab == null) {
				_sceneryQuestProgressElementPrefab = Resources.Load("Prefabs/ScriptQuestProgressElement") as GameObject;
			}
			return _sceneryQuestProgressElementPrefab;
		}
	}
	
	#region private members
	private Transform __fade = null;
	private Transform _fade
	{
		get {
			if (__fade == null) {
				__fade = transform.Find("QuestFade");
			}
			return __fade;
		}
	}
	private List<QuestProgressElement> _progressElements;
	private static List<WaitProgressElement> _progressStack;
	/// <summary>
	/// Wait stack entry: timeout counts seconds since the quest was last reported and is reset to
	/// zero on a repeat report.
	/// </summary>
	private class WaitProgressElement
	{
		public QuestData quest;
		public float timeout;
		public WaitProgressElement(QuestData q, float t) 
		{ 
			quest = q; 
			timeout = t;
		}
	}
	
	#endregion
	
	public static void ShowQuestProgress(QuestData quest)
	{
		if (!UserDataStorage.LevelCompleted(MapLevelDataObscured.quest_bullon_unlock_level)) {
			return;
		}
		AddProgressToStack(quest);
	}
	/// <summary>
	/// Each created element sits one step further toward negative z (-0.5 - n), in front of older
	/// ones. The counter is reset to 0 only in the fade-hide callback after the list empties.
	/// </summary>
	int zBuffer = 0;
	public static void RemoveElement(QuestProgressElement el)
	{
		instance._progressElements.Remove(el);
		if (instance._progressElements.Count == 0) {
			// Runs after the fade-out tween finishes and puts the fade back at y 160 with alpha
			// 0.77.
			TweenDelegate.TweenCallback hideFade = delegate() {
				instance.zBuffer = 0;
				instance._fade.localPosition = new Vector3(0, 160);
				instance._fade.GetComponent<UISprite>().alpha = 0.77f;
			};
			HOTween.To(instance._fade.GetComponent<UISprite>(), PROGRESS_REMOVE_TIME, new TweenParms().Prop("alpha", 0).OnComplete( hideFade ) );
		}
	}
	
	public static bool ShowingBlocked = false;
	
	private static void AddProgressToStack(QuestData quest)
	{
		if (_progressStack == null) {
			_progressStack = new List<WaitProgressElement>();
		}
		// Coin resource quests are dropped while in the field, unless the level completed window
		// is shown.
		if (quest.modulation == QuestData.QuestModulation.Recourse && UserDataStorage.GetResourceTypeByString(quest.modulationStr) == ResourceType.COINS) {
			if (FieldController.inField && !LevelCompletedWindow.IsInstantiatedAndShown()) {
				return;
			}
		}
		// Epic quests are queued only once completed and only when epic quests are unlocked.
		if (quest.metatype == QuestData.QuestMetatype.Epic) {
			if (!quest.isCompleted || !UserDataStorage.EpicQuestUnlock) {
				return;
			}
		}
		// A repeat report for a queued quest restarts its timer instead of adding a duplicate, so
		// a burst of updates gives one popup, 0.2 s after the last report.
		if (_progressStack.Find(x => x.quest == quest) != null) {
			_progressStack.Find(x => x.quest == quest).timeout = 0;
		} else {
			_progressStack.Add(new WaitProgressElement(quest, 0f));
		}
	}
	
	private static QuestProgressElement CreateProgressElement(QuestData quest)
	{
		GameObject prefab = quest.metatype == QuestData.QuestMetatype.Script ? sceneryQuestProgressElementPrefab : questProgressElementPrefab;
		GameObject element = GameObject.Instantiate(prefab) as GameObject;
		element.transform.parent = instance.transform;
		element.transform.localScale = prefab.transform.localScale;
		element.transform.localRotation = prefab.transform.localRotation;
		QuestProgressElement qp = element.GetComponent<QuestProgressElement>();
		qp.InitQuestProgress(quest);
		return qp;
	}
	private void ShowProgress(List<QuestData> quests)
	{
		// First element of an empty column: running fade tweens, including a pending hide, are
		// killed and the fade slides to the origin at alpha 0.77.
		if (_progressElements == null 
			|| _progressElements.Count == 0) 
		{
			HOTween.Kill(_fade);
			HOTween.Kill( _fade.GetComponent<UISprite>() );
			HOTween.To(_fade, PROGRESS_SHIFT_TIME, new TweenParms().Prop("localPosition", new Vector3(0, 0)));
			HOTween.To(_fade.GetComponent<UISprite>(), PROGRESS_SHIFT_TIME, new TweenParms().Prop("alpha", 0.77f));
		}
		// Despite its name this ends up as the highest y among current elements, or 0 if there are
		// none. For example, with one element at y 0, two new quests go to y 85 and 170.
		float bottom_y = 0;
		if (_progressElements == null) {
			_progressElements = new List<QuestProgressElement>();
		}
		for (int i = 0; i < _progressElements.Count; i++) {
			if (_progressElements[i].transform.localPosition.y > bottom_y) bottom_y = _progressElements[i].transform.localPosition.y;
		}
		for (int i = 0; i < quests.Count; i++) {
			QuestProgressElement el = CreateProgressElement(quests[i]);
			// It looks like z is turning over 0 while one is going down (closing);
			el.transform.localPosition = new Vector3(0, PROGRESS_GAP * (i + 1) + bottom_y, -0.5f - zBuffer);
			zBuffer++;
			_progressElements.Add(el);
			el.StartCountDown();
		}
		ShiftElementsDown();
	}
	
	private void ShiftElementsDown()
	{
		if (_progressElements == null) {
			_progressElements = new List<QuestProgressElement>();
		}
		float top_y = float.MinValue;
		for (int i = 0; i < _progressElements.Count; i++) {
			HOTween.Kill(_progressElements[i].transform);
			if (_progressElements[i].transform.localPosition.y > top_y) top_y = _progressElements[i].transform.localPosition.y;
		}
		// Running position tweens were killed above, so targets come from current positions.
		// Duration scales with distance at 0.5 s per 85 units; a top at 170 slides down in 1 s.
		float shift_time = top_y / PROGRESS_GAP * PROGRESS_SHIFT_TIME;
		for (int i = 0; i < _progressElements.Count; i++) {
			HOTween.To(_progressElements[i].transform, shift_time, new TweenParms().Prop("localPosition", _progressElements[i].transform.localPosition - new Vector3(0, top_y, 0)));
		}
	}

	void Update()
	{
		if (_progressStack != null && _progressStack.Count > 0) {
			for (int i = _progressStack.Count - 1; i > -1; i--) {
				_progressStack[i].timeout += Time.deltaTime;
			}
			if (!TutorialListener.HasVisibleTutorials && !ShowingBlocked) {
				// Only entries that waited longer than 0.2 s are shown, and the rest stay queued.
				// While blocked, entries keep aging and are then shown all at once.
				ShowProgress(_progressStack.FindAll(x => x.timeout > STACK_RESOLUTION_TIMEOUT).ConvertAll(x => x.quest));
				_progressStack = _progressStack.FindAll(x => x.timeout <= STACK_RESOLUTION_TIMEOUT);
			}
		}
	}
}
