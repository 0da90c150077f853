/*
 * Parses trial rows from XML into TrialeData objects, then builds the day's trial picks and level
 * lookups from that list. The constructor sets the static instance that the triale property reads,
 * and triale parses lazily when read_xml was false. GetTrialeById and CreateTrialesListForToday
 * return the result of Clone() rather than the cached entry itself.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;


public class TrialeDataHelper : XMLHandler
{
    private static TrialeDataHelper instance;

    public TrialeDataHelper(bool read_xml)
    {
        _initPaths("XLS/Player/Trials.xlsx", "XML/Trials", path_in_streaming_assets: false);
        instance = this;
        if (read_xml)
        {
            ReadObjectsListFromXml();
        }
    }

    private List<TrialeData> _triale;
    public static List<TrialeData> triale
    {
        get
        {
            if (instance._triale == null)
            {
                instance._triale = instance.ReadFromXML();
            }
            return instance._triale;
        }
    }

    public override void SaveToXML()
    {
        MyDataTable data_table = Read_XLS(_xlsPath, "List");
        WriteDataTableToXml(data_table, _fullXmlPath);
    }

    public override void ReadObjectsListFromXml()
    {
        base.ReadObjectsListFromXml();
        _triale = ReadFromXML();
    }

    /// <summary>
    /// Every row becomes a TrialeData; unlike the tournament and tutorial readers, rows with an
    /// empty first cell are not filtered out.
    /// </summary>
    private List<TrialeData> ReadFromXML()
    {
        List<ColumnItem> columns = new List<ColumnItem>
        {
            new ColumnItem("id", typeof(string)),
            new ColumnItem("type", typeof(string)),
            new ColumnItem("modulation", typeof(string)),
            new ColumnItem("pref_name", typeof(string)),
            new ColumnItem("times", typeof(string)),
            new ColumnItem("min_rank", typeof(string)),
            new ColumnItem("max_rank", typeof(string)),
            new ColumnItem("min_strength", typeof(string)),
            new ColumnItem("max_strength", typeof(string)),
            new ColumnItem("level", typeof(string)),
            new ColumnItem("place", typeof(string)),
            new ColumnItem("rules_type", typeof(string)),
            new ColumnItem("rules_modulation", typeof(string)),
            new ColumnItem("rules_modulation_count", typeof(string))
        };

        MyDataTable data_table = _readXml(columns, false);

        List<TrialeData> result = new List<TrialeData>();
        for (int i = 0; i < data_table.Rows.Count; i++)
        {
            MyDataRow row = data_table.Rows[i];

            TrialeData data = new TrialeData(row);
            result.Add(data);

        }

        return result;
    }

    /// <summary>
    /// Returns null when no trial has the id; the first match in list order wins.
    /// </summary>
    public static TrialeData GetTrialeById(int id)
    {
        TrialeData result = triale.Find(x => x.id == id);
        return result == null ? null : result.Clone();
    }

    /// <summary>
    /// The foreach converts each ObscuredInt to int, and ids with no matching trial are skipped, so
    /// the result can be shorter than ids.
    /// </summary>
    public static List<TrialeData> GetTrialesListByIds(List<ObscuredInt> ids)
    {
        List<TrialeData> result = new List<TrialeData>();

        foreach (int id in ids)
        {
            TrialeData data = GetTrialeById(id);

            if (data != null)
                result.Add(data);            
        }

        return result;
    }


    /// <summary>
    /// Each position from 1 to trials_position_count gets one trial, drawn at random from trials
    /// whose minRank..maxRank range includes the player's level, whose place contains that
    /// position, and whose location is not yet used today.
    /// </summary>
    public static List<TrialeData> CreateTrialesListForToday()
    {
        List<TrialeData> result = new List<TrialeData>();
        List<int> locIds = new List<int>();

        List<TrialeData> listToSelect = triale.FindAll(x => x.maxRank >= UserDataStorage.Level && x.minRank <= UserDataStorage.Level);

        int positionCount = Constants.trials_position_count;
        for (int pos = 1; pos <= positionCount; pos++)
        {
            List<TrialeData> tempTrialeList = listToSelect.FindAll(x =>x.place.Contains(pos) && !locIds.Contains(x.level.location_id));

            // Random.Range with int bounds excludes the maximum, so it only reaches Count when the
            // list is empty (Range(0,0) gives 0); then the first trial of the whole eligible list
            // is taken, even if its location is already used.
            int index = UnityEngine.Random.Range(0, tempTrialeList.Count);
            if (index >= tempTrialeList.Count)
            {
                tempTrialeList = listToSelect;
                index = 0;
            }

            // If no trial fits the player's level at all, this position is left out, and the
            // result has fewer entries than positionCount.
            if (index < tempTrialeList.Count)
            {
                result.Add(tempTrialeList[index].Clone());
                locIds.Add(tempTrialeList[index].level.location_id);
            }
        }

        return result;
    }

    /// <summary>
    /// Returns level_id minus one for the trial at location_id whose strength range holds
    /// curStreng. With no match, a strength above the last trial's max picks the last trial,
    /// otherwise the first: for ranges 0-10 and 11-20, a strength of 25 picks the second and -5
    /// picks the first. A location with no trials makes triales empty, and indexing it throws.
    /// </summary>
    public static int getLevelIndByLocAndStr(int location_id,int curStreng){
        List<TrialeData> triales = triale.FindAll(x => x.level.location_id == location_id);
        TrialeData data  = triales.Find(x => x.maxStrngth >= curStreng && x.minStrngth <= curStreng);

        if (data == null)
        {
            if(triales[triales.Count-1].maxStrngth < curStreng){
                data = triales[triales.Count - 1];
            }else{
                data = triales[0];
            }
        }

        return data.level.level_id - 1;
    }

    /// <summary>
    /// Uses the last trial at the location with level_id 1. Completion is true when completed times
    /// plus one reach times: times 3 and 2 completions give 3 &gt;= 3, so true. With no completion
    /// record it is true only when times is 1, and it is false when no such trial exists.
    /// </summary>
    public static bool isTrealCompledByLevel(int location_id)
    {
        bool res = false;
        TrialeData data = triale.FindLast(x => x.level.location_id == location_id&&x.level.level_id == 1);
        if(data!=null){
            MapLevelDataObscured levData = UserDataStorage.GetCompletedLevel(data.level, true);
            if(levData != null){
                int totralsaFenCount = levData.normal_completed_times + 1;
                res = totralsaFenCount >= data.times;
            }
            else
            {
                res = (data.times == 1);
            }
        }
        return res;
    }
}
