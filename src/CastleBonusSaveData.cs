/*
 * Holds the castle bonus values as plain arrays and scalars, and converts them to and from
 * CastleBonusData, which keeps its per-class, per-race, per-item and per-summon bonuses in
 * dictionaries. setCastleBonusSaveData copies the scalars and splits each dictionary into a key
 * array and a value array through the setFrom*Dic helpers. getCastleBonusData, also reached
 * through the implicit conversion, builds fresh dictionaries by pairing each key array back with
 * its value array in the get*DicToReturn helpers. Each key array belongs with the value array
 * declared right after it, and index i in one matches index i in the other, so the two are always
 * written together and must stay the same length.
 */
using System;
using System.Collections.Generic;


[Serializable]
public class CastleBonusSaveData
{
    #region FUSE


    #region FuseDiscountBonus
    // FUSE  Discount Bonus
    // PROVIDER
    // info
    public  MonsterData.Class[] fuseDiscountBonusByClassKey;
    /// <summary>
    /// Parallel to fuseDiscountBonusByClassKey: entry i is the bonus for the class at index i of
    /// the key array. setFromClassDic fills both arrays and getClassDicToReturn reads them back.
    /// </summary>
    public  float[] fuseDiscountBonusByClassValue;
    
    /// <summary>
    /// Race-keyed counterpart of the class pair above, with the same index pairing; every other
    /// Key/Value pair in this class works the same way.
    /// </summary>
    public  MonsterData.Race[] fuseDiscountBonusByRaceKey;
    public  float[] fuseDiscountBonusByRaceValue;
    
    // all
    public float fuseDiscountBonusForAll;
    #endregion

    #region fuseMegaFuseBonus
    //  Fuse Mega Fuse Bonus
    // PROVIDER
    //info
    public  MonsterData.Class[] fuseMegaFuseBonusByClassKey;
    public  float[] fuseMegaFuseBonusByClassValue;
    
    public  MonsterData.Race[] fuseMegaFuseBonusByRaceKey;
    public  float[] fuseMegaFuseBonusByRaceValue;

    // all
    public float fuseMegaFuseBonusForAll;
    #endregion

    #region fuseMoreXpBonus
    //FUSE  More XP Bonus
    //PROVIER
    // info
    public  MonsterData.Class[] fuseMoreXpByClassKey;
    public  float[] fuseMoreXpByClassValue; 
    
    public  MonsterData.Race[] fuseMoreXpByRaceKey;
    public  float[] fuseMoreXpByRaceValue;
    
    // all
    public float fuseMoreXpForAll;
    #endregion

    #endregion


    #region ATTACK PVP

    #region attackPvpAttackDamageBonus
    //ATTACK PVP  Attack Damage Bonus
    //PROVIDER
    // info
    public  MonsterData.Class[] attackPvpAttackClassBonusKey;
    public  float[] attackPvpAttackClassBonusValue;
    
    public  MonsterData.Race[] attackPvpAttackRaceBonusKey;
    public  float[] attackPvpAttackRaceBonusValue;

    // all
    public float attackPvpAttackAllBonus;
    #endregion

    #region attackPvpDefBonus 
    //ATTACK PVP Defence Bonus
    //PROVIDER
    //info
    public  MonsterData.Class[] attackPvpDeffClassBonusKey;
    public  float[] attackPvpDeffClassBonusValue;
    
    public  MonsterData.Race[] attackPvpDeffRaceBonusKey;
    public  float[] attackPvpDeffRaceBonusValue;
    
    // all
    public float attackPvpDeffAllBonus;
    #endregion

    #region attackPvpHPBonus
    //ATTACK PVP HP Bonus
    //PROVIDER
    // info
    public  MonsterData.Class[] attackPvpHPClassKey;
    public  float[] attackPvpHPClassValue;
    
    public  MonsterData.Race[] attackPvpHPRaceKey;
    public  float[] attackPvpHPRaceValue;

    // all
    public float attackPvpHPAllBonus;
    #endregion

