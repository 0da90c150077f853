/*
 * Lets the player pick a user name from Latin letters, digits and underscores, type it or generate
 * a random one, and save it to UserDataStorage. ShowChangeName stores a completion callback and
 * opens the window; each Show re-binds the NGUI input and refreshes the label from the stored
 * name. The visible label and the UIInput text are kept in step by hand, and the label's text is
 * what gets saved. The callback fires only on accept, then is cleared.
 */
using UnityEngine;

public class ChangeNameWindow : WindowScriptCore<ChangeNameWindow>
{
	public static int MAX_NAME_LENGTH = 8;
	
	GameObject _RandomizeButton = null;
	/// <summary>
	/// Child lookups are done once via transform.Find and cached in the backing field.
	/// </summary>
	GameObject RandomizeButton
	{
		get
		{
			if (_RandomizeButton == null)
			{
				_RandomizeButton = transform.Find("Input/RandomizeButton").gameObject;
			}
			return _RandomizeButton;
		}
	}
	
	GameObject _AcceptButton = null;
	GameObject AcceptButton
	{
		get
		{
			if (_AcceptButton == null)
			{
				_AcceptButton = transform.Find("Input/AcceptButton").gameObject;
			}
			return _AcceptButton;
		}
	}
	
	GameObject _HideButton = null;
	GameObject HideButton
	{
		get
		{
			if (_HideButton == null)
			{
				_HideButton = transform.Find("HideButton").gameObject;
			}
			return _HideButton;
		}
	}
	
	UILabel _AcceptButtonText = null;
	UILabel AcceptButtonText
	{
		get
		{
			if (_AcceptButtonText == null)
			{
				_AcceptButtonText = transform.Find("Input/AcceptButton/Button_TF").GetComponent<UILabel>();
			}
			return _AcceptButtonText;
		}	
	}
	
	UILabel _InputTextField = null;
	UILabel InputTextField
	{
		get
		{
			if (_InputTextField == null)
			{
				_InputTextField = transform.Find("Input/InputContainer/Name_Label").GetComponent<UILabel>();
			}
			return _InputTextField;
		}
	}
	
	UIInput _NameInput = null;
	UIInput NameInput
	{
		get
		{
			if (_NameInput == null)
			{
				_NameInput = transform.Find("Input/InputContainer/Name_Input").GetComponent<UIInput>();
			}
			return _NameInput;
		}
	}
	
	/// <summary>
	/// Set by ShowChangeName and consumed once by AcceptName; closing with the hide button leaves
	/// it in place.
	/// </summary>
	Common.VoidDelegate OnNameChanged;
	
    private void Start()
    {       
        ButtonEventListener.AddFunctionToButton(AcceptButton, AcceptName);
        ButtonEventListener.AddFunctionToButton(HideButton, OnClose);
		ButtonEventListener.AddFunctionToButton(RandomizeButton, RandomizeName);
	}
	
	public static void ShowChangeName(Common.VoidDelegate onComlete)
	{
		instance.OnNameChanged = onComlete;
		WindowManager.ShowWindow(NAME);
	}
	
	public override void Show()
	{
		if (isShown == false)
		{
			// Fired only on the hidden-to-shown transition, so repeated Show calls do not
			// re-trigger the tutorial.
			TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.CHANGE_NAME_WINDOW_OPENED);
		}
		base.Show();
		Init();
	}
	
	public override void Hide()
	{
		if (isShown)
		{
			TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.CHANGE_NAME_WINDOW_CLOSED);
		}
		base.Hide();
	}
	
	//******* Init ********
	
	private void Init()
	{
		InputTextField.text = UserDataStorage.UserName;
		NameInput.eventReceiver = gameObject;
		// The input calls this method by name on eventReceiver, so renaming OnNameInputed breaks
		// the link.
		NameInput.functionName = "OnNameInputed";
		NameInput.validator = NameInputValidator;
		OnInputChanged();
	}
	
	private void OnInputChanged()
	{
		// Accept stays disabled only while the input holds exactly "Stranger"; any other text,
		// including empty, enables it.
		bool enebled = NameInput.text != "Stranger";
		AcceptButton.GetComponent<UIImageButton>().isEnabled = enebled;
		AcceptButtonText.color = enebled ? MyUtil.BUTTON_LABEL_GREEN_COLOR : MyUtil.BUTTON_LABEL_DISABLED;
	}
	
	private void OnNameInputed(string input_text)
	{
		InputTextField.text = NameInput.text;
		OnInputChanged();
	} 
	
	private char NameInputValidator(string currentText, char nextChar)
	{
		bool isRightInput = MyUtil.StringIsLatinOrDigits(nextChar.ToString()) || nextChar.ToString() == "_";
		// With MAX_NAME_LENGTH 8, a current text of 8 characters still passes this check.
		bool isRightLength = currentText.Length <= MAX_NAME_LENGTH;
		if (isRightInput && isRightLength)
		{
			return nextChar;
		}
		// Returning '\0' tells UIInput to drop the typed character.
		return '\0';
	}
	
	private void RandomizeName()
	{
		InputTextField.text = MyUtil.GetRandomGuestName();
		// Keeps the input in step with the label so a later edit starts from the random name.
		NameInput.text = InputTextField.text;
		OnInputChanged();
	}
	
	//****** on Click *********
	
	private void OnClose()
	{
		WindowManager.HideWindow(NAME, true);
	}
	
	private void AcceptName()
	{
		// Saves the label rather than NameInput.text; the two match only because every edit path
		// copies one into the other.
		UserDataStorage.UserName = InputTextField.text;
		WindowManager.HideWindow(NAME, true);
		if (OnNameChanged != null)
		{
			OnNameChanged();
			// Cleared after use so a later accept without a new ShowChangeName does not call the
			// old callback again.
			OnNameChanged = null;
		}
	}
}
