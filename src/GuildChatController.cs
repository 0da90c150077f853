using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Lays out guild chat messages as a vertical list inside a clipped, draggable panel and keeps the
/// newest message visible at the bottom. Each added element is placed at the running total height.
/// The total then grows by the element's height plus a 2 unit gap, and BottomOffset moves to the
/// new end. Init rebuilds the list and sizes the drag collider and clip range from that total.
/// AddThisPlayerMessage appends a local message at once, and AddNewMessages later removes those
/// local messages before appending the incoming list. Sliding is turned off whenever the content is
/// shorter than the clip area.
/// </summary>
public class GuildChatController : ElementSlider
{
    const float SPACE_BEETWEEN_ITEMS = 2;

    List<GuildMessageElement> Message_Items = new List<GuildMessageElement>();
    List<GuildMessageData> Messages_Data = new List<GuildMessageData>();

    /// <summary>
    /// Messages added locally by this player, kept so the next incoming batch can remove them.
    /// </summary>
    List<GuildMessageElement> ThisPlayerLocalMessages = new List<GuildMessageElement>();

    public GuildMessageElement messageElemPref;
    public Transform BottomOffset;

	float LeftMessagePositionX;

    float TotalItemsHeight;
    float ElementWidth;
    bool initedPosition = false;
    Vector3 localTopBorder;
    Vector3 localBottomBorder;
    Vector3 globalTopBorder;
    Vector3 globalBottomBorder;
    Vector3 initPosition = Vector3.zero;

       
    
    public void Init(List<GuildMessageData> messages, 
                               Vector3 globalLeft,
                               Vector3 globalRight,
                               Vector3 globalTop,
                               Vector3 globalBottom)
    {
		ElementWidth = Mathf.Abs(globalRight.x - globalLeft.x);
		// Messages are placed one element width to the left of this object's origin.
		this.LeftMessagePositionX = -this.ElementWidth;
        globalTopBorder = globalTop;
        globalBottomBorder = globalBottom;

        // Resets the height total, so FillItems below starts from the top.
        RemoveAllItems();
        Messages_Data = messages;

        // The first position is remembered once; later calls move the panel back to it before the
        // bounds are set.
        if(!initedPosition){
            initPosition = this.transform.localPosition;
            initedPosition = true;
        }

        FillItems(messages);
        ThisPlayerLocalMessages = new List<GuildMessageElement>();
        // Needs the height total from FillItems to size the collider.
        SetScrollBounds(globalTop, globalBottom, ElementWidth);

        
        CheckEnableSlide();
    }

    void SetScrollBounds(Vector3 globalTopBorder, Vector3 globalBottomBorder, float element_width)
    {
        this.RemoveSpringPanel();
        // The borders arrive in world space and are converted to the parent's local space before
        // the slider uses them.
        localTopBorder = this.transform.parent.InverseTransformPoint(globalTopBorder);
        localBottomBorder = this.transform.parent.InverseTransformPoint(globalBottomBorder);
        this.transform.localPosition = initPosition;
        this.InitVerticalSlider(TotalItemsHeight, localTopBorder, localBottomBorder, element_width);
        
        int count = Message_Items.Count;
        if (count > 0)
        {
            GuildMessageElement bottom_el = Message_Items[count - 1];
            SetElementOnBottom(bottom_el);
        }
    }

    public void AddThisPlayerMessage(GuildMessageData new_message)
    {
        GuildMessageElement new_el = this.AddItem(new_message);
        this.ThisPlayerLocalMessages.Add(new_el);
        SetElementOnBottom(new_el);
        CheckEnableSlide();
        
    }

    public void AddNewMessages(List<GuildMessageData> new_messages)
    {
        // Local messages are removed first, so the incoming list replaces them instead of
        // duplicating them.
        foreach (GuildMessageElement element in this.ThisPlayerLocalMessages)
        {
            this.RemoveItem(element);
        }

        this.ThisPlayerLocalMessages = new List<GuildMessageElement>();
        this.FillItems(new_messages);


        if (Message_Items.Count > 0)
        {
            GuildMessageElement bottom_el = this.Message_Items[Message_Items.Count - 1];
            SetElementOnBottom(bottom_el);
        }

        CheckEnableSlide();
    }

    void FillItems(List<GuildMessageData> all_items)
    {
        for (int i = 0; i < all_items.Count; ++i)
        {
            this.AddItem(all_items[i]);
        }
    }

    public void RemoveAllItems()
    {
        for (int j = Message_Items.Count - 1; j > -1; j--)
        {
            this.RemoveItem(Message_Items[j]);
        }
        Messages_Data = new List<GuildMessageData>();
        Message_Items = new List<GuildMessageElement>();
        // The offset's y scale is the starting height, so the first message sits that far below
        // the top.
        TotalItemsHeight = BottomOffset.localScale.y;
    }

