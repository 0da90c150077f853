/*
 * Adapts ArmyController to the backpack grid in the team panel. Cleared tiles go to
 * InstantiateHelper.PushBackpackTile, and created tiles get a lock state and hint icon from
 * UserDataStorage. The tile queries filter ArmyTiles against the unlocked positions stored in
 * UserDataStorage.ArmyTiles. Drag highlighting picks either this grid or the current army
 * controller's tiles, depending on the highlighted flag.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class BackPackArmyController : ArmyController
{
	private static BackPackArmyController _instance;
	
	/// <summary>
	/// Found on first access under the TeamPanelWindow's MyArmyContainer child and cached after
	/// that.
	/// </summary>
	public static BackPackArmyController instance 
	{
		get 
		{
			if (_instance == null) 
			{
				_instance = WindowScriptCore<TeamPanelWindow>.instance.transform.Find("MyArmyContainer").GetComponent<BackPackArmyController>() as BackPackArmyController;
			}
			return _instance;
		}
	}
	
	public override void ClearArmyTiles(bool isTeleporting = false)
	{
		for(int i = ArmyTiles.Count-1; i > -1; --i)
		{
			// Every tile is handed to the helper before the base class clears the list.
			InstantiateHelper.instance.PushBackpackTile(ArmyTiles[i].gameObject);
		}
		base.ClearArmyTiles(isTeleporting);
	}
	
	public override void CreateArmyTiles()
	{
		base.CreateArmyTiles();
		
		// Needs the tiles created by the base call, so it must run after it.
		SetTilesStates();
	}
	
	public void reInitDecors(string decor)
	{
		foreach(var tile in ArmyTiles)
		{
			tile.GenerateDecorAndBg(decor);
		}
	}
	
	public void SetTilesStates()
	{
		var arrToUnlock = UserDataStorage.GetTilesToUlock();
		var arrUnlocked = (List<CodeStage.AntiCheat.ObscuredTypes.ObscuredVector2>)UserDataStorage.ArmyTiles;
		for(int i = 0; i < ArmyTiles.Count; ++i)
		{
			var backpackTile = ArmyTiles[i] as BackpackTile;
			var curState = BackpackTile.State.LOCKED;
			var canUnlock = arrToUnlock.Contains(backpackTile.Coords);
			var isUnlocked = arrUnlocked.Contains(backpackTile.Coords);
			// Precedence is unlocked, then unlockable, then locked.
			if(isUnlocked)
			{
				curState = BackpackTile.State.OPEN;
			}
			else if(canUnlock)
			{
				curState = BackpackTile.State.CAN_UNLOCK;
			}
			else
			{
				curState = BackpackTile.State.LOCKED;
			}
			backpackTile.tileState = curState;
			var curHintState = BackpackTile.HintIconState.NO;
			
			// Hint icons appear only on locked tiles until the hint level is completed: column x 0
			// gets melee, x -1 gets ranged and every other column gets none.
			if(backpackTile.tileState == BackpackTile.State.LOCKED && !UserDataStorage.LevelCompleted(MapLevelDataObscured.ARMY_HINT_ICONS_LEVEL))
			{
				if(backpackTile.Coords.x == 0)
					curHintState = BackpackTile.HintIconState.MEELE;
				else if(backpackTile.Coords.x == -1)
					curHintState = BackpackTile.HintIconState.RANGED;
			}
			backpackTile.SetHintIcon(curHintState);
			
		}
	}
	
	public override List<Tile> AvailableTiles()
	{
		var result = ArmyTiles.FindAll((tile)=>
		{
			// The lookup key is built from row and column, not from Coords as in SetTilesStates.
			var pos = new Vector2(tile.row, tile.column);
			return UserDataStorage.ArmyTiles.Contains(pos);
		});
		return result;
	}
	
	/// <summary>
	/// In this grid it applies the same test as AvailableTiles.
	/// </summary>
	public override List<Tile> AvailableAndNoEnemyTiles()
	{
		var result = ArmyTiles.FindAll((tile)=>
		{
			var pos = new Vector2(tile.row, tile.column);
			return UserDataStorage.ArmyTiles.Contains(pos);
		});
		return result;
	}
	
	public override List<Tile> AvailableAndFreeTiles()
	{
		var result = ArmyTiles.FindAll((tile)=>
			{
				var pos = new Vector2(tile.row, tile.column);
				var available = UserDataStorage.ArmyTiles.Contains(pos);
				var without_monster = !UserDataStorage.HasArmyMonster(pos);
				return (available && without_monster);
			});
		return result;
	}
	
	public void SetAvailableTilesHighLighted()
	{
		var tiles = AvailableAndFreeTiles();
		foreach(var tile in tiles)
		{
			tile.SetTileHighlight(Tile.TileHighlightning.BACKPACK_TILE_BLINKING);
		}
	}
	
	public override void SetTilesOnDraggedMonsterHighlighted(MonsterData monster, Tile tile, bool highlighted, Common.TileDelegate tileFilter)
	{
		// When highlighting, the targets are this grid's tiles; when clearing, they are the
		// current army controller's tiles.
		var targetArmyTiles = highlighted ? AvailableAndNoEnemyTiles() : MoveMonstersController.curArmyController.AvailableTiles();
		if(tile != null && tileFilter(tile, highlighted))
		{
			if(targetArmyTiles.Contains(tile))
			{
				tile.SetTileHighlight(Tile.TileHighlightning.DRAG_MONSTER);
			}
		}
		foreach(var item in targetArmyTiles)
		{
			if(tileFilter(item, highlighted))
			{
				// The tile under the drag keeps its DRAG_MONSTER look; other passing tiles blink
				// and failing ones are cleared.
				if((tile == null || item.Coords != tile.Coords))
				{
					item.SetTileHighlight(Tile.TileHighlightning.BACKPACK_TILE_BLINKING);
				}
			}
			else
			{
				item.SetTileHighlight(Tile.TileHighlightning.NOT_HIGHLIGHTED);
			}
		}
	}
}
