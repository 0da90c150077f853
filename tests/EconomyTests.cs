using System.Linq;
using UnityEngine;
using Xunit;

public class EconomyTests
{
	static void Click(Transform button)
	{
		button.GetComponent<ButtonListener>().OnClick();
	}

	/// <summary>A returning player (the first level won) starts on the map.</summary>
	static void StartReturning(params MapLevelDataObscured[] completed)
	{
		TestGame.StartReturning(() =>
		{
			UserDataStorage.SetLevelCompleted(NewLevelDataHelper.GetLevelData(MapLevelDataObscured.FirstLevel));
			UserDataStorage.dataobj.levels_completed.AddRange(completed);
		});
	}

	// A level's end can queue two gem rewards (the level's and its difficulty's): both are shown and paid.
	[Fact]
	public void EveryGemRewardInTheQueueIsPaid()
	{
		StartReturning();
		UserDataStorage.Gems = 0;
		RewardWindow.instance.ShowAllLevelRewards(new System.Collections.Generic.List<LevelReward> { new LevelReward(LevelReward.RewardType.GEMS, 5), new LevelReward(LevelReward.RewardType.GEMS, 7) }, null, false, -1, false);
		for (int i = 0; i < 5 && RewardWindow.IsInstantiatedAndShown(); i++)
		{
			TestGame.Frames(30);
			TestGame.Press(RewardWindow.instance, "Bottom/GetRewardButton");
		}
		Assert.False(RewardWindow.IsInstantiatedAndShown());
		Assert.Equal(12, UserDataStorage.Gems);
		TestGame.AssertNoExceptions();
	}

	[Fact]
	public void ShopItemIsBoughtForGemsAndRefusedWithoutThem()
	{
		StartReturning();
		UserDataStorage.Gems = 17;
		int count = UserDataStorage.GetUpdatedItem(2).count;

		ShopWindow.ShowShop(ShopWindow.State.ITEMS);
		TestGame.Frames(30);
		Transform card = ShopWindow.instance.itemsWindow.transform.Find("Items/item_2");
		// the health potion's tip (Items.xml row 1, 30%) shows its percent whole
		string tip = ShopWindow.instance.itemsWindow.transform.Find("Items/item_1/ItemImage").GetComponent<DescriptionShower>().tipString;
		Assert.Equal("30%", System.Text.RegularExpressions.Regex.Match(tip, @"[\d.]+%").Value);
		Assert.True(card.Find("PriceContainer").gameObject.activeSelf); // a card to buy shows its price
		for (int i = 0; i < 2; i++)
		{
			Click(card.Find("Button"));
			TestGame.Frames(10);
			Click(BuyItemWindow.instance.transform.Find("BuyButton"));
			TestGame.Frames(10);
		}

		Assert.Equal(count + 1, UserDataStorage.GetUpdatedItem(2).count);
		Assert.Equal(2, UserDataStorage.Gems);
		Assert.True(NoMoneyWindow.IsInstantiatedAndShown());
		Assert.Equal("Not enough gems, need 13 more", NoMoneyWindow.instance.transform.Find("Text_TF").GetComponent<UILabel>().text);
		TestGame.AssertNoExceptions();
	}

	// The defence potion (Items.xml row 9), sold by the item shop, unlocks at rank 5: below it the shop shows its card locked,
	// with no buy button and the rank it opens at (in Russian); the rage window still sells its full refill (row 8) for gems and uses it.
	[Fact]
	public void ItemAboveThePlayersRankIsShownLocked()
	{
		StartReturning();
		UserDataStorage.Rage = 0;
		UserDataStorage.Gems = 100;

		Click(TopPanel.instance.transform.Find("TopLeft/Rage"));
		TestGame.Frames(10);
		Click(EnergyWindow.instance.transform.Find("Bottom/Energy"));
		TestGame.Frames(10);
		Localization.instance.currentLanguage = Language.Russian;
		ShopWindow.ShowShop(ShopWindow.State.ITEMS);
		TestGame.Frames(30);
		Localization.instance.currentLanguage = Language.English;
		Transform items = ShopWindow.instance.itemsWindow.transform.Find("Items");

		Assert.True(UserDataStorage.Level < 5);
		Assert.Equal(UserDataStorage.MaxRage, UserDataStorage.Rage);
		Assert.Equal(70, UserDataStorage.Gems);
		Assert.False(items.Find("item_9/Button").gameObject.activeSelf);
		Assert.True(items.Find("item_9/LockImage").GetComponent<UISprite>().enabled);
		Assert.Equal("Откроется на ранге 5", items.Find("item_9/LockDescr_TF").GetComponent<UILabel>().text);
		Assert.True(items.Find("item_8/Button").gameObject.activeSelf);
		TestGame.AssertNoExceptions();
	}

