/*
 * Plays the animated defeat screen after a PvP match and sends the player back to the map or into
 * another window. ShowPvPDefeat starts a timed sequence: the background fade begins at 1 s, and at
 * 2 s the window opens with its header parts hidden, enlarged or moved. HOTween tweens with
 * staggered delays then return those parts to the scale, alpha and positions that the lazy getters
 * recorded on first access. isAboutToShow and TopPanel.bankBlocked cover the gap before Show. Each
 * button leaves through a one-second fade whose delegate hides the window, resets monster level
 * experience, clears field items and returns to the map.
 */
using System;
using UnityEngine;
using static JalviRo;
using Holoville.HOTween;

public class PvPDefeatWindow: WindowScriptCore<PvPDefeatWindow>
{
	/// <summary>
	/// Set to true when the player leaves through the evolve, fuse or summon buttons; the OK path
	/// leaves it unchanged, and nothing in this class sets it back to false.
	/// </summary>
	public static bool popupsBlocked = false;
	/// <summary>
	/// Used both as a duration (the fade length and the first hit sound delay) and as the start
	/// scale factor for the title, shield and ribbon, which begin 1.5 times larger and shrink to
	/// normal.
	/// </summary>
	private const float HEADER_TWEEN_TIME = 1.5f;
	/// <summary>
	/// Start positions for the arrows before they slide back to the positions recorded from the
	/// scene; they are local positions, relative to each arrow's parent.
	/// </summary>
	private readonly Vector3 START_LEFT_ARROW_POS = new Vector3(-137, 362, 0);
	private readonly Vector3 START_RIGHT_ARROW_POS = new Vector3(141, 370, 0);

	/// <summary>
	/// Captured by the Title_TF getter on first access. TweenSpritesAndShow touches the label
	/// before it rescales it, so this holds the authored scale rather than the enlarged one.
	/// </summary>
	private Vector3 titleNormalScale;
	private UILabel _Title_TF;
	private UILabel Title_TF
	{
		get
		{
			if (_Title_TF == null)
			{
				// transform.Find returns null for a missing child, so a renamed child makes
				// GetComponent throw a NullReferenceException here; the same holds for every
				// getter below.
				_Title_TF = transform.Find("Title_TF").GetComponent<UILabel>();
				titleNormalScale = _Title_TF.transform.localScale;
			}
			
			return _Title_TF;
		}
	}
	
	private Vector3 titleBGNormalScale;
	private UISprite _Title_BG;
	private UISprite Title_BG
	{
		get
		{
			if (_Title_BG == null)
			{
				_Title_BG = transform.Find("title_bg").GetComponent<UISprite>();
				titleBGNormalScale = _Title_BG.transform.localScale;
			}
			
			return _Title_BG;
		}
	}
	
	private GameObject _okButton;
	private GameObject okButton
	{
		get
		{
			if (_okButton == null)
				_okButton = transform.Find("TopRight/OkButton").gameObject;
			
			return _okButton;
		}
	}
	
	private Vector3 ShieldNormalScale;
	private Transform _Shield;
	private Transform Shield
	{
		get
		{
			if (_Shield == null)
			{
				_Shield = transform.Find("shield");
				ShieldNormalScale = _Shield.localScale;
			}
			
			return _Shield;
		}
	}
	
	private UISprite ShieldSprite
	{
		get
		{
			return Shield.GetComponent<UISprite>();
		}
	}
	
	private UILabel _HintTitle_TF;
	private UILabel HintTitle_TF
	{
		get
		{
			if (_HintTitle_TF == null)
			{
				_HintTitle_TF = transform.Find("HintTitle_TF").GetComponent<UILabel>();
			}
			
			return _HintTitle_TF;
		}
	}
	
	/// <summary>
	/// Recorded on first access to Arrow_Left, which happens before the arrow is moved to
	/// START_LEFT_ARROW_POS, so the tween returns it to its scene position.
	/// </summary>
	private Vector3 ArrowLeftPos;
	private UISprite _Arrow_Left;
	private UISprite Arrow_Left
	{
		get
		{
			if (_Arrow_Left == null)
			{
				_Arrow_Left = transform.Find("Arrow_Left").GetComponent<UISprite>();
				ArrowLeftPos = _Arrow_Left.transform.localPosition;
			}
			
			return _Arrow_Left;
		}
	}
	
