/*
 * Fills one row of an info menu with either a map location or a summon lot, and lets the player
 * jump to it. Child widgets are found by path under this transform on first use and then cached. A
 * caller sizes the row with RescaleToWidth and fills it with InitLocation or InitSummonLot; each
 * starts from the locked look via SetLocked and may raise it to available or go-able. Start wires
 * the go button to OnGoClicked, which either plays a locked notice or, inside a one-second fade,
 * closes other windows and opens the shop's summon page or the map and level chooser.
 */
using UnityEngine;

public class InfoMenuLocation : MonoBehaviourExt
{
    /// <summary>
    /// Each cached widget below is looked up by its child path the first time its property is read.
    /// Unity's overloaded null check also fetches it again if the cached component was destroyed.
    /// If the path is missing, Find returns null and the GetComponent call throws.
    /// </summary>
    private UISprite _back;
    private UISprite back
    {
        get
        {
            if (_back == null)
                _back = transform.Find("Location_Back_Container/Location_Back").GetComponent<UISprite>();
            return _back;
        }
    }

    private UISprite _frame;
    private UISprite frame
    {
        get
        {
            if (_frame == null)
                _frame = transform.Find("Location_Frame").GetComponent<UISprite>();
            return _frame;
        }
    }

    private UISprite _figureFrame;
    private UISprite figureFrame
    {
        get
        {
            if (_figureFrame == null)
                _figureFrame = transform.Find("Location_FigureFrame").GetComponent<UISprite>();
            return _figureFrame;
        }
    }

    /// <summary>
    /// The Monster component of the row; only InitLocation shows it and gives it data.
    /// </summary>
    private Monster _locationMonster;
    private Monster locationMonster
    {
        get
        {
            if (_locationMonster == null)
                _locationMonster = transform.Find("Location_Monster").GetComponent<Monster>();
            return _locationMonster;
        }
    }

    private UISprite _summonSuit;
    private UISprite _summonBack;
    private UISprite _summonGlow;
    private UILabel _title;
    private UILabel _name;
    private UILabel _lockLabel;
    private UISprite _lock;
    private GameObject _goButton;


    private UISprite summonSuit
    {
        get
        {
            if (_summonSuit == null)
                _summonSuit = transform.Find("Location_Summon").GetComponent<UISprite>();
            return _summonSuit;
        }
    }

    private UISprite summonBack
    {
        get
        {
            if (_summonBack == null)
                _summonBack = transform.Find("Summon_Back").GetComponent<UISprite>();
            return _summonBack;
        }
    }

    private UISprite summonGlow
    {
        get
        {
            if (_summonGlow == null)
                _summonGlow = transform.Find("Summon_BackGlow").GetComponent<UISprite>();
            return _summonGlow;
        }
    }

    private UILabel title
    {
        get
        {
            if (_title == null)
                _title = transform.Find("Location_Descr").GetComponent<UILabel>();
            return _title;
        }
    }

    private UILabel locName
    {
        get
        {
            if (_name == null)
                _name = transform.Find("Location_Name").GetComponent<UILabel>();
            return _name;
        }
    }

    private UILabel lockLabel
    {
        get
        {
            if (_lockLabel == null)
                _lockLabel = transform.Find("Location_LockLabel").GetComponent<UILabel>();
            return _lockLabel;
        }
    }

    private UISprite lockSprite
    {
        get
        {
            if (_lock == null)
                _lock = transform.Find("Location_Lock").GetComponent<UISprite>();
            return _lock;
        }
    }

    private GameObject goButton
    {
        get
        {
            if (_goButton == null)
                _goButton = transform.Find("Location_Go").gameObject;
            return _goButton;
        }
    }

