/*
 * Tab button that also shows sort direction; SetState sets chosen and direction together, leaving
 * one of the ascend and descend sprites active.
 */
using UnityEngine;

public class SortTabButton : TabButton {

	public UISprite ascendSprite;
	public UISprite descendSprite;

	private bool isAscend;

	public void SetState(bool chosen, bool ascend) {
		SetChosen(chosen);
		SetAscend(ascend);
	}

	private void SetAscend(bool ascend) {
		ascendSprite.gameObject.SetActive(ascend);
		descendSprite.gameObject.SetActive(!ascend);
		isAscend = ascend;
	}

	public bool IsAscend() {
		return isAscend;
	}

	/// <summary>
	/// The collider stays enabled after base.SetChosen, so a chosen tab still takes clicks.
	/// </summary>
	public override void SetChosen(bool chosen) {
		base.SetChosen(chosen);
		buttonCollider.enabled = true;
	}
	
	/// <summary>
	/// Highlighting swaps to the chosen sprite and scales the background by CHOSEN_BG_SCALE,
	/// without calling the base method.
	/// </summary>
	public override void SetHightlighted(bool hightlighted) {
		background.spriteName = hightlighted ? chosen_sprite : normal_sprite;
		background.transform.localScale = hightlighted ? backgroundScale * CHOSEN_BG_SCALE : backgroundScale;
	}
}
