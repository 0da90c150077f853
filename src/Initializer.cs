using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using UnityEngine;

/// <summary>
/// The scene object that starts the game. It makes the UI roots and their cameras, keeps the
/// screen edges, runs the delayed procedures on the main loop, and drives the start: configs,
/// then the profile, then the intro for a new player or the map. In server play it starts the
/// JalviRo client and polls its results every frame.
/// </summary>
public class Initializer : MonoBehaviour
{
    public static Initializer instance { get; private set; }

    // Offline stand-ins for server data: fake friends and invites, and the fake tournament reward.
    public int fakeFriendsCount = 5;
    public int fakeInvitesCount = 3;
    public int old_league = 1;
    public int new_league = 2;
    public int place = 1;

    public static GameObject GUI_Root { get; private set; }
    public static GameObject Map_UI_Root { get; private set; }
    public static GameObject Battle_UI_Root { get; private set; }
    public static GameObject LoadingRoot { get; private set; }
    public static Camera UI_camera { get; private set; }
    public static Camera Map_Camera { get; private set; }
    public static Camera Battle_Camera { get; private set; }
    public static Transform TopLeft { get; private set; }
    public static Transform BottomRight { get; private set; }

    public static bool ShouldSkipServerErrorAfterUnpause { get; set; }
    public static string TimeTestString = string.Empty;
    const int TIME_TEST_STRING_MAX = 4000;

    static bool startQuitProcedureOnAppPause = true;
    static bool restartOnResume;

    class DelayedProcedure
    {
        public float time;
        public Common.VoidDelegate proc;
    }
    static readonly List<DelayedProcedure> delayed = new List<DelayedProcedure>();

    // The JalviRo results the network callbacks leave for the main loop.
    static readonly Action[] jalviRoPolls =
    {
        JalviRo.CheckForReadyToLoadStatic, JalviRo.CheckForUpdateConfigs, JalviRo.CheckForNeedPictureWindow,
        JalviRo.CheckForWebErrorRecieved, JalviRo.CheckForAccountUpdate, JalviRo.CheckForValidationResult,
        JalviRo.CheckForPurchasesHistoryResult, JalviRo.CheckForUpdateStaticContent, JalviRo.CheckForRecievedRewards,
        JalviRo.CheckForMatchesLogRecieved, JalviRo.CheckForTicketsRecieved, JalviRo.CheckForTicketOperationRecieved,
        JalviRo.CheckForPvP_OpponetsRecieved, JalviRo.CheckForSupportAnswered, JalviRo.CheckForAchievRecieved,
        JalviRo.CheckForGuildDonation, JalviRo.CheckForGuildStatus, JalviRo.CheckForFriendsAndInvites,
        JalviRo.CheckForGuildsRecieved, JalviRo.CheckForRatingsRecieved, JalviRo.CheckForLeagueRecieved,
        JalviRo.CheckPalPointsForFriendWarlord, JalviRo.CheckMigrationFinished
    };

    bool profileRequested;
    bool userLoadedHandled;
    int screenWidth;
    int screenHeight;
    float left, right, top, bottom;

    #region screen
    public float LeftScreenPos() { return left; }
    public float RightScreenPos() { return right; }
    public float TopScreenPos() { return top; }
    public float BottomScreenPos() { return bottom; }
    public float GetWorldWidth() { return right - left; }
    public float GetWorldHeight() { return top - bottom; }
    public Vector2 ScreenSize() { return new Vector2(GetWorldWidth(), GetWorldHeight()); }
    public Vector3 BottomRightPoint { get { return new Vector3(right, bottom, 0f); } }
    public Vector3 BottomCenterPoint { get { return new Vector3((left + right) / 2f, bottom, 0f); } }

    /// <summary>
    /// Reads the screen's edges through the UI camera and pins the corner anchors to them.
    /// </summary>
    void UpdateScreen()
    {
        screenWidth = Screen.width;
        screenHeight = Screen.height;
        foreach (Camera cam in new[] { UI_camera, Map_Camera, Battle_Camera })
        {
            cam.orthographic = true;
            cam.orthographicSize = screenHeight / 2f;
        }
        Vector3 min = UI_camera.ScreenToWorldPoint(new Vector3(0f, 0f, 0f));
        Vector3 max = UI_camera.ScreenToWorldPoint(new Vector3(screenWidth, screenHeight, 0f));
        left = min.x;
        bottom = min.y;
        right = max.x;
        top = max.y;
        TopLeft.position = new Vector3(left, top, TopLeft.position.z);
        BottomRight.position = new Vector3(right, bottom, BottomRight.position.z);
    }
    #endregion

