/*
 * Handles picking up a monster from the army grid or the backpack, dragging it under the cursor
 * and dropping it on a tile, a backpack slot or an open fuse, sell or evolve window.
 * MonsterActionListener asks SignalAndObjectFitsBehaviour whether an action applies. ProcessAction
 * then lifts the monster with PutMonsterUp and registers DragMonster for the Dragging state; when
 * the drag ends it runs DragMonster once more and then PlaceMonster. DragMonster previews swaps by
 * really moving units and undoes each preview when the cursor changes tile. The fields carry this
 * state between calls and PlaceMonster resets them.
 */
using UnityEngine;
using Holoville.HOTween;
using System;
using System.Collections.Generic;

/// <summary>
/// The fields below hold the state of the drag in progress; dragging tells whether one is active.
/// </summary>
public class MoveBehaviour : MonsterActionBehaviour<MoveBehaviour>
{
    /// <summary>
    /// Vertical lift added to the cursor-to-monster offset in PutMonsterUp, so the dragged monster
    /// follows the cursor that many world units higher than where it was grabbed.
    /// </summary>
    private static readonly float Y_SUIT_SHIFT = 30.0f;

    /// <summary>
    /// Set by PutMonsterUp and cleared at the end of PlaceMonster. SignalAndObjectFitsBehaviour,
    /// ProcessAction and DragMonster branch on it to tell a starting drag from one in progress.
    /// </summary>
    public bool dragging = false;
    public Monster draggingMonster;
    /// <summary>
    /// True while the dragged monster came out of the backpack. It changes how swaps are previewed,
    /// lets PlaceMonster send the monster back to the backpack on a refused drop, and makes
    /// CanMoveMonster refuse the warlord.
    /// </summary>
    private bool _bakpackDrag = false;

    /// <summary>
    /// World position of the lifted monster, recorded in PutMonsterUp after any backpack
    /// replacement. PlaceMonster snaps the sprite back here before the controller performs the real
    /// placement.
    /// </summary>
    private Vector3 _startMonsterPosition;

    /// <summary>
    /// Last tile DragMonster reacted to. Swap previews and highlights are recomputed only when the
    /// tile under the cursor differs from it, and PlaceMonster nulls it so the next drag starts
    /// fresh.
    /// </summary>
    private Tile _highlitedTile;

    /// <summary>
    /// Offset from the cursor's world point to the monster, plus the vertical lift. Only its x part
    /// is passed to TileUnderMouse, so the lift never changes which tile is picked.
    /// </summary>
    private Vector3 _mouseSuitDelta;

    /// <summary>
    /// Unit currently displaced by a swap preview, or null when no preview is active. For backpack
    /// previews _swipedRealID keeps its real_id so the preview can be undone through
    /// UserDataStorage; -1 means none.
    /// </summary>
    private Monster _swipedMonster;
    private int _swipedRealID = -1;

    /// <summary>
    /// Recomputed on every signal from whether the sell, fuse or evolve window is shown. In this
    /// mode a backpack monster is copied into a temporary unit for the drag, and PlaceMonster
    /// offers it to the open window.
    /// </summary>
    private bool _isFuseSellEvolveDrag;
    /// <summary>
    /// Army place of a backpack monster, captured when its drag starts. PlaceMonster writes it back
    /// in fuse, sell or evolve mode, because PutMonsterUp moves the data to (-10, -10).
    /// </summary>
    private Vector2 _fuseEvolveSellPrevPlace = new Vector2();

    /// <summary>
    /// Tile the monster was lifted from, so its effects can be refreshed after a successful
    /// placement.
    /// </summary>
    private Tile _prevTile; 

    /// <summary>
    /// Object the current gesture refers to. It is captured on MouseDown and on recheck calls, and
    /// the drag checks and ProcessAction use it rather than the obj of the later signal.
    /// </summary>
    private UnityEngine.Object delayedObj;

