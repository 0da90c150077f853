/*
 * Plays an animated intro that announces a guild boss raid: the player's guild badge and name on
 * the left against the boss on the right, with a title, a message and a live countdown to the raid
 * end. ShowBossGuildRaidStart fills the widgets. PrepareAnimation then snaps every element to a
 * hidden start pose, and ReleaseAnimation tweens each element back to the rest pose that
 * InitVariables captured once. The OK button is wired only after the intro ends. OK plays a
 * reverse exit, and tapping the background skips straight to OnWindowHided, which closes the
 * window and may open the fight window.
 */
using System;
using Holoville.HOTween.Core;
using UnityEngine;
using Holoville.HOTween;

public class GuildBossRaidStartWindow : WindowScriptCore<GuildBossRaidStartWindow>
{
	/// <summary>
	/// Every duration and delay is a fraction of this 2-second base, so changing it rescales the
	/// whole timeline, including the waits before the button appears and before the window closes.
	/// </summary>
	private static float TweenTime = 2f;
	
	public Transform rightLabel;
	public Transform leftLabel;
	
	public UISprite backFade;
	public UISprite lightB;
	public UISprite lightM;
	public UISprite lightF;
	public UISprite frontFade;
	
	public Transform titleContainer;
	public UISprite titleLenta;

	public UILabel titleLabel;
	
	public Transform leftGuildContainer;
	public UILabel leftGuildName;

	public UISprite leftGuildNameLenta;
	
	public Transform bossRaidContainer;
	public Monster BossMonster;
	public UILabel bossRaidName_TF;
	public UISprite bossRaidLenta;
	
	public UISprite leftSword;
	public UISprite rightSword;
	
	public UILabel vsLabel;
	
	public UILabel messageLabel;
	
	public UISprite clock;
	public UILabel clockLabel;

	public GameObject okButton;
	
	
	/// <summary>
	/// Set on each show and read every frame by Update; before the first show it holds the default
	/// DateTime.
	/// </summary>
	private DateTime _endDate;
	
	public static void ShowBossGuildRaidStart(GuildBossRaidData guildBossRaid)
	{
		instance._guildBossRaid = guildBossRaid;
		
		string title = Localization.instance.Get("#guild_boss_raid_start_title");
		string message = Localization.instance.Get("#guild_boss_raid_start_message");
		
		instance.titleLabel.text = title;
		instance.messageLabel.text = message;

		instance._endDate = guildBossRaid.endRaidDate;

		// An earlier show leaves a child named "attackerBadge" in the container, and destroying it
		// first keeps repeated shows from stacking badges.
		Transform badge = instance.leftGuildContainer.Find("attackerBadge");
		if (badge != null)
		{
			Destroy(badge.gameObject);
		}
		
		GuildInfoData playerGuild = JalviRo.AllGuildInfo.GetPlayerGuild();
		// The badge sits at local (0, 107, 0.2) at unit scale and is renamed so the next show can
		// find and remove it.
		GameObject obj = GuilDBadgesLoader.InstantiateBadgeByName(playerGuild.badge, instance.leftGuildContainer, new Vector3(0, 107, 0.2f), new Vector3(1f, 1f, 1f));
		obj.name = "attackerBadge";
		instance.leftGuildName.text = playerGuild.name;
		
		instance.BossMonster.Data = guildBossRaid.bossMonster;
		instance.bossRaidName_TF.text = guildBossRaid.bossMonster.GetName();
		
		// PrepareAnimation runs before ShowWindow so the window never appears in its rest layout,
		// and ReleaseAnimation runs after it so the tweens start from the hidden poses.
		instance.PrepareAnimation();
		WindowManager.ShowWindow(NAME, null, false, false, false);
		instance.ReleaseAnimation();
	}

	private GuildBossRaidData _guildBossRaid;

 	/// <summary>
 	/// Guards InitVariables so rest poses are captured only once; a later capture would record the
 	/// offsets left by PrepareAnimation or the exit tweens as if they were rest positions.
 	/// </summary>
 	private bool _isInited = false;
	private Vector3 leftSwordPosition;
	private Vector3 rightSwordPosition;
	
	private Vector3 leftNamePosition;
	private Vector3 rightNamePosition;
	
	private Vector3 leftGuildPosition;
	private Vector3 rightGuildPosition;
	
	private Vector3 vsScale;

	private Vector3 frontFadeScale;
	private Vector3 frontFadePosition;
	
