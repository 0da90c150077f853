/*
 * Holds one level's settings, read from XML, and answers questions about them using the player's
 * saved progress in UserDataStorage. The pair arrays are turned into fresh dictionaries through
 * MyUtil on every call, and the int arrays are copied into new lists. The gem and EXP reward
 * methods clone the first matching entry in Rewards and set the clone's quantity from the
 * completion counters for the requested difficulty. Day checks search visibleDaysOfWeek and
 * unlockDays, and enchantment text and sprite come from the first localized enchantment.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LevelInfoData
{
	/// <summary>
	/// Under XmlSerializer, fields marked XmlAttribute are read from attributes, and a missing
	/// attribute keeps its initializer, such as 1 for dayOfMonthModulation.
	/// </summary>
	[System.Xml.Serialization.XmlAttribute()]
	public int dayOfMonthModulation = 1;
	[System.Xml.Serialization.XmlAttribute()]
	public string red_flag = "red_flag";
	[System.Xml.Serialization.XmlAttribute()]
	public string green_flag = "green_flag";
	[System.Xml.Serialization.XmlAttribute()]
	public string disabled_flag = "disabled_flag";
	[System.Xml.Serialization.XmlAttribute()]
	public string yellow_flag = "yellow_flag";
	[System.Xml.Serialization.XmlAttribute()]
	public int flagMonsterId = -1;
	[System.Xml.Serialization.XmlAttribute()]
	public bool dailyUnlock = false;
	[System.Xml.Serialization.XmlAttribute()]
	public bool hasCompleteDayOfMonthModulation = false;
	[System.Xml.Serialization.XmlAttribute()]
	public bool hasCompleteTimeModulation = false;
	[System.Xml.Serialization.XmlAttribute()]
	public bool hasCompleteDayModulation = false;
	[System.Xml.Serialization.XmlAttribute()]
	public int buildingId = 0;
	[System.Xml.Serialization.XmlAttribute()]
	public int recommendRank = 0;

	[System.Xml.Serialization.XmlAttribute()]
	public string decorName = "wood";

	[System.Xml.Serialization.XmlAttribute()]
	public int energyNormalCost = 0;
	[System.Xml.Serialization.XmlAttribute()]
	public int energyChampCost = 0;
	[System.Xml.Serialization.XmlAttribute()]
	public int energyHeroicCost = 0;
	[System.Xml.Serialization.XmlAttribute()]
	public int energyEmpCost = 0;
	[System.Xml.Serialization.XmlAttribute()]
	public int energyGodCost = 0;

	[System.Xml.Serialization.XmlAttribute()]
	public int goldChestCount = 0;
	[System.Xml.Serialization.XmlAttribute()]
	public int premChestCount = 0;
	[System.Xml.Serialization.XmlAttribute()]
	public int woodRewardQuantity = 0;
	[System.Xml.Serialization.XmlAttribute()]
	public int stoneRewardQuantity = 0;

	[System.Xml.Serialization.XmlAttribute()]
	public bool isPVE = false;

	[System.Xml.Serialization.XmlAttribute()]
	public bool isEvoLocation = false;

	[System.Xml.Serialization.XmlAttribute()]
	public bool isOnlyFirstLocation = false;

	[System.Xml.Serialization.XmlAttribute()]
	public bool pvpAfterAllowed = false;

	[System.Xml.Serialization.XmlAttribute()]
	public bool pvpBeforeAllowed = false;

	[System.Xml.Serialization.XmlAttribute()]
	public float catch_coef = 0.0f;

	[System.Xml.Serialization.XmlAttribute()]
	public float capture_coef = 0.0f;

	/// <summary>
	/// Fields without XmlAttribute, including the arrays below, are child elements; one missing
	/// from the XML stays null. mapLevel is the key that every progress-based method passes to
	/// UserDataStorage.
	/// </summary>
	public MapLevelData mapLevel;

	public DayOfWeek[] unlockDays;

	public DayOfWeek[] visibleDaysOfWeek;

	public int[] GoldMineChestQuantity;

	public int[] monsterCover;

	public int[] monsterGuaranteedWithByPrefix;

	public LevelEnchantment[] enchantments;

	public ContractHandler.ContractSaveVO[] contracts;

	public ChestWithRewardIn[] levelRewards;

	public LevelReward[] Rewards;

	/// <summary>
	/// Once converted to a dictionary, this maps a monster id to its count on the level; its keys
	/// are the ids before any monsterShift replacement.
	/// </summary>
	public Pair[] monsters_and_counts;

	/// <summary>
	/// Maps an id from monsters_and_counts to the id that replaces it. GetUnknownMonstersOnLevel
	/// reads it forward and GetMonsterCount reads it in reverse.
	/// </summary>
	public Pair[] monsterShift;

	public int[] evoMonsters;

	public int[] mostRecentMonsters;

	public int[] allLevelMonstersExcludeFT;

	public Pair[] bossesCountOnLevel;

	public Pair[] doors;

	public int[] camps;

	public int[] stages;

	public int[] unic_stages;

	public DayOfWeek[] daysOfWeekModulation;

	public TimeSpan completeTimeModulation = new TimeSpan(0, 0, 0, 0);

	/// <summary>
	/// Linear search. An empty array means the level is visible on every day, so {Monday} with
	/// Tuesday gives false but {} gives true.
	/// </summary>
	public bool VisibleDaysContains(DayOfWeek day)
	{
		bool contains = false;
		for (int i = 0; i < visibleDaysOfWeek.Length; i++)
		{
			if (visibleDaysOfWeek[i] == day)
			{
				contains = true;
				break;
			}
		}
		// Checked after the loop because an empty array skips the loop and would otherwise return
		// false.
		if (visibleDaysOfWeek.Length == 0)
		{
			contains = true;
		}
		return contains;
	}

	/// <summary>
	/// Unlike VisibleDaysContains, an empty array here matches no day and returns false.
	/// </summary>
	public bool UnlockDaysContains(DayOfWeek day)
	{
		bool contains = false;
		for (int i = 0; i < unlockDays.Length; i++)
		{
			if (unlockDays[i] == day)
			{
				contains = true;
				break;
			}
		}
		return contains;
	}

	/// <summary>
	/// For each monster key, uses its shifted id if monsterShift has one. An id missing from
	/// KnownMonsters is added only if its MonsterData says CanEvolveTo. The returned ids are the
	/// shifted ones.
	/// </summary>
	public List<int> GetUnknownMonstersOnLevel()
	{
		List<int> retList = new List<int>();
		Dictionary<int, int> monAndCountMap = MyUtil.GetDictionaryFromPairsArray(this.monsters_and_counts);
		Dictionary<int, int> monSwitchMap = MyUtil.GetDictionaryFromPairsArray(this.monsterShift);
		List<MonsterData> knownMons = UserDataStorage.KnownMonsters;
		foreach (int id in monAndCountMap.Keys)
		{
			int monID;
			int actualId;
			if (monSwitchMap.ContainsKey(id))
			{
				monID = monSwitchMap[id];
				actualId = monSwitchMap[id];
			}
			else
			{
				monID = id;
				actualId = id;
			}
			// Find returns null when no known monster has this monster_id.
			bool monKnown = knownMons.Find((MonsterData obj) => obj.monster_id == monID) != null;
			if (!monKnown)
			{
				MonsterData mon = MonsterDataHelper.GetMonsterDataById(actualId, true);
				if (mon.CanEvolveTo())
				{
					retList.Add(monID);
				}
			}
		}
		return retList;
	}

	public Dictionary<int, int> GetDoorsOnLevel()
	{
		return MyUtil.GetDictionaryFromPairsArray(this.doors);
	}

	public List<int> GetGuaranteedDicOnLevel()
	{
		List<int> retList = new List<int>(this.monsterGuaranteedWithByPrefix);
		return retList;
	}

	public List<int> GetCampsOnLevel()
	{
		List<int> retList = new List<int>(this.camps);
		return retList;
	}

	public List<int> GetUnicStagesOnLevel()
	{
		List<int> retList = new List<int>(this.unic_stages);
		return retList;
	}

	public List<int> GetEvoMonsters()
	{
		List<int> retList = new List<int>(this.evoMonsters);
		return retList;
	}

	/// <summary>
	/// Assigns rather than adds, and has no break, so the last GEMS entry wins, while
	/// GetNormalGemReward takes the first. Returns 0 when there is none.
	/// </summary>
	public int GetGemsCountOnLevel()
	{
		int count = 0;
		foreach (LevelReward reward in this.Rewards)
		{
			if (reward.Type == LevelReward.RewardType.GEMS)
			{
				count = reward.quantity;
			}
		}
		return count;
	}

	private LevelReward GetNormalGemReward()
	{
		LevelReward reward = null;
		foreach (LevelReward norReward in this.Rewards)
		{
			if (norReward.Type == LevelReward.RewardType.GEMS)
			{
				reward = norReward;
				break;
			}
		}
		return reward;
	}

	/// <summary>
	/// autocomplete_cost of -1 means unset and falls back to the constant; any other value, 0
	/// included, is used as is.
	/// </summary>
	public int GetAutoCompleteCost()
	{
		int retVal = 0;
		if (autocomplete_cost != -1)
			retVal = autocomplete_cost;
		else
			retVal = Constants.DEFAULT_AUTOCOMPLETE_COST;
		return retVal;
	}
	
	private LevelReward GetNormalExpReward()
	{
		LevelReward reward = null;
		foreach (LevelReward norReward in this.Rewards)
		{
			if (norReward.Type == LevelReward.RewardType.EXP)
			{
				reward = norReward;
				break;
			}
		}
		return reward;
	}

	/// <summary>
	/// Returns null when Rewards has no GEMS entry. NORMAL has no case, so it gets quantity 0.
	/// HEROIC multiplies by MULTI_GEMS_HEROIC, and CHAMPION, EMPEROR and GOD all multiply by
	/// MULTI_GEMS_CHAMPION. For example, base 5 on an uncleared HEROIC gives 5 * MULTI_GEMS_HEROIC.
	/// </summary>
	public LevelReward GetGemRewardForHardType(LevelData.HardType curHardType)
	{
		LevelReward reward = null;

		LevelReward normalReward = this.GetNormalGemReward();
		if (normalReward != null)
		{
			int normalCount = normalReward.quantity;
			int modCount = 0;
			reward = normalReward.Clone();

			// When the level is completed, a difficulty already cleared at least once gives 0
			// gems. lvlData is used without a null check, so GetCompletedLevel with true must
			// return a record whenever LevelCompleted is true.
			if (UserDataStorage.LevelCompleted(this.mapLevel))
			{
				MapLevelDataObscured lvlData = UserDataStorage.GetCompletedLevel(this.mapLevel, true);
				switch (curHardType)
				{
				case LevelData.HardType.HEROIC:
					modCount = lvlData.heroic_completed_times > 0 ? 0 : normalCount * Constants.MULTI_GEMS_HEROIC;
					break;
				case LevelData.HardType.CHAMPION:
					modCount = lvlData.champion_completed_times > 0 ? 0 : normalCount * Constants.MULTI_GEMS_CHAMPION;
					break;
				case LevelData.HardType.EMPEROR:
					modCount = lvlData.emperor_completed_times > 0 ? 0 : normalCount * Constants.MULTI_GEMS_CHAMPION;
					break;
				case LevelData.HardType.GOD:
					modCount = lvlData.god_completed_times > 0 ? 0 : normalCount * Constants.MULTI_GEMS_CHAMPION;
					break;
				}
			}
			else
			{
				// A level never completed pays the multiplied gems on every difficulty above
				// NORMAL.
				switch (curHardType)
				{
				case LevelData.HardType.HEROIC:
					modCount = normalCount * Constants.MULTI_GEMS_HEROIC;
					break;
				case LevelData.HardType.CHAMPION:
					modCount = normalCount * Constants.MULTI_GEMS_CHAMPION;
					break;
				case LevelData.HardType.EMPEROR:
					modCount = normalCount * Constants.MULTI_GEMS_CHAMPION;
					break;
				case LevelData.HardType.GOD:
					modCount = normalCount * Constants.MULTI_GEMS_CHAMPION;
					break;
				}
			}

			reward.quantity = modCount;
		}

		return reward;
	}

	/// <summary>
	/// NORMAL counts as completed once the level is completed at all. Higher difficulties need
	/// their own counter above 0, and an uncompleted level gives false.
	/// </summary>
	public bool LevelIsCompletedAtCurrentHard(LevelData.HardType curHardType)
	{
		bool completed = false;
		if (UserDataStorage.LevelCompleted(this.mapLevel))
		{
			MapLevelDataObscured lvlData = UserDataStorage.GetCompletedLevel(this.mapLevel, true);
			switch (curHardType)
			{
			case LevelData.HardType.NORMAL:
				completed = true;
				break;
			case LevelData.HardType.HEROIC:
				if (lvlData.heroic_completed_times > 0)
					completed = true;
				break;
			case LevelData.HardType.CHAMPION:
				if (lvlData.champion_completed_times > 0)
					completed = true;
				break;
			case LevelData.HardType.EMPEROR:
				if (lvlData.emperor_completed_times > 0)
					completed = true;
				break;
			case LevelData.HardType.GOD:
				if (lvlData.god_completed_times > 0)
					completed = true;
				break;
			}
		}
		return completed;
	}

	/// <summary>
	/// Returns null if the level was never completed or Rewards has no EXP entry. Otherwise it
	/// divides the base quantity by COMPLETED_LEVEL_EXP_MODIF raised to that difficulty's
	/// completion count.
	/// </summary>
	public LevelReward GetExpRewardForHardType(LevelData.HardType curHardType)
	{
		LevelReward reward = null;
		if (!UserDataStorage.LevelCompleted(this.mapLevel))
		{
			return reward;
		}

		LevelReward normalReward = this.GetNormalExpReward();
		if (normalReward != null)
		{
			reward = normalReward.Clone();

			// With false this lookup may return null; modCount then stays 0, Pow gives 1, and the
			// full base quantity is kept.
			MapLevelDataObscured lvlData = UserDataStorage.GetCompletedLevel(this.mapLevel, false);
			int modCount = 0;

			if (lvlData != null)
			{
				switch (curHardType)
				{
				case LevelData.HardType.NORMAL:
					modCount = lvlData.normal_completed_times;
					break;
				case LevelData.HardType.HEROIC:
					modCount = lvlData.heroic_completed_times;
					break;
				case LevelData.HardType.CHAMPION:
					modCount = lvlData.champion_completed_times;
					break;
				case LevelData.HardType.EMPEROR:
					modCount = lvlData.emperor_completed_times;
					break;
				case LevelData.HardType.GOD:
					modCount = lvlData.god_completed_times;
					break;
				}
			}

			// The int quantity is divided by a float power. If the modifier were 2, base 100 after
			// 3 completions gives 100 / 8 = 12.5, which the cast truncates to 12.
			float mod = reward.quantity / Mathf.Pow(Constants.COMPLETED_LEVEL_EXP_MODIF, (float)modCount);

			reward.quantity = (int)mod;
			// Keeps the reward at least 1 once repeated completions would shrink it to 0.
			reward.quantity = Math.Max(1, reward.quantity);

		}

		return reward;
	}

	public List<int> GetMostRecentMonsters()
	{
		List<int> retList = new List<int>(this.mostRecentMonsters);
		return retList;
	}

	public Dictionary<int, int> GetBossesCountsOnLevel()
	{
		Dictionary<int, int> retMap = MyUtil.GetDictionaryFromPairsArray(this.bossesCountOnLevel);
		return retMap;
	}

	public List<int> GetAllLevelMonstersExcludeFT()
	{
		return new List<int>(this.allLevelMonstersExcludeFT);
	}

	/// <summary>
	/// Accepts either the original or the shifted id. If monsterId is a value in monsterShift, it
	/// is replaced by the first key with that value. With shift {10→25} and counts {10→3}, asking
	/// for 25 looks up 10 and returns 3. Unknown ids return 0.
	/// </summary>
	public int GetMonsterCount(int monsterId)
	{
		Dictionary<int, int> monMap = MyUtil.GetDictionaryFromPairsArray(this.monsters_and_counts);
		Dictionary<int, int> monShiftMap = MyUtil.GetDictionaryFromPairsArray(this.monsterShift);
		if (monShiftMap.ContainsValue(monsterId))
		{
			foreach (int key in monShiftMap.Keys)
			{
				if (monShiftMap[key] == monsterId)
				{
					monsterId = key;
					break;
				}
			}
		}
		if (monMap.ContainsKey(monsterId))
		{
			return monMap[monsterId];
		}
		return 0;
	}

	/// <summary>
	/// Returns the short description of the first localized enchantment, or an empty string if none
	/// is localized; GetEnchString and GetEnchSprite search the same way.
	/// </summary>
	public string GetShortEnchString()
	{
		for (int i = 0; i < this.enchantments.Length; i++)
		{
			LevelEnchantment ench = this.enchantments[i];
			if (ench.IsLocalized)
			{
				return ench.GetShortDescr();
			}
		}
		return string.Empty;
	}

	public string GetEnchString()
	{
		for (int i = 0; i < this.enchantments.Length; i++)
		{
			LevelEnchantment ench = this.enchantments[i];
			if (ench.IsLocalized)
			{
				return ench.GetDescr();
			}
		}
		return string.Empty;
	}

	public string GetEnchSprite()
	{
		for (int i = 0; i < this.enchantments.Length; i++)
		{
			LevelEnchantment ench = this.enchantments[i];
			if (ench.IsLocalized)
			{
				return ench.GetSprite();
			}
		}
		return string.Empty;
	}

	[System.Xml.Serialization.XmlAttribute()]
	public bool recipe_allowed = true;

	/// <summary>
	/// -1 is the unset value that GetAutoCompleteCost replaces with
	/// Constants.DEFAULT_AUTOCOMPLETE_COST.
	/// </summary>
	[System.Xml.Serialization.XmlAttribute()]
	public int autocomplete_cost = -1;
}
