/*
 * Slides four boss elements, the children GuildBossElement_1 to _4, as a ring around the centre
 * index curItemIndex. Left, centre and right are shown, and the element two past the centre waits
 * hidden as a reserve. Show slides all four by one width and fades the outgoing side out and the
 * reserve in. It then rotates the index so the outgoing element becomes the next reserve.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class GuildBossElementsController : MonoBehaviourExt
{

    private const int ITEMS_COUNT = 4;
    private const float ITEM_WIDTH = 300f;
    private const float TWEEN_TIME = 0.25f;

    private List<GuildBossElement> _GuildBossItems;

    private List<GuildBossElement> GuildBossItems
    {
        get
        {
            // Rebuilt when empty, which also resets curItemIndex to 1 so the ring starts from a
            // known centre.
            if (_GuildBossItems == null || _GuildBossItems.Count == 0)
            {
                _GuildBossItems = new List<GuildBossElement>();
                for (int i = 1; i <= ITEMS_COUNT; i++)
                {
                    GuildBossElement current_item = this.transform.Find("GuildBossElement_" + i).GetComponent<GuildBossElement>();
                    _GuildBossItems.Add(current_item);
                }
                curItemIndex = 1;
            }
            return _GuildBossItems;
        }
    }

    /// <summary>
    /// Needs at least three monsters; indexes 0, 1 and 2 go to the left, centre and right elements.
    /// </summary>
    public void InitMonsters(List<GuildBossRaidDataStatic> monsters)
    {
        int current = (curItemIndex + ITEMS_COUNT) % ITEMS_COUNT;
        GuildBossElement prev = GuildBossItems[(curItemIndex + ITEMS_COUNT - 1) % ITEMS_COUNT];
        GuildBossElement curr = GuildBossItems[current];
        GuildBossElement next = GuildBossItems[(curItemIndex + 1) % ITEMS_COUNT];
        GuildBossElement reserv = GuildBossItems[(curItemIndex + 2) % ITEMS_COUNT];

        prev.InitData(monsters[0]);
        curr.InitData(monsters[1]);
        next.InitData(monsters[2]);
        reserv.gameObject.SetActive(false);
        reserv.GetComponent<UIPanel>().alpha = 0;

        for (int i = 0; i < GuildBossItems.Count; i++)
        {
            GuildBossItems[i].SetChosen(i == current);
        }
    }

    public void Show(GuildBossRaidDataStatic reserveMon, Common.VoidDelegate OnSlided, float direction)
    {
        // Zero means no movement, so the callback runs at once; other values are reduced to their
        // sign.
        if (direction == 0)
        {
            OnSlided();
            return;
        }
        else if (direction < 0)
        {
            direction = -1;
        }
        else if (direction > 0)
        {
            direction = 1;
        }
        GuildBossElement left = GuildBossItems[(curItemIndex + ITEMS_COUNT - 1) % ITEMS_COUNT];
        GuildBossElement curr = GuildBossItems[(curItemIndex + ITEMS_COUNT) % ITEMS_COUNT];
        GuildBossElement right = GuildBossItems[(curItemIndex + 1) % ITEMS_COUNT];
        GuildBossElement reserv = GuildBossItems[(curItemIndex + 2) % ITEMS_COUNT];

        // With direction 1 everything moves right, so the reserve is placed one width left of the
        // left element; it fades in while the right element fades out.
        reserv.transform.localPosition = (direction < 0 ? right : left).transform.localPosition + new Vector3(-direction * ITEM_WIDTH, 0, 0);
        reserv.gameObject.SetActive(true);
        Tween(left.transform, direction, direction >= 0 ? -1 : 0);
        Tween(curr.transform, direction, -1);
        Tween(right.transform, direction, direction <= 0 ? -1 : 0);
        Tween(reserv.transform, direction, 1);

        // Example: centre 1 and direction 1 make the centre 0, so reserve 3 becomes the left
        // element and old right element 2 becomes the new reserve.
        curItemIndex -= (int)direction;
        curItemIndex = (curItemIndex + ITEMS_COUNT) % ITEMS_COUNT;

        reserv.InitData(reserveMon);

        Common.VoidDelegate Finish = () =>
        {
            (direction < 0 ? left : right).gameObject.SetActive(false);
            int cur = (curItemIndex + ITEMS_COUNT) % ITEMS_COUNT;
            for (int i = 0; i < GuildBossItems.Count; i++)
            {
				GuildBossItems[i].SetChosen(i == cur);
            }
            OnSlided();
        };
        Initializer.WaitForProcedure(TWEEN_TIME, Finish);
    }

    /// <summary>
    /// An alpha of -1 leaves the panel's alpha unchanged.
    /// </summary>
    void Tween(Transform element, float multipl, float alpha = -1)
    {
        Vector3 newPos = element.localPosition + new Vector3(multipl * ITEM_WIDTH, 0, 0);
        HOTween.To(element, TWEEN_TIME, new TweenParms().Prop("localPosition", newPos));
        if (alpha != -1)
            HOTween.To(element.GetComponent<UIPanel>(), TWEEN_TIME, new TweenParms().Prop("alpha", alpha));
    }
    private int curItemIndex = 1;
}
