/*
 * Moves the transform's local position out by MoveStep and back again with eased HOTween tweens,
 * looping until the object is disabled. With onlyOneIteration it stops after the outward leg.
 * OnEnable starts the loop after Delay, and each tween's completion callback starts the next leg.
 * isMoving keeps a re-enable from starting a second loop while one is still running.
 */
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class ElementLoopBackMover : MonoBehaviourExt {
	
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

	/// <summary>
	/// With Delay zero or less the start position is captured now; otherwise MoveIn captures it
	/// once the wait is over.
	/// </summary>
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
		HOTween.To(transform, MoveTime, new TweenParms()                                    // uses HOTween and its TweenParms
			.Prop("localPosition", StartPosition)	
			.OnComplete(()=>{
                // stopRequired is checked only after the return leg, so a stopped loop always ends
                // back at the start position.
                if (stopRequired) { 
                    isMoving = false;
                } else {
                    MoveIn();
                }
            })
			.Ease(easing)); 
	}
}
