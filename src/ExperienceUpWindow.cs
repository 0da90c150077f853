/*
 * Shows the experience gained after a level and animates it. showExperienceUpWindow stores the
 * experience before the level and the previous and next level thresholds on the singleton, hides
 * the level-completed window and shows this one. Show then runs SetExpBar, which fills the labels
 * and picks how the bonus block looks from active tickets and visible bank items. SetExpBar hands
 * the bar's end fraction to ProcessAnimation for a staged fade-in. Closing may restore the top
 * panel and runs the stored completion callback once.
 */
using Holoville.HOTween;
using Holoville.HOTween.Core;
using System;
using System.Linq;
using UnityEngine;

public class ExperienceUpWindow : WindowScriptCore<ExperienceUpWindow>
{
    /// <summary>
    /// Length in seconds of each fade and scale tween. It is also the delay before the bonus block
    /// fades in and before an automatic close on rank up.
    /// </summary>
    private static readonly float APPEAR_TIME = 0.3f;

    private GameObject _ContinueButton;
    /// <summary>
    /// Total experience before the level; SetExpBar measures the gain and the bar's start point
    /// from it.
    /// </summary>
    private float expBefore;
    /// <summary>
    /// Thresholds of the level the player was on; their difference is the bar's full length. The
    /// defaults match those of showExperienceUpWindow.
    /// </summary>
    private float expForNextLevelBef = 1000;
    private float expForPrevLevelBef = 0;
    /// <summary>
    /// Completion callback from showExperienceUpWindow, run once on Hide and then cleared.
    /// </summary>
    private Common.VoidDelegate OnHided;
    
    private UILabel _Level_TF;
    private Transform _exp;
    private DescriptionShower _expDescrShower;
    private UILabel _expAddLabel;
    private UILabel _bonusExpSublabel;
    private UILabel _expTitle;
    private UILabel _expDescr;
    private UISprite _expIcon;
    private Transform _bonusExp;
    private DescriptionShower _bonusExpDescrShower;
    private UILabel _bonusExpAddLabel;
    private UILabel _bonusExpTitle;
    private UILabel _bonusExpDescr;
    private UISprite _bonusExpIcon;
    private UISprite _bonusExpLock;
    private UISlider _ExpBar;

    /// <summary>
    /// The child lookups below are cached on first access; if a path is missing, Find returns null
    /// and the member access after it throws.
    /// </summary>
    private GameObject ContinueButton
    {
        get
        {
            if (_ContinueButton == null)
            {
                _ContinueButton = transform.Find("ContinueButton").gameObject;
            }
            return _ContinueButton;
        }
    }

    private UILabel Level_TF
    {
        get
        {
            if (_Level_TF == null)
            {
                _Level_TF = transform.Find("Top/Level_TF").GetComponent<UILabel>();
            }
            return _Level_TF;
        }
    }
    
    /// <summary>
    /// Container of the regular-experience block; the bonus getters mirror these under
    /// Top/ExpBonus.
    /// </summary>
    private Transform exp
    {
        get
        {
            return _exp ?? (_exp = transform.Find("Top/Exp"));
        }
    }
    
    /// <summary>
    /// The tooltip components sit on the icons, not on the containers.
    /// </summary>
    private DescriptionShower expDescrShower
    {
        get
        {
            return _expDescrShower ?? (_expDescrShower = expIcon.GetComponent<DescriptionShower>());
        }
    }

    private UILabel expAddLabel
    {
        get
        {
            return _expAddLabel ?? (_expAddLabel = exp.Find("AddExp_TF").GetComponent<UILabel>());
        }
    }
    
    private UILabel bonusExpSublabel
    {
        get
        {
            return _bonusExpSublabel ?? (_bonusExpSublabel = exp.Find("BonusExp").GetComponent<UILabel>());
        }
    }
    
    private UILabel expTitle
    {
        get
        {
            return _expTitle ?? (_expTitle = exp.Find("Title").GetComponent<UILabel>());
        }
    }

