/*
 * Shows a window for topping up energy or rage in two ways: a fixed-amount FILL item on the item
 * button and a percent-based FILL item on the energy button, each used from stock or bought for
 * gems. ShowEnergyWindow or ShowRageWindow picks the fixed item. InitItem then fills the labels,
 * bar or rage icons and picks the percent item, and the completion callback is stored before the
 * window is shown. Both click handlers first check CanFill, then use or buy an item, and on
 * completion CheckOnItemFilled fires the callback once and hides the window. Show and Hide dim and
 * restore other open windows and pause and resume monster movement.
 */
using UnityEngine;
using System.Collections.Generic;
using static Common;

public class EnergyWindow : WindowScriptCore<EnergyWindow>
{   
    /// <summary>
    /// These are backing fields for the lazily resolved properties below: each is filled on first
    /// access from a transform.Find path under this window and reused afterwards.
    /// </summary>
    private UIImageButton _energyButton;
    private UILabel _energyButtonLabel;
    private UILabel _energyButtonEnergy;
    private UILabel _energyButtonCount;
    private UISprite _energyButtonIcon;

    /// <summary>
    /// This list is built by the _rageIcons property and rebuilt whenever it is null or empty.
    /// </summary>
    private List<UISprite> __rageIcons;
    private GameObject _EnergyBar;
    private UILabel _Gems_TF;
    private UILabel _Energy_TF;
    private UISlider _EnergySlider;

    private UIImageButton _itemButton;
    private UILabel _itemButtonLabel;
    private UILabel _itemButtonEnergy;
    private UILabel _itemButtonCount;
    private UISprite _itemButtonIcon;
    private UILabel __descrLabel;
    private UILabel _MaxRageUse_TF;

    /// <summary>
    /// Hide calls this once and then clears it, so a subscriber fires on the next hide only.
    /// </summary>
    public VoidDelegate onHide;

    /// <summary>
    /// Completion callback set by the static Show methods. CheckOnItemFilled calls and clears it,
    /// and Hide also clears it, so it fires at most once per opening.
    /// </summary>
    private VoidDelegate OnItemFilled;
    
    /// <summary>
    /// The fixed-amount FILL item behind the item button. After a gem purchase it is replaced by a
    /// fresh lookup by item_id.
    /// </summary>
    private ItemData _curItem;
    /// <summary>
    /// Chosen in InitItem as the first is_procent entry for the same parameter; it drives the
    /// energy button and OnInstantBuyClicked.
    /// </summary>
    private ItemData _FullItem;  // FILL item fo cur item parameter

    /// <summary>
    /// The amount still needed. It is only compared for energy, where a smaller item Value reopens
    /// the window for the difference.
    /// </summary>
    private int _required;
    
    public enum State
    {
        ENERGY,
        RAGE,
    }

    /// <summary>
    /// Each property of this kind finds its child by path on first access and caches it. Unity's
    /// null check also treats a destroyed object as null, so such a child would be looked up again.
    /// </summary>
    private UILabel _topTitle
    {
		get
		{
			if(__topTitle == null)
			{
                __topTitle = transform.Find("Top/Title_TF").GetComponent<UILabel>();
			}
			return __topTitle;
		}
	}
	private UILabel __topTitle;

    private GameObject _closeButton
    {
        get
        {
            if (__closeButton == null)
            {
                __closeButton = transform.Find("Top/CloseButton").gameObject;
            }
            return __closeButton;
        }
    }
    private GameObject __closeButton;
    
    private UIImageButton energyButton
    {
		get
		{
			if(_energyButton == null)
			{
                _energyButton = transform.Find("Bottom/Energy").GetComponent<UIImageButton>();
			}
			return _energyButton;
		}
	}

    private UILabel energyButtonLabel
    {
		get
		{
			if(_energyButtonLabel == null)
			{
                _energyButtonLabel = transform.Find("Bottom/Energy/Ok_Label").GetComponent<UILabel>();
			}
			return _energyButtonLabel;
		}
	}

