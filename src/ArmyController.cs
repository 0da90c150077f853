/*
 * Builds and manages the player's army area: a 3-by-5 grid of tiles, laid out as child rows of the
 * ArmyTiles container, and the ArmyMonster objects placed on it under the ArmyUnits container.
 * CreateArmyTiles or TeleportArmy build rows through CreateRow. Unless teleporting, CreateRow also
 * spawns stored army monsters through PlaceArmyUnit. ClearArmyTiles tears them down again.
 * ArmyUnits and ArmyTiles are shared state that the lookup, movement and highlighting methods
 * search, so they must be built before those methods are called. Checks against
 * BackPackArmyController switch the tile prefab, the decor and the per-tile indicators.
 */
using System.Collections.Generic;
using UnityEngine;

public class ArmyController : MonoBehaviourExt
{
	protected const int ARMY_ROWS = 3;

	protected const int ARMY_COLUMNS = 5;

	/// <summary>
	/// Evaluates to -3, so rows built by CreateArmyTiles get ids -2, -1 and 0, and rows built by
	/// TeleportArmy end at newRow.
	/// </summary>
	protected const int ARMY_ROW_SHIFT = ARMY_ROWS * (-1);

	protected static Vector3 StartPosition = new Vector3(0f, 0f, -20f);

	private Transform _ArmyUnitsCont;

	/// <summary>
	/// The child is looked up by name on first access and cached. While the child is missing, each
	/// access repeats the Find and returns null.
	/// </summary>
	public Transform ArmyUnitsCont
	{
		get
		{
			if (_ArmyUnitsCont == null)
			{
				_ArmyUnitsCont = transform.Find("ArmyUnits");
			}
			return _ArmyUnitsCont;
		}
	}

	private Transform _ArmyTilesContainer;

	/// <summary>
	/// Uses the same lazy cached lookup as ArmyUnitsCont, for the child that holds the tile rows.
	/// </summary>
	public Transform ArmyTilesContainer
	{
		get
		{
			if (_ArmyTilesContainer == null)
			{
				_ArmyTilesContainer = transform.Find("ArmyTiles");
			}
			return _ArmyTilesContainer;
		}
	}

	public List<Tile> ArmyTiles;

	private Dictionary<int, Transform> ArmyRows;

	public List<ArmyMonster> ArmyUnits;

	/// <summary>
	/// Returns the largest Coords.x among the units. The search starts from 0, so an empty army, or
	/// one with only negative rows, yields 0.
	/// </summary>
	public float rightArmyCoord()
	{
		float result = 0f;
		foreach (ArmyMonster armyMonster in ArmyUnits)
		{
			if (result < armyMonster.Coords.x)
			{
				result = armyMonster.Coords.x;
			}
		}
		return result;
	}

	public void setArmyUnitsPvpBoostUpdate()
	{
        // The boss raid bonuses are reset before each unit recomputes its PvP skill boosts, so no
        // raid bonus carries into the PvP values.
        UserDataStorage.BossRaidBoosterBonuses = (new BoosterBonusData());
		foreach (ArmyMonster armyMonster in ArmyUnits)
		{
			armyMonster.Data.setPvpSkillsBoostUpdate();
		}
	}

	public void setArmyUnitsLvlBoostUpdate()
	{
		// The raid boost applies only when a level is loaded and it is a guild raid boss level.
		// Every other path resets the bonuses to a fresh BoosterBonusData.
		bool flag = false;
		if (UserDataStorage.currentLevel != null)
		{
			flag = UserDataStorage.InGuildRaidBossLevel;
		}
		else
		{
            UserDataStorage.BossRaidBoosterBonuses = (new BoosterBonusData());
		}
		if (flag)
		{
			// The boost is applied before the loop below so that each unit's level skill update
			// sees it. The battlefield window is told afterwards, with the all-attack bonus.
			GuildCastleDataHelper.applyBossRaidBoost();
		}
		else
		{
            UserDataStorage.BossRaidBoosterBonuses = (new BoosterBonusData());
		}
		foreach (ArmyMonster armyMonster in ArmyUnits)
		{
			armyMonster.Data.setLvlSkillsBoostUpdate();
		}
		if (flag)
		{
			float allAttackAllBonus = UserDataStorage.BossRaidBoosterBonuses.allAttackAllBonus;
			WindowScriptCore<BattlefieldWindow>.instance.SetBossBoost(true, allAttackAllBonus);
		}
	}

