/*
 * Plays the guild boss raid result screen. ShowAnimate runs three steps in order. Init fills the
 * texts, swaps in the player's guild badge and rebuilds the reward icons. PrepareAnimation returns
 * every animated part to its hidden starting pose. Then the object is activated, and
 * PerformAnimation schedules timed HOTween tweens that bring the parts in. The rest positions of
 * the swords and horns are recorded once and serve as tween targets on every later show. Hide only
 * deactivates the object.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;


public class VictoryAnimationContainer : MonoBehaviourExt {
	public UILabel title;
	public UILabel Descr_TF;
	public UISprite titleBlood;
	public UIPanel rewardContainer;
	public UILabel Damage_TF;
	public Transform leftWing;
	public Transform rightWing;
	public Transform leftHorn;
	public Transform rightHorn;
	public Transform leftSword;
	public Transform rightSword;
	public Transform guildInfo;
	public UILabel Place_TF;
	public UIPanel backPanel;
	public UIPanel mainPanel;
	public UIPanel badgePanel;
	public GameObject shining;
	public UILabel NoRewards_TF;
	public UIPanel okButton;
	public bool showFakeAnim = false;

	Common.VoidDelegate _OnHided;

	public void ShowAnimate(GuildBossRaidData raidData, Common.VoidDelegate OnOkClicked)
	{
		Init(raidData);
		// The OK button is bound to the caller's delegate on each show.
		ButtonEventListener.AddFunctionToButton(okButton.gameObject, OnOkClicked);
		PrepareAnimation();
		gameObject.SetActive(true);
		PerformAnimation();
	}

	public void Hide() {
		gameObject.SetActive(false);
	}

	void Init(GuildBossRaidData raidData) {
		var monsterName = raidData.bossMonster.GetName();
		var shortNumDamage = MyUtil.GetShortNumberString(raidData.damage);

		// обрабатываем входные параметры - устанавливаем имя босса
		Descr_TF.text = Localization.instance.Get("#boss_raid_victory_descr").Replace("%val%", monsterName);
		// The position is shown 1-based (position 0 displays as 1), and only when some damage was
		// dealt; with no damage, the no-place text is used.
		if (raidData.damage > 0) {
			Place_TF.text = Localization.instance.Get("#boss_raid_victory_place").Replace("%val%", (raidData.guildRaidParticipantInfo.position + 1).ToString());
		}
		else {
			Place_TF.text = Localization.instance.Get("#boss_raid_victory_no_place");
		}	
		Damage_TF.text = Localization.instance.Get("#boss_raid_victory_damage").Replace("%val%", shortNumDamage);

		// The no-rewards label appears only when damage is exactly zero, which is also the case
		// where no reward icons are created below.
		NoRewards_TF.gameObject.SetActive(raidData.damage == 0);

		// получаем инфо о гильдии и инициализируем гильдейский значок
		var myGuildInfo = JalviRo.AllGuildInfo.GetPlayerGuild(false);

		// Any badge left from an earlier show carries the name GUILDICON and is destroyed here;
		// the new badge receives that same name below, so the next show can find and remove it.
		if(guildInfo.Find("GUILDICON") != null) {
			GameObject.Destroy(guildInfo.Find("GUILDICON").gameObject);
		}

		// The badgePanel field is replaced by the new badge's panel, and PrepareAnimation and
		// PerformAnimation then fade that panel.
		badgePanel = GuilDBadgesLoader.InstantiateBadgeByName(myGuildInfo.badge, 
                                    guildInfo, Vector3.zero, Vector3.one).GetComponent<UIPanel>();
		badgePanel.gameObject.name = "GUILDICON";

		// чистим предыдущие награды
		var existentRewards = rewardContainer.gameObject.GetComponentsInChildren<LevelCompletedReward>();
		// Every reward icon from a previous show is destroyed before new ones are created.
		for (int i = existentRewards.Length - 1; i > -1; i--) {
			GameObject.Destroy(existentRewards[i].gameObject);
		}

		// получаем набор наград, которые игрок получит по окончании рейда
		var rewards = new List<LevelReward>();
		if (raidData.damage > 0) {
			// ConvertAll with an identity function builds a new list, so the contribution reward
			// added next does not alter the static data's completedRewards list.
			rewards = raidData.staticData.completedRewards.ConvertAll(rew => rew);
			var contribution = raidData.staticData.GetContributionByPosition(raidData.guildRaidParticipantInfo.position);
			rewards.Add(new LevelReward(LevelReward.RewardType.CONTRIBUTION, contribution));
			var maxIndex = rewards.Count - 1;
				// устанавливаем наблюдаемую награду
				for (int i = 0; i < rewards.Count; i++) {
					// The rewards are centred on x = 0, 150 units apart: with 3 rewards, maxIndex
					// is 2, giving x = -150, 0 and 150; with 2 rewards, x = -75 and 75.
					var labelPos = new Vector3((2 * i - maxIndex) * 150f / 2f, 0, 0);
					var reward = LevelCompletedReward.CreateReward(rewards[i], rewardContainer.transform, labelPos);
					var panel = reward.GetComponent<UIPanel>();
					// The created reward's own UIPanel is removed, leaving its widgets under
					// rewardContainer's panel, whose alpha PerformAnimation fades in.
					if (panel != null) {
						Destroy(panel);
					}
				} // for
		} // if
	}

	bool vectorsInited = false;
	Vector3 leftSwordPosition;
	Vector3 rightSwordPosition;
	Vector3 leftHornPosition;
	Vector3 rightHornPosition;

	void PrepareAnimation() {
		// The rest positions are captured only on the first call, so the offsets below are always
		// measured from rest and not from a pose left by an earlier run.
		if (!vectorsInited) {
			leftSwordPosition = leftSword.transform.localPosition;
			rightSwordPosition = rightSword.transform.localPosition;
			leftHornPosition = leftHorn.transform.localPosition;
			rightHornPosition = rightHorn.transform.localPosition;
			vectorsInited = true;
		}
		guildInfo.GetComponent<UIPanel>().alpha = 0;
		guildInfo.localScale = new Vector3(2,2,2);
		
		titleBlood.alpha = 0;
		title.alpha = 0;
		// The title starts very large and is later shrunk to scale 90 while fading in.
		title.transform.localScale = new Vector3(200, 200, 1);
		
		badgePanel.alpha = 0;
		mainPanel.alpha = 0;
		backPanel.alpha = 0;

		rewardContainer.alpha = 0;
		okButton.alpha = 0;
		
		// The swords start 10 units outward and 20 up, and the horns start 30 down;
		// PerformAnimation moves them back to the recorded rest positions.
		leftSword.transform.localPosition = leftSwordPosition + new Vector3(-10f, 20f, 0);
		rightSword.transform.localPosition = rightSwordPosition + new Vector3(10f, 20f, 0);
		leftHorn.transform.localPosition = leftHornPosition - new Vector3(0f, 30f, 0);
		rightHorn.transform.localPosition = rightHornPosition - new Vector3(0f, 30f, 0);

		shining.SetActive(false);
		
		// Both wings start tilted -15 degrees on z; the left wing stays mirrored by its 180-degree
		// y rotation.
		leftWing.localRotation = Quaternion.Euler(0f, 180f, -15f);
		rightWing.localRotation = Quaternion.Euler(0f, 0f, -15f);
	}

	void PerformAnimation() {
		// Timeline in seconds: the title runs 0-0.35 and its alpha 0-0.1. Guild scale runs
		// 0.1-0.45 and guild alpha 0.1-0.32. The main panel runs 0.32-0.54 and the back panel
		// 0.35-0.57. The wings tilt to +10 from 0.32 to 0.67, then settle to 0 from 0.67 to 0.89.
		// The horns run 0.32-0.67 and the swords 0.67-1.02. The rewards run 0.54-0.76 and the OK
		// button 0.76-0.98.
		float titleChange = 0.350f;
		float titleAlphaChange = 0.100f;
		float guildScaleTime = 0.350f;
		float guildApearingTime = 0.220f;
		float mainPanelAppearingTime = 0.220f;
		float rewardsAppearingTime = 0.22f;
		
		HOTween.To(title.transform, titleChange, new TweenParms().Prop("localScale", new Vector3(90, 90, 1)));
		HOTween.To(titleBlood, titleAlphaChange, new TweenParms().Prop("alpha", 1));
		HOTween.To(title, titleAlphaChange, new TweenParms().Prop("alpha", 1));
		
		HOTween.To(guildInfo, guildScaleTime, new TweenParms().Prop("localScale", new Vector3(1,1,1)).Delay(titleAlphaChange));
		HOTween.To(guildInfo.GetComponent<UIPanel>(), guildApearingTime, new TweenParms().Prop("alpha", 1).Delay(titleAlphaChange));
		HOTween.To(badgePanel, guildApearingTime, new TweenParms().Prop("alpha", 1).Delay(titleAlphaChange));

		HOTween.To(mainPanel, mainPanelAppearingTime, new TweenParms().Prop("alpha", 1).Delay(mainPanelAppearingTime + titleAlphaChange));

		HOTween.To(backPanel, mainPanelAppearingTime, new TweenParms().Prop("alpha", 1).Delay(guildScaleTime));

		HOTween.To(leftWing, guildScaleTime, new TweenParms().Prop("localRotation", Quaternion.Euler(0, 180f, 10)).Delay(mainPanelAppearingTime + titleAlphaChange));
		HOTween.To(rightWing, guildScaleTime, new TweenParms().Prop("localRotation", Quaternion.Euler(0, 0, 10)).Delay(mainPanelAppearingTime + titleAlphaChange));

		// These start exactly when the +10 tilt above ends, at 0.32 + 0.35 = 0.67 s, so the two
		// wing tweens run one after the other rather than overlapping.
		HOTween.To(leftWing, mainPanelAppearingTime, new TweenParms().Prop("localRotation", Quaternion.Euler(0, 180, 0)).Delay(mainPanelAppearingTime + titleAlphaChange + guildScaleTime));
		HOTween.To(rightWing, mainPanelAppearingTime, new TweenParms().Prop("localRotation", Quaternion.Euler(0, 0, 0)).Delay(mainPanelAppearingTime + titleAlphaChange + guildScaleTime));
		HOTween.To(leftSword, guildScaleTime, new TweenParms().Prop("localPosition", leftSwordPosition).Delay(mainPanelAppearingTime + titleAlphaChange + guildScaleTime));
		HOTween.To(rightSword, guildScaleTime, new TweenParms().Prop("localPosition", rightSwordPosition).Delay(mainPanelAppearingTime + titleAlphaChange + guildScaleTime));
		HOTween.To(leftHorn, guildScaleTime, new TweenParms().Prop("localPosition", leftHornPosition).Delay(mainPanelAppearingTime + titleAlphaChange));
		HOTween.To(rightHorn, guildScaleTime, new TweenParms().Prop("localPosition", rightHornPosition).Delay(mainPanelAppearingTime + titleAlphaChange));
		
		HOTween.To(rewardContainer, rewardsAppearingTime, new TweenParms().Prop("alpha", 1).Delay(titleAlphaChange + rewardsAppearingTime + mainPanelAppearingTime));		
		HOTween.To(okButton, mainPanelAppearingTime, new TweenParms().Prop("alpha", 1).Delay(titleAlphaChange + rewardsAppearingTime + mainPanelAppearingTime + rewardsAppearingTime));

		// The shine is switched on at 0.35 + 0.22 + 0.1 = 0.67 s, the moment the wings reach their
		// +10 tilt.
		Initializer.WaitForProcedure(guildScaleTime + mainPanelAppearingTime + titleAlphaChange, () => {
			shining.SetActive(true);
		});
	}
}
