/*
 * Shows one monster's details on the left and fills the right side with a menu, a unit list for
 * comparison, or a second monster compared stat by stat. There is also a friend-warlord mode, in
 * which clicking the left area closes the window. The static Show methods configure the child
 * objects and set curState, which OnOkClicked and the slide handlers then branch on. While the
 * window is open, Show and Hide pause and resume field play, hide and restore the top panel, and
 * temporarily hide other windows. Each child is found by path on first use and then cached.
 */
using UnityEngine;

public class MonsterCompareWindow : WindowScriptCore<MonsterCompareWindow>
{
    private MonsterCompareItem _LeftMonster;
    private MonsterCompareItem _RightMonster;
    private MonsterCompareController _CompareController;
    private MonsterCompareMenu _compareMenu;

    private BoxCollider _LeftCollider;
    private GameObject _BackButton;
    private GameObject _CompareTip;

    private UILabel _BackButtonLabel;
    private UILabel _SlideTF;
    
    private Transform _Frame;
    private BoxCollider _FrameCollider;

    private UIPanel _BGPanel;
    private Transform _BG;

    /// <summary>
    /// Like every accessor below, it looks its child up by path on first access and caches it; if
    /// the path is missing, Find returns null and the GetComponent call throws.
    /// </summary>
    private MonsterCompareItem LeftMonster
    {
        get
        {
            if (_LeftMonster == null)
            {
                _LeftMonster = transform.Find("LeftMonster").GetComponent<MonsterCompareItem>();
            }
            
            return _LeftMonster;
        }
    }
    private MonsterCompareItem RightMonster
    {
        get
        {
            if (_RightMonster == null)
            {
                _RightMonster = transform.Find("RightMonster").GetComponent<MonsterCompareItem>();
            }
            
            return _RightMonster;
        }
    }
    public MonsterCompareController CompareController
    {
        get
        {
            if (_CompareController == null)
            {
                _CompareController = transform.Find("RightCompare").GetComponent<MonsterCompareController>();
            }
            
            return _CompareController;
        }
    }
    private MonsterCompareMenu compareMenu
    {
        get
        {
            if (_compareMenu == null)
            {
                _compareMenu = transform.Find("RightMenu").GetComponent<MonsterCompareMenu>();
            }
            
            return _compareMenu;
        }
    }

    private BoxCollider LeftCollider
    {
        get
        {
            if (_LeftCollider == null)
            {
                _LeftCollider = transform.Find("LeftCollider").GetComponent<BoxCollider>();
            }
            
            return _LeftCollider;
        }
    }
    private GameObject BackButton
    {
        get
        {
            if (_BackButton == null)
            {
                _BackButton = transform.Find("BackButton").gameObject;
            }
            
            return _BackButton;
        }
    }
    private GameObject CompareTip
    {
        get
        {
            if (_CompareTip == null)
            {
                _CompareTip = transform.Find("CompareTip").gameObject;
            }
            
            return _CompareTip;
        }
    }

    private UILabel BackButtonLabel
    {
        get
        {
            if (_BackButtonLabel == null)
            {
                _BackButtonLabel = transform.Find("BackButton/BackLabel").GetComponent<UILabel>();
            }
            
            return _BackButtonLabel;
        }
    }
    private UILabel SlideTF
    {
        get
        {
            if (_SlideTF == null)
            {
                _SlideTF = transform.Find("CompareTip/SlideAnchor/Slide_TF").GetComponent<UILabel>();
            }
            
            return _SlideTF;
        }
    }

    private Transform Frame
    {
        get
        {
            if (_Frame == null)
            {
                _Frame = transform.Find("frame");
            }
            
            return _Frame;
        }
    }
    private BoxCollider FrameCollider
    {
        get
        {
            if (_FrameCollider == null)
            {
                _FrameCollider = Frame.GetComponent<BoxCollider>();
            }
            
            return _FrameCollider;
        }
    }

    /// <summary>
    /// BGPanel and BG both resolve the same "bg" child, one as its panel and one as its transform.
    /// </summary>
    private UIPanel BGPanel
    {
        get
        {
            if (_BGPanel == null)
            {
                _BGPanel = transform.Find("bg").GetComponent<UIPanel>();
            }

            return _BGPanel;
        }
    }


