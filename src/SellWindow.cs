/*
 * Runs a sell panel: monsters from the backpack go into numbered slots, their total price is
 * shown, and they are sold in a staggered sequence. Showing the window first stashes the army in
 * the backpack; the callback given to the window manager restores it, may drop a first monster
 * into a slot and sets the fuse/evolve/sell move mode. Hiding returns slotted monsters to the
 * backpack and restores normal moving. Every add or remove recomputes the price label, the hint
 * and which of the sell or back buttons is visible. A sale blocks input, plays slot effects 0.15
 * seconds apart, then commits the sale to storage.
 */
using Holoville.HOTween;
using System.Collections.Generic;
using UnityEngine;

public class SellWindow : WindowScriptCore<SellWindow>
{
    UIImageButton _sellButton;
    UIImageButton _BackButton;
    UILabel _sellButton_TF;

    GameObject _SellPlacesGO;
    UILabel _sellInfo_TF;
    UILabel _price_TF;

    /// <summary>
    /// The sellButton getter fills these on first access, which Start already triggers, so
    /// SetSellButtonEnabled can swap back from the disabled sprite.
    /// </summary>
    string normal_sprite = string.Empty;
    string hover_sprite = string.Empty;
    string pressed_sprite = string.Empty;
    string disabled_sprite = string.Empty;
    /// <summary>
    /// Filled by the sellButton_TF getter with the label's own colour, restored when the button is
    /// enabled again.
    /// </summary>
    Color sellLabelColor = Color.white;

    /// <summary>
    /// Static so other code can ask SellInProgress() without an instance; set at the start of Sell
    /// and cleared only in its final delayed callback.
    /// </summary>
    static bool _SellInProgress = false;

    /// <summary>
    /// This and the accessors below look their child up by path on first use and cache the result.
    /// </summary>
    UIImageButton sellButton
    {
        get
        {
            if (_sellButton == null)
            {
                _sellButton = transform.Find("SellButton").GetComponent<UIImageButton>();
                normal_sprite = _sellButton.normalSprite;
                hover_sprite = _sellButton.hoverSprite;
                pressed_sprite = _sellButton.pressedSprite;
                disabled_sprite = _sellButton.disabledSprite;
            }
            return _sellButton;
        }
    }
    UIImageButton BackButton
    {
        get
        {
            if (_BackButton == null)
                _BackButton = transform.Find("BackButton").GetComponent<UIImageButton>();
            return _BackButton;
        }
    }
    UILabel sellButton_TF
    {
        get
        {
            if (_sellButton_TF == null)
            {
                _sellButton_TF = transform.Find("SellButton/Label").GetComponent<UILabel>();
                sellLabelColor = _sellButton_TF.color;
            }
            return _sellButton_TF;
        }
    }

    GameObject SellPlacesGO
    {
        get
        {
            if (_SellPlacesGO == null)
                _SellPlacesGO = transform.Find("SellPlaces").gameObject;
            return _SellPlacesGO;
        }
    }
    UILabel sellInfo_TF
    {
        get
        {
            if (_sellInfo_TF == null)
                _sellInfo_TF = transform.Find("SellInfo_Tf").GetComponent<UILabel>();
            return _sellInfo_TF;
        }
    }
    UILabel price_TF
    {
        get
        {
            if (_price_TF == null)
                _price_TF = transform.Find("Price_TF").GetComponent<UILabel>();

            return _price_TF;
        }
    }

    List<SellPlace> _SellPlaces;
    List<SellPlace> SellPlaces
    {
        get
        {
            // The list is rebuilt when empty as well as when null, so a window with no slot
            // children rescans on every read.
            if (_SellPlaces == null || _SellPlaces.Count == 0)
            {
                _SellPlaces = new List<SellPlace>();
                Transform _sellPlacesTransform = transform.Find("SellPlaces");
                for (int ind = 0; ind < _sellPlacesTransform.childCount; ++ind)
                {
                    // Index 0 maps to "SellPlace_1", so list order follows the name numbers rather
                    // than hierarchy order; with 3 children the names looked up are SellPlace_1 to
                    // SellPlace_3.
                    SellPlace sellPlace = _sellPlacesTransform.Find("SellPlace_" + (ind + 1).ToString()).GetComponent<SellPlace>();
                    _SellPlaces.Add(sellPlace);
                }
            }
            return _SellPlaces;
        }
    }

