/*
 * Describes one bank offer, which is a lot of resources bought for real money. It is built from a
 * table row keyed by column name and decides at runtime whether it can be offered. The row
 * constructor fills fields and uses per-column defaults for blank cells. CanBuy combines the lot's
 * save data from UserDataBankModule, the player's payment total and a chained lock on another lot.
 * Purchase passes the lot to UserDataBankModule to validate, apply and record it,
 * RecieveAllValidationsComplete reports the sale to analytics, and GetPrices prefers
 * store-localised prices from the cached PurchasableItem.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class BankItemData {

	/// <summary>
	/// The -1 default makes CanBuy reject the lot until a row supplies an id.
	/// </summary>
	public int id = -1, position; 
	public string name;
	public ResourceType type;
	public int count;
	public float price, ok_price;
	public float luckyGemMultiplier = 1.0f;
	public string bonus_item_name, bonus_item_name_to_show;
	public bool one_time, best_selling;
	/// <summary>
	/// These bounds form a half-open window [start_payment, end_payment) on the player's total
	/// payments. The defaults leave it open when the columns are blank.
	/// </summary>
	public float start_payment = -1.0f, end_payment = float.MaxValue;
	/// <summary>
	/// A value of -1 means no earlier lot is required. Otherwise this is the id of a lot that must
	/// be bought, or must have timed out, before this one is offered (see CanBuy).
	/// </summary>
	public int prev_lot_lock = -1;
	public int days = 1;
	public int upgradeToLot = -1;
	public Color back_1_color = new Color(0f, 0.12941177f, 0.20784314f);
	public Color back_2_color = new Color(0f, 0.3137255f, 0.5019608f);
	public Color back_3_color = new Color(0f, 0.5019608f, 0.6313726f);
	private string frame_sprite;
	private string image_sprite;
	public Color frame_color;
	public float time;

	public bool invisible;

	public bool hasPrevId;
	public int prevID;
	public bool hasPrevCount;
	public int prevCount;
	public bool hasPrevPrice;
	public float prevPrice;

	public bool isAction;

	public bool show_after_buy = false;

	public List<int> boosts;

	/// <summary>
	/// The reward is built once, on first access, with count 1 and the elite flag set. Later edits
	/// to bonus_item_name do not reach the cached reward.
	/// </summary>
	public LevelReward bonusReward
	{
		get
		{
			if (_bonusReward == null)
			{
				_bonusReward = new LevelReward(1, bonus_item_name, true);
                _bonusReward.is_elite = true;
				
			}
			return _bonusReward;
		}
	}
	private LevelReward _bonusReward;

	public LevelReward bonusShowReward
	{
		get
		{
			// Only an empty string falls back to bonus_item_name; a null name is kept as is.
			if (bonus_item_name_to_show == string.Empty)
			{
				bonus_item_name_to_show = bonus_item_name;
			}
			return _bonusShowReward ?? (_bonusShowReward = new LevelReward(1, bonus_item_name_to_show, true));
		}
	}
	private LevelReward _bonusShowReward;

	public BankItemData()
	{
	}

	/// <summary>
	/// Columns and ItemArray are read in parallel by index, and null cells become string.Empty.
	/// Columns not listed below are ignored.
	/// </summary>
	public BankItemData( MyDataRow row )
		
	{
		for (int i = 0; i < row.ItemArray.Length; i++) {
			
			string column = row.Columns[i];
			string value = row.ItemArray [i] != null ? row.ItemArray [i].ToString () : string.Empty;

            // Blank cells in these columns become "-1" so the numeric parse below succeeds. For
            // boosts, that placeholder is removed after the loop.
            if(column == "prev_lot_lock" || column == "upgrade_to_lot" || column == "boosts")
			{
				if (value == string.Empty)
				{
					value = "-1";
				}
			}

			switch (column)
			{
			case "id":
				id = Convert.ToInt32 (value);
				break;

			case "position":
				position = Convert.ToInt32(value);
				break;

			case "name":
				name = value;
				break;

			case "type":
				type = UserDataStorage.GetResourceTypeByString (value);
				break;

			case "count":
				count = int.Parse (value);
				break;

			case "price":
				price = MyUtil.ParseStringToFloat (value);
				break;

			case "ok_price":
				ok_price = MyUtil.ParseStringToFloat (value);
				break;

			case "bonus_item":
				bonus_item_name = value;
				break;

			case "bonus_item_name_to_show":
				bonus_item_name_to_show = value;
				break;

			case "one_time":
				// Flags are true only for the exact text "1"; "true", "yes" or a blank cell all
				// give false.
				this.one_time = value == "1";
				break;

			case "best_selling":
				best_selling = value == "1";
				break;

			case "frame_sprite":
				frame_sprite = value;
				break;

			case "image_sprite":
				image_sprite = value;
				break;

			case "frame_color":
				frame_color = MyUtil.ColorByString( value, 1  );
				break;

			case "invisible":
				invisible = value == "1";
				break;

			case "is_action":
				isAction = value == "1";
				break;

			case "show_after_buy":
				show_after_buy = value == "1";
				break;

			case "start_payment":
				// A blank cell restores the open-window default instead of being parsed.
				start_payment = value == string.Empty ? -1 : MyUtil.ParseStringToFloat(value);
				break;

			case "end_payment":
				end_payment = value == string.Empty ? float.MaxValue : MyUtil.ParseStringToFloat(value);
				break;

			case "days":
				days = Convert.ToInt32(value);
				break;

			case "prev_lot_lock":
				prev_lot_lock = Convert.ToInt32( value );
				break;

			case "upgrade_to_lot":
				upgradeToLot = int.Parse( value );
				break;

			case "boosts":
				boosts = new List<int>(MyUtil.IntListFromString(value));
				break;

			case "back_1_color":
				// A blank cell keeps the colour already set by the field initialiser.
				if (value != string.Empty) {
					back_1_color = MyUtil.ColorByString(value, 1);
				}
				break;
			case "back_2_color":
				if (value != string.Empty) {
					back_2_color = MyUtil.ColorByString(value, 1);
				}
				break;
			case "back_3_color":
				if (value != string.Empty) {
					back_3_color = MyUtil.ColorByString(value, 1);
				}
				break;

			case "time":
				if (value != string.Empty) {
					time = MyUtil.ParseStringToFloat(value);
				}
				break;
			case "prev_id":
				// The has-flag records whether a value was given, because a stored 0 is otherwise
				// indistinguishable from an absent one.
				hasPrevId = value != string.Empty;
				if (hasPrevId) prevID = int.Parse(value);
				break;
			case "prev_count":
				hasPrevCount = value != string.Empty;
				if (hasPrevCount) prevCount = int.Parse(value);
				break;
			case "prev_price":
				hasPrevPrice = value != string.Empty;
				if (hasPrevPrice) prevPrice = MyUtil.ParseStringToFloat(value);
				break;
			case "lucky_gem_multiplier":
				if (value != string.Empty) {
					luckyGemMultiplier = MyUtil.ParseStringToFloat(value);
				}
				break;
			}
		}
		
		// A single -1 entry is the blank-cell placeholder set above, so it becomes an empty list.
		if (boosts.Count == 1 && boosts[0] == -1)
		{
			boosts = new List<int>();
		}
	}

	/// <summary>
	/// The clone gets its own boosts list, so changing the clone's list leaves this one untouched.
	/// The cached bonus rewards and purchasable item are not copied and are rebuilt lazily on the
	/// clone.
	/// </summary>
	public BankItemData Clone()
	{
		var item = new BankItemData()
		{
			id = id,
			position = position,
			name = name,
			type = type,
			count = count,
			price = price,
						ok_price = ok_price,
			bonus_item_name = bonus_item_name,
			bonus_item_name_to_show = bonus_item_name_to_show,
			one_time = one_time,
			best_selling = best_selling,
			days = days,
			back_1_color = back_1_color,
			back_2_color = back_2_color,
			back_3_color = back_3_color,
			time = time,
			invisible = invisible,
			luckyGemMultiplier = luckyGemMultiplier,
			start_payment = start_payment,
			end_payment = end_payment,
			frame_sprite = frame_sprite,
			image_sprite = image_sprite,
			frame_color = frame_color,
			hasPrevId = hasPrevId,
			prevID = prevID,
			hasPrevCount = hasPrevCount,
			prevCount = prevCount,
			hasPrevPrice = hasPrevPrice,
			prevPrice = prevPrice,
			isAction = isAction,
			prev_lot_lock = prev_lot_lock,
			show_after_buy = show_after_buy,
			upgradeToLot = upgradeToLot,
			boosts = new List<int>(this.boosts),
		};
		return item;
	}

	public string GetImageSprite()
	{
		return image_sprite;
	}

	public string GetFrameSprite()
	{
		return frame_sprite;
	}
	
	public string GetName()
	{
		// The localisation key wraps the name: for example, name "pack1" looks up "#pack1_name".
		return Localization.instance.Get( "#" + name + "_name" );
	}

	public int GetBonusCount()
	{
		// The bonus is the value of count at the per-unit rate minus this lot's price, truncated
		// toward zero. For example, a rate of 0.01 with count 1200 and price 9.99 gives 12 - 9.99
		// = 2.01, which returns 2.
		float pricePerOne = BankDataHelper.PricePerOne(type);
		float totalPrice = pricePerOne * count;

		return (int)(totalPrice - price);
	}

	public float GetTimeRemains()
	{
		// A time of 0 means the lot has no timer.
		if (time == 0)
		{
			return 0;
		}

		// The remaining time counts down from the lot's FirstAppearTime in its save data and uses
		// local clock time. For example, with time 3600 and the lot first shown 1000 s ago, it
		// returns 2600; after expiry it stays at 0.
		BankItemSaveDataObscured bankSaveData = UserDataBankModule.GetBankSaveData(id);
		TimeSpan ts = DateTime.Now - bankSaveData.FirstAppearTime;

		return (float)Math.Max(0, time - ts.TotalSeconds);
	}

	public bool CanBuy()
	{
		// Every check must pass to offer the lot: a one-time lot must not yet be bought, and any
		// timer must still be running. A show_after_buy lot needs an earlier purchase of any lot.
		// Payments must lie inside the window, the id must be set, and any required earlier lot
		// must be unlocked.
		bool countLimit = !one_time || !UserDataBankModule.HasBoughtBankItem(id);
		bool timeLimit = time == 0 || GetTimeRemains() > 0;

		bool hasBoughtSomething = UserDataBankModule.HasBoughtAnyBankItem();

		bool show = (show_after_buy && hasBoughtSomething) || (!show_after_buy);

		float payments = UserDataStorage.GetPayments();
		bool paymentStatus = payments >= start_payment && payments < end_payment;

		// The earlier lot unlocks this one either once it is bought or, if it is timed, once its
		// timer reaches 0. An untimed earlier lot that was never bought keeps this lot hidden.
		bool prevLotLock = prev_lot_lock == -1
			|| UserDataBankModule.HasBoughtBankItem(prev_lot_lock) 
				|| (BankDataHelper.GetBankItemById(prev_lot_lock).time > 0 
				&& BankDataHelper.GetBankItemById(prev_lot_lock).GetTimeRemains() == 0);

		return show && countLimit && id != -1 && paymentStatus && timeLimit && prevLotLock;
	}

	public void Purchase( string transactionId )
	{
		// The lot is validated first, then applied with the transaction id, and finally stored as
		// revertable data under that same id.
		UserDataBankModule.ValidateBankItem(this);
		UserDataBankModule.ApplyTicket( this, transactionId, false );
		UserDataBankModule.AddRevertableBankData(this, transactionId);
	}

	public void Upgrade( BankItemData bankItemData )
	{
	}

    public void RecieveAllValidationsComplete()
    {
		// Analytics events are sent only after statistics are initialised, but the spend total at
		// the end is updated either way.
		if (StatisticsHelper.STATISTIC_INITED)
		{
			// The key has the form "BankPayment:" + type + "_" + id. Its colon is replaced with an
			// underscore for the SendFlury event name.
			string eventKey = "BankPayment:" + type.ToString() + "_" + id;
			// The price is sent in cents, rounded: for example, 4.99 becomes 499.
			GA.API.Business.NewEvent(eventKey, "USD", Mathf.RoundToInt(price * 100f));

			Dictionary<string, string> dict = new Dictionary<string, string>();
			dict.Add("price", price.ToString() + "");

			StatisticsHelper.SendFlury( eventKey.Replace(":", "_"), dict );

			purchasable_item = GetPurchasableItem();
			if (purchasable_item != null)
			{
				StatisticsHelper.SendPurchaseToMAT(purchasable_item);
				StatisticsHelper.SendPurchaseToAppsFlyer(purchasable_item);
			}
			else
			{
				Debug.LogError("purchasable_item == null for BankItem with name == " + name);
			}
		}

		StatisticsHelper.CurrentDolarsSpend += price;
    }

	public PurchasableItem GetPurchasableItem()
	{
		// The lookup by name is cached once it finds an item. A null result is not cached, so the
		// lookup is retried on the next call.
		return purchasable_item ?? (purchasable_item = BankManager.GetPurchasableItemById(name));
	}

	private PurchasableItem purchasable_item;

	public void GetPrices( out float price, out float prevPrice, out string currency, out string formatted_price, out string formatted_prev_price)
	{
		// Table prices with "$" are the defaults. When the store item is valid, they are replaced
		// with local-currency values.
		price = this.price;
		prevPrice = this.prevPrice;
		currency = "$";
		formatted_price = currency + " " + price.ToString();
		formatted_prev_price = currency + " " + prevPrice.ToString();
        PurchasableItem punityItem = GetPurchasableItem();
        if (punityItem != null && punityItem.IsValid)
        {
            Debug.Log(punityItem.name + ", currency: " + punityItem.isoCurrencySymbol + ", price: " + punityItem.priceInLocalCurrency + ", localizedPriceString: " + punityItem.localizedPriceString);
            price = (float)punityItem.priceInLocalCurrency;
			// The earlier price keeps its ratio to the table price. For example, table 4.99 and
			// 9.99 with a local price of 399 gives 399 × 9.99 / 4.99 ≈ 798.80.
			prevPrice = price * this.prevPrice / this.price;
			prevPrice = (float)Math.Round(prevPrice, 2);
            currency = punityItem.isoCurrencySymbol;
            formatted_price = BankItem.GetFormattedPrice(punityItem, string.Empty);
			// When the local price prints without a decimal point, the earlier price is truncated
			// to match: 798.8 becomes 798.
			if (!price.ToString().Contains(".")) prevPrice = (int) prevPrice;
			formatted_prev_price = BankItem.GetFormattedPrice(punityItem, prevPrice.ToString());

        }
        else
        {
            price = this.price;
            prevPrice = this.prevPrice;
            currency = "$";
            formatted_price = currency + " " + price.ToString();
            formatted_prev_price = currency + " " + prevPrice.ToString();
        }
        
	}

}

/// <summary>
/// Per-lot save state. FirstAppearTime is the start point for GetTimeRemains.
/// </summary>
public class BankItemSaveData 
{
	public int id { get; set; }
	public int bought_count { get; set; }
	public int bought_count_stage { get; set; }
	public int bought_count_debug { get; set; }
	public DateTime FirstAppearTime { get; set; }

	public BankItemSaveDataObscured ToBankItemSaveDataObscured()
	{
		return new BankItemSaveDataObscured
		{
			id = id,
			bought_count = bought_count,
			bought_count_debug = bought_count_debug,
			bought_count_stage = bought_count_stage,
			FirstAppearTime = FirstAppearTime,
		};
	}

	public static implicit operator BankItemSaveDataObscured(BankItemSaveData value)
	{
		// A null value maps to null. Otherwise all five properties are copied into a new obscured
		// object.
		if (value == null) return null;
		return value.ToBankItemSaveDataObscured();
	}
}
