/*
 * Draws a level progress bar with a moving player icon and markers for caves, camps and stage
 * flags. Every marker is placed at slider.fullSize.x times a fraction, so the bar should be sized
 * through setBarsSize or setProgressSize before the Init* methods run. InitProgress moves the icon
 * container and sets the fill. Stage flags are kept in stagesPosition so that updateStageStates
 * can recolour them each time the icon moves. InitInBattle switches between the fight and move
 * icons.
 */
using System.Collections.Generic;
using Holoville.HOTween;
using UnityEngine;

public class LevelProgress : MonoBehaviourExt
{
    #region UI Elements

    UISlider slider
    {
        get
        {
            if (_slider == null) _slider = GetComponent<UISlider>();
            return _slider;
        }
    }

    private UISlider _slider;

    Transform IconContainer
    {
        get
        {
            if (_IconContainer == null) _IconContainer = this.transform.Find("IconContainer");
            return _IconContainer;
        }
    }

    private Transform _IconContainer;

    private Transform Foreground
    {
        get
        {
            if (_Foreground == null) _Foreground = this.transform.Find("Foreground");
            return _Foreground;
        }
    }

    private Transform _Foreground;

    private Transform Bar_BG
    {
        get
        {
            if (_Bar_BG == null) _Bar_BG = transform.Find("Bar_BG");
            return _Bar_BG;
        }
    }

    private Transform _Bar_BG;

    private UISprite fight_icon
    {
        get
        {
            if (_fight_icon == null) _fight_icon = transform.Find("IconContainer/Fight_Icon").GetComponent<UISprite>();
            return _fight_icon;
        }
    }

    private UISprite _fight_icon;

    private UISprite move_icon
    {
        get
        {
            if (_move_icon == null) _move_icon = transform.Find("IconContainer/Move_Icon").GetComponent<UISprite>();
            return _move_icon;
        }
    }

    private UISprite _move_icon;

    Transform caveContainer
    {
        get
        {
            if (_caveContainer == null) _caveContainer = transform.Find("CaveContainer");
            return _caveContainer;
        }
    }

    private Transform _caveContainer;

    private Transform stagesContainer
    {
        get
        {
            if (_stagesContainer == null) _stagesContainer = transform.Find("StagesContainer");
            return _stagesContainer;
        }
    }

    private Transform _stagesContainer;

    private Transform campContainer
    {
        get
        {
            if (_campContainer == null) _campContainer = transform.Find("CampContainer");
            return _campContainer;
        }
    }

    private Transform _campContainer;

    #endregion

    #region Current Progress Vars

    /// <summary>
    /// Holds only the flags created by the latest InitStages call. updateStageStates recolours
    /// these.
    /// </summary>
    List<UISprite> stagesPosition = new List<UISprite>();

    #endregion

    #region Icon States

    /// <summary>
    /// Exactly one of the two icons is active: fight while in battle, move otherwise.
    /// </summary>
    public void InitInBattle(bool in_battle)
    {
        move_icon.gameObject.SetActive(!in_battle);
        fight_icon.gameObject.SetActive(in_battle);
    }

    #endregion

    #region Init Sections

    /// <summary>
    /// Each call rebuilds every cave marker. Unity's Destroy is deferred to the end of the frame,
    /// so the old children still count until then. Each kept fraction becomes a semi-transparent
    /// sprite, with alpha 120/255 (about 0.47), drawn from the move icon's atlas. On a bar 400
    /// long, a cave at 0.25 sits at local x = 100.
    /// </summary>
    public void InitCaves(List<float> caves)
    {
        //Удаляем все пещеры
        for (int i = caveContainer.childCount - 1; i > -1; i--)
        {
            Destroy(caveContainer.GetChild(i).gameObject);
        }

        //Добавляем по новой
        foreach (var cave in caves)
        {
            // Fractions past the end of the bar are skipped. Negative ones are still placed, to
            // the left of the start.
            if (cave > 1)
            {
                continue;
            }

            GameObject newUnitIconObject = new GameObject("Cave_" + cave);
            newUnitIconObject.transform.parent = caveContainer;
            newUnitIconObject.transform.localScale = CAVE_SIZE;
            newUnitIconObject.transform.localPosition = new Vector3(slider.fullSize.x * cave, 0, 0);

            var newUnitIcon = newUnitIconObject.AddComponent<UISprite>();

            newUnitIcon.atlas = move_icon.atlas;
            newUnitIcon.depth = 3;
            newUnitIcon.spriteName = "peshera_icon";
            newUnitIcon.alpha = 120f / 255f;
        }
    }

