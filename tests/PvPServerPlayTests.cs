using System;
using System.Linq;
using UnityEngine;
using Xunit;

// PvP in server play against the game-server stand-in (in-process, on a free port): two players,
// each a start with its own data folder on the one server, with PvP open (rank 6, level 1-6-1 played).
// B finds A through the server, wins, and the fight is in both match logs; tournaments and ratings
// count it.
public class PvPServerPlayTests : ServerPlayTest
{
	readonly string a, b, aId, bId; // the players' data folders and accounts

	public PvPServerPlayTests()
	{
		try
		{
			a = NewPlayer(out aId);
			b = NewPlayer(out bId);
		}
		catch
		{
			Dispose(); // xunit disposes only what it has made
			throw;
		}
	}

	public override void Dispose()
	{
		GameServer.Server.ClockShift = TimeSpan.Zero;
		base.Dispose();
	}

	static void Click(Transform button)
	{
		button.GetComponent<ButtonListener>().OnClick();
	}

	/// <summary> A new player who has played on to the PvP unlock, the progress kept on the server. </summary>
	string NewPlayer(out string account)
	{
		TestGame.StartServer(url, 0);
		TestGame.Press(WindowScriptCore<IntroWindow>.instance, "SkipButton");
		TestGame.RunUntilAnswered(() => FieldController.inField && UserDataStorage.currentLevel != null);
		TestGame.RealFrames(30);
		WindowScriptCore<BattlefieldWindow>.instance.GoToMap("first level left", false);
		UserDataStorage.dataobj.levels_completed.Add(MapLevelDataObscured.FirstLevel);
		UserDataStorage.dataobj.levels_completed.Add(MapLevelDataObscured.PvPUnlockLevel);
		UserDataStorage.dataobj.level = 6;
		// the map's offers answered before: the rate prompt, the running tournament's announcement
		UserDataStorage.RateGameWindowShowed = true;
		UserDataStorage.SetCurrentTournamentVisited();
		TestGame.RunUntilAnswered(() => !JalviRo.WaitingForCommitAnswer);
		UserDataStorage.SaveCurrentUserData();
		TestGame.RunUntilAnswered(() => !JalviRo.WaitingForCommitAnswer);
		account = JalviRo.GetAccountId();
		return Application.persistentDataPath;
	}

	/// <summary> The player of a data folder starts the game again: on the map, no level played in this run. </summary>
	void Start(string player)
	{
		TestGame.StartServer(url, 30, player);
	}

	/// <summary> The map's revenge button: the match log with the server's opponents and the player's matches. </summary>
	static MatchElement[] OpenMatchLog()
	{
		Click(WindowScriptCore<MapWindow>.instance.transform.Find("RightButtonContainer/RevengeButton"));
		TestGame.RunUntilAnswered(() => MatchLogWindow.IsInstantiatedAndShown() && !MatchLogWindow.WaitingForMatchLogToRecieve && !MatchLogWindow.WaitingForOpponentToRecieve);
		TestGame.RealFrames(10);
		return MatchLogWindow.instance.GetComponentsInChildren<MatchElement>();
	}

	/// <summary> The battle of the server's match is ended (won or lost), and its result and rewards come in. </summary>
	static PVPMatch EndFight(bool win)
	{
		TestGame.RunUntilAnswered(() => FieldController.isMultiplayer && BattlefieldWindow.IsInstantiatedAndShown() && JalviRo.currentPvPMatch != null);
		TestGame.RealFrames(10);
		PVPMatch match = JalviRo.currentPvPMatch;
		FieldController.TryShowLevelEnded(win);
		TestGame.RunUntilAnswered(() => (LevelCompletedWindow.IsInstantiatedAndShown() || PvPDefeatWindow.IsInstantiatedAndShown()));
		TestGame.RealFrames(60);
		return match;
	}

	/// <summary> The windows after a won fight pressed through, back on the map, the profile sent to the server. </summary>
	static void BackToTheMap()
	{
		TestGame.PressBackToMap();
		TestGame.RunUntilAnswered(() => !JalviRo.WaitingForCommitAnswer);
	}

