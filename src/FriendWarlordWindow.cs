using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using static Common;

using Random = UnityEngine.Random;

/// <summary>
/// Pages through friends and incoming invitations, one entry at a time, with the neighbouring
/// entries' lead monsters preloaded for sliding. All UI parts are found by child path on first use
/// and cached, so renaming a child in the prefab breaks the matching property.
/// </summary>
public class FriendWarlordWindow : WindowScriptCore<FriendWarlordWindow>
{
	private Transform _PlayerContainer;
	private Transform PlayerContainer { get { return _PlayerContainer ?? (_PlayerContainer = transform.Find("PlayerContainer")); } }

	private UILabel _Player_Title_TF;
	private UILabel Player_Title_TF { get { return _Player_Title_TF ?? (_Player_Title_TF = PlayerContainer.Find("Player_Title_TF").GetComponent<UILabel>()); } }

	private UILabel _Player_Descr_TF;
	private UILabel Player_Descr_TF { get { return _Player_Descr_TF ?? (_Player_Descr_TF = PlayerContainer.Find("Player_Descr_TF").GetComponent<UILabel>()); } }

	private UILabel _Player_Level_TF;
	private UILabel Player_Level_TF { get { return _Player_Level_TF ?? (_Player_Level_TF = PlayerContainer.Find("Level_TF").GetComponent<UILabel>()); } }

	private UISprite _Player_Image;
	private UISprite Player_Image { get { return _Player_Image ?? (_Player_Image = PlayerContainer.Find("Image_Sprite").GetComponent<UISprite>()); } }
	
	private UISprite _Flag_Sprite;
	private UISprite Flag_Sprite { get { return _Flag_Sprite ?? (_Flag_Sprite = PlayerContainer.Find("Flag_Sprite").GetComponent<UISprite>()); } }
	
	private FriendWarlordElementsController _MonsterContainer;
	private FriendWarlordElementsController MonsterContainer { get { return _MonsterContainer ?? (_MonsterContainer = transform.Find("MonsterContainer").GetComponent<FriendWarlordElementsController>()); } }

    private Slider _slider;
    private Slider slider { get { return _slider ?? (_slider = MonsterContainer.GetComponent<Slider>()); } }

	private GameObject _ChooseButton;
	private GameObject ChooseButton { get { return _ChooseButton ?? (_ChooseButton = transform.Find("ButtonsContainer/ChooseButton").gameObject); } }

	private GameObject _WakeUpButton;
	private GameObject WakeUpButton { get { return _WakeUpButton ?? (_WakeUpButton = transform.Find("ButtonsContainer/WakeUpButton").gameObject); } }

    private UIImageButton _WakeUpImageButton;
    private UIImageButton WakeUpImageButton { get { return _WakeUpImageButton ?? (_WakeUpImageButton = WakeUpButton.GetComponent<UIImageButton>()); } }

    private UILabel _WakeUp_Label;
    private UILabel WakeUp_Label { get { return _WakeUp_Label ?? (_WakeUp_Label = WakeUpButton.transform.Find("Label").GetComponent<UILabel>()); } }

    private GameObject _UnFriendButton;
    private GameObject UnFriendButton { get { return _UnFriendButton ?? (_UnFriendButton = transform.Find("ButtonsContainer/UnFriendButton").gameObject); } }

    private GameObject _AcceptButton;
    private GameObject AcceptButton { get { return _AcceptButton ?? (_AcceptButton = transform.Find("ButtonsContainer/AcceptButton").gameObject); } }

    private GameObject _DeclineButton;
    private GameObject DeclineButton { get { return _DeclineButton ?? (_DeclineButton = transform.Find("ButtonsContainer/DeclineButton").gameObject); } }

    private GameObject _CloseButton;
    private GameObject CloseButton { get { return _CloseButton ?? (_CloseButton = transform.Find("TopRight/CloseButton").gameObject); } }

    private GameObject _LeftArrow;
    private GameObject LeftArrow { get { return _LeftArrow ?? (_LeftArrow = transform.Find("ArrowLeft").gameObject); } }

