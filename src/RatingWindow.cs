/*
 * Shows a leaderboard from JalviRo for a rating type and a monthly or weekly period.
 * ShowRatingWindow opens the window and highlights the tabs at once. After a 0.1s wait it sizes
 * the rows from two border anchors, fills the labels and loads the chosen list. ShowRatingType
 * shows a cached list right away or a waiting message, and with the server enabled it always
 * requests a fresh list. RecieveRaitingList then fills the rows and re-enables the tabs.
 * FixedUpdate keeps the refresh countdown current, and tab switches run behind a fade transition.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static JalviRo;

public class RatingWindow : WindowScriptCore<RatingWindow>
{
    /// <summary>
    /// Set to true by ShowRatingType and back to false by RecieveRaitingList. It is true while a
    /// requested list has not yet been displayed.
    /// </summary>
    public static bool WaitingForRatingsListToRecieve = false;

    private static JalviRo.RatingType RatingTypeToShowAfter;
    private static JalviRo.RatingDurationType RatingDurationTypeToShowAfter;
    private JalviRo.RatingType _CurRatingType;
    /// <summary>
    /// Written only by ShowRatingType. RecieveRaitingList reads it together with CurDurationType to
    /// choose which cached list to display.
    /// </summary>
    public JalviRo.RatingType CurRatingType
    {
        get
        {
            return _CurRatingType;
        }
        private set
        {
            _CurRatingType = value;
        }
    }
    private JalviRo.RatingDurationType _CurDurationType;
    public JalviRo.RatingDurationType CurDurationType
    {
        get
        {
            return _CurDurationType;
        }
        private set
        {
            _CurDurationType = value;
        }
    }

    public RatingElementsController ElementsController;
    public UIAnchor LeftElementBorder;
    public UIAnchor RightElementBorder;
    public UILabel Title_TF;
    public UILabel Refresh_TF;
    public UILabel CenterText_TF;
    public TabLabelButton IdNetButton;
    public TabLabelButton MonthlyButton;
    public TabLabelButton WeeklyButton;
    public TabButton CloseButton;
    public UISprite Top_BG;

    public UILabel RatingWins_TF;
    public DescriptionShower RatingWins_Tip;

    /// <summary>
    /// The Weekly button is bound to OnDailyButtonClick, which selects the Weekly duration. The
    /// IdNet button's handler has an empty body.
    /// </summary>
    private void Start()
    {
        ButtonEventListener.AddFunctionToButton(MonthlyButton.gameObject, OnMonthlyButtonClick);
        ButtonEventListener.AddFunctionToButton(IdNetButton.gameObject, OnIdNetBtnClick);
        ButtonEventListener.AddFunctionToButton(WeeklyButton.gameObject, OnDailyButtonClick);
        ButtonEventListener.AddFunctionToButton(CloseButton.gameObject, onCloseButtonClick);

    }

    /// <summary>
    /// Runs every physics step, so the countdown label is rebuilt often enough for its seconds
    /// field to tick.
    /// </summary>
    void FixedUpdate()
    {
        UpdateDescriptionText();
    }

    /// <summary>
    /// Reopens the window without calling InitAfterShow, so the type, duration and rows from the
    /// last showing remain.
    /// </summary>
    public static void ShowPrevRatingWindow() {
        WindowManager.ShowWindow(RatingWindow.NAME, null, false, false, false, string.Empty);
    }

    /// <summary>
    /// Defaults to PvP and Monthly. Tab highlights are set right after ShowWindow, while sizing,
    /// labels and data loading are deferred 0.1s through Initializer.WaitForProcedure.
    /// </summary>
    public static void ShowRatingWindow(JalviRo.RatingType rating_type = JalviRo.RatingType.PvP, JalviRo.RatingDurationType duration_type = JalviRo.RatingDurationType.Monthly)
    {
        WindowManager.ShowWindow(RatingWindow.NAME, null, false, false, false, string.Empty);

        instance.SetTubButtonsState(rating_type, duration_type);

        Common.VoidDelegate shower = delegate ()
        {
            instance.InitAfterShow(rating_type, duration_type);
        };

        Initializer.WaitForProcedure(0.1f, shower);
    }

    /// <summary>
    /// The row width is set before ShowRatingType, which may fill the rows immediately from the
    /// cache.
    /// </summary>
    private void InitAfterShow(JalviRo.RatingType rating_type, JalviRo.RatingDurationType duration_type)
    {

        ResizeElements();
        instance.InitLabels();
        instance.ShowRatingType(rating_type, duration_type);
    }

    void ResizeElements()
    {
        // Horizontal world-space distance between the two anchors. For example, left x=-1.2 and
        // right x=1.3 give 2.5, and Abs keeps the result positive if the anchors are swapped.
        float width = Mathf.Abs(RightElementBorder.transform.position.x - LeftElementBorder.transform.position.x);
        ElementsController.SetElementWidth(width);
    }

    /// <summary>
    /// These static helpers read positions through the singleton instance, so they need a live
    /// window.
    /// </summary>
    public static Vector3 GetRightBorderPosition()
    {
        return instance.RightElementBorder.transform.position;
    }

    public static Vector3 GetLeftBorderPosition()
    {
        return instance.LeftElementBorder.transform.position;
    }

    public static Vector3 TopBorderPos() {
        return instance.Top_BG.transform.position;
    }

    /// <summary>
    /// Returns the Refresh_TF position moved down by the label's absolute bounds height. For
    /// example, y=0.8 with a height of 0.1 gives y=0.7.
    /// </summary>
    public static Vector3 TopPosUnderText()
    {
        Vector3 pos0 = instance.Refresh_TF.transform.position;
        float h = NGUIMath.CalculateAbsoluteWidgetBounds(instance.Refresh_TF.transform, false).size.y;
        Vector3 pos = pos0 + new Vector3(0, -h, 0);
        return pos;
    }

    /// <summary>
    /// The Weekly button takes the daily text keys. The placeholders are filled with today's wins
    /// and the daily cap, so 3 wins with a cap of 10 yields "3" and "10".
    /// </summary>
    private void InitLabels()
    {
        MonthlyButton.SetButtonLabelKey("#rating_monthly_label");
        MonthlyButton.SetButtonTextKey("#rating_monthly_text");
        WeeklyButton.SetButtonLabelKey("#rating_daily_label");
        WeeklyButton.SetButtonTextKey("#rating_daily_text");
        string win_text = Localization.instance.Get("#rating_wins_text");
        win_text = win_text.Replace(
            "%cur_wins%", UserDataStorage.GetRatingWins().ToString()).Replace(
            "%max_wins%", Constants.MAX_RATING_WINS_PER_DAY.ToString());
        RatingWins_TF.text = win_text;

        string win_tip_text = Localization.instance.Get("#rating_fights_daily_count_tip").Replace("%val%", Constants.MAX_RATING_WINS_PER_DAY.ToString());
        RatingWins_Tip.tipString = win_tip_text;
    }

    /// <summary>
    /// Resets the slider, records the selection, raises the waiting flag, and locks the tabs so no
    /// switch starts while a list is pending. A cache hit shows the list at once and unlocks the
    /// tabs, but GetRating is still called. Without the server, nothing here unlocks the tabs or
    /// clears the flag.
    /// </summary>
    private void ShowRatingType(JalviRo.RatingType rating_type, JalviRo.RatingDurationType duration_type)
    {
        ElementsController.ResetElementSlider();

        CurRatingType = rating_type;
        CurDurationType = duration_type;
        WaitingForRatingsListToRecieve = true;

        SetTubButtonsState(rating_type, duration_type);
        SetButtonsInteractive(false);
        if (GameSettings.USE_SERVER)
        {
            if (JalviRo.HasCachedRatingList(rating_type, duration_type))
            {
                RecieveRaitingList();
            }
            else
            {
                SetCenterText(true, Localization.instance.Get("#waiting_for_ratings"));
            }
            JalviRo.GetRating(rating_type, duration_type);
        }

        // Title_TF
        if (duration_type == JalviRo.RatingDurationType.Monthly)
        {
            // The title depends only on the duration; the rating type is not consulted.
            Title_TF.text = Localization.instance.Get("#rating_window_pvp_monthly_title");
        }
        else
        {
            Title_TF.text = Localization.instance.Get("#rating_window_pvp_weekly_title");
        }
        // End Title_TF
        SetDescriptionActive(true);
       
    }

    /// <summary>
    /// Only the two duration tabs are highlighted; rating_type does not affect them.
    /// </summary>
    private void SetTubButtonsState(JalviRo.RatingType rating_type, JalviRo.RatingDurationType duration_type)
    {
        MonthlyButton.SetChosen(duration_type == JalviRo.RatingDurationType.Monthly);
        WeeklyButton.SetChosen(duration_type == JalviRo.RatingDurationType.Weekly);
    }

    private void SetButtonsInteractive(bool interactive)
    {
        MonthlyButton.SetInteractive(interactive);
        WeeklyButton.SetInteractive(interactive);
    }

    /// <summary>
    /// Called directly on a cache hit and public so it can be called when a list arrives. It always
    /// displays the cached list matching the current type and duration.
    /// </summary>
    public void RecieveRaitingList()
    {

        SetCenterText(false, string.Empty);
        List<EnvRatingPlayer> ratings_list = JalviRo.GetCachedRatingsList(CurRatingType, CurDurationType);
        SetButtonsInteractive(true);
        WaitingForRatingsListToRecieve = false;
        ElementsController.Init(ratings_list);
    }

    private void SetDescriptionActive(bool _active)
    {
        Refresh_TF.gameObject.SetActive(_active);
    }
    private void SetCenterText(bool _active, string center_text = "")
    {
        CenterText_TF.gameObject.SetActive(_active);
        CenterText_TF.text = center_text;
    }

    private void UpdateDescriptionText()
    {
        // Both branches overwrite MinValue. With a day or more left, the days-and-hours template
        // is used unpadded. Otherwise each field is zero-padded to two digits, so 3h 5m 9s becomes
        // 03, 05 and 09.
        TimeSpan time_left = TimeSpan.MinValue;
        if (CurDurationType == JalviRo.RatingDurationType.Weekly)
        {
            time_left = UserDataStorage.GetTimeUntilWeeklyRatingRefresh();
        }
        else
        {
            time_left = UserDataStorage.GetTimeUntilMonthlyRatingRefresh();
        }
        string description = string.Empty;
        if (time_left.Days > 0)
        {
            description = Localization.instance.Get("#rating_window_time_until_refresh_days");
            description = description.Replace("%day%", time_left.Days.ToString()).Replace("%hour%", time_left.Hours.ToString());
        }
        else
        {
            description = Localization.instance.Get("#rating_window_time_until_refresh_hours");
            string hours_str = time_left.Hours >= 10 ? time_left.Hours.ToString() : "0" + time_left.Hours.ToString();
            string minutes_str = time_left.Minutes >= 10 ? time_left.Minutes.ToString() : "0" + time_left.Minutes.ToString();
            string seconds_str = time_left.Seconds >= 10 ? time_left.Seconds.ToString() : "0" + time_left.Seconds.ToString();
            description = description.Replace("%hour%", hours_str).Replace("%minute%", minutes_str).Replace("%second%", seconds_str);
        }
        Refresh_TF.text = description;
    }

    /// <summary>
    /// Returns early if PvP is already shown. Otherwise it switches behind a fade and keeps the
    /// current duration. OnPveButtonClick mirrors this for PvE.
    /// </summary>
    private void OnPvpButtonClick()
    {
        if (CurRatingType == JalviRo.RatingType.PvP)
        {
            return;
        }
        Common.VoidDelegate funcToShowAfterTutorial = delegate {
            ShowRatingType(JalviRo.RatingType.PvP, CurDurationType);
            return;
        };
        WindowManager.instance.TweenWindowChangeFadeWithDelegate(funcToShowAfterTutorial, 1f, null);
    }

    private void OnPveButtonClick()
    {
        if (CurRatingType == JalviRo.RatingType.PvE)
        {
            return;
        }
        Common.VoidDelegate funcToShowAfterTutorial = delegate {
            ShowRatingType(JalviRo.RatingType.PvE, CurDurationType);
            return;
        };
        WindowManager.instance.TweenWindowChangeFadeWithDelegate(funcToShowAfterTutorial, 1f, null);
    }

    private void OnIdNetBtnClick()
    {
    }

    /// <summary>
    /// Returns early if Monthly is already selected, then reloads behind a fade with the current
    /// rating type. OnDailyButtonClick does the same for Weekly.
    /// </summary>
    private void OnMonthlyButtonClick()
    {
        if (CurDurationType == JalviRo.RatingDurationType.Monthly)
        {
            return;
        }
        Common.VoidDelegate funcToShowAfterTutorial = delegate {
            ShowRatingType(CurRatingType, JalviRo.RatingDurationType.Monthly);
            return;
        };
        WindowManager.instance.TweenWindowChangeFadeWithDelegate(funcToShowAfterTutorial, 1f, null);
    }

    private void OnDailyButtonClick()
    {
        if (CurDurationType == JalviRo.RatingDurationType.Weekly)
        {
            return;
        }
        Common.VoidDelegate funcToShowAfterTutorial = delegate {
            ShowRatingType(CurRatingType, JalviRo.RatingDurationType.Weekly);
            return;
        };
        WindowManager.instance.TweenWindowChangeFadeWithDelegate(funcToShowAfterTutorial, 1f, null);
    }

    private static Common.VoidDelegate dep;

    /// <summary>
    /// Hides the window after the fade and does not open the map, unlike HideRatingWindow with its
    /// default argument.
    /// </summary>
    private void onCloseButtonClick()
    {
        Common.VoidDelegate funcToShowAfterTutorial = delegate
        {
            WindowManager.HideWindow(NAME, true);
            return;
        };
        WindowManager.instance.TweenWindowChangeFadeWithDelegate(funcToShowAfterTutorial, 1f, null);
    }
    /// <summary>
    /// Hides the window immediately with no fade. By default it then opens MapWindow.
    /// </summary>
    public static void HideRatingWindow(bool show_map = true)
    {
        WindowManager.HideWindow(NAME, true);
        if (show_map)
        {
            WindowManager.ShowWindow(MapWindow.NAME, null, true, false, false, string.Empty);
        }
    }
    public override void Hide()
    {
        base.Hide();
    }

}
