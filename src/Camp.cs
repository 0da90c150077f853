/*
 * Map camp marker that finds its child "CampSuit" sprite and "torch" object by name the first time
 * each is used and caches them. Callers can switch the torch on or off, or fade the whole marker
 * out and destroy it.
 */
using UnityEngine;

public class Camp : MonoBehaviourExt
{
    private UISprite _suit;

    private GameObject _effect;

    public Vector2 Coords;

    public Stage Data;

    private UISprite suit
    {
        get
        {
            if (_suit == null)
            {
                _suit = transform.Find("CampSuit").GetComponent<UISprite>();
            }
            return _suit;
        }
    }

    private GameObject effect
    {
        get
        {
            return _effect ?? (_effect = transform.Find("torch").gameObject);
        }
    }

    public void SetActive(bool active)
    {
        effect.SetActive(active);
    }

    /// <summary>
    /// The torch is hidden first. The object's UIPanel alpha then fades to 0 over 0.5 s, and the
    /// object is destroyed only when that tween completes.
    /// </summary>
    public void TweenDestroy()
    {
        effect.SetActive(false);
        Holoville.HOTween.Core.TweenDelegate.TweenCallback onComplete = delegate
        {
            Object.Destroy(gameObject);
        };
        Holoville.HOTween.HOTween.To(GetComponent<UIPanel>(), 0.5f, new Holoville.HOTween.TweenParms().Prop("alpha", 0).OnComplete(onComplete));
    }
}
