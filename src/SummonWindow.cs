using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The summon tab of the shop (its child "SummonWindow"): the lots of one summon window type, and
/// the summon itself, which spends the lot's price and puts the summoned monsters in the backpack.
/// </summary>
public class SummonWindow : MonoBehaviourExt
{
    public static SummonWindow instance { get { return ShopWindow.instance.summonWindow; } }

    int summonType = -1;

    SummonItemsController _ItemsController;
    public SummonItemsController ItemsController
    {
        get
        {
            if (_ItemsController == null)
                _ItemsController = transform.Find("SummonItems").GetComponent<SummonItemsController>();
            return _ItemsController;
        }
    }

    public void ShowSummon(int summon_window_type)
    {
        gameObject.SetActive(true);
        summonType = summon_window_type;
        ItemsController.Init(summon_window_type);
    }

    public void HideSummon()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// The shop closed: the lots are built anew on the next show.
    /// </summary>
    public void RecetSummon()
    {
        summonType = -1;
    }

    public void Resize()
    {
        if (summonType != -1 && gameObject.activeSelf)
            ItemsController.Init(summonType);
    }

    /// <summary>
    /// With the price at hand the lot is summoned; otherwise the no-money window offers the
    /// bank and summons once the player comes back with enough.
    /// </summary>
    public void TrySummon(SummonData data)
    {
        int price = (int)data.GetPrice(1);
        int have = UserDataStorage.GetResourceCount(data.resource_type);
        if (have < price)
        {
            NoMoneyWindow.ShowNoMoneyWindow(data.resource_type, price - have, delegate { TrySummon(data); });
            return;
        }
        if (data.hasEssenceSale && UserDataStorage.GetResourceCount(data.essenceSaleResource) > 0)
            UserDataStorage.SpendResource(data.essenceSaleResource, 1);
        UserDataStorage.SpendResource(data.resource_type, price);
        List<MonsterData> monsters = data.GetSummonedMonsters();
        foreach (MonsterData monster in monsters)
            UserDataStorage.PlaceMonsterToBackpack(monster);
        JalviRo.CheckLostAndClonnedMonsters(monsters.Count);
        UserDataStorage.achievements.UnitsSummoned += monsters.Count;
        UserDataStorage.GetSummonSaveData(data.lot_id).bought_count += 1;
        Dictionary<string, object> par = new Dictionary<string, object>();
        par.Add("lot_id", data.lot_id.ToString());
        par.Add("monster_ids", string.Join(",", monsters.ConvertAll(x => x.monster_id.ToString()).ToArray()));
        JalviRo.ValidateAction(ActionType.Summon, UserDataStorage.dataobj.user_data, par);
        UserDataStorage.SaveCurrentUserData();
        ItemsController.Init(summonType != -1 ? summonType : data.summon_window_type);
        if (monsters.Count > 0)
            MonsterInfoWindow.ShowInfo(monsters[0], null, true);
    }
}