    private BoxCollider _LeftArrowCollider;
    private BoxCollider LeftArrowCollider { get { return _LeftArrowCollider ?? (_LeftArrowCollider = LeftArrow.GetComponent<BoxCollider>()); } }

    private GameObject _RightArrow;
    private GameObject RightArrow { 
        get {
            if (_RightArrow != null)
                return _RightArrow;
            // Fills the right arrow's collider cache at the same time, so RightArrowCollider needs
            // no second lookup once the arrow has been fetched.
            _RightArrow = transform.Find("ArrowRight").gameObject;
            _RightArrowCollider = _RightArrow.GetComponent<BoxCollider>();
            return _RightArrow;
        } 
    }

    private BoxCollider _RightArrowCollider;
    private BoxCollider RightArrowCollider { get { return _RightArrowCollider ?? (_RightArrowCollider = RightArrow.GetComponent<BoxCollider>()); } }

    private UILabel _Warlord_Info_TF;
    private UILabel Warlord_Info_TF { get { return _Warlord_Info_TF ?? (_Warlord_Info_TF = transform.Find("Warlord_Info_TF").GetComponent<UILabel>()); } }

    private UILabel _PalPoints_TF;
    private UILabel PalPoints_TF { get { return _PalPoints_TF ?? (_PalPoints_TF = transform.Find("PalPoints_TF").GetComponent<UILabel>()); } }

    private UILabel _FriendPalPoints_TF;
    private UILabel FriendPalPoints_TF { get { return _FriendPalPoints_TF ?? (_FriendPalPoints_TF = transform.Find("FriendPalPoints_TF").GetComponent<UILabel>()); } }

	private List<FriendElementData> All_Friends;
	private int cur_friend_index = 0;

	private enum MoveState { FIRST, NEXT, PREV, NO_MOVE }

	/// <summary>
	/// Set together with WaitingForInvites when the window is requested. Each one is cleared when
	/// its list arrives, and both are cleared when the window shows or hides.
	/// </summary>
	public static bool WaitingForFriends = false;

    public static bool WaitingForInvites;

    public Common.VoidDelegate onComplete;

    void Start()
   	{
   	    ButtonEventListener.AddFunctionToButton(AcceptButton, OnAcceptClick);
        ButtonEventListener.AddFunctionToButton(DeclineButton, OnDeclineClick);
   		ButtonEventListener.AddFunctionToButton(WakeUpButton, OnWakeUpClick);
   		ButtonEventListener.AddFunctionToButton(ChooseButton, onChooseClick);
        ButtonEventListener.AddFunctionToButton(CloseButton, OnCloseClick);
        ButtonEventListener.AddFunctionToButton(LeftArrow, onLeftArrowClick);
        ButtonEventListener.AddFunctionToButton(RightArrow, onRightArrowClick);
        // Swiping the slider runs the same handlers as the arrows, so the index bounds checks
        // there also cover swipes.
        slider.InitSlider(onRightArrowClick, onLeftArrowClick);
        Resize();
	}

	public override void Resize()
	{
		base.Resize ();
        transform.localPosition = new Vector3(0f, transform.localPosition.y, transform.localPosition.z);						
	}

    public static void ShowFriendWarlordWindow(VoidDelegate _onComplete = null)
   	{
   	    // Flags are cleared and then set again, so a request made while an earlier one is still
   	    // pending starts from a known state.
   	    instance.ResetWaitingForFriendsAndInvites();
        WaitingForFriends = WaitingForInvites = true;
        // Buttons stay blocked until ShowCachedWindow reaches the end of its checks. If a blocking
        // window never hides, they stay blocked.
        ButtonListener.SetAllButtonsInteractive(false);
        if (GameSettings.USE_SERVER)
        {
            JalviRo.GetFriendsAndInvites();
        }
        else
        {
            // Without a server, the cached lists are filled with local fake data, and
            // ShowCachedWindow then reads those lists right away.
            JalviRo.cachedFriends = UserDataStorage.GetFakeFriendsNew();
            JalviRo.cachedInvites = UserDataStorage.GetFakeIncomingFriendsInvites();
        }

        instance.ShowCachedWindow();
        // onComplete is set after ShowCachedWindow, so it is stored even when showing was
        // deferred. Hide calls it once and then clears it.
        instance.onComplete = _onComplete;
   	}

