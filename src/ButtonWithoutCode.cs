/*
 * Makes a button open a URL when clicked, set in the inspector either directly or as a
 * localization key.
 */
using UnityEngine;

public class ButtonWithoutCode : MonoBehaviour 
{
	public string OpenLink = "";
	public string OpenLinkFromLocalization = "";

    void Start()
    {	
		// The handler is registered once, in Start.
		ButtonEventListener.AddFunctionToButton(gameObject, onButtonClick);

    }

    void Update()
    {

    }

    private void onButtonClick()
    {
        // A direct OpenLink wins. The localization key is used only when OpenLink is empty, and
        // with both empty a click does nothing.
        if(!string.IsNullOrEmpty(OpenLink))
        {
            MyUtil.OpenUrlFunction(OpenLink);
        }
        else if (!string.IsNullOrEmpty(OpenLinkFromLocalization))
        {
			string url = Localization.instance.Get(OpenLinkFromLocalization);
			
            MyUtil.OpenUrlFunction(url);
        }
    }
}