    /// <summary>
    /// Lays the row out for a width in panel units. Every offset is measured from the row centre,
    /// so the left edge sits at -width/2 and the right edge at width/2. With width 400: clip range
    /// 400 by 100, summon back 410 wide, glow 405, both frames 442, name and title at x -90,
    /// monster at -145, summon figure at -149, name wrapping at 220, lock and go button at x 155.
    /// </summary>
    public void RescaleToWidth(float width)
    {
        // The back sprite's parent panel clips the sky picture to the row width.
        back.transform.parent.GetComponent<UIPanel>().clipRange = new Vector4(0, 0, width, 100);
        summonBack.transform.localScale =
            new Vector3(width + 10, summonBack.transform.localScale.y, summonBack.transform.localScale.z);
        summonGlow.transform.localScale = new Vector3(width + 5, summonGlow.transform.localScale.y,
            summonGlow.transform.localScale.z);
        frame.transform.localScale = new Vector3(width + 42, frame.transform.localScale.y, frame.transform.localScale.z);
        figureFrame.transform.localScale = new Vector3(width + 42, figureFrame.transform.localScale.y,
            figureFrame.transform.localScale.z);
        locName.transform.localPosition = new Vector3(-width / 2 + 110, locName.transform.localPosition.y,
            locName.transform.localPosition.z);
        title.transform.localPosition = new Vector3(-width / 2 + 110, title.transform.localPosition.y,
            title.transform.localPosition.z);
        locationMonster.transform.localPosition = new Vector3(-width / 2 + 55,
            locationMonster.transform.localPosition.y, locationMonster.transform.localPosition.z);
        summonSuit.transform.localPosition = new Vector3(-width / 2 + 51, summonSuit.transform.localPosition.y,
            summonSuit.transform.localPosition.z);
        locName.lineWidth = (int) (width - 180);
        lockSprite.transform.localPosition = new Vector3(width / 2 - 45, lockSprite.transform.localPosition.y,
            lockSprite.transform.localPosition.z);
        goButton.transform.localPosition = new Vector3(width / 2 - 45, goButton.transform.localPosition.y,
            goButton.transform.localPosition.z);
        // Collider values are divided by the button's x scale to turn panel units into the
        // button's local units. With width 400 and an x scale of 100, the button at x 155 gives a
        // centre y of -1.55 + 0.25 = -1.3 and a size y of 4 - 0.5 = 3.5.
        goButton.GetComponent<BoxCollider>().center = new Vector3(0,
            -goButton.transform.localPosition.x / goButton.transform.localScale.x + 0.25f, -15);
        goButton.GetComponent<BoxCollider>().size = new Vector3(1.26f, width / goButton.transform.localScale.x - 0.5f, 0);
    }

    /// <summary>
    /// Shows a map location with its monster and sky, then decides how far to unlock the row.
    /// </summary>
    public void InitLocation(MapLevelDataObscured mapLocation, string description, MonsterData monster)
    {
        // Switches the shared widgets from the summon look to the location look; the lock label
        // stays hidden until a click on a locked row.
        back.enabled = true;
        frame.enabled = true;
        figureFrame.enabled = false;
        summonBack.enabled = false;
        summonGlow.enabled = false;
        locationMonster.gameObject.SetActive(true);
        summonSuit.enabled = false;
        lockLabel.alpha = 0f;
        
        locationMonster.Data = monster;
        var budget = NewLevelDataHelper.GetLevelData(mapLocation);
        // The sky sprite is chosen from the decor named in the level data, then resized to its
        // native pixel size.
        back.spriteName = DecorDataHelper.getSkyByName(budget.decorName);
        back.MakePixelPerfect();
        // Keeps only the text before the first slash of the level name; a name without a slash is
        // used whole.
        locName.text = mapLocation.GetLevelName().Split('/')[0];
        title.text = description;
        
        // Every row starts locked; the checks below can only raise it to available or go-able.
        SetLocked();

        // Because && binds tighter than ||, three cases make a row available. The first is a
        // regular sector that is unlocked once the search level is completed. The second is an
        // event sector while events are available and the level is not held back by rank. The
        // third is an unlocked castle sector while the castle is available and the user level is
        // below the rank returned for its location id.
        var available = MapLevelDataObscured.IsLevelUnlocked(mapLocation) && UserDataStorage.LevelCompleted(MapLevelDataObscured.level_search_level)
                        && mapLocation.sector_type != "EventSector" && mapLocation.sector_type != "CastleSector"
                        || mapLocation.sector_type == "EventSector" && UserDataStorage.EventSectorAvailable() && !mapLocation.isEvoAndLockedByRank()
                        || mapLocation.sector_type == "CastleSector" && UserDataStorage.Castle_Available && UserDataStorage.Level < Constants.switchByIdCastleRank(mapLocation.location_id) && MapLevelDataObscured.IsLevelUnlocked(mapLocation);
        
        Debug.Log(mapLocation.sector_type + " " + UserDataStorage.EventSectorAvailable());
        if (available)
        {
            SetAvailable();
            // Jumping is offered only outside the field and while no PvP or daily reward window is
            // on screen; otherwise the row stays available, but a click shows the locked notice.
            var actual = !FieldController.inField && !WindowScriptCore<PvPWindow>.IsInstantiatedAndShown() && !WindowScriptCore<DailyRewardWindow>.IsInstantiatedAndShown();

            if (actual)
            {
                SetToGo();
                
                // location and lot are written only here, and each clears the other, so the click
                // handler sees at most one target. When SetToGo is not reached they keep their
                // earlier values, but not_available stays true and the click never reads them.
                location = mapLocation;
                lot = null;
            }
        }
    }

