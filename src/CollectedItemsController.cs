/*
 * Builds a horizontal strip of collectable items, with recipes, then chests, then sets, then
 * premium chests, and scrolls it with a Drag_Zoom slider. initItems removes every child except
 * Bg_Container, places each item 210 units after the previous one and sets the drag limits.
 * CollectIndex and MoveToIndex then tween the strip so a given item is in view, with or without
 * collecting it.
 */
using UnityEngine;
using System.Collections.Generic;

public class CollectedItemsController : MonoBehaviourExt
{	
	private float ITEMS_SHIFT = 200;
	private float ITEMS_GAP = 10;
	private float ITEMS_Y = -300;
	private float SLIDE_TIME = 0.5f;
	
	private static GameObject _ItemPref;
	private static GameObject ItemPref {
		get {
			if (_ItemPref == null) {
				_ItemPref = Resources.Load("Prefabs/CollectedItemPrefab") as GameObject;
			}
			return _ItemPref;
		}
	}
	
	private Drag_Zoom _Slider;
	public Drag_Zoom Slider {
		get {
			if (_Slider == null) {
				_Slider = GetComponent<Drag_Zoom>();
			}
			return _Slider;
		}
	}
	
	public List<CollectedItem> ItemsToCollect;
	
	public void CollectIndex(int index) {
		Common.VoidDelegate C = delegate() {
			// The loop runs at most once, collecting only the item at index when it exists.
			for (int i = index; i < index + 1 && i < ItemsToCollect.Count; ++i) {
				ItemsToCollect[i].Colect();
			}
		};
		// Collecting waits for the slide only when the strip is not already at this index's
		// position and the item's right half would reach past the screen's right edge; otherwise
		// it runs at once.
		if ((transform.localPosition.x != Slider.rightDragLimit - index * ITEMS_SHIFT)
		    && ((ItemsToCollect[index].transform.position.x + ITEMS_SHIFT/2) > Initializer.instance.RightScreenPos())) {
			Slider.TweenToPosition(Slider.rightDragLimit - (index - 3) * (ITEMS_SHIFT + ITEMS_GAP), SLIDE_TIME, Holoville.HOTween.EaseType.EaseInCubic, C);
		} else {
			C();
		}
	}
	
	public void MoveToIndex(int index) {
		// Each index is one 210-unit step left of the right limit, clamped at the left limit.
		// Example: index 2 targets rightDragLimit - 420.
		Slider.TweenToPosition(Mathf.Max(Slider.rightDragLimit - index * (ITEMS_SHIFT + ITEMS_GAP), Slider.leftDragLimit), SLIDE_TIME, Holoville.HOTween.EaseType.EaseInCubic, null);
	}
		
	public int GetFirstNonCollectedItem(int index = 0) {
		// Returns the first index at or after the given one that is uncollected and not a premium
		// chest; if none qualifies, it returns Count + 1, which lies outside the list.
		if(!ItemsToCollect[index].collected && ((ItemsToCollect[index].ItemType != CollectedItem.Type.PREMIUM_CHEST))) {
			return index;
		}
		if(ItemsToCollect.Count > index + 1) {
			return GetFirstNonCollectedItem(index + 1);
		} else {
			return ItemsToCollect.Count + 1;
		}
	}
	
	public void initItems(List<ChestData> chests, List<PremiumChestData> premiumChests, List<int> newMonsters, List<SetData> sets) {
		for (int i = transform.childCount - 1; i > -1; --i) {
			if (transform.GetChild(i).name != "Bg_Container") {
				Destroy(transform.GetChild(i).gameObject);
			}
		}
		
		ItemsToCollect = new List<CollectedItem>();
		int index = 0;
		for (int i = 0; i < newMonsters.Count; ++i) {
			ItemsToCollect.Add(createItem("recipe_" + i, new Vector3(i * (ITEMS_SHIFT + ITEMS_GAP), ITEMS_Y, 0), CollectedItem.Type.RECIPE, null, newMonsters[i], null));
		}
		
		index = newMonsters.Count;
		for (int i = 0; i < chests.Count; ++i) {
			ItemsToCollect.Add(createItem("chest_" + i, new Vector3((i + index) * (ITEMS_SHIFT + ITEMS_GAP), ITEMS_Y, 0), CollectedItem.Type.CHEST, chests[i]));
		}
		
		index = newMonsters.Count + chests.Count;
		for (int i = 0; i < sets.Count; ++i) {
			ItemsToCollect.Add(createItem("set_" + i, new Vector3((i + index) * (ITEMS_SHIFT + ITEMS_GAP), ITEMS_Y, 0), CollectedItem.Type.SET, null, -1, sets[i]));
		}	
		
		index = newMonsters.Count + chests.Count + sets.Count;
		for (int i = 0; i < premiumChests.Count; ++i) {
			ItemsToCollect.Add(createItem("premium_" + i, new Vector3((i + index) * (ITEMS_SHIFT + ITEMS_GAP), ITEMS_Y, 0), CollectedItem.Type.PREMIUM_CHEST, premiumChests[i]));
		}	
		
		
		
		index = newMonsters.Count + chests.Count + sets.Count + premiumChests.Count;
		// With fewer than four items, the strip is offset by -100 per item beyond the first (three
		// items give x = -200), and both limits equal that x, so it cannot be dragged.
		if (index < 4) {
			transform.localPosition = new Vector3((index - 1) * (-ITEMS_SHIFT / 2), -11, 0);
			Slider.rightDragLimit = Slider.leftDragLimit = transform.localPosition.x;
		} else {
			// With four or more, the left limit moves left by how far the last item lies beyond
			// the screen's right edge minus 105, clamped so it never passes the right limit. The
			// strip is then snapped to the right limit with zero duration.
			transform.localPosition = new Vector3(3 * (-ITEMS_SHIFT / 2), -11, 0);
			Slider.rightDragLimit = Slider.leftDragLimit = transform.localPosition.x;
			Slider.leftDragLimit -= ItemsToCollect[ItemsToCollect.Count - 1].transform.position.x - (Initializer.instance.RightScreenPos() - ITEMS_SHIFT/2 - ITEMS_GAP/2);
			if (Slider.leftDragLimit > Slider.rightDragLimit) {
				Slider.leftDragLimit = Slider.rightDragLimit;
			}
			Slider.Start();
			Slider.TweenToPosition(Slider.rightDragLimit, 0, Holoville.HOTween.EaseType.EaseInCubic, null);
		}	
	}
	
	private CollectedItem createItem(string name, Vector3 localPos, CollectedItem.Type type, ChestData chest = null, int recipe = -1, SetData setData = null) {
		
		GameObject newItem = Instantiate(ItemPref) as GameObject;
		
		newItem.transform.parent = transform;
		
		newItem.transform.localPosition = localPos;
		
		// Setting the parent keeps the world scale, so the prefab's local scale is copied back to
		// undo the parent's scaling.
		newItem.transform.localScale = ItemPref.transform.localScale;
		
		newItem.name = name;
		CollectedItem c = newItem.GetComponent<CollectedItem>();
		c.Init(type, chest, recipe, setData);
		
		return c;
	}
}
