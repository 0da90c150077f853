/*
 * Scrolling vertical list of GuildElement rows built from a list of GuildInfoData. SetBorders must
 * run before Init: it measures a prefab row, stretches rows to the gap between the side borders
 * and stores the borders that Init and ResetElementSlider read. Rows are stacked downward from
 * TotalHeight, which is then passed to InitVerticalSlider as the scroll extent. A full Init
 * rebuilds every row and scrolls the first one to the top; a partial Init reuses existing rows,
 * trims or adds rows, and keeps the scroll offset.
 */
using System.Collections.Generic;
using UnityEngine;

public class GuildElementsController : ElementSlider {
	public GuildElement guildElementPrefab;
	
	List<GuildInfoData> GuildItemsData = new List<GuildInfoData>();
	List<GuildElement> GuildItems = new List<GuildElement>();
	
	const float POSITION_Z = -1;
	Vector3 initPosition = Vector3.zero;
	GuildElement.State elementState;
	//ELEMENTS METRICS
	float TotalHeight;
	float ItemWidth;
	const float STANDART_OFFSET_BETWEEN_ELEMENTS = -5;
	/// <summary>
	/// Static and shared by every instance; it stays 0 until SetBorders sets it.
	/// </summary>
	static float OffsetBetweenElements;
	Vector2 _StandartElementRectangle;
	public Vector2 RealElementRectangle;

	Transform TopBorder;
	Transform RightBorder;
	Transform LeftBorder;
	float BgWidthMult = 1f;

	Vector2 StandartElementRectangle {
		get {
			// Zero means not yet measured: a throwaway row is created off-screen under the GUI
			// root, its absolute widget bounds are read, and it is destroyed; after that the size
			// is cached.
			if (_StandartElementRectangle == Vector2.zero) {
				GuildElement elem = CreateFakeGuildElement();
				Vector3 size = NGUIMath.CalculateAbsoluteWidgetBounds(elem.transform).size;
				_StandartElementRectangle = new Vector2(size.x, size.y);
				Destroy(elem.gameObject);
			}
			return _StandartElementRectangle;
		}
	}

	public void SetBorders(Transform topBorder, Transform leftBorder, Transform rightBorder) {
		TopBorder = topBorder;
		LeftBorder = leftBorder;
		RightBorder = rightBorder;
		// Widths follow the border gap, heights do not: borders 600 apart and a 400-wide prefab
		// give BgWidthMult 1.5 and ItemWidth 600.
		float borderDist = Mathf.Abs(RightBorder.position.x - LeftBorder.position.x);
		float stndWidth = StandartElementRectangle.x;
		BgWidthMult = borderDist / stndWidth;
		OffsetBetweenElements = STANDART_OFFSET_BETWEEN_ELEMENTS;
		ItemWidth = stndWidth * BgWidthMult;
		RealElementRectangle = new Vector2(StandartElementRectangle.x * BgWidthMult, StandartElementRectangle.y);
	}

	public void SetElementOnTop(Transform curItemTransform) {
		RemoveSpringPanel();
		Vector3 itemPos = curItemTransform.position;
		// Moves the panel so the item's center sits half a row below the top border: top at 300,
		// row height 80 and item at 100 give a target of 260 and a shift of 160.
		float halfElementHeight = RealElementRectangle.y / 2;
		float middlePosY = TopBorder.position.y - halfElementHeight;
		float dist = middlePosY - itemPos.y;
		Vector3 shift = new Vector3(0, dist, 0);
		ShiftPanel(shift);
	}

