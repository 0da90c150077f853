/*
 * Runs the castle window, which shows one tower part of a castle and switches between three
 * layouts by building type: the main tower's strip of upgrade cells, a skill tower's strip of
 * research slots, or a mine's resource panel. OpenCastelWindow loads the castle's parts into
 * currentTowerParts and picks towerToShow. setNewState then refreshes the right list, the header
 * and the left upgrade panel, in that order. Clicks on the upgrade button go through
 * onUpgradeClick, which pays costs with tryToPayResourses, starts, speeds up or collects upgrades,
 * and saves castle data. Almost every method reads the shared towerToShow, so it must be set
 * before any of them runs.
 */
using System;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;


/// <summary>
/// The static helpers further down reach the open window through the inherited instance, so they
/// work only while the window exists.
/// </summary>
public class CastleWindow : WindowScriptCore<CastleWindow>
{
    private GameObject _CloseButton;   //кнопка закрытия окна
    /// <summary>
    /// Each lazy getter runs Transform.Find once and caches the result. If the path is missing,
    /// Find returns null and reading .gameObject or GetComponent on it throws.
    /// </summary>
    private GameObject CloseButton
    {
        get { if (_CloseButton == null) { _CloseButton = transform.Find("Top/TopRight/CloseButton").gameObject; } return _CloseButton; }
    }
    private GameObject _BackButton;   //кнопка обратно, для перехода с ветки на центральную башню (главную)
    private GameObject BackButton
    {
        get { if (_BackButton == null) { _BackButton = transform.Find("Top/TopLeft/BackButton").gameObject; } return _BackButton; }
    }
    private static GameObject _CastleResearchItem;   //префаб ячейки исследования
    private static GameObject CastleResearchItem
    {
        // Static cache shared by every window. If Resources.Load finds nothing, the field stays
        // null and the load is tried again on the next access.
        get { if (_CastleResearchItem == null) { _CastleResearchItem = (GameObject)Resources.Load("Prefabs/CastleResearchItem"); } return _CastleResearchItem; }
    }
    private static GameObject _CastleBuildItem = null;   //префаб появляющейся ячейки apgrade

    private static GameObject CastleBuildItem
    {
        // Prefab for the cells that updateMainController places on the main tower strip.
        get { if (_CastleBuildItem == null) { _CastleBuildItem = (GameObject)Resources.Load("Prefabs/CastleBuildingItem"); } return _CastleBuildItem; }
    }
    /// <summary>
    /// Starts empty. updateSkillController replaces it when the slot count changes, and the cell
    /// ids in it are the slot numbers 1..n.
    /// </summary>
    private List<SkillItemController> itemController = new List<SkillItemController>();   //список с контроллерами ячеек исследования
    /// <summary>
    /// Null until updateMainController first builds the cells. Its count is compared with
    /// canUpgradeBuildings to decide whether to rebuild.
    /// </summary>
    private List<BuildingItemController> buildItemController; //список с контроллерами ячеек апгрейда на главной башне

    private UILabel _TopTitle;       //лейбл с текущим названием башни
    private UILabel TopTitle
    {
        get { if (_TopTitle == null) { _TopTitle = transform.Find("Top/Center/Title/Label").GetComponent<UILabel>(); } return _TopTitle; }
    }

    private UISprite _Building_Sprite;   //изображение для левой части окна  
    private UISprite Building_Sprite
    {
        // The tower picture on the left. OnUpdateTowerToShow fades its alpha and swaps its sprite.
        get { if (_Building_Sprite == null) { _Building_Sprite = transform.Find("Center/UpgradePart/Build_Container/build").GetComponent<UISprite>(); } return _Building_Sprite; }
    }

    private bool _loadPictureInited;        //инициализирована ли загрузка картинки для window
    private LoadFromAtlasChangeable _loadPicture;   //компонент для загрузки картинки для window
    /// <summary>
    /// The flag makes GetComponent run only once, even when it returns null. Callers must therefore
    /// check the result for null, as onSpriteChanged does.
    /// </summary>
    private LoadFromAtlasChangeable loadPicture
    {
        get
        {
            if (_loadPicture == null && !_loadPictureInited)
            {
                _loadPicture = Building_Sprite.GetComponent<LoadFromAtlasChangeable>();
                _loadPictureInited = true;
            }
            return _loadPicture;
        }
    }
    private UILabel _Level_TF;         //лейбл с текстом текущего уровня башни
    private UILabel Level_TF
    {
        get { if (_Level_TF == null) { _Level_TF = transform.Find("Center/UpgradePart/Build_Container/Level_TF").GetComponent<UILabel>(); } return _Level_TF; }
    }
    private static GameObject _CLOUD_Effect_Castle;   //префаб эффекта всплытия изображения башни 

    public static GameObject CLOUD_Effect_Castle
    {
        // Cloud effect that OnUpdateTowerToShow creates over the picture when the shown tower
        // changes outside the start state.
        get { if (_CLOUD_Effect_Castle == null) { _CLOUD_Effect_Castle = (GameObject)Resources.Load("Prefabs/Effects/CLOUD_Effect_Castle"); } return _CLOUD_Effect_Castle; }
    }

    private GameObject _UpgradeButton; //кнопка вызова контроллера апгрейдов башен (слева внизу)
    private GameObject UpgradeButton
    {
        // Searched under upgradeController's transform, so this access also triggers that
        // controller's lookup.
        get { if (_UpgradeButton == null) { _UpgradeButton = upgradeController.transform.Find("UpgradeButton").gameObject; } return _UpgradeButton; }
    }


    private GameObject _MainTowerContainer;      //контейнер с контроллером главной башни
    private GameObject MainTowerContainer
    {
        get { if (_MainTowerContainer == null) { _MainTowerContainer = transform.Find("Center/UpgradePart/MainCastle_Container").gameObject; } return _MainTowerContainer; }
    }
    private GameObject _SkillTowerContainer;     //контейнер с ветками улучшений
    private GameObject SkillTowerContainer
    {
        get { if (_SkillTowerContainer == null) { _SkillTowerContainer = transform.Find("Center/Research_Container").gameObject; } return _SkillTowerContainer; }
    }
    private GameObject _UpgradePart;         //контейнер с контроллером для левой части окна (где на башне кнопка "Улучшить башню")
    private GameObject UpgradePart
    {
        get { if (_UpgradePart == null) { _UpgradePart = transform.Find("Center/UpgradePart").gameObject; } return _UpgradePart; }
    }

