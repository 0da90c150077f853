/*
 * Plain holder that pairs a rating key with a date. It can also carry the player's position and
 * the total player count; the two-argument constructor leaves both of those at 0.
 */
using System;


public class RatingTypeAndDatePair
{
    public RatingTypeAndDatePair() { }
    public RatingTypeAndDatePair(RatingTypeAndDuration _type_duration, DateTime _date) { this.type_duration = _type_duration; this.date = _date; }

    public RatingTypeAndDatePair(RatingTypeAndDuration _type_duration, DateTime _date, int _player_position, int _total_players)
    {
        this.type_duration = _type_duration;
        this.date = _date;
        this.player_position = _player_position;
        this.total_players = _total_players;
    }
    public RatingTypeAndDuration type_duration { get; set; }

    public DateTime date { get; set; }

    /// <summary>
    /// Unlike the two properties above, these are public fields.
    /// </summary>
    public int player_position;

    public int total_players;
}
