using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

/// <summary>
/// One quest row (what to do, how often, for whom, the reward) and the player's progress in it.
/// A quest counts the QuestHandler signals named by its type; a modulation string narrows them to
/// one object (a level, item or resource). TimeModulated quests are done when their time has passed.
/// </summary>
public class QuestData
{
	public enum QuestMetatype { Scenery, Daily, Epic, Script, Timed, Tournament, Clan }
	public enum QuestModulation { None, Recourse, StartTime }
	public enum QuestType
	{
		None, TimeModulated, PvPVictory, LevelCompleted, LevelCompletedFirstTime, LevelCompletedToGold, MonsterEvolved,
		MonsterLeveled, MonsterCaptured, MonsterSummoned, RecipeFound, ItemUsed, QuestCompleted, ResourceEarned, SoulJoined,
		MonsterFused, RevengePlayed, ItemEarned, FriendInvited, FriendWarlordUsed, ResourceSpend, RuneUsed, ChestCollected,
		BagCollected, ScriptSignal, LotSummoned, SetCollected, DailyCollected, GuildAttack, RaidAttack
	}

	public int id;
	public QuestMetatype metatype;
	public QuestType type;
	public int value = 1;
	public QuestModulation modulation;
	public string modulationStr = string.Empty;
	public int minRank = -1, maxRank = -1;
	public float minPayment = -1, maxPayment = -1;
	public int time;
	public LevelReward reward;
	public int nextQuest = -1;
	public string icon = string.Empty;
	public string atlas = string.Empty;
	public int category;
	public bool hideInSelection;

	public int progress;
	public bool isFired;
	public bool isScriptCompleted;
	public DateTime startTime;

	public QuestData(MyDataRow row)
	{
		string rewardName = string.Empty;
		int rewardQty = 0;
		for (int i = 0; i < row.ItemArray.Length; i++)
		{
			string v = row.ItemArray[i] != null ? row.ItemArray[i].ToString().Trim() : string.Empty;
			if (v == string.Empty) continue;
			switch (row.Columns[i])
			{
				case "id": id = int.Parse(v); break;
				case "metatype": metatype = GetQuestMetatypeByString(v); break;
				case "type": type = Parse(v, QuestType.None); break;
				case "value": value = int.Parse(v); break;
				case "modulation": modulation = Parse(v, QuestModulation.None); break;
				case "modulation_str": modulationStr = v; break;
				case "min_rank": minRank = int.Parse(v); break;
				case "max_rank": maxRank = int.Parse(v); break;
				case "min_payment": minPayment = MyUtil.ValueToFloat(v); break;
				case "max_payment": maxPayment = MyUtil.ValueToFloat(v); break;
				case "time": time = int.Parse(v); break;
				case "reward_name": rewardName = v; break;
				case "reward_qty": rewardQty = int.Parse(v); break;
				case "next_quest": nextQuest = int.Parse(v); break;
				case "icon": icon = v; break;
				case "atlas": atlas = v; break;
				case "category": category = int.Parse(v); break;
				case "hide_in_selection": hideInSelection = v == "1"; break;
			}
		}
		if (rewardName != string.Empty)
			reward = new LevelReward(rewardQty, rewardName, false);
	}

	static T Parse<T>(string s, T fallback) where T : struct
	{
		T result;
		return Enum.TryParse(s, true, out result) ? result : fallback;
	}

	public static QuestMetatype GetQuestMetatypeByString(string s)
	{
		return Parse(s, QuestMetatype.Scenery);
	}

	public QuestData clone { get { return (QuestData)MemberwiseClone(); } }

	public bool isCompleted
	{
		get
		{
			if (metatype == QuestMetatype.Script) return isScriptCompleted;
			if (type == QuestType.TimeModulated) return startTime != DateTime.MinValue && (UserDataStorage.serverNowTime - startTime).TotalSeconds >= time;
			return progress >= value;
		}
	}

	public float procentProgress
	{
		get
		{
			if (isCompleted) return 1f;
			if (type == QuestType.TimeModulated)
				return time <= 0 ? 1f : Mathf.Clamp01((float)(UserDataStorage.serverNowTime - startTime).TotalSeconds / time);
			return value <= 0 ? 1f : Mathf.Clamp01((float)progress / value);
		}
	}

	public bool fitsByRank
	{
		get { return (minRank < 0 || UserDataStorage.Level >= minRank) && (maxRank < 0 || UserDataStorage.Level <= maxRank); }
	}

	public bool fitsByPayment
	{
		get
		{
			float payments = UserDataStorage.GetPayments();
			return (minPayment < 0 || payments >= minPayment) && (maxPayment < 0 || payments < maxPayment);
		}
	}

