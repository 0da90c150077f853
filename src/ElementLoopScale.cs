/*
 * Pulses the transform's local scale: it tweens up by MoveStep, then back down to the starting
 * scale, and repeats until OnDisable sets stopRequired. With onlyOneIteration it stops after the
 * growth leg. Awake records the first scale as defaultSize, and each ScaleIn restores that size
 * before tweening, so every pulse starts from the same base. makePerfect lets outside code resize
 * the object while tweens are paused, then adopts the new size as the base.
 */
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class ElementLoopScale : MonoBehaviourExt {
	
	public float MoveTime = 2f;
	public UnityEngine.Vector3 MoveStep = new UnityEngine.Vector3(3, 3, 3);
    public float Delay;
	public EaseType easing;
    UnityEngine.Vector3 defaultSize = UnityEngine.Vector3.zero;
    
	private UnityEngine.Vector3 _StartScalse;
	private UnityEngine.Vector3 StartScalse {
		get { return _StartScalse; }
		set { _StartScalse = value; }
	}

	public bool isScaling;
	public bool stopRequired;
	public bool onlyOneIteration = false;

	void OnEnable() {
        if (!gameObject.activeInHierarchy) return;
		stopRequired = false;
		if (!isScaling)
            Initializer.WaitForProcedure(Delay + 0.1f, () => {
                ScaleIn();
            });
	}

    void Awake() {
        // defaultSize stays zero until this point, and ScaleIn skips its reset while it is zero.
        if (defaultSize == UnityEngine.Vector3.zero) defaultSize = transform.localScale;
    }

	void OnDisable() {
		stopRequired = true;
	}

    public void SetStartScale() {
		StartScalse = transform.localScale;
    }

    public void makePerfect(Common.VoidDelegate curDelegate) {
        // An inactive or disabled object just runs the delegate, and the resulting scale is not
        // adopted as the base.
        if (!gameObject.activeInHierarchy || !gameObject.activeSelf || !this.enabled) {
            curDelegate();
            return;
        }
        // HOTween.Pause and HOTween.Play with no target act on all tweens, not only this object's.
        HOTween.Pause();
        // Appended so it runs after the caller's code; the scale that code leaves behind becomes
        // the new defaultSize and start scale.
        curDelegate += () => {
            defaultSize = transform.localScale;
    		StartScalse = transform.localScale;
            HOTween.Play();
        };
        curDelegate();
    }

	void ScaleIn() {
		isScaling = true;
		if ((transform.localScale != defaultSize)&&(defaultSize != UnityEngine.Vector3.zero)) transform.localScale = defaultSize;
		StartScalse = transform.localScale;
		HOTween.To(transform, MoveTime, new TweenParms()                                    // uses HOTween and its TweenParms
			.Prop("localScale", StartScalse + GetMoveStep())	
			.OnComplete(()=>{EndScaling();})
			.Ease(easing)); 
	}

	UnityEngine.Vector3 GetMoveStep() {
		return MoveStep;
	}
	
	void EndScaling() {
		if (onlyOneIteration) {
			isScaling = false;
			return;
		}
		HOTween.To(transform, MoveTime, new TweenParms()                                    // uses HOTween and its TweenParms
			.Prop("localScale", StartScalse)	
			.OnComplete(()=>{
		        if (stopRequired) { 
		            isScaling = false;
		        } else {
		            ScaleIn();
		        }
            })
			.Ease(easing)); 
	}
}
