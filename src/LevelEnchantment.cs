using System;
using UnityEngine;

/// <summary>
/// A level's change of one stat for some monsters: whose (type: all, enemies, friends), which
/// (target: all, a class, a race or a rarity), the stat and its value ("10%" or "25"). A localized
/// enchantment has text keys and is shown to the player.
/// </summary>
[Serializable]
public class LevelEnchantment
{
	public enum EnchantmentType { ALL, ENEMIES, FIRENDS }
	public enum EnchantmentTarget { ALL, CLASSED, TYPED, RARITY }

	public EnchantmentType type;
	public EnchantmentTarget target;
	public MonsterData.Class targetClass = MonsterData.Class.NULL;
	public MonsterData.Race targetRace = MonsterData.Race.None;
	public MonsterData.Rarity targetRarity = MonsterData.Rarity.NULL;
	public SkillData.SkillType modifiedParam;
	public float val;
	public bool isPercent;
	public string locKey = string.Empty;

	public LevelEnchantment() { }

	public LevelEnchantment(string _type, string _target, string _param, string _val, string _locKey)
	{
		string t = _type.Trim().ToLower();
		type = t == "enemies" ? EnchantmentType.ENEMIES : t == "friends" ? EnchantmentType.FIRENDS : EnchantmentType.ALL;
		target = EnchantmentTarget.ALL;
		string tg = _target.Trim();
		if (tg != string.Empty && tg.ToLower() != "all")
		{
			if ((targetClass = MonsterData.GetClassByString(tg)) != MonsterData.Class.NULL) target = EnchantmentTarget.CLASSED;
			else if ((targetRace = MonsterData.GetRaceByString(tg)) != MonsterData.Race.None) target = EnchantmentTarget.TYPED;
			else if ((targetRarity = MonsterData.GetRarityByFullName(tg)) != MonsterData.Rarity.NO) target = EnchantmentTarget.RARITY;
		}
		modifiedParam = SkillData.GetSkillType(_param.Trim());
		string v = _val.Trim();
		isPercent = v.EndsWith("%");
		val = MyUtil.ValueToFloat(v.TrimEnd('%'));
		if (isPercent) val /= 100f;
		locKey = _locKey.Trim();
	}

	public bool IsLocalized { get { return locKey != string.Empty; } }

	string ValueText { get { return isPercent ? Mathf.RoundToInt(val * 100) + "%" : ((int)val).ToString(); } }

	public string GetDescr()
	{
		return Localization.instance.Get("#" + locKey + "_descr").Replace("%val%", ValueText);
	}

	public string GetShortDescr()
	{
		return Localization.instance.Get("#" + locKey + "_short").Replace("%val%", ValueText);
	}

	public string GetSprite()
	{
		return "ench_" + modifiedParam.ToString().ToLower() + (val < 0 ? "_minus" : "_plus");
	}
}
