/*
 * Boss enemy that targets player units, reports guild-raid damage and plays out a staged death
 * with delayed coin drops. Death removes the boss from the enemy list and signals FieldController
 * at once. It then schedules BOSS_REWARDS_COUNT drops REWARDS_INTERVAL apart and fades the image
 * after the last drop. OnBossDeathEffectCompleted then cleans up, destroys the object and reports
 * the rewards collected. Update turns boolean flags into one-shot actions.
 */
using UnityEngine;
using Holoville.HOTween;

public class BossMonster : EnemyMonster 
{
	public const float BOSS_SCALE_MULT = 1.5f;

	public bool isMessageShown = false;
	public bool showReward = false;

	private static float REWARDS_INTERVAL = 0.1f;

	#region ------------ Monster behavior ------------ 
	
	public override ArmyMonster GetArmyUnitToHit()
	{
		// No candidate list is passed, so MonsterWithHpInRange chooses among player-owned units by
		// its own rules.
		ArmyMonster chosenArmyMonster = MonsterWithHpInRange(null, MonsterData.OwnerType.PLAYER, true) as ArmyMonster;
		
		return chosenArmyMonster;
	}
	
	#endregion ------------ Monster behavior ------------ 
	
	#region -------------- Unity & client methods -------------- 
	
	protected override void ApplyDamage(int _damage, FieldMonster attackMonster, bool showAttackedEffect = true)
	{
		if (isDead) return;

		int hp_left = Mathf.Max(0, (int) Data.health - _damage);
		// The time-scale reset at low health applies only until FieldController.AlmostKilledBoss
		// is set.
		bool low_health = ((float) hp_left / (float)max_health) <= Constants.BOSS_LOW_HP && !FieldController.AlmostKilledBoss;
		if(low_health)
		{
			FieldUtils.SetTimeScale(1f);
		}

		Vector3 globalPosition = transform.position + new Vector3( centerShift.x * 99f, -centerShift.y * 73f, 0);
		
		bool dropAvailable_ = !FieldController.isMultiplayer && !FieldController.isPvE && dropAvailable;
				
		bool ShowShardWithCost = false;
		
		LevelReward.RewardType type = LevelReward.RewardType.NO;
		int num = 0;
		
		if(ShowShardWithCost){
			type = LevelReward.RewardType.COIN;
			num = Constants.BOSS_HIT_DROP;
			
			LevelReward reward = new LevelReward(type, num);
			RewardItem rewardItem = RewardItem.CreateFieldRewardItem(FieldController.instance.EffectContainer, globalPosition, Coords, reward, false);
			rewardItem.AnimateAndCollect();
			
		}


		base.ApplyDamage(_damage, attackMonster, showAttackedEffect);


		// In a guild raid boss level, raid progress is refreshed after the base class has applied
		// the damage.
		if(UserDataStorage.currentLevel != null && UserDataStorage.InGuildRaidBossLevel){
			BattlefieldWindow.updateBossProgress(Data);
			Debug.Log("InGuildRaidBossLevel damage boss "+_damage);
		}
	}
	
	public override void Death(FieldMonster killer, bool on_summon_ended)
	{
		if (isDead)
		{
			return;
		}
		
		// Removing the boss from EnemyMonsters first keeps it out of enemy searches during the
		// drawn-out death. The EnemyDied signal fires only if the boss was targeted.
		FieldController.instance.EnemyMonsters.Remove(this);
		if(isTargeted) MonsterActionListener.GetEthernalSignal(MonsterActionListener.EthernalSignals.EnemyDied);
		FieldController.instance.RecieveBossDied();
		
		ShowEffect(SkillEffect.EffectType.BOSS_DEATH, 0, string.Empty, true, true);
		SoundManager.Play("fight_bossdeath");
		MonsterHealthBar.gameObject.SetActive(false);
		
		// Position and tile are copied now, so each delayed drop lands where the boss stood.
		Vector3 globalPosition = transform.position;
		Vector2 tileCoords = Coords;
		
		for (int i = 0; i < Constants.BOSS_REWARDS_COUNT; i++)
		{
			Initializer.WaitForProcedure(i * REWARDS_INTERVAL, delegate() { DropReward(globalPosition, tileCoords); });
		}
		
		// The fade lasts six intervals and starts after all drops; e.g. an interval of 0.1 with 5
		// rewards gives a 0.5s delay and a 0.6s fade.
		HOTween.To(Image.GetComponent<UIPanel>(), REWARDS_INTERVAL * 6, new TweenParms().Prop("alpha", 0).Delay(REWARDS_INTERVAL * Constants.BOSS_REWARDS_COUNT).
			OnComplete(delegate() { OnBossDeathEffectCompleted(killer); }));
	}
		
