/*
 * Drives one row of an info menu that shows a way to get a monster: a map location, a summon lot,
 * an evolution step or an instant gem purchase. CreateRepresentation clones a shared prefab and
 * RescaleToWidth lays its children out for a given width. An Init method then fills the row and
 * picks a state through SetLocked, SetAvailable, SetToGo or SetToBuy. Those states decide which
 * button is live and set the _notAvailable flag, and the Init method stores a target field that
 * OnGoClicked or OnBuyClicked later acts on. Child widgets are found by path on first use and
 * cached.
 */
using System;
using static Common;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class InfoMenuElement : MonoBehaviourExt
{
	/// <summary>
	/// Source monster id handed to EvolveWindow.ShowEvolve; stays -1 until InitEvolve stores one,
	/// and InitEvolveTo leaves it unchanged.
	/// </summary>
	private int _evolveFromId = -1;

	/// <summary>
	/// Shared by every instance: the pref getter loads the prefab from Resources on first use and
	/// reuses it after that.
	/// </summary>
	private static GameObject _pref;
	private UISprite _levelBack;
	private UISprite _frame;
	private UISprite _figureFrame;
	private Monster _monsterImage;
	private UISprite _plus;
	private UISprite _summonSprite;
	private UISprite _back;
	private UISprite _backGlow;
	private UILabel _title;
	private UILabel _subtitle;
	private UILabel _lockLabel;
	private UISprite _lockSprite;
	private GameObject _goButton;
	private GameObject _buyButton;
	private UILabel _buyButtonLabel;
	private UISprite _buyButtonBack;

	/// <summary>
	/// Click targets. Each Init call that reaches SetToGo or SetToBuy leaves at most one of these
	/// and _instantBuyMonster non-null, and OnGoClicked checks them in the order lot, location,
	/// evolve.
	/// </summary>
	private MapLevelDataObscured _locationToGo;
	private SummonData _lotToGo;
	private MonsterData _evolveToGo;

	private MonsterData _instantBuyMonster;

	/// <summary>
	/// _notAvailable sends a go click to the locked notice instead of a target; _clickingLocked
	/// ignores go clicks while that notice is animating.
	/// </summary>
	private bool _notAvailable;
	private bool _clickingLocked;

	private static GameObject pref
	{
		get
		{
			return _pref ?? (_pref = Resources.Load<GameObject>("Prefabs/InfoMenuElement"));
		}
	}

	/// <summary>
	/// Each child getter finds its widget by path under this element once and caches it; if the
	/// child is missing, the first access throws a null reference.
	/// </summary>
	private UISprite levelBack
	{
		get {
			return _levelBack ?? (_levelBack = this.transform.Find("LevelBackContainer/Back").GetComponent<UISprite>());
		}
	}

	private UISprite frame
	{
		get {
			return _frame ?? (_frame = this.transform.Find("Frame").GetComponent<UISprite>());
		}
	}

	UISprite figureFrame
	{
		get{
			return _figureFrame ?? (_figureFrame = this.transform.Find("FigureFrame").GetComponent<UISprite>());
		}
	}

	private Monster monsterImage
	{
		get {
			return _monsterImage ?? (_monsterImage = this.transform.Find("Monster").GetComponent<Monster>());
		}
	}

	private UISprite plus
	{
		get {
			return _plus ?? (_plus = this.transform.Find("Plus").GetComponent<UISprite>());
		}
	}

	private UISprite summonSprite
	{
		get{
			return _summonSprite ?? (_summonSprite = this.transform.Find("SummonSprite").GetComponent<UISprite>());
		}
	}

	private UISprite back
	{
		get{
			return _back ?? (_back = this.transform.Find("Back").GetComponent<UISprite>());
		}
	}

	private UISprite backGlow
	{
		get{
			return _backGlow ?? (_backGlow = this.transform.Find("BackGlow").GetComponent<UISprite>());
		}
	}

	private UILabel title
	{
		get {
			return _title ?? (_title = this.transform.Find("Title").GetComponent<UILabel>());
		}
	}

	private UILabel subtitle
	{
		get {
			return _subtitle ?? (_subtitle = this.transform.Find("Subtitle").GetComponent<UILabel>());
		}
	}

	private UILabel lockLabel
	{
		get {
			return _lockLabel ?? (_lockLabel = this.transform.Find("LockLabel").GetComponent<UILabel>());
		}
	}

	private UISprite lockSprite
	{
		get {
			return _lockSprite ?? (_lockSprite = this.transform.Find("Lock").GetComponent<UISprite>());
		}
	}

	private GameObject goButton
	{
		get {
			return _goButton ?? (_goButton = this.transform.Find("GoButton").gameObject);
		}
	}

	private GameObject buyButton
	{
		get {
			return _buyButton ?? (_buyButton = this.transform.Find("BuyButton").gameObject);
		}
	}

	private UILabel buyButtonLabel
	{
		get {
			return _buyButtonLabel ?? (_buyButtonLabel = this.transform.Find("BuyButton/Label").GetComponent<UILabel>());
		}
	}

	private UISprite buyButtonBack
	{
		get {
			return _buyButtonBack ?? (_buyButtonBack = this.transform.Find("BuyButton/Background").GetComponent<UISprite>());
		}
	}

	/// <summary>
	/// Sizes and x offsets are tied to the element's edges: for width 400 the backs scale to 405,
	/// the frame to 442 and the figure frame to 422; title and subtitle sit at x -90, the monster
	/// at -145, the plus at -179, the summon sprite at -149, and the lock and go button at 155.
	/// </summary>
	public void RescaleToWidth(float width)
	{
		this.levelBack.transform.parent.GetComponent<UIPanel>().clipRange = new Vector4(0f, 0f, width, 100f);
		this.back.transform.localScale = new Vector3(width + 5f, this.back.transform.localScale.y, this.back.transform.localScale.z);
		this.backGlow.transform.localScale = new Vector3(width + 5f, this.backGlow.transform.localScale.y, this.backGlow.transform.localScale.z);
		this.frame.transform.localScale = new Vector3(width + 42f, this.frame.transform.localScale.y, this.frame.transform.localScale.z);
		this.figureFrame.transform.localScale = new Vector3(width + 22f, this.figureFrame.transform.localScale.y, this.figureFrame.transform.localScale.z);
		this.subtitle.transform.localPosition = new Vector3(-width/2f + 110f, this.subtitle.transform.localPosition.y, this.subtitle.transform.localPosition.z);
		this.title.transform.localPosition = new Vector3(-width/2f + 110f, this.title.transform.localPosition.y, this.title.transform.localPosition.z);
		this.monsterImage.transform.localPosition = new Vector3(-width/2f + 55f, this.monsterImage.transform.localPosition.y, this.monsterImage.transform.localPosition.z);
		this.plus.transform.localPosition = new Vector3(-width/2f + 21f, this.plus.transform.localPosition.y, this.plus.transform.localPosition.z);
		this.summonSprite.transform.localPosition = new Vector3(-width/2f + 51f, this.summonSprite.transform.localPosition.y, this.summonSprite.transform.localPosition.z);
		// Leaves 180 units for the icon area and the right-side button, so width 400 wraps the
		// subtitle at 220.
		this.subtitle.lineWidth = (int)(width - 180f);
		this.lockSprite.transform.localPosition = new Vector3(width/2f - 45f, this.lockSprite.transform.localPosition.y, this.lockSprite.transform.localPosition.z);
		this.goButton.transform.localPosition = new Vector3(width/2f - 45f, this.goButton.transform.localPosition.y, this.goButton.transform.localPosition.z);
	}

	/// <summary>
	/// Sets up a map-location row: a sky backdrop from the level's decor and the monster in the
	/// frame, then a locked, available or go state set by the unlock rules below.
	/// </summary>
	public void InitLocation(MapLevelDataObscured mapLocation, MonsterData monster, bool easyCapture)
	{
		this.levelBack.enabled = true;
		this.frame.enabled = true;
		this.figureFrame.enabled = false;
		this.back.enabled = false;
		this.backGlow.enabled = false;
		this.monsterImage.gameObject.SetActive(true);
		this.plus.enabled = false;
		this.summonSprite.enabled = false;
		// Hides any locked notice left visible from an earlier click.
		this.lockLabel.alpha = 0f;

		this.monsterImage.Data = monster;
		LevelData levelData = NewLevelDataHelper.GetLevelData(mapLocation);
		this.levelBack.spriteName = DecorDataHelper.getSkyByName(levelData.decorName);
		this.levelBack.MakePixelPerfect();
		// Keeps only the text before the first '/', so a name "Forest/3" shows as "Forest".
		this.subtitle.text = mapLocation.GetLevelName().Split('/')[0];
		this.title.text = easyCapture ? Localization.Localize("#info_menu_most_recent") : Localization.Localize("#info_menu_small_chance");
		// Starts from locked; only a passing availability check below lifts it.
		SetLocked();

		// Ordinary sectors need the level unlocked and level_search_level finished; event sectors
		// need the event sector open and no rank lock; castle sectors fall through to the last
		// test.
		bool available;
		if (MapLevelDataObscured.IsLevelUnlocked(mapLocation) && UserDataStorage.LevelCompleted(MapLevelDataObscured.level_search_level)
		    && mapLocation.sector_type != "EventSector" && mapLocation.sector_type != "CastleSector")
		{
			available = true;
		}
		else if (mapLocation.sector_type == "EventSector" && UserDataStorage.EventSectorAvailable() && !mapLocation.isEvoAndLockedByRank())
		{
			available = true;
		}
		else
		{
			// A castle row needs castle access, the player's Level below the rank limit for this
			// location_id, and the level unlocked; every other case that reached here ends
			// unavailable.
			available = mapLocation.sector_type == "CastleSector" && UserDataStorage.Castle_Available &&
			            UserDataStorage.Level < Constants.switchByIdCastleRank ( (int)mapLocation.location_id ) && MapLevelDataObscured.IsLevelUnlocked(mapLocation);
		}

		// Available rows get the go button only outside the field and while neither the PvP nor
		// the daily reward window is shown; otherwise they stay in the available state, which
		// still answers a click with the locked notice.
		if (available)
		{
			SetAvailable();
			if (FieldController.inField == false && WindowScriptCore<PvPWindow>.IsInstantiatedAndShown() == false && WindowScriptCore<DailyRewardWindow>.IsInstantiatedAndShown() == false)
			{
				SetToGo();
				this._locationToGo = mapLocation;
				this._lotToGo = null;
				this._evolveToGo = null;

				this._instantBuyMonster = null;
			}
		}
	}

	/// <summary>
	/// Sets up a summon-lot row with a colored back, using either a sprite or the lot's own prefab
	/// as the icon.
	/// </summary>
	public void InitSummonLot(SummonData data)
	{
		this.levelBack.enabled = false;
		this.frame.enabled = false;
		this.figureFrame.enabled = true;
		this.back.enabled = true;
		this.backGlow.enabled = true;
		this.monsterImage.gameObject.SetActive(false);
		this.plus.enabled = false;
		this.lockLabel.alpha = 0f;
		// An empty prefab name means the plain sprite is the icon; otherwise the object from
		// SummonItem.GetSummonPrefab is placed where the sprite would be.
		if (string.IsNullOrEmpty(data.prefab))
		{
			this.summonSprite.enabled = true;
			this.summonSprite.spriteName = data.sprite;
		}
		else
		{
			this.summonSprite.enabled = false;
			GameObject summonPrefab = SummonItem.GetSummonPrefab(data);
			NewAtlasHandler.RemoveLoadFromAtlasRecursively(summonPrefab.transform);
			summonPrefab.transform.parent = summonSprite.transform.parent;
			// Offset by -1 in z from the sprite and scaled to 0.27 to fit the figure frame.
			summonPrefab.transform.localPosition = summonSprite.transform.localPosition + new Vector3(0f, 0f, -1f);
			summonPrefab.transform.localScale = new Vector3(0.27f, 0.27f, 0.2f);
		}
		this.figureFrame.color = data.frame_color;
		this.back.color = data.color;
		// The glow is the lot color moved 15 percent toward white.
		this.backGlow.color = Color.Lerp(data.color, Color.white, 0.15f);
		this.subtitle.text = data.GetName();
		this.title.text = Localization.Localize("#info_menu_summon");
		this.SetLocked();
		// Summon rows unlock after summon_search_level; the go state also needs the lot to report
		// IsActual, the player to be outside the field and the daily reward window to be hidden.
		if (UserDataStorage.LevelCompleted(MapLevelDataObscured.summon_search_level))
		{
			this.SetAvailable();
			if (data.IsActual() && FieldController.inField == false && WindowScriptCore<DailyRewardWindow>.IsInstantiatedAndShown() == false)
			{                
				this.SetToGo();
				this._lotToGo = data;
				this._locationToGo = null;
				this._evolveToGo = null;

				this._instantBuyMonster = null;
			}
		}
	}

	/// <summary>
	/// Sets up an evolution-ingredient row. It is at least available whatever the window state, and
	/// its go state targets this ingredient with fromId as the source.
	/// </summary>
	public void InitEvolve(MonsterData monster, bool isMainIngredient, int fromId)
	{
		this.levelBack.enabled = false;
		// Grades up to 4 use the plain frame and higher grades use the figure frame, so grade 5
		// switches to the figure frame.
		this.frame.enabled = (int)monster.grade <= 4;
		this.figureFrame.enabled =  (int)monster.grade > 4;
		this.back.enabled = true;
		this.backGlow.enabled = true;
		this.monsterImage.gameObject.SetActive(true);
		this.plus.enabled = false;
		this.summonSprite.enabled = false;
		this.lockLabel.alpha = 0f;
		this.monsterImage.Data = monster;
		this.title.text = Localization.Localize(isMainIngredient ? "#info_icon_main_ingredient" : "#info_icon_sub_ingredient");
		// Appends the numeric grade as a tag, so grade 3 gives the name followed by "[grade_3]".
		this.subtitle.text = monster.GetName() + "[grade_" + (int)monster.grade + "]";
		Color gradeColor = Constants.MONSTER_RARITY_COLORS[monster.grade];
		// Back and glow are the rarity color darkened 25 and 15 percent, so the glow is the
		// lighter of the two.
		this.back.color = Color.Lerp(gradeColor, Color.black, 0.25f);
		this.backGlow.color = Color.Lerp(gradeColor, Color.black, 0.15f);
		this.SetAvailable();
		if (FieldController.inField == false && WindowScriptCore<PvPWindow>.IsInstantiatedAndShown() == false && WindowScriptCore<DailyRewardWindow>.IsInstantiatedAndShown() == false)
		{
			this.SetToGo();
			this._evolveFromId = fromId;
			this._lotToGo = null;
			this._locationToGo = null;
			this._evolveToGo = monster;
			this._instantBuyMonster = null;
		}
	}

	/// <summary>
	/// Same layout as InitEvolve, but for the evolution line: it displays monster while its go
	/// target is monsterTo.
	/// </summary>
	public void InitEvolveTo(MonsterData monster, MonsterData monsterTo)
	{
		this.levelBack.enabled = false;
		this.frame.enabled = (int)monster.grade <= 4;
		this.figureFrame.enabled =  (int)monster.grade > 4;
		this.back.enabled = true;
		this.backGlow.enabled = true;
		this.monsterImage.gameObject.SetActive(true);
		this.plus.enabled = false;
		this.summonSprite.enabled = false;
		this.lockLabel.alpha = 0f;
		this.monsterImage.Data = monster;
		this.title.text = Localization.Localize("#info_icon_main_evo_line");
		this.subtitle.text = monster.GetName() + "[grade_" + (int)monster.grade + "]";
		Color gradeColor = Constants.MONSTER_RARITY_COLORS[monster.grade];
		this.back.color = Color.Lerp(gradeColor, Color.black, 0.25f);
		this.backGlow.color = Color.Lerp(gradeColor, Color.black, 0.15f);

		this.SetAvailable();
		if (FieldController.inField == false && WindowScriptCore<PvPWindow>.IsInstantiatedAndShown() == false && WindowScriptCore<DailyRewardWindow>.IsInstantiatedAndShown() == false)
		{
			this.SetToGo();
			this._lotToGo = null;
			this._locationToGo = null;
			this._evolveToGo = monsterTo;
			this._instantBuyMonster = null;
		}
	}

	/// <summary>
	/// Sets up an instant-purchase row whose only action is the buy button, priced in gems from
	/// instantGetPrice.
	/// </summary>
	public void InitInstantGetPrice(MonsterData monster)
	{
		this._lotToGo = null;
		this._locationToGo = null;
		this._evolveToGo = null;
		this.plus.enabled = true;
		this._instantBuyMonster = monster;

		// SetLocked hides both buttons, then SetToBuy shows the buy button and leaves
		// _notAvailable false.
		this.SetLocked();
		this.SetToBuy();

		this.levelBack.enabled = false;
		this.frame.enabled = (int)monster.grade <= 4;
		this.figureFrame.enabled = (int)monster.grade > 4;
		this.back.enabled = true;
		this.backGlow.enabled = true;
		this.monsterImage.gameObject.SetActive(true);
		this.summonSprite.enabled = false;
		this.lockLabel.alpha = 0f;

		this.monsterImage.Data = monster;
		// Centers the title over the buy button's x; RescaleToWidth sets the title x again but not
		// its pivot.
		this.title.transform.localPosition = new Vector3(buyButton.transform.localPosition.x, title.transform.localPosition.y, title.transform.localPosition.z);
		this.title.pivot = UIWidget.Pivot.Center;
		this.title.text = Localization.Localize("#info_instant_buy_title");
		this.subtitle.text = Localization.Localize("#info_instant_buy_subtitle");

		buyButtonLabel.text = monster.instantGetPrice + "[gem]";

		BoxCollider bCollider = buyButton.GetComponent<BoxCollider>();
		// Matches the collider width to the x scale of the button background and recenters it at x
		// 0.
		bCollider.size = new Vector3(buyButtonBack.transform.localScale.x, bCollider.size.y, bCollider.size.z);
		bCollider.center = new Vector3(0f, bCollider.center.y, bCollider.center.z);
	}

	/// <summary>
	/// Instantiates the shared prefab under parent at localPosition and returns its InfoMenuElement
	/// component.
	/// </summary>
	public static InfoMenuElement CreateRepresentation(Transform parent, Vector3 localPosition)
	{
		GameObject rep = Instantiate<GameObject>(pref);
		rep.transform.parent = parent;
		// Assigning a parent keeps the world scale, so the prefab's local scale is restored after
		// reparenting.
		rep.transform.localScale = pref.transform.localScale;
		rep.transform.localPosition = localPosition;

		return rep.GetComponent<InfoMenuElement>();
	}

	/// <summary>
	/// Click handlers are attached in Start, so the buttons respond only after Unity has run Start
	/// for this object.
	/// </summary>
	private void Start()
	{
		ButtonEventListener.AddFunctionToButton(this.goButton, new Common.VoidDelegate(OnGoClicked));
		ButtonEventListener.AddFunctionToButton(this.buyButton, new Common.VoidDelegate(OnBuyClicked));
	}

	/// <summary>
	/// Default state: no buttons, a grey backdrop and the lock icon shown.
	/// </summary>
	private void SetLocked()
	{
		this.buyButton.SetActive(false);
		this.goButton.SetActive(false);
		this.levelBack.color = Color.gray;
		this.lockSprite.enabled = true;
		this._notAvailable = true;
	}

	/// <summary>
	/// Shows the go button with its sprite hidden and removes the lock, but keeps _notAvailable
	/// true, so a click plays the locked notice; only SetToGo and SetToBuy clear the flag.
	/// </summary>
	private void SetAvailable()
	{
		this.buyButton.SetActive(false);
		this.goButton.SetActive(true);
		this.goButton.GetComponent<UISprite>().enabled = false;
		this.levelBack.color = Color.white;
		this.lockSprite.enabled = false;
		this._notAvailable = true;
	}

	/// <summary>
	/// The only state in which OnGoClicked follows a stored target.
	/// </summary>
	private void SetToGo()
	{
		this.buyButton.SetActive(false);
		this.goButton.SetActive(true);
		this.goButton.GetComponent<UISprite>().enabled = true;
		this.levelBack.color = Color.white;
		this.lockSprite.enabled = false;
		this._notAvailable = false;
	}

	private void SetToBuy()
	{
		this.buyButton.SetActive(true);
		this.goButton.SetActive(false);
		this.levelBack.color = Color.white;
		this.lockSprite.enabled = false;
		this._notAvailable = false;
	}

	/// <summary>
	/// Locked rows animate a notice; otherwise the stored target picks which screen to open, each
	/// inside a one-second window fade.
	/// </summary>
	void OnGoClicked()
	{
        if (_clickingLocked)
        {
            return;
        }

        if (this._notAvailable)
		{
            // Held until the 1.4 s move tween ends, so repeated clicks cannot start overlapping
            // notices.
            _clickingLocked = true;

            if (WindowScriptCore<DailyRewardWindow>.IsInstantiatedAndShown()) {
                lockLabel.text = Localization.instance.Get("#info_location_locked_daily_shown");	
            } else
                lockLabel.text = Localization.instance.Get("#info_location_locked");

			// Puts the label back at its start position and allows clicks again.
			TweenDelegate.TweenCallback onComplete = delegate {
                _clickingLocked = false;
				this.lockLabel.transform.localPosition = new Vector3(0f, 0f, -1f);	
            };

			TweenDelegate.TweenCallback onComplete2 = delegate() {
				HOTween.To(lockLabel, 0.2f, new TweenParms()
				           .Prop("alpha", (0)) //Делаем надпись полностью невидимой.
				           .Delay( .99f ));
			};
			// Timing: fade in over 0.2 s, hold 0.99 s, fade out over 0.2 s, so the label is
			// invisible at 1.39 s, just before the 1.4 s rise to y 60 finishes and snaps it back.
			HOTween.To(lockLabel, 0.2f , new TweenParms()
			           .Prop("alpha", 1)
			           .OnComplete( onComplete2 ));

			HOTween.To(lockLabel.transform, 1.4f, new TweenParms().Prop("localPosition", new Vector3(0f, 60f, -1f)) //Перемещаем надпись чуть выше.
									   .OnComplete( onComplete ));
		}
		else
		{
			// The lot is checked first, then the location, then the evolve target; with none set
			// the click does nothing.
			if (this._lotToGo != null)
			{
				Common.VoidDelegate showShop = delegate()
				{
					EvolveWindow.ClearStack();
					WindowManager.HideWindow(MonsterCompareWindow.NAME, true);
					ShopWindow.ShowShop(ShopWindow.State.SUMMON, null, this._lotToGo.summon_window_type);
					if (WindowScriptCore<SetWindow>.IsInstantiatedAndShown())
					{
						WindowManager.HideWindow(SetWindow.NAME, true);
					}
					if (WindowScriptCore<QuestWindow>.IsInstantiatedAndShown())
					{
						WindowManager.HideWindow(QuestWindow.NAME, true);
					}
                    if (WindowScriptCore<BundleWindow>.IsInstantiatedAndShown())
                    {
                        BundleWindow.instance.HideWindow();
                    }
					// Scrolls the summon list to this lot once the shop is open.
					ShopWindow.instance.summonWindow.ItemsController.MoveToSummonItem(_lotToGo.lot_id);
				};
				WindowManager.instance.TweenWindowChangeFadeWithDelegate(showShop, 1f, null);
			}
			else
			{
				if (this._locationToGo != null)
				{
					Common.VoidDelegate showMap = delegate()
					{
						EvolveWindow.ClearStack();
						WindowManager.HideWindow(MonsterCompareWindow.NAME, true);
						if (WindowScriptCore<PremiumChestUnlockWindow>.IsInstantiatedAndShown())
						{
							WindowManager.HideWindow(PremiumChestUnlockWindow.NAME, true);
						}
						if (WindowScriptCore<QuestWindow>.IsInstantiatedAndShown())
						{
							WindowManager.HideWindow(QuestWindow.NAME, true);
						}
                        if (WindowScriptCore<BundleWindow>.IsInstantiatedAndShown())
                        {
                            BundleWindow.instance.HideWindow();
                        }
						if (WindowScriptCore<EvolveWindow>.IsInstantiatedAndShown() || WindowScriptCore<SellWindow>.IsInstantiatedAndShown() || WindowScriptCore<FuseWindow>.IsInstantiatedAndShown())
						{
							// closeNotFromCompare is set false only around this OnClose call and
							// set back to true afterwards.
							BackPackWindow.instance.closeNotFromCompare = false;
							BackPackWindow.instance.OnClose(false);
							BackPackWindow.instance.closeNotFromCompare = true;
						}
						WindowManager.ShowWindow(MapWindow.NAME, null, true, false, false, string.Empty);
						// Sector type strings map to map sector states; any other value, ordinary
						// sectors included, uses Sector.
						switch ((string)_locationToGo.sector_type)
						{
						case "CastleSector":
							MapManager.instance.setNewSectorState(SectorTypeEnum.CastleSector);
							break;
						case "EventSector":
							MapManager.instance.setNewSectorState(SectorTypeEnum.EventSector);
							break;
						case "GuildSector":
							MapManager.instance.setNewSectorState(SectorTypeEnum.GuildSector);
							break;
						default:
							MapManager.instance.setNewSectorState(SectorTypeEnum.Sector);
							break;
						}
						MapWindow.instance.UpdateRewardCount();
						MapManager.instance.JumpToSector((int)_locationToGo.sector_id, -1);
						LocationData thisLocation = this._locationToGo.GetThisLocation();
						// level_id counts from 1 and the index from 0, so level 3 selects index 2.
						thisLocation.current_level_index = (int)_locationToGo.level_id - 1;
						// Hides the level chooser before showing it again for this location.
						WindowManager.HideWindow(ChooseLevelWindow.NAME, true);
						ChooseLevelWindow.fromArmy = false;
						ChooseLevelWindow.ShowChooseLevel(thisLocation, false, false, true);
						if (WindowScriptCore<SetWindow>.IsInstantiatedAndShown())
						{
							WindowManager.HideWindow(SetWindow.NAME, true);
						}
					};
					WindowManager.instance.TweenWindowChangeFadeWithDelegate(showMap, 1f, null);
				}
				else
				{
					if (this._evolveToGo != null)
					{
						Common.VoidDelegate showEvolve = delegate()
						{
							EvolveWindow.ClearStack();
							WindowManager.HideWindow(MonsterCompareWindow.NAME, true);
							if (WindowScriptCore<QuestWindow>.IsInstantiatedAndShown())
							{
								WindowManager.HideWindow(QuestWindow.NAME, true);
							}
							// Coming from PvP, the team panel is first switched to the army view.
							if (WindowScriptCore<PvPWindow>.IsInstantiatedAndShown())
							{
								WindowScriptCore<TeamPanelWindow>.instance.SwitchToArmy(true, null, TeamPanelWindow.CameFrom.NONE);
							}
							// If the backpack is not shown, the team panel is opened when needed
							// and switched to the army view before the backpack is switched to
							// evolve.
							if (!WindowScriptCore<BackPackWindow>.IsInstantiatedAndShown())
							{
								if (!WindowScriptCore<TeamPanelWindow>.IsInstantiatedAndShown())
								{
									WindowManager.ShowWindow(TeamPanelWindow.NAME, null, true, false, false, string.Empty);
								}
								if (!WindowScriptCore<BackPackWindow>.instance.isShown)
								{
									WindowScriptCore<TeamPanelWindow>.instance.SwitchToArmy(false, null, TeamPanelWindow.CameFrom.NONE);
								}
							}
							WindowScriptCore<BackPackWindow>.instance.SwitchToEvolve(false);
							// Looks the monster up again by monster_id and opens it as a recipe,
							// with _evolveFromId as its source.
							MonsterData monsterDataById = MonsterDataHelper.GetMonsterDataById(this._evolveToGo.monster_id, true);
							WindowScriptCore<EvolveWindow>.instance.ShowEvolve(monsterDataById, false, EvolveWindow.TargetMonsterState.Recipe, this._evolveFromId);

						};
						WindowManager.instance.TweenWindowChangeFadeWithDelegate(showEvolve, 1f, null);
					}
				}
			}
		}
	}

	/// <summary>
	/// Buys the monster for gems when the balance covers instantGetPrice; otherwise opens the
	/// shortfall dialog.
	/// </summary>
	void OnBuyClicked()
	{
		if (this._instantBuyMonster != null)
		{
			if (UserDataStorage.Gems >= this._instantBuyMonster.instantGetPrice)
			{
				// Grants a clone rather than the listed data, with the full mega-evolve inborn
				// modifier and experience set to maxExp.
				MonsterData monster = this._instantBuyMonster.Clone(true, false);
				monster.inbornModificator = monster.CreateFullMegaEvolveInbornModifier(false, true, false);
				monster.Exp = monster.maxExp;

				UserDataStorage.PlaceMonsterToBackpack(monster, true, true, false, false);
				Dev2DevScript.InformInGamePurchase(monster.monster_id + string.Empty, "instant_get", 1, (int)_instantBuyMonster.instantGetPrice, "gems");
				JalviRo.CheckLostAndClonnedMonsters(1);
				if (WindowScriptCore<BackPackWindow>.IsInstantiatedAndShown())
				{
					BackPackWindow.instance.ShowCurFilter(true);
				}

				// Gems are deducted and the user data saved after the monster has been placed and
				// reported.
				UserDataStorage.Gems = UserDataStorage.Gems - _instantBuyMonster.instantGetPrice;
				UserDataStorage.SaveCurrentUserData(null, false, false);
				
				// The reward effect is parented to the element's grandparent, at the monster
				// icon's world position offset by -7 in z.
				MapRewardEffect.CreateRewardEffect(transform.parent.parent, monsterImage.transform.position + new Vector3(0f, 0f, -7f), new LevelReward(_instantBuyMonster.monster_id, "monster", false), null);

				if (WindowScriptCore<EvolveWindow>.IsInstantiatedAndShown())
				{
					EvolveWindow.instance.UpdateEvolve();
				}
				
				if (WindowScriptCore<SetWindow>.IsInstantiatedAndShown())
				{
					SetWindow.instance.UpdateCurrent();
				}
			}
			else
			{
				// The shortfall is price minus balance, so a 50 gem price with 30 gems asks for
				// 20; the dialog's callback reopens this monster's info.
				float needMoney = (float)(_instantBuyMonster.instantGetPrice - UserDataStorage.Gems);
				int roundedNeedMoney = Mathf.RoundToInt(needMoney);

				NoMoneyWindow.ShowNoMoneyWindow(ResourceType.GEMS, roundedNeedMoney, delegate() {
					MonsterCompareWindow.ShowMonsterInfo(_instantBuyMonster, true, false);
				});
			}
		}
	}
}
