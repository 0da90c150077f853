// Stand-in for the game's server: tournaments. They are the events of the configs the server hands
// out (it answers configs/check_updates with no change, so they are the client's own Resources/XML/
// Events.xml). A player joins the running tournament in league 1 and gathers points in it; when a
// tournament day ends, each league's team is ranked by the day's points, every player gets the reward
// of the place (custom/tournament, with its payload) and moves up or down a league.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		/// <summary> A tournament of the events config: dates, type, team rules and each league's reward columns. </summary>
		class Tournament
		{
			public int Id, Team, First, Last;
			public DateTime Start, End;
			public string Type;
			public readonly Dictionary<int, Dictionary<string, string>> Leagues = new Dictionary<int, Dictionary<string, string>>();

			public int Days { get { return (End.Date - Start.Date).Days + 1; } }

			/// <summary> The zero-based day of the tournament at time t (days count from its start). </summary>
			public int Day(DateTime t) { return (int)Math.Floor((t - Start).TotalDays); }

			/// <summary> The reward of a zero-based place in a league, as the client reads it from the same row (LeagueData). </summary>
			public JObject Reward(int league, int place, bool lastDay)
			{
				Dictionary<string, string> row;
				if (!Leagues.TryGetValue(league, out row))
					return null;
				Func<string, string> col = name => row.TryGetValue(name + (lastDay ? "_final" : ""), out string v) ? v : "";
				string[] rtx = col("rt_extra").Split(','), rvx = col("rv_extra").Split(',');
				bool extra = rtx.Length > place && rvx.Length > place && rtx[place] != "" && rvx[place] != "";
				string zone = place < First ? "top" : "before_top";
				string type = extra ? rtx[place] : col("rt_" + zone), count = extra ? rvx[place] : col("rv_" + zone);
				int quantity;
				if (!int.TryParse(count, out quantity))
					return null;
				int cut = type.IndexOf('_');
				string name = cut < 0 || type == "tournament_points" || type == "holiday_resource" ? type : type.Substring(0, cut);
				int id;
				int.TryParse(cut < 0 ? "" : type.Substring(cut + 1), out id);
				bool monster = name == "monster" || name == "recipe";
				return new JObject { ["Type"] = name, ["quantity"] = monster ? 1 : quantity, ["reward_id"] = type, ["item_reward_id"] = monster ? quantity : id };
			}
		}

		readonly List<Tournament> tournaments = ReadTournaments();

		/// <summary> The events config the client holds (ConfigRows). </summary>
		static List<Tournament> ReadTournaments()
		{
			var list = new List<Tournament>();
			foreach (var ev in ConfigRows("Events").GroupBy(r => (string)r["event_id"]))
			{
				var t = new Tournament { Id = int.Parse(ev.Key) };
				foreach (var row in ev)
				{
					string value = ((string)row["value"] ?? "").Trim();
					switch (((string)row["name"] ?? "").Trim())
					{
						case "date_start": t.Start = DateTime.Parse(value, CultureInfo.InvariantCulture); break;
						case "date_end": t.End = DateTime.Parse(value, CultureInfo.InvariantCulture); break;
						case "tournament_type": t.Type = value; break;
						case "players_in_team": t.Team = int.Parse(value); break;
						case "first_places": t.First = int.Parse(value); break;
						case "last_places": t.Last = int.Parse(value); break;
						case "league": t.Leagues[int.Parse(value)] = row.Properties().ToDictionary(e => e.Name, e => ((string)e.Value).Trim()); break;
					}
				}
				list.Add(t);
			}
			return list;
		}

		/// <summary> The tournament running now, of the given type (any type for null). </summary>
		Tournament Running(string type)
		{
			return tournaments.FirstOrDefault(t => t.Start <= UtcNow && UtcNow <= t.End && (type == null || string.Equals(t.Type, type, StringComparison.OrdinalIgnoreCase)));
		}

		/// <summary> The player's entry in the running tournament of a type (joined in league 1 on first use), or null. </summary>
		JObject Entry(JObject p, string type)
		{
			var t = Running(type);
			if (t == null)
				return null;
			var e = p["tournament"] as JObject;
			if (e == null || (int)e["id"] != t.Id)
				p["tournament"] = e = new JObject { ["id"] = t.Id, ["league"] = 1, ["points"] = 0, ["day"] = t.Day(UtcNow) };
			return e;
		}

		void AddTournamentPoints(JObject p, string type, int points)
		{
			var e = Entry(p, type);
			if (e != null)
				e["points"] = (int)e["points"] + points;
		}

		/// <summary> The players of p's team: the same tournament and league, players of about the same level. </summary>
		IEnumerable<JObject> Team(JObject e, int level)
		{
			return db["profiles"].Where(p => p["tournament"] is JObject o && (int)o["id"] == (int)e["id"] && (int)o["league"] == (int)e["league"]
				&& (int)p["level"] / LeagueLevels == level / LeagueLevels).OrderByDescending(p => (int)p["tournament"]["points"]);
		}

		void AddTournaments(Dictionary<string, Func<Ctx, JToken>> h)
		{
			h["tournaments/send_points"] = c =>
			{
				AddTournamentPoints(c.Me, c.S("tournament_type"), c.I("points"));
				return null;
			};
			h["tournaments/get_league"] = c =>
			{
				var e = Need(Entry(c.Me, null), 104);
				var t = Running(null);
				var players = Team(e, c.I("level")).Select((p, i) => new JObject
				{
					["account_id"] = p["account_id"], ["position"] = i, ["level"] = p["level"], ["playerName"] = p["name"],
					["rating"] = p["tournament"]["points"], ["playerCountry"] = p["country"], ["canAttack"] = p == c.Me ? 0 : 1, ["isFriend"] = IsFriend(c.Me, p) ? 1 : 0
				});
				return new JObject { ["league_b64_gzip_xml_data"] = Pack(new JObject { ["type"] = t.Type.ToLowerInvariant(), ["level"] = e["league"], ["completed"] = false, ["players"] = new JArray(players) }) };
			};
		}

		/// <summary>
		/// Each tournament day that has ended by now: every team of that day is ranked by its points, each player gets
		/// the reward of the place (the final columns on the last day) and moves up (first places) or down (last
		/// places of a full team) a league; the points start again for the next day.
		/// </summary>
		void EndTournamentDays()
		{
			foreach (var t in tournaments)
			{
				int today = Math.Min(t.Day(UtcNow), t.Days);
				var ended = db["profiles"].Where(p => p["tournament"] is JObject e && (int)e["id"] == t.Id && (int)e["day"] < today).ToList();
				foreach (var team in ended.GroupBy(p => new { day = (int)p["tournament"]["day"], league = (int)p["tournament"]["league"], band = (int)p["level"] / LeagueLevels }))
				{
					var ranked = team.OrderByDescending(p => (int)p["tournament"]["points"]).ToList();
					for (int place = 0; place < ranked.Count; place++)
					{
						var e = (JObject)ranked[place]["tournament"];
						int league = team.Key.league;
						int moved = place < t.First ? Math.Min(league + 1, t.Leagues.Count) : place + 1 >= t.Team - t.Last + 1 ? Math.Max(league - 1, 1) : league;
						var reward = t.Reward(league, place, team.Key.day >= t.Days - 1);
						if (reward != null)
						{
							var r = db.Add("rewards", new JObject
							{
								["account_id"] = ranked[place]["account_id"], ["type"] = "custom", ["subtype"] = "tournament", ["date_appeared"] = Now, ["reward"] = reward,
								["payload"] = new JObject
								{
									["old_league"] = league, ["new_league"] = moved, ["position_in_league"] = place, ["tournament_day"] = team.Key.day,
									["tournament_dates"] = t.Start.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture) + "," + t.End.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture), ["is_extra"] = 0
								}
							});
							r["id"] = r["id"].ToString();
						}
						e["league"] = moved;
						e["points"] = 0;
						e["day"] = today;
					}
				}
			}
		}
	}
}
