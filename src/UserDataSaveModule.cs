/*
 * Keeps a player's in-level progress and purchases so they can be restored or committed. A
 * progress snapshot ("camp") is built from the current level state, cached in camp_data, and
 * persisted to PlayerPrefs, or held back until CheckForDelayedCamp when the level began under a
 * curse. Item and bank purchases made during a level are recorded as revertable changes. They are
 * replayed either onto the live data after it is reloaded from its backup, or onto the backed-up
 * NUserData, which then becomes the instance and is saved. LoadLoot reads a stored camp back into
 * the army, rewards, items, captures and collection windows.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class UserDataSaveModule {

	/// <summary>
	/// Running count per item_name_id; revertableItemsPrise uses the same keys and holds the summed
	/// gem price, so the two must always be updated together.
	/// </summary>
	private static Dictionary<string, int> revertableItems = new Dictionary<string, int>();
	private static Dictionary<string, int> revertableItemsPrise = new Dictionary<string, int>();

    /// <summary>
    /// Pairs a purchased bank item with its purchase id for later replay.
    /// </summary>
    private class BankItemCache
    {
        public BankItemData itemData;
        public string purchaseId;
    }

    private static List<BankItemCache> revertableBank = new List<BankItemCache>();
    
    /// <summary>
    /// Non-FILL items used during the level, merged by item_id, saved into the camp snapshot.
    /// </summary>
    private static List<ItemData> spentItems = new List<ItemData>();

    /// <summary>
    /// Lazily loaded from PlayerPrefs by getCamp, hasCamp and ApplyCamp; null means not loaded yet
    /// or no camp stored.
    /// </summary>
    private static UserLevelProgressData camp_data;

    private static NUserData dataobj {
        get {
            return NUserData.GetInstance();
        }
    }

    public static System.DateTime getDateOfStartPlay {
        get {
            // Falls back to the current time when no camp exists, so a fresh level starts its
            // clock now.
            DateTime start = DateTime.Now;
            if (hasCamp) {
                start = camp_data.StartPlay;
            }
            return start;
        }
    }

    public static void BackupUserData()
    {
		dataobj.SaveToBackupData();
    }

    public static void SaveBackuppedUserData()
    {
        // Energy and the last restoration time are captured before the backup load overwrites
        // them, then put back, so energy is never rolled back.
        float current_energy = UserDataStorage.Energy;
		System.DateTime last_restoration = dataobj.lastTimeEnergyRestored;
		dataobj.LoadFromBackupData();
        // Purchases made since the backup are replayed onto the restored data, then cleared so a
        // later call cannot apply them twice.
        ApplyRevertableChanges();
        ForgetRevertableChanges();
        UserDataStorage.Energy = current_energy;
		dataobj.lastTimeEnergyRestored = last_restoration;
		// A lost level is recorded before the save, so the flag and the stats diff (applied with
		// both flags false) are kept.
		if(UserDataStorage.LostThisLevel)
		{
			dataobj.lost_last_level = true;
			UserDataStorage.AddEnemiesStatsDiff(-Constants.EASY_ENEMY_STATS_MINUS, false, false);
		}
        UserDataStorage.SaveCurrentUserData(null, false, false);
    }

	public static void SaveWithRevertableChangesAndCommit()
	{
		float current_energy = UserDataStorage.Energy;
		System.DateTime last_restoration = dataobj.lastTimeEnergyRestored;
		// Works on the backed-up copy rather than the live data, replaying only the revertable
		// purchases onto it and keeping the current energy.
		NUserData backed_up_nuser_data = NUserData.GetBackedUpNUserData();

		if(backed_up_nuser_data != null)
		{
			ApplyRevertableChangesForOtherNUserData(backed_up_nuser_data);
			backed_up_nuser_data.energy = current_energy;
			backed_up_nuser_data.lastTimeEnergyRestored = last_restoration;
			// Hands the backed-up army and backpack saves to JalviRo.SetMonstersForCheck before
			// that copy replaces the instance.
			JalviRo.SetMonstersForCheck(backed_up_nuser_data.army_monsters_save, backed_up_nuser_data.backpack_monsters_save);
			NUserData._instance = backed_up_nuser_data;
			UserDataStorage.SaveCurrentUserData(null, true, false);
		}
		else
			Debug.LogWarning("SaveWithRevertableChangesAndCommit. backed_up_nuser_data == null");
	}

    public static void SaveCamp(CampData camp)
    {
        // Army monsters summoned on the level are left out here because they are stored separately
        // through SummonedOnLevelMonsters.
        UserLevelProgressData up = new UserLevelProgressData(camp, dataobj.army_monsters.FindAll(m => !m.summoned_on_level),
            UserDataStorage.ArmyInBeginLevel, UserDataStorage.ArmyShallowCopy, UserDataStorage.SummonedOnLevelMonsters,
            CaptureInfoWindow.capturedMonsters, UserDataStorage.CollectedOnLevelRewards, spentItems, CollectInfoWindow.chests,
            CollectInfoWindow.premiumChests, CollectInfoWindow.recipes, ContractHandler.GetContractsSave(), UserDataStorage.friend_warlord_id,
            FieldController.instance.pall_points_count, CollectInfoWindow.sets.ConvertAll(x => x.id), FieldController.instance.friendId,
            FieldController.instance.friendAccountId, FieldController.StartedAutoCompleteLevel, getDateOfStartPlay);
        // At a curse start level the snapshot is only held in delayedLevelProgress; nothing is
        // written until CheckForDelayedCamp runs.
        if (FieldScreenController.isCurseStartLevel()) {
            delayedLevelProgress = up;
        } else {
            UserLevelProgressData.SaveToPlayerPrefs(up);
            camp_data = up;
        }
    }

    /// <summary>
    /// Pending snapshot from a curse start level; cleared by CheckForDelayedCamp and both Forget
    /// methods.
    /// </summary>
    static UserLevelProgressData delayedLevelProgress = null;
    public static void CheckForDelayedCamp() {
        if (delayedLevelProgress == null) {
            return;
        }
        UserLevelProgressData.SaveToPlayerPrefs(delayedLevelProgress);
        camp_data = delayedLevelProgress;
        delayedLevelProgress = null;
    }
    
    public static UserLevelProgressData getCamp
    {
        get
        {
            if (camp_data == null)
            {
                camp_data = UserLevelProgressData.LoadFromPlayerPrefs();
            }
            return camp_data;
        }
    }

    public static bool hasCamp
    {
        get
        {
            if (camp_data == null)
            {
                camp_data = UserLevelProgressData.LoadFromPlayerPrefs();
            }
            // Loading alone is not enough: a stored snapshot whose camp is null still counts as no
            // camp.
            return camp_data != null && camp_data.camp != null;
        }
    }

    public static void ApplyCamp()
    {
        if (camp_data == null)
        {
            camp_data = UserLevelProgressData.LoadFromPlayerPrefs();
        }
        // When no snapshot exists in memory or in PlayerPrefs, nothing is restored.
        if (camp_data != null) {
            LoadLoot(camp_data);
        }
    }

    /// <summary>
    /// Clears only the in-memory state; the PlayerPrefs copy remains, so the next getCamp or
    /// hasCamp reloads it.
    /// </summary>
    public static void ForgetLocalCamp() {
        delayedLevelProgress = null;
        camp_data = null;
    }

    public static void ForgetCamp()
    {
        UserLevelProgressData.RemoveFromPlayerPrefs();
        delayedLevelProgress = null;
        camp_data = null;
    }

	/// <summary>
	/// Repeated purchases of one item add up: buying 2 for 10 gems and then 1 for 5 leaves count 3
	/// and price 15.
	/// </summary>
	public static void AddRevertableItem(ItemData data, int count, int price)
	{
		if(revertableItems.ContainsKey(data.item_name_id))
		{
			revertableItems[data.item_name_id] += count;
			revertableItemsPrise[data.item_name_id] += price;
		}
		else
		{
			revertableItems.Add(data.item_name_id, count);
			revertableItemsPrise.Add(data.item_name_id, price);
		}
	}

    public static void AddRevertableBank(BankItemData bank_item, string purchaseId)
    {
        revertableBank.Add(new BankItemCache() { itemData = bank_item, purchaseId = purchaseId });
    }

	/// <summary>
	/// Replays onto the live data: bank items go through UserDataBankModule, and each item's summed
	/// price is taken from gems.
	/// </summary>
	private static void ApplyRevertableChanges()
	{
        foreach (BankItemCache cache in revertableBank) {
            UserDataBankModule.ApplyBankItem(cache.itemData);
        }
		foreach(KeyValuePair<string, int> intem_with_count in revertableItems)
		{
			ItemData data = ItemsDataHelper.GetItemByNameId(intem_with_count.Key);
			dataobj.AddItemCount(data, intem_with_count.Value);
			dataobj.gems -= revertableItemsPrise[intem_with_count.Key];
		}

	}

	private static void ApplyRevertableChangesForOtherNUserData(NUserData _nuser_data)
	{
        foreach (BankItemCache cache in revertableBank) {
            BankItemData bank_item = cache.itemData;
            // The lucky multiplier applies only while lucky_gems is above zero; with count 100 and
            // multiplier 1.5 the player gets 150, truncated to int.
            float lucky_multi = _nuser_data.lucky_gems > 0 ? bank_item.luckyGemMultiplier : 1;
            int bought = (int)(bank_item.count * lucky_multi);

            switch (bank_item.type) {
                case ResourceType.COINS:
                    _nuser_data.gold += bought;
                    break;
                case ResourceType.GEMS:
                    _nuser_data.gems += bought;
                    break;
            }
            // A lucky charge is used only when the multiplier actually raised the amount; a
            // multiplier of 1 leaves lucky_gems unchanged.
            if (lucky_multi > 1f)
                _nuser_data.lucky_gems--;

            if (bank_item.bonusReward != null)
                UserDataStorage.ApplyReward(bank_item.bonusReward, true);
            // Increments the bought counter for this bank id, or starts a new record at 1 on first
            // purchase.
            var savedItem = _nuser_data.bought_bank_items.Find(obj => (int)obj.id == bank_item.id);
            if (savedItem != null)
                savedItem.interface_bought_count++;
            else {
                savedItem = new BankItemSaveDataObscured(bank_item.id, 1);
                _nuser_data.bought_bank_items.Add(savedItem);
            }

            // Each replayed bank purchase adds a payment entry with the server time and the item
            // price.
            SavePaymentObscured payment = new SavePaymentObscured();
            payment.date = UserDataStorage.serverNowTime;
            payment.ammount = bank_item.price;
            _nuser_data.payments.Add(payment);
        }
        foreach (KeyValuePair<string, int> intem_with_count in revertableItems)
        {
            ItemData data = ItemsDataHelper.GetItemByNameId(intem_with_count.Key);
            _nuser_data.AddItemCount(data, intem_with_count.Value);
            _nuser_data.gems -= revertableItemsPrise[intem_with_count.Key];
        }
    }

	public static void ForgetRevertableChanges()
	{
		// New collections are assigned rather than cleared.
		revertableItems = new Dictionary<string, int>();
		revertableItemsPrise = new Dictionary<string, int>();
        revertableBank = new List<BankItemCache>();
	}

    public static void ForgetSpentItems()
    {
        spentItems = new List<ItemData>();
    }

	public static void AddSpentItem(ItemData data, int count)
	{
		// FILL items are not recorded as spent; they become revertable entries with a negative
		// count and zero price, so replaying them removes them without changing gems.
		if (data.Type == ItemData.ItemType.FILL) {
            AddRevertableItem(data, -count, 0);
			return;
		}
        ItemData si = spentItems.Find(x => x.item_id == data.item_id);
        if (si == null) {
            // A clone with its own count is stored, so spending 2 and then 3 of one item_id leaves
            // a single entry with count 5.
            si = data.Clone();
            si.count = count;
            spentItems.Add(si);
        } else {
            si.count += count;
        }
    }

	private static void LoadLoot(UserLevelProgressData camp)
	{
        List<MonsterData> army_monsters = camp.GetArmyMonstersInBeginLevel();
		// The friend ids are restored first because the warlord filters below compare against
		// friend_warlord_id.
		UserDataStorage.friend_warlord_id = camp.FriendWarlord_Real_Id;
		FieldController.instance.friendAccountId = camp.friendAccountId;
		FieldController.instance.friendId = camp.friendId;
        // Drops warlords that belong neither to the player nor to the level's friend.
        army_monsters.RemoveAll(obj => obj.IsWarlord && obj.real_id != UserDataStorage.WarlordRealId && obj.real_id != UserDataStorage.friend_warlord_id);

        UserDataStorage.ArmyInBeginLevel = army_monsters;

		UserDataStorage.ArmyShallowCopy = new List<MonsterData>();

        List<MonsterData> armyList = camp.GetArmyMonsters();
        armyList.RemoveAll(obj => obj.IsWarlord && obj.real_id != UserDataStorage.WarlordRealId && obj.real_id != UserDataStorage.friend_warlord_id);
        for(int i=0; i<armyList.Count; i++)
        {
            UserDataStorage.ArmyShallowCopy.Add(armyList[i]);
        }

		// Monsters in the saved shallow copy that are neither in the rebuilt list nor summoned are
		// added back and also placed in the backpack.
		List<MonsterData> armyListShallowCopy = camp.GetArmyMonstersShallowCopy();
		foreach(MonsterData curMon in armyListShallowCopy)
		{
			bool isMonInArmyShallowCopy = UserDataStorage.ArmyShallowCopy.Find(obj => obj.real_id == curMon.real_id) != null;

			bool isSummonedMon = curMon.summoned_on_level;
			Debug.Log(curMon.image + " " + curMon.real_id + ". ArmyShallowCopy contains: " + isMonInArmyShallowCopy + ", summoned: " + isSummonedMon);
			if(!isMonInArmyShallowCopy && !isSummonedMon)
			{
                // Foreign warlords are skipped with a warning rather than restored.
                bool isWarlord = curMon.IsWarlord && curMon.real_id != UserDataStorage.WarlordRealId && curMon.real_id != UserDataStorage.friend_warlord_id;
                if(isWarlord)
                    Debug.LogWarning("removing clone warlord: " + curMon.image + " real_id: " + curMon.real_id + ", warlordRealId: " + UserDataStorage.WarlordRealId);
                else
                {
				    UserDataStorage.ArmyShallowCopy.Add(curMon);
				    UserDataStorage.PlaceMonsterToBackpack(curMon, false);
                }
			}
		}

		UserDataStorage.SummonedOnLevelMonsters = camp.GetSummonedOnLevelMonsters();
		// Summoned monsters join the army list only after ArmyShallowCopy is built, so the copy
		// never holds them.
		armyList.AddRange(UserDataStorage.SummonedOnLevelMonsters);
        dataobj.army_monsters = armyList;

		List<LevelReward> collectedOnLevelRewards = camp.GetCollectedRewards();
		// Collected rewards are cleared and then re-added and applied one by one, so reloading a
		// camp does not double the list.
		UserDataStorage.ClearCollectedOnLevelRewards();
		foreach (LevelReward reward in collectedOnLevelRewards)
        {
            UserDataStorage.AddCollectedOnLevelReward(reward);
            UserDataStorage.ApplyReward(reward, true);
		} 

        List<ItemData> collectedOnLevelItems = camp.GetUsedOnLevelItems();
		foreach (ItemData item in collectedOnLevelItems)
        {
			// Items used on the level are used again on the data, because the data does not
			// reflect that use.
			dataobj.UseItem(item, item.count);
		}

		CaptureInfoWindow.capturedMonsters = camp.GetCapturedMonsters();
        // Captured entries are relinked to the restored summoned instances: an entry matches when
        // it is alive, has the same monster_id and real_id, and does not already point to a
        // summoned instance.
        foreach (MonsterData mon in UserDataStorage.SummonedOnLevelMonsters) {
            if (!mon.captured_on_level) {
                continue;
            }
            CaptureInfoWindow.CaptureMonsterData ncmd = CaptureInfoWindow.capturedMonsters.Find(
                x => !x.isDead && x.mon.monster_id == mon.monster_id && x.mon.real_id == mon.real_id && !UserDataStorage.SummonedOnLevelMonsters.Contains(x.mon)
                );
            if (ncmd != null) {
                ncmd.mon = mon;
            }
        }
        CaptureInfoWindow.CheckAtlasesForCapturedItems();
        foreach (CaptureInfoWindow.CaptureMonsterData cmd in CaptureInfoWindow.capturedMonsters)
        {
            // Monsters already captured are removed from FieldCreator.guarantMonsters.
            if (FieldCreator.guarantMonsters.Contains(cmd.mon.monster_id))
                FieldCreator.guarantMonsters.Remove(cmd.mon.monster_id);
        }

		CollectInfoWindow.chests = camp.GetChestsFound();
        CollectInfoWindow.premiumChests = camp.GetPremiumChestsFound();
		CollectInfoWindow.recipes = camp.GetRecipesFound();
        ContractHandler.SetContractsOnLevel(camp.ContractsOnLevel);
        // Sets are stored as ids and resolved back to SetData through SetsDataHelper.
        CollectInfoWindow.sets = new List<SetData>(camp.GetSetsFound().ConvertAll(x => SetsDataHelper.GetSetById(x)));

        FieldController.instance.pall_points_count = (int)camp.PallPointsCount;
        TopPanel.instance.ResourcesChanged();
    }
}
