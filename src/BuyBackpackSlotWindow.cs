/*
 * Offers two gem purchases that enlarge the backpack: a single column, or a larger pack of several
 * columns. Each child widget is found by path under this transform the first time its property is
 * read, then cached. Show fills quantities, prices, old prices and discount badges from Constants,
 * and pauses monster movement until Hide. Each buy button checks the gem balance first. With
 * enough gems it calls UserDataStorage.BuyBackpackTiles, closes the window and refreshes the
 * backpack view. Otherwise it opens the no-money window with the shortfall.
 */
using UnityEngine;
using static Common;

public class BuyBackpackSlotWindow : WindowScriptCore<BuyBackpackSlotWindow> 
{
    
    
    private GameObject __smallBuyButton;
    /// <summary>
    /// Each of these properties looks up its object once by a path relative to this window and
    /// reuses it. The null check also triggers a new lookup if the cached object was destroyed,
    /// since a destroyed Unity object compares equal to null.
    /// </summary>
    private GameObject _smallBuyButton
    {
        get{
            if (__smallBuyButton == null)
            {
                __smallBuyButton = transform.Find("ButtonsPanel/BuySlotSmall").gameObject;
            }
            return __smallBuyButton;
        }
    }
    
    
    private GameObject __bigBuyButton;
    private GameObject _bigBuyButton
    {
        get{
            if (__bigBuyButton == null)
            {
                __bigBuyButton = transform.Find("ButtonsPanel/BuySlotBig").gameObject;
            }
            return __bigBuyButton;
        }
    }
    
    
    private GameObject __closeButton;
    private GameObject _closeButton
    {
        get{
            if (__closeButton == null)
            {
                __closeButton = transform.Find("CloseButton").gameObject;
            }
            return __closeButton;
        }
    }
    
    
    private GameObject _BigSaveContainer;
    private GameObject BigSaveContainer
    {
        get{
            if (_BigSaveContainer == null)
            {
                _BigSaveContainer = transform.Find("ButtonsPanel/BuySlotBig/SaveContainer").gameObject;
            }
            return _BigSaveContainer;
        }
    }
    
    
    private UILabel _BigSaveContainerProcTF;
    private UILabel BigSaveContainerProcTF
    {
        get{
            if (_BigSaveContainerProcTF == null)
            {
                _BigSaveContainerProcTF = transform.Find("ButtonsPanel/BuySlotBig/SaveContainer/Procent_TF").GetComponent<UILabel>();
            }
            return _BigSaveContainerProcTF;
        }
    }
    
    private GameObject _SmallSaveContainer;
    private GameObject SmallSaveContainer
    {
        get{
            if (_SmallSaveContainer == null)
            {
                _SmallSaveContainer = transform.Find("ButtonsPanel/BuySlotSmall/SaveContainer").gameObject;
            }
            return _SmallSaveContainer;
        }
    }
    
    
    private UILabel _SmallSaveContainerProcTF;
    private UILabel SmallSaveContainerProcTF
    {
        get{
            if (_SmallSaveContainerProcTF == null)
            {
                _SmallSaveContainerProcTF = transform.Find("ButtonsPanel/BuySlotSmall/SaveContainer/Procent_TF").GetComponent<UILabel>();
            }
            return _SmallSaveContainerProcTF;
        }
    }
    
    private UILabel __bigPrice;
    private UILabel _bigPrice
    {
        get{
            if (__bigPrice == null)
            {
                // Price, old price and quantity labels are searched under the button objects, so
                // changing a button's path also breaks these lookups.
                __bigPrice = _bigBuyButton.transform.Find("PriceContainer/ItemPrice_TF").GetComponent<UILabel>();
            }
            return __bigPrice;
        }
    }
    
    
    private UILabel __smallPrice;
    private UILabel _smallPrice
    {
        get{
            if (__smallPrice == null)
            {
                __smallPrice = _smallBuyButton.transform.Find("PriceContainer/ItemPrice_TF").GetComponent<UILabel>();
            }
            return __smallPrice;
        }
    }
    
