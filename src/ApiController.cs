/*
 * Defines serializable data records and two bought-location types that convert into each other.
 * One type keeps plain fields, and the other holds its ids and type strings as ObscuredInt and
 * ObscuredString. Each side has a copy method plus an implicit operator that returns null for
 * null, so either form can be assigned to the other.
 */
using UnityEngine;
using System;
using CodeStage.AntiCheat.ObscuredTypes;

[System.Serializable]
public class ArmyPresetMonster_Container {
	public ArmyPresetMonster[] monsters { get; set; }
}

[System.Serializable]
public class BoughtedLocation {
	public int sector_id
	{ get; set; }
	public int location_id
	{ get; set; }
	public string sector_type
	{ get; set; }
	public string location_type
	{ get; set; }
	public DateTime bought_date
	{ get; set; }
	
	public BoughtedLocationObscured ToBoughtedLocationObscured() {
		return new BoughtedLocationObscured {
			sector_id = this.sector_id,
			location_id = this.location_id,
			sector_type = this.sector_type,
			location_type = this.location_type,
			bought_date = this.bought_date
		};
	}
	
	public static implicit operator BoughtedLocationObscured( BoughtedLocation value ) {
		if( value == null )
			return null;
		else
			return value.ToBoughtedLocationObscured();
	}
}
public class BoughtedLocationObscured {

	public ObscuredInt sector_id
	{ get; set; }
	
	public ObscuredInt location_id
	{ get; set; }
	
	public ObscuredString sector_type
	{ get; set; }
	
	public ObscuredString location_type
	{ get; set; }
	
	public DateTime bought_date
	{ get; set; }
	
	public BoughtedLocation ToBoughtedLocation() {
		// Reading the obscured properties turns them back into plain int and string through their
		// implicit conversions, while bought_date is a plain DateTime on both sides.
		return new BoughtedLocation {
			sector_id = this.sector_id,
			location_id = this.location_id,
			sector_type = this.sector_type,
			location_type = this.location_type,
			bought_date = this.bought_date
		};
	}
	
	public static implicit operator BoughtedLocation( BoughtedLocationObscured value ) {
		if( value == null )
			return null;
		else
			return value.ToBoughtedLocation();
	}
}
