/*
 * Holds league standings as XML-serializable records and builds random sample leagues.
 * LeagueServerData carries a tournament type, a level and an array of LeaguePlayerRating entries.
 * GetFakeLeague fills 30 entries by calling GetFakeLeaguePlayerRating once per index.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using static JalviRo;

[Serializable]
public class LeaguePlayerRating
{
	public string account_id;
	public int position;
	public float level;
	public string playerName;
	public int rating;
	public string playerCountry;
	/// <summary>
	/// canAttack and isFriend store flags as ints; the bool properties read only 1 as true and
	/// write back only 0 or 1.
	/// </summary>
	public int canAttack;
	public int isFriend;
	
	public LeaguePlayerRating() {}

	public bool CanAttack
	{
		get { return this.canAttack == 1; }
		set { this.canAttack = (value ? 1 : 0); }
	}
	
	public bool Is_Friend
	{
		get { return this.isFriend == 1; }
		set { this.isFriend = (value ? 1 : 0); }
	}
	
	public string GetSpriteByCountry()
	{
		return AtlasHandler.GetSpriteByCountry(playerCountry);
	}
	
	public override string ToString()
	{
		return string.Format("LeaguePlayerRating. account_id: {0}, position: {1}, level: {2}, playerName: {3}, rating: {4}, playerCountry: {5}, canAttack: {6}",
		                     account_id, position, level, playerName, rating, playerCountry, canAttack);
	}
	#region FAKE
	/// <summary>
	/// Level comes from the integer overload of UnityEngine.Random.Range, so it is a whole number
	/// from 1 to 49 stored as a float. Rating runs from 0 to 9998 because the upper bound is
	/// exclusive.
	/// </summary>
	public static LeaguePlayerRating GetFakeLeaguePlayerRating(int position, bool this_player)
	{		
		return new LeaguePlayerRating()
		{
			account_id = this_player? JalviRo.GetAccountId() : MyUtil.RandomString(10),
			position = position,
			level = UnityEngine.Random.Range(1, 50),
			playerName = MyUtil.GetRandomGuestName(),
			rating = UnityEngine.Random.Range(0, 9999),
			playerCountry = "RU",
			CanAttack = Common.IsChance(0.33f, false),
			Is_Friend = Common.IsChance(0.2f, false)
		};
	}
	#endregion
}
 
public class LeagueServerData
{
	public string type;
	public int level;
	public bool completed;
	/// <summary>
	/// XmlElement writes each player as a repeated sibling element named players, with no wrapping
	/// container element.
	/// </summary>
	[XmlElement]
	public LeaguePlayerRating[] players;

	public LeagueServerData() {}
	
	public override string ToString()
	{
		return string.Format("LeaguePlayerRating. type: {0}, level: {1}", type, level);
	}

	#region FAKE
	public static LeagueServerData GetFakeLeague(TournamentType t_type, int league_level)
	{
		LeagueServerData league_data = new LeagueServerData();

		league_data.type = JalviRo.EnumHandler.GetStringByTournamentType(t_type);
		league_data.level = league_level;

		league_data.players = new LeaguePlayerRating[30];
		for (int i = 0; i < league_data.players.Length; i++)
		{
			// Only index 2 gets the current account id; every other slot gets a random
			// 10-character id.
			LeaguePlayerRating player_rating = LeaguePlayerRating.GetFakeLeaguePlayerRating(i, (i == 2));
			
			league_data.players[i] = player_rating;
		}
		
		return league_data;
	}
	#endregion
}
