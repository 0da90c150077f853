/*
 * Holds a player's saved state with every member marked to be written as an XML attribute, and
 * keeps most values in CodeStage Anti-Cheat obscured types so they are not held as plain numbers
 * or text in memory. XmlSerializer builds an instance through the parameterless constructor and
 * then sets each attribute it finds. Any attribute missing from the XML therefore keeps the
 * constructor's value or the type's default. ToUserDataAttributes copies every member by name into
 * a new UserDataAttributes, and the implicit conversion wraps that call with a null check, so the
 * object can be handed to anything expecting UserDataAttributes. A member added here must also be
 * added to ToUserDataAttributes, or it is lost on conversion.
 */
using System;
using System.Xml.Serialization;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// XmlSerializer does not need [Serializable], but it does need the public parameterless
/// constructor below. The attribute matters only to serializers that check for it.
/// </summary>
[Serializable]
public class UserDataObscuredAttributes{
	/// <summary>
	/// Seeds user_id with "Stranger" before deserialization fills anything in. A fresh record, or a
	/// save with no user_id attribute, still carries that id. Every other member starts at its
	/// type's default, for example DateTime.MinValue for the time stamps.
	/// </summary>
	public UserDataObscuredAttributes()
	{
		this.user_id = "Stranger";
	}

	/// <summary>
	/// user_id is a public field rather than a property. XmlSerializer reads and writes public
	/// fields and properties alike, so it round-trips the same way as the members below.
	/// </summary>
	[XmlAttribute]
	public ObscuredString user_id;
	/// <summary>
	/// The ObscuredString members hold identifiers and text. Unlike user_id, none of them gets a
	/// constructor value, so each stays at its default until set or read from the XML.
	/// </summary>
	[XmlAttribute]
	public ObscuredString user_country{ get; set; }
	[XmlAttribute]
	public ObscuredString rate_game_window_showe_after { get; set; }
	[XmlAttribute]
	public ObscuredString facebookId { get; set; }
	[XmlAttribute]
	public ObscuredString email{ get; set; }
	[XmlAttribute]
	public ObscuredString OkAlbumAid{ get; set; }
	[XmlAttribute]
	public ObscuredString lastDeviceId{ get; set; }
	[XmlAttribute]
	public ObscuredString firstRedeemLink{ get; set; }
	[XmlAttribute]
	public ObscuredString kongRealId{ get; set; }
	[XmlAttribute]
	public ObscuredString webPlatformRealId{ get; set; }
	[XmlAttribute]
	public ObscuredString steamUsedDLC{ get; set; }
	[XmlAttribute]
	public ObscuredString TodayUsingRedeems{ get; set; }
	/// <summary>
	/// gold and gems are the only ObscuredDouble members. The other amounts use ObscuredFloat or
	/// ObscuredInt, so only these two keep double precision in memory and in the XML.
	/// </summary>
	[XmlAttribute]
	public ObscuredDouble gold{ get; set; }
	[XmlAttribute]
	public ObscuredDouble gems{ get; set; }
	[XmlAttribute]
	public ObscuredFloat essence{ get; set; }
	[XmlAttribute]
	public ObscuredFloat essence_blue{ get; set; }
	[XmlAttribute]
	public ObscuredFloat essence_gold{ get; set; }
	[XmlAttribute]
	public ObscuredFloat essence_green{ get; set; }
	[XmlAttribute]
	public ObscuredFloat essence_red{ get; set; }
	[XmlAttribute]
	public ObscuredFloat statue_1{ get; set; }
	[XmlAttribute]
	public ObscuredFloat statue_2{ get; set; }
	[XmlAttribute]
	public ObscuredFloat statue_3{ get; set; }
	[XmlAttribute]
	public ObscuredFloat statue_4{ get; set; }
	[XmlAttribute]
	public ObscuredFloat statue_5{ get; set; }
	[XmlAttribute]
	public ObscuredFloat lucky_gems{ get; set; }
	[XmlAttribute]
	public ObscuredFloat energy{ get; set; }
	[XmlAttribute]
	public ObscuredFloat max_energy{ get; set; }
	[XmlAttribute]
	public ObscuredFloat rage{ get; set; }
	[XmlAttribute]
	public ObscuredFloat max_rage{ get; set; }
	[XmlAttribute]
	public ObscuredFloat pal_points{ get; set; }
	[XmlAttribute]
	public ObscuredFloat gemsSpentInGuild{ get; set; }
	[XmlAttribute]
	public ObscuredFloat wood{ get; set; }
	[XmlAttribute]
	public ObscuredFloat stones{ get; set; }
	[XmlAttribute]
	public ObscuredFloat glory{ get; set; }
	[XmlAttribute]
	public ObscuredFloat exp{ get; set; }
	[XmlAttribute]
	public ObscuredFloat level{ get; set; }
	[XmlAttribute]
	public ObscuredInt holidayId{ get; set; }
	[XmlAttribute]
	public ObscuredFloat holiday_resource{ get; set; }
	[XmlAttribute]
	public ObscuredInt essence_window_counter{ get; set; }
	/// <summary>
	/// These three switches are ObscuredInt, not ObscuredBool like friend_invited and the other
	/// flags. The code here does not fix which numbers mean on or off.
	/// </summary>
	[XmlAttribute]
	public ObscuredInt sound_on{ get; set; }
	[XmlAttribute]
	public ObscuredInt music_on{ get; set; }
	[XmlAttribute]
	public ObscuredInt push_on{ get; set; }
	[XmlAttribute]
	public ObscuredBool friend_invited{ get; set; }
	[XmlAttribute]
	public ObscuredInt warlordRealId{ get; set; }
	[XmlAttribute]
	public ObscuredInt lastLevelId{ get; set; }
	[XmlAttribute]
	public ObscuredInt lastSectorId{ get; set; }
	[XmlAttribute]
	public ObscuredInt lastLocationId{ get; set; }
	[XmlAttribute]
	public ObscuredInt maxReserveCount{ get; set; }
	[XmlAttribute]
	public ObscuredInt pvpStrikes{ get; set; }
	[XmlAttribute]
	public ObscuredInt pvpWaitingLevels{ get; set; }
	[XmlAttribute]
	public ObscuredInt hard_level_attempts{ get; set; }
	[XmlAttribute]
	public ObscuredBool armyChosen{ get; set; }
	[XmlAttribute]
	public ObscuredBool gold_version_window_showed{ get; set; }
	[XmlAttribute]
	public ObscuredBool rate_game_window_showed{ get; set; }
	[XmlAttribute]
	public ObscuredBool email_send_to_server{ get; set; }
	[XmlAttribute]
	public ObscuredBool ok_invite_window_showed{ get; set; }
	/// <summary>
	/// The DateTime members are plain, not obscured. XmlSerializer writes each as ISO 8601
	/// date-time text, and one that is never set stays DateTime.MinValue.
	/// </summary>
	[XmlAttribute]
	public DateTime lastLevelStart{ get; set; }
	[XmlAttribute]
	public DateTime lastBundleOnMapShown{ get; set; }
	[XmlAttribute]
	public DateTime lastTimeEnergyRestored{ get; set; }
	[XmlAttribute]
	public DateTime lastTimeRageRestored{ get; set; }
	[XmlAttribute]
	public DateTime lastVictoryTime{ get; set; }
	[XmlAttribute]
	public DateTime lastTrialGenerateTime{ get; set; }
	[XmlAttribute]
	public DateTime lastBoughtInGuildShop{ get; set; }
	[XmlAttribute]
	public DateTime lastBackPackCheckTime{ get; set; }
	/// <summary>
	/// The last backpack check is kept both as lastBackPackCheckTime and as these three separate
	/// ints. Nothing in this class ties the two forms together, so any code that sets one form has
	/// to set the other to keep them equal.
	/// </summary>
	[XmlAttribute]
	public ObscuredInt lastBackPackCheckTimeDay{ get; set; }
	[XmlAttribute]
	public ObscuredInt lastBackPackCheckTimeMonth{ get; set; }
	[XmlAttribute]
	public ObscuredInt lastBackPackCheckTimeYear{ get; set; }
	[XmlAttribute]
	public DateTime lastWindowActionWipe{ get; set; }
	[XmlAttribute]
	public ObscuredInt max_friends{ get; set; }
	[XmlAttribute]
	public ObscuredInt rate_game_show_times{ get; set; }
	[XmlAttribute]
	public ObscuredInt last_got_daily_bonus{ get; set; }
	[XmlAttribute]
	public ObscuredInt cur_preset{ get; set; }
	[XmlAttribute]
	public ObscuredInt today_wins_count{ get; set; }
	[XmlAttribute]
	public ObscuredInt victories_in_row{ get; set; }
	[XmlAttribute]
	public ObscuredFloat enemies_stats_coeff{ get; set; }
	[XmlAttribute]
	public ObscuredBool lost_last_level{ get; set; }
	[XmlAttribute]
	public ObscuredInt game_progress{ get; set; }
	[XmlAttribute]
	public ObscuredInt last_scenery_quest_id{ get; set; }
	[XmlAttribute]
	public ObscuredInt last_epic_quest_id{ get; set; }
	[XmlAttribute]
	public DateTime lastQuestUpdateDay{ get; set; }
	[XmlAttribute]
	public ObscuredFloat army_strength_for_opponents{ get; set; }
	[XmlAttribute]
	public ObscuredFloat max_army_strength{ get; set; }
	[XmlAttribute]
	public ObscuredFloat cur_army_strength{ get; set; }
	[XmlAttribute]
	public ObscuredInt level_seed{ get; set; }
	[XmlAttribute]
	public ObscuredInt ok_close_shown_times{ get; set; }
	[XmlAttribute]
	public ObscuredInt catch_seed{ get; set; }
	[XmlAttribute]
	public ObscuredInt capture_seed{ get; set; }
	[XmlAttribute]
	public ObscuredBool max_strength_reseted{ get; set; }
	[XmlAttribute]
	public ObscuredBool switched_to_server_time{ get; set; }
	[XmlAttribute]
	public DateTime lastTimeRageUsed{ get; set; }
	[XmlAttribute]
	public ObscuredInt rageUsedForDay{ get; set; }
	[XmlAttribute]
	public DateTime lastTimeRatingWinsReseted{ get; set; }
	[XmlAttribute]
	public ObscuredInt ratingWins{ get; set; }
	[XmlAttribute]
	public ObscuredInt vipPoints{ get; set; }
	[XmlAttribute]
	public ObscuredInt vip{ get; set; }
	[XmlAttribute]
	public ObscuredBool new_json_format{ get; set; }
	[XmlAttribute]
	public ObscuredInt rainbowChanceReduction{ get; set; }
	[XmlAttribute]
	public ObscuredInt holidayReduction{ get; set; }
	[XmlAttribute]
	public ObscuredInt eliteChanceReduction{ get; set; }
	[XmlAttribute]
	public ObscuredInt thisWeekShieldBought{ get; set; }
	[XmlAttribute]
	public DateTime lastEliteReducionTime{ get; set; }
	[XmlAttribute]
	public DateTime lastRainbowReducionTime{ get; set; }
	[XmlAttribute]
	public DateTime lastTimeGuildCastleShopShuffle{ get; set; }
	/// <summary>
	/// guildCastleShopSeed is a plain int. The other seeds here (level_seed, catch_seed,
	/// capture_seed) are ObscuredInt, so this value is held in memory as is.
	/// </summary>
	[XmlAttribute]
	public int guildCastleShopSeed{ get; set; }
	[XmlAttribute]
	public DateTime lastHolidayReducionTime{ get; set; }
	[XmlAttribute]
	public DateTime enterInNewGuild{ get; set; }
	[XmlAttribute]
	public DateTime lastGuildMessageView{ get; set; }
	[XmlAttribute]
	public DateTime lastGuildShieldBought{ get; set; }
	[XmlAttribute]
	public DateTime lastGuildOfficerMessageView{ get; set; }
	[XmlAttribute]
	public DateTime lastGeneratedOpponentsTime{ get; set; }

