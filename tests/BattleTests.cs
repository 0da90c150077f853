using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Level battles played as the player plays them: the battle window's move button (AutoMoveForward,
// what a tap calls) is pressed whenever the army stands still, through moves, paused melee and
// strikes, until the level ends and LevelCompletedWindow opens.
public class BattleTests : IDisposable
{
	public void Dispose() { EngineHost.Reset(); }

	internal static LevelCompletedWindow Fight()
	{
		TestGame.RunUntil(() =>
		{
			if (BattlefieldWindow.IsInstantiatedAndShown() && FieldController.instance != null && !FieldController.LevelEnded && !FieldController.instance.movementModule.isMoving)
				BattlefieldWindow.AutoMoveForward();
			return LevelCompletedWindow.IsInstantiatedAndShown();
		}, 5000);
		LevelCompletedWindow shown = WindowScriptCore<LevelCompletedWindow>.instance;
		TestGame.Frames(300);
		return shown;
	}

	// A new player: level 1 is won and leads straight to level 2, whose victory the window shows with its rewards.
	[Fact]
	public void ArmyKillsTheEnemiesAndTheWindowShowsTheVictoryRewards()
	{
		TestGame.StartOffline(0);

		LevelCompletedWindow window = Fight();

		Assert.Equal(MapLevelDataObscured.SecondLevel, UserDataStorage.currentLevel.mapLevel);
		Assert.True(FieldController.JustWon);
		Assert.Empty(FieldController.instance.FightingEnemies());
		Assert.True(window.transform.Find("Victory").gameObject.activeSelf);
		// level 2's gold and healing potion; the last card offers the ticket lot whose level-gold booster would add to the collected gold
		Assert.Equal(new[] { "GOLD:60", "ITEM:1", "GOLD:5", "LevelGold:20" }, window.transform.Find("Victory/Rewards").GetComponentsInChildren<LevelCompletedReward>()
			.Select(c => c.Data != null ? c.Data.Type + ":" + c.Data.quantity : c.Booster.currentType + ":" + c.Booster.boostCount));
	}

	// A returning player replays level 3, whose level-20 direwolves outlast the army.
	[Fact]
	public void StrongEnemiesKillTheArmyAndTheWindowShowsDefeat()
	{
		MapLevelDataObscured third = new MapLevelDataObscured("Level_1_1_3", "Sector");
		TestGame.StartReturning(() =>
		{
			foreach (MapLevelDataObscured played in new[] { MapLevelDataObscured.FirstLevel, MapLevelDataObscured.SecondLevel, third })
				UserDataStorage.SetLevelCompleted(NewLevelDataHelper.GetLevelData(played));
		}, 0);
		UserDataStorage.SaveUserBeforeLevelStart();
		BattlefieldWindow.ShowBattleWindow(third);

		LevelCompletedWindow window = Fight();

		Assert.False(FieldController.JustWon);
		Assert.Empty(FieldArmyController.instance.FightingArmy());
		Assert.Equal(3, FieldController.instance.EnemyMonsters.Count(m => m.health > 0));
		Assert.True(window.transform.Find("Defeat").gameObject.activeSelf);
		Assert.False(window.transform.Find("Victory").gameObject.activeSelf);
	}
}
