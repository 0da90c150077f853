/*
 * Drives the top HUD bar: a singleton reached through `instance` that finds its child widgets by
 * hierarchy path on first use and caches them in the underscored fields. ResourcesChanged copies
 * player values from UserDataStorage into the labels, energy slider, rage icons and experience
 * bar, and also refreshes the battlefield and energy windows when they are shown. InitAction
 * decides each frame what the centre slot shows: a tournament button, a bundle offer or a
 * top-panel action. Start schedules rescaleBackground after a short delay and wires up the click
 * handlers, while hide and show move the UIAnchor offsets. Static position properties give other
 * code target points on the panel, with screen-corner fallbacks, and the static flags
 * hideOnCreation and bankBlocked let other code change the panel's behaviour.
 */
#region

using System.Collections.Generic;
using static JalviRo;
using Holoville.HOTween;
using UnityEngine;
using Object = UnityEngine.Object;

#endregion

public class TopPanel : MonoBehaviourExt
{
    /// <summary>
    /// Backing field for `instance`; it is filled by the first lookup and reused after that.
    /// </summary>
    private static TopPanel _instance;
    /// <summary>
    /// Read only in Start. When it is true the panel starts hidden with no tween, and Start then
    /// clears it, so it affects only the next panel that is created.
    /// </summary>
    public static bool hideOnCreation;
    /// <summary>
    /// While this is true, OnPlusClick returns early and the bank is not opened.
    /// </summary>
    public static bool bankBlocked;

    /// <summary>
    /// Anchor relativeOffset for the shown state. hide adds (0, 0.15) to push the anchors up, and
    /// isTopPanelHided compares the Top anchor's offset with this value.
    /// </summary>
    public Vector2 startPosition = new Vector2(0, -0.02f);
    /// <summary>
    /// World position captured on the first depthEnabled call. Vector3.zero means it has not been
    /// captured yet, so a panel that really sits at the origin is recaptured on every call.
    /// </summary>
    private Vector3 standartPosition = Vector3.zero;

    /// <summary>
    /// Each underscored widget field is a cache. The matching property fills it on first access
    /// with Transform.Find, and keeps trying on later calls while the lookup returns null.
    /// </summary>
    private Transform __bg;

    private Transform __level;
    private UILabel __levelText;
    private UISprite __levelFill;

    private Transform __energy;
    private UILabel __energyText;
    private UISlider __energySlider;

    private Transform __rage;
    /// <summary>
    /// Rage_1 to Rage_N sprites in order; index i is lit when i is less than the current rage.
    /// </summary>
    private List<UISprite> __rageIcons;


    private Transform __PvP_TournamentTrans;
    private GameObject _PvP_Tournament_Button;
    private UILabel _PvPLabel;
    private UISprite _pvpBack1;
    private UISprite _pvpBack2;
    private UISprite _pvpGlow;

    private Transform __action;
    private UISprite __actionImage;
    private UISprite __actionBack1;
    private UISprite __actionBack2;
    private UISprite __actionBackGlow;
    private UILabel __actionTimer;

    private Transform __gold;
    private UILabel __goldText;

    private Transform __gems;
    private UILabel __gemsText;
    private GameObject __gemsButton;
    private GameObject _MoreButton;

    public static TopPanel instance
    {
        get
        {
            if (_instance == null)
            {
                // The path is resolved from the GUI root, and the object is activated so the panel
                // is live as soon as anyone asks for it.
                _instance = Initializer.GUI_Root.transform.Find("Anchor/Panel/TopPanel").GetComponent<TopPanel>();
                _instance.gameObject.SetActive(true);
            }
            return _instance;
        }
    }


    private Transform _bg
    {
        get { return __bg ?? (__bg = transform.Find("Top/Top_BG")); }
    }

    //---------------------------------------------------------------------
    private Transform _level
    {
        get { return __level ?? (__level = transform.Find("TopLeft/Exp")); }
    }

    private UILabel _levelText
    {
        // Depends on _level. If "TopLeft/Exp" is missing, calling GetComponent on the null
        // transform throws.
        get { return __levelText ?? (__levelText = _level.Find("Level_TF").GetComponent<UILabel>()); }
    }

    private UISprite _levelFill
    {
        get { return __levelFill ?? (__levelFill = _level.Find("Exp_Fill").GetComponent<UISprite>()); }
    }

    //---------------------------------------------------------------------
    private Transform _energy
    {
        get { return __energy ?? (__energy = transform.Find("TopLeft/Energy")); }
    }

    private UILabel _energyText
    {
        get { return __energyText ?? (__energyText = _energy.Find("Energy_TF").GetComponent<UILabel>()); }
    }

