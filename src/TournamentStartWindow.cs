/*
 * Shows an introduction window for the current tournament: its name, its date range, info texts
 * keyed by tournament id, and a prefab for that tournament loaded from Resources into
 * TournamentContainer. ShowTournamentStartWindow uses the same gate as the reward window, namely
 * the map shown, exactly one window open and no visible tutorial, before it shows the window and
 * calls Init. Pressing OK hides the window and calls UserDataStorage.SetCurrentTournamentVisited.
 * It then opens the highest-priority pending window: tournament rewards, an available tournament,
 * the daily reward, or the bundle check. Without a server, it re-enables buttons and tutorials
 * instead.
 */
using UnityEngine;
using static JalviRo;

public class TournamentStartWindow : WindowScriptCore<TournamentStartWindow>
{
    // =====================================================================
    private const string PREFABS_RESOURCES_FLODER = "Prefabs/TournamentElements/";
    /// <summary>
    /// Prepended to the tournament id to form the prefab name, for example "Tournament_3".
    /// </summary>
    private const string PREFAB_PREFIX = "Tournament_";

    // =====================================================================
    #region UI_Links

    private Transform _TopContainer;
    private Transform TopContainer
    {
        get
        {
            if(_TopContainer == null)
            {
                _TopContainer = transform.Find("TopContainer");
            }
            return _TopContainer;
        }
    }

    private UILabel _Title_TF;
    private UILabel Title_TF
    {
        get
        {
            if(_Title_TF == null)
            {
                _Title_TF = TopContainer.Find("Title_TF").GetComponent<UILabel>();
            }
            return _Title_TF;
        }
    }

    private UILabel _Descr_TF;
    private UILabel Descr_TF
    {
        get
        {
            if(_Descr_TF == null)
            {
                _Descr_TF = TopContainer.Find("Descr_TF").GetComponent<UILabel>();
            }
            return _Descr_TF;
        }
    }

    private Transform _TournamentContainer;
    private Transform TournamentContainer
    {
        get
        {
            if(_TournamentContainer == null)
            {
                _TournamentContainer = transform.Find("TournamentContainer");
            }
            return _TournamentContainer;
        }
    }

    private Transform _InfoContainer;
    private Transform InfoContainer
    {
        get
        {
            if(_InfoContainer == null)
            {
                _InfoContainer = transform.Find("InfoContainer");
            }
            return _InfoContainer;
        }
    }

    private UILabel _InfoTitle_TF;
    private UILabel InfoTitle_TF
    {
        get
        {
            if(_InfoTitle_TF == null)
            {
                _InfoTitle_TF = InfoContainer.Find("InfoTitle_TF").GetComponent<UILabel>();
            }
            return _InfoTitle_TF;
        }
    }

    private UILabel _InfoDescr_TF;
    private UILabel InfoDescr_TF
    {
        get
        {
            if(_InfoDescr_TF == null)
            {
                _InfoDescr_TF = InfoContainer.Find("InfoDescr_TF").GetComponent<UILabel>();
            }
            return _InfoDescr_TF;
        }
    }

    private GameObject _OkButton;
    private GameObject OkButton
    {
        get
        {
            if (_OkButton == null)
            {
                // The OK button is a direct child of the window rather than of a container, and
                // its label child is named "Label".
                _OkButton = transform.Find("OkButton").gameObject;
            }
            return _OkButton;
        }
    }

    private UILabel _OkButton_Label;
    private UILabel OkButton_Label
    {
        get
        {
            if(_OkButton_Label == null)
            {
                _OkButton_Label = OkButton.transform.Find("Label").GetComponent<UILabel>();
            }
            return _OkButton_Label;
        }
    }

    #endregion

    // =====================================================================
    private void Start()
    {
        // The handler is registered once when the component starts, so repeated Init calls do not
        // stack click handlers.
        ButtonEventListener.AddFunctionToButton(OkButton, OnOkButtonClick);
    }

