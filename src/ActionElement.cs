/*
 * Shows one ActionData entry as a row with a time text and an optional button. InitAction stores
 * the action and binds the button: either to switch to the action's target window, or, in
 * close-only mode, to hide the ActionWindow. Update rewrites the time text every frame from the
 * stored action, so InitAction must run before the first Update. TweenToAlpha fades this object's
 * UIPanel, either instantly or through HOTween.
 */
using UnityEngine;
using System;
using Holoville.HOTween;

public class ActionElement : MonoBehaviourExt {
    UILabel __timeString;

    UILabel _timeString {
        get {
            if( __timeString == null) {
                __timeString = transform.Find("Time_TF").GetComponent<UILabel>();
            }
            return __timeString;
        }
    }

    GameObject __button;

    GameObject _button {
        get {
            if( __button == null) {
                __button = transform.Find("ActionButton").gameObject;
            }
            return __button;
        }
    }


    ActionData _curAction;

    public void InitAction (ActionData data, bool onlyCloseAction = false) {
        _curAction = data;
        if (!onlyCloseAction) {
            ButtonEventListener.AddFunctionToButton (_button, OnButtonClicked);
        } else {
            Common.VoidDelegate onClose = () => {
                WindowManager.HideWindow(WindowScriptCore<ActionWindow>.NAME, true);
            };
            ButtonEventListener.AddFunctionToButton (_button, onClose);
        }
        // The button is bound in both modes but shown only when the action reports HasButton.
        _button.SetActive(_curAction.HasButton);
        // Line breaks in the time string become spaces so the text stays on one line; Update
        // repeats this conversion.
        _timeString.text = _curAction.GetTimeString().Replace("\n", " ");
    }


    /// <summary>
    /// When both time and delay are zero, the alpha is set at once without starting a tween;
    /// otherwise HOTween animates the panel's alpha after the delay. Both paths need a UIPanel on
    /// this same object.
    /// </summary>
    public void TweenToAlpha(float alpha, float time, float delay = 0) {
        if (time == 0 && delay == 0) {
            GetComponent<UIPanel>().alpha = alpha;
            return;
        }
        HOTween.To (GetComponent<UIPanel> (), time, new TweenParms ().Prop ("alpha", alpha).Delay (delay));
    }

    void Update() {
        _timeString.text = _curAction.GetTimeString().Replace("\n", " ");
    }

    void OnButtonClicked() {
        ChangeWindowHandler.SwitchToWindow (_curAction.MoveToWindow, null);
    }


}
