/*
 * Shows a prompt about a resource the player holds, in one of two layouts: an after-level reminder
 * about essence with a single summon button, or a backpack view for any resource with a
 * summon-or-bank button and a destroy button. The static entry points store the chosen resource
 * (and, for the backpack case, a count) in instance fields, then call SetLayout, which reads them
 * to fill labels and sprites. The click handlers read the same fields to send a statistics event
 * and then either open the shop or spend the resource. Child objects are looked up lazily by
 * hierarchy path and cached.
 */
using UnityEngine;
using System.Collections.Generic;

public class HasEssenceWindow : WindowScriptCore<HasEssenceWindow>
{

	/// <summary>
	/// Read and cleared by TryShowHasEssenceWindow; while the level choose window is shown it is
	/// left set, so a later call can still show the prompt.
	/// </summary>
	public static bool HasEssenceMessageNeeded = false;

	private UILabel _Essence_Count;
	/// <summary>
	/// Each accessor below finds its child by path on first use and caches it; if the path does not
	/// exist, the first access throws a NullReferenceException.
	/// </summary>
	private UILabel Essence_Count
	{
		get
		{
			if (_Essence_Count == null) { _Essence_Count = transform.Find("Essence/Essence_Count").GetComponent<UILabel>(); }
			return _Essence_Count;
		}
	}

	private UILabel _RewardDescr_TF;
	private UILabel RewardDescr_TF
	{
		get
		{
			if (_RewardDescr_TF == null) { _RewardDescr_TF = transform.Find("Bottom/RewardDescr_TF").GetComponent<UILabel>(); }
			return _RewardDescr_TF;
		}
	}

	private UILabel _title;
	private UILabel title
	{
		get
		{
			if (_title == null) { _title = transform.Find("Top/RewardTitle_TF").GetComponent<UILabel>(); }
			return _title;
		}
	}

	private GameObject _CloseButon;
	private GameObject CloseButon
	{
		get
		{
			if (_CloseButon == null) { _CloseButon = transform.Find("CloseButton").gameObject; }
			return _CloseButon;
		}
	}
	private GameObject _SummonButon;
	private GameObject SummonButon
	{
		get
		{
			if (_SummonButon == null) { _SummonButon = transform.Find("Bottom/GoToSummonButton").gameObject; }
			return _SummonButon;
		}
	}
	private GameObject _DestroyButon;
	private GameObject DestroyButon
	{
		get
		{
			if (_DestroyButon == null) { _DestroyButon = transform.Find("Bottom/DestroyButton").gameObject; }
			return _DestroyButon;
		}
	}
	private GameObject _ChoiceSummonButon;
	private GameObject ChoiceSummonButon
	{
		get
		{
			if (_ChoiceSummonButon == null) { _ChoiceSummonButon = transform.Find("Bottom/SmallSummonButton").gameObject; }
			return _ChoiceSummonButon;
		}
	}
	private UILabel _ChoiceSummonButonLabel;
	private UILabel ChoiceSummonButonLabel
	{
		get
		{
			if (_ChoiceSummonButonLabel == null) { _ChoiceSummonButonLabel = transform.Find("Bottom/SmallSummonButton/GetIt_TF").GetComponent<UILabel>(); }
			return _ChoiceSummonButonLabel;
		}
	}
	private UISprite _EssenceSprite;
	private UISprite EssenceSprite
	{
		get
		{
			if (_EssenceSprite == null) { _EssenceSprite = transform.Find("Essence/EssenceSprite").GetComponent<UISprite>(); }
			return _EssenceSprite;
		}
	}

	private GameObject _SummonLot;
	private GameObject SummonLot
	{
		get
		{
			if (_SummonLot == null) { _SummonLot = transform.Find("Essence/Essence_Img").gameObject; }
			return _SummonLot;
		}
	}

	void Start()
	{
		ButtonEventListener.AddFunctionToButton(CloseButon, onCloseButtonClick);
		ButtonEventListener.AddFunctionToButton(SummonButon, onSummonButtonClick);
		// The large and the small summon button share one handler; SetLayout keeps only one of
		// them active.
		ButtonEventListener.AddFunctionToButton(ChoiceSummonButon, onSummonButtonClick);
		ButtonEventListener.AddFunctionToButton(DestroyButon, onDestroyClick);
	}

