using System;
using System.Linq;
using UnityEngine;
using Xunit;

// A new player's start through the intro into the first level, its tutorial, the battle's
// item slots and drags, and a capture after a level, as the player plays them.
public class IntroAndBattleTests : IDisposable
{
	public void Dispose() { EngineHost.Reset(); }

	// A new player skips the intro into the first level.
	static BattlefieldWindow SkipIntro()
	{
		TestGame.StartOffline(0);
		TestGame.Press(WindowScriptCore<IntroWindow>.instance, "SkipButton");
		TestGame.RunUntil(() => BattlefieldWindow.IsInstantiatedAndShown() && FieldController.instance != null);
		return WindowScriptCore<BattlefieldWindow>.instance;
	}

	// The army waits for the player: standing still, or its melee paused for a swipe.
	static bool ArmyWaits()
	{
		return !FieldController.instance.movementModule.isMoving && (!FieldController.IsBattlePhase || FieldController.instance.swipePaused);
	}

	// A tap by the pointer on a shown monster (or a field item).
	internal static void Tap(UnityEngine.Object obj)
	{
		TestGame.Pointer(Initializer.UI_camera, ((Component)obj).transform.position);
	}

	[Fact]
	public void IntroPlaysItsStepsAndSkipLeadsToTheFirstLevel()
	{
		TestGame.StartOffline(0);
		Transform intro = WindowScriptCore<IntroWindow>.instance.transform.Find("Intro1");

		Assert.True(IntroWindow.IsInstantiatedAndShown());
		Assert.True(intro.Find("Step1").gameObject.activeInHierarchy);
		TestGame.Frames(100);
		Assert.False(intro.Find("Step1").gameObject.activeSelf);
		Assert.True(intro.Find("Step2").gameObject.activeInHierarchy);
		Assert.False(BattlefieldWindow.IsInstantiatedAndShown());

		TestGame.Press(WindowScriptCore<IntroWindow>.instance, "SkipButton");
		TestGame.RunUntil(() => BattlefieldWindow.IsInstantiatedAndShown());

		Assert.False(IntroWindow.IsInstantiatedAndShown());
		Assert.True(UserDataStorage.currentLevel.mapLevel == MapLevelDataObscured.FirstLevel);
		TestGame.AssertNoExceptions();
	}

	// The first level's tutorial shows its first step, goes to the second on the Forward tap, hides it while
	// the army fights, shows it again when the melee pauses for the player, and is finished by the next tap.
	[Fact]
	public void FirstLevelTutorialShowsItsStepAndFollowsTheForwardTaps()
	{
		BattlefieldWindow window = SkipIntro();
		Transform first = window.transform.Find("Tutorials/Tutorial_1_1"), second = window.transform.Find("Tutorials/Tutorial_1_2");

		Assert.True(TutorialListener.TutorialShown(1, 1));
		Assert.True(first.gameObject.activeInHierarchy);
		Assert.Equal("Tap Forward: your army moves on and fights the enemies ahead.", first.Find("Anchor/Objects/Text").GetComponent<UILabel>().text);

		TestGame.Press(window, "BottomRight/MoveButton");
		Assert.False(first.gameObject.activeSelf);
		Assert.True(TutorialListener.TutorialShown(1, 2));
		TestGame.RunUntil(() => FieldController.IsBattlePhase);
		Assert.False(second.gameObject.activeSelf);
		TestGame.RunUntil(ArmyWaits);
		Assert.True(second.gameObject.activeInHierarchy);

		TestGame.Press(window, "BottomRight/MoveButton");
		Assert.False(TutorialListener.HasShownTutorials);
		Assert.True(UserDataStorage.FinishedTutorialsContains(1));
		TestGame.AssertNoExceptions();
	}

	// The first level's second item slot holds the healing potion: refused while the army is unhurt, used once
	// it is hurt.
	[Fact]
	public void ItemFromTheBattleItemSlotIsUsedOnlyWhenItCanWork()
	{
		BattlefieldWindow window = SkipIntro();
		BattleItem slot = window.transform.Find("BottomCenter/BattleItems/BattleItemsContainer/BattleItem2").GetComponent<BattleItem>();
		Assert.Equal(3, slot.Data.count);

		TestGame.Press(slot, "Button");
		Assert.Equal(3, UserDataStorage.GetUpdatedItem(slot.Data.item_id).count);

		TestGame.RunUntil(() =>
		{
			if (FieldArmyController.instance.HasDamagedUnits() && ArmyWaits()) return true;
			if (ArmyWaits()) BattlefieldWindow.AutoMoveForward();
			return false;
		});
		float health = FieldArmyController.instance.ArmyUnits.Sum(u => u.health);
		TestGame.Press(slot, "Button");
		TestGame.Frames(30);

		Assert.Equal(2, UserDataStorage.GetUpdatedItem(slot.Data.item_id).count);
		Assert.Equal(2, slot.Data.count);
		Assert.True(FieldArmyController.instance.ArmyUnits.Sum(u => u.health) > health);
		TestGame.AssertNoExceptions();
	}

