using UnityEngine;
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

public partial class UserDataStorage
{
	// Seconds for one point of energy or rage to come back, before the regen boosters; and the
	// minutes at the end of each tournament day while its league is recounted.
	const int ENERGY_RESTORE_SECONDS = 300;
	const int RAGE_RESTORE_SECONDS = 600;
	const int TOURNAMENT_REFRESH_MINUTES = 60;

	#region Load, save and time

	/// <summary>
	/// The profile is in: the level's unlocks are applied again and its monsters marked known,
	/// energy and rage that came back meanwhile are added, the reward lists start empty (with the
	/// daily rewards that came before the profile), the flag the start polls is set and the bank
	/// applies purchases that waited for it. The start (Initializer) then closes the loading
	/// screen and opens the map.
	/// </summary>
	public static void RecieveUserLoaded()
	{
		RecountLevelsAndUnlock();
		// the monsters loaded with the profile put on their active skins (MonsterData.ApplySaveData)
		dataobj.army_monsters.ForEach(x => x.ApplyPlayerSkin());
		dataobj.backpack_monsters.ForEach(x => x.ApplyPlayerSkin());
		RestoreEnergyAndRage();
		ClearAllRewardsLists();
		SaveRecievedDailyRewards();
		User_Loaded = true;
		BankManager.RecieveUserLoaded();
	}

	/// <summary>
	/// Offline the profile is written to local storage; with the server it is committed (the
	/// given fields only, or all of them when none are given).
	/// </summary>
	public static void SaveCurrentUserData(List<FieldsForPartialCommit> fields_to_commit = null, bool force_commit = true, bool forceOnLevelCommit = false)
	{
		if (!GameSettings.USE_SERVER)
		{
			dataobj.SaveUserDataToLocal();
			return;
		}
		SaveUserMonstersToSaveData();
		dataobj.SaveItemsToSaveData();
		dataobj.SaveQuestsToSaveData();
		JalviRo.CommitNotValidated(dataobj.user_data, force_commit, fields_to_commit, forceOnLevelCommit);
	}

	static void SaveUserMonstersToSaveData()
	{
		dataobj.SaveMonstersToSaveData();
	}

	/// <summary>
	/// A validated change is committed by JalviRo once the server accepts it; offline it is saved
	/// here.
	/// </summary>
	static void CommitValidated()
	{
		if (!GameSettings.USE_SERVER)
			SaveCurrentUserData();
	}

	/// <summary>
	/// Repeats a commit the checks before it put off (for example an empty army). Offline nothing is
	/// put off (the saves before wrote the state those checks refuse, such as the army parked in the
	/// backpack), so what is restored is saved now.
	/// </summary>
	public static void CheckForDelayedCommit()
	{
		if (JalviRo.HasDelayedCommit || !GameSettings.USE_SERVER)
			SaveCurrentUserData();
	}

	/// <summary>
	/// Commits the fields of every reward type applied since the last call, with the given ones and
	/// the vip rewards list (which a vip or redeem reward taken leaves), and confirms the remote
	/// rewards that wait for it.
	/// </summary>
	public static void CheckForAcceptedRewardsAndCommit(List<FieldsForPartialCommit> fields = null)
	{
		List<FieldsForPartialCommit> to_commit = UserData.GetFieldsForPartialCommit(AcceptedRewardTypes);
		to_commit.Add(FieldsForPartialCommit.vip_rewards);
		if (fields != null)
		{
			to_commit.AddRange(fields);
			to_commit = MyUtil.RemoveEquals(to_commit);
		}
		AcceptedRewardTypes = new List<LevelReward.RewardType>();
		if (GameSettings.USE_SERVER && RewardsWaitingForAccept.Count > 0)
			JalviRo.AcceptRewardsList(RewardsWaitingForAccept);
		RewardsWaitingForAccept = new List<RemoteRewardData>();
		SaveCurrentUserData(to_commit, true, false);
	}

	/// <summary>
	/// The army is taken as it is at the start and the profile backed up, so a lost level can be
	/// rolled back; in-level purchases are recorded anew.
	/// </summary>
	public static void SaveUserBeforeLevelStart()
	{
		levelClosed = null;
		SaveArmyInLevelSart();
		UserDataSaveModule.ForgetRevertableChanges();
		UserDataSaveModule.ForgetSpentItems();
		UserDataSaveModule.BackupUserData();
		SaveCurrentUserData();
	}

	/// <summary>
	/// Server time: the last time the server sent, moved on by the milliseconds counted since
	/// (the unsigned difference survives the wrap of TickCount). Device time until the first sync.
	/// </summary>
	public static DateTime serverNowTime
	{
		get
		{
			if (_serverNowTime == DateTime.MinValue)
				return DateTime.Now;
			return _serverNowTime.AddMilliseconds((uint)(Environment.TickCount - TicksServerTimeUpdated));
		}
	}

	public static void SetServerTime(int timestamp)
	{
		_serverNowTime = MyUtil.TimestampToDateTime(timestamp);
		TicksServerTimeUpdated = Environment.TickCount;
		withServerDiff = _serverNowTime - DateTime.Now;
	}