    public List<int> sellMonstersRealIds
    {
        get
        {
            // Empty slots are skipped, so ids come back in slot order for occupied slots only.
            return SellPlaces.FindAll(x => x.HasMonster).ConvertAll(x => x.Monster_Pic.Data.real_id);
        }
    }

    public List<MonsterData> AllSellMonsters
    {
        get
        {
            List<MonsterData> allMonsters = new List<MonsterData>();
            foreach (SellPlace sell_place in SellPlaces)
            {
                if (sell_place.HasMonster)
                {
                    allMonsters.Add(sell_place.Monster_Pic.Data);
                }
            }
            return allMonsters;
        }
    }

    void Start()
    {
        ButtonEventListener.AddFunctionToButton(sellButton.gameObject, OnSellClick);
        ButtonEventListener.AddFunctionToButton(BackButton.gameObject, OnBackClick);
    }

    public override void Resize()
    {
        base.Resize();
        // Pins the window 152 units right of the left screen edge, keeping its y and z.
        transform.position = new Vector3(Initializer.instance.LeftScreenPos() + 152, transform.position.y, transform.position.z);
    }

    public void ShowSellWindow(MonsterData _monster)
    {
        TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.SELL_WINDOW_OPENED);

        // The army is moved to the backpack before showing; the callback below moves it back.
        BackpackUnitsController.instance.PlaceArmyToBackpack(false);

        // Handed to WindowManager.ShowWindow, so it runs when that call invokes it, not inline
        // here.
        Common.VoidDelegate callback = () =>
        {
            BackpackUnitsController.instance.RestoreArmyFromBackpack(false);
            if (_monster != null)
                AddSellMonster(_monster);
            BackPackWindow.instance.ShowByFilter(BackPackFilterController.FilterType.ALL);
            MoveMonstersController.SetMoveMode(MoveMonstersController.MoveMode.FUSE_EVOLVE_SELL_MODE);
        };
        WindowManager.HideWindow(TeamPanelWindow.NAME);
        WindowManager.ShowWindow(NAME, callback);
        // Refreshes labels now, while slots are still empty; AddSellMonster in the callback
        // refreshes them again.
        UpdateLabelsAndObjects();