    private GameObject _ResearchItems;          //контейнер с котроллером ячеек исследования
    private GameObject ResearchItems
    {
        get { if (_ResearchItems == null) { _ResearchItems = transform.Find("Center/Research_Container/ResearchItems").gameObject; } return _ResearchItems; }
    }

    private GameObject _UpgradeItems;          //контейнер с контроллером ячеек апгрейда главной башни
    private GameObject UpgradeItems
    {
        get { if (_UpgradeItems == null) { _UpgradeItems = transform.Find("Center/Research_Container/UpgradeItems").gameObject; } return _UpgradeItems; }
    }

    private BuildingItemController _buildingItem;         //контроллер с котроллером ячейки центральной башни
    public BuildingItemController buildingItem
    {
        // The cell for the tower itself. MoveToSummonItem(0) scrolls to its position.
        get { if (_buildingItem == null) { _buildingItem = SkillTowerContainer.transform.Find("Upgrade").GetComponent<BuildingItemController>(); } return _buildingItem; }
    }
    private CastleCollectEffectController _EffectsShow;
    public CastleCollectEffectController EffectsShow
    {
        // Looked up at the path "CollcetEffect" exactly as written. OpenCastelWindow hides it on
        // open.
        get { if (_EffectsShow == null) { _EffectsShow = transform.Find("CollcetEffect").GetComponent<CastleCollectEffectController>(); } return _EffectsShow; }
    }
    private GameObject _ResourceTowerContainer; //контейнер с контроллером апгрейда башни шахты
    private GameObject ResourceTowerContainer
    {
        get { if (_ResourceTowerContainer == null) { _ResourceTowerContainer = transform.Find("Center/UpgradePart/Mine_Container").gameObject; } return _ResourceTowerContainer; }
    }
    private UpgradeContainerController _upgradeController; //контроллер апгрейда башен
    public UpgradeContainerController upgradeController
    {
        get { if (_upgradeController == null) { _upgradeController = transform.Find("Center/UpgradePart/UpgradeContainer").GetComponent<UpgradeContainerController>(); } return _upgradeController; }
    }
    private ResourceTowerController _resourceController; //коретроллер апгрейда башни добычи ресурсов
    private ResourceTowerController resourceController
    {
        // Lives on the same object as ResourceTowerContainer and fills the mine's current and next
        // production.
        get { if (_resourceController == null) { _resourceController = transform.Find("Center/UpgradePart/Mine_Container").GetComponent<ResourceTowerController>(); } return _resourceController; }
    }
    private MainTowerController _mainController; //контроллер апгрейда главной башни
    private MainTowerController mainController
    {
        get { if (_mainController == null) { _mainController = transform.Find("Center/UpgradePart/MainCastle_Container").GetComponent<MainTowerController>(); } return _mainController; }
    }

    /// <summary>
    /// The tower part on display. castleId falls back when it is null, but the other members read
    /// it without a check.
    /// </summary>
    private CastleBuildinsData towerToShow; //текущая параметры жданий башни

    /// <summary>
    /// setResearchPlaces sets this to the highest slot number. updateMainController later
    /// overwrites it with the count of upgrade cells.
    /// </summary>
    private int researchPlaces = 0;           //количество ячеек исследования на данный момент
    /// <summary>
    /// Count of UpgradeBuildingsAtMain after updateCanBuildItems filters it. It drives how many
    /// main-strip cells exist.
    /// </summary>
    private int canUpgradeBuildings = 0;   //количество доступных для строительства ветвей

    /// <summary>
    /// All parts of the opened castle. OpenCastelWindow and getAnyResearchingItem set it, and
    /// getSloatArrays and setResearchPlaces need it to be non-null.
    /// </summary>
    private List<CastleBuildinsData> currentTowerParts; //список здания башни

    /// <summary>
    /// Data for the main strip's cells, in the same order as buildItemController.
    /// </summary>
    private List<CastleBuildinsData> UpgradeBuildingsAtMain = new List<CastleBuildinsData>();

    private List<CastleBuildinsData> getSloatArrays(int sloat_numb)
    {
        // Returns every part whose researchPlace list holds this slot number, or an empty list if
        // none does. For example, with parts having places [1,3] and [2], slot 3 yields only the
        // first part.
        return currentTowerParts.FindAll((x) => x.researchPlace.Contains(sloat_numb));
    }

    private void setResearchPlaces()
    {
        // Uses the highest slot number, not the number of slots. Places {1,2,5} give 5, so a gap
        // still gets cells.
        researchPlaces = 0;
        foreach (CastleBuildinsData curBuilding in currentTowerParts)
        {
            foreach (int place in curBuilding.researchPlace)
            {
                if (place > researchPlaces)
                {
                    researchPlaces = place;
                }
            }
        }

        // Resizes the drag area to the strip. The collider is 400 units wide per column, with room
        // for at least four columns.
        BoxCollider curCollider = SkillTowerContainer.transform.Find("DragObject").GetComponent<BoxCollider>();
        // Worked example: researchPlaces 5 gives wid 6, size.x 2400 and center.x 1000, so the
        // collider spans local x -200 to 2200. With 0 places it falls back to width 1600, spanning
        // -200 to 1400.
        int wid = Mathf.Max(researchPlaces + 1, 4);
        curCollider.size = new Vector2(wid * 400, curCollider.size.y);
        curCollider.center = new Vector2(curCollider.size.x / 2 - 200f, curCollider.center.y);
    }

    public int castleId
    {
        get
        {
            // Gives 1 when no tower part is shown yet.
            int ret = 1;
            if (towerToShow != null)
            {
                ret = towerToShow.id;
            }

            return ret;
        }
    }

    private void onCloseClick()
    {
        // Hiding, turning off the top panel depth and showing the map happen only after the
        // one-second fade finishes.
        Common.VoidDelegate onTweenChangeSizeEnd = () =>
        {
            Hide();
            TopPanel.instance.depthEnabled(false);
            MapManager.instance.UpdateLocationCollectState();
            WindowManager.ShowWindow(MapWindow.NAME, null, true, false, false, string.Empty);
        };
        WindowManager.instance.TweenWindowChangeFadeWithDelegate(onTweenChangeSizeEnd, 1f);
    }

    private void onBackClick()
    {
        // Returns from the upgrade panel to the scrolling strip. This is the reverse of
        // switchToResearchUpgrade and leaves the research and upgrade cell containers unchanged.
        MainTowerContainer.SetActive(false);
        ResourceTowerContainer.SetActive(false);
        SkillTowerContainer.SetActive(true);
        UpgradePart.SetActive(false);
        BackButton.SetActive(false);
    }

