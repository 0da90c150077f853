using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Special offers, bundles and premium chests, reached as an offline player
// reaches them.
public class OffersTests : IDisposable
{
	public void Dispose() { EngineHost.Reset(); }

	// A returning player who has completed the given levels (saved), started again on that data.
	static void ReturnWith(Action more, params MapLevelDataObscured[] levels)
	{
		TestGame.StartReturning(() =>
		{
			foreach (MapLevelDataObscured level in levels)
				UserDataStorage.SetLevelCompleted(NewLevelDataHelper.GetLevelData(level));
			if (more != null) more();
		}, 60);
	}

	[Fact]
	public void ActionsButtonShowsTheOffersAndItsCardLeadsToTheBank()
	{
		ReturnWith(null, MapLevelDataObscured.FirstLevel, MapLevelDataObscured.action_button_unlock_level);
		GameObject button = GameObject.Find("ActionsButton");
		Assert.True(button.transform.Find("Pimp").gameObject.activeSelf);

		button.GetComponent<ButtonListener>().OnClick();
		TestGame.Frames(30);

		Assert.True(ActionWindow.IsInstantiatedAndShown());
		Transform list = ActionWindow.instance.transform.Find("SmallActionsContainer/ActionsContainer/ActionsElementContainer");
		// the bundle's card first, then the action's (Actions.xml row 1)
		Assert.Equal(new[] { "smallBundle_bundle_starter", "smallAction_action_gems" }, Enumerable.Range(0, list.childCount).Select(i => list.GetChild(i).name));
		Assert.Contains(1, UserDataStorage.SeenActions.Select(x => (int)x));
		Assert.False(button.transform.Find("Pimp").gameObject.activeSelf);

		list.Find("smallAction_action_gems/Button").GetComponent<ButtonListener>().OnClick();
		TestGame.Frames(60);
		Assert.True(ShopWindow.IsInstantiatedAndShown());
		TestGame.AssertNoExceptions();
	}

	// Bundles.xml row 1 costs real money: billing answers unpaid, so nothing is given or charged and it can be bought later.
	[Fact]
	public void BundleFromItsMapButtonIsRefusedUnpaid()
	{
		ReturnWith(null, MapLevelDataObscured.FirstLevel);
		double gems = UserDataStorage.Gems, gold = UserDataStorage.Gold;

		GameObject.Find("Bundle_1").GetComponent<ButtonListener>().OnClick();
		TestGame.Frames(60);
		Assert.True(BundleWindow.IsInstantiatedAndShown());
		BundleElement bundle = BundleWindow.instance.GetComponentInChildren<BundleElement>();
		// Bundles.xml row 1: its rewards' icons (from the first interface atlas) and counts
		Assert.Equal(new[] { "gems:100", "gold:2000" }, bundle.grid.GetComponentsInChildren<BundleGridElement>().Select(c => (c.image.enabled ? c.image.spriteName : "") + ":" + c.countLabel.text));
		bundle.buyButton.GetComponent<ButtonListener>().OnClick();
		TestGame.Frames(30);

		Assert.Equal(gems, UserDataStorage.Gems);
		Assert.Equal(gold, UserDataStorage.Gold);
		Assert.Equal(0, (int)UserDataBankModule.GetBundleSaveDataById(1, false).interface_bought_count);
		Assert.True(BundleElement.canBuy);
		Assert.True(bundle.buyButton.activeSelf);
		Assert.Contains(BundleDataHelper.GetActualBundleData(), b => b.id == 1);
		TestGame.AssertNoExceptions();
	}

	// Level 1-1-3 played (with what the player does first in the fight, if given) and won, its result windows pressed
	// up to the collected chests.
	internal static void WinThirdLevel(Action first = null)
	{
		UserDataStorage.SaveUserBeforeLevelStart();
		BattlefieldWindow.ShowBattleWindow(new MapLevelDataObscured("Level_1_1_3", "Sector"));
		if (first != null) first();
		BattleTests.Fight();
		Assert.True(FieldController.JustWon);
		TestGame.PressResultsUntil(CollectInfoWindow.IsInstantiatedAndShown);
		TestGame.Frames(60);
	}

