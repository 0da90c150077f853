/// <summary>
/// Opens the window an action or offer points to (MoveToWindow).
/// </summary>
public static partial class ChangeWindowHandler
{
	public enum MoveToWindow
	{
		None,
		Bank,
		Summon,
		Evolve,
		Fuse
	}
}
