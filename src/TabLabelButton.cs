using UnityEngine;

/// <summary>
/// A tab with a title label ("Label") and a text label ("Text") set from localization keys.
/// </summary>
public class TabLabelButton : TabButton
{
	public void SetButtonLabelKey(string key)
	{
		transform.Find("Label").GetComponent<UILabel>().text = Localization.instance.Get(key);
	}

	public void SetButtonTextKey(string key)
	{
		transform.Find("Text").GetComponent<UILabel>().text = Localization.instance.Get(key);
	}

	public void SetInteractive(bool interactive)
	{
		buttonCollider.enabled = interactive;
	}
}
