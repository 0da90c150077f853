/// <summary>
/// The kind of a monster's inborn bonus (InbornModifier); stored by name.
/// </summary>
public enum ModifierType
{
	NONE,
	GOLD,
	GREEN,
	RAINBOW
}
