/*
 * Holds one map sector's locations in three lists by kind: regular, special and PVE. New entries
 * are tagged with the sector id and sector type, and lookups find a location by id and kind or the
 * highest-id regular one. Lookups return null when a list is missing, but the add methods and the
 * highest-id scans need the lists assigned first.
 */
using System.Collections.Generic;

public class SectorData
{
	public int sector_id;

	public System.Collections.Generic.List<LocationData> Locations;

	public System.Collections.Generic.List<LocationData> SpecialLocations;

	public System.Collections.Generic.List<LocationData> PVELocations;

	public string sector_type = "Sector";

	public void AddLocation(int location_id, string type = "Level")
	{
		LocationData l = new LocationData(this.sector_id, location_id, "Level", this.sector_type);
		this.Locations.Add(l);
	}

	/// <summary>
	/// Dispatches on "Level", "Special" or "PVE". Any other string, or null, yields null.
	/// </summary>
	public LocationData GetLocationByIdAndType(int loc_id, string location_type)
	{
		LocationData result = null;
		string a = location_type;
		if (a != null)
		{
			if (!(a == "Level"))
			{
				if (!(a == "Special"))
				{
					if (a == "PVE")
					{
						result = this.GetPVELocation(loc_id);
					}
				}
				else
				{
					result = this.GetSpecialLocation(loc_id);
				}
			}
			else
			{
				result = this.GetLocation(loc_id);
			}
		}
		return result;
	}

	public LocationData GetLocation(int loc_id)
	{
		if (this.Locations == null)
		{
			return null;
		}
		// Find returns the first entry with a matching id, or null when none matches.
		return this.Locations.Find((LocationData item) => item.location_id == loc_id);
	}

	public void AddSpecialLocation(int locationId)
	{
		LocationData l = new LocationData(this.sector_id, locationId, "Special", this.sector_type);
		this.SpecialLocations.Add(l);
	}

	public void AddPVELocation(int locationId)
	{
		LocationData l = new LocationData(this.sector_id, locationId, "PVE", this.sector_type);
		this.PVELocations.Add(l);
	}

	public LocationData GetSpecialLocation(int loc_id)
	{
		if (this.SpecialLocations == null)
		{
			return null;
		}
		return this.SpecialLocations.Find((LocationData item) => item.location_id == loc_id);
	}

	public LocationData GetPVELocation(int loc_id)
	{
		if (this.PVELocations == null)
		{
			return null;
		}
		return this.PVELocations.Find((LocationData item) => item.location_id == loc_id);
	}

	/// <summary>
	/// Scans the regular list for the highest id. An empty list gives null, and negative ids are
	/// never chosen because the starting mark is -1.
	/// </summary>
	public LocationData GetLastLocation()
	{
		LocationData result = null;
		int maxId = -1;
		foreach (LocationData current in this.Locations)
		{
			if (current.location_id > maxId)
			{
				result = current;
				maxId = current.location_id;
			}
		}
		return result;
	}

	/// <summary>
	/// Same scan, but only entries typed "Level" count, so other types in the regular list are
	/// passed over.
	/// </summary>
	public LocationData GetLastNotSpecialLocation()
	{
		LocationData result = null;
		int maxId = -1;
		foreach (LocationData current in this.Locations)
		{
			if (current.location_id > maxId && current.type == "Level")
			{
				result = current;
				maxId = current.location_id;
			}
		}
		return result;
	}
}
