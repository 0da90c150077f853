// Stand-in for the Unibill billing plug-in: the product list comes from Resources/unibillInventory.json;
// there is no store, so every purchase ends unpaid (failed) and restore finds nothing.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public enum UnibillState
{
    SUCCESS,
    SUCCESS_WITH_ERRORS
}

public enum UnibillError
{
    GOOGLEPLAY_BILLING_UNAVAILABLE
}

public class PurchasableItem
{
    [JsonProperty("id")] public string Id { get; private set; }
    [JsonProperty("name")] public string name { get; private set; }
    [JsonProperty("price")] public decimal priceInLocalCurrency { get; private set; }
    [JsonProperty("currency")] public string isoCurrencySymbol { get; private set; }
    [JsonProperty("localizedPrice")] public string localizedPriceString { get; private set; }
    public string orderId { get; set; }
    public string receipt { get; internal set; }
    public string signature { get; internal set; }
    public string originalJson { get; internal set; }

    // Valid once the store has given a price for the product.
    public bool IsValid { get { return !string.IsNullOrEmpty(localizedPriceString); } }
}

public class PurchaseEvent
{
    public PurchasableItem PurchasedItem { get; private set; }
    public string Receipt { get; private set; }

    internal PurchaseEvent(PurchasableItem item, string receipt)
    {
        PurchasedItem = item;
        Receipt = receipt;
    }
}

public static class Unibiller
{
    public static event Action<UnibillState> onBillerReady;
    public static event Action<bool> onTransactionsRestored;
    public static event Action<PurchasableItem> onPurchaseRefunded;
    public static event Action<PurchasableItem> onPurchaseCancelled;
    public static event Action<PurchasableItem> onPurchaseFailed;
    public static event Action<PurchaseEvent> onPurchaseCompleteEvent;
    public static event Action<PurchasableItem> onPurchaseDeferred;

    static PurchasableItem[] items = new PurchasableItem[0];
    static readonly Dictionary<string, int> purchaseCounts = new Dictionary<string, int>();

    public static PurchasableItem[] AllPurchasableItems { get { return items; } }
    /// <summary>
    /// Always empty in this stub, while Unibill lists here what went wrong as it started.
    /// </summary>
    public static UnibillError[] Errors { get { return new UnibillError[0]; } }

    class Inventory { public PurchasableItem[] items = new PurchasableItem[0]; }

    public static void Initialise()
    {
        TextAsset inventory = Resources.Load<TextAsset>("unibillInventory");
        if (inventory == null)
        {
            Debug.LogError("Unibill: Resources/unibillInventory.json not found");
            return;
        }
        items = JsonConvert.DeserializeObject<Inventory>(inventory.text).items;
        if (onBillerReady != null) onBillerReady(UnibillState.SUCCESS);
    }

    public static PurchasableItem GetPurchasableItemById(string id)
    {
        return Array.Find(items, x => x.Id == id);
    }

    public static int GetPurchaseCount(PurchasableItem item)
    {
        int count;
        return purchaseCounts.TryGetValue(item.Id, out count) ? count : 0;
    }

    // No store takes payment here: the purchase ends failed, unpaid.
    public static void initiatePurchase(string id, string developerPayload = "")
    {
        PurchasableItem item = GetPurchasableItemById(id);
        if (item == null)
        {
            Debug.LogError("Unibill: unknown product " + id);
            return;
        }
        if (onPurchaseFailed != null) onPurchaseFailed(item);
    }

    // Only a test calls this, to act as the store reporting a paid purchase.
    public static void CompletePurchaseForTest(string id, string orderId)
    {
        PurchasableItem item = GetPurchasableItemById(id);
        item.orderId = orderId;
        item.receipt = orderId;
        item.signature = string.Empty;
        item.originalJson = JsonConvert.SerializeObject(new { orderId, productId = id });
        purchaseCounts[id] = GetPurchaseCount(item) + 1;
        if (onPurchaseCompleteEvent != null) onPurchaseCompleteEvent(new PurchaseEvent(item, item.receipt));
    }

    public static void restoreTransactions()
    {
        // Reports success at once and restores no purchase, since nothing is kept between runs;
        // with Unibill a restore replays the store's purchases.
        if (onTransactionsRestored != null) onTransactionsRestored(true);
    }

    public static void clearTransactions()
    {
        purchaseCounts.Clear();
    }
}
