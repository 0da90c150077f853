/*
 * A modal error window with one scene instance. ShowMessage logs the call stack, locks every other
 * button, and picks a text, icon, frame and handler for the error type. It then shows either a
 * compact layout (one OK button) or a full-size layout (Confirm and Support buttons). Each
 * layout's controls are found lazily by child path and cached. Most handlers call
 * onCloseButtonClick, which unbinds all three buttons and hides the window, and then several
 * restart the game; isShown stops a second message from replacing the one on screen.
 */
using UnityEngine;


public class ErrorPictureWindow : MonoBehaviourExt
{
	/// <summary>
	/// NO is the "no error" state: Hide resets curErrorType to it, and HasError treats it as no
	/// error even while the window is shown. ShowMessage has no case for NO, so calling it with NO
	/// keeps every default: empty text keys, the plain close handler and the compact layout.
	/// </summary>
	public enum ErrorType
	{
		NO = 0,

		NO_INTERNET,
		SERVER_ERROR,
		VALIDATION_FAILED,
		MAINTENANCE_BREAK,
		VERSION_ERROR,
		PROFILE_INTEGRITY_ERROR,
		INSTALL_ERROR,
		CHEATER_ERROR,
		MIGRATE_ERROR,
        MONSTERS_ERROR,
        NO_COMMIT_WARNING,
    }

    /// <summary>
    /// Filled on first access to instance by looking up the child named "ErrorPictureWindow" under
    /// Initializer.LoadingRoot, then reused for every static call.
    /// </summary>
    private static ErrorPictureWindow _instance = null;

    /// <summary>
    /// Caches for the child controls below; each stays null until its property is first read.
    /// </summary>
    private UISprite _Icon = null;
    private UISprite _IconCenter = null;
    private UISprite _Girl_Sprite = null;
    private UISprite _Shield_Sprite = null;

    private UILabel  _Text_TF = null;
    private UILabel _FullSizeText_TF= null;
    private UILabel    _OkButton_Label = null;
    private UIImageButton _OkButton = null;
    private UILabel    _ConfirmButton_Label = null;
    private UIImageButton _ConfirmButton = null;
    private UIImageButton _SuppButton = null;
    private UILabel _SuppButton_Label = null;

    private GameObject _Frame_red = null;
    private GameObject _Frame_blue = null;

    public static ErrorPictureWindow instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = Initializer.LoadingRoot.transform.Find("ErrorPictureWindow").GetComponent<ErrorPictureWindow>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// All control properties use the same pattern: find the child by path relative to this
    /// transform on first read, then return the cached component.
    /// </summary>
    private UISprite Icon
    {
        get
        {
            if (_Icon == null)
            {
                _Icon = transform.Find("Icon").GetComponent<UISprite>();
            }
            return _Icon;
        }
    }

    private UISprite IconCenter
    {
        get
        {
            if (_IconCenter == null)
            {
                _IconCenter = transform.Find("IconCenter").GetComponent<UISprite>();
            }
            return _IconCenter;
        }
    }
    
    private UISprite Girl_Sprite
    {
        get
        {
            if (_Girl_Sprite == null)
            {
                _Girl_Sprite = transform.Find("FrameContainer/Girl").GetComponent<UISprite>();
            }
            return _Girl_Sprite;
        }
    }
    
    private UISprite Shield_Sprite
    {
        get
        {
            if (_Shield_Sprite == null)
            {
                _Shield_Sprite = transform.Find("FrameContainer/Shield").GetComponent<UISprite>();
            }
            return _Shield_Sprite;
        }
    }
    
    private UILabel Text_TF
    {
        get
        {
            if (_Text_TF == null)
            {
                _Text_TF = transform.Find("Text_TF").GetComponent<UILabel>();
            }
            return _Text_TF;
        }
    }
    
    private UILabel FullSizeText_TF
    {
        get
        {
            if (_FullSizeText_TF == null)
            {
                _FullSizeText_TF = transform.Find("FullSizeText_TF").GetComponent<UILabel>();
            }
            return _FullSizeText_TF;
        }
    }
    
    /// <summary>
    /// The label is searched under OkButton, so reading it also resolves and caches OkButton. The
    /// Confirm and Support labels use the same child name, "Ok_Label", under their own buttons.
    /// </summary>
    private UILabel OkButton_Label
    {
        get
        {
            if (_OkButton_Label == null)
            {
                _OkButton_Label = OkButton.transform.Find("Ok_Label").GetComponent<UILabel>();
            }
            return _OkButton_Label;
        }
    }
    
