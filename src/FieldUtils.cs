/*
 * Static helpers for reading the shared field lists. They find items, camps, NPCs, army units and
 * enemies on a tile, and compute grid distances, the time-scale cap, the energy reward chance and
 * a speed comparer. Each tile lookup is a linear scan that returns its first match or null/false.
 */
using UnityEngine;
//Helps with trivial tasks
public class FieldUtils {
    /// <summary>
    /// Rows ahead of the forward unit at which GetCampItemInFrontOf looks for a camp.
    /// </summary>
    public const int ROWS_BEFORE_CAMP = 3;

    //Find item on tile
    public static bool HasChestOnTile (Vector2 tileCoords) {
        bool result = FieldCreator.instance.FieldItems.Find((FieldItem f_item) => {
            return f_item is Chest && f_item.Coords == tileCoords;
        }) != null;
        return result;
    }

    public static bool HasRuneOnTile (Vector2 tileCoords) {
        bool result = FieldCreator.instance.FieldItems.Find((FieldItem f_item) => {
            return f_item is Rune && f_item.Coords == tileCoords;
        }) != null;
        return result;
    }

    //Find monsters on tile
    public static FieldMonster NpcOnTile (Vector2 tileCoords) {
        foreach (FieldMonster npm in FieldController.instance.npcMonsters) {
            // Null entries in the NPC list are skipped.
            if  (npm != null && npm.Coords == tileCoords) {
                return npm;
            }
        }
        return null;
    }

    public static ArmyMonster UnitOnTile (Vector2 tileCoords) {
        foreach (ArmyMonster u in FieldArmyController.instance.ArmyUnits) {
            // A unit counts on a tile both where it stands and where it is heading.
            if (u.Coords == tileCoords || u.TargetCoords == tileCoords) {
                return u;
            }
        }
        return null;
    }

    public static EnemyMonster EnemyOnTile (Vector2 tileCoords, bool checkForAppear = false) {
        foreach (EnemyMonster m in FieldController.instance.EnemyMonsters) {
            // With checkForAppear set, enemies still flagged hasAppearEffect are skipped;
            // multi-tile enemies match on any occupied tile, single-tile ones on current or target
            // coordinates.
            if (!checkForAppear || !m.hasAppearEffect) {
                if (m.Data.size != 1) {
                    if (m.occupiedTiles.Contains(tileCoords))
                        return m;
                }
                else if (m.Coords == tileCoords || m.TargetCoords == tileCoords) {
                    return m;
                }
            }
        }
        return null;
    }

    public static bool TileIsOccupied (Vector2 tileCoords) {
        // Checks enemies, then army units, then NPCs; items and camps do not count as occupying a
        // tile.
        if (EnemyOnTile(tileCoords) != null) {
            return true;
        }
        if (UnitOnTile(tileCoords) != null) {
            return true;
        }
        if (NpcOnTile(tileCoords) != null) {
            return true;
        }
        return false;
    }

    public static bool HasFieldItemOnTile (Vector2 tileCoords) {
        bool result = FieldCreator.instance.FieldItems.Find((FieldItem f_item) => {
            return f_item.Coords == tileCoords;
        }) != null;
        return result;
    }

    //Find camp for creep of shame
    public static bool HasCampOnTile (Vector2 tileCoords) {
        bool result = FieldCreator.instance.Camps.Find((Camp cur_camp) => {
            return cur_camp.Coords == tileCoords;
        }) != null;
        return result;
    }

    public static Camp GetCampItemInFrontOf () {
        if (FieldArmyController.instance.GetForwardUnit() == null) return null;
        Vector2 tileCoords = FieldArmyController.instance.GetForwardUnit().Coords;
        
        // Only the row is compared, so a camp in any column exactly three rows ahead matches.
        int check_row_for_camp = (int) tileCoords.x + ROWS_BEFORE_CAMP;
        Camp result = FieldCreator.instance.Camps.Find((Camp cur_camp) => {
            return cur_camp.Coords.x == check_row_for_camp;
        });
        return result;
    }

