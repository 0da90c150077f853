/// <summary>
/// Kinds of map sector. The name of each value is also the sector_type string of its levels.
/// </summary>
public enum SectorTypeEnum
{
	Sector,
	EventSector,
	GuildSector,
	CastleSector
}

/// <summary>
/// Kinds of map location; the name is the type string of its levels.
/// </summary>
public enum LocationTypeEnum
{
	Level,
	Special
}
