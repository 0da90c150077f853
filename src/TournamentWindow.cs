/*
 * Shows the player's current tournament league: a header with the title and a refresh timer, a row
 * of stars for the league level, and a rating list run by TournamentElementController.
 * ShowTournamentWindow opens the window and asks for the league, from the server or as a fake
 * league when the server is off. It also schedules InitAfterShow 0.1 s later. Whichever of
 * RecievePlayerLeague and InitAfterShow runs second calls InitLeague, and the two static flags
 * decide which one that is. While the window is shown, a coroutine polls every 0.2 s and switches
 * between the normal list with its countdown and a refreshing state.
 */
using System;
using UnityEngine;
using static Common;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


public class TournamentWindow : WindowScriptCore<TournamentWindow> {

	/// <summary>
	/// League passed to RecievePlayerLeague; it stays null until one arrives or when the request
	/// failed, and InitLeague may clamp its level and set completed.
	/// </summary>
	public LeagueServerData PlayerLeague;
	/// <summary>
	/// Set by InitAfterShow; InitLeague reads its id and leagues_amount, and the polling coroutine
	/// skips its check while this is null.
	/// </summary>
	public TournamentData CurrentTournament;

	private const float UPDATE_TIME_INTERVAL = 0.2f;
	private static Color NORMAL_STAR_COLOR = new Color(1, 1, 1, 1);
	private static Color FADED_STAR_COLOR = new Color(0.3f, 0.3f, 0.3f, 1);
	/// <summary>
	/// True from ShowTournamentWindow until a league arrives or the window closes; InitAfterShow
	/// builds the league itself only when this is already false.
	/// </summary>
	public static bool WaitingForLeagueToRecieve = false;
	/// <summary>
	/// Set by ResizeElements and never cleared in this class, so after the first InitAfterShow
	/// every later RecievePlayerLeague builds the league at once.
	/// </summary>
	private static bool AnchorsInitedAndResized = false;


	#region prefab references

	/// <summary>
	/// Each reference in this region is found by child path on first access and cached; if a path
	/// stops matching, Find returns null and the chained GetComponent throws.
	/// </summary>
	private TournamentElementController _ElementsController;
	private TournamentElementController ElementsController {
		get {
			if(_ElementsController == null) {
				_ElementsController = transform.Find("TournamentElementContainer").GetComponent<TournamentElementController>();
			}
			return _ElementsController;
		}
	}

	private Transform _LeftElementBorder = null;
	private Transform LeftElementBorder {
		get {
			if(_LeftElementBorder == null) {
				_LeftElementBorder = transform.Find("LeftElementBorder");
			}
			return _LeftElementBorder;
		}
	}

	private Transform _RightElementBorder = null;
	private Transform RightElementBorder {
		get {
			if (_RightElementBorder == null) {
				_RightElementBorder = transform.Find("RightElementBorder");
			}
			return _RightElementBorder;
		}
	}

	private Transform _TopContainer = null;
	private Transform TopContainer {
		get {
			if (_TopContainer == null) {
				_TopContainer = transform.Find("TopContainer/Header");
			}
			return _TopContainer;
		}
	}

	private UISprite _Top_BG = null;
	private UISprite Top_BG {
		get {
			if (_Top_BG == null) {
				_Top_BG = TopContainer.Find("Top_BG").GetComponent<UISprite>();
			}
			return _Top_BG;
		}
	}


	private UILabel _Title_TF = null;
	private UILabel Title_TF {
		get {
			if (_Title_TF == null) {
				_Title_TF = TopContainer.Find("Title_TF").GetComponent<UILabel>();
			}
			return _Title_TF;
		}
	}

	private UILabel _Time_TF = null;
	private UILabel Time_TF {
		get {
			if (_Time_TF == null) {
				_Time_TF = TopContainer.Find("Time_TF").GetComponent<UILabel>();
			}
			return _Time_TF;
		}
	}

	private UILabel _LeagueName_TF = null;
	private UILabel LeagueName_TF {
		get {
			if (_LeagueName_TF == null) {
				_LeagueName_TF = RightContainer.Find("TopLeft/League_TF").GetComponent<UILabel>();
			}
			return _LeagueName_TF;
		}
	}

	private Transform _RightContainer = null;
	private Transform RightContainer {
		get {
			if (_RightContainer == null) {
				_RightContainer = transform.Find("RightContainer");
			}
			return _RightContainer;
		}
	}

