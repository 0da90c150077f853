/*
 * Runs the enemy side of a grid battle: it decides whether an enemy unit strikes and which army
 * unit it hits, heals nearby enemies, picks a step toward an army unit, and on death awards
 * experience and at most one loot drop (plus a possible set drop). InitEnemiesInRange caches army
 * units within range in EnemiesInRange, which ArmyMonsterDead prunes and GetArmyUnitToHit draws
 * from. InitAppearEffect must run before ReleaseAppearEffect, because the effect type is stored
 * between them. While hasAppearEffect is set, the monster does not strike (when appearCount is
 * true) and is left out of other enemies' GetMonstersInRange. Death removes the monster from
 * FieldController.EnemyMonsters before base.Death runs.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;


public class EnemyMonster : FieldMonster
{
	/// <summary>
	/// Needed for the guaranteed-capture path in Death, together with the monster id being in
	/// FieldCreator.guarantMonsters.
	/// </summary>
	public bool isGuarented;
	
	/// <summary>
	/// When set, a wall still strikes in ShouldStrike, and Death sends the EnemyDied signal.
	/// </summary>
	public bool isTargeted;

	public bool isMovingMonster;

	/// <summary>
	/// Passed on to the capture item created in Death.
	/// </summary>
	public Vector2 initialCoords;

	/// <summary>
	/// used by look at nearest strike
	/// </summary>
	public ArmyMonster NearestArmyUnit;

	/// <summary>
	/// Set while an appear effect is pending; ReleaseAppearEffect clears it.
	/// </summary>
	public bool hasAppearEffect;

	public bool fieldEffectApearEffect;

	/// <summary>
	/// Written by InitAppearEffect and read back by ReleaseAppearEffect.
	/// </summary>
	private AppearEffect.Type effect;

	/// <summary>
	/// Filled by InitEnemiesInRange, shrunk by ArmyMonsterDead, and used as the random target pool
	/// in GetArmyUnitToHit.
	/// </summary>
	public List<ArmyMonster> EnemiesInRange = new List<ArmyMonster>();

	/// <summary>
	/// When false, Death creates no capture, event resource, energy, coin, gem or time-turner drop.
	/// </summary>
	public bool dropAvailable = true;

	public EnemyMonster ()
	{
	}

	public override void InitEnemiesInRange()
	{
		base.InitEnemiesInRange();
		// Uses the range field, so the cache only matches the current positions until it is
		// rebuilt.
		EnemiesInRange = GetEnemiesInRadius(range);
	}

	public List<ArmyMonster> GetEnemiesInRadius(int radius)
	{
		List<ArmyMonster> _enemies4range = new List<ArmyMonster>();
		
		// Keeps every army unit whose tile distance is within radius, inclusive; a radius of 1
		// keeps units at distance 0 or 1.
		_enemies4range = FieldArmyController.instance.ArmyUnits.FindAll( army_unit => FieldUtils.TilesBetweenMonsters(this, army_unit) <= radius );
		
		return _enemies4range;
	}

	/// <summary>
	/// The checks run in order and the first match wins. A pending appear effect blocks the strike,
	/// and any monster whose Data is not a wall strikes. A wall strikes if it has attack and an
	/// army unit within one tile, if it has attack or size over 1 and forceAttackCheck is set, or
	/// if it is targeted. Otherwise it strikes only when an army unit stands directly left (x - 1)
	/// of one of its tiles.
	/// </summary>
	public bool ShouldStrike(bool forceAttackCheck = false, bool appearCount = true)
	{
		if (hasAppearEffect && appearCount)
		{
			return false;
		}

		if(!Data.IsWall)
		{
			return true;
		}
		
		if (Data.attack > 0 && GetEnemiesInRadius(1).Count > 0)
		{
			return true;
		}
		
		if (Data.attack > 0 || Data.size > 1)
		{
			if (forceAttackCheck)
			{
				return true;
			}
		}
		
		if (isTargeted)
		{
			return true;
		}

		if(Data.size == 1)
		{
			return FieldArmyController.instance.GetUnitOnCoords(Coords - new Vector2(1,0)) != null;	
		}else
		{
			// Refreshes occupiedTiles so the left-neighbour test uses the current footprint.
			UpdateOccupiedTiles();
			foreach(var coords in occupiedTiles)
			{
				if (FieldArmyController.instance.GetUnitOnCoords(coords - new Vector2(1, 0)) != null) return true;
			}
			return false;
		}
	}

	protected override void ApplyDamage(int _damage, FieldMonster attackMonster, bool showAttackedEffect = true)
	{
		if(indestructible) return;

		base.ApplyDamage(_damage, attackMonster, showAttackedEffect);
	}

	/// <summary>
	/// Ties keep the earlier unit in ArmyUnits, because only a strictly smaller distance replaces
	/// it. Example: distances 3, 2, 2 give the second unit.
	/// </summary>
	public void InitNearestArmyUnit()
	{
		int closerTiles = 0;

		if(FieldArmyController.instance.ArmyUnits.Count == 0)
		{
			NearestArmyUnit = null;
			return;
		}
			
		ArmyMonster closer = FieldArmyController.instance.ArmyUnits[0];
		int closerDist = FieldUtils.TilesBetweenMonsters(this, closer);
		foreach(ArmyMonster army_unit in FieldArmyController.instance.ArmyUnits)
		{
			closerTiles = FieldUtils.TilesBetweenMonsters(this, army_unit);
			if(closerTiles < closerDist)
			{
				closer = army_unit;
				closerDist = closerTiles;
			}
		}

		NearestArmyUnit = closer;
	}

	/// <summary>
	/// In multiplayer the unit with the highest hit metric within range is chosen. Otherwise a roll
	/// against DifficultyController.HitTankChance hands the units in front to
	/// MonsterInRangeWithHpProcent. Failing that, a random unit is taken from those in front, or
	/// from EnemiesInRange when none are in front. The result is null when the tank roll fails and
	/// EnemiesInRange is empty.
	/// </summary>
	public virtual ArmyMonster GetArmyUnitToHit()
	{
		ArmyMonster unitToHit = null;
		if (FieldController.isMultiplayer)
		{
			unitToHit = GetHitTargetInPvP();
		}else
		{
			ArrayList ourUnitsInRange = new ArrayList(GetEnemiesInFrontOf());

			bool chance_tank = Common.IsChance(DifficultyController.HitTankChance, false);
			if (chance_tank)
			{
				unitToHit = MonsterInRangeWithHpProcent(null, MonsterData.OwnerType.PLAYER, false, ourUnitsInRange) as ArmyMonster;
			}
			else if (EnemiesInRange != null && EnemiesInRange.Count > 0)
			{
				List<ArmyMonster> EnemyInRange = (ourUnitsInRange.Count > 0) ? MyUtil.ToList<ArmyMonster>(ourUnitsInRange) : EnemiesInRange;
				// Random.Range with int bounds excludes the upper bound, so the index is always
				// valid for the non-empty list.
				int rnd_numb = UnityEngine.Random.Range(0, EnemyInRange.Count);
				unitToHit = EnemyInRange[rnd_numb];
			}
		}

		return unitToHit;
	}
	
	/// <summary>
	/// A null or empty list means all current army units are candidates.
	/// </summary>
	protected ArmyMonster GetHitTargetInPvP(List<ArmyMonster> defaultMonsters = null)
	{
		ArmyMonster result = null;
		List<ArmyMonster> candidates = new List<ArmyMonster>();
		if(defaultMonsters == null || defaultMonsters.Count == 0)
		{
			candidates.AddRange(FieldArmyController.instance.ArmyUnits);
		}else
		{
			candidates.AddRange(defaultMonsters);
		}

		candidates = candidates.FindAll(
			mon =>
		{
			int tiles = FieldUtils.TilesBetweenMonsters(this, mon);
			bool distanceIsNormal = tiles <= range;
			bool visableConditionsOk = true;
			return distanceIsNormal && visableConditionsOk;
		});
		// The comparator compares y to x, giving a descending order. Example: metrics 2.0 and 5.0
		// put the 5.0 unit first, and it is returned.
		candidates.Sort((ArmyMonster x,
		                 ArmyMonster y) => {
			
			float XArmyUnitMetric = x.GetShouldHitMetric();
			float YArmyUnitMetric = y.GetShouldHitMetric();
			int compareResult = YArmyUnitMetric.CompareTo(XArmyUnitMetric);
			return compareResult;
		});
		
		if(candidates.Count > 0)
		{
			result = candidates[0];
		}

		return result;
	}
	
	/// <summary>
	/// Lists army units on the same row, 1 to range tiles to the left. Example: Coords (5,2) and
	/// range 2 check (4,2) and (3,2). A unit matches only if its Coords equals one of those tiles
	/// exactly.
	/// </summary>
	private List<ArmyMonster> GetEnemiesInFrontOf()
	{
		List<ArmyMonster> monsters = new List<ArmyMonster>();
		List<Vector2> tilesFromUs = new List<Vector2>();
		for(int ti = 1; ti <= range; ++ti)
		{
			tilesFromUs.Add(new Vector2(Coords.x - ti, this.Coords.y));
		}
		foreach(ArmyMonster unit in FieldArmyController.instance.ArmyUnits)
		{
			if (tilesFromUs.Contains(unit.Coords))
			{
				monsters.Add(unit);
			}
		}
		return monsters;
	}

	/// <summary>
	/// The parameter hides the range field. Returns other enemy monsters within that distance,
	/// leaving out this monster, destroyed ones and those with a pending appear effect.
	/// </summary>
	public sealed override ArrayList GetMonstersInRange(int range)
	{
		ArrayList monstersList = new ArrayList();

		foreach(EnemyMonster monster in FieldController.instance.EnemyMonsters)
		{
			int distance = FieldUtils.TilesBetweenMonsters(this, monster);
			
			bool monster_data_is_null = (monster == null || monster.gameObject == null);
			
			if(distance <= range && monster != this && !monster_data_is_null && !monster.hasAppearEffect)
				monstersList.Add(monster);
		}
		return monstersList;
	}

	public override void HealOnAttackTurn_New(bool fireStriked, bool onlyHealThisTurn = false)
	{
		List<SkillData.ModifierType> _modifierTypes = new List<SkillData.ModifierType>(SkillData.All_Modifiers);
		List<SkillData.SkillType> _noimmunes = new List<SkillData.SkillType>();
		// The base heal amount comes from this monster's own data, using every modifier type and
		// no immunities.
		int bonus = (int)Data.GetActiveBonus(1, SkillData.SkillType.HEALING, SkillData.TriggerType.ATTACK, 
		                                _modifierTypes, _noimmunes, 
		                                checkChance:false);
		
		// The candidates are enemies in range plus this monster itself.
		List<FieldMonster> _healTargets = MyUtil.ToList<FieldMonster>(GetMonstersInRange(range));
		_healTargets.Add(this);
		
		// The loop walks backward so Remove does not shift entries that are still to be visited.
		for(int i = _healTargets.Count - 1; i > -1; i--)
		{
			FieldMonster _mon = _healTargets[i];

			List<SkillData.SkillType> imm = _mon.Data.Immunities();
			List<SkillData.ModifierType> mdt = _mon.GetFriendModifiers(Data.Owner);
			// A target is kept only if the heal still gives a positive bonus after its own
			// immunities and its friend modifiers for this owner.
			bool isPossible = Data.GetActiveBonus(1, SkillData.SkillType.HEALING, SkillData.TriggerType.ATTACK, mdt, imm, checkChance:false) > 0f;

			
			if(!isPossible)
			{
				_healTargets.Remove(_mon);		
			}
		}
		
		if(_healTargets.Count > 0 && bonus > 0)
		{
			HealBunch(_healTargets, bonus, fireStriked);
		}else if(fireStriked)
		{
			fireEventStriked(false);
		}
	}

	public override void Start()
	{
		base.Start();

		// On field, ready to fight, we must set max health.
		// But not for the active boss of a guild boss raid.
		bool setFullHealth = true;
		bool isBoss = (this as BossMonster != null);
		if(isBoss)
		{
			bool isGuildBossRaid = UserDataStorage.InGuildRaidBossLevel;
			bool isActiveBossHere = false;
			var bossRaid = JalviRo.AllGuildInfo.GetActiveBossRaid(false);
			if(bossRaid != null && bossRaid.bossMonster != null)
			{
				// The active raid boss is matched by monster_id only.
				isActiveBossHere = bossRaid.bossMonster.monster_id == Data.monster_id;
			}
			setFullHealth = !(isGuildBossRaid && isActiveBossHere);
		}

		if(setFullHealth)
		{
			RestoreHealth();	
		}
	}

	public override void Death(FieldMonster killer = null, bool on_summon_ended = false)
	{
		// Re-entry guard: a second Death call on a monster already marked dead returns here.
		if (isDead) {
			return;
		}
		
		// isDead stays true while TransformBack runs, so a Death call reached from inside it
		// returns at once. It is cleared afterward, so base.Death at the end sees the flag as it
		// was.
		isDead = true;
		
		TransformBack();

		isDead = false;

		// No experience is given in free guild matches, for summons ending, or while
		// turns_before_unsummon is zero or more.
		var grantsExp = !JalviRo.AllGuildInfo.InFreeGuildMatch() && 
			!on_summon_ended && turns_before_unsummon < 0;
		
		if (grantsExp) 
		{
			int exp =  Data.kill_exp;
			
			if(!FieldController.isMultiplayer)
			{
				float difModifier = MapLevelDataObscured.getExpForKillByHard(UserDataStorage.currentLevel.mapLevel.currentHard);
				// Example: kill_exp 100 with a difficulty modifier of 1.5 gives 150 before the
				// killer's BUFF_XP bonus is added.
				exp = (int) (((float) exp) * difModifier);
			}

			if(killer != null)
			{
				int bonusXP = (int)killer.Data.GetActiveBonus(exp, SkillData.SkillType.BUFF_XP, checkChance: false, _immune: Data.Immunities(), _modifiers: killer.Data.Modifiers);
				exp = exp + bonusXP;
			}

			float expF = exp;

			if (!FieldController.isMultiplayer) {
				// Single player replaces the value with exp times the level coefficient plus exp
				// times the PvE rating modifier. With 165 exp, a coefficient of 1 and a modifier
				// of 0.2, that gives 198.
				expF = exp * UserDataStorage.currentLevel.monster_exp_coef + exp * UserDataStorage.GetPvE_RatingModifier();
			}

			FieldArmyController.instance.ApplyExpForEnemyKill((int) expF);
		}

		// A hypnotised enemy is un-hypnotised, and the army unit sharing its Data dies in its
		// place. The return skips drops, the removal from EnemyMonsters and base.Death for this
		// object.
		if (turns_before_hypno_end > 0)
		{
			Unhypnose();
			FieldArmyController.instance.ArmyUnits.Find((ArmyMonster x) => x.Data == this.Data).Death(killer, on_summon_ended);
			return;
		}
		
		int needCaptured = FieldCreator.instance.FieldItems.FindAll(f_item => f_item is CapturedMonsterItem).Count;
		bool hasActualSets = false;
		var mySets = SetsDataHelper.GetSetsRequireMonster(Data.monster_id);
		List<SetData> allKnownActual = mySets.FindAll(
			x =>	!UserDataStorage.SetKnown(x.id) && 
				!CollectInfoWindow.HasSet(x.id) &&
				FieldCreator.instance.FieldItems.Find(y => y is DroppedSet && ((DroppedSet)y).collectedSet.id == x.id) == null
		);
		// Sorting by ascending id, then keeping only sets that no set names as nextSet, makes
		// droppedSetId the lowest-id set that starts a chain.
		allKnownActual.Sort((x, y) => x.id - y.id);
		allKnownActual = allKnownActual.FindAll(x => SetsDataHelper.AllSetsList.Find(y => y.nextSet == x.id) == null);
		int droppedSetId = allKnownActual.Count > 0 && !FieldController.isMultiplayer ? allKnownActual[0].id : -1;
		float capture_chance = Data.catch_chance;
		float energyRewardChance = 0;
		
		// Event monsters cannot be captured; they roll for the holiday resource instead.
		if(!HolidayDataHelper.IsEventMonster(Data.monster_id))
		{
			if (UserDataStorage.currentLevel.catch_chance_monster_coef.ContainsKey(Data.monster_id))
			{
				// A per-monster level coefficient takes priority over the replay and first-clear
				// coefficients.
				capture_chance *= UserDataStorage.currentLevel.catch_chance_monster_coef[Data.monster_id];
			}else if (UserDataStorage.LevelCompleted(UserDataStorage.currentLevel.mapLevel))
			{
				capture_chance *= UserDataStorage.currentLevel.replay_catch_coef; 
			}
			else
			{
				capture_chance *= UserDataStorage.currentLevel.catch_coef;
			}
			
			if (!FieldCreator.canCatchMonsters.Contains(Data.monster_id) && UserDataStorage.currentLevel.mapLevel.sector_type != "EventSector")
			{
				capture_chance *= Constants.can_capture_reduce_chance;
			}

			capture_chance *= UserDataStorage.TimeBoosterBonuses.DropChanceBonus;
			
			// The chance is capped at 1 after all the multipliers.
			if (capture_chance > 1)
			{
				capture_chance = 1;
			}
		}else
		{
			capture_chance = 0;
			energyRewardChance = HolidayDataHelper.resourceDropChance;
		}


		// A guaranteed capture needs a first clear of the level or an only-first-location level.
		// The monster must also be listed in guarantMonsters, flagged isGuarented, and not yet
		// captured in this battle.
		bool isGuarantedCapture = !UserDataStorage.LevelCompleted(UserDataStorage.currentLevel.mapLevel) || 
			UserDataStorage.currentLevel.isOnlyFirstLocation;
		isGuarantedCapture &= FieldCreator.guarantMonsters.Contains(Data.monster_id) && isGuarented && !FieldController.instance.capturedMonsters.Contains(Data.monster_id);
		
		int capturedItemsCount = needCaptured + CaptureInfoWindow.getCapturedMonstersCount();
		
		int guaranteedMonsterCount = FieldCreator.guarantMonsters.Count;

		int randVal = Common.GetRandomInt();

		// The capture and event-resource rolls are checked against the same random value, not
		// separate draws.
		bool captureChance = Common.IsChance(capture_chance, randomVal: randVal);

		bool energyChance = Common.IsChance(energyRewardChance, randomVal: randVal) && energyRewardChance != 0 && !FieldController.isMultiplayer && !on_summon_ended && turns_before_unsummon < 0 && dropAvailable;

		// The guaranteed or easy path skips the chance roll and the total-under-5 check. It still
		// needs fewer than 4 capture items on the field, fewer than 5 captured in total, single
		// player outside PvE, not a wall, not a summon, not an event monster, and dropAvailable
		// set.
		bool
		needTryCapture = ((!hasActualSets || !UserDataStorage.currentLevel.recipe_allowed) &&
		                  needCaptured < 4 
		                  && ((captureChance && capture_chance != 0 && (guaranteedMonsterCount + capturedItemsCount) < 5) || (Data.isEasyCapturable || isGuarantedCapture)) 
		                  &&
		                  (!on_summon_ended && turns_before_unsummon < 0 && !FieldController.isMultiplayer && !FieldController.isPvE &&
		                  capturedItemsCount < 5
		                  && !Data.IsWall && dropAvailable) && !HolidayDataHelper.IsEventMonster(Data.monster_id));

		if (needTryCapture)
		{
			if (Data.isEasyCapturable || isGuarantedCapture)
			{
				// The guarantee is used up once a capture is due.
				FieldCreator.guarantMonsters.Remove(Data.monster_id);
			}
		}

		float energyDropChance = FieldUtils.GetEnergyRewardChance();
		bool needEnergyDrop = Common.IsChance(energyDropChance, false) && !on_summon_ended && turns_before_unsummon < 0 && !FieldController.isMultiplayer && !FieldController.isPvE && !(this is BossMonster) && dropAvailable;

		bool coinChance = Common.IsChance(Constants.GOLD_REWARD_CHANCE) && !on_summon_ended && turns_before_unsummon < 0 && !FieldController.isMultiplayer && !FieldController.isPvE && dropAvailable;

		bool gemChance = Common.IsChance(Constants.GEM_REWARD_CHANCE) && !on_summon_ended && turns_before_unsummon < 0 && !FieldController.isMultiplayer && !FieldController.isPvE && dropAvailable;
		bool needTryGemDrop = gemChance &&  UserDataStorage.LevelCompleted(MapLevelDataObscured.FirstLevel) && !UserDataStorage.LevelCompleted(UserDataStorage.currentLevel.mapLevel);

		bool timeTurnerDropChance = Common.IsChance(Constants.timeturner_drop_chance) && !on_summon_ended && turns_before_unsummon < 0 && !FieldController.isMultiplayer && !FieldController.isPvE && dropAvailable;
		bool needTimeTurnerDrop = timeTurnerDropChance && !FieldController.AutoCompletingLevel && UserDataStorage.LevelCompleted(MapLevelDataObscured.automode_items_drop_unlock_level);

		Vector3 deathEffectShift = new Vector3(0, -20, 0);
		// The death effect is shown here only for moving or EVO monsters; when a capture follows,
		// the flag argument differs.
		if (Data.moving || Data.monster_class == MonsterData.Class.EVO)
		{
			ShowEffect(SkillEffect.EffectType.DEATH, 0.0f, string.Empty, false, !needTryCapture, deathEffectShift, false);
		}

		// True while dropped sets on the field, sets in the collect window and known sets that are
		// not actual stay below max_uncollected_set_num.
		bool maxUncollected = 
			FieldCreator.instance.FieldItems.FindAll(y => y is DroppedSet).Count + CollectInfoWindow.sets.Count + UserDataStorage.KnownSets.FindAll(x => !UserDataStorage.IsSetActual (x.id)).Count < 
			Constants.max_uncollected_set_num;

		// This else-if chain gives at most one of capture, event resource, energy, coin, gem, time
		// turner or rune. The set drop below is decided on its own.
		if (needTryCapture)
		{
			if (isGuarantedCapture)
			{
				Data.isEasyCapturable = true;
			}

			// The monster id is added only once, so a later death of the same kind cannot be a
			// guaranteed capture again.
			if (!FieldController.instance.capturedMonsters.Contains(Data.monster_id))
			{
				FieldController.instance.capturedMonsters.Add(Data.monster_id);
			}

			ShowEffect(SkillEffect.EffectType.CAPTURE, 0.0f, string.Empty, true, true);

			MonsterData monsterData = MonsterDataHelper.GetMonsterDataById(Data.monster_id);
			// tryGetInbornModificator runs first; the rainbow or elite roll below only applies
			// when the monster still has no inborn modifier.
			monsterData.tryGetInbornModificator(Data);
			// Where the battle shows the elite and rainbow chance (a story level, not an evo location, once PvP is
			// open), a monster without a bonus may come out rainbow, else elite.
			LevelData level = UserDataStorage.currentLevel;
			if (!monsterData.HasInbornModifier && level.mapLevel.sector_type == "Sector" && !level.isEvoLocation && UserDataStorage.LevelCompleted(MapLevelDataObscured.PvPUnlockLevel))
			{
				if (Common.IsChance(level.curRainbowChance))
					monsterData.inbornModificator = new InbornModifierObscured { modifier = monsterData.maxInbornModifier, modifierType = ModifierType.RAINBOW, monster = monsterData };
				else if (Common.IsChance(level.curEliteChance))
					monsterData.inbornModificator = monsterData.CreateFullMegaEvolveInbornModifier(false, true, false);
			}
			monsterData.isEasyCapturable = Data.isEasyCapturable;
			monsterData.isCaptureCollectingAllowed = Data.isCaptureCollectingAllowed;
			monsterData.isCaptureDraggingAllowed = Data.isCaptureDraggingAllowed;

			Vector3 pos = new Vector3(transform.localPosition.x, transform.localPosition.y - 30, -0.5f);
			CapturedMonsterItem.CreateCaptureItem(transform.parent, pos, monsterData, Coords - centerShift, initialCoords);

			SoundManager.Play("fight_drop_ball", loop: false, distance: 1000);
		}else if(energyChance)
		{
			// The amount is the monster's grade times the holiday multiplier, rounded to a whole
			// number.
			int resPrice = Mathf.RoundToInt((int)Data.grade * HolidayDataHelper.resourceAmmountMultiplier);
			LevelReward eventResReward = new LevelReward(LevelReward.RewardType.holiday_resource, resPrice);
			RewardItem.CreateFieldRewardItem(FieldController.instance.EffectContainer, transform.position, Coords - centerShift, eventResReward);
			
			SoundManager.Play("fight_fly_chest", loop:false, distance: 1000);

			// The time is stored only when the counter is still 0, so it marks the first holiday
			// drop before counting starts.
			if(UserDataStorage.holidayReduction == 0)
			{
				UserDataStorage.lastHolidayReducionTime = UserDataStorage.serverNowTime; 
			}
			
			UserDataStorage.holidayReduction++;
		}else if(needEnergyDrop)
		{
			LevelReward eventResReward = new LevelReward(LevelReward.RewardType.ENERGY, 1);
			RewardItem.CreateFieldRewardItem(FieldController.instance.EffectContainer, transform.position, Coords - centerShift, eventResReward);
			
			SoundManager.Play("fight_fly_chest", loop:false, distance: 1000);
		}
		else if(coinChance)
		{
			// Example: rarity 3, GOLD_REWARD_MULT 2 and both levelGold bonuses at 1 give 3 * 2 *
			// (1 + 1 - 1) = 6. A zero or negative result is raised to 1.
			int coinPrice = (int) ((int)Data.rarity * Constants.GOLD_REWARD_MULT * (UserDataStorage.TimeBoosterBonuses.levelGold + UserDataStorage.boosterBonuses.levelGold - 1));
			coinPrice = Math.Max(coinPrice, 1);
			LevelReward eventCoinReward = new LevelReward(LevelReward.RewardType.COIN, coinPrice);

			RewardItem.CreateFieldRewardItem(FieldController.instance.EffectContainer, transform.position, Coords - centerShift, eventCoinReward);
			
			SoundManager.Play("fight_fly_chest", loop:false, distance: 1000);
		}
		else if(needTryGemDrop)
		{
			LevelReward eventGemReward = new LevelReward(LevelReward.RewardType.GEMS, 1);
			RewardItem.CreateFieldRewardItem(FieldController.instance.EffectContainer, transform.position, Coords - centerShift, eventGemReward);
			
			SoundManager.Play("fight_fly_chest", loop:false, distance: 1000);
		}
		else if(needTimeTurnerDrop)
		{
			LevelReward eventTimeTurnerDrop = new LevelReward(1, "item_capture_1", false);
			RewardItem.CreateFieldRewardItem(FieldController.instance.EffectContainer, transform.position, Coords - centerShift, eventTimeTurnerDrop);
			
			SoundManager.Play("fight_fly_chest", loop:false, distance: 1000);
		}else if(!FieldController.isMultiplayer && !Data.IsWall) //Runes
		{
			RuneData rune = RunesDataHelper.TryGetRune();
			// A rune is placed only if no rune already sits on this monster's coordinates.
			bool checkRuneExists = FieldCreator.instance.Runes.Find(obj=>obj.Coords == this.Coords) == null;
			if(rune != null && checkRuneExists)
			{
				Rune.CreateRune(FieldController.instance.EffectContainer, transform.position, Coords - centerShift, rune);
			}
		}
		
		
		int setsCount = FieldCreator.instance.FieldItems.FindAll(f_item => f_item is DroppedSet).Count + CollectInfoWindow.sets.Count;
		
		// A set drops only when a candidate exists, the unlock level is complete, fewer than
		// max_sets_per_level sets are on the field or in the window, and the uncollected limit is
		// not reached.
		if (droppedSetId != -1 && UserDataStorage.LevelCompleted(MapLevelDataObscured.SetsDropUnlockLevel) && setsCount < Constants.max_sets_per_level && maxUncollected)
		{
			SetData setDropped = SetsDataHelper.GetSetById(droppedSetId);
			Vector3 posSet = new Vector3(transform.position.x + 15, transform.position.y - 30, -0.5f);
			DroppedSet.CreateDroppedSet(FieldController.instance.EffectContainer, posSet, Coords - centerShift, setDropped);
		}

		if (GameSettings.USE_SERVER && FieldController.isMultiplayer) {
			JalviRo.AddOpponentCasualty();
		}

		// Removed before base.Death, so the remaining enemy logic no longer sees this monster.
		FieldController.instance.EnemyMonsters.Remove(this);
		
		if(isTargeted)
		{
			MonsterActionListener.GetEthernalSignal(MonsterActionListener.EthernalSignals.EnemyDied);
		}

		if (!UserDataStorage.KnownMonstersIDs.Contains(Data.monster_id))
		{
			UserDataStorage.AddMonsterRecipe(Data.monster_id);
		}

		base.Death(killer, on_summon_ended);
	}

	/// <summary>
	/// Keeps EnemiesInRange free of dead units so GetArmyUnitToHit cannot pick one.
	/// </summary>
	public void ArmyMonsterDead(ArmyMonster deadMonster)
	{
		bool deadMonsterExists = deadMonster != null;
		if (deadMonsterExists && EnemiesInRange != null && EnemiesInRange.Contains(deadMonster))
		{
			EnemiesInRange.Remove(deadMonster);
			deadMonster = null;
		}
	}

	public virtual bool ShiftTileExists(Vector2 newCoords)
	{
		return FieldCreator.instance.FieldTiles.Find(t => t.Coords == newCoords) != null;
	}

	/// <summary>
	/// The offset steps one tile toward armyUnit by sign, then tries the two side alternatives.
	/// Example: self at (5,3) and the unit at (2,3) give sign (-1,0), so (-1,0), (-1,1) and (-1,-1)
	/// are tried in that order. A diagonal sign (-1,1) tries (-1,1), (0,1) and (-1,0). Returns the
	/// first free offset minus centerShift, or zero when none is free.
	/// </summary>
	public virtual Vector2 ShiftCoords(ArmyMonster armyUnit, List<Vector2> occupied_tiles, List<Vector2> emptyPlaces)
	{
		List<Vector2> _newEnemyCoords = new List<Vector2>();
		
		Vector2 diffCoords = Vector3.zero;
		if(armyUnit != null)
		{
			diffCoords = armyUnit.Coords - Coords;
		}

		int signX = Math.Sign((int)diffCoords.x);
		int signY = Math.Sign((int)diffCoords.y);
		
		Vector2 tileCenter = new Vector2(signX, signY);
		_newEnemyCoords.Add(tileCenter);
		
		if(signX == 0)
		{
			_newEnemyCoords.Add(new Vector2(signX + 1, signY));
			_newEnemyCoords.Add(new Vector2(signX - 1, signY));
		}
		else if(signY == 0)
		{
			_newEnemyCoords.Add(new Vector2(signX, signY + 1));
			_newEnemyCoords.Add(new Vector2(signX, signY - 1));
		}
		else
		{
			_newEnemyCoords.Add(new Vector2(0, signY));
			_newEnemyCoords.Add(new Vector2(signX, 0));
		}
		
		// Each component of centerShift is mirrored by the step direction before it is applied to
		// a single-tile monster.
		Vector2 cShiftForUnit = new Vector2(signX > 0 ? -centerShift.x : centerShift.x, signY > 0 ? centerShift.y : -centerShift.y);

		for (int i = 0; i < _newEnemyCoords.Count; i++)
		{

			if(Data.size == 1)
			{
				Vector2 tileNewCoord = Coords + _newEnemyCoords[i] - cShiftForUnit;
				// By precedence, a tile counts as occupied when it is taken and not listed in
				// emptyPlaces, or when it is in occupied_tiles.
				bool tileOccupied = FieldUtils.TileIsOccupied(tileNewCoord) && !emptyPlaces.Contains(tileNewCoord) || occupied_tiles.Contains(tileNewCoord);
				bool tileHasChest = FieldUtils.HasChestOnTile(tileNewCoord);
				bool tileExists = ShiftTileExists(tileNewCoord);
				bool lockedTile = FieldCreator.instance.LockedCoords.Contains(tileNewCoord);

				if (!tileOccupied && !tileHasChest && tileExists && !lockedTile)
				{
					return _newEnemyCoords[i] - centerShift;
				}
			}
			else
			{
				bool allEmpty = true;
				foreach(var coords in occupiedTiles)
				{
					Vector2 tileNewCoord = coords + _newEnemyCoords[i];
					bool tileOccupied = FieldUtils.TileIsOccupied(tileNewCoord) || occupied_tiles.Contains(tileNewCoord);
					bool tileHasChest = FieldUtils.HasChestOnTile(tileNewCoord);
					bool tileExists = ShiftTileExists(tileNewCoord);
					bool lockedTile = FieldCreator.instance.LockedCoords.Contains(tileNewCoord);
					
					// A target tile already covered by this monster counts as free, so a
					// multi-tile monster does not block itself.
					bool thisTileEmpty = (!tileOccupied && !tileHasChest && tileExists && !lockedTile) || occupiedTiles.Contains(tileNewCoord);
					allEmpty = allEmpty && thisTileEmpty;
				}
				
				if(allEmpty)
				{
					return _newEnemyCoords[i] - centerShift;
				}
			}
		}
		
		return Vector2.zero;
	}

	public void InitAppearEffect(string appear_type)
	{
		this.effect = AppearEffect.GetTypeByString(appear_type);

		AppearEffect.PrepareAppearEffect(this, this.effect);
	}

	/// <summary>
	/// Clearing hasAppearEffect lets the monster strike and count as an ally in range again. The
	/// tiles it covers then refresh their effects.
	/// </summary>
	public void ReleaseAppearEffect(Common.VoidDelegate onComplete = null)
	{
		AppearEffect.AnimateAppearEffect(this, this.effect, onComplete);
		this.hasAppearEffect = false;
		this.fieldEffectApearEffect = false;

		if(Data.size == 1)
		{
			Tile appearTile = FieldCreator.instance.FieldTiles.Find(x => x.Coords == this.Coords);
			if(appearTile != null)
			{
				appearTile.UpdateEffects();
			}
		}
		else
		{
			UpdateOccupiedTiles();
			
			foreach(Vector2 tile in occupiedTiles)
			{
				Vector2 tileCopy = tile;
				Tile myTile = FieldCreator.instance.FieldTiles.Find(x => x.Coords == tileCopy);
				if(myTile != null)
				{
					myTile.UpdateEffects();
				}
			}
		}
	}
	
	protected override void OnUnitMoved()
	{
		base.OnUnitMoved();
		
		// Tells the field controller that this enemy's move is over, after the base handling.
		FieldController.instance.SignalMoveEnded();
	}

	/// <summary>
	/// Walls get no tiles. Otherwise, for each occupied tile, it adds the Data.range tiles to its
	/// left that hold no enemy. Example: (5,2) with range 2 gives (4,2) and (3,2). The list can
	/// repeat a tile when occupied tiles share a row.
	/// </summary>
	public List<Vector2> GetTilesToHighlight()
	{
		List<Vector2> tiles = new List<Vector2>();
		
		if(Data.IsWall)
		{
			return tiles;
		}
		
		foreach(Vector2 occupied in occupiedTiles)
		{
			for(int i = 0; i < Data.range; ++i)
			{
				if(FieldUtils.EnemyOnTile(occupied - new Vector2(1 + i, 0)) == null)
				{
					tiles.Add(occupied - new Vector2(1 + i, 0));
				}
			}
		}

		return tiles;
	}
	
	/// <summary>
	/// Every tile is set to one of two states, so old highlights are cleared on the same pass.
	/// </summary>
	public void HighlightTilesToAttack()
	{
		
		foreach(Tile tile in FieldCreator.instance.FieldTiles)
		{
			bool armyUnitHere = (FieldArmyController.instance.GetUnitOnTile(tile) != null);
			if(CoordsInRange(tile.Coords) && armyUnitHere)
			{
				tile.SetTileHighlight(Tile.TileHighlightning.ENEMY_IN_RANGE);
			}
			else
			{
				tile.SetTileHighlight(Tile.TileHighlightning.NOT_HIGHLIGHTED);
			}
		}
	}
}

class MonsterStrikedArgs : EventArgs
{
	public MonsterStrikedArgs(int _index)
	{
		// -1 is logged as an error, but it is still stored as the index.
		if(_index == -1) Debug.LogError("-1 strike arg");

		monster_index = _index;
	}

	public int monster_index { get; private set; }
}