    private UISlider _energySlider
    {
        get { return __energySlider ?? (__energySlider = _energy.Find("EnergyBar").GetComponent<UISlider>()); }
    }

    //---------------------------------------------------------------------

    private Transform _rage
    {
        get { return __rage ?? (__rage = transform.Find("TopLeft/Rage")); }
    }

    private List<UISprite> _rageIcons
    {
        get
        {
            // An empty list counts as not built yet, so the list is rebuilt on the next access.
            if (__rageIcons != null && __rageIcons.Count != 0)
            {
                return __rageIcons;
            }
            __rageIcons = new List<UISprite>();
            var container = _rage.Find("Rage_Container");
            for (var i = 0; i < container.childCount; i++)
            {
                // Children are looked up by name, not by child index. For a container with 3
                // children, the names Rage_1, Rage_2 and Rage_3 must all exist; a gap makes Find
                // return null and GetComponent throw.
                __rageIcons.Add(container.Find("Rage_" + (i + 1)).GetComponent<UISprite>());
            }
            return __rageIcons;
        }
    }

    //---------------------------------------------------------------------
    private Transform _PvP_TournamentTrans
    {
        get { return __PvP_TournamentTrans ?? (__PvP_TournamentTrans = transform.Find("Top/PvP_Tournament")); }
    }    
    
    private GameObject PvP_Tournament_Button
    {
        // The button is the PvP_Tournament object itself, so SetActive on it shows or hides the
        // whole tournament group.
        get { return _PvP_Tournament_Button ?? (_PvP_Tournament_Button = _PvP_TournamentTrans.gameObject); }
    }

    private UILabel PvPLabel
    {
        // Resolved by a full path from the panel root, not through _PvP_TournamentTrans.
        get { return _PvPLabel ?? (_PvPLabel = transform.Find("Top/PvP_Tournament/button_label").GetComponent<UILabel>()); }
    }    

    private UISprite pvpBack1
    {
        get { return _pvpBack1 ?? (_pvpBack1 = transform.Find("Top/PvP_Tournament/Background1").GetComponent<UISprite>()); }
    }    
    
    private UISprite pvpBack2
    {
        get { return _pvpBack2 ?? (_pvpBack2 = transform.Find("Top/PvP_Tournament/Background2").GetComponent<UISprite>()); }
    }    
    
    private UISprite pvpGlow
    {
        get { return _pvpGlow ?? (_pvpGlow = transform.Find("Top/PvP_Tournament/glow").GetComponent<UISprite>()); }
    }
    //---------------------------------------------------------------------
    //---------------------------------------------------------------------
    private Transform _action
    {
        get
        {
            if (__action == null)
            {
                __action = transform.Find("Top/Action");
            }
            return __action;
        }
    }

    private UISprite _actionImage
    {
        get
        {
            if (__actionImage == null)
            {
                __actionImage = _action.Find("Image").GetComponent<UISprite>();
            }
            return __actionImage;
        }
    }

    private UISprite _actionBack1
    {
        get
        {
            if (__actionBack1 == null)
            {
                __actionBack1 = _action.Find("Background1").GetComponent<UISprite>();
            }
            return __actionBack1;
        }
    }

    private UISprite _actionBack2
    {
        get
        {
            if (__actionBack2 == null)
            {
                __actionBack2 = _action.Find("Background2").GetComponent<UISprite>();
            }
            return __actionBack2;
        }
    }

    private UISprite _actionBackGlow
    {
        get
        {
            if (__actionBackGlow == null)
            {
                __actionBackGlow = _action.Find("glow").GetComponent<UISprite>();
            }
            return __actionBackGlow;
        }
    }

    private UILabel _actionTimer
    {
        get
        {
            if (__actionTimer == null)
            {
                __actionTimer = _action.Find("Time_TF").GetComponent<UILabel>();
            }
            return __actionTimer;
        }
    }

    //---------------------------------------------------------------------

    private Transform _gold
    {
        get
        {
            if (__gold == null)
            {
                __gold = transform.Find("TopRight/Gold");
            }
            return __gold;
        }
    }

    private UILabel _goldText
    {
        get
        {
            if (__goldText == null)
            {
                __goldText = _gold.Find("Gold_TF").GetComponent<UILabel>();
            }
            return __goldText;
        }
    }

    //---------------------------------------------------------------------
    private Transform _gems
    {
        get
        {
            if (__gems == null)
            {
                __gems = transform.Find("TopRight/Gems");
            }
            return __gems;
        }
    }

