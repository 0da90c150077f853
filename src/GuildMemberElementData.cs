/*
 * Puts one entry of a guild member list behind a single set of properties. The entry may be a
 * current member, a join request or a recruit profile. The constructor that is used fixes the
 * state, and every getter branches on it: MEMBER reads memberData, while REQUEST and RECRUIT read
 * requestData. The recruit constructor wraps the profile in a new MemberRequestInfo. For the two
 * non-member states, member-only figures return 0, DateTime.MinValue, null or
 * PlayerGuildRank.None, and setters for flags that do not apply to the current state do nothing.
 */
using UnityEngine;

[System.Serializable]
public class GuildMemberElementData
{
	/// <summary>
	/// The numbers are given explicitly, so reordering the members does not change their int
	/// values.
	/// </summary>
	public enum State
    {
		MEMBER = 2,
		REQUEST = 1,
		RECRUIT = 0
    }

	public GuildMemberData memberData;
	public MemberRequestInfo requestData;

	public GuildMemberElementData(GuildMemberData _memberData)
    {
        memberData = _memberData;
		state = State.MEMBER;
    }

	public GuildMemberElementData(MemberRequestInfo _requestData)
	{
		requestData = _requestData;
		state = State.REQUEST;
	}

	public GuildMemberElementData(RequestProfile recruit)
	{
		requestData = new MemberRequestInfo();
		requestData.profile = recruit;
		state = State.RECRUIT;
	}

	/// <summary>
	/// Set only by the constructors and never changed after that.
	/// </summary>
	public State state	{ get; private set; }

	public string player_name	
	{ 
		get
		{
			if(state == State.MEMBER)
			{
				return memberData.player_name; 
			}
			
			// Both REQUEST and RECRUIT hold a profile, so the name is read from it.
			return requestData.profile.player_name; 
		}
	}

	public int points 			
	{ 
		get
		{
			if(state == State.MEMBER)
			{
				return memberData.points; 
			}
			
			return 0; 
		}
	}

	public int contribution 	
	{ 
		get
		{
			if(state == State.MEMBER)
			{
				return memberData.contribution; 
			}
			
			return 0; 
		}
		
	}

	public int influence 		
	{ 
		get
		{
			if(state == State.MEMBER)
			{
				return memberData.influence; 
			}
			
			return 0; 
		}
	}

	public int gems 			
	{ 
		get
		{
			if(state == State.MEMBER)
			{
				return memberData.gems; 
			}
			
			return 0; 
		}
	}

	public int player_level	
	{ 
		get
		{
			if(state == State.MEMBER)
			{
				return memberData.player_level; 
			}
			
			return requestData.profile.player_level; 
		}
	}

	public int points_gained  	
	{ 
		get
		{
			if(state == State.MEMBER)
			{
				return memberData.points_gained; 
			}
			
			return 0; 
		}
	}
		
	public int points_lost  	
	{ 
		get
		{
			if(state == State.MEMBER)
			{
				return memberData.points_lost; 
			}
			
			return 0; 
		}
	}
		
	public int cur_victories  	
	{ 
		get
		{
			if(state == State.MEMBER)
			{
				return memberData.cur_victories; 
			}
			
			return 0; 
		}
	}

	public int max_victories  
	{ 
		get
		{
			if(state == State.MEMBER)
			{
				return memberData.max_victories; 
			}
			
			return 0; 
		}
	}
		
	public System.DateTime last_attack  	
	{ 
		get
		{
			if(state == State.MEMBER)
			{
				return memberData.lastAttack; 
			}
			
			return System.DateTime.MinValue; 
		}
	}

	public System.DateTime joined_guild_time 	
	{ 
		get
		{
			if(state == State.MEMBER)
			{
				return memberData.joinedTime; 
			}
			
			return System.DateTime.MinValue; 
		}
	}

	public string GetSpriteByCountry()
	{
		if(state == State.MEMBER)
		{
			return memberData.GetSpriteByCountry();
		}
		
		// Requests and recruits use MemberRequestInfo's own lookup, not the profile's.
		return requestData.GetSpriteByCountry();
	}
					
	public float MaxArmyStrength()
	{
		if(state == State.MEMBER)
		{
			return memberData.MaxArmyStrength();
		}
		
		return requestData.profile.MaxArmyStrength();
	}

	private string GetUpdateDatetimeString()
	{
		if(state == State.MEMBER)
		{
			return memberData.update_datetime;
		}
		
		return requestData.profile.update_datetime;
	}

	public int GetLevelsCompleted()
	{
		if(state == State.MEMBER)
		{
			return memberData.GetLevelsCompleted();
		}
		
		return 0;
	}