    /// <summary>
    /// Show resets this to false each time the window opens.
    /// </summary>
    public static bool needToShowEffect = false;

    public override void Hide()
    {
        base.Hide();
        // Also hides the last cloud effect that OnUpdateTowerToShow created, if there is one.
        if (buildEffect != null)
        {
            buildEffect.SetActive(false);
        }
    }

    public void switchToResearchUpgrade()
    {
        // Opens the left upgrade panel for the current part: the mine panel for RESOURCE parts,
        // the main-tower panel for every other type.
        MainTowerContainer.SetActive(towerToShow.type == CastleBuildinsData.buildingType.RESOURCE ? false : true);
        ResourceTowerContainer.SetActive(towerToShow.type == CastleBuildinsData.buildingType.RESOURCE ? true : false);
        SkillTowerContainer.SetActive(false);
        UpgradePart.SetActive(true);
        BackButton.SetActive(true);
    }

    private void setWindowState(CastleBuildinsData.buildingType buildType)
    {
        // MAIN shows the strip with upgrade cells and hides the tower cell. SKILL shows the
        // research slots plus the tower cell. RESOURCE shows only the mine panel and leaves the
        // cell containers as they were.
        switch (buildType)
        {
            case CastleBuildinsData.buildingType.MAIN:
                MainTowerContainer.SetActive(false);
                SkillTowerContainer.SetActive(true);
                ResourceTowerContainer.SetActive(false);
                buildingItem.gameObject.SetActive(false);
                UpgradePart.SetActive(false);
                UpgradeItems.SetActive(true);
                ResearchItems.SetActive(false);
                break;
            case CastleBuildinsData.buildingType.RESOURCE:
                MainTowerContainer.SetActive(false);
                SkillTowerContainer.SetActive(false);
                ResourceTowerContainer.SetActive(true);
                UpgradePart.SetActive(true);
                break;
            case CastleBuildinsData.buildingType.SKILL:
                MainTowerContainer.SetActive(false);
                SkillTowerContainer.SetActive(true);
                ResourceTowerContainer.SetActive(false);
                buildingItem.gameObject.SetActive(true);
                UpgradePart.SetActive(false);
                UpgradeItems.SetActive(false);
                ResearchItems.SetActive(true);
                break;
            case CastleBuildinsData.buildingType.NONE:
                // NONE only logs, so the previous layout stays on screen.
                Debug.Log("smth wrong! CastleBuildinsData.buildingType.NONE!");
                break;
        }
    }

    public int getCurrentBuildingId()
    {
        // Unlike castleId, this has no fallback and throws if no tower part is set.
        return towerToShow.id;
    }

    public override void Show()
    {
        needToShowEffect = false;
        base.Show();
        // onCloseClick turns this depth mode off again.
        TopPanel.instance.depthEnabled(true);
    }

    public override void Resize()
    {
        base.Resize();
        // Keeps the clip centre and sets its size to the world width and height, so the visible
        // strip always fills the screen.
        Vector4 oldRange = SkillTowerContainer.GetComponent<UIPanel>().clipRange;
        SkillTowerContainer.GetComponent<UIPanel>().clipRange = new Vector4(oldRange.x, oldRange.y, Initializer.instance.GetWorldWidth(), Initializer.instance.GetWorldHeight());
    }

    public static void OpenCastelWindow(int castleId)
    {
        // Does nothing if this window or either shortage window is already up. Repeated taps
        // therefore cannot reinitialise an open window.
        if (IsInstantiatedAndShown() || CastleNotEnoughOtherWindow.IsInstantiatedAndShown() || CastleNotEnoughWindow.IsInstantiatedAndShown())
        {
            return;
        }
        else
        {
            //открыли окно
            WindowManager.ShowWindow(NAME, null, false, false, false, string.Empty);
            // These steps run in order: the parts must be loaded before setResearchPlaces and
            // before currentTowerParts[0] is read. An empty part list makes that index throw.
            instance.BackButton.SetActive(false);
            instance.EffectsShow.gameObject.SetActive(false);
            instance.currentTowerParts = CastleBuildingsHelper.getCurrentTowerByCastleId(castleId);
            instance.setResearchPlaces();
            // The part shown is the player's stored current part for the subTypeId of the castle's
            // first part.
            instance.towerToShow = CastleBuildingsHelper.getCurrentTowerPartByCastleId(UserDataStorage.getCurrentTowerPart(instance.currentTowerParts[0].subTypeId));
            // Start state: no cloud effect, and the research cells are rebuilt if their count
            // changed.
            instance.setNewState(true);
            instance.setWindowState(instance.towerToShow.type);
        }
    }

    //задаем новые параметры для контроллера
    public void setNewTowerToUpgrade(CastleBuildinsData curBuilding)
    {
        // Everything below reads towerToShow, so it is assigned first.
        towerToShow = curBuilding;

        //обновляем правую часть - список возможных улучшений
        CastleBuildinsData nextCastleTower = CastleBuildingsHelper.getNextCastleId(towerToShow.id);
        // No next level means the tower is at its maximum, so every entry on the right is shown
        // locked.
        if (nextCastleTower != null)
        {
            List<string> researchUnlock = new List<string>();
            foreach (int boostId in nextCastleTower.researchUnlock)
            {

                BoostersData curBooster = BoostersDataHelper.GetBoosterById(boostId);

                if (curBooster != null)
                {
                    // Fills the localized description of each booster that the next level unlocks.
                    // For example, boostCount 5 turns %count% into "5".
                    string descr = Localization.instance.Get("#boost_descr_" + curBooster.boosterId).Replace("%type%", Localization.instance.Get("#boost_" + curBooster.currentType.ToString().ToLower()));
                    descr = descr.Replace("%count%", curBooster.boostCount + string.Empty);
                    descr = descr.Replace("%param%", curBooster.GetParamDescrByType());
                    researchUnlock.Add(descr);
                }
            }


            // If no booster id resolved, the list stays empty and the right side is shown locked.
            if (researchUnlock != null && researchUnlock.Count != 0)
            {
                mainController.setResearchTower(researchUnlock, nextCastleTower.level);
            }
            else
            {
                mainController.setAllLocked();
            }

        }
        else
        {
            mainController.setAllLocked();
        }

        //обновляем левую часть - параметры жданий апгрейда
        setLeftPart();

        //обновляем лейблы с параметрами башни - её уровень, тип и прочие
        OnUpdateTowerToShow(true);

        //проверяем - если какая либо из башней может иметь эффект производства ресурса в секунду - обновляем параметры
        if (towerToShow.type == CastleBuildinsData.buildingType.RESOURCE)
        {
            // Only mine parts need their production numbers refreshed here.
            updateResourceController();
        }
        
        // The layout switch runs last, after all panels hold the new part's data.
        MainTowerContainer.SetActive(towerToShow.type == CastleBuildinsData.buildingType.RESOURCE ? false : true);
        ResourceTowerContainer.SetActive(towerToShow.type == CastleBuildinsData.buildingType.RESOURCE ? true : false);
    }

