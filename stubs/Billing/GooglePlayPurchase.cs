// Stand-in for the Google Play purchase records (the purchase history the game server returns):
// plain data read from JSON.

public class GooglePlayPurchase
{
    public class PurchaseResult
    {
        public int purchaseState = -1;
        public int consumptionState = -1;
    }

    public string transaction_id;
    public PurchaseResult result = new PurchaseResult();
}

public class GooglePlaySimplePurchase
{
    public string transaction_id;
    public string bundle_id;
}