	private Vector3 titleScale;	
	
	
	/// <summary>
	/// Lays out the edge-anchored elements from the current screen bounds, then records their local
	/// positions and scales as the targets for every later tween.
	/// </summary>
	void InitVariables()
	{
		if (this._isInited)
		{
			return;
		}

		_isInited = true;
		
		leftSwordPosition = leftSword.transform.localPosition;
		rightSwordPosition = rightSword.transform.localPosition;
	
		// Each name label sits 25 units outside its screen edge, and the right label copies the
		// left label's y and z so both labels stay on one line.
		leftLabel.position = new Vector3(Initializer.instance.LeftScreenPos() - 25, leftLabel.position.y, leftLabel.position.z);
		this.rightLabel.position = new Vector3(Initializer.instance.RightScreenPos() + 25, this.leftLabel.position.y, this.leftLabel.position.z);

		leftNamePosition = leftLabel.localPosition;
		rightNamePosition = rightLabel.localPosition;
	
		vsScale = vsLabel.transform.localScale;
	
		// Widens the front fade to the world width plus 20 before its scale is stored, so every
		// later tween uses the widened size.
		frontFade.transform.localScale = new Vector3(Initializer.instance.GetWorldWidth() + 20, frontFade.transform.localScale.y, frontFade.transform.localScale.z);

		frontFadeScale = frontFade.transform.localScale;
		frontFadePosition = frontFade.transform.localPosition;
	
		// The guild and boss containers sit 145 units inside opposite screen edges, mirroring each
		// other.
		leftGuildContainer.position = new Vector3(Initializer.instance.LeftScreenPos() + 145, leftGuildContainer.position.y, leftGuildContainer.position.z);
		this.bossRaidContainer.position = new Vector3(Initializer.instance.RightScreenPos() - 145, this.bossRaidContainer.position.y, this.bossRaidContainer.position.z);

		leftGuildPosition = leftGuildContainer.localPosition;
		rightGuildPosition = bossRaidContainer.localPosition;

		titleScale = titleContainer.localScale;
	}
	                          
