using System;
using UnityEngine;

public enum ServerBuildType
{
    DEV,
    STAGE,
    RELEASE
}

public enum serverUrls
{
    DEFAULT,
    STEAM,
    RBK
}

public enum WebBuildTypes
{
    KONGREGATE,
    ADDICT,
    IDNET,
    RBK,
    FORGAMER,
    ARMOR,
    FOGSITE,
    FBCANVAS
}

/// <summary>
/// Build-wide switches read by the game; the values come from the GameSettingsOptons it holds.
/// </summary>
public static class GameSettings
{
    public static GameSettingsOptons Options = new GameSettingsOptons { AdditiomalOptions = new AdditionalGameSettingsOptions() };

    public static WebBuildTypes usingWebBuildType = WebBuildTypes.KONGREGATE;

    public static bool EnableWakeUpButtons = true;

    public static bool USE_SERVER { get { return Options.use_server; } }
    public static bool USER_RELEASE_SERVER_URL { get { return Options.is_release_server; } }
    public static bool ENABLE_CHEATS_AND_5TH_ISLAND { get { return Options.enable_cheats; } }
    public static bool IS_GOLD_VERSION { get { return Options.is_gold_version; } }
    public static bool IS_FAKE_USER { get { return Options.is_fake_user; } }
    public static bool Use_xsolla_payment_in_unity { get { return Options.use_xsolla_payment_in_unity; } }

    public static string GetBundleIdentifier()
    {
        return IS_GOLD_VERSION ? GameSettingsOptons.BUNDLE_IDENTIFIER_GOLD : GameSettingsOptons.BUNDLE_IDENTIFIER_FREE;
    }

    /// <summary>
    /// A fake user plays under an id of its own, made once per run.
    /// </summary>
    public static string GetFakeAccountId()
    {
        return "fake_" + Guid.NewGuid().ToString("N");
    }

    public static void SetServerBuildType(ServerBuildType build_type)
    {
        JalviRo.Init_GS_URL(build_type);
    }
}