    private UILabel expDescr
    {
        get
        {
            return _expDescr ?? (_expDescr = exp.Find("Description").GetComponent<UILabel>());
        }
    }

    private UISprite expIcon
    {
        get
        {
            return _expIcon ?? (_expIcon = exp.Find("Exp_Icon").GetComponent<UISprite>());
        }
    }

    private Transform bonusExp
    {
        get
        {
            return _bonusExp ?? (_bonusExp = transform.Find("Top/ExpBonus"));
        }
    }

    private DescriptionShower bonusExpDescrShower
    {
        get
        {
            return _bonusExpDescrShower ?? (_bonusExpDescrShower = bonusExpIcon.GetComponent<DescriptionShower>());
        }
    }

    private UILabel bonusExpAddLabel
    {
        get
        {
            return _bonusExpAddLabel ?? (_bonusExpAddLabel = bonusExp.Find("AddExp_TF").GetComponent<UILabel>());
        }
    }

    private UILabel bonusExpTitle
    {
        get
        {
            return _bonusExpTitle ?? (_bonusExpTitle = bonusExp.Find("Title").GetComponent<UILabel>());
        }
    }

    private UILabel bonusExpDescr
    {
        get
        {
            return _bonusExpDescr ?? (_bonusExpDescr = bonusExp.Find("Description").GetComponent<UILabel>());
        }
    }

    private UISprite bonusExpIcon
    {
        get
        {
            return _bonusExpIcon ?? (_bonusExpIcon = bonusExp.Find("Exp_Icon").GetComponent<UISprite>());
        }
    }

    private UISprite bonusExpLock
    {
        get
        {
            return _bonusExpLock ?? (_bonusExpLock = bonusExp.Find("Lock").GetComponent<UISprite>());
        }
    }

    private UISlider ExpBar
    {
        get
        {
            if (_ExpBar == null)
            {
                _ExpBar = transform.Find("Top/ExpBar").GetComponent<UISlider>();
            }
            return _ExpBar;
        }
    }

    /// <summary>
    /// Hooks the continue button to close the window.
    /// </summary>
    void Start()
    {
        ButtonEventListener.AddFunctionToButton(ContinueButton, onContinueClicked);
    }

