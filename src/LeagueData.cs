/*
 * Holds one league's reward table as strings and turns a finishing place into a LevelReward. The
 * table is filled either from a data row or by XmlSerializer through the element attributes. The
 * rt fields supply reward type strings and the rv fields the matching counts, in plain, _final and
 * comma-separated _extra variants. GetLevelRewardByPlace picks among these variants by place and
 * day.
 */
using System.Xml.Serialization;
using CodeStage.AntiCheat.ObscuredTypes;

[System.Serializable]
public class LeagueData 
{
	[XmlElement]
	public int id;
	[XmlElement]
	public string rt_before_top;
	[XmlElement]
	public string rv_before_top;
	[XmlElement]
	public string rt_top;
	[XmlElement]
	public string rv_top;
	[XmlElement]
	public string rt_before_top_final;
	[XmlElement]
	public string rv_before_top_final;
	[XmlElement]
	public string rt_top_final;
	[XmlElement]
	public string rv_top_final;
	[XmlElement]
	public string rt_extra;
	[XmlElement]
	public string rv_extra;
	[XmlElement]
	public string rt_extra_final;
	[XmlElement]
	public string rv_extra_final;



	public LeagueData() {}

    /// <summary>
    /// The column "value" supplies id; every other known column is copied into the field of the
    /// same name, and unknown columns are ignored.
    /// </summary>
    public LeagueData(MyDataRow row) 
    {
        for (int i = 0; i < row.ItemArray.Length; ++i) 
        {
            var columnName = row.Columns[i];
            var curAttr = (row.ItemArray[i] != null) ? row.ItemArray[i].ToString() : string.Empty;

            switch (columnName) 
            {
            case "value":
                this.id = int.Parse(curAttr);
                break;
            case "rt_before_top":
                rt_before_top = curAttr;
                break;
            case "rv_before_top":
                rv_before_top = curAttr;
                break;
            case "rt_top":
                rt_top = curAttr;
                break;
            case "rv_top":
                rv_top = curAttr;
                break;
            case "rt_before_top_final":
                rt_before_top_final = curAttr;
                break;
            case "rv_before_top_final":
                rv_before_top_final = curAttr;
                break;
            case "rt_top_final":
                rt_top_final = curAttr;
                break;
            case "rv_top_final":
                rv_top_final = curAttr;
                break;
            case "rt_extra":
                rt_extra = curAttr;
                break;
            case "rv_extra":
                rv_extra = curAttr;
                break;
            case "rt_extra_final":
                rt_extra_final = curAttr;
                break;
            case "rv_extra_final":
                rv_extra_final = curAttr;
                break;
            }
        }
    }

	/// <summary>
	/// Places below first_places_count use the top pair and the rest use the before_top pair.
	/// last_day switches both to their _final versions. The same extra lists serve both groups.
	/// </summary>
	public LevelReward GetLevelRewardByPlace(int place, bool last_day, int first_places_count)
	{
		LevelReward reward = null;
		string reward_type_string = string.Empty;
		string reward_count_string = string.Empty;

		// With first_places_count 3, places 0, 1 and 2 take the top rewards.
		bool is_first_places = place < first_places_count;
		if (is_first_places)
		{
			string[] str_rt_extra = null;
			string[] str_rv_extra = null;
			string rt = string.Empty;
			string rv = string.Empty;

			if (last_day)
			{
				str_rt_extra = this.rt_extra_final.Split(',');
				str_rv_extra = this.rv_extra_final.Split(',');
				rt = this.rt_top_final;
				rv = this.rv_top_final;
			}
			else
			{
				str_rt_extra = this.rt_extra.Split(',');
				str_rv_extra = this.rv_extra.Split(',');
				rt = this.rt_top;
				rv = this.rv_top;
			}

			//если остальных наград нет, то берем основные
			bool has_extra_reward = ((str_rt_extra.Length > place) && (str_rv_extra.Length > place));
			// An extra entry is used only if both lists have an item at index place and both items
			// are non-empty. With rt_extra "x,y" and rv_extra "10,20", place 1 gives y and 20,
			// while place 2 falls back to the pair above.
			has_extra_reward = has_extra_reward && (str_rt_extra[place].Length > 0) && (str_rv_extra[place].Length > 0); 
			if (has_extra_reward)
			{
				reward_type_string = str_rt_extra[place];
				reward_count_string = str_rv_extra[place];
			}
			else 
			{
				reward_type_string = rt;
				reward_count_string = rv;
			}


		}
		else 
		{
			string[] str_rt_extra = null;
			string[] str_rv_extra = null;
			string rt = string.Empty;
			string rv = string.Empty;

			if (last_day)
			{
				str_rt_extra = this.rt_extra_final.Split(',');
				str_rv_extra = this.rv_extra_final.Split(',');
				rt = this.rt_before_top_final;
				rv = this.rv_before_top_final;
			}
			else
			{
				str_rt_extra = this.rt_extra.Split(',');
				str_rv_extra = this.rv_extra.Split(',');
				rt = this.rt_before_top;
				rv = this.rv_before_top;
			}
			
			//если остальных наград нет, то берем основные
			bool has_extra_reward = ((str_rt_extra.Length > place) && (str_rv_extra.Length > place));
			// Applies the same index test as for the first places.
			has_extra_reward = has_extra_reward && (str_rt_extra[place].Length > 0) && (str_rv_extra[place].Length > 0); 
			if (has_extra_reward)
			{
				reward_type_string = str_rt_extra[place];
				reward_count_string = str_rv_extra[place];
			}
			else 
			{
				reward_type_string = rt;
				reward_count_string = rv;
			}
		}

		// A count that does not parse as an int is logged, and the method then returns null.
		int count = 0;
		bool success = int.TryParse(reward_count_string, out count);
		if (success == false)
		{
			UnityEngine.Debug.LogError("reward_type_string " + reward_type_string + ", league_id: " + this.id + ". reward_count_string is ont int!: " + reward_count_string);
		}
		else 
		{
			reward = new LevelReward(count, reward_type_string, false);
		}

		

		return reward;
	}
}
