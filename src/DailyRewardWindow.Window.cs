using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The daily reward calendar: the week of the reward's day, days before it checked. The pending
/// reward is taken once with the take button; the next one is only shown with the time left.
/// </summary>
public class DailyRewardWindow : WindowScriptCore<DailyRewardWindow>
{
    const int DAYS_SHOWN = 7;
    public static readonly Color SELECTED_TEXT = Color.white;
    public static readonly Color UNSELECTED_TEXT = Color.grey;

    RemoteRewardData curReward;

    GameObject TakeButton { get { return transform.Find("TakeButton").gameObject; } }
    GameObject CloseButton { get { return transform.Find("CloseButton").gameObject; } }
    UILabel Timer_TF { get { return transform.Find("Timer_TF").GetComponent<UILabel>(); } }

    void Start()
    {
        ButtonEventListener.AddFunctionToButton(TakeButton, OnTakeClick);
        ButtonEventListener.AddFunctionToButton(CloseButton, delegate { WindowManager.HideWindow(NAME); });
    }

    /// <summary>
    /// next false: the pending reward, to be taken; next true: the day after the last taken one.
    /// </summary>
    public void ShowDailyReward(bool next)
    {
        curReward = next ? null : UserDataStorage.GetCurrentDailyReward();
        int day = next ? UserDataStorage.LastGotDailyBonus % DayRewardDataHelper.dayRewards.Count + 1 : curReward.count_days;
        WindowManager.ShowWindow(NAME);
        TakeButton.SetActive(curReward != null);
        Timer_TF.enabled = next;
        if (next)
            Timer_TF.text = WindowScriptCore<MapWindow>.instance.GetToNewDailyText();
        int weekStart = (day - 1) / DAYS_SHOWN * DAYS_SHOWN;
        for (int i = 1; i <= DAYS_SHOWN; i++)
        {
            DailyRewardStaticData data = DayRewardDataHelper.dayRewards.Find(x => x.day == weekStart + i);
            Transform tile = transform.Find("Days/Day_" + i);
            tile.gameObject.SetActive(data != null);
            if (data != null)
                tile.GetComponent<DayRewardDayElement>().InitReward(data, data.day < day, data.day == day);
        }
    }

    public void ShowNextDailyReward()
    {
        ShowDailyReward(true);
    }

    void OnTakeClick()
    {
        if (curReward == null)
            return;
        if (curReward.reward == null)
            curReward.reward = DayRewardDataHelper.dayRewards.Find(x => x.day == curReward.count_days).reward.Clone();
        UserDataStorage.ApplyDailyReward(curReward);
        curReward = null;
        TakeButton.SetActive(false);
        WindowManager.HideWindow(NAME);
    }
}
