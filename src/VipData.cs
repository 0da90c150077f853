using System.Collections.Generic;

/// <summary>
/// One perk of a VIP level: a reward given on reaching it, a bank multiplier, or a coming perk.
/// </summary>
public class VipData
{
	public enum EffectType { Reward, BankMultiplier, ComingSoon }

	public int level;
	public EffectType effect;
	public float value;
	public List<LevelReward> rewards = new List<LevelReward>();

	public string GetDescription()
	{
		return Localization.instance.Get("#vip_effect_" + effect.ToString().ToLower()).Replace("%val%", value.ToString());
	}
}

/// <summary>
/// A warlord the player can buy: its monster, price and VIP lock, and the effect shown on buying.
/// </summary>
public class WarlordBuyData
{
	public int id;
	public int monsterId;
	public ResourceType resource;
	public float price;
	public int vipLock;
	public SkillEffect.EffectType effect;
}

/// <summary>
/// A store DLC and the rewards it gives.
/// </summary>
public class DlcData
{
	public string id;
	public List<LevelReward> rewards = new List<LevelReward>();
}
