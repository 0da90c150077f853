/*
 * Plays a timed intro animation before a PvP match, then hides its own window. Resize places the
 * monsters and name containers at the screen edges via Initializer and records those spots as
 * normal positions. The lazy properties find child objects by path on first access, and some also
 * capture their prefab position or scale at that moment. ShowPvPStart moves every element away
 * from its resting point and schedules HOTween tweens that bring it in and send it out again.
 * Resize must run before ShowPvPStart, because only Resize writes the monster and container normal
 * positions and FrontFadeNormalScale; until then those fields are Vector3.zero.
 */
using System;

using UnityEngine;

using Holoville.HOTween;

public class PvPStartWindow : WindowScriptCore<PvPStartWindow>
{
	/// <summary>
	/// Input filled by the caller: the monster ids are turned into MonsterData and skinned, names
	/// and ranks go to labels, and MatchBank is shown as the Reward text exactly as given.
	/// </summary>
	public class VOPvPStartParams
	{
		public int LeftMonsterId;
		public int RightMonsterId;

		public SkinData leftMonsterSkin;
		public SkinData rightMonsterSkin;

		public string LeftName;
		public string RightName;

		public int LeftRank;
		public int RightRank;

		public string MatchBank;
	}

	/// <summary>
	/// Base time unit: every duration and delay below is a fraction or multiple of it, so changing
	/// it rescales the whole timeline. With 2.0 the window hides at 3.33 s.
	/// </summary>
	private static float TWEEN_TIME = 2.0f;
	/// <summary>
	/// Horizontal distance the name containers start and end away from their normal world position.
	/// </summary>
	private static float NAME_SHIFT = 500f;
	/// <summary>
	/// Together with MAX_MONSTER_WIDTH this forms the box each monster image is fitted into.
	/// </summary>
	private static float MAX_MONSTER_HEIGHT = 415f;
	private static float MAX_MONSTER_WIDTH = 350f;
	/// <summary>
	/// VS, Reward and the wins hint start at three times their normal scale and shrink to it, and
	/// VS grows back to this size on exit.
	/// </summary>
	private static float SIZE_MULTIPL = 3f;

	#region main window items
	private UISprite _Fade;
	private UISprite Fade
	{
		get
		{
			if(_Fade == null)
			{
				_Fade = transform.Find("Fade").GetComponent<UISprite>();
			}
			return _Fade;
		}
	}
	private Vector3 FrontFadeNormalPosition;
	/// <summary>
	/// Written only by Resize, after the width stretch, so it holds the stretched size.
	/// </summary>
	private Vector3 FrontFadeNormalScale;
	private UISprite _FrontFade;
	private UISprite FrontFade
	{
		get
		{
			if(_FrontFade == null)
			{
				_FrontFade = transform.Find("FrontFade").GetComponent<UISprite>();
				// Captured once on first lookup, before this class moves the sprite, so it keeps
				// the prefab position the intro tween returns to.
				FrontFadeNormalPosition = _FrontFade.transform.localPosition;
			}
			return _FrontFade;
		}
	}
	private UISprite _Light_B;
	private UISprite Light_B
	{
		get
		{
			if(_Light_B == null)
			{
				_Light_B = transform.Find("LightContainer/light_b").GetComponent<UISprite>();
			}
			return _Light_B;
		}
	}
	private UISprite _Light_M;
	private UISprite Light_M
	{
		get
		{
			if(_Light_M == null)
			{
				_Light_M = transform.Find("LightContainer/light_m").GetComponent<UISprite>();
			}
			return _Light_M;
		}
	}
	private UISprite _Light_F;
	private UISprite Light_F
	{
		get
		{
			if(_Light_F == null)
			{
				_Light_F = transform.Find("LightContainer/light_f").GetComponent<UISprite>();
			}
			return _Light_F;
		}
	}
	/// <summary>
	/// Set in Resize; the slide-in target for the left monster.
	/// </summary>
	private Vector3 LeftMonsterNormalPosition;
	private Monster _LeftMonster;
	private Monster LeftMonster
	{
		get
		{
			if(_LeftMonster == null)
			{
				_LeftMonster = transform.Find("LeftMonster").GetComponent<Monster>();
			}
			return _LeftMonster;
		}
	}