    /// <summary>
    /// Fills every label from the stored bounds and current experience, sets the bar to its start
    /// point and starts the animation toward the end point.
    /// </summary>
    private void SetExpBar()
    {                                                                                                                      
        int expToTpStart = 0, expToNextStart = 0; // Длинна сегмента в опыте
        float playerExp = UserDataStorage.Exp; // Цифра которую пытается сократить прогресс бар
        // Experience still needed, clamped to zero so that reaching or passing the next threshold
        // later counts as a rank up.
        int nextLevelExp = Mathf.Max((int)(expForNextLevelBef - playerExp), 0); // Остаток до следующего уровня (где ноль - НОВЫЙ уровень).

        // Divides the gain by the sum of both levelPlayerExperience bonuses minus one, and the
        // check below rounds up. Example: a gain of 250 with a divisor of 1.5 gives 166.67, which
        // is floored to 166 and then raised to 167.
        float addedExp = Mathf.FloorToInt((playerExp - expBefore) / (UserDataStorage.boosterBonuses.levelPlayerExperience + UserDataStorage.TimeBoosterBonuses.levelPlayerExperience - 1));
        if ((playerExp - expBefore) / (UserDataStorage.boosterBonuses.levelPlayerExperience + UserDataStorage.TimeBoosterBonuses.levelPlayerExperience - 1) > addedExp)
        {
            // Для точности при остаке округление идет в большую сторону всегда.
            addedExp += 1;
        }
        expAddLabel.text = "+" + addedExp;

        // Example: with bounds 1000 and 2000, 1200 before and 1500 now, these give 200 and 500
        // over a segment of 1000. The bar runs from 0.2 to 0.5 and 500 remains.
        expToTpStart = (int)(expBefore - expForPrevLevelBef);
	 	
        expToNextStart = (int)(playerExp - expForPrevLevelBef);

        int segmentLength = (int)(expForNextLevelBef - expForPrevLevelBef);
		
        float startSegmentLengthInProcentes = (float)expToTpStart / (float)segmentLength; //Длинна сегмента ДО процент
        float endSegmentLengthInProcentes = (float)expToNextStart / (float)segmentLength; //Длинна сегмента ПОСЛЕ процент - Новый прогресс
		
        Level_TF.text = Localization.instance.Get("#for_next_rank_up").Replace("%value%", nextLevelExp.ToString());

        // The bar starts where the player was before; ProcessAnimation moves it to the end
        // fraction.
        ExpBar.sliderValue = startSegmentLengthInProcentes;
        // The tooltip uses the current Exp and expForNextLevel() rather than the stored bounds.
        expDescrShower.tipString = Localization.instance.Get("#descr_xp").Replace("%exp%", UserDataStorage.Exp + string.Empty).Replace("%maxexp%", UserDataStorage.expForNextLevel() + string.Empty).Replace("%restexp%", (UserDataStorage.expForNextLevel() - UserDataStorage.Exp) + string.Empty);
        bonusExpDescrShower.tipString = Localization.instance.Get("#descr_ticket_bonus_xp");
        expDescr.text = string.Empty;
        expTitle.text = Localization.instance.Get("#exp_regular_adding"); 

        // Finds the first active ticket whose bank item carries a LevelPlayerExperience booster.
        var dailyTicket = UserDataBankModule.GetActiveTickets().Find(x => BankDataHelper.GetBankItemByName(x.product_id).boosts.ConvertAll(y => BoostersDataHelper.GetBoosterById(y)).Find(y => y.currentType == BoostersData.BoosterType.LevelPlayerExperience) != null);
        // The sublabel only shows when the timed booster multiplies player experience.
        bonusExpSublabel.enabled = UserDataStorage.TimeBoosterBonuses.levelPlayerExperience > 1;
        float offsetFromBoosterSegm = 0;
        if (dailyTicket == null) // Есть неактивная боеви или нету тикита
        {
            // Without such a ticket, the first visible bank item with that booster is offered as a
            // locked, grayed preview.
            var itemBankMoney = BankDataHelper.GetVisibleBankItems().Find(x => x.boosts.ConvertAll(y => BoostersDataHelper.GetBoosterById(y)).Find(y => y.currentType == BoostersData.BoosterType.LevelPlayerExperience) != null);
            if (itemBankMoney != null) // Есть бомба до победы не активирована и не был куплен
            {
                var bonus = itemBankMoney.boosts.ConvertAll(y => BoostersDataHelper.GetBoosterById(y)).Find(y => y.currentType == BoostersData.BoosterType.LevelPlayerExperience);
                bonusExp.gameObject.SetActive(true);
                // Moves the regular block to the mirror of the bonus block's x so the two sit side
                // by side; with no bonus it is centered at 0.
                exp.transform.localPosition = new Vector3(-bonusExp.transform.localPosition.x, exp.transform.localPosition.y, exp.transform.localPosition.z);
                bonusExpTitle.text = itemBankMoney.GetName();
                bonusExpDescr.text = "[77ff00]+" + (int)bonus.boostCount + "%[xp]";
                // Preview of what the booster would add, taking boostCount as a percentage of
                // addedExp.
                bonusExpAddLabel.text = "+" + (int)(addedExp * (bonus.boostCount / 100));
            }
            else // Нету бомбы
            {
                bonusExp.gameObject.SetActive(false);
                exp.transform.localPosition = new Vector3 (0, exp.transform.localPosition.y, exp.transform.localPosition.z);
            }
            // The gray tint and lock are applied whether the bonus block is shown or hidden.
            bonusExpAddLabel.color = UnityEngine.Color.gray;
            bonusExpIcon.color = UnityEngine.Color.gray;
            bonusExpLock.enabled = true;
        }
        else // Есть активный тикит
        {
            var itemBank = BankDataHelper.GetBankItemByName(dailyTicket.product_id);
            var bonus = itemBank.boosts.ConvertAll(y => BoostersDataHelper.GetBoosterById(y)).Find(y => y.currentType == BoostersData.BoosterType.LevelPlayerExperience);
            var tmpBonus = bonus;
            var tmpIB = itemBank;
            // The base gain raised by boostCount percent; the difference is the ticket's share,
            // kept in offsetFromBoosterSegm.
            int endLevelExp = (int)(addedExp * (tmpBonus.boostCount / 100 + 1));
            bonusExpAddLabel.text = "+" + (endLevelExp - addedExp);
            bonusExpTitle.text = tmpIB.GetName();
            offsetFromBoosterSegm = endLevelExp - addedExp;
            bonusExpDescr.text = "[77ff00]+" + (int)bonus.boostCount + "%[xp]";
            expDescr.text = string.Empty;
            bonusExp.gameObject.SetActive(true);
            exp.transform.localPosition = new Vector3(-bonusExp.transform.localPosition.x, exp.transform.localPosition.y, exp.transform.localPosition.z);
            bonusExpAddLabel.color = UnityEngine.Color.white;
            bonusExpIcon.color = UnityEngine.Color.white;
            bonusExpLock.enabled = false;
        }
        // Whatever part of the total gain is neither base nor ticket bonus. Example: a gain of 300
        // with a base of 200 and a ticket share of 0 gives +100.
        bonusExpSublabel.text = "+" + (int)((UserDataStorage.Exp - expBefore) - addedExp - offsetFromBoosterSegm);

        // It is a rank up when no experience is left to the next threshold.
        ProcessAnimation(endSegmentLengthInProcentes, nextLevelExp == 0);
    }