    #endregion

    #region EVOLVE

    #region EvolveDiscountBonus
    // Evolve Discount Bonus
    // PROVIDER
    // info
    // all
    public int[] evolveUnlockedGrads;
    public float evolveDiscountForAll;
    
    public  MonsterData.Class[] evolveDiscountByClassKey;
    public  float[] evolveDiscountByClassValue;
    
    public  MonsterData.Race[] evolveDiscountByRaceKey;
    public  float[] evolveDiscountByRaceValue;
    #endregion

    #region EvolveMegaMergeFree
    // Evolve Mega Fuse Free
    // PROVIDER
    // info
    public  MonsterData.Class[] evolveMegaEvolveBonusByClassKey;
    public  float[] evolveMegaEvolveBonusByClassValue;


    public  MonsterData.Race[] evolveMegaEvolveBonusByRaceKey;
    public  float[] evolveMegaEvolveBonusByRaceValue;

    // all
    public float evolveMegaEvolveBonusForAll;
    #endregion

    #endregion

    #region ITEMS
    // info
    public string[] itemsPriceDiscountKey;
    /// <summary>
    /// Keyed by string rather than an enum. The strings go back into a Dictionary&lt;string,
    /// float&gt;, so a null or repeated key makes getStrDicToReturn throw when it adds that entry.
    /// </summary>
    public float[] itemsPriceDiscountValue;

    public string[] itemsPowerKey;
    public float[] itemsPowerValue;

    /// <summary>
    /// Keyed by ItemData.ParameterType and converted by setFromItemDic and getItemDicToReturn.
    /// </summary>
    public ItemData.ParameterType[] runePowerKey;
    public float[] runePowerValue;
    #endregion

    #region SUMMONS
    // info
    public  int[] summonRefreshPriceKey;
    public  float[] summonRefreshPriceValue;

    public  int[] summonElitechanceModificKey;
    public  float[] summonElitechanceModificValue;

    public  int[] summonLockRankUpKey;
    /// <summary>
    /// The only pair whose values are int rather than float, so it has its own setFromIntIntDic and
    /// getIntIntDicToReturn helpers.
    /// </summary>
    public  int[] summonLockRankUpValue;

    public  ResourceType[] summonEssenseMultiplyKey;
    /// <summary>
    /// Keyed by ResourceType and converted by setFromResDic and getResourceTypeDicToReturn.
    /// </summary>
    public  float[] summonEssenseMultiplyValue;
    #endregion



