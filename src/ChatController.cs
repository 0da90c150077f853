/*
 * Drives a friend chat panel. It loads a friend's messages into a ChatSlider, places and sizes the
 * send box and button between two anchored border transforms, and checks typed text by measuring
 * its rendered height. Show either requests messages from the server or passes fake ones to
 * RecieveFriendMessages, which sizes the layout and fills the slider. Tapping the input moves the
 * send box just below the friend's element and deactivates the slider; sending adds the message,
 * moves the box back to the screen bottom and reactivates the slider. Each move resets the
 * slider's scroll bounds.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChatController : MonoBehaviourExt
{		
		private const float MESSAGE_WIDTH_MULT = 1f;
		private const float BOTTOM_OFFSET = 20f;
		private const float INPUT_MESSAGE_TEXT_OFFSET = 7f;


	private ChatSlider _FriendChatSlider;
	
	private Transform _LeftElementBorder;
	private Transform _RightElementBorder;
	private UIAnchor _LeftElementBorderAnchor;
	private UIAnchor _RightElementBorderAnchor;

	// SendContainer	
	private Vector3 sendContainerBounds;
	private Transform _SendContainer;
		// SendContainer.InputContainer.
		private UILabel _Message_TF;
		// SendContainer.SendButton.
		private Vector3 sendButtonBounds;
		private UIImageButton _SendButton;
		private UILabel _sendButton_Label;
		// SendContainer.InputContainer.	
		private Vector3 inputContainerBounds;
		private Transform _InputContainer;
			// SendContainer.InputContainer.Message_Input.
			private UIInput _Message_Input;
			// SendContainer.InputContainer.Message_BG.
			private UISprite _Message_BG;
	
	/// <summary>
	/// Both are set in RecieveFriendMessages from the distance between the border transforms;
	/// ChatSlider reads DragColliderWidth as its drag width and MessageLineWidth to right-align
	/// this player's messages.
	/// </summary>
	public static float DragColliderWidth;
	public static float MessageLineWidth = 0; 
	
	private ChatSlider FriendChatSlider {
		get {
			if (_FriendChatSlider == null) {
				_FriendChatSlider = transform.Find ("ChatSlider").GetComponent<ChatSlider>();
			}
			return _FriendChatSlider;
		}
	}
	
	private Transform LeftElementBorder {
		get {
			if (_LeftElementBorder == null) {
				_LeftElementBorder = transform.Find ("LeftElementBorder");
			}
			return _LeftElementBorder;
		}
	}
	private Transform RightElementBorder {
		get {
			if (_RightElementBorder == null) {
				_RightElementBorder = transform.Find ("RightElementBorder");
			}
			return _RightElementBorder;
		}
	}
	
	private UIAnchor LeftElementBorderAnchor {
		get {
			if (_LeftElementBorderAnchor == null) {
				_LeftElementBorderAnchor = LeftElementBorder.GetComponent <UIAnchor>();
			}
			return _LeftElementBorderAnchor;
		}
	}
	private UIAnchor RightElementBorderAnchor {
		get {
			if (_RightElementBorderAnchor == null) {
				_RightElementBorderAnchor = RightElementBorder.GetComponent <UIAnchor>();
			}
			return _RightElementBorderAnchor;
		}
	}
	
	// SendContainer.
	private Transform SendContainer {	
		get {
			if (_SendContainer == null) {
				// _SendContainer is assigned before InitSendContainerBounds runs because that
				// method reads this property again and would otherwise recurse.
				_SendContainer = transform.Find("SendContainer");
				InitSendContainerBounds();
			}
			return _SendContainer;
		}
	}
		// SendContainer.InputContainer.
		private UILabel Message_TF {
			get {
				if (_Message_TF == null) {
					_Message_TF = SendContainer.Find ("InputContainer/Message_TF").GetComponent <UILabel>();
				}
				return _Message_TF;
			}
		}
		// SendContainer.SendButton.
		private UIImageButton SendButton {
			get {
				if (_SendButton == null) {
					_SendButton = SendContainer.Find("SendButton").GetComponent<UIImageButton>();
					// sendButtonBounds and inputContainerBounds are filled only on the first
					// access of their getters, and the layout methods read these cached sizes, so
					// they stay zero until the getter has run. Start touches SendButton, and
					// ResizeSendContainer touches InputContainer.
					sendButtonBounds = NGUIMath.CalculateAbsoluteWidgetBounds(_SendButton.transform).size;
				}
				return _SendButton;
			}
		}
		private UILabel sendButton_Label {
			get {
				if (_sendButton_Label == null) {
					_sendButton_Label = SendButton.transform.Find("Label").GetComponent<UILabel>();
				}
				return _sendButton_Label;	
			}	
		}
		// SendContainer.InputContainer.		
		private Transform InputContainer {
			get {
				if (_InputContainer == null) {
					_InputContainer = transform.Find("SendContainer/InputContainer");
					inputContainerBounds = NGUIMath.CalculateAbsoluteWidgetBounds(_InputContainer).size;
				}
				return _InputContainer;
			}
		}
			// SendContainer.InputContainer.Message_Input.
			private UIInput Message_Input {
				get {
					if (_Message_Input == null) {
						_Message_Input = SendContainer.Find("InputContainer/Message_Input").GetComponent<UIInput>();
					}
					return _Message_Input;
				}
			}
			// SendContainer.InputContainer.Message_BG.
			private UISprite Message_BG {
				get {
					if (_Message_BG == null) {
						_Message_BG = SendContainer.Find ("InputContainer/Message_BG").GetComponent <UISprite>();
					}
					return _Message_BG;
				}
			}
						
	void Start() {
		ButtonEventListener.AddFunctionToButton (SendButton.gameObject, OnSendMessageClick);
		ButtonEventListener.AddFunctionToButton (Message_Input.gameObject, InMessageInputClick);		
	}	
	
	public void Show (FriendElement friend)
	{
		curFriend = friend;
		curFriend.SetSpeechButtonHighlighted(true);
		// With the server on, the request is made here and the waiting flag is set;
		// RecieveFriendMessages clears it. Offline, the fake messages are delivered at once.
		if (GameSettings.USE_SERVER) {
			WaitingForMessages = true;
			JalviRo.GetMessagesFromPlayer (curFriend.Data.Account_Id);
		} else {
			List<MessageData> friend_messages = UserDataStorage.GetFakeMessagesForFriend (curFriend.Data);
			RecieveFriendMessages (friend_messages);
		}
	}
	
	public void RecieveFriendMessages (List<MessageData> friend_messages)
	{ 
		gameObject.SetActive (true);
		// Calling the anchors' Start before reading the borders lets them be placed at their
		// anchored spots first, so the widths and layout below use current positions.
		RightElementBorderAnchor.Start ();
		LeftElementBorderAnchor.Start ();
		DragColliderWidth = Mathf.Abs (RightElementBorder.position.x - LeftElementBorder.position.x);
		MessageLineWidth = Mathf.Abs (RightElementBorder.position.x - LeftElementBorder.position.x) * MESSAGE_WIDTH_MULT;
		WaitingForMessages = false;
		SetFriendChatSliderActive (true);
		FriendChatSlider.Init (friend_messages, LeftElementBorder.position, RightElementBorder.position);
		// The send box is laid out only after the slider is filled, because
		// SetSendContainerOnBottom hands the slider its scroll bounds and scrolls to its last
		// message.
		SetSendContainerOnBottom();
		SetSendButtonEnabled (false);
		InitMessageInput ();	
	}
	
	private void InitMessageInput ()
	{		
		Message_Input.text = string.Empty;
		// The input reports submitted text by calling the method named in functionName on
		// eventReceiver, which is how OnMessageInputed gets called.
		Message_Input.eventReceiver = gameObject;
		Message_Input.functionName = "OnMessageInputed";		
		Message_Input.validator = MessageInputValidator;
	}
		
	public Vector3 GetGlobalBottomBorder ()
	{
		Vector3 globalPos = Vector3.zero;
		// When the input sits under the friend element, the slider's bottom is the screen bottom;
		// otherwise it is one container height above the send box's position.
		// ChatSlider.SetElementOnBottom uses this point to align the last message.
		if (InputOnTop) {			
			globalPos = Initializer.instance.BottomCenterPoint;
		} else {
			globalPos = GetInputGlobalPosWithBottomShift();
		}
		return globalPos;
	}
	
	public Vector3 GetInputGlobalPosWithBottomShift ()
	{
		Vector3 globalPos = SendContainer.position;
		// The cached container height is added here, and GetInputGlobalPosWithTopShift subtracts
		// it to give the point one height below.
		globalPos.y += sendContainerBounds.y;
		return globalPos;
	}
	
	public Vector3 GetInputGlobalPosWithTopShift ()
	{
		Vector3 globalPos = SendContainer.position;
		globalPos.y -= sendContainerBounds.y;
		return globalPos;
	}
	
	public void Hide ()
	{			
		WaitingForMessages = false;
		if (curFriend != null) { 
			curFriend.SetSpeechButtonHighlighted(false);
		} 
		curFriend = null;
		gameObject.SetActive (false);
		// Clearing the items leaves the slider empty for the next Show, which refills it through
		// Init.
		FriendChatSlider.RemoveAllItems ();
	}
	
	private void OnSendMessageClick ()
	{
		// inputedMessage holds the last text that passed IsRightInput, and the button is enabled
		// only after such a check passes; here the text is cleared and the button disabled again.
		SendMessageToFriend (inputedMessage);
		Message_Input.selected = false;
		Message_Input.text = string.Empty;
		inputedMessage = string.Empty;
		SetSendButtonEnabled (false);
	}
	
	private void InMessageInputClick ()
	{
		SetSendContainerOnTop();
		SetFriendChatSliderActive (false);
	}
		
	private void OnInputChanged ()
	{
		string input_str = Message_Input.text;
		if (IsRightInput(input_str)) {
			inputedMessage = input_str;
			SetSendButtonEnabled (true);
		} else {
			SetSendButtonEnabled(false);	
		}
	}

	private void OnMessageInputed (string input_text)
	{
		if (IsRightInput(input_text)) {	
			Message_Input.selected = false;
			inputedMessage = input_text;
			SetSendButtonEnabled (true);
		} else {
			SetSendButtonEnabled(false);	
		}
	}

	private char MessageInputValidator (string currentText, char nextChar)
	{
		// The validator tests the text as it would be with the new character. Returning the zero
		// char refuses the keystroke, so typing stops once the text would outgrow the input field.
		if (IsRightInput(currentText + nextChar)) {
			return nextChar;
		}
		return (char) 0;
	}
		
	
	private FriendElement curFriend;
	public static bool WaitingForMessages = false;
	private void SendMessageToFriend (string message_str)
	{				
		MessageData new_message = MessageData.CreateThisPlayerMessage (message_str, curFriend.Data.Account_Id);				
		SetFriendChatSliderActive (true);		
		FriendChatSlider.AddOneMessage (new_message);
		if (GameSettings.USE_SERVER) {
			JalviRo.SendMessageToPlayer (curFriend.Data.Account_Id, message_str);
		}
		
		SetSendContainerOnBottom ();
	}
	
	// option functions
	private void SetSendButtonEnabled (bool _enable)
	{
		UIButtonType type = _enable ? UIButtonType.SEND_OPEN : UIButtonType.SEND_LOCKED;
		MyUtil.SetUIButtonSprite (type, SendButton, sendButton_Label);
		SendButton.isEnabled = _enable;
	}
		
	private bool IsRightInput (string input_str)
	{	
		bool is_right_input = !string.IsNullOrEmpty (input_str);
		if (is_right_input) {
			// The candidate is measured by writing it, plus the caret, into the visible label and
			// reading back its rendered height, so this check also changes what the label shows.
			// It passes only if that height plus 7 units of padding above and below stays under
			// the input's height; null or empty text always fails.
			Message_TF.text = input_str + Message_Input.caratChar;
			float input_height = NGUIMath.CalculateAbsoluteWidgetBounds (Message_TF.transform).size.y;
			float max_height = NGUIMath.CalculateAbsoluteWidgetBounds (Message_Input.transform).size.y;			
			is_right_input = ((input_height + 2 * INPUT_MESSAGE_TEXT_OFFSET) < max_height);			
		} else {
			is_right_input = false;
		}
		return is_right_input;
	}
		
	private void SetSendContainerOnTop ()
	{		
		InitSendContainerBounds();
		Vector3 container_pos = SendContainer.position;
		float curFriendTopY = curFriend.transform.position.y;
		float crFrizndElemHeight = FriendElementsController.RealElementRectangle.y;
		// The container goes below the current friend element: from the element's y, move down
		// half the element height, the input container's height and half the send button's height.
		// The slider then scrolls between one container height below the box and 20 units above
		// the screen bottom.
		float newContainerY = curFriendTopY - crFrizndElemHeight/2 - inputContainerBounds.y - sendButtonBounds.y/2;
		container_pos.y = newContainerY;
		SendContainer.position = container_pos;
		
		
		Vector3 topBorder = GetInputGlobalPosWithTopShift();
		Vector3 bottomBorder = Initializer.instance.BottomCenterPoint + new Vector3(0, BOTTOM_OFFSET, 0);
		InputOnTop = true;
		FriendChatSlider.SetScrollBounds( topBorder, bottomBorder);
		ResizeSendContainer ();			
	}
		
	
	private void SetSendContainerOnBottom ()
	{	
		
		InitSendContainerBounds();	
		Vector3 container_pos = SendContainer.position;
		float sendButtonHeight = NGUIMath.CalculateAbsoluteWidgetBounds (SendButton.transform).size.y;
		float screenBottom = Initializer.instance.BottomScreenPos();
		// The container's y is set half the send button's height above the screen bottom. The
		// slider then scrolls between the friend element and one container height above the box.
		float newContainerY = screenBottom + sendButtonHeight/2;
		container_pos.y = newContainerY;
		SendContainer.position = container_pos;
		
		
		Vector3 topBorder = curFriend.transform.position;
		Vector3 bottomBorder = GetInputGlobalPosWithBottomShift();
		InputOnTop = false;
		FriendChatSlider.SetScrollBounds( topBorder, bottomBorder);		
		ResizeSendContainer ();
		SetFriendChatSliderActive (true);
	}
	
	private void ResizeSendContainer ()
	{
		
		// send container transform
		Vector3 new_send_container_pos = SendContainer.position;
		float curLeft = LeftElementBorder.position.x;
		new_send_container_pos.x = curLeft;
		SendContainer.position = new_send_container_pos;
		
		float elementOffset = 5;
		// sendButtom transform
		Vector3 new_send_button_pos = SendButton.transform.position;
		Vector3 new_input_container_pos = InputContainer.position;
		Vector3 new_message_bg_scale = Message_BG.transform.localScale;
		Vector3 new_message_input_scale = Message_Input.transform.localScale;
		Vector3 new_message_tf_pos = Message_TF.transform.position;
		
		int new_message_line_width = Message_TF.lineWidth;
		
		float sendButtonWidth = sendButtonBounds.x;
		float sendButtonHeight = sendButtonBounds.y;
		
		// The button is left-aligned to the left border, and the input spans the borders minus 5
		// units on each side. Example: borders at x 0 and 300 give an input width of 290 starting
		// at x 5, and a label line width of 290 - 14 = 276.
		new_send_button_pos.x = LeftElementBorder.position.x  + sendButtonWidth/2;
		SendButton.transform.position = new_send_button_pos;
		
		
		float new_input_height = inputContainerBounds.y;
		float new_input_width = RightElementBorder.position.x - LeftElementBorder.position.x - 2 * elementOffset;
		float new_input_pos_x = LeftElementBorder.position.x + elementOffset;
		// The input container's y leaves a 5-unit gap plus the full input height above the
		// button's top edge.
		float new_input_pos_y = new_send_button_pos.y + sendButtonHeight/2 + elementOffset + new_input_height;
		
		new_input_container_pos.x = new_input_pos_x;
		new_input_container_pos.y = new_input_pos_y;
		
		new_message_bg_scale.x = new_input_width;
		new_message_bg_scale.y = new_input_height;
		
		new_message_input_scale.x = new_input_width;
		new_message_input_scale.y = new_input_height;
		
		new_message_tf_pos = new_input_container_pos;
		new_message_tf_pos.x += INPUT_MESSAGE_TEXT_OFFSET;
		new_message_tf_pos.y -= INPUT_MESSAGE_TEXT_OFFSET;
		
		new_message_line_width = (int) (new_input_width -  2 * INPUT_MESSAGE_TEXT_OFFSET);
		
		InputContainer.position = new_input_container_pos;
		Message_BG.transform.localScale = new_message_bg_scale;
		Message_Input.transform.localScale = new_message_input_scale;
		Message_TF.transform.position = new_message_tf_pos;
		
		
		Message_TF.lineWidth = new_message_line_width;
		
		// Bounds are refreshed after resizing so the border getters and SetSendContainerOnTop use
		// the new size.
		InitSendContainerBounds();

	}
	
	public bool InputOnTop = false;
	private string inputedMessage = string.Empty;

	private void InitSendContainerBounds ()
	{
		sendContainerBounds = NGUIMath.CalculateAbsoluteWidgetBounds(SendContainer).size;
	}
		
	private void SetFriendChatSliderActive (bool _active)
	{
		FriendChatSlider.gameObject.SetActive (_active);
	}
}
