/*
 * Holds a monster's inborn stat modifier in two forms. InbornModifier is a plain float-and-type
 * pair that Newtonsoft.Json serializes, with the type written as its enum name.
 * InbornModifierObscured is the runtime form, whose stat properties scale a linked MonsterData's
 * stats. The implicit operators in both directions copy modifier and modifierType through
 * ToInbornModifierObscured and ToInbornModifier, and turn null into null. No conversion or Clone
 * copies the monster link, so it must be set on the runtime object before its stat properties
 * return anything but 0.
 */
using UnityEngine;



using CodeStage.AntiCheat.ObscuredTypes;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

[System.Serializable]
public class InbornModifier 
{
	public InbornModifier(){}
	public float modifier { get; set; }

	/// <summary>
	/// Written to and read from JSON as the enum name, such as "GOLD", not as its number.
	/// </summary>
	[JsonConverter(typeof(StringEnumConverter))]
	public ModifierType modifierType { get; set; }

	public InbornModifierObscured ToInbornModifierObscured()
	{
		return new InbornModifierObscured() 
		{
			modifier = this.modifier,
			modifierType = this.modifierType
		};
	}

	public static implicit operator InbornModifierObscured(InbornModifier value)
	{
		if (value == null)
			return null;

		return value.ToInbornModifierObscured();
	}
}


public class InbornModifierObscured 
{
	public MonsterData monster;

	public InbornModifierObscured() 
	{
		this.modifierType = ModifierType.NONE;
		this.modifier = 0;
	}

	/// <summary>
	/// Each stat property multiplies the monster's base stat plus its permanent booster by
	/// modifier. For example, max_health 100, booster 20 and modifier 0.1 give 12. With no monster
	/// linked they give 0.
	/// </summary>
	public ObscuredFloat  hp_modifier{get{
			if (monster==null)return 0;
			return  (monster.max_health + monster.permanentHealthBooster) * this.modifier;
		}}
	public ObscuredFloat  attack_modifier{get{
			if (monster==null)return 0;
			return (monster.attack + monster.permanentAttackBooster) * this.modifier;
		}}
	public ObscuredFloat  defence_modifier{get{
			if (monster==null)return 0;
			return (monster.defence + monster.permanentDefenceBooster) * this.modifier;
		}}
	public ObscuredFloat  regen_modifier{get{
			if (monster==null)return 0;
			return (monster.regen + monster.permanentRegenBooster) * this.modifier;
		}}
	public ObscuredFloat  speed_modifier{get{
			if (monster==null)return 0;
			return (monster.speed + monster.permanentSpeedBooster) * this.modifier;
		}}

	private float _modifier;

	public float modifier 
	{
		set 
		{
            // An infinite value is stored as 0.05; any other value is kept as given.
            if (float.IsInfinity(value))
            {
                value = 0.05f;
            }
			_modifier = value;
		}
		get 
		{ 
			return _modifier;
		}
	}

	public ModifierType modifierType { get; set; }

	public InbornModifier ToInbornModifier()
	{
		return new InbornModifier() 
		{
			modifier = this.modifier,
			modifierType = this.modifierType
		};
	}

	/// <summary>
	/// The copy carries modifier and type only; its monster stays null until assigned.
	/// </summary>
	public InbornModifierObscured Clone()
	{
		return new InbornModifierObscured() 
		{
			modifier = this.modifier,
			modifierType = this.modifierType
		};
	}

	public bool HasInbornBonus()
    {
		return modifier > 0;
    }

	/// <summary>
	/// Uses the same key scheme as GetInbornTypeDescr with a "_catch_" part and no leading
	/// separator; NONE gives an empty string.
	/// </summary>
	public string GetInbornTypeDescrCatch()
	{
		if (modifierType != ModifierType.NONE)
			return Localization.instance.Get("#inborn_modifier_catch_" + modifierType + "_descr");

		return string.Empty;
	}

	/// <summary>
	/// Builds the key from the enum name, so GOLD gives "#inborn_modifier_GOLD_descr". It prefixes
	/// ", " so the text can be appended after other text; NONE gives an empty string.
	/// </summary>
	public string GetInbornTypeDescr()
	{
		if (modifierType != ModifierType.NONE)
			return ", " + Localization.instance.Get("#inborn_modifier_" + modifierType + "_descr");
		
		return string.Empty;
	}

	/// <summary>
	/// Adds another modifier scaled by this object's monster star_up_modifier: 0.1 with a
	/// star_up_modifier of 2 adds 0.2. With isModulated the added amount is capped, by the gold
	/// constant for GOLD and RAINBOW and by the other constant for every other type. A null mod
	/// adds nothing; monster must already be set.
	/// </summary>
	public void AddIbornValues(InbornModifierObscured mod, bool isModulated = false)
	{
		if (mod == null)
			return;

		float val = mod.modifier * monster.star_up_modifier;

		if (isModulated)
		{
			if(mod.modifierType == ModifierType.GOLD || mod.modifierType == ModifierType.RAINBOW)
				val = Mathf.Min(val, Constants.inborn_side_ingredient_reducion_gold);
			else
				val = Mathf.Min(val, Constants.inborn_side_ingredient_reducion);
		}

		this.modifier += val;
	}

	public static Color GetColorByType(ModifierType type)
	{
		return Color.white;
	}

	/// <summary>
	/// NONE and any unlisted type fall back to the same sprite as GOLD.
	/// </summary>
	public static string GetSpriteByType(ModifierType type)
	{
		switch (type)
		{
		case ModifierType.GREEN:
			return "plus_evolve";
		case ModifierType.GOLD:
			return "plus_gold";
		case ModifierType.RAINBOW:
			return "gold_plus";
		default:
			return "plus_gold";
		}
	}

	/// <summary>
	/// Equality compares modifier only, so two objects with equal values but different types are
	/// equal.
	/// </summary>
	public override bool Equals(object obj)
	{
		if (!(obj is InbornModifierObscured))
			return false;

		if (obj == null)
			return (this == null);

		return ((InbornModifierObscured)obj).modifier == this.modifier;
	}

	public override int GetHashCode()
	{
		return (3*modifier.GetHashCode()) + (7*modifierType.GetHashCode());
	}

	public static implicit operator InbornModifier(InbornModifierObscured value)
	{
		if (value == null)
			return null;

		return value.ToInbornModifier();
	}
}
