/*
 * Holds a player's saved values as a plain serializable object and converts them into
 * UserDataObscuredAttributes, whose members use the anti-cheat library's Obscured types.
 * XmlAttribute makes XmlSerializer write each member as an attribute of a single element.
 * ToUserDataObscuredAttributes builds a new obscured object from the current values: strings and
 * DateTimes are assigned as they are, while numbers and flags are cast to ObscuredDouble,
 * ObscuredFloat, ObscuredInt or ObscuredBool. The implicit operator does the same conversion on
 * assignment and maps null to null.
 */
using System;
using UnityEngine;
using System.Xml.Serialization;
using CodeStage.AntiCheat.ObscuredTypes;

#region Data wrapers
/// <summary>
/// XmlSerializer needs this public class and its implicit public parameterless constructor, which
/// also runs the user_id initializer before any attributes are read.
/// </summary>
[Serializable]
public class UserDataAttributes
{
	/// <summary>
	/// A public field rather than a property, with a default value; XmlSerializer builds the object
	/// first, so a document without this attribute keeps the default instead of null.
	/// </summary>
	[XmlAttribute] public string user_id = "Stranger";

	/// <summary>
	/// String attributes start as null; XmlSerializer writes no attribute for a null string and
	/// leaves the property null when the attribute is absent.
	/// </summary>
	[XmlAttribute ]public string user_country { get; set; }
	[XmlAttribute ]public string firstRedeemLink { get; set; }
	[XmlAttribute ]public string kongRealId { get; set; }
	[XmlAttribute ]public string TodayUsingRedeems { get; set; }
	[XmlAttribute ]public string webPlatformRealId { get; set; }
	[XmlAttribute ]public string steamUsedDLC { get; set; }
	
	[XmlAttribute ]public string rate_game_window_showe_after { get; set; }
	
	[XmlAttribute ]public string facebookId { get; set; }
	[XmlAttribute ]public string email { get; set; }
	[XmlAttribute ]public string OkAlbumAid { get; set; }
	
	[XmlAttribute ]public string lastDeviceId { get; set; }

	/// <summary>
	/// gold and gems are double while the amounts below are float; the conversion keeps that split
	/// with ObscuredDouble and ObscuredFloat.
	/// </summary>
	[XmlAttribute ]public double gold { get; set; }
	[XmlAttribute ]public double gems { get; set; }
	[XmlAttribute ]public float essence { get; set; }
	[XmlAttribute ]public float essence_blue { get; set; }
	[XmlAttribute ]public float essence_gold { get; set; }
	[XmlAttribute ]public float essence_green { get; set; }
	[XmlAttribute ]public float essence_red { get; set; }
	[XmlAttribute ]public float lucky_gems { get; set; }

	/// <summary>
	/// Kept as five separate float attributes, each cast on its own in the conversion.
	/// </summary>
	[XmlAttribute ]public float statue_1 { get; set; }
	[XmlAttribute ]public float statue_2 { get; set; }
	[XmlAttribute ]public float statue_3 { get; set; }
	[XmlAttribute ]public float statue_4 { get; set; }
	[XmlAttribute ]public float statue_5 { get; set; }

	/// <summary>
	/// Each value and its max counterpart are independent attributes; nothing here clamps energy to
	/// max_energy or rage to max_rage.
	/// </summary>
	[XmlAttribute ]public float energy { get; set; }
	[XmlAttribute ]public float max_energy { get; set; }
	[XmlAttribute ]public float rage { get; set; }
	[XmlAttribute ]public float max_rage { get; set; }
	[XmlAttribute ]public float pal_points { get; set; }
	[XmlAttribute ]public float gemsSpentInGuild { get; set; }

	/// <summary>
	/// holidayId is assigned in the conversion without the ObscuredInt cast used for the other
	/// ints, so it relies on the type the obscured class declares for it.
	/// </summary>
	[XmlAttribute ]public int holidayId { get; set; }
	[XmlAttribute ]public float holiday_resource { get; set; }

	[XmlAttribute ]public float wood { get; set; }
	[XmlAttribute ]public float stones { get; set; }
	[XmlAttribute ]public float glory{ get; set; }
	[XmlAttribute ]public float exp { get; set; }
	[XmlAttribute ]public float level { get; set; }

	/// <summary>
	/// Numeric attributes that are missing from the document deserialize as 0.
	/// </summary>
	[XmlAttribute ]public int essence_window_counter { get; set; }

	/// <summary>
	/// Stored as int rather than bool and cast to ObscuredInt, so any integer value carries over
	/// unchanged.
	/// </summary>
	[XmlAttribute ]public int sound_on { get; set; }
	[XmlAttribute ]public int music_on { get; set; }
	[XmlAttribute ]public int push_on { get; set; }