	public void Init(List<GuildInfoData> items_data, GuildElement.State element_state, bool full_init = true) {
		elementState = element_state;
		// Captured before ResetElementSlider moves the list back to its start, so a partial init
		// can restore the scroll offset afterwards.
		Vector3 prevPosition = transform.localPosition;
		Vector3 topWorldBorderPos = TopBorder.position;
		Vector3 rightWorldBorderPos = Initializer.BottomRight.position;
		Vector3 topLocalBorderPos = transform.parent.InverseTransformPoint(topWorldBorderPos);
		Vector3 rightLocalBorderPos = transform.parent.InverseTransformPoint(rightWorldBorderPos);
		if (full_init) {
			RemoveAllItems();
		}
		// A new list holding the same items, so later removals leave the caller's list unchanged.
		GuildItemsData = items_data.ConvertAll(i => i);
		ResetElementSlider();
		if (full_init) {
			FillItems(GuildItemsData);
		} else {
			// Partial init rebinds existing rows in order; surplus rows are destroyed and their
			// height is taken off TotalHeight, and --i revisits the index that RemoveAt shifted.
			for(int i = 0; i < GuildItems.Count; ++i) {
				if (i < GuildItemsData.Count) {
					GuildItems[i].Data = GuildItemsData[i];
					GuildItems[i].Init(elementState);
				} else {
					// Only the element is removed here; GuildItemsData already holds the new list.
					GuildElement surplus = GuildItems[i];
					GuildItems.RemoveAt(i);
					Destroy(surplus.gameObject);
					TotalHeight -= RealElementRectangle.y + OffsetBetweenElements;
					--i;
				}
			}
			// Missing rows are appended below, placed from the current TotalHeight.
			for(int i = GuildItems.Count; i < GuildItemsData.Count; ++i) {
				AddItem(GuildItemsData[i]);
			}

		}
		InitVerticalSlider(TotalHeight, topLocalBorderPos, rightLocalBorderPos, ItemWidth);
		RestrictWithinBounds();
		
		if (full_init) {
			if (GuildItems != null && GuildItems.Count > 0) {
				SetElementOnTop(GuildItems[0].transform);
			}
		} else {
			float shiftY = prevPosition.y - transform.localPosition.y;
			Vector3 shift = new Vector3(0, shiftY, 0);
				ShiftPanel(shift);
		}
	}
	
	/// <summary>
	/// Rows still waiting on a request return to plain guild view.
	/// </summary>
	public void RecieveFailedRequest() {
		foreach (GuildElement currElement in GuildItems) {
			if (currElement.waitingForRequest) {
				currElement.waitingForRequest = false;
				currElement.Init(GuildElement.State.GUILD_VIEW);
			}
		}
	}

	void ResetElementSlider() {
		// Zero means the start position is unset; it is captured once, with x at the midpoint of
		// the side borders and z at POSITION_Z.
		if (initPosition == Vector3.zero) {
			initPosition = transform.localPosition;
			float middle = (LeftBorder.position.x + RightBorder.position.x) / 2;
			initPosition.x = middle;
			initPosition.z = POSITION_Z;
		}
		transform.localPosition = initPosition;
		RemoveSpringPanel();
		ResetClipPanel();
	}

	void FillItems(List<GuildInfoData> all_items) {
		TotalHeight = 0;
		
		for(int i = 0; i < all_items.Count; ++i) {
			AddItem(all_items[i]);
		}
	}

	public void RemoveAllItems() {
		for(int i = GuildItems.Count - 1; i > -1; --i) {
			RemoveItem(GuildItems[i]);
		}
	}

	public void RemoveItem(GuildElement item) {
		GuildItemsData.Remove(item.Data);
		GuildItems.Remove(item);
		Destroy(item.gameObject);
	}

	GuildElement AddItem(GuildInfoData _item) {
		float xPos = 0;
		// The offset is negative, so rows overlap: with height 80 the first row sits at -35,
		// TotalHeight becomes 75, and the next row sits at -110.
		float yPos = -TotalHeight - RealElementRectangle.y / 2 - OffsetBetweenElements;
		Vector3 EntryPos = new Vector3(xPos, yPos, 0);
		GuildElement newItem = CreateGuildElement(EntryPos, BgWidthMult, _item);
		newItem.Init(elementState);
		
		TotalHeight += RealElementRectangle.y + OffsetBetweenElements;
		GuildItems.Add(newItem);
		return newItem;
	}
	
	GuildElement CreateGuildElement(Vector3 coords, float bgMult, GuildInfoData guild_data) {
		GuildElement newGuild = Instantiate(guildElementPrefab) as GuildElement;
		newGuild.transform.parent = transform;
		newGuild.transform.localPosition = coords;
		
		newGuild.name = "guild_element_" + guild_data.id;
		GuildElement astOld = newGuild.GetComponent<GuildElement>();
		astOld.Data = guild_data;
		astOld.SetBGMult(bgMult);
		return astOld;
	}

	GuildElement CreateFakeGuildElement() {
		GuildElement newGuild = Instantiate(guildElementPrefab) as GuildElement;
		newGuild.transform.parent = Initializer.GUI_Root.transform;
		newGuild.transform.localPosition = new Vector3(-1000, -1000, 0);
		newGuild.name = "fake_element_to_remove";
		return newGuild;
	}
}