	[Fact]
	public void EnergyIsRefilledFromTheTopPanel()
	{
		StartReturning();
		UserDataStorage.dataobj.level = Constants.energy_rank_lock;
		UserDataStorage.Energy = 2;
		int potions = UserDataStorage.GetUpdatedItem(2).count;

		Click(TopPanel.instance.transform.Find("TopLeft/Energy"));
		TestGame.Frames(10);
		Click(EnergyWindow.instance.transform.Find("Bottom/Item"));
		TestGame.Frames(10);

		Assert.Equal(12, UserDataStorage.Energy);
		Assert.Equal(potions - 1, UserDataStorage.GetUpdatedItem(2).count);
		TestGame.AssertNoExceptions();
	}

	// Dailies open with their level: one is handed out at the start, its reward is taken once and shown in a pop-up.
	[Fact]
	public void CompletedDailyQuestGivesItsRewardOnce()
	{
		StartReturning(MapLevelDataObscured.daily_quests_unlock_level);
		QuestData daily = UserDataStorage.CurrentQuests.Find(q => q.metatype == QuestData.QuestMetatype.Daily);
		Assert.NotNull(daily);
		daily.progress = daily.value;
		// the dailies give gold or gems
		System.Func<int> money = () => UserDataStorage.GetResourceCount(ResourceType.COINS) + UserDataStorage.GetResourceCount(ResourceType.GEMS);
		int before = money();

		WindowScriptCore<QuestWindow>.instance.ChangeStateToQuest();
		TestGame.Frames(30);
		Transform get = WindowScriptCore<QuestWindow>.instance.transform.Find("QuestAnchor/QuestContainer/DailyQuestContainer/Quest_" + daily.id + "/GetButton");
		Click(get);
		Click(get);
		TestGame.Frames(30);

		Assert.Equal(before + daily.reward.quantity, money());
		Assert.DoesNotContain(UserDataStorage.CurrentQuests, q => q.id == daily.id);
		Transform shown = WindowScriptCore<QuestWindow>.instance.transform.Find("RewardContainer");
		Assert.Equal(daily.reward.quantity.ToString(), shown.Find("Reward_Count").GetComponent<UILabel>().text);
		TestGame.Frames(30);
		Assert.False(shown.gameObject.activeSelf);
		TestGame.AssertNoExceptions();
	}

	// Each daily (Quests.xml #1, #2) has a category of its own: both are handed out at the start and listed.
	[Fact]
	public void BothDailiesAreCurrentAtOnce()
	{
		StartReturning(MapLevelDataObscured.daily_quests_unlock_level);

		WindowScriptCore<QuestWindow>.instance.ChangeStateToQuest();
		TestGame.Frames(30);

		Assert.Equal(new[] { 1, 2 }, UserDataStorage.CurrentQuests.Where(q => q.metatype == QuestData.QuestMetatype.Daily).Select(q => q.id).OrderBy(id => id));
		Transform dailies = WindowScriptCore<QuestWindow>.instance.transform.Find("QuestAnchor/QuestContainer/DailyQuestContainer");
		Assert.True(dailies.Find("Quest_1").gameObject.activeSelf && dailies.Find("Quest_2").gameObject.activeSelf);
		TestGame.AssertNoExceptions();
	}

