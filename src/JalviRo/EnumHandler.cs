/*
 * Converts between lowercase text keys and the rating, rating-duration and tournament enum values,
 * in both directions, through static switch methods that read and change no shared state. Each
 * string-to-enum method starts from the No or NO member and overwrites it only on an exact,
 * case-sensitive match. Unknown, differently cased or null strings therefore fall back to that
 * member instead of throwing. Each enum-to-string method returns "no_type" for any value it has no
 * case for.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class JalviRo
{
	public class EnumHandler
	{
		static private Dictionary<string, int> rating_type_dict = new Dictionary<string, int>() 
		{ 
			{"pvp", (int)RatingType.PvP}, 
			{"pve", (int)RatingType.PvE},
		};

		static private Dictionary<string, int> rating_duration_type_dict = new Dictionary<string, int>() 
		{ 
			{"alltime", (int)RatingDurationType.AllTime}, 
			{"weekly", (int)RatingDurationType.Weekly},
			{"monthly", (int)RatingDurationType.Monthly},
			{"daily", (int)RatingDurationType.Daily},
		};

		static private Dictionary<string, int> tournament_type_dict = new Dictionary<string, int>() 
		{  
			{"pvp", (int)TournamentType.PVP},
			{"raid", (int)TournamentType.RAID}, 
			{"boss_raid", (int)TournamentType.BOSS_RAID},
			{"quest", (int)TournamentType.QUEST},
		};

		public EnumHandler ()
		{

		}

		/// <summary>
		/// Example: "PvP" matches no case because string switches compare case-sensitively, so it
		/// yields RatingType.No, which GetStringByRatingType then turns into "no_type".
		/// </summary>
		public static RatingType GetRatingTypeByString(string str)
		{
			RatingType ret_value = RatingType.No;
			switch(str)
			{
			case "pvp":
				ret_value = RatingType.PvP;
				break;
			case "pve":
				ret_value = RatingType.PvE;
				break;
			}
			return ret_value;
		}

		public static string GetStringByRatingType(RatingType r_type)
		{
			string ret_value = "no_type";
			switch(r_type)
			{
			case RatingType.PvP:
				ret_value = "pvp";
				break;
			case RatingType.PvE:
				ret_value = "pve";
				break;
			}
			return ret_value;
		}

		/// <summary>
		/// The four keys here are exactly the strings GetStringByRatingDurationType returns, so
		/// AllTime, Weekly, Monthly and Daily survive a round trip through text.
		/// </summary>
		public static RatingDurationType GetRatingDurationTypeByString(string str)
		{
			RatingDurationType ret_value = RatingDurationType.No;
			switch(str)
			{
			case "alltime":
				ret_value = RatingDurationType.AllTime;
				break;
			case "weekly":
				ret_value = RatingDurationType.Weekly;
				break;
			case "monthly":
				ret_value = RatingDurationType.Monthly;
				break;
			case "daily":
				ret_value = RatingDurationType.Daily;
				break;
			}
			return ret_value;
		}

		public static string GetStringByRatingDurationType(RatingDurationType d_type)
		{
			string ret_value = "no_type";
			switch(d_type)
			{
			case RatingDurationType.AllTime:
				ret_value = "alltime";
				break;
			case RatingDurationType.Weekly:
				ret_value = "weekly";
				break;
			case RatingDurationType.Monthly:
				ret_value = "monthly";
				break;
			case RatingDurationType.Daily:
				ret_value = "daily";
				break;
			}
			return ret_value;
		}

		/// <summary>
		/// Values without a case, including NO, give "no_type", which GetTournamentTypeByString
		/// matches to no case and so parses back to NO.
		/// </summary>
		public static string GetStringByTournamentType(TournamentType t_type)
		{
			string ret_value = "no_type";
			switch(t_type)
			{
			case TournamentType.PVP:
				ret_value = "pvp";
				break;
			case TournamentType.RAID:
				ret_value = "raid";
				break;
			case TournamentType.BOSS_RAID:
				ret_value = "boss_raid";
				break;
			case TournamentType.QUEST:
				ret_value = "quest";
				break;
			}
			return ret_value;
		}

		/// <summary>
		/// "pvp" is also a key in GetRatingTypeByString, so the method the caller picks decides
		/// which enum the same text becomes.
		/// </summary>
		public static TournamentType GetTournamentTypeByString(string str)
		{
			TournamentType ret_value = TournamentType.NO;
			switch(str)
			{
			case "pvp":
				ret_value = TournamentType.PVP;
				break;
			case "raid":
				ret_value = TournamentType.RAID;
				break;
			case "boss_raid":
				ret_value = TournamentType.BOSS_RAID;
				break;
			case "quest":
				ret_value = TournamentType.QUEST;
				break;
			}
			return ret_value;
		}
	}
}