    //двигаемся к определенному элементу
    public void MoveToSummonItem(int id)
    {
        // Id 0 means the tower cell. Any other id is a research slot number, matching the
        // SkillItemController ids set in updateSkillController.
        float xpos = 0;
        if (id == 0)
        {
            xpos = buildingItem.transform.localPosition.x;
        }
        else
        {
            if (itemController.Find((obj) => obj.id == id) == null)
            {
                // An id with no matching cell leaves the strip where it is.
                return;
            }
            xpos = itemController.Find((obj) => obj.id == id).transform.localPosition.x;
        }

        // Adds the container's own offset. For example, a cell at 640 in a container at -320 gives
        // 320, and moving by -320 brings the cell to the panel origin.
        float min_xPos = xpos + SkillTowerContainer.transform.localPosition.x;

        SkillTowerContainer.GetComponent<UIDraggablePanel>().MoveRelative(new Vector3(-min_xPos, 0, 0));
        // A press followed by a release runs the panel's own release handling after the jump.
        SkillTowerContainer.GetComponent<UIDraggablePanel>().Press(true);
        SkillTowerContainer.GetComponent<UIDraggablePanel>().Press(false);
    }

    public void setNewState(bool setStartState = false)
    {
        // The order is right list, then header, then left panel. The start flag is true only when
        // the window opens.
        rightPartUpdate(setStartState);
        OnUpdateTowerToShow(setStartState);
        setLeftPart();
    }

    private void setLeftPart()
    {
        //узнаем существует ли данная башня у игрока - если нет - засылаем 
        CastleProgress curTowerPartToCheck = UserDataStorage.getCurrentTowerPartProgress(towerToShow.id);
        // Every shown part gets a progress record. A missing one is created from the part's
        // subTypeId, id, level and researchUnlock count.
        if (curTowerPartToCheck == null)
        {
            curTowerPartToCheck = new CastleProgress(towerToShow.subTypeId, towerToShow.id, towerToShow.level, towerToShow.researchUnlock.Count);
            UserDataStorage.addTowerProgress(curTowerPartToCheck);
        }

        CastleBuildinsData nextCastleBuildingsData = CastleBuildingsHelper.getNextCastleId(towerToShow.id);

        //если таковой не имеется - башня уже улучшена до максимально возможного
        if (nextCastleBuildingsData == null)
        {
            // With no next level, the button only shows the mastered text.
            upgradeController.setLocked(Localization.instance.Get("#tower_is_mastered"));
        }
        else
        {
            string towerRom = Localization.instance.Get("#castle_rom_level_" + nextCastleBuildingsData.level);
            string cur_title = Localization.instance.Get("#tower_with_level").Replace("%name%", Localization.instance.Get("#" + nextCastleBuildingsData.subType.ToString().ToLower() + "_name")).Replace("%val%", towerRom);
            // The title and sprite describe the next level, not the current one.
            upgradeController.setCurrentState(true, onUpgradeClick, cur_title, nextCastleBuildingsData.sprite);

            //если башня существует - проверяем состояние контроллера - если не производится улучшение - даем возможность улучшить
            if (curTowerPartToCheck.upgradeEnd.Ticks == 0)
            {

                //если уровень доступен для строительства 
                if (UserDataStorage.Level >= nextCastleBuildingsData.unlockUpgradeRank)
                {
                    //если эта башня привязана к улучшению любой другой башни - проверяем, улучшена ли хотя бы до определенного уровня
                    CastleProgress isContainerBuilded = UserDataStorage.getCurrentTowerPartProgress(nextCastleBuildingsData.unlockUpgradeBuilding);
                    // A prerequisite id of 0 means there is none. Otherwise only the existence of
                    // a progress record for that building is checked.
                    bool isBuilded = nextCastleBuildingsData.unlockUpgradeBuilding == 0 || isContainerBuilded != null;
                    if (isBuilded)
                    {
                        upgradeController.setUpgrade(towerToShow);
                    }
                    else
                    {
                        // The lock text names the required building and its level in roman form.
                        CastleBuildinsData needCheckContiner = CastleBuildingsHelper.getCurrentTowerPartByCastleId(nextCastleBuildingsData.unlockUpgradeBuilding);
                        string key_name = Localization.instance.Get("#" + needCheckContiner.subType.ToString().ToLower() + "_name");
                        string val_name = Localization.instance.Get("#castle_rom_level_" + needCheckContiner.level);
                        upgradeController.setLocked(Localization.instance.Get("#castle_need_upgrade_to_upgrade").Replace("%val%", val_name).Replace("%name%", key_name));
                    }
                }
                else
                {
                    // The lock text shows the rank the player needs.
                    upgradeController.setLocked(Localization.instance.Get("#castle_need_rank_to_upgrade").Replace("%val%", nextCastleBuildingsData.unlockUpgradeRank.ToString()));
                }
            }
            else
            {
                //иначе - предлагаем забрать или ускорить
                TimeSpan curEndTime = curTowerPartToCheck.upgradeEnd - UserDataStorage.serverNowTime;
                // Truncates to whole seconds. For example, 90.4 s left gives 90 and the speed-up
                // state, while 0.9 s left gives 0 and the collect state.
                int curTS = (int)curEndTime.TotalSeconds;
                if (curTS > 0)
                {
                    upgradeController.setSpeedUp(curTS);
                    // While an upgrade runs, each refresh also opens the speed-up window for this
                    // part.
                    CastleNotEnoughWindow.CastleWindow_NotEnough(towerToShow, upgradeController);
                }
                else
                {
                    upgradeController.setCollect();
                }
            }
        }
    }

