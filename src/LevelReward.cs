/*
 * LevelReward describes a single reward: its kind, an amount, the source string id, a numeric id
 * whose meaning depends on the kind, and optional display text. The string constructors pass the
 * id through Get_Type_And_Id_By_String, which reads the prefix before the first underscore with
 * GetRewardTypeByString and resolves a name or number after it. The other methods turn Type into
 * sprite names, an atlas, inline font tags, localization keys, gem conversion rates and an ENERGY
 * quantity cap. They read shared static lookups such as ItemsDataHelper, MonsterDataHelper,
 * HolidayDataHelper, UserDataStorage and Localization, so those must be loaded before use.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using UnityEngine;

[Serializable]
public class LevelReward {
	/// <summary>
	/// Sets the text fields to empty strings, both flags to true and Pvp_Subtype to None. The
	/// object initializer in Clone runs this constructor first, so a clone takes true for is_elite
	/// and is_megaevolve whatever the source held.
	/// </summary>
	public LevelReward() {
		title = string.Empty;
		subDescription = string.Empty;
		description = string.Empty;
		is_elite = true;
		is_megaevolve = true;
		Pvp_Subtype = PVPRemoteRewardSubtype.None;
	}

	/// <summary>
	/// Does not chain to the parameterless constructor, so title, description and subDescription
	/// stay null, both flags stay false and item_reward_id stays 0.
	/// </summary>
	public LevelReward(RewardType _type, int _quantity) {
		Type = _type;

		quantity = _quantity;
		reward_id = string.Empty;
	}

	/// <summary>
	/// Like the two-argument constructor, but keeps the given id string as reward_id without
	/// parsing it, so item_reward_id stays 0.
	/// </summary>
	public LevelReward(RewardType _type, int _quantity, string _rew_id) {
		Type = _type;

		quantity = _quantity;
		reward_id = _rew_id;
	}

	/// <summary>
	/// For monster and recipe kinds the quantity is forced to 1. A bank reward takes the numeric id
	/// from the string, while any other reward treats the quantity argument as that id. Example:
	/// (5, "monster") gives MONSTER, item_reward_id 5, quantity 1; (9, "monster_12", true) gives
	/// item_reward_id 12, quantity 1.
	/// </summary>
	public LevelReward(int _quantity, string _id, bool bank_reward = false) {
		quantity = _quantity;
		reward_id = _id;

		// Element 0 is the RewardType and element 1 is an int id, which is why the next lines cast
		// element 0 and parse element 1 through ToString.
		object[] What_is_it = Get_Type_And_Id_By_String(_id);

		Type = (RewardType)What_is_it[0];
		if(Type == RewardType.MONSTER ||
				Type == RewardType.RECIPE ||
				Type == RewardType.WARLORD_RECIPE) {
			if(bank_reward) {
				quantity = 1;
				item_reward_id = int.Parse(What_is_it[1].ToString());
			} else {
				quantity = 1;
				item_reward_id = _quantity;
			}
		} else {
			item_reward_id = int.Parse(What_is_it[1].ToString());
		}
	}

	/// <summary>
	/// Unlike the constructor above, quantity is kept as given for every kind and reward_id holds
	/// the full string. Element 1 is always an int, so TryParse succeeds and val takes that id.
	/// Example: ("recipe_7", 2) gives RECIPE, item_reward_id 7, quantity 2.
	/// </summary>
	public LevelReward(string reward_str, int _quantity) {
		object[] What_is_it = Get_Type_And_Id_By_String(reward_str);

		Type = (RewardType)What_is_it[0];
		int val = -1;
		int.TryParse(What_is_it[1].ToString(), out val);

		item_reward_id = val;
		quantity = _quantity;
		reward_id = reward_str;
	}

	/// <summary>
	/// Members carry explicit numbers, so stored or transmitted numeric values keep their meaning
	/// however the list is reordered. GetRewardTypeByString has no text for PVP_REWARD_RATING,
	/// PVP_REWARD_RATING_2 or BOSS_DAMAGE, so those can only be set directly.
	/// </summary>
	public enum RewardType {
		NO = 0,

		GOLD = 1,
		GEMS = 2,
		ESSENCE = 3,
		ENERGY = 4,
		RAGE = 5,
		EXP = 6,
		ITEM = 7,
		MONSTER = 8,
		COIN = 9,
		RECIPE = 10,
		WARLORD_RECIPE = 11,
		ESSENCE_BLUE = 12,
		ESSENCE_GOLD = 13,
		ESSENCE_GREEN = 14,
		ESSENCE_RED = 15,
		PALPOINTS   = 16,
		WOOD 		= 17,
		STONE 		= 18,
		GLORY       = 19,
		LUCKY_GEMS  = 20,
		PVP_REWARD_RATING = 21,
		PREMIUM_CHEST = 22,
		GOLD_CHEST = 23,
		TOURNAMENT_POINTS = 24,
		FRIENDSLOT = 25,
		GUILD_POINTS = 26,
		STATUE = 27,
		PVP_REWARD_RATING_2 = 28,
		holiday_resource = 29,
		BOSS_DAMAGE = 30,
		CONTRIBUTION = 31,
		INFLUENCE = 32,
	}

	/// <summary>
	/// StringEnumConverter writes Type as the member name in JSON, for example "GOLD", so renaming
	/// a member changes the serialized form.
	/// </summary>
	[JsonConverter(typeof(StringEnumConverter))]
	public RewardType Type { get; set; }

	public PVPRemoteRewardSubtype Pvp_Subtype { get; set; }

	public int quantity { get; set; }
	public string reward_id { get; set; }

	/// <summary>
	/// Meaning depends on Type: an item id for ITEM, a monster id for MONSTER and RECIPE, and for
	/// WARLORD_RECIPE a rarity value that GetRecipedMonsterId compares against.
	/// </summary>
	public int item_reward_id { get; set; }

	public bool is_megaevolve { get; set; }
	public bool is_elite { get; set; }

	public string description { get; set; }
	public string subDescription { get; set; }
	public string title { get; set; }

	/// <summary>
	/// Used as the detail text in the exception thrown by GetPartRewardQuantity.
	/// </summary>
	public override string ToString() {
		string old_str = "LevelReward{Type = " + Type +
								",quantity = " + quantity +
								",reward_id = '" + reward_id + "'" +
								",item_reward_id = " + item_reward_id +
								",description = '" + description + "'" +
								"}";
		return old_str;
	}

	/// <summary>
	/// Copies every property except is_megaevolve and is_elite, which keep the true defaults from
	/// the parameterless constructor.
	/// </summary>
	public LevelReward Clone() {
		LevelReward rew = new LevelReward {
			Type = Type,
			Pvp_Subtype = Pvp_Subtype,
			quantity = quantity,
			reward_id = reward_id,
			item_reward_id = item_reward_id,
			description    = description,
			subDescription = subDescription,
			title          = title
		};
		return rew;
	}

	/// <summary>
	/// Only acts on ITEM. It removes every "item_" occurrence from reward_id and looks up the rest
	/// by name, so "item_sword" is looked up as "sword".
	/// </summary>
	public void SetRewardItemId() {
		if(Type == RewardType.ITEM) {
			string item_subst_name = reward_id.Replace("item_", string.Empty);
			ItemData it = ItemsDataHelper.GetItemDataByName(item_subst_name);
			item_reward_id = it.item_id;
		}
	}

	/// <summary>
	/// RECIPE returns item_reward_id directly. WARLORD_RECIPE starts at the player's warlord
	/// monster and follows the first evolve variant until it reaches a monster whose rarity, as an
	/// int, equals item_reward_id. It returns -1 if the chain ends first. Example: warlord 10 with
	/// rarity 1, target 3, chain 10→11 (rarity 2)→12 (rarity 3) returns 12. If the warlord already
	/// has the target rarity, its own id is returned.
	/// </summary>
	public int GetRecipedMonsterId() {
		if(Type != RewardType.RECIPE && Type != RewardType.WARLORD_RECIPE) {
			return 0;
		}
		if(Type == RewardType.RECIPE) {
			return item_reward_id;
		}

		int m_id = UserDataStorage.GetMonsterByRealId(UserDataStorage.WarlordRealId).monster_id;
		while((int)MonsterDataHelper.GetMonsterDataById(m_id, true).rarity != item_reward_id) {
			if(MonsterDataHelper.EvolveVariants.ContainsKey(m_id) && MonsterDataHelper.EvolveVariants[m_id].Count > 0) {
				m_id = MonsterDataHelper.EvolveVariants[m_id][0].monster_id;
			}else {
				m_id = -1;
				break;
			}
		}
		return m_id;
	}

	/// <summary>
	/// Returns 0 for every kind other than MONSTER, so 0 also means "not a monster reward".
	/// </summary>
	public int GetMonsterId() {
		if(Type != RewardType.MONSTER) {
			return 0;
		}
		return item_reward_id;
	}

	/// <summary>
	/// Matching is exact and case-sensitive, and unknown text gives NO. Some spellings differ from
	/// the member names: "luckygem" maps to LUCKY_GEMS and "warlordrecipe" to WARLORD_RECIPE.
	/// </summary>
	public static RewardType GetRewardTypeByString(string reward_str) {
		switch(reward_str) {
		case "gold":
			return RewardType.GOLD;
		case "gems":
			return RewardType.GEMS;
		case "essence":
			return RewardType.ESSENCE;
		case "energy":
			return RewardType.ENERGY;
		case "rage":
			return RewardType.RAGE;
		case "exp":
			return RewardType.EXP;
		case "item":
			return RewardType.ITEM;
		case "monster":
			return RewardType.MONSTER;
		case "coin":
			return RewardType.COIN;
		case "recipe":
			return RewardType.RECIPE;
		case "warlordrecipe":
			return RewardType.WARLORD_RECIPE;
		case "essencegold":
			return RewardType.ESSENCE_GOLD;
		case "essenceblue":
			return RewardType.ESSENCE_BLUE;
		case "essencegreen":
			return RewardType.ESSENCE_GREEN;
		case "essencered":
			return RewardType.ESSENCE_RED;
		case "palpoints":
			return RewardType.PALPOINTS;
		case "friendslot":
			return RewardType.FRIENDSLOT;
		case "gold_chest":
			return RewardType.GOLD_CHEST;
		case "tournament_points":
			return RewardType.TOURNAMENT_POINTS;
		case "guild_points":
			return RewardType.GUILD_POINTS;
		case "premium_chest":
			return RewardType.PREMIUM_CHEST;
		case "luckygem":
			return RewardType.LUCKY_GEMS;
		case "wood":
			return RewardType.WOOD;
		case "stone":
			return RewardType.STONE;
		case "glory":
			return RewardType.GLORY;
		case "statue":
			return RewardType.STATUE;
		case "holiday_resource":
			return RewardType.holiday_resource;
		case "contribution":
			return RewardType.CONTRIBUTION;
		case "influence":
			return RewardType.INFLUENCE;
		default:
			return RewardType.NO;
		}
	}

	/// <summary>
	/// Returns a two-element array of {RewardType, int id}, with the id 0 unless resolved. A string
	/// without an underscore, and the two listed names that contain one, are matched whole.
	/// Otherwise the text before the first underscore chooses the kind: "item_sword" resolves the
	/// item named "sword", "monster_12" gives 12, and "statue_1" gives STATUE with id 0.
	/// </summary>
	public static object[] Get_Type_And_Id_By_String(string reward_str) {
		int item_id = 0;
		RewardType rew_t = RewardType.NO;

		int pos = reward_str.IndexOf('_');
		if(pos == -1 || reward_str == "tournament_points" || reward_str == "holiday_resource") {

			rew_t = GetRewardTypeByString(reward_str);

		} else {
			// Split yields the text before the first underscore, so "item_big_sword" gives the
			// prefix "item".
			string rew_list_index = reward_str.Split(new char[] { '_' })[0];
			// Replace removes every occurrence of the prefix plus underscore, not only the leading
			// one.
			string item_subst_name = reward_str.Replace(rew_list_index + "_", string.Empty);
			rew_t = GetRewardTypeByString(rew_list_index);
			if(rew_t == RewardType.ITEM) {
				ItemData it = ItemsDataHelper.GetItemDataByName(item_subst_name);
				if(it != null) {
					item_id = it.item_id;
				}else {
					// An unknown item name is logged and the id stays 0; the reward is still
					// returned as ITEM.
					Debug.LogError("no such item " + item_subst_name);
				}
			} else if(rew_t == RewardType.MONSTER || rew_t == RewardType.RECIPE) {
				// Convert.ToInt32 throws a FormatException when the suffix is not numeric, for
				// example "monster_abc".
				item_id = Convert.ToInt32(item_subst_name);
			}
		}
		object[] obj = new object[] { rew_t, item_id };

		return obj;
	}

	/// <summary>
	/// Returns the conversion rate from Constants for GOLD, WOOD, STONE and GLORY. GEMS and every
	/// other kind fall back to 1.
	/// </summary>
	public int getGemsCost() {
		int res = 1;
		switch(Type) {
		case LevelReward.RewardType.GOLD:
			res = Constants.gem_gold_conversion_rate;
			break;

		case LevelReward.RewardType.GEMS:
			res = 1;
			break;
		case LevelReward.RewardType.WOOD:
			res = Constants.gem_wood_conversion_rate;
			break;
		case LevelReward.RewardType.STONE:
			res = Constants.gem_stone_conversion_rate;
			break;
		case LevelReward.RewardType.GLORY:
			res = Constants.gem_glory_conversion_rate;
			break;
		}
		return res;
	}

	/// <summary>
	/// Only ENERGY rewards may be handed out in part; GetPartRewardQuantity and RewardQuantity
	/// depend on this check.
	/// </summary>
	public bool CanAcceptPartReward() {
		return Type == LevelReward.RewardType.ENERGY;
	}

	/// <summary>
	/// Callers must check CanAcceptPartReward first, because any other kind throws. Since that
	/// guard lets only ENERGY through, the ENERGY case supplies the result.
	/// </summary>
	public int GetPartRewardQuantity() {
		if(!CanAcceptPartReward()) {
			throw new Exception("GetPartRewardQuantity. CanAcceptPartReward == false. reward = " + ToString());
		}
		switch(Type) {
		case RewardType.ENERGY:
			return Constants.MeatRewardQuantity;
		}
		return 0;
	}

	/// <summary>
	/// Caps ENERGY at Constants.MeatRewardQuantity and returns quantity unchanged for other kinds.
	/// Example: with quantity 50 and a cap of 30 the result is 30; with quantity 20 it is 20.
	/// </summary>
	public int RewardQuantity {
		get {
			if(CanAcceptPartReward()) {
				int full_quantity = GetPartRewardQuantity();
				return Math.Min(quantity, full_quantity);
			} else {
				return quantity;
			}
		}
	}

	/// <summary>
	/// Maps Type to a small sprite name. ITEM reads the image of the item with id item_reward_id,
	/// and holiday_resource reads the current sprite from HolidayDataHelper. Kinds not listed, and
	/// statue ids outside statue_1..statue_5, end at the empty-string return.
	/// </summary>
	public string GetSmallSpriteByType() {
		switch(Type) {
		case RewardType.GOLD:
			return "coins_interface";
		case RewardType.GEMS:
			return "diamond";
		case RewardType.ENERGY:
			return "zip";
		case RewardType.ESSENCE:
			return "pyramid";
		case RewardType.RAGE:
			return "fire";
		case RewardType.EXP:
			return "orden_xp_small";
		case RewardType.ITEM:
			return ItemsDataHelper.GetItemDataById(item_reward_id).image;
		case RewardType.MONSTER:
			return "swords";
		case RewardType.COIN:
			return "coin";
		case RewardType.RECIPE:
			return "scroll";
		case RewardType.WARLORD_RECIPE:
			return "scroll";
		case RewardType.WOOD:
			return "wood_resource";
		case RewardType.STONE:
			return "stone_resource";
		case RewardType.GLORY:
			return "mana_icon";
		case RewardType.ESSENCE_GOLD:
			return "pyramid_gold";
		case RewardType.ESSENCE_BLUE:
			return "pyramid_blu";
		case RewardType.LUCKY_GEMS:
			return "lucky_gem";
		case RewardType.PVP_REWARD_RATING:
			return "cup";
		case RewardType.PVP_REWARD_RATING_2:
			return "helm";
		case RewardType.BOSS_DAMAGE:
			return "skill_double_atk";
		case RewardType.ESSENCE_GREEN:
			return "pyramid_green";
		case RewardType.ESSENCE_RED:
			return "pyramid_red";
		case RewardType.PALPOINTS:
			return "cursor_klass";
		case RewardType.GOLD_CHEST:
			return "chest_gold_small";
		case RewardType.TOURNAMENT_POINTS:
			return "cup";
		case RewardType.GUILD_POINTS:
			return "gorn";
		case RewardType.PREMIUM_CHEST:
			return "chest_diamond_small";
		case RewardType.STATUE:
			// ToLower makes the match case-insensitive, so "STATUE_2" gives "statue_2".
			switch(reward_id.ToLower()) {
			case "statue_1":
				return "statue_1";
			case "statue_2":
				return "statue_2";
			case "statue_3":
				return "statue_3";
			case "statue_4":
				return "statue_4";
			case "statue_5":
				return "statue_5";
			}
			break;
		case RewardType.CONTRIBUTION:
			return "lucky_coin";
		case RewardType.INFLUENCE:
			return "lucky_gem";
		case RewardType.holiday_resource:
			return HolidayDataHelper.resourceSpriteSmall;
		}
		return string.Empty;
	}

	#region general info
	/// <summary>
	/// Large interface variant of the small sprite map. ITEM checks the lookup for null here and
	/// falls through to the empty-string return when the item is unknown.
	/// </summary>
	public string GetInterfaceSpriteByType() {
		switch(Type) {
		case RewardType.GOLD:
			return "coins_big";
		case RewardType.GEMS:
			return "diamond_big";
		case RewardType.ENERGY:
			return "zip_big";
		case RewardType.ESSENCE:
			return "pyramid";
		case RewardType.RAGE:
			return "fire_big";
		case RewardType.EXP:
			return "orden_big";
		case RewardType.ITEM:
			ItemData i_d = ItemsDataHelper.GetItemDataById(item_reward_id);
			if(i_d != null) {
				return i_d.image;
			}
			break;
		case RewardType.MONSTER:
			return "swords";
		case RewardType.COIN:
			return "coin_big";
		case RewardType.WOOD:
			return "wood_big";
		case RewardType.STONE:
			return "stone_big";
		case RewardType.GLORY:
			return "mana_icon";
		case RewardType.RECIPE:
			return "scroll";
		case RewardType.WARLORD_RECIPE:
			return "scroll";
		case RewardType.ESSENCE_GOLD:
			return "pyramid_gold";
		case RewardType.ESSENCE_BLUE:
			return "pyramid_blu";
		case RewardType.LUCKY_GEMS:
			return "lucky_gem";
		case RewardType.PVP_REWARD_RATING:
			return "cup";
		case RewardType.PVP_REWARD_RATING_2:
			return "helm";
		case RewardType.BOSS_DAMAGE:
			return "skill_double_atk";
		case RewardType.ESSENCE_GREEN:
			return "pyramid_green";
		case RewardType.ESSENCE_RED:
			return "pyramid_red";
		case RewardType.PALPOINTS:
			return "cursor_klass";
		case RewardType.GOLD_CHEST:
			return "chest_icon";
		case RewardType.TOURNAMENT_POINTS:
			return "cup";
		case RewardType.GUILD_POINTS:
			return "gorn";
		case RewardType.PREMIUM_CHEST:
			return "chest_diamond_small";
		case RewardType.STATUE:
			switch(reward_id.ToLower()) {
			case "statue_1":
				return "statue_1";
			case "statue_2":
				return "statue_2";
			case "statue_3":
				return "statue_3";
			case "statue_4":
				return "statue_4";
			case "statue_5":
				return "statue_5";
			}
			break;
		case RewardType.CONTRIBUTION:
			return "lucky_coin";
		case RewardType.INFLUENCE:
			return "lucky_gem";
		case RewardType.holiday_resource:
			return HolidayDataHelper.resourceSprite;
		}
		return string.Empty;
	}

	/// <summary>
	/// Differs from the interface map mainly for MONSTER, which returns the monster's own image.
	/// Draw it with the atlas from GetAtlasByType, which reads the same MonsterData.
	/// </summary>
	public string GetSpriteByType() {
		switch(Type) {
		case RewardType.GOLD:
			return "coins_big_2";
		case RewardType.GEMS:
			return "diamond_big";
		case RewardType.ENERGY:
			return "zip_big";
		case RewardType.ESSENCE:
			return "pyramid";
		case RewardType.RAGE:
			return "fire_big";
		case RewardType.EXP:
			return "orden_big";
		case RewardType.COIN:
			return "coin_big_2";
		case RewardType.WOOD:
			return "wood_resource";
		case RewardType.STONE:
			return "stone_resource";
		case RewardType.GLORY:
			return "mana_icon";
		case RewardType.RECIPE:
			return "scroll";
		case RewardType.WARLORD_RECIPE:
			return "scroll";
		case RewardType.ESSENCE_GOLD:
			return "pyramid_gold";
		case RewardType.ESSENCE_BLUE:
			return "pyramid_blu";
		case RewardType.LUCKY_GEMS:
			return "lucky_gem";
		case RewardType.PVP_REWARD_RATING:
			return "cup";
		case RewardType.PVP_REWARD_RATING_2:
			return "helm";
		case RewardType.BOSS_DAMAGE:
			return "skill_double_atk";
		case RewardType.ESSENCE_GREEN:
			return "pyramid_green";
		case RewardType.ESSENCE_RED:
			return "pyramid_red";
		case RewardType.PALPOINTS:
			return "cursor_klass";
		case RewardType.GOLD_CHEST:
			return "chest_icon";
		case RewardType.TOURNAMENT_POINTS:
			return "cup";
		case RewardType.GUILD_POINTS:
			return "gorn";
		case RewardType.PREMIUM_CHEST:
			return "chest_diamond_small";
		case RewardType.ITEM:
			ItemData i_d = ItemsDataHelper.GetItemDataById(item_reward_id);
			if(i_d != null) {
				return i_d.image;
			}
			break;
		case RewardType.MONSTER:
			MonsterData mdata = MonsterDataHelper.GetMonsterDataById(item_reward_id, true);
			if(mdata != null) {
				return mdata.image;
			}
			break;
		case RewardType.STATUE:
			switch(reward_id.ToLower()) {
			case "statue_1":
				return "statue_1";
			case "statue_2":
				return "statue_2";
			case "statue_3":
				return "statue_3";
			case "statue_4":
				return "statue_4";
			case "statue_5":
				return "statue_5";
			}
			break;
		case RewardType.CONTRIBUTION:
			return "lucky_coin";
		case RewardType.INFLUENCE:
			return "lucky_gem";
		case RewardType.holiday_resource:
			return HolidayDataHelper.resourceSprite;
		}
		return string.Empty;
	}

	/// <summary>
	/// Starts from interface atlas 0 and switches only for MONSTER, to the small monster atlas
	/// numbered by that monster's small_atlas_num. An unknown monster id keeps the interface atlas.
	/// </summary>
	public UIAtlas GetAtlasByType() {
		UIAtlas atl = AtlasHandler.GetInterfaceAtlas(0);
		switch(Type) {
		case RewardType.MONSTER:
			MonsterData mdata = MonsterDataHelper.GetMonsterDataById(item_reward_id, true);
			if(mdata != null) {
				atl = AtlasHandler.GetSmallMonsterAtlas(mdata.small_atlas_num);
			}
			break;
		}
		return atl;
	}

	/// <summary>
	/// Returns bracketed tags for inline icons in text, with GOLD and COIN sharing "[coin]". Kinds
	/// without a tag, such as ITEM or MONSTER, get the empty string.
	/// </summary>
	public string GetStringSpriteByType() {
		switch(Type) {
		case RewardType.GOLD:
			return "[coin]";
		case RewardType.GEMS:
			return "[gem]";
		case RewardType.WOOD:
			return "[wood]";
		case RewardType.STONE:
			return "[stone]";
		case RewardType.GLORY:
			return "[mana]";
		case RewardType.ENERGY:
			return "[energy]";
		case RewardType.ESSENCE:
			return "[essence]";
		case RewardType.RAGE:
			return "[rage]";
		case RewardType.EXP:
			return "[xp]";
		case RewardType.COIN:
			return "[coin]";
		case RewardType.ESSENCE_GOLD:
			return "[essence_gold]";
		case RewardType.ESSENCE_BLUE:
			return "[essence_blu]";
		case RewardType.ESSENCE_RED:
			return "[essence_red]";
		case RewardType.TOURNAMENT_POINTS:
			return "[cup]";
		case RewardType.GUILD_POINTS:
			return "[swords]";
		case RewardType.CONTRIBUTION:
			return "[contribution]";
		case RewardType.INFLUENCE:
			return "[influence]";
		case RewardType.holiday_resource:
			return HolidayDataHelper.resourceSpriteFont;
		case RewardType.STATUE:
			switch(reward_id.ToLower()) {
			case "statue_1":
				return "[statue_1]";
			case "statue_2":
				return "[statue_2]";
			case "statue_3":
				return "[statue_3]";
			case "statue_4":
				return "[statue_4]";
			case "statue_5":
				return "[statue_5]";
			}
			break;
		}

		return string.Empty;
	}

	/// <summary>
	/// Field variant of the sprite map. It differs from the others for GEMS ("bank_icon"), ESSENCE
	/// ("essence") and GOLD_CHEST ("chest_gold_lock").
	/// </summary>
	public string GetFieldSpriteByType() {
		switch(Type) {
		case RewardType.GOLD:
			return "coins_big_2";
		case RewardType.GEMS:
			return "bank_icon";
		case RewardType.ENERGY:
			return "zip_big";
		case RewardType.ESSENCE:
			return "essence";
		case RewardType.RAGE:
			return "fire_big";
		case RewardType.EXP:
			return "orden_big";
		case RewardType.MONSTER:
			return "swords";
		case RewardType.COIN:
			return "coin_big_2";
		case RewardType.WOOD:
			return "wood_resource";
		case RewardType.STONE:
			return "stone_resource";
		case RewardType.GLORY:
			return "mana_icon";
		case RewardType.RECIPE:
			return "scroll";
		case RewardType.WARLORD_RECIPE:
			return "scroll";
		case RewardType.ESSENCE_GOLD:
			return "pyramid_gold";
		case RewardType.ESSENCE_BLUE:
			return "pyramid_blu";
		case RewardType.LUCKY_GEMS:
			return "lucky_gem";
		case RewardType.PVP_REWARD_RATING:
			return "cup";
		case RewardType.PVP_REWARD_RATING_2:
			return "helm";
		case RewardType.BOSS_DAMAGE:
			return "skill_double_atk";
		case RewardType.ESSENCE_GREEN:
			return "pyramid_green";
		case RewardType.ESSENCE_RED:
			return "pyramid_red";
		case RewardType.PALPOINTS:
			return "cursor_klass";
		case RewardType.GOLD_CHEST:
			return "chest_gold_lock";
		case RewardType.TOURNAMENT_POINTS:
			return "cup";
		case RewardType.GUILD_POINTS:
			return "gorn";
		case RewardType.ITEM:
			return ItemsDataHelper.GetItemDataById(item_reward_id).image;
		case RewardType.PREMIUM_CHEST:
			return "chest_diamond_small";
		case RewardType.holiday_resource:
			return HolidayDataHelper.resourceSpriteSmall;
		case RewardType.STATUE:
			switch(reward_id.ToLower()) {
			case "statue_1":
				return "statue_1";
			case "statue_2":
				return "statue_2";
			case "statue_3":
				return "statue_3";
			case "statue_4":
				return "statue_4";
			case "statue_5":
				return "statue_5";
			}
			break;
		}
		return string.Empty;
	}

	/// <summary>
	/// Builds a localized tip by replacing "%count%" with the raw quantity, not RewardQuantity.
	/// Example: GOLD with quantity 250 puts "250" into the "#gold_collected_descr" text. ITEM uses
	/// the item's own description instead, and the holiday key is built from the current resource
	/// name.
	/// </summary>
	public string GetTip() {
		switch(Type) {
		case RewardType.ESSENCE:
			return Localization.instance.Get("#essence_collected_descr")
				.Replace("%count%", quantity + string.Empty);

		case RewardType.GOLD:
			return Localization.instance.Get("#gold_collected_descr")
				.Replace("%count%", quantity + string.Empty);

		case RewardType.GEMS:
			return Localization.instance.Get("#gems_collected_descr")
				.Replace("%count%", quantity + string.Empty);

		case RewardType.ITEM:
			return ItemsDataHelper.GetItemDataById(item_reward_id).GetDescription(true);
		case RewardType.EXP:
			return Localization.instance.Get("#experience_collected_descr")
				.Replace("%count%", quantity + string.Empty);
		case RewardType.ESSENCE_GOLD:
			return Localization.instance.Get("#essence_gold_collected_descr")
				.Replace("%count%", quantity + string.Empty);
		case RewardType.BOSS_DAMAGE:
			return Localization.instance.Get("#boss_damage_collected_descr")
				.Replace("%count%", quantity + string.Empty);
		case RewardType.ESSENCE_BLUE:
			return Localization.instance.Get("#essence_blue_collected_descr")
				.Replace("%count%", quantity + string.Empty);
		case RewardType.LUCKY_GEMS:
			return Localization.instance.Get("#lucky_gem_collected_descr")
				.Replace("%count%", quantity + string.Empty);
		case RewardType.PVP_REWARD_RATING:
			return Localization.instance.Get("#pvp_reward_rating_collected_descr")
				.Replace("%count%", quantity + string.Empty);
		case RewardType.PVP_REWARD_RATING_2:
			return Localization.instance.Get("#pvp_reward_rating_collected_descr")
				.Replace("%count%", quantity + string.Empty);
		case RewardType.ESSENCE_GREEN:
			return Localization.instance.Get("#essence_green_collected_descr")
				.Replace("%count%", quantity + string.Empty);
		case RewardType.ESSENCE_RED:
			return Localization.instance.Get("#essence_red_collected_descr")
				.Replace("%count%", quantity + string.Empty);
		case RewardType.GOLD_CHEST:
			return Localization.instance.Get("#rew_gold_chest_descr")
				.Replace("%count%", quantity + string.Empty);
		case RewardType.TOURNAMENT_POINTS:
			return Localization.instance.Get("#rew_tournament_points_descr")
				.Replace("%count%", quantity + string.Empty);
		case RewardType.GUILD_POINTS:
			return Localization.instance.Get("#rew_guild_points_descr")
				.Replace("%count%", quantity + string.Empty);
		case RewardType.PREMIUM_CHEST:
			return Localization.instance.Get("#rew_premium_chest_descr")
				.Replace("%count%", quantity + string.Empty);
		case RewardType.WOOD:
			return Localization.instance.Get("#rew_wood_descr")
				.Replace("%count%", quantity + string.Empty);
		case RewardType.STONE:
			return Localization.instance.Get("#rew_stone_descr")
				.Replace("%count%", quantity + string.Empty);
		case RewardType.MONSTER:
			return Localization.instance.Get("#rew_monster_descr")
				.Replace("%count%", quantity + string.Empty);
		case RewardType.CONTRIBUTION:
			return Localization.instance.Get("#rew_contribution_descr")
				.Replace("%count%", quantity + string.Empty);
		case RewardType.INFLUENCE:
			return Localization.instance.Get("#rew_influence_descr")
				.Replace("%count%", quantity + string.Empty);
		case RewardType.holiday_resource:
			return Localization.instance.Get("#rew_" + HolidayDataHelper.resourceName + "_descr")
				.Replace("%count%", quantity + string.Empty);
		}
		return string.Empty;
	}

	/// <summary>
	/// Picks a localization key by kind. ITEM, MONSTER and WARLORD_RECIPE append item_reward_id,
	/// for example "#item_name_42". Kinds without a case, such as NO, GOLD_CHEST,
	/// TOURNAMENT_POINTS, GUILD_POINTS, PREMIUM_CHEST and FRIENDSLOT, pass key_name unchanged from
	/// its initial value.
	/// </summary>
	public string Description() {

		string key_name = string.Empty;
		switch(Type) {
		case RewardType.GOLD:
			key_name = "#gold";
			break;
		case RewardType.GEMS:
			key_name = "#gems";
			break;
		case RewardType.ENERGY:
			key_name = "#energy";
			break;
		case RewardType.ESSENCE:
			key_name = "#essence";
			break;
		case RewardType.RAGE:
			key_name = "#rage";
			break;
		case RewardType.EXP:
			key_name = "#xp";
			break;
		case RewardType.ITEM:
			key_name = "#item_name_" + item_reward_id;
			break;
		case RewardType.MONSTER:
			key_name = "#monster_name_" + item_reward_id;
			break;
		case RewardType.COIN:
			key_name = "#gold";
			break;
		case RewardType.WOOD:
			key_name = "#wood";
			break;
		case RewardType.STONE:
			key_name = "#stone";
			break;
		case RewardType.GLORY:
			key_name = "#glory";
			break;
		case RewardType.RECIPE:
			key_name = "#recipe";
			break;
		case RewardType.WARLORD_RECIPE:
			key_name = "#warlord_recipe_" + item_reward_id;
			break;
		case RewardType.ESSENCE_GOLD:
			key_name = "#essence_gold";
			break;
		case RewardType.ESSENCE_BLUE:
			key_name = "#essence_blue";
			break;
		case RewardType.LUCKY_GEMS:
			key_name = "#lucky_gem";
			break;
		case RewardType.PVP_REWARD_RATING:
			key_name = "#pvp_reward_rating";
			break;
		case RewardType.PVP_REWARD_RATING_2:
			key_name = "#pvp_reward_rating";
			break;
		case RewardType.ESSENCE_GREEN:
			key_name = "#essence_green";
			break;
		case RewardType.ESSENCE_RED:
			key_name = "#essence_red";
			break;
		case RewardType.PALPOINTS:
			key_name = "#pal_points";
			break;
		case RewardType.BOSS_DAMAGE:
			key_name = "#boss_damage_reward";
			break;
		case RewardType.STATUE:
			key_name = "#statue_reward";
			break;
		case RewardType.CONTRIBUTION:
			key_name = "#contribution_reward";
			break;
		case RewardType.INFLUENCE:
			key_name = "#influence_reward";
			break;
		case RewardType.holiday_resource:
			key_name = "#" + HolidayDataHelper.resourceName;
			break;
		}

		return Localization.instance.Get(key_name);
	}

	/// <summary>
	/// Chooses a title template by kind and replaces "%val%" with the DescriptionLong text. STATUE
	/// builds its key from the lowercased reward_id, for example "#reward_long_title_statue_1", and
	/// any other kind not listed uses the resource template.
	/// </summary>
	public string LongTitle() {
		string key_name = string.Empty;
		switch(Type) {
		case RewardType.MONSTER:
			key_name = "#reward_long_title_monster";
			break;
		case RewardType.ITEM:
			key_name = "#reward_long_title_item";
			break;
		case RewardType.STATUE:
			key_name = "#reward_long_title_" + reward_id.ToLower();
			break;
		default:
			key_name = "#reward_long_title_resource";
			break;
		}
		string v = DescriptionLong();
		string title = Localization.instance.Get(key_name).Replace("%val%", v);
		return title;
	}

	/// <summary>
	/// Same key table as Description except that EXP uses "#xp_long", so the two must be changed
	/// together when kinds are added.
	/// </summary>
	public string DescriptionLong() {

		string key_name = string.Empty;
		switch(Type) {
		case RewardType.GOLD:
			key_name = "#gold";
			break;
		case RewardType.GEMS:
			key_name = "#gems";
			break;
		case RewardType.ENERGY:
			key_name = "#energy";
			break;
		case RewardType.ESSENCE:
			key_name = "#essence";
			break;
		case RewardType.RAGE:
			key_name = "#rage";
			break;
		case RewardType.EXP:
			key_name = "#xp_long";
			break;
		case RewardType.ITEM:
			key_name = "#item_name_" + item_reward_id;
			break;
		case RewardType.MONSTER:
			key_name = "#monster_name_" + item_reward_id;
			break;
		case RewardType.COIN:
			key_name = "#gold";
			break;
		case RewardType.WOOD:
			key_name = "#wood";
			break;
		case RewardType.STONE:
			key_name = "#stone";
			break;
		case RewardType.GLORY:
			key_name = "#glory";
			break;
		case RewardType.RECIPE:
			key_name = "#recipe";
			break;
		case RewardType.WARLORD_RECIPE:
			key_name = "#warlord_recipe_" + item_reward_id;
			break;
		case RewardType.ESSENCE_GOLD:
			key_name = "#essence_gold";
			break;
		case RewardType.ESSENCE_BLUE:
			key_name = "#essence_blue";
			break;
		case RewardType.LUCKY_GEMS:
			key_name = "#lucky_gem";
			break;
		case RewardType.PVP_REWARD_RATING:
			key_name = "#pvp_reward_rating";
			break;
		case RewardType.PVP_REWARD_RATING_2:
			key_name = "#pvp_reward_rating";
			break;
		case RewardType.ESSENCE_GREEN:
			key_name = "#essence_green";
			break;
		case RewardType.ESSENCE_RED:
			key_name = "#essence_red";
			break;
		case RewardType.PALPOINTS:
			key_name = "#pal_points";
			break;
		case RewardType.BOSS_DAMAGE:
			key_name = "#boss_damage_reward";
			break;
		case RewardType.STATUE:
			key_name = "#statue_reward";
			break;
		case RewardType.CONTRIBUTION:
			key_name = "#contribution_reward";
			break;
		case RewardType.INFLUENCE:
			key_name = "#influence_reward";
			break;
		case RewardType.holiday_resource:
			key_name = "#" + HolidayDataHelper.resourceName;
			break;
		}

		return Localization.instance.Get(key_name);
	}
	#endregion
}
