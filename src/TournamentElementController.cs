/*
 * Builds a vertical, scrollable list of player rating rows under this transform and places it in
 * the tournament window. Init destroys the old rows and resets the panel to a remembered start
 * position. It then creates one TournamentElement per entry, stacked downward by the row height,
 * and sizes the inherited vertical slider from the rows' measured bounds. Scrolling is enabled
 * only when the rows are taller than the space between the window's top border and the screen
 * bottom. SetElementWidth should run before Init, because row size and spacing come from
 * RealElementRectangle.
 */
using UnityEngine;
using System.Collections.Generic;

public class TournamentElementController : ElementSlider
{
    /// <summary>
    /// Depth given to the remembered start position, so the list sits at a fixed z in front of its
    /// parent.
    /// </summary>
    private const float POSITION_Z = -1.00f;
    private const float STANDART_OFFSET_BETWEEN_ELEMENTS = 30.0f;

    /// <summary>
    /// Zero means not yet captured; ResetElementSlider records the first local position here and
    /// reuses it on every later reset.
    /// </summary>
    private Vector3 initPosition = Vector3.zero;
    private Vector2 RealElementRectangle = Vector2.zero;

    private Transform _Top_Offset = null;
    private Transform Top_Offset
    {
        get
        {
            if (_Top_Offset == null)
                _Top_Offset = transform.Find("Top_Offset");

            return _Top_Offset;
        }
    }
    /// <summary>
    /// Only the width varies; the height is always the standard row height, and AddItem uses it for
    /// both row size and row spacing.
    /// </summary>
    public void SetElementWidth(float element_width)
    {
        float element_height = TournamentElement.StandartElementRectangle.y;
        RealElementRectangle = new Vector2(element_width, element_height);
    }

    private List<TournamentElement> TournamentItems = new List<TournamentElement>();
    private List<LeaguePlayerRating> TournamentItemsData = new List<LeaguePlayerRating>();

    public void InitAgain()
    {
        // ConvertAll(x => x) gives a new list with the same entries. Without it, RemoveAllItems
        // inside Init would remove each row's data from the very list being rebuilt from, leaving
        // it empty.
        List<LeaguePlayerRating> TournamentItemsData_again = TournamentItemsData.ConvertAll(x => x);
        Init(TournamentItemsData_again);
    }

    public void InitWithOnlyThisPlayerItem()
    {
        List<LeaguePlayerRating> TournamentItemsData_again = TournamentItemsData.ConvertAll(x => x);
        // Keeps only the entries for the current account, so the rebuilt list shows just that
        // player's rows.
        List<LeaguePlayerRating> DataItemsWhoICanInteract = TournamentItemsData_again.FindAll(obj => obj.account_id == JalviRo.GetAccountId());
        Init(DataItemsWhoICanInteract);

        TournamentElement element = TournamentItems.Find(curItem => curItem.Data.account_id == JalviRo.GetAccountId());
        if (element != null)
            element.gameObject.AddComponent<UIAnchor>();
    }

    public void Init(List<LeaguePlayerRating> items_data)
    {
        // Both borders are converted into the parent's local space so they match this transform's
        // local positions and the slider's inputs.
        Vector3 border_top_pos = TournamentWindow.TopBorderPos();
        Vector3 border_bot_pos = Initializer.BottomRight.position;
        Vector3 border_top_local_pos = transform.parent.InverseTransformPoint(border_top_pos);
        Vector3 border_bot_local_pos = transform.parent.InverseTransformPoint(border_bot_pos);

        // Old rows are destroyed before the new list is assigned, because RemoveItem also takes
        // each row's data out of the current list.
        RemoveAllItems();
        TournamentItemsData = items_data;
        ResetElementSlider();
        FillItems(TournamentItemsData);

        //Init slider
        float elements_height = NGUIMath.CalculateAbsoluteWidgetBounds(transform).size.y;
        float size_y = Mathf.Abs(border_bot_local_pos.y - border_top_local_pos.y);
        // Example: 10 rows of 80 units give about 800; with 600 units between the borders the list
        // can scroll, and with 900 it stays fixed.
        bool can_slider_panel_move = elements_height > size_y;

        InitVerticalSlider(
            elements_height,
            border_top_local_pos,
            border_bot_local_pos,
            RealElementRectangle.x
        );
        //Init finish
        MoveToLocalPosition(initPosition);
        // Looked up after the rows exist; the result is null when the current account has no row
        // in this list.
        TournamentElement element = TournamentItems.Find(curItem => curItem.Data.account_id == JalviRo.GetAccountId());
        EnableSlide(can_slider_panel_move);

        // When the list scrolls and the player's row is below world y 0, that row is centered; in
        // every other case the Top_Offset marker is aligned to the top border.
        if (element != null && can_slider_panel_move && element.transform.position.y < 0)
            SetElementOnMiddle(element.transform);
        else
            SetElementOnTop(Top_Offset);
    }

