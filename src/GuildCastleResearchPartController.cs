using UnityEngine;

/// <summary>
/// Shows the research panel for a guild castle building and starts a research paid with the
/// player's Contribution. Init fills the labels and decides whether to show the start button or an
/// explanation. The click handler deducts the cost and writes the research type and start time into
/// UserDataStorage.guildCastleResearch, where the building cards read them for their countdown. It
/// then saves the guild castle fields.
/// </summary>
public class GuildCastleResearchPartController : MonoBehaviourExt {
    public UISprite BuildSprite;
    public UILabel BuildLevel;

    public UILabel NextTitle;
    public UILabel NextDescr;
    public UILabel EmptyLabel;

    public UIImageButton UpgradeBtn;
    public UILabel UpgradeBtnLabel;

    public UILabel NeedToUpgrade_TF;
    public UILabel NeedTimeToResearch_TF;
    
    public GameObject Resource_Container;
    public LoadFromAtlasChangeable loadPicture;

    public UpgradeItemController CostToUpgrade;

    GuildCastleData Data;

    public void Init(GuildCastleData curData)
    {

        BuildSprite.spriteName = curData.sprite;

        Data = curData;

        BuildLevel.text = Localization.instance.Get("#guild_building_level").Replace("%val%", curData.level + string.Empty);

        CostToUpgrade.setReward("lucky_coin", curData.researchCostCount+string.Empty);

        System.TimeSpan time = new System.TimeSpan(0, 0, curData.researchTime);
        NeedTimeToResearch_TF.text = CastleWindow.getTimeString(time);

        loadPicture.setPictureName(curData.sprite);

        bool hasNextLevel = GuildCastleDataHelper.HasNextBuildingLevel(curData.type, curData.level);
        
        // The button needs a next level and a building upgrade level above this data's level.
        // Example: research level 2 with upgrade level 3 shows the button, while upgrade level 2
        // hides it.
        bool currentBuildLvlUpgraded = hasNextLevel && (GuildCastleDataHelper.GetBuildingUpgradeLvlByType(curData.type) > curData.level);

        bool needToShowUnlock = !hasNextLevel || !currentBuildLvlUpgraded;

        UpgradeBtn.gameObject.SetActive(!needToShowUnlock);
        
        Resource_Container.SetActive(!needToShowUnlock);
        NeedToUpgrade_TF.gameObject.SetActive(needToShowUnlock);

        NextTitle.gameObject.SetActive(hasNextLevel);
        NextDescr.gameObject.SetActive(hasNextLevel);
        EmptyLabel.gameObject.SetActive(!hasNextLevel);

        if (hasNextLevel)
        {
            NextTitle.text = Localization.instance.Get("#guild_castle_next_title_descr");
            string descr = GuildCastleDataHelper.GetNextBuildingDescr(curData.type, curData.level);
            NextDescr.text = Localization.instance.Get("#guild_castle_next_descr").Replace("%val%", descr);
        }

        // Whenever this branch runs, currentBuildLvlUpgraded is false, so the not-upgraded text is
        // always set.
        if (needToShowUnlock)
        {
            string descr = string.Empty;
            if (!currentBuildLvlUpgraded)
            {
                descr = Localization.instance.Get("#guild_castle_not_upgraded_descr");
            }

            NeedToUpgrade_TF.text = descr;
        }
    }
    void Start()
    {
        ButtonEventListener.AddFunctionToButton(UpgradeBtn.gameObject, onUpgradeBtnClick);
    }

    void onUpgradeBtnClick()
    {
        // A balance exactly equal to the cost is enough.
        if (Data.researchCostCount <= UserDataStorage.Contribution)
        {
            UserDataStorage.Contribution -= Data.researchCostCount;
            UserDataStorage.guildCastleResearch.ResearchType = Data.type;
            // The start time is taken from serverNowTime, the same clock the building card's
            // countdown subtracts from.
            UserDataStorage.guildCastleResearch.ResearchStart = UserDataStorage.serverNowTime;
            
            WindowScriptCore<GuildCastleResearchWindow>.instance.onStartUpdating(-1);
            JalviRo.SpendContributionCastle(Data.researchCostCount);
            UserDataStorage.SaveCurrentUserData(UserData.GetFieldsForPartialCommit(PartialCommitType.Guild_castle), false, false);

        }
        else
        {
            // This is the shortfall shown to the player, with Contribution cast to int first.
            // Example: a cost of 50 with 30 contribution shows 20.
            int needToBuy = Data.researchCostCount - (int)(UserDataStorage.Contribution);
            NoMoneyWindow.ShowNoContribution(needToBuy);
        }
        // Runs after both branches, whether or not research began.
        MapManager.setCurrentCollectState();

    }	
}
