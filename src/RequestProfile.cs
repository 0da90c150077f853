/*
 * Guild applicant profile. MaxArmyStrength raises the stored maximum to the current strength when
 * that is higher (120 over 100 stores 120) and returns it.
 */
using System;

[Serializable]
public class RequestProfile
{
	public int id;

	public string create_country;

	public int player_level;

	public string player_name;

	public float army_strength;

	public float max_army_strength;

	public string profile_id;

	public string update_datetime;

	public bool waitingForInvite;

	public float MaxArmyStrength()
	{
		this.max_army_strength = Math.Max(this.army_strength, this.max_army_strength);
		return this.max_army_strength;
	}
}
