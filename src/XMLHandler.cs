using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

/// <summary>
/// One table: named columns, one row per record. Rows share the table's column list.
/// </summary>
public class MyDataTable
{
	public List<string> Columns;
	public List<MyDataRow> Rows = new List<MyDataRow>();

	public MyDataTable() : this(new List<string>()) { }

	public MyDataTable(List<string> columns)
	{
		Columns = columns;
	}

	public MyDataRow LoadDataRow(object[] values)
	{
		MyDataRow row = new MyDataRow(this, values);
		Rows.Add(row);
		return row;
	}

	public MyDataTable GetSubtableByColumns(List<string> columns)
	{
		MyDataTable table = new MyDataTable(columns);
		foreach (MyDataRow row in Rows)
			table.LoadDataRow(columns.ConvertAll<object>(c => row.GetValueByColumn(c)).ToArray());
		return table;
	}
}

public class MyDataRow
{
	readonly MyDataTable _table;
	public object[] ItemArray;

	public MyDataRow(MyDataTable table, object[] values)
	{
		_table = table;
		ItemArray = values;
	}

	public string[] Columns { get { return _table.Columns.ToArray(); } }

	public object GetValueByColumn(string column)
	{
		int i = _table.Columns.IndexOf(column);
		return i < 0 || i >= ItemArray.Length ? null : ItemArray[i];
	}

	public void SetValueByColumn(string column, object value)
	{
		ItemArray[_table.Columns.IndexOf(column)] = value;
	}
}

/// <summary>
/// Base of every config helper. A config XML/&lt;name&gt; is read from its device copy under
/// Application.persistentDataPath (written by server updates) or else from Resources. The file is
/// &lt;Table&gt;&lt;Row&gt;&lt;column&gt;value&lt;/column&gt;...&lt;/Row&gt;...&lt;/Table&gt;; a column
/// missing from a row reads as "". Patches are configs named &lt;name&gt;_patch_&lt;tag&gt; on hand,
/// used in name order.
/// </summary>
public class XMLHandler
{
	public class ColumnItem
	{
		public string Name;
		public Type ColumnType;

		public ColumnItem(string name, Type type)
		{
			Name = name;
			ColumnType = type;
		}
	}

	const string TABLE = "Table";
	const string ROW = "Row";
	const string PATCH = "_patch_";

	public string Config_Name;
	protected string _xlsPath;
	protected string _xmlPath;
	protected string _fullXmlPath;
	protected string _deviceXmlPath;
	protected string _deviceZipPath;

	protected virtual void _initPaths(string xls, string xml, bool save_to_resources)
	{
		Config_Name = xml.Replace(@"XML/", string.Empty);
		string res_str = (save_to_resources || XmlHelpersInitializer.Load_Only_From_Resources) ? @"Resources" : @"Resources_Excluded";
		_xlsPath = Application.dataPath + @"/Resources_Excluded/" + xls;
		_xmlPath = xml;
		_fullXmlPath = Application.dataPath + @"/" + res_str + @"/" + xml + XmlHelpersInitializer.ConfigExt;
		_deviceXmlPath = Application.persistentDataPath + @"/" + xml + XmlHelpersInitializer.ConfigExt;
		_deviceZipPath = Application.persistentDataPath + @"/" + xml + @".zip";
	}

	/// <summary>
	/// Form used by most helpers (all pass false for both flags).
	/// </summary>
	protected void _initPaths(string xls_path, string xml_file_name, bool isPatch = false, bool path_in_streaming_assets = false)
	{
		_initPaths(xls_path, xml_file_name, false);
	}

	public virtual void ReadObjectsListFromXml() { }

	/// <summary>
	/// Editor export from the spreadsheet. This build has no spreadsheet reader.
	/// </summary>
	public virtual void SaveToXML()
	{
		WriteDataTableToXml(Read_XLS(_xlsPath, "List_1"), _fullXmlPath);
	}

	protected virtual MyDataTable Read_XLS(string path, string table_name)
	{
		throw new NotSupportedException("Spreadsheet " + path + " (" + table_name + "): this build reads configs from XML only");
	}

	protected virtual void WriteDataTableToXml(MyDataTable table, string save_path)
	{
		XmlDocument doc = new XmlDocument();
		XmlElement root = doc.CreateElement(TABLE);
		doc.AppendChild(root);
		foreach (MyDataRow row in table.Rows)
		{
			XmlElement xrow = doc.CreateElement(ROW);
			for (int i = 0; i < table.Columns.Count && i < row.ItemArray.Length; i++)
			{
				string value = Convert.ToString(row.ItemArray[i]);
				if (string.IsNullOrEmpty(value))
					continue;
				XmlElement cell = doc.CreateElement(table.Columns[i]);
				cell.InnerText = value;
				xrow.AppendChild(cell);
			}
			root.AppendChild(xrow);
		}
		SaveXmlString(doc.OuterXml, save_path);
	}

