/*
 * Repeatedly moves this object in world space from a chosen monster's position to an end position,
 * using linear HOTween tweens and snapping back to the start after each leg. On enable, and only
 * while on the field, it waits briefly. InitCurMonster then picks the end position and the monster
 * to follow, recountStartPostion reads that monster's position as the start, and MoveIn begins the
 * tween. EndMoving re-reads the start before every leg, so the loop follows the monster if it
 * moves. OnDisable's stopRequired ends the loop after the current leg.
 */
using Holoville.HOTween;
using Holoville.HOTween.Core;
using System.Collections.Generic;

public class ElementMonsterMover : MonoBehaviourExt {
	
	public int MonsterID = -1;
	public UnityEngine.Vector2 ToPos;
	public bool UseToPos = false;
	public bool armyCoords = false;
    public bool checkAvailability = false;
	public List<UnityEngine.Vector2> alternateTiles = new List<UnityEngine.Vector2>();
	public float MoveTime = 2f;
	public UnityEngine.Vector3 MoveEndPosition;
	private UnityEngine.Vector3 StartPosition;
	public UnityEngine.Vector3 StartPositionShift;
    public UnityEngine.Vector3 EndPositionShift;
	public bool isMoving;

	public bool stopRequired;
	public bool onlyOneIteration = false;

	public bool fromSoulOnly;
	public int minTransformBack = -1;

	private UnityEngine.Transform curmon;

	void OnEnable() {
		if (!FieldController.inField) return;
		Common.VoidDelegate startMove = () => {
			InitCurMonster();
			recountStartPostion();
			stopRequired = false;		
			if (!isMoving) {
				transform.position = StartPosition + StartPositionShift;
				MoveIn();
			}
		};
		Initializer.WaitForProcedure(0.05f, startMove);
	}
	void InitCurMonster() {
		if (UseToPos) {
			// With armyCoords, completedRows is added to x; for example, ToPos (1,2) with 3
			// completed rows looks up tile (4,2).
			Tile tl = FieldCreator.instance.FieldTiles.Find(obj => obj.Coords == (ToPos + (armyCoords ? new UnityEngine.Vector2(FieldController.instance.completedRows, 0) : UnityEngine.Vector2.zero))); // get tile on ToPos because MoveEndPosition must be Vector3
			if (checkAvailability) {
				var j = 0;
				// While the tile holds an army unit or any enemy occupies it, the alternate tiles
				// are tried in order. If all are taken, the last alternate found is used. A
				// missing tile stops the search and leaves MoveEndPosition unchanged.
				while (tl != null && (FieldArmyController.instance.GetUnitOnTile(tl)!=null || FieldController.instance.EnemyMonsters.Find(x => x.occupiedTiles.Contains(tl.Coords))!=null) && j < alternateTiles.Count) {
					tl = FieldCreator.instance.FieldTiles.Find(obj => obj.Coords == (alternateTiles[j] + (armyCoords ? new UnityEngine.Vector2(FieldController.instance.completedRows, 0) : UnityEngine.Vector2.zero)));
					j++;
				}
			}
			if (tl != null) MoveEndPosition = tl.transform.position;
		}
		MoveEndPosition.z = transform.position.z;
		// Army units are matched by MonsterID, turns_before_unsummon of at least minTransformBack,
		// and the soul filter; separately, MonsterID -2 matches the unit whose real_id is the
		// warlord's. Enemy monsters are searched only when no army unit matches.
		var mm = MoveMonstersController.curArmyController.ArmyUnits.FindAll(obj => obj.Data.monster_id == MonsterID && (obj.turns_before_unsummon >= minTransformBack) && ((obj.IsFromSoul) || (!fromSoulOnly)) || MonsterID==-2 && obj.Data.real_id == UserDataStorage.WarlordRealId);
		var rm = new List<FieldMonster>();
		if (mm == null || mm.Count <= 0) {
			var emm = FieldController.instance.EnemyMonsters.FindAll(obj => obj.Data.monster_id == MonsterID && (obj.turns_before_unsummon >= minTransformBack) && ((obj.IsFromSoul) || (!fromSoulOnly)));
			foreach (var emo in emm) rm.Add(emo);
		} else foreach (var mo in mm) rm.Add(mo);
		if (!isMoving) {
			// set current mon
			if (rm!=null && rm.Count > 0) {
				// Keeps the match with the most turns_before_unsummon, and ties keep the first.
				// Starting one below minTransformBack lets a monster exactly at the minimum
				// qualify.
				var lastBackTime = minTransformBack-1;
				foreach (var mon in rm) {
					if (mon.turns_before_unsummon > lastBackTime) {
						if ((mon.IsFromSoul) || (!fromSoulOnly)) {
							curmon = mon.transform;
							lastBackTime = mon.turns_before_unsummon;
						}
					}
				}
			} else {
				// With no matching monster, a captured-monster item and then an NPC with the same
				// id serve as the start.
				var capt = FieldCreator.instance.FieldItems.Find(obj => (obj is CapturedMonsterItem) && ((obj as CapturedMonsterItem).captData.monster_id == MonsterID));
				if (capt != null) curmon = capt.transform;
				else {
					var npc = FieldCreator.instance.FieldItems.Find(obj => (obj is DraggableNPC) && ((obj as DraggableNPC)._data.monster_id == MonsterID));
					if (npc != null) curmon = npc.transform;
				}
			}
		}
	}
	void recountStartPostion() {
		if (curmon != null) StartPosition = curmon.position;
		else {
			InitCurMonster();
			if (curmon!=null) StartPosition = curmon.position;
			else StartPosition = MoveEndPosition;
		}
		StartPosition.z = transform.position.z;
	}

	void OnDisable() {
		stopRequired = true;
	}

    public void MoveIn() {
        isMoving = true;
        HOTween.To(transform, MoveTime, new TweenParms()                                    // uses HOTween and its TweenParms
            .Prop("position", MoveEndPosition + EndPositionShift)	
            .OnComplete(()=>{EndMoving();})
            .Ease(EaseType.Linear)); 
    }
	
	public void EndMoving() {
		if (onlyOneIteration) {
			isMoving = false;
			return;
		}
		// isMoving is cleared briefly so that InitCurMonster, reached only when curmon is gone,
		// may choose a new monster; the old value is restored afterwards.
		var isM = isMoving;
		isMoving = false;
		recountStartPostion();
		isMoving = isM;
		transform.position = StartPosition + StartPositionShift;
		if (stopRequired) { 
			isMoving = false;
		} else {
			MoveIn();
		}
	}
}
