/*
 * Looks up the tile, sky, door and music columns of a named decor row; the static getters share
 * whichever instance was built last and read the rows on first use if its constructor skipped
 * reading.
 */
using System.Collections.Generic;

/// <summary>
/// Level decors by name: tile, sky and door sprites and the music. An unknown name gets the first
/// decor.
/// </summary>
public class DecorDataHelper : XMLHandler
{
	static DecorDataHelper instance;
	List<MyDataRow> _decors;

	public DecorDataHelper(bool read_xml)
	{
		_initPaths("XLS/Map/Decor.xlsx", "XML/Decor");
		// The static getters use this object, so building another helper replaces the one they
		// read.
		instance = this;
		if (read_xml)
			ReadObjectsListFromXml();
	}

	public override void ReadObjectsListFromXml()
	{
		base.ReadObjectsListFromXml();
		_decors = _readRows("name", "tile", "sky", "door", "music");
	}

	static string Get(string name, string column)
	{
		if (instance._decors == null)
			instance.ReadObjectsListFromXml();
		// The name must match the first column exactly, case included; any other name falls back
		// to the first row.
		MyDataRow row = instance._decors.Find(x => x.ItemArray[0].ToString() == name) ?? instance._decors[0];
		return row.GetValueByColumn(column).ToString();
	}

	public static string getTileByName(string name) { return Get(name, "tile"); }
	public static string getSkyByName(string name) { return Get(name, "sky"); }
	public static string getDoorByName(string name) { return Get(name, "door"); }
	public static string getMusicByName(string name) { return Get(name, "music"); }
}
