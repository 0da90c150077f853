/*
 * Describes a saved army preset: its number, warlord ids and its monsters, each with a 2D
 * placement and an id.
 */
using System;
using UnityEngine;

[System.Serializable]
public class ArmyPresetMonster {
	public Vector2 place
	{ get; set; }
	
	public int realId
	{ get; set; }

}

[System.Serializable]
public class ArmyPresetData {
	public int armyNum
	{ get; set; }
	public ArmyPresetMonster[] monsters
	{ get; set; }
	public int warlordId
	{ get; set; }
	public int warlordRealId
	{ get; set; }
}
