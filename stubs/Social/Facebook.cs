// Stand-in for the Facebook SDK (Facebook.Unity): the SDK is never initialised here and nobody is
// signed in; purchases are logged nowhere.
namespace Facebook.Unity
{
    public static class FB
    {
        public static bool IsInitialized { get { return false; } }
        public static bool IsLoggedIn { get { return false; } }

        public static void LogPurchase(float logPurchase, string currency = null) { }
    }

    public interface IFacebook { }

    public interface IFacebookCallbackHandler { }

    public class AccessToken { }
}
