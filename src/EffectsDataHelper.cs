/*
 * Reads the monster attack effect table into EffectData rows and looks an effect up by id. If the
 * constructor skipped reading, the table is read on the first lookup, through the last constructed
 * helper.
 */
using System.Collections.Generic;

/// <summary>
/// Attack effects of the monsters (their effect_id), one row each.
/// </summary>
public class EffectsDataHelper : XMLHandler
{
	static EffectsDataHelper instance;
	List<EffectData> _effects;

	public EffectsDataHelper(bool read_xml)
	{
		_initPaths("XLS/Monsters/Effects.xlsx", "XML/Effects");
		instance = this;
		if (read_xml)
			ReadObjectsListFromXml();
	}

	public override void ReadObjectsListFromXml()
	{
		base.ReadObjectsListFromXml();
		_effects = _readRows("id", "attack_effect", "self_effect", "fly_effect", "hit_effect", "impact_effect", "impact_color", "size_multiplier",
			"fly_speed", "tween_on_complete", "sound_name", "sound_hit_name").ConvertAll(row =>
		{
			// s gives a cell as text. The id cell must hold an integer, and tween_on_complete is
			// true only for "1".
			System.Func<int, string> s = i => row.ItemArray[i].ToString();
			EffectData effect = new EffectData
			{
				id = int.Parse(s(0)), attack_effect = s(1), self_effect = s(2), fly_effect = s(3), hit_effect = s(4), impact_effect = s(5),
				tween_on_complete = s(9) == "1", sound_name = s(10), sound_hit_name = s(11)
			};
			// An empty color, size or speed cell keeps the EffectData default (red, 1 and 1);
			// filled cells are parsed with MyUtil.
			if (s(6) != string.Empty) effect.impact_color = MyUtil.ColorByString(s(6));
			if (s(7) != string.Empty) effect.size_multiplier = MyUtil.ParseStringToFloat(s(7));
			if (s(8) != string.Empty) effect.fly_speed = MyUtil.ParseStringToFloat(s(8));
			return effect;
		});
	}

	public static EffectData GetEffectById(int id)
	{
		if (instance._effects == null)
			instance.ReadObjectsListFromXml();
		// Gives null for an unknown id; with duplicate ids, the first row read is returned.
		return instance._effects.Find(x => x.id == id);
	}
}
