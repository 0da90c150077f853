using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the battle field from the level data: the tile rows (a row per level row, 99 units
/// apart, five lanes 73 apart), the enemies, bosses, chests, doors and camps on them, and grows
/// the field row by row as the army moves. Field coords are (level row id, lane 1-5); the three
/// rows under the army (completedRows-2 .. completedRows) stay built behind it.
/// </summary>
public class FieldCreator
{
	public static readonly Vector3 ENEMY_ANGLE = new Vector3(0f, 180f, 0f);
	public const int visible_rows = 8;
	const int LANES = 5;

	public static List<int> guarantMonsters = new List<int>();
	public static List<int> canCatchMonsters = new List<int>();
	public static float strengthModifier = 1f;
	public static float MultRecomendRankDiff = 1f;

	private static FieldCreator _instance;
	public static FieldCreator instance
	{
		get { return _instance ?? (_instance = new FieldCreator()); }
	}

	public List<Tile> FieldTiles = new List<Tile>();
	public List<FieldItem> FieldItems = new List<FieldItem>();
	public List<Rune> Runes = new List<Rune>();
	public List<Door> Doors = new List<Door>();
	public List<Camp> Camps = new List<Camp>();
	public List<Vector2> LockedCoords = new List<Vector2>();
	public Dictionary<int, int> dialogIndicators = new Dictionary<int, int>();
	public Dictionary<int, int> SceneryArmyBubblesIndicators = new Dictionary<int, int>();

	public bool teleportDeclared;
	public int teleportFrom;
	public int teleportWay;
	public bool endDeclared;
	public int endRow;
	public string currentDecor = string.Empty;

	/// <summary>The last row built (level rows and the empty rows after the end).</summary>
	public int RowCount;

	private List<LevelData.GuarantedMonster> guaranteedTiles = new List<LevelData.GuarantedMonster>();
	private readonly Dictionary<int, GameObject> rows = new Dictionary<int, GameObject>();
	private readonly Dictionary<Vector2, TileData> tileDatas = new Dictionary<Vector2, TileData>();

	public bool backFadeActive
	{
		get { return endDeclared || teleportDeclared || GetActiveTeleportCamp() != null; }
	}

	/// <summary>Rows built past the end (or the teleport) of the level.</summary>
	public int emptyNumber
	{
		get
		{
			int last = endDeclared ? endRow : teleportDeclared ? teleportFrom : GetActiveTeleportCamp() != null ? (int)GetActiveTeleportCamp().Coords.x : RowCount;
			return Mathf.Max(0, RowCount - last);
		}
	}

	static LevelData Level
	{
		get { return UserDataStorage.currentLevel; }
	}

	public int getLevelMainLength()
	{
		return Level.levelMainLength > 0 ? Level.levelMainLength : Level.CountLengthFromPoint(0);
	}

	public static bool TileWithCoordsExists(Vector2 coords)
	{
		return instance.FieldTiles.Find(t => t.Coords == coords) != null;
	}

	public static void UpdateTileEffects()
	{
		foreach (Tile tile in instance.FieldTiles)
			tile.UpdateEffects();
	}

	public TileData GetTileData(Vector2 coords)
	{
		TileData data;
		return tileDatas.TryGetValue(coords, out data) ? data : null;
	}

	public int GetMinTileX()
	{
		int min = int.MaxValue;
		foreach (Tile tile in FieldTiles)
			min = Mathf.Min(min, tile.row);
		return min == int.MaxValue ? FieldController.instance.completedRows : min;
	}

	#region level
	/// <summary>
	/// Makes the level of map_level (at its chosen difficulty) the current one and starts its tints.
	/// </summary>
	static LevelData SetCurrentLevel(MapLevelDataObscured map_level)
	{
		LevelData level = NewLevelDataHelper.GetLevelData(map_level);
		level.mapLevel = map_level;
		level.currentHardType = map_level.currentHard;
		level.tempTileTint = level.colorTintTile;
		level.tempDecorTint = level.colorTintDecor;
		level.tempBackTint = level.colorTintBack;
		level.tempDoorTint = level.colorTintDoor;
		level.tempMonsterTint = level.colorTintMonster;
		level.tempChestTint = level.colorTintChest;
		UserDataStorage.currentLevel = level;
		return level;
	}

	/// <summary>
	/// Makes the level of map_level the current one and builds its field and the army.
	/// </summary>
	public void LoadLevelTiles(MapLevelDataObscured map_level)
	{
		LevelData level = SetCurrentLevel(map_level);
		ClearField(false);
		ResetFieldPosition();
		currentDecor = level.decorName;
		dialogIndicators = new Dictionary<int, int>(level.npcDialogs);
		guarantMonsters = new List<int>(level.guaranteed_ids);
		guaranteedTiles = level.GetGuarantedOnCurrentLevel();
		LevelInfoData info = LevelInfoDataHelper.GetLevelInfoData(map_level);
		canCatchMonsters = info != null ? info.GetMostRecentMonsters() : new List<int>();
		strengthModifier = level.useStrenghtModifXml
			? StrenghtDataHelper.CurrentCoefByMaxStrenght((int)MonsterDataHelper.GetListMonstersStrength(UserDataStorage.GetCurrentArmy()))
			: 1f;
		BuildRowsFrom(0);
		PlaceArmy();
	}

	/// <summary>
	/// The player's army on its three rows behind the field (a camp start moves it on later).
	/// </summary>
	static void PlaceArmy()
	{
		if (FieldArmyController.instance.ArmyUnits != null)
			FieldArmyController.instance.ClearArmyTiles(false);
		FieldArmyController.instance.CreateArmyTiles();
	}

	/// <summary>
	/// Builds the rows behind the army (row-2 .. row) empty and the visible rows after it from the
	/// level, stopping at an end, a teleport or a teleport camp.
	/// </summary>
	void BuildRowsFrom(int row)
	{
		for (int r = row - 2; r <= row; r++)
			CreateRow(RowData.EmptyRow(r, LANES), false);
		RowCount = row;
		while (RowCount < row + visible_rows)
		{
			if (RowCount < Level.Rows.Count && !endDeclared && !teleportDeclared && GetActiveTeleportCamp() == null)
				CreateNextRow();
			else
				CreateEmptytRow();
		}
	}

	public void CreateNextRow()
	{
		RowCount++;
		CreateRow(Level.Rows[RowCount - 1], true);
	}

	public void CreateEmptytRow()
	{
		RowCount++;
		CreateRow(RowData.EmptyRow(RowCount, LANES), false);
	}

	void CreateRow(RowData row, bool withObjects)
	{
		GameObject rowObject = new GameObject("FieldTileRow_" + row.row_id);
		rowObject.transform.parent = FieldController.instance.TilesContainer;
		rowObject.transform.localScale = Vector3.one;
		rowObject.transform.localPosition = new Vector3((row.row_id - 1) * Tile.WIDTH, 0f, -0.1f * row.row_id);
		rows[row.row_id] = rowObject;
		for (int i = 0; i < row.tiles.Count; i++)
		{
			Tile tile = PrefabCreator.CreateTile(rowObject.transform, row, i, 10, "field_tile", currentDecor, -0.1f);
			tile.applyColorTint(Level.tempTileTint, Level.tempDecorTint);
			FieldTiles.Add(tile);
			tileDatas[tile.Coords] = row.tiles[i];
			if (withObjects)
				CreateTileObjects(row, row.tiles[i], tile.Coords, rowObject.transform);
		}
	}

	static Vector3 FieldPosition(Vector2 coords)
	{
		return new Vector3(Tile.WIDTH * (coords.x - 1), Tile.HEIGHT * (LANES - coords.y), -1f);
	}

	void CreateTileObjects(RowData row, TileData data, Vector2 coords, Transform rowObject)
	{
		LevelData level = Level;
		if (data.HasMonster && (!data.OneTimeMonster || !UserDataStorage.LevelCompleted(level.mapLevel)))
		{
			MonsterData monster = MonsterDataHelper.GetMonsterDataById(LevelMonsterId(data.MonsterId));
			monster.level = Mathf.Max(1, level.monsters_level);
			monster.isEasyCapturable = data.easyCapturableMonster;
			EnemyMonster enemy = PlaceMonster(monster, FieldPosition(coords), coords, false);
			enemy.initialCoords = coords;
			// Guaranteed entries are kept by (level row index, lane index).
			enemy.isGuarented = guaranteedTiles.Contains(new LevelData.GuarantedMonster(data.MonsterId, new Vector2(row.row_id - 1, coords.y - 1), data.OneTimeMonster));
		}
		else if (data.HasBoss)
		{
			MonsterData bossData;
			// a raid level fights the active raid's boss with the raid's health (FieldController sends what it lost)
			if (UserDataStorage.InGuildRaidBossLevel)
				bossData = JalviRo.AllGuildInfo.GetActiveBossRaid(false).bossMonster.Clone(true, true);
			else
			{
				bossData = MonsterDataHelper.GetMonsterDataById(LevelMonsterId(data.BossId));
				bossData.level = Mathf.Max(1, level.monsters_level);
				ScaleEnemy(bossData);
			}
			BossMonster boss = PrefabCreator.CreateBoss(FieldController.instance.MonsterAndObjects, FieldPosition(coords), bossData, coords);
			boss.ApplyEulerAngles(ENEMY_ANGLE);
			boss.applyColorTint(level.tempMonsterTint);
			FieldController.instance.EnemyMonsters.Add(boss);
		}
		else if (data.HasChest)
		{
			// a premium chest's id carries its level (SerializeChestsDataHelper.PushBuffer: "p1_level_1_1_3")
			ChestData chestData = level.GetChestById(data.ChestId.StartsWith("p") ? data.ChestId + "_level_" + level.mapLevel.sector_id + "_" + level.mapLevel.location_id + "_" + level.mapLevel.level_id : data.ChestId);
			if (chestData != null)
			{
				Chest chest = Chest.CreateChest(FieldController.instance.MonsterAndObjects, FieldPosition(coords), coords, chestData);
				chest.Picture.color = level.tempChestTint;
				FieldItems.Add(chest);
			}
		}
		else if (data.HasDoorIndicator)
		{
			Door door = PrefabCreator.CreateDoor(rowObject, row);
			door.goToRow = data.DoorIndicatorWay;
			Doors.Add(door);
			LockedCoords.Add(coords);
		}
		else if (data.HasTeleportIndicator)
		{
			teleportDeclared = true;
			teleportFrom = row.row_id;
			teleportWay = data.TeleportTo;
		}
		else if (data.EndDeclared)
		{
			endDeclared = true;
			endRow = row.row_id;
		}
		else if (data.HasStageEnd)
		{
			Camp camp = ((GameObject)Object.Instantiate(Resources.Load("Prefabs/Camp"))).GetComponent<Camp>();
			camp.transform.parent = FieldController.instance.MonsterAndObjects;
			camp.transform.localPosition = FieldPosition(coords);
			camp.Coords = coords;
			camp.Data = new Stage(level.GetStagesOnLevel().IndexOf(row.row_id - 1) + 1, row.row_id, data.StageEnd_TeleportTo);
			Camps.Add(camp);
			LockedCoords.Add(coords);
		}
		else if (data.HasArmyBubble)
		{
			SceneryArmyBubblesIndicators[row.row_id] = data.ArmyBubbleId;
		}
	}

	/// <summary>
	/// The monster a level tile stands for: a random one of its randomization list, else its shift.
	/// </summary>
	static int LevelMonsterId(int id)
	{
		List<int> random;
		if (Level.monsterRandomization.TryGetValue(id, out random) && random.Count > 0)
			return random[Random.Range(0, random.Count)];
		int shifted;
		return Level.monsterShift.TryGetValue(id, out shifted) ? shifted : id;
	}

	static void ScaleEnemy(MonsterData data)
	{
		if (FieldController.isMultiplayer)
			return;
		if (Level.useStrenghtModifXml)
			data.MultAllMainSkills(strengthModifier);
		data.MultAllMainSkills(MultRecomendRankDiff);
		if (!Level.mapLevel.GetThisLocation().isEvoLocation)
			data.MultAllMainSkills(WindowScriptCore<ChooseLevelWindow>.instance.getCurrentMultByHard());
	}

	/// <summary>
	/// Puts an enemy on the field at coords (localPosition in the monsters' container). Level
	/// monsters are scaled to the level; summoned ones come as they are.
	/// </summary>
	public EnemyMonster PlaceMonster(MonsterData monster, Vector3 localPosition, Vector2 coords, bool summoned, int depthShift = 0)
	{
		if (!summoned)
			ScaleEnemy(monster);
		EnemyMonster enemy = PrefabCreator.CreateFieldMonster(FieldController.instance.MonsterAndObjects, localPosition, monster, coords, MonsterData.OwnerType.ENEMY) as EnemyMonster;
		enemy.ApplyEulerAngles(ENEMY_ANGLE);
		enemy.applyColorTint(Level.tempMonsterTint);
		enemy.setDepth((int)coords.y + depthShift);
		enemy.name = "enemy_" + coords.x + "_" + coords.y;
		FieldController.instance.EnemyMonsters.Add(enemy);
		return enemy;
	}
	#endregion

	#region camps
	/// <summary>
	/// The stage camp on the field: the army walks up to it (the field stops growing and
	/// scrolling), rests there (CheckForCamp), or is taken on from it once the enemies are dead
	/// (its stage's teleport).
	/// </summary>
	public Camp GetActiveCamp()
	{
		return Camps.Find(c => c != null);
	}

	public Camp GetActiveTeleportCamp()
	{
		return GetActiveCamp();
	}

	public void DestroyCamp(Camp camp)
	{
		if (camp == null)
			return;
		Camps.Remove(camp);
		LockedCoords.Remove(camp.Coords);
		camp.TweenDestroy();
	}
	#endregion

	#region moving
	/// <summary>
	/// Collects the items the army leaves behind with its last row.
	/// </summary>
	public void CollectBackRewards()
	{
		int backRow = FieldController.instance.completedRows - 2;
		FieldController.instance.CollectFieldRewards(x => x.CanCollect() && x.Coords.x <= backRow);
	}

	public void DestroyInvisibleRevards()
	{
		int minRow = FieldController.instance.completedRows - 2;
		for (int i = FieldItems.Count - 1; i > -1; i--)
		{
			if (FieldItems[i].Coords.x < minRow)
				FieldItems[i].Destroy();
		}
	}

	public void DestroyInvisibleRow()
	{
		int minRow = FieldController.instance.completedRows - 2;
		foreach (int row in new List<int>(rows.Keys))
		{
			if (row < minRow)
				DestroyRow(row);
		}
	}

	void DestroyRow(int row)
	{
		FieldTiles.RemoveAll(t => t.row == row);
		for (int lane = 1; lane <= LANES; lane++)
			tileDatas.Remove(new Vector2(row, lane));
		Doors.RemoveAll(d => d == null || d.goFromRow == row);
		InstantiateHelper.instance.PushTile(rows[row]);
		rows.Remove(row);
	}

	/// <summary>
	/// Rebuilds the field at the row the army is teleported to (FieldController.completedRows is
	/// already that row) and moves the army there.
	/// </summary>
	public void TeleportToRow(int row, bool showBackDoor, int backRow, bool comeBackable)
	{
		// The army's row before the jump: a unit's coords less its place in the army.
		List<ArmyMonster> units = FieldArmyController.instance.ArmyUnits;
		int oldRow = units.Count > 0 ? Mathf.RoundToInt(units[0].Coords.x - units[0].centerShift.x - units[0].Data.ArmyPlace.x) : 0;
		ClearField(false);
		LevelData level = Level;
		currentDecor = level.currentDoorDecor.ContainsKey(row) ? level.currentDoorDecor[row] : level.decorName;
		FieldArmyController.instance.ClearArmyTiles(true);
		FieldArmyController.instance.TeleportArmy(oldRow, row, showBackDoor, currentDecor, comeBackable);
		BuildRowsFrom(row);
		UpdateTileEffects();
	}
	#endregion

	/// <summary>
	/// A PvP field: empty rows with the end at the last one, the player's army behind and the
	/// rival's army mirrored in front of it (its front row on row 1).
	/// </summary>
	public void CreateMultiplayerTiles(PVPPlayer enemy)
	{
		ClearField(false);
		ResetFieldPosition();
		// a fight from the map before any level was played: the field of the player's last level
		if (Level == null)
			SetCurrentLevel(new MapLevelDataObscured(UserDataStorage.lastSectorId, UserDataStorage.lastLocationId, UserDataStorage.lastLevelId, "Level", "Sector"));
		currentDecor = Level.decorName;
		dialogIndicators.Clear();
		for (int r = -2; r <= visible_rows; r++)
			CreateRow(RowData.EmptyRow(r, LANES), false);
		RowCount = visible_rows;
		endDeclared = true;
		endRow = RowCount;
		PlaceArmy();
		int real_id = 4050;
		foreach (MonsterSaveDataObscured save in enemy.ArmyMonsterSaveData)
		{
			MonsterData monster = MonsterData.ApplySaveData(save);
			monster.real_id = real_id++;
			Vector2 coords = new Vector2(1f - save.ArmyPlace.x, save.ArmyPlace.y);
			PlaceMonster(monster, FieldPosition(coords), coords, true);
		}
	}

	/// <summary> The field, the army and the skies where the first level of a run has them, not where the last fight scrolled to. </summary>
	static void ResetFieldPosition()
	{
		FieldArmyController.ResetArmyPosition();
		FieldController field = FieldController.instance;
		field.TilesContainer.localPosition = field.MonsterAndObjects.localPosition = field.EffectContainer.localPosition = Vector3.zero;
		field._sky_1.transform.localPosition = field._sky_2.transform.localPosition = Vector3.zero;
	}

	/// <summary>
	/// Removes every tile row, the enemies and the field objects; keepItems leaves the field items
	/// in place.
	/// </summary>
	public void ClearField(bool keepItems)
	{
		foreach (EnemyMonster enemy in FieldController.instance.EnemyMonsters ?? new List<EnemyMonster>())
		{
			if (enemy != null)
				InstantiateHelper.instance.PushFieldMonster(enemy.gameObject);
		}
		FieldController.instance.EnemyMonsters = new List<EnemyMonster>();
		foreach (int row in new List<int>(rows.Keys))
			DestroyRow(row);
		FieldTiles.Clear();
		if (!keepItems)
		{
			for (int i = FieldItems.Count - 1; i > -1; i--)
				FieldItems[i].Destroy();
			FieldItems.Clear();
			Runes.Clear();
		}
		foreach (Camp camp in Camps)
		{
			if (camp != null)
				Object.Destroy(camp.gameObject);
		}
		Camps.Clear();
		Doors.Clear();
		LockedCoords.Clear();
		SceneryArmyBubblesIndicators.Clear();
		teleportDeclared = false;
		endDeclared = false;
		RowCount = 0;
	}
}