    void RemoveItem(GuildMessageElement item)
    {
        // Mirrors AddItem's height bookkeeping; the other items keep their positions.
        TotalItemsHeight -= item.ElementRectangle.y + SPACE_BEETWEEN_ITEMS;
        Messages_Data.Remove(item.Data);
        Message_Items.Remove(item);
        Destroy(item.gameObject);
    }

    GuildMessageElement AddItem(GuildMessageData _item)
    {
        
		float postioXOnDiplSlider = this.LeftMessagePositionX;
		
		float postioYOnDiplSlider = -TotalItemsHeight;

        Vector3 elementsCoord = new Vector3(postioXOnDiplSlider, postioYOnDiplSlider, -1f);
        GuildMessageElement item = this.CreateMessageElement(this.transform, elementsCoord, _item);
        Message_Items.Add(item);

        // The index passed to Init is the sender's position among distinct profile_ids in
        // Messages_Data, in first-appearance order. A sender missing from Messages_Data gets -1.
        // Example: senders a, b, a, c give c index 2.
        List<string> profile_ids = new List<string>();

        foreach (GuildMessageData data in Messages_Data)
		{
			if (!profile_ids.Contains(data.profile_id))
			{
				profile_ids.Add(data.profile_id);
			}
		}

		item.Init(ElementWidth, profile_ids.IndexOf(_item.profile_id));

        // Example: with an offset height of 10, a first message 40 high sits at y -10 and the
        // total becomes 52, so the next one goes at -52.
        this.TotalItemsHeight += item.ElementRectangle.y + SPACE_BEETWEEN_ITEMS;
        BottomOffset.localPosition = new Vector3(BottomOffset.localPosition.x, -TotalItemsHeight, BottomOffset.localPosition.z);

		return item;
        
    }

    void SetElementOnBottom(GuildMessageElement curItem)
    {
        Vector3 worldItemPosition = curItem.transform.position;
        float itemSize = curItem.ElementRectangle.y;

        // This world shift puts the item's bottom edge, plus the offset height, on the bottom
        // border. Example: border y -3, item y -2.5, size 0.2 and offset 0.1 give a shift of -0.2.
        float posY = (globalBottomBorder.y - worldItemPosition.y + itemSize + BottomOffset.localScale.y);

        Vector3 worldShiftCoord = new Vector3(0, posY, 0);
        this.RemoveSpringPanel();
        ShiftPanel(worldShiftCoord);
    }

    void CheckEnableSlide()
    {
        float panelHeight = ClipPanel.clipRange.w;
        // Example: a clip height of 400 with 300 of content disables sliding.
        bool isToSmall = panelHeight > TotalItemsHeight;

        this.EnableSlide(!isToSmall);
    }

    public override void InitVerticalSlider(float total_elements_height, Vector3 localTopBorder, Vector3 localBottomBorder, float colliderWidth)
    {
        Vector3 colliderSize = DragCollider.size;
        Vector3 colliderCenter = DragCollider.center;
        Vector3 colliderPosition = DragCollider.transform.localPosition;

        // The collider spans from y 0 down to -total_elements_height and is centered horizontally
        // on x -colliderWidth/2.
        colliderSize.y = total_elements_height;
        colliderSize.x = colliderWidth;
        colliderCenter.y = (-total_elements_height / 2);
        DragCollider.size = colliderSize;
        DragCollider.center = colliderCenter;
        colliderPosition.x = -colliderWidth / 2;
        DragCollider.transform.localPosition = colliderPosition;

        float clipPanelHeight = localTopBorder.y - localBottomBorder.y;
        // The value is the midpoint of the two borders and serves as the clip center. Example: top
        // 200 and bottom -200 give center 0 and height 400.
        float clipPanelTopY = (localTopBorder.y + localBottomBorder.y) / 2;

        Vector4 clipVector = ClipPanel.clipRange;

        clipVector.z = colliderWidth;
        clipVector.x = -colliderWidth / 2;
        clipVector.y = clipPanelTopY;
        clipVector.w = clipPanelHeight;

        ClipPanel.clipRange = clipVector;
    }

    GuildMessageElement CreateMessageElement(Transform item_parent, Vector3 coords, GuildMessageData message_data)
    {
        GameObject newObj = GameObject.Instantiate(messageElemPref.gameObject) as GameObject;
        newObj.transform.parent = item_parent;
        // The z from coords is dropped, so the element is placed at local z 0.
        newObj.transform.localPosition = new Vector3(coords.x, coords.y, 0);
        newObj.name = "guild_message_" + message_data.id;
        GuildMessageElement message_el = newObj.GetComponent<GuildMessageElement>();
        // Data is assigned here so that AddItem's Init and RemoveItem can read it.
        message_el.Data = message_data;

        return message_el;
    }
}