    private UIImageButton OkButton
    {
        get
        {
            if (_OkButton == null)
            {
                _OkButton = transform.Find("OkButton").GetComponent<UIImageButton>();
            }
            return _OkButton;
        }
    }
    
    private UILabel ConfirmButton_Label
    {
        get
        {
            if (_ConfirmButton_Label == null)
            {
                _ConfirmButton_Label = ConfirmButton.transform.Find("Ok_Label").GetComponent<UILabel>();
            }
            return _ConfirmButton_Label;
        }
    }
    
    private UIImageButton ConfirmButton
    {
        get
        {
            if (_ConfirmButton == null)
            {
                _ConfirmButton = transform.Find("ConfirmButton").GetComponent<UIImageButton>();
            }
            return _ConfirmButton;
        }
    }
    
    private UIImageButton SuppButton
    {
        get
        {
            if (_SuppButton == null)
            {
                _SuppButton = transform.Find("SupportButton").GetComponent<UIImageButton>();
            }
            return _SuppButton;
        }
    }
    
    private UILabel SuppButton_Label
    {
        get
        {
            if (_SuppButton_Label == null)
            {
                _SuppButton_Label = SuppButton.transform.Find("Ok_Label").GetComponent<UILabel>();
            }
            return _SuppButton_Label;
        }
    }
    
    private GameObject Frame_red
    {
        get
        {
            if (_Frame_red == null)
            {
                _Frame_red = transform.Find("FrameContainer/Frame_red").gameObject;
            }
            return _Frame_red;
        }
    }
    
    private GameObject Frame_blue
    {
        get
        {
            if (_Frame_blue == null)
            {
                _Frame_blue = transform.Find("FrameContainer/Frame_blue").gameObject;
            }
            return _Frame_blue;
        }
    }

    /// <summary>
    /// True only while the window is shown with a type other than NO; ShowMessage sets both values
    /// together and Hide clears both.
    /// </summary>
    public static bool HasError()
    {
        return instance.isShown && instance.curErrorType != ErrorType.NO;
    }

    /// <summary>
    /// Set true by Show and false by Hide; ShowMessage reads it to ignore new messages while one is
    /// up.
    /// </summary>
    bool isShown = false;
    ErrorType curErrorType = ErrorType.NO;

