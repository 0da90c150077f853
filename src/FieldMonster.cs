/*
 * Runs one monster on the tile battle field. It works out live stats from its MonsterData, tracks
 * which tiles it covers, and plays and resolves its attacks, heals, auras and trigger skills. A
 * strike runs Strike → ShowStrikeEffect → ShowSelfEffect (melee lunge or shoot recoil) →
 * ShowShootAnimation → ShowImpactEffect. The impact callback then runs the ATTACK and UNDER_ATTACK
 * skills, ApplyDamage, and a chain, line, cleave or counter attack, and ends in fireEventStriked,
 * which raises the static MonsterStriked event. ApplyDamage runs the DEATH and KILL skills and
 * calls Death, which tells the field controller and then pools or destroys the object. newTurn and
 * BroadcastEndTurn count down stun, transform, hypnosis, blindness, active-skill and summon
 * timers. Transforms and form switches can replace Data, so stats are read through the properties
 * each time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using System;
using CodeStage.AntiCheat.ObscuredTypes;

public class FieldMonster : Monster
{
    /// <summary>
    /// Effect types created without the GUI layer. ShowEffect leaves GuiLayer at -1 for these
    /// floor-blood effects and passes Initializer.GUI_Root.layer for every other type.
    /// </summary>
    private static List<SkillEffect.EffectType> typesChangeLayer = new List<SkillEffect.EffectType>()
    {   
        SkillEffect.EffectType.FLOOR_BLOOD_red,              
        SkillEffect.EffectType.FLOOR_BLOOD_green,              
        SkillEffect.EffectType.FLOOR_BLOOD_black
    };

    /// <summary>
    /// The size that InitScale last offset the position for. InitScale subtracts the offset for
    /// this size before adding the one for the new size, so calling it after a size change moves
    /// the monster by the difference only. A value of 1 means no offset has been applied.
    /// </summary>
    private int prevShiftedSize = 1;
    /// <summary>
    /// The MonsterData in use before TransformTo replaced Data. TransformBack restores it and sets
    /// this back to null, so a non-null value means the monster is in a transformed form.
    /// </summary>
    private MonsterData dataBeforeTransform;
    public const float BIG_SIZE_SCALE_MULT = 0.9f;

    /// <summary>
    /// Base length of one melee lunge. It is also used, halved and divided by three, for the shoot
    /// recoil, for the evade bounce, and, divided by four (0.025 s), for the boss time-scale timer.
    /// </summary>
    static readonly float MEELE_ANIM_TIME = 0.1f;
    /// <summary>
    /// Base flight time of a projectile. ShowShootAnimation divides it by the effect's fly_speed
    /// and ShowChainAnimation halves it.
    /// </summary>
    static readonly float ARROW_ANIM_TIME = 0.08f;
    /// <summary>
    /// How long an arrow sprite takes to fade after it lands, when the effect sets
    /// tween_on_complete.
    /// </summary>
    static readonly float ARROW_TWEEN_TIME = 1f;
    /// <summary>
    /// Pause that ShowApplyDamageAnimatinon waits before running its callback. This is the gap
    /// between a hit landing and its damage being applied.
    /// </summary>
    static readonly float IMPACT_ANIM_TIME = 0.05f;
    /// <summary>
    /// Total time of the two-leg move tween in Move. The random split between the legs always adds
    /// up to this.
    /// </summary>
    public static readonly float MOVE_TIME = 0.4f;

    /// <summary>
    /// Units of lunge per tile of offset. The strike vector is not normalised, so a target one tile
    /// to the right gives a 45-unit lunge and one two tiles away a 90-unit lunge.
    /// </summary>
    static readonly float MEELE_STRIKE_SHIFT = 45f;
    /// <summary>
    /// Full dodge distance. ShowEvadeEffect moves the evader half of it, 30 units, away from the
    /// attacker.
    /// </summary>
    static readonly float EVADE_SHIFT = 60f;
    /// <summary>
    /// Gap in local units between the top of the image and the health bar, used by
    /// SetHealthBarOnPosition.
    /// </summary>
    static readonly float HEALTH_BAR_SHIFT = 10f;
    /// <summary>
    /// Offset from the monster to where floating text and effects start. ShowEffect adds posShift
    /// to it.
    /// </summary>
    static readonly Vector3 TEXT_EFFECT_POS = new Vector3(0f, 60f, -3f);


    public int removeCoord = -10;
    public int DialogRemoveNum = -1;

    /// <summary>
    /// Extra hits still owed from a DOUBLE_ATTACK skill: the bonus minus one, so a bonus of 3 gives
    /// 2 more strikes after the first. Each follow-up Strike lowers it by one, and fireEventStriked
    /// resets it to 0.
    /// </summary>
    private int extra_strikes;
    /// <summary>
    /// True while a DOUBLE_ATTACK chain is running, so ShowImpactEffect does not recompute
    /// extra_strikes on each follow-up hit. fireEventStriked clears it.
    /// </summary>
    private bool extra_striking = false;
    /// <summary>
    /// Set by Start so that the next read of strikeEffect reloads EffectData for the current
    /// Data.effect_id, which a transform or form switch may have changed.
    /// </summary>
    private bool strikeEffectReset = false;
    /// <summary>
    /// Origin tile of the footprint. Coords adds centerShift to it, and UpdateOccupiedTiles builds
    /// the footprint from it by stepping +x and -y.
    /// </summary>
    private Vector2 _Coords;
    /// <summary>
    /// Set by InitEnemiesInRange. Until then, GetNearestCoords rebuilds occupiedTiles before
    /// reading it.
    /// </summary>
    private bool started;
    /// <summary>
    /// Highest Exp seen across form switches. SwitchToNextForm gives the next form this value, so
    /// switching back and forth never lowers Exp.
    /// </summary>
    private int originalExp;
    /// <summary>
    /// Cached base tint of the image. The red strike flash in ShowSelfEffect starts from it and
    /// returns to it. InitImageColor and applyColorTint refresh it.
    /// </summary>
    private Color ImageColor;

    public SpeechBubble monsterBubble;
    public bool isDead;
    /// <summary>
    /// Offset in tiles from the origin tile to the middle of the footprint, set by InitScale: zero
    /// for size 1, (0.5, -0.5) for size 2 and (1, -1) for size 3.
    /// </summary>
    public Vector2 centerShift;
    /// <summary>
    /// Every tile the monster covers, size × size entries, rebuilt from _Coords by
    /// UpdateOccupiedTiles.
    /// </summary>
    public List<Vector2> occupiedTiles;
    /// <summary>
    /// Center the monster is heading to. Move sets it before tweening and OnUnitMoved commits it to
    /// Coords.
    /// </summary>
    public Vector2 TargetCoords;
    public bool isMoving;
    public bool isStriking;
    /// <summary>
    /// Set by InitCapturedItemsStats together with Data.captured_on_level.
    /// </summary>
    public bool IsFromSoul;
    /// <summary>
    /// The strike code reads Fake_Hypnose to force hypnosis turns. The flags from show_fake_effect
    /// down to UseLightning are polled by Update; each one is cleared and its action run once on
    /// the next frame.
    /// </summary>
    public bool Fake_Hypnose;
    public SkillEffect.EffectType fakeEffType;
    public bool show_fake_effect;
    public bool fakeDeath;
    public bool deal_100_damage;
    public bool SwitchForms;
    public bool applyStun;
    public bool indestructible;
    public bool apply_100_exp;
    public bool UseLightning;

    /// <summary>
    /// EffectData for this monster's attack, looked up by Data.effect_id and cached. A pending
    /// strikeEffectReset forces one fresh lookup, after which the cache is used again.
    /// </summary>
    private EffectData strikeEffect
    {
        get
        {
            if (_strike_effect != null && !strikeEffectReset)
                return _strike_effect;

            _strike_effect = EffectsDataHelper.GetEffectById(Data.effect_id);
            strikeEffectReset = false;
            return _strike_effect;
        }
    }
    private EffectData _strike_effect;

    private GameObject _AddAuraPrefab;
    /// <summary>
    /// Aura icon prefab, loaded from Resources on first use and kept. AnimateAuraChanging
    /// instantiates it.
    /// </summary>
    private GameObject AddAuraPrefab
    {
        get
        {
            if (_AddAuraPrefab == null)
                _AddAuraPrefab = (GameObject)Resources.Load("Prefabs/AddAuraPref");
            return _AddAuraPrefab;
        }
    }
    /// <summary>
    /// Turns until a summoned monster disappears, stored in Data. -1 marks a monster that was not
    /// summoned, and FriendDeath, RecieveDeadMonster, CheckCanTransform and CheckTrySummon's
    /// callers test for it. BroadcastEndTurn lowers a positive value and unsummons at 0.
    /// </summary>
    public int turns_before_unsummon
    {
        get
        {
            return Data.turns_before_unsummon;
        }
        set
        {
            Data.turns_before_unsummon = value;
        }
    }

    /// <summary>
    /// Reading returns the footprint center. Writing stores the given value as the origin _Coords
    /// and sets TargetCoords to the new center, so for sizes above 1 the two directions differ by
    /// centerShift.
    /// </summary>
    public override Vector2 Coords
    {
        get
        {
            return _Coords + centerShift;
        }
        set
        {
            _Coords = value;
            TargetCoords = Coords;
        }
    }

    /// <summary>
    /// Auras other monsters currently apply to this one. TryCastAura adds them, RefreshAuras drops
    /// them when the caster is gone or too far, and CleanAuras empties the list.
    /// </summary>
    public List<AuraData> ActAuras = new List<AuraData>();

    /// <summary>
    /// A monster can strike only while its stun counter is 0. Otherwise Strike ends the turn at
    /// once.
    /// </summary>
    public bool CanStrike
    {
        get
        {
            return Data.stun_time == 0;
        }
    }

    /// <summary>
    /// Decided by the GameObject name containing "npc". NPCs get no info icons and are removed from
    /// the controller's NPC list when killed.
    /// </summary>
    public bool isNPC
    {
        get
        {
            return name.Contains("npc");
        }
    }

    /// <summary>
    /// Live attack. It adds the base value, flat buffs, the inborn modifier, the level enchantment
    /// (single player) or PvP long-battle bonus (multiplayer with PvP buffs), the active-skill
    /// boost, the enemy difficulty bonus (single player), PvP rating and autocomplete bonuses,
    /// permanent boosters and the PvP strength bonus. Each percentage term is applied to the int
    /// base and truncated on its own.
    /// </summary>
    public int attack
    {
        get
        {
            int enchantment_plus_0 = (Data.inbornModificator == null) ? 0 : (int)(float)Data.inbornModificator.attack_modifier;
            int enchantment_plus_1 = 0;
            // Single-player fields take the level's enchantment for this stat. Multiplayer fights
            // with PvP buffs instead add attack × (long-battle mult + buffs scale), capped at
            // MAX_STAT_BUFF. Outside the field this term stays 0.
            if (FieldController.inField && !FieldController.isMultiplayer)
                enchantment_plus_1 = UserDataStorage.currentLevel.getEnchantmentEffect(SkillData.SkillType.ATTACK, Data, false);
            else if (FieldController.inField && FieldController.isPVPBuffsAdded)
                enchantment_plus_1 = (int)Mathf.Min((int)Data.attack * (Constants.PVP_LONG_BATTLE_ATTACK_MULT+FieldController.PvPBuffsScale), (float)MonsterData.MAX_STAT_BUFF);
            // Applies only while the active skill is running (activateTurns > 0). For example,
            // base 100, inborn +5 and a boost factor of 0.2 would add (100 + 5) × 0.2 = 21.
            int active_plus = ((Data.hasActiveSkill && Data.getActiveSkill().activateTurns > 0)) ? (int)(((int)Data.attack + enchantment_plus_0) * Constants.ACTIVE_SKILL_STAT_BOOST) : 0;

            float difficulty_plus = 0;
            // Difficulty scaling applies only to enemy-owned monsters outside multiplayer.
            if (Data.Owner == MonsterData.OwnerType.ENEMY && !FieldController.isMultiplayer)
            {
                difficulty_plus = ((int)Data.attack * DifficultyController.GetEnemyStatsMultiplier());
            }

            int pvp_bonus_rating = (int)(UserDataStorage.GetPvP_RatingModifier(Data.Owner) * (int)Data.attack);

            int autocompleteBonus = (int)(FieldController.GetAutocompleteStatsBonus(Data.Owner) * (int)Data.attack);

            float opponentStrength = JalviRo.opponentStrength;
            // Only EnemyMonster instances in a multiplayer field get this:
            // round(sqrt(opponentStrength) × PVP_STRENGTH_MULTIPLIER × (base + inborn)). With
            // strength 4 and a multiplier of 0.1 on base 100 it adds round(2 × 0.1 × 100) = 20.
            int pvp_bonus_strength = (FieldController.inField && FieldController.isMultiplayer && this is EnemyMonster) ? Mathf.RoundToInt(Mathf.Sqrt(opponentStrength)*Constants.PVP_STRENGTH_MULTIPLIER*((int)Data.attack+enchantment_plus_0)) : 0;

            // The terms are summed as ints, so each fractional bonus has already been truncated on
            // its own.
            return (int)Data.attack + Data.attack_buff + enchantment_plus_0 + enchantment_plus_1 + active_plus +

                (int)difficulty_plus + pvp_bonus_rating + (int)Data.permanentAttackBooster
                + (int)Data.permanentAttackBonus
                + autocompleteBonus + pvp_bonus_strength;
        }
    }

    /// <summary>
    /// Live defence, built the same way as attack except that there is no PvP long-battle term.
    /// </summary>
    public int defence
    {
        get
        {
            int enchantment_plus_0 = (Data.inbornModificator == null) ? 0 : (int)(float)Data.inbornModificator.defence_modifier;
    
            int enchantment_plus_1 = 0;
            if (FieldController.inField && !FieldController.isMultiplayer)
                enchantment_plus_1 = UserDataStorage.currentLevel.getEnchantmentEffect(SkillData.SkillType.DEFENCE, Data, false);
            int active_plus = ((Data.hasActiveSkill && Data.getActiveSkill().activateTurns > 0)) ? (int)(((int)Data.defence + enchantment_plus_0) * Constants.ACTIVE_SKILL_STAT_BOOST) : 0;

            float difficulty_plus = 0;
            if (Data.Owner == MonsterData.OwnerType.ENEMY && !FieldController.isMultiplayer)
            {
                difficulty_plus = ((int)Data.defence * DifficultyController.GetEnemyStatsMultiplier());
            }

            int pvp_bonus_rating = (int)(UserDataStorage.GetPvP_RatingModifier(Data.Owner) * (int)Data.defence);
            float opponentStrength = JalviRo.opponentStrength;
            int pvp_bonus_strength = (FieldController.inField && FieldController.isMultiplayer && this is EnemyMonster) ? Mathf.RoundToInt(Mathf.Sqrt(opponentStrength)*Constants.PVP_STRENGTH_MULTIPLIER*((int)Data.defence+enchantment_plus_0)) : 0;

            int autocompleteBonus = (int)(FieldController.GetAutocompleteStatsBonus(Data.Owner) * (int)Data.defence);

            return (int)Data.defence + Data.defence_buff + enchantment_plus_0 + enchantment_plus_1 + active_plus +

                (int)difficulty_plus + pvp_bonus_rating + (int)Data.permanentDefenceBooster
                + (int)Data.permanentDefenceBonus
                + autocompleteBonus + pvp_bonus_strength;
            
        }
    }

    /// <summary>
    /// Current HP, stored in Data. The setter clamps to [0, max_health] and redraws the bar, so
    /// with max 200 and health 150, adding 80 stores 200.
    /// </summary>
    public int health
    {
        get
        {
            return (int)Data.health;
        }
        set
        {
            int val = Math.Min(value, max_health);
            val = Math.Max(val, 0);
            Data.health = val;
            UpdateHealthBar();
        }
    }

    /// <summary>
    /// Maximum HP: base, buffs, inborn, enchantment, PvP rating, permanent boosters and the
    /// autocomplete bonus. Unlike attack it has no active-skill boost and no PvP strength term, and
    /// difficulty_plus stays 0, so enemy difficulty does not raise HP here.
    /// </summary>
    public int max_health
    {
        get
        {
            int enchantment_plus_0 = (Data.inbornModificator == null) ? 0 : (int)(float)Data.inbornModificator.hp_modifier;
            

            int enchantment_plus_1 = 0;
            if (FieldController.inField && !FieldController.isMultiplayer)
                enchantment_plus_1 = UserDataStorage.currentLevel.getEnchantmentEffect(SkillData.SkillType.MAX_HEALTH, Data, false);

            float difficulty_plus = 0;

            int pvp_bonus_rating = (int)(UserDataStorage.GetPvP_RatingModifier(Data.Owner) * (int)Data.max_health);

            int autocompleteBonus = (int)(FieldController.GetAutocompleteStatsBonus(Data.Owner) * (int)Data.max_health);

            return (int)Data.max_health + Data.max_health_buff + enchantment_plus_0 + enchantment_plus_1 +

                pvp_bonus_rating + (int)Data.permanentHealthBooster + (int)Data.permanentHealthBonus
                + autocompleteBonus+ (int)difficulty_plus;
        }
    }

    /// <summary>
    /// Live speed. It sums most of the same kinds of terms as attack (without the PvP long-battle
    /// and strength terms) in float, adds the active SPEED bonus, and truncates once at the end.
    /// </summary>
    public int speed
    {
        get
        {
            int enchantment_plus_0 = (Data.inbornModificator == null) ? 0 : (int)(float)Data.inbornModificator.speed_modifier;
            int enchantment_plus_1 = 0;
            if (FieldController.inField && !FieldController.isMultiplayer)
                enchantment_plus_1 = UserDataStorage.currentLevel.getEnchantmentEffect(SkillData.SkillType.SPEED, Data, false);
            int active_plus = ((Data.hasActiveSkill && Data.getActiveSkill().activateTurns > 0)) ? (int)(((int)Data.speed + enchantment_plus_0) * Constants.ACTIVE_SKILL_STAT_BOOST) : 0;

            int pvp_bonus_rating = (int)(UserDataStorage.GetPvP_RatingModifier(Data.Owner) * (int)Data.speed);

            int autocompleteBonus = (int)(FieldController.GetAutocompleteStatsBonus(Data.Owner) * (int)Data.speed);
            float difficulty_plus=0;
            if (Data.Owner == MonsterData.OwnerType.ENEMY && !FieldController.isMultiplayer)
            {
                difficulty_plus = ((int)Data.speed * DifficultyController.GetEnemyStatsMultiplier());
            }
            float total_speed= (int)Data.speed + Data.speed_buff + enchantment_plus_0 + enchantment_plus_1 + active_plus
                + pvp_bonus_rating + Data.permanentSpeedBooster + Data.permanentSpeedBonus
                + autocompleteBonus+(int)difficulty_plus;

            // The bonus uses trigger NO, this monster's own modifiers and immunities, and the
            // summed total as its base, so percentage bonuses scale the already-buffed speed.
            float speed_bonus_active = Data.GetActiveBonus(total_speed, SkillData.SkillType.SPEED, SkillData.TriggerType.NO,
				DataModifiers, Data.Immunities(), false);
			total_speed += speed_bonus_active;
			return (int)total_speed;
        }
    }

    /// <summary>
    /// Regeneration per turn, which ApplyBonuses adds to health at START_TURN. It includes the PvP
    /// strength term like attack does; difficulty_plus stays 0.
    /// </summary>
    public int regen
    {
        get
        {
            int enchantment_plus_0 = (Data.inbornModificator == null) ? 0 : (int)(float)Data.inbornModificator.regen_modifier;
            int enchantment_plus_1 = 0;
            if (FieldController.inField && !FieldController.isMultiplayer)
                enchantment_plus_1 = UserDataStorage.currentLevel.getEnchantmentEffect(SkillData.SkillType.REGEN, Data, false);

            int active_plus = ((Data.hasActiveSkill && Data.getActiveSkill().activateTurns > 0)) ? (int)(((int)Data.regen + enchantment_plus_0) * Constants.ACTIVE_SKILL_STAT_BOOST) : 0;
            int pvp_bonus_rating = (int)(UserDataStorage.GetPvP_RatingModifier(Data.Owner) * (int)Data.regen);

            int autocompleteBonus = (int)(FieldController.GetAutocompleteStatsBonus(Data.Owner) * (int)Data.regen);
            float difficulty_plus = 0;
            float opponentStrength = JalviRo.opponentStrength;
            int pvp_bonus_strength = (FieldController.inField && FieldController.isMultiplayer && this is EnemyMonster) ? Mathf.RoundToInt(Mathf.Sqrt(opponentStrength)*Constants.PVP_STRENGTH_MULTIPLIER*((int)Data.regen+enchantment_plus_0)) : 0;

            return (int)Data.regen + Data.regen_buff + enchantment_plus_0 + enchantment_plus_1 + active_plus +
                pvp_bonus_rating + (int)Data.permanentRegenBooster
                + (int)Data.permanentRegenBonus
                + autocompleteBonus + (int)difficulty_plus + pvp_bonus_strength;
        }
    }

    /// <summary>
    /// Reach in tiles for attacks, heals and target searches. Inside a field the controller may
    /// modulate the data value.
    /// </summary>
    public int range
    {
        get
        {
            if (FieldController.inField)
                return FieldController.ModulateRange(Data.range);
            else
                return Data.range;
        }
    }

    /// <summary>
    /// Shortcuts into Data, so they follow Data when a transform replaces it.
    /// </summary>
    private List<SkillData.ModifierType> DataModifiers { get { return Data.Modifiers; } }
    private int reborned_count { get { return Data.reborned_count; } set { Data.reborned_count = value; } }

    private UILabel _TextIndicator;
    /// <summary>
    /// The "SymbolIndicator" label child, found on first use and cached.
    /// </summary>
    private UILabel TextIndicator
    {
        get
        {
            if (_TextIndicator == null)
                _TextIndicator = transform.Find("SymbolIndicator").GetComponent<UILabel>();

            return _TextIndicator;
        }
    }

    public void InitImageColor()
    {
        ImageColor = Image.color;
    }

    private HealthBar _HealthBar;
    /// <summary>
    /// Cached HealthBar child. This lookup, like the other lazy child lookups here, calls
    /// GetComponent on Transform.Find's result, so a missing child throws NullReferenceException on
    /// first access.
    /// </summary>
    public HealthBar MonsterHealthBar
    {
        get
        {
            if (_HealthBar == null)
                _HealthBar = transform.Find("HealthBar").GetComponent<HealthBar>();

            return _HealthBar;
        }
    }

    private GameObject _targetSprite;
    /// <summary>
    /// Selection marker child. Its first access also sets normalTargetScale to 88 × 88, and
    /// SetTargetEnabled reads this property before it uses that scale.
    /// </summary>
    public GameObject targetSprite
    {
        get
        {
            if (_targetSprite == null)
            {
                _targetSprite = transform.Find("Target").gameObject;
                normalTargetScale = new Vector3(88, 88, 1);
            }

            return _targetSprite;
        }
    }

    private Vector3 normalTargetScale;
    static readonly float TARGET_TWEEN_TIME = 0.15f;
    static readonly float TARGET_SCALE_MULT = 1.4f;
    Vector3 imageScale { get { return ImageScale; } }
    /// <summary>
    /// Hides or shows the selection marker through the animated SetTargetEnabled.
    /// </summary>
    void SetFastChosen(bool chosen) { SetTargetEnabled(chosen); }

    private UISprite _monsterShadow;
    /// <summary>
    /// Shadow sprite. RedrawAuras hides it while an aura ring shows, and Death fades it out and
    /// back.
    /// </summary>
    private UISprite monsterShadow
    {
        get
        {
			if (_monsterShadow == null)
            	_monsterShadow = transform.Find("Shadow").GetComponent<UISprite>();
            return _monsterShadow;
        }
    }

	private UISprite _monsterAura;
	/// <summary>
	/// Aura ring sprite whose sprite name and visibility RedrawAuras sets.
	/// </summary>
	public UISprite monsterAura
	{
		get
		{
			if (_monsterAura == null)
				_monsterAura = transform.Find("Aura").GetComponent<UISprite>();
			return _monsterAura;
		}
	}

    private UISprite _infoIcon;
    /// <summary>
    /// Class icon, set up by UpdateInfoIcon.
    /// </summary>
    private UISprite infoIcon
    {
        get
        {
            if (_infoIcon == null)
                _infoIcon = transform.Find("InfoIcon").GetComponent<UISprite>();
            return _infoIcon;
        }
    }

    private UISprite _leftInfoIcon;
    /// <summary>
    /// Inborn-modifier icon used outside multiplayer fields.
    /// </summary>
    private UISprite leftInfoIcon
    {
        get
        {
            if (_leftInfoIcon == null)
                _leftInfoIcon = transform.Find("LeftInfoIcon").GetComponent<UISprite>();
            return _leftInfoIcon;
        }
    }
    
    private UISprite _leftPvpInfoIcon;
    /// <summary>
    /// The same kind of icon in the slot used inside multiplayer fields.
    /// </summary>
    private UISprite leftPvpInfoIcon
    {
        get
        {
            if (_leftPvpInfoIcon == null)
                _leftPvpInfoIcon = transform.Find("LeftPvpInfoIcon").GetComponent<UISprite>();
            return _leftPvpInfoIcon;
        }
    }

    private UISprite _gradeContainer;
    /// <summary>
    /// Grade badge shown by SetRarityInfoEnabled.
    /// </summary>
    private UISprite gradeContainer
    {
        get
        {
            if (_gradeContainer == null)
            {
                _gradeContainer = transform.Find("Grade").GetComponent<UISprite>();
            }
            return _gradeContainer;
        }
    }

    /// <summary>
    /// Moves the sprite by half a tile (49.5 × 36.5 units) per extra size step so a larger monster
    /// sits centered on its footprint. It scales the sprite by 0.8 per size step and sets
    /// centerShift and the footprint. Going from size 1 to 2 moves it by (+49.5, +36.5), sets the
    /// scale to 1.6 and centerShift to (0.5, -0.5).
    /// </summary>
    public void InitScale()
    {
        // Undo the offset applied for the previous size before adding the one for the new size.
        transform.localPosition -= new Vector3(49.5f * (prevShiftedSize - 1), 36.5f * (prevShiftedSize - 1), 0);
        transform.localPosition += new Vector3(49.5f * (Data.size - 1), 36.5f * (Data.size - 1), 0);
        transform.localScale = new Vector3(Data.size * 0.8f, Data.size * 0.8f, 1);
        prevShiftedSize = Data.size;

        int size = Data.size;
        centerShift = Vector2.one * 0.5f * (size - 1);
        // Y is negated because the footprint grows toward lower y (see UpdateOccupiedTiles).
        centerShift = new Vector2(centerShift.x, -centerShift.y);
        UpdateOccupiedTiles();
    }

    /// <summary>
    /// The base version only refreshes the footprint and marks the monster started; subclasses
    /// extend it.
    /// </summary>
    public virtual void InitEnemiesInRange()
    {
        UpdateOccupiedTiles();
        started = true;
    }

    /// <summary>
    /// Marks the monster as coming from a soul and records the capture in its data. Death reports
    /// captured monsters to CaptureInfoWindow.
    /// </summary>
    public void InitCapturedItemsStats()
    {
        IsFromSoul = true;
        Data.captured_on_level = true;
    }

    /// <summary>
    /// Bar fill is health / max_health, forced full outside the field. The bar shows only for
    /// damaged, living enemy or army monsters: 50/200 shows a quarter-filled bar and 200/200 hides
    /// it.
    /// </summary>
    protected virtual void UpdateHealthBar()
    {
        float multiplier = (float)health / (float)max_health;
        if (!FieldController.inField)
            multiplier = 1;
        MonsterHealthBar.Set(multiplier);
        MonsterHealthBar.gameObject.SetActive(multiplier < 1 && ((this is EnemyMonster) ||(this is ArmyMonster)) && !isDead);
    }

    /// <summary>
    /// Builds the size × size footprint from the origin, adding i to x and subtracting j from y.
    /// Size 2 at origin (4, 3) gives (4, 3), (4, 2), (5, 3), (5, 2) in that order. A new list is
    /// made on each call, so lists handed out earlier do not change.
    /// </summary>
    public void UpdateOccupiedTiles()
    {
        occupiedTiles = new List<Vector2>();
        int size = Data.size;
        for (int i = 0; i < size; i++)
        {
            for (int j = 0; j < size; j++)
            {
                Vector2 occTile = _Coords + new Vector2(i, -j);
                occupiedTiles.Add(occTile);
            }
        }
    }

    /// <summary>
    /// Runs this monster's FRIEND_DEATH skills for a fallen ally, in this order: self-heal, summon
    /// (placed on the ally's tile), transform, buffs, then adding linked skills. Allies that were
    /// summoned (turns_before_unsummon above -1) trigger nothing.
    /// </summary>
    public void FriendDeath(FieldMonster deadFriend)
    {
        if (deadFriend.turns_before_unsummon > -1)
        {
            return;
        }

        List<SkillData.ModifierType> heal_modifiers = new List<SkillData.ModifierType>();
        heal_modifiers.Add(SkillData.ModifierType.SELF);

        Heal(SkillData.TriggerType.FRIEND_DEATH, this, heal_modifiers);
        CheckTrySummon(SkillData.TriggerType.FRIEND_DEATH, deadFriend);
        CheckCanTransform(SkillData.TriggerType.FRIEND_DEATH, null);
        ApplyBuffBonuses(SkillData.TriggerType.FRIEND_DEATH, null);
        CheckForAddSkill(SkillData.TriggerType.FRIEND_DEATH);
    }

    List<AuraData> UniqueAurasOld;
    /// <summary>
    /// Drops all applied auras and redraws. With save, it first snapshots the unique auras into
    /// UniqueAurasOld; CheckForAurasAdded compares against that snapshot after auras are recast, so
    /// CleanAuras(true) must run before it.
    /// </summary>
    public void CleanAuras(bool save = true)
    {
        if (save)
        {
            UniqueAurasOld = new List<AuraData>(Data.UniqAurasData());
        }
        ActAuras.Clear();
        RedrawAuras();
    }

    /// <summary>
    /// End-of-turn countdowns. Stun drops by one and never below 0: stun 1 becomes 0 and RemoveStun
    /// clears its text. A summon's counter drops, and at 0 the summon is removed through Death.
    /// </summary>
    public void BroadcastEndTurn()
    {
        int stun_time = Math.Max(0, Data.stun_time - 1);
        if (Data.stun_time > 0 && stun_time == 0)
        {
            RemoveStun();
        }
        Data.stun_time = stun_time;

        if (turns_before_unsummon > 0)
        {
            turns_before_unsummon--;
            if (turns_before_unsummon == 0)
            {
                Unsummon();
            }
        }
    }

    /// <summary>
    /// Ends hypnosis early for enemy monsters and a timed transform early for army monsters. Each
    /// counter is zeroed first so newTurn does not revert it again.
    /// </summary>
    public void RemoveModifyDebuffs()
    {
        if (turns_before_hypno_end > 0 && this is EnemyMonster)
        {
            turns_before_hypno_end = 0;
            Unhypnose();
        }
        if (turns_before_transform_back > 0 && this is ArmyMonster)
        {
            turns_before_transform_back = 0;
            TransformBack();
        }
    }

    /// <summary>
    /// Turns left before a timed transform reverts; 0 means none is running.
    /// </summary>
    public int turns_before_transform_back = 0;
    /// <summary>
    /// Turns left under hypnosis; -1 or 0 means none. Hypnose sets it on the monster returned by
    /// SetNewOwner.
    /// </summary>
    public int turns_before_hypno_end = -1;
    public int turns_for_active_skill = -1;
    public bool activeSkillAvailable = true;
    /// <summary>
    /// Turns and miss chance of blindness. Blind keeps the larger of the old and new values and
    /// caps the chance at 1.
    /// </summary>
    public int blind_turns = 0;
    public float blind_procent = 0f;

    /// <summary>
    /// Start-of-turn work. It counts down transform, hypnosis and blindness, reverting each when it
    /// reaches 0, and clears HealedThisTurn. It then applies START_TURN regen, reborn and buffs,
    /// tries START_TURN summons, redraws auras and ticks the active skill.
    /// </summary>
    public virtual void newTurn()
    {
        if (turns_before_transform_back > 0)
        {
            turns_before_transform_back--;
            if (turns_before_transform_back == 0)
            {
                TransformBack();
            }
        }

        if (turns_before_hypno_end > 0)
        {
            turns_before_hypno_end--;
            if (turns_before_hypno_end == 0)
            {
                Unhypnose();
            }
        }

        if (blind_turns > 0)
        {
            blind_turns--;
            if (blind_turns == 0)
            {
                Unblind();
            }
        }

        HealedThisTurn = false;
        ApplyBonuses(SkillData.TriggerType.START_TURN);
        CheckTrySummon(SkillData.TriggerType.START_TURN);
        RedrawAuras();

        // activateTurns is counted down while it is above -1. The stat properties add the boost
        // only while it is above 0. The block below runs when it reaches 0 and once more at -1,
        // after which counting stops.
        if (Data.hasActiveSkill && Data.getActiveSkill().activateTurns > -1)
        {
            Data.getActiveSkill().activateTurns--;
            if (Data.getActiveSkill().activateTurns < 1)
            {
                if (Data.getActiveSkill().IsAura)
                {
                    FieldController.instance.UpdateAuras(true);
                }
                UpdateInfoIcon();
                RemoveStatBoostEffect();
            }
        }
    }

    public int SceneryBubbleID;
    public int SceneryBubbleDistance;
    public bool SceneryBubbleShown = true;
    /// <summary>
    /// Places the monster on screen at 99 × 73 units per tile, with row 5 at y 0. Army monsters
    /// shift left by completedRows and others do not, so an enemy at (3, 2) lands at x 198, y 219.
    /// </summary>
    public void UpdateTiles()
    {
        // A pending scenery bubble appears once the monster is within SceneryBubbleDistance
        // columns of the completed rows; all other bubbles are removed first.
        if (!SceneryBubbleShown)
        {
            if (Coords.x - FieldController.instance.completedRows <= SceneryBubbleDistance)
            {
                SceneryBubbleShown = true;
                FieldController.instance.DestroyAllBubbles();
                FieldController.instance.bubbles.Add(SpeechBubble.CreateScenerySpeechBubble(this, SceneryBubbleID));
            }
        }
        // Both branches below replace this x.
        float pos_x = (Coords.x - FieldController.instance.completedRows - 1) * 99;
        float pos_y = (5 - Coords.y) * 73;
        if (this is ArmyMonster)
        {
            pos_x = (Coords.x - FieldController.instance.completedRows - 1) * 99;
        }
        else
        {
            pos_x = (Coords.x - 1) * 99;
        }
        transform.localPosition = new Vector3(pos_x, pos_y, transform.localPosition.z);
        UpdateOccupiedTiles();
    }

    /// <summary>
    /// Removes auras whose caster is gone or farther away than the trigger distance (1 tile for
    /// AURA_1, 2 for any other trigger), then redraws. The loop runs backwards so removing an entry
    /// does not skip the next one.
    /// </summary>
    public void RefreshAuras()
    {
        if (ActAuras.Count == 0)
            return;
        for (int i = ActAuras.Count - 1; i > -1; i--)
        {
            AuraData curAura = ActAuras[i];
            int distance_to_trigger = curAura.AuraSkill.trigger == SkillData.TriggerType.AURA_1 ? 1 : 2;
            FieldMonster castAuraFrom = curAura.auraCaster;
            // monsterExist is true when the caster is null.
            bool monsterExist = castAuraFrom == null;
            int distance_between_monsters = FieldUtils.TilesBetweenMonsters(this, castAuraFrom);
            bool moreThanTriggerDistance = distance_to_trigger < distance_between_monsters;
            if (monsterExist || moreThanTriggerDistance)
            {
                ActAuras.Remove(curAura);
            }
        }
        RedrawAuras();
    }

    public bool HealedThisTurn = false;

    /// <summary>
    /// Cancels out, by skill_id, auras present both before (UniqueAurasOld) and now. What remains
    /// in curAuras is new and, if animate is set, gets a flying icon, each one started 0.1 s after
    /// the one before. UniqueAurasOld is left holding only the auras that were lost.
    /// </summary>
    public void CheckForAurasAdded(bool animate = true)
    {
        List<AuraData> curAuras = Data.UniqAurasData();
        for (int i = UniqueAurasOld.Count - 1; i > -1; i--)
        {
            for (int j = curAuras.Count - 1; j > -1; j--)
            {
                if (UniqueAurasOld[i].AuraSkill.skill_id == curAuras[j].AuraSkill.skill_id)
                {
                    UniqueAurasOld.Remove(UniqueAurasOld[i]);
                    curAuras.Remove(curAuras[j]);
                    // Leave the inner loop after one match, so each old aura cancels at most one
                    // current aura.
                    j = -1;
                }
            }
        }
        if (animate)
        {
            int add_count = 0;
            for (int i = 0; i < curAuras.Count; i++)
            {
                AnimateAuraChanging(curAuras[i], true, add_count);
                add_count++;
            }
        }
    }

    /// <summary>
    /// Called on every monster when one dies. Deaths on the opposite side go to the subclass
    /// handlers.
    /// </summary>
    public void RecieveDeadMonster(FieldMonster deadMonster)
    {
        if (this is ArmyMonster && deadMonster is EnemyMonster)
        {
            (this as ArmyMonster).EnemyMonsterDead(deadMonster as EnemyMonster);
        }
        else if (this is EnemyMonster && deadMonster is ArmyMonster)
        {
            (this as EnemyMonster).ArmyMonsterDead(deadMonster as ArmyMonster);
        }
        // FriendDeath runs only for another monster on the same side, and only when this monster
        // is not itself a summon.
        if (this is ArmyMonster && deadMonster is ArmyMonster && deadMonster != this && turns_before_unsummon == -1)
        {
            FriendDeath(deadMonster as ArmyMonster);
        }
        else if (this is EnemyMonster && deadMonster is EnemyMonster && deadMonster != this && turns_before_unsummon == -1)
        {
            FriendDeath(deadMonster as EnemyMonster);
        }
    }

    public bool monsterTerminated = false;

    /// <summary>
    /// A damage value large enough to kill through ApplyDamage, so death skills and cleanup still
    /// run.
    /// </summary>
    public void ApplySceneryDamage()
    {
        ApplyDamage(1000000, null);
    }

    /// <summary>
    /// Kills an NPC through the normal ApplyDamage path and plays the fuse sound.
    /// </summary>
    public void ApplyDamageToNPC()
    {
        ApplyDamage(100000, null);
        SoundManager.Play("int_fuse");
    }

    public void RestoreHealth()
    {
        health = max_health;
    }

    /// <summary>
    /// Item hit: shows the damage number and the item's own effect, applies the full item value as
    /// damage with no defence, then runs the damage pause with no callback. The null test uses
    /// Unity's overloaded equality, which is also true for destroyed objects.
    /// </summary>
    public void ApplyDamageFromItem(ItemData item, SkillEffect.EffectType item_effect)
    {
        if (this != null)
        {
            ShowEffect(SkillEffect.EffectType.DAMAGE, item.Value);
            ShowEffect(item_effect, item.Value);
            ApplyDamage((int)item.Value, null);
            ShowApplyDamageAnimatinon(Color.red, null, true);
        }
        else
        {
            Debug.LogWarning("Game object destroyed brfore lightning!");
        }
    }

    public bool recountAuras = false;


    /// <summary>
    /// Moves by moveVector tiles with a two-leg tween whose split point is random. Field items on
    /// the destination are destroyed first and any speech bubble is removed. Coords changes only in
    /// OnUnitMoved when the second leg finishes; isMoving is true in between.
    /// </summary>
    public virtual void Move(Vector2 moveVector)
    {
        if (this == null || transform == null)
        {
            return;
        }
        // Screen shift: 99 units per tile in x and 73 per tile in y, with y flipped and
        // centerShift added. z gets -0.01 per row moved.
        float shift_x = (moveVector.x + centerShift.x) * 99;
        float shift_y = -(moveVector.y + centerShift.y) * 73;
        Vector3 movePosVector = new Vector3(shift_x, shift_y, -moveVector.y * 0.01f);

        Vector2 newCoords = Coords + moveVector;

        // Shifts child widget depths by the row change, so depth follows the row.
        setDepth(Convert.ToInt32(moveVector.y));
        TargetCoords = newCoords;

        // Destroy every field item on the destination, searching again until none is left.
        while (FieldCreator.instance.FieldItems.Find(x => x.Coords == newCoords) != null)
        {
            FieldCreator.instance.FieldItems.Find(x => x.Coords == newCoords).Destroy();
        }

        isMoving = true;
        const float MOVE1_TIME = 0.4f;

        // The first leg's share is 0.5 ± 0.2 (MOVE1_TIME is used as the spread here). A random
        // value of 0.25 gives 0.6: the first leg covers 60% of the distance in 0.24 s and the
        // second 40% in 0.16 s.
        float firstStepProc = 0.5f + (0.5f - UnityEngine.Random.value)*MOVE1_TIME;
        float secondStepProc = 1 - firstStepProc;
        Vector3 firstStepPos = this.transform.localPosition + movePosVector*firstStepProc;
        Vector3 secondStepPos = this.transform.localPosition + movePosVector;

        // The second leg starts when the first completes, and does nothing if the object was
        // destroyed in the meantime.
        TweenDelegate.TweenCallback cmd1 = () =>
        {
            if (this == null || transform == null)
            {
                return;
            }
            HOTween.To(this.transform, MOVE_TIME * secondStepProc,
                       new TweenParms().Prop("localPosition", secondStepPos)
                       .OnComplete(OnUnitMoved)
                       .Ease(EaseType.EaseInOutQuad));
        };
        HOTween.To(this.transform, MOVE_TIME * firstStepProc,
                   new TweenParms().Prop("localPosition", firstStepPos)
                   .OnComplete(cmd1)
                   .Ease(EaseType.EaseInOutQuad));

        if (monsterBubble != null)
        {
            monsterBubble.HideNDestroy();
        }
    }

    /// <summary>
    /// Commits the move: Coords takes TargetCoords, the footprint is rebuilt and isMoving is
    /// cleared.
    /// </summary>
    protected virtual void OnUnitMoved()
    {
        Coords = TargetCoords;
        isMoving = false;
        UpdateOccupiedTiles();
    }

    /// <summary>
    /// Adds health_healing through the clamping health setter and shows the heal text after
    /// effectDelay. Nothing happens at full health with a non-negative amount unless forceEffect is
    /// set. The text shows the real gain: max 100, health 90 and a heal of 25 show +10 and end at
    /// 100.
    /// </summary>
    public void ApplyHealing(int health_healing, float effectDelay = 0f, SkillEffect.EffectType heal_type = SkillEffect.EffectType.HEALING, bool forceEffect = false)
    {
        bool visible_healing = (int)Data.health < max_health || health_healing <0 || forceEffect;
        if (visible_healing)
        {
            // Computed before health changes so the text shows the capped gain.
            int plus_health = Math.Min(max_health - health, health_healing);
            health += health_healing;
            Common.VoidDelegate OnTimeEnded = () =>
            {
                ShowEffect(heal_type, plus_health);
            };
            Initializer.WaitForProcedure(effectDelay, OnTimeEnded);
        }
    }

    /// <summary>
    /// Picks from the given list, or else from all enemies or all army units according to _Owner.
    /// It returns the monster within this monster's range that matches target_modifiers (null means
    /// any) with the lowest health ratio, or the highest when min_hp is false. Ties keep the
    /// earlier one, so with A at 50/100 and B at 30/40 (0.75) it returns A. It returns null when
    /// nothing qualifies or _Owner is neither side.
    /// </summary>
    protected FieldMonster MonsterInRangeWithHpProcent(List<SkillData.ModifierType> target_modifiers, MonsterData.OwnerType _Owner, bool min_hp = true, ArrayList defaultMonsters = null)
    {
        // Multiplying both ratios by -1 reverses the comparison, so the same test finds the
        // maximum.
        int sign = min_hp ? 1 : -1;

        FieldMonster minHpProcentEnemy = null;

        ArrayList enemies_to_check = new ArrayList();
        if (defaultMonsters == null || defaultMonsters.Count == 0)
        {
            if (_Owner == MonsterData.OwnerType.ENEMY)
            {
                enemies_to_check.AddRange(FieldController.instance.EnemyMonsters);
            }
            else if (_Owner == MonsterData.OwnerType.PLAYER)
            {
                enemies_to_check.AddRange(FieldArmyController.instance.ArmyUnits);
            }
        }
        else
        {
            enemies_to_check.AddRange(defaultMonsters);
        }

        int enemies_count = enemies_to_check.Count;

        for (int i = 0; i < enemies_count; i++)
        {
            FieldMonster curMonster = enemies_to_check[i] as FieldMonster;
            if (curMonster == null)
            {
                Debug.LogWarning(enemies_to_check[i] + " is NOT a FieldMonster");
                continue;
            }
            int tiles_between_monsters_ = FieldUtils.TilesBetweenMonsters(this, curMonster);
            bool inRange = tiles_between_monsters_ <= range;
            bool hasTargetModifiers = target_modifiers == null || curMonster.Data.HasModifiersFromList(target_modifiers);

            if (inRange && hasTargetModifiers)
            {
                if (minHpProcentEnemy == null)
                {
                    minHpProcentEnemy = curMonster;
                    continue;
                }

                float curHpProcent = (float)minHpProcentEnemy.health / (float)minHpProcentEnemy.max_health;
                float testHpProcent = (float)curMonster.health / (float)curMonster.max_health;
                if (sign * testHpProcent < sign * curHpProcent)
                {
                    minHpProcentEnemy = curMonster;
                }
            }
        }
        return minHpProcentEnemy;
    }

    /// <summary>
    /// Same search as MonsterInRangeWithHpProcent, but it compares absolute health, and enemy
    /// candidates must also pass ShouldStrike(false, true). Non-enemy candidates always pass that
    /// check.
    /// </summary>
    protected FieldMonster MonsterWithHpInRange(List<SkillData.ModifierType> modifiers, MonsterData.OwnerType _Owner, bool min_hp = true, ArrayList defaultMonsters = null)
    {
        FieldMonster monsterToHit = null;
        int sign = min_hp ? 1 : -1;
        ArrayList monsters_to_check = new ArrayList();
        if (defaultMonsters == null || defaultMonsters.Count == 0)
        {
            if (_Owner == MonsterData.OwnerType.ENEMY)
            {
                monsters_to_check.AddRange(FieldController.instance.EnemyMonsters);
            }
            else if (_Owner == MonsterData.OwnerType.PLAYER)
            {
                monsters_to_check.AddRange(FieldArmyController.instance.ArmyUnits);
            }
        }
        else
        {
            monsters_to_check.AddRange(defaultMonsters);
        }

        int monster_count = monsters_to_check.Count;

        for (int i = 0; i < monster_count; i++)
        {
            FieldMonster curMonster = monsters_to_check[i] as FieldMonster;
            if (curMonster == null)
            {
                Debug.LogError(base.name + " "+base.GetType() +": "+ monsters_to_check[i] + " is NOT a FieldMonster");
                continue;
            }
            int tiles_between_monsters = FieldUtils.TilesBetweenMonsters(this, curMonster);
            bool inRange = tiles_between_monsters <= range;
            // busyEnemy is true for any non-enemy and for an enemy whose ShouldStrike check
            // passes.
            bool busyEnemy = !(curMonster is EnemyMonster) || (curMonster as EnemyMonster).ShouldStrike(false, true);
            bool hasTargetModifiers = modifiers == null || curMonster.Data.HasModifiersFromList(modifiers);
            if (inRange && hasTargetModifiers && busyEnemy)
            {
                if (monsterToHit == null)
                {
                    monsterToHit = curMonster;
                }
                else if (sign * curMonster.health < sign * monsterToHit.health)
                {
                    monsterToHit = curMonster;
                }
            }
        }

        return monsterToHit;
    }

    /// <summary>
    /// Shared by all monsters. ShowImpactEffect sets it when it starts the short boss timer,
    /// isItKillBoss clears it when it predicts a boss death, and the timer reads it to decide
    /// whether to restore time scale 1.
    /// </summary>
    private static bool TimeScaleBackRequired = false;
    /// <summary>
    /// Raised once per finished strike with the striker's index in FightingMonstersStash. It is
    /// static, so every subscriber hears every monster.
    /// </summary>
    public static event EventHandler MonsterStriked;

    /// <summary>
    /// Number of subscribers to MonsterStriked, or 0 when there are none.
    /// </summary>
    public static int GetHandlersCount
    {
        get { return MonsterStriked == null ? 0 : MonsterStriked.GetInvocationList().Length; }
    }

    /// <summary>
    /// Ends the current strike. It does nothing after termination, or, with withStrikingCheck, when
    /// no strike is running. Otherwise it clears the striking and double-attack state and raises
    /// MonsterStriked.
    /// </summary>
    protected void fireEventStriked(bool withStrikingCheck = true)
    {
        if (monsterTerminated)
        {
            return;
        }

        if (!isStriking && withStrikingCheck)
        {
            return;
        }
        isStriking = false;
        extra_strikes = 0;
        extra_striking = false;
        // Copy the delegate before the null check so that an unsubscribe in between cannot leave a
        // null to invoke.
        EventHandler handler = MonsterStriked;

        if (handler != null)
        {
            // During a counter attack the reported index is that of the monster being countered,
            // so the fight sequence treats that monster's strike as finished. Otherwise it is this
            // monster's own stash index.
            int fighting_index = (counter_att_ind == -1)?(FieldController.instance.FightingMonstersStash.IndexOf(this)) : counter_att_ind;
            if (fighting_index == -1)
            {
                Debug.LogError("fighting_index == -1 at " + name);
            }
            MonsterStrikedArgs e = new MonsterStrikedArgs(fighting_index);
            // Reset before invoking, since handlers may start the next strike.
            counter_att_ind = -1;
            handler(this, e);
        }
    }

    /// <summary>
    /// Size 1: the tile must exist and be free. Larger sizes: each footprint tile is shifted by
    /// moveCoords - _Coords and must exist and be either free or already covered by this monster.
    /// Size 2 at (4, 3) moving to (5, 3) tests (5, 3), (5, 2), (6, 3) and (6, 2), and the first two
    /// are its own.
    /// </summary>
    protected virtual bool CanMoveToCoords(Vector2 moveCoords)
    {
        if (Data.size == 1)
        {
            return FieldCreator.TileWithCoordsExists(moveCoords) && !FieldUtils.TileIsOccupied(moveCoords);
        }
        for (int i = 0; i < occupiedTiles.Count; i++)
        {
            Vector2 curTileCoords = moveCoords - _Coords + occupiedTiles[i];
            bool coordCanBeOccupied = FieldCreator.TileWithCoordsExists(curTileCoords) && (!FieldUtils.TileIsOccupied(curTileCoords) || occupiedTiles.Contains(curTileCoords));
            if (!coordCanBeOccupied)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Effective attack against target: attack, plus the active ATTACK bonus for the target's
    /// modifiers and immunities, plus any attack-plus bonus against its data (which also plays the
    /// crit sound), floored at 0. A null target uses empty lists and gets no attack-plus.
    /// </summary>
    private float AttackAgainst(FieldMonster target)
    {
        List<SkillData.SkillType> target_immunities = (target == null) ? new List<SkillData.SkillType>() : target.Data.Immunities();
        List<SkillData.ModifierType> target_modifiers = (target == null) ? new List<SkillData.ModifierType>() : target.GetEnemyModifiers(Data.Owner);
        float bonusAttack = Data.GetActiveBonus(attack, SkillData.SkillType.ATTACK, SkillData.TriggerType.ATTACK, target_modifiers, target_immunities, target is BossMonster);
        float attackPlusBonus = (target == null) ? 0 : Data.GetAttackPlusBonus(target.Data, SkillData.TriggerType.ATTACK);
        if (attackPlusBonus != 0)
        {
            SoundManager.Play("skl_crit");
        }
        float result_attack = (float)attack + bonusAttack + attackPlusBonus;
        return result_attack > 0 ? result_attack : 0;
    }

    /// <summary>
    /// Effective defence of this monster when target, the attacker, hits it: defence plus the
    /// UNDER_ATTACK DEFENCE bonus. target must not be null.
    /// </summary>
    private float DefenceAgainst(FieldMonster target)
    {
        List<SkillData.SkillType> target_immunities = target.Data.Immunities();
        List<SkillData.ModifierType> target_modifiers = target.GetEnemyModifiers(Data.Owner);
         float result_defence = defence + Data.GetActiveBonus(defence, SkillData.SkillType.DEFENCE, SkillData.TriggerType.UNDER_ATTACK, target_modifiers, target_immunities, target is BossMonster);
        return result_defence;
    }

    /// <summary>
    /// Subclasses override this; the base version only logs.
    /// </summary>
    public virtual void HealOnAttackTurn_New(bool fireStriked = true, bool onlyHealThisTurn = false)
    {
        Debug.LogWarning("HealOnAttackTurn_New not overrided!");
    }

    /// <summary>
    /// Adds flat amounts to the buff fields. A monster with any heal skill, own or from an aura,
    /// gets only a tenth of an attack change, so +30 becomes +3. HP gains go through the clamping
    /// setter and losses through ApplyDamage, so a negative HP entry can kill and runs death
    /// skills. The int casts truncate fractions.
    /// </summary>
    public void Buff(Dictionary<ItemData.ParameterType, float> stat_boosts)
    {
        float attBoost;
        bool nyd = stat_boosts.TryGetValue(ItemData.ParameterType.ATTACK, out attBoost);
        // nyd is true when the dictionary has an ATTACK entry; attBoost stays 0 otherwise.
        bool healedByBonus = this.HasHealSkill() && nyd && attBoost != 0;
        if (healedByBonus)
        {
            attBoost = (attBoost / 10f);
        }
        if (stat_boosts.ContainsKey(ItemData.ParameterType.ATTACK))
            Data.attack_buff += (int)attBoost;
        if (stat_boosts.ContainsKey(ItemData.ParameterType.DEFENCE))
            Data.defence_buff += (int)stat_boosts[ItemData.ParameterType.DEFENCE];
        if (stat_boosts.ContainsKey(ItemData.ParameterType.SPEED))
            Data.speed_buff += (int)stat_boosts[ItemData.ParameterType.SPEED];
        if (stat_boosts.ContainsKey(ItemData.ParameterType.REGEN))
            Data.regen_buff += (int)stat_boosts[ItemData.ParameterType.REGEN];
        if (stat_boosts.ContainsKey(ItemData.ParameterType.MAX_HP))
        {
            Data.max_health_buff += (int)stat_boosts[ItemData.ParameterType.MAX_HP];
            UpdateHealthBar();
        }
        // Negative HP goes through ApplyDamage rather than the setter, so damage and death
        // handling run.
        if (stat_boosts.ContainsKey(ItemData.ParameterType.HP))
        {
            int hp_diff = (int)stat_boosts[ItemData.ParameterType.HP];
            if (hp_diff > 0)
            {
                health += hp_diff;
            }
            else if (hp_diff < 0)
            {
                ApplyDamage(Math.Abs(hp_diff), null);
            }
        }
        // Shows one buff or debuff text per nonzero entry, with a label made from the key (ATTACK
        // becomes "attack_stat"). The number shown is the entry's value as passed in.
        foreach (KeyValuePair<ItemData.ParameterType, float> curBoost in stat_boosts)
        {
            if (curBoost.Value != 0)
            {
                string eff_add_value = curBoost.Key.ToString().ToLower() + "_stat";
                SkillEffect.EffectType eff_type = (curBoost.Value > 0) ? SkillEffect.EffectType.BUFF : SkillEffect.EffectType.DEBUFF;
                Vector3 eff_shift;
                eff_shift = new Vector3(0, -30, 0);
                ShowEffect(eff_type, curBoost.Value, eff_add_value, true, true, eff_shift);
            }
        }
    }

    /// <summary>
    /// Works like the flat Buff, but an entry marked in is_procent_stat is a fraction of the
    /// current live stat: 0.1 on an attack of 150 adds 15 to attack_buff, and HP fractions use
    /// current health. Texts appear after timeDelay and show the truncated amount actually added,
    /// so entries that round to 0 show nothing.
    /// </summary>
    public void Buff(Dictionary<ItemData.ParameterType, float> stat_boosts, Dictionary<ItemData.ParameterType, bool> is_procent_stat, float timeDelay = 0)
    {
        float attBoost;
        bool nyd = stat_boosts.TryGetValue(ItemData.ParameterType.ATTACK, out attBoost);
        bool healedByBonus = this.HasHealSkill() && nyd && attBoost != 0;
        if (healedByBonus)
        {
            attBoost = (attBoost / 10f);
        }
        foreach (var curBoost in stat_boosts)
        {
            // An entry missing from is_procent_stat counts as flat.
            bool is_procent = is_procent_stat.ContainsKey(curBoost.Key) && is_procent_stat[curBoost.Key];
            float buff_plus = 0;
            switch (curBoost.Key)
            {
                case ItemData.ParameterType.ATTACK:
                    // The healer's tenth is applied before the percentage, so 0.5 becomes 0.05 of
                    // attack.
                    buff_plus = is_procent ? attBoost * attack  : attBoost;
                    Data.attack_buff += (int)buff_plus;
                    break;
                case ItemData.ParameterType.DEFENCE:
                    buff_plus = is_procent ? curBoost.Value * defence : curBoost.Value;
                    Data.defence_buff += (int)buff_plus;
                    break;
                case ItemData.ParameterType.SPEED:
                    buff_plus = is_procent ? curBoost.Value * speed : curBoost.Value;
                    Data.speed_buff += (int)buff_plus;
                    break;
                case ItemData.ParameterType.REGEN:
                    buff_plus = is_procent ? curBoost.Value * regen : curBoost.Value;
                    Data.regen_buff += (int)buff_plus;
                    break;
                case ItemData.ParameterType.MAX_HP:
                    buff_plus = is_procent ? curBoost.Value * max_health : curBoost.Value;
                    Data.max_health_buff += (int)buff_plus;
                    UpdateHealthBar();
                    break;
                case ItemData.ParameterType.HP:
                    buff_plus = is_procent ? curBoost.Value * health : curBoost.Value;
                    if (buff_plus > 0)
                    {
                        health += (int)buff_plus;
                    }
                    else if (buff_plus < 0)
                    {
                        ApplyDamage(Math.Abs((int)buff_plus), null);
                    }
                    break;
                default:
                    break;
            }
            buff_plus = (int)buff_plus; // the whole figure the stat took, for its text

            // buff_plus is declared inside the loop, so each delayed callback shows its own
            // entry's amount.
            Common.VoidDelegate OnTimeEnded = () =>
            {
                string eff_add_value2 = curBoost.Key.ToString().ToLower() + "_stat";
                if (buff_plus != 0)
                {
                    SkillEffect.EffectType eff_type2 = (buff_plus > 0) ? SkillEffect.EffectType.BUFF : SkillEffect.EffectType.DEBUFF;
                    Vector3 eff_shift2 = new Vector3(0, -30, 0);

                    ShowEffect(eff_type2, buff_plus, eff_add_value2, true, true, eff_shift2);

                }
            };
            Initializer.WaitForProcedure(timeDelay, OnTimeEnded);
        }
    }

    /// <summary>
    /// Clears the stun counter and removes the static stun text.
    /// </summary>
    public void RemoveStun()
    {
        Data.stun_time = 0;
        RemoveStunEffect();
    }

    /// <summary>
    /// Removes stun and blind texts and destroys every effect tracked in onMonsterEffect.
    /// </summary>
    public void RemoveAllEffects()
    {
        RemoveStunEffect();
        RemoveBlindEffect();
        ClearAllEffects();
    }

    /// <summary>
    /// Applies each of this monster's aura skills to curUnit when curUnit is in reach. curUnit's
    /// aura display is redrawn even when nothing was added.
    /// </summary>
    public void TryCastAura(FieldMonster curUnit)
    {
        foreach (SkillData skill in Data.Skills)
        {
            if (skill.IsAura)
            {
                SkillData auraSkill = skill;
                int distance = FieldUtils.TilesBetweenMonsters(this, curUnit);
                // Reach is 1 tile for AURA_1, 2 for AURA_2 and 6 for any other trigger.
                int auraDistance = auraSkill.trigger == SkillData.TriggerType.AURA_1 ? 1 : (auraSkill.trigger == SkillData.TriggerType.AURA_2 ? 2 : 6);
                SkillData.ModifierType auraModifier = auraSkill.modifier;
                SkillData.ModifierType auraTargetModifier = auraSkill.target_modifier;
                bool isEnemyCaster = Data.Owner == MonsterData.OwnerType.ENEMY;
                // For an enemy caster, FRIENDS and ENEMIES swap meaning. When no target modifier
                // is set (the enum's default value) the modifier is mirrored; otherwise the target
                // modifier is mirrored.
                if (isEnemyCaster)
                {
                    if (auraTargetModifier == default(SkillData.ModifierType))
                    {
                        if (auraModifier == SkillData.ModifierType.ENEMIES)
                        {
                            auraModifier = SkillData.ModifierType.FRIENDS;
                        }
                        else if (auraModifier == SkillData.ModifierType.FRIENDS)
                        {
                            auraModifier = SkillData.ModifierType.ENEMIES;
                        }
                    }
                    else if (auraTargetModifier == SkillData.ModifierType.ENEMIES)
                    {
                        auraTargetModifier = SkillData.ModifierType.FRIENDS;
                    }
                    else if (auraTargetModifier == SkillData.ModifierType.FRIENDS)
                    {
                        auraTargetModifier = SkillData.ModifierType.ENEMIES;
                    }
                }
                if (distance <= auraDistance)
                {
                    // The unit must carry the aura's modifier and, unless the target modifier is
                    // NO, that one too.
                    bool hasModifier = curUnit.DataModifiers.Contains(auraModifier);
                    bool hasTargetModifier = curUnit.DataModifiers.Contains(auraTargetModifier) || auraTargetModifier == SkillData.ModifierType.NO;
                    // Bosses are skipped for auras whose bossChance is exactly 0.
                    bool bossImmune = curUnit is BossMonster && auraSkill.bossChance == 0f;
                    if (hasModifier && hasTargetModifier && !bossImmune)
                    {
                        AuraData newAura = new AuraData(this, auraSkill.AuraSkill);
                        curUnit.ActAuras.Add(newAura);
                    }
                }
            }
        }
        curUnit.RedrawAuras();
    }

    /// <summary>
    /// Starts a strike, and a stunned or dead monster ends its turn at once. With no explicit
    /// target, army units take the player's chosen target (checked by CheckForHitting) or pick one,
    /// and enemies pick an army unit. The chosen target is used without a null check, so one must
    /// exist. Only the main target fires the strike event and can return damage.
    /// </summary>
    public virtual void Strike(FieldMonster monsterToStrike = null, bool counter_attack = false)
    {
        bool isAlive = health > 0;
        if (!CanStrike || !isAlive)
        {
            fireEventStriked(false);
            return;
        }
        FieldMonster mainTarget = null;
        if (monsterToStrike == null)
        {
            if (this is ArmyMonster)
            {
                mainTarget = MonsterActionBehaviour<TargetBehaviour>.instance.hasTarget
                    ? (this as ArmyMonster).CheckForHitting(MonsterActionBehaviour<TargetBehaviour>.instance.monsterToHit)
                    : (this as ArmyMonster).GetEnemyToHit();
            }
            else if (this is EnemyMonster)
            {
                mainTarget = (this as EnemyMonster).GetArmyUnitToHit();
            }
        }
        else
        {
            mainTarget = monsterToStrike;
            if (counter_attack)
            {
                // Remember the monster being countered, so fireEventStriked reports its index and
                // ShowImpactEffect does not let it counter back.
                counter_att_ind = FieldController.instance.FightingMonstersStash.IndexOf(monsterToStrike);
            }
        }
        List<SkillData.SkillType> target_immunities = mainTarget.Data.Immunities();
        List<SkillData.ModifierType> target_modifiers = mainTarget.GetEnemyModifiers(Data.Owner);
        // Mass attack comes back as (fraction of attack, number of extra targets).
        Vector2 massAttack = Data.GetMassAttackProcentAndTargets(SkillData.TriggerType.ATTACK, target_modifiers, target_immunities);
        float massAttackProcent = massAttack.x;
        int massTargetsCount = (int)massAttack.y;
        List<FieldMonster> strikeTargets = new List<FieldMonster>();
        strikeTargets.Add(mainTarget);
        if (massAttackProcent > 0 && massTargetsCount > 0)
        {
            ArrayList enemiesInRange = new ArrayList();
            if (this is ArmyMonster)
            {
                enemiesInRange = new ArrayList((this as ArmyMonster).EnemiesInRange);
            }
            else if (this is EnemyMonster)
            {
                enemiesInRange = new ArrayList((this as EnemyMonster).EnemiesInRange);
            }
            enemiesInRange.Remove(mainTarget);
            // Extra targets are the first entries of EnemiesInRange apart from the main target.
            // Mass attack (0.5, 2) with four others in range hits the main target at full attack
            // and the first two others at half.
            massTargetsCount = Math.Min(enemiesInRange.Count, massTargetsCount);
            for (int i = 0; i < massTargetsCount; i++)
            {
                FieldMonster additionalTarget = enemiesInRange[i] as FieldMonster;
                strikeTargets.Add(additionalTarget);
            }
        }
        foreach (FieldMonster curTarget in strikeTargets)
        {
            // Y is negated because rows grow downward on screen.
            Vector3 strikeVector = new Vector3(curTarget.Coords.x - Coords.x, -(curTarget.Coords.y - Coords.y), 0);
            float attackMult = (curTarget == mainTarget) ? 1 : massAttackProcent;
            ShowStrikeEffect(strikeVector, curTarget, null, curTarget == mainTarget, attackMult, curTarget == mainTarget);
        }
    }

    /// <summary>
    /// Runs once; isDead blocks re-entry. It marks the monster dead, refreshes tile effects, shows
    /// floor blood, resets its combat state and broadcasts the death before fading out. Non-bosses
    /// fade out and grow over 0.27 s. After 0.28 s, size-1 objects go back to the pool and larger
    /// ones are destroyed, with alpha and scale restored for reuse.
    /// </summary>
    public virtual void Death(FieldMonster killer = null, bool on_summon_ended = false)
    {
        if (isDead)
        {
            return;
        }
        // A strike still running with no killer is ended here so the fight sequence continues.
        if (isStriking && killer == null)
        {
            fireEventStriked(true);
        }
        // An enemy dying mid-move still signals the end of the move.
        if (isMoving)
        {
            isMoving = false;
            if (this is EnemyMonster)
            {
                FieldController.instance.SignalMoveEnded();
            }
        }
        // Marked dead before the footprint refresh, so tiles updating their effects see the
        // monster as gone.
        isDead = true;
        UpdateOccupiedTiles();
        foreach (Vector2 occupiedTile in occupiedTiles)
        {
            Vector2 occupiedTileCopy = occupiedTile;
            Tile tile = FieldCreator.instance.FieldTiles.Find(x => x.Coords == occupiedTileCopy);
            if (tile != null)
            {
                tile.UpdateEffects();
            }
        }
        if (monsterBubble != null)
        {
            monsterBubble.HideNDestroy();
        }
        SkillEffect.EffectType floorBloodEffect = Data.GetFloorBloodEffect();
        if (floorBloodEffect != SkillEffect.EffectType.NULL)
        {
            ShowEffect(floorBloodEffect);
        }
        RemoveBlindEffect();
        RemoveStunEffect();
        // Only FightingMonsters is pruned here; FightingMonstersStash is left as it is.
        FieldController.instance.FightingMonsters.Remove(this);
        Data.stun_time = 0;
        if (Data.hasActiveSkill)
        {
            Data.getActiveSkill().activateTurns = -1;
        }
        reborned_count = 0;
        // Stun, active-skill timer, reborn count and buffs are reset, since pooled objects are
        // reused.
        Data.ResetBuffsAndHealth(false);
        FieldController.instance.BroadcastMonsterDead(this);
        bool isBoss = this is BossMonster;
        // BossMonster is expected to override Death. Reaching the base version destroys the boss
        // at once and logs an error.
        if (isBoss)
        {
            UnityEngine.Object.Destroy(gameObject);
            Debug.LogError(base.name + " is boss! Overrided function Death can't call base function!!!");
        }
        else
        {
            Vector3 scale = transform.localScale;
            HOTween.To(Image, 0.27f, new TweenParms().Prop("alpha", 0));
            HOTween.To(monsterShadow, 0.27f, new TweenParms().Prop("alpha", 0));
            HOTween.To(monsterAura, 0.27f, new TweenParms().Prop("alpha", 0));
            HOTween.To(leftPvpInfoIcon, 0.27f, new TweenParms().Prop("alpha", 0));
            HOTween.To(infoIcon, 0.27f, new TweenParms().Prop("alpha", 0));
            HOTween.To(transform, 0.27f, new TweenParms().Prop("localScale", scale * 1.8f));
            MonsterHealthBar.gameObject.SetActive(false);
            // Restores every faded value, because pooled objects come back as fresh monsters.
            Common.VoidDelegate OnFadeEnded = () =>
            {
                if (Data.size < 2)
                {
                    InstantiateHelper.instance.PushFieldMonster(gameObject);
                }
                else
                {
                    UnityEngine.Object.Destroy(gameObject);
                }
                Image.alpha = 1;
                monsterShadow.alpha = 1;
                monsterAura.alpha = 1;
                infoIcon.alpha = 1;
                leftPvpInfoIcon.alpha = 1;
                transform.localScale = scale;
            };
            // 0.28 s is just after the 0.27 s fade, so the tweens have finished before the reset.
            Initializer.WaitForProcedure(0.28f, OnFadeEnded);
        }
        // Captured monsters report their death to the capture window.
        if (Data.captured_on_level)
        {
            CaptureInfoWindow.CapturedMonsterDead(Data);
        }
    }

    /// <summary>
    /// Starts the active skill for activeTurns turns; newTurn counts them down and the stats are
    /// boosted while the count is above 0. It clears activeSkillAvailable, so further calls return
    /// early. Aura skills make the controller recompute auras.
    /// </summary>
    public void activateSkill()
    {
        if (!Data.hasActiveSkill || !activeSkillAvailable)
        {
            return;
        }
        Data.getActiveSkill().activateTurns = Data.getActiveSkill().activeTurns;
        activeSkillAvailable = false;
        if (Data.getActiveSkill().IsAura)
        {
            FieldController.instance.UpdateAuras(true);
        }
        UpdateInfoIcon();
        ShowEffect(SkillEffect.EffectType.STAT_BOOST, 0, string.Empty, false, true);
    }

    /// <summary>
    /// Swaps Data for the form named by secondFormId and points the new form back at the current
    /// id, so the next call switches back. Owner, real id, buffs and the highest Exp carry over,
    /// and the health ratio is kept: 60/120 on a form with a new max of 200 gives 100. Start
    /// re-initialises the health bar and the strike effect.
    /// </summary>
    public void SwitchToNextForm()
    {
        if (Data.secondFormId == -1)
        {
            return;
        }
        float hpPercent = (float)health / (float)max_health;
        // Finish any running image tween before re-initialising.
        HOTween.Complete(Image);
        MonsterData.OwnerType ownerType = Data.Owner;
        MonsterData nextFormData = MonsterDataHelper.GetMonsterDataById(Data.secondFormId, true);
        nextFormData.secondFormId = Data.monster_id;
        nextFormData.real_id = Data.real_id;
        originalExp = Math.Max(Data.Exp, originalExp);
        nextFormData.Exp = originalExp;
        nextFormData.max_health_buff = Data.max_health_buff;
        nextFormData.attack_buff = Data.attack_buff;
        nextFormData.defence_buff = Data.defence_buff;
        nextFormData.range_buff = Data.range_buff;
        nextFormData.regen_buff = Data.regen_buff;
        nextFormData.speed_buff = Data.speed_buff;
        Data = nextFormData;
        Data.Owner = ownerType;
        Start();
        // Restores the health ratio after Start, because max_health now comes from the new form.
        health = (int)(max_health * hpPercent);
        InitEnemiesInRange();
        ShowEffect(SkillEffect.EffectType.TRANSFORM);
        SoundManager.Play("skl_transform");
        SetFastChosen(false);
    }

	/// <summary>
	/// Snapshot of the six live stats, used by TrySwapStats.
	/// </summary>
	public Dictionary<ItemData.ParameterType, float> GetStats()
	{
		return new Dictionary<ItemData.ParameterType, float>()
		{
			{ItemData.ParameterType.ATTACK, attack},
			{ItemData.ParameterType.DEFENCE, defence},
			{ItemData.ParameterType.SPEED, speed},
			{ItemData.ParameterType.REGEN, regen},
			{ItemData.ParameterType.HP, health},
			{ItemData.ParameterType.MAX_HP, max_health}
		};
	}

	public List<SkillData.ModifierType> GetEnemyModifiers(MonsterData.OwnerType enemy_owner)
    {
        return Data.GetEnemyModifiers(enemy_owner);
    }

    /// <summary>
    /// Copy of this monster's modifiers. When it belongs to enemy_owner's side, ENEMIES is replaced
    /// by FRIENDS.
    /// </summary>
    public List<SkillData.ModifierType> GetFriendModifiers(MonsterData.OwnerType enemy_owner)
    {
        List<SkillData.ModifierType> result_modifiers = DataModifiers.ConvertAll(modif => modif);

        if (Data.Owner == enemy_owner)
        {
            result_modifiers.Add(SkillData.ModifierType.FRIENDS);
            result_modifiers.Remove(SkillData.ModifierType.ENEMIES);
        }

        return result_modifiers;
    }

	/// <summary>
	/// The base version logs and returns an empty list. Chain and cleave attacks call it on the
	/// struck monster, so that monster's subclass decides who is near.
	/// </summary>
	public virtual ArrayList GetMonstersInRange(int range)
    {
        Debug.LogWarning("GetMonstersInRange NOT OVERRIDED!");
        return new ArrayList();
    }

    /// <summary>
    /// Every other living army unit and enemy within range tiles of this one, army units first.
    /// </summary>
    public ArrayList GetAllMonstersinRange(int range)
    {
        ArrayList monstersInRange = new ArrayList();
        foreach (ArmyMonster armyMon in FieldArmyController.instance.ArmyUnits)
        {
            int distance = FieldUtils.TilesBetweenMonsters(this, armyMon);
            bool destroyedOrNull = armyMon == null || armyMon.gameObject == null;
            if (distance <= range && armyMon != this && !destroyedOrNull)
            {
                monstersInRange.Add(armyMon);
            }
        }
        foreach (EnemyMonster enMon in FieldController.instance.EnemyMonsters)
        {
            int distance = FieldUtils.TilesBetweenMonsters(this, enMon);
            bool destroyedOrNull = enMon == null || enMon.gameObject == null;
            if (distance <= range && enMon != this && !destroyedOrNull)
            {
                monstersInRange.Add(enMon);
            }
        }

        return monstersInRange;
    }

    /// <summary>
    /// Free tiles within 1 tile of any footprint tile, excluding tiles with field items or camps. A
    /// tile next to two footprint tiles is added once for each, so it appears more often in the
    /// result.
    /// </summary>
    public virtual List<Tile> GetEmptyTilesNear()
    {
        List<Tile> result = new List<Tile>();
        UpdateOccupiedTiles();
        foreach (Vector2 occupiedTile in occupiedTiles)
        {
            Vector2 occupiedTileCopy = occupiedTile;
            result.AddRange(
            FieldCreator.instance.FieldTiles.FindAll(delegate(Tile curTile)
            {
                // Tile coordinates are built as (row, column).
                Vector2 curCoords = new Vector2(curTile.row, curTile.column);
                bool closeEnough = FieldUtils.Distance(occupiedTileCopy, curCoords) <= 1;
                bool free = !FieldUtils.TileIsOccupied(curCoords);
                bool fieldItemExists = FieldUtils.HasFieldItemOnTile(curCoords);
               
                bool campItemExists = FieldUtils.HasCampOnTile(curCoords);
                return closeEnough && free && !fieldItemExists && !campItemExists;
            })
            );
        }

        return result;
    }

    /// <summary>
    /// True if any footprint tile is within range of coord.
    /// </summary>
    public bool CoordsInRange(Vector2 coord)
    {
        UpdateOccupiedTiles();
        foreach (Vector2 occupiedTile in occupiedTiles)
        {
            if (FieldUtils.Distance(occupiedTile, coord) <= range)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A random free neighbour tile, ignoring tiles past a declared end row. With behind, only
    /// tiles whose x is not greater than this monster's count. Returns Vector2.zero when none is
    /// free, and CheckTrySummon treats that as no tile.
    /// </summary>
    public Vector2 GetRandomNeighboorCoords(bool behind = false)
    {
        Vector2 result = Vector2.zero;
        List<Tile> freeNearbyTiles = GetEmptyTilesNear().FindAll(x => !(FieldCreator.instance.endDeclared && x.Coords.x > FieldCreator.instance.endRow));
        if (behind)
        {
            freeNearbyTiles = freeNearbyTiles.FindAll(x => x.Coords.x <= Coords.x);
        }
        if (freeNearbyTiles.Count > 0)
        {
            int randIndex = UnityEngine.Random.Range(0, freeNearbyTiles.Count);
            Vector2 returnCoords = freeNearbyTiles[randIndex].Coords;
            result = returnCoords;
        }
        return result;
    }


    /// <summary>
    /// The eight cells around Coords, truncated to ints; bounds are not checked.
    /// </summary>
    public List<Vector2> NeighboorCoords()
    {
        int x = (int)Coords.x;
        int y = (int)Coords.y;
        Vector2 up = new Vector2(x, y-1);
        Vector2 down = new Vector2(x, y + 1);
        Vector2 left = new Vector2(x-1, y);
        Vector2 right = new Vector2(x+1, y);
        Vector2 upLeft = new Vector2(x - 1, y - 1);
        Vector2 downLeft = new Vector2(x - 1, y + 1);
        Vector2 upRight = new Vector2(x + 1, y - 1);
        Vector2 downRight = new Vector2(x + 1, y + 1);
        Vector2[] array = new Vector2[] { up, down, left, right, upLeft, downLeft, upRight, downRight };
        return new List<Vector2>(array);
    }

    /// <summary>
    /// Footprint tile closest to other_coords by straight-line distance; size-1 monsters return
    /// Coords. Ties keep the first tile in footprint order.
    /// </summary>
    public Vector2 GetNearestCoords(Vector2 other_coords)
    {
        if (Data.size == 1)
        {
            return Coords;
        }
        // The footprint may not be built before the monster is started.
        if (!started)
        {
            UpdateOccupiedTiles();
        }
        Vector2 nearestCoords = occupiedTiles[0];
        float nearestDist = Vector2.Distance(other_coords, nearestCoords);
        for (int i = 0; i < occupiedTiles.Count; i++)
        {
            float dist = Vector2.Distance(other_coords, occupiedTiles[i]);
            if (dist < nearestDist)
            {
                nearestCoords = occupiedTiles[i];
                nearestDist = dist;
            }
        }

        return nearestCoords;
    }

    /// <summary>
    /// Comparison for List.Sort by health ratio, ascending, so the most hurt monster comes first.
    /// </summary>
    public static int SortByDamagePercent(FieldMonster mon_1, FieldMonster mon_2)
    {
        float mon_1_hp = (float)mon_1.health / (float)mon_1.max_health;
        float mon_2_hp = (float)mon_2.health / (float)mon_2.max_health;

        if (mon_1_hp < mon_2_hp)
        {
            return -1;
        }
        else if (mon_1_hp > mon_2_hp)
        {
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// True if an own skill or an applied aura heals on ATTACK.
    /// </summary>
    public bool HasHealSkillOnAttack()
    {
        bool has_own_skill = Data.Skills.FindAll(skill => skill.skill_type == SkillData.SkillType.HEALING && skill.trigger == SkillData.TriggerType.ATTACK).Count > 0;
        bool has_aura_skill = false;

        foreach (AuraData aura in ActAuras)
        {
            if (aura.AuraSkill.skill_type == SkillData.SkillType.HEALING && aura.AuraSkill.trigger == SkillData.TriggerType.ATTACK)
            {
                has_aura_skill = true;
                break;
            }
        }
        return has_own_skill || has_aura_skill;
    }

    /// <summary>
    /// True if an own skill or an applied aura heals on any trigger. Buff uses this to cut attack
    /// gains to a tenth.
    /// </summary>
    public bool HasHealSkill()
    {
        bool has_own_skill = Data.Skills.FindAll(skill => skill.skill_type == SkillData.SkillType.HEALING).Count > 0;
        bool has_aura_skill = false;

        foreach (AuraData aura in ActAuras)
        {
            if (aura.AuraSkill.skill_type == SkillData.SkillType.HEALING)
            {
                has_aura_skill = true;
                break;
            }
        }
        return has_own_skill || has_aura_skill;
    }

    public bool hasAuraSkill()
    {
        return Data.Skills.Find(x => x.IsAura) != null;
    }

    /// <summary>
    /// Army monsters use their cached EnemiesInRange; enemies rebuild theirs first.
    /// </summary>
    public bool HasEnemiesInRange()
    {
        if (this == null)
        {
            return false;
        }
        if (this is ArmyMonster)
        {
            return (this as ArmyMonster).EnemiesInRange.Count > 0;
        }
        if (this is EnemyMonster)
        {
            (this as EnemyMonster).InitEnemiesInRange();
            return (this as EnemyMonster).EnemiesInRange.Count > 0;
        }
        return false;
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so this reads: enemies in range, or an on-attack heal
    /// skill with someone to heal.
    /// </summary>
    public bool CanBeInFight()
    {
        return HasEnemiesInRange() || HasHealSkillOnAttack() && HasHealTarget();
    }

    /// <summary>
    /// The blur copies take the new RGB with alpha 0 so they stay hidden until a lunge, and the
    /// cached ImageColor is refreshed for the strike flash.
    /// </summary>
    public override void applyColorTint(Color color)
    {
        base.applyColorTint(color);
        if (BlurEffect_1 != null)
        {
            BlurEffect_1.GetComponent<UISprite>().color = new Color(Image.color.r, Image.color.g, Image.color.b, 0);
        }
        if (BlurEffect_2 != null)
        {
            BlurEffect_2.GetComponent<UISprite>().color = new Color(Image.color.r, Image.color.g, Image.color.b, 0);
        }
        InitImageColor();
    }

    /// <summary>
    /// Finds the ally to heal. The target modifiers come from this monster's active HEALING skills
    /// for the trigger. It then returns the monster on this monster's side within range that
    /// matches them and has the lowest health ratio, or null.
    /// </summary>
    public FieldMonster GetHealTarget(SkillData.TriggerType trigger)
    {
        List<SkillData.SkillType> this_immunities = Data.Immunities();
        List<SkillData.ModifierType> heal_modifiers = new List<SkillData.ModifierType>();
        heal_modifiers.Add(SkillData.ModifierType.FRIENDS);
        List<SkillData.ModifierType> target_modifiers = Data.GetActiveSkillsModifiers(SkillData.SkillType.HEALING, trigger, heal_modifiers, this_immunities);
        // On the enemy side FRIENDS is swapped for ENEMIES; on the player side ENEMIES is swapped
        // for FRIENDS.
        if (Data.Owner == MonsterData.OwnerType.ENEMY)
        {
            target_modifiers.Remove(SkillData.ModifierType.FRIENDS);
            target_modifiers.Add(SkillData.ModifierType.ENEMIES);
        }
        else if (Data.Owner == MonsterData.OwnerType.PLAYER)
        {
            target_modifiers.Remove(SkillData.ModifierType.ENEMIES);
            target_modifiers.Add(SkillData.ModifierType.FRIENDS);
        }

		FieldMonster minHPTarget = MonsterInRangeWithHpProcent(target_modifiers, Data.Owner);

		return minHPTarget;
    }

    /// <summary>
    /// Runs again after every transform and form switch. It resets HealedThisTurn and marks the
    /// strike effect for reload.
    /// </summary>
    public override void Start()
    {
        base.Start();
        // Integer division: a max_health of 300 passes 3.
        int maxHpCount = max_health / 84;
        MonsterHealthBar.Init(maxHpCount, Data.size);
        SetHealthBarOnPosition();
        MonsterHealthBar.gameObject.SetActive(false);
        MonsterHealthBar.gameObject.SetActive(true);
        UpdateHealthBar();
        HealedThisTurn = false;
        strikeEffectReset = true;
    }

	/// <summary>
	/// Re-places the health bar whenever the picture is resized.
	/// </summary>
	protected override void ResizePicture()
	{
		base.ResizePicture();
		SetHealthBarOnPosition();
	}

	/// <summary>
	/// Puts the bar HEALTH_BAR_SHIFT above the image top, using the image's y scale as its height.
	/// </summary>
	public void SetHealthBarOnPosition()
    {
        float image_add_y = Image.transform.localScale.y;
        float healthbarY = Image.transform.localPosition.y + image_add_y + HEALTH_BAR_SHIFT;
        Vector3 barAddPosition = new Vector3(MonsterHealthBar.transform.localPosition.x, healthbarY, MonsterHealthBar.transform.localPosition.z);
        MonsterHealthBar.transform.localPosition = barAddPosition;

    }

    /// <summary>
    /// Lowers health by _damage, plays the attacker's hit sound and effect, and handles death. Dead
    /// monsters and negative damage are ignored.
    /// </summary>
    protected virtual void ApplyDamage(int _damage, FieldMonster attackMonster, bool showAttackedEffect = true)
    {
        if (isDead)
        {
            return;
        }
        if (_damage < 0)
        {
            Debug.LogWarning(base.name+ " recieved " + _damage);
            return;
        }

        // Whether health was above the low-HP line before the hit, so LOW_HP shows only on the hit
        // that crosses it. If the line were 0.3 of 200 (60), going from 80 to 50 shows it and from
        // 50 to 40 does not.
        bool had_low_hp_skill = (Data.GetLowHpSkillCount() > 0 && (health > Constants.LOW_HP_PERCENT * max_health));

        health = Mathf.Max(0, health - _damage);

        // The attacker's hit sound plays only when its effect names one.
        if (attackMonster != null && attackMonster.strikeEffect!= null &&
            attackMonster.strikeEffect.sound_hit_name != string.Empty)
        {
            SoundManager.Play(attackMonster.strikeEffect.sound_hit_name);
        }


        if (attackMonster != null)
        {
            SkillEffect.EffectType attackEffect = attackMonster.strikeEffect.GetAttackEffectType();
            if (attackEffect != SkillEffect.EffectType.NULL)
            {
                ShowEffect(attackEffect);
            }
        }

        if (health <= 0)
        {
            // A DEATH transform is tried first.
            bool died_from_transform = CheckCanTransform(SkillData.TriggerType.DEATH, attackMonster);

            List<SkillData.ModifierType> attackerModifiers = (attackMonster != null) ?
                attackMonster.GetEnemyModifiers(Data.Owner) : null;

            // A transform swaps in freshly loaded data, so DEATH bonuses such as reborn are
            // skipped.
            if (!died_from_transform)
            {
                ApplyBonuses(SkillData.TriggerType.DEATH, attackerModifiers);
            }
            
            if (attackMonster != null)
            {
                // Killer follow-ups in order: this monster's DEATH steal, then the killer's KILL
                // steal, KILL bonuses, transform, swap and area damage, then this monster's push
                // back, blind and hypnosis against the killer.
                ApplyStealBonuses(SkillData.TriggerType.DEATH, 0, attackMonster);
                attackMonster.ApplyStealBonuses(SkillData.TriggerType.KILL, _damage, this);
                attackMonster.ApplyBonuses(SkillData.TriggerType.KILL);
                attackMonster.CheckCanTransform(SkillData.TriggerType.KILL, this);
                attackMonster.TrySwapStats(SkillData.TriggerType.KILL, this);
                attackMonster.TryMakeAreaDamage(SkillData.TriggerType.KILL, this, (int)attackMonster.AttackAgainst(this));
                TryPushBack(SkillData.TriggerType.DEATH, attackMonster);
                TryBlind(SkillData.TriggerType.DEATH, attackMonster);
                Vector2 hypnoseTurnsAndMaxStars = GetHypnoseTurnsAndMaxStars(SkillData.TriggerType.DEATH, attackMonster);
                int hypnoTurns = (int)hypnoseTurnsAndMaxStars[0];
                int hypnoMaxStars = (int)hypnoseTurnsAndMaxStars[1];
                // Hypnosis needs positive turns and a killer whose rarity is at least the skill's
                // max stars. Max stars 3 hypnotises rarity 3 or 4, but not 2.
                bool hasHypno = hypnoTurns > 0 && !(hypnoMaxStars > (int)attackMonster.Data.rarity);
                if (hasHypno)
                {
                    attackMonster.Hypnose(Data.Owner, hypnoTurns);
                }
            }
        }

        // Checked again because a reborn from the DEATH bonuses, or a transform, can leave the
        // monster with health.
        if (health <= 0)
        {
            //Animations Stopping

            if (isStriking)
            {
                HOTween.Complete (transform);
                HOTween.Complete (transform);
            }

            // Death order: own explosion, Death, NPC list removal, then the killer's KILL summon.
            TryMakeAreaDamage(SkillData.TriggerType.DEATH, attackMonster, _damage);
            Death(attackMonster);
            if (isNPC)
            {
                FieldController.instance.npcMonsters.Remove(this);
            }
            // Runs after Death, so the summon sees the victim already dead.
            if (attackMonster != null)
            {
                attackMonster.CheckTrySummon(SkillData.TriggerType.KILL, this);
            }
        }
        else
        {
            // A surviving monster shows its blood effect.
            SkillEffect.EffectType effectType = Data.GetBloodEffect();
            if (effectType != SkillEffect.EffectType.NULL)
            {
                ShowEffect(effectType);
            }
            if (had_low_hp_skill)
            {
                if (health <= Constants.LOW_HP_PERCENT * max_health)
                {
                    ShowEffect(SkillEffect.EffectType.LOW_HP);
                }
            }
        }
    }

    /// <summary>
    /// Transforms either the enemy (ATTACK, UNDER_ATTACK) or this monster (DEATH, KILL,
    /// FRIEND_DEATH). Callers pass only these triggers, and a non-null enemy for the first two.
    /// Returns true only when a transform with a positive id and positive turns was requested.
    /// </summary>
    private bool CheckCanTransform(SkillData.TriggerType _trigger, FieldMonster enemy)
    {
        Vector2 result = Vector2.zero;
        FieldMonster transformTo_Target = null;
        if (_trigger == SkillData.TriggerType.ATTACK || _trigger == SkillData.TriggerType.UNDER_ATTACK)
        {
            transformTo_Target = enemy;
        }
        else if (_trigger == SkillData.TriggerType.DEATH
            || _trigger == SkillData.TriggerType.KILL
            || _trigger == SkillData.TriggerType.FRIEND_DEATH)
        {
            transformTo_Target = this;
        }

        // The transform goes ahead when the one transformed is this monster or a moving enemy, and
        // it has no positive ANTI_TRANSFORM bonus.
        bool noAntiTransform = (transformTo_Target.Data.moving || transformTo_Target == this)
        && transformTo_Target.Data.GetActiveBonus(0, SkillData.SkillType.ANTI_TRANSFORM, SkillData.TriggerType.NO,
            transformTo_Target.DataModifiers.ConvertAll(modif => modif),
            transformTo_Target.Data.Immunities(), transformTo_Target is BossMonster) <= 0;
        if (!noAntiTransform)
        {
            return false;
        }
        if (transformTo_Target != null)
        {
            List<SkillData.ModifierType> target_modifiers = transformTo_Target.GetEnemyModifiers(Data.Owner);
            result = Data.GetTransformIdAndTurns(_trigger, target_modifiers, transformTo_Target.Data.Immunities(), transformTo_Target is BossMonster);
        }
        int transformMonsterId = (int)result[0];
        int turnsToTransform = (int)result[1];
        
        // Summoned monsters never transform.
        if (turnsToTransform > 0 && turns_before_unsummon == -1)
        {
            // An id of -1 means copy the enemy's monster id.
            if (transformMonsterId == -1 && enemy != null)
            {
                transformMonsterId = enemy.Data.monster_id;
            }
            if (transformMonsterId > 0 && transformTo_Target != null)
            {
                // The health ratio is kept except on DEATH, where the new form keeps the health
                // loaded with its data.
                transformTo_Target.TransformTo(transformMonsterId, turnsToTransform, _trigger != SkillData.TriggerType.DEATH);
            }
        }

        return (transformTo_Target != null && turnsToTransform > 0 && transformMonsterId > 0);
    }

    /// <summary>
    /// Keeps the longer stun: 1 turn left plus 3 new gives 3. STUN shows only when the monster was
    /// not stunned, and 0 turns changes nothing.
    /// </summary>
    protected void ApplyStun(int stun_turns)
    {
        bool shouldShowEffect = (Data.stun_time == 0 && stun_turns > 0);
        Data.stun_time = Math.Max(Data.stun_time, stun_turns);
        if (shouldShowEffect)
        {
            ShowEffect(SkillEffect.EffectType.STUN);
        }
    }

    /// <summary>
    /// Summons the monster named by this monster's skill for the trigger; an id of 0 means none.
    /// The new monster gets this monster's inborn modifiers, a lifetime and range data. If it has
    /// enemies in range, it joins both fight lists.
    /// </summary>
    private void CheckTrySummon(SkillData.TriggerType trigger, FieldMonster otherMonster = null)
    {
        if (monsterTerminated)
        {
            return;
        }

        // KILL summons need a moving victim.
        if (trigger == SkillData.TriggerType.KILL && otherMonster != null && !otherMonster.Data.moving)
        {
            return;
        }

        List<SkillData.ModifierType> otherMonsterModifiers = (otherMonster != null) ?
                otherMonster.GetEnemyModifiers(Data.Owner) : new List<SkillData.ModifierType>();
        Vector2 result = Data.GetSummonIdAndTurns(trigger, otherMonsterModifiers, Data.Immunities(), otherMonster is BossMonster);
        int summonMonsterId = (int)result[0];
        // One more than the skill's turns. 2 becomes 3, and BroadcastEndTurn removes the summon at
        // the third end of turn after it appears.
        int summonTurns = (int)result[1] + 1;

        if (summonMonsterId != 0)
        {
            MonsterData summonableMonster = MonsterDataHelper.GetMonsterDataById(summonMonsterId);
            summonableMonster.ApplyInbornModifiers(Data.inbornModificator);
            FieldMonster summonedMonster = null;
            Vector2 summonedTileCoords = Vector2.zero;

            // On KILL or FRIEND_DEATH the summon takes the other monster's tile. Otherwise, or
            // with no other monster, it goes to a random free neighbour, and only behind this
            // monster on the first map level.
            if (trigger == SkillData.TriggerType.KILL || trigger == SkillData.TriggerType.FRIEND_DEATH)
            {
                if (otherMonster != null)
                {
                    summonedTileCoords = otherMonster.Coords;
                }
                else
                {
                    summonedTileCoords = GetRandomNeighboorCoords((UserDataStorage.currentLevel.mapLevel == MapLevelDataObscured.FirstLevel));
                }
            }
            else
            {
                summonedTileCoords = GetRandomNeighboorCoords((UserDataStorage.currentLevel.mapLevel == MapLevelDataObscured.FirstLevel));
            }
            // Rounded because Coords can hold the half-tile center of a larger monster.
            summonedTileCoords = new Vector2(Mathf.Round(summonedTileCoords.x),Mathf.Round(summonedTileCoords.y));

            // Skipped when the tile is this monster's own, the zero "no tile" value, or occupied.
            if (summonedTileCoords != Coords && summonedTileCoords != Vector2.zero && !FieldUtils.TileIsOccupied(summonedTileCoords))
            {
                // Same tile-to-screen mapping as UpdateTiles: 99 × 73 units per tile, with row 5
                // at y 0.
                Vector3 summonedTilePosition = new Vector3(99 * (summonedTileCoords.x - 1), 73 * (5 - summonedTileCoords.y), -1);
                if (Data.Owner == MonsterData.OwnerType.ENEMY)
                {
                    summonedMonster = FieldCreator.instance.PlaceMonster(summonableMonster, summonedTilePosition, summonedTileCoords, true);
                }
                else
                {
                    summonedMonster = FieldArmyController.instance.PlaceArmyUnit(summonedTileCoords, summonableMonster, true);
                }
                
                summonedMonster.turns_before_unsummon = summonTurns;
                summonedMonster.Start();
                if (Data.Owner == MonsterData.OwnerType.ENEMY)
                {
                    (summonedMonster as EnemyMonster).InitEnemiesInRange();
                }
                else
                {
                    (summonedMonster as ArmyMonster).InitEnemiesInRange();
                    // Player summons are recorded as summoned on the level and then check field
                    // items and runes on their tile.
                    UserDataStorage.AddSummonedOnLevelMonster(summonedMonster.Data);
                }
                if (Data.Owner == MonsterData.OwnerType.PLAYER)
                {
                    (summonedMonster as ArmyMonster).CheckFieldItems();
                    (summonedMonster as ArmyMonster).CheckRunes();
                }
                if (summonedMonster.HasEnemiesInRange())
                {
                    FieldController.instance.FightingMonsters.Add(summonedMonster);
                    FieldController.instance.FightingMonstersStash.Add(summonedMonster);
                }
                if (trigger == SkillData.TriggerType.KILL || UserDataStorage.currentLevel.mapLevel == MapLevelDataObscured.FirstLevel)
                {
                    summonedMonster.ShowEffect(SkillEffect.EffectType.TRANSFORM);
                }
                summonedMonster.applyColorTint(UserDataStorage.currentLevel.tempMonsterTint);
                if (UserDataStorage.Level < 3)
                {
                    TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.MONSTER_SUMMONED);
                }
                // Expects a tile at the summon coordinates; Find's result is used directly.
                FieldCreator.instance.FieldTiles.Find(x => x.Coords == summonedTileCoords).UpdateEffects();
                SoundManager.Play("skl_summon");
            }
        }
    }

    /// <summary>
    /// Asks the HYPNOSES skill twice with base 1: once for the number of turns and once, with the
    /// extra flag, for the most stars a target may have. Returns (turns, maxStars).
    /// </summary>
    private Vector2 GetHypnoseTurnsAndMaxStars(SkillData.TriggerType trigger, FieldMonster hypno_target)
    {
        List<SkillData.ModifierType> target_modifiers = hypno_target.GetEnemyModifiers(Data.Owner);
        int hypnoTurns = (int)Data.GetActiveBonus(1, SkillData.SkillType.HYPNOSES, trigger, target_modifiers, hypno_target.Data.Immunities(), hypno_target is BossMonster);
        int hypnoMaxStars = (int)Data.GetActiveBonus(1, SkillData.SkillType.HYPNOSES, trigger, target_modifiers, hypno_target.Data.Immunities(), hypno_target is BossMonster, true);
        return new Vector2(hypnoTurns, hypnoMaxStars);
    }

    /// <summary>
    /// Finds every stat where swap_monster is strictly higher and lets the skill choose which of
    /// them to swap. This monster is buffed by each chosen difference and the other debuffed by the
    /// same amount: 80 attack against 120 gives +40 here and -40 there. Buff's healer rule still
    /// cuts an attack gain to a tenth.
    /// </summary>
    private void TrySwapStats(SkillData.TriggerType trigger, FieldMonster swap_monster)
    {
        List<SkillData.ModifierType> target_modifiers = swap_monster.GetEnemyModifiers(Data.Owner);
        Dictionary<ItemData.ParameterType, float> myStats = GetStats();
        Dictionary<ItemData.ParameterType, float> otherStats = swap_monster.GetStats();
        Dictionary<ItemData.ParameterType, float> statsDiff = new Dictionary<ItemData.ParameterType, float>();
        Dictionary<ItemData.ParameterType, float> myBuffs = new Dictionary<ItemData.ParameterType, float>();
        Dictionary<ItemData.ParameterType, float> otherBuffs = new Dictionary<ItemData.ParameterType, float>();
        foreach (KeyValuePair<ItemData.ParameterType, float> myStat in myStats)
        {
            // Only positive differences are kept, so only stats the other monster is better at can
            // be swapped.
            float diff = otherStats[myStat.Key] - myStat.Value;
            if (diff > 0)
            {
                statsDiff.Add(myStat.Key, diff);
            }
        }
        ItemData.ParameterType[] betterStats = new ItemData.ParameterType[statsDiff.Keys.Count];
        statsDiff.Keys.CopyTo(betterStats, 0);
        // GetSwapStats chooses from betterStats.
        List<ItemData.ParameterType> swapStats = Data.GetSwapStats(trigger, target_modifiers, swap_monster.Data.Immunities(), betterStats, swap_monster is BossMonster);
        foreach (ItemData.ParameterType swapStat in swapStats)
        {
            myBuffs.Add(swapStat, (int)statsDiff[swapStat]);
            otherBuffs.Add(swapStat, -(int)statsDiff[swapStat]);
        }
        Buff(myBuffs);
        swap_monster.Buff(otherBuffs);
        if (swapStats.Count > 0)
        {
            SoundManager.Play("skl_change");
        }
    }

    public int dialogID = -1;
    /// <summary>
    /// Polled and cleared by Update, like the flags near the top of the class.
    /// </summary>
    public bool ShowSpeechBubble = false;
    public bool ShowScenerySpeechBubble = false;
    /// <summary>
    /// Effects that ShowEffect parented to this monster; ClearAllEffects destroys them and empties
    /// the list.
    /// </summary>
    public List<GameObject> onMonsterEffect = new List<GameObject>();
    
    /// <summary>
    /// Each frame, runs the one-shot actions requested through the public flags, clearing each flag
    /// first so it fires once. recountAuras refreshes every applied aura's linked add skill.
    /// </summary>
    private void Update()
    {
        if (recountAuras)
        {
            recountAuras = false;
            foreach (AuraData aura in ActAuras)
            {
                aura.AuraSkillAdd = aura.AuraSkill.GetAddSkill();
            }
        }
        if (fakeDeath)
        {
            fakeDeath = false;
            Death(null);
        }
        // Lightning applies only to enemies, as a 1000-value item hit.
        if (UseLightning)
        {
            UseLightning = false;
            if (this is EnemyMonster)
            {
                ItemData item = new ItemData();
                item.Value = 1000;
                ApplyDamageFromItem(item, SkillEffect.EffectType.LIGHTNING_LARGE);
            }
        }
        if (ShowSpeechBubble)
        {
            ShowSpeechBubble = false;
            SpeechBubble.CreateSpeechBubble(this);
        }
        if (ShowScenerySpeechBubble)
        {
            ShowScenerySpeechBubble = false;
            SpeechBubble.CreateScenerySpeechBubble(this, 1021);
        }
        if (deal_100_damage)
        {
            deal_100_damage = false;
            ApplyDamage(100, null);
        }
        if (SwitchForms)
        {
            SwitchForms = false;
            SwitchToNextForm();
        }
        if (applyStun)
        {
            applyStun = false;
            ApplyStun(3);
        }
        if (show_fake_effect)
        {
            show_fake_effect = false;
            ShowEffect(fakeEffType, 40, "eff");
        }
        if (apply_100_exp)
        {
            apply_100_exp = false;
            Data.Exp += 100;
        }
    }

    /// <summary>
    /// Blinds target when the skill gives both a positive chance and positive turns.
    /// </summary>
    private void TryBlind(SkillData.TriggerType trigger, FieldMonster target)
    {
        List<SkillData.ModifierType> target_modifiers = target.GetEnemyModifiers(Data.Owner);
        List<SkillData.SkillType> target_immunities = target.Data.Immunities();

        Vector2 blindResult = Data.GetBlindProcentAndTurns(trigger, target_modifiers, target_immunities, target is BossMonster);
        float blindProcent = blindResult[0];
        int blindTurns = (int)blindResult[1];
        if (blindProcent > 0 && blindTurns > 0)
        {
            target.Blind(blindProcent, blindTurns);
        }
    }

    /// <summary>
    /// Only runs when this monster has a steal skill for the trigger. It works out how much of each
    /// stat could be taken and passes those amounts to Steal.
    /// </summary>
    private void ApplyStealBonuses(SkillData.TriggerType trigger, float damage, FieldMonster stealTarget)
    {
        List<SkillData.SkillType> target_immunities = stealTarget.Data.Immunities();
        List<SkillData.ModifierType> target_modifiers = stealTarget.GetEnemyModifiers(Data.Owner);

        bool hasStealSkill = Data.HaStealSkill(trigger, target_modifiers);
        if (hasStealSkill)
        {
            // Stat bases are data plus buffs plus inborn modifier, not the full live stats.
            float stealTarget_attack = stealTarget.Data.attack + stealTarget.Data.attack_buff +
                (stealTarget.Data.HasInbornModifier ? stealTarget.Data.inbornModificator.attack_modifier : 0);
            float stealTarget_defence = stealTarget.Data.defence + stealTarget.Data.defence_buff +
                (stealTarget.Data.HasInbornModifier ? stealTarget.Data.inbornModificator.defence_modifier : 0);
            float stealTarget_speed = stealTarget.Data.speed + stealTarget.Data.speed_buff +
                (stealTarget.Data.HasInbornModifier ? stealTarget.Data.inbornModificator.speed_modifier : 0);
            float stealTarget_regen = stealTarget.Data.regen + stealTarget.Data.regen_buff +
                    (stealTarget.Data.HasInbornModifier ? stealTarget.Data.inbornModificator.regen_modifier : 0);

            // HP taken is capped by the damage, max_health and missing HP: damage 50, skill 30,
            // max 200 and health 190 give 10.
            int steal_hp = (int)Data.GetActiveStealBonus(damage, SkillData.SkillType.HEALTH, trigger, target_modifiers, target_immunities, stealTarget is BossMonster);
            steal_hp = Math.Min((int)damage, steal_hp);
            steal_hp = Math.Min(max_health, steal_hp);
            steal_hp = Math.Min(max_health - health, steal_hp);

            int steal_speed = (int)Data.GetActiveStealBonus(stealTarget_speed, SkillData.SkillType.SPEED, trigger, target_modifiers, target_immunities, stealTarget is BossMonster);
            int steal_attack = (int)Data.GetActiveStealBonus(stealTarget_attack, SkillData.SkillType.ATTACK, trigger, target_modifiers, target_immunities, stealTarget is BossMonster);
            int steal_defence = (int)Data.GetActiveStealBonus(stealTarget_defence, SkillData.SkillType.DEFENCE, trigger, target_modifiers, target_immunities, stealTarget is BossMonster);
            int steal_regen = (int)Data.GetActiveStealBonus(stealTarget_regen, SkillData.SkillType.REGEN, trigger, target_modifiers, target_immunities, stealTarget is BossMonster);

            // Stat steals are capped by the target's base value for that stat.
            steal_speed = Math.Min(steal_speed, (int)stealTarget_speed);
            steal_attack = Math.Min(steal_attack, (int)stealTarget_attack);
            steal_defence = Math.Min(steal_defence, (int)stealTarget_defence);
            steal_regen = Math.Min(steal_regen, (int)stealTarget_regen);

            // Steal applies only the first positive amount.
            Steal(stealTarget, steal_hp, steal_speed, steal_attack, steal_defence, steal_regen);
        }
    }

    /// <summary>
    /// Pushes target away by up to push_tiles steps along target origin minus this center, testing
    /// each step with CanMoveToCoords. The step is the full offset, so an adjacent target moves 1
    /// tile per step and one 3 tiles away moves 3.
    /// </summary>
    private void TryPushBack(SkillData.TriggerType trigger, FieldMonster target)
    {
        List<SkillData.ModifierType> target_modifiers = target.GetEnemyModifiers(Data.Owner);
        List<SkillData.SkillType> target_immunities = target.Data.Immunities();

        int push_tiles = (int)Data.GetActiveBonus(1, SkillData.SkillType.PUSH_BACK, trigger, target_modifiers, target_immunities, target is BossMonster);
        if (push_tiles > 0)
        {
            Vector2 realPushBackVector = Vector2.zero;
            Vector2 lastPushedTile = Vector2.zero;
            int remainingStunTurns = 0;
            for (int i = 1; i <= push_tiles; i++)
            {
                // Step i is i times the offset, measured from the target's origin.
                realPushBackVector = (target.Coords - target.centerShift - Coords) * i;
                bool moveToCoords = target.CanMoveToCoords(target.Coords - target.centerShift + realPushBackVector);
                if (!moveToCoords)
                {
                    // Back off to the last free step and stop.
                    realPushBackVector = (target.Coords - target.centerShift - Coords) * (i - 1);
                    lastPushedTile = target.Coords - target.centerShift + realPushBackVector;
                    // Steps that could not be made become stun turns: push 3 with the third step
                    // blocked moves two steps and stuns 1, and a block at the first step stuns 3.
                    remainingStunTurns = push_tiles - i + 1;
                    break;
                }
            }
            // Computed again after the loop so that a full push uses the last step.
            lastPushedTile = target.Coords - target.centerShift + realPushBackVector;
            target.ShowEffect(SkillEffect.EffectType.PUSH_BACK);
            // Enemies move with the normal tween, flagged as moving; army units move in saved data
            // and on the army controller.
            if (target.Data.Owner == MonsterData.OwnerType.ENEMY)
            {
                if (target is EnemyMonster && !(target as EnemyMonster).isMovingMonster)
                {
                    (target as EnemyMonster).isMovingMonster = true;
                }
                target.Move(realPushBackVector - target.centerShift);
            }
            else
            {
                Vector2 oldCoords = target.Data.ArmyPlace;
                Vector2 newCoords = oldCoords + realPushBackVector;
                UserDataStorage.MoveArmyUnit(oldCoords, newCoords);
                FieldArmyController.instance.MoveArmyUnit(target as ArmyMonster, lastPushedTile);
            }
            // Zero remaining turns leaves any existing stun as it is.
            target.ApplyStun(remainingStunTurns);
        }
    }

    /// <summary>
    /// Deals AREA_DAMAGE around this monster for the trigger; the same skill query with the extra
    /// flag gives the radius. Each monster hit takes GetDamage against its own defence.
    /// </summary>
    private void TryMakeAreaDamage(SkillData.TriggerType trigger, FieldMonster other, int damage)
    {
        List<SkillData.ModifierType> target_modifiers = new List<SkillData.ModifierType>();
        List<SkillData.SkillType> target_immunities = new List<SkillData.SkillType>();
        if (other != null)
        {
            target_modifiers = other.GetEnemyModifiers(Data.Owner);
            target_immunities = other.Data.Immunities();
        }
        else
        {
            // With no other monster, the skill is looked up with the ALL modifier.
            target_modifiers.Add(SkillData.ModifierType.ALL);
        }
        bool otherIsBoss = other != null && other is BossMonster;
        int area_damage = (int)Data.GetActiveBonus(damage, SkillData.SkillType.AREA_DAMAGE, trigger, target_modifiers, target_immunities, otherIsBoss);
        int area_radius = (int)Data.GetActiveBonus(damage, SkillData.SkillType.AREA_DAMAGE, trigger, target_modifiers, target_immunities, otherIsBoss, true);
        if (area_radius > 0 && area_damage > 0)
        {
            // Relies on GetActiveSkills returning at least one skill whenever area damage and
            // radius are positive.
            SkillData.ModifierType areaModifier = Data.GetActiveSkills(trigger, target_modifiers, target_immunities)[0].modifier;
            InitEnemiesInRange();
            ArrayList monstersInArea = new ArrayList(GetAllMonstersinRange(area_radius));
            monstersInArea.Remove(this);
            // On ATTACK the struck target is left out; it has already been hit.
            if (trigger == SkillData.TriggerType.ATTACK && other != null)
            {
                monstersInArea.Remove(other);
            }
            // DEATH adds a global explosion effect and sound.
            bool explodeOnDeath = trigger == SkillData.TriggerType.DEATH;
            if (explodeOnDeath)
            {
                ShowEffect(SkillEffect.EffectType.EXPLOSE, 0, string.Empty, false, true, new Vector3(0, 0, -10), true);
                SoundManager.Play("atk_explos");
            }
            for (int i = 0; i < monstersInArea.Count; i++)
            {
                // Skips enemies still playing their appear effect, dead monsters, and monsters
                // without the skill's modifier as seen from this side.
                if (!(monstersInArea[i] is EnemyMonster) || !(monstersInArea[i] as EnemyMonster).hasAppearEffect)
                {
                    FieldMonster areaTarget = monstersInArea[i] as FieldMonster;
                    if (areaTarget.GetEnemyModifiers(Data.Owner).Contains(areaModifier) && areaTarget.health > 0)
                    {
                        int area_target_damage = MonsterData.GetDamage(area_damage, (int)areaTarget.DefenceAgainst(this));
                        areaTarget.ShowApplyDamageAnimatinon(strikeEffect.impact_color);
                        areaTarget.ShowEffect(SkillEffect.EffectType.DAMAGE, area_target_damage);
                        areaTarget.ApplyDamage(area_target_damage, this, true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Applies this monster's buff skills for the trigger, first to itself and then, if given, to
    /// enemy_target. Each Buff call gets all six keys; zero entries change nothing and show no
    /// text.
    /// </summary>
    private void ApplyBuffBonuses(SkillData.TriggerType trigger, FieldMonster enemy_target)
    {
        List<SkillData.SkillType> this_immunities = Data.Immunities();
        List<SkillData.ModifierType> heal_modifiers = DataModifiers.ConvertAll(modif => modif);
        List<SkillData.ModifierType> target_modifiers = (enemy_target != null) ? enemy_target.GetEnemyModifiers(Data.Owner) : new List<SkillData.ModifierType>();

        // On the enemy side ENEMIES is replaced by FRIENDS, so self buffs match.
        if (Data.Owner == MonsterData.OwnerType.ENEMY)
        {
            heal_modifiers.Remove(SkillData.ModifierType.ENEMIES);
            heal_modifiers.Add(SkillData.ModifierType.FRIENDS);
        }

        int attBuff = (int)Data.GetActiveBuffBonus(attack, SkillData.SkillType.ATTACK, trigger, heal_modifiers, target_modifiers, this_immunities);
        int defenceBuff = (int)Data.GetActiveBuffBonus(defence, SkillData.SkillType.DEFENCE, trigger, heal_modifiers, target_modifiers, this_immunities);
        int speedBuff = (int)Data.GetActiveBuffBonus(speed, SkillData.SkillType.SPEED, trigger, heal_modifiers, target_modifiers, Data.Immunities());
        int regenBuff = (int)Data.GetActiveBuffBonus(regen, SkillData.SkillType.REGEN, trigger, heal_modifiers, target_modifiers, Data.Immunities());
        int healthBuff = (int)Data.GetActiveBuffBonus(health, SkillData.SkillType.MAX_HEALTH, trigger, heal_modifiers, target_modifiers, Data.Immunities());
        int healthRegenerate = (int)Data.GetActiveBuffBonus(health, SkillData.SkillType.HEALTH, trigger, heal_modifiers, target_modifiers, Data.Immunities());

        Dictionary<ItemData.ParameterType, float> buffs = new Dictionary<ItemData.ParameterType, float>();
        buffs.Add(ItemData.ParameterType.ATTACK, attBuff);
        buffs.Add(ItemData.ParameterType.DEFENCE, defenceBuff);
        buffs.Add(ItemData.ParameterType.SPEED, speedBuff);
        buffs.Add(ItemData.ParameterType.REGEN, regenBuff);
        buffs.Add(ItemData.ParameterType.MAX_HP, healthBuff);
        buffs.Add(ItemData.ParameterType.HP, healthRegenerate);

        Buff(buffs);

        if (enemy_target != null)
        {
            List<SkillData.SkillType> target_immunities = enemy_target.Data.Immunities();
            List<SkillData.ModifierType> enemy_targets_modifiers = enemy_target.GetEnemyModifiers(Data.Owner);
            List<SkillData.ModifierType> target_own_modifiers = GetEnemyModifiers(enemy_target.Data.Owner);
            // SELF is removed so self-only buffs do not land on the enemy.
            enemy_targets_modifiers.Remove(SkillData.ModifierType.SELF);
            int attBuff2 = (int)Data.GetActiveBuffBonus(enemy_target.attack, SkillData.SkillType.ATTACK, trigger, enemy_targets_modifiers, target_own_modifiers, target_immunities, enemy_target is BossMonster);
            int defenceBuff2 = (int)Data.GetActiveBuffBonus(enemy_target.defence, SkillData.SkillType.DEFENCE, trigger, enemy_targets_modifiers, target_own_modifiers, target_immunities, enemy_target is BossMonster);
            int speedBuff2 = (int)Data.GetActiveBuffBonus(enemy_target.speed, SkillData.SkillType.SPEED, trigger, enemy_targets_modifiers, target_own_modifiers, target_immunities, enemy_target is BossMonster);
            int regenBuff2 = (int)Data.GetActiveBuffBonus(enemy_target.regen, SkillData.SkillType.REGEN, trigger, enemy_targets_modifiers, target_own_modifiers, target_immunities, enemy_target is BossMonster);
            int healthBuff2 = (int)Data.GetActiveBuffBonus(enemy_target.health, SkillData.SkillType.MAX_HEALTH, trigger, enemy_targets_modifiers, target_own_modifiers, target_immunities, enemy_target is BossMonster);
            int healthRegenerate2 = (int)Data.GetActiveBuffBonus(enemy_target.health, SkillData.SkillType.HEALTH, trigger, enemy_targets_modifiers, target_own_modifiers, target_immunities, enemy_target is BossMonster);

            Dictionary<ItemData.ParameterType, float> buffs2 = new Dictionary<ItemData.ParameterType, float>();
            buffs2.Add(ItemData.ParameterType.ATTACK, attBuff2);
            buffs2.Add(ItemData.ParameterType.DEFENCE, defenceBuff2);
            buffs2.Add(ItemData.ParameterType.SPEED, speedBuff2);
            buffs2.Add(ItemData.ParameterType.REGEN, regenBuff2);
            buffs2.Add(ItemData.ParameterType.MAX_HP, healthBuff2);
            buffs2.Add(ItemData.ParameterType.HP, healthRegenerate2);

            enemy_target.Buff(buffs2);
        }
    }

    /// <summary>
    /// Adds the linked skill of each ADD_SKILL skill for the trigger, unless it is already present.
    /// The loop reads Count again each time, so skills added here are also visited in the same
    /// pass.
    /// </summary>
    private void CheckForAddSkill(SkillData.TriggerType trigger)
    {
        for (int i = 0; i < Data.Skills.Count; i++)
        {
            if (Data.Skills[i].trigger == trigger && Data.Skills[i].skill_type == SkillData.SkillType.ADD_SKILL)
            {
                SkillData addableSkill = Data.Skills[i].GetAddSkill();
                if (!Data.Skills.Contains(addableSkill))
                {
                    Data.Skills.Add(addableSkill);
                }
            }
        }
    }

    /// <summary>
    /// Self effects for a trigger, in order: regen at START_TURN, then reborn for any trigger, then
    /// buff skills for the trigger.
    /// </summary>
    private void ApplyBonuses(SkillData.TriggerType trigger, List<SkillData.ModifierType> modifiers = null)
    {
        List<SkillData.SkillType> this_immunities = Data.Immunities();

        modifiers = (modifiers == null) ? DataModifiers : modifiers;
        if (trigger == SkillData.TriggerType.START_TURN)
        {
            // Health gains regen plus the REGEN bonus; a negative total lowers it.
            int pureRegen = regen;
            int regen_bonus = (int)Data.GetActiveBonus(regen, SkillData.SkillType.REGEN, trigger, modifiers, this_immunities);
            int health_regen = pureRegen + regen_bonus;
            health += health_regen;
            if (health <= 0)
            {
                // Health is already clamped to 0; 1 damage keeps it there while running the death
                // path.
                ApplyDamage(1, null);
            }
        }

        // A REBORN skill gives the health to come back with, based on max_health.
        int rebornOnMaxHealth = (int)Data.GetActiveBonus(max_health, SkillData.SkillType.REBORN, trigger, modifiers, this_immunities);
        if (rebornOnMaxHealth > 0)
        {
            int max_reborn_count = Data.GetMaxRebornCount(trigger, modifiers, this_immunities);
            // Allowed only while reborned_count is below the skill's maximum. It clears stun,
            // blindness and buffs before setting health.
            if (reborned_count < max_reborn_count)
            {
                reborned_count++;
                RemoveStun();
                RemoveBlindEffect();
                Data.ResetBuffsAndHealth(true);
                health = rebornOnMaxHealth;
                ShowEffect(SkillEffect.EffectType.REBORN);
            }
        }
        ApplyBuffBonuses(trigger, null);
    }

    /// <summary>
    /// True when GetHealTarget finds a monster below full health.
    /// </summary>
    public bool HasHealTarget()
    {
        FieldMonster target = GetHealTarget(SkillData.TriggerType.ATTACK);
        if (target == null)
        {
            return false;
        }
        return target.health < target.max_health;
    }

    /// <summary>
    /// Turns this monster into another monster id for transform_turns turns. Owner, real id and
    /// inborn modifier are kept. The health ratio is kept unless withHpSaving is false.
    /// </summary>
    private void TransformTo(int transform_monster_id, int transform_turns, bool withHpSaving = true)
    {
        if (transform_monster_id == Data.monster_id)
        {
            return;
        }
        HOTween.Complete(Image);
        // Transforming again while transformed stores the current form here instead of the first
        // one.
        dataBeforeTransform = Data;
        MonsterData.OwnerType ownerType = Data.Owner;
        int _realId = Data.real_id;
        float hpPercent = (float)health / (float)max_health;
        InbornModifierObscured curInbornModif = Data.inbornModificator;
        Data = MonsterDataHelper.GetMonsterDataById(transform_monster_id);
        Data.Owner = ownerType;
        Data.real_id = _realId;
        Data.inbornModificator = curInbornModif;
        // Outside multiplayer, enemies get the level strength modifier (when the level uses it),
        // the rank-difference multiplier, and the difficulty multiplier unless the location's
        // isEvoLocation is set.
        if (UserDataStorage.currentLevel.useStrenghtModifXml && !FieldController.isMultiplayer && this is EnemyMonster)
            Data.MultAllMainSkills(FieldCreator.strengthModifier);
        if (!FieldController.isMultiplayer && this is EnemyMonster)
            Data.MultAllMainSkills(FieldCreator.MultRecomendRankDiff);

        if (!FieldController.isMultiplayer && !UserDataStorage.currentLevel.mapLevel.GetThisLocation().isEvoLocation && this is EnemyMonster)
            Data.MultAllMainSkills((WindowScriptCore<ChooseLevelWindow>.instance.getCurrentMultByHard()));

        // newTurn counts this down and calls TransformBack at 0.
        turns_before_transform_back = transform_turns;

        Start();

        InitEnemiesInRange();

        ShowEffect(SkillEffect.EffectType.TRANSFORM);
        SoundManager.Play("skl_transform");
        UpdateInfoIcon();
        SetHealthBarOnPosition();
        InitBlur();
        if (withHpSaving)
            health = (int)(max_health * hpPercent);
    }

    /// <summary>
    /// Restores the stored Data, if any. Player monsters add the Exp earned in the other form, the
    /// inborn modifier carries over, and the health ratio is kept: 30/60 becomes 50% of the
    /// restored maximum.
    /// </summary>
    public void TransformBack(bool showEffect = true)
    {
        if (dataBeforeTransform != null)
        {
            int curExp = Data.Exp;
            float hpPercent = (float)health / (float)max_health;
            InbornModifierObscured curInbornModif = Data.inbornModificator;
            Data = dataBeforeTransform;
            if (Data.Owner == MonsterData.OwnerType.PLAYER)
            {
                Data.Exp += curExp;
            }
            Data.inbornModificator = curInbornModif;
            dataBeforeTransform = null;

            Start();

            InitEnemiesInRange();

            if (showEffect)
                ShowEffect(SkillEffect.EffectType.TRANSFORM);

            SetHealthBarOnPosition();
            InitBlur();
            health = (int)(max_health * hpPercent);
        }
    }

    /// <summary>
    /// Removal at the end of a summon's lifetime: a death with no killer, so no KILL skills fire.
    /// </summary>
    private void Unsummon()
    {
        ShowEffect(SkillEffect.EffectType.SUMMON);
        Death(null, true);
    }

    /// <summary>
    /// Hands the monster to new_owner. SetNewOwner returns the monster that now stands for it, and
    /// the hypnosis counter is set on that one.
    /// </summary>
    private void Hypnose(MonsterData.OwnerType new_owner, int _turns)
    {
        ShowEffect(SkillEffect.EffectType.HYPNOSE);
        SoundManager.Play("skl_hypno");
        FieldMonster changedOwner = FieldController.instance.SetNewOwner(this, new_owner);
        changedOwner.turns_before_hypno_end = _turns;
    }

    /// <summary>
    /// Returns the monster to the other side.
    /// </summary>
    protected void Unhypnose()
    {
        ShowEffect(SkillEffect.EffectType.HYPNOSE);
        MonsterData.OwnerType new_owner = (Data.Owner == MonsterData.OwnerType.ENEMY) ? MonsterData.OwnerType.PLAYER : MonsterData.OwnerType.ENEMY;
        FieldController.instance.SetNewOwner(this, new_owner);
    }

    /// <summary>
    /// BLIND shows only when the monster was not already blind.
    /// </summary>
    protected void Blind(float _procent, int _turns)
    {
        if (blind_turns == 0)
        {
            ShowEffect(SkillEffect.EffectType.BLIND);
        }
        blind_turns = Math.Max(blind_turns, _turns);
        blind_procent = Math.Max(blind_procent, _procent);
        blind_procent = Math.Min(blind_procent, 1);
    }

    /// <summary>
    /// Removes the blind text and resets turns and chance to 0.
    /// </summary>
    public void Unblind()
    {
        RemoveBlindEffect();
        blind_turns = 0;
        blind_procent = 0f;
    }

    /// <summary>
    /// Heals monsterToHeal when this monster has a HEALING skill for the trigger and the amount is
    /// positive.
    /// </summary>
    private void Heal(SkillData.TriggerType trigger, FieldMonster monsterToHeal = null, List<SkillData.ModifierType> _heal_modifiers = null)
    {
        List<SkillData.SkillType> this_immunities = Data.Immunities();
        List<SkillData.ModifierType> heal_modifiers = new List<SkillData.ModifierType>();
        // With no explicit modifiers, the target's modifiers as seen from this side plus FRIENDS
        // are used.
        if (_heal_modifiers == null)
        {
            if (monsterToHeal != null)
            {
                heal_modifiers = monsterToHeal.GetEnemyModifiers(Data.Owner);
            }
            heal_modifiers.Add(SkillData.ModifierType.FRIENDS);
        }
        else
        {
            heal_modifiers = _heal_modifiers;
        }

        bool hasHeal = Data.GetActiveBonus(1, SkillData.SkillType.HEALING, trigger, heal_modifiers, this_immunities) > 0;
        List<SkillData.ModifierType> selfModifier = new List<SkillData.ModifierType>();
        selfModifier.Add(SkillData.ModifierType.SELF);
        int pureAttack = attack;
        // The heal amount is attack plus the SELF attack bonus: attack 40 and a bonus of 10 heal
        // 50, shown with the attack effect type.
        int healAttackBonus = (int)Data.GetActiveBonus(attack, SkillData.SkillType.ATTACK, SkillData.TriggerType.NO, selfModifier, Data.Immunities());
        int healAttack = pureAttack+healAttackBonus;
        if (hasHeal && monsterToHeal != null && healAttack > 0)
        {
            HealedThisTurn = true;
            SkillEffect.EffectType attackEffect = strikeEffect.GetAttackEffectType();
            monsterToHeal.ApplyHealing(healAttack, 0, attackEffect);
        }
    }

    /// <summary>
    /// Compared by skill_id, not by reference.
    /// </summary>
    public bool HasAura(SkillData aura)
    {
        foreach (AuraData aura2 in ActAuras)
        {
            if (aura2.AuraSkill.skill_id == aura.skill_id)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Sorts friendsInRange in place, most hurt first, and heals the first heal_targets_count of
    /// them that are below full health. The strike ends when the last of those is handled: in its
    /// hit callback, or at once if it needs no healing. With an empty list or a zero count nothing
    /// runs, so the strike is not ended here.
    /// </summary>
    public void HealBunch(List<FieldMonster> friendsInRange, int heal_targets_count, bool fireStriked, bool onlyHealingThisTurn = false)
    {
        friendsInRange.Sort(SortByDamagePercent);
        int heal_count = Mathf.Min(friendsInRange.Count, heal_targets_count);
        for (int i = 0; i < heal_count; i++)
        {
            FieldMonster curHealTarget = friendsInRange[i];
            if (curHealTarget.health < curHealTarget.max_health)
            {
                Common.VoidDelegate OnHitDelegate = () =>
                {
                    // Checked by reference against the last counted target.
                    bool lastTarget = curHealTarget == friendsInRange[heal_count - 1];
                    Heal(SkillData.TriggerType.ATTACK, curHealTarget);
                    if (lastTarget)
                    {
                        // fireStriked chooses between raising the event and only clearing
                        // isStriking.
                        if (fireStriked)
                        {
                            fireEventStriked(false);
                        }
                        else
                        {
                            isStriking = false;
                        }
                    }
                };
                Vector3 strikeVector = new Vector3(curHealTarget.Coords.x - Coords.x, -(curHealTarget.Coords.y - Coords.y), 0);
                // Heal-only turns skip the self animation and fire the projectile straight away.
                if (onlyHealingThisTurn)
                {
                    ShowShootAnimation(strikeVector, curHealTarget, OnHitDelegate, true);
                }
                else
                {
                    ShowStrikeEffect(strikeVector, curHealTarget, OnHitDelegate, true);
                }
            }
            else
            {
                bool lastTarget = curHealTarget == friendsInRange[heal_count - 1];

                if (lastTarget)
                {
                    if (fireStriked)
                    {
                        fireEventStriked(false);
                    }
                    else
                    {
                        isStriking = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Hits every cleaved monster with cleave_attack against its own defence, without the attacked
    /// effect, then calls OnAttackCompleted once, right away.
    /// </summary>
    private void DistributeCleaveAttack(int cleave_attack, ArrayList cleavedEnemies, Common.VoidDelegate OnAttackCompleted)
    {
        if (cleavedEnemies.Count > 0)
        {
            SoundManager.Play("skl_cleave");
        }
        foreach (FieldMonster monsterInArea in cleavedEnemies)
        {
            int damage = MonsterData.GetDamage(cleave_attack, (int)monsterInArea.DefenceAgainst(this));

            monsterInArea.ShowEffect(SkillEffect.EffectType.DAMAGE, damage);
            monsterInArea.ShowApplyDamageAnimatinon(strikeEffect.impact_color);
            monsterInArea.ApplyDamage(damage, this, false);
        }
        OnAttackCompleted();
    }

    /// <summary>
    /// State of the running chain: the last target and its coordinates, screen position and side,
    /// which the next hop's animation reads.
    /// </summary>
    private FieldMonster curChainTarget;
    Vector2 prevCoords;
    Vector3 prevPosition;
    MonsterData.OwnerType prevOwner;
    /// <summary>
    /// Hops from target to a random monster within 1 tile of the previous one, up to targets_num
    /// hops. Each hop multiplies the attack: 100 with a multiplier of 0.5 attacks the first hop
    /// with 50 and the next with 25. The chain ends early when no monster is near or a target is
    /// gone, and OnAttackCompleted is called once, at the end.
    /// </summary>
    private void DistributeChainAttack(FieldMonster target, float chain_attack, float chain_attack_mult, int targets_num, Common.VoidDelegate OnAttackCompleted, Vector3 targetLocalPos)
    {
        curChainTarget = target;
        prevCoords = target.Coords;
        prevOwner = target.Data.Owner;
        prevPosition = targetLocalPos;

        int curIndex = 0;
        Common.MonsterDelegate curChainDelegate = null;
        curChainDelegate = delegate(FieldMonster prevTarget)
        {
            ArrayList monstersInRange = prevTarget.GetMonstersInRange(1);

            int curRandom = UnityEngine.Random.Range(0, monstersInRange.Count);

            if (monstersInRange.Count == 0)
            {
                OnAttackCompleted();
                return;
            }

            FieldMonster nextTarget = monstersInRange[curRandom] as FieldMonster;
            // The multiplier builds up across hops because chain_attack is captured and changed in
            // place.
            chain_attack *= chain_attack_mult;
            int chain_damage = MonsterData.GetDamage((int)chain_attack, (int)nextTarget.DefenceAgainst(this));

            Vector3 nextTargetPosition = nextTarget.transform.localPosition;

            Common.VoidDelegate OnChainImpactDelegate = () =>
            {
                if (nextTarget == null)
                {
                    OnAttackCompleted();
                    return;
                }
                Common.VoidDelegate OnExplDelegate = () =>
                {
                    prevCoords = nextTarget.Coords;
                    prevOwner = nextTarget.Data.Owner;

                    prevPosition = nextTargetPosition;
                    if (nextTarget is ArmyMonster)
                    {
                        // Army targets move the next start point 40 units right.
                        prevPosition += new Vector3(40, 0, 0);
                    }
                    // The next hop is scheduled before damage is applied to the current target.
                    curIndex++;

                    if (curIndex < targets_num)
                    {
                        curChainDelegate(nextTarget);
                    }
                    else
                    {
                        OnAttackCompleted();
                    }
                    nextTarget.ApplyDamage(chain_damage, this);

                };
                nextTarget.ShowApplyDamageAnimatinon(strikeEffect.impact_color, OnExplDelegate);
                nextTarget.ShowEffect(SkillEffect.EffectType.CHAIN_ATTACK, chain_damage);

            };

            ShowChainAnimation(
                prevCoords, prevPosition, prevOwner,
                nextTarget, strikeEffect,
                OnChainImpactDelegate,
                Data.effect_size);
            curChainTarget = nextTarget;
        };
        curChainDelegate(curChainTarget);
    }

    /// <summary>
    /// Collects monsters of the target's side on the line beyond the target, then hits them in
    /// order with the attack multiplied once per step.
    /// </summary>
    private void DistributeLineAttack(FieldMonster target, float line_attack, float line_attack_mult, int tiles_num, Common.VoidDelegate OnAttackCompleted, Vector3 targetPos)
    {
        List<FieldMonster> line_targets = new List<FieldMonster>();
        List<Vector2> line_targets_coords = new List<Vector2>();
        List<Vector3> line_targets_pos = new List<Vector3>();
        MonsterData.OwnerType _owner = target.Data.Owner;
        line_targets.Add(target);
        line_targets_coords.Add(target.Coords);
        line_targets_pos.Add(targetPos);

        // One tile per step in the sign direction of target minus this.
        Vector2 lineStep = new Vector2(Math.Sign(target.Coords.x - Coords.x), Math.Sign(target.Coords.y - Coords.y));
        Vector2 nextPossibleCoords = target.Coords + lineStep;
        bool nextPossibleTile = FieldCreator.TileWithCoordsExists(nextPossibleCoords);
        bool isTileExistsFlag = true;
        while (nextPossibleTile && line_targets.Count < tiles_num && isTileExistsFlag)
        {
            FieldMonster nextPossibleTarget = null;
            // Collection stops at tiles_num monsters including the target, at the field edge, or
            // when the offset reaches tiles_num. With this at (2, 3), target at (4, 3) and
            // tiles_num 3, it checks (5, 3) and (6, 3) but not (7, 3).
            isTileExistsFlag = Math.Abs(nextPossibleCoords.x - target.Coords.x) < tiles_num && Math.Abs(nextPossibleCoords.y - target.Coords.y) < tiles_num;

            if (target.Data.Owner == MonsterData.OwnerType.ENEMY)
            {
                // The enemy side is searched with EnemyOnTile; any other side with UnitOnTile.
                nextPossibleTarget = FieldUtils.EnemyOnTile(nextPossibleCoords, true);
            }
            else
            {
                nextPossibleTarget = FieldUtils.UnitOnTile(nextPossibleCoords);
            }

            if (nextPossibleTarget != null && isTileExistsFlag)
            {
                line_targets.Add(nextPossibleTarget);
                line_targets_coords.Add(nextPossibleTarget.Coords);
                line_targets_pos.Add(nextPossibleTarget.transform.localPosition);
            }
            nextPossibleCoords += lineStep;
            nextPossibleTile = FieldCreator.TileWithCoordsExists(nextPossibleCoords);
        }

        int curIndex = 1;
        Common.VoidDelegate curChainDelegate = null;
        // Only the main target: nothing more to hit.
        if (line_targets.Count <= 1)
        {
            OnAttackCompleted();
            return;
        }
        curChainDelegate = delegate()
        {
            FieldMonster nextTarget = line_targets[curIndex];
            line_attack *= line_attack_mult;
            int line_damage = MonsterData.GetDamage((int)line_attack, (int)nextTarget.DefenceAgainst(this));

            Common.VoidDelegate OnChainImpactDelegate = () =>
            {
                // A dead or destroyed target ends the line.
                if (nextTarget == null || nextTarget.health <= 0)
                {
                    OnAttackCompleted();
                    return;
                }
                Common.VoidDelegate OnExplDelegate = () =>
                {
                    curIndex++;
                    if (curIndex >= line_targets.Count)
                    {
                        OnAttackCompleted();
                    }
                    else
                    {
                        curChainDelegate();
                    }

                    nextTarget.ApplyDamage(line_damage, this);
                };

                nextTarget.ShowApplyDamageAnimatinon(strikeEffect.impact_color, OnExplDelegate);
                nextTarget.ShowEffect(SkillEffect.EffectType.DAMAGE, line_damage);

            };

            ShowChainAnimation(
                line_targets_coords[curIndex - 1], line_targets_pos[curIndex - 1], _owner,
                nextTarget, strikeEffect,
                OnChainImpactDelegate,
                Data.effect_size);
        };
        curChainDelegate();
    }

    /// <summary>
    /// Stash index of the monster being counter-attacked, or -1. Strike sets it and
    /// fireEventStriked resets it.
    /// </summary>
    private int counter_att_ind = -1;
    /// <summary>
    /// Moves one stat to this monster: the first positive amount in the order HP, speed, attack,
    /// defence, regen. HP is only added here, while the other stats move between the two buff
    /// fields. Both sides show text.
    /// </summary>
    private void Steal(FieldMonster target, int steal_hp, int steal_speed, int steal_attack, int steal_defence, int steal_regen)
    {
        if (steal_hp > 0)
        {
            health += steal_hp;

            ShowEffect(SkillEffect.EffectType.STEAL, steal_hp, "hp", true, false);
            target.ShowEffect(SkillEffect.EffectType.STEAL, -steal_hp, "hp", false);
        }
        else if (steal_speed > 0)
        {
            Data.speed_buff += steal_speed;
            target.Data.speed_buff -= steal_speed;
            ShowEffect(SkillEffect.EffectType.STEAL, steal_speed, "speed", true, false);
            target.ShowEffect(SkillEffect.EffectType.STEAL, -steal_speed, "speed", false);
        }
        else if (steal_attack > 0)
        {
            Data.attack_buff += steal_attack;
            target.Data.attack_buff -= steal_attack;
            ShowEffect(SkillEffect.EffectType.STEAL, steal_attack, "attack", true, false);
            target.ShowEffect(SkillEffect.EffectType.STEAL, -steal_attack, "attack", false);
        }
        else if (steal_defence > 0)
        {
            Data.defence_buff += steal_defence;
            target.Data.defence_buff -= steal_defence;
            ShowEffect(SkillEffect.EffectType.STEAL, steal_defence, "defence", true, false);
            target.ShowEffect(SkillEffect.EffectType.STEAL, -steal_defence, "defence", false);
        }
        else if (steal_regen > 0)
        {
            Data.regen_buff += steal_regen;
            target.Data.regen_buff -= steal_regen;
            ShowEffect(SkillEffect.EffectType.STEAL, steal_regen, "regen", true, false);
            target.ShowEffect(SkillEffect.EffectType.STEAL, -steal_regen, "regen", false);
        }
    }

	/// <summary>
	/// Picks the aura ring sprite from the unique auras. For army monsters, army casters count as
	/// friendly; for enemies, non-army casters do. A mix gives the blue-red ring; otherwise one,
	/// two, or three or more auras of one kind pick the matching sprite. The shadow shows only with
	/// no auras, and the ring only with some.
	/// </summary>
	private void RedrawAuras(){
		List<AuraData> uniqAuras = Data.UniqAurasData();
		if (uniqAuras.Count > 0) {
			int armyAddsCount = 0;
			int enemyAddsCount = 0;
			foreach (AuraData aura in uniqAuras) {
				if (this is ArmyMonster && aura.auraCaster is ArmyMonster) {
					armyAddsCount++;
				}
				else if (this is ArmyMonster) {
					enemyAddsCount++;
				}
				else if (aura.auraCaster is ArmyMonster) {
					enemyAddsCount++;
				}
				else {
					armyAddsCount++;
				}
			}

			string spriteName = "shadow";
			if (armyAddsCount > 0 && enemyAddsCount > 0) {
				spriteName = "aura_blu_red";
			} else if (armyAddsCount == 1) {
				spriteName = "aura_1";
			} else if (armyAddsCount == 2) {
				spriteName = "aura_1_x2";
			} else if (armyAddsCount > 2) {
				spriteName = "aura_1_x3";
			} else if (enemyAddsCount == 1) {
				spriteName = "aura_2";
			} else if (enemyAddsCount == 2) {
				spriteName = "aura_2_x2";
			} else if (enemyAddsCount > 2) {
				spriteName = "aura_2_x3";
			}
			monsterAura.spriteName = spriteName;
		}
		monsterShadow.color = (uniqAuras.Count <= 0) ? new Color(1, 1, 1, 1) : new Color(1, 1, 1, 0);
		monsterAura.color = (uniqAuras.Count > 0) ? new Color(1, 1, 1, 1) : new Color(1, 1, 1, 0);
		UpdateInfoIcon();
	}

    /// <summary>
    /// Sets the class icon and the inborn-modifier icons. Bosses and NPCs get no icons and return
    /// early.
    /// </summary>
    public void UpdateInfoIcon()
    {
        leftPvpInfoIcon.alpha = 1;
        infoIcon.enabled = !(this is BossMonster) && !isNPC;
        leftInfoIcon.enabled = !(this is BossMonster) && !isNPC;
        leftPvpInfoIcon.enabled = !(this is BossMonster) && !isNPC;
        if ((this is BossMonster) || gameObject == null || transform == null || isNPC)
        {
            return;
        }

        bool hasInbornModifier = Data.inbornModificator != null && Data.inbornModificator.HasInbornBonus();
        bool showInbornModifierInfo = false;
        string inbornModifierInfoSprite = string.Empty;
        Color inbornModifierInfoColor = Color.white;

        // The class icon shows in the field unless the class is "all", the monster is a wall, or
        // the player's level is above the tournament unlock rank.
        infoIcon.enabled = FieldController.inField && Data.GetClassSprite() != "all" && !isNPC && !Data.IsWall && UserDataStorage.Level <= Constants.TOURNAMENT_UNLOCK_PLAYER_RANK;
        if (infoIcon.enabled)
        {
            infoIcon.spriteName = Data.GetClassSprite();
            infoIcon.alpha = 0.7f;
            if (infoIcon.spriteName == "all")
            {
                infoIcon.enabled = false;
            }
            infoIcon.transform.localScale = new Vector3(50, 50, 1);
        }


        // The inborn icon shows inside multiplayer fields (in the PvP slot) and outside the field
        // when there is an inborn bonus; warlords outside the field show "exp" instead.
        if (FieldController.inField)
        {
            if (FieldController.isMultiplayer && hasInbornModifier)
            {
                showInbornModifierInfo = true;
                inbornModifierInfoSprite = InbornModifierObscured.GetSpriteByType(Data.inbornModificator.modifierType);
                inbornModifierInfoColor = InbornModifierObscured.GetColorByType(Data.inbornModificator.modifierType);
            }
            else
            {
                showInbornModifierInfo = false;
            }
        }
        else if (Data.IsWarlord)
        {
            inbornModifierInfoSprite = "exp";
            showInbornModifierInfo = true;
        }
        else
        {
            showInbornModifierInfo = hasInbornModifier;
            if (hasInbornModifier)
            {
                inbornModifierInfoSprite = InbornModifierObscured.GetSpriteByType(Data.inbornModificator.modifierType);
                inbornModifierInfoColor = InbornModifierObscured.GetColorByType(Data.inbornModificator.modifierType);
            }
        }

        // Only one of the two left slots is on: the PvP slot in multiplayer fields, the other slot
        // everywhere else.
        leftInfoIcon.enabled = showInbornModifierInfo && !(FieldController.isMultiplayer && FieldController.inField);
        leftInfoIcon.spriteName = inbornModifierInfoSprite;
        leftInfoIcon.color = inbornModifierInfoColor;

        leftPvpInfoIcon.enabled = showInbornModifierInfo && (FieldController.isMultiplayer && FieldController.inField);
        leftPvpInfoIcon.spriteName = inbornModifierInfoSprite;
        leftPvpInfoIcon.color = inbornModifierInfoColor;
    }

    /// <summary>
    /// Flies an aura icon up from under the health bar, delayed 0.1 s per count. Skipped while an
    /// enemy is still appearing.
    /// </summary>
    private void AnimateAuraChanging(AuraData aura, bool added, int count = 0)
    {
        if (this is EnemyMonster && (this as EnemyMonster).hasAppearEffect)
        {
            return;
        }
        GameObject addedAura = UnityEngine.Object.Instantiate(AddAuraPrefab) as GameObject;
        addedAura.transform.parent = transform.parent;
        addedAura.transform.position = MonsterHealthBar.transform.position + new Vector3(0, -30, 0);
        // my_aura is true when caster and receiver are on the same side.
        bool my_aura = ((aura.auraCaster is ArmyMonster && this is ArmyMonster) || (aura.auraCaster is EnemyMonster && this is EnemyMonster));
        addedAura.GetComponent<AddAuraIcon>().InitAura(aura, my_aura, my_aura);
        addedAura.GetComponent<AddAuraIcon>().AnimateFly(count * 0.1f);
    }

    /// <summary>
    /// Starts the strike visuals: it marks the monster striking, predicts boss kills for normal
    /// attacks (when OnImpact is null), and plays the self animation, whose midpoint launches the
    /// projectile.
    /// </summary>
    protected void ShowStrikeEffect(Vector3 strikeVector, FieldMonster target, Common.VoidDelegate OnImpact = null, bool fireStrikeEvent = true, float attack_mult = 1, bool mainTarget = false)
    {
        isStriking = true;
        Common.VoidDelegate OnHitDelegate = () =>
        {
            ShowShootAnimation(strikeVector, target, OnImpact, fireStrikeEvent, attack_mult, mainTarget);
        };

        // Counts overlapping animations, so the image scale and breathing are restored only when
        // the last one ends.
        animationCount++;
        Common.VoidDelegate OnStrikeAnimationComplete = () =>
        {
            animationCount--;
            if (animationCount == 0)
            {
                Image.transform.localScale = ImageScale;
            }
            breathingBlocked = false;
            CheckStartBreathing();
        };

        if (OnImpact == null)
        {
            isItKillBoss(target, fireStrikeEvent, attack_mult, mainTarget);
        }

        ShowSelfEffect(strikeVector, OnHitDelegate, OnStrikeAnimationComplete);
    }

    /// <summary>
    /// Flashes the image red for 0.1 s and enlarges it 1.2×, then lunges (for "meele" effects) or
    /// recoils. Walls, and fights where every stashed fighter is a healer, skip the motion and call
    /// both callbacks at once, so both must be non-null on that path.
    /// </summary>
    private void ShowSelfEffect(Vector3 strikeVector, Common.VoidDelegate OnComplete = null, Common.VoidDelegate OnAnimComplete = null)
    {
        bool onlyHealersFighting = false;
        if (Data.IsHealer())
        {
            onlyHealersFighting = FieldController.instance.FightingMonstersStash.Find(x => !x.Data.IsHealer()) == null;
        }
        // A transparent cached colour is read again and, if it is still transparent, replaced by a
        // white tint so that the flash shows.
        if (ImageColor.a == 0)
        {
            InitImageColor();
        }
        if (ImageColor.a == 0)
        {
            applyColorTint(Color.white);
        }
        MyUtil.BounceTweenColor(Image, 0.1f, ImageColor, Color.red, null, null, false, EaseType.EaseInOutCubic, EaseType.EaseInOutCubic, 0);
        StopBreathing();
        breathingBlocked = true;
        Image.transform.localScale = ImageScale * 1.2f;
        if (!Data.IsWall && !onlyHealersFighting)
        {
            switch (strikeEffect.self_effect)
            {
                case "meele":
                    MeeleSelfEffect(strikeVector, OnComplete, OnAnimComplete);
                    break;
                default:
                    ShootSelfAnimation(strikeVector, OnComplete, OnAnimComplete);
                    break;
            }
        }
        else
        {
            OnAnimComplete();
            OnComplete();
        }
    }

    /// <summary>
    /// Recoils 15 units away from the target in 0.05 s, then turns to face its side, fires the
    /// projectile, and moves back over about 0.033 s after about 0.017 s.
    /// </summary>
    private void ShootSelfAnimation(Vector3 strikeVector, Common.VoidDelegate OnComplete = null, Common.VoidDelegate OnAnimComplete = null)
    {
        Vector3 startPosition = transform.localPosition;
        TweenDelegate.TweenCallback OnShiftBackCompleted = () =>
        {
            if (OnComplete != null)
            {
                // Player monsters face 0° and enemies 180° around y.
                ApplyEulerAngles(new Vector3(0, (Data.Owner == MonsterData.OwnerType.PLAYER) ? 0 : 180, 0));
                OnComplete();
            }
            if (this != null)
            {
                TweenDelegate.TweenCallback OnReturnCompleted = () =>
                {
                    if (OnAnimComplete != null)
                    {
                        OnAnimComplete();
                    }
                };
                HOTween.To(transform, MEELE_ANIM_TIME / 3f, new TweenParms()
                    .Prop("localPosition", startPosition)
                    .Ease(EaseType.EaseInCubic)
                    .Delay(MEELE_ANIM_TIME / 6f)
                    .OnComplete(OnReturnCompleted));
            }
            else if (OnAnimComplete != null)
            {
                OnAnimComplete();
            }
        };
        HOTween.To(transform, MEELE_ANIM_TIME / 2f, new TweenParms()
            .Prop("localPosition", startPosition - strikeVector.normalized * 15f)
            .Ease(EaseType.EaseOutCubic)
            .OnComplete(OnShiftBackCompleted));
    }

    /// <summary>
    /// Flies the strike's projectile from the previous hop's position to target_to. It then spawns
    /// the hit effect, calls onEffCompl and removes the projectile, fading its arrow over 1 s when
    /// tween_on_complete is set. Without a projectile, these arrival steps run at once.
    /// </summary>
    private static void ShowChainAnimation(Vector2 prevCoords, Vector3 prevPos, MonsterData.OwnerType prevOwner, FieldMonster target_to, EffectData _strikeEffect, Common.VoidDelegate onEffCompl, float sizeMultipl = 1)
    {
        SoundManager.Play(_strikeEffect.sound_name);
        // Hops starting on the enemy side are parented to MonsterAndObjects; other starts use the
        // controller transform and move 24.75 units left.
        Transform effectParent = (prevOwner == MonsterData.OwnerType.ENEMY) ? FieldController.instance.MonsterAndObjects : FieldController.instance.transform;
        if (prevOwner != MonsterData.OwnerType.ENEMY)
        {
            prevPos -= new Vector3(24.75f, 0, 0);
        }
        GameObject fly_effect = PrefabCreator.CreateEffect(effectParent, prevPos, _strikeEffect.fly_effect, _strikeEffect.size_multiplier * sizeMultipl);
        float shift_x = 99 * (target_to.Coords.x - prevCoords.x);
        float shift_y = 73 * (target_to.Coords.y - prevCoords.y);
        Vector3 flyVector = new Vector3(shift_x, -shift_y, 0);
        if (fly_effect != null)
        {
            Vector3 flyAngles = Vector3.zero;
            // The angle comes from the tile offset: one tile right and one row down (99, 73) gives
            // atan(-73/99) ≈ -36.4°. A purely vertical offset divides by 0 and gives ±90°.
            // Leftward flights flip the x scale, because atan covers only ±90°.
            float angle = (shift_y == 0 && shift_x == 0) ? 0 : Mathf.Atan(-shift_y / shift_x);
            flyAngles.z = angle * 180f / Mathf.PI;
            fly_effect.transform.localEulerAngles = flyAngles;
            if (shift_x < 0)
            {
                Vector3 flyScale = fly_effect.transform.localScale;
                flyScale.x *= -1;
                fly_effect.transform.localScale = flyScale;
            }
        }
        Common.VoidDelegate OnFlyCompleted = () =>
        {
            if (target_to != null && target_to.transform != null && _strikeEffect != null && _strikeEffect.hit_effect != string.Empty)
            {
                SkillEffect.CreateStrikedEffect(target_to.transform.parent, _strikeEffect.hit_effect, target_to.transform.position);
            }
            onEffCompl();
            if (fly_effect != null)
            {
                TweenDelegate.TweenCallback DestroyFlyEffect = () =>
                {
                    UnityEngine.Object.Destroy(fly_effect);
                };
                if (_strikeEffect.tween_on_complete)
                {
                    Transform arrowTransform = fly_effect.transform.Find("ArrowSprite");
                    UISprite arrowSprite = null;
                    if (arrowTransform != null)
                    {
                        arrowSprite = arrowTransform.GetComponentInChildren<UISprite>();
                    }
                    if (arrowSprite != null)
                    {
                        Color fadeColor = arrowSprite.color;
                        fadeColor.a = 0;
                        HOTween.To(arrowSprite, ARROW_TWEEN_TIME, new TweenParms().Prop("color", fadeColor).OnComplete(DestroyFlyEffect).Ease(EaseType.EaseInCubic));
                    }
                    else
                    {
                        DestroyFlyEffect();
                    }
                }
                else
                {
                    DestroyFlyEffect();
                }
            }
        };
        if (fly_effect != null)
        {
            // Chain hops fly in half the base arrow time, 0.04 s.
            MyUtil.TweenShiftTransform(fly_effect.transform, ARROW_ANIM_TIME / 2f, flyVector, OnFlyCompleted, EaseType.EaseInCubic, 0);
        }
        else
        {
            OnFlyCompleted();
        }
    }

    /// <summary>
    /// Fires the projectile at target. On arrival it plays the hit effect and runs ImpactEffect, or
    /// ShowImpactEffect by default. If this monster is destroyed in flight, the projectile is
    /// removed and nothing else happens.
    /// </summary>
    private void ShowShootAnimation(Vector3 strikeVector, FieldMonster target, Common.VoidDelegate ImpactEffect = null, bool fireStrikeEvent = true, float attack_mult = 1, bool mainTarget = false)
    {
        if (this == null || transform == null)
        {
            return;
        }
        EffectData _strikeEffect = strikeEffect;
        SoundManager.Play(_strikeEffect.sound_name);
        Transform effectParent = transform.parent;
        GameObject fly_effect = null;
        // Melee effects create no projectile, so arrival happens at once.
        if (strikeEffect.self_effect != "meele")
        {
            fly_effect = PrefabCreator.CreateEffect(effectParent, transform.localPosition, _strikeEffect.fly_effect, _strikeEffect.size_multiplier * Data.effect_size);
        }
        float shift_x = 99 * (target.Coords.x - Coords.x);
        float shift_y = 73 * (target.Coords.y - Coords.y);
        Vector3 flyVector = new Vector3(shift_x, -shift_y, 0);
        if (fly_effect != null)
        {
            Vector3 flyAngles = Vector3.zero;
            float angle = (shift_y == 0 && shift_x == 0) ? 0 : Mathf.Atan(-shift_y / shift_x);
            flyAngles.z = angle * 180f / Mathf.PI;
            fly_effect.transform.localEulerAngles = flyAngles;
            // Enemy projectiles are mirrored in x.
            if (Data.Owner == MonsterData.OwnerType.ENEMY)
            {
                Vector3 flyScale = fly_effect.transform.localScale;
                flyScale.x *= -1;
                fly_effect.transform.localScale = flyScale;
            }
        }
        Common.VoidDelegate OnFlyCompleted = () =>
        {
            if (this == null || transform == null)
            {
                UnityEngine.Object.Destroy(fly_effect);
                return;
            }
            if (_strikeEffect != null && _strikeEffect.hit_effect != string.Empty && target != null && target.transform != null)
            {
                SkillEffect.CreateStrikedEffect(target.transform.parent, _strikeEffect.hit_effect, target.transform.position);
            }
            if (fly_effect != null)
            {
                TweenDelegate.TweenCallback DestroyFlyEffect = () =>
                {
                    UnityEngine.Object.Destroy(fly_effect);
                };
                if (_strikeEffect.tween_on_complete)
                {
                    Transform arrowTransform = fly_effect.transform.Find("ArrowSprite");
                    UISprite arrowSprite = null;
                    if (arrowTransform != null)
                    {
                        arrowSprite = arrowTransform.GetComponentInChildren<UISprite>();
                    }
                    if (arrowSprite != null)
                    {
                        Color fadeColor = arrowSprite.color;
                        fadeColor.a = 0;
                        HOTween.To(arrowSprite, ARROW_TWEEN_TIME, new TweenParms().Prop("color", fadeColor).OnComplete(DestroyFlyEffect).Ease(EaseType.EaseInQuad));
                    }
                    else
                    {
                        DestroyFlyEffect();
                    }
                }
                else
                {
                    DestroyFlyEffect();
                }
            }
            if (ImpactEffect == null)
            {
                ShowImpactEffect(target, fireStrikeEvent, attack_mult, mainTarget);
            }
            else
            {
                ImpactEffect();
            }
        };
        if (fly_effect != null)
        {
            // Flight time is ARROW_ANIM_TIME / fly_speed, so 0.04 s for a speed of 2.
            float flyTime = ARROW_ANIM_TIME / _strikeEffect.fly_speed;
            MyUtil.TweenShiftTransform(fly_effect.transform, flyTime, flyVector, OnFlyCompleted, EaseType.EaseInCubic, 0);
        }
        else
        {
            OnFlyCompleted();
        }
    }

    public void ShowStrikedEffect(Vector3 attackVector)
    {
    }

    /// <summary>
    /// Before the projectile flies, predicts whether this hit kills a boss target or whether return
    /// damage kills a boss attacker. It uses the same damage steps as ShowImpactEffect but makes
    /// its own blind roll. A predicted death clears TimeScaleBackRequired and sets
    /// FieldController.AlmostKilledBoss; nothing else changes.
    /// </summary>
    private void isItKillBoss(FieldMonster target, bool fireStrikeEvent = true, float attack_mult = 1, bool mainTarget = false)
    {
        bool target_is_boss = target is BossMonster;
        bool i_am_boss = this is BossMonster;
        if (target_is_boss || i_am_boss)
        {
            List<SkillData.ModifierType> target_modifiers = GetEnemyModifiers(target.Data.Owner);
            List<SkillData.SkillType> this_immunities = Data.Immunities();
            List<SkillData.ModifierType> my_modifiers = target.GetEnemyModifiers(Data.Owner);
            List<SkillData.SkillType> target_immunities = target.Data.Immunities();

            bool blindEffect = Common.IsChance(blind_procent, false);

            bool evade = target.Data.GetActiveBonus(0, SkillData.SkillType.EVADE, SkillData.TriggerType.UNDER_ATTACK, target_modifiers, this_immunities, i_am_boss) > 0;
            float result_attack = AttackAgainst(target) * attack_mult;
            float target_defence = target.DefenceAgainst(this);

            float pierce = Data.GetActiveBonus(target_defence, SkillData.SkillType.PIERCE, SkillData.TriggerType.ATTACK, my_modifiers, target_immunities, target_is_boss);
            float crit = Data.GetActiveBonus(1, SkillData.SkillType.CRIT, SkillData.TriggerType.ATTACK, my_modifiers, target_immunities, target_is_boss);
            bool instantKill = Data.GetActiveBonus(0, SkillData.SkillType.INSTANT_KILL, SkillData.TriggerType.ATTACK, my_modifiers, target_immunities, target_is_boss) > 0;

            Vector2 targetHypnoseTurnsAndMaxStars = GetHypnoseTurnsAndMaxStars(SkillData.TriggerType.ATTACK, target);
            int targetHypnoTurns = (int)targetHypnoseTurnsAndMaxStars[0];
            int targetHypnoMaxStars = (int)targetHypnoseTurnsAndMaxStars[1];
            bool hasHypnoByStriker = targetHypnoTurns > 0 && !(targetHypnoMaxStars > (int)target.Data.rarity);

            Vector2 monsterHypnoseTurnsAndMaxStars = target.GetHypnoseTurnsAndMaxStars(SkillData.TriggerType.UNDER_ATTACK, this);
            int monsterHypnoTurns = (int)monsterHypnoseTurnsAndMaxStars[0];
            int monsterHypnoMaxStars = (int)monsterHypnoseTurnsAndMaxStars[1];
            if (Fake_Hypnose)
                targetHypnoTurns = 1;
            bool hasHypnoStriked = monsterHypnoTurns > 0 && !(monsterHypnoMaxStars > (int)Data.rarity);

            // Reads as (evade and target not stunned) or blinded.
            evade = evade && target.Data.stun_time == 0 || blindEffect;

            if (pierce > 0)
            {
                target_defence -= pierce;
            }
            target_defence = Math.Max(0, target_defence);

            int _damage = MonsterData.GetDamage((int)result_attack, (int)target_defence);
            if (crit > 1)
            {
                _damage = (int)((float)_damage * crit);
            }

            float extra_damage = Data.GetActiveBonus(_damage, SkillData.SkillType.EXTRA_DAMAGE, SkillData.TriggerType.ATTACK, my_modifiers, target_immunities, target_is_boss);
            _damage = (int)(_damage + extra_damage);

            float block = target.Data.GetActiveBonus(_damage, SkillData.SkillType.BLOCK, SkillData.TriggerType.UNDER_ATTACK, target_modifiers, this_immunities, i_am_boss);
            _damage -= (int)block;
            _damage = Math.Max(0, _damage);

            // A miss deals nothing; an instant kill takes the target's full health unless either
            // side hypnotises.
            if (evade)
            {
                _damage = 0;
            }
            else if (instantKill && !hasHypnoByStriker && !hasHypnoStriked)
            {
                _damage = target.health;
            }

            // Return damage is capped at the target's health, and only the main target returns it.
            int return_damage = (int)target.Data.GetActiveBonus(_damage, SkillData.SkillType.RETURN_DAMAGE, SkillData.TriggerType.UNDER_ATTACK, target_modifiers, this_immunities, i_am_boss);
            return_damage = Math.Min(return_damage, target.health);
            if (!mainTarget)
            {
                return_damage = 0;
            }
            bool targetRebornOnDeath = target.Data.GetActiveBonus(max_health, SkillData.SkillType.REBORN, SkillData.TriggerType.DEATH, my_modifiers, target_immunities)
                > 0 && target.Data.GetMaxRebornCount(SkillData.TriggerType.DEATH, my_modifiers, target_immunities) > target.reborned_count;
            bool sourceRebornOnDeath = this.Data.GetActiveBonus(max_health, SkillData.SkillType.REBORN, SkillData.TriggerType.DEATH, target_modifiers, this_immunities) 
                > 0 && Data.GetMaxRebornCount(SkillData.TriggerType.DEATH, target_modifiers, this_immunities) > this.reborned_count;
            // A boss with reborns left does not count as about to die.
            bool targetWillBeAlmostKilled = target_is_boss && target.health - _damage <= 0 && !targetRebornOnDeath;
            bool sourceWillBeAlmostKilled = i_am_boss && (health - return_damage <= 0) && !sourceRebornOnDeath;
            if (targetWillBeAlmostKilled || sourceWillBeAlmostKilled)
            {
                TimeScaleBackRequired = false;
                FieldController.AlmostKilledBoss = true;
            }
        }
    }

    /// <summary>
    /// Resolves a landed hit on target. It works out the hit's outcome, shows the outcome text, and
    /// after the damage pause runs the trigger skills, applies the damage and continues with a
    /// chain, line, cleave or counter attack. With fireStrikeEvent set, every path ends in
    /// fireEventStriked, either directly or through OnAttackCompleted. The exception is a counter
    /// attack, where the counter-attacker's own fireEventStriked reports this monster's index.
    /// </summary>
    private void ShowImpactEffect(FieldMonster target, bool fireStrikeEvent = true, float attack_mult = 1, bool mainTarget = false)
    {
        if (monsterTerminated)
        {
            return;
        }

        // With no target, the strike simply ends.
        if (target == null)
        {
            if (fireStrikeEvent)
            fireEventStriked();
            return;
        }
        bool isBossAttacked = target is BossMonster;
        bool isMonsterAttacked = this is BossMonster;
        // Auras are refreshed first, so aura bonuses match the current distances.
        RefreshAuras();
        target.RefreshAuras();
        GameObject impact_effect = PrefabCreator.CreateEffect(
            target.transform.parent, target.transform.localPosition,
            strikeEffect.impact_effect, strikeEffect.size_multiplier * Data.effect_size);
        List<SkillData.SkillType> my_immunities = Data.Immunities();
        List<SkillData.SkillType> target_immunities = target.Data.Immunities();
        // target_modifiers holds this monster's modifiers as seen from the target's side, and
        // my_modifiers holds the target's as seen from this side.
        List<SkillData.ModifierType> target_modifiers = GetEnemyModifiers(target.Data.Owner);
        List<SkillData.ModifierType> my_modifiers = target.GetEnemyModifiers(Data.Owner);

        bool blindEffect = Common.IsChance(blind_procent, false);

        bool trueStrike = Data.GetActiveBonus(0, SkillData.SkillType.TRUE_STRIKE, SkillData.TriggerType.ATTACK, target_modifiers, my_immunities, isMonsterAttacked) > 0;
        bool evade = target.Data.GetActiveBonus(0, SkillData.SkillType.EVADE, SkillData.TriggerType.UNDER_ATTACK, target_modifiers, my_immunities, isMonsterAttacked) > 0;
        // True strike cancels evasion, and blindness makes the attacker miss even when the target
        // cannot evade.
        evade = (evade && target.Data.stun_time == 0 || blindEffect) && !trueStrike;
        // A counter attack cannot itself be countered, because counter_att_ind is set while this
        // monster is counter-attacking.
        bool counter_attack = target.Data.GetActiveBonus(1, SkillData.SkillType.COUNTER_ATTACK, SkillData.TriggerType.UNDER_ATTACK, target_modifiers, my_immunities, isMonsterAttacked) > 0 && counter_att_ind == -1;

        bool instantKill = Data.GetActiveBonus(0, SkillData.SkillType.INSTANT_KILL, SkillData.TriggerType.ATTACK, my_modifiers, target_immunities, isBossAttacked) > 0;
        bool anti_stun_my = Data.GetActiveBonus(0, SkillData.SkillType.ANTI_STUN, SkillData.TriggerType.ATTACK, target_modifiers, my_immunities, isMonsterAttacked) > 0;
        bool anti_stun_hit = target.Data.GetActiveBonus(0, SkillData.SkillType.ANTI_STUN, SkillData.TriggerType.ATTACK, my_modifiers, target_immunities, isBossAttacked) > 0;

        Vector2 targetHypnoseTurnsAndMaxStars = GetHypnoseTurnsAndMaxStars(SkillData.TriggerType.ATTACK, target);
        int targetHypnoTurns = (int)targetHypnoseTurnsAndMaxStars[0];
        int targetHypnoMaxStars = (int)targetHypnoseTurnsAndMaxStars[1];
        
        Vector2 monsterHypnoseTurnsAndMaxStars = target.GetHypnoseTurnsAndMaxStars(SkillData.TriggerType.UNDER_ATTACK, this);
        int monsterHypnoTurns = (int)monsterHypnoseTurnsAndMaxStars[0];
        int monsterHypnoMaxStars = (int)monsterHypnoseTurnsAndMaxStars[1];
        // Fake_Hypnose forces 2 turns before the rarity check below.
        if (Fake_Hypnose)
            targetHypnoTurns = 2;
        bool hasHypnoByStriker = targetHypnoTurns > 0 && !(targetHypnoMaxStars > (int)target.Data.rarity);
        bool hasHypnoStriked = monsterHypnoTurns > 0 && !(monsterHypnoMaxStars > (int)Data.rarity);

        int stun_plus = (int)Data.GetActiveBonus(0, SkillData.SkillType.STUN, SkillData.TriggerType.ATTACK, my_modifiers, target_immunities, isBossAttacked);
        int stun_enemy = (int)target.Data.GetActiveBonus(0, SkillData.SkillType.STUN, SkillData.TriggerType.UNDER_ATTACK, target_modifiers, my_immunities, isMonsterAttacked);
        // Anti-stun on either side cancels the stun that side would receive.
        if (anti_stun_my)
        {
            stun_plus = 0;
        }
        if (anti_stun_hit)
        {
            stun_enemy = 0;
        }
        float crit = Data.GetActiveBonus(1, SkillData.SkillType.CRIT, SkillData.TriggerType.ATTACK, my_modifiers, target_immunities, isBossAttacked);

        float attack_with_bonuses = AttackAgainst(target) * attack_mult;
        int cleave_attack = (int)Data.GetActiveBonus(attack_with_bonuses, SkillData.SkillType.CLEAVE, SkillData.TriggerType.ATTACK, my_modifiers, target_immunities, isBossAttacked);
        int cleave_area_radius = (int)Data.GetActiveBonus(attack_with_bonuses, SkillData.SkillType.CLEAVE, SkillData.TriggerType.ATTACK, my_modifiers, target_immunities, isBossAttacked, true);
        float result_defence = target.DefenceAgainst(this);

        float pierce = Data.GetActiveBonus(result_defence, SkillData.SkillType.PIERCE, SkillData.TriggerType.ATTACK, my_modifiers, target_immunities, isBossAttacked);
        bool stealSkill = Data.GetActiveBonus(0, SkillData.SkillType.STEAL_SKILL, SkillData.TriggerType.ATTACK, my_modifiers, target_immunities, isBossAttacked) > 0;
        bool stealSkillOther = target.Data.GetActiveBonus(0, SkillData.SkillType.STEAL_SKILL, SkillData.TriggerType.UNDER_ATTACK, target_modifiers, my_immunities, isMonsterAttacked) > 0;

        float chain_light_mult = Data.GetActiveBonus(1, SkillData.SkillType.CHAIN_ATTACK, SkillData.TriggerType.ATTACK, my_modifiers, target_immunities, isBossAttacked);
        float line_attack_mult = Data.GetActiveBonus(1, SkillData.SkillType.LINE_ATTACK, SkillData.TriggerType.ATTACK, my_modifiers, target_immunities, isBossAttacked);
        // Skill steal copies the other monster's first skill into this monster's list.
        if (stealSkill && target.Data.Skills.Count > 0)
        {
            Data.Skills.Add(target.Data.Skills[0]);
        }

        if (stealSkillOther && Data.Skills.Count > 0)
        {
            target.Data.Skills.Add(Data.Skills[0]);
        }

        // DOUBLE_ATTACK is read once per chain: a bonus of 3 gives 2 extra strikes, each started
        // by Strike from the impact callback.
        if (extra_strikes == 0 && !extra_striking)
        {
            extra_strikes = (int)Data.GetActiveBonus(1, SkillData.SkillType.DOUBLE_ATTACK, SkillData.TriggerType.ATTACK, my_modifiers, target_immunities, isBossAttacked) - 1;
            if (extra_strikes > 0)
            {
                extra_striking = true;
            }
		}
		
        // The target is stunned only when the hit lands; the attacker's stun from the target's
        // skill applies either way.
        if (!evade)
        {
            target.ApplyStun(stun_plus);
        }
        ApplyStun(stun_enemy);

        // Damage steps: pierce lowers defence (floored at 0), GetDamage combines attack and
        // defence, a crit above 1 multiplies and truncates, EXTRA_DAMAGE adds, BLOCK subtracts,
        // and the result is floored at 0. Defence 50 with pierce 20 uses 30; damage 40 with crit
        // 1.5 becomes 60; block 15 then leaves 45.
        if (pierce > 0)
        {
            result_defence -= pierce;
        }
        result_defence = Math.Max(0, result_defence);

        int _damage = MonsterData.GetDamage((int)attack_with_bonuses, (int)result_defence);
        if (crit > 1)
        {
            _damage = (int)((float)_damage * crit);
        }

        float extra_damage = Data.GetActiveBonus(_damage, SkillData.SkillType.EXTRA_DAMAGE, SkillData.TriggerType.ATTACK, my_modifiers, target_immunities, isBossAttacked);
        _damage = (int)(_damage + extra_damage);

        float block = target.Data.GetActiveBonus(_damage, SkillData.SkillType.BLOCK, SkillData.TriggerType.UNDER_ATTACK, target_modifiers, my_immunities, isMonsterAttacked);
        _damage -= (int)block;
        _damage = Math.Max(0, _damage);

        if (_damage < 0)
        {
            Debug.LogError(target.name + " recieved damage " + _damage + " from " + base.name + ", attack: " + attack_with_bonuses + ", target_defence: " + result_defence);
        }
        // Outcome order: evade sets damage to 0; hypnosis on either side ends the strike with no
        // damage; an instant kill sets damage to the target's health. Otherwise the text names
        // crit, block, pierce or attack-plus, in that priority.
        if (evade)
        {
            _damage = 0;
            if (blindEffect)
            {
                ShowEffect(SkillEffect.EffectType.MISS);
            }
            else
            {
                ShowEvadeEffect(target.transform);
            }
        }
        else if (hasHypnoByStriker || hasHypnoStriked)
        {
            // The striker's hypnosis of the target wins over the target's hypnosis of the striker.
            if (hasHypnoByStriker)
            {
                target.Hypnose(Data.Owner, targetHypnoTurns);
            }
            else
            {
                Hypnose(Data.Owner, monsterHypnoTurns);
            }
            if (fireStrikeEvent)
            fireEventStriked();
            return;
        }
        else if (instantKill)
        {
            _damage = target.health;
            target.ShowEffect(SkillEffect.EffectType.INSTANT_KILL);
        }
        else if (crit > 1)
        {
            target.ShowEffect(SkillEffect.EffectType.CRIT, _damage);
        }
        else if (block > 0)
        {
            target.ShowEffect(SkillEffect.EffectType.BLOCK, _damage);
        }
        else if (pierce > 0)
        {
            target.ShowEffect(SkillEffect.EffectType.PIERCE, _damage);
        }
        else if (Data.GetAttackPlusBonus(target.Data, SkillData.TriggerType.ATTACK) > 0)
        {
            target.ShowEffect(SkillEffect.EffectType.ATTACK_PLUS, _damage);
        }
        else
        {
            target.ShowEffect(SkillEffect.EffectType.DAMAGE, _damage);
        }
        // Only army hits that are not instant kills update StrongestHit.
        if (UserDataStorage.achievements.StrongestHit < _damage)
        {
            if (this is ArmyMonster && !instantKill)
            {
                UserDataStorage.achievements.StrongestHit = _damage;
            }
        }
        if (!evade)
        {
            target.ShowStrikedEffect(target.transform.position - transform.position);
        }

        int return_damage = (int)target.Data.GetActiveBonus(_damage, SkillData.SkillType.RETURN_DAMAGE, SkillData.TriggerType.UNDER_ATTACK, target_modifiers, my_immunities, isMonsterAttacked);
        return_damage = Math.Min(return_damage, target.health);
        if (!mainTarget)
        {
            return_damage = 0;
        }
        // In boss fights the time scale returns to 1 after 0.025 s if TimeScaleBackRequired is
        // still set. A predicted boss death switches to BOSS_TIME_SCALE and sets AlmostKilledBoss.
        if (target is BossMonster || this is BossMonster)
        {
            Common.VoidDelegate OnTimerEnded = () =>
            {
                if (TimeScaleBackRequired)
                {
                    FieldUtils.SetTimeScale(1);
                }
                TimeScaleBackRequired = false;
            };
            TimeScaleBackRequired = true;
            Initializer.WaitForProcedure((MEELE_ANIM_TIME/4f), OnTimerEnded);

            // The target boss dies only once it has used all of its reborns.
            bool targetBossWillDie = target is BossMonster && target.health - _damage <= 0
                && target.reborned_count == target.Data.GetMaxRebornCount(SkillData.TriggerType.DEATH, target.GetEnemyModifiers(Data.Owner), target.Data.Immunities());
            bool sourceBossWillDie = this is BossMonster && !(health - return_damage > 0);
            if (targetBossWillDie || sourceBossWillDie)
            {
                FieldUtils.SetTimeScale(Constants.BOSS_TIME_SCALE);
                FieldController.AlmostKilledBoss = true;
            }
        }
        //Apply Damage
        Common.VoidDelegate OnImpactComplete = () =>
        {
            // Impact callback, run after the damage pause. It stops after termination, removes the
            // impact effect, and ends the strike if the target is gone.
            if (monsterTerminated)
            {
                return;
            }
            if (impact_effect != null)
            {
                MonoBehaviour.Destroy(impact_effect);
            }
            if (target == null)
            {
				if (fireStrikeEvent)
				fireEventStriked();
                return;
            }
            // On a miss it goes on with the next extra strike, or else ends the strike.
            if (evade)
            {
                if (extra_strikes > 0 && target != null)
                {
                    extra_strikes--;
                    Strike(target);
                }
                else if (fireStrikeEvent)
                {
                    fireEventStriked();
                }
                return;
            }
            // Saved before damage; the first chain hop starts from it.
            Vector3 target_pos = target.transform.localPosition;
            // Trigger skills run on both sides before the damage is applied, attacker first in
            // each pair.
            ApplyStealBonuses(SkillData.TriggerType.ATTACK, _damage, target);
            target.ApplyStealBonuses(SkillData.TriggerType.UNDER_ATTACK, 0, this);

            ApplyBuffBonuses(SkillData.TriggerType.ATTACK, target);
            target.ApplyBuffBonuses(SkillData.TriggerType.UNDER_ATTACK, this);

            CheckCanTransform(SkillData.TriggerType.ATTACK, target);
            target.CheckCanTransform(SkillData.TriggerType.UNDER_ATTACK, this);

            CheckTrySummon(SkillData.TriggerType.ATTACK, target);
            target.CheckTrySummon(SkillData.TriggerType.UNDER_ATTACK, this);

            TrySwapStats(SkillData.TriggerType.ATTACK, target);
            target.TrySwapStats(SkillData.TriggerType.UNDER_ATTACK, this);

            target.TryBlind(SkillData.TriggerType.UNDER_ATTACK, this);

            // A lethal hit runs the DEATH and KILL chain inside ApplyDamage.
            target.ApplyDamage(_damage, this, true);
            bool trgHp = target != null && target.health > 0;
            // The attacker's ATTACK blind applies only if the target survived.
            if (trgHp)
            {
                TryBlind(SkillData.TriggerType.ATTACK, target);
            }
            // Final step, in order: a KILL cleave around a dead target, then return damage (ending
            // the strike if it kills this monster), then the next extra strike if the target
            // lives, or else the strike event.
            Common.VoidDelegate OnAttackCompleted = () =>
            {
                bool trgHpCheck = target != null && target.health > 0;
                if (!trgHpCheck)
                {
                    int cleave_attack_kill = (int)Data.GetActiveBonus(attack_with_bonuses, SkillData.SkillType.CLEAVE, SkillData.TriggerType.KILL, my_modifiers, target_immunities, isBossAttacked);
                    int cleave_area_radius_kill = (int)Data.GetActiveBonus(attack_with_bonuses, SkillData.SkillType.CLEAVE, SkillData.TriggerType.KILL, my_modifiers, target_immunities, isBossAttacked, true);
                    if (cleave_attack_kill > 0)
                    {
                        ArrayList cleavedEnemies = new ArrayList();
                        cleavedEnemies = target.GetMonstersInRange(Mathf.Max(cleave_area_radius_kill, 1));
                        DistributeCleaveAttack(cleave_attack_kill, cleavedEnemies, () =>
                            {
                            });
                    }
                }
                if (return_damage > 0)
                {
                    SoundManager.Play("skl_return");
                    ShowEffect(SkillEffect.EffectType.DAMAGE, return_damage);
                    if (trgHpCheck)
                    {
                        target.ShowEffect(SkillEffect.EffectType.RETURN_DAMAGE, return_damage, string.Empty, false);
                    }
                    ApplyDamage(return_damage, target, true);
                    if (health == 0 && fireStrikeEvent)
                    {
                        fireEventStriked();
                        return;
                    }
                }
                if (extra_strikes > 0 && trgHpCheck)
                {
                    extra_strikes--;
                    Strike(target);
                }
                else
                {
                    if (fireStrikeEvent)
                    fireEventStriked();
                }
            };

            // Area damage and push back run on both sides before the follow-up attack.
            TryMakeAreaDamage(SkillData.TriggerType.ATTACK, target, (int)attack_with_bonuses);
            target.TryMakeAreaDamage(SkillData.TriggerType.UNDER_ATTACK, this, _damage);
            TryPushBack(SkillData.TriggerType.ATTACK, target);
            target.TryPushBack(SkillData.TriggerType.UNDER_ATTACK, this);

            if (chain_light_mult > 0)
            {
                // Minus one, because the main target has already taken the first hit.
                int chain_target_num = (int)Data.GetActiveBonus(0, SkillData.SkillType.CHAIN_ATTACK, SkillData.TriggerType.ATTACK, my_modifiers, target_immunities, isBossAttacked, true) -1;
                DistributeChainAttack(target, attack_with_bonuses, chain_light_mult, chain_target_num, OnAttackCompleted, target_pos);
            }
            else if (line_attack_mult > 0)
            {
                int line_target_num= (int)Data.GetActiveBonus(0, SkillData.SkillType.LINE_ATTACK, SkillData.TriggerType.ATTACK, my_modifiers, target_immunities, isBossAttacked, true);
                DistributeLineAttack(target, attack_with_bonuses, line_attack_mult, line_target_num, OnAttackCompleted, target_pos);
            }
            else if (cleave_attack > 0)
            {
                ArrayList cleavedEnemies = new ArrayList();
                cleavedEnemies = target.GetMonstersInRange(Mathf.Max(cleave_area_radius, 1));
                DistributeCleaveAttack(cleave_attack, cleavedEnemies, OnAttackCompleted);
            }
            else
            {
                bool trgHp_ = target != null && target.health > 0;
                bool inrange = FieldUtils.TilesBetweenMonsters(target, this) <= target.range;
                // A counter attack needs a living target that has this monster in its own range,
                // has COUNTER_ATTACK and is not stunned.
                if (trgHp_ && inrange && counter_attack && target.CanStrike)
                {
                    target.ShowEffect(SkillEffect.EffectType.COUNTER_ATTACK);
					target.Strike(this, true);
                }
                else
                {
                    OnAttackCompleted();
                }
            }
        };
        target.ShowApplyDamageAnimatinon(strikeEffect.impact_color, OnImpactComplete);

    }

    /// <summary>
    /// Waits IMPACT_ANIM_TIME (0.05 s) and then calls OnComplete if given.
    /// </summary>
    private void ShowApplyDamageAnimatinon(Color endColor, Common.VoidDelegate OnComplete = null, bool useSavedColor = false)
    {
        Common.VoidDelegate OnTimerEnded = () =>
        {
            if (OnComplete != null)
            {
                OnComplete();
            }
        };
        Initializer.WaitForProcedure(IMPACT_ANIM_TIME, OnTimerEnded);
    }

    private Transform BlurEffect_1;
    private Transform BlurEffect_2;
    /// <summary>
    /// Sets up two ghost copies of the image (children Blur1 and Blur2) with the same atlas,
    /// sprite, colour, scale, position and rotation. They sit one and two depth steps behind the
    /// image and are fully transparent until the melee lunge fades them in.
    /// </summary>
    private void InitBlur()
    {
        BlurEffect_1 = transform.Find("Blur1");
        BlurEffect_2 = transform.Find("Blur2");
        BlurEffect_1.GetComponent<UISprite>().atlas = Image.atlas;
        BlurEffect_2.GetComponent<UISprite>().atlas = Image.atlas;
        BlurEffect_1.GetComponent<UISprite>().spriteName = Image.spriteName;
        BlurEffect_2.GetComponent<UISprite>().spriteName = Image.spriteName;
        BlurEffect_1.GetComponent<UISprite>().depth = Image.depth - 1;
        BlurEffect_2.GetComponent<UISprite>().depth = Image.depth - 2;
        BlurEffect_1.GetComponent<UISprite>().color = Image.color;
        BlurEffect_2.GetComponent<UISprite>().color = Image.color;
        BlurEffect_1.GetComponent<UISprite>().alpha = 0;
        BlurEffect_2.GetComponent<UISprite>().alpha = 0;
        BlurEffect_1.localScale = imageScale;
        BlurEffect_2.localScale = imageScale;
        BlurEffect_1.localPosition = Image.transform.localPosition;
        BlurEffect_2.localPosition = Image.transform.localPosition;
        BlurEffect_1.localRotation = Image.transform.localRotation;
        BlurEffect_2.localRotation = Image.transform.localRotation;
    }

    /// <summary>
    /// Lunges toward the target (strikeVector × 45 units) in 0.1 s with a cubic ease-in. It calls
    /// OnComplete at the far point, then returns in 0.05 s after a 0.01 s delay, with two blur
    /// ghosts trailing the lunge.
    /// </summary>
    private void MeeleSelfEffect(Vector3 strikeVector, Common.VoidDelegate OnComplete = null, Common.VoidDelegate OnAnimComplete = null)
    {
        if (this == null)
        {
            Debug.LogWarning("this == null = " + (this == null));
            OnComplete();
            return;
        }
        // An unfinished evade dodge is stopped and its saved rest position restored, so the lunge
        // starts from rest.
        if (unshiftPosExist)
        {
            HOTween.Kill(transform);
            unshiftPosExist = false;
            transform.localPosition = unshiftPos;
        }
        Vector3 startVal = transform.localPosition;
        Vector3 endVal = transform.localPosition + strikeVector * MEELE_STRIKE_SHIFT;

        Quaternion standartRotation = transform.localRotation;

        // Counts overlapping lunges, so the transform's tweens are killed only when the last one
        // returns.
        _attackTweens++;
        TweenDelegate.TweenCallback OnBounceOutCompleted = () =>
        {
            if (monsterTerminated)
            {
                return;
            }
            _attackTweens--;
            if (_attackTweens == 0)
            {
                HOTween.Kill(transform);
            }
            ApplyEulerAngles(new Vector3(0, (Data.Owner == MonsterData.OwnerType.PLAYER) ? 0 : 180, 0));
            if (OnAnimComplete != null)
            {
                OnAnimComplete();
            }
        };

        TweenDelegate.TweenCallback OnBounceInCompleted = () =>
        {
            if (transform == null)
            {
                OnBounceOutCompleted();
                return;
            }
            //Bounce Out
            HOTween.To(this.transform, MEELE_ANIM_TIME / 2f, new TweenParms()
                .Prop("localPosition", startVal)
                .Ease(EaseType.EaseOutCubic)
                .OnComplete(OnBounceOutCompleted)
                .Delay(0.01f));

            if (OnComplete != null)
            {
                OnComplete();
            }
        };

        TweenDelegate.TweenCallback OnStarted = () =>
        {
            if (transform != null)
            {
                // The ghosts are set up on first use.
                if (BlurEffect_1 == null || BlurEffect_2 == null)
                {
                    InitBlur();
                }
                Vector3 from1 = Image.transform.position + (strikeVector * MEELE_STRIKE_SHIFT) / 5;
                Vector3 from2 = Image.transform.position + (strikeVector * MEELE_STRIKE_SHIFT) / 2;

                BlurEffect_1.position = from1;
                BlurEffect_2.position = from2;

                // With a cubic ease-in the covered fraction is (t/T)³, so reaching 1/5 and 1/2 of
                // the lunge takes T·0.2^(1/3) ≈ 0.058 s and T·0.5^(1/3) ≈ 0.079 s. Each ghost
                // appears at 0.8 alpha at that moment and has faded out by 0.2 s.
                float WaitTime1 = Mathf.Pow(0.2f, 1 / 3f) * MEELE_ANIM_TIME;
                float WaitTime2 = Mathf.Pow(0.5f, 1 / 3f) * MEELE_ANIM_TIME;

                Common.VoidDelegate alphaAnimation1 = () =>
                {
                    TweenDelegate.TweenCallback alphaAnimationCallBack = () =>
                    {
                        HOTween.Complete(BlurEffect_1);
                        HOTween.Complete(BlurEffect_1.GetComponent<UISprite>());
                        BlurEffect_1.GetComponent<UISprite>().alpha = 0;
                    };
                    BlurEffect_1.GetComponent<UISprite>().alpha = 0.8f;
                    HOTween.To(BlurEffect_1.GetComponent<UISprite>(), MEELE_ANIM_TIME * 2 - WaitTime1, new TweenParms().Prop("alpha", 0).Ease(EaseType.EaseInCubic).OnComplete(alphaAnimationCallBack));
                };

                Common.VoidDelegate alphaAnimation2 = () =>
                {
                    TweenDelegate.TweenCallback alphaAnimationCallBack = () =>
                    {
                        HOTween.Complete(BlurEffect_2);
                        HOTween.Complete(BlurEffect_2.GetComponent<UISprite>());
                        BlurEffect_2.GetComponent<UISprite>().alpha = 0;
                    };
                    BlurEffect_2.GetComponent<UISprite>().alpha = 0.8f;
                    HOTween.To(BlurEffect_2.GetComponent<UISprite>(), MEELE_ANIM_TIME * 2 - WaitTime2, new TweenParms().Prop("alpha", 0).Ease(EaseType.EaseInCubic).OnComplete(alphaAnimationCallBack));
                };
                Initializer.WaitForProcedure(WaitTime1, alphaAnimation1);
                Initializer.WaitForProcedure(WaitTime2, alphaAnimation2);
                
                HOTween.To(BlurEffect_1, MEELE_ANIM_TIME * 2, new TweenParms().Prop("position", from1));
                HOTween.To(BlurEffect_2, MEELE_ANIM_TIME * 2, new TweenParms().Prop("position", from2));
                // Finish any tween still running on the transform before the lunge starts.
                HOTween.Complete(transform);
                TweenDelegate.TweenCallback OnPause = () =>
                {
                };
                HOTween.To(this.transform, MEELE_ANIM_TIME, new TweenParms().Prop("localPosition", endVal).Prop("localRotation", standartRotation).Ease(EaseType.EaseInCubic).OnComplete(OnBounceInCompleted).OnPause(OnPause));
            }
            else
            {
                OnBounceInCompleted();
            }
        };

        OnStarted();
        HOTween.Play(transform);
    }

    /// <summary>
    /// Destroys every effect recorded in onMonsterEffect, skipping those already destroyed, and
    /// empties the list.
    /// </summary>
    public void ClearAllEffects()
    {
        for (int i = onMonsterEffect.Count - 1; i > -1; i--)
        {
            if (onMonsterEffect[i] != null)
            {
                MonoBehaviour.Destroy(onMonsterEffect[i]);
            }
        }
        onMonsterEffect.Clear();
    }

    /// <summary>
    /// Removes child objects named "STUN_Effect", the name ShowEffect gives the static stun text.
    /// Errors are logged, not thrown.
    /// </summary>
    protected void RemoveStunEffect()
    {
        try
        {
            string effectName = SkillEffect.EffectType.STUN + "_Effect";
            for (int i = transform.childCount - 1; i > -1; i--)
            {
                if (transform.GetChild(i).gameObject.name == effectName)
                {
                    MonoBehaviour.Destroy(transform.GetChild(i).gameObject);
                }
            }
        }
        catch
        {
            Debug.LogError("Error removing Stun Effect on monster ");
        }
    }

    /// <summary>
    /// Removes child objects named "BLIND_Effect", logging any error.
    /// </summary>
    protected void RemoveBlindEffect()
    {
        try
        {
            string effectName = SkillEffect.EffectType.BLIND + "_Effect";
            for (int i = transform.childCount - 1; i > -1; i--)
            {
                if (transform.GetChild(i).gameObject.name == effectName)
                {
                    MonoBehaviour.Destroy(transform.GetChild(i).gameObject);
                }
            }
        }
        catch
        {
            Debug.LogError("Error removing Blind Effect on monster ");
        }
    }

    //Remove effect on monster
    protected void RemoveStatBoostEffect()
    {
        // Only the first child named "STAT_BOOST_Effect" is removed.
        try
        {
            string effectName = SkillEffect.EffectType.STAT_BOOST + "_Effect";
            Transform effect = transform.Find(effectName);
            if (effect != null)
            {
                MonoBehaviour.Destroy(effect.gameObject);
            }
        }
        catch
        {
            Debug.LogError("Error removing Stat Boost Effect on monster");
        }
    }

    /// <summary>
    /// Shows a sprite effect, floating text, or both, of eff_type on this monster. The switch sets
    /// per-type text, colour, sound, parent and offset, and may force showText or showEff on or
    /// off. Effects parented to the monster are recorded for ClearAllEffects.
    /// </summary>
    public virtual void ShowEffect(SkillEffect.EffectType eff_type, float eff_value = 0, string add_value = "", bool showText = true, bool showEff = true, Vector3 posShift = default(Vector3), bool isGlobalEffect = false)
    {
        if (this == null)
        {
            return;
        }
        Vector3 plusEP = transform.localPosition + TEXT_EFFECT_POS + posShift;
        // plusPos is for children of the monster, so posShift is divided by its scale; plusEP is
        // in the parent's space.
        Vector3 plusPos = TEXT_EFFECT_POS + posShift / transform.localScale.x;
        Vector3 effectPos;
        float textSizeMultiplier = 1;
        Transform effectParent = transform;
        if (isGlobalEffect)
        {
            effectParent = FieldController.instance.MonsterAndObjects;
        }

        bool needColorChange = true;
        Transform parentForFlyingTextTray = null;
        // Army monsters parent text to themselves; enemies parent it to the shared
        // MonsterAndObjects node and scale it by their own scale.
        if (this is ArmyMonster)
        {
            effectPos = transform.position;
            parentForFlyingTextTray = transform;
            plusEP = plusPos;
        }
        else
        {
            parentForFlyingTextTray = FieldController.instance.MonsterAndObjects;

            if (transform.localScale.x != 0)
            {
                textSizeMultiplier *= transform.localScale.x;
            }
            effectPos = transform.position;
            // Larger enemies shift the effect by posShift.
            if (Data.size != 1)
            {
                effectPos += posShift;
            }
        }

        string add_value_plus = string.Empty;
        string add_value_minus = string.Empty;
        Color flying_color_plus = Color.white;
        bool disableColorChange = false;

        switch (eff_type)
        {
            case SkillEffect.EffectType.BLUNT_STRIKE:
                effectParent = FieldController.instance.MonsterAndObjects;
                break;
            case SkillEffect.EffectType.LIGHTNING_LARGE:
                effectParent = FieldController.instance.MonsterAndObjects;
                break;
            case SkillEffect.EffectType.CLAW_STRIKE:
            case SkillEffect.EffectType.SWORD_STRIKE:
                effectPos += new Vector3(30, 0, 0);
                effectParent = FieldController.instance.MonsterAndObjects;
                break;
            case SkillEffect.EffectType.FLOOR_BLOOD_red:
            case SkillEffect.EffectType.FLOOR_BLOOD_green:
            case SkillEffect.EffectType.FLOOR_BLOOD_black:
                effectPos += new Vector3(0, -30, 15);
                effectParent = FieldController.instance.MonsterAndObjects;
                break;
            case SkillEffect.EffectType.RETURN_DAMAGE:
                add_value_plus = Localization.instance.Get("#returned");
                flying_color_plus = Color.red;
                plusEP += new Vector3(0, -20, 0);
                showText = true;
                break;
            case SkillEffect.EffectType.BLOCK:
                add_value_plus = Localization.instance.Get("#block");
                add_value_minus = eff_value.ToString();
                SoundManager.Play("skl_block");
                flying_color_plus = Color.gray;
                effectPos += new Vector3(0, 0, -10);
                break;
            case SkillEffect.EffectType.BLIND:
                needColorChange = false;
                SoundManager.Play("skl_blind");
                effectParent = transform;
                effectPos = transform.position + plusPos;
                effectPos += new Vector3(0, 0, 15);
                flying_color_plus = MyUtil.EMERALD_GREEN_COLOR;
                if (showText)
                {
                    plusEP += new Vector3(0, -20, 0);
                    add_value_plus = Localization.instance.Get("#blind");
                }
                break;
            case SkillEffect.EffectType.STAT_BOOST:
                needColorChange = false;
                effectParent = transform;
                effectPos += new Vector3(0, 0, 15);
                break;
            case SkillEffect.EffectType.PIERCE:
                SoundManager.Play("skl_ignore");
                showEff = false;
                flying_color_plus = Color.blue;
                effectPos += new Vector3(0, 0, -11);
                showText = true;
                add_value_plus = Localization.instance.Get("#pierce");
                add_value_minus = eff_value.ToString();
                // Numbers above 100000 show in thousands, so 1,000,000 becomes "1000k".
                if (eff_value > 100000)
                {
                    add_value_minus = (int)(eff_value / 1000) + "k";
                }
                break;
            case SkillEffect.EffectType.MISS:
                add_value_plus = Localization.instance.Get("#miss");
                flying_color_plus = Color.blue;
                showEff = false;
                effectPos += new Vector3(0, 0, -10);
                break;
            case SkillEffect.EffectType.BUFF:
                add_value_plus = "+" + eff_value + " " + Localization.instance.Get("#" + add_value);
                SoundManager.Play("skl_buff");
                parentForFlyingTextTray = transform;
                plusEP = plusPos;
                flying_color_plus = Color.green;
                effectPos += new Vector3(0, 0, -10);
                break;
            case SkillEffect.EffectType.DEBUFF:
                add_value_plus = eff_value + " " + Localization.instance.Get("#" + add_value);
                SoundManager.Play("skl_debuff");
                parentForFlyingTextTray = transform;
                plusEP = plusPos;
                flying_color_plus = Color.red;
                effectPos += new Vector3(0, 0, -10);
                break;
            case SkillEffect.EffectType.DEATH:
                effectParent = FieldController.instance.MonsterAndObjects;
                add_value_plus = Localization.instance.Get("#capture");
                flying_color_plus = Color.green;
                break;
            case SkillEffect.EffectType.CHAIN_ATTACK:
                add_value_plus = eff_value.ToString();
                flying_color_plus = Color.white;
                break;
            case SkillEffect.EffectType.PUSH_BACK:
                flying_color_plus = Color.white;
                SoundManager.Play("skl_pushback");
                break;
            case SkillEffect.EffectType.COUNTER_ATTACK:
                add_value_plus = Localization.instance.Get("#counter_attack");
                flying_color_plus = Color.red;
                effectPos += new Vector3(0, 0, -10);
                break;
            case SkillEffect.EffectType.CRIT:
                add_value_plus = Localization.instance.Get("#crit");
                SoundManager.Play("skl_crit");
                add_value_minus = eff_value.ToString();
                if (eff_value > 100000)
                {
                    add_value_minus = (int)(eff_value / 1000) + "k";
                }
                flying_color_plus = Color.red;
                effectPos += new Vector3(0, 0, -10);
                break;
            case SkillEffect.EffectType.HEALING:
                add_value_plus = "+" + eff_value.ToString();
                // A heal of 0 shows the "healing not required" text instead of +0.
                if (eff_value == 0)
                {
                    add_value_plus = Localization.instance.Get("#healing_not_required");
                }
                effectPos += new Vector3(Data.image_x_shift, Data.image_y_shift - 27, -40);
                flying_color_plus = Color.green;
                parentForFlyingTextTray = transform;
                plusEP = plusPos;
                break;
            case SkillEffect.EffectType.HEALING_GREEN:
                add_value_plus = "+" + eff_value.ToString();
                effectPos += new Vector3(Data.image_x_shift, Data.image_y_shift - 7, -40);
                flying_color_plus = Color.green;
                parentForFlyingTextTray = transform;
                plusEP = plusPos;
                break;
            case SkillEffect.EffectType.MINE_DAMAGE:
                add_value_plus = eff_value.ToString();
                effectPos += new Vector3(Data.image_x_shift, Data.image_y_shift - 7, -40);
                flying_color_plus = Color.red;
                break;
            case SkillEffect.EffectType.INSTANT_KILL:
                add_value_plus = Localization.instance.Get("#instant_kill");
                SoundManager.Play("skl_kill");
                flying_color_plus = Color.magenta;
                effectPos += new Vector3(0, 0, -10);
                break;
            case SkillEffect.EffectType.REBORN:
                add_value_plus = Localization.instance.Get("#reborn");
                SoundManager.Play("skl_reborn");
                flying_color_plus = Color.green;
                effectPos += new Vector3(0, 0, -10);
                break;
            case SkillEffect.EffectType.STEAL:
                add_value_plus = (eff_value < 0) ? "" : "+";
                add_value_plus = add_value_plus + eff_value + " " + Localization.instance.Get("#" + add_value);
                SoundManager.Play("skl_vampire");
                flying_color_plus = (eff_value < 0) ? Color.red : Color.magenta;
                break;
            case SkillEffect.EffectType.ATTACK_PLUS:
                add_value_plus = Localization.instance.Get("#skill_attack_plus_flying_message");
                add_value_minus = eff_value.ToString();
                effectPos += new Vector3(0, 0, -10);
                flying_color_plus = Color.red;
                break;
            case SkillEffect.EffectType.STUN:
                add_value_plus = Localization.instance.Get("#stun");
                SoundManager.Play("skl_stun");
                flying_color_plus = Color.gray;
                disableColorChange = true;
                effectPos += new Vector3(0, 0, -20);
                break;
            case SkillEffect.EffectType.DAMAGE:
                showEff = false;
                add_value_plus = eff_value.ToString();
                if (eff_value > 100000)
                {
                    add_value_plus = (int)(eff_value / 1000) + "k";
                }
                flying_color_plus = new Color(1, 0.95f, 0.5f, 1);
                effectPos += new Vector3(0, 0, -11);
                break;
            case SkillEffect.EffectType.LEVEL_UP:
                showEff = false;
                break;
            case SkillEffect.EffectType.EXP:
                add_value_plus = Localization.instance.Get("#exp_effect").Replace("%exp_val%", eff_value.ToString());
                showEff = false;
                plusEP = plusPos;
                parentForFlyingTextTray = transform;
                flying_color_plus = Color.white;
                textSizeMultiplier = 1;
                break;
            case SkillEffect.EffectType.RESURRECT:
                effectPos += new Vector3(0, -50, 0);
                break;
            case SkillEffect.EffectType.NEW_MONSTER:
                add_value_plus = Localization.instance.Get("#new_known_monster");
                effectParent = transform;
                effectPos = transform.position;
                flying_color_plus = Color.yellow;
                break;
            case SkillEffect.EffectType.TRANSFORM:
                effectPos += new Vector3(0, 0, -10);
                break;
            case SkillEffect.EffectType.CAPTURE:
                effectPos += new Vector3(0, 0, -10);
                showText = false;
                break;
            case SkillEffect.EffectType.LOW_HP:
                add_value_plus = Localization.instance.Get("#low_hp_effect");
                flying_color_plus = Color.white;
                showText = false;
                showEff = false;
                break;
        }

        // Coordinates the controller reports as unavailable push every position 20 units back in
        // z.
        if (!FieldController.CheckCoordsForAvailability(Coords))
        {
            effectPos += new Vector3(0, 0, 20);
            plusPos += new Vector3(0, 0, 20);
            plusEP += new Vector3(0, 0, 20);
        }
        if (showEff)
        {
            effectPos += new Vector3(0, 0, 10);
            int GuiLayer = -1;
            // Every type except floor blood is created on the GUI root's layer.
            if (!typesChangeLayer.Contains(eff_type))
            {
                GuiLayer = Initializer.GUI_Root.layer;
            }
            GameObject staticAni = SkillEffect.CreateEffectGlobal(effectParent, effectPos, eff_type, needColorChange, GuiLayer);
            // Only effects parented to the monster are tracked, since those follow it and must be
            // destroyed with it.
            if (effectParent == transform)
            {
                onMonsterEffect.Add(staticAni);
            }
        }
        if (showText)
        {
            // Larger monsters get half-size text; text parented to the monster starts from 1,
            // because the monster's scale already enlarges it.
            if (Data.size > 1)
            {
                if (parentForFlyingTextTray == transform)
                {
                    textSizeMultiplier = 1;
                }
                textSizeMultiplier *= 0.5f;
            }
            // Stun text is static and named "STUN_Effect", so RemoveStunEffect can find it; all
            // other text flies up.
            if (disableColorChange)
            {
                TextField.MakeStaticText( transform, plusPos, add_value_plus, flying_color_plus, eff_type + "_Effect");
            }
            else
            {
                TextField.MakeFlyingTextTwoFields(parentForFlyingTextTray, plusEP, add_value_plus, flying_color_plus, 
                    add_value_minus, flying_color_plus, textSizeMultiplier, eff_type + "_EffectText");
            }
        }
    }

    /// <summary>
    /// Makes target's monster dodge 30 units away from the attacker and back in 0.1 s, with an
    /// "evade" text. An unfinished earlier dodge is stopped and its rest position restored first.
    /// The new rest position stays in unshiftPos until the dodge ends, so a lunge starting
    /// meanwhile can restore it.
    /// </summary>
    private void ShowEvadeEffect(Transform target)
    {
        FieldMonster targetMon = target.GetComponent<FieldMonster>();
        if (targetMon.unshiftPosExist)
        {
			HOTween.Kill(target);
            targetMon.unshiftPosExist = false;
            target.localPosition = targetMon.unshiftPos;
        }
        targetMon.unshiftPosExist = true;
        targetMon.unshiftPos = target.localPosition;

        Vector3 plusEP = target.localPosition + TEXT_EFFECT_POS;
        string add_value_plus = Localization.instance.Get("#evade");
        SoundManager.Play("skl_evade");
        Color flying_color_plus = Color.blue;

        TextField.MakeFlyingText(target.parent, plusEP, add_value_plus, flying_color_plus, new Vector3(), "Badaboom", 0);

        FieldMonster enemyMon = target.GetComponent<FieldMonster>();

        // From attacker to evader, with y flipped: an attacker to the left in the same row makes
        // the target dodge to the right.
        Vector3 InterpolVector = new Vector3(enemyMon.Coords.x - Coords.x, -(enemyMon.Coords.y - Coords.y), 0);
        InterpolVector.Normalize();
        InterpolVector *= EVADE_SHIFT / 2f;

        Common.VoidDelegate OnTweenComplete = () =>
        {
            targetMon.unshiftPosExist = false;
        };
        MyUtil.BounceTween(target, MEELE_ANIM_TIME, "localPosition",
            target.localPosition, target.localPosition + InterpolVector,
            0, 2, OnTweenComplete, EaseType.EaseInOutCubic);
    }

    /// <summary>
    /// Lunges in progress; see MeeleSelfEffect.
    /// </summary>
    private int _attackTweens = 0;

    /// <summary>
    /// Shows text on the indicator label, placed at the image top minus 11 units plus half the
    /// label's height.
    /// </summary>
    public void SetSymbolIndicator(bool _enabled, string text = "!")
    {
        TextIndicator.text = text;
        TextIndicator.transform.localPosition = new Vector3(TextIndicator.transform.localPosition.x, Image.transform.localPosition.y + Image.transform.localScale.y - 11 + TextIndicator.transform.localScale.y / 2f, TextIndicator.transform.localPosition.z);
        TextIndicator.gameObject.SetActive(_enabled);
    }

    /// <summary>
    /// Shows the grade badge with the sprite "grade_" plus the grade number, e.g. grade_3.
    /// </summary>
    public void SetRarityInfoEnabled(bool _enable)
    {
        gradeContainer.gameObject.SetActive(_enable);
        if (_enable)
        {
            gradeContainer.spriteName = "grade_" + (int)Data.grade;
        }
    }

    /// <summary>
    /// Animates the marker over 0.15 s: enabling fades it in from 0 while shrinking from 1.4×
    /// (123.2 units) to 88, and disabling fades it out while growing. Running marker tweens are
    /// finished first, and the marker object stays active either way.
    /// </summary>
    public void SetTargetEnabled(bool _enabled)
    {
        HOTween.Complete(targetSprite.GetComponent<UISprite>());
        HOTween.Complete(targetSprite.transform);

        targetSprite.SetActive(true);

        targetSprite.GetComponent<UISprite>().alpha = _enabled ? 0 : 1;
        targetSprite.transform.localScale = _enabled ? normalTargetScale * TARGET_SCALE_MULT : normalTargetScale;

        HOTween.To(targetSprite.GetComponent<UISprite>(), TARGET_TWEEN_TIME, new TweenParms().
            Prop("alpha", _enabled ? 1 : 0));
        HOTween.To(targetSprite.transform, TARGET_TWEEN_TIME, new TweenParms().
            Prop("localScale", _enabled ? normalTargetScale : normalTargetScale * TARGET_SCALE_MULT));
    }

    /// <summary>
    /// Sets z from the row as -y × 0.01 - 1 + z_shift_delta (row 3 gives -1.03) and adds yDelta to
    /// the depth of every direct child widget.
    /// </summary>
    public void setDepth(int yDelta, float z_shift_delta = 0)
    {
        float zShift = -Coords.y * 0.01f - 1 + z_shift_delta;
        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, zShift);
        for (int i = 0; i < transform.childCount; i++)
        {
            UIWidget co = transform.GetChild(i).GetComponent<UIWidget>();
            if (co != null)
            {
                co.depth += yDelta;
            }
        }
    }

    /// <summary>
    /// Reports the rune to quests, applies it, then animates and destroys it. Non-HP runes buff
    /// their stat, flat or as a fraction of the current value, with a sound per stat.
    /// </summary>
    public void ApplyRune(Rune rune)
    {
        QuestHandler.GetSignal(QuestHandler.QuestSignal.RuneUsed, rune.Data, 1);
        if (rune.Data.parameter != ItemData.ParameterType.HP)
        {
            Dictionary<ItemData.ParameterType, float> buffType = new Dictionary<ItemData.ParameterType, float>();
            Dictionary<ItemData.ParameterType, bool> procentType = new Dictionary<ItemData.ParameterType, bool>();
            buffType.Add(rune.Data.parameter, rune.Data.val);
            procentType.Add(rune.Data.parameter, rune.Data.isProcent);
            Buff(buffType, procentType, 0);

            switch (rune.Data.parameter)
            {
                case ItemData.ParameterType.ATTACK:
                    SoundManager.Play("fight_atk");
                    break;
                case ItemData.ParameterType.DEFENCE:
                    SoundManager.Play("fight_def");
                    break;
                case ItemData.ParameterType.REGEN:
                    SoundManager.Play("fight_regen");
                    break;
                case ItemData.ParameterType.SPEED:
                    SoundManager.Play("fight_speed");
                    break;
            }
        }
        else
        {
            // Percent HP runes use max_health: 0.25 of 200 heals 50. Positive amounts heal with
            // the text always shown; negative ones show mine damage and deal it through
            // ApplyDamage.
            float paramValue = (rune.Data.isProcent) ?
                max_health * rune.Data.val : rune.Data.val;
            if (paramValue > 0)
            {
                ApplyHealing((int)paramValue, 0, SkillEffect.EffectType.HEALING, true);
                SoundManager.Play("fight_heal");
            }
            else if (paramValue < 0)
            {
                ShowEffect(SkillEffect.EffectType.MINE_DAMAGE, (int)paramValue, string.Empty, true, false);
                ApplyDamage(-(int)paramValue, null);
                SoundManager.Play("skl_crit");
            }
        }

        rune.AnimateAndDestroy();
    }

    /// <summary>
    /// Overlapping strike animations; ShowStrikeEffect restores the image scale when this drops to
    /// 0.
    /// </summary>
    private int animationCount = 0;

    /// <summary>
    /// attack / (health × sqrt(defence)): attack 100, health 50 and defence 16 give 0.5. It is
    /// float division, so a zero denominator gives infinity, or NaN when attack is 0 too.
    /// </summary>
    public float GetShouldHitMetric()
    {
        float result = attack / ((float)health * (float)Math.Sqrt(defence));

        return result;
    }

    /// <summary>
    /// Rest position saved while an evade dodge runs; unshiftPosExist marks it as valid.
    /// </summary>
    private Vector3 unshiftPos;
    private bool unshiftPosExist = false;

    /// <summary>
    /// Hit test against a half-tile box (49.5 × 36.5 units, scaled by the parent's world scale)
    /// centered 30 units below the monster. Falls back to the base test.
    /// </summary>
    public override bool TileCollided(Vector3 globalPos)
    {
        float y_shift = -30f;
        float half_width = 49.5f * transform.parent.lossyScale.x;
        float half_height = 36.5f * transform.parent.lossyScale.y;
        if (transform.position.y + y_shift + half_height > globalPos.y
            && transform.position.y + y_shift - half_height < globalPos.y
            && transform.position.x + half_width > globalPos.x
            && transform.position.x - half_width < globalPos.x)
        {
            return true;
        }
        return base.TileCollided(globalPos);
    }

    /// <summary>
    /// Size 1: the point must lie inside the image rectangle, centered in x and reaching up from
    /// the image position by its height, all scaled by the monster's scale.
    /// </summary>
    public override bool Collided(Vector3 globalPos)
    {
        if (Data.size == 1)
        {
            bool isTileExists = globalPos.x >= Image.transform.position.x - (imageScale.x * transform.localScale.x) / 2
                && globalPos.x <= Image.transform.position.x + (imageScale.x * transform.localScale.x) / 2
                && globalPos.y >= Image.transform.position.y
                && globalPos.y <= Image.transform.position.y + (imageScale.y * transform.localScale.y);
            return isTileExists;
        }
        // Larger sizes: the tile under the point must be one of the footprint tiles.
        Tile tileGlobPos = MoveMonstersController.curArmyController.GetTile(globalPos);
        if (tileGlobPos != null)
        {
            Vector2 gblTileCoords = tileGlobPos.Coords;
            foreach (Vector2 myOccupiedTile in occupiedTiles)
            {
                if (gblTileCoords == myOccupiedTile)
                {
                    return true;
                }
            }
        }
        return false;
    }

}
