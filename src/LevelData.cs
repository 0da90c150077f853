/*
 * Holds one level's configuration and derives summaries from it by scanning Rows tile by tile:
 * monster and boss counts, doors, stages, chest totals, evolution candidates and capturable
 * monsters. Chests and monsterRandomization read and write a different backing field depending on
 * currentHardType, so that field must be set before they are used. The catch-chance getters
 * instead read mapLevel.currentHard. GetMonstersCountsOnLevel, GetEvoMonsters,
 * GetMostRecentMonsters and GetAllLevelMonstersExcludeFT cache their first result in private
 * fields, so later changes to Rows, monsterShift or currentHardType do not reach them.
 * GetLevelInfoData gathers fields and scan results into one LevelInfoData snapshot, and static
 * helpers convert HardType to and from strings.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class LevelData {
	/// <summary>
	/// Supplies sector_type and currentHard to the catch-chance getters, and is cast to
	/// MapLevelData when GetLevelInfoData builds its snapshot.
	/// </summary>
	public MapLevelDataObscured mapLevel;

	public bool dailyUnlock;
	/// <summary>
	/// Starts at zero length; it is copied into the snapshot alongside hasCompleteTimeModulation.
	/// </summary>
	public TimeSpan completeTimeModulation = new TimeSpan(0, 0, 0, 0);
	public List<DayOfWeek> unlockDays;
	public List<DayOfWeek> daysOfWeekModulation = new List<DayOfWeek>();
	public List<DayOfWeek> visibleDaysOfWeek;
	public int dayOfMonthModulation = 1;

	public List<LevelEnchantment> enchantments;
	/// <summary>
	/// Never null after construction, because the constructor swaps a null argument for an empty
	/// list; GetLevelInfoData calls ToArray on it without a check.
	/// </summary>
	public List<int> monsterCover;
	/// <summary>
	/// Selects the backing list in Chests and monsterRandomization and the replay counter in
	/// GetChestById. It starts as NORMAL, the enum's zero value.
	/// </summary>
	public HardType currentHardType;
	public List<ContractHandler.ContractSaveVO> contracts;
	public Dictionary<int, int> tutorialTriggers;

	/// <summary>
	/// NONE has no case in any switch here: Chests falls back to normalChests, the catch chances
	/// give 0 and the string helpers give an empty string.
	/// </summary>
	public enum HardType
	{
		NORMAL = 0,
		HEROIC = 1,
		CHAMPION = 2,
		EMPEROR = 3,
		GOD = 4,
		NONE = 5,
	}

	/// <summary>
	/// Identity is MonsterId plus curPos only; isFt takes no part in equality.
	/// </summary>
	public class GuarantedMonster {
		public int MonsterId;
		public Vector2 curPos;
		public bool isFt;

		public GuarantedMonster (int id, Vector2 pos, bool fFT) {
			MonsterId = id;
			curPos = pos;
			isFt = fFT;
		}

		/// <summary>
		/// The as-cast turns any object that is not a GuarantedMonster into null, which the ==
		/// operator then reports as unequal.
		/// </summary>
		public override bool Equals (System.Object obj) {
			return this == obj as GuarantedMonster;
		}
		
		public override int GetHashCode () {
			int result = 13; 
			// Leaves out isFt, matching equality. Int32 hashes to its own value, so MonsterId 7
			// gives 65 + 7 + the position hash.
			result = result * 5 + MonsterId.GetHashCode () + curPos.GetHashCode ();
			return result;
		}
		
		public static bool operator == (GuarantedMonster prog_1, GuarantedMonster prog_2) {
			// Catches the same instance and also both-null, which returns true.
			if (ReferenceEquals (prog_1, prog_2)) {
				return true;
			}
			// Casting to object makes these null tests use reference comparison rather than
			// calling this operator again.
			if ((object)prog_1 == null || (object)prog_2 == null) {
				return false;
			}
			// Vector2 equality compares the row and tile indices that GetGuarantedOnCurrentLevel
			// stores.
			return (prog_1.MonsterId == prog_2.MonsterId) && (prog_1.curPos == prog_2.curPos);
		}
		
		public static bool operator != (GuarantedMonster prog_1, GuarantedMonster prog_2) {
			return !(prog_1 == prog_2);
		}
	}

	/// <summary>
	/// Chest lists, rows, rewards and contracts are stored as given. Only npcDialogs and
	/// monsterCover get an empty replacement for null. The coefficients default to 1 and
	/// autocomplete_cost to -1.
	/// </summary>
	public LevelData(MapLevelDataObscured _map_level, List<RowData> _rows, int _size, List<LevelReward> rewards,
	                 List<ChestData> normalChests, List<ChestData> heroicChests, List<ChestData> championChests,
	                 List<ChestData> empChests, List<ChestData> godChests,
	                 int _monsters_level, int _enemies_sight, List<ContractHandler.ContractSaveVO> contracts,
	                 Dictionary<int,int> npcDialogs = null, List<int> monsterCover = null, float _diff_coef = 1, 
	                 float _catch_coef = 1, float _capture_coef = 1, float _replay_catch_coeff = 1, int _autocomplete_cost = -1)
	{
		mapLevel = _map_level;
		// The field initializers for the chest lists run before this body, so the arguments passed
		// here replace them.
		Rows = _rows;
		size = _size;
		Rewards = rewards;
		this.normalChests = normalChests;
		this.heroicChests = heroicChests;
		this.championChests = championChests;
		this.empChests = empChests;
		this.godChests = godChests;
		this.contracts = contracts;
		
		monsters_level = _monsters_level;
		enemies_sight = _enemies_sight;
		if (npcDialogs != null)
		{
			this.npcDialogs = npcDialogs;
		}
		else
		{
			this.npcDialogs = new Dictionary<int, int>();
		}
		
		if (monsterCover != null)
		{
			this.monsterCover = monsterCover;
		}
		else
		{
			this.monsterCover = new List<int>();
		}

		this.difficulty_coeff = _diff_coef;
		this.catch_coef = _catch_coef;
		this.capture_coef = _capture_coef;
		this.replay_catch_coef = _replay_catch_coeff;
		this.autocomplete_cost = _autocomplete_cost;
	}
	
	/// <summary>
	/// The getter returns the list for currentHardType but falls back to normalChests when that
	/// list is empty; for example HEROIC with no heroic chests yields the normal chests.
	/// </summary>
	public List<ChestData> Chests
	{
		get {
			List<ChestData> chests = normalChests;
			switch (currentHardType)
			{
				case HardType.HEROIC:
					if (heroicChests.Count != 0)
						chests = heroicChests;
					break;
				case HardType.CHAMPION:
					if (championChests.Count != 0)
						chests = championChests;
					break;
				case HardType.EMPEROR:
					if (empChests.Count != 0)
						chests = empChests;
					break;
				case HardType.GOD:
					if (godChests.Count != 0)
						chests = godChests;
					break;
			}
			return chests;
		}
		// The setter has no fallback, so NORMAL and NONE both write normalChests.
		set {
			switch (currentHardType)
			{
				case HardType.HEROIC:
					heroicChests = value;
					break;
				case HardType.CHAMPION:
					championChests = value;
					break;
				case HardType.EMPEROR:
					empChests = value;
					break;
				case HardType.GOD:
					godChests = value;
					break;
				default:
					normalChests = value;
					break;
			}
		}
	}

	public List<ChestData> normalChests = new List<ChestData>();
	public List<ChestData> heroicChests = new List<ChestData>();
	public List<ChestData> championChests = new List<ChestData>();
	public List<ChestData> empChests = new List<ChestData>();
	public List<ChestData> godChests = new List<ChestData>();

	public Dictionary<int,int> npcDialogs;

	public int chest_count;
	public int monsters_level;
	public int enemies_sight;

	/// <summary>
	/// A value of -1 marks this cost as unset; the per-difficulty costs below start at 0.
	/// </summary>
	public int energyMoveCost = -1;
	public int energyNormalCost;
	public int energyChampCost;
	public int energyHeroicCost;
	public int energyEmpCost;
	public int energyGodCost;
	/// <summary>
	/// int.MaxValue stands for no custom limit unless data sets one.
	/// </summary>
	public int custom_appear_range = int.MaxValue;

	#region Effects
	/// <summary>
	/// These flag strings are copied into the snapshot unchanged.
	/// </summary>
	public string red_flag = "red_flag";
	public string green_flag = "green_flag";
	public string disabled_flag = "disabled_flag";
	public string yellow_flag = "yellow_flag";
	public int flagMonsterId = -1;
	public List<FieldEffectData> effects = new List<FieldEffectData>();
	public Dictionary<string, string> tileEffects = new Dictionary<string, string>();
	#endregion
	/// <summary>
	/// Any value of 0 or more overrides the computed chance in GetRainbowCatchChance; only a
	/// negative value lets the difficulty table apply.
	/// </summary>
	public float rainbow_catch_chance = -1f;
	public int size;
	public List<ChestWithRewardIn> levelRewards;
	public List<int> guaranteed_ids;

	public float monster_exp_coef;
	/// <summary>
	/// Unlike rainbow_catch_chance this has no negative initializer, so its default 0 counts as an
	/// override: GetEliteCatchChance computes a chance only after this is set below zero.
	/// </summary>
	public float elite_catch_chance;
	/// <summary>
	/// Per-monster catch coefficient. A value of exactly 1 makes an id a first pick in
	/// getCanCaptureMonsters, and a value of 0 or less drops it from GetMostRecentMonsters.
	/// </summary>
	public Dictionary<int, float> catch_chance_monster_coef;
	public float curEliteChance {
		get {
			// Uses the map level's currentHard, not currentHardType, so the two can select
			// different difficulties.
			return GetEliteCatchChance(mapLevel.currentHard);
		}
	}
	public float curRainbowChance {
		get {
			return GetRainbowCatchChance(mapLevel.currentHard);
		}
	}

	/// <summary>
	/// Only EMPEROR and GOD give a nonzero computed chance. The sector reduction applies only when
	/// sector_type is exactly "Sector".
	/// </summary>
	public float GetRainbowCatchChance(HardType hard) {
		if (rainbow_catch_chance >= 0f) {
			return rainbow_catch_chance;
		}

		float result = 0;
		int sectorCoeff = mapLevel.sector_type == "Sector" ? UserDataStorage.rainbowChanceReduction : 0;

		switch (hard)
		{
		case HardType.EMPEROR:
			result = Constants.INBORN_EMPERO_RAINBOW_CHANCE - (Constants.INBORN_EMPEROR_RAINBOW_CHANCE_SUBTR * sectorCoeff);
			break;
		case HardType.GOD:
			result = Constants.INBORN_GOD_RAINBOW_CHANCE - (Constants.INBORN_GOD_RAINBOW_CHANCE_SUBTR * sectorCoeff);
			break;
		default:
			break;
		}
		
		// Clamps at zero. If the subtraction term times the reduction exceeds the base chance, the
		// result is 0 rather than negative.
		return Mathf.Max(result, 0f);
	}
	
	/// <summary>
	/// Same pattern as the rainbow chance, but every difficulty from NORMAL to GOD has its own base
	/// and subtraction constants; NONE stays at 0.
	/// </summary>
	public float GetEliteCatchChance(HardType hard)
	{
		//XML priority
		if (elite_catch_chance >= 0f)
		{
			return elite_catch_chance;
		}

		float result = 0;
		// In any sector type other than "Sector" the coefficient is 0, which leaves the base
		// chance unreduced.
		int sectorCoeff = mapLevel.sector_type == "Sector" ? UserDataStorage.eliteChanceReduction : 0;
		
		switch (hard)
		{
		case HardType.NORMAL:
			result = Constants.INBORN_CHANCE - (Constants.INBORN_CHANCE_SUBTR * sectorCoeff);
			break;
		case HardType.HEROIC:
			result = Constants.INBORN_HEROIC_CHANCE - (Constants.INBORN_HEROIC_CHANCE_SUBTR * sectorCoeff);
			break;
		case HardType.CHAMPION:
			result = Constants.INBORN_CHAMPION_CHANCE - (Constants.INBORN_CHAMPION_CHANCE_SUBTR * sectorCoeff);
			break;
		case HardType.EMPEROR:
			result = Constants.INBORN_EMPEROR_CHANCE - (Constants.INBORN_EMPEROR_CHANCE_SUBTR * sectorCoeff);
			break;
		case HardType.GOD:
			result = Constants.INBORN_GOD_CHANCE - (Constants.INBORN_GOD_CHANCE_SUBTR * sectorCoeff);
			break;
		default:
			break;
		}
		
		return Mathf.Max(result, 0f);
	}
	/// <summary>
	/// Set by the constructor, where it defaults to 1.
	/// </summary>
	public float difficulty_coeff;
	public float catch_coef;
	public float capture_coef;
	public float replay_catch_coef;
	public int autocomplete_cost = -1;
	public bool isPVE;
	public bool isEvoLocation;
	public bool isOnlyFirstLocation;
	/// <summary>
	/// Each of these three flags is copied into the snapshot next to the value it qualifies.
	/// </summary>
	public bool hasCompleteTimeModulation;
	public bool hasCompleteDayModulation;
	public bool hasCompleteDayOfMonthModulation;
	public bool useStrenghtModifXml;
	
	/// <summary>
	/// Maps a tile's MonsterId to the id actually used. GetEvoMonsters, GetMostRecentMonsters and
	/// GetAllLevelMonstersExcludeFT resolve ids through it.
	/// </summary>
	public Dictionary<int, int> monsterShift = new Dictionary<int, int>();
	public Dictionary<int, List<int>> monsterRandomizationNormal = new Dictionary<int, List<int>>();
	public Dictionary<int, List<int>> monsterRandomizationHeroic = new Dictionary<int, List<int>>();
	public Dictionary<int, List<int>> monsterRandomizationChampion = new Dictionary<int, List<int>>();
	public Dictionary<int, List<int>> monsterRandomizationEmp = new Dictionary<int, List<int>>();
	public Dictionary<int, List<int>> monsterRandomizationGod = new Dictionary<int, List<int>>();
	/// <summary>
	/// Routes by currentHardType like Chests, but with no fallback: an empty heroic table is
	/// returned as is.
	/// </summary>
	public Dictionary<int, List<int>> monsterRandomization {
		get {
			Dictionary<int, List<int>> retVal = monsterRandomizationNormal;
			switch (currentHardType)
			{
				case HardType.HEROIC:
					retVal = monsterRandomizationHeroic;
					break;
				case HardType.CHAMPION:
					retVal = monsterRandomizationChampion;
					break;
				case HardType.EMPEROR:
					retVal = monsterRandomizationEmp;
					break;
				case HardType.GOD:
					retVal = monsterRandomizationGod;
					break;
			}
			return retVal;
		}
		set {
			switch (currentHardType)
			{
				case HardType.HEROIC:
					monsterRandomizationHeroic = value;
					break;
				case HardType.CHAMPION:
					monsterRandomizationChampion = value;
					break;
				case HardType.EMPEROR:
					monsterRandomizationEmp = value;
					break;
				case HardType.GOD:
					monsterRandomizationGod = value;
					break;
				default:
					monsterRandomizationNormal = value;
					break;
			}
		}
	}
	
	/// <summary>
	/// Both decor names start as "wood"; only decorName is copied into the snapshot.
	/// </summary>
	public string decorName = "wood";
	public string doorDecor = "wood";
	public Dictionary<int, string> currentDoorDecor = new Dictionary<int, string>();
	public Dictionary<int, string> doorDescr;
	public List<int> ForcedDoors;

	public Color colorTint;
	public Color colorTintTile;
	public Color colorTintDecor;
	public Color colorTintBack;
	public Color colorTintDoor;
	public Color colorTintMonster;
	public Color colorTintChest;
	public Color colorTintEnd;

	/// <summary>
	/// A value of -1 marks no tint range.
	/// </summary>
	public int startTintPos = -1;
	public int endTintPos = -1;

	public Color tempTileTint;
	public Color tempDecorTint;
	public Color tempBackTint;
	public Color tempDoorTint;
	public Color tempMonsterTint;
	public Color tempChestTint;

	public IncomingEffectData incomeEffect = IncomingEffectData.StandartIncomingEffect;

	public int levelMainLength = -1;

	public bool recipe_allowed = true;
	public int buildingId;
	public int recommendRank;
	
	public string runeStamp = string.Empty;
	public List<int> allowedRunes = new List<int>();

	public bool pvpAfterAllowed;
	public bool pvpBeforeAllowed;
	
	/// <summary>
	/// Fills a LevelInfoData snapshot. Every list it converts with ToArray must be non-null, and so
	/// must guaranteed_ids and catch_chance_monster_coef, which the scans read. The chest-derived
	/// counts follow currentHardType. Calling this also fills the scan caches.
	/// </summary>
	public LevelInfoData GetLevelInfoData() {

		return new LevelInfoData {
			mapLevel = (MapLevelData)mapLevel,
			dailyUnlock = dailyUnlock,
			unlockDays = unlockDays.ToArray(),
			visibleDaysOfWeek = visibleDaysOfWeek.ToArray(),
			monsterCover = monsterCover.ToArray(),
			enchantments = enchantments.ToArray(),
			contracts = contracts.ToArray(),
			levelRewards = levelRewards.ToArray(),
			Rewards = Rewards.ToArray(),
			monsters_and_counts = MyUtil.GetPairsArrayFromDictionary(GetMonstersCountsOnLevel()),
			monsterShift = MyUtil.GetPairsArrayFromDictionary(monsterShift),
			evoMonsters = GetEvoMonsters().ToArray(),
			mostRecentMonsters = getCanCaptureMonsters().ToArray(),
			bossesCountOnLevel = MyUtil.GetPairsArrayFromDictionary(GetBossesCountsOnLevel()),
			allLevelMonstersExcludeFT = GetAllLevelMonstersExcludeFT().ToArray(),
			monsterGuaranteedWithByPrefix = GetGuarantedWithByPrefix().ToArray(),
			doors = MyUtil.GetPairsArrayFromDictionary(GetDoorsOnLevel()),
			camps = GetCampsOnLevel().ToArray(),
			stages = GetStagesOnLevel().ToArray(),
			unic_stages = GetUnicStagesOnLevel().ToArray(),
			hasCompleteTimeModulation = hasCompleteTimeModulation,
			completeTimeModulation = completeTimeModulation,
			hasCompleteDayModulation = hasCompleteDayModulation,
			daysOfWeekModulation = daysOfWeekModulation.ToArray(),
			energyChampCost = energyChampCost,
			energyHeroicCost =	energyHeroicCost,
			energyNormalCost = energyNormalCost,
			energyEmpCost = energyEmpCost,
			energyGodCost = energyGodCost,
			goldChestCount = goldChestCount(),
			premChestCount = premChestCount(),
			woodRewardQuantity = woodInChestsCount(),
			stoneRewardQuantity = stoneInChestsCount(),
			GoldMineChestQuantity = setGoldMineChestQuantity().ToArray(),
			hasCompleteDayOfMonthModulation = hasCompleteDayOfMonthModulation,
			dayOfMonthModulation = dayOfMonthModulation,
			red_flag = red_flag,  
			green_flag = green_flag,
			disabled_flag = disabled_flag,
			yellow_flag = yellow_flag,
			flagMonsterId = flagMonsterId,
			decorName = decorName,
			recipe_allowed = recipe_allowed,
			buildingId = buildingId,
			recommendRank = recommendRank,
			catch_coef = catch_coef,
			capture_coef = capture_coef,
			autocomplete_cost = autocomplete_cost,
			isPVE = isPVE,
			isEvoLocation = isEvoLocation,
			isOnlyFirstLocation = isOnlyFirstLocation,
			pvpBeforeAllowed = pvpBeforeAllowed,
			pvpAfterAllowed = pvpAfterAllowed
		};
	}

	#region vars_for_save

	/// <summary>
	/// The level grid. The outer index is the row, and each row's tiles list holds that row's
	/// cells.
	/// </summary>
	public List<RowData> Rows;
	public List<LevelReward> Rewards;

	public List<KeyValuePair<LevelReward, string>> StringedRewards;

	/// <summary>
	/// An id containing "p" is looked up in Chests and returned directly, possibly null. Any other
	/// id first reads how often the current difficulty of the globally current level was completed,
	/// taken from UserDataStorage rather than from this instance's mapLevel.
	/// </summary>
	public ChestData GetChestById(string chest_id)
	{
		if (chest_id.IndexOf("p") > -1)
		{
			return Chests.Find(x => x.id == chest_id);
		}
		
		int chestQty = 0;
		if (UserDataStorage.LevelCompleted(UserDataStorage.currentLevel.mapLevel))
		{
			MapLevelDataObscured curLevel = UserDataStorage.GetCompletedLevel(UserDataStorage.currentLevel.mapLevel ,true);
			switch (currentHardType)
			{
			case HardType.NORMAL:
				chestQty = (int)curLevel.normal_completed_times;
				break;
			case HardType.HEROIC:
				chestQty = (int)curLevel.heroic_completed_times;
				break;
			case HardType.CHAMPION:
				chestQty = (int)curLevel.champion_completed_times;
				break;
			case HardType.EMPEROR:
				chestQty = (int)curLevel.emperor_completed_times;
				break;
			case HardType.GOD:
				chestQty = (int)curLevel.god_completed_times;
				break;
			}
		}
		// Any prior completion at this difficulty counts as a replay; for example
		// heroic_completed_times of 2 gives true.
		bool replayBonus = chestQty > 0;
		
		ChestData chest = Chests.Find(x => x.id == chest_id);

		bool isWpnEnabled = false;

		// Because && binds tighter than ||, this reads: the chest was not found, or it is
		// non-premium, this is a replay and isWpnEnabled is false.
		if (chest == null || (!(chest is PremiumChestData) && replayBonus) && !isWpnEnabled)
		{
			chest = RandomChestHelper.getRandomChest(chest_id);
			if (replayBonus)
			{
				// On a replay the random chest is rebuilt as a SmallChestData, keeping its id,
				// quantity and reward id.
				chest = new SmallChestData(chest.id, chest.rewQty, chest.rewId);
			}
		}
		
		return chest;
	}
	
	/// <summary>
	/// Cache for GetMonstersCountsOnLevel. An empty result counts as not yet computed, so a level
	/// with no monsters is rescanned on every call.
	/// </summary>
	Dictionary<int, int> monsters_and_counts = new Dictionary<int, int>();
	/// <summary>
	/// Counts tiles per MonsterId above 0; for example ids 7, 7 and 3 give {7:2, 3:1}. The cached
	/// dictionary itself is returned, so a caller that edits it changes later results.
	/// </summary>
	public Dictionary<int, int> GetMonstersCountsOnLevel() {
		if (monsters_and_counts == null || (monsters_and_counts != null && monsters_and_counts.Count == 0)) {
			
			monsters_and_counts = new Dictionary<int, int>();
			int rows = Rows.Count;
			for (int i = 0; i < rows; i++)
			{
				RowData row = Rows[i];
				int tiles = row.tiles.Count;
				for (int j = 0; j < tiles; j++)
				{
					int curMonster = row.tiles[j].MonsterId;
					if (curMonster > 0)
					{
						if (monsters_and_counts.ContainsKey(curMonster))
						{
							monsters_and_counts[curMonster]++;
						} else
						{
							monsters_and_counts.Add(curMonster, 1);
						}
					}
				}
				
			}
		}

		return monsters_and_counts;
	}
	/// <summary>
	/// Counts per BossId in the same way, but builds a fresh dictionary on every call.
	/// </summary>
	public Dictionary<int, int> GetBossesCountsOnLevel()
	{
		Dictionary<int, int> result_dict = new Dictionary<int, int>();
		int rows = Rows.Count;
		for (int i = 0; i < rows; i++)
		{
			RowData row = Rows[i];
			int tiles = row.tiles.Count;
			for (int j = 0; j < tiles; j++)
			{
				int curMonster = row.tiles[j].BossId;
				if (curMonster > 0)
				{
					if (result_dict.ContainsKey(curMonster))
					{
						result_dict[curMonster]++;
					}
					else
					{
						result_dict.Add(curMonster, 1);
					}
				}
			}

		}
		return result_dict;
	}

	
	/// <summary>
	/// Starts from a copy of guaranteed_ids, keeping its order and any duplicates. It then appends
	/// each easy-capturable tile's MonsterId in scan order, skipping ids already present.
	/// </summary>
	public List<int> GetGuarantedWithByPrefix() {

		List<int> results = new List<int>(guaranteed_ids);
		int rows = Rows.Count;

		for (int i = 0; i < rows; i++)
		{
			RowData row = Rows[i];
			int tiles = row.tiles.Count;


			for (int j = 0; j < tiles; j++)
			{
				int curMonster = row.tiles[j].MonsterId;
				if (!results.Contains(curMonster) &&
				    row.tiles[j].easyCapturableMonster)
				{
					results.Add(curMonster);
				}
			}
		}
		return results;
	}
	
	/// <summary>
	/// Every easy-capturable tile is added. Other tiles are added only when their id is in
	/// guaranteed_ids, with duplicates judged by id and position.
	/// </summary>
	public List<GuarantedMonster> GetGuarantedOnCurrentLevel() {
		
		List<GuarantedMonster> results = new List<GuarantedMonster>();
		int rows = Rows.Count;
		
		for (int i = 0; i < rows; i++)
		{
			RowData row = Rows[i];
			int tiles = row.tiles.Count;
			
			for (int j = 0; j < tiles; j++)
			{
				int curMonster = row.tiles[j].MonsterId;

				// x holds the row index and y the tile index within that row; isFt copies the
				// tile's one-time flag.
				GuarantedMonster curMonsterClass = new GuarantedMonster(curMonster, new Vector2(i, j), row.tiles[j].OneTimeMonster);

				if (row.tiles[j].easyCapturableMonster) {
					results.Add(curMonsterClass);
				} else {
					if (guaranteed_ids.Contains(curMonsterClass.MonsterId)) {
						if(!results.Contains(curMonsterClass))
						{
							results.Add(curMonsterClass);
						}
						else if (!row.tiles[j].OneTimeMonster && results.Contains(curMonsterClass))
						{
							results.Find(x => x == curMonsterClass).isFt = false;
						}
					}
				}
			}
		}
		
		return results;
	}
	
	
	/// <summary>
	/// Maps each row index to the first positive DoorIndicatorWay in that row; later doors in the
	/// same row are ignored. For example, ways 0, 2 and 5 in row 4 give {4:2}.
	/// </summary>
	public Dictionary<int,int> GetDoorsOnLevel() {
		
		Dictionary<int, int> results_dict = new Dictionary<int, int>();
		int rows = Rows.Count;
		
		for (int i = 0; i < rows; i++)
		{
			RowData row = Rows[i];
			int tiles = row.tiles.Count;
			
			for (int j = 0; j < tiles; j++)
			{
				int doorWay = row.tiles[j].DoorIndicatorWay;
				
				if (doorWay > 0 &&
				    !results_dict.ContainsKey(i))
				{
					results_dict.Add(i, doorWay);
				}
			}
		}
		return results_dict;
	}
	
	public List<int> GetCampsOnLevel() {
		
		List<int> results_ids = new List<int>();
		int rows = Rows.Count;
		
		for (int i = 0; i < rows; i++)
		{
			RowData row = Rows[i];
			int tiles = row.tiles.Count;
		}
		
		return results_ids;
	}

	/// <summary>
	/// Non-empty only for a non-evolution level in "EventSector". It then holds one reward quantity
	/// per chest of the current difficulty, in list order.
	/// </summary>
	public List<int> setGoldMineChestQuantity() {
		
		List<int> results_ids = new List<int>();

		if (!isEvoLocation)
		{
			if (mapLevel.sector_type == "EventSector")
			{
				foreach(ChestData chest in Chests)
				{
					results_ids.Add(chest.reward.quantity);
				}
			}
		}

		return results_ids;
	}

	/// <summary>
	/// Sums reward quantities of chests whose id contains "c" and whose reward is STONE; for
	/// example c1 stone 5, c2 stone 3 and c3 wood 4 give 8.
	/// </summary>
	public int stoneInChestsCount() {
		List<ChestData> chests = Chests.FindAll(x=>(x.id.IndexOf("c")>-1 && x.reward.Type == LevelReward.RewardType.STONE));
		
		int quantity = 0;
		if (chests!=null)
		{
			foreach(ChestData chest in chests)
			{
				quantity += chest.reward.quantity;
			}
		}

		return quantity;
	}

	/// <summary>
	/// Same rule as stoneInChestsCount, but for WOOD rewards.
	/// </summary>
	public int woodInChestsCount()
	{
		List<ChestData> chests = Chests.FindAll(x=>(x.id.IndexOf("c")>-1 && x.reward.Type == LevelReward.RewardType.WOOD));
		
		int quantity = 0;
		if (chests!=null)
		{
			foreach(ChestData chest in chests)
			{
				quantity += chest.reward.quantity;
			}
		}
		
		return quantity;
	}

	public int premChestCount()
	{
		// Matches "p" anywhere in the id, so one chest can also be counted by goldChestCount if
		// its id contains "r" too.
		List<ChestData> chests = Chests.FindAll(x=>(x.id.IndexOf("p")>-1));

		int result = 0;
		if (chests!=null)
		{
			result = chests.Count;
		}

		return result;
	}
	
	public int goldChestCount()
	{
		// Counts chests whose id contains "r", again as a substring match.
		List<ChestData> chests = Chests.FindAll(x=>(x.id.IndexOf("r")>-1));
		
		int result = 0;
		if (chests!=null)
		{
			result = chests.Count;
		}
		
		return result;
	}
	
	/// <summary>
	/// Lists, in ascending order and once each, the row indices that contain at least one stage-end
	/// tile.
	/// </summary>
	public List<int> GetStagesOnLevel() {
		
		List<int> results_ids = new List<int>();
		int rows = Rows.Count;
		
		for (int i = 0; i < rows; i++)
		{
			RowData row = Rows[i];
			int tiles = row.tiles.Count;
			
			for (int j = 0; j < tiles; j++)
			{
				if (row.tiles[j].HasStageEnd)
				{
					if(!results_ids.Contains(i))
						results_ids.Add(i);
				}
			}
		}
		return results_ids;
	}

	/// <summary>
	/// Like GetStagesOnLevel, but a row counts only when one of its stage-end tiles has
	/// StageEnd_TeleportTo equal to -1.
	/// </summary>
	public List<int> GetUnicStagesOnLevel() {
		
		List<int> results_ids = new List<int>();
		int rows = Rows.Count;
		
		for (int i = 0; i < rows; i++)
		{
			RowData row = Rows[i];
			int tiles = row.tiles.Count;
			
			for (int j = 0; j < tiles; j++)
			{
				if (row.tiles[j].HasStageEnd)
				{
					int teleportToPos = row.tiles[j].StageEnd_TeleportTo;
					if(!results_ids.Contains(i) && teleportToPos == -1)
						results_ids.Add(i);
				}
			}
		}
		
		return results_ids;
	}

	#endregion vars_for_save
	/// <summary>
	/// Sums every enchantment on param that fits the monster; onlyStringed limits the sum to
	/// localized ones. A percent value is multiplied by the monster's stat and truncated, so 0.1 on
	/// a stat of 250 adds 25; a flat 3.7 adds 3.
	/// </summary>
	public int getEnchantmentEffect(SkillData.SkillType param, MonsterData monster, bool onlyStringed = false) {
		int result = 0;
		foreach (LevelEnchantment ench in enchantments) {
			if (ench.modifiedParam == param) {
				if (ench.IsLocalized || !onlyStringed) {
					if (monsterFitEnch(ench, monster)) {
						result += ench.isPercent ? (int)(ench.val * monster.getStatBySkillType(ench.modifiedParam)) : (int)ench.val;
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Rows must be non-empty. The method leaves the last row alone when it already has an end or a
	/// teleport indicator.
	/// </summary>
	public void SetLastRowIndicators() {
		for (int i = 0; i < Rows[Rows.Count - 1].tiles.Count; i++) {
			if (Rows[Rows.Count - 1].tiles[i].EndDeclared || Rows[Rows.Count - 1].tiles[i].HasTeleportIndicator) {
				return;
			}
		}

		// Starting the way at -1 lets any door indicator with way 0 or more be chosen. The strict
		// comparison keeps the first row found on ties.
		int curIndicatorId = -1;
		int curDoorWay = -1;
	
		for (int i = 0; i < Rows.Count; i++) {
			for (int j = 0; j < Rows[i].tiles.Count; j++) {
				if (Rows[i].tiles[j].HasDoorIndicator &&
				    Rows[i].tiles[j].DoorIndicatorWay > curDoorWay) {
					curIndicatorId = Rows[i].row_id;
					curDoorWay = Rows[i].tiles[j].DoorIndicatorWay;
				}
			}
		}

		for (int i = 0; i < Rows[Rows.Count - 1].tiles.Count; i++) {
			// Only the first empty tile of the last row is changed; if it has none, the level is
			// left unchanged.
			if (Rows[Rows.Count - 1].tiles[i].tile_type == string.Empty) {
				// The tile becomes "t" plus the chosen row_id, or "end" when no door was found or
				// the row_id is 0 or less.
				Rows[Rows.Count - 1].tiles[i] = new TileData(curIndicatorId > 0 ? "t" + curIndicatorId : "end");
				break;
			}
		}
	}

	/// <summary>
	/// Cache for GetEvoMonsters, built on the first call and never cleared.
	/// </summary>
	List<int> _evoMonsters;
	/// <summary>
	/// Walks the rows up to and including the first row that holds an EndDeclared tile. Each
	/// monster tile whose shifted id is of class EVO is recorded once under its raw tile id with
	/// weight 999. The raw ids are mapped through monsterShift at the end.
	/// </summary>
	public List<int> GetEvoMonsters() {
		if (_evoMonsters == null) {
			bool earlyBreak = false;

			List<Vector2> monstersEvo = new List<Vector2>();

			foreach (RowData row in Rows) {
				foreach (TileData tile in row.tiles) {
					if (tile.HasMonster) {
						int monsterId;
						if (monsterShift.ContainsKey(tile.MonsterId)) {
							monsterId = monsterShift[tile.MonsterId];
						} else {
							monsterId = tile.MonsterId;
						}
						MonsterData md = MonsterDataHelper.GetMonsterDataById(monsterId, true);

						if (md.monster_class == MonsterData.Class.EVO) {
							// When no entry exists, Find returns a default Vector2 of (0,0), so a
							// y below 1 means the id is not recorded yet.
							Vector2 curMon = monstersEvo.Find(obj => obj.x == tile.MonsterId);
							if (md.monster_class == MonsterData.Class.EVO) {
								if (curMon.y >= 1) {
									monstersEvo.Remove(curMon);
								}
								monstersEvo.Add(new Vector2(tile.MonsterId, 999));
							} else {
								if (curMon.y < 1) {
									monstersEvo.Add(new Vector2(tile.MonsterId, 1));
								} else {
									monstersEvo.Remove(curMon);
									monstersEvo.Add(new Vector2(curMon.x, curMon.y + 1));
								}
							}
						}
					} else if (tile.EndDeclared) {
						earlyBreak = true;
					}
				}
				// The row containing the end tile is finished before the scan stops; rows after it
				// are skipped.
				if (earlyBreak) {
					break;
				}
			}

			// The comparator returns y.y minus x.y, which sorts entries by weight in descending
			// order.
			monstersEvo.Sort((x, y) => -(int)x.y + (int)y.y);
			
			List<int> result = new List<int>();
			
			for (int i = 0; i < monstersEvo.Count; i++) {
				if (monsterShift.ContainsKey((int)monstersEvo[i].x)) {
					result.Add(monsterShift[(int)monstersEvo[i].x]);
				} else {
					result.Add((int)monstersEvo[i].x);
				}
			}

			_evoMonsters = result;
		}
		
		return _evoMonsters;
	}

	/// <summary>
	/// Collects at most 4 ids. Ids whose coefficient is exactly 1 come first, in dictionary
	/// enumeration order, followed by new ids from GetMostRecentMonsters(3).
	/// </summary>
	List<int> getCanCaptureMonsters() {
		List<int> mon_ids = GetGuarantedWithByPrefix();

		List<int> easyCaptureMonsters = new List<int>();

		if (catch_chance_monster_coef.ContainsValue(1)) {
			foreach (KeyValuePair<int, float> kv in catch_chance_monster_coef) {
				if (easyCaptureMonsters.Count < 4) {
					if (kv.Value == 1) {
						easyCaptureMonsters.Add(kv.Key);
					}
				} else {
					break;
				}
			}
		}

		List<int> recentMonsters = GetMostRecentMonsters(3);
		foreach (int mon in recentMonsters) {
			if (!easyCaptureMonsters.Contains(mon) && easyCaptureMonsters.Count < 4) {
				easyCaptureMonsters.Add(mon);
			}
		}

		foreach (int guartdId in mon_ids) {
			// The comparator ranks the guaranteed id after all others, pushing it toward the end.
			// List.Sort is unstable, so the other ids may change order.
			if (easyCaptureMonsters.Contains(guartdId)) {
				easyCaptureMonsters.Sort((x, y) => x == guartdId ? 1 : (y == guartdId ? -1 : 0));
			}
		}

		return easyCaptureMonsters;
	}

	/// <summary>
	/// Filled on the first call whatever num and exclude are; later calls return the same list even
	/// when passed different arguments.
	/// </summary>
	private List<int> _mostRecentMonsters;
	/// <summary>
	/// Counts repeatable monster tiles per raw id up to and including the end row. It skips walls,
	/// summoned monsters, excluded shifted ids and ids with a coefficient of 0 or less, then
	/// returns the num most frequent ids after shifting. For example, tiles 5, 5, 5 and 8 with num
	/// 3 give [5, 8].
	/// </summary>
	List<int> GetMostRecentMonsters(int num, List<int> exclude = null) {
		if (exclude == null) {
			exclude = new List<int>();
		}
		if (_mostRecentMonsters == null) {
			bool earlyBreak = false;
			
			List<Vector2> monstersEvo = new List<Vector2>();
			List<Vector2> monstersCatch = new List<Vector2>();
			
			foreach (RowData row in Rows) {
				foreach (TileData tile in row.tiles) {
					if (tile.HasMonster && !tile.OneTimeMonster) {
						int monsterId;
						if (monsterShift.ContainsKey(tile.MonsterId)) {
							monsterId = monsterShift[tile.MonsterId];
						} else {
							monsterId = tile.MonsterId;
						}
						MonsterData md = MonsterDataHelper.GetMonsterDataById(monsterId, true);
						
						if (!md.IsWall && !md.IsSummoned && !exclude.Contains(monsterId)) {
							if (!catch_chance_monster_coef.ContainsKey(monsterId) || catch_chance_monster_coef[monsterId] > 0) {
								Vector2 curMon = monstersEvo.Find(obj => obj.x == tile.MonsterId);
								if (curMon.y < 1) {
									monstersEvo.Add(new Vector2(tile.MonsterId, 1));
								} else {
									monstersEvo.Remove(curMon);
									monstersEvo.Add(new Vector2(curMon.x, curMon.y + 1));
								}
							}
						}
					} else if (tile.EndDeclared) {
						earlyBreak = true;
					}
				}
				if (earlyBreak) {
					break;
				}
			}

			monstersEvo.Sort((x, y) => -(int)x.y + (int)y.y);
			monstersCatch.Sort((x, y) => -(int)x.y + (int)y.y);
			
			// monstersCatch receives no entries above, so catchMonItr is min(num,
			// monstersEvo.Count) and every pick comes from monstersEvo.
			int catchMonItr = Mathf.Min(num - monstersCatch.Count, monstersEvo.Count);
			
			List<int> result = new List<int>();
			
			for (int i = 0; i < num && i < monstersEvo.Count + monstersCatch.Count; i++) {
				if (i >= catchMonItr) {
					result.Add((int)monstersCatch[i - catchMonItr].x);
				} else {
					if (monsterShift.ContainsKey((int)monstersEvo[i].x)) {
						result.Add(monsterShift[(int)monstersEvo[i].x]);
					} else {
						result.Add((int)monstersEvo[i].x);
					}
				}
			}
			
			_mostRecentMonsters = result;
		}
		
		return _mostRecentMonsters;
	}

	/// <summary>
	/// Counts chest tiles from the given row onward, including the row where an end or teleport
	/// tile appears. Setting i to Rows.Count ends the outer loop after that row.
	/// </summary>
	public int CountChestsFromPoint(int row) {
		int result = 0;
		bool earlyBreak = false;
		for (int i = row; i < Rows.Count; i++) {
			for (int j = 0; j < Rows[i].tiles.Count; j++) {
				if (Rows[i].tiles[j].HasChest) {
					result++;
				}
				if (Rows[i].tiles[j].EndDeclared || 
				    Rows[i].tiles[j].HasTeleportIndicator) {
					earlyBreak = true;
				}
			}
			if (earlyBreak) {
				i = Rows.Count;
			}
		}
		return result;
	} 

	private List<int> _allLevelMonsters;
	/// <summary>
	/// Collects distinct ids from repeatable monster tiles across all rows, without stopping at an
	/// end tile. It reads monsterRandomization, so the first call fixes the result for whatever
	/// currentHardType was set then.
	/// </summary>
	public List<int> GetAllLevelMonstersExcludeFT() {
		if (_allLevelMonsters != null) {
			return _allLevelMonsters;
		}
		_allLevelMonsters = new List<int>();
		for (int i = 0; i < Rows.Count; i++) {
			for (int j = 0; j < Rows[i].tiles.Count; j++) {
				if (Rows[i].tiles[j].HasMonster && !Rows[i].tiles[j].OneTimeMonster) {
					int curMonster = Rows[i].tiles[j].MonsterId;

					// A shift applies only when randomization has no entry or fewer than 2
					// options. For example, 10 shifted to 12 with options [12] gives 12, while
					// options [12, 13] take the next branch and add both.
					if (monsterShift.ContainsKey(curMonster) && (!monsterRandomization.ContainsKey(curMonster) || monsterRandomization[curMonster].Count < 2)) {
						if (!_allLevelMonsters.Contains(monsterShift[curMonster])) {
							_allLevelMonsters.Add(monsterShift[curMonster]);
						}
					} else if (monsterRandomization.ContainsKey(curMonster)) {

						foreach (int mon in monsterRandomization[curMonster]) {
							if (!_allLevelMonsters.Contains(mon)) {
								_allLevelMonsters.Add(mon);
							}
						}
					} else if (!_allLevelMonsters.Contains(curMonster)) {
						_allLevelMonsters.Add(curMonster);
					}
				}
			}
		}
		return _allLevelMonsters;
	}

	public int CountMonstersFromPoint(int row) {
		int result = 0;
		bool earlyBreak = false;
		for (int i = row; i < Rows.Count; i++) {
			for (int j = 0; j < Rows[i].tiles.Count; j++) {
				// A tile holding both a monster and a boss is counted once.
				if (Rows[i].tiles[j].HasMonster ||
				    Rows[i].tiles[j].HasBoss) {
					result++;
				}
				if (Rows[i].tiles[j].EndDeclared || 
				    Rows[i].tiles[j].HasTeleportIndicator) {
					earlyBreak = true;
				}
			}
			if (earlyBreak) {
				i = Rows.Count;
			}
		}
		return result;
	}
	/// <summary>
	/// Counts rows from the given row up to and including the first row that holds an end or
	/// teleport tile. Starting at row 3 with the end on row 5 gives 3.
	/// </summary>
	public int CountLengthFromPoint(int row) {
		int result = 0;
		bool earlyBreak = false;
		for (int i = row; i < Rows.Count; i++) {
			result++;
			for (int j = 0; j < Rows[i].tiles.Count; j++) {
				if (Rows[i].tiles[j].EndDeclared ||
				    Rows[i].tiles[j].HasTeleportIndicator) {
					earlyBreak = true;
					break;
				}
			}
			if (earlyBreak) {
				i = Rows.Count;
			}
		}
		return result;
	}

	public static HardType GetHardTypeByString (string hard)
	{
		// Matching ignores case, and any unknown text, including "none", maps to NORMAL. A null
		// string throws on ToLower.
		switch (hard.ToLower())
		{
		case "normal":
			return HardType.NORMAL;
		case "heroic":
			return HardType.HEROIC;
		case "champion":
			return HardType.CHAMPION;
		case "emperor":
			return HardType.EMPEROR;
		case "god":
			return HardType.GOD;
		default:
			return HardType.NORMAL;
		}
	}
	/// <summary>
	/// Inverse of GetHardTypeByString for NORMAL through GOD; NONE yields an empty string, which
	/// maps back to NORMAL.
	/// </summary>
	public static string GetStringByHardType (HardType hard_rype)
	{
		string retValue = string.Empty;
		switch (hard_rype)
		{
			case HardType.NORMAL:
				retValue = "normal";
				break;
			case HardType.HEROIC:
				retValue = "heroic";
				break;
			case HardType.CHAMPION:
				retValue = "champion";
				break;
			case HardType.EMPEROR:
				retValue = "emperor";
				break;
			case HardType.GOD:
				retValue = "god";
				break;
			
		}
		return retValue;
	}

	/// <summary>
	/// Maps NORMAL through GOD to localization keys 1 to 5 in enum order; NONE returns an empty
	/// string.
	/// </summary>
	public static string getHardTypeNameByType (HardType curHard)
	{
		string retVal = string.Empty;
		switch (curHard)
		{
		case HardType.NORMAL:
			retVal = Localization.instance.Get("#stage_difficulty_1");
			break;
		case HardType.HEROIC:
			retVal = Localization.instance.Get("#stage_difficulty_2");
			break;
		case HardType.CHAMPION:
			retVal = Localization.instance.Get("#stage_difficulty_3");
			break;
		case HardType.EMPEROR:
			retVal = Localization.instance.Get("#stage_difficulty_4");
			break;
		case HardType.GOD:
			retVal = Localization.instance.Get("#stage_difficulty_5");
			break;
		}
		return retVal;
	}

	/// <summary>
	/// Healers fit only localized enchantments. An ENEMIES or FIRENDS enchantment then needs the
	/// matching owner, so ENEMIES on a PLAYER-owned monster returns false before the target test is
	/// reached.
	/// </summary>
	public static bool monsterFitEnch(LevelEnchantment ench, MonsterData mon) {

		if (mon.IsHealer() && !ench.IsLocalized) {
			return false;
		}
		if (ench.type != LevelEnchantment.EnchantmentType.ALL) {
			if (!(ench.type == LevelEnchantment.EnchantmentType.ENEMIES && mon.Owner == MonsterData.OwnerType.ENEMY) &&
			    !(ench.type == LevelEnchantment.EnchantmentType.FIRENDS && mon.Owner == MonsterData.OwnerType.PLAYER)) {
				return false;
			}
		}

		//Если условие для всех мобов, возвращаем true
		return (ench.target == LevelEnchantment.EnchantmentTarget.ALL || 
			//Сравниваем класс или тип... зависит энча
			(ench.target == LevelEnchantment.EnchantmentTarget.CLASSED && ench.targetClass == mon.monster_class) ||
		        (ench.target == LevelEnchantment.EnchantmentTarget.RARITY && ench.targetRarity == mon.rarity) ||
			(ench.target == LevelEnchantment.EnchantmentTarget.TYPED && ench.targetRace == mon.race));
	}
}
