using static PList.PListContainer;

public partial class JalviRo
{
	/// <summary> The player's tournament league, and the points earned for a tournament. </summary>
	public class Tournaments : GSService<Tournaments>
	{
		public event GetLeagueCallback OnGetLeague;

		public void GetLeague(int level)
		{
			Send("tournaments/get_league", (errDesc, result) =>
			{
				byte[] xmlData = UnpackField(ref errDesc, result, "league_b64_gzip_xml_data");
				if (OnGetLeague != null)
					OnGetLeague(errDesc, xmlData);
			}, "level", level.ToString());
		}

		public void SendPoints(TournamentType type, int points, int[] ids)
		{
			Send("tournaments/send_points", LogError, "tournament_type", type.ToString(), "points", points.ToString(), "ids", string.Join(",", ids));
		}
	}

	/// <summary> Likes given to other players. </summary>
	public class Likes : GSService<Likes>
	{
		public void SetLikeData(string accountId)
		{
			Send("likes/set_like", LogError, "account_id", accountId);
		}
	}
}
