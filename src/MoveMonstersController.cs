using UnityEngine;

/// <summary>
/// Moving the player's monsters: the move mode (what the pointer may do with monsters), the chosen monster, the
/// army under the pointer, and placing monsters on army places or in the backpack (the saved data and the army's
/// objects together). The army is the field's army in a battle, else the backpack window's army.
/// </summary>
public static class MoveMonstersController
{
	public enum MoveMode
	{
		CAN_MOVE,
		NO_MOVE,
		FUSE_EVOLVE_SELL_MODE,
		DISABLE_ALL_MODE
	}

	/// <summary>
	/// The place of a monster lifted off the army by the pointer.
	/// </summary>
	private static readonly Vector2 OFF_BOARD = new Vector2(-10f, -10f);

	public static MoveMode currentMode = MoveMode.CAN_MOVE;
	public static MoveMode prevSavedMoveMode = MoveMode.CAN_MOVE;
	public static Monster ChosenMonster;

	private static bool moveEnabled = true;

	public static ArmyController curArmyController
	{
		get { return FieldController.inField ? (ArmyController)FieldArmyController.instance : BackPackArmyController.instance; }
	}

	public static bool inField
	{
		get { return curArmyController is FieldArmyController; }
	}

	/// <summary>
	/// Sets the mode (keeping the old one to go back to, unless savePrevious is false).
	/// </summary>
	public static void SetMoveMode(MoveMode mode, bool savePrevious = true)
	{
		if (savePrevious)
		{
			prevSavedMoveMode = currentMode;
		}
		currentMode = mode;
		ApplyMode();
	}

	public static void BackToSavedMode()
	{
		SetMoveMode(prevSavedMoveMode, false);
	}

	/// <summary>
	/// Turns dragging off (or back on, as the mode allows) for a while, e.g. under a dialog.
	/// </summary>
	public static void SetMoveEnabled(bool enabled)
	{
		moveEnabled = enabled;
		ApplyMode();
	}

	private static void ApplyMode()
	{
		MonsterActionBehaviour<MoveBehaviour>.instance.SetActionAllowed(moveEnabled && (currentMode == MoveMode.CAN_MOVE || currentMode == MoveMode.FUSE_EVOLVE_SELL_MODE));
		MonsterActionBehaviour<InfoBehaviour>.instance.SetActionAllowed(currentMode != MoveMode.DISABLE_ALL_MODE);
	}

	/// <summary>
	/// Makes the monster the chosen one (none for null) and shows it as chosen or not.
	/// </summary>
	public static void SetCosenMonster(Monster monster, bool showChosen = true)
	{
		if (ChosenMonster != null && ChosenMonster != monster)
		{
			ChosenMonster.SetChosen(false);
		}
		ChosenMonster = monster;
		if (monster != null)
		{
			monster.SetChosen(showChosen);
		}
	}

	private static Vector3 PointerPosition()
	{
		return Initializer.UI_camera.ScreenToWorldPoint(Input.mousePosition);
	}

	public static Tile TileUnderMouse(Vector3 shift)
	{
		return curArmyController.GetTile(PointerPosition() + shift);
	}

	public static Monster GetMonsterUnderMouse()
	{
		return curArmyController.GetUnitUnderMouse(Initializer.UI_camera);
	}

	public static ArmyMonster GetArmyMonsterOnTile(Tile tile)
	{
		return curArmyController.GetUnitOnTile(tile);
	}

	public static Tile GetTileUnderArmyMonster(ArmyMonster monster)
	{
		return monster == null ? null : curArmyController.ArmyTiles.Find(tile => tile.Coords == monster.Coords);
	}

	/// <summary>
	/// True when the pointer is over the team panel.
	/// </summary>
	public static bool TeamPanelHit()
	{
		if (!WindowScriptCore<TeamPanelWindow>.IsInstantiatedAndShown())
		{
			return false;
		}
		Transform panel = WindowScriptCore<TeamPanelWindow>.instance.transform;
		foreach (RaycastHit hit in Physics.RaycastAll(Initializer.UI_camera.ScreenPointToRay(Input.mousePosition)))
		{
			for (Transform t = hit.transform; t != null; t = t.parent)
			{
				if (t == panel)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// The army place of field coords (the field's coords count the rows already passed).
	/// </summary>
	private static Vector2 ArmyPlace(Vector2 coords)
	{
		return coords == OFF_BOARD ? coords : coords - new Vector2(FieldController.instance.completedRows, 0f);
	}

	/// <summary>
	/// Swaps the places of two army monsters. 'depthed' keeps the second (the dragged one) drawn in front.
	/// </summary>
	public static void SwapMonsters(Monster first, Monster second, bool tweenFirst, bool tweenSecond, bool depthed, bool updateAuras)
	{
		Vector2 firstCoords = first.Coords;
		Vector2 secondCoords = second.Coords;
		UserDataStorage.SwitchTwoArmyMonsters(first.Data.real_id, second.Data.real_id);
		curArmyController.MoveArmyUnit((ArmyMonster)first, secondCoords, tweenFirst ? delegate { } : (Common.VoidDelegate)null, false, updateAuras);
		curArmyController.MoveArmyUnit((ArmyMonster)second, firstCoords, tweenSecond ? delegate { } : (Common.VoidDelegate)null, depthed, updateAuras);
	}

	/// <summary>
	/// Puts the monster on the army place at coords, or into the backpack (toBackpack). A monster already on that
	/// place swaps with it (or goes to the backpack when the moved one was off the board). 'depthed' keeps a dragged
	/// monster in front; 'save' saves the profile; 'refreshBackpack' shows the backpack list again.
	/// </summary>
	public static void PlaceMonster(Vector2 coords, Monster monster, Monster unitOnTile, bool toBackpack, bool safeMovement, bool depthed, bool save,
		bool refreshBackpack, bool updateAuras)
	{
		ArmyController army = curArmyController;
		ArmyMonster armyMonster = monster as ArmyMonster;
		if (toBackpack)
		{
			if (armyMonster != null)
			{
				UserDataStorage.RemoveUnitFromArmyToBackpack(monster.Data.ArmyPlace, save);
				army.RemoveUnitFromArmy(armyMonster);
			}
		}
		else if (armyMonster == null)
		{
			UserDataStorage.PlaceUnitToArmyFromBackpack(ArmyPlace(coords), monster.Data, save, safeMovement);
			army.PlaceArmyUnit(coords, monster.Data, updateAuras);
		}
		else if (unitOnTile != null && unitOnTile != monster && monster.Coords != OFF_BOARD)
		{
			SwapMonsters(unitOnTile, monster, false, false, depthed, updateAuras);
		}
		else
		{
			if (unitOnTile != null && unitOnTile != monster)
			{
				PlaceMonster(Vector2.zero, unitOnTile, null, true, safeMovement, false, save, false, updateAuras);
			}
			UserDataStorage.MoveArmyUnit(monster.Data.ArmyPlace, ArmyPlace(coords));
			army.MoveArmyUnit(armyMonster, coords, null, depthed, updateAuras);
		}
		if (refreshBackpack && WindowScriptCore<BackPackWindow>.IsInstantiatedAndShown())
		{
			WindowScriptCore<BackPackWindow>.instance.ShowCurFilter(true);
		}
	}
}
