using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Offline PvP: the practice rivals PvPWindow makes, and a won attack on one of them to its result.
public class PvPTests : IDisposable
{
	// A new player after the offline start, once the intro has started its level.
	public PvPTests()
	{
		TestGame.StartOffline(0);
		TestGame.RunUntil(() => UserDataStorage.currentLevel != null);
	}

	public void Dispose() { EngineHost.Reset(); }

	[Fact]
	public void WonOfflineAttackOnAFakeRivalPaysTheWinReward()
	{
		PvPWindow pvp = PvPWindow.instance;
		pvp.curEnemies = PvPWindow.GetFakeEnemies();
		var places = UserDataStorage.GetCurrentArmy().Select(m => m.ArmyPlace).OrderBy(p => p.x).ThenBy(p => p.y);
		Assert.Equal(3, pvp.curEnemies.Select(e => e.user_id).Distinct().Count());
		foreach (PVPPlayer rival in pvp.curEnemies)
		{
			Assert.Equal(places, rival.ArmyMonsterSaveData.Select(m => (Vector2)m.ArmyPlace).OrderBy(p => p.x).ThenBy(p => p.y));
			Assert.Contains(rival.ArmyMonsterSaveData, m => m.monster_id == rival.warlord_monster_id);
		}

		// What initPVPWindow sets before its window shows (the team panel cannot show its tiles here),
		// for a player whose last level was 1-1-2.
		TeamPanelWindow.instance.currentFightState = TeamPanelWindow.FightState.MULTIPLAYER;
		pvp.curState = PvPWindow.PvpState.PVP;
		var last = new MapLevelDataObscured(1, 1, 2, "Level", "Sector");
		UserDataStorage.currentLevel = NewLevelDataHelper.GetLevelData(last);
		UserDataStorage.currentLevel.mapLevel = last;
		float rage = UserDataStorage.Rage;
		double gold = UserDataStorage.Gold;

		pvp.fakeFight();
		TestGame.RunUntil(() => FieldController.isMultiplayer);
		FieldController.TryShowLevelEnded(true);
		TestGame.RunUntil(() => UserDataStorage.Gold != gold);

		Assert.Equal(rage - 1, UserDataStorage.Rage);
		Assert.True(LevelCompletedWindow.IsInstantiatedAndShown());
		Assert.Equal(gold + UserDataStorage.GetCoinsCountForPvPWin(), UserDataStorage.Gold);
	}
}