    /// <summary>
    /// Gives every array a zero-length instance instead of null and sets the scalar defaults. A
    /// fresh save therefore converts through getCastleBonusData into a CastleBonusData whose
    /// dictionaries and evolveUnlockedGrads list are all empty.
    /// </summary>
    public CastleBonusSaveData() {
        //item
        itemsPriceDiscountKey = new string[0];
        itemsPriceDiscountValue = new float[0];

        itemsPowerKey = new string[0];
        itemsPowerValue = new float[0];

        runePowerKey = new ItemData.ParameterType[0];
        runePowerValue = new float[0];

        //summons
        summonRefreshPriceKey = new int[0];
        summonRefreshPriceValue = new float[0];

        summonElitechanceModificKey = new int[0];
        summonElitechanceModificValue = new float[0];

        summonLockRankUpKey = new int[0];
        summonLockRankUpValue = new int[0];

        summonEssenseMultiplyKey = new ResourceType[0];
        summonEssenseMultiplyValue = new float[0];

        //fuse
        fuseMegaFuseBonusForAll = 0;
        fuseMoreXpForAll = 0;
        // The fuse discount and the three PvP bonuses below start at 1, while the mega-fuse,
        // more-XP, evolve discount and mega-evolve values start at 0. getCastleBonusData passes
        // these through unchanged, so a save that never went through setCastleBonusSaveData yields
        // exactly these values.
        fuseDiscountBonusForAll = 1f;

        //evolve
        evolveDiscountForAll = 0;

        //atack pvp
        attackPvpAttackAllBonus = 1;
        attackPvpDeffAllBonus = 1;
        attackPvpHPAllBonus = 1;

        evolveMegaEvolveBonusForAll = 0;


        // Must stay non-null, because getCastleBonusData passes it to the List<int> constructor,
        // which throws ArgumentNullException on null. Unlike the dictionary pairs, it has no null
        // fallback.
        evolveUnlockedGrads = new int[0];

        evolveMegaEvolveBonusByClassKey = new MonsterData.Class[0];
        evolveMegaEvolveBonusByClassValue = new float[0];

        evolveMegaEvolveBonusByRaceKey = new MonsterData.Race[0];
        evolveMegaEvolveBonusByRaceValue = new float[0];

        evolveDiscountByClassKey = new MonsterData.Class[0];
        evolveDiscountByClassValue = new float[0];

        evolveDiscountByRaceKey = new MonsterData.Race[0];
        evolveDiscountByRaceValue = new float[0];

        fuseDiscountBonusByClassKey = new MonsterData.Class[0];
        fuseDiscountBonusByClassValue = new float[0];

        fuseDiscountBonusByRaceKey = new MonsterData.Race[0];
        fuseDiscountBonusByRaceValue = new float[0];



        fuseMegaFuseBonusByClassKey = new MonsterData.Class[0];
        fuseMegaFuseBonusByClassValue = new float[0];

        fuseMegaFuseBonusByRaceKey = new MonsterData.Race[0];
        fuseMegaFuseBonusByRaceValue = new float[0];



        fuseMoreXpByClassKey = new MonsterData.Class[0];
        fuseMoreXpByClassValue = new float[0];

        fuseMoreXpByRaceKey = new MonsterData.Race[0];
        fuseMoreXpByRaceValue = new float[0];



        attackPvpAttackClassBonusKey = new MonsterData.Class[0];
        attackPvpAttackClassBonusValue = new float[0];

        attackPvpAttackRaceBonusKey = new MonsterData.Race[0];
        attackPvpAttackRaceBonusValue = new float[0];


        attackPvpDeffClassBonusKey = new MonsterData.Class[0];
        attackPvpDeffClassBonusValue = new float[0];

        attackPvpDeffRaceBonusKey = new MonsterData.Race[0];
        attackPvpDeffRaceBonusValue = new float[0];


        attackPvpHPClassKey = new MonsterData.Class[0];
        attackPvpHPClassValue = new float[0];

        attackPvpHPRaceKey = new MonsterData.Race[0];
        attackPvpHPRaceValue = new float[0];
    }


