/*
 * Shows a popup saying a castle building cannot be upgraded yet and offers to finish its running
 * upgrade for gems. The static CastleWindow_NotEnough stores the tower and its upgrade controller
 * in static fields, fills the localized text, starts the speed-up countdown and swaps the castle
 * window for this one. The gem button spends gems, switches both upgrade views to collect, applies
 * the upgrade and reopens the castle window. Hide clears the static state, so onTimeEnded then
 * does nothing.
 */
using UnityEngine;

public class CastleNotEnoughOtherWindow : WindowScriptCore<CastleNotEnoughOtherWindow>
{
    private UILabel _Descr_TF;
    private UILabel Descr_TF
    {
        get
        {
            if (_Descr_TF == null)
            {
                // Child lookups are done once and cached; the lookup runs again only if the cached
                // reference compares equal to null.
                _Descr_TF = transform.Find("Descr_TF").GetComponent<UILabel>();
            }
            return _Descr_TF;
        }
    }

    private GameObject _HideButton;
    private GameObject HideButton
    {
        get
        {
            if (_HideButton == null)
            {
                _HideButton = transform.Find("CloseButton").gameObject;
            }
            return _HideButton;
        }
    }

    private UpgradeContainerController _UpgradeButton;
    private UpgradeContainerController UpgradeButton
    {
        get
        {
            if (_UpgradeButton == null)
            {
                _UpgradeButton = transform.Find("UpgradeContainer").GetComponent<UpgradeContainerController>();
            }
            return _UpgradeButton;
        }
    }

    private GameObject _BuildingUpgradeButton;
    private GameObject BuildingUpgradeButton
    {
        get
        {
            if (_BuildingUpgradeButton == null)
            {
                _BuildingUpgradeButton = transform.Find("UpgradeContainer/UpgradeButton").gameObject;
            }
            return _BuildingUpgradeButton;
        }
    }

    void Start()
    {
        // The handlers read the static fields, so they only make sense after
        // CastleWindow_NotEnough has run.
        ButtonEventListener.AddFunctionToButton(HideButton, onCloseClick);
        ButtonEventListener.AddFunctionToButton(BuildingUpgradeButton, onBuildingUpgradeButtonClick);
    }

    void onCloseClick()
    {
        MapManager.instance.UpdateLocationCollectState();
        Hide();
    }

    public override void Hide()
    {
        base.Hide();
        if (curTower != null)
        {
            curTower = null;
            mainUpgrade = null;
        }
    }

    void onBuildingUpgradeButtonClick()
    {
        CastleProgress progress = UserDataStorage.getCurrentTowerPartProgress(curTower.id);
        // The cost is the remaining seconds divided by castle_gem_equal_seconds, rounded to even:
        // 600 seconds left with a value of 60 costs 10 gems, and 2.5 rounds to 2.
        float gems = (float)System.Math.Round((progress.upgradeEnd - UserDataStorage.serverNowTime).TotalSeconds / Constants.castle_gem_equal_seconds);
        if (gems <= UserDataStorage.Gems)
        {
            UserDataStorage.Gems = UserDataStorage.Gems - gems;
            UserDataStorage.setUpgradeTimeToTower(curTower.id, -100);
            mainUpgrade.setCollect();
            CastleWindow.instance.buildingItem.setCollect();
            TowersListner.AplyUpgrade(curTower.id);
            // Hidden first (Hide clears curTower): the castle window does not open over this one
            int castleId = curTower.id;
            Hide();
            CastleWindow.OpenCastelWindow(castleId);
        }
        else
        {
            // The shortfall is truncated to an int: a cost of 10 with 7.5 gems held reports 2.
            NoMoneyWindow.ShowNoMoneyWindow(ResourceType.GEMS, (int)(gems - UserDataStorage.Gems));
        }
    }

    #region public Static
    
    /// <summary>
    /// Static fields shared with the instance handlers; set by CastleWindow_NotEnough and cleared
    /// by Hide.
    /// </summary>
    static CastleBuildinsData curTower;
    static UpgradeContainerController mainUpgrade;

    public static void CastleWindow_NotEnough(CastleBuildinsData setTower, UpgradeContainerController upgradeController)
    {
        curTower = setTower;
        mainUpgrade = upgradeController;
        // The keys come from the lowercased subtype and the next level, so a level 2 tower reads
        // "#castle_rom_level_3".
        string bname = Localization.instance.Get("#" + setTower.subType.ToString().ToLower() + "_name");
        string rom = Localization.instance.Get("#castle_rom_level_" + (setTower.level + 1));
        string descr = Localization.instance.Get("#castle_not_enought_other_descr").Replace("%val%", rom);
        descr = descr.Replace("%name%", bname);
        instance.Descr_TF.text = descr;
        // The countdown runs to the same end time as the upgrade view that opened this window.
        instance.UpgradeButton.setSpeedUp(mainUpgrade.endTime);
        WindowManager.HideWindow(CastleWindow.NAME);
        WindowManager.ShowWindow(CastleNotEnoughOtherWindow.NAME);
    }

    /// <summary>
    /// A null curTower means the window was already hidden, so nothing reopens; the id is copied
    /// before the hide so the reopen never needs curTower afterwards.
    /// </summary>
    public static void onTimeEnded()
    {
        if (curTower != null)
        {
            int castleId = curTower.id;
            WindowManager.HideWindow(CastleNotEnoughOtherWindow.NAME);
            CastleWindow.OpenCastelWindow(castleId);
        }
    }
    #endregion
}
