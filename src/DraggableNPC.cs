/*
 * Freed monster shown on the battlefield as a draggable field item that the player drops onto a
 * tile to turn it into an army unit. It is created unless a DraggableNPC already stands on those
 * coordinates. Dragging tracks the pointer and highlights valid tiles; a drop on an invalid tile
 * snaps it back. Collecting without a drag places it at its own coordinates. Placing removes it
 * from FieldItems, spawns the unit from a clone of its data, fires quest and tutorial signals, and
 * destroys this object.
 */
using System.Collections.Generic;
using UnityEngine;

public class DraggableNPC : FieldItem
{
    public MonsterData _data;

    private Vector3 _startPosition;

    public static void CreateDraggableNPC(Transform parent, Vector3 position, MonsterData data, Vector2 coords)
    {
        // Keeps a single draggable NPC per tile; a second call for the same coordinates does
        // nothing.
        if (FieldCreator.instance.FieldItems.Find((FieldItem x) => x.Coords == coords && x is DraggableNPC) != null)
        {
            return;
        }
        DraggableNPC draggableNPC = PrefabCreator.CreateDraggableNPC(parent, position);
        FieldCreator.instance.FieldItems.Add(draggableNPC);
        draggableNPC.Coords = coords;
        draggableNPC.InitData(data);
        string text = "NPC_" + data.monster_id + "_DROPPED";
        if (TutorialListener.HasCustomTrigger(text))
        {
            TutorialListener.GetTrigger(text);
        }
    }

    public override void AnimateAndCollect(float delaytime)
    {
        PlaceMonster(Coords);
    }

    public override bool Collided(Vector3 pos)
    {
        return transform.Find("Monster").GetComponent<Monster>().Collided(pos);
    }

    public void InitData(MonsterData data)
    {
        _data = data;
        transform.Find("Monster").GetComponent<Monster>().Data = data;
        transform.Find("Monster").GetComponent<Monster>().applyColorTint(UserDataStorage.currentLevel.tempMonsterTint);
    }

    public override bool IsDraggable(bool showRejection = true)
    {
        return true;
    }

    public override void ProcessDragStarted()
    {
        _startPosition = transform.position;
    }

    /// <summary>
    /// Clears the drag highlight first. The drop tile must exist, appear in both the
    /// available-and-free list and the available-no-enemy list, and have no unit on it; otherwise
    /// the NPC returns to where the drag began.
    /// </summary>
    public override void ProcessDragEnded(Tile placeTile)
    {
        MoveMonstersController.curArmyController.SetTilesOnDraggedMonsterHighlighted(null, null, false, (Tile tile, bool modificator) => true);
        if (placeTile == null || !FieldArmyController.instance.AvailableAndFreeTiles().Contains(placeTile) || !FieldArmyController.instance.AvailableAndNoEnemyTiles().Contains(placeTile) || FieldArmyController.instance.GetUnitOnTile(placeTile) != null)
        {
            transform.position = _startPosition;
            return;
        }
        Vector2 coords = placeTile.Coords;
        PlaceMonster(coords);
    }

    private void PlaceMonster(Vector2 position)
    {
        FieldCreator.instance.FieldItems.Remove(this);
        if (FieldController.instance.movementModule.isMoving)
        {
            // While the field is scrolling, the unit is placed one tile further along x.
            position += new Vector2(1f, 0f);
        }
        ArmyMonster armyMonster = FieldArmyController.instance.PlaceArmyUnit(position, _data.Clone());
        UserDataStorage.AddSummonedOnLevelMonster(armyMonster.Data);
        armyMonster.InitCapturedItemsStats();
        armyMonster.CheckFieldItems();
        armyMonster.CheckRunes();
        QuestHandler.GetSignal(QuestHandler.QuestSignal.SoulJoined, _data, 1);
        // The tutorial trigger uses x relative to completed rows. For example, coords (7, 2) with
        // 5 completed rows give "NPC_<id>_PLACED_TO_POSITION_2_2"; the position-free trigger is
        // checked as well.
        string text = "NPC_" + _data.monster_id + "_PLACED_TO_POSITION_" + (armyMonster.Coords.x - (float)FieldController.instance.completedRows) + "_" + armyMonster.Coords.y;
        if (TutorialListener.HasCustomTrigger(text))
        {
            TutorialListener.GetTrigger(text);
        }
        text = "NPC_" + _data.monster_id + "_PLACED_TO_POSITION";
        if (TutorialListener.HasCustomTrigger(text))
        {
            TutorialListener.GetTrigger(text);
        }
        Object.Destroy(gameObject);
    }

    public override void ProcessDragging()
    {
        // Follows the pointer in UI-camera world space but keeps its own z. Highlighted tiles are
        // those in both available lists that have no unit on them.
        Vector3 vector = Initializer.UI_camera.ScreenToWorldPoint(Input.mousePosition);
        transform.position = new Vector3(vector.x, vector.y, transform.position.z);
        Tile hoverTile = FieldArmyController.instance.GetTile(transform.position);
        bool correctTile = true;
        List<Tile> annList = FieldArmyController.instance.AvailableAndNoEnemyTiles();
        List<Tile> tiles = FieldArmyController.instance.AvailableAndFreeTiles().FindAll((Tile obj) => annList.Contains(obj));
        Common.TileDelegate f = (Tile tile, bool modificator) => tiles.Contains(tile) && FieldArmyController.instance.GetUnitOnTile(tile) == null;
        MoveMonstersController.curArmyController.SetTilesOnDraggedMonsterHighlighted(_data, hoverTile, correctTile, f);
    }
}