	/// <summary>
	/// Called when the friends list arrives. It rebuilds the pages from the caches, so a list that
	/// arrives late still replaces what is shown.
	/// </summary>
	public void RecieveFriendsList()
	{
		WaitingForFriends = false;
		FireCachedChanged();
    }

    public void RecieveInvitesList()
    {
        WaitingForInvites = false;
        FireCachedChanged();
    }

    void ShowCachedWindow()
    {
        // Each blocking window gets this window's show chained after its existing hide callback,
        // and the earlier callback still runs first. Only one blocker is hooked per pass. When it
        // hides, the checks run again, so several open windows are waited out one after another.
        if (MonsterInfoWindow.IsInstantiatedAndShown())
        {
            VoidDelegate del = () => { };

            if (MonsterInfoWindow.instance.onHided != null)
                del = MonsterInfoWindow.instance.onHided;

            MonsterInfoWindow.instance.onHided = () =>
            {
                del();
                ShowCachedWindow();
            };
            return;
        }

        if (SpeechWindow.IsInstantiatedAndShown())
        {
            VoidDelegate del = () => { };

            if (SpeechWindow.instance.onHided != null)
                del = SpeechWindow.instance.onHided;

            SpeechWindow.instance.onHided = () =>
            {
                del();
                ShowCachedWindow();
            };
            return;
        }

        if (MonsterCompareWindow.IsInstantiatedAndShown())
        {
            VoidDelegate del = () => { };

            if (MonsterCompareWindow.instance.onHide != null)
                del = MonsterCompareWindow.instance.onHide;

            MonsterCompareWindow.instance.onHide = () =>
            {
                del();
                ShowCachedWindow();
            };
            return;
        }

        if (EnergyWindow.IsInstantiatedAndShown())
        {
            VoidDelegate del = () => { };

            if (EnergyWindow.instance.onHide != null)
                del = EnergyWindow.instance.onHide;

            EnergyWindow.instance.onHide = () =>
            {
                del();
                ShowCachedWindow();
            };
            return;
        }

        if (ShopWindow.IsInstantiatedAndShown())
        {
            VoidDelegate del = () => { };

            if (ShopWindow.instance.onHide != null)
                del = ShopWindow.instance.onHide;

            ShopWindow.instance.onHide = () =>
            {
                del();
                ShowCachedWindow();
            };
            return;
        }

        // Opening always starts at the first entry after sorting. Refreshes through
        // FireCachedChanged keep the current index instead.
        cur_friend_index = 0;
        FireCachedChanged();
        ButtonListener.SetAllButtonsInteractive(true);
        ResetWaitingForFriendsAndInvites();
    }

	void FireCachedChanged()
	{
        // With no friends and no invites, the window is hidden rather than shown empty, so
        // All_Friends is never empty when an entry is indexed.
        if (JalviRo.cachedFriends.Count == 0 && JalviRo.cachedInvites.Count == 0)
        {
            WindowManager.HideWindow(FriendWarlordWindow.NAME);
            return;
        }

        var _allFriends = new List<FriendElementData>();

        for (int i = 0; i < JalviRo.cachedFriends.Count; i++)
        {
            var fr = new FriendElementData();
            fr.friend = JalviRo.cachedFriends[i];
            fr.invite = null;
            fr.friendType = FriendElementData.FriendType.FRIEND;
            _allFriends.Add(fr);
        }

        for (int i = 0; i < JalviRo.cachedInvites.Count; i++)
        {
            var fr = new FriendElementData();
            fr.friend = null;
            fr.invite = JalviRo.cachedInvites[i];
            fr.friendType = FriendElementData.FriendType.INCOMING_INVITE;
            _allFriends.Add(fr);
        }
		
		// The window is shown before All_Friends is replaced. Init below needs the new list to be
		// in place.
		WindowManager.ShowWindow(FriendWarlordWindow.NAME);

		All_Friends = _allFriends;
		// List.Sort is not stable, so entries that compare equal may change their relative order
		// on each rebuild.
		All_Friends.Sort(SortForByCanUseWarlord);
		// cur_friend_index is kept from the last view and is not clamped here. If a refreshed list
		// is shorter than that index, indexing fails.
		ShowFriend(cur_friend_index, MoveState.NO_MOVE);
	}
    