	// The first level leads straight to the second, whose first item slot holds the attack potion: it raises
	// each army monster's attack by its 20%.
	[Fact]
	public void AttackPotionRaisesTheArmysAttackByItsPercent()
	{
		BattlefieldWindow window = SkipIntro();
		TestGame.RunUntil(() =>
		{
			if (ArmyWaits() && UserDataStorage.currentLevel.mapLevel == MapLevelDataObscured.SecondLevel) return true;
			if (ArmyWaits() && !FieldController.LevelEnded) BattlefieldWindow.AutoMoveForward();
			return false;
		}, 5000);
		BattleItem slot = window.transform.Find("BottomCenter/BattleItems/BattleItemsContainer/BattleItem1").GetComponent<BattleItem>();
		Assert.Equal(3, slot.Data.item_id);
		int[] attack = FieldArmyController.instance.ArmyUnits.Select(u => (int)u.Data.attack).ToArray();

		TestGame.Press(slot, "Button");
		TestGame.Frames(30);

		Assert.Equal(attack.Select(a => (int)(a * 0.2f)), FieldArmyController.instance.ArmyUnits.Select(u => u.Data.attack_buff));
		Assert.All(FieldArmyController.instance.ArmyUnits, u => Assert.True(u.Data.attack_buff > 0));
		TestGame.AssertNoExceptions();
	}

	// After a move (which picks up the items ahead) the army may be rearranged when its melee pauses: the
	// picture of boost items does not stay open in the way, and an army monster dragged onto another swaps with it.
	[Fact]
	public void ArmyMonsterCanBeDraggedAfterAMove()
	{
		BattlefieldWindow window = SkipIntro();
		TestGame.Press(window, "BottomRight/MoveButton");
		TestGame.RunUntil(() => FieldController.IsBattlePhase && FieldController.instance.swipePaused);
		ArmyMonster monster = FieldArmyController.instance.ArmyUnits[0], other = FieldArmyController.instance.ArmyUnits[1];
		Vector2 place = monster.Coords, otherPlace = other.Coords;

		Assert.False(PictureWindow.IsInstantiatedAndShown());
		MonsterTests.Drag(monster.transform.position, other.transform.position);

		Assert.Equal(new[] { otherPlace, place }, new[] { monster.Coords, other.Coords });
		TestGame.AssertNoExceptions();
	}

	// A tap on an enemy of the first level makes it the army's target, marked as such.
	[Fact]
	public void TappedEnemyBecomesTheTarget()
	{
		SkipIntro();
		EnemyMonster enemy = FieldController.instance.EnemyMonsters[0];

		Tap(enemy);

		Assert.Same(enemy, MonsterActionBehaviour<TargetBehaviour>.instance.monsterToHit);
		Assert.True(enemy.isTargeted);
		TestGame.AssertNoExceptions();
	}

	// After a won level: the result windows' buttons, until the capture window is shown.
	static CaptureInfoWindow PressToCapture()
	{
		TestGame.PressResultsUntil(CaptureInfoWindow.IsInstantiatedAndShown);
		return WindowScriptCore<CaptureInfoWindow>.instance;
	}

