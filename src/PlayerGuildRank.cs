/// <summary>
/// A player's rank in a guild; the server sends and takes the number (None: not in a guild).
/// </summary>
public enum PlayerGuildRank
{
	None = 0,
	MEMBER = 1,
	TREASURER = 2,
	SERGEANT = 3,
	OFFICER = 4,
	GM = 5
}

/// <summary>
/// Who made a guild request (GuildRequestInfo.state): the player asking to join, or a member
/// inviting the player.
/// </summary>
public enum GuildRequestState
{
	CREATED_BY_PLAYER = 1,
	CREATED_BY_MEMBER = 2
}
