/*
 * Holds one row of tiles, an id and an optional door. Each flag property scans the whole tile list
 * every time it is read and returns true on the first tile that has the matching feature.
 */
using System.Collections.Generic;
using UnityEngine;

public class RowData
{
	public int row_id;

	public List<TileData> tiles;

	public Door door;
	

	public RowData(int _id, List<TileData> _tiles, Door door=null)
	{
		row_id = _id;
		tiles = _tiles;
		this.door = door;
	}
	
	public bool HasEnd
	{
		get
		{
			for (int i = 0; i < tiles.Count; i++)
			{
				if (tiles[i].EndDeclared)
				{
					return true;
				}
			}
			return false;
		}
	}

	public bool HasTeleport
	{
		get
		{
			for (int i = 0; i < tiles.Count; i++)
			{
				if (tiles[i].HasTeleportIndicator)
				{
					return true;
				}
			}
			return false;
		}
	}

	public bool HasBubble
	{
		get
		{
			for (int i = 0; i < tiles.Count; i++)
			{
				if (tiles[i].HasArmyBubble)
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Builds tiles_count tiles, each from an empty mapping string, with no door. A count of 0
	/// gives an empty row in which all three flags read false.
	/// </summary>
	public static RowData EmptyRow(int _id, int tiles_count = 5)
	{
		List<TileData> tiles = new List<TileData>();
		for (int i = 0; i < tiles_count; i++)
		{
			string mapping = string.Empty;
			tiles.Add(new TileData(mapping));
		}
		return new RowData(_id, tiles);
	}
}
