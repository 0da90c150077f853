/*
 * Builds and styles one row of a level-reward list from an UnlockItem. CreateItem instantiates the
 * cached prefab under a parent, stores the index as levelNumber and makes both panels transparent.
 * Init must run next, since it sets data and the lock icon state that SetItemFaded reads; it fills
 * labels and icons by unlock type and by whether the reward is locked or new. SetAlpha tweens both
 * panels to show or hide the row, and FirstAppear toggles its text labels. Child widgets are found
 * by path on first access and cached in fields.
 */
using System;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class NewLevelItem : MonoBehaviourExt {
	/// <summary>
	/// Colour used for faded or locked rows, from MyUtil.applyColorTint on white with 0.4.
	/// </summary>
	private static Color FADED_COLOR = MyUtil.applyColorTint(Color.white, .4f);
	private static Color NORMAL_COLOR = Color.white;

	private static GameObject _ItemPref;
	private static GameObject ItemPref {
		get {
			if(_ItemPref == null)
				_ItemPref = (GameObject) Resources.Load("Prefabs/NewLevelItem");
			return _ItemPref;
		}
	}

	private UILabel _ItemDescr_TF;
	/// <summary>
	/// Each widget getter finds its child by path once and keeps it; if the child is missing,
	/// GetComponent is called on null and throws at first use.
	/// </summary>
	private UILabel ItemDescr_TF {get{ if(_ItemDescr_TF == null){_ItemDescr_TF = transform.Find("ItemDescr_TF").GetComponent<UILabel>();} return _ItemDescr_TF;}}
	private UILabel _ItemLevel_TF;
	private UILabel ItemLevel_TF {get{if(_ItemLevel_TF == null){_ItemLevel_TF = transform.Find("ItemLevel_TF").GetComponent<UILabel>();} return _ItemLevel_TF;}}
	private UISprite _CheckImg;
	private UISprite CheckImg {get{if(_CheckImg == null){_CheckImg = transform.Find("CheckImg").GetComponent<UISprite>();} return _CheckImg;}}
	private UISprite _LockImg;
	private UISprite LockImg {get{if(_LockImg == null){_LockImg = transform.Find("LockImg").GetComponent<UISprite>();} return _LockImg;}}

	private UILabel _ItemCounter_TF;
	private UILabel ItemCounter_TF {get{if(_ItemCounter_TF == null){_ItemCounter_TF = transform.Find("NewLevelItemContainer/ItemCounter_TF").GetComponent<UILabel>();} return _ItemCounter_TF;}}
	private UISprite _ItemImage;
	private UISprite ItemImage {get{if(_ItemImage == null){_ItemImage = transform.Find("NewLevelItemContainer/ItemImage").GetComponent<UISprite>();} return _ItemImage;}}
	private UISprite _ItemImage_BG;	// хак для бесконечной энергии
	private UISprite ItemImage_BG {get{if(_ItemImage_BG == null){_ItemImage_BG = transform.Find("NewLevelItemContainer/ItemImage_BG").GetComponent<UISprite>();} return _ItemImage_BG;}}
	private UISprite _ItemImage_BG2;	// хак для бесконечной энергии
	private UISprite ItemImage_BG2 {get{if(_ItemImage_BG2 == null){_ItemImage_BG2 = transform.Find("NewLevelItemContainer/ItemImage_BG2").GetComponent<UISprite>();} return _ItemImage_BG2;}}

	// эффекты
	private UIPanel _bgPanel;
	private UIPanel bgPanel {get{if(_bgPanel == null){_bgPanel = transform.Find("NewLevelItemContainer/BG").GetComponent<UIPanel>();} return _bgPanel;}}
	private UISprite _frame;
	private UISprite frame {get{if(_frame == null){_frame = transform.Find("NewLevelItemContainer/BG/frame").GetComponent<UISprite>();} return _frame;}}
	private UISprite _frameLight;
	private UISprite frameLight {get{if(_frameLight == null){_frameLight = transform.Find("NewLevelItemContainer/BG/frameLight").GetComponent<UISprite>();} return _frameLight;}}
	private UISprite _Item_BG;
	private UISprite Item_BG {get{if(_Item_BG == null){_Item_BG = transform.Find("NewLevelItemContainer/BG/Item_BG").GetComponent<UISprite>();} return _Item_BG;}}

	private UILabel _Tile_TF;
	private UILabel Tile_TF {get{if(_Tile_TF == null){_Tile_TF = transform.Find("rowContainer/Tile_TF").GetComponent<UILabel>();} return _Tile_TF;}}
	private UISprite _tile1;
	private UISprite tile1 {get{if(_tile1 == null){_tile1 = transform.Find("rowContainer/tile1").GetComponent<UISprite>();} return _tile1;}}

	private UnlockItem data;
	private int _levelNumber;
	public int levelNumber { get {return _levelNumber;} private set {_levelNumber = value;} }

	public void Init(UnlockItem item_data, bool is_it_lock, bool is_it_new) {
		data = item_data;
		ItemDescr_TF.text = data.Description();
		// levelNumber is the index given to CreateItem, so that number replaces %lev% in the rank
		// text.
		ItemLevel_TF.text = Localization.instance.Get("#new_level_reward_rank").Replace("%lev%",levelNumber.ToString());
		// Reserve-column rewards show the tile row in place of the item image.
		if(data.type == UnlockItem.UnlockType.RESERVE_COLUMN) {
			transform.Find("rowContainer").gameObject.SetActive(true);
			ItemImage.enabled = false;
		} else {
			ItemImage.spriteName = data.GetSpriteName();
		}
		ItemImage_BG.enabled = false;
		ItemImage_BG2.enabled = false;

		var rewardQty = data.GetRewardQty();
		string qtyStr = string.Empty;
		// A quantity of zero or less leaves the counter blank; friend-count rewards get a leading
		// plus, so 5 shows as +5, other types as 5.
		if(rewardQty > 0) {
			qtyStr = data.type == UnlockItem.UnlockType.MAX_FRIENDS_COUNT ? "+" + rewardQty : rewardQty + string.Empty;
		}
		frameLight.enabled = false;
		ItemCounter_TF.text = qtyStr;
		// Unlocked and new rows get the highlighted frame, no check mark and scale 1; unlocked
		// older rows get the check mark; locked rows show the lock and hide the description.
		if(is_it_lock == false) {
			if(is_it_new) {
				frameLight.enabled = true;
				CheckImg.enabled = false;
				transform.localScale = new Vector3(1,1,1);
			} else {
				CheckImg.enabled = true;
			}
			LockImg.enabled = false;
		} else {
			CheckImg.enabled = false;
			LockImg.enabled = true;
			ItemDescr_TF.enabled = false;
		}
		// Gem rewards move the count into the description: counter 50 and description D become
		// "+50 D" with an empty counter.
		if(data.type == UnlockItem.UnlockType.REWARD && data.reward.Type == LevelReward.RewardType.GEMS) {
			ItemDescr_TF.text = "+" + ItemCounter_TF.text + " " + ItemDescr_TF.text;
			ItemCounter_TF.text = string.Empty;
		}
		// Energy rewards show the first background image; SetItemFaded later swaps between it and
		// the second one.
		if(data.type == UnlockItem.UnlockType.MAX_ENERGY) {
			ItemImage_BG.enabled = true;
		}
	}

	public static NewLevelItem CreateItem(Transform item_parent, Vector3 coords, int index) {
		GameObject obj = (GameObject) Instantiate(ItemPref);
		obj.transform.parent = item_parent;
		// z is always -1, whatever coords.z holds.
		obj.transform.localPosition = new Vector3(coords.x, coords.y, -1);
		obj.transform.localScale = ItemPref.transform.localScale;
		obj.name = "Item_" + index;
		NewLevelItem newItemObj = obj.GetComponent<NewLevelItem>();
		newItemObj.levelNumber = index;
		// Both the root panel and the BG panel start at alpha 0, so the row stays invisible until
		// SetAlpha raises it.
		newItemObj.GetComponent<UIPanel>().alpha = 0;
		newItemObj.bgPanel.alpha = 0;

		return newItemObj;
	}

	/// <summary>
	/// delay is passed to HOTween.To as the tween duration; onEnd is attached only to the BG panel
	/// tween.
	/// </summary>
	public void SetAlpha(float new_alpha, float delay = 0f, TweenDelegate.TweenCallback onEnd = null) {
		HOTween.To(GetComponent<UIPanel>(), delay, new TweenParms().Prop("alpha", new_alpha).Ease(EaseType.EaseInCubic));
		HOTween.To(bgPanel, delay, new TweenParms().Prop("alpha", new_alpha).Ease(EaseType.EaseInCubic).OnComplete(onEnd));
	}

	public void FirstAppear(bool state) {
		// скрыть/показать часть элемента
		ItemDescr_TF.enabled = state;
		ItemLevel_TF.enabled = state;
		ItemCounter_TF.enabled = state;
	}

	public void SetItemFaded(bool faded) {
		// A locked row is faded whatever the argument says.
		Color itemColor = faded || LockImg.enabled ? FADED_COLOR : NORMAL_COLOR;
		Item_BG.color = itemColor;
		frame.color = itemColor;
		ItemImage.color = itemColor;
		CheckImg.color = itemColor;
		LockImg.color = itemColor;

		// Energy rows swap the background sprite rather than tint it: BG2 when faded or locked, BG
		// otherwise.
		if(data.type == UnlockItem.UnlockType.MAX_ENERGY) {
			if(faded || LockImg.enabled) {
				ItemImage_BG.enabled = false;
				ItemImage_BG2.enabled = true;
			} else {
				ItemImage_BG.enabled = true;
				ItemImage_BG2.enabled = false;
			}
		}
	}
}
