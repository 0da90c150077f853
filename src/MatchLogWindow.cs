/*
 * Runs the PvP match log window. The left side shows the warlord, army strength, rage pips and
 * monthly PvP rating, and the right side shows a match list handled by a MatchElementsController.
 * Opening through ShowEmptyMatchLogWindow clears the list and disables input. With a server it
 * then asks for the match log and the opponents separately: RecieveMatchLog and RecieveOpponents
 * each clear their own static waiting flag, and whichever finds the other flag already cleared
 * calls ShowMatchLog. ShowMatchLog turns each opponent into an attackable match placed before the
 * logged matches, and ShowMatchesLogWindow fills the controller and reports the revenge count to
 * MapWindow. Opponents are cached in a static list and as account ids in UserDataStorage, so later
 * openings can reuse them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static JalviRo;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

/// <summary>
/// Static members reach the live window through the inherited instance, so every static receiver
/// below works on that single window object.
/// </summary>
public class MatchLogWindow : WindowScriptCore<MatchLogWindow>
{
    private GameObject _closeButton;
    private Transform _frame;
    private Transform _leftContainer;
    private Transform __rage;
    private List<UISprite> _rageSprites;
    private GameObject _plusButton;
    private Monster _warlordMonster;
    private UILabel _warlordLevel;
    private UILabel _Rating_TF;
    private UILabel _positionInRating_TF;
    private UILabel _strengthLabel;
    private DescriptionShower _strengthTip;
    private TabButton _RatingButton;
    private Transform _rightContainer;
    private Transform _TitleContainer;
    private UILabel _Center_TF;
    private UILabel _Title_TF;
    private UILabel _WinsCount_TF;
    private UISprite _background;
    private Transform _logContainer;
    private MatchElementsController _MatchesController;

    /// <summary>
    /// Kept static so network replies can check them without a window reference; Hide and the close
    /// button clear all three.
    /// </summary>
    public static bool WaitingForMatchLogToRecieve;
    public static bool WaitingForOpponentToRecieve;
    public static bool WaitingForPlayerRatingToRecieve;

    /// <summary>
    /// Holds each reply until the other one arrives; an empty opponent reply leaves
    /// recievedOpponents at its previous value.
    /// </summary>
    private static List<PVPMatch> recievedMatches;
    private static List<PVPPlayer> recievedOpponents;

    /// <summary>
    /// When non-null, ShowEmptyMatchLogWindow reuses this list instead of sending a request;
    /// ResetLastGeneratedOpponent sets it back to null.
    /// </summary>
    public static List<PVPPlayer> lastGeneratedPvPOpponents = null;

    public bool UseFakeOpponents;
    public List<string> fakeOpponentsIds;

    /// <summary>
    /// Set by SetMatchElementClickedInCamp so RecieveForgetCamp can later repeat that element's
    /// revenge click.
    /// </summary>
    private static MatchElement ClickedOnCampMatch = null;

    /// <summary>
    /// Every property of this kind looks up its child by hierarchy path on first use and caches it.
    /// Unity's == null is also true for destroyed objects, which causes a fresh lookup. If a path
    /// stops matching the prefab, Find returns null and the following .gameObject or GetComponent
    /// call throws.
    /// </summary>
    private GameObject closeButton
    {
        get
        {
            if (_closeButton == null)
            {
                _closeButton = transform.Find("CloseButton").gameObject;
            }
            return _closeButton;
        }
    }

    private Transform frame
    {
        get
        {
            if (_frame == null)
            {
                _frame = transform.Find("FramePanel/Frame");
            }
            return _frame;
        }
    }

    private Transform leftContainer
    {
        get
        {
            if (_leftContainer == null)
            {
                _leftContainer = transform.Find("LeftContainer");
            }
            return _leftContainer;
        }
    }

    private Transform _rage
    {
        get
        {
            if (__rage == null)
            {
                __rage = leftContainer.Find("Top/Rage");
            }
            return __rage;
        }
    }

    private List<UISprite> rageSprites
    {
        get
        {
            if (_rageSprites == null)
            {
                _rageSprites = new List<UISprite>();
                // Collects exactly five sprites, Rage_1 to Rage_5 in order, so list index 0 is the
                // first pip.
                Transform rageContainer = leftContainer.Find("Top/Rage/Rage_Container");
                for (int i = 1; i < 6; i++)
                {
                    _rageSprites.Add(rageContainer.Find("Rage_" + i).GetComponent<UISprite>());
                }
            }
            return _rageSprites;
        }
    }

    private GameObject plusButton
    {
        get
        {
            if (_plusButton == null)
            {
                _plusButton = leftContainer.Find("Top/Rage/PlusGemsButton").gameObject;
            }
            return _plusButton;
        }
    }

    private Monster warlordMonster
    {
        get
        {
            if (_warlordMonster == null)
            {
                _warlordMonster = leftContainer.Find("Middle/Monster").GetComponent<Monster>();
            }
            return _warlordMonster;
        }
    }

    private UILabel warlordLevel
    {
        get
        {
            if (_warlordLevel == null)
            {
                _warlordLevel = leftContainer.Find("Middle/Level/Label").GetComponent<UILabel>();
            }
            return _warlordLevel;
        }
    }

    private UILabel Rating_TF
    {
        get
        {
            if (_Rating_TF == null)
            {
                _Rating_TF = leftContainer.Find("Bottom/Rating/Label").GetComponent<UILabel>();
            }
            return _Rating_TF;
        }
    }

    private UILabel positionInRating_TF
    {
        get
        {
            if (_positionInRating_TF == null)
            {
                _positionInRating_TF = leftContainer.Find("Bottom/PositionInRating/Label").GetComponent<UILabel>();
            }
            return _positionInRating_TF;
        }
    }

    private UILabel strengthLabel
    {
        get
        {
            if (_strengthLabel == null)
            {
                _strengthLabel = leftContainer.Find("Bottom/Strength/Label").GetComponent<UILabel>();
            }
            return _strengthLabel;
        }
    }

    private DescriptionShower strengthTip
    {
        get
        {
            if (_strengthTip == null)
            {
                _strengthTip = leftContainer.Find("Bottom/Strength").GetComponent<DescriptionShower>();
            }
            return _strengthTip;
        }
    }

    private TabButton RatingButton {
        get {
            if (_RatingButton == null) {
                _RatingButton = leftContainer.Find("Bottom/PositionInRating/RatingButton").GetComponent<TabButton>();
            }
            return _RatingButton;
        }
    }

    private Transform rightContainer
    {
        get
        {
            if (_rightContainer == null)
            {
                _rightContainer = transform.Find("RightContainer");
            }
            return _rightContainer;
        }
    }

    private Transform TitleContainer
    {
        get
        {
            if (_TitleContainer == null)
            {
                _TitleContainer = rightContainer.Find("LogContainer/TitleContainer");
            }
            return _TitleContainer;
        }
    }

    private UILabel Center_TF
    {
        get
        {
            if (_Center_TF == null)
            {
                _Center_TF = TitleContainer.Find("Center_TF").GetComponent<UILabel>();
            }
            return _Center_TF;
        }
    }

    private UILabel Title_TF
    {
        get
        {
            if (_Title_TF == null)
            {
                _Title_TF = TitleContainer.Find("Title_TF").GetComponent<UILabel>();
            }
            return _Title_TF;
        }
    }

    private UILabel WinsCount_TF
    {
        get
        {
            if (_WinsCount_TF == null)
            {
                _WinsCount_TF = TitleContainer.Find("WinsCount_TF").GetComponent<UILabel>();
            }
            return _WinsCount_TF;
        }
    }

    private UISprite background
    {
        get
        {
            if (_background == null)
            {
                _background = rightContainer.Find("bg_right").GetComponent<UISprite>();
            }
            return _background;
        }
    }

    private Transform logContainer
    {
        get
        {
            if( _logContainer == null)
            {
                _logContainer = rightContainer.Find("LogContainer");
            }
            return _logContainer;
        }
    }

    private MatchElementsController MatchesController
    {
        get
        {
            if (_MatchesController == null)
            {
                _MatchesController = logContainer.GetComponent<MatchElementsController>();
            }
            return _MatchesController;
        }
    }

    /// <summary>
    /// Integers become label text through string concatenation, e.g. level 12 becomes "12".
    /// </summary>
    public void InitPlayersStats(MonsterData warlord, int strength)
    {
        warlordMonster.Data = warlord;
        warlordLevel.text = warlord.level + "";
        strengthLabel.text = strength + "";
    }

    /// <summary>
    /// Adds the world-space bound sizes of the title and wins labels component by component, e.g.
    /// (200,30,0) + (80,30,0) gives (280,60,0).
    /// </summary>
    public Vector3 TitleSize()
    {
        Vector3 Title = NGUIMath.CalculateAbsoluteWidgetBounds(Title_TF.transform).size;
        Vector3 Count = NGUIMath.CalculateAbsoluteWidgetBounds(WinsCount_TF.transform).size;

        return Title + Count;
    }

    /// <summary>
    /// Only the pips are redrawn here; the plus button's visibility is not updated.
    /// </summary>
    private void ResourcesChanged()
    {
        RecountRage();
    }

    private void RecountRage()
    {
        // The loop stops at whichever is smaller, the sprite count or MaxRage, so pips past
        // MaxRage keep their old colour. With Rage 2 and MaxRage 5, pips 0 and 1 turn white and
        // pips 2 to 4 turn grey.
        for (int i = 0; i < rageSprites.Count && i < UserDataStorage.MaxRage; i++)
        {
            rageSprites[i].color = i < UserDataStorage.Rage ? Color.white : Color.grey;
        }
    }

    /// <summary>
    /// Closes the window the same way the close button does, including the fade and the return to
    /// the map.
    /// </summary>
    public void FakeClose()
    {
        OnCloseButtonClicked();
    }

    public override void Show()
    {
        // Setup runs only when going from hidden to shown, so a second Show call refreshes
        // nothing; base.Show runs either way.
        if (!isShown)
        {
            TopPanel.instance.hide();
            SetPlayerRatingText();
            UpdateRatingButton();
            updateRageAddButtonState();
            RecountRage();
            MatchesController.ResetWaitForRefreshOpponents();

            Title_TF.text = Localization.instance.Get("#match_window_title");

            // Пересчитываем количество побед для следующего сундука
            JalviRo.CheckPvPStrikes();
            // GetLastStrike supplies the win count for the next reward after CheckPvPStrikes. In
            // the localized text, %count% becomes the current strikes and %next_count% becomes
            // that target, e.g. 2 and 5.
            int num_wins = PvPRewardsDataHelper.GetLastStrike();
            string text = Localization.instance.Get("#pvp_wins");
            text = text.Replace("%count%", UserDataStorage.pvpStrikes.ToString());
            text = text.Replace("%next_count%", num_wins.ToString());
            WinsCount_TF.text = text;
        }
        base.Show();
    }

    public override void Hide()
    {
        // Turns input back on, which ShowEmptyMatchLogWindow switched off while loading, and
        // brings the top panel back.
        if (isShown)
        {
            WaitingForPlayerRatingToRecieve = false;
            WaitingForMatchLogToRecieve = false;
            WaitingForOpponentToRecieve = false;
            WindowManager.EnableAllButtonsAndTutors();
            TopPanel.instance.show();

            MatchesController.ResetWaitForRefreshOpponents();
        }
        base.Hide();
    }

    public override void Resize()
    {
        base.Resize();
        // The layout hangs off the left screen edge. The right column starts 261 units to its
        // right, and the right background is the world width minus that column. The title is
        // centred between left edge + 256 and the right edge: with edges at -480 and 480, the
        // right container sits at -219 and the title at (-480 + 256 + 480) / 2 = 128.
        leftContainer.transform.position = new Vector3(Initializer.instance.LeftScreenPos(), leftContainer.transform.position.y, leftContainer.transform.position.z);
        rightContainer.transform.position = new Vector3(Initializer.instance.LeftScreenPos() + 261, rightContainer.transform.position.y, rightContainer.transform.position.z);
        frame.transform.localScale = new Vector3(Initializer.instance.GetWorldWidth() + 20, frame.transform.localScale.y + 2, frame.transform.localScale.z);
        background.transform.localScale = new Vector3(Initializer.instance.GetWorldWidth() - 261, background.transform.localScale.y + 2, background.transform.localScale.z);
        TitleContainer.transform.position = new Vector3((Initializer.instance.LeftScreenPos() + 256 + Initializer.instance.RightScreenPos()) / 2, TitleContainer.transform.position.y, TitleContainer.transform.position.z);
    }

    private void Start()
    {
        // Handlers are bound once in Start, so they exist before the first click as long as the
        // window object has started.
        ButtonEventListener.AddFunctionToButton(closeButton, OnCloseButtonClicked);
        ButtonEventListener.AddFunctionToButton(RatingButton.gameObject, OnRatingClicked);

        ButtonEventListener.AddFunctionToButton(_rage.gameObject, OnRageClick);
        ButtonEventListener.AddFunctionToButton(plusButton, OnPlusClick);
        strengthTip.tipString = Localization.instance.Get("#revenge_red_hand_descr");
    }

    private void OnRageClick()
    {
        // Clicks are ignored while a description tip is open, so a rage tap only closes the tip.
        if (DescriptionListener.isDescrShown)
        {
            return;
        }
        // если рага не полна и нет активного туториала, показываем форму покупки за гемы.
        if (UserDataStorage.Rage != UserDataStorage.MaxRage && !TutorialListener.HasShownTutorials)
        {
            // Asks for the missing amount, cast to int, e.g. MaxRage 5 and Rage 2 request 3.
            EnergyWindow.ShowRageWindow((int)(UserDataStorage.MaxRage - UserDataStorage.Rage));
        }
    }

    public void updateRageAddButtonState()
    {
        // The check uses inequality, so the button stays visible whenever rage differs from the
        // maximum, not only when it is below it.
        plusButton.gameObject.SetActive(UserDataStorage.Rage != UserDataStorage.MaxRage);
    }

    private void OnCloseButtonClicked()
    {
        WaitingForPlayerRatingToRecieve = false;
        WaitingForMatchLogToRecieve = false;
        WaitingForOpponentToRecieve = false;
        // The flags are cleared at once. Hiding this window and opening the map wait for the
        // delegate, which the fade tween runs, called here with 1f.
        Common.VoidDelegate del = new Common.VoidDelegate(() =>
        {
            WindowManager.HideWindow(NAME);
            WindowManager.ShowWindow(MapWindow.NAME, null, true);
        });
        WindowManager.instance.TweenWindowChangeFadeWithDelegate(del, 1f);
    }

    /// <summary>
    /// Unlike OnRageClick, this does not check for an open tip or active tutorials.
    /// </summary>
    private void OnPlusClick()
    {
        if (UserDataStorage.Rage != UserDataStorage.MaxRage)
        {
            EnergyWindow.ShowRageWindow((int)(UserDataStorage.MaxRage - UserDataStorage.Rage));
        }
    }

    private void OnRatingClicked() {
        RatingWindow.ShowRatingWindow(RatingType.PvP, RatingDurationType.Monthly);
    }

    // SHOW MATCH LOG
    private static void ShowMatchesLogWindow(List<PVPMatch> matches_data)
    {
        // The window is shown first so that instance and its child elements exist before they are
        // written.
        WindowManager.ShowWindow(NAME, null, false);
        bool no_matches = (matches_data == null || matches_data.Count == 0);
        Debug.LogWarning("no_matches " + no_matches);
        // The placeholder label shows only for a null or empty list; its text is set in both
        // cases.
        instance.Center_TF.enabled = no_matches;
        instance.Center_TF.text = Localization.instance.Get("#no_matches");

        // init playerStats
        MonsterData warlord = UserDataStorage.GetWarlordMonsterData();
        // The cast drops any fractional part of the army strength.
        int strength = (int) UserDataStorage.GetUserArmyStrength();
        instance.InitPlayersStats(warlord, strength);

        // Counts matches with Can_Revenge and sends the total to the map, e.g. 8 matches with 3
        // revengeable give 3; an empty log sends 0.
        int numRevenges = 0;
        if (!no_matches)
        {
            instance.MatchesController.Init(matches_data);
            //инициализация количества доступных реваншей
            for (int i = 0; i < matches_data.Count; i++)
            {
                if (matches_data[i].Can_Revenge)
                {
                    numRevenges++;
                }
            }

        }
        else
        {
            instance.MatchesController.RemoveAllItems();
        }

        MapWindow.SetRevengeCount(numRevenges);

    }


    /// <summary>
    /// Loading entry point: it shows the window in a waiting state, and the replies then complete
    /// it through RecieveMatchLog and RecieveOpponents.
    /// </summary>
    public static void ShowEmptyMatchLogWindow()
    {
        Debug.Log("ShowEmptyMatchLogWindow");
        MapWindow.ResetRevengeCount();
        WindowManager.ShowWindow(NAME, null, false);
        // сообщаем что сейчас загружаем лог матчей
        MatchLogWindow.instance.Center_TF.enabled = true;
        MatchLogWindow.instance.Center_TF.text = Localization.instance.Get("#wait_for_match_log");

        instance.MatchesController.RemoveAllItems();
        // The list scrolls back to its start and sliding is turned off while there are no items.
        instance.MatchesController.MoveToBasePosition();
        instance.MatchesController.EnableSlide(false);

        // init playerStats
        MonsterData warlord = UserDataStorage.GetWarlordMonsterData();
        int strength = (int)UserDataStorage.GetUserArmyStrength();
        instance.InitPlayersStats(warlord, strength);

        // Input stays disabled until the log is shown (ShowMatchLog) or Hide enables it again.
        WindowManager.DisableAllButtonsAndTutors();
        // Both flags must be set before any request, because RecieveOpponents can run
        // synchronously below and checks the match log flag.
        if (GameSettings.USE_SERVER)
        {
            WaitingForMatchLogToRecieve = true;
            WaitingForOpponentToRecieve = true;

            JalviRo.GetPvPMatchLog();

            // Drops the cached opponents so that a new set is requested instead of reused.
            if (UserDataStorage.ShouldResetOpponents())
            {
                ResetLastGeneratedOpponent();
            }
            if (lastGeneratedPvPOpponents != null)
            {
                // Cached opponents are delivered immediately. This clears only the opponent flag,
                // so the display still waits for the match log reply.
                RecieveOpponents(lastGeneratedPvPOpponents.ToArray());
            }
            else
            {
                // Without a cache, an empty stored id list asks for newly generated enemies.
                // Otherwise the same opponents are reloaded by account id, converting each
                // ObscuredString to a plain string.
                if (UserDataStorage.LastGeneratedOpponentIds == null || UserDataStorage.LastGeneratedOpponentIds.Count == 0)
                {
                    JalviRo.LoadPvPEnemiesForMatchLogWindow();
                }
                else
                {
                    var accs = UserDataStorage.LastGeneratedOpponentIds.ConvertAll<string>((ObscuredString obsc_str) => {
                        return obsc_str;
                    });
                    JalviRo.GetPvPPlayerByAccountId(accs);
                }
            }


        }
        else
        {
            // Without a server, it fills the window at once with eight fake matches and three fake
            // enemies.
            MatchLogWindow.instance.ShowMatchLog(FakeMatches(), PvPWindow.GetFakeEnemies(3));
        }
    }

    /// <summary>
    /// Reopens the window without new requests, so the controller keeps whatever items it held.
    /// </summary>
    public static void ShowPrevMatchesLogWindow()
    {
        MapWindow.ResetRevengeCount();
        WindowManager.ShowWindow(NAME, null, false);
    }

    public static void RecieveMatchLog(List<PVPMatch> matches)
    {
        WaitingForMatchLogToRecieve = false;
        recievedMatches = matches;
        if (!WaitingForOpponentToRecieve)
        {
            instance.ShowMatchLog(recievedMatches, recievedOpponents);
        }
    }

    // Триггер - либо в матч логовом окне есть нужные данные, либо в окне загрузки ждут оппонентов
    public static void RecieveOpponents(PVPPlayer[] opponents)
    {
        WaitingForOpponentToRecieve = false;
        // A null or empty reply still clears the flag and may go on to show the log with the
        // earlier opponents.
        if (opponents != null && opponents.Length > 0)
        {
            recievedOpponents = new List<PVPPlayer>(opponents);
            // Saves the account ids so the next opening can reload the same opponents after the
            // static cache is lost.
            UserDataStorage.LastGeneratedOpponentIds = recievedOpponents.ConvertAll<ObscuredString>((PVPPlayer op) => {
                return op.account_id;
            });
            lastGeneratedPvPOpponents = recievedOpponents;
        }
        else
        {
            Debug.LogError(NAME + " RecieveOpponent. opponent == null!");
        }
        if (!WaitingForMatchLogToRecieve)
        {
            instance.ShowMatchLog(recievedMatches, recievedOpponents);
        }
    }

    /// <summary>
    /// Refreshes opponents without the waiting flags. On an empty reply the controller gets the
    /// existing cache unchanged, which may be null.
    /// </summary>
    public static void RecieveRefreshedOpponents(PVPPlayer[] opponents) {
        if (opponents != null && opponents.Length > 0)
        {
            lastGeneratedPvPOpponents = new List<PVPPlayer>(opponents);
            UserDataStorage.LastGeneratedOpponentIds = lastGeneratedPvPOpponents.ConvertAll<ObscuredString>((PVPPlayer op) => {
                return op.account_id;
            });
        } else {
            Debug.LogError(NAME + " RecieveRefreshedOpponent. opponent == null!");
        }

        instance.MatchesController.RecieveRefreshedOpponent(lastGeneratedPvPOpponents);
    }

    private void ShowMatchLog(List<PVPMatch> matches_list, List<PVPPlayer> opponents)
    {
        // Input is turned back on here because the loading step disabled it.
        WaitForResultWindow.HideWaitForResultWindow();
        WindowManager.EnableAllButtonsAndTutors();

        List<PVPMatch> realmatchlist = new List<PVPMatch>();
        // Есть-ли противники
        if (opponents != null && opponents.Count > 0)
        {
            // Each opponent becomes a synthetic match with the local player attacking and revenge
            // off. Both sides' ratings and strengths are taken at this moment. With 3 opponents
            // and 5 logged matches the list has 8 entries, with the opponents at indexes 0 to 2.
            foreach (PVPPlayer o in opponents)
            {
                PVPMatch m = new PVPMatch();
                m.defencePVPPlayer = o;
                m.Opponent = o;
                m.isRevenge = 0;
                m.canRevenge = 0;
                m.thisIsDefencer = false;
                m.currentAttackerRating = RatingInfo.GetPlayerRating(RatingType.PvP, RatingDurationType.Monthly);
                m.currentDefenderRating = o.rating;
                m.currentAttackerStrength = UserDataStorage.GetUserArmyStrength();
                m.currentDefenderStrength = o.armyStrength;
                m.attack_pvp_player_account_id = JalviRo.GetAccountId();
                m.defence_pvp_player_account_id = o.account_id;

                realmatchlist.Add(m);
            }
        }
        // Logged matches follow the opponents in their received order; matches_list is
        // dereferenced, so it must not be null here.
        for (int i = 0; i < matches_list.Count; i++)
        {
            PVPMatch match = matches_list[i];
            bool is_realmatch = true;
            if (is_realmatch)
            {
                realmatchlist.Add(match);
            }
        }

        ShowMatchesLogWindow(realmatchlist);
    }

    public void DeleteMatch(string matchId)
    {
        MatchesController.DeleteMatch(matchId);
    }

    /// <summary>
    /// Builds eight matches with ids "1" to "8", each with the same two fake players, revenge
    /// allowed and a win for the current player; it needs at least two fake enemies.
    /// </summary>
    private static List<PVPMatch> FakeMatches()
    {
        List<PVPMatch> matches = new List<PVPMatch>();

        List<PVPPlayer> opponents = PvPWindow.GetFakeEnemies(3);

        for (int i = 1; i <= 8; i++)
        {
            PVPMatch match = new PVPMatch();
            match.matchID = i.ToString();
            match.defencePVPPlayer = opponents[0];
            match.attackPVPPlayer = opponents[1];
            match.canRevenge = 1;
            match.current_player_win = 1;
            matches.Add(match);
        }
        return matches;
    }

    public static void SetMatchElementClickedInCamp(MatchElement campMatch) {
        ClickedOnCampMatch = campMatch;
    }

    /// <summary>
    /// Repeats the revenge click on the element stored by SetMatchElementClickedInCamp, so that
    /// method must run first.
    /// </summary>
    public static void RecieveForgetCamp() {
        ClickedOnCampMatch.OnRevengeClick();
    }

    /// <summary>
    /// By default the map is opened after hiding; pass false to hide only.
    /// </summary>
    public static void HideMatchLogWindow(bool show_map = true){
        WindowManager.HideWindow(NAME);
        if (show_map) {
            WindowManager.ShowWindow(MapWindow.NAME, null, true);
        }
    }

    private void SetPlayerRatingText() {
        bool Rating_Available = UserDataStorage.Rating_Available;
        if (Rating_Available) {
            int position = RatingInfo.GetPlayerPosition(RatingType.PvP, RatingDurationType.Monthly);
            position = position + 1;    // 1й место в списке - это 0й элемент
            int rating = RatingInfo.GetPlayerRating(RatingType.PvP, RatingDurationType.Monthly);

            // After the increment, 0 means a stored position of -1 and shows "?", and a rating of
            // -1 also shows "?"; a stored position of 4 shows "5". If ratings are unavailable,
            // both labels keep their old text.
            string position_str = position == 0 ? "?" : position.ToString();
            string rating_str = rating == -1 ? "?" : rating.ToString();
            this.positionInRating_TF.text = position_str;
            this.Rating_TF.text = rating_str;
        }
    }

    public void RecieveRatingsListsCached() {
        UpdateRatingButton();
        SetPlayerRatingText();
    }

    /// <summary>
    /// The rating button is enabled only when ratings are available and the rating lists are
    /// cached; RecieveRatingsListsCached calls this again once they are.
    /// </summary>
    private void UpdateRatingButton() {
        bool Rating_Available = UserDataStorage.Rating_Available;
        bool RatingsListsCached = JalviRo.RatingsListsCachedAndReady;
        bool is_active = Rating_Available && RatingsListsCached;
        RatingButton.SetEnabled(is_active, false);
    }

    public static void RecievePlayerRating() {
        WaitingForPlayerRatingToRecieve = false;
        instance.SetPlayerRatingText();
    }

    public static bool CanShowMatchLog() {
        return WindowManager.instance.openedCount <= 1;     // Под окном с матчлогом будет только открытый локалбаттонс, больше ничего
    }

    /// <summary>
    /// The ids become an empty list, not null; ShowEmptyMatchLogWindow treats both alike and asks
    /// for new enemies.
    /// </summary>
    public static void ResetLastGeneratedOpponent() {
        Debug.Log("ResetLastGeneratedOpponent");
        lastGeneratedPvPOpponents = null;
        UserDataStorage.LastGeneratedOpponentIds = new List<ObscuredString>();
    }

    /// <summary>
    /// Passes the question on to the controller, whose wait state Show and Hide reset.
    /// </summary>
    public static bool WaitingForRefreshOpponent() {
        return instance.MatchesController.WaitingForRefreshOpponent();
    }
}