	public static DateTime ServerTimeToLocal(DateTime server_time)
	{
		return server_time - withServerDiff;
	}

	/// <summary>
	/// The latest daily reset point at or before the server time.
	/// </summary>
	static DateTime resetDate
	{
		get
		{
			DateTime reset = serverNowTime.Date + Constants.DAILY_SEC_AND_SUMMON_REFRESH_TIME_OF_DAY;
			return reset > serverNowTime ? reset.AddDays(-1) : reset;
		}
	}

	/// <summary>
	/// The top panel redraws the resources, once the profile is in and the UI exists.
	/// </summary>
	static void BroadcastResourcesChange()
	{
		if (User_Loaded && Initializer.GUI_Root != null)
			TopPanel.instance.ResourcesChanged();
	}

	#endregion

	#region Forwarded to NUserData

	public static List<QuestData> CurrentQuests
	{
		get { return dataobj.quests; }
		set { dataobj.quests = value; }
	}

	public static void AddQuest(QuestData quest) { dataobj.AddQuest(quest); }
	public static void RemoveQuest(QuestData quest) { dataobj.RemoveQuest(quest); }
	public static void initArmyChoosing() { dataobj.initArmyChoosing(); }
	public static void chooseZeroLevelArmy() { dataobj.chooseZeroLevelArmy(); }
	public static void ResetUser() { dataobj.ResetUser(); }
	public static void SortMonstersInBackpack() { dataobj.SortBackpack(); }

	public static DateTime lastQuestUpdateDay
	{
		get { return dataobj.lastQuestUpdateDay; }
		set { dataobj.lastQuestUpdateDay = value; }
	}

	public static int LastSceneryQuestId
	{
		get { return dataobj.last_scenery_id; }
		set { dataobj.last_scenery_id = value; }
	}

	public static int LastEpicQuestId
	{
		get { return dataobj.last_epic_id; }
		set { dataobj.last_epic_id = value; }
	}

	public static int pvpStrikes
	{
		get { return dataobj.pvpStrikes; }
		set {
			dataobj.pvpStrikes = value;
			achievements.TheLongestStrike = Math.Max(value, achievements.TheLongestStrike);
		}
	}

	/// <summary>
	/// Levels completed since the last ambush offer.
	/// </summary>
	public static int pvpWaitingLevels
	{
		get { return dataobj.pvpWaitingLevels; }
		set { dataobj.pvpWaitingLevels = value; }
	}

	public static float GetPayments()
	{
		float sum = 0;
		foreach (SavePaymentObscured payment in dataobj.payments)
			sum += (float)payment.ammount;
		return sum;
	}

	/// <summary>
	/// A lot never bought gets its record on first request.
	/// </summary>
	public static SummonSaveDataObscured GetSummonSaveData(int lot_id)
	{
		SummonSaveDataObscured data = dataobj.summon_items.Find(x => x.lot_id == lot_id);
		if (data == null)
		{
			data = new SummonSaveDataObscured { lot_id = lot_id };
			dataobj.summon_items.Add(data);
		}
		return data;
	}

	#endregion

	#region Resources

	public static int GetResourceCount(ResourceType type)
	{
		switch (type)
		{
			case ResourceType.COINS: return (int)Gold;
			case ResourceType.GEMS: return (int)Gems;
			case ResourceType.ENERGY: return (int)Energy;
			case ResourceType.RAGE: return (int)Rage;
			case ResourceType.ESSENCE: return (int)Essence;
			case ResourceType.ESSENCE_RED: return (int)EssenceRed;
			case ResourceType.ESSENCE_GREEN: return (int)EssenceGreen;
			case ResourceType.ESSENCE_BLUE: return (int)EssenceBlue;
			case ResourceType.ESSENCE_GOLD: return (int)EssenceGold;
			case ResourceType.WOOD: return (int)Wood;
			case ResourceType.STONE: return (int)Stones;
			case ResourceType.GLORY: return (int)Glory;
			case ResourceType.CONTRIBUTION: return (int)Contribution;
			case ResourceType.LUCKY_GEMS: return (int)LuckyGems;
			case ResourceType.PAL_POINTS: return (int)PallPoints;
			case ResourceType.STATUE_1: return (int)Statue_1;
			case ResourceType.STATUE_2: return (int)Statue_2;
			case ResourceType.STATUE_3: return (int)Statue_3;
			case ResourceType.STATUE_4: return (int)Statue_4;
			case ResourceType.STATUE_5: return (int)Statue_5;
			case ResourceType.holiday_resource: return (int)holidayResource;
		}
		return 0;
	}

	public static bool HasEnoughResource(ResourceType type, int count)
	{
		return GetResourceCount(type) >= count;
	}