    private UILabel _gemsText
    {
        get
        {
            if (__gemsText == null)
            {
                __gemsText = _gems.Find("Gems_TF").GetComponent<UILabel>();
            }
            return __gemsText;
        }
    }

    private GameObject _gemsButton
    {
        get
        {
            if (__gemsButton == null)
            {
                __gemsButton = _gems.Find("PlusGemsButton").gameObject;
            }
            return __gemsButton;
        }
    }

    //---------------------------------------------------------------------

    public static Vector3 moreButtonPosition
    {
        get
        {
            // Target point for effects that fly toward the More button. If the button cannot be
            // reached, it falls back to the screen's top-left corner.
            return instance != null && instance.MoreButton != null
                ? instance.MoreButton.transform.position
                : Initializer.TopLeft.position;
        }
    }

    private GameObject MoreButton
    {
        get
        {
            if (_MoreButton == null)
            {
                _MoreButton = transform.Find("TopLeft/MoreButton").gameObject;
            }
            return _MoreButton;
        }
    }

    public static string getGemsCount()
    {
        // Returns the label text as shown, which is the short-number string from ResourcesChanged
        // and not the raw gem count.
        return instance._gemsText.text;
    }

    public static Vector3 energyBarPosition
    {
        get
        {
            // The energy, rage, gems and experience targets all fall back to the bottom-right
            // corner when their widget is unavailable.
            return instance != null && instance._energy != null
                ? instance._energy.position
                : Initializer.BottomRight.position;
        }
    }

    public static Vector3 rageBarPosition
    {
        get
        {
            return instance != null && instance._rage != null
                ? instance._rage.position
                : Initializer.BottomRight.position;
        }
    }

    public static Vector3 goldBarPosition
    {
        get
        {
            // During a shown single-player battle on any level other than the first, gold flies to
            // the battlefield window's own gold counter instead of the top panel.
            if (WindowScriptCore<BattlefieldWindow>.IsInstantiatedAndShown() && !FieldController.isMultiplayer && UserDataStorage.currentLevel.mapLevel != MapLevelDataObscured.FirstLevel)
            {
                return WindowScriptCore<BattlefieldWindow>.instance.goldPosition;
            }
            if (instance != null && instance._gold != null)
            {
                return instance._gold.position;
            }
            return Initializer.BottomRight.position;
        }
    }

    public static Vector3 gemsBarPosition
    {
        get
        {
            return instance != null && instance._gems != null
                ? instance._gems.position
                : Initializer.BottomRight.position;
        }
    }

    public static Vector3 expBarPosition
    {
        get
        {
            return instance != null && instance._level != null
                ? instance._level.position
                : Initializer.BottomRight.position;
        }
    }


    public static UIFont energyFont
    {
        // Exposes the energy label's font so other code can render text that matches it.
        get { return instance._energyText.font; }
    }


    public void SetDescriptionShowerState(bool state)
    {
        // Disabling these colliders stops taps on the experience, energy and rage widgets, which
        // also blocks their description tooltips and click handlers.
        _level.GetComponent<BoxCollider>().enabled = state;
        _energy.GetComponent<BoxCollider>().enabled = state;
        _rage.GetComponent<BoxCollider>().enabled = state;
    }

    public void ResourcesChanged()
    {
        // Builds the experience tooltip relative to the current level. For example, with the
        // previous threshold 1000, the next 1500 and Exp 1200, %exp% is 200, %maxexp% is 500 and
        // %restexp% is 300.
        _level.GetComponent<DescriptionShower>().tipString =
            Localization.instance.Get("#descr_xp").Replace("%exp%", (UserDataStorage.Exp - UserDataStorage.expForPrevLevel()) + string.Empty)
                                    .Replace("%maxexp%", (UserDataStorage.expForNextLevel() - UserDataStorage.expForPrevLevel()) + string.Empty)
                                    .Replace("%restexp%", (UserDataStorage.expForNextLevel() - UserDataStorage.Exp) + string.Empty);

        double gold = UserDataStorage.Gold;
        double gems = UserDataStorage.Gems;

        // The cast to long drops any fractional part before the value is turned into a short
        // display string.
        var goldFormattedString = MyUtil.GetShortNumberString((long)gold);
        var gemsFormattedString = MyUtil.GetShortNumberString((long)gems);

        _goldText.text = string.Empty + goldFormattedString;
        _gemsText.text = string.Empty + gemsFormattedString;

        if (WindowScriptCore<BattlefieldWindow>.IsInstantiatedAndShown())
        {
            // Lets the battlefield window refresh its own energy display to match the new values.
            WindowScriptCore<BattlefieldWindow>.instance.updateEnergyState();
        }
        if (WindowScriptCore<EnergyWindow>.IsInstantiatedAndShown())
        {
            // Passes the already formatted gems string, so the energy window shows exactly the
            // same text as the panel.
            WindowScriptCore<EnergyWindow>.instance.updateGemsState(_gemsText.text);
        }

        _energyText.text = UserDataStorage.Energy + "/" + UserDataStorage.MaxEnergy;

        // Loops up to the smaller of MaxRage and the icon count. With MaxRage 5, Rage 2 and 5
        // icons, icons 0 and 1 are white and icons 2 to 4 are grey; icons past MaxRage are left as
        // they are.
        for (var i = 0; i < UserDataStorage.MaxRage && i < _rageIcons.Count; i++)
        {
            _rageIcons[i].color = i < UserDataStorage.Rage ? Color.white : new Color(0.32f, 0.32f, 0.32f);
        }

        // Clamped at 1, so energy above the maximum still shows a full bar rather than an
        // overfilled slider.
        _energySlider.sliderValue = Mathf.Min(UserDataStorage.Energy / UserDataStorage.MaxEnergy, 1f);

        // SetExpBar also shows or hides the energy and rage widgets depending on the player's
        // level.
        SetExpBar();

        if (WindowScriptCore<BattlefieldWindow>.IsInstantiatedAndShown())
        {
            WindowScriptCore<BattlefieldWindow>.instance.UpdateGoldLabel();
        }
    }

