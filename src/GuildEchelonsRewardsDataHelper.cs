using System.Collections.Generic;

/// <summary>
/// Rewards of the guild rating echelons. A row's place is the share (in percent) of all guilds its
/// echelon reaches down to, so place 10 covers the top 10% after the echelons above it.
/// </summary>
public class GuildEchelonsRewardsDataHelper : XMLHandler
{
	static GuildEchelonsRewardsDataHelper instance;
	List<GuildPlaceRewardsData> _echelons;

	public GuildEchelonsRewardsDataHelper(bool read_xml)
	{
		_initPaths("XLS/GuildEchelonsRewards.xlsx", "XML/GuildEchelonsRewards");
		instance = this;
		if (read_xml)
			ReadObjectsListFromXml();
	}

	public override void ReadObjectsListFromXml()
	{
		base.ReadObjectsListFromXml();
		_echelons = ReadEchelons();
	}

	/// <summary>
	/// This config's echelon rows in ascending place.
	/// </summary>
	List<GuildPlaceRewardsData> ReadEchelons()
	{
		List<GuildPlaceRewardsData> list = _readRows("id", "place", "type", "duration_type", "reward_type", "reward_quantity").ConvertAll(row => new GuildPlaceRewardsData(row));
		list.Sort((x, y) => x.place.CompareTo(y.place));
		return list;
	}

	/// <summary>
	/// The first echelon (in ascending place) that the zero-based position falls in, or null.
	/// </summary>
	public static GuildPlaceRewardsData FindEchelon(List<GuildPlaceRewardsData> echelons, int total, int position)
	{
		return echelons.Find(x => position < System.Math.Ceiling(total * x.place / 100.0));
	}

	public static GuildPlaceRewardsData GetRewardForEchelonByPosition(int total, int position)
	{
		if (instance._echelons == null)
			instance.ReadObjectsListFromXml();
		return FindEchelon(instance._echelons, total, position);
	}
}