	// A new player wins the first two levels; the monsters caught on the way wait in the capture window, a
	// double tap on each captures it, and Next puts them in the backpack, each with an id of its own.
	[Fact]
	public void MonstersCapturedInBattleLandInTheBackpackWithTheirOwnIds()
	{
		SkipIntro();
		TestGame.RunUntil(() =>
		{
			if (BattlefieldWindow.IsInstantiatedAndShown() && !FieldController.LevelEnded && !FieldController.instance.movementModule.isMoving) BattlefieldWindow.AutoMoveForward();
			return LevelCompletedWindow.IsInstantiatedAndShown();
		}, 5000);
		int caught = CaptureInfoWindow.capturedMonsters.Count;
		Assert.True(caught > 0);
		Assert.Empty(UserDataStorage.BackPack_Monsters);
		CaptureInfoWindow window = PressToCapture();
		MonsterCaptured[] cards = window.GetComponentsInChildren<MonsterCaptured>();
		Assert.Equal(caught, cards.Length);
		Assert.False(window.transform.Find("BottomRight/NextButton").gameObject.activeSelf);

		foreach (MonsterCaptured card in cards)
		{
			Monster monster = card.transform.Find("Monster").GetComponent<Monster>();
			Tap(monster);
			Assert.Equal(MonsterCaptured.State.CanCapture, card.state);
			Tap(monster);
		}
		TestGame.Frames(30);
		Assert.All(cards, card => Assert.Equal(MonsterCaptured.State.Captured, card.state));
		TestGame.Press(window, "BottomRight/NextButton");
		TestGame.RunUntil(() => MapWindow.IsInstantiatedAndShown());

		Assert.Equal(cards.Select(c => c.monData.monster_id).OrderBy(id => id), UserDataStorage.BackPack_Monsters.Select(m => m.monster_id).OrderBy(id => id));
		Assert.All(UserDataStorage.BackPack_Monsters, m => Assert.True(m.real_id > 0));
		Assert.Equal(caught, UserDataStorage.BackPack_Monsters.Select(m => m.real_id).Distinct().Count());
		Assert.Empty(CaptureInfoWindow.capturedMonsters);
		TestGame.AssertNoExceptions();
	}

	// Once level 1-3-3 is done, a capture after a level counts the player's capture nets (Items.xml row 4): a caught
	// imp whose roll fails is taken with the net's button for one net (the counter shows what is left), and Next
	// puts it in the backpack. Once PvP is open (1-6-1), the battle's elite chance can make the caught imp golden.
	[Fact]
	public void CaptureNetAfterLevel133TakesAFailedMonsterAndNextKeepsIt()
	{
		TestGame.StartReturning(() =>
		{
			foreach (MapLevelDataObscured played in new[] { MapLevelDataObscured.FirstLevel, MapLevelDataObscured.SecondLevel, MapLevelDataObscured.capture_item_buy_unlock_level, MapLevelDataObscured.PvPUnlockLevel })
				UserDataStorage.SetLevelCompleted(NewLevelDataHelper.GetLevelData(played));
		}, 0);
		int nets = UserDataStorage.GetUpdatedItem(4).count;
		UserDataStorage.SaveUserBeforeLevelStart();
		// the engine's dice from a seed where the battle catches one imp, rolled elite (10% at NORMAL), whose capture roll fails
		TestGame.SeedDice(149);
		BattlefieldWindow.ShowBattleWindow(MapLevelDataObscured.SecondLevel);
		BattleTests.Fight();
		CaptureInfoWindow window = PressToCapture();
		MonsterCaptured card = window.GetComponentsInChildren<MonsterCaptured>().Single();
		Assert.Equal("Golden monster", card.transform.Find("InbornLabel").GetComponent<UILabel>().text);
		Assert.Equal("Inborn bonus +20%, golden +20%", card.transform.Find("Plus").GetComponent<DescriptionShower>().tipString);
		UILabel counter = window.transform.Find("BottomLeft/ItemCount/Label").GetComponent<UILabel>();
		Tap(card.transform.Find("Monster").GetComponent<Monster>());
		Tap(card.transform.Find("Monster").GetComponent<Monster>());
		TestGame.Frames(30);
		Assert.Equal(nets.ToString(), counter.text);
		Assert.Equal(MonsterCaptured.State.Failed, card.state); // the tests' seeded roll
		TestGame.Press(window, "BottomLeft/BigItemButton");
		TestGame.Frames(30);
		Assert.Equal((nets - 1).ToString(), counter.text);

		Assert.Equal(MonsterCaptured.State.Captured, card.state);
		TestGame.Press(window, "BottomRight/NextButton");
		TestGame.RunUntil(() => MapWindow.IsInstantiatedAndShown());
		Assert.Equal(card.monData.monster_id, UserDataStorage.BackPack_Monsters.Single().monster_id);
		Assert.Equal(ModifierType.GOLD, UserDataStorage.BackPack_Monsters.Single().inbornModificator.modifierType);
		TestGame.AssertNoExceptions();
	}
}
