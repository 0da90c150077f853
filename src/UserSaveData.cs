/*
 * Holds the player's persistent save as public properties: attribute, achievement and castle
 * objects plus many arrays of ids, items, monsters, purchases and rewards, serialized as XML.
 * GetAllFields lists those properties once through reflection and caches them in a static list.
 * InitNullArrays walks that list and replaces each null array property with an empty array of the
 * right element type, so code reading the arrays after it runs need not check them for null.
 * WakeUpInfo pairs a friend's account id with a date and can copy itself with Clone.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;
using UnityEngine;
using XmlUtil;

[Serializable]
public class UserSaveData
{
    /// <summary>
    /// Shared by all instances. GetAllFields fills it lazily and rebuilds it whenever it is null or
    /// empty.
    /// </summary>
    private static List<PropertyInfo> _All_Fields;
    
    /// <summary>
    /// Despite the name, this returns PropertyInfo objects for the public properties of
    /// UserSaveData, which hold every save value here; the private static cache is a field and is
    /// not included. Callers receive the cached list itself, so adding or removing entries changes
    /// it for all later callers.
    /// </summary>
    public static List<PropertyInfo> GetAllFields()
    {         
        if (_All_Fields == null || _All_Fields.Count == 0)
        {
            var t = typeof (UserSaveData);
            _All_Fields = new List<PropertyInfo>(t.GetProperties());
        }
        return _All_Fields;
    }

    /// <summary>
    /// XmlSerializer needs this parameterless constructor. It leaves every property null, and
    /// InitNullArrays can then fill in the arrays.
    /// </summary>
    public UserSaveData()
    {}

    public UserDataAttributes attributes { get; set; }
    public UserAchievements achievements { get; set; }
    public GuildCastleResearchSaveData guild_castle { get; set; }

    /// <summary>
    /// Arrays marked XmlElement are written as repeated child elements with no wrapping element.
    /// </summary>
    [XmlElement]
    public ItemSaveData[] items_save { get; set; }

    [XmlElement]
    public string[] chest_taken { get; set; }

    [XmlElement]
    public int[] finished_tutorials { get; set; }

    [XmlElement]
    public int[] last_trial_generated { get; set; }

    [XmlElement]
    public int[] completedMapDialogsIds { get; set; }

    [XmlElement]
    public ArmyPresetData[] army_presets { get; set; }

    [XmlElement]
    public int[] owned_sets { get; set; }

    [XmlElement]
    public int[] known_sets { get; set; }

    [XmlElement]
    public int[] seen_actions { get; set; }

    [XmlElement]
    public int[] seen_guild_wars { get; set; }

    [XmlElement]
    public GuildWarClientData[] guild_war_victories { get; set; }

    [XmlElement]
    //префаб id и поле id в префабе
    public int[] seen_window_actions { get; set; }
    
    [XmlElement]
    public int[] bought_skins { get; set; }
    
    [XmlElement]
    public int[] active_skins { get; set; }

    [XmlElement]
    public int[] bought_warlords { get; set; }
    
    [XmlElement]
    public Vector2[] available_army_tiles { get; set; }
    
    [XmlElement]
    public Vector2[] warlord_army_places { get; set; }

    [XmlElement]
    public int[] known_backpacked_monsters { get; set; }

    [XmlElement]
    public string[] visited_tournaments { get; set; }
    
    [XmlElement]
    public string[] friends_ids { get; set; }

    [XmlElement]
    public string[] collectedCodes { get; set; }

    [XmlElement]
    public string[] tickets_taken_by_billing_id { get; set; }

    [XmlElement]
    public string[] last_generated_opponent_ids { get; set; }

    [XmlElement]
    public MapLevelData[] levels_completed { get; set; }

    [XmlElement]
    public int[] guild_castle_shop_today_items { get; set; }

    [XmlElement]
    public GuildBoostSaveData[] guild_boosts { get; set; }

    [XmlElement]
    public MonsterSaveData[] backpack_monsters_save { get; set; }

    [XmlElement]
    public MonsterSaveData[] army_monsters_save { get; set; }

    [XmlElement]
    public SavePayment[] payments { get; set; }

    [XmlElement]
    public BoughtedLocation[] bought_locations { get; set; }

    [XmlElement]
    public QuestSaveData[] quests_save { get; set; }

    [XmlElement]
    public SummonSaveData[] summon_items { get; set; }

    [XmlElement]
    public BankItemSaveData[] bought_bank_items { get; set; }

    [XmlElement]
    public BundleSaveData[] boughtBundles { get; set; }

    [XmlElement]
    public RecipeData[] known_monsters { get; set; }

    [XmlElement]
    public RemoteRewardData[] rating_rewards { get; set; }

    [XmlElement]
    public RemoteRewardData[] vip_rewards { get; set; }

    [XmlElement]
    public WakeUpInfo[] friends_wake_up { get; set; }

    [XmlElement]
    public PremiumChestSaveData[] backpack_premium_chests { get; set; }

    [XmlElement]
    public BoosterBonusSaveData boosterBonuses { get; set; }

    [XmlElement]
    public BoosterBonusSaveData currentCastleBonuses { get; set; }

    [XmlElement]
    public CastleProgress[] castle_progress { get; set; }

    [XmlElement]
    /*
     * array with arena id and monster real id
     * arena_id + "," + monsterReal_id in reverse order
     */
    public long[] seenBossRaids { get; set; }

    [XmlElement]
    public long[] completedBossRaids { get; set; }

    /// <summary>
    /// Only properties whose type is an array are touched. Null object properties such as
    /// attributes, achievements, guild_castle, boosterBonuses and currentCastleBonuses stay null,
    /// and non-null arrays are kept as they are, including ones that already hold items.
    /// </summary>
    public void InitNullArrays() 
    {
        var t = typeof(UserSaveData);
        var fields = UserSaveData.GetAllFields();

        for (int i = 0; i < fields.Count; i++)
        {
            PropertyInfo info = fields[i];
            object field_value = info.GetValue(this, null);
            if (field_value == null)
            {
                if (info.PropertyType.IsArray)
                {
                    // The element type comes from the property's own type. For example, a null
                    // items_save becomes a zero-length ItemSaveData[] and a null
                    // available_army_tiles becomes a zero-length Vector2[].
                    Type elementType = info.PropertyType.GetElementType();
                    Array newArray = Array.CreateInstance(elementType, 0);
                    info.SetValue(this, newArray, null);
                }
            }
        }
    }
}

/// <summary>
/// A friend account id paired with a date. UserSaveData keeps these in friends_wake_up.
/// </summary>
[Serializable]
public class WakeUpInfo
{
    /// <summary>
    /// XmlSerializer needs this constructor to create instances while reading.
    /// </summary>
    public WakeUpInfo()
    {
    }

    public WakeUpInfo(string _friend_account_id, DateTime _wake_up_date)
    {
        this.friend_account_id = _friend_account_id;
        this.wake_up_date = _wake_up_date;
    }

    /// <summary>
    /// Both values are written as XML attributes of each WakeUpInfo element.
    /// </summary>
    [XmlAttribute]
    public string friend_account_id { get; set; }
    
    [XmlAttribute]
    public DateTime wake_up_date { get; set; }

    /// <summary>
    /// Returns a new instance with the same two values. String and DateTime are immutable, so the
    /// copy shares nothing mutable with the original.
    /// </summary>
    public WakeUpInfo Clone()
    {
        return new WakeUpInfo()
        {
            friend_account_id = friend_account_id, 
            wake_up_date = wake_up_date
        };
    }
}
