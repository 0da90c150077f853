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
			return LevelCompletedWindow.IsInstantiatedAndShown() || PvPDefeatWindow.IsInstantiatedAndShown();
		}, 5000);
		LevelCompletedWindow shown = WindowScriptCore<LevelCompletedWindow>.instance;
		TestGame.Frames(300);
		return shown;
	}

	/// <summary>A point's screen x (pixels from the left of the 1280 wide screen) as the battle's camera shows it.</summary>
	static float ScreenX(Vector3 point)
	{
		float left = Initializer.UI_camera.ScreenToWorldPoint(Vector3.zero).x, right = Initializer.UI_camera.ScreenToWorldPoint(new Vector3(Screen.width, 0f, 0f)).x;
		return (point.x - left) / (right - left) * Screen.width;
	}

	/// <summary>At the start of the given level: its enemies stand ahead of the army, on screen right of the army's front
	/// (541 at a run's first level; a level that kept the last one's scroll drew them at 343-541, or at 46).</summary>
	static void AssertEnemiesAheadAtTheStartOf(MapLevelDataObscured level)
	{
		TestGame.RunUntil(() =>
		{
			bool started = UserDataStorage.currentLevel != null && UserDataStorage.currentLevel.mapLevel == level && FieldController.inField;
			if (!started && BattlefieldWindow.IsInstantiatedAndShown() && FieldController.instance != null && !FieldController.LevelEnded && !FieldController.instance.movementModule.isMoving)
				BattlefieldWindow.AutoMoveForward();
			return started && FieldController.instance.EnemyMonsters.Count > 0;
		}, 5000);
		float front = FieldArmyController.instance.ArmyUnits.Max(u => ScreenX(u.transform.position));
		Assert.Equal(541, front);
		Assert.All(FieldController.instance.EnemyMonsters, e => Assert.InRange(ScreenX(e.transform.position), front + 1, Screen.width));
	}

	// The battle's items button opens the item shop in the fight: its defence potion (Items.xml row 9) is used there
	// (its use window confirmed), raising each army monster's defence by its 20%, as its text over the monster reads
	// (+1, not +1.8000001; none where it adds 0), and the shop is closed.
	static void UseDefencePotion()
	{
		int n = 0;
		TestGame.RunUntil(() =>
		{
			if (++n % 60 == 0) TestGame.Press(WindowScriptCore<BattlefieldWindow>.instance, "BottomLeft/ItemsButton");
			return ShopWindow.IsInstantiatedAndShown();
		});
		TestGame.Frames(30);
		TestGame.Press(ShopWindow.instance.itemsWindow, "Items/item_9/Button");
		TestGame.Frames(10);
		TestGame.Press(ItemUsageWindow.instance, "UseButton");
		TestGame.Frames(30); // a unit's buff each 0.2 s
		Assert.Equal(FieldArmyController.instance.ArmyUnits.Select(u => (int)((int)u.Data.defence * 0.2f)), FieldArmyController.instance.ArmyUnits.Select(u => u.Data.defence_buff));
		Assert.Equal(new[] { "", "+1 Defence", "+1 Defence" }, FieldArmyController.instance.ArmyUnits.Select(u => u.transform.Find("BUFF_EffectText").GetComponent<UILabel>().text));
		TestGame.Press(ShopWindow.instance, "Bottom/BackButton");
		TestGame.Frames(60);
	}

	// A new player: level 1 is won and leads straight to level 2, whose victory the window shows with its rewards; the
	// coin bag that a killed enemy drops on level 1 lands on its tile, and each level's enemies stand ahead of the army
	// at its start, level 2's and, from the map, 1-5-2's. Past 1-6-1 (HARD_ENEMY_STATS_LEVEL, from level 2 on, as it
	// changes what level 1 drops), a clean win on a level not yet done adds 0.02 to the enemies' stats share (a floor of
	// 0.5 made it 0.5 at once, enemies at +100%, and 1-1-3 never ended). The start army wins 1-1-3 at its first play (an
	// early level lost restarts), at rank 5 with the defence potion used in the fight, and, further on the story (its
	// levels up to 1-5-1 done), 1-5-2, the brute alone.
	[Fact]
	public void ArmyKillsTheEnemiesAndTheWindowShowsTheVictoryRewards()
	{
		TestGame.StartOffline(0);

		RewardItem bag = null;
		TestGame.RunUntil(() =>
		{
			if (BattlefieldWindow.IsInstantiatedAndShown() && FieldController.instance != null && !FieldController.LevelEnded && !FieldController.instance.movementModule.isMoving)
				BattlefieldWindow.AutoMoveForward();
			return (bag = FieldCreator.instance.FieldItems.OfType<RewardItem>().FirstOrDefault()) != null;
		}, 5000);
		TestGame.Frames(15); // its jump
		Assert.True(FieldCreator.instance.FieldTiles.Single(t => t.Coords == bag.Coords).Collided(bag.transform.position));
		AssertEnemiesAheadAtTheStartOf(MapLevelDataObscured.SecondLevel);
		UserDataStorage.SetLevelCompleted(NewLevelDataHelper.GetLevelData(MapLevelDataObscured.HARD_ENEMY_STATS_LEVEL));
		LevelCompletedWindow window = Fight();
		Assert.Equal(0.02f, UserDataStorage.EnemiesStatsCoeff, 0.001f);

		Assert.Equal(MapLevelDataObscured.SecondLevel, UserDataStorage.currentLevel.mapLevel);
		Assert.True(FieldController.JustWon);
		Assert.Empty(FieldController.instance.FightingEnemies());
		Assert.True(window.transform.Find("Victory").gameObject.activeSelf);
		// level 2's gold and healing potion; the last card offers the ticket lot whose level-gold booster would add to the collected gold
		Assert.Equal(new[] { "GOLD:60", "ITEM:1", "GOLD:5", "LevelGold:20" }, window.transform.Find("Victory/Rewards").GetComponentsInChildren<LevelCompletedReward>()
			.Select(c => c.Data != null ? c.Data.Type + ":" + c.Data.quantity : c.Booster.currentType + ":" + c.Booster.boostCount));
		Assert.Equal("+1", window.transform.Find("Victory/Rewards").GetComponentsInChildren<LevelCompletedReward>().Last().transform.Find("BoostLabel").GetComponent<UILabel>().text); // 20% of 5

		// the capture window's capture-all button, on dice where the imp's roll (0.6) fails: its card shows the fail effect
		TestGame.PressResultsUntil(CaptureInfoWindow.IsInstantiatedAndShown);
		TestGame.Frames(30);
		TestGame.SeedDice(0);
		TestGame.Press(WindowScriptCore<CaptureInfoWindow>.instance, "Bottom/SmallItemButton");
		TestGame.Frames(30);
		MonsterCaptured card = WindowScriptCore<CaptureInfoWindow>.instance.GetComponentsInChildren<MonsterCaptured>().Single();
		Assert.Equal(MonsterCaptured.State.Failed, card.state);
		Assert.Equal(new[] { "CAPTURE_FAIL" }, card.transform.Cast<Transform>().Select(t => t.name).Where(n => n.StartsWith("CAPTURE")));
		TestGame.PressBackToMap();
		UserDataStorage.dataobj.level = 5; // the rank that unlocks the defence potion, one of which is in the bag
		ItemData potion = UserDataStorage.GetUpdatedItem(9);
		potion.isUnlocked = true;
		potion.count = 1;
		OffersTests.WinThirdLevel(UseDefencePotion);
		Assert.Equal(0, UserDataStorage.GetUpdatedItem(9).count);
		TestGame.Press(WindowScriptCore<CollectInfoWindow>.instance, "ContainerAnchor/ItemsContainer/premium_0");
		TestGame.Frames(30);
		TestGame.Press(PremiumChestUnlockWindow.instance, "ButtonsPanel/DestroyButton"); // its premium chest "later"
		TestGame.Frames(60);
		TestGame.PressBackToMap();
		foreach (string level in new[] { "2_1", "2_2", "2_3", "3_1", "3_2", "3_3", "4_1", "4_2", "5_1" })
			UserDataStorage.SetLevelCompleted(NewLevelDataHelper.GetLevelData(new MapLevelDataObscured("Level_1_" + level, "Sector")));
		UserDataStorage.SaveUserBeforeLevelStart();
		MapLevelDataObscured brute = new MapLevelDataObscured("Level_1_5_2", "Sector");
		BattlefieldWindow.ShowBattleWindow(brute);
		AssertEnemiesAheadAtTheStartOf(brute);
		Fight();
		Assert.True(FieldController.JustWon);
		Assert.DoesNotContain(7, UserDataStorage.KnownMonstersIDs);
		TestGame.AssertNoExceptions();
	}

	/// <summary> The army's monsters and their places. </summary>
	internal static string Army()
	{
		return string.Join(",", UserDataStorage.GetCurrentArmy().Select(m => m.real_id + "@" + m.ArmyPlace).OrderBy(s => s));
	}

	// A returning player who has played the story up to 1-8-1 plays it (or replays it): its brute and alpha wolf outlast
	// the start army.
	static void PlayAlphaWolfLevel(bool replay)
	{
		MapLevelDataObscured wolf = new MapLevelDataObscured("Level_1_8_1", "Sector");
		TestGame.StartReturning(() =>
		{
			foreach (string level in new[] { "1_1", "1_2", "1_3", "2_1", "2_2", "2_3", "3_1", "3_2", "3_3", "4_1", "4_2", "5_1", "5_2", "6_1", "6_2", "7_1", "8_1" }.SkipLast(replay ? 0 : 1))
				UserDataStorage.SetLevelCompleted(NewLevelDataHelper.GetLevelData(new MapLevelDataObscured("Level_1_" + level, "Sector")));
			MonsterTests.Own(4);
		}, 0);
		UserDataStorage.SaveUserBeforeLevelStart();
		BattlefieldWindow.ShowBattleWindow(wolf);
	}

	// A first play, its enemies' stats following the army's health share: the fight ends (with a floor of -0.5 it stood still).
	// Back on the map the army is rearranged by drags, as after a win (the defeat had left moves off).
	[Fact]
	public void StrongEnemiesKillTheArmyAndTheWindowShowsDefeat()
	{
		PlayAlphaWolfLevel(false);

		LevelCompletedWindow window = Fight();

		Assert.False(FieldController.JustWon);
		Assert.Empty(FieldArmyController.instance.FightingArmy());
		Assert.Contains(FieldController.instance.EnemyMonsters, m => m.health > 0);
		Assert.True(window.transform.Find("Defeat").gameObject.activeSelf);
		Assert.False(window.transform.Find("Victory").gameObject.activeSelf);

		// back on the map through the defeat panel's button, the imp is dragged from the backpack onto a free army place
		TestGame.RunUntil(() => window.transform.Find("Defeat/TopRight/OkButton").gameObject.activeInHierarchy);
		TestGame.Press(window, "Defeat/TopRight/OkButton");
		TestGame.RunUntil(() => MapWindow.IsInstantiatedAndShown() && !FieldController.inField, 300);
		TestGame.Frames(30);
		TestGame.Press(WindowScriptCore<MapWindow>.instance, "ButtonsPanel/ArmyButton");
		TestGame.Frames(60);
		Tile free = BackPackArmyController.instance.AvailableAndNoEnemyTiles().First(t => BackPackArmyController.instance.GetUnitOnTile(t) == null);
		MonsterTests.Drag(MonsterTests.InBackpack(4).transform.position, free.transform.position);
		Assert.Contains(UserDataStorage.GetCurrentArmy(), m => m.monster_id == 4 && m.ArmyPlace == free.Coords);
		TestGame.AssertNoExceptions();
	}

	// A fight left from the battle (its menu, the leave confirmed) after a monster fell: the army is back on its
	// places, also after a restart.
	[Fact]
	public void FightLeftAfterAMonsterFellPutsTheArmyBackOnItsPlaces()
	{
		PlayAlphaWolfLevel(true);
		string army = Army();
		TestGame.RunUntil(() =>
		{
			if (FieldController.instance != null && !FieldController.instance.movementModule.isMoving)
				BattlefieldWindow.AutoMoveForward();
			return UserDataStorage.GetCurrentArmy().Count < 3;
		}, 5000);

		TestGame.Press(WindowScriptCore<BattlefieldWindow>.instance, "BottomLeft/MenuButton");
		TestGame.Frames(5);
		TestGame.Press(WindowScriptCore<DefeatConfirmationWindow>.instance, "YesButton");
		TestGame.RunUntil(() => MapWindow.IsInstantiatedAndShown() && !FieldController.inField, 300);
		Assert.Equal(army, Army());
		PlayerPrefs.Save(); // as Unity does when the game quits
		TestGame.StartOffline(30, Application.persistentDataPath);
		Assert.Equal(army, Army());
		TestGame.AssertNoExceptions();
	}

	// A new player one point short of rank 2, energy and rage spent, wins levels 1 and 2: the new-rank window (in Russian)
	// shows its heading and names its army slot, and the rank reached in the fight refills energy and rage on the map.
	[Fact]
	public void RankReachedInAFightRefillsEnergyAndRageOnTheMap()
	{
		TestGame.StartOffline(0);
		Localization.instance.currentLanguage = Language.Russian;
		UserDataStorage.Exp = UserDataStorage.expForNextLevel() - 1;
		UserDataStorage.Energy = 0;
		UserDataStorage.Rage = 0;

		Fight();
		TestGame.PressResultsUntil(NewLevelWindow.IsInstantiatedAndShown);
		TestGame.Frames(10);
		Assert.Equal("Получен новый ранг!", WindowScriptCore<NewLevelWindow>.instance.transform.Find("Title_TF").GetComponent<UILabel>().text);
		// the experience window gave the ticket bonus tip to its bonus icon, not to the experience icon
		Assert.Equal(Localization.instance.Get("#descr_ticket_bonus_xp"), WindowScriptCore<ExperienceUpWindow>.instance.transform.Find("Top/ExpBonus/Exp_Icon").GetComponent<DescriptionShower>().tipString);
		TestGame.PressBackToMap();

		Assert.Equal(2, UserDataStorage.Level);
		// the new-rank window named the rank's army slot, in Russian
		NewLevelItem slot = Array.Find(WindowScriptCore<NewLevelWindow>.instance.GetComponentsInChildren<NewLevelItem>(true), i => i.levelNumber == 2);
		Assert.Equal("Новый слот в армии", slot.transform.Find("ItemDescr_TF").GetComponent<UILabel>().text);
		Assert.Equal(UserDataStorage.MaxEnergy, UserDataStorage.Energy);
		Assert.Equal(Constants.START_RAGE, UserDataStorage.Rage);
		TestGame.AssertNoExceptions();
	}
}
