/// <summary>
/// The web store's settings: its project id, sent with the request for the player's web payments.
/// No web store project is set up here.
/// </summary>
public static class ArmorAPI
{
	public static string xsollaProjectId = string.Empty;
}
