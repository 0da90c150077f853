/*
 * Turns one row of booster table data into a booster, then writes its effect into the shared bonus
 * stores on UserDataStorage and builds the localized text that describes it. The constructor walks
 * the row's columns: "boost_type" picks currentType, and "parameter" is split into whichever typed
 * list that type uses, so the type column has to come before the parameter column in the row. The
 * Apply methods turn the percentage in boostCount into a multiplier, fraction or raw amount and
 * hand it to one of four static stores: boosterBonuses, TimeBoosterBonuses, BossRaidBoosterBonuses
 * or EnemyRaidBoosterBonuses. For the time store, each Time or All method has an End partner that
 * puts the value back to neutral. GetParamDescrByType, GetValueDescription and
 * GetShortValueDescription read the same lists and boostCount to fill localization templates.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Класс - информация о конкретном бустере
/// </summary>
[Serializable]
public class BoostersData {

	/// <summary>
	/// Members are numbered by position, so adding a member in the middle changes the integer value
	/// of each member after it. None sits partway down the list and is what GetBoosterTypeByString
	/// returns for any string it does not know. MaxBoostType is last, and no string maps to it.
	/// </summary>
	public enum BoosterType
	{
	    EvolveUnlock,
		EvolvePrice,
		MegaevolveBonus,
		FusePrice,
		FuseXp,
		MegafuseBonus,
		PvpDefenceAtk,
		PvpDefenceDef,
		PvpDefenceHp,
		PvpAttackAtk,
		PvpAttackDef,
		PvpAttackHp,
		SummonOffer,
		SummonLotUpgrade,
		RefreshPrice,
		SummonElite,
		ItemPrice,
		ItemPower,
		RunesPower,
		ResourceMining,
		None,
		LevelPlayerExperience,
		LevelMonsterExperience,
		LevelGold,
		AllAttackAtk,
		AllAttackDef,
		AllAttackHp,
		AllAttackReg,
		AllAttackSp,
		PvpShield,
		EnergyRegen,
		RageRegen,
		EnergyMaxValue,
		SellPrice,
		BackPackSize,
		DropChance,
		CaptureChance,
		MaxBoostType,
	}
	//id of boost
	public int boosterId;
	//boost type
	public BoosterType currentType;
	//Value of boost
	public float boostCount;
	//Time of using of boost
	public int workTime;
	//Parameters for boosts type of monsters
	public List<MonsterData.Class> paramClass;
	/// <summary>
	/// Race filters, filled by SetParameters only for the types accepted by
	/// IsTypeWithClassRaceParams. If a token matches a race, it goes here and not into paramClass.
	/// </summary>
	public List<MonsterData.Race> paramRace;
	/// <summary>
	/// Resource types for SummonOffer boosters, one entry per parameter token and with no
	/// filtering.
	/// </summary>
	public List<ResourceType> paramEssenseType;
	/// <summary>
	/// Rune parameter types for RunesPower boosters, read by ItemRuneApply, GetRuneDescrStr and the
	/// value descriptions.
	/// </summary>
	public List<ItemData.ParameterType> paramRunes;
	/// <summary>
	/// Holds the raw "sprite" cell text, or "no attribute" when that cell is null.
	/// </summary>
	public string boosterSprite;
	public bool IsHybrid;
	/// <summary>
	/// Item name ids for ItemPower, ItemPrice and ResourceMining boosters, kept exactly as written
	/// in the row once spaces are removed.
	/// </summary>
	public List<string> paramSpecial;
	/// <summary>
	/// Summon lot numbers for SummonLotUpgrade, RefreshPrice and SummonElite, with duplicates
	/// dropped.
	/// </summary>
	public List<int> paramInt;


	// словарь свойств
	private static Dictionary<string, int> VariablesDictionaryByParamiters;
	private static Dictionary<string, int> variablesDictionaryForChlassParamiterBoosters;
	
	/// <summary>
	/// BoostersData Constructor - creates booster with parametrs from datarow
	/// </summary>
	/// <param name="row"></param>
	public BoostersData(MyDataRow row) {
	    // Columns and ItemArray are matched by index, so cell i belongs to column i.
	    for (int i = 0; i < row.Columns.Length; i++) {
			string columnName = row.Columns[i];
			// A null cell becomes the text "no attribute". That text does not parse as a number,
			// and as a type it maps to None.
			string currentValue = row.ItemArray[i] != null ? row.ItemArray[i].ToString() : "no attribute";
			int valueInt = 0;
			// When int.TryParse fails it sets valueInt to 0, so the numeric columns fall back to 0
			// on text that is not a plain integer.
			int.TryParse(currentValue, out valueInt);
		    // Column names are matched exactly, and any column not listed below is ignored.
		    switch (columnName) {
		        case "id":
		            boosterId = valueInt;
		            break;
		        case "boost_type":
					// Must run before the "parameter" column is read, because SetParameters uses
					// currentType to choose a list. If the parameter column came first,
					// currentType would still be its default, EvolveUnlock, which fills no list.
					currentType = GetBoosterTypeByString(currentValue);
		            break;
				case "parameter":
					// All six parameter lists are created only here, so a row with no "parameter"
					// column leaves them null when the Apply and description methods read them.
					SetParameters(currentValue);
		            break;
		        case "boost_count":
			        // Accepts a plain percentage written with or without a trailing "%": both "25"
			        // and "25%" give 25. A decimal such as "2.5" fails the integer parse and gives
			        // 0.
			        int restult = 0;
			        if (!currentValue.Contains("%"))
			        {
				        restult = valueInt;
							
			        }
			        else
			        {
				        // Removes every "%" before parsing. If the text is still not an integer,
				        // restult stays 0.
				        int.TryParse(currentValue.Replace("%", string.Empty), out restult);
			        }
			        // boostCount is a float, but the only values stored here are whole numbers.
			        boostCount = restult;
		            break;
				case "sprite":
		            boosterSprite = currentValue;
		            break;
				case "time":
		            workTime = valueInt;
		            break;
		    }
	    }
	}

	/// <summary>
	/// Matches the exact lower-case snake_case text, with case and spacing counted. Anything else,
	/// such as "Evolve_Price" or an empty cell, returns None.
	/// </summary>
	private BoosterType GetBoosterTypeByString(string type)
	{
		switch (type)
		{
			case "evolve_unlock":
				return BoosterType.EvolveUnlock;
			case "evolve_price":
		        return BoosterType.EvolvePrice;
		    case "megaevolve_bonus":
		        return BoosterType.MegaevolveBonus;
		    case "fuse_price":
		        return BoosterType.FusePrice;
		    case "fuse_xp":
		        return BoosterType.FuseXp;
		    case "megafuse_bonus":
		        return BoosterType.MegafuseBonus;
		    case "pvp_defence_atk":
		        return BoosterType.PvpDefenceAtk;
		    case "pvp_defence_def":
		        return BoosterType.PvpDefenceDef;
		    case "pvp_defence_hp":
		        return BoosterType.PvpDefenceHp;
		    case "pvp_attack_atk":
		        return BoosterType.PvpAttackAtk;
		    case "pvp_attack_def":
		        return BoosterType.PvpAttackDef;
		    case "pvp_attack_hp":
		        return BoosterType.PvpAttackHp;
		    case "summon_lot_upgrade":
					return BoosterType.SummonLotUpgrade;
		    case "summon_offer":
		        return BoosterType.SummonOffer;
		    case "refresh_price":
		        return BoosterType.RefreshPrice;
		    case "summon_elite":
		        return BoosterType.SummonElite;
		    case "item_price":
		        return BoosterType.ItemPrice;
		    case "item_power":
		        return BoosterType.ItemPower;
		    case "runes_power":
		        return BoosterType.RunesPower;
			case "resource_mining":
				return BoosterType.ResourceMining;
			case "level_player_experience":
				return BoosterType.LevelPlayerExperience;
			case "level_monster_experience":
				return BoosterType.LevelMonsterExperience;
			case "level_gold":
				return BoosterType.LevelGold;
			case "all_attack_atk":
				return BoosterType.AllAttackAtk;
			case "all_attack_def":
				return BoosterType.AllAttackDef;
			case "all_attack_hp":
				return BoosterType.AllAttackHp;
			case "all_attack_reg":
				return BoosterType.AllAttackReg;
			case "all_attack_sp":
				return BoosterType.AllAttackSp;
			case "pvp_shield":
			    return BoosterType.PvpShield;
			case "energy_regen":
				return BoosterType.EnergyRegen;
			case "rage_regen":
				return BoosterType.RageRegen;
			case "energy_max_value":
				return BoosterType.EnergyMaxValue;
			case "sell_price":
				return BoosterType.SellPrice;
			case "back_pack_size":
				return BoosterType.BackPackSize;
			case "drop_chance":
				return BoosterType.DropChance;
			// Only the exact spelling "capture_cance" in the row selects CaptureChance.
			case "capture_cance":
				return BoosterType.CaptureChance;
		    default:
		        return BoosterType.None;
		}
	}

	/// <summary>
	/// Rebuilds all six lists on every call, so only the list for the chosen category gets entries
	/// and the other five stay empty rather than null.
	/// </summary>
	private void SetParameters(string currentParameters) {
		paramClass = new List<MonsterData.Class>();
		paramRace = new List<MonsterData.Race>();
		paramEssenseType = new List<ResourceType>();
		paramRunes = new List<ItemData.ParameterType>();
		paramSpecial = new List<string>();
		paramInt = new List<int>();
		// Removes every space and then splits on commas, so "fire, water" becomes "fire" and
		// "water". An empty cell gives one empty token.
		string[] paramArr = currentParameters.Replace(" ", string.Empty).Split(',');
		// The categories are tested in this order and the first match wins. Types that belong to
		// no category leave every list empty, for example EvolveUnlock, None,
		// LevelPlayerExperience, LevelGold, PvpShield, the energy and rage types, BackPackSize and
		// the chance types.
		if (IsTypeWithClassRaceParams(currentType)) {
			foreach (string s in paramArr) {
				// Races are tried first. A token accepted as both a race and a class counts only
				// as a race, and a token that is neither is dropped without notice.
				MonsterData.Race tempRace = MonsterData.GetRaceByString(s);
				if (tempRace != MonsterData.Race.NONE) {
					paramRace.Add(tempRace);
				}
				else {
					MonsterData.Class tempClass = MonsterData.GetClassByString(s);
					if (tempClass != MonsterData.Class.NONE) {
						paramClass.Add(tempClass);
					}
				}
			}
		} else if (IsTypeWithStringParams(currentType)) {
			foreach (string s in paramArr) {
				paramSpecial.Add(s);
			}
		} else if (isTypeWithIntParams(currentType)) {
			// int.TryParse writes 0 whenever it fails, so a token that is not a number is stored
			// as 0. Only a literal "-1" is skipped by the check below.
			int tempOut;
			foreach (string s in paramArr) {
				tempOut = -1;
				int.TryParse(s, out tempOut);
				// Duplicate lot numbers are dropped, so "3,3,5" gives [3, 5].
				if (tempOut != -1 && !paramInt.Contains(tempOut) ) {
					paramInt.Add(tempOut);
				}
			}
		} else if (IsTypeWithEssensParams(currentType)) {
			foreach (string s in paramArr) {
				// Every token is added, whatever GetResourceTypeByString returns for it.
				paramEssenseType.Add(UserDataStorage.GetResourceTypeByString(s));
			}
		} else if (IsTypeWithRunesParams(currentType)) {
			foreach (string s in paramArr) {
				// As with essences, each token's result from GetParameterByString is added without
				// filtering.
				paramRunes.Add(ItemData.GetParameterByString(s));
			}
		}


	}

	/// <summary>
	/// Types whose parameters name monster classes or races. PvpDefence types, SellPrice and
	/// LevelMonsterExperience are included here, but GetParamDescrByType does not describe them.
	/// </summary>
	private bool IsTypeWithClassRaceParams(BoosterType currentType) {
		return currentType == BoosterType.MegaevolveBonus ||
				currentType == BoosterType.EvolvePrice ||
				currentType == BoosterType.FusePrice ||
				currentType == BoosterType.FuseXp ||
				currentType == BoosterType.MegafuseBonus ||
				currentType == BoosterType.PvpDefenceAtk ||
				currentType == BoosterType.PvpDefenceDef ||
				currentType == BoosterType.PvpDefenceHp ||
				currentType == BoosterType.PvpAttackAtk ||
				currentType == BoosterType.PvpAttackDef ||
				currentType == BoosterType.PvpAttackHp ||
				currentType == BoosterType.AllAttackAtk||
				currentType == BoosterType.SellPrice||
				currentType == BoosterType.LevelMonsterExperience||
				currentType == BoosterType.AllAttackReg||
				currentType == BoosterType.AllAttackSp ||
				currentType == BoosterType.AllAttackDef||
			    BoosterType.AllAttackHp == currentType;
	}

	/// <summary>
	/// Types whose parameters are item name ids kept as raw strings in paramSpecial.
	/// </summary>
	private bool IsTypeWithStringParams(BoosterType currentType) {
		return currentType == BoosterType.ItemPower ||
				currentType == BoosterType.ItemPrice ||
				BoosterType.ResourceMining == currentType;
	}
	/// <summary>
	/// Types whose parameters are integer summon lot numbers stored in paramInt.
	/// </summary>
	private bool isTypeWithIntParams(BoosterType currentType) {
		return currentType == BoosterType.SummonLotUpgrade ||
		       currentType == BoosterType.RefreshPrice ||
				BoosterType.SummonElite == currentType;
	}

	/// <summary>
	/// Only SummonOffer reads its parameters as resource types.
	/// </summary>
	private bool IsTypeWithEssensParams(BoosterType currentType) {
		return BoosterType.SummonOffer == currentType;
	}

	private bool IsTypeWithHybridParams(BoosterType currentType) {
		return  BoosterType.EvolveUnlock == currentType;
	}

	/// <summary>
	/// Only RunesPower reads its parameters as rune parameter types.
	/// </summary>
	private bool IsTypeWithRunesParams(BoosterType currentType) {
		return BoosterType.RunesPower == currentType;
	}

	/// <summary>
	/// MemberwiseClone makes a shallow copy, so the clone shares the same List instances and a
	/// change to a list on one copy shows on the other.
	/// </summary>
	public BoostersData Clone() {
		return (BoostersData)this.MemberwiseClone();
	}

	/// <summary>
	/// Turns a discount percentage into a price multiplier: boostCount 20 gives (100 - 20) / 100 =
	/// 0.8. Classes win over races, and races win over the for-all value. A row can fill both
	/// lists, and then any race entries are ignored while a class is present.
	/// </summary>
	public void FusePriceApply() {
		float currentBoostCount = ((100f - boostCount) / 100f);
		if (paramClass.Count != 0) {
			foreach (MonsterData.Class currentClass in paramClass) {
				UserDataStorage.boosterBonuses.setFuseCurrentClassDiscountBonus(currentClass, currentBoostCount);
			}
		}
		else if (paramRace.Count != 0) {
			foreach (MonsterData.Race currentRace in paramRace) {
				UserDataStorage.boosterBonuses.setFuseCurrentRaceDiscountBonus(currentRace, currentBoostCount);
			}
		} else {
			UserDataStorage.boosterBonuses.fuseDiscountBonusForAll = currentBoostCount;
		}
	}
	/// <summary>
	/// The cast cuts off any fraction, but boostCount only ever holds whole numbers from the
	/// constructor.
	/// </summary>
	public void evolveUnlockedGrads() {
		UserDataStorage.boosterBonuses.setEvolveUnlockedGrads((int)boostCount);
	}

	/// <summary>
	/// Unlike FusePriceApply, this passes the bare fraction: boostCount 20 gives 0.2, not 0.8. The
	/// same class, then race, then all order applies.
	/// </summary>
	public void EvolvePriceApply() {
		float currentBoostCount = (boostCount / 100f);
		if (paramClass.Count != 0) {
			foreach (MonsterData.Class currentClass in paramClass) {
				UserDataStorage.boosterBonuses.setEvolveCurrentClassDiscount(currentClass, currentBoostCount);
			}
		}
		else if (paramRace.Count != 0) {
			foreach (MonsterData.Race currentRace in paramRace) {
				UserDataStorage.boosterBonuses.setEvolveCurrentRaceDiscount(currentRace, currentBoostCount);
			}
		} else {
			UserDataStorage.boosterBonuses.evolveDiscountForAll = currentBoostCount;
		}
	}

	/// <summary>
	/// Passes the extra-XP share as a fraction, so 30 gives 0.3, using the class, race, all order.
	/// </summary>
	public void FuseMoreXpApply() {
		float currentBoostCount = (boostCount / 100f);
		if (paramClass.Count != 0) {
			foreach (MonsterData.Class currentClass in paramClass) {
				UserDataStorage.boosterBonuses.setFuseCurrentClassMoreXp(currentClass, currentBoostCount);
			}
		}
		else if (paramRace.Count != 0) {
			foreach (MonsterData.Race currentRace in paramRace) {
				UserDataStorage.boosterBonuses.setFuseCurrentRaceMoreXp(currentRace, currentBoostCount);
			}
		} else {
			UserDataStorage.boosterBonuses.fuseMoreXpForAll = currentBoostCount;
		}
	}

	/// <summary>
	/// Stores the bonus as a fraction, so 50 gives 0.5. GetValueDescription shows this same bonus
	/// combined with Constants.MEGA_FUSE_MODIFIER.
	/// </summary>
	public void FuseMegaFuseBonusApply() {
		float currentBoostCount = (boostCount / 100f);
		if (paramClass.Count != 0) {
			foreach (MonsterData.Class currentClass in paramClass) {
				UserDataStorage.boosterBonuses.setFuseCurrentClassMegaFuseBonus(currentClass, currentBoostCount);
			}
		}
		else if (paramRace.Count != 0) {
			foreach (MonsterData.Race currentRace in paramRace) {
				UserDataStorage.boosterBonuses.setFuseCurrentRaceMegaFuseBonus(currentRace, currentBoostCount);
			}
		} else {
			UserDataStorage.boosterBonuses.fuseMegaFuseBonusForAll = currentBoostCount;
		}
	}

	/// <summary>
	/// Fraction form again, so 10 gives 0.1, with classes first, then races, then the value for all
	/// monsters.
	/// </summary>
	public void EvolveMegaEvolveBonusApply() {
		float currentBoostCount = (boostCount / 100f);
		if (paramClass.Count != 0) {
			foreach (MonsterData.Class currentClass in paramClass) {
				UserDataStorage.boosterBonuses.setEvolveCurrentClassMegaEvolveBonus(currentClass, currentBoostCount);
			}
		}
		else if (paramRace.Count != 0) {
			foreach (MonsterData.Race currentRace in paramRace) {
				UserDataStorage.boosterBonuses.setEvolveCurrentRaceMegaEvolveBonus(currentRace, currentBoostCount);
			}
		} else {
			UserDataStorage.boosterBonuses.evolveMegaEvolveBonusForAll = currentBoostCount;
		}
	}

	/// <summary>
	/// Sets one discount multiplier for each item name id: boostCount 20 gives 0.8. An empty
	/// paramSpecial changes nothing.
	/// </summary>
	public void ItemPriceApply() {
		float currentBoostCount = ((100f - boostCount) / 100f);
		foreach (string currentParameter in paramSpecial) {
			UserDataStorage.boosterBonuses.setItemsPriceDiscountByItemName(currentParameter, currentBoostCount);
		}
	}
	/// <summary>
	/// Sets one power multiplier for each item name id: boostCount 20 gives (100 + 20) / 100 = 1.2.
	/// </summary>
	public void ItemPowerApply() {
		float currentBoostCount = ((100 + boostCount) / 100f);
		foreach (string currentParameter in paramSpecial) {
			UserDataStorage.boosterBonuses.setItemsPowerByItemName(currentParameter, currentBoostCount);
		}
	}

	/// <summary>
	/// Sets one multiplier for each rune parameter type, so 20 gives 1.2. Despite the setter's
	/// name, the key is the parameter type.
	/// </summary>
	public void ItemRuneApply() {
		float currentBoostCount = ((100 + boostCount) / 100f);
		foreach (ItemData.ParameterType currentParameter in paramRunes) {
			UserDataStorage.boosterBonuses.setItemsRunePowerByItemName(currentParameter, currentBoostCount);
		}
	}

	/// <summary>
	/// Sets one refresh price multiplier for each lot number: 15 gives 0.85.
	/// </summary>
	public void SummonRefreshPriceApply() {
		float currentBoostCount = ((100f - boostCount) / 100f);
		foreach (int currentParameter in paramInt) {
			UserDataStorage.boosterBonuses.setSummonRefreshPrice(currentParameter, currentBoostCount);
		}
	}

	/// <summary>
	/// Passes the elite chance change for each lot as a fraction, so 10 gives 0.1.
	/// </summary>
	public void SummonElitechanceModific() {
		float currentBoostCount = (boostCount / 100f);
		foreach (int currentParameter in paramInt) {
			UserDataStorage.boosterBonuses.setSummonElitechanceModific(currentParameter, currentBoostCount);
		}
	}

	/// <summary>
	/// Passes the whole rank count for each lot number, with no percentage conversion.
	/// </summary>
	public void SummonLockRankUp() {
		foreach (int currentParameter in paramInt) {
			UserDataStorage.boosterBonuses.setSummonLockRankUp(currentParameter, (int)boostCount);
		}
	}

	/// <summary>
	/// Passes a multiply share for each resource type as a fraction, so 50 gives 0.5.
	/// </summary>
	public void SummonEssenseMultiply() {
		float currentBoostCount = (boostCount / 100f);
		foreach (ResourceType currentParameter in paramEssenseType) {
			UserDataStorage.boosterBonuses.setSummonEssenseMultiply(currentParameter, currentBoostCount);
		}
	}

	/// <summary>
	/// Gives the PvP attack multiplier 1 + boostCount / 100, so 20 gives 1.2. The for-all field is
	/// overwritten, not combined with an earlier value.
	/// </summary>
	public void AttackPvpAttackApply() {
		float currentBoostCount = (100f + boostCount) / 100f;
		if (paramClass.Count != 0) {
			foreach (MonsterData.Class currentClass in paramClass) {
				UserDataStorage.boosterBonuses.setAttackPvpAttackClassBonus(currentClass, currentBoostCount);
			}
		}
		else if (paramRace.Count != 0) {
			foreach (MonsterData.Race currentRace in paramRace) {
				UserDataStorage.boosterBonuses.setAttackPvpAttackRaceBonus(currentRace, currentBoostCount);
			}
		} else {
			UserDataStorage.boosterBonuses.attackPvpAttackAllBonus = currentBoostCount;
		}
	}

	/// <summary>
	/// Same multiplier and same class, race, all order as AttackPvpAttackApply, but for the defence
	/// bonus.
	/// </summary>
	public void AttackPvpDeffApply() {
		float currentBoostCount = (100f + boostCount) / 100f;
		if (paramClass.Count != 0) {
			foreach (MonsterData.Class currentClass in paramClass) {
				UserDataStorage.boosterBonuses.setAttackPvpDeffClassBonus(currentClass, currentBoostCount);
			}
		}
		else if (paramRace.Count != 0) {
			foreach (MonsterData.Race currentRace in paramRace) {
				UserDataStorage.boosterBonuses.setAttackPvpDeffRaceBonus(currentRace, currentBoostCount);
			}
		} else {
			UserDataStorage.boosterBonuses.attackPvpDeffAllBonus = currentBoostCount;
		}
	}

	/// <summary>
	/// Same multiplier and order as AttackPvpAttackApply, but for the HP bonus.
	/// </summary>
	public void AttackPvpHPApply() {
		float currentBoostCount = (100f + boostCount) / 100f;
		if (paramClass.Count != 0) {
			foreach (MonsterData.Class currentClass in paramClass) {
				UserDataStorage.boosterBonuses.setAttackPvpHPClassBonus(currentClass, currentBoostCount);
			}
		}
		else if (paramRace.Count != 0) {
			foreach (MonsterData.Race currentRace in paramRace) {
				UserDataStorage.boosterBonuses.setAttackPvpHPRaceBonus(currentRace, currentBoostCount);
			}
		} else {
			UserDataStorage.boosterBonuses.attackPvpHPAllBonus = currentBoostCount;
		}
	}

	/// <summary>
	/// Puts the multiplier back to the neutral 1. The Apply methods below only raise a value, so
	/// the matching Reset has to run before a set of boosters is applied again, or a removed
	/// booster's value stays.
	/// </summary>
	public static void ResetLevelPlayerExperience() {
		UserDataStorage.boosterBonuses.levelPlayerExperience = 1f;
	}
	
	public static void ResetLevelMonsterExperience() {
		UserDataStorage.boosterBonuses.levelMonsterExperience = 1f;
	}

	public static void ResetLevelGold() {
		UserDataStorage.boosterBonuses.levelGold = 1f;
	}

	/// <summary>
	/// Keeps the strongest booster rather than stacking them. If the store holds 1.5 and this
	/// booster has boostCount 20 (1.2), the value stays 1.5.
	/// </summary>
	public void ApplyLevelPlayerExperience() {
		float currentBoostCount = (100f + boostCount) / 100f;
		UserDataStorage.boosterBonuses.levelPlayerExperience = Mathf.Max(UserDataStorage.boosterBonuses.levelPlayerExperience, currentBoostCount);
	}
	/// <summary>
	/// Same rule as ApplyLevelPlayerExperience: the larger of the stored value and 1 + boostCount /
	/// 100 is kept.
	/// </summary>
	public void ApplyLevelMonsterExperience() {
		float currentBoostCount = (100f + boostCount) / 100f;
		UserDataStorage.boosterBonuses.levelMonsterExperience = Mathf.Max(UserDataStorage.boosterBonuses.levelMonsterExperience, currentBoostCount);
	}
	/// <summary>
	/// Gold version of the same rule, keeping the larger multiplier.
	/// </summary>
	public void ApplyLevelGold() {
		float currentBoostCount = (100f + boostCount) / 100f;
		UserDataStorage.boosterBonuses.levelGold = Mathf.Max(UserDataStorage.boosterBonuses.levelGold, currentBoostCount);
	}

	/// <summary>
	/// The time version keeps the larger multiplier in TimeBoosterBonuses, separate from the
	/// permanent store.
	/// </summary>
	public void TimeApplyLevelPlayerExperience() {
		float currentBoostCount = (100f + boostCount) / 100f;
		UserDataStorage.TimeBoosterBonuses.levelPlayerExperience = Mathf.Max(UserDataStorage.TimeBoosterBonuses.levelPlayerExperience, currentBoostCount);
	}
	/// <summary>
	/// Sets the value straight back to 1, with no check for other time boosters that are still
	/// running.
	/// </summary>
	public void TimeEndApplyLevelPlayerExperience() {
		UserDataStorage.TimeBoosterBonuses.levelPlayerExperience = 1f;
	}

	/// <summary>
	/// The larger of the stored gold multiplier and this booster's value is kept in the time store.
	/// </summary>
	public void TimeApplyLevelGold() {
		float currentBoostCount = (100f + boostCount) / 100f;
		UserDataStorage.TimeBoosterBonuses.levelGold = Mathf.Max(UserDataStorage.TimeBoosterBonuses.levelGold, currentBoostCount);
	}
	/// <summary>
	/// Puts the time gold multiplier back to 1.
	/// </summary>
	public void TimeEndApplyLevelGold() {
		UserDataStorage.TimeBoosterBonuses.levelGold = 1f;
	}

	/// <summary>
	/// The for-all branch keeps the larger of the stored and new multipliers, while the class and
	/// race branches pass the value to TimeBoosterBonuses setters.
	/// </summary>
	public void TimeApplySellPrice() {
		float currentBoostCount = (100f + boostCount) / 100f;
		if (paramClass.Count != 0) {
			foreach (MonsterData.Class currentClass in paramClass) {
				UserDataStorage.TimeBoosterBonuses.setSellPriceClassBonus(currentClass, currentBoostCount);
			}
		}
		else if (paramRace.Count != 0) {
			foreach (MonsterData.Race currentRace in paramRace) {
				UserDataStorage.TimeBoosterBonuses.setSellPriceRaceBonus(currentRace, currentBoostCount);
			}
		} else {
			UserDataStorage.TimeBoosterBonuses.SellPriceBonus = Mathf.Max(UserDataStorage.TimeBoosterBonuses.SellPriceBonus, currentBoostCount);
		}
	}
	/// <summary>
	/// One reset call clears the sell price bonus in the time store.
	/// </summary>
	public void TimeEndApplySellPrice() {
		UserDataStorage.TimeBoosterBonuses.resetSellPriceBonusBonus();
	}

	/// <summary>
	/// Works like TimeApplySellPrice: classes, then races, otherwise the larger of the stored and
	/// new for-all multiplier.
	/// </summary>
	public void TimeApplyLevelMonsterExperience() {
		float currentBoostCount = (100f + boostCount) / 100f;
		if (paramClass.Count != 0) {
			foreach (MonsterData.Class currentClass in paramClass) {
				UserDataStorage.TimeBoosterBonuses.setLevelMonsterExperienceClassBonus(currentClass, currentBoostCount);
			}
		}
		else if (paramRace.Count != 0) {
			foreach (MonsterData.Race currentRace in paramRace) {
				UserDataStorage.TimeBoosterBonuses.setLevelMonsterExperienceRaceBonus(currentRace, currentBoostCount);
			}
		} else {
			UserDataStorage.TimeBoosterBonuses.levelMonsterExperience = Mathf.Max(UserDataStorage.TimeBoosterBonuses.levelMonsterExperience, currentBoostCount);
		}
	}
	/// <summary>
	/// One call clears the time monster experience bonus.
	/// </summary>
	public void TimeEndApplyLevelMonsterExperience() {
		UserDataStorage.TimeBoosterBonuses.resetlevelMonsterExperienceBonus();
	}

	/// <summary>
	/// Writes to the time store. Unlike the Level methods, the for-all value is replaced, so the
	/// last booster applied wins.
	/// </summary>
	public void AllAttackApply() {
		float currentBoostCount = (100f + boostCount) / 100f;
		if (paramClass.Count != 0) {
			foreach (MonsterData.Class currentClass in paramClass) {
				UserDataStorage.TimeBoosterBonuses.setAllAttackClassBonus(currentClass, currentBoostCount);
			}
		}
		else if (paramRace.Count != 0) {
			foreach (MonsterData.Race currentRace in paramRace) {
				UserDataStorage.TimeBoosterBonuses.setAllAttackRaceBonus(currentRace, currentBoostCount);
			}
		} else {
			UserDataStorage.TimeBoosterBonuses.allAttackAllBonus = currentBoostCount;
		}
	}
	/// <summary>
	/// Ends the time attack bonus with one reset call on the time store.
	/// </summary>
	public void AllEndAttackApply() {
		UserDataStorage.TimeBoosterBonuses.resetAllAttackBonus();
	}

	/// <summary>
	/// Same pattern as AllAttackApply for defence: multiplier 1 + boostCount / 100, and the for-all
	/// value is replaced.
	/// </summary>
	public void AllDeffApply() {
		float currentBoostCount = (100f + boostCount) / 100f;
		if (paramClass.Count != 0) {
			foreach (MonsterData.Class currentClass in paramClass) {
				UserDataStorage.TimeBoosterBonuses.setAllDeffClassBonus(currentClass, currentBoostCount);
			}
		}
		else if (paramRace.Count != 0) {
			foreach (MonsterData.Race currentRace in paramRace) {
				UserDataStorage.TimeBoosterBonuses.setAllDeffRaceBonus(currentRace, currentBoostCount);
			}
		} else {
			UserDataStorage.TimeBoosterBonuses.allDeffAllBonus = currentBoostCount;
		}
	}
	public void AllEndDeffApply() {
		UserDataStorage.TimeBoosterBonuses.resetAllDeffBonus();
	}

	/// <summary>
	/// Same pattern for HP in the time store.
	/// </summary>
	public void AllHPApply() {
		float currentBoostCount = (100f + boostCount) / 100f;
		if (paramClass.Count != 0) {
			foreach (MonsterData.Class currentClass in paramClass) {
				UserDataStorage.TimeBoosterBonuses.setAllHPClassBonus(currentClass, currentBoostCount);
			}
		}
		else if (paramRace.Count != 0) {
			foreach (MonsterData.Race currentRace in paramRace) {
				UserDataStorage.TimeBoosterBonuses.setAllHPRaceBonus(currentRace, currentBoostCount);
			}
		} else {
			UserDataStorage.TimeBoosterBonuses.allHPAllBonus = currentBoostCount;
		}
	}
	public void AllEndHPApply() {
		UserDataStorage.TimeBoosterBonuses.resetAllHPBonus();
	}

	/// <summary>
	/// Same pattern for the regeneration bonus in the time store.
	/// </summary>
	public void AllRegApply() {
		float currentBoostCount = (100f + boostCount) / 100f;
		if (paramClass.Count != 0) {
			foreach (MonsterData.Class currentClass in paramClass) {
				UserDataStorage.TimeBoosterBonuses.setAllRegClassBonus(currentClass, currentBoostCount);
			}
		}
		else if (paramRace.Count != 0) {
			foreach (MonsterData.Race currentRace in paramRace) {
				UserDataStorage.TimeBoosterBonuses.setAllRegRaceBonus(currentRace, currentBoostCount);
			}
		} else {
			UserDataStorage.TimeBoosterBonuses.allRegAllBonus = currentBoostCount;
		}
	}
	public void AllEndRegApply() {
		UserDataStorage.TimeBoosterBonuses.resetAllRegBonus();
	}

	/// <summary>
	/// Same pattern for the bonus written as Sp in the time store.
	/// </summary>
	public void AllSpApply() {
		float currentBoostCount = (100f + boostCount) / 100f;
		if (paramClass.Count != 0) {
			foreach (MonsterData.Class currentClass in paramClass) {
				UserDataStorage.TimeBoosterBonuses.setAllSpClassBonus(currentClass, currentBoostCount);
			}
		}
		else if (paramRace.Count != 0) {
			foreach (MonsterData.Race currentRace in paramRace) {
				UserDataStorage.TimeBoosterBonuses.setAllSpRaceBonus(currentRace, currentBoostCount);
			}
		} else {
			UserDataStorage.TimeBoosterBonuses.allSpAllBonus = currentBoostCount;
		}
	}
	public void AllEndSpApply() {
		UserDataStorage.TimeBoosterBonuses.resetAllSpBonus();
	}

	/// <summary>
	/// Uses a reduction multiplier, so 25 gives (100 - 25) / 100 = 0.75. Min keeps whichever active
	/// booster gives the smaller value.
	/// </summary>
	public void TimeApplyEnergyRegen() {
		float currentBoostCount = (100f - boostCount) / 100f;
		UserDataStorage.TimeBoosterBonuses.EnergyRegenBonus = Mathf.Min(UserDataStorage.TimeBoosterBonuses.EnergyRegenBonus, currentBoostCount);
	}
	/// <summary>
	/// 1 is the neutral value for this multiplier.
	/// </summary>
	public void TimeEndApplyEnergyRegen() {
		UserDataStorage.TimeBoosterBonuses.EnergyRegenBonus = 1f;
	}

	/// <summary>
	/// Same as TimeApplyEnergyRegen, so rage gets 0.75 for boostCount 25 and the smallest value is
	/// kept.
	/// </summary>
	public void TimeApplyRageRegen() {
		float currentBoostCount = (100f - boostCount) / 100f;
		UserDataStorage.TimeBoosterBonuses.RageRegenBonus = Mathf.Min(UserDataStorage.TimeBoosterBonuses.RageRegenBonus, currentBoostCount);
	}
	public void TimeEndApplyRageRegen() {
		UserDataStorage.TimeBoosterBonuses.RageRegenBonus = 1f;
	}

	/// <summary>
	/// Uses boostCount as a raw added amount with no percentage conversion, and the largest amount
	/// is kept. That is why its neutral value is 0, not 1.
	/// </summary>
	public void TimeApplyEnergyMaxValue() {
		float currentBoostCount = boostCount;
		UserDataStorage.TimeBoosterBonuses.EnergyMaxValueBonus = Mathf.Max(UserDataStorage.TimeBoosterBonuses.EnergyMaxValueBonus, currentBoostCount);
	}
	public void TimeEndApplyEnergyMaxValue() {
		UserDataStorage.TimeBoosterBonuses.EnergyMaxValueBonus = 0f;
	}

	/// <summary>
	/// Another raw added amount, where the largest wins and the end resets to 0.
	/// </summary>
	public void TimeApplyBackPackSize() {
		float currentBoostCount = boostCount;
		UserDataStorage.TimeBoosterBonuses.BackPackSizeBonus = Mathf.Max(UserDataStorage.TimeBoosterBonuses.BackPackSizeBonus, currentBoostCount);
	}
	public void TimeEndApplyBackPackSize() {
		UserDataStorage.TimeBoosterBonuses.BackPackSizeBonus = 0f;
	}
	/// <summary>
	/// Replaces the value with no Max, so 50 gives 1.5 and the last booster applied sets it.
	/// </summary>
	public void TimeApplyDropChanceBonus() {
		float currentBoostCount = (100f + boostCount) / 100f;
		UserDataStorage.TimeBoosterBonuses.DropChanceBonus = currentBoostCount;
	}
	public void TimeEndApplyDropChanceBonus() {
		UserDataStorage.TimeBoosterBonuses.DropChanceBonus = 1f;
	}
	/// <summary>
	/// Same as the drop chance: 1 + boostCount / 100, replaced and not combined.
	/// </summary>
	public void TimeApplyCaptureChanceBonus() {
		float currentBoostCount = (100f + boostCount) / 100f;
		UserDataStorage.TimeBoosterBonuses.CaptureChanceBonus = currentBoostCount;
	}
	public void TimeEndApplyCaptureChanceBonus() {
		UserDataStorage.TimeBoosterBonuses.CaptureChanceBonus = 1f;
	}

	/// <summary>
	/// Ignores boostCount and parameters, and only turns the shield flag on.
	/// </summary>
	public void TimeApplyPvpShieldBonus() {
		UserDataStorage.TimeBoosterBonuses.isUnderShield = true;
	}
	public void TimeEndApplyPvpShieldBonus() {
		UserDataStorage.TimeBoosterBonuses.isUnderShield = false;
	}




	/// <summary>
	/// Same class, then race, then all pattern, writing to the boss raid store: boostCount 20 gives
	/// 1.2. This store has no End method in this class.
	/// </summary>
	public void AllAttackBossApply() {
		float currentBoostCount = (100f + boostCount) / 100f;
		if (paramClass.Count != 0) {
			foreach (MonsterData.Class currentClass in paramClass) {
				UserDataStorage.BossRaidBoosterBonuses.setAllAttackClassBonus(currentClass, currentBoostCount);
			}
		}
		else if (paramRace.Count != 0) {
			foreach (MonsterData.Race currentRace in paramRace) {
				UserDataStorage.BossRaidBoosterBonuses.setAllAttackRaceBonus(currentRace, currentBoostCount);
			}
		} else {
			UserDataStorage.BossRaidBoosterBonuses.allAttackAllBonus = currentBoostCount;
		}
	}

	/// <summary>
	/// Boss raid defence multiplier, built the same way as AllAttackBossApply.
	/// </summary>
	public void AllDeffBossApply() {
		float currentBoostCount = (100f + boostCount) / 100f;
		if (paramClass.Count != 0) {
			foreach (MonsterData.Class currentClass in paramClass) {
				UserDataStorage.BossRaidBoosterBonuses.setAllDeffClassBonus(currentClass, currentBoostCount);
			}
		}
		else if (paramRace.Count != 0) {
			foreach (MonsterData.Race currentRace in paramRace) {
				UserDataStorage.BossRaidBoosterBonuses.setAllDeffRaceBonus(currentRace, currentBoostCount);
			}
		} else {
			UserDataStorage.BossRaidBoosterBonuses.allDeffAllBonus = currentBoostCount;
		}
	}
	/// <summary>
	/// Boss raid HP multiplier, built the same way.
	/// </summary>
	public void AllHPBossApply() {
		float currentBoostCount = (100f + boostCount) / 100f;
		if (paramClass.Count != 0) {
			foreach (MonsterData.Class currentClass in paramClass) {
				UserDataStorage.BossRaidBoosterBonuses.setAllHPClassBonus(currentClass, currentBoostCount);
			}
		}
		else if (paramRace.Count != 0) {
			foreach (MonsterData.Race currentRace in paramRace) {
				UserDataStorage.BossRaidBoosterBonuses.setAllHPRaceBonus(currentRace, currentBoostCount);
			}
		} else {
			UserDataStorage.BossRaidBoosterBonuses.allHPAllBonus = currentBoostCount;
		}
	}
	/// <summary>
	/// Boss raid regeneration multiplier, built the same way.
	/// </summary>
	public void AllRegBossApply() {
		float currentBoostCount = (100f + boostCount) / 100f;
		if (paramClass.Count != 0) {
			foreach (MonsterData.Class currentClass in paramClass) {
				UserDataStorage.BossRaidBoosterBonuses.setAllRegClassBonus(currentClass, currentBoostCount);
			}
		}
		else if (paramRace.Count != 0) {
			foreach (MonsterData.Race currentRace in paramRace) {
				UserDataStorage.BossRaidBoosterBonuses.setAllRegRaceBonus(currentRace, currentBoostCount);
			}
		} else {
			UserDataStorage.BossRaidBoosterBonuses.allRegAllBonus = currentBoostCount;
		}
	}
	/// <summary>
	/// Boss raid Sp multiplier, built the same way.
	/// </summary>
	public void AllSpBossApply() {
		float currentBoostCount = (100f + boostCount) / 100f;
		if (paramClass.Count != 0) {
			foreach (MonsterData.Class currentClass in paramClass) {
				UserDataStorage.BossRaidBoosterBonuses.setAllSpClassBonus(currentClass, currentBoostCount);
			}
		}
		else if (paramRace.Count != 0) {
			foreach (MonsterData.Race currentRace in paramRace) {
				UserDataStorage.BossRaidBoosterBonuses.setAllSpRaceBonus(currentRace, currentBoostCount);
			}
		} else {
			UserDataStorage.BossRaidBoosterBonuses.allSpAllBonus = currentBoostCount;
		}
	}

	/// <summary>
	/// The same multipliers again, written to the enemy raid store.
	/// </summary>
	public void AllAttackEnemyApply() {
		float currentBoostCount = (100f + boostCount) / 100f;
		if (paramClass.Count != 0) {
			foreach (MonsterData.Class currentClass in paramClass) {
				UserDataStorage.EnemyRaidBoosterBonuses.setAllAttackClassBonus(currentClass, currentBoostCount);
			}
		}
		else if (paramRace.Count != 0) {
			foreach (MonsterData.Race currentRace in paramRace) {
				UserDataStorage.EnemyRaidBoosterBonuses.setAllAttackRaceBonus(currentRace, currentBoostCount);
			}
		} else {
			UserDataStorage.EnemyRaidBoosterBonuses.allAttackAllBonus = currentBoostCount;
		}
	}
	
	/// <summary>
	/// Enemy raid defence, with the same class, race, all order.
	/// </summary>
	public void AllDeffEnemyApply() {
		float currentBoostCount = (100f + boostCount) / 100f;
		if (paramClass.Count != 0) {
			foreach (MonsterData.Class currentClass in paramClass) {
				UserDataStorage.EnemyRaidBoosterBonuses.setAllDeffClassBonus(currentClass, currentBoostCount);
			}
		}
		else if (paramRace.Count != 0) {
			foreach (MonsterData.Race currentRace in paramRace) {
				UserDataStorage.EnemyRaidBoosterBonuses.setAllDeffRaceBonus(currentRace, currentBoostCount);
			}
		} else {
			UserDataStorage.EnemyRaidBoosterBonuses.allDeffAllBonus = currentBoostCount;
		}
	}
	/// <summary>
	/// Enemy raid HP, with the same order.
	/// </summary>
	public void AllHPEnemyApply() {
		float currentBoostCount = (100f + boostCount) / 100f;
		if (paramClass.Count != 0) {
			foreach (MonsterData.Class currentClass in paramClass) {
				UserDataStorage.EnemyRaidBoosterBonuses.setAllHPClassBonus(currentClass, currentBoostCount);
			}
		}
		else if (paramRace.Count != 0) {
			foreach (MonsterData.Race currentRace in paramRace) {
				UserDataStorage.EnemyRaidBoosterBonuses.setAllHPRaceBonus(currentRace, currentBoostCount);
			}
		} else {
			UserDataStorage.EnemyRaidBoosterBonuses.allHPAllBonus = currentBoostCount;
		}
	}
	/// <summary>
	/// Enemy raid regeneration, with the same order.
	/// </summary>
	public void AllRegEnemyApply() {
		float currentBoostCount = (100f + boostCount) / 100f;
		if (paramClass.Count != 0) {
			foreach (MonsterData.Class currentClass in paramClass) {
				UserDataStorage.EnemyRaidBoosterBonuses.setAllRegClassBonus(currentClass, currentBoostCount);
			}
		}
		else if (paramRace.Count != 0) {
			foreach (MonsterData.Race currentRace in paramRace) {
				UserDataStorage.EnemyRaidBoosterBonuses.setAllRegRaceBonus(currentRace, currentBoostCount);
			}
		} else {
			UserDataStorage.EnemyRaidBoosterBonuses.allRegAllBonus = currentBoostCount;
		}
	}
	/// <summary>
	/// Enemy raid Sp, with the same order.
	/// </summary>
	public void AllSpEnemyApply() {
		float currentBoostCount = (100f + boostCount) / 100f;
		if (paramClass.Count != 0) {
			foreach (MonsterData.Class currentClass in paramClass) {
				UserDataStorage.EnemyRaidBoosterBonuses.setAllSpClassBonus(currentClass, currentBoostCount);
			}
		}
		else if (paramRace.Count != 0) {
			foreach (MonsterData.Race currentRace in paramRace) {
				UserDataStorage.EnemyRaidBoosterBonuses.setAllSpRaceBonus(currentRace, currentBoostCount);
			}
		} else {
			UserDataStorage.EnemyRaidBoosterBonuses.allSpAllBonus = currentBoostCount;
		}
	}
	/// <summary>
	/// Returns the localized names of the booster's targets. Types not listed, including the
	/// PvpDefence types, SellPrice and LevelMonsterExperience, get an empty string even though they
	/// have class or race lists.
	/// </summary>
	public string GetParamDescrByType() {
		switch (currentType) {
			case BoosterType.EvolvePrice:
				return GetClassRaceDescrStr();
			case BoosterType.MegaevolveBonus:
				return GetClassRaceDescrStr();
			case BoosterType.FusePrice:
				return GetClassRaceDescrStr();
			case BoosterType.FuseXp:
				return GetClassRaceDescrStr();
			case BoosterType.MegafuseBonus:
				return GetClassRaceDescrStr();
			case BoosterType.PvpAttackAtk:
				return GetClassRaceDescrStr();
			case BoosterType.PvpAttackDef:
				return GetClassRaceDescrStr();
			case BoosterType.PvpAttackHp:
				return GetClassRaceDescrStr();
			case BoosterType.AllAttackAtk:
				return GetClassRaceDescrStr();
			case BoosterType.AllAttackDef:
				return GetClassRaceDescrStr();
			case BoosterType.AllAttackHp:
				return GetClassRaceDescrStr();
			case BoosterType.AllAttackSp:
				return GetClassRaceDescrStr();
			case BoosterType.AllAttackReg:
				return GetClassRaceDescrStr();
			case BoosterType.SummonLotUpgrade:
				return GetSummonLotsStr();
			case BoosterType.SummonOffer:
				return GetSummonOfferDescrStr();
			case BoosterType.RefreshPrice:
				return GetSummonLotsStr();
			case BoosterType.SummonElite:
				return GetSummonLotsStr();
			case BoosterType.ItemPrice:
				return GetItemsDescrStr();
			case BoosterType.ItemPower:
				return GetItemsDescrStr();
			case BoosterType.RunesPower:
				return GetRuneDescrStr();
			default:
				return string.Empty;
		}
	}

	/// <summary>
	/// Uses the same class, then race, then all order as the Apply methods, so the text names what
	/// the booster actually affects. Each key is "#boost_" plus the lower-case enum name, and each
	/// name is followed by a space.
	/// </summary>
	private string GetClassRaceDescrStr() {
		string returnStr = string.Empty;
		if (paramClass.Count != 0) {
			foreach (MonsterData.Class currentClass in paramClass) {
				returnStr += Localization.instance.Get("#boost_" + currentClass.ToString().ToLower()) + " ";
			}
		}
		else if(paramRace.Count != 0) 
		{
			foreach (MonsterData.Race currentRace in paramRace) {
				returnStr += Localization.instance.Get("#boost_" + currentRace.ToString().ToLower()) + " ";
			}
		}
		else {
			// Used when no class or race was parsed, for example when the parameter cell held only
			// unknown tokens.
			returnStr = Localization.instance.Get("#boost_all");
		}
		return returnStr;
	}

	private string GetSummonLotsStr() {
		string returnStr = string.Empty;
		foreach(int currentParam in paramInt) {
			// Each lot number n is looked up under the key "#summon_item_n_name".
			returnStr += Localization.instance.Get("#summon_item_" + currentParam + "_name")  + " ";
		}
		return returnStr;
	}

	private string GetRuneDescrStr() {
		string returnStr = string.Empty;
		foreach(ItemData.ParameterType currentParam in paramRunes) {
			// Rune names come from ItemData.GetStringByParam and are not looked up in Localization
			// here.
			returnStr += ItemData.GetStringByParam(currentParam)  + " ";
		}
		return returnStr;
	}
	private string GetSummonOfferDescrStr() {
		string returnStr = string.Empty;
		foreach(ResourceType currentParam in paramEssenseType) {
			// Adds the font sprite text for each resource type, so the description is made of
			// icons rather than words.
			returnStr += UserDataStorage.GetFontSpriteByResourceType(currentParam)  + " ";
		}
		return returnStr;
	}
	private string GetItemsDescrStr() {
		string returnStr = string.Empty;
		foreach(string currentParam in paramSpecial) {
			// Uses GetItemByNameId, and item ids it cannot find are skipped. Names are joined with
			// string.Empty, so no space is placed between them as the other builders do.
			ItemData tempItemData = ItemsDataHelper.GetItemByNameId(currentParam);
			if (tempItemData != null) {
				returnStr += tempItemData.GetName()  + string.Empty;
			}
		}
		return returnStr;
	}

	public string GetValueDescription() {
		string returnVal = string.Empty;
		switch (currentType) {
			case BoosterType.MegafuseBonus:
				// Gives the combined mega-fuse percentage. With boostCount 20, tempVal1 is 1.2,
				// and the shown number is round((MEGA_FUSE_MODIFIER × 1.2 − 1) × 100).
				float tempVal1 = (boostCount / 100f) + 1f;
				int result1 = Mathf.RoundToInt((Constants.MEGA_FUSE_MODIFIER * tempVal1 - 1f) * 100f);
				returnVal = result1.ToString();
				break;
			case BoosterType.RunesPower:
				foreach (ItemData.ParameterType currentParam in paramRunes)
				{
					// Adds one value for each rune that matches each rune parameter. A rune with
					// clear value 50 and boostCount 20 shows round(50 × 1.2) = 60, followed by its
					// own localized unit text.
					foreach (RuneData rd in RunesDataHelper.GetRunesDataByParam(currentParam))
					{
						float resultVal = 100f + boostCount;
						resultVal = resultVal / 100f;
						resultVal = Mathf.RoundToInt(rd.getClearVal() * resultVal);
						returnVal += resultVal + " " + Localization.instance.Get("#boost_" + currentType.ToString().ToLower() + "_" + rd.parameter.ToString().ToLower() + "_val");
					}
				}
				break;
			case BoosterType.ItemPower:
				foreach (string currentParam in paramSpecial) {
					// Looks items up with GetItemDataByName, not the GetItemByNameId used for the
					// names, and uses the result without a null check.
					ItemData tempItemData = ItemsDataHelper.GetItemDataByName(currentParam);
					float resultVal = 100f + boostCount;
					resultVal = resultVal / 100f;
					resultVal = Mathf.RoundToInt(tempItemData.getClearVal() * resultVal);
					returnVal += resultVal + " " + Localization.instance.Get("#boost_" + currentType.ToString().ToLower() + "_" + currentParam.ToLower() + "_val");
				}
				break;
			default:
				// Other types show boostCount as plain text, for example "25", with no "%" added.
				returnVal = boostCount + string.Empty;
				break;
		}
		// Puts the computed text in place of "%val%" in the template "#boost_<type>_val". If a
		// template has no "%val%", the value does not appear.
		return Localization.instance.Get("#boost_" + currentType.ToString().ToLower() + "_val").Replace("%val%" , returnVal);
	}

	/// <summary>
	/// Computes the value exactly as GetValueDescription does, so a change to one should be made to
	/// both. Only the template key differs.
	/// </summary>
	public string GetShortValueDescription() {
		{
			string returnVal = string.Empty;
			switch (currentType) {
				case BoosterType.MegafuseBonus:
					float tempVal1 = (boostCount / 100f) + 1f;
					int result1 = Mathf.RoundToInt((Constants.MEGA_FUSE_MODIFIER * tempVal1 - 1f) * 100f);
					returnVal = result1.ToString();
					break;
				case BoosterType.RunesPower:
					foreach (ItemData.ParameterType currentParam in paramRunes)
					{
						foreach (RuneData rd in RunesDataHelper.GetRunesDataByParam(currentParam))
						{
							float resultVal = 100f + boostCount;
							resultVal = resultVal / 100f;
							resultVal = Mathf.RoundToInt(rd.getClearVal() * resultVal);
							returnVal += resultVal + " " + Localization.instance.Get("#boost_" + currentType.ToString().ToLower() + "_" + rd.parameter.ToString().ToLower() + "_val");
						}
					}
					break;
				case BoosterType.ItemPower:
					foreach (string currentParam in paramSpecial) {
						ItemData tempItemData = ItemsDataHelper.GetItemDataByName(currentParam);
						float resultVal = 100f + boostCount;
						resultVal = resultVal / 100f;
						resultVal = Mathf.RoundToInt(tempItemData.getClearVal() * resultVal);
						returnVal += resultVal + " " + Localization.instance.Get("#boost_" + currentType.ToString().ToLower() + "_" + currentParam.ToLower() + "_val");
					}
					break;
				default:
					returnVal = boostCount + string.Empty;
					break;
			}
            // The "_short_val" template takes the same "%val%" text as the long form.
            return Localization.instance.Get("#boost_" + currentType.ToString().ToLower() + "_short_val").Replace("%val%" , returnVal);
		}
	}
}
