/*
 * Builds a vertical scrolling list of boss raid rating rows inside a slider panel. SetElementWidth
 * must run first, because it sets the static scale and row metrics that AddItem uses to stack
 * rows. Init clears old rows and resets the panel to its first recorded position. It then stacks
 * one row per data entry while adding to TotalHeight, passes that height and the window's bounds
 * to the vertical slider, and shifts the panel so the Top_Offset marker sits just under the top
 * border.
 */
using UnityEngine;
using System.Collections.Generic;

public class BossRaidRatingElementController : ElementSlider
{
    #region variables

    private const float POSITION_Z = -1;
    private const float STANDART_OFFSET_BETWEEN_ELEMENTS = 15;

    /// <summary>
    /// Static, so the metrics set by SetElementWidth are shared by every instance.
    /// </summary>
    private static float ItemWidth;
    private static float ScaleMult = 1.0f;
    public static Vector2 RealElementRectangle;
    private float TotalHeight = 0;

    private Transform _Top_Offset;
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
    /// Stays zero until SetElementWidth sets it.
    /// </summary>
    private static float OffsetBetweenElements; //временная величина

    private Vector3 initPosition = Vector3.zero;

    private List<BossRaidRatingElement> RatingItems = new List<BossRaidRatingElement>();

    private List<GuildBossRaidRatingData> RatingItemsData = new List<GuildBossRaidRatingData>();

    #endregion

    #region functions

    #region public

    public void SetElementWidth(float element_width)
    {
        float el_Width = BossRaidRatingElement.StandartElementRectangle.x;
        // Only the width is scaled. For a standard width of 400 and a requested 600, ScaleMult is
        // 1.5, while RealElementRectangle.y keeps the standard height.
        float newScaleMult = element_width / el_Width;

        ScaleMult = newScaleMult;
        OffsetBetweenElements = STANDART_OFFSET_BETWEEN_ELEMENTS;
        ItemWidth = el_Width * ScaleMult;
        RealElementRectangle = BossRaidRatingElement.StandartElementRectangle;
        RealElementRectangle.x *= ScaleMult;
    }

    public void Init(
            List<GuildBossRaidRatingData> items_data)
    {
        Vector3 mainBoundVec = BossRaidRatingWindow.TopBorderPos();
        Vector3 CasheBoundVec = Initializer.BottomRight.position;

        // Bounds are converted into the parent's local space for the slider setup.
        Vector3 top = transform.parent.InverseTransformPoint(mainBoundVec);
        Vector3 bot = transform.parent.InverseTransformPoint(CasheBoundVec);

        RemoveAllItems();
        // Keeps a reference to the caller's list, so later RemoveItem calls also remove entries
        // from that list.
        RatingItemsData = items_data;

        ResetElementSlider();
        FillItems( RatingItemsData);

        InitVerticalSlider(TotalHeight, top, bot, ItemWidth);

        MoveToLocalPosition(initPosition);

        string TestAccountID = JalviRo.GetAccountId();
        TestAccountID = TestAccountID.Replace(" ", string.Empty);

        SetElementOnTop(Top_Offset);        

        RestrictWithinBounds();
    }

    public void ResetElementSlider()
    {
        RemoveAllItems();
        // A zero initPosition marks the first call. The position is recorded once, centred
        // horizontally between the window's borders at z = -1, and reused on every later reset.
        if (initPosition == Vector3.zero)
        {

            initPosition = transform.localPosition;
            float xCoord = (BossRaidRatingWindow.GetLeftBorderPosition().x + BossRaidRatingWindow.GetRightBorderPosition().x) / 2.0f;
            initPosition.x = xCoord;
            initPosition.z = POSITION_Z;
        }
        transform.localPosition = initPosition;
        RemoveSpringPanel();
        ResetClipPanel();
    }

    #endregion

    #region protected

    private void FillItems(List<GuildBossRaidRatingData> all_items)
    {
        TotalHeight = 0;
        for ( int i = 0; i < all_items.Count; i++ )
        {
            GuildBossRaidRatingData _data = all_items[i];
            var _item = AddItem(all_items[i]);
        }

        
    }

    public void RemoveAllItems()
    {
        for (int j = RatingItems.Count - 1; j > -1; j--)
            RemoveItem(RatingItems[j]);
    }

    public void RemoveItem(BossRaidRatingElement item)
    {
        RatingItemsData.Remove(item.Data);
        RatingItems.Remove(item);
        Destroy(item.gameObject);        
    }

    private BossRaidRatingElement AddItem(GuildBossRaidRatingData _item)
    {
        float x = 0;
        // Rows stack downward from the top. With a row height of 100 and an offset of 15, the
        // first centre is at y = -65 and TotalHeight becomes 115, so the second centre is at -180.
        float y = -TotalHeight - RealElementRectangle.y / 2 - OffsetBetweenElements;
        Vector3 pos = new Vector3(x, y, 0);

        BossRaidRatingElement element = BossRaidRatingElement.CreateBossRaidRatingElement(transform, pos, ScaleMult, _item);
        element.Init();

        TotalHeight += RealElementRectangle.y + OffsetBetweenElements;

        RatingItems.Add(element);
        return element;
    }

    private void SetElementOnTop(Transform curItemTransform)
    {
        RemoveSpringPanel();
        Vector3 pos = curItemTransform.position;

        // Moves the panel so the marker's world y lands half a row height below the window's top
        // border.
        float yTopBound = RealElementRectangle.y / 2;
        float yCenter = BossRaidRatingWindow.TopBorderPos().y - yTopBound;
        float dit = yCenter - pos.y;
        Vector3 shift = new Vector3(0, dit, 0);
        ShiftPanel(shift);
    }

    /// <summary>
    /// Same shift, but centres the marker between the area under the window's text and the bottom
    /// of the screen.
    /// </summary>
    private void SetElementOnMiddle(Transform curItemTransform)
    {
        RemoveSpringPanel();
        Vector3 pos = curItemTransform.position;
        float topBound = BossRaidRatingWindow.TopPosUnderText().y;
        float botBound = Initializer.instance.BottomScreenPos();
        float yCenter = (topBound + botBound) / 2;
        float dit = yCenter - pos.y;
        Vector3 shift = new Vector3(0, dit, 0);
        ShiftPanel(shift);
    }

    #endregion

    #endregion
}