	private Vector3 ArrowRightPos;
	private UISprite _Arrow_Right;
	private UISprite Arrow_Right
	{
		get
		{
			if (_Arrow_Right == null)
			{
				_Arrow_Right = transform.Find("Arrow_Right").GetComponent<UISprite>();
				ArrowRightPos = _Arrow_Right.transform.localPosition;
			}
			
			return _Arrow_Right;
		}
	}
	
	private Vector3 Defeat_LentaScale;
	private UISprite _Defeat_Lenta;
	private UISprite Defeat_Lenta
	{
		get
		{
			if (_Defeat_Lenta == null)
			{
				_Defeat_Lenta = transform.Find("lenta").GetComponent<UISprite>();
				Defeat_LentaScale = _Defeat_Lenta.transform.localScale;
			}
			
			return _Defeat_Lenta;
		}
	}

	private TabButton _RatingButton;
	private TabButton RatingButton
	{
		get
		{
			if (_RatingButton == null)
			{
				_RatingButton = transform.Find("RatingButton").GetComponent<TabButton>();
			}
			
			return _RatingButton;
		}
	}

	private UILabel _RatingText_TF;
	private UILabel RatingText_TF
	{
		get
		{
			if (_RatingText_TF == null)
			{
				_RatingText_TF = transform.Find("RatingButton/Text_TF").GetComponent<UILabel>();
			}
			
			return _RatingText_TF;
		}
	}
	
	private UIPanel _buttonPanel;
	private UIPanel buttonPanel
	{
		get
		{
			if (_buttonPanel == null)
				_buttonPanel = transform.Find("ButtonContainer").GetComponent<UIPanel>();
			
			return _buttonPanel;
		}
	}

	private GameObject _evolveButton;
	private GameObject evolveButton
	{
		get
		{
			if (_evolveButton == null)
				_evolveButton = transform.Find("ButtonContainer/EvolveButton/Button").gameObject;
			
			return _evolveButton;
		}
	}

	private GameObject _fuseButton;
	private GameObject fuseButton
	{
		get
		{
			if (_fuseButton == null)
				_fuseButton = transform.Find("ButtonContainer/FuseButton/Button").gameObject;
			
			return _fuseButton;
		}
	}

	private GameObject _summonButton;
	private GameObject summonButton
	{
		get
		{
			if (_summonButton == null)
				_summonButton = transform.Find("ButtonContainer/SummonButton/Button").gameObject;
			
			return _summonButton;
		}
	}

	/// <summary>
	/// True from TweenSpritesAndShow until Show or Hide runs, which covers the two-second delay
	/// before the window appears.
	/// </summary>
	public bool isAboutToShow { get; private set; }

	void Start()
	{
		// Handlers are attached once; each getter resolves its child object on first use.
		ButtonEventListener.AddFunctionToButton(okButton, onOkClicked);
		ButtonEventListener.AddFunctionToButton(RatingButton.gameObject, OnRatingButtonClicked);
		ButtonEventListener.AddFunctionToButton(fuseButton, OnFuseButtonClicked);
		ButtonEventListener.AddFunctionToButton(evolveButton, OnEvolveButtonClicked);
		ButtonEventListener.AddFunctionToButton(summonButton, OnSummonButtonClicked);
	}

	/// <summary>
	/// Goes through the intro animation rather than showing the window directly, so the window
	/// appears two seconds after this call.
	/// </summary>
	public static void ShowPvPDefeat()
	{
		instance.TweenSpritesAndShow();
	}
	
	public override void Show()
	{
		// Show switches TopPanel depth on and Hide switches it off; only Hide checks that TopPanel
		// still exists.
		TopPanel.instance.depthEnabled(true);
		isAboutToShow = false;
		base.Show();

		// User data is saved and monster moving is disabled while the window is open; Hide turns
		// moving back on.
		UserDataStorage.SaveCurrentUserData();
		MoveMonstersController.SetMoveEnabled(false);
	}
	
	public override void Hide()
	{
		isAboutToShow = false;
		MoveMonstersController.SetMoveEnabled(true);
		base.Hide();

		if (TopPanel.instance != null)
		{
			TopPanel.instance.depthEnabled(false);
		}
	}

