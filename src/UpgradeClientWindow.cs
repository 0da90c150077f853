/*
 * Binds its one button on Start so that a click opens VersionHelper's link string through
 * MyUtil.OpenUrlFunction.
 */
using UnityEngine;

public class UpgradeClientWindow : WindowScriptCore<UpgradeClientWindow> {

	GameObject Button
	{
		get
		{
			if (_Button == null)
			{
				_Button = transform.Find("UpradeButton").gameObject;
			}
			return _Button;
		}
	}
	GameObject _Button;

	void Start()
	{
		ButtonEventListener.AddFunctionToButton(Button, OnButtonClicked);
	}

	void OnButtonClicked()
	{
		MyUtil.OpenUrlFunction(VersionHelper.GetLinkString());
	}
}
