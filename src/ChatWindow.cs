using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ChatWindow : WindowScriptCore<ChatWindow> 
{
	/// <summary>
	/// When the window closes, a stored list longer than MAX_ELEMENT is cut to its last
	/// ELEMENTTOSAVE entries, for example 115 down to 100.
	/// </summary>
	private const int MAX_ELEMENT = 110;
	private const int ELEMENTTOSAVE = 100;
	
    public GameObject CloseBtn;
	public GameObject SmileyButton;
	public GameObject SmileyContainer;
	
    public GuildTabButton MainBtn;
	public GuildTabButton CountryBtn;
    public GuildTabButton GuildBtn;
    public GuildTabButton OfficerBtn;
    public GuildTabButton PMBtn;
	public GameObject SendBtn;
	public UISprite SendBtnBG;
	public UISprite CountrySprite;
	private Language curLan;
	
    public UISprite Frame;
    public UISprite Input_Frame;
	
    public UIInput InputField; 
	
	public GameObject GuildPimp;
	public GameObject OfficerPimp;
	public GameObject PMPimp;
	
	public UILabel CountryBtnTF;
	
	public UIAnchor LeftElementBorder;
	public UIAnchor RightElementBorder;
	public UIAnchor TopElementBorder;
	public UIAnchor BottomElementBorder;
	
    private const float FRAME_HEIGHT_OFFSET = 4;
    private const float FRAME_WIDTH_OFFSET = 7;
	
	public  AllChatController chatController; 
	
    public UISprite BottomChatBG;
	
    /// <summary>
    /// COUNTRY is pinned to 1, so GUILD, OFFICER and PM follow as 2, 3 and 4.
    /// </summary>
    public enum ChatState
    {
        ALL = 0,
		COUNTRY = 1,
        GUILD,
        OFFICER,
        PM,
    }
    public ChatState curState = ChatState.ALL;
	 
	private static Color NORMAL_COLOR = new Color(1, 1, 1);
	private static Color FADED_COLOR = new Color(0x7d / 255f, 0x7d / 255f, 0x7d / 255f);

    private void Start()
    {
        ButtonEventListener.AddFunctionToButton(CloseBtn, onCloseClick);
		ButtonEventListener.AddFunctionToButton(SmileyButton, onSmileyButtonClick);
        ButtonEventListener.AddFunctionToButton(MainBtn.gameObject, onMainBtnClick);
		ButtonEventListener.AddFunctionToButton(CountryBtn.gameObject, onCountryBtnClick);
        ButtonEventListener.AddFunctionToButton(OfficerBtn.gameObject, onOfficerBtnClick);
        ButtonEventListener.AddFunctionToButton(GuildBtn.gameObject, onGuildBtnClick);
        ButtonEventListener.AddFunctionToButton(PMBtn.gameObject, onPMBtnClick);
        ButtonEventListener.AddFunctionToButton(SendBtn, OnSendMesasgeButtonClick);
    }
	
	/// <summary>
	/// The window is shown before InitOnStart runs, so its serialized references are live when the
	/// state is set up. A non-empty ToUser opens on the PM tab.
	/// </summary>
	public static void showChatWindow(string ToUser = "", string toNick = "")
	{
		WindowManager.ShowWindow(NAME);
		instance.InitOnStart(ToUser, toNick);
	}
	
	private List<CommonMessage> myAllMessages = new List<CommonMessage>();
	private List<CommonMessage> myCountryMessages = new List<CommonMessage>();
	
	public override void Show()
	{
		base.Show();
	}
	
	private bool canChat = true;
	
	/// <summary>
	/// True while an initial load or a periodic refresh request is still waiting for its reply.
	/// </summary>
	public static bool WaitingForPosts()
	{
		return instance.WaitingPosts || instance.WaitingNewPosts;
	}
	
    /// <summary>
    /// Guild and officer tabs are shown only when guild info is ready and the player is in a guild;
    /// the officer tab also needs a rank that allows officer chat.
    /// </summary>
    private void InitOnStart(string ToUser, string toNick)
    {
		SmileyContainer.SetActive(false);
        UserPmToSend = ToUser;
        nick = toNick;
        setChatState(true);
        bool playerInGuild = JalviRo.GuildInfoReady() && JalviRo.AllGuildInfo.PlayerInGuild();
        bool playerCanSeeOfficerChat = playerInGuild &&
                JalviRo.AllGuildInfo.HasRankToSeeOfficerChat();
        GuildBtn.gameObject.SetActive(playerInGuild);
        OfficerBtn.gameObject.SetActive(playerCanSeeOfficerChat);
		
        curLan = Localization.instance.currentLanguage;
        CountrySprite.spriteName = Localization.GetSpriteNameByLanguage(curLan);
		CountryBtnTF.text = Localization.instance.Get("#chat_tab_national_name").Replace("%val%", Localization.instance.Get("#language_" + curLan.ToString().ToLower()));
		updatePimps();
		
		// With no private target the window opens on the global tab, otherwise on PM.
		if (string.IsNullOrEmpty(ToUser)) {
			ChangeState(ChatState.ALL);
		}
		else
		{
			ChangeState(ChatState.PM);
		}
		// Resizing is delayed by 0.1 s, presumably so the anchors have positioned the border
		// objects first.
		Initializer.WaitForProcedure(.1f, ResizeElements);
		InitInputField();
    }
	
	/// <summary>
	/// The frame's x scale is set from the distance between the left border and the frame, plus
	/// FRAME_WIDTH_OFFSET. Its y scale is the screen's y size plus FRAME_HEIGHT_OFFSET.
	/// </summary>
	private void ResizeElements()
	{
		float frame_width = Initializer.instance.ScreenSize().y + FRAME_HEIGHT_OFFSET;
		float frame_height = Mathf.Abs(LeftElementBorder.transform.position.x - Frame.transform.position.x) + FRAME_WIDTH_OFFSET;		
		Vector3 scale = Frame.transform.localScale;
		scale.x = frame_height;
		scale.y = frame_width;
		Debug.Log("frameWidth" + frame_height + " " + LeftElementBorder.transform.position.x + " " + Frame.transform.position.x);
		Frame.transform.localScale = scale;
	
		Vector3 input_frame_scale = Input_Frame.transform.localScale;
		input_frame_scale.x = scale.x;
		Input_Frame.transform.localScale = input_frame_scale;
		// The label wraps inside the input frame minus the send button width and another 150
		// units.
		InputField.label.lineWidth = (int)(input_frame_scale.x - SendBtn.transform.localScale.x - 150);
		
		Vector3 bottom_scale = BottomChatBG.transform.localScale;
	    bottom_scale.y = frame_height;
		BottomChatBG.transform.localScale = bottom_scale;
       }
	
	/// <summary>
	/// Unread markers: guild and officer show when the last viewed time is older than the newest
	/// message time; PM uses the server flag. With no state from the server, all three are hidden.
	/// </summary>
	public void updatePimps()
	{
		bool hasPrivateMessages = (JalviRo.chatMessagesState != null && 
                JalviRo.chatMessagesState.hasPrivateNewMessages);
		bool hasGuildMessages = JalviRo.chatMessagesState != null && 
				UserDataStorage.lastGuildMessageView < JalviRo.chatMessagesState.lastGuildMessage;
		bool hasOfficerMessages = (JalviRo.chatMessagesState != null && 
				UserDataStorage.lastGuildOfficerMessageView < JalviRo.chatMessagesState.lastOfficerGuildMessage);
				
		GuildPimp.SetActive(hasGuildMessages);
		OfficerPimp.SetActive(hasOfficerMessages);
        PMPimp.SetActive(hasPrivateMessages);
	}
	#region OnClick
	
	private void onSmileyButtonClick()
	{
		// On the PM tab the smiley panel only toggles while the "write to nick" prefix is still in
		// the input.
		if (curState == ChatState.PM) 
		{
			string userInput = InputField.text;
			string targetString = Localization.instance.Get("#chat_write_to_nick").Replace("%val%", nick);
			if (userInput.Contains(targetString) == false) return;
		}
		SmileyContainer.SetActive( !SmileyContainer.activeSelf );
	}
	
	private void onCloseClick()
	{
		if(WindowScriptCore<MapWindow>.IsInstantiatedAndShown())
		{
			MapWindow.UpdateChatCount();
		}
		// Stops the periodic refresh and the send cooldown; a cooldown stopped this way leaves
		// canChat false until the next ChangeState.
		StopAllCoroutines();
		if (UserDataStorage.AllMessagesIds.Count > MAX_ELEMENT)
		{
			// The ID list and the message list are trimmed separately, each by its own count, so
			// they stay aligned only if both already held the same number of entries.
			List<string> tempMes = UserDataStorage.AllMessagesIds.GetRange(UserDataStorage.AllMessagesIds.Count - ELEMENTTOSAVE, 
				ELEMENTTOSAVE);
			UserDataStorage.AllMessagesIds.Clear();
			UserDataStorage.AllMessagesIds = tempMes;
			
			List<CommonMessage> tempMessages = UserDataStorage.AllMessages.GetRange(UserDataStorage.AllMessages.Count - ELEMENTTOSAVE, 
				ELEMENTTOSAVE);
			UserDataStorage.AllMessages.Clear();
			UserDataStorage.AllMessages = tempMessages;

		}
		
		if (UserDataStorage.CountryMessagesIds.Count > MAX_ELEMENT)
		{
			List<string> tempMes2 = UserDataStorage.CountryMessagesIds.GetRange(UserDataStorage.CountryMessagesIds.Count - ELEMENTTOSAVE, 
				ELEMENTTOSAVE);
			UserDataStorage.CountryMessagesIds.Clear();
			UserDataStorage.CountryMessagesIds = tempMes2;
			
			List<CommonMessage> tempMessages2 = UserDataStorage.CountryMessages.GetRange(UserDataStorage.CountryMessages.Count - ELEMENTTOSAVE, 
				ELEMENTTOSAVE);
			UserDataStorage.CountryMessages.Clear();
			UserDataStorage.CountryMessages = tempMessages2;
		}
		
		// Locally sent messages not yet confirmed by the server are forgotten on close.
		myAllMessages.Clear();
		myCountryMessages.Clear();
		
        WindowManager.HideWindow(NAME, true);
    }
	
	private void SetUserToSendPM()
	{
		if (string.IsNullOrEmpty(UserPmToSend)) return;
		InputField.text = Localization.instance.Get("#chat_write_to_nick").Replace("%val%", nick);
	}
	
	public void writeToUser(string userId, string userNick)
	{
		if (curState != ChatState.PM)
		{
			ChangeState(ChatState.PM);
		}
		
		// Choosing yourself clears the PM target instead of setting it.
		if (userId != JalviRo.GetAccountId())
		{
			UserPmToSend = userId;
			nick = userNick;
		}
		else
		{
			clearUserToPm();
		}
		
		SetUserToSendPM();
	}
	
	/// <summary>
	/// Switching tabs marks guild or officer messages as viewed at server time, clears the PM
	/// unread flag and requests the full list for the tab. The old items are removed and any
	/// running refresh is stopped until the reply arrives.
	/// </summary>
	private void ChangeState(ChatState newState)
	{
		curState = newState;
        setChatState(true);
        UpdateDefaultMes();
		updateChoosenBtn();
		ScrollToBottom = true;
        switch (curState)
        {
            case ChatState.ALL:
                JalviRo.GetChatMessages();
                break;
			case ChatState.COUNTRY:
                JalviRo.GetChatCountryMessages();
                break;
            case ChatState.GUILD:
                UserDataStorage.lastGuildMessageView = UserDataStorage.serverNowTime;
                JalviRo.GetGuildPosts();
                break;
            case ChatState.OFFICER:
                UserDataStorage.lastGuildOfficerMessageView = UserDataStorage.serverNowTime;
                JalviRo.GetOfficerChatMessages();
                break;
            case ChatState.PM:
                if (JalviRo.chatMessagesState != null)
                {
                    JalviRo.chatMessagesState.hasPrivateNewMessages = false;
                }
                JalviRo.GetPrivateChatMessages();
                break;
        }
        // Set after the request call, so a reply delivered synchronously by it would find neither
        // flag set and take no list.
        WaitingPosts = true;
        WaitingNewPosts = false;
        chatController.RemoveAllItems();
		if (curState != ChatState.PM) {
			clearUserToPm();
            InputField.text = string.Empty;
		}
		else
		{
			SetUserToSendPM();
		}
        // Stopping by name only affects coroutines that were started by name, as
        // WaitForUpdatePosts always is here.
        StopCoroutine("WaitForUpdatePosts");
		
		updatePimps();
    }
	
	private void updateChoosenBtn()
	{
		MainBtn.SetChosen(curState == ChatState.ALL);
		CountryBtn.SetChosen(curState == ChatState.COUNTRY);
        GuildBtn.SetChosen(curState == ChatState.GUILD);
        OfficerBtn.SetChosen(curState == ChatState.OFFICER);
        PMBtn.SetChosen(curState == ChatState.PM);
	}
	
    private void onMainBtnClick()
    {
		if (curState == ChatState.ALL) return;
        ChangeState(ChatState.ALL);
    }
	
	private void onCountryBtnClick()
    {
		if (curState == ChatState.COUNTRY) return;
        ChangeState(ChatState.COUNTRY);
    }

    private void onGuildBtnClick()
    {
        if (curState == ChatState.GUILD) return;
        ChangeState(ChatState.GUILD);
    }

    private void onOfficerBtnClick()
    {
        if (curState == ChatState.OFFICER) return;
        ChangeState(ChatState.OFFICER);
    }

    private void onPMBtnClick()
    {
        if (curState == ChatState.PM) return;
        ChangeState(ChatState.PM);
    }
	
	#endregion
	
	private List<CommonMessage> TempPosts;
	
	/// <summary>
	/// A first reply replaces the whole view. A refresh reply adds only messages whose message_id
	/// is not yet in TempPosts. Every reply then restarts the refresh timer, so only one refresh
	/// loop runs.
	/// </summary>
	private void RecievePosts(List<CommonMessage> PostsList)
	{
        if (WaitingPosts)
        {
            TempPosts = PostsList;
            chatController.Init(PostsList, LeftElementBorder.transform.position, RightElementBorder.transform.position, TopElementBorder.transform.position, BottomElementBorder.transform.position, ScrollToBottom);
        } 
        else if (WaitingNewPosts)
        {
			List<CommonMessage> newMessages = new List<CommonMessage>();
			foreach(CommonMessage c in PostsList)
			{
				// TempPosts.Add would throw if TempPosts were still null here; the null test only
				// guards the lookup.
				if (TempPosts == null || TempPosts.FindLast(x => x.message_id == c.message_id) == null)
				{
					newMessages.Add(c);
					TempPosts.Add(c);
				}
			}
			
			if (newMessages.Count > 0)
			{
	            chatController.AddNewMessages(newMessages);
			}
        }
        WaitingPosts = false;
        WaitingNewPosts = false;
		ScrollToBottom = false;
        StopCoroutine("WaitForUpdatePosts");
        StartCoroutine("WaitForUpdatePosts");
	}
	
    public void RecieveOfficersPosts(CommonMessage[] posts)
    {
        if (curState != ChatState.OFFICER)
        {
            Debug.LogError("curState != ChatState.OFFICER");
            return;
        }
        List<CommonMessage> chatPosts = new List<CommonMessage>();
        if (posts != null && posts.Length > 0)
        {
            chatPosts.AddRange(posts);
        }
        // Officer, private and guild replies are reversed before display, unlike the global and
        // national lists.
        chatPosts.Reverse();
        RecievePosts(chatPosts);
    }
	
    public void RecievePrivatePosts(CommonMessage[] posts)
    {
        if (curState != ChatState.PM)
        {
            Debug.LogError("curState != ChatState.PM");
            return;
        }
        List<CommonMessage> chatPosts = new List<CommonMessage>();
        if (posts != null && posts.Length > 0)
        {
            chatPosts.AddRange(posts);
        }
        chatPosts.Reverse();
        RecievePosts(chatPosts);
    }
	
    public void RecieveAllPosts(List<CommonMessage> posts)
    {
       	if (curState != ChatState.ALL)
	    {
	      Debug.LogError("curState != ChatState.ALL");
	       return;
	    }
		
	    List<CommonMessage> chatPosts = new List<CommonMessage>();
	    if (posts != null && posts.Count > 0)
	    {
			
			foreach (CommonMessage c in posts)
			{
				// Messages without a sender become AUTO, the player's own become MY, and all
				// others OPPONENT.
				c.type = CommonMessage.MESSAGETYPE.OPPONENT;
				if (string.IsNullOrEmpty(c.from_profile_id))
				{
					c.type = CommonMessage.MESSAGETYPE.AUTO;
				}
				else if (c.from_profile_id == JalviRo.GetAccountId())
				{
					c.type = CommonMessage.MESSAGETYPE.MY;
				}
					
				chatPosts.Add(c);
			}	
	    }
		
		List<CommonMessage> myMes = new List<CommonMessage>();
		// Called on posts without the null check used above, so a null list throws here.
		List<CommonMessage> myAllMessagesReceive = posts.FindAll(x => x.from_profile_id == JalviRo.GetAccountId());
		
		// clear bad messages if we have
		foreach (CommonMessage c in myAllMessages)
		{
			int count = myAllMessagesReceive.FindAll(x => x.message == c.message).Count + myMes.FindAll(x => x.message == c.message).Count;
			List<CommonMessage> tempMessages = myAllMessages.FindAll(x => x.message == c.message);
			if (count < tempMessages.Count)
			{
				for (int i = Mathf.Max(count - 1, 0); i < tempMessages.Count; i++)
				{
					myMes.Add(tempMessages[i]);
				}
				
			}
		}
		
		foreach (CommonMessage c in myMes)
		{
			chatPosts.Add(c);
		}
		
	    RecievePosts( chatPosts);
    }
	
	public void RecieveCountryPosts(List<CommonMessage> posts)
    {
       	if (curState != ChatState.COUNTRY)
	    {
	      Debug.LogError("curState != ChatState.COUNTRY");
	       return;
	    }
		
	    List<CommonMessage> chatPosts = new List<CommonMessage>();
	    if (posts != null && posts.Count > 0)
	    {
			
			foreach (CommonMessage c in posts)
			{
				c.type = CommonMessage.MESSAGETYPE.OPPONENT;
				if (string.IsNullOrEmpty(c.from_profile_id))
				{
					c.type = CommonMessage.MESSAGETYPE.AUTO;
				}
				else if (c.from_profile_id == JalviRo.GetAccountId())
				{
					c.type = CommonMessage.MESSAGETYPE.MY;
				}
					
				chatPosts.Add(c);
			}
	    }
		
		List<CommonMessage> myMes = new List<CommonMessage>();
		List<CommonMessage> myAllMessagesReceive = posts.FindAll(x => x.from_profile_id == JalviRo.GetAccountId());
		
		// clear bad messages if we have
		foreach (CommonMessage c in myCountryMessages)
		{
			int count = myAllMessagesReceive.FindAll(x => x.message == c.message).Count + myMes.FindAll(x => x.message == c.message).Count;
			List<CommonMessage> tempMessages = myCountryMessages.FindAll(x => x.message == c.message);
			if (count < tempMessages.Count)
			{
				for (int i = Mathf.Max(count - 1, 0); i < tempMessages.Count; i++)
				{
					myMes.Add(tempMessages[i]);
				}
				
			}
		}
		
		foreach (CommonMessage c in myMes)
		{
			chatPosts.Add(c);
		}
		
	    RecievePosts(chatPosts);
    }
	

    public void RecieveGuildPosts(GuildMessageData[] guild_posts)
    {
        if (curState != ChatState.GUILD)
        {
            Debug.LogError("curState != ChatState.GUILD");
            return;
        }
        List<CommonMessage> chatPosts = new List<CommonMessage>();
        if (guild_posts != null && guild_posts.Length > 0)
        {
            foreach (GuildMessageData guidlPost in guild_posts)
            {
                CommonMessage.MESSAGETYPE type = CommonMessage.MESSAGETYPE.OPPONENT;
                // Own posts take precedence over the auto-message, GM and officer types.
                if (guidlPost.profile_id == JalviRo.GetAccountId())
                {
                    type = CommonMessage.MESSAGETYPE.MY;
                }
                else if (guidlPost.type_message == "AUTO_MESSAGE")
                {
                    type = CommonMessage.MESSAGETYPE.AUTOGUILD;
                }
                else if (guidlPost.rank == PlayerGuildRank.GM)
                {
                    type = CommonMessage.MESSAGETYPE.GM;
                }
                else if (guidlPost.rank == PlayerGuildRank.OFFICER)
                {
                    type = CommonMessage.MESSAGETYPE.OFFICER;
                }

				// the post's id tells a refresh's new posts from those shown (RecievePosts)
				chatPosts.Add(new CommonMessage(guidlPost.player_name, guidlPost.profile_id, guidlPost.message,
                    guidlPost.GetMessageDateTime(), type, guidlPost.extra) { message_id = guidlPost.id.ToString() });
            }
        }
        chatPosts.Reverse();
        RecievePosts(chatPosts);
    }

    private bool WaitingPosts = false;
    private bool WaitingNewPosts = false;
	
	private bool ScrollToBottom = false;

    public string UserPmToSend;
    public string nick;

    /// <summary>
    /// Waits GUILD_POSTS_UPDATE_INTERVAL seconds, asks for new posts for the current tab, then
    /// restarts itself. RecievePosts also restarts it when the reply arrives.
    /// </summary>
    private IEnumerator WaitForUpdatePosts()
    {
        yield return new WaitForSeconds(Constants.GUILD_POSTS_UPDATE_INTERVAL);
        WaitingNewPosts = true;
        switch (curState)
        {
            case ChatState.ALL:
                JalviRo.GetChatMessages();
                break;
			case ChatState.COUNTRY:
                JalviRo.GetChatCountryMessages();
                break;
            case ChatState.GUILD:
                JalviRo.GetNewGuildPosts();
                break;
            case ChatState.OFFICER:
                // An officer refresh also updates the last-viewed time, so the officer marker
                // clears while that tab is open.
                UserDataStorage.lastGuildOfficerMessageView = UserDataStorage.serverNowTime;
                JalviRo.GetOfficerChatMessages();
                break;
            case ChatState.PM:
                if (JalviRo.chatMessagesState != null)
                {
                    JalviRo.chatMessagesState.hasPrivateNewMessages = false;
                }
                JalviRo.GetPrivateChatMessages();
                break;
        }
        StartCoroutine("WaitForUpdatePosts");
    }

    private void InitInputField()
    {
        InputField.functionName = "OnMessageInputed";
        InputField.onInputChangedFunction = "OnInputChanged";
        InputField.validator = InputMessageValidator;
		// The prompt text is put into the input itself only when there is no PM target;
		// RecieveMesasgeInputed refuses to send that exact text.
		if (string.IsNullOrEmpty(UserPmToSend)) InputField.text = Localization.instance.Get("#input_guild_message");
        InputField.defaultText = Localization.instance.Get("#input_guild_message");
        InputField.useLabelTextAtStart = false;
        InputField.eventReceiver = gameObject;
        InputField.useLabelTextAtStart = false;
        OnInputChanged();
    }
	
	public void AddSmileyToString(string smiley)
	{
		// The same PM prefix rule as the smiley button: nothing is appended once the prefix has
		// been edited away.
		if (curState == ChatState.PM) 
		{
			string userInput = InputField.text;
			string targetString = Localization.instance.Get("#chat_write_to_nick").Replace("%val%", nick);
			if (userInput.Contains(targetString) == false) return;
		}
		inputSelect();
		string strToSet = InputField.text;
		if (IsRightMessageInput(strToSet + smiley)) {
			InputField.text = strToSet + smiley;
		}
	}

    private void UpdateDefaultMes()
    {
        InputField.defaultText = (curState == ChatState.PM) ?
                                Localization.instance.Get("#input_chat_message_pm") :
                                Localization.instance.Get("#input_guild_message");
    }

    private void OnMessageInputed()
    {
        if (IsRightMessageInput(InputField.text))
        {
            RecieveMesasgeInputed();
        }
    }

    private void clearUserToPm()
    {
        nick = string.Empty;
        UserPmToSend = string.Empty;
    }

    /// <summary>
    /// On the PM tab, deleting any part of the "write to nick" prefix wipes the input and drops the
    /// PM target.
    /// </summary>
    private void OnInputChanged()
    {
        string message = InputField.text;
        message = ChatFilterDataHelper.validateString(message);

        IsRightMessageInput(message);

        if (curState == ChatState.PM)
        {
            string targetString = Localization.instance.Get("#chat_write_to_nick").Replace("%val%", nick);
            if (message.Contains(targetString) == false)
            {
                message = string.Empty;
                clearUserToPm();
            }
        }
        InputField.text = message;
    }

    private void SetSendButtonEnabled(bool _enabled)
    {
        SendBtn.SetActive(_enabled);
    }

    /// <summary>
    /// Apart from the character rules, a message is too long when its printed height with the caret
    /// reaches the input frame's y scale. The label text is restored afterwards, so calling this
    /// only for the check still rewrites the label.
    /// </summary>
    private bool IsRightMessageInput(string inputStr)
    {
        bool isRightMessage = !string.IsNullOrEmpty(inputStr) && 
            			      MyUtil.StringHasLatinOrCirillicOnlyLetters(inputStr) &&
            			      !MyUtil.StringHasTwoSpacesInRow(inputStr);
        if (isRightMessage == true)
        {
            InputField.label.text = inputStr + InputField.caratChar;
            Vector2 labelSize = InputField.label.font.CalculatePrintedSize(InputField.label.processedText, false, InputField.label.symbolStyle);
            labelSize *= InputField.label.transform.localScale.x;
            isRightMessage = labelSize.y < Input_Frame.transform.localScale.y;
        }
        InputField.label.text = inputStr;
        return isRightMessage;
    }

    private char InputMessageValidator(string currentText, char nextChar)
    {
        bool isRightMessage = IsRightMessageInput(currentText + nextChar);
        if (isRightMessage)
        {
            return nextChar;
        }
        return '\0';
    }

    private void OnSendMesasgeButtonClick()
    {
        if (IsRightMessageInput(InputField.text))
        {
            RecieveMesasgeInputed();
        }
    }

	private void setChatState(bool seCanChat)
	{
		canChat = seCanChat;
		SendBtnBG.color = canChat ? NORMAL_COLOR : FADED_COLOR;
	}

    /// <summary>
    /// canChat is the send cooldown: sending sets it false, and waiteForLastMessage sets it back
    /// after NEW_POST_WAITE_TIME_INTERVAL seconds.
    /// </summary>
    private void RecieveMesasgeInputed()
    {
		if (canChat == false) return;
		string message = InputField.text;
		if (message == string.Empty || message == Localization.instance.Get("#input_guild_message")) return;
		if (curState == ChatState.PM && string.IsNullOrEmpty(UserPmToSend)) return;
		
        SmileyContainer.SetActive(false);
		
		if (curState == ChatState.PM) {
			string targetString = Localization.instance.Get("#chat_write_to_nick").Replace("%val%", nick);
			// The PM prefix is stripped from the sent text, then put back so the next message goes
			// to the same user.
			message = message.Replace(targetString, string.Empty);
			SetUserToSendPM();
		}
		else
		{
			InputField.text = string.Empty;
		}
       	
		CommonMessage newMessage = CommonMessage.CreateThisPlayerMessage(message);
		if (curState == ChatState.PM) {
			newMessage.to_profile_id = UserPmToSend;
			newMessage.to_nickname = nick;
		}
		
		// The message is shown at once. Only global and national sends are remembered for the
		// pending-message matching in the receive methods.
		chatController.AddThisPlayerMessage(newMessage);
        StartCoroutine("waiteForLastMessage");
		
        setChatState(false);
        switch (curState)
        {
            case ChatState.ALL:
                JalviRo.PushMessageToChat(message);
				myAllMessages.Add(newMessage);
                break;
			case ChatState.COUNTRY:
                JalviRo.PushMessageToCountryChat(message);
				myCountryMessages.Add(newMessage);
                break;
            case ChatState.GUILD:
                JalviRo.AddGuildPost(message);
                break;
            case ChatState.OFFICER:
                JalviRo.PushOfficerMessageToChat(message);
                break;
            case ChatState.PM:
                JalviRo.PushPrivateMessageToChat(message, UserPmToSend, nick);
                break;
        }
		StartCoroutine("SelectInput");
    }
	
	/// <summary>
	/// Waits until the end of the frame before focusing the input again after sending.
	/// </summary>
	private IEnumerator SelectInput()
	{
		yield return new WaitForEndOfFrame();
		inputSelect();
	}
	
	public void inputSelect()
	{
		InputField.selected = true;
	}
	
	private IEnumerator waiteForLastMessage()
	{
		yield return new WaitForSeconds(Constants.NEW_POST_WAITE_TIME_INTERVAL);
		setChatState(true);
        Debug.Log("can chat again");
	}
}
