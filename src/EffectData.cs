using UnityEngine;

/// <summary>
/// How a monster's strike looks and sounds: the flying missile, the hit and impact effects, the
/// attacker's own move ("meele" or a shot) and their sounds. One row of the effects config.
/// </summary>
public class EffectData
{
	public int id;
	public string attack_effect = string.Empty;
	public string self_effect = string.Empty;
	public string fly_effect = string.Empty;
	public string hit_effect = string.Empty;
	public string impact_effect = string.Empty;
	public Color impact_color = Color.red;
	public float size_multiplier = 1f;
	public float fly_speed = 1f;
	public bool tween_on_complete;
	public string sound_name = string.Empty;
	public string sound_hit_name = string.Empty;

	public SkillEffect.EffectType GetAttackEffectType()
	{
		return SkillEffect.GetEffectTypeByString(attack_effect);
	}
}

/// <summary>
/// An effect over the whole field from StartRow until EndRow (-1: to the end of the level).
/// </summary>
public class FieldEffectData
{
	public string EffectName { get; set; }
	public int StartRow { get; set; }
	public int EndRow { get; set; }

	/// <summary>
	/// A new object of the effect's prefab (Resources/FieldEffects/EffectName).
	/// </summary>
	public GameObject GetEffectObject()
	{
		GameObject prefab = Resources.Load<GameObject>("FieldEffects/" + EffectName);
		GameObject effect = prefab != null ? Object.Instantiate(prefab) : new GameObject(EffectName);
		if (effect.GetComponent<FieldEffect>() == null)
			effect.AddComponent<FieldEffect>();
		return effect;
	}
}

/// <summary>
/// An aura skill acting on a monster, with the monster that casts it.
/// </summary>
public class AuraData
{
	public FieldMonster auraCaster { get; private set; }
	public SkillData AuraSkill { get; private set; }
	public SkillData AuraSkillAdd { get; set; }

	public AuraData(FieldMonster caster, SkillData skill)
	{
		auraCaster = caster;
		AuraSkill = skill;
	}
}
