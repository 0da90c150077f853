/*
 * Drives a panel that shows a reward and takes a typed code, which may be a redeem code or another
 * player's invite code. The validator keeps only lowercased Latin letters and digits. The typed
 * code is stored only when IsRightInput accepts it, both on change and on focus loss. On submit,
 * codes already in SentCodes are rejected, unless they are daily codes not yet used today.
 * Non-unique redeems are applied at once. Unique ones wait for a server check in OnRedeemChecked,
 * with the redeem held in _delayedRedeem. Any code not applied at once goes on to the invite step
 * and is cleared.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using static JalviRo;
using UnityEngine;

public class InviteMonster : MonoBehaviour
{
    /// <summary>
    /// Shorter codes are never stored, so they never reach submit.
    /// </summary>
    private const int MIN_CODE_LENGTH = 5;
    public GameObject rewContainer;
    public Monster monsterElem;
    public UISprite rewSpr;
    public UISprite rewSpr2;
    public UILabel count;
    public UIInput input;
    public UILabel placeholder;
    public UILabel label;
    public UIImageButton button;
    public GameObject darkButton;
    private string _placeHolder;
    private Redeem.RedeemData _delayedRedeem;
    private string _inputedCode;

    void Start()
    {
        // The change handler is bound by its method name, so renaming OnInputChanged unhooks it.
        input.eventReceiver = gameObject;
        input.functionName = "OnInputChanged";
        input.validator = CodeInputValidator;
        input.onSelectedFuncton = OnSelectedInput;
        ButtonEventListener.AddFunctionToButton(input.gameObject, InCodeInputClick);
        ButtonEventListener.AddFunctionToButton(button.gameObject, OnCodeSubmitClick);
    }

    /// <summary>
    /// Init also resets the entry UI to its idle state: placeholder shown, typed label hidden, dark
    /// button instead of submit.
    /// </summary>
    public void Init(LevelReward reward, string placeHolder)
    {
        _placeHolder = placeHolder;
        if (reward.Type == LevelReward.RewardType.MONSTER)
        {
            rewContainer.SetActive(false);
            monsterElem.gameObject.SetActive(true);
            monsterElem.Data = MonsterDataHelper.GetMonsterDataById(reward.GetMonsterId(), true);
        }
        else
        {
            rewContainer.SetActive(true);
            monsterElem.gameObject.SetActive(false);
            // Gems and gold both use the second sprite with a chest image, sized pixel-perfect and
            // then scaled by 0.85. Other reward types use the first sprite with the reward's own
            // sprite name.
            if (reward.Type == LevelReward.RewardType.GEMS)
            {
                rewSpr.enabled = false;
                rewSpr2.enabled = true;
                rewSpr2.spriteName = "gold_chest_gems";
                rewSpr2.MakePixelPerfect();
                rewSpr2.transform.localScale *= 0.85f;
            }
            else if (reward.Type == LevelReward.RewardType.GOLD)
            {
                rewSpr.enabled = false;
                rewSpr2.enabled = true;
                rewSpr2.spriteName = "gold_chest_coins";
                rewSpr2.MakePixelPerfect();
                rewSpr2.transform.localScale *= 0.85f;
            }
            else
            {
                rewSpr.enabled = true;
                rewSpr2.enabled = false;
                rewSpr.spriteName = reward.GetSpriteByType();
            }
            // A quantity of 3 shows as "x3".
            count.text = "x" + reward.quantity;
        }

        placeholder.text = _placeHolder;
        placeholder.enabled = true;
        label.enabled = false;
        button.gameObject.SetActive(false);
        darkButton.SetActive(true);
    }

    public void OnSelectedInput(bool selected)
    {
        if (!selected)
        {
            // On focus loss, invalid text clears the stored code and returns the panel to its idle
            // state; valid text keeps the entry view.
            _inputedCode = IsRightInput(input.text) ? input.text : string.Empty;
            if (string.IsNullOrEmpty(_inputedCode))
            {
                placeholder.enabled = true;
                label.enabled = false;
                button.gameObject.SetActive(false);
                darkButton.SetActive(true);
            }
        }
    }

    char CodeInputValidator(string currentText, char nextChar)
    {
        // Returns '\0' for anything that is not a Latin letter or digit. For example, 'A' becomes
        // 'a' and '-' becomes '\0'.
        return MyUtil.StringIsLatinOrDigits(nextChar.ToString()) ? char.ToLower(nextChar) : '\0';
    }

    void InCodeInputClick()
    {
		input.text = string.Empty;
        placeholder.enabled = false;
        label.enabled = true;
        button.gameObject.SetActive(true);
        darkButton.SetActive(false);
    }

    void OnInputChanged()
    {
        var inputStr = input.text;
        // Invalid text leaves the previously stored code untouched until focus is lost.
        if (IsRightInput(inputStr))
            _inputedCode = inputStr;
    }

    bool IsRightInput(string inputStr)
    {
        // Rejects the player's own social id and any current friend's id. For example, "abc12"
        // passes if it is neither, while "abc1" fails on length.
        var notMyCode = inputStr != JalviRo.GetSocialIdFromPlayerPrefs();
        var notFriendCode = !UserDataStorage.CurFriends_IDs_List.Contains(inputStr);
        var rightLength = MyUtil.StringIsLatinOrDigits(inputStr) && inputStr.Length >= MIN_CODE_LENGTH;
        return rightLength && notMyCode && notFriendCode;
    }

    void OnCodeSubmitClick()
    {
		placeholder.enabled = true;
        label.enabled = false;
        button.gameObject.SetActive(false);
        darkButton.SetActive(true);
        Redeem.RedeemData redeem = RedeemDataHelper.TryGetRedeemByCode(_inputedCode);
        //Proofing
        bool dailyCodeUsedToday = !string.IsNullOrEmpty(UserDataStorage.TodayUsingRedeems) && UserDataStorage.TodayUsingRedeems.Contains(UserDataStorage.serverNowTime.Date.ToString() + _inputedCode);
        // A code found in SentCodes is rejected in every case except a daily redeem that has not
        // been used today.
        foreach (ObscuredString code in UserDataStorage.SentCodes)
        if (code == _inputedCode && redeem == null || (code == _inputedCode && redeem != null && ((redeem.isWorkByDays && dailyCodeUsedToday) || !redeem.isWorkByDays)))
        {
            PictureWindow.ShowMessage(PictureWindow.ShowMessageType.CODE_ALREADY_ENTERED);
            return;
        }
        if (redeem != null)
        {
            if (redeem.isUnique)
            {
                // Buttons and monster actions stay disabled until OnRedeemChecked turns them back
                // on. There is no return here, so the unique path also falls through to the invite
                // step below.
                ButtonListener.SetAllButtonsInteractive(false);
                MonsterActionListener.SetMonsterActionsEnabled(false);
                _delayedRedeem = redeem;
                Rewards.CheckUniqueRedeem(_inputedCode, OnRedeemChecked);
            }
            else if (!redeem.isWorkByDays || (redeem.isWorkByDays && redeem.isWorkToday))
            {
                ApplyRedeem(redeem);
                return;
            }
        }
        //Opening code for player
        if (GameSettings.USE_SERVER && _inputedCode.Length == 6)
            JalviRo.InvitePlayerInInviteWindow(_inputedCode);
        // Clearing this is harmless for the unique path, because OnRedeemChecked reads the code
        // from _delayedRedeem.
        _inputedCode = string.Empty;
        input.text = Localization.instance.Get("#input_invite");

    }

    /// <summary>
    /// Logs the gem change for gem rewards, applies the reward, and records the code in SentCodes
    /// so it is rejected next time. Daily codes are also appended to the semicolon-separated
    /// TodayUsingRedeems. Finally it plays a reward effect toward the top-left anchor and refreshes
    /// the invite window.
    /// </summary>
    void ApplyRedeem(Redeem.RedeemData redeem)
    {
        if (redeem.reward.Type == LevelReward.RewardType.GEMS)
        {
            int gemsCount = (int)redeem.reward.quantity;
            string changeValue = gemsCount.ToString();
            JalviRo.changeGemsAddNew(GemsCommitReasons.REDEEM, redeem.code, string.Empty, changeValue, string.Empty);
        }
        UserDataStorage.ApplyReward(redeem.reward);
        UserDataStorage.SentCodes.Add((ObscuredString)redeem.code);
        if (redeem.isWorkByDays)
        {
            if (!string.IsNullOrEmpty(UserDataStorage.TodayUsingRedeems))
                UserDataStorage.TodayUsingRedeems += ";" + UserDataStorage.serverNowTime.Date + redeem.code;
            else
                UserDataStorage.TodayUsingRedeems = UserDataStorage.serverNowTime.Date + redeem.code;
        }
        var customSettings = new MapRewardEffect.CustomSettings
        {
            customEndPosition = Initializer.TopLeft.position,
            useCustomEndPosition = true
        };
        Vector3 fromPos = transform.position;
        MapRewardEffect.CreateRewardEffect(transform, fromPos, redeem.reward, customSettings);
        InviteFBWindow.instance.UpdateRedeem();
    }

    void OnRedeemChecked(GSErrorDescription operationResult)
    {
        ButtonListener.SetAllButtonsInteractive(true);
        MonsterActionListener.SetMonsterActionsEnabled(true);
        // The result of this call only controls whether the "taken by other" message is shown
        // below.
        bool isOffline = JalviRo.CheckForErrorRecieved(operationResult, "redeemUniqueCheck", false);
        if (operationResult.ErrorCode == JalviRo.ErrorCodes.NoError)
        {
            ApplyRedeem(_delayedRedeem);
        }
        else
        {
            // On failure the code is still recorded as sent, so entering it again gives the
            // "already entered" message.
            UserDataStorage.SentCodes.Add((ObscuredString) _delayedRedeem.code);
            InviteFBWindow.instance.UpdateRedeem();
            if (!isOffline)
            {
                PictureWindow.ShowMessage(PictureWindow.ShowMessageType.REDEEM_ALREADY_TAKEN_BY_OTHER);
            }
        }
        _delayedRedeem = null;
    }
}
