using System;
using System.Collections.Generic;

/// <summary>
/// The contracts (bronze, silver, gold challenges) of the chosen level: whether the current army can
/// fulfil them, their rewards at the level's end and the record of completed ones.
/// </summary>
public class ContractHandler
{
	public enum ContractTypes { NONE, FINISH_WITHOUT, FINISH_ONLY_WITH, FINISH_WITH_COUNTED }

	/// <summary>
	/// A contract as the level config stores it.
	/// </summary>
	[Serializable]
	public class ContractSaveVO
	{
		public ContractTypes type;
		public string val = string.Empty;
		public int counter;
		public bool isNumberIndicated;
		public LevelReward.RewardType reward;
		public string rewardName = string.Empty;
		public int rewardQty;
	}

	/// <summary>
	/// A contract of the chosen level: finish without (only with, with a number of) monsters that
	/// fit val: a class, race or rarity (by name or number of stars).
	/// </summary>
	public class ContractVO
	{
		public ContractTypes type;
		public string val = string.Empty;
		public int counter;
		public int intVal;
		public bool isNumberIndicated;
		public LevelReward.RewardType reward;
		public string rewardName = string.Empty;
		public int rewardQty;
		public bool isPossible;
		public bool isFinishedBefore;
		public ContractDescription.ContractDificulty difficulty;
		public ContractDescription description;
		public ContractDescription TeamPanelDescription;

		public ContractSaveVO saveData
		{
			get
			{
				return new ContractSaveVO { type = type, val = val, counter = counter, isNumberIndicated = isNumberIndicated, reward = reward, rewardName = rewardName, rewardQty = rewardQty };
			}
		}

		public static ContractVO FromSave(ContractSaveVO save)
		{
			return new ContractVO { type = save.type, val = save.val, counter = save.counter, isNumberIndicated = save.isNumberIndicated, reward = save.reward, rewardName = save.rewardName, rewardQty = save.rewardQty };
		}

		public bool MonsterFitContract(MonsterData mon)
		{
			if (mon == null) return false;
			int number;
			if (int.TryParse(val, out number))
				return (int)mon.rarity == number;
			string v = val.Trim().ToUpper();
			return mon.monster_class.ToString().ToUpper() == v || mon.race.ToString().ToUpper() == v || mon.rarity.ToString().ToUpper() == v;
		}

		/// <summary>
		/// Counts the fitting monsters of the army (intVal) and tells whether the contract can be
		/// fulfilled with it. The warlord may be in any army.
		/// </summary>
		public void Recount(List<MonsterData> army)
		{
			List<MonsterData> fitting = army.FindAll(MonsterFitContract);
			intVal = fitting.Count;
			switch (type)
			{
				case ContractTypes.FINISH_WITHOUT:
					isPossible = fitting.Count == 0;
					break;
				case ContractTypes.FINISH_ONLY_WITH:
					isPossible = army.TrueForAll(m => MonsterFitContract(m) || m.real_id == UserDataStorage.WarlordRealId)
						&& (!isNumberIndicated || fitting.Count >= counter);
					break;
				case ContractTypes.FINISH_WITH_COUNTED:
					isPossible = fitting.Count >= (isNumberIndicated ? counter : 1);
					break;
				default:
					isPossible = true;
					break;
			}
		}
	}

	static ContractHandler _instance;
	public static ContractHandler instance { get { return _instance ?? (_instance = new ContractHandler()); } }

	private List<ContractVO> contracts = new List<ContractVO>();
	private MapLevelDataObscured level;
	public List<LevelReward> rewards = new List<LevelReward>();

	/// <summary>
	/// Rarity names are localized by their lower-case name; other values are kept.
	/// </summary>
	public static string formatRarity(string val)
	{
		return val.Trim().ToLower();
	}

	bool FinishedBefore(ContractVO contract)
	{
		return UserDataStorage.completedContracts.Exists(c => c.completed && c.difficulty == (int)contract.difficulty && c.level == level.level_id
			&& c.location == level.location_id && c.sector == level.sector_id && c.sectorType == (string)level.sector_type && c.locationType == (string)level.type);
	}

	List<ContractVO> Load(LevelInfoData info)
	{
		level = info.mapLevel;
		contracts = new List<ContractVO>();
		if (info.contracts == null) return contracts;
		for (int i = 0; i < info.contracts.Length; i++)
		{
			ContractVO contract = ContractVO.FromSave(info.contracts[i]);
			contract.difficulty = (ContractDescription.ContractDificulty)((int)ContractDescription.ContractDificulty.BRONSE + i);
			contract.isFinishedBefore = FinishedBefore(contract);
			contract.Recount(UserDataStorage.GetCurrentArmy());
			contracts.Add(contract);
		}
		return contracts;
	}

