/*
 * Holds one monster skill's data, parsed from text codes (type, trigger, modifiers, chances and
 * value strings), and answers combat and UI queries about it. The constructor turns string codes
 * into enums through the static GetSkillType, GetTriggerType and GetModifierType tables, and
 * FloatValues parses value strings such as "10" or "10%" on first use. Combat getters first check
 * the skill type, then roll the chance through IsChanceWithDifficulty, which scales it by the
 * difficulty setting outside multiplayer. Setting activateTurns above zero on an active skill
 * switches chance, Values and FloatValues to their active variants, and the description methods
 * set it briefly to show the active text. Description methods fill localized templates by
 * replacing placeholders such as %val1% and %trigger%.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


/// <summary>
/// Serializable so Unity can store the public fields; the parameterless constructor leaves every
/// list null and activateTurns at -1.
/// </summary>
[System.Serializable]
public class SkillData 
{
	/// <summary>
	/// Whom a skill applies to or requires; text codes map to these through GetModifierType, and NO
	/// means no restriction in IsActiveSkill.
	/// </summary>
	public enum ModifierType
	{
		NO,
		SELF,
		FRIENDS,
		ENEMIES,
		RANGED,
		MEELE,
		HUMAN,
		BEAST,
		DEMON,
        DEFENCE,
        HP,
        ATTACK,
        BUFF,
        HEAL,
        RANGE,
        WARLORD,
        EVO,
        BOSS,
        SUMMONSTER,
        REWARD_MONSTER,
        WALL,
        Orb,
        MiddleGender,
        Male,
        Female,
        ALL
	}
	
	/// <summary>
	/// Effect kind of a skill, also used as the stat or effect a BUFF, DEBUFF, STEAL, SWAP or
	/// similar skill works on through parameter_type, which is why stat and race names appear here.
	/// </summary>
	public enum SkillType
	{
		NO,
		CRIT,
		EVADE,
		BUFF,
		DEBUFF,
		VAMPIRIC,
		COUNTER_ATTACK,
		PIERCE,
		INSTANT_KILL,
		STUN,
		RETURN_DAMAGE,
		BLOCK,
		EXTRA_DAMAGE,
		HEALING,
		REGEN,
		MASS_ATTACK,
		REBORN,
		STEAL,
		ATTACK,
		DEFENCE,
		HEALTH,
		SPEED,
		CLEAVE,
        IMMUNE,
        STEAL_SKILL,
        ADD_SKILL,
		CHAIN_ATTACK,
        ATTACK_PLUS,
		MAX_HEALTH,
        BUFF_XP,
        FRIENDS,
        ENEMIES,
        RANGED,
        MEELE,
        HUMAN,
        BEAST,
        DEMON,
        TRANSFORM,
        SUMMON,
        HYPNOSES,
        SWAP,
        ANY,
        MAX_OF_ALL,
        LINE_ATTACK,
        AREA_DAMAGE,
        DOUBLE_ATTACK,
        PUSH_BACK,
        BLIND,
        FUSE,
        Orb,
        Sell,
        TRUE_STRIKE,
        ANTI_TRANSFORM,
        ANTI_STUN,
	}
	
	/// <summary>
	/// When a skill fires; AURA_1, AURA_2 and AURA all count as auras in IsAura, and aura or
	/// PASSIVE skills match any requested trigger in IsActiveSkill.
	/// </summary>
	public enum TriggerType
	{
		NO,
		ATTACK,
		UNDER_ATTACK,
		PASSIVE,
		AURA_1,
		AURA_2,
		START_TURN,
		DEATH,
        KILL,
        LOW_HP,
        AURA,
        FRIEND_DEATH,
        Fuse,
        Evolve,
        Sell,
    }

    /// <summary>
    /// Forms localization keys such as "#skill_name_&lt;id&gt;"; a skill built by GetAddSkill
    /// carries the negated id of its source.
    /// </summary>
    public int skill_id;
	public TriggerType trigger;
    /// <summary>
    /// Stays -1 unless set from outside; above zero on an active skill, chance, Values and
    /// FloatValues return the active variants, and AuraSkill rebuilds its cache whenever this value
    /// changes.
    /// </summary>
    public int activateTurns = -1;

    /// <summary>
    /// Turn window checked by IsActiveSkill during a battle: start is the first allowed turn count,
    /// end the last one (ignored when zero or less), and module a period the turn count must divide
    /// by (ignored when zero or less).
    /// </summary>
    public int startActingTurns;
    public int endActingTurns;
    public int moduleActingTurns;
    /// <summary>
    /// activateTurns value at which the cached AuraSkill was last built.
    /// </summary>
    public int lastAuraActivateTurns = -1;
    public ModifierType modifier;
	public SkillType skill_type;

	/// <summary>
	/// Base chance as a fraction where 1 means always; _activeChance is returned in its place while
	/// the active state holds.
	/// </summary>
	public float _chance;
    public float _activeChance;
    public float chance
    {
        get
        {
            if (isActiveSkill && activateTurns > 0)
            {
                return _activeChance;
            }
            return _chance;
        }
        set { _chance = value; } 
    }
    /// <summary>
    /// Chance used against bosses; any negative value means there is none, and
    /// IsChanceWithDifficulty then falls back to chance.
    /// </summary>
    public float bossChance;
	/// <summary>
	/// Raw value strings such as "10%" or a monster id; _ActiveValues is a copy with at most one
	/// cell replaced for the active state.
	/// </summary>
	public List<string> _Values;
    public List<string> _ActiveValues;
    public List<string> Values
    {
        get
        {
            if (isActiveSkill && activateTurns > 0)
            {
                return _ActiveValues;
            }

            return _Values;
        }
        set { _Values = value; }
    }
    public List<float> _FloatValues;
    public List<float> _FloatActiveValues;
    public bool isFromSet;
    /// <summary>
    /// Parses the matching string list through ValueToFloat once and caches it, e.g. Values ["10%",
    /// "3"] gives [0.1, 3]. The cache is rebuilt only while null or empty, so a later assignment to
    /// Values leaves the cached floats as they were.
    /// </summary>
    public List<float> FloatValues
    {
        get {

            if (isActiveSkill && activateTurns > 0)
            {
                if (_FloatActiveValues == null || _FloatActiveValues.Count == 0)
                {
                    _FloatActiveValues = new List<float>();
                    // The loop takes the base list's count; the constructor copies _ActiveValues
                    // from that same list, so both counts match.
                    for (int i = 0; i < _Values.Count; ++i)
                    {
                        _FloatActiveValues.Add(ValueToFloat(_ActiveValues[i]));
                    }
                }

                return _FloatActiveValues;
            }

            if (_FloatValues == null || _FloatValues.Count == 0)
            {
                _FloatValues = new List<float>();
                for (int i = 0; i < _Values.Count; ++i)
                {
                    _FloatValues.Add(ValueToFloat(_Values[i]));
                }
            }

            return _FloatValues; 
        }
    }

	public string parameter;
	/// <summary>
	/// Empty means no target restriction; target_modifier holds its decoded form.
	/// </summary>
	public string target;
	public ModifierType target_modifier;
	/// <summary>
	/// Set once in the constructor from whether the first and second value strings contain '%'.
	/// </summary>
	public bool is_procent;
	public bool is_procent_second;
	/// <summary>
	/// True for every skill type except DEBUFF.
	/// </summary>
	public bool buff_for_friends;
    /// <summary>
    /// True when the constructor received a positive activeTurns count; the IsActiveSkill method is
    /// separate and checks triggers instead.
    /// </summary>
    public bool isActiveSkill;
    public int activeTurns;
    /// <summary>
    /// Set only when the constructor replaced an active value cell.
    /// </summary>
    public bool isActiveSkillValued;
    public bool isRaceSkill;
    /// <summary>
    /// Chooses the sign of the difficulty scaling: enemy chances grow with the multiplier and
    /// friendly ones shrink.
    /// </summary>
    public bool is_enemy;

    public SkillData()
    {
    }

    /// <summary>
    /// Values must hold at least one entry, since Values[0] is read for is_procent. activeCell is
    /// 1-based: with values ["10%", "2"], activeCell 2 and activeValue "4" give _ActiveValues
    /// ["10%", "4"]; a cell of zero, below zero or past the end leaves the copy unchanged.
    /// </summary>
    public SkillData(int _id, SkillType _skill_type, string _parameter, TriggerType _trigger, ModifierType _modifier, float _chance, float _bossChance, List<string> _values, string _target = "", int activeCell = -1, string activeValue = "", float activeChance = -1, int _activeTurns = -1, int startActingTurns = -1, int endActingTurns = -1, int moduleActingTurns = -1)
    {
        skill_id = _id;
        trigger = _trigger;
        this.startActingTurns = startActingTurns;
        this.endActingTurns = endActingTurns;
        this.moduleActingTurns = moduleActingTurns;
        modifier = _modifier;
        skill_type = _skill_type;
        // Goes through the property setter, so it fills _chance.
        chance = _chance;
        _activeChance = activeChance;
        bossChance = _bossChance;
        Values = _values;
        // A separate list, so replacing an active cell never alters the base values.
        _ActiveValues = new List<string>(_values);
        if (activeCell <= _values.Count && activeCell > 0)
        {
            isActiveSkillValued = true;
            _ActiveValues[activeCell - 1] = activeValue;
        }
        activeTurns = _activeTurns;
        // activateTurns is still -1 at this point, so the reads of Values below see the base list.
        isActiveSkill = _activeTurns > 0;
        target = _target;
        // An empty target maps to ModifierType.NO, which IsActiveSkill treats as no restriction.
        target_modifier = GetModifierType(_target);
        buff_for_friends = skill_type != SkillType.DEBUFF;
        is_procent = Values[0].Contains("%");
        if (Values.Count < 2)
            is_procent_second = false;
        else
            is_procent_second = Values[1].Contains("%");
        parameter = _parameter;
    }

    public bool IsAura { get { return trigger == TriggerType.AURA_1 || trigger == TriggerType.AURA_2 || trigger == TriggerType.AURA; } }
    bool IsPassive { get { return trigger == TriggerType.PASSIVE; } }
    /// <summary>
    /// Types whose bonus in GetBonus and GetBossBonus is the chance itself rather than the first
    /// value.
    /// </summary>
    static SkillType[] chance_skills = new SkillType[]{
        SkillType.EVADE,
        SkillType.INSTANT_KILL,
        SkillType.STEAL_SKILL,
        SkillType.COUNTER_ATTACK,
        SkillType.TRUE_STRIKE,
        SkillType.ANTI_TRANSFORM,
        SkillType.ANTI_STUN,
    };

    bool IsChanceSkill { get { return Chance_Skills.Contains(skill_type); } }
    /// <summary>
    /// Static initializers run in textual order, so the array above exists before this list copies
    /// it.
    /// </summary>
    static List<SkillType> Chance_Skills = new List<SkillType>(chance_skills);

    /// <summary>
    /// Every ModifierType except NO and Orb.
    /// </summary>
    public static ModifierType[] All_Modifiers = new ModifierType[]{
        ModifierType.BEAST,
        ModifierType.DEMON,
        ModifierType.HUMAN,
        ModifierType.ENEMIES,
        ModifierType.FRIENDS,
        ModifierType.MEELE,
        ModifierType.RANGED,
        ModifierType.SELF,
        ModifierType.ATTACK,
        ModifierType.BOSS,
        ModifierType.BUFF,
        ModifierType.DEFENCE,
        ModifierType.EVO,
        ModifierType.HEAL,
        ModifierType.HP,
        ModifierType.RANGE,
        ModifierType.REWARD_MONSTER,
        ModifierType.SUMMONSTER,
        ModifierType.WALL,
        ModifierType.WARLORD,
        ModifierType.MiddleGender,
        ModifierType.Male,
        ModifierType.Female,
        ModifierType.ALL,
    };

    /// <summary>
    /// Fixed list of eight skill types exposed for other code.
    /// </summary>
    public static SkillType[] WallsImmunities = new SkillType[]
    {
        SkillType.STUN,
        SkillType.BLIND,
        SkillType.HEALING,
        SkillType.STEAL,
        SkillType.ADD_SKILL,
        SkillType.SWAP,
        SkillType.HYPNOSES,
        SkillType.PUSH_BACK
    };

    /// <summary>
    /// Cache for parameter_type; NO means not decoded yet.
    /// </summary>
    public SkillType _parameter_type;
    /// <summary>
    /// Decodes parameter through GetSkillType on first read, but only for the types listed; for any
    /// other type the result stays NO. A code that decodes to NO is decoded again on each read,
    /// with the same result.
    /// </summary>
    public SkillType parameter_type
    {
        get {

            if (_parameter_type == SkillType.NO)
            {
                switch (skill_type)
                {
                    case SkillType.IMMUNE:
                    case SkillType.ADD_SKILL:
                    case SkillType.ATTACK_PLUS:
                    case SkillType.BUFF_XP:
                    case SkillType.BUFF:
                    case SkillType.DEBUFF:
                    case SkillType.STEAL:
                    case SkillType.SWAP:
                        _parameter_type = GetSkillType(parameter);
                        break;
                }
            }

            return _parameter_type;
        }
    }

    public SkillData _AuraSkill;
    /// <summary>
    /// Turns an aura into a plain SELF skill for the unit it affects, rebuilt whenever
    /// activateTurns has changed since the last build so active values carry over. For a skill that
    /// is not an aura the cached field is returned as it is, null unless assigned from outside.
    /// </summary>
    public SkillData AuraSkill
    {
        get
        {
            if (_AuraSkill == null || lastAuraActivateTurns != activateTurns)
            {
                if (this.IsAura)
                {
                    lastAuraActivateTurns = activateTurns;
                    // ConvertAll copies the list, so negating a DEBUFF value below leaves this
                    // skill's own Values untouched.
                    List<string> values = this.Values.ConvertAll<string>(delegate(string v)
                    {
                        return v;
                    });

                    if (skill_type == SkillType.ADD_SKILL)
                    {
                        // ADD_SKILL keeps its own type and target but fires as PASSIVE.
                        _AuraSkill = new SkillData(skill_id, skill_type, parameter, TriggerType.PASSIVE, ModifierType.SELF, chance, bossChance, values, target, -1);
                    }
                    else if (skill_type == SkillType.BUFF_XP)
                    {
                        // BUFF_XP keeps its type, trigger and target; only the modifier changes to
                        // SELF.
                        _AuraSkill = new SkillData(skill_id, skill_type, parameter, trigger, ModifierType.SELF, chance, bossChance, values, target, -1);
                    }
                    else
                    {
                        if (skill_type == SkillType.DEBUFF)
                        {
                            // E.g. "10%" becomes "-10%", so the plain stat skill built below
                            // lowers the stat instead of raising it.
                            values[0] = "-" + values[0];
                        }

                        // Other auras become a skill of their parameter type, e.g. an aura BUFF
                        // with parameter "attack" becomes an ATTACK skill; no target is passed, so
                        // the result has an empty target.
                        _AuraSkill = new SkillData(skill_id, parameter_type, parameter, trigger, ModifierType.SELF, chance, bossChance, values);
                    }
                }
            }

            return _AuraSkill;
        }
    }

    public override string ToString ()
	{
		// Reads chance and Values through their properties, so the text shows whichever state,
		// base or active, is current.
		string str = "SkillData: " + skill_type + ", trigger: "+ trigger +", modifier: "+ modifier+ ", trget_modifier: "+ target_modifier+ ", chance: "+ chance + " ";
		for (int i = 0; i < Values.Count; ++i)
			str += "Val_" + i + ": " + Values[i];

		return str;
	}

    public override bool Equals(object obj)
    {
        // A non-SkillData argument becomes null through "as" and compares unequal, since this
        // instance is never null.
        return this == obj as SkillData;
    }
    public override int GetHashCode()
    {
        //7*skill_id+7*modifier+11*_target
        int hash = 13;
        // Every field mixed in here is also compared by ==, so two skills that compare equal
        // always hash alike.
        hash = (hash * 7) + skill_id.GetHashCode();
        hash = (hash * 7) + modifier.GetHashCode();
        hash = (hash * 11) + target.GetHashCode();
        return hash;
    }

    /// <summary>
    /// Shallow copy: the value lists are shared with the original.
    /// </summary>
    public SkillData Clone()
    {
        // MemberwiseClone also shares the cached float lists and the _AuraSkill reference;
        // rebuilding AuraSkill on the copy replaces only the copy's reference.
        return (SkillData)MemberwiseClone();
    }

    public SkillData GetAddSkill()
    {
        // Returns the skill an ADD_SKILL grants, or null for any other type. Values needs at least
        // four entries: [0] the granted chance, [1] ';'-separated granted values, [2]
        // ';'-separated modifier and optional target, [3] a trigger code or the granted parameter.
        SkillData add_skill = null;

        if (skill_type == SkillType.ADD_SKILL)
        {
            // These locals shadow the fields of the same name, which is why the source lists below
            // are reached through "this.".
            SkillType skill_type = parameter_type;
            // E.g. "50%" yields a granted chance of 0.5.
            float grantedChance = FloatValues[0];
            List<string> Values = new List<string>();
            Values.AddRange(this.Values[1].Split(';'));
            string[] modifiers = this.Values[2].ToString().Split(';');
            ModifierType modifier = GetModifierType(modifiers[0]);
           
            // parameter takes either the form "type;param" or a single code; the two branches
            // below handle each.
            string[] skill_strs = parameter.Split(';');
            string grantedParameter = string.Empty;

            TriggerType trigger = TriggerType.NO;
            string target_c = string.Empty;
            int asTurns = -1;
            int esTurns = -1;
            int msTurns = -1;
            // E.g. parameter "stun;attack" with Values[3] "attack:s2" grants a STUN skill with
            // parameter "attack", trigger ATTACK and startActingTurns 2.
            if(skill_strs.Length > 1)
            {
                grantedParameter = skill_strs[1];
                skill_type = GetSkillType(skill_strs[0]);
                string[] trig = this.Values[3].Split(':');
                trigger = GetTriggerType(trig[0]);
                if(trig.Length > 1)
                {
                    string turns = trig[1];
                    // The letter after ':' picks start, end or module turns; int.Parse throws if
                    // the rest is not a whole number.
                    if(turns[0] == 's')
                     asTurns = int.Parse(turns.Substring(1));
                     else
                     if(turns[0] == 'e')
                         esTurns = int.Parse(turns.Substring(1));
                    else
                         if(turns[0] == 'm')
                        msTurns = int.Parse(turns.Substring(1));
                }
                
                // The target after the modifier is only read in the two-part form.
                if(modifiers.Length > 1)
                {
                  target_c  = modifiers[1];  
                }
               
            }
            else
            {
                // Single-code form: the granted type is parameter_type, Values[3] becomes its
                // parameter, and GetTriggerForAddSkill picks a default trigger.
                grantedParameter = this.Values[3].ToString();
                trigger = GetTriggerForAddSkill();
            }

            // Passing -1 for activeCell, activeChance and activeTurns gives the granted skill no
            // active variants.
            add_skill = new SkillData(-this.skill_id, skill_type, grantedParameter, trigger, modifier, grantedChance, bossChance, Values, target_c,-1, string.Empty, -1, -1, asTurns, esTurns, msTurns);
            add_skill.is_enemy = this.is_enemy;
        }

        return add_skill;
    }
    public Vector2 GetMassAttackProcentAndTargets()
    {
        // Yields the first two values only when the type matches and the roll succeeds; otherwise
        // (0,0), so a failed roll looks the same as two zero values.
        if (skill_type != SkillType.MASS_ATTACK)
            return Vector2.zero;

        bool complete = IsChanceWithDifficulty();
        if (!complete)
            return Vector2.zero;

        return new Vector2(FloatValues[0], FloatValues[1]);
    }
    public Vector2 GetTransformIdAndTurns(bool isBoss = false)
    {
        if (skill_type != SkillType.TRANSFORM)
            return Vector2.zero;
        // The boss chance is rolled only for a boss with a boss chance set; otherwise the normal
        // chance.
        bool isBossChance = isBoss && bossChance >= 0;
        bool complete = IsChanceWithDifficulty(isBossChance);
        if (!complete)
            return Vector2.zero;

        return new Vector2(FloatValues[0], FloatValues[1]);
    }
    public Vector2 GetSummonIdAndTurns(bool isBoss = false)
    {
        if (skill_type != SkillType.SUMMON)
            return Vector2.zero;

        // isBoss is passed as is; IsChanceWithDifficulty itself falls back to chance when
        // bossChance is negative, so the outcome matches the guarded form used by the neighbouring
        // getters.
        bool complete = IsChanceWithDifficulty(isBoss);
        if (!complete)
            return Vector2.zero;

        return new Vector2(FloatValues[0], FloatValues[1]);
    }
    public Vector2 GetBlindProcentAndTurns(bool isBoss = false)
    {
        if (skill_type != SkillType.BLIND)
            return Vector2.zero;

        bool complete = IsChanceWithDifficulty(isBoss && bossChance >= 0);
        if (!complete)
            return Vector2.zero;

        return new Vector2(FloatValues[0], FloatValues[1]);
    }
    public int RebornCount()
    {
        // No chance roll here; the second value is truncated, e.g. "2" gives 2.
        if (skill_type != SkillType.REBORN)
            return 0;

        return (int)FloatValues[1];
    }

    public float GetStealBonus(SkillType steal_type , bool fromBoss = false)
    {
        float bonus = 0;
        // Only a STEAL skill whose parameter decodes to the requested type can give a bonus; a
        // failed roll gives 0.
        if (skill_type == SkillType.STEAL && steal_type == parameter_type)
        {
            bool complete = IsChanceWithDifficulty(fromBoss);
            if (complete)
                bonus = FloatValues[0];
        }

        return bonus;
    }

    public float GetBonus(SkillType bonus_type)
    {
        // Matches either the skill's own type or, for BUFF and DEBUFF, its parameter type. E.g.
        // EVADE with chance 0.3 returns 0.3 on success, a BUFF of "attack" with "10%" returns 0.1,
        // and the same DEBUFF returns -0.1.
        float bonus = 0;
        bool isBuffDebuff = skill_type == SkillType.BUFF || skill_type == SkillType.DEBUFF ;

        if (skill_type == bonus_type || isBuffDebuff && parameter_type == bonus_type)
        {
            bool complete = IsChanceWithDifficulty();

            if (complete)
            {
                // IsChanceSkill looks at skill_type, so a BUFF whose parameter is evade still
                // yields FloatValues[0].
                bonus = IsChanceSkill ? chance :  FloatValues[0]; 
                if (skill_type == SkillType.DEBUFF)
                    bonus = -bonus;
            }
        }

        return bonus;
    }
    public float GetBossBonus(SkillType bonus_type)
    {
        float bonus = 0;
        bool isBuffDebuff = skill_type == SkillType.BUFF || skill_type == SkillType.DEBUFF;

        if (skill_type == bonus_type || isBuffDebuff && parameter_type == bonus_type)
        {
            // The boss roll is used only when bossChance is zero or above.
            bool complete = IsChanceWithDifficulty(bossChance >= 0);

            if (complete)
            {
                // A chance skill reports bossChance when set, e.g. bossChance 0.2 returns 0.2 even
                // when chance is 0.5.
                bonus = IsChanceSkill ? (bossChance >= 0 ? bossChance : chance) : FloatValues[0]; 
                if (skill_type == SkillType.DEBUFF)
                    bonus = -bonus;
            }
        }

        return bonus;
    }
    
    public float GetBuffBonus(SkillType bonus_buff_type , List<ModifierType> targetModifiers , TriggerType buff_trigger = TriggerType.NO)
    {
        // Only BUFF and DEBUFF skills whose parameter type matches count; a buff_trigger of NO
        // matches any trigger, and an empty target matches any target list.
        float bonus = 0;
        bool isBuff = skill_type == SkillType.BUFF || skill_type == SkillType.DEBUFF;
        bool trigger = buff_trigger == TriggerType.NO || buff_trigger == this.trigger;
        // When target is empty the Contains call is skipped, so targetModifiers may then be null.
        bool isMod = string.Empty == target || targetModifiers.Contains(target_modifier);

        if (isBuff && trigger && isMod && bonus_buff_type == parameter_type)
        {
            bool complete = IsChanceWithDifficulty();

            if (complete)
                bonus = FloatValues[0]; 

            // The sign flip runs even after a failed roll; the result is then -0, which compares
            // equal to 0.
            if (skill_type == SkillType.DEBUFF)
                bonus = -bonus;
        }

        return bonus;
    }

    public float GetBossBuffBonus(SkillType bonus_buff_type, List<ModifierType> targetModifiers, TriggerType buff_trigger = TriggerType.NO)
    {
        float bonus = 0;
        bool isBuff = skill_type == SkillType.BUFF || skill_type == SkillType.DEBUFF;
        bool trigger = buff_trigger == TriggerType.NO || buff_trigger == this.trigger;
        bool isMod = string.Empty == target || targetModifiers.Contains(target_modifier);

        if (isBuff && trigger && isMod && bonus_buff_type == parameter_type)
        {
            // A bossChance of exactly 0 never grants the bonus; a negative one falls back to the
            // normal chance.
            bool complete = IsChanceWithDifficulty(bossChance >= 0) && bossChance != 0;

            if (complete)
                bonus = FloatValues[0];

            if (skill_type == SkillType.DEBUFF)
                bonus = -bonus;
        }

        return bonus;
    }

    public ItemData.ParameterType SwapStat()
    {
        // Maps a SWAP skill's parameter type to the matching item stat; other types, and non-SWAP
        // skills, give NO_PARAMETER.
        ItemData.ParameterType par = ItemData.ParameterType.NO_PARAMETER;
        if (skill_type == SkillType.SWAP)
        {
            switch (parameter_type)
            {
                case SkillType.ATTACK:
                    par = ItemData.ParameterType.ATTACK;
                    break;

                case SkillType.DEFENCE:
                    par = ItemData.ParameterType.DEFENCE;
                    break;

                case SkillType.REGEN:
                    par = ItemData.ParameterType.REGEN;
                    break;

                case SkillType.SPEED:
                    par = ItemData.ParameterType.SPEED;
                    break;

                case SkillType.HEALTH:
                    par = ItemData.ParameterType.HP;
                    break;
                    
                case SkillType.MAX_HEALTH:
                    par = ItemData.ParameterType.MAX_HP;
                    break;

                default:
                    break;
            }
        }
        return par;
    }

	public float GetSecondBonus(SkillType bonus_type)
	{
		// No chance roll; returns the second value, so the skill needs at least two value strings
		// when the type matches.
		float bonus = 0;
        bool isBuffDebuff = skill_type == SkillType.BUFF || skill_type == SkillType.DEBUFF;
        
		if (skill_type == bonus_type || isBuffDebuff && parameter_type == bonus_type )
		{
			bonus = FloatValues[1];
			if (skill_type == SkillType.DEBUFF)
				bonus = -bonus;
		}

		return bonus;
	}
    //0/100
	public static float GetChance(string chance_str)
	{
		// The text before the first '%' is parsed with invariant culture and divided by 100
		// whether or not a '%' was present, so "25%" and "25" both give 0.25; text that fails to
		// parse gives 1.
		float chance = 0;

		chance_str = chance_str.Split('%')[0];
		if (float.TryParse(chance_str, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out chance)) {
			chance /= 100;	
		} else {
			chance = 1;
		}

		return chance;
	}
    //10 , 10% -> 10 ,0.1
	public float ValueToFloat(string str_val)
	{
		// Invariant culture fixes '.' as the decimal mark; text that fails to parse, such as
		// "abc%", returns 0.
		float val = 0;
		bool is_procent = str_val.IndexOf('%') != -1;
		if (is_procent) {
			str_val = str_val.Split ('%')[0];
		}

		if (float.TryParse(str_val, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val)) {
			if (is_procent) {
				val /= 100 ;
			}

			return val;
		} else {
			return 0;
		}

	}

    public string GetName()
    {
        // Looks up the skill name by id, e.g. "#skill_name_12".
        return Localization.instance.Get("#skill_name_" + skill_id);
    }
    
	public string GetTriggerText()
	{
		// The key uses the enum name, e.g. "#trigger_ATTACK"; NO gives an empty string.
		if (trigger != TriggerType.NO)
			return Localization.instance.Get("#trigger_" + trigger);
		else
			return string.Empty;
	}

    public string getActiveDescription(MonsterData monster)
    {
        // Otherwise activateTurns is set to 1 just for the description call so Values and chance
        // read the active variants, then set back to -1.
        if (!isActiveSkill || activateTurns > 0)
            return GetDescription(monster);

        activateTurns = 1;
        string descr = GetDescription(monster);
        activateTurns = -1;

        return descr;
    }

    public string GetAddedDescr(MonsterData monster)
    {
        // Uses the "#skill_added_<type>" template when localized, as the text for a skill granted
        // by ADD_SKILL, otherwise the normal description.
        if (Localization.instance.HasKey("#skill_added_" + GetStringBySkillType(skill_type)))
            return GetDescription(monster, Localization.instance.Get("#skill_added_" + GetStringBySkillType(skill_type)));
        return GetDescription(monster);
    }
	public string GetDescription(MonsterData monster = null, string affected_string = "")
	{
        // Template choice, later steps winning: the generic type key, then a key for this
        // skill_id, then affected_string, then the ADD_SKILL "100%" variant, then the
        // summon-on-kill text.
        string descr = Localization.instance.Get("#skill_" + GetStringBySkillType(skill_type));

        if (Localization.instance.HasKey("#skill_" + skill_id))
            descr = Localization.instance.Get("#skill_" + skill_id);

        if (affected_string != string.Empty)
            descr = affected_string;

        if (skill_type == SkillType.ADD_SKILL && Values[0] == "100%")
        {
            descr = Localization.instance.Get("#skill_" + GetStringBySkillType(skill_type) + "_100");
        }

        if (skill_type == SkillType.SUMMON && trigger == TriggerType.KILL)
        {
            descr = Localization.instance.Get("#skill_summon_kill");
        }

		// Placeholders in localized templates; any left without a matching value stay in the text.
		string trigger_template = "%trigger%";
		string modifier_template = "%modifier%";
		string par_template = "%parameter%";
		string target_template = "%target%";
		string val1_template = "%val1%";
		string val2_template = "%val2%";
		string val3_template = "%val3%";
        string atk_template = "%atk%";
        string fuse_xp_template = "%fuse_xp%";
        string sell_price_template = "%sell_price%";

		// The val names do not follow placeholder order: val1_str fills %trigger%, val3_str
		// %modifier% and val2_str %parameter%.
		string val1_str = Localization.instance.Get("#trigger_" + trigger);
		string val3_str = Localization.instance.Get("#modifier_" + modifier);

        if(modifier == ModifierType.SELF && skill_type == SkillType.TRANSFORM)
            val3_str = Localization.instance.Get("#modifier_" + modifier + "_" + skill_type);

		string val2_str = skill_type == SkillType.BUFF_XP ? Localization.instance.Get("#modifier_" + parameter_type) : Localization.instance.Get("#" + parameter);
		string target_str =  (target == string.Empty) ? string.Empty : Localization.instance.Get("#target_" + target);

        // An AURA trigger removes "%trigger% " including its trailing space; any other trigger
        // inserts its lowercased localized text.
        descr = trigger == TriggerType.AURA ? descr.Replace(trigger_template + " ", string.Empty) : descr.Replace(trigger_template, val1_str.ToLower());
		descr = descr.Replace(modifier_template, val3_str);
		descr = descr.Replace(target_template, target_str);

		string val1_mod = Values.Count > 0 ? Values [0] : string.Empty;

		// For TRANSFORM and SUMMON the first value is a monster id shown by name; zero or below on
		// a TRANSFORM names the killer or victim for DEATH and KILL triggers, and a value that is
		// not an integer shows nothing.
		if (skill_type == SkillType.TRANSFORM || skill_type == SkillType.SUMMON)
		{
			int m_id;
			bool result = int.TryParse(Values [0], out m_id);
			if (result)
			{
				if (m_id > 0)
				{
					val1_mod = Localization.instance.Get("#monster_name_" + m_id);
				}
				else if (skill_type == SkillType.TRANSFORM)
				{
					if (trigger == TriggerType.DEATH)
						val1_mod = Localization.instance.Get("#murderer");
					else if (trigger == TriggerType.KILL)
						val1_mod = Localization.instance.Get("#victum");
				}
				
			}
			else
			{
				val1_mod = string.Empty;
			}
		}
		else if (skill_type == SkillType.CRIT)
		{
			int crit_chance;
			// E.g. "150%" parses to 150 and shows as "1.5x"; a value such as "1.5" fails the
			// integer parse and keeps its raw text.
			bool result = int.TryParse(Values [0].Split('%')[0], out crit_chance);
			if (result)
			{
				val1_mod = crit_chance / 100f + "x";
			}
		}
        else if (skill_type == SkillType.Orb)
        {
            // The parsed value is scaled by 100 and truncated, e.g. a value parsing to 0.25 shows
            // as "25".
            float procent = MyUtil.ParseStringToFloat(Values[0]) * 100;
            val1_mod = (int)procent + "";
        }

		// Each value placeholder is filled only when that value exists.
		if (Values.Count > 0)
			descr = descr.Replace(val1_template, val1_mod);
		if (Values.Count > 1)
			descr = descr.Replace(val2_template, Values[1]);
		if (Values.Count > 2)
			descr = descr.Replace(val3_template, Values[2]);

		if (!string.IsNullOrEmpty(parameter))
			descr = descr.Replace(par_template, val2_str);


        // Placeholders that need monster stats are filled only when a monster is given.
        if (monster != null)
        {
            if (skill_type == SkillType.HEALING)
            {
                List<ModifierType> selfBuffs = new List<ModifierType>();
                selfBuffs.Add(ModifierType.SELF);
                // Single-player battles take the level's enchantment effect; PvP battles with
                // buffs added scale base attack by the long-battle multiplier plus the PvP scale.
                bool inField = FieldController.inField && !FieldController.isMultiplayer;
                bool isPvp = FieldController.inField && FieldController.isPVPBuffsAdded;
                int ench_val = 0;
                if (inField)
                {
                    ench_val = UserDataStorage.currentLevel.getEnchantmentEffect(SkillType.ATTACK, monster, false);
                }
                else if (isPvp)
                { 
                    ench_val = ( (int)((int)monster.attack * (Constants.PVP_LONG_BATTLE_ATTACK_MULT + FieldController.PvPBuffsScale) ) + 0);
                }
                int active = (int)monster.GetActiveBonus((int)monster.attack, SkillType.ATTACK, TriggerType.NO, selfBuffs, monster.Immunities(), false, false);
                // Shown attack is base attack plus buff, self active bonus, enchantment or PvP
                // term, and the inborn modifier when present, e.g. 100 + 10 + 5 + 20 + 0 = 135.
                int atkVal = (int)monster.attack + monster.attack_buff + active + ench_val + (monster.inbornModificator != null ? (int)monster.inbornModificator.attack_modifier : 0);
                descr = descr.Replace(atk_template, atkVal.ToString());
            }
            else if(skill_type == SkillType.FUSE)
            {
                descr = descr.Replace(fuse_xp_template, monster.GetFuseExp(MonsterData.Race.NO).ToString());
            }
            else if (skill_type == SkillType.Sell)
            {
                descr = descr.Replace(sell_price_template, monster.GetSellPrice().ToString());
            }
           

        }

        // A granted skill's description is lowercased and inserted at %skill%.
        SkillData add_skill = GetAddSkill();
        if (add_skill != null)
        {
            string skill_template = "%skill%";
            string add_descr = add_skill.GetAddedDescr(monster);
            descr = descr.Replace(skill_template, add_descr.ToLower());
        }

		// Each pair of spaces left by empty placeholders becomes one; three spaces in a row become
		// two.
		descr = descr.Replace("  ", " ");
        // A leading '[' is taken as an 8-character prefix and the ninth character is capitalized,
        // so such text must be at least 9 characters; other text must not be empty.
        if (descr.Substring(0, 1) == "[")
        {
            descr = descr.Substring(0, 8) + descr.Substring(8, 1).ToUpper() + descr.Substring(9);
        }
        else
            descr = descr.Substring(0, 1).ToUpper() + descr.Substring(1);

        return descr;
	}

    public string GetThirdPersonDescription(MonsterData monster,bool isFriendly = true)
    {
        // Same template filling as GetDescription, but %trigger% becomes a friendly or enemy unit
        // phrase naming the monster, so monster must not be null; affected_string, Orb values and
        // monster stat placeholders are not handled here.
        string descr = Localization.instance.Get("#skill_" + GetStringBySkillType(skill_type));

        if (Localization.instance.HasKey("#skill_" + skill_id))
            descr = Localization.instance.Get("#skill_" + skill_id);

        string trigger_template = "%trigger%";
        string modifier_template = "%modifier%";
        string par_template = "%parameter%";
        string target_template = "%target%";
        string val1_template = "%val1%";
        string val2_template = "%val2%";
        string val3_template = "%val3%";

        string faction_responce = isFriendly ? Localization.instance.Get("#friendly_unit") : Localization.instance.Get("#enemy_unit");
        string trigger_str = faction_responce.Replace("%name%", monster.GetName());
        string modifier_str = Localization.instance.Get("#modifier_" + modifier);

        if (modifier == ModifierType.SELF && skill_type == SkillType.TRANSFORM)
            modifier_str = Localization.instance.Get("#modifier_" + modifier + "_" + skill_type);

        string parValStr = skill_type == SkillType.BUFF_XP ? Localization.instance.Get("#modifier_" + parameter_type) : Localization.instance.Get("#" + parameter);
        string target_str = (target == string.Empty) ? string.Empty : Localization.instance.Get("#target_" + target);
        descr = descr.Replace(trigger_template, trigger_str.ToLower());
        descr = descr.Replace(modifier_template, modifier_str);
        descr = descr.Replace(target_template, target_str);

        string val1_mod = Values.Count > 0 ?  Values[0].ToString() : string.Empty;
        if (skill_type == SkillType.TRANSFORM || skill_type == SkillType.SUMMON)
        {
            int m_id = 0;
            bool result = int.TryParse(Values[0], out m_id);
            if (result)
            {
                if (m_id > 0)
                {
                    val1_mod = Localization.instance.Get("#monster_name_" + m_id);
                }
                else if (skill_type == SkillType.TRANSFORM)
                {
                    if (trigger == TriggerType.DEATH)
                        val1_mod = Localization.instance.Get("#murderer");
                    else if (trigger == TriggerType.KILL)
                        val1_mod = Localization.instance.Get("#victum");
                }

            }
            else
            {
                val1_mod = string.Empty;
            }
        }
        else if (skill_type == SkillType.CRIT)
        {
            int crit_chance = 0;
            bool result = int.TryParse(Values[0].Split('%')[0], out crit_chance);
            if (result)
            {
                val1_mod = crit_chance / 100f + "x";
            }
        }

        if (Values.Count > 0)
            descr = descr.Replace(val1_template, val1_mod);
        if (Values.Count > 1)
            descr = descr.Replace(val2_template, Values[1].ToString());
        if (Values.Count > 2)
            descr = descr.Replace(val3_template, Values[2].ToString());

        if (!string.IsNullOrEmpty(parameter))
            descr = descr.Replace(par_template, parValStr);
        SkillData add_skill = GetAddSkill();
        if (add_skill != null)
        {
            string skill_template = "%skill%";
            // Uses GetDescription rather than GetAddedDescr, so the "#skill_added_" template is
            // not used in this text.
            string add_descr = add_skill.GetDescription(monster);
            descr = descr.Replace(skill_template, add_descr.ToLower());
        }

        descr = descr.Replace("  ", " ");
        if (descr.Substring(0, 1) == "[")
        {
            descr = descr.Substring(0, 8) + descr.Substring(8, 1).ToUpper() + descr.Substring(9);
        }
        else
            descr = descr.Substring(0, 1).ToUpper() + descr.Substring(1);

        return descr;
    }

    public string GetActiveChanceDescription()
    {
        // As in getActiveDescription, activateTurns is set to 1 only for the call so chance reads
        // the active value.
        if (!isActiveSkill || activateTurns > 0)
            return GetChanceDescription();

        activateTurns = 1;
        string descr = GetChanceDescription();
        activateTurns = -1;

        return descr;
    }
    public string GetChanceDescription()
    {
        string chanceDescr = string.Empty;

        // E.g. chance 0.35 inserts "35"; a chance of 1 or more adds no chance text.
        chanceDescr = chance < 1 ? Localization.instance.Get("#skill_chance").Replace("%chance%", Mathf.RoundToInt(chance * 100).ToString()) : string.Empty;

        // With chance 0.35 and bossChance 0.5 the result is the chance text, a space, then the
        // boss text with "50".
        if (bossChance >= 0)
        {
            chanceDescr = chanceDescr + " " + Localization.instance.Get("#skill_boss_chance").Replace("%boss_chance%", Mathf.RoundToInt(bossChance * 100).ToString());
        }

        // With chance 1 and bossChance 0.5 only the boss-only text remains; with chance 1 and
        // bossChance -1 the result is empty.
        if (chance >= 1 && bossChance >= 0)
        {
            chanceDescr = Localization.instance.Get("#skill_boss_only_chance").Replace("%boss_chance%", Mathf.RoundToInt(bossChance * 100).ToString());
        }

        return chanceDescr;
    }

    public string GetOnlyChanceDescription(string affected_string = "")
    {
        string val = affected_string == string.Empty ? Localization.instance.Get("#skill_chance") : affected_string;
        // When chance is 1 or more this returns affected_string unchanged, empty by default.
        return chance < 1 ? val.Replace("%chance%", Mathf.RoundToInt(chance * 100).ToString()) : affected_string;
    }

    public string GetOnlyDelayDescription(string affected_string = "")
    {
        string val = affected_string == string.Empty ? Localization.instance.Get("#skill_delay") : affected_string;
        // startActingTurns is inserted as is, including its default -1; the two methods below do
        // the same for end and module turns.
        return val.Replace("%delay%", (startActingTurns + ""));
    }
    public string GetOnlyEndsDescription(string affected_string = "")
    {
        string val = affected_string == string.Empty ? Localization.instance.Get("#skill_ends") : affected_string;
        return val.Replace("%ends%", (endActingTurns + ""));
    }
    public string GetOnlyModuleDescription(string affected_string = "")
    {
        string val = affected_string == string.Empty ? Localization.instance.Get("#skill_module") : affected_string;
        return val.Replace("%module%", (moduleActingTurns + ""));
    }

    public string GetOnlyBossDescription()
    {
        // Only a boss chance from 0 up to but not including 1 gets text.
        return bossChance < 1 && bossChance >= 0 ? Localization.instance.Get("#skill_boss_only_chance").Replace("%boss_chance%", Mathf.RoundToInt(bossChance * 100).ToString()) : string.Empty;
    }
    public bool ShouldShowChanceInfo()
    {
        // && binds tighter than ||, so this is true when chance is below 1 or the boss chance lies
        // in [0, 1).
        return chance < 1 || bossChance < 1 && bossChance >= 0;
    }

    public bool ShouldShowOnlyChanceInfo()
    {
        return chance < 1;
    }
    public bool ShouldShowBossChanceInfo()
    {
        return bossChance < 1 && bossChance >= 0;
    }

    public bool IsActiveSkill(SkillData.TriggerType cur_trigger, List<ModifierType> cur_modifiers, bool low_hp)
    {
        // Checks whether this skill applies now: the trigger must match, or the skill is passive
        // or an aura, or it is a LOW_HP skill with low_hp set.
        bool isLowHp = trigger == TriggerType.LOW_HP && low_hp;
        bool isAura = trigger == SkillData.TriggerType.PASSIVE || trigger == SkillData.TriggerType.AURA_1 || trigger == SkillData.TriggerType.AURA_2 || trigger == SkillData.TriggerType.AURA;
        bool trig = trigger == cur_trigger || isAura  || isLowHp;

        if (!trig) return false;

        //Skill delay processing
        if (FieldController.inField)
        {
            // E.g. start 2, end 5, module 2 leave the skill active at turn counts 2 and 4 only;
            // the default -1 values block nothing.
            if (startActingTurns > FieldController.skillTurnsCount) return false;
            if (endActingTurns > 0 && FieldController.skillTurnsCount > endActingTurns) return false;
            if (moduleActingTurns > 0 && FieldController.skillTurnsCount % moduleActingTurns != 0) return false;
        }


        // The unit's modifiers must include this skill's modifier unless it is NO.
        bool mod = modifier == ModifierType.NO || cur_modifiers.Contains(modifier);

        if (!mod) return false;

        // BUFF skills skip the target check; every other type also needs target_modifier among the
        // unit's modifiers unless it is NO.
        if (skill_type != SkillData.SkillType.BUFF)
        {
            bool targ = target_modifier == ModifierType.NO || cur_modifiers.Contains(target_modifier);
            if (!targ) return false;
        }

        return true;
    }
    
    private SkillData.TriggerType GetTriggerForAddSkill()
    {
        // Default trigger for a granted skill given in single-code form, chosen by its type;
        // ANTI_TRANSFORM and unlisted types get NO.
        TriggerType t = TriggerType.NO;

        switch (parameter_type)
        {
            case SkillType.CRIT:
            case SkillType.BUFF:
            case SkillType.DEBUFF:
            case SkillType.PIERCE:
            case SkillType.INSTANT_KILL:
            case SkillType.STUN:
            case SkillType.EXTRA_DAMAGE:
            case SkillType.MASS_ATTACK:
            case SkillType.STEAL:
            case SkillType.CLEAVE:
            case SkillType.CHAIN_ATTACK:
            case SkillType.ATTACK_PLUS:
            case SkillType.HYPNOSES:
            case SkillType.LINE_ATTACK:
            case SkillType.DOUBLE_ATTACK:
            case SkillType.PUSH_BACK:
            case SkillType.BLIND:
            case SkillType.TRUE_STRIKE:
            case SkillType.ANTI_STUN:
                t = TriggerType.ATTACK;
                break;
            case SkillType.ANTI_TRANSFORM:
                t = TriggerType.NO;
                break;
            case SkillType.REBORN:
            case SkillType.TRANSFORM:
            case SkillType.AREA_DAMAGE:
                t = TriggerType.DEATH;
                break;
            case SkillType.EVADE:
            case SkillType.COUNTER_ATTACK:
            case SkillType.RETURN_DAMAGE:
            case SkillType.BLOCK:
                t = TriggerType.UNDER_ATTACK;
                break;
            case SkillType.REGEN:
            case SkillType.IMMUNE:
                t = TriggerType.PASSIVE;
                break;
            case SkillType.HEALING:
            case SkillType.SUMMON:
                t = TriggerType.START_TURN;
                break;
            case SkillType.BUFF_XP:
                t = TriggerType.AURA_2;
                break;
            case SkillType.SWAP:
                t = TriggerType.KILL;
                break;
         }

        return t;
    }


    public static TriggerType GetTriggerType(string trigger_str)
    { 
        // Unknown codes give NO; "turn" is an alias of "start_turn" and "lowhp" of "low_hp".
        TriggerType trigger = TriggerType.NO;
        switch (trigger_str)
        {
            case "attack": trigger = TriggerType.ATTACK; break;
            case "attacked": trigger = TriggerType.UNDER_ATTACK; break;
            case "passive": trigger = TriggerType.PASSIVE; break;
            case "aura": trigger = TriggerType.AURA; break;
            case "aura1": trigger = TriggerType.AURA_1; break;
            case "aura2": trigger = TriggerType.AURA_2; break;
            case "start_turn": trigger = TriggerType.START_TURN; break;
            case "turn" : trigger = TriggerType.START_TURN; break;
            case "death": trigger = TriggerType.DEATH; break;
            case "kill": trigger = TriggerType.KILL; break;
            case "death_friend": trigger = TriggerType.FRIEND_DEATH; break;
            case "lowhp" : 
            case "low_hp": trigger = TriggerType.LOW_HP; break;
            case "fuse": trigger = TriggerType.Fuse; break;
            case "evolve": trigger = TriggerType.Evolve; break;
            case "sell": trigger = TriggerType.Sell; break;
            default:
                break;
        }
        return trigger;
    }


    public static ModifierType GetModifierType(string modifier_str)
    {
		// Unknown or empty codes give NO; there is no code for HEAL or Orb.
		ModifierType modifier = ModifierType.NO;
		switch (modifier_str)
		{
		case "self": modifier = SkillData.ModifierType.SELF; break;
		case "friends": modifier = ModifierType.FRIENDS; break;
		case "enemies": modifier = ModifierType.ENEMIES; break;
		case "ranged": modifier = ModifierType.RANGED; break;
		case "meele": modifier = ModifierType.MEELE; break;
		case "beast": modifier = ModifierType.BEAST; break;
		case "human": modifier = ModifierType.HUMAN; break;
		case "demon": modifier = ModifierType.DEMON; break;
            case "defence": modifier = ModifierType.DEFENCE; break;
            case "hp": modifier = ModifierType.HP; break;
            case "attack": modifier = ModifierType.ATTACK; break;
            case "buff": modifier = ModifierType.BUFF; break;
            case "range": modifier = ModifierType.RANGE; break;
            case "warlord": modifier = ModifierType.WARLORD; break;
            case "boss": modifier = ModifierType.BOSS; break;
            case "evo": modifier = ModifierType.EVO; break;
            case "summonster": modifier = ModifierType.SUMMONSTER; break;
            case "reward_monster": modifier = ModifierType.REWARD_MONSTER; break;
            case "wall": modifier = ModifierType.WALL; break;
            case "middle_gender": modifier = ModifierType.MiddleGender; break;
            case "male": modifier = ModifierType.Male; break;
            case "female": modifier = ModifierType.Female; break;
            case "all":modifier = ModifierType.ALL;break;
		}
		return modifier;
    }


    public static SkillType GetSkillType(string skill_str)
    {
		// Unknown codes give NO; "heal", "hp" and "max_hp" are aliases of "healing", "health" and
		// "max_health".
		SkillType skill_type = SkillType.NO;
		switch (skill_str)
		{
		case "crit" : skill_type = SkillType.CRIT; break;
            case "evade": skill_type = SkillType.EVADE; break;
            case "true_strike": skill_type = SkillType.TRUE_STRIKE; break;
		case "anti_stun" : skill_type = SkillType.ANTI_STUN; break;
		case "anti_transform" : skill_type = SkillType.ANTI_TRANSFORM; break;
		case "buff" : skill_type = SkillType.BUFF; break;
		case "debuff" : skill_type = SkillType.DEBUFF; break;
		case "counter_at" : skill_type = SkillType.COUNTER_ATTACK; break;
		case "pierce" : skill_type = SkillType.PIERCE; break;
		case "instant_kill" : skill_type = SkillType.INSTANT_KILL; break;
		case "stun" : skill_type = SkillType.STUN; break;
		case "return_damage" : skill_type = SkillType.RETURN_DAMAGE; break;
		case "block" : skill_type = SkillType.BLOCK; break;
		case "extra_damage" : skill_type = SkillType.EXTRA_DAMAGE;break;
		case "healing" : 
		case "heal" : skill_type = SkillType.HEALING;break;
		case "regen" : skill_type = SkillType.REGEN;break;
		case "mass_attack" : skill_type = SkillType.MASS_ATTACK;break;
		case "cleave" : skill_type = SkillType.CLEAVE;break;
		case "reborn" : skill_type = SkillType.REBORN;break;
		case "steal" : skill_type = SkillType.STEAL; break;
		case "hp" :
		case "health" : skill_type = SkillType.HEALTH; break;
		case "max_hp" :
		case "max_health" : skill_type = SkillType.MAX_HEALTH; break;
		case "speed" : skill_type = SkillType.SPEED; break;
		case "attack" : skill_type = SkillType.ATTACK; break;
		case "defence" : skill_type = SkillType.DEFENCE; break;
		case "immune" : skill_type = SkillType.IMMUNE; break;
		case "steal_skill" : skill_type = SkillType.STEAL_SKILL; break;
		case "add_skill" : skill_type = SkillType.ADD_SKILL; break;
		case "chain_attack" : skill_type = SkillType.CHAIN_ATTACK; break;
		case "attack_plus" : skill_type = SkillType.ATTACK_PLUS; break;
		case "buff_xp" : skill_type = SkillType.BUFF_XP;break;
		case "friends" : skill_type = SkillType.FRIENDS; break;
		case "enemies" : skill_type = SkillType.ENEMIES; break;
		case "ranged" : skill_type = SkillType.RANGED; break;
		case "meele" : skill_type = SkillType.MEELE; break;
		case "human" : skill_type = SkillType.HUMAN; break;
		case "beast" : skill_type = SkillType.BEAST; break;
		case "demon" : skill_type = SkillType.DEMON; break;
		case "transform" : skill_type = SkillType.TRANSFORM; break;
		case "summon" : skill_type = SkillType.SUMMON; break;
		case "hypno" : skill_type = SkillType.HYPNOSES; break;
		case "swap" : skill_type = SkillType.SWAP; break;
		case "any" : skill_type = SkillType.ANY; break;
		case "max_of_all": skill_type = SkillType.MAX_OF_ALL; break;
		case "line_attack": skill_type = SkillType.LINE_ATTACK; break;
		case "area_damage": skill_type = SkillType.AREA_DAMAGE; break;
		case "double_attack": skill_type = SkillType.DOUBLE_ATTACK; break;
		case "push_back": skill_type = SkillType.PUSH_BACK; break;
		case "blind": skill_type = SkillType.BLIND; break;
		case "fuse": skill_type = SkillType.FUSE; break;
            case "sell": skill_type = SkillType.Sell; break;
            case "orb": skill_type = SkillType.Orb; break;
        }
        return skill_type;
    }
	public static string GetStringBySkillType(SkillType _type)
	{
		// Gives the code used in localization keys such as "#skill_crit"; types without a case,
		// such as NO, ANY, MAX_OF_ALL or the race types, give an empty string.
		string str = string.Empty;
		switch (_type) {
		case SkillType.CRIT : str = "crit";break;
            case SkillType.EVADE: str = "evade"; break;
            case SkillType.TRUE_STRIKE: str = "true_strike"; break;
		case SkillType.ANTI_TRANSFORM : str = "anti_transform";break;
            case SkillType.ANTI_STUN: str = "anti_stun"; break;
		case SkillType.BUFF : str = "buff";break;
		case SkillType.DEBUFF : str = "debuff";break;
		case SkillType.COUNTER_ATTACK : str = "counter_at";break; 
		case SkillType.PIERCE : str = "pierce";break;
		case SkillType.INSTANT_KILL : str = "instant_kill";break;
		case SkillType.STUN : str = "stun";break;
		case SkillType.RETURN_DAMAGE : str = "return_damage";break;
		case SkillType.BLOCK : str = "block";break;
		case SkillType.EXTRA_DAMAGE : str = "extra_damage";break;
		case SkillType.HEALING : str = "healing";break;
		case SkillType.REGEN : str = "regen";break;
		case SkillType.MASS_ATTACK : str = "mass_attack";break;
		case SkillType.CLEAVE : str = "cleave";break;
		case SkillType.REBORN : str = "reborn";break;
		case SkillType.STEAL : str = "steal";break;
		case SkillType.HEALTH : str = "health";break;
		case SkillType.MAX_HEALTH : str = "max_hp";break;
		case SkillType.SPEED : str = "speed";break;
		case SkillType.ATTACK : str = "attack";break;
		case SkillType.DEFENCE : str = "defence";break;
		case SkillType.IMMUNE : str = "immune";break;
		case SkillType.STEAL_SKILL : str = "steal_skill";break;
		case SkillType.ADD_SKILL : str = "add_skill";break;
		case SkillType.CHAIN_ATTACK : str = "chain_attack";break;
		case SkillType.ATTACK_PLUS : str = "attack_plus";break;
		case SkillType.BUFF_XP: str = "buff_xp"; break;
		case SkillType.TRANSFORM: str = "transform"; break;
		case SkillType.SUMMON: str = "summon"; break;
		case SkillType.HYPNOSES: str = "hypno"; break;
		case SkillType.SWAP: str = "swap"; break;
		case SkillType.LINE_ATTACK: str = "line_attack"; break;
		case SkillType.AREA_DAMAGE: str = "area_damage"; break;
		case SkillType.DOUBLE_ATTACK: str = "double_attack"; break;
		case SkillType.PUSH_BACK: str = "push_back"; break;
		case SkillType.BLIND: str = "blind"; break;
		case SkillType.FUSE: str = "fuse"; break;
            case SkillType.Sell: str = "sell"; break;
            case SkillType.Orb: str = "Orb"; break;
        }

        return str;
    }

    bool IsChanceWithDifficulty(bool isBossChance = false)
    {
        // With no boss chance set (negative) the normal chance is used even when the boss chance
        // was requested.
        float _chance = isBossChance ? bossChance : chance;
        if (bossChance < 0f)
        {
            _chance = chance;
        }
        // Auras, passive skills and a chance of exactly 1 always succeed without a roll.
        if (IsAura || IsPassive || _chance == 1)
            return true;

        // Outside multiplayer the chance is scaled, e.g. chance 0.5 with a multiplier of 0.2
        // becomes 0.6 for an enemy and 0.4 for a friendly unit, then passed to Common.IsChance.
        float mult = is_enemy ? 1 : -1;
        float _newChance = _chance;
        if (!FieldController.isMultiplayer)
            _newChance = _chance * (1 + mult * DifficultyController.SkillChanceMult);
        return Common.IsChance(_newChance, false);
    }

    public static float GetChanceWithDifficulty(float _chance, bool is_enemy)
    {
        // Same scaling as IsChanceWithDifficulty, returned without a roll, e.g. 0.5 with a
        // multiplier of 0.2 gives 0.6 for an enemy and 0.4 otherwise.
        float mult = is_enemy ? 1 : -1;
        float _newChance = _chance;
        if (!FieldController.isMultiplayer)
            _newChance = _chance * (1 + mult * DifficultyController.SkillChanceMult);

        return _newChance;
    }
    public static bool operator == (SkillData skill_1 , SkillData skill_2)
    {
        // Same reference, including both null, is equal; exactly one null is unequal.
        if (object.ReferenceEquals(skill_1, skill_2)) return true;

        if (ReferenceEquals(skill_1, null))
        {
            return false;
        }

        if (ReferenceEquals(skill_2, null))
        {
            return false;
        }

        // chance is read through its property, so a skill in its active state can compare unequal
        // to a copy in its base state.
        return (skill_1.skill_id == skill_2.skill_id &&
            skill_1.skill_type == skill_2.skill_type &&
            skill_1.modifier == skill_2.modifier &&
            skill_1.chance == skill_2.chance &&
            skill_1.bossChance == skill_2.bossChance &&
            skill_1.parameter == skill_2.parameter &&
            skill_1.target == skill_2.target &&
            skill_1.is_procent == skill_2.is_procent &&
            skill_1.is_procent_second == skill_2.is_procent_second &&
            skill_1.buff_for_friends == skill_2.buff_for_friends
            );
        
    }
    public static bool operator != (SkillData skill_1 , SkillData skill_2)
    {
        // Defined as the negation of ==, so both operators always agree.
        return !(skill_1 == skill_2);
    }
}
