/*
 * Drives the battle screen's item bar, a row of buy-slot tiles and the adaptive difficulty
 * numbers. BattleItemsController fills the fixed item slots from the user's unlocked battle items
 * and opens an overlay list of the remaining items. Only one overlay is open at a time, and a
 * shared full-screen collider closes it when tapped. Its two static Broadcast methods can run
 * before the bar exists: they set a flag, and Start replays them. BuySlotRow switches a
 * purchasable row between active and faded looks. DifficultyController turns army HP percent,
 * level progress and today's win count into hit, skill and enemy-stat factors that other code
 * reads from static fields.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleItemsController : MonoBehaviourExt
{
	private Vector3 normalPosition;

	private Vector3 hiddenPosition;

	/// <summary>
	/// Filled lazily by the instance getter, which also captures the resting position and a spot
	/// 300 units lower used to hide the bar.
	/// </summary>
	public static BattleItemsController _instance;

	private static GameObject _SelectItemPref;

	private static GameObject _FastItemPref;

	/// <summary>
	/// Set when BroadcastLevelStarted runs before the bar can be found, so Start repeats the call
	/// once the component is live.
	/// </summary>
	private static bool ItemsInitionRequired;

	private static bool BattlefieldWindowStartingRequired;

	private List<BattleItem> _BattleItems;

	private List<Slider> _BattleItemSelectSlider;

	private GameObject _FastItemsButton;

	private Transform _FastItemsArrow;

	private Transform _FastItemsContainer;

	private Transform _FastItemsContainerInners;

	private Transform _SelectItemsContainer;

	private Transform _SelectItemsContainerInners;

	private GameObject _SelectItemsCollider;

	private List<SelectItem> selectItems;

	private bool isItemSelectedShowing;

	/// <summary>
	/// Zero-based index of the slot whose item is being swapped; InitCurrentItem stores it as the
	/// one-based battle place changingItem + 1.
	/// </summary>
	private int changingItem;

	/// <summary>
	/// True while the fast-use list is open; ShowFastUsingItems flips it and the select overlay
	/// refuses to open while it is set.
	/// </summary>
	public bool fastShown;

	private static bool RETURN_IN_FUNCTION = true;

	public static BattleItemsController instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = WindowScriptCore<BattlefieldWindow>.instance.transform.Find("BottomCenter/BattleItems").GetComponent<BattleItemsController>();
				_instance.normalPosition = _instance.transform.localPosition;
				_instance.hiddenPosition = _instance.normalPosition + new Vector3(0f, -300f, 0f);
			}
			return _instance;
		}
	}

	private static GameObject SelectItemPref
	{
		get
		{
			if (_SelectItemPref == null)
			{
				_SelectItemPref = (GameObject)Resources.Load("Prefabs/SelectItem");
			}
			return _SelectItemPref;
		}
	}

	private static GameObject FastItemPref
	{
		get
		{
			if (_FastItemPref == null)
			{
				_FastItemPref = (GameObject)Resources.Load("Prefabs/FastUseItem");
			}
			return _FastItemPref;
		}
	}

	/// <summary>
	/// Built on first use from children named BattleItem1..BattleItemN, where N is the container's
	/// child count, so every child must follow that naming or Find returns null.
	/// </summary>
	private List<BattleItem> BattleItems
	{
		get
		{
			if (_BattleItems == null)
			{
				_BattleItems = new List<BattleItem>();
				Transform transform = this.transform.Find("BattleItemsContainer");
				for (int i = 1; i < transform.childCount + 1; i++)
				{
					_BattleItems.Add(transform.Find("BattleItem" + i).GetComponent<BattleItem>());
				}
			}
			return _BattleItems;
		}
	}

	/// <summary>
	/// Same slot naming as BattleItems, reading each slot's SelectOpenCollider slider, so index i
	/// here matches BattleItems[i].
	/// </summary>
	private List<Slider> BattleItemSelectSlider
	{
		get
		{
			if (_BattleItemSelectSlider == null)
			{
				_BattleItemSelectSlider = new List<Slider>();
				Transform transform = this.transform.Find("BattleItemsContainer");
				for (int i = 1; i <= transform.childCount; i++)
				{
					_BattleItemSelectSlider.Add(transform.Find("BattleItem" + i + "/SelectOpenCollider").GetComponent<Slider>());
				}
			}
			return _BattleItemSelectSlider;
		}
	}

	private GameObject FastItemsButton
	{
		get
		{
			if (_FastItemsButton == null)
			{
				_FastItemsButton = transform.Find("FastItemsButton").gameObject;
			}
			return _FastItemsButton;
		}
	}

	private Transform FastItemsArrow
	{
		get
		{
			if (_FastItemsArrow == null)
			{
				_FastItemsArrow = FastItemsButton.transform.Find("Arrow");
			}
			return _FastItemsArrow;
		}
	}

	private Transform FastItemsContainer
	{
		get
		{
			if (_FastItemsContainer == null)
			{
				_FastItemsContainer = transform.Find("FastItemsContainer");
			}
			return _FastItemsContainer;
		}
	}

	private Transform FastItemsContainerInners
	{
		get
		{
			if (_FastItemsContainerInners == null)
			{
				_FastItemsContainerInners = FastItemsContainer.Find("ItemsContainer");
			}
			return _FastItemsContainerInners;
		}
	}

	private Transform SelectItemsContainer
	{
		get
		{
			if (_SelectItemsContainer == null)
			{
				_SelectItemsContainer = transform.Find("SelectItemsContainer");
			}
			return _SelectItemsContainer;
		}
	}

	private Transform SelectItemsContainerInners
	{
		get
		{
			if (_SelectItemsContainerInners == null)
			{
				_SelectItemsContainerInners = SelectItemsContainer.Find("ItemsContainer");
			}
			return _SelectItemsContainerInners;
		}
	}

	private GameObject SelectItemsCollider
	{
		get
		{
			if (_SelectItemsCollider == null)
			{
				_SelectItemsCollider = transform.Find("SelectItemsCollider").gameObject;
			}
			return _SelectItemsCollider;
		}
	}

	/// <summary>
	/// False in multiplayer. In single player, the first and second map levels allow it only after
	/// the second level is completed, and every other level allows it.
	/// </summary>
	private bool ItemSelectingAllowed
	{
		get
		{
			bool inMultiplayer = FieldController.isMultiplayer || WindowScriptCore<TeamPanelWindow>.instance.currentFightState == TeamPanelWindow.FightState.MULTIPLAYER;
			bool onFirstLevel = !FieldController.isMultiplayer && WindowScriptCore<BattlefieldWindow>.instance.map_level == MapLevelDataObscured.FirstLevel;
			bool onSecondLevel = !FieldController.isMultiplayer && WindowScriptCore<BattlefieldWindow>.instance.map_level == MapLevelDataObscured.SecondLevel;
			bool secondLevelCompleted = UserDataStorage.LevelCompleted(MapLevelDataObscured.SecondLevel);
			return !inMultiplayer && (((!onFirstLevel && !onSecondLevel) || secondLevelCompleted) ? true : false);
		}
	}

	/// <summary>
	/// Sets up both item lists for a new level, or defers through ItemsInitionRequired when the bar
	/// is not there yet.
	/// </summary>
	public static void BroadcastLevelStarted()
	{
		if (instance == null)
		{
			ItemsInitionRequired = true;
			return;
		}
		instance.InitSelectItems();
		bool flag = UserDataStorage.InGuildRaidBossLevel;
		// Forces a full slot rebuild in guild raid boss levels, in multiplayer, and until the
		// second level is completed; otherwise InitBattleItems rebuilds only when a slot looks
		// empty or locked.
		instance.InitBattleItems(flag || FieldController.isMultiplayer || !UserDataStorage.LevelCompleted(MapLevelDataObscured.SecondLevel));
		ButtonEventListener.RemoveFunctionFromButton(instance.SelectItemsCollider);
		instance.SelectItemsCollider.SetActive(false);
		// The fast-use button shows only in single player outside raid boss levels, and only after
		// the unlock level is completed.
		bool flag2 = !FieldController.isMultiplayer && !flag;
		instance.FastItemsButton.SetActive(flag2 && UserDataStorage.LevelCompleted(MapLevelDataObscured.FAST_ITEMS_BUTTON_ENABLE_LEVEL));
	}

	/// <summary>
	/// Replays deferred broadcasts in the order window-shown, then level-started, and then wires
	/// the fast-use button to toggle its list.
	/// </summary>
	private void Start()
	{
		if (BattlefieldWindowStartingRequired)
		{
			BroadcastBattlefieldWindowShowed();
		}
		if (ItemsInitionRequired)
		{
			BroadcastLevelStarted();
		}
		ButtonEventListener.AddFunctionToButton(FastItemsButton, ShowFastUsingItems);
	}

	public static void SetBattleItemsActive(bool _active)
	{
		instance.transform.localPosition = (_active ? instance.normalPosition : instance.hiddenPosition);
	}

	/// <summary>
	/// Arms each slot's vertical slider so a swipe opens the select overlay for that slot, then
	/// closes the overlay and re-toggles the fast list if it was open, which closes it.
	/// </summary>
	public static void BroadcastBattlefieldWindowShowed()
	{
		if (instance == null)
		{
			BattlefieldWindowStartingRequired = true;
			return;
		}
		for (int i = 0; i < instance.BattleItemSelectSlider.Count; i++)
		{
			instance.BattleItemSelectSlider[i].activeSlider = true;
			instance.BattleItemSelectSlider[i].isYslider = true;
			// Copied per iteration so each delegate captures its own slot index rather than the
			// shared loop variable.
			int id = i;
			instance.BattleItemSelectSlider[i].InitSlider(delegate
			{
				instance.ShowSelectItems(id);
			}, null);
			instance.BattleItemSelectSlider[i].mouseDown = false;
		}
		instance.HideSelectItems();
		if (instance.fastShown)
		{
			instance.ShowFastUsingItems();
		}
	}

	/// <summary>
	/// Returns the world position of the slot holding item_id, falling back to the fast-use button
	/// when no fixed slot holds it.
	/// </summary>
	public Vector3 GetBattleItemPosition(int item_id)
	{
		for (int i = 0; i < BattleItems.Count; i++)
		{
			if (BattleItems[i].Data != null && BattleItems[i].Data.item_id == item_id)
			{
				return BattleItems[i].transform.position;
			}
		}
		return FastItemsButton.transform.position;
	}

	/// <summary>
	/// Hides the fast-use button and, if its list is open, toggles it shut so no list stays up
	/// after the level ends.
	/// </summary>
	public void LevelCompleteLock()
	{
		FastItemsButton.SetActive(false);
		if (fastShown)
		{
			ShowFastUsingItems();
		}
	}

	public void SetItemsBlocked(bool blocked)
	{
		using (List<BattleItem>.Enumerator enumerator = BattleItems.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				enumerator.Current.SetUsingBlocked(blocked);
			}
		}
	}

	public void SetBattleItemsEnabled(bool enabled)
	{
		using (List<BattleItem>.Enumerator enumerator = BattleItems.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				enumerator.Current.SetColliderEnabled(enabled);
			}
		}
	}

	/// <summary>
	/// Closes the select overlay. It releases the shared collider, moves the container down to y =
	/// -100, restores the slot being changed to usable if it holds a typed item, and re-enables
	/// monster movement.
	/// </summary>
	public void HideSelectItems()
	{
		ButtonEventListener.RemoveFunctionFromButton(SelectItemsCollider);
		SelectItemsCollider.SetActive(false);
		SelectItemsContainer.localPosition = new Vector3(0f, -100f, 0f);
		// The bounds check covers changingItem when it is out of range of BattleItems, for example
		// when no slots exist.
		if (changingItem < BattleItems.Count && BattleItems[changingItem].Data != null && BattleItems[changingItem].Data.Type != ItemData.ItemType.NO_TYPE)
		{
			BattleItems[changingItem].State = BattleItem.BattleItemState.CAN_USE;
			BattleItems[changingItem].FireVisualInition();
		}
		if (changingItem < BattleItems.Count) BattleItems[changingItem].SetButtonEnabled(true);
		MoveMonstersController.SetMoveEnabled(true);
		isItemSelectedShowing = false;
	}

	/// <summary>
	/// Refreshes item data, rebuilds slots only if needed, and then makes every slot recount its
	/// item.
	/// </summary>
	public void UpdateBattleItems()
	{
		ItemsDataHelper.CheckForPatch();
		InitBattleItems();
		for (int i = 0; i < BattleItems.Count; i++)
		{
			BattleItems[i].FireItemRecount();
		}
	}

	public void InitCurrentItem(ItemData item)
	{
		UserDataStorage.SetItemBattlePlace(item, changingItem + 1);
		BattleItems[changingItem].Data = item;
		BattleItems[changingItem].State = BattleItem.BattleItemState.CAN_USE;
		BattleItems[changingItem].FireVisualInition();
	}

	public void BounseTweenItems()
	{
		foreach (BattleItem battleItem in BattleItems)
		{
			battleItem.BounceItem();
		}
	}

	private void ShowSelectItems(int id)
	{
		if (RETURN_IN_FUNCTION)
		{
			return;
		}
		if (isItemSelectedShowing || !ItemSelectingAllowed || fastShown || !WindowScriptCore<BattlefieldWindow>.IsInstantiatedAndShown() || FieldController.JustWonLevel || WindowScriptCore<CaptureInfoWindow>.IsInstantiatedAndShown() || (FieldController.instance.Paused && !FieldController.instance.swipePaused))
		{
			return;
		}
		instance.changingItem = id;
		if (!InitSelectItems())
		{
			if (BattleItems[changingItem].Data.count <= 0)
			{
				BuyItemWindow.ShowBuyItemWindow(BattleItems[changingItem].Data, BattleItems[changingItem].FireItemRecount);
			}
			return;
		}
		MoveMonstersController.SetMoveEnabled(false);
		isItemSelectedShowing = true;
		ButtonEventListener.AddFunctionToButton(SelectItemsCollider, HideSelectItems);
		SelectItemsCollider.SetActive(true);
		BattleItems[changingItem].State = BattleItem.BattleItemState.EMPTY;
		BattleItems[changingItem].FireVisualInition();
		BattleItems[changingItem].SetButtonEnabled(false);
		SelectItemsContainer.localPosition = new Vector3(0f, 145f, 0f);
	}

	/// <summary>
	/// Toggles the fast-use list. If opening finds no items, the flag is flipped back and nothing
	/// visible changes, so the arrow's 180-degree turn happens only on a real toggle.
	/// </summary>
	private void ShowFastUsingItems()
	{
		if (WindowScriptCore<LevelCompletedWindow>.IsInstantiatedAndShown())
		{
			return;
		}
		fastShown = !fastShown;
		if (fastShown && !InitFastItems())
		{
			fastShown = !fastShown;
			return;
		}
		FastItemsArrow.Rotate(new Vector3(0f, 0f, 180f));
		if (fastShown)
		{
			HideSelectItems();
		}
		// Opening reuses the shared collider so that a tap outside calls this method again and
		// closes the list; closing removes that handler.
		SelectItemsCollider.SetActive(fastShown);
		if (fastShown)
		{
			ButtonEventListener.AddFunctionToButton(SelectItemsCollider, ShowFastUsingItems);
		}
		else
		{
			ButtonEventListener.RemoveFunctionFromButton(SelectItemsCollider);
		}
		// Shows the list at y = 145 or parks it at y = -100, the same two heights the select
		// overlay uses.
		FastItemsContainer.localPosition = new Vector3(0f, fastShown ? 145 : (-100), 0f);
	}

	/// <summary>
	/// Rebuilds the select overlay from unlocked battle items and returns false when there is
	/// nothing to offer.
	/// </summary>
	private bool InitSelectItems()
	{
		selectItems = new List<SelectItem>();
		for (int num = SelectItemsContainerInners.childCount - 1; num > -1; num--)
		{
			// Children are destroyed from the last index down so GetChild indices stay valid while
			// the loop runs.
			UnityEngine.Object.Destroy(SelectItemsContainerInners.GetChild(num).gameObject);
		}
		List<ItemData> list = UserDataStorage.AllUserItems.FindAll((ItemData obj) => obj.available_in_battle && obj.isUnlocked);
		// Drops items already held by other slots but keeps the slot being changed, so its own
		// item stays in the list.
		list = list.FindAll(delegate(ItemData obj)
		{
			bool flag = true;
			for (int j = 0; j < BattleItems.Count; j++)
			{
				flag = flag && (BattleItems[j].Data == null || obj.item_id != BattleItems[j].Data.item_id || changingItem == j);
			}
			return flag;
		});
		// No choice exists when the list is empty or holds only the item already in this slot, so
		// the caller gets false.
		if (list.Count <= 0 || (BattleItems[changingItem].Data != null && list.Count == 1 && list[0].item_id == BattleItems[changingItem].Data.item_id))
		{
			return false;
		}
		// Shifts the row left by 45 per extra item to offset the 90-unit spacing. With 3 items, x
		// becomes -90.5 and children sit at local 0, 90 and 180.
		SelectItemsContainerInners.position = new Vector3((list.Count - 1) * -45 - 0.5f, SelectItemsContainerInners.position.y, SelectItemsContainerInners.position.z);
		for (int i = 0; i < list.Count; i++)
		{
			SelectItem item = CreateSelectItem(SelectItemsContainerInners, new Vector3(i * 90, 0f, 0f), list[i]);
			selectItems.Add(item);
		}
		return true;
	}

	/// <summary>
	/// Assigns an item and a state to every fixed slot, but only when forced or when some slot has
	/// no data, a NO_TYPE item or a locked item.
	/// </summary>
	private void InitBattleItems(bool forceReset = false)
	{
		bool needsRebuild = false;
		for (int i = 0; i < BattleItems.Count; i++)
		{
			needsRebuild = needsRebuild || BattleItems[i].Data == null || BattleItems[i].Data.Type == ItemData.ItemType.NO_TYPE || !BattleItems[i].Data.isUnlocked;
		}
		needsRebuild = needsRebuild || forceReset;
		if (!needsRebuild)
		{
			return;
		}
		List<ItemData> list = UserDataStorage.AllUserItems.FindAll((ItemData obj) => obj.available_in_battle && obj.isUnlocked);
		List<ItemData> slotItems = new List<ItemData>();
		for (int j = 0; j < BattleItems.Count; j++)
		{
			// On the first map level, slots 0 and 1 take the fixed item ids 12 and 1. Every other
			// slot, and every slot on other levels, takes the item whose start_battle_position
			// equals the slot's one-based index.
			bool firstItem = j == 0 && UserDataStorage.currentLevel.mapLevel == MapLevelDataObscured.FirstLevel;
			bool secondItem = j == 1 && UserDataStorage.currentLevel.mapLevel == MapLevelDataObscured.FirstLevel;
			slotItems.Add(list.Find((ItemData obj) => (firstItem && obj.item_id == 12) || (secondItem && obj.item_id == 1) || (!firstItem && !secondItem && obj.start_battle_position == j + 1)));
		}
		for (int k = 0; k < BattleItems.Count; k++)
		{
			// A per-iteration copy so each slot's empty-state tap opens the overlay for that slot.
			int id = k;
			BattleItem.BattleItemSettings settings = new BattleItem.BattleItemSettings
			{
				EmptyStateDelegate = delegate
				{
					ShowSelectItems(id);
				}
			};
			BattleItems[k].Settings = settings;
			BattleItem.BattleItemState state;
			ItemData data = null;
			bool inGuildRaidBossLevel = UserDataStorage.InGuildRaidBossLevel;
			// Before the unlock level is completed, a slot counts as empty when it has no item or
			// its item count is zero.
			bool emptyBeforeUnlock = !UserDataStorage.LevelCompleted(MapLevelDataObscured.BattleItemsUnlockLevel) && (slotItems[k] == null || !(slotItems[k].count > 0));
			// In multiplayer or raid boss levels, lightning and resurrect items lock their slot.
			// Otherwise a stocked item becomes usable and its battle place is saved. A missing
			// item, or play before the unlock level, means locked, and the remaining case shows
			// the item as empty.
			if ((FieldController.isMultiplayer || inGuildRaidBossLevel) && slotItems[k] != null && (slotItems[k].Type == ItemData.ItemType.LIGHTNING || slotItems[k].Type == ItemData.ItemType.RESURRECT))
			{
				state = BattleItem.BattleItemState.LOCKED;
			}
			else if (slotItems[k] != null && !emptyBeforeUnlock)
			{
				UserDataStorage.SetItemBattlePlace(slotItems[k], k + 1);
				data = slotItems[k];
				state = BattleItem.BattleItemState.CAN_USE;
			}
			else if (slotItems[k] == null || !UserDataStorage.LevelCompleted(MapLevelDataObscured.BattleItemsUnlockLevel))
			{
				state = BattleItem.BattleItemState.LOCKED;
			}
			else
			{
				data = slotItems[k];
				state = BattleItem.BattleItemState.EMPTY;
			}
			BattleItems[k].State = state;
			BattleItems[k].Data = data;
			BattleItems[k].FireVisualInition();
		}
	}

	/// <summary>
	/// Like InitSelectItems, except that every item held by any fixed slot is excluded, and it
	/// fails only when nothing is left.
	/// </summary>
	private bool InitFastItems()
	{
		for (int num = FastItemsContainerInners.childCount - 1; num > -1; num--)
		{
			UnityEngine.Object.Destroy(FastItemsContainerInners.GetChild(num).gameObject);
		}
		List<ItemData> list = UserDataStorage.AllUserItems.FindAll((ItemData obj) => obj.available_in_battle && obj.isUnlocked);
		list = list.FindAll(delegate(ItemData obj)
		{
			bool flag = true;
			for (int j = 0; j < BattleItems.Count; j++)
			{
				flag = flag && (BattleItems[j].Data == null || obj.item_id != BattleItems[j].Data.item_id);
			}
			return flag;
		});
		if (list.Count <= 0)
		{
			return false;
		}
		FastItemsContainerInners.position = new Vector3((list.Count - 1) * -45 - 0.5f, FastItemsContainerInners.position.y, FastItemsContainerInners.position.z);
		for (int i = 0; i < list.Count; i++)
		{
			CreateFastItem(FastItemsContainerInners, new Vector3(i * 90, 0f, 0f), list[i]);
		}
		return true;
	}

	private SelectItem CreateSelectItem(Transform item_parent, Vector3 coords, ItemData i_data)
	{
		// Each spawned entry copies the prefab's scale, sits at z = -1 in front of its container,
		// and is named after its item id.
		GameObject obj = UnityEngine.Object.Instantiate(SelectItemPref);
		obj.transform.parent = item_parent;
		obj.transform.localPosition = new Vector3(coords.x, coords.y, -1f);
		obj.transform.localScale = SelectItemPref.transform.localScale;
		obj.name = "item_" + i_data.item_id;
		SelectItem component = obj.GetComponent<SelectItem>();
		component.initItem(i_data);
		return component;
	}

	/// <summary>
	/// Fast entries are BattleItem instances given default settings and set usable at once, with no
	/// empty-state handler.
	/// </summary>
	private void CreateFastItem(Transform parent, Vector3 localPosition, ItemData data)
	{
		GameObject gameObject = UnityEngine.Object.Instantiate(FastItemPref);
		gameObject.transform.parent = parent;
		gameObject.transform.localPosition = new Vector3(localPosition.x, localPosition.y, -1f);
		gameObject.transform.localScale = FastItemPref.transform.localScale;
		gameObject.name = "item_" + data.item_id;
		BattleItem component = gameObject.GetComponent<BattleItem>();
		component.Data = data;
		component.Settings = new BattleItem.BattleItemSettings();
		component.State = BattleItem.BattleItemState.CAN_USE;
		component.FireVisualInition();
	}
}
public class BuySlotRow : MonoBehaviourExt
{
	private Vector3 fadeStartPosition;

	private UISprite _fade;

	private GameObject _OfferLabel;

	private List<UISprite> _BuyTileDecor;

	private List<UISprite> _BuyTileImg;

	private List<UISprite> _BuyTileImgDub;

	/// <summary>
	/// First access also records the fade's starting local position, which SetBuyEnabled offsets
	/// from.
	/// </summary>
	private UISprite fade
	{
		get
		{
			if (_fade == null)
			{
				_fade = transform.Find("Fade").GetComponent<UISprite>();
				fadeStartPosition = _fade.transform.localPosition;
			}
			return _fade;
		}
	}

	private GameObject OfferLabel
	{
		get
		{
			if (_OfferLabel == null)
			{
				_OfferLabel = transform.Find("OfferLabel").gameObject;
			}
			return _OfferLabel;
		}
	}

	private List<UISprite> BuyTileDecor
	{
		get
		{
			if (_BuyTileDecor == null)
			{
				_BuyTileDecor = new List<UISprite>();
				for (int i = 1; i < 6; i++)
				{
					_BuyTileDecor.Add(transform.Find("BuyTile" + i + "/Decor").GetComponent<UISprite>());
				}
			}
			return _BuyTileDecor;
		}
	}

	private List<UISprite> BuyTileImg
	{
		get
		{
			if (_BuyTileImg == null)
			{
				_BuyTileImg = new List<UISprite>();
				for (int i = 1; i < 6; i++)
				{
					_BuyTileImg.Add(transform.Find("BuyTile" + i + "/Image").GetComponent<UISprite>());
				}
			}
			return _BuyTileImg;
		}
	}

	/// <summary>
	/// Collects the images of 2 fade rows with 5 tiles each, 10 sprites in all, listed row by row.
	/// </summary>
	private List<UISprite> BuyTileImgDub
	{
		get
		{
			if (_BuyTileImgDub == null)
			{
				_BuyTileImgDub = new List<UISprite>();
				for (int i = 1; i < 3; i++)
				{
					for (int j = 1; j < 6; j++)
					{
						_BuyTileImgDub.Add(transform.Find("fadeRow" + i + "/Tile" + j + "/Image").GetComponent<UISprite>());
					}
				}
			}
			return _BuyTileImgDub;
		}
	}

	/// <summary>
	/// Shows or hides the decor, and in both cases resets all 15 tile images to the castle tile
	/// sprite at native size. When disabled, the fade slides 99 units left and both the collider
	/// and the offer label go off.
	/// </summary>
	public void SetBuyEnabled(bool _enabled = true)
	{
		using (List<UISprite>.Enumerator enumerator = BuyTileDecor.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				enumerator.Current.enabled = _enabled;
			}
		}
		using (List<UISprite>.Enumerator enumerator2 = BuyTileImg.GetEnumerator())
		{
			while (enumerator2.MoveNext())
			{
				UISprite current2 = enumerator2.Current;
				current2.spriteName = DecorDataHelper.getTileByName("castle");
				current2.MakePixelPerfect();
			}
		}
		using (List<UISprite>.Enumerator enumerator3 = BuyTileImgDub.GetEnumerator())
		{
			while (enumerator3.MoveNext())
			{
				UISprite current3 = enumerator3.Current;
				current3.spriteName = DecorDataHelper.getTileByName("castle");
				current3.MakePixelPerfect();
			}
		}
		// The left side reads fade first, so the getter sets fadeStartPosition before the right
		// side uses it.
		fade.transform.localPosition = (_enabled ? fadeStartPosition : (fadeStartPosition + new Vector3(-99f, 0f, 0f)));
		GetComponent<BoxCollider>().enabled = _enabled;
		OfferLabel.GetComponent<UILabel>().enabled = _enabled;
	}

	private void OnEnable()
	{
		// The offer label shows only when a previous reserve price, for one column or many, is
		// above the current price.
		OfferLabel.SetActive(Constants.RESERVE_ONE_COLUMN_PREV_PRICE > Constants.RESERVE_ONE_COLUMN_PRICE || Constants.RESERVE_MANY_COLUMN_PREV_PRICE > Constants.RESERVE_MANY_COLUMN_PRICE);
	}

	/// <summary>
	/// Touches only the collider, leaving the visuals set by SetBuyEnabled as they are.
	/// </summary>
	public void SetBuyBlocked(bool blocked)
	{
		GetComponent<BoxCollider>().enabled = !blocked;
	}
}
public class DifficultyController
{
	/// <summary>
	/// Holds the last army HP percent read by UpdateDifficulty. The chance helpers and
	/// GetLevelForMonster use it, so they reflect the latest update.
	/// </summary>
	private static float Difficulty = 1f;

	private static float localDifficulty = 1f;

	public static float HitTankChance;

	public static float SkillChanceMult;

	private static UILabel _Difficulty_TF;

	/// <summary>
	/// Written by UpdateDifficulty; until then GetEnemyStatsMultiplier returns 0.
	/// </summary>
	private static bool canAdjustEnemiesStats;

	private static float HIT_TANK_DIFFICULTY => Constants.HIT_TANK_DIFFICULTY;

	private static float NO_HIT_TANK_DIFFICULTY => Constants.NO_HIT_TANK_DIFFICULTY;

	private static float MIN_SKILL_CHANCE_DIFFICULTY => Constants.MIN_SKILL_CHANCE_DIFFICULTY;

	private static float MIN_SKILL_CHANCE => Constants.MIN_SKILL_CHANCE;

	private static float MAX_SKILL_CHANCE_DIFFICULTY => Constants.MAX_SKILL_CHANCE_DIFFICULTY;

	private static float MAX_SKILL_CHANCE => Constants.MAX_SKILL_CHANCE;

	private static UILabel Difficulty_TF
	{
		get
		{
			if (_Difficulty_TF == null)
			{
				_Difficulty_TF = GameObject.Find("Difficulty_TF").GetComponent<UILabel>();
			}
			return _Difficulty_TF;
		}
	}

	/// <summary>
	/// Recomputes every factor, skipped once the level has ended. Stat adjustment applies only
	/// after the hard-stats level is completed, outside daily and guild sector levels, and on
	/// levels not yet completed.
	/// </summary>
	public static void UpdateDifficulty()
	{
		if (FieldController.LevelEnded)
		{
			return;
		}
		bool currentLevelCompleted = UserDataStorage.currentLevel != null && UserDataStorage.LevelCompleted(UserDataStorage.currentLevel.mapLevel);
		canAdjustEnemiesStats = (UserDataStorage.LevelCompleted(MapLevelDataObscured.HARD_ENEMY_STATS_LEVEL) && !UserDataStorage.InDailySectorLevel() && !UserDataStorage.InGuildSectorLevel() && !currentLevelCompleted);
		float levelProgress = FieldController.instance.level_progress;
		float armyHPProcent = UserDataStorage.GetArmyHPProcent();
		Difficulty = armyHPProcent;
		HitTankChance = GetHitTankChance();
		SkillChanceMult = GetSkillChanceMult();
		int todayWinsCount = UserDataStorage.GetTodayWinsCount();
		// Example: progress 0.5, HP 1.0 and no wins today give -2.2 + 0.5 + 2 = 0.3, which is then
		// clamped to the configured min and max.
		localDifficulty = -2.2f + levelProgress + Difficulty * 2f + (float)todayWinsCount * Constants.WINS_COUNT_DIFFICULTY_COEFF;
		localDifficulty = Mathf.Clamp(localDifficulty, Constants.MIN_ENEMY_STATS_COEFF, Constants.MAX_ENEMY_STATS_COEFF);
		float enemyStatsMultiplier = GetEnemyStatsMultiplier();
		// Writes the computed values and the constants behind them to the on-screen Difficulty_TF
		// label.
		Difficulty_TF.text = string.Concat("localDifficulty = ", localDifficulty, ", HP_Proc: ", Difficulty, " EnemiesStatsCoeff: ", UserDataStorage.EnemiesStatsCoeff, " ResultAttMult: ", enemyStatsMultiplier, ", day_wins_count ", todayWinsCount, "\n, HARD_ENEMY_STATS_PLUS: ", Constants.HARD_ENEMY_STATS_PLUS, ", EASY_ENEMY_STATS_MINUS: ", Constants.EASY_ENEMY_STATS_MINUS, ", max coeff: ", Constants.MAX_ENEMY_STATS_COEFF, ", min coeff: ", Constants.MIN_ENEMY_STATS_COEFF);
	}

	/// <summary>
	/// Returns 1 at or below HIT_TANK_DIFFICULTY and 0 at or above NO_HIT_TANK_DIFFICULTY. Between
	/// them it uses the line from (HIT, 1) to (NO_HIT, 0), so with bounds 0.3 and 0.7 a Difficulty
	/// of 0.5 gives 0.5.
	/// </summary>
	private static float GetHitTankChance()
	{
		if (Difficulty <= HIT_TANK_DIFFICULTY)
		{
			return 1f;
		}
		if (Difficulty >= NO_HIT_TANK_DIFFICULTY)
		{
			return 0f;
		}
		return MyUtil.GetYpointOnLine(new Vector2(HIT_TANK_DIFFICULTY, 1f), new Vector2(NO_HIT_TANK_DIFFICULTY, 0f), Difficulty);
	}

	/// <summary>
	/// Same clamp-then-line shape, running from MIN_SKILL_CHANCE to MAX_SKILL_CHANCE as Difficulty
	/// moves between its two thresholds.
	/// </summary>
	private static float GetSkillChanceMult()
	{
		if (Difficulty <= MIN_SKILL_CHANCE_DIFFICULTY)
		{
			return MIN_SKILL_CHANCE;
		}
		if (Difficulty >= MAX_SKILL_CHANCE_DIFFICULTY)
		{
			return MAX_SKILL_CHANCE;
		}
		return MyUtil.GetYpointOnLine(new Vector2(MIN_SKILL_CHANCE_DIFFICULTY, MIN_SKILL_CHANCE), new Vector2(MAX_SKILL_CHANCE_DIFFICULTY, MAX_SKILL_CHANCE), Difficulty);
	}

	/// <summary>
	/// Two stages. Level progress first sets a cap between max_level * MIN_LOC_LEV_COEFF and
	/// max_level, then HP percent picks a level between 1 and that cap.
	/// </summary>
	public static int GetLevelForMonster(int max_level)
	{
		float level_progress = FieldController.instance.level_progress;
		float level = 0f;
		float levelCap = 0f;
		float minLevelCap = (float)max_level * Constants.MIN_LOC_LEV_COEFF;
		if (level_progress >= Constants.MAX_LOC_LEV_PROGRESS)
		{
			levelCap = (float)max_level;
		}
		else if (level_progress <= Constants.MIN_LOC_LEV_PROGRESS)
		{
			levelCap = minLevelCap;
		}
		else
		{
			levelCap = MyUtil.GetYpointOnLine(new Vector2(Constants.MIN_LOC_LEV_PROGRESS, minLevelCap), new Vector2(Constants.MAX_LOC_LEV_PROGRESS, max_level), level_progress);
		}
		if (Difficulty >= Constants.MAX_LEV_HP_PROC)
		{
			level = levelCap;
		}
		else if (Difficulty <= Constants.MIN_LEV_HP_PROC)
		{
			level = 1f;
		}
		else
		{
			level = MyUtil.GetYpointOnLine(new Vector2(Constants.MIN_LEV_HP_PROC, 1f), new Vector2(Constants.MAX_LEV_HP_PROC, levelCap), Difficulty);
		}
		// The cast truncates, so a result of 4.9 becomes level 4.
		return (int)level;
	}

	/// <summary>
	/// Returns localDifficulty plus the user's stat coefficient only when the last update allowed
	/// adjustment; otherwise 0.
	/// </summary>
	public static float GetEnemyStatsMultiplier()
	{
		float result = 0f;
		if (canAdjustEnemiesStats)
		{
			result = localDifficulty + UserDataStorage.EnemiesStatsCoeff;
		}
		return result;
	}
}
