using System.Collections.Generic;
using System.Net.Http;

/// <summary>
/// Editor tool: reads a Google sheet (exported as CSV, one table, first row the column names).
/// </summary>
public static class GoogleSheetsHelper
{
	public static List<MyDataTable> GetLocalizationTables(string sheetId)
	{
		string csv;
		using (HttpClient client = new HttpClient())
		{
			csv = client.GetStringAsync("https://docs.google.com/spreadsheets/d/" + sheetId + "/export?format=csv").Result;
		}
		string[] lines = csv.Replace("\r", string.Empty).Split('\n');
		MyDataTable table = new MyDataTable();
		table.Columns = new List<string>(lines[0].Split(','));
		for (int i = 1; i < lines.Length; i++)
		{
			if (lines[i].Length > 0)
			{
				table.LoadDataRow(lines[i].Split(','));
			}
		}
		return new List<MyDataTable> { table };
	}
}
