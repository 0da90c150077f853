/*
 * Holds the game's tuning numbers, mostly as compile-time consts, plus a few static readonly
 * values (arrays, a list, TimeSpans, a DateTime and a colour table) that C# does not allow as
 * const. Only two parts hold logic: switchByIdCastleRank maps a location id to a rank limit, and
 * GradeColors looks up a colour by using an enum's integer value as an array index. A const is
 * copied into every caller at compile time, so changing one means rebuilding the code that reads
 * it, while static readonly values are read at run time. The readonly fields cannot be reassigned,
 * but the contents of the arrays and the list can still be changed through them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Game balance and configuration values. Times are in seconds unless the name says otherwise,
/// chances are 0..1, prices are in gems.
/// </summary>
public class Constants
{
	// languages offered in the settings (Language names), in the order the language switch walks them
	public static readonly string[] LANGUAGES_TO_INCLUDE = { "English", "Russian" };

	// start of a new profile
	public const int START_GOLD = 500;
	public const int START_GEMS = 50;
	public const int START_GOLD_GOLD_VERSION = 5000;
	public const int START_GEMS_GOLD_VERSION = 500;
	public const int START_ENERGY = 30;
	public const int START_RAGE = 10;
	public const int START_FRIENDS_COUNT = 5;
	/// <summary>
	/// The gold-version reserve of 40 is twice the plain 20; their gem and gold starts are ten
	/// times the plain ones (500 against 50, 5000 against 500).
	/// </summary>
	public const int START_RESERVE_SIZE = 20;
	public const int START_RESERVE_SIZE_GOLD_VERSION = 40;
	public const int ARMIES_COUNT = 5;
	public const int USER_GROWTH_ID = 0;

	// backpack (reserve) slots
	public const int ITEMS_IN_COLUMN = 4;
	public const int MAX_RESERVE_ROWS = 50;
	public const int RESERVE_MANY_COLUMN_NUM = 5;
	/// <summary>
	/// Worked price: five single columns at 20 gems cost 100, while the bundle of
	/// RESERVE_MANY_COLUMN_NUM columns costs 80. The PREV_PRICE pair is 20 and 100, so the bundle's
	/// previous price equals five singles.
	/// </summary>
	public const int RESERVE_ONE_COLUMN_PRICE = 20;
	public const int RESERVE_MANY_COLUMN_PRICE = 80;
	public const int RESERVE_ONE_COLUMN_PREV_PRICE = 20;
	public const int RESERVE_MANY_COLUMN_PREV_PRICE = 100;

	// ranks at which features open
	public const int energy_rank_lock = 3;
	/// <summary>
	/// GUILDS_UNLOCK_RANK and GuildDonateRank are separate constants that happen to share the value
	/// 10, so changing one does not change the other.
	/// </summary>
	public const int GUILDS_UNLOCK_RANK = 10;
	public const int GuildDonateRank = 10;
	public const int difficulty_emperor_unlock_rank = 20;
	public const int difficulty_god_unlock_rank = 30;
	public const int AUTOCOMPLETE_UNLOCK_RANK = 5;
	public const int summon_button_open_rank = 2;
	public const int shop_button_open_rank = 2;
	public const int second_summon_unlock_button_level = 8;
	public const int revenge_button_open_rank = 6;
	public const int redeem_open_rank = 4;
	public const int rating_button_open_rank = 6;
	public const int friends_button_open_rank = 4;
	public const int friend_warlord_unlock_rank = 5;
	public const int epic_quest_unlock_rank = 7;
	public const int ambush_open_rank = 8;
	public const int send_meat_all_rank_lock = 5;
	public const int daily_4_open_rank = 6;
	public const int daily_5_open_rank = 8;
	public const int daily_gold_mine_open_rank = 10;
	public const int daily_shadow_castle_open_rank = 12;
	public const int daily_sunday_loc_open_rank = 5;
	public const int daily_all_loc_open_rank = 4;
	public const int trials_unlock_rank = 9;
	/// <summary>
	/// The seven trials_unlock_position values match trials_position_count. They start at
	/// trials_unlock_rank (9) and rise by 3 each, to 27.
	/// </summary>
	public const int trials_position_count = 7;
	public const int trials_unlock_position_1 = 9;
	public const int trials_unlock_position_2 = 12;
	public const int trials_unlock_position_3 = 15;
	public const int trials_unlock_position_4 = 18;
	public const int trials_unlock_position_5 = 21;
	public const int trials_unlock_position_6 = 24;
	public const int trials_unlock_position_7 = 27;
	/// <summary>
	/// There are five switch_army ranks, one per army of ARMIES_COUNT. The first army opens at rank
	/// 1, and the rest open every 5 ranks from 5 to 20.
	/// </summary>
	public const int switch_army_open_rank_1 = 1;
	public const int switch_army_open_rank_2 = 5;
	public const int switch_army_open_rank_3 = 10;
	public const int switch_army_open_rank_4 = 15;
	public const int switch_army_open_rank_5 = 20;
	public const int TOURNAMENT_UNLOCK_PLAYER_RANK = 3;
	public const int UNLOCK_REWARDS_LEVEL = 3;
	public const int LOW_LEVEL_BATTLE_ARROW_LEVEL = 3;
	public const int TUTORIAL_HIGH_ESSENCE_NUMBER = 100;
	public const int TUTORIAL_HIGH_ESSENCE_MAX_LEVEL = 5;
	public const int SUMMON_BUTTON_UNLOCK_LEVEL = 3;
	public const int evolve_first_lock_grade = 3;

	// castle levels of a location are offered while the player's rank is below this value
	public static int switchByIdCastleRank(int location_id)
	{
		// Ids 1, 2 and 3 step up by 10 (15, 25, 35). Any other id, including 0 or a negative one,
		// returns int.MaxValue, which no rank can reach. For example, switchByIdCastleRank(2)
		// returns 25.
		switch (location_id)
		{
			case 1: return 15;
			case 2: return 25;
			case 3: return 35;
			default: return int.MaxValue;
		}
	}

	// energy, rage and level costs
	public const int energy_cost_per_move = 1;
	public const int energy_cost_heroic_modif = 2;
	public const int ENERGY_RETURN_ROWS = 2;
	public const int MeatRewardQuantity = 5;
	public const int MAX_RAGE_USE_PER_DAY = 10;
	public const int DEFAULT_AUTOCOMPLETE_COST = 5;
	public const int unlock_daily_location_cost = 50;
	public const int TURNS_TO_LEVEL_END = 3;
	/// <summary>
	/// In Common.IsChance's terms, a chance of 0.05 comes out true when the roll is below 0.05,
	/// about once in twenty rolls.
	/// </summary>
	public const float ENERGY_CHANCE = 0.05f;
	public const float ENERGY_CHANCE_MULT = 2f;
	public const float EnergyChanceLowerMult = 2f;

	// rewards
	public const int MULTI_GEMS_HEROIC = 2;
	public const int MULTI_GEMS_CHAMPION = 3;
	/// <summary>
	/// The reward multipliers rise by 0.5 per difficulty, from heroic 1.5 to god 3.
	/// </summary>
	public const float MULTI_HEROIC = 1.5f;
	public const float MULTI_CHAMPION = 2f;
	public const float MULTI_EMPEROR = 2.5f;
	public const float MULTI_GOD = 3f;
	/// <summary>
	/// The recommended-rank coefficients rise by 0.2 per difficulty (1.2 to 1.8). Each fake
	/// coefficient below sits 0.1 under its real one, for example heroic 1.1 against 1.2.
	/// </summary>
	public const float level_recommend_rank_heroic_coef = 1.2f;
	public const float level_recommend_rank_champion_coef = 1.4f;
	public const float level_recommend_rank_emperor_coef = 1.6f;
	public const float level_recommend_rank_god_coef = 1.8f;
	public const float level_recommend_rank_heroic_fake_coef = 1.1f;
	public const float level_recommend_rank_champion_fake_coef = 1.3f;
	public const float level_recommend_rank_emperor_fake_coef = 1.5f;
	public const float level_recommend_rank_god_fake_coef = 1.7f;
	public const float COMPLETED_LEVEL_EXP_MODIF = 2f;
	public const float GOLD_REWARD_MULT = 5f;
	public const float GOLD_REWARD_CHANCE = 0.2f;
	public const float GEM_REWARD_CHANCE = 0.02f;
	public const float timeturner_drop_chance = 0.01f;
	public const int GOLD_PER_RUNE = 10;
	public const int BOSS_HIT_DROP = 10;
	public const int BOSS_REWARDS_COUNT = 3;
	public const int RANDOM_CHEST_GOLD_REWARD = 100;
	public const int FIRST_VICTORY_REWARD_COUNT = 5;
	public const string FIRST_VICTORY_REWARD_TYPE = "gems";
	public const int PAL_POINTS_PER_USE_FROM = 10;
	public const int PAL_POINTS_PER_USE_TO = 5;
	public const int max_sets_per_level = 1;
	public const int max_uncollected_set_num = 3;
	public const int gem_gold_conversion_rate = 100;
	public const int gem_wood_conversion_rate = 50;
	public const int gem_stone_conversion_rate = 50;
	public const int gem_glory_conversion_rate = 10;
	public const float sell_price_modifier = 1f;

	// summon, capture, inborn modifiers
	public const int IncreaseIntervalRandomizer = 1;
	public const int EliteIncreaseIntervalRandomizer = 2;
	public const int elite_reduction_timeout = 60; // minutes
	public const int elite_reduction_min = 5;
	public const float elite_capture_chance_modif = 0.5f;
	public const float can_capture_reduce_chance = 0.5f;
	public const int warlord_downgrade_rarity = 3;
	public const float MEGA_FUSE_MODIFIER = 1.5f;
	public const float MEGA_EVOLVE_INBORN = 0.1f;
	public const float INBORN_MAX_STATS_DIFF = 0.2f;
	/// <summary>
	/// The inborn chance grows by 0.05 per difficulty, from 0.1 to 0.3 for god. Each plain SUBTR is
	/// 0.01, and each rainbow SUBTR is 0.001.
	/// </summary>
	public const float INBORN_CHANCE = 0.1f;
	public const float INBORN_CHANCE_SUBTR = 0.01f;
	public const float INBORN_HEROIC_CHANCE = 0.15f;
	public const float INBORN_HEROIC_CHANCE_SUBTR = 0.01f;
	public const float INBORN_CHAMPION_CHANCE = 0.2f;
	public const float INBORN_CHAMPION_CHANCE_SUBTR = 0.01f;
	public const float INBORN_EMPEROR_CHANCE = 0.25f;
	public const float INBORN_EMPEROR_CHANCE_SUBTR = 0.01f;
	public const float INBORN_GOD_CHANCE = 0.3f;
	public const float INBORN_GOD_CHANCE_SUBTR = 0.01f;
	public const float INBORN_EMPERO_RAINBOW_CHANCE = 0.02f;
	public const float INBORN_EMPEROR_RAINBOW_CHANCE_SUBTR = 0.001f;
	public const float INBORN_GOD_RAINBOW_CHANCE = 0.03f;
	public const float INBORN_GOD_RAINBOW_CHANCE_SUBTR = 0.001f;
	public const float inborn_side_ingredient_reducion = 0.5f;
	public const float inborn_side_ingredient_reducion_gold = 0.25f;

	// colours by monster grade, in MonsterData.Grade order (NO, COMMON, UNCOMMON, RARE, VERY_RARE, EPIC, HEROIC, RESERVE, B)
	public static readonly GradeColors MONSTER_RARITY_COLORS = new GradeColors(
		Color.white, Color.white, new Color(0.3f, 0.9f, 0.3f), new Color(0.3f, 0.6f, 1f), new Color(0.7f, 0.4f, 1f),
		new Color(1f, 0.6f, 0.1f), new Color(1f, 0.25f, 0.25f), Color.gray, new Color(1f, 0.85f, 0.2f));

	/// <summary>
	/// Maps an enum value to a colour by its position in the array given at construction.
	/// </summary>
	public class GradeColors
	{
		private readonly Color[] _colors;

		public GradeColors(params Color[] colors)
		{
			// The params array is kept as given. A caller who passes an existing array shares it
			// with this table, so later writes to that array change the colours.
			_colors = colors;
		}

		/// <summary>
		/// Accepts any enum, not only the grade enum. A value below 0 or at or above the colour
		/// count throws IndexOutOfRangeException.
		/// </summary>
		public Color this[Enum grade]
		{
			// Convert.ToInt32 reads the enum's underlying number. For example, a grade declared
			// ninth has value 8 and picks the last colour.
			get { return _colors[Convert.ToInt32(grade)]; }
		}
	}

	// battle
	public const int DIALOG_DISTANCE = 3;
	public const float ACTIVE_SKILL_STAT_BOOST = 0.2f;
	public const float LOW_HP_PERCENT = 0.3f;
	public const float UNIT_LOW_HP = 0.3f;
	public const float BOSS_LOW_HP = 0.3f;
	public const float ARMY_HEALTH_FOR_LOST = 0f;
	public const int LIGHTNING_TARGETS = 3;
	public const int SLOW_ANIM_LEVELS = 3;
	public const int camp_heal_volume = 100;
	public const int PAUSE_ACTIVATION_STRIKE_NUM = 3;
	public const int BATTLE_TIP_SHOW_TURNS = 5;
	public const int BATTLE_TIP_STAY_TURNS = 2;
	public const int battle_pause_tip_num = 5;
	/// <summary>
	/// Bubble times span 5 to 15 seconds.
	/// </summary>
	public const float MIN_BUBBLE_TIME = 5f;
	public const float MAX_BUBBLE_TIME = 15f;
	public const float LOW_LEVEL_BATTLE_ARROW_TIME = 5f;
	/// <summary>
	/// The editor allows up to 5x speed, against 2x elsewhere.
	/// </summary>
	public const float MAX_TIME_SPEED = 2f;
	public const float MAX_TIME_SPEED_IN_EDITOR = 5f;
	public const float AUTOCLICK_TIME_SCALE_MULT = 2f;
	public const float AUTOCOMPLETE_TIME_SCALE_MULT = 3f;
	public const float AUTOCOMPLETE_STATS_MULT = 1f;
	public const float BOSS_TIME_SCALE = 0.5f;
	public const float FUSE_TWEEN_TIME_START = 0.5f;
	public const float FUSE_TWEEN_TIME_MULT = 0.8f;
	public const float FUSE_MIN_TWEEN_TIME = 0.1f;
	public const int LOAD_TIP_ROOF = 10;

	// difficulty of enemies
	public const float MIN_ENEMY_STATS_COEFF = -0.2f;
	public const float MAX_ENEMY_STATS_COEFF = 0.5f;
	public const float EASY_ENEMY_STATS_MINUS = 0.05f;
	public const float HARD_ENEMY_STATS_PLUS = 0.05f;
	public const float NO_CASUALTIES_ENEMY_STATS_PLUS = 0.02f;
	public const float UNIT_DEATH_ENEMY_STATS_MINUS = 0.02f;
	public const float WINS_COUNT_DIFFICULTY_COEFF = 0.1f;
	public const float HIT_TANK_DIFFICULTY = 0.3f;
	public const float NO_HIT_TANK_DIFFICULTY = 0.8f;
	public const float MIN_SKILL_CHANCE_DIFFICULTY = 0.3f;
	public const float MIN_SKILL_CHANCE = 0.5f;
	public const float MAX_SKILL_CHANCE_DIFFICULTY = 0.9f;
	public const float MAX_SKILL_CHANCE = 1f;
	public const float MIN_LOC_LEV_COEFF = 0.5f;
	public const float MIN_LOC_LEV_PROGRESS = 0.2f;
	public const float MAX_LOC_LEV_PROGRESS = 0.8f;
	public const float MIN_LEV_HP_PROC = 0.3f;
	public const float MAX_LEV_HP_PROC = 0.8f;

	// PvP and ratings
	public const float PVP_STRENGTH_MULTIPLIER = 0.01f;
	public const float PVP_LONG_BATTLE_ATTACK_MULT = 0.1f;
	public const float PVP_MAX_TIME_SCALE_MULTIPLIER = 1.5f;
	public const float PVP_EXP_REDUSING = 2f;
	public const float PVP_RATING_COEF = 1f;
	public const float PVP_EVENT_POINTS_WIN_COEFF = 1f;
	public const float PVP_EVENT_POINTS_STRIKE_COEFF = 0.5f;
	public const float PVP_GOLD_STEAL_POWER = 2f;
	public const float PVP_GOLD_STEAL_COEFF = 10f;
	public const float PVP_STEAL_PERCENT = 0.1f;
	public const float pvp_gold_max_steal_coef = 100f;
	public const int PVP_PREV_MAX_STRENGTH_STEPS = 4;
	public const int PVP_MATCH_LOG_LIMIT = 20;
	/// <summary>
	/// 86400 seconds is one day. The same value recurs for guild invites and RECRUIT_TIMESTAMP.
	/// </summary>
	public const int MATCH_LOG_SECONDS_LEFT = 86400;
	public const int pvp_levels_gap = 3;
	public const int pvp_buff_step = 20;
	public const float max_wins_count_coef = 3f;
	public const int MAX_RATING_WINS_PER_DAY = 10;
	public const float PVE_LEVEL_RATING_COEF = 1f;
	public const float PVE_LEVEL_RATING_ENTER_COEF = 1f;

	// guilds
	public const int GUILD_RANK_FOR_AUTOACCEPT_OFF = 3;
	public const int MAX_ATTACK_WARS = 3;
	public const int MAX_DEFENCE_WARS = 3;
	/// <summary>
	/// Holds four prices at indexes 0 to 3. Index 0 is free, and 3, the value of MAX_ATTACK_WARS,
	/// is the last valid index.
	/// </summary>
	public static readonly List<int> GUILD_ATTACK_PRICES = new List<int> { 0, 50, 100, 200 };
	public const float PVP_GUILD_MATCH_WIN_COEFF = 1f;
	public const float PVP_GUILD_MATCH_LOOSE_COEFF = 0.5f;
	public const float GUILD_WAR_ATTACK_COEF = 1f;
	/// <summary>
	/// 3600 seconds is one hour.
	/// </summary>
	public const int GUILD_WARS_DEFEATED_REFRESH = 3600;
	public const int GuildAttackLevelDiff = 2;
	public const bool EnableGuildDrop = true;
	public const bool GuildBossRaidsUnlocked = true;
	/// <summary>
	/// Ten minutes, kept as static readonly because a TimeSpan cannot be const. MaxNoCommitTime
	/// below works the same way.
	/// </summary>
	public static readonly TimeSpan GuildBossRaidEndTime = TimeSpan.FromMinutes(10);
	public const int DONATE_LOCK_DAYS = 1;
	public const int NEED_SPEND_FOR_GUILD_DONATE = 100;
	public const int guild_minimum_donate_value = 10;
	public const int guild_influence_wars_rate = 10;
	public const int guild_influence_raids_rate = 10;
	public const int guild_influence_donate_rate = 1;
	public const int guild_contribution_wars_rate = 10;
	public const int guild_contribution_raids_rate = 10;
	public const int guild_contribution_donate_rate = 1;
	public const int guildCastleShopItems = 6;
	public const int guild_castle_shop_can_buy_count = 1;
	public const float GUILD_POSTS_UPDATE_INTERVAL = 30f;
	public const float NEW_POST_WAITE_TIME_INTERVAL = 10f;
	public const int MAX_GUILD_POSTS_COUNT = 50;
	public const int MAX_GUILDS_IN_ASSORTMENT = 20;
	public const int MAX_GUILDS_IN_RATING = 50;
	public const int MAX_GUILD_INVITE_SECONDS_LEFT = 86400;
	public const int MAX_GUILD_EXTRA_ELEMENTS_COUNT = 5;
	public const int RECRUIT_TIMESTAMP = 86400;

	// friends, invites, rewards lists
	public const int MAX_INVITES_COUNT = 50;
	public const int MAX_REWARDS_LIMIT = 50;
	public const int MAX_REWARDS_COUNT = 50;

	// quests (gaps in minutes), daily refresh and castle
	public const int quest_group_count = 3;
	/// <summary>
	/// In hours the quest gaps are 6, 12, 18 and 24, rising by 360 minutes each.
	/// </summary>
	public const int QuestGap1 = 360;
	public const int QuestGap2 = 720;
	public const int QuestGap3 = 1080;
	public const int QuestGap4 = 1440;
	public static readonly TimeSpan DAILY_SEC_AND_SUMMON_REFRESH_TIME_OF_DAY = TimeSpan.FromDays(1); // 24:00: the sector counts down to the next midnight, resetDate takes the last one
	public const int SECONDS_BEFORE_DAILY_SEC_UPDATE_FOR_NOTIF = 3600;
	/// <summary>
	/// A fixed DateTime, static readonly for the same reason as the TimeSpans.
	/// </summary>
	public static readonly DateTime new_sector_time_open_time = new DateTime(2017, 1, 1);
	/// <summary>
	/// 60 seconds per gem at this rate.
	/// </summary>
	public const int castle_gem_equal_seconds = 60;
	public const int castle_resource_collect_time = 60; // minutes
	/// <summary>
	/// 1440 minutes is one day, against 60 minutes for the other castle resources.
	/// </summary>
	public const int castle_gems_resource_collect_time = 1440; // minutes
	/// <summary>
	/// The colours are "R,G,B" strings with each part from 0 to 255: a yellow-green for done
	/// contracts and pure red for not done.
	/// </summary>
	public const string contract_complite_color = "144,255,0";
	public const string contract_not_complite_color = "255,0,0";

	// rate-the-game prompt: shown once this level is reached
	public const string rate_game_show_level = "Level_1_1_5";
	/// <summary>
	/// How many times the rate-the-game prompt is shown.
	/// </summary>
	public const int rate_game_show_times = 3;

	// profile checks
	public const int GOLD_CHEATER_COUNT = 1000000;
	public const int RANK_CHEATER_COUNT = 50;
	public const int DOLLARS_SPENT_NOT_CHEATER = 5;
	public const float BaseGemsPlus = 1000f;
	public const float BaseGemsMult = 2f;
	public const bool CheckMonsters = true;
	public const bool MarkCheaterForWalls = true;
	public const bool MarkCheaterForCassandra = true;
	/// <summary>
	/// Ten minutes, kept as static readonly because a TimeSpan cannot be const.
	/// </summary>
	public static readonly TimeSpan MaxNoCommitTime = TimeSpan.FromMinutes(10);

	// outside pages: none here
	public const string FACEBOOK_GROUP = "";
	public const string OK_GROUP = "";
	public const string TWITTER_GROUP = "";
	public const string WIKI_PAGE = "";
}
