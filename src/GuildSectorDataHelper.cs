/*
 * Reads the GuildSectors config into GuildSectorData rows and finds the row for a map level,
 * reading the config lazily if the constructor did not.
 */
using System.Collections.Generic;

/// <summary>
/// Entry cost and completion rewards of the guild sector's levels, one row per level.
/// </summary>
public class GuildSectorDataHelper : XMLHandler
{
	static GuildSectorDataHelper instance;
	List<GuildSectorData> _levels;

	public GuildSectorDataHelper(bool read_xml)
	{
		_initPaths("XLS/GuildSectors.xlsx", "XML/GuildSectors");
		instance = this;
		if (read_xml)
			ReadObjectsListFromXml();
	}

	public override void ReadObjectsListFromXml()
	{
		base.ReadObjectsListFromXml();
		_levels = _readRows("level", "statue_type", "quantity", "reward_show", "completed_times", "completed_reward_type", "completed_reward_count", "cover_elit", "cover_evo", "resourses", "items", "experience")
			.ConvertAll(row => new GuildSectorData(row));
	}

	/// <summary>
	/// Returns null when no row's level equals the given level.
	/// </summary>
	public static GuildSectorData getGuildLevelData(MapLevelDataObscured level)
	{
		if (instance._levels == null)
			instance.ReadObjectsListFromXml();
		// The comparison goes through the given level's Equals with each row's level.
		return instance._levels.Find(x => level.Equals(x.level));
	}
}
