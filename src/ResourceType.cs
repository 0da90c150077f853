/// <summary>
/// Every resource the player can own, spend or be rewarded with.
/// </summary>
public enum ResourceType
{
	NO_TYPE,
	UNDEFINED,
	COINS,
	GEMS,
	ENERGY,
	RAGE,
	ESSENCE,
	ESSENCE_RED,
	ESSENCE_GREEN,
	ESSENCE_BLUE,
	ESSENCE_GOLD,
	WOOD,
	STONE,
	GLORY,
	INFLUENCE,
	CONTRIBUTION,
	LUCKY_GEMS,
	PAL_POINTS,
	STATUE_1,
	STATUE_2,
	STATUE_3,
	STATUE_4,
	STATUE_5,
	holiday_resource
}

/// <summary>
/// An amount of one resource, as kept in the level progress save.
/// </summary>
[System.Serializable]
public class GameResource
{
	public ResourceType type;
	public int count;
}
