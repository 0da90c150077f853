/*
 * Runs a serialized list of timed steps on this GameObject, then starts the same sequence on each
 * child tweener, so one call starts a whole tree. Enable and disable steps switch the GameObject
 * on or off, either at once or after their delay through Initializer.WaitForProcedure. Every other
 * step becomes a linear HOTween tween of a named property on the Transform, UILabel or UISprite.
 * Delays are never added together, so a child step and a parent step with equal delays start at
 * the same moment.
 */
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;

public class IntroTweener : MonoBehaviour {
	[System.Serializable]
	public class IntroTweenParam {
		public TweenType type;
		public ValueParam param;
		public string paramName;
		public Vector3 vectorVal;
		public float val;
		public Color colorVal;
		public float time;
		public float delay;
	}

	public enum TweenType {
		ElementTransform,
		ElementSprite,
		ElementLabel,
		ElementEnable,
		ElementDisable
	}

	public enum ValueParam {
		pFloat,
		pVector3,
		pColor
	}

	public List<IntroTweenParam> tweens;
	public List<IntroTweener> childTweens;

	public virtual void StartTweens() {
		foreach (IntroTweenParam itp in tweens) {
			// Enable and disable steps never reach the tween code below, so their paramName,
			// values and time are ignored.
			if (itp.type == TweenType.ElementDisable) {
				Common.VoidDelegate callback = delegate() {
					gameObject.SetActive(false);
				};
				
				if (itp.delay == 0) {
					callback();
				} else {
					Initializer.WaitForProcedure(itp.delay, callback);
				}

				continue;
			}

			if (itp.type == TweenType.ElementEnable) {
				Common.VoidDelegate callback = delegate() {
					gameObject.SetActive(true);
				};
				
				if (itp.delay == 0) {
					callback();
				} else {
					Initializer.WaitForProcedure(itp.delay, callback);
				}
				
				continue;
			}

			// Transform is the fallback target, and the Transform case sets it explicitly as well.
			object go_target = transform;
			switch (itp.type) {
			case TweenType.ElementTransform:
				go_target = transform;
				break;
			case TweenType.ElementLabel:
				go_target = GetComponent<UILabel>();
				break;
			case TweenType.ElementSprite:
				go_target = GetComponent<UISprite>();
				break;
			}

			// The boxed value is picked by param, not by type, so paramName must name a property
			// of that value type on the chosen target. For example, pColor with "color" on a
			// UILabel tweens to colorVal.
			object param_val = itp.vectorVal;
			switch (itp.param) {
			case ValueParam.pFloat:
				param_val = itp.val;
				break;
			case ValueParam.pVector3:
				param_val = itp.vectorVal;
				break;
			case ValueParam.pColor:
				param_val = itp.colorVal;
				break;
			}

			// time is the tween duration and delay postpones its start.
			HOTween.To(go_target, itp.time, new TweenParms().Prop(itp.paramName, param_val).Delay(itp.delay).Ease(EaseType.Linear));
		}

		// Children are started only after every step here has been started or scheduled.
		foreach (IntroTweener it in childTweens) {
			it.StartTweens();
		}
	}
}
