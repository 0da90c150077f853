/*
 * Lets the player enter a typed code that is either a redeem code or a friend invite id, and shows
 * two featured redeem offers plus a first-invite reward monster. Show fills the panels from
 * RedeemDataHelper and InviteRewardMonstersHelper, while Start wires the buttons and the NGUI
 * input callbacks. Typed text is filtered to lowercase Latin letters and digits, checked by
 * IsRightInput, and kept in _inputedCode for OnCodeSubmitClick. Unique codes wait on an
 * asynchronous server check, with the pending code held in _delayedRedeem and all input locked
 * until OnRedeemChecked runs. Other codes go straight to ApplyRedeem, which records the code in
 * SentCodes and refreshes both panels.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Linq;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core.Easing;
using Holoville.HOTween.Core;

/// <summary>
/// Each UI reference below is found by a fixed child path the first time it is read and then cached
/// in its backing field. If a child is renamed in the prefab, the lookup yields null and the first
/// access throws. OnCodeSubmitSendFromGroup reaches this window through the WindowScriptCore
/// singleton instance.
/// </summary>
public class RedeemWindow : WindowScriptCore<RedeemWindow>
{
    private GameObject _closeButton;
	private UILabel _topTitle;

	/// <summary>
	/// Shorter text keeps the submit button disabled; for example "abcd" fails the length check and
	/// "abcde" passes it.
	/// </summary>
	private const int MIN_CODE_LENGTH = 5;
	private UIInput _codeInput;
	private UILabel _codeInputLabel;
	private UIImageButton _codeSubmit;
	private UILabel _codeSubmitLabel;

	private GameObject _friendMonsterContainer;
	private Monster _friendMonster;
	/// <summary>
	/// Filled in the first time friendCheck is read, so AnimateFriendMonster can shrink the check
	/// mark back to its prefab scale.
	/// </summary>
	private Vector3 _checkNormalScale;
	private UISprite _friendCheck;
	private UILabel _friendTitle;
	private UILabel _friendLabel;

	private GameObject _leftMonsterContainer;
	private UILabel _leftTitle;
	private Monster _leftMonster;
	private GameObject _leftItemContainer;
	private UISprite _leftItemSprite;
	private UILabel _leftItemCount;
	private GameObject _leftFbButtnon;
	private GameObject _leftTwitterButtnon;
	/// <summary>
	/// Holds the last text that passed IsRightInput and is not cleared when later text fails.
	/// OnCodeSubmitClick resets it at its end, except when a non-unique redeem returns early.
	/// </summary>
	private string _inputedCode = string.Empty;
	/// <summary>
	/// _leftCode and _rightCode hold the code shown in each panel, or empty when that panel is
	/// hidden; ApplyRedeem compares against them to pick where the reward effect starts.
	/// </summary>
	private string _leftCode = string.Empty;

	private GameObject _rightMonsterContainer;
	private UILabel _rightTitle;
	private Monster _rightMonster;
	private GameObject _rightItemContainer;
	private UISprite _rightItemSprite;
	private UILabel _rightItemCount;
	private GameObject _rightFbButtnon;
	private GameObject _OKButton;
	private GameObject _rightTwitterButtnon;
	private string _rightCode = string.Empty;

	/// <summary>
	/// Set just before the unique-code server request and cleared at the end of OnRedeemChecked, so
	/// it is non-null only while that request is pending.
	/// </summary>
	private Redeem.RedeemData _delayedRedeem;

	public RedeemWindow()
    {

    }

    private GameObject closeButton
    {
        get
        {
            return this._closeButton ?? (this._closeButton = this.transform.Find("TopRight/CloseButton").gameObject);
        }
    }

	private UILabel topTitle
	{
		get
		{
			return this._topTitle ?? (this._topTitle = this.transform.Find("Top/Title_TF").GetComponent<UILabel>());
		}
	}

    private UIInput codeInput
    {
        get
        {
			return this._codeInput ?? (this._codeInput = this.transform.Find("Top/InputContainer/Invite_Input").GetComponent<UIInput>());
        }
    }

	private UILabel codeInputLabel
	{
		get
		{
			return this._codeInputLabel ?? (this._codeInputLabel = this.transform.Find("Top/InputContainer/Invite_Label").GetComponent<UILabel>());
		}
	}

	private UIImageButton codeSubmit
	{
		get
		{
			return this._codeSubmit ?? (this._codeSubmit = this.transform.Find("Top/InviteButton").GetComponent<UIImageButton>());
		}
	}

    private UILabel codeSubmitLabel
    {
        get
        {
            return this._codeSubmitLabel ?? (this._codeSubmitLabel = this.transform.Find("Top/InviteButton/Label").GetComponent<UILabel>());
        }
    }

	private GameObject friendMonsterContainer
	{
		get
		{
			return this._friendMonsterContainer ?? (this._friendMonsterContainer = this.transform.Find("MonsterContainer/FriendMonster").gameObject);
		}
	}

	private Monster friendMonster
	{
		get
		{
			return this._friendMonster ?? (this._friendMonster = this.friendMonsterContainer.transform.Find("Monster").GetComponent<Monster>());
		}
	}

	private UISprite friendCheck
	{
		get
		{
			// Uses an explicit null check instead of ?? because the first lookup must also record
			// the check mark's original scale.
			if (this._friendCheck == null)
			{
				this._friendCheck = this.friendMonsterContainer.transform.Find("Check").GetComponent<UISprite>();
				this._checkNormalScale = this._friendCheck.transform.localScale;
			}
			return this._friendCheck;
		}
	}

	private UILabel friendTitle
	{
		get
		{
			return this._friendTitle ?? (this._friendTitle = this.friendMonsterContainer.transform.Find("Title").GetComponent<UILabel>());
		}
	}

	private UILabel friendLabel
	{
		get
		{
			return this._friendLabel ?? (this._friendLabel = this.transform.Find("FriendLabel/Text").GetComponent<UILabel>());
		}
	}

	private GameObject leftMonsterContainer
	{
		get
		{
			return this._leftMonsterContainer ?? (this._leftMonsterContainer = this.transform.Find("MonsterContainer/LeftMonster").gameObject);
		}
	}

	private UILabel leftTitle
	{
		get
		{
			return this._leftTitle ?? (this._leftTitle = this.leftMonsterContainer.transform.Find("Title").GetComponent<UILabel>());
		}
	}

	private Monster leftMonster
	{
		get
		{
			return this._leftMonster ?? (this._leftMonster = this.leftMonsterContainer.transform.Find("Monster").GetComponent<Monster>());
		}
	}

	private GameObject leftItemContainer
	{
		get
		{
			return this._leftItemContainer ?? (this._leftItemContainer = this.leftMonsterContainer.transform.Find("Reward").gameObject);
		}
	}

	private UISprite leftItemSprite
	{
		get
		{
			return this._leftItemSprite ?? (this._leftItemSprite = this.leftItemContainer.transform.Find("Suit").GetComponent<UISprite>());
		}
	}

	private UILabel leftItemCount
	{
		get
		{
			return this._leftItemCount ?? (this._leftItemCount = this.leftItemContainer.transform.Find("Count").GetComponent<UILabel>());
		}
	}

	private GameObject leftFbButtnon
	{
		get
		{
			return this._leftFbButtnon ?? (this._leftFbButtnon = this.leftMonsterContainer.transform.Find("FacebookButton").gameObject);
		}
	}

	private GameObject leftTwitterButtnon
	{
		get
		{
			return this._leftTwitterButtnon ?? (this._leftTwitterButtnon = this.leftMonsterContainer.transform.Find("TwitterButton").gameObject);
		}
	}

	private GameObject rightMonsterContainer
	{
		get
		{
			return this._rightMonsterContainer ?? (this._rightMonsterContainer = this.transform.Find("MonsterContainer/RightMonster").gameObject);
		}
	}

	private UILabel rightTitle
	{
		get
		{
			return this._rightTitle ?? (this._rightTitle = this.rightMonsterContainer.transform.Find("Title").GetComponent<UILabel>());
		}
	}

	private Monster rightMonster
	{
		get
		{
			return this._rightMonster ?? (this._rightMonster = this.rightMonsterContainer.transform.Find("Monster").GetComponent<Monster>());
		}
	}

	private GameObject rightItemContainer
	{
		get
		{
			return this._rightItemContainer ?? (this._rightItemContainer = this.rightMonsterContainer.transform.Find("Reward").gameObject);
		}
	}

	private UISprite rightItemSprite
	{
		get
		{
			return this._rightItemSprite ?? (this._rightItemSprite = this.rightItemContainer.transform.Find("Suit").GetComponent<UISprite>());
		}
	}

	private UILabel rightItemCount
	{
		get
		{
			return this._rightItemCount ?? (this._rightItemCount = this.rightItemContainer.transform.Find("Count").GetComponent<UILabel>());
		}
	}

	private GameObject rightFbButtnon
	{
		get
		{
			return this._rightFbButtnon ?? (this._rightFbButtnon = this.rightMonsterContainer.transform.Find("FacebookButton").gameObject);
		}
	}

	private GameObject OKButton
	{
		get
		{
			return this._OKButton ?? (this._OKButton = this.rightMonsterContainer.transform.Find("OKButton").gameObject);
		}
	}

	private GameObject rightTwitterButtnon
	{
		get
		{
			return this._rightTwitterButtnon ?? (this._rightTwitterButtnon = this.rightMonsterContainer.transform.Find("TwitterButton").gameObject);
		}
	}

    public static void ShowRedeemWindow()
    {
		WindowManager.ShowWindow(RedeemWindow.NAME, null, false, false, false, string.Empty);
    }

    /// <summary>
    /// Maps a server invite result to a popup message. Any result not listed keeps the default
    /// outgoing-invite message. MAX_FRIENDS_REACHED maps to NO, so no popup appears, but it is
    /// still treated like a successful invite below.
    /// </summary>
    public void RecieveInviteResult(InviteResult inviteResult)
    {
        PictureWindow.ShowMessageType messageType = PictureWindow.ShowMessageType.ALREADY_HAS_OUTGOING_INVITE_RESULT;

        switch (inviteResult)
        {
            case InviteResult.INVITE_CREATED:
                messageType = PictureWindow.ShowMessageType.INVITE_CREATED_RESULT;
                break;
            case InviteResult.ALREADY_IN_FRIENDS:
                messageType = PictureWindow.ShowMessageType.INVITE_IN_FRIENDS_RESULT;
                break;
            case InviteResult.ALREADY_HAS_OUTGOING_INVITE:
                messageType = PictureWindow.ShowMessageType.ALREADY_HAS_OUTGOING_INVITE_RESULT;
                break;
            case InviteResult.ALREADY_HAS_INCOMING_INVITE:
                messageType = PictureWindow.ShowMessageType.ALREADY_HAS_INCOMING_INVITE_RESULT;
                break;
            case InviteResult.CANT_FOUND_PLAYER:
                messageType = PictureWindow.ShowMessageType.CANT_FOUND_PLAYER_RESULT;
                break;
            case InviteResult.MAX_FRIENDS_REACHED:
                messageType = PictureWindow.ShowMessageType.NO;
                break;
        }

        if (messageType != PictureWindow.ShowMessageType.NO)
        {
            PictureWindow.ShowMessage(messageType);
        }

        // Both outcomes mark the friend slot as done and may grant the first-invite monster; only
        // a newly created invite sends the quest signal.
        if (inviteResult == InviteResult.INVITE_CREATED || inviteResult == InviteResult.MAX_FRIENDS_REACHED)
        {
            if (inviteResult != InviteResult.MAX_FRIENDS_REACHED)
            {
                QuestHandler.GetSignal(QuestHandler.QuestSignal.FriendInvited);
            }	
			AnimateFriendMonster();
            if (!UserDataStorage.FriendWasInvited)
            {
                // The first-invite monster is the entry with invite_num -1, the same one
                // InitFriendMonster displays. It is queued in vip_rewards as a redeem-type remote
                // reward with localization keys rather than applied directly.
                LevelReward reward = new LevelReward(InviteRewardMonstersHelper.RewardMonsters.Find(x => x.invite_num == -1).reward_monster_id, "monster");
				reward.is_elite = true;
				reward.is_megaevolve = false;
				UserDataStorage.dataobj.vip_rewards.Add(
					new RemoteRewardData() 
				    { reward = reward
					, type = RemoteRewardType.redeem
					, subtype = PVPRemoteRewardSubtype.None
					, title = "#friend_invitation_first_title"
					, message = "#friend_invitation_first_message"
					}
				);
                // Raises the friend limit by one on the first real invite; this is skipped when
                // the limit was already reached.
                if (inviteResult != InviteResult.MAX_FRIENDS_REACHED)
                {
                    UserDataStorage.MaxFriendsCount++;
                }
            }
            // Set and saved for both outcomes, so the monster is granted only once and later calls
            // to Show draw the invited state.
            UserDataStorage.FriendWasInvited = true;
            UserDataStorage.SaveCurrentUserData();
        }
    }

	/// <summary>
	/// Clearing on tap removes the localized placeholder that OnCodeSubmitClick writes into the
	/// field, so it never becomes part of a code.
	/// </summary>
	void InCodeInputClick()
	{
		codeInput.text = string.Empty;
	}

	/// <summary>
	/// Rebuilds every panel each time the window opens, so they match the current redeem timing and
	/// invite state before base.Show displays the window.
	/// </summary>
	public override void Show ()
	{
		InitFriendMonster();
		InitRightReward();
		InitLeftReward();
		codeInputLabel.text = Localization.instance.Get("#input_invite");
		topTitle.text = Localization.instance.Get("#redeem_title");
		base.Show ();
	}

    // Use this for initialization
    void Start()
    {       
		codeInput.eventReceiver = gameObject;
		// NGUI calls OnInputChanged on this object when the input is submitted.
		codeInput.functionName = "OnInputChanged";
		// NGUI calls this for each typed character; returning '\0' drops the character.
		codeInput.validator = CodeInputValidator;
		ButtonEventListener.AddFunctionToButton(codeInput.gameObject, InCodeInputClick);
        ButtonEventListener.AddFunctionToButton(codeSubmit.gameObject, OnCodeSubmitClick);
		ButtonEventListener.AddFunctionToButton(closeButton, OnCloseClick);
		ButtonEventListener.AddFunctionToButton(rightFbButtnon, OnFbClicked);
		ButtonEventListener.AddFunctionToButton(leftFbButtnon, OnFbClicked);
		ButtonEventListener.AddFunctionToButton(OKButton, OnOKButton);
		ButtonEventListener.AddFunctionToButton(rightTwitterButtnon, OnTwitterClicked);
        ButtonEventListener.AddFunctionToButton(leftTwitterButtnon, OnTwitterClicked);
    }

    void OnInputChanged()
    {
        string inputString = codeInput.text;        
        
        if (IsRightInput(inputString))
        {            
            _inputedCode = inputString;
            SetCodeButtonEnabled(true);
        }
        else
        {
            SetCodeButtonEnabled(false);
        }        
    }

    /// <summary>
    /// Returns true only for Latin letters or digits of at least MIN_CODE_LENGTH characters that
    /// are neither the player's own social id nor an id already in the friend list. Because the
    /// validator lowercases input, these comparisons always see lowercase text.
    /// </summary>
    private bool IsRightInput(string inputStr)
    {
        bool notMyId = inputStr != JalviRo.GetSocialIdFromPlayerPrefs();
        bool notInFiendsList = !UserDataStorage.CurFriends_IDs_List.Contains(inputStr);
        bool isValidInput = MyUtil.StringIsLatinOrDigits(inputStr) && inputStr.Length >= MIN_CODE_LENGTH;
        return isValidInput  && notMyId && notInFiendsList;
    }

    private char CodeInputValidator(string currentText, char nextChar)
    {
        // For example 'A' becomes 'a', '7' stays '7', and '-' becomes '\0' and is rejected.
        return MyUtil.StringIsLatinOrDigits(nextChar.ToString()) ? Char.ToLower(nextChar) : '\0';
    }      

    private void SetCodeButtonEnabled(bool enable)
    {
        codeSubmit.isEnabled = enable;
        codeSubmitLabel.color = enable ? MyUtil.BUTTON_LABEL_GREEN_COLOR : MyUtil.BUTTON_LABEL_DISABLED;
    }

    /// <summary>
    /// Rejects codes already in SentCodes with a message. A known non-unique redeem is applied and
    /// the method returns. A known unique redeem locks buttons and monster actions and asks the
    /// server, then continues to the invite step and the reset below.
    /// </summary>
    private void OnCodeSubmitClick()
    {
        foreach (ObscuredString sendedCode in UserDataStorage.SentCodes)
        {
            if (sendedCode == _inputedCode)
            {
                PictureWindow.ShowMessage(PictureWindow.ShowMessageType.CODE_ALREADY_ENTERED);
                return;
            }
        }

        Redeem.RedeemData redeem = RedeemDataHelper.TryGetRedeemByCode(_inputedCode);

        if (redeem != null)
        {
            if (redeem.isUnique)
            {
                ButtonListener.SetAllButtonsInteractive(false);
                MonsterActionListener.SetMonsterActionsEnabled(false);
                _delayedRedeem = redeem;
                JalviRo.Rewards.CheckUniqueRedeem(_inputedCode, OnRedeemChecked);
            }
            else
            {
				ApplyRedeem(redeem);
                return;
            }
        }

        // Only 6-character text is sent as a friend invite, and only when GameSettings.USE_SERVER
        // is set. An unknown 5-character code therefore just resets the field without a message.
        if (GameSettings.USE_SERVER && _inputedCode.Length == 6)
        {
            JalviRo.InvitePlayerInInviteWindow(_inputedCode);
        }

        // Writes the localized prompt back into the field, and InCodeInputClick removes it on the
        // next tap.
        _inputedCode = string.Empty;
        codeInput.text = Localization.instance.Get("#input_invite");        
    }

	/// <summary>
	/// Static path for applying a code without the input field. It returns silently for
	/// already-sent, unknown and unique codes. It applies through the singleton instance, so the
	/// window must already exist.
	/// </summary>
	public static void OnCodeSubmitSendFromGroup(string codeToAply)
	{        
        foreach (ObscuredString sendedCode in UserDataStorage.SentCodes)
        {
			if (sendedCode == codeToAply)
            {
            	return;
            }
        }

		Redeem.RedeemData redeem = RedeemDataHelper.TryGetRedeemByCode(codeToAply);
		
        if (redeem != null && !redeem.isUnique)
        {
			WindowScriptCore<RedeemWindow>.instance.ApplyRedeem(redeem);
			return;
        }
	}

    /// <summary>
    /// Buttons and monster actions are unlocked first, whatever the outcome, undoing the lock set
    /// in OnCodeSubmitClick.
    /// </summary>
    private void OnRedeemChecked(JalviRo.GSErrorDescription operationResult)
    {
        ButtonListener.SetAllButtonsInteractive(true);
        MonsterActionListener.SetMonsterActionsEnabled(true);
        bool wasError = JalviRo.CheckForErrorRecieved(operationResult, "redeemUniqueCheck", false, null);

        if (operationResult.ErrorCode == JalviRo.ErrorCodes.NoError)
        {
            this.ApplyRedeem(_delayedRedeem);
        }
        else
        {
            // A refused unique code is still stored in SentCodes, so later submissions of it stop
            // at the already-entered check. The panels are refreshed so one showing this code can
            // change.
            UserDataStorage.SentCodes.Add(_delayedRedeem.code);
            InitLeftReward();
            InitRightReward();

            // The "taken by other" message is shown only when CheckForErrorRecieved returned
            // false.
            if (!wasError)
            {                
                PictureWindow.ShowMessage(PictureWindow.ShowMessageType.REDEEM_ALREADY_TAKEN_BY_OTHER);
            }
        }
        
        _delayedRedeem = null;
    }

	private void ApplyRedeem(Redeem.RedeemData redeem)
    {
		// Gem rewards are also reported through changeGemsAddNew, with the quantity as the
		// transaction id string; for example 50 gems gives txId "50".
		if (redeem.reward.Type == LevelReward.RewardType.GEMS)
		{
			int gemsAddedValue = redeem.reward.quantity;		
			string txId = gemsAddedValue.ToString();		
			JalviRo.changeGemsAddNew(GemsCommitReasons.REDEEM, redeem.code, string.Empty, txId, string.Empty);
		}

		UserDataStorage.ApplyReward(redeem.reward, true);
        // Recording the code here makes OnCodeSubmitClick and OnCodeSubmitSendFromGroup reject it
        // from now on.
        UserDataStorage.SentCodes.Add(redeem.code);		

        MapRewardEffect.CustomSettings customSettings = new MapRewardEffect.CustomSettings();
        customSettings.customEndPosition = this.closeButton.transform.position;
        customSettings.useCustomEndPosition = true;
		
		// The reward effect starts at the submit button by default, or at the panel whose
		// displayed code matches, and flies to the close button.
		Vector3 rewardEffectPosition = codeSubmit.transform.position;
		if (redeem.code == _leftCode)
		{
			rewardEffectPosition = leftItemContainer.transform.position;	
		}
		else if (redeem.code == _rightCode)
		{
			rewardEffectPosition = rightItemContainer.transform.position;
		}
        MapRewardEffect.CreateRewardEffect(this.transform, rewardEffectPosition, 
		                                   redeem.reward, customSettings);

		// Refreshing after SentCodes changed lets each panel move to whichever redeem the helper
		// now returns.
		InitLeftReward();
		InitRightReward();
    }

    private void OnCloseClick()
    {
		// Hiding is deferred into the fade delegate so the window stays up until the 1-second fade
		// transition runs it.
		Common.VoidDelegate onClose = delegate
		{
	        WindowManager.HideWindow(NAME, true);
		};
		WindowManager.instance.TweenWindowChangeFadeWithDelegate(onClose, 1f, null);
    }

	/// <summary>
	/// Reading friendCheck first also captures _checkNormalScale, which the next lines need. The
	/// check fades in from alpha 0 and shrinks from 2.4 times its normal scale over 0.4 seconds.
	/// The title and label fade out over 0.2 seconds, then their completion callbacks swap in the
	/// invited texts and fade them back in.
	/// </summary>
	private void AnimateFriendMonster()
	{
		friendCheck.alpha = 0.0f;
		friendCheck.enabled = true;
		friendCheck.transform.localScale = this._checkNormalScale * 2.4f;
		HOTween.To(friendCheck, 0.4f, new TweenParms().Prop("alpha", 1));
		HOTween.To(friendCheck.transform, 0.4f, new TweenParms().Prop("localScale", this._checkNormalScale));
		TweenDelegate.TweenCallback completeListener = delegate()
		{
			friendTitle.text = Localization.instance.Get("#redeem_friend_monster_invited");
			HOTween.To(friendTitle, 0.2f, new TweenParms().Prop("alpha", 1));			
		};
		HOTween.To(friendTitle, 0.2f, new TweenParms().Prop("alpha", 0).OnComplete(completeListener));

		TweenDelegate.TweenCallback completeListener2 = delegate()
		{
			friendLabel.text = Localization.instance.Get("#redeem_friend_descr_invited");
			HOTween.To(friendLabel, 0.2f, new TweenParms().Prop("alpha", 1));			
		};
		HOTween.To(friendLabel, 0.2f, new TweenParms().Prop("alpha", 0).OnComplete(completeListener2));
	}

	private void InitFriendMonster()
	{
		// -1 means no entry with invite_num -1 was found, and in that case the whole friend panel
		// is hidden.
		int reward = -1;
		foreach (InviteRewardMonsterData current in InviteRewardMonstersHelper.RewardMonsters)
		{
			if (current.invite_num == -1)
			{
				reward = current.reward_monster_id;
				break;
			}
		}
		if (reward == -1)
		{
			this.friendMonsterContainer.SetActive(false);
			return;
		}
		friendMonsterContainer.SetActive(true);
		friendCheck.enabled = UserDataStorage.FriendWasInvited;
		// Appends "_invited" to the key once a friend was invited; for example
		// "#redeem_friend_monster" becomes "#redeem_friend_monster_invited".
		friendTitle.text = Localization.instance.Get("#redeem_friend_monster" + (UserDataStorage.FriendWasInvited ? "_invited" : string.Empty));
		friendLabel.text = Localization.instance.Get("#redeem_friend_descr" + (UserDataStorage.FriendWasInvited ? "_invited" : string.Empty));
		friendMonster.Data = MonsterDataHelper.GetMonsterDataById(reward);
	}

	/// <summary>
	/// Picks the right panel's redeem by falling back from the nearest one to a coming one to a
	/// fired one, and hides the panel with an empty _rightCode when all three lookups return null.
	/// </summary>
	private void InitRightReward()
	{
		bool isComing = false;
		bool isFired = false;
		Redeem.RedeemData rd = RedeemDataHelper.GetNearestRedeemInPosition(Redeem.VisualPosition.Right);
		if (rd == null)
		{
			rd = RedeemDataHelper.GetComingRedeemInPosition(Redeem.VisualPosition.Right);
			isComing = true;
		}
		if (rd == null)
		{
			rd = RedeemDataHelper.GetFiredRedeemInPosition(Redeem.VisualPosition.Right);
			isFired = true;
		}
		if (rd == null)
		{
			rightMonsterContainer.SetActive(false);
			_rightCode = string.Empty;
			return;
		}
		_rightCode = rd.code;
		// Monster rewards show the Monster model; any other reward type shows the item sprite and
		// count instead.
		rightItemContainer.SetActive(rd.reward.Type != LevelReward.RewardType.MONSTER);
		rightMonster.gameObject.SetActive(rd.reward.Type == LevelReward.RewardType.MONSTER);
		if (rd.reward.Type == LevelReward.RewardType.MONSTER)
		{
			rightMonster.Data = MonsterDataHelper.GetMonsterDataById(rd.reward.GetMonsterId());
		}
		else
		{
			// The count label is left empty for quantities of 1 or less; for example a quantity of
			// 3 shows "3".
			rightItemCount.text = ((rd.reward.quantity <= 1) ? string.Empty : ("" + rd.reward.quantity));
			rightItemSprite.spriteName = rd.reward.GetInterfaceSpriteByType();
			rightItemSprite.MakePixelPerfect();
		}
		// The Twitter or Facebook button is shown to match the redeem's origin, and neither
		// appears for any other origin.
		rightTwitterButtnon.SetActive(rd.origin == Redeem.OriginType.Twitter);
		rightFbButtnon.SetActive(rd.origin == Redeem.OriginType.Facebook);
		// The title key is built from the code, so code "spring" reads "#redeem_title_spring";
		// fired or coming redeems get an extra localized line.
		rightTitle.text = Localization.instance.Get("#redeem_title_" + rd.code);
		if (isFired)
		{
			rightTitle.text = rightTitle.text + "\n" + Localization.instance.Get("#redeem_title_fired");
		}
		if (isComing)
		{
			rightTitle.text = rightTitle.text + "\n" + Localization.instance.Get("#redeem_title_coming");
		}
	}

	/// <summary>
	/// Same selection and layout as InitRightReward, applied to the left panel and _leftCode.
	/// </summary>
	private void InitLeftReward()
	{
		bool isComing = false;
		bool isFired = false;
		Redeem.RedeemData lrd = RedeemDataHelper.GetNearestRedeemInPosition(Redeem.VisualPosition.Left);
		if (lrd == null)
		{
			lrd = RedeemDataHelper.GetComingRedeemInPosition(Redeem.VisualPosition.Left);
			isComing = true;
		}
		if (lrd == null)
		{
			lrd = RedeemDataHelper.GetFiredRedeemInPosition(Redeem.VisualPosition.Left);
			isFired = true;
		}
		if (lrd == null)
		{
			leftMonsterContainer.SetActive(false);
			_leftCode = string.Empty;
			return;
		}
		_leftCode = lrd.code;
		leftItemContainer.SetActive(lrd.reward.Type != LevelReward.RewardType.MONSTER);
		leftMonster.gameObject.SetActive(lrd.reward.Type == LevelReward.RewardType.MONSTER);
		if (lrd.reward.Type == LevelReward.RewardType.MONSTER)
		{
			leftMonster.Data = MonsterDataHelper.GetMonsterDataById(lrd.reward.GetMonsterId());
		}
		else
		{
			leftItemCount.text = ((lrd.reward.quantity <= 1) ? string.Empty : ("" + lrd.reward.quantity));
			leftItemSprite.spriteName = lrd.reward.GetInterfaceSpriteByType();
			leftItemSprite.MakePixelPerfect();
		}
		leftTwitterButtnon.SetActive(lrd.origin == Redeem.OriginType.Twitter);
		leftFbButtnon.SetActive(lrd.origin == Redeem.OriginType.Facebook);
		leftTitle.text = Localization.instance.Get("#redeem_title_" + lrd.code);
		if (isFired)
		{
			leftTitle.text = leftTitle.text + "\n" + Localization.instance.Get("#redeem_title_fired");
		}
		if (isComing)
		{
			leftTitle.text = leftTitle.text + "\n" + Localization.instance.Get("#redeem_title_coming");
		}
	}

	private void OnFbClicked()
	{
		// The three social handlers each open a fixed group URL from Constants, and Start binds
		// them to the panel buttons.
		MyUtil.OpenUrlFunction(Constants.FACEBOOK_GROUP);
	}

	private void OnOKButton()
	{
		MyUtil.OpenUrlFunction(Constants.OK_GROUP);
	}

	private void OnTwitterClicked()
	{        		
		MyUtil.OpenUrlFunction(Constants.TWITTER_GROUP);			
	}
}
