/*
 * Shows the guild boss raid result by activating and animating either the victory or defeat
 * container; their OK callback hides the window, which then runs the caller's hide callback once.
 */
using UnityEngine;

public class GuildBossEndWindow : WindowScriptCore<GuildBossEndWindow>
{
    [SerializeField]
    private VictoryAnimationContainer victoryContainer;
    [SerializeField]
    private DefeatAnimationContainer defeatContainer;

    private Common.VoidDelegate _OnHided;


    public static void ShowGuildBossEndWindow(GuildBossRaidData raidData, Common.VoidDelegate OnHided)
    {
        Debug.Log("ShowGuildBossEndWindow");
        WindowManager.ShowWindow(NAME);
        // Stored on the shared instance, so a second call before hiding replaces the earlier
        // callback.
        instance._OnHided = OnHided;
        instance.Init(raidData);
    }

    private void Init(GuildBossRaidData raidData)
    {
        // Exactly one container is active, chosen by IsWon.
        victoryContainer.gameObject.SetActive(raidData.IsWon);
        defeatContainer.gameObject.SetActive(!raidData.IsWon);
        if (raidData.IsWon)
        {
            victoryContainer.ShowAnimate(raidData, OnOkClicked);
        }
        else
        {
            defeatContainer.ShowAnimate(raidData, OnOkClicked);
        }
    }

    private void OnOkClicked()
    {
        WindowManager.HideWindow(NAME);
    }
    public override void Hide()
    {
        base.Hide();
        if (_OnHided != null)
        {
            _OnHided();
            // Cleared after the call so a later Hide does not fire it again.
            _OnHided = null;
        }
    }
}
