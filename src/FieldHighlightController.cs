/*
 * Keeps two static flags that decide whether free army tiles are lit, and repaints every field
 * tile whenever the army-highlight flag really changes. Setting highlightAvailable while tiles are
 * lit turns the lighting off through the armyTilesHighlihgted setter, which triggers the repaint.
 */
using UnityEngine;
using System.Collections.Generic;

public static class FieldHighlightController {
    public static bool _highlightAvailable = true;
    static bool _armyTilesHighlited = false;
    static List<Vector2> _enemiesHighlightTiles = new List<Vector2>();

    public static bool highlightAvailable {
        set {
            _highlightAvailable = value;
            if (_armyTilesHighlited)
                armyTilesHighlihgted = false;
        }
    }

    public static bool armyTilesHighlihgted {
        set {
            // The repaint runs only on a real change, so assigning the same value twice does
            // nothing.
            bool need_update = _armyTilesHighlited != value;
            _armyTilesHighlited = value;
            if (need_update)
                SetStandartHighlightning();
        }
    }

    public static void SetStandartHighlightning () {
        if (FieldController.inField) {
            if (_armyTilesHighlited && _highlightAvailable)
                RecountEnemyHighlightTile();

            int completedRows = FieldController.instance.completedRows;
            List<Tile> availableTiles = FieldArmyController.instance.AvailableAndNoEnemyTiles();
            foreach (Tile tile in FieldCreator.instance.FieldTiles) {
                // Tile rows are shifted back by the completed row count to match the numbering of
                // UnlockTilesDataHelper.AllTiles; e.g. tile row 7 after 5 completed rows is looked
                // up as row 2.
                Vector2 tileCoord = new Vector2(tile.row - completedRows, tile.column);
                bool available_tile = UnlockTilesDataHelper.AllTiles.Contains(tileCoord);
                bool no_enemy_on_tile = FieldUtils.EnemyOnTile(tile.Coords) == null;
                // A tile is lit only if it is unlocked, has no enemy and both flags are true;
                // every other tile is explicitly reset.
                if (available_tile && no_enemy_on_tile &&_armyTilesHighlited && _highlightAvailable) {
                    tile.SetTileHighlight(Tile.TileHighlightning.LIGHT_BLANK);
                }
                else {
                    tile.SetTileHighlight(Tile.TileHighlightning.NOT_HIGHLIGHTED);
                }
            }
        }
    }

    public static void RecountEnemyHighlightTile () {
        // The list is replaced, not cleared, and rebuilt from each enemy's own highlight tiles.
        _enemiesHighlightTiles = new List<Vector2>();
        foreach (EnemyMonster m in FieldController.instance.EnemyMonsters)
            _enemiesHighlightTiles.AddRange(m.GetTilesToHighlight());
    }
}
