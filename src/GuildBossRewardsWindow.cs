/*
 * Shows the rewards of a completed guild boss raid as a centred row of items, adding a
 * contribution entry to the raid's completed rewards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GuildBossRewardsWindow : WindowScriptCore<GuildBossRewardsWindow>
{
    [SerializeField]
    private GameObject OkButton;

    [SerializeField]
    private UIPanel RewardsContainer;

    [SerializeField]
    private GuildBossRewardItem rewardPrefab;

    private const float REWARD_GAP = 150f;

    private List<GuildBossRewardItem> _RewardItems;

    private void Start()
    {
        ButtonEventListener.AddFunctionToButton(OkButton, OnOkButtonClick);
    }

    public static void ShowGuildBossRewardsWindow(GuildBossRaidDataStatic bossRaid)
    {
        // ConvertAll builds a new list, so adding the contribution entry leaves
        // bossRaid.completedRewards unchanged.
        List<LevelReward> rewards = bossRaid.completedRewards.ConvertAll(r => r); //copy
        int contribution = bossRaid.GetTotalContribution();
        rewards.Add(new LevelReward(LevelReward.RewardType.CONTRIBUTION, contribution));

        instance.InitRewards(rewards);

        // The contribution item also receives the minimum and maximum contributions.
        var contribRew = instance._RewardItems.Find(rew => rew.levReward.Type == LevelReward.RewardType.CONTRIBUTION);
        if (contribRew != null)
        {
            int blue = bossRaid.GetMinContribution();
            int red = bossRaid.GetMaxContribution();
            contribRew.SetCountStr(blue, red);
        }

        WindowManager.ShowWindow(NAME, null, false, false, false);
    }

    private void OnOkButtonClick()
    {
        WindowManager.HideWindow(NAME);
    }

    private void InitRewards(List<LevelReward> rewards)
    {
        // Destroys the previous show's items before building new ones.
        if (_RewardItems != null)
        {
            foreach (var item in _RewardItems)
            {
                Destroy(item.gameObject);
            }
        }

        _RewardItems = new List<GuildBossRewardItem>();

        int rewardsCount = rewards.Count - 1;
        for (int i = 0; i < rewards.Count; i++)
        {
            // Centres the row on zero at REWARD_GAP spacing; for 3 rewards rewardsCount is 2 and x
            // is (2i−2)*75, giving −150, 0 and 150.
            var pos = new Vector3((2 * i - rewardsCount) * REWARD_GAP/2, 0f, 0f);
            var item = Instantiate(rewardPrefab);
            item.transform.parent = RewardsContainer.transform;
            item.transform.localPosition = pos;
            item.Init(rewards[i]);

            _RewardItems.Add(item);
        }
    }
}
