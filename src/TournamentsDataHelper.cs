/*
 * Reads tournament event rows from XML, groups them into TournamentData objects by event id, and
 * answers lookups by current server time or by start date. The constructor stores itself in a
 * static field, and every static query reads through that field, so an instance must be built
 * before any static method runs. The list is filled at construction when read_xml is true, or on
 * first access through TournamentDataItems otherwise. SaveToXML reads sheet "List_1" from _xlsPath
 * and hands that table to WriteDataTableToXml with _fullXmlPath.
 */
using UnityEngine;
using System.Collections.Generic;

public class TournamentsDataHelper : XMLHandler
{
	/// <summary>
	/// Holds the most recently constructed helper; every static member goes through it, so calling
	/// one before any constructor has run throws NullReferenceException.
	/// </summary>
	private static TournamentsDataHelper instance;

	private List<TournamentData> _TournamentDataItems;
	/// <summary>
	/// Parses only while the backing list is null; an empty parse result stays cached and is not
	/// read again.
	/// </summary>
	private static List<TournamentData> TournamentDataItems
	{
		get
		{
			if (instance._TournamentDataItems == null)
				instance._TournamentDataItems = instance.ReadFromXML ();
			return instance._TournamentDataItems;
		}
	}

	public TournamentsDataHelper(bool read_xml)
	{
        _initPaths("XLS/Events.xlsx", "XML/Events", false);
		instance = this;
		if (read_xml)
			ReadObjectsListFromXml();
	}	

	void InitThisPath()
	{
        _initPaths("XLS/Events.xlsx", "XML/Events", false);
	}

	public override void SaveToXML()
	{
		MyDataTable data_table = Read_XLS (_xlsPath, "List_1");
		WriteDataTableToXml(data_table, _fullXmlPath);
	}

	public override void ReadObjectsListFromXml()
	{
		base.ReadObjectsListFromXml ();
		_TournamentDataItems = ReadFromXML();
	}

	/// <summary>
	/// Several rows may share one event_id, so rows are grouped per id and each TournamentData
	/// receives its whole group.
	/// </summary>
	private List<TournamentData> ReadFromXML(string path = "")
	{
		List<ColumnItem> columns = new List<ColumnItem>();
		columns.Add (new ColumnItem ("event_id", typeof(string)));
		columns.Add (new ColumnItem ("is_release", typeof(string)));
		columns.Add (new ColumnItem ("name", typeof(string)));
		columns.Add (new ColumnItem ("value", typeof(string)));
		columns.Add (new ColumnItem ("rt_before_top", typeof(string)));
		columns.Add (new ColumnItem ("rv_before_top", typeof(string)));
		columns.Add (new ColumnItem ("rt_top", typeof(string)));
		columns.Add (new ColumnItem ("rv_top", typeof(string)));
        columns.Add (new ColumnItem("rt_before_top_final", typeof(string)));
        columns.Add (new ColumnItem("rv_before_top_final", typeof(string)));
		columns.Add (new ColumnItem ("rt_top_final", typeof(string)));
		columns.Add (new ColumnItem ("rv_top_final", typeof(string)));
		columns.Add (new ColumnItem ("rt_extra", typeof(string)));
		columns.Add (new ColumnItem ("rv_extra", typeof(string)));
		columns.Add (new ColumnItem ("rt_extra_final", typeof(string)));
		columns.Add (new ColumnItem ("rv_extra_final", typeof(string)));
		columns.Add (new ColumnItem ("top_panel_color", typeof(string)));
			
		MyDataTable data_table = _readXml(columns, path: path);

		List<TournamentData> result = new List<TournamentData>();

        Dictionary<int, List<MyDataRow>> dict = new Dictionary<int, List<MyDataRow>>();
        Dictionary<int, bool> release_dict = new Dictionary<int, bool>();
		for (int i = 0; i < data_table.Rows.Count; i++)
		{
			MyDataRow row = data_table.Rows[i];
			// Rows with an empty first cell are skipped; a non-numeric event_id makes int.Parse
			// throw.
			if (!string.IsNullOrEmpty(row.ItemArray[0].ToString()))
			{
                string id_str = row.GetValueByColumn("event_id").ToString();
                int id = int.Parse(id_str);

                // The first row seen for an id creates a list holding that row.
                // Later rows with the same id are appended.
                if (dict.ContainsKey(id))
                {
                    List<MyDataRow> rows = dict[id];
                    if (rows == null)
                        rows = new List<MyDataRow>();
                    
                    rows.Add(row);
                }
                else
                {
                    dict.Add(id, new List<MyDataRow> { row });
                }

                // The release flag comes from the first row seen for an id, and only the exact
                // text "1" counts: rows for id 5 marked "1" and then "0" give true.
                if (!release_dict.ContainsKey(id))
                {
                    string str = row.GetValueByColumn("is_release").ToString();
                    bool is_release = str == "1";
                    release_dict.Add(id, is_release);
                }
			}		
		}

		foreach (var pair in dict)
		{
			int id = pair.Key;
            List<MyDataRow> rows = pair.Value;


            TournamentData datas = new TournamentData(id, release_dict[id], rows);
			result.Add(datas);
		}

		// GetLastTournament relies on this ascending date_end order to return the latest-ending
		// event, and it makes GetActualTournament prefer the earliest-ending of overlapping
		// events.
		result.Sort((x, y) => x.date_end.CompareTo(y.date_end));

		// With this setting on, entries whose is_release is false are dropped from the cached
		// list.
		if (GameSettings.USER_RELEASE_SERVER_URL)
		{
			result = result.FindAll(x => x.is_release);
		}


		return result;
	}

	/// <summary>
	/// The value -1 means no tournament covers the current server time.
	/// </summary>
	public static int GetActualTournamentId ()
	{
		int result = -1;
		TournamentData td = GetActualTournament ();		
		if (td != null)
		{
			result = td.id;
		}

		return result;
	}

    /// <summary>
    /// Both ends of the date range are inclusive and server time is used; TournamentType.NO accepts
    /// any type, and null is returned when nothing matches.
    /// </summary>
    public static TournamentData GetActualTournament(JalviRo.TournamentType tournament_type = JalviRo.TournamentType.NO)
	{
		TournamentData result = null;

		System.DateTime now = UserDataStorage.serverNowTime;

		for (int i = 0; i < TournamentDataItems.Count; i++)
		{
			if (TournamentDataItems[i].date_start <= now && now <= TournamentDataItems[i].date_end)
			{
                bool is_right_type = tournament_type == JalviRo.TournamentType.NO || tournament_type == TournamentDataItems[i].tournament_type;
                if (is_right_type)
                {
                    result = TournamentDataItems[i];
                    break;
                }
			}
		}			

		return result;
	}

	/// <summary>
	/// Only calendar dates are compared, so any time of day on the same date matches; the first hit
	/// in date_end order wins, and null is returned if there is none.
	/// </summary>
	public static TournamentData GetTournamentByStartDate(System.DateTime date_start)
	{
		TournamentData result = null;
		
		for (int i = 0; i < TournamentDataItems.Count; i++)
		{
			if (TournamentDataItems[i].date_start.Date == date_start.Date)
			{
				result = TournamentDataItems[i];
				break;
			}
		}			
		
		return result;
	}

	/// <summary>
	/// An empty list makes the index -1, and the indexer throws ArgumentOutOfRangeException.
	/// </summary>
	public static TournamentData GetLastTournament ()
	{
		return TournamentDataItems[TournamentDataItems.Count - 1];
	}
}
