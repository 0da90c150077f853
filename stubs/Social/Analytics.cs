// Stand-in for the GameAnalytics (GA) and DevToDev (Dev2DevScript) SDKs: events are accepted and
// recorded nowhere.

public class GA
{
    public static readonly GA API = new GA();

    public readonly DesignEvents Design = new DesignEvents();
    public readonly BusinessEvents Business = new BusinessEvents();

    public class DesignEvents
    {
        public void NewEvent(string eventName) { }
        public void NewEvent(string eventName, float eventValue) { }
    }

    public class BusinessEvents
    {
        public void NewEvent(string eventName, string currency, int amount) { }
    }
}

public static class Dev2DevScript
{
    public static void InformInGamePurchase(string purchaseId, string purchaseType, int count, int price, string currency) { }
    public static void InformLevel(int level, bool isNew) { }
    public static void InformPayment(string orderId, string productId, float price, string currency) { }
}
