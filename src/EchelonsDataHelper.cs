/*
 * Holds the rewards of the player rating echelons. Rows are read into GuildPlaceRewardsData and
 * sorted by place. A lookup keeps the rows of one rating type and duration, then lets
 * GuildEchelonsRewardsDataHelper.FindEchelon pick the row for the given total and position.
 */
using System.Collections.Generic;

/// <summary>
/// A rating echelon's reward.
/// </summary>
public class EchelonData
{
	public LevelReward reward;
}

/// <summary>
/// Rewards of the player rating echelons, per rating type and duration; rows as in
/// GuildEchelonsRewardsDataHelper.
/// </summary>
public class EchelonsDataHelper : XMLHandler
{
	static EchelonsDataHelper instance;
	List<GuildPlaceRewardsData> _echelons;

	public EchelonsDataHelper(bool read_xml)
	{
		_initPaths("XLS/Echelons.xlsx", "XML/Echelons");
		instance = this;
		if (read_xml)
			ReadObjectsListFromXml();
	}

	public override void ReadObjectsListFromXml()
	{
		base.ReadObjectsListFromXml();
		_echelons = _readRows("id", "place", "type", "duration_type", "reward_type", "reward_quantity").ConvertAll(row => new GuildPlaceRewardsData(row));
		// The sort puts the filtered list handed to FindEchelon in ascending place order.
		_echelons.Sort((x, y) => x.place.CompareTo(y.place));
	}

	public static EchelonData GetEchelonByPosition(JalviRo.RatingType type, JalviRo.RatingDurationType duration, int total, int position)
	{
		if (instance._echelons == null)
			instance.ReadObjectsListFromXml();
		GuildPlaceRewardsData echelon = GuildEchelonsRewardsDataHelper.FindEchelon(instance._echelons.FindAll(x => x.type == type && x.duration_type == duration), total, position);
		// Only the reward of the found row is passed on; when no row matches, the result is null
		// rather than an empty EchelonData.
		return echelon == null ? null : new EchelonData { reward = echelon.reward };
	}
}
