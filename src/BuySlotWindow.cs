/*
 * Offers the tile recorded by ShowBuySlotWindow at the current unlock price. Buy hides the window,
 * then either sends a gem shortfall to the no-money window or buys and saves the tile and
 * refreshes the tiles if the backpack army is the current one.
 */
using UnityEngine;

/// <summary>
/// Offers an army tile of the backpack army for gems.
/// </summary>
public class BuySlotWindow : WindowScriptCore<BuySlotWindow>
{
    Vector2 tile;

    void Start()
    {
        ButtonEventListener.AddFunctionToButton(transform.Find("BuyButton").gameObject, OnBuyClick);
        ButtonEventListener.AddFunctionToButton(transform.Find("CloseButton").gameObject, delegate { WindowManager.HideWindow(NAME); });
    }

    public static void ShowBuySlotWindow(Vector2 coords)
    {
        instance.tile = coords;
        WindowManager.ShowWindow(NAME);
        instance.transform.Find("BuyButton/Label").GetComponent<UILabel>().text = UserDataStorage.GetUnlockTilePrice() + "[gem]";
    }

    void OnBuyClick()
    {
        WindowManager.HideWindow(NAME);
        // Re-read at click time, so the check uses the current price rather than the label's text.
        float price = UserDataStorage.GetUnlockTilePrice();
        if (price > UserDataStorage.Gems)
        {
            NoMoneyWindow.ShowNoMoneyWindow(ResourceType.GEMS, Mathf.CeilToInt((float)(price - UserDataStorage.Gems)));
            return;
        }
        UserDataStorage.BuyNewTile(tile);
        UserDataStorage.SaveCurrentUserData();
        BackPackArmyController army = MoveMonstersController.curArmyController as BackPackArmyController;
        if (army != null)
            army.SetTilesStates();
    }
}
