/*
 * Lays out chat messages as a vertical column in an ElementSlider and scrolls it between bounds
 * given by ChatController. Init converts the border positions to local space, clears old items and
 * adds one MessageElement per message. SetScrollBounds resets the column to its recorded start
 * position, sets up the vertical slider for the total height and shifts it so the last message
 * sits on the bottom border.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChatSlider : ElementSlider 
{
	private const float SPACE_BEETWEEN_ITEMS = 10f;



	private Vector3 initPosition = Vector3.zero;
	private Vector3 LeftMessagePosition;
	private Vector3 RightMessagePosition;

	private List<MessageElement> Message_Items = new List<MessageElement>(); 
	private List<MessageData> Messages_Data = new List<MessageData>();		
	

	private float TotalItemsHeight;	
	
	private Vector3 localTopBorder;
	private Vector3 localBottomBorder;
	
	public void Init (List<MessageData> messages, Vector3 globalLeftMesagePos, Vector3 globalRightMessagePos)
	{		
		LeftMessagePosition = transform.InverseTransformPoint (globalLeftMesagePos);
		RightMessagePosition = transform.InverseTransformPoint (globalRightMessagePos);
		RemoveAllItems ();
		Messages_Data = new List<MessageData>(messages);
		// The first local position is recorded here and reused by SetScrollBounds as the reset
		// point before each new bounds setup.
		if (initPosition == Vector3.zero) {
			initPosition = transform.localPosition;
		}
		FillItems(messages);		
	}
	
	public void SetScrollBounds (Vector3 globalTopBorder, Vector3 globalBottomBorder)
	{
		
		RemoveSpringPanel ();
		localTopBorder = transform.parent.InverseTransformPoint (globalTopBorder);		
		localBottomBorder = transform.parent.InverseTransformPoint (globalBottomBorder);
		
		transform.localPosition = initPosition;
		InitVerticalSlider (TotalItemsHeight, localTopBorder,  localBottomBorder,  ChatController.DragColliderWidth);
		
		int count = Message_Items.Count;
		if (count > 0) {
			MessageElement curItem = Message_Items [count - 1];
			SetElementOnBottom (curItem);
		}
	
	}
																										
	public void AddOneMessage (MessageData new_message)
	{
		AddItem (new_message);
	}				
	
	
	private void FillItems (List<MessageData> all_items)
	{	
		for (int i = 0; i < all_items.Count; i++) {
			AddItem (all_items [i]);
		}		
	}	
	
	public void RemoveAllItems ()
	{
		// The loop runs backwards because RemoveItem removes each element from Message_Items while
		// it runs.
		for (int i = Message_Items.Count - 1; i > -1; i--) {
			RemoveItem (Message_Items [i]);
		}
		Messages_Data = new List<MessageData>();
		Message_Items = new List<MessageElement>();
		TotalItemsHeight = 0;
		
	}
	
	private void RemoveItem (MessageElement item)
	{			
		Messages_Data.Remove (item.Data);
		Message_Items.Remove (item);
		Destroy (item.gameObject);
	}
	
		
	private void AddItem (MessageData _item)
	{		
		float x = 0;		
		if (_item.ThisPlayerMessage) {
			// This player's messages end at the right border, starting one line width to its left;
			// others start at the left border.
			x = RightMessagePosition.x - ChatController.MessageLineWidth;
		} else {
			x = LeftMessagePosition.x;
		}
		// Items stack downward: each goes at minus the running height, which then grows by the
		// item's height plus 10. Example: heights 40 and 60 put the items at y 0 and -50, for a
		// total of 120.
		float y = -TotalItemsHeight;
		Vector3 new_item_localpos = new Vector3 (x, y, -1);		
		MessageElement newItem = MessageElement.CreateMessageElement (transform, new_item_localpos, _item);
		Message_Items.Add (newItem);
		TotalItemsHeight += newItem.ElementRectangle.y + SPACE_BEETWEEN_ITEMS;
	}		
	
	public void SetElementOnBottom (MessageElement curItem)
	{		
		Vector3 itemPos = curItem.transform.position;		
		float itemHeight = curItem.ElementRectangle.y;		
		Vector3 spaceBotton = WindowScriptCore<FriendsWindow>.instance.FriendChatController.GetGlobalBottomBorder ();
		// The panel is shifted by the distance from the item down to the bottom border plus the
		// item's height, which lifts the item clear of that border.
		float shift_Y = -(itemPos.y - spaceBotton.y) + itemHeight;
		Vector3 shift = new Vector3 (0, shift_Y, 0);
		ShiftPanel (shift);
	}
}
