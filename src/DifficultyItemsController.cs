using System.Collections.Generic;
using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// The difficulty buttons of the level window (children Hard_1 ... Hard_5, normal to god): the
/// chosen one is active, the open ones faded, the rest locked.
/// </summary>
public class DifficultyItemsController : MonoBehaviour
{
    const int HARDS_COUNT = 5;

    public LevelData.HardType currentType = LevelData.HardType.NORMAL;

    List<DifficultyItem> _items;
    List<DifficultyItem> Items
    {
        get
        {
            if (_items == null)
            {
                _items = new List<DifficultyItem>();
                for (int i = 0; i < HARDS_COUNT; i++)
                {
                    DifficultyItem item = transform.Find("Hard_" + (i + 1)).GetComponent<DifficultyItem>();
                    item.hardLevel = getHardByInt(i);
                    _items.Add(item);
                }
            }
            return _items;
        }
    }

    /// <summary>
    /// The difficulty the player sees chosen (the active button), else the current one.
    /// </summary>
    public LevelData.HardType fakeType
    {
        get
        {
            DifficultyItem active = Items.Find(x => x.curState == DifficultyItem.DifficultyItemState.Active);
            return active != null ? active.hardLevel : currentType;
        }
    }

    public static int getIntByHard(LevelData.HardType hard)
    {
        return hard == LevelData.HardType.NONE ? 0 : (int)hard;
    }

    public static LevelData.HardType getHardByInt(int index)
    {
        return (LevelData.HardType)Mathf.Clamp(index, 0, HARDS_COUNT - 1);
    }

    /// <summary>
    /// Chooses hard; open also opens the level at it; animate pops the chosen button.
    /// </summary>
    public void setCurrentHard(LevelData.HardType hard, bool open = true, bool animate = false)
    {
        currentType = hard;
        foreach (DifficultyItem item in Items)
        {
            if (item.hardLevel != hard)
            {
                item.SetFaded();
                continue;
            }
            item.SetActive();
            if (animate)
            {
                item.transform.localScale = Vector3.one * 1.3f;
                HOTween.To(item.transform, 0.3f, new TweenParms().Prop("localScale", Vector3.one));
            }
        }
        if (open)
            WindowScriptCore<ChooseLevelWindow>.instance.TryToOpenByCurrentHard(hard);
    }

    /// <summary>
    /// hard_to_unlock difficulties are open (1 is normal only); the others are locked.
    /// </summary>
    public void setLockState(int hard_to_unlock)
    {
        for (int i = 0; i < Items.Count; i++)
        {
            if (i < hard_to_unlock)
                Items[i].SetFadedNoLock();
            else
                Items[i].SetLock();
        }
    }

    public void setEvoState(LevelData.HardType hard)
    {
        foreach (DifficultyItem item in Items)
        {
            if (item.hardLevel == hard)
                item.SetActive();
            else
                item.SetFadedNoLock();
        }
    }

    public void setShieldToFakeState(bool fake)
    {
        foreach (DifficultyItem item in Items)
            item.SetCurrentLevelState(fake && item.IsFakeChampion);
    }

    public void setShieldUnActive()
    {
        foreach (DifficultyItem item in Items)
            item.SetFaded();
    }
}