	public static void TryShowHasEssenceWindow()
	{
		if(HasEssenceMessageNeeded)
		{
			if(WindowScriptCore<ChooseLevelWindow>.IsInstantiatedAndShown()) return; //kostyl'; we don't want to show it in level choose window
			
			// Cleared before the remaining checks, so a request that fails them is dropped, not
			// retried.
			HasEssenceMessageNeeded = false;

			// Needs essence, an available summon, no visible tutorial, the configured level
			// completed, no trials window, and a loaded map that is not in the castle sector.
			if(UserDataStorage.Essence > 0 && UserDataStorage.SummonAvailable() && !TutorialListener.HasVisibleTutorials
				&& UserDataStorage.LevelCompleted(MapLevelDataObscured.show_essence_window_level)
				&& !WindowScriptCore<TrialsWindow>.IsInstantiatedAndShown() && MapManager.instance != null
				&& MapManager.instance.MapNowAtSectorType != SectorTypeEnum.CastleSector)
			{
				// curNumber is not set here, so it keeps whatever value an earlier backpack call
				// left.
				instance.curResource = ResourceType.ESSENCE;
				instance.title.text = Localization.instance.Get("#has_essence_window_title");
				instance.SetLayout(Layout.LEVEL_ENDED);
				WindowManager.ShowWindow(WindowScriptCore<HasEssenceWindow>.NAME);
			}
		}
	}

	/// <summary>
	/// Shared state that SetLayout and the click handlers read; the show methods must set it before
	/// calling SetLayout.
	/// </summary>
	private ResourceType curResource = ResourceType.UNDEFINED;
	private int curNumber = 0;
	public static void TryShowEssenceUsing(ResourceType resource, int clickNumber)
	{
		if(UserDataStorage.GetResourceCount(resource) > 0 && UserDataStorage.SummonAvailable())
		{
			instance.curResource = resource;
			instance.curNumber = clickNumber;
			instance.SetLayout(Layout.BACKPACK_ESSENCE);

			SummonData summonData = SummonDataHelper.GetSummonDataByID(SummonDataHelper.GetFirstLotIdByResourceType(resource));
			// && binds tighter than ||, so essence and lucky gems are always active and other
			// resources need a lot that IsActual reports as current.
			bool isActive = (summonData != null && summonData.IsActual() || resource == ResourceType.ESSENCE || resource == ResourceType.LUCKY_GEMS);
			instance.ChoiceSummonButon.GetComponent<UIImageButton>().isEnabled = isActive;
			instance.ChoiceSummonButonLabel.color = isActive ? MyUtil.BUTTON_LABEL_GREEN_COLOR : MyUtil.BUTTON_LABEL_DISABLED;
			instance.ChoiceSummonButonLabel.text = resource == ResourceType.LUCKY_GEMS ? 
				Localization.instance.Get("#has_essence_window_button_bank") : 
				Localization.instance.Get("#has_essence_window_button_summon");
			instance.title.text = resource == ResourceType.LUCKY_GEMS ? 
				Localization.instance.Get("#has_essence_window_title_lucky_gems"):
				Localization.instance.Get("#has_essence_window_title");

			// Overwrites the description SetLayout just wrote; the %val% placeholder is filled
			// with the essence count, whatever the resource.
			if (!isActive)
			{
				instance.RewardDescr_TF.text = Localization.instance.Get("#has_essence_window_descr_" +
				                                                         instance.curResource + "_disabled").Replace("%val%", UserDataStorage.Essence + string.Empty);
			}

			WindowManager.ShowWindow(WindowScriptCore<HasEssenceWindow>.NAME);
		}
	}

	private enum Layout
	{
		LEVEL_ENDED,
		BACKPACK_ESSENCE
	}
	/// <summary>
	/// Switches which buttons and images are visible and fills the texts from localization keys
	/// built by appending the resource enum name, for example "#has_essence_window_descr_" +
	/// ESSENCE.
	/// </summary>
	private void SetLayout(Layout layout)
	{
		// The close button appears only once tutorial 6 is in the finished list.
		CloseButon.SetActive(UserDataStorage.FinishedTutorialsContains(6));

		if(layout == Layout.BACKPACK_ESSENCE){
			SummonButon.SetActive(false);
			ChoiceSummonButon.SetActive(true);
			DestroyButon.SetActive(true);

			string percent = string.Empty;
			SummonData summonData = SummonDataHelper.GetSummonDataByID(SummonDataHelper.GetFirstLotIdByResourceType(curResource));
			// With no lot the percent stays empty, so %val% is replaced by nothing.
			if(summonData != null)
			{
				// The multiplier is scaled and truncated: 0.25 gives "25", 0.333 gives "33".
				percent = (int) (summonData.essencePriceMultipl*100) + string.Empty;
			}
			RewardDescr_TF.text = Localization.instance.Get("#has_essence_window_descr_" + curResource).Replace("%val%", percent);

			Essence_Count.text = Localization.instance.Get("#has_essence_window_count_" + curResource).Replace("%val%", UserDataStorage.GetResourceCount(curResource) + string.Empty);

			SummonLot.SetActive(false);

			EssenceSprite.gameObject.SetActive(true);
			EssenceSprite.spriteName = UserDataStorage.GetSpriteByResourceType(curResource);
		}else if(layout == Layout.LEVEL_ENDED){
			SummonButon.SetActive(true);
			ChoiceSummonButon.SetActive(false);
			DestroyButon.SetActive(false);

			// Essence layout reads the essence count directly, not curResource.
			RewardDescr_TF.text = Localization.instance.Get("#has_essence_window_descr").Replace("%val%", UserDataStorage.Essence + string.Empty);

			Essence_Count.text = Localization.instance.Get("#has_essence_window_count").Replace("%val%", UserDataStorage.Essence + string.Empty);
						
			SummonLot.SetActive(true);

			EssenceSprite.gameObject.SetActive(false);
		}
	}