	// The castle's gems tower, tapped on the castle sector: announced, rebuilt from its ruins for gold,
	// sped up for a gem, collected; a second upgrade is taken once the first is done (the player's main
	// tower is at level 2, the rank the next level asks).
	[Fact]
	public void CastleTowerIsUpgradedTwice()
	{
		StartReturning(MapLevelDataObscured.castle_unlock_level);
		UserDataStorage.dataobj.level = 5;
		UserDataStorage.addTowerProgress(new CastleProgress(1, 2, 2, 2) { isUpgraded = true });
		UserDataStorage.Gold = 2200;
		UserDataStorage.Stones = 100;
		double gems = UserDataStorage.Gems;

		OpenNewTower(1);
		Transform upgrade = CastleWindow.instance.upgradeController.transform.Find("UpgradeButton");
		Click(upgrade);
		TestGame.Frames(10);
		Assert.Equal(2000, UserDataStorage.Gold);
		Click(CastleNotEnoughWindow.instance.transform.Find("Upgrade/UpgradeContainer/UpgradeButton"));
		TestGame.Frames(10);
		Assert.True(CastleWindow.IsInstantiatedAndShown());
		Click(upgrade);
		TestGame.Frames(10);
		Click(upgrade);
		TestGame.Frames(10);

		Assert.Equal(gems - 1, UserDataStorage.Gems);
		Assert.Equal(3, UserDataStorage.getCurrentTowerPart(2));
		Assert.Equal(0, UserDataStorage.Gold);
		Assert.Equal(0, UserDataStorage.Stones);
		Assert.Equal(3, TowersListner.getCurrentUpgradedItem());
		Assert.True(CastleNotEnoughWindow.IsInstantiatedAndShown());
		TestGame.AssertNoExceptions();
	}

	// The castle from the map's button, a tower of it tapped: the window that announces the tower, its button to
	// the castle window on it.
	static void OpenNewTower(int location)
	{
		WindowScriptCore<MapWindow>.instance.OnCastleButtonClicked();
		TestGame.Frames(30);
		MapTests.Tap(MapManager.instance.Sectors[0].getLocationById(location));
		TestGame.Frames(10);
		Click(TowerUnlockedWindow.instance.transform.Find("Center/GreatButton"));
		TestGame.Frames(10);
	}

	// The gems tower (castle location 1), announced: before its build the castle window shows what it costs and how
	// long it takes (CastleBuildings.xml id 6: 200 gold, 60 seconds), a slot each.
	[Fact]
	public void CastleWindowShowsATowersBuildCostAndTime()
	{
		StartReturning(MapLevelDataObscured.castle_unlock_level);

		OpenNewTower(1);
		Transform slots = CastleWindow.instance.upgradeController.transform.Find("Resource_Container/Resources");

		Assert.Equal("200", slots.Find("ResourceContainer1/Label").GetComponent<UILabel>().text);
		Assert.Equal("clock", slots.Find("ResourceContainer2/icon").GetComponent<UISprite>().spriteName);
		Assert.Equal(CastleWindow.getTimeString(System.TimeSpan.FromSeconds(60)), slots.Find("ResourceContainer2/Label").GetComponent<UILabel>().text);
		Assert.False(slots.Find("ResourceContainer3").gameObject.activeSelf);
		TestGame.AssertNoExceptions();
	}

	// The gems tower built for gold, its speed-up window left open past the build's end: the speed-up then gives no gems.
	[Fact]
	public void SpeedUpAfterTheBuildEndedGivesNoGems()
	{
		StartReturning(MapLevelDataObscured.castle_unlock_level);
		UserDataStorage.Gold = 200;
		double gems = UserDataStorage.Gems;

		OpenNewTower(1);
		Click(CastleWindow.instance.upgradeController.transform.Find("UpgradeButton"));
		TestGame.Frames(10);
		Assert.True(CastleNotEnoughWindow.IsInstantiatedAndShown());
		UserDataStorage.setUpgradeTimeToTower(6, -120); // the build ended two minutes ago
		Click(CastleNotEnoughWindow.instance.transform.Find("Upgrade/UpgradeContainer/UpgradeButton"));
		TestGame.Frames(10);

		Assert.Equal(gems, UserDataStorage.Gems);
		TestGame.AssertNoExceptions();
	}