        BackPackWindow.instance.SetButonsPanels(BackPackWindow.instance.curButtonState);
    }

    public void HideSellWindow(bool showTeampanel=true)
    {
        TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.SELL_WINDOW_CLOSED);

        // Slots are emptied through RemoveSellMonster first so their monsters return to the
        // backpack before the window hides.
        EmptySellPlaces();

        MoveMonstersController.SetCosenMonster(null);

        BackPackWindow.instance.SetButonsPanels(BackPackWindow.State.BACKPACK);
        if(showTeampanel)
            WindowManager.ShowWindow(TeamPanelWindow.NAME);
        WindowManager.HideWindow(NAME);
        MoveMonstersController.SetMoveMode(MoveMonstersController.MoveMode.CAN_MOVE);
    }

    public override void Show()
    {
        // Starts a fresh new-monster id list each time the window shows.
        UserDataStorage.newMonsterID = new List<int>();

        base.Show();

        sellInfo_TF.text = Localization.instance.Get("#sell_hint_monster");

        setMonstersState(true);
        // Clears slot contents directly with Empty, without RemoveSellMonster, so no monster is
        // placed back in the backpack here.
        foreach (SellPlace sell_place in SellPlaces)
            sell_place.Empty();
    }

    public void setMonstersState(bool state)
    {
        SellPlacesGO.SetActive(state);
    }

    public void AddSellMonster(MonsterData _monster)
    {
        // Takes the first free slot in list order; when every slot is full a message is shown
        // instead, and labels refresh in both cases.
        SellPlace freePlace = SellPlaces.Find(s_place => !s_place.HasMonster);
        if (freePlace != null)
        {
            freePlace.InitSellPlace(_monster);
            BackPackWindow.instance.ShowCurFilter(false);

            SoundManager.Play("int_monster_select");
        }
        else
        {
            FlyMessageWindow.instance.showComikaMessage(Localization.instance.Get("#no_sell_place_descr"));
        }
        UpdateLabelsAndObjects();
    }

    /// <summary>
    /// EmptySellPlaces passes update false so the backpack view and labels are not refreshed once
    /// per monster.
    /// </summary>
    public void RemoveSellMonster(MonsterData _monster, bool update = true)
    {
        UserDataStorage.PlaceMonsterToBackpack(_monster);
        if (update)
        {
            BackPackWindow.instance.ShowCurFilter(true);
            UpdateLabelsAndObjects();
        }
    }

    void EmptySellPlaces()
    {
        foreach (SellPlace sell_place in SellPlaces)
        {
            if (sell_place.HasMonster)
            {
                RemoveSellMonster(sell_place.Monster_Pic.Data, false);
                sell_place.Empty();
            }
        }
    }

    public void CheckForSellMonster(MonsterData monster)
    {
        AddSellMonster(monster);
    }

    void UpdateLabelsAndObjects()
    {
        int sellPrice = GetSellPrice();
        // True when no slot holds a monster.
        bool noMonsters = SellPlaces.Find(s_place => s_place.HasMonster) == null;

        price_TF.text = "+" + sellPrice.ToString() + "[coin]";
        // A total of 0 hides the price label; the hint is shown only while every slot is empty.
        price_TF.enabled = sellPrice > 0;
        sellInfo_TF.enabled = noMonsters;

        // The sell button is shown only with at least one slotted monster; otherwise the back
        // button replaces it.
        SetSellButtonEnabled(!noMonsters);
    }

    void SetSellButtonEnabled(bool _enable)
    {
        sellButton.normalSprite = _enable ? normal_sprite : disabled_sprite;
        sellButton.hoverSprite = _enable ? hover_sprite : disabled_sprite;
        sellButton.pressedSprite = _enable ? pressed_sprite : disabled_sprite;

        sellButton.UpdateImage();

        sellButton_TF.color = _enable ? sellLabelColor : MyUtil.LIGHT_GREY;

        // Disabling hides the button entirely, in addition to the disabled sprites and grey label.
        sellButton.gameObject.SetActive(_enable);

        BackButton.gameObject.SetActive(!_enable);
    }

    int GetSellPrice()
    {
        int cost = 0;
        foreach (SellPlace sell_plc in SellPlaces)
        {
            if (sell_plc.HasMonster)
                cost += sell_plc.Monster_Pic.Data.GetSellPrice();
        }
        // Prices are summed first, then scaled and truncated by the cast: prices 100 and 55 with a
        // modifier of 0.5 give 155 * 0.5 = 77.5, returned as 77.
        return (int)(cost * Constants.sell_price_modifier);
    }

    void OnBackClick()
    {
        BackPackWindow.instance.OnCloseClick();
    }

    void OnSellClick()
    {
        bool noMonsters = SellPlaces.Find(s_place => s_place.HasMonster) == null;
        if (noMonsters)
        {
            // Kills any running tween on the hint so repeated clicks restart the blink from white.
            HOTween.Kill(sellInfo_TF);
            sellInfo_TF.color = Color.white;
            var endColor = Color.red;

            var c = new Holoville.HOTween.Core.TweenDelegate.TweenCallback(() =>
            {
                HOTween.To(sellInfo_TF, 0.25f, new TweenParms().Prop("color", Color.white).Ease(EaseType.EaseInCubic));
            });
            //blink

            HOTween.To(sellInfo_TF, 0.25f, new TweenParms().Prop("color", endColor).Ease(EaseType.EaseInCubic).OnComplete(c));
        }
        else
        {
            SoundManager.Play("int_sell");
            Sell();
        }
    }

    void Sell()
    {
        _SellInProgress = true;

        ButtonListener.SetAllButtonsInteractive(false);
        BackpackUnitsController.instance.SetBuySlotRowBlocked(true);
        List<MonsterData> sell_monsters = new List<MonsterData>();
        int ind = 0;
        // ind counts only occupied slots, so delays stay packed: monsters in slots 1 and 3 get
        // delays of 0 s and 0.15 s.
        for (int sPlaceInd = 0; sPlaceInd < SellPlaces.Count; ++sPlaceInd)
        {
            SellPlace s_place = SellPlaces[sPlaceInd];
            if (s_place.HasMonster)
            {
                // Each monster goes back to the backpack before the batch sale is committed in the
                // final callback.
                UserDataStorage.PlaceMonsterToBackpack(s_place.Monster_Pic.Data);
                sell_monsters.Add(s_place.Monster_Pic.Data);
                Common.VoidDelegate callback = () =>
                {
                    s_place.ShowSellEffect();
                    s_place.Empty();
                };
                Initializer.WaitForProcedure(ind * 0.15f, callback);

                ind++;
            }
        }

        // Sell and move actions stay off until the final callback re-enables them together with
        // all buttons.
        MonsterActionBehaviour<SellBehaviour>.instance.SetActionAllowed(false);
        MonsterActionBehaviour<MoveBehaviour>.instance.SetActionAllowed(false);
        Common.VoidDelegate callback_proc = () =>
        {
            _SellInProgress = false;

            ButtonListener.SetAllButtonsInteractive(true);
            MonsterActionBehaviour<SellBehaviour>.instance.SetActionAllowed(true);
            MonsterActionBehaviour<MoveBehaviour>.instance.SetActionAllowed(true);

            // Storage sees the sale only here, after every slot effect has been scheduled to
            // finish.
            UserDataStorage.SellMonsters(sell_monsters);
            UpdateLabelsAndObjects();
            BackpackUnitsController.instance.SetBuySlotRowBlocked(false);

            BackPackWindow.instance.SetButonsPanels(BackPackWindow.instance.curButtonState);
        };
        // Runs one step after the last effect: with 2 monsters the effects fire at 0 s and 0.15 s
        // and this at 0.45 s; with none it still runs at 0.15 s.
        Initializer.WaitForProcedure((ind + 1) * 0.15f, callback_proc);
    }

    public static bool SellInProgress()
    {
        return _SellInProgress;
    }

    public static bool HasUnitsInPlaces()
    {
        // Returns false unless the window exists, and also when it exists but is not shown.
        if (!IsInstantiated())
            return false;

        bool hasUnitsInPlaces = false;
        if (IsInstantiatedAndShown())
        {
            foreach (SellPlace places in instance.SellPlaces)
            {
                if(places.HasMonster)
                {
                    hasUnitsInPlaces = true;
                    break;
                }
            }
        }
        return hasUnitsInPlaces;
    }

    /// <summary>
    /// Reports true when any shown window other than the backpack has a smaller local z than this
    /// one, treating a smaller z as lying in front.
    /// </summary>
    public override bool HasWindowsOverThis()
    {
        var deep = transform.localPosition.z;
        foreach (var w in WindowManager.instance.windows)
        {
            var isShown = w.Value.isShown;
            var finDeep = w.Value.transform.localPosition.z;
            if ((isShown) && (deep > finDeep) && (w.Key != BackPackWindow.NAME))
            {
                return true;
            }
        }
        return false;
    }
}
