/*
 * Lays out one summon lot per entry returned by SummonDataHelper in a horizontal slider. Init
 * replaces all existing items: it destroys the old ones, creates new ones 360 units apart, and
 * then initializes each one with its data by index. Items are looked up by lot_id to return their
 * transform or to scroll the panel to them.
 */
using System.Collections.Generic;
using UnityEngine;

public class SummonItemsController : ElementSlider
{
    private const float ITEM_WIDTH = 360.0f;

    private const float ITEM_Y = -10.0f;

    private const float BORDER_SHIFT = 50f;

    private Vector3 initPosition = Vector3.zero;

	private int allColumns;
	
	private List<SummonData> AllSummonItemsData;
	
	private List<SummonItem> SummonItems;
	
    /// <summary>
    /// The data must be fetched before CreateItems, which sizes the list from AllSummonItemsData.
    /// </summary>
    public void Init(int summon_window_type)
	{
	    AllSummonItemsData = SummonDataHelper.GetActualSummonItems(summon_window_type);

	    ClearItems();

        CreateItems();

        for (var i = 0; i < SummonItems.Count; i++)
		{
			SummonItems[i].Init(AllSummonItemsData[i]);
        }
    }

    private void ClearItems()
    {
        if (SummonItems != null)
        {
            // Iterates from the end; each element's GameObject is destroyed, then the list is
            // replaced.
            for (var i = SummonItems.Count - 1; i > -1; i--)
            {
                Destroy(SummonItems[i].gameObject);
            }
        }
        SummonItems = new List<SummonItem>();
    }

    public Transform GetTransformOfLotWithId(int id)
    {
        var item = SummonItems.Find(obj => obj.Data.lot_id == id);
        if (item != null) return item.transform;
        return null;
    }

    private void CreateItems()
	{
        var w = ITEM_WIDTH;
        var borderShift = BORDER_SHIFT;

        // Computed only once, from the left screen edge: leftX + 180 + 50 places the first item's
        // center 50 units inside the edge. Later calls reuse it.
        if (initPosition == Vector3.zero)
        {
            var leftX = Initializer.instance.LeftScreenPos();
            initPosition = new Vector3(leftX + w / 2+borderShift, transform.localPosition.y, transform.localPosition.z);
        }

        allColumns = AllSummonItemsData.Count;

	    SummonItems = new List<SummonItem>();

        for (var i = 0; i < AllSummonItemsData.Count; i++)
        {
            AddItem();
        }

        RemoveSpringPanel();

        transform.localPosition = initPosition;

        InitSlider(allColumns, w, 0);
    }

    public void SetSliderEnabled(bool enable = true)
    {
        EnableSlide(enable);
    }

    /// <summary>
    /// The list's current count is used as the index: item 0 sits at x 0, item 2 at x 720.
    /// CreateItem receives that index plus one.
    /// </summary>
    private void AddItem()
    {
        var shiftIndex = SummonItems.Count;
        float shiftDegree = ITEM_WIDTH;
        var localPos = new Vector3(shiftIndex * shiftDegree, ITEM_Y, -1);
        var item = SummonItem.CreateItem(transform, localPos, SummonItems.Count + 1);
        SummonItems.Add(item);
    }

    /// <summary>
    /// Does nothing if no item has this lot_id. The panel moves by the negative of the item's x
    /// plus the container's x; the press and release that follow are sent to the panel after the
    /// move.
    /// </summary>
    public void MoveToSummonItem(int id)
	{
		if (SummonItems.Find(obj => obj.Data.lot_id == id) == null) return;
		var xpos = SummonItems.Find(obj => obj.Data.lot_id == id).transform.localPosition.x;
		var x = xpos + transform.localPosition.x;
		GetComponent<UIDraggablePanel>().MoveRelative(new Vector3(-x, 0));
        GetComponent<UIDraggablePanel>().Press(true);
        GetComponent<UIDraggablePanel>().Press(false);
    }
}
