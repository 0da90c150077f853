/*
 * A summon tab in the shop. Init assigns its summon type and click handler, and a click opens the
 * shop's summon state for that type. Tab 2 stays locked, with a flying hint, until the second
 * summon is unlocked. SetEnabled greys the label and icon using colours captured on first use. The
 * offer label shows when any current special offer belongs to this tab's type.
 */
using UnityEngine;

public class SummonTabButton : TabButton
{
    public int summon_window_type;

    public Color summonIconNormalColor = Color.white;
    private static Color summonDisabledColor = new Color(0.6f,0.6f,0.6f, 1f);
    /// <summary>
    /// Ensures the icon colour is captured once, before anything greys it. Start and SetEnabled
    /// both check this flag.
    /// </summary>
    private bool summonIconNormalColorInited = false;
    private Color summonLabelNormalColor;
    
    private UILabel _SummonButtonLabel;
    private UILabel SummonButtonLabel
    {
        get
        {
            if (_SummonButtonLabel == null)
            {
                // The label colour seen on first access is kept as the normal colour to restore
                // later.
                _SummonButtonLabel = transform.Find("Label").GetComponent<UILabel>();
                summonLabelNormalColor = _SummonButtonLabel.color;
            }

            return _SummonButtonLabel;
        }
    }

    private UILabel _summonButtonOfferLabel;
    UILabel summonButtonOfferLabel
    {
        get
        {
            if (_summonButtonOfferLabel == null)
            {
                _summonButtonOfferLabel = transform.Find("OfferLabel").GetComponent<UILabel>();
            }

            return _summonButtonOfferLabel;
        }
    }

    void Start()
    {
        if (!summonIconNormalColorInited)
        {
            summonIconNormalColor = button_icon.color;
        }
        summonIconNormalColorInited = true;
    }

    public void Init(int _summon_window_type)
    {
        summon_window_type = _summon_window_type;
        ButtonEventListener.AddFunctionToButton(gameObject, OnButtonClick);
    }

    void OnButtonClick()
    {
        // Type 2 requires SecondSummonUnlock. Until then, a flying text shows the unlock level
        // instead of opening the shop.
        if (summon_window_type == 2 && !UserDataStorage.SecondSummonUnlock)
        {
            var hintStr = Localization.instance.Get("#second_summon_locked").Replace("%val%", Constants.second_summon_unlock_button_level + "");
            TextField.MakeFlyingText(transform, MapWindow.flyTextShift - new Vector3(0, 0, 10), hintStr, Color.white, MapWindow.flyTextSize, "Badaboom", 0);
        }
        else
        WindowScriptCore<ShopWindow>.instance.ShowState(ShopWindow.State.SUMMON, summon_window_type);
    }

    public override void SetEnabled(bool _enabled, bool isLockByRank = false)
    {
        if (!summonIconNormalColorInited)
        {
            summonIconNormalColor = button_icon.color;
            summonIconNormalColorInited = true;
        }
        base.SetEnabled(_enabled, isLockByRank);
        // The base class gets the raw flag, but the label and icon also stay grey for a locked tab
        // 2. The offer label follows only the raw flag.
        var _enabledS = _enabled && (summon_window_type != 2 || UserDataStorage.SecondSummonUnlock);

        SummonButtonLabel.color = _enabledS ? summonLabelNormalColor : summonDisabledColor;
        button_icon.color = _enabledS? summonIconNormalColor : summonDisabledColor;
        summonButtonOfferLabel.enabled = _enabled;

        ReconfigureOffersLabel();
    }

    public void ReconfigureOffersLabel()
    {
        // Active when at least one actual summon item is a special offer of this tab's type.
        summonButtonOfferLabel.gameObject.SetActive(SummonDataHelper.GetActualSummonItems().Find(x => x.isSpecialOffer && x.summon_window_type == summon_window_type) != null);
    }
}
