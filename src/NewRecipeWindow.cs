/*
 * Shows the evolve recipe of one monster. ShowRecipe stores the fade flag and the callback and
 * opens the window through WindowManager. When the window opens, ShowEvolveRecipe fills in the
 * name, the result picture and one picture per ingredient slot. While the window is shown, the
 * info, move and dialog monster actions are blocked and the collect-info slider is disabled. Hide
 * calls LoadActionAllowing on those actions and enables the slider again. OK hides the window,
 * optionally after a fade, and runs the stored callback once.
 */
using UnityEngine;
using System.Collections.Generic;

public class NewRecipeWindow : WindowScriptCore<NewRecipeWindow>
{
	#region UI
	private GameObject _okButton;
	private GameObject okButton
	{
		get
		{
			if (_okButton == null)
			{
				_okButton = transform.Find("OkButton").gameObject;
			}
			return _okButton;
		}
	}
	private UILabel _descr_TF;
	private UILabel descr_TF
	{
		get
		{
			if (_descr_TF == null)
			{
				_descr_TF = transform.Find("RecipeDescr_TF").GetComponent<UILabel>();
			}
			return _descr_TF;
		}
	}
	private UILabel _FirstKilled_TF;
	private UILabel FirstKilled_TF
	{
		get
		{
			if (_FirstKilled_TF == null)
			{
				_FirstKilled_TF = transform.Find("RecipeInfo2Label").GetComponent<UILabel>();
			}
			return _FirstKilled_TF;
		}
	}
	private RecipeEvolvePlace _EvolveResultPlace;
	private RecipeEvolvePlace EvolveResultPlace
	{
		get
		{
			if (_EvolveResultPlace == null)
			{
				_EvolveResultPlace = transform.Find("EvolveMonster").GetComponent<RecipeEvolvePlace>();
			}
			return _EvolveResultPlace;
		}
	}
	/// <summary>
	/// Built from the children of EvolvePlaces, which must be named EvolvePlace_1 up to the child
	/// count. An empty list is rebuilt on the next access.
	/// </summary>
	private List<RecipeEvolvePlace> _RecipeEvolvePlaces;
	private List<RecipeEvolvePlace> RecipeEvolvePlaces
	{
		get
		{
			if (_RecipeEvolvePlaces == null || _RecipeEvolvePlaces.Count == 0)
			{
				_RecipeEvolvePlaces = new List<RecipeEvolvePlace>();
				Transform placesParent = transform.Find("EvolvePlaces");
				for (int i = 0; i < placesParent.childCount; i++)
				{
					RecipeEvolvePlace ep = placesParent.Find("EvolvePlace_" + (i + 1).ToString()).GetComponent<RecipeEvolvePlace>();
					_RecipeEvolvePlaces.Add(ep);
				}
			}
			return _RecipeEvolvePlaces;
		}
	}
	#endregion
	
	private void Start()
	{
		ButtonEventListener.AddFunctionToButton(okButton, OnOkClicked);
	}

    /// <summary>
    /// Static and set by each ShowRecipe call. It is reset after every OK, so the fade applies only
    /// to the recipe it was requested with.
    /// </summary>
    private static bool TweenFadeAfterHide = false;

    public static void ShowRecipe(int mon_id, Common.VoidDelegate onComplete = null, bool saveRecipe = true, bool showFirstKilled = true, bool tween_fade_after_hide = false)
    {
        TweenFadeAfterHide = tween_fade_after_hide;
        // The callback is stored before the window opens; a second ShowRecipe before OK replaces
        // it.
        instance.OnRecipeShown = onComplete;
        WindowManager.ShowWindow(WindowScriptCore<NewRecipeWindow>.NAME, delegate
         {
			NewRecipeWindow.instance.ShowEvolveRecipe(mon_id, saveRecipe, showFirstKilled);
		 });
	}
	