	/// <summary>
	/// Bool attributes serialize as true or false and become ObscuredBool in the conversion.
	/// </summary>
	[XmlAttribute ]public bool friend_invited { get; set; }

	[XmlAttribute ]public int warlordRealId { get; set; }

	[XmlAttribute ]public int lastLevelId { get; set; }
	[XmlAttribute ]public int lastSectorId { get; set; }
	[XmlAttribute ]public int lastLocationId { get; set; }
	
	[XmlAttribute ]public int maxReserveCount { get; set; }
	
	[XmlAttribute ]public int pvpStrikes { get; set; }
	[XmlAttribute ]public int pvpWaitingLevels { get; set; }
	[XmlAttribute ]public int hard_level_attempts { get; set; }

	/// <summary>
	/// Like the other bools, these flags deserialize as false when their attribute is absent.
	/// </summary>
	[XmlAttribute ]public bool armyChosen { get; set; }
	[XmlAttribute ]public bool gold_version_window_showed { get; set; }
	[XmlAttribute ]public bool email_send_to_server { get; set; }
	
	[XmlAttribute ]public bool rate_game_window_showed { get; set; }

	[XmlAttribute ]public bool ok_invite_window_showed { get; set; }
	
	/// <summary>
	/// DateTime attributes are written in the XML dateTime format and default to DateTime.MinValue
	/// when absent; the conversion copies them without any Obscured wrapper.
	/// </summary>
	[XmlAttribute ]public DateTime lastLevelStart { get; set; }
	[XmlAttribute ]public DateTime lastBundleOnMapShown { get; set; }

	[XmlAttribute ]public DateTime lastTimeEnergyRestored { get; set; }
	[XmlAttribute ]public DateTime lastTimeRageRestored { get; set; }
	[XmlAttribute ]public DateTime lastTrialGenerateTime { get; set; }
	[XmlAttribute ]public DateTime lastBoughtInGuildShop { get; set; }
	[XmlAttribute ]public DateTime lastVictoryTime { get; set; }

    /// <summary>
    /// The check time is kept both as a DateTime and as separate day, month and year ints; the
    /// conversion copies all four on their own, so keeping them consistent is up to whoever sets
    /// them.
    /// </summary>
    [XmlAttribute ]public DateTime lastBackPackCheckTime { get; set; }
    [XmlAttribute ]public int lastBackPackCheckTimeDay { get; set; }
    [XmlAttribute ]public int lastBackPackCheckTimeMonth { get; set; }
    [XmlAttribute ]public int lastBackPackCheckTimeYear { get; set; }
    
	[XmlAttribute ]public int max_friends { get; set; }
	[XmlAttribute ]public int rate_game_show_times { get; set; }

	[XmlAttribute ]public int last_got_daily_bonus { get; set; }

	/// <summary>
	/// The int counters and ids in this block each become ObscuredInt in the conversion.
	/// </summary>
	[XmlAttribute ]public int cur_preset { get; set; }
	[XmlAttribute ]public int today_wins_count { get; set; }
	[XmlAttribute ]public int victories_in_row { get; set; }
	[XmlAttribute ]public float enemies_stats_coeff { get; set; }
	[XmlAttribute ]public bool lost_last_level { get; set; }
	[XmlAttribute ]public int game_progress { get; set; }
	[XmlAttribute ]public int last_scenery_quest_id { get; set; }
	[XmlAttribute ]public int last_epic_quest_id { get; set; }
	
	[XmlAttribute ]public DateTime lastQuestUpdateDay { get; set; }

