/*
 * Records a level by its short id together with a count. The matching map level is built from that
 * id with the "GuildSector" tag on first request and then cached, so later changes to level_id are
 * not picked up. The constructor that takes a map level always starts the count at 1.
 */
using UnityEngine;

[System.Serializable]
public class GuildLevelInfo
{
	public string level_id;
	public int count;
	public System.DateTime completed_time;

	private MapLevelDataObscured _map_level;

	public GuildLevelInfo() { }
	
	public GuildLevelInfo(MapLevelDataObscured map_level) 
	{
		level_id = map_level.ToShortString();
		count = 1;
	}

	public GuildLevelInfo(string _level_id, int _count) 
	{
		level_id = _level_id;
		count = _count;
	}
 
	public MapLevelDataObscured GetMapLevel()
	{
		if (_map_level == null)
		{
			_map_level = new MapLevelDataObscured(level_id, "GuildSector");
		}

		return _map_level;
	}
}
