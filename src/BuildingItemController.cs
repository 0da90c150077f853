/*
 * Drives one castle building card: its icon, title and upgrade time, plus an upgrade container
 * showing the building as locked, upgradable, upgrading, ready to collect or mastered.
 * setCurrentState stores the building data and refreshes everything through setNewState, which
 * reads the saved tower progress and the next building in the chain to choose the container state.
 * onUpgradeClick routes a click by that state to the CastleWindow, to the not-enough window or to
 * ShowNextUpgradeLevel. ShowNextUpgradeLevel marks the current upgrade done, moves curBuilding to
 * the next building data, records its progress and refreshes the card. Child objects are found by
 * path on first use and cached.
 */
using System;
using UnityEngine;
using Holoville.HOTween;

public class BuildingItemController : MonoBehaviourExt
{
    /// <summary>
    /// Icon alpha used whenever the next upgrade is locked.
    /// </summary>
    private const float SetAlpha = 0.5f;

    private UISprite _ItemsIcon;
    private UISprite ItemsIcon
    {
        get
        {
            if (_ItemsIcon == null)
                _ItemsIcon = transform.Find("FrameContainer/pic").GetComponent<UISprite>();
            return _ItemsIcon;
        }
    }

    /// <summary>
    /// With this flag, a missing LoadFromAtlasChangeable component is looked up only once, and the
    /// getter keeps returning null after that.
    /// </summary>
    private bool _loadPictureInited = false;
    private LoadFromAtlasChangeable _loadPicture;
    private LoadFromAtlasChangeable loadPicture
    {
        get
        {
            if (_loadPicture == null && !_loadPictureInited)
            {
                _loadPicture = ItemsIcon.GetComponent<LoadFromAtlasChangeable>();
                _loadPictureInited = true;
            }
            return _loadPicture;
        }
    }


    private UISprite _LockIcon;
    private UISprite LockIcon
    {
        get
        {
            if (_LockIcon == null)
                _LockIcon = transform.Find("FrameContainer/lock").GetComponent<UISprite>();
            return _LockIcon;
        }
    }

    private GameObject _UpgradeButton;
    private GameObject UpgradeButton
    {
        get
        {
            if (_UpgradeButton == null)
                _UpgradeButton = transform.Find("UpgradeContainer/UpgradeButton").gameObject;
            return _UpgradeButton;
        }
    }

    private UILabel _ResearchDescr;
    private UILabel ResearchDescr
    {
        get
        {
            if (_ResearchDescr == null)
                _ResearchDescr = transform.Find("Label_1").GetComponent<UILabel>();
            return _ResearchDescr;
        }
    }

    private UILabel _timeToDo;
    private bool tryToInizialize = false;
    private UILabel timeToDo
    {
        get
        {
            if (_timeToDo == null || tryToInizialize == false)
            {
                _timeToDo = transform.Find("FrameContainer/time/Label").GetComponent<UILabel>();
                tryToInizialize = true;
            }
            return _timeToDo;
        }
    }

    private GameObject _timeContainer;
    /// <summary>
    /// As with loadPicture, a missing "FrameContainer/time" child is searched for once and yields
    /// null afterwards.
    /// </summary>
    private bool tryToInizializeTime = false;
    private GameObject timeContainer
    {
        get
        {
            if (_timeContainer == null && !tryToInizializeTime)
            {
                Transform timeCont = transform.Find("FrameContainer/time");
                if (timeCont != null)
                    _timeContainer = timeCont.gameObject;
                tryToInizializeTime = true;
            }
            return _timeContainer;
        }
    }


    private TimerContainerController _timeController;
    public TimerContainerController timeController
    {
        get
        {
            if (_timeController == null)
                _timeController = transform.Find("TimerContainer").GetComponent<TimerContainerController>();
            return _timeController;
        }
    }

    private UpgradeContainerController _UpgradeContainer;
    public UpgradeContainerController UpgradeContainer
    {
        get
        {
            if (_UpgradeContainer == null)
                _UpgradeContainer = transform.Find("UpgradeContainer").GetComponent<UpgradeContainerController>();
            return _UpgradeContainer;
        }
    }


    public CastleBuildinsData curBuilding;

    // Для того, чтобы видеть следующее улучшение, не обновляя цель
    public bool isNotCurrent;

    /// <summary>
    /// Это апгрейд всех последующих зданий. Того грейда, когауи в данный момент не существует.
    /// </summary>
    public bool fakeUpgrade = false;

    public void setCurrentState(CastleBuildinsData towerToShow, bool fromCollect = false)
    {
        curBuilding = towerToShow;

        // Set before setNewState, so the container already has the flag when its state methods
        // run.
        UpgradeContainer.isFake = !isNotCurrent;
        setNewState(fromCollect);
    }

    private void Start()
    {
        // Cards marked fakeUpgrade get no listener on the upgrade button, but setNewState still
        // passes onUpgradeClick to the container.
        if (!fakeUpgrade)
            ButtonEventListener.AddFunctionToButton(UpgradeButton, onUpgradeClick);
    }