    public void setEnergyText(string text)
    {
        // The text set here stays only until the next ResourcesChanged rewrites the label.
        _energyText.text = text;
    }


    public void rescaleBackground()
    {
        // Aspect ratios up to 1.5, such as 4:3 (1.33), shrink the panel to 0.9; wider screens such
        // as 16:9 (1.78) keep scale 1.
        var scale = Initializer.instance.GetWorldWidth()/Initializer.instance.GetWorldHeight()<=1.5f ? 0.9f : 1;
        transform.localScale = new Vector3(scale, scale, 1);
        // The width is divided by the panel scale so that after the parent's scaling the
        // background is 40 units wider than the world. For a width of 1024 at scale 0.9, the local
        // width is 1064 / 0.9 ≈ 1182, which renders as 1064.
        _bg.localScale = new Vector3((Initializer.instance.GetWorldWidth() + 40)/scale, _bg.localScale.y, _bg.localScale.z);

        // The first call records every widget's original local position. Later calls first restore
        // the Y values from these records, so calling rescaleBackground again does not add the
        // upward shift a second time.
        if (!topRepositioned)
        {
            topRepositioned = true;
            MoreLocalPosition = MoreButton.transform.localPosition;
            BGLocalPosition = _bg.localPosition;
            RageBarLocalPosition = _rage.localPosition;
            EnergyBarLocalPosition = _energy.localPosition;
            ExpBarLocalPosition = _level.localPosition;
            ActionsLocalPosition = _action.localPosition;
            PvP_TournamentBarLocalPosition = _PvP_TournamentTrans.localPosition;
            gold_TFBarLocalPosition = _gold.localPosition;
            gems_TFBarLocalPosition = _gems.localPosition;
        }

        _bg.localScale = new Vector3(_bg.localScale.x, 110.00f, _bg.localScale.z);
        _bg.localPosition = BGLocalPosition;
        // Only Y is restored from the records; each widget keeps its current X and Z.
        MoreButton.transform.localPosition = new Vector3(MoreButton.transform.localPosition.x, MoreLocalPosition.y,
            MoreButton.transform.localPosition.z);
        _rage.localPosition = new Vector3(_rage.localPosition.x, RageBarLocalPosition.y, _rage.localPosition.z);
        _energy.localPosition = new Vector3(_energy.localPosition.x, EnergyBarLocalPosition.y, _energy.localPosition.z);
        _level.localPosition = new Vector3(_level.localPosition.x, ExpBarLocalPosition.y, _level.localPosition.z);
        _action.localPosition = new Vector3(_action.localPosition.x, ActionsLocalPosition.y, _action.localPosition.z);
        _PvP_TournamentTrans.localPosition = new Vector3(_PvP_TournamentTrans.localPosition.x,
            PvP_TournamentBarLocalPosition.y, _PvP_TournamentTrans.localPosition.z);
        _gold.localPosition = new Vector3(_gold.localPosition.x, gold_TFBarLocalPosition.y, _gold.localPosition.z);
        _gems.localPosition = new Vector3(_gems.localPosition.x, gems_TFBarLocalPosition.y, _gems.localPosition.z);


        // Every widget except the background moves up by this much from its recorded Y. For
        // example, a rage bar recorded at y = -30 ends at -17.6 after each call.
        var yPosAddition = 12.4f;



        // The background ends with height 115 and y fixed at -4, whatever was restored just above.
        _bg.localScale = new Vector3(_bg.localScale.x, 115.00f, _bg.localScale.z);

        _bg.localPosition = new Vector3(_bg.localPosition.x,
            -4f, _bg.localPosition.z);

        // The More button is moved by adding to its already restored position, which gives the
        // same result as the explicit per-axis assignments below.
        MoreButton.transform.localPosition += new Vector3(0, yPosAddition, 0);
        _PvP_TournamentTrans.localPosition = new Vector3(_PvP_TournamentTrans.localPosition.x,
            _PvP_TournamentTrans.localPosition.y + yPosAddition, _PvP_TournamentTrans.localPosition.z);
        _action.localPosition = new Vector3(_action.localPosition.x,
            _action.localPosition.y + yPosAddition, _action.localPosition.z);
        _rage.localPosition = new Vector3(_rage.localPosition.x, _rage.localPosition.y + yPosAddition,
            _rage.localPosition.z);
        _energy.localPosition = new Vector3(_energy.localPosition.x, _energy.localPosition.y + yPosAddition,
            _energy.localPosition.z);
        _level.localPosition = new Vector3(_level.localPosition.x, _level.localPosition.y + yPosAddition,
            _level.localPosition.z);
        _gold.localPosition = new Vector3(_gold.localPosition.x, _gold.localPosition.y + yPosAddition,
            _gold.localPosition.z);

        _gems.localPosition = new Vector3(_gems.localPosition.x, _gems.localPosition.y + yPosAddition,
            _gems.localPosition.z);
    }

