/*
 * Maps a strength value to a modifier coefficient, using min/max ranges read from the XML table
 * into StrenghtData rows. The constructor sets the static instance that CurrentCoefByMaxStrenght
 * reads through, and the list is read lazily while it is null.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class StrenghtDataHelper : XMLHandler {
	private static StrenghtDataHelper instance;

	public StrenghtDataHelper(bool read_xml) {
		_initPaths( "XLS/Strenght.xlsx", "XML/Strenght" );
		
		instance = this;
		
		if(read_xml) {
			ReadObjectsListFromXml();
		}
	}
	
	private List<StrenghtData> _AllStrenghtList;
	private List<StrenghtData> AllStrenghtList{
		get{
			if(_AllStrenghtList == null) {
				_AllStrenghtList = ReadFromXML();//for relaod
			}
			return _AllStrenghtList;
		}
	}
	
	public override void SaveToXML() {
		MyDataTable dt = Read_XLS( _xlsPath, "List" );
		WriteDataTableToXml(dt, _fullXmlPath);
	}
	
	public override void ReadObjectsListFromXml() {
		base.ReadObjectsListFromXml();
		_AllStrenghtList = ReadFromXML();
	}
	
	private List<StrenghtData> ReadFromXML (string path = "")
	{
	
		List<XMLHandler.ColumnItem> mc = new List<XMLHandler.ColumnItem>();
		mc.Add( new XMLHandler.ColumnItem("min_strenght", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("max_strenght", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("modif_coeficent", typeof(string) ));
		
		MyDataTable dt = _readXml(mc);
		
		List<StrenghtData> items_data = new List<StrenghtData>();
		for(int i=0; i<dt.Rows.Count; i++) {
			MyDataRow dr = dt.Rows[i];
			if( !string.IsNullOrEmpty( dr.ItemArray[0].ToString() ) ) {
				StrenghtData shots = new StrenghtData(dr);
				
				items_data.Add(shots);
			}
		}		
		return items_data;
						
	}

	/// <summary>
	/// Both bounds are exclusive, and the first fitting range in file order wins. Example with rows
	/// (0,100) and (100,200): 150 uses the second row. 100 fits neither, so the fallback takes the
	/// rows whose min is below 100, which is only the first row. 250 falls back to the row with the
	/// highest max. 0 or less matches nothing and returns 1.
	/// </summary>
	public static float CurrentCoefByMaxStrenght(int curMaxStrenght){
		float result = 1f;
		StrenghtData tmp = instance.AllStrenghtList.Find(x=>x.min_strenght<curMaxStrenght && x.max_strenght>curMaxStrenght);


		if(tmp!=null){
			result = tmp.modif_coeficent;
		}
		else{
			List<StrenghtData> alltmp = instance.AllStrenghtList.FindAll(x=>x.min_strenght < curMaxStrenght);
			if(alltmp.Count > 0){
				alltmp.Sort((x,y) =>y.max_strenght.CompareTo(x.max_strenght));
				result = alltmp[0].modif_coeficent;
			}
		}
		return result;
	}

}
