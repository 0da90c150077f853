/*
 * Keeps the player's active quest list in step with game events and tops it up from four quest
 * pools. GetSignal sends each signal to all current quests, then calls UpdateQuests. UpdateQuests
 * drops quests that no longer qualify, handles fired ones, clears daily quests once per time
 * window, and refills every collection up to its count through that collection's selector. A
 * selector returns -1 when it has no candidate. While quests are being enumerated, _addingBlocked
 * sends requested ids into IdsToAdd, and they are added after the loop. Selected scenery and epic
 * ids are stored in UserDataStorage so each new pick follows the last one.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

public class QuestHandler
{
    /// <summary>
    /// True only while CurrentQuests is being iterated; AddQuestWithId then queues ids instead of
    /// changing the list mid-loop.
    /// </summary>
    private static bool _addingBlocked;

    public delegate int QuestChosingDelegate(List<int> ids);
    public enum QuestSignal
    {
        PvPVictory,
        LevelCompleted,
        LevelCompletedFirstTime,
        LevelCompletedToGold,
        MonsterEvolved,
        MonsterLeveled,
        MonsterCaptured,
        MonsterSummoned,
        RecipeFound,
        ItemUsed,
        QuestCompleted,
        ResourceEarned,
        SoulJoined,
        MonsterFused,
        RevengePlayed,
        ItemEarned,
        FriendInvited,
        FriendWarlordUsed,
        ResourceSpend,
        RuneUsed,
        ChestCollected,
        BagCollected,
        ScriptSignal,
        LotSummoned,
        SetCollected,
        DailyCollected,
        GuildAttack,
        RaidAttack
    }
    /// <summary>
    /// One quest pool: how many uncompleted quests of the filtered metatypes to keep, and the
    /// delegate that picks an id from candidates.
    /// </summary>
    private class QuestCollection
    {
        public readonly int count;
        public readonly List<QuestData.QuestMetatype> questFilter;
        public readonly QuestChosingDelegate questChosingDelegate;

        public QuestCollection(int _count, QuestChosingDelegate _questChosingDelegate, List<QuestData.QuestMetatype> _questFilter)
        {
            count = _count;
            questFilter = _questFilter;
            questChosingDelegate = _questChosingDelegate;
        }
    }

    /// <summary>
    /// The first match by metatype decides a quest's pool in FireQuestChanging, so each metatype
    /// appears in only one filter.
    /// </summary>
    private static readonly List<QuestCollection> Collections = new List<QuestCollection>
    {
        new QuestCollection(20, DailyQuestSelection, new List<QuestData.QuestMetatype> { QuestData.QuestMetatype.Daily }),
        new QuestCollection(Constants.quest_group_count, SceneryQuestSelection, new List<QuestData.QuestMetatype> { QuestData.QuestMetatype.Scenery, QuestData.QuestMetatype.Timed}),
        new QuestCollection(Constants.quest_group_count, EpicQuestSelection, new List<QuestData.QuestMetatype> { QuestData.QuestMetatype.Epic }),
        new QuestCollection(Constants.quest_group_count, TournamentQuestSelection, new List<QuestData.QuestMetatype> { QuestData.QuestMetatype.Tournament })
    };

	private static readonly List<int> IdsToAdd = new List<int>();

	/// <summary>
	/// Metatypes other than Scenery, Daily and Epic add nothing to the achievement counters.
	/// </summary>
	public static void GetSignal(QuestSignal signal, System.Object obj = null, int progress = 1)
    {
        if (signal == QuestSignal.QuestCompleted && obj is QuestData)
        {
            switch ((obj as QuestData).metatype)
            {
                case QuestData.QuestMetatype.Scenery:
                    {
                        UserDataStorage.achievements.MainQuestsCompleted++;
                        break;
                    }
                case QuestData.QuestMetatype.Daily:
                    {
                        UserDataStorage.achievements.DailyQuestsCompleted++;
                        break;
                    }
                case QuestData.QuestMetatype.Epic:
                    {
                        UserDataStorage.achievements.EpicQuestsCompleted++;
                        break;
                    }
            }
        }

        // Quests may request new quests while handling the signal; those ids are held in IdsToAdd
        // and replayed once the flag is cleared.
        _addingBlocked = true;
        foreach (QuestData quest in UserDataStorage.CurrentQuests)
        {
            if (quest != null)
            {
                quest.GetSignal(signal, obj, progress);
            }
        }
        _addingBlocked = false;
        for (var i = 0; i < IdsToAdd.Count; i++)
        {
            AddQuestWithId(IdsToAdd[i]);
        }
        IdsToAdd.Clear();
        
        WindowScriptCore<MapWindow>.instance.RefreshQuestButton();
        UpdateQuests();
    }

    public static void StartScriptQuest(int id)
    {
        var questData = QuestDataHelper.GetQuestById(id);

        if (questData != null)
        {
            UserDataStorage.AddQuest(questData);
            questData.StartQuest();
            questData.UpdateQuest();

            QuestProgressHandler.ShowQuestProgress(questData);
        }
    }

    /// <summary>
    /// Only a current quest of metatype Script is marked; for an unknown id nothing happens.
    /// </summary>
    public static void CompleteScriptQuest(int id)
    {
        var questData = UserDataStorage.CurrentQuests.Find(x => x.id == id && x.metatype == QuestData.QuestMetatype.Script);

        if (questData != null)
        {
            questData.isScriptCompleted = true;

            QuestProgressHandler.ShowQuestProgress(questData);
        }
    }

    /// <summary>
    /// Both getters call UpdateQuests first, so reading them can add, remove or reset quests.
    /// </summary>
    public static bool hasCompletedQuests
    {
        get
        {
            UpdateQuests();
            return UserDataStorage.CurrentQuests.Find(q => q.isCompleted) != null;
        }
    }
    
    public static int numberOfCompletedQuests
    {
        get
        {
            UpdateQuests();
			return UserDataStorage.CurrentQuests.FindAll(q => q.isCompleted).Count;
        }
    }

	/// <summary>
	/// Ids already held are ignored. An Epic quest is skipped if a later quest in its nextQuest
	/// chain is already active.
	/// </summary>
	public static void AddQuestWithId(int id)
	{
		if (_addingBlocked)
		{
			IdsToAdd.Add(id);
			return;
		}
		if (UserDataStorage.CurrentQuests.Find(x => x.id == id) != null)
		{
			return;
		}

		QuestData newQuest = QuestDataHelper.GetQuestById(id);
		if (newQuest != null)
		{
			if (newQuest.metatype == QuestData.QuestMetatype.Epic) 
			{
                if (HasQuestFamily(id))
				    return;
			}
			UserDataStorage.AddQuest(newQuest);
			newQuest.StartQuest();
			newQuest.UpdateQuest();
		}

        if (WindowScriptCore<QuestWindow>.IsInstantiatedAndShown())
            WindowScriptCore<QuestWindow>.instance.AddQuest(newQuest);
	}

    public static void UpdateQuests()
    {
        // Keeps completed quests even when fitsByPayment is false so they can still be claimed;
        // null entries are dropped here.
        UserDataStorage.CurrentQuests = UserDataStorage.CurrentQuests.FindAll(x => x != null && (x.fitsByPayment || x.isCompleted));

        _addingBlocked = true;

        foreach (var quest in UserDataStorage.CurrentQuests)
        {
            if(quest != null)
                quest.UpdateQuest();
        }

        _addingBlocked = false;
        for (var i = 0; i < IdsToAdd.Count; i++)
        {
            AddQuestWithId(IdsToAdd[i]);
        }
        IdsToAdd.Clear();

        // Fired quests are collected into a separate list first, so ProcessFired can change
        // CurrentQuests without breaking this loop.
        var firedQuests = UserDataStorage.CurrentQuests.FindAll(q => q.isFired);
        
        foreach (var q in firedQuests)
        {
            q.ProcessFired();
        }

		var nextDayAllowed = true;
		var GapBase = (UserDataStorage.serverNowTime).Date;
		DateTime changeTime1 = GapBase.AddMinutes(Constants.QuestGap4);
		DateTime changeTime2 = GapBase.AddMinutes(Constants.QuestGap3);
		DateTime changeTime3 = GapBase.AddMinutes(Constants.QuestGap2);
		DateTime changeTime4 = GapBase.AddMinutes(Constants.QuestGap1);

		// no more than one update per day, check the day
		if (changeTime1 < UserDataStorage.lastQuestUpdateDay)
		{
			nextDayAllowed = false;
		}
		if (changeTime2 < UserDataStorage.lastQuestUpdateDay && UserDataStorage.serverNowTime < changeTime1)
		{
			nextDayAllowed = false;
		}
		if (changeTime3 < UserDataStorage.lastQuestUpdateDay && UserDataStorage.serverNowTime < changeTime2)
		{
			nextDayAllowed = false;
		}
		if (changeTime4 < UserDataStorage.lastQuestUpdateDay && UserDataStorage.serverNowTime < changeTime3)
		{
			nextDayAllowed = false;
		}
		if (changeTime1.AddDays(-1) < UserDataStorage.lastQuestUpdateDay && UserDataStorage.serverNowTime < changeTime4)
		{
			nextDayAllowed = false;
		}

        // The same window tests gate DailyQuestSelection; passing here removes every daily quest,
        // completed or not, before refilling.
        if (nextDayAllowed)
        {
            UserDataStorage.CurrentQuests.RemoveAll(x => x.metatype == QuestData.QuestMetatype.Daily);
        }

		// Each pool is refilled by its count minus its uncompleted quests. Completed ones don't
		// fill a slot, so a pool of 20 holding 5 open and 3 completed adds up to 15. Filling stops
		// early when the selector finds nothing.
		for (var i = 0; i < Collections.Count; ++i)
		{
			var coll = Collections[i];
            var total = coll.count - UserDataStorage.CurrentQuests.FindAll(x => coll.questFilter.Contains(x.metatype) && !x.isCompleted).Count;

			for (var k = 0; k < total; ++k)
			{
			    if (AddQuest(coll) == null)
			    {
			        break;
			    }
			}
		}
		// The update is recorded only after the daily unlock level, so daily quests can appear at
		// once when that level is first completed.
		if (UserDataStorage.LevelCompleted(MapLevelDataObscured.daily_quests_unlock_level))
		{
			UserDataStorage.lastQuestUpdateDay = UserDataStorage.serverNowTime; // mark that we've updated
		}
    }

    /// <summary>
    /// Replaces a quest in the quest window. If a slot in its pool is free after removal, a new
    /// quest is drawn. Recounting positions on removal is skipped when a replacement is expected,
    /// and done instead if the draw fails.
    /// </summary>
    public static void FireQuestChanging(QuestData quest, bool removingRequired = true)
    {
        if (removingRequired)
        {
            UserDataStorage.RemoveQuest(quest);
        }

		var requiredCollection = Collections.Find(x => x.questFilter.Contains(quest.metatype));
        var addingRequired = false;

		if (requiredCollection != null)
		{
            addingRequired = requiredCollection.count - UserDataStorage.CurrentQuests.FindAll(x => requiredCollection.questFilter.Contains(x.metatype) && !x.isCompleted).Count > 0;
		}

        if (removingRequired)
        {
            // optimization: if we add quest, then it is no need to recount and set positins
            WindowScriptCore<QuestWindow>.instance.RemoveQuest(quest, true, !addingRequired);
        }

        if (addingRequired)
        {
            var newQuest = AddQuest(requiredCollection);
            if (newQuest != null)
            {
                WindowScriptCore<QuestWindow>.instance.AddQuest(newQuest);
            }
            else
            {
                WindowScriptCore<QuestWindow>.instance.RecountContainerPositions();
            }
        }
    }

	private static QuestData AddQuest(QuestCollection collection)
	{
	    var newQuest = QuestDataHelper.GetRandomQuestByTypes(collection.questFilter, collection.questChosingDelegate);
		if (newQuest != null)
		{
			UserDataStorage.AddQuest(newQuest);
			newQuest.StartQuest();
			newQuest.UpdateQuest();
		}
	    return newQuest;

	}

    /// <summary>
    /// Returns -1 until the unlock level is completed, or when the last update already falls inside
    /// the current window. Each window test pairs one boundary the last update is after with one
    /// that the server time is still before. The last test takes yesterday's changeTime1 as the
    /// lower bound for the stretch before changeTime4.
    /// </summary>
    private static int DailyQuestSelection(List<int> ids)
    {
		if (UserDataStorage.LevelCompleted(MapLevelDataObscured.daily_quests_unlock_level) == false)
		{
			return -1;
		}
		var GapBase = (UserDataStorage.serverNowTime).Date;
		DateTime changeTime1 = GapBase.AddMinutes(Constants.QuestGap4);
		DateTime changeTime2 = GapBase.AddMinutes(Constants.QuestGap3);
		DateTime changeTime3 = GapBase.AddMinutes(Constants.QuestGap2);
		DateTime changeTime4 = GapBase.AddMinutes(Constants.QuestGap1);
		if (changeTime1 < UserDataStorage.lastQuestUpdateDay)
		{
			return -1;
		}
		if (changeTime2 < UserDataStorage.lastQuestUpdateDay && UserDataStorage.serverNowTime < changeTime1)
		{
			return -1;
		}
		if (changeTime3 < UserDataStorage.lastQuestUpdateDay && UserDataStorage.serverNowTime < changeTime2)
		{
			return -1;
		}
		if (changeTime4 < UserDataStorage.lastQuestUpdateDay && UserDataStorage.serverNowTime < changeTime3)
		{
			return -1;
		}
		if (changeTime1.AddDays(-1) < UserDataStorage.lastQuestUpdateDay && UserDataStorage.serverNowTime < changeTime4)
		{
			return -1;
		}
		// Finds the lowest category with no active daily quest (uncompleted or time-modulated, and
		// not fired), e.g. categories 1 and 2 taken gives cat 3.
		var cat = 1;
		while (UserDataStorage.CurrentQuests.Find(y => y.metatype == QuestData.QuestMetatype.Daily && (!y.isCompleted || y.type == QuestData.QuestType.TimeModulated) && !y.isFired && y.category == cat) != null)
		{
			cat++;
		}
		var nids = ids.FindAll(y => QuestDataHelper.GetQuestById(y).metatype == QuestData.QuestMetatype.Daily && QuestDataHelper.GetQuestById(y).category == cat && QuestDataHelper.GetQuestById(y).CanGet() && QuestDataHelper.GetQuestById(y).hideInSelection == false);
		// If category 1 is free but has no offerable quest, the search restarts from 2 so a filled
		// pool isn't blocked by one empty category.
		if (nids.Count == 0 && cat == 1)
		{
			cat = 2;
			while (UserDataStorage.CurrentQuests.Find(y => y.metatype == QuestData.QuestMetatype.Daily && (!y.isCompleted || y.type == QuestData.QuestType.TimeModulated) && !y.isFired && y.category == cat) != null)
			{
				cat++;
			}
			nids = ids.FindAll(y => QuestDataHelper.GetQuestById(y).metatype == QuestData.QuestMetatype.Daily && QuestDataHelper.GetQuestById(y).category == cat && QuestDataHelper.GetQuestById(y).CanGet() && QuestDataHelper.GetQuestById(y).hideInSelection == false);
		}
        if (nids.Count == 0)
        {
            Debug.LogError("nids.Count == 0 cat == " + cat + " ");
            return -1;
        }
        
        // When time-modulated candidates exist, only one survives. A non-StartTime one is taken
        // when the loop meets it, and any later StartTime quest with a smaller hour overrides it.
        // Among StartTime quests the one with the smallest hour before ':' wins, e.g. "08:30"
        // gives 8 and "00:15" gives 0.
        if (QuestDataHelper.GetQuestById(nids.Find(y => QuestDataHelper.GetQuestById(y).type == QuestData.QuestType.TimeModulated)) != null)
        {
            // select timelimit
			int id = -1;
			int best = int.MaxValue;
			foreach (int q in nids)
			{
				QuestData path = QuestDataHelper.GetQuestById(q);
				if (path.type == QuestData.QuestType.TimeModulated)
				{
				    if (path.modulation != QuestData.QuestModulation.StartTime)
				    {
				        id = path.id;
				    }
				    else
                    {
                        if (best > int.Parse((path.modulationStr.Split(':'))[0].Replace("00", "0")))
                        {
                            id = path.id;
                            best = int.Parse((path.modulationStr.Split(':'))[0].Replace("00", "0"));
                        }
				    }
				}
			}
			nids = nids.FindAll(y => QuestDataHelper.GetQuestById(y).type != QuestData.QuestType.TimeModulated || y == id);
        }

		return nids[UnityEngine.Random.Range(0, nids.Count)];
    }

    /// <summary>
    /// Chooses the smallest unheld, visible id above LastSceneryQuestId and saves it as the new
    /// mark. An unset mark (int.MaxValue) starts at 509, so with ids 505, 512 and 520 it returns
    /// 512.
    /// </summary>
    private static int SceneryQuestSelection(List<int> ids)
    {
        ids = ids.FindAll(x => UserDataStorage.CurrentQuests.Find(y => y.id == x) == null && QuestDataHelper.GetQuestById(x).hideInSelection == false);

        if (UserDataStorage.LastSceneryQuestId == int.MaxValue)
        {
            UserDataStorage.LastSceneryQuestId = 509;
        }

        var lastTen = int.MaxValue;

        for (var i = 0; i < ids.Count; i++)
        {
            if (ids[i] > UserDataStorage.LastSceneryQuestId && ids[i] < lastTen)
            {
                lastTen = ids[i];
            }
        }

        if (lastTen == int.MaxValue)
        {
            return -1;
        }
        UserDataStorage.LastSceneryQuestId = lastTen;
        return lastTen;
    }

    /// <summary>
    /// Works like the scenery selector with a starting mark of 2850, and also drops ids whose
    /// nextQuest chain already has an active quest.
    /// </summary>
    private static int EpicQuestSelection(List<int> ids)
    {
        var filteredIds = ids.FindAll(x => UserDataStorage.CurrentQuests.Find(y => y.id == x) == null && QuestDataHelper.GetQuestById(x).hideInSelection == false && !HasQuestFamily(x));

        var nextId = int.MaxValue;

        if (UserDataStorage.LastEpicQuestId == int.MaxValue)
        {
            UserDataStorage.LastEpicQuestId = 2850;
        }

        foreach (int i in filteredIds)
        {
            if (i > UserDataStorage.LastEpicQuestId && i < nextId)
            {
                nextId = i;
            }
        }

        if (nextId == int.MaxValue)
        {
            return -1;
        }
        UserDataStorage.LastEpicQuestId = nextId;
        return nextId;
    }

    /// <summary>
    /// Walks nextQuest links recursively until a link is 0 or -1 or its quest can't be found, and
    /// returns true as soon as a linked quest is current.
    /// </summary>
    private static bool HasQuestFamily(int id)
    {
        if (id == 0)
            return false;

        var currQuest = QuestDataHelper.GetQuestById(id);
        if (currQuest == null)
            return false;

        var nextId = currQuest.nextQuest;
        if ((nextId == -1) || (nextId == 0))
            return false;

        if (UserDataStorage.CurrentQuests.Find(y => y.id == nextId) != null)
            return true;

        return HasQuestFamily(nextId);
    }
    

    /// <summary>
    /// With no available quest tournament it returns -1. Otherwise it picks at random among unheld,
    /// visible, obtainable tournament quests in the lowest free category.
    /// </summary>
    private static int TournamentQuestSelection(List<int> ids)
    {
        if (UserDataStorage.HasAvailableTournament(JalviRo.TournamentType.QUEST) == false)
        {
            return -1;
        }

		var filteredIds = ids.FindAll(x => UserDataStorage.CurrentQuests.Find(y => y.id == x) == null && QuestDataHelper.GetQuestById(x).hideInSelection == false);

		var cat = 1;
		while (UserDataStorage.CurrentQuests.Find(y => y.metatype == QuestData.QuestMetatype.Tournament && (!y.isCompleted || y.type == QuestData.QuestType.TimeModulated) && !y.isFired && y.category == cat) != null)
		{
			cat++;
		}
		var nids = filteredIds.FindAll(y => QuestDataHelper.GetQuestById(y).metatype == QuestData.QuestMetatype.Tournament && QuestDataHelper.GetQuestById(y).category == cat && QuestDataHelper.GetQuestById(y).CanGet());
		if (nids.Count == 0)
		{
			return -1;
		}

	    return nids[UnityEngine.Random.Range(0, nids.Count)];
    }
}
