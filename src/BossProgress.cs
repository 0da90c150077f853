/*
 * Drives a boss health bar and a turn-count caption. InitProgress clamps a fill fraction to 0–1,
 * writes the given HP text and sets the slider. InitTurn builds the turn caption from localized
 * templates. setBarsSize resizes the background, the foreground and the slider's full length
 * together, so the three stay in step.
 */
using System.Collections.Generic;
using Holoville.HOTween;
using UnityEngine;

public class BossProgress : MonoBehaviourExt
{
    #region Public Vars

    public UILabel turnsTF;


    #endregion

    #region Current Progress Vars

    List<UISprite> stagesPosition = new List<UISprite>();

    #endregion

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


    private UILabel HP_TF
    {
        get
        {
            if (_HP_TF == null) _HP_TF = transform.Find("HP_TF").GetComponent<UILabel>();
            return _HP_TF;
        }
    }

    private UILabel _HP_TF;

    #endregion

    #region Методы работы с прогресбаром

    /// <summary>
    /// Negative values become 0 and values above 1 become 1. A value such as 0.03 then drops to 0,
    /// so a nearly empty bar shows as fully empty. The text is set whatever the fraction.
    /// </summary>
    public void InitProgress(float slider_value, string toSet)
    {
        if (slider_value < 0)
            slider_value = 0;
        if (slider_value >= 0)
        {
            slider_value = Mathf.Min(1, slider_value);

            float barLength = slider.fullSize.x;

            HP_TF.text = toSet;

            if (slider_value < 0.05f) //чтобы не кукожило полоску
                slider_value = 0;

            slider.sliderValue = slider_value;
        }
    }

    /// <summary>
    /// With no skill name, it uses the template that carries only the %turn% slot. Otherwise the
    /// %skill% and %name% slots are filled as well. Both take FieldController.skillTurnsCount.
    /// </summary>
    public void InitTurn(string skillAdded = "", string bossName = "")
    {
        if (skillAdded == string.Empty)
        {
            turnsTF.text = Localization.instance.Get("#turn_count_no_skill")
                .Replace("%turn%", "" + FieldController.skillTurnsCount);
        }
        else
        {
            turnsTF.text = Localization.instance.Get("#turn_count_with_skill")
                .Replace("%turn%", "" + FieldController.skillTurnsCount).Replace("%skill%", skillAdded)
                .Replace("%name%", bossName);
        }
    }


    /// <summary>
    /// Keeps the foreground's current y scale and changes only the length the slider fills across.
    /// </summary>
    public void setProgressSize(float x)
    {
        slider.fullSize = new Vector2(x, slider.foreground.localScale.y);
    }

    /// <summary>
    /// The background is kept 20 units wider than the foreground. For x = 300, Bar_BG gets 320 and
    /// Foreground gets 300.
    /// </summary>
    public void setBarsSize(float x)
    {
        Bar_BG.localScale = new Vector3(x + 20, Bar_BG.localScale.y, Bar_BG.localScale.z);
        Foreground.localScale = new Vector3(x, Foreground.localScale.y, Foreground.localScale.z);
        setProgressSize(x);
    }

    #endregion
}
