using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Offline PvP from the map: the revenge button opens the match log with practice rivals
// (PvPWindow.GetFakeEnemies), a rival's Attack opens PvPWindow, and its Fight starts the battle.
public class PvPTests : IDisposable
{
	// A returning player whose PvP is open (rank 6, level 1-6-1 played), started again on the map.
	public PvPTests()
	{
		TestGame.StartReturning(() =>
		{
			UserDataStorage.dataobj.levels_completed.Add(MapLevelDataObscured.FirstLevel);
			UserDataStorage.dataobj.levels_completed.Add(MapLevelDataObscured.PvPUnlockLevel);
			UserDataStorage.dataobj.level = 6;
		});
	}

	public void Dispose() { EngineHost.Reset(); }

	static void Click(Transform button)
	{
		button.GetComponent<ButtonListener>().OnClick();
	}

	/// <summary> The map's revenge button, then Attack on the match log's first rival: PvPWindow with that rival; returns the rival's row. </summary>
	static MatchElement OpenRivalFromTheMatchLog()
	{
		Click(WindowScriptCore<MapWindow>.instance.transform.Find("RightButtonContainer/RevengeButton"));
		TestGame.RunUntil(() => MatchLogWindow.IsInstantiatedAndShown());
		TestGame.Frames(30);
		MatchElement rival = MatchLogWindow.instance.GetComponentsInChildren<MatchElement>().First(m => m.IsOpponent);
		Click(rival.transform.Find("AttackButton"));
		TestGame.RunUntil(() => PvPWindow.IsInstantiatedAndShown());
		TestGame.Frames(5);
		return rival;
	}

	static void Fight(bool win)
	{
		Click(PvPWindow.instance.transform.Find("BottomContainer/PlayButton"));
		TestGame.RunUntil(() => FieldController.isMultiplayer && BattlefieldWindow.IsInstantiatedAndShown());
		TestGame.Frames(30);
		FieldController.TryShowLevelEnded(win);
		TestGame.Frames(300);
	}

	[Fact]
	public void WonAttackOnARivalFromTheMapSpendsRageAndPaysTheWinGold()
	{
		float rage = UserDataStorage.Rage;
		double gold = UserDataStorage.Gold;

		MatchElement row = OpenRivalFromTheMatchLog();
		PVPPlayer rival = Assert.Single(PvPWindow.instance.curEnemies);
		Assert.True(PvPWindow.instance.transform.Find("TopContainer/PlayDays_TF").GetComponent<UILabel>().enabled); // the rival's last visit
		// the rival's strength, reckoned from its army as a revenge's is: in its match log row and the battle's strength bar
		float strength = MonsterDataHelper.GetListMonstersStrength(rival.ArmyMonsterSaveData);
		Assert.True(strength > 0);
		Assert.Equal(Mathf.RoundToInt(strength).ToString(), row.transform.Find("Strength_TF").GetComponent<UILabel>().text);
		Fight(true);
		Assert.Equal(((int)strength).ToString(), System.Text.RegularExpressions.Regex.Match(BattlefieldWindow.instance.transform.Find("Top_PvP/OpponentStrength_TF").GetComponent<UILabel>().text, @"\d+").Value);

		Assert.Equal(rage - 1, UserDataStorage.Rage);
		Assert.True(LevelCompletedWindow.IsInstantiatedAndShown());
		Assert.Equal(gold + UserDataStorage.GetCoinsCountForPvPWin(), UserDataStorage.Gold);
		// the last wins were yesterday's: this first win of the day, a PvP one, taken with OK starts today's count anew
		UserDataStorage.dataobj.lastVictoryTime = DateTime.Now.AddDays(-1);
		UserDataStorage.dataobj.today_wins_count = 3;
		TestGame.PressBackToMap();
		Assert.Equal(0, UserDataStorage.GetTodayWinsCount());
		TestGame.AssertNoExceptions();
	}

	// The defeat window's OK leads back to the map.
	[Fact]
	public void LostAttackOnARivalFromTheMapSpendsRageAndPaysNothing()
	{
		float rage = UserDataStorage.Rage;
		double gold = UserDataStorage.Gold;

		OpenRivalFromTheMatchLog();
		Fight(false);

		Assert.Equal(rage - 1, UserDataStorage.Rage);
		Assert.True(PvPDefeatWindow.IsInstantiatedAndShown());
		Assert.Equal(gold, UserDataStorage.Gold);
		Click(PvPDefeatWindow.instance.transform.Find("TopRight/OkButton"));
		TestGame.RunUntil(() => MapWindow.IsInstantiatedAndShown() && !FieldController.inField, 300);
		Assert.False(PvPDefeatWindow.IsInstantiatedAndShown());
		TestGame.AssertNoExceptions();
	}

	// A fight lost (the army fallen) and its OK pressed: the army is back on its places, also after a restart.
	[Fact]
	public void LostFightsOkPutsTheArmyBackOnItsPlaces()
	{
		string army = BattleTests.Army();
		OpenRivalFromTheMatchLog();
		Click(PvPWindow.instance.transform.Find("BottomContainer/PlayButton"));
		BattleTests.Fight();
		Assert.Empty(UserDataStorage.GetCurrentArmy());

		Click(PvPDefeatWindow.instance.transform.Find("TopRight/OkButton"));
		TestGame.RunUntil(() => MapWindow.IsInstantiatedAndShown() && !FieldController.inField, 300);
		Assert.Equal(army, BattleTests.Army());
		PlayerPrefs.Save(); // as Unity does when the game quits
		TestGame.StartOffline(30, Application.persistentDataPath);
		Assert.Equal(army, BattleTests.Army());
		TestGame.AssertNoExceptions();
	}

	// Without rage, Fight offers the rage refill instead of a battle.
	[Fact]
	public void FightWithoutRageOffersRageInsteadOfABattle()
	{
		UserDataStorage.Rage = 0;

		OpenRivalFromTheMatchLog();
		Click(PvPWindow.instance.transform.Find("BottomContainer/PlayButton"));
		TestGame.Frames(30);

		Assert.True(EnergyWindow.IsInstantiatedAndShown());
		Assert.False(FieldController.isMultiplayer);
		Assert.Equal(0, UserDataStorage.Rage);
	}
}