	/// <summary>
	/// Config names of resources: the enum names in any case, plus "gold"/"coin", "gem", "stones",
	/// "mana", "essence_blu" and "palpoints". Empty text is NO_TYPE, unknown text UNDEFINED.
	/// </summary>
	public static ResourceType GetResourceTypeByString(string text)
	{
		if (string.IsNullOrEmpty(text))
			return ResourceType.NO_TYPE;
		string s = text.Trim().ToLower();
		switch (s)
		{
			case "gold": case "coin": return ResourceType.COINS;
			case "gem": return ResourceType.GEMS;
			case "stones": return ResourceType.STONE;
			case "mana": return ResourceType.GLORY;
			case "essence_blu": return ResourceType.ESSENCE_BLUE;
			case "palpoints": return ResourceType.PAL_POINTS;
		}
		ResourceType type;
		return Enum.TryParse(s, true, out type) ? type : ResourceType.UNDEFINED;
	}

	static LevelReward ResourceAsReward(ResourceType type)
	{
		LevelReward.RewardType reward = LevelReward.RewardType.NO;
		switch (type)
		{
			case ResourceType.COINS: reward = LevelReward.RewardType.GOLD; break;
			case ResourceType.GEMS: reward = LevelReward.RewardType.GEMS; break;
			case ResourceType.ENERGY: reward = LevelReward.RewardType.ENERGY; break;
			case ResourceType.RAGE: reward = LevelReward.RewardType.RAGE; break;
			case ResourceType.ESSENCE: reward = LevelReward.RewardType.ESSENCE; break;
			case ResourceType.ESSENCE_RED: reward = LevelReward.RewardType.ESSENCE_RED; break;
			case ResourceType.ESSENCE_GREEN: reward = LevelReward.RewardType.ESSENCE_GREEN; break;
			case ResourceType.ESSENCE_BLUE: reward = LevelReward.RewardType.ESSENCE_BLUE; break;
			case ResourceType.ESSENCE_GOLD: reward = LevelReward.RewardType.ESSENCE_GOLD; break;
			case ResourceType.WOOD: reward = LevelReward.RewardType.WOOD; break;
			case ResourceType.STONE: reward = LevelReward.RewardType.STONE; break;
			case ResourceType.GLORY: reward = LevelReward.RewardType.GLORY; break;
			case ResourceType.INFLUENCE: reward = LevelReward.RewardType.INFLUENCE; break;
			case ResourceType.CONTRIBUTION: reward = LevelReward.RewardType.CONTRIBUTION; break;
			case ResourceType.LUCKY_GEMS: reward = LevelReward.RewardType.LUCKY_GEMS; break;
			case ResourceType.PAL_POINTS: reward = LevelReward.RewardType.PALPOINTS; break;
			case ResourceType.holiday_resource: reward = LevelReward.RewardType.holiday_resource; break;
			case ResourceType.STATUE_1: case ResourceType.STATUE_2: case ResourceType.STATUE_3:
			case ResourceType.STATUE_4: case ResourceType.STATUE_5:
				return new LevelReward(LevelReward.RewardType.STATUE, 0, type.ToString().ToLower());
		}
		return new LevelReward(reward, 0, string.Empty);
	}

	/// <summary>
	/// The inline text tag of the resource, e.g. "[gem]".
	/// </summary>
	public static string GetFontSpriteByResourceType(ResourceType type)
	{
		return ResourceAsReward(type).GetStringSpriteByType();
	}

	public static string GetStringSpriteByResourceType(ResourceType type)
	{
		return ResourceAsReward(type).GetStringSpriteByType();
	}

	public static string GetSpriteByResourceType(ResourceType type)
	{
		return ResourceAsReward(type).GetSpriteByType();
	}

	#endregion

	#region Energy and rage

	static double EnergyPeriod { get { return ENERGY_RESTORE_SECONDS / Math.Max(TimeBoosterBonuses.EnergyRegenBonus, 0.01f); } }
	static double RagePeriod { get { return RAGE_RESTORE_SECONDS / Math.Max(TimeBoosterBonuses.RageRegenBonus, 0.01f); } }

	/// <summary>
	/// Gives back the energy and rage points whose restore time has passed, up to the maximum. A
	/// full bar keeps its clock at now.
	/// </summary>
	static void RestoreEnergyAndRage()
	{
		DateTime now = serverNowTime;
		if (dataobj.energy >= MaxEnergy)
			dataobj.lastTimeEnergyRestored = now;
		else
		{
			int points = (int)((now - dataobj.lastTimeEnergyRestored).TotalSeconds / EnergyPeriod);
			if (points > 0)
			{
				dataobj.energy = Mathf.Min(MaxEnergy, dataobj.energy + points);
				dataobj.lastTimeEnergyRestored = dataobj.energy >= MaxEnergy ? now : dataobj.lastTimeEnergyRestored.AddSeconds(points * EnergyPeriod);
				BroadcastResourcesChange();
			}
		}
		if (dataobj.rage >= MaxRage)
			dataobj.lastTimeRageRestored = now;
		else
		{
			int points = (int)((now - dataobj.lastTimeRageRestored).TotalSeconds / RagePeriod);
			if (points > 0)
			{
				dataobj.rage = Mathf.Min(MaxRage, dataobj.rage + points);
				dataobj.lastTimeRageRestored = dataobj.rage >= MaxRage ? now : dataobj.lastTimeRageRestored.AddSeconds(points * RagePeriod);
				BroadcastResourcesChange();
			}
		}
	}