    public static int TilesBetweenMonsters (FieldMonster monster_1, FieldMonster monster_2) {
        if (monster_1 == null || monster_2 == null) {
            // A missing monster gives int.MaxValue, so callers comparing distances treat it as out
            // of reach.
            return int.MaxValue;
        }
        // Multi-tile monsters are measured from their tile nearest the other monster.
        Vector2 monsterCoord_1 = monster_1.Data.size == 1 ? monster_1.Coords : monster_1.GetNearestCoords(monster_2.Coords);
        Vector2 monsterCoord_2 = monster_2.Data.size == 1 ? monster_2.Coords : monster_2.GetNearestCoords(monster_1.Coords);
        int dist = Distance(monsterCoord_1, monsterCoord_2);
        return dist;
    }

    public static int Distance (Vector2 coord_1, Vector2 coord_2) {
        // Chebyshev distance: (2,3) to (5,4) gives max(3, 1) = 3, so a diagonal step counts as one
        // tile.
        float dist = Mathf.Max(Mathf.Abs(coord_1.x - coord_2.x), Mathf.Abs(coord_1.y - coord_2.y));
        return Mathf.FloorToInt(dist);
    }

    public static int DistanceForVisible (FieldMonster monster_1, FieldMonster monster_2) {
        // Manhattan distance on Coords only, ignoring size; the same pair gives 3 + 1 = 4.
        return (int) (Mathf.Abs(monster_1.Coords.x - monster_2.Coords.x) + Mathf.Abs(monster_1.Coords.y - monster_2.Coords.y));
    }

    public static void SetTimeScale (float newTimeScale, bool force = false) {
        float maxTs = Constants.MAX_TIME_SPEED;
        // The cap is chosen by the first match: auto-complete, soft auto-complete, Windows editor,
        // multiplayer, then the default.
        if (FieldController.AutoCompletingLevel) {
            maxTs = Constants.AUTOCOMPLETE_TIME_SCALE_MULT;
        }
        else if (FieldController.SoftAutoCompleteLevel) {
        maxTs = Constants.AUTOCLICK_TIME_SCALE_MULT;
        }
        else if (Application.platform == RuntimePlatform.WindowsEditor) {
            maxTs = Constants.MAX_TIME_SPEED_IN_EDITOR;
        }
        else if (FieldController.isMultiplayer) {
            maxTs = Constants.MAX_TIME_SPEED * Constants.PVP_MAX_TIME_SCALE_MULTIPLIER;
        }
        else {
            maxTs = Constants.MAX_TIME_SPEED;
        }

        // Unless force is set, either auto-complete mode replaces the requested scale, with soft
        // applied last; the result is then clamped to the cap.
        if (FieldController.AutoCompletingLevel && !force) {
            newTimeScale = Constants.AUTOCOMPLETE_TIME_SCALE_MULT;
        }
        if (FieldController.SoftAutoCompleteLevel && !force) {
            newTimeScale = Constants.AUTOCLICK_TIME_SCALE_MULT;
        }
        Time.timeScale = Mathf.Min(newTimeScale, maxTs);
    }

    public static float GetEnergyRewardChance () {
        // Turns still needed: level length minus completed rows minus 8; e.g. 40 - 20 - 8 = 12.
        int turnsRequiredForLevel = FieldCreator.instance.getLevelMainLength() - FieldController.instance.completedRows - 8;
        float chance = Constants.ENERGY_CHANCE;

        // With 12 or more energy, the chance is divided by EnergyChanceLowerMult; below 12 -
        // TURNS_TO_LEVEL_END it is multiplied by ENERGY_CHANCE_MULT; in between it stays at
        // ENERGY_CHANCE.
        if (UserDataStorage.Energy >= turnsRequiredForLevel) {
            chance /= Constants.EnergyChanceLowerMult;
        } else if (UserDataStorage.Energy < turnsRequiredForLevel - Constants.TURNS_TO_LEVEL_END) {
            chance *= Constants.ENERGY_CHANCE_MULT;
        }

        return chance;
    }

    //A function to compare monsters by their move order 
    public static int SortBySpeed (FieldMonster m_1, FieldMonster m_2) {
        // Sorting with this comparer orders monsters by descending speed, and equal speeds compare
        // as 0.
        if (m_1.speed > m_2.speed) {
            return -1;
        }
        else if (m_1.speed < m_2.speed) {
            return 1;
        }
        else {
            return 0;
        }
    }
}
