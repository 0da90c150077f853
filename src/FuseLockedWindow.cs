/*
 * Shows a notice that fusing is locked: ShowFuseLocked stops monster movement, shows the window
 * and fills its two labels with localized text. Closing it by the OK button, the close button or
 * the Android back key hides the window and turns movement back on.
 */
using UnityEngine;

public class FuseLockedWindow : WindowScriptCore<FuseLockedWindow>
{
    private UILabel _Descr_TF;
    private UILabel Descr_TF
    {
        get
        {
            if (_Descr_TF == null)
            {
                _Descr_TF = transform.Find("Descr_TF").GetComponent<UILabel>();
            }
            return _Descr_TF;
        }
    }
    private UILabel _Lock_TF;
    private UILabel Lock_TF
    {
        get
        {
            if (_Lock_TF == null)
            {
                _Lock_TF = transform.Find("Lock_TF").GetComponent<UILabel>();
            }
            return _Lock_TF;
        }
    }
    private GameObject _OkButton;
    private GameObject OkButton
    {
        get
        {
            if (_OkButton == null)
            {
                _OkButton = transform.Find("OkButton").gameObject;
            }
            return _OkButton;
        }
    }
    private GameObject _CloseButton;
    private GameObject CloseButton
    {
        get
        {
            if (_CloseButton == null)
            {
                _CloseButton = transform.Find("CloseButton").gameObject;
            }
            return _CloseButton;
        }
    }

    /// <summary>
    /// On Android, releasing Escape registers the close handler as the back action while
    /// TutorialListener.HasShownTutorials is false.
    /// </summary>
    private void Update()
    {
        if (Application.platform == RuntimePlatform.Android)
            if (Input.GetKeyUp(KeyCode.Escape))
                if (TutorialListener.HasShownTutorials == false)
                {
                    WindowManager.addDelegateToBackAction(onCloseButtonClick);
                }
    }
    private void Start()
    {
        // The OK and close buttons both get a handler here.
        ButtonEventListener.AddFunctionToButton(OkButton, onCloseButtonClick);
        ButtonEventListener.AddFunctionToButton(CloseButton, onCloseButtonClick);
    }
    /// <summary>
    /// Movement is disabled before the window appears, so it stays off until onCloseButtonClick
    /// turns it back on.
    /// </summary>
    public static void ShowFuseLocked()
    {
        MoveMonstersController.SetMoveEnabled(false);
        string descr = Localization.instance.Get("#fuse_locked_descr");
        string lock_tf = Localization.instance.Get("#fuse_lock_descr");
        // The labels are filled after ShowWindow, through the static instance.
        WindowManager.ShowWindow(WindowScriptCore<FuseLockedWindow>.NAME);
        instance.Lock_TF.text = lock_tf;
        instance.Descr_TF.text = descr;
    }
    /// <summary>
    /// Every way of closing comes here, so movement is always re-enabled together with hiding.
    /// </summary>
    private void onCloseButtonClick()
    {
        MoveMonstersController.SetMoveEnabled(true);
        WindowManager.HideWindow(WindowScriptCore<FuseLockedWindow>.NAME);
    }
}
