using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Settings of one seasonal event, filled one named parameter at a time.
/// </summary>
public class HolidayData
{
    public HolidayData(int id)
    {
        paramMonsters = new List<int>();
        this.id = id;
    }

    public int id;
	public DateTime startDate;
	public DateTime endDate;
	public string resourceName;				// resource for drop (coin, gem, etc.)
	public string resourceSprite;			// original resource image (usually colored)
	public string resourceSpriteSmall;		// small icon image (usually red)
	public string resourceSpriteFont;		// font simbol for numbers [0-9]
	public float monsterEventChanceMin;		// min prob to event monster [0..1]
	public float monsterEventChanceMax;		// max prob to event monster [0..1]
	public List<int> paramMonsters;			// monster IDs for param change
	public List<int> eventMonsters;			// event monster IDs
	public float paramMultiplier;			// koefficient to param (health) [0..1]
	public float resourceDropChance;		// probability to drop the resource [0..1]
	public float resourceDropReduction;		// reduction of chance for [resourceReductionTimer] seconds if player refuses the resource [0..1]
	public int resourceReductionTimer;		// time in seconds during which drop chance is reduced (starts only if previous reduction timeout expired)
	public float resourceAmmountMultiplier;	// koefficient to resource ammount [0..1] - 0: if the decision is not to be given
	
	public void AddParam(string name, string value)
	{
		// Dates are parsed with French rules, so day comes before month; for example "03/04/2020"
		// is 3 April.
		var culture = new System.Globalization.CultureInfo("fr-FR", false);

		switch (name)
		{
		case "start_date":
			startDate = DateTime.Parse(value, culture);
			break;
		case "end_date":
			endDate = DateTime.Parse(value, culture);
			break;
		case "resource_name":
			resourceName = value;
			break;
		case "resource_sprite":
			resourceSprite = value;
			// The small sprite copies the main one only if not set yet, so it works in either
			// column order while an explicit small sprite still wins.
			if (string.IsNullOrEmpty(resourceSpriteSmall))
				resourceSpriteSmall = value; // if not set then use the same sprite
			break;
		case "resource_small_sprite":
			resourceSpriteSmall = value;
			break;
		case "resource_font_sprite":
			resourceSpriteFont = value;
			break;
		case "monsters_event_min":
			monsterEventChanceMin = MyUtil.ValueToFloat(value);
			break;
		case "monsters_event_max":
			monsterEventChanceMax = MyUtil.ValueToFloat(value);
			break;
		case "event_monsters":
			// eventMonsters stays null until this parameter arrives, unlike paramMonsters which
			// starts as an empty list.
			eventMonsters = MyUtil.StringToIntList(value, ',');
			break;
		case "param_monsters":
			paramMonsters = MyUtil.StringToIntList(value, ',');
			break;
		case "param_multiplier":
			paramMultiplier = MyUtil.ValueToFloat(value);
			break;
		case "resource_drop_chance":
			resourceDropChance = MyUtil.ValueToFloat(value);
			break;
		case "resource_ammount_multiplier":
			resourceAmmountMultiplier = MyUtil.ValueToFloat(value);
			break;
		case "resource_drop_chance_reduction":
			resourceDropReduction = MyUtil.ValueToFloat(value);
			break;
		case "resource_reduction_restore":
			// Int32.Parse throws on empty or non-numeric text.
			resourceReductionTimer = Int32.Parse(value);
			break;
		// Unknown parameter names are ignored.
		default:
			break;
		}
	}
}
