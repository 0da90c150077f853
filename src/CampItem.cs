/*
 * Defines a consumable camp item that is built from one data-table row and applied to the player's
 * army or resources. The row constructor parses the id, stat name, sprite and value, and marks the
 * value as a percentage when it contains "%". UseCampItem routes by item type to a private effect
 * method, and each effect calls FieldArmyController, UserDataStorage and SoundManager. The title
 * and description are localized by id.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class CampItem
{
    public enum CampItemType
    {
        NO = 0,
        HP = 1,
        ATTACK = 2,
        DEFENCE = 3,
        SPEED = 4,
        REGEN = 5,
        EXP = 6,
        ENERGY = 7,
        RAGE = 8,
    }

    static Dictionary<string, int> procent_colomns;
    static Dictionary<string, int> int_colomns;

    public int id;
    public CampItemType itemType;
    public bool is_procent;
    public float itemValue;
    public string item_sprite;


    public CampItem()
    {
    }

    /// <summary>
    /// Column names are matched exactly and unknown columns are ignored, so column order does not
    /// matter. A missing or non-numeric "id" cell makes int.Parse throw. A missing "stat" column
    /// leaves itemType at its default NO.
    /// </summary>
    public CampItem(MyDataRow row)
    {
        for (int i = 0; i < row.ItemArray.Length; i++)
        {
            string column = row.Columns[i];
            string item_str = row.ItemArray[i] != null ? row.ItemArray[i].ToString() : string.Empty;

            switch (column)
            {
                case "id":
                    id = int.Parse(item_str);
                    break;
                case "stat":
                    itemType = CampItem.GetCampItemType(item_str);
                    break;
                case "item_sprite":
                    item_sprite = item_str;
                    break;
                case "value":
                        // The percent flag comes from the raw text before conversion, so both "25"
                        // and "25%" reach ValueToFloat but only the second sets is_procent.
                        is_procent = item_str.Contains("%");
                        itemValue = MyUtil.ValueToFloat(item_str);
                    break;
            }
        }
    }

    public string GetTitle()
    {
        return Localization.instance.Get("#camp_item_title_" + id);
    }

    public string GetDescription()
    {
        string text = Localization.instance.Get("#camp_item_descr_" + id);
        string value_str = MyUtil.FloatToStr(itemValue);
        // Every "%val%" in the localized text is replaced by the formatted itemValue.
        text = text.Replace("%val%", value_str);
        return text;
    }

    public void UseCampItem()
    {
        // Type NO, or any unlisted value, matches no case, so the item has no effect.
        switch (itemType)
        {
            case CampItemType.ENERGY:
            case CampItemType.RAGE:
                Fill();
                break;

            case CampItemType.HP:
                Heal();
                break;

            case CampItemType.ATTACK:
            case CampItemType.DEFENCE:
            case CampItemType.SPEED:
            case CampItemType.REGEN:
                StatBoost();
                break;

            case CampItemType.EXP:
                AddExp();
                break;
        }
    }

    #region PRIVATE

    void Fill()
    {
        float fill_value = 0;
        switch (itemType)
        {
            case CampItemType.ENERGY:
                SoundManager.Play("fight_energy");
                // A percentage value scales the maximum, while a flat value is added as is. For
                // example, itemValue 0.5 with MaxEnergy 40 adds 20 energy.
                fill_value = is_procent ? itemValue * UserDataStorage.MaxEnergy : itemValue;
                UserDataStorage.Energy += fill_value;
                break;

            case CampItemType.RAGE:
                SoundManager.Play("fight_rage");
                fill_value = is_procent ? itemValue * UserDataStorage.MaxRage : itemValue;
                UserDataStorage.Rage += fill_value;
                break;
        }
    }

    void Heal()
    {
        // The percent flag is passed along, so FieldArmyController decides how itemValue is
        // applied to each friendly unit.
        FieldArmyController.instance.HealAllArmy(SkillData.ModifierType.FRIENDS, itemValue, is_procent);
        SoundManager.Play("fight_heal");
    }

    void StatBoost()
    {
        // These defaults remain only for a type outside the four boost cases, which UseCampItem
        // never sends here.
        ItemData.ParameterType param = ItemData.ParameterType.NO_PARAMETER;
        string sound = string.Empty;
        switch (itemType)
        {
            case CampItemType.ATTACK:
                param = ItemData.ParameterType.ATTACK;
                sound = "fight_atk";
                break;

            case CampItemType.DEFENCE:
                param = ItemData.ParameterType.DEFENCE;
                sound = "fight_def";
                break;

            case CampItemType.REGEN:
                param = ItemData.ParameterType.REGEN;
                sound = "fight_regen";
                break;

            case CampItemType.SPEED:
                param = ItemData.ParameterType.SPEED;
                sound = "fight_speed";
                break;
        }
        // Each dictionary holds one entry keyed by the same parameter, pairing the boost amount
        // with its percent flag.
        Dictionary<ItemData.ParameterType, float> values = new Dictionary<ItemData.ParameterType, float>();
        values.Add(param, itemValue);
        Dictionary<ItemData.ParameterType, bool> is_procents = new Dictionary<ItemData.ParameterType, bool>();
        is_procents.Add(param, is_procent);
        FieldArmyController.instance.BoostAllArmy(SkillData.ModifierType.FRIENDS, values, is_procents);
        SoundManager.Play(sound);
    }

    /// <summary>
    /// Добавление экспы 
    /// </summary>
    void AddExp()
    {
        // The cast truncates, so a value of 12.9 grants 12 exp.
        FieldArmyController.instance.ApplyExpForAll((int)itemValue);
        // New levels are shown only after exp has been applied, so any level-ups from this item
        // are included.
        FieldArmyController.instance.ShowAllFieldNewLevels();
    }

    static CampItemType GetCampItemType(string type_str)
    {
        CampItemType t = CampItemType.NO;
        // Matching is exact and case-sensitive. Any other string, including empty, yields NO.
        switch (type_str)
        {
            case "hp":
                t = CampItemType.HP;
                break;

            case "attack":
                t = CampItemType.ATTACK;
                break;

            case "defence":
                t = CampItemType.DEFENCE;
                break;

            case "speed":
                t = CampItemType.SPEED;
                break;

            case "regen":
                t = CampItemType.REGEN;
                break;

            case "exp":
                t = CampItemType.EXP;
                break;

            case "energy":
                t = CampItemType.ENERGY;
                break;

            case "rage":
                t = CampItemType.RAGE;
                break;
        }
        return t;
    }
    #endregion
}