    /// <summary>
    /// Hides every element and enlarges the block, then chains tweens. The scale returns and the
    /// icon fades in, then the labels and bar appear, then the window either closes itself or shows
    /// the level text.
    /// </summary>
    private void ProcessAnimation(float sliderValue, bool needRankUp)
    {
        expIcon.alpha = 0;
        Level_TF.alpha = 0;
        expAddLabel.alpha = 0;
        expTitle.alpha = 0;
        expDescr.alpha = 0;
        bonusExpAddLabel.alpha = 0;
        bonusExpTitle.alpha = 0;
        bonusExpDescr.alpha = 0;
        bonusExpIcon.alpha = 0;
        bonusExpLock.alpha = 0;
        ExpBar.gameObject.SetActive(false);

        // Enlarged by adding 3 to x and y, then tweened back to its original scale.
        Transform expTransform = transform.Find("Top/Exp");
        Vector3 initValue = expTransform.localScale;
        expTransform.localScale = new Vector3(initValue.x + 3, initValue.y + 3, initValue.z);

        // Runs after the bar finishes. On rank up it closes after APPEAR_TIME, but only if the
        // window is still shown; otherwise it fades in the remaining-experience label, which stays
        // hidden on rank up.
        TweenDelegate.TweenCallback onTheEnd = () =>
            {
                if (needRankUp && IsInstantiatedAndShown())
                {
                    Initializer.WaitForProcedure(APPEAR_TIME, onContinueClicked);
                }
                else
                {
                    HOTween.To(Level_TF, APPEAR_TIME, new TweenParms().Prop("alpha", 1).Ease(EaseType.EaseInCubic));
                }
            };

        // Runs once the icon has faded in: sparks, the regular labels at once, the bonus labels
        // one APPEAR_TIME later, then the bar.
        TweenDelegate.TweenCallback hideExp = () =>
            {
                SkillEffect.CreateEffect(expIcon.transform.parent, expIcon.transform.localPosition, SkillEffect.EffectType.LEVEL_VICTORY_SPARKS, true);
                HOTween.To(expAddLabel, APPEAR_TIME, new TweenParms().Prop("alpha", 1).Ease(EaseType.EaseInCubic));
                HOTween.To(expTitle, APPEAR_TIME, new TweenParms().Prop("alpha", 1).Ease(EaseType.EaseInCubic));
                HOTween.To(expDescr, APPEAR_TIME, new TweenParms().Prop("alpha", 1).Ease(EaseType.EaseInCubic));
                HOTween.To(bonusExpAddLabel, APPEAR_TIME, new TweenParms().Prop("alpha", 1).Ease(EaseType.EaseInCubic).Delay(APPEAR_TIME));
                HOTween.To(bonusExpTitle, APPEAR_TIME, new TweenParms().Prop("alpha", 1).Ease(EaseType.EaseInCubic).Delay(APPEAR_TIME));
                HOTween.To(bonusExpDescr, APPEAR_TIME, new TweenParms().Prop("alpha", 1).Ease(EaseType.EaseInCubic).Delay(APPEAR_TIME));
                HOTween.To(bonusExpIcon, APPEAR_TIME, new TweenParms().Prop("alpha", 1).Ease(EaseType.EaseInCubic).Delay(APPEAR_TIME));
                HOTween.To(bonusExpLock, APPEAR_TIME, new TweenParms().Prop("alpha", 1).Ease(EaseType.EaseInCubic).Delay(APPEAR_TIME));

                ExpBar.gameObject.SetActive(true);
                // A zero start is bumped to 0.07 so the bar is visible before it fills.
                if (instance.ExpBar.sliderValue == 0)
                {
                    instance.ExpBar.sliderValue = 0.07f;
                }
                HOTween.To(ExpBar, 1.2f, new TweenParms().Prop("sliderValue", sliderValue).Ease(EaseType.EaseInCubic).OnComplete(onTheEnd));
                
            };
        
        HOTween.To(expTransform, APPEAR_TIME, new TweenParms().Prop("localScale", initValue).Ease(EaseType.EaseInCubic));
        // The icon's fade-in completion starts the rest of the chain.
        HOTween.To(expIcon, APPEAR_TIME, new TweenParms().Prop("alpha", 1).Ease(EaseType.EaseInCubic).OnComplete(hideExp));

        SoundManager.Play("int_reward");
    }

