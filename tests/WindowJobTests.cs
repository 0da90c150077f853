using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The jobs of the fuse, summon, daily-reward and army windows, opened from their callers' entry points
// in a game started offline.
public class WindowJobTests
{
	static void Click(Transform button)
	{
		button.GetComponent<ButtonListener>().OnClick();
	}

	[Fact]
	public void FusedMonsterGainsTheFedOnesExperienceAndTheFedOneIsGone()
	{
		TestGame.StartOffline();
		UserDataStorage.dataobj.levels_completed.Add(MapLevelDataObscured.FuseUnlockLevel);
		MonsterData target = MonsterDataHelper.GetMonsterDataById(6), fed = MonsterDataHelper.GetMonsterDataById(5);
		target.ApplyInbornModifiers(target.CreateMegaInbornMod()); // a direwolf as a mega evolve makes it
		UserDataStorage.PlaceMonsterToBackpack(target);
		UserDataStorage.PlaceMonsterToBackpack(fed);
		int expected = target.Exp + fed.GetFuseExp(target.race);

		WindowScriptCore<BackPackWindow>.instance.SwitchToFuse(target, false);
		TestGame.Frames(60);
		FuseWindow.instance.CheckForFuseMonster(UserDataStorage.GetMonsterByRealId(UserDataStorage.WarlordRealId)); // never food
		FuseWindow.instance.CheckForFuseMonster(fed);
		Click(FuseWindow.instance.transform.Find("FuseButton"));
		TestGame.Frames(60);

		Assert.Equal(expected, target.Exp);
		Assert.DoesNotContain(UserDataStorage.BackPack_Monsters, m => m.real_id == fed.real_id);
		Assert.NotNull(UserDataStorage.GetMonsterByRealId(UserDataStorage.WarlordRealId));
		// the direwolf's skill chance (Skills.xml: 0.25) in the info shown after the fuse; its green mark's tip (its
		// maximum, Monsters.xml: 0.5) and its line, race and gender apart
		Assert.EndsWith(Localization.instance.Get("#skill_chance").Replace("%chance%", "25") + ")", MonsterInfoWindow.instance.transform.Find("Right/MonserSkill/SkillInfo_TF").GetComponent<UILabel>().text);
		Assert.Equal("Green monster: stats +10% (max 50%)", MonsterInfoWindow.instance.transform.Find("Left/MonsterContainer/MonsterPlusIndicator").GetComponent<DescriptionShower>().tipString);
		Assert.Equal("Beast, Male, Defence, green +10%", MonsterInfoWindow.instance.transform.Find("Right/MonsterClass_TF").GetComponent<UILabel>().text);
	}

	[Fact]
	public void FuseStaysLockedUntilItsLevelIsCompleted()
	{
		TestGame.StartOffline();

		WindowScriptCore<BackPackWindow>.instance.SwitchToFuse(null, false);

		Assert.True(WindowScriptCore<FuseLockedWindow>.IsInstantiatedAndShown());
		Assert.False(WindowScriptCore<FuseWindow>.IsInstantiatedAndShown());

		// its close button closes the notice
		TestGame.Frames(10);
		Click(WindowScriptCore<FuseLockedWindow>.instance.transform.Find("CloseButton"));
		TestGame.Frames(10);
		Assert.False(WindowScriptCore<FuseLockedWindow>.IsInstantiatedAndShown());
	}

	// The gems lot (30 of the new player's 50 gems): once summoned, then short of its price.
	[Fact]
	public void SummonSpendsItsPriceAndAddsAMonsterOnlyWithThePriceAtHand()
	{
		TestGame.StartOffline();
		int gems = UserDataStorage.GetResourceCount(ResourceType.GEMS), monsters = UserDataStorage.BackPack_Monsters.Count;

		ShopWindow.ShowShop(ShopWindow.State.SUMMON, null, 1);
		TestGame.Frames(60);
		for (int i = 0; i < 2; i++)
		{
			// the lots are made again after each summon
			Click(SummonWindow.instance.ItemsController.GetTransformOfLotWithId(2).Find("SummonButton"));
			TestGame.Frames(60);
		}

		Assert.Equal(gems - 30, UserDataStorage.GetResourceCount(ResourceType.GEMS));
		Assert.Equal(monsters + 1, UserDataStorage.BackPack_Monsters.Count);
		Assert.True(NoMoneyWindow.IsInstantiatedAndShown());
	}

	// The summon shop opened with a back step (as the backpack, evolve and PvP windows open it): the bank tab and
	// back to summon, then back closes the shop and takes the step, once.
	[Fact]
	public void ShopClosedAfterTheBankTabTakesItsBackStep()
	{
		TestGame.StartOffline();
		int backs = 0;
		ShopWindow.ShowShop(ShopWindow.State.SUMMON, () => backs++, 1);
		TestGame.Frames(60);
		foreach (string button in new[] { "Bottom/CenterButtonGrid/BankButton", "Bottom/BackButton", "Bottom/BackButton" })
		{
			Click(ShopWindow.instance.transform.Find(button));
			TestGame.Frames(60);
		}
		Assert.False(ShopWindow.IsInstantiatedAndShown());
		Assert.Equal(1, backs);
		TestGame.AssertNoExceptions();
	}