    void Show()
    {
        isShown = true;
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Hide resets the state and re-enables the buttons but does not unbind handlers;
    /// onCloseButtonClick does the unbinding before calling it.
    /// </summary>
    void Hide()
    {
            curErrorType = ErrorType.NO;
            gameObject.SetActive(false);
            ButtonListener.SetAllButtonsInteractive(true);
            isShown = false;
    }

    /// <summary>
    /// Removing the functions from all three buttons, whichever were bound, means the next
    /// ShowMessage starts with no leftover handlers.
    /// </summary>
    void onCloseButtonClick()
    {
        ButtonListener.SetAllButtonsInteractive(true);
        ButtonEventListener.RemoveFunctionFromButton(OkButton.gameObject);
        ButtonEventListener.RemoveFunctionFromButton(SuppButton.gameObject);
        ButtonEventListener.RemoveFunctionFromButton(ConfirmButton.gameObject);
        Hide();
    }

    /// <summary>
    /// Resets the window to hidden, with NO as the type and buttons interactive, through the same
    /// path as a normal close.
    /// </summary>
    static public void HideOnStart()
    {
        instance.Hide();
    }

    static public void ShowMessage(ErrorType _type)
    {
        // The stack trace is logged and passed on so the caller that raised the error can be
        // traced from the logs.
        string trace = StackTraceUtility.ExtractStackTrace();

        Debug.LogError("ErrorType " + _type.ToString() + ". stack_trace: " + trace);
        Initializer.SetTimeTestString(trace, false);
        // The window's three buttons are registered as exceptions before the global disable, so
        // they stay usable while the rest of the UI is locked.
        ButtonListener.AddExceptionButton(instance.OkButton.gameObject);
        ButtonListener.AddExceptionButton(instance.SuppButton.gameObject);
        ButtonListener.AddExceptionButton(instance.ConfirmButton.gameObject);

        ButtonListener.SetAllButtonsInteractive(false);

        // The early return comes after the disable, so a second call while shown leaves the first
        // message and its handler in place, with other buttons still locked.
        if (instance.isShown)
        {
            return;
        }

        instance.curErrorType = _type;

        // Defaults used by any type that does not override them: close-only handler, compact
        // layout, girl sprite, "no_internet" icon and a green button. Because red is false, the
        // default frame is Frame_red.
        Common.VoidDelegate onOkClick = instance.onCloseButtonClick;
        string text_key = string.Empty;
        bool red = false;
        string button_text = string.Empty;
        bool girl = true;
        bool fullSize = false;
        string spriteName = "no_internet";

        UIButtonType button_type = UIButtonType.Green;
        switch (_type)
        {
           case ErrorType.NO_INTERNET:
                onOkClick = instance.OnNoInternetOkClick;
                text_key = "#no_internet_descr";
                button_text = "#no_internet_button";
                break;

            case ErrorType.VALIDATION_FAILED:
                onOkClick = instance.OnValidationErrorOkClick;
                text_key = "#validation_failed_descr";
                button_text = "#validation_failed_ok";
                break;

            case ErrorType.MAINTENANCE_BREAK:
                onOkClick = instance.OnMaintenanceBreakOkClick;
                text_key = "#maintenance_break_text";
                button_text = "#maintenance_break_button_text";
                break;

            case ErrorType.VERSION_ERROR:
                onOkClick = instance.OnVersionErrorOkClick;
                red = true;

                text_key = "#version_error_text";
                button_text = "#version_error_button_text";
                break;
            case ErrorType.SERVER_ERROR:
                onOkClick = instance.OnServerErrorOkClick;
                text_key = "#server_error_descr";
                button_text = "#server_error_button_ok";
                break;

            case ErrorType.PROFILE_INTEGRITY_ERROR:
                onOkClick = instance.OnProfileIntegrityErrorOkClick;
                text_key = "#profile_integrity_error_descr";
                button_text = "#profile_integrity_error_button_ok";

                break;

            case ErrorType.INSTALL_ERROR:
                onOkClick = instance.OnInstallErrorOkClick;
                text_key = "#install_error_descr";
                button_text = "#install_error_button_ok";
                break;
            case ErrorType.CHEATER_ERROR:
                onOkClick = instance.OnCheaterErrorOkClick;
                text_key = "#cheater_error_descr";
                button_text = "#cheater_error_button_ok";
                girl = false;
                spriteName = "bad_user";
                button_type = UIButtonType.Yellow;

                // Only the two full-size types restyle Confirm and Support: here Confirm is yellow
                // and Support green, and MONSTERS_ERROR reverses the colours.
                MyUtil.SetUIButtonSprite(UIButtonType.Yellow, instance.ConfirmButton, instance.ConfirmButton_Label);
                MyUtil.SetUIButtonSprite(UIButtonType.Green, instance.SuppButton, instance.SuppButton_Label);
                fullSize = true;
                break;

            case ErrorType.MIGRATE_ERROR:
                onOkClick = instance.OnMigrateErrorOk;
                text_key = "#migrate_error_descr";
                button_text = "#migrate_error_button_ok";
                break;

            case ErrorType.MONSTERS_ERROR:
                onOkClick = instance.OnMonstersErrorClick;
                red = true;
                spriteName = "all_death";
                text_key = "#monsters_error_text";
                button_text = "#monsters_error_button_text";

                MyUtil.SetUIButtonSprite(UIButtonType.Green, instance.ConfirmButton, instance.ConfirmButton_Label);
                MyUtil.SetUIButtonSprite(UIButtonType.Yellow, instance.SuppButton, instance.SuppButton_Label);
                fullSize = true;
                break;

            case ErrorType.NO_COMMIT_WARNING:
                // Unlike the other cases, this builds a literal English sentence from the time
                // since the last commit response. That sentence and "OK" still go through
                // Localization.instance.Get below, like the keys.
                string commitTime = MyUtil.GetShortTimeFormat(JalviRo.LastCommitResponseTimeSpan);
                text_key = "There was no commits in " + commitTime + ". Try to commit again and if does not help, send us this session logs";
                button_text = "OK";
                onOkClick = instance.onCloseButtonClick;
                break;

        }

        // The layout flags pick which controls are visible. For example, CHEATER_ERROR has
        // fullSize true and girl false, which shows FullSizeText_TF and IconCenter and hides
        // Text_TF, Icon, Girl and Shield.
        instance.Text_TF.gameObject.SetActive(!fullSize);
        instance.FullSizeText_TF.gameObject.SetActive(fullSize);
        instance.Girl_Sprite.gameObject.SetActive(girl && !fullSize);
        instance.Shield_Sprite.gameObject.SetActive(!girl && !fullSize);

        instance.Icon.gameObject.SetActive(!fullSize);
        instance.IconCenter.gameObject.SetActive(fullSize);

        // Both icon sprites get the same name whichever is visible; only the compact Icon is
        // resized to its width.
        instance.IconCenter.spriteName = spriteName;
        instance.Icon.spriteName = spriteName;
        MyUtil.ResizeSpriteByWidth(instance.Icon);

        MyUtil.SetUIButtonSprite(button_type, instance.OkButton, instance.OkButton_Label);

        // Compact layout shows only OkButton; full-size shows Support and Confirm instead,
        // matching the bindings at the end.
        instance.OkButton.gameObject.SetActive(!fullSize);
        instance.SuppButton.gameObject.SetActive(fullSize);
        instance.ConfirmButton.gameObject.SetActive(fullSize);

        // The red flag turns on Frame_blue and turns off Frame_red. VERSION_ERROR and
        // MONSTERS_ERROR, the only types that set red, therefore show Frame_blue.
        instance.Frame_red.SetActive(!red);
        instance.Frame_blue.SetActive(red);

        instance.Show();

        // Both text labels and both main button labels get the same strings whichever layout is
        // active; the Support label keeps its own text.
        instance.Text_TF.text = Localization.instance.Get(text_key);
        instance.FullSizeText_TF.text = Localization.instance.Get(text_key);
        instance.OkButton_Label.text = Localization.instance.Get(button_text);
        instance.ConfirmButton_Label.text = Localization.instance.Get(button_text);

        // Full-size binds the type's handler to Confirm and the support handler to Support;
        // compact binds the handler to OkButton alone.
        if (fullSize)
        {
            ButtonEventListener.AddFunctionToButton(instance.ConfirmButton.gameObject, onOkClick);
            ButtonEventListener.AddFunctionToButton(instance.SuppButton.gameObject, instance.OnSupportButtonClick);
        }
        else
        {
            ButtonEventListener.AddFunctionToButton(instance.OkButton.gameObject, onOkClick);
        }
    }

    /// <summary>
    /// The window is closed before the restart, so its state and button bindings are already reset
    /// when the game restarts.
    /// </summary>
    void OnNoInternetOkClick()
    {
        onCloseButtonClick();

        Initializer.RestartGame();
    }

    void OnValidationErrorOkClick()
    {
        Debug.Log("OnValidationErrorOkClick");

        onCloseButtonClick();
        Initializer.RestartGame();
    }

    void OnServerErrorOkClick()
    {
        Debug.Log("OnServerErrorOkClick");

        onCloseButtonClick();

        Initializer.RestartGame();
    }

    void OnProfileIntegrityErrorOkClick()
    {
        Debug.Log("OnProfileIntegrityErrorOkClick");

        onCloseButtonClick();

        Initializer.RestartGame();
    }

    /// <summary>
    /// This handler does not close the window, so it stays up with its binding and can be clicked
    /// again after the link opens.
    /// </summary>
    void OnInstallErrorOkClick()
    {
        Debug.Log("OnInstallErrorOkClick");
        MyUtil.OpenUrlFunction(VersionHelper.GetLinkString());
    }

    /// <summary>
    /// Closing is deferred to the confirmation callback. Only when the player confirms in
    /// WipeConfirmWindow does it close, wipe the profile and restart, in that order.
    /// </summary>
    void OnCheaterErrorOkClick()
    {
        Common.VoidDelegate onOkClick = delegate() {
            Debug.Log("OnCheaterErrorOkClick");
            onCloseButtonClick();

            JalviRo.WipeProfile();

            Initializer.RestartGame();
        };

        WipeConfirmWindow.ShowMessage(onOkClick);

    }

    /// <summary>
    /// Instead of restarting, this clears the Facebook login flag and returns to the loading screen
    /// with its buttons shown.
    /// </summary>
    void OnMigrateErrorOk()
    {
        onCloseButtonClick();

        LoginHelper.hasFacebookLogin = false;

        LoadingScreen.ShowLoading(true);
        LoadingScreen.ShowButtons();
        
    }

    void OnMaintenanceBreakOkClick()
    {
        onCloseButtonClick();
        Initializer.RestartGame();
     }
    
    /// <summary>
    /// Like the install handler, this opens the link without closing the window, which keeps its
    /// binding.
    /// </summary>
    void OnVersionErrorOkClick()
    {
        MyUtil.OpenUrlFunction(VersionHelper.GetLinkString());
    }
    
    void OnMonstersErrorClick()
    {
        Debug.Log("OnMonstersErrorClick");
        onCloseButtonClick();
        Initializer.RestartGame();
    }

	/// <summary>
	/// Bound only in the full-size layout; it opens the support window and leaves this window open
	/// with its Confirm binding intact.
	/// </summary>
	void OnSupportButtonClick()
	{
		Debug.Log("OnSupportButtonClick");
        SupportWindow.ShowSupportWindow(true);
	}
    
}
