using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the tutorials: a trigger starts, steps, hides, shows again or steps back the tutorial steps (TutorialData
/// shown by their objects) that list it. Triggers are the named TutorialTrigger values, or custom names that the
/// tutorial data lists (each gets a value of its own when the data is read).
/// </summary>
public partial class TutorialListener
{
	public enum TutorialTrigger
	{
		ARMY_MONSTER_DEAD, BACKPACK_WINDOW_CLOSED, BACKPACK_WINDOW_OPENED, BACKPACK_WINDOW_OPENED_WITH_FUSE, BAG_COLLECTED,
		BAG_DROPPED, BANK_WINDOW_CLOSED, BANK_WINDOW_OPENED, BATTLE_UNSET_FOR_PAUSE, BOSS_ENTERED_FIELD,
		CASTLE_SECTOR_CLOSED, CASTLE_SECTOR_OPENED, CHANGE_NAME_WINDOW_CLOSED, CHANGE_NAME_WINDOW_OPENED,
		CHEST_WINDOW_OPENED_WITH_RECIPE, CHEST_WINDOW_OPENED_WITH_SET, CHOOSE_HERO_WINDOW_CLOSED, CHOOSE_HERO_WINDOW_OPENED,
		CHOOSE_LEVEL_WINDOW_CLOSED, CHOOSE_LEVEL_WINDOW_OPENED, CHOOSE_LEVEL_WINDOW_OPENED_WITH_EVOLVE,
		CHOOSE_LEVEL_WINDOW_OPENED_WITH_HIGH_ESSENCE, CHOOSE_SPECIAL_WINDOW_OPENED, COLLECTED_CHEST_WINDOW_CLOSED,
		COLLECTED_CHEST_WINDOW_OPENED, COMPARE_INFO_OPENED, COMPARE_TUTOR_FINISHED, DAILY_SECTOR_OPENED,
		DEFEAT_WINDOW_OPENED, DEFEAT_WINDOW_OPENED_WITH_POSSIBLE_RESURRECT, EVOLVE_HIGH_LEVEL_OPENED, EVOLVE_MONSTERS,
		EVOLVE_WARLORD, EVOLVE_WARLORD_CHOSEN, EVOLVE_WARLORD_UNCHOSEN, EVOLVE_WINDOW_CLOSED, EVOLVE_WINDOW_OPENED,
		EVOLVE_WOLF_CHOSEN, EVOLVE_WOLF_UNCHOSEN, FIGHT_BUTTON_CLICKED, FORWARD_BUTTON_CLICKED, FOUND_NEW_HEROES,
		FRIENDS_WINDOW_OPENED, HP_POSION_USED, INTRO_WINDOW_HIDED, INVITE_WINDOW_CLOSED, INVITE_WINDOW_FAKE_OPENED,
		INVITE_WINDOW_OPENED, ITEM_RESURRECT_ON_DEFEAT_USED, ITEM_USED, LEVEL_COMPLETED, LEVEL_COMPLETED_WINDOW_SHOWED,
		LEVEL_STARTED, LIGHTNING_ADDED, LIGHTNING_USED, MAP_OPENED, MAP_OPENED_WITH_EVENT_UNLOCKED,
		MAP_WINDOW_OPENED_WITH_EVOLVE_WARLORD, MELEE_PLACED_TO_ARMY, MONSER_INJURED_WITH_HP_POSION,
		MONSTER_2_STARS_PLACED_TO_ARMY, MONSTER_CHANGE_WINDOW_CLOSED, MONSTER_INFO_WINDOW_CLOSED, MONSTER_INFO_WINDOW_OPENED,
		MONSTER_MOVED_IN_FIRST_ROW, MONSTER_SUMMONED, MOVE_FORWARD_BUTTON_DISABLED, MOVE_FORWARD_BUTTON_ENABLED,
		MOVE_FORWARD_BUTTON_ENABLED_WITH_BLOCK, OK_TUTORIAL_BUTTON_CLICKED, PLENTY_LEVEL_STEPS_DONE, PVE_WINDOW_OPENED,
		PVP_FIGHT_PRESSED, PVP_RIVAL_CHANGED, PVP_WINDOW_CLOSED, PVP_WINDOW_OPENED, PVP_WINDOW_OPENED_SECOND_TIME,
		QUEST_WINDOW_CLOSED, QUEST_WINDOW_OPENED, RANGED_PLACED_TO_ARMY, RANGE_BEHIND_CLOSE_ON_FIRST_LEVEL,
		RATE_WINDOW_CLOSED, RATE_WINDOW_OPENED, RECIPE_OPENED, SELL_WINDOW_CLOSED, SELL_WINDOW_OPENED, SET_CLOSED,
		SET_OPENED, SET_WINDOW_OPENED, SHOP_WINDOW_CLOSED, SHOP_WINDOW_OPENED, SPEECH_WINDOW_CLOSED, SPEECH_WINDOW_OPENED,
		TEAM_PANEL_WINDOW_OPENED_WITH_EVOLVED_WARLORD, TEAM_PANEL_WINDOW_OPENED_WITH_WOLF, TOURNAMENT_WINDOW_OPENED,
		WINDOW_OPENED
	}

	public const int PLENTY_LEVEL_STEPS_NUM = 10;

	private const int FIRST_CUSTOM_TRIGGER = 10000;

	private static TutorialListener _instance;
	public static TutorialListener instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new TutorialListener();
			}
			return _instance;
		}
	}

	private static Dictionary<string, TutorialTrigger> customTriggers = new Dictionary<string, TutorialTrigger>();

	/// <summary>
	/// A step being shown, by its object.
	/// </summary>
	private class ShownStep
	{
		public TutorialData Data;
		public GameObject Obj;
	}

	private List<ShownStep> shownSteps = new List<ShownStep>();

	/// <summary>
	/// Reads a list of trigger names (separated by ',', ';' or spaces). A name that is not a TutorialTrigger value
	/// becomes a custom trigger.
	/// </summary>
	public static List<TutorialTrigger> GetTriggersByString(string str)
	{
		List<TutorialTrigger> result = new List<TutorialTrigger>();
		foreach (string part in str.Split(new char[] { ',', ';', ' ', '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries))
		{
			TutorialTrigger trigger;
			if (!Enum.TryParse(part, out trigger) && !customTriggers.TryGetValue(part, out trigger))
			{
				trigger = (TutorialTrigger)(FIRST_CUSTOM_TRIGGER + customTriggers.Count);
				customTriggers[part] = trigger;
			}
			result.Add(trigger);
		}
		return result;
	}

	/// <summary>
	/// True when the tutorial data lists this custom trigger.
	/// </summary>
	public static bool HasCustomTrigger(string trigger)
	{
		return customTriggers.ContainsKey(trigger);
	}

	public static void GetTrigger(string trigger)
	{
		TutorialTrigger value;
		if (customTriggers.TryGetValue(trigger, out value) || Enum.TryParse(trigger, out value))
		{
			GetTrigger(value);
		}
	}

	public static void GetTrigger(TutorialTrigger trigger)
	{
		instance.OnTrigger(trigger);
	}

	partial void OnTrigger(TutorialTrigger trigger);

	/// <summary>
	/// True when the tutorial's step (any step if step is below 1) is being shown.
	/// </summary>
	public static bool TutorialShown(int id, int step = 0)
	{
		return instance.shownSteps.Exists(s => s.Data.id == id && (step < 1 || s.Data.stepNum == step));
	}

	public static bool HasShownTutorials
	{
		get { return instance.shownSteps.Count > 0; }
	}

	public static bool HasVisibleTutorials
	{
		get { return instance.shownSteps.Exists(s => s.Obj.activeInHierarchy); }
	}

	public static bool isForwardBlocked
	{
		get { return instance.shownSteps.Exists(s => s.Data.forwardBlocked && s.Obj.activeInHierarchy); }
	}

	public static bool hasSaveBlock
	{
		get { return instance.shownSteps.Exists(s => s.Data.saveBlocked); }
	}

	/// <summary>
	/// Hides every shown step; unfinished tutorials start again from their first step.
	/// </summary>
	public void ResetTutorials()
	{
		foreach (ShownStep step in shownSteps)
		{
			step.Obj.SetActive(false);
		}
		shownSteps.Clear();
	}
}

/// <summary>
/// One step of a tutorial (a row of the Tutorial config).
/// </summary>
public class TutorialData
{
	public int id;
	public int stepNum;
	public List<TutorialListener.TutorialTrigger> startTriggers = new List<TutorialListener.TutorialTrigger>();
	public List<TutorialListener.TutorialTrigger> showTriggers = new List<TutorialListener.TutorialTrigger>();
	public List<TutorialListener.TutorialTrigger> hideTriggers = new List<TutorialListener.TutorialTrigger>();
	public List<TutorialListener.TutorialTrigger> stepTriggers = new List<TutorialListener.TutorialTrigger>();
	public List<TutorialListener.TutorialTrigger> stepBackTriggers = new List<TutorialListener.TutorialTrigger>();
	public bool infoEnabled;
	public bool forwardBlocked;
	public bool saveBlocked;
	public bool darkForward;
	public string StartTutorGameProgress;
	public string StepTutorGameProgress;
	public string StartSound;
	public string StepSound;
	public int first_level_block;
	public int last_level_block;
}
