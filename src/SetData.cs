/*
 * A collection set loaded from a data row. It lists required monsters and required sets, a filter
 * string that chooses which monsters it affects, an optional stat modifier and an optional skill
 * taken from another monster. The filter is parsed lazily into race, class, rarity and gender, and
 * each result is cached. Completion is checked against UserDataStorage. ApplyBonus gives each
 * fitting monster the skill and a permanent stat source, and the description methods fill
 * placeholders from Localization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SetData
{
	public int id;
	
	public string icon;
	public string customBG= string.Empty;
	
	/// <summary>
	/// Both lists stay null when their column is absent, and collectedNum and isComplete call
	/// methods on both, so rows need both columns.
	/// </summary>
	public List<int> requiredMonsters;
	public List<int> requiredSets;
	
	private string filter;
	
	/// <summary>
	/// Each flag lets its lazy property parse filter only once. The first result is cached even
	/// when it is the type's None or NULL value.
	/// </summary>
	private bool raceParced = false;
	private MonsterData.Race _raceFilter;
	
	private bool classParced = false;
	private MonsterData.Class _classFilter;
	
	private bool rarityParced = false;
	private MonsterData.Rarity _rarityFilter;
	
	private bool genderParced = false;
	private MonsterData.Gender _genderFilter;
	
	/// <summary>
	/// Starts true, and both the modified_param and modifier columns AND into it. An empty cell in
	/// either column turns the modifier off whatever the column order; for example, "attack" with
	/// an empty modifier cell gives false.
	/// </summary>
	public bool hasModifier = true;
	public ItemData.ParameterType modifier;
	public float modifierVal;
	public bool isProcentModifier;
	
	public int nextSet = -1;

	/// <summary>
	/// Stays true when the row has no skill_monster_id column. skillMonsterId then stays 0 and
	/// addedSkill looks up monster 0.
	/// </summary>
	public bool hasSkill = true;
	public int skillMonsterId;
	public SkillData _addedSkill;

	public SetData(MyDataRow row) 
	{
		
		for (int i = 0; i < row.ItemArray.Length; i++)
		{
			String columnName = row.Columns[i];
			String curAttr = row.ItemArray[i] != null? row.ItemArray[i].ToString() : string.Empty;
			try{
				switch (columnName)
				{
					case "id":
						id = Convert.ToInt32(curAttr);
						break;
					case "icon":
						icon = curAttr;
						break;
					case "background":
						customBG = curAttr;
						break;
					case "required_monsters":
						requiredMonsters = MyUtil.StringToIntList(curAttr, ',');
						break;
					case "required_sets":
						requiredSets = MyUtil.StringToIntList(curAttr, ',');
						break;
					case "filter":
						filter = curAttr;
						break;
					case "modified_param":
						hasModifier = hasModifier && curAttr != string.Empty;
						if( hasModifier )
                        {
                            modifier = ItemData.GetParameterByString(curAttr);
                        }
						break;
					case "modifier":
						hasModifier = hasModifier && curAttr != string.Empty;
						if( hasModifier )
                        {
                            // Descriptions show a percentage modifier as modifierVal times 100, so
                            // a value of 0.25 displays as 25%.
                            modifierVal = MyUtil.ValueToFloat(curAttr);
                            isProcentModifier = curAttr.Contains("%");
                        }
						break;
					case "skill_monster_id":
						hasSkill = curAttr != string.Empty;
						if (hasSkill)
						{
							skillMonsterId = System.Convert.ToInt32(curAttr);
						}
						break;
					case "next_set":
						if( curAttr != string.Empty )
                        {
                            nextSet = Convert.ToInt32(curAttr);
                        }
						else
                        {
                            nextSet = -1;
                        }
						break;
				}
			}catch{
				UnityEngine.Debug.LogError("SetData columnName "+columnName+", curAttr: "+curAttr);
			}
		}
	}
	
	private MonsterData.Race raceFilter
	{
		get
		{
			if(!raceParced)
			{
				_raceFilter = MonsterData.GetRaceByString(filter);
				raceParced = true;
			}
			return _raceFilter;
		}
	}

	private MonsterData.Class classFilter
	{
		get
		{
			if(!classParced)
			{
				_classFilter = MonsterData.GetClassByString(filter);
				classParced = true;
			}
			return _classFilter;
		}
	}
	
	private MonsterData.Rarity rarityFilter
	{
		get
		{
			if(!rarityParced)
			{
				_rarityFilter = MonsterData.GetRarityByFullName(filter);
				rarityParced = true;
			}
			return _rarityFilter;
		}
	}
	
	private MonsterData.Gender genderFilter
	{
		get
		{
			if(!genderParced)
			{
				_genderFilter = MonsterData.GetGenderByString(filter);
				genderParced = true;
			}
			return _genderFilter;
		}
	}
	
	/// <summary>
	/// If the monster has no skill, hasSkill is cleared for good, so later calls return null. The
	/// cached skill, a copy of the row's own, is flagged as coming from a set on every read.
	/// </summary>
	public SkillData addedSkill
	{
		get
		{
			if (!hasSkill) return null;
			if (MonsterDataHelper.GetMonsterSkill(skillMonsterId) == null)
			{
				hasSkill = false;
				return null;
			}
			if (_addedSkill == null) _addedSkill = MonsterDataHelper.GetMonsterSkill(skillMonsterId).Clone();
			_addedSkill.isFromSet = true;
			return _addedSkill;
		}
	}
	
	public string GetDescription()
	{
		string str;
		// The description key for this id wins when it exists; otherwise the default is used.
		// %filter% is looked up with the raw filter string appended to "#set_filter_".
		if (Localization.instance.HasKey("#set_descr_" + id))
		{
			str = Localization.instance.Get("#set_descr_" + id);
		}
		else
		{
			str = Localization.instance.Get("#set_descr_default");
		}
		str = str.Replace("%filter%", Localization.instance.Get("#set_filter_" + filter));
		if (hasModifier)
		{
			str = str.Replace("%param%", Localization.instance.Get("#set_modifier_" + modifier));
			// The percentage form rounds: 0.25 gives "25%". The flat form truncates: 12.7 gives
			// "12".
			str = str.Replace("%val%",
			                  isProcentModifier
			                  ? Mathf.RoundToInt(modifierVal*100).ToString() + "%"
			                  : ((int)modifierVal).ToString());
		}
		// Reading addedSkill can set hasSkill to false. Each skill call takes the string produced
		// by the previous one, so the order of the replacements matters.
		if (hasSkill && addedSkill != null)
		{
			str = str.Replace("%sName%", addedSkill.GetName());
			str = addedSkill.GetDescription(null, str);
			str = addedSkill.GetOnlyChanceDescription(str);
			str = addedSkill.GetOnlyDelayDescription(str);
			str = addedSkill.GetOnlyEndsDescription(str);
			str = addedSkill.GetOnlyModuleDescription(str);
		}
		return str;
	}
	
	public string GetBigDescription()
	{
		// Loads the default first and overwrites it when a key for this id exists. The
		// substitutions below match GetDescription.
		string str = Localization.instance.Get("#set_window_descr_default");
		if (Localization.instance.HasKey("#set_window_descr_" + id))
		{
			str = Localization.instance.Get("#set_window_descr_" + id);
		}
		str = str.Replace("%filter%", Localization.instance.Get("#set_filter_" + filter));
		if (hasModifier)
		{
			str = str.Replace("%param%", Localization.instance.Get("#set_modifier_" + modifier));
			str = str.Replace("%val%",
			                  isProcentModifier
			                  ? Mathf.RoundToInt(modifierVal*100).ToString() + "%"
			                  : ((int)modifierVal).ToString());
		}
		if (hasSkill && addedSkill != null)
		{
			str = str.Replace("%sName%", addedSkill.GetName());
			str = addedSkill.GetDescription(null, str);
			str = addedSkill.GetOnlyChanceDescription(str);
			str = addedSkill.GetOnlyDelayDescription(str);
			str = addedSkill.GetOnlyEndsDescription(str);
			str = addedSkill.GetOnlyModuleDescription(str);
		}
		return str;
	}
	
	public string GetName()
	{
		string str = Localization.instance.Get("#set_name_" + id);
		if (hasSkill && addedSkill != null)
		{
			str = str.Replace("%sName%", addedSkill.GetName());
		}
		return str;
	}
	
	/// <summary>
	/// Counts every matching entry, so an id listed twice is counted twice.
	/// </summary>
	public int collectedNum()
	{
		return requiredSets.FindAll(x => UserDataStorage.IsSetActual(x)).Count
			+ requiredMonsters.FindAll(x => UserDataStorage.KnownBackpackMonsters.Contains(x)).Count;
	}
	
	/// <summary>
	/// Empty lists give true. Any required set that is not actual, or any monster missing from
	/// KnownBackpackMonsters, gives false.
	/// </summary>
	public bool isComplete()
	{
		return requiredSets.FindAll(x => !UserDataStorage.IsSetActual(x)).Count == 0
			&& requiredMonsters.FindAll(x => !UserDataStorage.KnownBackpackMonsters.Contains(x)).Count == 0;
	}
	
	public bool MonsterFits(MonsterData mon)
	{
		// "all" and "warlord" are checked first. After that, the first filter kind that parses to
		// a real value decides alone; a filter that names a race is never also tested as a class.
		// When nothing parses, the result is false.
		if (this.filter == "all") { return true; }
		if (this.filter == "warlord") { return mon.IsWarlord; }
		if (this.raceFilter != MonsterData.Race.None) return (mon.race == raceFilter);
		if (this.classFilter != MonsterData.Class.NULL) return (mon.monster_class == classFilter);
		if (this.rarityFilter != MonsterData.Rarity.NULL) return (mon.rarity == rarityFilter);
		if (this.genderFilter != MonsterData.Gender.NULL) return (mon.gender == genderFilter);
		return false;
	}

    public bool FilterFitsString(string testFilter)
    {
        return this.filter == testFilter;
    }
	
	public void ApplyBonus(MonsterData mon)
	{
		if (!MonsterFits(mon)) return;
		// addedSkill returns the same cached object each time, and the Contains check keeps
		// repeated calls from adding it twice.
		if (hasSkill && addedSkill != null && !mon.Skills.Contains(addedSkill))
			mon.Skills.Add(addedSkill);
		if (hasModifier)
		{
			float val = 0;
			// A percentage modifier scales the monster's current stat; attack 200 with 0.1 gives
			// 20. A parameter outside these five cases leaves val at 0.
			if( isProcentModifier )
            {
                switch (modifier)
                {
                    case ItemData.ParameterType.ATTACK:
                        val = mon.attack;
                        break;
                    case ItemData.ParameterType.DEFENCE:
                        val = mon.defence;
                        break;
                    case ItemData.ParameterType.HP:
                        val = mon.health;
                        break;
                    case ItemData.ParameterType.SPEED:
                        val = mon.speed;
                        break;
                    case ItemData.ParameterType.REGEN:
                        val = mon.regen;
                        break;
                }
                val *= modifierVal;
            }
            else
            {
                val = modifierVal;
                // A flat attack bonus for healers is cut to a tenth, so 50 becomes 5.
                if (mon.IsHealer() && modifier == ItemData.ParameterType.ATTACK)
                {
                    val = modifierVal / 10;
                }
            }

            // The source key is "set_" plus id, so each set has its own named source on the
            // monster.
            mon.AddPermanentSource("set_" + id, val, modifier);
		}
	}
}
