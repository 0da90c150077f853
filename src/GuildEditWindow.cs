/*
 * Drives the guild create and edit dialog. Show picks one of three layouts: create when the player
 * has no guild, upgrade below the maximum level, and max level otherwise. It fills the labels,
 * copies them into the inputs and refreshes the button visuals. The name and slogan inputs filter
 * each keystroke and recheck the buttons on every change, and leaving the name field can send a
 * uniqueness check. Create, upgrade, edit and drop each send a request through JalviRo, and the
 * static waiting flags keep the window open until the matching Recieve method reports success,
 * when CheckIfCanClose hides it and refreshes GuildWindow.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class GuildEditWindow : WindowScriptCore<GuildEditWindow> 
{
	/// <summary>
	/// Duration of the name color bounce played by TweenGuildName.
	/// </summary>
	private const float NAME_TWEEN_TIME = 0.2f;
	private const float NAME_TWEEN_SCALE = 1.2f;
	private static Color RED_NAME_COLOR = Color.red;
	private static Color GREEN_NAME_COLOR = Color.green;
	
	public TabButton CloseButton;
	public GuildBadgesSlider BadgesSlider;
	public UILabel GuildName_TF;
	public UILabel GuildLevel_TF;
	public UIInput GuildName_Input;
	public UILabel GuildSlogan_TF;
	public UIInput GuildSlogan_Input;
	public UISprite GuildSlogan_Frame;
	public GameObject AutoAcceptContainer;
	public UILabel AutoAccept_TF;
	public UICheckbox AutoAccept_CheckBox;
	public GuildInfoPanel GuildInfo;
	public UIImageButton CreateGuildButton;
	public UILabel CreateGuild_TF;
	public GameObject CreateStars;
	public UIImageButton UpgradeGuildButton;
	public UILabel UpgradeGuild_TF;
	public UISprite UpgradeArrow;
	public GameObject UpgradeStars;
	public UILabel Lock_TF;
	public UIInput MinRank_Input;
	public UIInput MinStrength_Input;
	public TabButton DropGuildButton;

	private string lastInputText = string.Empty;

	/// <summary>
	/// These flags are public static, so they persist across Show and Hide. Each is set just before
	/// its request is sent and cleared by the matching Recieve success or error method. While
	/// either is set, CheckIfCanClose keeps the window open.
	/// </summary>
	public static bool WaitingForEditResult = false;
	public static bool WaitingForUpgradeResult = false;

	void Start () 
	{
		ButtonEventListener.AddFunctionToButton (CloseButton.gameObject, OnCloseButtonClick);
		ButtonEventListener.AddFunctionToButton (CreateGuildButton.gameObject, OnCreateButtonClick);
		ButtonEventListener.AddFunctionToButton (UpgradeGuildButton.gameObject, OnUpgradeButtonClick);
		ButtonEventListener.AddFunctionToButton (DropGuildButton.gameObject, OnDropGuildButtonClick);
	}

	public override void Show()
	{
		bool playerHasGuild = JalviRo.AllGuildInfo.PlayerInGuild();

		if (playerHasGuild)
		{
			GuildInfoData playerGuild = JalviRo.AllGuildInfo.GetPlayerGuild(true);
			int maxGuildLevel = GuildsDataHelper.MaxGuildLevel();
			// Example: with a maximum of 5, a level-5 guild gets the max-level layout and a
			// level-4 guild gets the upgrade layout.
			bool reachedMaxGuildLevel = playerGuild.level >= maxGuildLevel;
			if (reachedMaxGuildLevel)
			{
				ShowMaxLevelState();
			}
			else
			{
				ShowUpgradeState();
			}
		}
		else
		{
			ShowCreateState();
		}

		// This must follow the layout call, because InitInputFields copies the name and slogan
		// labels that the layout just filled into the inputs, and CheckButtonsEnable then reads
		// those inputs.
		InitInputFields();
		CheckButtonsEnable(GuildName_Input.text, GuildSlogan_Input.text);
		base.Show();
	}

	public override void Hide()
	{
		base.Hide();
	}

	public static void ShowGuildEditWindow()
	{
		WindowManager.ShowWindow(NAME);
	}

	private void ShowCreateState()
	{
		CreateGuildButton.gameObject.SetActive(true);
		UpgradeGuildButton.gameObject.SetActive(false);
		DropGuildButton.gameObject.SetActive(false);
		GuildName_TF.text = Localization.instance.Get("#guild_edit_input_name");
		string rank_roman = MyUtil.Int2Roman(1, true);
		GuildLevel_TF.text = Localization.instance.Get("#guild_rank_label").Replace("%val%", rank_roman);
		GuildSlogan_TF.text = Localization.instance.Get("#guild_edit_input_slogan");
		AutoAccept_TF.text = Localization.instance.Get("#guild_edit_autoaccept_request");
		// The create layout turns off useLabelTextAtStart, while both guild layouts turn it on so
		// the existing name and slogan stay in place.
		GuildName_Input.useLabelTextAtStart = false;
		GuildSlogan_Input.useLabelTextAtStart = false;
		// This tween disables CreateGuildButton, and its completion calls CheckCanCreateButton.
		// That callback re-enables the button only when the player's rank allows creation,
		// matching the rank check set below.
		TweenGuildName(GREEN_NAME_COLOR);

		// A new guild always starts with auto-accept checked, and the checkbox is disabled so the
		// player cannot change it.
		bool lockCheckbox = true;
		AutoAccept_CheckBox.isChecked = lockCheckbox;
		AutoAccept_CheckBox.enabled = !lockCheckbox;

		GuildInfo.Init(GuildsDataHelper.MinGuildLevel(), GuildInfoPanel.InfoState.CURRENT);
		BadgesSlider.ShowBadgeOnPosition(1);

		int gems_for_create = GuildsDataHelper.GemsForCreate();
		CreateGuild_TF.text = Localization.instance.Get("#guild_edit_create_button").Replace("%val%", gems_for_create.ToString());

		int user_level = GuildsDataHelper.RankForCreate();
		// This is a rank gate only; name validity is signalled by the sprite in
		// CheckCanCreateButton rather than by disabling the button.
		CreateGuildButton.isEnabled = user_level <= UserDataStorage.Level;

		// The lock message is shown only when HasVipForCreate is false.
		Lock_TF.gameObject.SetActive(!HasVipForCreate());
		if (!HasVipForCreate())
		{
			Lock_TF.text = Localization.instance.Get("#create_guild_vip_lock");
		}
	}

	private void ShowUpgradeState()
	{
		CreateGuildButton.gameObject.SetActive(false);
		UpgradeGuildButton.gameObject.SetActive(true);
		GuildInfoData playerGuild = JalviRo.AllGuildInfo.GetPlayerGuild(false);
		bool playerIsGuildMaster = JalviRo.AllGuildInfo.GetPlayerGuildRank() == PlayerGuildRank.GM;
		DropGuildButton.gameObject.SetActive(playerIsGuildMaster && Constants.EnableGuildDrop);
		GuildName_TF.text = playerGuild.name;
		string rank_roman = MyUtil.Int2Roman(playerGuild.level, true);
		GuildLevel_TF.text = Localization.instance.Get("#guild_rank_label").Replace("%val%", rank_roman);
		GuildSlogan_TF.text = playerGuild.slogan;
		AutoAccept_TF.text = Localization.instance.Get("#guild_edit_autoaccept_request");
		GuildName_Input.useLabelTextAtStart = true;
		GuildSlogan_Input.useLabelTextAtStart = true;

		// Guilds below GUILD_RANK_FOR_AUTOACCEPT_OFF show the box checked regardless of the stored
		// setting, and it cannot be toggled. At or above that level it reflects
		// playerGuild.AutoAccept and is editable.
		bool lockCheckbox = playerGuild.level < Constants.GUILD_RANK_FOR_AUTOACCEPT_OFF;
		AutoAccept_CheckBox.isChecked = playerGuild.AutoAccept || lockCheckbox;
		AutoAccept_CheckBox.enabled = !lockCheckbox;

		GuildInfo.Init(playerGuild.level, GuildInfoPanel.InfoState.UPGRADE);
		BadgesSlider.ShowBadgeByName(playerGuild.badge);

		// This prices the next level: a level-4 guild is shown the cost of reaching level 5.
		int gems_for_upgrade = GuildsDataHelper.GemsForUpgrade(playerGuild.level + 1);
		UpgradeGuild_TF.text = Localization.instance.Get("#guild_edit_upgrade_button").Replace("%val%", gems_for_upgrade.ToString());

		int user_level = GuildsDataHelper.RankForUpgrade(playerGuild.level + 1);
		// This holds true when the player's level meets the requirement for the next guild level,
		// so the lock label below appears only when it does not. Example: with a requirement of 20
		// and a player at 18, the value is false, the button is disabled and the label shows 20.
		bool userRankTooLow = user_level <= UserDataStorage.Level;
		UpgradeGuildButton.isEnabled = user_level <= UserDataStorage.Level;

		Lock_TF.gameObject.SetActive(!userRankTooLow);
		if (!userRankTooLow)
		{
			Lock_TF.text = Localization.instance.Get("#upgrade_guild_rank_lock").Replace("%val%", user_level.ToString());
		}
	}

	private void ShowMaxLevelState()
	{
		// Same setup as the upgrade layout, except the upgrade button stays visible but disabled,
		// with the max-level caption and no lock message.
		CreateGuildButton.gameObject.SetActive(false);
		UpgradeGuildButton.gameObject.SetActive(true);
		GuildInfoData playerGuild = JalviRo.AllGuildInfo.GetPlayerGuild(false);
		bool playerIsGuildMaster = JalviRo.AllGuildInfo.GetPlayerGuildRank() == PlayerGuildRank.GM;
		DropGuildButton.gameObject.SetActive(playerIsGuildMaster && Constants.EnableGuildDrop);
		GuildName_TF.text = playerGuild.name;
		string rank_roman = MyUtil.Int2Roman(playerGuild.level, true);
		GuildLevel_TF.text = Localization.instance.Get("#guild_rank_label").Replace("%val%", rank_roman);
		GuildSlogan_TF.text = playerGuild.slogan;
		AutoAccept_TF.text = Localization.instance.Get("#guild_edit_autoaccept_request");
		GuildName_Input.useLabelTextAtStart = true;
		GuildSlogan_Input.useLabelTextAtStart = true;

		bool lockCheckbox = playerGuild.level < Constants.GUILD_RANK_FOR_AUTOACCEPT_OFF;
		AutoAccept_CheckBox.isChecked = playerGuild.AutoAccept || lockCheckbox;
		AutoAccept_CheckBox.enabled = !lockCheckbox;

		GuildInfo.Init(playerGuild.level, GuildInfoPanel.InfoState.MAX);
		BadgesSlider.ShowBadgeByName(playerGuild.badge);

		UpgradeGuild_TF.text = Localization.instance.Get("#guild_edit_maxlvl_button");
		UpgradeGuildButton.isEnabled = false;
		Lock_TF.gameObject.SetActive(false);
	}

	/// <summary>
	/// Refreshes the visuals of both buttons; it is called from Show and on every change to either
	/// input.
	/// </summary>
	private void CheckButtonsEnable(string name_input_str, string slogan_input_str)
	{
		CheckCanCreateButton();
		CheckCanUpgradeButton();
	}

	/// <summary>
	/// Only swaps the sprite and stars to signal validity. The button itself stays enabled whenever
	/// the player's rank allows creation, so OnCreateButtonClick performs the remaining checks.
	/// </summary>
	private void CheckCanCreateButton()
	{
		bool canCreate = CanCreate();
		UIButtonType type = canCreate ? UIButtonType.CustomCommon : UIButtonType.CustomNo;
		MyUtil.SetUIButtonSprite(type, CreateGuildButton, CreateGuild_TF);
		CreateStars.SetActive(canCreate);
		CreateGuildButton.isEnabled = UserDataStorage.Level >= GuildsDataHelper.RankForCreate();

	}
	/// <summary>
	/// Changes only the sprite, stars and arrow; the upgrade button's enabled state is set by the
	/// layout methods.
	/// </summary>
	private void CheckCanUpgradeButton()
	{
		bool canUpgrade = CanUpgrade();
		UIButtonType type = canUpgrade ? UIButtonType.CustomCommon : UIButtonType.CustomNo;
		MyUtil.SetUIButtonSprite(type, UpgradeGuildButton, UpgradeGuild_TF);
		UpgradeStars.SetActive(canUpgrade);
		UpgradeArrow.gameObject.SetActive(canUpgrade);
	}


	/// <summary>
	/// All three must hold: the player's level is at least RankForCreate, the name input is valid,
	/// and HasVipForCreate returns true.
	/// </summary>
	private bool CanCreate()
	{
		bool maybeCorrect = UserDataStorage.Level >= GuildsDataHelper.RankForCreate();
		bool inputsAreCorrect = IsRightNameInput(GuildName_Input.text);
		return maybeCorrect && inputsAreCorrect && HasVipForCreate();
	}
	/// <summary>
	/// Returns false when the player has no guild or the guild is already at the maximum level.
	/// Otherwise it compares the player's level with the requirement for the next guild level.
	/// </summary>
	private bool CanUpgrade()
	{
		bool canUpgrade = false;
		if (JalviRo.AllGuildInfo.PlayerInGuild())
		{
			GuildInfoData playerGuild = JalviRo.AllGuildInfo.GetPlayerGuild(false);
			int maxGuildLevel = GuildsDataHelper.MaxGuildLevel();
			if (playerGuild.level < maxGuildLevel)
			{
				canUpgrade = UserDataStorage.Level >= GuildsDataHelper.RankForUpgrade(playerGuild.level + 1);
			}
		}

		return canUpgrade;
	}

	/// <summary>
	/// The handler names are passed as strings and matched to methods on this GameObject, so they
	/// must keep matching OnGuildNameInputed, OnGuildNameInputChanged, OnGuildSloganInputed,
	/// OnGuildSloganInputChanged and the min-value handlers if those are renamed.
	/// </summary>
	private void InitInputFields()
	{
		// The inputs start from the label text that the current layout has just set.
		GuildName_Input.text = GuildName_TF.text;
		GuildName_Input.eventReceiver = gameObject;
		GuildName_Input.functionName = "OnGuildNameInputed";
		GuildName_Input.onInputChangedFunction = "OnGuildNameInputChanged";
		GuildName_Input.validator = GuildNameInputValidator;
		GuildName_Input.onSelectedFuncton = OnGuildNameSelected;

		GuildSlogan_Input.text = GuildSlogan_TF.text;
		GuildSlogan_Input.eventReceiver = gameObject;
		GuildSlogan_Input.functionName = "OnGuildSloganInputed";
		GuildSlogan_Input.onInputChangedFunction = "OnGuildSloganInputChanged";
		GuildSlogan_Input.validator = GuildSloganInputValidator;

		// The minimum rank and strength fields stay disabled without a guild and for guilds below
		// GUILD_RANK_FOR_AUTOACCEPT_OFF, the same threshold that unlocks the auto-accept checkbox.
		bool showMemberInputs = false;
		bool playerHasGuild = JalviRo.AllGuildInfo.PlayerInGuild();

		string default_rank_text = Localization.instance.Get("#guild_edit_min_rank_descr");
		string default_power_text = Localization.instance.Get("#guild_edit_min_power_descr");
		if (playerHasGuild)
		{
			GuildInfoData playerGuild = JalviRo.AllGuildInfo.GetPlayerGuild(false);
			showMemberInputs = playerGuild.level >= Constants.GUILD_RANK_FOR_AUTOACCEPT_OFF;

			// A stored value of zero or less is shown as the localized hint rather than as a
			// number, and the hint also becomes the field's default text.
			if (playerGuild.min_member_rank > 0)
			{
				default_rank_text = playerGuild.min_member_rank.ToString();
			}

			if (playerGuild.min_army_strength > 0)
			{
				default_power_text = playerGuild.min_army_strength.ToString();
			}
		}

		MinRank_Input.text = default_rank_text;
		MinRank_Input.defaultText = default_rank_text;
		MinRank_Input.eventReceiver = gameObject;
		MinRank_Input.validator = MyUtil.PositiveNumberOrZeroInputValidator;
		MinRank_Input.onInputChangedFunction = "onMinRankInputChanged";
		MinRank_Input.enabled = showMemberInputs;

		MinStrength_Input.text = default_power_text;
		MinStrength_Input.defaultText = default_power_text;
		MinStrength_Input.eventReceiver = gameObject;
		MinStrength_Input.validator = MyUtil.PositiveNumberOrZeroInputValidator;
		MinStrength_Input.onInputChangedFunction = "onMinStrengthInputChanged";
		MinStrength_Input.enabled = showMemberInputs;
	}

	/// <summary>
	/// Checks the text as it would be after the keystroke, and returns '\0' instead of nextChar to
	/// drop the character when that longer text fails IsRightNameInput.
	/// </summary>
	private char GuildNameInputValidator(string currentText, char nextChar)
	{
		if (IsRightNameInput(currentText + nextChar))
		{
			return nextChar;
		}
		return '\0';
	}
	private bool IsRightNameInput(string input_str)
	{
		// Rejects empty text, text over 12 characters (a 13th keystroke is dropped) and two spaces
		// in a row.
		if (string.IsNullOrEmpty(input_str) || input_str.Length > 12 || MyUtil.StringHasTwoSpacesInRow(input_str))
		{
			return false;
		}
		// The create-layout placeholder, which InitInputFields copies into the input, does not
		// count as a name.
		if (string.Equals(input_str, Localization.instance.Get("#guild_edit_input_name")))
		{
			return false;
		}

		// All characters must be Latin letters or digits, with space and underscore also allowed.
		bool isCorrect = MyUtil.StringIsLatinOrDigitsWithExrtaChars(input_str, new List<char>() { ' ', '_' });
		return isCorrect;
	}

	private void OnGuildNameInputed(string input_text)
	{
		GuildName_TF.text = GuildName_Input.text;
	}

	private void OnGuildNameInputChanged()
	{
		CheckButtonsEnable(GuildName_Input.text, GuildSlogan_Input.text);
	}

	void OnGuildNameSelected(bool selected)
	{
		Debug.Log("OnGuildNameSelected selected: " + selected);
		if (selected)
		{
			// Remembers the label text on focus, so that on blur a check is sent only if the name
			// has changed since then.
			lastInputText = GuildName_TF.text;
		}
		else
		{
			bool textChanged = GuildName_TF.text != lastInputText;
			bool rightName = IsRightNameInput(GuildName_Input.text);
			if (textChanged && rightName)
			{
				bool needToCheckName = true;
				// For an existing guild, keeping the current name skips the uniqueness check.
				if (JalviRo.AllGuildInfo.PlayerInGuild())
				{
					needToCheckName = GuildName_TF.text != JalviRo.AllGuildInfo.GetPlayerGuild(false).name;
				}
				//check name should performs only in create state or edit state with changing of name
				if (needToCheckName)
				{
					JalviRo.CheckUniqueGuildName(GuildName_Input.text);
				}
			}
		}
	}

	/// <summary>
	/// Filters keystrokes the same way as the name field, but uses the slogan rules, which include
	/// a size check against the frame.
	/// </summary>
	private char GuildSloganInputValidator(string currentText, char nextChar)
	{
		if (IsRightSloganInput(currentText + nextChar))
		{
			return nextChar;
		}
		return '\0';
	}

	private void OnGuildSloganInputed(string input_text)
	{
		GuildSlogan_TF.text = GuildSlogan_Input.text;
	}

	private void OnGuildSloganInputChanged()
	{
		CheckButtonsEnable(GuildName_Input.text, GuildSlogan_Input.text);
	}

	private void onMinRankInputChanged()
	{

	}
	private void onMinStrengthInputChanged()
	{

	}

	/// <summary>
	/// Allowed characters are Latin letters, digits, space, underscore, '!' and '?'. The text must
	/// not be empty and must not contain double spaces.
	/// </summary>
	private bool IsRightSloganInput(string input_str)
	{
		List<char> extraChars = new List<char>() { ' ', '_', '!', '?' };
		bool isCorrect = !string.IsNullOrEmpty(input_str) && MyUtil.StringIsLatinOrDigitsWithExrtaChars(input_str, extraChars) && !MyUtil.StringHasTwoSpacesInRow(input_str);
		if (isCorrect)
		{
			// Measures the text by temporarily putting it, plus the caret character, into the
			// slogan label. The printed height times the label's x scale must stay below the frame
			// sprite's y scale, so a character that pushes the slogan past the frame is rejected.
			GuildSlogan_TF.text = input_str + GuildSlogan_Input.caratChar;
			Vector2 printedSize = GuildSlogan_TF.font.CalculatePrintedSize(GuildSlogan_TF.processedText, false, GuildSlogan_TF.symbolStyle);
			printedSize *= GuildSlogan_TF.transform.localScale.x;
			isCorrect &= printedSize.y < GuildSlogan_Frame.transform.localScale.y;
		}
		else
		{
			isCorrect = false;
		}
		// The label is left holding input_str whether or not the check passed, so every call also
		// rewrites the displayed slogan.
		GuildSlogan_TF.text = input_str;
		return isCorrect;
	}

	/// <summary>
	/// Bounces the name label's color toward endColor over NAME_TWEEN_TIME: green in the create
	/// layout, red after a failed create attempt.
	/// </summary>
	private void TweenGuildName(Color endColor)
	{
		Vector3 startScale = GuildName_TF.transform.localScale;
		Vector3 endScale = startScale * NAME_TWEEN_SCALE;
		Common.VoidDelegate onComplete = delegate ()
		{
			CheckCanCreateButton();
		};

		CreateGuildButton.isEnabled = false;
		MyUtil.BounceTweenColor(GuildName_TF, NAME_TWEEN_TIME, GuildName_TF.color, endColor, onComplete, null, false);
	}

	private void OnCloseButtonClick()
	{
		// Only an existing guild has edits to save; a player without a guild goes straight to the
		// close check.
		bool playerInGuild = JalviRo.AllGuildInfo.PlayerInGuild();
		if (playerInGuild)
		{
			bool isCorrectName = IsRightNameInput(GuildName_Input.text);
			bool isCorrectSlogan = IsRightSloganInput(GuildSlogan_Input.text);
			// If either input fails validation, nothing is saved. If EditGuild sends a request, it
			// sets WaitingForEditResult, so CheckIfCanClose keeps the window open until
			// RecieveGuildEdited closes it. With no changes, no request is sent and the window
			// closes now.
			if (isCorrectName && isCorrectSlogan)
			{
				EditGuild();
			}
		}
		
		CheckIfCanClose();
	}

	private void OnCreateButtonClick()
	{
		bool maybeCorrect = IsRightNameInput(GuildName_Input.text);
		if (maybeCorrect && HasVipForCreate())
		{
			int gems_count = GuildsDataHelper.GemsForCreate();
			// The gems are deducted locally before the create request is sent.
			if (UserDataStorage.HasEnoughResource(ResourceType.GEMS, gems_count))
			{
				UserDataStorage.SpendResource(ResourceType.GEMS, gems_count);
				CreateGuild();
			}
			else
			{
				// Shortfall example: a cost of 100 with 30 gems owned reports 70 missing.
				int notEnoughMoney = gems_count - UserDataStorage.GetResourceCount(ResourceType.GEMS);
				NoMoneyWindow.ShowNoMoneyWindow(ResourceType.GEMS, notEnoughMoney);
			}
		}
		else
		{
			// An invalid name replays the bounce in red, and its completion reruns
			// CheckCanCreateButton.
			TweenGuildName(RED_NAME_COLOR);
		}
	}

	private void OnUpgradeButtonClick()
	{
		// Ignores repeat clicks while an upgrade request is outstanding.
		if (WaitingForUpgradeResult)
		{
			Debug.LogWarning("OnUpgradeButtonClick WaitingForUpgradeResult");
			return;
		}

		GuildInfoData playerGuild = JalviRo.AllGuildInfo.GetPlayerGuild(false);
		int maxGuildLevel = GuildsDataHelper.MaxGuildLevel();
		bool reachedMaxGuildLevel = playerGuild.level >= maxGuildLevel;
		if (reachedMaxGuildLevel)
			return;

		int gems_count = GuildsDataHelper.GemsForUpgrade(playerGuild.level + 1);
		// Upgrades are paid from the guild's gems, not the player's. Example: with a cost of 500
		// and 320 gems in the guild, 180 is reported missing.
		int playerGuildGems = JalviRo.AllGuildInfo.GetPlayerGuild(false).gems;
		if (playerGuildGems >= gems_count)
		{
			UpgradeGuild();
		}
		else
		{
			int notEnoughMoney = gems_count - playerGuildGems;
			NoMoneyWindow.ShowNoGuildResource(notEnoughMoney);
		}
	}

	private void OnDropGuildButtonClick()
	{
		// The wait window and the drop request happen only after the player confirms in the
		// decision dialog.
		DecisionWindow.ShowMessage(DecisionWindow.ShowMessageType.DROP_GUILD, delegate()
		{
			GuildWaitWindow.ShowWaitForDropGuild();
			JalviRo.DropGuild();
		});
	}

	private void CreateGuild()
	{
		// Reads the labels, which OnGuildNameInputed and OnGuildSloganInputed update from the
		// inputs.
		string guild_name = GuildName_TF.text;
		string guild_slogan = GuildSlogan_TF.text;
		// An invalid slogan falls back to the localized default.
		if (!IsRightSloganInput(guild_slogan))
		{
			guild_slogan = Localization.instance.Get("#guild_slogan_default");
		}

		// Also replaces an empty slogan or the placeholder text, even when that text passes
		// IsRightSloganInput.
		string default_text = Localization.instance.Get("#guild_edit_input_slogan");
		if (string.IsNullOrEmpty(guild_slogan) || guild_slogan == default_text)
		{
			guild_slogan = Localization.instance.Get("#guild_slogan_default");
		}

		string guild_badge = BadgesSlider.GetCurrentBadgeName();
		bool autoaccept = AutoAccept_CheckBox.isChecked;

		GuildWaitWindow.ShowWaitForCreateGuild();
		JalviRo.CreateGuild(guild_name, guild_slogan, guild_badge, autoaccept);
	}

	private void EditGuild()
	{
		// Reads the inputs directly, unlike CreateGuild, which reads the labels.
		string guild_name = GuildName_Input.text;
		string guild_slogan = GuildSlogan_Input.text;
		string guild_badge = BadgesSlider.GetCurrentBadgeName();
		bool autoaccept = AutoAccept_CheckBox.isChecked;

		int min_rank = -1;
		int min_strength = -1;
		// int.TryParse writes 0 when the text is not a number, such as the localized hint, so
		// after these calls each value is either the parsed number or 0.
		int.TryParse(MinRank_Input.text, out min_rank);
		int.TryParse(MinStrength_Input.text, out min_strength);

		GuildInfoData playerGuild = JalviRo.AllGuildInfo.GetPlayerGuild(false);

		// Only fields that differ from the stored guild are added, and each setter's return value
		// is assigned back, so it must be kept.
		JalviRo.EditGuildParams paramsObj = new JalviRo.EditGuildParams();
		if (playerGuild.name != guild_name)
		{
			paramsObj = paramsObj.SetGuildName(guild_name);
		}

		if (playerGuild.slogan != guild_slogan)
		{
			paramsObj = paramsObj.SetGuildSlogan(guild_slogan);
		}

		if (playerGuild.badge != guild_badge)
		{
			paramsObj = paramsObj.SetGuildBadge(guild_badge);
		}

		if (playerGuild.AutoAccept != autoaccept)
		{
			paramsObj = paramsObj.SetAutoAccept(autoaccept);
		}

		// Example: a stored minimum of 0 with the hint in the field parses to 0 and is not sent,
		// while typing 15 sends 15.
		if (min_rank >= 0 && playerGuild.min_member_rank != min_rank)
		{
			paramsObj = paramsObj.SetMinMemberRank(min_rank);
		}

		if (min_strength >= 0 && playerGuild.min_army_strength != min_strength)
		{
			paramsObj = paramsObj.SetMinArmyStrength(min_strength);
		}

		// Without changes, WaitingForEditResult stays unset.
		if (paramsObj.HasParams())
		{
			WaitingForEditResult = true;
			JalviRo.EditGuild(paramsObj);
		}
	}

	private void UpgradeGuild()
	{
		WaitingForUpgradeResult = true;
		JalviRo.UpgradeGuild();
	}

	/// <summary>
	/// Success clears the flag and closes the window, unless an upgrade is still pending.
	/// </summary>
	public void RecieveGuildEdited()
	{
		WaitingForEditResult = false;
		CheckIfCanClose();
	}

	/// <summary>
	/// On error only the flag is cleared, and the window stays open with the player's inputs.
	/// </summary>
	public void RecieveGuildEditedError()
	{
		WaitingForEditResult = false;
	}

	public void RecieveGuildUpgraded()
	{
		WaitingForUpgradeResult = false;
		// Shows a popup with the upgraded guild before trying to close.
		WindowScriptCore<GuildPopupWindow>.instance.ShowGuildMessage(Localization.instance.Get("#guild_upgraded_message_title"), Localization.instance.Get("#guild_upgraded_message_descr"), JalviRo.AllGuildInfo.GetPlayerGuild(false));
		CheckIfCanClose();
	}

	public void RecieveGuildUpgradedError()
	{
		WaitingForUpgradeResult = false;
	}

	/// <summary>
	/// Closes only when neither request is pending; otherwise it logs and leaves the window open.
	/// </summary>
	private void CheckIfCanClose()
	{
		if (WaitingForEditResult || WaitingForUpgradeResult)
		{
			Debug.LogWarning(string.Format("Cant close window. WaitingForEditResult: {0}, WaitingForUpgradeResult: {1}", WaitingForEditResult, WaitingForUpgradeResult));
		}
		else
		{
			CloseWindow();
		}
	}

	private bool HasVipForCreate()
	{
		return true;
	}

	/// <summary>
	/// Hides this window, then has GuildWindow refresh its state.
	/// </summary>
	private void CloseWindow()
	{
		WindowManager.HideWindow(GuildEditWindow.NAME);
		GuildWindow.instance.UpdateWindowState();
	}
}