    private UILabel energyButtonEnergy
    {
		get
		{
			if(_energyButtonEnergy == null)
			{
                _energyButtonEnergy = transform.Find("Bottom/Energy/Icon_Action").GetComponent<UILabel>();
			}
			return _energyButtonEnergy;
		}
	}

    private UILabel energyButtonCount
    {
		get
		{
			if(_energyButtonCount == null)
			{
                _energyButtonCount = transform.Find("Bottom/Energy/Icon_Count").GetComponent<UILabel>();
			}
			return _energyButtonCount;
		}
	}

    private UISprite energyButtonIcon
    {
		get
		{
			if(_energyButtonIcon == null)
			{
                _energyButtonIcon = transform.Find("Bottom/Energy/Icon").GetComponent<UISprite>();
			}
			return _energyButtonIcon;
		}
	}
	
	private GameObject _rage
	{
		get
		{
			if(__rage == null)
			{
                __rage = transform.Find("Rage").gameObject;
			}
			return __rage;
		}
    }
    private GameObject __rage;

    /// <summary>
    /// Collects Rage_1 through Rage_n, where n is the container's child count. The children must
    /// follow that naming, otherwise Find returns null and the GetComponent call fails.
    /// </summary>
    private List<UISprite> _rageIcons
    {
        get
        {
            if (__rageIcons == null || __rageIcons.Count == 0)
            {
                __rageIcons = new List<UISprite>();
                var t = _rage.transform.Find("Rage_Container");
                for (int i = 0; i < t.childCount; i++)
                {
                    __rageIcons.Add(t.Find("Rage_" + (i + 1)).GetComponent<UISprite>());
                }
            }
            return __rageIcons;
        }
    }
    
    private GameObject EnergyBar
    {
        get
        {
            if (_EnergyBar == null)
            {
                _EnergyBar = transform.Find("Energy").gameObject;
            }
            return _EnergyBar;
        }
    }
    
    private UILabel Gems_TF
    {
        get
        {
            if (_Gems_TF == null)
            {
                _Gems_TF = transform.Find("TopRight/Gems/Gems_TF").GetComponent<UILabel>();
            }
            return _Gems_TF;
        }
    }
    
    private UILabel Energy_TF
    {
        get
        {
            if (_Energy_TF == null)
            {
                _Energy_TF = transform.Find("Energy/Energy_TF").GetComponent<UILabel>();
            }
            return _Energy_TF;
        }
    }
    
    private UISlider EnergySlider
    {
        get
        {
            if (_EnergySlider == null)
            {
                _EnergySlider = transform.Find("Energy/EnergyBar").GetComponent<UISlider>();
            }
            return _EnergySlider;
        }
    }

    private UIImageButton itemButton
    {
		get
		{
			if(_itemButton == null)
			{
                _itemButton = transform.Find("Bottom/Item").GetComponent<UIImageButton>();
			}
			return _itemButton;
		}
	}

    private UILabel itemButtonLabel
    {
		get
		{
			if(_itemButtonLabel == null)
			{
                _itemButtonLabel = transform.Find("Bottom/Item/Ok_Label").GetComponent<UILabel>();
			}
			return _itemButtonLabel;
		}
	}

    private UILabel itemButtonEnergy
    {
		get
		{
			if(_itemButtonEnergy == null)
			{
                _itemButtonEnergy = transform.Find("Bottom/Item/Icon_Action").GetComponent<UILabel>();
			}
			return _itemButtonEnergy;
		}
	}

    private UILabel itemButtonCount
    {
		get
		{
			if(_itemButtonCount == null)
			{
                _itemButtonCount = transform.Find("Bottom/Item/Icon_Count").GetComponent<UILabel>();
			}
			return _itemButtonCount;
		}
	}

