/*
 * Drives one difficulty button on the level map. SetState switches the lock, fade and light child
 * objects for the Lock, Active and UnActive states, and the public Set methods choose the state.
 * Start makes onHardClick the click handler: a locked item shows flying text explaining the lock,
 * while any other state asks ChooseLevelWindow to open that difficulty and marks the item active.
 * SetCurrentLevelState picks fake-champion or normal visuals and sets the label.
 */
using System;
using UnityEngine;

public class DifficultyItem : MonoBehaviourExt
{
    #region fields

    /// <summary>
    /// Selects the lock message, the difficulty to open and, cast to int, the suffix of the label
    /// key.
    /// </summary>
    public LevelData.HardType hardLevel;

    public DifficultyItemState curState;

    public enum DifficultyItemState
    {
        Lock,
        Active,
        UnActive
    }

    /// <summary>
    /// When true, a click goes through the evo open path instead of TryToOpenByCurrentHard.
    /// </summary>
    public bool IsEvo;

    public bool IsFakeChampion;

    #endregion

    #region properties

    private GameObject _FakeChampion;
    private GameObject FakeChampion
    {
        get
        {
            if (_FakeChampion == null)
            {
                _FakeChampion = transform.Find("FakeChampion").gameObject;
            }
            return _FakeChampion;
        }
    }

    private GameObject _Fade_Img;

    private GameObject Fade_Img
    {
        get
        {
            if (_Fade_Img == null)
            {
                _Fade_Img = transform.Find("fade").gameObject;
            }
            return _Fade_Img;
        }
    }

    private GameObject _Normal;

    private GameObject Normal
    {
        get
        {
            if (_Normal == null)
            {
                _Normal = transform.Find("Normal").gameObject;
            }
            return _Normal;
        }
    }

    private GameObject _Lock_Img;

    private GameObject Lock_Img
    {
        get
        {
            if (_Lock_Img == null)
            {
                _Lock_Img = transform.Find("lock").gameObject;
            }
            return _Lock_Img;
        }
    }

    private GameObject _Light_Img;

    private GameObject Light_Img
    {
        get
        {
            if (_Light_Img == null)
            {
                _Light_Img = transform.Find("Light").gameObject;
            }
            return _Light_Img;
        }
    }

    private GameObject _LockTF;

    private GameObject LockTF
    {
        get
        {
            if (_LockTF == null)
            {
                _LockTF = transform.Find("Hard_Lock_TF").gameObject;
            }
            return _LockTF;
        }
    }

    private UILabel _Hard_TF;

    private UILabel Hard_TF
    {
        get
        {
            if (_Hard_TF == null)
            {
                _Hard_TF = transform.Find("Hard_TF").GetComponent<UILabel>();
            }
            return _Hard_TF;
        }
    }
    #endregion
    #region public methods

    /// <summary>
    /// Keeps a locked item locked; SetFadedNoLock fades the item even when it is locked.
    /// </summary>
    public void SetFaded()
    {
        if(curState != DifficultyItemState.Lock)
        SetState(DifficultyItemState.UnActive);
    }

    public void SetActive()
    {
        SetState(DifficultyItemState.Active);
    }

    public void SetFadedNoLock()
    {
        SetState(DifficultyItemState.UnActive);
    }

    public void SetLock()
    {
        SetState(DifficultyItemState.Lock);
    }

    #endregion

    #region private methods


    /// <summary>
    /// Both flags start true, so Lock, which has no case, shows the lock and fade images. The light
    /// is on only in Active, and Hard_Lock_TF is hidden in every state.
    /// </summary>
    private void SetState(DifficultyItemState state)
    {
        curState = state;

        bool fadeFlag = true;
        bool lockFlag = true;

        switch (curState)
        {
            case DifficultyItemState.Active:
                fadeFlag = false;
                lockFlag = false;
                break;
            case DifficultyItemState.UnActive:
                fadeFlag = true;
                lockFlag = false;
                break;
        }

        Lock_Img.SetActive(lockFlag);
        LockTF.SetActive(false);

        Fade_Img.SetActive(fadeFlag);
        Light_Img.SetActive(!fadeFlag && !lockFlag);
    }

    /// <summary>
    /// Returns an empty string for any hard type not listed. For EMPEROR and GOD, a player level
    /// below the unlock rank gives the rank variant, with %val% replaced by the rank; adding
    /// string.Empty turns the number into text, so a rank of 30 becomes "30".
    /// </summary>
    private string getHardString()
    {
        string ls = string.Empty;        
        switch (hardLevel)
        {
            case LevelData.HardType.HEROIC:
                ls = Localization.instance.Get("#stage_lock_difficulty_2");
                break;
            case LevelData.HardType.CHAMPION:
                ls = Localization.instance.Get("#stage_lock_difficulty_3");
                break;
            case LevelData.HardType.EMPEROR:
                ls = UserDataStorage.Level >= Constants.difficulty_emperor_unlock_rank ? Localization.instance.Get("#stage_lock_difficulty_4") :
                   Localization.instance.Get("#stage_lock_difficulty_4_rank").Replace("%val%", Constants.difficulty_emperor_unlock_rank + string.Empty);
                break;
            case LevelData.HardType.GOD:
                ls = UserDataStorage.Level >= Constants.difficulty_god_unlock_rank ? Localization.instance.Get("#stage_lock_difficulty_5") :
                   Localization.instance.Get("#stage_lock_difficulty_5_rank").Replace("%val%", Constants.difficulty_god_unlock_rank + string.Empty);
                break;
        }

        return ls;

    }

    public void onHardClick()
    {
        if (curState == DifficultyItemState.Lock)
        {
            string ls = getHardString();

            // Subtracting (-100, 100, 10) moves the text 100 right, 100 down and 10 back from
            // MapWindow.flyTextShift.
            TextField.MakeFlyingText(transform, MapWindow.flyTextShift - new Vector3(-100, 100, 10), ls, Color.white, MapWindow.flyTextSize);
        }
        else
        {
            if (IsEvo)
            {
                WindowScriptCore<ChooseLevelWindow>.instance.OpenByCurrentHardEvo(hardLevel);
                WindowScriptCore<ChooseLevelWindow>.instance.DiffEvoController.setShieldUnActive();
            }
            else
            {
                WindowScriptCore<ChooseLevelWindow>.instance.TryToOpenByCurrentHard(hardLevel);
            }
            // Marks this item active after either open call, whatever TryToOpenByCurrentHard did.
            SetState(DifficultyItemState.Active);            
        }
    }

    #endregion

    // Use this for initialization
    void Start()
    {
        // Registered in Start, so clicks reach onHardClick only after Start has run.
        ButtonEventListener.AddFunctionToButton(gameObject, onHardClick);
    }


    /// <summary>
    /// With hardLevel cast to 2, a fake item gets the key "#stage_difficulty_fake_2" and a normal
    /// item gets "#stage_difficulty_normal_2".
    /// </summary>
    public void SetCurrentLevelState(bool isFake)
    {
        FakeChampion.gameObject.SetActive(isFake);
        Normal.gameObject.SetActive(!isFake);

        string hardTextCode = "#stage_difficulty";
        hardTextCode += isFake ? "_fake_" : "_normal_";
        hardTextCode += (int)hardLevel;

        Hard_TF.text = Localization.instance.Get(hardTextCode);
    }
}
