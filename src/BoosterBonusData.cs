/*
 * Holds booster bonus values, each kept as a flat number for every monster, as dictionaries keyed
 * by monster class or race, item name, rune parameter, lot id or resource type, or in a list of
 * unlocked grade ids. Each keyed bonus has a setter that inserts or overwrites one entry and a
 * getter that returns a fixed fallback when the key is absent. The fallback is 1.0 for some groups
 * and 0 for others. Several groups also have a reset method that swaps in empty dictionaries and
 * restores the flat value. Clone makes an independent copy, and two implicit conversions move the
 * data to and from BoosterBonusSaveData.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// All fields are public and mutable, so outside code can replace a dictionary or set it to null.
/// The getters, setters and Clone assume every collection is non-null, which the constructor
/// ensures for a fresh instance.
/// </summary>
public class BoosterBonusData
{
    /// <summary>
    /// Keyed by rune parameter type. getItemsRunePowerByItemName returns 1.0 for a parameter with
    /// no entry.
    /// </summary>
    public Dictionary<ItemData.ParameterType, float> runePower;

    /// <summary>
    /// Fuse discount group: the keyed getters fall back to 1.0 and the flat value starts at 1. The
    /// other two fuse groups start at, and fall back to, 0.
    /// </summary>
    public Dictionary<MonsterData.Class,float> fuseDiscountBonusByClass;
    public Dictionary<MonsterData.Race,float> fuseDiscountBonusByRace;
    public float fuseDiscountBonusForAll;
    
    /// <summary>
    /// Mega fuse bonus: the keyed getters return 0 for an absent class or race, and the flat value
    /// starts at 0.
    /// </summary>
    public Dictionary<MonsterData.Class, float> fuseMegaFuseBonusByClass;
    public Dictionary<MonsterData.Race, float> fuseMegaFuseBonusByRace;
    public float fuseMegaFuseBonusForAll;
    
    /// <summary>
    /// Fuse extra experience: the keyed getters return 0 for an absent class or race, and the flat
    /// value starts at 0.
    /// </summary>
    public Dictionary<MonsterData.Class, float> fuseMoreXpByClass;
    public Dictionary<MonsterData.Race, float> fuseMoreXpByRace;
    public float fuseMoreXpForAll;

    /// <summary>
    /// Both dictionaries are keyed by item name and their getters return 1.0 for a missing or null
    /// name. The field name is spelled as it stands, so references must match it exactly.
    /// </summary>
    public Dictionary<string,float> itemsPriceDiscout;
    public Dictionary<string,float> itemsPower;

    /// <summary>
    /// Grade ids. setEvolveUnlockedGrads keeps this list free of duplicates, and lookups scan it
    /// linearly.
    /// </summary>
    public List<int> evolveUnlockedGrads;
    
    /// <summary>
    /// The evolve discount and mega evolve groups both start their flat value at 0, and their keyed
    /// getters also fall back to 0.
    /// </summary>
    public float evolveDiscountForAll;
    public Dictionary<MonsterData.Class, float> evolveDiscountByClass;
    public Dictionary<MonsterData.Race, float> evolveDiscountByRace;

    public Dictionary<MonsterData.Class, float> evolveMegaEvolveBonusByClass;
    public Dictionary<MonsterData.Race, float> evolveMegaEvolveBonusByRace;
    public float evolveMegaEvolveBonusForAll;

    /// <summary>
    /// Summon values are keyed by an int lot id, or by resource type for essence. Their fallbacks
    /// differ: refresh price gives 1.0, while elite chance, lock rank-up and essence multiply give
    /// 0.
    /// </summary>
    public Dictionary<int, float> summonRefreshPrice;
    public Dictionary<int, float> summonElitechanceModific;
    public Dictionary<int, int> summonLockRankUp;
    public Dictionary<ResourceType, float> summonEssenseMultiply;

    /// <summary>
    /// PvP attack, defence and HP groups each have a flat value that starts at 1.0 and keyed
    /// getters that also fall back to 1.0.
    /// </summary>
    public Dictionary<MonsterData.Class, float> attackPvpAttackClassBonus;
    public Dictionary<MonsterData.Race, float> attackPvpAttackRaceBonus;
    public float attackPvpAttackAllBonus;

    public Dictionary<MonsterData.Class, float> attackPvpDeffClassBonus;
    public Dictionary<MonsterData.Race, float> attackPvpDeffRaceBonus;
    public float attackPvpDeffAllBonus;

    public Dictionary<MonsterData.Class, float> attackPvpHPClassBonus;
    public Dictionary<MonsterData.Race, float> attackPvpHPRaceBonus;
    public float attackPvpHPAllBonus;

    /// <summary>
    /// A flat value with no keyed form; the constructor sets it to 1.0 and Clone copies it.
    /// </summary>
    public float levelPlayerExperience;

    /// <summary>
    /// A flat value with no keyed form. It starts at 1.0, and resetSellPriceBonusBonus does not
    /// touch it.
    /// </summary>
    public float levelGold;

    /// <summary>
    /// Monster experience by class and race, plus a flat value. The getters fall back to 1.0, and
    /// resetlevelMonsterExperienceBonus restores the starting state.
    /// </summary>
    public Dictionary<MonsterData.Class, float> levelMonsterExperienceClassBonus;
    public Dictionary<MonsterData.Race, float> levelMonsterExperienceRaceBonus;
    public float levelMonsterExperience;

    /// <summary>
    /// Starts at 1.0 from the constructor, and the class and race getters fall back to 1.0.
    /// </summary>
    public float SellPriceBonus;
    public Dictionary<MonsterData.Class, float> SellPriceClassBonus;
    public Dictionary<MonsterData.Race, float> SellPriceRaceBonus;

    /// <summary>
    /// The five all* groups (attack, defence, HP, reg, SP) share one shape: a flat value that
    /// starts at 1.0, getters that fall back to 1.0, and a reset method that returns the group to
    /// that state.
    /// </summary>
    public Dictionary<MonsterData.Class, float> allAttackClassBonus;
    public Dictionary<MonsterData.Race, float> allAttackRaceBonus;
    public float allAttackAllBonus;

    public Dictionary<MonsterData.Class, float> allDeffClassBonus;
    public Dictionary<MonsterData.Race, float> allDeffRaceBonus;
    public float allDeffAllBonus;

    public Dictionary<MonsterData.Class, float> allHPClassBonus;
    public Dictionary<MonsterData.Race, float> allHPRaceBonus;
    public float allHPAllBonus;

    public Dictionary<MonsterData.Class, float> allRegClassBonus;
    public Dictionary<MonsterData.Race, float> allRegRaceBonus;
    public float allRegAllBonus;

    public Dictionary<MonsterData.Class, float> allSpClassBonus;
    public Dictionary<MonsterData.Race, float> allSpRaceBonus;
    public float allSpAllBonus;

    /// <summary>
    /// These initializers run before the constructor body, which assigns the same values again. A
    /// fresh instance therefore has regen, drop and capture bonuses at 1.0 and the energy-max and
    /// backpack bonuses at 0.
    /// </summary>
    public float EnergyRegenBonus = 1.0f;
    public float RageRegenBonus = 1.0f;
    public float DropChanceBonus = 1.0f;
    public float CaptureChanceBonus = 1.0f;
    public float EnergyMaxValueBonus = 0.0f;
    public float BackPackSizeBonus = 0.0f;

    /// <summary>
    /// Plain flags with no accessors. The constructor sets both to false.
    /// </summary>
    public bool isUnderShield;
    public bool isOld;
    /// <summary>
    /// Creates every dictionary and the grade list empty, so no getter or setter meets a null
    /// collection on a fresh instance. Sets each flat value to its group's neutral start: 1.0 for
    /// most, 0 for mega fuse, fuse experience and both evolve flats. Clone depends on this running
    /// first, and then overwrites the fields through its object initializer.
    /// </summary>
    public BoosterBonusData()
    {
        allAttackClassBonus = new Dictionary<MonsterData.Class, float>();
        allAttackRaceBonus = new Dictionary<MonsterData.Race, float>();
        allAttackAllBonus = 1.0f;

        allDeffClassBonus = new Dictionary<MonsterData.Class, float>();
        allDeffRaceBonus = new Dictionary<MonsterData.Race, float>();
        allDeffAllBonus = 1.0f;

        allHPClassBonus = new Dictionary<MonsterData.Class, float>();
        allHPRaceBonus = new Dictionary<MonsterData.Race, float>();
        allHPAllBonus = 1.0f;

        allRegClassBonus = new Dictionary<MonsterData.Class, float>();
        allRegRaceBonus = new Dictionary<MonsterData.Race, float>();
        allRegAllBonus = 1.0f;

        allSpClassBonus = new Dictionary<MonsterData.Class, float>();
        allSpRaceBonus = new Dictionary<MonsterData.Race, float>();
        allSpAllBonus = 1.0f;
        
        EnergyRegenBonus = 1.0f;
        RageRegenBonus = 1.0f;
        EnergyMaxValueBonus = 0.0f;
        SellPriceBonus = 1.0f;
        BackPackSizeBonus = 0.0f;

        DropChanceBonus = 1.0f;
        CaptureChanceBonus = 1.0f;

        isUnderShield = false;

        fuseMegaFuseBonusByClass = new Dictionary<MonsterData.Class, float>();
        fuseMoreXpByClass = new Dictionary<MonsterData.Class, float>();
        fuseDiscountBonusByClass = new Dictionary<MonsterData.Class, float>();

        evolveMegaEvolveBonusByClass = new Dictionary<MonsterData.Class, float>();
        evolveDiscountByClass = new Dictionary<MonsterData.Class, float>();

        evolveDiscountByRace = new Dictionary<MonsterData.Race, float>();
        evolveMegaEvolveBonusByRace = new Dictionary<MonsterData.Race, float>();

        fuseMegaFuseBonusByRace = new Dictionary<MonsterData.Race, float>();
        fuseMoreXpByRace = new Dictionary<MonsterData.Race, float>();
        fuseDiscountBonusByRace = new Dictionary<MonsterData.Race, float>();

        itemsPriceDiscout = new Dictionary<string, float>();
        itemsPower = new Dictionary<string, float>();
        runePower = new Dictionary<ItemData.ParameterType, float>();

        fuseMegaFuseBonusForAll = 0;
        fuseMoreXpForAll = 0;
        // The fuse discount flat value starts at 1, not 0, which matches the 1.0 fallback of the
        // fuse discount getters.
        fuseDiscountBonusForAll = 1;

        // Both evolve flat values start at 0, matching the 0 fallback of the evolve getters.
        evolveDiscountForAll = 0;
        evolveMegaEvolveBonusForAll = 0;
        evolveUnlockedGrads = new List<int>();
        
        summonRefreshPrice = new Dictionary<int, float>();
        summonElitechanceModific = new Dictionary<int, float>();
        summonLockRankUp = new Dictionary<int, int>();
        summonEssenseMultiply = new Dictionary<ResourceType, float>();

        attackPvpAttackClassBonus = new Dictionary<MonsterData.Class, float>();
        attackPvpAttackRaceBonus = new Dictionary<MonsterData.Race, float>();
        attackPvpAttackAllBonus = 1.0f;

        attackPvpDeffClassBonus = new Dictionary<MonsterData.Class, float>();
        attackPvpDeffRaceBonus = new Dictionary<MonsterData.Race, float>();
        attackPvpDeffAllBonus = 1.0f;

        attackPvpHPClassBonus = new Dictionary<MonsterData.Class, float>();
        attackPvpHPRaceBonus = new Dictionary<MonsterData.Race, float>();
        attackPvpHPAllBonus = 1.0f;

        levelPlayerExperience = 1.0f;
        levelMonsterExperienceClassBonus = new Dictionary<MonsterData.Class, float>();
        levelMonsterExperienceRaceBonus = new Dictionary<MonsterData.Race, float>();
        levelMonsterExperience = 1.0f;
        
        SellPriceClassBonus = new Dictionary<MonsterData.Class, float>();
        SellPriceRaceBonus = new Dictionary<MonsterData.Race, float>();
        levelGold = 1.0f;

        isOld = false;
    }

    /// <summary>
    /// Inserts or overwrites the entry for the race. A second call for the same race replaces the
    /// value instead of adding to it: setting 1.2 and then 1.5 leaves 1.5. Every set method in this
    /// class follows this pattern, which behaves the same as a plain indexer assignment.
    /// </summary>
    public void setAttackPvpAttackRaceBonus(MonsterData.Race curRace, float discSize)
    {
        if (!attackPvpAttackRaceBonus.ContainsKey(curRace))
        {
            attackPvpAttackRaceBonus.Add(curRace, discSize);
        }
        else
        {
            attackPvpAttackRaceBonus[curRace] = discSize;
        }
    }

    /// <summary>
    /// Same insert-or-overwrite rule, keyed by class: the last value set for a class wins.
    /// </summary>
    public void setAttackPvpAttackClassBonus(MonsterData.Class curClass, float discSize)
    {
        if (!attackPvpAttackClassBonus.ContainsKey(curClass))
        {
            attackPvpAttackClassBonus.Add(curClass, discSize);
        }
        else
        {
            attackPvpAttackClassBonus[curClass] = discSize;
        }
    }

    /// <summary>
    /// Returns the stored value for the race, or 1.0 when the race has no entry. A caller that
    /// multiplies by the result leaves an unset race unchanged, since 100 × 1.0 = 100.
    /// </summary>
    public float getAttackPvpAttackRaceBonus(MonsterData.Race curRace)
    {
        if (attackPvpAttackRaceBonus.ContainsKey(curRace))
        {
            return attackPvpAttackRaceBonus[curRace];
        }

        return 1.0f;
    }

    /// <summary>
    /// Returns the class entry, or 1.0 when the class was never set.
    /// </summary>
    public float getAttackPvpAttackClassBonus(MonsterData.Class curClass)
    {
        if (attackPvpAttackClassBonus.ContainsKey(curClass))
        {
            return attackPvpAttackClassBonus[curClass];
        }

        return 1.0f;

    }

    /// <summary>
    /// Insert-or-overwrite on the PvP defence race dictionary; the latest value replaces any
    /// earlier one.
    /// </summary>
    public void setAttackPvpDeffRaceBonus(MonsterData.Race curRace, float discSize)
    {
        if (!attackPvpDeffRaceBonus.ContainsKey(curRace))
        {
            attackPvpDeffRaceBonus.Add(curRace, discSize);
        }
        else
        {
            attackPvpDeffRaceBonus[curRace] = discSize;
        }
    }

    /// <summary>
    /// Insert-or-overwrite on the PvP defence class dictionary.
    /// </summary>
    public void setAttackPvpDeffClassBonus(MonsterData.Class curClass, float discSize)
    {
        if (!attackPvpDeffClassBonus.ContainsKey(curClass))
        {
            attackPvpDeffClassBonus.Add(curClass, discSize);
        }
        else
        {
            attackPvpDeffClassBonus[curClass] = discSize;
        }
    }

    /// <summary>
    /// Falls back to 1.0 for an unset race, like the other PvP getters.
    /// </summary>
    public float getAttackPvpDeffRaceBonus(MonsterData.Race curRace)
    {
        if (attackPvpDeffRaceBonus.ContainsKey(curRace))
        {
            return attackPvpDeffRaceBonus[curRace];
        }

        return 1.0f;
    }

    /// <summary>
    /// Falls back to 1.0 for an unset class.
    /// </summary>
    public float getAttackPvpDeffClassBonus(MonsterData.Class curClass)
    {
        if (attackPvpDeffClassBonus.ContainsKey(curClass))
        {
            return attackPvpDeffClassBonus[curClass];
        }

        return 1.0f;
    }

    /// <summary>
    /// Insert-or-overwrite on the PvP HP race dictionary.
    /// </summary>
    public void setAttackPvpHPRaceBonus(MonsterData.Race curRace, float discSize)
    {
        if (!attackPvpHPRaceBonus.ContainsKey(curRace))
        {
            attackPvpHPRaceBonus.Add(curRace, discSize);
        }
        else
        {
            attackPvpHPRaceBonus[curRace] = discSize;
        }
    }

    /// <summary>
    /// Insert-or-overwrite on the PvP HP class dictionary.
    /// </summary>
    public void setAttackPvpHPClassBonus(MonsterData.Class curClass, float discSize)
    {
        if (!attackPvpHPClassBonus.ContainsKey(curClass))
        {
            attackPvpHPClassBonus.Add(curClass, discSize);
        }
        else
        {
            attackPvpHPClassBonus[curClass] = discSize;
        }
    }

    /// <summary>
    /// Returns 1.0 when the race has no PvP HP entry.
    /// </summary>
    public float getAttackPvpHPRaceBonus(MonsterData.Race curRace)
    {
        if (attackPvpHPRaceBonus.ContainsKey(curRace))
        {
            return attackPvpHPRaceBonus[curRace];
        }

        return 1.0f;
    }

    /// <summary>
    /// Returns 1.0 when the class has no PvP HP entry.
    /// </summary>
    public float getAttackPvpHPClassBonus(MonsterData.Class curClass)
    {
        if (attackPvpHPClassBonus.ContainsKey(curClass))
        {
            return attackPvpHPClassBonus[curClass];
        }

        return 1.0f;

    }

    /// <summary>
    /// Keyed by resource type, not by lot id as the other summon setters are. It overwrites any
    /// earlier value for that type.
    /// </summary>
    public void setSummonEssenseMultiply(ResourceType lot_id, float discSize)
    {
        if (!summonEssenseMultiply.ContainsKey(lot_id))
        {
            summonEssenseMultiply.Add(lot_id, discSize);
        }
        else
        {
            summonEssenseMultiply[lot_id] = discSize;
        }
    }

    /// <summary>
    /// Unlike most getters here, this one falls back to 0 instead of 1.0, so an unset resource type
    /// reads as 0. A caller that multiplies by the result gets 0 for such a type.
    /// </summary>
    public float getSummonEssenseMultiply(ResourceType lot_id)
    {
        if(summonEssenseMultiply.ContainsKey(lot_id))
            return summonEssenseMultiply[lot_id];
        return 0f;
    }

    /// <summary>
    /// Insert-or-overwrite keyed by lot id.
    /// </summary>
    public void setSummonRefreshPrice(int lot_id, float discSize)
    {
        if (!summonRefreshPrice.ContainsKey(lot_id))
        {
            summonRefreshPrice.Add(lot_id, discSize);
        }
        else
        {
            summonRefreshPrice[lot_id] = discSize;
        }
    }

    /// <summary>
    /// Falls back to 1.0 for an unknown lot id, the only summon getter that does so.
    /// </summary>
    public float getSummonRefreshPrice(int lot_id)
    {
        if (summonRefreshPrice.ContainsKey(lot_id))
        {
            return summonRefreshPrice[lot_id];
        }

        return 1.0f;
    }

    /// <summary>
    /// Insert-or-overwrite keyed by lot id. The matching getter is getSummonEliteChanceBonus.
    /// </summary>
    public void setSummonElitechanceModific(int lot_id, float discSize)
    {
        if (!summonElitechanceModific.ContainsKey(lot_id))
        {
            summonElitechanceModific.Add(lot_id, discSize);
        }
        else
        {
            summonElitechanceModific[lot_id] = discSize;
        }
    }

    /// <summary>
    /// Reads summonElitechanceModific and returns 0 for a lot id with no entry.
    /// </summary>
    public float getSummonEliteChanceBonus(int lot_id)
    {
        if(summonElitechanceModific.ContainsKey(lot_id))
            return summonElitechanceModific[lot_id];
        else
            return 0;
    }

    /// <summary>
    /// Stores an int per lot id, overwriting any earlier value.
    /// </summary>
    public void setSummonLockRankUp(int lot_id, int discSize)
    {
        if (!summonLockRankUp.ContainsKey(lot_id))
        {
            summonLockRankUp.Add(lot_id, discSize);
        }
        else
        {
            summonLockRankUp[lot_id] = discSize;
        }
    }

    /// <summary>
    /// The dictionary holds ints, but the method returns float through implicit conversion. A
    /// stored 2 comes back as 2.0f, and an unknown lot id gives 0.
    /// </summary>
    public float getSummonLockRankUp(int lot_id)
    {
        int res = 0;
        if (summonLockRankUp.ContainsKey(lot_id))
        {
            res = summonLockRankUp[lot_id];
        }
        return res;
    }


    /// <summary>
    /// Adds the grade only when absent, so repeated calls with the same id leave a single entry. No
    /// method of this class removes ids.
    /// </summary>
    public void setEvolveUnlockedGrads(int grade_id)
    {
        if (!evolveUnlockedGrads.Contains(grade_id))
        {
            evolveUnlockedGrads.Add(grade_id);
        }
    }

    /// <summary>
    /// Linear search over the grade list; returns false while the list is empty.
    /// </summary>
    public Boolean existEvolveUnlockedGrads(int grade_id)
    {
        return evolveUnlockedGrads.Contains(grade_id);
    }


    #region EvolveBonus

    /// <summary>
    /// Insert-or-overwrite on the mega evolve race dictionary.
    /// </summary>
    public void setEvolveCurrentRaceMegaEvolveBonus(MonsterData.Race curRace, float discSize)
    {
        if (!evolveMegaEvolveBonusByRace.ContainsKey(curRace))
        {
            evolveMegaEvolveBonusByRace.Add(curRace, discSize);
        }
        else
        {
            evolveMegaEvolveBonusByRace[curRace] = discSize;
        }
    }

    /// <summary>
    /// Insert-or-overwrite on the mega evolve class dictionary.
    /// </summary>
    public void setEvolveCurrentClassMegaEvolveBonus(MonsterData.Class curClass, float discSize)
    {
        if (!evolveMegaEvolveBonusByClass.ContainsKey(curClass))
        {
            evolveMegaEvolveBonusByClass.Add(curClass, discSize);
        }
        else
        {
            evolveMegaEvolveBonusByClass[curClass] = discSize;
        }
    }

    /// <summary>
    /// Starts from 0 and replaces it only when the race has an entry, so an unset race reads as 0,
    /// the same as the flat value's start.
    /// </summary>
    public float getEvolveCurrentRaceMegaEvolveBonus(MonsterData.Race curRace)
    {
        float result = 0.0f;
        if (evolveMegaEvolveBonusByRace.ContainsKey(curRace))
        {
            result = evolveMegaEvolveBonusByRace[curRace];
        }

        return result;
    }

    /// <summary>
    /// Returns 0 for an unset class, following the same start-at-0 pattern.
    /// </summary>
    public float getEvolveCurrentClassMegaEvolveBonus(MonsterData.Class curClass)
    {
        float result = 0.0f;
        
        if (evolveMegaEvolveBonusByClass.ContainsKey(curClass))
        {
            result = evolveMegaEvolveBonusByClass[curClass];
        }

        return result;
    }

    /// <summary>
    /// Insert-or-overwrite on the evolve discount race dictionary.
    /// </summary>
    public void setEvolveCurrentRaceDiscount(MonsterData.Race curRace, float discSize)
    {
        if (!evolveDiscountByRace.ContainsKey(curRace))
        {
            evolveDiscountByRace.Add(curRace, discSize);
        }
        else
        {
            evolveDiscountByRace[curRace] = discSize;
        }
    }

    /// <summary>
    /// Insert-or-overwrite on the evolve discount class dictionary.
    /// </summary>
    public void setEvolveCurrentClassDiscount(MonsterData.Class curClass, float discSize)
    {
        if (!evolveDiscountByClass.ContainsKey(curClass))
        {
            evolveDiscountByClass.Add(curClass, discSize);
        }
        else
        {
            evolveDiscountByClass[curClass] = discSize;
        }
    }

    /// <summary>
    /// Returns 0 when the race has no evolve discount entry, not the 1.0 used by the fuse discount
    /// getters.
    /// </summary>
    public float getEvolveCurrentRaceDiscount(MonsterData.Race curRace)
    {
        float res = 0.0f;
        if (evolveDiscountByRace.ContainsKey(curRace))
        {
            res = evolveDiscountByRace[curRace];
        }

        return res;
    }

    /// <summary>
    /// Returns 0 when the class has no evolve discount entry.
    /// </summary>
    public float getEvolveCurrentClassDiscount(MonsterData.Class curClass)
    {
        float res = 0.0f;
        if (evolveDiscountByClass.ContainsKey(curClass))
        {
            res = evolveDiscountByClass[curClass];
        }

        return res;
    }

    #endregion

    #region Items

    /// <summary>
    /// Returns 1.0 when the name is null or has no entry. The null check comes first because
    /// Dictionary.ContainsKey throws ArgumentNullException for a null key.
    /// </summary>
    public float getItemsPowerByItemName(string name)
    {
        float res = 1.0f;
        if (name != null)
        {
            if (itemsPower.ContainsKey(name))
            {
                res = itemsPower[name];
            }
        }
        return res;
    }

    /// <summary>
    /// Has no null guard, so a null name throws ArgumentNullException from ContainsKey. Callers
    /// must pass a non-null name.
    /// </summary>
    public void setItemsPowerByItemName(string name, float discSize)
    {
        if (!itemsPower.ContainsKey(name))
        {
            itemsPower.Add(name, discSize);
        }
        else
        {
            itemsPower[name] = discSize;
        }
    }

    /// <summary>
    /// Same rules as getItemsPowerByItemName: a null or unknown name gives 1.0 and does not throw.
    /// </summary>
    public float getItemsPriceDiscountByItemName(string name)
    {
        float res = 1.0f;
        if (name != null)
        {
            if (itemsPriceDiscout.ContainsKey(name))
            {
                res = itemsPriceDiscout[name];
            }
        }

        return res;
    }

    /// <summary>
    /// Has no null guard: a null name throws, while any other name inserts or overwrites.
    /// </summary>
    public void setItemsPriceDiscountByItemName(string name, float discSize)
    {
        if (!itemsPriceDiscout.ContainsKey(name))
        {
            itemsPriceDiscout.Add(name, discSize);
        }
        else
        {
            itemsPriceDiscout[name] = discSize;
        }




    }

    #endregion

    #region Runes
        /// <summary>
        /// Keyed by rune parameter type. Returns 1.0 when that parameter has no entry.
        /// </summary>
        public float getItemsRunePowerByItemName(ItemData.ParameterType param_name)
        {
            float res = 1.0f;
            if (runePower.ContainsKey(param_name))
            {
                res = runePower[param_name];
            }

            return res;
        }

        /// <summary>
        /// Insert-or-overwrite keyed by rune parameter type.
        /// </summary>
        public void setItemsRunePowerByItemName(ItemData.ParameterType name, float discSize)
        {
            if (!runePower.ContainsKey(name))
            {
                runePower.Add(name, discSize);
            }
            else
            {
                runePower[name] = discSize;
            }
        }

    #endregion


    #region FuseBonus

    /// <summary>
    /// Insert-or-overwrite on the mega fuse race dictionary.
    /// </summary>
    public void setFuseCurrentRaceMegaFuseBonus(MonsterData.Race curRace, float discSize)
    {
        if (!fuseMegaFuseBonusByRace.ContainsKey(curRace))
        {
            fuseMegaFuseBonusByRace.Add(curRace, discSize);
        }
        else
        {
            fuseMegaFuseBonusByRace[curRace] = discSize;
        }
    }

    /// <summary>
    /// Insert-or-overwrite on the mega fuse class dictionary.
    /// </summary>
    public void setFuseCurrentClassMegaFuseBonus(MonsterData.Class curClass, float discSize)
    {
        if (!fuseMegaFuseBonusByClass.ContainsKey(curClass))
        {
            fuseMegaFuseBonusByClass.Add(curClass, discSize);
        }
        else
        {
            fuseMegaFuseBonusByClass[curClass] = discSize;
        }
    }

    /// <summary>
    /// Returns 0 for an unset race, matching fuseMegaFuseBonusForAll's start of 0.
    /// </summary>
    public float getFuseCurrentRaceMegaFuseBonus(MonsterData.Race curRace)
    {
        float result = 0.0f;
        if (fuseMegaFuseBonusByRace.ContainsKey(curRace))
        {
            result = fuseMegaFuseBonusByRace[curRace];
        }

        return result;
    }

    /// <summary>
    /// Returns 0 for an unset class.
    /// </summary>
    public float getFuseCurrentClassMegaFuseBonus(MonsterData.Class curClass)
    {
        float result = 0.0f;
        if (fuseMegaFuseBonusByClass.ContainsKey(curClass))
        {
            result = fuseMegaFuseBonusByClass[curClass];
        }

        return result;
    }

    /// <summary>
    /// Insert-or-overwrite on the fuse discount race dictionary.
    /// </summary>
    public void setFuseCurrentRaceDiscountBonus(MonsterData.Race curRace, float discSize)
    {
        if (!fuseDiscountBonusByRace.ContainsKey(curRace))
        {
            fuseDiscountBonusByRace.Add(curRace, discSize);
        }
        else
        {
            fuseDiscountBonusByRace[curRace] = discSize;
        }
    }

    /// <summary>
    /// Insert-or-overwrite on the fuse discount class dictionary.
    /// </summary>
    public void setFuseCurrentClassDiscountBonus(MonsterData.Class curClass, float discSize)
    {
        if (!fuseDiscountBonusByClass.ContainsKey(curClass))
        {
            fuseDiscountBonusByClass.Add(curClass, discSize);
        }
        else
        {
            fuseDiscountBonusByClass[curClass] = discSize;
        }
    }

    /// <summary>
    /// Falls back to 1.0, unlike the mega fuse and fuse experience getters, which fall back to 0.
    /// </summary>
    public float getFuseCurrentRaceDiscountBonus(MonsterData.Race curRace)
    {
        float result = 1.0f;
        if (fuseDiscountBonusByRace.ContainsKey(curRace))
        {
            result = fuseDiscountBonusByRace[curRace];
        }

        return result;
    }

    /// <summary>
    /// Falls back to 1.0 for an unset class, matching the race version.
    /// </summary>
    public float getFuseCurrentClassDiscountBonus(MonsterData.Class curClass)
    {
        float res = 1.0f;
        if (fuseDiscountBonusByClass.ContainsKey(curClass))
        {
            res = fuseDiscountBonusByClass[curClass];
        }

        return res;
    }

    /// <summary>
    /// Insert-or-overwrite on the fuse experience race dictionary.
    /// </summary>
    public void setFuseCurrentRaceMoreXp(MonsterData.Race curRace, float discSize)
    {
        if (!fuseMoreXpByRace.ContainsKey(curRace))
        {
            fuseMoreXpByRace.Add(curRace, discSize);
        }
        else
        {
            fuseMoreXpByRace[curRace] = discSize;
        }
    }

    /// <summary>
    /// Insert-or-overwrite on the fuse experience class dictionary.
    /// </summary>
    public void setFuseCurrentClassMoreXp(MonsterData.Class curClass, float discSize)
    {
        if (!fuseMoreXpByClass.ContainsKey(curClass))
        {
            fuseMoreXpByClass.Add(curClass, discSize);
        }
        else
        {
            fuseMoreXpByClass[curClass] = discSize;
        }
    }

    /// <summary>
    /// Returns 0 for an unset race.
    /// </summary>
    public float getFuseCurrentRaceMoreXp(MonsterData.Race curRace)
    {
        float res = 0.0f;
        if (fuseMoreXpByRace.ContainsKey(curRace))
        {
            res = fuseMoreXpByRace[curRace];
        }

        return res;
    }

    /// <summary>
    /// Returns 0 for an unset class.
    /// </summary>
    public float getFuseCurrentClassMoreXp(MonsterData.Class curClass)
    {
        float res = 0.0f;
        if (fuseMoreXpByClass.ContainsKey(curClass))
        {
            res = fuseMoreXpByClass[curClass];
        }

        return res;
    }

    #endregion


    #region SP

        /// <summary>
        /// Replaces both dictionaries with new empty ones instead of clearing them, so code that
        /// still holds the old dictionaries keeps seeing the old entries. It then restores the flat
        /// SP value to 1.0, the same state the constructor creates.
        /// </summary>
        public void resetAllSpBonus()
        {
            allSpClassBonus = new Dictionary<MonsterData.Class, float>();
            allSpRaceBonus = new Dictionary<MonsterData.Race, float>();
            allSpAllBonus = 1.0f;
        }
        #endregion

        #region Reg

        /// <summary>
        /// Same replace-and-restore as resetAllSpBonus, applied to the reg group.
        /// </summary>
        public void resetAllRegBonus()
        {
            allRegClassBonus = new Dictionary<MonsterData.Class, float>();
            allRegRaceBonus = new Dictionary<MonsterData.Race, float>();
            allRegAllBonus = 1.0f;
        }
        #endregion

        #region HP

        /// <summary>
        /// Same replace-and-restore, applied to the HP group.
        /// </summary>
        public void resetAllHPBonus()
        {
            allHPClassBonus = new Dictionary<MonsterData.Class, float>();
            allHPRaceBonus = new Dictionary<MonsterData.Race, float>();
            allHPAllBonus = 1.0f;
        }
        #endregion

        #region Deff

        /// <summary>
        /// Same replace-and-restore, applied to the defence group.
        /// </summary>
        public void resetAllDeffBonus()
        {
            allDeffClassBonus = new Dictionary<MonsterData.Class, float>();
            allDeffRaceBonus = new Dictionary<MonsterData.Race, float>();
            allDeffAllBonus = 1.0f;
        }
        #endregion

        #region Attack

        /// <summary>
        /// Same replace-and-restore, applied to the attack group. The PvP attack dictionaries are
        /// separate fields and are left as they are.
        /// </summary>
        public void resetAllAttackBonus()
        {
            allAttackClassBonus = new Dictionary<MonsterData.Class, float>();
            allAttackRaceBonus = new Dictionary<MonsterData.Race, float>();
            allAttackAllBonus = 1.0f;
        }
        #endregion


    #region Exp

        /// <summary>
        /// Returns the monster experience group to its constructor state: new empty class and race
        /// dictionaries and a flat value of 1.0. levelPlayerExperience is not changed.
        /// </summary>
        public void resetlevelMonsterExperienceBonus()
        {
            levelMonsterExperienceClassBonus = new Dictionary<MonsterData.Class, float>();
            levelMonsterExperienceRaceBonus = new Dictionary<MonsterData.Race, float>();
            levelMonsterExperience = 1.0f;
        }

        /// <summary>
        /// Insert-or-overwrite on the monster experience race dictionary.
        /// </summary>
        public void setLevelMonsterExperienceRaceBonus(MonsterData.Race curRace, float discSize)
        {
            if (!levelMonsterExperienceRaceBonus.ContainsKey(curRace))
            {
                levelMonsterExperienceRaceBonus.Add(curRace, discSize);
            }
            else
            {
                levelMonsterExperienceRaceBonus[curRace] = discSize;
            }
        }

        /// <summary>
        /// Insert-or-overwrite on the monster experience class dictionary.
        /// </summary>
        public void setLevelMonsterExperienceClassBonus(MonsterData.Class curClass, float discSize)
        {
            if (!levelMonsterExperienceClassBonus.ContainsKey(curClass))
            {
                levelMonsterExperienceClassBonus.Add(curClass, discSize);
            }
            else
            {
                levelMonsterExperienceClassBonus[curClass] = discSize;
            }
        }

        /// <summary>
        /// Returns 1.0 for an unset race, the same value the reset gives the flat field.
        /// </summary>
        public float getLevelMonsterExperienceRaceBonus(MonsterData.Race curRace)
        {
            if (levelMonsterExperienceRaceBonus.ContainsKey(curRace))
            {
                return levelMonsterExperienceRaceBonus[curRace];
            }

            return 1.0f;
        }

        /// <summary>
        /// Returns 1.0 for an unset class.
        /// </summary>
        public float getLevelMonsterExperienceClassBonus(MonsterData.Class curClass)
        {
            if (levelMonsterExperienceClassBonus.ContainsKey(curClass))
            {
                return levelMonsterExperienceClassBonus[curClass];
            }

            return 1.0f;
        }

        #endregion

        #region Gold
        /// <summary>
        /// Restores the sell price group to its constructor state: empty class and race
        /// dictionaries and SellPriceBonus at 1.0. levelGold is not touched.
        /// </summary>
        public void resetSellPriceBonusBonus()
        {
            SellPriceClassBonus = new Dictionary<MonsterData.Class, float>();
            SellPriceRaceBonus = new Dictionary<MonsterData.Race, float>();
            SellPriceBonus = 1.0f;
        }

        /// <summary>
        /// Insert-or-overwrite on the sell price race dictionary.
        /// </summary>
        public void setSellPriceRaceBonus(MonsterData.Race curRace, float discSize)
        {
            if (!SellPriceRaceBonus.ContainsKey(curRace))
            {
                SellPriceRaceBonus.Add(curRace, discSize);
            }
            else
            {
                SellPriceRaceBonus[curRace] = discSize;
            }
        }

        /// <summary>
        /// Returns 1.0 when the race has no sell price entry.
        /// </summary>
        public float getSellPriceRaceBonus(MonsterData.Race curRace)
        {
            if (SellPriceRaceBonus.ContainsKey(curRace))
            {
                return SellPriceRaceBonus[curRace];
            }
            return 1.0f;
        }

        /// <summary>
        /// Returns 1.0 when the class has no sell price entry.
        /// </summary>
        public float getSellPriceClassBonus(MonsterData.Class curClass)
        {
            if (SellPriceClassBonus.ContainsKey(curClass))
            {
                return SellPriceClassBonus[curClass];
            }

            return 1.0f;
        }

        /// <summary>
        /// Insert-or-overwrite on the sell price class dictionary.
        /// </summary>
        public void setSellPriceClassBonus(MonsterData.Class curClass, float discSize)
        {
            if (!SellPriceClassBonus.ContainsKey(curClass))
            {
                SellPriceClassBonus.Add(curClass, discSize);
            }
            else
            {
                SellPriceClassBonus[curClass] = discSize;
            }
        }
        #endregion

        #region AttackBonus

        /// <summary>
        /// Insert-or-overwrite on the all-attack race dictionary; resetAllAttackBonus discards
        /// these entries.
        /// </summary>
        public void setAllAttackRaceBonus(MonsterData.Race curRace, float discSize)
        {
            if (!allAttackRaceBonus.ContainsKey(curRace))
            {
                allAttackRaceBonus.Add(curRace, discSize);
            }
            else
            {
                allAttackRaceBonus[curRace] = discSize;
            }
        }

        /// <summary>
        /// Insert-or-overwrite on the all-attack class dictionary.
        /// </summary>
        public void setAllAttackClassBonus(MonsterData.Class curClass, float discSize)
        {
            if (!allAttackClassBonus.ContainsKey(curClass))
            {
                allAttackClassBonus.Add(curClass, discSize);
            }
            else
            {
                allAttackClassBonus[curClass] = discSize;
            }
        }

        /// <summary>
        /// Returns 1.0 for an unset race, including right after resetAllAttackBonus.
        /// </summary>
        public float getAllAttackRaceBonus(MonsterData.Race curRace)
        {
            if (allAttackRaceBonus.ContainsKey(curRace))
            {
                return allAttackRaceBonus[curRace];
            }

            return 1.0f;
        }

        /// <summary>
        /// Returns 1.0 for an unset class.
        /// </summary>
        public float getAllAttackClassBonus(MonsterData.Class curClass)
        {
            if (allAttackClassBonus.ContainsKey(curClass))
            {
                return allAttackClassBonus[curClass];
            }

            return 1.0f;
        }
        #endregion

        #region DeffBonus

        /// <summary>
        /// Insert-or-overwrite on the all-defence race dictionary.
        /// </summary>
        public void setAllDeffRaceBonus(MonsterData.Race curRace, float discSize)
        {
            if (!allDeffRaceBonus.ContainsKey(curRace))
            {
                allDeffRaceBonus.Add(curRace, discSize);
            }
            else
            {
                allDeffRaceBonus[curRace] = discSize;
            }
        }

        /// <summary>
        /// Insert-or-overwrite on the all-defence class dictionary.
        /// </summary>
        public void setAllDeffClassBonus(MonsterData.Class curClass, float discSize)
        {
            if (!allDeffClassBonus.ContainsKey(curClass))
            {
                allDeffClassBonus.Add(curClass, discSize);
            }
            else
            {
                allDeffClassBonus[curClass] = discSize;
            }
        }

        /// <summary>
        /// Returns 1.0 for an unset race.
        /// </summary>
        public float getAllDeffRaceBonus(MonsterData.Race curRace)
        {
            if (allDeffRaceBonus.ContainsKey(curRace))
            {
                return allDeffRaceBonus[curRace];
            }

            return 1.0f;
        }

        /// <summary>
        /// Returns 1.0 for an unset class.
        /// </summary>
        public float getAllDeffClassBonus(MonsterData.Class curClass)
        {
            if (allDeffClassBonus.ContainsKey(curClass))
            {
                return allDeffClassBonus[curClass];
            }

            return 1.0f;
        }
        #endregion
        
        #region HpBonus

        /// <summary>
        /// Insert-or-overwrite on the all-HP race dictionary.
        /// </summary>
        public void setAllHPRaceBonus(MonsterData.Race curRace, float discSize)
        {
            if (!allHPRaceBonus.ContainsKey(curRace))
            {
                allHPRaceBonus.Add(curRace, discSize);
            }
            else
            {
                allHPRaceBonus[curRace] = discSize;
            }
        }

        /// <summary>
        /// Insert-or-overwrite on the all-HP class dictionary.
        /// </summary>
        public void setAllHPClassBonus(MonsterData.Class curClass, float discSize)
        {
            if (!allHPClassBonus.ContainsKey(curClass))
            {
                allHPClassBonus.Add(curClass, discSize);
            }
            else
            {
                allHPClassBonus[curClass] = discSize;
            }
        }

        /// <summary>
        /// Returns 1.0 for an unset race.
        /// </summary>
        public float getAllHPRaceBonus(MonsterData.Race curRace)
        {
            if (allHPRaceBonus.ContainsKey(curRace))
            {
                return allHPRaceBonus[curRace];
            }

            return 1.0f;
        }

        /// <summary>
        /// Returns 1.0 for an unset class.
        /// </summary>
        public float getAllHPClassBonus(MonsterData.Class curClass)
        {
            if (allHPClassBonus.ContainsKey(curClass))
            {
                return allHPClassBonus[curClass];
            }

            return 1.0f;
        }
        #endregion

        #region RegBonus

        /// <summary>
        /// Insert-or-overwrite on the all-reg race dictionary.
        /// </summary>
        public void setAllRegRaceBonus(MonsterData.Race curRace, float discSize)
        {
            if (!allRegRaceBonus.ContainsKey(curRace))
            {
                allRegRaceBonus.Add(curRace, discSize);
            }
            else
            {
                allRegRaceBonus[curRace] = discSize;
            }
        }

        /// <summary>
        /// Insert-or-overwrite on the all-reg class dictionary.
        /// </summary>
        public void setAllRegClassBonus(MonsterData.Class curClass, float discSize)
        {
            if (!allRegClassBonus.ContainsKey(curClass))
            {
                allRegClassBonus.Add(curClass, discSize);
            }
            else
            {
                allRegClassBonus[curClass] = discSize;
            }
        }

        /// <summary>
        /// Returns 1.0 for an unset race.
        /// </summary>
        public float getAllRegRaceBonus(MonsterData.Race curRace)
        {
            if (allRegRaceBonus.ContainsKey(curRace))
            {
                return allRegRaceBonus[curRace];
            }

            return 1.0f;
        }

        /// <summary>
        /// Returns 1.0 for an unset class.
        /// </summary>
        public float getAllRegClassBonus(MonsterData.Class curClass)
        {
            if (allRegClassBonus.ContainsKey(curClass))
            {
                return allRegClassBonus[curClass];
            }

            return 1.0f;
        }
        #endregion

        #region SpBonus

        /// <summary>
        /// Insert-or-overwrite on the all-SP race dictionary.
        /// </summary>
        public void setAllSpRaceBonus(MonsterData.Race curRace, float discSize)
        {
            if (!allSpRaceBonus.ContainsKey(curRace))
            {
                allSpRaceBonus.Add(curRace, discSize);
            }
            else
            {
                allSpRaceBonus[curRace] = discSize;
            }
        }

        /// <summary>
        /// Insert-or-overwrite on the all-SP class dictionary.
        /// </summary>
        public void setAllSpClassBonus(MonsterData.Class curClass, float discSize)
        {
            if (!allSpClassBonus.ContainsKey(curClass))
            {
                allSpClassBonus.Add(curClass, discSize);
            }
            else
            {
                allSpClassBonus[curClass] = discSize;
            }
        }

        /// <summary>
        /// Returns 1.0 for an unset race.
        /// </summary>
        public float getAllSpRaceBonus(MonsterData.Race curRace)
        {
            if (allSpRaceBonus.ContainsKey(curRace))
            {
                return allSpRaceBonus[curRace];
            }

            return 1.0f;
        }

        /// <summary>
        /// Returns 1.0 for an unset class.
        /// </summary>
        public float getAllSpClassBonus(MonsterData.Class curClass)
        {
            if (allSpClassBonus.ContainsKey(curClass))
            {
                return allSpClassBonus[curClass];
            }

            return 1.0f;
        }
        #endregion

    /// <summary>
    /// Builds a copy whose dictionaries and grade list are new instances filled from this one, so
    /// later sets or resets on either object leave the other unchanged. The stored values are
    /// floats and ints, so copying the entries is enough. Every collection must be non-null,
    /// because the Dictionary copy constructor throws ArgumentNullException on null. isOld is not
    /// assigned here, so a clone keeps the constructor's false.
    /// </summary>
    public BoosterBonusData Clone()
    {
        // The object initializer runs after the parameterless constructor, so each listed field
        // overwrites the default the constructor set. evolveUnlockedGrads.ConvertAll with an
        // identity function yields a new list with the same ids in the same order.
        return new BoosterBonusData
        {

            fuseDiscountBonusByClass = new Dictionary<MonsterData.Class, float>(fuseDiscountBonusByClass),
            fuseDiscountBonusByRace = new Dictionary<MonsterData.Race, float>(fuseDiscountBonusByRace),
            fuseDiscountBonusForAll = fuseDiscountBonusForAll,

            fuseMegaFuseBonusByClass = new Dictionary<MonsterData.Class, float>(fuseMegaFuseBonusByClass),
            fuseMegaFuseBonusByRace = new Dictionary<MonsterData.Race, float>(fuseMegaFuseBonusByRace),
            fuseMegaFuseBonusForAll = fuseMegaFuseBonusForAll,

            fuseMoreXpByClass = new Dictionary<MonsterData.Class, float>(fuseMoreXpByClass),
            fuseMoreXpByRace = new Dictionary<MonsterData.Race, float>(fuseMoreXpByRace),
            fuseMoreXpForAll = fuseMoreXpForAll,

            itemsPriceDiscout = new Dictionary<string, float>(itemsPriceDiscout),
            itemsPower = new Dictionary<string, float>(itemsPower),
            runePower = new Dictionary<ItemData.ParameterType, float>(runePower),

            evolveUnlockedGrads = evolveUnlockedGrads.ConvertAll((x) => x),
            
            evolveDiscountForAll = evolveDiscountForAll,
            evolveDiscountByClass = new Dictionary<MonsterData.Class, float>(evolveDiscountByClass),
            evolveDiscountByRace = new Dictionary<MonsterData.Race, float>(evolveDiscountByRace),

            evolveMegaEvolveBonusByClass = new Dictionary<MonsterData.Class, float>(evolveMegaEvolveBonusByClass),
            evolveMegaEvolveBonusByRace = new Dictionary<MonsterData.Race, float>(evolveMegaEvolveBonusByRace),
            evolveMegaEvolveBonusForAll = evolveMegaEvolveBonusForAll,
            
            summonRefreshPrice = new Dictionary<int, float>(summonRefreshPrice),
            summonElitechanceModific = new Dictionary<int, float>(summonElitechanceModific),
            summonLockRankUp = new Dictionary<int, int>(summonLockRankUp),
            summonEssenseMultiply = new Dictionary<ResourceType, float>(summonEssenseMultiply),

            attackPvpAttackClassBonus = new Dictionary<MonsterData.Class, float>(attackPvpAttackClassBonus),
            attackPvpAttackRaceBonus = new Dictionary<MonsterData.Race, float>(attackPvpAttackRaceBonus),
            attackPvpAttackAllBonus = attackPvpAttackAllBonus,

            attackPvpDeffClassBonus = new Dictionary<MonsterData.Class, float>(attackPvpDeffClassBonus),
            attackPvpDeffRaceBonus = new Dictionary<MonsterData.Race, float>(attackPvpDeffRaceBonus),
            attackPvpDeffAllBonus = attackPvpDeffAllBonus,

            attackPvpHPClassBonus = new Dictionary<MonsterData.Class, float>(attackPvpHPClassBonus),
            attackPvpHPRaceBonus = new Dictionary<MonsterData.Race, float>(attackPvpHPRaceBonus),
            attackPvpHPAllBonus = attackPvpHPAllBonus,


            levelMonsterExperienceClassBonus = new Dictionary<MonsterData.Class, float>(levelMonsterExperienceClassBonus),
            levelMonsterExperienceRaceBonus = new Dictionary<MonsterData.Race, float>(levelMonsterExperienceRaceBonus),
            levelMonsterExperience = levelMonsterExperience,
            
            
            SellPriceClassBonus = new Dictionary<MonsterData.Class, float>(SellPriceClassBonus),
            SellPriceRaceBonus = new Dictionary<MonsterData.Race, float>(SellPriceRaceBonus),
            SellPriceBonus = SellPriceBonus,
            
            levelPlayerExperience = levelPlayerExperience,
            
            levelGold = levelGold,


            allAttackClassBonus = new Dictionary<MonsterData.Class, float>(allAttackClassBonus),
            allAttackRaceBonus = new Dictionary<MonsterData.Race, float>(allAttackRaceBonus),
            allAttackAllBonus = allAttackAllBonus,

            allDeffClassBonus = new Dictionary<MonsterData.Class, float>(allDeffClassBonus),
            allDeffRaceBonus = new Dictionary<MonsterData.Race, float>(allDeffRaceBonus),
            allDeffAllBonus = allDeffAllBonus,

            allHPClassBonus = new Dictionary<MonsterData.Class, float>(allHPClassBonus),
            allHPRaceBonus = new Dictionary<MonsterData.Race, float>(allHPRaceBonus),
            allHPAllBonus = allHPAllBonus,

            allRegClassBonus = new Dictionary<MonsterData.Class, float>(allRegClassBonus),
            allRegRaceBonus = new Dictionary<MonsterData.Race, float>(allRegRaceBonus),
            allRegAllBonus = allRegAllBonus,

            allSpClassBonus = new Dictionary<MonsterData.Class, float>(allSpClassBonus),
            allSpRaceBonus = new Dictionary<MonsterData.Race, float>(allSpRaceBonus),
            allSpAllBonus = allSpAllBonus,

            EnergyRegenBonus = EnergyRegenBonus,
            RageRegenBonus = RageRegenBonus,
            EnergyMaxValueBonus = EnergyMaxValueBonus,
            BackPackSizeBonus = BackPackSizeBonus,

            DropChanceBonus = DropChanceBonus,
            CaptureChanceBonus = CaptureChanceBonus,

            isUnderShield = isUnderShield,

        };
    }

    
        /// <summary>
        /// Converts to save data implicitly, so assigning this object where a BoosterBonusSaveData
        /// is expected needs no cast.
        /// </summary>
        public static implicit operator BoosterBonusSaveData(BoosterBonusData value)
        {
            // A null source becomes null, not an empty save object, so setCastleBonusSaveData
            // never receives null from here.
            if(value == null)
                return null;
            
            // The save object is created empty, and setCastleBonusSaveData then fills it from the
            // whole booster object.
            var obj = new BoosterBonusSaveData();
            obj.setCastleBonusSaveData(value);
            return obj;
        }

        /// <summary>
        /// The reverse conversion gets the castle bonus data from the save object and calls
        /// ToBoosterBonusData on it. A null save object gives null, so a round trip of null stays
        /// null in both directions.
        /// </summary>
        public static implicit operator BoosterBonusData(BoosterBonusSaveData value)
        {
            return value == null ? null : value.getCastleBonusData().ToBoosterBonusData();
        }
}
