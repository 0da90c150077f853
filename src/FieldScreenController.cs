/// <summary>
/// The battle screen's state for saving.
/// </summary>
public static class FieldScreenController
{
	/// <summary>
	/// True while a server level has only just started (no row passed yet): its start commit may
	/// still be on the way, so a camp checkpoint waits for it.
	/// </summary>
	public static bool isCurseStartLevel()
	{
		return GameSettings.USE_SERVER && FieldController.inField && FieldController.instance.completedRows == 0;
	}
}