    private void onUpgradeClick()
    {
        // The branch depends on the state setLeftPart last put the controller in.
        switch (upgradeController.curState)
        {
            case UpgradeContainerController.upgradeStates.UPGRADE:

                CastleBuildinsData nextCastleBuildingsData = CastleBuildingsHelper.getNextCastleId(towerToShow.id);

                if (nextCastleBuildingsData == null)
                {
                    // Max level reached: the controller is locked with the mastered text.
                    instance.upgradeController.setLocked(Localization.instance.Get("#tower_is_mastered"));
                }
                else
                {
                    // The callback keeps the part from click time for its stored time and listener
                    // entry. Its last line reads towerToShow when it runs.
                    CastleBuildinsData curTower = towerToShow;

                    Common.VoidDelegate onGoodEndUpgrade = () =>
                    {
                        // After payment, the upgrade time is stored, the end time is registered
                        // with TowersListner, and the controller switches to the speed-up
                        // countdown.
                        UserDataStorage.setUpgradeTimeToTower(curTower.id, curTower.upgradeTime);
                        TowersListner.addNewUpgrade(curTower.id, UserDataStorage.serverNowTime.AddSeconds(curTower.upgradeTime));
                        upgradeController.setSpeedUp(curTower.upgradeTime);
                        CastleNotEnoughWindow.CastleWindow_NotEnough(towerToShow, upgradeController);

                    };

                    //проверяем, нет ли где-то ещё апрейдящегося здания
                    SkillItemController researchingItem = getAnyResearchingItem();
                    if (researchingItem == null)
                    {

                        int curUpgr = TowersListner.getCurrentUpgradedItem();
                        // -1 means no other tower part is upgrading, so the cost can be paid now.
                        if (curUpgr == -1)
                        {
                            tryToPayResourses(towerToShow.upgradeCost, onGoodEndUpgrade);
                        }
                        else
                        {
                            CastleBuildinsData curUpgradingBuilding = CastleBuildingsHelper.getCurrentTowerPartByCastleId(curUpgr);
                            // A controller flagged isFake carries only the other building's end
                            // time, rounded to whole seconds, into CastleNotEnoughOtherWindow.
                            UpgradeContainerController curContorllerToShow = new UpgradeContainerController();
                            curContorllerToShow.isFake = true;
                            CastleProgress curCastleProgress = UserDataStorage.getCurrentTowerPartProgress(curUpgr);
                            TimeSpan curEndTime = curCastleProgress.upgradeEnd - UserDataStorage.serverNowTime;
                            curContorllerToShow.endTime = UserDataStorage.serverNowTime.AddSeconds((int)curEndTime.TotalSeconds);
                            CastleNotEnoughOtherWindow.CastleWindow_NotEnough(curUpgradingBuilding, curContorllerToShow);
                        }
                    }
                    else
                    {
                        // A research running in a slot blocks the tower upgrade, and that research
                        // is shown instead.
                        CastleNotEnoughWindow.CastleWindow_NotEnough(researchingItem);
                    }
                }
                break;
            case UpgradeContainerController.upgradeStates.COLLECLT:
                // true marks the call as a collect, so setNewState does not use the start state.
                ShowNextUpgradeLevel(true);
                break;
            case UpgradeContainerController.upgradeStates.SPEEDUP:
                CastleNotEnoughWindow.CastleWindow_NotEnough(towerToShow, upgradeController);
                break;
        }

        // Runs after the switch for every state, saving only the castle fields.
        UserDataStorage.SaveCurrentUserData(UserData.GetFieldsForPartialCommit(PartialCommitType.Castle), false, false);
    }

    public void ShowNextUpgradeLevel(bool fromCollect = false)
    {
        // Marks the current level as upgraded before moving on.
        UserDataStorage.setUpgradedToTower(towerToShow.id);
        //забираем стройтайм и записываем его как забранный
        CastleBuildinsData nextCastle = CastleBuildingsHelper.getNextCastleId(towerToShow.id);
        if (nextCastle != null)
        {
            // Advances to the next level and gives it a fresh progress record. At max level,
            // towerToShow stays the same.
            towerToShow = nextCastle;
            CastleProgress towerPartToCheck = new CastleProgress(towerToShow.subTypeId, towerToShow.id, towerToShow.level, towerToShow.researchUnlock.Count);
            UserDataStorage.addTowerProgress(towerPartToCheck);
        }

        // From a collect this passes false, so the cloud effect plays if the sprite changed.
        setNewState(!fromCollect);
    }


    private void OnUpdateTowerToShow(bool setStartState)
    {


        // Length of each half of the fade: out to 0, then back to 1.
        float HEADER_TWEEN_TIME = 0.5f;
        string towerRom = Localization.instance.Get("#castle_rom_level_" + towerToShow.level);
        // Level 0 shows no roman numeral in the title.
        if (towerToShow.level == 0)
        {
            //второй уровень по факту, но не отражается
            towerRom = string.Empty;
        }
        // Title is the tower name with its roman level.
        TopTitle.text = Localization.instance.Get("#tower_with_level").Replace("%name%", Localization.instance.Get("#" + towerToShow.subType.ToString().ToLower() + "_name")).Replace("%val%", towerRom);


        // Reads towerToShow when it runs, so after a fade it uses the part set at that moment. It
        // also clears the level label.
        Common.VoidDelegate onSpriteChanged = () => {
            if (loadPicture != null)
            {
                loadPicture.setPictureName(towerToShow.sprite);
            }
            Level_TF.text = string.Empty;
        };

        // Runs when the fade-out ends: swaps the sprite, then fades back in.
        TweenDelegate.TweenCallback onTweenEnd = () => {


            onSpriteChanged();
            HOTween.To(Building_Sprite, HEADER_TWEEN_TIME, new TweenParms().Prop("alpha", 1).Ease(EaseType.EaseInCubic));
        };

        string curEdittingSprite = Building_Sprite.spriteName;
        //если текущая ветка отличается от той, на которую меняют - меняем
        if (!setStartState && curEdittingSprite != towerToShow.sprite)
        {
            //пускаем эффект
            buildEffect = GameObject.Instantiate(CLOUD_Effect_Castle) as GameObject;
            buildEffect.transform.parent = Building_Sprite.transform.parent;
            // Placed at the picture's x and half its scale above its y, at z -5.
            buildEffect.transform.localPosition = new Vector3(Building_Sprite.transform.localPosition.x, Building_Sprite.transform.localPosition.y + Building_Sprite.transform.localScale.y / 2, -5);

            HOTween.To(Building_Sprite, HEADER_TWEEN_TIME, new TweenParms().Prop("alpha", 0).Ease(EaseType.EaseInCubic).OnComplete(onTweenEnd));
        }
        else
        {
            onSpriteChanged();
        }
    }

    /// <summary>
    /// The last cloud effect created. Hide deactivates it.
    /// </summary>
    private GameObject buildEffect;

