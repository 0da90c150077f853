/*
 * Builds and updates one reward slot in a premium chest display. createItem clones a prefab that
 * is loaded from Resources on first use, places it under a parent and calls initItem. initItem
 * shows the child visuals that fit the reward type: a resource sprite with a quantity, an item
 * icon, or a monster with its grade, rarity stars and inborn badge. Later, setCollected plays a
 * capture success or fail effect at once, then changes the chance label after SHOW_RESULT_DELAY
 * seconds. Each child widget is found by name on first access and then cached.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PremiumChestItem : MonoBehaviourExt
{
    private const float SHOW_RESULT_DELAY = 0.3f;

	/// <summary>
	/// Loaded once and shared by every instance; the same pattern of finding on first use and
	/// caching repeats in the child widget properties below.
	/// </summary>
	private static GameObject __itemPref;
	private static GameObject _itemPref
	{
		get
		{
			if (__itemPref == null)
			{
				__itemPref = (GameObject)Resources.Load("Prefabs/PremiumChestItem");
			}
			return __itemPref;
		}
	}

	private UISprite __image;
	private UISprite _image
	{
		get
		{
			if (__image == null)
			{
				__image = transform.Find("Image").GetComponent<UISprite>();
			}
			return __image;
		}
	}
	
	private Monster _MonsterImage;
	private Monster MonsterImage
	{
		get
		{
			if(_MonsterImage == null)
			{
				_MonsterImage = transform.Find("MonsterImage").GetComponent<Monster>();
			}
			return _MonsterImage;
		}
	}
	
	private UISprite __itemImage;
	private UISprite _itemImage
	{
		get
		{
			if(__itemImage == null)
			{
				__itemImage = transform.Find("ItemImage").GetComponent<UISprite>();
			}
			return __itemImage;
		}
	}
	
	private UISprite _Postament;
	private UISprite Postament
	{
		get
		{
			if(_Postament == null)
			{
				_Postament = transform.Find("Postament").GetComponent<UISprite>();
			}
			return _Postament;
		}
	}
	
	private UILabel __quantity;
	private UILabel _quantity
	{
		get
		{
			if (__quantity == null)
			{
				__quantity = transform.Find("Quantity").GetComponent<UILabel>();
			}
			return __quantity;
		}
	}
	
	private UILabel __grade;
	private UILabel _grade
	{
		get
		{
			return __grade ?? (__grade = transform.Find("Grade").GetComponent<UILabel>());
		}
	}

	private UILabel __chance;
	private UILabel _chance
	{
		get
		{
			return __chance ?? (__chance = transform.Find("Chance").GetComponent<UILabel>());
		}
	}
	
	private GameObject __rarity;
	private GameObject _rarity
	{
		get
		{
			if (__rarity == null)
			{
				__rarity = transform.Find("Rarity").gameObject;
			}
			return __rarity;
		}
	}
	
	private UISprite __inborn;
	private UISprite _inborn
	{
		get
		{
			if(__inborn == null)
			{
				__inborn = transform.Find("Inborn").GetComponent<UISprite>();
			}
			return __inborn;
		}
	}
	
	private List<UISprite> __rarityStars;
	/// <summary>
	/// Collects Star_1 to Star_N, where N is the child count of Rarity, so list index i maps to
	/// Star_(i+1); each Rarity child is expected to follow that naming.
	/// </summary>
	private List<UISprite> _rarityStars
	{
		get
		{
			if(__rarityStars == null)
			{
				__rarityStars = new List<UISprite>();
				for(int i = 1; i <= _rarity.transform.childCount; i++)
				{
					__rarityStars.Add(transform.Find("Rarity/Star_" + i).GetComponent<UISprite>());
				}
			}
			return __rarityStars;
		}
	}

	public PremiumChestData.PremiumRewardItem curItem;
    public bool isSmallestChance;

	/// <summary>
	/// Forces local z to -1 whatever z coords holds, and names the object item_&lt;reward
	/// id&gt;_&lt;chance&gt;.
	/// </summary>
	public static PremiumChestItem createItem(Transform parent, Vector3 coords, PremiumChestData.PremiumRewardItem item, bool isSmallestChance)
	{
		GameObject itemObj = (GameObject)Instantiate(_itemPref);
		itemObj.transform.parent = parent;
		itemObj.transform.localPosition = new Vector3(coords.x, coords.y, -1.0f);
		// Setting transform.parent keeps the world scale, which alters localScale under a scaled
		// parent, so the prefab's local scale is copied back.
		itemObj.transform.localScale = _itemPref.transform.localScale;
		
		itemObj.name = "item_" + item.reward.reward_id + "_" + item.chance;

		PremiumChestItem newItem = itemObj.transform.GetComponent<PremiumChestItem>();
		newItem.initItem(item, isSmallestChance);

		return newItem;
	}

    /// <summary>
    /// Can be called again on a pooled slot, so the chance text, colour and alpha that setCollected
    /// may have changed are reset first.
    /// </summary>
    public void initItem(PremiumChestData.PremiumRewardItem item, bool _isSmallestChance)
	{
        isSmallestChance = _isSmallestChance;
		this.curItem = item;
		_chance.text = string.Empty;
        Postament.spriteName = isSmallestChance ? "stat_bg_2" : "stat_bg";
		_chance.color = Color.green;

		_image.alpha = 1f;
		_itemImage.alpha = 1f;
		MonsterImage.Image.alpha = 1f;


        GetComponent<DescriptionShower>().tipString = item.reward.GetTip();

        // Only essence, exp, gold, gems and item rewards get an active collider; monster and any
        // other reward types have it disabled.
        GetComponent<BoxCollider>().enabled = item.reward.Type == LevelReward.RewardType.ESSENCE || item.reward.Type == LevelReward.RewardType.EXP || item.reward.Type == LevelReward.RewardType.GOLD || item.reward.Type == LevelReward.RewardType.GEMS || item.reward.Type == LevelReward.RewardType.ITEM;


        // Any type other than ITEM or MONSTER counts as a plain resource and shows the sprite
        // chosen by GetInterfaceSpriteByType.
        if (item.reward.Type != LevelReward.RewardType.ITEM && item.reward.Type != LevelReward.RewardType.MONSTER)
        {
			_inborn.gameObject.SetActive(false);
			_rarity.SetActive(false);
			_quantity.gameObject.SetActive(true);
			_quantity.text = item.reward.quantity.ToString() + string.Empty;
			_grade.text = string.Empty;
			_image.gameObject.SetActive(true);
			_itemImage.gameObject.SetActive(false);
			MonsterImage.gameObject.SetActive(false);
			
			_image.spriteName = item.reward.GetInterfaceSpriteByType();
		}
		else if (item.reward.Type == LevelReward.RewardType.ITEM)
		{
			_inborn.gameObject.SetActive(false);
			_rarity.SetActive(false);
			_quantity.gameObject.SetActive(true);
			_quantity.text = item.reward.quantity.ToString() + string.Empty;
			_grade.text = string.Empty;
			_image.gameObject.SetActive(false);
			_itemImage.gameObject.SetActive(true);
			MonsterImage.gameObject.SetActive(false);
			
			_itemImage.spriteName = ItemsDataHelper.GetItemDataById(item.reward.item_reward_id).image;
		}
		else if (item.reward.Type == LevelReward.RewardType.MONSTER)
        {
			MonsterData monsterData = MonsterDataHelper.GetMonsterDataById(item.reward.item_reward_id, true);
			// The inborn modifier is rebuilt on the fetched data before display, so the badge and
			// tooltip reflect it.
			monsterData.inbornModificator = monsterData.CreateFullMegaEvolveInbornModifier(false, true, false);
            if (monsterData.inbornModificator != null && monsterData.inbornModificator.HasInbornBonus())
            {
				_inborn.gameObject.SetActive(true);
				_inborn.spriteName = InbornModifierObscured.GetSpriteByType(monsterData.inbornModificator.modifierType);
                string tip = monsterData.inbornModificator.modifierType.ToString().ToLower();
                // %val% is truncated and %maxVal% is rounded, e.g. modifier 0.157 gives 15 and
                // maxInbornModifier 0.25 gives 25.
                _inborn.GetComponent<DescriptionShower>().tipString =
                    Localization.instance.Get("#hint_monster_plus_" + tip)
                    .Replace("%val%", ((int)(monsterData.inbornModificator.modifier * 100)).ToString())
                    .Replace("%maxVal%", Convert.ToInt32(monsterData.maxInbornModifier * 100).ToString());
            }
			else
			{
				_inborn.gameObject.SetActive(false);
			}
			_rarity.SetActive(true);
			_quantity.gameObject.SetActive(false);
			
			_grade.text = "[grade_" + (int)monsterData.grade + "]";
			_image.gameObject.SetActive(false);
			_itemImage.gameObject.SetActive(false);
			MonsterImage.gameObject.SetActive(true);
			MonsterImage.Data = monsterData;
			
			int rarity = (int)monsterData.rarity;
			int maxRarity = (int)monsterData.max_rarity;
			// Reading _rarityStars.Count fills the cached list first, so the loop body can index
			// the backing field directly. With rarity 3 and max_rarity 5, stars 0 to 4 are shown,
			// 0 to 2 white and 3 to 4 grey.
			for(int i = 0; i < _rarityStars.Count; i++)
			{
				__rarityStars[i].gameObject.SetActive(i < maxRarity);
				__rarityStars[i].color = i < rarity ? Color.white : Color.grey;
			}
			// Moves the star row left by 11.5 for each possible star to keep it centred, e.g.
			// max_rarity 5 gives x = -57.5 + 7 = -50.5.
			_rarity.transform.localPosition = new Vector3((-11.5f * maxRarity) + 7.0f, _rarity.transform.localPosition.y, _rarity.transform.localPosition.z);
		}
    }

	/// <summary>
	/// The effect spawns at once at the monster image's local x and y with z 0, while the label
	/// change waits for the delay.
	/// </summary>
	public void setCollected(bool isCollected)
	{
		_chance.text = string.Empty;
		Vector3 effectPos = new Vector3(MonsterImage.transform.localPosition.x, MonsterImage.transform.localPosition.y, 0.0f);
		var effectType = SkillEffect.EffectType.NO_TYPE;
		if (isCollected)
		{
			effectType = SkillEffect.EffectType.CAPTURE_SUCSESS;
		} else
		{
			effectType = SkillEffect.EffectType.CAPTURE_FAIL;
			// A failed collect dims every image to 0.6; initItem restores them to 1.
			_image.alpha = 0.6f;
			_itemImage.alpha = 0.6f;
			MonsterImage.Image.alpha = 0.6f;
		}
		
		Common.VoidDelegate showResult = () =>
		{
			if (isCollected)
			{
				_chance.text = Localization.instance.Get("#premium_collected");
				_chance.color = Color.green;
			}
			else
			{
				_chance.color = Color.grey;
			}
		};
		
		// The lambda captures isCollected, so the delayed call applies the result passed in here.
		Initializer.WaitForProcedure(SHOW_RESULT_DELAY, showResult);
		SkillEffect.CreateEffect(transform, effectPos, effectType, true, true);
	}
}