	/// <summary>
	/// army_strength_for_opponents, max_army_strength and cur_army_strength are converted with
	/// ObscuredFloat.
	/// </summary>
	[XmlAttribute ]public float army_strength_for_opponents { get; set; }
	[XmlAttribute ]public float max_army_strength { get; set; }
	[XmlAttribute ]public float cur_army_strength { get; set; }
	[XmlAttribute ]public float army_power_for_opponents_on_last_level { get; set; }
	[XmlAttribute ]public DateTime lastWindowActionWipe { get; set; }
	[XmlAttribute ]public int ok_close_shown_times { get; set; }
	/// <summary>
	/// The seeds are plain ints here and ObscuredInt after conversion; guildCastleShopSeed, like
	/// holidayId, is assigned without a cast.
	/// </summary>
	[XmlAttribute ]public int level_seed { get; set; }
	[XmlAttribute ]public int catch_seed { get; set; }
	[XmlAttribute ]public int capture_seed { get; set; }
	[XmlAttribute ]public bool max_strength_reseted { get; set; }
	[XmlAttribute ]public bool switched_to_server_time { get; set; }
	[XmlAttribute ]public DateTime lastTimeRageUsed { get; set; }
	[XmlAttribute ]public int rageUsedForDay { get; set; }
	[XmlAttribute ]public DateTime lastTimeRatingWinsReseted { get; set; }
	[XmlAttribute ]public int ratingWins { get; set; }
	[XmlAttribute ]public int vipPoints { get; set; }
    [XmlAttribute ]public int vip { get; set; }
	[XmlAttribute ]public bool new_json_format { get; set; }
	/// <summary>
	/// The reduction counters are ints cast to ObscuredInt, while the matching reduction times stay
	/// plain DateTime.
	/// </summary>
	[XmlAttribute ]public int rainbowChanceReduction { get; set; }
	[XmlAttribute ]public int eliteChanceReduction { get; set; }
	[XmlAttribute ]public int thisWeekShieldBought { get; set; }
	[XmlAttribute ]public int holidayReduction { get; set; }
	[XmlAttribute ]public DateTime lastEliteReducionTime { get; set; }
	[XmlAttribute ]public DateTime lastHolidayReducionTime { get; set; }
	/// <summary>
	/// These DateTime values are copied into the obscured object as they are.
	/// </summary>
	[XmlAttribute ]public DateTime lastGuildMessageView { get; set; }
	[XmlAttribute ]public DateTime lastGuildOfficerMessageView { get; set; }
    [XmlAttribute ]public DateTime lastGeneratedOpponentsTime { get; set; }
    [XmlAttribute ]public DateTime lastRainbowReducionTime { get; set; }
    [XmlAttribute ]public DateTime lastTimeGuildCastleShopShuffle { get; set; }
    [XmlAttribute ]public int guildCastleShopSeed { get; set; }
    [XmlAttribute ]public DateTime enterInNewGuild { get; set; }
	[XmlAttribute ]public DateTime lastGuildShieldBought { get; set; }

