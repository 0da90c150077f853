/*
 * Represents a reward bag dropped on the battlefield grid, from its creation to its collection.
 * CreateFieldRewardItem builds it through PrefabCreator, sets Coords, runs Init to pick sprites
 * and visibility by reward type, registers it in FieldCreator.instance.FieldItems and plays one of
 * two landing jumps. Collecting sends a quest signal and runs ApplyAndShowReward. That method
 * flies the picture toward the reward's end position, and only then destroys the object and
 * credits the reward to UserDataStorage. The Picture, Bag and Shadow child sprites are looked up
 * by name on first use and cached.
 */
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;


	public class RewardItem : FieldItem
	{
		
		/// <summary>
		/// Reward carried by this bag. Its Type decides the sprite, what is visible, the sounds and
		/// the collect animation, and the whole value is applied when the flight ends.
		/// </summary>
		public LevelReward Data;
		private UISprite _Picture;
		private UISprite _Bag;
		private UISprite _Shadow;
		public bool fromBoss = false;	
		
		/// <summary>
		/// ShowJump offsets, relative to the spawn position: the item starts at POS_1, arcs up to
		/// POS_2 and lands on POS_3. For example, spawn (0,0,0) gives start (-10,-30,0), peak
		/// (-5,30,-10) and landing (0,-20,0).
		/// </summary>
		private Vector3 POS_1 = new Vector3(-10, -30, 0);
		private Vector3 POS_2 = new Vector3(-5, 30, -10);
		private Vector3 POS_3 = new Vector3(0, -20, 0);
		
		/// <summary>
		/// The prefab needs a child named Back, because GetComponent is called on the Transform
		/// that Find returns.
		/// </summary>
		private UISprite Picture 
		{
			get 
			{
				if (_Picture == null)
					_Picture = transform.Find("Back").GetComponent<UISprite>();
				return _Picture;
			}
		}
		
		private UISprite Bag 
		{
			get 
			{
				if (_Bag == null)
					_Bag = transform.Find("Bag").GetComponent<UISprite>();
				return _Bag;
			}
		}
		
		private UISprite Shadow 
		{
			get 
			{
				if (_Shadow == null)
					_Shadow = transform.Find("Shadow").GetComponent<UISprite>();
				return _Shadow;
			}
		}
		
		/// <summary>
		/// Coords is set before Init and before registration, so lookups by Coords, such as the
		/// Chest check in ShowJumpFromBoss, already see the tile position.
		/// </summary>
		public  static RewardItem CreateFieldRewardItem(Transform rew_parent, Vector3 rew_coords, Vector2 tile_coords, LevelReward rewData, bool jumpFromBoss = false)
		{
			RewardItem i = PrefabCreator.CreateRewardItem(rew_parent, rew_coords, tile_coords, rewData);
			i.Coords = tile_coords;
			i.Init();
			
			FieldCreator.instance.FieldItems.Add(i); 
			
			if(jumpFromBoss)
			{
				i.ShowJumpFromBoss();
			}
			else
			{
				i.ShowJump();
			}
			
			return i;
		}	
		
		/// <summary>
		/// Picks a random peak offset with x in [-50, 50] and y in [150, 250], then lands at twice
		/// that x plus a y jitter from the int Random.Range(-20, 20), which never returns 20. For
		/// example, a peak x of 30 lands 60 to the side. If a tile lies under the landing point,
		/// Coords moves to it. A landing on a Chest's coordinates re-rolls by calling this method
		/// again before any tween starts.
		/// </summary>
		private void ShowJumpFromBoss()
		{
			float randAngle = 50f;
			float randY = 200f;
			float y = 50f;
			
			Vector3 posToAppear = Vector3.zero;
			
			Vector3 StartPosition =new Vector3(Random.Range(posToAppear.x - randAngle, posToAppear.x + randAngle), Random.Range(posToAppear.y + randY - y, posToAppear.y + randY + y), 0);
			Vector3 ExtraPosition = transform.localPosition + StartPosition;
			Vector3 lastPosition = new Vector3(2 * StartPosition.x, Random.Range(-20, 20), 0);
			Vector3 endPos = transform.localPosition + lastPosition;		
			
			if(MoveMonstersController.curArmyController.GetTile((transform.parent.position + endPos)) != null)
			{
				Coords = MoveMonstersController.curArmyController.GetTile((transform.parent.position + endPos)).Coords;
			}
		
			if(FieldCreator.instance.FieldItems.Find(x => x.Coords == Coords && x is Chest) != null)
			{
				ShowJumpFromBoss();
				return;
			} 
			else
			{
				transform.localPosition += posToAppear;
			}
				
			// Second leg: a linear 0.2s move to endPos after the 0.2s ease-in rise. Tweens still
			// running on the transform are killed first.
			TweenDelegate.TweenCallback jump = delegate 
			{
				HOTween.Kill(transform);
				TweenDelegate.TweenCallback onComplBack = null;
				onComplBack = delegate { };
				HOTween.To(transform, 0.2f, new TweenParms().Prop("localPosition", endPos).Ease(EaseType.Linear).OnComplete(onComplBack));
			};
			
			HOTween.To(transform, 0.2f, new TweenParms().Prop("localPosition", ExtraPosition).Ease(EaseType.EaseInCubic).OnComplete(jump));
		}
		
		/// <summary>
		/// Moves from POS_1 via POS_2 to POS_3 in two 0.2s legs. The shadow that Init hides fades
		/// in 0.1s into the second leg. With collect set, the item collects itself on landing;
		/// CreateFieldRewardItem uses the default false.
		/// </summary>
		private void ShowJump(bool collect = false)
		{
			Vector3 ExtraPosition = transform.localPosition + POS_2;
			Vector3 endPos = transform.localPosition + POS_3;
			
			transform.localPosition += POS_1;
			
			TweenDelegate.TweenCallback jump = delegate 
			{
				HOTween.Kill(transform);
				TweenDelegate.TweenCallback onComplBack = delegate 
				{
					if (collect) AnimateAndCollect();
				};
				HOTween.To(Shadow, 0.1f, new TweenParms().Prop("color", new Color(1f, 1f, 1f, 1f)).Ease(EaseType.Linear).Delay(0.1f));
				HOTween.To(transform, 0.2f, new TweenParms().Prop("localPosition", endPos).Ease(EaseType.Linear).OnComplete(onComplBack));
			};
			
			HOTween.To(transform, 0.2f, new TweenParms().Prop("localPosition", ExtraPosition).Ease(EaseType.EaseInCubic).OnComplete(jump));
		}		

		public void Init()
		{	
			// Gems, energy and items use the small sprite and show the picture without the bag.
			// Holiday resources also skip the bag but keep the full sprite, and every other type
			// shows only the bag.
			Picture.spriteName = ((Data.Type == LevelReward.RewardType.GEMS) || (Data.Type == LevelReward.RewardType.ENERGY) || (Data.Type == LevelReward.RewardType.ITEM))
									? Data.GetSmallSpriteByType() : Data.GetSpriteByType();
			Picture.alpha = (Data.Type == LevelReward.RewardType.GEMS) 
								|| (Data.Type == LevelReward.RewardType.ENERGY) 
									|| (Data.Type == LevelReward.RewardType.ITEM)
										|| (Data.Type == LevelReward.RewardType.holiday_resource) ? 1 : 0;
			Bag.alpha = (Data.Type == LevelReward.RewardType.GEMS) 
								|| (Data.Type == LevelReward.RewardType.ENERGY) 
									|| (Data.Type == LevelReward.RewardType.ITEM) 
										|| (Data.Type == LevelReward.RewardType.holiday_resource) ? 0 : 1;
			
			if (Data.Type == LevelReward.RewardType.GEMS 
			    || Data.Type == LevelReward.RewardType.ENERGY
			    || Data.Type == LevelReward.RewardType.ITEM) 
			{
				// Sizing to native pixels comes first, so the halving below for items scales that
				// native size.
				Picture.MakePixelPerfect();
							
			  if(	Data.Type == LevelReward.RewardType.ITEM)
					Picture.transform.localScale *= 0.5f;
			} 
	
			// Stays hidden until ShowJump fades the shadow in.
			Shadow.alpha = 0f;
		}	
		
		/// <summary>
		/// Unregisters from FieldItems before destroying, so the field list is not left holding
		/// this item.
		/// </summary>
		public override void Destroy()
		{
			FieldCreator.instance.FieldItems.Remove(this);
			Destroy(gameObject);
		}
		
		public override void Collect()
		{
			QuestHandler.GetSignal (QuestHandler.QuestSignal.BagCollected);
			ApplyAndShowReward ();
			base.Collect();
		}
		
		public override void AnimateAndCollect (float delaytime = 0)
		{
			TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.BAG_COLLECTED);			
			// Set before Collect so that SetHided keeps a non-gem picture visible while it flies
			// away.
			collecting = true;
			Collect ();
		}
		
		void ApplyAndShowReward ()
		{
			// Destroying the object and crediting the reward both wait for the flight tween to
			// finish, so the reward is granted only when the animation completes.
			TweenDelegate.TweenCallback onCompleteCollect = delegate {
				Destroy(gameObject);
				UserDataStorage.AddCollectedOnLevelReward (Data);
				UserDataStorage.ApplyReward (Data, true);
			};
			
			Vector3 globalEndPos = FlyReward.TakeRewardEndPosition (Data, transform.position);
	
			// Gems are moved 24.5 lower in z onto the battlefield window's layer. They grow to
			// scale 150 while moving to (0, -20) for flyTime/2 = 0.35s, then after a 0.175s delay
			// shrink to 40 and fly to the end point over 0.42s.
			if (Data.Type == LevelReward.RewardType.GEMS) {
				float flyTime = 0.7f;
				Picture.enabled = false;
				Picture.enabled = true;
				Picture.transform.position += new Vector3 (0, 0, -24.5f);
				// Taking the picture's own z as the target keeps the gem flight in x and y only.
				globalEndPos.z = Picture.transform.position.z;
				Picture.gameObject.layer = WindowScriptCore<BattlefieldWindow>.instance.gameObject.layer;
				TweenDelegate.TweenCallback sequKillCallback = delegate {
					SoundManager.Play ("fight_drop");
					HOTween.To (Picture.transform, flyTime * 3f / 5f, new TweenParms ().Prop ("localScale", new Vector3 (40f, 40f, 1f)).OnComplete(onCompleteCollect).Delay(flyTime / 4f).Ease(EaseType.Linear));
					HOTween.To (Picture.transform, flyTime * 3f / 5f, new TweenParms ().Prop ("position", globalEndPos).Delay (flyTime / 4f).Ease (EaseType.Linear));
				}; 
				HOTween.To (Bag, 0.1f, new TweenParms ().Prop ("color", new Color (1, 1, 1, 0)).Ease (EaseType.Linear));
				HOTween.To (Picture, flyTime/4f, new TweenParms ().Prop ("alpha", 1));
				HOTween.To (Picture.transform, flyTime/2f, new TweenParms ().Prop ("position", new Vector3(0, -20, Picture.transform.position.z)));
				HOTween.To (Picture.transform, flyTime/2f, new TweenParms ().Prop ("localScale", new Vector3 (150f, 150f, 1f)).OnComplete(sequKillCallback));
			} else {
				// Gold and coin only play a sound, and energy also spawns an ENERGY_PICKUP effect
				// on the picture. Other types play no sound.
				SkillEffect.EffectType efType =SkillEffect.EffectType.NO_TYPE;
				switch (Data.Type) {
				case LevelReward.RewardType.GOLD:
				case LevelReward.RewardType.COIN:
					SoundManager.Play ("fight_drop");
					break;
				case LevelReward.RewardType.ENERGY:
					SoundManager.Play ("fight_drop_lightning");
					efType = SkillEffect.EffectType.ENERGY_PICKUP;
						break;
				}
				if (efType != SkillEffect.EffectType.NO_TYPE) {
					SkillEffect.CreateEffect(transform, Picture.transform.localPosition, efType, true);
				}
				float timeShiftPosition = (efType == SkillEffect.EffectType.MONEY_PICKUP) ? 0.25f : 0f;
				HOTween.To (Picture.transform, 0.7f + timeShiftPosition, new TweenParms ().Prop ("position", globalEndPos).OnComplete (onCompleteCollect).Delay (0).Ease (EaseType.EaseInSine));
				// The picture fades to transparent from 0.2s to 0.7s, in step with the 0.7s
				// flight, while the bag and shadow vanish within 0.1s.
				HOTween.To (Picture, 0.5f, new TweenParms ().Prop ("color", new Color (1, 1, 1, 0)).Ease (EaseType.Linear).Delay(0.2f));
				HOTween.To (Picture, 0.1f, new TweenParms ().Prop ("color", new Color (1, 1, 1, 1)).Ease (EaseType.Linear));
				HOTween.To (Bag, 0.1f, new TweenParms ().Prop ("color", new Color (1, 1, 1, 0)).Ease (EaseType.Linear));
				HOTween.To (Shadow, 0.1f, new TweenParms ().Prop ("color", new Color (1, 1, 1, 0)).Ease (EaseType.Linear));
			}
		}
		
		/// <summary>
		/// Hit test on a box around the picture whose half-size equals its localScale. For example,
		/// centre x 100 and scale 40 accept x from 60 to 140.
		/// </summary>
		public override bool Collided (Vector3 pos)
		{
			if (Picture.transform.position.x - Picture.transform.localScale.x <= pos.x && Picture.transform.position.x + Picture.transform.localScale.x >= pos.x) {
				if (Picture.transform.position.y - Picture.transform.localScale.y <= pos.y && Picture.transform.position.y + Picture.transform.localScale.y >= pos.y) {
					return true;
				}
			}
			return false;

		}
		
		/// <summary>
		/// Hiding zeroes the picture. Unhiding restores it only for gems or for an item already
		/// collecting. A money pickup effect child, if present, follows the hidden state.
		/// </summary>
		public void SetHided(bool hided = false)
		{
			Picture.alpha = (hided || (Data.Type != LevelReward.RewardType.GEMS && ! collecting)) ? 0 : 1;
			Transform te = transform.Find("MONEY_PICKUP_Effect");
			if (te != null){
				te.gameObject.SetActive(!hided);
			}
			
		}
	}
