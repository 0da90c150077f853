/*
 * Toggles a check mark sprite's visibility on click, keeping the flag and sprite in step.
 */
using UnityEngine;

public class CheckBox : MonoBehaviourExt
{
	private bool check;

	public UISprite Check_Sprite;

	private void OnClick()
	{
		this.SetCheck(!this.check);
	}

	public void SetCheck(bool _check)
	{
		this.check = _check;
		this.Check_Sprite.gameObject.SetActive(this.check);
	}
}
