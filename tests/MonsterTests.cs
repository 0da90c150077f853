using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The monster jobs of a returning player, from the map's army button: evolve, sell, a monster's
// info with a skin bought, the army rearranged with backpack slots bought, and the sets.
public class MonsterTests : IDisposable
{
	public void Dispose() { EngineHost.Reset(); }

	static void Click(Transform button)
	{
		button.GetComponent<ButtonListener>().OnClick();
	}

	/// <summary>A tap on a monster (IntroAndBattleTests.Tap), and the frames after it.</summary>
	static void Tap(Monster monster)
	{
		IntroAndBattleTests.Tap(monster);
		TestGame.Frames(30);
	}

	/// <summary>The evolve window's Evolve button, then a tap on the result once it takes taps.</summary>
	internal static void PressEvolve()
	{
		Click(EvolveWindow.instance.transform.Find("EvolveButton"));
		Transform tapToGoOn = EvolveWindow.instance.transform.Find("MegaEvolve/Fade");
		TestGame.RunUntil(() => tapToGoOn.GetComponent<ButtonListener>() != null && tapToGoOn.GetComponent<ButtonListener>().function != null);
		Click(tapToGoOn);
		TestGame.Frames(60);
	}

	/// <summary>Two taps on a monster after a button was pressed (no monster under it; what the evolve window takes).</summary>
	internal static void DoubleTap(Monster monster)
	{
		TestGame.Pointer(Initializer.UI_camera, new Vector3(-600f, -300f, 0f));
		Tap(monster);
		Tap(monster);
	}

	/// <summary>The backpack's picture of an owned monster of this kind.</summary>
	internal static Monster InBackpack(int monsterId)
	{
		return BackpackUnitsController.instance.BackPackUnits.Find(p => p.Monster_Pic.gameObject.activeSelf && p.Monster_Pic.Data != null && p.Monster_Pic.Data.monster_id == monsterId).Monster_Pic;
	}

	internal static MonsterData Own(int monsterId, int exp = 0)
	{
		MonsterData monster = MonsterDataHelper.GetMonsterDataById(monsterId);
		UserDataStorage.PlaceMonsterToBackpack(monster);
		monster.Exp = exp;
		return monster;
	}

	/// <summary>A player who won the first level and has what 'had' gives starts again on the saved
	/// profile, and opens the army from the map's army button.</summary>
	static void StartReturningAndOpenArmy(Action had)
	{
		TestGame.StartReturning(() =>
		{
			UserDataStorage.dataobj.levels_completed.Add(MapLevelDataObscured.FirstLevel);
			had();
		});
		Click(WindowScriptCore<MapWindow>.instance.transform.Find("ButtonsPanel/ArmyButton"));
		TestGame.Frames(60);
	}

	static Transform Backpack(string path) { return WindowScriptCore<BackPackWindow>.instance.transform.Find(path); }