	/// <summary>
	/// Builds a fresh object on every call; the copied values are value types or immutable strings,
	/// so later changes to this instance do not alter an object already returned.
	/// </summary>
	public UserDataObscuredAttributes ToUserDataObscuredAttributes()
	{
		// The assignments follow a different order from the declarations above, so a member added
		// to this class needs its own line here to be carried over.
		return new UserDataObscuredAttributes
		{
			user_id = user_id,
			user_country = user_country,
			firstRedeemLink = firstRedeemLink,
			steamUsedDLC = steamUsedDLC,
			TodayUsingRedeems = TodayUsingRedeems,
			kongRealId = kongRealId,
			webPlatformRealId = webPlatformRealId,
			rate_game_window_showe_after = rate_game_window_showe_after,
			facebookId = facebookId,
			email = email,
			OkAlbumAid = OkAlbumAid,
			lastDeviceId = lastDeviceId,
			gold = (ObscuredDouble)gold,
			gems = (ObscuredDouble)gems,
			essence = (ObscuredFloat)essence,
			essence_blue = (ObscuredFloat)essence_blue,
			essence_gold = (ObscuredFloat)essence_gold,
			essence_green = (ObscuredFloat)essence_green,
			essence_red = (ObscuredFloat)essence_red,
			statue_1 = (ObscuredFloat)statue_1,
			statue_2 = (ObscuredFloat)statue_2,
			statue_3 = (ObscuredFloat)statue_3,
			statue_4 = (ObscuredFloat)statue_4,
			statue_5 = (ObscuredFloat)statue_5,
			lucky_gems = (ObscuredFloat)lucky_gems,
			energy = (ObscuredFloat)energy,
			max_energy = (ObscuredFloat)max_energy,
			rage = (ObscuredFloat)rage,
			max_rage = (ObscuredFloat)max_rage,
			pal_points = (ObscuredFloat)pal_points,
			gemsSpentInGuild = (ObscuredFloat)gemsSpentInGuild,
			holidayId = holidayId,
			holiday_resource = (ObscuredFloat)holiday_resource,
			wood = (ObscuredFloat)wood,
			stones = (ObscuredFloat)stones,
			glory = (ObscuredFloat)glory,
			exp = (ObscuredFloat)exp,
			level = (ObscuredFloat)level,
			essence_window_counter = (ObscuredInt)essence_window_counter,
			sound_on = (ObscuredInt)sound_on,
			music_on = (ObscuredInt)music_on,
			push_on = (ObscuredInt)push_on,
			friend_invited = (ObscuredBool)friend_invited,
			warlordRealId = (ObscuredInt)warlordRealId,
			lastLevelId = (ObscuredInt)lastLevelId,
			lastSectorId = (ObscuredInt)lastSectorId,
			lastLocationId = (ObscuredInt)lastLocationId,
			maxReserveCount = (ObscuredInt)maxReserveCount,
			pvpStrikes = (ObscuredInt)pvpStrikes,
			pvpWaitingLevels = (ObscuredInt)pvpWaitingLevels,
			hard_level_attempts = (ObscuredInt)hard_level_attempts,
			armyChosen = (ObscuredBool)armyChosen,
			gold_version_window_showed = (ObscuredBool)gold_version_window_showed,
			rate_game_window_showed = (ObscuredBool)rate_game_window_showed,
			ok_invite_window_showed = (ObscuredBool)ok_invite_window_showed,
			email_send_to_server = (ObscuredBool)email_send_to_server,
			lastLevelStart = lastLevelStart,
			lastBundleOnMapShown = lastBundleOnMapShown,
			lastTimeEnergyRestored = lastTimeEnergyRestored,
			lastTimeRageRestored = lastTimeRageRestored,
			lastVictoryTime = lastVictoryTime,
			lastBackPackCheckTime = lastBackPackCheckTime,
			lastBackPackCheckTimeDay  = (ObscuredInt)lastBackPackCheckTimeDay,
			lastBackPackCheckTimeMonth  = (ObscuredInt)lastBackPackCheckTimeMonth,
			lastBackPackCheckTimeYear  = (ObscuredInt)lastBackPackCheckTimeYear,
			lastTrialGenerateTime = lastTrialGenerateTime,
			lastBoughtInGuildShop = lastBoughtInGuildShop,
			max_friends = (ObscuredInt)max_friends,
			rate_game_show_times = (ObscuredInt)rate_game_show_times,
			last_got_daily_bonus = (ObscuredInt)last_got_daily_bonus,
			cur_preset = (ObscuredInt)cur_preset,
			today_wins_count = (ObscuredInt)today_wins_count,
			victories_in_row = (ObscuredInt)victories_in_row,
			enemies_stats_coeff = (ObscuredFloat)enemies_stats_coeff,
			lost_last_level = (ObscuredBool)lost_last_level,
			game_progress = (ObscuredInt)game_progress,
			last_scenery_quest_id = (ObscuredInt)last_scenery_quest_id,
			last_epic_quest_id = (ObscuredInt)last_epic_quest_id,
			lastQuestUpdateDay = lastQuestUpdateDay,
			army_strength_for_opponents = (ObscuredFloat)army_strength_for_opponents,
			max_army_strength = (ObscuredFloat)max_army_strength,
			cur_army_strength = (ObscuredFloat)cur_army_strength,
	        lastWindowActionWipe = lastWindowActionWipe,
	        level_seed = (ObscuredInt)level_seed,
	        ok_close_shown_times = (ObscuredInt)ok_close_shown_times,
    		catch_seed = (ObscuredInt)catch_seed,
			capture_seed = (ObscuredInt)capture_seed,
			max_strength_reseted = (ObscuredBool)max_strength_reseted,
			switched_to_server_time = (ObscuredBool)switched_to_server_time,
			new_json_format = (ObscuredBool)new_json_format,
			lastTimeRageUsed = lastTimeRageUsed,
			rageUsedForDay = (ObscuredInt)rageUsedForDay,
			lastTimeRatingWinsReseted = lastTimeRatingWinsReseted,
			ratingWins = (ObscuredInt)ratingWins,
	        vipPoints = (ObscuredInt) vipPoints,
	        vip = (ObscuredInt) vip,
		    rainbowChanceReduction = (ObscuredInt)rainbowChanceReduction,
		    eliteChanceReduction = (ObscuredInt)eliteChanceReduction,
                thisWeekShieldBought = (ObscuredInt)thisWeekShieldBought,
		    holidayReduction = (ObscuredInt)holidayReduction,
		    lastEliteReducionTime = lastEliteReducionTime,
		    lastRainbowReducionTime = lastRainbowReducionTime,
		    lastTimeGuildCastleShopShuffle = lastTimeGuildCastleShopShuffle,
		    guildCastleShopSeed = guildCastleShopSeed,
		    lastHolidayReducionTime = lastHolidayReducionTime,
            enterInNewGuild = enterInNewGuild,
            lastGuildMessageView = lastGuildMessageView,
		    lastGuildShieldBought = lastGuildShieldBought,
		    lastGuildOfficerMessageView = lastGuildOfficerMessageView,
		    lastGeneratedOpponentsTime = lastGeneratedOpponentsTime
		};
	}

    /// <summary>
    /// Lets a UserDataAttributes be assigned or passed wherever a UserDataObscuredAttributes is
    /// expected, without calling the conversion method explicitly.
    /// </summary>
    public static implicit operator UserDataObscuredAttributes(UserDataAttributes value)
    {
        // Checks for null first, since calling ToUserDataObscuredAttributes on a null reference
        // would throw NullReferenceException; null in gives null out.
        return value == null ? null : value.ToUserDataObscuredAttributes();
    }
}
#endregion
