using System;
using System.Linq;
using UnityEngine;
using Xunit;

// A returning player's map (its sectors and level points), the choose level window a
// level point opens, the map chests and the event sector.
public class MapTests : IDisposable
{
	public void Dispose() { EngineHost.Reset(); }

	static readonly MapLevelDataObscured Level_1_1_3 = new MapLevelDataObscured("Level_1_1_3", "Sector");
	static readonly MapLevelDataObscured Level_1_2_1 = new MapLevelDataObscured("Level_1_2_1", "Sector");
	static readonly MapLevelDataObscured Level_1_2_2 = new MapLevelDataObscured("Level_1_2_2", "Sector");

	// A player who has completed the levels from the first one through `through`, in the map's order,
	// starts again on the same data (the game's statics begin anew, as in a new run).
	static void ReturningPlayer(MapLevelDataObscured through, int rank = 0)
	{
		TestGame.StartReturning(() =>
		{
			for (MapLevelDataObscured level = MapLevelDataObscured.FirstLevel; ; level = MapLevelDataObscured.GetNextLevel(level))
			{
				UserDataStorage.SetLevelCompleted(NewLevelDataHelper.GetLevelData(level));
				if (level == through) break;
			}
			if (rank > 0) UserDataStorage.dataobj.level = rank;
		}, 60);
	}

	static MapLocation LevelPoint(int location_id)
	{
		return MapManager.instance._Sectors[0].getLocationById(location_id);
	}

	// A tap by the pointer on a place of the map.
	internal static void Tap(Component place)
	{
		TestGame.Pointer(Initializer.Map_Camera, place.transform.position);
		TestGame.Frames(30);
	}

	// A location's choose level window, opened by a tap on its point and closed by its close button.
	internal static void OpenAndCloseChooser(int location_id)
	{
		Tap(LevelPoint(location_id));
		Assert.True(ChooseLevelWindow.IsInstantiatedAndShown());
		TestGame.Press(WindowScriptCore<ChooseLevelWindow>.instance, "TopRight/CloseBtn");
	}

	static bool Shown(string window)
	{
		return WindowManager.instance.windows.TryGetValue(window, out WindowScript w) && w.isShown;
	}

	// The map shows the sector of the sector configs with a level point per location: the finished one,
	// the one played now (where the swords stand) and the locked ones after it.
	[Fact]
	public void ReturningPlayersMapShowsTheSectorsAndTheLevelPoints()
	{
		ReturningPlayer(Level_1_2_1);

		Assert.True(MapWindow.IsInstantiatedAndShown());
		Assert.Equal(SectorTypeEnum.Sector, MapManager.instance.MapNowAtSectorType);
		MapSector sector = Assert.Single(MapManager.instance.Sectors);
		Assert.Equal(Enumerable.Range(1, 8), sector.Locations.Select(l => l.location_id));
		Assert.Equal(new[] { 3, 3, 3, 2, 2, 2, 1, 1 }, sector.Locations.Select(l => l.Data.mapLevels.Count));
		Assert.Equal(new[] { true, true, false, false, false, false, false, false }, sector.Locations.Select(l => l.AvailableLocation));
		Assert.True(LevelPoint(1).FinishedLocation);
		Assert.False(LevelPoint(2).FinishedLocation);
		Assert.True(MapManager.instance.curent_level == Level_1_2_2);
		Assert.Equal(1, UserDataStorage.currentSector.sector_id);
		Assert.Single(MapManager.instance.EventSectors);
		// the leader changed in the army window (its info's change tab, the next leader chosen) is the one the map shows
		UISprite warlordOnMap = MapManager.instance.transform.Find("WarlordContainer/Warlord_Img").GetComponent<UISprite>();
		Assert.Equal(UserDataStorage.GetWarlordMonsterData().image, warlordOnMap.spriteName);
		WindowScriptCore<MapWindow>.instance.transform.Find("ButtonsPanel/ArmyButton").GetComponent<ButtonListener>().OnClick();
		TestGame.Frames(60);
		IntroAndBattleTests.Tap(BackPackArmyController.instance.ArmyUnits.Find(a => a.Data.real_id == UserDataStorage.WarlordRealId));
		TestGame.Frames(30);
		foreach (string button in new[] { "RightMenu/ButtonContainer/ChangeButton", "RightMenu/ChangeContainer/RandomButton" })
		{
			TestGame.Press(MonsterCompareWindow.instance, button);
			TestGame.Frames(60);
		}
		int warlord = UserDataStorage.WarlordRealId;
		UserDataStorage.Gems = 100; // the archer's price
		TestGame.Press(ChooseHeroWindow.instance, "Container/ArrowRight");
		TestGame.Frames(30);
		TestGame.Press(ChooseHeroWindow.instance, "Container/ChooseButton");
		TestGame.Frames(60);
		Assert.NotEqual(warlord, UserDataStorage.WarlordRealId);
		Assert.Equal(UserDataStorage.GetWarlordMonsterData().image, warlordOnMap.spriteName);
		TestGame.AssertNoExceptions();
	}

