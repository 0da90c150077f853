// Stand-in for the game's server: guilds (create, search, entry requests, ranks, posts, donations,
// shop, castle, boss raids and wars), kept in the store as guild, member, request, post, war and raid rows.
// Prices, rewards and times come from the game's configs (Resources/XML), the tables the server shares with the client.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		void AddGuilds(Dictionary<string, Func<Ctx, JToken>> h)
		{
			h["guilds/check_unique"] = c => new JObject { ["exists"] = GuildNamed(c.S("name")) == null ? 0 : 1 };
			h["guilds/create_guild"] = c =>
			{
				if (MyMember(c) != null)
					throw new GsError(15344917, "you are in a guild already");
				if (GuildNamed(c.S("name")) != null)
					throw new GsError(13380001, "a guild with this name exists");
				var g = db.Add("guilds", new JObject
				{
					["name"] = c.S("name"), ["slogan"] = c.S("slogan"), ["gm_message"] = "None", ["badge"] = c.S("badge"), ["level"] = 1,
					["creator_account_id"] = c.Me["account_id"], ["gems"] = 0, ["points"] = 0, ["influence"] = 0, ["influence_debt"] = 0,
					["auto_accept"] = c.B("auto_accept"),
					["min_army_strength"] = 0, ["min_member_rank"] = 0, ["locked"] = 0, ["guild_war_defend_amount"] = 0
				});
				Join(g, c.Me, "GM");
				db.Add("castles", new JObject { ["guild_id"] = g["id"], ["update_building"] = -1, ["end_update_datetime"] = "None", ["animals"] = 0, ["humans"] = 0, ["demons"] = 0, ["shop"] = 0, ["summon"] = 0, ["warcamp"] = 0, ["boss_raid"] = 0, ["all"] = 0 });
				return GuildAnswer(c, g);
			};
			h["guilds/search_guilds"] = c =>
			{
				var found = db["guilds"].Where(g => (!c.Has("name") || ((string)g["name"]).IndexOf(c.S("name"), StringComparison.OrdinalIgnoreCase) >= 0)
					&& (!c.Has("id") || (int)g["id"] == c.I("id")) && (c.B("have_free_spaces") == 0 || Members(g).Count() < Places(g, "members_max_count"))).ToList();
				var r = List("guilds", found.Take(c.I("count", 20)).Select(g => GuildView(c, g)), "total", "guilds");
				r["guilds_total"] = found.Count;
				return r;
			};
			h["guilds/guilds_assortment"] = c => List("guilds", db["guilds"].Where(g => Members(g).Count() < Places(g, "members_max_count") && (int)g["locked"] == 0 && MyMember(c)?["guild_id"]?.Value<int>() != (int)g["id"])
				.Take(c.I("count", 20)).Select(g => GuildView(c, g)), "total", "guilds");
			h["guilds/guilds_rating"] = c => List("guilds", Rated().Take(c.I("limit", 100)).Select(g => GuildView(c, g)), "total", "guilds");
			h["guilds/get_player_guild_info"] = c =>
			{
				var m = MyMember(c);
				if (m == null)
					return new JObject { ["player_guild_info"] = Pack(new JObject { ["rank"] = 0 }) };
				var g = db.Find("guilds", (int)m["guild_id"]);
				return new JObject
				{
					["player_guild_info"] = Pack(new JObject
					{
						["rank"] = m["rank"], ["points"] = m["points"], ["gems"] = g["gems"], ["guild_level"] = g["level"], ["current_members"] = Members(g).Count(),
						["current_requests"] = Requests(g).Count(), ["enter_datetime"] = m["joinedTime"]
					})
				};
			};
			h["guilds/check_player_in_guild"] = c => { Need(MyMember(c), 13380002); return null; };
			h["guilds/get_guild_summary"] = c => GuildAnswer(c, c.Has("guild_id") ? Need(db.Find("guilds", c.I("guild_id")), 13380000) : Guild(c));
			h["guilds/get_guild_members"] = c =>
			{
				var g = c.Has("guild_id") ? Need(db.Find("guilds", c.I("guild_id")), 13380000) : Guild(c);
				return List("results", Members(g).Select(MemberView), "total", "members");
			};
			h["guilds/edit_guild"] = c =>
			{
				var g = Guild(c, "OFFICER");
				foreach (var key in new[] { "slogan", "gm_message", "badge" })
					if (c.Has(key))
						g[key] = c.S(key);
				if (c.Has("name"))
				{
					if (GuildNamed(c.S("name")) != null && GuildNamed(c.S("name")) != g)
						throw new GsError(13380001, "a guild with this name exists");
					g["name"] = c.S("name");
				}
				if (c.Has("auto_accept"))
					g["auto_accept"] = c.B("auto_accept");
				foreach (var key in new[] { "min_army_strength", "min_member_rank" })
					if (c.Has(key))
						g[key] = c.I(key);
				return GuildAnswer(c, g);
			};
			h["guilds/upgrade_guild"] = c => { var g = Guild(c, "GM"); g["level"] = (int)g["level"] + 1; return GuildAnswer(c, g); };
			h["guilds/donate"] = c =>
			{
				var m = Need(MyMember(c), 1532418);
				var g = db.Find("guilds", (int)m["guild_id"]);
				g["gems"] = (int)g["gems"] + c.I("ruby");
				g["influence"] = (int)g["influence"] + c.I("ruby") * InfluencePerGem;
				m["gems"] = (int)m["gems"] + c.I("ruby");
				m["influence"] = (int)m["influence"] + c.I("ruby") * InfluencePerGem; // what the member brought to the guild's influence
				m["contribution"] = (int)m["contribution"] + c.I("ruby");
				c.Me["contribution"] = (int)c.Me["contribution"] + c.I("ruby"); // the player's own, as the profile load sends it
				return null;
			};
			h["guilds/spend_contribution"] = c => { Spend(c, c.I("count")); return null; };
			h["guilds/set_shield"] = c =>
			{
				var m = Spend(c, c.I("contribution_amount"));
				m["shield_end"] = UtcNow.AddSeconds(c.I("duration")).ToString("o");
				return null;
			};
			h["guilds/buy_guild_shop_item"] = c =>
			{
				var m = Need(MyMember(c), 1532418);
				var lot = Need(ConfigRows("GuildShop").FirstOrDefault(r => (string)r["id"] == c.S("lot_id")), 13381135);
				if (Rank(m) != Array.IndexOf(Ranks, "MEMBER") && Rank(m) != Array.IndexOf(Ranks, "SERGEANT"))
				{
					// the guild master, officers and treasurers pay from the guild's gems (BuyItemWindow.OnBuyClick)
					var g = db.Find("guilds", (int)m["guild_id"]);
					if ((int)g["gems"] < (int)lot["price_small"])
						throw new GsError(13380019, "not enough guild gems");
					g["gems"] = (int)g["gems"] - (int)lot["price_small"];
				}
				db.Add("shop", new JObject { ["account_id"] = c.Me["account_id"], ["lot_id"] = c.S("lot_id"), ["lot_type"] = c.S("lot_type"), ["created_on"] = Now });
				// the lot arrives as a custom reward (the shop asks for rewards when it closes); its type is its name's first word
				var reward = db.Add("rewards", new JObject
				{
					["account_id"] = c.Me["account_id"], ["type"] = "custom", ["date_appeared"] = Now, ["title"] = "#guild_shop_reward_title",
					["reward"] = new JObject { ["Type"] = ((string)lot["reward_name"]).Split('_')[0].ToUpperInvariant(), ["quantity"] = (int)lot["reward_small_quantity"], ["reward_id"] = lot["reward_name"] }
				});
				reward["id"] = reward["id"].ToString();
				return null;
			};
			h["guilds/leave_guild"] = c =>
			{
				var m = Need(MyMember(c), 1532418);
				var g = db.Find("guilds", (int)m["guild_id"]);
				if ((string)m["rank"] == "GM" && Members(g).Count() > 1)
					throw new GsError(13380042, "the guild master leaves last");
				Leave(g, m);
				return null;
			};
			h["guilds/drop_guild"] = c =>
			{
				var g = Guild(c, "GM");
				if (Members(g).Count() > 1)
					throw new GsError(13380042, "the guild has other members");
				Leave(g, MyMember(c));
				return null;
			};
			h["guilds/exclude"] = c =>
			{
				var g = Guild(c, "OFFICER");
				var m = Member(g, c.I("member_id"));
				if (Rank(m) >= Rank(MyMember(c)))
					throw new GsError(13381919, "rank too high to exclude");
				Leave(g, m);
				return null;
			};
			h["guilds/change_guild_rank"] = c =>
			{
				var g = Guild(c, "OFFICER");
				var m = Member(g, c.I("member_id"));
				int rank = c.I("rank");
				if (rank <= 0 || rank >= Ranks.Length - 1)
					throw new GsError(1338829, "rank is not valid");
				if (Rank(m) == rank)
					throw new GsError(1338583, "same rank");
				if (Rank(m) >= Rank(MyMember(c)) || rank >= Rank(MyMember(c)))
					throw new GsError(13381919, "rank too high");
				if (Ranks[rank] == "OFFICER" && Members(g).Count(x => (string)x["rank"] == "OFFICER") >= Places(g, "officers_max_count"))
					throw new GsError(1338274, "too many officers");
				m["rank"] = Ranks[rank];
				return new JObject { ["member"] = Pack(new JObject { ["member"] = MemberView(m) }) };
			};
			h["guilds/swap_guild_master"] = c =>
			{
				var g = Guild(c, "GM");
				var m = Member(g, c.I("member_id"));
				if (m == MyMember(c))
					throw new GsError(1233817, "swap with yourself");
				MyMember(c)["rank"] = "OFFICER";
				m["rank"] = "GM";
				return new JObject { ["member"] = Pack(new JObject { ["member"] = MemberView(m) }) };
			};

			// entry requests: state 1 is asked by the player, state 2 is an invitation by a member
			h["guilds/guild_entry"] = c =>
			{
				var g = Need(db.Find("guilds", c.I("guild_id")), 13380000);
				if (c.Has("invite_profile_id") || c.Has("social_id"))
				{
					Guild(c, "SERGEANT");
					var who = Need(db["profiles"].FirstOrDefault(p => (int)p["id"] == c.I("invite_profile_id") || SocialId(p) == c.S("social_id")), 13380002);
					if (db.Where("members", "profile_id", who["account_id"]).Any())
						throw new GsError(19423472, "the player is in a guild");
					Request(g, who, 2, c.Me);
					return new JObject { ["entered_guild"] = 0, ["member_request_created"] = 1, ["auto_accept"] = g["auto_accept"] };
				}
				if (MyMember(c) != null)
					throw new GsError(15344917, "you are in a guild already");
				if (Members(g).Count() >= Places(g, "members_max_count"))
					throw new GsError(13380007, "the guild is full");
				if (Strength(Data(c.Me)) < (int)g["min_army_strength"])
					throw new GsError(13380003, "requirements are not met");
				if ((int)g["auto_accept"] == 1)
				{
					Join(g, c.Me, "MEMBER");
					return new JObject { ["entered_guild"] = 1, ["member_request_created"] = 0, ["auto_accept"] = 1 };
				}
				Request(g, c.Me, 1, null);
				return new JObject { ["entered_guild"] = 0, ["member_request_created"] = 1, ["auto_accept"] = 0 };
			};
			h["guilds/get_member_request_list"] = c =>
			{
				var states = (c.S("states") ?? "1,2").Split(',');
				var rows = (c.B("review") == 1 ? Requests(Guild(c)) : db.Where("requests", "profile_id", c.Me["account_id"]).Where(r => (int)r["is_accepted"] == 0 && (int)r["is_rejected"] == 0))
					.Where(r => states.Contains(r["state"].ToString())).Take(c.I("count", 50));
				return List("result", rows, "total", "member_requests");
			};
			h["guilds/get_requests"] = c => List("results", Requests(Guild(c)).Take(c.I("count", 50)).Select(r => new JObject { ["member_request"] = r, ["profile"] = RequestProfile(ProfileOf((string)r["profile_id"])) }), "total", "entries");
			h["guilds/get_recruits"] = c =>
			{
				var rows = db["profiles"].Where(p => p["data"] != null && p != c.Me && !db.Where("members", "profile_id", p["account_id"]).Any()).Take(c.I("count", 20)).Select(RequestProfile);
				return List("profiles", rows, "count", "profiles");
			};
			h["guilds/accept_member_request"] = c =>
			{
				var r = Need(db.Find("requests", c.I("member_request_id")), 13380020);
				var g = Need(db.Find("guilds", (int)r["guild_id"]), 13380000);
				if ((int)r["state"] == 2 ? (string)r["profile_id"] != (string)c.Me["account_id"] : Guild(c, "SERGEANT") != g)
					throw new GsError(1338755, "not yours to accept");
				if ((int)r["is_accepted"] == 1 || (int)r["is_rejected"] == 1)
					throw new GsError(13380020, "request already processed");
				r["processed_on"] = Now;
				if (c.B("accept") != 1)
				{
					r["is_rejected"] = 1;
					return null;
				}
				var who = ProfileOf((string)r["profile_id"]);
				if (db.Where("members", "profile_id", who["account_id"]).Any())
					throw new GsError(19423472, "the player is in a guild");
				if (Members(g).Count() >= Places(g, "members_max_count"))
					throw new GsError(13380007, "the guild is full");
				r["is_accepted"] = 1;
				return new JObject { ["member"] = Pack(new JObject { ["member"] = MemberView(Join(g, who, "MEMBER")) }) };
			};

			// posts and guild levels
			h["guilds/add_guild_post"] = c =>
			{
				var m = Need(MyMember(c), 1532418);
				db.Add("posts", new JObject { ["guild_id"] = m["guild_id"], ["profile_id"] = c.Me["account_id"], ["type_message"] = "message", ["created_on"] = Now, ["message"] = c.S("message"), ["rank"] = m["rank"], ["player_name"] = c.Me["name"], ["extra"] = "" });
				return null;
			};
			h["guilds/get_guild_posts"] = c =>
			{
				// the map asks on every show, in a guild or not: outside a guild there are none
				var rows = db.Where("posts", "guild_id", MyMember(c)?["guild_id"]).Where(p => (!c.Has("timestamp_from") || Stamp(p["created_on"]) >= c.I("timestamp_from")) && (!c.Has("timestamp_to") || Stamp(p["created_on"]) <= c.I("timestamp_to"))).Reverse();
				int count = c.I("count", 50);
				return List("results", rows.Skip((c.I("page", 1) - 1) * count).Take(count), "total", "guild_posts");
			};
			h["guilds/send_guild_level_completed"] = c =>
			{
				var m = Need(MyMember(c), 1532418);
				var done = (JArray)(m["levels_completed"] ?? (m["levels_completed"] = new JArray()));
				var level = done.FirstOrDefault(l => (string)l["level_id"] == c.S("guild_level")) ?? AddTo(done, new JObject { ["level_id"] = c.S("guild_level"), ["count"] = 0 });
				level["count"] = (int)level["count"] + 1;
				level["completed_time"] = Now;
				return null;
			};
			h["guilds/get_guild_levels_completed"] = c =>
			{
				var levels = Members(Guild(c)).SelectMany(m => (JArray)m["levels_completed"] ?? new JArray()).GroupBy(l => (string)l["level_id"])
					.Select(g => new JObject { ["level_id"] = g.Key, ["count"] = g.Sum(l => (int)l["count"]), ["completed_time"] = g.Max(l => (string)l["completed_time"]) });
				return List("results", levels, "total", "levels_completed");
			};

			// castle (building types by GuildCastleData.guildBuildingType)
			h["guilds/get_guild_castle"] = c =>
			{
				Need(MyMember(c), 138023); // outside a guild there is no castle (the client takes this as none)
				return new JObject { ["guild_castle"] = Pack(Castle(c)) };
			};
			h["guilds/start_building_upgrade"] = c =>
			{
				var g = Guild(c, "OFFICER");
				var castle = Castle(c);
				if ((int)castle["update_building"] != -1)
					throw new GsError(138027, "a building is already upgrading");
				string b = Building(c.I("level"));
				if (b == null)
					throw new GsError(138029, "no such building");
				var levels = ConfigRows("GuildCastle").Where(r => (string)r["type"] == BuildingType(c.I("level"))).ToList();
				var now = levels.FirstOrDefault(r => (int)r["level"] == (int)castle[b]);
				if (now == null || !levels.Any(r => (int)r["level"] == (int)castle[b] + 1))
					throw new GsError(138028, "no next level");
				if ((int)g["influence"] < (int)now["upgrade_cost"])
					throw new GsError(138025, "not enough influence");
				g["influence"] = (int)g["influence"] - (int)now["upgrade_cost"];
				castle["update_building"] = c.I("level");
				castle["end_update_datetime"] = UtcNow.AddSeconds((int)now["upgrade_time"]).ToString(CastleTime);
				return null;
			};
			h["guilds/upgrade_building"] = c =>
			{
				var castle = Castle(c);
				string b = Building((int)castle["update_building"]);
				if (b == null)
					throw new GsError(138029, "no building is upgrading");
				castle[b] = (int)castle[b] + 1;
				castle["update_building"] = -1;
				castle["end_update_datetime"] = "None";
				return null;
			};

			// wars between guilds and their member matches
			h["guilds/attack_guild"] = c =>
			{
				var mine = Guild(c, "OFFICER");
				var enemy = Need(db.Find("guilds", c.I("guild_id")), 13380000);
				if (Wars(mine).Any(w => (int)w["defend_guild_id"] == (int)enemy["id"] || (int)w["attack_guild_id"] == (int)enemy["id"]))
					throw new GsError(13380015, "war already exists");
				if (Wars(enemy).Count(w => (int)w["defend_guild_id"] == (int)enemy["id"]) >= 3)
					throw new GsError(13380016, "too many wars");
				db.Add("wars", new JObject { ["attack_guild_id"] = mine["id"], ["defend_guild_id"] = enemy["id"], ["created_on"] = Now, ["expired_on"] = UtcNow.AddDays(1).ToString("yyyy-MM-dd'T'HH:mm:ss"), ["attack_points"] = 0, ["defence_points"] = 0 });
				return new JObject { ["created"] = 1 };
			};
			h["guilds/get_guild_wars"] = c =>
			{
				var g = c.Has("guild_id") ? Need(db.Find("guilds", c.I("guild_id")), 13380000) : Guild(c);
				return new JObject { ["guild_wars"] = Pack(new JObject { ["guilds"] = new JArray(Wars(g).Select(w => WarView(c, w, g))) }) };
			};
			h["guilds/create_pvp_match"] = h["guilds/create_pvp_match_free"] = c =>
			{
				Need(MyMember(c), 1532418);
				var enemy = Need(db["profiles"].FirstOrDefault(p => (int)p["id"] == c.I("profile_id") || (string)p["account_id"] == c.S("profile_id")), 13380002);
				var answer = (JObject)Attack(c, enemy, null);
				return new JObject { ["match"] = answer["match_b64_gzip_xml_data"] };
			};
			h["guilds/finish_pvp_match"] = c =>
			{
				var m = Need(db["matches"].FirstOrDefault(x => (string)x["matchID"] == c.S("match_id")), 13380017);
				if ((int)m["finished"] == 1)
					throw new GsError(13380017, "match already finished");
				m["finished"] = 1;
				m["current_player_win"] = c.I("is_win");
				var w = db.Find("wars", c.I("guild_war_id"));
				var me = MyMember(c);
				if (me != null)
				{
					// what the client counts for the match (JalviRo.FinishGuildPvPMatch, GuildInfoCashed.UpdateGuildPointsAfterPvP):
					// points by the defender's army strength, negative for a loss; on a win contribution and the guild's influence
					bool win = c.I("is_win") == 1;
					float root = (float)Math.Sqrt(Strength(Data(ProfileOf((string)m["defence_pvp_player_account_id"]))));
					int points = (int)(win ? root * PvpGuildMatchWinCoeff * GuildWarAttackCoef : -root * PvpGuildMatchWinCoeff * PvpGuildMatchLooseCoeff);
					var g = db.Find("guilds", (int)me["guild_id"]);
					g["points"] = (int)g["points"] + points;
					me["points"] = (int)me["points"] + points;
					me[win ? "points_gained" : "points_lost"] = (int)me[win ? "points_gained" : "points_lost"] + Math.Abs(points);
					if (win)
					{
						me["cur_victories"] = (int)me["cur_victories"] + 1;
						me["contribution"] = (int)me["contribution"] + GuildContributionWarsRate;
						c.Me["contribution"] = (int)c.Me["contribution"] + GuildContributionWarsRate; // the player's own, as the profile load sends it
						g["influence"] = (int)g["influence"] + GuildInfluenceWarsRate;
						me["influence"] = (int)me["influence"] + GuildInfluenceWarsRate;
						if (w != null)
						{
							bool attacker = (int)w["attack_guild_id"] == (int)me["guild_id"];
							w[attacker ? "attack_points" : "defence_points"] = (int)w[attacker ? "attack_points" : "defence_points"] + points;
						}
					}
				}
				return new JObject { ["finished"] = 1 };
			};

			// boss raids
			h["guilds/start_raid"] = c =>
			{
				var g = Guild(c, "OFFICER");
				if (ActiveRaid(g) != null)
					throw new GsError(13380077, "the guild has an active raid");
				var boss = Need(ConfigRows("GuildBossRaids").FirstOrDefault(r => (int)r["id"] == c.I("raid_data_id")), 13381135);
				if ((int)g["influence"] < (int)boss["influence_cost"])
					throw new GsError(138025, "not enough influence");
				g["influence"] = (int)g["influence"] - (int)boss["influence_cost"];
				// the boss's health is its monster's (GuildBossRaidData.bossMonster), the raid lasts its fight_time
				var start = UtcNow;
				var monster = ConfigRows("Monsters").First(m => (string)m["monster_id"] == (string)boss["boss_monster_id"]);
				var r = db.Add("raids", new JObject { ["guild_id"] = g["id"], ["raidDataId"] = c.I("raid_data_id"), ["bossHp"] = (int)monster["health"], ["start"] = start, ["end"] = start.AddSeconds((int)boss["fight_time"]), ["damage"] = new JObject() });
				return RaidAnswer(c, r);
			};
			h["guilds/get_active_raid"] = c => RaidAnswer(c, Need(ActiveRaid(Guild(c)), 13380046));
			h["guilds/get_last_completed_raid"] = c => RaidAnswer(c, Need(db.Where("raids", "guild_id", Guild(c)["id"]).LastOrDefault(r => ActiveRaid(Guild(c)) != r), 13380024));
			h["guilds/send_raid_boss_damage"] = c =>
			{
				var r = Need(ActiveRaid(Guild(c)), 13380000);
				var me = (string)c.Me["account_id"];
				r["damage"][me] = ((int?)r["damage"][me] ?? 0) + c.I("damage");
				r["last_" + me] = c.I("damage");
				r["fought_" + me] = UtcNow;
				r["bossHp"] = Math.Max(0, (int)r["bossHp"] - c.I("damage"));
				if ((int)r["bossHp"] == 0)
					RaidRewards(r);
				return RaidAnswer(c, r);
			};
			h["guilds/get_raid_rating"] = c =>
			{
				var r = Need(db.Find("raids", c.I("raid_id")), 13380000);
				var players = ((JObject)r["damage"]).Properties().OrderByDescending(p => (int)p.Value).Select((p, i) =>
				{
					var pr = ProfileOf(p.Name);
					return new JObject { ["accountId"] = p.Name, ["playerName"] = pr["name"], ["level"] = pr["level"], ["playerCountry"] = pr["country"], ["isFriend"] = IsFriend(c.Me, pr) ? 1 : 0, ["position"] = i + 1, ["damage"] = p.Value };
				});
				return new JObject { ["rating"] = Pack(new JObject { ["players"] = new JArray(players) }) };
			};
		}

		/// <summary> Server rules the client does not send: wins a member may take in each war, influence a donated gem gives. </summary>
		const int WarVictories = 3, InfluencePerGem = 1;
		/// <summary> The client's own war rules (src/Constants.cs: PVP_GUILD_MATCH_WIN_COEFF, GUILD_WAR_ATTACK_COEF,
		/// PVP_GUILD_MATCH_LOOSE_COEFF, guild_contribution_wars_rate, guild_influence_wars_rate), compiled into it, not served. </summary>
		const float PvpGuildMatchWinCoeff = 1f, GuildWarAttackCoef = 1f, PvpGuildMatchLooseCoeff = 0.5f;
		const int GuildContributionWarsRate = 10, GuildInfluenceWarsRate = 10;
		/// <summary> Castle upgrade end times as the client reads them (GuildCastleSaveData.upgradedEnd). </summary>
		const string CastleTime = "yyyy-MM-dd HH:mm:ss.ffffff";

		/// <summary> The rows of one of the game's configs, Resources/XML/name.xml (found above the current folder or the program's). </summary>
		static List<JObject> ConfigRows(string name)
		{
			foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
				for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
				{
					string file = Path.Combine(d.FullName, "Resources", "XML", name + ".xml");
					if (File.Exists(file))
						return XDocument.Load(file).Root.Elements("Row").Select(r => new JObject(r.Elements().Select(e => new JProperty(e.Name.LocalName, e.Value)))).ToList();
				}
			return new List<JObject>();
		}

		/// <summary> A guild's member or officer places: its level's row of Guilds.xml (members_max_count, officers_max_count), as the client reads them. </summary>
		static int Places(JObject g, string column) { return (int)ConfigRows("Guilds").First(r => (int)r["guild_level"] == (int)g["level"])[column]; }

		JObject MyMember(Ctx c) { return db.Where("members", "profile_id", c.Me["account_id"]).FirstOrDefault(); }

		IEnumerable<JObject> Members(JObject g) { return db.Where("members", "guild_id", g["id"]); }

		JObject GuildNamed(string name) { return db["guilds"].FirstOrDefault(g => string.Equals((string)g["name"], name, StringComparison.OrdinalIgnoreCase)); }

		static int Rank(JObject m) { return Array.IndexOf(Ranks, (string)m["rank"]); }

		/// <summary> The caller's guild; with a rank, the caller must hold at least that rank. </summary>
		JObject Guild(Ctx c, string rank = null)
		{
			var m = Need(MyMember(c), 1532418);
			if (rank != null && Rank(m) < Array.IndexOf(Ranks, rank))
				throw new GsError(13380005, "rank does not allow this");
			return db.Find("guilds", (int)m["guild_id"]);
		}

		JObject Member(JObject g, int id)
		{
			var m = db.Find("members", id);
			if (m == null || (int)m["guild_id"] != (int)g["id"])
				throw new GsError(13380002, "not a member of this guild");
			return m;
		}

		JObject Join(JObject g, JObject p, string rank)
		{
			return db.Add("members", new JObject
			{
				["guild_id"] = g["id"], ["profile_id"] = p["account_id"], ["rank"] = rank, ["points"] = 0, ["points_gained"] = 0, ["points_lost"] = 0,
				["contribution"] = 0, ["influence"] = 0, ["gems"] = 0, ["cur_victories"] = 0, ["max_victories"] = WarVictories, ["joinedTime"] = Now
			});
		}

		/// <summary> Removes a member; the last one out ends the guild. </summary>
		void Leave(JObject g, JObject m)
		{
			db["members"].Remove(m);
			if (!Members(g).Any())
				db["guilds"].Remove(g);
		}

		JObject Spend(Ctx c, int amount)
		{
			var m = Need(MyMember(c), 1532418);
			if ((int)c.Me["contribution"] < amount)
				throw new GsError(138026, "not enough contribution");
			c.Me["contribution"] = (int)c.Me["contribution"] - amount;
			return m;
		}

		IEnumerable<JObject> Rated() { return db["guilds"].OrderByDescending(g => (int)g["points"]); }

		/// <summary> A guild as GuildInfoData, with its counts and the caller's request or invitation. </summary>
		JObject GuildView(Ctx c, JObject g)
		{
			var v = (JObject)g.DeepClone();
			var members = Members(g).ToList();
			var gm = members.FirstOrDefault(m => (string)m["rank"] == "GM");
			v["guild_master_id"] = gm == null ? 0 : (int)ProfileOf((string)gm["profile_id"])["id"];
			v["current_members"] = members.Count;
			v["current_officers"] = members.Count(m => (string)m["rank"] == "OFFICER");
			v["max_members"] = Places(g, "members_max_count");
			v["max_officers"] = Places(g, "officers_max_count");
			v["have_free_spaces"] = members.Count < (int)v["max_members"] ? 1 : 0;
			v["guild_war_defend_amount"] = Wars(g).Count(w => (int)w["defend_guild_id"] == (int)g["id"]);
			v["position"] = Rated().ToList().IndexOf(g);
			var mine = Requests(g).Where(r => (string)r["profile_id"] == (string)c.Me["account_id"]).ToList();
			var invite = mine.FirstOrDefault(r => (int)r["state"] == 2);
			var request = mine.FirstOrDefault(r => (int)r["state"] == 1);
			v["has_invite"] = invite == null ? 0 : 1;
			v["invite_id"] = invite?["id"] ?? 0;
			v["has_request"] = request == null ? 0 : 1;
			v["request_id"] = request?["id"] ?? 0;
			return v;
		}

		JObject GuildAnswer(Ctx c, JObject g) { return new JObject { ["guild"] = Pack(new JObject { ["guild"] = GuildView(c, g) }) }; }

		/// <summary> A member as GuildMemberData, with the player's name and level. </summary>
		JObject MemberView(JObject m)
		{
			var v = (JObject)m.DeepClone();
			var p = ProfileOf((string)m["profile_id"]);
			v["player_name"] = p["name"];
			v["player_level"] = p["level"];
			v["create_country"] = p["country"];
			v["army_strength"] = v["max_army_strength"] = Strength(Data(p));
			v["update_datetime"] = p["updated"];
			v["has_shield"] = m["shield_end"] != null && DateTime.Parse((string)m["shield_end"]).ToUniversalTime() > UtcNow ? 1 : 0;
			// beaten in a war still running, a member is not attacked again (GuildMemberElement's defeated)
			v["can_attack"] = db["matches"].Any(x => (string)x["defence_pvp_player_account_id"] == (string)m["profile_id"] && (int)x["finished"] == 1 && (int)x["current_player_win"] == 1
				&& db["wars"].Any(w => (int)w["id"] == (int?)x["guildWarId"] && DateTime.Parse((string)w["expired_on"]) > UtcNow)) ? 0 : 1;
			return v;
		}

		JObject RequestProfile(JObject p)
		{
			float strength = Strength(Data(p));
			return new JObject
			{
				["id"] = p["id"], ["profile_id"] = p["account_id"], ["player_name"] = p["name"], ["player_level"] = p["level"], ["create_country"] = p["country"],
				["army_strength"] = strength, ["max_army_strength"] = strength, ["update_datetime"] = p["updated"]
			};
		}

		IEnumerable<JObject> Requests(JObject g)
		{
			return db.Where("requests", "guild_id", g["id"]).Where(r => (int)r["is_accepted"] == 0 && (int)r["is_rejected"] == 0);
		}

		void Request(JObject g, JObject p, int state, JObject inviter)
		{
			if (Requests(g).Any(r => (string)r["profile_id"] == (string)p["account_id"]))
				throw new GsError(13380004, "request already exists");
			db.Add("requests", new JObject
			{
				["guild_id"] = g["id"], ["profile_id"] = p["account_id"], ["inviter_id"] = inviter?["account_id"], ["state"] = state,
				["is_accepted"] = 0, ["is_rejected"] = 0, ["created_on"] = Now, ["processed_on"] = "None"
			});
		}

		JObject Castle(Ctx c) { return db.Where("castles", "guild_id", Guild(c)["id"]).First(); }

		/// <summary> A building's type name in the castle config (GuildCastleData.guildBuildingType). </summary>
		static string BuildingType(int type) { return new[] { "BOOSTERS_ANIMALS", "BOOSTERS_HUMANS", "BOOSTERS_DEMONS", "SHOP", null, null, "BOOSTERS_ALL", "BOSS_RAID" }.ElementAtOrDefault(type); }

		static string Building(int type)
		{
			switch (type)
			{
			case 0: return "animals";
			case 1: return "humans";
			case 2: return "demons";
			case 3: return "shop";
			case 6: return "all";
			case 7: return "boss_raid";
			default: return null;
			}
		}

		IEnumerable<JObject> Wars(JObject g)
		{
			return db["wars"].Where(w => ((int)w["attack_guild_id"] == (int)g["id"] || (int)w["defend_guild_id"] == (int)g["id"]) && DateTime.Parse((string)w["expired_on"]) > UtcNow);
		}

		JObject WarView(Ctx c, JObject w, JObject g)
		{
			var attack = db.Find("guilds", (int)w["attack_guild_id"]);
			var defend = db.Find("guilds", (int)w["defend_guild_id"]);
			var me = MyMember(c);
			return new JObject
			{
				["id"] = w["id"], ["attack_guild"] = attack == null ? null : GuildView(c, attack), ["defend_guild"] = defend == null ? null : GuildView(c, defend),
				["created_on"] = w["created_on"], ["expired_on"] = w["expired_on"], ["attack_points"] = w["attack_points"], ["defence_points"] = w["defence_points"],
				["cur_guild_id"] = g["id"], ["cur_victories"] = me?["cur_victories"] ?? 0, ["max_victories"] = me?["max_victories"] ?? 0
			};
		}

		JObject ActiveRaid(JObject g)
		{
			return db.Where("raids", "guild_id", g["id"]).FirstOrDefault(r => (int)r["bossHp"] > 0 && (DateTime)r["end"] > UtcNow);
		}

		/// <summary> A raid as GuildBossRaidData: the raid and the caller's part in it. </summary>
		JObject RaidAnswer(Ctx c, JObject r)
		{
			var me = (string)c.Me["account_id"];
			var order = ByDamage(r);
			return new JObject
			{
				["guild_raid"] = Pack(new JObject
				{
					["guild_raid"] = new JObject
					{
						["guildRaidInfo"] = new JObject { ["raidId"] = r["id"], ["raidDataId"] = r["raidDataId"], ["bossHp"] = r["bossHp"], ["startRaidDate"] = r["start"], ["endRaidDate"] = r["end"], ["endSendDamageTime"] = r["end"] },
						["guildRaidParticipantInfo"] = new JObject { ["lastFoughtDate"] = r["fought_" + me] ?? DateTime.MinValue, ["lastDealtDamage"] = r["last_" + me] ?? 0, ["position"] = order.IndexOf(me), ["damage"] = r["damage"][me] ?? 0 }
					}
				})
			};
		}

		/// <summary> A raid's fighters, most damage first (their places count from 0, as GuildBossRaids.xml's contribution_places). </summary>
		static List<string> ByDamage(JObject r) { return ((JObject)r["damage"]).Properties().OrderByDescending(p => (int)p.Value).Select(p => p.Name).ToList(); }

		/// <summary>
		/// The boss fallen (once: a raid without health is no longer active): each member who fought it gets the raid's
		/// completed_reward_* and the contribution of his place in his rewards inbox, titled (the place in extra's position, which
		/// RemoteRewardItem shows from 1). A place entry is "a" or "a-b"; a single
		/// last one runs to the last place (GuildBossRaidDataStatic).
		/// </summary>
		void RaidRewards(JObject r)
		{
			var raid = ConfigRows("GuildBossRaids").First(b => (int)b["id"] == (int)r["raidDataId"]);
			string[] types = ((string)raid["completed_reward_types"]).Split(','), values = ((string)raid["completed_reward_values"]).Split(',');
			string[] places = ((string)raid["contribution_places"]).Split(','), contributions = ((string)raid["contribution_values"]).Split(',');
			var order = ByDamage(r);
			for (int place = 0; place < order.Count; place++)
			{
				var rewards = types.Select((t, i) => new JObject { ["title"] = "#guild_raid_completed_reward_title", ["reward"] = new JObject { ["Type"] = t.Trim().ToUpperInvariant(), ["quantity"] = int.Parse(values[i]) } }).ToList();
				int k = Enumerable.Range(0, places.Length).FirstOrDefault(i =>
				{
					var ab = places[i].Split('-');
					return place >= int.Parse(ab[0]) && (ab.Length == 2 ? place <= int.Parse(ab[1]) : place == int.Parse(ab[0]) || i == places.Length - 1);
				}, -1);
				if (k >= 0)
					rewards.Add(new JObject
					{
						["title"] = "#guild_raid_place_reward_title", ["extra"] = new JObject { ["position"] = place }.ToString(Newtonsoft.Json.Formatting.None),
						["reward"] = new JObject { ["Type"] = "CONTRIBUTION", ["quantity"] = int.Parse(contributions[k]) }
					});
				foreach (var row in rewards)
				{
					row["account_id"] = order[place];
					row["type"] = "custom";
					row["date_appeared"] = Now;
					db.Add("rewards", row);
					row["id"] = row["id"].ToString();
				}
			}
		}

		static JToken AddTo(JArray a, JToken t) { a.Add(t); return t; }

		static long Stamp(JToken date) { return new DateTimeOffset(DateTime.SpecifyKind(DateTime.Parse((string)date), DateTimeKind.Utc)).ToUnixTimeSeconds(); }
	}
}