    #region delayed procedures
    /// <summary>
    /// Runs proc once, on the main loop, when seconds have passed (on the next frame for 0 or less).
    /// </summary>
    public static void WaitForProcedure(float seconds, Common.VoidDelegate proc)
    {
        delayed.Add(new DelayedProcedure { time = Time.time + seconds, proc = proc });
    }

    /// <summary>
    /// Cancels every pending delayed procedure, whoever started it.
    /// </summary>
    public static void StopAllDelayedProcedures()
    {
        delayed.Clear();
    }

    static void RunDelayedProcedures()
    {
        foreach (DelayedProcedure d in delayed.ToArray())
        {
            if (d.time > Time.time || !delayed.Remove(d))
                continue;
            if (d.proc != null)
                d.proc();
        }
    }
    #endregion

    static GameObject LoadRoot(string name)
    {
        GameObject root = Instantiate(Resources.Load<GameObject>(name));
        root.name = name;
        return root;
    }

    void Awake()
    {
        instance = this;
        Debug.Log("Start: making the UI roots and cameras");
        GUI_Root = LoadRoot("GUI_Root");
        Map_UI_Root = LoadRoot("Map_UI_Root");
        Battle_UI_Root = LoadRoot("Battle_UI_Root");
        LoadingRoot = LoadRoot("LoadingRoot");
        // the other scene objects that the code finds by name
        foreach (string sceneObject in new[] { "SoundManager", "QuestProgressHandler", "BattleCamera", "Difficulty_TF" })
            LoadRoot(sceneObject);
        // the scene's listener that clears finished castle upgrades and researches (nothing looks it up)
        new GameObject("TowersListner").AddComponent<TowersListner>();
        // the scene's tip listener that runes, tip showers and their OnDestroy call through DescriptionListener.instance
        LoadRoot("DescriptionListener").AddComponent<DescriptionListener>();
        UI_camera = GUI_Root.transform.Find("Camera").GetComponent<Camera>();
        Map_Camera = Map_UI_Root.transform.Find("Camera").GetComponent<Camera>();
        Battle_Camera = Battle_UI_Root.transform.Find("Camera").GetComponent<Camera>();
        TopLeft = GUI_Root.transform.Find("TopLeft");
        BottomRight = GUI_Root.transform.Find("BottomRight");
        UpdateScreen();
        SetMap_UI_Active(false);
        RatingInfo.InitAllRatings();
    }

    void Start()
    {
        StartGame();
    }

    /// <summary>
    /// The start: loading screen, the local account, billing, then the configs (offline at once,
    /// in server play after JalviRo's version check and config update).
    /// </summary>
    void StartGame()
    {
        Debug.Log("Start: " + (GameSettings.USE_SERVER ? "server play" : "offline play"));
        profileRequested = false;
        userLoadedHandled = false;
        LoadingScreen.ShowLoading(true);
        LoginHelper.TryInit(null, LoginHelper.LoginUtils.LoginType.Local);
        BankManager.InitBilling();
        MapManager.instance.RecieveInitializerInited();
        if (GameSettings.USE_SERVER)
            JalviRo.Init();
        else
        {
            JalviRo.AllGuildInfo = new GuildInfoCashed(); // the empty guild cache JalviRo.Init makes
            XmlHelpersInitializer.instance.StartLoadAll();
        }
    }

    void Update()
    {
        RunDelayedProcedures();
        if (Screen.width != screenWidth || Screen.height != screenHeight)
        {
            UpdateScreen();
            foreach (WindowScript w in WindowManager.instance.windows.Values)
                w.ScreenChanged();
        }
        if (GameSettings.USE_SERVER)
        {
            foreach (Action poll in jalviRoPolls)
                poll();
        }
        if (!profileRequested && UserDataStorage.All_ConfigsXmlLoaded && LoginHelper.accountInited)
        {
            profileRequested = true;
            Debug.Log("Start: loading the profile");
            if (GameSettings.USE_SERVER)
                OfferProfileChoice();
            else
                NUserData.InitUserData();
        }
        if (profileRequested && !userLoadedHandled && UserDataStorage.User_Loaded)
        {
            userLoadedHandled = true;
            OnUserLoaded();
        }
    }

