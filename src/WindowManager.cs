using System;
using System.Collections.Generic;
using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// Shows and hides the windows by name, keeps the fades (window change, back, front, cinema,
/// battle) and the back key, and leads a new player from the intro into the first levels.
/// Lives at GUI_Root/Anchor/Panel/WindowManager; the windows are its siblings.
/// </summary>
public class WindowManager : MonoBehaviour
{
    const float FADE_TIME = 0.25f;
    const float BACK_FADE_ALPHA = 151f / 255f;
    const float CINEMA_FADE_ALPHA = 0.6f;

    static readonly Dictionary<string, Common.VoidDelegate> loaders = new Dictionary<string, Common.VoidDelegate>();
    static readonly List<WindowScript> tempHidden = new List<WindowScript>();
    static Common.VoidDelegate backAction;
    static WindowManager _instance;

    public static WindowManager instance
    {
        get
        {
            if (_instance == null)
                _instance = Initializer.GUI_Root.transform.Find("Anchor/Panel/WindowManager").GetComponent<WindowManager>();
            return _instance;
        }
    }

    public static Transform WindowsRoot { get { return instance.transform.parent; } }

    public readonly Dictionary<string, WindowScript> windows = new Dictionary<string, WindowScript>();
    public bool WindowChangeFadeActive { get; private set; }
    public bool skipOneUnfade;
    Vector3? backFadePos;

    public int openedCount
    {
        get
        {
            int count = 0;
            foreach (WindowScript w in windows.Values)
                if (w.isShown)
                    count++;
            return count;
        }
    }

    UISprite Fade(string name) { return transform.Find(name).GetComponent<UISprite>(); }
    public UISprite BattleFade { get { return Fade("BattleFade"); } }
    UISprite WindowChangeFade { get { return Fade("WindowChangeFade"); } }
    UISprite BackFade { get { return Fade("BackFade"); } }
    UISprite FrontFade { get { return Fade("FrontFade"); } }
    UISprite CinemaFade { get { return Fade("CinemaFade"); } }

    /// <summary>
    /// True while a window covers the battle or the army view: the army view's own windows (team
    /// panel, backpack, and the fuse, sell and evolve windows shown with them) count as one.
    /// </summary>
    public static bool ShouldDisableClicksOnFieldObjects
    {
        get
        {
            int armyView = 0;
            foreach (string name in new[] { TeamPanelWindow.NAME, BackPackWindow.NAME, FuseWindow.NAME, SellWindow.NAME, EvolveWindow.NAME })
                if (instance.windows.TryGetValue(name, out WindowScript w) && w.isShown)
                    armyView++;
            return instance.openedCount - Mathf.Max(armyView - 1, 0) > 1 || instance.WindowChangeFadeActive;
        }
    }

    internal static void RegisterLoader(string name, Common.VoidDelegate loader)
    {
        loaders[name] = loader;
    }

    static WindowScript GetWindow(string name, bool load)
    {
        WindowScript w;
        if (!instance.windows.TryGetValue(name, out w) && load)
        {
            loaders[name]();
            w = instance.windows[name];
        }
        return w;
    }

    /// <summary>
    /// Shows the window named name (loading it if needed), then calls onShown. hideOthers hides
    /// every other window but except first; tween fades the window in.
    /// </summary>
    public static void ShowWindow(string name, Common.VoidDelegate onShown = null, bool forceMapWindowAlpha = false,
        bool tween = false, bool hideOthers = false, string except = "")
    {
        WindowScript w = GetWindow(name, true);
        if (hideOthers)
        {
            foreach (string other in new List<string>(instance.windows.Keys))
                if (other != name && other != except)
                    HideWindow(other);
        }
        w.gameObject.SetActive(true);
        // Show() sees the window as it was (a window that refreshes only when newly shown checks
        // isShown); it counts as shown after it
        w.Show();
        w.isShown = true;
        if (forceMapWindowAlpha)
            w.GetComponent<UIPanel>().alpha = 1f;
        if (tween)
            w.tweenShow();
        Debug.Log("Window shown: " + name);
        if (onShown != null)
            onShown();
    }

    /// <summary>
    /// Hides a shown window (force: also one that is not shown); animation fades it out first.
    /// </summary>
    public static void HideWindow(string name, bool force = false, bool animation = false)
    {
        WindowScript w = GetWindow(name, false);
        if (w == null || !(w.isShown || force))
            return;
        if (!animation)
        {
            w.Hide();
            return;
        }
        UIPanel panel = w.GetComponent<UIPanel>();
        HOTween.To(panel, FADE_TIME, new TweenParms().Prop("alpha", 0f).OnComplete(delegate
        {
            w.Hide();
            panel.alpha = 1f;
        }));
    }

    public static void HideAllWindows(string except = "", bool force = false, bool animation = false)
    {
        foreach (string name in new List<string>(instance.windows.Keys))
            if (name != except)
                HideWindow(name, force, animation);
    }

    /// <summary>
    /// Switches off every shown window but the one named, until TempShowAllHiddenWindows.
    /// </summary>
    public static void TempHideAllWindowsExept(string name)
    {
        foreach (KeyValuePair<string, WindowScript> w in instance.windows)
        {
            if (w.Key != name && w.Value.isShown && w.Value.gameObject.activeSelf)
            {
                w.Value.gameObject.SetActive(false);
                tempHidden.Add(w.Value);
            }
        }
    }

    public static void TempShowAllHiddenWindows()
    {
        foreach (WindowScript w in tempHidden)
            if (w != null && w.isShown)
                w.gameObject.SetActive(true);
        tempHidden.Clear();
    }