    private UISprite itemButtonIcon
    {
		get
		{
			if(_itemButtonIcon == null)
			{
                _itemButtonIcon = transform.Find("Bottom/Item/Icon").GetComponent<UISprite>();
			}
			return _itemButtonIcon;
		}
	}

    private UILabel _descrLabel
    {
		get
		{
			if(__descrLabel == null)
			{
                __descrLabel = transform.Find("Bottom/Descr_TF").GetComponent<UILabel>();
			}
			return __descrLabel;
		}
	}
    
    private UILabel MaxRageUse_TF
    {
        get
        {
            if (_MaxRageUse_TF == null)
            {
                _MaxRageUse_TF = transform.Find("MaxRageUse_TF").GetComponent<UILabel>();
            }
            return _MaxRageUse_TF;
        }
    }

    /// <summary>
    /// Wires the close, item and energy buttons once, when the component starts.
    /// </summary>
    private void Start()
    {
        ButtonEventListener.AddFunctionToButton(_closeButton, OnCloseButtonClicked);
        ButtonEventListener.AddFunctionToButton(itemButton.gameObject, OnActionClicked);
        ButtonEventListener.AddFunctionToButton(energyButton.gameObject, OnInstantBuyClicked);
    }

    private void Update()
    {
        // On Android the back key closes this window only when no shop, no-money or buy-slot
        // window is shown and no tutorial is showing. The close is queued through WindowManager
        // rather than run directly.
        if (Application.platform == RuntimePlatform.Android && Input.GetKeyUp(KeyCode.Escape))
        {
            if (!ShopWindow.IsInstantiatedAndShown() && !NoMoneyWindow.IsInstantiatedAndShown() &&
                !BuySlotWindow.IsInstantiatedAndShown() && !TutorialListener.HasShownTutorials)
            {
                WindowManager.addDelegateToBackAction(OnCloseButtonClicked);
            }
        }   
    }

    /// <summary>
    /// Stores the item and the need, switches between the energy bar and the rage icons, and picks
    /// the matching percent item as _FullItem. It then fills both buttons and finally sets their
    /// enabled state. Both items are dereferenced without checks, so each must exist in storage.
    /// </summary>
    private void InitItem(ItemData item, int required)
    {
        _curItem = item;
        _required = required;
        bool is_energy = _curItem.parameter == ItemData.ParameterType.ENERGY;
        _descrLabel.text = string.Empty;
        EnergyBar.SetActive(is_energy);
        _rage.SetActive(!is_energy);

        if (is_energy)
        {
            _topTitle.text = Localization.instance.Get("#energy_window_title_add");
            // The bar's maximum grows to fit the need. Energy 8, required 5 and MaxEnergy 10 give
            // a max of 13, the text 8/13 and a slider of about 0.62; with required 1 the max stays
            // 10.
            float max_energy = Mathf.Max(UserDataStorage.Energy + required, UserDataStorage.MaxEnergy);
            Energy_TF.text = "" + UserDataStorage.Energy + "/" + max_energy;
            EnergySlider.sliderValue = UserDataStorage.Energy / max_energy;
            _FullItem = UserDataStorage.GetItemsOfType(ItemData.ItemType.FILL, ItemData.ParameterType.ENERGY).Find(x => x.is_procent);
            energyButtonEnergy.text = Localization.instance.Get("#energy_window_full");
            itemButtonEnergy.text = "[00ff00]+" + _curItem.Value + "[energy]";
            _descrLabel.text = Localization.instance.Get("#energy_window_descr");
        }
        else
        {
            _descrLabel.text = Localization.instance.Get("#rage_window_descr");
            _topTitle.text = Localization.instance.Get("#rage_window_title_add");
            itemButtonEnergy.text = "+" + _curItem.Value + "[rage]";
            _FullItem = UserDataStorage.GetItemsOfType(ItemData.ItemType.FILL, ItemData.ParameterType.RAGE).Find(x => x.is_procent);
            // Shows the rage the full item would add: MaxRage 5 and Rage 2 give +3.
            energyButtonEnergy.text = "+" + (UserDataStorage.MaxRage - UserDataStorage.Rage) + "[rage]";
            // Lights the first Rage icons white and greys the rest up to MaxRage. With MaxRage 5,
            // Rage 2 and five icons, icons 0 and 1 are white and icons 2 to 4 are grey. Icons past
            // MaxRage keep their previous colour.
            for (int i = 0; i < UserDataStorage.MaxRage && i < _rageIcons.Count; i++)
            {
                _rageIcons[i].color = i < UserDataStorage.Rage ? Color.white : new Color(.32f, .32f, 0.32f);
            }
        }
        // A stocked item shows the use label; otherwise the button shows its gem price.
        if (_FullItem.count > 0)
        {
            energyButtonLabel.text = Localization.instance.Get("#use");
        }
        else
        {
            energyButtonLabel.text = _FullItem.price + "[gem]";
        }
        // Negative counts are shown as x0.
        energyButtonCount.text = "x" + Mathf.Max(0, _FullItem.count);
        energyButtonIcon.spriteName = _FullItem.image;
        energyButtonIcon.MakePixelPerfect();
        itemButtonCount.text = "x" + Mathf.Max(0, _curItem.count);
        itemButtonIcon.spriteName = _curItem.image;
        itemButtonIcon.MakePixelPerfect();
        if (_curItem.count > 0)
        {
            itemButtonLabel.text = Localization.instance.Get("#use");
        }
        else
        {
            itemButtonLabel.text = _curItem.price + "[gem]";
        }
        // Button states are applied last, after both items are set.
        InitCanFillState();
    }