	/// <summary>
	/// Seconds until the next energy point; 0 when the bar is full.
	/// </summary>
	public static int TimeUntilEnergyRestore()
	{
		RestoreEnergyAndRage();
		if (dataobj.energy >= MaxEnergy)
			return 0;
		return (int)Math.Ceiling(EnergyPeriod - (serverNowTime - dataobj.lastTimeEnergyRestored).TotalSeconds);
	}

	public static int TimeUntilRageRestore()
	{
		RestoreEnergyAndRage();
		if (dataobj.rage >= MaxRage)
			return 0;
		return (int)Math.Ceiling(RagePeriod - (serverNowTime - dataobj.lastTimeRageRestored).TotalSeconds);
	}

	/// <summary>
	/// Rage filled from items is capped per day; the count starts again each day.
	/// </summary>
	public static bool RestrictMaxRagePerDay()
	{
		if (dataobj.lastTimeRageUsed.Date != serverNowTime.Date)
			dataobj.rageUsedForDay = 0;
		return Constants.MAX_RAGE_USE_PER_DAY > 0;
	}

	public static bool CanFillRage(int rage_fill)
	{
		return !RestrictMaxRagePerDay() || dataobj.rageUsedForDay + rage_fill <= Constants.MAX_RAGE_USE_PER_DAY;
	}

	public static void AddRageUsedForDay(int rage_fill)
	{
		RestrictMaxRagePerDay();
		dataobj.rageUsedForDay += rage_fill;
		dataobj.lastTimeRageUsed = serverNowTime;
	}

	#endregion

	#region Levels

	/// <summary>
	/// The saved record of a completed level, or null. With check_expiry the time rules of event
	/// levels run first and may drop it.
	/// </summary>
	public static MapLevelDataObscured GetCompletedLevel(MapLevelDataObscured level, bool check_expiry = true)
	{
		if (level == null || (check_expiry && !EventLevelCompleted(level)))
			return null;
		return dataobj.levels_completed.Find(x => x == level);
	}

	public static MapLevelDataObscured GetCompletedSaveLevel(MapLevelDataObscured level)
	{
		return GetCompletedLevel(level, false);
	}

	public static int CompletedLevels()
	{
		return dataobj.levels_completed.Count;
	}

	/// <summary>
	/// The furthest completed level of that sector type and type, or null when none is; the map
	/// puts its swords on the level after it.
	/// </summary>
	public static MapLevelDataObscured GetLastOpenedLevel(string sector_type, string level_type)
	{
		MapLevelDataObscured last = null;
		foreach (MapLevelDataObscured level in dataobj.levels_completed)
			if ((string)level.sector_type == sector_type && (string)level.type == level_type && (last == null || level > last))
				last = level;
		return last;
	}

	/// <summary>
	/// Records one more completion of the level at its current difficulty, with the time, and
	/// makes it the last level played.
	/// </summary>
	public static void SetLevelCompleted(LevelData level)
	{
		MapLevelDataObscured map_level = level.mapLevel;
		MapLevelDataObscured saved = dataobj.levels_completed.Find(x => x == map_level);
		if (saved == null)
		{
			saved = new MapLevelDataObscured(map_level.sector_id, map_level.location_id, map_level.level_id, map_level.type, map_level.sector_type);
			dataobj.levels_completed.Add(saved);
		}
		saved.currentHard = map_level.currentHard;
		switch (map_level.currentHard)
		{
			case LevelData.HardType.HEROIC: saved.heroic_completed_times = saved.heroic_completed_times + 1; break;
			case LevelData.HardType.CHAMPION: saved.champion_completed_times = saved.champion_completed_times + 1; break;
			case LevelData.HardType.EMPEROR: saved.emperor_completed_times = saved.emperor_completed_times + 1; break;
			case LevelData.HardType.GOD: saved.god_completed_times = saved.god_completed_times + 1; break;
			default: saved.normal_completed_times = saved.normal_completed_times + 1; break;
		}
		// a trial is won by the win that brings its level's normal completions to its times (as the trials window counts them)
		if (saved.currentHard == LevelData.HardType.NORMAL && TrialeDataHelper.triale.Exists(x => MapLevelDataObscured.GetFirstLevelOfLocation(x.level) == saved && x.times == saved.normal_completed_times))
			achievements.TrialsCompleted++;
		saved.completeTime = serverNowTime;
		lastSectorId = map_level.sector_id;
		lastLocationId = map_level.location_id;
		lastLevelId = map_level.level_id;
		LastCompletedLocationID = map_level.location_id;
		pvpWaitingLevels++;
	}

