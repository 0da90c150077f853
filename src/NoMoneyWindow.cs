using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tells the player how much of a resource is missing. For gems and coins it offers the bank:
/// back from it with enough, the paid-for action (onMoneyGot) runs; closed, onClose runs.
/// Several missing castle resources can be covered with gems at once.
/// </summary>
public class NoMoneyWindow : WindowScriptCore<NoMoneyWindow>
{
    public Common.VoidDelegate onClose;
    public Common.VoidDelegate onToBankAction;
    Common.VoidDelegate onMoneyGot;
    ResourceType resource;
    int needCount;
    List<LevelReward> lacks;

    UILabel _Text_TF;
    UILabel Text_TF
    {
        get
        {
            if (_Text_TF == null)
                _Text_TF = transform.Find("Text_TF").GetComponent<UILabel>();
            return _Text_TF;
        }
    }
    GameObject _BankButton;
    GameObject BankButton
    {
        get
        {
            if (_BankButton == null)
                _BankButton = transform.Find("BankButton").gameObject;
            return _BankButton;
        }
    }
    GameObject _CloseButton;
    GameObject CloseButton
    {
        get
        {
            if (_CloseButton == null)
                _CloseButton = transform.Find("CloseButton").gameObject;
            return _CloseButton;
        }
    }

    void Start()
    {
        ButtonEventListener.AddFunctionToButton(BankButton, OnBankClick);
        ButtonEventListener.AddFunctionToButton(CloseButton, OnCloseClick);
    }

    /// <summary>
    /// count is the shortfall: the action needs what the player holds now plus count.
    /// </summary>
    public static void ShowNoMoneyWindow(ResourceType type, int count, Common.VoidDelegate on_money_got = null)
    {
        instance.resource = type;
        instance.needCount = UserDataStorage.GetResourceCount(type) + count;
        instance.onMoneyGot = on_money_got;
        instance.lacks = null;
        instance.Open("#no_money_" + type.ToString().ToLower(), count, type == ResourceType.GEMS || type == ResourceType.COINS);
    }

    public static void ShowNoContribution(int count)
    {
        ShowNoGuildMessage("#no_money_contribution", count);
    }

    public static void ShowNoGuildInfluence(int count)
    {
        ShowNoGuildMessage("#no_money_influence", count);
    }

    public static void ShowNoGuildResource(int count)
    {
        ShowNoGuildMessage("#no_money_guild_resource", count);
    }

    static void ShowNoGuildMessage(string key, int count)
    {
        instance.onMoneyGot = null;
        instance.lacks = null;
        instance.Open(key, count, false);
    }

    /// <summary>
    /// Offers to buy every missing resource with gems (at the reward's gem rate); with the gems
    /// paid and the resources added, on_good_end spends the full cost.
    /// </summary>
    public static void ShowNoMoneyWindowWithALotOfResourses(List<LevelReward> missing, Common.VoidDelegate on_good_end)
    {
        instance.lacks = missing;
        instance.onMoneyGot = on_good_end;
        instance.Open("#no_money_resources", GemsFor(missing), true);
    }

    static int GemsFor(List<LevelReward> missing)
    {
        int gems = 0;
        foreach (LevelReward r in missing)
            gems += Mathf.CeilToInt(r.quantity / (float)r.getGemsCost());
        return gems;
    }

    void Open(string key, int count, bool canBuy)
    {
        WindowManager.ShowWindow(NAME);
        Text_TF.text = Localization.instance.Get(key).Replace("%val%", count.ToString());
        BankButton.SetActive(canBuy);
    }

    void OnBankClick()
    {
        if (lacks != null)
        {
            BuyLacks();
            return;
        }
        WindowManager.HideWindow(NAME);
        if (onToBankAction != null)
            onToBankAction();
        onToBankAction = null;
        ShopWindow.ShowShop(ShopWindow.State.BANK, OnBackFromBank);
    }

    void OnBackFromBank()
    {
        Common.VoidDelegate next = UserDataStorage.GetResourceCount(resource) >= needCount ? onMoneyGot : onClose;
        onMoneyGot = onClose = null;
        if (next != null)
            next();
    }

    void BuyLacks()
    {
        int gems = 0;
        foreach (LevelReward r in lacks)
            if (r.Type == LevelReward.RewardType.GEMS)
                gems += r.quantity;
        int price = GemsFor(lacks);
        if (gems > 0 || price > UserDataStorage.Gems)
        {
            // gems themselves cannot be paid with gems: the bank covers the whole shortfall
            lacks = null;
            ShowNoMoneyWindow(ResourceType.GEMS, gems > 0 ? price : price - (int)UserDataStorage.Gems, onMoneyGot);
            return;
        }
        UserDataStorage.SpendResource(ResourceType.GEMS, price);
        foreach (LevelReward r in lacks)
            UserDataStorage.ApplyResource(UserDataStorage.GetResourceByRewardType(r.Type), r.quantity);
        Common.VoidDelegate done = onMoneyGot;
        lacks = null;
        onMoneyGot = onClose = null;
        WindowManager.HideWindow(NAME);
        if (done != null)
            done();
    }

    void OnCloseClick()
    {
        WindowManager.HideWindow(NAME);
        Common.VoidDelegate close = onClose;
        onMoneyGot = onClose = onToBankAction = null;
        lacks = null;
        if (close != null)
            close();
    }
}