    private UILabel _prevSmallPriceTF;
    private UILabel prevSmallPriceTF
    {
        get{
            if (_prevSmallPriceTF == null)
            {
                _prevSmallPriceTF = _smallBuyButton.transform.Find("OldPriceContainer/ItemPrice_TF").GetComponent<UILabel>();
            }
            return _prevSmallPriceTF;
        }
    }
    
    
    private UILabel _prevBigPriceTF;
    private UILabel prevBigPriceTF
    {
        get{
            if (_prevBigPriceTF == null)
            {
                _prevBigPriceTF = _bigBuyButton.transform.Find("OldPriceContainer/ItemPrice_TF").GetComponent<UILabel>();
            }
            return _prevBigPriceTF;
        }
    }
    
    private GameObject _prevBigPriceContainer;
    private GameObject prevBigPriceContainer
    {
        get{
            if (_prevBigPriceContainer == null)
            {
                _prevBigPriceContainer = _bigBuyButton.transform.Find("OldPriceContainer").gameObject;
            }
            return _prevBigPriceContainer;
        }
    }
    
    private GameObject _prevSmallPriceContainer;
    private GameObject prevSmallPriceContainer
    {
        get{
            if (_prevSmallPriceContainer == null)
            {
                _prevSmallPriceContainer = _smallBuyButton.transform.Find("OldPriceContainer").gameObject;
            }
            return _prevSmallPriceContainer;
        }
    }
    
    private UILabel __bigQty;
    private UILabel _bigQty
    {
        get{
            if (__bigQty == null)
            {
                __bigQty = _bigBuyButton.transform.Find("BuyCount_TF").GetComponent<UILabel>();
            }
            return __bigQty;
        }
    }
    
    
    private UILabel __smallQty;
    private UILabel _smallQty
    {
        get{
            if (__smallQty == null)
            {
                __smallQty = _smallBuyButton.transform.Find("BuyCount_TF").GetComponent<UILabel>();
            }
            return __smallQty;
        }
    }

    void Update()
    {
        if (UnityEngine.Application.platform == RuntimePlatform.Android)
        {
            // On Android the back key closes this window only when neither the shop nor the
            // no-money window is shown and no tutorial is showing. The close is queued through
            // WindowManager's back action instead of being called directly.
            if (Input.GetKeyUp(KeyCode.Escape) && !WindowScriptCore<ShopWindow>.IsInstantiatedAndShown() && !WindowScriptCore<NoMoneyWindow>.IsInstantiatedAndShown() && !TutorialListener.HasShownTutorials)
            {
                WindowManager.addDelegateToBackAction(this.onClose);
            }            
        }
    }

    void Start()
    {
        // The buttons are wired in Start, which is where the lazy button properties are first
        // read.
        ButtonEventListener.AddFunctionToButton(_closeButton, onClose);
        ButtonEventListener.AddFunctionToButton(_bigBuyButton, onBigBuy);
        ButtonEventListener.AddFunctionToButton(_smallBuyButton, onSmallBuy);
    }

