/*
 * Defines a bundle offer read from one config row, along with its saved purchase state, and
 * decides whether the offer shows and how it is labelled. The row constructor fills the properties
 * by column name, pairs the min and max rank lists into rank blocks and zips reward types with
 * their counts. IsActual checks payments, rank, date window, required summon and bank purchases,
 * the one-time and destroyed flags and a per-player countdown, reading and writing the save record
 * from UserDataBankModule. The label and time-string methods fill localized templates, taking bank
 * prices from BankManager.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Plain save record; ToBundleSaveDataObscured copies each of its seven properties into the
/// obscured type.
/// </summary>
[Serializable]
public class BundleSaveData
{
    public int id { get; set; }

    public int boughtCount { get; set; }

    public int bought_count_stage { get; set; }

    public int bought_count_debug { get; set; }

    public bool wasDestroyed { get; set; }
    public bool wasBougntSomething { get; set; }

    /// <summary>
    /// Start of the per-player countdown: adding the bundle's time in seconds to this date gives
    /// the expiry.
    /// </summary>
    public DateTime appearDate { get; set; }

    public BundleSaveDataObscured ToBundleSaveDataObscured()
    {
        BundleSaveDataObscured data = new BundleSaveDataObscured();
        data.id = id;
        data.boughtCount = boughtCount;
        data.bought_count_debug = bought_count_debug;
        data.bought_count_stage = bought_count_stage;
        data.appearDate = appearDate;
        data.wasBougntSomething = wasBougntSomething;
        data.wasDestroyed = wasDestroyed;
        return data;
    }

    /// <summary>
    /// Lets a plain record be used wherever the obscured one is expected; a null record converts to
    /// null.
    /// </summary>
    public static implicit operator BundleSaveDataObscured(BundleSaveData value)
    {
        if (value == null) return null;
        return value.ToBundleSaveDataObscured();
    }
}

public class BundleData
{
    public enum BundlePaymentType
    {
        None,
        Bank,
        Gems,
        Gold,
        FirstBuy
    }

    public enum IconPosition
    {
        None,
        Left,
        Right
    }


    public BundleData()
    {
    }

    /// <summary>
    /// Unlike ActionData, blank cells are not skipped here; each case below decides what a blank
    /// value gives.
    /// </summary>
    public BundleData(MyDataRow row)
    {
        List<string> rewardTypes = new List<string>();
        List<int> rewardQuantities = new List<int>();
        List<int> blockStarts = new List<int>();
        List<int> blockEnds = new List<int>();
        CultureInfo enCulture = new CultureInfo("fr-FR", false);
        // Defaults for columns the row may not contain: empty lock lists, payment bounds open on
        // both sides and no forced level.
        smallPrefabName = string.Empty;
        minPayment = Single.MinValue;
        maxPayment = Single.MaxValue;
        forceShowOnLevel = null;
        summonLock = new List<int>();
        bankLock = new List<int>();

        for (int i = 0; i < row.ItemArray.Length; ++i)
        {
            string columnName = row.Columns[i];
            string value = row.ItemArray[i] != null ? row.ItemArray[i].ToString() : string.Empty;
            switch (columnName)
            {
                case "id":
                    id = Convert.ToInt32(value);
                    break;
                case "rewards_type":
                    // Spaces are stripped before splitting, so "gems, gold" gives the two entries
                    // "gems" and "gold".
                    rewardTypes = new List<string>(value.Replace(" ", string.Empty).Split(','));
                    break;
                case "rewards_count":
                    rewardQuantities = MyUtil.StringToIntList(value);
                    break;
                case "reward_icons":
                    rewardIcons = new List<string>(value.Replace(" ", string.Empty).Split(','));
                    break;
                case "reward_icon_atlas":
                    rewardIconAtlases = new List<string>(value.Replace(" ", string.Empty).Split(','));
                    break;
                case "price_type":
                    priceType = GetPaymentTypeByString(value);
                    break;
                case "price_count":
                    price = MyUtil.ParseStringToFloat(value);
                    break;
                case "price_prev_count":
                    // -1 marks "no previous price"; both the sale label and the previous-price
                    // label then return empty.
                    prevPrice = value == string.Empty ? -1 : MyUtil.ParseStringToFloat(value);
                    break;
                case "price_inapp":
                    priceInapp = value;
                    break;
                case "price_ok_value":
                    priceOkValue = value != string.Empty ? MyUtil.ParseStringToFloat(value) : 0f;
                    break;
                case "min_rank":
                    blockStarts = MyUtil.StringToIntList(value);
                    break;
                case "max_rank":
                    blockEnds = MyUtil.StringToIntList(value);
                    break;
                case "summon_lot":
                    summonLock = MyUtil.StringToIntList(value);
                    break;
                case "bank_lot":
                    bankLock = MyUtil.StringToIntList(value);
                    break;
                case "one_time":
                    oneTime = value == "1";
                    break;
                case "time":
                    time = value != string.Empty ? MyUtil.ParseStringToFloat(value) : 0;
                    break;
                case "date_appear":
                    dateAppear = value != string.Empty ? DateTime.Parse(value, enCulture) : DateTime.MinValue;
                    break;
                case "date_start":
                    dateStart = value != string.Empty ? DateTime.Parse(value, enCulture) : DateTime.MinValue;
                    break;
                case "date_end":
                    // A blank end becomes MaxValue, meaning no end; the timer strings then return
                    // empty text or the map label unless time is set.
                    dateEnd = value != string.Empty ? DateTime.Parse(value, enCulture) : DateTime.MaxValue;
                    break;
                case "destroy_after_close":
                    destroyAfterClose = value == "1";
                    break;
                case "position":
                    position = GetPositionByString(value);
                    break;
                case "icon":
                    iconSprite = value;
                    break;
                case "prefab":
                    prefabName = value;
                    break;
                case "small_prefab":
                    smallPrefabName = value;
                    break;
                case "show_on_top":
                    showOnTop = value == "1";
                    break;
                case "top_back_color":
                    // A blank color gives green.
                    topBackColor = value == string.Empty ? Color.green : MyUtil.ColorByString(value);
                    break;
                case "min_payment":
                    minPayment = value == string.Empty ? Single.MinValue : MyUtil.ParseStringToFloat(value);
                    break;
                case "max_payment":
                    maxPayment = value == string.Empty ? Single.MaxValue : MyUtil.ParseStringToFloat(value);
                    break;
                
                case "force_show_level":
                    forceShowOnLevel = value == string.Empty ? null : new MapLevelDataObscured(value, "Sector");
                    break;
            }
        }

        // Pairs the i-th min_rank with the i-th max_rank, and a missing side becomes
        // Int32.MinValue or MaxValue. For example, min_rank "1,10" with max_rank "5" gives blocks
        // (1,5) and (10,MaxValue).
        rankBlocks = new List<KeyValuePair<int, int>>();
        for (int i = 0; i < blockStarts.Count || i < blockEnds.Count; ++i)
        {
            int start = i < blockStarts.Count ? blockStarts[i] : Int32.MinValue;
            int end = i < blockEnds.Count ? blockEnds[i] : Int32.MaxValue;
            rankBlocks.Add(new KeyValuePair<int, int>(start, end));
        }

        List<LevelReward> rewardsList = new List<LevelReward>();
        // Types and counts are zipped up to the shorter list, so extra entries in either list are
        // dropped.
        for (int i = 0; i < rewardTypes.Count && i < rewardQuantities.Count; ++i)
        {
            rewardsList.Add(new LevelReward(rewardQuantities[i], rewardTypes[i]));
        }

        rewards = rewardsList;
    }

    public int id { get; private set; }
    public List<LevelReward> rewards { get; private set; }
    public List<string> rewardIcons { get; private set; }
    public List<string> rewardIconAtlases { get; private set; }
    public BundlePaymentType priceType { get; private set; }
    public float price { get; private set; }
    public float prevPrice { get; private set; }
    public string priceInapp { get; private set; }
    public float priceOkValue { get; private set; }
    public List<KeyValuePair<int, int>> rankBlocks { get; private set; }
    public List<int> summonLock { get; private set; }
    public List<int> bankLock { get; private set; }
    public bool oneTime { get; private set; }
    public float time { get; private set; }
    public DateTime dateAppear { get; private set; }
    public DateTime dateStart { get; private set; }
    public DateTime dateEnd { get; private set; }
    public bool destroyAfterClose { get; private set; }
    public IconPosition position { get; private set; }
    public string iconSprite { get; private set; }
    public string prefabName { get; private set; }
    public string smallPrefabName { get; private set; }
    public bool showOnTop { get; private set; }
    public Color topBackColor { get; private set; }
    public float minPayment { get; private set; }
    public float maxPayment { get; private set; }
    public MapLevelDataObscured forceShowOnLevel { get; private set; }

    /// <summary>
    /// A positive time means a per-player countdown from appearDate, so the timer text has to be
    /// refreshed.
    /// </summary>
    public bool updateRequired { get { return time > 0; } }

    public BundleSaveData GetSaveData()
    {
        return null;
    }

    /// <summary>
    /// Sums only GEMS rewards; the result is 0 when there are none.
    /// </summary>
    public int GetGemsForBundle()
    {
        int result = 0;
        foreach (var item in rewards)
        {
            if (item.Type == LevelReward.RewardType.GEMS) result += item.quantity;
        }
        return result;
    }

    /// <summary>
    /// Available from dateStart through dateEnd, both ends included.
    /// </summary>
    public bool isAvailable()
    {
        if (dateStart > UserDataStorage.serverNowTime || dateEnd < UserDataStorage.serverNowTime)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Runs its checks in order and returns false at the first failure. The order is: payment total
    /// within [minPayment, maxPayment), rank blocks, the appear-to-end window, summon lots, bank
    /// lots, a one-time purchase, a closed-and-destroyed bundle, and countdown expiry.
    /// </summary>
    public bool IsActual()
    {
        float payments = UserDataStorage.GetPayments();
        if (payments < minPayment || payments >= maxPayment)
        {
            return false;
        }
        bool associateByBillingId = true;
        // The rank check below changes this record in place, so calling IsActual can start or
        // reset the countdown.
        BundleSaveDataObscured bundleSaveData = UserDataBankModule.GetBundleSaveDataById(this.id, associateByBillingId);
        if (this.rankBlocks.Count > 0)
        {
            bool rankAvailable = false;
            foreach (var rankBlock in this.rankBlocks)
            {
                // Any one block may match, with both ends included: at level 7 with blocks (1,5)
                // and (6,10), the second block passes.
                rankAvailable = rankAvailable
                    || (UserDataStorage.Level >= rankBlock.Key && UserDataStorage.Level <= rankBlock.Value);
            }

            if (!rankAvailable)
            {
                // Outside every rank block, the appear date is parked at MaxValue, so entering a
                // block again restarts the countdown from the current server time.
                bundleSaveData.appearDate = DateTime.MaxValue;
                return false;
            }
            else
            {
                // Only a parked date is replaced, so an already running countdown keeps its
                // original start.
                if (bundleSaveData.appearDate == DateTime.MaxValue)
                {
                    bundleSaveData.appearDate = UserDataStorage.serverNowTime;
                }
            }


        }
        // This window opens at dateAppear, not dateStart, so a bundle can be actual while
        // isAvailable is still false; the time strings then count down to its start.
        if (dateAppear > UserDataStorage.serverNowTime || dateEnd < UserDataStorage.serverNowTime)
        {
            return false;
        }

        if (summonLock.Count > 0)
        {
            bool summonAvailable = false;
            foreach (var summonID in this.summonLock)
            {
                // One bought summon lot from the list is enough to unlock the bundle.
                if (UserDataStorage.GetSummonSaveData(summonID).bought_count <= 0) continue;
                summonAvailable = true;
                break;
            }

            if (!summonAvailable)
            {
                return false;
            }
        }

        if (bankLock.Count > 0)
        {
            bool bankAvailable = false;
            foreach (var bankID in this.bankLock)
            {
                // A bank lot counts as bought when the sum of its normal, debug and stage counts
                // is positive; one such lot is enough.
                if (UserDataBankModule.GetBankSaveData(bankID).bought_count + UserDataBankModule.GetBankSaveData(bankID).bought_count_debug +
                    UserDataBankModule.GetBankSaveData(bankID).bought_count_stage <= 0) continue;
                bankAvailable = true;
                break;
            }

            if (!bankAvailable)
            {
                return false;
            }

        }
        // One-time bundles hide after any purchase, counted across all three counters.
        if (oneTime && (bundleSaveData.boughtCount + bundleSaveData.bought_count_debug + bundleSaveData.bought_count_stage) > 0)
        {
            return false;
        }

        if (destroyAfterClose && bundleSaveData.wasDestroyed)
        {
            return false;
        }

        if (time > 0)
        {
            // The bundle expires time seconds after appearDate: with time 3600 and an appearDate
            // of 10:00, it is gone after 11:00.
            if (bundleSaveData.appearDate.AddSeconds(time) < UserDataStorage.serverNowTime)
            {
                return false;
            }
        }

        return true;
    }

    public string GetMapButtonLabel()
    {
        return Localization.instance.Get("#bundle_map_button_label_" + this.id);
    }

    public string GetSaleAmmountLabel()
    {
        if (prevPrice == -1) return string.Empty;
        var koef = 1 - price / prevPrice;
        // With price 60 and prevPrice 100, koef is 0.4 and the label reads "-40%".
        return "-" + Mathf.RoundToInt(koef * 100) + "%";
    }

    public string GetBuyButtonPrevLabel()
    {
        if (prevPrice == -1) return string.Empty;
        // This ratio is used only for bank prices, to scale the store's local price up to the old
        // price.
        var koef = prevPrice / price;
        if (priceType == BundlePaymentType.Gems)
        {
            return prevPrice + "[gem]";
        }

        else if (priceType == BundlePaymentType.Gold)
        {
            return prevPrice + "[coin]";
        }

        else if (priceType == BundlePaymentType.Bank)
        {
            var result = string.Empty;
            var purchasableItem = BankManager.GetPurchasableItemById(priceInapp);
            if (purchasableItem != null && purchasableItem.IsValid)
            {
                Debug.Log(purchasableItem.name +
                    ", currency: " + purchasableItem.isoCurrencySymbol +
                    ", price: " + purchasableItem.priceInLocalCurrency +
                    ", localizedPriceString: " + purchasableItem.localizedPriceString);

                // Element 3 of decimal.GetBits holds the scale in bits 16 to 23, so byte 2 is the
                // number of decimal places in the store price; for 4.99 that is 2.
                var precision = BitConverter.GetBytes(System.Decimal.GetBits(purchasableItem.priceInLocalCurrency)[3])[2];
                // With a local price of 4.99, price 5 and prevPrice 10, koef is 2 and the old
                // price shown is 9.98, rounded to the store's places.
                double newValue = Math.Round((float)purchasableItem.priceInLocalCurrency * koef, precision);
                result = BankItem.GetFormattedPrice(purchasableItem, newValue + string.Empty);
            }
            else
            {
                if (purchasableItem == null)
                    Debug.LogError("purchasableItem == null for bundle item wirh name == " + priceInapp + " and id == " + id);
                else if (!purchasableItem.IsValid)
                    Debug.LogError("purchasableItem is not valid for bundle item wirh name == " + priceInapp + " and id == " + id);
                // Without a valid store item, the config prevPrice is shown behind a dollar sign.
                result = "$ " + prevPrice;
            }
            return result;
        }

        return string.Empty;

    }

    public string GetBuyButtonLabel()
    {
        if (priceType == BundlePaymentType.FirstBuy)
        {
            // Looked up without billing-id association, unlike IsActual and the timers.
            BundleSaveDataObscured data = UserDataBankModule.GetBundleSaveDataById(id, false);
            // Until the player has bought something, a first-buy bundle shows the go-to-bank text;
            // after that it falls through to the get label below.
            if (!data.wasBougntSomething)
            {
                return Localization.instance.Get("#bundle_first_buy_go_to_bank_label");
            }
        }

        if (priceType == BundlePaymentType.Gems)
        {
            return price + "[gem]";
        }

        else if (priceType == BundlePaymentType.Gold)
        {
            return price + "[coin]";
        }

        else if (priceType == BundlePaymentType.FirstBuy)
        {
            return Localization.instance.Get("#bundle_first_buy_get_label");
        }

        else if (priceType == BundlePaymentType.Bank)
        {
            var result = string.Empty;
            var purchasableItem = BankManager.GetPurchasableItemById(priceInapp);
            if (purchasableItem != null && purchasableItem.IsValid)
            {
                Debug.Log(purchasableItem.name + 
                    ", currency: " + purchasableItem.isoCurrencySymbol + 
                    ", price: " + purchasableItem.priceInLocalCurrency + 
                    ", localizedPriceString: " + purchasableItem.localizedPriceString);
                result = BankItem.GetFormattedPrice(purchasableItem);
            }
            else
            {
                if (purchasableItem == null)
                    Debug.LogError("purchasableItem == null for bundle item wirh name == " + priceInapp + " and id == " + id);
                else if (!purchasableItem.IsValid)
                    Debug.LogError("purchasableItem is not valid for bundle item wirh name == " + priceInapp + " and id == " + id);
                // Without a valid store item, the config price is shown behind a dollar sign.
                result = "$ " + price;
            }
            return result;
        }

        return string.Empty;
    }

    public string GetTitle()
    {
        return Localization.instance.Get("#bundle_title_" + this.id);
    }

    public string GetSubtitle()
    {
        return Localization.instance.Get("#bundle_subtitle_" + this.id);
    }



    public string GetTimer()
    {
        // No end date means no timer text.
        if (dateEnd == DateTime.MaxValue) return string.Empty;
        var result = Localization.instance.Get("#bundle_timer_" + this.id);

        var start = this.dateStart;

        // The start and end placeholders get plain numbers with no leading zeros.
        result = result.Replace("%startDay%", start.Day + string.Empty);
        result = result.Replace("%startMonth%", start.Month + string.Empty);
        result = result.Replace("%startYear%", start.Year + string.Empty);

        var end = this.dateEnd;

        result = result.Replace("%endDay%", end.Day + string.Empty);
        result = result.Replace("%endMonth%", end.Month + string.Empty);
        result = result.Replace("%endYear%", end.Year + string.Empty);



        if (updateRequired)
        {
            bool associateByBillingId = true;
            BundleSaveDataObscured bundleSaveData = UserDataBankModule.GetBundleSaveDataById(this.id, associateByBillingId);

            // The time left is measured to appearDate plus time seconds, the same expiry IsActual
            // checks.
            TimeSpan leftTS = bundleSaveData.appearDate.AddSeconds(time) - UserDataStorage.serverNowTime;

            result = result.Replace("%leftDays%", leftTS.Days + string.Empty);
            result = result.Replace("%leftHours%", leftTS.Hours + string.Empty);
            result = result.Replace("%leftMinutes%", leftTS.Minutes + string.Empty);
            result = result.Replace("%leftSeconds%", leftTS.Seconds + string.Empty);
        }


        return result;
    }

    /// <summary>
    /// Time left is measured to dateEnd while the bundle is available and to dateStart before that;
    /// a set time overrides both with the countdown end. The method then picks a days, hours or
    /// minutes template in its expire or start form.
    /// </summary>
    public string GetFormattedTimeString()
    {
        if (dateEnd == DateTime.MaxValue && time <= 0) return string.Empty;
        TimeSpan leftTS = dateEnd - UserDataStorage.serverNowTime;

        if (!isAvailable())
        {
            leftTS = dateStart - UserDataStorage.serverNowTime;
        }

        if (time > 0)
        {
            bool associateByBillingId = true;
            BundleSaveDataObscured bundleSaveData = UserDataBankModule.GetBundleSaveDataById(this.id, associateByBillingId);
            leftTS = bundleSaveData.appearDate.AddSeconds(time) - UserDataStorage.serverNowTime;
        }

        string timeStringCode;

        // More than one full day selects the days template; %days% is TotalDays plus one,
        // truncated, so 1.5 days reads 2.
        if (leftTS.TotalDays > 1)
        {
            if (isAvailable())
                timeStringCode = "#action_expire_string_days";
            else
                timeStringCode = "#action_start_string_days";
        }
        else
        {
            // Only the Hours part is compared, so 1 hour 59 minutes left uses the minutes
            // template.
            if (leftTS.Hours > 1)
            {
                if (isAvailable())
                    timeStringCode = "#action_expire_string_hours";
                else
                    timeStringCode = "#action_start_string_hours";
            }
            else
            {
                if (isAvailable())
                    timeStringCode = "#action_expire_string_minutes";
                else
                    timeStringCode = "#action_start_string_minutes";
            }
        }
        var leftTSmin = leftTS.Minutes;
        // Under a minute left still shows 1 minute.
        if (leftTS.TotalMinutes < 1)
        {
            leftTSmin = 1;
        }

        return Localization.instance.Get(timeStringCode).Replace("%days%", (int)(leftTS.TotalDays + 1) + string.Empty)
            .Replace("%hours%", leftTS.Hours + string.Empty)
            .Replace("%minutes%", leftTSmin + string.Empty);
    }

    /// <summary>
    /// Same selection as GetFormattedTimeString, using the long templates.
    /// </summary>
    public string GetFormattedLongTimeString()
    {
        if (dateEnd == DateTime.MaxValue && time <= 0) return string.Empty;
        TimeSpan leftTS = dateEnd - UserDataStorage.serverNowTime;


        if (!isAvailable())
        {
            leftTS = dateStart - UserDataStorage.serverNowTime;
        }

        if (time > 0)
        {
            bool associateByBillingId = true;
            BundleSaveDataObscured bundleSaveData = UserDataBankModule.GetBundleSaveDataById(this.id, associateByBillingId);
            leftTS = bundleSaveData.appearDate.AddSeconds(time) - UserDataStorage.serverNowTime;
        }

        string timeStringCode;

        if (leftTS.TotalDays > 1)
        {
            if (isAvailable())
                timeStringCode = "#action_long_expire_string_days";
            else
                timeStringCode = "#action_long_start_string_days";
        }
        else
        {
            if (leftTS.Hours > 1)
            {
                if (isAvailable())
                    timeStringCode = "#action_long_expire_string_hours";
                else
                    timeStringCode = "#action_long_start_string_hours";
            }
            else
            {
                if (isAvailable())
                    timeStringCode = "#action_long_expire_string_minutes";
                else
                    timeStringCode = "#action_long_start_string_minutes";
            }
        }
        var leftTSmin = leftTS.Minutes;
        if (leftTS.TotalMinutes < 1)
        {
            leftTSmin = 1;
        }

        return Localization.instance.Get(timeStringCode).Replace("%days%", (int)(leftTS.TotalDays + 1) + string.Empty)
            .Replace("%hours%", leftTS.Hours + string.Empty)
            .Replace("%minutes%", leftTSmin + string.Empty);
    }

    /// <summary>
    /// Same selection using the short templates; with no end date and no countdown, it shows the
    /// map button label instead.
    /// </summary>
    public string GetSmallFormattedTimeString()
    {
        if (dateEnd == DateTime.MaxValue && time <= 0) return GetMapButtonLabel();
        TimeSpan leftTS = dateEnd - UserDataStorage.serverNowTime;


        if (!isAvailable())
        {
            leftTS = dateStart - UserDataStorage.serverNowTime;
        }

        if (time > 0)
        {
            bool associateByBillingId = true;
            BundleSaveDataObscured bundleSaveData = UserDataBankModule.GetBundleSaveDataById(this.id, associateByBillingId);
            leftTS = bundleSaveData.appearDate.AddSeconds(time) - UserDataStorage.serverNowTime;
        }

        string timeStringCode;

        if (leftTS.TotalDays > 1)
        {
            if (isAvailable())
                timeStringCode = "#action_short_expire_string_days";
            else
                timeStringCode = "#action_short_start_string_days";
        }
        else
        {
            if (leftTS.Hours > 1)
            {
                if (isAvailable())
                    timeStringCode = "#action_short_expire_string_hours";
                else
                    timeStringCode = "#action_short_start_string_hours";
            }
            else
            {
                if (isAvailable())
                    timeStringCode = "#action_short_expire_string_minutes";
                else
                    timeStringCode = "#action_short_start_string_minutes";
            }
        }

        var lefttsmin = leftTS.Minutes;
        if (leftTS.TotalMinutes < 1)
        {
            lefttsmin = 1;
        }



        return Localization.instance.Get(timeStringCode).Replace("%days%", (int)(leftTS.TotalDays + 1) + string.Empty)
            .Replace("%hours%", leftTS.Hours + string.Empty)
            .Replace("%minutes%", lefttsmin + string.Empty);
    }

    /// <summary>
    /// Map version: the days template when more than one day is left, otherwise a single template
    /// that gets zero-padded hours, minutes and seconds.
    /// </summary>
    public string GetMapFormattedTimeString()
    {
        if (dateEnd == DateTime.MaxValue && time <= 0) return GetMapButtonLabel();
        TimeSpan leftTS = dateEnd - UserDataStorage.serverNowTime;
        if (!isAvailable())
        {
            leftTS = dateStart - UserDataStorage.serverNowTime;
        }
        if (time > 0)
        {
            bool associateByBillingId = true;
            BundleSaveDataObscured bundleSaveData = UserDataBankModule.GetBundleSaveDataById(this.id, associateByBillingId);
            leftTS = bundleSaveData.appearDate.AddSeconds(time) - UserDataStorage.serverNowTime;
        }

        string timeStringCode;
        if (leftTS.TotalDays > 1)
        {
            if (isAvailable())
                timeStringCode = "#map_bundle_expire_string_days";
            else
                timeStringCode = "#map_bundle_start_string_days";
        }
        else
        {
            if (isAvailable())
                timeStringCode = "#map_bundle_expire_string_minutes";
            else
                timeStringCode = "#map_bundle_start_string_minutes";
        }

        // For example, 5 hours 3 minutes 9 seconds give "05", "03" and "09".
        var hour = leftTS.Hours < 10 ? "0" + leftTS.Hours : "" + leftTS.Hours;
        var minute = leftTS.Minutes < 10 ? "0" + leftTS.Minutes : "" + leftTS.Minutes;
        var second = leftTS.Seconds < 10 ? "0" + leftTS.Seconds : "" + leftTS.Seconds;

        return Localization.instance.Get(timeStringCode).Replace("%days%", (int)(leftTS.TotalDays + 1) + string.Empty)
            .Replace("%hours%", hour + string.Empty)
            .Replace("%minutes%", minute + string.Empty)
        .Replace("%seconds%", second + string.Empty);
    }

    /// <summary>
    /// Applying the purchase is left to UserDataBankModule, which receives the whole bundle.
    /// </summary>
    public void Purchase()
    {

        UserDataBankModule.ApplyBundleLot(this);
    }

    /// <summary>
    /// Matching is case-sensitive; any other string, blank included, gives None.
    /// </summary>
    public static BundlePaymentType GetPaymentTypeByString(string type)
    {
        switch (type)
        {
            case "bank":
                return BundlePaymentType.Bank;
            case "first_buy":
                return BundlePaymentType.FirstBuy;
            case "gems":
                return BundlePaymentType.Gems;
            case "gold":
                return BundlePaymentType.Gold;
            default:
                return BundlePaymentType.None;
        }
    }

    /// <summary>
    /// Only "left" and "right" match, case-sensitively; anything else gives None.
    /// </summary>
    public static IconPosition GetPositionByString(string position)
    {
        switch (position)
        {
            case "left":
                return IconPosition.Left;
            case "right":
                return IconPosition.Right;
            default:
                return IconPosition.None;
        }
    }
}
