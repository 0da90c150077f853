/*
 * Holds serializable per-user switches, all false by default, plus a server choice that defaults
 * to DEFAULT; GameSettingsOptons reads and writes each of them through forwarding properties.
 */
using System;
using UnityEngine;

[Serializable]
public class AdditionalGameSettingsOptions// это отдельные настройки для польхователей
{
    [SerializeField]
    public bool use_xsolla_payment_in_unity = false;

    [SerializeField]
    public bool run_standalone_local = false;

    [SerializeField]
    public bool load_only_from_resources = false;

    [SerializeField]
    public bool load_web_local = false;

    [SerializeField]
    public bool is_fake_user = false;

    [SerializeField]
    public serverUrls server_to_use = serverUrls.DEFAULT;
}
