/*
 * Builds a trial from one config row by matching each column's name to a field, so the order of
 * the columns doesn't matter and unknown columns are ignored. Clone gives a copy whose place list
 * is its own.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// A trial: a level to beat under a contract rule, open to a rank and army strength range, shown
/// at some places of the trials window and repeatable a number of times.
/// </summary>
public class TrialeData
{
	public int id;
	public string prefName = string.Empty;
	public int times;
	public int minRank, maxRank;
	public int minStrngth, maxStrngth;
	public MapLevelDataObscured level;
	public List<int> place = new List<int>();
	public ContractHandler.ContractTypes rulesType;
	public string ruleModulation = string.Empty;
	public int ruleModulationCount;

	public TrialeData(MyDataRow row)
	{
		for (int i = 0; i < row.ItemArray.Length; i++)
		{
			string v = row.ItemArray[i] != null ? row.ItemArray[i].ToString().Trim() : string.Empty;
			// Null or blank cells are skipped, so their fields keep their initial values; for
			// example, place stays an empty list.
			if (v == string.Empty) continue;
			switch (row.Columns[i])
			{
				// Numeric columns must hold integers, because int.Parse throws on any other text.
				case "id": id = int.Parse(v); break;
				case "pref_name": prefName = v; break;
				case "times": times = int.Parse(v); break;
				case "min_rank": minRank = int.Parse(v); break;
				case "max_rank": maxRank = int.Parse(v); break;
				case "min_strength": minStrngth = int.Parse(v); break;
				case "max_strength": maxStrngth = int.Parse(v); break;
				case "level": level = new MapLevelDataObscured(v, "Sector"); break;
				case "place": place = MyUtil.StringToIntList(v, ','); break;
				case "rules_type": rulesType = getRulesTypeByStr(v); break;
				case "rules_modulation": ruleModulation = v; break;
				case "rules_modulation_count": ruleModulationCount = int.Parse(v); break;
			}
		}
	}

	public static ContractHandler.ContractTypes getRulesTypeByStr(string s)
	{
		ContractHandler.ContractTypes type;
		// The match ignores case and surrounding spaces; an unknown name gives NONE rather than
		// throwing.
		return Enum.TryParse(s.Trim(), true, out type) ? type : ContractHandler.ContractTypes.NONE;
	}

	public TrialeData Clone()
	{
		TrialeData copy = (TrialeData)MemberwiseClone();
		// MemberwiseClone shares reference fields, so place is copied to keep the two lists apart;
		// level stays shared.
		copy.place = new List<int>(place);
		return copy;
	}
}
