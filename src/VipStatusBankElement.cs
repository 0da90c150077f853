/*
 * Shows VIP progress from UserDataStorage and VipDataHelper: the level, a slider and
 * "points/target" label toward the next level, a description and a tooltip with the bank bonus.
 * Child widgets are found once and cached through null-coalescing assignment.
 */
using UnityEngine;
using System;

public class VipStatusBankElement : MonoBehaviour
{
	UISlider _slider;
	UISlider slider
	{
		get
		{
			return _slider ?? (_slider = transform.Find("Slider").GetComponent<UISlider>());
		}
	}

	UILabel _sliderLabel;
	UILabel sliderLabel
	{
		get
		{
			return _sliderLabel ?? (_sliderLabel = transform.Find("Slider/Label").GetComponent<UILabel>());
		}
	}

	UILabel _vipLabel;
	UILabel vipLabel
	{
		get
		{
			return _vipLabel ?? (_vipLabel = transform.Find("Index/Label").GetComponent<UILabel>());
		}
	}

	UILabel _description;
	UILabel description
	{
		get
		{
			return _description ?? (_description = transform.Find("DescriptionContainer/Description").GetComponent<UILabel>());
		}
	}

	DescriptionShower _indexShower;

	DescriptionShower indexShower
	{
		get
		{
			return _indexShower ?? (_indexShower = transform.Find("Index").GetComponent<DescriptionShower>());
		}
	}

	/// <summary>
	/// Example: 300 points toward 500 sets the slider to 0.6, shows "300/500[gem]" and puts 200
	/// into %gems%. At the top level GetPointsForNextVip returns -1, so the target becomes the
	/// current points: a full slider, %gems% of 0 and the "last" description.
	/// </summary>
	public void UpdateVipStatus()
	{
		vipLabel.text = UserDataStorage.vip + "";
		int pointsForVip = VipDataHelper.GetPointsForNextVip();
		bool isMaxVip = false;
		if (pointsForVip == -1)
		{
			pointsForVip = UserDataStorage.vipPoints;
			isMaxVip = true;
		}
		float percentage = (float)UserDataStorage.vipPoints / (float)pointsForVip;
		slider.sliderValue = percentage;
		sliderLabel.text = UserDataStorage.vipPoints + "/" + pointsForVip + "[gem]";

		description.text = Localization.instance.Get(isMaxVip ? "#vip_bank_title_description_last" : "#vip_bank_title_description")
			.Replace("%gems%", (pointsForVip-UserDataStorage.vipPoints)+"")
				.Replace("%vip%", Localization.instance.Get("#vip_small_label_"+(UserDataStorage.vip+1)));

		indexShower.tipString = Localization.instance.Get("#vip_bank_pimp_tip");
		indexShower.tipString = indexShower.tipString.Replace("%vip%", UserDataStorage.vip + "");
		// The multiplier becomes a truncated percentage bonus: 1.25 gives 25 and 1.999 gives 99.
		indexShower.tipString = indexShower.tipString.Replace("%bank%", (int)((VipDataHelper.GetBankMultiplier() - 1) * 100) + "");
	}
}