	/// <summary>
	/// Closes a won level: the rewards were credited one by one (ApplyLevelReward); here the
	/// server checks them, the level is marked completed once and the lists are emptied, so a
	/// second call changes nothing.
	/// </summary>
	public static void ApplyAllLevelRewards()
	{
		if (currentLevel == null || levelClosed == currentLevel)
			return;
		levelClosed = currentLevel;
		Dictionary<string, object> par = new Dictionary<string, object>();
		par.Add("level", currentLevel.mapLevel.ToString());
		par.Add("hard", currentLevel.mapLevel.currentHard.ToString());
		par.Add("rewards", string.Join(";", CollectedAfterLevelRewards.ConvertAll(x => x.Type + ":" + x.reward_id + ":" + x.quantity).ToArray()));
		JalviRo.ValidateAction(ActionType.ApplyAllLevelRewards, dataobj.user_data, par);
		SetLevelCompleted(currentLevel);
		CollectedAfterLevelRewards = new List<LevelReward>();
		CollectedOnLevelRewards = new List<LevelReward>();
		CommitValidated();
	}

	// The level whose rewards were closed; cleared when the next level starts.
	static LevelData levelClosed;

	/// <summary>
	/// The monsters captured after the level go to the backpack, once.
	/// </summary>
	public static void ApplyCaptureMonsters()
	{
		if (CapturedAfterLevelMonsters.Count == 0)
			return;
		Dictionary<string, object> par = new Dictionary<string, object>();
		par.Add("monsters", string.Join(",", CapturedAfterLevelMonsters.ConvertAll(x => x.monster_id.ToString()).ToArray()));
		JalviRo.ValidateAction(ActionType.ApplyCaptureMonsters, dataobj.user_data, par);
		List<MonsterData> captured = CapturedAfterLevelMonsters;
		CapturedAfterLevelMonsters = new List<MonsterData>();
		foreach (MonsterData monster in captured)
		{
			PlaceMonsterToBackpack(monster, false);
			QuestHandler.GetSignal(QuestHandler.QuestSignal.MonsterCaptured, monster);
		}
		achievements.UnitsCatched += captured.Count;
		achievements.EvoCatched += captured.FindAll(x => x.monster_class == MonsterData.Class.EVO).Count;
		JalviRo.CheckLostAndClonnedMonsters(captured.Count);
		SortMonstersInBackpack();
		SaveUserMonstersToSaveData();
		CommitValidated();
	}

	public static void AddCollectedOnLevelReward(LevelReward reward)
	{
		CollectedOnLevelRewards.Add(reward);
	}

	public static void ClearCollectedOnLevelRewards()
	{
		CollectedOnLevelRewards = new List<LevelReward>();
	}

	static float CollectedOnLevel(Predicate<LevelReward> fits)
	{
		float sum = 0;
		foreach (LevelReward reward in CollectedOnLevelRewards.FindAll(fits))
			sum += reward.quantity;
		return sum;
	}

	public static float GetCollectedOnLevelGold() { return CollectedOnLevel(x => x.Type == LevelReward.RewardType.GOLD || x.Type == LevelReward.RewardType.COIN); }
	public static float GetCollectedOnLevelGems() { return CollectedOnLevel(x => x.Type == LevelReward.RewardType.GEMS); }
	public static float GetCollectedOnLevelStone() { return CollectedOnLevel(x => x.Type == LevelReward.RewardType.STONE); }
	public static float GetCollectedOnLevelWood() { return CollectedOnLevel(x => x.Type == LevelReward.RewardType.WOOD); }
	public static float GetCollectedOnLevelHolidayRewards() { return CollectedOnLevel(x => x.Type == LevelReward.RewardType.holiday_resource); }

	public static void AddSummonedOnLevelMonster(MonsterData monster)
	{
		monster.summoned_on_level = true;
		if (!SummonedOnLevelMonsters.Contains(monster))
			SummonedOnLevelMonsters.Add(monster);
	}

	public static void RemoveSummonedOnLevelMonster(MonsterData monster)
	{
		SummonedOnLevelMonsters.RemoveAll(x => x.real_id == monster.real_id);
	}

	public static bool CheckMapRewardForTaken(string reward_name)
	{
		return dataobj.rewards_on_map_taken.Contains(reward_name);
	}

	public static void SetMapRewardTaken(string reward_name)
	{
		if (!CheckMapRewardForTaken(reward_name))
			dataobj.rewards_on_map_taken.Add(reward_name);
		SaveCurrentUserData(new List<FieldsForPartialCommit> { FieldsForPartialCommit.attributes, FieldsForPartialCommit.chest_taken });
	}

	/// <summary>
	/// Purchases of a location since the last daily reset.
	/// </summary>
	public static int LocationBoughtCount(int sector_id, string sector_type, int location_id, string location_type)
	{
		DateTime since = resetDate;
		return dataobj.bought_locations.FindAll(x => x.sector_id == sector_id && (string)x.sector_type == sector_type && x.location_id == location_id
			&& (string)x.location_type == location_type && x.bought_date >= since).Count;
	}

	/// <summary>
	/// Paid with gems: the purchase is recorded with its date; it counts as an unlock until the
	/// next daily reset (LocationBoughtCount).
	/// </summary>
	public static void BuyLocationUnlock(int sector_id, string sector_type, int location_id, string location_type, int cost, bool is_evo_location)
	{
		SpendResource(ResourceType.GEMS, cost);
		dataobj.bought_locations.Add(new BoughtedLocationObscured { sector_id = sector_id, sector_type = sector_type, location_id = location_id, location_type = location_type, bought_date = serverNowTime });
		SaveCurrentUserData(UserData.GetFieldsForPartialCommit(PartialCommitType.Bought_Location));
	}

