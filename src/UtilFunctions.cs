/// <summary>
/// Debug switches: CanSaveUser off stops every profile save, FakeAutoComplete presses "move" every step,
/// IsIndestructible keeps the army alive in a battle.
/// </summary>
public static class UtilFunctions
{
	public static bool CanSaveUser = true;
	public static bool FakeAutoComplete;
	public static bool IsIndestructible;
}
