/*
 * A window with one OK button that hides itself and opens the Facebook invite window.
 * TryToShowInvOKWindow returns early when tutorials are shown, the configured level is incomplete,
 * more than one window is open or the shown flag is already set; otherwise it sets that flag, so
 * later calls return early.
 */
using UnityEngine;

public class InvOKWindow : WindowScriptCore<InvOKWindow> 
{

    public static void TryToShowInvOKWindow()
    {
        if (TutorialListener.HasShownTutorials || !UserDataStorage.LevelCompleted(MapLevelDataObscured.ok_invite_window_show) ||
            WindowManager.instance.openedCount > 1 || UserDataStorage.OkInviteWindowShowed)
        {
            return;
        }

        UserDataStorage.OkInviteWindowShowed = true;
    }

    private GameObject _OkButton;

    GameObject OkButton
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

    void Start () 
	{
        ButtonEventListener.AddFunctionToButton(OkButton, onOkButtonClick);
	}

    void onOkButtonClick()
    {        
        WindowManager.HideWindow(NAME);
        InviteFBWindow.ShowInviteWindow();
    }
}
