/*
 * Shows help pages as a horizontal carousel, grouping the HelpElement children of the container by
 * their type string and addressing each by a 1-based id within its type. ShowHelp switches the
 * visible page and opens the window; the arrows, swipe gestures and back key drive SlideRight,
 * SlideLeft and OnCloseClick. CurrentType and CurrentID are the shared state: the Prev, Next and
 * Current accessors derive pages from them, and each slide tweens the old page out to a screen
 * edge while the new one moves in from the opposite edge. The "vip" type is bounded rather than
 * wrapping, and while the window is shown other windows and chest effects are hidden, then
 * restored on hide.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class HelpWindow : WindowScriptCore<HelpWindow> 
{
	/// <summary>
	/// Seconds for each slide and fade tween.
	/// </summary>
	private const float SLIDE_TIME = .3f;

	private GameObject _LeftArrow;
	private GameObject LeftArrow
	{
		get
		{
			if (_LeftArrow == null) { _LeftArrow = transform.Find("LeftArrow").gameObject; }
			return _LeftArrow;
		}
	}
	private GameObject _RightArrow;
	private GameObject RightArrow
	{
		get
		{
			if (_RightArrow == null) { _RightArrow = transform.Find("RightArrow").gameObject; }
			return _RightArrow;
		}
	}
	private GameObject _CloseButton;
	private GameObject CloseButton
	{
		get
		{
			if (_CloseButton == null) { _CloseButton = transform.Find("CloseButton").gameObject; }
			return _CloseButton;
		}
	}
	private UILabel _TopLabel;
	private UILabel TopLabel
	{
		get
		{
			if (_TopLabel == null) { _TopLabel = transform.Find("Top/Label").GetComponent<UILabel>(); }
			return _TopLabel;
		}
	}

	private string CurrentType = "main";
	private int CurrentID = 1;

	/// <summary>
	/// Built once by ScanHelpElements; the key is the element type and the list holds its elements
	/// in child order, looked up by id, not by index.
	/// </summary>
	private Dictionary<string, List<HelpElement>> helpElements;

	private HelpElement PrevElement
	{
		get
		{
			// Wraps: with 4 pages, id 1 gives 4 and id 3 gives 2. With a single page the computed
			// id equals the current one, so null is returned and there is nothing to slide to.
			int prevID = (CurrentID == 1) ? helpElements[CurrentType].Count : CurrentID-1;
			if(prevID == CurrentID)
			{
				return null;
			}
			return helpElements[CurrentType].Find(obj=>{return obj.id == prevID;});
		}
	}

	private HelpElement NextElement
	{
		get
		{
			// With 4 pages, id 4 wraps to 1 and id 2 gives 3; a single page yields null.
			int nextID = (CurrentID == helpElements[CurrentType].Count) ? 1 : CurrentID+1;
			if(nextID == CurrentID)
			{
				return null;
			}
			return helpElements[CurrentType].Find(obj=>{return obj.id == nextID;});
		}
	}

	private HelpElement CurrentElement
	{
		get
		{
			// Null when the scan has not run or the type has no pages; ShowHelp dereferences it
			// without a check.
			if(helpElements != null && helpElements.ContainsKey(CurrentType))
				return helpElements[CurrentType].Find(obj=>{return obj.id == CurrentID;});
			return null;
		}
	}

	private BoxCollider _SlideCollider;
	private BoxCollider SlideCollider
	{
		get
		{
			if (_SlideCollider == null) { _SlideCollider = transform.Find("HelpDragCollider").GetComponent<BoxCollider>(); }
			return _SlideCollider;
		}
	}

	/// <summary>
	/// Lets ShowHelp scan before Start runs without the scan happening twice.
	/// </summary>
	private bool elementsScanned = false;

	void Update()
	{
		if(Application.platform == RuntimePlatform.Android)
		{
			// On Android the back key queues the close action with the window manager rather than
			// closing directly.
			if(Input.GetKeyUp(KeyCode.Escape) && isShown)
			{
				WindowManager.addDelegateToBackAction(OnCloseClick);
			}
		}
	}
	void Start()
	{
		ButtonEventListener.AddFunctionToButton(LeftArrow, SlideLeft);
		ButtonEventListener.AddFunctionToButton(RightArrow, SlideRight);
		ButtonEventListener.AddFunctionToButton(CloseButton, OnCloseClick);

		// Scanning before RecountButtons is required because the title and arrows read
		// helpElements.
		ScanHelpElements();
		RecountButtons();

		Slider slider = transform.Find("HelpContainer").GetComponent<Slider>();
		// Swipes map to the same methods as the arrow buttons.
		slider.InitSlider(SlideRight, SlideLeft);
	}

	public override void Show()
	{ 
		base.Show();
		TopPanel.instance.hide(0);

		// Reward effects under the battlefield root are hidden while help is shown; Hide turns
		// them back on.
		for(int i=0;i<WindowScriptCore<BattlefieldWindow>.instance.transform.root.childCount;i++)
		{
			if(WindowScriptCore<BattlefieldWindow>.instance.transform.root.GetChild(i).gameObject.name.Contains("ChestRewardEffect(Clone)"))
			{
				WindowScriptCore<BattlefieldWindow>.instance.transform.root.GetChild(i).gameObject.SetActive(false);
			}
		}
		// When the chest unlock window sits over the shop, only those two are deactivated;
		// otherwise every other window is hidden temporarily.
		if(WindowScriptCore<PremiumChestUnlockWindow>.IsInstantiatedAndShown() && WindowScriptCore<ShopWindow>.IsInstantiatedAndShown())
		{ // disable only not PopupWindows
			WindowScriptCore<PremiumChestUnlockWindow>.instance.gameObject.SetActive(false);
			WindowScriptCore<ShopWindow>.instance.gameObject.SetActive(false);
		}else{
			WindowManager.TempHideAllWindowsExept(WindowScriptCore<HelpWindow>.NAME);
		}

		transform.Find("HelpContainer").GetComponent<Slider>().activeSlider = true;
	}

	public override void Hide()
	{
		for(int i=0;i<WindowScriptCore<BattlefieldWindow>.instance.transform.root.childCount;i++)
		{
			if(WindowScriptCore<BattlefieldWindow>.instance.transform.root.GetChild(i).gameObject.name.Contains("ChestRewardEffect(Clone)"))
			{
				WindowScriptCore<BattlefieldWindow>.instance.transform.root.GetChild(i).gameObject.SetActive(true);
			}
		}
		// Mirrors Show, so both branches must stay in step with it.
		if(WindowScriptCore<PremiumChestUnlockWindow>.IsInstantiatedAndShown() && WindowScriptCore<ShopWindow>.IsInstantiatedAndShown())
		{
			WindowScriptCore<PremiumChestUnlockWindow>.instance.gameObject.SetActive(WindowScriptCore<PremiumChestUnlockWindow>.IsInstantiatedAndShown());
			WindowScriptCore<ShopWindow>.instance.gameObject.SetActive(WindowScriptCore<ShopWindow>.IsInstantiatedAndShown());
		}else{
			WindowManager.TempShowAllHiddenWindows();
		}
		// The top panel comes back unless the invite window is open, and is hidden again after
		// base.Hide if the shop or guild window is open.
		if(!WindowScriptCore<InviteFBWindow>.IsInstantiatedAndShown()) TopPanel.instance.show(0);
		base.Hide();
		if(WindowScriptCore<ShopWindow>.IsInstantiatedAndShown() || WindowScriptCore<GuildWindow>.IsInstantiatedAndShown()) TopPanel.instance.hide(0);
	}

	public Transform bg;
	public Transform bottomBG;
	public Transform topBG;

	public override void Resize()
	{ // resize elements:
		base.Resize();

		// W is the visible screen width; backgrounds are stretched slightly past it and the arrows
		// sit 50 units in from each edge.
		float W = Initializer.instance.RightScreenPos() - Initializer.instance.LeftScreenPos();
		bg.localScale = new Vector3(W + 10, bg.localScale.y, bg.localScale.z);
		bg.localPosition = new Vector3(0, bg.localPosition.y, bg.localPosition.z);

		bottomBG.localScale = new Vector3(W + 40, bottomBG.localScale.y, bottomBG.localScale.z);
		topBG.localScale = new Vector3(W + 40, topBG.localScale.y, topBG.localScale.z);

		LeftArrow.transform.position = new Vector3(Initializer.instance.LeftScreenPos() + 50, LeftArrow.transform.position.y, LeftArrow.transform.position.z);
		RightArrow.transform.position = new Vector3(Initializer.instance.RightScreenPos() - 50, RightArrow.transform.position.y, RightArrow.transform.position.z);
	}

	private void ScanHelpElements()
	{
		// Guarded so repeated calls keep the first dictionary.
		if(elementsScanned) return;
		elementsScanned = true;

		helpElements = new Dictionary<string, List<HelpElement>>();

		Transform helpContainer = transform.Find("HelpContainer");
		for(int i = 0; i < helpContainer.childCount; i++)
		{
			// Every container child needs a HelpElement component; each starts transparent and
			// centred so only the chosen page becomes visible.
			HelpElement element = helpContainer.GetChild(i).GetComponent<HelpElement>();
			if(!helpElements.ContainsKey(element.type))
			{
				helpElements.Add(element.type, new List<HelpElement>());
			}
			helpElements[element.type].Add(element);
			element.GetComponent<UIPanel>().alpha = 0;
			if(element.badHandPanel != null)
			{
				element.badHandPanel.alpha = 0;
			}
			element.transform.localPosition = new Vector3(0, element.transform.localPosition.y, element.transform.localPosition.z);
		}
	}

	public static void ShowHelp(string type, int id)
	{
		instance.ScanHelpElements();

		// Fades out the page that was current before switching; on the first call that is "main"
		// id 1.
		instance.CurrentElement.GetComponent<UIPanel>().alpha = 0;
		if(instance.CurrentElement.badHandPanel != null)
		{
			instance.CurrentElement.badHandPanel.alpha = 0;
		}
		instance.CurrentType = type;
		instance.CurrentID = id;

		instance.CurrentElement.GetComponent<UIPanel>().alpha = 1;
		instance.CurrentElement.gameObject.SetActive(true);
		if(instance.CurrentElement.badHandPanel != null)
		{
			instance.CurrentElement.badHandPanel.alpha = 1;
		}
		instance.CurrentElement.transform.localPosition = new Vector3(0, instance.CurrentElement.transform.localPosition.y, instance.CurrentElement.transform.localPosition.z);
		instance.RecountButtons();

		if(!IsInstantiatedAndShown())
		{
			WindowManager.ShowWindow(WindowScriptCore<HelpWindow>.NAME);
		}

		// Resize runs only once, the first time help is shown before any resize.
		if(!instance.isResized) instance.Resize();
	}

	/// <summary>
	/// Set while a slide is running, so input before the tween completes is ignored; OnCloseClick
	/// clears it.
	/// </summary>
	private bool slideBlock = false;
	private void SlideRight()
	{
		if(slideBlock)
		{
			return;
		}
		// For "vip", pages past the player's vip level plus 10 are locked: with vip 2 the right
		// slide stops at id 12.
		if(NextElement == null || (CurrentType == "vip" && CurrentID >= UserDataStorage.vip + 10))
		{
			return;
		}

		slideBlock = true;
		
		// Runs after CurrentID has advanced, so PrevElement here is the page that slid out; it is
		// recentred and hidden along with the page after the new one.
		TweenDelegate.TweenCallback onCompleteCallback = ()=>{
			PrevElement.transform.localPosition = new Vector3(0, PrevElement.transform.localPosition.y, PrevElement.transform.localPosition.z);
			PrevElement.gameObject.SetActive(false);
			NextElement.gameObject.SetActive(false);
			slideBlock = false;
		};

		Vector3 posVec = new Vector3(Initializer.instance.LeftScreenPos(), CurrentElement.transform.localPosition.y, CurrentElement.transform.localPosition.z); 
		HOTween.To(CurrentElement.transform, SLIDE_TIME, new TweenParms()
		                                     .Prop("localPosition", posVec)
		                                     .OnComplete(onCompleteCallback)
		                                     );
		HOTween.To(CurrentElement.GetComponent<UIPanel>(), SLIDE_TIME, new TweenParms()
		                                     .Prop("alpha", 0)
		                                     );
		if(CurrentElement.badHandPanel != null)
		{
			HOTween.To(CurrentElement.badHandPanel, SLIDE_TIME, new TweenParms()
			           .Prop("alpha", 0)
			           );
		}

		// Wraps past the last page to 1.
		CurrentID++;
		if(CurrentID > helpElements[CurrentType].Count)
		{
			CurrentID = 1;
		}
		CurrentElement.gameObject.SetActive(true);
		// The incoming page starts at the right edge and tweens to the centre while fading in.
		CurrentElement.transform.localPosition = new Vector3(Initializer.instance.RightScreenPos(), CurrentElement.transform.localPosition.y, CurrentElement.transform.localPosition.z);
		posVec = new Vector3(0, CurrentElement.transform.localPosition.y, CurrentElement.transform.localPosition.z);
		HOTween.To(CurrentElement.transform, SLIDE_TIME, new TweenParms()
		                                     .Prop("localPosition", posVec)
		                                     );
		HOTween.To(CurrentElement.GetComponent<UIPanel>(), SLIDE_TIME, new TweenParms()
				                             .Prop("alpha", 1)
		                                     );
		if(CurrentElement.badHandPanel != null)
		{
			HOTween.To(CurrentElement.badHandPanel, SLIDE_TIME, new TweenParms()
			           .Prop("alpha", 1)
			           );
		}

		RecountButtons();
	}
	private void SlideLeft()
	{
		if(slideBlock)
		{
			return;
		}
		// "vip" pages do not wrap backwards from id 1.
		if(PrevElement == null || (CurrentType == "vip" && CurrentID == 1))
		{
			return;
		}
		
		slideBlock = true;
		
		// Here CurrentID has already moved back, so NextElement is the outgoing page to recentre.
		TweenDelegate.TweenCallback onCompleteCallback = ()=>{
			NextElement.transform.localPosition = new Vector3(0, NextElement.transform.localPosition.y, NextElement.transform.localPosition.z);
			PrevElement.gameObject.SetActive(false);
			NextElement.gameObject.SetActive(false);
			slideBlock = false;
		};

		Vector3 posVec = new Vector3(Initializer.instance.RightScreenPos(), CurrentElement.transform.localPosition.y, CurrentElement.transform.localPosition.z); 
		HOTween.To(CurrentElement.transform, SLIDE_TIME, new TweenParms()
		                                     .Prop("localPosition", posVec)
		                                     .OnComplete(onCompleteCallback)
		                                     );
		HOTween.To(CurrentElement.GetComponent<UIPanel>(), SLIDE_TIME, new TweenParms()
		                                     .Prop("alpha", 0)
		                                     );
		if(CurrentElement.badHandPanel != null)
		{
			HOTween.To(CurrentElement.badHandPanel, SLIDE_TIME, new TweenParms()
			           .Prop("alpha", 0)
			           );
		}

		// Wraps from 1 to the last page.
		CurrentID--;
		if(CurrentID < 1)
		{
			CurrentID = helpElements[CurrentType].Count;
		}
		CurrentElement.gameObject.SetActive(true);
		CurrentElement.transform.localPosition = new Vector3(Initializer.instance.LeftScreenPos(), CurrentElement.transform.localPosition.y, CurrentElement.transform.localPosition.z);
		posVec = new Vector3(0, CurrentElement.transform.localPosition.y, CurrentElement.transform.localPosition.z);
		HOTween.To(CurrentElement.transform, SLIDE_TIME, new TweenParms()
		                                     .Prop("localPosition", posVec)
		                                     );
		HOTween.To(CurrentElement.GetComponent<UIPanel>(), SLIDE_TIME, new TweenParms()
		                                     .Prop("alpha", 1)
		                                     );
		if(CurrentElement.badHandPanel != null)
		{
			HOTween.To(CurrentElement.badHandPanel, SLIDE_TIME, new TweenParms()
			           .Prop("alpha", 1)
			           );
		}

		RecountButtons();
	}

	void OnCloseClick()
	{
		// Closing waits for the fade transition, and slideBlock is reset so a slide cut short does
		// not lock the next opening.
		Common.VoidDelegate onHideAction = ()=>{
			slideBlock = false;
			WindowManager.HideWindow(WindowScriptCore<HelpWindow>.NAME);
		};
		WindowManager.instance.TweenWindowChangeFadeWithDelegate(onHideAction);
	}

	private void RecountButtons()
	{
		// Title is the localized type name plus position, for example "#help_main" text then
		// "3/7"; "vip" shows only the id.
		TopLabel.text = Localization.instance.Get("#help_" + CurrentType) + " " + CurrentID + 
						((CurrentType == "vip") ? string.Empty : ("/" + helpElements[CurrentType].Count));

		// Arrows hide at the same bounds that SlideLeft and SlideRight enforce, and when a type
		// has a single page.
		bool isLockFunction = CurrentType == "vip" && CurrentID >= UserDataStorage.vip + 10;
		bool isFirstElement = CurrentType == "vip" && CurrentID == 1;

		LeftArrow.SetActive(PrevElement != null && !isFirstElement);
		RightArrow.SetActive(NextElement != null && !isLockFunction);
	}
}
