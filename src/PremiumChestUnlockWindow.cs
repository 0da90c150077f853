/*
 * Shows a premium chest's reward items and lets the player spend gems to open it, or destroy or
 * postpone it, then picks at most one reward by weighted random chance and reveals each item in
 * turn. askForOpening must run first: it stores the chest, its reward list, the optional result
 * receiver and the static close flag, which Show then reads to build item views and normalized
 * chances. onOpenClicked rolls against normChances, which share their order with _itemsImages, and
 * starts timed coroutines that reveal each item and then enable the OK button. Hide restores
 * monster actions and hidden windows and destroys the item views.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PremiumChestUnlockWindow : WindowScriptCore<PremiumChestUnlockWindow>
{
    /// <summary>
    /// Each UI property below finds its child by path on first access and caches the result, so the
    /// prefab must keep these exact paths or the first access throws.
    /// </summary>
    private GameObject __destroyButton;
    GameObject _destroyButton
    {
        get
        {
            if (__destroyButton == null)
            {
                __destroyButton = transform.Find("ButtonsPanel/DestroyButton").gameObject;
            }
            return __destroyButton;
        }
    }

    private UILabel _DestroyButtonLabel;
    UILabel DestroyButtonLabel
    {
        get
        {
            if (_DestroyButtonLabel == null)
            {
                _DestroyButtonLabel = transform.Find("ButtonsPanel/DestroyButton/Label").GetComponent<UILabel>();
            }
            return _DestroyButtonLabel;
        }
    }
    
    private GameObject __openButton;
    GameObject _openButton
    {
        get
        {
            if (__openButton == null)
            {
                __openButton = transform.Find("ButtonsPanel/OpenButton").gameObject;
            }
            return __openButton;
        }
    }

    GameObject __okButton;
    GameObject _okButton
    {
        get
        {
            if (__okButton == null)
            {
                __okButton = transform.Find("OkButton").gameObject;
            }
            return __okButton;
        }
    }

    GameObject _TryLuckLabel;
    GameObject TryLuckLabel
    {
        get
        {
            if (_TryLuckLabel == null)
            {
                _TryLuckLabel = transform.Find("TryLuckLabel").gameObject;
            }
            return _TryLuckLabel;
        }
    }

    UILabel __Tip_TF;
    UILabel _Tip_TF
    {
        get
        {
            if (__Tip_TF == null)
            {
                __Tip_TF = transform.Find("Tip_TF").GetComponent<UILabel>();
            }
            return __Tip_TF;
        }
    }

    
    UILabel _Info_TF;
    UILabel Info_TF
    {
        get
        {
            if (_Info_TF == null)
            {
                _Info_TF = transform.Find("Info_TF").GetComponent<UILabel>();
            }
            return _Info_TF;
        }
    }
    
    private GameObject __backButton;
    GameObject _backButton
    {
        get
        {
            if (__backButton == null)
            {
                __backButton = transform.Find("TopRight/BackButton").gameObject;
            }
            return __backButton;
        }
    }

    private GameObject __itemsContainer;
    GameObject _itemsContainer
    {
        get
        {
            if (__itemsContainer == null)
            {
                __itemsContainer = transform.Find("ContainerAnchor/ItemsContainer").gameObject;
            }
            return __itemsContainer;
        }
    }

    UILabel __price;
    UILabel _price
    {
        get
        {
            if (__price == null)
            {
                __price = transform.Find("ButtonsPanel/OpenButton/PriceContainer/ItemPrice_TF").GetComponent<UILabel>();
            }
            return __price;
        }
    }

    UISprite __priceSprite;
    UISprite _priceSprite
    {
        get
        {
            if (__priceSprite == null)
            {
                __priceSprite = transform.Find("ButtonsPanel/OpenButton/PriceContainer/Price_Sprite").GetComponent<UISprite>();
            }
            return __priceSprite;
        }
    }

    
    /// <summary>
    /// Filled by askForOpening; index i here matches index i in _itemsImages and normChances.
    /// </summary>
    List<PremiumChestData.PremiumRewardItem> _rewardItems;
    public List<LevelReward> collectedRewards;
    private PremiumChestData _curChest;
    private CollectedItem resultReciever;
    /// <summary>
    /// Static, so it is set before the window is shown and read by Hide and by the close animation,
    /// which resets it to false.
    /// </summary>
    private static bool NoActionOnClose = false;
    private List<PremiumChestItem> _itemsImages;

    /// <summary>
    /// Must run before Show, because Show reads _curChest and _rewardItems from the shared
    /// instance.
    /// </summary>
    public static void askForOpening(PremiumChestData chest, bool noAction = false, CollectedItem _resultReciever = null)
    {
        NoActionOnClose = noAction;
        instance._curChest = chest;
        instance._rewardItems = chest.premiumRewards;
        instance.resultReciever = _resultReciever;
        WindowManager.ShowWindow(NAME);
    }

    /// <summary>
    /// On Android, the back key registers onCloseClicked as the window manager's back action,
    /// unless the no-money window, the shop or a tutorial is showing.
    /// </summary>
    void Update()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                if (!NoMoneyWindow.IsInstantiatedAndShown() && !ShopWindow.IsInstantiatedAndShown() && !TutorialListener.HasShownTutorials)
                {
                    WindowManager.addDelegateToBackAction(onCloseClicked);
                }
            }
        }
    }

    void Start()
    {
        ButtonEventListener.AddFunctionToButton(_backButton, onCloseClicked);
    }

    public Transform frame;
    public Transform bg;

    /// <summary>
    /// Widths derive from the world width; for example, a width of 1000 gives a frame of 1016, a
    /// background of 980 and a tip line width of 940.
    /// </summary>
    public override void Resize()
    {
        base.Resize();
        frame.localScale = new Vector3(Initializer.instance.GetWorldWidth() + 16f, frame.localScale.y, frame.localScale.z);
        bg.localScale = new Vector3(frame.localScale.x - 36f, bg.localScale.y, bg.localScale.z);
        _Tip_TF.lineWidth = (int)(bg.localScale.x) - 40;
    }

    public override void Show()
    {
        // The back button appears only when the chest was opened from the backpack.
        _backButton.SetActive(BackPackWindow.IsInstantiatedAndShown());

        base.Show();

        TryLuckLabel.SetActive(true);
        _okButton.SetActive(false);
        _Tip_TF.enabled = false;

        _destroyButton.SetActive(true);
        _openButton.SetActive(true);
        // The free-level hint is shown only for chests that cost gems; %lev% is replaced by the
        // chest's free level.
        Info_TF.enabled = _curChest.price > 0;
        Info_TF.text = Localization.instance.Get("#rank_for_premium_free").Replace("%lev%", _curChest.freeLevel.ToString());
        _itemsImages = new List<PremiumChestItem>();

        TopPanel.instance.show();
        WindowManager.SetBackFadeEnabled(false);

        // The destroy button changes role by context (destroy in the backpack, "later" elsewhere),
        // so its old listener is removed before the new one is attached.
        ButtonEventListener.RemoveFunctionFromButton(_destroyButton);
        if (BackPackWindow.IsInstantiatedAndShown())
        {
            DestroyButtonLabel.text = Localization.instance.Get("#destroy_premium_chest_button");
            ButtonEventListener.AddFunctionToButton(_destroyButton, onDestroyClicked);
        }
        else
        {
            DestroyButtonLabel.text = Localization.instance.Get("#later");
            ButtonEventListener.AddFunctionToButton(_destroyButton, onCloseClicked);
        }

        ButtonEventListener.AddFunctionToButton(_openButton, onOpenClicked);

        // Starts at 10, so if every chance is 10 or more, only items with a chance of exactly 10
        // are flagged as rarest. Example: chances 5, 20 and 75 give a minimum of 5, a sum of 100
        // and normalized chances of 0.05, 0.2 and 0.75.
        float minimalChance = 10f;
        for (int i = 0; i < _rewardItems.Count; i++)
        {
            if (_rewardItems[i].chance < minimalChance)
                minimalChance = _rewardItems[i].chance;
        }
        float chancesFullSumm = 0f;
        for (int i = 0; i < _rewardItems.Count; i++)
        {
            chancesFullSumm += _rewardItems[i].chance;
        }
        normChances = new List<float>();
        for (int i = 0; i < _rewardItems.Count; i++)
        {
            // Items sit 200 units apart on x, and the last argument flags those whose chance
            // equals the minimum.
            _itemsImages.Add(PremiumChestItem.createItem(_itemsContainer.transform, new Vector3(i * 200f, -13.0f, -1f), _rewardItems[i], (minimalChance == _rewardItems[i].chance)));
            normChances.Add(_rewardItems[i].chance / chancesFullSumm);
        }
        // Shifts the container left by half the row length; three items at 0, 200 and 400 with the
        // container at -200 end up at -200, 0 and 200.
        _itemsContainer.transform.position = new Vector3((_rewardItems.Count - 1) * -100f, _itemsContainer.transform.position.y, _itemsContainer.transform.position.z);

        int price = _curChest.price;
        _price.text = price.ToString();
        // Both the price label and the gem icon are hidden for free chests.
        _price.enabled = _priceSprite.enabled = (price > 0);

        // While the window is open, only the info action on monsters is allowed; Hide restores the
        // saved permissions with LoadActionAllowing.
        MonsterActionBehaviour<InfoBehaviour>.instance.SetActionAllowed(true);
        MonsterActionBehaviour<MoveBehaviour>.instance.SetActionAllowed(false);
        MonsterActionBehaviour<DialogBehaviour>.instance.SetActionAllowed(false);

        WindowManager.TempHideAllWindowsExept(NAME);
    }

    public override void Hide()
    {
        MonsterActionBehaviour<InfoBehaviour>.instance.LoadActionAllowing();

        // With the flag set, closing returns to no other window, so the top panel is hidden and
        // the back fade is turned back on here.
        if (NoActionOnClose)
        {
            TopPanel.instance.hide();
            WindowManager.SetBackFadeEnabled(true);
        }
        ButtonEventListener.RemoveFunctionFromButton(_destroyButton);
        ButtonEventListener.RemoveFunctionFromButton(_openButton);
        ButtonEventListener.RemoveFunctionFromButton(_okButton);
        _itemsImages = new List<PremiumChestItem>();
        _curChest = null;
        // Removes every item view created by Show, walking children from last to first.
        for (int i = _itemsContainer.transform.childCount - 1; i > -1; i--)
        {
            Destroy(_itemsContainer.transform.GetChild(i).gameObject);
        }
        MonsterActionBehaviour<InfoBehaviour>.instance.LoadActionAllowing();
        MonsterActionBehaviour<MoveBehaviour>.instance.LoadActionAllowing();
        MonsterActionBehaviour<DialogBehaviour>.instance.LoadActionAllowing();

        WindowManager.TempShowAllHiddenWindows();
        base.Hide();
    }

    private void onDestroyClicked()
    {
        UserDataStorage.DestroyPremiumChest(_curChest);
        onCloseClicked();
    }

    private void onOpenClicked()
    {
        collectedRewards = new List<LevelReward>();
        // The shortfall goes to the no-money window; a price of 50 with 30 gems reports 20.
        if (UserDataStorage.Gems < _curChest.price)
        {
            NoMoneyWindow.ShowNoMoneyWindow(ResourceType.GEMS, (int)(_curChest.price - UserDataStorage.Gems));
            return;
        }
        // The destroy and open listeners are removed and the back button hidden, so the roll
        // cannot be repeated or abandoned mid-reveal.
        ButtonEventListener.RemoveFunctionFromButton(_destroyButton);
        ButtonEventListener.RemoveFunctionFromButton(_openButton);
        _backButton.SetActive(false);

        ButtonEventListener.AddFunctionToButton(_okButton, onCloseClicked);
        _destroyButton.SetActive(false);
        _openButton.SetActive(false);

        // Each item owns a consecutive interval of width equal to its normalized chance. With
        // 0.05, 0.2 and 0.75 and a roll of 0.3, the intervals [0,0.05) and [0.05,0.25) miss and
        // [0.25,1.0) hits, so the third item is collected. The intervals do not overlap, so at
        // most one item matches.
        float rnd = UnityEngine.Random.Range(0f, 1f);
        int ii = 0;
        float curChance = 0f;
        for (int i = 0; i < _itemsImages.Count; i++)
        {
            bool collected = false;
            collected = (rnd >= curChance) && (rnd < (curChance + normChances[ii]));
            curChance += normChances[ii];
            ii++;
            // Reveals are staggered: with three items, they come at 0.15, 0.6 and 1.05 seconds.
            StartCoroutine("CollectCoroutine", new object[] { i * 0.45f + 0.15f, _itemsImages[i], collected });
            if (collected)
            {
                _itemsImages[i].curItem.reward.is_elite = true;
                collectedRewards.Add(_itemsImages[i].curItem.reward);
            }
        }
        // The chest is recorded as opened with its rewards right away, before any reveal animation
        // finishes.
        UserDataStorage.OpenPremiumChest(_curChest, collectedRewards);
        // Fires after the last reveal; with three items, that is at 1.5 seconds.
        StartCoroutine("AllCollectedCoroutine", new object[] { _itemsImages.Count * 0.45f + 0.15f });

        Info_TF.enabled = false;
        _Tip_TF.enabled = true;
        _Tip_TF.text = Localization.instance.Get("#tips_string_" + TipsDataHelper.GetSituationString(TipsDataHelper.TipType.PREMIUM_CHEST));

        ButtonEventListener.AddFunctionToButton(_okButton, onCloseClicked);
    }

    /// <summary>
    /// Started by name, so its arguments arrive boxed in one object array; the delay is read back
    /// by parsing its string form.
    /// </summary>
    private IEnumerator CollectCoroutine(object[] args)
    {
        float time = MyUtil.ParseStringToFloat(args[0].ToString());
        PremiumChestItem item = args[1] as PremiumChestItem;
        yield return new WaitForSeconds(time);
        bool isCollected = ((bool)args[2]);
        item.setCollected(isCollected);
        if (isCollected)
        {
            SoundManager.Play("int_summon_suc");
        }
        else
        {
            SoundManager.Play("int_summon_fail");
        }
    }

    /// <summary>
    /// Hands the first collected reward to the receiver, clears the receiver so it is notified only
    /// once, then shows the OK button.
    /// </summary>
    private IEnumerator AllCollectedCoroutine(object[] args)
    {
        float time = MyUtil.ParseStringToFloat(args[0].ToString());
        yield return new WaitForSeconds(time);
        if (resultReciever != null)
        {
            resultReciever.PremiumCollected(collectedRewards[0]);
            resultReciever = null;
        }
        _okButton.SetActive(true);
    }

    private List<float> normChances;
    /// <summary>
    /// Closing runs after a fade tween; on completion the window hides and, unless the static flag
    /// is set, the backpack reopens with its current filters, and the flag is then reset for the
    /// next opening.
    /// </summary>
    private void onCloseClicked()
    {
        Common.VoidDelegate _OnAnimationComplete = () =>
        {
            if (resultReciever != null)
            {
                resultReciever = null;
            }
            WindowManager.HideWindow(NAME, true);
            if (!NoActionOnClose)
            {
                List<BackPackFilterController.FilterType> f = BackpackUnitsController.instance.curFilters;
                BackPackWindow.instance.ShowByFilter(f);
            }
            NoActionOnClose = false;
        };
        WindowManager.instance.TweenWindowChangeFadeWithDelegate(_OnAnimationComplete);
    }
}
