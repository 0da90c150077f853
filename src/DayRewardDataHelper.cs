/*
 * Loads the daily login reward table into DailyRewardStaticData rows and serves them through the
 * static dayRewards list. If the constructor was told not to read, the rows are read on first
 * access. A helper must be constructed first, since access goes through the last constructed
 * instance.
 */
using System.Collections.Generic;

/// <summary>
/// The daily login rewards, one row per day.
/// </summary>
public class DayRewardDataHelper : XMLHandler
{
	static DayRewardDataHelper instance;
	List<DailyRewardStaticData> _dayRewards;

	public DayRewardDataHelper(bool read_xml)
	{
		_initPaths("XLS/Player/DayRewards.xlsx", "XML/DayRewards");
		instance = this;
		if (read_xml)
			ReadObjectsListFromXml();
	}

	public override void ReadObjectsListFromXml()
	{
		base.ReadObjectsListFromXml();
		// An empty atlas cell gives atlas 1. The day and reward_count cells must hold integers,
		// since int.Parse throws on empty or other text.
		_dayRewards = _readRows("day", "reward_type", "reward_count", "image", "atlas").ConvertAll(row => new DailyRewardStaticData
		{
			day = int.Parse(row.ItemArray[0].ToString()),
			reward = new LevelReward(int.Parse(row.ItemArray[2].ToString()), row.ItemArray[1].ToString()),
			image = row.ItemArray[3].ToString(),
			atlasNum = row.ItemArray[4].ToString() == string.Empty ? 1 : int.Parse(row.ItemArray[4].ToString())
		});
	}

	public static List<DailyRewardStaticData> dayRewards
	{
		get
		{
			if (instance._dayRewards == null)
				instance.ReadObjectsListFromXml();
			return instance._dayRewards;
		}
	}
}
