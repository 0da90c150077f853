using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// A message that rises and fades over the screen. The comic one (a speech frame) may stay
/// until tapped; showMessage runs onEnd once the text has faded.
/// </summary>
public class FlyMessageWindow : WindowScriptCore<FlyMessageWindow>
{
    const float FLY_TIME = 1.5f;
    const float FLY_HEIGHT = 100f;

    UILabel Text_TF { get { return transform.Find("Text_TF").GetComponent<UILabel>(); } }
    GameObject Comika { get { return transform.Find("Comika").gameObject; } }

    void Start()
    {
        ButtonEventListener.AddFunctionToButton(Comika, delegate { WindowManager.HideWindow(NAME); });
    }

    public void showMessage(string text, Common.VoidDelegate onEnd)
    {
        Fly(text, false, onEnd);
    }

    /// <summary>
    /// stay keeps the frame up until it is tapped; fly lets the text rise.
    /// </summary>
    public void showComikaMessage(string text, bool stay = false, bool fly = false)
    {
        if (stay)
        {
            WindowManager.ShowWindow(NAME);
            Comika.SetActive(true);
            Text_TF.text = text;
            Text_TF.alpha = 1f;
            return;
        }
        Fly(text, true, null, fly);
    }

    void Fly(string text, bool comika, Common.VoidDelegate onEnd, bool rise = true)
    {
        WindowManager.ShowWindow(NAME);
        Comika.SetActive(comika);
        UILabel label = Text_TF;
        label.text = text;
        label.alpha = 1f;
        label.transform.localPosition = Vector3.zero;
        HOTween.Kill(label);
        HOTween.Kill(label.transform);
        if (rise)
            HOTween.To(label.transform, FLY_TIME, new TweenParms().Prop("localPosition", new Vector3(0f, FLY_HEIGHT, 0f)));
        HOTween.To(label, FLY_TIME, new TweenParms().Prop("alpha", 0f).OnComplete(delegate
        {
            WindowManager.HideWindow(NAME);
            if (onEnd != null)
                onEnd();
        }));
    }
}