	// The direwolf's recipe: a wolf and an imp, both from level 5, and 500 gold. Both wolves (the army's and one owned)
	// and one of the two imps are golden; all are at their top level.
	[Fact]
	public void EvolveTakesTheRecipesIngredientsAndPriceAndASecondTryWithoutThemIsRefused()
	{
		StartReturningAndOpenArmy(() =>
		{
			UserDataStorage.dataobj.levels_completed.Add(MapLevelDataObscured.EvolveUnlockLevel);
			UserDataStorage.dataobj.level = 3;
			UserDataStorage.dataobj.AddRecipe(6);
			UserDataStorage.Gold = 1000;
			Own(4, 100000);
			foreach (MonsterData golden in new[] { UserDataStorage.dataobj.army_monsters.Find(m => m.monster_id == 2), Own(2), Own(4) })
			{
				golden.Exp = 100000;
				golden.ApplyInbornModifiers(golden.CreateFullMegaEvolveInbornModifier(withEvo: false, withGold: true)); // as an elite summon makes it
			}
		});

		Click(Backpack("BottomButtonsPanel/EvolveStateButton"));
		TestGame.Frames(60);
		DoubleTap(InBackpack(2));
		DoubleTap(BackpackUnitsController.instance.BackPackUnits.Find(p => p.Monster_Pic.Data != null && p.Monster_Pic.Data.monster_id == 4 && !p.Monster_Pic.Data.HasInbornModifier).Monster_Pic); // the plain imp
		// the preview over the result: the golden wolf's 20% and the mega evolve's 10% (both at their top level),
		// under the direwolf's maximum (Monsters.xml: 0.5)
		Transform inborn = EvolveWindow.instance.transform.Find("EvolveContainer/InbornDescr");
		Assert.Equal("+30%", inborn.Find("Label").GetComponent<UILabel>().text);
		Assert.Equal(Localization.instance.Get("#evolve_inborn_origin_main_line").Replace("%val%", "20") + "\n"
			+ Localization.instance.Get("#evolve_inborn_origin_megaevolve").Replace("%val%", "10") + "\n", inborn.GetComponent<DescriptionShower>().tipString);
		PressEvolve();

		Assert.Equal(500, (int)UserDataStorage.Gold);
		MonsterData direwolf = UserDataStorage.BackPack_Monsters.Single(m => m.monster_id == 6);
		Assert.True(direwolf.real_id > 0);
		Assert.Equal(30, Mathf.RoundToInt(direwolf.inbornModificator.modifier * 100)); // as its preview showed
		// 30% is its full mega-evolve with gold (10% + 20%): a gold (elite) direwolf, its picture shown in the backpack at once
		Assert.Equal(ModifierType.GOLD, direwolf.inbornModificator.modifierType);
		Assert.Equal(Localization.instance.Get("#evolve_elit_help"), EvolveWindow.instance.transform.Find("MegaEvolve/buttonAncher/EvolveDescr_Label").GetComponent<UILabel>().text);
		Assert.EndsWith("(total 30%)", EvolveWindow.instance.transform.Find("MegaEvolve/MegaEvolve_TF").GetComponent<UILabel>().text);
		Assert.True(BackpackUnitsController.instance.BackPackUnits.Single(p => p.Monster_Pic.Data != null && p.Monster_Pic.Data.real_id == direwolf.real_id).Monster_Pic.gameObject.activeSelf);
		Assert.Single(UserDataStorage.BackPack_Monsters, m => m.monster_id == 2);
		Assert.DoesNotContain(UserDataStorage.BackPack_Monsters, m => m.monster_id == 4 && !m.HasInbornModifier);

		// the wolf left has no imp beside it
		DoubleTap(InBackpack(2));
		Click(EvolveWindow.instance.transform.Find("EvolveButton"));
		TestGame.Frames(300);

		Assert.Equal(500, (int)UserDataStorage.Gold);
		Assert.Single(UserDataStorage.BackPack_Monsters, m => m.monster_id == 6);

		// the golden imp beside it: 20% + 20% + 10% reach the direwolf's maximum, previewed and made rainbow
		DoubleTap(InBackpack(4));
		Assert.Equal("+50%", inborn.Find("Label").GetComponent<UILabel>().text);
		Assert.Equal("Main line: +20%\nSide line: +20%\nMega evolve: +10%\n", inborn.GetComponent<DescriptionShower>().tipString);
		PressEvolve();
		MonsterData rainbow = UserDataStorage.BackPack_Monsters.Single(m => m.monster_id == 6 && m.real_id != direwolf.real_id);
		Assert.Equal((0.5f, ModifierType.RAINBOW), ((float)rainbow.inbornModificator.modifier, rainbow.inbornModificator.modifierType));
		MonsterInfoWindow.ShowInfo(rainbow, null, true); // the info a monster got shows (SummonWindow)
		TestGame.Frames(60);
		Assert.Equal("Rainbow monster: stats +50% (max 50%)", MonsterInfoWindow.instance.transform.Find("Left/MonsterContainer/MonsterPlusIndicator").GetComponent<DescriptionShower>().tipString);
		Assert.Equal("Beast, Male, Defence, rainbow +50%", MonsterInfoWindow.instance.transform.Find("Right/MonsterClass_TF").GetComponent<UILabel>().text);
		Assert.Equal((2, 2), (UserDataStorage.achievements.UnitsEvolved, UserDataStorage.achievements.MegaEvolvedCount));
		TestGame.AssertNoExceptions();
	}