    /// <summary>
    /// Overwrites every field from curBonusData and replaces the arrays with newly allocated ones
    /// rather than editing them in place. curBonusData and each dictionary it supplies must be
    /// non-null, or reading that member's Count throws NullReferenceException.
    /// </summary>
    public void setCastleBonusSaveData(CastleBonusData curBonusData) {
        attackPvpHPAllBonus = curBonusData.attackPvpHPAllBonus;
        attackPvpDeffAllBonus = curBonusData.attackPvpDeffAllBonus;
        attackPvpAttackAllBonus = curBonusData.attackPvpAttackAllBonus;

        fuseDiscountBonusForAll = curBonusData.fuseDiscountBonusForAll;
        fuseMegaFuseBonusForAll = curBonusData.fuseMegaFuseBonusForAll;
        fuseMoreXpForAll = curBonusData.fuseMoreXpForAll;
        evolveDiscountForAll = curBonusData.evolveDiscountForAll;

        evolveMegaEvolveBonusForAll = curBonusData.evolveMegaEvolveBonusForAll;
        evolveUnlockedGrads = curBonusData.evolveUnlockedGrads.ToArray();

        // Each call passes one dictionary together with its key and value fields as out
        // parameters, so the helper assigns both arrays at once; the calls below follow the same
        // pattern for each category.
        setFromClassDic(out fuseDiscountBonusByClassKey, out fuseDiscountBonusByClassValue, curBonusData.fuseDiscountBonusByClass);
        setFromRaceDic(out fuseDiscountBonusByRaceKey, out fuseDiscountBonusByRaceValue, curBonusData.fuseDiscountBonusByRace);

        setFromClassDic(out fuseMegaFuseBonusByClassKey, out fuseMegaFuseBonusByClassValue, curBonusData.fuseMegaFuseBonusByClass);
        setFromRaceDic(out fuseMegaFuseBonusByRaceKey, out fuseMegaFuseBonusByRaceValue, curBonusData.fuseMegaFuseBonusByRace);

        setFromClassDic(out fuseMoreXpByClassKey, out fuseMoreXpByClassValue, curBonusData.fuseMoreXpByClass);
        setFromRaceDic(out fuseMoreXpByRaceKey, out fuseMoreXpByRaceValue, curBonusData.fuseMoreXpByRace);


        setFromClassDic(out attackPvpHPClassKey, out attackPvpHPClassValue, curBonusData.attackPvpHPClassBonus);
        setFromRaceDic(out attackPvpHPRaceKey, out attackPvpHPRaceValue, curBonusData.attackPvpHPRaceBonus);

        setFromClassDic(out attackPvpDeffClassBonusKey, out attackPvpDeffClassBonusValue, curBonusData.attackPvpDeffClassBonus);
        setFromRaceDic(out attackPvpDeffRaceBonusKey, out attackPvpDeffRaceBonusValue, curBonusData.attackPvpDeffRaceBonus);

        setFromClassDic(out attackPvpAttackClassBonusKey, out attackPvpAttackClassBonusValue, curBonusData.attackPvpAttackClassBonus);
        setFromRaceDic(out attackPvpAttackRaceBonusKey, out attackPvpAttackRaceBonusValue, curBonusData.attackPvpAttackRaceBonus);

        setFromClassDic(out evolveMegaEvolveBonusByClassKey, out evolveMegaEvolveBonusByClassValue, curBonusData.evolveMegaEvolveBonusByClass);
        setFromRaceDic(out evolveMegaEvolveBonusByRaceKey, out evolveMegaEvolveBonusByRaceValue, curBonusData.evolveMegaEvolveBonusByRace);

        setFromClassDic(out evolveDiscountByClassKey, out evolveDiscountByClassValue, curBonusData.evolveDiscountByClass);
        setFromRaceDic(out evolveDiscountByRaceKey, out evolveDiscountByRaceValue, curBonusData.evolveDiscountByRace);


        setFromStrDic(out itemsPriceDiscountKey, out itemsPriceDiscountValue, curBonusData.itemsPriceDiscout);
        setFromStrDic(out itemsPowerKey, out itemsPowerValue, curBonusData.itemsPower);

        setFromItemDic(out runePowerKey, out runePowerValue, curBonusData.runePower);

        setFromIntDic(out summonRefreshPriceKey, out summonRefreshPriceValue, curBonusData.summonRefreshPrice);
        setFromIntDic(out summonElitechanceModificKey, out summonElitechanceModificValue, curBonusData.summonElitechanceModific);

        // Uses the int-to-int helper because summonLockRankUp holds int values, unlike the other
        // summon maps.
        setFromIntIntDic(out summonLockRankUpKey, out summonLockRankUpValue, curBonusData.summonLockRankUp);
        setFromResDic(out summonEssenseMultiplyKey, out summonEssenseMultiplyValue, curBonusData.summonEssenseMultiply);
    }

    
    /// <summary>
    /// Sizes both arrays to the dictionary's Count and copies Keys and Values starting at index 0.
    /// A Dictionary enumerates Values in the same order as Keys, so keys[i] and val[i] stay a
    /// matching pair. A dictionary with two races mapped to 0.1 and 0.2 gives two two-element
    /// arrays in that pair order; an empty dictionary gives two zero-length arrays.
    /// </summary>
    private void setFromRaceDic(out MonsterData.Race[] keys, out float[] val, Dictionary<MonsterData.Race, float> dicVal) {
        keys = new MonsterData.Race[dicVal.Count];
        val = new float[dicVal.Count];

        dicVal.Keys.CopyTo(keys, 0);
        dicVal.Values.CopyTo(val, 0);
    }

