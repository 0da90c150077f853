// Stand-in for the game's server: the table of gs_api handlers. Each answers from the store and the
// request with the fields the client's reader takes; purchases and payments are never paid.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		/// <summary> Guild ranks by the numbers the client sends (PlayerGuildRank). </summary>
		static readonly string[] Ranks = { "None", "MEMBER", "TREASURER", "SERGEANT", "OFFICER", "GM" };
		/// <summary> A server rule the client does not send: levels per league. </summary>
		const int LeagueLevels = 10;
		/// <summary> validate_action types that spend real money: refused without a paid receipt. </summary>
		static readonly string[] PaidActions = { "BuyBankItem", "Bundles" };

		Dictionary<string, Func<Ctx, JToken>> Handlers()
		{
			var h = new Dictionary<string, Func<Ctx, JToken>>
			{
				// configs and profile
				["configs/ping"] = c => new JObject { ["app_version"] = c.UserAgent.Split('/')[0], ["current"] = 1 },
				["configs/check_updates"] = c => new JObject(),
				["static_content/check_updates_no_diff"] = c => new JObject(),
				["profile/load"] = Load,
				["profile/commit"] = Commit,
				["profile/check_migrate"] = Migrate,
				["profile/request_reset"] = c => { c.Me.Remove("data"); c.Me["revision"] = 0; return null; },
				["profile/clone"] = c => null,
				["profile/cst"] = c => new JObject { ["steamid"] = "" },
				["profile/update_facebook_account"] = c => { c.Me["fb_id"] = c.S("fb_id"); return null; },
				["profile/get_achievements"] = c =>
				{
					// as the client's UserAchiev, with the player's invite code (PlayerInfoWindow invites by it)
					var p = ProfileOf(c.S("account_id")) ?? c.Me;
					var a = Data(p)["achievements"] as JObject ?? new JObject();
					a["UserSocialId"] = SocialId(p);
					return new JObject { ["achievements"] = Pack(new JObject { ["achievements"] = a }) };
				},
				["profile/profiles_preview"] = c => new JObject(),
				["profile/get_parent"] = c => Pack(new JArray()),
				["profile/merge_profiles"] = c => c.S("parent"),
				["profile/get_accs_outside_stat"] = c => null,
				// spending checks and payments: in-game spending passes, money is never taken as paid
				["validate_action/"] = c =>
				{
					string action = c.Action.Substring(c.Action.LastIndexOf('/') + 1);
					if (PaidActions.Contains(action))
						throw new GsError(1400, action + ": no paid receipt");
					return new JObject { ["action"] = action, ["valid"] = 1 };
				},
				["inapppurchases/check_receipt_android"] = c => throw new GsError(5700, "payment is not valid"),
				["inapppurchases/check_receipt_apple"] = c => throw new GsError(5400, "payment is not valid"),
				["inapppurchases/purchases_history"] = c => new JArray(),
				["inapppurchases/all_purchases_list"] = c => new JArray(),
				["payments/steam_buy"] = c => throw new GsError(900084, "payment is not valid"),
				["payments/steam_finalize"] = c => throw new GsError(900085, "payment is not valid"),
				["payments/get_xsolla_token"] = c => throw new GsError(900082, "payment is not valid"),
				["payments/rbk_buy"] = c => throw new GsError(900083, "payment is not valid"),
				["payments/sync_kong_transaction"] = c => throw new GsError(90001, "payment is not valid"),
				["tickets/create"] = c => throw new GsError(90002, "payment is not valid"),
				["tickets/upgrade"] = c => throw new GsError(90002, "payment is not valid"),
				["tickets/create_ios"] = c => throw new GsError(90002, "payment is not valid"),
				["tickets/upgrade_ios"] = c => throw new GsError(90002, "payment is not valid"),
				["tickets/get_tickets"] = c => new JObject { ["tickets_b64_gzip_xml_data"] = Pack(new JArray()) },
				["payments/rbk_statistics_set"] = c => null,
				["payments/get_android_ios_buy_items"] = NothingBought,
				["payments/get_fb_buy_items"] = NothingBought,
				["payments/get_rbk_buy_items"] = NothingBought,
				["payments/list_all_xsolla_payments_by_user"] = NothingBought,
				["payments/steam_get_buy_items"] = NothingBought,
				// remote rewards, redeem codes, likes
				["rewards/get_rewards"] = c => List("rewards_b64_gzip_xml_data", Daily(c).Where(r => (c.S("reward_types") ?? "").Split(',').Contains((string)r["type"])).Take(c.I("limit", 100)).Select(View), "count"),
				["rewards/get_paid_rewards"] = c => List("rewards", Enumerable.Empty<JObject>(), "count"),
				["rewards/accept_rewards"] = c =>
				{
					var ids = (c.S("reward_ids") ?? "").Split(',');
					var taken = Rewards(c).Where(r => ids.Contains((string)r["id"])).ToList();
					taken.ForEach(r => r["accepted"] = 1);
					// contribution is kept with the profile (the game loads it from there): a taken one is added to it
					taken.Where(r => (string)r["reward"]?["Type"] == "CONTRIBUTION").ToList().ForEach(r => c.Me["contribution"] = (int)c.Me["contribution"] + (int)r["reward"]["quantity"]);
					return new JObject { ["rewards_b64_gzip_xml_data"] = Pack(new JArray(taken.Select(View))) };
				},
				["rewards/check_unique_redeem"] = c =>
				{
					// a unique code is granted once, to whoever sends it first
					if (db.Where("redeems", "code", c.S("code")).Any())
						throw new GsError(90004, "code already used");
					db.Add("redeems", new JObject { ["code"] = c.S("code"), ["account_id"] = c.Me["account_id"] });
					return null;
				},
				["rewards/check_email"] = c => (c.S("email") ?? "").Contains("@") ? null : throw new GsError(96429, "incorrect email"),
				["likes/set_like"] = c =>
				{
					var p = Need(ProfileOf(c.S("account_id")), 7001);
					if (Liked(c.Me, p))
						throw new GsError(500, "already liked");
					((JArray)(p["likers"] ?? (p["likers"] = new JArray()))).Add(c.Me["account_id"]);
					p["likes"] = ((JArray)p["likers"]).Count;
					return null;
				},
				// ratings
				["ratings/get_ratings"] = Ratings,
				["ratings/apply_pve_rating"] = c =>
				{
					var r = (JObject)(c.Me["pve"] ?? (c.Me["pve"] = new JObject()));
					r[c.S("sector_id") + "_" + c.S("location_id") + "_" + c.S("level_id") + "_" + c.S("difficulty")] = c.I("rating");
					c.Me["pve_rating"] = r.Properties().Sum(p => (int)p.Value);
					return null;
				},
			};
			AddPvp(h);
			AddTournaments(h);
			AddSocial(h);
			AddGuilds(h);
			return h;
		}

		/// <summary> The items a player has paid for: none, since no payment is ever taken as paid. </summary>
		static JToken NothingBought(Ctx c) { return new JObject { ["items"] = "" }; }

		// ---------- profile ----------

		JToken Load(Ctx c)
		{
			if (c.Me["data"] == null)
				throw new GsError(704, "profile not found");
			bool json = (string)c.Me["data_format"] == "json";
			JToken data = c.Me["data"];
			if (json)
				data = JToken.Parse((string)data);
			return new JObject
			{
				["data_format"] = c.Me["data_format"], ["revision"] = c.Me["revision"], ["new_revision"] = c.Me["new_revision"], ["version"] = c.Me["revision"],
				["king_midas"] = 0, ["paying"] = c.Me["paying"] ?? 0, ["gems"] = (int)((double?)Data(c.Me).SelectToken("attributes.gems") ?? 0),
				["contribution"] = c.Me["contribution"], ["friends"] = new JArray(Friends(c.Me).Select(p => p["account_id"])),
				["invites"] = new JArray(Friends(c.Me).Select(p => InviteBetween(c.Me, p))), ["data"] = data
			};
		}

		/// <summary> Keeps the data (a partial commit replaces only the fields it names) and counts the revisions. </summary>
		JToken Commit(Ctx c)
		{
			string format = c.S("data_format", "json"), data = c.S("data");
			if (string.IsNullOrEmpty(data))
				throw new GsError(104, "no data");
			if (format == "json" && c.Has("partial") && c.Me["data"] != null)
			{
				JObject whole = JObject.Parse((string)c.Me["data"]), part = JObject.Parse(data);
				foreach (var field in c.S("partial").Split(','))
					whole[field] = part[field];
				data = whole.ToString(Formatting.None);
			}
			if (format == "json")
				JObject.Parse(data);
			c.Me["data"] = data;
			c.Me["data_format"] = format;
			c.Me["revision"] = Math.Max(c.I("revision"), (int)c.Me["revision"] + 1);
			c.Me["new_revision"] = (int)c.Me["new_revision"] + 1;
			c.Me["paying"] = c.I("paying");
			c.Me["updated"] = Now;
			var a = Data(c.Me)["attributes"] as JObject;
			if (a != null)
			{
				c.Me["name"] = a["user_id"] ?? c.Me["name"];
				c.Me["country"] = a["user_country"] ?? c.Me["country"];
				c.Me["level"] = (int)((double?)a["level"] ?? 1);
			}
			return new JObject { ["revision"] = c.Me["revision"], ["new_revision"] = c.Me["new_revision"] };
		}

		JToken Migrate(Ctx c)
		{
			var from = Need(ProfileOf(c.S("old_account_id")), 704);
			if (c.Me["data"] != null && c.S("force_rewrite") != "1")
				throw new GsError(701, "this account already has a profile");
			foreach (var key in new[] { "data", "data_format", "revision", "name", "country", "level" })
				c.Me[key] = from[key];
			return null;
		}

		/// <summary> The profile's committed JSON data, or an empty object. </summary>
		static JObject Data(JObject p)
		{
			return p != null && (string)p["data_format"] == "json" && p["data"] != null ? JObject.Parse((string)p["data"]) : new JObject();
		}

		JObject ProfileOf(string account) { return db.Where("profiles", "account_id", account).FirstOrDefault(); }

		static T Need<T>(T row, int code) where T : class
		{
			if (row == null)
				throw new GsError(code, "not found");
			return row;
		}

		/// <summary> Whether a player has liked another one (once each). </summary>
		static bool Liked(JObject me, JObject p) { return p["likers"] is JArray l && l.Any(id => (string)id == (string)me["account_id"]); }

		/// <summary> A count and a packed list under the given names. </summary>
		static JObject List(string field, IEnumerable<JToken> rows, string countField = "total", string wrap = null)
		{
			var arr = new JArray(rows);
			return new JObject { [countField] = arr.Count, [field] = Pack(wrap == null ? (JToken)arr : new JObject { [wrap] = arr }) };
		}

		IEnumerable<JObject> Rewards(Ctx c)
		{
			return db.Where("rewards", "account_id", c.Me["account_id"]).Where(r => r["accepted"] == null && ((string)r["type"] != "daily" || (string)r["day"] == Today()));
		}

		static string Today() { return UtcNow.ToString("yyyy-MM-dd"); }

		/// <summary>
		/// The rewards after today's daily one is made (one per server day): count_days goes on from yesterday's
		/// taken one around the days of the configs' daily rewards, else starts at 1.
		/// </summary>
		IEnumerable<JObject> Daily(Ctx c)
		{
			var mine = db.Where("rewards", "account_id", c.Me["account_id"]).Where(r => (string)r["type"] == "daily").ToList();
			if (DayRewards.Count > 0 && !mine.Any(r => (string)r["day"] == Today()))
			{
				var last = mine.LastOrDefault(r => r["accepted"] != null && (string)r["day"] == UtcNow.AddDays(-1).ToString("yyyy-MM-dd"));
				int day = last == null ? 1 : (int)last["count_days"] % DayRewards.Count + 1;
				var r = db.Add("rewards", new JObject
				{
					["account_id"] = c.Me["account_id"], ["type"] = "daily", ["day"] = Today(), ["count_days"] = day, ["date_appeared"] = Now,
					["reward"] = DayRewards.First(d => (int)d["day"] == day)["reward"]
				});
				r["id"] = r["id"].ToString();
			}
			return Rewards(c);
		}

		/// <summary> The daily rewards of the configs the game is served (XML/DayRewards: day, reward_type, reward_count). </summary>
		static readonly List<JObject> DayRewards = ConfigRows("DayRewards").Select(row => new JObject
		{
			["day"] = (int)row["day"],
			["reward"] = new JObject { ["Type"] = ((string)row["reward_type"]).ToUpperInvariant(), ["quantity"] = (int)row["reward_count"] }
		}).ToList();

		/// <summary> A row without the server's own keys. </summary>
		static JObject View(JObject r)
		{
			var v = (JObject)r.DeepClone();
			v.Remove("account_id");
			v.Remove("accepted");
			return v;
		}

		JToken Ratings(Ctx c)
		{
			var result = new JObject();
			foreach (string key in (c.S("type") ?? "").Split(',').Where(k => k != ""))
			{
				string field = key.StartsWith("pve") ? "pve_rating" : key.StartsWith("tournament") ? "tournament.points" : "rating";
				var players = db["profiles"].Where(p => p["data"] != null).OrderByDescending(p => (int?)p.SelectToken(field) ?? 0).Select((p, i) => new JObject
				{
					["accountId"] = p["account_id"], ["playerName"] = p["name"], ["playerCountry"] = p["country"], ["position"] = i,
					["level"] = p["level"], ["rating"] = p.SelectToken(field) ?? 0, ["canAttack"] = p == c.Me ? 0 : 1, ["isFriend"] = IsFriend(c.Me, p) ? 1 : 0
				}).ToList();
				result[key] = List("players", players, "count", "players");
			}
			return result;
		}
	}
}
