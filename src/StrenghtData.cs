/*
 * Holds a strength range and a modifier coefficient read from one table row by matching column
 * names, and ignores any other columns.
 */
using System.Collections.Generic;


public class StrenghtData
{
	public int min_strenght = 0;
	public int max_strenght = 0;
	public float modif_coeficent = 0;
	static Dictionary<string, int> bks;

	public StrenghtData(){
	}
	
	public StrenghtData(MyDataRow row){
		for(int i = 0; i < row.ItemArray.Length; ++i){
			string col = row.Columns[i];
			// A null cell becomes an empty string, which int.Parse rejects with an exception.
			string data = row.ItemArray[i] != null ? row.ItemArray[i].ToString() : string.Empty;		
			switch (col)
			{
				case "min_strenght": 
					min_strenght = int.Parse(data);
					break;
				case "max_strenght": 
					max_strenght = int.Parse(data);
					break;
				case "modif_coeficent": 
					// Uses invariant culture, so "1.5" reads as 1.5 in any locale, and a failed
					// parse leaves the coefficient at 0.
					float.TryParse(data, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out modif_coeficent); 
					break;
			}
			
		}		
	}
}