    /// <summary>
    /// Same split as setFromRaceDic, for MonsterData.Class keys.
    /// </summary>
    private void setFromClassDic(out MonsterData.Class[] keys, out float[] val, Dictionary<MonsterData.Class, float> dicVal) {
        keys = new MonsterData.Class[dicVal.Count];
        val = new float[dicVal.Count];

        dicVal.Keys.CopyTo(keys, 0);
        dicVal.Values.CopyTo(val, 0);
    }

    /// <summary>
    /// Same split, for string keys.
    /// </summary>
    private void setFromStrDic(out string[] keys, out float[] val, Dictionary<string, float> dicVal) {
        keys = new string[dicVal.Count];
        val = new float[dicVal.Count];

        dicVal.Keys.CopyTo(keys, 0);
        dicVal.Values.CopyTo(val, 0);
    }

    /// <summary>
    /// Same split, for ItemData.ParameterType keys.
    /// </summary>
    private void setFromItemDic(out ItemData.ParameterType[] keys, out float[] val, Dictionary<ItemData.ParameterType, float> dicVal) {
        keys = new ItemData.ParameterType[dicVal.Count];
        val = new float[dicVal.Count];

        dicVal.Keys.CopyTo(keys, 0);
        dicVal.Values.CopyTo(val, 0);
    }

    /// <summary>
    /// Same split for int keys with float values, used by the summon refresh-price and elite-chance
    /// maps.
    /// </summary>
    private void setFromIntDic(out int[] keys, out float[] val, Dictionary<int, float> dicVal) {
        keys = new int[dicVal.Count];
        val = new float[dicVal.Count];

        dicVal.Keys.CopyTo(keys, 0);
        dicVal.Values.CopyTo(val, 0);
    }

    /// <summary>
    /// Same split with int values as well, used only for summonLockRankUp.
    /// </summary>
    private void setFromIntIntDic(out int[] keys, out int[] val, Dictionary<int, int> dicVal) {
        keys = new int[dicVal.Count];
        val = new int[dicVal.Count];

        dicVal.Keys.CopyTo(keys, 0);
        dicVal.Values.CopyTo(val, 0);
    }

    /// <summary>
    /// Same split for ResourceType keys, used only for summonEssenseMultiply.
    /// </summary>
    private void setFromResDic(out ResourceType[] keys, out float[] val, Dictionary<ResourceType, float> dicVal) {
        keys = new ResourceType[dicVal.Count];
        val = new float[dicVal.Count];

        dicVal.Keys.CopyTo(keys, 0);
        dicVal.Values.CopyTo(val, 0);
    }

