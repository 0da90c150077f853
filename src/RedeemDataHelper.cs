/*
 * Loads redeem codes from the RedeemData sheet and answers static lookups by screen position or by
 * code. The list is kept in a static field and reloaded whenever it is null or empty, so the
 * lookups need a constructed helper. Each lookup returns the first match in sheet order, combining
 * the position or code with the time and collection state that RedeemData computes.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;

using Redeem;

public class RedeemDataHelper : XMLHandler
{
    private static RedeemDataHelper _instance;

    private static List<RedeemData> _redeems;
    private static List<RedeemData> redeems
    {
        get
        {
            // An empty list counts as not loaded, so a sheet without valid rows is read again on
            // every access.
            if (_redeems == null || _redeems.Count == 0)
            {
                _redeems = _instance.LoadRedeemData();
            }
            return _redeems;
        }
    }

    public RedeemDataHelper(bool readXml)
    {
        _initPaths("XLS/Player/RedeemData.xlsx", "XML/RedeemData", false);
        _instance = this;
        if (readXml)
        {
            ReadObjectsListFromXml();
        }
    }

    public override void SaveToXML()
    {
        MyDataTable table = Read_XLS(_xlsPath, "List_1");
        WriteDataTableToXml(table, _fullXmlPath);
    }
    public sealed override void ReadObjectsListFromXml()
    {
        base.ReadObjectsListFromXml();
        _redeems = _instance.LoadRedeemData();
    }

    public static RedeemData GetNearestRedeemInPosition(VisualPosition pos)
    {
        // Gives the first active, uncollected code for this position, or null when none matches.
        return redeems.Find(x => x.position == pos && x.isActual && !x.isCollected);
    }

    public static RedeemData GetComingRedeemInPosition(VisualPosition pos)
    {
        return redeems.Find(x => x.position == pos && x.isComing);
    }

    public static RedeemData GetFiredRedeemInPosition(VisualPosition pos)
    {
        return redeems.Find(x => x.position == pos && x.isFired);
    }

    public static RedeemData TryGetRedeemByCode(string code)
    {
        // Needs an exact, case-sensitive match on the code, and only while the code is active and
        // not yet collected.
        return redeems.Find(x => x.code == code && x.isActual && !x.isCollected);
    }

    private List<RedeemData> LoadRedeemData()
    {
        // Dates are parsed with French culture, so the sheet writes the day before the month.
        var ci = new System.Globalization.CultureInfo("fr-FR");
        var columns = new List<ColumnItem>
            {   new ColumnItem("code",	       typeof (string))
            ,   new ColumnItem("startDate",	   typeof (string))
            ,   new ColumnItem("endDate",      typeof (string))
            ,   new ColumnItem("position",     typeof (string))
            ,   new ColumnItem("origin",       typeof (string))
            ,   new ColumnItem("rewardType",   typeof (string))
            ,   new ColumnItem("rewardQty",    typeof (string))
            ,   new ColumnItem("isUnique",     typeof (string))
            ,   new ColumnItem("daysOfWeek",   typeof (string))
            };

        var table = _readXml(columns);

        var redeem = new List<RedeemData>();

        foreach (var row in table.Rows)
        {
            // Rows missing a code, start date or end date are skipped. The other cells are read by
            // position and must parse, or Parse throws.
            bool is_redeem = !String.IsNullOrEmpty(row.ItemArray[0].ToString())
                          && !String.IsNullOrEmpty(row.ItemArray[1].ToString())
                          && !String.IsNullOrEmpty(row.ItemArray[2].ToString());
            if (!is_redeem)
                continue;

            string code = row.ItemArray[0].ToString();
            DateTime startDate = DateTime.Parse(row.ItemArray[1].ToString(), ci);
            DateTime endDate = DateTime.Parse(row.ItemArray[2].ToString(), ci);
            VisualPosition position = GetPositionByString(row.ItemArray[3].ToString());
            OriginType origin = GetOriginByString(row.ItemArray[4].ToString());
            string type = row.ItemArray[5].ToString();
            int qty = int.Parse(row.ItemArray[6].ToString());
            // Only the exact text 1 marks a code as unique.
            bool isUni = row.ItemArray[7].ToString() == "1";
            // Days are a semicolon-separated list of DayOfWeek numbers.
            var days = MyUtil.StringToIntList(row.ItemArray[8].ToString(), ';');

            LevelReward reward = new LevelReward();

            // Types that start with monster_ use the (type, qty) constructor; every other type
            // uses (qty, type).
            if (type.StartsWith("monster_"))
                reward = new LevelReward(type, qty);
            else
                reward = new LevelReward(qty, type);

            RedeemData redeemData = new RedeemData
            {
                code = code,
                startTime = startDate,
                endTime = endDate,
                position = position,
                origin = origin,
                reward = reward.Clone(),
                isUnique = isUni,
                WorkingDaysOfWeek = days
            };
            // Sets is_elite on the clone stored in RedeemData, not on the local reward.
            redeemData.reward.is_elite = true;
            redeem.Add(redeemData);
        }

        return redeem;
    }

    VisualPosition GetPositionByString(string str)
    {
        switch (str)
        {
            case "left":
                return VisualPosition.Left;
            case "right":
                return VisualPosition.Right;
            // Any other text, including an empty cell, maps to VisualPosition.None.
            default:
                return VisualPosition.None;
        }
    }

    private static OriginType GetOriginByString(string str)
    {
        switch (str)
        {
            case "facebook":
                return OriginType.Facebook;
            case "twitter":
                return OriginType.Twitter;
            // Any other text, including an empty cell, maps to OriginType.None.
            default:
                return OriginType.None;
        }
    }
}
