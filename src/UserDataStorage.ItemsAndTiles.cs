/*
 * Adds the user-data operations for rewards, items, premium chests, army and backpack tiles,
 * tournament visits and level-completion checks. Everything reads and writes the shared `dataobj`.
 * Most purchase and change methods follow one order: build a parameter dictionary, call
 * JalviRo.ValidateAction with `dataobj.user_data`, send statistics when StatisticsHelper is
 * initialised, and only then change gems or local lists. Premium chests are kept as save data and
 * turned into live objects through the BackPackChests property. Level completion is checked
 * lazily: EventLevelCompleted removes expired entries from `levels_completed` each time it is
 * asked.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public partial class UserDataStorage
{
	#region Fake Messages
	public static List<MessageData> GetFakeMessagesForFriend(FriendElementData friend)
	{
		// Range with int bounds excludes the upper bound, so the list holds 5 to 9 messages.
		int total_messages = UnityEngine.Random.Range(5, 10);
	
		List<MessageData> messages = new List<MessageData>();
		for (int i=1; i<=total_messages; i++)
		{
			// Odd indexes come from the friend and even ones from the current account, so the
			// thread alternates and always starts with the friend.
			bool user_message = (i%2 == 0);
			
			string acc_id = user_message ? JalviRo.GetAccountId() : friend.Account_Id;
			string acc_country = user_message ? "RU" : "US";
			
			MessageData mess_data = new MessageData(acc_id, acc_country);
			
			messages.Add(mess_data);
		}
		return messages;
	}
	#endregion

	/// <summary>
	/// Replaces all four reward lists with new empty lists rather than clearing them, so any list a
	/// caller still holds keeps its old contents.
	/// </summary>
	public static void ClearAllRewardsLists()
	{
		dataobj.daily_rewards = new List<RemoteRewardData>();
		dataobj.tournament_rewards = new List<RemoteRewardData>();
		dataobj.custom_rewards = new List<RemoteRewardData>();
		dataobj.social_rewards = new List<RemoteRewardData>();
	}

	public static void CleatRewardListsByTypes(List<RemoteRewardType> reward_types)
	{
		// The custom type also empties the tournament list, because AddRewardFromServer files
		// tournament rewards under the custom type.
		if (reward_types.Contains(RemoteRewardType.custom))
		{
			dataobj.custom_rewards = new List<RemoteRewardData>();
			dataobj.tournament_rewards = new List<RemoteRewardData>();
		}
		if (reward_types.Contains(RemoteRewardType.social))
			dataobj.social_rewards = new List<RemoteRewardData>();
		if (reward_types.Contains(RemoteRewardType.daily))
			dataobj.daily_rewards = new List<RemoteRewardData>();
	}

	#region Rewards
	/// <summary>
	/// Adds the reward from server.
	/// </summary>
	/// <returns><c>true</c>, if reward from server was added, <c>false</c> otherwise.
	/// Returns false if reward is Tournament reward!!!</returns>
	/// <param name="reward">Reward.</param>
	public static bool AddRewardFromServer ( RemoteRewardData reward )
	{
		// Daily rewards and unknown types match no case and return false without being stored;
		// daily rewards are handled by AddDailyRewardFromServer instead.
		switch (reward.type) 
		{
		case RemoteRewardType.custom:
			// A guild-spent-balance reward is applied at once and reduces `gemsSpentInGuild` by
			// its quantity; it is the only path that returns true.
			if (reward.subtype == PVPRemoteRewardSubtype.guild_spent_balance)
			{
				if (GameSettings.USE_SERVER)
				{
					JalviRo.AcceptReward(reward);
				}
				ApplyReward(reward.reward, true);
				dataobj.gemsSpentInGuild -= reward.reward.quantity;
				return true;
			}
			else
			if (reward.subtype == PVPRemoteRewardSubtype.tournament)
				dataobj.tournament_rewards.Add(reward);
			else
				dataobj.custom_rewards.Add(reward);
			break;
			
		case RemoteRewardType.social:
			dataobj.social_rewards.Add(reward);
			break;
		}
		return false;
	}

	public static void AddDailyRewardFromServer ( RemoteRewardData daily_reward )
	{
		// A null reward is ignored. The server flag is set before the loaded check, so
		// HasDailyReward can become true once buffered rewards are saved.
		if (daily_reward != null)
		{
			HasDailyBonusRecievedFromServer = true;
			// Before the user is loaded, rewards wait in RecievedDailyRewards until
			// SaveRecievedDailyRewards moves them into `dataobj.daily_rewards`.
			if (User_Loaded)
			{
				dataobj.daily_rewards.Add(daily_reward);
				LastGotDailyBonus = daily_reward.count_days;
			}
			else
				RecievedDailyRewards.Add(daily_reward);
		}
	}

	#region Rating Achievment
	
	public static void ApplyRatingAchievment(RatingTypeAndDuration cur_type, int player_position)
	{
		// PvE ratings change nothing; only PvP weekly and monthly positions are recorded.
		if (cur_type.rating_type == JalviRo.RatingType.PvE)
		{
			
		}
		else
		if (cur_type.rating_type == JalviRo.RatingType.PvP)
		{
			switch (cur_type.duration_type)
			{
			case JalviRo.RatingDurationType.Weekly:
				// Zero means no position recorded yet. The stored value is one-based, so a
				// zero-based position of 0 is saved as 1.
				if ((player_position<achievements.TopPVPDailyPosition) || (achievements.TopPVPDailyPosition==0))
						achievements.TopPVPDailyPosition = player_position+1;
				break;
				
			case JalviRo.RatingDurationType.Monthly:
				if ((player_position<achievements.TopPVPMonthlyPosition) || (achievements.TopPVPMonthlyPosition==0))
						achievements.TopPVPMonthlyPosition = player_position+1;
				break;
			}
		}
	}
	
	#endregion

	private static void SaveRecievedDailyRewards()
	{
		// Appends in arrival order and then replaces the buffer with a new empty list, so each
		// buffered reward is moved once.
		for (int i=0; i<RecievedDailyRewards.Count; i++)
			dataobj.daily_rewards.Add(RecievedDailyRewards[i]);
		RecievedDailyRewards = new List<RemoteRewardData>();
	}

	public static RemoteRewardData GetCurrentDailyReward()
	{
		if (HasDailyReward())
		{
			// The oldest reward is served first. HasDailyReward has already checked that the list
			// is non-null and not empty.
			return dataobj.daily_rewards[0];
		}
		
		Debug.LogError("No Daily Reward is Recieved!");
		return null;
	}
	
	public static bool HasDailyReward()
	{
		// Having rewards is not enough: the server flag must be set and the daily bonus unlock
		// level completed, so a user below that level sees no daily reward.
		return (dataobj.daily_rewards!=null) && 
			(dataobj.daily_rewards.Count>0) &&
				HasDailyBonusRecievedFromServer && LevelCompleted(MapLevelDataObscured.DAILY_BONUS_UNLOCK_LEVEL);
	}

	public static List<RemoteRewardData> GetTournamentRewards()
	{
		// When the server is off, AddFakeTournamentReward is called, but its body is empty, so the
		// list is unchanged.
		if (!GameSettings.USE_SERVER)
			AddFakeTournamentReward();
		
		// Each reward's payload is prepared and the stored list is sorted in place. The same list
		// object is returned, so callers that change it change saved data.
		foreach (RemoteRewardData reward in dataobj.tournament_rewards)
			reward.InitTournamentPayload();
		dataobj.tournament_rewards.Sort(RemoteRewardData.SortTournamentRewards);

		return dataobj.tournament_rewards;
	}
	
	public static void AddFakeTournamentReward()
	{
	}
	
	public static bool HasTournamentRewards()
	{
		return (dataobj.tournament_rewards!=null) && (dataobj.tournament_rewards.Count>0);
	}
	
	#endregion
	
	#region Tournament Visiting
	
	public static bool VisitedCurrentTournament()
	{
		bool visited_current = false;
		TournamentData current = TournamentsDataHelper.GetActualTournament();
		if (current != null)
		{
			// A match depends on the first comma-separated field of the saved string being written
			// in the same format as ParseStringFromDate produces.
			string cur_date = MyUtil.ParseStringFromDate(current.date_start);
			for (int i=0; i<dataobj.visited_tournaments.Count; i++)
			{
				// Entries are cast to string, so the list must hold only strings.
				string saved_tournament_str = (string)dataobj.visited_tournaments[i];
				
				string first_date = saved_tournament_str.Split(',')[0];
				if (first_date == cur_date)
				{
					visited_current = true;
					break;
				}
			}
		}
		
		return visited_current;
	}
	
	public static void SetCurrentTournamentVisited()
	{
		// With no actual tournament, a warning is logged and nothing is saved.
		TournamentData current = TournamentsDataHelper.GetActualTournament();
		if (current == null) {
			Debug.LogWarning("No current tournament!");
			return;
		}

		string data = current.GetDatesString();
		// Add does not check for duplicates, so calling this twice for one tournament counts it
		// twice in TournamentsPlayed.
		dataobj.visited_tournaments.Add(data);
		
		achievements.TournamentsPlayed = dataobj.visited_tournaments.Count;
		
		// Only the visited-tournaments fields are committed, not the whole user record.
		SaveCurrentUserData(UserData.GetFieldsForPartialCommit(PartialCommitType.Visited_Tournaments));
	}
	
	#endregion
	
	#region PvP Rewards from Server
	
	public static void AddPvPRewardFromServer(RemoteRewardData reward)
	{
		// PvP rewards are only buffered here; this method does not apply or validate them.
		RecievedPvP_Rewards.Add(reward);
	}
	
	#endregion

	public static void SetUserCountry(string _country)
	{
		dataobj.user_country = _country;
	}
	
	#region BackPack Size Calc
	public static int GetBackpackMaxCountByRank(int rank)
	{
		// The size is the version's base size plus the quantity of every reserve-column unlock
		// from level 1 up to `rank`. For example, with a level-2 unlock of 5, rank 3 gives base +
		// 5. A rank of 0 or below gives only the base.
		int base_size = GameSettings.IS_GOLD_VERSION ? Constants.START_RESERVE_SIZE_GOLD_VERSION : Constants.START_RESERVE_SIZE;
		
		int reserve_column_unlocks = 0;
		for (int i=1; i<=rank; i++)
		{
			UnlockItem uitem = UnlockItemsHelper.GetUnlockItemForLevel(i, true);
			if (uitem.type == UnlockItem.UnlockType.RESERVE_COLUMN)
				reserve_column_unlocks += uitem.GetRewardQty();
		}
		
		int total = base_size + reserve_column_unlocks;
		
		return total;
	}
	#endregion

	#region Friends Count
	/// <summary>
	/// Works like GetBackpackMaxCountByRank but sums MAX_FRIENDS_COUNT unlocks onto
	/// START_FRIENDS_COUNT.
	/// </summary>
	public static int GetFriendsMaxCountByRank(int rank)
	{
		int base_size = Constants.START_FRIENDS_COUNT;

		int friend_increases = 0;
		for (int i=1; i<=rank; i++)
		{
			UnlockItem uitem = UnlockItemsHelper.GetUnlockItemForLevel(i, true);
			if (uitem.type == UnlockItem.UnlockType.MAX_FRIENDS_COUNT)
			    friend_increases += uitem.GetRewardQty();
		}

		int total = base_size + friend_increases;

		return total;
	}
	#endregion

	#region BackPack Premium Chests
	public static List<PremiumChestData> BackPackChests
	{
		get{ 
			// Each get builds new PremiumChestData objects from the saved entries, so edits to the
			// returned list last only once the list is assigned back through the setter.
			List<PremiumChestData> backpack_premium_chests = new List<PremiumChestData>();
			for (int i=0; i<dataobj.backpack_premium_chests.Count; i++)
			{
				// Saved entries with null premiumRewards are skipped; the setter drops them in the
				// same way, so they never reach storage.
				if (dataobj.backpack_premium_chests[i].premiumRewards != null)
				{
					PremiumChestData pd = 	new PremiumChestData();
					pd.ApplySaveData(dataobj.backpack_premium_chests[i] as ChestSaveData);
					
					backpack_premium_chests.Add(pd);
				}
			}
			
			return backpack_premium_chests;
		}
		set{
			List<PremiumChestSaveData> backpack_premium_chests = new List<PremiumChestSaveData>();
			for (int i=0; i<value.Count; i++)
			{
				if ((value[i].GetSaveData() as PremiumChestSaveData).premiumRewards != null)
				{
					backpack_premium_chests.Add(value[i].GetSaveData() as PremiumChestSaveData);
				}
			}
			// The whole saved list is replaced, not merged.
			dataobj.backpack_premium_chests = backpack_premium_chests;
		}
	}

	public static void CollectPremiumChest(PremiumChestData chest)
	{
		// The chest is tagged with the location of the level currently being played, so
		// `currentLevel` and its map level must be set.
		string scector_id = currentLevel.mapLevel.sector_id.ToString();
		string location_id = currentLevel.mapLevel.location_id.ToString();
		string level_id = currentLevel.mapLevel.level_id.ToString();
		
		string level_type = currentLevel.mapLevel.type;
		string sector_type = currentLevel.mapLevel.sector_type;

		PremiumChestSaveData validation_prem_chest = chest.GetSaveData() as PremiumChestSaveData;
		
		string chest_str = MyUtil.GetObjectString(validation_prem_chest, JalviRo.UseJsonFormat());
		Dictionary<string, object> par = new Dictionary<string, object> ();
		par.Add("premium_chest_xml_b64", chest_str);
		par.Add("sector_id", scector_id);
		par.Add("location_id", location_id);
		par.Add("level_id", level_id);
		par.Add("level_type", level_type);
		par.Add("sector_type", sector_type);
		
		
		UserData user_data = dataobj.user_data;
		// The server validation call is made before the local list changes, and the backpack is
		// then updated whatever that call does.
		JalviRo.ValidateAction(ActionType.addPremiumChest, user_data, par);
		List<PremiumChestData> chests = BackPackChests;
		
		chests.Add(chest);
		
		BackPackChests = chests;
	}
	
	public static void DestroyPremiumChest(ChestData chest)
	{
		Dictionary<string, object> par = new Dictionary<string, object> ();
		par.Add("chest_id", chest.id);
		
		UserData user_data = dataobj.user_data;
		string gem_event = "GemsSpend:PremiumChestDestroyed:"+ chest.id;

		if (StatisticsHelper.STATISTIC_INITED)
		{
			GA.API.Design.NewEvent(gem_event);
			Dictionary<string, string> anal = new Dictionary<string, string>();
			anal.Add("Id", chest.id+"");
			anal.Add("action", "destroyed");
			StatisticsHelper.SendFlury("Premium_chest_opened", anal);
			
		}
		
		JalviRo.ValidateAction(ActionType.destroyPremiumChest, user_data, par);
		List<PremiumChestData> chests = BackPackChests;
		
		// Matches on id. If no chest has the id, Find gives null, Remove finds nothing, and the
		// list is saved back unchanged.
		chests.Remove(chests.Find( obj => obj.id == chest.id));
		
		BackPackChests = chests;
	}
	
	public static void OpenPremiumChest(PremiumChestData chest, List<LevelReward> collectedRewards)
	{
		// The collected rewards, not the chest itself, are serialised for validation; the level
		// ids come from the chest's own id.
		string chest_str = MyUtil.GetObjectString(collectedRewards.ToArray(), JalviRo.UseJsonFormat());
		Dictionary<string, object> par = new Dictionary<string, object> ();
		Debug.Log(chest_str);
		par.Add("chest_id", chest.id);
		par.Add("rewards_xml_b64", chest_str);

		MapLevelDataObscured level = chest.GetMapLevelDataFromId();
		par.Add("sector_id", level.sector_id.ToString());
		par.Add("location_id", level.location_id.ToString());
		par.Add("level_id", level.level_id.ToString());
		par.Add("sector_type", level.sector_type);
		par.Add("level_type", level.type);

		
		UserData user_data = dataobj.user_data;
		JalviRo.ValidateAction(ActionType.openPremiumChest, user_data, par);

		if (StatisticsHelper.STATISTIC_INITED)
		{
			// Chests with a positive price are reported with the price; free chests are reported
			// as free openings.
			if (chest.price>0)
			{
				string gem_event = "GemsSpend:PremiumChestOpened:"+ chest.id;
				GA.API.Design.NewEvent(gem_event,chest.price);
				Dictionary<string, string> anal = new Dictionary<string, string>();
				anal.Add("price", (chest.price)+"");
				anal.Add("Id", chest.id+"");
				anal.Add("action", "opened");
				StatisticsHelper.SendFlury("Premium_chest_opened", anal);
			} else
			{
				string gem_event = "GemsSpend:PremiumChestOpenedFree:"+ chest.id;
				GA.API.Design.NewEvent(gem_event);
				Dictionary<string, string> anal = new Dictionary<string, string>();
				anal.Add("Id", chest.id+"");
				anal.Add("action", "opened_free");
				StatisticsHelper.SendFlury("Premium_chest_opened", anal);
			}

		}
		// Runs for free chests too; a price of 0 leaves Gems unchanged. Each reward is then
		// applied before the chest is removed from the backpack.
		Gems -= chest.price;
		for (int i = 0; i < collectedRewards.Count; i++)
		{
			ApplyReward(collectedRewards[i], true);
		}

		List<PremiumChestData> chests = BackPackChests;
		
		chests.Remove(chests.Find( obj => obj.id == chest.id));
		
		BackPackChests = chests;

	}

	#endregion

	public static List<ItemData> AllUserItems
	{
		// Returns the live list, so changes made through it change user data directly.
		get{return dataobj.items;}
	}

	//Reload user items from ObscuredValues (possibly new values from server)
	public static void ReloadItems()
	{
		// Does nothing before user data exists. Items are written to save data first and then
		// rebuilt from it.
		if (_dataobj == null)
			return;

		dataobj.SaveItemsToSaveData();
		dataobj.LoadItemsFromSaveData();
	}

	//Updated user item for specific ItemData (probably new or old)
	public static ItemData GetUpdatedItem(int item_id)
	{
		return AllUserItems.Find(it => it.item_id==item_id);
	}
	
	public static ItemData GetUpdatedItem(string item_id)
	{
		return AllUserItems.Find(it => it.item_name_id==item_id);
	}
	
	public static ItemData GetItemForAutoComplete()
	{
		
		// Returns the first capture item whose clear value is below 1, or null when there is none.
		return AllUserItems.Find(obj => obj.Type == ItemData.ItemType.CAPTURE && obj.getClearVal() <1);
	}
	
	public static void AddItemCount(int item_id, int add_count, bool validate = false, bool sendQuest = false)
	{
		// If the user does not own the item, its definition from ItemsDataHelper is used; an id
		// unknown to both does nothing.
		ItemData add_item = dataobj.items.Find(i_data => i_data.item_id == item_id);
		//Collection WHACK A MOLE Fix - may not be loaded from db if no such item id
		if (add_item == null)
		{
			add_item = ItemsDataHelper.GetItemDataById(item_id);
		}

		if (add_item != null)
		{
			// Tutorial triggers fire before the count changes, and the lightning trigger fires for
			// any lightning item whatever its id.
			string addedItemCustomTrigger = "ITEM_"+add_item.item_id+"_ADDED";
			if (TutorialListener.HasCustomTrigger(addedItemCustomTrigger))
				TutorialListener.GetTrigger(addedItemCustomTrigger);

			if (add_item.Type == ItemData.ItemType.LIGHTNING)
				TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.LIGHTNING_ADDED);

			int prev_count = add_item.count;

			UserData user_data = dataobj.user_data;
			if (validate)
			{
				Dictionary<string, object> par = new Dictionary<string, object> ();
				par.Add("item_id", item_id.ToString());
				// The count sent for validation is the one from before the addition.
				par.Add("item_count", prev_count.ToString());
				par.Add("add_count", add_count.ToString());
				
				JalviRo.ValidateAction(ActionType.AddItem, user_data, par);
			}

			dataobj.AddOrCreateItem(add_item, add_count, sendQuest);
		}
	}
	
	public static void UseItem(ItemData used_item, int use_count = 1)
	{
		// The quest signal and tutorial trigger fire before the spent-item record, validation and
		// the local decrement, in that order.
		QuestHandler.GetSignal(QuestHandler.QuestSignal.ItemUsed, used_item);
		string usedItemCustomTrigger = "ITEM_"+used_item.item_name_id+"_USED";
		if (TutorialListener.HasCustomTrigger(usedItemCustomTrigger))
			TutorialListener.GetTrigger(usedItemCustomTrigger);
		
		UserData user_data = dataobj.user_data;
		UserDataSaveModule.AddSpentItem(used_item, use_count);
		ItemData data = used_item;
		Dictionary<string, object> par_ = new Dictionary<string, object> ();
		par_.Add("item_id", data.item_id.ToString());
		par_.Add("item_count", data.count.ToString());
		par_.Add("use_count", use_count.ToString());
		
		JalviRo.ValidateAction(ActionType.UseItem, user_data, par_);
		StatisticsHelper.SendFlury("Item_used:"+data.item_name_id, null);
		dataobj.UseItem(data, use_count);
	}

	public static void RemoveItem(ItemData used_item, int use_count = 1)
	{
		// Same local effects as UseItem but with no server validation and no statistics event.
		QuestHandler.GetSignal(QuestHandler.QuestSignal.ItemUsed, used_item);
		string usedItemCustomTrigger = "ITEM_"+used_item.item_name_id+"_USED";
		if (TutorialListener.HasCustomTrigger(usedItemCustomTrigger))
			TutorialListener.GetTrigger(usedItemCustomTrigger);
		
		UserDataSaveModule.AddSpentItem(used_item, use_count);
		ItemData data = used_item;
		
		dataobj.UseItem(data, use_count);
	}
	
	public static void BuyItemCount(ItemData item, int init_item_count)
	{
		// Price is unit price times quantity, except that a quantity of exactly 10 uses
		// `big_price`. For example, 5 units at 3 cost 15; with a multiplier of 2, 10 units are
		// added.
		float price = item.price * init_item_count;
		if (init_item_count == 10)
			price = item.big_price;

		// The multiplier comes from the user's own copy of the item and is 1 when the user does
		// not own it.
		int add_count = init_item_count*GetItemMultiplier(item);
		Dictionary<string, object> par = new Dictionary<string, object> ();
		par.Add("item_id", item.item_id.ToString());
		par.Add("item_count", add_count.ToString());

		
		UserData user_data = dataobj.user_data;
		// The revert record keeps the bought quantity before the multiplier and the price
		// truncated to an int; the same truncated price is what SpendResource takes.
		UserDataSaveModule.AddRevertableItem(item, init_item_count, (int)price);
		JalviRo.ValidateAction(ActionType.BuyItem, user_data, par);
		
		if (StatisticsHelper.STATISTIC_INITED)
		{
			string gem_event = "GemsSpend:BuyItem:"+ item.item_name_id + "_+"+add_count;
			GA.API.Design.NewEvent(gem_event,price);
			Dictionary<string, string> anal = new Dictionary<string, string>();
			anal.Add("Price", (price)+"");
			anal.Add("Id", item.item_name_id);
			anal.Add("Count", (add_count)+"");
			StatisticsHelper.SendFlury("Item_bought", anal);

		}
		Dev2DevScript.InformInGamePurchase(item.item_name_id, "items", init_item_count, (int)(price/init_item_count), "gems");
		SpendResource(ResourceType.GEMS, (int)price);
		dataobj.AddOrCreateItem(item, add_count, true, (int)price);
	}
	
	//Debug Items Buy Multipliers
	public static void ItemBuyCountChange(ItemData _item, int multipl)
	{
		// When the user lacks the item, the passed object itself gets count 0 and the multiplier
		// and is stored as a new item.
		bool has_item = (dataobj.items.Find(i_data => i_data.item_id == _item.item_id) != null);
		if (!has_item)
		{
			_item.count = 0;
			_item.buyMultiplier = multipl;
			dataobj.AddNewItem(_item);
		} else
		{
			dataobj.ItemBuyCountChange(_item, multipl);
		}
	}

	public static int GetItemMultiplier(ItemData item)
	{

		ItemData userItem = dataobj.items.Find(i_data => i_data.item_id == item.item_id);
		if (userItem == null)
			return 1;
		return userItem.buyMultiplier;
	}

	public static void SetItemBattlePlace(ItemData data, int place)
	{
		// Items the user does not own are left without a battle place.
		bool has_item = (dataobj.items.Find(i_data => i_data.item_id == data.item_id) != null);
		if (has_item)
		{
			dataobj.ItemBattlePlaceChange(data, place);
		}
	}

	public static void ItemLock(ItemData lock_item)
	{
		bool has_item = (dataobj.items.Find(i_data => i_data.item_id == lock_item.item_id) != null);
		if (!has_item)
		{
			// Items the user does not own are stored from the passed object with count 0 and
			// locked; ItemUnlock does the same but unlocked.
			lock_item.count = 0;
			lock_item.isUnlocked = false;
			dataobj.AddNewItem(lock_item);
		} else
		{
			dataobj.ItemLock(lock_item);
		}
	}

	public static void ItemUnlock(ItemData unlock_item)
	{
		bool has_item = (dataobj.items.Find(i_data => i_data.item_id == unlock_item.item_id) != null);
		if (!has_item)
		{
			unlock_item.count = 0;
			unlock_item.isUnlocked = true;
			dataobj.AddNewItem(unlock_item);
		} else
		{
			dataobj.ItemUnlock(unlock_item);
		}
	}

	public static List<ItemData> GetItemsOfType(ItemData.ItemType item_type, ItemData.ParameterType param = ItemData.ParameterType.NO_PARAMETER)
	{
		// NO_PARAMETER matches items with any parameter; any other value must equal the item's
		// parameter.
		return dataobj.items.FindAll(item => 	
		                             (item.Type == item_type) && 
		                             (param == ItemData.ParameterType.NO_PARAMETER || param == item.parameter));
	}
	
	#region Tiles
	public static void BuyNewTile(Vector2 newTile)
	{
		if (CanUnlockOrBuyTile(newTile))
		{
			// The price is read before the tile is added, because the price index depends on the
			// current tile count.
			float price = GetUnlockTilePrice();
			Dictionary<string, object> par = new Dictionary<string, object> ();
			par.Add("price", price.ToString());
			
			UserData user_data = dataobj.user_data;
			JalviRo.ValidateAction(ActionType.BuyNewTile, user_data, par);

			if (StatisticsHelper.STATISTIC_INITED)
			{
				string gem_event = "GemsSpend:ArmySlotBought:Tile_"+ newTile.ToString();
				GA.API.Design.NewEvent(gem_event,price);
			}
			// Gems drop by the float price after the validation call, and the tile is added
			// without waiting for any result.
			Gems -= price;
			dataobj.available_army_tiles.Add(newTile);
		}
	}

	public static void UnlockNewTile(Vector2 newTile)
	{
		if (CanUnlockOrBuyTile(newTile))
		{
			// Free unlock: same checks as buying but no price, validation or gem change.
			dataobj.available_army_tiles.Add(newTile);
		}
	}
	
	private static bool CanUnlockOrBuyTile(Vector2 newTile)
	{
	 	bool validTile = UnlockTilesDataHelper.AllTiles.Contains(newTile);
	 	bool alreadyUnlocked = dataobj.available_army_tiles.Contains(newTile);
		
		if (!validTile) {
			Debug.LogError("wrong tile " + newTile);
		}
		if (alreadyUnlocked) {
			Debug.Log("tile already unlocked " + newTile);
		}
		// A tile must appear in AllTiles and not be unlocked yet. Invalid tiles log an error and
		// repeated tiles a plain message.
		return validTile && !alreadyUnlocked;
	}

	public static List<Vector2> GetTilesToUlock()
	{
		List<Vector2> res = new List<Vector2>();

		// Only the first still-locked tile of each row is offered, so the result holds at most two
		// tiles and only one when both rows name the same tile.
		for (int i=0; i<UnlockTilesDataHelper.TopLockedTiles.Count; i++)
		{
			var tile = UnlockTilesDataHelper.TopLockedTiles[i];
			if (!dataobj.available_army_tiles.Contains(tile))
			{
				if (!res.Contains(tile))
				{
					res.Add(tile);
				}
				break;
			}
		}
		
		for (int i=0; i<UnlockTilesDataHelper.BottomLockedTiles.Count; i++)
		{
			var tile = UnlockTilesDataHelper.BottomLockedTiles[i];
			if (!dataobj.available_army_tiles.Contains(tile))
			{
				if (!res.Contains(tile))
				{
					res.Add(tile);
				}
				break;
			}
		}
		
		return res;
	}
	
	public static float GetUnlockTilePrice()
	{
		// Index 1 is the first purchase beyond the start tiles. For example, with 6 start tiles
		// and 6 available the index is 1; after one purchase it is 2.
		int unlock_index = dataobj.available_army_tiles.Count - UnlockTilesDataHelper.StartTiles.Count + 1;
		UnlockItem unlock_item = UnlockItemsHelper.GetUnlockItem(UnlockItem.UnlockType.ARMY_SLOT, unlock_index);
		return unlock_item.price;
	}

	public static float GetUnlockTileOldPrice()
	{
		int unlock_index = dataobj.available_army_tiles.Count - UnlockTilesDataHelper.StartTiles.Count + 1;
		UnlockItem unlock_item = UnlockItemsHelper.GetUnlockItem(UnlockItem.UnlockType.ARMY_SLOT, unlock_index);
		return unlock_item.prev_price;
	}

	public static int GetUnlockTileLevelDiference()
	{
		int unlock_index = dataobj.available_army_tiles.Count - UnlockTilesDataHelper.StartTiles.Count + 1;
		UnlockItem unlock_item = UnlockItemsHelper.GetUnlockItem(UnlockItem.UnlockType.ARMY_SLOT, unlock_index);
		// Returns -1 when there is no further army-slot unlock. Otherwise returns the unlock's
		// level minus the current Level, which is negative or zero once it is reachable.
		if (unlock_item == null)
			return -1;
		return unlock_item.level - (int)Level;
	}
	#endregion
	
	public static void BuyBackpackTiles(bool manyColumns = false)
	{	
		int price = manyColumns ? Constants.RESERVE_MANY_COLUMN_PRICE : Constants.RESERVE_ONE_COLUMN_PRICE;
		// One column adds ITEMS_IN_COLUMN tiles; the many-columns option multiplies that by
		// RESERVE_MANY_COLUMN_NUM.
		int add_tiles_count = manyColumns ? Constants.ITEMS_IN_COLUMN * Constants.RESERVE_MANY_COLUMN_NUM : Constants.ITEMS_IN_COLUMN;

		Dictionary<string, object> par = new Dictionary<string, object> ();
		string param = "";
		if (manyColumns == true) {
			param = "1";
		} else {
			param = "0";
		}
		par.Add("many_columns", param);
		
		UserData user_data = dataobj.user_data;
		JalviRo.ValidateAction(ActionType.BuyBackpackTiles, user_data, par);
		if (StatisticsHelper.STATISTIC_INITED)
		{
			// Statistics report the size before the purchase, so this must run before
			// BackPackMaxCount is increased below.
			string gem_event = "GemsSpend:BackPackTilesbought:From_"+BackPackMaxCount + "_+"+add_tiles_count;
			GA.API.Design.NewEvent(gem_event,(float)price);
			Dictionary<string, string> anal = new Dictionary<string, string>();
			anal.Add("Price", (price)+"");
			anal.Add("PrevCount", (BackPackMaxCount)+"");
			anal.Add("Count", (add_tiles_count)+"");
			StatisticsHelper.SendFlury("Backpack_tiles_bought", anal);
		}
		Dev2DevScript.InformInGamePurchase(add_tiles_count + "_rows", "backpack_tiles", 1, price, "gems");
		BackPackMaxCount += add_tiles_count;
		Gems -= price;
	}

	#region Last Level

	public static int lastLevelId {
		get{return dataobj.lastLevelId;}
		set{dataobj.lastLevelId = value;}
	}

	public static int lastLocationId {
		get{return dataobj.lastLocationId;}
		set{dataobj.lastLocationId = value;}
	}

	public static int lastSectorId {
		get{return dataobj.lastSectorId;}
		set{dataobj.lastSectorId = value;}
	}

	#endregion

	public static bool EventSectorAvailable()
	{
		// While eventSectorAvailabilityCached stays true, later calls return the stored result
		// without rechecking, even if the unlock level is completed later.
		if (eventSectorAvailabilityCached)
			return eventSectorAvailabilityCache;
		
		eventSectorAvailabilityCached = true;
		eventSectorAvailabilityCache = LevelCompleted(MapLevelDataObscured.DailyMissionUnlockLevel);
		return eventSectorAvailabilityCache;
	}


	public static bool InDailySectorLevel()
	{
		// Both sector checks compare the literal sector type and are false when there is no
		// current location.
		return currentLocation != null && currentLocation.sector_type == "EventSector";
	}

	public static bool InGuildSectorLevel()
	{
		return currentLocation != null && currentLocation.sector_type == "GuildSector";
	}

	public static bool SummonAvailable()
	{
		return LevelCompleted(MapLevelDataObscured.SummonUnlockLevel) && Level >= Constants.summon_button_open_rank;
	}

	public static bool LevelCompleted(MapLevelDataObscured level)
	{
		// A null level counts as completed, so an unset unlock level unlocks nothing extra.
		// EventLevelCompleted runs first, so its pruning happens even for guild levels, which then
		// count as not completed, as do event-sector entries of type "Level".
		if (level == null)
			return true;
		else
			return EventLevelCompleted(level)
				&& ((level.sector_type == "EventSector" && level.type != "Level") || level.sector_type != "EventSector")
				&& level.sector_type != "GuildSector";
	}

	public static int LevelsCompletedCount(MapLevelDataObscured level)
	{
		// Counts completed regular levels in earlier sectors, plus those in the same sector up to
		// and including this location. For example, sector 2, location 3 counts all of sector 1
		// and locations 1 to 3 of sector 2.
		var c = dataobj.levels_completed.FindAll(x => x.sector_type == "Sector" && x.type == "Level" && (  (level.sector_id > x.sector_id) || 
		                                                                                                (level.sector_id==x.sector_id && level.location_id >= x.location_id)));

		return c.Count;
	}

	public static bool EventLevelCompleted(MapLevelDataObscured level)
	{

		// Expired completions are removed from `levels_completed` before the final check, so this
		// query changes saved data. Lookups use the list's equality for MapLevelDataObscured.
		LevelInfoData levelInfo = LevelInfoDataHelper.GetLevelInfoData(level);
		//If Time Modifier
		if (dataobj.levels_completed.Contains(level) && levelInfo.hasCompleteTimeModulation)
		{
			MapLevelDataObscured findedLevel = dataobj.levels_completed.Find(lev => lev == level);
			// Measured on the device clock; once more than the allowed span has passed since
			// completion, the entry is removed.
			TimeSpan time = System.DateTime.Now - findedLevel.completeTime;
			if (time > levelInfo.completeTimeModulation)
			{
				dataobj.levels_completed.Remove(level);
			}
		}

		if (dataobj.levels_completed.Contains(level) && levelInfo.hasCompleteDayOfMonthModulation
		    && levelInfo.dayOfMonthModulation>0
		    && levelInfo.dayOfMonthModulation<32)
		{
			DateTime resetDay = resetDate;
			// Walks back from resetDate to the most recent date with the set day of the month. The
			// check above keeps the day between 1 and 31.
			while(resetDay.Day != levelInfo.dayOfMonthModulation)
			{
				resetDay = resetDay.AddDays(-1);
			}
			TimeSpan currentToReset = serverNowTime.Date -resetDay;
			MapLevelDataObscured findedLevel = dataobj.levels_completed.Find(lev => lev == level);
			TimeSpan completedToCurrent = serverNowTime.Date - findedLevel.completeTime;

			// Put together, this removes completions made before the reset day. For example, with
			// day 15 and resetDate on the 20th, a completion on the 12th is removed.
			if (completedToCurrent > currentToReset)
			{
				dataobj.levels_completed.Remove(level);
			}
		}

		if (dataobj.levels_completed.Contains(level) && levelInfo.hasCompleteDayModulation)
		{
			foreach (var dayOfWeek in levelInfo.daysOfWeekModulation)
			{
				DateTime resetDay = resetDate;
				// For each configured weekday, finds the latest such day on or before resetDate; a
				// completion before any of them is removed, and the loop stops at the first
				// removal.
				while(resetDay.DayOfWeek != dayOfWeek)
				{
					resetDay = resetDay.AddDays(-1);
				}
				TimeSpan currentToReset = serverNowTime - resetDay;
				MapLevelDataObscured findedLevel = dataobj.levels_completed.Find(lev => lev == level);
				TimeSpan completedToCurrent = serverNowTime - findedLevel.completeTime;
				if (completedToCurrent > currentToReset)
				{
					dataobj.levels_completed.Remove(level);
					break;
				}
			}
		}


		
		return dataobj.levels_completed.Contains(level);
	}

	public static TimeSpan GetTimeUntilDailyBonusRefresh()
	{
		// The next midnight by server time. For example, at 22:30 server time 1 hour 30 minutes
		// remain.
		DateTime next_refresh = new DateTime(serverNowTime.Year, serverNowTime.Month, serverNowTime.Day).AddDays(1);
		
		TimeSpan timeToRefresh = next_refresh - serverNowTime;
		
		return timeToRefresh;
	}

	public static TimeSpan GetTimeUntilDailySectorRefresh()
	{
		// Uses the device clock. The refresh point is today's date plus the offset (a whole day:
		// the next midnight).
		TimeSpan timeToRefresh = GetDateWhenDailySectorRefresh() - DateTime.Now;
		
		return timeToRefresh;
	}

	public static DateTime GetDateWhenDailySectorRefresh()
	{
		// Uses the device's date, not server time, unlike GetTimeUntilDailyBonusRefresh.
		DateTime resetday = System.DateTime.Today;
		TimeSpan resetOffset = Constants.DAILY_SEC_AND_SUMMON_REFRESH_TIME_OF_DAY;
		return resetday + resetOffset;
	}

	public static DateTime GetDateForDailySectorRefreshNotif()
	{
		DateTime next_refresh = GetDateWhenDailySectorRefresh();
		// Moves back by the notice constant less one second. For example, a constant of 60 gives
		// 59 seconds before the refresh.
		return next_refresh.AddSeconds(-Constants.SECONDS_BEFORE_DAILY_SEC_UPDATE_FOR_NOTIF+1);
	}

	public static void SetLastVictoryTime(bool multiplayer)
	{
		// Resets the count first if the last win was on an earlier day, for multiplayer wins too;
		// this must run before lastVictoryTime is set to now.
		CheckForTodayWinsCount();
		dataobj.lastVictoryTime = System.DateTime.Now;
		// Only non-multiplayer wins count, and only once the hard-enemy-stats level is completed.
		if(!multiplayer && LevelCompleted(MapLevelDataObscured.HARD_ENEMY_STATS_LEVEL))
			dataobj.today_wins_count++;
	}

	public static int GetTodayWinsCount()
	{
		CheckForTodayWinsCount();
		return dataobj.today_wins_count;
	}

	private static void CheckForTodayWinsCount()
	{
		// Compares calendar dates on the device clock, so the count resets on the first call after
		// midnight.
		bool lastWinToday = dataobj.lastVictoryTime.Date == System.DateTime.Now.Date;
		if(!lastWinToday)
			dataobj.today_wins_count = 0;
	}
}