	/// <summary>
	/// Moves containers 270 units and labels 285 units outward, enlarges vs and title threefold
	/// while hiding them, parks the swords 300 units beyond their own edges, and places the front
	/// fade right of the screen at two thirds height.
	/// </summary>
	private void PrepareAnimation()
	{
		InitVariables();
		
		leftGuildContainer.localPosition = leftGuildPosition - new Vector3(270f, 0f, 0f);
		bossRaidContainer.localPosition = rightGuildPosition + new Vector3(270f, 0f, 0f);
		
		leftLabel.localPosition = leftNamePosition - new Vector3(285, 0, 0);
		rightLabel.localPosition = rightNamePosition + new Vector3(285, 0, 0);
		
		vsLabel.transform.localScale = vsScale * 3;
		vsLabel.alpha = 0;
		
		leftSword.alpha = 0;
		rightSword.alpha = 0;
		leftSword.transform.localPosition = new Vector3(Initializer.instance.LeftScreenPos() - 300, leftSwordPosition.y, leftSwordPosition.z);
		rightSword.transform.localPosition = new Vector3(Initializer.instance.RightScreenPos() + 300, rightSwordPosition.y, rightSwordPosition.z);
		
		frontFade.transform.localPosition = new Vector3(Initializer.instance.RightScreenPos() + frontFadeScale.x / 2, frontFadePosition.y, frontFadePosition.z);
		frontFade.transform.localScale = new Vector3(frontFadeScale.x, frontFadeScale.y * 2 / 3, frontFadeScale.z);
		
		backFade.alpha = 0;
		lightB.alpha = 0;
		lightM.alpha = 0;
		lightF.alpha = 0;
		
		titleContainer.localScale = titleScale * 3;
		titleLabel.alpha = 0;
		titleLenta.alpha = 0;
		
		messageLabel.alpha = 0;
		
		clock.alpha = 0;
		clockLabel.alpha = 0;
		
		okButton.SetActive(false);
		// Clears the OK handler that the previous show added, so ReleaseAnimation leaves exactly
		// one handler each time.
		ButtonEventListener.RemoveFunctionFromButton(okButton);
	}
	
	                 
	/// <summary>
	/// With TweenTime 2: lights fade in 0–0.33 s, containers and labels slide in 0.33–0.83 s, front
	/// fade and swords 0.83–1.5 s, vs 1.5–2.0 s, title 1.67–2.17 s, message and clock 2.0–2.5 s.
	/// </summary>
	private void ReleaseAnimation()
	{
		HOTween.To(backFade, TweenTime / 6, new TweenParms().Prop("alpha", 1));
		
		HOTween.To(lightB, TweenTime / 6, new TweenParms().Prop("alpha", 1));
		HOTween.To(lightM, TweenTime / 6, new TweenParms().Prop("alpha", 1));
		HOTween.To(lightF, TweenTime / 6, new TweenParms().Prop("alpha", 1));
		
		HOTween.To(leftGuildContainer, TweenTime / 4, new TweenParms().Prop("localPosition", leftGuildPosition).Delay(TweenTime / 6).Ease(EaseType.EaseInCubic));
		HOTween.To(bossRaidContainer, TweenTime / 4, new TweenParms().Prop("localPosition", rightGuildPosition).Delay(TweenTime / 6).Ease(EaseType.EaseInCubic));
		
		HOTween.To(leftLabel, TweenTime / 4, new TweenParms().Prop("localPosition", leftNamePosition).Delay(TweenTime / 6).Ease(EaseType.EaseInCubic));
		HOTween.To(rightLabel, TweenTime / 4, new TweenParms().Prop("localPosition", rightNamePosition).Delay(TweenTime / 6).Ease(EaseType.EaseInCubic));
		
		// The front fade slides back to its captured position while its height grows from two
		// thirds to full.
		HOTween.To(frontFade.transform, TweenTime / 3, new TweenParms().Prop("localPosition", this.frontFadePosition).Prop("localScale", this.frontFadeScale).Delay(TweenTime * 5 / 12).Ease(EaseType.EaseOutCubic));

		HOTween.To(leftSword.transform, TweenTime / 3, new TweenParms().Prop("localPosition", leftSwordPosition).Delay(TweenTime * 5 / 12).Ease(EaseType.EaseOutCubic));
		HOTween.To(rightSword.transform, TweenTime / 3, new TweenParms().Prop("localPosition", rightSwordPosition).Delay(TweenTime * 5 / 12).Ease(EaseType.EaseOutCubic));
		
		// The alpha tween lasts only 0.2 s, so each sword is fully visible early in its 0.67 s
		// slide.
		HOTween.To(leftSword, TweenTime / 10, new TweenParms().Prop("alpha", 1).Delay(TweenTime * 5 / 12).Ease(EaseType.EaseOutCubic));
		HOTween.To(rightSword, TweenTime / 10, new TweenParms().Prop("alpha", 1).Delay(TweenTime * 5 / 12).Ease(EaseType.EaseOutCubic));
		
		HOTween.To(vsLabel.transform, TweenTime / 4, new TweenParms().Prop("localScale", vsScale).Delay(TweenTime * 9 / 12).Ease(EaseType.EaseOutCubic));
		HOTween.To(vsLabel, TweenTime / 4, new TweenParms().Prop("alpha", 1).Delay(TweenTime * 9 / 12).Ease(EaseType.EaseOutCubic));
		
		HOTween.To(titleContainer, TweenTime / 4, new TweenParms().Prop("localScale", titleScale).Delay(TweenTime * 10 / 12).Ease(EaseType.EaseOutCubic));
		HOTween.To(titleLabel, TweenTime / 4, new TweenParms().Prop("alpha", 1).Delay(TweenTime * 10 / 12).Ease(EaseType.EaseOutCubic));
		HOTween.To(titleLenta, TweenTime / 4, new TweenParms().Prop("alpha", 1).Delay(TweenTime * 10 / 12).Ease(EaseType.EaseOutCubic));
		
		HOTween.To(messageLabel, TweenTime / 4, new TweenParms().Prop("alpha", 1).Delay(TweenTime).Ease(EaseType.EaseOutCubic));
		
		HOTween.To(clock, TweenTime / 4, new TweenParms().Prop("alpha", 1).Delay(TweenTime).Ease(EaseType.EaseOutCubic));
		HOTween.To(clockLabel, TweenTime / 4, new TweenParms().Prop("alpha", 1).Delay(TweenTime).Ease(EaseType.EaseOutCubic));
		
		// TweenTime*5/4 is 2.5 s, the moment the message and clock fades (delay 2 s plus 0.5 s)
		// end, so OK becomes clickable only after the intro.
		Initializer.WaitForProcedure(TweenTime * 5.0f / 4, delegate()
		{
			okButton.SetActive(true);
			ButtonEventListener.AddFunctionToButton(okButton, OnOkClicked);
		});
	}

