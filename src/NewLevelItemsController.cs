/*
 * Drives a horizontal strip of level-unlock items that scrolls one level at a time through a list
 * of newly reached levels. Init clears any old items and builds items for the current level and up
 * to two levels on each side, placing each ITEM_SHIFT units apart by its distance from
 * current_level. The next Update runs a one-time entrance animation. SlideLeft and SlideRight
 * tween every item sideways, create the item two steps ahead when it is missing, and then rescale
 * and refade the neighbours. NewLevelItems and AllItemDate are kept in ascending level order, and
 * isSliding blocks a new slide until the current one ends.
 */
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;

public class NewLevelItemsController : MonoBehaviourExt
{
    private readonly int levels_to_show = 6;

    private int first_level_to_show;

    /// <summary>
    /// Unlock data for each built item, added at the same end as the matching entry in
    /// NewLevelItems so both lists stay in level order.
    /// </summary>
    private List<UnlockItem> AllItemDate;

    private List<NewLevelItem> NewLevelItems;

    public int current_level;

    private int last_level_to_show;
    /// <summary>
    /// The list passed to Init; its first and last entries bound the range, and membership decides
    /// how each item is flagged.
    /// </summary>
    private List<int> new_levels;

    public bool isSliding;

    private static readonly float ITEM_SHIFT = 235f;
    private static readonly float SCROLL_TIME = 0.3f;

    /// <summary>
    /// One-shot flag set by Init, so the entrance animation runs on the first Update after the
    /// items exist and is then cleared.
    /// </summary>
    private bool first_appear;

    private static readonly float FIRST_APPEAR_TIME = 0.3f;

    public void Update()
    {
        if (first_appear)
        {
            int currIndx = NewLevelItems.FindIndex(x => x.levelNumber == current_level);

            // Runs when the current item's fade-in ends: neighbours are shown faded at full alpha
            // at once, and the current item finishes its appear state.
            TweenDelegate.TweenCallback a = () =>
            {
                // Init sets current_level to the first level, so this branch is skipped unless a
                // slide happens before the next Update.
                if (current_level > first_level_to_show)
                {
                    NewLevelItems[currIndx - 1].SetAlpha(1f, 0f);
                    NewLevelItems[currIndx - 1].SetItemFaded(true);
                }

                if (NewLevelItems.Count > currIndx + 1)
                {
                    NewLevelItems[currIndx + 1].SetItemFaded(true);
                    NewLevelItems[currIndx + 1].SetAlpha(1f, 0f);
                }

                NewLevelItems[currIndx].FirstAppear(true);
            };

            // The current item starts three times larger and shrinks to normal size over
            // FIRST_APPEAR_TIME while its alpha rises, and callback a fires when that fade
            // completes.
            NewLevelItems[currIndx].FirstAppear(false);
            NewLevelItems[currIndx].transform.localScale = new Vector3(3f, 3f, 1f);
            HOTween.To(
                NewLevelItems[currIndx].transform,
                FIRST_APPEAR_TIME,
                new TweenParms().Prop("localScale", new Vector3(1f, 1f, 1f)).Ease(EaseType.EaseInCubic));
            NewLevelItems[currIndx].SetAlpha(1, FIRST_APPEAR_TIME, a);
            first_appear = false;
        }
    }

    /// <summary>
    /// An empty list throws at the index lookups. With cur_l = [5, 6, 7, 8], the current level is
    /// 5, items are built for 5, 6 and 7, and they sit at x offsets 0, 235 and 470.
    /// </summary>
    public void Init(List<int> cur_l)
    {
        new_levels = cur_l;

        first_appear = true;
        last_level_to_show = new_levels[new_levels.Count - 1];
        first_level_to_show = new_levels[0];
        current_level = cur_l[0];

        int first_i = Mathf.Max(current_level - 2, first_level_to_show);
        int last_i = Mathf.Min(last_level_to_show, current_level + 2);

        ClearItems();

        AllItemDate = new List<UnlockItem>();

        for (int i = first_i; i <= last_i; i++)
        {
            add_to_end(i);
        }
    }