    private Vector3 MoreLocalPosition;
    private Vector3 BGLocalPosition;
    private Vector3 RageBarLocalPosition;
    private Vector3 ActionsLocalPosition;
    private Vector3 PvP_TournamentBarLocalPosition;
    private Vector3 EnergyBarLocalPosition;
    private Vector3 ExpBarLocalPosition;
    private Vector3 gold_TFBarLocalPosition;
    private Vector3 gems_TFBarLocalPosition;
    public bool isDepthed;
    public bool isHided;
    private bool topRepositioned;

    public void hide(float time = 1)
    {
        // The flag changes at once, even while the tweens are still running.
        isHided = true;
        if (time > 0)
        {
            // With a positive time, the root, TopLeft and TopRight anchors tween linearly over
            // `time` seconds to the hidden offset.
            HOTween.To(transform.Find("TopLeft").GetComponent<UIAnchor>(), time,
                new TweenParms().Prop("relativeOffset", startPosition + new Vector2(0, 0.15f)).Ease(EaseType.Linear));
            HOTween.To(transform.Find("TopRight").GetComponent<UIAnchor>(), time,
                new TweenParms().Prop("relativeOffset", startPosition + new Vector2(0, 0.15f)).Ease(EaseType.Linear));
            HOTween.To(GetComponent<UIAnchor>(), time,
                new TweenParms().Prop("relativeOffset", startPosition + new Vector2(0, 0.15f)).Ease(EaseType.Linear));
        }
        else
        {
            // With no time, the Top, TopLeft and TopRight anchors jump straight to the hidden
            // offset.
            transform.Find("Top").GetComponent<UIAnchor>().relativeOffset = startPosition + new Vector2(0, 0.15f);

            transform.Find("TopLeft").GetComponent<UIAnchor>().relativeOffset = startPosition + new Vector2(0, 0.15f);
            transform.Find("TopRight").GetComponent<UIAnchor>().relativeOffset = startPosition + new Vector2(0, 0.15f);
        }
    }

    public bool isTopPanelHided()
    {
        // Only the Top anchor is checked, so the result follows whatever last changed Top's
        // offset.
        return transform.Find("Top").GetComponent<UIAnchor>().relativeOffset != startPosition;
    }

    public void show(float time = 1)
    {
        isHided = false;
        if (time > 0)
        {
            // Tweens all four anchors (root, Top, TopLeft and TopRight) back to startPosition.
            HOTween.To(GetComponent<UIAnchor>(), time,
                new TweenParms().Prop("relativeOffset", startPosition).Ease(EaseType.Linear));
            HOTween.To(transform.Find("Top").GetComponent<UIAnchor>(), time,
                new TweenParms().Prop("relativeOffset", startPosition).Ease(EaseType.Linear));
            HOTween.To(transform.Find("TopLeft").GetComponent<UIAnchor>(), time,
                new TweenParms().Prop("relativeOffset", startPosition).Ease(EaseType.Linear));
            HOTween.To(transform.Find("TopRight").GetComponent<UIAnchor>(), time,
                new TweenParms().Prop("relativeOffset", startPosition).Ease(EaseType.Linear));

        }
        else
        {
            transform.Find("Top").GetComponent<UIAnchor>().relativeOffset = startPosition;
            transform.Find("TopLeft").GetComponent<UIAnchor>().relativeOffset = startPosition;
            transform.Find("TopRight").GetComponent<UIAnchor>().relativeOffset = startPosition;
        }
    }