	/// <summary> B attacks the opponent the server found for the match log (A) and wins; `before`: what B does on the map first. </summary>
	void BWinsAgainstA(Action before = null)
	{
		Start(b);
		before?.Invoke();
		MatchElement opponent = Assert.Single(OpenMatchLog(), m => m.IsOpponent);
		Assert.Equal(aId, opponent.Data.Opponent.account_id);
		Click(opponent.transform.Find("AttackButton"));
		TestGame.RunUntilAnswered(() => PvPWindow.IsInstantiatedAndShown() && !PvPWindow.WaitingPvPPlayerByAccountId);
		Click(PvPWindow.instance.transform.Find("BottomContainer/PlayButton"));
		EndFight(true);
		BackToTheMap();
	}

	[Fact]
	public void FightWithAPlayerTheServerFoundIsRecordedAndAvengedFromTheMatchLog()
	{
		// B, 1-7-1 played, opens 1-8's choose level window and closes it: the win pays and records none of 1-8-1's contracts
		Start(b);
		UserDataStorage.dataobj.levels_completed.Add(new MapLevelDataObscured("Level_1_7_1", "Sector"));
		UserDataStorage.SaveCurrentUserData();
		TestGame.RunUntilAnswered(() => !JalviRo.WaitingForCommitAnswer);
		BWinsAgainstA(() => MapTests.OpenAndCloseChooser(8));
		// 10% of A's gold (500) and the first win's strike reward (PvP_Rewards.xml)
		Assert.Equal(500 + 50 + 100, UserDataStorage.Gold);
		Assert.Empty(UserDataStorage.completedContracts);
		TestGame.AssertNoExceptions();

		Start(a);
		float rage = UserDataStorage.Rage;
		MatchElement match = Assert.Single(OpenMatchLog(), m => !m.IsOpponent);
		Assert.Equal(bId, match.Data.Opponent.account_id);
		Assert.True(match.Data.Can_Revenge);
		Click(match.transform.Find("RevengeButton"));

		Assert.True(EndFight(true).Is_Revenge);
		BackToTheMap();
		Assert.Equal(rage - 1, UserDataStorage.Rage);
		Assert.Equal(500 + 50 + 100, UserDataStorage.Gold); // the gold B took, won back, and the first win's strike reward
		TestGame.AssertNoExceptions();
	}

	// A lost fight is in the defender's log too, but gives no revenge and no rating.
	[Fact]
	public void LostFightGivesNoRevengeAndNoRating()
	{
		Start(b);
		Click(Assert.Single(OpenMatchLog(), m => m.IsOpponent).transform.Find("AttackButton"));
		TestGame.RunUntilAnswered(() => PvPWindow.IsInstantiatedAndShown() && !PvPWindow.WaitingPvPPlayerByAccountId);
		Click(PvPWindow.instance.transform.Find("BottomContainer/PlayButton"));
		EndFight(false);
		Assert.True(PvPDefeatWindow.IsInstantiatedAndShown());

		Start(a);
		MatchElement match = Assert.Single(OpenMatchLog(), m => !m.IsOpponent);
		Assert.Equal(bId, match.Data.Opponent.account_id);
		Assert.False(match.Data.Can_Revenge);
		Assert.False(match.transform.Find("RevengeButton").gameObject.activeSelf);
		TestGame.RunUntilAnswered(() => JalviRo.RatingsListsCachedAndReady);
		Assert.All(JalviRo.GetCachedRatingsList(JalviRo.RatingType.PvP, JalviRo.RatingDurationType.Monthly), p => Assert.Equal(0, p.rating));
	}

	// A player attacked and beaten starts: the map's revenge badge shows the revenge waiting.
	[Fact]
	public void AttackedPlayersMapShowsTheRevengesWaiting()
	{
		BWinsAgainstA();
		Start(a);
		Transform revenge = WindowScriptCore<MapWindow>.instance.transform.Find("RightButtonContainer/RevengeButton");
		TestGame.RunUntilAnswered(() => !MapWindow.WaitingForRevengeCount);
		Assert.Equal("1", revenge.Find("Pimp_TF").GetComponent<UILabel>().text);
		Assert.True(revenge.Find("Pimp").GetComponent<UISprite>().enabled);
		TestGame.AssertNoExceptions();
	}

