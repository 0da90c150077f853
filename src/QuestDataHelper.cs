/*
 * Loads quest definitions from the Quests sheet and keeps them both as a list and as a cache keyed
 * by quest id, which ReadFromXml rebuilds on every read. Static lookups go through the single
 * instance, loading lazily through quests when the constructor skipped the read. Lookups hand out
 * clones rather than the stored QuestData objects. Random selection filters by metatype, rank,
 * payment, unlocked level and the player's active quests, and then a caller-supplied delegate
 * picks the id.
 */
using System;
using System.Linq;
using System.Collections.Generic;

public class QuestDataHelper : XMLHandler
{
    private static QuestDataHelper _instance;

    private static Dictionary<int, QuestData> questCache = new Dictionary<int, QuestData>();

    private List<QuestData> _quests;
    public static List<QuestData> quests
    {
        get
        {
            // Loads on first access; the ?? assignment stores the list, so later reads skip the
            // XML.
            return _instance._quests ?? (_instance._quests = _instance.ReadFromXml());
        }
    }

    public QuestDataHelper(bool readXml)
    {
        _initPaths("XLS/Player/Quests.xlsx", "XML/Quests", false);
        _instance = this;

        if(readXml)
            ReadObjectsListFromXml();
    }

    public override void SaveToXML()
    {
        MyDataTable table = Read_XLS(_xlsPath, "List");
        WriteDataTableToXml(table, _fullXmlPath);
    }

    public sealed override void ReadObjectsListFromXml()
    {
        base.ReadObjectsListFromXml();
        _quests = ReadFromXml();
    }

    private List<QuestData> ReadFromXml()
    {
        // The cache is replaced rather than cleared, so each read starts from an empty cache.
        questCache = new Dictionary<int, QuestData>();

        var columns = new List<ColumnItem>
            {   new ColumnItem("id",            typeof (string))
            ,   new ColumnItem("metatype",      typeof (string))
            ,   new ColumnItem("type",          typeof (string))
            ,   new ColumnItem("value",         typeof (string))
            ,   new ColumnItem("modulation",    typeof (string))
            ,   new ColumnItem("modulation_str",typeof (string))
            ,   new ColumnItem("min_rank",      typeof (string))
            ,   new ColumnItem("max_rank",      typeof (string))
            ,   new ColumnItem("min_payment",   typeof (string))
            ,   new ColumnItem("max_payment",   typeof (string))
            ,   new ColumnItem("time",          typeof (string))
            ,   new ColumnItem("reward_name",   typeof (string))
            ,   new ColumnItem("reward_qty",    typeof (string))
            ,   new ColumnItem("next_quest",    typeof (string))
            ,   new ColumnItem("icon",          typeof (string))
            ,   new ColumnItem("atlas",         typeof (string))
            ,   new ColumnItem("category",      typeof (string))
            ,   new ColumnItem("hide_in_selection", typeof (string))
            };
        MyDataTable table = _readXml(columns);

        var quests = new List<QuestData>();
        foreach (var row in table.Rows)
        {
            // Each row is parsed by QuestData's own constructor, so the meaning of each column is
            // decided there.
            var quest = new QuestData(row);
            quests.Add(quest);
            // Duplicate ids in the sheet make Add throw ArgumentException.
            questCache.Add(quest.id, quest);
        }
        return quests;
    }

    public static QuestData GetQuestById(int id)
    {
        QuestData result = null;
        try
        {
            // Reading quests loads the cache first. A missing id throws here and is turned into a
            // null result.
            var loaded = quests;
            result = questCache[id];
        }
        catch (Exception e)
        {
        }

        // Callers receive the clone, never the cached object itself.
        return result != null ? result.clone : null;
    }

    public static QuestData GetRandomQuestByTypes(List<QuestData.QuestMetatype> types, QuestHandler.QuestChosingDelegate choosing)
    {
        var variants = quests.FindAll(x =>  types.Contains(x.metatype)
                                    &&  x.fitsByRank
                                    &&  x.fitsByPayment
                                    );
        variants = variants.FindAll(x => x.levelUnlocked);

        // Excludes quests the player already has, matched by id against
        // UserDataStorage.CurrentQuests.
        var curIds = UserDataStorage.CurrentQuests.ConvertAll(x => x.id);
        variants = variants.FindAll(x => !curIds.Contains(x.id));

        if (variants.Count == 0)
            return null;

        // The delegate receives only the candidate ids; if it returns an id outside that list, the
        // result is null.
        int id = choosing(variants.ConvertAll(x => x.id));
        var found = variants.Find(x => x.id == id);
        return found != null ? found.clone : null;
    }

    public static bool QuestHasFollower(int id)
    {
        // True when some quest names this id as its next quest.
        return quests.Find(x => x.nextQuest == id) != null;
    }
}