	/// <summary>
	/// Today's trials: drawn once a day and kept in the profile.
	/// </summary>
	public static List<TrialeData> TrialsToCollect()
	{
		if (LastTrialsGenerated == null || LastTrialsGenerated.Count == 0 || LastTrialGeneratedTime < resetDate)
		{
			LastTrialsGenerated = TrialeDataHelper.CreateTrialesListForToday().ConvertAll(x => (ObscuredInt)x.id);
			LastTrialGeneratedTime = serverNowTime;
			Dictionary<string, object> par = new Dictionary<string, object>();
			par.Add("trials", string.Join(",", LastTrialsGenerated.ConvertAll(x => ((int)x).ToString()).ToArray()));
			JalviRo.ValidateAction(ActionType.CreateTriale, dataobj.user_data, par);
			CommitValidated();
		}
		return TrialeDataHelper.GetTrialesListByIds(LastTrialsGenerated);
	}

	#endregion

	#region Monsters, sets and skins

	/// <summary>
	/// The monsters are sold for their price in coins.
	/// </summary>
	public static void SellMonsters(List<MonsterData> monsters)
	{
		int price = 0;
		foreach (MonsterData monster in monsters)
			price += (int)(monster.GetSellPrice() * Constants.sell_price_modifier);
		Dictionary<string, object> par = new Dictionary<string, object>();
		par.Add("real_ids", string.Join(",", monsters.ConvertAll(x => x.real_id.ToString()).ToArray()));
		par.Add("price", price.ToString());
		JalviRo.ValidateAction(ActionType.SellMonsters, dataobj.user_data, par);
		foreach (MonsterData monster in monsters)
			RemoveOwnMonster(monster);
		JalviRo.CheckLostAndClonnedMonsters(-monsters.Count);
		Gold += price;
		SortMonstersInBackpack();
		SaveUserMonstersToSaveData();
		CommitValidated();
	}

	static void RemoveOwnMonster(MonsterData monster)
	{
		if (dataobj.backpack_monsters.Exists(x => x.real_id == monster.real_id))
			RemoveMonsterFromBackpack(monster, false);
		dataobj.army_monsters.RemoveAll(x => x.real_id == monster.real_id);
	}

	/// <summary>
	/// The ingredients are used up for the gold price and the evolved monster, with the inborn
	/// bonuses they pass on, goes to the backpack (as the warlord when the warlord was evolved).
	/// </summary>
	public static void Evolve(MonsterData evolve_monster, List<MonsterData> ingredients, float price, bool warlord_evolved, bool backpack_evolved)
	{
		Dictionary<string, object> par = new Dictionary<string, object>();
		par.Add("monster_id", evolve_monster.monster_id.ToString());
		par.Add("real_ids", string.Join(",", ingredients.ConvertAll(x => x.real_id.ToString()).ToArray()));
		par.Add("price", ((int)price).ToString());
		JalviRo.ValidateAction(ActionType.Evolve, dataobj.user_data, par);
		MonsterData result = evolve_monster.Clone();
		result.real_id = 0;
		foreach (MonsterData ingredient in ingredients)
		{
			result.ApplyInbornModifiers(ingredient.inbornModificator, true, true, ingredient.next_evolve_step != result.monster_id);
			RemoveOwnMonster(ingredient);
		}
		// as the evolve window reckons it: the mega bonus when every ingredient is at its top level, the inborn's tier,
		// none for EVO and Orb
		if (ingredients.TrueForAll(x => x.level == x.max_level))
			result.ApplyInbornModifiers(result.CreateMegaInbornMod(), true, false, false);
		if (result.HasInbornModifier)
		{
			result.ApplyInbornTier();
			if (result.monster_class == MonsterData.Class.EVO || result.monster_class == MonsterData.Class.Orb)
			{
				result.inbornModificator.modifier = 0f;
				result.inbornModificator.modifierType = ModifierType.NONE;
			}
		}
		Gold -= price;
		PlaceMonsterToBackpack(result, true, true, warlord_evolved, backpack_evolved);
		JalviRo.CheckLostAndClonnedMonsters(1 - ingredients.Count);
		QuestHandler.GetSignal(QuestHandler.QuestSignal.MonsterEvolved, result);
		CommitValidated();
	}

	/// <summary>
	/// Set and booster bonuses of every own monster are counted again.
	/// </summary>
	public static void RecountMonstersBoosts()
	{
		foreach (MonsterData monster in dataobj.backpack_monsters)
			monster.RecountPermanentBonuses();
		foreach (MonsterData monster in dataobj.army_monsters)
			monster.RecountPermanentBonuses();
	}

	static List<SetData> SetsByIds(List<ObscuredInt> ids)
	{
		return ids.ConvertAll(x => SetsDataHelper.GetSetById(x)).FindAll(x => x != null);
	}

	public static List<SetData> ActualSets { get { return SetsByIds(dataobj.owned_sets); } }
	public static List<SetData> KnownSets { get { return SetsByIds(dataobj.known_sets); } }