    void ShowFriend(int fr_index, MoveState move_sate)
	{
		cur_friend_index = fr_index;
		bool leftArrowEnable = fr_index > 0;
		// With one entry both arrows are hidden, because 0 > 0 and 0 < 0 are both false.
		bool rightArrowEnable = fr_index < All_Friends.Count - 1;
		LeftArrow.SetActive(leftArrowEnable);
		RightArrow.SetActive(rightArrowEnable);

		Init(move_sate);
	}

	void Init(MoveState moveSate)
	{
		string title_text = All_Friends[cur_friend_index].Name;
		// Last login is shown as today minus the day count. For example, 3 days gives a date three
		// days before now.
		DateTime lastDate = DateTime.Now.AddDays(-All_Friends[cur_friend_index].LastLoginDays);
        string descr_text = Localization.instance.Get("#last_visit") + " " + MyUtil.GetDateFormat(lastDate);
		Player_Title_TF.text = title_text;
		Player_Descr_TF.text = descr_text;
		Player_Level_TF.text = All_Friends[cur_friend_index].Level.ToString();
        Flag_Sprite.spriteName = All_Friends[cur_friend_index].GetSpriteByCountry();

        // The neighbour monsters are only built when a neighbour exists. At either end they stay
        // null, and the container gets null for that slot.
        MonsterData prev_monster_data = null;
		if (cur_friend_index > 0)
		{
		    prev_monster_data = MonsterData.ApplySaveData(All_Friends[cur_friend_index - 1].WarlordMonster);
		    All_Friends[cur_friend_index - 1].ApplySkinToMonster(prev_monster_data);
		}

	    MonsterData cur_monster_data = MonsterData.ApplySaveData(All_Friends[cur_friend_index].WarlordMonster);
		All_Friends[cur_friend_index].ApplySkinToMonster(cur_monster_data);

		MonsterData next_monster_data = null;
		if (cur_friend_index < All_Friends.Count - 1)
		{
		    next_monster_data = MonsterData.ApplySaveData(All_Friends[cur_friend_index + 1].WarlordMonster);
		    All_Friends[cur_friend_index + 1].ApplySkinToMonster(next_monster_data);
		}

	    // The FIRST layout uses the current entry's monster with the skin of entry 0, together
	    // with entry 1. This matches the NO_MOVE layout only while the index is 0.
	    MonsterData cur_player_monster_data = MonsterData.ApplySaveData(All_Friends[cur_friend_index].WarlordMonster);
	    All_Friends[0].ApplySkinToMonster(cur_player_monster_data);

        MonsterData second_player_monster_data = null;
        if(All_Friends.Count > 1)
        {
            second_player_monster_data = MonsterData.ApplySaveData(All_Friends[1].WarlordMonster);
            All_Friends[1].ApplySkinToMonster(second_player_monster_data);
        }

		switch (moveSate)
		{
			case MoveState.FIRST:
			    var val_1 = new List<MonsterData> { null, cur_player_monster_data, second_player_monster_data };
                MonsterContainer.InitMonsters(val_1);
				break;
			case MoveState.PREV:
				// Arrows, slider and monster dragging are off during the slide, and the slide's
				// completion callback turns them back on. This stops a second move from starting
				// mid-slide.
				DisableWhileSliding();
				// PREV slides in the previous monster from direction +1, and NEXT slides in the
				// next monster from -1.
				MonsterContainer.Show(prev_monster_data, EnableAfterSlide, 1f);
				break;
			case MoveState.NEXT:
				DisableWhileSliding();
				MonsterContainer.Show(next_monster_data, EnableAfterSlide, -1f);
				break;
			case MoveState.NO_MOVE:
			    var val_2 = new List<MonsterData> { prev_monster_data, cur_monster_data, next_monster_data };
				MonsterContainer.InitMonsters(val_2);
				break;
		}

		string info_text_key = string.Empty;
		string pal_points_txt = Localization.instance.Get("#get_pal_points_for_use_warlord");
		// The placeholders in the localized strings are replaced with the pal point constants. For
		// example, a value of 10 turns "%pal_points_val%" into "10".
		pal_points_txt = pal_points_txt.Replace("%pal_points_val%", Constants.PAL_POINTS_PER_USE_FROM.ToString());

		string fr_pal_points_txt = Localization.instance.Get("#get_pal_points_for_use_warlord_to_friend");
		fr_pal_points_txt = fr_pal_points_txt.Replace("%friend_pal_points_val%", Constants.PAL_POINTS_PER_USE_TO.ToString());

		bool showInfoText = true;
		bool showWarlordBalPoints = true;
		bool showChooseButton = false;
		bool showWakeButton = false;
		bool showDeclineButton = false;
		bool showAcceptButton = false;

		// Friends get Choose or Wake depending on CanUseWarlord, and never both. Invitations get
		// Accept and Decline only. Pal point labels keep their true default for invitations.
		if (All_Friends[cur_friend_index].friendType == FriendElementData.FriendType.FRIEND)
		{
		    if (All_Friends[cur_friend_index].CanUseWarlord == 1)
		    {
		        info_text_key = "#can_use_friend_warlord";
				showWarlordBalPoints = true;
		    }
			else
			{
			    info_text_key = "#friend_must_use_warlord";
				showWarlordBalPoints = false;
			}

			showChooseButton = All_Friends[cur_friend_index].CanUseWarlord == 1;
			showWakeButton = All_Friends[cur_friend_index].CanUseWarlord != 1;
		    showDeclineButton = showAcceptButton = false;
		}
		else
		{
		    info_text_key = "#add_friend_to_use_warlord";
			showDeclineButton = showAcceptButton = true;
			showChooseButton = showWakeButton = false;
		}

		Warlord_Info_TF.text = Localization.instance.Get(info_text_key);
		Warlord_Info_TF.enabled = showInfoText;
		PalPoints_TF.enabled = showWarlordBalPoints;
		PalPoints_TF.text = pal_points_txt;
		FriendPalPoints_TF.enabled = showWarlordBalPoints;
		FriendPalPoints_TF.text = fr_pal_points_txt;

		AcceptButton.SetActive(showAcceptButton);
		DeclineButton.SetActive(showDeclineButton);
		ChooseButton.SetActive(showChooseButton);

		// Wake is shown only when the global setting allows it, the friend cannot be used yet, and
		// local storage allows waking this account.
		bool canWakeUp = UserDataStorage.CanWakeUpFriend(All_Friends[cur_friend_index].Account_Id);
        SetWakeUpEnabled(GameSettings.EnableWakeUpButtons && showWakeButton && canWakeUp);
	}

