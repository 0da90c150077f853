/*
 * Shows a player's guild block with place, name, status and badge, or a no-guild label when Init
 * gets null. Init switches between the two views by whether data is present, then calls
 * setCurBage, which loads the badge prefab by name from Resources, falls back to Badge_No when the
 * load returns null, and replaces any badge shown before.
 */
using UnityEngine;
using System;

public class PlayerInfoWindowGuildItem : MonoBehaviourExt {
	public class PlayerInfowWindowGuildData {
		public string guld_name;
		public string guild_pref;
		public string guild_status;
		public string guild_place;
	}

	public UILabel GuildPlace_TF;
	public UILabel NoGuild_TF;
	public UILabel GuildName_TF;
	public UILabel GuildStatus_TF;
	public GameObject GuildInfo;
	public Transform BadgeContainer;
	private GameObject CurrentBadge;
    private PlayerInfowWindowGuildData curGuildData;

	public void Init(PlayerInfowWindowGuildData guildData = null) {
        curGuildData = guildData;

        bool isInGuild = curGuildData != null;
        NoGuild_TF.enabled = !isInGuild;
        GuildInfo.gameObject.SetActive(isInGuild);
        GuildPlace_TF.enabled = isInGuild;

		if(isInGuild) {
			// A place of "0" is shown as a dash.
			string place = curGuildData.guild_place == "0" ? "-" : curGuildData.guild_place;
			GuildPlace_TF.text = Localization.instance.Get("#player_info_window_guild_place").Replace("%val%", place);
    		GuildName_TF.text = Localization.instance.Get("#player_info_window_guild_name").Replace("%val%", curGuildData.guld_name);
    		GuildStatus_TF.text = Localization.instance.Get("#player_info_window_guild_status").Replace("%val%", curGuildData.guild_status);
            setCurBage(curGuildData.guild_pref);
		}
        else {
            setCurBage("Badge_No");
        }
	}

    private void setCurBage(string bageName) {
        GameObject prefab = (GameObject)Resources.Load("Prefabs/GuildBadgePrefabs/" + bageName);
        if(prefab == null) {
            UnityEngine.Debug.LogError("There is no prefab with such name!!!!! " + bageName);
            prefab = (GameObject)Resources.Load("Prefabs/GuildBadgePrefabs/Badge_No");
        }
        // If Badge_No is also missing, prefab stays null and instantiation fails here.
        GameObject item = Instantiate(prefab) as GameObject;
        item.transform.parent = BadgeContainer;
        item.transform.localPosition = prefab.transform.localPosition;
        item.transform.localScale = new Vector3(.5f,.5f,1f);
        item.name = "item_" + bageName;
        // The old badge is destroyed only after the new one is placed, so repeated Init calls
        // leave one badge under BadgeContainer.
        if(CurrentBadge != null)
            Destroy(CurrentBadge);
        CurrentBadge = item;
    }
}