	public bool levelUnlocked
	{
		get
		{
			switch (metatype)
			{
				case QuestMetatype.Daily: return UserDataStorage.LevelCompleted(MapLevelDataObscured.daily_quests_unlock_level);
				case QuestMetatype.Epic: return UserDataStorage.LevelCompleted(MapLevelDataObscured.EpicQuestUnlockLevel);
				default: return true;
			}
		}
	}

	/// <summary>
	/// Whether the quest can be got: a row not handed out yet can be handed out (the handler's
	/// selection); a handed-out one gives its reward once completed, until it is taken.
	/// </summary>
	public bool CanGet()
	{
		return !isFired && (isCompleted || startTime == DateTime.MinValue);
	}

	public void StartQuest()
	{
		progress = 0;
		isFired = false;
		isScriptCompleted = false;
		startTime = UserDataStorage.serverNowTime;
	}

	/// <summary>
	/// A quest timed from its start begins again once its time is over and its reward was taken.
	/// </summary>
	public void UpdateQuest()
	{
		if (modulation == QuestModulation.StartTime && isFired && time > 0 && (UserDataStorage.serverNowTime - startTime).TotalSeconds >= time)
			StartQuest();
	}

	/// <summary>
	/// After its reward was taken the quest leaves the list for another of its collection and the
	/// next quest of its chain starts.
	/// </summary>
	public void ProcessFired()
	{
		QuestHandler.FireQuestChanging(this);
		if (nextQuest > 0)
			QuestHandler.AddQuestWithId(nextQuest);
	}

	/// <summary>
	/// Gives the reward of a completed quest once; true when a reward was given.
	/// </summary>
	public bool TakeReward()
	{
		if (!isCompleted || isFired) return false;
		isFired = true;
		if (reward != null)
			UserDataStorage.ApplyReward(reward, true);
		QuestHandler.GetSignal(QuestHandler.QuestSignal.QuestCompleted, this);
		QuestHandler.UpdateQuests();
		return reward != null;
	}

	/// <summary>
	/// Counts a signal of this quest's type whose object fits the modulation string.
	/// </summary>
	public void GetSignal(QuestHandler.QuestSignal signal, object obj, int amount)
	{
		if (isCompleted || signal.ToString() != type.ToString()) return;
		bool fits = modulationStr == string.Empty || modulation == QuestModulation.StartTime ||
			(obj != null && obj.ToString().IndexOf(modulationStr, StringComparison.OrdinalIgnoreCase) >= 0);
		if (fits)
			progress = Mathf.Min(value, progress + amount);
	}

	public string GetDescription()
	{
		return Localization.instance.Get("#quest_" + id + "_descr").Replace("%val%", value.ToString())
			.Replace("%cur%", Mathf.Min(progress, value).ToString());
	}

	public QuestSaveDataObscured saveData
	{
		get
		{
			return new QuestSaveDataObscured { id = id, progress = progress, isFired = isFired, isScriptCompleted = isScriptCompleted, startTime = startTime };
		}
	}

	/// <summary>
	/// The quest of the saved id with the saved progress; null for an id no longer in the config.
	/// </summary>
	public static QuestData ApplySaveData(QuestSaveDataObscured save)
	{
		QuestData quest = QuestDataHelper.GetQuestById(save.id);
		if (quest == null) return null;
		quest.progress = save.progress;
		quest.isFired = save.isFired;
		quest.isScriptCompleted = save.isScriptCompleted;
		quest.startTime = save.startTime;
		return quest;
	}
}

/// <summary>
/// Saved progress of one quest.
/// </summary>
[Serializable]
public class QuestSaveData
{
	public int id { get; set; }
	public int progress { get; set; }
	public bool isFired { get; set; }
	public bool isScriptCompleted { get; set; }
	public DateTime startTime { get; set; }

	public static implicit operator QuestSaveDataObscured(QuestSaveData value)
	{
		if (value == null) return null;
		return new QuestSaveDataObscured { id = value.id, progress = value.progress, isFired = value.isFired, isScriptCompleted = value.isScriptCompleted, startTime = value.startTime };
	}
}

/// <summary>
/// Runtime form of QuestSaveData.
/// </summary>
public class QuestSaveDataObscured
{
	public ObscuredInt id { get; set; }
	public ObscuredInt progress { get; set; }
	public ObscuredBool isFired { get; set; }
	public ObscuredBool isScriptCompleted { get; set; }
	public DateTime startTime { get; set; }

	public static implicit operator QuestSaveData(QuestSaveDataObscured value)
	{
		if (value == null) return null;
		return new QuestSaveData { id = value.id, progress = value.progress, isFired = value.isFired, isScriptCompleted = value.isScriptCompleted, startTime = value.startTime };
	}
}
