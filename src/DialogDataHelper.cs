/*
 * Parses the battle dialog table into DialogData lines and finds a line by its id. If the
 * constructor skipped reading, the table is read on the first lookup. That lookup goes through the
 * last constructed helper, so one must exist before getDialogById is called.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Battle dialogs, one row per line; next chains them.
/// </summary>
public class DialogDataHelper : XMLHandler
{
	static DialogDataHelper instance;
	List<DialogData> _dialogs;

	public DialogDataHelper(bool read_xml)
	{
		_initPaths("XLS/Player/Dialogs.xlsx", "XML/Dialogs");
		instance = this;
		if (read_xml)
			ReadObjectsListFromXml();
	}

	public override void ReadObjectsListFromXml()
	{
		base.ReadObjectsListFromXml();
		_dialogs = _readRows("id", "next", "monster_position", "with_your_unit", "show_button", "show_fade", "finish_level", "teleport_to_row",
			"monster_y", "destroy_prev", "create_monster_id", "create_draggable_npc", "apply_damage_to_npc", "custom_command", "start_quest_id",
			"end_quest_id").ConvertAll(row =>
		{
			// s reads a cell as text. n turns an empty cell into -1 and otherwise needs an
			// integer, so an empty next cell gives -1, not 0.
			Func<int, string> s = i => row.ItemArray[i].ToString();
			Func<int, int> n = i => s(i) == string.Empty ? -1 : int.Parse(s(i));
			// An empty position cell means LEFT; otherwise the name is matched case-insensitively.
			// Most flags are true only for "1", but showButton stays true unless the cell is "0".
			// An empty monster_y gives 0.
			return new DialogData
			{
				id = n(0), next = n(1),
				monsterPosition = s(2) == string.Empty ? DialogData.MonsterPosition.LEFT : (DialogData.MonsterPosition)Enum.Parse(typeof(DialogData.MonsterPosition), s(2), true),
				withYourUnit = s(3) == "1", showButton = s(4) != "0", show_fade = s(5) == "1", finish_level = s(6) == "1", teleportToRow = n(7),
				monster_y = s(8) == string.Empty ? 0f : MyUtil.ParseStringToFloat(s(8)), destroyPrev = s(9) == "1", createMonsterId = n(10),
				createDraggableNPC = s(11) == "1", apply_damage_to_npc = s(12) == "1", customCommand = s(13), startQuestId = n(14), endQuestId = n(15)
			};
		});
	}

	public static DialogData getDialogById(int id)
	{
		if (instance._dialogs == null)
			instance.ReadObjectsListFromXml();
		// Gives null when no line has this id; with duplicate ids, the first row read wins.
		return instance._dialogs.Find(x => x.id == id);
	}
}
