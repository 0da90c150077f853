/// <summary>
/// Common's delegates over the game's field types.
/// </summary>
public partial class Common
{
	public delegate bool TileDelegate(Tile tile, bool modificator);
	public delegate void MonsterDelegate(FieldMonster monster);
	public delegate int MonsterComparator(MonsterData m_1, MonsterData m_2);
}
