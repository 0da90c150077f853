/*
 * Collects an email address and enables sending only once the text looks like an address, then
 * sends it to a server check through JalviRo.Rewards. The check's callback records success and
 * refreshes MoreWindow. Inside a window-change fade, it then hides MoreWindow and this window
 * before showing a success or failure picture message.
 */
using UnityEngine;

public class EmailWindow : WindowScriptCore<EmailWindow>
{
	public GameObject CloseBtn;
	public UIImageButton ApplyBtn;
	public UILabel ApplyBtnLable;
	public BoxCollider ApplyBtnBoxColider;
	public UILabel email_TF;

	void Start ()
	{
		ButtonEventListener.AddFunctionToButton(ApplyBtn.gameObject, onApplyBtn);
        ButtonEventListener.AddFunctionToButton(CloseBtn, onCloseClick);
	}
	
	public override void Show()
	{
		base.Show();
		SetInputState(false);
	}
	
	void onCloseClick()
	{
		Hide();
	}
	
	void onApplyBtn()
	{
		string email = email_TF.text;
		JalviRo.Rewards.SendEmailToServerToCheck(email, OnEmailCheck);
		// The button is greyed at once, so the address can't be sent again while the check is
		// pending.
		SetInputState(false);
	}

    private void OnEmailCheck(JalviRo.GSErrorDescription operationResult)
	{
		bool isError = JalviRo.CheckForErrorRecieved(operationResult, "HandleOnEmailCheck");
		PictureWindow.ShowMessageType typeOfMessage;
		if(isError)
		{
			Debug.Log("not valid");
			typeOfMessage = PictureWindow.ShowMessageType.SEND_EMAIL_FAILED;
		}
		else
		{
			Debug.Log("valid");
			typeOfMessage = PictureWindow.ShowMessageType.SEND_EMAIL_OK;
			UserDataStorage.EmailSendToServer = true;
			WindowScriptCore<MoreWindow>.instance.updateEmailContainer();
		}

		Common.VoidDelegate action = delegate ()
		{
			WindowManager.HideWindow(MoreWindow.NAME);
			Hide();
            PictureWindow.ShowMessage(typeOfMessage);
		};
		WindowManager.instance.TweenWindowChangeFadeWithDelegate(action, 1f);
	}

	private void SetInputState(bool canSend)
	{
		// Green with its collider on when sending is allowed, grey and unclickable otherwise.
		UIButtonType type = (canSend) ? UIButtonType.GREEN : UIButtonType.GREY;

		MyUtil.SetUIButtonSprite(type, ApplyBtn, ApplyBtnLable);
		ApplyBtnBoxColider.enabled = canSend;
	}
	
	void OnInputChanged()
	{

		if(email_TF.text.Length > 4 &&
		   email_TF.text.Contains("@"))
		{
			SetInputState(true);
		}
		else
		{
			SetInputState(false);
		}
	}
	
	void OnSubmit ()
	{
		onApplyBtn();
	}
	
	private void Hide()
	{
		if(!Initializer.Map_UI_Root.activeSelf)
			Initializer.SetMap_UI_Active(true);
		base.Hide();
	}
}
