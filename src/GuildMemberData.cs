using System;

/// <summary>
/// A guild member as the server sends it (guilds/get_guild_members "members", and "member" after a
/// rank change or a new member): profile, rank, guild war stats and completed guild levels. The
/// int flags read as true only when exactly 1.
/// </summary>
[Serializable]
public class GuildMemberData
{
	public int id;
	public int guild_id;
	public string profile_id;
	public string player_name;
	public int player_level;
	public string create_country;
	public float army_strength;
	public float max_army_strength;
	public PlayerGuildRank rank;
	public int points;
	public int points_gained;
	public int points_lost;
	public int contribution;
	public int influence;
	public int gems;
	public int cur_victories;
	public int max_victories;
	public DateTime lastAttack;
	public DateTime joinedTime;
	public string update_datetime;
	public int has_shield;
	public int can_attack = 1;
	public GuildLevelInfo[] levels_completed = new GuildLevelInfo[0];
	public bool waitingForRemove;

	public bool HasShield { get { return has_shield == 1; } }

	public bool CanAttack
	{
		get { return can_attack == 1; }
		set { can_attack = value ? 1 : 0; }
	}

	public string GetSpriteByCountry()
	{
		return AtlasHandler.GetSpriteByCountry(create_country);
	}

	/// <summary>
	/// Also stores the result, so the recorded maximum never falls below the current strength.
	/// </summary>
	public float MaxArmyStrength()
	{
		max_army_strength = Math.Max(army_strength, max_army_strength);
		return max_army_strength;
	}

	/// <summary>
	/// Guild levels completed, each level counted as often as it was completed.
	/// </summary>
	public int GetLevelsCompleted()
	{
		int count = 0;
		foreach (GuildLevelInfo level in levels_completed)
		{
			count += level.count;
		}
		return count;
	}

	/// <summary>
	/// The most recently completed guild level, or null when none is.
	/// </summary>
	public GuildLevelInfo GetLastCompletedLevel()
	{
		GuildLevelInfo last = null;
		foreach (GuildLevelInfo level in levels_completed)
		{
			if (last == null || level.completed_time > last.completed_time)
			{
				last = level;
			}
		}
		return last;
	}
}
