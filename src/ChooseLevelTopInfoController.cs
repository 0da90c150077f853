/*
 * Fills a level's top info strip: a row of camp icons, a row of cave icons and one enchantment
 * icon, each found by child path and cached on first access. InitializeAll shows one camp slot per
 * camp and one cave slot per door, dims them, and lights them with check marks only when the level
 * is completed. It then writes "available/total" tooltips, moves the camp row, resizes both row
 * colliders for unused slots, and shows the enchantment only when there is short enchantment text.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChooseLevelTopInfoController : MonoBehaviourExt
{
	private Transform _campContainer;
	private Transform _caveContainer;
	private List<GameObject> _campItems;
	private List<GameObject> _campCheckItems;
	private List<UISprite> _campSpriteItems;
	private List<GameObject> _caveItems;
	private List<GameObject> _caveCheckItems;
	private List<UISprite> _caveSpriteItems;
	private UISprite _EnchSprite;
	private DescriptionShower _EnchDescr;
	private UILabel _EnchTF;

	/// <summary>
	/// Alpha for camp and cave icons of a level that is not yet completed; completed ones use 1.
	/// </summary>
	readonly float CONSTALPHA = 0.63f;

	private Transform campContainer {
		get {
			if(_campContainer == null) {
				_campContainer = transform.Find("Camps");
			}
			return _campContainer;
		}
	}

	private Transform caveContainer {
		get {
			if(_caveContainer == null) {
				_caveContainer = transform.Find("Caves");
			}
			return _caveContainer;
		}
	}

	/// <summary>
	/// Reading any of the three camp lists builds all three at once in initCampLists, so index j
	/// refers to the same slot in each list.
	/// </summary>
	private List<GameObject> campItems {
		get {
			if(_campItems == null)
				initCampLists();

			return _campItems;
		}
	}

	private List<GameObject> campCheckItems {
		get {
			if(_campCheckItems == null)
				initCampLists();

			return _campCheckItems;
		}
	}

	private List<UISprite> campSpriteItems {
		get {
			if(_campSpriteItems == null)
				initCampLists();

			return _campSpriteItems;
		}
	}

	/// <summary>
	/// Collects at most five slots, Camps/Camp_1 to Camps/Camp_5, and stops at the first missing
	/// one. Each slot found must have Check and Sprite children, or the null Find result throws.
	/// </summary>
	private void initCampLists() {
		_campItems = new List<GameObject>();
		_campCheckItems = new List<GameObject>();
		_campSpriteItems = new List<UISprite>();

		for(int i = 0; i < 5; i++) {
			Transform campTransform = transform.Find("Camps/Camp_" + (i + 1));

			if(campTransform != null) {
				_campItems.Add(campTransform.gameObject);
				_campCheckItems.Add(campTransform.Find("Check").gameObject);

				UISprite uisp = campTransform.Find("Sprite").GetComponent<UISprite>();
				_campSpriteItems.Add(uisp);
			}
			else
				break;
		}
	}

	private List<GameObject> caveItems {
		get {
			if(_caveItems == null)
				initCaveLists();

			return _caveItems;
		}
	}

	private List<GameObject> caveCheckItems {
		get {
			if(_caveCheckItems == null)
				initCaveLists();

			return _caveCheckItems;
		}
	}

	private List<UISprite> caveSpriteItems {
		get {
			if(_caveSpriteItems == null)
				initCaveLists();

			return _caveSpriteItems;
		}
	}

	private UISprite EnchSprite {
		get {
			if(_EnchSprite == null) {
				_EnchSprite = transform.Find("Enchantments/Ench_1/Sprite").GetComponent<UISprite>();
			}
			return _EnchSprite;
		}
	}

	private DescriptionShower EnchDescr {
		get {
			if(_EnchDescr == null) {
				_EnchDescr = EnchSprite.GetComponent<DescriptionShower>();
			}
			return _EnchDescr;
		}
	}

	private UILabel EnchTF {
		get {
			if(_EnchTF == null) {
				_EnchTF = transform.Find("Enchantments/Ench_1/LockLevel_TF").GetComponent<UILabel>();
			}
			return _EnchTF;
		}
	}

	/// <summary>
	/// Same scan as initCampLists, over Caves/Cave_1 to Caves/Cave_5.
	/// </summary>
	private void initCaveLists() {
		_caveItems = new List<GameObject>();
		_caveCheckItems = new List<GameObject>();
		_caveSpriteItems = new List<UISprite>();

		for(int i = 0; i < 5; i++) {
			Transform caveTransform = transform.Find("Caves/Cave_" + (i + 1));

			if(caveTransform != null) {
				_caveItems.Add(caveTransform.gameObject);
				_caveCheckItems.Add(caveTransform.Find("Check").gameObject);

				UISprite uisp = caveTransform.Find("Sprite").GetComponent<UISprite>();
				_caveSpriteItems.Add(uisp);
			}
			else
				break;
		}
	}

	public void InitializeAll(MapLevelDataObscured cur_level) {
		LevelInfoData linfo = LevelInfoDataHelper.GetLevelInfoData(cur_level);

		var dict1 = linfo.GetDoorsOnLevel();
		string caveDescr = Localization.instance.Get("#choose_level_cave_descr");
		string campDescr = Localization.instance.Get("#choose_level_camp_descr");
		int availableCamps = 0;
		int availableCaves = 0;
		List<int> dict2 = linfo.GetCampsOnLevel();
		List<int> doorLevels = new List<int>();
		foreach(int num in dict1.Keys)
			doorLevels.Add(num);

		// Loops over the slots, so slots beyond the level's camp count are turned off. The
		// completed branch below indexes by camp count instead, which needs the level to have no
		// more camps than slots.
		for(int j = 0; j < campItems.Count; j++) {
			campItems[j].SetActive(j < dict2.Count);
			campSpriteItems[j].alpha = CONSTALPHA;
			campCheckItems[j].SetActive(false);
		}

		for(int k = 0; k < caveItems.Count; k++) {
			caveItems[k].SetActive(k < dict1.Count);
			caveSpriteItems[k].alpha = CONSTALPHA;
			caveCheckItems[k].SetActive(false);
		}

		if(campContainer != null && dict2.Count != 0) {
			// Shifts the camp row left by 20 for each camp after the first; for example, three
			// camps place it at x = -40.
			campContainer.localPosition = new Vector3(-20f * (dict2.Count - 1), campContainer.localPosition.y, campContainer.localPosition.z);
		}

		// Progress is all or nothing: a completed level counts every camp and cave as available,
		// and otherwise both counts stay 0.
		if(UserDataStorage.LevelCompleted(cur_level)) {
			availableCamps = dict2.Count;
			availableCaves = dict1.Count;

			for(int m = 0; m < dict2.Count; m++) {
				campSpriteItems[m].alpha = 1f;
				campCheckItems[m].SetActive(true);
			}

			for(int n = 0; n < dict1.Count; n++) {
				caveSpriteItems[n].alpha = 1f;
				caveCheckItems[n].SetActive(true);
			}
		}

		var descr1 = campContainer.GetComponent<DescriptionShower>();
		descr1.tipString = campDescr + " " + availableCamps + "/" + dict2.Count;
		descr1.enabled = dict2.Count > 0;

		var descr2 = caveContainer.GetComponent<DescriptionShower>();
		descr2.tipString = caveDescr + " " + availableCaves + "/" + dict1.Count;
		descr2.enabled = dict1.Count > 0;

		var bc = caveContainer.GetComponent<BoxCollider>();
		// The cave collider shrinks with unused camp slots: 5 slots and 3 camps give center x 120
		// - 40 = 80 and width 250 - 80 = 170.
		bc.center = new Vector3(120f - 20f * (campSpriteItems.Count - dict2.Count), bc.center.y, bc.center.z);
		bc.size = new Vector3(250f - 40f * (campSpriteItems.Count - dict2.Count), bc.size.y, bc.size.z);

		var bc1 = campContainer.GetComponent<BoxCollider>();
		// The camp collider shrinks with unused cave slots: 5 slots and 1 door give center x 80 -
		// 80 = 0 and width 190 - 160 = 30.
		bc1.center = new Vector3(80f - 20f * (caveSpriteItems.Count - dict1.Count), bc1.center.y, bc1.center.z);
		bc1.size = new Vector3(190f - 40f * (caveSpriteItems.Count - dict1.Count), bc1.size.y, bc1.size.z);

		LevelInfoData currentLevel = LevelInfoDataHelper.GetLevelInfoData(cur_level);

		EnchSprite.spriteName = currentLevel.GetEnchSprite();
		EnchTF.text = currentLevel.GetShortEnchString();
		EnchDescr.tipString = currentLevel.GetEnchString();
		// The label, sprite and tooltip are enabled together, and only when the short enchantment
		// text is non-empty.
		var enableValue = EnchTF.text != string.Empty;
		EnchDescr.enabled = EnchTF.enabled = EnchSprite.enabled = enableValue;
	}
}
