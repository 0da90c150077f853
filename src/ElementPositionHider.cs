/*
 * Hides the listed ElementTweenShow items while this object's position lies inside the screen
 * bounds, and shows them again when it is outside, checking every frame. Any side check can be
 * switched off, in which case that side always counts as inside.
 */
using System.Collections.Generic;

public class ElementPositionHider : MonoBehaviourExt {

	public List<ElementTweenShow> ItemsToHide;
	public bool leftCheck = true;
	public bool rightCheck = true;
	public bool topCheck = true;
	public bool bottomCheck = true;

	void OnEnable() {
		if (ItemsToHide == null) return;
		if (((transform.position.x >  Initializer.instance.LeftScreenPos())||(!leftCheck))&&
        ((transform.position.x <  Initializer.instance.RightScreenPos())||(!rightCheck))&&
        ((transform.position.y >  Initializer.instance.BottomScreenPos())||(!bottomCheck))&&
        ((transform.position.y <  Initializer.instance.TopScreenPos())||(!topCheck))) {
			foreach (var el in ItemsToHide) {
				// On enable the hide is forced so the items vanish at once, and HideOnEnable
				// covers items whose Init has not run yet.
				el.TweenHide(true);
				el.HideOnEnable();
			}
		} else {
			foreach (var el in ItemsToHide) if (el.hided) el.TweenShow();
		}
	}

	void Update() {
		if (ItemsToHide == null) return;
		if (((transform.position.x >  Initializer.instance.LeftScreenPos())||(!leftCheck))&&
        ((transform.position.x <  Initializer.instance.RightScreenPos())||(!rightCheck))&&
        ((transform.position.y >  Initializer.instance.BottomScreenPos())||(!bottomCheck))&&
        ((transform.position.y <  Initializer.instance.TopScreenPos())||(!topCheck))) {
			foreach (var el in ItemsToHide) {
				if (!el.hided) el.TweenHide();
			}
		} else {
			foreach (var el in ItemsToHide) if (el.hided) el.TweenShow();
		}
	}
	
}