    public void depthEnabled(bool enabled = false)
    {
        // The resting position is captured on the first call, before any depth change moves the
        // panel.
        if (standartPosition == Vector3.zero)
        {
            standartPosition = transform.position;
        }
        // When enabled, z becomes 0; otherwise the captured z is restored. Calling it with no
        // argument restores the normal depth.
        var depthPosition = new Vector3(transform.position.x, transform.position.y,
            enabled ? 0 : standartPosition.z);
        isDepthed = enabled;
        transform.position = depthPosition;
    }

    /// <summary>
    /// The bundle and action chosen for the centre slot are kept between frames and chosen again
    /// only when they go stale.
    /// </summary>
    private ActionData _curAction;
    private BundleData _curBundle;

    public void InitAction()
    {
        // An available PVP or QUEST tournament takes priority over both bundles and actions.
        var tourAvail = UserDataStorage.HasAvailableTournament(TournamentType.PVP) || UserDataStorage.HasAvailableTournament(TournamentType.QUEST);

        if (_curBundle == null || !_curBundle.IsActual())
        {
            // Searched again only when there is no bundle or the cached one is no longer actual;
            // the first actual bundle flagged showOnTop wins.
            _curBundle = BundleDataHelper.GetActualBundleData().Find(x => x.showOnTop);
        }

        if (tourAvail)
        {
            _action.gameObject.SetActive(false);
            PvP_Tournament_Button.SetActive(true);
            // The PVP tournament is preferred, and QUEST is used when there is no actual PVP
            // tournament.
            var tourData = TournamentsDataHelper.GetActualTournament(TournamentType.PVP);

            if(tourData == null)
            {
                tourData = TournamentsDataHelper.GetActualTournament(TournamentType.QUEST);
            }

            PvPLabel.text = tourData.GetName();
            pvpBack1.color = tourData.top_panel_color;
            pvpBack2.color = tourData.top_panel_color;
            pvpGlow.color = tourData.top_panel_color;
        }

        else if (_curBundle != null)
        {
            PvP_Tournament_Button.SetActive(false);
            _action.gameObject.SetActive(true);
            _actionTimer.text = _curBundle.GetSmallFormattedTimeString();
            _actionImage.spriteName = _curBundle.iconSprite;
            // MakePixelPerfect gives the sprite its native size.
            _actionImage.MakePixelPerfect();

            // The scale is then chosen so the larger side becomes 75 while keeping proportions. A
            // 150×100 sprite gives scale 2 and ends at 75×50.
            var scale = Mathf.Max(_actionImage.transform.localScale.x, _actionImage.transform.localScale.y)/75f;

            _actionImage.transform.localScale = new Vector3(_actionImage.transform.localScale.x/scale,
                _actionImage.transform.localScale.y/scale, _actionImage.transform.localScale.z);

            // The bundle icon's X is fixed at -1; actions add their IconShift to this below.
            _actionImage.transform.localPosition = new Vector3(-1, _actionImage.transform.localPosition.y,
                _actionImage.transform.localPosition.z);

            _actionBack1.color = _curBundle.topBackColor;
            _actionBack2.color = _curBundle.topBackColor;
            _actionBackGlow.color = _curBundle.topBackColor;
        }
        else
        {
            PvP_Tournament_Button.SetActive(false);

            // A new action is chosen only when there is none cached, or the cached one is inactive
            // or its binding is unavailable. Otherwise only the timer is refreshed.
            if (_curAction == null || !_curAction.IsActive || !_curAction.IsBindingAvailable)
            {
                // Search order: active, bindable and visible actions from "Bank_Items", then from
                // "Summon_Items", then any active, bindable and visible action, and finally a
                // bindable, visible one even if it is inactive.
                _curAction = ActionDataHelper.GetAllActionDataOfMetatype(ActionData.ActionMetatype.TopPanelAction).Find(
                    x => x.IsActive && x.IsBindingAvailable && x.IsVisible && x.updateSource == "Bank_Items");

                if (_curAction == null)
                {
                    _curAction = ActionDataHelper.GetAllActionDataOfMetatype(ActionData.ActionMetatype.TopPanelAction).Find(
                        x =>
                            x.IsActive && x.IsBindingAvailable && x.IsVisible && x.updateSource == "Summon_Items");
                }

                if (_curAction == null)
                {
                    _curAction = ActionDataHelper.GetAllActionDataOfMetatype(ActionData.ActionMetatype.TopPanelAction).Find(
                        x => x.IsActive && x.IsBindingAvailable && x.IsVisible);
                }

                if (_curAction == null)
                {
                    _curAction = ActionDataHelper.GetAllActionDataOfMetatype(ActionData.ActionMetatype.TopPanelAction).Find(
                        x => x.IsBindingAvailable && x.IsVisible);
                }

                // The action slot is hidden when all four searches find nothing.
                _action.gameObject.SetActive(_curAction != null);
                if (_curAction != null)
                {
                    _actionTimer.text = _curAction.GetShortTimeString();
                    _actionImage.spriteName = _curAction.IconSprite;
                    _actionImage.MakePixelPerfect();

					var scale = Mathf.Max (_actionImage.transform.localScale.x, _actionImage.transform.localScale.y) / 75f;

					_actionImage.transform.localScale = new Vector3 (_actionImage.transform.localScale.x / scale, 
					_actionImage.transform.localScale.y / scale, _actionImage.transform.localScale.z);

					// Same 75-unit fit as the bundle icon, with the action's IconShift added to
					// the -1 X position.
					_actionImage.transform.localPosition = new Vector3(-1 + _curAction.IconShift, _actionImage.transform.localPosition.y,
                        _actionImage.transform.localPosition.z);

                    _actionBack1.color = _curAction.topPanelColor;
                    _actionBack2.color = _curAction.topPanelColor;
                    _actionBackGlow.color = _curAction.topPanelColor;
                }
            }
            else if (_curAction != null)
            {
                // The cached path only keeps the timer text current; the icon and colours were set
                // when the action was chosen.
                _action.gameObject.SetActive(true);
                _actionTimer.text = _curAction.GetShortTimeString();
            }
        }
    }