    /// <summary>
    /// Decides whether this behaviour takes the given action. An ending signal is accepted whenever
    /// a drag is active. Otherwise global blockers, open windows and tutorial steps reject the
    /// action, and a backpack monster that may not move is refused with a message. DragStarts and
    /// HoldingStarts are accepted only for objects that can be lifted. Returning true lets
    /// ProcessAction run.
    /// </summary>
    public override bool SignalAndObjectFitsBehaviour(MonsterActionListener.ActionType action, UnityEngine.Object obj, UnityEngine.Object prevObject = null, bool recheck = false)
    {
        if (!actionAllowed || ErrorPictureWindow.HasError() || FieldController.AutoCompletingLevel || FieldController.SoftAutoCompleteLevel)
        {
            return false;
        }

        // A recheck re-evaluates the gesture against the object now passed in, so that object
        // replaces the remembered one.
        if (recheck)
        {
            delayedObj = obj;
        }

        Vector3 mousePos = Initializer.UI_camera.ScreenToWorldPoint(Input.mousePosition);
        // Once a drag is under way its end must always reach ProcessAction so the monster is
        // dropped, even if one of the blockers below has become true meanwhile.
        if (action == MonsterActionListener.ActionType.DragEnds || action == MonsterActionListener.ActionType.HoldingEnds)
        {
            if (dragging)
                return true;
        }

        _isFuseSellEvolveDrag = WindowScriptCore<SellWindow>.IsInstantiatedAndShown() || WindowScriptCore<FuseWindow>.IsInstantiatedAndShown() || WindowScriptCore<EvolveWindow>.IsInstantiatedAndShown();

        // True when a fuse, sell or evolve window is open and one of the listed tutorial steps is
        // shown while the monster is not the one that step allows. A step's clause passes whenever
        // that step is not shown. For example, while step (9, 5) is shown, any monster that is not
        // a warlord makes this true.
        bool shouldShortenMenuScroll = _isFuseSellEvolveDrag && (obj is Monster) &&
            !((!TutorialListener.TutorialShown(9, 5) || (obj as Monster).Data.IsWarlord) &&
              (!TutorialListener.TutorialShown(9, 6) || (obj as Monster).Data.monster_id == 999972) &&
              (!TutorialListener.TutorialShown(5, 4) || (obj as Monster).Data.monster_id == 40) &&
              (!TutorialListener.TutorialShown(5, 5) || (obj as Monster).Data.monster_id == 40) &&
              (!TutorialListener.TutorialShown(6, 15) || (obj as Monster).Data.monster_id == 40) &&
              (!TutorialListener.TutorialShown(6, 16) || (obj as Monster).Data.monster_id == 40) &&
              (!TutorialListener.TutorialShown(324, 3) || (obj as Monster).Data.monster_id == 41 || (obj as Monster).Data.monster_id == 266) &&
              (!TutorialListener.TutorialShown(324, 4) || (obj as Monster).Data.monster_id == 41 || (obj as Monster).Data.monster_id == 266) &&
              (!TutorialListener.TutorialShown(324, 5) || (obj as Monster).Data.monster_id == 41 || (obj as Monster).Data.monster_id == 266));

        // Any single condition here rejects the action. These include a running battle without
        // paused swipes, various windows and overlays, loading or a window fade, and a field
        // monster CanMoveMonster refuses. A monster whose transform is gone, the filtered backpack
        // view, the tutorial restriction computed above and two specific tutorial steps also
        // reject it.
        if (FieldController.IsBattlePhase && !FieldController.instance.swipePaused ||
            WindowScriptCore<ActionWindow>.IsInstantiatedAndShown() ||
            WindowManager.ShouldDisableClicksOnFieldObjects || FieldController.inField && BattleItemsController.instance.fastShown ||
            obj is FieldMonster && !CanMoveMonster(obj as FieldMonster) ||
            obj is Monster && (obj as Monster).transform == null ||
            WindowScriptCore<MonsterCompareWindow>.IsInstantiatedAndShown() || LoadingScreen.isLoadingShown || WindowManager.instance.WindowChangeFadeActive ||
            WindowScriptCore<SetWindow>.IsInstantiatedAndShown() || WindowScriptCore<ChangeNameWindow>.IsInstantiatedAndShown() || WindowScriptCore<MoreWindow>.IsInstantiatedAndShown() || WindowScriptCore<ChangeNameWindow>.IsInstantiatedAndShown() ||
            (WindowScriptCore<BackPackWindow>.IsInstantiatedAndShown() && BackPackWindow.FiltersAreShown) ||
            shouldShortenMenuScroll ||
            TutorialListener.TutorialShown(800, 1) ||
            TutorialListener.TutorialShown(22, 2)
            )
        {
            return false;
        }

        // Outside fuse, sell and evolve mode, a backpack monster that is not movable or is an EVO
        // monster is refused here. In any mode, so is a gesture that starts within 300 units of
        // the left screen edge.
        if (delayedObj != null && delayedObj is ReserveMonster)
        {
            if (action == MonsterActionListener.ActionType.DragStarts || 
                action == MonsterActionListener.ActionType.HoldingStarts)
            {
                ReserveMonster newMon = delayedObj as ReserveMonster;
                if (
                        ((newMon.Data != null && !newMon.Data.moving || newMon.Data.monster_class == MonsterData.Class.EVO) &&
                        !_isFuseSellEvolveDrag) || 
                        mousePos.x < (Initializer.instance.LeftScreenPos() + 300)
                     )
                {
                    // The gesture counts as a move when the cursor has not moved horizontally
                    // since mouse down, or when the slope |dy/dx| is at least 0.5. The zero test
                    // comes first so the division never sees a zero dx. For dx = 10 and dy = 6 the
                    // slope is 0.6 and counts; for dx = 10 and dy = 3 it is 0.3 and does not.
                    bool movePlaceChanged =
                        Input.mousePosition.x - MonsterActionListener.mouseDownPosition.x == 0f ||
                        Mathf.Abs((Input.mousePosition.y - MonsterActionListener.mouseDownPosition.y) /
                        (Input.mousePosition.x - MonsterActionListener.mouseDownPosition.x)) >= 0.5f;

                    // A message appears only for a drag that counts as a move or for a hold. The
                    // checks below pick the first reason that applies, and the signal is rejected
                    // either way.
                    if (
                        (action == MonsterActionListener.ActionType.DragStarts && movePlaceChanged) || 
                            action == MonsterActionListener.ActionType.HoldingStarts
                    )
                    {
                        if ((delayedObj as ReserveMonster).Data.monster_class == MonsterData.Class.EVO)
                        {
                            WindowScriptCore<FlyMessageWindow>.instance.showComikaMessage(Localization.instance.Get("#evo_monster_from_backpack_denied"), false, true);
                        }
                        else if (!(delayedObj as ReserveMonster).Data.moving)
                        {
                            WindowScriptCore<FlyMessageWindow>.instance.showComikaMessage(Localization.instance.Get("#moving_monster_from_backpack_denied"), false, true);
                        }
                        else if ((delayedObj as ReserveMonster).Data.monster_class == MonsterData.Class.Orb)
                        {
                            WindowScriptCore<FlyMessageWindow>.instance.showComikaMessage(Localization.instance.Get("#orb_monster_from_backpack_denied"), false, true);
                        }
                    }
                    return false;
                }
            }
        }
        // Starting a drag: a backpack monster uses the same slope rule as above and a field item
        // never drags. Outside fuse, sell and evolve mode only an army monster is accepted.
        if (action == MonsterActionListener.ActionType.DragStarts && !dragging)
        {
            if (delayedObj is ReserveMonster)
            {
                // Saved before PutMonsterUp moves the data, so PlaceMonster can restore it in
                // fuse, sell or evolve mode.
                _fuseEvolveSellPrevPlace = (delayedObj as ReserveMonster).Data.ArmyPlace;

                bool movePlaceChanged =
                        Input.mousePosition.x - MonsterActionListener.mouseDownPosition.x == 0f ||
                        Mathf.Abs((Input.mousePosition.y - MonsterActionListener.mouseDownPosition.y) /
                        (Input.mousePosition.x - MonsterActionListener.mouseDownPosition.x)) >= 0.5f;

                return movePlaceChanged;
            }
            else if (delayedObj is FieldItem)
                return false;
            else if (!_isFuseSellEvolveDrag)
            {
                // On the field, DragRecheck is registered for the Dragging state so the gesture is
                // rechecked. ProcessAction later replaces this delegate with DragMonster.
                if (FieldController.inField)
                    MonsterActionListener.SetStateDelegate(MonsterActionListener.ListenerState.Dragging, new Common.VoidDelegate(DragRecheck));
                return delayedObj is ArmyMonster;
            }
            return false;
        }
        // A hold lifts a field monster, or a backpack monster that CanMoveBackpackMonster allows.
        // For other actions, MouseDown only remembers the object, and every such action is
        // rejected.
        if (action == MonsterActionListener.ActionType.HoldingStarts)
            return delayedObj != null && (delayedObj is FieldMonster || delayedObj is ReserveMonster && CanMoveBackpackMonster(delayedObj as ReserveMonster));
        else if (action == MonsterActionListener.ActionType.MouseDown)
        {
            delayedObj = obj;
        }

        return false;
    }

