using System;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Why the gem count changed, sent with a commit.
/// </summary>
public enum GemsCommitReasons
{
	BUY_ITEM, GEMS_MINE, LEVEL_END, MAP_ITEMS, RANK_UP, REDEEM, REWARDS, TUTOR_GEMS
}

/// <summary>
/// The profile fields a partial commit can send; each name is a property of UserData/UserSaveData.
/// </summary>
public enum FieldsForPartialCommit
{
	achievements, active_skins, army_monsters_save, army_presets, attributes, available_army_tiles, backpack_monsters_save,
	backpack_premium_chests, boosterBonuses, boughtBundles, bought_bank_items, bought_locations, bought_skins, bought_warlords,
	castle_progress, chest_taken, collectedCodes, completedBossRaids, completedMapDialogsIds, currentCastleBonuses,
	finished_tutorials, friends_ids, friends_wake_up, guild_castle, guild_war_victories, items_save, known_backpacked_monsters,
	known_monsters, known_sets, last_generated_opponent_ids, last_trial_generated, levels_completed, owned_sets, payments,
	quests_save, rating_rewards, seenBossRaids, seen_actions, seen_guild_wars, seen_window_actions, summon_items,
	tickets_taken_by_billing_id, vip_rewards, visited_tournaments, warlord_army_places
}

/// <summary>
/// Groups of fields committed together.
/// </summary>
public enum PartialCommitType
{
	Attributes, Items, Monsters, Castle, Guild_castle, Quests, Bought_Location, Rating_Rewards, Visited_Tournaments, vip_rewards
}

/// <summary>
/// Player actions the server validates.
/// </summary>
public enum ActionType
{
	No_Action, AddItem, ApplyAllLevelRewards, ApplyCaptureMonsters, Bundles, BuyBackpackTiles, BuyBankItem, BuyItem, BuyNewTile,
	BuySkin, BuyWarlord, CreateTriale, Evolve, Fuse, PVPRewards, RatingRewards, SellMonsters, Summon, UseItem, VipRewards,
	addPremiumChest, destroyPremiumChest, openPremiumChest
}

public class SubData
{
	/// <summary>
	/// One reason for a gem change: the reason, the ids it concerns and the gems and VIP level.
	/// </summary>
	[Serializable]
	public class GemsCommitReasonData
	{
		public string reason;
		public string id;
		public string sub_id;
		public string gems;
		public string vip;

		public GemsCommitReasonData(GemsCommitReasons _reason, string _id, string _sub_id, string _gems, string _vip)
		{
			reason = _reason.ToString();
			id = _id;
			sub_id = _sub_id;
			gems = _gems;
			vip = _vip;
		}

		public override string ToString()
		{
			return reason + " " + id + " " + sub_id + " " + gems + " " + vip;
		}
	}
}

/// <summary>
/// The findings of a cheat check: empty while nothing was found.
/// </summary>
public class KingMidasInfo
{
	public string infoString { get; private set; }
	public bool isMidas { get { return infoString != string.Empty; } }

	public KingMidasInfo()
	{
		infoString = string.Empty;
	}

	public void AddInfoString(string info)
	{
		infoString += info;
	}
}

/// <summary>
/// One real-money payment: amount and date.
/// </summary>
[Serializable]
public class SavePayment
{
	public float ammount { get; set; }
	public DateTime date { get; set; }

	public static implicit operator SavePaymentObscured(SavePayment value)
	{
		if (value == null) return null;
		return new SavePaymentObscured { ammount = value.ammount, date = value.date };
	}
}

public class SavePaymentObscured
{
	public ObscuredFloat ammount { get; set; }
	public DateTime date { get; set; }

	public static implicit operator SavePayment(SavePaymentObscured value)
	{
		if (value == null) return null;
		return new SavePayment { ammount = value.ammount, date = value.date };
	}
}
