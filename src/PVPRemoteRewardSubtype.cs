/// <summary>
/// The kind of a server reward (RemoteRewardData.type); read and written by name.
/// </summary>
public enum RemoteRewardType
{
	custom,
	social,
	daily,
	pvp,
	rating,
	redeem,
	vip
}

/// <summary>
/// What a PvP or custom reward was given for (RemoteRewardData.subtype, LevelReward.Pvp_Subtype);
/// read and written by name.
/// </summary>
public enum PVPRemoteRewardSubtype
{
	None,
	win,
	lose,
	strike,
	tournament,
	guild_spent_balance
}
