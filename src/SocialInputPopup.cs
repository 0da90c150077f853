/*
 * A popup asking for one line of text, found under the GUI root as "SocialInput". ShowInput fills
 * its texts from localization keys built from the lower-cased state name, so TwitterPin gives
 * "#input_popup_title_twitterpin". It installs the validator and shows the popup. Typed characters
 * are kept only if the text with them still validates. Enter validates the whole text, hides the
 * popup and calls the callback once.
 */
using UnityEngine;

public class SocialInputPopup : MonoBehaviour
{
#region Singleton

    private static SocialInputPopup _instance;
    public static SocialInputPopup instance
    {
        get { return _instance ?? (_instance = Initializer.GUI_Root.transform.Find("SocialInput").GetComponent<SocialInputPopup>()); }
    }

#endregion

#region Delegates

	public delegate void InputResultDelegate(string input);
	public delegate bool InputValidateDelegate(string input);

#endregion

#region Enums

	public enum State
	{
		TwitterPin
	}

#endregion

#region Components

    /// <summary>
    /// Each child is looked up by path on first access and cached.
    /// </summary>
    private GameObject __leftButton;
    private GameObject _leftButton
    {
        get { return __leftButton ?? (__leftButton = transform.Find("Top/LeftButton").gameObject); }
    }

    private GameObject __rightButton;
    private GameObject _rightButton
    {
        get { return __rightButton ?? (__rightButton = transform.Find("Top/RightButton").gameObject); }
    }

    private UILabel __rightButtonLabel;
    private UILabel _rightButtonLabel
    {
        get { return __rightButtonLabel ?? (__rightButtonLabel = transform.Find("Top/RightButton/Button_TF").GetComponent<UILabel>()); }
    }

    private UILabel __title;
    private UILabel _title
    {
        get { return __title ?? (__title = transform.Find("Top/Title").GetComponent<UILabel>()); }
    }

    private UILabel __contentText;
    private UILabel _contentText
    {
        get { return __contentText ?? (__contentText = transform.Find("Content/Text").GetComponent<UILabel>()); }
    }

    private UILabel __inputLabel;
    private UILabel _inputLabel
    {
        get { return __inputLabel ?? (__inputLabel = transform.Find("Content/Input").GetComponent<UILabel>()); }
    }

	private UIInput __inputLabelInput;
	private UIInput _inputLabelInput
	{
		get { return __inputLabelInput ?? (__inputLabelInput = transform.Find("Content/Input").GetComponent<UIInput>()); }
	}

#endregion

#region Input

	private InputResultDelegate _onInputed = null;

	public void ShowInput(State state, InputResultDelegate onInputed)
	{
		_onInputed = onInputed;

		_title.text = Localization.instance.Get("#input_popup_title_" + state.ToString().ToLower());
		_rightButtonLabel.text = Localization.instance.Get("#input_popup_enter_" + state.ToString().ToLower());
        _contentText.text = Localization.instance.Get("#input_popup_descr_" + state.ToString().ToLower());
        
        // An input label is assigned only when the UIInput has none, so repeated calls keep the
        // first one.
        if(_inputLabelInput.label == null)
        {
            _inputLabelInput.label = _inputLabel;
        }
        _inputLabelInput.defaultText = _inputLabel.text = Localization.instance.Get("#input_popup_default_" + state.ToString().ToLower());
		

		if(state == State.TwitterPin)
		{
			_validator = ValidateTwitterPin;
		}
        _inputLabelInput.eventReceiver = gameObject;
        // Returning '\0' rejects the typed character. Example with the PIN validator: typing "7"
        // after "12" tests "127" and is kept, while "a" tests "12a" and is dropped.
        _inputLabelInput.validator = (string text, char nextChar) =>
        {
			if(_validator(text + nextChar))
				return nextChar;
			return '\0';
		};

		shown = true;
		gameObject.SetActive(true);
	}

    
    private void Start()
    {
        if (_instance == null) {
			_instance = this;
		}
		ButtonEventListener.AddFunctionToButton(_leftButton, OnBack);
        ButtonEventListener.AddFunctionToButton(_rightButton, OnEnter);

		// The shown flag stops Start from hiding a popup that ShowInput activated before Start
		// ran.
		if(!shown)
			gameObject.SetActive(false);
    }

    /// <summary>
    /// Back hides the popup without calling the callback.
    /// </summary>
    private void OnBack()
    {
        gameObject.SetActive(false);
		shown = false;
    }

    private void OnEnter()
    {
        string input = _inputLabelInput.text;
		// Invalid text, including an empty field, leaves the popup open.
		if(!_validator(input)) 
			return;

        gameObject.SetActive(false);
		shown = false;

		if(_onInputed != null)
		{
			_onInputed(input);
			// Cleared so the callback runs at most once per ShowInput.
			_onInputed = null;
		}

    }

	private InputValidateDelegate _validator;
	private bool shown;

	/// <summary>
	/// Accepts what int.TryParse accepts: digits with an optional sign and surrounding spaces,
	/// within the int range. "-" alone fails, and so does "3000000000".
	/// </summary>
	private bool ValidateTwitterPin(string pin)
	{
		int num;
		return int.TryParse(pin, out num);
	}

    void OnInputChanged()
    {

    }
#endregion
}
