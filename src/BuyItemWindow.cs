/*
 * Shows a confirm window for buying one item or one guild shop lot; the static Show methods store
 * the target and callbacks on the single window instance before opening it. On Buy the price is
 * checked against the wallet that pays. A shortfall closes this window and opens the no-money
 * window with the missing amount rounded up. Close hides the window and clears both callbacks, so
 * each runs at most once per opening.
 */
using UnityEngine;

/// <summary>
/// Asks to buy one item for gems (or a guild shop lot); without the gems the no-money window
/// takes over.
/// </summary>
public class BuyItemWindow : WindowScriptCore<BuyItemWindow>
{
    ItemData item;
    GuildShopData guildLot;
    Common.VoidDelegate onBought;
    Common.VoidDelegate onHided;

    UILabel Title_TF { get { return transform.Find("Title_TF").GetComponent<UILabel>(); } }
    UILabel Price_TF { get { return transform.Find("BuyButton/Label").GetComponent<UILabel>(); } }

    void Start()
    {
        ButtonEventListener.AddFunctionToButton(transform.Find("BuyButton").gameObject, OnBuyClick);
        ButtonEventListener.AddFunctionToButton(transform.Find("CloseButton").gameObject, Close);
    }

    public static void ShowBuyItemWindow(ItemData data, Common.VoidDelegate on_bought = null, Common.VoidDelegate on_hided = null)
    {
        instance.item = data;
        instance.guildLot = null;
        instance.onBought = on_bought;
        instance.onHided = on_hided;
        instance.Open(data.GetName(), data.price);
    }

    public static void ShowBuyGuildShopWindow(GuildShopData data)
    {
        instance.item = null;
        instance.guildLot = data;
        // Guild lots take no callbacks, which also clears any left over from an earlier item
        // purchase.
        instance.onBought = instance.onHided = null;
        instance.Open(data.GetOldName(), data.smallPrice);
    }

    void Open(string title, float price)
    {
        WindowManager.ShowWindow(NAME);
        Title_TF.text = title;
        Price_TF.text = price + "[gem]";
    }

    void OnBuyClick()
    {
        float price = item != null ? item.price : guildLot.smallPrice;
        // a guild lot is paid from the guild's gems unless the player's rank pays with his own (GuildShopWindow.UpdateGemLabel)
        bool ownGems = item != null || JalviRo.AllGuildInfo.MustBuyForOwnGems();
        double balance = ownGems ? UserDataStorage.Gems : JalviRo.AllGuildInfo.GetPlayerGuild(false).gems;
        // For example, a price of 50 against a balance of 32.4 opens the no-money window asking
        // for CeilToInt(17.6) = 18.
        if (price > balance)
        {
            Close();
            if (ownGems)
                NoMoneyWindow.ShowNoMoneyWindow(ResourceType.GEMS, Mathf.CeilToInt((float)(price - balance)));
            else
                NoMoneyWindow.ShowNoGuildResource(Mathf.CeilToInt((float)(price - balance)));
            return;
        }
        if (item != null)
        {
            UserDataStorage.BuyItemCount(item, 1);
            UserDataStorage.SaveCurrentUserData();
        }
        else
        {
            // Only the player's own gems are deducted here; this code does not change the guild's
            // gems.
            if (JalviRo.AllGuildInfo.MustBuyForOwnGems())
                UserDataStorage.Gems -= price;
            JalviRo.SendBuy(guildLot.id, guildLot.mode.ToString().ToLower(), price);
        }
        // Copied before Close because Close nulls onBought; Close also runs onHided, so the hide
        // callback fires before the bought one.
        Common.VoidDelegate bought = onBought;
        Close();
        if (bought != null)
            bought();
    }

    void Close()
    {
        WindowManager.HideWindow(NAME);
        Common.VoidDelegate hided = onHided;
        onBought = onHided = null;
        if (hided != null)
            hided();
    }
}
