/*
 * Builds a vertical, scrollable rating list on top of the ElementSlider base. Init clears the
 * previous rows and creates one RatingElement per EnvRatingPlayer, stacked downward. It then
 * passes the accumulated TotalHeight and the window borders to the slider and scrolls so the local
 * player's row sits mid-view, or else aligns the Top_Offset marker under the top border.
 * SetElementWidth must run before Init, because the scale, spacing and row size it sets drive
 * every position AddItem computes. Those fields are static, so every instance of the class shares
 * them.
 */
using UnityEngine;
using System.Collections.Generic;

public class RatingElementsController : ElementSlider
{
    /// <summary>
    /// Local z written into initPosition the first time ResetElementSlider runs.
    /// </summary>
    private const float POSITION_Z = -1f;

    /// <summary>
    /// Negative, so each row advances by its height minus 30 scaled units and neighbouring rows
    /// overlap instead of leaving a gap.
    /// </summary>
    private const float STANDART_OFFSET_BETWEEN_ELEMENTS = -30;
    private const float STANDART_SEPARATOR_OFFSET = 15;

    /// <summary>
    /// Set only by SetElementWidth; until it runs, ScaleMult stays 1 and the widths, offsets and
    /// RealElementRectangle stay zero.
    /// </summary>
    private static float ItemWidth;
    private static float ScaleMult = 1;
    public static Vector2 RealElementRectangle;

    /// <summary>
    /// Running height of the stacked rows: FillItems resets it, AddItem grows it and
    /// InitVerticalSlider receives the total.
    /// </summary>
    private float TotalHeight = 0;

    /// <summary>
    /// Zero means "not yet captured"; ResetElementSlider fills it once and reuses it on every later
    /// reset.
    /// </summary>
    private Vector3 initPosition = Vector3.zero;

    List<RatingElement> RatingItems = new List<RatingElement>();
    List<EnvRatingPlayer> RatingItemsData = new List<EnvRatingPlayer>();

    private static float OffsetBetweenElements;
    private static float SeparatorOffset;

    private Transform _Top_Offset;
    private Transform Top_Offset
    {
        get
        {
            if (_Top_Offset == null) { _Top_Offset = transform.Find("Top_Offset"); }
            return _Top_Offset;
        }
    }

#region SETTERS

    /// <summary>
    /// Example: asking for twice the standard width gives ScaleMult 2, an element offset of -60 and
    /// a separator offset of 30.
    /// </summary>
    public void SetElementWidth(float element_width)
    {
        var base_element_width = RatingElement.StandartElementRectangle.x;
        ScaleMult = element_width / base_element_width;
        OffsetBetweenElements = STANDART_OFFSET_BETWEEN_ELEMENTS * ScaleMult;
        SeparatorOffset = STANDART_SEPARATOR_OFFSET * ScaleMult;
        ItemWidth = base_element_width * ScaleMult;
        RealElementRectangle = RatingElement.StandartElementRectangle * ScaleMult;
    }
#endregion

    public void Init(List<EnvRatingPlayer> items_data)
    {
        var TopBorderpPosition = RatingWindow.TopBorderPos();
        var BottomBorderpPosition = Initializer.BottomRight.position;
        // Both borders are converted into the parent's local space before being handed to
        // InitVerticalSlider.
        var Top = transform.parent.InverseTransformPoint(TopBorderpPosition);
        var Bottom = transform.parent.InverseTransformPoint(BottomBorderpPosition);

        // When the caller passes the list already held, it is swapped out first, because
        // RemoveItem deletes each row's data from RatingItemsData and would otherwise empty the
        // caller's own list.
        if (ReferenceEquals(RatingItemsData, items_data)) { RatingItemsData = new List<EnvRatingPlayer>(); }
        RemoveAllItems();
        RatingItemsData = items_data;
        ResetElementSlider();
        // Must run before InitVerticalSlider so that TotalHeight already covers every row.
        FillItems(RatingItemsData);
        InitVerticalSlider(TotalHeight, Top, Bottom, ItemWidth);
        MoveToLocalPosition(initPosition);

        string playerId = JalviRo.GetAccountId();
        // Spaces and tabs are stripped so the id can match accountId exactly.
        playerId = playerId.Replace(" ", string.Empty);
        playerId = playerId.Replace("\t", string.Empty);

        // try to find item
        var allItems = RatingItems; 
        var currentPlayer = allItems.Find(x => { return x.Data.accountId == playerId; });

        // Only a found row below world y 0 is centred; a missing row, or one at or above 0, falls
        // back to aligning Top_Offset with the top border.
        if (null != currentPlayer && currentPlayer.transform.position.y < 0)
        {
            SetElementOnMiddle(currentPlayer.transform);
        }else
        {
            Debug.LogError("No current player in rating list! AccountId: '"+ playerId+ "'");
            SetElementOnTop(Top_Offset);
        }
       
        RestrictWithinBounds();
    }

