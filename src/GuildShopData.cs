/*
 * Describes one guild shop offer read from a table row: a reward name sold in a small and a big
 * quantity, each with its own price, plus display colours and buying rules. The constructor
 * matches columns by name and parses every cell as both int and float before choosing which result
 * to keep. The two LevelReward objects are created lazily from the name and the counts and are
 * marked elite. CanBuy checks the player's guild rank, and canBuyInGuildCastleShop compares
 * today's purchases of this id with a daily limit.
 */
using UnityEngine;

public class GuildShopData
{
	public enum ShopMode
	{
		None = 0,
		Items = 1,
		Keys = 2
	}

	public GuildShopData(MyDataRow row)
	{
		for (int i = 0; i < row.ItemArray.Length; i++)
		{
			string attribute = row.Columns[i];
			// A null cell becomes non-numeric text, so both parses fail and any numeric field read
			// from it gets 0.
			string stringValue = (row.ItemArray[i] != null) ? row.ItemArray[i].ToString() : "no attribute";
			int intValue;
			// A failed parse is not reported, so non-numeric text leaves intValue at 0.
			int.TryParse(stringValue, out intValue);
			float floatValue;
			float.TryParse(stringValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out floatValue);
			
			switch (attribute)
			{
			case "id":
				id = intValue;
				break;
			case "reward_name":
				rewardName = stringValue;
				break;
			case "reward_small_quantity":
				smallCount = intValue;
				break;
			case "reward_big_quantity":
				bigCount = intValue;
				break;
			case "price_small":
				// Prices are read as float, so a value like "1.5" keeps its fraction.
				smallPrice = floatValue;
				break;
			case "price_big":
				bigPrice = floatValue;
				break;
			case "mode":
				mode = GetModeByString(stringValue);
				break;
			case "image":
				image = stringValue;
				break;
			case "image_color":
				imageColor = MyUtil.ColorByString(stringValue, 1f);
				break;
			case "frame_color":
				frameColor = MyUtil.ColorByString(stringValue, 1f);
				break;
			case "back_1_color":
				bg1Color = MyUtil.ColorByString(stringValue, 1f);
				break;
			case "back_2_color":
				bg2Color = MyUtil.ColorByString(stringValue, 1f);
				break;
			case "back_3_color":
				bg3Color = MyUtil.ColorByString(stringValue, 1f);
				break;
			case "member_can_buy":
				// Only the exact text "1" turns this on, so "true" or "01" read as false.
				member_can_buy = (stringValue == "1");
				break;
			case "weightCoeff":
				weightCoeff = MyUtil.ValueToFloat(stringValue);
				break;		
            }
        }
	}
	
	public int id { get; private set; }
	public string rewardName { get; private set; }
	public int smallCount { get; private set; }
	public int bigCount { get; private set; }
	public float smallPrice { get; private set; }
	public float bigPrice { get; private set; }
	public ShopMode mode { get; private set; }
	public string image { get; private set; }
	public Color imageColor { get; private set; }
	public Color frameColor { get; private set; }
	public Color bg1Color { get; private set; }
	public Color bg2Color { get; private set; }
	public Color bg3Color { get; private set; }
	public bool member_can_buy { get; private set; }
	public float weightCoeff { get; private set; }

	private LevelReward _smallReward;
	private LevelReward _bigReward;

	public LevelReward smallReward
	{
		get
		{
			// Created once and then cached. The name and counts are set only by the constructor,
			// so the cached reward matches them.
			if (_smallReward == null)
			{
				_smallReward = new LevelReward(rewardName, smallCount);
				_smallReward.is_elite = true;
			}
			
			return _smallReward;
		}
	}
	
	public LevelReward bigReward
	{
		get
		{
			if (_bigReward == null)
			{
				_bigReward = new LevelReward(rewardName, bigCount);
				_bigReward.is_elite = true;
			}
			
			return _bigReward;
		}
	}

	public bool CanBuy(PlayerGuildRank player_rank)
	{
		// Officers, the guild master and treasurers can always buy, while other ranks can buy only
		// when member_can_buy is set.
		return member_can_buy || 
			player_rank == PlayerGuildRank.OFFICER ||
			player_rank == PlayerGuildRank.GM ||
			player_rank == PlayerGuildRank.TREASURER;
	}

	public bool canBuyInGuildCastleShop()
	{
		bool result = true;
		// Each entry in today's list is one purchase. For example, with a limit of 2 and this id
		// listed twice, the result is false.
		var count = UserDataStorage.guidCastleShopItemsBoughtToday.FindAll(x => x == id).Count;
		result = count < Constants.guild_castle_shop_can_buy_count;

		return result;
	}

	/// <summary>
	/// The match is exact and case-sensitive, so any other text, including "no attribute", gives
	/// None.
	/// </summary>
	public static ShopMode GetModeByString(string str)
	{
		switch(str)
		{
		case "items":
			return GuildShopData.ShopMode.Items;
		case "keys":
			return GuildShopData.ShopMode.Keys;
		}
		return GuildShopData.ShopMode.None;
	}

	public string GetName()
	{
		string result = smallReward.LongTitle();

		return result;
	}

	public string GetOldName()
	{
		return Localization.instance.Get("#guild_shop_element_title_"+id);
	}
	
	public string GetDescription()
	{
		return Localization.instance.Get("#guild_shop_element_description_"+id);
	}
}
