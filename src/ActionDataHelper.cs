/*
 * Reads the actions table into ActionData objects and serves them from a static instance, filtered
 * by metatype.
 */
using System.Collections.Generic;

/// <summary>
/// Special actions (sales, map and top panel offers), one row each.
/// </summary>
public class ActionDataHelper : XMLHandler
{
	static ActionDataHelper instance;
	List<ActionData> _actions;

	public ActionDataHelper(bool read_xml)
	{
		_initPaths("XLS/Items/Actions.xlsx", "XML/Actions");
		instance = this;
		if (read_xml)
			ReadObjectsListFromXml();
	}

	public override void ReadObjectsListFromXml()
	{
		base.ReadObjectsListFromXml();
		_actions = _readRows("id", "metatype", "start_date", "end_date", "show_before", "prefab", "small_prefab", "icon", "icon_shift", "top_panel_color",
			"move_to_window", "update_source", "affected_ids", "has_button", "min_rank", "max_rank").ConvertAll(row => new ActionData(row));
	}

	public static List<ActionData> GetAllActionDataOfMetatype(ActionData.ActionMetatype metatype)
	{
		// A helper built with read_xml false reads the table here, on the first lookup.
		if (instance._actions == null)
			instance.ReadObjectsListFromXml();
		return instance._actions.FindAll(x => x.metatype == metatype);
	}
}
