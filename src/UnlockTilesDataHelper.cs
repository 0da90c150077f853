/*
 * Reads a three-column tile grid from XML and sorts its cells into start tiles, top and bottom
 * locked tiles in unlock order, and a combined list. Each row is one tier, counted from 1, and its
 * three cells map to x = -2, -1 and 0. readTilesFromXML assigns all four lists together, and
 * reading any of them while it is null reruns ReadObjectsListFromXml. GetUnlockTileById turns an
 * unlock id into the next free locked tile.
 */
using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

public class UnlockTilesDataHelper : XMLHandler
{
    private static UnlockTilesDataHelper instance;
	public UnlockTilesDataHelper (bool read_xml = true)
	{
		_initPaths("XLS/Player/UnlockTiles.xlsx", "XML/UnlockTiles", path_in_streaming_assets: false);
		instance = this;
		if (read_xml)
		{
			ReadObjectsListFromXml();
		}

	}

    /// <summary>
    /// A fixed position, set here rather than read from the XML.
    /// </summary>
    public static Vector2 FriendWarlordPlace = new Vector2(-2, 3);
    
    private List<Vector2> _StartTiles;
    /// <summary>
    /// Any of the four list getters that finds its list null reloads all four at once through
    /// readTilesFromXML.
    /// </summary>
    public static List<Vector2> StartTiles
    {
        get
        {
            if (instance._StartTiles == null)
                instance.ReadObjectsListFromXml();
            return instance._StartTiles;
        }
    }

    private List<Vector2> _AllTiles;
    public static List<Vector2> AllTiles
    {
        get
        {
            if (instance._AllTiles == null)
                instance.ReadObjectsListFromXml();
            return instance._AllTiles;
        }
    }

    private List<Vector2> _TopLockedTiles;
    public static List<Vector2> TopLockedTiles
    {
        get
        {
            if (instance._TopLockedTiles == null)
                instance.ReadObjectsListFromXml();
            return instance._TopLockedTiles;
        }
    }

    private List<Vector2> _BottomLockedTiles;
    public static List<Vector2> BottomLockedTiles
    {
        get
        {
            if (instance._BottomLockedTiles == null)
                instance.ReadObjectsListFromXml();
            return instance._BottomLockedTiles;
        }
    }

    public override void SaveToXML()
    {
        MyDataTable data_table = Read_XLS(_xlsPath, "List_1");
        WriteDataTableToXml(data_table, _fullXmlPath);
    }

    // Overriden methods:
    public override void ReadObjectsListFromXml()
    {
        base.ReadObjectsListFromXml();
        readTilesFromXML();
    }

