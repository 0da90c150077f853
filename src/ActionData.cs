/*
 * Turns one config row into an action record and answers timing questions about it against the
 * server clock. The constructor fills fields by column name and skips blank cells, so those fields
 * keep their initializer defaults. The time properties compare StartDate, EndDate and the
 * show-before window with UserDataStorage.serverNowTime. The two string methods format the time
 * left to whichever boundary comes next.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A timed in-game action (a sale or event) from one config row: when it runs and is shown, its
/// pictures, the window it leads to and the bank items or summon lots it affects.
/// </summary>
public class ActionData
{
	public enum ActionMetatype { None, OnMapAction, ShowInWindowAction, TopPanelAction, WindowedAction }

	public int id;
	public ActionMetatype metatype;
	public DateTime StartDate, EndDate;
	public int showBeforeHours;
	public string PrefabName = string.Empty;
	public string SmallPrefabName = string.Empty;
	public string IconSprite = string.Empty;
	public float IconShift;
	public Color topPanelColor = Color.white;
	public ChangeWindowHandler.MoveToWindow MoveToWindow;
	public string updateSource = string.Empty;
	public List<int> affectedIds = new List<int>();
	public bool HasButton;
	public int minRank = -1, maxRank = -1;

	public ActionData(MyDataRow row)
	{
		for (int i = 0; i < row.ItemArray.Length; i++)
		{
			string v = row.ItemArray[i] != null ? row.ItemArray[i].ToString().Trim() : string.Empty;
			// A blank cell leaves the default, so min_rank and max_rank stay -1, which means no
			// bound, and affectedIds stays empty.
			if (v == string.Empty) continue;
			switch (row.Columns[i])
			{
				case "id": id = int.Parse(v); break;
				// A name that matches no member leaves the out value at the enum's default, None
				// here, instead of throwing.
				case "metatype": Enum.TryParse(v, true, out metatype); break;
				case "start_date": StartDate = MyUtil.ParseDateTimeFromString(v); break;
				case "end_date": EndDate = MyUtil.ParseDateTimeFromString(v); break;
				case "show_before": showBeforeHours = int.Parse(v); break;
				case "prefab": PrefabName = v; break;
				case "small_prefab": SmallPrefabName = v; break;
				case "icon": IconSprite = v; break;
				case "icon_shift": IconShift = MyUtil.ValueToFloat(v); break;
				case "top_panel_color": topPanelColor = MyUtil.ColorByString(v); break;
				case "move_to_window": Enum.TryParse(v, true, out MoveToWindow); break;
				case "update_source": updateSource = v; break;
				case "affected_ids": affectedIds = MyUtil.StringToIntList(v, ','); break;
				case "has_button": HasButton = v == "1"; break;
				case "min_rank": minRank = int.Parse(v); break;
				case "max_rank": maxRank = int.Parse(v); break;
			}
		}
	}

	DateTime Now { get { return UserDataStorage.serverNowTime; } }

	public bool IsActive { get { return StartDate <= Now && Now < EndDate; } }
	public bool IsComing { get { return Now < StartDate; } }
	public bool IsAvailable { get { return Now < EndDate; } }
	/// <summary>
	/// The action shows once it is within showBeforeHours of its start. With 24 hours and a start
	/// at 12:00 tomorrow, it shows from 12:00 today; with 0 it shows only while active.
	/// </summary>
	public bool IsVisible { get { return IsActive || (IsComing && Now >= StartDate.AddHours(-showBeforeHours)); } }

	public bool IsBindingAvailable
	{
		// A rank of -1 turns that side off: with minRank 5 and maxRank -1, every level from 5 up
		// passes.
		get { return (minRank < 0 || UserDataStorage.Level >= minRank) && (maxRank < 0 || UserDataStorage.Level <= maxRank); }
	}

	public bool IsIdAffected(int itemId)
	{
		// An empty list means the action covers every item id.
		return affectedIds.Count == 0 || affectedIds.Contains(itemId);
	}

	/// <summary>
	/// Counts down to StartDate while the action is coming, otherwise to EndDate.
	/// </summary>
	TimeSpan Left { get { return IsComing ? StartDate - Now : EndDate - Now; } }

	/// <summary>
	/// Time to the start (coming) or the end: days on their own line, then hh:mm:ss.
	/// </summary>
	public string GetTimeString()
	{
		TimeSpan left = Left;
		string time = string.Format("{0:00}:{1:00}:{2:00}", left.Hours, left.Minutes, left.Seconds);
		// With 2 days, 3 hours, 4 minutes and 5 seconds left, this gives the localized
		// "#days_count" text with 2, a line break, then "03:04:05", because Hours leaves out whole
		// days.
		return left.Days > 0 ? Localization.instance.Get("#days_count").Replace("%val%", left.Days.ToString()) + "\n" + time : time;
	}

	public string GetShortTimeString()
	{
		TimeSpan left = Left;
		// When at least one day is left, only days are shown; otherwise the time is "hh:mm", so 5
		// hours 7 minutes reads "05:07".
		return left.Days > 0 ? Localization.instance.Get("#days_count").Replace("%val%", left.Days.ToString()) : string.Format("{0:00}:{1:00}", left.Hours, left.Minutes);
	}
}
