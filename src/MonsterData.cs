/*
 * Holds both a monster's static row and the live state of one copy. The stat getters recompute
 * each value on every read from level, strengthMult and a holiday multiplier. Permanent bonuses
 * come from a keyed source map and from the player's booster data. Skill queries gather the
 * monster's own skills, the skills granted by ADD_SKILL and the auras of its linked view, filter
 * them by trigger, modifiers and immunities, and sum their bonuses. Evolve checks read the recipe
 * columns evolve_id_1 to evolve_id_5 and match them against owned copies. Save helpers rebuild a
 * copy from its row and derive the level from exp.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

/// <summary>
/// One monster: its static row (stats at level 1 and at max level, skills, evolve recipes) read by
/// MonsterDataHelper, and the state of one owned or fighting copy (real_id, level, exp, place,
/// inborn bonus, battle buffs). Stats grow linearly from level 1 to max_level.
/// </summary>
[Serializable]
public class MonsterData
{
	/// <summary>
	/// NULL is −1 so it stays apart from the members counted from 0. Class parsing falls back to it
	/// for unknown text.
	/// </summary>
	public enum Class { NULL = -1, NO, NONE, ATTACK, DEFENCE, HP, RANGE, BUFF, EVO, BOSS, REWARD_MONSTER, Orb }
	/// <summary>
	/// NO, NONE and None are three distinct values. GetRaceByString falls back to None only.
	/// </summary>
	public enum Race { NO, NONE, None, HUMAN, BEAST, DEMON }
	public enum Rarity { NULL = -1, NO, COMMON, UNCOMMON, RARE, EPIC, HEROIC, LEGENDARY, ULTRA }
	public enum Grade { NO, COMMON, UNCOMMON, RARE, VERY_RARE, EPIC, HEROIC, RESERVE, B }
	public enum Gender { NULL = -1, Male, Female }
	public enum OwnerType { NO_OWNER, PLAYER, ENEMY }
	/// <summary>
	/// GetMainAttribute picks one of these from the class, and GetStringByInborn builds a
	/// localisation key from its lower-case name.
	/// </summary>
	public enum InbornType { ATTACK, DEFENCE, HP, REGEN, SPEED }

	public static ObscuredInt CASSANDRA_ID = 0;
	public const int MAX_STAT_BUFF = 10000;

	// static row
	public int monster_id;
	public string image = string.Empty;
	public int small_atlas_num;
	public float image_x_shift;
	public float image_y_shift;
	public float imageScale = 1f;
	public Color color = Color.white;
	public Class monster_class;
	public Race race;
	public Gender gender;
	public Rarity rarity;
	public Rarity max_rarity;
	public Grade grade;
	public int growth;
	/// <summary>
	/// At least 1 is expected. AtLevel treats 1 or less as "always the level 1 stats", and
	/// GetSellPrice divides by at least 1.
	/// </summary>
	public int max_level = 1;
	public float base_attack, base_defence, base_health, base_regen, base_speed;
	public float max_level_attack, max_level_defence, max_level_health, max_level_regen, max_level_speed;
	public int range = 1;
	public int size = 1;
	public bool moving = true;
	public bool speaking;
	public bool isWall, isWarlord, isShadow, isSummoned;
	public bool can_summon = true;
	public float catch_chance;
	public int kill_exp;
	public int sell_price;
	public int fuse_exp;
	public int instantGetPrice;
	public int bestiaryGroup;
	public int effect_id;
	public float effect_size = 1f;
	/// <summary>
	/// −1 means there is no next step. GetLastEvolveMonster follows this id only while it is above
	/// 0.
	/// </summary>
	public int next_evolve_step = -1;
	public int secondFormId = -1;
	public float star_up_modifier = 1f;
	public float maxInbornModifier;
	/// <summary>
	/// The recipe table is stored by columns: recipe i takes evolve_id_k[i] from each column k. Ids
	/// of 0 or less, and rows missing from a column, are skipped. The number of recipes is the
	/// length of evolve_id_1.
	/// </summary>
	public int[] evolve_id_1 = new int[0], evolve_id_2 = new int[0], evolve_id_3 = new int[0], evolve_id_4 = new int[0], evolve_id_5 = new int[0];
	public int[] evolve_level_1 = new int[0], evolve_level_2 = new int[0], evolve_level_3 = new int[0], evolve_level_4 = new int[0], evolve_level_5 = new int[0];
	/// <summary>
	/// evolve_unlock_level[i] is the player level that recipe i needs. A missing entry means the
	/// recipe is not locked.
	/// </summary>
	public int[] evolve_unlock_level = new int[0];
	/// <summary>
	/// evolve_price[i] is recipe i's price before discounts. A missing entry prices the recipe at
	/// 0.
	/// </summary>
	public int[] evolve_price = new int[0];
	public List<SkillData> Skills = new List<SkillData>();
	public SkinData defaultSkin;
	public SkinData currentSkin;

	// one copy's state
	public int real_id = 0;
	public int level = 1;
	public int Exp;
	public Vector2 ArmyPlace;
	public OwnerType Owner = OwnerType.NO_OWNER;
	/// <summary>
	/// The inborn bonus, where null means none. Strength and full health add its values only when
	/// it is set.
	/// </summary>
	public InbornModifierObscured inbornModificator;
	public float health;
	/// <summary>
	/// Battle buffs, added on top of the derived stats in GetMonsterStrength and cleared by
	/// ResetBuffsAndHealth and by a stateless Clone.
	/// </summary>
	public int attack_buff, defence_buff, max_health_buff, regen_buff, speed_buff, range_buff;
	public int stun_time;
	public int reborned_count;
	/// <summary>
	/// −1 means the copy is not summoned for a limited time. Any other value adds the SUMMONSTER
	/// modifier.
	/// </summary>
	public int turns_before_unsummon = -1;
	public bool summoned_on_level, captured_on_level;
	public bool isEasyCapturable, isCaptureCollectingAllowed = true, isCaptureDraggingAllowed = true;
	/// <summary>
	/// Multiplies every derived main stat. MultAllMainSkills compounds it, and ResetBuffsAndHealth
	/// and a stateless Clone put it back to 1.
	/// </summary>
	float strengthMult = 1f;
	/// <summary>
	/// The set skills appended to Skills at the last recount, kept so that the next recount can
	/// remove exactly those.
	/// </summary>
	List<SkillData> setSkills = new List<SkillData>();
	/// <summary>
	/// Permanent stat bonuses keyed by source name, each with its parameter and value. Adding under
	/// an existing name replaces the old entry, and keys starting with "set_" are cleared on every
	/// set recount.
	/// </summary>
	Dictionary<string, KeyValuePair<ItemData.ParameterType, float>> permanentSources = new Dictionary<string, KeyValuePair<ItemData.ParameterType, float>>();
	/// <summary>
	/// Links to the views showing this copy. They are not serialized, and the Get*Monster methods
	/// trust them only while the view exists and still shows this object.
	/// </summary>
	[NonSerialized] internal FieldMonster fieldView, backpackArmyView;
	[NonSerialized] internal BackpackMonster backpackPlaceView;

	public MonsterData() { }

	#region stats
	float AtLevel(float atFirst, float atMax)
	{
		// Linear interpolation with t running from 0 at level 1 to 1 at max_level, clamped to that
		// range. For example, base 10, max 50 and level 3 of 5 give t = 0.5 and 30, which is then
		// multiplied by strengthMult and the holiday multiplier.
		float t = max_level > 1 ? (float)(level - 1) / (max_level - 1) : 0f;
		return (atFirst + (atMax - atFirst) * Mathf.Clamp01(t)) * strengthMult * paramMultiplier;
	}

	public float attack { get { return AtLevel(base_attack, max_level_attack); } }
	public float defence { get { return AtLevel(base_defence, max_level_defence); } }
	public float max_health { get { return AtLevel(base_health, max_level_health); } }
	public float regen { get { return AtLevel(base_regen, max_level_regen); } }
	public float speed { get { return AtLevel(base_speed, max_level_speed); } }
	/// <summary>
	/// Looked up again on every stat read, never cached.
	/// </summary>
	public float paramMultiplier { get { return HolidayDataHelper.GetParamMultiplier(monster_id); } }
	public float capture_chance { get { return catch_chance; } }

	/// <summary>
	/// Multiplies every main stat (attack, defence, health, regen, speed) of this copy.
	/// </summary>
	public void MultAllMainSkills(float mult)
	{
		// The multiplier compounds: two calls with 1.5 give 2.25. Health is then refilled to the
		// new max_health, without the permanent or inborn health extras.
		strengthMult *= mult;
		health = max_health;
	}

	public float getStatBySkillType(SkillData.SkillType type)
	{
		switch (type)
		{
			case SkillData.SkillType.ATTACK: return attack;
			case SkillData.SkillType.DEFENCE: return defence;
			case SkillData.SkillType.REGEN: return regen;
			case SkillData.SkillType.SPEED: return speed;
			// HEALTH gives the current health, while MAX_HEALTH gives the derived maximum. Types
			// not listed give 0.
			case SkillData.SkillType.HEALTH: return health;
			case SkillData.SkillType.MAX_HEALTH: return max_health;
			default: return 0f;
		}
	}

	public static int GetDamage(int attack, int defence)
	{
		// The result is never below 1, so attack 5 against defence 8 still deals 1.
		return Mathf.Max(1, attack - defence);
	}

	public float GetMonsterStrength()
	{
		// Adds attack and defence with their buffs, set bonuses and boosters, a tenth of max
		// health with its extras, regen and speed with their buffs, and the inborn attack and
		// defence plus a tenth of its hp. For example, attack 20, defence 10, health 100, regen 2
		// and speed 3 with nothing else give 20 + 10 + 10 + 2 + 3 = 45.
		return (attack + attack_buff + permanentAttackBonus + permanentAttackBooster) + (defence + defence_buff + permanentDefenceBonus + permanentDefenceBooster)
			+ (max_health + max_health_buff + permanentHealthBonus + permanentHealthBooster) / 10f + (regen + regen_buff) + (speed + speed_buff)
			+ (inbornModificator != null ? inbornModificator.attack_modifier + inbornModificator.defence_modifier + inbornModificator.hp_modifier / 10f : 0f);
	}

	/// <summary>
	/// The row's sell price, growing with the level, times the sell boosters.
	/// </summary>
	public int GetSellPrice()
	{
		// With no booster data the multiplier is 1. Otherwise the general, race and class sell
		// bonuses are multiplied together.
		float mult = boosters == null ? 1f : boosters.SellPriceBonus * boosters.getSellPriceRaceBonus(race) * boosters.getSellPriceClassBonus(monster_class);
		// The price grows by (level − 1) / max_level: sell_price 100 at level 5 of 10 gives 100 ×
		// 1.4 = 140 before boosters.
		return Mathf.RoundToInt(sell_price * (1f + (level - 1) / (float)Mathf.Max(1, max_level)) * mult);
	}

	public int GetFuseExp(Race targetRace)
	{
		// Half the copy's Exp is added to the row's fuse_exp, and a target of the same race gets
		// 1.5 times that. For example, fuse_exp 100 and Exp 50 give 125, or 187.5 rounded to 188
		// for the same race. Race.NO never gets the bonus.
		float exp = fuse_exp + Exp / 2f;
		if (targetRace != Race.NO && targetRace == race)
			exp *= 1.5f;
		return Mathf.RoundToInt(exp);
	}

	/// <summary>
	/// Buffs of a battle go, health is full again. With resetPermanent the set and booster bonuses
	/// are counted anew too.
	/// </summary>
	public void ResetBuffsAndHealth(bool resetPermanent = false)
	{
		// All battle state, including strengthMult, is cleared before health is set, so health
		// uses the plain max_health.
		attack_buff = defence_buff = max_health_buff = regen_buff = speed_buff = range_buff = 0;
		stun_time = 0;
		reborned_count = 0;
		strengthMult = 1f;
		if (resetPermanent)
			RecountPermanentBonuses();
		// Full health here adds the set and booster health bonuses and the inborn hp to
		// max_health.
		health = max_health + permanentHealthBonus + permanentHealthBooster + (inbornModificator != null ? (float)inbornModificator.hp_modifier : 0f);
	}
	#endregion

	#region permanent bonuses
	public void AddPermanentSource(string source, float val, ItemData.ParameterType param)
	{
		permanentSources[source] = new KeyValuePair<ItemData.ParameterType, float>(param, val);
	}

	float PermanentOf(ItemData.ParameterType param)
	{
		float sum = 0;
		foreach (KeyValuePair<ItemData.ParameterType, float> pair in permanentSources.Values)
			if (pair.Key == param) sum += pair.Value;
		return sum;
	}

	public float permanentAttackBonus { get { return PermanentOf(ItemData.ParameterType.ATTACK); } }
	public float permanentDefenceBonus { get { return PermanentOf(ItemData.ParameterType.DEFENCE); } }
	public float permanentHealthBonus { get { return PermanentOf(ItemData.ParameterType.HP); } }
	public float permanentRegenBonus { get { return PermanentOf(ItemData.ParameterType.REGEN); } }
	public float permanentSpeedBonus { get { return PermanentOf(ItemData.ParameterType.SPEED); } }

	float Booster(float stat, Dictionary<Class, float> byClass, Dictionary<Race, float> byRace, float all)
	{
		// Enemies and a missing booster table get no booster. Otherwise the class, race and
		// all-monster multipliers are combined, and only the part above 1 is added. For example,
		// attack 100 with class 1.1 and all 1.2 gives 100 × (1.32 − 1) = 32.
		if (Owner == OwnerType.ENEMY || UserDataStorage.boosterBonuses == null) return 0f;
		float mult = 1f;
		if (byClass != null && byClass.ContainsKey(monster_class)) mult *= byClass[monster_class];
		if (byRace != null && byRace.ContainsKey(race)) mult *= byRace[race];
		// An all-monster value of 0 or less counts as no bonus instead of zeroing the product.
		if (all > 0) mult *= all;
		return stat * (mult - 1f);
	}

	BoosterBonusData boosters { get { return UserDataStorage.boosterBonuses; } }
	public float permanentAttackBooster { get { return boosters == null ? 0 : Booster(attack, boosters.allAttackClassBonus, boosters.allAttackRaceBonus, boosters.allAttackAllBonus); } }
	public float permanentDefenceBooster { get { return boosters == null ? 0 : Booster(defence, boosters.allDeffClassBonus, boosters.allDeffRaceBonus, boosters.allDeffAllBonus); } }
	public float permanentHealthBooster { get { return boosters == null ? 0 : Booster(max_health, boosters.allHPClassBonus, boosters.allHPRaceBonus, boosters.allHPAllBonus); } }
	public float permanentRegenBooster { get { return boosters == null ? 0 : Booster(regen, boosters.allRegClassBonus, boosters.allRegRaceBonus, boosters.allRegAllBonus); } }
	public float permanentSpeedBooster { get { return boosters == null ? 0 : Booster(speed, boosters.allSpClassBonus, boosters.allSpRaceBonus, boosters.allSpAllBonus); } }

	/// <summary>
	/// Applies again the bonuses of every actual set: its skill and its permanent stat source.
	/// </summary>
	public void RecountSetBonuses(bool resetHealth = true)
	{
		// The old set bonuses are removed first, both the set_ sources and the skills added at the
		// last recount, so recounting twice does not stack them.
		List<string> setSources = new List<string>(permanentSources.Keys).FindAll(x => x.StartsWith("set_"));
		foreach (string key in setSources) permanentSources.Remove(key);
		foreach (SkillData skill in setSkills) Skills.Remove(skill);
		setSkills = new List<SkillData>();
		// Enemies get only the removal above and no set bonuses.
		if (Owner != OwnerType.ENEMY)
		{
			// Every skill past this count after the sets have run is remembered as a set skill.
			// This relies on set skills being appended to the end of Skills.
			int own = Skills.Count;
			foreach (SetData set in SetsDataHelper.AllSetsList)
				if (UserDataStorage.IsSetActual(set.id))
					set.ApplyBonus(this);
			setSkills = Skills.GetRange(own, Skills.Count - own);
		}
		// The health set here leaves out the inborn hp, which ResetBuffsAndHealth adds.
		if (resetHealth) health = max_health + permanentHealthBonus + permanentHealthBooster;
	}

	/// <summary>
	/// Recounts the set bonuses without changing health.
	/// </summary>
	public void RecountPermanentBonuses()
	{
		RecountSetBonuses(false);
	}

	/// <summary>
	/// Recounts the set bonuses and refills health.
	/// </summary>
	public void initAdditionalBonuses()
	{
		RecountSetBonuses(true);
	}
	#endregion

	#region skills
	public List<SkillData.ModifierType> Modifiers
	{
		get
		{
			// The list is built anew on every read, so callers may change it. Every monster has
			// SELF and ALL, plus RANGED when range is above 1 and MEELE otherwise.
			List<SkillData.ModifierType> mods = new List<SkillData.ModifierType> { SkillData.ModifierType.SELF, SkillData.ModifierType.ALL };
			mods.Add(range > 1 ? SkillData.ModifierType.RANGED : SkillData.ModifierType.MEELE);
			switch (race)
			{
				case Race.HUMAN: mods.Add(SkillData.ModifierType.HUMAN); break;
				case Race.BEAST: mods.Add(SkillData.ModifierType.BEAST); break;
				case Race.DEMON: mods.Add(SkillData.ModifierType.DEMON); break;
			}
			switch (monster_class)
			{
				case Class.ATTACK: mods.Add(SkillData.ModifierType.ATTACK); break;
				case Class.DEFENCE: mods.Add(SkillData.ModifierType.DEFENCE); break;
				case Class.HP: mods.Add(SkillData.ModifierType.HP); break;
				case Class.BUFF: mods.Add(SkillData.ModifierType.BUFF); break;
				case Class.RANGE: mods.Add(SkillData.ModifierType.RANGE); break;
				case Class.EVO: mods.Add(SkillData.ModifierType.EVO); break;
				case Class.BOSS: mods.Add(SkillData.ModifierType.BOSS); break;
				case Class.REWARD_MONSTER: mods.Add(SkillData.ModifierType.REWARD_MONSTER); break;
				case Class.Orb: mods.Add(SkillData.ModifierType.Orb); break;
			}
			if (IsHealer()) mods.Add(SkillData.ModifierType.HEAL);
			if (IsWarlord) mods.Add(SkillData.ModifierType.WARLORD);
			if (IsWall) mods.Add(SkillData.ModifierType.WALL);
			if (turns_before_unsummon > -1) mods.Add(SkillData.ModifierType.SUMMONSTER);
			// Exactly one gender modifier is added, and Gender.NULL counts as MiddleGender.
			if (gender == Gender.Male) mods.Add(SkillData.ModifierType.Male);
			else if (gender == Gender.Female) mods.Add(SkillData.ModifierType.Female);
			else mods.Add(SkillData.ModifierType.MiddleGender);
			return mods;
		}
	}

	/// <summary>
	/// The modifiers this monster shows to a monster of enemy_owner: its own, plus FRIENDS or
	/// ENEMIES.
	/// </summary>
	public List<SkillData.ModifierType> GetEnemyModifiers(OwnerType enemy_owner)
	{
		List<SkillData.ModifierType> mods = Modifiers;
		// SELF is dropped because the one asking is another monster. FRIENDS is added when the
		// owners match, and ENEMIES otherwise.
		mods.Remove(SkillData.ModifierType.SELF);
		mods.Add(enemy_owner == Owner ? SkillData.ModifierType.FRIENDS : SkillData.ModifierType.ENEMIES);
		return mods;
	}

	public bool HasModifier(SkillData.ModifierType mod)
	{
		// Asked for the targets of the player's items: the player's own monsters are their friends.
		return Modifiers.Contains(mod) || mod == SkillData.ModifierType.FRIENDS && Owner == OwnerType.PLAYER;
	}

	public bool HasModifiersFromList(List<SkillData.ModifierType> mods)
	{
		List<SkillData.ModifierType> own = Modifiers;
		// NO in the asked list matches any monster, while an empty list matches none.
		return mods.Exists(x => x == SkillData.ModifierType.NO || own.Contains(x));
	}

	public List<SkillData.SkillType> Immunities()
	{
		List<SkillData.SkillType> result = new List<SkillData.SkillType>();
		// Walls get the fixed wall immunities. Each passive IMMUNE skill adds the skill type held
		// in its parameter_type.
		if (IsWall) result.AddRange(SkillData.WallsImmunities);
		foreach (SkillData skill in AllSkills())
			if (skill.skill_type == SkillData.SkillType.IMMUNE && skill.IsActiveSkill(SkillData.TriggerType.PASSIVE, Modifiers, false))
				result.Add(skill.parameter_type);
		return result;
	}

	/// <summary>
	/// Below this share of max_health the monster counts as low on health when skills are checked
	/// for activity.
	/// </summary>
	bool LowHp { get { return health < Constants.LOW_HP_PERCENT * max_health; } }

	/// <summary>
	/// Own skills, the skills granted by ADD_SKILL and the auras acting on this monster.
	/// </summary>
	List<SkillData> AllSkills()
	{
		// A copy of Skills, so the granted skills and auras added below do not change the
		// monster's own list.
		List<SkillData> result = new List<SkillData>(Skills);
		foreach (SkillData skill in Skills)
			if (skill.skill_type == SkillData.SkillType.ADD_SKILL && skill.trigger == SkillData.TriggerType.PASSIVE)
			{
				// Only passive ADD_SKILL skills grant a skill, and a null grant is skipped.
				SkillData added = skill.GetAddSkill();
				if (added != null) result.Add(added);
			}
		foreach (AuraData aura in UniqAurasData())
		{
			if (aura.AuraSkill != null) result.Add(aura.AuraSkill);
			if (aura.AuraSkillAdd != null) result.Add(aura.AuraSkillAdd);
		}
		return result;
	}

	public List<SkillData> GetActiveSkills(SkillData.TriggerType trigger, List<SkillData.ModifierType> _modifiers = null, List<SkillData.SkillType> _immune = null)
	{
		List<SkillData.ModifierType> mods = _modifiers ?? Modifiers;
		// Auras are left out here. Without given modifiers the monster's own are used, and skills
		// whose type is in _immune are dropped.
		return AllSkills().FindAll(s => !s.IsAura && s.IsActiveSkill(trigger, mods, LowHp) && (_immune == null || !_immune.Contains(s.skill_type)));
	}

	/// <summary>
	/// Sum of the bonuses of type that the active skills give for this trigger. A percent skill
	/// gives a share of value. With second the second value (radius, targets) is summed instead.
	/// Without checkChance no roll is made.
	/// </summary>
	public float GetActiveBonus(float value, SkillData.SkillType type, SkillData.TriggerType trigger = SkillData.TriggerType.NO,
		List<SkillData.ModifierType> _modifiers = null, List<SkillData.SkillType> _immune = null, bool isBoss = false, bool second = false, bool checkChance = true)
	{
		// A type the target is immune to gives 0 at once. After this, immunities are not passed on
		// to GetActiveSkills.
		if (_immune != null && _immune.Contains(type)) return 0f;
		float sum = 0;
		foreach (SkillData skill in GetActiveSkills(trigger, _modifiers, null))
		{
			// A skill counts when its type matches, or when it is a BUFF or DEBUFF whose
			// parameter_type is the asked type.
			bool buff = skill.skill_type == SkillData.SkillType.BUFF || skill.skill_type == SkillData.SkillType.DEBUFF;
			if (skill.skill_type != type && !(buff && skill.parameter_type == type)) continue;
			float bonus;
			// Without a roll, the value is the skill's chance when it has no float values, and its
			// first float value otherwise.
			if (second)
				bonus = skill.GetSecondBonus(type);
			else if (!checkChance)
				bonus = skill.chance > 0 && skill.FloatValues.Count == 0 ? skill.chance : (skill.FloatValues.Count > 0 ? skill.FloatValues[0] : skill.chance);
			else
				bonus = isBoss ? skill.GetBossBonus(type) : skill.GetBonus(type);
			bool percent = second ? skill.is_procent_second : skill.is_procent;
			// A percent bonus is a share of value, so value 200 with bonus 0.1 adds 20. A flat
			// bonus of 0.1 adds 0.1.
			sum += percent ? value * bonus : bonus;
		}
		return sum;
	}

	/// <summary>
	/// Bonus this monster's BUFF/DEBUFF skills give to a monster with target_modifiers.
	/// </summary>
	public float GetActiveBuffBonus(float value, SkillData.SkillType type, SkillData.TriggerType trigger, List<SkillData.ModifierType> own_modifiers,
		List<SkillData.ModifierType> target_modifiers, List<SkillData.SkillType> _immune = null, bool isBoss = false)
	{
		if (_immune != null && _immune.Contains(type)) return 0f;
		float sum = 0;
		foreach (SkillData skill in AllSkills())
		{
			if (skill.skill_type != SkillData.SkillType.BUFF && skill.skill_type != SkillData.SkillType.DEBUFF) continue;
			// Unlike GetActiveBonus, this reads AllSkills directly, so aura skills count too.
			// Activity is checked against own_modifiers, and the target's modifiers are used only
			// for the bonus.
			if (!skill.IsActiveSkill(trigger, own_modifiers, LowHp)) continue;
			float bonus = isBoss ? skill.GetBossBuffBonus(type, target_modifiers, trigger) : skill.GetBuffBonus(type, target_modifiers, trigger);
			sum += skill.is_procent ? value * bonus : bonus;
		}
		return sum;
	}

	public List<SkillData.ModifierType> GetActiveSkillsModifiers(SkillData.SkillType type, SkillData.TriggerType trigger, List<SkillData.ModifierType> _modifiers, List<SkillData.SkillType> _immune)
	{
		List<SkillData.ModifierType> result = new List<SkillData.ModifierType>();
		foreach (SkillData skill in GetActiveSkills(trigger, _modifiers, _immune))
			if (skill.skill_type == type && !result.Contains(skill.target_modifier))
				result.Add(skill.target_modifier);
		return result;
	}

	public float GetActiveStealBonus(float value, SkillData.SkillType steal_type, SkillData.TriggerType trigger, List<SkillData.ModifierType> _modifiers, List<SkillData.SkillType> _immune, bool fromBoss = false)
	{
		if (_immune != null && _immune.Contains(SkillData.SkillType.STEAL)) return 0f;
		float sum = 0;
		foreach (SkillData skill in GetActiveSkills(trigger, _modifiers, null))
		{
			// Each active skill's steal bonus for steal_type is added, with percent skills adding
			// a share of value.
			float bonus = skill.GetStealBonus(steal_type, fromBoss);
			sum += skill.is_procent ? value * bonus : bonus;
		}
		return sum;
	}

	public bool HaStealSkill(SkillData.TriggerType trigger, List<SkillData.ModifierType> _modifiers)
	{
		return GetActiveSkills(trigger, _modifiers).Exists(s => s.skill_type == SkillData.SkillType.STEAL);
	}

	public float GetAttackPlusBonus(MonsterData target, SkillData.TriggerType trigger)
	{
		// Skills are filtered by how the target sees this monster's owner and by the target's
		// immunities, so only ATTACK_PLUS skills aimed at such a target count.
		List<SkillData.ModifierType> targetMods = target.GetEnemyModifiers(Owner);
		float sum = 0;
		foreach (SkillData skill in GetActiveSkills(trigger, targetMods, target.Immunities()))
			if (skill.skill_type == SkillData.SkillType.ATTACK_PLUS)
				sum += skill.GetBonus(SkillData.SkillType.ATTACK_PLUS);
		return sum;
	}

	Vector2 FirstVector(SkillData.TriggerType trigger, List<SkillData.ModifierType> mods, List<SkillData.SkillType> immune, Func<SkillData, Vector2> get)
	{
		foreach (SkillData skill in GetActiveSkills(trigger, mods, immune))
		{
			Vector2 v = get(skill);
			// The first active skill giving a non-zero vector wins and later ones are ignored.
			// Zero means no such skill.
			if (v != Vector2.zero) return v;
		}
		return Vector2.zero;
	}

	public Vector2 GetMassAttackProcentAndTargets(SkillData.TriggerType trigger, List<SkillData.ModifierType> mods, List<SkillData.SkillType> immune)
	{
		return FirstVector(trigger, mods, immune, s => s.GetMassAttackProcentAndTargets());
	}

	public Vector2 GetTransformIdAndTurns(SkillData.TriggerType trigger, List<SkillData.ModifierType> mods, List<SkillData.SkillType> immune, bool isBoss = false)
	{
		return FirstVector(trigger, mods, immune, s => s.GetTransformIdAndTurns(isBoss));
	}

	public Vector2 GetSummonIdAndTurns(SkillData.TriggerType trigger, List<SkillData.ModifierType> mods, List<SkillData.SkillType> immune, bool isBoss = false)
	{
		return FirstVector(trigger, mods, immune, s => s.GetSummonIdAndTurns(isBoss));
	}

	public Vector2 GetBlindProcentAndTurns(SkillData.TriggerType trigger, List<SkillData.ModifierType> mods, List<SkillData.SkillType> immune, bool isBoss = false)
	{
		return FirstVector(trigger, mods, immune, s => s.GetBlindProcentAndTurns(isBoss));
	}

	/// <summary>
	/// The stats the SWAP skills exchange with the target, among those the target has better.
	/// </summary>
	public List<ItemData.ParameterType> GetSwapStats(SkillData.TriggerType trigger, List<SkillData.ModifierType> mods, List<SkillData.SkillType> immune, ItemData.ParameterType[] betterStats, bool isBoss = false)
	{
		List<ItemData.ParameterType> result = new List<ItemData.ParameterType>();
		// A SWAP skill counts only when the stat it swaps is in betterStats and its bonus is not
		// zero. Two such skills can add the same stat twice.
		foreach (SkillData skill in GetActiveSkills(trigger, mods, immune))
			if (skill.skill_type == SkillData.SkillType.SWAP && Array.IndexOf(betterStats, skill.SwapStat()) >= 0
				&& (isBoss ? skill.GetBossBonus(SkillData.SkillType.SWAP) : skill.GetBonus(SkillData.SkillType.SWAP)) != 0)
				result.Add(skill.SwapStat());
		return result;
	}

	public int GetMaxRebornCount(SkillData.TriggerType trigger, List<SkillData.ModifierType> mods, List<SkillData.SkillType> immune)
	{
		int count = 0;
		// Reborn counts of all active skills add up.
		foreach (SkillData skill in GetActiveSkills(trigger, mods, immune))
			count += skill.RebornCount();
		return count;
	}

	public int GetLowHpSkillCount()
	{
		return Skills.FindAll(s => s.trigger == SkillData.TriggerType.LOW_HP).Count;
	}

	public bool hasActiveSkill { get { return Skills.Exists(s => s.isActiveSkill); } }

	public SkillData getActiveSkill()
	{
		return Skills.Find(s => s.isActiveSkill);
	}

	public void setPvpSkillsBoostUpdate()
	{
		// The PvP variant sets every active skill's turn counter to −1. The level variant below
		// only changes counters above 0.
		foreach (SkillData skill in Skills)
			if (skill.isActiveSkill) skill.activateTurns = -1;
	}

	public void setLvlSkillsBoostUpdate()
	{
		foreach (SkillData skill in Skills)
			if (skill.isActiveSkill && skill.activateTurns > 0) skill.activateTurns = -1;
	}

	public bool IsHealer()
	{
		return Skills.Exists(s => s.skill_type == SkillData.SkillType.HEALING);
	}

	public List<AuraData> UniqAurasData()
	{
		List<AuraData> result = new List<AuraData>();
		// The field view is preferred over the backpack army view. With neither linked, the
		// monster has no auras.
		FieldMonster view = GetFieldMonster() ?? GetBackPackMonster();
		if (view == null) return result;
		// Auras with the same skill id count once, and auras without a skill are skipped.
		foreach (AuraData aura in view.ActAuras)
			if (aura.AuraSkill != null && !result.Exists(x => x.AuraSkill.skill_id == aura.AuraSkill.skill_id))
				result.Add(aura);
		return result;
	}

	public SkillEffect.EffectType GetBloodEffect()
	{
		// Only demons get the black effect, and every other race gets DAMAGE.
		return race == Race.DEMON ? SkillEffect.EffectType.FLOOR_BLOOD_black : SkillEffect.EffectType.DAMAGE;
	}

	public SkillEffect.EffectType GetFloorBloodEffect()
	{
		if (IsWall) return SkillEffect.EffectType.NO_TYPE;
		switch (race)
		{
			case Race.DEMON: return SkillEffect.EffectType.FLOOR_BLOOD_black;
			case Race.BEAST: return SkillEffect.EffectType.FLOOR_BLOOD_green;
			default: return SkillEffect.EffectType.FLOOR_BLOOD_red;
		}
	}
	#endregion

	#region level and exp
	/// <summary>
	/// Exp values are cumulative totals: expForPrevLevel is the total needed for the current level,
	/// and expForCurLevel is the span to the next level.
	/// </summary>
	public int expForPrevLevel { get { return MonsterGrowthHelper.GetExpForGrowthAndLevel(growth, level); } }
	public int expForNextLevel { get { return MonsterGrowthHelper.GetExpForGrowthAndLevel(growth, level + 1); } }
	public int expForCurLevel { get { return expForNextLevel - expForPrevLevel; } }
	public int maxExp { get { return MonsterGrowthHelper.GetExpForGrowthAndLevel(growth, max_level); } }

	/// <summary>
	/// Raises level while Exp reaches the next level; Exp stops at maxExp.
	/// </summary>
	public void CheckForNewLevel()
	{
		// Exp is capped at the total for max_level when that total is above 0.
		if (maxExp > 0) Exp = Mathf.Min(Exp, maxExp);
		// The middle test stops where the curve stops rising. For example, with totals of 100 for
		// level 2 and 250 for level 3, Exp 260 at level 1 climbs to level 3 and stops there if
		// level 4 needs more.
		while (level < max_level && expForNextLevel > expForPrevLevel && Exp >= expForNextLevel)
			level++;
	}

	public void UpdateForNewLevel()
	{
		CheckForNewLevel();
		health = max_health;
	}

	public void ApplyNewLevel(int newLevel)
	{
		// The level is clamped to 1..max_level. Exp is raised to that level's starting total when
		// below it, but never lowered.
		level = Mathf.Clamp(newLevel, 1, max_level);
		Exp = Mathf.Max(Exp, expForPrevLevel);
		health = max_health;
	}
	#endregion

	#region inborn bonus
	public bool HasInbornModifier { get { return inbornModificator != null && inbornModificator.HasInbornBonus(); } }

	public bool HasInbornModifierType(ModifierType type)
	{
		return HasInbornModifier && inbornModificator.modifierType == type;
	}

	/// <summary>
	/// Sets the inborn bonus to mod, or with add adds mod to it (capped for a side ingredient when
	/// isModulated). keepBetterType keeps the higher tier of the two.
	/// </summary>
	public void ApplyInbornModifiers(InbornModifierObscured mod, bool add = false, bool keepBetterType = false, bool isModulated = false)
	{
		if (mod == null) return;
		// Without add, or when there is no bonus yet, the bonus is replaced. A plain set returns
		// with a copy of mod. When adding to nothing, an empty bonus of the previous type, NONE,
		// takes mod's values below.
		if (!add || inbornModificator == null)
		{
			ModifierType prevType = inbornModificator != null ? inbornModificator.modifierType : ModifierType.NONE;
			inbornModificator = add ? new InbornModifierObscured() : mod.Clone();
			inbornModificator.monster = this;
			if (!add) return;
			inbornModificator.modifierType = prevType;
		}
		inbornModificator.monster = this;
		inbornModificator.AddIbornValues(mod, isModulated);
		// The sum is capped at maxInbornModifier when the row sets one. A value of 0 or less means
		// no cap.
		inbornModificator.modifier = Mathf.Min(inbornModificator.modifier, maxInbornModifier > 0 ? maxInbornModifier : float.MaxValue);
		// Without keepBetterType, mod's type always wins. With it, only a higher tier replaces the
		// type: RAINBOW 3, GOLD 2, GREEN 1, others 0.
		if (!keepBetterType || Tier(mod.modifierType) > Tier(inbornModificator.modifierType))
			inbornModificator.modifierType = mod.modifierType;
	}

	static int Tier(ModifierType type)
	{
		return type == ModifierType.RAINBOW ? 3 : type == ModifierType.GOLD ? 2 : type == ModifierType.GREEN ? 1 : 0;
	}

	public void tryGetInbornModificator(MonsterData other)
	{
		if (other == null || other.inbornModificator == null) return;
		inbornModificator = other.inbornModificator.Clone();
		inbornModificator.monster = this;
	}

	public InbornModifierObscured CreateMegaInbornMod()
	{
		return new InbornModifierObscured { modifier = Constants.MEGA_EVOLVE_INBORN, modifierType = ModifierType.GREEN, monster = this };
	}

	/// <summary>
	/// The bonus a monster has after mega evolving at every step from its first form: one mega bonus
	/// per step, with withGold the gold (elite) part, with capAtMax kept within the row's maximum.
	/// </summary>
	public InbornModifierObscured CreateFullMegaEvolveInbornModifier(bool withEvo = true, bool withGold = true, bool capAtMax = false)
	{
		// One mega step per rarity above the first, so RARE (3) gives 2 steps of
		// MEGA_EVOLVE_INBORN. withEvo adds one more step, and withGold adds INBORN_MAX_STATS_DIFF
		// and makes the type GOLD.
		int steps = Mathf.Max(0, (int)rarity - 1);
		float value = steps * Constants.MEGA_EVOLVE_INBORN;
		if (withEvo) value += Constants.MEGA_EVOLVE_INBORN;
		ModifierType type = ModifierType.GREEN;
		if (withGold) { value += Constants.INBORN_MAX_STATS_DIFF; type = ModifierType.GOLD; }
		if (capAtMax && maxInbornModifier > 0) value = Mathf.Min(value, maxInbornModifier);
		return new InbornModifierObscured { modifier = value, modifierType = type, monster = this };
	}

	/// <summary>
	/// The inborn's tier, compared in whole percent so float noise does not flip it. At or above the maximum, the value
	/// is clamped to the maximum and it is rainbow. At or above the full mega-evolve value it is gold. Below that, green.
	/// </summary>
	public void ApplyInbornTier()
	{
		// Needs a set inborn bonus. Values are compared as whole percents, so 0.299999 against a
		// maximum of 0.3 rounds to 30 against 30 and counts as rainbow. The gold threshold is the
		// full mega-evolve value without the evo step, capped at the maximum.
		if (Mathf.RoundToInt(inbornModificator.modifier * 100) >= Mathf.RoundToInt(maxInbornModifier * 100))
		{
			inbornModificator.modifier = maxInbornModifier;
			inbornModificator.modifierType = ModifierType.RAINBOW;
		}
		else if (Mathf.RoundToInt(inbornModificator.modifier * 100) >= Mathf.RoundToInt(CreateFullMegaEvolveInbornModifier(false, true, true).modifier * 100))
			inbornModificator.modifierType = ModifierType.GOLD;
		else
			inbornModificator.modifierType = ModifierType.GREEN;
	}

	public InbornModifierObscured CreateFullMegaEvolveInbornModifier(bool includeMegaMods, bool includeEliteMods)
	{
		// Builds the same value as the three-flag overload, uncapped.
		return CreateFullMegaEvolveInbornModifier(includeMegaMods, includeEliteMods, false);
	}

	public string GetInbornModifiersDescr()
	{
		if (!HasInbornModifier) return string.Empty;
		// %val% becomes the modifier in whole percent, so 0.25 shows as 25.
		return (Localization.instance.Get("#inborn_modifier_descr") + inbornModificator.GetInbornTypeDescr())
			.Replace("%val%", Mathf.RoundToInt(inbornModificator.modifier * 100) + string.Empty);
	}

	public InbornType GetMainAttribute()
	{
		switch (monster_class)
		{
			case Class.DEFENCE: return InbornType.DEFENCE;
			case Class.HP: return InbornType.HP;
			case Class.BUFF: return InbornType.REGEN;
			// Every class other than DEFENCE, HP and BUFF maps to ATTACK.
			default: return InbornType.ATTACK;
		}
	}

	public static string GetStringByInborn(InbornType type)
	{
		return Localization.instance.Get("#inborn_" + type.ToString().ToLower());
	}
	#endregion

	#region evolve
	public int EvolveRecipes() { return evolve_id_1.Length; }

	public int KnownRecipes()
	{
		RecipeDataObscured recipe = UserDataStorage.AllKnownRecipes.Find(x => x.monster_id == monster_id);
		// No entry means 0 known recipes. CanEvolveToNow still lets the first recipe through.
		return recipe == null ? 0 : (int)recipe.known_recipes;
	}

	public bool KnownForRecipeMonster()
	{
		return UserDataStorage.KnownMonstersIDs.Contains(monster_id);
	}

	public bool CanEvolveTo() { return EvolveRecipes() > 0; }

	public bool CanEvolveFrom()
	{
		// EvolveVariants maps a monster id to the monsters whose recipes can use it as an
		// ingredient.
		return MonsterDataHelper.EvolveVariants.ContainsKey(monster_id) && MonsterDataHelper.EvolveVariants[monster_id].Count > 0;
	}

	public bool CanEvolveFromMonster(int ingredient_id)
	{
		for (int i = 0; i < EvolveRecipes(); i++)
			if (Array.IndexOf(RecipeIds(i), ingredient_id) >= 0) return true;
		return false;
	}

	/// <summary>
	/// The monster that evolves into this one (its next_evolve_step is this id), or null.
	/// </summary>
	public MonsterData prevEvolveStep
	{
		get
		{
			// Searches the whole row list on every read. The first match wins, and its row is
			// fetched again by id.
			MonsterData prev = MonsterDataHelper.MonstersList.Find(x => x.next_evolve_step == monster_id);
			return prev == null ? null : MonsterDataHelper.GetMonsterDataById(prev.monster_id);
		}
	}

	public bool isFirstEvolution { get { return prevEvolveStep == null; } }

	int[] RecipeIds(int i)
	{
		List<int> ids = new List<int>();
		// Recipe i takes column i of each evolve_id array. For example, evolve_id_1 = [5, 7] and
		// evolve_id_2 = [6, 0] give recipe 0 the ids 5 and 6, and recipe 1 only the id 7.
		foreach (int[] arr in new int[][] { evolve_id_1, evolve_id_2, evolve_id_3, evolve_id_4, evolve_id_5 })
			if (i < arr.Length && arr[i] > 0) ids.Add(arr[i]);
		return ids.ToArray();
	}

	int RecipeLevel(int i, int k)
	{
		int[][] levels = { evolve_level_1, evolve_level_2, evolve_level_3, evolve_level_4, evolve_level_5 };
		// k picks the evolve_level column. A missing entry means level 1.
		return i < levels[k].Length ? levels[k][i] : 1;
	}

	public int GetIngredientsCount(int recipe) { return RecipeIds(recipe).Length; }

	/// <summary>
	/// How many ingredients of a recipe the player owns (each owned copy counts once).
	/// </summary>
	public int GetIngredientsInBackpack(int recipe)
	{
		// Each copy found is taken out of the pool, so a recipe that needs the same id twice needs
		// two copies.
		List<MonsterData> pool = UserDataStorage.AllAvailableMonsters();
		int count = 0;
		foreach (int id in RecipeIds(recipe))
		{
			MonsterData found = pool.Find(m => m.monster_id == id);
			if (found != null) { pool.Remove(found); count++; }
		}
		return count;
	}

	public int GetKnownIngredients(int recipe)
	{
		List<int> known = UserDataStorage.KnownMonstersIDs;
		return Array.FindAll(RecipeIds(recipe), id => known.Contains(id)).Length;
	}

	/// <summary>
	/// The recipe's price less the castle's evolve discounts (for all, the race and the class).
	/// </summary>
	public int getEvolveCurrentPrice(int recipe)
	{
		int price = recipe < evolve_price.Length ? evolve_price[recipe] : 0;
		float discount = boosters == null ? 0f : boosters.evolveDiscountForAll + boosters.getEvolveCurrentRaceDiscount(race) + boosters.getEvolveCurrentClassDiscount(monster_class);
		// Discounts add up and the factor stays within 0..1. Price 1000 with 0.1 for all and 0.15
		// for the race gives 750, and discounts of 1 or more make the recipe free.
		return Mathf.RoundToInt(price * Mathf.Clamp01(1f - discount));
	}

	/// <summary>
	/// True when a known, unlocked recipe (or only recipe) has every ingredient, at its level, among
	/// the player's monsters (and was_in_backpack).
	/// </summary>
	public bool CanEvolveToNow(List<MonsterData> was_in_backpack = null, int recipe = -1)
	{
		List<MonsterData> owned = UserDataStorage.AllAvailableMonsters();
		// Extra monsters are added unless they are already among the owned ones.
		if (was_in_backpack != null) owned.AddRange(was_in_backpack.FindAll(x => !owned.Contains(x)));
		// At least the first recipe always counts as known.
		int known = Mathf.Max(1, KnownRecipes());
		for (int i = 0; i < EvolveRecipes(); i++)
		{
			// A recipe is skipped when a different one is asked for, when it is not known yet, or
			// when its unlock level is above the player's level.
			if (recipe >= 0 && i != recipe) continue;
			if (i >= known) continue;
			if (i < evolve_unlock_level.Length && evolve_unlock_level[i] > UserDataStorage.Level) continue;
			// Each recipe starts from a fresh pool, and a copy taken for one ingredient cannot
			// serve another.
			List<MonsterData> pool = new List<MonsterData>(owned);
			bool all = true;
			int[] ids = RecipeIds(i);
			for (int k = 0; k < ids.Length && all; k++)
			{
				int need = RecipeLevel(i, k);
				MonsterData found = pool.Find(m => m.monster_id == ids[k] && m.level >= need);
				if (found == null) all = false; else pool.Remove(found);
			}
			// A recipe with no ingredients never passes.
			if (all && ids.Length > 0) return true;
		}
		return false;
	}

	public bool CanEvolveFromNow(List<MonsterData> was_in_backpack = null)
	{
		return CanEvolveFrom() && MonsterDataHelper.EvolveVariants[monster_id].Exists(x => x.CanEvolveToNow(was_in_backpack));
	}

	public bool CanEvolveIngredientsFromNow(List<MonsterData> was_in_backpack)
	{
		// Simply the opposite of CanEvolveFromNow.
		return !CanEvolveFromNow(was_in_backpack);
	}

	public bool HasKnownEvolveMonster()
	{
		return CanEvolveFrom() && MonsterDataHelper.EvolveVariants[monster_id].Exists(x => x.KnownForRecipeMonster());
	}

	/// <summary>
	/// Counts owned copies (monster id to count) and tells whether one of them can go into a recipe
	/// of a monster this one evolves to.
	/// </summary>
	public bool CanEvolveFromThisSet(Dictionary<int, int> monsters)
	{
		if (!CanEvolveFrom()) return false;
		foreach (MonsterData target in MonsterDataHelper.EvolveVariants[monster_id])
			for (int i = 0; i < target.EvolveRecipes(); i++)
			{
				Dictionary<int, int> need = new Dictionary<int, int>();
				// Counts how many of each id a recipe needs, so ids 4, 4 and 9 need two of 4 and
				// one of 9. A recipe passes only when it contains this monster and the given
				// counts cover every need.
				foreach (int id in target.RecipeIds(i)) need[id] = need.ContainsKey(id) ? need[id] + 1 : 1;
				bool all = need.ContainsKey(monster_id);
				foreach (KeyValuePair<int, int> pair in need)
					if (!monsters.ContainsKey(pair.Key) || monsters[pair.Key] < pair.Value) all = false;
				if (all) return true;
			}
		return false;
	}

	public MonsterData GetPrevRarityMonster(int recipe)
	{
		foreach (int id in RecipeIds(recipe))
		{
			MonsterData m = MonsterDataHelper.GetMonsterDataById(id, true);
			if (m != null && m.next_evolve_step == monster_id) return m;
		}
		// When no ingredient of the recipe evolves into this monster, the row whose next step is
		// this id is used, which may be null.
		return prevEvolveStep;
	}

	public MonsterData GetLastEvolveMonster()
	{
		MonsterData mon = this;
		// Follows next_evolve_step until it is 0 or less or its row is not found.
		while (mon.next_evolve_step > 0)
		{
			MonsterData next = MonsterDataHelper.GetMonsterDataById(mon.next_evolve_step, true);
			if (next == null) break;
			mon = next;
		}
		// With no further step, a copy of this row with its current skin and no state is returned
		// instead of this object.
		return mon == this ? Clone(true, false) : mon;
	}
	#endregion

	#region names and sprites
	public string GetName()
	{
		return Localization.instance.Get("#monster_" + monster_id + "_name");
	}

	public string GetClassString() { return Localization.instance.Get("#class_" + monster_class.ToString().ToLower()); }
	public string GetRaceString() { return Localization.instance.Get("#race_" + race.ToString().ToLower()); }
	public string GetGenderString() { return gender == Gender.NULL ? string.Empty : Localization.instance.Get("#gender_" + gender.ToString().ToLower()); }
	public string GetRarityShortName() { return Localization.instance.Get("#rarity_short_" + rarity.ToString().ToLower()); }
	public string GetRarityByFullName() { return Localization.instance.Get("#rarity_" + rarity.ToString().ToLower()); }
	public string GetClassSprite() { return IsWall || monster_class == Class.NO || monster_class == Class.NONE ? "all" : "class_" + monster_class.ToString().ToLower(); }
	/// <summary>
	/// Both colours come from grade, not from rarity.
	/// </summary>
	public Color GetTextColorByRarity() { return Constants.MONSTER_RARITY_COLORS[grade]; }
	public Color GetSpriteColorByRarity() { return Constants.MONSTER_RARITY_COLORS[grade]; }

	public static Rarity GetRarityByFullName(string name)
	{
		return ParseEnum(name, Rarity.NO);
	}

	public static string GetRaceSpriteByType(Race race)
	{
		return "race_" + race.ToString().ToLower();
	}

	public static string StatBGSpriteByRarity(Rarity rarity)
	{
		// The rarity's number picks the sprite, so RARE gives postament_3.
		return "postament_" + (int)rarity;
	}
	#endregion

	#region parsing
	static T ParseEnum<T>(string s, T fallback) where T : struct
	{
		T result;
		// Parsing ignores case and surrounding spaces. Null, empty or unknown text gives fallback,
		// and Enum.TryParse also accepts numeric text.
		return Enum.TryParse<T>((s ?? string.Empty).Trim(), true, out result) ? result : fallback;
	}

	static List<T> ParseList<T>(string s, T fallback) where T : struct
	{
		List<T> result = new List<T>();
		// The text is split on commas and semicolons, with empty parts dropped. An unknown part
		// adds the fallback instead of being skipped.
		foreach (string part in (s ?? string.Empty).Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
			result.Add(ParseEnum(part, fallback));
		return result;
	}

	public static Class GetClassByString(string s) { return ParseEnum(s, Class.NULL); }
	/// <summary>
	/// Unknown race text becomes None, not NO or NONE.
	/// </summary>
	public static Race GetRaceByString(string s) { return ParseEnum(s, Race.None); }
	public static Gender GetGenderByString(string s) { return ParseEnum(s, Gender.NULL); }
	public static List<Class> GetClassListByString(string s) { return ParseList(s, Class.NULL); }
	public static List<Race> GetRaceListByString(string s) { return ParseList(s, Race.None); }
	public static List<Gender> GetGenderListByString(string s) { return ParseList(s, Gender.NULL); }
	#endregion

	#region flags
	public bool IsWall { get { return isWall; } }
	public bool IsShadow { get { return isShadow; } }
	public bool IsSummoned { get { return isSummoned; } }
	public bool IsWarlord { get { return isWarlord; } }
	public bool GetIsWarlord() { return isWarlord; }
	#endregion

	#region skins and views
	public void ApplySkin(SkinData skin)
	{
		if (skin == null) skin = defaultSkin;
		if (skin == null) return;
		currentSkin = skin;
		image = skin.image;
		image_x_shift = skin.image_x_shift;
		image_y_shift = skin.image_y_shift;
		imageScale = skin.imageScale;
		small_atlas_num = skin.small_atlas_num;
	}

	/// <summary>
	/// Applies the skin the player activated for this monster, or the default one.
	/// </summary>
	public void ApplyPlayerSkin()
	{
		ApplySkin(UserDataStorage.GetActualSkin(monster_id) ?? defaultSkin);
	}

	/// <summary>
	/// Uses Unity's overloaded null test, so a destroyed view counts as absent.
	/// </summary>
	static bool Alive(UnityEngine.Object view) { return view != null; }

	/// <summary>
	/// A view is returned only while it exists and still shows this exact object, not a copy.
	/// </summary>
	public FieldMonster GetFieldMonster() { return Alive(fieldView) && fieldView.Data == this ? fieldView : null; }
	public FieldMonster GetBackPackMonster() { return Alive(backpackArmyView) && backpackArmyView.Data == this ? backpackArmyView : null; }
	public BackpackMonster GetBackPackPlaceMonster() { return Alive(backpackPlaceView) && backpackPlaceView.Data == this ? backpackPlaceView : null; }
	#endregion

	#region copies and saves
	/// <summary>
	/// A fresh copy of the row (not real_id, level, exp or place). withSkin keeps the current skin;
	/// withState keeps health, buffs and the inborn bonus.
	/// </summary>
	public MonsterData Clone(bool withSkin = true, bool withState = false)
	{
		// MemberwiseClone copies references, so the lists and the map are copied below to keep
		// later changes apart. Skill and skin objects stay shared.
		MonsterData copy = (MonsterData)MemberwiseClone();
		copy.Skills = new List<SkillData>(Skills);
		copy.setSkills = new List<SkillData>(setSkills);
		copy.permanentSources = new Dictionary<string, KeyValuePair<ItemData.ParameterType, float>>(permanentSources);
		// The copy is linked to no view, and real_id, level, Exp and place start fresh.
		copy.fieldView = copy.backpackArmyView = null;
		copy.backpackPlaceView = null;
		copy.real_id = 0;
		copy.level = 1;
		copy.Exp = 0;
		copy.ArmyPlace = Vector2.zero;
		// Without withSkin, the default skin's picture fields replace the current ones.
		if (!withSkin) copy.ApplySkin(defaultSkin);
		if (withState)
		{
			// With withState, buffs, strengthMult and health stay as copied, and the inborn bonus
			// is cloned when the source has one.
			copy.tryGetInbornModificator(this);
		}
		else
		{
			copy.inbornModificator = null;
			copy.attack_buff = copy.defence_buff = copy.max_health_buff = copy.regen_buff = copy.speed_buff = copy.range_buff = 0;
			copy.strengthMult = 1f;
			// Health is set after strengthMult is reset, so it equals the plain max_health.
			copy.health = copy.max_health;
		}
		return copy;
	}

	public MonsterSaveDataObscured SaveData
	{
		get
		{
			// Only id, exp, place and inborn are saved. Level is rebuilt from exp when the save is
			// loaded.
			return new MonsterSaveDataObscured
			{
				real_id = real_id,
				monster_id = monster_id,
				exp = Exp,
				ArmyPlace = ArmyPlace,
				inbornModificator = inbornModificator != null ? inbornModificator.Clone() : null
			};
		}
	}

	/// <summary>
	/// A monster built from its row and a saved copy: id, exp (and so level), place and inborn.
	/// </summary>
	public static MonsterData ApplySaveData(MonsterSaveDataObscured save)
	{
		// Starts from a new row from MonsterDataHelper, so monster_id must be known there.
		MonsterData mon = MonsterDataHelper.GetMonsterDataById(save.monster_id);
		mon.real_id = save.real_id;
		mon.Exp = save.exp;
		mon.ArmyPlace = save.ArmyPlace;
		mon.Owner = OwnerType.PLAYER;
		// Level is reset to 1 first so that CheckForNewLevel derives it from exp alone.
		mon.level = 1;
		mon.CheckForNewLevel();
		if (save.inbornModificator != null)
		{
			mon.inbornModificator = save.inbornModificator.Clone();
			mon.inbornModificator.monster = mon;
		}
		if (NUserData._instance != null) mon.ApplyPlayerSkin(); // the profile's own monsters take theirs once it is in (UserDataStorage.RecieveUserLoaded)
		// Health is set last because max_health depends on the level set above.
		mon.health = mon.max_health;
		return mon;
	}

	public static MonsterExtendedSaveData GetExtendedSaveData(MonsterData mon)
	{
		MonsterSaveDataObscured save = mon.SaveData;
		return new MonsterExtendedSaveData
		{
			real_id = save.real_id,
			monster_id = save.monster_id,
			exp = save.exp,
			ArmyPlace = save.ArmyPlace,
			inbornModificator = save.inbornModificator,
			level = mon.level,
			health = mon.health,
			Owner = mon.Owner,
			summoned_on_level = mon.summoned_on_level,
			captured_on_level = mon.captured_on_level,
			turns_before_unsummon = mon.turns_before_unsummon
		};
	}

	public static MonsterData ApplyExtendedSaveData(MonsterExtendedSaveData save)
	{
		MonsterData mon = ApplySaveData(save);
		// The saved level and health override what exp gave in ApplySaveData.
		mon.level = save.level;
		mon.health = save.health;
		mon.Owner = save.Owner;
		mon.summoned_on_level = save.summoned_on_level;
		mon.captured_on_level = save.captured_on_level;
		mon.turns_before_unsummon = save.turns_before_unsummon;
		return mon;
	}

	public static MonsterCapturedSaveData GetCapturedSaveData(MonsterData mon)
	{
		MonsterSaveDataObscured save = mon.SaveData;
		return new MonsterCapturedSaveData
		{
			real_id = save.real_id,
			monster_id = save.monster_id,
			exp = save.exp,
			ArmyPlace = save.ArmyPlace,
			inbornModificator = save.inbornModificator,
			isEasyCapturable = mon.isEasyCapturable
		};
	}

	public static MonsterData ApplyCapturedSaveData(MonsterCapturedSaveData save)
	{
		// The captured data is turned back into a plain save first, and then the capture flag is
		// restored.
		MonsterData mon = ApplySaveData(save.GetSaveData());
		mon.isEasyCapturable = save.isEasyCapturable;
		return mon;
	}
	#endregion
}
