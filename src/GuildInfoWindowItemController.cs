/*
 * Builds a column of guild stat rows under a title, one row per ArchievementsGuildType value,
 * placed to the right of a separator position. Init runs once per instance: it updates items
 * already listed, sizes the drag collider, stores the separator and creates the title and rows.
 * The static helpers give each type its sprite name, its first and second values from
 * GuildInfoWindow.guildData, and its localized description with those values filled in.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GuildInfoWindowItemController : ElementSlider {

	public List<GuildInfoWindowItem> achieves = new List<GuildInfoWindowItem>();
	
	bool isInited;
	/// <summary>
	/// Static, so it is shared by every instance; creatBySubType reads it.
	/// </summary>
	public static float seperatorPosition;
	
	public static float START_SHIFT = -100;
	public static float GUILD_CONTAINER_SHIFT = -125;
	public static float EACH_ITEM_SHIFT = -50;

	static GameObject _achievPref;
	static GameObject achievPref {
		get {
			if (_achievPref == null) {
				_achievPref = (GameObject)Resources.Load("Prefabs/GuildInfoWindowItem");
			}
			return _achievPref;
		}
	}
	
	static GameObject _achievTytlePref;
	static GameObject achievTytlePref {
		get {
			if (_achievTytlePref == null) {
				_achievTytlePref = (GameObject)Resources.Load("Prefabs/PlayerInfoWindowItemsTytle");
			}
			return _achievTytlePref;
		}
	}

	public void Init(float seperatePos) {
		if (isInited) {
			return;
		}
		// Refreshes items already in the list; the collider height uses the count before
		// creatBySubType adds rows, and its center moves to half that height.
		updateItems();
		DragCollider.size = new Vector3(DragCollider.size.x, achieves.Count * PlayerInfoWindowItemController.EACH_ITEM_SHIFT - 400, DragCollider.size.z);
		DragCollider.center = new Vector3(DragCollider.center.x, DragCollider.size.y / 2, DragCollider.center.z);
		
		seperatorPosition = seperatePos;
		creatBySubType();


		isInited = true;
	}
	
	public void creatBySubType() {
		float containerWidth;
		float containerXpos;
		
		Vector3 holderR = Initializer.instance.BottomRightPoint;
		// Rows span from the separator to the screen's right edge, less 10.
		containerWidth = holderR.x - seperatorPosition - 10;
		
		GameObject tytlePrefab = (GameObject)Instantiate(achievTytlePref);
		tytlePrefab.transform.parent = this.transform;
		// Title and rows step 50 down for each item already listed: with an empty list, the title
		// sits at -150 and the rows at -225, -275 and so on. Their world x is then overridden,
		// which keeps the local y.
		tytlePrefab.transform.localPosition = new Vector3(0, -25 + GUILD_CONTAINER_SHIFT + EACH_ITEM_SHIFT * achieves.Count, 1);
		tytlePrefab.transform.position = new Vector3(seperatorPosition + containerWidth/2 - 95, tytlePrefab.transform.position.y, tytlePrefab.transform.position.z);
		tytlePrefab.name = "tytle";
		tytlePrefab.GetComponent<UILabel>().text = Localization.instance.Get("#guild_info_sub_type_title");
		
		containerXpos = seperatorPosition + 40f;
		
		// One row per enum value; calling this again appends another full set below.
		foreach(ArchievementsGuildType achType in Enum.GetValues(typeof(ArchievementsGuildType))) {
			GameObject newItem = (GameObject)Instantiate(achievPref);
			newItem.transform.parent = this.transform;
			newItem.transform.localPosition = new Vector3(0, START_SHIFT + GUILD_CONTAINER_SHIFT + EACH_ITEM_SHIFT * achieves.Count, 1);
			newItem.transform.position = new Vector3(containerXpos,newItem.transform.position.y , newItem.transform.position.z);
			newItem.name = "achieve_" + achType;
			
			GuildInfoWindowItem achItem = newItem.GetComponent<GuildInfoWindowItem>();
			achItem.InitAchieve(achType);
			achieves.Add(achItem);
		}
	}
	
	public void setToDefaultState() {
		foreach(GuildInfoWindowItem item in achieves) {
			item.Reset();
		}
	}
	
	public void updateItems() {
		foreach(GuildInfoWindowItem item in achieves) {
			item.UpdateItem();
		}
	}
	
	public static string getArchievSpriteByType(ArchievementsGuildType type) {
		// Types without a case get an empty sprite name.
		string spriteName = string.Empty;
		switch(type) {
		case ArchievementsGuildType.GUILDRANK:
			spriteName = "orden_2";//Ranks
			break;
		case ArchievementsGuildType.GUILDMEMBERS:
			spriteName = "all";
			break;
		case ArchievementsGuildType.GUILDOFFICERS:
			spriteName = "helm";
			break;
		case ArchievementsGuildType.GEMSINBANK:
			spriteName = "bank_icon";//Diamond
			break;
		case ArchievementsGuildType.GVGPOINTS:
			spriteName = "gorn";
			break;
		case ArchievementsGuildType.PLACEINSEASON:
			spriteName = "cup";
			break;
		}
		return spriteName;
	}
	
	public static int getArchievVal1ByType(ArchievementsGuildType type) {
		int res = 0;
		// Reads the guild shown by GuildInfoWindow, not any data held here; with none set, every
		// type gives 0. Place in season is stored zero-based and shown plus one.
		if (GuildInfoWindow.guildData == null) {
			return res;
		}
		switch(type) {
			case ArchievementsGuildType.GUILDRANK:
				res = GuildInfoWindow.guildData.level;
			break;
			case ArchievementsGuildType.GUILDMEMBERS:
				res = GuildInfoWindow.guildData.current_members;
			break;
			case ArchievementsGuildType.GUILDOFFICERS:
				res = GuildInfoWindow.guildData.current_officers;
			break;
			case ArchievementsGuildType.GEMSINBANK:
				res = GuildInfoWindow.guildData.gems;
			break;
			case ArchievementsGuildType.GVGPOINTS:
				res = GuildInfoWindow.guildData.points;
			break;
			case ArchievementsGuildType.PLACEINSEASON:
				res = GuildInfoWindow.guildData.position + 1;
			break;
		}
		
		return res;
	}
	
	public static int getArchievVal2ByType(ArchievementsGuildType type) {
		int res = 0;
		if (GuildInfoWindow.guildData == null) {
			return res;
		}
		// Only members and officers have a maximum; the other types give 0.
		switch(type) {
		case ArchievementsGuildType.GUILDMEMBERS:
			res = GuildInfoWindow.guildData.max_members;
		break;
		case ArchievementsGuildType.GUILDOFFICERS:
			res = GuildInfoWindow.guildData.max_officers;
		break;
		}
		return res;
	}
	
	public static string getArchievDescrByTypeAndVal(ArchievementsGuildType type, int val1 = 0, int val2 = 0) {
		// The key comes from the lowercased enum name, so GUILDMEMBERS gives
		// #achieve_guildmembers_descr; values of zero or below are shown as 0.
		string resString = "#achieve_" + type.ToString().ToLower() + "_descr";
		resString = Localization.instance.Get(resString);
		
		string val1String = val1 > 0 ? val1 + string.Empty : "0";
		string val2Sting = val2 > 0 ? val2 + string.Empty : "0";
		
		resString = resString.Replace("%val1%", val1String);
		resString = resString.Replace("%val2%", val2Sting);
		
		return resString;
		
	}
}
