// Stand-in for the game's server: PvP (opponents, matches, revenge, logs), friends, invites,
// private messages and the global, country, private and officer chats.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		void AddPvp(Dictionary<string, Func<Ctx, JToken>> h)
		{
			h["pvp/get_opponents"] = c =>
			{
				c.Me["army_strength"] = c.I("army_strength");
				var list = Opponents(c).Take(c.I("opponents_amount", 3)).Select(Player);
				var r = List("players_b64_gzip_xml_data", list);
				r["strike_current"] = c.Me["wins"];
				r["strike_interval_start"] = 0;
				r["strike_interval_end"] = 0;
				r["strike_client_set"] = false;
				return r;
			};
			h["pvp/skip_pvp_event"] = c => new JObject { ["player_b64_gzip_xml_data"] = Pack(Player(Need(Opponents(c).FirstOrDefault(p => (string)p["account_id"] != c.S("account_id")), 7003))) };
			h["pvp/attack"] = c => Attack(c, Need(ProfileOf(c.S("account_id")), 7001), null);
			h["pvp/revenge"] = c =>
			{
				var old = Need(db["matches"].FirstOrDefault(m => (string)m["matchID"] == c.S("match_id")), 7002);
				if ((int)old["canRevenge"] != 1)
					throw new GsError(7008, "no revenge for this match");
				return Attack(c, ProfileOf((string)old["attack_pvp_player_account_id"]), old);
			};
			h["pvp/revenge_preview"] = c =>
			{
				var old = Need(db["matches"].FirstOrDefault(m => (string)m["matchID"] == c.S("match_id")), 7002);
				return new JObject { ["players_b64_gzip_xml_data"] = Pack(new JArray(Player(ProfileOf((string)old["attack_pvp_player_account_id"])))) };
			};
			h["pvp/finish"] = Finish;
			h["pvp/get_matches_log"] = c =>
			{
				var me = (string)c.Me["account_id"];
				var log = db["matches"].Where(m => c.S("match_type") == "attack" ? (string)m["attack_pvp_player_account_id"] == me
					: c.S("match_type") == "defence" ? (string)m["defence_pvp_player_account_id"] == me && (int)m["finished"] == 1
					: (string)m["attack_pvp_player_account_id"] == me || (string)m["defence_pvp_player_account_id"] == me);
				if (c.S("check_match_unfinished") == "1")
					log = log.Where(m => (int)m["finished"] == 0);
				var list = log.Reverse().Take(c.I("limit", 50)).Select(MatchView);
				return List("matches_b64_gzip_xml_data", list, "count");
			};
			h["pvp/get_players_by_id"] = c => new JObject { ["players"] = Pack(new JArray((c.S("account_ids") ?? "").Split(',').Select(ProfileOf).Where(p => p != null).Select(p => { var v = Player(p); v["liked"] = Liked(c.Me, p); return v; }))) };
			h["pvp/get_revenge_count"] = c => new JObject { ["revenge_count"] = db.Where("matches", "defence_pvp_player_account_id", c.Me["account_id"]).Count(m => (int)m["canRevenge"] == 1) };
			h["pvp/close_revenge_match"] = c =>
			{
				Need(db["matches"].FirstOrDefault(m => (string)m["matchID"] == c.S("match_id")), 7002)["canRevenge"] = 0;
				return null;
			};
		}

		/// <summary> Other players with a profile, nearest army strength first. </summary>
		IEnumerable<JObject> Opponents(Ctx c)
		{
			int mine = (int?)c.Me["army_strength"] ?? 0;
			return db["profiles"].Where(p => p != c.Me && p["data"] != null).OrderBy(p => Math.Abs(Strength(Data(p)) - mine));
		}

		/// <summary> The army strength a profile holds: the strongest its army has been (attributes.max_army_strength). </summary>
		static float Strength(JObject data) { return (float?)data.SelectToken("attributes.max_army_strength") ?? 0; }

		/// <summary> A profile as the client's PVPPlayer, with the army, warlord and skins of its committed data. </summary>
		JObject Player(JObject p)
		{
			int rank = db["profiles"].Count(o => (int)o["rating"] > (int)p["rating"]); // zero-based, as ratings/get_ratings
			var data = Data(p);
			return new JObject
			{
				["ArmyMonsterSaveData"] = data["army_monsters_save"] ?? new JArray(), ["warlord_monster_id"] = Warlord(data)?["monster_id"] ?? 0,
				["skins"] = new JObject { ["active"] = data["active_skins"] ?? new JArray() },
				["account_id"] = p["account_id"], ["user_id"] = p["name"], ["player_country"] = p["country"], ["level"] = p["level"],
				["rating"] = p["rating"], ["armyStrength"] = Strength(data), ["maxArmyStrength"] = Strength(data),
				["gold"] = (int)((double?)data.SelectToken("attributes.gold") ?? 0),
				["like_count"] = p["likes"] ?? 0, ["lastLoginDays"] = (int)(UtcNow - DateTime.Parse((string)p["updated"])).TotalDays,
				["totalPlayDays"] = (UtcNow.Date - DateTime.Parse((string)p["created"]).Date).Days,
				["pvp_weekly_rank"] = rank, ["pvp_monthly_rank"] = rank
			};
		}

		/// <summary> The monster (army or backpack) whose real_id the profile names as its warlord. </summary>
		static JToken Warlord(JObject data)
		{
			var id = data.SelectToken("attributes.warlordRealId");
			return id == null ? null : new[] { "army_monsters_save", "backpack_monsters_save" }.SelectMany(k => data[k] as JArray ?? new JArray())
				.FirstOrDefault(m => JToken.DeepEquals(m["real_id"], id));
		}

		JToken Attack(Ctx c, JObject enemy, JObject revenged)
		{
			c.Me["army_strength"] = c.I("army_strength");
			var m = db.Add("matches", new JObject
			{
				["date"] = Now, ["attack_pvp_player_account_id"] = c.Me["account_id"], ["defence_pvp_player_account_id"] = enemy["account_id"],
				["currentAttackerRating"] = c.Me["rating"], ["currentDefenderRating"] = enemy["rating"],
				["currentAttackerStrength"] = c.I("army_strength"), ["currentDefenderStrength"] = c.I("enemy_army_strength"),
				["current_player_win"] = 0, ["canRevenge"] = 0, ["isRevenge"] = revenged == null ? 0 : 1, ["revengeNum"] = 0,
				["stake"] = revenged?["stake"] ?? 0, ["guildWarId"] = c.I("guild_war_id"),
				["freeGuildPvP"] = c.Action.EndsWith("_free"), ["is_free_pvp"] = c.I("is_free_pvp"), ["finished"] = 0
			});
			m["matchID"] = m["id"].ToString();
			if (revenged != null)
			{
				revenged["canRevenge"] = 0;
				revenged["revengeNum"] = (int)revenged["revengeNum"] + 1;
			}
			return new JObject { ["wins"] = c.Me["wins"], ["match_b64_gzip_xml_data"] = Pack(MatchView(m)) };
		}

		JObject MatchView(JObject m)
		{
			var v = (JObject)m.DeepClone();
			v["attackPVPPlayer"] = Player(ProfileOf((string)m["attack_pvp_player_account_id"]));
			v["defencePVPPlayer"] = Player(ProfileOf((string)m["defence_pvp_player_account_id"]));
			return v;
		}

		/// <summary>
		/// A won fight adds the rating (calc_rating) and the tournament points (calc_tournament) that the client counts
		/// for it, from the defender's army strength, and keeps the gold taken (stake) for a revenge to win back; the
		/// defender may take revenge. A free fight (is_free_pvp, an attack from a rating row) leaves the wins in a row as they were.
		/// </summary>
		JToken Finish(Ctx c)
		{
			var m = Need(db["matches"].FirstOrDefault(x => (string)x["matchID"] == c.S("match_id") && (string)x["attack_pvp_player_account_id"] == (string)c.Me["account_id"]), 7002);
			if ((int)m["finished"] == 1)
				throw new GsError(7006, "match already finished");
			var enemy = ProfileOf((string)m["defence_pvp_player_account_id"]);
			bool win = c.I("is_win") == 1 && c.I("is_draw") == 0;
			m["finished"] = 1;
			m["current_player_win"] = win ? 1 : 0;
			if (win)
			{
				m["stake"] = Math.Max(0, c.I("stake"));
				int points = (int)Math.Sqrt(Strength(Data(enemy)));
				if (c.S("calc_rating") == "1")
					c.Me["rating"] = (int)c.Me["rating"] + points;
				if (c.S("calc_tournament") == "1")
					AddTournamentPoints(c.Me, "PVP", points);
			}
			if ((int)m["is_free_pvp"] == 0)
				c.Me["wins"] = win ? (int)c.Me["wins"] + 1 : 0;
			m["canRevenge"] = win ? 1 : 0;
			return new JObject
			{
				["match_id"] = m["matchID"], ["wins_count"] = c.Me["wins"], ["can_add_to_friend"] = IsFriend(c.Me, enemy) || enemy == c.Me ? 0 : 1,
				["defence_social_b64_gzip_xml_data"] = Pack(Friend(c, enemy)), ["rewards_count"] = 0
			};
		}

		// ---------- friends and invites ----------

		void AddSocial(Dictionary<string, Func<Ctx, JToken>> h)
		{
			h["friends/get_friend_list"] = h["friends/get_light_friend_list"] = c =>
			{
				var r = List("friends_b64_gzip_xml_data", Friends(c.Me).Take(c.I("max", 1000)).Select(p => Friend(c, p)), "count");
				r["current_unique_id"] = SocialId(c.Me);
				r["current_social_player_b64_gzip_xml_data"] = Pack(Friend(c, c.Me));
				return r;
			};
			h["friends/remove"] = c =>
			{
				var f = Need(Friends(c.Me).FirstOrDefault(p => SocialId(p) == c.S("player_unique_id")), 50404);
				Unfriend(c.Me, f);
				return null;
			};
			h["friends/use_warlord"] = c =>
			{
				var f = Need(Friends(c.Me).FirstOrDefault(p => SocialId(p) == c.S("player_unique_id")), 50404);
				if (Today(c.Me, "warlord_used", f))
					throw new GsError(50405, "warlord already used today");
				Mark(c.Me, "warlord_used", f);
				return null;
			};
			h["friends/send_energy"] = c => SendEnergy(c, Need(Friends(c.Me).FirstOrDefault(p => SocialId(p) == c.S("friend_unique_id")), 50404));
			h["friends/send_energy_all_friends"] = c =>
			{
				foreach (var f in Friends(c.Me).Where(f => !Today(c.Me, "energy_sent", f)).ToList())
					SendEnergy(c, f);
				return null;
			};
			h["friends/get_resources_usage_stats_by_friends"] = c => new JObject
			{
				["usage_stats_by_friends"] = Pack(new JArray(Friends(c.Me).Where(f => Today(f, "warlord_used", c.Me)).Select(f => new JObject { ["socialID"] = SocialId(f) })))
			};
			h["friends/load_social_id"] = c => new JObject { ["social_id"] = SocialId(c.Me) };
			h["friends/get_fb_invite"] = c => throw new GsError(50404, "nobody is signed in to the social network");
			h["friends/kong_private_message"] = c => null;
			h["friends/create_support_message"] = c => { db.Add("support", new JObject { ["account_id"] = c.Me["account_id"], ["msg"] = c.S("msg"), ["created_on"] = Now }); return null; };

			h["invites/create"] = c =>
			{
				// a player's invite code, or the code after "pvp_invite__" in an invite sent from a player's info
				string code = c.S("player_unique_id") ?? c.S("custom_data", "").Replace("pvp_invite__", "");
				var to = Need(db["profiles"].FirstOrDefault(p => SocialId(p) == code), 50404);
				if (to == c.Me || IsFriend(c.Me, to))
					throw new GsError(50505, "already friends");
				if (Invites(c.Me, to).Any())
					throw new GsError(40505, "invite already sent");
				if (Invites(to, c.Me).Any())
					throw new GsError(40406, "this player has already invited you");
				var i = db.Add("invites", new JObject { ["from"] = c.Me["account_id"], ["to"] = to["account_id"], ["accepted"] = 0 });
				return new JObject { ["created"] = 1, ["invite_id"] = i["id"] };
			};
			h["invites/accept"] = c =>
			{
				var i = Need(db.Find("invites", c.I("invite_id")), 40404);
				if ((string)i["to"] != (string)c.Me["account_id"] || (int)i["accepted"] == 1)
					throw new GsError(40404, "no such invite");
				i["accepted"] = 1;
				var from = ProfileOf((string)i["from"]);
				((JArray)c.Me["friends"]).Add(from["account_id"]);
				((JArray)from["friends"]).Add(c.Me["account_id"]);
				return new JObject { ["accepted"] = 1, ["social_id"] = SocialId(from) };
			};
			h["invites/remove"] = c => { db["invites"].Remove(Need(db.Find("invites", c.I("invite_id")), 40404)); return null; };
			h["invites/get_list"] = c =>
			{
				bool incoming = c.S("direction") == "incoming";
				var list = db["invites"].Where(i => (int)i["accepted"] == 0 && (string)i[incoming ? "to" : "from"] == (string)c.Me["account_id"])
					.Take(c.I("max", 100)).Select(i => new JObject { ["InvitationID"] = i["id"].ToString(), ["friendCandidate"] = Friend(c, ProfileOf((string)i[incoming ? "from" : "to"])) });
				return List("invites_b64_gzip_xml_data", list, "count");
			};

			// private messages (MessageData)
			h["messages/send"] = c =>
			{
				var to = Need(ProfileOf(c.S("to_account_id")), 50404);
				var m = db.Add("messages", new JObject
				{
					["from"] = c.Me["account_id"], ["to"] = to["account_id"], ["playerFromName"] = c.Me["name"], ["playerToName"] = to["name"],
					["player_country"] = c.Me["country"], ["message"] = c.S("message"), ["createdOn"] = Now, ["isNew"] = 1
				});
				m["ID"] = m["id"].ToString();
				return new JObject { ["message_b64_gzip_xml_data"] = Pack(new JObject { ["Messages"] = m }) };
			};
			h["messages/get_messages"] = c =>
			{
				string me = (string)c.Me["account_id"], other = c.S("from_account_id");
				var list = db["messages"].Where(m => (string)m["from"] == me && (string)m["to"] == other || (string)m["from"] == other && (string)m["to"] == me).ToList();
				var answer = List("messages_b64_gzip_xml_data", list.Select(m => m.DeepClone()), "count", "Messages");
				list.Where(m => (string)m["to"] == me).ToList().ForEach(m => m["isNew"] = 0);
				return answer;
			};
			h["messages/get_all_new"] = c => new JObject
			{
				["new_messages_b64_gzip_xml_data"] = Pack(new JObject
				{
					["Messages"] = new JArray(db["messages"].Where(m => (string)m["to"] == (string)c.Me["account_id"] && (int)m["isNew"] == 1)
						.GroupBy(m => (string)m["from"]).Select(g => new JObject { ["accountID"] = g.Key, ["messages"] = g.Count() }))
				})
			};
			h["messages/get_last_friends_messages"] = c => new JObject
			{
				["last_messages_b64_gzip_xml_data"] = Pack(new JObject
				{
					["Messages"] = new JArray(Friends(c.Me).Select(f => db["messages"].LastOrDefault(m => (string)m["from"] == (string)f["account_id"] && (string)m["to"] == (string)c.Me["account_id"]
						|| (string)m["to"] == (string)f["account_id"] && (string)m["from"] == (string)c.Me["account_id"])).Where(m => m != null))
				})
			};

			// chats (CommonMessage lists as JSON text)
			h["global_chat/push_message"] = c => Say(c, c.Has("country") ? "country:" + c.S("country") : "global", null);
			h["global_chat/get_messages"] = c => new JObject { ["body_messages"] = Chat(c, "global"), ["country"] = c.Me["country"] };
			h["global_chat/get_country_messages"] = c => new JObject { ["body_messages"] = Chat(c, "country:" + c.S("country", (string)c.Me["country"])), ["country"] = c.S("country", (string)c.Me["country"]) };
			h["global_chat/acknowledge_messages"] = c =>
			{
				var ids = (c.S("ids") ?? "").Split(',');
				foreach (var m in db["chat"].Where(m => ids.Contains((string)m["message_id"])))
					Mark(c.Me, "seen", m);
				return null;
			};
			h["private_chat/send_message"] = c => Say(c, "private", Need(ProfileOf(c.S("profile_id")), 50404));
			h["private_chat/retrieve_history"] = c =>
			{
				var text = Chat(c, "private");
				foreach (var m in db.Where("chat", "to_profile_id", c.Me["account_id"]).ToList())
					Mark(c.Me, "seen", m);
				return new JObject { ["data"] = text };
			};
			h["interguild_chat/send_message"] = c => Say(c, "officer:" + Guild(c)["id"], null);
			h["interguild_chat/retrieve_history"] = c => new JObject { ["data"] = Chat(c, "officer:" + Guild(c)["id"]) };
			h["chat/get_states"] = c =>
			{
				var mine = MyMember(c);
				var posts = mine == null ? null : db.Where("posts", "guild_id", mine["guild_id"]).LastOrDefault();
				var officer = mine == null ? null : db.Where("chat", "channel", "officer:" + mine["guild_id"]).LastOrDefault();
				bool unseen = db.Where("chat", "to_profile_id", c.Me["account_id"]).Any(m => !Today(c.Me, "seen", m, false));
				return new JObject
				{
					["states"] = new JObject
					{
						["last_guild_message_created_on"] = posts == null ? "None" : posts["created_on"], ["last_interguild_message_created_on"] = officer == null ? "None" : officer["publish_time"],
						["private_chat_has_new_messages"] = unseen ? "True" : "False"
					}.ToString(Formatting.None)
				};
			};
		}

		/// <summary> A player's invite code: six letters, made on first use (the client sends an invite only for six). </summary>
		string SocialId(JObject p)
		{
			while (p["social_id"] == null)
			{
				string code = new string(Enumerable.Range(0, 6).Select(i => (char)('a' + codes.Next(26))).ToArray());
				if (!db["profiles"].Any(o => (string)o["social_id"] == code))
					p["social_id"] = code;
			}
			return (string)p["social_id"];
		}

		readonly Random codes = new Random();

		IEnumerable<JObject> Friends(JObject p) { return ((JArray)p["friends"]).Select(id => ProfileOf((string)id)).Where(f => f != null); }

		static bool IsFriend(JObject a, JObject b) { return ((JArray)a["friends"]).Any(id => (string)id == (string)b["account_id"]); }

		void Unfriend(JObject a, JObject b)
		{
			((JArray)a["friends"]).Where(id => (string)id == (string)b["account_id"]).ToList().ForEach(t => t.Remove());
			((JArray)b["friends"]).Where(id => (string)id == (string)a["account_id"]).ToList().ForEach(t => t.Remove());
		}

		IEnumerable<JObject> Invites(JObject from, JObject to)
		{
			return db["invites"].Where(i => (int)i["accepted"] == 0 && (string)i["from"] == (string)from["account_id"] && (string)i["to"] == (string)to["account_id"]);
		}

		string InviteBetween(JObject a, JObject b)
		{
			var i = db["invites"].FirstOrDefault(x => (int)x["accepted"] == 1 && ((string)x["from"] == (string)a["account_id"] && (string)x["to"] == (string)b["account_id"] || (string)x["to"] == (string)a["account_id"] && (string)x["from"] == (string)b["account_id"]));
			return i == null ? "" : i["id"].ToString();
		}

		/// <summary> Daily marks (warlord used, energy sent) and seen messages, kept on the profile. </summary>
		static void Mark(JObject p, string what, JObject other)
		{
			var marks = (JObject)(p["marks"] ?? (p["marks"] = new JObject()));
			marks[what + ":" + other["id"]] = UtcNow.Date.ToString("yyyy-MM-dd");
		}

		static bool Today(JObject p, string what, JObject other, bool todayOnly = true)
		{
			var v = (string)p.SelectToken("marks['" + what + ":" + other["id"] + "']");
			return v != null && (!todayOnly || v == UtcNow.Date.ToString("yyyy-MM-dd"));
		}

		/// <summary> A profile as the client's Friend (a LightFriend with accepted_invites). </summary>
		JObject Friend(Ctx c, JObject p)
		{
			return new JObject
			{
				["ID"] = SocialId(p), ["accountID"] = p["account_id"], ["name"] = p["name"], ["level"] = p["level"], ["user_country"] = p["country"],
				["lastLoginDays"] = (int)(UtcNow - DateTime.Parse((string)p["updated"])).TotalDays,
				["canUseWarlord"] = Today(c.Me, "warlord_used", p) ? 0 : 1, ["canSendEnergy"] = Today(c.Me, "energy_sent", p) ? 0 : 1,
				["canBeAddedToFriends"] = p != c.Me && !IsFriend(c.Me, p), ["warlordMonster"] = Warlord(Data(p)), ["accepted_invites"] = db.Where("invites", "from", p["account_id"]).Count(i => (int)i["accepted"] == 1)
			};
		}

		/// <summary> Energy one friend's gift holds (a server rule). </summary>
		const int EnergyGift = 5;

		JToken SendEnergy(Ctx c, JObject friend)
		{
			if (Today(c.Me, "energy_sent", friend))
				throw new GsError(50405, "energy already sent today");
			Mark(c.Me, "energy_sent", friend);
			var reward = db.Add("rewards", new JObject { ["account_id"] = friend["account_id"], ["type"] = "social", ["friend_name"] = c.Me["name"], ["date_appeared"] = Now,
				["reward"] = new JObject { ["Type"] = "ENERGY", ["quantity"] = EnergyGift } });
			reward["id"] = reward["id"].ToString();
			return new JObject { ["energy_link_id"] = (int)c.Me["id"], ["energy_reward_id"] = int.Parse((string)reward["id"]) };
		}

		JToken Say(Ctx c, string channel, JObject to)
		{
			var m = db.Add("chat", new JObject
			{
				["channel"] = channel, ["from_profile_id"] = c.Me["account_id"], ["nickname"] = c.S("nickname", (string)c.Me["name"]), ["message"] = c.S("message"),
				["publish_time"] = Now, ["to_profile_id"] = to?["account_id"], ["to_nickname"] = c.S("to_nickname", (string)to?["name"]), ["extra"] = ""
			});
			m["message_id"] = m["id"].ToString();
			return new JObject { ["message_id"] = m["message_id"] };
		}

		/// <summary> The last 50 messages of a channel as CommonMessage JSON, typed for the reader: oldest first, but newest
		/// first for the private and officer chats, which the client reverses (ChatWindow.RecievePrivatePosts). </summary>
		string Chat(Ctx c, string channel)
		{
			string me = (string)c.Me["account_id"];
			var rows = db.Where("chat", "channel", channel).Where(m => channel != "private" || (string)m["from_profile_id"] == me || (string)m["to_profile_id"] == me);
			var last = rows.Reverse().Take(50);
			return new JArray((channel == "private" || channel.StartsWith("officer") ? last : last.Reverse()).Select(m =>
			{
				var v = (JObject)m.DeepClone();
				v.Remove("id");
				v.Remove("channel");
				v["type"] = (string)m["from_profile_id"] == me ? "MY" : channel.StartsWith("officer") ? "OFFICER" : "OPPONENT";
				return v;
			})).ToString(Formatting.None);
		}
	}
}
