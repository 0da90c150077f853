using System;
using System.Collections.Generic;

/// <summary>
/// VIP levels: one row per perk (level, effect, value, rewards); points (on any row of a level)
/// are the VIP points needed to reach it.
/// </summary>
public class VipDataHelper : XMLHandler
{
	static VipDataHelper instance;
	List<VipData> _perks;
	Dictionary<int, int> _points;
	float _bankMultiplier = -1f;

	public VipDataHelper(bool read_xml)
	{
		_initPaths("XLS/Items/Vip.xlsx", "XML/Vip");
		instance = this;
		if (read_xml)
			ReadObjectsListFromXml();
	}

	public override void ReadObjectsListFromXml()
	{
		base.ReadObjectsListFromXml();
		_perks = new List<VipData>();
		_points = new Dictionary<int, int>();
		foreach (MyDataRow row in _readRows("level", "points", "effect", "value", "reward_type", "reward_count"))
		{
			VipData vip = new VipData();
			vip.level = int.Parse(row.ItemArray[0].ToString());
			if (row.ItemArray[1].ToString() != string.Empty)
				_points[vip.level] = int.Parse(row.ItemArray[1].ToString());
			vip.effect = (VipData.EffectType)Enum.Parse(typeof(VipData.EffectType), row.ItemArray[2].ToString(), true);
			vip.value = row.ItemArray[3].ToString() == string.Empty ? 0f : float.Parse(row.ItemArray[3].ToString(), System.Globalization.CultureInfo.InvariantCulture);
			vip.rewards = ParseRewards(row.ItemArray[4].ToString(), row.ItemArray[5].ToString());
			_perks.Add(vip);
		}
		_bankMultiplier = -1f;
	}

	/// <summary>
	/// Rewards from a list of reward names and a list of counts, both separated by ','.
	/// </summary>
	public static List<LevelReward> ParseRewards(string names, string counts)
	{
		List<LevelReward> rewards = new List<LevelReward>();
		string[] n = names.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
		string[] c = counts.Split(',');
		for (int i = 0; i < n.Length; i++)
			rewards.Add(new LevelReward(int.Parse(c[i]), n[i].Trim()));
		return rewards;
	}

	static VipDataHelper Instance
	{
		get
		{
			if (instance._perks == null)
				instance.ReadObjectsListFromXml();
			return instance;
		}
	}

	public static List<VipData> GetVipPreferencesForVip(int vip)
	{
		return Instance._perks.FindAll(x => x.level == vip);
	}

	/// <summary>
	/// Points needed for the next VIP level, or -1 at the top level.
	/// </summary>
	public static int GetPointsForNextVip()
	{
		int points;
		return Instance._points.TryGetValue(UserDataStorage.vip + 1, out points) ? points : -1;
	}

	/// <summary>
	/// The bank multiplier of the current VIP level (1 without one), kept until the level changes.
	/// </summary>
	public static float GetBankMultiplier()
	{
		if (Instance._bankMultiplier < 0f)
		{
			VipData perk = GetVipPreferencesForVip(UserDataStorage.vip).Find(x => x.effect == VipData.EffectType.BankMultiplier);
			instance._bankMultiplier = perk == null ? 1f : perk.value;
		}
		return instance._bankMultiplier;
	}

	public static void RecieveVipChanged()
	{
		Instance._bankMultiplier = -1f;
	}
}
