using System;

/// <summary>
/// One PvP match as the server sends it (pvp/attack, pvp/revenge, the matches log, guild war
/// matches). The client marks which side it is on (thisIsDefencer); the opponent is the other side.
/// </summary>
[Serializable]
public class PVPMatch
{
	public string matchID;
	public DateTime date;
	public PVPPlayer attackPVPPlayer;
	public PVPPlayer defencePVPPlayer;
	public string attack_pvp_player_account_id;
	public string defence_pvp_player_account_id;
	public int currentAttackerRating;
	public int currentDefenderRating;
	public float currentAttackerStrength;
	public float currentDefenderStrength;
	public int current_player_win;
	public int canRevenge;
	public int isRevenge;
	public int revengeNum;
	public int stake;
	public int guildWarId;
	public bool thisIsDefencer;
	public bool freeGuildPvP;

	public bool Can_Revenge { get { return canRevenge == 1; } }

	public bool Is_Revenge { get { return isRevenge == 1; } }

	[System.Xml.Serialization.XmlIgnore, Newtonsoft.Json.JsonIgnore]
	public PVPPlayer Opponent
	{
		get { return thisIsDefencer ? attackPVPPlayer : defencePVPPlayer; }
		set
		{
			if (thisIsDefencer) attackPVPPlayer = value;
			else defencePVPPlayer = value;
		}
	}

	/// <summary>
	/// The opponent's army strength when the match was made.
	/// </summary>
	public float CurrentOpponentStrength
	{
		get { return thisIsDefencer ? currentAttackerStrength : currentDefenderStrength; }
	}

	/// <summary>
	/// Newest first.
	/// </summary>
	public static int SortByDate(PVPMatch m_1, PVPMatch m_2)
	{
		return m_2.date.CompareTo(m_1.date);
	}
}
