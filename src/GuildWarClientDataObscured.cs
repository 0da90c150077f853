/*
 * Holds guild war progress with the integer counters stored as ObscuredInt. ToGuildWarClientData
 * or the implicit operator turns it back into a new GuildWarClientData, and ToString gives a
 * one-line text summary.
 */
using UnityEngine;

public class GuildWarClientDataObscured
{
	public GuildWarClientDataObscured(){}

	public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt guild_war_id { get; set; }
	public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt victories_count { get; set; }
	public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt max_victories { get; set; }
	public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt guild_id { get; set; }
	public System.DateTime expired_on { get; set; }

	public bool isExpired
	{
		get { return UserDataStorage.serverNowTime > this.expired_on; }
	}

	public GuildWarClientData ToGuildWarClientData()
	{
		return new GuildWarClientData()
		{
			guild_war_id		= guild_war_id,
			victories_count		= victories_count,
			max_victories		= max_victories,
			guild_id			= guild_id,
			expired_on			= expired_on
		};
	}

	public override string ToString()
	{
		// Example: id 5, guild 7 and 1 of 3 victories give "id 5, guild 7, cur 1, max 3, expires "
		// followed by the date text.
		string result = "id "+guild_war_id+", guild "+guild_id+", cur "+victories_count+", max "+max_victories+", expires "+expired_on;

		return result;
	}

	public static implicit operator GuildWarClientData(GuildWarClientDataObscured value)
	{
		if (value == null) return null;
		
		return value.ToGuildWarClientData();
	}
}