	/// <summary>
	/// Builds the plain counterpart with an object initializer, assigning each member of this class
	/// to the same-named member of UserDataAttributes. The initializer lists them in a different
	/// order from the declarations, which has no effect because each assignment reads only its own
	/// source member. Each call builds a new UserDataAttributes object.
	/// </summary>
	public UserDataAttributes ToUserDataAttributes(){
		// Values are copied as they stand at call time. A record that was never loaded from XML
		// therefore passes on "Stranger" as its user_id and DateTime.MinValue for each unset time
		// stamp.
		return new UserDataAttributes {
			user_id = user_id,
			kongRealId = this.kongRealId,
			webPlatformRealId = this.webPlatformRealId,
			steamUsedDLC = this.steamUsedDLC,
			TodayUsingRedeems = this.TodayUsingRedeems,
			firstRedeemLink = this.firstRedeemLink,
			user_country = user_country,
			rate_game_window_showe_after = rate_game_window_showe_after,
			facebookId = facebookId,
			email = email,
			OkAlbumAid = OkAlbumAid,
			lastDeviceId = lastDeviceId,
			gold = gold,
			gems = gems,
			essence = essence,
			essence_blue = essence_blue,
			essence_gold = essence_gold,
			essence_green = essence_green,
			essence_red = essence_red,
			lucky_gems = lucky_gems,
			statue_1 = statue_1,
			statue_2 = statue_2,
			statue_3 = statue_3,
			statue_4 = statue_4,
			statue_5 = statue_5,
			energy = energy,
			max_energy = max_energy,
			rage = rage,
			max_rage = max_rage,
			pal_points = pal_points,
			gemsSpentInGuild = gemsSpentInGuild,
			holidayId = holidayId,
			holiday_resource = holiday_resource,
			wood = wood,
			stones = stones,
			glory = glory,
			exp = exp,
			level = level,
			essence_window_counter = essence_window_counter,
			sound_on = sound_on,
			music_on = music_on,
			push_on = push_on,
			friend_invited = friend_invited,
			warlordRealId = warlordRealId,
			lastLevelId = lastLevelId,
			lastSectorId = lastSectorId,
			lastLocationId = lastLocationId,
			maxReserveCount = maxReserveCount,
			pvpStrikes = pvpStrikes,
			pvpWaitingLevels = pvpWaitingLevels,
			hard_level_attempts = hard_level_attempts,
			armyChosen = armyChosen,
			gold_version_window_showed = gold_version_window_showed,
			email_send_to_server = email_send_to_server,
			rate_game_window_showed = rate_game_window_showed,
			ok_invite_window_showed = ok_invite_window_showed,
			lastLevelStart = lastLevelStart,
			lastBundleOnMapShown = lastBundleOnMapShown,
			lastTimeEnergyRestored = lastTimeEnergyRestored,
			lastTimeRageRestored = lastTimeRageRestored,
			lastBoughtInGuildShop = lastBoughtInGuildShop,
			lastTrialGenerateTime = lastTrialGenerateTime,
			lastVictoryTime = lastVictoryTime,
			lastBackPackCheckTime = lastBackPackCheckTime,
			lastBackPackCheckTimeDay = lastBackPackCheckTimeDay,
			lastBackPackCheckTimeMonth = lastBackPackCheckTimeMonth,
			lastBackPackCheckTimeYear = lastBackPackCheckTimeYear,
			max_friends = max_friends,
			rate_game_show_times = rate_game_show_times,
			last_got_daily_bonus = last_got_daily_bonus,
			cur_preset = cur_preset,
			today_wins_count = today_wins_count,
			victories_in_row = victories_in_row,
			enemies_stats_coeff = enemies_stats_coeff,
			lost_last_level = lost_last_level,
			game_progress = game_progress,
			last_scenery_quest_id = last_scenery_quest_id,
			last_epic_quest_id = last_epic_quest_id,
			lastQuestUpdateDay = lastQuestUpdateDay,
			army_strength_for_opponents = army_strength_for_opponents,
			max_army_strength = max_army_strength,
			cur_army_strength = cur_army_strength,
			lastWindowActionWipe = lastWindowActionWipe,
			ok_close_shown_times = ok_close_shown_times,
			level_seed = level_seed,
			catch_seed = catch_seed,
			capture_seed = capture_seed,
			max_strength_reseted = max_strength_reseted,
			switched_to_server_time = switched_to_server_time,
			new_json_format = new_json_format,
			lastTimeRageUsed = lastTimeRageUsed,
			rageUsedForDay = rageUsedForDay,
			lastTimeRatingWinsReseted = lastTimeRatingWinsReseted,
			ratingWins = ratingWins,
			vipPoints = vipPoints,
			vip = vip,
			rainbowChanceReduction = rainbowChanceReduction,
			eliteChanceReduction = eliteChanceReduction,
			thisWeekShieldBought = thisWeekShieldBought,
			holidayReduction = holidayReduction,
			lastEliteReducionTime = lastEliteReducionTime,
			lastRainbowReducionTime = lastRainbowReducionTime,
			lastTimeGuildCastleShopShuffle = lastTimeGuildCastleShopShuffle,
			guildCastleShopSeed = guildCastleShopSeed,
			enterInNewGuild = enterInNewGuild,
			lastGuildShieldBought = lastGuildShieldBought,
			lastHolidayReducionTime = lastHolidayReducionTime,
			lastGuildMessageView = lastGuildMessageView,
			lastGuildOfficerMessageView = lastGuildOfficerMessageView,
			lastGeneratedOpponentsTime = lastGeneratedOpponentsTime
		};
	}

	/// <summary>
	/// Lets a UserDataObscuredAttributes be assigned or passed wherever a UserDataAttributes is
	/// expected without an explicit call. Each such conversion runs ToUserDataAttributes and so
	/// produces a new object.
	/// </summary>
	public static implicit operator UserDataAttributes(UserDataObscuredAttributes value ) {
		// A null source converts to null, where calling ToUserDataAttributes on it would throw
		// NullReferenceException. A missing record therefore passes through as null.
		if (value == null)
			return null;
		else
			return value.ToUserDataAttributes();
	}
}
