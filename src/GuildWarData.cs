/*
 * Describes one war between an attacking and a defending guild, seen from the guild in
 * cur_guild_id. The dates are kept as strings and each is parsed once, on first use. Which side
 * the current guild is on is found by comparing guild ids with cur_guild_id.
 */
using UnityEngine;

public class GuildWarData
{
	public GuildInfoData attack_guild;
	public GuildInfoData defend_guild;
	public string created_on;
	public string expired_on;
	public int attack_points;
	public int defence_points;
	public int id;
	public int cur_guild_id;
	public int cur_victories;
	public int max_victories;

	System.DateTime _createdDate;
	bool created_inited = false;
	System.DateTime _expiredDate;
	bool expired_inited = false;

	public System.DateTime GetCreatedDate()
	{
		// A bool flag, not a special date value, marks the parse as done, so later changes to
		// created_on are not seen.
		if(!created_inited)
		{
			_createdDate = MyUtil.ParseDateTimeFromString(created_on);
			created_inited = true;
		}
		
		return _createdDate;
	}
	
	public System.DateTime GetExpiredDate()
	{
		if(!expired_inited)
		{
			_expiredDate = MyUtil.ParseDateTimeFromString(expired_on);
			expired_inited = true;
		}
		
		return _expiredDate;
	}

	public System.TimeSpan GetTimeStringUntilExpired()
	{
		// Negative once the expiry time has passed.
		System.TimeSpan timeLeft = GetExpiredDate() - UserDataStorage.serverNowTime;

		return (timeLeft);
	}

	public bool isExpired
	{
		get { return UserDataStorage.serverNowTime > GetExpiredDate(); }
	}

	public GuildInfoData GetEnemyGuild()
	{
		if(attack_guild.id == cur_guild_id)
		{
			return defend_guild;
		}
		else if(defend_guild.id == cur_guild_id)
		{ 
			return attack_guild;
		}
		// Reached when cur_guild_id matches neither guild.
		return null;
	}

	public int GetCurGuildPoints()
	{
		if(IsAttackWar())
		{
			return attack_points;
		}

		// Any guild that is not the attacker gets defence_points, including a guild on neither
		// side.
		return defence_points;
	}
	
	public bool IsAttackWar()
	{
		return attack_guild.id == cur_guild_id;
	}
}
