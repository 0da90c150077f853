/*
 * Tweens the local position out by a step and then snaps it back to the start, so the motion
 * repeats in one direction rather than going back and forth. OnEnable starts it after Delay, and
 * stopRequired, set by OnDisable, ends the loop after the current leg. GetMoveStep is virtual, so
 * subclasses can choose a new target for each leg.
 */
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class ElementLoopMover : MonoBehaviourExt {
	
	public float MoveTime = 2f;
	public UnityEngine.Vector3 MoveStep;
    public float Delay;
	public EaseType easing;

	private UnityEngine.Vector3 _StartPosition;
	private UnityEngine.Vector3 StartPosition {
		get { return _StartPosition; }
		set { _StartPosition = value; }
	}

	public bool isMoving;
	public bool stopRequired;
	public bool onlyOneIteration = false;

	void OnEnable() {
		if (!isMoving)
            if (Delay <= 0)
                StartPosition = transform.localPosition;
		stopRequired = false;
		if (!isMoving)
            Initializer.WaitForProcedure(Delay, () => {
                MoveIn();
            });
	}

	void OnDisable() {
		stopRequired = true;
	}

	public void MoveIn() {
		isMoving = true;
        if (Delay > 0)
            StartPosition = transform.localPosition;
		HOTween.To(transform, MoveTime, new TweenParms()                                    // uses HOTween and its TweenParms
			.Prop("localPosition", StartPosition + GetMoveStep())	
			.OnComplete(()=>{EndMoving();})
			.Ease(easing)); 
	}

	protected virtual UnityEngine.Vector3 GetMoveStep() {
		return MoveStep;
	}
	
	public void EndMoving() {
		if (onlyOneIteration) {
			isMoving = false;
			return;
		}
        // The reset happens even when stopping, so the object comes to rest at its start position.
        transform.localPosition = StartPosition;
        if (stopRequired) { 
            isMoving = false;
        } else {
            MoveIn();
        }
	}
}
