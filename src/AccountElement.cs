/*
 * Fills one account-choice row from a saved-game preview and reports a click on it back to the
 * account chooser. InitProfile shows the origin label, finds the warlord in the saved army by its
 * real id to show its grade, level and class, and shows the newest of several saved timestamps as
 * the last visit. Start wires the choose button so a click passes the data stored by InitProfile
 * to ChooseAccountWindow.instance.AccountChosen. The child widgets are found by name under this
 * transform on first use and then cached. A static helper maps a login type to the matching
 * account type.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

public class AccountElement : MonoBehaviourExt
{
    public enum AccountType
    {
        Local,
        GameCenter,
        Facebook
    }

    GameObject _chooseButton;
    /// <summary>
    /// Each of these properties looks up its child by name on first access and reuses the cached
    /// result afterwards; if the named child is absent, transform.Find returns null and the first
    /// access throws.
    /// </summary>
    GameObject chooseButton { get { return _chooseButton ?? (_chooseButton = transform.Find("ChooseButton").gameObject); } }

    UILabel _originLabel;
    UILabel originLabel { get { return _originLabel ?? (_originLabel = transform.Find("WarlordOrigin").GetComponent<UILabel>()); } }

    Monster _warlord;
    Monster warlord { get { return _warlord ?? (_warlord = transform.Find("WarlordChooseElement").GetComponent<Monster>()); } }

    UILabel _warlordGrade;
    UILabel warlordGrade { get { return _warlordGrade ?? (_warlordGrade = transform.Find("Warlord_Grade").GetComponent<UILabel>()); } }

    UILabel _warlordLevel;
    UILabel warlordLevel { get { return _warlordLevel ?? (_warlordLevel = transform.Find("Warlord_Level").GetComponent<UILabel>()); } }

    UILabel _warlordTime;
    UILabel warlordTime { get { return _warlordTime ?? (_warlordTime = transform.Find("WarlordTime").GetComponent<UILabel>()); } }

    UISprite _warlordClass;
    UISprite warlordClass { get { return _warlordClass ?? (_warlordClass = transform.Find("Class").GetComponent<UISprite>()); } }

    ChooseAccountWindow.AccountChooseData _chooseData;

    public void InitProfile(ChooseAccountWindow.AccountChooseData chooseData, bool isLatestTime)
    {
        _chooseData = chooseData;
        // The localization key is the prefix plus the string form of chooseData.type.
        originLabel.text = Localization.instance.Get("#account_origin_" + chooseData.type);
        // The saved army is copied into a List only so Find can search it by the warlord's real
        // id; if no monster matches, Find returns the element type's default value, and that is
        // what ApplySaveData receives.
        var targetMonster = new List<MonsterSaveData>(chooseData.preview.userSaveData.army_monsters_save)
                                .Find(x => x.real_id == chooseData.preview.userSaveData.attributes.warlordRealId);
        var monsterData = MonsterData.ApplySaveData(targetMonster);
        warlord.Data = monsterData;
        // The grade enum is written as its integer inside the label markup, so grade value 3
        // produces "[grade_3]".
        warlordGrade.text = "[grade_" + (int)monsterData.grade + "]";
        warlordLevel.text = chooseData.preview.userSaveData.attributes.level + string.Empty;
        warlordClass.spriteName = monsterData.GetClassSprite();
        // The class icon stays hidden when the sprite name is "all".
        warlordClass.enabled = warlordClass.spriteName != "all";
        // обрабатываем дату
        var activityDate = chooseData.preview.userSaveData.attributes.lastLevelStart;
        if (chooseData.preview.userSaveData.attributes.lastTimeEnergyRestored > activityDate) {
            activityDate = chooseData.preview.userSaveData.attributes.lastTimeEnergyRestored;
        }
        if (chooseData.preview.userSaveData.attributes.lastTimeRageRestored > activityDate) {
            activityDate = chooseData.preview.userSaveData.attributes.lastTimeRageRestored;
        }
        if (chooseData.preview.userSaveData.attributes.lastTimeRageUsed > activityDate) {
            activityDate = chooseData.preview.userSaveData.attributes.lastTimeRageUsed;
        }
        if (chooseData.preview.userSaveData.attributes.lastQuestUpdateDay > activityDate) {
            activityDate = chooseData.preview.userSaveData.attributes.lastQuestUpdateDay;
        }
        if (chooseData.preview.userSaveData.attributes.lastBackPackCheckTime > activityDate) {
            activityDate = chooseData.preview.userSaveData.attributes.lastBackPackCheckTime;
        }
        // NGUI colour tags: the row flagged as latest gets one colour, the others get another, and
        // "[-]" in the next line closes the tag after the date.
        var timeColor = isLatestTime ? "[99ff00]" : "[ff7700]";
        var descr = Localization.instance.Get("#account_merge_last_visit").Replace("%val%", timeColor + MyUtil.GetDateFormat(activityDate) + "[-]");
        warlordTime.text = descr;
    }

    // Use this for initialization
    void Start()
    {
        // Clicks go through OnChooseClick, which forwards whatever _chooseData holds at click
        // time, so InitProfile should run before the player can click.
        ButtonEventListener.AddFunctionToButton(chooseButton, OnChooseClick);
    }

    void OnChooseClick() {
        ChooseAccountWindow.instance.AccountChosen(_chooseData);
    }

    /// <summary>
    /// Each login type maps to the account type of the same name; any other value falls back to
    /// Local.
    /// </summary>
    public static AccountElement.AccountType AccountTypeFromLoginType(LoginHelper.LoginUtils.LoginType type) {
        switch (type) {
            case LoginHelper.LoginUtils.LoginType.Local:
                return AccountElement.AccountType.Local;
            case LoginHelper.LoginUtils.LoginType.GameCenter:
                return AccountElement.AccountType.GameCenter;
            case LoginHelper.LoginUtils.LoginType.Facebook:
                return AccountElement.AccountType.Facebook;
            default:
                return AccountElement.AccountType.Local;
        }
    }
}