	// A's match log after B's two attacks: the defence B won reads as lost, the one B lost as won.
	[Fact]
	public void MatchLogRowsReadThePlayersOwnResult()
	{
		BWinsAgainstA();
		Click(Assert.Single(OpenMatchLog(), m => m.IsOpponent).transform.Find("AttackButton"));
		TestGame.RunUntilAnswered(() => PvPWindow.IsInstantiatedAndShown() && !PvPWindow.WaitingPvPPlayerByAccountId);
		Click(PvPWindow.instance.transform.Find("BottomContainer/PlayButton"));
		EndFight(false);

		Start(a);
		MatchElement[] defences = OpenMatchLog().Where(m => !m.IsOpponent).ToArray();
		Assert.Equal("Match lost", defences.Single(m => m.Data.Can_Revenge).transform.Find("Result_TF").GetComponent<UILabel>().text);
		Assert.Equal("Match won", defences.Single(m => !m.Data.Can_Revenge).transform.Find("Result_TF").GetComponent<UILabel>().text);
		TestGame.AssertNoExceptions();
	}

	[Fact]
	public void TournamentWindowShowsThePlayersLeaguePlaceAndTheDaysRewardIsTakenOnce()
	{
		// at noon on the server, away from the day's last hour, when the window shows only the refresh
		TimeSpan noon = TimeSpan.FromHours(12) - DateTime.UtcNow.TimeOfDay;
		GameServer.Server.ClockShift = noon;
		BWinsAgainstA();
		Start(a);
		Click(TopPanel.instance.transform.Find("Top/PvP_Tournament"));
		TestGame.RunUntilAnswered(() => !TournamentWindow.WaitingForLeagueToRecieve);
		TestGame.RealFrames(30);
		TournamentElement[] rows = TournamentWindow.instance.GetComponentsInChildren<TournamentElement>();
		Assert.Equal(new[] { bId, aId }, rows.Select(r => r.Data.account_id));
		Assert.Equal("2", rows.Single(r => r.Data.account_id == aId).Place_TF.text);
		TestGame.AssertNoExceptions();

		// the next day: B, first of the league, has the first place's reward (50 gold) waiting
		GameServer.Server.ClockShift = noon + TimeSpan.FromDays(1);
		Start(b);
		double gold = UserDataStorage.Gold;
		TestGame.RunUntilAnswered(() => TournamentRewardWindow.IsInstantiatedAndShown());
		TestGame.RealFrames(5);
		Transform ok = TournamentRewardWindow.instance.transform.Find("Bottom/OkButton");
		Click(ok);
		Click(ok);
		TestGame.RealFrames(60);
		Assert.Equal(gold + 50, UserDataStorage.Gold);
		Start(b);
		TestGame.RunUntilAnswered(() => !MapWindow.WaitingForCustomRewards);
		Assert.False(UserDataStorage.HasTournamentRewards());
		Assert.Equal(gold + 50, UserDataStorage.Gold);
		TestGame.AssertNoExceptions();

		// the tournament's last day (Events.xml: 31.12.2037, within the client's 32-bit clock): B takes the day before's
		// reward and wins again; the day after, A, second of the league, reads the final results: the final
		// columns' top place (20 gems) and its place as a share of the team of ten (top 10%), in both languages
		TimeSpan lastDay = new DateTime(2037, 12, 31, 12, 0, 0, DateTimeKind.Utc) - DateTime.UtcNow;
		GameServer.Server.ClockShift = lastDay;
		Start(b);
		TestGame.RunUntilAnswered(() => TournamentRewardWindow.IsInstantiatedAndShown());
		TestGame.RealFrames(5);
		Click(TournamentRewardWindow.instance.transform.Find("Bottom/OkButton"));
		TestGame.RealFrames(60);
		BWinsAgainstA();
		GameServer.Server.ClockShift = lastDay + TimeSpan.FromDays(1);
		Start(a);
		TestGame.RunUntilAnswered(() => TournamentRewardWindow.IsInstantiatedAndShown());
		TestGame.RealFrames(5);
		Transform final = TournamentRewardWindow.instance.transform;
		Assert.EndsWith(Localization.instance.Get("#tournament_reward_final").Replace("%val%", "4383"), final.Find("Top/Title_TF").GetComponent<UILabel>().text);
		Assert.Equal("20", final.Find("Center/RewardContainer/RewardCount_TF").GetComponent<UILabel>().text);
		Assert.Equal(new LevelReward(20, "gems").GetInterfaceSpriteByType(), final.Find("Center/RewardContainer/Reward_Sprite").GetComponent<UISprite>().spriteName);
		Assert.Equal("Your place: top 10% of your league", final.Find("Bottom/DescrContainer/League_Result/League_TF").GetComponent<UILabel>().text);
		TestGame.AssertNoExceptions();
		// the language chosen (as the More window keeps it) is Russian at A's next start, the rewards still waiting
		Localization.instance.SetPreferedLanguage(Language.Russian);
		PlayerPrefs.Save();
		Start(a);
		TestGame.RunUntilAnswered(() => TournamentRewardWindow.IsInstantiatedAndShown());
		TestGame.RealFrames(5);
		Assert.Equal("Ваше место: лучшие 10% лиги", TournamentRewardWindow.instance.transform.Find("Bottom/DescrContainer/League_Result/League_TF").GetComponent<UILabel>().text);
		TestGame.AssertNoExceptions();
	}

