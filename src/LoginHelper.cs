using UnityEngine;

/// <summary>
/// The player's sign-in. The local account is this device's own id; no social network signs
/// anyone in, so social logins fail and have no id.
/// </summary>
public static class LoginHelper
{
    public class LoginUtils
    {
        public enum LoginType
        {
            Local,
            Facebook,
            Twitter,
            GameCenter
        }
    }

    const string LOCAL_ID_KEY = "local_login_id";

    public static bool hasFacebookLogin = false;
    public static bool accountInited { get; private set; }
    public static string accountId { get; private set; }

    public static string GetLoginId(LoginUtils.LoginType type)
    {
        if (type != LoginUtils.LoginType.Local)
            return string.Empty;
        string id = PlayerPrefs.GetString(LOCAL_ID_KEY, string.Empty);
        if (string.IsNullOrEmpty(id))
        {
            id = System.Guid.NewGuid().ToString("N");
            PlayerPrefs.SetString(LOCAL_ID_KEY, id);
            PlayerPrefs.Save();
        }
        return id;
    }

    /// <summary>
    /// The local account is ready at once; a social network answers only once it has signed
    /// someone in, which never happens here.
    /// </summary>
    public static void TryInit(Common.VoidDelegate onInit, LoginUtils.LoginType type = LoginUtils.LoginType.Local)
    {
        if (type != LoginUtils.LoginType.Local)
        {
            Debug.Log("LoginHelper: " + type + " is not available");
            return;
        }
        accountId = GetLoginId(type);
        accountInited = true;
        Debug.Log("LoginHelper: local account " + accountId);
        if (onInit != null)
            onInit();
    }

    public static void TryLogin(Common.VoidDelegate onLogin, Common.VoidDelegate onFail = null, bool withUI = false, LoginUtils.LoginType type = LoginUtils.LoginType.Facebook)
    {
        if (type == LoginUtils.LoginType.Local)
        {
            TryInit(onLogin, type);
            return;
        }
        Debug.Log("LoginHelper: nobody is signed in to " + type);
        if (type == LoginUtils.LoginType.Facebook)
            hasFacebookLogin = false;
        if (onFail != null)
            onFail();
    }

    public static void Logout(LoginUtils.LoginType type)
    {
        if (type == LoginUtils.LoginType.Facebook)
            hasFacebookLogin = false;
    }
}