	private void InitRatingText()
	{
		// All four conditions must hold for the rating text and icon to be updated; otherwise the
		// label keeps whatever text it already had.
		bool show = FieldController.isMultiplayer && JalviRo.ShouldShowJustoGainedRatingPoints() && UserDataStorage.Rating_Available && !JalviRo.AllGuildInfo.InGuildMatch();
		if (show)
		{
			int val = JalviRo.GetPvPRatingForMatch();
			var type = RatingType.PvP;
			// Example: val = -12 picks the minus key and replaces %val% with -12, the sign coming
			// from ToString; val = 0 counts as a gain.
			string text = val >= 0 ? "#plus_rating_text" : "#minus_rating_text";
			string localized_text = Localization.instance.Get(text);
			localized_text = localized_text.Replace("%val%", val.ToString());
			RatingText_TF.text = localized_text;
			
			string sprite = EnvRatingPlayer.GetSpriteNameByType(type);
			RatingButton.SetButtonIcon(sprite);
		}
		
		RatingButton.gameObject.SetActive(false);
		RatingText_TF.gameObject.SetActive(false);
	}

	public static void RecieveRatingCalculated()
	{
		// Refreshes the text only if the window exists and is shown, for a rating that arrives
		// after TweenSpritesAndShow has already called InitRatingText.
		if (IsInstantiatedAndShown())
		{
			instance.InitRatingText();
		}
	}

	private void OnEvolveButtonClicked()
	{
		// The bank is unblocked at once, while the rest of the exit waits for the one-second fade.
		TopPanel.bankBlocked = false;
		// The evolve, fuse and summon handlers share this sequence and differ only in the window
		// passed to SwitchToWindow.
		Common.VoidDelegate closeDel = delegate
		{
			WindowManager.HideWindow(NAME);
			UserDataStorage.ResetAllMonstersLevelExp();

			FieldController.instance.deleteAllItemsOnLeave();
			popupsBlocked = true;
			GoToMap(NAME, false);
			ChangeWindowHandler.SwitchToWindow(ChangeWindowHandler.MoveToWindow.Evolve);
		};
		WindowManager.instance.TweenWindowChangeFadeWithDelegate(closeDel, 1f);
	}
	
	private void OnFuseButtonClicked()
	{
		TopPanel.bankBlocked = false;
		Common.VoidDelegate closeDel = delegate
		{
			WindowManager.HideWindow(NAME);
			UserDataStorage.ResetAllMonstersLevelExp();
			
			FieldController.instance.deleteAllItemsOnLeave();
			popupsBlocked = true;
			GoToMap(NAME, false);
			ChangeWindowHandler.SwitchToWindow(ChangeWindowHandler.MoveToWindow.Fuse);
		};
		WindowManager.instance.TweenWindowChangeFadeWithDelegate(closeDel, 1f);
	}
	
	private void OnSummonButtonClicked()
	{
		TopPanel.bankBlocked = false;
		Common.VoidDelegate closeDel = delegate
		{
			WindowManager.HideWindow(NAME);		
			UserDataStorage.ResetAllMonstersLevelExp();
			
			FieldController.instance.deleteAllItemsOnLeave();
			popupsBlocked = true;
			GoToMap(NAME, false);
			ChangeWindowHandler.SwitchToWindow(ChangeWindowHandler.MoveToWindow.Summon);
		};
		WindowManager.instance.TweenWindowChangeFadeWithDelegate(closeDel, 1f);
	}

	private void onOkClicked()
	{
		TopPanel.bankBlocked = false;
		Common.VoidDelegate closeDel = delegate
		{
			WindowManager.HideWindow(NAME);
			UserDataStorage.ResetAllMonstersLevelExp();
			
			FieldController.instance.deleteAllItemsOnLeave();
			// Unlike the other handlers, OK leaves popupsBlocked untouched and checks for a
			// delayed commit after returning to the map.
			GoToMap(NAME, false);
		    UserDataStorage.CheckForDelayedCommit();
		};
		WindowManager.instance.TweenWindowChangeFadeWithDelegate(closeDel, 1f);
	}

	private void OnRatingButtonClicked()
	{
		RatingWindow.ShowRatingWindow(RatingType.PvP, RatingDurationType.Weekly);
	}
	
