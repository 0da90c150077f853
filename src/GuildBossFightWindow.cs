using System;
using UnityEngine;

/// <summary>
/// The guild's active raid boss: its health, the player's damage and when the next fight is
/// allowed; fight starts the boss level, rating opens the raid rating.
/// </summary>
public class GuildBossFightWindow : WindowScriptCore<GuildBossFightWindow>
{
    GuildBossRaidData raid;

    UILabel Label(string path) { return transform.Find(path).GetComponent<UILabel>(); }

    void Start()
    {
        ButtonEventListener.AddFunctionToButton(transform.Find("FightButton").gameObject, OnFightClick);
        ButtonEventListener.AddFunctionToButton(transform.Find("RatingButton").gameObject, delegate
        {
            BossRaidRatingWindow.ShowBossRaidRatingWindow(BossRaidRatingWindow.State.ACTIVE_RAID);
        });
        ButtonEventListener.AddFunctionToButton(transform.Find("CloseButton").gameObject, delegate { WindowManager.HideWindow(NAME); });
    }

    public static void ShowGuildBossFightWindow()
    {
        instance.raid = JalviRo.AllGuildInfo.GetActiveBossRaid(false);
        ShowPrevGuildBossFightWindow();
    }

    /// <summary>
    /// Shows the window again with the raid it showed last.
    /// </summary>
    public static void ShowPrevGuildBossFightWindow()
    {
        if (instance.raid == null)
            return;
        WindowManager.ShowWindow(NAME);
        instance.transform.Find("Boss").GetComponent<Monster>().Data = instance.raid.bossMonster;
        instance.Label("Hp_TF").text = Mathf.Max(0, instance.raid.bossHp).ToString();
        instance.Label("Damage_TF").text = instance.raid.damage.ToString();
    }

    TimeSpan TimeToNextFight()
    {
        return raid.lastFoughtDate + raid.staticData.fightInterval - UserDataStorage.serverNowTime;
    }

    void Update()
    {
        if (raid == null)
            return;
        TimeSpan left = TimeToNextFight();
        Label("Timer_TF").text = left.TotalSeconds > 0 ? MyUtil.GetShortTimeFormat(left) : string.Empty;
    }

    void OnFightClick()
    {
        if (raid == null || raid.IsWon || TimeToNextFight().TotalSeconds > 0)
            return;
        WindowManager.HideWindow(NAME);
        MapManager.StartBattleOnLevel(raid.staticData.level);
    }
}
