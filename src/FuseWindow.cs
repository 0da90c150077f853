/*
 * Runs the fuse panel beside the backpack. The target place and five fuse places hold monsters
 * taken out of the backpack, and emptying a place puts its monster back. Every change of the
 * places ends in UpdateLabels, which shows the experience the fuse would give and switches between
 * the fuse and back buttons. OnFuseClick spends the fed monsters on the target, saves the profile
 * and opens the monster info window. DisableSlide then locks the places until
 * OnFuseTweensFinished, and HideFuse returns everything still placed to the backpack.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fusing beside the backpack: the first monster chosen is the target, the next ones fill the
/// fuse places. Fusing gives the target the fed monsters' fuse experience (and their orbs); the
/// fed monsters are gone. Monsters in the window are out of the backpack until it closes.
/// </summary>
public class FuseWindow : WindowScriptCore<FuseWindow>
{
    const int PLACES_COUNT = 5;

    /// <summary>
    /// True from a fuse until its experience tweens in the monster info window end.
    /// </summary>
    public bool DisableSlide { get; private set; }

    /// <summary>
    /// Looked up once from "TargetPlace/Monster" and cached.
    /// </summary>
    Monster _Target_Monster;
    public Monster Target_Monster
    {
        get
        {
            if (_Target_Monster == null)
                _Target_Monster = transform.Find("TargetPlace/Monster").GetComponent<Monster>();
            return _Target_Monster;
        }
    }

    /// <summary>
    /// Built once, in order, from FusePlace_1 ... FusePlace_5; a new free monster always goes to
    /// the first empty entry.
    /// </summary>
    List<Monster> _Places;
    List<Monster> Places
    {
        get
        {
            if (_Places == null)
            {
                _Places = new List<Monster>();
                for (int i = 1; i <= PLACES_COUNT; i++)
                    _Places.Add(transform.Find("FusePlaces/FusePlace_" + i + "/Monster").GetComponent<Monster>());
            }
            return _Places;
        }
    }

    GameObject PlacesGO { get { return transform.Find("FusePlaces").gameObject; } }
    GameObject FuseButton { get { return transform.Find("FuseButton").gameObject; } }
    GameObject BackButton { get { return transform.Find("BackButton").gameObject; } }
    UILabel Exp_TF { get { return transform.Find("Exp_TF").GetComponent<UILabel>(); } }

    /// <summary>
    /// The emptiness test every member here relies on: a place with no Data, or with a monster_id
    /// of zero or less, counts as empty.
    /// </summary>
    static bool Filled(Monster place)
    {
        return place.Data != null && place.Data.monster_id > 0;
    }

    public bool HasFuseTarget { get { return Filled(Target_Monster); } }

    public List<int> placesRealIds { get { return FedMonsters.ConvertAll(x => x.real_id); } }

    /// <summary>
    /// A new list on each call, holding only the filled places in place order, so gaps between
    /// filled places are skipped.
    /// </summary>
    List<MonsterData> FedMonsters { get { return Places.FindAll(Filled).ConvertAll(x => x.Data); } }

    public List<MonsterData> AllFuseMonsters
    {
        get
        {
            // FedMonsters returns a fresh list, so inserting the target at index 0 changes no
            // place; with no target the list holds only the fed monsters.
            List<MonsterData> all = FedMonsters;
            if (HasFuseTarget)
                all.Insert(0, Target_Monster.Data);
            return all;
        }
    }

    void Start()
    {
        ButtonEventListener.AddFunctionToButton(FuseButton, OnFuseClick);
        ButtonEventListener.AddFunctionToButton(BackButton, delegate { BackPackWindow.instance.OnCloseClick(); });
        ButtonEventListener.AddFunctionToButton(transform.Find("TargetPlace").gameObject, delegate { OnTargetClick(true); });
        for (int i = 0; i < PLACES_COUNT; i++)
        {
            // Declared inside the loop, so each click handler keeps its own place rather than the
            // last one.
            Monster place = Places[i];
            ButtonEventListener.AddFunctionToButton(place.transform.parent.gameObject, delegate { OnPlaceClick(place); });
        }
    }

    public override void Resize()
    {
        base.Resize();
        // After the base resize, the window is pinned 152 units right of the screen's left edge.
        transform.position = new Vector3(Initializer.instance.LeftScreenPos() + 152, transform.position.y, transform.position.z);
    }

    /// <summary>
    /// The army goes into the backpack while the window opens; monster (if any) becomes the target.
    /// </summary>
    public void ShowFuse(MonsterData monster)
    {
        // The army is put into the backpack before the window opens; the callback that ShowWindow
        // is given puts it back first and only then offers the preselected monster.
        BackpackUnitsController.instance.PlaceArmyToBackpack(false);
        Common.VoidDelegate callback = () =>
        {
            BackpackUnitsController.instance.RestoreArmyFromBackpack(false);
            if (monster != null)
                CheckForFuseMonster(monster);
            BackPackWindow.instance.ShowByFilter(BackPackFilterController.FilterType.ALL, showEvoMonsters: false);
            MoveMonstersController.SetMoveMode(MoveMonstersController.MoveMode.FUSE_EVOLVE_SELL_MODE);
        };
        WindowManager.HideWindow(TeamPanelWindow.NAME);
        WindowManager.ShowWindow(NAME, callback);
        BackPackWindow.instance.SetButonsPanels(BackPackWindow.State.FUSE);
        UpdateLabels();
    }

    /// <summary>
    /// Every monster in the window goes back to the backpack.
    /// </summary>
    public void HideFuse(bool showTeampanel)
    {
        // Emptying with the backpack flag returns every held monster, and clearing DisableSlide
        // stops a pending tween end from redrawing the backpack for a closed window.
        EmptyAll();
        DisableSlide = false;
        MoveMonstersController.SetCosenMonster(null);
        BackPackWindow.instance.SetButonsPanels(BackPackWindow.State.BACKPACK);
        if (showTeampanel)
            WindowManager.ShowWindow(TeamPanelWindow.NAME);
        WindowManager.HideWindow(NAME);
        MoveMonstersController.SetMoveMode(MoveMonstersController.MoveMode.CAN_MOVE);
    }

    public void setMonstersState(bool state)
    {
        PlacesGO.SetActive(state);
        // The target is only shown when the places are and a target is set.
        Target_Monster.gameObject.SetActive(state && HasFuseTarget);
    }

    /// <summary>
    /// A chosen backpack monster: the target first, then food for it (never the warlord).
    /// </summary>
    public void CheckForFuseMonster(MonsterData monster)
    {
        // The first monster is taken as the target without the warlord check; only the monsters
        // after it are refused when they are the warlord.
        if (!HasFuseTarget)
        {
            Put(Target_Monster, monster);
        }
        else if (monster.real_id == UserDataStorage.WarlordRealId)
        {
            FlyMessageWindow.instance.showComikaMessage(Localization.instance.Get("#fuse_warlord_descr"));
            return;
        }
        else
        {
            // With places 1 and 2 filled, the monster goes to place 3; with all five filled, a
            // message shows and nothing changes.
            Monster free = Places.Find(x => !Filled(x));
            if (free == null)
            {
                FlyMessageWindow.instance.showComikaMessage(Localization.instance.Get("#no_fuse_place_descr"));
                return;
            }
            Put(free, monster);
        }
        SoundManager.Play("int_monster_select");
        BackPackWindow.instance.ShowCurFilter(false);
        UpdateLabels();
    }

    void Put(Monster place, MonsterData monster)
    {
        place.gameObject.SetActive(true);
        place.Data = monster;
        // The monster stays out of the backpack while it sits in the window.
        UserDataStorage.RemoveMonsterFromBackpack(monster, false);
    }

    void Empty(Monster place, bool toBackpack)
    {
        // With toBackpack false, the monster is dropped and not returned, which is how the fuse
        // spends the fed monsters.
        if (toBackpack && Filled(place))
            UserDataStorage.PlaceMonsterToBackpack(place.Data);
        place.Data = new MonsterData();
        place.gameObject.SetActive(false);
    }

    void EmptyAll()
    {
        foreach (Monster place in Places)
            Empty(place, true);
        Empty(Target_Monster, true);
    }

    /// <summary>
    /// The target and its food go back to the backpack; refresh redraws the backpack.
    /// </summary>
    public void OnTargetClick(bool refresh)
    {
        if (DisableSlide || !HasFuseTarget)
            return;
        // Clearing the target also clears every place, since food has no use without a target.
        EmptyAll();
        if (refresh)
            BackPackWindow.instance.ShowCurFilter(true);
        UpdateLabels();
    }

    void OnPlaceClick(Monster place)
    {
        // Ignored during the fuse lock, on an empty place, or while another window lies over this
        // one.
        if (DisableSlide || !Filled(place) || HasWindowsOverThis())
            return;
        Empty(place, true);
        BackPackWindow.instance.ShowCurFilter(true);
        UpdateLabels();
    }

    int FuseExp()
    {
        int exp = 0;
        foreach (MonsterData fed in FedMonsters)
            exp += fed.GetFuseExp(Target_Monster.Data.race);
        return exp;
    }

    void UpdateLabels()
    {
        int exp = HasFuseTarget ? FuseExp() : 0;
        // With 200, the label reads "+200", the fuse button shows and the back button hides; at 0
        // the label is blank and only back shows.
        Exp_TF.text = exp > 0 ? "+" + exp : string.Empty;
        FuseButton.SetActive(exp > 0);
        BackButton.SetActive(exp == 0);
    }

    void OnFuseClick()
    {
        if (!HasFuseTarget || FedMonsters.Count == 0 || DisableSlide)
            return;
        MonsterData target = Target_Monster.Data;
        List<MonsterData> fed = FedMonsters;
        // A copy of the target with its inborn modifier taken over, so the info window can compare
        // the result with the state before the fuse.
        MonsterData before = target.Clone();
        before.tryGetInbornModificator(target);

        target.Exp += FuseExp();
        target.CheckForNewLevel();
        List<float> addedOrbs = new List<float>();
        foreach (MonsterData m in fed)
        {
            SkillData orb = m.Skills.Find(x => x.skill_type == SkillData.SkillType.Orb);
            if (orb == null)
                continue;
            // Each fed orb adds its first value to the target's modifier. A target with none first
            // gets a GREEN one at 0, so orbs of "0.5" and "1.5" leave 2.0 and addedOrbs holds 0.5
            // and 1.5.
            float added = MyUtil.ParseStringToFloat(orb.Values[0]);
            if (!target.HasInbornModifier)
            {
                target.inbornModificator = new InbornModifierObscured();
                target.inbornModificator.modifierType = ModifierType.GREEN;
                target.inbornModificator.modifier = 0f;
            }
            target.inbornModificator.modifier = target.inbornModificator.modifier + added;
            addedOrbs.Add(added);
        }
        foreach (Monster place in Places)
            Empty(place, false);
        // Receives the negated count of fed monsters, e.g. -3 after three were spent.
        JalviRo.CheckLostAndClonnedMonsters(-fed.Count);

        // the target is in the backpack while the profile is saved, then back in its place
        Empty(Target_Monster, true);
        Dictionary<string, object> par = new Dictionary<string, object>();
        par.Add("target_real_id", target.real_id.ToString());
        // The fed real ids joined by commas, e.g. "12,15".
        par.Add("real_ids", string.Join(",", fed.ConvertAll(x => x.real_id.ToString()).ToArray()));
        JalviRo.ValidateAction(ActionType.Fuse, UserDataStorage.dataobj.user_data, par);
        UserDataStorage.achievements.UnitsFused++;
        UserDataStorage.SaveCurrentUserData();
        Put(Target_Monster, target);

        // Keeps places and the target locked until OnFuseTweensFinished clears it.
        DisableSlide = true;
        SoundManager.Play("int_fuse");
        UpdateLabels();
        MonsterInfoWindow.ShowInfo(target, before, true, "#back", true, false, addedOrbs);
    }

    public static void OnFuseTweensFinished()
    {
        // Does nothing unless a fuse lock is pending; the backpack is redrawn only if the window
        // is still shown.
        if (!IsInstantiated() || !instance.DisableSlide)
            return;
        instance.DisableSlide = false;
        if (instance.isShown)
            BackPackWindow.instance.ShowCurFilter(false);
    }

    public static bool HasUnitsInPlaces()
    {
        // True when the shown window holds a target or any fed monster.
        return IsInstantiatedAndShown() && instance.AllFuseMonsters.Count > 0;
    }
}
