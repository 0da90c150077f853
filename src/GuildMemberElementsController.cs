/*
 * Builds and lays out a vertically scrolling list of guild member rows on top of ElementSlider.
 * Member, join-request and recruit records are merged into one GuildMemberElementData list and
 * sorted, and each entry is shown by one GuildMemberElement instantiated from a prefab, with
 * MemberItems[i] displaying MemberItemsData[i]. SetBorders must run first: it measures the prefab,
 * derives the stretch factor and row size that AddItem uses, and stores the border transforms that
 * InitItems and ResetElementSlider read. InitItems then rebuilds or reuses rows, adds up
 * TotalHeight and hands it to the slider. SetElementsState later re-sorts the data and rebinds it
 * to the existing rows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GuildMemberElementsController : ElementSlider
{
    /// <summary>
    /// Sort choice for SetElementsState; No leaves the current order of MemberItemsData untouched.
    /// </summary>
    public enum SortElementsType : int
    {
        No,
        Gems,
        Influence,
        Strength,
    };

    /// <summary>
    /// Z given to the list's rest position in ResetElementSlider.
    /// </summary>
    private const float POSITION_Z = -1f;
    /// <summary>
    /// Negative gap, so rows overlap: with a row height of 40 each row starts 30 below the previous
    /// one (see AddItem).
    /// </summary>
    private const float STANDART_OFFSET_BETWEEN_ELEMENTS = -10;

    public GuildMemberElement memberElementPrefab;
    
    public GuildMemberElement.State elementState;

    #region Width&Height
    /// <summary>
    /// Running height of all rows. AddItem adds the row height plus OffsetBetweenElements for each
    /// row, and the partial path of InitItems subtracts the same amount for each removed row. The
    /// slider is sized from this value.
    /// </summary>
    private float TotalHeight = 0;

    /// <summary>
    /// ItemWidth and OffsetBetweenElements are static, so the values set by the last SetBorders
    /// call are shared by every instance of this controller.
    /// </summary>
    private static float ItemWidth;

    /// <summary>
    /// Row size after the horizontal stretch: x is the prefab width times BgWidthMult, and y is the
    /// prefab height unchanged.
    /// </summary>
    public Vector2 RealElementRectangle;
    private static float OffsetBetweenElements;

    Transform TopBorder;
    Transform BottomBorder;
    Transform RightBorder;
    Transform LeftBorder;

    Vector2 _StandartElementRectangle = Vector2.zero;

    /// <summary>
    /// Prefab's measured size, computed on first read. A throwaway element is instantiated, its
    /// NGUI widget bounds are measured and the object is destroyed. Vector2.zero marks the cache as
    /// empty.
    /// </summary>
    Vector2 StandartElementRectangle
    {
        get
        {
            if (_StandartElementRectangle == Vector2.zero)
            {
                GuildMemberElement fake_element = CreateFakeGuildMemberElement();
                Vector3 bounds = NGUIMath.CalculateAbsoluteWidgetBounds(fake_element.transform).size;
                _StandartElementRectangle = new Vector2(bounds.x, bounds.y);
                GameObject.Destroy(fake_element.gameObject);
            }
            return _StandartElementRectangle;
        }
    }

    #endregion

    /// <summary>
    /// Stores the border transforms and derives the horizontal stretch. Example: borders 600 apart
    /// and a prefab width of 300 give BgWidthMult 2, ItemWidth 600 and RealElementRectangle (600,
    /// prefab height). bottomBorder may be null; InitItems then falls back to
    /// Initializer.BottomRight.
    /// </summary>
    public void SetBorders(Transform topBorder, Transform leftBorder, Transform rightBorder, Transform bottomBorder = null)
    {
        TopBorder = topBorder;
        LeftBorder = leftBorder;
        RightBorder = rightBorder;
        BottomBorder = bottomBorder;

        float actual_width = Mathf.Abs(RightBorder.position.x - LeftBorder.position.x);
        float standart_element_width = StandartElementRectangle.x;

        BgWidthMult = actual_width / standart_element_width;

        OffsetBetweenElements = STANDART_OFFSET_BETWEEN_ELEMENTS;
        ItemWidth = standart_element_width * BgWidthMult;

        RealElementRectangle = new Vector2(StandartElementRectangle.x * BgWidthMult, StandartElementRectangle.y);
    }

    /// <summary>
    /// Scrolls the panel so the given row's centre sits half a row height below the top border.
    /// Example: top border at y 100, row height 40 and row at y 50 give a target of 80, so the
    /// panel shifts by +30.
    /// </summary>
    public void SetElementOnTop(Transform curItemTransform)
    {
        RemoveSpringPanel();
        var curItemPos = curItemTransform.position;
        float tabsWidtOffset = RealElementRectangle.y/ 2;
        float tabsYPosTop = TopBorder.position.y - tabsWidtOffset;
        float shiftLenghtY = tabsYPosTop - curItemPos.y;
        Vector3 relative = new Vector3(0f, shiftLenghtY, 0f);
        ShiftPanel(relative);
    }

    /// <summary>
    /// Merges members, then requests, then recruits into one list and sorts it by rank, state and
    /// influence. requests_data and recruits_data may be null and are then skipped; members_data is
    /// iterated without a check.
    /// </summary>
    private List<GuildMemberElementData> ConvertToGuildMemberElementData(List<GuildMemberData> members_data, List<MemberRequestInfo> requests_data, List<RequestProfile> recruits_data)
    {
        var memberDatas = new List<GuildMemberElementData>();

        foreach (var member_data in members_data)
        {
            var memberData = new GuildMemberElementData(member_data);
            memberDatas.Add(memberData);
        }

        if (requests_data != null)
        {
            foreach (var req_data in requests_data)
            {
                var memberData = new GuildMemberElementData(req_data);
                memberDatas.Add(memberData);
            }
        }

        if (recruits_data != null)
        {
            foreach (var recruit_data in recruits_data)
            {
                var memberData = new GuildMemberElementData(recruit_data);
                memberDatas.Add(memberData);
            }
        }

        memberDatas.Sort(MembersSortByInfluenceAndRankFunction);

        return memberDatas;
    }

    /// <summary>
    /// Parallel lists: MemberItems[i] shows MemberItemsData[i]. SetElementsState indexes both up to
    /// the row count.
    /// </summary>
    List<GuildMemberElementData> MemberItemsData = new List<GuildMemberElementData>();
    List<GuildMemberElement> MemberItems = new List<GuildMemberElement>();

    /// <summary>
    /// Refreshes the list from fresh data. With full_init every row is destroyed and rebuilt, and
    /// the first row is then scrolled to the top. Without it, existing rows are reused in order,
    /// surplus rows are destroyed, missing ones are appended, and the scroll offset from before the
    /// call is restored.
    /// </summary>
    public void InitItems(List<GuildMemberData> members_data, List<MemberRequestInfo> requests_data, List<RequestProfile> recruits_data, GuildMemberElement.State element_state, bool full_init)
    {
        // Captured before ResetElementSlider moves the panel, so the partial path can shift back
        // to it.
        Vector3 curLocPos = transform.localPosition;

        this.elementState = element_state;
        Vector3 relativeTop = TopBorder.position;
        Vector3 relativeBottom = BottomBorder != null ? BottomBorder.position : Initializer.BottomRight.position;
        // Borders converted into the parent's local space, which is the space InitVerticalSlider
        // receives.
        Vector3 localTop = transform.parent.InverseTransformPoint(relativeTop);
        Vector3 localBottom = transform.parent.InverseTransformPoint(relativeBottom);

        if (full_init)
        {
            RemoveAllItems();
        }

        MemberItemsData = ConvertToGuildMemberElementData(members_data, requests_data, recruits_data);

        ResetElementSlider();
        
        if (full_init)
        {
            FillItems(MemberItemsData);
        }
        else
        {
            // Rebinds the new sorted data to existing rows by index; rows beyond the data count
            // are destroyed.
            for (int i = 0; i < MemberItems.Count; i++)
            {
                if (i < MemberItemsData.Count)
                {
                    MemberItems[i].Data = MemberItemsData[i];
                    MemberItems[i].Init(this.elementState);
                }
                else
                {
                    RemoveItem(MemberItems[i]);
                    TotalHeight = TotalHeight - RealElementRectangle.y - OffsetBetweenElements;
                    // RemoveItem shrinks MemberItems, so the same index now holds the next row.
                    // Example: with 5 rows and 3 entries, index 3 is removed twice, leaving 3
                    // rows.
                    i--;
                }
            }

            // Appends rows for entries beyond the reused ones; AddItem continues from the current
            // TotalHeight.
            for (int i = MemberItems.Count; i < MemberItemsData.Count; i++)
            {
                AddItem(MemberItemsData[i]);
            }
        }

        InitVerticalSlider(TotalHeight, localTop, localBottom, ItemWidth);

        RestrictWithinBounds();

        if (full_init)
        {
            if (MemberItems != null && MemberItems.Count > 0)
            {
                SetElementOnTop(MemberItems[0].transform);
            }
        }
        else
        {
            // Example: the panel was scrolled to local y 250 and ResetElementSlider put it back at
            // 0, so it is shifted by 250 to keep the same rows in view.
            var shiftLenghtY = curLocPos.y - transform.localPosition.y;
            Vector3 relative = new Vector3(0f, shiftLenghtY, 0f);
            ShiftPanel(relative);
        }
    }

    /// <summary>
    /// Changes the display mode, optionally re-sorts MemberItemsData, then re-initialises every row
    /// with the entry at its index. The Influence sort ignores rank in GUILD_STATS and sorts by
    /// rank first otherwise.
    /// </summary>
    public void SetElementsState(GuildMemberElement.State _state, SortElementsType sortType = SortElementsType.No)
    {
        elementState = _state;

        if (sortType == SortElementsType.Gems)
        {
            MemberItemsData.Sort(MembersSortOnlyByGemsFunction);
        }
        else if (sortType == SortElementsType.Influence)
        {
            if (_state == GuildMemberElement.State.GUILD_STATS)
            {
                MemberItemsData.Sort(MembersSortByInfluenceFunction);
            }
            else
            {
                MemberItemsData.Sort(MembersSortByInfluenceAndRankFunction);
            }
        }
        else if (sortType == SortElementsType.Strength)
        {
            MemberItemsData.Sort(MembersSortByStrengthFunction);
        }

        // Rows are rebound in place, and none are added or removed here, so the row count must not
        // exceed the data count.
        for (int i = 0; i < MemberItems.Count; i++)
        {
            MemberItems[i].Data = MemberItemsData[i];
            MemberItems[i].Init(elementState);
        }
    }

    /// <summary>
    /// Marks every row's data as able to attack and re-initialises each row in the current state.
    /// </summary>
    public void ResetCanAttackFlag()
    {
        Debug.LogError("ResetCanAttackFlag");
        foreach (var item in MemberItems)
        {
            item.Data.CanAttack = true;
            item.Init(elementState);
        }
    }

    #region Helper Functions

    /// <summary>
    /// Returns the panel to its rest position. The rest position is computed on the first call,
    /// while initPosition is still zero: the current local position, with x at the midpoint of the
    /// left and right borders and z at POSITION_Z. Later calls reuse it.
    /// </summary>
    public void ResetElementSlider()
    {
        if (initPosition == Vector3.zero)
        {
            initPosition = transform.localPosition;
            float middel_width = (LeftBorder.position.x + RightBorder.position.x) / 2;
            initPosition.x = middel_width;
            initPosition.z = POSITION_Z;
        }
        transform.localPosition = initPosition; 
        RemoveSpringPanel();
        ResetClipPanel();
    }

    private void FillItems(List<GuildMemberElementData> all_items)
    {
        // Starts from zero so the first row is placed at the top.
        TotalHeight = 0;

        for (int i = 0; i < all_items.Count; i++)
        {
            AddItem(all_items[i]);
        }
    }

    public void RemoveAllItems()
    {
        // Walks backwards because RemoveItem removes from MemberItems during the loop.
        for (int i = MemberItems.Count - 1; i > -1; i--)
        {
            RemoveItem(MemberItems[i]);
        }
    }

    /// <summary>
    /// Drops the row and its data entry from both lists before destroying the GameObject.
    /// </summary>
    public void RemoveItem(GuildMemberElement item)
    {
        MemberItemsData.Remove(item.Data);
        MemberItems.Remove(item);

        GameObject.Destroy(item.gameObject);
    }

    /// <summary>
    /// Horizontal stretch applied to each new row's background; set by SetBorders.
    /// </summary>
    private float BgWidthMult = 1f;

    /// <summary>
    /// Rest position of the panel; Vector3.zero means it has not been computed yet.
    /// </summary>
    Vector3 initPosition = Vector3.zero;

    /// <summary>
    /// Places a new row under the existing ones, centred on its slot. Example with row height 40
    /// and offset -10: the first row gets y = 0 - 20 + 10 = -10 and TotalHeight becomes 30; the
    /// second row gets y = -30 - 20 + 10 = -40.
    /// </summary>
    private GuildMemberElement AddItem(GuildMemberElementData _item)
    {
        float left_x_pos = 0;
        float top_y_relative_pos = - TotalHeight - RealElementRectangle.y / 2 - OffsetBetweenElements;
        Vector3 coords_pos = new Vector3(left_x_pos, top_y_relative_pos, 0);

        var item = CreateGuildMemberElement(coords_pos, BgWidthMult, _item);
        item.Init(elementState);

        TotalHeight = TotalHeight + RealElementRectangle.y + OffsetBetweenElements;

        MemberItems.Add(item);

        return item;
    }

    private GuildMemberElement CreateGuildMemberElement(Vector3 coords, float bgMult, GuildMemberElementData member_data)
    {
        // Parented to this controller so it moves with the scrolling panel, and named after the
        // entry id.
        GuildMemberElement newElement = GameObject.Instantiate(memberElementPrefab) as GuildMemberElement;
        newElement.transform.parent = transform;
        newElement.transform.localPosition = coords;
        newElement.name = "member_element_" + member_data.id;

        GuildMemberElement element = newElement.GetComponent<GuildMemberElement>() as GuildMemberElement;
        element.Data = member_data;
        element.SetBGMult(bgMult);

        return element;
    }

    /// <summary>
    /// Only for measuring the prefab: parented to the GUI root and placed at (-1000, -1000), away
    /// from the list, until it is destroyed.
    /// </summary>
    private GuildMemberElement CreateFakeGuildMemberElement()
    {
        GuildMemberElement newElement = GameObject.Instantiate(memberElementPrefab) as GuildMemberElement;
        newElement.transform.parent = Initializer.GUI_Root.transform;
        newElement.transform.localPosition = new Vector3(-1000, -1000, 0);
        newElement.name = "fake_element_to_remove";

        return newElement;
    }

    #endregion

    /// <summary>
    /// Each comparator negates CompareTo, so higher values sort first. This one orders by rank,
    /// then by state value, then by points for MEMBER entries and by MaxArmyStrength for the rest.
    /// </summary>
    private static int MembersSortByPointsFunction(GuildMemberElementData m1, GuildMemberElementData m2)
    {
        int m1_position = GetCompareIntByRank(m1.rank);
        int m2_position = GetCompareIntByRank(m2.rank);

        int ret = -m1_position.CompareTo(m2_position);
        if (ret == 0)
        {
            int m1_state_position = (int)m1.state;
            int m2_state_position = (int)m2.state;

            int ret2 = -m1_state_position.CompareTo(m2_state_position);

            if (ret2 == 0)
            {
                if (m1.state == GuildMemberElementData.State.MEMBER)
                {
                    return -m1.points.CompareTo(m2.points);
                }
                else
                {
                    return -m1.MaxArmyStrength().CompareTo(m2.MaxArmyStrength());
                }
            }
            else
            {
                return ret2;
            }
        }
        else
        {
            return ret;
        }
    }

    /// <summary>
    /// Order applied after every conversion and for the Influence sort outside GUILD_STATS: rank
    /// first (GM highest), then higher state value, then influence for MEMBER entries and
    /// MaxArmyStrength otherwise. Only m1.state is checked because both states are equal at that
    /// point.
    /// </summary>
    private static int MembersSortByInfluenceAndRankFunction(GuildMemberElementData m1, GuildMemberElementData m2)
    {
        int m1_position = GetCompareIntByRank(m1.rank);
        int m2_position = GetCompareIntByRank(m2.rank);

        int ret = -m1_position.CompareTo(m2_position);
        if (ret == 0)
        {
            int m1_state_position = (int)m1.state;
            int m2_state_position = (int)m2.state;

            int ret2 = -m1_state_position.CompareTo(m2_state_position);

            if (ret2 == 0)
            {
                if (m1.state == GuildMemberElementData.State.MEMBER)
                {
                    return -m1.influence.CompareTo(m2.influence);
                }
                else
                {
                    return -m1.MaxArmyStrength().CompareTo(m2.MaxArmyStrength());
                }
            }
            else
            {
                return ret2;
            }
        }
        else
        {
            return ret;
        }
    }

    /// <summary>
    /// Influence sort for GUILD_STATS: the same order without the rank step, so a high-influence
    /// member can come before an officer.
    /// </summary>
    private static int MembersSortByInfluenceFunction(GuildMemberElementData m1, GuildMemberElementData m2)
    {
        int m1_state_pos = (int)m1.state;
        int m2_state_pos = (int)m2.state;

        int ret = -m1_state_pos.CompareTo(m2_state_pos);

        if (ret == 0)
        {
            if (m1.state == GuildMemberElementData.State.MEMBER)
            {
                return -m1.influence.CompareTo(m2.influence);
            }
            else
            {
                return -m1.MaxArmyStrength().CompareTo(m2.MaxArmyStrength());
            }
        }
        else
        {
            return ret;
        }
    }

    /// <summary>
    /// Same order as the influence-and-rank comparator, with gems instead of influence as the last
    /// key for MEMBER entries.
    /// </summary>
    private static int MembersSortByGemsFunction(GuildMemberElementData m1, GuildMemberElementData m2)
    {
        int m1_position = GetCompareIntByRank(m1.rank);
        int m2_position = GetCompareIntByRank(m2.rank);

        int ret = -m1_position.CompareTo(m2_position);
        if (ret == 0)
        {
            int m1_state_position = (int)m1.state;
            int m2_state_position = (int)m2.state;

            int ret2 = -m1_state_position.CompareTo(m2_state_position);

            if (ret2 == 0)
            {
                if (m1.state == GuildMemberElementData.State.MEMBER)
                {
                    return - m1.gems.CompareTo(m2.gems);
                }
                else
                {
                    return - m1.MaxArmyStrength().CompareTo(m2.MaxArmyStrength());
                }
            }
            else
            {
                return ret2;
            }
        }
        else
        {
            return ret;
        }
    }

    /// <summary>
    /// Gems sort: most gems first, with ties broken by rank, then state, then strength for
    /// non-member entries.
    /// </summary>
    private static int MembersSortOnlyByGemsFunction(GuildMemberElementData m1, GuildMemberElementData m2)
    {
        int ret = -m1.gems.CompareTo(m2.gems);

        if (ret == 0)
        {
            int m1_position = GetCompareIntByRank(m1.rank);
            int m2_position = GetCompareIntByRank(m2.rank);

            int ret2 = -m1_position.CompareTo(m2_position);
            if (ret2 == 0)
            {
                int m1_state_position = (int)m1.state;
                int m2_state_position = (int)m2.state;

                int ret3 = -m1_state_position.CompareTo(m2_state_position);

                if (ret3 == 0)
                {
                    if (m1.state == GuildMemberElementData.State.MEMBER)
                    {
                        return -m1.gems.CompareTo(m2.gems);
                    }
                    else
                    {
                        return -m1.MaxArmyStrength().CompareTo(m2.MaxArmyStrength());
                    }
                }
                else
                {
                    return ret3;
                }
            }
            else
            {
                return ret2;
            }
        }
        else
        {
            return ret;
        }        
    }

    /// <summary>
    /// Strength sort: highest MaxArmyStrength first, with ties broken by rank and then by state
    /// value.
    /// </summary>
    private static int MembersSortByStrengthFunction(GuildMemberElementData m1, GuildMemberElementData m2)
    {
        int ret = -m1.MaxArmyStrength().CompareTo(m2.MaxArmyStrength());
        if (ret != 0)
            return ret;

        int m1_position = GetCompareIntByRank(m1.rank);
        int m2_position = GetCompareIntByRank(m2.rank);

        int ret2 = -m1_position.CompareTo(m2_position);
        if (ret2 == 0)
        {
            int m1_state_position = (int)m1.state;
            int m2_state_position = (int)m2.state;

            int ret3 = -m1_state_position.CompareTo(m2_state_position);

            return ret3;
        }
        else
        {
            return ret2;
        }
    }

    /// <summary>
    /// Maps ranks to ascending priority, from GM at 5 down to None at 0; any rank not listed also
    /// maps to 0.
    /// </summary>
    private static int GetCompareIntByRank(PlayerGuildRank rank)
    {
        switch (rank)
        {
            case PlayerGuildRank.GM:
                {
                    return 5;
                }
            case PlayerGuildRank.OFFICER:
                {
                    return 4;
                }
            case PlayerGuildRank.SERGEANT:
                {
                    return 3;
                }
            case PlayerGuildRank.TREASURER:
                {
                    return 2;
                }
            case PlayerGuildRank.MEMBER:
                {
                    return 1;
                }
            case PlayerGuildRank.None:
                {
                    return 0;
                }
        }

        return 0;        
    }
}