	/// <summary>
	/// World-space value, because the containers are moved through position while the monsters use
	/// localPosition.
	/// </summary>
	private Vector3 LeftNormalPosition;
	private Transform _LeftContainer;
	private Transform LeftContainer
	{
		get
		{
			if(_LeftContainer == null)
			{
				_LeftContainer = transform.Find("LeftName");
			}
			return _LeftContainer;
		}
	}
	private UILabel _LeftRank;
	private UILabel LeftRank
	{
		get
		{
			if(_LeftRank == null)
			{
				_LeftRank = transform.Find("LeftName/Rank_Label").GetComponent<UILabel>();
			}
			return _LeftRank;
		}
	}
	private UILabel _LeftName;
	private UILabel LeftName
	{
		get
		{
			if(_LeftName == null)
			{
				_LeftName = transform.Find("LeftName/Name").GetComponent<UILabel>();
			}
			return _LeftName;
		}
	}

	private Vector3 RightMonsterNormalPosition;
	private Monster _RightMonster;
	private Monster RightMonster
	{
		get
		{
			if(_RightMonster == null)
			{
				_RightMonster = transform.Find("RightMonster").GetComponent<Monster>();
			}
			return _RightMonster;
		}
	}

	private Vector3 RightNormalPosition;
	private Transform _RightContainer;
	private Transform RightContainer
	{
		get
		{
			if(_RightContainer == null)
			{
				_RightContainer = transform.Find("RightName");
			}
			return _RightContainer;
		}
	}
	private UILabel _RightRank;
	private UILabel RightRank
	{
		get
		{
			if(_RightRank == null)
			{
				_RightRank = transform.Find("RightName/Rank_Label").GetComponent<UILabel>();
			}
			return _RightRank;
		}
	}
	private UILabel _RightName;
	private UILabel RightName
	{
		get
		{
			if(_RightName == null)
			{
				_RightName = transform.Find("RightName/Name").GetComponent<UILabel>();
			}
			return _RightName;
		}
	}
	private Vector3 LeftSwordNormalPosition;
	private UISprite _LeftSword;
	private UISprite LeftSword
	{
		get
		{
			if(_LeftSword == null)
			{
				_LeftSword = transform.Find("MiddleContainer/Sword_1").GetComponent<UISprite>();
				// Captured on first lookup; only its y and z are reused, while x is replaced with
				// off-screen values during the intro.
				LeftSwordNormalPosition = _LeftSword.transform.localPosition;	
			}
			return _LeftSword;
		}
	}
	private Vector3 RightSwordNormalPosition;
	private UISprite _RightSword;
	private UISprite RightSword
	{
		get
		{
			if(_RightSword == null)
			{
				_RightSword = transform.Find("MiddleContainer/Sword_2").GetComponent<UISprite>();
				RightSwordNormalPosition = _RightSword.transform.localPosition;	
			}
			return _RightSword;
		}
	}
	private Vector3 VSNormalScale;
	private UILabel _VS;
	private UILabel VS
	{
		get
		{
			if(_VS == null)
			{
				_VS = transform.Find("MiddleContainer/VS_TF").GetComponent<UILabel>();
				// Normal scale saved on first lookup; the scale tweens end on it or on three times
				// it.
				VSNormalScale = _VS.transform.localScale;
			}
			return _VS;
		}
	}
	private Vector3 RewardNormalScale;
	private UILabel _Reward;
	private UILabel Reward
	{
		get
		{
			if(_Reward == null)
			{
				_Reward = transform.Find("MiddleContainer/Reward").GetComponent<UILabel>();
				RewardNormalScale = _Reward.transform.localScale;
			}
			return _Reward;
		}
	}
	private Vector3 WinsCountNormalScale;
	private UILabel _WinsCount_TF;
	private UILabel WinsCount_TF
	{
		get
		{
			if(_WinsCount_TF == null)
			{
				_WinsCount_TF = transform.Find("MiddleContainer/WinsCount_TF").GetComponent<UILabel>();
				WinsCountNormalScale = _WinsCount_TF.transform.localScale;
			}
			return _WinsCount_TF;
		}
	}
	#endregion
	#region resize
	public override void Resize()
	{
		base.Resize();
		// Stretch only the x scale to the world width plus 50; y and z stay as they were.
		Fade.transform.localScale = new Vector3(Initializer.instance.GetWorldWidth() + 50f, Fade.transform.localScale.y, Fade.transform.localScale.z);
		
		FrontFade.transform.localScale = new Vector3(Initializer.instance.GetWorldWidth() + 50f, FrontFade.transform.localScale.y, FrontFade.transform.localScale.z);
		// Saved after the stretch; ShowPvPStart uses half its x to park FrontFade past the right
		// edge on entry and past the left edge on exit.
		FrontFadeNormalScale = FrontFade.transform.localScale;

		LeftMonster.transform.localPosition = new Vector3(Initializer.instance.LeftScreenPos(), LeftMonster.transform.localPosition.y, LeftMonster.transform.localPosition.z);
		LeftMonsterNormalPosition = LeftMonster.transform.localPosition;

		// Names sit 45 units inward from the left edge, in world coordinates.
		LeftContainer.position = new Vector3(Initializer.instance.LeftScreenPos() + 45f, LeftContainer.position.y, LeftContainer.position.z);
		LeftNormalPosition = LeftContainer.position;

		RightMonster.transform.localPosition = new Vector3(Initializer.instance.RightScreenPos(), RightMonster.transform.localPosition.y, RightMonster.transform.localPosition.z);
		RightMonsterNormalPosition = RightMonster.transform.localPosition;

		// Mirrors the left side: 45 units inward from the right edge.
		RightContainer.position = new Vector3(Initializer.instance.RightScreenPos() - 45f, RightContainer.position.y, RightContainer.position.z);
		RightNormalPosition = RightContainer.position;
		

	}
	#endregion
	#region PvPStartAnimation
	/// <summary>
	/// Shows the window, resets each element to its start state, fills in the data, sizes the
	/// monsters, then queues every tween at once with delays and schedules the hide. With
	/// TWEEN_TIME 2: lights fade in 0–0.33 s; names and monsters slide in 0.33–0.83 s; front fade
	/// and swords 0.83–1.5 s; VS 1.5–2.0 s; reward and wins 1.67–2.0 s; exit 2.4–2.73 s; lights,
	/// fade and labels fade out 3.0–3.33 s.
	/// </summary>
	public void ShowPvPStart(VOPvPStartParams parameters)
	{
		WindowManager.ShowWindow(NAME);

		bool inGuildMatch = JalviRo.AllGuildInfo.InGuildMatch();
		// The wins hint is hidden during a guild match; its alpha tweens are still queued below
		// but have no visible effect.
		WinsCount_TF.gameObject.SetActive(!inGuildMatch);
		//объявляем все в закрытом состоянии
		Light_B.alpha = 0f;
		Light_M.alpha = 0f;
		Light_F.alpha = 0f;
		Fade.alpha = 0f;

		// Names start off to the side, for example 500 units left of the left normal position.
		LeftContainer.position = LeftNormalPosition - new Vector3(NAME_SHIFT, 0f, 0f);
		RightContainer.position = RightNormalPosition + new Vector3(NAME_SHIFT, 0f, 0f);
		
		#region получаем дату и присваиваем
		//получаем дату и присваиваем
		LeftName.text = parameters.LeftName;
		RightName.text = parameters.RightName;

		// Adding string.Empty turns the int rank into its string form.
		LeftRank.text = parameters.LeftRank + string.Empty;
		RightRank.text = parameters.RightRank + string.Empty;

		MonsterData LeftMonsterData = MonsterDataHelper.GetMonsterDataById(parameters.LeftMonsterId, true);
		LeftMonsterData.ApplySkin(parameters.leftMonsterSkin);

		MonsterData RightMonsterData = MonsterDataHelper.GetMonsterDataById(parameters.RightMonsterId, true);
		RightMonsterData.ApplySkin(parameters.rightMonsterSkin);

		// Data is assigned before the sizing step, which reads each monster's Image scale.
		LeftMonster.Data = LeftMonsterData;
		RightMonster.Data = RightMonsterData;
		#endregion
		#region присваиваем сайзы для титана
		LeftMonster.transform.localScale = new Vector3(1f, 1f, 1f);
		// Fit rule: scale so the image height becomes 415, and if the width then passes 350, scale
		// by width instead. Example: an image 200 wide and 100 high gives 4.15, and 200 × 4.15 =
		// 830 > 350, so the scale becomes 1.75, giving 350 wide by 175 high.
		float TempScale = MAX_MONSTER_HEIGHT / LeftMonster.Image.transform.localScale.y; 
		LeftMonster.transform.localScale = new Vector3(TempScale, TempScale, 1f);
		if (LeftMonster.Image.transform.localScale.x * TempScale > MAX_MONSTER_WIDTH)
		{
			TempScale = MAX_MONSTER_WIDTH / LeftMonster.Image.transform.localScale.x;
			LeftMonster.transform.localScale = new Vector3(TempScale, TempScale, 1f);		
		}
		
		RightMonster.transform.localScale = new Vector3(1f, 1f, 1f);
		// Same fit rule for the right monster; TempScale is reused.
		TempScale = MAX_MONSTER_HEIGHT / RightMonster.Image.transform.localScale.y; 
		RightMonster.transform.localScale = new Vector3(TempScale, TempScale, 1f);
		if (RightMonster.Image.transform.localScale.x * TempScale > MAX_MONSTER_WIDTH)
		{
			TempScale = MAX_MONSTER_WIDTH / RightMonster.Image.transform.localScale.x;
			RightMonster.transform.localScale = new Vector3(TempScale, TempScale, 1f);		
		}

		#endregion
		// Each monster starts one scaled image width outside its normal position, for example 350
		// units in the example above, and slides back in.
		LeftMonster.transform.localPosition = LeftMonsterNormalPosition - new Vector3(LeftMonster.Image.transform.localScale.x * LeftMonster.transform.localScale.x, 0f, 0f);
		RightMonster.transform.localPosition = RightMonsterNormalPosition + new Vector3(RightMonster.Image.transform.localScale.x * RightMonster.transform.localScale.x, 0f, 0f);

		VS.alpha = 0f;
		// VS starts invisible at triple size, then shrinks in.
		VS.transform.localScale = VSNormalScale * SIZE_MULTIPL;
		// FrontFade x is set to the right edge plus half its normal width, and its height is cut
		// to two thirds; one later tween restores both position and scale.
		FrontFade.transform.localPosition = new Vector3(Initializer.instance.RightScreenPos() + FrontFadeNormalScale.x / 2.0f, FrontFadeNormalPosition.y, FrontFadeNormalPosition.z);
		FrontFade.transform.localScale = new Vector3(FrontFadeNormalScale.x, FrontFadeNormalScale.y * 2.0f / 3.0f, FrontFadeNormalScale.z);
		LeftSword.alpha = 0f;
		RightSword.alpha = 0f;
		// Each sword starts 300 units beyond its own screen edge.
		LeftSword.transform.localPosition = new Vector3(Initializer.instance.LeftScreenPos() - 300f, LeftSwordNormalPosition.y, LeftSwordNormalPosition.z);
		RightSword.transform.localPosition = new Vector3(Initializer.instance.RightScreenPos() + 300f, RightSwordNormalPosition.y, RightSwordNormalPosition.z);
		Reward.alpha = 0f;
		// Reward text starts invisible at triple size, like VS.
		Reward.transform.localScale = RewardNormalScale * SIZE_MULTIPL;
		Reward.text = parameters.MatchBank;

		WinsCount_TF.alpha = 0f;
		WinsCount_TF.transform.localScale = WinsCountNormalScale * SIZE_MULTIPL;
		int nextPvPStrike = PvPRewardsDataHelper.GetLastStrike();
		string hintText = Localization.instance.Get("#pvp_wins");
		// Fills the localized hint: %count% becomes the stored strike count and %next_count% the
		// value from GetLastStrike.
		hintText = hintText.Replace("%count%", UserDataStorage.pvpStrikes.ToString());
		hintText = hintText.Replace("%next_count%", nextPvPStrike.ToString());
		WinsCount_TF.text = hintText;

		// Resets the panel's alpha to 1.0.
		GetComponent<UIPanel>().alpha = 1.0f;

		// Run once at the end of the timeline to hide the window.
		Common.VoidDelegate clb =
			delegate()
			{
				WindowManager.HideWindow(NAME, true);
			};
		//выезжает спрайт из-за экрана, на него выезжает спрайт невидимости, а за нёвидимостью выезжает другой спрайт
		HOTween.To(Light_B, TWEEN_TIME / 6.0f, new TweenParms().Prop("alpha", 1));
		HOTween.To(Light_M, TWEEN_TIME / 6.0f, new TweenParms().Prop("alpha", 1));
		HOTween.To(Light_F, TWEEN_TIME / 6.0f, new TweenParms().Prop("alpha", 1));
		HOTween.To(Fade, TWEEN_TIME / 6.0f, new TweenParms().Prop("alpha", 1));
		

		// Names and monsters slide in after the lights have finished fading in (delay equals the
		// fade duration).
		HOTween.To(LeftContainer, TWEEN_TIME / 4f, new TweenParms().Prop("position", LeftNormalPosition).Delay(TWEEN_TIME / 6.0f).Ease(EaseType.EaseInCubic));
		HOTween.To(RightContainer, TWEEN_TIME / 4f, new TweenParms().Prop("position", RightNormalPosition).Delay(TWEEN_TIME / 6.0f).Ease(EaseType.EaseInCubic));
		HOTween.To(LeftMonster.transform, TWEEN_TIME / 4f, new TweenParms().Prop("localPosition", LeftMonsterNormalPosition).Delay(TWEEN_TIME / 6.0f).Ease(EaseType.EaseInCubic));
		HOTween.To(RightMonster.transform, TWEEN_TIME / 4f, new TweenParms().Prop("localPosition", RightMonsterNormalPosition).Delay(TWEEN_TIME / 6.0f).Ease(EaseType.EaseInCubic));

		// Position and scale run in one tween, so FrontFade regains full height while it slides
		// in.
		HOTween.To(FrontFade.transform, TWEEN_TIME / 3.0f, new TweenParms().Prop("localPosition", FrontFadeNormalPosition).Prop("localScale", FrontFadeNormalScale).Delay(TWEEN_TIME * 5f / 12.0f).Ease(EaseType.EaseOutCubic));
		HOTween.To(LeftSword.transform, TWEEN_TIME / 3.0f, new TweenParms().Prop("localPosition", LeftSwordNormalPosition).Delay(TWEEN_TIME * 5f / 12.0f).Ease(EaseType.EaseOutCubic));
		HOTween.To(RightSword.transform, TWEEN_TIME / 3.0f, new TweenParms().Prop("localPosition", RightSwordNormalPosition).Delay(TWEEN_TIME * 5f / 12.0f).Ease(EaseType.EaseOutCubic));
		// The swords fade in over 0.2 s, faster than their 0.67 s slide.
		HOTween.To(LeftSword, TWEEN_TIME / 10f, new TweenParms().Prop("alpha", 1).Delay(TWEEN_TIME * 5f / 12.0f).Ease(EaseType.EaseOutCubic));
		HOTween.To(RightSword, TWEEN_TIME / 10f, new TweenParms().Prop("alpha", 1).Delay(TWEEN_TIME * 5f / 12.0f).Ease(EaseType.EaseOutCubic));

		
		// VS shrinks from triple to normal size and fades in from 1.5 s, after the swords have
		// arrived.
		HOTween.To(VS.transform, TWEEN_TIME / 4f, new TweenParms().Prop("localScale", VSNormalScale).Delay(TWEEN_TIME * 9f / 12.0f).Ease(EaseType.EaseOutCubic));
		HOTween.To(VS, TWEEN_TIME / 4f, new TweenParms().Prop("alpha", 1).Delay(TWEEN_TIME * 9f / 12.0f).Ease(EaseType.EaseOutCubic));

		// Reward and the wins hint pop in at 1.67 s, ending together with VS at 2.0 s.
		HOTween.To(Reward.transform, TWEEN_TIME / 6f, new TweenParms().Prop("localScale", RewardNormalScale).Delay(TWEEN_TIME * 10f / 12.0f).Ease(EaseType.EaseOutCubic));
		HOTween.To(Reward, TWEEN_TIME / 6f, new TweenParms().Prop("alpha", 1).Delay(TWEEN_TIME * 10f / 12.0f).Ease(EaseType.EaseOutCubic));

		HOTween.To(WinsCount_TF.transform, TWEEN_TIME / 6f, new TweenParms().Prop("localScale", WinsCountNormalScale).Delay(TWEEN_TIME * 10f / 12.0f).Ease(EaseType.EaseOutCubic));
		HOTween.To(WinsCount_TF, TWEEN_TIME / 6f, new TweenParms().Prop("alpha", 1).Delay(TWEEN_TIME * 10f / 12.0f).Ease(EaseType.EaseOutCubic));

		// Exit starts at TWEEN_TIME × 1.2 = 2.4 s: VS grows back to triple size while fading out.
		HOTween.To(VS.transform, TWEEN_TIME / 6f, new TweenParms().Prop("localScale", VSNormalScale * SIZE_MULTIPL).Delay(TWEEN_TIME * 1.2f).Ease(EaseType.EaseOutCubic));
		HOTween.To(VS, TWEEN_TIME / 6f, new TweenParms().Prop("alpha", 0).Delay(TWEEN_TIME * 1.2f).Ease(EaseType.EaseOutCubic));
		HOTween.To(LeftSword, TWEEN_TIME / 6f, new TweenParms().Prop("alpha", 0).Delay(TWEEN_TIME * 1.2f).Ease(EaseType.EaseOutCubic));
		HOTween.To(RightSword, TWEEN_TIME / 6f, new TweenParms().Prop("alpha", 0).Delay(TWEEN_TIME * 1.2f).Ease(EaseType.EaseOutCubic));
		//двигаем спрайты для исчезновения
		HOTween.To(FrontFade.transform, TWEEN_TIME / 6.0f, new TweenParms().Prop("localPosition", new Vector3(Initializer.instance.LeftScreenPos() - FrontFadeNormalScale.x / 2.0f, FrontFadeNormalPosition.y, FrontFadeNormalPosition.z)).Prop("localScale", new Vector3(FrontFadeNormalScale.x, FrontFadeNormalScale.y * 2.0f / 3.0f, FrontFadeNormalScale.z)).Delay(TWEEN_TIME * 1.2f).Ease(EaseType.EaseOutCubic));
		// The swords cross on exit: the left sword leaves past the right edge and the right sword
		// past the left.
		HOTween.To(LeftSword.transform, TWEEN_TIME / 6.0f, new TweenParms().Prop("localPosition", new Vector3(Initializer.instance.RightScreenPos() + 300f, LeftSwordNormalPosition.y, LeftSwordNormalPosition.z)).Delay(TWEEN_TIME * 1.2f).Ease(EaseType.EaseOutCubic));
		HOTween.To(RightSword.transform, TWEEN_TIME / 6.0f, new TweenParms().Prop("localPosition", new Vector3(Initializer.instance.LeftScreenPos() - 300f, RightSwordNormalPosition.y, RightSwordNormalPosition.z)).Delay(TWEEN_TIME * 1.2f).Ease(EaseType.EaseOutCubic));

		// Names return to the same off-screen spots they started from.
		HOTween.To(LeftContainer, TWEEN_TIME / 6f, new TweenParms().Prop("position", LeftNormalPosition - new Vector3(NAME_SHIFT, 0f, 0f)).Delay(TWEEN_TIME * 1.2f).Ease(EaseType.EaseOutCubic));
		HOTween.To(RightContainer, TWEEN_TIME / 6f, new TweenParms().Prop("position", RightNormalPosition + new Vector3(NAME_SHIFT, 0f, 0f)).Delay(TWEEN_TIME * 1.2f).Ease(EaseType.EaseOutCubic));

		// Monsters leave by 1.4 times their scaled width, farther out than where they entered
		// from.
		HOTween.To(LeftMonster.transform, TWEEN_TIME / 6f, new TweenParms().Prop("localPosition", LeftMonsterNormalPosition - new Vector3(LeftMonster.Image.transform.localScale.x * LeftMonster.transform.localScale.x * 1.4f, 0f, 0f)).Delay(TWEEN_TIME * 1.2f).Ease(EaseType.EaseOutCubic));
		HOTween.To(RightMonster.transform, TWEEN_TIME / 6f, new TweenParms().Prop("localPosition", RightMonsterNormalPosition + new Vector3(RightMonster.Image.transform.localScale.x * RightMonster.transform.localScale.x * 1.4f, 0f, 0f)).Delay(TWEEN_TIME * 1.2f).Ease(EaseType.EaseOutCubic));

		// Last phase: lights, fade, reward and wins hint fade out from 3.0 s to 3.33 s.
		HOTween.To(Light_B, TWEEN_TIME / 6.0f, new TweenParms().Prop("alpha", 0).Delay(TWEEN_TIME * 1.5f).Ease(EaseType.EaseOutCubic));
		HOTween.To(Light_M, TWEEN_TIME / 6.0f, new TweenParms().Prop("alpha", 0).Delay(TWEEN_TIME * 1.5f).Ease(EaseType.EaseOutCubic));
		HOTween.To(Light_F, TWEEN_TIME / 6.0f, new TweenParms().Prop("alpha", 0).Delay(TWEEN_TIME * 1.5f).Ease(EaseType.EaseOutCubic));
		HOTween.To(Fade, TWEEN_TIME / 6.0f, new TweenParms().Prop("alpha", 0).Delay(TWEEN_TIME * 1.5f).Ease(EaseType.EaseOutCubic));
		HOTween.To(Reward, TWEEN_TIME / 6f, new TweenParms().Prop("alpha", 0).Delay(TWEEN_TIME * 1.5f).Ease(EaseType.EaseOutCubic));
		HOTween.To(WinsCount_TF, TWEEN_TIME / 6f, new TweenParms().Prop("alpha", 0).Delay(TWEEN_TIME * 1.5f).Ease(EaseType.EaseOutCubic));
		
		// The hide is scheduled at TWEEN_TIME × 5/3 = 3.33 s, the moment the last fade-outs end
		// (3.0 + 0.33); a shorter wait would cut them off.
		Initializer.WaitForProcedure(TWEEN_TIME * 5f / 3f, clb);

	}
	
	#endregion
}