	/// <summary>
	/// Unless teleporting, every unit is flagged terminated, handed to
	/// InstantiateHelper.PushFieldMonster, and the unit list is reset. When teleporting, the units
	/// stay and only the tiles are rebuilt.
	/// </summary>
	public virtual void ClearArmyTiles(bool isTeleporting = false)
	{
		if (!isTeleporting)
		{
			for (int i = 0; i < ArmyUnits.Count; i++)
			{
				ArmyUnits[i].monsterTerminated = true;
				InstantiateHelper.instance.PushFieldMonster(ArmyUnits[i].gameObject);
			}
		}
		// Walks the children backwards. Tile rows inside the tiles container are destroyed. The
		// units container and any child named Sword are kept. Every other child is destroyed.
		for (int j = transform.childCount - 1; j > -1; j--)
		{
			Transform child = transform.GetChild(j);
			if (child.name == ArmyTilesContainer.name)
			{
				foreach (Transform child2 in child)
				{
					Object.Destroy(child2.gameObject);
				}
			}
			else if (!(child.name == ArmyUnitsCont.name))
			{
				if (child.name != "Sword")
				{
					Object.Destroy(child.gameObject);
				}
			}
		}
		if (!isTeleporting)
		{
			ArmyUnits = new List<ArmyMonster>();
		}
		ArmyTiles = new List<Tile>();
	}

	/// <summary>
	/// Builds three rows of five army_tile entries with ids -2 to 0 and creates each row through
	/// CreateRow. CreateRow also places saved army units, so ArmyUnits is reset first.
	/// </summary>
	public virtual void CreateArmyTiles()
	{
		ArmyUnits = new List<ArmyMonster>();
		List<RowData> rows = new List<RowData>();
		ArmyTiles = new List<Tile>();
		for (int i = 1; i <= ARMY_ROWS; i++)
		{
			List<TileData> rowTiles = new List<TileData>();
			for (int j = 1; j <= ARMY_COLUMNS; j++)
			{
				rowTiles.Add(new TileData("army_tile"));
			}
			rows.Add(new RowData(i + ARMY_ROW_SHIFT, rowTiles));
		}
		for (int k = 0; k < rows.Count; k++)
		{
			CreateRow(rows[k]);
		}
	}

	/// <summary>
	/// Rebuilds the three rows so they end at newRow (for newRow 7 the ids are 5, 6 and 7) without
	/// placing units. It then shifts every unit's Coords.x by newRow - oldRow: with oldRow 2 and
	/// newRow 7, row 3 becomes row 8.
	/// </summary>
	public virtual void TeleportArmy(int oldRow, int newRow, bool showExitDoor = false, string decorName = "", bool isComeBackable = false)
	{
		List<RowData> rows = new List<RowData>();
		ArmyTiles = new List<Tile>();
		for (int i = 1; i <= ARMY_ROWS; i++)
		{
			List<TileData> rowTiles = new List<TileData>();
			for (int j = 1; j <= ARMY_COLUMNS; j++)
			{
				rowTiles.Add(new TileData("army_tile"));
			}
			rows.Add(new RowData(i + newRow + ARMY_ROW_SHIFT, rowTiles));
		}
		bool showDoor = false;
		for (int k = 0; k < rows.Count; k++)
		{
			// Only the middle row (k == 1) gets the exit door.
			showDoor = (k == 1 && showExitDoor);
			CreateRow(rows[k], true, showDoor, decorName, oldRow, newRow, isComeBackable);
		}
		foreach (ArmyMonster armyUnit in ArmyUnits)
		{
			armyUnit.Coords = new Vector2(armyUnit.Coords.x - (float)oldRow + (float)newRow, armyUnit.Coords.y);
		}
	}

	/// <summary>
	/// Shifts only the logical Coords; the transforms are not moved here.
	/// </summary>
	public void PlusEachArmyUnitsXCoords(int plus_x)
	{
		foreach (ArmyMonster armyUnit in ArmyUnits)
		{
			armyUnit.Coords += new Vector2(plus_x, 0f);
		}
	}

