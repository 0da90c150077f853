using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// The non-generic part of every window: its shown state, showing and hiding (with their
/// tweens), screen resizing, and the way back to the map. WindowManager keeps the windows as
/// this type.
/// </summary>
public class WindowScript : MonoBehaviourExt
{
    const float TWEEN_TIME = 0.2f;
    const float DEPTH_SHIFT = 100f;

    public bool isShown { get; internal set; }
    public bool isResized { get; private set; }
    bool depthed;

    public virtual void Show()
    {
        gameObject.SetActive(true);
        isShown = true;
        if (!isResized)
            Resize();
    }

    public virtual void Hide()
    {
        isShown = false;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Places the window's parts for the current screen; overrides call this last.
    /// </summary>
    public virtual void Resize()
    {
        isResized = true;
    }

    internal void ScreenChanged()
    {
        isResized = false;
        if (isShown)
            Resize();
    }

    /// <summary>
    /// Fades the window in over time, and its fade sprite (if any) up to the alpha it has.
    /// </summary>
    public virtual void tweenShow(UISprite fade = null, float time = TWEEN_TIME)
    {
        UIPanel panel = GetComponent<UIPanel>();
        panel.alpha = 0f;
        HOTween.To(panel, time, new TweenParms().Prop("alpha", 1f));
        if (fade != null)
        {
            float alpha = fade.alpha;
            fade.alpha = 0f;
            HOTween.To(fade, time, new TweenParms().Prop("alpha", alpha));
        }
    }

    public virtual void TweenHide()
    {
        TweenHideAndSetIsShown(true, true);
    }

    /// <summary>
    /// Fades the window out; it counts as hidden at once when setHidden, and is switched off at the
    /// end of the fade when deactivate.
    /// </summary>
    public void TweenHideAndSetIsShown(bool setHidden, bool deactivate)
    {
        if (setHidden)
            isShown = false;
        HOTween.To(GetComponent<UIPanel>(), TWEEN_TIME, new TweenParms().Prop("alpha", 0f).OnComplete(delegate
        {
            if (deactivate && !isShown)
                gameObject.SetActive(false);
        }));
    }

    /// <summary>
    /// True while a shown window lies in front of this one (nearer the camera).
    /// </summary>
    public virtual bool HasWindowsOverThis()
    {
        float deep = transform.localPosition.z;
        foreach (var w in WindowManager.instance.windows)
        {
            if (w.Value != this && w.Value.isShown && w.Value.transform.localPosition.z < deep)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Moves the window behind the others while another window is shown over it, and back.
    /// </summary>
    public void SetDepthed(bool value)
    {
        if (depthed == value)
            return;
        depthed = value;
        transform.localPosition += new Vector3(0f, 0f, value ? DEPTH_SHIFT : -DEPTH_SHIFT);
    }

    /// <summary>
    /// Leaves the battle from the window named from: the army put back and saved as the level's end
    /// does (the victory's exit, from CaptureInfoWindow, has done so), the field closed, the level's captures
    /// forgotten, every window hidden, a rank's deferred refill made and the map shown, under the window the caller may open next.
    /// The callers' second argument is read by nothing: the PvP defeat window's four exits pass
    /// false, and three of them open a window over the map.
    /// </summary>
    public void GoToMap(string from, bool unused = true)
    {
        Debug.Log("GoToMap from " + from);
        WindowManager.HideAllWindows();
        if (from != WindowScriptCore<CaptureInfoWindow>.NAME)
        {
            FieldArmyController.instance.CheckForTransformBackAndUnsummonAll();
            FieldArmyController.instance.ResurrectArmyOnLevelEnd();
            UserDataStorage.SaveCurrentUserData();
        }
        CaptureInfoWindow.ForgetCapture();
        FieldCreator.instance.ClearField(false);
        FieldController.CloseBattlefield();
        FieldController.inField = false;
        if (NewLevelWindow.refillEnergyAndRageOnGoToMap)
        {
            // the refill a rank reached in the fight has deferred to here (NewLevelWindow)
            NewLevelWindow.refillEnergyAndRageOnGoToMap = false;
            NewLevelWindow.RefillEnergyAndRage();
        }
        WindowManager.ShowWindow(MapWindow.NAME);
    }

    public void GoToMapBeforeReset(string from)
    {
        GoToMap(from, false);
    }

    /// <summary>
    /// After a PvP battle, offers to befriend the opponent when the server allowed it.
    /// </summary>
    public void TryFriendPvP_Opponent()
    {
        if (JalviRo.Can_Add_PvP_Opponent_ToFriends && JalviRo.PvPPlayer_Friend != null)
            InviteOpponentWindow.ShowInviteOpponentWindow(JalviRo.PvPPlayer_Friend);
    }
}
