/*
 * Shows the chests, premium chests, recipes and sets a player has gathered, either to look at them
 * or to collect them one by one at level end. Static Add methods fill four shared lists that live
 * across window openings. The two static show methods pick a status, show the window and pass the
 * lists to the CollectedItemsController, which lays out and collects the items. As items are
 * collected, CollectNext or RecountButton compare the controller's first uncollected index with
 * the item count and swap in the continue button once everything is done. Closing after full
 * collection empties the lists; closing from observing keeps them.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using System;

public class CollectInfoWindow : WindowScriptCore<CollectInfoWindow> 
{
	/// <summary>
	/// Shared pending rewards, filled by the static Add methods and read by initItems. Only
	/// ClearLists empties them, which runs after full collection, so items persist across levels
	/// until then.
	/// </summary>
	public static List<ChestData> chests = new List<ChestData>();
	public static List<PremiumChestData> premiumChests = new List<PremiumChestData>();
	public static List<int> recipes = new List<int>();
	public static List<SetData> sets = new List<SetData>();


	/// <summary>
	/// Set to 1.
	/// </summary>
	public const int COLLECT_PER_ITERATION = 1;
	
	
	private static GameObject _ItemPref;
	private static GameObject ItemPref
	{
		get
		{
			if (_ItemPref == null)
			{
				_ItemPref = Resources.Load("Prefabs/CollectedItemPrefab") as GameObject;
			}
			return _ItemPref;
		}
	}
	
	
	/// <summary>
	/// NO before any showing, OBSERVING when opened just to view the lists, COLLECTING at level
	/// end; initItems sets the titles and buttons from it.
	/// </summary>
	public enum CollectItemsStatus
	{ 
		NO,
		OBSERVING,
		COLLECTING
	}

    private GameObject _Blod;
    private GameObject Blod
    {
        get
        {
            if (_Blod == null)
            {
                _Blod = transform.Find("Top/Blod").gameObject;
            }
            return _Blod;
        }
    }

    private GameObject _Title;
    private GameObject Title
    {
        get
        {
            if (_Title == null)
            {
                _Title = transform.Find("Top/Title_TF").gameObject;
            }
            return _Title;
        }
    }

    private GameObject _Title2;
    private GameObject Title2
    {
        get
        {
            if (_Title2 == null)
            {
                _Title2 = transform.Find("Top/Title2_TF").gameObject;
            }
            return _Title2;
        }
    }

    private GameObject _Bg_Container;
    private GameObject Bg_Container
    {
        get
        {
            if (_Bg_Container == null)
            {
                _Bg_Container = transform.Find("ContainerAnchor/ItemsContainer/Bg_Container").gameObject;
            }
            return _Bg_Container;
        }
    }

    

    private GameObject _Title3;
    private GameObject Title3
    {
        get
        {
            if (_Title3 == null)
            {
                _Title3 = transform.Find("Top/Title3_TF").gameObject;
            }
            return _Title3;
        }
    }
	private Transform _itemContainer;
	private Transform itemContainer
	{
		get {
			if(_itemContainer == null)
			{
				_itemContainer = transform.Find("ContainerAnchor/ItemsContainer");
			}
			return _itemContainer;
		}
	}

	private GameObject _ContinueButton;
	private GameObject ContinueButton
	{
		get {
			if(_ContinueButton == null)
			{
				_ContinueButton = transform.Find("ContinueButton").gameObject;
			}
			return _ContinueButton;
		}
	}

	private UILabel _ContinueButtonLabel;
	private UILabel ContinueButtonLabel
	{
		get {
			if(_ContinueButtonLabel == null)
			{
				_ContinueButtonLabel = transform.Find("ContinueButton/Label").GetComponent< UILabel >();
			}
			return _ContinueButtonLabel;
		}
	}

	private CollectedItemsController _controller;
	public CollectedItemsController controller
	{
		get {
			if(_controller== null)
			{
				_controller = transform.Find("ContainerAnchor/ItemsContainer").GetComponent< CollectedItemsController >();
			}
			return _controller;
		}
	}


    private Transform _hand = null;
    private Transform hand
    {
        get
        {
            // Caches on first access; if "Hand" is missing the null result is looked up again on
            // every call.
            return _hand ?? (_hand = transform.Find("Hand"));
        }
    }

    /// <summary>
    /// Index in the controller's item order of the item being collected; rewritten from the
    /// controller on each CollectNext.
    /// </summary>
    private int CurrentCollectedIndex;

	/// <summary>
	/// Cleared when the observe window opens and set only by CollectNext after the last item is
	/// collected, so outside code can tell collection has finished.
	/// </summary>
	public bool FalseReady = false;

    /// <summary>
    /// Callback run once when the window hides, stored by the show methods and cleared by Hide
    /// before it runs.
    /// </summary>
    private Common.VoidDelegate OnWindowHided;
    public CollectItemsStatus CurrentStatus = CollectItemsStatus.NO;
    /// <summary>
    /// First uncollected item that is not a premium chest, which the hand pointer sits over; null
    /// hides the pointer.
    /// </summary>
    private CollectedItem handElement;

    /// <summary>
    /// Ignores duplicate ids and recreates the list if it was set to null.
    /// </summary>
    public static void AddNewRecipe (int id)
	{ 
		if(recipes == null)
		{
			recipes = new List<int>();
		}
		if(!recipes.Contains(id))
		{
			recipes.Add(id);
		}
	}

    public static bool hasChestWithGems() {
        bool ret = false;
        if(chests != null) {
            // True only when a chest in the non-premium list has a GEMS reward; chests with no
            // reward are skipped.
            ret = (chests.FindAll(x => x.reward != null && x.reward.Type == LevelReward.RewardType.GEMS).Count > 0);
        }
        return ret;
    }

    public void CollectNext ()
    {
        CurrentCollectedIndex = controller.GetFirstNonCollectedItem();
        // Premium chests are left out of this total. For example, 2 chests, 1 recipe and 0 sets
        // give 3, so an index of 3 means everything counted is collected and the window switches
        // to its continue button.
        if (CurrentCollectedIndex >= chests.Count + recipes.Count + sets.Count)
        {
            Title2.SetActive(false);
            ContinueButton.gameObject.SetActive(true);
            ContinueButtonLabel.text = Localization.instance.Get("#continue");
            ButtonEventListener.AddFunctionToButton(ContinueButton, onAllCollected);
            FalseReady = true;
            return;
        }
        // The controller collects the item at this index.
        controller.CollectIndex(CurrentCollectedIndex);
    }
    public void RecountButton() {
        // Same search as in showChestsInLevelEnd; it is run again because a collected item is no
        // longer a target.
        handElement = CollectInfoWindow.instance.controller.ItemsToCollect.Find(x => !x.collected && !(x.ItemType == CollectedItem.Type.PREMIUM_CHEST));
        if (handElement != null)
        {
            // Puts the hand 30 units right of and 70 above the item, keeping its own z so it stays
            // on its layer.
            hand.transform.position = new Vector3(handElement.transform.position.x + 30, handElement.transform.position.y + 70, hand.transform.position.z);
        }
        else
        {
            hand.gameObject.SetActive(false);
        }
        if (controller.GetFirstNonCollectedItem() >= chests.Count + recipes.Count + sets.Count)
        {
            Title2.SetActive(false);
            ContinueButton.gameObject.SetActive(true);
            ContinueButtonLabel.text = Localization.instance.Get("#collect_all_chests_button");
            ButtonEventListener.AddFunctionToButton(ContinueButton, onAllCollected);
        }
        else {
            // When the next item sits past the right edge of the screen, the controller scrolls to
            // it so the player can see it.
            if (controller.ItemsToCollect[controller.GetFirstNonCollectedItem()].transform.position.x > Initializer.instance.RightScreenPos())
            {
                controller.MoveToIndex(controller.GetFirstNonCollectedItem());
            }
        }
    }

    /// <summary>
    /// Premium chests go to their own list, SmallChestData is dropped, and every other chest goes
    /// to chests. Duplicates are checked with List.Contains, which uses the type's equality.
    /// </summary>
    public static void AddChest(ChestData chest) {
        if(chest is PremiumChestData) {
            if(premiumChests == null) {
                premiumChests = new List<PremiumChestData>();
            }
            if(!premiumChests.Contains(chest as PremiumChestData) ) {
                premiumChests.Add(chest as PremiumChestData);
            }
        } else if(chest is SmallChestData){
            return;
        }else {
            if(chests == null) {
                chests = new List<ChestData>();
            }
            if(!chests.Contains(chest)) {
                chests.Add(chest);
            }
        }
    }

	public static void AddSet (SetData setData)
	{
		// Duplicates are found by id, not by reference, so a second SetData with the same id is
		// ignored.
		if(sets.Find (x => x.id == setData.id) == null)
		{
			sets.Add (setData);
		}
	}

	public static bool HasSet(int id)
	{ 
		return sets.Find (x => x.id == id) != null;
	}

	public static void showCollectedChestsAndScrolls(Common.VoidDelegate onComplete = null)
	{
        CollectInfoWindow.instance.FalseReady = false;
		// With nothing to show, the window is not opened and onComplete runs at once; the stored
		// handler is cleared so an earlier callback cannot fire later.
		if(chests.Count + premiumChests.Count + recipes.Count + sets.Count == 0)
		{
			CollectInfoWindow.instance.OnWindowHided = null;
			if(onComplete != null)
			{
				onComplete();
			}
		}
		else
		{
			TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.COLLECTED_CHEST_WINDOW_OPENED);
			CollectInfoWindow.instance.OnWindowHided = onComplete;
			WindowManager.ShowWindow(CollectInfoWindow.NAME);
			// The status has to be set before initItems, which picks titles and buttons from it.
			CollectInfoWindow.instance.CurrentStatus = CollectItemsStatus.OBSERVING;
			CollectInfoWindow.instance.initItems();
		}
        CollectInfoWindow.instance.hand.gameObject.SetActive(false);
	}

	public static void showChestsInLevelEnd(Common.VoidDelegate onComplete = null)
	{
		// Same empty check as showCollectedChestsAndScrolls. The window opens in COLLECTING mode
		// with the index reset so collection starts from the first item.
		if(chests.Count + premiumChests.Count + recipes.Count + sets.Count <= 0)
		{
			CollectInfoWindow.instance.OnWindowHided = null;
			if(onComplete != null)
			{
				onComplete();
			}
		}
		else
		{
			CollectInfoWindow.instance.CurrentCollectedIndex = 0;
			CollectInfoWindow.instance.OnWindowHided = onComplete;
			WindowManager.ShowWindow(CollectInfoWindow.NAME);
			CollectInfoWindow.instance.CurrentStatus = CollectItemsStatus.COLLECTING;
			CollectInfoWindow.instance.initItems();

			if(CollectInfoWindow.recipes.Count > 0)
			{
				TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.CHEST_WINDOW_OPENED_WITH_RECIPE);
			}
			if(CollectInfoWindow.sets.Count > 0)
			{
				TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.CHEST_WINDOW_OPENED_WITH_SET);
				// Sends an extra trigger named after the first set's id, but only if such a custom
				// trigger exists.
				string triggerName = "CHEST_WINDOW_OPENED_WITH_SET_" + CollectInfoWindow.sets[0].id;
				if(TutorialListener.HasCustomTrigger(triggerName))
				{
					TutorialListener.GetTrigger(triggerName);
				}
			}
		}
        CollectInfoWindow.instance.hand.gameObject.SetActive(false);
        // Runs after the 3-second delay and checks handElement again, since it can become null in
        // between when RecountButton finds no target.
        Common.VoidDelegate handOn = () =>
        {
            if (CollectInfoWindow.instance.handElement != null)
            {
                CollectInfoWindow.instance.hand.gameObject.SetActive(true);
            }
        };

        CollectInfoWindow.instance.handElement = CollectInfoWindow.instance.controller.ItemsToCollect.Find(x => !x.collected && !(x.ItemType == CollectedItem.Type.PREMIUM_CHEST));

        if (CollectInfoWindow.instance.handElement != null)
        {
            CollectInfoWindow.instance.hand.transform.position = new Vector3(CollectInfoWindow.instance.handElement.transform.position.x + 30, CollectInfoWindow.instance.handElement.transform.position.y + 70, CollectInfoWindow.instance.hand.transform.position.z);
            // The hand stays hidden for 3 seconds before it appears over the item.
            Initializer.WaitForProcedure(3.0f, handOn);
        }
        else
        {
            CollectInfoWindow.instance.hand.gameObject.SetActive(false);
        }
	}
    public void BlinkTitle3() {
        // Scales Title3 between 45 and 60 over 0.3 seconds to draw attention.
        MyUtil.BounceTween(Title3.transform, 0.3f, "localScale", new Vector3(45, 45, 1), new Vector3(60, 60, 1), 0.0f, 2, null, EaseType.EaseInOutCubic);
    }
	private void initItems ()
	{

        // COLLECTING hides the continue button until CollectNext or RecountButton shows it.
        // OBSERVING wires it to onContinueClicked, which closes the window without clearing the
        // lists.
        if (CurrentStatus == CollectItemsStatus.COLLECTING) {
            Title3.SetActive(false);
            Title2.SetActive(true);
            ContinueButton.SetActive(false);
        }else if(CurrentStatus == CollectItemsStatus.OBSERVING){
            Title3.SetActive(true);
            Title2.SetActive(false);
            ContinueButtonLabel.text = Localization.instance.Get("#continue");
			ButtonEventListener.AddFunctionToButton(ContinueButton, onContinueClicked);
        }
		controller.initItems(chests, premiumChests, recipes, sets);
	}

    public void FakeAllCollected() {
        onAllCollected();
    }

	private void onAllCollected ()
	{
        // The lists are cleared and the window hidden only after the fade finishes, so the items
        // stay on screen during the transition.
        Common.VoidDelegate onComplete = () => {
            ClearLists();
		    WindowManager.HideWindow(CollectInfoWindow.NAME, true);
        };
        WindowManager.instance.TweenWindowChangeFadeWithDelegate(onComplete);
	}

    public void ClearLists() 
    {
        // Assigns new lists instead of calling Clear, so any code still holding the old lists
        // keeps its contents.
        chests = new List<ChestData>();
        premiumChests = new List<PremiumChestData>();
        recipes = new List<int>();
        sets = new List<SetData>();
    }

    /// <summary>
    /// Closes the window without clearing the lists, so viewed items are still waiting to be
    /// collected.
    /// </summary>
    private void onContinueClicked() {
        Common.VoidDelegate onComplete = () => {
            WindowManager.HideWindow(CollectInfoWindow.NAME, true);
        };
        WindowManager.instance.TweenWindowChangeFadeWithDelegate(onComplete);
    }

	
	private void onCollectClicked ()
	{
		// Restarts from the first item and hides the button while collection runs.
		CurrentCollectedIndex = 0;
		ContinueButton.gameObject.SetActive(false);
		CollectNext();
	}
	
	public override void Hide ()
	{
		TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.COLLECTED_CHEST_WINDOW_CLOSED);
        // Restores the move mode saved when Show disabled monster movement.
        MoveMonstersController.SetMoveMode(MoveMonstersController.prevSavedMoveMode, false);

        // The top panel comes back only when the battlefield window is not showing.
        if (!BattlefieldWindow.IsInstantiatedAndShown())
        {
            TopPanel.instance.show();
        }
        base.Hide();
        BattlefieldWindow.instance.SetPauseVisible(true);
        if (OnWindowHided != null)
        {
            // The callback is copied and cleared before it is called, so it runs only once and can
            // set a new handler, for example by reopening this window, without that handler being
            // wiped.
            Common.VoidDelegate del = OnWindowHided;
            OnWindowHided = null;
            del();
        }
	}
	
	public override void Show()
	{
        // Disables all monster moves while the window is open; Hide restores the previous mode.
        MoveMonstersController.SetMoveMode(MoveMonstersController.MoveMode.DISABLE_ALL_MODE, true);
        BattlefieldWindow.instance.SetPauseVisible(false);
		base.Show();
		TopPanel.instance.hide();
	}
    
    public static void ResetOnHideHandler()
    {
        // Removes the pending callback so the next Hide does not call it.
        CollectInfoWindow.instance.OnWindowHided = null;
    }
	
}
