/*
 * Builds and drives one summon offer card in the summon list. CreateItem instantiates the shared
 * card prefab under a parent. Init then fills the card from a SummonData: name, descriptions, a
 * sprite or an instantiated prefab, frame colours and price labels. It also sets up a red medal
 * for special or one-time offers, an essence-discount panel, a percent-off badge, a help button
 * and an info or countdown label. Child widgets are found by path on first access and cached in
 * backing fields, and FixedUpdate keeps the info text current after Init.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class SummonItem : MonoBehaviourExt
{
    #region Constants
    /// <summary>
    /// Offset on y applied to the title when there is no info text and no timer.
    /// </summary>
    const float NoInfoShift = -12f; 
    #endregion

    #region Static fields
    /// <summary>
    /// Shared by all cards; ItemPref loads it from Resources once.
    /// </summary>
    private static GameObject _ItemPref;
    #endregion

    #region Fields
    private UISprite _MonstersImage;
    private UISprite _Frame;
    private UISprite _Frame_BG;
    /// <summary>
    /// Captured the first time Title is read. Init reads Title before it applies NoInfoShift, so
    /// this is set by then.
    /// </summary>
    private Vector3 _titleNormalPosition;
    private UILabel _title;
    private UILabel descr;
    private UILabel _gradeDescr;
    private UILabel _info;
    /// <summary>
    /// Captured the first time Price is read. SetButtonEnabled(true) restores it to all three price
    /// labels.
    /// </summary>
    private Color _normalPriceColor;
    private UILabel _price;

    private GameObject _essenceContainer;
    private UILabel _essenceCount;
    private UISprite _essenceImage;

    private DraggableDescriptionShower _essenceImageTip;

    private GameObject __redMedal;
    private UILabel __redMedalBigText;
    private UILabel __redMedalSmallText;

    private GameObject __special;
    private UILabel __specialText;

    private UILabel _PrevPrice_TF;
    private GameObject _PrevPriceContainer;
    private UILabel _NewPrice_TF;
    private GameObject _NewPriceContainer;

    /// <summary>
    /// The button's original sprite names, captured when SummonButton is first read, so
    /// SetButtonEnabled can switch back from the disabled sprite.
    /// </summary>
    private string normal_sprite;
    private string pressed_sprite;
    private string disabled_sprite;

    private UIImageButton _SummonButton;
    private HelpButton _HelpButton;

    public SummonData Data;
    Vector3 mouseDownPos;
    /// <summary>
    /// Set by Init when an active action covers this lot. FixedUpdate then shows the countdown
    /// instead of the info string.
    /// </summary>
    private bool updateLabelRequired;
    /// <summary>
    /// End date of that action; UpdateLabel counts down to it.
    /// </summary>
    private System.DateTime countToDate;
    #endregion

    #region Properties
    private static GameObject ItemPref
    {
        // Each property below follows the same pattern: it returns the cached component, or on
        // first access finds it by child path and stores it.
        get { return _ItemPref ?? (_ItemPref = (GameObject)Resources.Load("Prefabs/SummonItem")); }
    }

    private UISprite MonstersImage
    {
        get { return _MonstersImage ?? (_MonstersImage = transform.Find("MonsterFrame/Image").GetComponent<UISprite>()); }
    }

    private UISprite Frame
    {
        get { return _Frame ?? (_Frame = transform.Find("MonsterFrame/frame").GetComponent<UISprite>()); }
    }

    private UISprite Frame_BG
    {
        get { return _Frame_BG ?? (_Frame_BG = transform.Find("MonsterFrame/frame_bg").GetComponent<UISprite>()); }
    }

    private UILabel Title
    {
        // Getting the title for the first time also records its starting local position as a side
        // effect.
        get
        {
            if (_title != null)
                return _title;
            else
            {
                _title = transform.Find("Title_TF").GetComponent<UILabel>();
                _titleNormalPosition = _title.transform.localPosition;
                return _title;
            }
        }
    }

    private UILabel Descr
    {
        get { return descr ?? (descr = transform.Find("Descr_TF").GetComponent<UILabel>()); }
    }

    private UILabel GradeDescr
    {
        get { return _gradeDescr ?? (_gradeDescr = transform.Find("GradeDescr_TF").GetComponent<UILabel>()); }
    }

    private UILabel Info
    {
        get { return _info ?? (_info = transform.Find("Info_TF").GetComponent<UILabel>()); }
    }

    private UILabel Price
    {
        get 
        {
            if (_price != null)
                return _price;
            else
            {
                _price = transform.Find("Price_TF").GetComponent<UILabel>();
                _normalPriceColor = _price.color;
                return _price;
            }
        }
    }

    private GameObject EssenceContainer
    {
        get { return _essenceContainer ?? (_essenceContainer = transform.Find("EssenceContainer").gameObject); }
    }

    private UILabel EssenceCount
    {
        get { return _essenceCount ?? (_essenceCount = transform.Find("EssenceContainer/Count_TF").GetComponent<UILabel>()); }
    }

    private UISprite EssenceImage
    {
        get { return _essenceImage ?? (_essenceImage = transform.Find("EssenceContainer/EssenceImg").GetComponent<UISprite>()); }
    }

    private DraggableDescriptionShower essenceImageTip
    {
        get { return _essenceImageTip ?? (_essenceImageTip = transform.Find("EssenceContainer/EssenceImg").GetComponent<DraggableDescriptionShower>()); }
    }

    private GameObject _redMedal
    {
        get { return __redMedal ?? (__redMedal = transform.Find("MedalRed").gameObject); }
    }

    private UILabel _redMedalBigText
    {
        // Found under the medal object, not directly under this card.
        get { return __redMedalBigText ?? (__redMedalBigText = _redMedal.transform.Find("BigText").GetComponent<UILabel>()); }
    }

    private UILabel _redMedalSmallText
    {
        get { return __redMedalSmallText ?? (__redMedalSmallText = _redMedal.transform.Find("SmallText").GetComponent<UILabel>()); }
    }

    private GameObject _special
    {
        get { return __special ?? (__special = transform.Find("Special").gameObject); }
    }

    private UILabel _specialText
    {
        get { return __specialText ?? (__specialText = _special.transform.Find("Special_TF").GetComponent<UILabel>()); }
    }

    private UILabel PrevPrice_TF
    {
        get { return _PrevPrice_TF ?? (_PrevPrice_TF = transform.Find("PrevPriceContainer/PrevPriceTF").GetComponent<UILabel>()); }
    }

    private GameObject PrevPriceContainer
    {
        get { return _PrevPriceContainer ?? (_PrevPriceContainer = transform.Find("PrevPriceContainer").gameObject); }
    }

    private UILabel NewPrice_TF
    {
        get { return _NewPrice_TF ?? (_NewPrice_TF = transform.Find("NewPriceContainer/NewPriceTF").GetComponent<UILabel>()); }
    }

    private GameObject NewPriceContainer
    {
        get { return _NewPriceContainer ?? (_NewPriceContainer = transform.Find("NewPriceContainer").gameObject); }
    }

    private UIImageButton SummonButton
    {
        // The first access also records the normal, pressed and disabled sprite names. In
        // SetButtonEnabled, the property is read before those fields are used.
        get
        {
            if (_SummonButton != null)
                return _SummonButton;
            else
            {
                _SummonButton = transform.Find("SummonButton").GetComponent<UIImageButton>();
                normal_sprite = _SummonButton.normalSprite;
                pressed_sprite = _SummonButton.pressedSprite;
                disabled_sprite = _SummonButton.disabledSprite;
                return _SummonButton;
            }
        }
    }

    private HelpButton HelpButton
    {
        get { return _HelpButton ?? (_HelpButton = transform.Find("HelpButton").GetComponent<HelpButton>()); }
    }
    #endregion

    #region Methods
    public static SummonItem CreateItem(Transform item_parent, Vector3 coords, int index)
    {
        // The card sits at z -1 under the parent and copies the prefab's scale. Its name carries
        // the index, so index 3 gives "SummonItem_3".
        GameObject new_item = Instantiate(ItemPref) as GameObject;
        new_item.transform.parent = item_parent;
        new_item.transform.localPosition = new Vector3(coords.x, coords.y, -1);
        new_item.transform.localScale = ItemPref.transform.localScale;
        new_item.name = "SummonItem_" + index;

        SummonItem new_summon_item = new_item.GetComponent<SummonItem>();

        return new_summon_item;
    }

    void Start()
    {
        // The buy handler is attached on Start. Clicks pass Data to SummonWindow.TrySummon.
        ButtonEventListener.AddFunctionToButton(SummonButton.gameObject, OnBuyClick);
    }

    void FixedUpdate()
    {
        // Expects Init to have set Data. A countdown takes priority; otherwise the info string is
        // refreshed only while Data.time is positive.
        if (updateLabelRequired)
            UpdateLabel();
        else if (Data.time > 0)
            Info.text = Data.GetInfoString();
    }

    /// <summary>
    /// Cache of summon element prefabs keyed by prefab name, shared by all cards.
    /// </summary>
    private static Dictionary<string, GameObject> _preloadedPrefabs = new Dictionary<string, GameObject>();

    public static GameObject GetSummonPrefab(SummonData sumon_data)
    {
        // Each prefab name is loaded from Prefabs/SummonElements only once, but every call returns
        // a new instance.
        if (!_preloadedPrefabs.ContainsKey(sumon_data.prefab))
        {
            _preloadedPrefabs.Add(sumon_data.prefab,Resources.Load<GameObject>("Prefabs/SummonElements/" + sumon_data.prefab));
        }

        return Instantiate(_preloadedPrefabs[sumon_data.prefab]) as GameObject;

    }

    public void Init(SummonData sumon_data)
    {
        Data = sumon_data;
        Title.text = Data.GetName();
        Descr.text = Data.GetFullDescription();
        GradeDescr.text = Data.GetGradeDescription();
        MonstersImage.spriteName = Data.sprite;
        // The plain sprite shows only when there is no prefab. With a prefab, a fresh instance is
        // placed beside the image at zero offset and unit scale.
        MonstersImage.enabled = (Data.prefab == string.Empty);

        if (Data.prefab != string.Empty)
        {
            GameObject summonPrefab = GetSummonPrefab(Data);

            summonPrefab.transform.parent = MonstersImage.transform.parent;
            summonPrefab.transform.localPosition = new Vector3(0f, 0f, 0f);
            summonPrefab.transform.localScale = new Vector3(1f, 1f,1f);
            
        }

        Frame.spriteName = Data.frame;
        Frame.color = Data.frame_color;
        Frame_BG.color = Data.color;

        PrevPriceContainer.SetActive(Data.hasPrevPrice);
        PrevPrice_TF.text = Data.GetPrevPriceString();

        var prevPrice = 0f;
        var curPrice = 0f;
        var percent = -1f;

        // The percent badge needs a previous price, gem currency, and both price strings parsing
        // as numbers once the [gem] tag and spaces are removed. Otherwise percent stays -1 and the
        // badge is hidden.
        if (Data.hasPrevPrice && Data.resource_type == ResourceType.GEMS &&
            float.TryParse(Data.GetPrevPriceString().Replace("[gem]", string.Empty).Replace(" ", string.Empty), out prevPrice) &&
            float.TryParse(Data.GetPriceString().Replace("[gem]", string.Empty).Replace(" ", string.Empty), out curPrice))
        {
            // For example, a previous price of 200 and a current price of 150 give (200 - 150) *
            // 100 / 200 = 25, shown as "-25%". The result is rounded to a whole number.
            percent = (int)Mathf.Round((prevPrice - curPrice) * 100f / prevPrice);
        }

        // A special offer takes priority. The one-time medal is set only when the lot is not a
        // special offer, and its call decides whether the medal shows.
        SetRedMedalEnabled(Data.isSpecialOffer, Localization.instance.Get("#special_offer_special"), Localization.instance.Get("#special_offer_offer"));
        if(!Data.isSpecialOffer)
        SetRedMedalEnabled(Data.first_time, Localization.instance.Get("#one_time_one"), Localization.instance.Get("#one_time_time"));

        // The medal state is read after both calls, so either kind of medal suppresses the essence
        // panel.
        var hadMedal = _redMedal.activeSelf;
        // The essence panel needs an essence sale on the lot and at least one of the sale resource
        // owned. For example, owning 4 shows "x4".
        var haveEssenceSale = Data.hasEssenceSale && UserDataStorage.GetResourceCount(Data.essenceSaleResource) > 0;

        EssenceContainer.SetActive(haveEssenceSale && !hadMedal);

        if (haveEssenceSale && !hadMedal)
        {
            EssenceImage.spriteName = UserDataStorage.GetSpriteByResourceType(Data.essenceSaleResource);
            essenceImageTip.tipString = Localization.instance.Get("#summon_tip_" + Data.essenceSaleResource.ToString().ToLower());
            EssenceCount.text = "x" + UserDataStorage.GetResourceCount( Data.essenceSaleResource);
        }

        SetSpecialEnabled((percent != -1), "-" + percent + "%");

        // A non-essence currency shows the price string as is. Essence lots show the smaller of
        // the owned count and the price, followed by the resource's font sprite; owning 3 against
        // a price of 5 shows 3.
        if (Data.resource_type != ResourceType.ESSENCE && Data.resource_type != ResourceType.ESSENCE_RED && Data.resource_type != ResourceType.ESSENCE_GREEN && Data.resource_type != ResourceType.ESSENCE_GOLD && Data.resource_type != ResourceType.ESSENCE_BLUE)
        {
            Price.text = Data.GetPriceString();
        }
        else
        {
            var essenceCount = Mathf.Min(UserDataStorage.GetResourceCount(Data.resource_type), (int)Data.GetPrice());
            Price.text = essenceCount + UserDataStorage.GetFontSpriteByResourceType(Data.resource_type);
        }

        // With a previous price, the plain Price label is hidden and the new-price container shows
        // a copy of its text.
        NewPriceContainer.SetActive(Data.hasPrevPrice);
        Price.enabled = !Data.hasPrevPrice;
        NewPrice_TF.text = Price.text;

        // The help button is visible only with a non-empty type and a non-zero id, but type and id
        // are assigned either way.
        HelpButton.gameObject.SetActive(Data.helpType != string.Empty && Data.helpId != 0);
        HelpButton.type = Data.helpType;
        HelpButton.id = Data.helpId;

        string newInfo = Data.GetInfoString();
        Info.text = newInfo;

        // Finds the first active action of metatype None that moves to the summon window and
        // affects this lot id, or null if there is none.
        var actionData = ActionDataHelper.GetAllActionDataOfMetatype(ActionData.ActionMetatype.None).Find(x => x.IsActive && x.MoveToWindow == ChangeWindowHandler.MoveToWindow.Summon && x.IsIdAffected(Data.lot_id));
        
        if (actionData != null)
        {
            updateLabelRequired = true;
            countToDate = actionData.EndDate;
            // Called at once, so the countdown text is already in Info before the title-shift
            // check below. A running countdown therefore keeps the title in place.
            UpdateLabel();
        }

        if (Info.text == string.Empty && Data.time <= 0)
            Title.transform.localPosition = _titleNormalPosition + new Vector3(0, NoInfoShift, 0);

        // Only non-gem lots get the affordability check; gem lots keep the button's current look.
        // The second GetPrice argument is 1 for the five essence types and -1 for everything else.
        if (Data.resource_type != ResourceType.GEMS)
        {
            bool canBuy = UserDataStorage.GetResourceCount(Data.resource_type) >= Data.GetPrice(1, Data.resource_type == ResourceType.ESSENCE || Data.resource_type == ResourceType.ESSENCE_RED || Data.resource_type == ResourceType.ESSENCE_GREEN || Data.resource_type == ResourceType.ESSENCE_BLUE || Data.resource_type == ResourceType.ESSENCE_GOLD ? 1 : -1, true);
            SetButtonEnabled(canBuy);
        }

        // While the essence panel shows, the card uses the old/new price layout regardless of
        // hasPrevPrice. Without a real previous price, GetPrice(1, -1, false) with the font sprite
        // fills the old-price slot.
        if (EssenceContainer.activeSelf)
        {
            Price.enabled = false;
            NewPriceContainer.SetActive(true);
            PrevPriceContainer.SetActive(true);
            if(!Data.hasPrevPrice)
            PrevPrice_TF.text = Data.GetPrice(1,-1,false) + UserDataStorage.GetFontSpriteByResourceType(Data.resource_type);
        }
    }

    void UpdateLabel()
    {
        // Remaining time up to the action's end, measured against server time.
        TimeSpan diff = countToDate - UserDataStorage.serverNowTime;
        // The day count shown is diff.Days + 1, so 2 days and 5 hours left shows 3. Hours, minutes
        // and seconds are padded to two digits, so 7 becomes "07".
        string days = (diff.Days + 1).ToString();
        string hours = diff.Hours >= 10 ? diff.Hours.ToString() : "0" + diff.Hours;
        string minutes = diff.Minutes >= 10 ? diff.Minutes.ToString() : "0" + diff.Minutes;
        string seconds = diff.Seconds >= 10 ? diff.Seconds.ToString() : "0" + diff.Seconds;
        string localizationKey = "#summon_action_time_count";

        // The days key is used only when at least one full day remains. All four placeholders are
        // replaced whichever key is chosen.
        if (diff.Days > 0)
        {
            localizationKey = "#summon_action_time_count_days";
        }

        Info.text = Localization.instance.Get(localizationKey)
            .Replace("%hrs%", hours)
            .Replace("%mns%", minutes)
            .Replace("%scs%", seconds)
            .Replace("%days%", days);

    }

    void SetSpecialEnabled(bool enable, string str)
    {
        // The text is written even when the badge is being hidden.
        _specialText.text = str;
        _special.SetActive(enable);
    }

    void SetRedMedalEnabled(bool enable, string bigStr, string smallStr)
    {
        // The medal texts are overwritten even when the medal is disabled, so the last call
        // decides what they hold.
        _redMedal.SetActive(enable);
        _redMedalBigText.text = bigStr;
        _redMedalSmallText.text = smallStr;
    }

    void SetButtonEnabled(bool _enabled)
    {
        // Disabling puts the disabled sprite on all button states and greys the three price
        // labels. Enabling restores the sprites and price colour captured on first access, and
        // UpdateImage then applies the change.
        if (_enabled)
        {
            SummonButton.normalSprite = normal_sprite;
            SummonButton.hoverSprite = normal_sprite;
            SummonButton.pressedSprite = pressed_sprite;
            Price.color = NewPrice_TF.color = PrevPrice_TF.color = _normalPriceColor;
        }
        else
        {
            SummonButton.normalSprite = disabled_sprite;
            SummonButton.hoverSprite = disabled_sprite;
            SummonButton.pressedSprite = disabled_sprite;
            Price.color = NewPrice_TF.color = PrevPrice_TF.color = MyUtil.LIGHT_GREY;
        }

        SummonButton.UpdateImage();
    }

    void OnBuyClick()
    {
        // The card does no purchase work itself; it passes Data to SummonWindow.TrySummon.
        SummonWindow.instance.TrySummon(Data);
    }
    #endregion
}