	void Start()
	{
		// Tapping the background runs OnSkip at any time, even mid-intro, and skips the exit
		// animation.
		ButtonEventListener.AddFunctionToButton(backFade.gameObject, OnSkip);
	}

	void Update()
	{
		// Counts down against server time, not device time.
		var timeSpan = this._endDate - UserDataStorage.serverNowTime;

		string pattern = string.Empty;
		string days = string.Empty;
		string hours = string.Empty;
		string minutes = string.Empty;
		string seconds = string.Empty;
		
		// With more than one day left, the days pattern uses unpadded days and hours. Otherwise
		// every field is two digits: for 1 day, 3 h, 5 min and 9 s the values are 01, 03, 05, 09.
		if (timeSpan.Days > 1)
		{
			pattern = Localization.instance.Get("#guild_boss_raid_start_timer_days");
			days = timeSpan.Days.ToString();
			hours = timeSpan.Hours.ToString();
			minutes = timeSpan.Minutes >= 10 ? timeSpan.Minutes.ToString() : "0" + timeSpan.Minutes;
			seconds = timeSpan.Seconds >= 10 ? timeSpan.Seconds.ToString() : "0" + timeSpan.Seconds;
		}
		else
		{
			pattern = Localization.instance.Get("#guild_boss_raid_start_timer_hours");
			days = timeSpan.Days >= 10 ? timeSpan.Days.ToString() : "0" + timeSpan.Days;
			hours = timeSpan.Hours >= 10 ? timeSpan.Hours.ToString() : "0" + timeSpan.Hours;
			minutes = timeSpan.Minutes >= 10 ? timeSpan.Minutes.ToString() : "0" + timeSpan.Minutes;
			seconds = timeSpan.Seconds >= 10 ? timeSpan.Seconds.ToString() : "0" + timeSpan.Seconds;
		}

		// All four tokens are replaced in either pattern; a token the pattern does not contain is
		// left alone.
		pattern = pattern.Replace("%days%", days);
		pattern = pattern.Replace("%hrs%", hours);
		pattern = pattern.Replace("%mnts%", minutes);
		pattern = pattern.Replace("%scnds%", seconds);
		clockLabel.text = pattern;
	}

	void OnSkip()
	{
		this.OnWindowHided();
	}
	#region BUTTON HANDLERS