	[Fact]
	public void RatingsListShowsThePlayersOwnPlace()
	{
		BWinsAgainstA();
		BWinsAgainstA();
		Assert.Equal(2, UserDataStorage.pvpStrikes); // a paid win adds one to the wins in a row
		Start(a);
		RatingElement[] rows = OpenRatings();
		RatingElement mine = rows.Single(r => r.Data.accountId == aId), winner = rows.Single(r => r.Data.accountId == bId);
		Assert.Equal("2", mine.Place_TF.text);
		Assert.Equal("1", winner.Place_TF.text);
		Assert.Equal(2 * 9, winner.Data.rating); // for each win the square root of A's army strength (83)
		// B's info from his row: nobody outranks him, first in the week's and the month's PvP places
		Click(winner.Info_Sprite.transform);
		TestGame.RunUntilAnswered(() => PlayerInfoWindow.IsInstantiatedAndShown() && !PlayerInfoWindow.WaitingPvPPlayerByAccountId && !PlayerInfoWindow.WaitingPlayerAchievByAccountId);
		Assert.Equal("1", PlayerInfoWindow.instance.transform.Find("TopContainer/PvP_Info/PvP_tf").GetComponent<UILabel>().text);
		Assert.Equal("1", PlayerInfoWindow.instance.transform.Find("TopContainer/PvE_Info/PvE_tf").GetComponent<UILabel>().text);
		PlayerInfoWindowItem streak = PlayerInfoWindow.instance.GetComponentsInChildren<PlayerInfoWindowItem>().Single(i => i.curType == ArchievementsType.LONGESTSTRIKE);
		Assert.Equal("Longest win streak: 2", streak.transform.Find("Achievement_TF").GetComponent<UILabel>().text);
		TestGame.AssertNoExceptions();

		// B attacks A from A's row: a free fight, won, leaves B's wins in a row as they were
		Start(b);
		Click(OpenRatings().Single(r => r.Data.accountId == aId).AttackButton.transform);
		EndFight(true);
		BackToTheMap();
		Assert.Equal(2, UserDataStorage.pvpStrikes);
		TestGame.AssertNoExceptions();
	}

	/// <summary> The map's rating button: the rating window with the server's lists. </summary>
	static RatingElement[] OpenRatings()
	{
		TestGame.RunUntilAnswered(() => JalviRo.RatingsListsCachedAndReady);
		Click(WindowScriptCore<MapWindow>.instance.transform.Find("RightButtonContainer/RatingButton"));
		TestGame.RealFrames(30);
		TestGame.RunUntilAnswered(() => RatingWindow.IsInstantiatedAndShown() && !RatingWindow.WaitingForRatingsListToRecieve);
		TestGame.RealFrames(10);
		return RatingWindow.instance.GetComponentsInChildren<RatingElement>();
	}
}
