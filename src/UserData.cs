/*
 * Holds a player's whole in-memory game state, mostly as lists of obscured types, and turns it to
 * and from UserSaveData so it can be stored as JSON or XML. Conversion in both directions uses
 * reflection: each UserData property is paired by exact name with a UserSaveData property, and
 * each element type is converted through two lazily built type maps. StartUserData builds a new
 * player by filling empty lists, then attributes, then the starting items and summon lots.
 * Projection methods copy only some property references into an otherwise empty UserData, chosen
 * by action or by a FieldsForPartialCommit list. The remaining helpers count, sum or cross-check
 * spending derived from the stored lists.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using XmlUtil;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Every public property must have a same-named counterpart in UserSaveData, because both
/// reflection converters and InitFieldMaps look properties up only by name; adding a property here
/// without adding one there produces a logged error and breaks conversion for that name.
/// </summary>
[System.Serializable]
public class UserData {

    /// <summary>
    /// The attributes and achievements objects are not lists, so InitArrays leaves them null;
    /// InitUserAttributes or deserialization must assign them before members such as
    /// HasWarlordInArmy or GetSpentOnBackpackSlotsGems read attributes.
    /// </summary>
    public UserDataObscuredAttributes attributes { get; set; }

    public UserAchievements achievements { get; set; }

    /// <summary>
    /// This list is never committed on its own: a partial commit for guild_castle also copies
    /// guild_boosts and this list in GetProjectionPartialCommit.
    /// </summary>
    public List<ObscuredInt> guild_castle_shop_today_items { get; set; }

    public List<ObscuredInt>    finished_tutorials { get; set; }
    public List<ObscuredInt>    last_trial_generated { get; set; }
    public List<ObscuredInt>    completedMapDialogsIds { get; set; }

    public List<ArmyPresetData> army_presets { get; set; }

    public List<ObscuredInt>    owned_sets { get; set; }
    public List<ObscuredInt>    known_sets { get; set; }
    public List<ObscuredInt>    seen_actions { get; set; }

    public List<ObscuredInt> seen_guild_wars { get; set; }
    public List<GuildWarClientDataObscured> guild_war_victories { get; set; }
    public List<ObscuredInt>    seen_window_actions { get; set; }

    public List<ObscuredInt>    bought_skins      { get; set; }
    public List<ObscuredInt>    active_skins      { get; set; }
    public List<ObscuredInt>    bought_warlords   { get; set; }
    public List<ObscuredInt>    known_backpacked_monsters { get; set; }

    public List<ObscuredString> collectedCodes { get; set; }
    public List<ObscuredString> tickets_taken_by_billing_id { get; set; }
    public List<ObscuredString> chest_taken { get; set; }
    public List<ObscuredString> visited_tournaments { get; set; }
    public List<ObscuredString> last_generated_opponent_ids { get; set; }
    public List<ObscuredString> friends_ids { get; set; }

    /// <summary>
    /// Vector2 positions kept in obscured form; during conversion their save element type comes
    /// from whatever pairing InitFieldMaps recorded first for ObscuredVector2.
    /// </summary>
    public List<ObscuredVector2> available_army_tiles { get; set; }
    public List<ObscuredVector2> warlord_army_places  { get; set; }

    public GuildCastleResearchSaveDataObscured                guild_castle        { get; set; }
    public List<GuildBoostSaveDataObscured>                   guild_boosts        { get; set; }

    public List<ItemSaveDataObscured>                           items_save                  { get; set; }
    public List<MapLevelDataObscured>                           levels_completed            { get; set; }
    public List<MonsterSaveDataObscured>                        backpack_monsters_save      { get; set; }
    public List<MonsterSaveDataObscured>                        army_monsters_save          { get; set; }
    public List<SavePaymentObscured>                            payments                    { get; set; }
    public List<BoughtedLocationObscured>                       bought_locations            { get; set; }
    public List<QuestSaveDataObscured>                          quests_save                 { get; set; }
    public List<SummonSaveDataObscured>                         summon_items                { get; set; }
    public List<BankItemSaveDataObscured>                       bought_bank_items           { get; set; }
    public List<BundleSaveDataObscured>                         boughtBundles               { get; set; }
    public List<RecipeDataObscured>                             known_monsters              { get; set; }
    /// <summary>
    /// The rating_rewards and vip_rewards lists share the RemoteRewardData element type, so both
    /// map to the same save element type in the type maps.
    /// </summary>
    public List<RemoteRewardData>                               rating_rewards              { get; set; }
    public List<RemoteRewardData>                               vip_rewards                 { get; set; }
    public List<WakeUpInfo>                                     friends_wake_up             { get; set; }
    public List<CastleProgress>                                 castle_progress             { get; set; }
    public BoosterBonusData                                     boosterBonuses              { get; set; }
    public BoosterBonusData                                     currentCastleBonuses        { get; set; }
    public List<PremiumChestSaveData>                           backpack_premium_chests     { get; set; }
    public List<long>                                           seenBossRaids               { get; set; }
    public List<long>                                           completedBossRaids          { get; set; }

    /// <summary>
    /// Cache of this class's public properties, filled on first use by GetAllFields and shared by
    /// InitArrays, InitFieldMaps and both reflection converters.
    /// </summary>
    private static List<System.Reflection.PropertyInfo> _All_Fields = null;

    /// <summary>
    /// Returns the shared cached list itself, not a copy, so the converters take a ConvertAll copy
    /// before working with it.
    /// </summary>
    public static List<System.Reflection.PropertyInfo> GetAllFields()
    {
        // An empty cache is treated like a missing one and rebuilt, so a cache that has lost all
        // its entries fills itself again on the next call.
        if(_All_Fields == null ||  _All_Fields.Count == 0)
        {
            System.Type userDataType = typeof(UserData);
            // This list holds the public instance properties of UserData, which includes every
            // list and object declared above.
            _All_Fields = new List<System.Reflection.PropertyInfo>(userDataType.GetProperties());
        }

        return _All_Fields;
    }

    /// <summary>
    /// These two maps are keyed by element type, not by property name: every property whose element
    /// type is, say, ObscuredInt must convert to the same save element type, since only one entry
    /// per key is kept.
    /// </summary>
    private static Dictionary<System.Type, System.Type> _SaveToObscureTypeMap = null;
    private static Dictionary<System.Type, System.Type> _ObscureToSaveTypeMap = null;

    /// <summary>
    /// Reading either map property triggers InitFieldMaps the first time, so the converters can
    /// index the maps without any prior setup call.
    /// </summary>
    private static Dictionary<System.Type, System.Type> SaveToObscureTypeMap
    {
        get
        {
            if(!saveToObscureInited)
            {
                InitFieldMaps();
            }

            return _SaveToObscureTypeMap;
        }
    }

    private static Dictionary<System.Type, System.Type> ObscureToSaveTypeMap
    {
        get
        {
            if(!obscureToSaveInited)
            {
                InitFieldMaps();
            }

            return _ObscureToSaveTypeMap;
        }
    }

    /// <summary>
    /// Both flags are set together at the end of InitFieldMaps; they are separate only so each map
    /// property can check its own flag.
    /// </summary>
    private static bool saveToObscureInited = false;
    private static bool obscureToSaveInited = false;

    /// <summary>
    /// Builds both type maps in one pass over UserData properties, pairing each with the same-named
    /// UserSaveData property and logging every name that exists on one side only.
    /// </summary>
    private static void InitFieldMaps()
    {
        _SaveToObscureTypeMap = new Dictionary<System.Type, System.Type>();
        _ObscureToSaveTypeMap = new Dictionary<System.Type, System.Type>();

        List<System.Reflection.PropertyInfo> fields = GetAllFields();
        // After the loop, save_fields keeps only the save properties that matched no UserData
        // name, because each match is removed as it is found.
        List<System.Reflection.PropertyInfo> save_fields = UserSaveData.GetAllFields();

        foreach(System.Reflection.PropertyInfo curPropertyInfo in fields)
        {
            System.Type object_type = null;

            // Element type on the UserData side is an array element, a List<T> argument, or the
            // property type itself for plain objects such as attributes.
            if (curPropertyInfo.PropertyType.IsArray)
            {
                object_type = curPropertyInfo.PropertyType.GetElementType();
            }
            else if (curPropertyInfo.PropertyType.IsGenericType &&
                curPropertyInfo.PropertyType.GetGenericTypeDefinition() == typeof(List<>))
            {
                // For List<ObscuredInt> this yields ObscuredInt, which becomes the map key rather
                // than the list type.
                object_type = curPropertyInfo.PropertyType.GetGenericArguments()[0];
            }
            else
            {
                object_type = curPropertyInfo.PropertyType;
            }

            // The match is by exact, case-sensitive name, so a rename on one class alone sends
            // that property to the error branch below.
            System.Reflection.PropertyInfo foundProperty = save_fields.Find(delegate(System.Reflection.PropertyInfo s_f){
                return s_f.Name == curPropertyInfo.Name; 
            });

            if(foundProperty != null)
            {
                System.Type save_type = null;

                if(foundProperty.PropertyType.IsArray)
                {
                    save_type = foundProperty.PropertyType.GetElementType();
                }
                else
                {
                    save_type = foundProperty.PropertyType;
                }

                // Only the first pairing for a type is kept: if a later property pairs the same
                // save type with a different obscured type, that second pairing is ignored and the
                // count check below may report it.
                if(! _SaveToObscureTypeMap.ContainsKey(save_type))
                {
                    _SaveToObscureTypeMap.Add(save_type, object_type);
                }

                if(!_ObscureToSaveTypeMap.ContainsKey(object_type))
                {
                    _ObscureToSaveTypeMap.Add(object_type, save_type);
                }

                // Removing the match here lets the later loop report leftovers, and stops one save
                // property from matching twice.
                save_fields.Remove(foundProperty);
            }
            else
            {
                Debug.LogError("Userdata contains field " + curPropertyInfo.Name + ", but UserSaveData does not contain field with this name!");
            }
        }

        // Each name left in save_fields is logged once as existing only in UserSaveData.
        if(save_fields.Count > 0)
        {
            foreach(System.Reflection.PropertyInfo curPropertyInfo in save_fields)
            {
                Debug.LogError("UserSaveData contains field " + curPropertyInfo.Name + ", but Userdata does not contain field with this name!");
            }
        }

        // Unequal counts mean some type is paired with two different types on the other side, so
        // one direction of conversion will not invert the other for that type.
        if(_SaveToObscureTypeMap.Count != _ObscureToSaveTypeMap.Count)
        {
            Debug.LogError("_SaveToObscureTypeMap.Count = " + _SaveToObscureTypeMap.Count + ", _ObscureToSaveTypeMap.Count = " + _ObscureToSaveTypeMap.Count);
        }

        // The flags are set even when errors were logged, so the maps are never rebuilt and stay
        // as they are for the rest of the run.
        saveToObscureInited = true;
        obscureToSaveInited = true;
    }

	/// <summary>
	/// Replaces every null List&lt;T&gt; or array property with an empty instance of the right
	/// element type; non-null properties and plain object properties are left unchanged.
	/// </summary>
	public void InitArrays()
	{
        List<System.Reflection.PropertyInfo> fields_list = GetAllFields();

        for(int i = 0; i < fields_list.Count; i++ )
        {
            System.Reflection.PropertyInfo curPropertyInfo = fields_list[i];

            object field_value =  curPropertyInfo.GetValue(this, null);

            // Existing lists are never replaced, so calling InitArrays on a loaded object keeps
            // its data.
            if(  field_value == null )
            {
                bool is_list = curPropertyInfo.PropertyType.IsGenericType && 
                    curPropertyInfo.PropertyType.GetGenericTypeDefinition() == typeof(List<>);

                // An array gets length 0, so later code can read Length without a null check.
                if (curPropertyInfo.PropertyType.IsArray)
                {
                    System.Type object_type = curPropertyInfo.PropertyType.GetElementType();
                    System.Array new_array = System.Array.CreateInstance(object_type, 0);
                    curPropertyInfo.SetValue(this, new_array, null);
                }
                else if (is_list)
                {
                    System.Type object_type = curPropertyInfo.PropertyType.GetGenericArguments()[0];
                    System.Type genericListTypeType = typeof(List<>);

                    // Builds the closed List<T> type at run time; for List<ObscuredString> the
                    // created list is an empty List<ObscuredString>.
                    System.Type concreteListType = genericListTypeType.MakeGenericType(new System.Type[]{object_type});
                    object list_instance = System.Activator.CreateInstance(concreteListType);
                    curPropertyInfo.SetValue(this, list_instance, null);
                }
            }
        }
	}


    /// <summary>
    /// Returns a new UserData that shares, by reference, just the properties a given action
    /// touches; all others are null, since GetEmptyUserData does not run InitArrays.
    /// ApplyCaptureMonsters, PVPRewards and RatingRewards return null, and an action with no case
    /// here, such as CreateTriale, returns an object with every property null.
    /// </summary>
    public UserData GetProjectionForValidation(ActionType validate_action)
    {
        // Lists assigned from this object are the same list instances, so changes through the
        // projection are visible in the source.
        UserData result = GetEmptyUserData();

        switch (validate_action)
        {
            case ActionType.AddItem:
                result.items_save = items_save;
                result.attributes = attributes;
                result.achievements = achievements;
                break;
            case ActionType.UseItem:
                result.items_save = items_save; 
                result.attributes = attributes;
                result.achievements = achievements;
                break;
            case ActionType.BuyItem:
                result.boosterBonuses = boosterBonuses;
                result.items_save = items_save; 
                result.attributes = attributes;
                result.achievements = achievements;
                break;
            case ActionType.BuyBankItem:
                result.attributes = attributes;
                result.achievements = achievements;
                break;
            case ActionType.BuyBackpackTiles:
                result.attributes = attributes;
                result.achievements = achievements;
                break;
            case ActionType.BuyNewTile:
                result.available_army_tiles = available_army_tiles;
                result.attributes = attributes;
                result.achievements = achievements;
                break;
            case ActionType.Fuse:
                result.boosterBonuses = boosterBonuses;
                result.backpack_monsters_save = backpack_monsters_save; 
                result.attributes = attributes;
                result.achievements = achievements;
                break;
            case ActionType.Evolve:
                result.boosterBonuses = boosterBonuses;
                result.backpack_monsters_save = backpack_monsters_save; 
                result.attributes = attributes;
                result.achievements = achievements;
                break;
            case ActionType.SellMonsters:
                result.boosterBonuses = boosterBonuses;
                result.backpack_monsters_save = backpack_monsters_save; 
                result.attributes = attributes;
                result.achievements = achievements;
                break;
            case ActionType.Summon:
                result.boosterBonuses = boosterBonuses;
                result.attributes = attributes;
                result.achievements = achievements;
                break;
            case ActionType.ApplyAllLevelRewards:
                result.levels_completed = levels_completed; 
                result.attributes = attributes;
                result.achievements = achievements;
                break;
            case ActionType.ApplyCaptureMonsters:
                // Callers must handle a null result, as this action and the two reward actions at
                // the end return null instead of a projection.
                result = null;
                break;
            case ActionType.addPremiumChest:
                result.attributes = attributes;
                result.achievements = achievements;
                break;
            case ActionType.destroyPremiumChest:
                result.backpack_premium_chests = backpack_premium_chests; 
                result.attributes = attributes;
                result.achievements = achievements;
                break;
            case ActionType.openPremiumChest:
                result.backpack_premium_chests = backpack_premium_chests; 
                result.attributes = attributes;
                result.achievements = achievements;
                break;
            
            // These four actions project only attributes, unlike the cases above, which also carry
            // achievements.
            case ActionType.Bundles:
                result.attributes = attributes;
                break;
            case ActionType.VipRewards:
                result.attributes = attributes;
                break;
            case ActionType.BuySkin:
                result.attributes = attributes;
                break;
            case ActionType.BuyWarlord:
                result.attributes = attributes;
                break;
            case ActionType.PVPRewards:
                result = null;
                break;
            case ActionType.RatingRewards:
                result = null;
                break;
        }

        return result;
    }

	
    /// <summary>
    /// Builds a UserData holding, by reference, only the properties named in fields_to_commit;
    /// unnamed ones stay null. An empty list gives an all-null object, and naming a field twice
    /// just assigns it twice.
    /// </summary>
    public UserData GetProjectionPartialCommit( List<FieldsForPartialCommit> fields_to_commit )
    {
        UserData result = GetEmptyUserData();

        // A null fields_to_commit throws when foreach starts, so callers pass a list, even an
        // empty one.
        foreach(FieldsForPartialCommit f in fields_to_commit)
        {
            switch(f)
            {
                case FieldsForPartialCommit.army_monsters_save:
                    result.army_monsters_save = army_monsters_save;
                    break;

                case FieldsForPartialCommit.attributes:
                    result.attributes = attributes;
                    break;

                case FieldsForPartialCommit.achievements:
                    result.achievements = achievements;
                    break;

                case FieldsForPartialCommit.available_army_tiles:
                    result.available_army_tiles = available_army_tiles;
                    break;

                case FieldsForPartialCommit.backpack_monsters_save:
                    result.backpack_monsters_save = backpack_monsters_save;
                    break;

                case FieldsForPartialCommit.backpack_premium_chests:
                    result.backpack_premium_chests = backpack_premium_chests;
                    break;

                case FieldsForPartialCommit.bought_bank_items:
                    result.bought_bank_items = bought_bank_items;
                    break;

                case FieldsForPartialCommit.boughtBundles:
                    result.boughtBundles = boughtBundles;
                    break;

                case FieldsForPartialCommit.bought_locations:
                    result.bought_locations = bought_locations;
                    break;

                case FieldsForPartialCommit.castle_progress:
                    result.castle_progress = castle_progress;
                    break;

                case FieldsForPartialCommit.chest_taken:
                    result.chest_taken = chest_taken;
                    break;

                case FieldsForPartialCommit.collectedCodes:
                    result.collectedCodes = collectedCodes;
                    break;

                // One enum value pulls in three properties, so guild boosts and the shop's daily
                // items travel with the castle data.
                case FieldsForPartialCommit.guild_castle:
                    result.guild_castle = guild_castle;
                    result.guild_boosts = guild_boosts;
                    result.guild_castle_shop_today_items = guild_castle_shop_today_items;
                    break;

                case FieldsForPartialCommit.tickets_taken_by_billing_id:
                    result.tickets_taken_by_billing_id = tickets_taken_by_billing_id;
                    break;

                case FieldsForPartialCommit.completedMapDialogsIds:
                    result.completedMapDialogsIds = completedMapDialogsIds;
                    break;

                case FieldsForPartialCommit.army_presets:
                    result.army_presets = army_presets;
                    break;

                // This entry copies currentCastleBonuses.
                case FieldsForPartialCommit.currentCastleBonuses:
                    result.currentCastleBonuses = currentCastleBonuses;
                    break;

                case FieldsForPartialCommit.boosterBonuses:
                    result.boosterBonuses = boosterBonuses;
                    break;
                    
                case FieldsForPartialCommit.finished_tutorials:
                    result.finished_tutorials = finished_tutorials;
                    break;

                case FieldsForPartialCommit.last_trial_generated:
                    result.last_trial_generated = last_trial_generated;
                    break;

                case FieldsForPartialCommit.friends_ids:
                    result.friends_ids = friends_ids;
                    break;

                case FieldsForPartialCommit.friends_wake_up:
                    result.friends_wake_up = friends_wake_up;
                    break;

                case FieldsForPartialCommit.items_save:
                    result.items_save = items_save;
                    break;

                case FieldsForPartialCommit.known_monsters:
                    result.known_monsters = known_monsters;
                    break;

                case FieldsForPartialCommit.known_backpacked_monsters:
                    result.known_backpacked_monsters = known_backpacked_monsters;
                    break;

                case FieldsForPartialCommit.known_sets:
                    result.known_sets = known_sets;
                    break;

                case FieldsForPartialCommit.last_generated_opponent_ids:
                    result.last_generated_opponent_ids = last_generated_opponent_ids;
                    break;

                case FieldsForPartialCommit.levels_completed:
                    result.levels_completed = levels_completed;
                    break;

                case FieldsForPartialCommit.owned_sets:
                    result.owned_sets = owned_sets;
                    break;

                case FieldsForPartialCommit.payments:
                    result.payments = payments;
                    break;

                case FieldsForPartialCommit.quests_save:
                    result.quests_save = quests_save;
                    break;

                case FieldsForPartialCommit.rating_rewards:
                    result.rating_rewards = rating_rewards;
                    break;

                case FieldsForPartialCommit.vip_rewards:
                    result.vip_rewards = vip_rewards;
                    break;

                case FieldsForPartialCommit.seen_actions:
                    result.seen_actions = seen_actions;
                    break;

                case FieldsForPartialCommit.seen_guild_wars:
                    result.seen_guild_wars = seen_guild_wars;
                    break;

                case FieldsForPartialCommit.guild_war_victories:
                    result.guild_war_victories = guild_war_victories;
                    break;

                case FieldsForPartialCommit.seen_window_actions:
                    result.seen_window_actions = seen_window_actions;
                    break;

                case FieldsForPartialCommit.bought_skins:
                    result.bought_skins = bought_skins;
                    break;

                case FieldsForPartialCommit.active_skins:
                    result.active_skins = active_skins;
                    break;

                case FieldsForPartialCommit.bought_warlords:
                    result.bought_warlords = bought_warlords;
                    break;

                case FieldsForPartialCommit.summon_items:
                    result.summon_items = summon_items;
                    break;

                case FieldsForPartialCommit.visited_tournaments:
                    result.visited_tournaments = visited_tournaments;
                    break;

                case FieldsForPartialCommit.warlord_army_places:
                    result.warlord_army_places = warlord_army_places;
                    break;

                case FieldsForPartialCommit.seenBossRaids:
                     result.seenBossRaids = seenBossRaids;
                     break;

                case FieldsForPartialCommit.completedBossRaids:
                     result.completedBossRaids = completedBossRaids;
                     break;
            }
        }

        return result;
    }


    /// <summary>
    /// Maps level reward kinds to the save fields a reward can change. Every reward kind adds
    /// attributes, including unknown kinds through the default case, and achievements is always
    /// appended. For [GOLD, ITEM] the list before RemoveEquals is attributes, attributes,
    /// items_save, achievements.
    /// </summary>
    public static List<FieldsForPartialCommit> GetFieldsForPartialCommit(List<LevelReward.RewardType> reward_types)
    {
        List<FieldsForPartialCommit> result = new List<FieldsForPartialCommit>();

        // An empty reward_types list still yields attributes-free output of just achievements,
        // since the append at the end runs unconditionally.
        foreach(LevelReward.RewardType r_type in reward_types)
        {
            switch(r_type)
            {
                case LevelReward.RewardType.GOLD:
                    result.Add(FieldsForPartialCommit.attributes);
                    break;
                case LevelReward.RewardType.COIN:
                    result.Add(FieldsForPartialCommit.attributes);
                    break;
                case LevelReward.RewardType.GEMS:
                    result.Add(FieldsForPartialCommit.attributes);
                    break;
                case LevelReward.RewardType.ENERGY:
                    result.Add(FieldsForPartialCommit.attributes);
                    break;
                case LevelReward.RewardType.ESSENCE:
                    result.Add(FieldsForPartialCommit.attributes);
                    break;
                case LevelReward.RewardType.ESSENCE_BLUE:
                    result.Add(FieldsForPartialCommit.attributes);
                    break;
                case LevelReward.RewardType.ESSENCE_GOLD:
                    result.Add(FieldsForPartialCommit.attributes);
                    break;
                case LevelReward.RewardType.ESSENCE_GREEN:
                    result.Add(FieldsForPartialCommit.attributes);
                    break;
                case LevelReward.RewardType.ESSENCE_RED:
                    result.Add(FieldsForPartialCommit.attributes);
                    break;
                case LevelReward.RewardType.LUCKY_GEMS:
                    result.Add(FieldsForPartialCommit.attributes);
                    break;
                case LevelReward.RewardType.RAGE:
                    result.Add(FieldsForPartialCommit.attributes);
                    break;
                case LevelReward.RewardType.EXP:
                    result.Add(FieldsForPartialCommit.attributes);
                    break;
                case LevelReward.RewardType.PALPOINTS:
                    result.Add(FieldsForPartialCommit.attributes);
                    break;

                case LevelReward.RewardType.WOOD:
                    result.Add(FieldsForPartialCommit.attributes);
                    break;
                case LevelReward.RewardType.STONE:
                    result.Add(FieldsForPartialCommit.attributes);
                    break;
                case LevelReward.RewardType.GLORY:
                    result.Add(FieldsForPartialCommit.attributes);
                    break;
                case LevelReward.RewardType.CONTRIBUTION:
                    result.Add(FieldsForPartialCommit.attributes);
                    break;

                // Items may change both item counts and attributes, so both fields are committed.
                case LevelReward.RewardType.ITEM:
                    result.Add(FieldsForPartialCommit.attributes);
                    result.Add(FieldsForPartialCommit.items_save);
                    break;

                // A monster reward can land in the army or backpack and also update known monsters
                // and sets, so all five monster-related fields join attributes.
                case LevelReward.RewardType.MONSTER:
                    result.Add(FieldsForPartialCommit.attributes);
                    result.Add(FieldsForPartialCommit.army_monsters_save);
                    result.Add(FieldsForPartialCommit.backpack_monsters_save);
                    result.Add(FieldsForPartialCommit.known_monsters);
                    result.Add(FieldsForPartialCommit.known_backpacked_monsters);
                    result.Add(FieldsForPartialCommit.known_sets);
                    break;
                // RECIPE and WARLORD_RECIPE share this case and commit the known monster lists but
                // not the monster save lists.
                case LevelReward.RewardType.RECIPE:
                case LevelReward.RewardType.WARLORD_RECIPE:        
                    result.Add(FieldsForPartialCommit.attributes);
                    result.Add(FieldsForPartialCommit.known_monsters);
                    result.Add(FieldsForPartialCommit.known_backpacked_monsters);
                    break;
                // Unknown or newly added reward kinds fall back to committing attributes only.
                default:
                    result.Add(FieldsForPartialCommit.attributes);
                    break;
            }
        }

        // Achievements is appended after the loop, so it is present once per call no matter how
        // many rewards there are.
        result.Add(FieldsForPartialCommit.achievements);

        // The list built above repeats attributes for most reward kinds; it is passed through
        // MyUtil.RemoveEquals before being returned.
        result = MyUtil.RemoveEquals(result);

        return result;
    }

    /// <summary>
    /// Maps a commit category to its save fields. Unlike the reward overload, this result is not
    /// passed through RemoveEquals, and achievements is added last even for a type with no case
    /// here, which then yields only achievements.
    /// </summary>
    public static List<FieldsForPartialCommit> GetFieldsForPartialCommit(PartialCommitType commit_type)
    {
        List<FieldsForPartialCommit> result = new List<FieldsForPartialCommit>();
        
        switch(commit_type)
        {
            case PartialCommitType.Attributes:
                result.Add(FieldsForPartialCommit.attributes);
                break;

            case PartialCommitType.Items:
                result.Add(FieldsForPartialCommit.items_save);
                result.Add(FieldsForPartialCommit.attributes);
                break;

            // The Monsters commit is the only case that does not add attributes.
            case PartialCommitType.Monsters:
                result.Add(FieldsForPartialCommit.army_monsters_save);
                result.Add(FieldsForPartialCommit.backpack_monsters_save);
                result.Add(FieldsForPartialCommit.known_monsters);
                result.Add(FieldsForPartialCommit.known_backpacked_monsters);
                result.Add(FieldsForPartialCommit.warlord_army_places);
                result.Add(FieldsForPartialCommit.army_presets);
                break;

            case PartialCommitType.Castle:
                result.Add(FieldsForPartialCommit.attributes);
                result.Add(FieldsForPartialCommit.castle_progress);
                result.Add(FieldsForPartialCommit.boosterBonuses);
                break;

            case PartialCommitType.Bought_Location:
                result.Add(FieldsForPartialCommit.attributes);
                result.Add(FieldsForPartialCommit.levels_completed);
                result.Add(FieldsForPartialCommit.bought_locations);
                break;

            case PartialCommitType.Rating_Rewards:
                result.Add(FieldsForPartialCommit.attributes);
                result.Add(FieldsForPartialCommit.rating_rewards);
                result.Add(FieldsForPartialCommit.vip_rewards);
                break;

            case PartialCommitType.vip_rewards:
                result.Add(FieldsForPartialCommit.attributes);
                result.Add(FieldsForPartialCommit.vip_rewards);
                break;

            case PartialCommitType.Quests:
                result.Add(FieldsForPartialCommit.attributes);
                result.Add(FieldsForPartialCommit.quests_save);
                break;

            case PartialCommitType.Visited_Tournaments:
                result.Add(FieldsForPartialCommit.attributes);
                result.Add(FieldsForPartialCommit.visited_tournaments);
                break;

            case PartialCommitType.Guild_castle:
                result.Add(FieldsForPartialCommit.attributes);
                result.Add(FieldsForPartialCommit.items_save);
                result.Add(FieldsForPartialCommit.guild_castle);
                result.Add(FieldsForPartialCommit.army_monsters_save);
                result.Add(FieldsForPartialCommit.backpack_monsters_save);
                result.Add(FieldsForPartialCommit.known_monsters);
                result.Add(FieldsForPartialCommit.known_backpacked_monsters);
                result.Add(FieldsForPartialCommit.warlord_army_places);
                result.Add(FieldsForPartialCommit.army_presets);
                break;
        }

        // Added after the switch, so every commit type also commits achievements.
        result.Add(FieldsForPartialCommit.achievements);


        return result;
    }
    
	/// <summary>
	/// Concatenates the per-action lists for each action in order; since every per-action list
	/// starts with attributes and achievements, the combined list repeats them before RemoveEquals
	/// is applied.
	/// </summary>
	public static List<FieldsForPartialCommit> GetFieldsForPartialCommit(List<ActionType> validation_action_types)
    {
        List<FieldsForPartialCommit> result = new List<FieldsForPartialCommit>();

        foreach(ActionType v_type in validation_action_types)
        {
            // Calls the single-action overload below, which always yields at least attributes and
            // achievements for each action.
            result.AddRange(GetFieldsForPartialCommit(v_type));
        }

        result = MyUtil.RemoveEquals(result);

        return result;
    }

	/// <summary>
	/// Fields an action may change, used for partial commits. Attributes and achievements always
	/// come first; the switch adds action-specific fields, and BuyBackpackTiles, PVPRewards and any
	/// action without a case add nothing more.
	/// </summary>
	public static List<FieldsForPartialCommit> GetFieldsForPartialCommit(ActionType validation_action_type)
    {
        List<FieldsForPartialCommit> result = new List<FieldsForPartialCommit>();

        // These two are added before the switch, so every action commits them even when its case
        // adds nothing.
        result.Add(FieldsForPartialCommit.attributes);
        result.Add(FieldsForPartialCommit.achievements);

        switch(validation_action_type)
        {
            case ActionType.AddItem:
                result.Add(FieldsForPartialCommit.items_save);
                break;

            case ActionType.addPremiumChest:
                result.Add(FieldsForPartialCommit.backpack_premium_chests);
                break;

            case ActionType.ApplyAllLevelRewards:
                result.Add(FieldsForPartialCommit.levels_completed);
                result.Add(FieldsForPartialCommit.army_monsters_save);
                result.Add(FieldsForPartialCommit.backpack_monsters_save);
                result.Add(FieldsForPartialCommit.finished_tutorials);
                result.Add(FieldsForPartialCommit.items_save);
                result.Add(FieldsForPartialCommit.known_monsters);
                result.Add(FieldsForPartialCommit.known_backpacked_monsters);
                result.Add(FieldsForPartialCommit.known_sets);
                result.Add(FieldsForPartialCommit.quests_save);
                result.Add(FieldsForPartialCommit.warlord_army_places);
                break;

            case ActionType.CreateTriale:
                result.Add(FieldsForPartialCommit.last_trial_generated);
                break;

            case ActionType.ApplyCaptureMonsters:
                result.Add(FieldsForPartialCommit.army_monsters_save);
                result.Add(FieldsForPartialCommit.backpack_monsters_save);
                result.Add(FieldsForPartialCommit.known_monsters);
                result.Add(FieldsForPartialCommit.known_backpacked_monsters);
                result.Add(FieldsForPartialCommit.quests_save);
                break;

            // Buying backpack tiles only changes attribute values here, so nothing beyond the two
            // base fields is listed.
            case ActionType.BuyBackpackTiles:
                break;

            case ActionType.BuyBankItem:
                result.Add(FieldsForPartialCommit.bought_bank_items);
                result.Add(FieldsForPartialCommit.payments);
                result.Add(FieldsForPartialCommit.items_save);
                break;

            case ActionType.Bundles:
                result.Add(FieldsForPartialCommit.boughtBundles);
                break;

            case ActionType.BuyItem:
                result.Add(FieldsForPartialCommit.items_save);
                break;

            case ActionType.BuyNewTile:
                result.Add(FieldsForPartialCommit.available_army_tiles);
                break;
                
            case ActionType.destroyPremiumChest:
                result.Add(FieldsForPartialCommit.backpack_premium_chests);
                break;

            case ActionType.Evolve:
                result.Add(FieldsForPartialCommit.army_monsters_save);
                result.Add(FieldsForPartialCommit.backpack_monsters_save);
                result.Add(FieldsForPartialCommit.known_monsters);
                result.Add(FieldsForPartialCommit.known_backpacked_monsters);
                result.Add(FieldsForPartialCommit.quests_save);
                break;

            case ActionType.Fuse:
                result.Add(FieldsForPartialCommit.army_monsters_save);
                result.Add(FieldsForPartialCommit.backpack_monsters_save);
                result.Add(FieldsForPartialCommit.known_monsters);
                result.Add(FieldsForPartialCommit.known_backpacked_monsters);
                result.Add(FieldsForPartialCommit.quests_save);
                break;

            case ActionType.SellMonsters:
                result.Add(FieldsForPartialCommit.army_monsters_save);
                result.Add(FieldsForPartialCommit.backpack_monsters_save);
                result.Add(FieldsForPartialCommit.known_monsters);
                result.Add(FieldsForPartialCommit.known_backpacked_monsters);
                result.Add(FieldsForPartialCommit.quests_save);
                break;

            case ActionType.openPremiumChest:
                result.Add(FieldsForPartialCommit.army_monsters_save);
                result.Add(FieldsForPartialCommit.backpack_monsters_save);
                result.Add(FieldsForPartialCommit.known_monsters);
                result.Add(FieldsForPartialCommit.known_backpacked_monsters);
                result.Add(FieldsForPartialCommit.quests_save);
                result.Add(FieldsForPartialCommit.backpack_premium_chests);
                break;

            case ActionType.PVPRewards:
                break;

            case ActionType.RatingRewards:
                result.Add(FieldsForPartialCommit.rating_rewards);
                result.Add(FieldsForPartialCommit.vip_rewards);
                break;

            case ActionType.Summon:
                result.Add(FieldsForPartialCommit.army_monsters_save);
                result.Add(FieldsForPartialCommit.backpack_monsters_save);
                result.Add(FieldsForPartialCommit.known_monsters);
                result.Add(FieldsForPartialCommit.known_backpacked_monsters);
                result.Add(FieldsForPartialCommit.quests_save);
                result.Add(FieldsForPartialCommit.summon_items);
                break;

            case ActionType.UseItem:
                result.Add(FieldsForPartialCommit.items_save);
                break;
        }

        return result;
    }

    /// <summary>
    /// Lists every FieldsForPartialCommit value, in the order Enum.GetValues returns them, which is
    /// by underlying value.
    /// </summary>
    public static List<FieldsForPartialCommit> GetAllFieldsForPartialCommit()
    {
        List<FieldsForPartialCommit> result = new List<FieldsForPartialCommit>();

        System.Array FPC_values = Enum.GetValues(typeof(FieldsForPartialCommit));
        foreach(object fpc in FPC_values)
        {
            // Each value is turned into its name and parsed back, giving one typed entry per value
            // from GetValues.
            FieldsForPartialCommit fpc_val = (FieldsForPartialCommit) System.Enum.Parse(typeof(FieldsForPartialCommit), fpc.ToString());
            result.Add(fpc_val);
        }

        return result;
    }

    /// <summary>
    /// Gives the player a new guild castle research object; StartUserData calls it because
    /// InitArrays does not create plain object properties.
    /// </summary>
    public void initGuildCastle()
    {
        guild_castle  = new GuildCastleResearchSaveDataObscured();
    }


    /// <summary>
    /// Creates fresh attributes with starting values, choosing gold, gems and backpack size by
    /// GameSettings.IS_GOLD_VERSION; every other starting value is the same in both versions.
    /// </summary>
    public void InitUserAttributes()
    {
        attributes = new UserDataObscuredAttributes();

        // Only these three values differ between versions; energy, rage and the rest below are
        // shared.
        if(GameSettings.IS_GOLD_VERSION)
        {
            attributes.gold = (double)Constants.START_GOLD_GOLD_VERSION;
            attributes.gems = (double)Constants.START_GEMS_GOLD_VERSION;
            attributes.maxReserveCount = Constants.START_RESERVE_SIZE_GOLD_VERSION;
        }
        else
        {
            attributes.gold = (double)Constants.START_GOLD;
            attributes.gems = (double)Constants.START_GEMS;
            attributes.maxReserveCount = Constants.START_RESERVE_SIZE;
        }

        // A placeholder user_id is stored until a real one is assigned elsewhere.
        attributes.user_id = "Stranger";

        attributes.energy = (float)Constants.START_ENERGY;
        attributes.max_energy = (float)Constants.START_ENERGY;
        attributes.rage = (float)Constants.START_RAGE;
        attributes.max_rage = (float)Constants.START_RAGE;
		attributes.rate_game_window_showe_after = Constants.rate_game_show_level;
        attributes.pal_points = 0f;
		attributes.gemsSpentInGuild = 0f;
		
        attributes.rate_game_show_times = 0;
        attributes.last_got_daily_bonus = 0;


        attributes.wood = 0f;
        attributes.stones = 0f;
        attributes.glory = 0f;
        attributes.exp = 0f;

        attributes.level = 1f;

        attributes.essence_window_counter = 1;

        attributes.sound_on = 1; // Флаг выключения звука (0 - звук выключен)
		attributes.music_on = 1;  // Флаг выключения музыки (0 - музыка выключена)
		attributes.push_on = 1;  // Флаг выключения пушей (0 - пуши выключены)

		attributes.friend_invited = false;// Флаг того, что у игрока есть реферер

        attributes.lastLevelId = 2;
		attributes.lastSectorId = 1; //Последняя секция, куда заходил игрок
		attributes.lastLocationId = 1; //Последняя локация, куда заходил игрок

        attributes.pvpStrikes = 0;

        attributes.hard_level_attempts = 0;

        attributes.gold_version_window_showed = false;

        attributes.rate_game_window_showed = false;

        attributes.ok_close_shown_times = 0;

        attributes.ok_invite_window_showed = false;

        attributes.email_send_to_server = false;

        attributes.armyChosen = false;

        attributes.warlordRealId = -1;

        // Timers start at the local DateTime.Now, so elapsed-time restores count from the moment
        // the player is created.
        attributes.lastTimeEnergyRestored = DateTime.Now;
        attributes.lastLevelStart = DateTime.Now;
        attributes.lastTimeRageRestored = DateTime.Now;
        attributes.lastVictoryTime = DateTime.Now;

        attributes.game_progress = 0;
        attributes.max_friends = Constants.START_FRIENDS_COUNT;
        attributes.victories_in_row = 0;
        attributes.enemies_stats_coeff = 0f;
        attributes.lost_last_level = false;

        attributes.last_scenery_quest_id = 0;

        // DateTime.Today is local midnight, unlike the DateTime.Now timestamps above.
        attributes.lastWindowActionWipe = DateTime.Today;
        
        attributes.vip = 0;


        attributes.vipPoints = 0;
    }

    /// <summary>
    /// Returns a UserData with every property null; InitArrays is needed before lists can be added
    /// to.
    /// </summary>
    public static UserData GetEmptyUserData()
    {
        UserData result = new UserData();
        return result;
    }




	
	/// <summary>
	/// Builds a new player's data. The order matters: InitArrays must run first so items_save and
	/// summon_items exist before items are added to them, and attributes and the guild castle are
	/// then set since InitArrays skips objects.
	/// </summary>
	public static UserData StartUserData()
    {
        UserData result = GetEmptyUserData();
        // Without this call items_save and summon_items are null, and the Add calls below would
        // throw.
        result.InitArrays();
        result.InitUserAttributes();
        result.initGuildCastle();
	
		// Items listed in the level 1 unlock entry start unlocked; all others start locked.
		UnlockItem new_unlock_item = UnlockItemsHelper.GetUnlockItemForLevel(1, true);
		
        // Item ids are assumed to run from 1 to AllItemsList.Count: index 0 looks up id 1, so a
        // list of 3 items reads ids 1, 2 and 3.
        for( int i = 0; i < ItemsDataHelper.AllItemsList.Count; i++ )
        {
            // The count and unlock flag are written into the ItemData the helper returns, and its
            // SaveData is then stored.
            ItemData curItemData = ItemsDataHelper.GetItemDataById(i + 1);
			int start_count = GameSettings.IS_GOLD_VERSION ? curItemData.item_start_count_gold : curItemData.item_start_count;
            curItemData.count = start_count;
            curItemData.isUnlocked = false;
			
            // A null unlockItems list leaves every item locked.
            if( new_unlock_item.unlockItems != null )
			{
				foreach(ItemData new_unlocked_item_id in new_unlock_item.unlockItems)
				{
					if( curItemData.item_id == new_unlocked_item_id.item_id )
					{
						curItemData.isUnlocked = true;	
					}
				}
			}
			
            // One save entry is added per item, so items_save ends up with exactly
            // AllItemsList.Count entries.
            result.items_save.Add(curItemData.SaveData);
        }

        // One SummonSaveDataObscured is created per summon lot, in the order of
        // SummonDataHelper.SummonItems.
        for(int i = 0, count = SummonDataHelper.SummonItems.Count; i < count; i++)
        {
                SummonData curSummonData = SummonDataHelper.SummonItems[i];
                SummonSaveDataObscured sdobj = new SummonSaveDataObscured(curSummonData);
                result.summon_items.Add(sdobj);
        }


        return result;

    }

	/// <summary>
	/// The string form is always JSON; XML output is produced only through UserDataToXmlString.
	/// </summary>
	public static string UserDataToString(UserData u_data)
    {
        string result = string.Empty;

        result = UserDataToJsonString(u_data);

        return result;
    }

    /// <summary>
    /// Converts to UserSaveData by reflection first, then serializes that object; obscured values
    /// are written only in their converted save form.
    /// </summary>
    public static string UserDataToJsonString(UserData u_data)
    {
        UserSaveData sdata = ToSerializeData(u_data);

        string result = string.Empty;

        result = MyUtil.ObjectToJsonString(sdata);
        return result;
    }

    /// <summary>
    /// Same conversion as the JSON writer, but the UserSaveData object is written as XML.
    /// </summary>
    public static string UserDataToXmlString(UserData u_data)
    {
        UserSaveData sdata = UserData.ToSerializeData(u_data);

        string result = string.Empty;

        result = XmlUtility.Obj2XmlStr(sdata);
        return result;
    }

    /// <summary>
    /// Any data_format other than Json is read as XML, so a caller must pass Json for strings from
    /// UserDataToString.
    /// </summary>
    public static UserData StringToUserData(string user_string, JalviRo.DataFormat data_format)
    {
        UserData result = null;

        bool useDataFormat = false;

        // Only an exact Json match picks the JSON reader.
        useDataFormat = data_format == JalviRo.DataFormat.Json;

        if(useDataFormat)
        {
            result = JsonStringToUserData(user_string);
        }
        else
        {
            result = XmlStringToUserData(user_string);
        }

        return  result;
    }

    /// <summary>
    /// Parses into UserSaveData, then builds the obscured object through the reflection converter.
    /// </summary>
    public static UserData JsonStringToUserData(string user_string)
    {
        UserSaveData lsd = null;

        lsd = MyUtil.JsonStringToObject<UserSaveData>(user_string);

        UserData result = FromSerializeData(lsd);
        
        return result;
    }
    
    /// <summary>
    /// Reads XML written by UserDataToXmlString back into a UserData.
    /// </summary>
    public static UserData XmlStringToUserData(string user_string)
    {
        UserSaveData lsd = null;

        // The string passes through MyUtil.RemoveEmptyTagsFromXml before XmlUtility parses it.
        user_string = MyUtil.RemoveEmptyTagsFromXml(user_string);

        lsd = XmlUtility.XmlStr2Obj<UserSaveData>(user_string);

        UserData result = FromSerializeData(lsd);
        
        return result;
    }






    /// <summary>
    /// Bytes come from the JSON string form, so BytesToUserData must be given the Json format to
    /// read them back.
    /// </summary>
    public static byte[] UserDataToBytes(UserData u_data)
    {
        string data_string = UserDataToString(u_data);

        return MyUtil.GetBytes(data_string);
    }
    
    /// <summary>
    /// Turns bytes back into a string with MyUtil.GetString, then parses it in the given format.
    /// </summary>
    public static UserData BytesToUserData(byte[] user_bytes, JalviRo.DataFormat data_format)
    {
        string string_data = MyUtil.GetString(user_bytes);

        UserData result = StringToUserData(string_data, data_format);

        return result;
    }















    /// <summary>
    /// Delegates to the reflection converter; the UserSaveData created on the first line is
    /// replaced by its result.
    /// </summary>
    static UserSaveData ToSerializeData(UserData u_data)
    {
        UserSaveData result = new UserSaveData();

        result = ToSerializeDataUsingReflection(u_data);

        return result;
    }
    
    /// <summary>
    /// Returns the object FromSerializeDataUsingReflection creates, which runs its own InitArrays,
    /// so lists absent from the save data are still empty rather than null.
    /// </summary>
    public static UserData FromSerializeData(UserSaveData s_data)
    {
        UserData result = new UserData();
        result.InitArrays();

        // The result here replaces the object created above, so only the converter's InitArrays
        // affects the returned value.
        result = FromSerializeDataUsingReflection(s_data);

        return result;
    }













    /// <summary>
    /// Deep copy made by round-tripping through the string form. Only what survives serialization
    /// is copied. The writer always uses JSON, and the reader parses it as JSON.
    /// </summary>
    public UserData Clone()
    {
        string sUserData = UserData.UserDataToString(this);
        UserData result = UserData.StringToUserData(sUserData, JalviRo.DataFormat.Json);

        return result;
    }


    /// <summary>
    /// Walks each UserSaveData property, finds the same-named UserData property, converts each
    /// element or value with MyUtil.ImplicitCast through SaveToObscureTypeMap, and wraps array data
    /// in a new List&lt;T&gt;. Every save element type must be a key in the map.
    /// </summary>
    public static UserData FromSerializeDataUsingReflection(UserSaveData s_data)
    {
        UserData result = new UserData();
        result.InitArrays();
        // InitNullArrays runs on the input before any array's Length is read in the loop.
        s_data.InitNullArrays();

        // ConvertAll with an identity delegate makes a new list, so work here does not change the
        // shared cached property lists.
        List<System.Reflection.PropertyInfo> savePropertyInfos = UserSaveData.GetAllFields().ConvertAll(delegate(System.Reflection.PropertyInfo f){
            return f;
        });
        List<System.Reflection.PropertyInfo> obscuredPropertyInfos = UserData.GetAllFields().ConvertAll(delegate(System.Reflection.PropertyInfo f){
            return f;
        });

        foreach(System.Reflection.PropertyInfo savePropertyInfo in savePropertyInfos)
        {
            // Lookup is by exact name; the match is used with SetValue below.
            System.Reflection.PropertyInfo obscuredPropertyInfo = 
                obscuredPropertyInfos.Find(delegate(System.Reflection.PropertyInfo f_i){return f_i.Name == savePropertyInfo.Name;});

            // On the save side collections are arrays, so is_list here means an array property,
            // which becomes a List<T> on UserData.
            bool is_list = savePropertyInfo.PropertyType.IsArray;

            System.Type s_type = null;

            if(is_list)
            {
                s_type = savePropertyInfo.PropertyType.GetElementType();
            }
            else
            {
                s_type = savePropertyInfo.PropertyType;
            }

            // Map lookup by element type: for an array property the key is its element type, not
            // the array type.
            System.Type o_type = SaveToObscureTypeMap[s_type];

            // A pair converts if MyUtil.CanConvert approves it or if plain assignment works, as
            // for types that are the same on both sides.
            bool op_can_convert = MyUtil.CanConvert(s_type, o_type);
            bool op_is_assign = o_type.IsAssignableFrom(s_type);

            if(op_can_convert || op_is_assign)
            {
                if(is_list)
                {
                    System.Array s_array = (System.Array) savePropertyInfo.GetValue(s_data, null);
                    // The new array has the save array's length, so a 3-element save array gives a
                    // 3-element list.
                    System.Array o_array = System.Array.CreateInstance(o_type, s_array.Length);
                    for(int i = 0; i < s_array.Length; i++)
                    {
                        object s_val = s_array.GetValue(i);
                        object o_val = MyUtil.ImplicitCast(s_type, s_val, o_type);

                        o_array.SetValue(o_val, i);
                    }

                    System.Type genericListTypeType = typeof(List<>);

                    System.Type concreteListType = genericListTypeType.MakeGenericType(new System.Type[]{o_type});
                    // Activator passes the array to the List<T> constructor that takes an
                    // IEnumerable<T>, which copies the converted elements into the new list.
                    object list_instance = System.Activator.CreateInstance(concreteListType, new object[]{o_array});

                    obscuredPropertyInfo.SetValue(result, list_instance, null);
                }
                else
                {
                    // Non-collection properties, such as attributes, are cast as one value and
                    // assigned directly.
                    object s_val = savePropertyInfo.GetValue(s_data, null);
                    object o_val = MyUtil.ImplicitCast(s_type, s_val, o_type);

                    obscuredPropertyInfo.SetValue(result, o_val, null);
                }
            }
            else
            {
                // A type pair that cannot convert is logged and skipped, so the UserData property
                // keeps the empty list or null value from InitArrays.
                Debug.LogError(o_type + " Is Not Assignable From " + s_type);
            }

        }
        
        return result;
    }

    /// <summary>
    /// The reverse of FromSerializeDataUsingReflection: walks UserData properties, converts each
    /// element or value through ObscureToSaveTypeMap, and writes arrays into a new UserSaveData.
    /// Every UserData property must have a same-named save property.
    /// </summary>
    public static UserSaveData ToSerializeDataUsingReflection(UserData u_data)
    {
        UserSaveData result = new UserSaveData();

        List<System.Reflection.PropertyInfo> savePropertyInfos = UserSaveData.GetAllFields().ConvertAll(delegate(System.Reflection.PropertyInfo f){
            return f;
        });
        List<System.Reflection.PropertyInfo> obscuredPropertyInfos = UserData.GetAllFields().ConvertAll(delegate(System.Reflection.PropertyInfo f){
            return f;
        });

        // The loop is driven by UserData properties, so save properties with no counterpart keep
        // their defaults from new UserSaveData.
        foreach(System.Reflection.PropertyInfo obscuredPropertyInfo in obscuredPropertyInfos)
        {
            System.Reflection.PropertyInfo savePropertyInfo = 
                savePropertyInfos.Find(delegate(System.Reflection.PropertyInfo f_i){return f_i.Name == obscuredPropertyInfo.Name;});

            // Both List<T> and array properties are handled; each becomes an array on the save
            // side.
            bool is_list = obscuredPropertyInfo.PropertyType.IsGenericType &&
                obscuredPropertyInfo.PropertyType.GetGenericTypeDefinition() == typeof(List<>);

            bool is_array = obscuredPropertyInfo.PropertyType.IsArray;

            System.Type o_type = null;

            if(is_list)
            {
                o_type = obscuredPropertyInfo.PropertyType.GetGenericArguments()[0];
            }
            else if (is_array)
            {
                o_type = obscuredPropertyInfo.PropertyType.GetElementType();
            }
            else
            {
                o_type = obscuredPropertyInfo.PropertyType;
            }

            // The key is the obscured element type; for List<ObscuredString> that is
            // ObscuredString.
            System.Type s_type = ObscureToSaveTypeMap[o_type];

            bool op_can_convert = MyUtil.CanConvert(o_type, s_type);
            bool op_is_assign = s_type.IsAssignableFrom(o_type);

            if(op_can_convert || op_is_assign)
            {
                if(is_list)
                {
                    System.Collections.IList o_array = (System.Collections.IList) obscuredPropertyInfo.GetValue(u_data, null);

                    // A null list is skipped, leaving the save property at its default rather than
                    // writing an empty array.
                    if(o_array != null)
                    {
                        System.Array s_array = System.Array.CreateInstance(s_type, o_array.Count);
                        for(int i = 0; i < o_array.Count; i++)
                        {
                            object o_val = o_array[i];
                            object s_val = MyUtil.ImplicitCast(o_type, o_val, s_type);
                            
                            s_array.SetValue(s_val, i);
                        }

                        // The save array has the same length and element order as the source list.
                        savePropertyInfo.SetValue(result, s_array, null);
                    }
                }
                else if(is_array)
                {
                    System.Array o_array = (System.Array) obscuredPropertyInfo.GetValue(u_data, null);

                    if(o_array != null)
                    {
                        System.Array s_array = System.Array.CreateInstance(s_type, o_array.Length);
                        for(int i = 0; i < o_array.Length; i++)
                        {
                            object o_val = o_array.GetValue(i);
                            object s_val = MyUtil.ImplicitCast(o_type, o_val, s_type);
                            
                            s_array.SetValue(s_val, i);
                        }
                        
                        savePropertyInfo.SetValue(result, s_array, null);
                    }
                }
                else
                {
                    // Plain object properties are converted as a single value, null included, and
                    // assigned.
                    object o_val = obscuredPropertyInfo.GetValue(u_data, null);
                    object s_val = MyUtil.ImplicitCast(o_type, o_val, s_type);
                    
                    savePropertyInfo.SetValue(result, s_val, null);
                }
            }
            else
            {
                Debug.LogError(s_type + " Is Not Assignable From " + o_type);
            }
        }
        
        return result;
    }


    void TestFunction()
    {
        System.Array int_array = System.Array.CreateInstance(typeof(ObscuredInt), 1);
        int_array = System.Array.CreateInstance(typeof(ObscuredString), 1);
        int_array = System.Array.CreateInstance(typeof(ObscuredFloat), 1);
        int_array = System.Array.CreateInstance(typeof(ObscuredVector2), 1);
        int_array = System.Array.CreateInstance(typeof(ItemSaveDataObscured), 1);
        int_array = System.Array.CreateInstance(typeof(MapLevelDataObscured), 1);
        int_array = System.Array.CreateInstance(typeof(MonsterSaveDataObscured), 1);
        int_array = System.Array.CreateInstance(typeof(BoughtedLocationObscured), 1);
        int_array = System.Array.CreateInstance(typeof(SavePaymentObscured), 1);
        int_array = System.Array.CreateInstance(typeof(PremiumChestSaveData), 1);
        int_array = System.Array.CreateInstance(typeof(SummonSaveDataObscured), 1);
        int_array = System.Array.CreateInstance(typeof(RecipeDataObscured), 1);
        int_array = System.Array.CreateInstance(typeof(RemoteRewardData), 1);
        int_array = System.Array.CreateInstance(typeof(RatingTypeAndDatePair), 1);
        int_array = System.Array.CreateInstance(typeof(BankItemSaveDataObscured), 1);
        int_array = System.Array.CreateInstance(typeof(WakeUpInfo), 1);
        int_array = System.Array.CreateInstance(typeof(QuestSaveDataObscured), 1);
    }

	
	/// <summary>
	/// Returns 0 instead of throwing when the army list is null.
	/// </summary>
	public int GetArmyMonstersCount()
    {
        if(army_monsters_save != null)
        {
            return army_monsters_save.Count;
        }
        else
        {
            return 0;
        }
    }

    public int GetBackpackMonstersCount()
    {
        if(backpack_monsters_save != null)
        {
            return backpack_monsters_save.Count;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Adds up count across all item entries, so three items with counts 2, 0 and 5 give 7; a null
    /// list gives 0.
    /// </summary>
    public int GetAllItemsCount()
    {
        int res = 0;

        if(items_save != null)
        {
            foreach(ItemSaveDataObscured curItem in items_save)
            {
                res += curItem.count;
            }
        }

        return res;
    }

    /// <summary>
    /// Adds each level's total_complete_times, so a level finished three times counts 3.
    /// </summary>
    public int GetAllLevelsCompletedCount()
    {
        int res = 0;

        if(levels_completed != null)
        {
            foreach(MapLevelDataObscured cur_level in levels_completed)
            {
                res += cur_level.total_complete_times;
            }
        }

        return res;
    }

    /// <summary>
    /// Compares each army monster's real_id with attributes.warlordRealId, which starts at -1 in
    /// InitUserAttributes; both army_monsters_save and attributes must be non-null.
    /// </summary>
    public bool HasWarlordInArmy()
    {
        bool result = army_monsters_save.Find(curMon => curMon.real_id == attributes.warlordRealId)!= null;

        return result;
    }

    /// <summary>
    /// True as soon as one bank entry has a positive sum of its three bought counters; an empty
    /// list gives false, and a null list throws.
    /// </summary>
    public bool HasBoughtBankItem()
    {
        bool result = false;

        foreach(BankItemSaveDataObscured b_item in bought_bank_items)
        {
            if( b_item.bought_count + b_item.bought_count_debug + b_item.bought_count_stage > 0)
            {
                result = true;
                break;
            }
        }

        return result;
    }


    /// <summary>
    /// Counts only one-day GEMS bank items; each adds its pack size times the sum of three bought
    /// counters. A 100-gem pack bought 2 + 0 + 1 times adds 300. Entries with no bank data are
    /// skipped.
    /// </summary>
    public int GetBoughtInBankGems()
    {
        int result = 0;

        foreach(BankItemSaveDataObscured b_item in bought_bank_items)
        {
            BankItemData d = BankDataHelper.GetBankItemById(b_item.id);

            if(d != null)
            {
                // Items with other resource types, or with a days value other than 1, add nothing.
                if(d.type == ResourceType.GEMS && d.days == 1)
                {
                    int bought_count_total = d.count * (b_item.bought_count + b_item.bought_count_debug + b_item.bought_count_stage);
                    result += bought_count_total;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// For each bundle with a positive counter sum, adds that sum times GetGemsForBundle; a bundle
    /// bought twice at 50 gems adds 100. Unknown bundle ids are skipped.
    /// </summary>
    public int GetGemsBoughtInBundles()
    {
        int result = 0;

        foreach(BundleSaveDataObscured b_data in boughtBundles)
        {
            int bc = b_data.boughtCount + b_data.bought_count_debug + b_data.bought_count_stage;

            if(bc > 0)
            {
                BundleData b_data_d = BundleDataHelper.GetBundleDataById(b_data.id);
                if(b_data_d != null)
                {
                    result += bc * b_data_d.GetGemsForBundle();
                }
            }

        }

        return result;
    }


    /// <summary>
    /// Sums gem price times bought_count for every summon lot priced in GEMS; lots with no summon
    /// data are logged and skipped.
    /// </summary>
    public int GetSpentInSummonGems()
    {
        int result = 0;

        foreach(SummonSaveDataObscured s_data in summon_items)
        {
            if(s_data.bought_count > 0)
            {
                SummonData s_d = SummonDataHelper.GetSummonDataByID(s_data.lot_id);

                if(s_d == null)
                {
                    Debug.LogError("NO SummonData " + " with id == " + s_data.lot_id + " in xml");
                    continue;
                }

                if(s_d.resource_type == ResourceType.GEMS)
                {
                    // The price is truncated to int, so 49.9 becomes 49, and three buys add 147.
                    int coins_for_buy = (int) s_d.GetPrice();
                    result += coins_for_buy * s_data.bought_count;
                }
            }
        }


        return result;
    }

    /// <summary>
    /// Sums the per-item gemsSpentOnItem counters; items_save must not be null.
    /// </summary>
    public int GetSpentOnItemsGems()
    {
        int result = 0;

        foreach(ItemSaveDataObscured it in items_save)
        {
            result += it.gemsSpentOnItem;
        }

        return result;
    }

    /// <summary>
    /// Works out gems spent on backpack space from the number of slots above the rank's base size,
    /// charging bulk column purchases first and then single columns.
    /// </summary>
    public int GetSpentOnBackpackSlotsGems()
    {
        // Rank comes from attributes.level truncated to int; a maxReserveCount below the base
        // gives a negative count and, by integer division toward zero, a charge of 0 or less.
        int additinonal_slots_count = attributes.maxReserveCount - UserDataStorage.GetBackpackMaxCountByRank((int)attributes.level);

        // With ITEMS_IN_COLUMN of 4 and RESERVE_MANY_COLUMN_NUM of 5, a bulk purchase covers 20
        // slots; 28 extra slots give one bulk purchase with 8 slots left over.
        int columns_spent = Constants.ITEMS_IN_COLUMN * Constants.RESERVE_MANY_COLUMN_NUM;
        int many_spent = additinonal_slots_count / columns_spent;
        int not_spended = additinonal_slots_count - many_spent * columns_spent;

        // Those 8 leftover slots make 2 single columns; a remainder smaller than one column is not
        // charged.
        int one_spent = not_spended / Constants.ITEMS_IN_COLUMN;

        int result = many_spent * Constants.RESERVE_MANY_COLUMN_PRICE + one_spent * Constants.RESERVE_ONE_COLUMN_PRICE;

        return result;
    }

    /// <summary>
    /// True once gems spent on summons, items and backpack space together reach
    /// NEED_SPEND_FOR_GUILD_DONATE; gems merely bought do not count.
    /// </summary>
    public bool EnoughtSpendToGuildDonate()
    {
        bool result = false;

        int summon_gems = GetSpentInSummonGems();
        int items_gems = GetSpentOnItemsGems();
        int backpack_gems = GetSpentOnBackpackSlotsGems();
        int result_gems = items_gems + summon_gems + backpack_gems;

        result = result_gems >= Constants.NEED_SPEND_FOR_GUILD_DONATE;
        return result;
    }
    
    /// <summary>
    /// Flags suspicious values in three steps, each run only if the previous ones did not flag: gem
    /// balance against gems acquired, then gold, then rank. Hack reports from UserDataStorage are
    /// appended to the info afterwards in every case.
    /// </summary>
    public KingMidasInfo IsKingMidas()
    {
        float Plus_Gems = Constants.BaseGemsPlus;
        float Mult_Gems = Constants.BaseGemsMult;
        int Bank_Gems = GetBoughtInBankGems();
        int Bundles_Gems = GetGemsBoughtInBundles();
        // Gems acquired are bank packs plus bundles plus JalviRo.GemsForRewardsRecieveid.
        float sum_Gems = Bank_Gems + Bundles_Gems + JalviRo.GemsForRewardsRecieveid;

        int spent_Gem_for_summon = GetSpentInSummonGems();
        int spent_Gems_for_items = GetSpentOnItemsGems();
        int spent_Gems_for_backpack = GetSpentOnBackpackSlotsGems();
        float sum_spent = spent_Gem_for_summon + spent_Gems_for_items + spent_Gems_for_backpack;

        KingMidasInfo result = new KingMidasInfo();

        // Flagged when current gems plus gems spent exceed Mult times (Plus plus gems acquired);
        // with Mult 1.5, Plus 100 and 200 acquired the limit is 450, so 300 held plus 200 spent is
        // flagged.
        bool isMidas = Mult_Gems * (Plus_Gems + sum_Gems) < attributes.gems + sum_spent;

        // Any gem balance above int.MaxValue is flagged whatever the formula gives.
        if(attributes.gems > int.MaxValue)
        {
            isMidas = true;
        }

        if(isMidas)
        {
            string logResult = string.Format("Mult(PLus + Bank + Bundles + Rewards) < Gems + Summon + Items + Backpack\n{0}({1} + {2} + {3} + {4}) < {5} + {6} + {7} + {8}", Mult_Gems, Plus_Gems, Bank_Gems,  Bundles_Gems, JalviRo.GemsForRewardsRecieveid, attributes.gems, spent_Gem_for_summon, spent_Gems_for_items, spent_Gems_for_backpack);
            result.AddInfoString(logResult + "\n");
        }


        // The gold check applies only when the player has neither completed the gold-cheater level
        // nor bought any COINS bank item with a positive counter.
        if(!isMidas)
        {
            bool gold_cheater_completed = levels_completed.Contains(MapLevelDataObscured.GOLD_CHEATER_LEVEL);
            bool is_gold_bought =  false;

            foreach(BankItemSaveDataObscured b in bought_bank_items)
            {
                BankItemData bItemD = BankDataHelper.GetBankItemById(b.id);

                if(bItemD != null)
                {
                    if(bItemD.type == ResourceType.COINS)
                    {
                        if(b.bought_count > 0 || b.bought_count_debug > 0 || b.bought_count_stage > 0)
                        {
                            is_gold_bought = true;
                            break;
                        }
                    }
                }
            }

            // With that level unfinished and no gold bought, holding more gold than
            // GOLD_CHEATER_COUNT flags the player.
            if(!gold_cheater_completed && ! is_gold_bought)
            {
                isMidas = attributes.gold > Constants.GOLD_CHEATER_COUNT;

                if(isMidas)
                {
                    string logResult = string.Format("{0} not completed, Gold = {1} > {2}", MapLevelDataObscured.GOLD_CHEATER_LEVEL.ToShortString(), attributes.gold, Constants.GOLD_CHEATER_COUNT);
                    result.AddInfoString(logResult + "\n");
                }
            }
        }

        // The rank check runs only when nothing was flagged above and the rank-cheater level is
        // not among levels_completed, which Contains matches by MapLevelDataObscured equality.
        if(!isMidas)
        {
            bool rank_cheater_completed = levels_completed.Contains(MapLevelDataObscured.RANK_CHEATER_LEVEL);

            if(!rank_cheater_completed)
            {
                isMidas = attributes.level > Constants.RANK_CHEATER_COUNT;

                if(isMidas)
                {
                    string logResult = string.Format("{0} not completed, rank = {1} > {2}", MapLevelDataObscured.RANK_CHEATER_LEVEL.ToShortString(), attributes.level, Constants.RANK_CHEATER_COUNT);
                    result.AddInfoString(logResult + "\n");
                }
            }
        }

        // These three reports depend only on UserDataStorage state, not on the local isMidas
        // result, so their text can be appended even when the checks above flagged nothing.
        if(UserDataStorage.memoryHackInfo.isMidas)
        {
            result.AddInfoString("memoryHackInfo: " + UserDataStorage.memoryHackInfo.infoString+ "\n");
        }

        if(UserDataStorage.speedHackInfo.isMidas)
        {
            result.AddInfoString("speedHackInfo: " + UserDataStorage.speedHackInfo.infoString+ "\n");
        }

        if(UserDataStorage.monstersHackInfo.isMidas)
        {
            result.AddInfoString("monstersHackInfo: " + UserDataStorage.monstersHackInfo.infoString+ "\n");
        }

        return result;
    }

    /// <summary>
    /// Sums every payment amount as a float and rounds up, so payments of 4.99 and 0.99 give 5.98
    /// and return 6; no payments return 0.
    /// </summary>
    public int GetDollarsSpent()
    {
        float gold_spent = 0f;
        
        foreach(SavePaymentObscured sp in payments)
        {
            gold_spent += sp.ammount;
        }
        
        // Math.Ceiling rounds any fractional total up to the next whole number before the int
        // cast.
        int gold_result = (int) Math.Ceiling(gold_spent);

        return gold_result;
    }

    /// <summary>
    /// One-line summary built from the four count helpers, so it shows 0 for null army or backpack
    /// lists instead of throwing.
    /// </summary>
    public string GetInfoString()
    {
        string result = "army: " + GetArmyMonstersCount() + 
            ", backpack: " + GetBackpackMonstersCount() +
                ", items: " + GetAllItemsCount() +
                ", levels: " + GetAllLevelsCompletedCount();

        return result;
    }
}