    /// <summary>
    /// Server play: when more than one of this device's logins (its own, a social network's) has a
    /// profile on the server, the player chooses which one to play, and another login's profile is
    /// taken into this account before the profile loads; with one login it loads at once.
    /// </summary>
    static void OfferProfileChoice()
    {
        var logins = new Dictionary<string, LoginHelper.LoginUtils.LoginType>();
        foreach (LoginHelper.LoginUtils.LoginType type in Enum.GetValues(typeof(LoginHelper.LoginUtils.LoginType)))
            if (!string.IsNullOrEmpty(LoginHelper.GetLoginId(type)))
                logins[LoginHelper.GetLoginId(type)] = type;
        if (logins.Count < 2)
        {
            JalviRo.CheckForReadyToLoadProfile();
            return;
        }
        JalviRo.ProfileIdManager.GetProfilePreview((result, previews) =>
        {
            if (previews.Count < 2)
            {
                JalviRo.CheckForReadyToLoadProfile();
                return;
            }
            ChooseAccountWindow.ShowAccountChoose(previews.ConvertAll(p => new ChooseAccountWindow.AccountChooseData
            {
                preview = p,
                type = AccountElement.AccountTypeFromLoginType(logins[p.deviceId])
            }), (id, data) =>
            {
                if (id == JalviRo.GetAccountId())
                    JalviRo.CheckForReadyToLoadProfile();
                else
#pragma warning disable 618
                    JalviRo.Migrate(id, JalviRo.CheckForReadyToLoadProfile, JalviRo.CheckForReadyToLoadProfile, true);
#pragma warning restore 618
            });
        }, new List<string>(logins.Keys));
    }

    /// <summary>
    /// The profile is in: the map learns of it, and a new player gets the intro, any other the map.
    /// </summary>
    void OnUserLoaded()
    {
        Debug.Log("Start: profile loaded");
        LoadingScreen.StopShowLoading();
        SetMap_UI_Active(true);
        MapManager.instance.UserLoaded();
        // the map's sectors are laid out with their data before any level starts (a new player's
        // first level finds its location there, FieldController.cs:458)
        MapManager.SetMapEnabled(true);
        MapWindow.GetAllRewards();
        if (GameSettings.USE_SERVER)
        {
            JalviRo.CheckForUnfinishedMatch();
            JalviRo.CheckUnlockedAndInitGuilds();
            JalviRo.CacheAllRatings();
            JalviRo.GetFriendsAndInvitesAndRequests();
            MapWindow.GetRevengeCount();
        }
        if (!UserDataStorage.LevelCompleted(MapLevelDataObscured.FirstLevel))
        {
            // A new player starts with the first start army of PlayerData.
            UserDataStorage.chooseZeroLevelArmy();
            WindowManager.instance.StartShowIntro();
        }
        else
        {
            WindowManager.ShowWindow(MapWindow.NAME);
        }
    }

    public static void SetMap_UI_Active(bool active)
    {
        Map_UI_Root.SetActive(active);
    }

    /// <summary>
    /// Starts the game again from its loading: windows, delayed procedures, the server client and
    /// the loaded profile are dropped first.
    /// </summary>
    public static void RestartGame()
    {
        Debug.Log("Restart");
        StopAllDelayedProcedures();
        WindowManager.HideAllWindows();
        if (GameSettings.USE_SERVER)
            JalviRo.ResetJalviRo();
        UserDataStorage.User_Loaded = false;
        UserDataStorage.All_ConfigsXmlLoaded = false;
        SetMap_UI_Active(false);
        instance.StartGame();
    }

    public static bool HasInternetConnection()
    {
        return NetworkInterface.GetIsNetworkAvailable();
    }

    /// <summary>
    /// While on (the default), coming back from a pause restarts the game; the store's own screens
    /// switch it off while they pause the app.
    /// </summary>
    public static void SetStartQuitProcedureOnAppPause(bool value)
    {
        startQuitProcedureOnAppPause = value;
    }

    void OnApplicationPause(bool pause)
    {
        JalviRo.RecieveApplicationPause(pause);
        if (pause)
        {
            restartOnResume = startQuitProcedureOnAppPause && UserDataStorage.User_Loaded;
            return;
        }
        ShouldSkipServerErrorAfterUnpause = true;
        if (restartOnResume)
        {
            restartOnResume = false;
            RestartGame();
        }
    }

    /// <summary>
    /// The timing text of the debug overlay: text replaces it or is added to it.
    /// </summary>
    public static void SetTimeTestString(string text, bool replace)
    {
        TimeTestString = replace ? text : TimeTestString + "\n" + text;
        if (TimeTestString.Length > TIME_TEST_STRING_MAX)
            TimeTestString = TimeTestString.Substring(TimeTestString.Length - TIME_TEST_STRING_MAX);
    }
}