    public void ResetElementSlider()
    {
        RemoveAllItems();
        if (initPosition == Vector3.zero)
        { // first time init
            initPosition = transform.localPosition;
            // x is centred between the window's left and right borders, while y keeps the position
            // seen on the first reset.
            float x = (RatingWindow.GetLeftBorderPosition().x + RatingWindow.GetRightBorderPosition().x) / 2;
            initPosition.x = x;
            initPosition.z = POSITION_Z;
        }
        transform.localPosition = initPosition;
        RemoveSpringPanel();
        ResetClipPanel();
    }

    void FillItems(List<EnvRatingPlayer> all_items)
    {
        TotalHeight = 0;
        for (int i = 0; i < all_items.Count; i++)
        {
            var current_item = all_items[i];
            bool showDotsSeparator = false;

            if (i == 0)
            {
                showDotsSeparator = false;
            }
            else
            {
                var previos_item = all_items[i - 1]; 
                // A gap in rank positions marks skipped places: positions 3 then 7 give 4, so row
                // 7 gets a dots separator, while consecutive ranks get none.
                showDotsSeparator = (current_item.position - previos_item.position) > 1;
            }
            AddItem(all_items[i], showDotsSeparator);
        }
    }

    public void RemoveAllItems()
    {
        // Walks backwards because RemoveItem shrinks RatingItems during the loop.
        for (int i = RatingItems.Count - 1; i > -1; i--)
        {
            RemoveItem(RatingItems[i]);
        }
    }

    public void RemoveItem(RatingElement item)
    {
        RatingItemsData.Remove(item.Data);
        RatingItems.Remove(item);
        Destroy(item.gameObject);
    }


    // Add item to RatingElementController
    RatingElement AddItem(EnvRatingPlayer _item, bool showDotsSeparator)
    {
        float item_pos_x = 0;
        // Worked example at scale 1 with a row height of 100: the first row is placed at y = 0 -
        // 50 + 30 = -20 and TotalHeight becomes 70, so the second row sits at -90. A separator
        // pushes its row, and every row after it, 15 lower.
        float item_pos_y = -TotalHeight - (RealElementRectangle.y / 2) - OffsetBetweenElements;
        if (showDotsSeparator)
        {
            item_pos_y -= SeparatorOffset;
        }
        var item_coords = new Vector3(item_pos_x, item_pos_y, 0);
        var item = RatingElement.CreateRatingElement(transform, item_coords, ScaleMult, _item);
        item.Init(showDotsSeparator);
        TotalHeight += RealElementRectangle.y + OffsetBetweenElements;

        if (showDotsSeparator)
        {
            TotalHeight += SeparatorOffset;
        }
        RatingItems.Add(item);

        return item;
    }


    void SetElementOnTop(Transform curItemTransform)
    {
        RemoveSpringPanel();
        Vector3 worldPosition = curItemTransform.position;
        var item_half_height = RealElementRectangle.y / 2;
        // After the shift, the marker's world y ends half a row height below the top border.
        float deltaYbyItem = (RatingWindow.TopBorderPos().y - item_half_height) - worldPosition.y;
        Vector3 deltaPosition = new Vector3(0, deltaYbyItem, 0);
        ShiftPanel(deltaPosition);
    }

    void SetElementOnMiddle(Transform curItemTransform)
    {
        RemoveSpringPanel();
        Vector3 worldPosition = curItemTransform.position;
        var topPosition = RatingWindow.TopPosUnderText().y;
        var bottomPosition = Initializer.instance.BottomScreenPos();
        // The target is the midpoint between the area under the window's title text and the screen
        // bottom; the panel shifts by that target's difference from the row's world y.
        var middlePosition = (topPosition + bottomPosition) / 2;
        float deltaYbyItem =  middlePosition -  worldPosition.y;
        Vector3 deltaPosition = new Vector3(0, deltaYbyItem, 0);
        ShiftPanel(deltaPosition);
    }
}
