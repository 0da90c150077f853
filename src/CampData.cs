/*
 * Serializable record of one camp holding its level, row, number and item array, which the static
 * factory fills in everything except id.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

[System.Serializable]
public class CampData
{
    public int id;
    public MapLevelData campLevel;

    public int camp_row;

    public CampItem[] campItems;

    public int campNum;

    public CampData()
    {
    }

    public static CampData GenerateCampData(MapLevelDataObscured camp_level, int camp_row, int campNum)
    {
        // The id field is not assigned here, so it keeps the int default of 0.
        return new CampData()
        {
            campLevel = camp_level,
            camp_row = camp_row,
            campItems = CampDataHelper.GetTwoRandowCampItems(2),
            campNum = campNum
        };
    }
}