    //=====================================EVENTS=============================================

    public void OnLocalizationReady()
    {
        // Both this handler and UserLoaded go on only when the other condition is already met, so
        // whichever event arrives second triggers the first full refresh.
        if (UserDataStorage.User_Loaded)
        {
            OnLocalizationAndUserLoaded();
        }
    }

    void Start()
    {
        // Waits 0.05 seconds before rescaling, and reaches the panel through the singleton.
        Common.VoidDelegate rescaler = () => { TopPanel.instance.rescaleBackground(); };
        Initializer.WaitForProcedure(.05f, rescaler);
        // Click handlers are registered once, here in Start.
        ButtonEventListener.AddFunctionToButton(_gemsButton, OnPlusClick);
        ButtonEventListener.AddFunctionToButton(_rage.gameObject, OnRageClick);
        ButtonEventListener.AddFunctionToButton(_energy.gameObject, OnEnergyClick);
        ButtonEventListener.AddFunctionToButton(_action.gameObject, OnActionClicked);
        ButtonEventListener.AddFunctionToButton(MoreButton, onMoreButtonPressed);
        ButtonEventListener.AddFunctionToButton(PvP_Tournament_Button, OnPvPTournamentClick);
        if (hideOnCreation)
        {
            // A time of 0 hides the panel immediately, with no tween.
            hide(0);
        }
        hideOnCreation = false;
    }

    private void UserLoaded()
    {
        if (Localization.LoadedAndReady)
        {
            OnLocalizationAndUserLoaded();
        }
    }

    //------------------------------------------------------------------------------------------

    void Update()
    {
        // Runs InitAction every frame while the user is loaded, the panel is active and play is
        // not on the field, which keeps the offer timer text current.
        if (UserDataStorage.User_Loaded && gameObject.activeInHierarchy && !FieldController.inField)
        {
            InitAction();
        }
    }

    //------------------------------------------------------------------------------------------
    private void OnLocalizationAndUserLoaded()
    {
        // The resources are refreshed before the centre slot is chosen.
        ResourcesChanged();
        InitAction();
    }

    private void SetExpBar()
    {
        // These starting values are overwritten right away by the values from UserDataStorage.
        var curExp = 0;
        var maxExp = 1000;
        var curLevel = 0;

        curExp = (int)(UserDataStorage.Exp - UserDataStorage.expForPrevLevel());
        maxExp = (UserDataStorage.expForNextLevel() - UserDataStorage.expForPrevLevel());
        curLevel = (int)UserDataStorage.Level;

        // The fill is the fraction of the current level completed. With 200 of 500, fillAmount is
        // 0.4.
        var expbarpercent = curExp/(float)maxExp;

        _levelText.text = string.Empty + curLevel;
        _levelFill.fillAmount = expbarpercent;

        // Energy and rage are shown only from level Constants.energy_rank_lock upward.
        _energy.gameObject.SetActive(curLevel >= Constants.energy_rank_lock);
        _rage.gameObject.SetActive(curLevel >= Constants.energy_rank_lock);
    }