	// The castle's main tower (castle location 2), announced, is rebuilt from its ruins for gold from its card, sped
	// up for a gem and collected; on the skill tower the player has built (location 3) a research is started for gold.
	[Fact]
	public void MainTowerIsRebuiltAndASkillTowerResearchStarted()
	{
		StartReturning(MapLevelDataObscured.castle_unlock_level);
		UserDataStorage.addTowerProgress(new CastleProgress(3, 7, 0, 0) { isUpgraded = true });
		UserDataStorage.addTowerProgress(new CastleProgress(3, 8, 1, 1));
		UserDataStorage.Gold = 200;
		double gems = UserDataStorage.Gems;

		OpenNewTower(2);
		UILabel title = CastleWindow.instance.transform.Find("Top/Center/Title/Label").GetComponent<UILabel>();
		Assert.Equal("Main tower", title.text.TrimEnd()); // a ruin: no numeral
		Click(CastleWindow.instance.transform.Find("Center/Research_Container/UpgradeItems").GetChild(0).Find("UpgradeContainer/UpgradeButton"));
		Transform upgrade = CastleWindow.instance.upgradeController.transform.Find("UpgradeButton");
		Click(upgrade);
		TestGame.Frames(10);
		Click(CastleNotEnoughWindow.instance.transform.Find("Upgrade/UpgradeContainer/UpgradeButton"));
		TestGame.Frames(10);
		Click(upgrade);
		TestGame.Frames(10);
		Assert.Equal(1, UserDataStorage.getCurrentTowerPart(1));
		Assert.Equal(gems - 1, UserDataStorage.Gems);
		Assert.Equal("Main tower I", title.text);
		// what its next level unlocks: the gems tower's level 2 (CastleBuildings.xml id 4)
		Assert.Equal("Gems tower II", CastleWindow.instance.transform.Find("Center/UpgradePart/MainCastle_Container/Unlock_1").GetComponent<UILabel>().text);

		Click(CastleWindow.instance.transform.Find("Top/TopRight/CloseButton"));
		TestGame.Frames(60);
		MapTests.Tap(MapManager.instance.Sectors[0].getLocationById(3));
		TestGame.Frames(10);
		Click(CastleWindow.instance.transform.Find("Center/Research_Container/ResearchItems").GetChild(0).Find("UpgradeContainer/UpgradeButton"));
		TestGame.Frames(10);

		Assert.Equal(0, UserDataStorage.Gold);
		Assert.True(UserDataStorage.getCurrentTowerPartProgress(8).ResearchProgress.researchEnd[0] > UserDataStorage.serverNowTime);
		Assert.True(CastleNotEnoughWindow.IsInstantiatedAndShown());
		TestGame.AssertNoExceptions();
	}

	// The skill tower (castle location 3) with its research finished since it was started: the tower shows its mark;
	// a tap opens the castle window on it, whose announcement of the research collects it. Its bonus (Boosters.xml
	// row 2) unlocks the rare grade: the evolve of a direwolf and a brute into the alpha wolf (RARE), met at the reveal
	// of level 1-8-1's fight (Sector_1_Level_8.xml, the level after the castle's 1-7-1; past 1-4-1 as the castle's
	// player is, so a new enemy comes as an icon) and locked before, goes through after it; after the backpack's two
	// closes and a restart the grade stays unlocked and the army is on its places.
	[Fact]
	public void SkillTowerResearchIsCollectedAndUnlocksTheRareEvolve()
	{
		string data = TestGame.StartReturning(() =>
		{
			UserDataStorage.SetLevelCompleted(NewLevelDataHelper.GetLevelData(MapLevelDataObscured.FirstLevel));
			UserDataStorage.dataobj.levels_completed.AddRange(new[] { MapLevelDataObscured.castle_unlock_level, MapLevelDataObscured.EvolveUnlockLevel, MapLevelDataObscured.new_enemy_force_show_level });
			UserDataStorage.dataobj.level = 5;
			UserDataStorage.Gold = 1500;
			MonsterTests.Own(6, 100000);
			MonsterTests.Own(5, 100000);
			foreach (MonsterData m in UserDataStorage.dataobj.army_monsters)
				m.Exp = MonsterGrowthHelper.GetExpForGrowthAndLevel(m.growth, 10);
		});
		UserDataStorage.SaveUserBeforeLevelStart();
		BattlefieldWindow.ShowBattleWindow(new MapLevelDataObscured("Level_1_8_1", "Sector"));
		BattleTests.Fight();
		Assert.Contains(7, UserDataStorage.KnownMonstersIDs);
		TestGame.PressBackToMap();
		string army = BattleTests.Army();
		double gold = UserDataStorage.Gold;
		UserDataStorage.addTowerProgress(new CastleProgress(3, 7, 0, 0) { isUpgraded = true });
		CastleProgress skill = new CastleProgress(3, 8, 1, 1) { isUpgraded = true };
		skill.ResearchProgress.researchEnd[0] = UserDataStorage.serverNowTime.AddMinutes(-1);
		UserDataStorage.addTowerProgress(skill);

		OpenEvolveOfAlphaWolf();
		Assert.Equal(Localization.instance.Get("#grade_tower_lock_for_evolve"), EvolveWindow.instance.transform.Find("CenterInfo_TF").GetComponent<UILabel>().text);
		Assert.False(EvolveWindow.instance.transform.Find("EvolveButton").gameObject.activeSelf);
		CloseBackpackTwice();

		WindowScriptCore<MapWindow>.instance.OnCastleButtonClicked();
		TestGame.Frames(30);
		MapLocation tower = MapManager.instance.Sectors[0].getLocationById(3);
		Assert.True(tower.transform.Find("Chest").gameObject.activeSelf);
		MapTests.Tap(tower);
		Click(CastleWindow.instance.transform.Find("CollcetEffect/frame"));
		TestGame.Frames(10);
		Assert.True(skill.ResearchProgress.isResearched[0]);
		Click(CastleWindow.instance.transform.Find("Top/TopRight/CloseButton"));
		TestGame.Frames(60);

		OpenEvolveOfAlphaWolf();
		Assert.True(EvolveWindow.instance.transform.Find("EvolveButton").gameObject.activeSelf);
		MonsterTests.PressEvolve();
		Assert.Equal(gold - 1500, UserDataStorage.Gold);
		Assert.Single(UserDataStorage.BackPack_Monsters, m => m.monster_id == 7);
		CloseBackpackTwice();
		TestGame.AssertNoExceptions();

		TestGame.StartOffline(30, data);
		Assert.True(UserDataStorage.boosterBonuses.existEvolveUnlockedGrads((int)MonsterData.Grade.RARE));
		Assert.Equal(army, BattleTests.Army());
		TestGame.AssertNoExceptions();
	}

