using UnityEngine;

/// <summary>
/// Shows the upgrade panel for a guild castle building and starts the upgrade, paid from the
/// guild's influence. Init bases the button's visibility on three checks: a next level exists, the
/// guild level reaches unlockGuildRank, and the player is the guild master. When a check fails,
/// Init explains why. The click handler deducts influence locally, starts the upgrade through
/// JalviRo, records the upgraded type and end time on the guild castle data, and tells the castle
/// window that updating began.
/// </summary>
public class GuildCastleUpgradePartController : MonoBehaviourExt {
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
        loadPicture.setPictureName(curData.sprite);

        Data = curData;

        BuildLevel.text = Localization.instance.Get("#guild_building_level").Replace("%val%", curData.level + string.Empty);

        CostToUpgrade.setReward("lucky_gem", curData.upgradeCostCount + string.Empty);

        System.TimeSpan time = new System.TimeSpan(0, 0, curData.upgradeTime);
        NeedTimeToResearch_TF.text = CastleWindow.getTimeString(time);
        
        bool hasNextLevel = GuildCastleDataHelper.HasNextBuildingLevel(curData.type, curData.level);
        // The guild's level is compared with unlockGuildRank. Example: unlockGuildRank 5 with
        // guild level 3 hides the button.
        bool rankOk = curData.unlockGuildRank <= JalviRo.AllGuildInfo.GetPlayerGuild(false).level;
        bool isGm = (JalviRo.AllGuildInfo.GetPlayerGuildRank()) == PlayerGuildRank.GM;

        bool uncorrectRank = !hasNextLevel || !rankOk || !isGm;

        UpgradeBtn.gameObject.SetActive(!uncorrectRank);
        Resource_Container.SetActive(!uncorrectRank);
        NeedToUpgrade_TF.gameObject.SetActive(uncorrectRank);

        NextTitle.gameObject.SetActive(hasNextLevel);
        NextDescr.gameObject.SetActive(hasNextLevel);
        EmptyLabel.gameObject.SetActive(!hasNextLevel);

        
        if (hasNextLevel)
        {
            NextTitle.text = Localization.instance.Get("#guild_castle_next_title_descr");
            string descr = GuildCastleDataHelper.GetNextBuildingDescr(curData.type, curData.level);
            NextDescr.text = Localization.instance.Get("#guild_castle_next_descr").Replace("%val%", descr);
        }

        // The rank message takes priority over the guild master message. With no next level the
        // text stays empty and EmptyLabel is shown instead.
        if (uncorrectRank)
        {
            string descr =string.Empty;
            if (hasNextLevel && !rankOk)
            {
                descr = Localization.instance.Get("#guild_castle_need_more_rank_descr").Replace("%val%", curData.unlockGuildRank + string.Empty);
            }
            else if (hasNextLevel && !isGm)
            {
                descr = Localization.instance.Get("#guild_castle_only_gm_descr");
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

        int cost = Data.upgradeCostCount;
        int curResourceCount = JalviRo.AllGuildInfo.GetPlayerGuild(false).influence;
        // Influence equal to the cost is enough; otherwise the shortfall is shown. Example: a cost
        // of 100 with 60 influence shows 40.
        if (curResourceCount < cost)
        {
				NoMoneyWindow.ShowNoGuildInfluence(cost - curResourceCount);

        }
        else
        {

            // Influence is reduced locally at the same time the upgrade request is sent.
            JalviRo.AllGuildInfo.GetPlayerGuild(false).influence -= Data.upgradeCostCount;
			JalviRo.StartUpgradeGuildCastle(JalviRo.AllGuildInfo.GetGuildId(), (int)Data.type);
			JalviRo.AllGuildInfo.GuildCastle.upgradedType = Data.type;
			// The end time is server time plus upgradeTime seconds.
			JalviRo.AllGuildInfo.GuildCastle.upgradedEnd = UserDataStorage.serverNowTime.AddSeconds((double)Data.upgradeTime);
            WindowScriptCore<GuildCastleWindow>.instance.onStartUpdating(-1);
        }
        MapManager.setCurrentCollectState();
    }	
}