	/// <summary>
	/// Shows the level's contracts in the choose level window, one row per difficulty.
	/// </summary>
	public void initLevelContracts(LevelInfoData info)
	{
		Load(info);
		ChooseLevelWindow window = WindowScriptCore<ChooseLevelWindow>.instance;
		foreach (ContractDescription.ContractDificulty d in new[] { ContractDescription.ContractDificulty.BRONSE, ContractDescription.ContractDificulty.SILVER, ContractDescription.ContractDificulty.GOLD })
		{
			ContractDescription row = window.GetDescriptionByDifficulty(d);
			ContractVO contract = contracts.Find(c => c.difficulty == d);
			if (row == null) continue;
			if (contract == null) { row.InitEmptyContract(); continue; }
			contract.description = row;
			row.InitContract(contract, d, level);
		}
	}

	/// <summary>
	/// A trial has one contract: the first of its level.
	/// </summary>
	public ContractVO initTrialContracts(LevelInfoData info)
	{
		Load(info);
		return contracts.Count > 0 ? contracts[0] : null;
	}

	public void RemuveContracts()
	{
		contracts = new List<ContractVO>();
	}

	public void RecetRewards()
	{
		rewards = new List<LevelReward>();
	}

	/// <summary>
	/// Battle and army events: armyModified recounts the contracts; levelEnd rewards and records every fulfilled contract not fulfilled before.
	/// </summary>
	public void GetSignal(string signal, string param = "")
	{
		switch (signal)
		{
			case "armyModified":
				foreach (ContractVO contract in contracts)
				{
					contract.Recount(UserDataStorage.GetCurrentArmy());
					if (contract.TeamPanelDescription != null)
						contract.TeamPanelDescription.InitTeamPanelContract(contract, contract.difficulty);
				}
				break;
			case "levelEnd":
				foreach (ContractVO contract in contracts)
				{
					if (!contract.isPossible || contract.isFinishedBefore) continue;
					rewards.Add(new LevelReward(contract.rewardQty, contract.rewardName));
					contract.isFinishedBefore = true;
					UserDataStorage.completedContracts.Add(new CompletedContract
					{
						completed = true, difficulty = (int)contract.difficulty, level = level.level_id, location = level.location_id,
						sector = level.sector_id, sectorType = level.sector_type, locationType = level.type
					});
				}
				break;
		}
		ShowTweenIndicator();
	}

	/// <summary>
	/// The battle window shows one indicator per contract that can still be fulfilled.
	/// </summary>
	public void ShowTweenIndicator()
	{
		if (!WindowScriptCore<BattlefieldWindow>.IsInstantiatedAndShown()) return;
		List<ContractIndicator> indicators = WindowScriptCore<BattlefieldWindow>.instance.contractIndicators;
		for (int i = 0; i < indicators.Count; i++)
			indicators[i].initContract(i < contracts.Count && contracts[i].isPossible ? contracts[i].type : ContractTypes.NONE);
	}

	/// <summary>
	/// The contracts' state for a camp save, as SetContractsOnLevel reads it back.
	/// </summary>
	public static ContractSave GetContractsSave()
	{
		return new ContractSave { contracts = instance.contracts.ConvertAll(c => new ContractSaveData
		{
			type = c.type, val = c.val, counter = c.counter, intVal = c.intVal, isFinishedBefore = c.isFinishedBefore,
			isPossible = c.isPossible, isNumberIndicated = c.isNumberIndicated, difficulty = c.difficulty
		}).ToArray() };
	}

	/// <summary>
	/// Restores the contracts' state from a camp save.
	/// </summary>
	public static void SetContractsOnLevel(ContractSave save)
	{
		if (save == null || save.contracts == null) return;
		instance.contracts = new List<ContractVO>();
		foreach (ContractSaveData data in save.contracts)
			instance.contracts.Add(new ContractVO
			{
				type = data.type, val = data.val, counter = data.counter, intVal = data.intVal, isFinishedBefore = data.isFinishedBefore,
				isPossible = data.isPossible, isNumberIndicated = data.isNumberIndicated, difficulty = data.difficulty
			});
	}
}

/// <summary>
/// A contract the player fulfilled: the level and difficulty.
/// </summary>
public class CompletedContract
{
	public bool completed;
	public int difficulty;
	public int level;
	public int location;
	public int sector;
	public string sectorType;
	public string locationType;
}