    private void Start()
    {
        // Binds the three buttons once, when the component starts.
        ButtonEventListener.AddFunctionToButton(CloseButton, onCloseClick);
        ButtonEventListener.AddFunctionToButton(BackButton, onBackClick);
        ButtonEventListener.AddFunctionToButton(UpgradeButton, onUpgradeClick);
    }

    public void rightPartUpdate(bool setStartState = true)
    {
        // Fills the right side for the shown part's type. NONE only logs.
        switch (towerToShow.type)
        {
            case CastleBuildinsData.buildingType.MAIN:
                updateMainController(setStartState);
                break;
            case CastleBuildinsData.buildingType.RESOURCE:
                updateResourceController();
                break;
            case CastleBuildinsData.buildingType.SKILL:
                updateSkillController(setStartState);
                break;
            case CastleBuildinsData.buildingType.NONE:
                Debug.Log("smth wrong! CastleBuildinsData.buildingType.NONE!");
                break;
        }
    }

    private void updateCanBuildItems()
    {
        // Lists the building ids that can be upgraded from the main tower.
        List<int> canUpdate = UserDataStorage.getBuildingsToUpgradeAtMaine();

        // Reuses the list when it exists, so nothing from an earlier call is kept.
        if (UpgradeBuildingsAtMain == null)
        {
            UpgradeBuildingsAtMain = new List<CastleBuildinsData>();
        }
        else
        {
            UpgradeBuildingsAtMain.Clear();
        }

        foreach (int curBuildId in canUpdate)
        {
            CastleBuildinsData curBuilding = CastleBuildingsHelper.getCurrentTowerPartByCastleId(curBuildId);
            // Skips ids that have no data and the evolution tower subtype.
            if (curBuilding != null && curBuilding.subType != CastleBuildinsData.buildingSubType.EVOLUTION_TOWER)
            {
                UpgradeBuildingsAtMain.Add(curBuilding);
            }
        }

        canUpgradeBuildings = UpgradeBuildingsAtMain.Count;
    }
    //обновить главную башню - выставить возможные апгрейды
    private void updateMainController(bool setStartState)
    {
        //узнаем существует ли данная башня у игрока - если нет - засылаем 
        CastleProgress curDataToCheck = UserDataStorage.getCurrentTowerPartProgress(towerToShow.id);
        // Same progress-record guard as in setLeftPart.
        if (curDataToCheck == null)
        {
            curDataToCheck = new CastleProgress(towerToShow.subTypeId, towerToShow.id, towerToShow.level, towerToShow.researchUnlock.Count);
            UserDataStorage.addTowerProgress(curDataToCheck);
        }

        //перемещаемся к башне
        MoveToSummonItem(0);
        //обновление списка башен, которые можно улучшить
        updateCanBuildItems();

        //обновление параметров исследований
        if (buildItemController == null || buildItemController.Count != canUpgradeBuildings)
        {
            //закидываем точки в список для улучшений
            if (buildItemController != null)
            {
                foreach (BuildingItemController buildItemer in buildItemController)
                {
                    GameObject.Destroy(buildItemer.gameObject);
                }
            }
            buildItemController = new List<BuildingItemController>();
            int cur_widthOffSet = 0;
            // A single cell is shifted right by 170 so it sits level in the strip.
            if (canUpgradeBuildings == 1)
            {
                //корректировка, чтобы общий размер контейнеров был достаточным чтобы дотянуть контейнер до края, но так как размер контейнера больше нужного,
                //то добавляем смещение, чтобы было ровно смотря по одному свойству
                cur_widthOffSet = 170;
            }

            for (int i = 0; i < canUpgradeBuildings; i++)
            {
                GameObject newObjec = GameObject.Instantiate(CastleBuildItem) as GameObject;
                newObjec.transform.parent = UpgradeItems.transform;
                //умножаем на 320, так как по сути таков размер каждой ячейки (их ширина, меньше той что все пять, поелику прочие пять - невидимая прослойка
                newObjec.transform.localPosition = new Vector3(i * 320 + cur_widthOffSet, -60, 0);
                BuildingItemController curItemToController = newObjec.GetComponent<BuildingItemController>();
                // Every new cell starts as not current. The fill loop below marks the one for the
                // shown part.
                curItemToController.isNotCurrent = true;
                buildItemController.Add(curItemToController);
            }
        }


        //заполняем необходимыми значениями
        for (int i = 0; i < canUpgradeBuildings; i++)
        {
            //проверяем - такой ли id у текущей башни?
            if (towerToShow.subTypeId == UpgradeBuildingsAtMain[i].subTypeId)
            {
                buildItemController[i].isNotCurrent = false;
            }

            //выставляем..
            buildItemController[i].setCurrentState(UpgradeBuildingsAtMain[i], !setStartState);
        }

        //изменяем счетчик возможно изменилось количество доступных для страйки зданий
        researchPlaces = buildItemController.Count;
        BoxCollider curCollider = SkillTowerContainer.transform.Find("DragObject").GetComponent<BoxCollider>();
        int wid = Mathf.Max(researchPlaces + 1, 4);
        curCollider.size = new Vector2(wid * 400, curCollider.size.y);
        curCollider.center = new Vector2(curCollider.size.x / 2 - 200f, curCollider.center.y);

        // Fills the right side with what the next level unlocks.
        mainCastleUpdateState(towerToShow.id);
    }

    public void mainCastleUpdateState(int id)
    {
        //обновляем правую часть - список возможных улучшений
        CastleBuildinsData nextCastleTower = CastleBuildingsHelper.getNextCastleId(id);
        if (nextCastleTower != null)
        {
            // The right side lists the parts that the next level unlocks, together with that
            // level.
            List<CastleBuildinsData> researchUnlock = CastleBuildingsHelper.getWhatUnlockThisTowerPart(nextCastleTower.id);
            if (researchUnlock != null && researchUnlock.Count != 0)
            {
                mainController.setMainTower(researchUnlock, nextCastleTower.level);
            }
            else
            {
                //здесь запускается при выходе из башни ветки на главную. 
                mainController.setAllLocked();
            }
        }
        else
        {
            // Max level or nothing to unlock: the right side shows all locked.
            mainController.setAllLocked();
        }
    }

