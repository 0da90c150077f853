/*
 * Caches rating tables per rating type and duration in CachedPlayerRatings. CacheAllRatings
 * requests every type at once and GetRating a single one. Both replies go through
 * OnGetRatingRecieved, which parses each table, and CachePlayersRatingList sorts it, fixes up the
 * current player's position and records that player's own rating and position. The flags raised
 * there are consumed by CheckForRatingsRecieved, which passes them to the rating, map and match
 * log windows. The all-cached signal is raised at most once, and only by a reply that contains
 * every type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static JalviRo;
using static Common;
using UnityEngine;

public partial class JalviRo
{
    /// <summary>
    /// Polled entry point; each flag is cleared whether or not a waiting window takes the result.
    /// </summary>
    public static void CheckForRatingsRecieved()
    {
        if (HasPlayerRatingsRecieved)
        {
            HasPlayerRatingsRecieved = false;
            if (MatchLogWindow.WaitingForPlayerRatingToRecieve) { MatchLogWindow.RecievePlayerRating(); }
        }

        if (HasRatingsListRecieved)
        {
            HasRatingsListRecieved = false;
            if (RatingWindow.WaitingForRatingsListToRecieve) { WindowScriptCore<RatingWindow>.instance.RecieveRaitingList(); }
        }

        if (RecievedForRatingsListCached)
        {
            RecievedForRatingsListCached = false;
            WindowScriptCore<MapWindow>.instance.RecieveRatingsListsCached();
            WindowScriptCore<MatchLogWindow>.instance.RecieveRatingsListsCached();
        }
    }

    /// <summary>
    /// Entries are edited in place, so later reads of the cache see canAttack 0; the inner loop
    /// stops at the first match, marking one entry per cached rating.
    /// </summary>
    static void SetPlayerAttacked(string account_id)
    {
        //для каждого рейтинга
        foreach (List<EnvRatingPlayer> cachedList in CachedPlayerRatings.Values)
        {
            //ищем в нём игрока
            foreach (EnvRatingPlayer player in cachedList)
            {
                //если игрок найден, делаем его недоступным для нападения
                if (player.accountId == account_id)
                {
                    player.canAttack = 0;
                    break;
                }
            }
        }
    }

    // PLAYER RATING ////////
    public static void CacheAllRatings()
    {
        GetAllPlayerRatings();
    }

    static void GetAllPlayerRatings()
    {
        // A new empty dictionary replaces the old cache before the request, so HasCachedRatingList
        // returns false for every type until replies arrive.
        CachedPlayerRatings = new Dictionary<RatingTypeAndDuration, List<EnvRatingPlayer>>();
        List<RatingTypeAndDuration> ratingsToCache = RatingTypeAndDuration.GetAllRatingTypesAndDurations();
        JalviRo.Ratings.Instance.OnGetRating += OnGetRatingRecieved;
        JalviRo.Ratings.Instance.GetRatingTable(ratingsToCache);
    }

    static void CachePlayersRatingList(RatingType rating_type, RatingDurationType duration_type, EnvRatingPlayer[] cur_recieved_ratings, int players_total)
    {
        RatingTypeAndDuration type_duration = new RatingTypeAndDuration(rating_type, duration_type);
        List<EnvRatingPlayer> curRatingsAsList = new List<EnvRatingPlayer>(cur_recieved_ratings);

        // find mine and modify
        int my_rating = 0;
        // Stays -1 when the player is absent from the list, and that value is passed on to
        // RatingInfo and ApplyRatingAchievment.
        int my_position = -1;

        // Highest rating first; equal ratings are ordered by ascending server position, which puts
        // an entry with position -1 ahead of its ties.
        curRatingsAsList.Sort(delegate (EnvRatingPlayer x, EnvRatingPlayer y)
        {
            int ratingDif = x.rating.CompareTo(y.rating);
            if (ratingDif != 0) return -ratingDif;
            return x.position.CompareTo(y.position);
        });

        bool foundMe = false;
        int prevPos = -1;
        for (int i = 0; i < curRatingsAsList.Count; i++)
        {
            EnvRatingPlayer rPlayer = curRatingsAsList[i];

            if (i > 0)
            {
                prevPos = curRatingsAsList[i - 1].position;
            }

            // A -1 position on the current player's entry is replaced by players_total - 1, the
            // last place.
            if (rPlayer.accountId == GetAccountId())
            {
                if (rPlayer.position == -1)
                {
                    rPlayer.position = players_total - 1; // ВМЕСТО -1 ИДЕТ total_players - 1
                    foundMe = true;
                }

                my_rating = rPlayer.rating;
                my_position = rPlayer.position;
            }

            // Once the player has been moved, each later entry whose position equals the previous
            // entry's is pushed down by one. Example with players_total 100: A rating 30 position
            // 10, me rating 20 position -1, B rating 10 position 99; sorted A, me, B; me becomes
            // 99, then B matches the previous 99 and becomes 100.
            if (foundMe && rPlayer.position == prevPos)
            {
                rPlayer.position++;
            }
        }

        // Replaces any earlier list for the same type and duration.
        if (CachedPlayerRatings.ContainsKey(type_duration))
        {
            CachedPlayerRatings[type_duration] = curRatingsAsList;
        }
        else
        {
            CachedPlayerRatings.Add(type_duration, curRatingsAsList);
        }

        RatingInfo.SetPlayerRating(rating_type, duration_type, my_rating);
        RatingInfo.SetPlayerPosition(rating_type, duration_type, my_position);

        UserDataStorage.ApplyRatingAchievment(type_duration,my_position);

        HasRatingsListRecieved = true;
    }

    // rating list
    public static bool HasCachedRatingList(RatingType rating_type, RatingDurationType duration_type)
    {
        bool result = false;
        List<EnvRatingPlayer> cachedList = null;

        RatingTypeAndDuration type_duration = new RatingTypeAndDuration(rating_type, duration_type);

        // A missing key and a null or empty list both give false.
        bool success = CachedPlayerRatings.TryGetValue(type_duration, out cachedList);
        if (!success)
        {
            result = false; //no such rating type
        }
        else
        {
            result = (cachedList != null && cachedList.Count > 0);
        }

        return result;
    }

    public static List<EnvRatingPlayer> GetCachedRatingsList(RatingType rating_type, RatingDurationType duration_type)
    {
        List<EnvRatingPlayer> cached = null;
        RatingTypeAndDuration type_duration = new RatingTypeAndDuration(rating_type, duration_type);
        bool success = CachedPlayerRatings.TryGetValue(type_duration, out cached);
        if (!success)
        {
            Debug.LogError("No Such Rating in CachedPlayerRatings: "
                + rating_type + ", " + duration_type);
        }

        // Callers get a copy, so changes to the returned list do not reach the cache.
        List<EnvRatingPlayer> copy = MyUtil.CopyList(cached);
        return copy;
    }

    //GET RATING
    public static void GetRating(RatingType rating_type, RatingDurationType duration_type)
    {
        JalviRo.Ratings.Instance.OnGetRating += OnGetRatingRecieved;
        var ratingsToGet = new List<RatingTypeAndDuration> {
            new RatingTypeAndDuration(rating_type, duration_type)
        };
        JalviRo.Ratings.Instance.GetRatingTable(ratingsToGet);
    }

    private static void OnGetRatingRecieved(JalviRo.GSErrorDescription operationResult,
        Dictionary<RatingTypeAndDuration, byte[]> players_dict,
        Dictionary<RatingTypeAndDuration, int> players_count_dict)
    {
        JalviRo.Ratings.Instance.OnGetRating -= OnGetRatingRecieved;
        bool stop = CheckForErrorRecieved(operationResult, "OnGetRatingRecieved", dont_add_to_queue: true);
        if (stop) return;


        foreach (var curGetRating in players_dict)
        {
            RatingTypeAndDuration curType = curGetRating.Key;
            int players_total = -1;
            byte[] ratingData = curGetRating.Value;

            EnvRatingPlayer[] ratingPlayer = null;
            
            // When the type has no count, TryGetValue leaves players_total at 0, so an own
            // position of -1 also stays -1 after the fix-up in CachePlayersRatingList.
            players_count_dict.TryGetValue(curType, out players_total);
            
            //можем вернуть пустой рейтинг - при запросе рейтинга по локации
            if (ratingData != null && ratingData.Length > 0)
            {
                ratingPlayer = MyUtil.BytesToObject<EnvRatingPlayer[]>(ratingData, true, false, "players");
            }
            else
            {
                ratingPlayer = new EnvRatingPlayer[0];
            }

            RatingInfo.SetTotalPlayers(curType.rating_type, curType.duration_type, players_total);

            CachePlayersRatingList(curType.rating_type, curType.duration_type, ratingPlayer, players_total);
        }

        // check if need cached
        if (!RatingsListsCachedAndReady) //чтобы проверка была один раз
        {
            // recieved_types holds only the types of this one reply, so a single-type GetRating
            // reply does not complete the set unless the full list has one type.
            bool all_cached = true;

            List<RatingTypeAndDuration> all_types = RatingTypeAndDuration.GetAllRatingTypesAndDurations();
            List<RatingTypeAndDuration> recieved_types = new List<RatingTypeAndDuration>(players_dict.Keys);

            // check if we recieved all types (all dicts)
            foreach (RatingTypeAndDuration curType in all_types)
            {
                if (!recieved_types.Contains(curType))
                {
                    all_cached = false;
                    break;
                }
            }

            if (all_cached)
            {
                // Set together: RatingsListsCachedAndReady stops this check from running again,
                // while RecievedForRatingsListCached is the one-off signal cleared by
                // CheckForRatingsRecieved.
                RecievedForRatingsListCached = true;
                RatingsListsCachedAndReady = true;
            }
        }
    }

    //PVE RATING
    public static void ApplyPvERating(MapLevelDataObscured map_level, int pve_rating_for_level)
    {
        Debug.Log("ApplyPvERating " + map_level.ToString() + ", pve_rating_for_level " + pve_rating_for_level);
        JalviRo.Ratings.Instance.OnApplyPvERating += OnApplyPvERating;
        // The sector, location and level ids are sent as ints, along with the sector type, level
        // type, difficulty string and rating value.
        JalviRo.Ratings.Instance.ApplyPvERating((int)map_level.sector_id, (int)map_level.location_id, (int)map_level.level_id, map_level.sector_type,
            map_level.type, map_level.GetHardTypeString(), pve_rating_for_level);
    }

    private static void OnApplyPvERating(JalviRo.GSErrorDescription operationResult)
    {
        JalviRo.Ratings.Instance.OnApplyPvERating -= OnApplyPvERating;
        bool stop = CheckForErrorRecieved(operationResult, "OnApplyPvERating", dont_add_to_queue: true);
        if (stop) return;

        Debug.Log("OnApplyPvERating ErrorCode: " + operationResult.ErrorCode + ", Message: " + operationResult.Message);
    }
}