    private void OnPlusClick()
    {
        if (bankBlocked)
        {
            return;
        }

        Common.VoidDelegate onPlusClicked = delegate
        {
            // Before the bank shop opens during the faded window change, any NewEnemyWindow
            // monster display is closed.
            if (WindowScriptCore<NewEnemyWindow>.IsInstantiatedAndShown())
            {
                WindowScriptCore<NewEnemyWindow>.instance.HideNewMonster();
            }


            ShopWindow.ShowShop(ShopWindow.State.BANK);
        };
        WindowManager.instance.TweenWindowChangeFadeWithDelegate(onPlusClicked);
    }

    private void onMoreButtonPressed()
    {
        // The More window's show tween starts before the window manager is told to show it.
        WindowScriptCore<MoreWindow>.instance.tweenShow();
        WindowManager.ShowWindow(WindowScriptCore<MoreWindow>.NAME);
    }

    private void OnRageClick()
    {
        if (DescriptionListener.isDescrShown)
        {
            return;
        }
        // True only when LevelCompletedWindow is not shown and its isLevelFinishedShowing flag is
        // false.
        var notAllowToShowEnergy = !WindowScriptCore<LevelCompletedWindow>.IsInstantiatedAndShown() &&
                                   !WindowScriptCore<LevelCompletedWindow>.instance.isLevelFinishedShowing;

        if (UserDataStorage.Rage != UserDataStorage.MaxRage && notAllowToShowEnergy && !TutorialListener.HasShownTutorials)
        {
            // Requests the missing amount of rage. With MaxRage 5 and Rage 3, it asks for 2.
            EnergyWindow.ShowRageWindow((int)(UserDataStorage.MaxRage - UserDataStorage.Rage));
        }
    }

    private void OnEnergyClick()
    {
        if (DescriptionListener.isDescrShown)
        {
            // Ignored while a description tooltip is open, the same as for rage.
            return;
        }
        var notAllowToShowEnergy = !WindowScriptCore<LevelCompletedWindow>.IsInstantiatedAndShown() &&
                                   !WindowScriptCore<LevelCompletedWindow>.instance.isLevelFinishedShowing;

        if (UserDataStorage.Energy < UserDataStorage.MaxEnergy && notAllowToShowEnergy && !TutorialListener.HasShownTutorials)
        {
            // Requests the missing amount of energy. With 7 of 10, it asks for 3.
            EnergyWindow.ShowEnergyWindow((int)(UserDataStorage.MaxEnergy - UserDataStorage.Energy));
        }
    }

    private void OnActionClicked()
    {
        // Because && binds tighter than ||, the click is ignored when the level-completed window
        // is shown, when the level has ended and the battlefield is shown, when capture info is
        // shown, or during the battle phase.
        if (WindowScriptCore<LevelCompletedWindow>.IsInstantiatedAndShown() ||
            FieldController.LevelEnded &&
            WindowScriptCore<BattlefieldWindow>.IsInstantiatedAndShown() || WindowScriptCore<CaptureInfoWindow>.IsInstantiatedAndShown() || FieldController.IsBattlePhase)
        {
            return;
        }

        // The bundle is checked before the action, following the same order InitAction uses.
        if (_curBundle != null)
        {
            Common.VoidDelegate onPlusClick = delegate { WindowScriptCore<BundleWindow>.instance.ShowBundle(_curBundle); };
            WindowManager.instance.TweenWindowChangeFadeWithDelegate(onPlusClick);
        }
        else if (_curAction != null)
        {
            ActionWindow.ShowWindowedAction(_curAction, false);
        }
    }

    private void OnPvPTournamentClick()
    {
        // When a fuse, sell or evolve window is open, the evolve stack is cleared and the backpack
        // is closed before the tournament window opens.
        if (WindowScriptCore<FuseWindow>.IsInstantiatedAndShown() || WindowScriptCore<SellWindow>.IsInstantiatedAndShown() || WindowScriptCore<EvolveWindow>.IsInstantiatedAndShown())
        {
            EvolveWindow.ClearStack();
            WindowScriptCore<BackPackWindow>.instance.OnCloseClick();
        }

        TournamentWindow.ShowTournamentWindow();
    }
}