    private void updateResourceController()
    {
        CastleBuildinsData nextCastleBuildingsData = CastleBuildingsHelper.getNextCastleId(towerToShow.id);
        bool hasNextLevel = nextCastleBuildingsData != null;

        // The first researchUnlock entry is used as the booster for this mine, so the list must
        // have at least one item.
        BoostersData curRes = BoostersDataHelper.GetBoosterById(towerToShow.researchUnlock[0]);
        // An unknown booster shows count 0 and sprite "none".
        int curCount = curRes == null ? 0 : (int)curRes.boostCount;
        string curSprite = curRes == null ? "none" : curRes.boosterSprite;


        resourceController.setCurrentLevel(towerToShow.level, curSprite, curCount, hasNextLevel);
        // The next-level column is filled only when a next level exists.
        if (hasNextLevel)
        {
            curRes = BoostersDataHelper.GetBoosterById(nextCastleBuildingsData.researchUnlock[0]);
            curCount = curRes == null ? 0 : (int)curRes.boostCount;
            curSprite = curRes == null ? "none" : curRes.boosterSprite;

            resourceController.setNextLevel(curSprite, curCount);
        }
    }

    private CastleBuildinsData getCurrentAchiveToshow(List<CastleBuildinsData> currentList, int position)
    {
        CastleBuildinsData curAchieve = null;
        // Start level of 100: only parts below level 100 can be picked.
        int level = 100;

        foreach (CastleBuildinsData curBuildingData in currentList)
        {
            // Index of the slot within this part's places. It is found because getSloatArrays only
            // returns parts that contain the slot.
            int checkPlace = curBuildingData.researchPlace.IndexOf(position);
            CastleProgress curProgress = UserDataStorage.getCurrentTowerPartProgress(curBuildingData.id);

            if (curBuildingData.level < level)
            {
                // Picks the lowest-level part not yet researched in this slot, and a part without
                // a progress record counts as not researched. For example, with level 1 researched
                // and level 2 not, it returns level 2. Ties keep the first part found.
                if (curProgress == null || !curProgress.ResearchProgress.isResearched[checkPlace])
                {
                    curAchieve = curBuildingData;
                    level = curAchieve.level;
                }
            }
        }

        // Null means every part for the slot is researched.
        return curAchieve;
    }

    private void updateSkillController(bool setStartState, bool fromMaineCastle = false)
    {
        // Called with true from getAnyResearchingItem, which must not scroll or refresh the tower
        // cell.
        if (!fromMaineCastle)
        {
            MoveToSummonItem(0);
            buildingItem.setCurrentState(towerToShow, !setStartState);
        }
        //обновление параметров исследований
        if (setStartState)
        {
            // Cells are rebuilt only at the start state and only if their count differs from
            // researchPlaces.
            if (itemController == null || itemController.Count != researchPlaces)
            {
                //закидываем точки в список для улучшений
                if (itemController != null)
                {
                    foreach (SkillItemController itemCotroller in itemController)
                    {
                        GameObject.Destroy(itemCotroller.gameObject);
                    }
                }
                itemController = new List<SkillItemController>();
                for (int i = 0; i < researchPlaces; i++)
                {
                    GameObject newObjec = GameObject.Instantiate(CastleResearchItem) as GameObject;
                    newObjec.transform.parent = ResearchItems.transform;
                    //умножаем на 320, так как по сути таков размер каждой ячейки (их ширина, меньше той что все пять, поелику прочие пять - невидимая прослойка
                    newObjec.transform.localPosition = new Vector3(i * 320, -60, 0);
                    SkillItemController curItemToController = newObjec.GetComponent<SkillItemController>();
                    curItemToController.id = i + 1;
                    itemController.Add(curItemToController);
                }
            }
        }

        //заполняем необходимыми значениями
        for (int i = 0; i < itemController.Count; i++)
        {
            // Slot numbers are 1-based: cell i shows slot i + 1.
            CastleBuildinsData curItemOnposition = getCurrentAchiveToshow(getSloatArrays(i + 1), i + 1);
            if (curItemOnposition != null)
            {
                itemController[i].setCurrentState(curItemOnposition, -1);
                itemController[i].gameObject.SetActive(true);
            }
            else
            {
                // Fully researched slots are shown finished instead of showing a part.
                itemController[i].setFullResearced();
            }
        }

        //обновляем правую часть - список возможных улучшений
        CastleBuildinsData nextCastleTower = CastleBuildingsHelper.getNextCastleId(towerToShow.id);
        // Fills the right side the same way setNewTowerToUpgrade does: booster descriptions for
        // the next level, or locked.
        if (nextCastleTower != null)
        {
            List<string> researchUnlock = new List<string>();
            foreach (int boostId in nextCastleTower.researchUnlock)
            {

                BoostersData curBooster = BoostersDataHelper.GetBoosterById(boostId);

                if (curBooster != null)
                {
                    string descr = Localization.instance.Get("#boost_descr_" + curBooster.boosterId).Replace("%type%", Localization.instance.Get("#boost_" + curBooster.currentType.ToString().ToLower()));
                    descr = descr.Replace("%count%", curBooster.boostCount + string.Empty);
                    descr = descr.Replace("%param%", curBooster.GetParamDescrByType());
                    researchUnlock.Add(descr);
                }
            }


            if (researchUnlock != null && researchUnlock.Count != 0)
            {
                mainController.setResearchTower(researchUnlock, nextCastleTower.level);
            }
            else
            {
                mainController.setAllLocked();
            }

        }
        else
        {
            mainController.setAllLocked();
        }
    }

    public void updateSkillPlace(int place_number)
    {
        // Refreshes one slot. place_number must be an existing cell id from 1 to the cell count,
        // or the Find result is null.
        CastleBuildinsData curItemOnposition = getCurrentAchiveToshow(getSloatArrays(place_number), place_number);
        if (curItemOnposition != null)
        {
            itemController.Find((x) => x.id == place_number).setCurrentState(curItemOnposition, -1);
            itemController.Find((x) => x.id == place_number).gameObject.SetActive(true);

        }
        else
        {
            itemController.Find((x) => x.id == place_number).setFullResearced();
        }
    }

