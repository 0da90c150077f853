/*
 * Static helpers on the user data store that read and change the player's monster army, backpack
 * and castle building progress, all kept in the shared dataobj save object. Army and backpack
 * lookups search the backpack first and then the army, so a backpack match wins. Castle methods
 * filter dataobj.castle_progress by building id or sub-type, compare stored times with
 * serverNowTime to decide whether resources, research or upgrades are ready, and setters stamp
 * those times. Rating and PvP helpers turn level energy cost or enemy strength and win streaks
 * into integer scores, using square roots and coefficients from Constants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Ionic.Zlib;
using CodeStage.AntiCheat.ObscuredTypes;


public partial class UserDataStorage 
{
	/// <summary>
	/// Adds the id through the FinishedTutorials property and assigns the list back, so the
	/// property setter runs. Duplicates are not checked, so the same id can be stored twice.
	/// </summary>
	public static void AddFinishedTutorial(int tutor_id)
	{
		Debug.Log("AddFinishedTutorial " + tutor_id);
		List<ObscuredInt> buf = FinishedTutorials;
		buf.Add(tutor_id);
		FinishedTutorials = buf;
		// Only tutorial id 19 triggers CheckForAcceptedRewardsAndCommit, with every field marked
		// for partial commit.
		if(tutor_id == 19)
		{
			List<FieldsForPartialCommit> fieldsForCommit = UserData.GetAllFieldsForPartialCommit();
			CheckForAcceptedRewardsAndCommit(fieldsForCommit);
		}
	}
	
	/// <summary>
	/// Gets the user army strength.
	/// </summary>
	/// <returns>
	/// The user army strength.
	/// </returns>
	public static float GetUserArmyStrength()
	{
		// Strength is computed by MonsterDataHelper over every entry in dataobj.army_monsters,
		// with none of the filtering that PlaceUnitToArmyFromBackpack applies.
		return MonsterDataHelper.GetListMonstersStrength(UserDataStorage.GetCurrentArmy());
	}

	/// <summary>
	/// Sums the essence balances only for colours that have a summon lot; a lookup returning -1
	/// makes that colour add 0. The float total is truncated toward zero by the int cast.
	/// </summary>
	public static int GetEssenceCount()
	{
		bool haveEss = SummonDataHelper.GetFirstLotIdByResourceType(ResourceType.ESSENCE, true, false) != -1;
		bool haveEssRed = SummonDataHelper.GetFirstLotIdByResourceType(ResourceType.ESSENCE_RED, true, false) != -1;
		bool haveEssBlue = SummonDataHelper.GetFirstLotIdByResourceType(ResourceType.ESSENCE_BLUE, true, false) != -1;
		bool haveEssGreen = SummonDataHelper.GetFirstLotIdByResourceType(ResourceType.ESSENCE_GREEN, true, false) != -1;
		bool haveEssGold = SummonDataHelper.GetFirstLotIdByResourceType(ResourceType.ESSENCE_GOLD, true, false) != -1;
		
		float essCount = (haveEss ? Essence : 0) + 
		(haveEssRed ? EssenceRed : 0) +
		(haveEssBlue ? EssenceBlue : 0) + 
		(haveEssGreen ? EssenceGreen : 0) +
		(haveEssGold ? EssenceGold : 0);
		return (int)essCount;
	}
	
	/// <summary>
	/// The coefficient changes only after HARD_ENEMY_STATS_LEVEL is completed, outside daily and
	/// guild sector levels, on a level not yet completed, and never in multiplayer.
	/// </summary>
	public static void AddEnemiesStatsDiff(float stats_diff, bool check_for_reset = false, bool last_level_for_location = false)
	{
		bool higherThanLevel = (currentLevel != null) && LevelCompleted(currentLevel.mapLevel);
		bool higherLevel = LevelCompleted(MapLevelDataObscured.HARD_ENEMY_STATS_LEVEL);
		if (higherLevel && !InDailySectorLevel() && !InGuildSectorLevel() && !higherThanLevel)
		{
			if (!FieldController.isMultiplayer)
			{
				// With check_for_reset, a negative diff against a positive coefficient resets it
				// to 0 instead of subtracting. For example, 0.3 with a diff of -0.1 gives 0, not
				// 0.2.
				if (check_for_reset && EnemiesStatsCoeff > 0 && stats_diff < 0)
				{
					EnemiesStatsCoeff = 0;
				}
				else
				{
					EnemiesStatsCoeff += stats_diff;
				}
				// The last level of a location clears the coefficient, whatever diff was just
				// applied.
				if (last_level_for_location)
				{
					EnemiesStatsCoeff = 0;
				}
			}
		}
	}
	
	/// <summary>
	/// Returns a constant 0 for every owner type.
	/// </summary>
	public static float GetPvP_RatingModifier(MonsterData.OwnerType owner)
	{
		return 0;
	}
	
	public static float GetPvE_RatingModifier()
	{
		return 0;
	}

	/// <summary>
	/// Finds the current account in the cached list by account id and returns its stored position.
	/// If the account is absent, it logs an error and returns -1.
	/// </summary>
	public static int GetCachedPlayerPositionInRating(JalviRo.RatingType rating_type, JalviRo.RatingDurationType duration_type)
	{
        List<EnvRatingPlayer> ratings = JalviRo.GetCachedRatingsList(rating_type, duration_type);
		EnvRatingPlayer currentUser = ratings.Find(item => item.accountId == JalviRo.GetAccountId());
		int position = -1;
		if (currentUser == null)
		{
			Debug.LogError("No Current Player in cahsed Rating: " + rating_type + " " + duration_type);
		}
		else
		{
			position = currentUser.position;
		}
		return position;
	}

	/// <summary>
	/// The rating is (energy cost for the difficulty + PVE_LEVEL_RATING_ENTER_COEF) *
	/// PVE_LEVEL_RATING_COEF, truncated to int.
	/// </summary>
	public static int GetPve_RatingForLevel(MapLevelDataObscured map_level, LevelData.HardType hard)
	{
		int energyCost = 0;
		int rating = 0;
		LevelInfoData levelInfoData = LevelInfoDataHelper.GetLevelInfoData(map_level);

		// A difficulty not listed leaves energyCost at 0, so the rating is just the entry
		// coefficient times the multiplier.
		switch (hard)
		{
		case LevelData.HardType.NORMAL:
			energyCost = levelInfoData.energyNormalCost;
			break;
		case LevelData.HardType.HEROIC:
			energyCost = levelInfoData.energyHeroicCost;
			break;
		case LevelData.HardType.CHAMPION:
			energyCost = levelInfoData.energyChampCost;
			break;
		case LevelData.HardType.EMPEROR:
			energyCost = levelInfoData.energyEmpCost;
			break;
		case LevelData.HardType.GOD:
			energyCost = levelInfoData.energyGodCost;
			break;
		}

		rating = (int)((energyCost + Constants.PVE_LEVEL_RATING_ENTER_COEF) * Constants.PVE_LEVEL_RATING_COEF);
		return rating;
	}
	
	/// <summary>
	/// A stored value of 0 counts as unset and is seeded from max_army_strength; the seed is
	/// written back into dataobj.
	/// </summary>
	public static float GetPvPStrengthForOpponents()
	{
		if (dataobj.army_strength_for_opponents == 0)
		{
			dataobj.army_strength_for_opponents = dataobj.max_army_strength;
		}
		return dataobj.army_strength_for_opponents;
	}
	
	public static void SetPvPStrengthForOpponents()
	{
		if (dataobj.army_strength_for_opponents == 0)
		{
			dataobj.army_strength_for_opponents = dataobj.max_army_strength;
		}
		
		// Moves the stored value a fraction of the way toward max_army_strength. For example,
		// stored 100, max 160 and a step count of 3 give 100 + 60/3 = 120.
		dataobj.army_strength_for_opponents += (dataobj.max_army_strength - dataobj.army_strength_for_opponents) / Constants.PVP_PREV_MAX_STRENGTH_STEPS;
	}
	
	/// <summary>
	/// A win scores sqrt(max_enemy_strength) * PVP_RATING_COEF, and a loss scores 0. For example, a
	/// strength of 400 gives 20 times the coefficient. On a strike, the base is increased by itself
	/// times GetRatingCoef(wins_count).
	/// </summary>
	public static int GetPvP_RatingPoints(float max_enemy_strength, bool win, int wins_count)
	{
		float points = 0;

		if (win)
		{
			float strength =  (float)Math.Sqrt(max_enemy_strength);
			points = strength * Constants.PVP_RATING_COEF;
			// A strike is any wins_count divisible by 3, and that includes 0.
			bool strike = (wins_count % 3 == 0);

			if (strike)
			{
				points += points * PvPRewardsDataHelper.GetRatingCoef(wins_count);
			}
		}
		else
		{
			points = 0;
		}
		return (int)points;

	}
	/// <summary>
	/// Uses the same base as the streak overload but adds no strike bonus; the result is truncated
	/// to int.
	/// </summary>
	public static int GetPvP_RatingPoints(float max_enemy_strength, bool win)
	{
		float points = 0;
		
		if (win)
		{
			float strength =  (float)Math.Sqrt(max_enemy_strength);
			points = strength * Constants.PVP_RATING_COEF;	
		}
		else
		{
			points = 0;
		}
		return (int)points;
		
	}
	/// <summary>
	/// On a strike, the sqrt strength is scaled by the cube root of wins_count, capped at
	/// max_wins_count_coef, and by the strike coefficient. For example, 27 wins give a root of 3
	/// before the cap. Other wins use the flat win coefficient, and a loss scores 0.
	/// </summary>
	public static int GetPvP_TournamentPoints(float max_enemy_strength, bool win, int wins_count)
	{
		float points = 0;
		if (win)
		{
			float strength = (float)Math.Sqrt (max_enemy_strength);
			// A wins_count of 0 counts as a strike, and its cube root of 0 makes the points 0.
			bool strike = wins_count % 3 == 0;
			if (strike)
			{
				float count_coef = (float)Math.Pow(wins_count, 1.0f/3);
				count_coef = (float)Math.Min(count_coef, Constants.max_wins_count_coef);
				points = strength * count_coef * Constants.PVP_EVENT_POINTS_STRIKE_COEFF;
			}
			else
				points = strength * Constants.PVP_EVENT_POINTS_WIN_COEFF;
		}
		else
			points = 0;
		
		return (int)points;
	}

	/// <summary>
	/// Returns the stored list itself, not a copy, so callers that modify it modify the saved army.
	/// </summary>
	public static List<MonsterData> GetCurrentArmy()
	{
		return dataobj.army_monsters;	
	}

	/// <summary>
	/// Returns the fixed string no_army, whatever the army holds.
	/// </summary>
	public static string GetCurrentArmyXmlString()
	{
		return "no_army";
	}

	/// <summary>
	/// The list is new, with backpack monsters first and army monsters after, but its MonsterData
	/// entries are the stored objects.
	/// </summary>
	public static List<MonsterData> AllAvailableMonsters()
	{
		List<MonsterData> res = new List<MonsterData>();
		res.AddRange (BackPack_Monsters);
		res.AddRange (dataobj.army_monsters);
		return res; 
	}

	/// <summary>
	/// Passes through to the time stored in dataobj. Day, month and year are kept in separate
	/// fields below and are set independently.
	/// </summary>
	public static DateTime LastBackpackCheckTime
	{
		get
		{
			return dataobj.lastBackPackCheckTime;
		}
		set
		{
			dataobj.lastBackPackCheckTime = value;
		}
	}
	
	public static int LastBackpackCheckTimeDay
	{
		get
		{
			return dataobj.lastBackPackCheckTimeDay;
		}
		set
		{
			dataobj.lastBackPackCheckTimeDay = value;
		}
	}
	public static int LastBackpackCheckTimeMonth
	{
		get
		{
			return dataobj.lastBackPackCheckTimeMonth;
		}
		set
		{
			dataobj.lastBackPackCheckTimeMonth = value;
		}
	}
		public static int LastBackpackCheckTimeYear
	{
		get
		{
			return dataobj.lastBackPackCheckTimeYear;
		}
		set
		{
			dataobj.lastBackPackCheckTimeYear = value;
		}
	}
	
	/// <summary>
	/// Passes through to dataobj.lastTrialGenerateTime.
	/// </summary>
	public static DateTime LastTrialGeneratedTime
	{
		get
		{
			return dataobj.lastTrialGenerateTime;
		}
		set
		{
			dataobj.lastTrialGenerateTime = value;
		}
	}
	
	public static DateTime LastBoughtInGuildShop {
		get {
			return dataobj.lastBoughtInGuildShop;
		}
		set {
			dataobj.lastBoughtInGuildShop = value;
		}
	}

	/// <summary>
	/// Snapshots the army at level start. ArmyShallowCopy keeps references to the live monsters,
	/// while ArmyInBeginLevel holds clones. Buffs and health are reset on each live monster first,
	/// so both lists start from the reset state.
	/// </summary>
	public static void SaveArmyInLevelSart()
	{
		ArmyShallowCopy = new List<MonsterData>();
		ArmyInBeginLevel = new List<MonsterData>();
		List<MonsterData> army = GetCurrentArmy();
		for (int i=0; i<army.Count;i++)
		{
			army[i].ResetBuffsAndHealth(true);
			ArmyShallowCopy.Add(army[i]);
			MonsterData clone = army[i].Clone(true,true);
			// Place, level, experience and real_id are set on the clone explicitly after
			// Clone(true, true).
			clone.ArmyPlace = army[i].ArmyPlace;
			clone.level = army[i].level;
			clone.Exp = army[i].Exp;
			clone.real_id = army[i].real_id; 
			ArmyInBeginLevel.Add(clone);
		}
	}

	/// <summary>
	/// Returns all progress entries with this sub-type, or an empty list.
	/// </summary>
	public static List<CastleProgress> getCurrentTowerProgress(int towerSubId)
	{
        return dataobj.castle_progress.FindAll(x => x.subTypeId == towerSubId);
	}

	/// <summary>
	/// Collects the distinct sub-type ids in castle progress order. Each is then replaced in place
	/// by its current part id from getCurrentTowerPart, so the result holds building config ids,
	/// with 0 where no config matches.
	/// </summary>
	public static List<int> getBuildingsToUpgradeAtMaine()
	{

		List<int> TowerSubIds = new List<int>();
		foreach(var item  in dataobj.castle_progress)
		{
			if (!TowerSubIds.Contains(item.subTypeId))
			{
				TowerSubIds.Add(item.subTypeId);
			}
		}
		//берем из прогресса сабайдишнику его  уровни
		for (int i=0; i<TowerSubIds.Count; i++)
		{
			TowerSubIds[i] = getCurrentTowerPart(TowerSubIds[i]);
		}

		return TowerSubIds;
	}

	/// <summary>
	/// Returns the first entry with this building id, or null.
	/// </summary>
	public static CastleProgress getCurrentTowerPartProgress(int towerId)
	{
        return dataobj.castle_progress.Find(x => x.CastleId == towerId);
	}

	/// <summary>
	/// Re-registers pending work: research items of each building go to their listener, then each
	/// entry that is not yet upgraded but has an upgrade end is queued in TowersListner.
	/// </summary>
	public static void addCurrentTowerUpdates()
	{
		foreach(var item in dataobj.castle_progress)
		{
			if (item.ResearchProgress != null)
			{
				item.ResearchProgress.AddResearchItemsToListner();
			}
		}

		// An upgradeEnd with 0 ticks marks an upgrade that was never started.
		List<CastleProgress> upgrading = dataobj.castle_progress.FindAll(x => x.isUpgraded == false && x.upgradeEnd.Ticks!=0);
		foreach (var item in upgrading)
		{
			TowersListner.addNewUpgrade(item.CastleId, item.upgradeEnd);
		}
	}


	/// <summary>
	/// Returns true only for a RESOURCE building whose upgraded buildings of the same sub-type are
	/// all past the wait window. Each building's clock starts at resourceCollected, or at
	/// upgradeEnd if it was never collected. Gems towers use castle_gems_resource_collect_time and
	/// the rest use castle_resource_collect_time, both in minutes.
	/// </summary>
	public static bool hasResourseToCollect(int castleId)
	{

		bool hasResourse = false; 

		CastleBuildinsData TowerPart = CastleBuildingsHelper.getCurrentTowerPartByCastleId(castleId);

        int waiteTime = 
            TowerPart != null && TowerPart.subType == CastleBuildinsData.buildingSubType.GEMS_TOWER ?
            Constants.castle_gems_resource_collect_time
            :
            Constants.castle_resource_collect_time;

        if (TowerPart != null && TowerPart.type == CastleBuildinsData.buildingType.RESOURCE)
		{
            List<CastleProgress> currTower = dataobj.castle_progress.FindAll(x => x.isUpgraded == true && x.subTypeId == TowerPart.subTypeId);
			
			// With no upgraded building of this sub-type, the result stays false.
			if (currTower.Count > 0)
			{
				// For example, with a wait of 60 and one building collected 30 minutes ago, that
				// building matches, the count is 1 and the result is false. At 61 minutes nothing
				// matches and the result is true.
				hasResourse = currTower.FindAll(x =>  (((x.resourceCollected.Ticks!=0 && (serverNowTime-x.resourceCollected).TotalMinutes < waiteTime )) || (x.resourceCollected.Ticks==0 && (serverNowTime-x.upgradeEnd).TotalMinutes < waiteTime))).Count == 0; 
			}
		}

		return hasResourse;
	}

	/// <summary>
	/// Computes the pending amount from the highest-level building of the sub-type among those
	/// collected at least once. The booster named by its first researchUnlock supplies the daily
	/// amount in boostCount and the reward kind in paramSpecial[0].
	/// </summary>
	public static LevelReward getResourseToCollect(int subTypeId)
	{
		//Выбираем строения с таким же сабайди
		List<CastleProgress> currTowers = dataobj.castle_progress.FindAll(z => z.subTypeId == subTypeId && z.resourceCollected.Ticks > 0);

		// If nothing of this sub-type has been collected yet, the level-0 entry is used. Its
		// stored collection time is set to its upgrade end.
		if (currTowers == null || currTowers.Count == 0 )
		{
			CastleProgress progress = dataobj.castle_progress.Find(x => x.subTypeId == subTypeId && x.TowerLevel == 0);
			progress.resourceCollected = progress.upgradeEnd;
			currTowers.Add(progress);
		}

		int max = 0;
		foreach(var item in currTowers)
		{
			max = Mathf.Max(max, item.TowerLevel);
		}
		 
		// If several entries share the top level, FindLast picks the last one in list order.
		CastleProgress curTower = currTowers.FindLast(x => x.TowerLevel == max);
		//вытаскиваем конфиг
		CastleBuildinsData TowerPart = CastleBuildingsHelper.getCurrentTowerPartByCastleId(curTower.CastleId);
		//бустер на ресурс
		BoostersData booster = BoostersDataHelper.GetBoosterById(TowerPart.researchUnlock[0]);

		// A zero collection time is replaced by the level-1 building's time, or by serverNowTime
		// if that is unset, which makes the count 0.
		if (curTower.resourceCollected.Ticks == 0)
		{

			curTower.resourceCollected  = getLastResourceCollectTime(TowerPart.subTypeId);

		}

		//время последнего сбора
		System.DateTime timeCollected = curTower.resourceCollected;


		//кол-во выдачи относительно 24 часам 
        int count = Mathf.RoundToInt(Mathf.Min((booster.boostCount*(float)(serverNowTime-timeCollected).TotalMinutes)/ 1440 , booster.boostCount));


		// The count grows linearly with minutes since collection across a 1440-minute day, is
		// capped at boostCount and is then rounded. For example, boostCount 10 after 720 minutes
		// gives 5, and after 3000 minutes gives 10.
		LevelReward reward = new LevelReward(count, booster.paramSpecial[0], false);

		return reward;

	}
	/// <summary>
	/// For SKILL buildings, compares each stored level's research slot count with the config. On
	/// the first mismatch, every stored level is resized with changeProgress and all its nonzero
	/// researchUnlock boosts are applied. Lists are paired by index, so the config needs at least
	/// as many levels as stored progress.
	/// </summary>
	private static void checkForCastleChange(int castleId)
	{
		//По касЗамаку проверяем свойства замка 
		List<CastleBuildinsData> TowerParts = CastleBuildingsHelper.getCurrentTowerByCastleId(castleId);

		if (TowerParts != null && TowerParts.Count!=0 && TowerParts[0].type == CastleBuildinsData.buildingType.SKILL)//а затем судя по конфигу по тип строения 
		{
			//По сабшды проверяем текущие подуровни замка
			List<CastleProgress> currTower = dataobj.castle_progress.FindAll(x => x.subTypeId == TowerParts[0].subTypeId);

			if (currTower != null && currTower.Count!=0)
			{
				// Both lists are sorted by ascending level, so index i pairs progress and config
				// for the same level.
				currTower.Sort (delegate(CastleProgress x, CastleProgress y) { return x.TowerLevel.CompareTo (y.TowerLevel); });

				TowerParts.Sort (delegate(CastleBuildinsData x, CastleBuildinsData y) { return x.level.CompareTo (y.level); });

				for (int i=0; i<currTower.Count; i++)
				{
					if (currTower[i].ResearchCount != TowerParts[i].researchPlace.Count)
						{
							for (int j=0; j<currTower.Count; j++)
							{
								currTower[j].changeProgress(TowerParts[j].researchPlace.Count);
								foreach (int id in TowerParts[j].researchUnlock)
								{
									if (id != 0)
										BoostersDataHelper.ApplyBoost(id);
								}
							}
							// Returning after the first mismatch applies the boosts once per call
							// rather than once per mismatching level.
							return;
						}
				}
			}
		}


	}
	/// <summary>
	/// Syncs SKILL slot counts first. It then returns true if any entry of this building's
	/// sub-type, with research progress, has research to apply or has an unapplied upgrade whose
	/// end time has passed.
	/// </summary>
	public static bool hasItemToCollect(int castleId)
	{
		checkForCastleChange(castleId);

		bool needCollect = false;
		
			CastleBuildinsData TowerPart = CastleBuildingsHelper.getCurrentTowerPartByCastleId(castleId);
			
						
			if (TowerPart != null)
			{
				List<CastleProgress> currTower = dataobj.castle_progress.FindAll(x => {
					// An upgrade counts only when it was started (nonzero ticks), is not marked
					// upgraded, and its upgradeEnd is earlier than serverNowTime.
					return x.subTypeId == TowerPart.subTypeId && x.ResearchProgress!=null && 
                        (
                            (
                            !x.ResearchProgress.HaveResearchToApply() && x.isUpgraded == false && x.upgradeEnd.Ticks!=0 && (x.upgradeEnd - serverNowTime).TotalSeconds<0
                            )
                            || x.ResearchProgress.HaveResearchToApply()
                        );
				});

				needCollect = (currTower != null && currTower.Count != 0);
			}
		return needCollect;

	}

    /// <summary>
    /// Counts the same ready condition as hasItemToCollect, but across all buildings, with no
    /// sub-type filter and no config sync. Entries without ResearchProgress are skipped.
    /// </summary>
    public static int getCountToCollect()
    {
        int count = 0;

        //иду по всем ресурсам в доме.
        foreach (CastleProgress item in dataobj.castle_progress)
        {
            if (item.ResearchProgress != null)
            {                
                if (
                            (
                            !item.ResearchProgress.HaveResearchToApply() && item.isUpgraded == false && item.upgradeEnd.Ticks != 0 && (item.upgradeEnd - serverNowTime).TotalSeconds < 0
                            )
                            || item.ResearchProgress.HaveResearchToApply()
                        )
                {
                    count++;
                }
            }
        }

        return count;
    }

	/// <summary>
	/// List.Contains skips an entry that is already present, so the same item is not stored twice.
	/// </summary>
	public static void addTowerProgress (CastleProgress newItem)
	{
		if (!dataobj.castle_progress.Contains(newItem))
        dataobj.castle_progress.Add(newItem);
	}

	/// <summary>
	/// Clears castle progress, booster bonuses, guild castle boosts and guild research.
	/// InitGuildBoosts runs last, after the guild boost list has been replaced.
	/// </summary>
	public static void resetCastleProgress()
	{
		dataobj.castle_progress = new List<CastleProgress>();
		boosterBonuses = new BoosterBonusData();
		dataobj.guildCastleBoosts = new List<GuildBoostSaveDataObscured>();
		dataobj.guildCastleResearch = new GuildCastleResearchSaveDataObscured();
		GuildBoostSaveDataHelper.InitGuildBoosts(); 
	}

	/// <summary>
	/// Takes the highest TowerLevel among entries of the sub-type (0 when there are none). It
	/// returns that level's config part id, or 0 when no part matches.
	/// </summary>
	public static int getCurrentTowerPart(int towerSubId)
	{
		

        List<CastleProgress> currTowers = dataobj.castle_progress.FindAll(x => x.subTypeId == towerSubId);

		int max = 0;
		foreach (var item in currTowers)
		{
			max = Mathf.Max(max, item.TowerLevel);
		}

		return CastleBuildingsHelper.getCurrentTowerPartByLevelAndSub(towerSubId, max)?.id ?? 0;
	}

	/// <summary>
	/// The upgrade end becomes serverNowTime plus UpgradeTime seconds; an unknown building id is
	/// ignored.
	/// </summary>
	public static void setUpgradeTimeToTower(int casId, int UpgradeTime)
	{
		CastleProgress newProgress = dataobj.castle_progress.Find(x => x.CastleId == casId);
		if (newProgress != null)
		{
			newProgress.upgradeEnd = serverNowTime.AddSeconds(UpgradeTime);
		}
	}

	/// <summary>
	/// Stamps the server time on every building of the sub-type, which restarts their windows in
	/// hasResourseToCollect and getResourseToCollect.
	/// </summary>
	public static void setCollectedToTower (int subCasId)
	{
		//Выбираем строения с таким же сабайди
		List<CastleProgress> currTowers = dataobj.castle_progress.FindAll(z => z.subTypeId == subCasId);

		foreach(CastleProgress item in currTowers)
		{
            item.resourceCollected = serverNowTime;
		}

	}


	/// <summary>
	/// Marks the upgrade done and starts its collection clock from the level-1 building's last
	/// collection, so an existing resource window carries over.
	/// </summary>
	public static void setUpgradedToTower(int casId)
	{
		CastleProgress newProgress = dataobj.castle_progress.Find(x => x.CastleId == casId);
		if (newProgress != null)
		{
			newProgress.isUpgraded = true;

			newProgress.resourceCollected = getLastResourceCollectTime(newProgress.subTypeId);
		}
	}
	
	/// <summary>
	/// Returns the level-1 building's resourceCollected when it is set, otherwise serverNowTime.
	/// </summary>
	public static System.DateTime getLastResourceCollectTime(int casSubId)
	{
        System.DateTime lastResCollectTime = serverNowTime;
		CastleProgress newProgress = dataobj.castle_progress.Find(x => x.subTypeId == casSubId && x.TowerLevel == 1);
		if (newProgress != null)
		{
            if (newProgress.resourceCollected.Ticks > 0)
            {
                lastResCollectTime = newProgress.resourceCollected;
            }
		}
        return lastResCollectTime;
	}
	
	/// <summary>
	/// Marks the research slot at indexToPlace as done. A found building must have non-null
	/// ResearchProgress.
	/// </summary>
	public static void setResearchedToTower(int casId, int indexToPlace )
	{
		CastleProgress newProgress = dataobj.castle_progress.Find(x => x.CastleId == casId);
		if (newProgress != null)
		{
			newProgress.ResearchProgress.SetResearchStateByIndex(indexToPlace, true);
		}
	}
	/// <summary>
	/// The slot's end becomes now plus ResearchTime seconds, and the slot is marked not done.
	/// </summary>
	public static void setResearchTimeToTower(int casId, int ResearchTime, int indexToPlace)
	{
		//Замок и время восполнения
		CastleProgress newProgress = dataobj.castle_progress.Find(x => x.CastleId == casId);
		if (newProgress != null)
		{
			newProgress.ResearchProgress.SetResearchEndByIndex(indexToPlace, serverNowTime.AddSeconds(ResearchTime));
			newProgress.ResearchProgress.SetResearchStateByIndex(indexToPlace, false);
		}
	}

	

	/// <summary>
	/// Stores the given list itself as the army, so later changes to that list change the army.
	/// </summary>
	public static void ReplaceCurrentArmy (List<MonsterData> army)
	{
		dataobj.army_monsters = army;
	}

	/// <summary>
	/// Sorts the new backpack and flags it for recount.
	/// </summary>
	public static void ReplaceCurrentBackPack (List<MonsterData> backpack)
	{
		dataobj.backpack_monsters = backpack;
		dataobj.SortBackpack();
		ShouldRecountBackPack = true;
	}
	
	public static void ReplaceKnownMonsters (List<RecipeDataObscured> known)
	{
		dataobj.known_monsters = known;	
	}

	public static MonsterData GetArmyMonsterByPlace(Vector2 place)
	{
		return dataobj.GetArmyMonsterByPlace(place);
	}
	
	/// <summary>
	/// Matches by ArmyPlace using Unity's approximate Vector2 equality.
	/// </summary>
	public static bool HasArmyMonster(Vector2 place)
	{
		bool res = GetCurrentArmy().Find(curMonster => curMonster.ArmyPlace == place) != null;

		return res;
	}

	/// <summary>
	/// Matches by real_id only, so a different object with the same real_id also counts.
	/// </summary>
	public static bool HasArmyMonster(MonsterData _monster)
	{
		bool res = GetCurrentArmy().Find(curMonster => curMonster.real_id == _monster.real_id) != null;

		return res;
	}
	
	/// <summary>
	/// Searches the backpack before the army, so a real_id present in both returns the backpack
	/// entry. Returns null when the id is absent.
	/// </summary>
	public static MonsterData GetMonsterByRealId(int id)
	{
		for (int i = 0; i < BackPack_Monsters.Count; i++)
		{
			if (BackPack_Monsters[i].real_id == id)
			{
				return BackPack_Monsters[i];
			}
		}
		for (int i = 0; i < dataobj.army_monsters.Count; i++)
		{
			if (dataobj.army_monsters[i].real_id == id)
			{
				return dataobj.army_monsters[i];
			}
		}
		return null; 
	}
	
	public static MonsterData GetBackPackMonsterByRealId(int id)
	{
		for (int i = 0; i < BackPack_Monsters.Count; i++)
		{
			if (BackPack_Monsters[i].real_id == id)
			{
				return BackPack_Monsters[i];
			}
		}
		return null; 
	}
	
	/// <summary>
	/// Returns the first backpack monster of this species, and any of several copies may be it.
	/// </summary>
	public static MonsterData GetBackpackMonsterById(int monster_id)
	{
		for (int i = 0; i < BackPack_Monsters.Count; i++)
		{
			if (BackPack_Monsters[i].monster_id == monster_id)
			{
				return BackPack_Monsters[i];
			}
		}
		return null; 
	}
	
	/// <summary>
	/// Counts monsters of the species in the backpack and the army together.
	/// </summary>
	public static int GetMonsterCount(int id)
	{
		int count = 0;
		for (int i = 0; i < BackPack_Monsters.Count; i++)
		{
			if (BackPack_Monsters[i].monster_id == id)
			{
				count++;
			}
		}
		for (int i = 0; i < dataobj.army_monsters.Count; i++)
		{
			if (dataobj.army_monsters[i].monster_id == id)
			{
				count++;
			}
		}
		return count;
	}
	
	public static MonsterData GetMonsterById(int monster_id)
	{
		for (int i = 0; i < BackPack_Monsters.Count; i++)
		{
			if (BackPack_Monsters[i].monster_id == monster_id)
			{
				return BackPack_Monsters[i];
			}
		}
		for (int i = 0; i < dataobj.army_monsters.Count; i++)
		{
			if (dataobj.army_monsters[i].monster_id == monster_id)
			{
				return dataobj.army_monsters[i];
			}
		}
		return null; 
	}
	
	public static MonsterData GetWarlordMonsterData()
	{
		
		MonsterData res = GetMonsterByRealId((WarlordRealId));
		
		return res;
	}
	
	/// <summary>
	/// The exclusions apply only to the backpack; the army fallback returns the first match of the
	/// species.
	/// </summary>
	public static MonsterData GetAvailableMonsterById(int monster_id, List<int> exeptRealIDs = null)
	{
		for (int i = 0; i < BackPack_Monsters.Count; i++)
		{
			if (BackPack_Monsters[i].monster_id == monster_id)
			{
				MonsterData monster = BackPack_Monsters[i];
				if (exeptRealIDs == null || !exeptRealIDs.Contains(monster.real_id))
				{
					return monster;
				}
			}
		}
		for (int i = 0; i < dataobj.army_monsters.Count; i++)
		{
			if (dataobj.army_monsters[i].monster_id == monster_id)
			{
				return dataobj.army_monsters[i];
			}
		}
		return null; 
	}
	
	/// <summary>
	/// Matches on the object via List.Contains rather than on real_id.
	/// </summary>
	public static bool HasAvailableMonsterInBackpack(MonsterData _monster)
	{
		bool result =  BackPack_Monsters.Contains(_monster);
		
		return result;
	}


	/// <summary>
	/// Removes the backpack entry with the same real_id, which may be a different object from the
	/// argument. A missing entry logs an error and returns before the recount flag is set.
	/// </summary>
	public static void RemoveMonsterFromBackpack(MonsterData monster, bool save = true)
	{
		MonsterData monsterToDelete = dataobj.backpack_monsters.Find(delegate (MonsterData mon)
		{
			return mon.real_id == monster.real_id;
		});

		if (monsterToDelete == null)
		{
			Debug.LogError("backpack does not contain " + monster.image + " with real_id == " + monster.real_id);
			return;
		}

		dataobj.backpack_monsters.Remove(monsterToDelete);
		
		ShouldRecountBackPack = true;
		if (save)
		{
			SortMonstersInBackpack();
		}
	}


	/// <summary>
	/// Moves a monster from the backpack into the army and raises max_army_strength if the placed
	/// army is now stronger. Only monsters with a positive real_id that are not the friend warlord
	/// and not summoned or captured on a level count.
	/// </summary>
	public static void PlaceUnitToArmyFromBackpack(Vector2 place, MonsterData monster, bool save = true, bool safeMovement = false)
	{
		RemoveMonsterFromBackpack(monster, save);
		dataobj.AddArmyMonster(place, monster, safeMovement);

		List<MonsterData> army_monsters_filtered = dataobj.army_monsters.FindAll (obj => (obj.real_id > 0 && obj.real_id != friend_warlord_id && obj.summoned_on_level == false && obj.captured_on_level == false));
		// A place of (-10, -10) skips the strength update, and monsters at that place are left out
		// of the sum.
		if (place != new Vector2((float)-10.0, (float)-10.0))
		{
			float listMonstersStrength = MonsterDataHelper.GetListMonstersStrength(army_monsters_filtered.FindAll (x => x.ArmyPlace != new Vector2((float)-10.0, (float)-10.0)));
			dataobj.max_army_strength = Math.Max(dataobj.max_army_strength, listMonstersStrength);
		}

		if (WindowScriptCore<TeamPanelWindow>.IsInstantiatedAndShown())
		{
			((TeamPanelWindow)WindowScriptCore<TeamPanelWindow>.instance).UpdateArmyStrength();
		}
	}
	
	/// <summary>
	/// Outside the field, the warlord's stored place is set to the other monster's current place
	/// before the swap, so WarlordPlaces[0] matches where the warlord ends up. The strength panel
	/// refreshes before dataobj swaps the two monsters.
	/// </summary>
	public static void SwitchTwoArmyMonsters(int id_1, int id_2)
	{
		if (!FieldController.inField)
		{
			if (id_1 == WarlordRealId)
			{
				WarlordPlaces[0] = GetMonsterByRealId(id_2).ArmyPlace;
			}
			else if (id_2 == WarlordRealId)
			{
				WarlordPlaces[0] = GetMonsterByRealId(id_1).ArmyPlace;
			}
		}
		if (WindowScriptCore<TeamPanelWindow>.IsInstantiatedAndShown())
		{
			((TeamPanelWindow)WindowScriptCore<TeamPanelWindow>.instance).UpdateArmyStrength();
		}
		dataobj.SwitchTwoArmyMonsters(id_1, id_2);
	}

	/// <summary>
	/// Every army monster at the place goes back to the backpack with its recipe applied, and then
	/// the place is cleared. An empty place only logs a warning before the removal.
	/// </summary>
	public static void RemoveUnitFromArmyToBackpack(Vector2 place, bool save = true)
	{
		List<MonsterData> monsters = dataobj.GetArmyMonstersByPlace(place);

		foreach (MonsterData monster in monsters)
		{
			PlaceMonsterToBackpack(monster, save, true);
		}

		if (monsters.Count == 0)
		{
			Debug.LogWarning("monster with place " + place + " does not exist in the army");
		}
		dataobj.RemoveArmyMonster(place, false);

		if (WindowScriptCore<TeamPanelWindow>.IsInstantiatedAndShown())
		{
			((TeamPanelWindow)WindowScriptCore<TeamPanelWindow>.instance).UpdateArmyStrength();
		}

		

	}
	
	/// <summary>
	/// Adds the recipe for any species except the friend warlord id.
	/// </summary>
	public static void AddMonsterRecipe(int mon_id)
	{
		if (mon_id != friend_warlord_id)
		{
			dataobj.AddRecipe(mon_id);
		}
	}
	
	/// <summary>
	/// Builds a map from species id to count over the backpack and the army, for example two of
	/// species 5 give 5 -&gt; 2. It then counts each monster whose CanEvolveFromThisSet accepts
	/// that map.
	/// </summary>
	public static int CanEvolveFromNowCount(List<MonsterData> was_in_backpack = null)
	{
		int count = 0;
		Dictionary<int, int> monsters_dict = new Dictionary<int, int>();
		
		foreach (MonsterData backpack_monster in BackPack_Monsters)
		{
			if (!monsters_dict.ContainsKey(backpack_monster.monster_id))
			{
				monsters_dict.Add(backpack_monster.monster_id, 1);
			}
			else
			{
				monsters_dict[backpack_monster.monster_id]++;
			}
		}
		
		foreach (MonsterData army_monster in dataobj.army_monsters)
		{
			if (!monsters_dict.ContainsKey(army_monster.monster_id))
			{
				monsters_dict.Add(army_monster.monster_id, 1);
			}
			else
			{
				monsters_dict[army_monster.monster_id]++;
			}
		}
		
		foreach (MonsterData backpack_monster in BackPack_Monsters)
		{
			if (backpack_monster.CanEvolveFromThisSet(monsters_dict))
			{
				count++;
			}
		}
		
		foreach (MonsterData army_monster in dataobj.army_monsters)
		{
			if (army_monster.CanEvolveFromThisSet(monsters_dict))
			{
				count++;
			}
		}
		
		return count;
	}

	/// <summary>
	/// Counts the non-null known monsters whose CanEvolveToNow returns true for was_in_backpack and
	/// -1.
	/// </summary>
	public static int CanEvolveToNowCount(List<MonsterData> was_in_backpack = null)
	{
		List<MonsterData> knownMonsters = KnownMonsters.FindAll(x => x != null);
		int count = knownMonsters.FindAll(
			mon => mon.CanEvolveToNow(was_in_backpack, -1)
			).Count;
		return count;
	}

	/// <summary>
	/// Adds to "Backpack_Monsters" this monster, recounts Backpack monsters 
	/// and add new monster's recipe to known monsters
	/// </summary>
	/// <param name='monster'>
	/// Monster.
	/// </param>
	public static void PlaceMonsterToBackpack(MonsterData monster, bool sort_and_save = true, bool apply_recipe = true, bool setWarlordRealId = false, bool setEvolveMonsterIdToBackPack = false)
	{
		// A real_id of 0 marks a new monster. AssignNewId gives it an id that avoids the ids held
		// by the open fuse target and slots, the evolve window and the sell window. Bonuses are
		// then initialised and the achievements are updated.
		if (monster.real_id == 0)
		{
			List<int> exeptRealIDs = new List<int>();		
			if (WindowScriptCore<FuseWindow>.IsInstantiatedAndShown() && ((FuseWindow)WindowScriptCore<FuseWindow>.instance).HasFuseTarget)
			{
				exeptRealIDs.Add(((FuseWindow)WindowScriptCore<FuseWindow>.instance).Target_Monster.Data.real_id);
				exeptRealIDs.AddRange(((FuseWindow)WindowScriptCore<FuseWindow>.instance).placesRealIds);
			}
			if (WindowScriptCore<EvolveWindow>.IsInstantiatedAndShown())
			{
				exeptRealIDs.AddRange (((EvolveWindow)WindowScriptCore<EvolveWindow>.instance).MonstersInEvolve.ConvertAll<int>(x=>x.real_id));
			}
			if (WindowScriptCore<SellWindow>.IsInstantiatedAndShown())
			{
				exeptRealIDs.AddRange (((SellWindow)WindowScriptCore<SellWindow>.instance).sellMonstersRealIds);
			}
			monster.real_id = dataobj.AssignNewId(false,exeptRealIDs);
			monster.initAdditionalBonuses();
			newMonsterID.Add(monster.real_id);
			if (monster.HasInbornModifierType(ModifierType.GOLD) || monster.HasInbornModifierType(ModifierType.RAINBOW))
				achievements.EliteUnitsGot++;
			if (monster.monster_class == MonsterData.Class.Orb)
				achievements.OrbUnitsGot++;
		}
		// Uses the id after assignment, so a new monster can become warlord in the same call.
		if (setWarlordRealId)
		{
			WarlordRealId = monster.real_id;
		}
		if (setEvolveMonsterIdToBackPack)
		{
			if (WindowScriptCore<EvolveWindow>.IsInstantiatedAndShown())
			{
				EvolveWindow.evolvedMonsterId = monster.real_id;
			}
		}
		dataobj.backpack_monsters.Add(monster);
		ShouldRecountBackPack = true;

		// UnitsMet only grows, because it takes the larger of the known species count and its
		// previous value.
		if (!dataobj.known_backpack_monsters.Contains(monster.monster_id))
		{
			dataobj.known_backpack_monsters.Add(monster.monster_id);
			achievements.UnitsMet = Math.Max(dataobj.known_backpack_monsters.Count, achievements.UnitsMet);
		}

		if (apply_recipe)
		{
			AddMonsterRecipe(monster.monster_id);
		}

		// With sort_and_save false, no sort or save happens here.
		if (sort_and_save)
		{
			SortMonstersInBackpack();
			SaveUserMonstersToSaveData();
		}
		
	}

	/// <summary>
	/// Moves the army monster.
	/// </summary>
	/// <param name='oldPlace'>
	/// Old place.
	/// </param>
	/// <param name='newPlace'>
	/// New place.
	/// </param>
	public static void MoveArmyUnit(Vector2 oldPlace, Vector2 newPlace)
	{
		// Does nothing when no monster is at oldPlace.
		MonsterData monsterChange = dataobj.GetArmyMonsterByPlace(oldPlace);
		
		if (monsterChange == null)
		{
			return;
		}
		
		monsterChange.ArmyPlace = newPlace;

		// Outside the field, moving the warlord also updates WarlordPlaces[0].
		if (monsterChange.real_id == WarlordRealId && FieldController.inField == false)
		{
			WarlordPlaces[0] = newPlace;
		}
	}
}