	protected void SaveXmlString(string text, string save_path)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(save_path));
		File.WriteAllText(save_path, text);
	}

	/// <summary>
	/// Text of this config: the file at _fullXmlPath when forced, else the device copy (unless
	/// reading from Resources only), else the Resources copy. Null when there is none.
	/// </summary>
	protected string _readXmlText(bool from_resources, bool force_from_xml_path)
	{
		if (force_from_xml_path)
			return File.Exists(_fullXmlPath) ? File.ReadAllText(_fullXmlPath) : null;
		return ReadConfigText(_xmlPath, _deviceXmlPath, from_resources);
	}

	static string ReadConfigText(string xml, string device_path, bool from_resources)
	{
		if (!from_resources && !XmlHelpersInitializer.Load_Only_From_Resources && File.Exists(device_path))
			return File.ReadAllText(device_path);
		TextAsset asset = Resources.Load(xml) as TextAsset;
		return asset == null || string.IsNullOrEmpty(asset.text) ? null : asset.text;
	}

	/// <summary>
	/// Reads this config (or the config named by path, e.g. a patch) into a table with the given
	/// columns. A missing config throws, except when forced to the file at _fullXmlPath (null then).
	/// </summary>
	protected MyDataTable _readXml(List<ColumnItem> columns, bool from_resources = false, string table_name = "", bool force_from_xml_path = false, string path = "")
	{
		string text = string.IsNullOrEmpty(path)
			? _readXmlText(from_resources, force_from_xml_path)
			: ReadConfigText(path, Application.persistentDataPath + "/" + path + XmlHelpersInitializer.ConfigExt, from_resources);
		if (text == null)
		{
			if (force_from_xml_path)
				return null;
			throw new FileNotFoundException("Config " + (string.IsNullOrEmpty(path) ? _xmlPath : path) + " not found");
		}
		MyDataTable table = new MyDataTable(columns.ConvertAll(c => c.Name));
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(text);
		foreach (XmlNode xrow in doc.DocumentElement.ChildNodes)
		{
			if (xrow.NodeType != XmlNodeType.Element)
				continue;
			object[] values = new object[columns.Count];
			for (int i = 0; i < columns.Count; i++)
			{
				XmlNode cell = xrow[columns[i].Name];
				values[i] = cell == null ? string.Empty : cell.InnerText;
			}
			table.LoadDataRow(values);
		}
		return table;
	}

	/// <summary>
	/// Rows of this config with the given columns, skipping rows whose first column is empty.
	/// </summary>
	protected List<MyDataRow> _readRows(params string[] columns)
	{
		MyDataTable table = _readXml(new List<string>(columns).ConvertAll(c => new ColumnItem(c, typeof(string))));
		return table.Rows.FindAll(r => !string.IsNullOrEmpty(r.ItemArray[0].ToString()));
	}

	/// <summary>
	/// The patch configs of this config on hand (Resources or device copy), as XML paths in name order.
	/// </summary>
	protected List<string> GetPathcesToUse()
	{
		SortedSet<string> names = new SortedSet<string>(StringComparer.Ordinal);
		List<string> folders = new List<string> { Path.Combine(Application.dataPath, "Resources", "XML") };
		if (!XmlHelpersInitializer.Load_Only_From_Resources)
			folders.Add(Path.Combine(Application.persistentDataPath, "XML"));
		foreach (string folder in folders)
			if (Directory.Exists(folder))
				foreach (string file in Directory.GetFiles(folder, Config_Name + PATCH + "*" + XmlHelpersInitializer.ConfigExt))
					names.Add(@"XML/" + Path.GetFileNameWithoutExtension(file));
		return new List<string>(names);
	}

	protected bool PatchRequired()
	{
		return GetPathcesToUse().Count > 0;
	}
}

namespace XmlUtil
{
	public static class XmlUtility
	{
		public static string Obj2XmlStr(object obj)
		{
			StringWriter writer = new StringWriter();
			new XmlSerializer(obj.GetType()).Serialize(writer, obj);
			return writer.ToString();
		}

		public static T XmlStr2Obj<T>(string xml)
		{
			return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml));
		}
	}
}