    //проверяем счета игрока и если необходимо достаточно - вычитаем - если нет показываем окно с миссом
    public static void tryToPayResourses(List<LevelReward> curCost, Common.VoidDelegate OnGoodEnd)
    {
        // Collects only the shortfalls. For example, a cost of 500 gold with 320 held adds a gold
        // entry of 180.
        List<LevelReward> curCounts = new List<LevelReward>();

        //проверяем - достаточно ли средств для отдачи
        foreach (LevelReward curCostRes in curCost)
        {


            // Only the five listed resource types are checked. Cost entries of other types never
            // block payment.
            switch (curCostRes.Type)
            {
                case LevelReward.RewardType.GOLD:
                    if (curCostRes.quantity > UserDataStorage.Gold)
                    {
                        curCounts.Add(new LevelReward(curCostRes.Type, (int)(curCostRes.quantity - UserDataStorage.Gold)));
                    }
                    break;
                case LevelReward.RewardType.WOOD:
                    if (curCostRes.quantity > UserDataStorage.Wood)
                    {
                        curCounts.Add(new LevelReward(curCostRes.Type, (int)(curCostRes.quantity - UserDataStorage.Wood)));
                    }
                    break;
                case LevelReward.RewardType.STONE:
                    if (curCostRes.quantity > UserDataStorage.Stones)
                    {
                        curCounts.Add(new LevelReward(curCostRes.Type, (int)(curCostRes.quantity - UserDataStorage.Stones)));
                    }
                    break;
                case LevelReward.RewardType.GLORY:
                    if (curCostRes.quantity > UserDataStorage.Glory)
                    {
                        curCounts.Add(new LevelReward(curCostRes.Type, (int)(curCostRes.quantity - UserDataStorage.Glory)));
                    }
                    break;
                case LevelReward.RewardType.GEMS:
                    if (curCostRes.quantity > UserDataStorage.Gems)
                    {
                        curCounts.Add(new LevelReward(curCostRes.Type, (int)(curCostRes.quantity - UserDataStorage.Gems)));
                    }
                    break;

            }


        }

        // Deducts the full cost, not the shortfall, then runs the caller's callback.
        Common.VoidDelegate onGoodEndSpendCost = () =>
        {
            SpacialRewardsConverted(curCost);
            OnGoodEnd();
        };


        if (curCounts.Count == 0)
        {
            // With no shortfall, payment and the callback run at once.
            onGoodEndSpendCost();
        }
        else
        {
            // Otherwise NoMoneyWindow gets the shortfalls and the same deduct-then-continue
            // callback.
            NoMoneyWindow.ShowNoMoneyWindowWithALotOfResourses(curCounts, onGoodEndSpendCost);
        }

    }

    //отдаем деньги - вычитаем или добавляем стоимость
    public static void SpacialRewardsConverted(List<LevelReward> curCost, bool isPlus = false)
    {
        // -1 deducts the cost, and isPlus flips the sign to add it.
        int sign = -1;
        if (isPlus)
        {
            sign = 1;
        }

        foreach (LevelReward curCostRes in curCost)
        {
            switch (curCostRes.Type)
            {
                case LevelReward.RewardType.GOLD:
                    UserDataStorage.Gold = UserDataStorage.Gold + sign * curCostRes.quantity;
                    break;
                case LevelReward.RewardType.WOOD:
                    UserDataStorage.Wood = UserDataStorage.Wood + sign * curCostRes.quantity;
                    break;
                case LevelReward.RewardType.STONE:
                    UserDataStorage.Stones = UserDataStorage.Stones + sign * curCostRes.quantity;
                    break;
                case LevelReward.RewardType.GLORY:
                    UserDataStorage.Glory = UserDataStorage.Glory + sign * curCostRes.quantity;
                    break;
                case LevelReward.RewardType.GEMS:
                    // The signed amount is also reported. For example, a cost of 30 gems sends -30
                    // with the GEMS_MINE reason.
                    var gemsCount = sign * curCostRes.quantity;
                    UserDataStorage.Gems = UserDataStorage.Gems + gemsCount;
                    //stat send
                    JalviRo.changeGemsAddNew(GemsCommitReasons.GEMS_MINE, string.Empty, string.Empty, gemsCount.ToString(), string.Empty);
                    break;
            }
        }
    }

    public static SkillItemController getCurrentResearchingItem(int curId)
    {
        SkillItemController ret = null;
        // Returns the first slot in speed-up state whose id differs from curId, or null if there
        // is none.
        foreach (SkillItemController item in instance.itemController)
        {
            if (item.UpgradeContainer.curState == UpgradeContainerController.upgradeStates.SPEEDUP && curId != item.id)
            {
                ret = item;
                break;
            }
        }

        return ret;
    }

    public static SkillItemController getAnyResearchingItem()
    {
        SkillItemController ret = null;

        // Reloads the parts and the research cells before searching. This also happens for parts
        // that are not SKILL.
        instance.currentTowerParts = CastleBuildingsHelper.getCurrentTowerByCastleId(instance.towerToShow.id);
        instance.setResearchPlaces();
        instance.updateSkillController(true, true);

        // Only skill parts have running research, so other types return null.
        if (instance.towerToShow.type == CastleBuildinsData.buildingType.SKILL)
        {
            foreach (SkillItemController item in instance.itemController)
            {
                if (item.UpgradeContainer.curState == UpgradeContainerController.upgradeStates.SPEEDUP)
                {
                    ret = item;
                    break;
                }
            }
        }

        return ret;
    }


    public static string getTimeString(TimeSpan curTS)
    {
        string towerCostString = string.Empty;
        string towerCostHint = string.Empty;

        // Picks the template by the largest non-zero unit, adding the next unit only if it is
        // non-zero. For example, 1 day, 0 hours and 20 minutes uses the days-only text, so the
        // minutes are dropped.
        if (curTS.Days != 0)
        {
            if (curTS.Hours != 0)
            {
                towerCostHint = Localization.instance.Get("#castle_build_time_days_hours");
            }
            else
            {
                towerCostHint = Localization.instance.Get("#castle_build_time_days");
            }
        }
        else if (curTS.Hours != 0)
        {
            if (curTS.Minutes != 0)
            {
                towerCostHint = Localization.instance.Get("#castle_build_time_hours_minutes");
            }
            else
            {
                towerCostHint = Localization.instance.Get("#castle_build_time_hours");
            }
        }
        else if (curTS.Minutes != 0)
        {
            towerCostHint = Localization.instance.Get("#castle_build_time_minutes");
        }
        else
        {
            // Under one minute there are no numbers to show.
            towerCostHint = Localization.instance.Get("#castle_build_less_than_minute");
        }
        towerCostString = Localization.instance.Get(towerCostHint);
        // Fills the placeholders in the resulting text. For example, 2 h 5 m gives hours 2 and
        // minutes 5. Seconds are never shown.
        towerCostString = towerCostString.Replace("%days%", curTS.Days + string.Empty);
        towerCostString = towerCostString.Replace("%hours%", curTS.Hours + string.Empty);
        towerCostString = towerCostString.Replace("%minutes%", curTS.Minutes + string.Empty);

        return towerCostString;
    }
}
