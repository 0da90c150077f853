/*
 * Fills a guild panel with the guild held in the static guildData: localized labels, the badge,
 * buttons that depend on the viewer's membership and rank, a GM message editor and an influence
 * upkeep timer. InitOnStart stores the guild and calls SetLeftPart, which sets the labels and then
 * runs SetGuildBadge, SetGM_Input and SetInfluenceInfo in turn. For members of the shown guild, a
 * coroutine refreshes the timer once shortly afterwards. GM edits are checked keystroke by
 * keystroke by rendering the text and measuring it, and are sent through JalviRo.EditGuild when
 * the field loses focus or is submitted. Start wires the four buttons to their click handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GuildContainerController : MonoBehaviourExt {
	public Transform GuildIconPrefabContainer;
	public UIImageButton ManageGuildButton;
	public UIImageButton LeaveGuildButton;
	public UIImageButton ShowGuildMembersButton;

	public UILabel GuildName_TF;
	public UILabel GuildSlogan_TF;
	public UILabel Gems_TF;
	public UILabel Points_TF;
	public UILabel Position_TF;
	public UILabel Level_TF;
	public UILabel Members_TF;
	public UILabel Officers_TF;
	public GameObject InfoButton;

	[Header("GM Message")]
	public UIInput GM_MessageInput;
	public UILabel GM_MessageTF;
	public UISprite GM_MessageFrame;

	[Header("Influence Info")]
	public DescriptionShower influenceInfoTip;
	public UILabel InfluenceInfo_TF;

	public GameObject LockedContainer;
	public bool IsInInfo;

	/// <summary>
	/// Static, so every instance and every input and click handler share the guild last passed to
	/// InitOnStart; a panel initialized later replaces it for earlier ones too.
	/// </summary>
	public static GuildInfoData guildData;
	static Vector3 BADGE_SCALE = new Vector3(1.13f, 1.13f, 1f);

	void OnDisable() {
		StopCoroutine(RefreshInfluenceInfo());
	}
	
	/// <summary>
	/// Re-enables the leave button that LeaveGuild disables, and stores the guild before
	/// SetLeftPart reads it.
	/// </summary>
	public void InitOnStart(GuildInfoData guildToShow) {
		SetLeaveButtonEnabled(true);
		
		guildData = guildToShow;
        SetLeftPart();
	}

	private void SetLeftPart() {
		string influence = MyUtil.GetShortNumberString(guildData.influence);
		string levelStr = MyUtil.Int2Roman(guildData.level);

		string name = Localization.instance.Get("#guild_name").Replace("%val%", guildData.name);
		string slogan = Localization.instance.Get("#guild_slogan").Replace("%val%", guildData.slogan);
		string message = Localization.instance.Get("#guild_gm_message").Replace("%val%", guildData.gm_message);
		string gems = Localization.instance.Get("#guild_info_gems").Replace("%val%", guildData.gems.ToString());
		string points = Localization.instance.Get("#guild_info_influence").Replace("%val%", influence);
		// position is zero-based, so a stored 0 is shown as 1.
		string position = Localization.instance.Get("#guild_info_position").Replace("%val%", (guildData.position + 1).ToString());
		string level = Localization.instance.Get("#guild_info_level").Replace("%val%", levelStr.ToString());
		string members = Localization.instance.Get("#guild_info_members").Replace("%val%", guildData.current_members.ToString()).Replace("%val_1%", guildData.max_members.ToString());
		string officers = Localization.instance.Get("#guild_info_officers").Replace("%val%", guildData.current_officers.ToString()).Replace("%val_1%", guildData.max_officers.ToString());

		GuildName_TF.text = name;
		GuildSlogan_TF.text = slogan;
		GM_MessageTF.text = message;
		Gems_TF.text = gems;
		Points_TF.text = points;
		Position_TF.text = position;
		Level_TF.text = level;
		Members_TF.text = members;
		Officers_TF.text = officers;

		SetGuildBadge(guildData.badge);

		GuildInfoData thisPlayerGuild = JalviRo.AllGuildInfo.GetPlayerGuild();
		PlayerGuildRank thisPlayerRank = JalviRo.AllGuildInfo.GetPlayerGuildRank();

		// The viewer counts as a member only when their own guild exists and has the same id; a
		// null guild hides every member-only control.
		bool isPlayerInThisGuild = thisPlayerGuild != null && thisPlayerGuild.id == guildData.id;
		bool playerIsGM = thisPlayerRank == PlayerGuildRank.GM;
		// Any of these four ranks may see the leave button, but only inside their own guild and
		// outside info mode; the manage button needs GM.
		bool isEditableRank = thisPlayerRank == PlayerGuildRank.GM || thisPlayerRank == PlayerGuildRank.OFFICER
			|| thisPlayerRank == PlayerGuildRank.SERGEANT || thisPlayerRank == PlayerGuildRank.TREASURER;
		
		ManageGuildButton.gameObject.SetActive(playerIsGM && isPlayerInThisGuild && !IsInInfo);
		LeaveGuildButton.gameObject.SetActive(isEditableRank && isPlayerInThisGuild && !IsInInfo);
		// Info mode hides managing and leaving and shows the members button instead.
		ShowGuildMembersButton.gameObject.SetActive(IsInInfo);
		
		SetGM_Input();
		SetInfluenceInfo();
		
		// The refresh re-runs SetInfluenceInfo a single time after 0.3 seconds; it is started only
		// for members, the only viewers who see the timer.
		if (isPlayerInThisGuild) {
			StartCoroutine(RefreshInfluenceInfo());
		}
	}

	/// <summary>
	/// Old children are destroyed back to front before the new badge is added; Unity's Destroy
	/// takes effect at the end of the frame, so they remain children until then. A locked guild
	/// hides the badge container and shows LockedContainer in its place.
	/// </summary>
	void SetGuildBadge(string guild_badge) {
		//fill image with badges
		for(int i = GuildIconPrefabContainer.childCount - 1; i > -1; --i) {
			Destroy(GuildIconPrefabContainer.GetChild(i).gameObject);
		}

		GameObject currBadge =
			GuilDBadgesLoader.InstantiateBadgeByName(guild_badge, GuildIconPrefabContainer, Vector3.zero, BADGE_SCALE);
		//set locked badge state
		LockedContainer.SetActive(guildData.Locked);
		GuildIconPrefabContainer.gameObject.SetActive(!guildData.Locked);
	}

	void SetGM_Input() {
		GuildInfoData thisPlayerGuild = JalviRo.AllGuildInfo.GetPlayerGuild(false);
		PlayerGuildRank thisPlayerRank = JalviRo.AllGuildInfo.GetPlayerGuildRank();
		bool isPlayerInThisGuild = thisPlayerGuild != null && thisPlayerGuild.id == guildData.id;
		bool playerIsGM = isPlayerInThisGuild && thisPlayerRank == PlayerGuildRank.GM;


		// && binds tighter than ||, so for a member exactly one of slogan and message shows: a GM
		// always sees the message, a non-GM sees it only if one exists and otherwise sees the
		// slogan; a non-member sees only the slogan.
		bool showSlogan = !isPlayerInThisGuild || thisPlayerRank != PlayerGuildRank.GM && !guildData.HasGmMessage;
		bool showGM_Message = isPlayerInThisGuild && (thisPlayerRank != PlayerGuildRank.GM && guildData.HasGmMessage || thisPlayerRank == PlayerGuildRank.GM);

		GM_MessageInput.gameObject.SetActive(playerIsGM);
		GuildSlogan_TF.gameObject.SetActive(showSlogan);
		GM_MessageTF.gameObject.SetActive(showGM_Message);
		if (playerIsGM) {
			bool useLabelTextAtStart = true;
			// With no message yet, the label gets the localized default text and
			// useLabelTextAtStart is turned off; since RecieveMesasgeInputed ignores text equal to
			// defaultText, submitting that default unchanged sends nothing.
			if (!thisPlayerGuild.HasGmMessage) {
				GM_MessageTF.text = Localization.instance.Get("#guild_gm_message_default");
				useLabelTextAtStart = false;
			}
			// The input reaches these handlers by name on eventReceiver, so the strings must match
			// the method names below; losing focus also submits, through OnGM_InputSelected.
			GM_MessageInput.functionName = "OnMessageInputed";
			GM_MessageInput.validator = InputMessageValidator;
			GM_MessageInput.onInputChangedFunction = "OnGM_MessageInputChanged";
			GM_MessageInput.text = GM_MessageTF.text;
			GM_MessageInput.defaultText = GM_MessageTF.text;
			GM_MessageInput.useLabelTextAtStart = useLabelTextAtStart;
			GM_MessageInput.defaultText = GM_MessageInput.text;
			GM_MessageInput.eventReceiver = gameObject;
			GM_MessageInput.onSelectedFuncton = OnGM_InputSelected;
		}
	}

	/// <summary>
	/// Runs once, not in a loop.
	/// </summary>
	private IEnumerator RefreshInfluenceInfo() {
		yield return new WaitForSeconds(0.3f);
		SetInfluenceInfo();
	}

	void SetInfluenceInfo() {
		GuildInfoData thisPlayerGuild = JalviRo.AllGuildInfo.GetPlayerGuild(false);
		bool isPlayerInThisGuild = thisPlayerGuild != null && thisPlayerGuild.id == guildData.id;
		influenceInfoTip.gameObject.SetActive(isPlayerInThisGuild && !IsInInfo);
		if (isPlayerInThisGuild && !IsInInfo) {
			influenceInfoTip.tipDelegate = GetInfluenceInfoTip;
			// Once the rating refresh time is reached (zero or negative), the guild's debt is
			// updated before the costs are read.
			TimeSpan timeToUntill = GuildInfoCashed.GetTimeUntilGuildsRatingRefresh();
			//update dept
			if (timeToUntill.TotalSeconds <= 0) {
				thisPlayerGuild.SetInfluenceDept();
			}
			int baseInfluenceCost = GuildsDataHelper.GetInfluenceCost(thisPlayerGuild.level);
			int deptInfluenceCost = thisPlayerGuild.influence_debt;
			// Paying needs influence of at least the level's base cost plus the debt: base 100 and
			// debt 30 need 130 or more, otherwise the line gets the NGUI [ff3300] color tag.
			bool enoughForceToPay = thisPlayerGuild.influence >= baseInfluenceCost + deptInfluenceCost;
			//time
			string timeFormat = string.Empty;
			string infoMessage = string.Empty;
			int timeInt = 0;
			// Only the largest whole unit shows, truncated: 1 day 20 hours shows 1 day, 5.5 hours
			// shows 5 hours, 59 seconds shows 0 minutes.
			if (timeToUntill.TotalDays >= 1) {
				timeFormat = "#influence_cost_timer_days";
				timeInt = (int)timeToUntill.TotalDays;
			} else if (timeToUntill.TotalHours >= 1) {
				timeFormat = "#influence_cost_timer_hours";
				timeInt = (int)timeToUntill.TotalHours;
			} else {
				timeFormat = "#influence_cost_timer_mins";
				timeInt = (int)timeToUntill.TotalMinutes;
			}
			infoMessage = Localization.instance.Get(timeFormat).Replace("%time%", timeInt.ToString());
			if (!enoughForceToPay) {
				infoMessage = "[ff3300]" + infoMessage;
			}
			InfluenceInfo_TF.text = infoMessage;
		}
	}

	void OnGM_MessageInputChanged() {
	}

	void OnGM_InputSelected(bool selected) {
		// Leaving the field counts as submitting.
		if (!selected) {
			OnMessageInputed();
		}
	}
	
	void OnMessageInputed() {
		if (IsRightMessageInput(GM_MessageInput.text)) {
			RecieveMesasgeInputed();
		}
	}

	/// <summary>
	/// Rejects null or empty text, letters outside Latin and Cyrillic, and two spaces in a row. It
	/// then renders the text plus caret into the label, scales the printed size by the label's x
	/// scale and requires the height to stay below the frame's y scale, so text that would wrap
	/// past the frame fails. The label is set back to the plain input before returning.
	/// </summary>
	bool IsRightMessageInput(string inputStr) {
		bool isUseableString = !string.IsNullOrEmpty(inputStr) && MyUtil.StringHasLatinOrCirillicOnlyLetters(inputStr) 
			&& !MyUtil.StringHasTwoSpacesInRow(inputStr);
		if (isUseableString) {
			GM_MessageInput.label.text = inputStr + GM_MessageInput.caratChar;
			Vector2 txtSize = GM_MessageInput.label.font.CalculatePrintedSize(
				GM_MessageInput.label.processedText, false, GM_MessageInput.label.symbolStyle);
			txtSize *= GM_MessageInput.label.transform.localScale.x;

			isUseableString = txtSize.y < GM_MessageFrame.transform.localScale.y;
		}

		GM_MessageInput.label.text = inputStr;
		return isUseableString;
	}

	/// <summary>
	/// Tests the text as it would read after this keystroke; returning '\0' makes the input drop
	/// the character.
	/// </summary>
	char InputMessageValidator(string currentText, char nextChar) {
		if (IsRightMessageInput(currentText + nextChar)) {
			return nextChar;
		} else {
			return '\0';
		}
	}

	void RecieveMesasgeInputed() {
		string inputStr = GM_MessageInput.text;
		// Sends only non-empty text that differs from both the stored message and the current
		// default; gm_message and defaultText are updated first, so submitting the same text again
		// is ignored.
		if (!string.IsNullOrEmpty(inputStr) && inputStr != guildData.gm_message && inputStr != GM_MessageInput.defaultText) {
			guildData.gm_message = inputStr;
			GM_MessageInput.defaultText = inputStr;
			JalviRo.EditGuildParams newEditParams = new JalviRo.EditGuildParams();
			newEditParams = newEditParams.SetGM_Message(inputStr);
			JalviRo.EditGuild(newEditParams);
		}
	}

	void Start() {
		ButtonEventListener.AddFunctionToButton(ManageGuildButton.gameObject, OnManageButtonClick);
		ButtonEventListener.AddFunctionToButton(LeaveGuildButton.gameObject, OnLeaveButtonClick);
		ButtonEventListener.AddFunctionToButton(ShowGuildMembersButton.gameObject, OnShowGuildMembersClick);
		ButtonEventListener.AddFunctionToButton(InfoButton, OnInfoClick);
	}
	
	void OnInfoClick() {
		// Runs during the fade: the info window's origin is set before it is initialized with the
		// shown guild, and then the guild window is hidden.
		Common.VoidDelegate hideWindow = delegate() {
			GuildInfoWindow.cameFrom = PlayerInfoWindow.PreviusWindow.GuildWindow;
			GuildInfoWindow.initGuildInfoWindow(guildData);
			WindowManager.HideWindow(GuildWindow.NAME);
			
		};
		WindowManager.instance.TweenWindowChangeFadeWithDelegate(hideWindow);
	}

	void OnManageButtonClick() {
		// Rank is checked again at click time, not only when the button was made visible.
		if (JalviRo.AllGuildInfo.GetPlayerGuildRank() == PlayerGuildRank.GM) {
			if (GuildWindow.IsInstantiatedAndShown()) {
				GuildWindow.instance.overviewTab.Hide();
			}
			GuildEditWindow.ShowGuildEditWindow();
		}
	}

	void OnLeaveButtonClick() {
		// LeaveGuild is passed to the confirmation dialog as its callback.
		DecisionWindow.ShowMessage(DecisionWindow.ShowMessageType.ARE_YOU_SURE, LeaveGuild);
	}
	
	void OnShowGuildMembersClick() {
		GuildInfoData playerGuildData = JalviRo.AllGuildInfo.GetPlayerGuild(false);
		// Membership is read again at click time: the player's own guild opens the members tab of
		// the guild window, and any other guild opens a separate members window for the shown
		// guild.
		bool isPlayerInThisGuild = playerGuildData != null && playerGuildData.id == guildData.id;
		
		//show player own members window
		if (isPlayerInThisGuild) {
			GuildWindow.ShowGuildWindowWithState(GuildWindow.GuildWindowState.Members);
		} else {
			GuildMembersWindow.ShowGuildMembersWindow(guildData);
		}
	}

	string GetInfluenceInfoTip() {
		string str = string.Empty;
		string tip = string.Empty;
		GuildInfoData playerGuildData = JalviRo.AllGuildInfo.GetPlayerGuild(false);
		bool isPlayerInThisGuild = playerGuildData != null && playerGuildData.id == guildData.id;
		// Priority is locked, then debt, then enough, then not enough; the same four values fill
		// whatever placeholders the chosen text has. Influence 90, base 100 and debt 30 give %cur%
		// 90, %cost% 130, %val1% 30 and %val2% 100. Non-members get an empty string.
		if (isPlayerInThisGuild) {
			int baseInfluenceCost = GuildsDataHelper.GetInfluenceCost(playerGuildData.level);
			int deptInfluenceCost = playerGuildData.influence_debt;
			bool haveDept = deptInfluenceCost > 0;

			if (playerGuildData.Locked) {
				str = "#influence_cost_locked";
			} else if (haveDept) {
				str = "#influence_cost_dept";
			} else if (playerGuildData.influence >= baseInfluenceCost) {
				str = "#influence_cost_enough";
			} else {
				str = "#influence_cost_not_enough";
			}
			tip = Localization.instance.Get(str).Replace("%cur%", playerGuildData.influence.ToString());
			tip = tip.Replace("%cost%", (baseInfluenceCost + deptInfluenceCost).ToString());
			tip = tip.Replace("%val1%", deptInfluenceCost.ToString());
			tip = tip.Replace("%val2%", baseInfluenceCost.ToString());
		}
		return tip;
	}

	void LeaveGuild() {
		// The leave button stays disabled until InitOnStart runs again.
		SetLeaveButtonEnabled(false);
		GuildWaitWindow.ShowWaitForLeaveGuild();
		JalviRo.LeaveGuild();
	}
	
	void SetLeaveButtonEnabled(bool _enabled) {
		LeaveGuildButton.isEnabled = _enabled;
	}
}