	// A tap by the pointer on the level point opens the choose level window on the location's first level not
	// completed, with a cover per level showing its monster; its fight button starts that level.
	[Fact]
	public void LevelPointOpensItsLevelAndTheFightButtonStartsIt()
	{
		ReturningPlayer(Level_1_2_1);

		Tap(LevelPoint(2));

		ChooseLevelWindow window = WindowScriptCore<ChooseLevelWindow>.instance;
		Assert.True(window.isShown);
		Assert.True(window.location_info.mapLevels[window.location_info.current_level_index] == Level_1_2_2);
		// the monsters of location 2's three levels (Sector_1_Level_2.xml)
		Monster[] covers = window.transform.Find("Middle/LevelMonsters").GetComponentsInChildren<Monster>();
		Assert.Equal(new[] { 5, 4, 5 }, covers.Select(m => m.Data.monster_id));

		window.transform.Find("Bottom/PlayButton").GetComponent<ButtonListener>().OnClick();
		TestGame.RunUntil(() => BattlefieldWindow.IsInstantiatedAndShown(), 300);

		Assert.True(UserDataStorage.currentLevel.mapLevel == Level_1_2_2);
		TestGame.AssertNoExceptions();
	}

	// A tap on the castle leads into the castle sector; a tap on its tower, not built on yet, announces it.
	[Fact]
	public void CastleTapLeadsToItsSectorWhereATowerTapAnnouncesTheTower()
	{
		ReturningPlayer(MapLevelDataObscured.castle_unlock_level);

		Tap(MapManager.instance.map_colider.currentCastleOnMap);
		Assert.Equal(SectorTypeEnum.CastleSector, MapManager.instance.MapNowAtSectorType);
		Tap(MapManager.instance.Sectors[0].getLocationById(1));

		Assert.True(TowerUnlockedWindow.IsInstantiatedAndShown());
		TestGame.AssertNoExceptions();
	}

	// The chest of the finished location pays its reward at the first tap only; after a restart it
	// is gone.
	[Fact]
	public void MapChestPaysItsRewardOnce()
	{
		ReturningPlayer(Level_1_1_3);
		ChestOnMap chest = LevelPoint(1).GetComponentInChildren<ChestOnMap>();
		int gold = UserDataStorage.GetResourceCount(ResourceType.COINS);
		Vector3 tap = chest.Picture.transform.position;

		Assert.Contains(chest, MapColiderController.currentChests);
		Assert.True(chest.Collided(tap));
		TestGame.Frames(60);
		Assert.False(chest.Collided(tap));

		// ChestOnMap_1_1_l_1 (ChestsOnMap.xml)
		Assert.Equal(gold + 50, UserDataStorage.GetResourceCount(ResourceType.COINS));
		TestGame.AssertNoExceptions();
		TestGame.StartOffline(60, Application.persistentDataPath);
		Assert.Equal(gold + 50, UserDataStorage.GetResourceCount(ResourceType.COINS));
		Assert.True(LevelPoint(1).GetComponentInChildren<ChestOnMap>()._wasTaken);
		TestGame.AssertNoExceptions();
	}

