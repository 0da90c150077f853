/*
 * Builds and drives one research slot of a castle building: it shows the booster the slot unlocks,
 * the booster's current and next values, the research time, and an upgrade button. setCurrentState
 * looks up the slot's position in the building's research lists and keeps it in researchItemIndex,
 * which onUpgradeClick then uses to collect, start or speed up research. The upgrade container's
 * state, set by setCurrentState, decides which branch a click takes. The UI children are found
 * lazily by path under this transform, and booster icon prefabs are cached in a static dictionary
 * shared by every slot.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SkillItemController : MonoBehaviourExt {

    /// <summary>
    /// Shared by all instances, keyed by the requested boost name; filled on first request by
    /// getBoostPref and never cleared.
    /// </summary>
    static Dictionary<string, GameObject> boostAllPrefabs = new Dictionary<string, GameObject>();

    public int id;
    int researchItemIndex;
    public bool buttonNotWork;
    public bool extraSkillItem;
    public CastleBuildinsData curBuilding;

    Transform _boostPlace;
    /// <summary>
    /// Unlike the flag-guarded properties below, this getter calls Find again on every access while
    /// the cached value is null.
    /// </summary>
    Transform boostPlace {
        get {
            if (_boostPlace == null) {
                _boostPlace = transform.Find("FrameContainer/BoostPref");
            }
            return _boostPlace;
        }
    }

    UIPanel _boostPanel;
    /// <summary>
    /// Assumes the FrameContainer/BoostPref child exists; if Find returns null, the GetComponent
    /// call throws a NullReferenceException.
    /// </summary>
    UIPanel boostPanel {
        get {
            if (_boostPanel == null) {
                _boostPanel = transform.Find("FrameContainer/BoostPref").GetComponent<UIPanel>();
            }
            return _boostPanel;
        }
    }

    static float SetAlpha = 0.5f;

    /// <summary>
    /// Set after the first lookup so that a missing lock child is searched for only once; later
    /// calls return the cached null without another Find. The same pattern is used by initCurTF,
    /// initNextTF, tryToInizializeTime and tryToInizialize.
    /// </summary>
    bool lockInited;
    GameObject _LockIcon;
    GameObject LockIcon {
        get {
            if (_LockIcon == null && !lockInited) {
                Transform tmp = transform.Find("FrameContainer/lock");
                if (tmp != null) {
                    _LockIcon = tmp.gameObject;
                }
                lockInited = true;
            }
            return _LockIcon;
        }
    }


    GameObject _UpgradeButton;
    GameObject UpgradeButton {
        get {
            if (_UpgradeButton == null) {
                _UpgradeButton = transform.Find("UpgradeContainer/UpgradeButton").gameObject;
            }
            return _UpgradeButton;
        }
    }

    UILabel _ResearchDescr;
    UILabel ResearchDescr {
        get {
            if (_ResearchDescr == null) {
                _ResearchDescr = transform.Find("Label_1").GetComponent<UILabel>();
            }
            return _ResearchDescr;
        }
    }

    bool initCurTF;
    UILabel _Current_TF;
    UILabel Current_TF {
        get {
            if (_Current_TF == null && !initCurTF) {
                Transform tmp = transform.Find("FrameContainer/Current_TF");
                if (tmp != null) {
                    _Current_TF = tmp.GetComponent<UILabel>();
                }
                initCurTF = true;
            }
            return _Current_TF;
        }
    }

    bool initNextTF;
    UILabel _Next_TF;
    UILabel Next_TF {
        get {
            if (_Next_TF == null && !initNextTF) {
                Transform tmp = transform.Find("FrameContainer/Next_TF");
                if (tmp != null) {
                    _Next_TF = tmp.GetComponent<UILabel>();
                }
                initNextTF = true;
            }
            return _Next_TF;
        }
    }

    bool tryToInizializeTime = false;
    GameObject _timeContainer;
    GameObject timeContainer {
        get {
            if (_timeContainer == null && !tryToInizializeTime) {
                Transform tmp = transform.Find("FrameContainer/time");
                if (tmp != null) {
                    _timeContainer = tmp.gameObject;
                }
                tryToInizializeTime = true;
            }
            return _timeContainer;
        }
    }

    bool tryToInizialize = false;
    UILabel _timeToDo;
    UILabel timeToDo {
        get {
            if (_timeToDo == null && !tryToInizialize) {
                Transform tmp = transform.Find("FrameContainer/time/Label");
                if (tmp != null) {
                    _timeToDo = tmp.GetComponent<UILabel>();
                }
                tryToInizialize = true;
            }
            return _timeToDo;
        }
    }

    TimerContainerController _timeController;
    TimerContainerController timeController {
        get {
            if (_timeController == null) {
                _timeController = transform.Find("TimerContainer").GetComponent<TimerContainerController>();
            }
            return _timeController;
        }
    }

    UpgradeContainerController _UpgradeContainer;
    public UpgradeContainerController UpgradeContainer {
        get {
            if (_UpgradeContainer == null) {
                _UpgradeContainer = transform.Find("UpgradeContainer").GetComponent<UpgradeContainerController>();
            }
            return _UpgradeContainer;
        }
    }

    /// <summary>
    /// Loads the prefab from Resources on first request and falls back to the bad_link prefab if
    /// none exists. The fallback is cached under the requested name, so a missing prefab is looked
    /// up only once.
    /// </summary>
    public static GameObject getBoostPref(string boostName) {
        if (!boostAllPrefabs.ContainsKey(boostName)) {
            GameObject tmp = (GameObject)Resources.Load("Prefabs/BoostsPrefabs/" + boostName);
            if (tmp == null) {
                tmp = (GameObject)Resources.Load("Prefabs/BoostsPrefabs/bad_link");
            }
            boostAllPrefabs.Add(boostName, tmp);
        }
        return boostAllPrefabs[boostName];
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, so the old icons still exist while the new one
    /// is added. The new icon is parented under boostPlace and placed at a fixed local offset.
    /// </summary>
    void setIcon(string boostName) {
        if (boostPlace != null) {
            foreach (Transform item in boostPlace) {
                Destroy(item.gameObject);
            }
            GameObject tmp = Instantiate(SkillItemController.getBoostPref(boostName)) as GameObject;
            tmp.transform.parent = boostPlace;
            tmp.transform.localPosition = new Vector3(315, 0, -1);
        }
    }

    /// <summary>
    /// Builds the "current value" text from the player's accumulated booster bonuses. Race and
    /// class bonuses use only the first entry of paramRace and paramClass. Types not handled by the
    /// switch leave res empty, which is then passed into the localized template.
    /// </summary>
    string GetOldValByCount(BoostersData boost) {
        string res = string.Empty;
        float val = 0;
        switch (boost.currentType) {
            case (BoostersData.BoosterType.MegafuseBonus):
                float allModif = 1 + UserDataStorage.boosterBonuses.fuseMoreXpForAll;
                if (boost.paramRace != null && boost.paramRace.Count > 0) {
                    allModif += UserDataStorage.boosterBonuses.getFuseCurrentRaceMegaFuseBonus(boost.paramRace[0]);
                }
                if (boost.paramClass != null && boost.paramClass.Count > 0) {
                    allModif += UserDataStorage.boosterBonuses.getFuseCurrentClassMegaFuseBonus(boost.paramClass[0]);
                }
                // For example, if MEGA_FUSE_MODIFIER times allModif comes to 1.25, the text is
                // "25".
                int megafuseProb = Mathf.RoundToInt((Constants.MEGA_FUSE_MODIFIER * allModif - 1) * 100);
                res = megafuseProb.ToString();
                break;

            case (BoostersData.BoosterType.RunesPower):
                foreach (ItemData.ParameterType item in boost.paramRunes) {
                    List<RuneData> tmpRune = RunesDataHelper.GetRunesDataByParam(item);
                    foreach (RuneData rund in tmpRune) {
                        // Each rune adds its rounded value followed by a localized suffix, with no
                        // separator between entries. An empty paramRunes leaves res empty.
                        res += Mathf.RoundToInt(rund.val) + " " + Localization.instance.Get("#boost_" + boost.currentType.ToString().ToLower() + "_" + rund.parameter.ToString().ToLower() + "_val");
                    }
                }

                break;

            case (BoostersData.BoosterType.EvolvePrice):
                float disc = 0;
                if (boost.paramRace != null && boost.paramRace.Count > 0) {
                    disc += UserDataStorage.boosterBonuses.getEvolveCurrentRaceDiscount(boost.paramRace[0]);
                }
                if (boost.paramClass != null && boost.paramClass.Count > 0) {
                    disc += UserDataStorage.boosterBonuses.getEvolveCurrentClassDiscount(boost.paramClass[0]);
                }
                // Not rounded. A discount of 0.05 gives "5"; a fractional result keeps its decimal
                // digits.
                res = (disc * 100) + string.Empty;
                break;

            case (BoostersData.BoosterType.FusePrice):
                val = 0f;
                if (boost.paramRace != null && boost.paramRace.Count > 0) {
                    val += UserDataStorage.boosterBonuses.getFuseCurrentRaceDiscountBonus(boost.paramRace[0]);
                }
                if (boost.paramClass != null && boost.paramClass.Count > 0) {
                    val += UserDataStorage.boosterBonuses.getFuseCurrentClassDiscountBonus(boost.paramClass[0]);
                }
                // Shown as the remaining percentage of the price. For example, bonuses summing to
                // 0.2 give round(-(20 - 100)) = 80.
                res = Mathf.RoundToInt(-((val) * 100f - 100f)) + string.Empty;

                break;

            case (BoostersData.BoosterType.FuseXp):
                // Starts at 1, so bonuses summing to 0.15 give 1.15, which becomes "15".
                val = 1f;
                if (boost.paramRace != null && boost.paramRace.Count > 0) {
                    val += UserDataStorage.boosterBonuses.getFuseCurrentRaceMoreXp(boost.paramRace[0]);
                }
                if (boost.paramClass != null && boost.paramClass.Count > 0) {
                    val += UserDataStorage.boosterBonuses.getFuseCurrentClassMoreXp(boost.paramClass[0]);
                }
                res = Mathf.RoundToInt((val) * 100f - 100f) + string.Empty;

                break;

            case (BoostersData.BoosterType.PvpAttackAtk):
                // Starts at 0 and then subtracts 100, so with no bonus this shows "-100"; bonuses
                // summing to 1.1 give "10". The Def and Hp cases compute the same way.
                val = 0f;
                if (boost.paramRace != null && boost.paramRace.Count > 0) {
                    val += UserDataStorage.boosterBonuses.getAttackPvpAttackRaceBonus(boost.paramRace[0]);
                }
                if (boost.paramClass != null && boost.paramClass.Count > 0) {
                    val += UserDataStorage.boosterBonuses.getAttackPvpAttackClassBonus(boost.paramClass[0]);
                }
                res = Mathf.RoundToInt((val) * 100f - 100f) + string.Empty;

                break;

            case (BoostersData.BoosterType.PvpAttackDef):
                val = 0;
                if (boost.paramRace != null && boost.paramRace.Count > 0) {
                    val += UserDataStorage.boosterBonuses.getAttackPvpDeffRaceBonus(boost.paramRace[0]);
                }
                if (boost.paramClass != null && boost.paramClass.Count > 0) {
                    val += UserDataStorage.boosterBonuses.getAttackPvpDeffClassBonus(boost.paramClass[0]);
                }
                res = Mathf.RoundToInt((val) * 100f - 100f) + string.Empty;

                break;

            case (BoostersData.BoosterType.PvpAttackHp):
                val = 0;
                if (boost.paramRace != null && boost.paramRace.Count > 0) {
                    val += UserDataStorage.boosterBonuses.getAttackPvpHPRaceBonus(boost.paramRace[0]);
                }
                if (boost.paramClass != null && boost.paramClass.Count > 0) {
                    val += UserDataStorage.boosterBonuses.getAttackPvpHPClassBonus(boost.paramClass[0]);
                }
                res = Mathf.RoundToInt((val) * 100f - 100f) + string.Empty;
                break;

            case (BoostersData.BoosterType.ItemPower):

                // Each named item must resolve through GetItemDataByName; its Value and a
                // localized suffix are appended with no separator between items.
                foreach (string item in boost.paramSpecial) {
                    ItemData tmpItem = ItemsDataHelper.GetItemDataByName(item);
                    res += tmpItem.Value + " " + Localization.instance.Get("#boost_" + boost.currentType.ToString().ToLower() + "_" + item.ToLower() + "_val");
                }

                break;
        }
        // An exact "0" skips the template and is shown as "0%". Every other result, including an
        // empty one, is substituted into the type's localized "_val" template.
        if (res == "0") {
            res += "%";
        } else {
            res = Localization.instance.Get("#boost_" + boost.currentType.ToString().ToLower() + "_val").Replace("%val%", res);
        }
        return res;
    }

    /// <summary>
    /// setId, when not -1, replaces id before the lookup. The state is chosen from the tower
    /// progress: no progress means locked; a zero end time means research can start; a past end
    /// time means collect; otherwise research is running and the slot shows speed-up.
    /// </summary>
    public void setCurrentState(CastleBuildinsData currentBuilding, int setId = -1) {

        if (LockIcon != null) {
            LockIcon.SetActive(false);
        }
        if (setId != -1) {
            id = setId;
        }

        // Resets any dimming left by an earlier locked state, before that state may be applied
        // again below.
        boostPanel.alpha = 1;
        boostPanel.UpdateDrawcalls();

        this.curBuilding = currentBuilding;
        CastleProgress progress = UserDataStorage.getCurrentTowerPartProgress(currentBuilding.id);
        // id must appear in researchPlace. This index is then used in researchUnlock,
        // researchTime, researchCost and the progress researchEnd list, so those lists must line
        // up by position.
        researchItemIndex = currentBuilding.researchPlace.IndexOf(id);

        BoostersData booster = BoostersDataHelper.GetBoosterById(currentBuilding.researchUnlock[researchItemIndex]);

        // Returns after only the lock icon, id, alpha and index have been updated; the texts, icon
        // and buttons keep whatever they showed before.
        if (booster == null) {
            Debug.LogError("Not exist booster" + currentBuilding.researchUnlock[researchItemIndex] + "at building" + currentBuilding.id);
            return;
        }

        // Both labels are written only when both children exist.
        if (Next_TF != null && Current_TF != null) {
            Next_TF.text = Localization.instance.Get("#boost_next_descr").Replace("%val%", booster.GetValueDescription());
            Current_TF.text = Localization.instance.Get("#boost_cur_descr").Replace("%val%", GetOldValByCount(booster));
        }

        setIcon(booster.boosterSprite);

        if (timeToDo != null) {
            timeContainer.SetActive(true);
            // researchTime holds seconds; 90 becomes a TimeSpan of 1 minute 30 seconds before
            // formatting.
            TimeSpan tmpTime = new TimeSpan(0, 0, currentBuilding.researchTime[researchItemIndex]);
            timeToDo.text = CastleWindow.getTimeString(tmpTime);
        }

        string tmpDescr = Localization.instance.Get("#boost_descr_" + booster.boosterId).Replace("%type%", Localization.instance.Get("#boost_" + booster.currentType.ToString().ToLower()));
        tmpDescr = tmpDescr.Replace("%count%", booster.boostCount + string.Empty);

        tmpDescr = tmpDescr.Replace("%param%", booster.GetParamDescrByType());
        ResearchDescr.text = tmpDescr;

        // No progress record for this building: the slot is dimmed to SetAlpha, the timer and time
        // are hidden, and the button is locked with a message naming the building's level and
        // subtype.
        if (progress == null) {
            timeController.setClear();
            boostPanel.alpha = SetAlpha;
            boostPanel.UpdateDrawcalls();
            string tmpLvl = Localization.instance.Get("#castle_rom_level_" + currentBuilding.level);
            string str = Localization.instance.Get("#castle_need_upgrade_to_research").Replace("%val%", tmpLvl);
            UpgradeContainer.setLocked(str.Replace("%name%", Localization.instance.Get("#" + curBuilding.subType.ToString().ToLower() + "_name")));
            timeContainer.SetActive(false);
            if (LockIcon != null) {
                LockIcon.SetActive(true);
            }
        } else {
            UpgradeContainer.setCurrentState(false, onUpgradeClick, tmpDescr, booster.boosterSprite);
            // A zero end time means no research has been started in this slot.
            if (progress.ResearchProgress.researchEnd[researchItemIndex].Ticks == 0) {
                timeController.setClear();
                UpgradeContainer.setResearch(currentBuilding, researchItemIndex);
            } else {
                // For example, an end 120 seconds after serverNowTime gives 120 seconds, which
                // goes to the speed-up branch; an end already in the past gives a negative total
                // and offers collection.
                TimeSpan tmp = (progress.ResearchProgress.researchEnd[researchItemIndex] - UserDataStorage.serverNowTime);
                if (tmp.TotalSeconds < 0) {
                    timeController.setClear();
                    UpgradeContainer.setCollect();
                    if (timeToDo != null) {
                        timeContainer.SetActive(false);
                    }
                } else {
                    // The remaining time is truncated to whole seconds for the speed-up button,
                    // while the timer gets the exact end time and the full research duration.
                    int tmpSecond = (int)tmp.TotalSeconds;
                    UpgradeContainer.setSpeedUp(tmpSecond);
                    timeController.setEnd(progress.ResearchProgress.researchEnd[researchItemIndex], new TimeSpan(0, 0, currentBuilding.researchTime[researchItemIndex]), null);
                    if (!extraSkillItem) {
                        CastleNotEnoughWindow.CastleWindow_NotEnough(this);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The click handler is attached once here; when buttonNotWork is set, the button never reacts.
    /// </summary>
    void Start() {
        if (!buttonNotWork) {
            ButtonEventListener.AddFunctionToButton(UpgradeButton, onUpgradeClick);
        }
    }


    /// <summary>
    /// Shows the slot as complete: the timer is hidden, the button is locked with a "full" message,
    /// the texts are cleared, and the all_researched icon is shown.
    /// </summary>
    public void setFullResearced() {
        if (timeToDo != null) {
            timeContainer.SetActive(false);
        }

        timeController.setClear();
        timeContainer.SetActive(false);

        UpgradeContainer.setLocked(Localization.instance.Get("#castle_lot_full_researced"));
        if (LockIcon != null) {
            LockIcon.SetActive(false);
        }
        ResearchDescr.text = string.Empty;
        Current_TF.text = string.Empty;
        Next_TF.text = string.Empty;
        setIcon("all_researched");
    }

    /// <summary>
    /// Acts on the state that setCurrentState last gave the upgrade container. After the switch,
    /// non-extra slots save the castle data for every state, including the default branch.
    /// </summary>
    public void onUpgradeClick() {
        switch (UpgradeContainer.curState) {
            // Marks the slot researched, applies its booster, and asks the open castle window to
            // rebuild this slot.
            case (UpgradeContainerController.upgradeStates.COLLECLT):
                UserDataStorage.setResearchedToTower(curBuilding.id, researchItemIndex);
                BoostersDataHelper.ApplyBoost(curBuilding.researchUnlock[researchItemIndex]);
                WindowScriptCore<CastleWindow>.instance.updateSkillPlace(id);
                break;
            case (UpgradeContainerController.upgradeStates.RESEARCH):
                CastleBuildinsData tmpTower = curBuilding;
                // Runs only once payment succeeds. It records the research duration, registers a
                // timer ending 2 seconds after the expected end, refreshes this slot, and opens
                // the not-enough window for it. tmpTower is captured so the callback uses this
                // building even if curBuilding changes before payment completes.
                Common.VoidDelegate _callback = () => {
                    UserDataStorage.setResearchTimeToTower(tmpTower.id, tmpTower.researchTime[researchItemIndex], researchItemIndex);
                    TowersListner.addNewResearch(UserDataStorage.serverNowTime.AddSeconds(tmpTower.researchTime[researchItemIndex] + 2));
                    setCurrentState(tmpTower);
                    CastleNotEnoughWindow.CastleWindow_NotEnough(this);
                };

                // If another slot is already researching, a new research is not started; that
                // slot's not-enough window is shown instead.
                SkillItemController tmpResearch = CastleWindow.getCurrentResearchingItem(id);

                if (tmpResearch == null) {
                    // -1 means nothing is being upgraded, so payment proceeds. If the building
                    // being upgraded is the one open in the castle window, its upgrade container
                    // is shown in the not-enough window; if it is a different building, payment
                    // proceeds.
                    int currResId = TowersListner.getCurrentUpgradedItem();
                    if (currResId == -1) {
                        CastleWindow.tryToPayResourses(new List<LevelReward>() { curBuilding.researchCost[researchItemIndex] }, _callback);
                    } else {
                        CastleBuildinsData tmpTowerRes = CastleBuildingsHelper.getCurrentTowerPartByCastleId(currResId);
                        UpgradeContainerController tmpContRes = new UpgradeContainerController();

                        if (currResId == WindowScriptCore<CastleWindow>.instance.getCurrentBuildingId()) {
                            tmpContRes = WindowScriptCore<CastleWindow>.instance.buildingItem.UpgradeContainer;
                            CastleNotEnoughWindow.CastleWindow_NotEnough(tmpTowerRes, tmpContRes);
                        } else {
                            CastleWindow.tryToPayResourses(new List<LevelReward>() { curBuilding.researchCost[researchItemIndex] }, _callback);
                        }
                    }
                } else {
                    CastleNotEnoughWindow.CastleWindow_NotEnough(tmpResearch);
                }

                break;
            case (UpgradeContainerController.upgradeStates.SPEEDUP):
                if (!extraSkillItem) {
                    CastleNotEnoughWindow.CastleWindow_NotEnough(this);
                } else {
                    CastleProgress progress = UserDataStorage.getCurrentTowerPartProgress(curBuilding.id);
                    // The cost is the remaining seconds divided by castle_gem_equal_seconds,
                    // rounded. For example, 600 seconds with a divisor of 60 costs 10 gems.
                    float gemsCost = (float)Math.Round((progress.ResearchProgress.researchEnd[researchItemIndex] - UserDataStorage.serverNowTime).TotalSeconds / Constants.castle_gem_equal_seconds);
                    if (gemsCost <= UserDataStorage.Gems) {
                        UserDataStorage.Gems -= gemsCost;
                        // The research end is rewritten through setResearchTimeToTower, and
                        // setCurrentState then rereads the progress to pick the new state.
                        UserDataStorage.setResearchTimeToTower(curBuilding.id, -100, researchItemIndex);
                        setCurrentState(curBuilding);
                        CastleWindow.OpenCastelWindow(curBuilding.id);
                    } else {
                        // The shortfall is truncated to an int; for example, a cost of 10 with 7.5
                        // gems reports 2.
                        NoMoneyWindow.ShowNoMoneyWindow(ResourceType.GEMS, (int)(gemsCost - UserDataStorage.Gems), null);
                    }
                }

                break;
            default:
                break;
        }
        // Extra slots skip this save.
        if (!extraSkillItem) {
            UserDataStorage.SaveCurrentUserData(UserData.GetFieldsForPartialCommit(PartialCommitType.Castle), false, false);
        }
    }
}
