global using CastleBuildingType = CastleBuildinsData.buildingType;
using System;
using System.Collections.Generic;

/// <summary>
/// One level of a castle building (one config row): what it costs and takes to build, which
/// building and rank unlock it, and the research places with the boosts they unlock.
/// </summary>
public class CastleBuildinsData
{
	/// <summary>
	/// towerCastle is the main tower (MAIN) under the name the building cards use.
	/// </summary>
	public enum buildingType { NONE, MAIN, RESOURCE, SKILL, towerCastle = MAIN }
	public enum buildingSubType { NONE, GEMS_TOWER, EVOLUTION_TOWER, MAIN_TOWER }

	public int id;
	public int level;
	public buildingType type;
	public buildingSubType subType;
	public int subTypeId;
	public string sprite = string.Empty;
	public int upgradeTime;
	public List<LevelReward> upgradeCost = new List<LevelReward>();
	public int unlockUpgradeBuilding;
	public int unlockUpgradeRank;
	public List<int> researchPlace = new List<int>();
	public List<int> researchUnlock = new List<int>();
	public List<LevelReward> researchCost = new List<LevelReward>();
	public List<int> researchTime = new List<int>();
}

/// <summary>
/// The player's progress on one castle building level: upgrade end, last resource collection and
/// its research places. Kept as is in the profile.
/// </summary>
[Serializable]
public class CastleProgress
{
	/// <summary>
	/// Research places of a building: when each research ends and whether it is applied.
	/// </summary>
	[Serializable]
	public class CastleResearchProgress
	{
		public DateTime[] researchEnd { get; set; }
		public bool[] isResearched { get; set; }

		public CastleResearchProgress()
		{
			researchEnd = new DateTime[0];
			isResearched = new bool[0];
		}

		public void Resize(int count)
		{
			DateTime[] ends = researchEnd;
			bool[] done = isResearched;
			Array.Resize(ref ends, count);
			Array.Resize(ref done, count);
			researchEnd = ends;
			isResearched = done;
		}

		public void SetResearchEndByIndex(int index, DateTime end) { researchEnd[index] = end; }
		public void SetResearchStateByIndex(int index, bool researched) { isResearched[index] = researched; }

		/// <summary>
		/// True when a started research has ended but is not applied yet.
		/// </summary>
		public bool HaveResearchToApply()
		{
			for (int i = 0; i < researchEnd.Length; i++)
				if (!isResearched[i] && researchEnd[i].Ticks != 0 && researchEnd[i] <= UserDataStorage.serverNowTime)
					return true;
			return false;
		}

		public void AddResearchItemsToListner()
		{
			for (int i = 0; i < researchEnd.Length; i++)
				if (!isResearched[i] && researchEnd[i].Ticks != 0)
					TowersListner.addNewResearch(researchEnd[i]);
		}
	}

	public int subTypeId { get; set; }
	public int CastleId { get; set; }
	public int TowerLevel { get; set; }
	public DateTime upgradeEnd { get; set; }
	public DateTime resourceCollected { get; set; }
	public bool isUpgraded { get; set; }
	public CastleResearchProgress ResearchProgress { get; set; }

	public CastleProgress()
	{
		ResearchProgress = new CastleResearchProgress();
	}

	public CastleProgress(int _subTypeId, int castleId, int towerLevel, int researchCount) : this()
	{
		subTypeId = _subTypeId;
		CastleId = castleId;
		TowerLevel = towerLevel;
		ResearchProgress.Resize(researchCount);
	}

	public int ResearchCount { get { return ResearchProgress.researchEnd.Length; } }

	/// <summary>
	/// Fits the research places to a changed config count, keeping the existing ones.
	/// </summary>
	public void changeProgress(int researchCount)
	{
		ResearchProgress.Resize(researchCount);
	}
}

/// <summary>
/// The guild castle research the player started: which building and when; and the researches
/// done, one entry of its building type each (a building's research level is its count).
/// </summary>
[Serializable]
public class GuildCastleResearchSaveData
{
	public GuildCastleData.guildBuildingType ResearchType { get; set; }
	public DateTime ResearchStart { get; set; }
	public List<GuildCastleData.guildBuildingType> Researched { get; set; }

	public static implicit operator GuildCastleResearchSaveDataObscured(GuildCastleResearchSaveData value)
	{
		if (value == null) return null;
		return new GuildCastleResearchSaveDataObscured { ResearchType = value.ResearchType, ResearchStart = value.ResearchStart, Researched = value.Researched ?? new List<GuildCastleData.guildBuildingType>() };
	}
}

public class GuildCastleResearchSaveDataObscured
{
	public GuildCastleData.guildBuildingType ResearchType { get; set; }
	public DateTime ResearchStart { get; set; }
	public List<GuildCastleData.guildBuildingType> Researched { get; set; }

	public GuildCastleResearchSaveDataObscured()
	{
		ResearchType = GuildCastleData.guildBuildingType.NONE;
		Researched = new List<GuildCastleData.guildBuildingType>();
	}

	public static implicit operator GuildCastleResearchSaveData(GuildCastleResearchSaveDataObscured value)
	{
		if (value == null) return null;
		return new GuildCastleResearchSaveData { ResearchType = value.ResearchType, ResearchStart = value.ResearchStart, Researched = value.Researched };
	}
}