	// With the two tapped in the backpack, the wolf chosen in the army view before Sell (lifted and put back on its
	// place) is sold: it leaves the army, after a restart too.
	[Fact]
	public void TwoTappedMonstersAreSoldForTheirPrice()
	{
		StartReturningAndOpenArmy(() =>
		{
			UserDataStorage.dataobj.levels_completed.Add(MapLevelDataObscured.SellUnlockLevel);
			Own(4);
			Own(5);
		});
		double gold = UserDataStorage.Gold;
		Vector3 wolf = BackPackArmyController.instance.ArmyUnits.Find(a => a.Data.monster_id == 2).transform.position;
		Drag(wolf, wolf);

		Click(Backpack("BottomButtonsPanel/SellButton"));
		TestGame.Frames(60);
		Tap(InBackpack(4));
		Tap(InBackpack(5));
		Assert.False(MonsterCompareWindow.IsInstantiatedAndShown());
		Click(SellWindow.instance.transform.Find("SellButton"));
		TestGame.Frames(60);

		Assert.Equal(gold + 15 + 15 + 20, UserDataStorage.Gold);
		Assert.DoesNotContain(UserDataStorage.BackPack_Monsters, m => m.monster_id == 4 || m.monster_id == 5);
		TestGame.AssertNoExceptions();
		TestGame.StartOffline(30, Application.persistentDataPath);
		Assert.Equal(gold + 15 + 15 + 20, UserDataStorage.Gold);
		Assert.DoesNotContain(UserDataStorage.GetCurrentArmy().Concat(UserDataStorage.BackPack_Monsters), m => m.monster_id == 2);
		TestGame.AssertNoExceptions();
	}

	// The knight's gold skin (family 2) costs 300 gems; it is worn after a restart.
	[Fact]
	public void TappedMonstersInfoShowsAndItsSkinIsBought()
	{
		StartReturningAndOpenArmy(() =>
		{
			UserDataStorage.Gems = 400;
			Own(4); // listed beside the info for comparing
		});
		MonsterData knight = UserDataStorage.GetCurrentArmy().Find(m => m.monster_id == 1);

		Tap(BackPackArmyController.instance.ArmyUnits.Find(a => a.Data == knight));
		Assert.True(MonsterCompareWindow.IsInstantiatedAndShown());
		Click(MonsterCompareWindow.instance.transform.Find("RightMenu/SkinContainer/SkinButton"));
		TestGame.Frames(60);
		Transform chooser = ChooseHeroWindow.instance.transform;
		for (int i = 0; i < 2; i++)
		{
			Click(chooser.Find("Container/ArrowRight"));
			TestGame.Frames(30);
		}
		Click(chooser.Find("Container/ChooseButton"));
		TestGame.Frames(60);

		Assert.Equal(100, (int)UserDataStorage.Gems);
		Assert.Equal(2, (int)UserDataStorage.GetActualSkin(1).familyId);
		Assert.Equal("knight_gold", knight.image);
		TestGame.AssertNoExceptions();
		TestGame.StartOffline(30, Application.persistentDataPath);
		Assert.Equal("knight_gold", UserDataStorage.GetCurrentArmy().Find(m => m.monster_id == 1).image);
		TestGame.AssertNoExceptions();
	}

	// 10 gems: short of the gold skin (300) and of a backpack column (20).
	[Fact]
	public void SkinAndBackpackSlotsAreRefusedWithoutTheirGems()
	{
		StartReturningAndOpenArmy(() => UserDataStorage.Gems = 10);
		int slots = UserDataStorage.BackPackMaxCount;

		Click(BackpackUnitsController.instance.transform.Find("BuySlotRow"));
		TestGame.Frames(30);
		Click(BuyBackpackSlotWindow.instance.transform.Find("ButtonsPanel/BuySlotSmall"));
		TestGame.Frames(30);
		Assert.True(NoMoneyWindow.IsInstantiatedAndShown());
		Click(NoMoneyWindow.instance.transform.Find("CloseButton"));
		TestGame.Frames(30);
		Click(BuyBackpackSlotWindow.instance.transform.Find("CloseButton"));
		TestGame.Frames(30);
		Tap(BackPackArmyController.instance.ArmyUnits.Find(a => a.Data.monster_id == 1));
		Click(MonsterCompareWindow.instance.transform.Find("RightMenu/SkinContainer/SkinButton"));
		TestGame.Frames(60);
		for (int i = 0; i < 2; i++)
		{
			Click(ChooseHeroWindow.instance.transform.Find("Container/ArrowRight"));
			TestGame.Frames(30);
		}
		Click(ChooseHeroWindow.instance.transform.Find("Container/ChooseButton"));
		TestGame.Frames(60);

		Assert.True(NoMoneyWindow.IsInstantiatedAndShown());
		Assert.Equal(10, (int)UserDataStorage.Gems);
		Assert.Equal(slots, UserDataStorage.BackPackMaxCount);
		Assert.Null(UserDataStorage.GetActualSkin(1));
		TestGame.AssertNoExceptions();
	}

