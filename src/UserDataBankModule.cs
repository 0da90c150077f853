/*
 * Applies bundle and bank-item purchases to the player data on the NUserData singleton and tracks
 * daily tickets whose boosts are rebuilt from a static ticket list. Each purchase first sends an
 * action type and a string map to JalviRo.ValidateAction. It then changes currencies, rewards, VIP
 * points, payment records and bought counters. Ticket requests run one at a time: ApplyTicket sets
 * a block flag and queues later tickets, and OnTicketOperationRecieved runs the stored success or
 * error callback, clears it, unblocks and replays the next queued ticket. A second class handles
 * guild donations, putting the gem deduction into a callback stored after the guild summary is
 * requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using static JalviRo;

public static class UserDataBankModule
{
	/// <summary>
	/// A ticket that arrived while another ticket request was in flight, kept until
	/// ReleaseTicketStep replays it.
	/// </summary>
	private class TicketStackElement
	{
		public BankItemData bankData;
		public string transactionId;
	}

	/// <summary>
	/// First-in first-out queue: ApplyTicket appends at the end and ReleaseTicketStep takes index
	/// 0.
	/// </summary>
	private static List<TicketStackElement> ticketsStack = new List<TicketStackElement>();
	/// <summary>
	/// True while a ticket create or upgrade request awaits its result; ApplyTicket sets it, and
	/// OnTicketOperationRecieved or OnIosTicketRecieved clears it.
	/// </summary>
	private static bool ticketBlocked = false;

	/// <summary>
	/// ApplyTicket adds handlers to these with +=, and OnTicketOperationRecieved runs one of them
	/// once, then resets both to null.
	/// </summary>
	private static Common.VoidDelegate OnTicketComplete = null;
	private static Common.VoidDelegate OnTicketErrorComplete = null;

	/// <summary>
	/// The local transaction id whose stored ticket OnIosTicketRecieved renames to the id it
	/// receives.
	/// </summary>
	private static string idToReplace = string.Empty;

	private static NUserData dataobj { get { return NUserData.GetInstance(); } }

	public static void ApplyBundleLot(BundleData bundle)
	{
		// The rewards are wrapped for serialization, while the unwrapped bundle.rewards are
		// applied locally further down.
		List<RemoteRewardData> remote_rewards = bundle.rewards.ConvertAll<RemoteRewardData>(x => { return new RemoteRewardData() { reward = x }; });
		int monstersCount = 0;
		foreach (var reward_item in remote_rewards)
		{
			Debug.Log("**1" + reward_item.reward.title);
			reward_item.id = "1";
			// Monster rewards are counted so the army and backpack saves can be queued for commit
			// below.
			if (reward_item.reward.Type == LevelReward.RewardType.MONSTER)
				monstersCount = monstersCount + 1;
		}
		string encoded_rewards_xml = MyUtil.GetObjectString(
			remote_rewards.ToArray(), JalviRo.UseJsonFormat(), true, true, string.Empty);

		Dictionary<string, object> map = new Dictionary<string, object>();
		map.Add("list_rewards_xml_b64", encoded_rewards_xml);
		map.Add("bundle_id", bundle.id + string.Empty);
		map.Add("price", bundle.price + string.Empty);

		UserData userData = dataobj.user_data;
		if (monstersCount > 0)
		{
			JalviRo.AddFieldToCommitAfterValidation(FieldsForPartialCommit.army_monsters_save);
			JalviRo.AddFieldToCommitAfterValidation(FieldsForPartialCommit.backpack_monsters_save);
		}
		// Validation is requested before any local balance or reward changes.
		JalviRo.ValidateAction(ActionType.Bundles, userData, map);

		var gemsAdded = 0f;

		// Only bank-paid bundles scale gem rewards, e.g. a multiplier of 1.5 turns a 100-gem
		// reward into 150; other payment types use 1.
		var multiplier = bundle.priceType == BundleData.BundlePaymentType.Bank ? VipDataHelper.GetBankMultiplier() : 1f;
		if (bundle.priceType == BundleData.BundlePaymentType.Gems)
		{
			UserDataStorage.Gems -= bundle.price;
		}
		else
			if (bundle.priceType == BundleData.BundlePaymentType.Gold)
		{
			UserDataStorage.Gold -= bundle.price;
		}
		else
			if (bundle.priceType == BundleData.BundlePaymentType.Bank)
		{
			// A bank purchase sets wasBougntSomething on every bundle record, not just this
			// bundle's.
			UpdateBundleBought();
		}

		foreach (var reward in bundle.rewards)
		{

			// The clone takes the multiplier, so the bundle definition's own reward quantity stays
			// unchanged.
			var newReward = reward.Clone();
			if (reward.Type == LevelReward.RewardType.GEMS)
			{
				// The cast truncates: 7 gems × 1.5 = 10.5 gives 10.
				newReward.quantity = (int)(newReward.quantity * multiplier);
				gemsAdded += newReward.quantity;
			}

			Debug.Log("**2" + newReward.title);

			UserDataStorage.ApplyReward(newReward, true);
		}

		if (bundle.priceType == BundleData.BundlePaymentType.Bank)
		{
			JalviRo.changeGemsAddNew(GemsCommitReasons.BUY_ITEM, bundle.priceInapp, bundle.id.ToString(), gemsAdded.ToString(), multiplier.ToString());
			// VIP points equal the scaled gems added by this bundle.
			UserDataStorage.vipPoints += (int)(gemsAdded);

			if (StatisticsHelper.STATISTIC_INITED)
			{
				PurchasableItem purchasableItem = BankManager.GetPurchasableItemById(bundle.priceInapp);
				if (purchasableItem != null)
				{
					StatisticsHelper.SendPurchaseToMAT(purchasableItem);
					StatisticsHelper.SendPurchaseToAppsFlyer(purchasableItem);
				}
				else
				{
					Debug.LogError("purchasable_item == null for bundle with name == " + bundle.priceInapp);
				}
			}
		}
		if (bundle.priceType == BundleData.BundlePaymentType.Bank)
		{
			SavePaymentObscured payment = new SavePaymentObscured();
			payment.date = UserDataStorage.serverNowTime;
			payment.ammount = bundle.price;
			dataobj.payments.Add(payment);
		}

		// save is false, so creating a missing record here does not trigger its own save.
		BundleSaveDataObscured bundleDetails = GetBundleSaveDataById(bundle.id, false);
		bundleDetails.interface_bought_count++;
	}

	/// <summary>
	/// Adds only positive counters from bundle and bank records; e.g. bundle counts 2 and -1 plus a
	/// bank count of 3 give 5.
	/// </summary>
	public static int GetBoughtItemsCount()
	{
		int buy_count = 0;

		foreach (var item in dataobj.boughtBundles)
		{
			if (item.boughtCount > 0)
			{
				buy_count += item.boughtCount;
			}
		}

		foreach (var bank_item in dataobj.bought_bank_items)
		{
			if (bank_item.bought_count > 0)
			{
				buy_count += bank_item.bought_count;
			}
		}

		return buy_count;
	}
	/// <summary>
	/// Creates a zero-count record stamped with the server time when none exists; save controls
	/// whether the new record is saved at once.
	/// </summary>
	public static BundleSaveDataObscured GetBundleSaveDataById(int id, bool save = true)
	{
		BundleSaveDataObscured result = dataobj.boughtBundles.Find(x => x.id == id);
		if (result == null)
		{
			result = new BundleSaveDataObscured()
			{
				id = id,
				boughtCount = 0,
				bought_count_debug = 0,
				bought_count_stage = 0,
				wasBougntSomething = false,
				wasDestroyed = false,
				appearDate = UserDataStorage.serverNowTime
			}; ;
			dataobj.boughtBundles.Add(result);
			if (save)
			{
				UserDataStorage.SaveCurrentUserData();
			}
		}
		return result;
	}

	public static void UpdateBundleBought()
	{
		foreach (var item in dataobj.boughtBundles)
		{
			item.wasBougntSomething = true;
		}
	}

    /// <summary>
    /// Transaction ids that ApplyTicket has already consumed, so a repeated id is ignored.
    /// </summary>
    public static List<CodeStage.AntiCheat.ObscuredTypes.ObscuredString> TakenBillingTickets
	{
		get
		{
			return dataobj.tickets_taken_by_billing_id;
		}
		set
		{
			dataobj.tickets_taken_by_billing_id = value;
		}
	}

	
	/// <summary>
	/// The validated count uses the luck multiplier only while LuckyGems &gt; 0, and a multiplier
	/// of 0 falls back to the plain count; e.g. count 100 × 1.5 = 150. ApplyBankItem computes the
	/// granted amount separately, with rounding and the VIP multiplier.
	/// </summary>
	public static void ValidateBankItem(BankItemData bank_item)
	{
		Dictionary<string, object> map = new Dictionary<string, object>();
		int boughtCount = bank_item.count;
		float luckModificator = UserDataStorage.LuckyGems > 0 ? bank_item.luckyGemMultiplier : 1f;
		float bonus  = boughtCount;

		if (luckModificator != 0f)
		{
			bonus = luckModificator * boughtCount;
		}
		int bonus_count = (int)(bonus);


		
		map.Add("bank_item_id", bank_item.id.ToString());
		map.Add("bought_count", bonus_count.ToString());
		map.Add("bonus_item_id", bank_item.bonus_item_name);

		
		UserData userData = dataobj.user_data;

		JalviRo.ValidateAction(ActionType.BuyBankItem, userData, map);

		ApplyBankItem(bank_item);
	}

	public static void AddRevertableBankData(BankItemData bank_item, string purchaseId)
	{
		UserDataSaveModule.AddRevertableBank(bank_item, purchaseId);
	}

	/// <summary>
	/// One-day items also take the VIP bank multiplier; e.g. count 100 × luck 1.5 × VIP 1.2 rounds
	/// to 180.
	/// </summary>
	public static void ApplyBankItem(BankItemData bank_item)
	{
		float luckModificator = UserDataStorage.LuckyGems > 0 ? bank_item.luckyGemMultiplier : 1f;

		float buyNowModificator = bank_item.days == 1 ? VipDataHelper.GetBankMultiplier() : 1f;

		int bonus_count = Mathf.RoundToInt(bank_item.count * luckModificator * buyNowModificator);

		if (bank_item.type == ResourceType.GEMS)
		{
			JalviRo.changeGemsAddNew(GemsCommitReasons.BUY_ITEM, bank_item.name, bank_item.id.ToString(), bonus_count.ToString(), buyNowModificator.ToString());
		}

		UserDataStorage.ApplyResource(bank_item.type, bonus_count);

		// A lucky gem is spent only when one is held and the item's multiplier is above 1.
		if (luckModificator > 1f)
		{
			UserDataStorage.SpendResource(ResourceType.LUCKY_GEMS, 1);
		}

		if (bank_item.bonusReward != null)
		{
			UserDataStorage.ApplyReward(bank_item.bonusReward, true);
		}

		// An existing record gets its interface count raised; otherwise a record is created with a
		// count of 1.
		var bank_item_data = dataobj.bought_bank_items.Find(
			(BankItemSaveDataObscured obj) => (obj.id == bank_item.id));
		if (bank_item_data != null)
		{
			bank_item_data.interface_bought_count++;
		}
		else
		{
			bank_item_data = new BankItemSaveDataObscured(bank_item.id, 1);
			dataobj.bought_bank_items.Add(bank_item_data);
		}

		SavePaymentObscured payment = new SavePaymentObscured();
		payment.date = UserDataStorage.serverNowTime;
		payment.ammount = bank_item.price;
		dataobj.payments.Add(payment);

		UpdateBundleBought();
		if (bank_item.type == ResourceType.GEMS)
		{
			// Only gem items grant VIP points, equal to the rounded amount granted.
			UserDataStorage.vipPoints += bonus_count;
		}
	}

	/// <summary>
	/// Replays the oldest queued ticket after unblocking; ApplyTicket blocks again, so each call
	/// sends at most one request.
	/// </summary>
	public static void ReleaseTicketStep()
	{
		if (ticketsStack.Count == 0)
		{
			return;
		}

		ApplyTicket(ticketsStack[0].bankData, ticketsStack[0].transactionId, false);
		ticketsStack.RemoveAt(0);
	}

	public static void SetTicketBlocked(bool block)
	{
		ticketBlocked = block;
	}

	public static void ApplyTicket(BankItemData bankItem, string transactionId, bool strictIosTransactionId = false)
	{
        strictIosTransactionId = true;

        Debug.Log((bankItem != null ? bankItem.name : "null") + " " + transactionId);
		// Items lasting one day or less are not tickets, and an empty transaction id is ignored.
		if (bankItem == null || bankItem.days <= 1 || transactionId == string.Empty)
		{
			return;
		}

		if (TakenBillingTickets.FindAll(x => x == transactionId).Count != 0)
		{
			return;
		}

		// While a request is pending, the ticket is queued and handled later by ReleaseTicketStep.
		if (ticketBlocked)
		{
			TicketStackElement element = new TicketStackElement()
			{
				bankData = bankItem,
				transactionId = transactionId
			};

			ticketsStack.Add(element);
			return;
		}

		SetTicketBlocked(true);

		var provider = JalviRo.BillingProvider.Android;
		var token = "not_inited";

		// Empty delegates let the handlers below be combined with +=.
		if (OnTicketComplete == null)
			OnTicketComplete = () => { };

		if (OnTicketErrorComplete == null)
			OnTicketErrorComplete = () => { };

		var ticketsNow = UserDataBankModule.GetActiveTickets();
		// An active ticket is upgraded when its product's upgradeToLot equals this item's id.
		var oldTicket = ticketsNow.Find(x => BankDataHelper.GetBankItemByName(x.product_id).upgradeToLot == bankItem.id);
        

        if (oldTicket != null)
        {
			// The local ticket list is swapped first; prevTicket is kept so the error handler can
			// restore it.
			DailyTicketXml prevTicket = RemoveRemoteTicketData(oldTicket.transaction_id);
            AddRemoteTicketData(bankItem.name, bankItem.days - 1, transactionId);
            if (!strictIosTransactionId)
            {
                idToReplace = transactionId;
                JalviRo.TicketBilling.UpgradeIosTicket(OnIosTicketRecieved, bankItem.name, GameSettings.GetBundleIdentifier(),
                    transactionId, oldTicket.transaction_id);
            }
            else
            {
                JalviRo.UpgradeTicket(transactionId, oldTicket.transaction_id, bankItem.name, provider, token, LoginHelper.GetLoginId(LoginHelper.LoginUtils.LoginType.Local));
				// If the upgrade fails, the new ticket is removed and the previous one put back.
				OnTicketErrorComplete += () => { RemoveRemoteTicketData(transactionId); AddRemoteTicketData(prevTicket.product_id, prevTicket.tickets_left, prevTicket.transaction_id); };
			}           

        }
        else
        {
            if (!strictIosTransactionId)
            {
                idToReplace = transactionId;
                JalviRo.TicketBilling.CreateIosTicket(OnIosTicketRecieved, bankItem.name, GameSettings.GetBundleIdentifier(),
                    transactionId);
            }
            else
            {
                JalviRo.CreateTicket(transactionId, bankItem.name, provider, token, LoginHelper.GetLoginId(LoginHelper.LoginUtils.LoginType.Local));
				OnTicketErrorComplete += () => { RemoveRemoteTicketData(transactionId); };
			}

			// The stored ticket gets days - 1 left, e.g. a 30-day item stores 29.
			AddRemoteTicketData(bankItem.name, bankItem.days - 1, transactionId); 
        }
		
		foreach (var boost in bankItem.boosts)
		{
			BoostersDataHelper.ApplyBoost(boost);
		}

        // The transaction id is marked taken on both outcomes, so it is not applied again; the
        // success handler also saves.
        if (strictIosTransactionId)
        {
            OnTicketComplete += () => {
                TakenBillingTickets.Add(transactionId);
                UserDataStorage.SaveCurrentUserData(null, false,true);			
		};
            OnTicketErrorComplete += () => {
                TakenBillingTickets.Add(transactionId);
            };
        }
  	}

	/// <summary>
	/// Exactly one handler set runs, chosen by success; both are cleared, data is saved only on
	/// success, and the next queued ticket is released.
	/// </summary>
	public static void OnTicketOperationRecieved(bool success)
	{
		if (OnTicketComplete != null && success)
		{
			OnTicketComplete();
		}
		OnTicketComplete = null;

		if (OnTicketErrorComplete != null && !success)
		{
			OnTicketErrorComplete();
		}
		OnTicketErrorComplete = null;
        if (success)
        {
            UserDataStorage.SaveCurrentUserData();
        }
		SetTicketBlocked(false);
		ReleaseTicketStep();
	}

	/// <summary>
	/// The id is marked taken even on error; on success the ticket stored under idToReplace is
	/// renamed to the returned id.
	/// </summary>
	private static void OnIosTicketRecieved(JalviRo.GSErrorDescription operationResult, string transactionId)
	{
		var hasError = JalviRo.CheckForErrorRecieved(operationResult, "Ios ticket");
		TakenBillingTickets.Add(transactionId);

		if (!hasError)
		{
			ReplaceTransactionId(idToReplace, transactionId);
		}

		SetTicketBlocked(false);
	}

	/// <summary>
	/// Level boosts are reset, then reapplied once for each product behind an active ticket.
	/// </summary>
	public static void RecountTicketBoosts()
	{
		BoostersData.ResetLevelGold();
		BoostersData.ResetLevelPlayerExperience();
		BoostersData.ResetLevelMonsterExperience();

		List<DailyTicketXml> ticketsNow = UserDataBankModule.GetActiveTickets();
		foreach (var ticket in ticketsNow)
		{
			BankItemData product = BankDataHelper.GetBankItemByName(ticket.product_id);
			foreach (var boost in product.boosts)
			{
				BoostersDataHelper.ApplyBoost(boost);
			}
		}
	}

	public static bool HasBoughtBankItem()
	{
		return dataobj.HasBoughtBankItem();
	}

	/// <summary>
	/// Creates and stores a zero-count record when the id is missing.
	/// </summary>
	public static BankItemSaveDataObscured GetBankSaveData(int id)
	{
		var result = dataobj.bought_bank_items.Find((BankItemSaveDataObscured obj) => (obj.id == id));
		if(result == null)
		{
			result = new BankItemSaveDataObscured(id, 0);
			dataobj.bought_bank_items.Add(result);
		}
		return result;
	}

	/// <summary>
	/// With sumOfAll, adds the three stored counters; otherwise returns the interface count. A
	/// missing record gives 0, and a null item logs an error and returns 0.
	/// </summary>
	public static int GetBoughtCountByItem(BankItemData itemData, bool sumOfAll = false)
	{
		int result = 0;
		if (itemData != null)
		{
			var data = dataobj.bought_bank_items.Find(
			(BankItemSaveDataObscured obj) => (obj.id == itemData.id));

			if (data != null)
			{
				result = sumOfAll ? data.bought_count + data.bought_count_debug + data.bought_count_stage : data.interface_bought_count;
			}
		}
		else
		{
			Debug.LogError(
				string.Format("GetBoughtCountByItemName. BankItemData itemData == null"));
		}

		return result;
	}

	public static int GetBoughtBundlesCountById(int bundle_id)
	{
		int result = 0;
		
		var data = dataobj.boughtBundles.Find( x => x.id == bundle_id);
		if (data != null)
		{
			result = data.interface_bought_count;
		}
		return result;
	}

	
	/// <summary>
	/// True when the item has any recorded purchase and, for multi-day items, has no ticket or an
	/// inactive or used-up one; e.g. an active ticket with 5 left gives false.
	/// </summary>
	public static bool HasBoughtBankItem(int bank_item_id)
	{
		BankItemData bankItemData = BankDataHelper.GetBankItemById(bank_item_id);
		if (bankItemData == null)
			return false;

		var bankItemDatas = dataobj.bought_bank_items;
		var bankItemData1 = bankItemDatas.Find((obj) => (obj.id == bank_item_id));

		DailyTicketXml ticket = null;
		if (bankItemData.days > 1)
		{
			ticket = UserDataBankModule.GetTicketById(bankItemData.name);
		}

		var result = bankItemData1 != null && (bankItemData1.bought_count + bankItemData1.bought_count_debug + bankItemData1.bought_count_stage) > 0
			&& (ticket == null || (!ticket.active || ticket.tickets_left == 0));

		return result;
	}

	public static bool HasBoughtAnyBankItem()
	{
		return dataobj.bought_bank_items.Count > 0;
	}

	/// <summary>
	/// Tickets held only in memory, filled from remote data or by ApplyTicket.
	/// </summary>
	private static List<DailyTicketXml> RemoteTicketDatas = new List<DailyTicketXml>();
	/// <summary>
	/// Returns the first match or null and rebuilds the list without every entry carrying that
	/// transaction id.
	/// </summary>
	public static DailyTicketXml RemoveRemoteTicketData(string transaction)
	{
		var fnd = RemoteTicketDatas.Find(x => x.transaction_id == transaction);
		RemoteTicketDatas = RemoteTicketDatas.FindAll(x => x.transaction_id != transaction);
		return fnd;
	}

	/// <summary>
	/// A transaction id already stored is ignored; otherwise the active ticket is added and boosts
	/// are recounted.
	/// </summary>
	public static void AddRemoteTicketData(string id, int days, string transactionId)
	{
		if (RemoteTicketDatas.Find(x => x.transaction_id == transactionId) != null)
			return;

		var data = new DailyTicketXml()
		{
			product_id = id,
			tickets_left = days,
			transaction_id = transactionId,
			active = true
		};

		RemoteTicketDatas.Add(data);
		RecountTicketBoosts();
	}

	private static void ReplaceTransactionId(string prevTransactionId, string newTransactionId)
	{
		var ticket = RemoteTicketDatas.Find(x => x.transaction_id == prevTransactionId);
		ticket.transaction_id = newTransactionId;
	}

	/// <summary>
	/// Replaces stored tickets by product_id, unlike the other overload, which keys on transaction
	/// id, then recounts boosts once.
	/// </summary>
	public static void AddRemoteTicketData(DailyTicketXml[] tickets)
	{
		foreach (var ticket in tickets)
		{
			var t = ticket;
			var stored = RemoteTicketDatas.Find(x => x.product_id == t.product_id);
			if (stored != null)
				RemoteTicketDatas.Remove(stored);

			RemoteTicketDatas.Add(t);
		}

		RecountTicketBoosts();
	}

	public static List<DailyTicketXml> GetActiveTickets()
	{
		return RemoteTicketDatas.FindAll(x => x.active);
	}
	public static DailyTicketXml GetTicketById(string id)
	{
		return RemoteTicketDatas.Find(x => x.product_id == id);
	}

	public static void PurchaseOnWeb(string inapName, int lotId, float rubPrice, bool isBundle)
	{
		Debug.LogWarning("This is Not Web");
	}
	
}


public class UserDataGuildModule
{
	private static float lastDonationValue = 0;
    public static bool waitingForDonateCheck = false;
	private static NUserData dataobj { get { return NUserData.GetInstance(); } }

	public static Common.VoidDelegate onDonateChecked = null;

	/// <summary>
	/// Marks the donation as pending and requests the guild summary; the gem deduction happens only
	/// when onDonateChecked is invoked.
	/// </summary>
	public static void Donate(int count)
	{
		waitingForDonateCheck = true;
		JalviRo.GetPlayerGuildSummary();
		onDonateChecked = () =>
		{
			Common.VoidDelegate revertDonation = () =>
			{
				// Sent with a negative count when the commit fails.
				JalviRo.Donate(-count);
			};
			lastDonationValue = count;
			waitingForDonateCheck = false;
			// Local gems, the spent counter and the guild total change together, and
			// RevertDonation undoes all three.
			UserDataStorage.Gems -= count;
			dataobj.gemsSpentInGuild += count;
			JalviRo.Donate(count);
			JalviRo.AllGuildInfo.GetPlayerGuild(false).gems += count;
			JalviRo.onCommitFailed = revertDonation;
            UserDataStorage.SaveCurrentUserData(null, true);
			GuildWindow.instance.donateTab.Init();

			// Cleared so the donation callback runs at most once.
			onDonateChecked = null;
		};
	}

	/// <summary>
	/// Undoes the local effects of the last donation using lastDonationValue, then saves and
	/// refreshes the donate tab.
	/// </summary>
	public static void RevertDonation()
	{
		UserDataStorage.Gems += lastDonationValue;
		dataobj.gemsSpentInGuild -= lastDonationValue;
		JalviRo.AllGuildInfo.GetPlayerGuild(false).gems -= (int)lastDonationValue;
        UserDataStorage.SaveCurrentUserData(null, true);
		GuildWindow.instance.donateTab.Init();
	}
}