    /// <summary>
    /// Stores the values SetExpBar reads on the singleton before the window is shown, so they must
    /// be passed here.
    /// </summary>
    public static void showExperienceUpWindow(Common.VoidDelegate onComplete = null, float exp_before = 0, float expForNextLevelBefore = 1000, float expForPrevLevelBefore = 0)
    {
        instance.expForNextLevelBef = expForNextLevelBefore;
        instance.expBefore = exp_before;
        instance.expForPrevLevelBef = expForPrevLevelBefore;
        instance.OnHided = onComplete;

   
        // The level-completed window is hidden before this one opens.
        WindowManager.HideWindow(LevelCompletedWindow.NAME, true);
        WindowManager.ShowWindow(NAME);
    }

    /// <summary>
    /// Closes the window as if the continue button was pressed.
    /// </summary>
    public void FakeClick()
    {
        onContinueClicked();
    }

    void onContinueClicked()
    {
        WindowManager.HideWindow(NAME,true);
    }
    
    /// <summary>
    /// Whether the top panel was already hidden when the window opened; Show records it and Hide
    /// reads it.
    /// </summary>
    bool wasHidden;

    public override void Hide()
    {
        // Shows the top panel again only if it was visible before this window hid it.
        if (!wasHidden)
        {
            TopPanel.instance.show(0);
            wasHidden = false;
        }
        base.Hide();

        // The callback runs through a fade with a 1f parameter and is then cleared, so a second
        // Hide does not repeat it.
        if (OnHided != null)
        {
            WindowManager.instance.TweenWindowChangeFadeWithDelegate(OnHided, 1f);
            OnHided = null;
        }

    }

    public override void Show()
    {
        // Labels and bar are filled before base.Show so the window opens already populated.
        SetExpBar();
        base.Show();


        // Recorded before the panel is hidden so that Hide knows whether to restore it.
        wasHidden = TopPanel.instance.isHided;
        TopPanel.instance.hide(0);
    }
}
