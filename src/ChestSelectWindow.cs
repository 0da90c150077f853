using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A lucky chest: the player picks one of its closed chests and gets one of its rewards at
/// random (chosenReward, given at once).
/// </summary>
public class ChestSelectWindow : WindowScriptCore<ChestSelectWindow>
{
    const int CHESTS_COUNT = 3;

    public LevelReward chosenReward { get; private set; }
    LuckyChestData chest;
    Common.VoidDelegate onChosen;

    void Start()
    {
        for (int i = 1; i <= CHESTS_COUNT; i++)
            ButtonEventListener.AddFunctionToButton(transform.Find("Chest_" + i).gameObject, OnChestClick);
    }

    public static void ShowSelection(LuckyChestData data, Common.VoidDelegate on_chosen)
    {
        instance.chest = data;
        instance.onChosen = on_chosen;
        instance.chosenReward = null;
        WindowManager.ShowWindow(NAME);
    }

    void OnChestClick()
    {
        if (chest == null)
            return;
        List<LevelReward> rewards = chest.rewards;
        chosenReward = rewards[Random.Range(0, rewards.Count)];
        chest = null;
        UserDataStorage.ApplyLevelReward(chosenReward);
        WindowManager.HideWindow(NAME);
        if (onChosen != null)
            onChosen();
    }
}
