using System.Collections.Generic;

/// <summary>
/// Experience curves: for each growth id, the total experience needed to reach each level. Monsters
/// use their growth; the player uses Constants.USER_GROWTH_ID.
/// </summary>
public class MonsterGrowthHelper : XMLHandler
{
	static Dictionary<int, List<int>> _growths = new Dictionary<int, List<int>>();

	public MonsterGrowthHelper(bool readXml)
	{
		_initPaths("XLS/Monsters/Growth.xlsx", "XML/Growth");
		if (readXml) ReadObjectsListFromXml();
	}

	public override void SaveToXML()
	{
		WriteDataTableToXml(Read_XLS(_xlsPath, "List_1"), _fullXmlPath);
	}

	/// <summary>
	/// Rows: growth_id, level, exp (total experience at that level).
	/// </summary>
	public override void ReadObjectsListFromXml()
	{
		base.ReadObjectsListFromXml();
		_growths = new Dictionary<int, List<int>>();
		MyDataTable table = _readXml(new List<ColumnItem> { new ColumnItem("growth_id", typeof(string)),
			new ColumnItem("level", typeof(string)), new ColumnItem("exp", typeof(string)) });
		foreach (MyDataRow row in table.Rows)
		{
			string id = row.GetValueByColumn("growth_id").ToString();
			if (id == string.Empty) continue;
			int growth = int.Parse(id);
			int level = int.Parse(row.GetValueByColumn("level").ToString());
			if (!_growths.ContainsKey(growth)) _growths.Add(growth, new List<int>());
			List<int> curve = _growths[growth];
			while (curve.Count < level) curve.Add(curve.Count > 0 ? curve[curve.Count - 1] : 0);
			curve[level - 1] = int.Parse(row.GetValueByColumn("exp").ToString());
		}
	}

	/// <summary>
	/// Total experience to reach level (0 for level 1); past the table's end, its last value.
	/// </summary>
	public static int GetExpForGrowthAndLevel(int growth, int level)
	{
		List<int> curve;
		if (level <= 1 || !_growths.TryGetValue(growth, out curve) || curve.Count == 0) return 0;
		return curve[System.Math.Min(level, curve.Count) - 1];
	}

	public static int GetUserExpForGrowthAndLevel(int growth, int level)
	{
		return GetExpForGrowthAndLevel(growth, level);
	}
}