    private MapLevelDataObscured location;
    private SummonData lot;


    /// <summary>
    /// Shows a summon lot with its figure, frame and colours in place of a location, using the same
    /// widgets.
    /// </summary>
    public void InitSummonLot(SummonData data, string description)
    {
        back.enabled = false;
        frame.enabled = false;
        figureFrame.enabled = true;
        summonBack.enabled = true;
        summonGlow.enabled = true;
        locationMonster.gameObject.SetActive(false);
        summonSuit.enabled = true;
        lockLabel.alpha = 0f;
        summonSuit.spriteName = data.sprite;
        figureFrame.spriteName = data.frame;
        figureFrame.color = data.frame_color;
        summonBack.color = data.color;
        // The glow is the lot colour moved 15% toward white; red (1,0,0) becomes (1,0.15,0.15).
        summonGlow.color = Color.Lerp(data.color, Color.white, 0.15f);

        locName.text = data.GetName();

        title.text = description;

        SetLocked();

        // The row becomes available only after the summon search level is completed. It becomes
        // go-able when the lot is current, the player is not in the field and no daily reward
        // window is shown.
        if (UserDataStorage.LevelCompleted(MapLevelDataObscured.summon_search_level))
        {
            SetAvailable();

            if (data.IsActual() && !FieldController.inField && !WindowScriptCore<DailyRewardWindow>.IsInstantiatedAndShown())
            {
                SetToGo();
                
                lot = data;
                location = null;
            }
        }
    }


    // Use this for initialization
    private void Start()
    {
        // Registers the click handler; reading goButton here fetches and caches the button.
        ButtonEventListener.AddFunctionToButton(goButton, OnGoClicked);
    }

    /// <summary>
    /// Baseline state: button hidden, sky greyed, lock icon shown and clicks treated as locked.
    /// </summary>
    private void SetLocked()
    {
        goButton.SetActive(false);
        back.color = Color.gray;
        lockSprite.enabled = true;
        not_available = true;
    }

    /// <summary>
    /// Shows the button without its sprite and hides the lock, yet not_available stays true, so a
    /// click still shows the locked notice; only SetToGo clears it.
    /// </summary>
    private void SetAvailable()
    {
        goButton.SetActive(true);
        goButton.GetComponent<UISprite>().enabled = false;
        back.color = Color.white;
        lockSprite.enabled = false;
        not_available = true;
    }

    private void SetToGo()
    {
        goButton.SetActive(true);
        goButton.GetComponent<UISprite>().enabled = true;
        back.color = Color.white;
        lockSprite.enabled = false;
        not_available = false;
    }

    /// <summary>
    /// True after SetLocked or SetAvailable and false after SetToGo; OnGoClicked checks it before
    /// any target.
    /// </summary>
    private bool not_available;
    /// <summary>
    /// Set while the locked notice animates, so repeated clicks do not start overlapping tweens.
    /// </summary>
    private bool clicking_locked;

