/*
 * Keeps one static table of the player's rating values, with one entry for each rating type and
 * duration pair. InitAllRatings must run before any other static method, because every getter and
 * setter goes through GetRatingInfo, which reads AllRatingsInfo. An unknown pair logs an error. In
 * that case the getters return a default and the setters do nothing. Instances are created only
 * inside the class, one for each pair returned by
 * RatingTypeAndDuration.GetAllRatingTypesAndDurations.
 */
using System.Collections.Generic;
using UnityEngine;

public class RatingInfo
{
    private static Dictionary<RatingTypeAndDuration, RatingInfo> AllRatingsInfo;

    private JalviRo.RatingType rating_type;
    private JalviRo.RatingDurationType duration_type;

    private int player_rating;
    private int player_position;
    private int player_echelon;
    private int players_total;

    private RatingInfo() { }

    private RatingInfo(JalviRo.RatingType r_type, JalviRo.RatingDurationType d_type)
    {
        rating_type = r_type;
        duration_type = d_type;
    }

    public override string ToString()
    {
        return string.Format("RatingInfo. type: {0}, duration: {1}, player_rating: {2}, player_position: {3}, player_echelon: {4}, players_total: {5}", this.rating_type, this.duration_type, this.player_rating, this.player_position, this.player_echelon, this.players_total);
    }

    public static void InitAllRatings()
    {
        // Calling this again replaces the table, so every stored value goes back to its starting
        // state. Add throws if the pair list holds the same key twice.
        AllRatingsInfo = new Dictionary<RatingTypeAndDuration, RatingInfo>();

        List<RatingTypeAndDuration> types_values = RatingTypeAndDuration.GetAllRatingTypesAndDurations();
        foreach (RatingTypeAndDuration type_and_duration in types_values)
        {
            RatingInfo ratingInfo = new RatingInfo(type_and_duration.rating_type, type_and_duration.duration_type);
            // Position and rating start at -1, while echelon and total stay at 0. GetPlayerRating
            // therefore returns -1 for a pair that was never set, but 0 for a pair that does not
            // exist.
            ratingInfo.player_position = -1;
            ratingInfo.player_rating = -1;
            AllRatingsInfo.Add(type_and_duration, ratingInfo);
        }
    }
    private static RatingInfo GetRatingInfo(JalviRo.RatingType rating_type, JalviRo.RatingDurationType duration_type)
    {
        RatingInfo ratingInfo = null;
        // A new key object is built on each call, so a match depends on how RatingTypeAndDuration
        // compares keys rather than on object identity.
        RatingTypeAndDuration key = new RatingTypeAndDuration(rating_type, duration_type);
        bool found = AllRatingsInfo.TryGetValue(key, out ratingInfo);
        if (!found)
        {
            Debug.LogError("No such rating: " + key.ToString());
        }
        return ratingInfo;
    }

    /// <summary>
    /// Returns 0 when the pair is missing, but the stored value, -1 after InitAllRatings, when the
    /// pair exists and was never set.
    /// </summary>
    public static int GetPlayerRating(JalviRo.RatingType rating_type, JalviRo.RatingDurationType duration_type)
    {
        RatingInfo ratingInfo = GetRatingInfo(rating_type, duration_type);
        int value = 0;
        if (ratingInfo != null)
        {
            value = ratingInfo.player_rating;
        }
        return value;
    }
    /// <summary>
    /// Returns -1 both for a missing pair and for a pair whose position was never set.
    /// </summary>
    public static int GetPlayerPosition(JalviRo.RatingType rating_type, JalviRo.RatingDurationType duration_type)
    {
        int value = -1;
        RatingInfo ratingInfo = GetRatingInfo(rating_type, duration_type);
        if (ratingInfo != null)
        {
            value = ratingInfo.player_position;
        }
        return value;
    }

    public static int GetTotalPlayers(JalviRo.RatingType rating_type, JalviRo.RatingDurationType duration_type)
    {
        int value = 0;
        RatingInfo ratingInfo = GetRatingInfo(rating_type, duration_type);
        if (ratingInfo != null)
        {
            value = ratingInfo.players_total;
        }
        return value;
    }

    public static void SetEchelon(JalviRo.RatingType rating_type, JalviRo.RatingDurationType duration_type, int echelon)
    {
        RatingInfo ratingInfo = GetRatingInfo(rating_type, duration_type);
        if (ratingInfo != null)
        {
            ratingInfo.player_echelon = echelon;
        }
    }
    public static void SetPlayerRating(JalviRo.RatingType rating_type, JalviRo.RatingDurationType duration_type, int rating)
    {
        RatingInfo ratingInfo = GetRatingInfo(rating_type, duration_type);
        if (ratingInfo != null)
        {
            ratingInfo.player_rating = rating;
        }
    }
    /// <summary>
    /// Adds a delta to the current value rather than replacing it. Right after InitAllRatings the
    /// base is -1, so adding 10 yields 9.
    /// </summary>
    public static void AddPlayerRating(JalviRo.RatingType rating_type, JalviRo.RatingDurationType duration_type, int rating)
    {
        RatingInfo ratingInfo = GetRatingInfo(rating_type, duration_type);
        if (ratingInfo != null)
        {
            ratingInfo.player_rating += rating;
        }
    }
    public static void SetPlayerPosition(JalviRo.RatingType rating_type, JalviRo.RatingDurationType duration_type, int position)
    {
        RatingInfo ratingInfo = GetRatingInfo(rating_type, duration_type);
        if (ratingInfo != null)
        {
            ratingInfo.player_position = position;
        }
    }
    public static void SetTotalPlayers(JalviRo.RatingType rating_type, JalviRo.RatingDurationType duration_type, int players_total)
    {
        RatingInfo ratingInfo = GetRatingInfo(rating_type, duration_type);
        if (ratingInfo != null)
        {
            ratingInfo.players_total = players_total;
        }
    }
}
