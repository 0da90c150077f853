/*
 * Reports newly met monsters on the battlefield, either by opening the new-enemy window at once or
 * by stacking clickable icons. While the level named by
 * MapLevelDataObscured.new_enemy_force_show_level is not completed, AddNewMonster opens the window
 * directly; after that it pushes the existing icons up by ElementsGap and adds a new icon at the
 * origin. InformForwardMove counts down each icon's turns and fades it out at zero, and clicking
 * an icon removes it, closes the gap and opens the window. The list _newEnemiesElements is kept in
 * step with the live icon objects by every method.
 */
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class NewEnemyController : MonoBehaviourExt {
	/// <summary>
	/// Pairs a spawned icon object with its monster id and the forward moves it has left.
	/// </summary>
	private class NewEnemyIcon {
		public int id;
		public int turns;
		public GameObject element;

		public NewEnemyIcon(int id, int turns, GameObject element) {
			this.id = id;
			this.turns = turns;
			this.element = element;
		}
	}

	private const float ElementsGap = 150f;
	private const float TweenTime = .5f;
	/// <summary>
	/// Each icon lasts three forward moves: turns go 3, 2, 1, 0, and the third InformForwardMove
	/// call starts its fade.
	/// </summary>
	private const int DestroyTurns = 3;

	private GameObject _newEnemyElementPrefab;
	private readonly List<NewEnemyIcon> _newEnemiesElements = new List<NewEnemyIcon>();

	public static NewEnemyController instance { get {return WindowScriptCore<BattlefieldWindow>.instance.NewEnemiesController;} }
	/// <summary>
	/// Loaded from Resources on first use and cached, so later calls do not load it again.
	/// </summary>
	private GameObject NewEnemyElementPrefab { get {return _newEnemyElementPrefab ?? (_newEnemyElementPrefab = Resources.Load<GameObject>("Prefabs/NewEnemyElement"));} }

	public void AddNewMonster(MonsterData mon) {
		if(!UserDataStorage.LevelCompleted(MapLevelDataObscured.new_enemy_force_show_level)) {
			FieldController.SetSoftAutoCompleteLevel(false);
			WindowScriptCore<BattlefieldWindow>.instance.SetSoftAutoComplete(false);
			WindowScriptCore<NewEnemyWindow>.instance.ShowNewMonster(mon);
			// The pause control is hidden and enablePauseAtHiding is set on the window only when
			// the field is paused and no level-completed window is shown.
			if(FieldController.instance.Paused && !WindowScriptCore<LevelCompletedWindow>.IsInstantiatedAndShown()) {
				WindowScriptCore<NewEnemyWindow>.instance.enablePauseAtHiding = true;
				WindowScriptCore<BattlefieldWindow>.instance.SetPauseVisible(false);
			}
			return;
		}
		foreach(NewEnemyIcon existing in _newEnemiesElements) {
			// Finishing any running move first makes each shift start from the final position, so
			// quick additions still stack icons exactly one gap apart, e.g. y 0, then 150, then
			// 300.
			HOTween.Complete(existing.element.transform);
			HOTween.To(existing.element.transform, TweenTime, new TweenParms().Prop("localPosition", existing.element.transform.localPosition + new Vector3(0f,ElementsGap,0f)));
		}
		GameObject el = (GameObject) Instantiate(NewEnemyElementPrefab);
		el.transform.parent = transform;
		el.transform.localScale = NewEnemyElementPrefab.transform.localScale;
		el.transform.localPosition = new Vector3(0f, 0f, 0f);
		NewEnemyIcon icon = new NewEnemyIcon(mon.monster_id, DestroyTurns, el);
		_newEnemiesElements.Add(icon);
		el.GetComponent<Monster>().Data = mon;
		// A click runs the same steps as the early-level path above, but first removes this icon
		// from the stack.
		Common.VoidDelegate del = () => {
			RemoveElement(icon);
			FieldController.SetSoftAutoCompleteLevel(false);
			WindowScriptCore<BattlefieldWindow>.instance.SetSoftAutoComplete(false);
			WindowScriptCore<NewEnemyWindow>.instance.ShowNewMonster(mon);
			if(FieldController.instance.Paused && !WindowScriptCore<LevelCompletedWindow>.IsInstantiatedAndShown()) {
				WindowScriptCore<NewEnemyWindow>.instance.enablePauseAtHiding = true;
				WindowScriptCore<BattlefieldWindow>.instance.SetPauseVisible(false);
			}
		};
		ButtonEventListener.AddFunctionToButton(el, del);
		// The icon starts transparent and fades in over TweenTime / 5, that is 0.1 seconds.
		el.GetComponent<UIPanel>().alpha = 0;		
		HOTween.Complete(el.GetComponent<UIPanel>());
		HOTween.To(el.GetComponent<UIPanel>(), TweenTime / 5, new TweenParms().Prop("alpha", 1));
	}

	public void InformForwardMove() {
		// Walks backwards so that removing an item does not shift items still to be visited.
		for(int i = _newEnemiesElements.Count - 1; i > -1; i--) {
			NewEnemyIcon icon = _newEnemiesElements[i];
			icon.turns--;
			if(icon.turns <= 0) {
				_newEnemiesElements.Remove(icon);
				TweenDelegate.TweenCallback newEnemyTweenCallback = () => {
					Destroy(icon.element);
				};
				HOTween.Complete(icon.element.GetComponent<UIPanel>());
				HOTween.To(icon.element.GetComponent<UIPanel>(), TweenTime, new TweenParms().Prop("alpha", 0).OnComplete(newEnemyTweenCallback));
			}
		}
	}

	public void Clear() {
		for(int i = _newEnemiesElements.Count - 1; i > -1; i--) {
			NewEnemyIcon icon = _newEnemiesElements[i];
			_newEnemiesElements.Remove(icon);
			Destroy(icon.element);
		}
	}

	public void SetHided(bool hided = true) {
		gameObject.SetActive(hided);
	}

	private void RemoveElement(NewEnemyIcon icon) {
		_newEnemiesElements.Remove(icon);
		for(int i = 0; i < _newEnemiesElements.Count; i++) {
			// Only icons above the removed one, which were added earlier and pushed up by later
			// additions, slide down one gap; newer icons below stay where they are.
			if(_newEnemiesElements[i].element.transform.localPosition.y > icon.element.transform.localPosition.y) {
				HOTween.Complete(_newEnemiesElements[i].element.transform);
				HOTween.To(_newEnemiesElements[i].element.transform, TweenTime, new TweenParms().Prop("localPosition", _newEnemiesElements[i].element.transform.localPosition - new Vector3(0f,ElementsGap,0f)));
			}
		}
		TweenDelegate.TweenCallback newEnemyTweenCallback = () => {
			Destroy(icon.element);
		};
		HOTween.Complete(icon.element.GetComponent<UIPanel>());
		HOTween.To(icon.element.GetComponent<UIPanel>(), TweenTime, new TweenParms().Prop("alpha", 0).OnComplete(newEnemyTweenCallback));
	}
}
