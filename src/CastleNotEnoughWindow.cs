/*
 * Shows a popup in one of two modes when something in the castle cannot be upgraded yet. In skill
 * mode it shows the skill item, sets extraSkillItem on that skill's controller, and the upgrade
 * button forwards to that controller's onUpgradeClick. In building mode it offers to finish the
 * tower's running upgrade for gems, like the other not-enough window. setBuildingState makes one
 * of the two child panels active and hides the other. Each entry point fills its own static
 * fields, and Hide clears both groups.
 */
using UnityEngine;

public class CastleNotEnoughWindow : WindowScriptCore<CastleNotEnoughWindow>
{
    private SkillItemController _itemController;
    private SkillItemController itemController
    {
        get
        {
            if (_itemController == null)
            {
                _itemController = transform.Find("Object_1").GetComponent<SkillItemController>();
            }
            return _itemController;
        }
    }

    private BuildingItemController _buildingContainer;
    private BuildingItemController buildingContainer
    {
        get
        {
            if (_buildingContainer == null)
            {
                _buildingContainer = transform.Find("Upgrade").GetComponent<BuildingItemController>();
            }
            return _buildingContainer;
        }
    }
    

    private GameObject _HideButton;
    private GameObject HideButton
    {
        get
        {
            if (_HideButton == null)
            {
                _HideButton = transform.Find("TopRight/CloseButton").gameObject;
            }
            return _HideButton;
        }
    }

    private GameObject _UpgradeButton;
    private GameObject UpgradeButton
    {
        get
        {
            if (_UpgradeButton == null)
            {
                _UpgradeButton = transform.Find("Object_1/UpgradeContainer/UpgradeButton").gameObject;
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
                _BuildingUpgradeButton = transform.Find("Upgrade/UpgradeContainer/UpgradeButton").gameObject;
            }
            return _BuildingUpgradeButton;
        }
    }

    void Start()
    {
        ButtonEventListener.AddFunctionToButton(HideButton, onCloseClick);
        ButtonEventListener.AddFunctionToButton(UpgradeButton, onUpgradeButtonClick);
        ButtonEventListener.AddFunctionToButton(BuildingUpgradeButton, onBuildingUpgradeButtonClick);
    }

    void onCloseClick()
    {
        MapManager.instance.UpdateLocationCollectState();
        Hide();
    }

    void onUpgradeButtonClick()
    {
        // Only meaningful in skill mode, where mainControll has been set by the one-argument entry
        // point.
        mainControll.onUpgradeClick();
        Hide();
    }

    public override void Hide()
    {
        base.Hide();
        if (mainControll != null)
        {
            // The flag is reset before the reference is dropped, so the skill controller is not
            // left marked after the window closes.
            mainControll.extraSkillItem = false;
            mainControll = null;
        }
        if (curTower != null)
        {
            curTower = null;
            mainUpgrade = null;
        }
    }

    void onBuildingUpgradeButtonClick()
    {
        CastleProgress progress = UserDataStorage.getCurrentTowerPartProgress(curTower.id);
        // Clamped at zero: if upgradeEnd has already passed, say by 30 seconds, the rounded cost
        // would be negative; Max makes it 0, so the purchase goes through without ever raising the
        // gem count.
        float gems = Mathf.Max(0f, (float)System.Math.Round((progress.upgradeEnd - UserDataStorage.serverNowTime).TotalSeconds / Constants.castle_gem_equal_seconds));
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
            // The shortfall is truncated: a cost of 10 with 7.5 gems reports 2.
            NoMoneyWindow.ShowNoMoneyWindow(ResourceType.GEMS, (int)(gems - UserDataStorage.Gems));
        }
    }

    #region public Static
    
    /// <summary>
    /// mainControll is set in skill mode, and curTower with mainUpgrade in building mode; Hide
    /// nulls them all.
    /// </summary>
    static SkillItemController mainControll;
    static CastleBuildinsData curTower;
    static UpgradeContainerController mainUpgrade;

    public static void CastleWindow_NotEnough(SkillItemController curItem)
    {   
        // The panels are switched before the skill panel is filled, so the building panel is
        // already inactive.
        instance.setBuildingState(false);
        mainControll = curItem;
        mainControll.extraSkillItem = true;
        instance.itemController.setCurrentState(curItem.curBuilding, curItem.id);      
        WindowManager.HideWindow(CastleWindow.NAME);
        WindowManager.ShowWindow(CastleNotEnoughWindow.NAME);
    }
    public static void CastleWindow_NotEnough(CastleBuildinsData setTower, UpgradeContainerController upgradeController)
    {
        instance.setBuildingState(true);
        curTower = setTower;
        mainUpgrade = upgradeController;
        // Runs after curTower is assigned because setCurrentBuilding reads it.
        instance.setCurrentBuilding();
        WindowManager.HideWindow(CastleWindow.NAME);
        WindowManager.ShowWindow(CastleNotEnoughWindow.NAME);
    }
    #endregion

    public void setCurrentBuilding()
    {
        buildingContainer.setCurrentState(curTower, false);
    }

    public void setBuildingState(bool state)
    {
        // The two panels are always set to opposite active states, so exactly one shows.
        itemController.gameObject.SetActive(!state);
        buildingContainer.gameObject.SetActive(state);
    }
}
