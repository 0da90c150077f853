/// <summary>
/// One line of a battle dialog: who speaks and where, what happens with it (fade, teleport, new
/// monster, quest start/end, level finish) and the id of the next line (0: the end).
/// </summary>
public class DialogData
{
	public enum MonsterPosition { LEFT, RIGHT }

	public int id;
	public int next;
	public MonsterPosition monsterPosition;
	public bool withYourUnit;
	public bool showButton = true;
	public bool show_fade;
	public bool finish_level;
	public int teleportToRow;
	public float monster_y;
	public bool destroyPrev;
	public int createMonsterId;
	public bool createDraggableNPC;
	public bool apply_damage_to_npc;
	public string customCommand = string.Empty;
	public int startQuestId = -1;
	public int endQuestId = -1;
}