    /// <summary>
    /// Windows offer their close action here when the back key goes up; the last one offered runs
    /// at the end of the frame.
    /// </summary>
    public static void addDelegateToBackAction(Common.VoidDelegate action)
    {
        backAction = action;
    }

    void LateUpdate()
    {
        if (backAction == null)
            return;
        Common.VoidDelegate action = backAction;
        backAction = null;
        action();
    }

    /// <summary>
    /// Fades the screen out, calls onFaded while it is dark, fades back in and calls onComplete;
    /// timeScale stretches the fade.
    /// </summary>
    public void TweenWindowChangeFadeWithDelegate(Common.VoidDelegate onFaded, float timeScale = 1f, Common.VoidDelegate onComplete = null)
    {
        UISprite fade = WindowChangeFade;
        WindowChangeFadeActive = true;
        fade.gameObject.SetActive(true);
        float time = FADE_TIME * timeScale;
        HOTween.To(fade, time, new TweenParms().Prop("alpha", 1f).OnComplete(delegate
        {
            if (onFaded != null)
                onFaded();
            Common.VoidDelegate done = delegate
            {
                fade.gameObject.SetActive(false);
                WindowChangeFadeActive = false;
                if (onComplete != null)
                    onComplete();
            };
            if (skipOneUnfade)
            {
                skipOneUnfade = false;
                fade.alpha = 0f;
                done();
                return;
            }
            HOTween.To(fade, time, new TweenParms().Prop("alpha", 0f).OnComplete(delegate { done(); }));
        }));
    }

    static void TweenFade(UISprite fade, bool enabled, float alpha, float time, float delay, Common.VoidDelegate onComplete)
    {
        if (enabled)
            fade.gameObject.SetActive(true);
        Common.VoidDelegate done = delegate
        {
            fade.alpha = enabled ? alpha : 0f;
            if (!enabled)
                fade.gameObject.SetActive(false);
            if (onComplete != null)
                onComplete();
        };
        if (time <= 0f && delay <= 0f)
        {
            done();
            return;
        }
        HOTween.To(fade, time, new TweenParms().Prop("alpha", enabled ? alpha : 0f).Delay(delay).OnComplete(delegate { done(); }));
    }

    public void SetCinemaFadeEnabled(bool enabled, float time = 0f, Common.VoidDelegate onComplete = null)
    {
        TweenFade(CinemaFade, enabled, CINEMA_FADE_ALPHA, time, 0f, onComplete);
    }

    public static void SetBackFadeEnabled(bool enabled = true, float alpha = BACK_FADE_ALPHA)
    {
        TweenFade(instance.BackFade, enabled, alpha, 0f, 0f, null);
    }

    public static void SetBackFadeTweenEnabled(bool enabled, float time, float alpha, float delay = 0f)
    {
        TweenFade(instance.BackFade, enabled, alpha, time, delay, null);
    }

    public static void restoreBackFadePos()
    {
        Transform fade = instance.BackFade.transform;
        if (instance.backFadePos.HasValue)
            fade.localPosition = instance.backFadePos.Value;
        else
            instance.backFadePos = fade.localPosition;
    }

    public static void SetFrontFadeEnabled(bool enabled)
    {
        TweenFade(instance.FrontFade, enabled, 1f, 0f, 0f, null);
    }

    public static void TweenFrontFade(bool enabled, Common.VoidDelegate onComplete)
    {
        TweenFade(instance.FrontFade, enabled, 1f, FADE_TIME, 0f, onComplete);
    }

    public static void EnableAllButtonsAndTutors()
    {
        ButtonListener.SetAllButtonsInteractive(true);
    }

    public static void DisableAllButtonsAndTutors()
    {
        ButtonListener.SetAllButtonsInteractive(false);
    }

    /// <summary>
    /// The map's UI is on while no battle is.
    /// </summary>
    public static void Reconfig_UI_Roots()
    {
        Initializer.SetMap_UI_Active(!FieldController.inField);
    }

    /// <summary>
    /// Once a day the first current bundle is offered on the map; otherwise the map's buttons come
    /// back.
    /// </summary>
    public static void CheckShouldBundleShow()
    {
        List<BundleData> bundles = BundleDataHelper.GetActualBundleData();
        if (bundles.Count > 0 && UserDataStorage.lastBundleOnMapShown.Date < DateTime.Now.Date)
        {
            UserDataStorage.lastBundleOnMapShown = DateTime.Now;
            WindowScriptCore<BundleWindow>.instance.ShowBundle(bundles[0]);
        }
        else
        {
            EnableAllButtonsAndTutors();
        }
    }

    /// <summary>
    /// A new player sees the intro; the first level follows it (RecieveIntroFinished).
    /// </summary>
    public void StartShowIntro()
    {
        Debug.Log("Start: intro for a new player");
        HideAllWindows();
        if (WindowScriptCore<IntroWindow>.instance.ShowIntroEnabled)
            IntroWindow.ShowIntro(1);
        else
            RecieveIntroFinished();
    }

    public static void RecieveIntroFinished()
    {
        instance.TweenWindowChangeFadeWithDelegate(delegate
        {
            HideWindow(IntroWindow.NAME);
            StartLevel(MapLevelDataObscured.FirstLevel);
        });
    }

    public void StartSecondLevel()
    {
        StartLevel(MapLevelDataObscured.SecondLevel);
    }

    static void StartLevel(MapLevelDataObscured level)
    {
        Debug.Log("Start: level " + level);
        UserDataStorage.SaveUserBeforeLevelStart();
        BattlefieldWindow.ShowBattleWindow(level);
    }
}
