/*
 * Connects Unibiller billing events to the game's bank and bundle items. InitBilling attaches the
 * static handlers once and starts Unibiller. onBillerReady stores the state; queued purchases are
 * applied and purchase history is requested only once that state is a success and user data is
 * loaded. A completed purchase goes to the matching visible shop or bundle UI element, else to the
 * stored item data, else into a queue until the user loads. AllPurchasesRecieved,
 * restoreItemsByDic and restoreBundlesByDic restore purchases by raising local bought counts to
 * match a history or server count.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class BankManager {
	/// <summary>
	/// Last state reported by onBillerReady. RecieveUserLoaded does nothing unless it is SUCCESS or
	/// SUCCESS_WITH_ERRORS.
	/// </summary>
	private static UnibillState _State;
	private static List<PurchasableItem> AllPurchasableItems = new List<PurchasableItem>();
	/// <summary>
	/// Holds purchases that completed while user data was not loaded. ApplyWaitingPurchasableItems
	/// drains and clears it.
	/// </summary>
	private static List<PurchasableItem> WaitingPurchasableItems = new List<PurchasableItem>();

	/// <summary>
	/// Keeps repeated InitBilling calls, such as from InitAgain, from subscribing each handler a
	/// second time.
	/// </summary>
	private static bool _listeners_inited = false;
	
	public static void InitBilling()
	{
		// Without the inventory resource, no handlers are attached and Unibiller is not
		// initialised.
		if (Resources.Load("unibillInventory.json") == null)
		{
			Debug.LogError("You must define your purchasable inventory within the inventory editor!");
			return;
		}

		if (!_listeners_inited)
		{
			Unibiller.onBillerReady += onBillerReady;
			Unibiller.onTransactionsRestored += onTransactionsRestored;
			Unibiller.onPurchaseRefunded += RecievePurchaseRefunded;
			Unibiller.onPurchaseCancelled += onCancelled;
			Unibiller.onPurchaseFailed += onFailed;
			Unibiller.onPurchaseCompleteEvent += onPurchased;
			Unibiller.onPurchaseDeferred += onDeferred;
			_listeners_inited = true;
		}
		
		Unibiller.Initialise();
		// Takes a fresh copy of the item list after Initialise, replacing the previous list on
		// each call.
		AllPurchasableItems = new List<PurchasableItem>(Unibiller.AllPurchasableItems);
	}
	
	private static void onBillerReady(UnibillState state)
	{
		_State = state;
		Debug.Log ("onBillerReady:" + state);
		List<UnibillError> errors = new List<UnibillError>(Unibiller.Errors);
		foreach (UnibillError i in errors)
		{
			Debug.LogError(i.ToString() + " - error");
		}

		// When Google Play billing is unavailable, statistics and the pending-purchase work are
		// skipped, but the state stored above is kept.
		if (errors.Contains(UnibillError.GOOGLEPLAY_BILLING_UNAVAILABLE))
		{
			Debug.LogError("UnibillError.GOOGLEPLAY_BILLING_UNAVAILABLE");
		}
		else
		{
			StatisticsHelper.InitStatistics(null);

			// If user data is already loaded, the pending work runs now. RecieveUserLoaded checks
			// the stored state itself, so calling it before billing is ready does nothing.
			if (UserDataStorage.User_Loaded)
			{
				RecieveUserLoaded();
			}
		}
	}
	
	public static void RecieveUserLoaded()
	{
		// Queued purchases are applied before the purchase history is requested.
		if (_State == UnibillState.SUCCESS || _State == UnibillState.SUCCESS_WITH_ERRORS)
		{
			ApplyWaitingPurchasableItems();
			CheckForIncompletedPurchases();
		}
	}
	
	private static void onTransactionsRestored(bool success)
	{
		Debug.Log("Transactions restored. success: " + success);
	}
	
	private static void onPurchased (PurchaseEvent e) 
	{
		Debug.Log("Purchase OK: " + e.PurchasedItem.Id);
		Debug.Log ("Receipt: " + e.Receipt);
		Debug.Log(string.Format("{0} has now been purchased {1} times.", e.PurchasedItem.name, Unibiller.GetPurchaseCount(e.PurchasedItem)));
		Debug.Log ("PurchasedItem.receipt " + e.PurchasedItem.receipt);

		OnItemBought(e.PurchasedItem);
	}
	
	private static void onCancelled( PurchasableItem item )
	{
		Debug.Log("Purchase cancelled: " + item.Id);

		OnItemCancelled(item.Id);
	}
	
	private static void onDeferred( PurchasableItem item )
	{
		Debug.Log ("Purchase deferred blud: " + item.Id);
	}
	
	private static void onFailed( PurchasableItem item )
	{
		Debug.Log ("Purchase failed: " + item.Id);

		OnItemFailedBought(item.Id);
	}

	public static void OnItemBought(PurchasableItem purchased_item)
	{
		Initializer.SetStartQuitProcedureOnAppPause(true);
		TryPurchaseItem(purchased_item);
	}

	static void setForStatisticOrderSpecialInfo(PurchasableItem purchased_item)
	{
	}

	static void TryPurchaseItem(PurchasableItem purchased_item)
	{
		setForStatisticOrderSpecialInfo(purchased_item);

		Dev2DevScript.InformPayment(purchased_item.orderId, purchased_item.Id, (float)(purchased_item.priceInLocalCurrency), purchased_item.isoCurrencySymbol);
		// Facebook logging needs both statistics and the SDK to be initialised. The Dev2Dev
		// payment report above is sent in every case.
		if (StatisticsHelper.STATISTIC_INITED && Facebook.Unity.FB.IsInitialized)
		{
			Facebook.Unity.FB.LogPurchase((float)(purchased_item.priceInLocalCurrency), purchased_item.isoCurrencySymbol);
		}

		// Routing order: a matching visible shop item comes first, then a matching visible bundle
		// element, then stored data if the user is loaded; otherwise the purchase is queued.
		// Example: with no window shown and no user loaded, the item goes into
		// WaitingPurchasableItems.
		if (WindowScriptCore<ShopWindow>.IsInstantiatedAndShown() && GetBankItemBySku(purchased_item.Id) != null)
		{
			PurchaseBankItem(purchased_item);
		}
		else if (WindowScriptCore<BundleWindow>.IsInstantiatedAndShown() && GetBundleElementBySku(purchased_item.Id) != null)
		{
			PurchaseBundleElement(purchased_item);
		}
		else if (UserDataStorage.User_Loaded)
		{
			PurchaseDataItem(purchased_item);
		}
		else
		{
			//ApplyWaitingPurchasableItems() will purchase it later
			WaitingPurchasableItems.Add(purchased_item);
		}
	}

	static void ApplyWaitingPurchasableItems()
	{
		Debug.Log ("BankManager ReceiveUserLoaded. WaitingPurchasableItems: " + WaitingPurchasableItems.Count);
		foreach(PurchasableItem i in WaitingPurchasableItems)
		{
			Debug.Log ("WaitingPurchasableItem: " + i.Id);
			PurchaseDataItem(i);
		}
		
		// Cleared after the foreach rather than inside it, because changing the list while
		// enumerating it would throw.
		WaitingPurchasableItems.Clear();
	}
	
	static void PurchaseBankItem(PurchasableItem purchased_item)
	{
		// Not null here, because TryPurchaseItem ran the same lookup before calling this method.
		BankItem bank_item = GetBankItemBySku(purchased_item.Id);

		Debug.Log("OnItemBought. receipt: " + purchased_item.Id + ", orderId: " + purchased_item.orderId);

		JalviRo.CheckPaymentReceipt(purchased_item);

		bank_item.Purchase(purchased_item.orderId);
	}

	static void PurchaseBundleElement(PurchasableItem purchased_item)
	{
		BundleElement bundle_element = GetBundleElementBySku(purchased_item.Id);
		
		Debug.Log("OnItemBought. receipt: " + purchased_item.Id + ", orderId: " + purchased_item.orderId);
		
		JalviRo.CheckPaymentReceipt(purchased_item);

		bundle_element.Purchase();
	}

	static void PurchaseDataItem(PurchasableItem purchased_item)
	{		
		// Bank item data is checked first, so an id that matches both a bank item and a bundle is
		// treated as a bank item.
		if (GetBankItemDataBySku(purchased_item.Id) != null)
		{
			BankItemData bank_item_data = GetBankItemDataBySku(purchased_item.Id);
			
			Debug.Log("OnItemBought. receipt: " + purchased_item.Id + ", orderId: " + purchased_item.orderId);
			
			JalviRo.CheckPaymentReceipt(purchased_item);
			
			bank_item_data.Purchase(purchased_item.orderId);
		}
		else if (GetBundleDataBySku(purchased_item.Id) != null)
		{
			BundleData bundle_item_data = GetBundleDataBySku(purchased_item.Id);
			
			Debug.Log("OnItemBought. receipt: " + purchased_item.Id + ", orderId: " + purchased_item.orderId);
			
			JalviRo.CheckPaymentReceipt(purchased_item);
			
			bundle_item_data.Purchase();
		}
		else
		{
			Debug.LogError("no such bank item data or bundle " + purchased_item.Id);
		}
	}

	public static void RecieveAllValidationsComplete(PurchasableItem purchased_item)
	{
		// Only handles bank item data. Bundle ids fall through to the error log.
		BankItemData bank_item_data = GetBankItemDataBySku(purchased_item.Id);
		if (bank_item_data != null)
		{
			Debug.Log("RecieveAllValidationsComplete. purchased_item: " + purchased_item.Id + ", orderId: " + purchased_item.orderId);

			bank_item_data.RecieveAllValidationsComplete();
		}
		else
		{
			Debug.LogError("no such bank item data" + purchased_item.Id);
		}
	}

	public static void AllPurchasesRecieved()
	{
		List<PurchaseData> purchaseHstoryTransactionsList = new List<PurchaseData>();
		// Each history entry is reduced to its transaction id and bundle id. RestoreItems then
		// uses the bundle id as a bank item name or a bundle sku.
		purchaseHstoryTransactionsList = new List<GooglePlaySimplePurchase>(JalviRo.purchasesHstory).ConvertAll(x => new PurchaseData { transaction_id = x.transaction_id, bundle_id = x.bundle_id });
		List<string> bankItemsPurchaseOrderListLongToShort = new List<string>();
		
		// Only bank items with days > 1 take part in the upgrade ordering.
		List<BankItemData> bankItemsLongToShort = BankDataHelper.BankItems.FindAll(x => x.days > 1);

		// Puts bi1 after bi2 when bi1 is reached by following bi2's upgradeToLot chain, and before
		// bi2 when the reverse holds. Example: if A upgrades to B, compare(A,B) walks A→B and
		// returns -1, so A is restored before B. Unrelated items return 0, and List.Sort may leave
		// them in any order.
		bankItemsLongToShort.Sort(delegate (BankItemData bi1, BankItemData bi2){
			BankItemData end = bi2;

			while(end != null)
			{
				if (end.name == bi1.name)
				{
					return 1;
				}

				end = BankDataHelper.GetBankItemById(end.upgradeToLot);
			}

			end = bi1;
			
			while(end != null)
			{
				if (end.name == bi2.name)
				{
					return -1;
				}
				
				end = BankDataHelper.GetBankItemById(end.upgradeToLot);
			}

			return 0;

		});

		bankItemsPurchaseOrderListLongToShort = bankItemsLongToShort.ConvertAll(x => x.name);

		Dictionary<string, List<PurchaseData>> purchaseHstoryTransactionsDict = new Dictionary<string, List<PurchaseData>>();

		// Groups transactions by bundle_id. Example: entries X, X, Y give X→2 transactions and
		// Y→1.
		foreach(PurchaseData purchase_item in purchaseHstoryTransactionsList)
		{
			if(!purchaseHstoryTransactionsDict.ContainsKey(purchase_item.bundle_id))
			{
				purchaseHstoryTransactionsDict.Add(purchase_item.bundle_id, new List<PurchaseData>());
			}
			
			purchaseHstoryTransactionsDict[purchase_item.bundle_id].Add(purchase_item);
		}

		// Ordered items are restored first and removed from the dictionary. The loop below then
		// handles only what is left: items with days ≤ 1, bundles and unknown ids.
		for (int i = 0; i < bankItemsPurchaseOrderListLongToShort.Count; i ++)
		{
			if(!purchaseHstoryTransactionsDict.ContainsKey(bankItemsPurchaseOrderListLongToShort[i]))
			{
				continue;
			}

			List<PurchaseData> item_transactions = purchaseHstoryTransactionsDict[bankItemsPurchaseOrderListLongToShort[i]];

			purchaseHstoryTransactionsDict.Remove(bankItemsPurchaseOrderListLongToShort[i]);

			RestoreItems(bankItemsPurchaseOrderListLongToShort[i], item_transactions);
		}

		foreach(KeyValuePair<string, List<PurchaseData>> purchase_item_pair in purchaseHstoryTransactionsDict)
		{
			RestoreItems(purchase_item_pair.Key, purchase_item_pair.Value);
		}

		// Whether to save depends on entries left after the ordered pass, not on whether anything
		// was applied.
		if(purchaseHstoryTransactionsDict.Count > 0)
		{
			UserDataStorage.SaveCurrentUserData();
		}
	}
	
	static void RestoreItems(string pId, List<PurchaseData> datas)
	{
		// Entries with an empty bundle id are skipped.
		if (pId == string.Empty)
		{
			return;
		}
		
		BankItemData bank_item_data = BankDataHelper.GetBankItemByName(pId);
		BundleData bundle_data = BundleDataHelper.GetBundleDataBySku(pId);

		if (bank_item_data != null)
		{
			int purchase_count = datas.Count;

			int bought_count = UserDataBankModule.GetBoughtCountByItem(bank_item_data, false);

			// Only the excess is applied. Example: 3 transactions and 2 bought gives one
			// ApplyBankItem call. If the bought count is equal or larger, nothing is added.
			int purchases_to_add = purchase_count - bought_count;

			// Collects transaction ids not yet in TakenBillingTickets. They are gathered before
			// any ApplyBankItem call below.
			List<string> transactionIDs = datas.FindAll(x => !UserDataBankModule.TakenBillingTickets.Contains(x.transaction_id)).ConvertAll(x => x.transaction_id);

			if(purchase_count > bought_count)
			{
				for(int i = 1; i <= purchases_to_add; i ++)
				{
					UserDataBankModule.ApplyBankItem(bank_item_data);
					bank_item_data.RecieveAllValidationsComplete();
				}
			}

			if(bank_item_data.days > 1  && transactionIDs.Count > 0)
			{
				// Applies tickets from the last history entry to the first, only for items with
				// days > 1.
				for (int i = transactionIDs.Count - 1; i> -1; i--)
				{
					UserDataBankModule.ApplyTicket(bank_item_data, transactionIDs[i]);
				}
			}
		}
		else if (bundle_data != null)
		{
			int purchase_count = datas.Count;
			
			// The bundle's bought count comes from its save data's interface_bought_count, cast to
			// int.
			int bought_count = (int)UserDataBankModule.GetBundleSaveDataById(bundle_data.id).interface_bought_count;

			int purchases_to_add = purchase_count - bought_count;
			
			if(purchase_count > bought_count)
			{
				for(int i = 1; i <= purchases_to_add; i ++)
				{					
					UserDataBankModule.ApplyBundleLot(bundle_data);
				}
			}
		}
	}

	/// <summary>
	/// Small record used to group history entries by bundle_id.
	/// </summary>
	private class PurchaseData
	{
		public string transaction_id;
		public string bundle_id;
	}

	public static void CheckForIncompletedPurchases()
	{
		Debug.Log ("CheckForIncompletedPurchases");
		// Xsolla payments are requested only when the setting is on. The full purchase history is
		// requested in every case.
		if (GameSettings.Use_xsolla_payment_in_unity)
		{
			JalviRo.GetXsollaPayments(LoginHelper.GetLoginId(LoginHelper.LoginUtils.LoginType.Local), ArmorAPI.xsollaProjectId);
		}
		JalviRo.GetAllPurchasesHistory ();
	}
	
	public static void ClearBoughtBankItems()
	{
		Unibiller.clearTransactions();
	}

	public static void OnItemFailedBought(string sku)
	{
		Initializer.SetStartQuitProcedureOnAppPause(true);
		// A bank UI item gets FailPurchase. A bundle element only re-enables buying through the
		// static canBuy flag. In either case the shop items' clickability is reset afterwards.
		BankItem bank_item = GetBankItemBySku(sku);
		
		if (bank_item != null)
		{
			Debug.LogWarning ("Failed to buy: Bank item " + sku);
			bank_item.FailPurchase();
		}
		else
		{
			BundleElement bundle_element = GetBundleElementBySku(sku);
			if (bundle_element != null)
			{
				BundleElement.canBuy = true;
			}
			else
			{
				Debug.LogError("no such bank item " + sku);
			}
		}

		WindowScriptCore<ShopWindow>.instance.bankWindow.itemsController.ResetClickability();
	}
	
	public static void OnItemCancelled(string sku)
	{
		Initializer.SetStartQuitProcedureOnAppPause(true);
		// Same handling as OnItemFailedBought, but a bank item gets CancelPurchase.
		BankItem bank_item = GetBankItemBySku(sku);
		
		if (bank_item != null)
		{
			Debug.LogWarning ("Purchase Cancelled: Bank item " + sku);
			bank_item.CancelPurchase();
		}
		else
		{
			BundleElement bundle_element = GetBundleElementBySku(sku);
			if (bundle_element != null)
			{
				BundleElement.canBuy = true;
			}
			else
			{
				Debug.LogError("no such bank item " + sku);
			}
		}

		WindowScriptCore<ShopWindow>.instance.bankWindow.itemsController.ResetClickability();
	}
	
	private static BankItem GetBankItemBySku(string sku)
	{
		string item_id = sku;
		
		BankItem res = null;
		
		List<BankItem> bank_items = WindowScriptCore<ShopWindow>.instance.bankWindow.itemsController.BankItems;
		
		// Matches on compareToSku and returns null when no shop item matches.
		res = bank_items.Find(b_item => b_item.compareToSku == item_id);
		
		return res;
	}
	
	private static BundleElement GetBundleElementBySku(string sku)
	{
		// Scans the bundle window's direct children from last to first, so the last matching child
		// wins. Children without a BundleElement are skipped.
		for (int i = WindowScriptCore<BundleWindow>.instance.transform.childCount - 1; i > -1; i--)
		{
			BundleElement bundle_element = WindowScriptCore<BundleWindow>.instance.transform.GetChild(i).GetComponent<BundleElement>();
			if (bundle_element != null && bundle_element.CheckSku(sku))
			{
				return bundle_element;
			}
		}
		
		return null;
	}

	private static BankItemData GetBankItemDataBySku(string sku)
	{
		return BankDataHelper.GetBankItemByName(sku);
	}

	private static BundleData GetBundleDataBySku(string sku)
	{
		return BundleDataHelper.GetBundleDataBySku(sku);
	}
	
	public static PurchasableItem GetPurchasableItemById(string item_id)
	{
		return Unibiller.GetPurchasableItemById(item_id);
	}
	
	public static void RestoreTransactions()
	{
		Debug.Log ("RestoreTransactions");
		Unibiller.restoreTransactions();
	}

	public static void ClearTransactions()
	{
		Debug.Log ("ClearTransactions");
		Unibiller.clearTransactions();
	}

	public static void InitAgain()
	{
		Debug.Log("Init Billing Again");
		InitBilling();
	}

	private static void RecievePurchaseRefunded(PurchasableItem obj)
	{
		Debug.Log ("RecievePurchaseRefunded " + obj.Id);
	}

	/// <summary>
	/// The server count for each bank item name is treated as a total, and only the excess over the
	/// local bought count is applied. Example: server 5 and local 3 gives two ApplyBankItem calls.
	/// </summary>
	public static void restoreItemsByDic(Dictionary<string,int> serverItemsWithCount)
	{
		bool purchases_applied = false;
		
		foreach(KeyValuePair<string,int> server_item in serverItemsWithCount)
		{
			BankItemData bank_item_data = BankDataHelper.GetBankItemByName(server_item.Key);

			if (bank_item_data == null)
			{
				Debug.LogError("!!!!cant find bank item with id" + server_item.Key);
			}
			else
			{
				int server_count = server_item.Value;
				
				int bought_count = UserDataBankModule.GetBoughtCountByItem(bank_item_data, false);
				
				int purchases_to_add = server_count - bought_count;
				
				if(server_count > bought_count)
				{
					for(int i = 1; i <= purchases_to_add; i ++)
					{	
						purchases_applied = true;
						Debug.Log("@@@@@@@@@apple ApplyBankItem!! " + bank_item_data.name);
						UserDataBankModule.ApplyBankItem(bank_item_data);
						bank_item_data.RecieveAllValidationsComplete();
					}
				}
			}
		}

		// Saves once after the loop, and only if at least one item was applied.
		if(purchases_applied)
		{
			//Apple IAP
			UserDataStorage.SaveCurrentUserData();
		}
	}
	
	public static void restoreBundlesByDic(Dictionary<string,int> serverBundlesWithCount)
	{
		// Uses the same top-up logic for bundles, reading the count from
		// GetBoughtBundlesCountById. This method does not save user data itself.
		foreach(KeyValuePair<string,int> server_item in serverBundlesWithCount)
		{
			BundleData bundle_data = BundleDataHelper.GetBundleDataBySku(server_item.Key);
			
			if (bundle_data == null)
			{
				Debug.LogError("!!!!cant find BundleData item with id " + server_item.Key);
			}
			else
			{
				int server_count = server_item.Value;
				
				int bought_count = UserDataBankModule.GetBoughtBundlesCountById(bundle_data.id);
				
				int purchases_to_add = server_count - bought_count;
				
				if(server_count > bought_count)
				{
					for(int i = 1; i <= purchases_to_add; i ++)
					{	
						Debug.Log("@@@@@@@@@apple restoreBundlesByDic!! " + bundle_data.priceInapp);
						UserDataBankModule.ApplyBundleLot(bundle_data);
					}
				}
			}
		}
	}
}
