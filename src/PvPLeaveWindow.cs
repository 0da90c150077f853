/*
 * Asks the player whether to continue or leave a PvP match and runs delegates the caller supplies.
 * showDefeat stores both delegates and opens the window. Continue runs its delegate at once, while
 * Leave runs it after a one-second fade.
 */
using UnityEngine;

public class PvPLeaveWindow : WindowScriptCore<PvPLeaveWindow> 
{
	/// <summary>
	/// Both are set by showDefeat and invoked without null checks, so showDefeat must run before
	/// any button is pressed.
	/// </summary>
	Common.VoidDelegate onContinue;
	Common.VoidDelegate onLeave;
	
	private GameObject _LeaveButton;
	private GameObject LeaveButton
	{
		get
		{
			if (_LeaveButton == null)
				_LeaveButton = transform.Find("Bottom/LeaveButton").gameObject;
			
			return _LeaveButton;
		}
	}
	
	private GameObject _ContinueButton;
	private GameObject ContinueButton
	{
		get
		{
			if (_ContinueButton == null)
				_ContinueButton = transform.Find("Bottom/ContinueButton").gameObject;
			
			return _ContinueButton;
		}
	}
	
	void Update () 
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			if(Input.GetKeyUp(KeyCode.Escape))
			{
				// On Android, Escape registers the continue action as the back action while
				// HasShownTutorials is false.
				if (!TutorialListener.HasShownTutorials)
				WindowManager.addDelegateToBackAction(onContinueClicked);
			}	
		}		
	}
	
	void Start() 
	{
		ButtonEventListener.AddFunctionToButton(ContinueButton, onContinueClicked);
		ButtonEventListener.AddFunctionToButton(LeaveButton, onLeaveClicked);
	}
	
	public void showDefeat(Common.VoidDelegate continueDelegate, Common.VoidDelegate leaveDelegate)
	{
		onContinue = continueDelegate;
		onLeave = leaveDelegate;
		
		WindowManager.ShowWindow(NAME);
	}
	
	void onContinueClicked()
	{
		onContinue();
	}
	
	void onLeaveClicked()
	{
		WindowManager.instance.TweenWindowChangeFadeWithDelegate(onLeave, 1f);
	}
}
