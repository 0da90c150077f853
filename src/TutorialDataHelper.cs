/*
 * Reads tutorial step rows from XML and fills one TutorialData per row by switching on each
 * column's name. allTutorials reads through the static instance set by the constructor; when
 * nothing is cached it runs the full ReadObjectsListFromXml, base step included, not just the
 * parse. Numeric columns use Convert.ToInt32, flag columns compare against "1", and trigger
 * columns go through TutorialListener.GetTriggersByString.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialDataHelper : XMLHandler
{
    private static TutorialDataHelper instance;

    public TutorialDataHelper(bool read_xml)
    {
        _initPaths("XLS/Player/Tutorial.xlsx", "XML/Tutorial", path_in_streaming_assets: false);
        instance = this;
        if (read_xml)
        {
            ReadObjectsListFromXml();
        }
    }

    private List<TutorialData> _allTutorials;

    /// <summary>
    /// Only a null list triggers a reload; an empty list parsed from a file with no rows stays
    /// cached.
    /// </summary>
    public static List<TutorialData> allTutorials
    {
        get
        {
            if (instance._allTutorials == null)
            {
                instance.ReadObjectsListFromXml();
            }
            return instance._allTutorials;
        }
    }

    /// <summary>
    /// Reads sheet "List_1" from _xlsPath and hands the table to WriteDataTableToXml with
    /// _fullXmlPath, producing the file ReadFromXML parses later.
    /// </summary>
    public override void SaveToXML()
    {
        MyDataTable data_table = Read_XLS(_xlsPath, "List_1");
        WriteDataTableToXml(data_table, _fullXmlPath);
    }

    public override void ReadObjectsListFromXml()
    {
        base.ReadObjectsListFromXml();
        _allTutorials = ReadFromXML();
    }

    /// <summary>
    /// The column list passed to _readXml names the columns that the switch below recognises.
    /// </summary>
    private List<TutorialData> ReadFromXML()
    {
        List<ColumnItem> columns = new List<ColumnItem>();
        columns.Add(new ColumnItem("id", typeof(string)));
        columns.Add(new ColumnItem("step", typeof(string)));
        columns.Add(new ColumnItem("start_triggers", typeof(string)));
        columns.Add(new ColumnItem("show_triggers", typeof(string)));
        columns.Add(new ColumnItem("hide_triggers", typeof(string)));
        columns.Add(new ColumnItem("step_triggers", typeof(string)));
        columns.Add(new ColumnItem("step_back_triggers", typeof(string)));
        columns.Add(new ColumnItem("info", typeof(string)));
        columns.Add(new ColumnItem("forward_blocked", typeof(string)));
        columns.Add(new ColumnItem("save_blocked", typeof(string)));
        columns.Add(new ColumnItem("game_progress_start", typeof(string)));
        columns.Add(new ColumnItem("game_progress_step", typeof(string)));
        columns.Add(new ColumnItem("start_sound", typeof(string)));
        columns.Add(new ColumnItem("step_sound", typeof(string)));
        columns.Add(new ColumnItem("first_level_block", typeof(string)));
        columns.Add(new ColumnItem("last_level_block", typeof(string)));
        columns.Add(new ColumnItem("dark_forward", typeof (string)));


        MyDataTable data_table = _readXml(columns, false);

        List<TutorialData> result = new List<TutorialData>();

        for (int i = 0; i < data_table.Rows.Count; i++)
        {
            MyDataRow row = data_table.Rows[i];
            // Rows with an empty first cell are skipped and produce no TutorialData.
            if (!string.IsNullOrEmpty(row.ItemArray[0].ToString()))
            {
                TutorialData tdata = new TutorialData();

                // The column name is taken by position from data_table.Columns, so this relies on
                // Columns and ItemArray being in the same order; a column missing from the switch
                // is ignored, and its field keeps the default value of TutorialData.
                for (int j = 0; j < row.ItemArray.Length; j++)
                {
                    string column_name = data_table.Columns[j];
                    // A null cell and an empty cell both become string.Empty, so the empty checks
                    // below treat them the same way.
                    string item_value = row.ItemArray[j] != null && row.ItemArray[j].ToString() != string.Empty ? row.ItemArray[j].ToString() : string.Empty;

                    switch (column_name)
                    {
                        case "id":
                            // An empty id or step becomes 0. Text that is
                            // not a number throws.
                            tdata.id = item_value == string.Empty ? 0 : System.Convert.ToInt32(item_value);
                            break;
                        case "step":
                            tdata.stepNum = item_value == string.Empty ? 0 : System.Convert.ToInt32(item_value);
                            break;
                        case "start_triggers":
                            // Trigger text goes to GetTriggersByString as is, including empty text
                            // for rows with no triggers.
                            tdata.startTriggers = TutorialListener.GetTriggersByString(item_value);
                            break;
                        case "show_triggers":
                            tdata.showTriggers = TutorialListener.GetTriggersByString(item_value);
                            break;
                        case "hide_triggers":
                            tdata.hideTriggers = TutorialListener.GetTriggersByString(item_value);
                            break;
                        case "step_triggers":
                            tdata.stepTriggers = TutorialListener.GetTriggersByString(item_value);
                            break;
                        case "step_back_triggers":
                            tdata.stepBackTriggers = TutorialListener.GetTriggersByString(item_value);
                            break;
                        case "info":
                            // Flag columns are true only for the exact text "1"; values such as
                            // "true", "yes" or "2" give false.
                            tdata.infoEnabled = item_value == "1";
                            break;
                        case "forward_blocked":
                            tdata.forwardBlocked = item_value == "1";
                            break;
                        case "save_blocked":
                            tdata.saveBlocked = item_value == "1";
                            break;
                        // Progress and sound columns are stored as raw text, with empty cells kept
                        // as string.Empty.
                        case "game_progress_start":
                            tdata.StartTutorGameProgress = item_value;
                            break;
                        case "game_progress_step":
                            tdata.StepTutorGameProgress = item_value;
                            break;
                        case "start_sound":
                            tdata.StartSound = item_value;
                            break;
                        case "step_sound":
                            tdata.StepSound = item_value;
                            break;

                        case "first_level_block":
                            // Empty level block bounds become -1, whereas an empty id or step
                            // becomes 0. Non-numeric text throws FormatException, and numbers
                            // outside the int range throw OverflowException.
                            tdata.first_level_block = item_value == string.Empty ? -1 : System.Convert.ToInt32(item_value);
                            break;
                        case "last_level_block":
                            tdata.last_level_block = item_value == string.Empty ? -1 : System.Convert.ToInt32(item_value);
                            break;
                        case "dark_forward":
                            tdata.darkForward = item_value == "1";
                            break;
                    }
                }
                result.Add(tdata);
            }
        }

        return result;
    }

}