    public void ResetElementSlider()
    {
        RemoveAllItems();
        // Captured only once: x is moved to the midpoint between the window's left and right
        // borders, and z is pinned to POSITION_Z.
        if (initPosition == Vector3.zero)
        {
            initPosition = transform.localPosition;
            float centerScreenPosition = (TournamentWindow.GetLeftBorderPosition().x + TournamentWindow.GetRightBorderPosition().x) / 2.0f;
            initPosition.x = centerScreenPosition;
            initPosition.z = POSITION_Z;
        }

        transform.localPosition = initPosition;
        RemoveSpringPanel();
        ResetClipPanel();
    }

    private void FillItems(List<LeaguePlayerRating> all_items)
    {
        for (int i = 0; i < all_items.Count; i++)
            AddItem(all_items[i]);
    }
    public void RemoveAllItems()
    {
        // Walks backwards because RemoveItem removes entries from TournamentItems during the loop.
        for (int i = TournamentItems.Count - 1; i > -1; i--)
            RemoveItem(TournamentItems[i]);
    }
    public void RemoveItem(TournamentElement item)
    {
        TournamentItemsData.Remove(item.Data);
        TournamentItems.Remove(item);
        // Hidden at once because Destroy only takes effect later in the frame.
        item.gameObject.SetActive(false);
        Destroy(item.gameObject);
    }
    private TournamentElement AddItem(LeaguePlayerRating _item)
    {
        float pos_x = 0.0f;
        //Calculate Y pos
        float curItemIndex = TournamentItems.Count;
        float pos_y = -curItemIndex * RealElementRectangle.y;
        Vector3 element_pos = new Vector3(pos_x, pos_y, 0.0f);

        TournamentElement item = TournamentElement.CreateTournamentElememt(transform,
            element_pos,
            RealElementRectangle,
            _item
        );
        item.Init(1);
        TournamentItems.Add(item);
        return item;
    }
    private void SetElementOnTop(Transform curItemTransform)
    {
        RemoveSpringPanel();
        Vector3 itemPos = curItemTransform.position;

        // Half a row height, so the item's center lands half a row below the rating window's top
        // border.
        float offset = RealElementRectangle.y / 2.0f;
        float topPanelPosition = RatingWindow.TopBorderPos().y - offset;
        // The whole panel is moved by the gap between the target and the item's current world y.
        float diff = topPanelPosition - itemPos.y;
        Vector3 shiftVector = new Vector3(
            0.0f,
            diff,
            0.0f
        );
        ShiftPanel(shiftVector);
    }
    private void SetElementOnMiddle(Transform curItemTransform)
    {
        RemoveSpringPanel();
        Vector3 itemPos = curItemTransform.position;
        float topPanelPosition = RatingWindow.TopPosUnderText().y;
        float bottomScreenPosition = Initializer.instance.BottomScreenPos();
        // The target is the midpoint between the area under the header text and the bottom of the
        // screen.
        float panelCenterPosition = (topPanelPosition + bottomScreenPosition) / 2.0f;
        float diff = panelCenterPosition - itemPos.y;
        Vector3 shiftVector = new Vector3(
            0.0f,
            diff,
            0.0f
        );
        ShiftPanel(shiftVector);

        DraggablePanel.Press(true);
        DraggablePanel.Press(false);
    }
}