	public static bool IsSetActual(int set_id) { return dataobj.owned_sets.Contains(set_id); }
	public static bool SetKnown(int set_id) { return dataobj.known_sets.Contains(set_id); }

	public static void KnewSet(SetData set)
	{
		if (!SetKnown(set.id))
			dataobj.known_sets.Add(set.id);
	}

	public static void OwnSet(SetData set)
	{
		if (!IsSetActual(set.id))
			dataobj.owned_sets.Add(set.id);
		achievements.SetsCompleted = dataobj.owned_sets.Count;
		QuestHandler.GetSignal(QuestHandler.QuestSignal.SetCollected, set);
		SaveCurrentUserData(new List<FieldsForPartialCommit> { FieldsForPartialCommit.attributes, FieldsForPartialCommit.achievements, FieldsForPartialCommit.owned_sets, FieldsForPartialCommit.known_sets });
	}

	public static void ForgetSet(int set_id)
	{
		dataobj.known_sets.RemoveAll(x => x == set_id);
		SaveCurrentUserData(new List<FieldsForPartialCommit> { FieldsForPartialCommit.attributes, FieldsForPartialCommit.known_sets });
	}

	public static List<SkinData> GetBoughtSkins(int monster_id)
	{
		return dataobj.bought_skins.ConvertAll(x => SkinDataHelper.GetSkin(x, monster_id)).FindAll(x => x != null);
	}

	/// <summary>
	/// The skin of the active family that has one for this monster, or null.
	/// </summary>
	public static SkinData GetActualSkin(int monster_id)
	{
		foreach (ObscuredInt family in dataobj.active_skins)
		{
			SkinData skin = SkinDataHelper.GetSkin(family, monster_id);
			if (skin != null)
				return skin;
		}
		return null;
	}

	public static void DeactivateSkin(int monster_id)
	{
		dataobj.active_skins.RemoveAll(x => SkinDataHelper.GetSkin(x, monster_id) != null);
	}

	/// <summary>
	/// A family replaces the active families of the same monsters.
	/// </summary>
	public static void ActivateSkin(int family_id)
	{
		foreach (SkinData skin in SkinDataHelper.GetSkinFamily(family_id))
			DeactivateSkin(skin.monsterId);
		dataobj.active_skins.Add(family_id);
	}

	public static void BuySkin(SkinData skin)
	{
		Dictionary<string, object> par = new Dictionary<string, object>();
		par.Add("skin_id", skin.familyId.ToString());
		par.Add("price", skin.recourceCount.ToString());
		JalviRo.ValidateAction(ActionType.BuySkin, dataobj.user_data, par);
		SpendResource(skin.priceResource, skin.recourceCount);
		dataobj.bought_skins.Add(skin.familyId);
	}

	public static void BuyWarlord(WarlordBuyData warlord)
	{
		Dictionary<string, object> par = new Dictionary<string, object>();
		par.Add("warlord_id", warlord.id.ToString());
		par.Add("price", ((int)warlord.price).ToString());
		JalviRo.ValidateAction(ActionType.BuyWarlord, dataobj.user_data, par);
		SpendResource(warlord.resource, (int)warlord.price);
		dataobj.bought_warlords.Add(warlord.id);
	}

	#endregion

	#region Shop, actions, guilds

	public static bool IsWindowedActionSeen(int action_id)
	{
		return dataobj.seen_window_actions.Contains(action_id);
	}

	public static void SetWindowedActionSeen(int action_id)
	{
		if (!IsWindowedActionSeen(action_id))
			dataobj.seen_window_actions.Add(action_id);
		SaveCurrentUserData(new List<FieldsForPartialCommit> { FieldsForPartialCommit.attributes, FieldsForPartialCommit.seen_window_actions });
	}

	public static int GetGuildCastleShopSeed()
	{
		return dataobj.guildCastleShopSeed;
	}

	/// <summary>
	/// The guild shop stock is drawn again after each daily reset.
	/// </summary>
	public static bool ShouldReInitGuildCastleShopSeed()
	{
		return dataobj.guildCastleShopSeed == 0 || dataobj.lastTimeGuildCastleShopShuffle < resetDate;
	}

	public static void ReInitGuildCastleShopSeed()
	{
		dataobj.guildCastleShopSeed = UnityEngine.Random.Range(1, int.MaxValue);
		dataobj.lastTimeGuildCastleShopShuffle = serverNowTime;
		dataobj.guidCastleShopItemsBoughtToday = new List<ObscuredInt>();
		SaveCurrentUserData(UserData.GetFieldsForPartialCommit(PartialCommitType.Guild_castle));
	}

	public static bool HasMinRankForGuild(GuildInfoData guild)
	{
		return guild.PlayerHasMinRank((int)Level);
	}

	public static bool HasRequirementsForGuild(GuildInfoData guild)
	{
		return guild.PlayerHasRequirements((int)Level, (int)GetUserArmyStrength());
	}

