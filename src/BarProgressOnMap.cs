/*
 * Shows a countdown bar and label on the map for a timed task. setTime stores the end time and the
 * total duration, and shows the bar only while that end lies in the future. Each fixed step,
 * FixedUpdate measures the time left against UserDataStorage.serverNowTime, sets the slider to the
 * fraction remaining and writes the time text. When the time runs out it hides the object through
 * setState.
 */
using System;
using Holoville.HOTween;
using UnityEngine;

public class BarProgressOnMap : MonoBehaviourExt
{
    #region Current Progress Vars

    bool needToCount;
    DateTime timerEnd;

    int ResearchLength;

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

    UILabel Label
    {
        get
        {
            if (_Label == null) _Label = transform.Find("Label").GetComponent<UILabel>();
            return _Label;
        }
    }

    private UILabel _Label;

    #endregion

    void Start()
    {
    }

    /// <summary>
    /// Call this before relying on FixedUpdate. Until it runs, timerEnd and ResearchLength hold
    /// their defaults.
    /// </summary>
    public void setTime(DateTime endTime, int duringTime)
    {
        timerEnd = endTime;
        ResearchLength = duringTime;
        setState(((timerEnd - UserDataStorage.serverNowTime).TotalMinutes > 0));
    }

    /// <summary>
    /// Deactivating the GameObject also stops Unity from calling FixedUpdate, so hiding and
    /// stopping the count happen together.
    /// </summary>
    public void setState(bool state)
    {
        needToCount = state;
        gameObject.SetActive(state);
    }

    void FixedUpdate()
    {
        if (needToCount == true)
        {
            var sTime = timerEnd - UserDataStorage.serverNowTime;
            if (sTime.TotalSeconds > 0)
            {
                // The bar drains as the end nears. With 300 seconds left and a duringTime of 600,
                // the slider reads 0.5.
                slider.sliderValue = (float) (sTime.TotalSeconds / ResearchLength);
                string descr = string.Empty;
                // Under one minute the label shows "<" followed by the one-minute text, rather
                // than a seconds value.
                if (sTime.TotalMinutes < 1)
                {
                    sTime = new TimeSpan(0, 1, 0);
                    descr = "<";
                }
                Label.text = descr + CastleWindow.getTimeString(sTime);
            }
            else
            {
                setState(false);
            }
        }
    }
}
