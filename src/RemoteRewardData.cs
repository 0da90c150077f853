/*
 * Models a reward record read from a server response, where most fields are filled only for
 * certain reward kinds, and offers deep copying, sort comparers and locally built test rewards.
 * Newtonsoft reads type and subtype from their enum member names. Tournament details come either
 * as a ready payload or as a JSON string in extra, which GetTournamentRewardPayload decodes into
 * payload on first use and keeps, so later calls return the stored object. SortFunction and
 * SortTournamentRewards have the Comparison signature for List.Sort.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Unibill.Impl;

using UnityEngine;

/**
 * Data containing info about reward - quantity, type and occurence date (made to extract info from 
 * server's response)
 * */
[Serializable]
public class RemoteRewardData {
    #region props

    public string id { get; set; }
    
    /// <summary>
    /// StringEnumConverter makes Newtonsoft read and write this enum by its member name rather than
    /// its number; subtype below is handled the same way.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public RemoteRewardType type { get; set; }

    [JsonConverter(typeof(StringEnumConverter))]
    public PVPRemoteRewardSubtype subtype { get; set; }
    
    public DateTime date_appeared { get; set; }

    public LevelReward reward { get; set; }

    // for daily reward to parse
    public int count_days { get; set; }

    // for attendance reward to parse using the remote personal date (current month)
    public int month { get; set; }

    // for tournaments
    public int seconds_left { get; set; }

    // for social rewards parsing (to store friend name)
    public string friend_name { get; set; }

    // for pvp_reward
    public string title { get; set; }

    public string message { get; set; }

    // for special subtypes, like tournament
    public TournamentRewardPayload payload { get; set; }
    
    // for defence reward
    public string extra { get; set; }

    // for top_ratings reward
    public int rating_position { get; set; }

    // for marking hidden modal from user (used to show new daily modal after. Actually only for daily reward)
    public int is_hidden { get; set; }
    #endregion
    
    /// <summary>
    /// id starts as not_inited so a freshly built record already has a non-null id for hashing and
    /// equality.
    /// </summary>
    public RemoteRewardData() {
        id = "not_inited";
    }
    
    public RemoteRewardData(LevelReward reward) {
        id = "not_inited";
        this.reward = reward;
    }

    /// <summary>
    /// reward and payload are copied through their own Clone methods so the copy can be changed on
    /// its own; strings and value fields are assigned directly. A null payload stays null in the
    /// copy.
    /// </summary>
    public RemoteRewardData Clone() {
        return new RemoteRewardData {
                id = id,
                type = type,
                subtype = subtype,
                date_appeared = date_appeared,
                reward = reward.Clone(),
                count_days = count_days,
                month = month,
                seconds_left = seconds_left,
                friend_name = friend_name,
                title = title,
                message = message,
                payload = payload != null ? payload.Clone() : null,
                extra = extra,
                rating_position = rating_position,
                is_hidden = is_hidden
        };
    }
    
    #region equality members

    public override bool Equals(object obj) {
        return this == obj as RemoteRewardData;
    }

    /// <summary>
    /// Mixes the four fields the == operator compares, each step with its own multiplier.
    /// </summary>
    public override int GetHashCode() {
        int hash = 13;
        hash = (hash * 7) + id.GetHashCode();
        hash = (hash * 11) + type.GetHashCode();
        hash = (hash * 13) + subtype.GetHashCode();
        hash = (hash * 17) + reward.GetHashCode();
        return hash;
    }

    #endregion

    public override string ToString() {
        string str = "type " + type + ", subtype " + subtype + ", reward: " + (reward != null ? reward.ToString() : "null") + ", friend name: " + friend_name;
        return str;
    }
    
    /// <summary>
    /// Called only for its side effect: it fills payload from extra when needed and discards the
    /// returned value.
    /// </summary>
    public void InitTournamentPayload() {
        GetTournamentRewardPayload();
    }

    public TournamentRewardPayload GetTournamentRewardPayload() {
        // The payload is built only when it is absent or has no tournament_dates and extra holds
        // text; otherwise the current payload, possibly null, is returned unchanged.
        if (payload == null || String.IsNullOrEmpty(payload.tournament_dates)) {
            if (!String.IsNullOrEmpty(extra)) {
                payload = new TournamentRewardPayload();
                // extra is decoded with MiniJSON into a dictionary; position_in_league,
                // new_league, old_league, tournament_day and tournament_dates are read without a
                // key check and the numeric ones are parsed with int.Parse.
                var dict = (Dictionary <string, object>) MiniJSON.jsonDecode(extra);
                string position_str = dict["position_in_league"].ToString();
                string new_league_str = dict["new_league"].ToString();
                string old_league_str = dict["old_league"].ToString();
                string tournament_day_str = dict["tournament_day"].ToString();
                string tournament_dates_str = dict["tournament_dates"].ToString();
                // is_extra is optional in extra and counts as 0 when the key is absent.
                string is_extra_str = "0";
                if (dict.ContainsKey("is_extra")) {
                    is_extra_str = dict["is_extra"].ToString();
                }
                payload.position_in_league = int.Parse(position_str);
                payload.new_league = int.Parse(new_league_str);
                payload.old_league = int.Parse(old_league_str);
                payload.tournament_day = int.Parse(tournament_day_str);
                payload.tournament_dates = tournament_dates_str;
                payload.is_extra = int.Parse(is_extra_str);
            }
        }
        return payload;
    }