	/// <summary>A drag by the pointer on the army (the army view's or the battle's), from one world point to another:
	/// up a little first, as a drag out of the backpack starts.</summary>
	internal static void Drag(Vector3 from, Vector3 to)
	{
		TestGame.Pointer(Initializer.UI_camera, from, from + new Vector3(0f, 20f, 0f), to);
		TestGame.Frames(30);
	}

	// The archer dragged onto the wolf, the imp from the backpack onto a free place: the army that the team panel's
	// back button saves is read back after a restart.
	[Fact]
	public void ArmyIsRearrangedByDragsAndBackpackSlotsAreBought()
	{
		StartReturningAndOpenArmy(() =>
		{
			UserDataStorage.Gems = Constants.RESERVE_ONE_COLUMN_PRICE;
			Own(4);
		});
		Assert.True(TeamPanelWindow.IsInstantiatedAndShown() && BackPackWindow.IsInstantiatedAndShown());
		ArmyMonster wolf = BackPackArmyController.instance.ArmyUnits.Find(a => a.Data.monster_id == 2), archer = BackPackArmyController.instance.ArmyUnits.Find(a => a.Data.monster_id == 3);
		Vector2 wolfPlace = wolf.Data.ArmyPlace, archerPlace = archer.Data.ArmyPlace;
		Tile free = BackPackArmyController.instance.AvailableAndNoEnemyTiles().First(t => BackPackArmyController.instance.GetUnitOnTile(t) == null);
		int slots = UserDataStorage.BackPackMaxCount;

		Drag(archer.transform.position, wolf.transform.position);
		Drag(InBackpack(4).transform.position, free.transform.position);
		Click(BackpackUnitsController.instance.transform.Find("BuySlotRow"));
		TestGame.Frames(30);
		Click(BuyBackpackSlotWindow.instance.transform.Find("ButtonsPanel/BuySlotSmall"));
		TestGame.Frames(30);
		Click(TeamPanelWindow.instance.transform.Find("BackpackButton"));
		TestGame.Frames(60);
		TestGame.AssertNoExceptions();
		TestGame.StartOffline(30, Application.persistentDataPath);

		Assert.Equal(new[] { archerPlace, wolfPlace, free.Coords }, new[] { 2, 3, 4 }.Select(id => UserDataStorage.GetCurrentArmy().Single(m => m.monster_id == id).ArmyPlace));
		Assert.Equal(slots + Constants.ITEMS_IN_COLUMN, UserDataStorage.BackPackMaxCount);
		Assert.Equal(0, (int)UserDataStorage.Gems);
		TestGame.AssertNoExceptions();
	}

	// Preset 3 opens at rank switch_army_open_rank_3 (10), shown locked and refused a rank below it.
	[Fact]
	public void ArmyPresetOpensAtTheRankItShows()
	{
		TestGame.StartReturning(() => UserDataStorage.dataobj.levels_completed.Add(MapLevelDataObscured.FirstLevel));
		for (int rank = Constants.switch_army_open_rank_3 - 1; rank <= Constants.switch_army_open_rank_3; rank++)
		{
			UserDataStorage.dataobj.level = rank; // a rank up between two openings of the army
			Click(WindowScriptCore<MapWindow>.instance.transform.Find("ButtonsPanel/ArmyButton"));
			TestGame.Frames(60);
			Transform preset = TeamPanelWindow.instance.transform.Find("PresetContainer/Preset_3");
			Click(preset);
			TestGame.Frames(30);
			bool open = rank >= Constants.switch_army_open_rank_3;
			Assert.Equal(open, preset.Find("Back").GetComponent<UISprite>().color == Color.white);
			Assert.Equal(open ? 2 : 0, UserDataArmyModule.curPreset);
			Click(Backpack("Button_Close"));
			TestGame.Frames(60);
		}
		TestGame.AssertNoExceptions();
	}