	// Each win on level 1-1-3 finds its premium chest p1 (Sector_1_Level_1.xml: gold 50 at 100%, price 5 gems, free
	// from rank 10) and puts it in the backpack; the first is opened for gems from the chests window, the second
	// opened free at rank 10, the third destroyed from the backpack.
	[Fact]
	public void PremiumChestWonOnLevel3IsOpenedForGemsThenFreeAndAnotherDestroyedFromTheBackpack()
	{
		// the player's army: two level-20 elite direwolves beside the warlord
		ReturnWith(() =>
		{
			var army = UserDataStorage.dataobj.army_monsters;
			for (int i = 0; i < army.Count; i++)
			{
				if (army[i].real_id == UserDataStorage.WarlordRealId) continue;
				MonsterData wolf = MonsterDataHelper.GetMonsterDataById(6);
				wolf.real_id = army[i].real_id;
				wolf.ArmyPlace = army[i].ArmyPlace;
				wolf.Exp = MonsterGrowthHelper.GetExpForGrowthAndLevel(wolf.growth, 20);
				wolf.inbornModificator = wolf.CreateFullMegaEvolveInbornModifier(true, true);
				army[i] = wolf;
			}
		}, MapLevelDataObscured.FirstLevel, MapLevelDataObscured.SecondLevel, MapLevelDataObscured.HARD_ENEMY_STATS_LEVEL);

		Assert.Equal(0, UserDataStorage.GetTodayWinsCount());
		WinThirdLevel();
		Assert.Equal(1, UserDataStorage.GetTodayWinsCount()); // a story win, with 1-6-1 played, counts in today's wins
		Assert.Single(UserDataStorage.BackPackChests);
		double gems = UserDataStorage.Gems, gold = UserDataStorage.Gold;
		WindowScriptCore<CollectInfoWindow>.instance.GetComponentsInChildren<CollectedItem>().Single(c => c.ItemType == CollectedItem.Type.PREMIUM_CHEST).GetComponent<ButtonListener>().OnClick();
		TestGame.Frames(30);
		TestGame.Press(PremiumChestUnlockWindow.instance, "ButtonsPanel/OpenButton");
		TestGame.Frames(60);
		Assert.Equal(gems - 5, UserDataStorage.Gems);
		Assert.Equal(gold + 50, UserDataStorage.Gold);
		Assert.Empty(UserDataStorage.BackPackChests);
		TestGame.Press(PremiumChestUnlockWindow.instance, "OkButton");
		TestGame.Frames(60);
		TestGame.PressBackToMap();

		UserDataStorage.dataobj.level = 10; // the chest's free rank (p1_free_level) reached
		WinThirdLevel();
		gems = UserDataStorage.Gems;
		gold = UserDataStorage.Gold;
		TestGame.Press(WindowScriptCore<CollectInfoWindow>.instance, "ContainerAnchor/ItemsContainer/premium_0");
		TestGame.Frames(30);
		TestGame.Press(PremiumChestUnlockWindow.instance, "ButtonsPanel/OpenButton");
		TestGame.Frames(60);
		Assert.Equal(gems, UserDataStorage.Gems);
		Assert.Equal(gold + 50, UserDataStorage.Gold);
		TestGame.Press(PremiumChestUnlockWindow.instance, "OkButton");
		TestGame.Frames(60);
		TestGame.PressBackToMap();

		WinThirdLevel();
		TestGame.Press(WindowScriptCore<CollectInfoWindow>.instance, "ContainerAnchor/ItemsContainer/premium_0");
		TestGame.Frames(30);
		TestGame.Press(PremiumChestUnlockWindow.instance, "ButtonsPanel/DestroyButton"); // "later" outside the backpack
		TestGame.Frames(60);
		TestGame.PressBackToMap();
		Assert.Single(UserDataStorage.BackPackChests);
		gems = UserDataStorage.Gems;
		gold = UserDataStorage.Gold;

		TestGame.Press(WindowScriptCore<MapWindow>.instance, "ButtonsPanel/ArmyButton");
		TestGame.Frames(60);
		UnitPlace place = BackPackWindow.instance.GetComponentsInChildren<UnitPlace>().Single(u => u.hasChest);
		place.chestPic.GetComponent<ButtonListener>().OnClick();
		TestGame.Frames(30);
		TestGame.Press(PremiumChestUnlockWindow.instance, "ButtonsPanel/DestroyButton");
		TestGame.Frames(60);

		Assert.Empty(UserDataStorage.BackPackChests);
		Assert.Equal(gems, UserDataStorage.Gems);
		Assert.Equal(gold, UserDataStorage.Gold);
		Assert.False(PremiumChestUnlockWindow.IsInstantiatedAndShown());
		Assert.True(BackPackWindow.IsInstantiatedAndShown());
		TestGame.AssertNoExceptions();
	}
}