    /// <summary>
    /// Builds the item for level i at its final slot, offset (i - current_level) * ITEM_SHIFT from
    /// the controller's local x, and appends it, so levels must be added in ascending order.
    /// </summary>
    private void add_to_end(int i)
    {
        UnlockItem UI = UnlockItemsHelper.GetUnlockItemForLevel(i, true);

        AllItemDate.Add(UI);
        int cur_offset = i - current_level;
        Vector3 cur_pos = new Vector3(
            cur_offset * ITEM_SHIFT + transform.localPosition.x,
            transform.localPosition.y,
            transform.localPosition.z);

        NewLevelItem CI = NewLevelItem.CreateItem(transform, cur_pos, i);
        // An item is hidden when its level lies beyond the last listed level; the third argument
        // marks whether the level itself is in the list.
        bool hidden = i > new_levels[new_levels.Count - 1];
        CI.Init(UI, hidden, new_levels.Contains(i));
        CI.GetComponent<DescriptionShower>().tipString = UI.Tip();

        NewLevelItems.Add(CI);
    }

    public string GetTitleText()
    {
        // Drops the %lev% placeholder from the localized title instead of filling in a number.
        return Localization.instance.Get("#level_reached").Replace("%lev%", string.Empty);
    }

    /// <summary>
    /// Destroys the item objects from the end of the list backwards, then starts an empty list;
    /// AllItemDate is reset separately by Init.
    /// </summary>
    private void ClearItems()
    {
        if (NewLevelItems != null)
        {
            for (int i = NewLevelItems.Count - 1; i > -1; i--)
            {
                Destroy(NewLevelItems[i].gameObject);
            }
        }

        NewLevelItems = new List<NewLevelItem>();
    }

    /// <summary>
    /// The level must already have an item, since a missing level gives index -1 and the indexer
    /// throws.
    /// </summary>
    private void setItemWork(int level_index, bool is_faded)
    {
        int CI = NewLevelItems.FindIndex(x => x.levelNumber == level_index);
        NewLevelItems[CI].SetItemFaded(is_faded);
    }

    /// <summary>
    /// Leaves only the current item unfaded and fades the neighbours on either side that fall
    /// inside the first/last range.
    /// </summary>
    private void makeReadyToShow()
    {
        if (current_level - 1 >= first_level_to_show)
        {
            setItemWork(current_level - 1, true);
        }

        setItemWork(current_level, false);

        if (current_level + 1 <= last_level_to_show)
        {
            setItemWork(current_level + 1, true);
        }
    }

