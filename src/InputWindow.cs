/*
 * Shows a modal text-entry window and hands the accepted text to a callback supplied by the
 * caller. ShowInputWindow passes the input type and callback through Init, then opens the window.
 * Init looks up the title, description and OK label from localization keys built from the
 * lowercased type name. Start wires the OK, fade and close buttons and installs a per-character
 * validator on the field. Both that validator and the whole-string check switch on curType, so the
 * current type decides what can be typed and when OK is enabled.
 */
using UnityEngine;

public class InputWindow : WindowScriptCore<InputWindow> {
		
		public enum InputType {
				No,
				Invite_Guild_Member
		}
		
		private const int SOCIAL_ID_LENGTH = 6;
		public UISprite Fade;
		public UILabel TitleTF;
		public UILabel DescrTF;
		public UIInput InputField;
		public UILabel Input_TF;
		public UIImageButton OkButton;
		public UILabel OK_Label;
		
		private Common.OnInputReady _onInputReady;
		/// <summary>
		/// Set by Init. With InputType.No, every typed character is rejected and OK stays disabled.
		/// </summary>
		private InputType curType = InputType.No;
		
		public GameObject closeButton;
		
		private void Start() {
				ButtonEventListener.AddFunctionToButton(OkButton.gameObject, OnOkButtonClick);
				ButtonEventListener.AddFunctionToButton(Fade.gameObject, OnCloseClick);
				ButtonEventListener.AddFunctionToButton(closeButton, OnCloseClick);
				
				// The field calls its receiver's methods by these names, and Init points
				// eventReceiver at this game object, so OnInputed and OnInputChanged are found
				// here.
				InputField.functionName = "OnInputed";
				InputField.onInputChangedFunction = "OnInputChanged";
				InputField.validator = InputValidator;
		}
		
		public static void ShowInputWindow(InputType _type, Common.OnInputReady onInputReady) {
				instance.Init(_type, onInputReady);
				WindowManager.ShowWindow(NAME);
		}
		
		private void Init(InputType _type, Common.OnInputReady onInputReady) {
				// For example, Invite_Guild_Member gives the key
				// "#input_title_invite_guild_member".
				TitleTF.text = Localization.instance.Get("#input_title_" + _type.ToString().ToLower());
				DescrTF.text = Localization.instance.Get("#input_descr_" + _type.ToString().ToLower());
				OK_Label.text = Localization.instance.Get("#input_ok_label_" + _type.ToString().ToLower());
				InputField.text = string.Empty;
				InputField.defaultText = InputField.text;
				InputField.eventReceiver = gameObject;
				InputField.useLabelTextAtStart = false;
				curType = _type;
				_onInputReady = onInputReady;
				// Running the check on the just-cleared field disables OK, because the empty
				// string fails every type's test: length 0 is not 6, and No is always false.
				OnInputChanged();
		}
		
		private void OnInputed() {
				
		}
		
		private void OnInputChanged() {
				string inputStr = InputField.text;
				if (IsRightInput(inputStr)) {
						SetOkButtonEnabled(true);
				} else {
						SetOkButtonEnabled(false);
				}
		}
		
		private bool IsRightInput(string inputStr) {
				bool r = false;
				switch (curType) {
						case InputType.Invite_Guild_Member:
								r = IsRightInviteInput(inputStr);
								break;
						
						case InputType.No:
								r = false;
								break;
						
						default:
								r = false;
								break;
				}
				return r;
		}
		
		/// <summary>
		/// A '\0' result drops the typed character; any other returned character is inserted.
		/// </summary>
		private char InputValidator(string currentText, char nextChar) {
				char newChar = '\0';
				switch (curType) {
						case InputType.Invite_Guild_Member:
								newChar = InviteInputValidator(currentText, nextChar);
								break;
						
						case InputType.No:
								newChar = '\0';
								break;
						
						default:
								newChar = '\0';
								break;
				}
				return newChar;
		}
		
		
		private bool IsRightInviteInput(string inputStr) {
				// Rejects the player's own stored social id.
				bool notSameId = inputStr != JalviRo.GetSocialIdFromPlayerPrefs();
				// A 6-character string that passes StringIsLatin is accepted; 5 or 7 characters
				// are not.
				bool rightLength = MyUtil.StringIsLatin(inputStr) && inputStr.Length == SOCIAL_ID_LENGTH;
				return rightLength && notSameId;
		}
		
		private char InviteInputValidator(string currentText, char nextChar) {
				// The check runs on the text as it would be after the keystroke. With five
				// characters typed, a sixth is allowed and a seventh returns '\0'.
				string nextStr = currentText + nextChar;
				if (nextStr.Length <= SOCIAL_ID_LENGTH && MyUtil.StringIsLatin(currentText + nextChar)) {
						return nextChar;
				} else {
						return '\0';
				}
		}
		
		private void SetOkButtonEnabled(bool _enabled) {
				OkButton.isEnabled = _enabled;
				OK_Label.color = _enabled ? MyUtil.BUTTON_LABEL_GREEN_COLOR : MyUtil.BUTTON_LABEL_DISABLED;
		}
		
		private void OnOkButtonClick() {
				// The text is checked again here instead of relying on the button's enabled state.
				if (IsRightInput(InputField.text)) {
						// The callback runs before the window is hidden.
						_onInputReady(InputField.text);
						WindowManager.HideWindow(NAME);
				}
		}
		
		private void OnCloseClick() {
				WindowManager.HideWindow(NAME);
		}
		
}
