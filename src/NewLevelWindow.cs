/*
 * Shows the rank-up window for every level reached since the last showing. PrepareNewLevelWindow
 * collects the range of new levels into NewLevelUnlockItems. ShowNewLevel reads that range: it
 * fires per-level tutorial triggers and statistics, applies the level rewards and item unlocks,
 * and refills energy and rage now or flags the refill for later. It then opens the window,
 * animates the title and fills the item carousel. The top panel is hidden while the window is open
 * and restored on Hide only if it was visible before. OK clears the pending list, hides the window
 * and runs the callback given to ShowNewLevel.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class NewLevelWindow : WindowScriptCore<NewLevelWindow>
{
	public override void Show()
	{
		base.Show();
		// Records whether the top panel was already hidden before this window hid it, so Hide
		// brings it back only when it was visible beforehand.
		wasHidden = TopPanel.instance.isHided;;
		TopPanel.instance.hide(0);
		EnergyRefill_TF.text = Localization.instance.Get("#energy_rage_refilled");
	}
	
	/// <summary>
	/// Before the base hide, this restores the top panel, takes the quest window out of its depthed
	/// state and refreshes the map's button panel, each only where that window is currently shown.
	/// </summary>
	public override void Hide()
	{
		if (!wasHidden)
		{
			TopPanel.instance.show(0.0f);
			wasHidden = false;
		}
		if (QuestWindow.IsInstantiatedAndShown())
		{
			QuestWindow.instance.SetDepthed(false);
		}
		if (MapWindow.IsInstantiatedAndShown())
		{
			MapWindow.instance.updateButtonsPanel();
		}
		base.Hide();
	}
	
	private void Start()
	{
		// The title is filled once here; after that, only the slide methods update it.
		ButtonEventListener.AddFunctionToButton(OkButton, OnOkButtonClicked);
		CheckSlidersState();
	}

	private bool wasHidden;
	public int currentItem = 2;

	#region UI

    // titleNormalScale
    private Vector3 titleNormalScale;
	private UILabel _Title_TF;
	/// <summary>
	/// Each UI property in this region looks up its child by name on first access and caches it.
	/// </summary>
	private UILabel Title_TF
	{
		get
		{
			if (_Title_TF == null)
			{
				_Title_TF = transform.Find("Title_TF").GetComponent<UILabel>();
                // The scale is captured only on the first lookup, and the intro tween shrinks the
                // title back to it. The first access therefore has to happen while the title is at
                // its resting scale.
                titleNormalScale = _Title_TF.transform.localScale;
			}
			return _Title_TF;
		}
	}
	// bloodOrigScale
    private Vector3 bloodOrigScale;
    private UISprite _Blood;
    private UISprite Blood
    {
	    get
	    {
	        if (_Blood == null)
	        {
	            _Blood = transform.Find("blood_bg").GetComponent<UISprite>();
                // Like the title's scale, this is taken on first access and is the size the
                // background tween grows back to.
                bloodOrigScale = _Blood.transform.localScale;
	        }
	        return _Blood;
	    }
    }
	#region unusedUI
    private UILabel _ExtraString_TF;
    private UILabel ExtraString_TF
    {
	    get
	    {
		    if (_ExtraString_TF == null)
		    {
			    _ExtraString_TF = transform.Find("ExtraString_TF").GetComponent<UILabel>();
		    }
		    return _ExtraString_TF;
	    }
    }
    #endregion
    
    private GameObject _OkButton;
    private GameObject OkButton
    {
	    get
	    {
		    if (_OkButton == null)
		    {
			    _OkButton = transform.Find("OkButton").gameObject;
		    }
		    return _OkButton;
	    }
    }
	private UILabel _EnergyRefill_TF;
	private UILabel EnergyRefill_TF
	{
		get
		{
			if (_EnergyRefill_TF == null)
			{
				_EnergyRefill_TF = transform.Find("EnergyRefill_TF").GetComponent<UILabel>();
			}
			return _EnergyRefill_TF;
		}
	}
	private UILabel _EvolveUnlock_TF;
	private UILabel EvolveUnlock_TF
	{
		get
		{
			if (_EvolveUnlock_TF == null)
			{
				_EvolveUnlock_TF = transform.Find("EvolveUnlock_TF").GetComponent<UILabel>();
			}
			return _EvolveUnlock_TF;
		}
	}
	private NewLevelItemsController _itemsController;
	public NewLevelItemsController itemsController
	{
		get
		{
			if (_itemsController == null)
			{
				_itemsController = transform.Find ("ItemContainer").GetComponent<NewLevelItemsController>();
			}
			return _itemsController;
		}
	}
	private Slider _slider;
	private Slider slider
	{
		get
		{
			if (_slider == null)
			{
				_slider = transform.Find ("Fade").GetComponent<Slider>();
			}
			return _slider;
		}
	}
	
	private GameObject _ArrowLeft;
	private GameObject ArrowLeft
	{
		get
		{
			if (_ArrowLeft == null)
			{
				_ArrowLeft = transform.Find("ArrowLeft").gameObject;
			}
			return _ArrowLeft;
		}
	}
	private GameObject _ArrowRight;
	private GameObject ArrowRight
	{
		get
		{
			if (_ArrowRight == null)
			{
				_ArrowRight = transform.Find("ArrowRight").gameObject;
			}
			return _ArrowRight;
		}
	}
	
	#endregion
	
    /// <summary>
    /// Copies the item controller's current title into the label; the slide methods call it after
    /// each move so the title follows the shown entry.
    /// </summary>
    private void CheckSlidersState()
    {
        Title_TF.text = itemsController.GetTitleText();
    }
	
	#region Tweeners
	
	/// <summary>
	/// Base duration in seconds of the intro. The background takes half of it (0.35 s). The title
	/// starts after that half and runs 9/32 of it (0.7 × 9 / 32 ≈ 0.197 s).
	/// </summary>
	private static readonly float TWEEN_TIME = 0.7f;

    /// <summary>
    /// Moves the carousel only while the right arrow's button is enabled; otherwise the call does
    /// nothing.
    /// </summary>
    private void TweenSlideRight()
    {
        if (ArrowRight.GetComponent<UIImageButton>().isEnabled)
        {
            itemsController.SlideRight();
            CheckSlidersState();
        }
    }

	private void TweenSlideLeft()
    {
        if (ArrowLeft.GetComponent<UIImageButton>().isEnabled)
        {
            itemsController.SlideLeft();
            CheckSlidersState();
        }
	}
	
	#endregion

	#region Show
	
	private int cur_level;
	private int prev_level;
	private int new_level;
	
	public List<int> NewLevelUnlockItems;
	/// <summary>
	/// Set by ShowNewLevel and run when OK closes the window after all levels are shown.
	/// </summary>
	private Common.VoidDelegate OnAllLevelsShowed;

	/// <summary>
	/// Set by ShowNewLevel when a rank is gained during a field session; nothing in this class
	/// clears it.
	/// </summary>
	public static bool refillEnergyAndRageOnGoToMap;

	/// <summary> A new rank's refill: energy raised to at least the maximum (energy above the cap is kept), rage to its start. </summary>
	public static void RefillEnergyAndRage()
	{
		UserDataStorage.Energy = Mathf.Max(UserDataStorage.MaxEnergy, UserDataStorage.Energy);
		UserDataStorage.Rage = Constants.START_RAGE;
	}
	
	/// <summary>
	/// This can be called several times before ShowNewLevel. The first call after a showing creates
	/// a new list and fixes prev_level; later calls only replace new_level and add levels not
	/// already listed. Example: (2, 3) and then (3, 5) leaves prev_level 2, new_level 5 and the
	/// list [3, 4, 5].
	/// </summary>
	public void PrepareNewLevelWindow(int _prev_level, int _new_level)
	{
		if (!hasNewLevelToShow)
		{
			NewLevelUnlockItems = new List<int>();
			prev_level = _prev_level;
		}
		new_level = _new_level;
		hasNewLevelToShow = true;
		for (int i = prev_level + 1; i <= new_level; i++)
			if (!NewLevelUnlockItems.Contains(i))
				NewLevelUnlockItems.Add(i);
	}

	/// <summary>
	/// A list that was never created counts the same as an empty one: nothing to show.
	/// </summary>
	public static bool ShouldShow()
	{
		return instance.NewLevelUnlockItems != null && instance.NewLevelUnlockItems.Count > 0;
	}
	
	/// <summary>
	/// The tutorial and statistics loop runs even when nothing is pending. If nothing is pending,
	/// the callback runs at once and no window opens.
	/// </summary>
	public static void ShowNewLevel(Common.VoidDelegate on_all_levels_showed)
	{
		for (int level = instance.prev_level + 1; level <= instance.new_level; level++)
		{
			// A trigger named after the level is fired only where such a custom trigger exists.
			if (TutorialListener.HasCustomTrigger("NEW_LEVEL_EARNED_" + level)) TutorialListener.GetTrigger("NEW_LEVEL_EARNED_" + level);
			
			switch (level)
			{
				// Levels 3, 6 and 10 are reported as milestones to the statistics helpers.
				case 3:
				case 6:
				case 10:
				{
					StatisticsHelper.SendLevelToMAT(level);
					StatisticsHelper.TrySendEventToFacebook("level_reached_"+level);
				    StatisticsHelper.SendEventToAppsFlyer("level_reached"+level, string.Empty);
					break;
				}
			}
		}
		instance.allLevelsShown = false;
		// Clearing this makes the next PrepareNewLevelWindow call start a new list and a new
		// prev_level.
		instance.hasNewLevelToShow = false;
		
		if (ShouldShow())
		{
			instance.OnAllLevelsShowed = on_all_levels_showed;
			instance.Show();
			// Applies the reward of each pending level, then unlocks every item whose unlock level
			// lies in the prepared range.
			for (int i = 0; i < instance.NewLevelUnlockItems.Count; i++)
			{
				UserDataStorage.ApplyUnlockItem(UnlockItemsHelper.GetUnlockItemForLevel(instance.NewLevelUnlockItems[i], true));
			}
			List<ItemData> all_unlocks = new List<ItemData>();
			for (int level = instance.prev_level + 1; level <= instance.new_level; level++)
			{
				all_unlocks.AddRange(ItemsDataHelper.GetUnlockItemInLevel(level));
			}
			for (int i = 0; i < all_unlocks.Count; i++)
			{
				UserDataStorage.ItemUnlock(all_unlocks[i]);
			}
			
			if (!FieldController.inField)
			{
				RefillEnergyAndRage();
			}
			else
			{
				// During a field session the refill is deferred to the return to the map
				// (WindowScript.GoToMap).
				refillEnergyAndRageOnGoToMap = true;
			}
			// The animation and the carousel start from the first newly reached level.
			instance.InitShowNewLevel(instance.prev_level + 1);
			// The map is re-enabled only when a MapManager exists.
			if (MapManager.instance != null)
				MapManager.SetMapEnabled(true);
		}
		else
		{
			on_all_levels_showed();
		}
	}
	
	/// <summary>
	/// Stretches the fade to the full screen width and keeps each arrow 50 units inside its screen
	/// edge.
	/// </summary>
	public override void Resize ()
	{
		base.Resize ();

		fade.localScale = new Vector3(Initializer.instance.ScreenSize().x, fade.localScale.y, fade.localScale.z);
		
		ArrowLeft.transform.position = new Vector3(Initializer.instance.LeftScreenPos() + 50, ArrowLeft.transform.position.y, ArrowLeft.transform.position.z); 
		ArrowRight.transform.position = new Vector3(Initializer.instance.RightScreenPos() - 50, ArrowRight.transform.position.y, ArrowRight.transform.position.z); 
	}

	private bool hasNewLevelToShow;
	private bool allLevelsShown;
	
	public Transform fade;
	
    /// <summary>
    /// Plays the rank sound and hides the energy and evolve labels until the title animation ends.
    /// When it ends, the OK button and the energy label appear. The evolve label appears only if
    /// some available monster unlocks evolution at this level.
    /// </summary>
    private void InitShowNewLevel(int level)
	{
		// Sound.
		SoundManager.Play("int_newrank");
        
        EnergyRefill_TF.gameObject.SetActive(false);
        EvolveUnlock_TF.gameObject.SetActive(false);
		Common.VoidDelegate s = delegate 
		{
			OkButton.SetActive(true);
			EnergyRefill_TF.gameObject.SetActive(true);

			// Counts available monsters whose evolve_unlock_level array contains this level. With
			// 2 such monsters, %count% becomes 2 and the label shows; with 0, the text is still
			// set but the label stays hidden.
			int evolveUnlockCount = (MonsterDataHelper.All_Available_Monsters.FindAll(delegate(MonsterData x) { return new List<int>(x.evolve_unlock_level).Contains(level); } )).Count;
			EvolveUnlock_TF.text = Localization.instance.Get("#new_level_evolve_unlock").Replace("%count%", "" + evolveUnlockCount);
			if (evolveUnlockCount > 0) EvolveUnlock_TF.gameObject.SetActive(true);
            allLevelsShown = true;
		};
		cur_level = level;
		TweenShowLabel(s);
		// new gameplay objects.
        itemsController.Init(NewLevelUnlockItems);

		allLevelsShown = true;
	}
	
	#region ok_button
	
	/// <summary>
	/// Runs the OK handler without a click, applying the same allLevelsShown check.
	/// </summary>
	public void FakeOk()
	{
		OnOkButtonClicked();
	}
	
	/// <summary>
	/// Emptying the list makes ShouldShow false until the next PrepareNewLevelWindow call. If not
	/// every level is shown yet, OK instead replays the intro for the next level.
	/// </summary>
	private void OnOkButtonClicked()
	{
		if (allLevelsShown)
		{
			NewLevelUnlockItems.Clear();
			WindowManager.HideWindow(WindowScriptCore<NewLevelWindow>.NAME, true);
			if (OnAllLevelsShowed != null) OnAllLevelsShowed();
		}
		else
		{
			InitShowNewLevel(cur_level + 1);
		}
	}
	#endregion
	
	private void SetSlidersEnabled(bool enabled)
	{
	}
	
	/// <summary>
	/// Starts the title at 1.5 times its normal scale and the background at half width, both
	/// transparent. The background grows and fades in over TWEEN_TIME/2. The title waits that same
	/// half, then shrinks and fades in. onComplete, which may be null, runs when the title fade
	/// ends, about 0.55 s after the call.
	/// </summary>
	private void TweenShowLabel(Common.VoidDelegate onComplete)
	{
		// levelnumber
		Title_TF.transform.localScale = titleNormalScale * 1.5f;
		Title_TF.alpha = 0;
		// bg
		Blood.alpha = 0;
		Blood.transform.localScale = new Vector3(bloodOrigScale.x / 2, bloodOrigScale.y, bloodOrigScale.z);
		
		// lvl number -- after delay
		Common.VoidDelegate tmp = delegate
		{
			HOTween.To(
				Title_TF.transform,
				TWEEN_TIME * 9/32,
				new TweenParms()
					.Prop("localScale", titleNormalScale)
					.Ease(EaseType.EaseInCubic)
				);
			HOTween.To(
				Title_TF,
				TWEEN_TIME * 9/32,
				new TweenParms()
					.Prop("alpha", 1f)
					.Ease(EaseType.EaseInCubic)
					.OnComplete(delegate { if (onComplete != null) onComplete(); })
				);
		};
		
		Initializer.WaitForProcedure(TWEEN_TIME/2, tmp);

		// bg
		HOTween.To(
			Blood.transform,
			TWEEN_TIME/2,
			new TweenParms()
				.Prop("localScale", bloodOrigScale)
				.Ease(EaseType.EaseInCubic)
			);
		HOTween.To(
			Blood,
			TWEEN_TIME/2,
			new TweenParms()
				.Prop("alpha",1f)
				.Ease(EaseType.EaseInCubic)
			);
	}
	
	#endregion
}
