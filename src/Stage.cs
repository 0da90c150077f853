/// <summary>
/// A stage end of a level: its number (1 for the first), the row it stands on and the row it
/// teleports to (-1: just past the stage).
/// </summary>
public class Stage
{
	public int number;
	public int row;
	public int teleport_to;

	public Stage(int number, int row, int teleport_to)
	{
		this.number = number;
		this.row = row;
		this.teleport_to = teleport_to;
	}
}
