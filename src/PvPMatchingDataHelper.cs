/*
 * Converts the List sheet of the PvPMatching spreadsheet into its XML file; apart from setting the
 * paths, this is the only work the class adds.
 */
using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

public class PvPMatchingDataHelper : XMLHandler
{
	public PvPMatchingDataHelper(bool read_xml)
	{
		_initPaths("XLS/Player/PvPMatching.xlsx", "XML/PvPMatching", false);
	}
	
	public override void SaveToXML()
	{
		MyDataTable table = Read_XLS(_xlsPath, "List");
		WriteDataTableToXml(table, _fullXmlPath);
	}
}