    public void onUpgradeClick()
    {
        switch (UpgradeContainer.curState)
        {
            case UpgradeContainerController.upgradeStates.UPGRADE:
                {
                    // The window gets this building as its new upgrade target only for a
                    // non-current card or the main castle tower. The main castle tower also
                    // updates the main castle state before the switch.
                    if (isNotCurrent || curBuilding.type == CastleBuildingType.towerCastle)
                        WindowScriptCore<CastleWindow>.instance.setNewTowerToUpgrade(curBuilding);

                    if (curBuilding.type == CastleBuildingType.towerCastle)
                        WindowScriptCore<CastleWindow>.instance.mainCastleUpdateState(curBuilding.id);


                    WindowScriptCore<CastleWindow>.instance.switchToResearchUpgrade();
                }
                break;
            case UpgradeContainerController.upgradeStates.COLLECLT:
                {
                    // A current card lets the window advance the level, while a non-current card
                    // calls its own ShowNextUpgradeLevel.
                    if (!isNotCurrent)
                        WindowScriptCore<CastleWindow>.instance.ShowNextUpgradeLevel();
                    else
                         ShowNextUpgradeLevel();
                }
                break;
            case UpgradeContainerController.upgradeStates.SPEEDUP:
                {
                    CastleNotEnoughWindow.CastleWindow_NotEnough(curBuilding, UpgradeContainer); break;
                }
        }

    }

    /// <summary>
    /// Показываем, что улучшение получилось, и меняем данные на будущие.
    /// </summary>
    public void ShowNextUpgradeLevel(bool fromCollect = false)
    {
        // Marks the current building as upgraded before moving on. When there is no next building,
        // curBuilding stays unchanged and the refresh shows the mastered state.
        UserDataStorage.setUpgradedToTower(curBuilding.id);

        CastleBuildinsData nextData = CastleBuildingsHelper.getNextCastleId(curBuilding.id);
        if (nextData != null)
        {
            curBuilding = nextData;
           CastleProgress progress = new CastleProgress(curBuilding.subTypeId, curBuilding.id, curBuilding.level, curBuilding.researchUnlock.Count);
            UserDataStorage.addTowerProgress(progress);
        }

        // The flag is inverted. A plain call with the default false refreshes with the cloud
        // effect and fade when the sprite changes, while a call from collect refreshes at once.
        setNewState(!fromCollect);
    }

    public void setCollect()
    { 
        timeContainer.SetActive(false);
        timeController.setClear();
    }

    GameObject FromRuinEffect;

