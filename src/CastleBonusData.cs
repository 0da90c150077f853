/*
 * Holds the castle subset of the booster bonus fields and converts both ways with
 * BoosterBonusData. The implicit conversion from BoosterBonusData and ToBoosterBonusData copy the
 * numbers and pass every list and dictionary by reference, so the two objects share those
 * collections and a change through one shows in the other. BoosterBonusData fields outside this
 * list are not carried across a round trip. A fresh CastleBonusData has null in every collection
 * field until one is assigned.
 */
using System.Collections.Generic;

/// <summary>
/// The castle part of the booster bonuses, as CastleBonusSaveData stores it.
/// </summary>
public class CastleBonusData
{
	/// <summary>
	/// Each PvP stat (attack, defence, HP) has one value for all monsters plus dictionaries keyed
	/// by MonsterData.Class and MonsterData.Race.
	/// </summary>
	public float attackPvpAttackAllBonus;
	public Dictionary<MonsterData.Class, float> attackPvpAttackClassBonus;
	public Dictionary<MonsterData.Race, float> attackPvpAttackRaceBonus;
	public float attackPvpDeffAllBonus;
	public Dictionary<MonsterData.Class, float> attackPvpDeffClassBonus;
	public Dictionary<MonsterData.Race, float> attackPvpDeffRaceBonus;
	public float attackPvpHPAllBonus;
	public Dictionary<MonsterData.Class, float> attackPvpHPClassBonus;
	public Dictionary<MonsterData.Race, float> attackPvpHPRaceBonus;
	/// <summary>
	/// Evolve and fuse bonuses follow the same split into a per-Class dictionary, a per-Race
	/// dictionary and one value for all, though the field order varies.
	/// </summary>
	public Dictionary<MonsterData.Class, float> evolveDiscountByClass;
	public Dictionary<MonsterData.Race, float> evolveDiscountByRace;
	public float evolveDiscountForAll;
	public Dictionary<MonsterData.Class, float> evolveMegaEvolveBonusByClass;
	public Dictionary<MonsterData.Race, float> evolveMegaEvolveBonusByRace;
	public float evolveMegaEvolveBonusForAll;
	/// <summary>
	/// The only list field; both conversions share it rather than copying it.
	/// </summary>
	public List<int> evolveUnlockedGrads;
	public Dictionary<MonsterData.Class,float> fuseDiscountBonusByClass;
	public Dictionary<MonsterData.Race,float> fuseDiscountBonusByRace;
	public float fuseDiscountBonusForAll;
	public Dictionary<MonsterData.Class, float> fuseMegaFuseBonusByClass;
	public Dictionary<MonsterData.Race, float> fuseMegaFuseBonusByRace;
	public float fuseMegaFuseBonusForAll;
	public Dictionary<MonsterData.Class, float> fuseMoreXpByClass;
	public Dictionary<MonsterData.Race, float> fuseMoreXpByRace;
	public float fuseMoreXpForAll;
	/// <summary>
	/// Item bonuses are keyed by string, rune power by ItemData.ParameterType.
	/// </summary>
	public Dictionary<string,float> itemsPower;
	public Dictionary<string,float> itemsPriceDiscout;
	public Dictionary<ItemData.ParameterType, float> runePower;
	/// <summary>
	/// The summon fields are keyed by int, apart from summonEssenseMultiply, which is keyed by
	/// ResourceType; summonLockRankUp is the only one holding int values.
	/// </summary>
	public Dictionary<int, float> summonElitechanceModific;
	public Dictionary<ResourceType, float> summonEssenseMultiply;
	public Dictionary<int, int> summonLockRankUp;
	public Dictionary<int, float> summonRefreshPrice;

