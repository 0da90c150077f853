/*
 * Defines a consumable item read from a data-table row, together with the battle effects it
 * applies when used. Per-player state (count, unlock, buy multiplier, battle slot and gems spent)
 * lives in an obscured save object behind pass-through properties, while table values are plain
 * fields. Value and both prices are scaled on read by booster bonuses looked up by item_name_id.
 * UseItem consumes the item through UserDataStorage, wraps the caller's callback and dispatches on
 * Type to the private effect methods. Several of those run the callback first and apply the effect
 * after a 0.1 second wait. ApplySaveData attaches saved state to the item found by id.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ItemData
{
    public enum ItemType { NO_TYPE, FILL, HEAL, LIGHTNING, STAT_BOOST, RESURRECT, CAPTURE }; //lightning убирает всех существ со стороны игрока
    public enum ParameterType { NO_PARAMETER, ENERGY, RAGE, ATTACK, DEFENCE, SPEED, HP, REGEN, MAX_HP};

    /// <summary>
    /// Replaced as a whole by the row constructor and by ApplySaveData. The pass-through properties
    /// below read and write whichever object is assigned here.
    /// </summary>
    public ItemSaveDataObscured SaveData = new ItemSaveDataObscured();

    public int item_id
    {
        get { return SaveData.item_id; }
        set { SaveData.item_id = value; }
    } //static id предмета

    public int item_sort_id;

    public ItemType Type; //тип заклинания HEAL/STAT_BOOST
    public SkillData.ModifierType Target; //цель влияния заклинания ALIVE_GROUND/ALIVE_WATER/ALIVE_AIR/ALIVE

    /// <summary>
    /// Raw table value; a percent is kept as a fraction, so 25% is stored as 0.25. Read it through
    /// Value for the boosted number or getClearVal for the raw one.
    /// </summary>
    private float _Value; //величина влияния заклинания power/profit/chance/change

    public string itemImage1 = string.Empty;
    public string itemImage2 = string.Empty;
    public string itemImage3 = string.Empty;

    public ParameterType parameter;

    public bool isUnlocked
    {
        get { return SaveData.isUnlocked; }
        set { SaveData.isUnlocked = value; }
    }
    public int buyMultiplier
    {
        get { return SaveData.buyMultiplier; }
        set{ SaveData.buyMultiplier = value;}
    }
    public int count
    {
        get { return SaveData.count; }
        set { SaveData.count = value; }
    }

    public int BattlePlace
    {
        get { return SaveData.battlePlace; }
        set { SaveData.battlePlace = value; }
    }

    public int gemsSpentOnItem
    {
        get { return SaveData.gemsSpentOnItem; }
        set { SaveData.gemsSpentOnItem = value; }
    }

    private float _price; //цена за покупку 1 за кристаллы
    private float _big_price; //цена за покупку 1 игровой валютой

    public string image;//(string)
    public string item_name_id;//(string)
    public int item_start_count;//(int)
    public int item_start_count_gold;//(int)

    public int start_battle_position;
    public bool available_in_battle;

    public int unlock_level;

    public bool is_procent; //является ли указанная величина процентом (или целым значением)

    /// <summary>
    /// The has_ flags record whether the prev_ price columns were non-empty, because a stored 0
    /// alone cannot tell an absent price from a real one.
    /// </summary>
    public bool has_prev_big_price;
    public float prev_big_price; //цена перед покупкой
    public bool has_prev_small_price;
    public float prev_small_price; //цена перед покупкой

    /// <summary>
    /// One-shot hook: Resurrect invokes it once and then clears it.
    /// </summary>
    public static Common.VoidDelegate OnResurrectUsed = null;

    public float Value
    {
        set { _Value = value; }
        // The raw value is scaled by the booster bonus for this item; a flat value is rounded to a
        // whole number (10 * 1.2 gives 12), a percent value stays the fraction it is applied as.
        get {float value = _Value * UserDataStorage.boosterBonuses.getItemsPowerByItemName(item_name_id); return is_procent ? value : Mathf.RoundToInt(value); }
    }

    /// <summary>
    /// Returns the raw value, with no booster scaling and no rounding.
    /// </summary>
    public float getClearVal()
    {
        return _Value;
    }

    public ItemData() { }

    /// <summary>
    /// Reads each column of the row by name and ignores unknown columns. A failing conversion for
    /// one column is logged with the column name and text. That field keeps its default and the
    /// loop goes on to the next column.
    /// </summary>
    public ItemData(MyDataRow row)
    {
        SaveData = new ItemSaveDataObscured();
        for (int i = 0; i < row.ItemArray.Length; ++i)
        {
            string columnName = row.Columns[i];
            string curAttr = (row.ItemArray[i] != null) ? row.ItemArray[i].ToString() : string.Empty;

        try{
            switch (columnName)
            {
                case "id":
                    item_id = System.Convert.ToInt32(curAttr);
                    break;
                case "sort_id":
                    item_sort_id = System.Convert.ToInt32(curAttr);
                    break;
                case "type":
                    Type = GetTypeByString(curAttr);
                    break;
                case "target":
                    Target = SkillData.GetModifierType(curAttr);
                    break;
                case "parameter":
                    parameter = GetParameterByString(curAttr);
                    break;
                // Stored raw; the price getter applies the discount when read.
                case "price":
                    price = MyUtil.ParseStringToFloat(curAttr);
                    break;
                case "big_price":
                    big_price = MyUtil.ParseStringToFloat(curAttr);
                    break;
                case "image":
                    image = curAttr.ToString();
                    break;
                case "item_name":
                    item_name_id = curAttr.ToString();
                    break;
                case "start_count":
                    item_start_count = System.Convert.ToInt32(curAttr);
                    break;
                case "start_count_gold":
                    item_start_count_gold = System.Convert.ToInt32(curAttr);
                    break;
                case "item_image1":
                    itemImage1 = curAttr;
                    break;
                case "item_image2":
                    itemImage2 = curAttr;
                    break;
                case "item_image3":
                    itemImage3 = curAttr;
                    break;
                case "unlock_level":
                    unlock_level = System.Convert.ToInt32(curAttr);
                    break;
                case "value":
                    // A trailing % both makes ValueToFloat divide by 100 and marks the item as
                    // percent-based.
                    Value = ValueToFloat(curAttr);
                    is_procent = (curAttr.IndexOf('%') != -1) ? true : false;
                    break;
                case "prev_big_price":
                    has_prev_big_price = (curAttr != string.Empty);
                    if (has_prev_big_price)
                        this.prev_big_price = MyUtil.ParseStringToFloat(curAttr);

                    break;
                case "prev_small_price":
                    has_prev_small_price = (curAttr != string.Empty);
                    if (has_prev_small_price)
                        this.prev_small_price = MyUtil.ParseStringToFloat(curAttr);
                    
                    break;
                case "standart_position":
                    //если пусто или нет заданной позиции, то -1 (которое точно не пройдет при определении позиции как 0 или >0)
                    start_battle_position = string.IsNullOrEmpty(curAttr) ? -1 : System.Convert.ToInt32(curAttr);
                    break;
                case "available_in_battle":
                    // Only the exact text "1" enables this.
                    available_in_battle = (curAttr == "1");
                    break;
            }
            }
            catch
            {
                UnityEngine.Debug.LogError(("columnName " + columnName + ", curAttr: " + curAttr));
            }
        }
        // Count starts at zero; a stored count arrives through SaveData.
        this.count = 0;
    }

	/// <summary>
	/// Copies the raw _Value, _price and _big_price so the getters' booster scaling is applied only
	/// once. SaveData is new, so item_id and BattlePlace are the only per-player values carried
	/// over. Count, unlock state, buy multiplier and gems spent take the constructor defaults.
	/// </summary>
	public ItemData Clone() 
    {
		var newData = new ItemData() {
			SaveData = new ItemSaveDataObscured(),
			item_id = this.item_id, 			
			item_sort_id = this.item_sort_id, 					
			Type = this.Type, 			
			Target = this.Target, 			
			parameter = this.parameter, 			
			Value = this._Value, 				
			is_procent = this.is_procent, 					
			price = this._price, 			
			big_price = this._big_price, 			
			image = this.image, 			
			item_name_id = this.item_name_id, 			
			item_start_count = this.item_start_count, 			
			item_start_count_gold = this.item_start_count_gold, 			
			BattlePlace = this.BattlePlace, 			
			available_in_battle = this.available_in_battle, 			
			start_battle_position = this.start_battle_position, 			
			itemImage1 = this.itemImage1, 			
			itemImage2 = this.itemImage2, 			
			itemImage3 = this.itemImage3, 			
			prev_big_price = this.prev_big_price, 			
			prev_small_price = this.prev_small_price, 			
			has_prev_big_price = this.has_prev_big_price, 			
			has_prev_small_price = this.has_prev_small_price, 			
			unlock_level = this.unlock_level		
		};		
		return newData;
	}

	public float price { 
		set { _price = value; }
        // Rounds the raw price times this item's discount factor: 100 with a factor of 0.8 reads
        // as 80.
        get { return Mathf.RoundToInt(_price * UserDataStorage.boosterBonuses.getItemsPriceDiscountByItemName(item_name_id)); }
	}

	public float big_price { 
		set { _big_price = value; }
        // Uses the same discount lookup and rounding as price.
        get { return Mathf.RoundToInt(_big_price * UserDataStorage.boosterBonuses.getItemsPriceDiscountByItemName(item_name_id)); }
	}

	public string GetName() 
    {
		return Localization.instance.Get("#item_name_" + this.item_id);
	}

	public string GetShortName() 
    {
		return Localization.instance.Get("#item_name_" + this.item_id + "_short");
	}

	/// <summary>
	/// Replaces %val% in the localized text with the boosted Value as formatted by ValueToStr.
	/// darkerColor swaps the colours in the text for darker ones.
	/// </summary>
	public string GetDescription(bool darkerColor = false) 
	{
		var descr = Localization.instance.Get("#item_descr_" + this.item_id);
		descr = descr.Replace("%val%", ValueToStr(this.Value));

        if (darkerColor) 
            descr = MyUtil.ReplaceColorsToDarker(descr);

        return descr;
	}

	public string GetShortDescription() 
	{
		var descr = Localization.instance.Get("#item_short_descr_" + this.item_id);
		descr = descr.Replace("%val%", ValueToStr(this.Value));
		return descr;
	}

    /// <summary>
    /// Unknown strings map to NO_TYPE, which UseItem dispatches to no effect.
    /// </summary>
    public static ItemType GetTypeByString(string str_type)
    {
        ItemType type = ItemType.NO_TYPE;
        switch (str_type)
        {
            case "fill": type = ItemType.FILL; break;
            case "heal": type = ItemType.HEAL; break;
		case "lightning":
			type = ItemType.LIGHTNING; break;
		case "stat_boost":
			type = ItemType.STAT_BOOST; break;
		case "resurrect":
			type = ItemType.RESURRECT; break;
		case "capture":
			type = ItemType.CAPTURE; break;
        }
        return type;
    }

    /// <summary>
    /// The table word "health" maps to HP. MAX_HP is never produced here, and unknown strings give
    /// NO_PARAMETER.
    /// </summary>
    public static ParameterType GetParameterByString(string str_type)
    {
        ParameterType type = ParameterType.NO_PARAMETER;
        switch (str_type)
        {
            case "energy": type = ParameterType.ENERGY; break;
            case "rage": type = ParameterType.RAGE; break;
            case "attack": type = ParameterType.ATTACK; break;
            case "defence": type = ParameterType.DEFENCE; break;
            case "speed": type = ParameterType.SPEED; break;
            case "health": type = ParameterType.HP; break;
            case "regen": type = ParameterType.REGEN; break;
        }
        return type;
    }

    /// <summary>
    /// Gives a bracketed tag for the five listed stats; NO_PARAMETER, ENERGY, RAGE and MAX_HP give
    /// an empty string.
    /// </summary>
    public static string GetStringByParam(ParameterType type)
    {
        string text = string.Empty;

        //ATTACK, DEFENCE, SPEED, HP, REGEN
        switch (type)
        {
            case ParameterType.ATTACK:
                text = "[runa_atk]";
                break;
            case ParameterType.DEFENCE:
                text = "[runa_def]";
                break;
            case ParameterType.SPEED:
                text = "[runa_spd]";
                break;
            case ParameterType.HP:
                text = "[runa_hp]";
                break;
            case ParameterType.REGEN:
                text = "[runa_reg]";
                break;
        }

        return text;
    }

    /// <summary>
    /// "25%" gives 0.25 and "3" gives 3, read with a decimal point whatever the device's locale.
    /// Unparsable text gives 0.
    /// </summary>
    private float ValueToFloat(string str_val)
    {
        float val = 0;
        bool isProcent = (str_val.IndexOf('%') != -1);
        if (isProcent)
            str_val = str_val.Split('%')[0];
        if (float.TryParse(str_val, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val))
        {
            if (isProcent) 
                val = val / 100f;
            return val;
        }
        return 0f;
    }

    /// <summary>
    /// A percent value is shown as a rounded whole percent, so 0.25 gives "25%"; any other value
    /// uses float.ToString.
    /// </summary>
    private string ValueToStr(float _val)
    {
        string str_val = string.Empty;
        if (this.is_procent)
        {
            _val *= 100f;
            str_val = Mathf.RoundToInt(_val) + "%";
        } else
            str_val = _val.ToString();
        return str_val;
    }

    /// <summary>
    /// Consumes useCount through UserDataStorage before any effect runs, then fires the item's
    /// custom tutorial trigger if one is registered. A null callback becomes an empty delegate so
    /// the effect methods can call it without a check.
    /// </summary>
    public void UseItem(Common.VoidDelegate onItemUsed = null, int useCount = 1)
    {
        UserDataStorage.UseItem(this, useCount);
        if (TutorialListener.HasCustomTrigger(("ITEM_" + item_id) + "_USED"))
        {
            TutorialListener.GetTrigger("ITEM_" + item_id + "_USED");
        }
        if (onItemUsed == null)
        {
            onItemUsed = delegate {  };
        }
        Common.VoidDelegate callbackOnUse;
        // For every type except LIGHTNING and CAPTURE, the wrapped callback also unpauses the
        // field unless swipePaused is set. For those two types it only calls the caller's
        // callback.
        if (((this.Type != ItemType.LIGHTNING) && (this.Type != ItemType.CAPTURE)))
        {
            callbackOnUse = delegate {
                onItemUsed();
                if (!FieldController.instance.swipePaused)
                {
                    FieldController.instance.Unpause();
                }
            };
        }
        else
        {
            callbackOnUse = delegate {
                onItemUsed();
            };
        }
        // NO_TYPE matches no case, so the item is consumed with no effect and the callback does
        // not run.
        switch (this.Type)
        {
            case ItemType.FILL:
                this.Fill(callbackOnUse);
                break;

            case ItemType.HEAL:
                this.Heal(callbackOnUse);
                break;

            case ItemType.LIGHTNING:
                this.Lightning(callbackOnUse);
                break;

            case ItemType.RESURRECT:
                this.Resurrect(callbackOnUse);
                break;

            case ItemType.STAT_BOOST:
                this.StatBoost(callbackOnUse);
                break;

            case ItemType.CAPTURE:
                this.CaptureAll(callbackOnUse);
                break;
        }
        // Every used item other than CAPTURE and FILL counts toward the level's item count, and
        // only while inField is set.
        if (((this.Type != ItemType.CAPTURE) && (this.Type != ItemType.FILL)) && FieldController.inField)
        {
            FieldController.ItemCountOnLevel++;
        }
    }

    /// <summary>
    /// Changes UserDataStorage directly and then runs the callback. Any other parameter changes
    /// nothing but still runs the callback.
    /// </summary>
    private void Fill(Common.VoidDelegate onItemUsed)
    {
        float change = 0;
        switch (this.parameter)
        {
            case ParameterType.ENERGY:
                { //Заполнить шкалу энергии
                    // A percent energy item fills to the maximum whatever its value: MaxEnergy 50
                    // and Energy 20 give a change of 30. A flat item adds Value.
                    change = is_procent ? UserDataStorage.MaxEnergy - (UserDataStorage.Energy) : this.Value;
                UserDataStorage.Energy += change;
                Vector3 pos = new Vector3(0, 60, (TopPanel.instance.transform.position.z - 25));
                LevelReward energyChange = new LevelReward(LevelReward.RewardType.ENERGY, (int)change);
                MapRewardEffect.CreateRewardEffect(TopPanel.instance.transform, pos, energyChange,null,false,null);
                break;
            }

            case ParameterType.RAGE:
                {//Заполнить шкалу ярости
				SoundManager.Play("fight_rage", false, 1000, false, 1f, false, null);

                // A percent rage item adds Value times MaxRage, but only the part that fits under
                // the cap is recorded for the day. For example, 0.5 of MaxRage 100 with Rage 80
                // adds 50 to Rage but records 20.
                change = is_procent ? this.Value * UserDataStorage.MaxRage : this.Value;
                int realRageFill = Math.Min((int)change, (int)(UserDataStorage.MaxRage - UserDataStorage.Rage));

                UserDataStorage.AddRageUsedForDay(realRageFill); 
                
                UserDataStorage.Rage += change;
                Vector3 posRage = new Vector3(0, 60, (TopPanel.instance.transform.position.z - 25));
                LevelReward rageChange = new LevelReward(LevelReward.RewardType.RAGE, (int)change);
                break;
            }

        }
        
        onItemUsed();
      
    }

    /// <summary>
    /// Runs the callback at once and heals 0.1 seconds later. Using hp_1 while tutorial 26 is
    /// unfinished also fires the potion tutorial trigger.
    /// </summary>
    private void Heal(Common.VoidDelegate onItemUsed)
    {
        onItemUsed();

        Common.VoidDelegate healEvent = delegate
        {
            if (this.item_name_id == "hp_1" && !UserDataStorage.FinishedTutorialsContains(26))
                TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.HP_POSION_USED);

            FieldArmyController.instance.HealAllArmy(this.Target, this.Value, is_procent);
            SoundManager.Play("fight_heal", false, 1000, false, 1f, false, null);
        };

        Initializer.WaitForProcedure(0.1f, healEvent);
    }

    private void Lightning(Common.VoidDelegate onItemUsed)
    {
        onItemUsed();
		TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.LIGHTNING_USED);

        FieldController.instance.ApplyLightning(this);

    }

    /// <summary>
    /// A percent item clears modify debuffs, calls HealAllArmy with 1 as a percent and revives all
    /// matching units. A flat item revives Value units and adds that number to the revived-units
    /// achievement. Both branches run 0.1 seconds after the callback.
    /// </summary>
    private void Resurrect(Common.VoidDelegate onItemUsed)
    {
        onItemUsed();
        Common.VoidDelegate resurrectEvent = delegate
        {
            bool usePercent = this.is_procent;

            if (usePercent)
            {
                FieldArmyController.instance.RemoveModifyDebuffFromArmy();
                FieldArmyController.instance.HealAllArmy(this.Target, 1, true);
                FieldArmyController.instance.ResurrectAllArmy(this.Target);
            }
            else
            {
                int value = (int) this.Value;
                UserDataStorage.achievements.UnitsRevived += value;
                FieldArmyController.instance.ResurrectNumberOfUnitsArmy(this.Target, value);
            }

            if (OnResurrectUsed != null)
            {
                OnResurrectUsed();
                OnResurrectUsed = null;
            }
        };
        Initializer.WaitForProcedure(0.1f, resurrectEvent);
    }

	/// <summary>
	/// The callback is not run here; it goes to the capture window together with Value.
	/// </summary>
	private void CaptureAll(Common.VoidDelegate onItemUsed)
	{
		WindowScriptCore<CaptureInfoWindow>.instance.Capture (this.Value, onItemUsed);
		
	}

    /// <summary>
    /// Wraps the single parameter and its percent flag in dictionaries for BoostAllArmy. It runs
    /// the callback, then applies the boost 0.1 seconds later. Only attack, defence, speed and
    /// regen play a sound.
    /// </summary>
    private void StatBoost(Common.VoidDelegate onItemUsed)
    {
        var stat_boosts = new Dictionary<ParameterType, float>
        {
            { this.parameter, this.Value }
        };

        var stat_is_procent = new Dictionary<ParameterType, bool>
        {
            { this.parameter, this.is_procent }
        };

        Common.VoidDelegate boostEvent = delegate
        {
            FieldArmyController.instance.BoostAllArmy(Target, stat_boosts, stat_is_procent);

            switch (this.parameter)
            {
                case ParameterType.ATTACK:
                    SoundManager.Play("fight_atk", false, 1000, false, 1f, false, null);
                    break;
                case ParameterType.DEFENCE:
                    SoundManager.Play("fight_def", false, 1000, false, 1f, false, null);
                    break;
                case ParameterType.SPEED:
                    SoundManager.Play("fight_speed", false, 1000, false, 1f, false, null);
                    break;
                case ParameterType.REGEN:
                    SoundManager.Play("fight_regen", false, 1000, false, 1f, false, null);
                    break;
            }
        };

        onItemUsed();

        Initializer.WaitForProcedure(0.1f, boostEvent);
    }

    /// <summary>
    /// Looks up the item by the saved item_id and attaches the saved state to the item the helper
    /// returns; no copy is made here.
    /// </summary>
    public static ItemData ApplySaveData(ItemSaveDataObscured _saveData)
    {
        ItemData checkItem = ItemsDataHelper.GetItemDataById(_saveData.item_id);
        checkItem.SaveData = _saveData;
        return checkItem;
    }

    /// <summary>
    /// Only a rage FILL item can be refused. It computes the same capped fill as Fill and asks
    /// UserDataStorage whether that amount is still allowed; every other item gives true.
    /// </summary>
    public bool CanFill()
    {
        bool result = true;
        if (Type == ItemData.ItemType.FILL && parameter == ParameterType.RAGE)
        {

            float change = is_procent ? this.Value * UserDataStorage.MaxRage : this.Value;
            int realRageFill = Math.Min((int)change, (int)(UserDataStorage.MaxRage - UserDataStorage.Rage));

			result = UserDataStorage.CanFillRage(realRageFill); 
        }
		else result = true;

        return result;
    }
}
