using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A tournament (event) from its config rows ("name", "value" pairs and one "league" row per
/// league with its rewards): dates, type, team size, promotion zones and rewards by place.
/// </summary>
public class TournamentData
{
	public int id;
	public bool is_release;
	public DateTime date_start, date_end;
	public JalviRo.TournamentType tournament_type;
	public int players_in_team;
	public int first_places, last_places;
	public Color top_panel_color = Color.white;
	public LeagueData[] Leagues;

	public int leagues_amount { get { return Leagues.Length; } }

	public TournamentData(int _id, bool _is_release, List<MyDataRow> rows)
	{
		id = _id;
		is_release = _is_release;
		List<LeagueData> leagues = new List<LeagueData>();
		foreach (MyDataRow row in rows)
		{
			string name = row.GetValueByColumn("name").ToString().Trim();
			string value = row.GetValueByColumn("value").ToString().Trim();
			string color = row.GetValueByColumn("top_panel_color").ToString().Trim();
			if (color != string.Empty) top_panel_color = MyUtil.ColorByString(color);
			switch (name)
			{
				case "date_start": date_start = MyUtil.ParseDateTimeFromString(value); break;
				case "date_end": date_end = MyUtil.ParseDateTimeFromString(value); break;
				case "tournament_type": Enum.TryParse(value, true, out tournament_type); break;
				case "players_in_team": players_in_team = int.Parse(value); break;
				case "first_places": first_places = int.Parse(value); break;
				case "last_places": last_places = int.Parse(value); break;
				case "league": leagues.Add(new LeagueData(row)); break;
			}
		}
		Leagues = leagues.ToArray();
	}

	public string GetName()
	{
		return Localization.instance.Get("#tournament_" + id + "_name");
	}

	public int GetTournamentTotalDays()
	{
		return (date_end.Date - date_start.Date).Days + 1;
	}

	/// <summary>
	/// The dates as one key, start first, e.g. "01.12.2026,07.12.2026" (VisitedCurrentTournament reads the start).
	/// </summary>
	public string GetDatesString()
	{
		return MyUtil.ParseStringFromDate(date_start) + "," + MyUtil.ParseStringFromDate(date_end);
	}

	public string GetDates()
	{
		return Localization.instance.Get("#tournament_dates").Replace("%start%", date_start.ToString("dd.MM")).Replace("%end%", date_end.ToString("dd.MM"));
	}

	public LeagueData GetLeagueById(int leagueId)
	{
		return Array.Find(Leagues, x => x.id == leagueId);
	}

	/// <summary>
	/// The reward for a zero-based place in a league; on the last day the final rewards.
	/// </summary>
	public LevelReward GetRewardByLeagueAndPlace(int leagueId, int place)
	{
		LeagueData league = GetLeagueById(leagueId);
		bool lastDay = UserDataStorage.serverNowTime.Date >= date_end.Date;
		return league == null ? null : league.GetLevelRewardByPlace(place, lastDay, first_places);
	}

	/// <summary>
	/// Share of the team ahead of a zero-based place: 0 for the first.
	/// </summary>
	public float GetPlaceProcentile(int place, int leagueId)
	{
		return players_in_team <= 0 ? 0f : (float)place / players_in_team;
	}
}
