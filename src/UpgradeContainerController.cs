/*
 * Drives a castle building's upgrade panel through the upgradeStates modes, switching the button,
 * the labels and up to three resource slots for each mode. setUpgrade fills the slots with costs
 * plus a build-time slot, and setResearch shows one research cost. setLocked hides the button and
 * slots and shows a reason. setSpeedUp starts a countdown that FixedUpdate draws against server
 * time, together with a gem price. When the countdown passes zero, FixedUpdate calls setCollect,
 * which uses the values stored earlier by setCurrentState. Child objects are found by path on
 * first use when they are not assigned in the inspector.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UpgradeContainerController : MonoBehaviourExt
{
    [SerializeField]
    private UILabel _NeedToUpgrade_TF = null;
    private UILabel NeedToUpgrade_TF
    {
        get
        {
            if (_NeedToUpgrade_TF == null)
                _NeedToUpgrade_TF = transform.Find("NeedToUpgrade_TF").GetComponent<UILabel>();
            return _NeedToUpgrade_TF;
        }
    }
    [SerializeField]
    private UILabel _NeedToCount_TF = null;
    private UILabel NeedToCount_TF
    {
        get
        {
            if (_NeedToCount_TF == null)
                _NeedToCount_TF = transform.Find("NeedToCount_TF").GetComponent<UILabel>();
            return _NeedToCount_TF;
        }
    }
    [SerializeField]
    private UISprite _SpeedUpIcon = null;
	private UISprite SpeedUpIcon
	{
		get
		{
			if (_SpeedUpIcon == null)
				_SpeedUpIcon = transform.Find("UpgradeButton/icon").GetComponent<UISprite>();
			return _SpeedUpIcon;
		}
	}
    [SerializeField]
    private UILabel _Play_TF = null;
    private UILabel Play_TF
    {
        get
        {
            if (_Play_TF == null)
                _Play_TF = transform.Find("UpgradeButton/Play_TF").GetComponent<UILabel>();
            return _Play_TF;
        }
    }
    [SerializeField]
    private UILabel _SpeedUpCost = null;
    private UILabel SpeedUpCost
    {
        get
        {
            // The lookup is tried only once through TryToGetSpeeedUp, so a button without a
            // SpeedUpCost child stays null and every caller checks for it.
            if (_SpeedUpCost == null && TryToGetSpeeedUp)
			{
				Transform gameObject=transform.Find("UpgradeButton/SpeedUpCost");
				if(gameObject!=null)
				{
					_SpeedUpCost=gameObject.GetComponent<UILabel>();
				}
                TryToGetSpeeedUp = false;
            }
            return _SpeedUpCost;
        }
    }
    [SerializeField]
    private GameObject _UpgradeButton = null;
    private GameObject UpgradeButton
    {
        get
        {
            if (_UpgradeButton == null)
                _UpgradeButton = transform.Find("UpgradeButton").gameObject;
            return _UpgradeButton;
        }
    }
	[SerializeField]
	private Transform _ResourcesOnly=null;
	private Transform ResourcesOnly
	{
		get
		{
			// Same one-try pattern: ResourcesOnlyIsInizialized stops repeated Find calls when the
			// child is absent.
			if(_ResourcesOnly==null&&!ResourcesOnlyIsInizialized)
			{
				ResourcesOnlyIsInizialized=true;
				_ResourcesOnly=transform.Find("Resource_Container/Resources");
			}
			return _ResourcesOnly;
		}
	}
	private bool ResourcesOnlyIsInizialized=false;
	[SerializeField]
    private List<UpgradeItemController> _ResourceContainer=null;
    private List<UpgradeItemController> ResourceContainer
    {
        get
        {
            // Built once from three fixed child paths, skipping any that are missing. Count can
            // therefore be 0 to 3, and an index need not match the slot number in the path.
            if (_ResourceContainer == null)
			{
                _ResourceContainer = new List<UpgradeItemController>();
				Transform gameObject =  transform.Find("Resource_Container/Resources/ResourceContainer1");
				if(gameObject!=null)
				{
					_ResourceContainer.Add(gameObject.GetComponent<UpgradeItemController>());
				}
				gameObject =  transform.Find("Resource_Container/Resources/ResourceContainer2");
				if(gameObject!=null)
				{
					_ResourceContainer.Add(gameObject.GetComponent<UpgradeItemController>());
				}
				gameObject =  transform.Find("Resource_Container/Resources/ResourceContainer3");
				if(gameObject!=null)
				{
					_ResourceContainer.Add(gameObject.GetComponent<UpgradeItemController>());
				}
				
              }
            return _ResourceContainer;
        }
    }
	
	/// <summary>
	/// Speed-up caption template, loaded on the first setSpeedUp; FixedUpdate replaces %val% in it
	/// with the gem count.
	/// </summary>
	private string upgradeString=string.Empty;
	private bool needToCount;
    /// <summary>
    /// When set, setCollect skips the UI switch and the completion effect but still handles the
    /// not-enough windows.
    /// </summary>
    public bool isFake;
    public bool isInNotEnoght;
    public DateTime endTime;
    public upgradeStates curState = upgradeStates.UPGRADE;
    public enum upgradeStates
    {
        UPGRADE,
        RESEARCH,
        SPEEDUP,
        COLLECLT,
        LOCKED
    };
    /// <summary>
    /// onHide, spriteToShow and descrToShow are stored by setCurrentState and passed to the
    /// completion effect in setCollect.
    /// </summary>
    private Common.VoidDelegate onHide;
	private bool TryToGetSpeeedUp = true;
	private bool isUpgrade;
	private string spriteToShow=string.Empty;
    private string descrToShow = string.Empty;
    private void changeButtonState(bool state)
    {
        UpgradeButton.SetActive(state);
    }
    public void setLocked(string reasonWhy)
    {
        curState = upgradeStates.LOCKED;
        NeedToUpgrade_TF.text = reasonWhy;
        needToCount = false;
        changeButtonState(false);
        for (int i = 0; i < ResourceContainer.Count; i++)
        {
            ResourceContainer[i].gameObject.SetActive(false);
        }
    }
    public void setSpeedUp(DateTime end)
    {
        curState = upgradeStates.SPEEDUP;
		endTime = end;
        // Turns on the countdown in FixedUpdate; the resource slots are hidden while the button
        // stays visible.
        needToCount = true;
        for (int i = 0; i < ResourceContainer.Count; i++)
        {
            ResourceContainer[i].gameObject.SetActive(false);
        }
        changeButtonState(true);
        SpeedUpIcon.enabled = true;
		if(string.IsNullOrEmpty(upgradeString))
		{
			upgradeString=Localization.instance.Get("#castle_speed_up");
        }
		if(SpeedUpCost!=null)
		{
			SpeedUpCost.text=string.Empty;
		}
        // Play_TF is cleared here, and on the next tick FixedUpdate fills it with the gem price if
        // a SpeedUpCost label exists.
        Play_TF.text = string.Empty;
    }
    public void setSpeedUp(int timeToWaite)
    {
        // Example: 90 ends the countdown 90 seconds after the current server time.
        setSpeedUp(UserDataStorage.serverNowTime.AddSeconds(timeToWaite));
    }
    public void setCollect()
    {
		if(!isFake)
		{
	        changeButtonState(false);
	        curState = upgradeStates.COLLECLT;
	        needToCount = false;
	        SpeedUpIcon.enabled = false;
	        for (int i = 0; i < ResourceContainer.Count; i++)
	        {
	            ResourceContainer[i].gameObject.SetActive(false);
	        }
	        Play_TF.text = Localization.instance.Get("#castle_collect");
	        NeedToUpgrade_TF.text = Localization.instance.Get("#castle_collect_description");
			// isUpgrade chooses between the build-completed and research-completed effects.
			if(isUpgrade)
			{
                WindowScriptCore<CastleWindow>.instance.EffectsShow.setBuildCompleted(descrToShow, spriteToShow, onHide);
			}
			else
			{
                WindowScriptCore<CastleWindow>.instance.EffectsShow.setResearchCompleted(descrToShow, spriteToShow, onHide);
			}
		}
        // If this panel is tied to a not-enough window, a shown CastleNotEnoughWindow is hidden
        // and the castle window reopened for the same castle. A shown other-window is told the
        // time has ended instead.
        if (isInNotEnoght && WindowScriptCore<CastleNotEnoughWindow>.IsInstantiatedAndShown())
        {
            WindowScriptCore<CastleNotEnoughWindow>.instance.Hide();
            CastleWindow.OpenCastelWindow(WindowScriptCore<CastleWindow>.instance.castleId);
        }
        else if(isInNotEnoght && WindowScriptCore<CastleNotEnoughOtherWindow>.IsInstantiatedAndShown())
        {
            CastleNotEnoughOtherWindow.onTimeEnded();
        }
    }
	public void setCurrentState(bool isUpgr,Common.VoidDelegate onCollect,string descr,string SpriteToShow)
	{
		isUpgrade=isUpgr;
		onHide=onCollect;
		spriteToShow=SpriteToShow;
        descrToShow = descr;

    }
    public void setUpgrade(CastleBuildinsData towerToShow)
    {
        curState = upgradeStates.UPGRADE;
        needToCount = false;
        changeButtonState(true);
        SpeedUpIcon.enabled = true;
        // Level 0 shows the reestablish caption instead of the upgrade caption.
        if (towerToShow.level != 0)
        {
            Play_TF.text = Localization.instance.Get("#castle_upgrade");
        }
        else
        {
            Play_TF.text = Localization.instance.Get("#castle_reestablish");
        }
        NeedToUpgrade_TF.text = string.Empty;
		float WorldOffset=0;
        // Slots before the cost count show each cost, the next slot shows the build time with a
        // clock icon, and any later slots are hidden. Example: two costs over three slots show
        // cost, cost, time; one cost shows cost, time and hides the third slot, which sets the 100
        // offset.
        for (int i = 0; i < ResourceContainer.Count; i++)
        {
            if (i >= towerToShow.upgradeCost.Count)
            {
                if (i == towerToShow.upgradeCost.Count)
                {
                    ResourceContainer[i].gameObject.SetActive(true);
                    TimeSpan timeSpan = new TimeSpan(0, 0, towerToShow.upgradeTime);
                    string timeStr = CastleWindow.getTimeString(timeSpan);
                    ResourceContainer[i].setReward("clock", timeStr);
                }
            else
                {
                    ResourceContainer[i].gameObject.SetActive(false);
					WorldOffset=100;//resize to center resources
                }
                
            }
            else
            {
                
                ResourceContainer[i].gameObject.SetActive(true);
                ResourceContainer[i].setReward(towerToShow.upgradeCost[i].GetSmallSpriteByType(), towerToShow.upgradeCost[i].quantity.ToString());
            }
        }
		// The offset stays 0 when every slot is used and becomes 100 when at least one slot is
		// hidden.
		if(ResourcesOnly!=null)
		{
			ResourcesOnly.localPosition=new Vector3(WorldOffset,0);
		}
    }
    public void setResearch(CastleBuildinsData towerToShow, int index)
    {
        curState = upgradeStates.RESEARCH;
        needToCount = false;
        changeButtonState(true);
        SpeedUpIcon.enabled = true;
        Play_TF.text = string.Empty;
        NeedToUpgrade_TF.text = string.Empty;
        // Play_TF was just cleared, so the += leaves only the quantity followed by the text from
        // GetStringSpriteByType; index must be valid for researchCost.
        Play_TF.text += towerToShow.researchCost[index].quantity + towerToShow.researchCost[index].GetStringSpriteByType();
    }
    void FixedUpdate()
    {
        if (needToCount)
        {
            TimeSpan timeRemains = endTime - UserDataStorage.serverNowTime;
            // Only hours, minutes and seconds are shown, so whole days drop out: 26 hours left is
            // displayed as 02:00:00.
            NeedToCount_TF.text = String.Format("{0:D2}:{1:D2}:{2:D2}", timeRemains.Hours, timeRemains.Minutes, timeRemains.Seconds);
            NeedToUpgrade_TF.text = string.Empty;
			if(SpeedUpCost!=null)
			{
				// The price rounds up: if castle_gem_equal_seconds were 60, 61 seconds left would
				// cost 2.
				int needTookens=Mathf.CeilToInt((float)(timeRemains.TotalSeconds / Constants.castle_gem_equal_seconds));
				if(!string.IsNullOrEmpty(upgradeString))
				    Play_TF.text =upgradeString.Replace("%val%", needTookens.ToString());
			}
            // needToCount is cleared after setCollect as well, so counting stops even when isFake
            // makes setCollect skip its own reset.
            if (timeRemains.TotalSeconds < 0)
            {
                setCollect();
                needToCount = false;
            }
        }
        else
        {
            // Outside a countdown the timer label is kept blank.
            NeedToCount_TF.text = string.Empty;
        }       
    }
}
