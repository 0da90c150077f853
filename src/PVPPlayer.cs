using System;

/// <summary>
/// A PvP rival as the server sends it (pvp/get_opponents, pvp/get_players_by_id, and inside a
/// match): profile, army, warlord, skins and ranks. Ranks below 0 mean "not ranked".
/// </summary>
[Serializable]
public class PVPPlayer
{
	public string account_id;
	public string user_id;
	public string player_country;
	public int level;
	public int gold;
	public int rating;
	public float armyStrength;
	public float maxArmyStrength;
	public int warlord_monster_id;
	public MonsterSaveDataObscured[] ArmyMonsterSaveData = new MonsterSaveDataObscured[0];
	public PlayerSkins skins = new PlayerSkins();
	public int totalPlayDays;
	public int lastLoginDays;
	public int like_count;
	public bool liked;
	public int pvp_weekly_rank = -1;
	public int pvp_monthly_rank = -1;

	public string GetSpriteByCountry()
	{
		return AtlasHandler.GetSpriteByCountry(player_country);
	}

	/// <summary>
	/// Also stores the result, so the recorded maximum never falls below the current strength.
	/// </summary>
	public float MaxArmyStrength()
	{
		maxArmyStrength = Math.Max(armyStrength, maxArmyStrength);
		return maxArmyStrength;
	}
}

/// <summary>
/// The skin family ids a player has switched on.
/// </summary>
[Serializable]
public class PlayerSkins
{
	public int[] active = new int[0];
}
