/*
 * Flashes the child "Blink" sprite. Its alpha rises from 0 to 0.5 in 0.05 s, then after a 0.05 s
 * delay falls back to 0 over 0.1 s. The callback then runs and the object is deactivated. The
 * instance is found under the GUI root by name, or set by Start.
 */
using UnityEngine;

public class SocialBlink : MonoBehaviour
{
#region Singleton

    private static SocialBlink _instance;

    public static SocialBlink instance
    {
        get { return _instance ?? (_instance = Initializer.GUI_Root.transform.Find("SocialBlink").GetComponent<SocialBlink>()); }
    }

    private UISprite _blink;
    private UISprite blink
    {
        get { return _blink ?? (_blink = transform.Find("Blink").GetComponent<UISprite>()); }
    }

#endregion

#region comfort method

	public void ShowBlinkWithDelegate(Common.VoidDelegate onBlinked)
    {
		gameObject.SetActive(true);

        blink.alpha = 0;
        
        Holoville.HOTween.Core.TweenDelegate.TweenCallback pause = delegate() 
        {

            Holoville.HOTween.Core.TweenDelegate.TweenCallback back = delegate() 
            {
                if(onBlinked != null) onBlinked();
	            // The object is deactivated only after onBlinked returns.
	            gameObject.SetActive(false);
            };
            Holoville.HOTween.HOTween.To(blink, 0.1f, new Holoville.HOTween.TweenParms().Prop("alpha", 0).Delay(0.05f).OnComplete(back));
        };
        Holoville.HOTween.HOTween.To(blink, 0.05f, new Holoville.HOTween.TweenParms().Prop("alpha", 0.5f).OnComplete(pause));
    }
#endregion

#region Mono

    void Start()
    {
        if(_instance == null)
            _instance = this;

		// The object starts hidden; ShowBlinkWithDelegate activates it for each flash.
		gameObject.SetActive(false);
    }
#endregion
}
