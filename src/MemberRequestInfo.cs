/*
 * Pairs a guild membership request with the requesting profile and passes country sprite and
 * strength lookups to that profile.
 */
using System;

[Serializable]
public class MemberRequestInfo
{
	public bool waitingForRemove;

	public GuildRequestInfo member_request;

	public RequestProfile profile;

	public string GetSpriteByCountry()
	{
		return AtlasHandler.GetSpriteByCountry(this.profile.create_country);
	}

	public float MaxArmyStrength()
	{
		return this.profile.MaxArmyStrength();
	}
}
