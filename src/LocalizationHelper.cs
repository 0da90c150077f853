/*
 * Builds and reads per-language localization text files. SaveToXML reads the Localization.xlsx
 * sheet and writes one Localization_ file per language column, each row stored as key, colon and
 * value, with rows ended by a newline followed by the letter l. Reading loads only the current
 * language at startup and caches each language requested later through GetElementsByLanguage. Each
 * read briefly re-points the inherited path fields at the language file and then restores them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using System.Linq;

public class LocalizationHelper : XMLHandler
{
    public const string LOC_EXT = ".txt";
    public const string LOCALIZATION_FILE_NAME = "Localization";
    private const string KEY_COLUMN = "key";
    private const char KEY_SEPARATOR = ':';

	/// <summary>
	/// A value containing a newline followed by l would be split into separate rows when read back.
	/// </summary>
	private const string LINE_SEPARATOR = "\nl";


	private const int ROWS_IN_ONE_CONFIG = 1000;

    string _XLS_Path;

    private string XLS_Path
    { 
        get
        { 
            if (String.IsNullOrEmpty(_XLS_Path))
            {
                // Built from Application.dataPath once and cached; SaveToXmlByLanguages reads the
                // workbook from here rather than from _xlsPath.
                _XLS_Path = UnityEngine.Application.dataPath  + "/Resources_Excluded/XLS/Localization/Localization.xlsx";
            }
            return _XLS_Path;
        }
    }

	/// <summary>
	/// Files use the .txt extension; the target folder is Resources when save_to_resources is set
	/// or XmlHelpersInitializer.Load_Only_From_Resources is true, otherwise Resources_Excluded, and
	/// Config_Name is the xml argument without XML/.
	/// </summary>
	protected override void _initPaths (string xls, string xml, bool save_to_resources = false)
	{
		Config_Name = xml.Replace (@"XML/", string.Empty);
		string res_str = (save_to_resources || XmlHelpersInitializer.Load_Only_From_Resources) ? @"Resources" : @"Resources_Excluded";
		_xlsPath = ApplicationExt.dataPath + @"/Resources_Excluded/" + xls;
		_xmlPath = xml;
		_fullXmlPath = ApplicationExt.dataPath + @"/" + res_str + @"/" + xml + LOC_EXT;
		_deviceXmlPath = ApplicationExt.persistentDataPath + @"/" + xml + LOC_EXT;
		_deviceZipPath = ApplicationExt.persistentDataPath + @"/" + xml + @".zip";
	}

    public static LocalizationHelper instance;

    Dictionary<Language, Dictionary<string, string>> _localizeLanguages = new Dictionary<Language, Dictionary<string, string>>();

    public LocalizationHelper(bool read_xml)
    {
        instance = this;
        _initPaths("XLS/Localization/Localization.xlsx", "XML/Localization", false);        
        if (read_xml)
        {
            ReadObjectsListFromXml();        
        }
    }


    /// <summary>
    /// Saves to xml. 
    /// </summary>
    public override void SaveToXML()
    {
        SaveToXmlByLanguages();
    }

    void SaveToXmlByLanguages()
    {
        MyDataTable dataTable = Read_XLS(XLS_Path, "List_1");
        // Column 0 holds the keys, so language columns start at index 1; with columns key, en and
        // de this writes Localization_en.txt and Localization_de.txt into Resources.
        for (int j = 1; j < dataTable.Columns.Count; j++)
        {
            string curColumd = dataTable.Columns[j];
            List<string> columnsList = new List<string>() { KEY_COLUMN, curColumd };

            MyDataTable newTable = dataTable.GetSubtableByColumns(columnsList);

            _initPaths("XLS/Localization/Localization.xlsx", "XML/Localization_" + curColumd, true);
            WriteDataTableToXml(newTable, _fullXmlPath);
        }
        // Restores the base Localization paths, from which ReadElementsByLanguage derives each
        // language path.
        _initPaths("XLS/Localization/Localization.xlsx", "XML/Localization", false);
    }

    /// <summary>
    /// Writes the data table to xml. This class override is for joining two cells (key+value)
    /// </summary>
    /// <param name="table">Table.</param>
    protected override void WriteDataTableToXml(MyDataTable table, string save_path)
    {
		string newDictString = string.Empty;
		foreach (MyDataRow row in table.Rows)
		{
			// A key containing a colon would be cut at its first colon on reading, since
			// ReadElementsByLanguage splits at the first separator.
			string curLocalizeString = row.ItemArray[0].ToString() + KEY_SEPARATOR + row.ItemArray[1].ToString() + LINE_SEPARATOR;
			newDictString += curLocalizeString;
		}

		SaveXmlString (newDictString, save_path);
    }

    /// <summary>
    /// Reads the objectsDictionary from xml.
    /// </summary>
    public override void ReadObjectsListFromXml()
    {
		JalviRo.LogTimeString("[0000ff]LocalizationHelper ReadObjectsListFromXml Start[-]");

		base.ReadObjectsListFromXml();

		// The cache is reset and only the current language is read now; other languages load on
		// their first request.
		Localization.instance.InitLanguagesToIncludeFromConstants ();
        _localizeLanguages = new Dictionary<Language, Dictionary<string, string>>();
		GetElementsByLanguage(Localization.instance.currentLanguage, false);

		JalviRo.LogTimeString("[0000ff]LocalizationHelper ReadObjectsListFromXml End[-]");
    }

	public Dictionary<string, string> GetElementsByLanguage(Language lan, bool fromLocal)
    {
        Dictionary<string, string> res;

        // The first request for a language reads and caches it; later calls return the cached
        // dictionary whatever fromLocal says.
        bool contains = _localizeLanguages.TryGetValue(lan, out res);
		if (!contains) {
			res = ReadElementsByLanguage (lan, fromLocal);
			_localizeLanguages.Add (lan, res);
		}

        return res;
    }

	Dictionary<string, string> ReadElementsByLanguage(Language lan, bool fromLocal)
    {
		Dictionary<string, string> localizationDict = new Dictionary<string, string>();

		// _readXmlText reads through the inherited path fields, so they are saved here, swapped to
		// the language file, and restored at the end so the base paths stay intact.
		string old_xmlPath = this._xmlPath;
		string old_fullXmlPath = this._fullXmlPath;
		string old_deviceXmlPath = this._deviceXmlPath;
		string old_deviceZipPath = this._deviceZipPath;
		string old_Config_Name = this.Config_Name;


        string lanColumn = Localization.GetColumnByLanguage(lan);

        string config_name = "Localization_" + lanColumn;

		// Every occurrence of Localization in each path becomes Localization_ plus the column, so
		// .../XML/Localization.txt becomes .../XML/Localization_<column>.txt.
		_xmlPath = old_xmlPath.Replace(LOCALIZATION_FILE_NAME, config_name);
		_fullXmlPath = old_fullXmlPath.Replace(LOCALIZATION_FILE_NAME, config_name);
		_deviceXmlPath = old_deviceXmlPath.Replace(LOCALIZATION_FILE_NAME, config_name);
		_deviceZipPath = old_deviceZipPath.Replace(LOCALIZATION_FILE_NAME, config_name);
		Config_Name = config_name;

		string xmlText = _readXmlText(fromLocal, false);

		string[] localizationTextArray = xmlText.Split(new string[] { LINE_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries);
		foreach(string localizeString in localizationTextArray)
		{
			// Splitting into at most two parts keeps colons inside values: greet:Hi: there gives
			// key greet and value Hi: there.
			string[] localizeArray = localizeString.Split(new char[]{KEY_SEPARATOR}, 2);
			if(localizeArray.Length > 1)
			{
				string key = localizeArray[0];
				string value = localizeArray[1];
				// The two characters backslash and n in a value become a real line break.
				value = value.Replace("\\n", System.Environment.NewLine);
				// For a repeated key the first value is kept and the later one is only logged.
				if(localizationDict.ContainsKey(key))
				{
					Debug.LogError("localizationDict.ContainsKey " + key);
				}
				else
				{
					localizationDict.Add(key, value);
				}
			}
			else
			{
				Debug.LogError("Cant split string: " + localizeString);
			}
		}

		_xmlPath = old_xmlPath;
		_fullXmlPath = old_fullXmlPath;
		_deviceXmlPath = old_deviceXmlPath;
		_deviceZipPath = old_deviceZipPath;
		Config_Name = old_Config_Name;

		return localizationDict;
    }

    /// <summary>
    /// Fetches the localization tables and only logs how many arrived; nothing is written.
    /// </summary>
    public static void DownloadLocalizationFromGoogleSheets()
    {
		string configPath = "YOUR_GOOGLE_SHEET_ID";
        List<MyDataTable> loc_tables = GoogleSheetsHelper.GetLocalizationTables(configPath);
        Debug.Log("loc_tables " + loc_tables.Count);
    }
}