    public void SetSliderActive()
    {
        VoidDelegate onComplete = () =>
        {
            slider.mouseDown = false;
            slider.SetActive();
        };

        // Slider input is re-enabled after 0.3 seconds, with the mouse-down state cleared first,
        // so a press still in progress does not trigger a slide.
        Initializer.WaitForProcedure(0.3f, onComplete);
    }
    
    public override void Show()
	{
		if (FieldController.inField && NewEnemyWindow.IsInstantiatedAndShown())
        	NewEnemyWindow.instance.HideNewMonster();

		base.Show ();

	    if (BattleItemsController.instance != null)
	        BattleItemsController.instance.SetBattleItemsEnabled(false);

        // Input is restored on every show, in case a hide interrupted a slide that had disabled
        // it.
        EnableAfterSlide();

        VoidDelegate onComplete = () =>
        {
            slider.SetActive();
        };

        // The slider only becomes active 0.5 seconds after showing.
        Initializer.WaitForProcedure(0.5f, onComplete);
    }

	public override void Hide()
	{
		base.Hide();

        if (BattleItemsController.instance != null)
            BattleItemsController.instance.SetBattleItemsEnabled(true);

        slider.activeSlider = false;
        slider.mouseDown = false;
        ResetWaitingForFriendsAndInvites();

		if (MonsterCompareWindow.IsInstantiatedAndShown())
			MonsterCompareWindow.instance.HideFriendWarlordInfo();

		// The callback is cleared before the next show, so one request's callback never fires
		// twice.
		if (onComplete != null)
		{
			onComplete();
			onComplete = null;
		}
	}