    /// <summary>
    /// Builds a new CastleBonusData with fresh dictionaries and a new evolveUnlockedGrads list, so
    /// changes made to the result do not reach this save object's arrays. Only the members listed
    /// in the initializer are set here; any other member of CastleBonusData keeps whatever its own
    /// initializers give it.
    /// </summary>
    public CastleBonusData getCastleBonusData() {
        return new CastleBonusData {
            fuseDiscountBonusForAll = fuseDiscountBonusForAll,
            fuseMoreXpForAll = fuseMoreXpForAll,
            fuseMegaFuseBonusForAll = fuseMegaFuseBonusForAll,

            evolveMegaEvolveBonusForAll = evolveMegaEvolveBonusForAll,
            evolveDiscountForAll = evolveDiscountForAll,
            evolveUnlockedGrads = new List<int>(evolveUnlockedGrads),

            fuseDiscountBonusByClass = getClassDicToReturn(fuseDiscountBonusByClassKey, fuseDiscountBonusByClassValue),
            fuseDiscountBonusByRace = getRaceDicToReturn(fuseDiscountBonusByRaceKey, fuseDiscountBonusByRaceValue),

            fuseMegaFuseBonusByClass = getClassDicToReturn(fuseMegaFuseBonusByClassKey, fuseMegaFuseBonusByClassValue),
            fuseMegaFuseBonusByRace = getRaceDicToReturn(fuseMegaFuseBonusByRaceKey, fuseMegaFuseBonusByRaceValue),

            fuseMoreXpByClass = getClassDicToReturn(fuseMoreXpByClassKey, fuseMoreXpByClassValue),
            fuseMoreXpByRace = getRaceDicToReturn(fuseMoreXpByRaceKey, fuseMoreXpByRaceValue),

            attackPvpAttackAllBonus = attackPvpAttackAllBonus,
            attackPvpAttackClassBonus = getClassDicToReturn(attackPvpAttackClassBonusKey, attackPvpAttackClassBonusValue),
            attackPvpAttackRaceBonus = getRaceDicToReturn(attackPvpAttackRaceBonusKey, attackPvpAttackRaceBonusValue),

            attackPvpDeffAllBonus = attackPvpDeffAllBonus,
            attackPvpDeffClassBonus = getClassDicToReturn(attackPvpDeffClassBonusKey, attackPvpDeffClassBonusValue),
            attackPvpDeffRaceBonus = getRaceDicToReturn(attackPvpDeffRaceBonusKey, attackPvpDeffRaceBonusValue),

            attackPvpHPAllBonus = attackPvpHPAllBonus,
            attackPvpHPClassBonus = getClassDicToReturn(attackPvpHPClassKey, attackPvpHPClassValue),
            attackPvpHPRaceBonus = getRaceDicToReturn(attackPvpHPRaceKey, attackPvpHPRaceValue),
           
            evolveMegaEvolveBonusByClass = getClassDicToReturn(evolveMegaEvolveBonusByClassKey, evolveMegaEvolveBonusByClassValue),
            evolveMegaEvolveBonusByRace = getRaceDicToReturn(evolveMegaEvolveBonusByRaceKey, evolveMegaEvolveBonusByRaceValue),

            evolveDiscountByClass = getClassDicToReturn(evolveDiscountByClassKey, evolveDiscountByClassValue),
            evolveDiscountByRace = getRaceDicToReturn(evolveDiscountByRaceKey, evolveDiscountByRaceValue),

            summonEssenseMultiply = getResourceTypeDicToReturn(summonEssenseMultiplyKey, summonEssenseMultiplyValue),
            summonLockRankUp = getIntIntDicToReturn(summonLockRankUpKey, summonLockRankUpValue),
            summonElitechanceModific = getIntDicToReturn(summonElitechanceModificKey, summonElitechanceModificValue),
            summonRefreshPrice = getIntDicToReturn(summonRefreshPriceKey, summonRefreshPriceValue),

            runePower = getItemDicToReturn(runePowerKey, runePowerValue),

            itemsPower = getStrDicToReturn(itemsPowerKey, itemsPowerValue),
            itemsPriceDiscout = getStrDicToReturn(itemsPriceDiscountKey, itemsPriceDiscountValue),

        };
    }

    /// <summary>
    /// Rebuilds a dictionary by pairing keys and val by index. If the key array is null, the result
    /// is an empty dictionary and the value array is ignored. Otherwise val must be non-null and at
    /// least as long as keys; values past keys.Length are dropped, and a key that appears twice
    /// makes Add throw ArgumentException. Example: keys of length 2 with val [0.5, 1.5] give a
    /// two-entry dictionary mapping the first key to 0.5 and the second to 1.5.
    /// </summary>
    private Dictionary<MonsterData.Race, float> getRaceDicToReturn(MonsterData.Race[] keys, float[] val) {
        Dictionary<MonsterData.Race, float> dicVal = new Dictionary<MonsterData.Race, float>();
        // Only keys is tested here, and the loop bound comes from keys alone.
        if (keys == null) {
            keys = new MonsterData.Race[0];
            val = new float[0];
        }

        for (int i = 0; i < keys.Length; i++) {
            dicVal.Add(keys[i], val[i]);
        }

        return dicVal;        
    }