    private Transform BG
    {
        get
        {
            if (_BG == null)
            {
                _BG = transform.Find("bg");
            }

            return _BG;
        }
    }

    /// <summary>
    /// ShowMonsterInfo sets INFO and ShowFriendWarlordInfo sets FRIEND_WARLORD; OnOkClicked and the
    /// slide handlers also check for COMPARE.
    /// </summary>
    public CompareState curState = CompareState.NONE;

    Common.VoidDelegate OnClosed;
    public MonsterData oldMon;
    MonsterData newMon;

    /// <summary>
    /// Set by ShowSecondMonsterInfo and cleared 0.23 s after OnOkClicked returns to the info view;
    /// CanShowSecondMonster reads it.
    /// </summary>
    public bool BlockChanges = false;

    bool PvPCompare = false;
    /// <summary>
    /// When true, the next return from a second monster in OnOkClicked keeps the menu instead of
    /// switching to the compare list; it is reset after each such return.
    /// </summary>
    public bool isFromMenuCompare = false;

    /// <summary>
    /// Connects the back button, the left collider click and the left and right swipe callbacks.
    /// </summary>
    void Start()
    {
        ButtonEventListener.AddFunctionToButton(BackButton, OnOkClicked);
        ButtonEventListener.AddFunctionToButton(LeftCollider.gameObject , OnLeftColliderClick);
        GetComponent<Slider>().InitSlider(OnLeftSlided, OnRightSlided);
    }

    /// <summary>
    /// A second monster can be opened only while this window is shown, changes are not blocked, and
    /// the window is not in friend-warlord mode.
    /// </summary>
    public static bool CanShowSecondMonster
    {
        get
        {
            return IsInstantiatedAndShown() && !instance.BlockChanges && instance.curState != CompareState.FRIEND_WARLORD;
        }
    }

    /// <summary>
    /// Refreshes the menu and the left panel with new data without touching curState or the right
    /// side.
    /// </summary>
    public static void ReinitMonster(MonsterData monster)
    {
        instance.compareMenu.InitMonster(monster);
        instance.LeftMonster.InitMonster(monster,true);
        instance.oldMon = monster;
    }


    /// <summary>
    /// Records that this window hid the top panel, so Hide shows it again only in that case.
    /// </summary>
    bool topPanelHided = false;
    /// <summary>
    /// With recountRight false, the PvP flag and the unit list are left as they were and the
    /// right-side cleanup is deferred through WaitForProcedure; OnOkClicked uses this path to
    /// return from a second monster.
    /// </summary>
    public static void ShowMonsterInfo(MonsterData monster, bool recountRight = true, bool switchToSquad = false)
    {
        TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.COMPARE_INFO_OPENED);