	private void ResetWaitingForFriendsAndInvites()
	{
		WaitingForFriends = WaitingForInvites = false;
	}

	private void onChooseClick()
	{
		FriendElementData cur_fr = All_Friends[cur_friend_index];
		if (cur_fr.CanUseWarlord == 1)
		{
		    // The chosen friend is recorded on the field and the lead monster joins the army
		    // before the fade starts. The window hides only after the fade.
		    FieldController.instance.friendId = cur_fr.ID;
            FieldController.instance.friendAccountId = cur_fr.Account_Id;
		    FieldArmyController.instance.AddFriendWarlordToArmy(cur_fr);
			VoidDelegate onComplete = () =>
			{
				WindowManager.HideWindow(FriendWarlordWindow.NAME);
			};
			WindowManager.instance.TweenWindowChangeFadeWithDelegate(onComplete);
		}
	}

	private void OnWakeUpClick()
	{
		string _accID = All_Friends[cur_friend_index].Account_Id;

        UserDataStorage.WakeUpFriend(_accID);
        // The button hides right after a wake. When the entry is shown again, it reappears only if
        // CanWakeUpFriend allows it.
        SetWakeUpEnabled(false);

	}

	private void SetWakeUpEnabled(bool _enable)
	{
        WakeUpButton.SetActive(_enable);
	}

    void OnAcceptClick()
    {
        FriendElementData curInvite = All_Friends[cur_friend_index];
        bool cannotAddInvite = !curInvite.CanAddToFriends;

        // The friend limit is checked first, so a full list shows CANT_ADD_FRIEND even for an
        // invitation that is itself blocked.
        if (UserDataStorage.CurFriends_IDs_List.Count < UserDataStorage.MaxFriendsCount)
        {
            if (cannotAddInvite)
            {
				PictureWindow.ShowMessage(PictureWindow.ShowMessageType.FRIENDS_INVITE_OVERLOADED_ERROR);
            }
            else
            {
                if (GameSettings.USE_SERVER)
                {
                    JalviRo.AcceptInvite(curInvite.invite.InvitationID);
                }

				// Local storage is updated whether or not a server is used. The server call is
				// only an extra step.
				UserDataStorage.RemoveInvite(curInvite.invite.friendCandidate.ID);
				UserDataStorage.AddFriend(curInvite.invite.friendCandidate);

                curInvite.friend = curInvite.invite.friendCandidate;
                curInvite.invite = null;
                curInvite.friendType = FriendElementData.FriendType.FRIEND;
                // A friend that was just accepted is marked as usable at once, so Choose appears
                // when the entry is redrawn.
                All_Friends[cur_friend_index].friend.canUseWarlord = 1;

                ShowFriend(cur_friend_index, MoveState.NO_MOVE);
           }
        }
        else
        {
			PictureWindow.ShowMessage(PictureWindow.ShowMessageType.CANT_ADD_FRIEND);
        }
    }

    void OnDeclineClick()
    {
        FriendElementData curInvite = All_Friends[cur_friend_index];

        // Without a server, declining changes nothing.
        if (GameSettings.USE_SERVER)
        {
            JalviRo.RemoveInvite(curInvite.invite.InvitationID);

            All_Friends.RemoveAt(cur_friend_index);
            // After removal the index is clamped, so removing the last entry moves back one place.
            // For example, a count of 5 at index 4 becomes index 3 in a list of 4.
            cur_friend_index = Math.Min(cur_friend_index, All_Friends.Count - 1);
            
            if (All_Friends.Count == 0)
            {
                OnCloseClick();
            }
            else
            {
                ShowFriend(cur_friend_index, MoveState.NO_MOVE);
            }
        }
    }

