/*
 * On enable on the field, finds the monster on each listed tile coordinate, checking enemies first
 * and then own units. It bobs each one by tweenVector in local space, over and over. Each cycle is
 * an ease-out tween to the offset position followed by an ease-in tween back, after which
 * TweenMonster starts again. A monster's loop stops when it is dragged or the component is
 * disabled; with dragBreak, all loops stop once any drag begins.
 */
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class ElementMonstersTweener : MonoBehaviourExt {
	public List<UnityEngine.Vector2> monstersTween;
	public UnityEngine.Vector3 tweenVector = UnityEngine.Vector3.zero;
	public float tweenTime = 1f;
	public bool inField = true;
	public bool dragBreak;
	bool tweening;
	bool forceBreak;

	void OnEnable() {
		if (inField && FieldController.inField) {
			tweening = true;
			forceBreak = false;
			foreach (var monsCoord in monstersTween) {
				FieldMonster monsInField = FieldUtils.EnemyOnTile(monsCoord, false);
				if (monsInField == null) monsInField = FieldUtils.UnitOnTile(monsCoord);
				if (monsInField != null) TweenMonster(monsInField);
			}
		}
	}
	void OnDisable() {
		tweening = false;
	}

	/// <summary>
	/// Only polled while tweening, and forceBreak stays set until the next OnEnable.
	/// </summary>
	void Update() {
		if (tweening && dragBreak) {
			if (MonsterActionBehaviour<MoveBehaviour>.instance.draggingMonster != null) {
				forceBreak = true;
				tweening = false;
			}
		}
	}

	void TweenMonster(Monster monsterToTween) {
		// Checked here and in both callbacks, so a monster picked up for dragging stops where it
		// is after the current leg.
		if (monsterToTween == MonsterActionBehaviour<MoveBehaviour>.instance.draggingMonster || forceBreak) return;
		if ((!tweening) || (monsterToTween == null)) return;

		Common.VoidDelegate toCoToTween = () => {
			TweenMonster(monsterToTween);
		};

		// Taken fresh each cycle; because every cycle returns here, the rest position stays the
		// same from one cycle to the next.
		UnityEngine.Vector3 Shift = monsterToTween.transform.localPosition;
		UnityEngine.Vector3 StartPosition = monsterToTween.transform.localPosition + tweenVector;

		TweenDelegate.TweenCallback OnBounceOutCompleted = () => {
			if (monsterToTween == MonsterActionBehaviour<MoveBehaviour>.instance.draggingMonster || forceBreak) return;
			if (monsterToTween != null) HOTween.Kill(transform);
			if (toCoToTween != null) toCoToTween();
		};
		
		TweenDelegate.TweenCallback OnBounceInCompleted = () => {
			if (monsterToTween == MonsterActionBehaviour<MoveBehaviour>.instance.draggingMonster || forceBreak) return;
			if (monsterToTween == null) {OnBounceOutCompleted(); return;}
			HOTween.To(monsterToTween.transform, tweenTime, new TweenParms()                                    // uses HOTween and its TweenParms
				.Prop("localPosition", Shift)
				.Ease(EaseType.EaseInCubic)
				.OnComplete(OnBounceOutCompleted));
		};

		HOTween.To(monsterToTween.transform, tweenTime, new TweenParms()                                    // uses HOTween and its TweenParms
			.Prop("localPosition", StartPosition)
			.Ease(EaseType.EaseOutCubic)
			.OnComplete(OnBounceInCompleted));		

	}
}