	/// <summary>The backpack's close: the evolve's, then the backpack's to the map.</summary>
	static void CloseBackpackTwice()
	{
		for (int i = 0; i < 2; i++)
		{
			Click(WindowScriptCore<BackPackWindow>.instance.transform.Find("Button_Close"));
			TestGame.Frames(60);
		}
	}

	/// <summary>From the map: the army, its evolve, the direwolf and the brute taken in.</summary>
	static void OpenEvolveOfAlphaWolf()
	{
		Click(WindowScriptCore<MapWindow>.instance.transform.Find("ButtonsPanel/ArmyButton"));
		TestGame.Frames(60);
		Click(WindowScriptCore<BackPackWindow>.instance.transform.Find("BottomButtonsPanel/EvolveStateButton"));
		TestGame.Frames(60);
		MonsterTests.DoubleTap(MonsterTests.InBackpack(6));
		MonsterTests.DoubleTap(MonsterTests.InBackpack(5));
	}

	// A gems tower built two days ago has mined its day's gems, its mark shows it: a tap on it takes them
	// (the mark goes), the next tap (nothing mined since) opens the castle window on it.
	[Fact]
	public void GemsTowerGivesWhatItMinedOnce()
	{
		StartReturning(MapLevelDataObscured.castle_unlock_level);
		System.DateTime built = UserDataStorage.serverNowTime.AddDays(-2);
		UserDataStorage.addTowerProgress(new CastleProgress(2, 6, 0, 0) { isUpgraded = true, upgradeEnd = built, resourceCollected = built });
		UserDataStorage.addTowerProgress(new CastleProgress(2, 3, 1, 0) { isUpgraded = true, upgradeEnd = built, resourceCollected = built });
		double gems = UserDataStorage.Gems;

		WindowScriptCore<MapWindow>.instance.OnCastleButtonClicked();
		TestGame.Frames(30);
		MapLocation tower = MapManager.instance.Sectors[0].getLocationById(1);
		Assert.True(tower.transform.Find("Chest").gameObject.activeSelf);
		MapTests.Tap(tower);
		Assert.False(tower.transform.Find("Chest").gameObject.activeSelf);
		MapTests.Tap(tower);
		TestGame.Frames(10);

		Assert.Equal(gems + 5, UserDataStorage.Gems);
		Assert.True(CastleWindow.IsInstantiatedAndShown());
		TestGame.AssertNoExceptions();
	}

