/*
 * Lays out chat messages as a vertical stack of ChatElement objects created under this transform
 * and keeps the scroll panel placed so the newest message sits at the bottom border.
 * TotalItemsHeight is the running stack height: AddItem and RemoveItem both change it by an
 * element's height plus the fixed gap, and it drives item placement, collider and clip sizing, and
 * whether sliding is enabled. Init rebuilds everything and recomputes bounds, while
 * AddThisPlayerMessage appends local items that AddNewMessages removes before appending the next
 * batch. Update turns short taps into clicks on the first element whose nick area contains the
 * point.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class AllChatController : ElementSlider
{
	/// <summary>
	/// Gap added below every element; AddItem and RemoveItem must use the same value or
	/// TotalItemsHeight drifts.
	/// </summary>
	private const float SPACE_BEETWEEN_ITEMS = 2;
	
	public ChatElement messageElemPref;
	public Transform BottomOffset;
	
	/// <summary>
	/// Kept in display order, so the last entry is the lowest item and serves as the bottom anchor.
	/// </summary>
	public List<ChatElement> Message_Items = new List< ChatElement >();
	public List<CommonMessage> Messages_Data = new List<CommonMessage>();
	/// <summary>
	/// Items added through AddThisPlayerMessage; AddNewMessages destroys them before appending a
	/// new batch.
	/// </summary>
	public List<ChatElement> ThisPlayerLocalMessages = new List<ChatElement>();
	
	private float LeftMessagePositionX;
	/// <summary>
	/// Starts at BottomOffset's y scale after RemoveAllItems; its negation is the y of the next
	/// item placed.
	/// </summary>
	private float TotalItemsHeight;
	
	/// <summary>
	/// Captured on the first Init only; SetScrollBounds resets the transform to it before
	/// recomputing bounds.
	/// </summary>
	private Vector3 initPosition = Vector3.zero;
	private float ElementWidth;
	private bool initedPosition;
	
	private Vector3 localTopBorder;
	private Vector3 localBottomBorder;
	private Vector3 globalTopBorder;
	private Vector3 globalBottomBorder;
	
	
	
	private bool pressed;
	private DateTime pressedTime;
	private Vector2 pressedPosition = Vector2.zero;
	
	void Update()
	{
		// A press is recorded here and judged on release, so drags are not taken as clicks.
		if (Input.GetMouseButtonDown(0))
		{			
			pressed = true;
			pressedPosition = Input.mousePosition;
			pressedTime = DateTime.Now;
		}
		if (Input.GetMouseButtonUp(0))
		{
			if (pressed)
			{
				var current_position = Input.mousePosition;
				var distance = Vector2.Distance(current_position, pressedPosition);
				var timeSpan = DateTime.Now - pressedTime;
				// For example, a release 6 pixels away after 0.2 seconds is a click; 12 pixels or
				// 0.4 seconds is not.
				if (distance < 10 && timeSpan.TotalSeconds < 0.3)
				{
					RecieveClick();
				}
			}
			pressed = false;
		}
	}
	
	void RecieveClick()
	{
		// CollidedWithNick is given a world point, so the screen position goes through the UI
		// camera first.
		Vector3 worldMousePos3D = Initializer.UI_camera.ScreenToWorldPoint(Input.mousePosition);
		
		foreach (var messageItem in Message_Items)
		{
			if (messageItem.CollidedWithNick(worldMousePos3D))
			{
				messageItem.RecieveOnNickClick();
				break;
			}
		}
	}
	
	public void Init(List<CommonMessage> messages, Vector3 globalLeft, 
					Vector3 globalRight, Vector3 globalTop, Vector3 globalBottom, bool scrollToBottom)
	{
		// A shift of at most 80 means the old last item was already near the bottom border, so the
		// rebuilt list follows new messages.
		if(Message_Items.Count > 0)
		{
			var lastItem = Message_Items[Message_Items.Count-1];
			var shiftVector = GetShiftVector(lastItem);
			if(shiftVector.y <= 80f)
				scrollToBottom = true;
		}
		ElementWidth = Mathf.Abs (globalRight.x - globalLeft.x);
		LeftMessagePositionX = -ElementWidth;
		globalTopBorder = globalTop;
		globalBottomBorder = globalBottom;
		
		// Swapping in a fresh list before RemoveAllItems means RemoveItem's Messages_Data.Remove
		// calls do not touch the previously passed list, which may be the same object as messages.
		Messages_Data = new List<CommonMessage>();
		RemoveAllItems();
		Messages_Data = messages;
		if (!initedPosition)
		{
			initPosition = transform.localPosition;
			initedPosition = true;
		}
		
		FillItems(messages);
		ThisPlayerLocalMessages = new List<ChatElement>();
		// Runs after FillItems because the slider and clip sizes depend on the final
		// TotalItemsHeight.
		SetScrollBounds(globalTop, globalBottom, ElementWidth, scrollToBottom);
		
		
		CheckEnableSlide();
	}
	
	/// <summary>
	/// Saves the world position, resets to initPosition and rebuilds the collider and clip. It then
	/// either pins the last item to the bottom or moves the panel back to where it was, preserving
	/// the reader's scroll offset.
	/// </summary>
	private void SetScrollBounds(Vector3 globalTopBorder, Vector3 globalBottomBorder, float element_width, bool scrollToBottom)
	{
		var prevPos = transform.position;
		RemoveSpringPanel();
		localTopBorder = transform.parent.InverseTransformPoint(globalTopBorder);
		localBottomBorder = transform.parent.InverseTransformPoint(globalBottomBorder);
		transform.localPosition = initPosition;
		InitVerticalSlider(TotalItemsHeight, localTopBorder, localBottomBorder, element_width);
		int countItems = Message_Items.Count;
		if (countItems > 0)
		{
			float panel_height = ClipPanel.clipRange.w;
			// True when the panel is taller than the content; everything fits then, so the content
			// is pinned to the bottom.
			bool canScroll = panel_height > TotalItemsHeight;
			if (scrollToBottom || canScroll)
			{
				var lastItem = Message_Items[countItems - 1];
				SetElementOnBottom(lastItem);
			}
			else
			{
				// Undoes the reset to initPosition so the visible position matches the one before
				// the rebuild.
				var shiftVector = prevPos-transform.position;
				ShiftPanel(shiftVector);
			}
		}
	}
	
	public void AddThisPlayerMessage(CommonMessage new_message)
	{
		var item = AddItem(new_message);
		ThisPlayerLocalMessages.Add(item);
		
		// The player's own message is always scrolled into view, wherever the reader was.
		SetElementOnBottom(item);
		
		CheckEnableSlide();
	}
	
	public void AddNewMessages(List<CommonMessage> new_messages)
	{
		foreach (var thisPlayerItem in ThisPlayerLocalMessages)
		{
			RemoveItem(thisPlayerItem);
		}
		ThisPlayerLocalMessages = new List<ChatElement>();
		
		FillItems(new_messages);
		// Nothing to align when both the list and the new batch are empty.
		if (Message_Items.Count > 0)
		{
			var lastItem = Message_Items[Message_Items.Count-1];
			SetElementOnBottom(lastItem);
		}
		
		CheckEnableSlide();
	}
	
	private void FillItems(List<CommonMessage> all_items)
	{
		for (int i = 0; i < all_items.Count; ++i)
		{
			AddItem (all_items[i]);
		}
	}
	
	public void RemoveAllItems()
	{
		// Iterates backwards because RemoveItem removes the item from Message_Items.
		for(int i = Message_Items.Count-1; i >= 0; --i)
		{
			RemoveItem(Message_Items[i]);
		}
		Messages_Data = new List<CommonMessage>();
		Message_Items = new List<ChatElement>();
		TotalItemsHeight = BottomOffset.localScale.y;
	}
	
	private void RemoveItem(ChatElement item)
	{
		// Mirrors the increment in AddItem; the remaining items keep their positions.
		TotalItemsHeight -= (item.ElementRectangle.y + SPACE_BEETWEEN_ITEMS);
		Messages_Data.Remove(item.Data);
		Message_Items.Remove(item);
		GameObject.Destroy (item.gameObject);
	}
	
	private ChatElement AddItem(CommonMessage _item)
	{
		var posX = LeftMessagePositionX;
		// Example: with TotalItemsHeight 10 and a 30-high element, the item is placed at y -10,
		// the total becomes 42 and BottomOffset moves to y -42.
		var posY = - TotalItemsHeight;
		Vector3 coords = new Vector3(posX, posY, -1.0f); 
		var element = CreateMessageElement(transform, coords, _item);
		Message_Items.Add (element);
		
		// The second argument tells the element whether the sender is in the current friends list.
		element.Init(ElementWidth, UserDataStorage.CurFriends_IDs_List.Contains(_item.from_profile_id));
		
		
		
		TotalItemsHeight += element.ElementRectangle.y + SPACE_BEETWEEN_ITEMS;
		// BottomOffset follows the bottom of the stack, and its y scale doubles as the bottom
		// margin.
		BottomOffset.localPosition = new Vector3(BottomOffset.localPosition.x, -TotalItemsHeight, BottomOffset.localPosition.z);
		return element;
	}
	
	
	
	
	
	
	
	private void SetElementOnBottom(ChatElement curItem)
	{
		var shiftVector = GetShiftVector(curItem);
		RemoveSpringPanel();
		ShiftPanel(shiftVector);
	}
	
	private Vector3 GetShiftVector(ChatElement curItem)
	{
		var curElementPos = curItem.transform.position;
		var curElementRect = curItem.ElementRectangle;
		// Example: bottom border y -200, element y -150, height 30 and offset scale 10 give a
		// shift of -50 + 30 + 10 = -10.
		var shift = (globalBottomBorder.y - curElementPos.y) + curElementRect.y + BottomOffset.localScale.y;
		return new Vector3(0,shift,0);
	}
	
	private void CheckEnableSlide()
	{
		float panel_height = ClipPanel.clipRange.w;
		// Sliding is enabled only when the content is at least as tall as the panel.
		bool canScroll = panel_height > TotalItemsHeight;
		EnableSlide(!canScroll);
	}
	
	/// <summary>
	/// The drag collider spans the content height downward from the origin and the full width to
	/// the left. The clip rect is centred between the borders, so a top of 100 and a bottom of -300
	/// give height 400 centred at -100.
	/// </summary>
	public override void InitVerticalSlider(float total_elements_height, Vector3 localTopBorder, Vector3 localBottomBorder, float colliderWidth)
	{
		var size = DragCollider.size;
		var center = DragCollider.center;
		var t = DragCollider.transform.localPosition;
		
		size.y = total_elements_height;
		size.x = colliderWidth;
		center.y = -total_elements_height/2;
		DragCollider.size = size;
		DragCollider.center = center;
		
		t.x = -colliderWidth/2;
		DragCollider.transform.localPosition = t;
		
		var panelHeight = localTopBorder.y - localBottomBorder.y;
		var yClipPos = (localTopBorder.y + localBottomBorder.y)/2.0f;
		var clip = ClipPanel.clipRange;
		clip.z = colliderWidth;
		clip.x = -colliderWidth/2;
		clip.y = yClipPos;
		clip.w = panelHeight;
		ClipPanel.clipRange = clip;
	}
	
	private ChatElement CreateMessageElement(Transform item_parent, Vector3 coords, CommonMessage message_data)
	{
		var newItem = (GameObject)GameObject.Instantiate (messageElemPref.gameObject);
		newItem.transform.parent = item_parent;
		// The z from coords is dropped here, so items sit at local z 0.
		newItem.transform.localPosition = new Vector3(coords.x, coords.y, 0);
		newItem.name = "message_" + message_data.publish_time;
		
		var retUnit = newItem.GetComponent<ChatElement>();
		retUnit.Data = message_data;
		
		return retUnit;
	}
}
