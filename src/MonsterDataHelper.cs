/*
 * Loads monster rows and their skill rows from two XML tables, builds lookups and answers static
 * queries about them. The public constructor registers itself as the shared instance and makes a
 * second, private instance that points at the skills table. ReadObjectsListFromXml has that second
 * instance read skills grouped by monster id, parses each monster row, attaches its skills, then
 * works out for every monster which monsters can evolve from it. Static accessors go through
 * Instance, which reads the data on first use when the constructor skipped it. GetMonsterDataById
 * and getRandomMonsterWithParams return clones, while MonstersList and EvolveVariants hand out the
 * shared objects.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The monsters (XML/Monsters, one row per monster) and their skills (XML/Skills, one row per
/// skill, keyed by monster_id). Lists in a cell are separated by ','.
/// </summary>
public class MonsterDataHelper : XMLHandler
{
	/// <summary>
	/// Set only by the public constructor; Instance dereferences it, so that constructor must run
	/// before any static accessor.
	/// </summary>
	static MonsterDataHelper instance;
	/// <summary>
	/// A second object of this class used only for its skills-table paths and ReadSkills; its own
	/// monster lists stay null.
	/// </summary>
	static MonsterDataHelper skills;

	List<MonsterData> _monsters;
	/// <summary>
	/// A duplicate monster_id keeps both rows in _monsters, but here the later row replaces the
	/// earlier one.
	/// </summary>
	Dictionary<int, MonsterData> _byId;
	Dictionary<int, List<MonsterData>> _evolveVariants;

	public MonsterDataHelper(bool read_xml)
	{
		_initPaths("XLS/Monsters/Monsters.xlsx", "XML/Monsters");
		instance = this;
		// Must exist before the read below, which calls skills.ReadSkills.
		skills = new MonsterDataHelper();
		if (read_xml)
			ReadObjectsListFromXml();
	}

	/// <summary>
	/// Sets only the paths and leaves the static instance alone, so the skills reader never
	/// replaces the monsters reader.
	/// </summary>
	MonsterDataHelper()
	{
		_initPaths("XLS/Monsters/Skills.xlsx", "XML/Skills");
	}

	public override void ReadObjectsListFromXml()
	{
		base.ReadObjectsListFromXml();
		// Read first so each monster row can pick up its skill list as it is built.
		Dictionary<int, List<SkillData>> monsterSkills = skills.ReadSkills();
		_monsters = new List<MonsterData>();
		_byId = new Dictionary<int, MonsterData>();
		foreach (MyDataRow row in _readRows("monster_id", "image", "small_atlas_num", "class", "race", "gender", "rarity", "max_rarity", "grade",
			"growth", "max_level", "attack", "defence", "health", "regen", "speed", "max_level_attack", "max_level_defence", "max_level_health",
			"max_level_regen", "max_level_speed", "range", "size", "moving", "speaking", "wall", "warlord", "shadow", "catch_chance", "kill_exp",
			"sell_price", "fuse_exp", "instant_price", "bestiary_group", "effect_id", "effect_size", "next_evolve_step",
			"second_form_id", "star_up_modifier", "max_inborn_modifier", "evolve_id_1", "evolve_id_2", "evolve_id_3", "evolve_id_4", "evolve_id_5",
			"evolve_level_1", "evolve_level_2", "evolve_level_3", "evolve_level_4", "evolve_level_5", "evolve_unlock_level", "evolve_price"))
		{
			Func<string, string> s = c => row.GetValueByColumn(c).ToString();
			// An empty cell gives 0. Invariant culture makes "1.5" parse the same on any system
			// locale.
			Func<string, float> f = c => s(c) == string.Empty ? 0f : float.Parse(s(c), System.Globalization.CultureInfo.InvariantCulture);
			// An empty cell gives 0; other non-numeric text throws FormatException.
			Func<string, int> i = c => s(c) == string.Empty ? 0 : int.Parse(s(c));
			// Only the exact text "1" is true, so an empty cell is false.
			Func<string, bool> b = c => s(c) == "1";
			// Empty entries are dropped, so "3,,7" gives {3, 7} and an empty cell gives an empty
			// array.
			Func<string, int[]> a = c => Array.ConvertAll(s(c).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries), int.Parse);
			MonsterData m = new MonsterData();
			m.monster_id = i("monster_id");
			m.image = s("image");
			m.small_atlas_num = i("small_atlas_num");
			m.monster_class = MonsterData.GetClassByString(s("class"));
			m.race = MonsterData.GetRaceByString(s("race"));
			m.gender = MonsterData.GetGenderByString(s("gender"));
			m.rarity = MonsterData.GetRarityByFullName(s("rarity"));
			m.max_rarity = s("max_rarity") == string.Empty ? m.rarity : MonsterData.GetRarityByFullName(s("max_rarity"));
			// An empty cell means COMMON. The name is matched ignoring case, and an unknown name
			// throws.
			m.grade = (MonsterData.Grade)Enum.Parse(typeof(MonsterData.Grade), s("grade") == string.Empty ? "COMMON" : s("grade"), true);
			m.growth = i("growth");
			// Clamped to at least 1, so an empty or 0 cell gives 1.
			m.max_level = Mathf.Max(1, i("max_level"));
			m.base_attack = f("attack");
			m.base_defence = f("defence");
			m.base_health = f("health");
			m.base_regen = f("regen");
			m.base_speed = f("speed");
			// An empty max-level cell keeps the stat flat. For example, attack 10 with an empty
			// max_level_attack gives 10 at both ends.
			m.max_level_attack = s("max_level_attack") == string.Empty ? m.base_attack : f("max_level_attack");
			m.max_level_defence = s("max_level_defence") == string.Empty ? m.base_defence : f("max_level_defence");
			m.max_level_health = s("max_level_health") == string.Empty ? m.base_health : f("max_level_health");
			m.max_level_regen = s("max_level_regen") == string.Empty ? m.base_regen : f("max_level_regen");
			m.max_level_speed = s("max_level_speed") == string.Empty ? m.base_speed : f("max_level_speed");
			// Range and size are clamped to at least 1, like max_level.
			m.range = Mathf.Max(1, i("range"));
			m.size = Mathf.Max(1, i("size"));
			// Unlike b, only "0" is false here, so an empty cell leaves the monster moving.
			m.moving = s("moving") != "0";
			m.speaking = b("speaking");
			m.isWall = b("wall");
			m.isWarlord = b("warlord");
			m.isShadow = b("shadow");
			m.catch_chance = f("catch_chance");
			m.kill_exp = i("kill_exp");
			m.sell_price = i("sell_price");
			m.fuse_exp = i("fuse_exp");
			m.instantGetPrice = i("instant_price");
			m.bestiaryGroup = i("bestiary_group");
			m.effect_id = i("effect_id");
			// Empty multipliers default to 1 rather than the 0 that f would give.
			m.effect_size = s("effect_size") == string.Empty ? 1f : f("effect_size");
			// An empty cell gives -1 here instead of i's 0, so 0 stays a distinct value.
			m.next_evolve_step = s("next_evolve_step") == string.Empty ? -1 : i("next_evolve_step");
			m.secondFormId = s("second_form_id") == string.Empty ? -1 : i("second_form_id");
			m.star_up_modifier = s("star_up_modifier") == string.Empty ? 1f : f("star_up_modifier");
			m.maxInbornModifier = f("max_inborn_modifier");
			m.evolve_id_1 = a("evolve_id_1");
			m.evolve_id_2 = a("evolve_id_2");
			m.evolve_id_3 = a("evolve_id_3");
			m.evolve_id_4 = a("evolve_id_4");
			m.evolve_id_5 = a("evolve_id_5");
			m.evolve_level_1 = a("evolve_level_1");
			m.evolve_level_2 = a("evolve_level_2");
			m.evolve_level_3 = a("evolve_level_3");
			m.evolve_level_4 = a("evolve_level_4");
			m.evolve_level_5 = a("evolve_level_5");
			m.evolve_unlock_level = a("evolve_unlock_level");
			m.evolve_price = a("evolve_price");
			// Monsters with no skill rows keep the Skills value that MonsterData starts with.
			if (monsterSkills.ContainsKey(m.monster_id))
				m.Skills = monsterSkills[m.monster_id];
			// the row's own look is the monster's default skin, family -1 in the skin chooser
			m.defaultSkin = m.currentSkin = new SkinData { familyId = -1, monsterId = m.monster_id, image = m.image, imageScale = m.imageScale, small_atlas_num = m.small_atlas_num };
			_monsters.Add(m);
			_byId[m.monster_id] = m;
		}

		// A monster's evolve variants are the monsters with a recipe that takes it.
		_evolveVariants = new Dictionary<int, List<MonsterData>>();
		// Scans the whole list for each monster, so the cost grows with the square of the count.
		// Every id gets an entry, which may be an empty list.
		foreach (MonsterData m in _monsters)
			_evolveVariants[m.monster_id] = _monsters.FindAll(t => t.CanEvolveFromMonster(m.monster_id));
	}

	/// <summary>
	/// Groups skill rows by monster_id in file order. Unlike the monster parser, chance, skill_id
	/// and monster_id have no empty-cell fallback and throw when blank.
	/// </summary>
	Dictionary<int, List<SkillData>> ReadSkills()
	{
		Dictionary<int, List<SkillData>> res = new Dictionary<int, List<SkillData>>();
		foreach (MyDataRow row in _readRows("monster_id", "skill_id", "type", "parameter", "trigger", "modifier", "chance", "boss_chance", "values",
			"target", "active_cell", "active_value", "active_chance", "active_turns", "start_acting_turns", "end_acting_turns", "module_acting_turns"))
		{
			Func<string, string> s = c => row.GetValueByColumn(c).ToString();
			Func<string, float> f = c => float.Parse(s(c), System.Globalization.CultureInfo.InvariantCulture);
			// An empty cell gives -1 for the active fields.
			Func<string, int> n = c => s(c) == string.Empty ? -1 : int.Parse(s(c));
			// An empty boss_chance copies chance. values is split without dropping empties, so an
			// empty cell gives a list holding one empty string.
			SkillData skill = new SkillData(int.Parse(s("skill_id")), SkillData.GetSkillType(s("type")), s("parameter"), SkillData.GetTriggerType(s("trigger")),
				SkillData.GetModifierType(s("modifier")), f("chance"), s("boss_chance") == string.Empty ? f("chance") : f("boss_chance"),
				new List<string>(s("values").Split(',')), s("target"), n("active_cell"), s("active_value"),
				s("active_chance") == string.Empty ? -1f : f("active_chance"), n("active_turns"), n("start_acting_turns"), n("end_acting_turns"), n("module_acting_turns"));
			int monster_id = int.Parse(s("monster_id"));
			if (!res.ContainsKey(monster_id))
				res.Add(monster_id, new List<SkillData>());
			res[monster_id].Add(skill);
		}
		return res;
	}

	static MonsterDataHelper Instance
	{
		get
		{
			// Reads lazily when the constructor was called with read_xml false.
			if (instance._monsters == null)
				instance.ReadObjectsListFromXml();
			return instance;
		}
	}

	/// <summary>
	/// The monsters as read (shared, not copies).
	/// </summary>
	public static List<MonsterData> MonstersList { get { return Instance._monsters; } }

	/// <summary>
	/// Builds a new filtered list on every call, and the count below builds it again.
	/// </summary>
	public static List<MonsterData> All_Available_Monsters { get { return MonstersList.FindAll(x => !x.IsWall && !x.IsShadow); } }

	public static int All_Monsters_Can_Meet_Count { get { return All_Available_Monsters.Count; } }

	/// <summary>
	/// Monster id to the monsters it can be evolved into (every monster has an entry).
	/// </summary>
	public static Dictionary<int, List<MonsterData>> EvolveVariants { get { return Instance._evolveVariants; } }

	/// <summary>
	/// The classes that summons and fights pick from.
	/// </summary>
	public static readonly List<MonsterData.Class> availableClasses = new List<MonsterData.Class>
	{
		MonsterData.Class.ATTACK, MonsterData.Class.DEFENCE, MonsterData.Class.HP, MonsterData.Class.RANGE, MonsterData.Class.BUFF
	};

	/// <summary>
	/// A fresh copy of the monster, or null (logged unless silent) when there is no such id.
	/// </summary>
	public static MonsterData GetMonsterDataById(int id, bool silent = false)
	{
		MonsterData m;
		// Returns a clone, so callers can change the result without touching the shared table.
		if (Instance._byId.TryGetValue(id, out m))
			return m.Clone();
		if (!silent)
			Debug.LogError("No monster with id " + id);
		return null;
	}

	public static SkillData GetMonsterSkill(int monster_id)
	{
		MonsterData m;
		// Gives only the first skill, or null for an unknown id or an empty skill list.
		return Instance._byId.TryGetValue(monster_id, out m) && m.Skills.Count > 0 ? m.Skills[0] : null;
	}

	public static MonsterData getRandomMonsterWithParams(MonsterData.Rarity rarity, MonsterData.Class monster_class)
	{
		// Leaves out warlords and walls. Random.Range with ints excludes the upper bound, so every
		// index 0..Count-1 can be picked.
		List<MonsterData> list = MonstersList.FindAll(x => x.rarity == rarity && x.monster_class == monster_class && !x.IsWarlord && !x.IsWall);
		return list.Count == 0 ? null : list[UnityEngine.Random.Range(0, list.Count)].Clone();
	}

	public static float GetListMonstersStrength(List<MonsterData> monsters)
	{
		float strength = 0f;
		// An empty list gives 0.
		foreach (MonsterData m in monsters)
			strength += m.GetMonsterStrength();
		return strength;
	}

	public static float GetListMonstersStrength(IEnumerable<MonsterSaveDataObscured> monsters)
	{
		// Turns each save into MonsterData through ApplySaveData, then sums with the overload
		// above.
		return GetListMonstersStrength(new List<MonsterSaveDataObscured>(monsters).ConvertAll(MonsterData.ApplySaveData));
	}
}
