/*
 * Fills the cells of a daily reward grid. DayRewardDayElement shows one day's reward, either as a
 * monster preview or as an item sprite picked by atlas number. DayRewardWeekElement shows a
 * monster with its grade, a row of stars and a highlight effect. Each child widget is found by
 * name under the element's transform on first use and then cached in a backing field, so the
 * prefab must contain those child names. Both elements dim collected rewards to 0.6 alpha and show
 * a check mark, and they color the day label with DailyRewardWindow's selected or unselected text
 * color depending on whether it is the current day.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class DayRewardDayElement : MonoBehaviour
{
	UISprite _back;
	UISprite back
	{
		get
		{
			if (_back == null)
			{
				_back = transform.Find("Back").GetComponent<UISprite>();
			}

			return _back;
		}
	}

	UISprite _glow;
	UISprite glow
	{
		get
		{
			if (_glow == null)
			{
				_glow = transform.Find("Glow").GetComponent<UISprite>();
			}

			return _glow;
		}
	}

	UISprite _image;
	UISprite image
	{
		get
		{
			if (_image == null)
			{
				_image = transform.Find("Image").GetComponent<UISprite>();
			}

			return _image;
		}
	}

	UISprite _image2;
	UISprite image2
	{
		get
		{
			if (_image2 == null)
			{
				_image2 = transform.Find("Image2").GetComponent<UISprite>();
			}

			return _image2;
		}
	}

	Monster _monster;
	Monster monster
	{
		get
		{
			if (_monster == null)
			{
				_monster = transform.Find("Monster").GetComponent<Monster>();
			}

			return _monster;
		}
	}

	UILabel _title;
	UILabel title
	{
		get
		{
			if (_title == null)
			{
				_title = transform.Find("Label").GetComponent<UILabel>();
			}

			return _title;
		}
	}

	UILabel _count;
	UILabel count
	{
		get
		{
			if (_count == null)
			{
				_count = transform.Find("Count").GetComponent<UILabel>();
			}

			return _count;
		}
	}

	UISprite _check;
	UISprite check
	{
		get
		{
			if (_check == null)
			{
				_check = transform.Find("Check").GetComponent<UISprite>();
			}

			return _check;
		}
	}

	/// <summary>
	/// Sets up the cell for one day. A monster reward hides both item sprites and the count and
	/// shows the monster preview. Any other reward hides the preview and enables only the sprite
	/// that matches GetAtlasNum: 1 uses Image and 2 uses Image2. The glow, check mark and title are
	/// set in either case.
	/// </summary>
	public void InitReward(DailyRewardStaticData staticData, bool isCollected = false, bool isNow = false)
	{
		if (staticData.reward.Type == LevelReward.RewardType.MONSTER)
		{
			monster.Data = MonsterDataHelper.GetMonsterDataById(staticData.reward.GetMonsterId(), true);
			monster.gameObject.SetActive(true);
			monster.Image.alpha = isCollected ? 0.6f : 1.0f;
			image.enabled = false;
			image2.enabled = false;
			count.enabled = false;
		}
		else
		{      
			monster.gameObject.SetActive(false);   

			int altasNum = staticData.GetAtlasNum();
			image.enabled = altasNum == 1;
			image2.enabled = altasNum == 2;
			// The quantity label shows only for stacks larger than one that are not yet collected.
			// For example, quantity 5 uncollected shows "+5", while quantity 1 hides the label.
			count.enabled = staticData.reward.quantity > 1 && !(isCollected);

			UISprite curImageSprite = null;

			if ( altasNum == 1 )
			{
				curImageSprite = image;
			}
			else if ( altasNum == 2 )
			{
				curImageSprite = image2;
			}

			if (curImageSprite != null)
			{
				curImageSprite.spriteName = staticData.GetImageSprite();
				curImageSprite.MakePixelPerfect();
				curImageSprite.alpha = isCollected ? 0.6f : 1.0f;

				// After MakePixelPerfect, the sprite is resized so its larger side becomes 105
				// units. For example, a 210x140 sprite gives scale 2 and is divided down to
				// 105x70.
				float scale = Mathf.Max(curImageSprite.transform.localScale.x, curImageSprite.transform.localScale.y) / 105.0f;
				curImageSprite.transform.localScale /= scale;
			}
			else
			{
				// An atlas number other than 1 or 2 leaves both item sprites disabled and only
				// logs an error.
				Debug.LogError(staticData.ToString() + " Wrong altlasNum. curImageSprite == null");
			}

			count.text = "+" + staticData.reward.quantity;
		}

		glow.enabled = isNow;
		check.enabled = isCollected;


		// The %day% token in the localized day template is replaced with this reward's day number.
		title.text = Localization.instance.Get("#daily_reward_day").Replace("%day%", staticData.day + "");
		title.color = isNow ? DailyRewardWindow.SELECTED_TEXT : DailyRewardWindow.UNSELECTED_TEXT;      
	}
}


public class DayRewardWeekElement : MonoBehaviour
{
	GameObject _lightEff;
	GameObject lightEff
	{
		get
		{
			if (_lightEff == null)
			{
				_lightEff =	transform.Find("EffectContainer").gameObject;			
			}

			return _lightEff;
		}
	}

	UILabel _nameLabel;
	UILabel nameLabel
	{
		get
		{
			if (_nameLabel == null)
			{
				_nameLabel = transform.Find("Name").GetComponent<UILabel>();
			}

			return _nameLabel;
		}
	}

	UILabel _grade;
	UILabel grade
	{
		get
		{
			if (_grade  == null)
			{
				_grade = transform.Find("Grade").GetComponent<UILabel>();
			}

			return _grade;
		}
	}

	Monster _monster;
	Monster monster
	{
		get
		{
			if (_monster == null)
			{
				_monster = transform.Find("Monster").GetComponent<Monster>();
			}

			return _monster;
		}
	}

	Transform _starContainer;
	Transform starContainer
	{
		get
		{
			if (_starContainer == null)
			{
				_starContainer = transform.Find("StarContainer");
			}

			return _starContainer;
		}
	}

	List<UISprite> _stars;
	List<UISprite> stars
	{
		get
		{
			if (_stars == null)
			{
				_stars = new List<UISprite>();
				// Child names are taken to be Star1 to StarN in order, one per child, so the
				// cached list is as long as the child count at first access.
				for ( int i=0; i < starContainer.childCount; i++ )
				{ 
					UISprite star = starContainer.Find("Star" + (i+1)).GetComponent<UISprite>();
					_stars.Add(star);
				}
			}

			return _stars;
		}
	}

	UISprite _check;
	UISprite check
	{
		get
		{
			if (_check == null)
			{
				_check = transform.Find("Check").GetComponent<UISprite>();
			}

			return _check;
		}
	}

	/// <summary>
	/// Shows the monster for day number num along with its grade tag and a row of max_rarity
	/// visible stars. The first rarity stars are white and the rest are grey.
	/// </summary>
	public void InitWeek(MonsterData mon, int num, bool isCollected = false, bool isNow = false)
	{
		monster.Data = mon;

		grade.text = "[grade_" + (int)mon.grade + "]";

		nameLabel.text = Localization.instance.Get("#daily_reward_day").Replace("%day%", num + "");
		nameLabel.color = isNow ? DailyRewardWindow.SELECTED_TEXT : DailyRewardWindow.UNSELECTED_TEXT;
		check.enabled = isCollected;
		monster.Image.alpha = isCollected ? 0.6f : 1.0f;

		// The star row is reset to x = -72.5 and then moves 22 units right for each hidden star.
		// For example, with 6 star children and max_rarity 4, two stars are hidden and the row
		// ends at -28.5.
		starContainer.transform.localPosition = new Vector3(-72.5f, starContainer.transform.localPosition.y, starContainer.transform.localPosition.z);

		// max_rarity must not exceed the number of star children, because stars[i] is indexed
		// directly.
		for (int i = 0; i < (int)mon.max_rarity; i++)
		{
			stars[i].enabled = true;
			stars[i].color = i < (int)mon.rarity ? Color.white : Color.grey;
		}

		for (int i = (int)mon.max_rarity; i < stars.Count; i++)
		{
			stars[i].enabled = false;
			starContainer.transform.localPosition += new Vector3(22.0f, 0.0f, 0.0f);
		}

		// The light effect container is active only for the current day.
		lightEff.SetActive(isNow);
	}
}