	/// <summary>
	/// Plays the intro in reverse. Message and clock fade 0–0.33 s, title 0–0.5 s, containers and
	/// labels leave 0.33–0.83 s, vs 0.4–0.9 s, front fade and swords from 0.8 s, lights 1.0–1.33 s.
	/// </summary>
	private void OnOkClicked()
	{
		// Hiding the button first stops a second click from restarting the exit sequence.
		okButton.SetActive(false);
		
		HOTween.To(messageLabel, TweenTime / 6, new TweenParms().Prop("alpha", 0).Ease(EaseType.EaseOutCubic));
		
		HOTween.To(clock, TweenTime / 6, new TweenParms().Prop("alpha", 0).Ease(EaseType.EaseOutCubic));
		HOTween.To(clockLabel, TweenTime / 6, new TweenParms().Prop("alpha", 0).Ease(EaseType.EaseOutCubic));
		
		HOTween.To(titleContainer, TweenTime / 4, new TweenParms().Prop("localScale", titleScale * 3).Ease(EaseType.EaseOutCubic));
		HOTween.To(titleLabel, TweenTime / 4, new TweenParms().Prop("alpha", 0).Ease(EaseType.EaseOutCubic));
		HOTween.To(titleLenta, TweenTime / 4, new TweenParms().Prop("alpha", 0).Ease(EaseType.EaseOutCubic));
		
		HOTween.To(vsLabel.transform, TweenTime / 4, new TweenParms().Prop("localScale", vsScale * 3).Delay(TweenTime * 0.2f).Ease(EaseType.EaseOutCubic));
		HOTween.To(vsLabel, TweenTime / 4, new TweenParms().Prop("alpha", 0).Delay(TweenTime * 0.2f).Ease(EaseType.EaseOutCubic));
		
		// The front fade exits past the left edge at two thirds height, mirroring the start pose
		// it entered from on the right.
		HOTween.To(frontFade.transform, TweenTime / 3, new TweenParms().Prop("localPosition", new Vector3(Initializer.instance.LeftScreenPos() - frontFadeScale.x / 2, this.frontFadePosition.y, this.frontFadePosition.z)).Prop("localScale", new Vector3(frontFadeScale.x, frontFadeScale.y * 2 / 3, frontFadeScale.z)).Delay(TweenTime * 0.4f).Ease(EaseType.EaseOutCubic));
		
		HOTween.To(leftGuildContainer, TweenTime / 4, new TweenParms().Prop("localPosition", leftGuildPosition - new Vector3(285, 0, 0)).Delay(TweenTime / 6).Ease(EaseType.EaseInCubic));
		HOTween.To(bossRaidContainer, TweenTime / 4, new TweenParms().Prop("localPosition", rightGuildPosition + new Vector3(285, 0, 0)).Delay(TweenTime / 6).Ease(EaseType.EaseInCubic));
		
		HOTween.To(leftLabel, TweenTime / 4, new TweenParms().Prop("localPosition", leftNamePosition - new Vector3(285, 0, 0)).Delay(TweenTime / 6).Ease(EaseType.EaseInCubic));
		HOTween.To(rightLabel, TweenTime / 4, new TweenParms().Prop("localPosition", rightNamePosition + new Vector3(285, 0, 0)).Delay(TweenTime / 6).Ease(EaseType.EaseInCubic));
		
		// The swords cross over, each leaving 300 units past the opposite screen edge.
		HOTween.To(leftSword.transform, TweenTime / 3, new TweenParms().Prop("localPosition", new Vector3(Initializer.instance.RightScreenPos() + 300, leftSwordPosition.y, leftSwordPosition.z)).Delay(TweenTime * .4f).Ease(EaseType.EaseOutCubic));
		HOTween.To(rightSword.transform, TweenTime / 3, new TweenParms().Prop("localPosition", new Vector3(Initializer.instance.LeftScreenPos() - 300, rightSwordPosition.y, rightSwordPosition.z)).Delay(TweenTime * 0.4f).Ease(EaseType.EaseOutCubic));
		
		HOTween.To(leftSword, TweenTime / 10, new TweenParms().Prop("alpha", 0).Delay(TweenTime * 0.4f).Ease(EaseType.EaseOutCubic));
		HOTween.To(rightSword, TweenTime / 10, new TweenParms().Prop("alpha", 0).Delay(TweenTime * 0.4f).Ease(EaseType.EaseOutCubic));
		
		HOTween.To(lightB, TweenTime / 6, new TweenParms().Prop("alpha", 0).Delay(TweenTime * 0.5f).Ease(EaseType.EaseOutCubic));
		HOTween.To(lightM, TweenTime / 6, new TweenParms().Prop("alpha", 0).Delay(TweenTime * 0.5f).Ease(EaseType.EaseOutCubic));
		HOTween.To(lightF, TweenTime / 6, new TweenParms().Prop("alpha", 0).Delay(TweenTime * 0.5f).Ease(EaseType.EaseOutCubic));
		HOTween.To(backFade, TweenTime / 6, new TweenParms().Prop("alpha", 0).Delay(TweenTime * 0.5f).Ease(EaseType.EaseOutCubic));
		
		// 1.33 s is when the light and background fades end (delay 1 s plus 0.33 s).
		Initializer.WaitForProcedure(TweenTime * 0.5f + TweenTime / 6, delegate()
		{
			this.OnWindowHided();
		});
	}

	#endregion

	#region PRIVATE METHODS

	/// <summary>
	/// Runs inside WindowManager's fade transition: it hides this window, then opens the fight
	/// window for a GM or when the guild boss window is showing, hiding that window first.
	/// </summary>
	private void OnWindowHided()
	{
		WindowManager.instance.TweenWindowChangeFadeWithDelegate(delegate()
		{
			WindowManager.HideWindow(NAME, true);

			bool isGM = JalviRo.AllGuildInfo.GetPlayerGuildRank() == PlayerGuildRank.GM;
			bool interfaceOpened = GuildBossWindow.IsInstantiatedAndShown();

			bool showFightWindow = isGM || interfaceOpened;

			if (showFightWindow)
			{
				if (interfaceOpened)
				{
					WindowManager.HideWindow(GuildBossWindow.NAME, true);
				}
				GuildBossFightWindow.ShowGuildBossFightWindow();
			}
		}, 1f, null);
	}

	#endregion
}