    void setNewState(bool fromCollect)
    {
        timeContainer.SetActive(true);

        ItemsIcon.alpha = 1f;
        
        // upgradeTime is in seconds, so 5400 gives a span of 1:30:00 to format.
        System.TimeSpan oneHour = new System.TimeSpan(0,0, curBuilding.upgradeTime);
        timeToDo.text = CastleWindow.getTimeString(oneHour);
        LockIcon.enabled = false;

        const float HEADER_TWEEN_TIME = 0.5f;

        // Applies the sprite and title. A real card at level 0 shows the reestablish title, other
        // levels show the name with the roman numeral of the current level, and a fake card uses
        // the numeral for level + 1.
        Common.VoidDelegate onSpriteChanged = () =>
        {
            if (loadPicture != null)
                loadPicture.setPictureName(curBuilding.sprite);

            String roman = Localization.instance.Get("#castle_rom_level_" + (curBuilding.level));
            if (!fakeUpgrade)
                if (curBuilding.level != 0)
                    ResearchDescr.text = Localization.instance.Get("#tower_with_level").Replace("%name%", Localization.instance.Get("#" + curBuilding.subType.ToString().ToLower() + "_name")).Replace("%val%", roman);
                else ResearchDescr.text = Localization.instance.Get("#castle_reestablish_title");
            else {
                roman = Localization.instance.Get("#castle_rom_level_" + (curBuilding.level+1));
                ResearchDescr.text = Localization.instance.Get("#tower_with_level").Replace("%name%", Localization.instance.Get("#" + curBuilding.subType.ToString().ToLower() + "_name")).Replace("%val%", roman);
            }
        };

        // The fade-in half of the swap: applies the new sprite and title while the icon is
        // transparent, then tweens alpha back to 1.
        Holoville.HOTween.Core.TweenDelegate.TweenCallback animateNewSpriteIn = () =>
        {
            onSpriteChanged();
            HOTween.To(ItemsIcon, HEADER_TWEEN_TIME, new TweenParms().Prop("alpha", 1, false).Ease(EaseType.EaseInCubic));
        };

        String oldSprite = ItemsIcon.spriteName;
        // When the sprite changes during a collect refresh, a cloud effect is placed under the
        // icon's parent at the icon's x, half its scale higher and at z = -5. The icon then fades
        // out before animateNewSpriteIn swaps it.
        if (fromCollect && oldSprite != curBuilding.sprite)
        {
            FromRuinEffect = (GameObject)Instantiate(CastleWindow.CLOUD_Effect_Castle);
            FromRuinEffect.transform.parent = ItemsIcon.transform.parent;
            FromRuinEffect.transform.localPosition = new Vector3(ItemsIcon.transform.localPosition.x, ItemsIcon.transform.localPosition.y + ItemsIcon.transform.localScale.y / 2, -5);
            HOTween.To(ItemsIcon, HEADER_TWEEN_TIME, new TweenParms().Prop("alpha", 0, false).Ease(EaseType.EaseInCubic).OnComplete(animateNewSpriteIn));
        }
        else {
            // Otherwise any earlier cloud effect is only hidden, and the new sprite and title are
            // applied at once.
            if (FromRuinEffect != null)
                FromRuinEffect.SetActive(false);
            onSpriteChanged();
        }


        // A progress record is created when none exists, so the checks below always have one to
        // read.
        CastleProgress currentProgress = UserDataStorage.getCurrentTowerPartProgress(curBuilding.id);

        if (currentProgress == null)
        {
            currentProgress = new CastleProgress(curBuilding.subTypeId, curBuilding.id, curBuilding.level, curBuilding.researchUnlock.Count);
            UserDataStorage.addTowerProgress(currentProgress);
        }

        CastleBuildinsData nextData = CastleBuildingsHelper.getNextCastleId(curBuilding.id);
        // No next building means the chain is finished, so the card shows the mastered message and
        // the timer is hidden and cleared.
        if (nextData == null)
        {
            UpgradeContainer.setLocked(Localization.instance.Get("#tower_is_mastered"));
            LockIcon.enabled = false;
            timeContainer.SetActive(false);
            timeController.setClear();
        }
        else
        {
            string roman = Localization.instance.Get("#castle_rom_level_" + nextData.level);
            string description = Localization.instance.Get("#tower_with_level").Replace("%name%", Localization.instance.Get("#" + nextData.subType.ToString().ToLower() + "_name")).Replace("%val%", roman);
            
            UpgradeContainer.setCurrentState(true, onUpgradeClick, description, nextData.sprite);
            
            // Zero ticks in upgradeEnd means no upgrade has been started.
            if (currentProgress.upgradeEnd.Ticks == 0)
            {
                // Upgrading needs UserDataStorage.Level to reach the next building's rank. Below
                // it, the card is locked with that rank in the message and the icon is dimmed.
                if (UserDataStorage.Level >= nextData.unlockUpgradeRank)
                {
                    CastleProgress unlockBuildingProgress = UserDataStorage.getCurrentTowerPartProgress(nextData.unlockUpgradeBuilding);

                    bool needAContinue = false;
                    // A prerequisite id of 0 means there is none. Otherwise the prerequisite only
                    // counts when a progress record exists for that building.
                    if (nextData.unlockUpgradeBuilding == 0 || unlockBuildingProgress != null)
                        needAContinue = true;

                    if (needAContinue)
                    {
                        UpgradeContainer.setUpgrade(curBuilding);
                        timeController.setClear();
                    }
                    else
                    {
                        // The lock message names the prerequisite building and the roman numeral
                        // of its level.
                        CastleBuildinsData unlockBuilding = CastleBuildingsHelper.getCurrentTowerPartByCastleId(nextData.unlockUpgradeBuilding);
                        String name = Localization.instance.Get("#" + unlockBuilding.subType.ToString().ToLower() + "_name");
                        String needUnlock = Localization.instance.Get("#castle_need_upgrade_to_upgrade");


                        roman = Localization.instance.Get("#castle_rom_level_" + unlockBuilding.level);

                        UpgradeContainer.setLocked(needUnlock.Replace("%val%", roman).Replace("%name%", name));
                        timeContainer.SetActive(false);
                        LockIcon.enabled = true;
                        timeController.setClear();
                        ItemsIcon.alpha = SetAlpha;
                    }
                }
                else {
                    String needUnlock = Localization.instance.Get("#castle_need_rank_to_upgrade");
                    UpgradeContainer.setLocked(needUnlock.Replace("%val%", nextData.unlockUpgradeRank.ToString()));
                    LockIcon.enabled = true;
                    timeContainer.SetActive(false);
                    timeController.setClear();
                    ItemsIcon.alpha = SetAlpha;
                }
            }
            else
            {
                TimeSpan diff = currentProgress.upgradeEnd - UserDataStorage.serverNowTime;
                // Remaining time is truncated to whole seconds. With 30.9 seconds left, val is 30
                // and the card offers a speed-up, while 0.9 seconds left gives 0 and the card
                // switches to collect.
                int val = (int)diff.TotalSeconds;
                if (val > 0)
                {
                    UpgradeContainer.setSpeedUp(val);
                    // The timer gets the end time and the full upgrade duration from upgradeTime.
                    timeController.setEnd(currentProgress.upgradeEnd, new TimeSpan(0, 0, curBuilding.upgradeTime), null);
                }
                else
                {
                    setCollect(); 
                    UpgradeContainer.setCollect(); 
                }
            }
        }
    }
}
