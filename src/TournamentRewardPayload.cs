/*
 * Carries tournament reward data: the league change, the position in the league, the day and an
 * extra flag. tournament_dates holds two comma-separated dates. They are parsed together on the
 * first read of date_start or date_end and then cached.
 */
using System;

public class TournamentRewardPayload
{
	public int old_league{get;set;}
	public int new_league{get;set;}
	public int position_in_league{get;set;}
	public int tournament_day{get;set;}
	public string tournament_dates{get;set;}
	public int is_extra {get;set;}
    
    
    
    private DateTime _date_start = DateTime.MinValue;
    public DateTime date_start
    {
        get
        {
            if(!_tournamentDatesInited)
            {
                InitTournamentDates();
            }
            return _date_start;
        }
    }
    private DateTime _date_end = DateTime.MaxValue;
    public DateTime date_end
    {
        get
        {
            if( ! _tournamentDatesInited )
            {
                InitTournamentDates();
            }
            return _date_end;
        }
    }
    private bool _tournamentDatesInited = false;
    /// <summary>
    /// Needs at least two comma-separated parts; a null string or one with a single part throws
    /// here. Any parts after the second are ignored.
    /// </summary>
    private void InitTournamentDates()
    {
        string[] date_strings = tournament_dates.Split(',');
        _date_start = MyUtil.ParseDateFromString(date_strings[0]);
        _date_end = MyUtil.ParseDateFromString(date_strings[1]);
        _tournamentDatesInited = true;
    }

	/// <summary>
	/// Copies only the stored fields. The parsed dates and the init flag are not copied, so the
	/// clone parses tournament_dates again on its first date read.
	/// </summary>
	public TournamentRewardPayload Clone()
	{
		TournamentRewardPayload	temp = new TournamentRewardPayload();
		temp.old_league	= old_league;
		temp.new_league	= new_league;
		temp.position_in_league	= position_in_league;
		temp.tournament_dates	= tournament_dates;
		temp.tournament_day	= tournament_day;
		temp.is_extra	= is_extra;
		return temp;
	}
}
