/*
 * Groups serializable build-wide flags such as server use, cheats, tutorial and gold version. It
 * also exposes the per-user options of a nested AdditionalGameSettingsOptions instance through
 * forwarding properties, so both objects share the same storage for those values.
 */
using System;
using UnityEngine;

[Serializable]
public class GameSettingsOptons
{//настройки отдельные, возможно, для платформ и модификаций игры
    /// <summary>
    /// Two bundle identifier constants, one for the free build and one for the gold build; nothing
    /// in this class chooses between them.
    /// </summary>
    public const string BUNDLE_IDENTIFIER_FREE = "com.dorrevik.forgedgods";
    public const string BUNDLE_IDENTIFIER_GOLD = "com.dorrevik.forgedgodsgold";

    [SerializeField]
    public bool is_release_server = false;

    [SerializeField]
    public bool use_server = false;

    [SerializeField]
    public bool enable_cheats = false;

    [SerializeField]
    public bool define_xls_read = true;

    [SerializeField]
    public bool tutorial = false;

    [SerializeField]
    public bool is_gold_version = false;

    /// <summary>
    /// Starts as null and must be assigned before any property below is used, because each of them
    /// dereferences it directly and would throw a NullReferenceException.
    /// </summary>
    public AdditionalGameSettingsOptions AdditiomalOptions = null;

    /// <summary>
    /// Each property reads and writes the nested object's field with no copy, so a change made
    /// through either object is seen by the other. This one maps to load_only_from_resources
    /// despite its different name.
    /// </summary>
    public bool load_configs_from_resources { get { return AdditiomalOptions.load_only_from_resources; } set { AdditiomalOptions.load_only_from_resources = value; } }
    public bool load_web_local { get { return AdditiomalOptions.load_web_local; } set { AdditiomalOptions.load_web_local = value; } }
    public bool use_xsolla_payment_in_unity { get { return AdditiomalOptions.use_xsolla_payment_in_unity; } set { AdditiomalOptions.use_xsolla_payment_in_unity = value; } }
    public bool run_standalone_local { get { return AdditiomalOptions.run_standalone_local; } set { AdditiomalOptions.run_standalone_local = value; } }
    public serverUrls server_to_use { get { return AdditiomalOptions.server_to_use; }  set { AdditiomalOptions.server_to_use = value; } }
    public bool is_fake_user { get { return AdditiomalOptions.is_fake_user; } set { AdditiomalOptions.is_fake_user = value; } }

}
