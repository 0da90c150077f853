/*
 * Captures the state of a level that is being played: the camp, several army monster lists,
 * summoned and captured monsters, used items, chests, recipes, sets, contracts and friend details.
 * It stores this state as XML in EncryptedPlayerPrefs under a key built per account. The
 * constructor and the Set* methods turn runtime objects such as MonsterData, ItemData and
 * ChestData into save structures and copy lists into arrays. The Get* methods rebuild lists or
 * runtime objects from those arrays. SaveToPlayerPrefs, LoadFromPlayerPrefs and
 * RemoveFromPlayerPrefs all build their key with GetCampPrefsKey, so they address the same entry
 * for the current account.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Xml.Serialization;
using XmlUtil;

/// <summary>
/// Public fields are what XmlSerializer writes. Array fields marked XmlElement become repeated
/// child elements with no wrapping element, and XmlAttribute fields become attributes of the root
/// element.
/// </summary>
public class UserLevelProgressData
{
	/// <summary>
	/// Prefix of the prefs key. GetCampPrefsKey appends the account id, so different accounts on
	/// one device keep separate progress.
	/// </summary>
	private const string PROGRESS_DATA_KEY = "PROGRESS_DATA_KEY";
	
	[XmlElement]
	public CampData camp;

	[XmlElement]
	public MonsterExtendedSaveData[] ArmyMonsters;

    [XmlElement]
	public MonsterExtendedSaveData[] ArmyMonstersInBeginLevel;

    [XmlElement]
    public MonsterExtendedSaveData[] ArmyMonstersShallowCopy;

    [XmlElement]
	public MonsterExtendedSaveData[] SummonedOnLevelMonsters;

	[XmlElement]
	public ItemSaveData[] UsedOnLevelItems;

	[XmlElement]
	public GameResource[] SpentResources;
	
	[XmlElement]
	public LevelReward[] AppliedRewards;
	
	[XmlAttribute]
	public float PallPointsCount;
	
	[XmlAttribute]
	public int FriendWarlord_Real_Id;
	
	[XmlAttribute]
	public string friendAccountId;
	
	[XmlAttribute]
	public string friendId;

    [XmlAttribute]
    public bool AutocompleteMode;

    [XmlElement]
    public MonsterCapturedSaveData[] CapturedMonsters;

    [XmlElement]
    public LevelReward[] CollectedLevelRewards;

    [XmlElement]
    public SerializeChestsDataHelper.ChestsSaveData chestsFound;

    [XmlElement]
    public int[] RecipesFound;

    [XmlElement]
    public int[] SetsFound;

    [XmlElement]
    public ContractSave ContractsOnLevel;

    [XmlElement]
    public DateTime StartPlay;

    /// <summary>
    /// XmlSerializer needs this constructor to create the object before filling it from XML. It
    /// leaves every field at its default.
    /// </summary>
    public UserLevelProgressData() { }

    /// <summary>
    /// Converts each runtime list into its save form through the matching Set* method. Every list
    /// argument must be non-null, because the Set* calls and the chest merge read them directly and
    /// a null list throws. The contracts argument is stored as given and may be null.
    /// </summary>
    public UserLevelProgressData(CampData _camp, List<MonsterData> army_monsters, List<MonsterData> army_in_begin,
        List<MonsterData> army_shallow_copy, List<MonsterData> summoned_on_level, List<CaptureInfoWindow.CaptureMonsterData> captured,
        List<LevelReward> collected_rewards, List<ItemData> used_items, List<ChestData> chests, List<PremiumChestData> premium_chests,
        List<int> recipes, ContractSave contracts, int friend_warlord_real_id, float PallPointsCount,
        List<int> setsFound, string friendId, string friendAccountId, bool isAutocompleteMode, DateTime startPlay)
    {
        // An empty or null army aborts construction after logging, and nothing is assigned. The
        // army getters then log errors and return null.
        if (army_monsters == null || army_monsters.Count == 0)
        {
            Debug.LogError("Army cant be empty!!!");
            return;
        }

        camp = _camp;
        SetArmyMonsters(army_monsters);
        SetArmyMonstersInBeginLevel(army_in_begin);
        SetArmyMonstersShallowCopy(army_shallow_copy);
        SetSummonedOnLevelMonsters(summoned_on_level);

        FriendWarlord_Real_Id = friend_warlord_real_id;

        SpentResources = new GameResource[] { }; //не использовать ресурсы во время уровня, накаким экране с апгрейдами и тп.
        AppliedRewards = new LevelReward[] { }; //не применять сбор результатов уровня
		
        SetUsedOnLevelItems(used_items);
        SetCapturedMonsters(captured);
        SetCollectedRewards(collected_rewards);

        // Regular chests and then premium chests are combined into one list so that a single
        // SerializeChestsDataHelper pass stores them all; for example, 3 chests and 1 premium
        // chest give a 4-element list. GetChestsFound and GetPremiumChestsFound later read them
        // back from the chests, luckyChests and premiumChests arrays.
        List<ChestData> chest_datas = new List<ChestData>(chests);
        foreach (PremiumChestData chest in premium_chests)
        {
            chest_datas.Add(chest);
        }
        SetChestsFound(chest_datas);

        SetRecipesFound(recipes);
        SetSetsFound(setsFound);
		
		SetContractsOnLevel(contracts);
		
        // The this. prefix is required here because the parameter PallPointsCount has the same
        // name as the field and hides it.
        this.PallPointsCount = PallPointsCount;

        this.friendId = friendId;
        this.friendAccountId = friendAccountId;
        this.AutocompleteMode = isAutocompleteMode;

        this.StartPlay = startPlay;
    }

	/// <summary>
	/// Each MonsterData becomes a MonsterExtendedSaveData through MonsterData.GetExtendedSaveData,
	/// keeping list order. A null list throws, and an empty one stores an empty array. The next
	/// three setters follow the same pattern for their own arrays.
	/// </summary>
	public void SetArmyMonsters(List<MonsterData> monsters)
	{
		List<MonsterExtendedSaveData> monsters_saves = monsters.ConvertAll<MonsterExtendedSaveData>( m => MonsterData.GetExtendedSaveData(m));
		ArmyMonsters = monsters_saves.ToArray();
	}

    public void SetArmyMonstersInBeginLevel(List<MonsterData> monsters)
	{
        List<MonsterExtendedSaveData> monsters_saves =
            monsters.ConvertAll<MonsterExtendedSaveData>(m => MonsterData.GetExtendedSaveData(m));
		ArmyMonstersInBeginLevel = monsters_saves.ToArray();
	}

    public void SetArmyMonstersShallowCopy(List<MonsterData> monsters)
    {
        List<MonsterExtendedSaveData> monsters_saves =
            monsters.ConvertAll<MonsterExtendedSaveData>(m => MonsterData.GetExtendedSaveData(m));
        ArmyMonstersShallowCopy = monsters_saves.ToArray();
    }
	
	public void SetSummonedOnLevelMonsters(List<MonsterData> monsters)
	{
		List<MonsterExtendedSaveData> monsters_saves =
            monsters.ConvertAll<MonsterExtendedSaveData>(m => MonsterData.GetExtendedSaveData(m));
		SummonedOnLevelMonsters = monsters_saves.ToArray();
	}

    /// <summary>
    /// Each capture entry is turned into a MonsterCapturedSaveData through
    /// CaptureMonsterData.GetCapturedSaveData. GetCapturedMonsters reverses this with
    /// ApplySaveData.
    /// </summary>
    public void SetCapturedMonsters(List<CaptureInfoWindow.CaptureMonsterData> monsters)
    {
        List<MonsterCapturedSaveData> monsters_saves =
            monsters.ConvertAll<MonsterCapturedSaveData>(m => CaptureInfoWindow.CaptureMonsterData.GetCapturedSaveData(m));
        CapturedMonsters = monsters_saves.ToArray();
    }

    /// <summary>
    /// ConvertAll with an identity lambda only builds a new list of the same elements, which
    /// ToArray then copies into a fresh array. Later changes to the caller's list therefore do not
    /// alter CollectedLevelRewards.
    /// </summary>
    public void SetCollectedRewards(List<LevelReward> rewards)
    {
        List<LevelReward> items_saves = rewards.ConvertAll(item => item);
        CollectedLevelRewards = items_saves.ToArray();
    }
	
	public void SetUsedOnLevelItems(List<ItemData> used_items)
	{
        // Stores each item's SaveData as an ItemSaveData. GetUsedOnLevelItems reverses this
        // through ToItemSaveDataObscured and ItemData.ApplySaveData.
        List<ItemSaveData> items_saves = used_items.ConvertAll<ItemSaveData>(it => it.SaveData.ToItemSaveData());
		UsedOnLevelItems = items_saves.ToArray();
	}

    public void SetChestsFound(List<ChestData> chests)
    {
        // The list is converted twice, first to the helper's chests form and then to
        // ChestsSaveData. The result replaces any previous chestsFound.
        chestsFound = SerializeChestsDataHelper.ConvertToChestsSaveData(SerializeChestsDataHelper.ConvertToChestsData(chests));
    }

    public void SetRecipesFound(List<int> recipes)
    {
        // The stored array does not depend on the caller's list, so later additions to recipes do
        // not show up in RecipesFound.
        List<int> recipes_copy = MyUtil.CopyList(recipes);
        RecipesFound = recipes_copy.ToArray();
    }

    public void SetSetsFound(List<int> sets)
    {
        List<int> sets_copy = MyUtil.CopyList(sets);
        SetsFound = sets_copy.ToArray();
    }
	
	/// <summary>
	/// Stores the reference as given, with no conversion. A null value is accepted and is what
	/// GetContractsOnLevel then returns.
	/// </summary>
	public void SetContractsOnLevel(ContractSave contracts) {
		ContractsOnLevel = contracts; 
	}

	/// <summary>
	/// Builds MonsterData objects from the stored array on every call through
	/// MonsterData.ApplyExtendedSaveData. Unlike the summoned, captured and item getters, a missing
	/// array counts as an error here: it logs and returns null instead of an empty list, so callers
	/// must check for null.
	/// </summary>
	public List<MonsterData> GetArmyMonsters()
	{
		if (ArmyMonsters == null) {
			Debug.LogError("Saved on camp ArmyMonsters is null!!");
			return null;
		}
		
		List<MonsterExtendedSaveData> monsters_saves = new List<MonsterExtendedSaveData>(ArmyMonsters);
		List<MonsterData> monsters = monsters_saves.ConvertAll<MonsterData>(saved_mon => MonsterData.ApplyExtendedSaveData(saved_mon));
		
		return monsters;
	}
	
	/// <summary>
	/// Same contract as GetArmyMonsters: returns null with an error log when the array was never
	/// set.
	/// </summary>
	public List<MonsterData> GetArmyMonstersInBeginLevel()
	{
		if (ArmyMonstersInBeginLevel == null) {
			Debug.LogError("Saved on camp ArmyMonstersInBeginLevel is null!!");
			return null;
		}
		
		List<MonsterExtendedSaveData> monsters_saves = new List<MonsterExtendedSaveData>(ArmyMonstersInBeginLevel);
		List<MonsterData> monsters = monsters_saves.ConvertAll<MonsterData>(saved_mon => MonsterData.ApplyExtendedSaveData(saved_mon));
		
		return monsters;
	}

    /// <summary>
    /// Same contract as the two getters above, applied to ArmyMonstersShallowCopy.
    /// </summary>
    public List<MonsterData> GetArmyMonstersShallowCopy()
    {
        if (ArmyMonstersShallowCopy == null)
        {
            Debug.LogError("Saved on camp ArmyMonstersShallowCopy is null!!");
            return null;
        }

        List<MonsterExtendedSaveData> monsters_saves = new List<MonsterExtendedSaveData>(ArmyMonstersShallowCopy);
        List<MonsterData> monsters = monsters_saves.ConvertAll<MonsterData>(saved_mon => MonsterData.ApplyExtendedSaveData(saved_mon));

        return monsters;
    }

	/// <summary>
	/// A missing array is normal here and yields an empty list. Each rebuilt monster is logged with
	/// its image, real_id and ArmyPlace.
	/// </summary>
	public List<MonsterData> GetSummonedOnLevelMonsters()
	{
		List<MonsterExtendedSaveData> monsters_saves = new List<MonsterExtendedSaveData>();
		if (SummonedOnLevelMonsters != null) {
			monsters_saves = new List<MonsterExtendedSaveData>(SummonedOnLevelMonsters);
		}
		
		List<MonsterData> monsters = monsters_saves.ConvertAll<MonsterData>(saved_mon => MonsterData.ApplyExtendedSaveData(saved_mon));
        foreach (MonsterData m in monsters)
        {
            Debug.Log("Summoned on level: " + m.image + " " + m.real_id + " " + m.ArmyPlace);
        }
		return monsters;
	}

    /// <summary>
    /// Rebuilds the whole summoned list on each call and returns the first monster whose ArmyPlace
    /// equals army_place, or null if none matches. Unity's Vector2 == compares approximately, so
    /// tiny float differences still count as a match.
    /// </summary>
    public MonsterData GetSummonedMonsterByPlace(Vector2 army_place)
    {
        List<MonsterData> monsters = GetSummonedOnLevelMonsters();
        MonsterData mon =  monsters.Find(m => m.ArmyPlace == army_place);
        string msg = "GetSummonedMonsterByPlace " + army_place + ", curSummoned: ";
        if (mon != null)
            msg += " " + mon.image;
        else
            msg += " is null"; 
        Debug.LogWarning(msg);
        return mon;
    }

    /// <summary>
    /// A missing CapturedMonsters array gives an empty list, not null.
    /// </summary>
    public List<CaptureInfoWindow.CaptureMonsterData> GetCapturedMonsters()
    {
        List<MonsterCapturedSaveData> monsters_saves = new List<MonsterCapturedSaveData>();
        if (CapturedMonsters != null)
        {
            monsters_saves = new List<MonsterCapturedSaveData>(CapturedMonsters);
        }

        List<CaptureInfoWindow.CaptureMonsterData> monsters =
            monsters_saves.ConvertAll<CaptureInfoWindow.CaptureMonsterData>(
                saved_capt => CaptureInfoWindow.CaptureMonsterData.ApplySaveData(saved_capt));
        return monsters;
    }

    /// <summary>
    /// Returns a new list on each call. An absent array yields an empty list rather than null.
    /// GetAppliedRewards and GetSpentResources below work the same way.
    /// </summary>
    public List<LevelReward> GetCollectedRewards()
	{
		List<LevelReward> saves = new List<LevelReward>();
		if (CollectedLevelRewards != null) {
			saves = new List<LevelReward>(CollectedLevelRewards);
		}
		
		List<LevelReward> items = saves.ConvertAll(item => item);
		return items;
	}
	
	public List<LevelReward> GetAppliedRewards()
	{
		List<LevelReward> saves = new List<LevelReward>();
		if (AppliedRewards != null) {
			saves = new List<LevelReward>(AppliedRewards);
		}
		
		List<LevelReward> items = saves.ConvertAll(item => item);		
		return items;
	}
	
	/// <summary>
	/// For an object built by the constructor this list is empty. The constructor sets
	/// SpentResources to an empty array, and no method in this class adds to it.
	/// </summary>
	public List<GameResource> GetSpentResources()
	{		
		List<GameResource> saves = new List<GameResource>();
		if (SpentResources != null) {
			saves = new List<GameResource>(SpentResources);
		}		
		
		List<GameResource> items = saves.ConvertAll(item => item);
		return items;		
	}

    /// <summary>
    /// Stored ItemSaveData entries are converted to ItemSaveDataObscured before
    /// ItemData.ApplySaveData, because that is the type the method takes here. A missing array
    /// yields an empty list.
    /// </summary>
    public List<ItemData> GetUsedOnLevelItems()
    {
        List<ItemSaveDataObscured> saves = new List<ItemSaveDataObscured>();
        if (UsedOnLevelItems != null)
        {
            List<ItemSaveData> simple_saves = new List<ItemSaveData>(UsedOnLevelItems);
            saves = simple_saves.ConvertAll<ItemSaveDataObscured>(i => i.ToItemSaveDataObscured());
        }

        List<ItemData> items = saves.ConvertAll<ItemData>(item => ItemData.ApplySaveData(item));
        return items;
    }

    /// <summary>
    /// Rebuilds ordinary chests first and then lucky chests as LuckyChestData, appended in that
    /// order. Premium chests are left out. Returns an empty list when chestsFound is null, but
    /// expects chests and luckyChests to be non-null whenever chestsFound is set.
    /// </summary>
    public List<ChestData> GetChestsFound()
	{
		List<ChestData> items = new List<ChestData>();
        if (chestsFound != null)
        {
            for (int i = 0; i < chestsFound.chests.Length; i++)
            {
                ChestData chest = new ChestData();
                chest.ApplySaveData(chestsFound.chests[i]);
                items.Add(chest);
            }

            for (int i = 0; i < chestsFound.luckyChests.Length; i++)
            {
                LuckyChestData chest = new LuckyChestData();
                chest.ApplySaveData(chestsFound.luckyChests[i]);
                items.Add(chest);
            }

            return items;
        }
        return items;
	}

    /// <summary>
    /// Counterpart to GetChestsFound for the premiumChests array. Together the two getters cover
    /// all three arrays of chestsFound.
    /// </summary>
    public List<PremiumChestData> GetPremiumChestsFound()
    {
        List<PremiumChestData> items = new List<PremiumChestData>();
        if (chestsFound != null)
        {
            for (int i = 0; i < chestsFound.premiumChests.Length; i++)
            {
                PremiumChestData chest = new PremiumChestData();
                chest.ApplySaveData(chestsFound.premiumChests[i]);
                items.Add(chest);
            }

            return items;
        }
        return items;
    }

    /// <summary>
    /// Returns a new list, empty when nothing was stored, so callers may change it without touching
    /// RecipesFound.
    /// </summary>
    public List<int> GetRecipesFound()
    {
        List<int> items = new List<int>();
        if (RecipesFound != null)
        {
            items = new List<int>(RecipesFound);
        }

        return items;
    }

    public List<int> GetSetsFound()
    {
        List<int> items = new List<int>();
        if (SetsFound != null)
        {
            items = new List<int>(SetsFound);
        }

        return items;
    }
	
	public ContractSave GetContractsOnLevel() {
		return ContractsOnLevel;
	}

	/// <summary>
	/// Serializes every public field of the object to XML and stores it under the current account's
	/// key. Unlike in LoadFromPlayerPrefs, serialization exceptions are not caught here.
	/// </summary>
	public static void SaveToPlayerPrefs(UserLevelProgressData progress_data)
	{
        string xml = XmlUtil.XmlUtility.Obj2XmlStr(progress_data);
        string key = GetCampPrefsKey();
        EncryptedPlayerPrefs.SetString(key, xml);
	}

	/// <summary>
	/// Returns null both when the key is absent and when reading or deserializing throws. The
	/// exception is swallowed after an error log, so callers cannot tell the two cases apart and
	/// must treat null as no saved progress.
	/// </summary>
	public static UserLevelProgressData LoadFromPlayerPrefs()
    {
        UserLevelProgressData camp = null;
        try
        {
            string key = GetCampPrefsKey();

            if (EncryptedPlayerPrefs.HasKey(key))
            {
                string xml = EncryptedPlayerPrefs.GetString(key);
                camp = XmlUtil.XmlUtility.XmlStr2Obj<UserLevelProgressData>(xml);
            }
        }
        catch 
        {
            Debug.LogError("UserLevelProgressData. Can not Load From PlayerPref");
        }
        return camp;
    }   

	/// <summary>
	/// Deletes the entry addressed by the same key used for saving and loading.
	/// </summary>
	public static void RemoveFromPlayerPrefs()
	{
		string  key = GetCampPrefsKey();
		EncryptedPlayerPrefs.DeleteKey(key);
	}

    /// <summary>
    /// The key is the constant followed directly by JalviRo.GetAccountId(), with no separator; for
    /// an account id of 42 the key is PROGRESS_DATA_KEY42. Saving and loading must happen under the
    /// same account, or the data will not be found.
    /// </summary>
    private static string GetCampPrefsKey()
    {
        string key = PROGRESS_DATA_KEY + JalviRo.GetAccountId();

        return key;
    }


}