	// Nine summons of the gold lot (Summon_Items.xml row 1: elite pity past 5 summons, give or take 2, then past 10):
	// the first four are ordinary, pity makes one elite (gold inborn modifier) by the ninth, and only one; its info shows its gold tip.
	[Fact]
	public void SummonsAreOrdinaryUntilThePityIntervalMakesOneElite()
	{
		TestGame.StartReturning(() => UserDataStorage.SetLevelCompleted(NewLevelDataHelper.GetLevelData(MapLevelDataObscured.FirstLevel)));
		UserDataStorage.Gold = 900;

		ShopWindow.ShowShop(ShopWindow.State.SUMMON, null, 1);
		TestGame.Frames(60);
		var elite = new List<bool>();
		string tip = null; // the golden mark's tip in the info the summon shows, and the elite's rarity
		MonsterData.Rarity rarity = MonsterData.Rarity.NO;
		for (int i = 0; i < 9; i++)
		{
			Click(SummonWindow.instance.ItemsController.GetTransformOfLotWithId(1).Find("SummonButton"));
			TestGame.Frames(60);
			elite.Add(UserDataStorage.BackPack_Monsters.OrderBy(m => m.real_id).Last().HasInbornModifierType(ModifierType.GOLD));
			if (elite.Last())
			{
				tip = MonsterInfoWindow.instance.transform.Find("Left/MonsterContainer/MonsterPlusIndicator").GetComponent<DescriptionShower>().tipString;
				rarity = UserDataStorage.BackPack_Monsters.OrderBy(m => m.real_id).Last().rarity;
			}
		}

		Assert.DoesNotContain(true, elite.Take(4));
		Assert.Single(elite, true);
		// the elite reads its gold bonus and the maximum of its Monsters.xml row: common 20% (max 0.4), uncommon 30% (max 0.5)
		bool common = rarity == MonsterData.Rarity.COMMON;
		Assert.Equal(Localization.instance.Get("#hint_monster_plus_gold").Replace("%val%", common ? "20" : "30").Replace("%maxVal%", common ? "40" : "50"), tip);
		Assert.Equal(0, UserDataStorage.Gold);
		TestGame.AssertNoExceptions();
	}

	// The army opened with the army button of a level with a contract (Level_1_2_1, LevelsInfo_1.xml) shows the
	// contract above it, as the level's window shows it.
	[Fact]
	public void ArmyOpenedFromALevelShowsItsContract()
	{
		TestGame.StartReturning(() =>
		{
			foreach (string level in new[] { "Level_1_1_1", "Level_1_1_2", "Level_1_1_3" })
				UserDataStorage.SetLevelCompleted(NewLevelDataHelper.GetLevelData(new MapLevelDataObscured(level, "Sector")));
		}, 60);
		MapTests.Tap(MapManager.instance._Sectors[0].getLocationById(2));
		string text = WindowScriptCore<ChooseLevelWindow>.instance.transform.Find("Middle/Contracts/Contract1/ContractDescr_TF").GetComponent<UILabel>().text;
		TestGame.Press(WindowScriptCore<ChooseLevelWindow>.instance, "Bottom/ArmyButton");
		TestGame.Frames(60);

		Assert.True(BackPackWindow.IsInstantiatedAndShown());
		Transform levelInfo = TeamPanelWindow.instance.transform.Find("LevelInfo");
		Assert.True(levelInfo.gameObject.activeSelf);
		Assert.Equal(text, levelInfo.Find("CurrentContract/ContractDescr_TF").GetComponent<UILabel>().text);
		TestGame.AssertNoExceptions();
	}

	[Fact]
	public void DailyRewardIsGivenOnce()
	{
		TestGame.StartOffline();
		UserDataStorage.dataobj.levels_completed.Add(MapLevelDataObscured.DAILY_BONUS_UNLOCK_LEVEL);
		// as the server's rewards answer is taken in (JalviRo.ChatAndRewards.cs)
		UserDataStorage.CleatRewardListsByTypes(new System.Collections.Generic.List<RemoteRewardType> { RemoteRewardType.daily });
		UserDataStorage.AddDailyRewardFromServer(new RemoteRewardData { id = "1", type = RemoteRewardType.daily, count_days = 1 });
		int gold = UserDataStorage.GetResourceCount(ResourceType.COINS);

		DailyRewardWindow.instance.ShowDailyReward(false);
		TestGame.Frames(30);
		Transform take = DailyRewardWindow.instance.transform.Find("TakeButton");
		Click(take);
		Click(take);
		WindowScriptCore<MapWindow>.instance.OnShowNextDailyRewardClicked();
		TestGame.Frames(30);

		Assert.False(take.gameObject.activeSelf);
		Assert.Equal(gold + 100, UserDataStorage.GetResourceCount(ResourceType.COINS));
		Assert.False(UserDataStorage.HasDailyReward());
	}
}
