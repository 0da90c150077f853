/// <summary>
/// One cell of a level row, read from its tile string in the level table:
/// "" plain tile; "m&lt;id&gt;" monster (a trailing "*" makes it easy to capture); "ft&lt;id&gt;" one-time monster;
/// "b&lt;id&gt;" boss; a chest id ("c&lt;n&gt;", "r&lt;n&gt;" random, "p&lt;n&gt;..." premium) chest; "d&lt;row&gt;" door to a row; "t&lt;row&gt;" teleport to a row;
/// "s" / "s&lt;row&gt;" stage end (to a row); "a&lt;bubble id&gt;" army speech bubble; "end" level end;
/// "e&lt;n&gt;" tile effect; "l&lt;n&gt;" tutorial trigger; anything else names the tile's own type ("army_tile").
/// </summary>
public class TileData
{
	public string tile_type;
	public int MonsterId = -1;
	public int BossId = -1;
	public bool OneTimeMonster;
	public bool easyCapturableMonster;
	public string ChestId = string.Empty;
	public int DoorIndicatorWay = -1;
	public int TeleportTo = -1;
	public int StageEnd_TeleportTo = -1;
	public int ArmyBubbleId = -1;
	public bool EndDeclared;
	public bool HasStageEnd;

	public bool HasMonster { get { return MonsterId > 0; } }
	public bool HasBoss { get { return BossId > 0; } }
	public bool HasChest { get { return ChestId != string.Empty; } }
	public bool HasDoorIndicator { get { return DoorIndicatorWay > 0; } }
	public bool HasTeleportIndicator { get { return TeleportTo > 0; } }
	public bool HasArmyBubble { get { return ArmyBubbleId > 0; } }

	public TileData(string mapping)
	{
		tile_type = mapping == null ? string.Empty : mapping.Trim();
		string s = tile_type;
		if (s == "end")
		{
			EndDeclared = true;
		}
		else if (s.StartsWith("ft"))
		{
			OneTimeMonster = true;
			MonsterId = Number(s.Substring(2));
		}
		else if (s.StartsWith("m"))
		{
			easyCapturableMonster = s.EndsWith("*");
			MonsterId = Number(s.Substring(1).TrimEnd('*'));
		}
		else if (s.StartsWith("b"))
		{
			BossId = Number(s.Substring(1));
		}
		else if ((s.StartsWith("c") || s.StartsWith("p") || s.StartsWith("r")) && s.Length > 1)
		{
			ChestId = s;
		}
		else if (s.StartsWith("d"))
		{
			DoorIndicatorWay = Number(s.Substring(1));
		}
		else if (s.StartsWith("t"))
		{
			TeleportTo = Number(s.Substring(1));
		}
		else if (s.StartsWith("s") && (s.Length == 1 || char.IsDigit(s[1])))
		{
			HasStageEnd = true;
			StageEnd_TeleportTo = s.Length > 1 ? Number(s.Substring(1)) : -1;
		}
		else if (s.StartsWith("a"))
		{
			ArmyBubbleId = Number(s.Substring(1));
		}
	}

	static int Number(string s)
	{
		int n;
		return int.TryParse(s, out n) ? n : -1;
	}
}