	private void ShowEvolveRecipe(int new_monster_id, bool saveRecipe = true, bool showFirstKilled = true)
	{
		FirstKilled_TF.enabled = true;
		MonsterData monsterData = MonsterDataHelper.GetMonsterDataById(new_monster_id, true);
		this.descr_TF.text = monsterData.GetName();
		this.descr_TF.color = monsterData.GetTextColorByRarity();

        // Picks the recipe variant from the number of known recipes, capped at the last variant.
        // With 3 variants, 1 known gives k = 1 and 5 known gives k = 2. The other four evolve_id
        // arrays are indexed with the same k.
        int k = Mathf.Min(monsterData.KnownRecipes(), monsterData.evolve_id_1.Length - 1) ;
        EvolveResultPlace.SetPicture(monsterData, EvolvePlace.MonsterState.CAN_EVOLVE);
        int index1 = monsterData.evolve_id_1[k];
        int index2 = monsterData.evolve_id_2[k];
        int index3 = monsterData.evolve_id_3[k];
		int index4 = monsterData.evolve_id_4[k];
		int index5 = monsterData.evolve_id_5[k];
		int[] indexes = new int[] {index1, index2, index3, index4, index5};
		// Slot i takes ingredient id i of the variant, so EvolvePlaces may have at most five
		// children.
		for (int i = 0; i < RecipeEvolvePlaces.Count; i++)
		{
			EvolvePlace.MonsterState recipeState = EvolvePlace.MonsterState.NO;
			MonsterData monData = MonsterDataHelper.GetMonsterDataById(indexes[i], true);
			// Id 0 marks an empty slot. Any other id shows as known or unknown, depending on
			// KnownForRecipeMonster.
			if (indexes[i] != 0)
			{
				if(monData.KnownForRecipeMonster())
				{
						recipeState = EvolvePlace.MonsterState.KNOWN;
				}
				else
					recipeState = EvolvePlace.MonsterState.UNKNOWN;
			}
			else recipeState=EvolvePlace.MonsterState.NO_MONSTER;

			RecipeEvolvePlaces[i].SetPicture(monData, recipeState);
		}
		// Only when saveRecipe is set: the RecipeFound quest signal is raised and the recipe is
		// stored.
		if (saveRecipe)
		{
			//fire recipefound quest signal
			QuestHandler.GetSignal(QuestHandler.QuestSignal.RecipeFound, monsterData);
			UserDataStorage.AddMonsterRecipe(new_monster_id);  
		}
	}

   #region ONCLICKS

    /// <summary>
    /// With the fade flag set, the hide and the callback wait until the window-change fade
    /// finishes; otherwise both happen at once. Either way the callback is cleared after it runs,
    /// so it fires only once.
    /// </summary>
    public void OnOkClicked()
    {
        if (TweenFadeAfterHide)
        {
            Common.VoidDelegate onComplete = delegate
            {
                WindowManager.HideWindow(NAME, true);
                if (OnRecipeShown != null)
                {
                    OnRecipeShown();
                    OnRecipeShown = null;
                }
            };
            WindowManager.instance.TweenWindowChangeFadeWithDelegate(onComplete);
        }
        else
        {
            WindowManager.HideWindow(NAME, true);
            if (OnRecipeShown != null)
            {
                OnRecipeShown();
                OnRecipeShown = null;
            }
        }

        TweenFadeAfterHide = false;
    }

   #endregion

    private Common.VoidDelegate OnRecipeShown;
	
	/// <summary>
	/// Action permissions are reloaded before the base hide. The slider is enabled again only if
	/// the collect-info window is still shown.
	/// </summary>
	public override void Hide()
	{
		MonsterActionBehaviour<InfoBehaviour>.instance.LoadActionAllowing();
		MonsterActionBehaviour<MoveBehaviour>.instance.LoadActionAllowing();
		MonsterActionBehaviour<DialogBehaviour>.instance.LoadActionAllowing();
		base.Hide ();
		if (CollectInfoWindow.IsInstantiatedAndShown()) CollectInfoWindow.instance.controller.Slider.enabled = true;
	}
	
	/// <summary>
	/// Actions are blocked and the slider disabled before the base show; the show tween plays after
	/// it.
	/// </summary>
	public override void Show()
	{
		MonsterActionBehaviour<InfoBehaviour>.instance.SetActionAllowed(false);
		MonsterActionBehaviour<MoveBehaviour>.instance.SetActionAllowed(false);
		MonsterActionBehaviour<DialogBehaviour>.instance.SetActionAllowed(false);
		if (CollectInfoWindow.IsInstantiatedAndShown()) CollectInfoWindow.instance.controller.Slider.enabled = false;
        base.Show();
		tweenShow();
	}
}
