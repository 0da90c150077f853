/*
 * Places the monsters of a capture screen in a row across the world width, keeps their
 * MonsterCaptured items and triggers capture on them. InitMonsters destroys the previous items and
 * creates one per entry at positions from GetXPositions and GetYPositions. Each item's state comes
 * from the monster's death flag and the CaptureInfoWindow state. The count properties recount
 * items by state on every read, and InitHand can show a pointer hand over the first monster that
 * can still be captured.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class CaptureMonstersController : MonoBehaviourExt
{
    private const int MaxItemsOnPage = 5;
    private const float TopYPos = 15f;
    private const float MiddleYPos = -20f;
    private const float BotYPos = -60f;
    private const float WidthGap = 60f;

    List<MonsterCaptured> _mons = new List<MonsterCaptured>(); 

    GameObject _hand;
    GameObject hand
    {
        get
        {
            return _hand ?? (_hand = transform.Find("Hand").gameObject);
        }
    }

    public int CanCaptureCount
    {
        get
        {
            // Each count filters the whole list on every access.
            return _mons.FindAll(x => x.state == MonsterCaptured.State.CanCapture).Count;
        }
    }
    public int CanCaptureFailedCount
    {
        get
        {
            return _mons.FindAll(x => x.state == MonsterCaptured.State.CanCapture || x.state == MonsterCaptured.State.Failed).Count;
        }
    }
    public int AllCaptureCount
    {
        get
        {
            // Counts items in CanCapture, Captured or Failed; Dead, None and Show items are left
            // out.
            return _mons.FindAll(x => x.state == MonsterCaptured.State.CanCapture || x.state == MonsterCaptured.State.Captured || x.state == MonsterCaptured.State.Failed).Count;
        }
    }
    public int CapturedCount
    {
        get
        {
            return _mons.FindAll(x => x.state == MonsterCaptured.State.Captured).Count;
        }
    }
    public int DeadCount
    {
        get
        {
            return _mons.FindAll(x => x.state == MonsterCaptured.State.Dead).Count;
        }
    }
    public int FailedCount
    {
        get
        {
            return _mons.FindAll(x => x.state == MonsterCaptured.State.Failed).Count;
        }
    }
    #region functions

    #region public

    public void InitHand(bool enabled)
    {
        // The hand always starts hidden. When enabled, it can appear only once
        // Initializer.WaitForProcedure(4, ...) runs the delegate.
        hand.SetActive(false);
        if (enabled)
        {
            Common.VoidDelegate voidDelegate = delegate()
            {
                MonsterCaptured mon = _mons.Find(x => x.state == MonsterCaptured.State.CanCapture);
                // Nothing happens when no monster can be captured or the hand is already shown.
                // Otherwise the hand moves over that monster, keeping its own z, and fades in over
                // 0.15 seconds.
                if (mon != null && !hand.activeInHierarchy)
                {
                    hand.transform.position = new Vector3(mon.transform.position.x, mon.transform.position.y, hand.transform.position.z);
                    hand.GetComponent<UIPanel>().alpha = 0;
                    hand.SetActive(true);
                    HOTween.To(hand.GetComponent<UIPanel>(), 0.15f, new TweenParms().Prop("alpha", 1));
                }
            };
            Initializer.WaitForProcedure(4, voidDelegate);
        }
    }

    public void UpdateHand()
    {
        hand.SetActive(false);
    }

    public void InitMonsters(List<CaptureInfoWindow.CaptureMonsterData> monsters, bool canUnsummon)
    {
        Clear();
        List<float> Xs = GetXPositions(monsters.Count);
        List<float> Ys = GetYPositions(monsters.Count);

        for (int i = 0; i < monsters.Count; i++)
        {
            MonsterCaptured.State state = MonsterCaptured.State.None;
            // Death takes precedence over the window state, and any window state other than
            // Observe or Capture leaves the item in State.None.
            if (monsters[i].isDead)
            {
                state = MonsterCaptured.State.Dead;
            }
            else if (WindowScriptCore<CaptureInfoWindow>.instance.state == CaptureInfoWindow.State.Observe)
            {
                state = MonsterCaptured.State.Show;
            }
            else if (WindowScriptCore<CaptureInfoWindow>.instance.state == CaptureInfoWindow.State.Capture)
            {
                state = MonsterCaptured.State.CanCapture;
            }
            MonsterCaptured item = MonsterCaptured.CreateItem(transform, new Vector3(Xs[i], Ys[i], 0), monsters[i].mon, state, i + 1, 
                monsters[i].initialMonsterCoords, canUnsummon);

            _mons.Add(item);
        }
    }

    public void CaptureGuaranteed()
    {
        // Guaranteed capture also covers failed and dead monsters and passes true, while
        // CaptureAll below only tries monsters still in CanCapture.
        foreach (MonsterCaptured mon in _mons)
            if (mon.state == MonsterCaptured.State.CanCapture || mon.state == MonsterCaptured.State.Failed || mon.state == MonsterCaptured.State.Dead)
                mon.Capture(true);
    }

    public void CaptureAll()
    {
        foreach (MonsterCaptured mon in _mons)
            if (mon.state == MonsterCaptured.State.CanCapture)
                mon.Capture();
    }

    #endregion public

    #region protected

    private void Clear()
    {
        for (int i = _mons.Count - 1; i > -1; i--)
            Destroy(_mons[i].gameObject);
        _mons.Clear();
    }

    private List<float> GetYPositions(int n)
    {
        // From three monsters on, rows zigzag between top and bottom. One or two monsters sit on
        // the middle line, and counts above five alternate starting at the top.
        switch (n)
        {
            case 1:
                return new List<float>() { MiddleYPos };
            case 2:
                return new List<float>() { MiddleYPos, MiddleYPos };
            case 3:
                return new List<float>() { TopYPos, BotYPos, TopYPos };
            case 4:
                return new List<float>() { TopYPos, BotYPos, BotYPos, TopYPos };
            case 5:
                return new List<float>() { TopYPos, BotYPos, TopYPos, BotYPos, TopYPos };
            default:
                List<float> ys = new List<float>();
                for (int i = 0; i < n; i++)
                    ys.Add((i % 2 == 0) ? TopYPos  : BotYPos);
                return ys;
        }
    }

    private List<float> GetXPositions(int n)
    {
        float width = Initializer.instance.GetWorldWidth() - WidthGap;
        float gap = width/n;

        List<float> positions = new List<float>();

        // Offsets are centred on zero in steps of gap. With a usable width of 660 and n = 3, gap
        // is 220 and the positions are -220, 0 and 220; with n = 4 they are -247.5, -82.5, 82.5
        // and 247.5.
        for (float i = -(n - 1.0f)/2.0f; i < n/2.0f; i++)
        {
            float curPos = i*gap;
            positions.Add(curPos);
        }

        return positions;
    }
    #endregion protected

    #endregion functions
}