	// The first trial (level 1-2-1, finished without demons: the army has none) from the map's trials
	// button: its Fight plays the level; won, its contract's gold is paid with the victory and recorded.
	[Fact]
	public void TrialIsWonAndItsContractPaid()
	{
		StartReturning(MapLevelDataObscured.DailyMissionUnlockLevel);
		UserDataStorage.dataobj.level = Constants.trials_unlock_rank;
		MapLevelDataObscured trialLevel = new MapLevelDataObscured("Level_1_2_1", "Sector");

		Localization.instance.currentLanguage = Language.Russian;
		WindowScriptCore<MapWindow>.instance.onTrialsPressed();
		TestGame.Frames(10);
		// its rule, in Russian, takes the race's word in the case it asks
		Assert.Equal("Победа без демонов", TrialsWindow.instance.transform.Find("Anchor/Container/Controller/item_1/Center/Rule_descr_TF").GetComponent<UILabel>().text);
		Localization.instance.currentLanguage = Language.English;
		Click(TrialsWindow.instance.transform.Find("Anchor/Container/Controller/item_1/Open/FightButton"));
		BattleTests.Fight();
		Assert.Equal(trialLevel, UserDataStorage.currentLevel.mapLevel);
		Assert.True(FieldController.JustWon);
		double gold = UserDataStorage.Gold;
		TestGame.PressBackToMap();

		Assert.Contains(UserDataStorage.completedContracts, c => c.completed && c.sector == 1 && c.location == 2 && c.level == 1);
		Assert.Equal(gold + 20 + 60, UserDataStorage.Gold);
		TestGame.AssertNoExceptions();
	}

	// The event location, locked below its rank, is bought for gems from its choose level window, which names its
	// availability (open every day: the refresh countdown, in both languages): Play comes on and plays it the same
	// day; once the daily reset has passed the purchase, the location asks to be bought again.
	[Fact]
	public void BoughtLocationIsPlayedThatDayAndLockedAfterTheReset()
	{
		StartReturning(MapLevelDataObscured.DailyMissionUnlockLevel);
		UserDataStorage.Gems = Constants.unlock_daily_location_cost;
		WindowScriptCore<MapWindow>.instance.OnEventButtonClicked();
		TestGame.Frames(60);
		MapLocation location = MapManager.instance.Sectors[0].Locations[0];
		MapTests.Tap(location);
		TestGame.Frames(30);
		Transform bottom = WindowScriptCore<ChooseLevelWindow>.instance.transform.Find("Bottom");
		UILabel days = WindowScriptCore<ChooseLevelWindow>.instance.transform.Find("Middle/InformLabels/LevelFirstDescr_TF").GetComponent<UILabel>();
		Assert.Matches(@"^Refreshes in \d\d:\d\d:\d\d$", days.text);
		Localization.instance.currentLanguage = Language.Russian;
		TestGame.Frames(1);
		Assert.Matches(@"^Обновится через \d\d:\d\d:\d\d$", days.text);
		Localization.instance.currentLanguage = Language.English;
		Click(bottom.Find("UnlockButton"));
		TestGame.Frames(10);
		Click(UnlockLocationWindow.instance.transform.Find("OkButton"));
		TestGame.Frames(10);

		Assert.Equal(0, UserDataStorage.Gems);
		Assert.False(bottom.Find("UnlockButton").gameObject.activeSelf);
		Click(bottom.Find("PlayButton"));
		TestGame.RunUntil(() => BattlefieldWindow.IsInstantiatedAndShown(), 300);
		Assert.Equal("EventSector", (string)UserDataStorage.currentLevel.mapLevel.sector_type);
		BattleTests.Fight();
		TestGame.PressBackToMap();
		BoughtedLocationObscured bought = Assert.Single(UserDataStorage.dataobj.bought_locations);
		bought.bought_date = bought.bought_date.AddDays(-1);
		Assert.False(location.isUnlocked());
		MapTests.Tap(location);
		TestGame.Frames(30);
		Assert.True(bottom.Find("UnlockButton").gameObject.activeSelf);
		TestGame.AssertNoExceptions();
	}
}