	private void TweenSpritesAndShow()
	{
		// isAboutToShow stays true until Show runs, and bankBlocked stays true until a button
		// handler clears it.
		isAboutToShow = true;
		TopPanel.bankBlocked = true;
		
		Common.VoidDelegate fadeDelegate = delegate
		{
			WindowManager.SetBackFadeTweenEnabled(true, HEADER_TWEEN_TIME, 0.9f);
		};
		
		// The rating text is prepared before the two-second wait, so it is in place when the
		// window appears.
		InitRatingText();
		Common.VoidDelegate showWindowDelegate = delegate
		{
			// OK is hidden first and re-enabled at 1.875 s, after the parts have settled, so the
			// player cannot close the window through OK while they are still moving.
			okButton.SetActive(false);
			WindowManager.ShowWindow(NAME);
			
			Common.VoidDelegate enableButtonDelegate = delegate { okButton.SetActive(true); };
			
			// Each part is reset to its start state before tweening: transparent and either 1.5
			// times larger, half as wide or moved to its start position.
			Title_TF.alpha = 0;
			Title_TF.transform.localScale = titleNormalScale * HEADER_TWEEN_TIME;
			
			Title_BG.alpha = 0;
			Title_BG.color = Color.white;
			// The background starts at half width and stretches back to its recorded scale over
			// the first 0.375 s.
			Title_BG.transform.localScale = new Vector3(titleBGNormalScale.x / 2, titleBGNormalScale.y, titleBGNormalScale.z);
			
			Arrow_Left.transform.localPosition = START_LEFT_ARROW_POS;
			Arrow_Left.alpha = 0;
			
			Arrow_Right.transform.localPosition = START_RIGHT_ARROW_POS;
			Arrow_Right.alpha = 0;
			
			ShieldSprite.alpha = 0;
			Shield.localScale = ShieldNormalScale * HEADER_TWEEN_TIME;
			
			HintTitle_TF.alpha = 0;
			
			buttonPanel.alpha = 0;
            
			Defeat_Lenta.transform.localScale = Defeat_LentaScale * HEADER_TWEEN_TIME;
			Defeat_Lenta.alpha = 0;
			
			HOTween.To(Title_BG.transform,
				0.375f,
				new TweenParms().Prop("localScale", titleBGNormalScale)
				.Ease(EaseType.EaseInCubic));
			HOTween.To(Title_BG,
				0.375f,
				new TweenParms().Prop("alpha", 1f)
				.Ease(EaseType.EaseInCubic));
			
			// The shield shrinks from 1.5x to 0.5x between 0.375 and 0.65625 s, then grows back to
			// normal between 0.66625 and 0.76 s, in time with the stun sound at 0.66625 s. Both
			// tweens target localScale, so their delays keep them from overlapping.
			HOTween.To(Shield,
				0.28125f,
				new TweenParms().Prop("localScale", ShieldNormalScale * 0.5f)
				.Ease(EaseType.EaseInCubic)
				.Delay(0.375f));
			
			HOTween.To(Shield,
				0.09375f,
				new TweenParms().Prop("localScale", ShieldNormalScale)
				.Ease(EaseType.EaseOutCubic)
				.Delay(0.66625f));
			
			HOTween.To(ShieldSprite,
				0.375f,
				new TweenParms().Prop("alpha", 1)
				.Ease(EaseType.EaseInCubic)
				.Delay(0.375f));
			
            // The title text and ribbon run from 0.75 to 1.125 s, when the left arrow, hint and
            // buttons begin.
            HOTween.To(Title_TF.transform,
				0.375f,
				new TweenParms().Prop("localScale", titleNormalScale)
				.Ease(EaseType.EaseInCubic)
				.Delay(0.75f));
			
            HOTween.To(Title_TF,
				0.375f,
				new TweenParms().Prop("alpha", 1f)
				.Ease(EaseType.EaseInCubic)
				.Delay(0.75f));

			HOTween.To(Defeat_Lenta.transform,
				0.375f,
				new TweenParms().Prop("localScale", Defeat_LentaScale)
				.Ease(EaseType.EaseInCubic)
				.Delay(0.75f));
			
			HOTween.To(Defeat_Lenta,
				0.375f,
				new TweenParms().Prop("alpha", 1f)
				.Ease(EaseType.EaseInCubic)
				.Delay(0.75f));
			
			// The left arrow moves from 1.125 to 1.5 s and the right one from 1.3125 to 1.6875 s;
			// each arrow sound plays as its arrow starts.
			HOTween.To(Arrow_Left.transform,
				0.375f,
				new TweenParms().Prop("localPosition", ArrowLeftPos)
				.Ease(EaseType.EaseInCubic)
				.Delay(1.125f));
			
			HOTween.To(Arrow_Left,
				0.1875f,
				new TweenParms().Prop("alpha", 1)
				.Ease(EaseType.EaseInCubic)
				.Delay(1.125f));
			
			HOTween.To(Arrow_Right.transform,
				0.375f,
				new TweenParms().Prop("localPosition", ArrowRightPos)
				.Ease(EaseType.EaseInCubic)
				.Delay(1.3125f));
			
			HOTween.To(Arrow_Right,
				0.1875f,
				new TweenParms().Prop("alpha", 1)
				.Ease(EaseType.EaseInCubic)
				.Delay(1.3125f));
			
			HOTween.To(HintTitle_TF,
				0.375f,
				new TweenParms().Prop("alpha", 1)
				.Ease(EaseType.EaseInCubic)
				.Delay(1.125f));
			
			HOTween.To(buttonPanel,
				0.375f,
				new TweenParms().Prop("alpha", 1)
				.Ease(EaseType.EaseInCubic)
				.Delay(1.125f));
			
			/// ЗВУК 
			Common.VoidDelegate playSound1Delegate = delegate
			{
				SoundManager.Play("atk_arrow_3_hit");
			};
			
			// Each hit sound plays as an arrow lands: 1.125 + 0.375 = 1.5 s for the left one and
			// 1.3125 + 0.375 = 1.6875 s for the right.
			Initializer.WaitForProcedure(HEADER_TWEEN_TIME, playSound1Delegate);
			
			Common.VoidDelegate playSound2Delegate = delegate
			{
				SoundManager.Play("atk_arrow_3_hit");
			};
			
			Initializer.WaitForProcedure(1.6875f, playSound2Delegate);
			
			Common.VoidDelegate playSoundArrow1Delegate = delegate
			{
				SoundManager.Play("atk_arrow2");
			};
			
			Initializer.WaitForProcedure(1.125f, playSoundArrow1Delegate);
			
			Common.VoidDelegate playSoundArrow2Delegate = delegate
			{
				SoundManager.Play("atk_arrow2");
			};
			
			Initializer.WaitForProcedure(1.3125f, playSoundArrow2Delegate);
			
			Common.VoidDelegate playSoundStunDelegate = delegate
			{
				SoundManager.Play("skl_stun");
			};
			
			Initializer.WaitForProcedure(0.66625f, playSoundStunDelegate);
			
			// Runs at 1.575 s, before the right arrow's tween would end at 1.6875 s, then
			// completes the listed tweens and writes the final values directly; the ribbon is not
			// in the list and finishes through its own tween.
			Common.VoidDelegate allDoneDelegate = delegate
			{
				HOTween.Complete(Title_BG.transform);
				HOTween.Complete(Title_BG);

				HOTween.Complete(Shield);
				HOTween.Complete(ShieldSprite);
				
				HOTween.Complete(Title_TF.transform);
				HOTween.Complete(Title_TF);
				
				HOTween.Complete(Arrow_Left.transform);
				HOTween.Complete(Arrow_Left);
				
				HOTween.Complete(Arrow_Right.transform);
				HOTween.Complete(Arrow_Right);
				
				HOTween.Complete(HintTitle_TF);
				
				HOTween.Complete(buttonPanel);
				
				Title_BG.transform.localScale = titleBGNormalScale;
				Title_BG.alpha = 1;
				
				Shield.localScale = ShieldNormalScale;
				ShieldSprite.alpha = 1;
				
				Title_TF.transform.localScale = titleNormalScale;
				Title_TF.alpha = 1;
				
				Arrow_Left.transform.localPosition = ArrowLeftPos;
				Arrow_Left.alpha = 1;
				
				Arrow_Right.transform.localPosition = ArrowRightPos;
				Arrow_Right.alpha = 1;

				HintTitle_TF.alpha = 1;
				
				buttonPanel.alpha = 1;

				// Called only after every listed part has reached its final state.
				TryFriendPvP_Opponent();
			};
			
			// Both waits count from showWindowDelegate, which itself runs 2 s after
			// TweenSpritesAndShow, so OK appears about 3.875 s after ShowPvPDefeat.
			Initializer.WaitForProcedure(1.875f, enableButtonDelegate);
			Initializer.WaitForProcedure(1.5749999f, allDoneDelegate);
		};
		
		// The window is scheduled first but opens at 2 s, one second after the background fade
		// starts.
		Initializer.WaitForProcedure(2f, showWindowDelegate);
		Initializer.WaitForProcedure(1f, fadeDelegate);
	}
}
