/*
 * A plain record of guild war progress that converts to and from GuildWarClientDataObscured, whose
 * counters use the anti-cheat ObscuredInt type. Each conversion builds a new object, so later
 * changes to the copy do not reach the source.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

[System.Serializable]
public class GuildWarClientData
{
	public GuildWarClientData(){}

	public GuildWarClientData(int _guild_war_id, int _victories_count, int _max_victories, int _guild_id, System.DateTime _expired_on)
	{
		guild_war_id = _guild_war_id;
		victories_count = _victories_count;
		max_victories = _max_victories;
		guild_id = _guild_id;
		expired_on = _expired_on;
	}

	public int guild_war_id { get; set; }
	public int victories_count { get; set; }
	public int max_victories { get; set; }
	public int guild_id { get; set; }
	public System.DateTime expired_on { get; set; }

	public bool isExpired
	{
		// The check is strictly later, so at exactly expired_on the war is not expired yet.
		get { return UserDataStorage.serverNowTime > this.expired_on; }
	}

	public GuildWarClientDataObscured ToGuildWarClientDataObscured()
	{
		return new GuildWarClientDataObscured()
		{
			guild_war_id		= guild_war_id,
				victories_count		= victories_count,
				max_victories		= max_victories,
				guild_id			= guild_id,
				expired_on			= expired_on
		};
	}

	public static implicit operator GuildWarClientDataObscured(GuildWarClientData value)
	{
		// A null source converts to null instead of throwing.
		if (value == null) return null;

		return value.ToGuildWarClientDataObscured();
	}
}
