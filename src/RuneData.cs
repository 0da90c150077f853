/*
 * Describes a rune loaded from a data table row. Each known column name sets one field and other
 * columns are ignored. A cell that fails to parse is caught and logged, so the remaining columns
 * still load. The val property applies a booster multiplier from UserDataStorage each time it is
 * read, while getClearVal and Clone work with the stored base value.
 */
using System;
using System.Linq;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class RuneData
{
    public int id;

    public ItemData.ParameterType parameter;

    private float _val;

    public bool isProcent;

    public string sprite;

    public float chance;

    public MapLevelDataObscured startStorylineLevel;
    public MapLevelDataObscured endStorylineLevel;
    
    public string stamp;

    public RuneData()
    { }
    public RuneData(MyDataRow row)
    {
        for (int i = 0; i < row.ItemArray.Length; i++)
        {
            String columnName = row.Columns[i];
            // A null cell becomes an empty string, so the string.Empty checks below also cover
            // missing cells.
            String curAttr = row.ItemArray[i] != null ? row.ItemArray[i].ToString() : string.Empty;
            try
            {
                switch (columnName)
                {
                    case "id":
                        this.id = Convert.ToInt32(curAttr);
                        break;
                    case "parameter":
                        this.parameter = ItemData.GetParameterByString(curAttr);
                        break;
                    case "value":
                        // The setter stores the raw parsed number. isProcent is true whenever the
                        // cell text contains '%'.
                        this.val = MyUtil.ValueToFloat(curAttr);
                        this.isProcent = curAttr.Contains("%");
                        break;
                    case "image":
                        this.sprite = curAttr;
                        break;
                    case "chance":
                        this.chance = MyUtil.ValueToFloat(curAttr);
                        break;
                    case "start_storyline_level":
                        // An empty cell leaves the level null. Otherwise the level is built from
                        // the cell text with "Sector" as its second argument.
                        if (curAttr == string.Empty)
                        {
                            startStorylineLevel = null;
                        }
                        else
                        {
                            startStorylineLevel = new MapLevelDataObscured(curAttr, "Sector");
                        }
                        break;
                    case "end_storyline_level":
                        if (curAttr == string.Empty)
                        {
                            endStorylineLevel = null;
                        }
                        else
                        {
                            endStorylineLevel = new MapLevelDataObscured(curAttr, "Sector");
                        }
                        break;
                    case "stamp":
                        this.stamp = curAttr;
                        break;
                }
            }
            catch
            {
                Debug.LogError("columnName " + columnName + ", curAttr: " + curAttr);
            }
        }
    }
    /// <summary>
    /// The value is multiplied on every read. For example, a stored 0.1 with a rune power
    /// multiplier of 1.5 reads as 0.15. Writing back a value that was read here would store the
    /// boosted number as the new base.
    /// </summary>
    public float val
    {
        get
        {
            return this._val * UserDataStorage.boosterBonuses.getItemsRunePowerByItemName(parameter);
        }
        set
        {
            this._val = value;
        }
    }

    public float getClearVal()
    {
        return this._val;
    }

    /// <summary>
    /// The copy's val is set from _val, so the clone holds the unboosted base and the bonus is
    /// applied again when it is read. startStorylineLevel, endStorylineLevel and stamp keep their
    /// default values in the copy.
    /// </summary>
    public RuneData Clone()
    {
        return new RuneData {
            id = this.id,
            parameter = this.parameter,
            val = this._val,
            isProcent = this.isProcent,
            sprite = this.sprite,
            chance = this.chance
        };
    }
}
