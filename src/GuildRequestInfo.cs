/*
 * Holds a guild request record with its dates kept as strings. Helpers parse those dates and map
 * the numeric state to GuildRequestState.
 */
using UnityEngine;

[System.Serializable]
public class GuildRequestInfo
{
	public string created_on;
	public int guild_id;
	public int id;
	public string inviter_id;
	public int is_accepted;
	public int is_rejected;
	public string processed_on;
	public string profile_id;
	public int state;

	public System.DateTime DateCreatedOn()
	{
		return MyUtil.ParseDateFromString(created_on);
	}

	public System.DateTime DateProcessedOn()
	{
		return MyUtil.ParseDateFromString(processed_on);
	}

	public GuildRequestState GetRequestState()
	{
		// Enum.Parse accepts the number as text, so state 2 becomes the member whose value is 2. A
		// number with no matching member gives an undefined enum value rather than an error.
		GuildRequestState result = ((GuildRequestState)System.Enum.Parse(typeof(GuildRequestState), state.ToString()));

		return result;
	}
}