	public GuildLevelInfo GetLastCompletedLevel()
	{
		if(state == State.MEMBER)
		{
			return memberData.GetLastCompletedLevel();
		}
		
		return null;
	}

	public System.DateTime GetUpdateDatetime()
	{
		// The stored text is parsed again on every call, with no cache.
		string date_str = GetUpdateDatetimeString();
		
		return MyUtil.ParseDateTimeFromString(date_str);
	}
	
	public string GetUpdateDatetimeFormatted()
	{
		// The local variable holds the parsed update time, not an attack time.
		System.DateTime lastAttack = GetUpdateDatetime();
		
		return MyUtil.GetDateFormat(lastAttack);
	}

	public string GetRankDescription()
	{
		string descr_id = string.Empty;
		// Non-members report PlayerGuildRank.None, which has no case here, so their lookup key
		// stays empty.
		switch(rank)
		{
		case PlayerGuildRank.GM:
		{
			descr_id = "#guild_master_descr";
			break;
		}
		case PlayerGuildRank.OFFICER:
		{
			descr_id = "#officer_descr";
			break;
		}
		case PlayerGuildRank.SERGEANT:
		{
			descr_id = "#sergeant_descr";
			break;
		}
		case PlayerGuildRank.TREASURER:
		{
			descr_id = "#treasurer_descr";
			break;
		}
		case PlayerGuildRank.MEMBER:
		{
			descr_id = "#member_descr";
			break;
		}
		}

		return Localization.instance.Get(descr_id);
	}

	public string GetMyRankDescription()
	{
		string descr_id = string.Empty;
		// Uses the same mapping as GetRankDescription, but with the keys that contain "_me_".
		switch(rank)
		{
		case PlayerGuildRank.GM:
		{
			descr_id = "#guild_master_me_descr";
			break;
		}
		case PlayerGuildRank.OFFICER:
		{
			descr_id = "#officer_me_descr";
			break;
		}
		case PlayerGuildRank.SERGEANT:
		{
			descr_id = "#sergeant_me_descr";
			break;
		}
		case PlayerGuildRank.TREASURER:
		{
			descr_id = "#treasurer_me_descr";
			break;
		}
		case PlayerGuildRank.MEMBER:
		{
			descr_id = "#member_me_descr";
			break;
		}
		}

		return Localization.instance.Get(descr_id);
	}

	public int id
	{
		get
		{
			if(state == State.MEMBER)
			{
				return memberData.id;
			}
			else if(state == State.REQUEST)
			{
				return requestData.member_request.id;
			}

			// RECRUIT falls through to here, so its id comes from the profile and not from
			// member_request.
			return requestData.profile.id;
		}
	}

	public string profile_id
	{
		get
		{
			if(state == State.MEMBER)
			{
				return memberData.profile_id;
			}
			else if(state == State.REQUEST)
			{
				return requestData.member_request.profile_id;
			}
			
			return requestData.profile.profile_id;
		}
	}

	public PlayerGuildRank rank
	{
		get
		{
			if(state == State.MEMBER)
			{
				return memberData.rank;
			}
			
			return PlayerGuildRank.None;
		}
	}

	public bool CanAttack
	{
	    get
		{
			if(state == State.MEMBER)
			{
				return memberData.CanAttack;
			}
			
			return false;
		}
	    set
		{
			if(state == State.MEMBER)
			{
				// Ignored for requests and recruits, whose getter keeps returning false.
				memberData.CanAttack = value;
			}
		}
	}

	public bool HasShield
	{
	    get
		{
			if(state == State.MEMBER)
			{
				return memberData.HasShield;
			}
			
			return false;
		}
	}
	
	public bool waitingForRemove
    {
        get
		{
			if(state == State.MEMBER)
			{
				return memberData.waitingForRemove;
			}
			
			return requestData.waitingForRemove;
		}
        set
		{
			if(state == State.MEMBER)
			{
				memberData.waitingForRemove = value;
			}
			else
			{
				// Covers both REQUEST and RECRUIT, writing to the request wrapper that both of
				// them hold.
				requestData.waitingForRemove = value;
			}
		}
    }

	public bool waitingForInvite
	{
		get
		{
			// Only recruits keep this flag. Members and requests always read false, and the setter
			// ignores them.
			if(state == State.RECRUIT)
			{
				return requestData.profile.waitingForInvite;
			}
			
			return false;
		}
		set
		{
			if(state == State.RECRUIT)
			{
			    requestData.profile.waitingForInvite = value;
			}
		}
	}
}