	private TabButton _CloseButton = null;
	private TabButton CloseButton {
		get {
			if (_CloseButton == null) {
				_CloseButton = RightContainer.Find("TopRight/CloseButton").GetComponent<TabButton>();
			}
			return _CloseButton;
		}
	}

	private TabButton _questButton = null;
	private TabButton questButton {
		get {
			if (_questButton == null) {
				_questButton = RightContainer.Find("TopRight/QuestButton").GetComponent<TabButton>();
			}
			return _questButton;
		}
	}


	private TabButton _HelpButton = null;
	private TabButton HelpButton {
		get {
			if (_HelpButton == null) {
				_HelpButton = RightContainer.Find("TopRight/HelpButton").GetComponent<TabButton>();
			}
			return _HelpButton;
		}
	}


	private Transform _Stars_Container = null;
	private Transform Stars_Container {
		get {
			if (_Stars_Container == null) {
				_Stars_Container = RightContainer.Find("TopLeft/Stars_Container");
			}
			return _Stars_Container;
		}
	}

	/// <summary>
	/// Holds star_1 to star_5 in order, so index i is the star for level i + 1; the list is rebuilt
	/// whenever it is null or empty.
	/// </summary>
	private List<UISprite> _League_Stars = null;
	private List<UISprite> League_Stars {
		get {
			if (_League_Stars == null || _League_Stars.Count == 0) {
				_League_Stars = new List<UISprite>();
				for(int i = 1; i <= 5; i++) {
					UISprite star = Stars_Container.Find("star_" + i).GetComponent<UISprite>();
					_League_Stars.Add(star);
				}
			}
			return _League_Stars;
		}
	}

	private UILabel _LeagueNumber_TF = null;
	private UILabel LeagueNumber_TF {
		get {
			if (_LeagueNumber_TF == null) {
				_LeagueNumber_TF = Stars_Container.Find("LeagueNumber_TF").GetComponent<UILabel>();
			}
			return _LeagueNumber_TF;
		}
	}

	private UILabel _CenterText_TF = null;
	private UILabel CenterText_TF {
		get {
			if (_CenterText_TF == null) {
				_CenterText_TF = transform.Find("TopContainer/Header/CenterText_TF").GetComponent<UILabel>();
			}
			return _CenterText_TF;
		}
	}

	private UILabel _RefreshText_TF = null;
	private UILabel RefreshText_TF {
		get {
			if (_RefreshText_TF == null) {
				_RefreshText_TF = transform.Find("RefereshContainer/RefreshText_TF").GetComponent<UILabel>();
			}
			return _RefreshText_TF;
		}
	}

	private UILabel _RefreshTime_TF = null;
	private UILabel RefreshTime_TF {
		get {
			if (_RefreshTime_TF == null) {
				_RefreshTime_TF = transform.Find("RefereshContainer/RefreshTime_TF").GetComponent<UILabel>();
			}
			return _RefreshTime_TF;
		}
	}

	#endregion

	void Start () {
		ButtonEventListener.AddFunctionToButton(CloseButton.gameObject, onCloseButtonClick);
		ButtonEventListener.AddFunctionToButton(HelpButton.gameObject, onHelpButtonClick);
		ButtonEventListener.AddFunctionToButton(questButton.gameObject, onQuestButtonClicked);
	}

	/// <summary>
	/// Restarts itself by name after each wait, so StopCoroutine("UpdateTimeText") in Hide can stop
	/// it; Unity stops a coroutine by name only if it was started by that name.
	/// </summary>
	IEnumerator UpdateTimeText() {
		yield return new WaitForSeconds(UPDATE_TIME_INTERVAL);
		if(CurrentTournament != null) {
			CheckRefreshingState();
		}
		StartCoroutine("UpdateTimeText");
	}

	/// <summary>
	/// Refreshing state from the previous check; comparing against it means the list is rebuilt
	/// only when the state changes, not on every poll.
	/// </summary>
	private bool IsInRefreshingState = false;