    /// <summary>
    /// Runs after SignalAndObjectFitsBehaviour returned true. The first call lifts the remembered
    /// object and hands drag updates to DragMonster. An end signal during a drag removes that
    /// delegate, applies the final cursor position and drops the monster. The method always returns
    /// false.
    /// </summary>
    public override bool ProcessAction(MonsterActionListener.ActionType action, UnityEngine.Object obj)
    {
        if (!dragging)
        {
            draggingMonster = delayedObj as Monster;
            PutMonsterUp();
            MonsterActionListener.SetStateDelegate(MonsterActionListener.ListenerState.Dragging, DragMonster);
        }
        else
        {
            if (action == MonsterActionListener.ActionType.DragEnds || action == MonsterActionListener.ActionType.HoldingEnds)
            {
                // Cleared before dropping so no further drag update runs after PlaceMonster has
                // reset the state.
                MonsterActionListener.SetStateDelegate(MonsterActionListener.ListenerState.Dragging, null);
                // Runs once more so the swap preview and highlights match the final cursor
                // position that PlaceMonster then acts on.
                DragMonster();
                PlaceMonster();
            }
        }
        return false;
    }

    /// <summary>
    /// Delegate for the Dragging state, registered when a drag starts on the field; it only asks
    /// the listener to recheck the current gesture.
    /// </summary>
    private void DragRecheck()
    {
        MonsterActionListener.FireRecheck();
    }

    /// <summary>
    /// Handles one update of a drag. When the tile under the cursor changes, it clears the old
    /// tile's indicators, undoes the previous swap preview, starts a new preview with the unit on
    /// the new tile if there is one, and refreshes tile highlights. On every call it moves the
    /// sprite to the cursor plus _mouseSuitDelta, keeping its z.
    /// </summary>
    private void DragMonster()
    {
        if (!dragging)
            return;
        Tile curTile = MoveMonstersController.TileUnderMouse(new Vector3(_mouseSuitDelta.x, 0f, 0f));
        Monster unitOnTile = MoveMonstersController.curArmyController.GetUnitOnTile(curTile);
        if (curTile != _highlitedTile)
        {
            if (_highlitedTile != null)
            {
                ArmyMonster armyMonster = MoveMonstersController.GetArmyMonsterOnTile(_highlitedTile);

                if (_highlitedTile is BackpackTile && (_highlitedTile as BackpackTile).tileState == BackpackTile.State.OPEN && CanMoveMonster(armyMonster))
                    (_highlitedTile as BackpackTile).SetIndicatorsEnabled(false, false, -1, 
                        false, false, ModifierType.GOLD, 999f);
            }

            // Undoes the preview that was made for the tile the cursor just left.
            if (_swipedMonster != null || _bakpackDrag)
            {
                if (_bakpackDrag)
                {
                    // In a backpack drag the preview put the dragged monster on the displaced
                    // unit's army place. This parks the dragged monster at (-10, -10) again and
                    // puts the displaced unit, looked up by real_id, back on its place.
                    if (_swipedRealID != -1)
                    {
                        MonsterData dataData = UserDataStorage.GetMonsterByRealId(_swipedRealID);
                        Vector2 army2D = dataData.ArmyPlace;

                        MoveMonstersController.PlaceMonster(new Vector2(-10f, -10f), draggingMonster, null, false, false, true, false, true, false);
                        UserDataStorage.PlaceUnitToArmyFromBackpack(army2D, dataData, true, false);

                        MoveMonstersController.curArmyController.PlaceArmyUnit(army2D, dataData, false);

                        WindowScriptCore<BackPackWindow>.instance.ShowCurFilter(true);
                    }
                }
                else
                {
                    // Swapping the same pair again reverses the preview swap. The same guards
                    // apply as when it was made, so a pair that was not swapped is left alone.
                    Tile tile1 = MoveMonstersController.GetTileUnderArmyMonster(_swipedMonster as ArmyMonster);
                    if (TileAvailableForSwap(draggingMonster.Coords) && TileAvailableForSwap(_swipedMonster.Coords) && CanSwapMonsters(draggingMonster, _swipedMonster))
                            MoveMonstersController.SwapMonsters(_swipedMonster, draggingMonster, false, false, true, true);

                    if (tile1 is BackpackTile)
                        (tile1 as BackpackTile).SetIndicatorsEnabled(false, false, -1, 
                            false, false, ModifierType.GOLD, 999f);
                }
                                
            }

            // A new preview starts only for a unit that is neither the one already displaced nor
            // the dragged monster itself.
            if (unitOnTile != null && _swipedMonster != unitOnTile && draggingMonster != unitOnTile)
            {
                // Finishes any running tween on that unit before it is moved.
                HOTween.Complete(unitOnTile.transform);

                _swipedMonster = unitOnTile as ArmyMonster;
                // In a backpack drag the displaced unit goes to the backpack and the dragged
                // monster takes its army place. The place and real_id are recorded first so this
                // can be undone.
                if (_bakpackDrag && CanMoveMonster(unitOnTile))
                {
                    Vector2 army2D = _swipedMonster.Data.ArmyPlace;
                    _swipedRealID = _swipedMonster.Data.real_id;
                    MoveMonstersController.PlaceMonster(Vector2.zero, _swipedMonster, null, true, false, false, false, true, true);
                    MoveMonstersController.PlaceMonster(army2D, draggingMonster, null, false, false, true, false, true, true);
                }
                else if (!_bakpackDrag)
                {
                    if (TileAvailableForSwap(draggingMonster.Coords) && TileAvailableForSwap(_swipedMonster.Coords) && CanSwapMonsters(draggingMonster, _swipedMonster))
                            MoveMonstersController.SwapMonsters(_swipedMonster, draggingMonster, false, false, true, false);
                }
                else
                {
                    _swipedMonster = null;
                    _swipedRealID = -1;
                }
            }
            else
            {
                _swipedMonster = null;
                _swipedRealID = -1;
            }

            // Highlights are centred on the new tile only when its unit may move; an empty tile
            // qualifies because CanMoveMonster accepts null. Otherwise they are drawn with no
            // target tile. TileFilter decides for each tile.
            if (curTile != null && CanMoveMonster(unitOnTile))
            {
                if (curTile is BackpackTile && (curTile as BackpackTile).tileState == BackpackTile.State.OPEN)
                    (curTile as BackpackTile).SetIndicatorsEnabled(false, false, -1,
                        false, false, ModifierType.GOLD, 999f);

                MoveMonstersController.curArmyController.SetTilesOnDraggedMonsterHighlighted(draggingMonster.Data, curTile, true, new Common.TileDelegate(TileFilter));
            }
            else
            {
                MoveMonstersController.curArmyController.SetTilesOnDraggedMonsterHighlighted(draggingMonster.Data, null, true, new Common.TileDelegate(TileFilter));
            }
            
            // Remembered so the work above runs again only on the next tile change.
            _highlitedTile = curTile;
        }
        // Runs on every call, not only on tile changes, so the sprite keeps tracking the cursor.
        Vector3 position = Initializer.UI_camera.ScreenToWorldPoint(Input.mousePosition);
        if (draggingMonster != null)
        {
            draggingMonster.transform.position = new Vector3(position.x + _mouseSuitDelta.x, position.y + _mouseSuitDelta.y, draggingMonster.transform.position.z);
        }
    }

