using System.Collections.Generic;

/// <summary>
/// The inbox of rewards sent to the player, each with its accept button; closes by itself when
/// the last one is accepted.
/// </summary>
public class RewardsWindow : WindowScriptCore<RewardsWindow>
{
    RewardsController Rewards { get { return transform.Find("Rewards").GetComponent<RewardsController>(); } }

    void Start()
    {
        ButtonEventListener.AddFunctionToButton(transform.Find("CloseButton").gameObject, Close);
    }

    public void ShowRewardsWindow(List<RemoteRewardData> rewards)
    {
        WindowManager.ShowWindow(NAME);
        Rewards.InitRewards(rewards);
    }

    public void RemoveElement(RemoteRewardItem element)
    {
        Rewards.RemoveElement(element);
        if (Rewards.RemoteRewardCount() == 0)
            Close();
    }

    /// <summary>
    /// The taken rewards are committed and confirmed to the server as the inbox closes.
    /// </summary>
    void Close()
    {
        UserDataStorage.CheckForAcceptedRewardsAndCommit();
        WindowManager.HideWindow(NAME);
        WindowScriptCore<MapWindow>.instance.InitButtons();
    }
}