	public override void Show()
	{ 
		// The backpack slider stays disabled while this window is open; the close and destroy
		// handlers enable it again.
		BackpackUnitsController.EnbleSlider(false);
		base.Show();
	}
	public override void Hide()
	{ 
		base.Hide();
	}

	private void onCloseButtonClick()
	{
		// Every handler sends the same event name with the action and the current resource as
		// options.
		Dictionary<string, string> options = new Dictionary<string, string>();
		options.Add("Action", "Close");
		options.Add("Essence", curResource + string.Empty); 
		StatisticsHelper.SendFlury("Window_opened:" + transform.name, options);

		WindowManager.HideWindow(WindowScriptCore<HasEssenceWindow>.NAME);
		BackpackUnitsController.EnbleSlider(true);
	}

	private void onSummonButtonClick()
	{
		Dictionary<string, string> options = new Dictionary<string, string>();
		options.Add("Action", "Summon");
		options.Add("Essence", curResource + string.Empty); 
		StatisticsHelper.SendFlury("Window_opened:" + transform.name, options);

		// Runs only after the fade transition, so the window is hidden and the shop opened behind
		// the fade.
		Common.VoidDelegate onHideAction = new Common.VoidDelegate(()=>{
			WindowManager.HideWindow(WindowScriptCore<HasEssenceWindow>.NAME);

			// move to ~~Shard~~ Lot
			if (curResource == ResourceType.LUCKY_GEMS)
			{
				ShopWindow.ShowShop(ShopWindow.State.BANK);
			}
			else
			{
				int lotId = SummonDataHelper.GetFirstLotIdByResourceType(curResource);
				SummonData summonData = SummonDataHelper.GetSummonDataByID(lotId);
				// Without a lot the summon shop opens with its default window type.
				if (summonData != null)
				{
					ShopWindow.ShowShop(ShopWindow.State.SUMMON, null, summonData.summon_window_type);
				}
				else
				{
					ShopWindow.ShowShop(ShopWindow.State.SUMMON);
				}
				// -1 is treated as "no lot", and the summon list is not scrolled.
				if (lotId != -1)
				{
					ShopWindow.instance.summonWindow.ItemsController.MoveToSummonItem(lotId);
				}
			}
		});
		WindowManager.instance.TweenWindowChangeFadeWithDelegate(onHideAction);
	}

	private void onDestroyClick()
	{
		Dictionary<string, string> options = new Dictionary<string, string>();
		options.Add("Action", "Destroy");
		options.Add("Essence", curResource + string.Empty); 
		StatisticsHelper.SendFlury("Window_opened:" + transform.name, options);

		// Spends curNumber units of curResource, the value stored by TryShowEssenceUsing.
		UserDataStorage.SpendResource(curResource, curNumber);

		WindowManager.HideWindow(WindowScriptCore<HasEssenceWindow>.NAME);

		if(WindowScriptCore<BackPackWindow>.IsInstantiatedAndShown())
		{
			// When the backpack is open it is rebuilt with its current filters, and the move
			// counters are recomputed for both directions so the list reflects the spent resource.
			List<BackPackFilterController.FilterType> filters = BackpackUnitsController.instance.curFilters;
			WindowScriptCore<BackPackWindow>.instance.ShowByFilter(filters, null);
			BackpackUnitsController.instance.RecountMove(true);
			BackpackUnitsController.instance.RecountMove(false);
		}

		BackpackUnitsController.EnbleSlider(true);
	}
}