	protected void CreateRow(RowData row, bool isTeleporting = false, bool showDoor = false, string decor = "", int fromRow = -1, int toRow = -1, bool isComeBackable = false)
	{
		// Each row is a new GameObject under the tiles container, offset 99 per row id along x and
		// -0.1 per id along z. Row 0 sits at x -99, z 0, and row -2 at x -297, z 0.2.
		GameObject gameObject = new GameObject("ArmyTileRow_" + row.row_id);
		float num = -0.1f;
		gameObject.transform.parent = ArmyTilesContainer;
		gameObject.layer = ArmyTilesContainer.gameObject.layer;
		gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
		gameObject.transform.localPosition = new Vector3((float)(row.row_id - 1) * 99f, 0f, num * (float)row.row_id);
		string tile_prefab_name = (!(this is BackPackArmyController)) ? "field_tile" : "backpack_tile";
		// Backpack tiles always use wood decor. Otherwise the decor argument is used unless it is
		// empty, falling back to the current level's decor, which then needs currentLevel to be
		// set.
		string decorName = (!(this is BackPackArmyController)) ? ((!(decor == string.Empty)) ? decor : UserDataStorage.currentLevel.decorName) : "wood";
		for (int i = 0; i < row.tiles.Count; i++)
		{
			Tile tile = PrefabCreator.CreateTile(gameObject.transform, row, i, 10, tile_prefab_name, decorName, num);
			if (!(this is BackPackArmyController))
			{
				tile.applyColorTint(UserDataStorage.currentLevel.tempTileTint, UserDataStorage.currentLevel.tempDecorTint);
			}
			ArmyTiles.Add(tile);
			Vector2 tileCoords2 = new Vector2(tile.row, tile.column);
			// On a normal build, each tile asks storage for a saved army monster at its coords. A
			// teleport keeps the existing units, so none are spawned.
			if (!isTeleporting)
			{
				MonsterData armyMonsterByPlace = UserDataStorage.GetArmyMonsterByPlace(tileCoords2);
				if (armyMonsterByPlace != null)
				{
					Vector2 tile_coords = new Vector2(tile.row, tile.column);
					ArmyMonster armyMonster = PlaceArmyUnit(tile_coords, armyMonsterByPlace, false);
					armyMonster.InitImageColor();
					// Health is restored only when there is no camp.
					if (!UserDataSaveModule.hasCamp)
					{
						armyMonster.RestoreHealth();
					}
				}
				else if (tile is BackpackTile)
				{
					(tile as BackpackTile).SetIndicatorsEnabled(topLevelIndicator: false, inbornIndicator: false);
				}
			}
		}
		if (showDoor)
		{
			Door door = PrefabCreator.CreateDoor(gameObject.transform, row);
			// The door asks before opening when the move goes to a row not beyond the one left. A
			// comeback door is marked as not yet opened and stores the reverse route, from toRow
			// back to fromRow.
			door.askForOpening = (toRow <= fromRow);
			door.initBackground(decorName);
			door.isOpenedBefore = true;
			door.transform.position += new Vector3(0f, 0f, -0.1f);
			if (isComeBackable)
			{
				door.isOpenedBefore = false;
				door.goToRow = fromRow;
				door.goFromRow = toRow;
				door.lastOpenTime = true;
			}
		}
	}