	/// <summary>
	/// Switches between the countdown label and the refresh labels on every call, but touches the
	/// list only when the state changes. Entering refresh leaves only the player's own item and
	/// hides the list container. Leaving refresh rebuilds the list from PlayerLeague.players, if a
	/// league is loaded, and shows the container again. IsInRefreshingState starts false, so a
	/// first call made while not refreshing leaves the list alone.
	/// </summary>
	private void CheckRefreshingState(bool forceRefresh = false) {
		bool isRefreshing = UserDataStorage.TournamentIsRefreshing();
		bool needsRefreshing = IsInRefreshingState != isRefreshing;
		IsInRefreshingState = isRefreshing;

		RefreshText_TF.gameObject.SetActive(isRefreshing);
		RefreshTime_TF.gameObject.SetActive(isRefreshing);
		Time_TF.gameObject.SetActive(!isRefreshing);

		if (isRefreshing) {
			// Runs after the SetActive calls above, so on the final day its hiding of
			// RefreshTime_TF wins.
			SetRefreshingText();
			if(needsRefreshing) {
				ElementsController.InitWithOnlyThisPlayerItem();
			}
		} else {
			if (needsRefreshing  && PlayerLeague != null) {
				List<LeaguePlayerRating> playersRating = new List<LeaguePlayerRating>(PlayerLeague.players);
				ElementsController.Init(playersRating);
			}
			SetTimeString();
		}

		if(needsRefreshing) {
			ElementsController.gameObject.SetActive(!isRefreshing);
		}
	}


	private void SetTimeString() {
		string timerString = Localization.instance.Get("#tournament_window_time_until_refresh");
		TimeSpan fullTimeSpan = UserDataStorage.GetTimeUntilTournamentStartRefresh();
		string timeUntilEnd = MyUtil.GetShortTimeFormat(fullTimeSpan);
		timerString = timerString.Replace("%val%", timeUntilEnd);
		Time_TF.text = timerString;
	}

	/// <summary>
	/// Chooses the final-day or the regular localization keys; only the regular case keeps the time
	/// label, which shows the time until the refresh ends in place of %val%.
	/// </summary>
	private void SetRefreshingText() {
		bool isFinalTournamentDay = UserDataStorage.IsFinalTournamentDay();
		bool needsTimeRefreshing = false;

		string refreshText = string.Empty;
		string refreshTimeText = string.Empty;
		if(isFinalTournamentDay) {
			refreshText = "#tournament_day_end_tf_final_day";
			refreshTimeText = "#tournament_day_end_time_final_day";
			needsTimeRefreshing = false;
		} else {
			refreshText = "#tournament_day_end_tf";
			refreshTimeText = "#tournament_day_end_time";
			needsTimeRefreshing = true;
		}

		string refreshString = Localization.instance.Get(refreshText);
		string refreshTimeString = Localization.instance.Get(refreshTimeText);
		TimeSpan fullTimeSpan = UserDataStorage.GetTimeUntilTournamentEndRefresh();
		string timeUntilEnd = MyUtil.GetShortTimeFormat(fullTimeSpan);

		refreshTimeString = refreshTimeString.Replace("%val%", timeUntilEnd);

		RefreshText_TF.text = refreshString;
		RefreshTime_TF.text = refreshTimeString;
		RefreshTime_TF.gameObject.SetActive(needsTimeRefreshing);
	}



	/// <summary>
	/// The center message shows when forced, or when requested while no refresh is running; an
	/// empty league during a refresh keeps it hidden, and a migration error, passed with _force
	/// true, always shows it.
	/// </summary>
	void CheckCenterText(bool _active, bool _force) {
		bool isRefreshing = UserDataStorage.TournamentIsRefreshing();
		CenterText_TF.gameObject.SetActive(_force || (_active && !isRefreshing));
	}

	/// <summary>
	/// Within one fade transition, this closes the window, closes the backpack if it is open, shows
	/// the map and switches the quest window to tournament quests.
	/// </summary>
	private void onQuestButtonClicked() {
		VoidDelegate action = () => {
			onCloseButtonClick();
			if(BackPackWindow.IsInstantiatedAndShown()) {
				BackPackWindow.instance.OnCloseClick();
			}
			WindowManager.ShowWindow(MapWindow.NAME);
			QuestWindow.instance.ChangeStateToQuest(QuestData.QuestMetatype.Tournament);
		};
		WindowManager.instance.TweenWindowChangeFadeWithDelegate(action, 1);
	}

