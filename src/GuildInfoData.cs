/*
 * Holds one guild's record as flat public fields, with the integer 0/1 flags exposed as bool
 * properties. Methods check a player's rank and army strength against the guild's minimums.
 * CreatedGuildInfoData fills a new level-1 record that has one member. SetInfluenceDept adds the
 * level's influence cost to the debt and clears the debt when influence covers it.
 */
using UnityEngine;

[System.Serializable]
public class GuildInfoData 
{
	public const int MAX_NAME_LENGTH = 12;
	public const int MAX_DEFENCE_WARS = 3;
	public const string DEFAULT_GM_MESSAGE = "None";

	public int id;
	public string name;
	public string slogan;
	public string gm_message;
	public string badge;
	public int level;
	public string creator_account_id;
	public int gems;
	public int points;
	public int influence;
	public int influence_debt;
	public int position;
	public int guild_master_id;
	public int current_members;
	public int current_officers;
	public int max_members;
	public int max_officers;
	public int auto_accept;
	public int have_free_spaces;
	public int has_invite;
	public int has_request;
	public int invite_id;
	public int request_id;
	public int guild_war_defend_amount;
	public int top_position;
	public int last_position;
	public int min_army_strength;
	public int min_member_rank;
	public int locked;

	public bool Locked
	{
		get
		{
			// Only the exact value 1 counts as true, here and in the other flag getters, so 2 or
			// -1 read as false.
			return locked == 1;
		}
	}

	public bool HasGmMessage
	{
		get
		{
			// False for null, for empty text and for the "None" text held in DEFAULT_GM_MESSAGE.
			return !string.IsNullOrEmpty(gm_message) && gm_message != DEFAULT_GM_MESSAGE;
		}
	}

	public bool HaveFreeSpaces
	{
		get
		{
			return have_free_spaces == 1;
		}
	}

	public bool AutoAccept
	{
		get
		{
			return auto_accept == 1;
		}
	}

	public bool HasInvite
	{
		get
		{
			return has_invite == 1;
		}
		set
		{
			// Writes the value back as 1 or 0, so the int field stays in the form the getter
			// reads.
			has_invite = value ? 1 : 0;
		}
	}

	public bool HasRequest
	{
		get
		{
			return has_request == 1;
		}
		set
		{
			has_request = value ? 1 : 0;
		}
	}

	public bool HasFreeDefenceSlot
	{
		get
		{
			// Compares with Constants.MAX_DEFENCE_WARS. If that limit is 3, amounts 0 to 2 leave a
			// free slot and 3 does not.
			return guild_war_defend_amount < Constants.MAX_DEFENCE_WARS;
		}
	}

	public bool PlayerHasRequirements(int rank, int army_strength)
	{
		// Both minimums are inclusive, so with min_member_rank 3 a rank of exactly 3 passes.
		return PlayerHasMinRank(rank) && PlayerHasMinStrength(army_strength);
	}

	public bool PlayerHasMinRank(int rank)
	{
		return rank >= min_member_rank;
	}

	public bool PlayerHasMinStrength(int army_strength)
	{
		return army_strength >= min_army_strength;
	}

	public static GuildInfoData GetFakeGuildInfoData()
	{
		// Every field keeps its default, so the numbers are 0 and the strings are null.
		GuildInfoData data = new GuildInfoData();

		return data;
	}

	/// <summary>
	/// Should only be used for "instantly" created GuildInfoData objects. 
	/// FOR THIS PURPOSE ONLY.
	/// </summary>
	/// <returns>The guild info data.</returns>
	public static GuildInfoData CreatedGuildInfoData(string name, string slogan, string badge, int auto_accept)
	{
		// Sets level 1, one member and no officers, and takes the member and officer caps from the
		// level-1 table. The ids and positions get -1. Fields not set here, such as influence,
		// request_id, locked, the minimums and gm_message, keep their defaults, so HasGmMessage
		// reads false.
		GuildInfoData data = new GuildInfoData();
		data.id = 0;
		data.name = name;
		data.slogan = slogan;
		data.badge = badge;
		data.level = 1;
		data.creator_account_id = JalviRo.GetAccountId();
		data.gems = 0;
		data.points = 0;
		data.position = 0;
		data.guild_master_id = -1;
		data.current_members = 1;
		data.current_officers = 0;
		data.max_members = GuildsDataHelper.GetMaxMembersByLevel(1);
		data.max_officers = GuildsDataHelper.GetMaxOfficersByLevel(1);
		data.auto_accept = auto_accept;
		data.have_free_spaces = 1;
		data.HasInvite = false;
		data.HasRequest = false;
		data.invite_id = -1;
		data.guild_war_defend_amount = 0;
		data.top_position = -1;
		data.last_position = -1;

		return data;
	}

	public void SetInfluenceDept()
	{
		// Example: influence 100, debt 0 and cost 30 give a debt of 30, then influence 70 and debt
		// 0. With influence 20 the debt stays 30 and influence is not touched, so unpaid costs add
		// up over calls.
		int influenceCost = GuildsDataHelper.GetInfluenceCost(level);

		// Putting influenceCost cost into influence debt.
		influence_debt += influenceCost;

		// If you have more influence than you need to pay off debt, pay the debt and subract from the influence.
		if (influence >= influence_debt)
		{
			influence -= influence_debt;
			influence_debt = 0;
		}
	}
}