	public ArmyMonster PlaceArmyUnit(Vector2 tile_coords, MonsterData armyUnit, bool updateAura = true)
	{
		armyUnit.RecountSetBonuses();
		// The unit is placed at local ((row - completedRows - 1) * 99, (5 - column) * 73, -1).
		// With completedRows 2, coords (4, 3) give (99, 146, -1).
		float x = (tile_coords.x - (float)FieldController.instance.completedRows - 1f) * 99f;
		float x2 = (5f - tile_coords.y) * 73f;
		Vector3 initialPos = new Vector3(x, x2, -1f);
		ArmyMonster armyMonster = PrefabCreator.CreateFieldMonster(ArmyUnitsCont, initialPos, armyUnit, tile_coords, MonsterData.OwnerType.PLAYER, false) as ArmyMonster;
		armyMonster.Data.Owner = MonsterData.OwnerType.PLAYER;
		// ArmyPlace is stored relative to completedRows, here (2, 3), while the object name keeps
		// the absolute coords.
		armyMonster.Data.ArmyPlace = tile_coords - new Vector2((float)FieldController.instance.completedRows, 0f);
		armyMonster.Data.ResetBuffsAndHealth();
		armyMonster.setDepth(System.Convert.ToInt32(tile_coords.y));
		armyMonster.name = "unit_" + tile_coords.x + "_" + tile_coords.y;
		ArmyUnits.Add(armyMonster);
		bool godMode = false;
		// Backpack units show rarity info, stay at full health and light their tile's level
		// indicator, which is green at max level.
		if (this is BackPackArmyController)
		{
			godMode = true;
			BackpackTile backpackTile = ArmyTiles.Find((Tile obj) => tile_coords == obj.Coords) as BackpackTile;
			if (backpackTile != null)
			{
				backpackTile.SetIndicatorsEnabled(true, armyUnit.inbornModificator != null && armyUnit.inbornModificator.HasInbornBonus(),
                    armyUnit.level, armyUnit.level == armyUnit.max_level, armyUnit.real_id == UserDataStorage.WarlordRealId,
                    armyUnit.inbornModificator != null && armyUnit.inbornModificator.HasInbornBonus() 
                    ? armyUnit.inbornModificator.modifierType : ModifierType.GREEN);
			}
			armyMonster.health = armyMonster.max_health;
		}
		else
		{
			godMode = false;
		}
		armyMonster.SetRarityInfoEnabled(godMode);
		// Auras are refreshed after the unit has joined ArmyUnits, so the new unit is counted.
		FieldController.instance.UpdateAuras(updateAura);
		if (armyUnit.inbornModificator != null)
		{
			armyUnit.inbornModificator.monster = armyUnit;
		}
		return armyMonster;
	}

	public void RemoveUnitFromArmy(ArmyMonster armyUnit)
	{
		// Backpack tiles lose their indicators before the unit leaves ArmyUnits and its object
		// goes to InstantiateHelper.PushFieldMonster.
		if (this is BackPackArmyController)
		{
			BackpackTile backpackTile = ArmyTiles.Find((Tile obj) => armyUnit.Coords == obj.Coords) as BackpackTile;
			if (backpackTile != null)
			{
				backpackTile.SetIndicatorsEnabled(false, false);
			}
		}
		ArmyUnits.Remove(armyUnit);
		InstantiateHelper.instance.PushFieldMonster(armyUnit.gameObject);
	}