    public override void Show()
    {
        base.Show();
        // Monster movement is paused while the window is open and resumed in Hide.
        MoveMonstersController.SetMoveEnabled(false);

        _smallQty.text = "+" + Constants.ITEMS_IN_COLUMN;
        // The small button adds one column of ITEMS_IN_COLUMN slots, and the big one adds that
        // many times RESERVE_MANY_COLUMN_NUM. With 5 and 3 the labels read +5 and +15.
        _bigQty.text = "+" + Constants.ITEMS_IN_COLUMN * Constants.RESERVE_MANY_COLUMN_NUM;

        _smallPrice.text = "" + Constants.RESERVE_ONE_COLUMN_PRICE + "[gem]";
        _bigPrice.text = "" + Constants.RESERVE_MANY_COLUMN_PRICE + "[gem]";

        // Old prices use the same format as current prices: the number followed by [gem].
        prevSmallPriceTF.text = "" + Constants.RESERVE_ONE_COLUMN_PREV_PRICE + "[gem]";
        prevBigPriceTF.text = "" + Constants.RESERVE_MANY_COLUMN_PREV_PRICE + "[gem]";

        // The old price and the save badge appear only when the previous price is higher than the
        // current one, that is, when there is a discount.
        prevBigPriceContainer.SetActive(Constants.RESERVE_MANY_COLUMN_PREV_PRICE > Constants.RESERVE_MANY_COLUMN_PRICE);
        prevSmallPriceContainer.SetActive(Constants.RESERVE_ONE_COLUMN_PREV_PRICE > Constants.RESERVE_ONE_COLUMN_PRICE);

        SmallSaveContainer.SetActive(false);
        BigSaveContainer.SetActive(Constants.RESERVE_MANY_COLUMN_PREV_PRICE > Constants.RESERVE_MANY_COLUMN_PRICE);
        SmallSaveContainer.SetActive(Constants.RESERVE_ONE_COLUMN_PREV_PRICE > Constants.RESERVE_ONE_COLUMN_PRICE);

        // The save percentage is the drop relative to the old price. Old 100 and new 70 gives (100
        // - 70) * 100 / 100 = 30%.
        SmallSaveContainerProcTF.text = "" + (Constants.RESERVE_ONE_COLUMN_PREV_PRICE - Constants.RESERVE_ONE_COLUMN_PRICE) * 100 / Constants.RESERVE_ONE_COLUMN_PREV_PRICE + "%";
        BigSaveContainerProcTF.text = "" + (Constants.RESERVE_MANY_COLUMN_PREV_PRICE - Constants.RESERVE_MANY_COLUMN_PRICE) * 100 / Constants.RESERVE_MANY_COLUMN_PREV_PRICE + "%";
    }

    public override void Hide()
    {
        base.Hide();
        MoveMonstersController.SetMoveEnabled(true);
    }

    void resetStateAfterBuy()
    {
        bool isOverLoad = UserDataStorage.BackPackCount > UserDataStorage.BackPackMaxCount;

        // After a purchase, the backpack window redraws its buttons for its current button state
        // and the unit controller rebuilds the monster places.
        BackPackWindow.instance.SetButonsPanels(BackPackWindow.instance.curButtonState);
        BackpackUnitsController.instance.reInitMonsterPlaces();
    }

    private void onSmallBuy()
    {
        // The balance is checked before BuyBackpackTiles(false). On a shortfall the no-money
        // window gets the missing amount, so a price of 50 with 20 gems passes 30.
        if (UserDataStorage.Gems >= Constants.RESERVE_ONE_COLUMN_PRICE)
        {
            UserDataStorage.BuyBackpackTiles(false);
            WindowManager.HideWindow(WindowScriptCore<BuyBackpackSlotWindow>.NAME, true);
            resetStateAfterBuy();
        }
        else
        {
            NoMoneyWindow.ShowNoMoneyWindow(ResourceType.GEMS, (int)(Constants.RESERVE_ONE_COLUMN_PRICE - UserDataStorage.Gems), null);
        }

    }
    /// <summary>
    /// True only while FakeBigBuy's call to onBigBuy runs.
    /// </summary>
    private bool FakeBuy;
    public void FakeBigBuy()
    {
        FakeBuy = true;
        // A balance below the big price is raised to exactly that price, so the check in onBigBuy
        // passes.
        if(UserDataStorage.Gems < Constants.RESERVE_MANY_COLUMN_PRICE)
        {
            UserDataStorage.Gems = Constants.RESERVE_MANY_COLUMN_PRICE;
        }
        onBigBuy();
        FakeBuy = false;
    }  
    private void onBigBuy()
    {
        if (UserDataStorage.Gems >= Constants.RESERVE_MANY_COLUMN_PRICE)
        {
            UserDataStorage.BuyBackpackTiles(true);
            // In a fake purchase the window stays open and the backpack view is not refreshed.
            if(this.FakeBuy == false)
            {
                WindowManager.HideWindow(WindowScriptCore<BuyBackpackSlotWindow>.NAME, true);
                resetStateAfterBuy();
            }
        }
        else
        {
            NoMoneyWindow.ShowNoMoneyWindow(ResourceType.GEMS, (int)(Constants.RESERVE_MANY_COLUMN_PRICE - UserDataStorage.Gems), null);
        }

    }

    void onClose()
    {
        // Closing needs no refresh, and Hide re-enables monster movement.
        WindowManager.HideWindow(WindowScriptCore<BuyBackpackSlotWindow>.NAME, true);
    }
}
