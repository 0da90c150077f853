using UnityEngine;

/// <summary>
/// Makes the game's objects from their prefabs ("Prefabs/&lt;name&gt;" in Resources) under a parent at a local
/// position (the drops of a killed monster: a set, a reward, a rune, at the world point they are given), and gives
/// them their data.
/// </summary>
public static class PrefabCreator
{
	private static GameObject Create(string prefab, Transform parent, Vector3 localPosition)
	{
		GameObject source = (GameObject)Resources.Load("Prefabs/" + prefab);
		GameObject obj = (GameObject)Object.Instantiate(source);
		obj.name = source.name;
		obj.transform.parent = parent;
		obj.transform.localPosition = localPosition;
		obj.transform.localScale = source.transform.localScale;
		return obj;
	}

	private static T Create<T>(string prefab, Transform parent, Vector3 localPosition) where T : Component
	{
		return Create(prefab, parent, localPosition).GetComponent<T>();
	}

	/// <summary>
	/// A monster of the owner's kind: the player's army (ArmyMonster), an enemy (EnemyMonster) or a neutral one.
	/// </summary>
	public static FieldMonster CreateFieldMonster(Transform parent, Vector3 localPosition, MonsterData data, Vector2 coords, MonsterData.OwnerType owner, bool isFromSoul = false)
	{
		FieldMonster monster = owner == MonsterData.OwnerType.PLAYER ? Create<ArmyMonster>("ArmyMonster", parent, localPosition)
			: owner == MonsterData.OwnerType.ENEMY ? Create<EnemyMonster>("EnemyMonster", parent, localPosition)
			: Create<FieldMonster>("FieldMonster", parent, localPosition);
		data.Owner = owner;
		monster.Data = data;
		monster.Coords = coords;
		monster.IsFromSoul = isFromSoul;
		return monster;
	}

	public static BossMonster CreateBoss(Transform parent, Vector3 localPosition, MonsterData data, Vector2 coords)
	{
		BossMonster boss = Create<BossMonster>("BossMonster", parent, localPosition);
		data.Owner = MonsterData.OwnerType.ENEMY;
		boss.Data = data;
		boss.Coords = coords;
		return boss;
	}

	/// <summary>
	/// The tile of the row at index 'column' (lanes from the top, 73 apart), with its decor; depth is added to its
	/// widgets' depth.
	/// </summary>
	public static Tile CreateTile(Transform parent, RowData row, int column, int depth, string prefab, string decorName, float z)
	{
		Vector3 position = new Vector3(0f, (4 - column) * 73f, z);
		// the backpack's tile prefab carries a BackpackTile
		Tile tile = prefab == "backpack_tile" ? Create<BackpackTile>(prefab, parent, position) : Create<Tile>(prefab, parent, position);
		tile.name = prefab + "_" + row.row_id + "_" + (column + 1);
		tile.row = row.row_id;
		tile.column = column + 1;
		AddDepth(tile.gameObject, depth);
		tile.GenerateDecorAndBg(decorName);
		return tile;
	}

	public static Door CreateDoor(Transform parent, RowData row)
	{
		Door door = Create<Door>("Door", parent, new Vector3(0f, 0f, -1f));
		door.goFromRow = row.row_id;
		return door;
	}

	public static GameObject CreateUnitBackpackPlace(Transform parent, Vector3 localPosition, string name, int depth)
	{
		GameObject place = Create("UnitPlace", parent, localPosition);
		place.name = name;
		AddDepth(place, depth);
		return place;
	}

	/// <summary>
	/// An aura icon: its sprite, an optional text and the tip shown when pressed.
	/// </summary>
	public static GameObject CreateAuraIcon(Transform parent, Vector3 localPosition, string name, string description, string icon, string text = "")
	{
		GameObject aura = Create("AuraIcon", parent, localPosition);
		aura.name = name;
		aura.transform.Find("Icon").GetComponent<UISprite>().spriteName = icon;
		aura.transform.Find("Label").GetComponent<UILabel>().text = text;
		aura.GetComponent<DescriptionShower>().tipString = description;
		return aura;
	}

	/// <summary>
	/// An effect ("Prefabs/Effects/&lt;name&gt;") scaled by sizeMultiplier; none for an empty name.
	/// </summary>
	public static GameObject CreateEffect(Transform parent, Vector3 localPosition, string name, float sizeMultiplier)
	{
		if (string.IsNullOrEmpty(name))
		{
			return null;
		}
		GameObject effect = Create("Effects/" + name, parent, localPosition);
		effect.transform.localScale *= sizeMultiplier;
		return effect;
	}

	public static Chest CreateChest(Transform parent, Vector3 localPosition, Vector2 coords, ChestData data)
	{
		Chest chest = Create<Chest>("Chest", parent, localPosition);
		chest.Data = data;
		chest.Coords = coords;
		return chest;
	}

	public static DroppedSet CreateDroppedSet(Transform parent, Vector3 position, Vector2 coords, SetData data)
	{
		DroppedSet set = Create<DroppedSet>("DroppedSet", parent, position);
		set.transform.position = position;
		set.collectedSet = data;
		set.Coords = coords;
		return set;
	}

	public static RewardItem CreateRewardItem(Transform parent, Vector3 position, Vector2 coords, LevelReward data)
	{
		RewardItem item = Create<RewardItem>("RewardItem", parent, position);
		item.transform.position = position;
		item.Data = data;
		item.Coords = coords;
		return item;
	}

	public static Rune CreateRune(Transform parent, Vector3 position, Vector2 coords, RuneData data)
	{
		Rune rune = Create<Rune>("Rune", parent, position);
		rune.transform.position = position;
		rune.Data = data;
		rune.Coords = coords;
		return rune;
	}

	public static DraggableNPC CreateDraggableNPC(Transform parent, Vector3 localPosition)
	{
		return Create<DraggableNPC>("DraggableNPC", parent, localPosition);
	}

	private static void AddDepth(GameObject obj, int depth)
	{
		foreach (UIWidget widget in obj.GetComponentsInChildren<UIWidget>(true))
		{
			widget.depth += depth;
		}
	}
}