    void OnUnFriendClick()
    {
        FriendElementData curInvite = All_Friends[cur_friend_index];

        if (GameSettings.USE_SERVER)
        {
            JalviRo.RemoveFriend(curInvite.friend.ID);
        }
		UserDataStorage.RemoveFriend(curInvite.friend.ID, curInvite.friend.accountID);

        All_Friends.RemoveAt(cur_friend_index);
        cur_friend_index = Math.Min(cur_friend_index, All_Friends.Count - 1);
            
        if (All_Friends.Count == 0)
        {
            OnCloseClick();
        }
        else
        {
            // When the entry that is now current is the last one, the slide comes from the left.
            // Otherwise it comes from the right.
            MoveState newState = (cur_friend_index == All_Friends.Count - 1) ? MoveState.PREV : MoveState.NEXT;
            ShowFriend(cur_friend_index, newState);
        }
    }

    public void FakeClose()
    {
        OnCloseClick();
    }

	private void OnCloseClick()
	{
		VoidDelegate onComplete = () =>
		{
			WindowManager.HideWindow(FriendWarlordWindow.NAME);
		};
		WindowManager.instance.TweenWindowChangeFadeWithDelegate(onComplete);
	}

	private void onLeftArrowClick()
    {
        if (cur_friend_index > 0)
        	ShowFriend(cur_friend_index - 1, MoveState.PREV);
    }

    private void onRightArrowClick()
    {
        if (cur_friend_index + 1 < All_Friends.Count)
        	ShowFriend(cur_friend_index + 1, MoveState.NEXT);
    }

    public bool SlideEnabled()
    {
        return isShown;
    }

    void DisableWhileSliding()
    {
        MoveMonstersController.SetMoveMode(MoveMonstersController.MoveMode.DISABLE_ALL_MODE, false);
        slider.enabled = false;
        RightArrowCollider.enabled = false;
        LeftArrowCollider.enabled = false;
    }

    void EnableAfterSlide()
    {
        MoveMonstersController.SetMoveMode(MoveMonstersController.MoveMode.CAN_MOVE, false);
        slider.enabled = true;
        RightArrowCollider.enabled = true;
        LeftArrowCollider.enabled = true;
    }

    /// <summary>
    /// Order: usable entries before unusable ones. Among usable entries, friends come before
    /// invitations. Among unusable entries, invitations come before friends. All other pairs tie.
    /// </summary>
    static int SortForByCanUseWarlord(FriendElementData fr_1,FriendElementData fr_2)
    {
        bool MonsterCanBeWarlord_1 = (fr_1.CanUseWarlord == 1);
        bool MonsterCanBeWarlord_2 = (fr_2.CanUseWarlord == 1);
        
        if (MonsterCanBeWarlord_1 && MonsterCanBeWarlord_2)
        {
            // When both are usable but neither is a friend, none of these branches returns, and
            // the checks below return 0.
            if (fr_1.IsFriend && !fr_2.IsFriend)        
                return -1;
            else if (!fr_1.IsFriend && fr_2.IsFriend)    
                return 1;
            else if(fr_1.IsFriend && fr_2.IsFriend)
                return 0;
        }
            
        if (MonsterCanBeWarlord_1 && !MonsterCanBeWarlord_2)    
            return -1;
        if (!MonsterCanBeWarlord_1 && MonsterCanBeWarlord_2)    
            return 1;

            
        if (fr_1.IsFriend && !fr_2.IsFriend)        
            return 1;
        if (!fr_1.IsFriend && fr_2.IsFriend)        
            return -1;
        if (fr_1.IsFriend && fr_2.IsFriend)        
            return 0;

        return 0;
    }
}