    // =====================================================================
    public static void ShowTournamentStartWindow()
    {
        bool mapActive = WindowScriptCore<MapWindow>.IsInstantiatedAndShown();
        bool noOtherWindowOpen = (WindowManager.instance.openedCount == 1)  && !TutorialListener.HasVisibleTutorials;

        if (mapActive && noOtherWindowOpen)
        {
            // The result is passed straight to Init, which reads it with no null check, so a
            // tournament must be available whenever the gate passes.
            TournamentData curTournament = TournamentsDataHelper.GetActualTournament(TournamentType.NO);
            WindowManager.ShowWindow(NAME, null, false, false, false, string.Empty);
            WindowScriptCore<TournamentStartWindow>.instance.Init(curTournament);
        }
        else
        {
            Debug.LogWarning("Cant Show "+NAME+". mapActive: "+mapActive+ ", noOtherWindowOpen: "+noOtherWindowOpen);
        }
    }

    // =====================================================================
    private void Init(TournamentData tournament)
    {
        Title_TF.text = tournament.GetName();

        string selectDates = Localization.instance.Get("#tournament_start_window_dates");
        string startDateStr = MyUtil.ParseStringFromDate(tournament.date_start);
        string endDateStr = MyUtil.ParseStringFromDate(tournament.date_end);

        // The localized template must contain %date_start% and %date_end%; each is replaced with a
        // date formatted by MyUtil.ParseStringFromDate.
        selectDates = selectDates.Replace("%date_start%", startDateStr);
        selectDates = selectDates.Replace("%date_end%", endDateStr);

        Descr_TF.text = selectDates;
        // The info keys end with the tournament id, for example id 2 gives
        // "#tournament_start_window_info_title_2", so each tournament needs its own entries.
        InfoTitle_TF.text    = Localization.instance.Get("#tournament_start_window_info_title_"+tournament.id);
        InfoDescr_TF.text = Localization.instance.Get("#tournament_start_window_info_descr_"+tournament.id);

        OkButton_Label.text = Localization.instance.Get("#tournament_start_window_ok");

        // Each call instantiates a new element under TournamentContainer.
        CreateTournamentElement(tournament.id);
    }

    // =====================================================================
    private void OnOkButtonClick()
    {
        WindowManager.HideWindow(NAME, true);

        // The tournament is marked visited only after the player confirms, not when the window
        // opens.
        UserDataStorage.SetCurrentTournamentVisited();

        CheckForWindowsToShowAfter();
    }

    // =====================================================================
    private void CheckForWindowsToShowAfter()
    {
        if(GameSettings.USE_SERVER)
        {
            // Unlike the reward window, this chain checks pending tournament rewards first and
            // opens the reward window before it checks for available tournaments.
            if (UserDataStorage.HasTournamentRewards())
            {
                TournamentRewardWindow.ShowTournamentRewardWindow();
            }
            else if (UserDataStorage.HasAvailableTournament(TournamentType.NO))
            {
                TournamentWindow.ShowTournamentWindow();
            }
            else if(UserDataStorage.HasDailyReward())
            {
                WindowScriptCore<DailyRewardWindow>.instance.ShowDailyReward(false);
            }
            else
            {
                WindowManager.CheckShouldBundleShow();
            }
        }
        else
        {
            WindowManager.EnableAllButtonsAndTutors();
        }
    }

    // =====================================================================
    private void CreateTournamentElement(int tournament_id)
    {
        // For example, id 3 loads "Prefabs/TournamentElements/Tournament_3"; Resources.Load
        // returns null when no such asset exists, and then only an error is logged.
        string prefabPath = PREFABS_RESOURCES_FLODER + PREFAB_PREFIX + tournament_id;
        Object resObj = Resources.Load(prefabPath);

        if(resObj != null)
        {
            GameObject go = (GameObject)Instantiate(resObj);
            // Setting parent directly keeps the world position and scale, so the local position and
            // scale are reset to centre the element at its own size.
            go.transform.parent = TournamentContainer;
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
        }
        else
        {
            Debug.LogError("NO such tournament prefab: "+prefabPath);
        }
    }
}