    /// <summary>
    /// Checks run in this order: ignore the click during the notice, show the notice when not
    /// available, otherwise open the summon lot, otherwise open the location.
    /// </summary>
    private void OnGoClicked()
    {
        if (clicking_locked)
            return;

        if (not_available)
        {
            clicking_locked = true;


            // The notice text says whether the daily reward window is the reason for the lock.
            lockLabel.text = WindowScriptCore<DailyRewardWindow>.IsInstantiatedAndShown()?
                Localization.instance.Get("#info_location_locked_daily_shown") :
                Localization.instance.Get("#info_location_locked");

            
            Holoville.HOTween.Core.TweenDelegate.TweenCallback completeCallbackLock = () =>
            {
                clicking_locked = false;
                lockLabel.transform.localPosition = new Vector3(0, 0, -1);
            };

            Holoville.HOTween.Core.TweenDelegate.TweenCallback completeCallbackLock2 = () =>
            {
                Holoville.HOTween.HOTween.To(lockLabel, 0.2f, new Holoville.HOTween.TweenParms().Prop("alpha", 0).Delay(0.99f));
            };

            // The label fades in over 0.2 s, and its completion queues a 0.2 s fade out after a
            // 0.99 s delay, ending near 1.39 s. At the same time the label rises to y 60 over 1.4
            // s, after which it returns to its start position and clicks are accepted again.
            Holoville.HOTween.HOTween.To(lockLabel, 0.2f, new Holoville.HOTween.TweenParms().Prop("alpha", 1).OnComplete(completeCallbackLock2));
            Holoville.HOTween.HOTween.To(lockLabel.transform, 1.4f, new Holoville.HOTween.TweenParms().Prop("localPosition", new Vector3(0, 60, -1)).OnComplete(completeCallbackLock));
        }
        else if (lot != null)
        {
            // The delegate reads the lot field when it runs during the one-second fade, not at the
            // moment of the click.
            Common.VoidDelegate d = delegate
            {
                WindowManager.HideWindow(WindowScriptCore<MonsterCompareWindow>.NAME, true);
                ShopWindow.ShowShop(ShopWindow.State.SUMMON, null, lot.summon_window_type);
                if (WindowScriptCore<SetWindow>.IsInstantiatedAndShown())
                {
                    WindowManager.HideWindow(WindowScriptCore<SetWindow>.NAME, true);
                }
                if (WindowScriptCore<BundleWindow>.IsInstantiatedAndShown())
                {
                    WindowScriptCore<BundleWindow>.instance.HideWindow();
                }
                // The shop is opened on its summon page before its list scrolls to this lot's id.
                WindowScriptCore<ShopWindow>.instance.summonWindow.ItemsController.MoveToSummonItem(lot.lot_id);                
            };
            WindowManager.instance.TweenWindowChangeFadeWithDelegate(d, 1f, null);
        }
        else if (location != null)
        {
            // Runs inside the fade: closes the comparison, chest, bundle and backpack windows,
            // opens the map on the right sector type, then reopens the level chooser on this
            // level.
            Common.VoidDelegate d = delegate
            {
                WindowManager.HideWindow(WindowScriptCore<MonsterCompareWindow>.NAME, true);
                if (WindowScriptCore<PremiumChestUnlockWindow>.IsInstantiatedAndShown())
                {
                    WindowManager.HideWindow(WindowScriptCore<PremiumChestUnlockWindow>.NAME, true);
                }
                if (WindowScriptCore<BundleWindow>.IsInstantiatedAndShown())
                {
                    WindowScriptCore<BundleWindow>.instance.HideWindow();
                }
                if (WindowScriptCore<EvolveWindow>.IsInstantiatedAndShown() ||
                    WindowScriptCore<SellWindow>.IsInstantiatedAndShown() ||
                    WindowScriptCore<FuseWindow>.IsInstantiatedAndShown())
                {
                    WindowScriptCore<BackPackWindow>.instance.closeNotFromCompare = false;
                    WindowScriptCore<BackPackWindow>.instance.OnCloseClick();
                }
                WindowManager.ShowWindow(WindowScriptCore<MapWindow>.NAME, null, true, false, false, string.Empty);
                
                // Any sector type string other than the three listed opens the regular sector
                // state.
                switch (location.sector_type)
                {
                    case "CastleSector":
                        MapManager.instance.setNewSectorState(SectorTypeEnum.CastleSector);
                        break;
                    case "EventSector":
                        MapManager.instance.setNewSectorState(SectorTypeEnum.EventSector);
                        break;
                    case "GuildSector":
                        MapManager.instance.setNewSectorState(SectorTypeEnum.GuildSector);
                        break;
                    default:
                        MapManager.instance.setNewSectorState(SectorTypeEnum.Sector);
                        break;
                }
                
                WindowScriptCore<MapWindow>.instance.UpdateRewardCount();
                MapManager.instance.JumpToSector(location.sector_id, -1);

                LocationData locationData = location.GetThisLocation();
                // Level ids count from one and the index counts from zero, so level_id 3 selects
                // index 2.
                locationData.current_level_index = location.level_id - 1;
                
                // Any open level chooser is hidden first, then shown again for the chosen location
                // with fromArmy reset.
                WindowManager.HideWindow(WindowScriptCore<ChooseLevelWindow>.NAME, true);
                ChooseLevelWindow.fromArmy = false;
                ChooseLevelWindow.ShowChooseLevel(locationData, false, false, true);
                if (WindowScriptCore<SetWindow>.IsInstantiatedAndShown())
                {
                    WindowManager.HideWindow(WindowScriptCore<SetWindow>.NAME, true);
                }
            };
            WindowManager.instance.TweenWindowChangeFadeWithDelegate(d, 1f, null);
        }
    }
}