    /// <summary>
    /// Refreshes the daily rage limit note and the two buttons. It runs after InitItem and after
    /// every click past the guards, so the buttons follow the current stock and stats.
    /// </summary>
    private void InitCanFillState()
    {
        bool max_rage_restrict = UserDataStorage.RestrictMaxRagePerDay();
        bool is_rage = (_curItem.Type == ItemData.ItemType.FILL && _curItem.parameter == ItemData.ParameterType.RAGE);
        // The limit note appears only for a rage FILL item while the daily restriction applies.
        // %val% is replaced with the daily cap and %cur% with the amount already used today.
        bool show_max_rage = max_rage_restrict && is_rage;
        MaxRageUse_TF.gameObject.SetActive(show_max_rage);
        if (show_max_rage)
        {
            string full_addon = Localization.instance.Get("#max_rage_use_per_day_descr");
            full_addon = full_addon.Replace("%val%", Constants.MAX_RAGE_USE_PER_DAY.ToString());
            full_addon = full_addon.Replace("%cur%", "" + UserDataStorage.dataobj.rageUsedForDay + "");
            MaxRageUse_TF.text = full_addon;
        }

        // Each button is yellow and clickable only when its own item's CanFill is true; otherwise
        // it is gray and disabled.
        bool use_can_fil = _curItem.CanFill();
        UIButtonType use_button_type = use_can_fil ? UIButtonType.BtnYellow : UIButtonType.BtnGray;
        bool instant_can_fil = _FullItem.CanFill();
        UIButtonType instant_button_type = instant_can_fil ? UIButtonType.BtnYellow : UIButtonType.BtnGray;
        MyUtil.SetUIButtonSprite(use_button_type, itemButton, itemButtonLabel);
        MyUtil.SetUIButtonSprite(instant_button_type, energyButton, energyButtonLabel);
        itemButton.isEnabled = use_can_fil;
        energyButton.isEnabled = instant_can_fil;
    }

