/*
 * Runs the guild shop window, which lists either keys or items and shows a gem count. ShowShop
 * loads the Keys list and gem label before a fade, then in the middle of the fade runs the
 * caller's callback, shows the window and turns TopPanel depth on. It remembers TopPanel's
 * previous depth state so Hide can restore it. Tab clicks rebuild the list only when the mode
 * changes. OnBack returns to the map and either requests rewards at once or, while guild purchases
 * are still counted, sets a flag to request them later.
 */
using UnityEngine;
using System.Collections.Generic;

public class GuildShopWindow : WindowScriptCore<GuildShopWindow>
{
    public GameObject backButton;
    public GameObject closeButton;
    public GuildShopItemsController controller;
    public TabButton keysButton;
    public TabButton itemsButton;
    public UILabel gemCountLabel;

    /// <summary>
    /// TopPanel's isDepthed value captured when the shop opens; Hide turns depth off only if it was
    /// false then, so a panel that was already depthed stays that way.
    /// </summary>
    private bool wasTopHided = false;
    /// <summary>
    /// Mode currently listed; the tab handlers compare against it to skip rebuilding the same list.
    /// </summary>
    private GuildShopData.ShopMode curState;

    /// <summary>
    /// Always opens on the Keys tab, whatever mode was shown last; the list and label are filled
    /// before the fade so the content is ready when the window appears.
    /// </summary>
    public static void ShowShop( Common.VoidDelegate onShown = null )
    {
        instance.InitState( GuildShopData.ShopMode.Keys );
        instance.UpdateGemLabel();

        Common.VoidDelegate onMidTweenDel = delegate
        {
            if ( onShown != null )
            {
                onShown();
            }
            WindowManager.ShowWindow( NAME );
            // Read before depthEnabled(true) below, otherwise the stored value would always
            // reflect the depth this window just set.
            instance.wasTopHided = TopPanel.instance.isDepthed;
            TopPanel.instance.depthEnabled( true );
        };

        WindowManager.instance.TweenWindowChangeFadeWithDelegate( onMidTweenDel, 1 );
    }

    public void UpdateGemLabel()
    {
        double gems = 0;
        // When MustBuyForOwnGems is true the label shows the player's own gems, otherwise the gems
        // of the player's guild.
        if ( JalviRo.AllGuildInfo.MustBuyForOwnGems() )
        {
            gems = UserDataStorage.Gems;
        }
        else
        {
            gems = JalviRo.AllGuildInfo.GetPlayerGuild( false ).gems;
        }
        this.gemCountLabel.text = gems.ToString();
    }

    void InitState( GuildShopData.ShopMode mode )
    {
        // Exactly one of the two tab buttons is marked chosen, matching the mode.
        keysButton.SetChosen( mode == GuildShopData.ShopMode.Keys );
        itemsButton.SetChosen( mode == GuildShopData.ShopMode.Items );
        curState = mode;

        List<GuildShopData> items = GuildShopDataHelper.GetGuildMode( mode );
        controller.InitElements( items );
    }

    public override void Hide()
    {
        base.Hide();
        if ( !this.wasTopHided )
            TopPanel.instance.depthEnabled( false );
    }

    void Start()
    {
        ButtonEventListener.AddFunctionToButton( backButton, OnBack );
        ButtonEventListener.AddFunctionToButton( closeButton, OnBack );

        ButtonEventListener.AddFunctionToButton( keysButton.gameObject, OnKeysButton );
        ButtonEventListener.AddFunctionToButton( itemsButton.gameObject, OnItemsButton );
    }

    void OnBack()
    {
        WindowManager.HideWindow( NAME, true );
        WindowManager.ShowWindow( MapWindow.NAME );
        // With a nonzero guildBuyCount the reward request is not sent here;
        // shouldRequestRewardsOnBuyEnded marks it to be sent later.
        if ( JalviRo.guildBuyCount == 0 )
        {
            JalviRo.GetCustomAndSocialAndPvPRewards();
            MapWindow.WaitingForCustomRewards = true;
        }
        else
        {
            JalviRo.shouldRequestRewardsOnBuyEnded = true;
        }
    }

    void OnKeysButton()
    {
        if ( curState == GuildShopData.ShopMode.Keys ) return;

        InitState( GuildShopData.ShopMode.Keys );
    }

    void OnItemsButton()
    {
        if ( curState == GuildShopData.ShopMode.Items ) return;

        InitState( GuildShopData.ShopMode.Items );
    }

}