    /// <summary>
    /// Same rebuild as getRaceDicToReturn for class-keyed pairs, with the same null fallback and
    /// the same length and duplicate rules.
    /// </summary>
    private Dictionary<MonsterData.Class, float> getClassDicToReturn(MonsterData.Class[] keys, float[] val) {
        Dictionary<MonsterData.Class, float> dicVal = new Dictionary<MonsterData.Class, float>();
        if (keys == null) {
            keys = new MonsterData.Class[0];
            val = new float[0];
        }

        for (int i = 0; i < keys.Length; i++) {
            dicVal.Add(keys[i], val[i]);
        }

        return dicVal;        
    }

    /// <summary>
    /// String-keyed rebuild; besides duplicates, a null string in keys makes Add throw
    /// ArgumentNullException.
    /// </summary>
    private Dictionary<string, float> getStrDicToReturn(string[] keys, float[] val) {
        Dictionary<string, float> dicVal = new Dictionary<string, float>();
        if (keys == null) {
            keys = new string[0];
            val = new float[0];
        }

        for (int i = 0; i < keys.Length; i++) {
            dicVal.Add(keys[i], val[i]);
        }
        return dicVal;
    }

    /// <summary>
    /// Int-keyed rebuild for the summon refresh-price and elite-chance pairs.
    /// </summary>
    private Dictionary<int, float> getIntDicToReturn(int[] keys, float[] val) {
        Dictionary<int, float> dicVal = new Dictionary<int, float>();
        if (keys == null) {
            keys = new int[0];
            val = new float[0];
        }

        for (int i = 0; i < keys.Length; i++) {
            dicVal.Add(keys[i], val[i]);
        }
        return dicVal;
    }

    /// <summary>
    /// Int-to-int rebuild for summonLockRankUp.
    /// </summary>
    private Dictionary<int, int> getIntIntDicToReturn(int[] keys, int[] val) {
        Dictionary<int, int> dicVal = new Dictionary<int, int>();
        if (keys == null) {
            keys = new int[0];
            val = new int[0];
        }

        for (int i = 0; i < keys.Length; i++) {
            dicVal.Add(keys[i], val[i]);
        }
        return dicVal;
    }

    /// <summary>
    /// ResourceType-keyed rebuild for summonEssenseMultiply.
    /// </summary>
    private Dictionary<ResourceType, float> getResourceTypeDicToReturn(ResourceType[] keys, float[] val) {
        Dictionary<ResourceType, float> dicVal = new Dictionary<ResourceType, float>();
        if (keys == null) {
            keys = new ResourceType[0];
            val = new float[0];
        }

        for (int i = 0; i < keys.Length; i++) {
            dicVal.Add(keys[i], val[i]);
        }
        return dicVal;
    }

    /// <summary>
    /// ItemData.ParameterType-keyed rebuild for runePower.
    /// </summary>
    private Dictionary<ItemData.ParameterType, float> getItemDicToReturn(ItemData.ParameterType[] keys, float[] val) {
        Dictionary<ItemData.ParameterType, float> dicVal = new Dictionary<ItemData.ParameterType, float>();
        if (keys == null) {
            keys = new ItemData.ParameterType[0];
            val = new float[0];
        }

        for (int i = 0; i < keys.Length; i++) {
            dicVal.Add(keys[i], val[i]);
        }
        return dicVal;
    }





    /// <summary>
    /// Lets a CastleBonusSaveData be used wherever a CastleBonusData is expected. Each conversion
    /// runs getCastleBonusData and so builds a new object with new dictionaries; a null save
    /// converts to null instead of throwing.
    /// </summary>
    public static implicit operator CastleBonusData(CastleBonusSaveData value) {
        if (value == null) {
            return null;
        }

        return value.getCastleBonusData();
    }

}
