/*
 * Drives a countdown sprite. setEnd stores an end time, a total duration and an optional callback.
 * Each FixedUpdate then sets the sprite's fill to the share of the total still left, measured
 * against server time. When less than one second remains, the fill is cleared, counting stops and
 * the stored callback runs at most once. setFull and setClear stop counting and pin the fill at 1
 * or 0.
 */
using UnityEngine;
using System;

public class TimerContainerController : MonoBehaviourExt
{
    private bool needToCount;
    private DateTime endTime;
    private TimeSpan allTime;
    
    [SerializeField]
    private UILabel _LabelTimer = null;

    private UILabel LabelTimer
    {
        get
        {
            if (_LabelTimer == null)
                _LabelTimer = transform.Find("timer_tf").GetComponent<UILabel>();

            return _LabelTimer;
        }
    }
    [SerializeField]
    private UISprite _FadeTimer=null;
    private UISprite FadeTimer
    {
        get
        {
            if (_FadeTimer == null)
                _FadeTimer = transform.Find("time_fade").GetComponent<UISprite>();

            return _FadeTimer;
        }
    }
    public void setFull()
    {
        FadeTimer.fillAmount = 1.0f;
        needToCount = false;
    }
    public void setClear()
    {
        FadeTimer.fillAmount = 0.0f;
        needToCount = false;
    }
    private Common.VoidDelegate action;
    public void setEnd(DateTime endTime, TimeSpan alltime, Common.VoidDelegate act=null)
    {
        action=act;
        allTime=alltime;
        this.endTime = endTime;
        needToCount = true;
    }
	void FixedUpdate()
    {
        if (needToCount)
        {
            TimeSpan timeRemains = endTime - UserDataStorage.serverNowTime;
            // Example: 30 seconds left of a 120 second total gives a fill of 0.25.
            float fillCount=(float)(timeRemains.TotalSeconds / allTime.TotalSeconds);
            FadeTimer.fillAmount = fillCount;
            if (timeRemains.TotalSeconds < 1)
            {
                // The delegate is taken and the field emptied before setClear and the call, and
                // setClear stops counting first, so a callback that calls setEnd again starts a
                // fresh countdown with its own action.
                Common.VoidDelegate act = action;
                action=null;//so we don't call twice
                setClear();
                if(act!=null)
                {
                    act();
                }
            }
        }
    }
}
