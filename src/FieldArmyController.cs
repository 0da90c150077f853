/*
 * Manages the player's army on the battlefield. It finds its single instance under the
 * FieldController object and builds on the tile and unit lists of ArmyController. It answers army
 * queries: which units can fight, which tiles are unlocked or free, and which unit is foremost or
 * rearmost. It applies army-wide healing, buffs, experience and resurrection, and it drives the
 * tile highlighting and sword marker while a monster is dragged. Two coordinate spaces meet here:
 * field coordinates on tiles and units, and "real" coordinates in stored army data, which are
 * smaller by FieldController.instance.completedRows along x. Resurrection claims tiles and real
 * ids in the public reserved lists before the field units exist, and removes those claims when the
 * delayed placement runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FieldArmyController : ArmyController
{

    /// <summary>
    /// Cached result of the lookup below. Unity's overloaded == also treats a destroyed component
    /// as null, so the lookup runs again after a scene change.
    /// </summary>
    static FieldArmyController _instance;
    public static FieldArmyController instance
    {
        get
        {
            // The first access needs FieldController.instance, and it needs a
            // FieldContainer/MyArmyContainer child carrying this component. Otherwise Find or
            // GetComponent yields null and the next access throws.
            if (_instance == null)
            {
                _instance = FieldController.instance.transform.Find("FieldContainer/MyArmyContainer").GetComponent<FieldArmyController>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Moves the two containers by StartPosition in opposite directions. For example, a
    /// StartPosition of (100, 0) puts the tiles at (-100, 0) and the units at (100, 0).
    /// </summary>
    public static void ResetArmyPosition()
    {
        instance.ArmyTilesContainer.localPosition = StartPosition * -1;
        instance.ArmyUnitsCont.localPosition = StartPosition;
    }

    /// <summary>
    /// Real ids of units that ResurrectUnits has put into stored data but not yet placed on the
    /// field. Each id is removed once its field unit is created.
    /// </summary>
    public List<int> reservedRealIds = new List<int>();
    /// <summary>
    /// Field coordinates claimed by pending resurrections. ResurrectUnits skips these tiles so that
    /// two resurrections in a row cannot pick the same tile before either unit is placed.
    /// </summary>
    public List<Vector2> reservedPlaces = new List<Vector2>();

    /// <summary>
    /// Hands each army tile's GameObject back to the InstantiateHelper pool, skipping null slots,
    /// before the base call runs. It then destroys every child of the units container whose name
    /// contains "_EffectText".
    /// </summary>
    public override void ClearArmyTiles(bool isTeleporting)
    {
        for (int i = ArmyTiles.Count - 1; i > -1; i--)
        {
            Tile _tile = ArmyTiles[i];
            if (_tile != null)
            {
                // This runs before base.ClearArmyTiles, while ArmyTiles still lists the tiles
                // being pooled.
                InstantiateHelper.instance.PushTile(_tile.gameObject);
            }
        }
        base.ClearArmyTiles(isTeleporting);

        for (int i = ArmyUnitsCont.childCount - 1; i > -1; i--)
        {
            if (ArmyUnitsCont.transform.GetChild(i).name.Contains("_EffectText"))
            {
                GameObject.Destroy(ArmyUnitsCont.transform.GetChild(i).gameObject);
            }
        }

    }

    UISprite _sword;
    UISprite sword
    {
        get
        {
            if (_sword == null)
            {
                // Looks up the child named "Sword" once and caches it. The drag highlighting uses
                // it to show which tile the dragged monster would attack.
                _sword = transform.Find("Sword").GetComponent<UISprite>();
            }
            return _sword;
        }
    }

    /// <summary>
    /// Adds one to x of every unit's Coords. x is the row axis, the same axis that completedRows
    /// offsets elsewhere in this class.
    /// </summary>
    public void ChangeArmyCoords()
    {
        for (int i = 0; i < ArmyUnits.Count; i++)
        {
            ArmyUnits[i].Coords += new Vector2(1, 0);
        }
    }

    /// <summary>
    /// Runes are refreshed on every unit first. The enemy-in-range lists are rebuilt after that.
    /// </summary>
    public void OnArmyMovedInit()
    {
        this.CheckRunes();      
        this.InitArmyUnits();
    }

    /// <summary>
    /// Returns the monster's position minus the position of the nearest army unit. The start value
    /// (int.MaxValue, int.MaxValue) lets the first unit always replace it, and an empty army
    /// returns that start value unchanged. A unit exactly one step left of the monster (difference
    /// (1, 0)) overrides distance. For example, with units at (0,0) and (2,1) and the monster at
    /// (3,1), (3,1) is picked first and then replaced by (1,0). After that only a unit on the
    /// monster's own coordinates could win.
    /// </summary>
    public Vector2 GetSmallestAttackVector(EnemyMonster mon)
    {
        Vector2 vector = new Vector2(int.MaxValue, int.MaxValue);
        
        for (int i = 0; i < this.ArmyUnits.Count; i++)
        {
            if (Mathf.Abs((this.ArmyUnits[i].Coords - mon.Coords).magnitude) < Mathf.Abs(vector.magnitude) || (mon.Coords - this.ArmyUnits[i].Coords == new Vector2(1, 0))) //monsters is getted from right, so he has more priority
            {
                vector = mon.Coords - this.ArmyUnits[i].Coords;
            }
        }
        return vector;
    }

    //Обновляет всех существ в войске по списку противников
    public void InitArmyUnits()
    {
        for (int i = 0; i < this.ArmyUnits.Count; i++)
        {
            this.ArmyUnits[i].InitEnemiesInRange();
        }
    }

    //Обновляет все руны для всех существ в войске
    public void CheckRunes()
    {
        for (int i = 0; i < this.ArmyUnits.Count; i++)
        {
            this.ArmyUnits[i].CheckRunes();
        }
    }

    //Возвращает список монстров которые могут атаковать
    public List<ArmyMonster> FightingArmy()
    {
        List<ArmyMonster> _list = new List<ArmyMonster>();
        for (int i = 0; i < ArmyUnits.Count; i++)
        {
            // A unit joins the list if it has an enemy in range. A healer whose attack heals also
            // joins when it has a heal target, even with no enemy in range.
            if (ArmyUnits[i].HasEnemiesInRange() || (ArmyUnits[i].HasHealSkillOnAttack() && ArmyUnits[i].HasHealTarget()))
            {
                _list.Add(ArmyUnits[i]);
            }
        }
        return _list;
    }

    /// <summary>
    /// Picks the unit with the greatest world-space x. Ties keep the earlier unit in ArmyUnits. An
    /// empty army returns null.
    /// </summary>
    public ArmyMonster GetForwardUnit()
    {
        if (ArmyUnits.Count == 0)
        {
            return null;
        }
        ArmyMonster armyMonster = this.ArmyUnits[0];
        for (int i = 0; i < this.ArmyUnits.Count; i++)
        {
            if (ArmyUnits[i].transform.position.x > armyMonster.transform.position.x)
            {
                armyMonster = this.ArmyUnits[i];
            }
        }
        return armyMonster;
    }

    /// <summary>
    /// Mirror of GetForwardUnit: the smallest world-space x wins, ties keep the earlier unit, and
    /// an empty army returns null.
    /// </summary>
    public ArmyMonster GetBackUnit()
    {
        if (ArmyUnits.Count == 0)
        {
            return null;
        }
        ArmyMonster armyMonster = this.ArmyUnits[0];
        for (int i = 0; i < this.ArmyUnits.Count; i++)
        {
            if (ArmyUnits[i].transform.position.x < armyMonster.transform.position.x)
            {
                armyMonster = this.ArmyUnits[i];
            }
        }
        return armyMonster;
    }

    public bool HasDamagedUnits()
    {
        // Counts units below max_health. Any count above zero means the army has damaged units.
        int cntDmgedUnits = ArmyUnits.FindAll(curUnit => (curUnit.health < curUnit.max_health)).Count;
        return cntDmgedUnits > 0;
    }

    /// <summary>
    /// In multiplayer, one extra row of five "army_tile" tiles is created at row -3 after the base
    /// tiles.
    /// </summary>
    public override void CreateArmyTiles()
    {
        base.CreateArmyTiles();

        if(FieldController.isMultiplayer)
        {
            List<TileData> _tiles = new List<TileData>();
            for (int x = 1; x <= 5; x++)
            {
                _tiles.Add(new TileData("army_tile"));
            }
            RowData _row = new RowData(-3, _tiles);
            this.CreateRow(_row, false, false, string.Empty);
        }
    }

    /// <summary>
    /// The warlord is stored at FriendWarlordPlace in real coordinates. It is placed on the field
    /// at that place shifted by completedRows along x. For example, a place of (1,2) with 4
    /// completed rows gives field coordinates (5,2). The skin is applied to the stored data before
    /// PlaceArmyUnit is called. The new field unit is then looked up at those field coordinates to
    /// check field items and restore health.
    /// </summary>
    public void AddFriendWarlordToArmy(FriendElementData friend)
    {
        MonsterSaveDataObscured _monster = friend.WarlordMonster;
        Vector2 _monCoords = UnlockTilesDataHelper.FriendWarlordPlace;
        Vector2 _curCoords = _monCoords + new Vector2(FieldController.instance.completedRows, 0);
        MonsterData _armyMon =  UserDataStorage.AddFriendWarlordToArmy(_monster, _monCoords);
        friend.ApplySkinToMonster(_armyMon);
        this.PlaceArmyUnit(_curCoords, _armyMon, true).InitImageColor();
        this.GetUnitOnCoords(_curCoords).CheckFieldItems();
        this.GetUnitOnCoords(_curCoords).RestoreHealth();
    }

    /// <summary>
    /// Keeps the field tiles whose (row − completedRows, column) appears in
    /// UnlockTilesDataHelper.AllTiles. For example, with 3 completed rows, a tile at row 5, column
    /// 1 is tested as (2,1).
    /// </summary>
    public override List<Tile> AvailableTiles()
    {
        List<Tile> _tiles = FieldCreator.instance.FieldTiles;
        int _tileShift = FieldController.instance.completedRows;
        List<Tile> _availableTiles = _tiles.FindAll(tile => UnlockTilesDataHelper.AllTiles.Contains(new Vector2(tile.row - _tileShift, tile.column)));
        return _availableTiles;
    }

    /// <summary>
    /// Same unlock test as AvailableTiles. A tile also drops out when FieldUtils.EnemyOnTile
    /// reports an enemy on it.
    /// </summary>
    public override List<Tile> AvailableAndNoEnemyTiles()
    {
         List<Tile> _tiles = FieldCreator.instance.FieldTiles;
        int _tileShift = FieldController.instance.completedRows;
        List<Tile> _availableTiles = _tiles.FindAll(tile => (UnlockTilesDataHelper.AllTiles.Contains(new Vector2(tile.row - _tileShift, tile.column))
                                                            && FieldUtils.EnemyOnTile(tile.Coords) == null));
        return _availableTiles;
    }

    /// <summary>
    /// Returns unlocked tiles that have no stored army monster and no enemy whose Coords equal the
    /// tile's Coords.
    /// </summary>
    public override List<Tile> AvailableAndFreeTiles()
    {
        List<Tile> _tiles = FieldCreator.instance.FieldTiles;
        int _tileShift = FieldController.instance.completedRows;
        // Here occupancy is checked against stored army data in real space and enemy Coords in
        // field space. The other two methods check field positions.
        List<Tile> _availableTiles = _tiles.FindAll(tile => { Vector2 coords = new Vector2(tile.row - _tileShift, tile.column); return (UnlockTilesDataHelper.AllTiles.Contains(coords)
                                                            && UserDataStorage.HasArmyMonster(coords) == false
                                                           && FieldController.instance.EnemyMonsters.Find(obj => obj.Coords == tile.Coords) == null); });
        return _availableTiles;
    }

    /// <summary>
    /// Merges the neighbour coordinates of all units in first-seen order. The linear Contains check
    /// drops duplicates, so a tile bordering several units appears once.
    /// </summary>
    public List<Vector2> GetArmyNeighboorCoords()
    {
        List<Vector2> _coords = new List<Vector2>();
        foreach(ArmyMonster _unit in this.ArmyUnits)
        {
           List<Vector2> _neighborCoords = _unit.NeighboorCoords();
           foreach(Vector2 _neighborCoord in _neighborCoords)
           {
                if(!_coords.Contains(_neighborCoord)) _coords.Add(_neighborCoord);
           }
        }
        return _coords;
    }

    /// <summary>
    /// Clears modify debuffs from every enemy as well as every army unit. Enemies are walked from
    /// the end of their list.
    /// </summary>
    public void RemoveModifyDebuffFromArmy()
    {
        for (int i = FieldController.instance.EnemyMonsters.Count - 1; i > -1; i--)
        {
            FieldController.instance.EnemyMonsters[i].RemoveModifyDebuffs();
        }
        foreach(ArmyMonster _unit in this.ArmyUnits)
        {
            _unit.RemoveModifyDebuffs();
        }
    }

    /// <summary>
    /// Only units carrying the modifier are healed. With is_procent, healing is a fraction of
    /// max_health: 0.25 on a 200-health unit gives 50. The cast to int truncates, so 0.25 of 10
    /// gives 2. Successive healed units start 0.2 s apart (0, 0.2, 0.4 …), and units that are
    /// skipped do not advance the delay.
    /// </summary>
    public void HealAllArmy(SkillData.ModifierType mod, float healing, bool is_procent = false)
    {
        float _delay = 0;
        float _healing = 0f;
        foreach (ArmyMonster _unit in this.ArmyUnits)
        {
            if (_unit.Data.HasModifier(mod))
            {
                _healing = is_procent ? (float)_unit.max_health * healing : healing;
                _unit.ApplyHealing((int)_healing, _delay, SkillEffect.EffectType.HEALING);
                _delay += 0.2f;
            }
        }
    }

    /// <summary>
    /// Sets activateTurns to -1 on the active skill of each unit that has one.
    /// </summary>
    public void ResetActiveSkills()
    {
        for(int i = ArmyUnits.Count - 1; i > -1; i--)
        {
            ArmyMonster _armyMonster = ArmyUnits[i];
            if(_armyMonster.Data.hasActiveSkill)
            {
                _armyMonster.Data.getActiveSkill().activateTurns = -1;
            }
        }
    }

    /// <summary>
    /// Every unit is unblinded first. A unit with turns_before_unsummon other than -1 is killed
    /// through Death, and every other unit transforms back. Walking from the end keeps the loop
    /// valid if Death removes the unit from ArmyUnits.
    /// </summary>
    public void CheckForTransformBackAndUnsummonAll()
    {
        for (int i = ArmyUnits.Count - 1; i > -1; i--)
        {
            ArmyMonster _armyMonster = ArmyUnits[i];
            _armyMonster.Unblind();
            if (_armyMonster.turns_before_unsummon != -1)
            {
                _armyMonster.Death(null, true);
            }
            else
            {
                _armyMonster.TransformBack(true);
            }
        }
    }

    /// <summary>
    /// Applies the same buff to each unit with the modifier. The start delay grows by 0.2 s per
    /// buffed unit, as in HealAllArmy.
    /// </summary>
    public void BoostAllArmy(SkillData.ModifierType modif, Dictionary<ItemData.ParameterType, float> stat_boosts, Dictionary<ItemData.ParameterType, bool> is_procent)
    {
        float _delay = 0;
        foreach(ArmyMonster _unit in this.ArmyUnits)
        {
            if (_unit.Data.HasModifier(modif))
            {
                _unit.Buff(stat_boosts, is_procent, _delay);
                _delay += 0.2f;
            }
        }
    }

    /// <summary>
    /// Experience goes only to units with a positive real_id that are not from a soul, not at
    /// max_level and not the friend's warlord. If none qualify, nothing is given.
    /// </summary>
    public void ApplyExpForEnemyKill(int _exp)
    {
        List<ArmyMonster> _monsters = this.ArmyUnits.FindAll(a_u => a_u.Data.real_id > 0 && !a_u.IsFromSoul &&
                                                                a_u.Data.level != a_u.Data.max_level &&
                                                                (!UserDataStorage.HasFriendWarlord || UserDataStorage.GetFriendWarlordRealId != a_u.Data.real_id));
        if(_monsters.Count == 0)
        {
            return;
        }
        // Integer division drops the remainder. For example, 100 experience among 3 units gives 33
        // each. In multiplayer the share is divided again by PVP_EXP_REDUSING.
        int _expPerMon = _exp / _monsters.Count;
        if(FieldController.isMultiplayer)
        {
            _expPerMon = (int)(_expPerMon / Constants.PVP_EXP_REDUSING);
        }
        float _perMonExp = 0;
        foreach(ArmyMonster _mon in _monsters)
        {
            // The multiplier is the sum of four bonus values minus 3. With bonuses of 1.0, 1.2,
            // 1.0 and 1.0, the multiplier is 1.2, so a 33 share becomes 39.6, which truncates to
            // 39.
            _perMonExp = (UserDataStorage.boosterBonuses.levelMonsterExperience + UserDataStorage.TimeBoosterBonuses.levelMonsterExperience
                                                + UserDataStorage.TimeBoosterBonuses.getLevelMonsterExperienceRaceBonus(_mon.Data.race)
                                                + UserDataStorage.TimeBoosterBonuses.getLevelMonsterExperienceClassBonus(_mon.Data.monster_class) - 3f) * _expPerMon;
            _mon.ApplyExp((int)_perMonExp);
        }
    }

    /// <summary>
    /// Gives the full amount to each unit with a positive real_id except the friend's warlord.
    /// Unlike ApplyExpForEnemyKill, it has no max-level or soul filter and does not split the
    /// amount.
    /// </summary>
    public void ApplyExpForAll(int _exp)
    {
        List<ArmyMonster> _monsters = this.ArmyUnits.FindAll(a_u => a_u.Data.real_id > 0);
        foreach (ArmyMonster _mon in _monsters)
        {
            bool _isFriend = UserDataStorage.HasFriendWarlord && UserDataStorage.GetFriendWarlordRealId == _mon.Data.real_id;
            if (_isFriend)
            {
                continue;
            }
            _mon.ApplyExp(_exp);
        }
    }

    /// <summary>
    /// Plays the level-up and experience animation for every unit with a positive real_id.
    /// </summary>
    public void ShowAllFieldNewLevels()
    {
        List<ArmyMonster> _monsters = this.ArmyUnits.FindAll(a_u => a_u.Data.real_id > 0);
        foreach (ArmyMonster _mon in _monsters)
        {
            _mon.ShowLevelUpAndExpAnimation();
        }
    }

    public void CheckForNoCasualties()
    {
        // Only the counts of the current army and the level-start army are compared. Equal counts
        // add NO_CASUALTIES_ENEMY_STATS_PLUS to the enemy stats.
        bool noCasuslties = UserDataStorage.GetCurrentArmy().Count == UserDataStorage.ArmyInBeginLevel.Count;
        if (noCasuslties)
        {
            UserDataStorage.AddEnemiesStatsDiff(Constants.NO_CASUALTIES_ENEMY_STATS_PLUS, true);
        }
    }

    /// <summary>
    /// The friend's warlord is removed first, so neither loop below handles it. Surviving
    /// non-summoned units go to the backpack. Then every non-summoned unit from the end-of-level
    /// list that also existed at level start is placed back at its level-start ArmyPlace. Finally
    /// the backpack is sorted.
    /// </summary>
    public void ResurrectArmyOnLevelEnd()
    {
        UserDataStorage.RemoveFriendWarlordFromArmy();

        // ConvertAll with an identity function builds new lists holding the same MonsterData
        // references. This lets the loops iterate while storage moves units between army and
        // backpack.
        List<MonsterData> _armyLevelEnd = UserDataStorage.ArmyShallowCopy.ConvertAll<MonsterData>(a_unit => a_unit);
        List<MonsterData> _armyLevelBegin = UserDataStorage.ArmyInBeginLevel.ConvertAll<MonsterData>(a_unit => a_unit);
        List<MonsterData> _currentArmy = UserDataStorage.GetCurrentArmy();

        //отдаем в рюкзак юнитов которые выжили в бою 
        for (int i = _currentArmy.Count - 1; i > -1; i--)
        {
            // This guard skips indexes that are past the end if moving a unit to the backpack
            // shortens _currentArmy during the loop.
            if (i < _currentArmy.Count)
            {
                if (_currentArmy[i].summoned_on_level)
                {
                    _currentArmy.RemoveAt(i);
                }
                else
                {
                    UserDataStorage.RemoveUnitFromArmyToBackpack(_currentArmy[i].ArmyPlace, false);
                }
            }
        }

        //расставляем юнитов умерших во время боя
        for(int i = 0; i < _armyLevelEnd.Count; i++)
        {
            MonsterData monsterToPlace = _armyLevelEnd[i];
            if (monsterToPlace.summoned_on_level)
            {
                continue;
            }
            // Despite the variable name, this is the level-start record with the same real_id. Its
            // ArmyPlace decides where the unit returns, and units absent at level start are
            // skipped.
            MonsterData _endLevelMonster = _armyLevelBegin.Find(x => x.real_id == monsterToPlace.real_id);
            if(_endLevelMonster == null)
            {
                continue;
            }
            Vector2 _armyPlace = _endLevelMonster.ArmyPlace;
            UserDataStorage.PlaceUnitToArmyFromBackpack(_armyPlace, monsterToPlace, false);
            // After placement the unit's reborned_count is reset to zero.
            monsterToPlace.reborned_count = 0;
        }

        UserDataStorage.SortMonstersInBackpack();
    }
    
    public void ResurrectAllArmy(SkillData.ModifierType modif)
    {
        List<MonsterData> _deadMonstersToResurrect = GetDeadArmyUnitsWithModifier(modif);
        // The achievement counter is increased by the number of candidates, including any that
        // ResurrectUnits later cannot place.
        UserDataStorage.achievements.UnitsRevived += _deadMonstersToResurrect.Count;
        ResurrectUnits(_deadMonstersToResurrect);
    }

    /// <summary>
    /// Candidates are sorted strongest first and the first resurrect_num are taken. A resurrect_num
    /// of 0 or less gives an empty list. ResurrectUnits still runs its completion with that empty
    /// list, clearing waitForResurrect and scheduling the end-of-phase check. The log loop writes
    /// every candidate, including those not taken.
    /// </summary>
    public void ResurrectNumberOfUnitsArmy(SkillData.ModifierType modif, int resurrect_num)
    {
        List<MonsterData> _deadMonsters = GetDeadArmyUnitsWithModifier(modif);
        _deadMonsters.Sort(SortByStrength);
        List<MonsterData> _deadMonstersToResurrect = new List<MonsterData>();
        for (int i = 0; i < _deadMonsters.Count; i++)
        {
            Debug.Log("resurrected: "+ _deadMonsters[i].image + ", strength: " + _deadMonsters[i].GetMonsterStrength());
        }
        for (int i = 0; i < resurrect_num && i < _deadMonsters.Count; i++)
        {
            _deadMonstersToResurrect.Add(_deadMonsters[i]);
        }
        ResurrectUnits(_deadMonstersToResurrect);
    }

    public bool HasDeadAndCanResurrectUnits()
    {
        // This is true when a dead unit exists and some unlocked tile has no army unit and no
        // boss; a non-boss enemy does not block the tile. That matches the loosest pass in
        // ResurrectUnits, but reservedPlaces is not consulted here.
        return HasDeadUnits() && 
            AvailableTiles().Find(x => GetUnitOnCoords(x.Coords) == null && (FieldUtils.EnemyOnTile(x.Coords) == null || !(FieldUtils.EnemyOnTile(x.Coords) is BossMonster))) != null;
    }

    public bool HasDeadUnits()
    {
        // Dead units are whatever GetDeadArmyUnitsWithModifier returns for ModifierType.NO.
        List<MonsterData> _deadMonstersToResurrect = GetDeadArmyUnitsWithModifier(SkillData.ModifierType.NO);
        return _deadMonstersToResurrect.Count > 0;
    }

    /// <summary>
    /// Works in two stages. First, each monster gets a tile, and its stored data is placed at once
    /// in real coordinates. Then a completion callback creates the field units, right away or after
    /// 0.8 s when enemies had to be killed to make room.
    /// </summary>
    private void ResurrectUnits(List<MonsterData> deadMonstersToResurrect)
    {
        List<EnemyMonster> _emenisForResurrect = new List<EnemyMonster>();
        List<Vector2> placesToPlace = new List<Vector2>();
        List<Vector2> _realPlaces = new List<Vector2>();

        int _tileShift = FieldController.instance.completedRows;
        for (int i = 0; i < deadMonstersToResurrect.Count; i++)
        {
            MonsterData monsterToPlace = deadMonstersToResurrect[i];

            List<Tile> _tiles = this.AvailableTiles();
            // First choice is a tile with no army unit, no pending claim, no enemy and no field
            // item.
            Tile tileForPlace = _tiles.Find(x => GetUnitOnCoords(x.Coords) == null
                                                && !placesToPlace.Contains(x.Coords)
                                                && !reservedPlaces.Contains(x.Coords)
                                                && FieldUtils.EnemyOnTile(x.Coords) == null
                                                && FieldCreator.instance.FieldItems.Find(y => y.Coords == x.Coords) == null
                                                );
            if (tileForPlace == null)
            {
                // Second pass allows a field item on the tile. The item is collected when the unit
                // appears.
                tileForPlace = _tiles.Find(x => GetUnitOnCoords(x.Coords) == null
                                                && !placesToPlace.Contains(x.Coords)
                                                && !reservedPlaces.Contains(x.Coords)
                                                && FieldUtils.EnemyOnTile(x.Coords) == null);
            }
            if (tileForPlace == null)
            {
                // Last pass accepts a tile held by a non-boss enemy. That enemy is killed below to
                // free the tile.
                tileForPlace = _tiles.Find(x => GetUnitOnCoords(x.Coords) == null
                                                && !placesToPlace.Contains(x.Coords)
                                                && !reservedPlaces.Contains(x.Coords)
                                                && (FieldUtils.EnemyOnTile(x.Coords) == null || !(FieldUtils.EnemyOnTile(x.Coords) is BossMonster)));
            }
            if (tileForPlace != null)
            {
                // Converts field coordinates to real coordinates and back. For example, tile (7,2)
                // with 4 completed rows gives real (3,2) and moved (7,2), which is the tile's own
                // Coords.
                Vector2 _realPosition = tileForPlace.Coords - new Vector2(_tileShift, 0);
                Vector2 movedPosition = _realPosition + new Vector2(_tileShift, 0);
                if (FieldUtils.EnemyOnTile(movedPosition) != null)
                {
                    _emenisForResurrect.Add(FieldUtils.EnemyOnTile(movedPosition));
                }
                placesToPlace.Add(movedPosition);
                reservedPlaces.Add(movedPosition);
                _realPlaces.Add(_realPosition);
                reservedRealIds.Add(monsterToPlace.real_id);
                // Stored army data is updated now. The field unit is only created inside
                // completeEvent.
                UserDataStorage.PlaceUnitToArmyFromBackpack(_realPosition, monsterToPlace, true);
            }
            else
            {
                Debug.LogWarning("cant place resurrected unit " + monsterToPlace.image);
            }
        }

        foreach (EnemyMonster _emenyForResurrect in _emenisForResurrect)
        {
            // Displaced enemies die before the completion runs. The 0.8 s wait below applies only
            // when there were any.
            _emenyForResurrect.Death(null, false);
        }

        Common.VoidDelegate completeEvent = delegate {
            // Placement walks both lists by the same index. Monsters are placed in list order on
            // the tiles chosen above.
            for (int i = 0; i < deadMonstersToResurrect.Count && i < placesToPlace.Count; i++)
            {
                // Each delayed closure below needs its own index. A for-loop variable is a single
                // shared variable, so capturing i directly would give every closure its final
                // value.
                int _index = i;
                SoundManager.Play("fight_ressurect", false, 1000, false, 1f, false, null);
                MonsterData monsterToPlace = deadMonstersToResurrect[_index];
                ArmyMonster _resMon = PlaceArmyUnit(placesToPlace[_index], monsterToPlace, true);
                reservedPlaces.Remove(placesToPlace[_index]);
                reservedRealIds.Remove(monsterToPlace.real_id);
                _resMon.RestoreHealth();
                _resMon.InitImageColor();
                // The unit is hidden at once and revealed by the staggered effect below.
                instance.GetUnitOnCoords(placesToPlace[_index]).SetHided(true);
                Common.VoidDelegate ShowRessurectionEffect = delegate
                {
                    // If no unit stands on the tile when the delayed reveal runs, the reveal is
                    // skipped.
                    if (instance.GetUnitOnCoords(placesToPlace[_index]) == null)
                    {
                        return;
                    }
                    instance.GetUnitOnCoords(placesToPlace[_index]).ShowEffect(SkillEffect.EffectType.RESURRECT, 0, string.Empty);
                    instance.GetUnitOnCoords(placesToPlace[_index]).SetHided(false);
                    instance.GetUnitOnCoords(placesToPlace[_index]).CheckRunes();
                    // Once revealed, the unit gets its runes refreshed, the tile's effects
                    // updated, and any field item on its tile collected.
                    FieldCreator.instance.FieldTiles.Find(x => x.Coords == placesToPlace[_index]).UpdateEffects();

                    FieldItem _item = FieldCreator.instance.FieldItems.Find(obj => obj.Coords == placesToPlace[_index]);
                    if (_item != null)
                    {
                        _item.AnimateAndCollect(0);
                    }
                };

                // Reveals are staggered by 0.2 s per unit: 0, 0.2, 0.4 …
                Initializer.WaitForProcedure(_index * 0.2f, ShowRessurectionEffect);
            }

            Debug.Log("FieldController.instance.waitForResurrect = " + FieldController.instance.waitForResurrect);
            // The flag is cleared as soon as the units are placed, before the staggered reveals
            // finish. The end-of-phase check follows 0.4 s later.
            FieldController.instance.waitForResurrect = false;
            Debug.Log("FieldController.instance.waitForResurrect = " + FieldController.instance.waitForResurrect);
            Initializer.WaitForProcedure(0.4f, FieldController.instance.CheckForEndBattlePhaseAfterResurrect);
        };
        if(_emenisForResurrect.Count > 0)
        {
            Initializer.WaitForProcedure(0.8f, completeEvent);
        }
        else
        {
            completeEvent();
        }
    }

    /// <summary>
    /// Returns true when every stored army entry, apart from real_id 0 and the friend's warlord,
    /// still has a field unit with the same real_id. An empty stored army returns true.
    /// </summary>
    public bool IsNoDead()
    {
        for (int i = 0; i < UserDataStorage.ArmyShallowCopy.Count; i++)
        {
            MonsterData endLevelMon = UserDataStorage.ArmyShallowCopy[i];
            if (endLevelMon.real_id == 0)
            {
                continue;

            }
            if (endLevelMon.real_id == UserDataStorage.GetFriendWarlordRealId)
            {
                continue;
            }
            if (instance.ArmyUnits.Find(x => x.Data.real_id == endLevelMon.real_id) == null)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Pairs each stored end-of-level monster with its level-start record by real_id. Entries that
    /// are null, have real_id 0, belong to the friend's warlord or have no level-start record are
    /// skipped. Each remaining pair is added whether or not its level changed.
    /// </summary>
    public List<KeyValuePair<MonsterData, MonsterData>> GetMonsterProgress()
    {
        List<KeyValuePair<MonsterData, MonsterData>> levelUpMons = new List<KeyValuePair<MonsterData, MonsterData>>();
        for (int i = 0; i < UserDataStorage.ArmyShallowCopy.Count; i++)
        {
            MonsterData endLevelMon = UserDataStorage.ArmyShallowCopy[i];
            if (endLevelMon == null || endLevelMon.real_id == 0)
            {
                continue;
            }
            if (endLevelMon.real_id == UserDataStorage.GetFriendWarlordRealId)
            {
                continue;
            }
            MonsterData _startLevelMonster = UserDataStorage.ArmyInBeginLevel.Find(m => m.real_id == endLevelMon.real_id);
            if (_startLevelMonster == null)
            {
                continue;
            }
            levelUpMons.Add(new KeyValuePair<MonsterData, MonsterData>(_startLevelMonster, endLevelMon));
            // For a unit that gained levels, a monster_id mismatch is only logged. Otherwise,
            // reaching max_level sends the MonsterLeveled quest signal.
            if (_startLevelMonster.level < endLevelMon.level)
            {
                if(_startLevelMonster.real_id != endLevelMon.real_id || _startLevelMonster.monster_id != endLevelMon.monster_id)
                {
                    Debug.LogError("wrong monsters" + _startLevelMonster.real_id + " and " + endLevelMon.real_id);
                    Debug.LogError("wrong monsters" + _startLevelMonster.monster_id + " and " + endLevelMon.monster_id);
                }
                else if (endLevelMon.level == endLevelMon.max_level)
                {
                    QuestHandler.GetSignal(QuestHandler.QuestSignal.MonsterLeveled, endLevelMon);
                }
            }
        }
        return levelUpMons;
    }

    /// <summary>
    /// Orders monsters by descending strength, with null entries last. For example, strengths 50
    /// and 80 return 1, so the 80-strength monster comes first.
    /// </summary>
    private static int SortByStrength(MonsterData mon_1, MonsterData mon_2)
    {
        if (mon_1 != null && mon_2 != null)
        {
            float _strength_1 = mon_1.GetMonsterStrength();
            float _strength_2 = mon_2.GetMonsterStrength();
            if (_strength_1 > _strength_2) return -1;
            else if (_strength_1 < _strength_2) return 1;
            else return 0;
        }
        else
        {
            if (mon_1 == null) return 1;
            else if (mon_2 == null) return -1;
            else return 0;
        }
    }

    /// <summary>
    /// Highlights tiles while a monster is dragged over tile. If highlighted is false, it hides the
    /// sword, restores standard highlighting and stops. Otherwise it tries the monster on the
    /// hovered tile, finds the enemy it would hit, paints every tile, and places the sword between
    /// the hovered tile and the target.
    /// </summary>
    public override void SetTilesOnDraggedMonsterHighlighted(MonsterData monster, Tile tile, bool highlighted, Common.TileDelegate tileFilter)
    {
        if (!highlighted)
        {
            HideSword();
            FieldHighlightController.SetStandartHighlightning();
            return;
        }
        List<Tile> availableNoEnemyTiles = MoveMonstersController.curArmyController.AvailableAndNoEnemyTiles();
        List<Vector2> enemiesCoords = new List<Vector2>();
        foreach (EnemyMonster _enemy in FieldController.instance.EnemyMonsters)
        {
            
            // Enemies still playing an appear effect are left out, so their tiles are not marked
            // as targets.
            if (!_enemy.hasAppearEffect && !_enemy.fieldEffectApearEffect)
            {
                enemiesCoords.AddRange(_enemy.occupiedTiles);
            }
        }
        // The hovered tile is valid if it passes tileFilter and is unlocked with no enemy.
        // _curLocation stays (0,0) when it is not valid.
        bool _tileIsCorrect = tile != null && tileFilter(tile, highlighted) && availableNoEnemyTiles.Contains(tile);
        Vector2 _curLocation = new Vector2();
        if (_tileIsCorrect)
        {
            _curLocation = tile.Coords;
        }
        if (tile != null && tileFilter(tile, highlighted) && availableNoEnemyTiles.Contains(tile))
        {
            tile.SetTileHighlight(Tile.TileHighlightning.DRAG_MONSTER);
        }
        EnemyMonster _enemyToAttack = null;

        if (monster != null && monster.GetFieldMonster() != null && tile != null && monster.GetFieldMonster() is ArmyMonster)
        {
            // The dragged unit's Coords are set to the hovered tile only for this check and then
            // restored. The enemy-in-range list rebuilt here stays computed for the hovered tile.
            Vector2 _tempCoords = monster.GetFieldMonster().Coords;
            monster.GetFieldMonster().Coords = tile.Coords;
            (monster.GetFieldMonster() as ArmyMonster).InitEnemiesInRange();
            _enemyToAttack = (monster.GetFieldMonster() as ArmyMonster).CheckForHitting(MonsterActionBehaviour<TargetBehaviour>.instance.monsterToHit);
            monster.GetFieldMonster().Coords = _tempCoords;
        }
        // This default is replaced only for a melee unit (range ≤ 1) that has a target. It then
        // becomes the target enemy's tile nearest to the hovered tile, which is the sword's second
        // end.
        Vector2 realCoords = new Vector2(0f, -11f);
        bool _isNotRanged = monster != null && monster.range <= 1;

        if (_enemyToAttack != null && tile != null && _isNotRanged)
        {
            realCoords = _enemyToAttack.GetNearestCoords(tile.Coords);
        }
        Tile _enemyTileToAttack = null;
        foreach (Tile _tile in FieldCreator.instance.FieldTiles)
        {
            // Tiles marked NEW_ENEMY keep that highlight and are never repainted here.
            if (_tile.curHighlightning != Tile.TileHighlightning.NEW_ENEMY)
            {
                // With a valid hovered tile, the rules are: enemy tiles within range are marked in
                // range and those out of range are cleared; the hovered tile is green; other open
                // tiles that pass the filter are blank, whether or not they are within range;
                // everything else is cleared.
                if (highlighted && monster != null && _tileIsCorrect)
                {
                    if (enemiesCoords.Contains(_tile.Coords))
                    {
                        // Only an enemy tile within range whose Coords equal realCoords becomes
                        // the sword target. A ranged unit therefore never gets a sword.
                        if (FieldUtils.Distance(_tile.Coords, _curLocation) <= monster.range)
                        {
                            if (_tile.Coords == realCoords)
                            {
                                _enemyTileToAttack = _tile;
                            }
                            _tile.SetTileHighlight(Tile.TileHighlightning.ENEMY_IN_RANGE);
                        }
                        else
                        {
                            _tile.SetTileHighlight(Tile.TileHighlightning.NOT_HIGHLIGHTED);
                        }
                    }
                    else if (_tile.Coords == _curLocation)
                    {
                        _tile.SetTileHighlight(Tile.TileHighlightning.GREEN);
                    }
                    else if (FieldUtils.Distance(_tile.Coords, _curLocation) <= monster.range)
                    {
                        if (availableNoEnemyTiles.Contains(_tile)
                            && tileFilter(_tile, highlighted))
                        {
                            _tile.SetTileHighlight(Tile.TileHighlightning.BLANK);
                        }
                        else
                        {
                            _tile.SetTileHighlight(Tile.TileHighlightning.NOT_HIGHLIGHTED);
                        }
                    }
                    else if (availableNoEnemyTiles.Contains(_tile) && tileFilter(_tile, highlighted))
                    {
                        _tile.SetTileHighlight(Tile.TileHighlightning.BLANK);
                    }
                    else
                    {
                        _tile.SetTileHighlight(Tile.TileHighlightning.NOT_HIGHLIGHTED);
                    }
                }
                else if (highlighted
                         && !_tileIsCorrect
                         && availableNoEnemyTiles.Contains(_tile)
                         && tileFilter(_tile, highlighted))
                {
                    _tile.SetTileHighlight(Tile.TileHighlightning.BLANK);
                }
                else if (BattlefieldWindow.prevButtonEnable && availableNoEnemyTiles.Contains(_tile))
                {
                    _tile.SetTileHighlight(Tile.TileHighlightning.LIGHT_BLANK);
                }
                else
                {
                    _tile.SetTileHighlight(Tile.TileHighlightning.NOT_HIGHLIGHTED);
                }
            }
        }
        SetSwordsOnTiles(tile, _enemyTileToAttack);
    }

    private void HideSword(bool hided = true)
    {
        // Shows or hides the sword through its alpha only. The object stays active.
        sword.alpha = hided ? 0 : 1;
    }

    /// <summary>
    /// The sword shows only when both tiles exist and their coordinates are at most 1.7 apart. That
    /// allows straight neighbours (1) and diagonal neighbours (about 1.41) but not a gap of 2. It
    /// sits at the midpoint of the two tiles, 32 units lower.
    /// </summary>
    private void SetSwordsOnTiles(Tile t1, Tile t2)
    {
        if (t1 == null || t2 == null || Mathf.Abs((t1.Coords - t2.Coords).magnitude) > 1.7f)
        {
            HideSword();
            return;
        }
        HideSword(false);
        Vector3 pos = Vector3.Lerp(t1.transform.position, t2.transform.position, 0.5f);
        // The y difference is taken as t1 − t2, the opposite order from x. Angles start at -60°
        // and add multiples of 45° by direction. For example, a target at dx 1, dy 0 keeps -60°,
        // and one at dx 1, dy 1 gives -15°. With dx and dy both 0, the angle stays at -60°.
        float t1t2X = t2.Coords.x - t1.Coords.x;
        float t1t2Y = t1.Coords.y - t2.Coords.y;
        float toRotate = -60f;
        if(t1t2X > 0)
        {
            if(t1t2Y > 0)
            {
                toRotate += 45f;
            }
            else if(t1t2Y == 0)
            {
                toRotate = toRotate;
            }
            else if(t1t2Y < 0)
            {
                toRotate += 315f;
            }
        }
        else if(t1t2X == 0)
        {
            if (t1t2Y > 0)
            {
                toRotate += 90f;
            }
            else if (t1t2Y < 0)
            {
                toRotate += 270f;
            }
        }
        else if(t1t2X < 0)
        {
            if (t1t2Y > 0)
            {
                toRotate += 135f;
            }
            else if (t1t2Y == 0)
            {
                toRotate += 180f;
            }
            else if (t1t2Y < 0)
            {
                toRotate += 225f;
            }
        }
        sword.transform.localRotation = Quaternion.Euler(new Vector3(0,0, toRotate));
        sword.transform.position = new Vector3(pos.x, pos.y - 32f, sword.transform.position.z);
    }
}
