/*
 * Switches the player's army between saved presets kept on the NUserData singleton. ActivatePreset
 * first saves the units now in the army, with the warlord's ids, as the entry for cur_preset, and
 * moves every unit to the backpack. It then loads the target preset, rebuilds the warlord at the
 * current warlord's rarity and puts the preset's units back from the backpack. Passing careful
 * keeps both steps from writing to the preset list. ReplaceRealIds rewrites stored unit ids inside
 * the saved presets.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class UserDataArmyModule
{
    /// <summary>
    /// Overwritten on every read of dataobj, so it only holds the last instance returned.
    /// </summary>
    static NUserData _dataobj;

    /// <summary>
    /// Raised as the first step of ActivatePreset and lowered as its last, so it is true only while
    /// a switch runs.
    /// </summary>
    static bool _presetBlock = false;

    public UserDataArmyModule() {}

    public static NUserData dataobj
    {
        get
        {
            // Fetches the singleton on each access rather than relying on the cached field.
            _dataobj = NUserData.GetInstance();
            return _dataobj;
        }
    }

    public static int curPreset
    {
        get { return dataobj.cur_preset; }
        set { dataobj.cur_preset = value; }
    }

    static List<ArmyPresetData> armyPresets
    {
        get { return dataobj.army_presets; }
        set { dataobj.army_presets = value; }
    }

    public static void ActivatePreset(int id, bool careful = false)
    {
        _presetBlock = true;

#region saving current thing
        var legend = UserDataStorage.GetWarlordMonsterData();
        // Copied into a new list so the loop below works on a fixed snapshot while units are moved
        // out of the army.
        var monsters = new List<MonsterData>(UserDataStorage.GetCurrentArmy());
        // In careful mode this stored entry is left untouched and may be null, since nothing below
        // uses it in that mode.
        var currentPreset = armyPresets.Find(x => x.armyNum == curPreset);
        if (!careful)
        {
            // Runs backwards so RemoveAt never shifts an unchecked entry into an index already
            // visited, which drops every duplicate entry for the current preset.
            for (int i = armyPresets.Count-1; i > -1; i--)
            {
                if (armyPresets[i].armyNum == curPreset) armyPresets.RemoveAt(i);
            }

            currentPreset = new ArmyPresetData{ armyNum = curPreset, monsters = new ArmyPresetMonster[monsters.Count] };
        }

        for (var i = 0; i < monsters.Count; i++)
        {
            if (!careful)
            {
                currentPreset.monsters[i] = new ArmyPresetMonster { place = monsters[i].ArmyPlace, realId = monsters[i].real_id };
            }
            // Every unit leaves the army in both modes; only the recording of its slot depends on
            // careful.
            UserDataStorage.RemoveUnitFromArmyToBackpack(monsters[i].ArmyPlace, false);
        }
        if (!careful)
        {
            currentPreset.warlordId = legend.monster_id;
            currentPreset.warlordRealId = legend.real_id;
            armyPresets.Add(currentPreset);
        }
#endregion saving current thing


#region loading new preset
        var newPreset = armyPresets.Find(x => x.armyNum == id);

        // An unknown id yields a preset holding only the warlord at its current place; careful
        // mode uses it without storing it.
        if (newPreset == null)
        {
            newPreset = new ArmyPresetData {armyNum = id, monsters = new ArmyPresetMonster[1] };
            newPreset.monsters[0] = new ArmyPresetMonster {place = legend.ArmyPlace, realId = legend.real_id};
            newPreset.warlordId = legend.monster_id;
            newPreset.warlordRealId = legend.real_id;

            if (!careful) armyPresets.Add(newPreset);
        }

        // selecting & setting up warlord
        MonsterData warlord = MonsterDataHelper.GetMonsterDataById(newPreset.warlordId);
        // Walks the evolution chain toward the current warlord's rarity: backwards through
        // prevEvolveStep when the stored form is rarer, otherwise forward through
        // next_evolve_step. It stops when rarities match, when a step is missing or, going back,
        // at COMMON.
        if (warlord.rarity > legend.rarity)
        {
            while (warlord.rarity != legend.rarity && warlord.rarity > Rarity.COMMON)
            {
                var temp = warlord.prevEvolveStep;
                if (temp == null) break;
                warlord = temp;
            }
        }
        else
        {
            while (warlord.rarity != legend.rarity)
            {
                var temp = MonsterDataHelper.GetMonsterDataById(warlord.next_evolve_step);
                if (temp == null) break;
                warlord = temp;
            }
        }

        warlord.ApplyPlayerSkin();
        warlord.real_id = legend.real_id;
        warlord.Owner = MonsterData.OwnerType.PLAYER;
        warlord.ApplyInbornModifiers(legend.inbornModificator);
        // Exp is copied before CheckForNewLevel so the level is recomputed from the carried-over
        // experience.
        warlord.Exp = legend.Exp;
        warlord.CheckForNewLevel();
        warlord.RecountSetBonuses();
        // Swaps the old warlord entry for the rebuilt one, which keeps the old real_id.
        UserDataStorage.RemoveMonsterFromBackpack(legend);
        UserDataStorage.PlaceMonsterToBackpack(warlord);

        foreach (ArmyPresetMonster mon in newPreset.monsters)
        {
            // -1 is the value ReplaceRealIds writes into duplicate slots, so those entries are
            // skipped here.
            if(mon.realId == -1)
            {
                Debug.LogError("mon.realId == -1" + mon.place);
                continue;
            }

            // The warlord slot is stored under the preset's warlordRealId and is redirected to
            // UserDataStorage.WarlordRealId.
            var realId = mon.realId == newPreset.warlordRealId ? UserDataStorage.WarlordRealId : mon.realId;
            MonsterData monster = UserDataStorage.GetBackPackMonsterByRealId(realId);
            Debug.Log("realId = " + realId + " "+mon.place);
            if (monster != null)
            {
                if (mon.place != new Vector2(-10, -10))
                {
                    // A place of (-10, -10), or any x at or below -5, leaves the unit in the
                    // backpack.
                    if (mon.place.x > -5f)
                    {
                        UserDataStorage.PlaceUnitToArmyFromBackpack(mon.place, monster);
                    }
                }
            }
            else
            {
                Debug.LogError("Monster missing!");
            }
        }
#endregion loading new preset

        // Set only after loading, because the save step above needed the old value.
        curPreset = id;
        UserDataStorage.SortMonstersInBackpack();
        _presetBlock = false;
    }

    // if data compromised, use this function to fix it
    public static void ReplaceRealIds(List<int> fromIds, int toId)
    {
        foreach (ArmyPresetData preset in armyPresets)
        {
            var alreadyReplaced = false;
            foreach (ArmyPresetMonster mon in preset.monsters)
            {
                if (fromIds.Contains(mon.realId))
                {
                    // The first matching slot in each preset gets toId and later matches get -1.
                    // For example, fromIds {5, 7} turns slots [5, 9, 7] into [toId, 9, -1].
                    mon.realId = alreadyReplaced ? -1 : toId;
                    alreadyReplaced = true;
                }
            }
        }
    }
}
