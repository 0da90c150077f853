/*
 * Fills a resource-tower panel that shows the current level's daily yield and, optionally, the
 * next level's. Child widgets are found by path on first use and cached. setCurrentLevel writes
 * the unlock title and the first frame's label and icon, and shows or hides the title, arrow and
 * second frame. setNextLevel only fills the second frame, so its contents appear only when
 * setCurrentLevel was called with hasNextLevel true.
 */
using UnityEngine;

public class ResourceTowerController : MonoBehaviourExt {

    private GameObject _arrow;
    private GameObject arrow {
        get {
            // Requires a child named arrow; if it is absent, the .gameObject access throws.
            if (_arrow == null) { _arrow = transform.Find("arrow").gameObject; }
            return _arrow; }
    }

    private UILabel _Title_TF;
    private UILabel Title_TF
    {
        get
        {
            if (_Title_TF == null) { _Title_TF = transform.Find("Label").GetComponent<UILabel>(); }
            return _Title_TF;
        }
    }

    private GameObject _FrameContainer_2;
    private GameObject FrameContainer_2
    {
        get
        {
            if (_FrameContainer_2 == null) { _FrameContainer_2 = transform.Find("FrameContainer_2").gameObject; }
            return _FrameContainer_2;
        }
    }


    private UILabel _ItemsPerDay1;
    private UILabel ItemsPerDay1
    {
        get
        {
            if (_ItemsPerDay1 == null) { _ItemsPerDay1 = transform.Find("FrameContainer_1/Label").GetComponent<UILabel>(); }
            return _ItemsPerDay1;
        }
    }

    private UILabel _ItemsPerDay2;
    private UILabel ItemsPerDay2
    {
        get
        {
            if (_ItemsPerDay2 == null) { _ItemsPerDay2 = transform.Find("FrameContainer_2/Label").GetComponent<UILabel>(); }
            return _ItemsPerDay2;
        }
    }

    private UISprite _ItemsIcon1;
    private UISprite ItemsIcon1
    {
        get
        {
            if (_ItemsIcon1 == null) { _ItemsIcon1 = transform.Find("FrameContainer_1/icon").GetComponent<UISprite>(); }
            return _ItemsIcon1;
        }
    }

    private UISprite _ItemsIcon2;
    private UISprite ItemsIcon2
    {
        get
        {
            if (_ItemsIcon2 == null) { _ItemsIcon2 = transform.Find("FrameContainer_2/icon").GetComponent<UISprite>(); }
            return _ItemsIcon2;
        }
    }

    /// <summary>
    /// Toggles all next-level widgets together, so the title, arrow and second frame are shown or
    /// hidden as a set.
    /// </summary>
    void setNextLevelState(bool state)
    {
        Title_TF.gameObject.SetActive(state);
        arrow.SetActive(state);
        FrameContainer_2.SetActive(state);
    }

    public void setCurrentLevel(int curLevel, string curLevelSprite, int itemsPerDay, bool hasNextLevel = true)
    {
        // The title names the following level: for curLevel 2 it looks up #castle_rom_level_3 and
        // substitutes it for %val% in the unlock text.
        var unlockStr = Localization.instance.Get("#castle_rom_level_" + (curLevel + 1));
        var title = Localization.instance.Get("#resource_level_unlock").Replace("%val%", unlockStr);
        Title_TF.text = title;

        // The daily count replaces %val% in the localized per-day template.
        ItemsPerDay1.text = Localization.instance.Get("#resource_per_day").Replace("%val%", itemsPerDay.ToString());

        ItemsIcon1.spriteName = curLevelSprite;
        // Resizes the widget to the native size of the newly assigned sprite.
        ItemsIcon1.MakePixelPerfect();

        setNextLevelState(hasNextLevel);
    }

    public void setNextLevel(string curLevelSprite, int itemsPerDay)
    {
        // Uses the same formatting as the current-level frame but for the second frame; its
        // visibility is left to setCurrentLevel.
        ItemsIcon2.spriteName = curLevelSprite;
        ItemsIcon2.MakePixelPerfect();

        ItemsPerDay2.text = Localization.instance.Get("#resource_per_day").Replace("%val%", itemsPerDay.ToString());
    }
}