        if (UserDataStorage.LevelCompleted(MapLevelDataObscured.COMPARE_TUTOR_FINISH_LEVEL))
            TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.COMPARE_TUTOR_FINISHED);

        instance.compareMenu.InitMonster(monster);
        SetMenuState();

        instance.LeftCollider.gameObject.SetActive(false);
        instance.FrameCollider.enabled = true;

        if (recountRight)
        {
            instance.PvPCompare = PvPWindow.IsInstantiatedAndShown();
        }
        instance.curState = CompareState.INFO;
        instance.BackButton.SetActive(false);
        instance.CompareTip.SetActive(false);

        instance.oldMon = monster;

        instance.LeftMonster.InitMonster(instance.oldMon,true);
        instance.LeftMonster.SetLayout();

        // If the window is already open, it is only reconfigured; otherwise it is shown inside a
        // fade transition.
        if (!IsInstantiatedAndShown())
        {
            Common.VoidDelegate delegateMethod =
                delegate ()
            {
                // Make elements of this window available for clicks
                if (!PremiumChestUnlockWindow.IsInstantiatedAndShown())
                    WindowManager.TempHideAllWindowsExept(NAME);
                else
                    PremiumChestUnlockWindow.instance.SetDepthed(true);

                WindowManager.ShowWindow(NAME);
            };
            
            WindowManager.instance.TweenWindowChangeFadeWithDelegate(delegateMethod);
        }
        
        instance.CompareController.SetPvPState(instance.PvPCompare);
        
        // Restores the clipping that ShowSecondMonsterInfo turns off and hides the second monster
        // panel.
        Common.VoidDelegate onSwitch =
            delegate()
        {
            instance.BGPanel.clipping = UIDrawCall.Clipping.AlphaClip;
            instance.RightMonster.gameObject.SetActive(false);
        };

        if (recountRight)
        {
            instance.CompareController.highlightClass = instance.oldMon.monster_class;

            // The unit source is chosen in priority order: squad, then PvP enemies, then the
            // backpack.
            if(switchToSquad)
            {
                instance.CompareController.InitArmyUnits(instance.oldMon);
            }
            else if(instance.PvPCompare)
            {
                instance.CompareController.InitEnemyUnits(instance.oldMon);
            }
            else
            {
                instance.CompareController.InitBackPackUnits(instance.oldMon);
            }

            onSwitch();
        }
        else
            Initializer.WaitForProcedure(0.0f, onSwitch);
    }

    /// <summary>
    /// SetMenuState and SetCompareState each leave exactly one of the two right-side panels active.
    /// </summary>
    public static void SetMenuState()
    {
        instance.compareMenu.gameObject.SetActive(true);
        instance.CompareController.gameObject.SetActive(false);
    }

    public static void SetCompareState()
    {
        instance.compareMenu.gameObject.SetActive(false);
        instance.CompareController.gameObject.SetActive(true);
    }

    /// <summary>
    /// Replaces the right side with the given monster and makes each side compare itself against
    /// the other; the left side uses oldMon as last stored by ShowMonsterInfo, ReinitMonster or
    /// ShowFriendWarlordInfo.
    /// </summary>
    public static void ShowSecondMonsterInfo(MonsterData monster)
    {
        instance.LeftCollider.gameObject.SetActive(false);
        instance.FrameCollider.enabled = true;

        // Blocks opening another second monster until the back button's delayed reset.
        instance.BlockChanges = true;
        instance.BGPanel.clipping = UIDrawCall.Clipping.None;
        instance.BackButton.SetActive(true);

        instance.CompareController.gameObject.SetActive(false);
        instance.compareMenu.gameObject.SetActive(false);
        instance.RightMonster.gameObject.SetActive(true);
        instance.CompareTip.SetActive(false);

        instance.newMon = monster;
        instance.RightMonster.InitMonster(instance.newMon,true);
        instance.RightMonster.SetLayout();


        instance.LeftMonster.MakeCompare(instance.newMon);
        instance.RightMonster.MakeCompare(instance.oldMon);
    }

    /// <summary>
    /// Only the left monster is shown; the left collider is enabled and the frame collider
    /// disabled, so a click there goes to OnLeftColliderClick and closes the window.
    /// </summary>
    public static void ShowFriendWarlordInfo(MonsterData monster)
    {
        instance.CompareController.gameObject.SetActive(false);
        instance.compareMenu.gameObject.SetActive(false);

        instance.LeftCollider.gameObject.SetActive(true);
        instance.FrameCollider.enabled = false;

        instance.BGPanel.clipping = UIDrawCall.Clipping.AlphaClip;

        instance.curState = CompareState.FRIEND_WARLORD;
        instance.BackButton.SetActive(false);
        instance.CompareTip.SetActive(false);
        
        instance.oldMon = monster;
        
        instance.LeftMonster.InitMonster(instance.oldMon,true);
        instance.LeftMonster.SetLayout();

        instance.RightMonster.gameObject.SetActive(false);


        // Unlike ShowMonsterInfo, this shows the window directly, with no fade and without hiding
        // other windows.
        WindowManager.ShowWindow(NAME);
    }

	public override void Resize ()
	{
        base.Resize ();

        // The frame is made 18 units wider than the world width.
        Frame.transform.localScale = new Vector3(Initializer.instance.GetWorldWidth() + 18, Frame.transform.localScale.y, Frame.transform.localScale.z);

        RightMonster.ResizeToWidth(Initializer.instance.RightScreenPos());
        LeftMonster.ResizeToWidth(Initializer.instance.RightScreenPos());
        CompareController.ResizeToWidth(Initializer.instance.RightScreenPos());
        compareMenu.ResizeToWidth();

        RightMonster.transform.localPosition = new Vector3(Initializer.instance.RightScreenPos() / 2, RightMonster.transform.localPosition.y, RightMonster.transform.localPosition.z);
        // The compare list and the menu sit 2% further right than the second monster's centre.
        CompareController.transform.localPosition = new Vector3(Initializer.instance.RightScreenPos() / 2 * 1.02f, CompareController.transform.localPosition.y, CompareController.transform.localPosition.z);
        compareMenu.transform.localPosition = new Vector3(Initializer.instance.RightScreenPos() / 2 * 1.02f, compareMenu.transform.localPosition.y, compareMenu.transform.localPosition.z);
        LeftMonster.transform.localPosition = new Vector3(Initializer.instance.LeftScreenPos() / 2, LeftMonster.transform.localPosition.y, LeftMonster.transform.localPosition.z);

        // The left collider spans half the screen, starting at local x 0: for a 1280-wide screen,
        // w is 640 and the centre is 320, covering 0 to 640.
        float w = Initializer.instance.ScreenSize().x / 2;
        float wCollider = w/2;

        Vector3 colPos = new Vector3(wCollider,LeftCollider.center.y, LeftCollider.center.z);
        Vector3 scale = new Vector3(w, LeftCollider.size.y, LeftCollider.size.z);

        LeftCollider.center = colPos;
        LeftCollider.size = scale;
	}

	void OnOkClicked()
    {
        // In COMPARE, the window closes, OnClosed runs once and is cleared, and the backpack
        // highlights new monsters.
        if (curState == CompareState.COMPARE)
        {
			WindowManager.HideWindow(NAME, true);

            if (OnClosed != null)
            {
                OnClosed();
                OnClosed = null;
            }

            WindowScriptCore<BackPackWindow>.instance.highlightNewMonsters();
        }
        else if (curState == CompareState.INFO)
        {
            // In INFO, this returns to the first monster's view without rebuilding the right-side
            // list.
            ShowMonsterInfo(oldMon, false);

            if (!isFromMenuCompare)
            {
                SetCompareState();
            }

            isFromMenuCompare = false;
            LeftMonster.ResetCompare();

            Common.VoidDelegate timer =
                delegate()
            {
                BlockChanges = false;
            };
            Initializer.WaitForProcedure(0.23f, timer);
        }
    }

    void OnLeftColliderClick()
    {
        HideFriendWarlordInfo();
    }

    public void HideFriendWarlordInfo()
    {
        WindowManager.HideWindow(NAME, true);
    }

    /// <summary>
    /// Any running MonsterChangeWindow tweens are finished first, so their callbacks run before
    /// this window takes over.
    /// </summary>
    public override void Show()
    {
        if (MonsterChangeWindow.IsInstantiatedAndShown())
        {
            MonsterChangeWindow.instance.ForceComplete();
        }

        if (!isShown)
        {
            TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.MONSTER_INFO_WINDOW_OPENED);

            // Hide TopPanel if required
            if (!TopPanel.instance.isHided)
            {
                topPanelHided = true;
                TopPanel.instance.hide();
            }
        }

         
        
        // Field play is paused only outside friend-warlord mode, when no swipe pause is active and
        // the level was not just won.
        if (curState != CompareState.FRIEND_WARLORD && FieldController.inField && !FieldController.instance.swipePaused && !FieldController.JustWonLevel)
        {
            // Pause battle gameplay
            FieldController.instance.Pause(false);
        }

        base.Show ();
        // Swiping is enabled for every state except friend-warlord mode.
        if (curState != CompareState.FRIEND_WARLORD)
        {
            GetComponent<Slider>().SetActive();
            GetComponent<Slider>().activeSlider = true;
        }
        
        CompareController.FireShown();
    }

    public override void Hide()
    {
           
        // The top panel is restored only if this window hid it, the player is not in the field,
        // and the match log is closed.
        if(isShown && topPanelHided && !FieldController.inField && !MatchLogWindow.IsInstantiatedAndShown())
        {
            topPanelHided = false;
            TopPanel.instance.show();
        }

        // Resume battle gameplay
        if (FieldController.inField && !FieldController.JustWonLevel && !FieldController.instance.swipePaused)
        {
            FieldController.instance.Unpause();
        }    

        if(isShown && !CaptureInfoWindow.IsInstantiatedAndShown())
        {
            TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.MONSTER_INFO_WINDOW_CLOSED);
        }

        base.Hide();

        // onHide runs after base.Hide, once, and is then cleared.
        if (onHide != null)
        {
            onHide();
            onHide = null;
        }

        // This undoes the matching branch taken when ShowMonsterInfo opened the window.
        if (!PremiumChestUnlockWindow.IsInstantiatedAndShown())
            WindowManager.TempShowAllHiddenWindows();
        else
            PremiumChestUnlockWindow.instance.SetDepthed(false);

        if (FriendWarlordWindow.IsInstantiatedAndShown())
            FriendWarlordWindow.instance.SetSliderActive();

        if (GuildBossWindow.IsInstantiatedAndShown())
            GuildBossWindow.instance.SetSliderActive();

    }
    
    /// <summary>
    /// Only in COMPARE, each swipe toggles both monsters between level 1 and max experience; the
    /// direction is passed on to the panels.
    /// </summary>
    void OnLeftSlided()
    {
        if (curState == CompareState.COMPARE)
        {
            if (MaxLevelShowed)
            {
                InitMinLevel();
            }
            else
            {
                InitMaxLevel();
            }

            MaxLevelShowed = !MaxLevelShowed;
        }
    }

    void OnRightSlided()
    {
        if (curState == CompareState.COMPARE)
        {
            if (MaxLevelShowed)
            {
                InitMinLevel(false);
            }
            else
            {
                InitMaxLevel(false);
            }
            
            MaxLevelShowed = !MaxLevelShowed;
        }
    }
    
    /// <summary>
    /// Toggles between the two levels like the swipe handlers, but without the state check and
    /// always with the left direction.
    /// </summary>
    void OnSlided()
    {
        if (MaxLevelShowed)
        {
            InitMinLevel();
        }
        else
        {
            InitMaxLevel();
        }
        
        MaxLevelShowed = !MaxLevelShowed;
    }

    /// <summary>
    /// False means level 1 is shown, or nothing has been toggled yet; it flips after each toggle.
    /// </summary>
    public bool MaxLevelShowed = false;
    
    /// <summary>
    /// Changes oldMon and newMon themselves to max experience, then redraws both sides; the label
    /// now offers a swipe back to the minimum.
    /// </summary>
    void InitMaxLevel(bool left = true)
    {
        SlideTF.text = Localization.instance.Get("#compare_swipe_min");

        //fast levelUp
        newMon.Exp = newMon.maxExp;
        newMon.UpdateForNewLevel();
        oldMon.Exp = oldMon.maxExp;
        oldMon.UpdateForNewLevel();

        LeftMonster.InitMonster(oldMon,false,true,left,true,false);
        RightMonster.InitMonster(newMon,true,true,left,true,false);
    }
    
    /// <summary>
    /// Resets both monsters to level 1 with zero experience, then redraws both sides; the label now
    /// offers a swipe to the maximum.
    /// </summary>
    void InitMinLevel(bool left = true)
    {
        SlideTF.text = Localization.instance.Get("#compare_swipe_max");

        oldMon.level = 1;
        oldMon.Exp = 0;
        oldMon.UpdateForNewLevel();

        newMon.level = 1;
        newMon.Exp = 0;
        newMon.UpdateForNewLevel();

        LeftMonster.InitMonster(oldMon,false,true,left,false,false);
        RightMonster.InitMonster(newMon,true,true,left,false,false);
    }

    /// <summary>
    /// A one-shot callback that Hide runs and then clears.
    /// </summary>
    public Common.VoidDelegate onHide = null;

    public enum CompareState
    {
        NONE,
        INFO,
        COMPARE,
        FRIEND_WARLORD

    }
}
