/*
 * Runs a single forward step of the battlefield and teleports between rows. TryMove checks
 * CanMove, charges energy, builds the next row and slides the field containers 99 units left. When
 * a back camp is active, it slides the army units right instead. Army and enemy moves run in
 * parallel, and the turn starts only after both report back. isMoving blocks re-entry during a
 * step, and ModulateMoveAction queues actions until the step ends. Teleport fades the screen,
 * re-centres every container on the army and sets completedRows to the target row.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class FieldMovementModule {
    /// <summary>
    /// Duration in seconds of each container tween in Move.
    /// </summary>
    public const float SHIFT_TIME = 0.21f;
    /// <summary>
    /// Duration in seconds of the tweens in CampUnshift.
    /// </summary>
    public const float CAMP_UNSHIFT_TIME = 0.28f;

    bool _isEnemyMoving;
    FieldController _field;

    /// <summary>
    /// Actions queued by ModulateMoveAction during a step; TryMove's completion callback invokes
    /// them once and then clears them.
    /// </summary>
    Common.VoidDelegate _onMovedDel;

    //public
    public bool isTeleporting {
        get;
        private set;
    }
    public bool isMoving {
        get;
        private set;
    }

    public void Init (FieldController field) {
        _field = field;
    }

    /// <summary>
    /// Refuses the step in multiplayer once 4 rows are completed, when an enemy is directly ahead
    /// of any unit, when there is no back unit, when a boss or multiplayer rule blocks, or on the
    /// row just before a declared teleport or end.
    /// </summary>
    public bool CanMove () {
        if (FieldController.isMultiplayer && 
            FieldController.instance.completedRows >= 4)
            return false;

        // Looks one row ahead (x + 1) of every army unit; single-tile enemies are compared by
        // Coords, larger ones by any tile they occupy.
        ArmyMonster tooCloseUnit = FieldArmyController.instance.ArmyUnits.Find ((ArmyMonster x) => {
            return _field.EnemyMonsters.Find((EnemyMonster y) => {
                return y.Data.size == 1? y.Coords == x.Coords + new Vector2(1f, 0f) : y.occupiedTiles.Contains(x.Coords + new Vector2(1f, 0f));
            }) != null;
        });
        if (tooCloseUnit != null)
            return false;

        ArmyMonster closestToBorderMonster = FieldArmyController.instance.GetBackUnit();

        //trimming movement if there are monsters near borders
        Vector2 closestToBorderCoords;
        // Without a back unit the step is refused.
        if (closestToBorderMonster != null) {
            closestToBorderCoords = closestToBorderMonster.Coords;
        }
        else
            return false;

        foreach (EnemyMonster monster in _field.EnemyMonsters) {
            if (monster is BossMonster) {
                BossMonster bossMonster = monster as BossMonster;
                // A boss blocks once the back unit reaches its rear edge: a size 3 boss at x = 10
                // gives 10 - (3 - 1) / 2 = 9, so a back unit at x 9 or more stops movement.
                if (closestToBorderCoords.x >= monster.Coords.x - (bossMonster.Data.size - 1f) / 2f) {
                    return false;
                }
            }
            if (FieldController.isMultiplayer) {
                // In multiplayer, an enemy exactly two rows behind completedRows also stops the
                // step.
                if (monster.Coords.x == FieldController.instance.completedRows - 2) {
                    return false;
                }
            }
        }

        if (FieldCreator.instance.teleportDeclared && 
            FieldController.instance.completedRows == FieldCreator.instance.teleportFrom - 1)
                return false;

        // The end-row block is skipped while the level is auto-completing.
        if (FieldCreator.instance.endDeclared && 
            FieldController.instance.completedRows == FieldCreator.instance.endRow - 1 && 
            !FieldController.AutoCompletingLevel)
                return false;

        return true;
    }

    /// <summary>
    /// An item is collected on a forward click only if it can be collected and an army unit stands
    /// on the tile one row behind it.
    /// </summary>
    static FieldController.CollectRewardDelegate collectForwardRewardDel = (FieldItem x)=>{ return x.CanCollect() && MoveMonstersController.curArmyController.GetUnitOnCoords(x.Coords-new Vector2(1f, 0f)) != null; };
    public void TryTeleport (int row, bool ShowBackDoor = false, int backRow = -1, bool collectReward = true, bool comeBackable = true) {
        // Teleport is not started directly; it is handed to _field.ModulateBossDead, which decides
        // when to run it.
        Common.VoidDelegate teleportDelegate = ()=>{Teleport(row, ShowBackDoor, backRow, collectReward, comeBackable);};
        _field.ModulateBossDead(teleportDelegate);
        
    }

    public void ModulateMoveAction (Common.VoidDelegate action) {
        // When idle, the action runs at once; during a step it is chained onto _onMovedDel and
        // runs when both sides have finished.
        if (!isMoving)
            action();
        else {
            if (_onMovedDel == null)
                _onMovedDel = action;
            else
                _onMovedDel += action;
        }
    }

    public void TryMove () {
        TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.FORWARD_BUTTON_CLICKED);
        // Forward rewards are collected before the guard below, so even a click that is ignored
        // still collects them.
        _field.CollectFieldRewards(collectForwardRewardDel);
        if (FieldController.JustWonLevel || isMoving || WindowScriptCore<SpeechWindow>.IsInstantiatedAndShown())
            return;

        // Common end of a step: flushes queued actions, returns to the battle phase, starts the
        // new turn and only then clears isMoving.
        Common.VoidDelegate onAllCompleted = ()=>{
            if (_onMovedDel != null) {
                _onMovedDel();
                _onMovedDel = null;
            }
            FieldController.IsBattlePhase = true;
            _field.AddHandler();
            _field.OnNewTurnStarted();
            isMoving = false;
        };

        // These two flags form a join: whichever of the army or enemy callbacks fires second runs
        // onAllCompleted, whatever the order.
        bool enemiesMoved = false;
        bool friendsMoved = false;

        Common.VoidDelegate moveEnemiesDelegate = ()=>{
            enemiesMoved = true;
            if (friendsMoved && enemiesMoved) {
                onAllCompleted();
            }
        };
        Common.VoidDelegate armyMoved = ()=>{
            friendsMoved = true;
            if (friendsMoved && enemiesMoved) {
                onAllCompleted();
            }
        };

        if (CanMove()) {
            FieldArmyController.instance.UnchooseAllUnits();
            FieldHighlightController.armyTilesHighlihgted = false;
            // On the declared teleport row, the step becomes a teleport: the declaration is
            // cleared first, and no energy is charged.
            if (FieldCreator.instance.teleportDeclared && FieldCreator.instance.teleportFrom == _field.completedRows) {
                FieldCreator.instance.teleportDeclared = false;
                TryTeleport(FieldCreator.instance.teleportWay, true, -1, true, true);
                return;
            }

            UserDataStorage.Energy -= FieldController.costPerMove;
            // A real level row is generated only while level rows remain and no end, teleport or
            // active teleport camp is pending; otherwise an empty row is created.
            if (FieldCreator.instance.RowCount < UserDataStorage.currentLevel.Rows.Count && !FieldCreator.instance.endDeclared && !FieldCreator.instance.teleportDeclared && FieldCreator.instance.GetActiveTeleportCamp() == null) {
                FieldCreator.instance.CreateNextRow();
            }
            else {
                FieldCreator.instance.CreateEmptytRow();
            }
            //remove npc
            for (int i = _field.npcMonsters.Count - 1; i > -1; i--) {
                if (_field.npcMonsters[i].removeCoord <= _field.completedRows && _field.npcMonsters[i].removeCoord != -10) {
                    FieldMonster npc = _field.npcMonsters[i];
                    _field.npcMonsters.Remove(npc);
                    if (npc != null && npc.gameObject != null)
                        Object.Destroy(npc.gameObject); 
                }
            }

            // With an active back camp, the field stays still, the army moves instead, and back
            // rewards are not collected.
            bool backCampIn = FieldCreator.instance.GetActiveCamp() != null;

            if (!backCampIn)
                FieldCreator.instance.CollectBackRewards();

            // Prepended so the move button icon is restored before queued actions and the new turn
            // run, unless swiping is paused.
            onAllCompleted = new Common.VoidDelegate(() => { 
                if (!_field.swipePaused)
                    BattlefieldWindow.setMoveButtonIcon(BattlefieldWindow.prevButtonEnable);
            }) + onAllCompleted;
            isMoving = true;

            // Fired by the tween that receives onTweened in Move; it updates row state, then runs
            // the camp check, which is handed armyMoved.
            Common.VoidDelegate onTweened = ()=>{
                _field._sky_fade.enabled =  FieldCreator.instance.endDeclared || FieldCreator.instance.teleportDeclared;
                _field.KillInvisibleUnits();

                if (_field.completedRows > TutorialListener.PLENTY_LEVEL_STEPS_NUM)
                {
                    TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.PLENTY_LEVEL_STEPS_DONE);
                }
                // completedRows is incremented only here, after the tween, so the tutorial check
                // above still sees the old count.
                _field.completedRows++;
                FieldController.CheckForEffects();
                FieldCreator.instance.DestroyInvisibleRevards();
                FieldCreator.instance.DestroyInvisibleRow();
                _field.recountColorTint();

                FieldArmyController.instance.OnArmyMovedInit();
                FieldCreator.UpdateTileEffects();

                // An indicator at completedRows + DIALOG_DISTANCE - 1 routes the camp check
                // through ShowDialog as its callback.
                if (FieldCreator.instance.dialogIndicators.ContainsKey(FieldController.instance.completedRows + Constants.DIALOG_DISTANCE - 1))
                {
                    int delDialogId;
                    FieldCreator.instance.dialogIndicators.TryGetValue(FieldController.instance.completedRows + Constants.DIALOG_DISTANCE - 1, out delDialogId);
                    FieldController.ShowDialog(delDialogId,  () => {
                        _field.CheckForCamp(CampUnshift, armyMoved);
                    });
                }
                else
                {
                    _field.CheckForCamp(CampUnshift, armyMoved);
                }
            };
            // Army coordinates and enemies are updated before the tweens start, and enemy movement
            // runs alongside the field shift.
            FieldArmyController.instance.ChangeArmyCoords();
            NewEnemyController.instance.InformForwardMove();
            Move(!backCampIn, onTweened);
            FieldController.instance.MoveEnemyMonsters(moveEnemiesDelegate);
        }
        else {
            // When the step is refused, the army counts as already moved, so only the enemies act
            // and their callback ends the turn.
            isMoving = true;
            friendsMoved = true;
            FieldController.instance.MoveEnemyMonsters(moveEnemiesDelegate);
        }
    }

    public void TryMoveEnemies () {
    }

    #region Working with rows
    /// <summary>
    /// teleportTween fades _field.fade with MyUtil.BounceTweenColor and passes it Teleport, which
    /// rebuilds the field, and onTeleported, which hides the fade and clears isTeleporting.
    /// </summary>
    void Teleport (int row, bool ShowBackDoor = false, int backRow = -1, bool colelctReward = true, bool comeBackable = true) {
        isTeleporting = true;
            
        Common.VoidDelegate onTeleported = delegate {
            _field.fade.enabled = false;
            isTeleporting = false;
            WindowScriptCore<BattlefieldWindow>.instance.SetProgressVisible(true);
        };

        Common.VoidDelegate Teleport = delegate {
            // Every container moves by minus the army units container offset, which brings that
            // container back to local origin and keeps the others aligned; e.g. army at x 297
            // moves everything by -297.
            Vector3 shiftFromArmy = -1f * FieldArmyController.instance.ArmyUnitsCont.transform.localPosition;
            shiftFromArmy.z = 0;
            _field._sky_1.transform.localPosition += shiftFromArmy;
            _field._sky_2.transform.localPosition += shiftFromArmy;
            if (_field._sky_fade.enabled) {
                _field._sky_fade.transform.localPosition += shiftFromArmy;
            }
            FieldArmyController.instance.ArmyTilesContainer.localPosition += shiftFromArmy;
            _field.TilesContainer.localPosition += shiftFromArmy;
            _field.MonsterAndObjects.localPosition += shiftFromArmy;
            _field.EffectContainer.localPosition += shiftFromArmy;
            FieldArmyController.instance.ArmyUnitsCont.localPosition += shiftFromArmy;

            // completedRows is set directly to the target row, not incremented.
            _field.completedRows = row;
            FieldController.CheckForEffectsOnTeleport();

            FieldCreator.instance.TeleportToRow(row, ShowBackDoor, backRow, backRow != -1 && comeBackable);
            _field.UpdateAuras(true);
            // Every unit with turns left before unsummon is set to 1 and sent an end-turn
            // broadcast.
            for (int i = FieldArmyController.instance.ArmyUnits.Count - 1; i > -1; i--) {
                if (FieldArmyController.instance.ArmyUnits[i].turns_before_unsummon > 0) {
                    FieldArmyController.instance.ArmyUnits[i].turns_before_unsummon = 1;
                    FieldArmyController.instance.ArmyUnits[i].BroadcastEndTurn();
                }
            }

            FieldController.InitBackground(FieldCreator.instance.currentDecor);
            SoundManager.ChangeTweenMusic(DecorDataHelper.getMusicByName(FieldCreator.instance.currentDecor));

            bool isDialogBegin = false;
            int dialogId = -1;
            // Scans rows completedRows to completedRows + DIALOG_DISTANCE inclusive; after the
            // first hit, || skips further TryGetValue calls, so the first found dialogId is kept.
            for (int i = 0; i <= Constants.DIALOG_DISTANCE; i++)
            {
                isDialogBegin = isDialogBegin || FieldCreator.instance.dialogIndicators.TryGetValue(FieldController.instance.completedRows + i, out dialogId);
            }
            if (isDialogBegin)
            {
                Common.VoidDelegate showDialog = delegate {
                    Common.VoidDelegate onDialogEnd = delegate {
                        WindowScriptCore<BattlefieldWindow>.instance.isButtonsBlocked = false;
                        TopPanel.bankBlocked = false;
                    };
                    
                    FieldController.ShowDialog(dialogId, onDialogEnd);
                };
                
                // The dialog opens after 0.3 s; battlefield buttons and the bank stay blocked
                // until it ends.
                Initializer.WaitForProcedure(0.3f, showDialog);
                WindowScriptCore<BattlefieldWindow>.instance.isButtonsBlocked = true;
                TopPanel.bankBlocked = true;
            }
            else {
                CheatButtonListener.EnableHUD(true);
                WindowManager.instance.SetCinemaFadeEnabled(false, 0.15f);
            }
            _field.recountColorTint();
        };

        Common.VoidDelegate teleportTween = delegate {
            _field.fade.enabled = true;
            MyUtil.BounceTweenColor(_field.fade, 0.5f, new Color(1, 1, 1, 0), new Color(1, 1, 1, 1), onTeleported, Teleport, false, EaseType.EaseInOutCubic, EaseType.EaseInOutCubic, 0.5f);
        };

        // If reward collection added any items, the teleport waits 1 s before starting.
        if (colelctReward && _field.AddAllFieldItemsToRewards() > 0)
            Initializer.WaitForProcedure(1f, teleportTween);
        else
            teleportTween();
    }

    void Move (bool backShift = true, Common.VoidDelegate onTweened = null) {
        // Every step shifts by 99 units along x.
        Vector3 shiftFromArmy = Vector3.left * 99f;

        //Complite all current tweens in field
        Holoville.HOTween.HOTween.Complete(_field._sky_1.transform);
        // Completing pending tweens first puts each container at its end position, so the new step
        // starts from settled offsets.
        Holoville.HOTween.HOTween.Complete(_field._sky_2.transform);
        Holoville.HOTween.HOTween.Complete(_field._sky_fade.transform);
        Holoville.HOTween.HOTween.Complete(FieldArmyController.instance.ArmyTilesContainer);
        Holoville.HOTween.HOTween.Complete(_field.TilesContainer);
        Holoville.HOTween.HOTween.Complete(_field.MonsterAndObjects);
        Holoville.HOTween.HOTween.Complete(_field.EffectContainer);
        Holoville.HOTween.HOTween.Complete(FieldArmyController.instance.ArmyUnitsCont);

        // RecountSky runs before the shift and again when the sky tween ends.
        RecountSky();
        FieldCreator.UpdateTileEffects();
        
        _field.InformEffectShift(shiftFromArmy);

        // In a normal step the field containers slide left while the army units stay put; with a
        // back camp only the army units container slides right, and that tween fires onTweened.
        if (backShift) {
            MyUtil.TweenShiftTransform(_field._sky_1.transform, SHIFT_TIME, shiftFromArmy, RecountSky);
            MyUtil.TweenShiftTransform(_field._sky_2.transform, SHIFT_TIME, shiftFromArmy);
            if (_field._sky_fade.enabled) {
                MyUtil.TweenShiftTransform(_field._sky_fade.transform, SHIFT_TIME, shiftFromArmy);
            }

            MyUtil.TweenShiftTransform(FieldArmyController.instance.ArmyTilesContainer, SHIFT_TIME, shiftFromArmy, onTweened);
            MyUtil.TweenShiftTransform(_field.TilesContainer, SHIFT_TIME, shiftFromArmy);
            MyUtil.TweenShiftTransform(_field.MonsterAndObjects, SHIFT_TIME, shiftFromArmy);
            MyUtil.TweenShiftTransform(_field.EffectContainer, SHIFT_TIME, shiftFromArmy);
        }
        else {
            MyUtil.TweenShiftTransform(FieldArmyController.instance.ArmyUnitsCont, SHIFT_TIME, -1f * shiftFromArmy, onTweened);
        }
    }

    /// <summary>
    /// Slides every container, army units included, by minus the army units container offset,
    /// bringing it back to local origin; the cleanup of invisible units and rows is prepended to
    /// onEnded.
    /// </summary>
    void CampUnshift(Common.VoidDelegate onEnded) {
        onEnded = new Common.VoidDelegate(()=>{
            _field.KillInvisibleUnits();
            FieldCreator.instance.DestroyInvisibleRow();
        }) + onEnded;

        Vector3 shiftFromArmy = -1f * FieldArmyController.instance.ArmyUnitsCont.transform.localPosition;
        shiftFromArmy.z = 0;

        RecountSky();
        MyUtil.TweenShiftTransform(_field._sky_1.transform, CAMP_UNSHIFT_TIME, shiftFromArmy, RecountSky);
        MyUtil.TweenShiftTransform(_field._sky_2.transform, CAMP_UNSHIFT_TIME, shiftFromArmy);
        if (_field._sky_fade.enabled) {
            MyUtil.TweenShiftTransform(_field._sky_fade.transform, CAMP_UNSHIFT_TIME, shiftFromArmy);
        }
        MyUtil.TweenShiftTransform(FieldArmyController.instance.ArmyTilesContainer, CAMP_UNSHIFT_TIME, shiftFromArmy, onEnded);
        MyUtil.TweenShiftTransform(_field.TilesContainer, CAMP_UNSHIFT_TIME, shiftFromArmy);
        MyUtil.TweenShiftTransform(_field.MonsterAndObjects, CAMP_UNSHIFT_TIME, shiftFromArmy);
        MyUtil.TweenShiftTransform(_field.EffectContainer, CAMP_UNSHIFT_TIME, shiftFromArmy);
        MyUtil.TweenShiftTransform(FieldArmyController.instance.ArmyUnitsCont, CAMP_UNSHIFT_TIME, shiftFromArmy);
    }

    /// <summary>
    /// The two sky sprites leapfrog: once one's world x is more than its own width left of the
    /// screen edge, it is placed right after the other, so the strip never runs out.
    /// </summary>
    void RecountSky () {
        if (_field._sky_1.transform.position.x < -_field._sky_1.transform.localScale.x + Initializer.instance.LeftScreenPos()) {
            _field._sky_1.transform.localPosition = new Vector3(_field._sky_2.transform.localPosition.x + _field._sky_2.transform.localScale.x, _field._sky_1.transform.localPosition.y, _field._sky_1.transform.localPosition.z);
        }
        if (_field._sky_2.transform.position.x < -_field._sky_2.transform.localScale.x + Initializer.instance.LeftScreenPos()) {
            _field._sky_2.transform.localPosition = new Vector3(_field._sky_1.transform.localPosition.x + _field._sky_1.transform.localScale.x, _field._sky_2.transform.localPosition.y, _field._sky_2.transform.localPosition.z);
        }
    }
    #endregion
    
    /// <summary>
    /// Unlike Move, which completes the tweens on these containers, this kills them.
    /// </summary>
    public void KillTweens () {
        Holoville.HOTween.HOTween.Kill(_field._sky_1.transform);
        Holoville.HOTween.HOTween.Kill(_field._sky_2.transform);
        Holoville.HOTween.HOTween.Kill(_field._sky_fade.transform);
        Holoville.HOTween.HOTween.Kill(_field.TilesContainer);
        Holoville.HOTween.HOTween.Kill(_field.MonsterAndObjects);
        Holoville.HOTween.HOTween.Kill(_field.EffectContainer);
        Holoville.HOTween.HOTween.Kill(FieldArmyController.instance.ArmyTilesContainer);
        Holoville.HOTween.HOTween.Kill(FieldArmyController.instance.ArmyUnitsCont);
    }

    /// <summary>
    /// Resets both step flags directly, without running the queued or completion callbacks.
    /// </summary>
    public void WipeParams () {
        isMoving = false;
        isTeleporting = false;
    }
}
