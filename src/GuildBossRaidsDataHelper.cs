using System.Collections.Generic;

/// <summary>
/// A guild boss raid as read from the GuildBossRaids config.
/// </summary>
public class GuildBossRaidsData : GuildBossRaidDataStatic
{
	public GuildBossRaidsData(MyDataRow row) : base(row) { }
}

/// <summary>
/// The guild boss raids, one row each.
/// </summary>
public class GuildBossRaidsDataHelper : XMLHandler
{
	static GuildBossRaidsDataHelper instance;
	List<GuildBossRaidDataStatic> _raids;

	public GuildBossRaidsDataHelper(bool read_xml)
	{
		_initPaths("XLS/GuildBossRaids.xlsx", "XML/GuildBossRaids");
		instance = this;
		if (read_xml)
			ReadObjectsListFromXml();
	}

	public override void ReadObjectsListFromXml()
	{
		base.ReadObjectsListFromXml();
		_raids = _readRows("id", "level", "boss_monster_id", "guild_level", "influence_cost", "fight_time", "fight_interval", "boss_lock_delay",
			"completed_reward_types", "completed_reward_values", "contribution_values", "contribution_places")
			.ConvertAll<GuildBossRaidDataStatic>(row => new GuildBossRaidsData(row));
	}

	static List<GuildBossRaidDataStatic> Raids
	{
		get
		{
			if (instance._raids == null)
				instance.ReadObjectsListFromXml();
			return instance._raids;
		}
	}

	public static GuildBossRaidsData GetAllBossRaidById(int id)
	{
		return (GuildBossRaidsData)Raids.Find(x => x.id == id);
	}

	/// <summary>
	/// The raids the guild's boss raid building shows now.
	/// </summary>
	public static List<GuildBossRaidDataStatic> GetAllVisibleBossRaids()
	{
		return Raids.FindAll(x => x.ShouldShow());
	}
}