	/// <summary>
	/// Empties the list and clears the waiting flag right away; the window itself is hidden only in
	/// the fade callback.
	/// </summary>
	private void onCloseButtonClick() {
		ElementsController.RemoveAllItems();
		VoidDelegate action = () => {
			WindowManager.HideWindow(NAME);
		};
		WaitingForLeagueToRecieve = false;
		WindowManager.instance.TweenWindowChangeFadeWithDelegate(action, 1);
	}

	private void onHelpButtonClick() {
		if(CurrentTournament != null) {
			TournamentHelpWindow.ShowTournamentHelpWindow(CurrentTournament);
		} else {
			Debug.LogError("Current Tournament is null!");
		}
	}

	/// <summary>
	/// The waiting flag is set before the request, so a fake league delivered at once in the else
	/// branch clears it again. On the first opening that league is not built yet, because the
	/// elements are not resized; InitAfterShow builds it 0.1 s later.
	/// </summary>
	public static void ShowTournamentWindow() {
		WindowManager.ShowWindow(TournamentWindow.NAME, null, false, false, false);
		instance.ElementsController.RemoveAllItems();
		WaitingForLeagueToRecieve = true;
		instance.SetWindowView(false);

		if (GameSettings.USE_SERVER) {
			JalviRo.GetTournamentLeague();
		} else {
			instance.RecievePlayerLeague(LeagueServerData.GetFakeLeague(JalviRo.TournamentType.PVP, 2), JalviRo.GSErrorDescription.NoErrorDescription);
		}

		VoidDelegate action = () => {
			instance.InitAfterShow();
		};
		Initializer.WaitForProcedure(0.1f, action);

		TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.TOURNAMENT_WINDOW_OPENED);
	}

	/// <summary>
	/// Opens the window with the league header shown, without requesting a league or scheduling
	/// InitAfterShow.
	/// </summary>
	public static void ShowPrevTournamentWindow() {
		WindowManager.ShowWindow(TournamentWindow.NAME, null, false, false, false);
		instance.SetWindowView(true);
	}

	/// <summary>
	/// Resizes the list first, which sets AnchorsInitedAndResized, then shows the waiting message;
	/// a league that has already arrived is built here.
	/// </summary>
	private void InitAfterShow() {
		CurrentTournament = TournamentsDataHelper.GetActualTournament(JalviRo.TournamentType.NO);
		ResizeElements();


		Title_TF.text = CurrentTournament.GetName();
		CheckCenterText(true, false);
		CenterText_TF.text = Localization.instance.Get("#waiting_for_player_league_to_recieve");
		if(!WaitingForLeagueToRecieve) {
			InitLeague(JalviRo.GSErrorDescription.NoErrorDescription);
		}
	}

	/// <summary>
	/// Stores the league even when it is null; InitLeague treats a null league as the failure case,
	/// but runs only once the elements have been resized.
	/// </summary>
	public void RecievePlayerLeague(LeagueServerData league, JalviRo.GSErrorDescription operationResult) {
		WaitingForLeagueToRecieve = false;
		PlayerLeague = league;
		if(AnchorsInitedAndResized) {
			InitLeague(operationResult);
		}
	}

	#region Window manipulations

	/// <summary>
	/// The league name label is always hidden here; InitLeague fills in its text later but never
	/// shows it.
	/// </summary>
	private void SetWindowView(bool league_loaded) {
		Stars_Container.gameObject.SetActive(league_loaded);
		Time_TF.gameObject.SetActive(league_loaded);
		LeagueName_TF.gameObject.SetActive(false);
	}

	/// <summary>
	/// With a league, a level above the tournament's league count is clamped, so level 7 with 5
	/// leagues becomes 5 and is marked completed. The star panel fades out over 0.4 s, and 0.41 s
	/// later the stars, name, tooltip and title are swapped while it is invisible, then it fades
	/// back in. Without a league, a migration error forces the recalculation message, any other
	/// result shows the no-league text, and the list is emptied.
	/// </summary>
	private void InitLeague(JalviRo.GSErrorDescription operationResult) {
		List<LeaguePlayerRating> playersRating = new List<LeaguePlayerRating>();
		bool isEmpty = true;
		bool forceCenterText = false;
		string centerString = string.Empty;

		if (PlayerLeague != null) {
			if(PlayerLeague != null && PlayerLeague.level > CurrentTournament.leagues_amount) {
				PlayerLeague.level = Math.Min(PlayerLeague.level, CurrentTournament.leagues_amount);
				PlayerLeague.completed = true;
			}
			SetWindowView(true);
			Stars_Container.gameObject.SetActive(false);
			// The key is built from the tournament id and the clamped level; tournament 3 at level
			// 2 gives #tournament_3_league_2.
			string leagueName = Localization.instance.Get("#tournament_" + CurrentTournament.id + "_league_" + PlayerLeague.level);
			VoidDelegate action = () => {
				InitLeagueStars();
				LeagueName_TF.text = leagueName;
				Stars_Container.GetComponent<DescriptionShower>().tipString = leagueName;
				Title_TF.text = leagueName;
				Stars_Container.gameObject.SetActive(true);
				Holoville.HOTween.HOTween.To(Stars_Container.GetComponent<UIPanel>(), 0.4f, new Holoville.HOTween.TweenParms().Prop("alpha", 1));
			};
			Holoville.HOTween.HOTween.To(Stars_Container.GetComponent<UIPanel>(), 0.4f, new Holoville.HOTween.TweenParms().Prop("alpha", 0));
			Initializer.WaitForProcedure(0.41f, action);

			if (PlayerLeague.players != null && PlayerLeague.players.Length > 0) {
				playersRating = new List<LeaguePlayerRating>(PlayerLeague.players);
				isEmpty = false;
			} else {
				isEmpty = true;
				centerString = "#no_players_in_league_recieved";
			}
			ElementsController.Init(playersRating);
		} else {
			if(operationResult.ErrorCode == JalviRo.ErrorCodes.TournamentPlayersMigrationError) {
				centerString = "#league_recalculation_in_progress";
				forceCenterText = true;
			} else {
				centerString = "#no_league_recieced";
			}
			SetWindowView(false);
			isEmpty = true;
			ElementsController.RemoveAllItems();
		}
		CenterText_TF.text = Localization.instance.Get(centerString);
		CheckCenterText(isEmpty, forceCenterText);
	}

	/// <summary>
	/// Stars below the level are normal and the rest are faded; at level 2, stars 0 and 1 are
	/// bright and stars 2 to 4 are grey, and level 0 fades all five.
	/// </summary>
	private void InitLeagueStars() {
		LeagueNumber_TF.text = PlayerLeague.level.ToString();
		for(int i = 0; i < League_Stars.Count; i++) {
			bool isFaded = i >= PlayerLeague.level;
			League_Stars[i].color = isFaded ? FADED_STAR_COLOR : NORMAL_STAR_COLOR;
		}
	}

	/// <summary>
	/// The list width is the horizontal world distance between the two border markers, taken as
	/// absolute so their order does not matter.
	/// </summary>
	private void ResizeElements() {
		float width = Mathf.Abs(RightElementBorder.transform.position.x - LeftElementBorder.transform.position.x);
		ElementsController.SetElementWidth(width);
		AnchorsInitedAndResized = true;
	}

	public static Vector3 GetRightBorderPosition() {
		return TournamentWindow.instance.RightElementBorder.transform.position;
	}

	public static Vector3 GetLeftBorderPosition() {
		return TournamentWindow.instance.LeftElementBorder.transform.position;
	}

	public static Vector3 TopBorderPos() {
		return TournamentWindow.instance.Top_BG.transform.position;
	}

	#endregion

	public static void HideTournamentWindow(bool show_map = true) {
		WindowManager.HideWindow(TournamentWindow.NAME);
		if(show_map) {
			WindowManager.ShowWindow(MapWindow.NAME);
		}
	}

	/// <summary>
	/// The quest button appears only when a quest tournament is active. The refresh check runs once
	/// right away, so the labels are correct before the first poll.
	/// </summary>
	public override void Show() {
		base.Show();
		questButton.gameObject.SetActive(TournamentsDataHelper.GetActualTournament(JalviRo.TournamentType.QUEST) != null);
		CheckRefreshingState(true);
		StartCoroutine("UpdateTimeText");
	}

	/// <summary>
	/// Stops the polling before the base hide, then shows the daily reward if one is pending and
	/// the player info window is not open.
	/// </summary>
	public override void Hide() {
		WaitingForLeagueToRecieve = false;
		StopCoroutine("UpdateTimeText");
		base.Hide();
		if(UserDataStorage.HasDailyReward() && !PlayerInfoWindow.IsInstantiatedAndShown()) {
			DailyRewardWindow.instance.ShowDailyReward(false);
		}
	}
}