    /// <summary>
    /// Finishes a drag. It reverts the last swap preview, then decides from the drop point whether
    /// the move is allowed and has MoveMonstersController perform it or return the monster. It then
    /// restores depth and indicators, hands the monster to an open fuse, sell or evolve window if
    /// dropped over it, fires tutorial triggers and clears the drag state.
    /// </summary>
    private void PlaceMonster()
    {

        // If the dragged object no longer exists, only the drag flags are reset.
        if (draggingMonster == null || draggingMonster.transform == null)
        {
            _bakpackDrag = false;
            draggingMonster = null;
            dragging = false;
            return;
        }

        // The sprite goes back to where it was lifted; MoveMonstersController performs the actual
        // move below.
        draggingMonster.transform.position = _startMonsterPosition;
        _highlitedTile = null;
        if (draggingMonster != null)
        {
            Vector3 mouseSuitDelta = new Vector3(_mouseSuitDelta.x, 0f, 0f);
            Tile tilePlace = MoveMonstersController.TileUnderMouse(mouseSuitDelta);


            // Undoes the last normal swap preview so the final placement starts from the original
            // positions.
            if (_swipedMonster != null && !_bakpackDrag)
            {
                if (TileAvailableForSwap(draggingMonster.Coords) && TileAvailableForSwap(_swipedMonster.Coords) && CanSwapMonsters(draggingMonster, _swipedMonster))
                        MoveMonstersController.SwapMonsters(_swipedMonster, draggingMonster, false, false, false, false);
            }

            // A backpack monster is parked at (-10, -10) again before the drop is decided. In
            // fuse, sell or evolve mode the dragged unit is the temporary copy and is not parked.
            if (_bakpackDrag && !_isFuseSellEvolveDrag)
                MoveMonstersController.PlaceMonster(new Vector2(-10f, -10f), draggingMonster, null, false, false, false, false, true, true);


            _swipedMonster = null;
            _swipedRealID = -1;

            // Reverses the depth raise from PutMonsterUp: 10 on the image and 3 on the health bar.
            draggingMonster.Image.depth -= 10;
            if (draggingMonster is FieldMonster)
                ((FieldMonster)draggingMonster).MonsterHealthBar.depthUp(-3);

            UnitPlace unitPlace = null;
            // Backpack slots are checked only while the backpack window is shown; otherwise
            // unitPlace stays null.
            if (WindowScriptCore<BackPackWindow>.IsInstantiatedAndShown())
                unitPlace = BackpackUnitsController.GetUnitPlaceUnderMouse();

            Monster unitOnTile = MoveMonstersController.curArmyController.GetUnitOnTile(tilePlace);

            // Dropping a monster on its own tile does not count as a placement.
            bool onItsSlot = unitOnTile == draggingMonster;

            bool toLoserHand = false;
            // A backpack drag dropped where there is neither a tile under the cursor nor a unit
            // counts as a drop outside the grid.
            if (_bakpackDrag)
            {
                bool tileIsSlot = (unitOnTile == null);
                bool emptyTile = (tilePlace == null);
                toLoserHand = (tileIsSlot && emptyTile);
            }

            // A backpack monster may not replace the warlord.
            bool monsterWarlord = (unitOnTile != null && unitOnTile.Data.real_id == UserDataStorage.WarlordRealId && _bakpackDrag);
            // A drop target must exist, either a grid tile or a backpack slot. On the field it
            // also needs the dragged monster's own coordinates to be available for swapping, or an
            // empty target.
            bool tileFree = ((tilePlace != null || unitPlace != null) && (!FieldController.inField || TileAvailableForSwap(draggingMonster.Coords) || unitOnTile == null));
            // While a tutorial is visible on the field, a drop onto a tile holding a
            // CapturedMonsterItem is refused on either of two specific map levels.
            bool waitingForTeddy = (TutorialListener.HasVisibleTutorials && FieldController.inField && tilePlace != null && FieldCreator.instance.FieldItems.Find((FieldItem x) => x.Coords == tilePlace.Coords) != null && FieldCreator.instance.FieldItems.Find((FieldItem x) => x.Coords == tilePlace.Coords) is CapturedMonsterItem && UserDataStorage.currentLevel != null && (UserDataStorage.currentLevel.mapLevel == new MapLevelDataObscured("Level_1_1_2", "Sector") || UserDataStorage.currentLevel.mapLevel == new MapLevelDataObscured("Level_1_2_1", "Sector")));

            bool canPlaceMonster = (!onItsSlot && tileFree);
            if (canPlaceMonster && !toLoserHand && !monsterWarlord && !waitingForTeddy)
            {
                // With no grid tile under the cursor, the destination stays (0, 0) and the
                // backpack flag below is set, because tileFree then needs a backpack slot.
                Vector2 placeDest = Vector2.zero;
                bool availableTile = true;

                if (tilePlace != null)
                {
                    // A tile's row maps to x and its column to y, matching TileAvailableForSwap.
                    placeDest = new Vector2(tilePlace.row, tilePlace.column);
                    availableTile = TileAvailableForSwap(placeDest) || unitPlace !=null; 
                }

                // These add more refusals. The warlord cannot go to a backpack slot, and no
                // monster can go to one until the level named by squad_to_army_drag_level is
                // completed. A backpack monster also cannot replace the warlord.
                bool toBackPack = (unitPlace != null && draggingMonster.Data.real_id == UserDataStorage.WarlordRealId);
                bool waitingForBackPackToUnlock = unitPlace != null && !UserDataStorage.LevelCompleted(MapLevelDataObscured.squad_to_army_drag_level);
                bool putWarlordBackToArmy = _bakpackDrag && unitOnTile != null && unitOnTile.Data.real_id == UserDataStorage.WarlordRealId;
                if (availableTile && !toBackPack && !waitingForBackPackToUnlock && !putWarlordBackToArmy && CanSwapMonsters(draggingMonster, unitOnTile))
                {
                    MoveMonstersController.PlaceMonster(placeDest, draggingMonster, unitOnTile, unitPlace != null, false, false, true, true, true);

                    // Effects are refreshed on both the target tile and the tile the monster left.
                    if (tilePlace != null) tilePlace.UpdateEffects();
                    if (_prevTile != null) _prevTile.UpdateEffects();

                    // Early-level tutorial triggers on the field. Coords are read after the move,
                    // so they give the new positions.
                    if (FieldController.inField && UserDataStorage.Level <= 5f)
                    {
                        if (unitOnTile != null)
                        {
                            // Fires when both units share an x and the dragged monster ends at the
                            // smaller y.
                            if (draggingMonster.Coords.x == unitOnTile.Coords.x && draggingMonster.Coords.y < unitOnTile.Coords.y)
                                TutorialListener.GetTrigger("MONSTER_SWAPPED_FIRST_ON_OTHER");
                        }
                        // An x equal to completedRows counts as the first row.
                        if (draggingMonster.Coords.x == (float)FieldController.instance.completedRows)
                            TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.MONSTER_MOVED_IN_FIRST_ROW);
                    }

                    // A placement from the backpack into the army fires custom triggers by monster
                    // id and by grade, each only if that trigger is defined. For example,
                    // monster_id 12 gives "MONSTER_12_PLACED_TO_ARMY".
                    if (_bakpackDrag && unitPlace == null && tilePlace != null)
                    {
                        if (WindowScriptCore<BackPackWindow>.instance.currentState != BackPackWindow.State.NO_BUTTON_BESTIARY || !WindowScriptCore<BackPackWindow>.IsInstantiatedAndShown())
                        {
                            String trigger = "MONSTER_" + draggingMonster.Data.monster_id + "_PLACED_TO_ARMY";
                            
                            if (TutorialListener.HasCustomTrigger(trigger)) TutorialListener.GetTrigger(trigger);

                            trigger = "MONSTER_GRADE_" + draggingMonster.Data.grade + "_PLACED_TO_ARMY";
                            
                            if (TutorialListener.HasCustomTrigger(trigger)) TutorialListener.GetTrigger(trigger);

                            // While UserDataStorage.Level is at most 5, an uncommon monster fires
                            // its own trigger instead of the range-based ones. Otherwise a range
                            // above 1 counts as ranged and any other as melee, and each fires only
                            // on one level index of sector 1, location 2.
                            if (UserDataStorage.Level <= 5f && draggingMonster.Data.rarity == MonsterData.Rarity.UNCOMMON)
                                TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.MONSTER_2_STARS_PLACED_TO_ARMY);
                            else
                            {
                                if (WindowScriptCore<ChooseLevelWindow>.instance.location_info != null)
                                {
                                    if ((int)draggingMonster.Data.range > 1)
                                    {
                                        if (WindowScriptCore<ChooseLevelWindow>.instance.location_info.sector_id == 1 && WindowScriptCore<ChooseLevelWindow>.instance.location_info.location_id == 2 && WindowScriptCore<ChooseLevelWindow>.instance.location_info.current_level_index == 1)
                                            TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.RANGED_PLACED_TO_ARMY);
                                    }
                                    else
                                    {
                                        if (WindowScriptCore<ChooseLevelWindow>.instance.location_info.sector_id == 1 && WindowScriptCore<ChooseLevelWindow>.instance.location_info.location_id == 2 && WindowScriptCore<ChooseLevelWindow>.instance.location_info.current_level_index == 0)
                                            TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.MELEE_PLACED_TO_ARMY);
                                    }
                                }
                            }
                        }
                    }