    /// <summary>
    /// Orders by the subtype's integer value, highest first: subtypes with values 5 and 2 give -1,
    /// so the reward with 5 is placed before the one with 2.
    /// </summary>
    public static int SortFunction (RemoteRewardData rew_1, RemoteRewardData rew_2) {
        int subtype_1 = (int) rew_1.subtype;
        int subtype_2 = (int) rew_2.subtype;
        if (subtype_1 > subtype_2) {
            return -1;
        }
        if (subtype_1 < subtype_2) {
            return 1;
        }
        return 0;
    }
    
    /// <summary>
    /// Orders ascending by payload end date, then tournament day, then is_extra, so for the same
    /// date and day an is_extra of 0 sorts before a higher one. A null payload on either side
    /// reports the pair as equal.
    /// </summary>
    public static int SortTournamentRewards (RemoteRewardData rew_1, RemoteRewardData rew_2) {
        if (rew_1.payload == null || rew_2.payload == null) {
            return 0;
        }
        
        int local_order = rew_1.payload.date_end.CompareTo(rew_2.payload.date_end);
        if (local_order != 0) {
            return local_order;
        }
        
        local_order = rew_1.payload.tournament_day.CompareTo(rew_2.payload.tournament_day);
        if (local_order != 0) {
            return local_order;
        }
        return rew_1.payload.is_extra.CompareTo(rew_2.payload.is_extra);
    }
    
    /// <summary>
    /// Unity's integer Random.Range excludes its upper bound, so count_days falls between 1 and one
    /// less than the number of entries in dayRewards.
    /// </summary>
    public static RemoteRewardData FakeDailyReward() {
        return new RemoteRewardData {
            id = "123456",
            type = RemoteRewardType.daily,
            count_days = UnityEngine.Random.Range(1, DayRewardDataHelper.dayRewards.Count)
        };
    }
    
    public static RemoteRewardData FakeDefencePvPReward() {
        return new RemoteRewardData {
            id = "fake_def_rew",
            type = RemoteRewardType.pvp,
            subtype = PVPRemoteRewardSubtype.lose,
            reward = new LevelReward(LevelReward.RewardType.GOLD, 750)
        };
    }
    
    /// <summary>
    /// Sets tournament_dates directly, so when GetDatesString returns non-empty text
    /// GetTournamentRewardPayload returns this payload instead of decoding extra; is_extra keeps
    /// its default and id stays not_inited.
    /// </summary>
    public static RemoteRewardData GetFakeTournamentReward (TournamentData tournament, LevelReward lev_reward, int old_league, int new_league, int tournament_day, int place) {
        RemoteRewardData tour_reward = new RemoteRewardData();
        tour_reward.type = RemoteRewardType.custom;
        tour_reward.subtype = PVPRemoteRewardSubtype.tournament;
        tour_reward.reward = lev_reward;
        tour_reward.payload = new TournamentRewardPayload();
        tour_reward.payload.new_league = new_league;
        tour_reward.payload.old_league = old_league;
        tour_reward.payload.position_in_league = place;
        tour_reward.payload.tournament_dates = tournament.GetDatesString();
        tour_reward.payload.tournament_day = tournament_day;
        return tour_reward;
    }

    #region Static methods & props

    // static accessors
    private static RemoteRewardType[] type_arr = {
        RemoteRewardType.custom,
        RemoteRewardType.social,
        RemoteRewardType.daily,
        RemoteRewardType.pvp
    };
    /// <summary>
    /// Lists the four reward types in the order of type_arr; the list is public and static, so
    /// every caller shares and can change it.
    /// </summary>
    public static List<RemoteRewardType> AllRewardTypes = new List<RemoteRewardType>(type_arr);

    #region operator == & !=

    /// <summary>
    /// id, type and subtype must match by value, but reward must be the very same object: two
    /// records holding distinct but equal LevelReward instances compare unequal.
    /// </summary>
    public static bool operator == (RemoteRewardData obj_1, RemoteRewardData obj_2) {
        if (ReferenceEquals(obj_1, obj_2)) {
            return true;
        }
        if (((object)obj_1 == null) || ((object)obj_2 == null)) {
            return false;
        }
        bool equal = (obj_1.id == obj_2.id)
                     && (obj_1.type == obj_2.type)
                     && (obj_1.subtype == obj_2.subtype)
                     && ((object)obj_1.reward == (object)obj_2.reward);
        return equal;
    }

    public static bool operator != (RemoteRewardData obj_1, RemoteRewardData obj_2) {
        return !(obj_1 == obj_2);
    }

    #endregion

    #endregion
}