    private void readTilesFromXML()
    {
        List<ColumnItem> columns = new List<ColumnItem>();
        columns.Add(new ColumnItem("t-2", typeof(string)));
        columns.Add(new ColumnItem("t-1", typeof(string)));
        columns.Add(new ColumnItem("t0", typeof(string)));

        MyDataTable data_table = _readXml(columns, false);
        List<KeyValuePair<Vector2, string>> topTilesDict = new List<KeyValuePair<Vector2, string>>();
        List<KeyValuePair<Vector2, string>> bottomTilesDict = new List<KeyValuePair<Vector2, string>>();
        List<Vector2> startTiles = new List<Vector2>();
        List<Vector2> topTiles;
        List<Vector2> bottomTiles;
        List<Vector2> allTiles = new List<Vector2>();

        for (int i = 0; i < data_table.Rows.Count; i++)
        {
            MyDataRow row = data_table.Rows[i];
            // Tiers start at 1, so no grid cell can sit at (0,0), which lets Vector2.zero mean "no
            // tile" in GetUnlockTileById.
            int tier = i + 1;
            string item0 = row.ItemArray[0].ToString();
            string item1 = row.ItemArray[1].ToString();
            string item2 = row.ItemArray[2].ToString();


            // A cell containing "_t_" joins the top list and one containing "_b_" joins the bottom
            // list. Text without "u_", including an empty cell, makes a start tile, and "u_" text
            // with neither marker goes only to the combined list. For example, "u_t_4" becomes a
            // top tile with sort key 4.
            if (item0.Contains("_t_")) topTilesDict.Add(new KeyValuePair<Vector2, string>(new Vector2(-2, tier), item0));
            if (item0.Contains("_b_")) bottomTilesDict.Add(new KeyValuePair<Vector2, string>(new Vector2(-2, tier), item0));
            if (!item0.Contains("u_")) startTiles.Add(new Vector2(-2, tier));
            else if (!item0.Contains("_b_") && !item0.Contains("_t_")) allTiles.Add(new Vector2(-2, tier));

            if (item1.Contains("_t_")) topTilesDict.Add(new KeyValuePair<Vector2, string>(new Vector2(-1, tier), item1));
            if (item1.Contains("_b_")) bottomTilesDict.Add(new KeyValuePair<Vector2, string>(new Vector2(-1, tier), item1));
            if (!item1.Contains("u_")) startTiles.Add(new Vector2(-1, tier));
            else if (!item1.Contains("_b_") && !item1.Contains("_t_")) allTiles.Add(new Vector2(-1, tier));

            if (item2.Contains("_t_")) topTilesDict.Add(new KeyValuePair<Vector2, string>(new Vector2(0, tier), item2));
            if (item2.Contains("_b_")) bottomTilesDict.Add(new KeyValuePair<Vector2, string>(new Vector2(0, tier), item2));
            if (!item2.Contains("u_")) startTiles.Add(new Vector2(0, tier));
            else if (!item2.Contains("_b_") && !item2.Contains("_t_")) allTiles.Add(new Vector2(0, tier));
        }

        // Locked tiles are ordered by the integer after the last underscore, smallest first, so
        // index 0 is unlocked first. A suffix that is not a number makes Convert.ToInt32 throw
        // FormatException.
        topTilesDict.Sort((x, y) => (System.Convert.ToInt32(x.Value.Substring(x.Value.LastIndexOf("_") + 1)) - System.Convert.ToInt32(y.Value.Substring(y.Value.LastIndexOf("_") + 1))));
        bottomTilesDict.Sort((x, y) => (System.Convert.ToInt32(x.Value.Substring(x.Value.LastIndexOf("_") + 1)) - System.Convert.ToInt32(y.Value.Substring(y.Value.LastIndexOf("_") + 1))));
        topTiles = topTilesDict.ConvertAll<Vector2>(pair => pair.Key);
        bottomTiles = bottomTilesDict.ConvertAll<Vector2>(pair => pair.Key);


        _StartTiles = startTiles;
        _TopLockedTiles = topTiles;
        _BottomLockedTiles = bottomTiles;

        // The combined list is built as start, then top, then bottom, then plain "u_" cells, and
        // the result is passed through MyUtil.RemoveEquals.
        _AllTiles = new List<Vector2>();
        _AllTiles.AddRange(startTiles);
        _AllTiles.AddRange(topTiles);
        _AllTiles.AddRange(bottomTiles);
        _AllTiles.AddRange(allTiles);
        _AllTiles = MyUtil.RemoveEquals(_AllTiles);
    }

    /// <summary>
    /// id is 1-based and indexes the bottom and top lists alike. The bottom tile is returned unless
    /// the army already has it, then the top tile, then Vector2.zero if both are taken: id 2 checks
    /// BottomLockedTiles[1] and then TopLockedTiles[1]. An id of 0, or one past either list's
    /// length, throws ArgumentOutOfRangeException.
    /// </summary>
    public static Vector2 GetUnlockTileById(int id, List<Vector2> army_tiles)
    {
        int index = id - 1;
        Vector2 result = Vector2.zero;

        result = BottomLockedTiles[index];
        if (army_tiles.Contains(result))
        {
            result = TopLockedTiles[index];
        }
        if (army_tiles.Contains(result))
        {
            result = Vector2.zero;
        }

        return result;
    }



    /// <summary>
    /// Applies the same bottom, then top, then zero rule to a list of ObscuredVector2, converting
    /// the result back to Vector2 on return.
    /// </summary>
    public static Vector2 GetUnlockTileById(int id, List<ObscuredVector2> army_tiles)
    {
        int index = id - 1;
        ObscuredVector2 result = (ObscuredVector2)Vector2.zero;
        
        result = (ObscuredVector2)BottomLockedTiles[index];
        if (army_tiles.Contains(result))
        {
            result = (ObscuredVector2)TopLockedTiles[index];
        }
        if (army_tiles.Contains(result))
        {
            result = (ObscuredVector2)Vector2.zero;
        }
        
        return result;
    }
}
