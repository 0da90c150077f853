/*
 * A modal prompt for entering a guild message. Start wires the OK button, the fade backdrop and
 * the input's validator and event names. Init resets the texts and stores the callback before the
 * window is shown. InputMessageValidator filters each typed character, while IsRightMessageInput
 * rechecks the whole text to toggle the OK button and to guard submission. A valid message is
 * passed to the stored callback and the window hides.
 */
using UnityEngine;

public class GuildMessageWindow : WindowScriptCore<GuildMessageWindow>
{
    public UISprite Fade;

    public UILabel TitleTF;
    public UILabel DescrTF;

    public UIInput InputField;
    public UILabel Input_TF;

    public UIImageButton OkButton;
    public UILabel OK_Label;

    private Common.OnInputReady _onInputReady;

	private void Start ()
    {
        ButtonEventListener.AddFunctionToButton(OkButton.gameObject, OnOkButtonClick);
        ButtonEventListener.AddFunctionToButton(Fade.gameObject, OnCloseClick);

        // The input calls these methods by name on eventReceiver, which Init sets to this object,
        // so renaming OnMessageInputed or OnInputChanged breaks these links.
        InputField.functionName = "OnMessageInputed";
        InputField.onInputChangedFunction = "OnInputChanged";
        InputField.validator = InputMessageValidator;
	}

    public static void ShowGuildMessageWindow(Common.OnInputReady onInputReady)
    {
        instance.Init(onInputReady);
        WindowManager.ShowWindow(NAME);
    }

    private void Init(Common.OnInputReady onInputReady)
    {
        TitleTF.text = Localization.instance.Get("#input_guild_message_title");
        DescrTF.text = Localization.instance.Get("#input_guild_message__descr");
        OK_Label.text = Localization.instance.Get("#input_guild_message_ok_label");

        InputField.text = string.Empty;
        // Setting defaultText to the empty text keeps placeholder text from showing.
        InputField.defaultText = InputField.text;
        InputField.eventReceiver = gameObject;
        InputField.useLabelTextAtStart = false;

        _onInputReady = onInputReady;

        // Runs the check on the freshly cleared text so the OK button state matches the input as
        // the window opens.
        OnInputChanged();
    }

    private void OnMessageInputed()
    {
        if (IsRightMessageInput(InputField.text))
        {
            OnOkButtonClick();
        }
    }

    private void OnInputChanged()
    {
        string input = InputField.text;

        if (IsRightMessageInput(input))
        {
            SetOkButtonEnabled(true);
        }
        else
        {
            SetOkButtonEnabled(false);
        }
    }

    private bool IsRightMessageInput(string inputStr)
    {
        bool stringIsRight = MyUtil.StringIsLatinOrDigitsWithExrtaChars(inputStr, GuildMessageData.ExtraChars);
        // Uses the same 50-character limit as InputMessageValidator.
        bool lenthIsRight = inputStr.Length <= 50;

        return stringIsRight && lenthIsRight;
    }

    /// <summary>
    /// Every rejected character returns '\0'. Example: "hi " plus ' ' is rejected because the text
    /// already ends in a space, while "hi" plus ' ' is accepted. A 51st character is rejected
    /// before its content is checked.
    /// </summary>
    private char InputMessageValidator(string currentText, char nextChar)
    {
        string nextString = currentText + nextChar;
        bool lenthIsRight = nextString.Length <= 50;

        if (lenthIsRight)
        {
            if (MyUtil.StringIsLatinOrDigitsWithExrtaChars(nextString, GuildMessageData.ExtraChars))
            {
                if (nextChar.ToString() == " ")
                {
                    if (currentText.Length > 0)
                    {
                        if (currentText[currentText.Length - 1].ToString() == " ")
                        {
                            return '\0';
                        }
                    }

                    return nextChar;
                }

                return nextChar;
            }
            else
            {
                return '\0';
            }
        }
        else
        {
            return '\0';
        }
    }

    private void SetOkButtonEnabled(bool _enabled)
    {
        OkButton.isEnabled = _enabled;
    }

    private void OnOkButtonClick()
    {
        // Rechecks the text here because this is also reached through OnMessageInputed, not only
        // through the button.
        if (IsRightMessageInput(InputField.text))
        {
            _onInputReady(InputField.text);
            Hide();
        }
    }

    private void OnCloseClick()
    {
        Hide();
    }
}
