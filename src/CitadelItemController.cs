/*
 * Fills a citadel tower row with a description, a localized level string and a tower sprite
 * resized to the row's original height.
 */
using UnityEngine;

public class CitadelItemController : MonoBehaviourExt {
	private UILabel _TowerDescr;
	private UILabel _TowerLevel;
	private UISprite _ItemsIcon;
	
	private UILabel TowerDescr {
		get {
			if (_TowerDescr == null) {
				_TowerDescr = transform.Find("Label").GetComponent<UILabel>();
			}
			return _TowerDescr;
		}
	}	
	private UILabel TowerLevel {
		get {
			if (_TowerLevel == null) {
				_TowerLevel = transform.Find("TowerLevel").GetComponent<UILabel>();
			}
			return _TowerLevel;
		}
	}
	private UISprite ItemsIcon {
		get {
			if (_ItemsIcon == null) {
				_ItemsIcon = transform.Find("tower").GetComponent<UISprite>();
			}
			return _ItemsIcon;
		}
	}
		
	public void setUnlockTower (string tower_text, int tower_count, string tower_sprite) {
		
		transform.gameObject.SetActive(true);
		this.TowerDescr.text = tower_text;
		string levels_str = Localization.instance.Get("#castle_rom_level_" + tower_count);
		this.TowerLevel.text = levels_str;
		this.ItemsIcon.spriteName = tower_sprite;
		// The height from before MakePixelPerfect is kept, and the width is scaled by the same
		// ratio to keep the sprite's proportions. Example: height 100 and a native size of 50 by
		// 80 give k = 1.25, so the icon becomes 62.5 by 100.
		float item_height = this.ItemsIcon.transform.localScale.y;
		this.ItemsIcon.MakePixelPerfect();
		float sprite_height = this.ItemsIcon.transform.localScale.y;
		float k = item_height / sprite_height;
		this.ItemsIcon.transform.localScale = new Vector3(k*this.ItemsIcon.transform.localScale.x, item_height, this.ItemsIcon.transform.localScale.z);
	}
}