	/// <summary>
	/// Seen marks are kept only for wars that still run.
	/// </summary>
	public static void CheckForExpiredGuildWars(List<GuildWarData> wars)
	{
		SeenGuildWars.RemoveAll(id => !wars.Exists(w => w.id == id && !w.isExpired));
	}

	public static bool SeenActiveBossRaid(GuildBossRaidData raid) { return dataobj.seenBossRaids.Contains(raid.raidId); }
	public static bool SeenCompletedBossRaid(GuildBossRaidData raid) { return dataobj.completedBossRaids.Contains(raid.raidId); }

	public static void AddActiveBossRaid(GuildBossRaidData raid)
	{
		if (raid != null && !SeenActiveBossRaid(raid))
			dataobj.seenBossRaids.Add(raid.raidId);
	}

	public static void AddCompletedBossRaid(GuildBossRaidData raid)
	{
		if (raid != null && !SeenCompletedBossRaid(raid))
			dataobj.completedBossRaids.Add(raid.raidId);
	}

	public static void ResetBossRaids()
	{
		dataobj.seenBossRaids = new List<long>();
		dataobj.completedBossRaids = new List<long>();
	}

	#endregion

	#region PvP, ratings and tournaments

	/// <summary>
	/// The stored opponents are drawn again after each daily reset.
	/// </summary>
	public static bool ShouldResetOpponents()
	{
		return dataobj.lastGeneratedOpponentsTime < resetDate;
	}

	static void CheckLastGeneratedOpponents()
	{
		if (ShouldResetOpponents())
			dataobj.last_generated_opponent_ids = new List<ObscuredString>();
	}

	/// <summary>
	/// Rating wins of today; the count starts again each day.
	/// </summary>
	public static int GetRatingWins()
	{
		if (dataobj.lastTimeRatingWinsReseted.Date != serverNowTime.Date)
		{
			dataobj.ratingWins = 0;
			dataobj.lastTimeRatingWinsReseted = serverNowTime;
		}
		return dataobj.ratingWins;
	}

	public static void AddRatingWin()
	{
		dataobj.ratingWins = GetRatingWins() + 1;
	}

	public static bool CanWinRating()
	{
		return Rating_Available && GetRatingWins() < Constants.MAX_RATING_WINS_PER_DAY;
	}

	/// <summary>
	/// Also true right after the last win of the day was counted.
	/// </summary>
	public static bool CanShowJustWonRating()
	{
		return Rating_Available && GetRatingWins() <= Constants.MAX_RATING_WINS_PER_DAY;
	}

	/// <summary>
	/// Weekly ratings refresh on Monday at midnight, monthly ones on the first of the month
	/// (server time).
	/// </summary>
	public static TimeSpan GetTimeUntilWeeklyRatingRefresh()
	{
		DateTime now = serverNowTime;
		return now.Date.AddDays(((int)DayOfWeek.Monday - (int)now.DayOfWeek + 6) % 7 + 1) - now;
	}

	public static TimeSpan GetTimeUntilMonthlyRatingRefresh()
	{
		DateTime now = serverNowTime;
		return new DateTime(now.Year, now.Month, 1).AddMonths(1) - now;
	}

	public static bool HasAvailableTournament(JalviRo.TournamentType type)
	{
		return Level >= Constants.TOURNAMENT_UNLOCK_PLAYER_RANK && TournamentsDataHelper.GetActualTournament(type) != null;
	}

	public static bool HasNewTournament()
	{
		return HasAvailableTournament(JalviRo.TournamentType.NO) && !VisitedCurrentTournament();
	}

	/// <summary>
	/// Time left in the current tournament day (days count from the tournament start), or zero
	/// when none runs.
	/// </summary>
	static TimeSpan TimeLeftInTournamentDay()
	{
		TournamentData tournament = TournamentsDataHelper.GetActualTournament();
		if (tournament == null)
			return TimeSpan.Zero;
		TimeSpan into = serverNowTime - tournament.date_start;
		return TimeSpan.FromDays(1) - TimeSpan.FromTicks(into.Ticks % TimeSpan.TicksPerDay);
	}

	/// <summary>
	/// The last minutes of each tournament day, while the day's league is counted.
	/// </summary>
	public static bool TournamentIsRefreshing()
	{
		return TournamentsDataHelper.GetActualTournament() != null && TimeLeftInTournamentDay() <= TimeSpan.FromMinutes(TOURNAMENT_REFRESH_MINUTES);
	}

	public static TimeSpan GetTimeUntilTournamentStartRefresh()
	{
		TimeSpan left = TimeLeftInTournamentDay() - TimeSpan.FromMinutes(TOURNAMENT_REFRESH_MINUTES);
		return left > TimeSpan.Zero ? left : TimeSpan.Zero;
	}

	public static TimeSpan GetTimeUntilTournamentEndRefresh()
	{
		return TimeLeftInTournamentDay();
	}

	public static bool IsFinalTournamentDay()
	{
		TournamentData tournament = TournamentsDataHelper.GetActualTournament();
		return tournament != null && (serverNowTime.Date - tournament.date_start.Date).Days >= tournament.GetTournamentTotalDays() - 1;
	}

	#endregion
}
