/*
 * Tests the profile store directly, without windows. Before each test the constructor starts a new
 * offline player and stops once the start army exists. Each test then changes the profile through
 * UserDataStorage calls and checks what they store, and Dispose resets the engine so that no test
 * sees another's data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The player's profile (NUserData, UserData) and its store (UserDataStorage) after the offline start.
public class ProfileTests : IDisposable
{
	// A new player, stopped once the start has given the start army (before the intro's level).
	public ProfileTests()
	{
		TestGame.StartOffline(0);
		TestGame.RunUntil(() => Profile.army_monsters.Count > 0);
	}

	public void Dispose() { EngineHost.Reset(); }

	/// <summary>
	/// A shortcut to the store's current profile, read again on each use.
	/// </summary>
	static NUserData Profile { get { return UserDataStorage.dataobj; } }

	/// <summary>
	/// Sets up the first level as a started game would: its map level is set, the user is saved
	/// before the start, and the level becomes current. Callers then complete it or apply its
	/// rewards.
	/// </summary>
	static LevelData PlayFirstLevel()
	{
		LevelData level = NewLevelDataHelper.GetLevelData(MapLevelDataObscured.FirstLevel);
		level.mapLevel = MapLevelDataObscured.FirstLevel;
		UserDataStorage.SaveUserBeforeLevelStart();
		UserDataStorage.currentLevel = level;
		return level;
	}

	[Fact]
	public void NewProfileComesBackFromItsSave()
	{
		Assert.Equal(new[] { 1, 2, 3 }, Profile.army_monsters.Select(m => m.monster_id).OrderBy(x => x));
		UserDataStorage.SetLevelCompleted(PlayFirstLevel());
		MonsterData wolf = Profile.army_monsters.Find(m => m.monster_id == 2);
		wolf.Exp = 120;
		UserDataStorage.PlaceMonsterToBackpack(MonsterDataHelper.GetMonsterDataById(4));
		UserDataStorage.PlaceMonsterToBackpack(MonsterDataHelper.GetMonsterDataById(4));
		UserDataStorage.Gold += 77;
		UserDataStorage.SaveCurrentUserData();
		// Joins each owned monster's real id, kind, exp and place, sorted by real id, so the
		// comparison ignores list order.
		Func<NUserData, string> owned = p => string.Join(";", p.army_monsters.Concat(p.backpack_monsters).OrderBy(m => m.real_id).Select(m => m.real_id + ":" + m.monster_id + ":" + m.Exp + ":" + m.ArmyPlace));
		// Both imps are saved as one entry of their kind that holds two real ids.
		Assert.Equal(2, Profile.backpack_monsters_save.Single(x => x.monster_id == 4).real_ids.Length);
		string before = owned(Profile);
		double gold = Profile.gold, gems = Profile.gems;

		// The checks after it read Profile again and expect the loaded data to match the saved
		// data.
		new NUserData().LoadUser();

		Assert.Equal(before, owned(Profile));
		Assert.Equal(2, Profile.backpack_monsters.Count(m => m.monster_id == 4));
		Assert.Equal(new[] { gold, gems }, new[] { Profile.gold, Profile.gems });
		Assert.True(UserDataStorage.LevelCompleted(MapLevelDataObscured.FirstLevel));
	}

	[Fact]
	public void MonsterStatsAndEvolveRecipeComeFromTheData()
	{
		MonsterData direwolf = MonsterDataHelper.GetMonsterDataById(6);
		Assert.Equal(14f, direwolf.attack);
		direwolf.level = direwolf.max_level;
		// At its maximum level the direwolf's attack grows from 14 to 60.
		Assert.Equal(new[] { 60f, 60f, 520f }, new[] { direwolf.attack, direwolf.defence, direwolf.max_health });

		// The wolf (2) and the imp (4) go into the direwolf, two ingredients at step 0 for 500
		// gold, and the wolf's next step is the direwolf (6).
		Assert.True(direwolf.CanEvolveFromMonster(2) && direwolf.CanEvolveFromMonster(4));
		Assert.Equal(2, direwolf.GetIngredientsCount(0));
		Assert.Equal(500, direwolf.getEvolveCurrentPrice(0));
		Assert.Equal(6, MonsterDataHelper.GetMonsterDataById(2).next_evolve_step);
	}

	[Fact]
	public void LevelRewardsAreAppliedOnce()
	{
		PlayFirstLevel();
		double gold = UserDataStorage.Gold;
		UserDataStorage.ApplyLevelReward(new LevelReward(LevelReward.RewardType.GOLD, 40));

		// The second call adds nothing: the 40 gold is counted once, one normal completion is
		// recorded, and the collected list ends empty.
		UserDataStorage.ApplyAllLevelRewards();
		UserDataStorage.ApplyAllLevelRewards();

		Assert.Equal(gold + 40, UserDataStorage.Gold);
		Assert.Equal(1, (int)UserDataStorage.GetCompletedSaveLevel(MapLevelDataObscured.FirstLevel).normal_completed_times);
		Assert.Empty(UserDataStorage.CollectedAfterLevelRewards);
	}

	[Fact]
	public void SoldMonstersPayTheirPrice()
	{
		List<MonsterData> sold = Profile.army_monsters.FindAll(m => m.monster_id != PlayerDataHelper.WarlordId);
		double gold = UserDataStorage.Gold;

		// Everyone but the warlord is sold, two start monsters at 20 gold each, so gold rises by
		// 40.
		UserDataStorage.SellMonsters(sold);

		Assert.Equal(gold + 20 + 20, UserDataStorage.Gold);
		Assert.Equal(new[] { PlayerDataHelper.WarlordId }, Profile.army_monsters.Select(m => m.monster_id));
	}

	[Fact]
	public void ResourcesAreSpentOnlyWhenThereAreEnough()
	{
		UserDataStorage.Gems = 100;
		// 101 is over the 100 gems and refused, and 100 is exactly enough.
		Assert.False(UserDataStorage.HasEnoughResource(ResourceType.GEMS, 101));
		Assert.False(UserDataStorage.HasEnoughResource(ResourceType.STONE, 1));
		Assert.True(UserDataStorage.HasEnoughResource(ResourceType.GEMS, 100));

		// The unlock costs all 100 gems, leaving 0, and records one purchase of that location.
		UserDataStorage.BuyLocationUnlock(1, "Sector", 1, "Location", 100, false);

		Assert.Equal(0, UserDataStorage.Gems);
		Assert.Equal(1, UserDataStorage.LocationBoughtCount(1, "Sector", 1, "Location"));
	}

	[Fact]
	public void EnergyComesBackOneAtATime()
	{
		Assert.Equal(0, UserDataStorage.TimeUntilEnergyRestore());
		float max = UserDataStorage.MaxEnergy;
		// Two below the maximum, with the restore timer starting now.
		Profile.energy = max - 2;
		Profile.lastTimeEnergyRestored = UserDataStorage.serverNowTime;
		int wait = UserDataStorage.TimeUntilEnergyRestore();
		Assert.True(wait > 0);

		// Moving the last restore back by wait + 1 seconds gives one unit and restarts the timer.
		// For example, a wait of 300 moved back 301 seconds leaves about 299.
		Profile.lastTimeEnergyRestored = Profile.lastTimeEnergyRestored.AddSeconds(-wait - 1);

		Assert.InRange(UserDataStorage.TimeUntilEnergyRestore(), wait - 2, wait - 1);
		Assert.Equal(max - 1, UserDataStorage.Energy);
	}

	[Fact]
	public void QuestIsAddedProgressedAndRemoved()
	{
		QuestData quest = UserDataStorage.CurrentQuests.Find(q => q.id == 3);
		Assert.NotNull(quest);

		// The quest must stay incomplete until it has had as many first-time completions as its
		// value.
		for (int i = 0; i < quest.value; i++)
		{
			Assert.False(quest.isCompleted);
			QuestHandler.GetSignal(QuestHandler.QuestSignal.LevelCompletedFirstTime, MapLevelDataObscured.FirstLevel);
		}
		Assert.True(quest.CanGet());
		UserDataStorage.RemoveQuest(quest);

		Assert.DoesNotContain(UserDataStorage.CurrentQuests, q => q.id == 3);
	}
}
