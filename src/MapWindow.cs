/*
 * Drives the overlay UI of the main map screen. Child objects are found by hierarchy path on first
 * use and cached, button handlers are wired once in Start, and each Show rebuilds the side
 * buttons, refreshes badges and counters, and fires tutorial triggers. Side buttons on the two top
 * panels are registered by name with MapSideButtonsController instances, along with update
 * delegates that the controllers run on FireButtonsUpdate or RefreshButton. Sector switches
 * (normal, castle, event, guild) go through MapManager inside a fade callback, and
 * SetBattonsPanelState then shows, hides and moves the buttons for the new sector type. Static
 * members give other code positions and counters through the shared instance.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using Holoville.HOTween;
using UnityEngine;


public class MapWindow : WindowScriptCore<MapWindow>
{
    /// <summary>
    /// The daily and castle side buttons swap their picture between these sprites as the player
    /// enters and leaves the event or castle sector.
    /// </summary>
    private readonly string eventSprite = "daily_icon";
    private readonly string castleSprite = "castle_icon";
    private readonly string normalSprite = "adventure_icon";

	/// <summary>
	/// setLockedState tints a button icon with fadedColor while it is locked and with normColor
	/// once it is unlocked.
	/// </summary>
	private Color fadedColor = new Color(0.5f, 0.5f, 0.5f);
	private Color normColor = new Color(1f, 1f, 1f);
	
	/// <summary>
	/// When this is false, OnCloseMapClicked closes the global map without a fade and sets it back
	/// to true, so the skip covers one close only.
	/// </summary>
	public bool fadeGlobalMapChange = true;
	
	private Color revengeButtonColor;
	private Color revengeLabelColor;

	/// <summary>
	/// Holds the friends and invites responses until both have arrived.
	/// ResetWaitingForFriendsAndInvites clears both after each badge update, so every update needs
	/// a fresh pair.
	/// </summary>
	private List<LightFriend> recieved_friends;
	private List<FriendInvitationRequest> recieved_invites;

	private CheatMenu _cheatMenu;
	/// <summary>
	/// Found under "MenuContainer" on first access. Resize and Show both use it, so that child must
	/// exist, because calling .gameObject on a failed Find throws.
	/// </summary>
	private CheatMenu cheatMenu { get {
		if (_cheatMenu == null){
			_cheatMenu = gameObject.transform.Find("MenuContainer").gameObject.GetComponent<CheatMenu>();
		}
		
		return _cheatMenu;
	} }
	public bool isShownCheatMenu { get { return false; } }
	
	private BirdController _birdController;
	/// <summary>
	/// Found through Initializer.Map_UI_Root rather than this window's own hierarchy, so it depends
	/// on that root being present when Show or Hide first runs.
	/// </summary>
	public BirdController birdController { get {
		if (_birdController == null){
			_birdController = Initializer.Map_UI_Root.transform.Find("Anchor/Panel/MapDecorContainer").GetComponent<BirdController>();
		}
		
		return _birdController;
	} }

	private static bool recieveUserLoaded = false;
	
	/// <summary>
	/// Static, so the value survives later Show calls. InitMap tweens the map to the saved sector
	/// at most once after the flag is set.
	/// </summary>
	private static bool tweenedOnStart = false;
	
	/// <summary>
	/// Scale and offset shared by every "locked" flying-text message that the button handlers
	/// spawn.
	/// </summary>
	public static Vector3 flyTextSize = new Vector3(1.5f, 1.5f, 1f);
	public static Vector3 flyTextShift = new Vector3(0, 100, 0);

	/// <summary>
	/// Static request flags. Each receive method sets its flag back to false, and Hide and
	/// ResetWaitingForFriendsAndInvites clear the friend and invite flags.
	/// </summary>
	public static bool WaitingForFriends = false;
	public static bool WaitingForInvites = false;

	public static bool WaitingForRevengeCount = false;
	public static bool WaitingForCustomRewards = false;

	/// <summary>
	/// When this is true at Show time, Show clears it and replays RecieveCustomRewards.
	/// </summary>
	public static bool HasRewardsRecieved = false;

	#region UIElements

	/// <summary>
	/// Every UI property in this region follows one pattern: it finds its child by path on first
	/// access and caches the result. A cached object that Unity has destroyed compares equal to
	/// null, so the next access looks it up again.
	/// </summary>
	private GameObject _GlobalMap;
	private GameObject GlobalMap { get {
		if (_GlobalMap == null){
			_GlobalMap = gameObject.transform.Find("GlobalMapContainer").gameObject;
		}
		
		return _GlobalMap;
	} }
	
	private GameObject _ArrowLeft;
	private GameObject ArrowLeft { get {
		if (_ArrowLeft == null){
			_ArrowLeft = gameObject.transform.Find("Arrows/Left/ArrowLeft").gameObject;
		}
		
		return _ArrowLeft;
	} }
	
	private GameObject _ArrowRight;
	private GameObject ArrowRight { get {
		if (_ArrowRight == null){
			_ArrowRight = gameObject.transform.Find("Arrows/Right/ArrowRight").gameObject;
		}
		
		return _ArrowRight;
	} }
	
	private GameObject _GlobalMapClose;
	private GameObject GlobalMapClose { get {
		if (_GlobalMapClose == null){
			_GlobalMapClose = gameObject.transform.Find("GlobalMapContainer/CloseButton").gameObject;
		}
		
		return _GlobalMapClose;
	} }
	
	private GameObject _BackButton;
	private GameObject BackButton { get {
		if (_BackButton == null){
			_BackButton = gameObject.transform.Find("BackButton").gameObject;
		}
		
		return _BackButton;
	} }
	
	private GameObject _PointerArrow;
	private GameObject PointerArrow { get {
		if (_PointerArrow == null){
			_PointerArrow = gameObject.transform.Find("ArrowContainer").gameObject;
		}
		
		return _PointerArrow;
	} }
	
	private GameObject _MapButton;
	private GameObject MapButton { get {
		if (_MapButton == null){
			_MapButton = gameObject.transform.Find("MapButton").gameObject;
		}

		return _MapButton;
	} }
	
	private UILabel _SectorName;
	private UILabel SectorName { get {
		if (_SectorName == null){
			_SectorName = gameObject.transform.Find("SectorName").GetComponent<UILabel>();
		}
		
		return _SectorName;
	} }
	
	private GameObject _GuildResourceContainer;
	private GameObject GuildResourceContainer { get {
		if (_GuildResourceContainer == null){
			_GuildResourceContainer = gameObject.transform.Find("GuildResourceContainer").gameObject;
		}
		
		return _GuildResourceContainer;
	} }
	
	private GameObject _CastleResourseContainer;
	private GameObject CastleResourseContainer { get {
		if (_CastleResourseContainer == null){
			_CastleResourseContainer = gameObject.transform.Find("CastleResourseContainer").gameObject;
		}
		
		return _CastleResourseContainer;
	} }
	
	/// <summary>
	/// These labels are looked up inside CastleResourseContainer, so reading any of them first
	/// resolves the container.
	/// </summary>
	private UILabel _Wood_TF;
	private UILabel Wood_TF { get {
		if (_Wood_TF == null){
			_Wood_TF = CastleResourseContainer.transform.Find("Wood/Wood_TF").GetComponent<UILabel>();
		}
		
		return _Wood_TF;
	} }
	
	private UILabel _Stone_TF;
	private UILabel Stone_TF { get {
		if (_Stone_TF == null){
			_Stone_TF = CastleResourseContainer.transform.Find("Stone/Stone_TF").GetComponent<UILabel>();
		}
		
		return _Stone_TF;
	} }
	
	private UILabel _Glory_TF;
	private UILabel Glory_TF { get {
		if (_Glory_TF == null){
			_Glory_TF = CastleResourseContainer.transform.Find("Glory/Glory_TF").GetComponent<UILabel>();
		}
		
		return _Glory_TF;
	} }
	
	/// <summary>
	/// The statue, contribution and influence labels are assigned in the inspector rather than
	/// found by path. UpdateResourses writes the statue labels on every call, so they must be set.
	/// </summary>
	public UILabel Statue_1_TF;
	
	public UILabel Statue_2_TF;
	
	public UILabel Statue_3_TF;
	
	public UILabel Statue_4_TF;
	
	public UILabel Statue_5_TF;
	
	public UILabel Contribution_TF;
	
	public UILabel Influence_TF;
	
	private GameObject _LeftButtons;
	private GameObject LeftButtons { get {
		if (_LeftButtons == null){
			_LeftButtons = gameObject.transform.Find("ButtonsPanel").gameObject;
		}
		
		return _LeftButtons;
	} }

	private GameObject _RightButton;
	private GameObject RightButton { get {
		if (_RightButton == null){
			_RightButton = gameObject.transform.Find("RightButtonContainer").gameObject;
		}
		
		return _RightButton;
	} }
	
	private GameObject _FriendsButton;
	private GameObject FriendsButton { get {
		if (_FriendsButton == null){
			_FriendsButton = gameObject.transform.Find("ButtonsPanel/FriendsButton").gameObject;
		}
		
		return _FriendsButton;
	} }
	
	private UILabel _FriendsButton_Label;
	private UILabel FriendsButton_Label { get {
		if (_FriendsButton_Label == null){
			_FriendsButton_Label = FriendsButton.transform.Find("ButtonText_TF").GetComponent<UILabel>();
		}
		
		return _FriendsButton_Label;
	} }
	
	private UISprite _friendsCount_BG;
	private UISprite friendsCount_BG { get {
		if (_friendsCount_BG == null){
			_friendsCount_BG = FriendsButton.transform.Find("Pimp").GetComponent<UISprite>();
		}
		
		return _friendsCount_BG;
	} }
	
	private UILabel _friendsCount_TF;
	private UILabel friendsCount_TF { get {
		if (_friendsCount_TF == null){
			_friendsCount_TF = FriendsButton.transform.Find("Pimp_TF").GetComponent<UILabel>();
		}
		
		return _friendsCount_TF;
	} }
	
	
	
	private GameObject _ChatButton;
	/// <summary>
	/// Xposition is filled only when the ChatButton getter first resolves the button. It keeps the
	/// home x that SetBattonsPanelState restores after a castle or guild sector has moved the
	/// button.
	/// </summary>
	private float Xposition;
	private GameObject ChatButton { get {
		if (_ChatButton == null){
			_ChatButton = gameObject.transform.Find("RightButtonContainer/ChatButton").gameObject;
			// cache chat button xposition
			Xposition = _ChatButton.transform.localPosition.x;
		}
		
		return _ChatButton;
	} }
	
	private UILabel _ChatButton_Label;
	private UILabel ChatButton_Label { get {
		if (_ChatButton_Label == null){
			_ChatButton_Label = ChatButton.transform.Find("ButtonText_TF").GetComponent<UILabel>();
		}
		
		return _ChatButton_Label;
	} }
	
	private UISprite _chatCount_BG;
	private UISprite chatCount_BG { get {
		if (_chatCount_BG == null){
			_chatCount_BG = ChatButton.transform.Find("Pimp").GetComponent<UISprite>();
		}
		
		return _chatCount_BG;
	} }
	
	private UILabel _chatCount_TF;
	private UILabel chatCount_TF { get {
		if (_chatCount_TF == null){
			_chatCount_TF = ChatButton.transform.Find("Pimp_TF").GetComponent<UILabel>();
		}
		
		return _chatCount_TF;
	} }
	
	
	
	private GameObject _GuildButton;
	/// <summary>
	/// guildXposition works like Xposition. It stores the guild button's home x when the getter
	/// first resolves the button.
	/// </summary>
	private float guildXposition;
	private GameObject GuildButton { get {
		if (_GuildButton == null){
			_GuildButton = gameObject.transform.Find("RightButtonContainer/GuildButton").gameObject;
			// cache guild button xposition
			guildXposition = _GuildButton.transform.localPosition.x;
		}
		
		return _GuildButton;
	} }
	
	private UILabel _GuildButton_Label;
	private UILabel GuildButton_Label { get {
		if (_GuildButton_Label == null){
			_GuildButton_Label = GuildButton.transform.Find("ButtonText_TF").GetComponent<UILabel>();
		}
		
		return _GuildButton_Label;
	} }
	
	private UISprite _GuildCount_BG;
	private UISprite GuildCount_BG { get {
		if (_GuildCount_BG == null){
			_GuildCount_BG = GuildButton.transform.Find("Pimp").GetComponent<UISprite>();
		}
		
		return _GuildCount_BG;
	} }
	
	private UILabel _GuildCount_TF;
	private UILabel GuildCount_TF { get {
		if (_GuildCount_TF == null){
			_GuildCount_TF = GuildButton.transform.Find("Pimp_TF").GetComponent<UILabel>();
		}
		
		return _GuildCount_TF;
	} }

	private GameObject _ShopButton;
	private GameObject ShopButton { get {
		if (_ShopButton == null){
			_ShopButton = gameObject.transform.Find("ButtonsPanel/ShopButton").gameObject;
		}

		return _ShopButton;
	} }
	
	private UILabel _ShopButton_Label;
	private UILabel ShopButton_Label { get {
		if (_ShopButton_Label == null){
			_ShopButton_Label = ShopButton.transform.Find("ButtonText_TF").GetComponent<UILabel>();
		}
		
		return _ShopButton_Label;
	} }
	
	private UISprite _ShopCount_BG;
	private UISprite ShopCount_BG { get {
		if (_ShopCount_BG == null){
			_ShopCount_BG = ShopButton.transform.Find("Pimp").GetComponent<UISprite>();
		}
		
		return _ShopCount_BG;
	} }
	
	private UILabel _ShopCount_TF;
	private UILabel ShopCount_TF { get {
		if (_ShopCount_TF == null){
			_ShopCount_TF = ShopButton.transform.Find("Pimp_TF").GetComponent<UILabel>();
		}
		
		return _ShopCount_TF;
	} }
	
	/// <summary>
	/// These static position getters fall back to Initializer.BottomRight when there is no instance
	/// or no element, so callers always get a world position even before the window exists.
	/// </summary>
	public static Vector3 armyButtonPosition { get {
		if (instance != null && instance.armyButton != null){
			return instance.armyButton.transform.position;
		} else {
			return Initializer.BottomRight.position;
		}
	} }
	
	private GameObject _armyButton;
	private GameObject armyButton { get {
		if (_armyButton == null){
			_armyButton = gameObject.transform.Find("ButtonsPanel/ArmyButton").gameObject;
		}

		return _armyButton;
	} }
	
	private UISprite _armyCount_BG;
	private UISprite armyCount_BG { get {
		if (_armyCount_BG == null){
			_armyCount_BG = armyButton.transform.Find("Pimp").GetComponent<UISprite>();
		}
		
		return _armyCount_BG;
	} }
	
	private UILabel _armyCount_TF;
	private UILabel armyCount_TF { get {
		if (_armyCount_TF == null){
			_armyCount_TF = armyButton.transform.Find("Pimp_TF").GetComponent<UILabel>();
		}
		
		return _armyCount_TF;
	} }
	
	public static Vector3 woodPosition { get {
		if (instance != null && instance.Wood_TF != null){
			return instance.Wood_TF.transform.position;
		} else {
			return Initializer.BottomRight.position;
		}
	} }
	
	public static Vector3 gloryPosition { get {
		if (instance != null && instance.Glory_TF != null){
			return instance.Glory_TF.transform.position ;
		} else {
			return Initializer.BottomRight.position;
		}
	} }
	
	public static Vector3 stonePosition{ get {
		if (instance != null && instance.Stone_TF != null){
			return instance.Stone_TF.transform.position;
		} else {
			return Initializer.BottomRight.position;
		}
	} }
	
	
	public static Vector3 summonButtonPosition { get {
		if (instance != null && instance.summonButton != null){
			return instance.summonButton.transform.position;
		} else {
			return Initializer.BottomRight.position;
		}
	} }
	
	
	private GameObject _summonButton;
	private GameObject summonButton { get {
		if (_summonButton == null){
			_summonButton = gameObject.transform.Find("ButtonsPanel/SummonButton").gameObject;
		}

		return _summonButton;
	} }
	
	private UILabel _summonButton_Label;
	private UILabel summonButton_Label { get {
		if (_summonButton_Label == null){
			_summonButton_Label = summonButton.transform.Find("ButtonText_TF").GetComponent<UILabel>();
		}
		
		return _summonButton_Label;
	} }
	
	private UISprite _summonCount_BG;
	private UISprite summonCount_BG { get {
		if (_summonCount_BG == null){
			_summonCount_BG = summonButton.transform.Find("Pimp").GetComponent<UISprite>();
		}
		
		return _summonCount_BG;
	} }
	
	private UILabel _summonCount_TF;
	private UILabel summonCount_TF { get {
		if (_summonCount_TF == null){
			_summonCount_TF = summonButton.transform.Find("Pimp_TF").GetComponent<UILabel>();
		}
		
		return _summonCount_TF;
	} }
	
	private UILabel __summonOfferLabel;
	private UILabel _summonOfferLabel { get {
		if (__summonOfferLabel == null){
			__summonOfferLabel = summonButton.transform.Find("OfferLabel").GetComponent<UILabel>();
		}
		
		return __summonOfferLabel;
	} }
	
	/// <summary>
	/// Static list that InitButtons and the rewards button's update delegate both refresh.
	/// onRewardsButtonPressed passes whatever the latest refresh stored.
	/// </summary>
	private static List<RemoteRewardData> rewardsToShow;
	

	
	private GameObject _RevengeButton;
	private GameObject RevengeButton { get {
		if (_RevengeButton == null){
			_RevengeButton = gameObject.transform.Find("RightButtonContainer/RevengeButton").gameObject;
		}
		
		return _RevengeButton;
	} }
	
	private UILabel _RevengeButton_Label;
	private UILabel RevengeButton_Label { get {
		if (_RevengeButton_Label == null){
			_RevengeButton_Label = RevengeButton.transform.Find("ButtonText_TF").GetComponent<UILabel>();
		}
		
		return _RevengeButton_Label;
	} }
	
	private UISprite _revengeCount_BG;
	private UISprite revengeCount_BG { get {
		if (_revengeCount_BG == null){
			_revengeCount_BG = RevengeButton.transform.Find("Pimp").GetComponent<UISprite>();
		}
		
		return _revengeCount_BG;
	} }
	
	private UILabel _revengeCount_TF;
	private UILabel revengeCount_TF { get {
		if (_revengeCount_TF == null){
			_revengeCount_TF = RevengeButton.transform.Find("Pimp_TF").GetComponent<UILabel>();
		}
		
		return _revengeCount_TF;
	} }

	private GameObject _RatingButton;
	private GameObject RatingButton { get {
		if (_RatingButton == null){
			_RatingButton = gameObject.transform.Find("RightButtonContainer/RatingButton").gameObject;
		}
		
		return _RatingButton;
	} }
	
	private UILabel _RatingButton_Label;
	private UILabel RatingButton_Label { get {
		if (_RatingButton_Label == null){
			_RatingButton_Label = RatingButton.transform.Find("Text_TF").GetComponent<UILabel>();
		}
		
		return _RatingButton_Label;
	} }
	
	// New buttons stuff
	private MapSideButtonsController __leftButtonsController;
	/// <summary>
	/// The left panel hosts the quest, rewards, actions and trials buttons, plus bundles whose
	/// position is Left.
	/// </summary>
	private MapSideButtonsController _leftButtonsController { get {
		if (__leftButtonsController == null){
			__leftButtonsController = gameObject.transform.Find("TopLeftButtonsPanel/MapButtonController").GetComponent<MapSideButtonsController>();
		}
		
		return __leftButtonsController;
	} }
	
	private MapSideButtonsController __rightButtonsController;
	/// <summary>
	/// The right panel hosts the daily, castle, daily bonus and map-action buttons, plus bundles
	/// whose position is Right. SetBattonsPanelState hides it in the guild sector.
	/// </summary>
	public MapSideButtonsController _rightButtonsController { get {
		if (__rightButtonsController == null){
			__rightButtonsController = gameObject.transform.Find("TopRightButtonsPanel/MapButtonController").GetComponent<MapSideButtonsController>();
		}
		
		return __rightButtonsController;
	} }
	
	private GuildButtonsPanel __guildButtonsController;
	/// <summary>
	/// SetBattonsPanelState activates this panel only in the guild sector and then puts it in the
	/// GuildSector state.
	/// </summary>
	public GuildButtonsPanel _guildButtonsController { get {
		if (__guildButtonsController == null){
			__guildButtonsController = gameObject.transform.Find("TopRightButtonsPanel/GuildButtonController").GetComponent<GuildButtonsPanel>();
		}
		return __guildButtonsController;
	} }
	#endregion

	public bool fireBack = false;

	public Transform bg;

	public bool GlobalMapShown = false;

    /// <summary>
    /// A warlord position of Vector3.zero counts as "no warlord", and both arrows stay off.
    /// Otherwise an arrow appears once the warlord is more than 250 units beyond that edge. For
    /// example, with leftX 1000 and the warlord at x 700, 750 &gt; 700 turns the left arrow on; at
    /// x 800 it stays off.
    /// </summary>
    public void UpdateArrowsState(float leftX, float rightX)
    {
        Vector3 warloard = MapManager.instance.getWarloardPosition();
        ArrowLeft.SetActive(warloard != Vector3.zero && leftX - 250 > warloard.x);
        ArrowRight.SetActive(warloard != Vector3.zero && rightX + 250 < warloard.x);
    }

	/// <summary>
	/// Asks MapManager to jump to the current main sector, passing -1 as the second argument.
	/// </summary>
	public void onArrowLeftClick()
	{
		MapManager.instance.JumpToSector(MapManager.instance.current_main_sector, -1);
	}

	/// <summary>
	/// Makes the same MapManager call as the left arrow.
	/// </summary>
	public void onArrowRightClick()
	{
		MapManager.instance.JumpToSector(MapManager.instance.current_main_sector, -1);
	}
	
	/// <summary>
	/// Handles back input each frame. On Android the Escape key triggers it, and on any platform
	/// another script can set fireBack for one frame. The back action is queued only when at most
	/// one window is open and no tutorial has been shown, and fireBack is cleared on every pass
	/// through this branch.
	/// </summary>
	void Update()
	{
		if (Application.platform == RuntimePlatform.Android || fireBack) {
			if (Input.GetKeyUp(KeyCode.Escape) || fireBack) {
				if (WindowManager.instance.openedCount <= 1 && !TutorialListener.HasShownTutorials) {
					WindowManager.addDelegateToBackAction(onBackButtonClick);
				}
			}
			fireBack = false;
		}
	}
	
	//PUBLIC MEMBERS
	void Start() {
		// Resize runs first so the buttons sit at the screen edges before anything is shown. The
		// arrows start hidden until UpdateArrowsState decides otherwise.
		Resize();
        ArrowLeft.SetActive(false);
        ArrowRight.SetActive(false);
		instance.UpdateResourses();

        // Handlers are attached only here in Start. Show runs many times, so wiring them there
        // would attach them again on each call.
        ButtonEventListener.AddFunctionToButton(BackButton, onBackButtonClick);
		ButtonEventListener.AddFunctionToButton(MapButton, OnMapClicked);
		ButtonEventListener.AddFunctionToButton(GuildButton, onGuildButtonClick);
		ButtonEventListener.AddFunctionToButton(ChatButton, onChatButtonClick);
		ButtonEventListener.AddFunctionToButton(RevengeButton, onRevengeClick);
		ButtonEventListener.AddFunctionToButton(GlobalMapClose, OnCloseMapClicked);

		ButtonEventListener.AddFunctionToButton(armyButton, onArmyButtonPressed);
		ButtonEventListener.AddFunctionToButton(summonButton, OnSummonClick);
		ButtonEventListener.AddFunctionToButton(FriendsButton.gameObject, onFriendsButtonClick);
		ButtonEventListener.AddFunctionToButton(ShopButton.gameObject, ShopButtonClick);
		ButtonEventListener.AddFunctionToButton(RatingButton, OnRatingButtonClick);

		// Restores the global map's visibility from GlobalMapShown. The revenge and chat badges
		// below start hidden until real counts arrive.
		GlobalMap.SetActive(GlobalMapShown);

		ResetRevengeCount();
		SetChatCount(0);
	}
	
	/// <summary>
	/// Opens chat only when guilds are unlocked and guild info is ready. If guilds are unlocked but
	/// info is still loading, the click does nothing. If guilds are locked, a flying text shows the
	/// unlock rank in place of %val%.
	/// </summary>
	void onChatButtonClick()
	{
		
		if (UserDataStorage.GuildsUnlock && JalviRo.GuildInfoReady()) {
			ChatWindow.showChatWindow();
		} else if (!UserDataStorage.GuildsUnlock){
			string str = Localization.instance.Get("#mapwindow_guild_button_locked").Replace("%val%", (Constants.GUILDS_UNLOCK_RANK + ""));
			TextField.MakeFlyingText (ChatButton.transform, flyTextShift, str, Color.white, flyTextSize, "Badaboom", 0);
		}
		
	}

	
	/// <summary>
	/// Lays out the button panels for a sector type. In CastleSector the chat button moves to the
	/// rating button's x and the guild, friends, shop, summon and rating buttons are hidden. In
	/// GuildSector the chat, guild and revenge buttons are hidden and the guild resources and guild
	/// panel are shown. Any other type restores both cached x positions and shows the default set.
	/// </summary>
	void SetBattonsPanelState(SectorTypeEnum CurState)
	{
		var reset = true;
		var guildXposition = 0f;
		var ChatbuttonXposition = 0f;
		// Reading GuildButton and ChatButton here forces their lookup, which fills the cached home
		// x values before they are copied.
		if (GuildButton != null) {
			guildXposition = this.guildXposition;
		}
		if (ChatButton != null) {
			ChatbuttonXposition = this.Xposition;
		}
		
		switch (CurState) {
		case SectorTypeEnum.CastleSector:
			reset = false;
			ChatbuttonXposition = RatingButton.transform.localPosition.x;
			break;
		case SectorTypeEnum.GuildSector:
			reset = false;
			guildXposition = RevengeButton.transform.localPosition.x;
			ChatbuttonXposition = RatingButton.transform.localPosition.x;
			break;
		default:
			break;
		}
		GuildButton.transform.localPosition = new Vector3(guildXposition, GuildButton.transform.localPosition.y, GuildButton.transform.localPosition.z);
		ChatButton.transform.localPosition = new Vector3(ChatbuttonXposition, ChatButton.transform.localPosition.y, ChatButton.transform.localPosition.z);
		
		ChatButton.SetActive(CurState != SectorTypeEnum.GuildSector);
		FriendsButton.gameObject.SetActive(reset);
		ShopButton.gameObject.SetActive(reset);

		summonButton.SetActive(reset);
		RatingButton.SetActive(reset);
		
		GuildButton.SetActive(CurState != SectorTypeEnum.CastleSector && CurState != SectorTypeEnum.GuildSector);
		RevengeButton.SetActive(CurState != SectorTypeEnum.GuildSector);
		
		CastleResourseContainer.SetActive(CurState == SectorTypeEnum.CastleSector);
		GuildResourceContainer.SetActive(CurState == SectorTypeEnum.GuildSector);
		
		_rightButtonsController.gameObject.SetActive(CurState != SectorTypeEnum.GuildSector);
		_guildButtonsController.gameObject.SetActive(CurState == SectorTypeEnum.GuildSector);
		// Entering the guild sector also refreshes the guild panel state and the resource labels
		// it shows.
		if (CurState == SectorTypeEnum.GuildSector) {
			_guildButtonsController.ShowState(GuildWindow.GuildWindowState.GuildSector);
			UpdateResourses();
		}
	}
	
	/// <summary>
	/// Copies resource counts from UserDataStorage into the labels. The contribution and influence
	/// labels change only when the player is in a guild and guild info is ready; otherwise they
	/// keep their previous text.
	/// </summary>
	public void UpdateResourses(){
		
		Glory_TF.text = UserDataStorage.Glory.ToString();
		Wood_TF.text = UserDataStorage.Wood.ToString();
		Stone_TF.text = UserDataStorage.Stones.ToString();
		Statue_1_TF.text = UserDataStorage.Statue_1.ToString();
		Statue_2_TF.text = UserDataStorage.Statue_2.ToString();
		Statue_3_TF.text = UserDataStorage.Statue_3.ToString();
		Statue_4_TF.text = UserDataStorage.Statue_4.ToString();
		Statue_5_TF.text = UserDataStorage.Statue_5.ToString();
		if (JalviRo.AllGuildInfo.PlayerInGuild() && JalviRo.AllGuildInfo.GuildInfoReady)
		{
			var guildInfoData = JalviRo.AllGuildInfo.GetPlayerGuild();
			int contr = (int) UserDataStorage.Contribution;
			int influence = 0;
			influence = guildInfoData.influence;
			// GetShortNumberString formats the values. Contribution is first truncated to int by
			// the cast above.
			Contribution_TF.text = (MyUtil.GetShortNumberString(contr));
			Influence_TF.text = (MyUtil.GetShortNumberString(influence));
		}
	}
	
	/// <summary>
	/// Applies the panel layout for MapManager's current sector type. With no MapManager it uses
	/// the plain Sector layout.
	/// </summary>
	public static void checkButtonPanleState()
	{
		if (MapManager.instance != null)
			WindowScriptCore<MapWindow>.instance.SetBattonsPanelState(MapManager.instance.MapNowAtSectorType);
		else
			WindowScriptCore<MapWindow>.instance.SetBattonsPanelState(SectorTypeEnum.Sector);
	}

	/// <summary>
	/// Builds or updates the left and right side buttons. Each add is guarded by HasButton or a
	/// removal, so this runs safely from Show, the Refresh methods and UpdateRewardCount.
	/// </summary>
	public void InitButtons()
	{
		if (UserDataStorage.LevelCompleted(MapLevelDataObscured.quest_bullon_unlock_level))
		{
			if (!_leftButtonsController.HasButton("QuestButton")) {
				// Update delegate for the quest button. The badge and blinking follow the number
				// of completed quests. The arrow shows only when there are completed quests and
				// the player has completed arrow_quest_start but not arrow_quest_end.
				MapSideButton.MapButtonAction buttonAction = delegate(MapSideButton self) {
					var count = QuestHandler.numberOfCompletedQuests;
					self.SetPimpEnabled(count > 0, count.ToString());
					self.SetBGBlinking(count > 0);
					self.SetLabel(Localization.instance.Get("#quests_map_name"));
					var showArrow = count > 0 && UserDataStorage.LevelCompleted(MapLevelDataObscured.arrow_quest_start) && !UserDataStorage.LevelCompleted(MapLevelDataObscured.arrow_quest_end);
					self.SetArrowEnabled(showArrow);
				};
				
				_leftButtonsController.AddButton(0, "QuestButton", "global_map_icon", buttonAction, null,  WindowScriptCore<QuestWindow>.instance.ChangeStateToQuest);
			}
		}

		
        // Reloads the reward list. For example, 3 rewards with the player below
        // UNLOCK_REWARDS_LEVEL removes the button, and 0 rewards removes it at any level.
        rewardsToShow = UserDataStorage.GetRewardsFromServer();
        int rewardsCount = rewardsToShow.Count;
        bool showRewards = rewardsCount > 0 && UserDataStorage.Level >= Constants.UNLOCK_REWARDS_LEVEL;
        
        if (!showRewards) {
            _leftButtonsController.RemoveButton("RewardsButton");
        } else {
            if (!_leftButtonsController.HasButton("RewardsButton")) {
                MapSideButton.MapButtonAction buttonAction = delegate(MapSideButton self) {
                    rewardsToShow = UserDataStorage.GetRewardsFromServer();
                    var rewCount = rewardsToShow.Count;
					self.SetPimpEnabled(rewCount > 0, rewCount.ToString());
					self.SetLabel(Localization.instance.Get("#rewards"));
				};
				_leftButtonsController.AddButton(1, "RewardsButton", "gift_icon", buttonAction, null,  onRewardsButtonPressed);
			}
		}
		
		if (!_leftButtonsController.HasButton("ActionsButton") && UserDataStorage.LevelCompleted(MapLevelDataObscured.action_button_unlock_level)) {
			MapSideButton.MapButtonAction buttonAction = delegate(MapSideButton self) {
				self.SetLabel(Localization.instance.Get("#actions"));
				// The badge counts windowed actions that are active, bindable, visible and not yet
				// in SeenActions.
				var count = ActionDataHelper.GetAllActionDataOfMetatype(ActionData.ActionMetatype.WindowedAction).FindAll(x => !UserDataStorage.SeenActions.Contains(x.id) && x.IsActive && x.IsBindingAvailable && x.IsVisible).Count;
				self.SetPimpEnabled(count > 0, count.ToString());
			};
			_leftButtonsController.AddButton(3, "ActionsButton", "gorn", buttonAction, null,  onActionsPressed);
		}
	
		if (!_leftButtonsController.HasButton("TrialsButton") && UserDataStorage.TrialsUnlock()) {
			MapSideButton.MapButtonAction buttonAction = delegate(MapSideButton self) {
				self.SetLabel(Localization.instance.Get("#trials_map_name"));
				var count = UserDataStorage.TrialsToCollect().Count;
				self.SetPimpEnabled(count > 0, count.ToString());
			};
			_leftButtonsController.AddButton(2, "TrialsButton", "trials", buttonAction, null,  onTrialsPressed);
		}
		// These add the daily and castle buttons depending on the current sector type, then sync
		// the map-action and bundle buttons.
		dailyButtonTryAdd();
		castleButtonTryAdd();
		CheckActions();
		CheckBundles();
	}
	
	/// <summary>
	/// Does nothing while LastGotDailyBonus is 0. Otherwise the label delegate shows the countdown
	/// to the next daily bonus, but only while a MapManager exists.
	/// </summary>
	public void dailyBonusButtonTryToAdd(){
		if (UserDataStorage.LastGotDailyBonus == 0) return;
		
		MapSideButton.MapButtonAction buttonActionLab = delegate(MapSideButton self) {
			if (MapManager.instance != null) {
				self.SetLabel(GetToNewDailyText());
			}
		};
					
		_rightButtonsController.AddButton(20, "DailyBonusButton", "chest_gold_lock", null, buttonActionLab, OnShowNextDailyRewardClicked);
	}


	
	public void ToGuildButtonTryToAdd()
	{
	}
	
	public void fromGuildButtonTryToAdd() {
    }

	/// <summary>
	/// Added everywhere except the castle sector. One delegate locks the button while the event
	/// sector is unavailable and shows the countdown label outside the event sector. The other
	/// switches label and picture between the "to daily" countdown with the event sprite and the
	/// "from daily" text with the normal sprite. The last argument starts the button locked when
	/// the event sector is unavailable.
	/// </summary>
	public void dailyButtonTryAdd()
	{
		if (MapManager.instance.MapNowAtSectorType != SectorTypeEnum.CastleSector){
		MapSideButton.MapButtonAction buttonAction = delegate(MapSideButton self) {
			self.SetLockEnabled(!UserDataStorage.EventSectorAvailable());
			if (MapManager.instance != null && MapManager.instance.MapNowAtSectorType != SectorTypeEnum.EventSector) {
				var text = Localization.instance.Get("#to_daily_sector_button").Replace("%val%", GetToEventText());
				self.SetLabel(text);
			}
		};
		
		MapSideButton.MapButtonAction buttonAction2 = delegate(MapSideButton self) {
			if (MapManager.instance != null && MapManager.instance.MapNowAtSectorType != SectorTypeEnum.EventSector) {
				var text = Localization.instance.Get("#to_daily_sector_button").Replace("%val%", GetToEventText());
				self.SetLabel(text);
				self.SetPicture(eventSprite, true);
			} else {
				self.SetLabel(Localization.instance.Get("#from_daily_sector_button"));
				self.SetPicture(normalSprite);
			}
		};
		_rightButtonsController.AddButton(0, "DailyButton", "egg", buttonAction2, buttonAction, OnEventButtonClicked, !UserDataStorage.EventSectorAvailable());
		}
	}

	/// <summary>
	/// Added everywhere except the event sector. Outside the castle the button shows the castle
	/// sprite and a badge with the count to collect; inside it shows the "back" text, the normal
	/// sprite and no badge. It is locked while the castle is unavailable.
	/// </summary>
	public void castleButtonTryAdd()
	{
		if (MapManager.instance.MapNowAtSectorType != SectorTypeEnum.EventSector) {

			MapSideButton.MapButtonAction buttonAction = delegate(MapSideButton self) {
				self.SetLockEnabled(!UserDataStorage.Castle_Available);
			};
		
			MapSideButton.MapButtonAction buttonAction2 = delegate(MapSideButton self) {
				if (MapManager.instance != null && MapManager.instance.MapNowAtSectorType != SectorTypeEnum.CastleSector) {
					self.SetLabel(Localization.instance.Get("#castle"));
					self.SetPicture(castleSprite);
					var count = UserDataStorage.getCountToCollect();
					self.SetPimpEnabled(count > 0, count.ToString());
				} else {
					self.SetLabel(Localization.instance.Get("#from_daily_sector_button"));
					self.SetPicture(normalSprite);
					self.SetPimpEnabled(false, "");
				}
			};
		
			_rightButtonsController.AddButton(1, "CastleButton", castleSprite, buttonAction2, buttonAction, OnCastleButtonClicked, !UserDataStorage.Castle_Available);
		}
	}
	
	/// <summary>
	/// Removes the name from both side panels, so callers need not know which side holds the
	/// button.
	/// </summary>
	public void RemoveButton(string name) {
		_rightButtonsController.RemoveButton(name);
		_leftButtonsController.RemoveButton(name);
	}
	
	/// <summary>
	/// Syncs bundle buttons with the current bundle data. Bundles positioned neither Left nor Right
	/// are skipped. Every "Bundle_" button not in the current list is then removed from both
	/// panels. For example, with bundle 4 on the left and bundle 7 on the right, the list is
	/// Bundle_4 and Bundle_7, and a leftover Bundle_2 is removed.
	/// </summary>
	public void CheckBundles()
	{
		List<string> cur_bundles = new List<string>();
		List<BundleData> bundles = BundleDataHelper.GetActualBundleData();
		foreach (var bundle in bundles)
		{
			MapSideButtonsController controller = null;
			if (bundle.position == BundleData.IconPosition.Left)
			{
				controller = _leftButtonsController;
			} 
			else if (bundle.position == BundleData.IconPosition.Right)
			{
				controller = _rightButtonsController;
			}
			else
				continue;
			
			cur_bundles.Add("Bundle_" + bundle.id);
			
			if (!controller.HasButton("Bundle_" + bundle.id)) {
				// A per-iteration copy, so each delegate keeps its own bundle whatever the
				// compiler's foreach capture rules.
				var curBundle = bundle;
				MapSideButton.MapButtonAction buttonActionLab = delegate(MapSideButton self) {
					self.SetLabel(curBundle.GetMapFormattedTimeString());
					// The button removes itself once its bundle is no longer current, then
					// rechecks the map actions.
					if (!curBundle.IsActual()) {
						WindowScriptCore<MapWindow>.instance.RemoveButton(self.name);
	                    WindowScriptCore<MapWindow>.instance.CheckActions();
					}
					// The arrow shows only for FirstBuy bundles whose saved data records a
					// purchase.
					var enabled = curBundle.priceType == BundleData.BundlePaymentType.FirstBuy && UserDataBankModule.GetBundleSaveDataById(curBundle.id, false).wasBougntSomething;
					self.SetArrowEnabled(enabled);
				};
				
				// Clicking fades the screen and then opens the bundle window for the captured
				// bundle.
				Common.VoidDelegate action = delegate() {
					Common.VoidDelegate cb = delegate() {
						WindowScriptCore<BundleWindow>.instance.ShowBundle(curBundle);
					};
					WindowManager.instance.TweenWindowChangeFadeWithDelegate(cb);
				};
				controller.AddButton(20, "Bundle_" + bundle.id, bundle.iconSprite, null, buttonActionLab, action);
			}
		}
		
		_leftButtonsController.RemoveButtonsWithPrefix("Bundle_", cur_bundles);
		_rightButtonsController.RemoveButtonsWithPrefix("Bundle_", cur_bundles);
	}
	
	/// <summary>
	/// Adds a right-panel button for each bindable, visible on-map action, keyed by "Action_" plus
	/// its icon sprite. Two actions with the same sprite therefore share one button.
	/// </summary>
	public void CheckActions() {
		List<ActionData> allButtons = ActionDataHelper.GetAllActionDataOfMetatype(ActionData.ActionMetatype.OnMapAction).FindAll(x => x.IsBindingAvailable && x.IsVisible);
		
		foreach (ActionData act in allButtons) {
			
			if (!_rightButtonsController.HasButton("Action_" + act.IconSprite)) {
				var act2 = act;
				// The label shows the action's short time string. The button removes itself and
				// rechecks the actions once the action is no longer available.
				MapSideButton.MapButtonAction buttonLabelAction = delegate(MapSideButton self) {
					self.SetLabel(act2.GetShortTimeString());
					if (!act2.IsAvailable) {
						WindowScriptCore<MapWindow>.instance.RemoveButton(self.name);
	                    WindowScriptCore<MapWindow>.instance.CheckActions();
					}
				};
				var action = act;
				Common.VoidDelegate cb = delegate() {
					ActionWindow.ShowWindowedAction(action);
				};
				_rightButtonsController.AddButton(15, "Action_" + act.IconSprite, act.IconSprite, null, buttonLabelAction, cb);
			} else {
				// An existing button is removed when its action has become unavailable. A later
				// CheckActions call adds it again if the action is available again.
				if (!act.IsAvailable) {
					_rightButtonsController.RemoveButton("Action_" + act.IconSprite);
				}
			}
		}
	}
		
	/// <summary>
	/// Pins elements to the screen edges after the base resize. For example, the map button sits 45
	/// units inside the right edge, the back button 20 units inside the left edge, and the
	/// background is stretched to the world width plus 60.
	/// </summary>
	public override void Resize()
	{
		base.Resize();
		
		cheatMenu.transform.position = new Vector3(Initializer.instance.RightScreenPos() - 575f, cheatMenu.transform.position.y, cheatMenu.transform.position.z);
		MapButton.transform.position = new Vector3(Initializer.instance.RightScreenPos() - 45f, MapButton.transform.position.y, MapButton.transform.position.z);
		GlobalMapClose.transform.position = new Vector3(Initializer.instance.RightScreenPos() , GlobalMapClose.transform.position.y, GlobalMapClose.transform.position.z);
		BackButton.transform.position = new Vector3(Initializer.instance.LeftScreenPos() + 20f, BackButton.transform.position.y, BackButton.transform.position.z);
		bg.localScale = new Vector3(Initializer.instance.GetWorldWidth() + 60f, bg.localScale.y, bg.localScale.z);
	}

	/// <summary>
	/// state true means unlocked. The lock icon shows only when the button is locked and
	/// rankToUnlock is non-empty. Lock_TF is always cleared.
	/// </summary>
	public void setLockedState(GameObject button, bool state, string rankToUnlock = "") {
		button.transform.Find("button_icon").GetComponent<UISprite>().color = state ? normColor : fadedColor;
		button.transform.Find("Lock").gameObject.SetActive(!state && rankToUnlock != "");
		button.transform.Find("Lock_TF").GetComponent<UILabel>().text = "";
	}
	
	/// <summary>
	/// Refreshes the lock state, label and badge of each bottom and right button from current
	/// unlocks and counts, then refreshes the side-panel reward buttons.
	/// </summary>
	public void updateButtonsPanel()
	{
		
        var armyUnlocked = UserDataStorage.LevelCompleted(MapLevelDataObscured.MainMenuArmyLockLevel);
		var friendsUnlocked = UserDataStorage.FriendsButtonUnlock;
		var revengeUnlocked = UserDataStorage.PvP_Available;
		var shopUnlocked = UserDataStorage.ShopOnMapButtonUnlock;
		
		setLockedState(FriendsButton, friendsUnlocked, Localization.instance.Get("#map_friends_button_unlock_rank"));
		FriendsButton_Label.text = friendsUnlocked ? Localization.instance.Get("#ally_title") : "";
		
		setLockedState(ShopButton, shopUnlocked, Localization.instance.Get("#map_shop_button_unlock_rank"));
		ShopButton_Label.text = shopUnlocked ? Localization.instance.Get("#shop_on_map") : "";
		// The shop badge counts active actions with metatype None whose updateSource is
		// "Bank_Items". It shows only when that count is positive and the shop is unlocked.
		var shopCount = ActionDataHelper.GetAllActionDataOfMetatype(ActionData.ActionMetatype.None).FindAll(x => 
				                                                                      x.IsActive &&
				                                                                      x.updateSource == "Bank_Items").Count;
		ShopCount_TF.text = shopCount + "";
		var enabled = shopCount > 0 && shopUnlocked;
		ShopCount_TF.enabled = enabled;
		ShopCount_BG.enabled = enabled;
		
		armyButton.SetActive(armyUnlocked);
		
		setLockedState(RevengeButton, revengeUnlocked, Localization.instance.Get("#map_reveng_button_unlock_rank"));
		RevengeButton_Label.text = revengeUnlocked ? Localization.instance.Get("#revenge") : "";

		UpdateRatingButton();
		UpdateGuildButton();
		
		// The army badge counts entries in newMonsterID and hides at zero.
		var backPackCount = UserDataStorage.newMonsterID.Count;
		armyCount_TF.text = backPackCount + "";
		enabled = backPackCount > 0;
		armyCount_TF.enabled = enabled;
		armyCount_BG.enabled = enabled;
		
		setLockedState(summonButton, UserDataStorage.SummonAvailable(), Localization.instance.Get("#map_summon_button_unlock_rank"));
		summonButton_Label.text = UserDataStorage.SummonAvailable() ? Localization.instance.Get("#summon") : "";
		// The summon badge shows the essence count only when summoning is available and the count
		// is positive.
		var essenseCount = UserDataStorage.GetEssenceCount();
		var summon = UserDataStorage.SummonAvailable();
		summonCount_TF.text = essenseCount.ToString();
		enabled = essenseCount > 0 && summon;
		summonCount_TF.enabled = enabled;
		summonCount_BG.enabled = enabled;
		// The offer label is shown when any current summon item is a special offer.
		_summonOfferLabel.enabled = SummonDataHelper.GetActualSummonItems(-1).Find(x => x.isSpecialOffer) != null;
		
		UpdateRewardCount();
	}

	public void RecieveGuilds() {
		UpdateGuildButton();
	}

	public void RecieveRatingsListsCached() {
		UpdateRatingButton();
	}

	/// <summary>
	/// The guild and chat buttons stay greyed until guilds are unlocked and guild info is ready.
	/// The lock icon needs a non-empty rank string, so it appears only while guilds are rank-locked
	/// and not while data is still loading.
	/// </summary>
	private void UpdateGuildButton() {
		var guildUnlocked = UserDataStorage.GuildsUnlock;
		var rankReady = JalviRo.GuildInfoReady();
		
		string locked = !guildUnlocked ? Constants.GUILDS_UNLOCK_RANK + "" : "";

		setLockedState(GuildButton, guildUnlocked && rankReady, locked);
		setLockedState(ChatButton, guildUnlocked && rankReady, locked);

		GuildButton_Label.text = guildUnlocked && rankReady ? Localization.instance.Get("#guild_on_map") : "";
		ChatButton_Label.text = guildUnlocked && rankReady ? Localization.instance.Get("#map_window_steam_chat") : "";
	}

	/// <summary>
	/// The rating button works the same way: it is greyed until ratings are unlocked and the lists
	/// are cached, with the lock icon only while the rank requirement is unmet.
	/// </summary>
	private void UpdateRatingButton() {
		var ratingUnlocked = UserDataStorage.Rating_Available;
		var rankReady = JalviRo.RatingsListsCachedAndReady;

		string locked = !ratingUnlocked ? Localization.instance.Get("#map_rating_button_unlock_rank") : "";

		setLockedState(RatingButton, ratingUnlocked && rankReady, locked);
		RatingButton_Label.text = ratingUnlocked && rankReady ? Localization.instance.Get("#rating_button_label") : "";
	}
	
	/// <summary>
	/// Formats the time until the daily bonus refresh as zero-padded hh:mm:ss, for example 1 h 5
	/// min 9 s as "01:05:09". Only the Hours component is used, so a span of 1 day 2 hours prints
	/// "02".
	/// </summary>
	public string GetToNewDailyText(){
		TimeSpan ts = UserDataStorage.GetTimeUntilDailyBonusRefresh();
		string hours = (ts.Hours < 10 ? "0" : "") + ts.Hours;
		string mins= (ts.Minutes < 10 ? "0" : "") + ts.Minutes;
		string Secs = (ts.Seconds < 10 ? "0" : "") + ts.Seconds;
		return hours + ":" + mins + ":" + Secs;
	}
	
	/// <summary>
	/// Same format as GetToNewDailyText, for the time until the daily sector refreshes.
	/// </summary>
	private string GetToEventText(){
		TimeSpan ts = UserDataStorage.GetTimeUntilDailySectorRefresh();
		string hours = (ts.Hours < 10 ? "0" : "") + ts.Hours;
		string mins= (ts.Minutes < 10 ? "0" : "") + ts.Minutes;
		string Secs = (ts.Seconds < 10 ? "0" : "") + ts.Seconds;
		return hours + ":" + mins + ":" + Secs;
	}
	
	/// <summary>
	/// Reruns every right-panel update delegate, which resets the daily button's picture and label
	/// for the current sector.
	/// </summary>
	public void changeEventPicture(){
		_rightButtonsController.FireButtonsUpdate();
	}
	
	/// <summary>
	/// Fires tutorial triggers whose names are built from the last opened level and the player
	/// rank. For sector 2, location 3, level 5 in a castle sector the name is
	/// "MAP_VISITED_AFTER_LEVEL_2_3_5_CASTLE". A named trigger fires only when HasCustomTrigger
	/// reports it exists.
	/// </summary>
	public void CheckTutors(){
		MapLevelDataObscured lol_lol = UserDataStorage.GetLastOpenedLevel("Sector","Level");
		if (lol_lol != null)
		{
			String comSectLevName = "MAP_VISITED_AFTER_LEVEL_" + lol_lol.sector_id + "_" + lol_lol.location_id + "_" + lol_lol.level_id;
			if ((String)lol_lol.sector_type == "CastleSector")
				comSectLevName += "_CASTLE";
			if (TutorialListener.HasCustomTrigger(comSectLevName))
				TutorialListener.GetTrigger(comSectLevName);
		}

		String rankString = "MAP_VISITED_WITH_RANK_" + UserDataStorage.Level;
		if (TutorialListener.HasCustomTrigger(rankString))
			TutorialListener.GetTrigger(rankString);	
		
		// The "_NO_TUTORS_VISIBLE" variants fire only when no tutorial is visible and the
		// tower-unlocked window is not shown. This level variant also distinguishes the event
		// sector.
		if (lol_lol != null && !TutorialListener.HasVisibleTutorials && !WindowScriptCore<TowerUnlockedWindow>.IsInstantiatedAndShown())
		{
			String comSectLevName = "MAP_VISITED_AFTER_LEVEL_" + lol_lol.sector_id + "_" + lol_lol.location_id + "_" + lol_lol.level_id + "_NO_TUTORS_VISIBLE";
			if ((String)lol_lol.sector_type == "CastleSector")
				comSectLevName += "_CASTLE";
			else if ((String)lol_lol.sector_type == "EventSector")
				comSectLevName += "_EVENT";
			if (TutorialListener.HasCustomTrigger(comSectLevName))
				TutorialListener.GetTrigger(comSectLevName);
		}
		
		TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.MAP_OPENED);
		if (UserDataStorage.EventSectorAvailable())
		{
			TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.MAP_OPENED_WITH_EVENT_UNLOCKED);
		}
		
		// Fires the evolve trigger only when the warlord monster exists and can evolve now.
		if (UserDataStorage.GetMonsterByRealId(UserDataStorage.WarlordRealId) != null &&
		    UserDataStorage.GetMonsterByRealId(UserDataStorage.WarlordRealId).CanEvolveFromNow())
		{
			TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.MAP_WINDOW_OPENED_WITH_EVOLVE_WARLORD);
		}

		if (!TutorialListener.HasVisibleTutorials && !WindowScriptCore<TowerUnlockedWindow>.IsInstantiatedAndShown()) {
			rankString = "MAP_VISITED_WITH_RANK_" + UserDataStorage.Level + "_NO_TUTORS_VISIBLE";
			if (TutorialListener.HasCustomTrigger(rankString))
				TutorialListener.GetTrigger(rankString);

			// The extra "_SECTOR" rank trigger is limited to the plain Sector type.
			if (MapManager.instance.MapNowAtSectorType == SectorTypeEnum.Sector) {
				rankString = "MAP_VISITED_WITH_RANK_" + UserDataStorage.Level + "_NO_TUTORS_VISIBLE_SECTOR";
				if (TutorialListener.HasCustomTrigger(rankString))
					TutorialListener.GetTrigger(rankString);
			}
		}      
		
		
	}
	
	/// <summary>
	/// Order matters here. InitButtons runs before FireButtonsUpdate so newly added buttons get
	/// their first update, and checkButtonPanleState runs after it so the sector-specific
	/// visibility is applied last. updateButtonsPanel follows base.Show, and tutorials are checked
	/// after InitMap.
	/// </summary>
	public override void Show()
	{
		JalviRo.GetGuildPosts();
		JalviRo.UpdateChatsStates();
		UpdateChatCount();
		TopPanel.instance.show(0);
		dailyBonusButtonTryToAdd();
		fromGuildButtonTryToAdd();
	    ToGuildButtonTryToAdd();
		InitButtons();
		_leftButtonsController.FireButtonsUpdate();
		_rightButtonsController.FireButtonsUpdate();
		checkButtonPanleState();
		HideArrow();

		base.Show();
		
		updateButtonsPanel();

		// The cheat menu is refreshed and closed on each show, and stays active only when
		// GameSettings.ENABLE_CHEATS_AND_5TH_ISLAND is set.
		cheatMenu.UpdateLabels();
		cheatMenu.OnCloseMenuButtonClick();
		cheatMenu.gameObject.SetActive(GameSettings.ENABLE_CHEATS_AND_5TH_ISLAND);
        
		InitMap();
		CheckTutors();

		birdController.StopAllFlights();
		birdController.SetLocked(false);
		birdController.RandomizeDecors();

		GetFriendsAndInvites();
		RefreshAllButtons();

		// Runs after the MonstersGoOffWindow check. It first offers the camp window if a camp
		// exists and the player is not in a field. Otherwise, while the map is still shown, it
		// opens the level chooser once after a level, unless the game is multiplayer, the player
		// is in the castle, a level was just completed for the first time, or another window is
		// open. Failing that, it tries the essence window.
		Common.VoidDelegate CheckHasAllValidSectors = delegate() 
		{
			if (UserDataSaveModule.hasCamp && !WindowScriptCore<HasCampWindow>.IsInstantiatedAndShown() && !FieldController.inField) {
				HasCampWindow.ShowHasCampWindow();
			} else {
				if (WindowScriptCore<MapWindow>.instance.isShown) {
					if (!FieldController.isMultiplayer &&  MapManager.instance.MapNowAtSectorType != SectorTypeEnum.CastleSector
					                                     && (!LevelCompletedWindow.LevelIsCompleted || !LevelCompletedWindow.levelCompletedFirstTime)
					                                     && !ChooseLevelWindow.wasShownAfterLevel && WindowManager.instance.openedCount < 1) {
						WindowManager.ShowWindow(ChooseLevelWindow.NAME);
						ChooseLevelWindow.wasShownAfterLevel = true;
						HasEssenceWindow.HasEssenceMessageNeeded = false;
					} else 
						HasEssenceWindow.TryShowHasEssenceWindow();
				}
			}
		};
		MonstersGoOffWindow.CheckShouldShow(CheckHasAllValidSectors);

		if (MapManager.instance != null){
			MapManager.instance.UpdateLocationCollectState();
		}

		// если приостановлена отсылка наград, то можно возобновить
		if (HasRewardsRecieved) {
			// The flag is cleared before the call, so the deferred rewards are handled once.
			HasRewardsRecieved = false;
			RecieveCustomRewards();
		}
		InvOKWindow.TryToShowInvOKWindow();
    }

	/// <summary>
	/// Skipped while the level chooser is showing. The other refresh methods only require the map
	/// window to be shown.
	/// </summary>
	public void RefreshQuestButton() {
		if (isShown && !ChooseLevelWindow.IsInstantiatedAndShown()) {
			InitButtons();
			_leftButtonsController.RefreshButton("QuestButton");
		}
	}

	public void RefreshActionButton() {
		if (isShown) {
			InitButtons();
			_leftButtonsController.RefreshButton("ActionsButton");
		}
	}

	public void RefreshAllButtons() {
		if (isShown) {
			InitButtons();
			_leftButtonsController.FireButtonsUpdate();
		}
	}
	
	public void SetSectorName(string name){
		this.SectorName.text = name;
	}
	
	/// <summary>
	/// The global map is activated inside the fade callback, so the swap happens while the screen
	/// is covered.
	/// </summary>
	public void OnMapClicked(){
		Common.VoidDelegate cb = delegate() 
		{
			HideArrow();
			GlobalMapShown = true;
			GlobalMap.SetActive(true);
		};
		WindowManager.instance.TweenWindowChangeFadeWithDelegate(cb);
	}
	
	/// <summary>
	/// Hides all windows, shows the team panel, and switches it to the army view only when the
	/// backpack is not already shown. The tutorial trigger then depends on whether fusing is
	/// unlocked.
	/// </summary>
	void onArmyButtonPressed()
	{
		Common.VoidDelegate cb = delegate() 
		{
			WindowManager.HideAllWindows();
			WindowManager.ShowWindow(TeamPanelWindow.NAME);
			if (!WindowScriptCore<BackPackWindow>.instance.isShown) {
				WindowScriptCore<TeamPanelWindow>.instance.SwitchToArmy();
			}
			WindowScriptCore<BackPackWindow>.instance.SetButonsPanels(BackPackWindow.State.ARMY_VIEW);
			if (UserDataStorage.LevelCompleted(MapLevelDataObscured.FuseUnlockLevel)) {
				TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.BACKPACK_WINDOW_OPENED_WITH_FUSE);
			} else {
				TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.BACKPACK_WINDOW_OPENED);
			}
		};
		WindowManager.instance.TweenWindowChangeFadeWithDelegate(cb);
	}
	
	/// <summary>
	/// Closes the global map behind a fade, or immediately when fadeGlobalMapChange is false.
	/// </summary>
	public void OnCloseMapClicked(){
		
		Common.VoidDelegate cb = delegate() 
		{
			GlobalMapShown = false;
			GlobalMap.SetActive(false);
			HideArrow();
        };
		if (fadeGlobalMapChange) {
			WindowManager.instance.TweenWindowChangeFadeWithDelegate(cb);
		} else {
			cb();
			fadeGlobalMapChange = true;
		}
		
	}

	/// <summary>
	/// When summoning is available this opens the shop in the SUMMON state behind a fade; otherwise
	/// a flying text shows the unlock rank.
	/// </summary>
	private void OnSummonClick() {
		if (UserDataStorage.SummonAvailable()) {
			Common.VoidDelegate cb = delegate() 
			{
				ShopWindow.ShowShop(ShopWindow.State.SUMMON, null, 1);
            };
			WindowManager.instance.TweenWindowChangeFadeWithDelegate(cb);
		} else {
			var str = Localization.instance.Get("#mapwindow_summon_button_locked");
			str = str.Replace("%val%", Constants.summon_button_open_rank + "");
			TextField.MakeFlyingText (summonButton.transform, flyTextShift, str, Color.white, flyTextSize, "Badaboom", 0);
		}
	}
	
	/// <summary>
	/// Like the other side-button handlers, this resets MapColiderController.isPressed before
	/// opening its window. It passes the list stored by the latest reward refresh.
	/// </summary>
	public void onRewardsButtonPressed(){
		MapColiderController.isPressed = false;
		WindowScriptCore<RewardsWindow>.instance.ShowRewardsWindow(rewardsToShow);
	}

	/// <summary>
	/// Returns early if the trials window is already shown, so repeated taps do not queue another
	/// fade.
	/// </summary>
	public void onTrialsPressed(){
		if (TrialsWindow.IsInstantiatedAndShown())
			return ;
		MapColiderController.isPressed = false;
		Common.VoidDelegate cb = delegate() 
		{
			WindowScriptCore<TrialsWindow>.instance.ShowTrialsWindow(UserDataStorage.TrialsToCollect());
		};
		WindowManager.instance.TweenWindowChangeFadeWithDelegate(cb);
	}

	public void onActionsPressed(){
		MapColiderController.isPressed = false;
		ActionWindow.ShowActions();
	}

    public void UserLoaded() {
    
    }

	/// <summary>
	/// Static entry point that activates the map UI root.
	/// </summary>
	public static void UserLoadedStatic() {
		Initializer.SetMap_UI_Active(true);
	}
	
	/// <summary>
	/// Enables the map, moves the view to the saved sector once per session, and may show the
	/// gold-version and rate-game windows. lastSectorId is passed minus one, which matches the
	/// Sectors indexing in initCurrentLevel; for example, id 3 tweens to index 2.
	/// </summary>
	private void InitMap()
	{
        JalviRo.LogTimeString("MapWindow InitMap Start");
        
		MapManager.SetMapEnabled(true);
		
		if (UserDataStorage.lastSectorId != MapManager.instance.current_sector && !tweenedOnStart)
		{
			MapManager.instance.TweenToSectorOnStart(UserDataStorage.lastSectorId - 1);
			tweenedOnStart = true;
		}

		if (!UserDataStorage.GoldVersionWindowShowed && GameSettings.IS_GOLD_VERSION)
		{
			GoldVersionWindow.ShowGoldVersionWindow();
			UserDataStorage.GoldVersionWindowShowed = true;
		}
		
		// The rate window needs the server, a not-yet-completed rating, and a show count not above
		// rate_game_show_times. The show-after level defaults to rate_game_show_level. Because of
		// the <= test, a limit of 2 allows shows at counts 0, 1 and 2.
		if (UserDataStorage.GetLastOpenedLevel("Sector","Level") != null && !UserDataStorage.RateGameWindowShowed && UserDataStorage.RateGameShowTimes <= Constants.rate_game_show_times && GameSettings.USE_SERVER)
		{
			if (UserDataStorage.RateGameWindowShowAfter == null)
				UserDataStorage.RateGameWindowShowAfter = Constants.rate_game_show_level;
			
			if (new MapLevelDataObscured(UserDataStorage.RateGameWindowShowAfter,"Sector") <= (UserDataStorage.GetLastOpenedLevel("Sector","Level")))
			{
				WindowScriptCore<RateGameWindow>.instance.tweenShow();
				WindowManager.ShowWindow(RateGameWindow.NAME);
				TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.RATE_WINDOW_OPENED);
				UserDataStorage.RateGameShowTimes++;
			}
		}
        JalviRo.LogTimeString("MapWindow InitMap End");
	}
	
	/// <summary>
	/// Drops any pending friend and invite lists and the reward wait, hides the pointer, and stops
	/// and locks the birds before the base hide.
	/// </summary>
	public override void Hide()
	{
		ResetWaitingForFriendsAndInvites();
		WaitingForCustomRewards = false;
		HideArrow();

		birdController.StopAllFlights();
		birdController.SetLocked(true);
		base.Hide();
	}

    /// <summary>
    /// In the event sector, back returns to the normal map through OnEventButtonClicked. Elsewhere
    /// it quits the application after a second fade, first routing through the backpack-overloaded
    /// window when BackPackCount exceeds BackPackMaxCount.
    /// </summary>
    void onBackButtonClick()
	{
		HideArrow();
		Common.VoidDelegate cb = delegate() 
		{
			if (MapManager.instance.MapNowAtSectorType == SectorTypeEnum.EventSector)
				OnEventButtonClicked();
			else
			{
				Common.VoidDelegate turnOff = delegate() 
				{
					Common.VoidDelegate turnOffHelper = delegate() 
					{
						Application.Quit();
					};
					WindowManager.instance.TweenWindowChangeFadeWithDelegate(turnOffHelper);
				};
				
				if (UserDataStorage.BackPackCount > UserDataStorage.BackPackMaxCount)
					WindowScriptCore<BackPackOverloadedWindow>.instance.ShowBackPackOverloaded(turnOff,BackPackOverloadedWindow.State.Exit);
				else
					turnOff();
			}
		};
		WindowManager.instance.TweenWindowChangeFadeWithDelegate(cb);
	}
	
	/// <summary>
	/// When PvP is available this opens an empty match log behind a fade, but only if
	/// MatchLogWindow allows it. Otherwise a flying text shows the unlock rank.
	/// </summary>
	public void onRevengeClick(){
		if (UserDataStorage.PvP_Available) {

			if (!MatchLogWindow.CanShowMatchLog()) {
				Debug.LogWarning("Cant show revenge when more hten one window opened");
				return ;
			}
			HideArrow();
			Common.VoidDelegate cb = delegate() 
			{
				MatchLogWindow.ShowEmptyMatchLogWindow();
			};
			WindowManager.instance.TweenWindowChangeFadeWithDelegate(cb);
		} else {
			var str = Localization.instance.Get("#mapwindow_revenge_button_locked");
			str = str.Replace("%val%", Constants.revenge_button_open_rank + "");
			TextField.MakeFlyingText (RevengeButton.transform, flyTextShift, str, Color.white, flyTextSize, "Badaboom", 0);
		}
	}

	/// <summary>
	/// If ratings are unlocked but the lists are not cached yet, the click does nothing.
	/// </summary>
	private void OnRatingButtonClick() {
		if (UserDataStorage.Rating_Available && JalviRo.RatingsListsCachedAndReady) {
			Common.VoidDelegate cb = delegate() 
			{
				RatingWindow.ShowRatingWindow(JalviRo.RatingType.PvP, JalviRo.RatingDurationType.Monthly);
			};
			WindowManager.instance.TweenWindowChangeFadeWithDelegate(cb);
		} else if (!UserDataStorage.Rating_Available) {
			var str = Localization.instance.Get("#mapwindow_rating_button_locked");
			str = str.Replace("%val%", Constants.rating_button_open_rank + "");
			TextField.MakeFlyingText (RatingButton.transform, flyTextShift, str, Color.white, flyTextSize, "Badaboom", 0);
		}
	}

	/// <summary>
	/// Opens the next daily reward directly, without a fade.
	/// </summary>
	public void OnShowNextDailyRewardClicked(){
		MapColiderController.isPressed = false;
		HideArrow();
		WindowScriptCore<DailyRewardWindow>.instance.ShowNextDailyReward();
	}
	
	/// <summary>
	/// Switches MapManager to the guild sector behind a fade. The panel layout is then expected to
	/// follow through checkButtonPanleState.
	/// </summary>
	public void OnToGuildSectorClicked() {
			Common.VoidDelegate cb = delegate() 
			{
				MapManager.instance.setNewSectorState(SectorTypeEnum.GuildSector);
			};
			WindowManager.instance.TweenWindowChangeFadeWithDelegate(cb);
    }
	
    /// <summary>
    /// Returning from the guild sector re-adds the castle and daily buttons for the normal map.
    /// </summary>
    public void OnBackFromGuildToMapClicked() {
		Common.VoidDelegate cb = delegate() 
		{
			MapManager.instance.setNewSectorState(SectorTypeEnum.Sector);
			castleButtonTryAdd();
			dailyButtonTryAdd();
		};
		WindowManager.instance.TweenWindowChangeFadeWithDelegate(cb);
	}
	
	/// <summary>
	/// Toggles between the castle and the normal sector. It is ignored while already in the castle
	/// once tutorial 14 has been shown. A locked castle only slides the map to it. It is also
	/// ignored while the map is moving, or while the warlord moves outside the castle. Entering
	/// removes the daily button and leaving adds it back.
	/// </summary>
	public void OnCastleButtonClicked(){
		if (MapManager.instance.MapNowAtSectorType == SectorTypeEnum.CastleSector && TutorialListener.TutorialShown(14)) 
		{
			return;
		}

		if (!UserDataStorage.Castle_Available)
		{
			MapManager.instance.slideToCastleOnMap();
			return;
		}
		
		if (((MapManager.warloardIsMoving && MapManager.instance.MapNowAtSectorType != SectorTypeEnum.CastleSector)
		     ||MapManager.isMuving) 
		  )
			return;
		
		MapColiderController.isPressed = false;
		
		HideArrow();
		Common.VoidDelegate cb = delegate {
			if (MapManager.instance.MapNowAtSectorType == SectorTypeEnum.CastleSector){
				MapManager.instance.setNewSectorState(SectorTypeEnum.Sector);
				dailyButtonTryAdd();
			}
			else {
				MapManager.instance.setNewSectorState(SectorTypeEnum.CastleSector);
				RemoveButton("DailyButton");
			}
		};
		WindowManager.instance.TweenWindowChangeFadeWithDelegate(cb);
	}
	
	/// <summary>
	/// Toggles between the event and normal sectors with the same guards as the castle button.
	/// Entering the event sector removes the castle button, and leaving adds it back. The
	/// daily-sector tutorial fires only when the event sector is entered with current_sector 0.
	/// </summary>
	public void OnEventButtonClicked(){

		if (!UserDataStorage.EventSectorAvailable())
		{
			MapManager.instance.slideToDailyOnMap();
			return;
		}

		if ((MapManager.warloardIsMoving && MapManager.instance.MapNowAtSectorType != SectorTypeEnum.EventSector)
		    || MapManager.isMuving 
		   )
			return;
		
		MapColiderController.isPressed = false;
		HideArrow();
		Common.VoidDelegate cb = delegate() {
			if (MapManager.instance.MapNowAtSectorType != SectorTypeEnum.EventSector)
			{
				MapManager.instance.setNewSectorState(SectorTypeEnum.EventSector);
			}
			else
			{
				MapManager.instance.setNewSectorState(SectorTypeEnum.Sector);
			}
			
			if (MapManager.instance.MapNowAtSectorType == SectorTypeEnum.EventSector && MapManager.instance.current_sector == 0)
			{
				TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.DAILY_SECTOR_OPENED);
			}

			if (MapManager.instance.MapNowAtSectorType == SectorTypeEnum.EventSector)
			{
				RemoveButton("CastleButton");
			} 
			else {
				castleButtonTryAdd();
			}
		};
		WindowManager.instance.TweenWindowChangeFadeWithDelegate(cb);
	}
	
	/// <summary>
	/// Opens the shop in the BANK state without a fade, or shows the unlock rank as flying text.
	/// </summary>
	void ShopButtonClick()
	{
		if (UserDataStorage.ShopOnMapButtonUnlock) {
			// Shop window
			ShopWindow.ShowShop(ShopWindow.State.BANK, null, -1);
		} else {
			var str = Localization.instance.Get("#mapwindow_shop_button_locked");
			str = str.Replace("%val%", Constants.shop_button_open_rank + "");
			TextField.MakeFlyingText (ShopButton.transform, flyTextShift, str, Color.white, flyTextSize, "Badaboom", 0);
			
		}
	}
	
	/// <summary>
	/// For a guild member this checks boss raids first, then opens the guild window and requests
	/// the guild castle. The same gate as the chat button applies.
	/// </summary>
	void onGuildButtonClick()
	{
		if (UserDataStorage.GuildsUnlock && JalviRo.GuildInfoReady()) {
			if (JalviRo.AllGuildInfo.PlayerInGuild())
			{
				JalviRo.AllGuildInfo.CheckForBossRaids();
			}
			GuildWindow.ShowGuildWindow();
			JalviRo.GetGuildCastle();
		}
		else if (!UserDataStorage.GuildsUnlock){
			string str = Localization.instance.Get("#mapwindow_guild_button_locked").Replace("%val%", (Constants.GUILDS_UNLOCK_RANK + ""));
			TextField.MakeFlyingText (GuildButton.transform, flyTextShift, str, Color.white, flyTextSize, "Badaboom", 0);
		}
		
	}
	
	/// <summary>
	/// Opens the friends window behind a fade, or shows the unlock rank as flying text.
	/// </summary>
	void onFriendsButtonClick()
	{
		if (UserDataStorage.FriendsButtonUnlock) {
			Common.VoidDelegate cb = delegate() 
			{
				FriendsWindow.ShowFriendsWindow();
            };
			WindowManager.instance.TweenWindowChangeFadeWithDelegate(cb);
		}
		else{
			var str = Localization.instance.Get("#mapwindow_friend_button_locked");
			str = str.Replace("%val%", Constants.friends_button_open_rank + "");
			TextField.MakeFlyingText (FriendsButton.transform, flyTextShift, str, Color.white, flyTextSize, "Badaboom", 0);
		}
	}
	
	/// <summary>
	/// Re-enables buttons and tutors, then requests the revenge count only when PvP is available.
	/// RecieveRevengeCount clears the waiting flag.
	/// </summary>
	public static void GetRevengeCount()
	{
		WindowManager.EnableAllButtonsAndTutors();
		if (UserDataStorage.PvP_Available) {
			WaitingForRevengeCount = true;
			JalviRo.GetRevengeCount();
		}
	}

	public static void RecieveRevengeCount(int revenge_count) {
		WaitingForRevengeCount = false;
		SetRevengeCount(revenge_count);
	}
	 
	public static void ResetRevengeCount() {
		SetRevengeCount(0);
	}
	
	/// <summary>
	/// Uses the shared instance. The badge hides for zero or negative counts.
	/// </summary>
	public static void SetRevengeCount(int rev_count){
		var has = rev_count > 0;
		instance.revengeCount_TF.text = rev_count.ToString();
		instance.revengeCount_TF.enabled = instance.revengeCount_BG.enabled = has;
        
	}
	
	/// <summary>
	/// The chat badge is a flag rather than a count: it shows "!" whenever there are new messages.
	/// </summary>
	public static void UpdateChatCount() {
		var rev_count = JalviRo.HasNewMessages ? 1 : 0;
		SetChatCount(rev_count);
	}
	
	public static void SetChatCount(int rev_count){
		var has = rev_count > 0;
		instance.chatCount_TF.text = "!";
		instance.chatCount_TF.enabled = instance.chatCount_BG.enabled = has;
		
	}
	
	public void HideArrow(){
		PointerArrow.SetActive(false);
	}
	
	/// <summary>
	/// The pointer is placed at pos with z forced to 0. With autohide, HideArrow is scheduled
	/// through Initializer.WaitForProcedure with 5.
	/// </summary>
	public void ShowArrow(Vector3 pos, bool autohide = false){
		PointerArrow.transform.position = new Vector3(pos.x, pos.y, 0);
		PointerArrow.SetActive(true);
		if (autohide) {
			Initializer.WaitForProcedure(5, HideArrow);
		}
	}
	
	public void UpdateRewardCount() {
		
		InitButtons();
		_leftButtonsController.RefreshButton("RewardsButton");
		_rightButtonsController.RefreshButton("CastleButton");
		_rightButtonsController.RefreshButton("DailyButton");
		        
	}
	
	/// <summary>
	/// Leaves any castle, guild or event sector, then restores the current location and level from
	/// the saved 1-based ids. For example, lastLevelId 4 sets current_level_index 3.
	/// </summary>
	public void initCurrentLevel() {
		
		if (MapManager.instance.MapNowAtSectorType == SectorTypeEnum.CastleSector || MapManager.instance.MapNowAtSectorType == SectorTypeEnum.GuildSector || MapManager.instance.MapNowAtSectorType == SectorTypeEnum.EventSector)
			MapManager.instance.setNewSectorState(SectorTypeEnum.Sector);
		
		MapSector sector = MapManager.instance.Sectors[UserDataStorage.lastSectorId - 1];
		sector.InitSector(false, false);
		SectorData data = sector.Data;
		UserDataStorage.currentLocation = data.GetLocation(UserDataStorage.lastLocationId);
		UserDataStorage.currentLocation.current_level_index = UserDataStorage.lastLevelId - 1;
	}
	
	
	/// <summary>
	/// Takes the cached server lists, or fake lists without a server, and updates the badge
	/// immediately.
	/// </summary>
	private void GetFriendsAndInvites() {
		if (GameSettings.USE_SERVER) {
			recieved_friends = JalviRo.cachedFriends;
			recieved_invites = JalviRo.cachedInvites;
		} else {
			recieved_friends = UserDataStorage.GetFakeFriendsNew();
			recieved_invites = UserDataStorage.GetFakeIncomingFriendsInvites();
		}
		HandleAllRecievedLists();
    }

	/// <summary>
	/// With a server, the daily reward is requested too unless the user is loaded and already has
	/// one. Without a server, tournament rewards are loaded locally and handled at once.
	/// </summary>
	public static void GetAllRewards() {
		WaitingForCustomRewards = true;
		if (GameSettings.USE_SERVER) {
			if (UserDataStorage.User_Loaded && UserDataStorage.HasDailyReward())
				JalviRo.GetCustomAndSocialAndPvPRewards();
			else
				JalviRo.GetCustomAndSocialAndDailyAndPvPRewards();
		} else {
			UserDataStorage.GetTournamentRewards();
			WindowScriptCore<MapWindow>.instance.RecieveCustomRewards();
        }
    }

	
	/// <summary>
	/// Stores a copy of the list. The badge updates only once the invites have also arrived, after
	/// which both lists are cleared.
	/// </summary>
	public void RecieveFriendsList(List<LightFriend> all_friends) {
		WaitingForFriends = false;
		recieved_friends = all_friends.ConvertAll(fr => fr);
		if (recieved_invites != null) {
			HandleAllRecievedLists();
        }
    }
	
	
	/// <summary>
	/// The mirror of RecieveFriendsList: the badge waits until the friends list is also present.
	/// </summary>
	public void RecieveInvitesList(List<FriendInvitationRequest> all_invites) {
		WaitingForInvites = false;
		recieved_invites = all_invites.ConvertAll(inv => inv);
		if (recieved_friends != null) {
			HandleAllRecievedLists();
        }
		
    }
	

	
	/// <summary>
	/// Only the invite count drives the friends badge. The friends list only has to be present.
	/// </summary>
	private void HandleAllRecievedLists(){
		SetFriendsAndInvitesCount(recieved_invites.Count);
		ResetWaitingForFriendsAndInvites();
	}
	
	private void ResetWaitingForFriendsAndInvites() {
		 WaitingForFriends = WaitingForInvites = false; 
		recieved_friends = null;
		recieved_invites = null;
    }
	
	/// <summary>
	/// A pending tournament reward takes precedence, so the new-tournament window shows only when
	/// there is no reward.
	/// </summary>
	public void RecieveCustomRewards() {
		WaitingForCustomRewards = false;
		if (UserDataStorage.HasTournamentRewards()) {
			TournamentRewardWindow.ShowTournamentRewardWindow();
		} else if (UserDataStorage.HasNewTournament()) {
			TournamentStartWindow.ShowTournamentStartWindow();
		}
	}

	/// <summary>
	/// The friends badge shows the invite count and hides at zero.
	/// </summary>
	private void SetFriendsAndInvitesCount(int invites_count){
		friendsCount_TF.text = invites_count.ToString();
		bool has = invites_count > 0;
		friendsCount_BG.enabled = has;
		friendsCount_TF.enabled = has;
	}
	
}
