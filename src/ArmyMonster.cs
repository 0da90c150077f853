/*
 * Player-side field unit that picks enemy targets, heals allies in range, reacts to damage and
 * death, and stages level-up animations. InitEnemiesInRange caches nearby enemies in
 * EnemiesInRange. GetPossibleEnemiesToHit narrows that cache into tiers before
 * MonsterWithHpInRange picks a target, and EnemyMonsterDead prunes the cache when an enemy dies.
 * ApplyExp and ShowLevelUpAndExpAnimation share accomodaited_exp, is_max_level and
 * prev_anim_level, so ApplyExp must run before the animation call for anything to show. Death
 * removes the unit from FieldArmyController's ArmyUnits and, for units that died for real, moves
 * the unit back to the backpack before the base class finishes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ArmyMonster : FieldMonster
{
	private const float LEVEL_EFF_DELAY = 2;
	/// <summary>
	/// Level last shown by a level-up effect. Start seeds it from Data.level, so only levels gained
	/// after spawn animate.
	/// </summary>
	private int prev_anim_level = 0;

	/// <summary>
	/// Experience gained since the last ShowLevelUpAndExpAnimation call, which resets it to zero.
	/// </summary>
	private int accomodaited_exp = 0;

	/// <summary>
	/// True when the unit was already at max level before the latest ApplyExp; it suppresses the
	/// level-up animation.
	/// </summary>
	bool is_max_level = false;

	public List<EnemyMonster> EnemiesInRange = new List<EnemyMonster>();
	
	public override void InitEnemiesInRange()
	{
		// Rebuilds the cache from scratch using the unit's own range; later enemy deaths are taken
		// out through EnemyMonsterDead rather than by recalculating.
		EnemiesInRange = GetEnemiesInRadius(range);
	}
	
	/// <summary>
	/// Keeps FieldController's enemies that are within radius tiles, accepted by
	/// ShouldStrike(false, true) and not still playing their appear effect. The empty list created
	/// first is replaced by FindAll's result.
	/// </summary>
	public List<EnemyMonster> GetEnemiesInRadius(int radius)
	{
		List<EnemyMonster> enemies = new List<EnemyMonster>();
		enemies = FieldController.instance.EnemyMonsters.FindAll(
			delegate(EnemyMonster enemy)
			{
				return FieldUtils.TilesBetweenMonsters(this, enemy) <= radius && enemy.ShouldStrike(false, true) && !enemy.hasAppearEffect;
			}
		);

		return enemies;
	}

	public EnemyMonster CheckForHitting(EnemyMonster chosenOne)
	{
		// The given target is kept while it is non-null and within range tiles; otherwise a fresh
		// target comes from GetEnemyToHit.
		bool targetValid = chosenOne != null && FieldUtils.TilesBetweenMonsters(this, chosenOne) <= range;
		return targetValid ? chosenOne : GetEnemyToHit();
	}

	public EnemyMonster GetEnemyToHit()
	{
		// In multiplayer and single play alike, the tiered candidates are wrapped in an ArrayList
		// and passed to MonsterWithHpInRange with the ENEMY owner type. The result is null when
		// nothing is chosen or the cast fails.
		EnemyMonster enemyToHit = null;
		if (FieldController.isMultiplayer)
		{
			ArrayList possibleVariants = new ArrayList( GetPossibleEnemiesToHit() );

			enemyToHit = MonsterWithHpInRange(null, MonsterData.OwnerType.ENEMY, true, possibleVariants) as EnemyMonster;
		}
		else
		{
			ArrayList possibleVariants = new ArrayList( GetPossibleEnemiesToHit() );

			enemyToHit = MonsterWithHpInRange(null, MonsterData.OwnerType.ENEMY, true, possibleVariants) as EnemyMonster;
		}

		return enemyToHit;
	}

	/// <summary>
	/// Picks the strikable enemy within range that has the highest GetShouldHitMetric. Candidates
	/// come from defaultMonsters, or from every field enemy when that list is null or empty.
	/// Returns null if none qualify.
	/// </summary>
	EnemyMonster GetHitTargetInPvP (List<EnemyMonster> defaultMonsters = null) 
	{
		EnemyMonster enemyToHit = null;
		List<EnemyMonster> possibleVariants = new List<EnemyMonster>();

		if(defaultMonsters == null || defaultMonsters.Count == 0)
		{
			possibleVariants.AddRange(FieldController.instance.EnemyMonsters);
		}
		else
		{
			possibleVariants.AddRange(defaultMonsters);
		}
		
		possibleVariants = possibleVariants.FindAll(
			delegate(EnemyMonster mon) 
			{
				int dist = FieldUtils.TilesBetweenMonsters(this, mon);
				bool rangesVerified = dist <= range;
				bool shouldStrike = mon.ShouldStrike(false, true);
				
				return rangesVerified && shouldStrike;
			}
		);
		
		// Comparing y to x sorts in descending order, so index 0 holds the largest metric; e.g.
		// metrics 0.2, 0.9, 0.5 become 0.9, 0.5, 0.2.
		possibleVariants.Sort( delegate(EnemyMonster x, EnemyMonster y ) 
		{
			float x_perc = x.GetShouldHitMetric();
			return y.GetShouldHitMetric().CompareTo(x_perc);
		});
		
		if (possibleVariants.Count > 0)
		{
			enemyToHit = possibleVariants[0];
		}
		
		return enemyToHit;
	}

	/// <summary>
	/// Builds three nested tiers from the cached EnemiesInRange: strikable enemies, the non-walls
	/// among them, and the non-walls on the straight row ahead. The narrowest non-empty tier wins,
	/// so an in-line non-wall is preferred and walls are returned only when nothing else is
	/// strikable. When all tiers are empty, an empty list is returned, not null.
	/// </summary>
	List<EnemyMonster> GetPossibleEnemiesToHit()
	{
		List<EnemyMonster> withinRange = new List<EnemyMonster>();
		List<EnemyMonster> aliveWithinRange = new List<EnemyMonster>();
		List<EnemyMonster> possibleVariants = new List<EnemyMonster>();
		List<EnemyMonster> EnemiesInRangeAlive = null;

		List<Vector2> straightTiles = new List<Vector2>();
		// Tiles 1..range along +x from the unit's tile at the same y; with range 2 at (3,1) this
		// gives (4,1) and (5,1).
		for (int i = 1; i <= range; i++)
		{	
			straightTiles.Add(new Vector2(Coords.x + i, Coords.y));
		}

		foreach(EnemyMonster enemyM in EnemiesInRange)
		{
			if (enemyM.ShouldStrike(false, true))
			{
				possibleVariants.Add(enemyM);

				if (!enemyM.Data.IsWall)
				{
					aliveWithinRange.Add(enemyM);

					if (straightTiles.Contains(enemyM.Coords))
					{
						withinRange.Add(enemyM);
					}
				}
				
			}
		}

		if (withinRange.Count == 0)
		{
			if (aliveWithinRange.Count == 0)
			{
				EnemiesInRangeAlive = possibleVariants;
			}
			else
				EnemiesInRangeAlive = aliveWithinRange;
		}
		else
		{
			EnemiesInRangeAlive = withinRange;
		}

		return EnemiesInRangeAlive;
	}

	public sealed override ArrayList GetMonstersInRange(int range)
	{
		// Collects the other army units within range tiles, skipping this unit and units whose
		// object is gone. Callers that need this unit included must add it themselves.
		ArrayList monstersInRange = new ArrayList();
		
		foreach(ArmyMonster armyMon in FieldArmyController.instance.ArmyUnits)
		{
			int tilesBetween = FieldUtils.TilesBetweenMonsters(this, armyMon);
			
			bool monsterNull = armyMon == null || armyMon.gameObject == null; 
			
			if(tilesBetween <= range && armyMon != this && !monsterNull)
			{
				monstersInRange.Add(armyMon);
			}
		}
		
		return monstersInRange;
	}

	public override void HealOnAttackTurn_New(bool fireStriked, bool onlyHealThisTurn = false)
	{
		// The base bonus uses every modifier and no immunities. Each candidate is then rechecked
		// with its own immunities and the modifiers it holds against this owner.
		List<SkillData.ModifierType> modifiersToChek = new List<SkillData.ModifierType>(SkillData.All_Modifiers);
		List<SkillData.SkillType> immunitiesToChek = new List<SkillData.SkillType>();

		int healingBonus = (int)Data.GetActiveBonus(1, SkillData.SkillType.HEALING, SkillData.TriggerType.ATTACK, modifiersToChek, immunitiesToChek, false);

		List<FieldMonster> monsterInRange = GetMonstersInRange(range).ToList<FieldMonster>();
		monsterInRange.Add(this);
		
		// Iterating backwards lets Remove drop entries without shifting ones not yet visited.
		for(int i = monsterInRange.Count - 1; i > -1; i--)
		{
			FieldMonster monsterInRange_ = monsterInRange[i];
			List<SkillData.SkillType> immunitiesFiltered = monsterInRange_.Data.Immunities();
			List<SkillData.ModifierType> monsterModifiers = monsterInRange_.GetEnemyModifiers(Data.Owner);
			
			bool healingAvailable = Data.GetActiveBonus(1, SkillData.SkillType.HEALING, SkillData.TriggerType.ATTACK, monsterModifiers, immunitiesFiltered, false) > 0;
			
			if(!healingAvailable)
			{
				monsterInRange.Remove(monsterInRange_);
			}
		}
		
		// Healing happens only when a candidate remains and the base bonus is positive; otherwise
		// the strike event still fires when fireStriked is set.
		if (monsterInRange.Count > 0 && healingBonus > 0)
		{
			HealBunch( monsterInRange, healingBonus, fireStriked, onlyHealThisTurn);
		}
		else if (fireStriked)
		{
			fireEventStriked();
		}
	}
	
	#region -------------- Unity & client methods -------------- 
	public override void Start()
	{
		base.Start();
		
		EnemiesInRange = new List<EnemyMonster>();
		// Records the starting level so the first ShowLevelUpAndExpAnimation reacts only to levels
		// gained after spawn.
		prev_anim_level = Data.level;
	}

	protected override void UpdateHealthBar()
	{
		base.UpdateHealthBar();
		if (FieldController.inField)
			DifficultyController.UpdateDifficulty();
	}

	protected override void ApplyDamage(int _damage, FieldMonster attackMonster, bool showAttackedEffect = true)
	{
		// Dead units ignore damage, and indestructible ones take zero damage.
		if (isDead) return;
		if (indestructible) _damage = 0;

		// The low-health test uses the HP that will remain, clamped at zero; e.g. health 40,
		// damage 30 and max 100 give 0.1, which is compared with Constants.UNIT_LOW_HP.
		int hp_left = Mathf.Max(0, (int) Data.health - _damage);
		bool low_health = (float)hp_left / (float)max_health <= Constants.UNIT_LOW_HP;
		if(low_health)
		{
			FieldUtils.SetTimeScale(1f);
		}

		base.ApplyDamage(_damage, attackMonster, showAttackedEffect);
		DifficultyController.UpdateDifficulty();

		// While tutorial 26 is unfinished and health is at most half of max_health, the
		// injured-with-potion trigger fires if the player owns at least one hp_1 item.
		if (!UserDataStorage.FinishedTutorialsContains(26) && health * 2 <= max_health) 
		{
			ItemData healPotion = UserDataStorage.AllUserItems.Find(x => x.item_name_id == "hp_1");
			
			if(healPotion != null && healPotion.count > 0)
			{
				TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.MONSER_INJURED_WITH_HP_POSION);
			}
		}
	}	
	
	public override void Death(FieldMonster killer = null, bool on_summon_ended = false)
	{
		// Repeated calls after death return early. The death effect always plays, but sound, the
		// contract signal and the tutorial trigger need a real death: not an unsummon, and no
		// summon timer (turns_before_unsummon == -1).
		if (isDead)
		{
			return;
		}
		
		Vector3 effectPos = new Vector3(0, -20, 0);
		ShowEffect(SkillEffect.EffectType.DEATH, 0, string.Empty, false, true, effectPos);

		if(!on_summon_ended && turns_before_unsummon == -1)
		{
			SoundManager.Play("fight_death");

			if(!IsFromSoul)
			{
				ContractHandler.instance.GetSignal ("armyMonsterDead");
			}

			TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.ARMY_MONSTER_DEAD);
		}
		
		
		FieldArmyController.instance.ArmyUnits.Remove(this);
		
		// Converts field coordinates to army-slot coordinates by subtracting the completed rows;
		// e.g. x 7 with 5 completed rows gives x 2.
		Vector2 _coords = Coords - new Vector2((float) FieldController.instance.completedRows, 0);
		if (!on_summon_ended && turns_before_unsummon == -1 && Data.real_id > 0) {
			UserDataStorage.RemoveUnitFromArmyToBackpack(_coords);
			UserDataStorage.AddEnemiesStatsDiff(-Constants.UNIT_DEATH_ENEMY_STATS_MINUS, false);
		}
		
		// Summon-related deaths and units summoned on this level are dropped from the level's
		// summoned list.
		if (on_summon_ended || turns_before_unsummon != -1 || Data.summoned_on_level) 
		{
			UserDataStorage.RemoveSummonedOnLevelMonster(Data);
		}

		if (GameSettings.USE_SERVER && FieldController.isMultiplayer)
		{
			JalviRo.AddThisPlayerCasualty();
		}

		if (!Data.summoned_on_level && !on_summon_ended && turns_before_unsummon == -1)
			StatisticsHelper.SendFlury("ArmyMonsterDead");

		base.Death(killer, on_summon_ended);
	}

	public void ApplyExp(int exp)
	{
		// is_max_level is captured before the experience is added, so a unit that reaches max
		// level with this gain still animates.
		is_max_level = Data.level == Data.max_level;
		Data.Exp += exp;
		accomodaited_exp += exp;
	}

	public void ShowLevelUpAndExpAnimation()
	{
		// Acts only when experience has accumulated and the unit was not already at max level. It
		// clears the accumulator and, if the level rose since the last animation, queues LEVEL_UP
		// after 0.4s plus a random 0 to 1.49s.
		if(accomodaited_exp > 0 && !is_max_level) {
			float rand_val = UnityEngine.Random.Range(0, 150) / 100f;

			float add_delay = rand_val;
			float lvl_delay = add_delay + 0.4f;

			accomodaited_exp = 0;

			if (prev_anim_level < Data.level)
			{
				Initializer.WaitForProcedure(lvl_delay, delegate() { ShowEffect(SkillEffect.EffectType.LEVEL_UP); });

				prev_anim_level = Data.level;
			}
		}
	}

	public void EnemyMonsterDead(EnemyMonster deadMonster)
	{
		bool destroyed = deadMonster != null;
		
		// Null enemies and enemies not in the cached list are ignored.
		if(destroyed && EnemiesInRange != null && EnemiesInRange.Contains(deadMonster))
		{
			EnemiesInRange.Remove(deadMonster);
			deadMonster = null;
		}
	}

	public void CheckRunes()
	{
		Rune rune = null;
		// Only the first rune found on the unit's current tile is applied.
		rune = FieldCreator.instance.Runes.Find(delegate(Rune obj)
		{
			return obj.Coords == this.Coords;
		});
		
		if(rune != null)
		{
			ApplyRune(rune);
		}		
	}
	
	public void CheckFieldItems()
	{
		// Every field item on the unit's tile is collected at once, with zero delay.
		List<FieldItem> fiItems = FieldCreator.instance.FieldItems.FindAll(delegate(FieldItem obj)
		{
			return obj.Coords == this.Coords;
		});
		
		foreach (FieldItem Ritem in fiItems)
		{
			Ritem.AnimateAndCollect(0);
		}
	}
	
	public void SetHided(bool hide = false)
	{
		// The default argument shows the unit (alpha 1); passing true sets the panel alpha to 0.
		GetComponent<UIPanel>().alpha = hide? 0 : 1;
	}
		
	#endregion ------------ Unity & client methods --------------
}