	// An evolve or fuse window leaves the backpack in its BACKPACK state; a second close still goes to the map.
	[Fact]
	public void BackpackClosedTwiceAfterEvolveOrFuseShowsTheMap()
	{
		TestGame.StartReturning(() => UserDataStorage.dataobj.levels_completed.AddRange(new[] { MapLevelDataObscured.FirstLevel, MapLevelDataObscured.EvolveUnlockLevel, MapLevelDataObscured.FuseUnlockLevel }));
		foreach (string button in new[] { "EvolveStateButton", "FuseStateButton" })
		{
			Click(WindowScriptCore<MapWindow>.instance.transform.Find("ButtonsPanel/ArmyButton"));
			TestGame.Frames(60);
			Click(Backpack("BottomButtonsPanel/" + button));
			TestGame.Frames(60);
			Click(Backpack("Button_Close"));
			TestGame.Frames(60);
			Click(Backpack("Button_Close"));
			TestGame.Frames(60);

			Assert.True(MapWindow.IsInstantiatedAndShown());
			Assert.False(BackPackWindow.IsInstantiatedAndShown() || ChooseLevelWindow.IsInstantiatedAndShown());
			TestGame.AssertNoExceptions();
		}
	}

	// Set 1 needs the knight and the archer (the start army), set 2 the imp and the brute.
	[Fact]
	public void SetsCountOwnedMonstersAndACompletedSetGivesItsBonus()
	{
		StartReturningAndOpenArmy(() =>
		{
			UserDataStorage.dataobj.levels_completed.Add(MapLevelDataObscured.SetsUnlockLevel);
			UserDataStorage.KnewSet(SetsDataHelper.GetSetById(1));
			UserDataStorage.KnewSet(SetsDataHelper.GetSetById(2));
			Own(4);
		});
		MonsterData knight = UserDataStorage.GetCurrentArmy().Find(m => m.monster_id == 1);
		float attack = knight.permanentAttackBonus;

		Localization.instance.currentLanguage = Language.Russian;
		Click(Backpack("BottomButtonsPanel/ReceptButton"));
		TestGame.Frames(60);
		SetElement[] rows = SetWindow.instance.GetComponentsInChildren<SetElement>();
		// its title, in Russian, joins the window's name and the tab's count as one phrase
		Assert.Equal("Наборы: доступно 2 из " + Constants.max_uncollected_set_num, SetWindow.instance.transform.Find("SetAnchor/SetContainer/Label").GetComponent<UILabel>().text);
		Localization.instance.currentLanguage = Language.English;

		Assert.Equal(new[] { 2, 1 }, new[] { SetsDataHelper.GetSetById(1).collectedNum(), SetsDataHelper.GetSetById(2).collectedNum() });
		Assert.Equal(new[] { true, false }, new[] { 1, 2 }.Select(i => rows[1].transform.Find("Elements/Element_" + i + "/Check").GetComponent<UISprite>().enabled));
		Click(rows[0].transform.Find("ActionButton"));
		TestGame.Frames(60);

		Assert.True(UserDataStorage.IsSetActual(1));
		Assert.False(UserDataStorage.IsSetActual(2));
		Assert.True(knight.permanentAttackBonus > attack);
		MonsterInfoWindow.ShowInfo(knight, null, true); // its info pages its own skill, which set 1 lends (SummonWindow's call)
		TestGame.Frames(60);
		Assert.Equal("Critical hit", MonsterInfoWindow.instance.transform.Find("Right/MonserSkill/SkillName_TF").GetComponent<UILabel>().text);
		TestGame.AssertNoExceptions();

		// a server's Sets config whose set 1 lends the skill of a monster with none (99): after a restart the knight has no empty skill
		string sets = System.IO.File.ReadAllText(System.IO.Path.Combine(TestGame.Repo, "Resources", "XML", "Sets.xml")).Replace("<skill_monster_id>1<", "<skill_monster_id>99<");
		XmlHelpersInitializer.SaveUpdatedConfig(new JalviRo.ConfigData { Name = "Sets", Data = Ionic.Zlib.GZipStream.CompressString(sets) });
		TestGame.StartOffline(30, Application.persistentDataPath);
		Assert.DoesNotContain(null, UserDataStorage.GetCurrentArmy().Find(m => m.monster_id == 1).Skills);
		TestGame.AssertNoExceptions();
	}
}
