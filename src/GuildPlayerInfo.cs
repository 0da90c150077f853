using System;

/// <summary>
/// The player's own guild summary as the server sends it (guilds player info): rank (None outside
/// a guild), war points, donated gems, the guild's level and size, and when the player entered.
/// </summary>
[Serializable]
public class GuildPlayerInfo
{
	public PlayerGuildRank rank;
	public int points;
	public int gems;
	public int guild_level;
	public int current_members;
	public int current_requests;
	public DateTime enter_datetime;

	public DateTime GetEnterDateTime { get { return enter_datetime; } }
}