	private void OnBossDeathEffectCompleted(FieldMonster killer)
	{
		// Unity's overloaded == is true here when the object is already destroyed; then only
		// movement is released and rewards are reported.
		if(this == null)
		{
			FieldController.instance.CanMoveAfterBossDeath = true;
			FieldController.instance.RecieveBossRewardsCollected();
			return;
		}

		RemoveBlindEffect();
		RemoveStunEffect();
		
		FieldController.instance.FightingMonsters.Remove(this);
		
		if (Data.hasActiveSkill) 
		{
			Data.getActiveSkill().activateTurns = -1;
		}
		
		Data.ResetBuffsAndHealth(false);
		
		if (gameObject != null) 
		{
			Destroy(gameObject);
		}
		
		// Rewards are reported 0.1s after the object is destroyed.
		Initializer.WaitForProcedure(0.1f, FieldController.instance.RecieveBossRewardsCollected);
	}
	
	void Update()
	{
		// Each flag is cleared before its action runs, so setting it triggers the action once.
		if(showReward) 
		{
			showReward = false;

			DropReward (transform.position, Coords);
		}
		
		if (fakeDeath)
		{
			fakeDeath = false;
			Death(null, false);
		}
		
		if (UseLightning)
		{
			UseLightning = false;
			if(this is EnemyMonster)
			{
				ItemData item = new ItemData();
				item.Value = 1000;
				ApplyDamageFromItem(item, SkillEffect.EffectType.LIGHTNING_LARGE);
			}
		}
		
		if(ShowSpeechBubble)
		{
			ShowSpeechBubble = false;
			SpeechBubble.CreateSpeechBubble (this, null, SpeechBubblesDataHelper.BubbleType.ALL);
		}
		
		if(ShowScenerySpeechBubble)
		{
			ShowScenerySpeechBubble = false;
			SpeechBubble.CreateScenerySpeechBubble (this, 1021);
		}
		
		if (deal_100_damage){
			deal_100_damage = false;
			
			this.ApplyDamage (100, null);
			this.SetHealthBarOnPosition();
		}
		
		if (SwitchForms){
			SwitchForms = false;
			this.SwitchToNextForm();
		}
		
		if (applyStun){
			applyStun = false;
			this.ApplyStun (3);
		}
		
		if (show_fake_effect){
			show_fake_effect = false;
			ShowEffect (fakeEffType, 40, "eff");
			Debug.LogError ("Fake Efect " + fakeEffType);
		}
		
		if (apply_100_exp) {
			apply_100_exp = false;
			Data.Exp += 100;
		}
	}
		
	private void DropReward(Vector3 globalPosition, Vector2 tileCoords)
	{	
		// Coins drop only outside multiplayer and PvE, and only when dropAvailable. The amount is
		// the rarity's integer value times GOLD_REWARD_MULT, truncated; e.g. rarity 3 with a
		// multiplier of 2.5 gives 7.
		bool is_dropAvailable_ = !FieldController.isMultiplayer && !FieldController.isPvE && dropAvailable;
		
		LevelReward.RewardType type = LevelReward.RewardType.NO;
		int num = 0;
		string reward_sound_key = string.Empty;
		
		if(is_dropAvailable_){
			type = LevelReward.RewardType.COIN;
			num = (int)((int)Data.rarity * Constants.GOLD_REWARD_MULT);
			reward_sound_key = "fight_drop";
		}

		if (type != LevelReward.RewardType.NO)
		{
			LevelReward reward = new LevelReward(type, num);
			RewardItem rewardItem = RewardItem.CreateFieldRewardItem(FieldController.instance.EffectContainer, globalPosition, tileCoords, reward, true);
			
			SoundManager.Play(reward_sound_key);
		}
	}

	#endregion ------------ Unity & client methods --------------
}
