using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A message with a picture and an OK button: the text is the localized key of its type; a
/// number given with it (seconds left) fills %val%.
/// </summary>
public class PictureWindow : WindowScriptCore<PictureWindow>
{
    public enum ShowMessageType
    {
        NO,
        ALREADY_HAS_INCOMING_INVITE_RESULT,
        ALREADY_HAS_OUTGOING_INVITE_RESULT,
        AUTO_COMPLETE_NOT_ENOUGHT,
        CANT_ADD_FRIEND,
        CANT_FOUND_PLAYER_RESULT,
        CAN_NOT_ADD_GUILD_MEMBER,
        CAN_NOT_JOIN_GUILD,
        CODE_ALREADY_ENTERED,
        CURRENT_OFFICERS_COUNT_IS_CROWDED,
        FRIENDS_INVITE_OVERLOADED_ERROR,
        GUILD_ACCESS_DENIED,
        GUILD_DISBANNED_CAUSE_INFLUENCE,
        GUILD_FOUND_EXCEPTION,
        GUILD_HAS_MEMBERS,
        GUILD_INTEGRITY_EXCEPTION,
        GUILD_MEMBER_NOT_EXIST,
        GUILD_MEMBER_RANK_IS_NOT_VALID,
        GUILD_NAME_ALREADY_EXIST,
        GUILD_NOT_ENOUGH_RESOURCE,
        GUILD_NOT_FOUND_EXCEPTION,
        GUILD_WAR_EXIST_EXCEPTION,
        GUILD_WAR_LIMIT_EXCEPTION,
        INVITE_CREATED_RESULT,
        INVITE_IN_FRIENDS_RESULT,
        MEMBER_EXCEED_EXCEPTION,
        MEMBER_REQUEST_EXIST_EXCEPTION,
        MEMBER_REQUEST_NOT_EXIST_EXCEPTION,
        NEW_GUILD_MEMBER_RANK_EQUAL_OLD,
        PLAYER_ALREADY_IN_GUILD_ERROR,
        PLAYER_NOT_IN_GUILD_ERROR,
        PROFILE_PERMISSION_ERROR,
        RANK_PROFILE_LESS_THEN_RANK_MEMBER,
        REDEEM_ALREADY_TAKEN_BY_OTHER,
        REQUIREMENTS_EXCEPTION,
        SELF_PLAYER_ALREADY_IN_GUILD_ERROR,
        SELF_PLAYER_NOT_IN_GUILD_ERROR,
        SEND_EMAIL_FAILED,
        SEND_EMAIL_OK,
        SWAP_WITH_YOURSELF_ERROR,
    }

    UILabel _Text_TF;
    UILabel Text_TF
    {
        get
        {
            if (_Text_TF == null)
                _Text_TF = transform.Find("Text_TF").GetComponent<UILabel>();
            return _Text_TF;
        }
    }
    GameObject _OkButton;
    GameObject OkButton
    {
        get
        {
            if (_OkButton == null)
                _OkButton = transform.Find("OkButton").gameObject;
            return _OkButton;
        }
    }

    void Start()
    {
        ButtonEventListener.AddFunctionToButton(OkButton, delegate { WindowManager.HideWindow(NAME); });
    }

    public static void ShowMessage(ShowMessageType type, long info = -1)
    {
        string text = Localization.instance.Get("#" + type.ToString().ToLower());
        if (info >= 0)
            text = text.Replace("%val%", MyUtil.GetShortTimeFormat((int)info));
        Open(text);
    }

    static Dictionary<int, int> shownForLevel;

    /// <summary>
    /// After the field's items are picked up: shown once a level (its pick-up list
    /// FieldController.itemsGrabbedInLevel is made anew at each start), when the level's pick-ups
    /// hold a boost item (a stat boost) and no chest left on the field holds one.
    /// </summary>
    public static void ShowAllBoostItems()
    {
        Dictionary<int, int> grabbed = FieldController.instance.itemsGrabbedInLevel;
        if (grabbed == shownForLevel || !new List<int>(grabbed.Keys).Exists(IsBoostItem) ||
            FieldCreator.instance.FieldItems.Exists(x => x is Chest && IsBoostReward((x as Chest).Data.reward)))
            return;
        shownForLevel = grabbed;
        Open(Localization.instance.Get("#all_boost_items_collected"));
    }

    static bool IsBoostReward(LevelReward reward)
    {
        return reward != null && reward.Type == LevelReward.RewardType.ITEM && IsBoostItem(reward.item_reward_id);
    }

    static bool IsBoostItem(int itemId)
    {
        return ItemsDataHelper.GetItemDataById(itemId).Type == ItemData.ItemType.STAT_BOOST;
    }

    static void Open(string text)
    {
        WindowManager.ShowWindow(NAME);
        instance.Text_TF.text = text;
    }
}
