/*
 * Drives the friends screen: it lists friends and incoming invites, opens a chat for one friend,
 * and handles the invite, redeem, send-to-all and close buttons. ShowFriendsWindow resets the chat
 * and labels and shows the window. After 0.1 s, InitAfterShow sizes the list and runs
 * OnFriendsButtonClick, which draws the list at once from JalviRo's cached friends and invites.
 * When the server is used, that click also raises the static Waiting flags and requests fresh
 * data. RecieveFriendsList and RecieveInvitesList each clear their own flag, and whichever arrives
 * second rebuilds the list through MergeFriendsAndInvitesList. The static ChatShown flag makes
 * closing and tab changes shut an open chat first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class FriendsWindow : WindowScriptCore<FriendsWindow>
{
    /// <summary>
    /// Static pending-request flags shared across the class: OnFriendsButtonClick sets them before
    /// asking the server, and the Recieve methods and ShowChat clear them.
    /// </summary>
    public static bool WaitingForFriends = false;
    public static bool WaitingForInvites = false;
    public static bool WaitingForInvitesCount = false;
    public static bool WaitingForNewMesagesCounts = false;

    /// <summary>
    /// Static so callers outside the window can check it; ShowChat sets it and HideChat clears it.
    /// </summary>
    public static bool ChatShown = false;

    private enum State {
        Friends,
        IncomingInvites,
        OutgoingInvites
    }

    /// <summary>
    /// Current tab; the empty-list test and CheckSendAllButton read it, and it starts as Friends.
    /// </summary>
    private State curState;
   
    private FriendElementsController _friendController;
    /// <summary>
    /// Each accessor below finds its child by path on first use and caches the result; if the path
    /// is missing, the chained GetComponent or gameObject call throws NullReferenceException.
    /// </summary>
    public FriendElementsController FriendController
    {
        get
        {
            return _friendController ?? (_friendController = transform.Find("FriendContainer").GetComponent<FriendElementsController>());
        }
    }
    private ChatController _friendChatController;
    public ChatController FriendChatController
    {
        get
        {
            return _friendChatController ?? (_friendChatController = transform.Find("ChatController").GetComponent<ChatController>());
        }
    }
    private Transform _leftElementBorder;
    private Transform LeftElementBorder
    {
        get
        {
            return _leftElementBorder ?? (_leftElementBorder = transform.Find("LeftElementBorder"));
        }
    }

    private Transform _rightElementBorder;
    private Transform RightElementBorder
    {
        get
        {
            return _rightElementBorder ?? (_rightElementBorder = transform.Find("RightElementBorder"));
        }
    }

    private GameObject _closeButton;
    private GameObject CloseButton
    {
        get
        {
            return _closeButton ?? (_closeButton = transform.Find("LeftContainer/CloseButton").gameObject);
        }
    }
    private UILabel _titleTf;
    private UILabel TitleTf
    {
        get
        {
            return _titleTf ?? (_titleTf = transform.Find("FriendContainer/Title_TF").GetComponent<UILabel>());
        }
    }

    private UILabel _subtitle;
    private UILabel subtitle
    {
        get
        {
            return _subtitle ?? (_subtitle = transform.Find("FriendContainer/Subtitle").GetComponent<UILabel>());
        }
    }

    private UISprite _titleBlood;
    private UISprite titleBlood
    {
        get
        {
            return _titleBlood ?? (_titleBlood = transform.Find("FriendContainer/Blood").GetComponent<UISprite>());
        }
    }

    private TabButton _sendAllButton;
    private TabButton sendAllButton
    {
        get
        {
            return _sendAllButton ?? (_sendAllButton = transform.Find("FriendContainer/SendAllButton").GetComponent<TabButton>());
        }
    }

    private UILabel _centerInfoTf;
    private UILabel CenterInfoTf
    {
        get
        {
            return _centerInfoTf ?? (_centerInfoTf = transform.Find("Center_Info_TF").GetComponent<UILabel>());
        }
    }

    private TabButton _friendsButton;
    private TabButton FriendsButton
    {
        get
        {
            return _friendsButton ?? (_friendsButton = transform.Find("LeftContainer/FriendsButton").GetComponent<TabButton>());
        }
    }
  
    /// <summary>
    /// Same lazy caching as the other accessors, written with an explicit null check instead of ??.
    /// </summary>
    private GameObject _InviteButton;
    private GameObject InviteButton
    {
        get
        {
            if (_InviteButton == null)
            {
                _InviteButton = transform.Find("LeftContainer/InviteButton").gameObject;
            }
            return _InviteButton;
        }
    }

    private GameObject _redeemButton;
    private GameObject redeemButton{
        get
        {
            return _redeemButton ?? (_redeemButton = transform.Find("LeftContainer/RedeemButton").gameObject);
        }
    }

    private UISprite _redeemButtonSprite;
    private UISprite redeemButtonSprite
    {
        get
        {
            // The icon, lock and text parts are looked up under redeemButton, so they depend on
            // that accessor resolving first.
            return _redeemButtonSprite ?? (_redeemButtonSprite = redeemButton.transform.Find("button_icon").GetComponent<UISprite>());
        }
    }

    private UISprite _redeemButtonLockSprite;
    private UISprite redeemButtonLockSprite
    {
        get
        {
            return _redeemButtonLockSprite ?? (_redeemButtonLockSprite = redeemButton.transform.Find("lock_icon").GetComponent<UISprite>());
        }
    }

    private UILabel _redeemButtonText;
    private UILabel redeemButtonText
    {
        get
        {
            return _redeemButtonText ?? (_redeemButtonText = redeemButton.transform.Find("ButtonText_TF").GetComponent<UILabel>());
        } 
    }

    private GameObject _NoFriendsPref;
    private GameObject NoFriendsPref
    {
        get
        {
            if (_NoFriendsPref == null)
            {
                _NoFriendsPref = transform.Find("No_Friends_Prefab").gameObject;
            }
            return _NoFriendsPref;
        }
    }

    private GameObject _NoFriendsButton;
    private GameObject NoFriendsButton
    {
        get
        {
            if (_NoFriendsButton == null)
            {
                _NoFriendsButton = transform.Find("No_Friends_Prefab/OkButton").gameObject;
            }
            return _NoFriendsButton;
        }
    }

    private UISprite _friendsCountBg;
    private UISprite FriendsCountBg
    {
        get
        {
            // The invite-count badge and its label are children of the Friends tab button.
            return _friendsCountBg ?? (_friendsCountBg = FriendsButton.transform.Find("Pimp").GetComponent<UISprite>());
        }
    }

    private UILabel _friendsCountTf;
    private UILabel FriendsCountTf
    {
        get
        {
            return _friendsCountTf ?? (_friendsCountTf = FriendsButton.transform.Find("Pimp_TF").GetComponent<UILabel>());
        }
    }

    private GameObject _background;
    private GameObject Background
    {
        get
        {
           
            if (_background == null)
            {
                _background = transform.Find("BG").gameObject;
            }
            return _background;
        }
    }

    /// <summary>
    /// Unread message counts; null until ReceiveNewMessagesCounts stores them, and reset to null
    /// each time the friends tab refreshes from the server.
    /// </summary>
    List<MessageCount> _recievedMesagesCounts;

    /// <summary>
    /// Usage stats keyed by socialID; RecieveFriendsUsageStats replaces the whole dictionary, and
    /// each list rebuild hands it to the controller.
    /// </summary>
    private Dictionary<string, FriendUsageStats> _friendUsageStatsList = new Dictionary<string, FriendUsageStats>();

    public void Update()
    {
        // On Android, releasing Escape registers the close handler as the back action, but only
        // while TutorialListener.HasShownTutorials is false.
        if (Application.platform == RuntimePlatform.Android)
            if (Input.GetKeyUp(KeyCode.Escape))
                if (TutorialListener.HasShownTutorials == false)
                {
                    WindowManager.addDelegateToBackAction(OnCloseButtonClick);
                }
    }

    private void Start()
    {
        // Both the invite button and the no-friends OK button open the invite window.
        ButtonEventListener.AddFunctionToButton(CloseButton, OnCloseButtonClick);
        ButtonEventListener.AddFunctionToButton(InviteButton, onInviteButtonClick);
        ButtonEventListener.AddFunctionToButton(redeemButton, OnRedeemButtonClick);
        ButtonEventListener.AddFunctionToButton(NoFriendsButton, onInviteButtonClick);
        ButtonEventListener.AddFunctionToButton(FriendsButton.gameObject, OnFriendsButtonClick);
        ButtonEventListener.AddFunctionToButton(sendAllButton.gameObject, OnSendAllClicked);
        ButtonEventListener.AddFunctionToButton(Background, OnBackgroundClick);
    }

    private void OnSendAllClicked()
    {
        // Sends to every friend on the server and updates the list locally, then disables the
        // button after one send.
        if (sendAllButton.isAvailable)
        {
            JalviRo.Friends.SendMeatToAll(OnSendResult);
            FriendController.SendMeatToAll();
            sendAllButton.SetEnabled(false);
        }
    }

    private void OnSendResult(JalviRo.GSErrorDescription operationResult)
    {
        // Passes the server result, tagged "SendMeatToAll", to JalviRo.CheckForErrorRecieved.
        bool res = JalviRo.CheckForErrorRecieved(operationResult, "SendMeatToAll");
    }
    public override void Resize()
    {
        base.Resize();
        // Stretches the background to the world width plus 10 while keeping its y and z scale.
        Background.transform.localScale = new Vector3(Initializer.instance.GetWorldWidth() + 10f, Background.transform.localScale.y, Background.transform.localScale.z);
    }
    private void onInviteButtonClick()
    {
        // The invite window opens inside the fade tween's delegate, so the switch happens during
        // the fade.
        Common.VoidDelegate del = delegate() { InviteFBWindow.ShowInviteWindow(); };
        WindowManager.instance.TweenWindowChangeFadeWithDelegate(del);
    }

    private void OnRedeemButtonClick()
    {
        Common.VoidDelegate del = delegate() { RedeemWindow.ShowRedeemWindow(); };
        // The redeem window opens only when RedeemUnlock is set; otherwise a flying text is shown
        // with Constants.redeem_open_rank in place of %val%, for example 5 giving "5".
        if (UserDataStorage.RedeemUnlock)
            WindowManager.instance.TweenWindowChangeFadeWithDelegate(del);
        else
        {
            string text = Localization.instance.Get("#redeem_button_locked").Replace("%val%", Constants.redeem_open_rank + "");
            TextField.MakeFlyingText(redeemButton.transform, new Vector3(0, 0, -10), text, Color.white, new Vector3(1.35f, 1.35f, 1f), "Badaboom");
        }
    }


    private void ResizeElements()
    {
        // Element width is the absolute horizontal distance between the two border markers;
        // borders at x = -3 and x = 4 give 7.
        float _width = Mathf.Abs(RightElementBorder.position.x - LeftElementBorder.position.x);
        FriendController.SetElementWidth(_width);
    }

    public static Vector3 GetRightBorderPosition()
    {
        return instance.RightElementBorder.position;
    }

    public static Vector3 GetLeftBorderPosition()
    {
        return instance.LeftElementBorder.position;
    }

    private void SetLabelsCoords()
    {
        // Title and blood sprite are pinned at world x = -50, and the send-all button sits 100
        // units right of the left screen edge.
        float x = -50f;
        TitleTf.transform.position = new Vector3(x, TitleTf.transform.position.y, TitleTf.transform.position.z);
        titleBlood.transform.position = new Vector3(x, titleBlood.transform.position.y, titleBlood.transform.position.z);
        float x2 = Initializer.instance.LeftScreenPos() + 100f;
        sendAllButton.transform.position = new Vector3(x2, sendAllButton.transform.position.y, sendAllButton.transform.position.z);
    }

    public override void Show()
    {
        base.Show();
        // The badges are hidden on show; UpdateInvitesCount shows them again once
        // InitFriendsAndInvitesFromCache runs.
        TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.FRIENDS_WINDOW_OPENED);
        HideAllCounters();
    }

    public override void Hide()
    {
        base.Hide();
    }
    /// <summary>
    /// Resizing comes before the tab click so that items are built with the current element width.
    /// </summary>
    void InitAfterShow()
    {
        ResizeElements();
        OnFriendsButtonClick();
        SetLabelsCoords();
    }
    public static void ShowFriendsWindow()
    {
        // Any open chat is closed and the labels and no-friends panel are hidden before showing;
        // InitAfterShow then runs 0.1 s later through Initializer.WaitForProcedure.
        instance.HideChat();
        
        instance.SetLabelsEnabled(false);
        instance.NoFriendsPref.SetActive(false);
        

        instance.SetRedeemCurrentState();
	    WindowManager.ShowWindow(WindowScriptCore<FriendsWindow>.NAME);	
        Initializer.WaitForProcedure(0.1f, instance.InitAfterShow);
    }
    void SetRedeemCurrentState()
    {
        // Despite its name, redeemLocked is true when redeem is unlocked: that gives a full-color
        // icon and visible text, while the locked case gets a half-bright icon and the lock
        // sprite.
        bool redeemLocked = UserDataStorage.RedeemUnlock;
        redeemButtonSprite.color = redeemLocked ? fullColored : fadedColored;
        redeemButtonText.enabled = redeemLocked;
        redeemButtonLockSprite.enabled = !redeemLocked;
    }

    readonly Color fullColored = new Color(1.0f, 1.0f, 1.0f);
    readonly Color fadedColored = new Color(0.5f, 0.5f, 0.5f);

    /// <summary>
    /// Closes any open chat, records the tab, highlights the Friends button only for the Friends
    /// tab, and re-evaluates send-all visibility.
    /// </summary>
    void SetButtonsState(State state)
    {
        if (ChatShown)
        {
            HideChat();
        }
	    curState = state;
	    FriendsButton.SetChosen(state == State.Friends);
        CheckSendAllButton();
    }
    void OnCloseButtonClick()
    {
        // With a chat open, close only leaves the chat; otherwise the fade switches to MapWindow.
        if(ChatShown)
            HideChat();
        else
        {
            Common.VoidDelegate del = delegate() { 
                WindowManager.HideWindow(WindowScriptCore<FriendsWindow>.NAME);
                WindowManager.ShowWindow(WindowScriptCore<MapWindow>.NAME);
            };
            WindowManager.instance.TweenWindowChangeFadeWithDelegate(del);
        }
    }
    void OnFriendsButtonClick()
    {
        // The no-friends panel is cleared here only when coming from another tab.
        if (curState != State.Friends) 
            NoFriendsPref.SetActive (false);

        SetButtonsState (State.Friends);
        // The cached list is drawn first with setOnTop true. The flags and message counts are then
        // reset before the three requests, so old counts are not applied to the new data.
        if (GameSettings.USE_SERVER) {
            InitFriendsAndInvitesFromCache (true);
            WaitingForInvites = true;
            WaitingForFriends = true;
            WaitingForInvitesCount = true;
            _recievedMesagesCounts = null;
            WaitingForNewMesagesCounts = true;
            JalviRo.GetFriendsAndInvites ();
            JalviRo.GetFriendsUsageStats();
            JalviRo.GetAllNewMessages();
        } else {
            // With no server, fake friends and invites from UserDataStorage fill the caches, and
            // the list is drawn from them.
            JalviRo.cachedFriends = UserDataStorage.GetFakeFriendsNew ();
            JalviRo.cachedInvites = UserDataStorage.GetFakeIncomingFriendsInvites ();
            InitFriendsAndInvitesFromCache (true);
        }
    }
    void OnBackgroundClick()
    {

    }

    public void RecieveFriendsUsageStats(FriendUsageStats[] usageStats)
    {
        // A duplicate socialID makes Dictionary.Add throw. While the window is hidden, the stats
        // are only stored, and the next list build applies them.
        _friendUsageStatsList = new Dictionary<string, FriendUsageStats>();
        foreach (FriendUsageStats item in usageStats)
        {
            _friendUsageStatsList.Add(item.socialID, item);
        }
        if (isShown)
        {
            FriendController.SetFriendUsageStats(_friendUsageStatsList);
        }
    }


    /// <summary>
    /// Whichever of this or RecieveInvitesList arrives second does the merge. If friends come
    /// first, the list waits; when invites arrive and clear their flag, the merge runs.
    /// </summary>
    public void RecieveFriendsList()
    {
        WaitingForFriends = false;
        if(!WaitingForInvites)
            MergeFriendsAndInvitesList();
    }


    public void RecieveInvitesList()
    {
        WaitingForInvites = false;
        if(!WaitingForFriends)
            MergeFriendsAndInvitesList();
    }

    private void MergeFriendsAndInvitesList()
    {
        // Rows are friends first, then incoming invites; an invite row uses the invite's
        // friendCandidate as its friend.
        List<FriendElementData> elementsData = JalviRo.cachedFriends.ConvertAll(friend =>
        {
            FriendElementData itemData = new FriendElementData();
            itemData.friend = friend;
            itemData.invite = null;
            itemData.friendType = FriendElementData.FriendType.FRIEND;
            return itemData;
        }).ToList();

        List<FriendElementData> invitesData = JalviRo.cachedInvites.ConvertAll(invite => new FriendElementData()
            {
                invite = invite, 
                friend = invite.friendCandidate,
                friendType = FriendElementData.FriendType.INCOMING_INVITE
            }).ToList();

        

        elementsData.AddRange(invitesData.ToArray());

        FriendController.InitItems(elementsData, setOnTop: false);
        FriendController.SetFriendUsageStats(_friendUsageStatsList);

        // The list counts as empty on the Friends tab with no rows, or on the IncomingInvites tab
        // with no stored invites; that shows the no-friends text and panel and hides the title and
        // send-all button.
        bool noElements = (FriendController.ElementNum == 0 && curState == State.Friends) || (UserDataStorage.CurInvites_UserId_InvID_Dic.Count < 1 && curState == State.IncomingInvites);
        CenterInfoTf.text = noElements ? Localization.instance.Get("#you_have_no_friends") : "";
        NoFriendsPref.SetActive(noElements);
        SetNoFriendTopState(noElements);

        // Send-all is enabled when at least one row can receive energy.
        sendAllButton.SetEnabled(elementsData.Find(x => x.CanSendEnergy()) != null);
    }

    private void SetNoFriendTopState(bool noFriend)
    {
        CheckTitleActive(!noFriend);
        CheckSendAllButton(!noFriend);
    }

    private void CheckSendAllButton(bool _active = true)
    {
        // The button is visible only when the caller allows it, at least one friend is cached, the
        // Friends tab is current, and the player's level reaches send_meat_all_rank_lock.
        bool open = JalviRo.cachedFriends.Count > 0;
        sendAllButton.gameObject.SetActive(_active && open && curState == State.Friends && UserDataStorage.Level >= Constants.send_meat_all_rank_lock);
    }

    

    /// <summary>
    /// Builds the same rows as MergeFriendsAndInvitesList, and also refreshes the title and badge
    /// counts and saves the cached friends to UserDataStorage.
    /// </summary>
    void InitFriendsAndInvitesFromCache(bool setOnTop = false)
    {
        SetLabelsEnabled(true);
        UpdateFriendsCount();
        // The waiting text is set here, but it stays visible only when the built list has no rows.
        CenterInfoTf.text = Localization.instance.Get("#friends_window_waiting_for_friends");
        List<LightFriend> friends = JalviRo.cachedFriends;
        List<FriendElementData> elementsData = friends.ConvertAll(friend =>
            {
                FriendElementData itemData = new FriendElementData();
                itemData.friend = friend;
                itemData.invite = null;
                itemData.friendType = FriendElementData.FriendType.FRIEND;
                return itemData;
            }).ToList();

        List<FriendElementData> invitesData = JalviRo.cachedInvites.ConvertAll(invite => new FriendElementData()
        {
            invite = invite,
            friend = invite.friendCandidate,
            friendType = FriendElementData.FriendType.INCOMING_INVITE
        }).ToList();

       

        elementsData.AddRange(invitesData);

        sendAllButton.SetEnabled(elementsData.Find(x => x.CanSendEnergy()) != null);

        FriendController.InitItems(elementsData, setOnTop);
        FriendController.SetFriendUsageStats(_friendUsageStatsList);
        UserDataStorage.SaveNewFriends(JalviRo.cachedFriends);
        UpdateInvitesCount();
        CenterInfoTf.enabled = FriendController.ElementNum == 0;
    }

    /// <summary>
    /// With a server, the accept request is sent and the action is queued by row ID. Offline, only
    /// the caches change. In both cases local storage moves the candidate from invites to friends
    /// before the redraw.
    /// </summary>
    public void RecieveAcceptInvite(FriendElementData friendData)
    {
        if (GameSettings.USE_SERVER)
        {
            JalviRo.AcceptInvite(friendData.invite.InvitationID);
            JalviRo.CachedInvitesActions.Add(new KeyValuePair<string, JalviRo.CachedActions>(friendData.ID, JalviRo.CachedActions.Accept));
        }
        else
        {
            // Offline only the cached lists change: the list is drawn from them.
            JalviRo.AcceptCachedInvite(friendData.invite.InvitationID);
        }
        UserDataStorage.RemoveInvite(friendData.invite.friendCandidate.ID);
        UserDataStorage.AddFriend(friendData.invite.friendCandidate);
        InitFriendsAndInvitesFromCache();
    }
    public void RecieveDeclineInvite(FriendElementData friendData)
    {
        // Local invite storage changes only on the server path; offline, the decline just redraws.
        if (GameSettings.USE_SERVER)
        {
            UserDataStorage.RemoveInvite(friendData.invite.friendCandidate.ID);
            JalviRo.RemoveInvite(friendData.invite.InvitationID);
            JalviRo.CachedInvitesActions.Add(new KeyValuePair<string, JalviRo.CachedActions>(friendData.ID, JalviRo.CachedActions.Decline));
        
           
        }
        InitFriendsAndInvitesFromCache();
    }

    /// <summary>
    /// The unfriend request and queued action are sent only with a server, but local storage always
    /// drops the friend, and any open chat is closed before the redraw.
    /// </summary>
    public void RecieveDeleteFriend(FriendElementData friendData)
    {
        if (GameSettings.USE_SERVER)
        {
            
            JalviRo.RemoveFriend(friendData.friend.ID);
            JalviRo.CachedFriendsActions.Add(new KeyValuePair<string, JalviRo.CachedActions>(friendData.friend.ID, JalviRo.CachedActions.Unfriend));
        }

        UserDataStorage.RemoveFriend(friendData.friend.ID, friendData.friend.accountID);
        HideChat();
        InitFriendsAndInvitesFromCache();

    }
	
	/// <summary>
	/// The counts are only stored here; SetMessagesCounts pushes them to the controller and logs a
	/// warning while they are null.
	/// </summary>
	public void ReceiveNewMessagesCounts(List<MessageCount> message_counts)
	{
        WaitingForNewMesagesCounts = false;
		_recievedMesagesCounts = message_counts;
	}

	private void SetMessagesCounts()
	{
		if(_recievedMesagesCounts == null)
		{
			Debug.LogWarning ("RecievedMesagesCounts == null");
			return;
		}

		FriendController.SetFriendsNewMessagesCount (_recievedMesagesCounts);
	}

    public void RecieveInviesCount()
    {
        WaitingForInvitesCount = false;
        UpdateInvitesCount();
    }

	/// <summary>
	/// Both strings fill %count% and %maxcount% with the stored friend count and the maximum, for
	/// example 3 and 50.
	/// </summary>
	public void UpdateFriendsCount()
	{
		string count = UserDataStorage.CurFriends_IDs_List.Count.ToString();
		string maxcount = UserDataStorage.MaxFriendsCount.ToString();
		string title = Localization.instance.Get("#ally").Replace("%count%", count).Replace("%maxcount%", maxcount);
		string text = Localization.instance.Get("#ally_subtitle").Replace("%count%", count).Replace("%maxcount%", maxcount);
		TitleTf.text = title;
		subtitle.text = text;
    }
    /// <summary>
    /// The badge shows the number of stored pending invites and is hidden when that number is zero.
    /// </summary>
    public void UpdateInvitesCount()
    {
        int count = UserDataStorage.CurInvites_UserId_InvID_Dic.Count;
        
        bool showCounters = count > 0;
        FriendsCountTf.text = count.ToString();
        FriendsCountTf.gameObject.SetActive(showCounters);
        FriendsCountBg.gameObject.SetActive(showCounters);
    }

    void HideAllCounters()
    {
        FriendsCountTf.gameObject.SetActive(false);
        FriendsCountBg.gameObject.SetActive(false);
    }
  

    void SetLabelsEnabled(bool _enable)
    {
        CenterInfoTf.enabled = _enable;
        SetTopTextFieldsActive(_enable);
    }

    void SetTopTextFieldsActive(bool _active)
    {
        CheckTitleActive(_active);
        CheckSendAllButton(_active);
       
    }

    private void CheckTitleActive(bool _active)
    {
        // Despite its name, noFriends is true when the labels are allowed and at least one friend
        // or invite is cached; the title, subtitle and blood follow it.
        bool noFriends = _active && (JalviRo.cachedFriends.Count + JalviRo.cachedInvites.Count) > 0;
        TitleTf.gameObject.SetActive(noFriends);
        subtitle.gameObject.SetActive(noFriends);
        titleBlood.gameObject.SetActive(noFriends);
    }


    
    /// <summary>
    /// Clearing both Waiting flags means a later friends or invites response alone triggers a
    /// merge. The chosen friend is moved to the top, the other rows are hidden, sliding is frozen,
    /// and the side buttons are hidden.
    /// </summary>
    public void ShowChat(FriendElement friend)
    {
       
		WaitingForInvites = false;
        WaitingForFriends = false;
		SetTopTextFieldsActive(false);
		FriendController.EnableSlide(false);
        FriendController.SetElementOnTop(friend);
        FriendController.HideAllElementsExept(friend);
        FriendChatController.Show(friend);
        FriendsButton.gameObject.SetActive(false);
      
        InviteButton.SetActive(false);
        redeemButton.SetActive(false);
        ChatShown = true;
    }

    /// <summary>
    /// ShowAllElements receives ChatShown's value from before this call, which is false when no
    /// chat was open; the flag is reset only at the end.
    /// </summary>
    public void HideChat()
    {
		SetTopTextFieldsActive(true);
        FriendChatController.Hide();
        bool tmp = ChatShown;
        FriendController.ShowAllElements(tmp);

		FriendController.EnableSlide(true);
     
        InviteButton.SetActive(true);
        redeemButton.SetActive(true);
        FriendsButton.gameObject.SetActive(true);
        ChatShown = false;
        
    }

   
}