    /// <summary>
    /// Works the same way as InitCaves but draws tent sprites. It has no filter on the fraction, so
    /// values above 1 are drawn beyond the bar.
    /// </summary>
    public void InitCamps(List<float> camps)
    {
        //Удаляем все лагеря
        for (int i = campContainer.childCount - 1; i > -1; i--)
        {
            Destroy(campContainer.GetChild(i).gameObject);
        }

        //Добавляем по новой
        foreach (var camp in camps)
        {
            GameObject newUnitIconObject = new GameObject("Camp_" + camp);
            newUnitIconObject.transform.parent = campContainer;
            newUnitIconObject.transform.localScale = CAVE_SIZE;
            newUnitIconObject.transform.localPosition = new Vector3(slider.fullSize.x * camp, 0, 0);

            var newUnitIcon = newUnitIconObject.AddComponent<UISprite>();

            newUnitIcon.atlas = move_icon.atlas;
            newUnitIcon.depth = 3;
            newUnitIcon.spriteName = "shater_1";
            newUnitIcon.alpha = 120f / 255f;
        }
    }

    /// <summary>
    /// The list is replaced before the rebuild, so flags queued for destruction are never
    /// recoloured later.
    /// </summary>
    public void InitStages(List<float> stages)
    {
        stagesPosition = new List<UISprite>();

        //Удаляем все предыдущие флажки
        for (int i = stagesContainer.childCount - 1; i > -1; i--)
        {
            Destroy(stagesContainer.GetChild(i).gameObject);
        }

        //Добавляем по новой
        foreach (var stage in stages)
        {
            GameObject newStageMarkerObject = new GameObject("stage_" + stage);
            newStageMarkerObject.transform.parent = stagesContainer;
            newStageMarkerObject.transform.localScale = stage_SIZE;
            newStageMarkerObject.transform.localPosition = new Vector3(slider.fullSize.x * stage, 0, 0);

            var newStageMarker = newStageMarkerObject.AddComponent<UISprite>();

            newStageMarker.atlas = move_icon.atlas;
            newStageMarker.depth = 3;
            newStageMarker.spriteName = "flag_zasechka_red";

            stagesPosition.Add(newStageMarker);
        }

        // Colours the new flags at once against the icon's current position. Without this they
        // would stay red until the next InitProgress.
        updateStageStates(this.IconContainer.position.x);
    }

    /// <summary>
    /// Compares world x positions. A flag strictly left of userPosition turns green, and any other
    /// flag, including one at exactly the same x, turns red.
    /// </summary>
    void updateStageStates(float userPosition)
    {
        foreach (var marker in stagesPosition)
        {
            if (marker.transform.position.x < userPosition)
            {
                marker.spriteName = "flag_zasechka_green";
            }
            else
            {
                marker.spriteName = "flag_zasechka_red";
            }
        }
    }

    #endregion

    #region Sizes for UI

    /// <summary>
    /// Local scales applied to the generated cave/camp sprites and the stage flags respectively.
    /// </summary>
    Vector3 CAVE_SIZE = new Vector3(52, 48, 1);
    Vector3 stage_SIZE = new Vector3(33, 52, 1);

    #endregion

    #region Методы работы с прогресбаром

    /// <summary>
    /// The icon is placed from the clamped fraction before the below-0.05 cutoff. A value of 0.03
    /// therefore still moves the icon slightly off the start while the fill shows 0.
    /// </summary>
    public void InitProgress(float slider_value)
    {
        if (slider_value < 0)
            slider_value = 0;
        if (slider_value >= 0)
        {
            slider_value = Mathf.Min(1, slider_value);

            float barLength = slider.fullSize.x;
            // The icon sits 10 units right of the fill point. On a bar 400 long at 0.5, it lands
            // at local x = 210.
            Vector3 to = new Vector3(barLength * slider_value + 10, IconContainer.localPosition.y,
                IconContainer.localPosition.z);
            IconContainer.localPosition = to;
            updateStageStates(IconContainer.position.x);

            if (slider_value < 0.05f) //чтобы не кукожило полоску
                slider_value = 0;

            slider.sliderValue = slider_value;
        }
    }

    /// <summary>
    /// Changing fullSize does not move markers already placed, so they must be rebuilt to match the
    /// new length.
    /// </summary>
    public void setProgressSize(float x)
    {
        slider.fullSize = new Vector2(x, slider.foreground.localScale.y);
    }

    /// <summary>
    /// The background is 20 units wider than the foreground, and the slider length follows the
    /// foreground width.
    /// </summary>
    public void setBarsSize(float x)
    {
        Bar_BG.localScale = new Vector3(x + 20, Bar_BG.localScale.y, Bar_BG.localScale.z);
        Foreground.localScale = new Vector3(x, Foreground.localScale.y, Foreground.localScale.z);
        setProgressSize(x);
    }

    #endregion
}