	public void MoveArmyUnit(ArmyMonster armyUnit, Vector2 newCoords, Common.VoidDelegate OnTweenCompleted = null, bool depthed = false, bool updateAuras = true)
	{
		// The instance need not be in ArmyUnits itself: a listed unit with the same positive
		// real_id is enough. Otherwise the move is logged and abandoned.
		if (!ArmyUnits.Contains(armyUnit))
		{
			ArmyMonster armyMonster = ArmyUnits.Find((ArmyMonster obj) => obj.Data.real_id == armyUnit.Data.real_id && obj.Data.real_id > 0);
			if (armyMonster == null)
			{
				Debug.LogError("THERE IS NO SUCH MONSTER " + armyUnit.name + "IN THE ARMY. hash: " + armyUnit.GetHashCode());
				return;
			}
		}
		// A tween runs only when a completion callback is given; otherwise the unit snaps into
		// place at once. The target uses the PlaceArmyUnit grid formula, with z -11 when depthed
		// and -1 otherwise.
		bool tween = OnTweenCompleted != null;
		float x = (newCoords.x - (float)FieldController.instance.completedRows - 1f) * 99f;
		float x2 = (5f - newCoords.y) * 73f;
		int delta_y = (int)(newCoords.y - armyUnit.Coords.y);
		Vector3 newLocalCoords = new Vector3(x, x2, depthed ? (-11) : (-1));
		Vector3 shift = newLocalCoords - armyUnit.transform.localPosition;
		armyUnit.TargetCoords = newCoords;
		armyUnit.isMoving = true;
		Common.VoidDelegate t_completeCallback = delegate
		{
			// The old tile must be found before Coords is overwritten below, or this lookup would
			// return the destination tile.
			Tile tempTile = ArmyTiles.Find((Tile obj) => armyUnit.Coords == obj.Coords);
			if (this is BackPackArmyController)
			{
				BackpackTile backpackTile = ArmyTiles.Find((Tile obj) => newCoords == obj.Coords) as BackpackTile;
				if (backpackTile != null)
				{
					backpackTile.SetIndicatorsEnabled(true, armyUnit.Data.inbornModificator != null && armyUnit.Data.inbornModificator.HasInbornBonus(), 
                        armyUnit.Data.level, armyUnit.Data.level == armyUnit.Data.max_level, armyUnit.Data.real_id == UserDataStorage.WarlordRealId, 
                        armyUnit.Data.inbornModificator != null && armyUnit.Data.inbornModificator.HasInbornBonus() 
                        ? armyUnit.Data.inbornModificator.modifierType : ModifierType.GREEN);
				}
			}
			armyUnit.transform.localPosition = newLocalCoords;
			armyUnit.isMoving = false;
			armyUnit.Coords = newCoords;
			// After the move, a backpack tile left empty has its indicators cleared.
			if (this is BackPackArmyController && GetUnitOnTile(tempTile) == null && tempTile != null)
			{
				BackpackTile backpackTile2 = ArmyTiles.Find((Tile obj) => tempTile.Coords == obj.Coords) as BackpackTile;
				if (GetUnitOnTile(backpackTile2) == null)
				{
					backpackTile2.SetIndicatorsEnabled(false, false);
				}
			}
			// Depth changes by the row difference delta_y, with an extra -10 when depthed.
			armyUnit.setDepth(delta_y, depthed ? (-10) : 0);
			if (tween)
			{
				OnTweenCompleted();
			}
			if (updateAuras)
			{
				FieldController.instance.UpdateAuras(true);
			}
		};
		if (tween)
		{
			MyUtil.TweenShiftTransform(armyUnit.transform, 0.1f, shift, t_completeCallback);
		}
		else
		{
			t_completeCallback();
		}
	}

	public ArmyMonster GetUnit(Vector3 globalPos)
	{
		ArmyMonster armyMonster = null;
		// Among active units whose collider contains the point, the one with the lowest world y
		// wins. If no unit is hit, the unit on the tile under the point is used.
		for (int i = 0; i < ArmyUnits.Count; i++)
		{
			if (ArmyUnits[i].Collided(globalPos) && ArmyUnits[i].gameObject.activeInHierarchy)
			{
				bool flag = armyMonster == null || armyMonster.transform.position.y > ArmyUnits[i].transform.position.y;
				if (flag)
				{
					armyMonster = ArmyUnits[i];
				}
			}
		}
		if (armyMonster == null)
		{
			Tile tile = GetTile(globalPos);
			if (tile != null)
			{
				armyMonster = GetUnitOnTile(tile);
			}
		}
		return armyMonster;
	}

	public ArmyMonster GetUnitUnderMouse(Camera cam)
	{
		Vector3 globalPosition = cam.ScreenToWorldPoint(Input.mousePosition);
		return GetUnit(globalPosition);
	}

	public Tile GetTile(Vector3 globalPos)
	{
		Tile tile = null;
		// Army tiles are checked first. Field tiles are searched only when
		// MoveMonstersController.inField is set. The first hit wins.
		for (int i = 0; i < ArmyTiles.Count; i++)
		{
			if (ArmyTiles[i].Collided(globalPos))
			{
				tile = ArmyTiles[i];
				break;
			}
		}
		if (tile == null && MoveMonstersController.inField)
		{
			for (int j = 0; j < FieldCreator.instance.FieldTiles.Count; j++)
			{
				Tile tile2 = FieldCreator.instance.FieldTiles[j];
				if (tile2.Collided(globalPos))
				{
					tile = tile2;
					break;
				}
			}
		}
		return tile;
	}

