/*
 * Builds the horizontal strip of a guild castle window. The strip has a building card at the
 * start, followed by either boost cards or shop cards, all parented under the "UpgradeItems"
 * child. InitializeBuildings and InitializeGuildShop both first call InitMainWindow, which clears
 * the strip and places the building card. Each then lays out its own cards 320 units apart along
 * x, resizes the drag collider to the card count, and scrolls to a requested card. Scrolling goes
 * through DragPanel and uses the card's local x plus this object's own x. The three prefabs are
 * loaded from Resources once and cached in static fields shared by all instances.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class GuildCastleResearchController : MonoBehaviourExt
{
    /// <summary>
    /// Cached prefab for the building card; it is loaded on first access and then reused by every
    /// instance.
    /// </summary>
    static GameObject _CastleBuildItem;
    static GameObject CastleBuildItem
    {
        get
        {
            if (_CastleBuildItem == null)
            {
                _CastleBuildItem = Resources.Load("Prefabs/GuildCastleResearchItem") as GameObject;
            }
            
            return _CastleBuildItem;

        }
    }

    static GameObject _CastleBoostItem;
    static GameObject CastleBoostItem
    {
        get
        {
            if (_CastleBoostItem == null)
            {
                _CastleBoostItem = Resources.Load("Prefabs/GuildCastleBoostItem") as GameObject;
            }

            return _CastleBoostItem;

        }
    }

    static GameObject _itemPref;
    static GameObject itemPref {
        get {
            return _itemPref ?? (_itemPref = Resources.Load("Prefabs/GuildShopElement") as GameObject);
        }
    }


    GameObject _UpgradeItems;
    /// <summary>
    /// Container that holds every card; it is found by child name on first access and then cached.
    /// </summary>
    GameObject UpgradeItems
    {
        get
        {
            if (_UpgradeItems == null)
            {
                _UpgradeItems = transform.Find("UpgradeItems").gameObject;
            }
            return _UpgradeItems;
        }
    }

    public UIDraggablePanel DragPanel;

    public GuildCastleResearchItem curBuilding;
    public List<GuildCastleBoostItem> curBoosts;
    public BoxCollider boxColider;
    public List<GuildShopElement> curShopItems;

    /// <summary>
    /// An id of -1 leaves the panel where it is, 0 targets the building card, and any other value
    /// targets the last boost card with that id. When nothing matches, moveCoord stays 0 and only
    /// this object's own x is undone. Example: a boost at x 640 with this object at x -100 gives
    /// totalMove 540, so the panel moves by -540 and the card lands at the panel origin.
    /// </summary>
    public void MoveToBoost(int id){
        if(id == -1){
            return;
        }
        float moveCoord = 0;
        if (id == 0) {
            if (curBuilding!= null) {
                moveCoord = curBuilding.transform.localPosition.x;
            }
        } else {
            if (curBoosts != null) {
                var boost = curBoosts.FindLast(x => x.id == id);
                if(boost!=null){
                    moveCoord = boost.transform.localPosition.x;
                }
            }
        }
        
        float totalMove = moveCoord + transform.localPosition.x;
    
         DragPanel.MoveRelative(new Vector3(-totalMove, 0, 0f));
        // A press followed by a release lets the panel run its normal release handling after the
        // programmatic shift.
        DragPanel.Press(true);
        DragPanel.Press(false);
    }

    public void MoveToShopItem(int id)
    {
        
        // With three or fewer shop cards the request is replaced by 0, so the strip scrolls to the
        // building card even when -1 was passed.
        if (curShopItems.Count <= 3)
        {
            id = 0;
        }

        if (id == -1)
        {
            return;
        }
        
        float moveCoord = 0f;
        if (id == 0)
        {
            if (curBuilding != null)
            {
                moveCoord = curBuilding.transform.localPosition.x;
            }
        }
        else
        {
            if (curShopItems != null)
            {
                // Shop cards are matched by itemId; if several share it, the last one wins.
                var boost = curShopItems.FindLast(x => (id == x.itemId));
                if (boost != null)
                {
                    moveCoord = boost.transform.localPosition.x;
                }
            }
        }


        float totalMove = moveCoord + transform.localPosition.x;
        DragPanel.MoveRelative(new Vector3(-totalMove, 0, 0f));
        DragPanel.Press(true);
        DragPanel.Press(false);
    }

    /// <summary>
    /// The collider is 400 wide per slot and its center sits at width/2 - 200, so it always starts
    /// at x -200. Example: count 3 gives size 1200 and center 400, spanning -200 to 1000.
    /// </summary>
    void setColiderSize(int count)
    {

        boxColider.size = new Vector2(count * 400, boxColider.size.y);
        boxColider.center = new Vector2(boxColider.size.x / 2-200, boxColider.center.y);
    }

    void InitMainWindow(GuildCastleData.guildBuildingType curType)
    {
        // Children are destroyed from the last index down, so the old cards are removed before any
        // new ones are added.
        for (int i = UpgradeItems.transform.childCount - 1; i > -1; i--)
        {
            Destroy(UpgradeItems.transform.GetChild(i).gameObject);
        }
        
        GuildCastleData data = GuildCastleDataHelper.getCurrentTowerByType(curType);
        // With no data for this type, the strip stays empty and curBuilding keeps its previous
        // value.
        if (data == null)
        {
            return;
        }
        GameObject curItem = Instantiate(CastleBuildItem) as GameObject;
        curItem.transform.parent = UpgradeItems.transform;
        curItem.transform.localPosition = new Vector3(0, -60, 0);

        GuildCastleResearchItem researchItem = curItem.GetComponent<GuildCastleResearchItem>();

        researchItem.InitGuildCastleItem(data);
        curBuilding = researchItem;
    }

    public void InitializeBuildings(GuildCastleData.guildBuildingType curType, int id)
    {

        GuildCastleData data = GuildCastleDataHelper.getCurrentTowerByType(curType);

        // InitMainWindow clears everything under UpgradeItems, so it must run before any boost
        // card is created.
        InitMainWindow(curType);

        // Runs before any boost card is built and initialized.
        GuildBoostSaveDataHelper.CheckGuildBoosts();

        // Starts at 1 because slot 0 belongs to the building card, so boost cards sit at x 320,
        // 640 and so on. The final value counts the building plus every boost, and that count
        // sizes the collider.
        int currentBoost = 1;
        curBoosts = new List<GuildCastleBoostItem>();
            if(data != null && data.boostersUnlock != null){
            foreach(int boostId in data.boostersUnlock){
                BoostersData.BoosterType boost = BoostersDataHelper.GetBoosterTypeById(boostId);
             
                GameObject curItem = Instantiate(CastleBoostItem) as GameObject;
                curItem.transform.parent = UpgradeItems.transform;
                curItem.transform.localPosition = new Vector3(currentBoost * 320, -60, 0);

                GuildCastleBoostItem researchItem = curItem.GetComponent<GuildCastleBoostItem>();
                // IndexOf returns the first match, so duplicate boost ids share the first one's
                // price; a missing cost entry falls back to 999.
                int curIndex = data.boostersUnlock.IndexOf(boostId);
                int curPrice = 999;
                if(data.boostersCost.Count > curIndex){
                   curPrice = data.boostersCost[curIndex];
                }
                researchItem.InitGuildCastleItem(boostId, curPrice);
                
                curBoosts.Add(researchItem);
                currentBoost++;
            }
        }
            setColiderSize(currentBoost);
        this.MoveToBoost(id);
    }

    public void InitializeGuildShop(int idToMuve)
    {
        GuildCastleData data = GuildCastleDataHelper.getCurrentTowerByType(GuildCastleData.guildBuildingType.SHOP);

        InitMainWindow(GuildCastleData.guildBuildingType.SHOP);

        // Both sides are midnight dates, so this resets the bought list whenever the last purchase
        // falls on an earlier calendar day than the server date. Example: server date D gives D-1
        // 18:00, which is later than a purchase dated D-1 but earlier than one dated D.
        if (UserDataStorage.serverNowTime.Date.AddHours(-6) > UserDataStorage.LastBoughtInGuildShop.Date)
        {
            UserDataStorage.guidCastleShopItemsBoughtToday = new List<int>();
        }

        // The stored seed and the list of items already bought today go to the helper together
        // with the number of cards to show.
        int seed = UserDataStorage.GetGuildCastleShopSeed();

        int countToShow = Constants.guildCastleShopItems;

        List<int> usedItems = UserDataStorage.guidCastleShopItemsBoughtToday;

        List<GuildShopData> shopItems = GuildShopDataHelper.GetAllUnlockedShuffledItems(data.boostersUnlock,
                                                                                        usedItems,
                                                                                        seed,
                                                                                        countToShow);
        
        // Starts at 0 because shop cards are offset by 100 instead of reserving a slot, so the
        // collider is sized for the shop cards only. Example: the third card sits at x 740.
        int currentBoost = 0;
        curShopItems = new List<GuildShopElement>();
        foreach (GuildShopData shopData in shopItems)
        {

            GameObject curItem = Instantiate(itemPref) as GameObject;
            curItem.transform.parent = UpgradeItems.transform;
            curItem.transform.localPosition = new Vector3(100 + currentBoost * 320, -75, -2);


            GuildShopElement researchItem = curItem.GetComponent<GuildShopElement>();

            researchItem.InitInCastle(shopData);
            curShopItems.Add(researchItem);

            currentBoost++;
        }

        setColiderSize(currentBoost);
        this.MoveToShopItem(idToMuve);
    }

	
}
