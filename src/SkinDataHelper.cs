/*
 * Reads skin rows into SkinData by matching column names, then builds two static indexes: one from
 * monster id to family ids and one from family id to skins. The indexes are rebuilt on every
 * ReadObjectsListFromXml, so a read must happen before any lookup is used. Lookups return an empty
 * list or null for unknown keys.
 */
using System.Collections.Generic;

internal class SkinDataHelper : XMLHandler
{
	private static SkinDataHelper _instance;
	private static List<SkinData> _allSkinDatas;
	private static Dictionary<int,List<int>> _skinFamilies;
	/// <summary>
	/// Maps a family id to its skins, in row order.
	/// </summary>
	private static Dictionary<int, List<SkinData>> _skinDataCache;

	public SkinDataHelper(bool readXml)
	{
		_initPaths("XLS/Monsters/Skins.xlsx", "XML/Skins");
		
		_instance = this;
		if (readXml) ReadObjectsListFromXml();
	}

	public override void SaveToXML()
	{
		var dt = Read_XLS(_xlsPath, "List_1");
		WriteDataTableToXml(dt, _fullXmlPath);
	}

	public sealed override void ReadObjectsListFromXml()
	{
		base.ReadObjectsListFromXml();
		_allSkinDatas = ReadXML();
		CreateCache();
	}

	private List<SkinData> ReadXML()
	{
		var data = new List<SkinData>();
		// atlas_num is read from the XML but has no case in the switch below, so its value is
		// never stored.
		var columns = new List<ColumnItem>{new ColumnItem("family_id", typeof(string)), new ColumnItem("monster_id", typeof(string)), new ColumnItem("image", typeof(string)),
			new ColumnItem("image_x_shift", typeof(string)), new ColumnItem("image_y_shift", typeof(string)), new ColumnItem("image_scale", typeof(string)),
			new ColumnItem("atlas_num", typeof(string)), new ColumnItem("small_atlas_num", typeof(string)), new ColumnItem("price_resource", typeof(string)),
			new ColumnItem("price_count", typeof(string)), new ColumnItem("vip_lock", typeof(string)), new ColumnItem("locked_grade", typeof(string)), new ColumnItem("effect", typeof(string))};

		var table = _readXml(columns);

		foreach (MyDataRow row in table.Rows)
		{
			//skip empty rows
			if (string.IsNullOrEmpty(row.ItemArray[0].ToString()))
			{
				continue;
			}
			
			//get new skin, with all columns of the row
			var _newData = new SkinData();
			// Values are assigned by column name, so the column order in the XML does not matter.
			for (int i = 0; i < row.ItemArray.Length; ++i)
			{
				var column = row.Columns[i];
				var value = row.ItemArray[i] != null ? row.ItemArray[i].ToString() : string.Empty;

				switch (column)
				{
					case "family_id":
						// The numeric columns are parsed with int.Parse, which throws on an empty
						// cell. locked_grade is the exception: an empty value there becomes -1.
						_newData.familyId = int.Parse(value);
						break;
					case "monster_id":
						_newData.monsterId = int.Parse(value);
						break;
					case "image":
						_newData.image = value;
						break;
					case "image_x_shift":
						_newData.image_x_shift = MyUtil.ParseStringToFloat(value);
						break;
					case "image_y_shift":
						_newData.image_y_shift = MyUtil.ParseStringToFloat(value);
						break;
					case "image_scale":
						_newData.imageScale = MyUtil.ParseStringToFloat(value);
						break;
					case "small_atlas_num":
						_newData.small_atlas_num = int.Parse(value);
						break;
					case "price_resource":
						_newData.priceResource = UserDataStorage.GetResourceTypeByString(value);
						break;
					case "price_count":
						_newData.recourceCount = int.Parse(value);
						break;
					case "vip_lock":
						_newData.vipLock = int.Parse(value);
						break;
					case "locked_grade":
						_newData.lockedGrade = int.Parse(value == string.Empty ? "-1" : value);
						break;
					case "effect":
						_newData.effectType = SkillEffect.GetEffectTypeByString(value);
						break;
				}
			}

			data.Add(_newData);
		}
		
		return data;
	}

	private static void CreateCache()
	{
		_skinFamilies = new Dictionary<int, List<int>>();
		_skinDataCache = new Dictionary<int, List<SkinData>>();

		foreach (var data in _allSkinDatas)
		{
			// A family id is appended once per row, so a monster with two rows in the same family
			// gets that id twice.
			if (!_skinFamilies.ContainsKey(data.monsterId)) _skinFamilies.Add(data.monsterId, new List<int>());
			_skinFamilies[data.monsterId].Add(data.familyId);

			if (!_skinDataCache.ContainsKey(data.familyId)) _skinDataCache.Add(data.familyId, new List<SkinData>());
			_skinDataCache[data.familyId].Add(data);
		}
	}
	
	public static List<SkinData> GetSkinFamily(int familyId)
	{
		// A known family returns the cached list itself, and an unknown one gets a new empty list
		// each time.
		return _skinDataCache.ContainsKey(familyId) ? _skinDataCache[familyId] : new List<SkinData>();
	}

	public static List<int> GetMonsterSkinFamilies(int monsterId)
	{
		return _skinFamilies.ContainsKey(monsterId) ? _skinFamilies[monsterId] : new List<int>();
	}

	public static SkinData GetSkin(int familyId, int monsterId)
	{
		// Returns null when the family is unknown or when it has no skin for that monster.
		return !_skinDataCache.ContainsKey(familyId) ? null : _skinDataCache[familyId].Find(x => x.monsterId == monsterId);
	}
}
