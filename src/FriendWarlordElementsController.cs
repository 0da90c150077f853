using System.Collections.Generic;
using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// The friends' warlords side by side (previous, current, next: children Element_1 ... 3); a move
/// slides the row one place and the shown warlord becomes the current one.
/// </summary>
public class FriendWarlordElementsController : MonoBehaviour
{
    const float SLOT_WIDTH = 400f;
    const float SLIDE_TIME = 0.3f;

    FriendWarlordElement Slot(int i) { return transform.Find("Element_" + (i + 1)).GetComponent<FriendWarlordElement>(); }

    public void InitMonsters(List<MonsterData> monsters)
    {
        for (int i = 0; i < 3; i++)
        {
            FriendWarlordElement slot = Slot(i);
            slot.transform.localPosition = new Vector3(SLOT_WIDTH * (i - 1), 0f, 0f);
            slot.gameObject.SetActive(monsters[i] != null);
            if (monsters[i] != null)
                slot.InitData(monsters[i]);
        }
    }

    /// <summary>
    /// Slides the row by direction (1: to the right, bringing the previous one in) and makes
    /// monster the current one; onEnd runs when it stands.
    /// </summary>
    public void Show(MonsterData monster, Common.VoidDelegate onEnd, float direction)
    {
        for (int i = 0; i < 3; i++)
        {
            Transform slot = Slot(i).transform;
            HOTween.To(slot, SLIDE_TIME, new TweenParms().Prop("localPosition", slot.localPosition + new Vector3(SLOT_WIDTH * direction, 0f, 0f)));
        }
        Initializer.WaitForProcedure(SLIDE_TIME, delegate
        {
            InitMonsters(new List<MonsterData> { null, monster, null });
            if (onEnd != null)
                onEnd();
        });
    }
}