    /// <summary>
    /// Moves the view one level down: every item tweens ITEM_SHIFT to the right, current_level
    /// drops by one, and the item two levels below is created at index 0 if it is missing and in
    /// range.
    /// </summary>
    public void SlideLeft()
    {
        if (isSliding)
        {
            return;
        }

        isSliding = true;

        TweenDelegate.TweenCallback b = () =>
        {
            isSliding = false;
        };

        for (int i = 0; i < NewLevelItems.Count; i++)
        {
            HOTween.To(
                NewLevelItems[i].transform,
                SCROLL_TIME,
                new TweenParms().Prop(
                    "localPosition",
                    NewLevelItems[i].transform.localPosition + new Vector3(ITEM_SHIFT, 0f, 0f)));
        }

        current_level--;

        bool need_to_insert = NewLevelItems.FindIndex(x => x.levelNumber == current_level - 2) == -1;

        if (need_to_insert && current_level - 2 >= first_level_to_show)
        {
            UnlockItem UI = UnlockItemsHelper.GetUnlockItemForLevel(current_level - 2, true);
            AllItemDate.Insert(0, UI);
            // Placed directly at offset -2 from the new current level, which is its final slot, so
            // it is not tweened with the others.
            Vector3 cur_pos = new Vector3(
                -2 * ITEM_SHIFT + transform.localPosition.x,
                transform.localPosition.y,
                transform.localPosition.z);

            NewLevelItem CI = NewLevelItem.CreateItem(transform, cur_pos, current_level - 2);
            bool hidden = current_level - 2 > new_levels[new_levels.Count - 1];
            CI.Init(UI, hidden, new_levels.Contains(current_level - 2));
            CI.GetComponent<DescriptionShower>().tipString = UI.Tip();
            NewLevelItems.Insert(0, CI);
        }

        makeReadyToShow();

        // Looked up again after the possible insert at index 0, so the scale tweens target the new
        // current item at 1 and its neighbours at 0.8.
        int new_cur_pos = NewLevelItems.FindIndex(x => x.levelNumber == current_level);

        HOTween.To(NewLevelItems[new_cur_pos].transform, SCROLL_TIME, new TweenParms().Prop("localScale", new Vector3(1f, 1f, 1f)));
        HOTween.To(NewLevelItems[new_cur_pos + 1].transform, SCROLL_TIME, new TweenParms().Prop("localScale", new Vector3(0.8f, 0.8f, 1f)));

        // The left neighbour's fade-in carries callback b, so isSliding clears when that fade
        // ends; with no left neighbour no callback runs and the flag is cleared at once.
        if (current_level - 1 >= first_level_to_show)
        {
            HOTween.To(NewLevelItems[new_cur_pos - 1].transform, SCROLL_TIME, new TweenParms().Prop("localScale", new Vector3(0.8f, 0.8f, 1f)));
            NewLevelItems[new_cur_pos - 1].SetAlpha(1f, SCROLL_TIME, b);
        }
        else
        {
            isSliding = false;
        }

        // The item two to the right of the new current one is made transparent at once.
        NewLevelItems[new_cur_pos + 2].SetAlpha(0f, 0f);
    }

    /// <summary>
    /// Mirror of SlideLeft: items tween ITEM_SHIFT to the left, current_level rises by one, and
    /// add_to_end creates the item two levels above at its final slot when it is missing and not
    /// past the last level.
    /// </summary>
    public void SlideRight()
    {
        if (isSliding)
        {
            return;
        }

        isSliding = true;


        for (int i = 0; i < NewLevelItems.Count; i++)
        {
            HOTween.To(
                NewLevelItems[i].transform,
                SCROLL_TIME,
                new TweenParms().Prop(
                    "localPosition",
                    NewLevelItems[i].transform.localPosition - new Vector3(ITEM_SHIFT, 0f, 0f)));
        }

        TweenDelegate.TweenCallback b = () =>
        {
            isSliding = false;
        };

        current_level++;

        bool need_to_add = NewLevelItems.FindIndex(x => x.levelNumber == current_level + 2) == -1;

        if (need_to_add && current_level + 2 <= last_level_to_show)
        {
            add_to_end(current_level + 2);
        }

        makeReadyToShow();

        int new_cur_pos = NewLevelItems.FindIndex(x => x.levelNumber == current_level);

        HOTween.To(NewLevelItems[new_cur_pos - 1].transform, SCROLL_TIME, new TweenParms().Prop("localScale", new Vector3(0.8f, 0.8f, 1f)));
        HOTween.To(NewLevelItems[new_cur_pos].transform, SCROLL_TIME, new TweenParms().Prop("localScale", new Vector3(1f, 1f, 1f)));

        // When this branch is skipped no fade callback will clear isSliding, so it is cleared at
        // once.
        if (new_cur_pos <= last_level_to_show - 1)
        {
            HOTween.To(NewLevelItems[new_cur_pos + 1].transform, SCROLL_TIME, new TweenParms().Prop("localScale", new Vector3(0.8f, 0.8f, 1f)));
            NewLevelItems[new_cur_pos + 1].SetAlpha(1f, SCROLL_TIME, b);
        }
        else
        {
            isSliding = false;
        }

        if (new_cur_pos - 2 >= 0)
        {
            NewLevelItems[new_cur_pos - 2].SetAlpha(0f, 0f);
        }
    }

    /// <summary>
    /// Sliding left is allowed while the current level is above the first listed level.
    /// </summary>
    public bool SlideLeftEnable()
    {
        return current_level > first_level_to_show;
    }

    public bool SlideRightEnable()
    {
        return current_level < last_level_to_show - 1;
    }
}
