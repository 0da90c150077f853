using System;

/// <summary>
/// One row of a rating table as the server sends it (ratings/get_ratings "players"). The position
/// is zero-based; the int flags read as true only when exactly 1.
/// </summary>
[Serializable]
public class EnvRatingPlayer
{
	public string accountId;
	public string playerName;
	public string playerCountry;
	public int position;
	public int level;
	public int rating;
	public int canAttack;
	public int isFriend;

	public bool CanAttack { get { return canAttack == 1; } }

	public bool Is_Friend { get { return isFriend == 1; } }

	public string GetSpriteByCountry()
	{
		return AtlasHandler.GetSpriteByCountry(playerCountry);
	}

	/// <summary>
	/// The icon of a rating type ("rating_pvp").
	/// </summary>
	public static string GetSpriteNameByType(JalviRo.RatingType type)
	{
		return "rating_" + type.ToString().ToLowerInvariant();
	}
}