	// The chest of the location played now shows, but a tap takes nothing until its location is
	// finished: the location says so in its bubble.
	[Fact]
	public void ChestOfAnUnfinishedLocationPaysNothing()
	{
		ReturningPlayer(Level_1_2_1);
		ChestOnMap chest = LevelPoint(2).GetComponentInChildren<ChestOnMap>();
		GameObject bubble = LevelPoint(2).transform.Find("CantTakeBubble").gameObject;
		int gems = UserDataStorage.GetResourceCount(ResourceType.GEMS);

		Assert.False(bubble.activeSelf);
		Tap(chest.Picture);

		Assert.False(chest.canTake);
		Assert.True(bubble.activeSelf);
		Assert.Equal(gems, UserDataStorage.GetResourceCount(ResourceType.GEMS));
		Assert.False(UserDataStorage.CheckMapRewardForTaken("ChestOnMap_1_2_l_1"));
		TestGame.AssertNoExceptions();
	}

	// Once the daily missions' level is completed, the event button leads to the event sector; its
	// location (locked below its rank) opens the choose level window, whose fight button offers the
	// unlock.
	[Fact]
	public void EventButtonLeadsToTheEventLocationsUnlock()
	{
		ReturningPlayer(MapLevelDataObscured.DailyMissionUnlockLevel);

		// the button counts down to the next refresh, at midnight (the shown time, modulo a day, is within seconds of it)
		string label = WindowScriptCore<MapWindow>.instance.transform.Find("TopRightButtonsPanel/MapButtonController/DailyButton/Label").GetComponent<UILabel>().text;
		string shown = Assert.Single(System.Text.RegularExpressions.Regex.Matches(label, @"\d\d:\d\d:\d\d")).Value;
		double late = (TimeSpan.ParseExact(shown, @"hh\:mm\:ss", null) - (DateTime.Today.AddDays(1) - DateTime.Now)).TotalSeconds;
		Assert.InRange((late + 86400 + 43200) % 86400 - 43200, -2, 5);

		WindowScriptCore<MapWindow>.instance.OnEventButtonClicked();
		TestGame.Frames(60);
		Assert.Equal(SectorTypeEnum.EventSector, MapManager.instance.MapNowAtSectorType);
		MapLocation eventLocation = Assert.Single(MapManager.instance.Sectors).Locations[0];
		Tap(eventLocation);
		Assert.True(Shown(ChooseLevelWindow.NAME));
		WindowScriptCore<ChooseLevelWindow>.instance.transform.Find("Bottom/PlayButton").GetComponent<ButtonListener>().OnClick();
		TestGame.Frames(30);

		Assert.True(UnlockLocationWindow.IsInstantiatedAndShown());
		Assert.False(BattlefieldWindow.IsInstantiatedAndShown());
		TestGame.AssertNoExceptions();
	}

	// A tap on a level point is where the ambush waits: with enough levels played since the last
	// fight and the ambush open, the ambush window comes instead of the choose level window.
	[Fact]
	public void LevelPointTapMeetsTheAmbush()
	{
		ReturningPlayer(MapLevelDataObscured.AmbushUnlockLevel, Constants.ambush_open_rank);

		Tap(LevelPoint(8));

		Assert.True(Shown(AmbushWindow.NAME));
		Assert.False(Shown(ChooseLevelWindow.NAME));
		Assert.Equal(0, UserDataStorage.pvpWaitingLevels);
		TestGame.AssertNoExceptions();
	}
}
