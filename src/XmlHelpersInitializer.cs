using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

/// <summary>
/// Makes every config helper and loads all configs at the start. A config is a file
/// XML/&lt;name&gt;&lt;ext&gt; in Resources, or its newer copy from the server under
/// Application.persistentDataPath (unless configs load from Resources only).
/// </summary>
public class XmlHelpersInitializer
{
    public const string ConfigExt = ".xml";
    const string XLSX_EXT = ".xlsx";
    const string CONFIGS_FOLDER = "XML";

    public static readonly XmlHelpersInitializer instance = new XmlHelpersInitializer();

    public static bool Load_Only_From_Resources
    {
        get { return GameSettings.Options.load_configs_from_resources; }
    }

    static string ResourcesFolder { get { return Path.Combine(Application.dataPath, "Resources", CONFIGS_FOLDER); } }
    static string DeviceFolder { get { return Path.Combine(Application.persistentDataPath, CONFIGS_FOLDER); } }

    public static bool IsXlsxFile(string file_name)
    {
        return file_name.EndsWith(XLSX_EXT, StringComparison.OrdinalIgnoreCase);
    }

    public static string StripFromXlsxExt(string file_name)
    {
        return IsXlsxFile(file_name) ? file_name.Substring(0, file_name.Length - XLSX_EXT.Length) : file_name;
    }

    static string ExtOf(string config_name)
    {
        return config_name.StartsWith(LocalizationHelper.LOCALIZATION_FILE_NAME) ? LocalizationHelper.LOC_EXT : ConfigExt;
    }

    /// <summary>
    /// Config file name (with its extension) to its path; a device copy wins over Resources.
    /// </summary>
    static SortedDictionary<string, string> ConfigFilesOnHand()
    {
        SortedDictionary<string, string> files = new SortedDictionary<string, string>(StringComparer.Ordinal);
        List<string> folders = new List<string> { ResourcesFolder };
        if (!Load_Only_From_Resources)
            folders.Add(DeviceFolder);
        foreach (string folder in folders)
        {
            if (!Directory.Exists(folder))
                continue;
            foreach (string path in Directory.GetFiles(folder))
            {
                string file_name = Path.GetFileName(path);
                string ext = Path.GetExtension(file_name);
                if (ext == ConfigExt || ext == LocalizationHelper.LOC_EXT)
                    files[file_name] = path;
            }
        }
        return files;
    }

    public static List<string> LevelConfigsInStorage
    {
        get { return new List<string>(ConfigFilesOnHand().Keys).FindAll(f => f.Contains("Sector_")); }
    }

    public List<string> GetAllLevelsInfoConfigFiles()
    {
        List<string> names = new List<string>();
        foreach (string file_name in ConfigFilesOnHand().Keys)
            if (file_name.StartsWith(LevelInfoDataHelper.CONFIG_NAME_PREFIX))
                names.Add(Path.GetFileNameWithoutExtension(file_name));
        return names;
    }

    /// <summary>
    /// Config name and the MD5 of the copy on hand, for the server's update check.
    /// </summary>
    public static List<KeyValuePair<string, string>> Get_Configs_MD5_List()
    {
        List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
        using (MD5 md5 = MD5.Create())
        {
            foreach (KeyValuePair<string, string> file in ConfigFilesOnHand())
            {
                string hash = BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(file.Value))).Replace("-", string.Empty).ToLowerInvariant();
                list.Add(new KeyValuePair<string, string>(Path.GetFileNameWithoutExtension(file.Key), hash));
            }
        }
        return list;
    }

    /// <summary>
    /// Writes a config the server sent (gzip data) as the device copy, or deletes the device copy
    /// when the server marks the config as removed.
    /// </summary>
    public static void SaveUpdatedConfig(JalviRo.ConfigData config)
    {
        string path = Path.Combine(DeviceFolder, config.Name + ExtOf(config.Name));
        if (JalviRo.IsRemovedConfig(config))
        {
            File.Delete(path);
            return;
        }
        Directory.CreateDirectory(DeviceFolder);
        File.WriteAllBytes(path, Ionic.Zlib.GZipStream.UncompressBuffer(config.Data));
    }

    /// <summary>
    /// Makes every helper; each reads its config as it is made.
    /// </summary>
    public static void InitHandlersInstances()
    {
        new LocalizationHelper(true);
        new EffectsDataHelper(true);
        new MonsterGrowthHelper(true);
        new MonsterDataHelper(true);
        new PlayerDataHelper(true);
        new ItemsDataHelper(true);
        new BoostersDataHelper(true);
        new RunesDataHelper(true);
        new SetsDataHelper(true);
        new SkinDataHelper(true);
        new SummonDataHelper(true);
        new BankDataHelper(true);
        new UnlockItemsHelper(true);
        new UnlockTilesDataHelper(true);
        new StrenghtDataHelper(true);
        new LocationRowsHelper(true);
        NewLevelDataHelper.InitInstance();
        new LevelInfoDataHelper(true);
        new MapDialogDataHelper(true);
        new SpeechBubblesDataHelper(true);
        new TipsDataHelper(true);
        new TutorialDataHelper(true);
        new QuestDataHelper(true);
        new TrialeDataHelper(true);
        new RandomChestHelper(true);
        new InviteRewardMonstersHelper(true);
        new PvPRewardsDataHelper(true);
        new PvPMatchingDataHelper(true);
        new TournamentsDataHelper(true);
        new HolidayDataHelper(true);
        new RedeemDataHelper(true);
        new GuildsDataHelper(true);
        new GuildShopDataHelper(true);
        new GuildSectorDataHelper(true);
        new GuildCastleDataHelper(true);
        new GuildBossRaidsDataHelper(true);
        new GuildEchelonsRewardsDataHelper(true);
        new EchelonsDataHelper(true);
        new CastleBuildingsHelper(true);
        new DecorDataHelper(true);
        new ActionDataHelper(true);
        new BundleDataHelper(true);
        new VipDataHelper(true);
        new DayRewardDataHelper(true);
        new DialogDataHelper(true);
        new ChestOnMapHelper(true);
        new CampDataHelper(true);
        new ChatSmileyDataHelper(true);
        new ChatFilterDataHelper(true);
        new WarlordBuyDataHelper(true);
        new DlcDataHelper(true);
    }

    /// <summary>
    /// Loads every config: in server play after the server's config update, offline at once.
    /// </summary>
    public void StartLoadAll()
    {
        Debug.Log("Start: loading configs");
        if (GameSettings.USE_SERVER)
            JalviRo.InitStaticContent(LoadAllConfigs);
        else
            LoadAllConfigs();
    }

    void LoadAllConfigs()
    {
        InitHandlersInstances();
        UserDataStorage.All_ConfigsXmlLoaded = true;
        Debug.Log("Start: all configs loaded");
    }
}