	public Tile GetTileUnderMouse(Camera cam, Vector3 selectionShift)
	{
		Vector3 globalPosition = cam.ScreenToWorldPoint(Input.mousePosition + selectionShift);
		return GetTile(globalPosition);
	}

	public ArmyMonster GetUnitOnCoords(Vector2 coords)
	{
		// Single-size units match on Coords; larger units match any entry in occupiedTiles.
		return ArmyUnits.Find(delegate(ArmyMonster a_unit)
		{
			if (a_unit.Data.size == 1)
			{
				return a_unit.Coords == coords;
			}
			return a_unit.occupiedTiles.Contains(coords);
		});
	}

	public ArmyMonster GetUnitOnTile(Tile tile)
	{
		if (tile == null)
		{
			return null;
		}
		// Matches only on each unit's Coords, so a larger unit is found only from its anchor tile.
		return ArmyUnits.Find((ArmyMonster a_unit) => a_unit.Coords == tile.Coords);
	}

	/// <summary>
	/// In this base class, these three queries return null.
	/// </summary>
	public virtual List<Tile> AvailableTiles()
	{
		return null;
	}

	public virtual List<Tile> AvailableAndNoEnemyTiles()
	{
		return null;
	}

	public virtual List<Tile> AvailableAndFreeTiles()
	{
		return null;
	}

	public virtual void UnchooseAllUnits()
	{
		for (int i = 0; i < ArmyUnits.Count; i++)
		{
			ArmyUnits[i].SetChosen(false);
		}
	}

	/// <summary>
	/// Returns army members with no unit on the field that have the modifier (or any, for NO) and
	/// were not summoned this level. Outside FieldArmyController notReserved stays false, so the list is
	/// always empty there.
	/// </summary>
	public List<MonsterData> GetDeadArmyUnitsWithModifier(SkillData.ModifierType modif)
	{
		// ConvertAll with an identity selector makes a new list holding the same MonsterData
		// references.
		List<MonsterData> list = UserDataStorage.ArmyShallowCopy.ConvertAll((MonsterData a_unit) => a_unit);
		List<MonsterData> deadUnits = new List<MonsterData>();
		foreach (MonsterData item in list)
		{
			MonsterData copyMon = item;
			bool notOnField = ArmyUnits.Find((ArmyMonster mon) => mon.Data.real_id == copyMon.real_id) == null;
			bool notReserved = false;
			if (this is FieldArmyController)
			{
				notReserved = !(this as FieldArmyController).reservedRealIds.Contains(copyMon.real_id);
			}
			bool hasModifier = copyMon.HasModifier(modif) || modif == SkillData.ModifierType.NO;
			bool summoned_on_level = copyMon.summoned_on_level;
			if (notOnField && hasModifier && !summoned_on_level && notReserved)
			{
				deadUnits.Add(copyMon);
			}
		}
		return deadUnits;
	}

	public int MaxArmyTurnsBeforeUnsummon()
	{
		// Returns -2 when the army is empty or every unit's counter is below -2.
		int num = -2;
		for (int i = 0; i < ArmyUnits.Count; i++)
		{
			if (ArmyUnits[i].turns_before_unsummon > num)
			{
				num = ArmyUnits[i].turns_before_unsummon;
			}
		}
		return num;
	}

	public virtual void SetTilesOnDraggedMonsterHighlighted(MonsterData monster, Tile tile, bool highlighted, Common.TileDelegate tileFilter)
	{
		// When highlighting, only the tile at the monster's ArmyPlace that also passes tileFilter
		// gets DRAG_MONSTER, and every other tile is blanked. The filter is never called for those
		// other tiles. Unhighlighting clears every tile.
		foreach (Tile armyTile in ArmyTiles)
		{
			if (highlighted)
			{
				if (armyTile.Coords == monster.ArmyPlace && tileFilter(armyTile, highlighted))
				{
					armyTile.SetTileHighlight(Tile.TileHighlightning.DRAG_MONSTER);
				}
				else
				{
					armyTile.SetTileHighlight(Tile.TileHighlightning.BLANK);
				}
			}
			else
			{
				armyTile.SetTileHighlight(Tile.TileHighlightning.NOT_HIGHLIGHTED);
			}
		}
	}
}
