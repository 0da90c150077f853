/*
 * Runs a two-step rate-the-game prompt. The first panel asks for a five-star answer. Yes opens a
 * store page chosen by platform. No switches to a second panel that offers a support email or a
 * decline. Yes and email set UserDataStorage.RateGameWindowShowed, while decline and close push
 * the stored show-after level forward. Every exit goes through onHided, which waits for a fade,
 * resets the panels, fires the tutorial trigger when shown, and hides the window. Child objects
 * are found once by path and cached.
 */
using UnityEngine;
public class RateGameWindow : WindowScriptCore<RateGameWindow>
{

    /// <summary>
    /// Each lazy property calls transform.Find on first access and caches the result. If the child
    /// path is missing, Find returns null and reading .gameObject throws.
    /// </summary>
    private GameObject _KongWindow = null;
    private GameObject KongWindow
    {
        get
        {
            if (_KongWindow == null)
            {
                _KongWindow = transform.Find("window_kong").gameObject;
            }
            return _KongWindow;
        }
    }
    private GameObject _FirstWindow = null;
    private GameObject FirstWindow
    {
        get
        {
            if (_FirstWindow == null)
            {
                _FirstWindow = transform.Find("window_1").gameObject;
            }
            return _FirstWindow;
        }
    }
    private GameObject _closeButton = null;
    private GameObject closeButton
    {
        get
        {
            if (_closeButton == null)
            {
                _closeButton = transform.Find("TopRight/CloseBtn").gameObject;
            }
            return _closeButton;
        }
    }
    private GameObject _SecondWindow = null;
    private GameObject SecondWindow
    {
        get
        {
            if (_SecondWindow == null)
            {
                _SecondWindow = transform.Find("window_2").gameObject;
            }
            return _SecondWindow;
        }
    }
    private GameObject _NotFiveButton = null;
    private GameObject NotFiveButton
    {
        get
        {
            if (_NotFiveButton == null)
            {
                _NotFiveButton = transform.Find("window_1/NoButton").gameObject;
            }
            return _NotFiveButton;
        }
    }
    private GameObject _FiveButton = null;
    private GameObject FiveButton
    {
        get
        {
            if (_FiveButton == null)
            {
                _FiveButton = transform.Find("window_1/OkButton").gameObject;
            }
            return _FiveButton;
        }
    }
    private GameObject _NotNowButton = null;
    private GameObject NotNowButton
    {
        get
        {
            if (_NotNowButton == null)
            {
                _NotNowButton = transform.Find("window_2/NoButton").gameObject;
            }
            return _NotNowButton;
        }
    }
    private GameObject _EmailButton = null;
    private GameObject EmailButton
    {
        get
        {
            if (_EmailButton == null)
            {
                _EmailButton = transform.Find("window_2/OkButton").gameObject;
            }
            return _EmailButton;
        }
    }

    /// <summary>
    /// Each showing starts on the first panel with the other two hidden, whatever panel was left
    /// active last time.
    /// </summary>
    public override void Show()
    {
        FirstWindow.SetActive(true);
        SecondWindow.SetActive(false);
        KongWindow.SetActive(false);

    }

    void Start()
    {
        FirstWindow.SetActive(true);
        SecondWindow.SetActive(false);
        KongWindow.SetActive(false);

        // The close button shares the Not-now handler, so closing the window postpones the prompt
        // instead of marking it shown.
        ButtonEventListener.AddFunctionToButton(closeButton, onNotNowButtonClick);
        ButtonEventListener.AddFunctionToButton(EmailButton, onEmailButtonClick);
        ButtonEventListener.AddFunctionToButton(NotNowButton, onNotNowButtonClick);
        ButtonEventListener.AddFunctionToButton(FiveButton, OnFiveButtonClicked);
        ButtonEventListener.AddFunctionToButton(NotFiveButton, OnNotFiveButtonClicked);

    }
    /// <summary>
    /// Marks the prompt as shown, so it is not offered again, and opens a mailto link in the mail
    /// client before closing.
    /// </summary>
    void onEmailButtonClick() {
        UserDataStorage.RateGameWindowShowed = true;
        Application.OpenURL("mailto:support@gamestudio.example?subject=Rate&body=Support");
        onHided();
    }
    void onNotNowButtonClick() {

        // Rebuilds a level from the stored string and advances it twice with
        // GetLastLevelOnNextLocation. The stored string changes only if both calls return
        // non-null. If the first call gives a level and the second gives null, the one-step result
        // is discarded and the old marker stays.
        MapLevelDataObscured lvl = new MapLevelDataObscured(UserDataStorage.RateGameWindowShowAfter, "Sector");
        lvl = MapLevelDataObscured.GetLastLevelOnNextLocation(lvl);
        if (lvl != null)
        {
            lvl = MapLevelDataObscured.GetLastLevelOnNextLocation(lvl);
        }
        if (lvl != null)
        {
            UserDataStorage.RateGameWindowShowAfter = lvl.ToShortString();
        }
        onHided();
    }
    /// <summary>
    /// Marks the prompt as shown, then picks the link: a market scheme on Android, an App Store
    /// scheme on iPhone, and the web store page on any other platform.
    /// </summary>
    void OnFiveButtonClicked() {
        UserDataStorage.RateGameWindowShowed = true;
        if (Application.platform == RuntimePlatform.Android)
        {
            Application.OpenURL("market://details?id=YOUR_APP_BUNDLE_ID");
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            Application.OpenURL("itms-apps://itunes.apple.com/app/idYOUR_APPLE_APP_ID");
        }
        else
        {
            Application.OpenURL("https://play.google.com/store/apps/details?id=YOUR_APP_BUNDLE_ID");
        }
        onHided();
    }
    /// <summary>
    /// Moves from the first panel to the second without closing or marking the prompt shown. It
    /// first reactivates the map UI root if it is inactive.
    /// </summary>
    void OnNotFiveButtonClicked() {
        if (!Initializer.Map_UI_Root.activeSelf)
        {
            Initializer.SetMap_UI_Active(true);
        }
        FirstWindow.SetActive(false);
        SecondWindow.SetActive(true);
    }
    /// <summary>
    /// All closing work sits in a delegate that the fade transition runs. Resetting the panels
    /// there keeps the next Show consistent, and the tutorial trigger fires only if the window is
    /// still shown at that point.
    /// </summary>
    void onHided() {
        
        Common.VoidDelegate funcToShowAfterTutorial = delegate {
            FirstWindow.SetActive(true);
            SecondWindow.SetActive(false);
            KongWindow.SetActive(false);
            if (isShown)
            {
                TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.RATE_WINDOW_CLOSED);
            }

            WindowManager.HideWindow(NAME, true);
           
            return;
        };
        WindowManager.instance.TweenWindowChangeFadeWithDelegate(funcToShowAfterTutorial, 1f, null);
    }
}