    /// <summary>
    /// Handles the item button. The CanFill guard matters because the click can still arrive even
    /// though InitCanFillState disables the button.
    /// </summary>
    private void OnActionClicked()
    {
        bool can_fill = _curItem.CanFill();
        if (!can_fill)
        {
            Debug.LogWarning("CanFill = false");
            return;
        }
        // When the item is used from stock, rage always completes, while energy completes only if
        // this item's Value covers _required.
        if (_curItem.count > 0)
        {
            _curItem.UseItem();
            if (_curItem.Value >= _required 
                || _curItem.parameter != ItemData.ParameterType.ENERGY)
            {
                CheckOnItemFilled();
            }
            else
            {
                // This item alone did not cover the need, so the window is opened again for the
                // remainder. Example: required 10, Value 4 reopens with required 6, and the
                // original callback is passed on.
                ShowEnergyWindow((int)(_required - _curItem.Value), OnItemFilled);
            }
        }
        else
        {
            // With no stock, one item is bought for gems, looked up again by item_id, and that
            // entry is used under the same completion rule.
            if (UserDataStorage.Gems >= _curItem.price)
            {
                UserDataStorage.BuyItemCount(_curItem, 1);
                _curItem = UserDataStorage.GetItemsOfType(_curItem.Type, _curItem.parameter).Find(x => x.item_id == _curItem.item_id);
                _curItem.UseItem();
                if (_curItem.Value >= _required
                    || _curItem.parameter != ItemData.ParameterType.ENERGY)
                {
                    CheckOnItemFilled();
                }
                else
                {
                    ShowEnergyWindow((int)(_required - _curItem.Value), OnItemFilled);
                }
            }
            else
            {
                // The shortfall is passed on: a price of 30 with 12 gems asks for 18. The int cast
                // truncates any fraction.
                NoMoneyWindow.ShowNoMoneyWindow(ResourceType.GEMS, (int)(_curItem.price - UserDataStorage.Gems));
            }
        }
        // This runs on every path past the guard, including after the window was hidden or
        // reopened.
        InitCanFillState();
    }

    /// <summary>
    /// Uses or buys the percent item. It is gated first by the fixed item's CanFill and then by the
    /// stat not already being at its maximum. Unlike the item button, it completes without
    /// comparing against _required.
    /// </summary>
    private void OnInstantBuyClicked()
    {
        bool can_fill = _curItem.CanFill();
        if (!can_fill)
        {
            Debug.LogWarning("CanFill = false");
            return;
        }
        bool can_fill_instant = true;
        // For any other parameter the stat check is skipped and the fill goes ahead.
        if (_FullItem.parameter == ItemData.ParameterType.ENERGY)
        {
            can_fill_instant = UserDataStorage.Energy != UserDataStorage.MaxEnergy;
        }
        else if (_FullItem.parameter == ItemData.ParameterType.RAGE)
        {
            can_fill_instant = UserDataStorage.Rage != UserDataStorage.MaxRage;
        }
        if (!can_fill_instant)
        {
            return;
        }

        if (_FullItem.count > 0)
        {
            _FullItem.UseItem();
            CheckOnItemFilled();
        }
        else
        {
            if (UserDataStorage.Gems >= _FullItem.price)
            {
                UserDataStorage.BuyItemCount(_FullItem, 1);
                // The bought item is looked up again by item_id and that entry is used.
                _FullItem = UserDataStorage.GetItemsOfType(_FullItem.Type, _FullItem.parameter).Find(x => x.item_id == _FullItem.item_id);
                _FullItem.UseItem();
                CheckOnItemFilled();
            }
            else
            {
                NoMoneyWindow.ShowNoMoneyWindow(ResourceType.GEMS, (int)(_FullItem.price - UserDataStorage.Gems));
            }
        }
        InitCanFillState();
    }

    /// <summary>
    /// The callback runs before the hide. While a window-change fade is active the hide is skipped,
    /// so the window stays open.
    /// </summary>
    private void CheckOnItemFilled()
    {
        if (OnItemFilled != null)
        {
            OnItemFilled();
            OnItemFilled = null;    // To not call it twice
        }
        if (!WindowManager.instance.WindowChangeFadeActive)
        {
            WindowManager.HideWindow(WindowScriptCore<EnergyWindow>.NAME);
        }
    }

