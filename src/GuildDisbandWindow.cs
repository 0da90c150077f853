/*
 * Shows the name of a disbanded guild, with monster movement paused until Hide. Both OK and the
 * fade confirm: any open wait window is closed, a guild update wait is shown, the map leaves the
 * guild sector if it is there, and this window hides.
 */
using UnityEngine;
using static Common;


public class GuildDisbandWindow : WindowScriptCore<GuildDisbandWindow>
{
    [SerializeField] private UILabel Title_TF;
    [SerializeField] private UILabel Descr_TF;
    [SerializeField] private UILabel GuildName_TF;
    [SerializeField] private GameObject OkButton;
    [SerializeField] private GameObject Fade;

    void Start()
    {
        ButtonEventListener.AddFunctionToButton(OkButton, OnOkClick);
        ButtonEventListener.AddFunctionToButton(Fade, OnOkClick);
    }

    public static void ShowGuildDisbandWindow()
    {
        // The OK button is registered as an exception with ButtonListener before the window shows;
        // monster movement stays off until Hide turns it back on.
        ButtonListener.AddExceptionButton(instance.OkButton);
        MoveMonstersController.SetMoveEnabled(false);
        instance.GuildName_TF.text = UserDataStorage.achievements.GuildName;
        WindowManager.ShowWindow(NAME);
    }

    private void OnOkClick()
    {
        if (WaitForResultWindow.IsInstantiatedAndShown())
        {
            WaitForResultWindow.HideWaitForResultWindow();
        }
        GuildWaitWindow.ShowWaitingForUpdateGuild();
        if (MapManager.instance.MapNowAtSectorType == SectorTypeEnum.GuildSector)
        {
            MapManager.ShowMapSector(SectorTypeEnum.Sector);
        }
        WindowManager.HideWindow(NAME);
    }

    public override void Hide()
    {
        base.Hide();
        MoveMonstersController.SetMoveEnabled(true);
    }
}
