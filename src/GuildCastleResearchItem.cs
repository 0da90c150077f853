using UnityEngine;

/// <summary>
/// Shows one building card: its sprite, title, research time and cost button. While this building
/// is being researched, the card shows a countdown whose expiry switches the research window into
/// its COLLECTING state. InitGuildCastleItem reads the shared research record in UserDataStorage
/// and the window state. It must run before the button is clicked, because the click passes the
/// stored Data to the window. Once a countdown has started, FixedUpdate refreshes a remaining-time
/// label from the same record.
/// </summary>
public class GuildCastleResearchItem : MonoBehaviourExt {

    GuildCastleResearchWindow.GuildCastleStates curState;

    public UISprite BuildingSprite;
    public UISprite LockSprite;
    public GameObject TimeContainer;
    public UILabel TimeLabel;
    public UILabel BuildingTitle;
    public TimerContainerController TimerContainer;
    public LoadFromAtlasChangeable loadPicture;
    public UIImageButton UpgradeBtn;
    public UILabel NeedToUpgrade;
    public UILabel NeeedToCount;
    public UILabel UpgradeBtnTF;
    GuildCastleData Data;

    Common.VoidDelegate action;
    /// <summary>
    /// Set only when this building is under research; it gates the per-tick countdown text.
    /// </summary>
    private bool is_counted;


    public void InitGuildCastleItem(GuildCastleData curData)
    {
        is_counted = false;
        bool hasNextLevel = GuildCastleDataHelper.HasNextBuildingLevel(curData.type, curData.level);
        if (hasNextLevel)
        {
            System.TimeSpan time = new System.TimeSpan(0, 0, curData.researchTime);
            TimeLabel.text = CastleWindow.getTimeString(time);
            UpgradeBtnTF.text = Localization.instance.Get("#guild_building_upgrade_btn").Replace("%val%", curData.researchCostCount + string.Empty);
        }

        bool needToShowRaiseLvlBtn = (UserDataStorage.guildCastleResearch.ResearchType == GuildCastleData.guildBuildingType.NONE);
        // Shown only while the window is WATCHING, a next level exists, and no research of any
        // type is running.
        UpgradeBtn.gameObject.SetActive(WindowScriptCore<GuildCastleResearchWindow>.instance.windowState == GuildCastleResearchWindow.GuildCastleStates.WATCHING && hasNextLevel && needToShowRaiseLvlBtn);

        bool inactive = false;
        bool currentlyUpgraded = curData.type == UserDataStorage.guildCastleResearch.ResearchType;

        curState = GuildCastleResearchWindow.GuildCastleStates.WATCHING;

        BuildingSprite.spriteName = curData.sprite;
        loadPicture.setPictureName(curData.sprite);

        // The live timer and the static duration label are mutually exclusive; neither shows when
        // there is no next level and no research.
        TimerContainer.gameObject.SetActive(currentlyUpgraded);
        TimeContainer.gameObject.SetActive(hasNextLevel && !currentlyUpgraded);

        if (currentlyUpgraded)
        {
            Common.VoidDelegate action = delegate
            {
                TimerContainer.setFull();
                WindowScriptCore<GuildCastleResearchWindow>.instance.setCurrentState((int)GuildCastleResearchWindow.GuildCastleStates.COLLECTING);
            };
            
            // The end time is ResearchStart plus researchTime plus one second, and the countdown
            // label uses the same end. Example: a 3600 second research started at 12:00:00 ends at
            // 13:00:01.
            System.TimeSpan time = new System.TimeSpan(0, 0, curData.researchTime+1);
            TimerContainer.setEnd(UserDataStorage.guildCastleResearch.ResearchStart.AddSeconds(curData.researchTime+1), time, action);
            is_counted = true;
        }

        LockSprite.gameObject.SetActive(inactive);

        BuildingTitle.text = Localization.instance.Get("#guild_building_" + curData.type.ToString().ToLower());

        NeedToUpgrade.text = NeeedToCount.text = string.Empty;

        // In COLLECTING state the timer is cleared after setEnd above.
        if (WindowScriptCore<GuildCastleResearchWindow>.instance.windowState == GuildCastleResearchWindow.GuildCastleStates.COLLECTING)
        {
            TimerContainer.setClear();
        }

        Data = curData;
    }

    void Start()
    {
        ButtonEventListener.AddFunctionToButton(UpgradeBtn.gameObject, onUpgradeBtnClick);
    }

    void onUpgradeBtnClick()
    {
        WindowScriptCore<GuildCastleResearchWindow>.instance.openCurrentBuilding(Data);
    }

    void FixedUpdate()
    {
        if (NeeedToCount != null)
        {
            setSubtitleLabel();
        }
    }

    void setSubtitleLabel()
    {
        if (is_counted && Data != null)
        {
            // Uses only the Hours, Minutes and Seconds components, so days are not part of the
            // text. Example: 1 h 5 min 3 s left shows 01:05:03.
            System.TimeSpan ourTime = (UserDataStorage.guildCastleResearch.ResearchStart.AddSeconds(Data.researchTime+1) - UserDataStorage.serverNowTime);
            NeeedToCount.text = string.Format("{0:D2}:{1:D2}:{2:D2}", ourTime.Hours, ourTime.Minutes, ourTime.Seconds);
        }
    }
}