    private void OnCloseButtonClicked()
    {
        WindowManager.HideWindow(WindowScriptCore<EnergyWindow>.NAME);
    }

    /// <summary>
    /// Picks the first non-percent rage FILL item. InitItem runs before the callback is stored and
    /// does not read it.
    /// </summary>
    public static void ShowRageWindow(int required, VoidDelegate on_item_filled = null)
    {
        var rage_item = UserDataStorage.GetItemsOfType(ItemData.ItemType.FILL, ItemData.ParameterType.RAGE).Find(x => !x.is_procent);
        instance.InitItem(rage_item, required);
        instance.OnItemFilled = on_item_filled;
        WindowManager.ShowWindow(WindowScriptCore<EnergyWindow>.NAME);
    }

    /// <summary>
    /// OnActionClicked also calls this to reopen for the remaining energy, passing the existing
    /// callback back in.
    /// </summary>
    public static void ShowEnergyWindow(int required, VoidDelegate on_item_filled = null)
    {
        var energy_item = UserDataStorage.GetItemsOfType(ItemData.ItemType.FILL, ItemData.ParameterType.ENERGY).Find(x => !x.is_procent);
        instance.InitItem(energy_item, required);
        instance.OnItemFilled = on_item_filled;
        WindowManager.ShowWindow(WindowScriptCore<EnergyWindow>.NAME);
	}

	/// <summary>
	/// Refreshes the gem label, puts the battlefield, new-enemy and shop windows into their depthed
	/// state when they are shown, and stops monster movement before the base show.
	/// </summary>
	public override void Show()
	{
		Gems_TF.text = TopPanel.getGemsCount();
		
		if(BattlefieldWindow.IsInstantiatedAndShown())
		{
			BattlefieldWindow.instance.SetDepthed(true);
		}
		if(NewEnemyWindow.IsInstantiatedAndShown())
		{
			NewEnemyWindow.instance.SetDepthed(true);
		}
		if(ShopWindow.IsInstantiatedAndShown())
		{
			ShopWindow.instance.SetDepthed(true);
		}
        MoveMonstersController.SetMoveEnabled(false);
        base.Show();
	}

    /// <summary>
    /// Sets the gem label directly; Show otherwise sets it only once, on opening.
    /// </summary>
    public void updateGemsState(string value)
    {
        Gems_TF.text = value;
    }

    /// <summary>
    /// Mirrors Show by undoing the depthed state of the same three windows and re-enabling monster
    /// movement at the end.
    /// </summary>
    public override void Hide()
    {
        if (BattlefieldWindow.IsInstantiatedAndShown())
        {
            BattlefieldWindow.instance.SetDepthed(false);
        }
        if (NewEnemyWindow.IsInstantiatedAndShown())
        {
            NewEnemyWindow.instance.SetDepthed(false);
        }
        if (ShopWindow.IsInstantiatedAndShown())
        {
            ShopWindow.instance.SetDepthed(false);
        }

        // Refreshes the match log's rage-add button so it reflects any rage filled here.
        if (MatchLogWindow.IsInstantiatedAndShown())
        {
            MatchLogWindow.instance.updateRageAddButtonState();
        }

        base.Hide();

        // This runs after base.Hide, so the level window's play button is refreshed once this
        // window is hidden.
        if(ChooseLevelWindow.IsInstantiatedAndShown())
            ChooseLevelWindow.instance.playButtonState();
        // onHide is cleared after its single call. OnItemFilled is then dropped so that a callback
        // from this opening cannot fire on a later one.
        if (onHide != null)
        {
            onHide();
            onHide = null;
        }
        OnItemFilled = null;
        MoveMonstersController.SetMoveEnabled(true);
    }
}