	/// <summary>
	/// The castle part of the live booster bonuses; the collections are shared, not copied.
	/// </summary>
	public static implicit operator CastleBonusData(BoosterBonusData value)
	{
		// A null bonus set converts to null instead of throwing, so the implicit conversion can be
		// applied to a missing value.
		if (value == null)
			return null;
		// Assigned collections are the same instances as in value, so editing, for example,
		// itemsPower here also edits the booster data's dictionary.
		return new CastleBonusData
		{
			attackPvpAttackAllBonus = value.attackPvpAttackAllBonus,
			attackPvpAttackClassBonus = value.attackPvpAttackClassBonus,
			attackPvpAttackRaceBonus = value.attackPvpAttackRaceBonus,
			attackPvpDeffAllBonus = value.attackPvpDeffAllBonus,
			attackPvpDeffClassBonus = value.attackPvpDeffClassBonus,
			attackPvpDeffRaceBonus = value.attackPvpDeffRaceBonus,
			attackPvpHPAllBonus = value.attackPvpHPAllBonus,
			attackPvpHPClassBonus = value.attackPvpHPClassBonus,
			attackPvpHPRaceBonus = value.attackPvpHPRaceBonus,
			evolveDiscountByClass = value.evolveDiscountByClass,
			evolveDiscountByRace = value.evolveDiscountByRace,
			evolveDiscountForAll = value.evolveDiscountForAll,
			evolveMegaEvolveBonusByClass = value.evolveMegaEvolveBonusByClass,
			evolveMegaEvolveBonusByRace = value.evolveMegaEvolveBonusByRace,
			evolveMegaEvolveBonusForAll = value.evolveMegaEvolveBonusForAll,
			evolveUnlockedGrads = value.evolveUnlockedGrads,
			fuseDiscountBonusByClass = value.fuseDiscountBonusByClass,
			fuseDiscountBonusByRace = value.fuseDiscountBonusByRace,
			fuseDiscountBonusForAll = value.fuseDiscountBonusForAll,
			fuseMegaFuseBonusByClass = value.fuseMegaFuseBonusByClass,
			fuseMegaFuseBonusByRace = value.fuseMegaFuseBonusByRace,
			fuseMegaFuseBonusForAll = value.fuseMegaFuseBonusForAll,
			fuseMoreXpByClass = value.fuseMoreXpByClass,
			fuseMoreXpByRace = value.fuseMoreXpByRace,
			fuseMoreXpForAll = value.fuseMoreXpForAll,
			itemsPower = value.itemsPower,
			itemsPriceDiscout = value.itemsPriceDiscout,
			runePower = value.runePower,
			summonElitechanceModific = value.summonElitechanceModific,
			summonEssenseMultiply = value.summonEssenseMultiply,
			summonLockRankUp = value.summonLockRankUp,
			summonRefreshPrice = value.summonRefreshPrice,
		};
	}

	/// <summary>
	/// Booster bonuses with this castle part and the defaults for the rest.
	/// </summary>
	public BoosterBonusData ToBoosterBonusData()
	{
		// Collections go back by reference and null fields stay null; BoosterBonusData fields this
		// class lacks keep whatever the new object starts with.
		return new BoosterBonusData
		{
			attackPvpAttackAllBonus = attackPvpAttackAllBonus,
			attackPvpAttackClassBonus = attackPvpAttackClassBonus,
			attackPvpAttackRaceBonus = attackPvpAttackRaceBonus,
			attackPvpDeffAllBonus = attackPvpDeffAllBonus,
			attackPvpDeffClassBonus = attackPvpDeffClassBonus,
			attackPvpDeffRaceBonus = attackPvpDeffRaceBonus,
			attackPvpHPAllBonus = attackPvpHPAllBonus,
			attackPvpHPClassBonus = attackPvpHPClassBonus,
			attackPvpHPRaceBonus = attackPvpHPRaceBonus,
			evolveDiscountByClass = evolveDiscountByClass,
			evolveDiscountByRace = evolveDiscountByRace,
			evolveDiscountForAll = evolveDiscountForAll,
			evolveMegaEvolveBonusByClass = evolveMegaEvolveBonusByClass,
			evolveMegaEvolveBonusByRace = evolveMegaEvolveBonusByRace,
			evolveMegaEvolveBonusForAll = evolveMegaEvolveBonusForAll,
			evolveUnlockedGrads = evolveUnlockedGrads,
			fuseDiscountBonusByClass = fuseDiscountBonusByClass,
			fuseDiscountBonusByRace = fuseDiscountBonusByRace,
			fuseDiscountBonusForAll = fuseDiscountBonusForAll,
			fuseMegaFuseBonusByClass = fuseMegaFuseBonusByClass,
			fuseMegaFuseBonusByRace = fuseMegaFuseBonusByRace,
			fuseMegaFuseBonusForAll = fuseMegaFuseBonusForAll,
			fuseMoreXpByClass = fuseMoreXpByClass,
			fuseMoreXpByRace = fuseMoreXpByRace,
			fuseMoreXpForAll = fuseMoreXpForAll,
			itemsPower = itemsPower,
			itemsPriceDiscout = itemsPriceDiscout,
			runePower = runePower,
			summonElitechanceModific = summonElitechanceModific,
			summonEssenseMultiply = summonEssenseMultiply,
			summonLockRankUp = summonLockRankUp,
			summonRefreshPrice = summonRefreshPrice,
		};
	}
}