                    if (FieldController.inField && UserDataStorage.Level < 5f)
                    {
                        bool firstRowBusy = FieldArmyController.instance.ArmyUnits.Find((ArmyMonster x) => x.Coords.y == 1) != null;
                        bool secondRowBusy = FieldArmyController.instance.ArmyUnits.Find((ArmyMonster x) => x.Coords.y == 2) != null;
                        bool thirdRowBusy = FieldArmyController.instance.ArmyUnits.Find((ArmyMonster x) => x.Coords.y == 3) != null;
                        bool fourthRowBusy = FieldArmyController.instance.ArmyUnits.Find((ArmyMonster x) => x.Coords.y == 4) != null;
                        bool fifthRowBusy = FieldArmyController.instance.ArmyUnits.Find((ArmyMonster x) => x.Coords.y == 5) != null;

                        string trigger = "NO_UNITS_ON_ROWS" + (!firstRowBusy ? "_1" : "") + (!secondRowBusy ? "_2" : "") + (!thirdRowBusy ? "_3" : "") + (!fourthRowBusy ? "_4" : "") + (!fifthRowBusy ? "_5" : "");

                        if (TutorialListener.HasCustomTrigger(trigger)) TutorialListener.GetTrigger(trigger);
                    }

                    // Below level 2, triggers name the position as x minus completedRows, then y.
                    // Monster_id 7 moved to x = completedRows + 1, y = 3 gives
                    // "7_PLACED_TO_POSITION_1_3". A displaced unit fires the same kinds of trigger
                    // for its new position.
                    if (UserDataStorage.Level < 2f)
                    {
                        String trigger = draggingMonster.Data.monster_id + "_PLACED_TO_POSITION_" + ((int)draggingMonster.Coords.x - FieldController.instance.completedRows) + "_" + (int)draggingMonster.Coords.y;
                        if (TutorialListener.HasCustomTrigger(trigger)) TutorialListener.GetTrigger(trigger);

                        trigger = draggingMonster.Data.monster_id + "_PLACED_TO_POSITION";
                        if (TutorialListener.HasCustomTrigger(trigger)) TutorialListener.GetTrigger(trigger);

                        trigger = "MONSTER_PLACED_TO_POSITION";
                        if (TutorialListener.HasCustomTrigger(trigger)) TutorialListener.GetTrigger(trigger);


                        trigger = "MONSTER_PLACED_TO_POSITION_" + ((int)draggingMonster.Coords.x - FieldController.instance.completedRows) + "_" + (int)draggingMonster.Coords.y;
                        if (TutorialListener.HasCustomTrigger(trigger)) TutorialListener.GetTrigger(trigger);

                        if (unitOnTile != null)
                        {
                            trigger = unitOnTile.Data.monster_id + "_PLACED_TO_POSITION_" + ((int)unitOnTile.Coords.x - FieldController.instance.completedRows) + "_" + (int)unitOnTile.Coords.y;
                            if (TutorialListener.HasCustomTrigger(trigger)) TutorialListener.GetTrigger(trigger);

                            trigger = unitOnTile.Data.monster_id + "_PLACED_TO_POSITION";
                            if (TutorialListener.HasCustomTrigger(trigger)) TutorialListener.GetTrigger(trigger);

                            trigger = "MONSTER_PLACED_TO_POSITION_" + ((int)unitOnTile.Coords.x - FieldController.instance.completedRows) + "_" + (int)unitOnTile.Coords.y;
                            if (TutorialListener.HasCustomTrigger(trigger)) TutorialListener.GetTrigger(trigger);
                        }
                    }

                }
                else
                {
                    // A refused backpack drag returns the monster to the backpack.
                    if (_bakpackDrag)
                        MoveMonstersController.PlaceMonster(Vector2.zero, draggingMonster, null, true, false, false, true, !_isFuseSellEvolveDrag, true);
                    else
                    {
                        // A refused grid move leaves the monster where it was. If it sits on a
                        // backpack tile, the indicators hidden at pickup are switched back on, and
                        // a drop made before the backpack unlocks shows a message explaining why.
                        if (monsterWarlord || !availableTile || waitingForBackPackToUnlock)
                        {
                            Tile tile = MoveMonstersController.GetTileUnderArmyMonster(draggingMonster as ArmyMonster);
                            if (tile is BackpackTile)
                            {
                                (tile as BackpackTile).SetIndicatorsEnabled(true,
                                    draggingMonster.Data.inbornModificator != null && draggingMonster.Data.inbornModificator.HasInbornBonus(),
                                    draggingMonster.Data.level, 
                                    draggingMonster.Data.level == draggingMonster.Data.max_level, 
                                    draggingMonster.Data.real_id == UserDataStorage.WarlordRealId,
                                    draggingMonster.Data.inbornModificator != null && draggingMonster.Data.inbornModificator.HasInbornBonus() ? draggingMonster.Data.inbornModificator.modifierType : ModifierType.GREEN, 999f);
                            }

                            if (waitingForBackPackToUnlock)
                                WindowScriptCore<FlyMessageWindow>.instance.showComikaMessage(Localization.instance.Get("#too_early_to_put_monsters_to_backpack"), false, true);
                        }
                    }
                }
            }
            else
            {
                // A drop on its own tile, or one with no free target, sends a backpack monster
                // back to the backpack.
                if (_bakpackDrag)
                    MoveMonstersController.PlaceMonster(Vector2.zero, draggingMonster, null, true, false, false, true, !_isFuseSellEvolveDrag, true);
            }



            // The backpack tile under the monster's final position gets its indicators back from
            // the monster's data: inborn bonus, level, max-level flag and warlord flag.
            Tile tile1 = MoveMonstersController.GetTileUnderArmyMonster(draggingMonster as ArmyMonster);
            if (tile1 is BackpackTile)
            {
                (tile1 as BackpackTile).SetIndicatorsEnabled(true,
                    draggingMonster.Data.inbornModificator != null && draggingMonster.Data.inbornModificator.HasInbornBonus(),
                    draggingMonster.Data.level, 
                    draggingMonster.Data.level == draggingMonster.Data.max_level, 
                    draggingMonster.Data.real_id == UserDataStorage.WarlordRealId,
                    draggingMonster.Data.inbornModificator != null && draggingMonster.Data.inbornModificator.HasInbornBonus() ? draggingMonster.Data.inbornModificator.modifierType : ModifierType.GOLD, 999f);
            }

            // Deselected when dropped on a backpack slot; SetCosenMonster below is called in every
            // case.
            if (unitPlace != null)
            {
                draggingMonster.SetChosen(false);
            }

            MoveMonstersController.SetCosenMonster(draggingMonster, false);

            // On the field, an army monster re-checks runes and field items at its new position.
            if (draggingMonster is ArmyMonster && FieldController.inField)
            {
                (draggingMonster as ArmyMonster).CheckRunes();
                (draggingMonster as ArmyMonster).CheckFieldItems();
            }

            // In fuse, sell or evolve mode the data's army place is restored. A drop inside the
            // left screen area hands the monster's data to whichever of these windows is shown:
            // within 290 units of the left edge, more than 100 above the bottom and more than 75
            // below the top.
            if (_isFuseSellEvolveDrag)
            {
                draggingMonster.Data.ArmyPlace = _fuseEvolveSellPrevPlace;

                Vector3 pos = Initializer.UI_camera.ScreenToWorldPoint(Input.mousePosition);
                if (pos.x < (Initializer.instance.LeftScreenPos() + 290f) && pos.y > (Initializer.instance.BottomScreenPos() + 100f) && pos.y < (Initializer.instance.TopScreenPos() - 75f))
                {
                    if (WindowScriptCore<EvolveWindow>.IsInstantiatedAndShown())
                    {
                        // The evolve window takes the monster as an ingredient only when it shows
                        // no other info. While tutorial step (324, 3) is shown, it also has to be
                        // the warlord.
                        if (!WindowScriptCore<EvolveWindow>.instance.someInfoShown && (!TutorialListener.TutorialShown(324, 3) || draggingMonster.Data.real_id == UserDataStorage.WarlordRealId))
                            WindowScriptCore<EvolveWindow>.instance.SetMonsterOrMaterial(draggingMonster.Data, EvolveWindow.TargetMonsterState.Ingredient, -1);
                    }
                    else if (WindowScriptCore<FuseWindow>.IsInstantiatedAndShown())
                        WindowScriptCore<FuseWindow>.instance.CheckForFuseMonster(draggingMonster.Data);
                    else if (WindowScriptCore<SellWindow>.IsInstantiatedAndShown())
                        WindowScriptCore<SellWindow>.instance.AddSellMonster(draggingMonster.Data);
                }
            }

            // Clears the drag state; dragging itself is cleared at the end of the method.
            _bakpackDrag = false;
            draggingMonster = null;
            MoveMonstersController.curArmyController.SetTilesOnDraggedMonsterHighlighted(null, null, false, new Common.TileDelegate(TileFilter));

            SoundManager.Play("int_monster_place");

            // Outside the field, every completed drop signals a modified army to the contract
            // handler.
            if (!FieldController.inField)
                ContractHandler.instance.GetSignal("armyModified");

            if (!_isFuseSellEvolveDrag)
            {
                if (UserDataStorage.Level <= 5f)
                {
                    if ((WindowScriptCore<BackPackWindow>.instance.currentState != BackPackWindow.State.NO_BUTTON_BESTIARY && WindowScriptCore<BackPackWindow>.instance.currentState != BackPackWindow.State.ARMY_VIEW) || !WindowScriptCore<BackPackWindow>.IsInstantiatedAndShown())
                    {
                        // Finds the x of the first ranged unit and of the first melee unit, with
                        // -1 meaning none was found. The trigger fires when the ranged unit is on
                        // a smaller x: ranged at x = 0 and melee at x = 2 fires it. With no melee
                        // unit row2 is -1, so it cannot fire.
                        var rangeA = MoveMonstersController.curArmyController.ArmyUnits.Find((ArmyMonster obj) => (int)obj.Data.range > 1);
                        int row1 = -1;
                        if (rangeA != null)
                            row1 = (int)rangeA.Coords.x;
                        var meleeA = MoveMonstersController.curArmyController.ArmyUnits.Find((ArmyMonster obj) => (int)obj.Data.range == 1);
                        int row2 = -1;
                        if (meleeA != null)
                            row2 = (int)meleeA.Coords.x;

                        if (row1 < row2) TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.RANGE_BEHIND_CLOSE_ON_FIRST_LEVEL);
                    }
                }
            }
            else
                WindowScriptCore<BackPackWindow>.instance.ShowCurFilter(true);
        }
        // Reached on every path after the early return, so a new drag can start.
        dragging = false;
    }

    /// <summary>
    /// Lifts draggingMonster. It records the cursor offset, replaces a backpack monster with a grid
    /// unit held at (-10, -10), and remembers the start position and tile. It then raises drawing
    /// depth and lowers z, highlights valid tiles and runs DragMonster once so the monster follows
    /// the cursor at once.
    /// </summary>
    private void PutMonsterUp()
    {
        if (FieldController.inField)
            FieldController.instance.DestroyAllBubbles();

        dragging = true;

        // For a monster at (100, 50) and the cursor at (110, 40) the offset is (-10, 10); adding
        // the lift gives (-10, 40).
        _mouseSuitDelta = draggingMonster.transform.position - Initializer.UI_camera.ScreenToWorldPoint(Input.mousePosition) + new Vector3(0f, Y_SUIT_SHIFT, 0f);

        // A backpack monster is replaced by a unit on the army grid, so the rest of the drag works
        // the same for both sources.
        if (draggingMonster.inBackpack())
        {
            _bakpackDrag = true;

            // In fuse, sell or evolve mode the data moves to (-10, -10). A temporary army unit is
            // created under the backpack window for the drag, with player ownership, reset buffs
            // and health, and a local z of -20.
            if (_isFuseSellEvolveDrag)
            {
                UserDataStorage.PlaceUnitToArmyFromBackpack(new Vector2(-10f, -10f), draggingMonster.Data, true, false);

                Vector3 vector = new Vector3(0f, 0f, -37f);

                ArmyMonster armyMonster = PrefabCreator.CreateFieldMonster(WindowScriptCore<BackPackWindow>.instance.transform,
                    vector, draggingMonster.Data, new Vector2(-10f, -10f), MonsterData.OwnerType.PLAYER, false) as ArmyMonster;

                armyMonster.Data.Owner = MonsterData.OwnerType.PLAYER;
                armyMonster.Data.ArmyPlace = new Vector2(-10f, -10f);
                armyMonster.Data.ResetBuffsAndHealth(true);

                armyMonster.setDepth(-10, 0f);
                armyMonster.name = "unit";
                armyMonster.SetRarityInfoEnabled(true);

                armyMonster.transform.localPosition = new Vector3(armyMonster.transform.localPosition.x, armyMonster.transform.localPosition.y, -20f);
                draggingMonster = armyMonster;

                WindowScriptCore<BackPackWindow>.instance.ShowCurFilter(true);
            }
            else
            {
                // Otherwise the monster itself is moved to (-10, -10), and the unit the controller
                // now holds there becomes the dragged monster.
                MoveMonstersController.PlaceMonster(new Vector2(-10f, -10f), draggingMonster, null, false, false, false, true, true, true);
                draggingMonster = MoveMonstersController.curArmyController.GetUnitOnCoords(new Vector2(-10f, -10f));
            }
        }

        // Recorded after any replacement above, so PlaceMonster snaps the unit that is actually
        // dragged back here.
        _startMonsterPosition = draggingMonster.transform.position;
        HOTween.Complete(draggingMonster.transform);
        draggingMonster.SetChosen(true);
        MoveMonstersController.curArmyController.SetTilesOnDraggedMonsterHighlighted(draggingMonster.Data,  MoveMonstersController.curArmyController.GetTile(draggingMonster.transform.position), true, new Common.TileDelegate(TileFilter));

        MoveMonstersController.SetCosenMonster(draggingMonster, true);

        // The image rises 10 and the health bar 3 in depth, and z drops by 10. PlaceMonster
        // reverses the two depth changes.
        draggingMonster.Image.depth += 10;
        (draggingMonster as FieldMonster).MonsterHealthBar.depthUp(3);
        draggingMonster.transform.localPosition = new Vector3(draggingMonster.transform.localPosition.x,
            draggingMonster.transform.localPosition.y, draggingMonster.transform.localPosition.z - 10f);

        // The source backpack tile's indicators are hidden while its monster is lifted.
        // PlaceMonster turns them back on for the tile the monster ends on.
        Tile tile1 = MoveMonstersController.GetTileUnderArmyMonster(draggingMonster as ArmyMonster);
        if (tile1 is BackpackTile)
        {
            (tile1 as BackpackTile).SetIndicatorsEnabled(false, false, -1, false, false, ModifierType.GOLD, 999f);
        }

        // Kept so PlaceMonster can refresh this tile's effects after the move.
        _prevTile = tile1;

        SoundManager.Play("int_monster_select");
        // Runs one update at once so the monster jumps to the cursor and highlights are set.
        DragMonster();
    }

    /// <summary>
    /// Highlight filter passed to SetTilesOnDraggedMonsterHighlighted. A tile passes when the
    /// caller's modificator holds, its unit may move and is not being unsummoned, and it is not the
    /// warlord's first place during a backpack drag. In the backpack view every empty tile passes
    /// regardless.
    /// </summary>
    private bool TileFilter(Tile tile, bool modificator)
    {
        ArmyMonster armyMonster = MoveMonstersController.curArmyController.GetUnitOnCoords(tile.Coords);
        bool isWarlordFirstPlace = _bakpackDrag && UserDataStorage.WarlordPlaces.Count > 0 && tile.Coords == (Vector2)UserDataStorage.WarlordPlaces[0];
        // Units with turns_before_unsummon above -1 are excluded, except on the field on the first
        // level.
        bool isUnsummoning = armyMonster != null && armyMonster.turns_before_unsummon > -1 && (!FieldController.inField || !(UserDataStorage.currentLevel.mapLevel == MapLevelDataObscured.FirstLevel));
        bool inBackpackView = MoveMonstersController.curArmyController is BackPackArmyController;
        bool isEmptyTile = armyMonster == null;
        bool canMove = CanMoveMonster(armyMonster);
        return modificator && !isWarlordFirstPlace && !isUnsummoning && canMove || inBackpackView && isEmptyTile;
    }

    /// <summary>
    /// A missing unit never blocks a swap; otherwise both units must be movable.
    /// </summary>
    private bool CanSwapMonsters(Monster firstMonster, Monster secondMonster)
    {
        if (firstMonster == null || secondMonster == null)
            return true;
        return CanMoveMonster(firstMonster) && CanMoveMonster(secondMonster);
    }

    /// <summary>
    /// A null monster counts as movable, which lets empty tiles pass. A unit is refused when it is
    /// a timed summon, the blocked monster on the first level in the field, the warlord during a
    /// backpack drag, or not owned by the player.
    /// </summary>
    private bool CanMoveMonster(Monster monster)
    {
        if (monster == null)
            return true;
        bool isTimedSummon = monster is FieldMonster && (monster as FieldMonster).turns_before_unsummon > -1;
        bool isFirstLevelBlocked = FieldController.inField && UserDataStorage.currentLevel.mapLevel == MapLevelDataObscured.FirstLevel && FirstLevelMoveBlock(monster.Data);
        bool isDraggedWarlord = _bakpackDrag && monster.Data.real_id == UserDataStorage.WarlordRealId;
        bool isNotOwned = monster.Data.Owner != MonsterData.OwnerType.PLAYER;
        return !isFirstLevelBlocked && !isTimedSummon && !isDraggedWarlord && !isNotOwned;
    }

    /// <summary>
    /// Used for holds on backpack monsters: the monster must be marked moving and must not be an
    /// EVO monster, and no fuse, sell or evolve window may be open.
    /// </summary>
    private bool CanMoveBackpackMonster(BackpackMonster mon)
    {
        return mon is ReserveMonster && (mon as ReserveMonster).Data.moving && (mon as ReserveMonster).Data.monster_class != MonsterData.Class.EVO && !_isFuseSellEvolveDrag;
    }

    /// <summary>
    /// Picks out by monster_id the single monster that CanMoveMonster locks on the first level.
    /// </summary>
    private bool FirstLevelMoveBlock(MonsterData m)
    {
        return m.monster_id == 999001;
    }

    /// <summary>
    /// Coordinates are available when a linear scan finds a tile in AvailableAndNoEnemyTiles with
    /// row equal to x and column equal to y. On the field on the first two levels, a
    /// CapturedMonsterItem on those coordinates makes them unavailable before the scan.
    /// </summary>
    private bool TileAvailableForSwap(Vector2 coords)
    {
        List<Tile> availableAndNoEnemyTiles = MoveMonstersController.curArmyController.AvailableAndNoEnemyTiles();
        if (FieldController.inField && (UserDataStorage.currentLevel.mapLevel == MapLevelDataObscured.FirstLevel || UserDataStorage.currentLevel.mapLevel == MapLevelDataObscured.SecondLevel) && FieldCreator.instance.FieldItems.Find((FieldItem x) => x.Coords == coords && x is CapturedMonsterItem) != null)
            return false;
        for (int index = 0; index < availableAndNoEnemyTiles.Count; ++index)
        {
            if (availableAndNoEnemyTiles[index].row == coords.x && availableAndNoEnemyTiles[index].column == coords.y)
                return true;
        }
        return false;
    }

}
