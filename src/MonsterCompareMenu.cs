/*
 * Drives the info panel beside a monster comparison. InitMonster gathers, for one monster, its
 * evolution variants, the map levels where it can be met and the summon lots that can give it. It
 * then shows either a scrollable find list or, for the player's active warlord, the change and
 * skin panels. ShowFindVariants and ShowEvolveVariants both start with ResetContent, which
 * destroys the previous rows, and end with RecountCollider, which sizes the drag area to the rows
 * built. OnSkinClicked and OnRandomClicked fill a ChooseHeroWindow with delegate callbacks that
 * buy or activate a skin or warlord, save user data and re-initialise the comparison window.
 * InitMonster must run before any button handler, since they all read the data it stores.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

public class MonsterCompareMenu : MonoBehaviourExt
{
	/// <summary>
	/// Vertical distance between list rows. With the Y shift, row i sits at (1 - i) * 130 + 65, so
	/// rows 0, 1 and 2 land at 195, 65 and -65.
	/// </summary>
	private const float ELEMENTS_HEIGHT = 130f;
	private const float ELEMENTS_X_SHIFT = -7.51f;
	private const float ELEMENTS_Y_SHIFT = 65f;
	/// <summary>
	/// Added to the screen's right position to get each row's width.
	/// </summary>
	private const float ELEMENTS_WIDTH_SHIFT = -55f;

	private TabButton _compareButton;
	/// <summary>
	/// Each UI reference below is looked up by child path on first access and cached in its backing
	/// field. If a path does not match the prefab hierarchy, Transform.Find returns null and the
	/// access throws.
	/// </summary>
	private TabButton compareButton { get { return _compareButton ?? (_compareButton = transform.Find("ButtonContainer/CompareButton").GetComponent<TabButton>()); } }

	private TabButton _maxButton;
	private TabButton maxButton { get { return _maxButton ?? (_maxButton = transform.Find("ButtonContainer/MaxButton").GetComponent<TabButton>()); } }

	private TabButton _findButton;
	private TabButton findButton { get { return _findButton ?? (_findButton = transform.Find("ButtonContainer/FindButton").GetComponent<TabButton>()); } }

	private TabButton _useButton;
	private TabButton useButton { get { return _useButton ?? (_useButton = transform.Find("ButtonContainer/UseButton").GetComponent<TabButton>()); } }

	private TabButton _skinButton;
	private TabButton skinButton { get { return _skinButton ?? (_skinButton = transform.Find("ButtonContainer/SkinButton").GetComponent<TabButton>()); } }

	private TabButton _changeButton;
	private TabButton changeButton { get { return _changeButton ?? (_changeButton = transform.Find("ButtonContainer/ChangeButton").GetComponent<TabButton>()); } }

	private GameObject _closeButton;
	private GameObject closeButton { get { return _closeButton ?? (_closeButton = transform.Find("Button_Close").gameObject); } }

	private GameObject _changeContainer;
	private GameObject changeContainer { get { return _changeContainer ?? (_changeContainer = transform.Find("ChangeContainer").gameObject); } }

	private GameObject _changeMonsterButton;
	private GameObject changeMonsterButton { get { return _changeMonsterButton ?? (_changeMonsterButton = transform.Find("ChangeContainer/RandomButton").gameObject); } }

	private GameObject _skinContainer;
	private GameObject skinContainer { get { return _skinContainer ?? (_skinContainer = transform.Find("SkinContainer").gameObject); } }

	private GameObject _changeSkinButton;
	private GameObject changeSkinButton { get { return _changeSkinButton ?? (_changeSkinButton = transform.Find("SkinContainer/SkinButton").gameObject); } }

	private UILabel _skinButtonLabel;
	private UILabel skinButtonLabel { get { return _skinButtonLabel ?? (_skinButtonLabel = transform.Find("SkinContainer/SkinButton/Label").GetComponent<UILabel>()); } }


	private UIDraggablePanel _contentDrag;
	private UIDraggablePanel contentDrag { get { return _contentDrag ?? (_contentDrag = transform.Find("MeetContainer").GetComponent<UIDraggablePanel>()); } }

	private BoxCollider _dragCollider;
	private BoxCollider dragCollider { get { return _dragCollider ?? (_dragCollider = transform.Find("MeetContainer/DragObject").GetComponent<BoxCollider>()); } }

	private UILabel _nowhereLabel;
	private UILabel nowhereLabel { get { return _nowhereLabel ?? (_nowhereLabel = transform.Find("MeetContainer/NowhereLabel").GetComponent<UILabel>()); } }

	private UILabel _title;
	private UILabel title { get { return _title ?? (_title = transform.Find("MeetContainer/Title").GetComponent<UILabel>()); } }


	/// <summary>
	/// Monster the panel describes. It is set by InitMonster and read by the view builders and most
	/// handlers.
	/// </summary>
	private MonsterData _curMonster;
	/// <summary>
	/// Rows currently shown in the scroll panel. ResetContent creates the list lazily and destroys
	/// its rows before each rebuild.
	/// </summary>
	private List<InfoMenuElement> _elements;

	private List<MonsterData> _evolveVariants;
	/// <summary>
	/// Levels where this monster is among the first three entries of GetMostRecentMonsters. They
	/// are shown before _levelsToFindLow, which holds the other qualifying levels.
	/// </summary>
	private List<MapLevelDataObscured> _levelsToFindHigh;
	private List<MapLevelDataObscured> _levelsToFindLow;
	/// <summary>
	/// Only assigned when the monster has no instant price.
	/// </summary>
	private List<SummonData> _lotsToSummon;

	/// <summary>
	/// Stores the monster and precomputes the lists the views need, then picks the view: the active
	/// warlord gets the skin panel, any other monster gets the find list.
	/// </summary>
	public void InitMonster(MonsterData mon)
	{
		_curMonster = mon;

		_evolveVariants = MonsterDataHelper.EvolveVariants[_curMonster.monster_id];
		// Looked up before sorting so the next evolution step can be moved to the front
		// afterwards.
		MonsterData nextEvolveId = _evolveVariants.Find(x => x.monster_id == _curMonster.next_evolve_step);
		// Sorts by grade descending. Moving the next step to the end and then reversing puts the
		// next step first, followed by ascending grade. Example: grades 1, 3, 2 with the next step
		// at grade 2 become 3, 2, 1, then 3, 1, 2, then 2, 1, 3.
		_evolveVariants.Sort((x, y) => (int) y.grade - (int) x.grade);
		if (nextEvolveId != null)
		{
			_evolveVariants.Remove(nextEvolveId);
			_evolveVariants.Add(nextEvolveId);
		}
		_evolveVariants.Reverse();

		// EVO and REWARD_MONSTER classes are passed to the instance lookup. They also let a level
		// qualify even when its catch coefficient is zero.
		var evoOrReward = _curMonster.monster_class == MonsterData.Class.EVO || _curMonster.monster_class == MonsterData.Class.REWARD_MONSTER;
		var levelsWithThisMonster = NewLevelDataHelper.GetMonsterInstances(_curMonster, evoOrReward);
		_levelsToFindHigh = new List<MapLevelDataObscured>();
		_levelsToFindLow = new List<MapLevelDataObscured>();
		foreach (var location in levelsWithThisMonster)
		{
			var loc = location.GetThisLocation();
			if (loc != null)
			{
				var sector = loc.GetMapSector();

				// Sectors opened by date are skipped while the global new-sector opening time is
				// still ahead of the server clock (a positive tick difference).
				if (sector.isOpenByDate)
				{
					if (!sector.isOpenByDate)
					{
						continue;
					}

					if ((Constants.new_sector_time_open_time - UserDataStorage.serverNowTime).Ticks > 0)
					{
						continue;
					}
				}

				// Castle sectors are never listed.
				if (sector.currentSectorType != SectorTypeEnum.CastleSector)
				{
					var levelInfo = LevelInfoDataHelper.GetLevelInfoData(location);
					if (levelInfo.catch_coef != 0 || evoOrReward)
					{
						// A level counts as high-chance when the monster is among the first three
						// entries of GetMostRecentMonsters. Mathf.Min keeps GetRange in bounds
						// when fewer than three are returned.
						if (levelInfo.GetMostRecentMonsters().GetRange(0, Mathf.Min(3, levelInfo.GetMostRecentMonsters().Count)).Contains(_curMonster.monster_id))
						{
							_levelsToFindHigh.Add(location);
						}
						else
						{
							_levelsToFindLow.Add(location);
						}
					}
				}
			}
		}

		// Summon lots are gathered only for monsters without an instant price. Each lot must be
		// able to give the monster, be current and not be hidden.
		if (_curMonster.instantGetPrice == 0) _lotsToSummon = SummonDataHelper.SummonItems.FindAll(x => x.CanGetMonster(mon) && x.IsActual() && !x.invisible);

		// The monster is treated as the player's active warlord only when three things hold: its
		// real id is the stored warlord id, it is reachable from the backpack or the team panel is
		// shown, and the player is not in a field. An active warlord gets Change/Skin instead of
		// Find/Use.
		var isDragon = _curMonster.real_id == UserDataStorage.WarlordRealId && (_curMonster.GetBackPackPlaceMonster() != null || WindowScriptCore<TeamPanelWindow>.IsInstantiatedAndShown()) && !FieldController.inField;
		findButton.gameObject.SetActive(!isDragon);
		useButton.gameObject.SetActive(!isDragon);
		changeButton.gameObject.SetActive(isDragon);
		skinButton.gameObject.SetActive(isDragon);

		if (isDragon)
		{
			// The skin button sprite signals whether any skin exists for this monster: Close when
			// the list is empty, Accept otherwise.
			MyUtil.SetUIButtonSprite(
				SkinDataHelper.GetMonsterSkinFamilies(_curMonster.monster_id).ConvertAll(x => SkinDataHelper.GetSkin(x, _curMonster.monster_id)).Count == 0 ? UIButtonType.Close : UIButtonType.Accept, 
				changeSkinButton.GetComponent<UIImageButton>(), 
				skinButtonLabel
			);

			OnSkinCkicked();
		}
		else ShowFindVariants();
	}

	/// <summary>
	/// Stretches the top and bottom backgrounds to the screen width and spreads the tab buttons in
	/// quarters of the usable width, two on each side of centre. Example: width 1000 gives btnShift
	/// 244.5, so Compare sits at about 117.3, Max at 361.8, Use at -127.2 and Find at -371.7.
	/// </summary>
	public void ResizeToWidth()
	{
		float width = Initializer.instance.RightScreenPos();

		Transform topPodloha = transform.Find("podlozha_top");
		Transform botPodloha = transform.Find("ButtonContainer/podlozha_bottom");

		topPodloha.transform.localScale = new Vector3(width + 22, topPodloha.transform.localScale.y, topPodloha.transform.localScale.z);
		botPodloha.transform.localScale = new Vector3(width + 20, botPodloha.transform.localScale.y, botPodloha.transform.localScale.z);
		closeButton.transform.localPosition = new Vector3(width / 2 - 63, closeButton.transform.localPosition.y, closeButton.transform.localPosition.z);

		float btnShift = (width - 22) / 4;

		compareButton.transform.localPosition = new Vector3(-4.95f + btnShift * 0.5f, compareButton.transform.localPosition.y, compareButton.transform.localPosition.z);
		// All buttons reuse the Compare button's y and z so the row stays aligned.
		maxButton.transform.localPosition = new Vector3(-4.95f + btnShift * 1.5f, compareButton.transform.localPosition.y, compareButton.transform.localPosition.z);

		findButton.transform.localPosition = new Vector3(-4.95f - btnShift * 1.5f, compareButton.transform.localPosition.y, compareButton.transform.localPosition.z);
		useButton.transform.localPosition = new Vector3(-4.95f - btnShift * 0.5f, compareButton.transform.localPosition.y, compareButton.transform.localPosition.z);
		// Change shares Use's slot and Skin shares Find's slot. InitMonster keeps only one of each
		// pair active.
		changeButton.transform.localPosition = new Vector3(-4.95f - btnShift * 0.5f, compareButton.transform.localPosition.y, compareButton.transform.localPosition.z);
		skinButton.transform.localPosition = new Vector3(-4.95f - btnShift * 1.5f, compareButton.transform.localPosition.y, compareButton.transform.localPosition.z);
	}

	/// <summary>
	/// Wires every button to its handler. The Find and Use tabs rebuild the list, while the Change
	/// and Skin tabs only toggle containers.
	/// </summary>
	void Start()
	{
		ButtonEventListener.AddFunctionToButton(compareButton.gameObject, OnCompareClicked);
		ButtonEventListener.AddFunctionToButton(maxButton.gameObject, OnMaxClicked);

		ButtonEventListener.AddFunctionToButton(findButton.gameObject, ShowFindVariants);
		ButtonEventListener.AddFunctionToButton(useButton.gameObject, ShowEvolveVariants);
		ButtonEventListener.AddFunctionToButton(changeButton.gameObject, OnChangeClicked);
		ButtonEventListener.AddFunctionToButton(skinButton.gameObject, OnSkinCkicked);

		ButtonEventListener.AddFunctionToButton(closeButton, OnCloseClicked);
		ButtonEventListener.AddFunctionToButton(changeMonsterButton, OnRandomClicked);
		ButtonEventListener.AddFunctionToButton(changeSkinButton, OnSkinClicked);
	}

	/// <summary>
	/// Opens the skin chooser for the current monster. Entries are keyed by skin family id, with -1
	/// for the default skin. Each entry holds a clone with that skin applied, so previews leave the
	/// real monster untouched until a choice is confirmed.
	/// </summary>
	void OnSkinClicked()
	{
		MonsterData monster = _curMonster;
		List<SkinData> availableSkins = SkinDataHelper.GetMonsterSkinFamilies(_curMonster.monster_id).ConvertAll(x => SkinDataHelper.GetSkin(x, _curMonster.monster_id));
		// With no skins, only a flying hint text is shown and no window opens.
		if (availableSkins.Count == 0)
		{
			TextField.MakeFlyingText(changeSkinButton.transform.parent, changeSkinButton.transform.localPosition + TextField.DEFAULT_FLY_TEXT_SHIFT + new Vector3(0f, 0f, -6f), Localization.instance.Get("#no_skin_fly_text"), Color.white);
			return;
		}

		Dictionary<int, MonsterData> chooseSkins = new Dictionary<int, MonsterData>();
		Dictionary<int, SkinData> cachedSkins = new Dictionary<int, SkinData>();

		// Family ids the player owns. The list is reassigned at the end of each choice, so button
		// labels and later choices see a purchase just made.
		List<int> bougntSkins = UserDataStorage.GetBoughtSkins(monster.monster_id).ConvertAll(x => x.familyId);

		// Dictionary.Add throws on a repeated key, so family ids from the helper must be unique
		// and must not be -1.
		chooseSkins.Add(-1, monster.Clone(true, false));
		cachedSkins.Add(-1, monster.defaultSkin);

		foreach (var item in availableSkins)
		{
			MonsterData newMonster = monster.Clone(true, false);
			newMonster.ApplySkin(item);
			chooseSkins.Add(item.familyId, newMonster);
			cachedSkins.Add(item.familyId, item);
		}

		// Owned skins and the default are applied at once. Other skins are bought first when the
		// player holds at least the price; otherwise the no-money window opens with the shortfall,
		// e.g. a price of 300 with 120 held asks for 180.
		ChooseHeroWindow.ElementChosenDelegate onChoosed = (int result) =>
		{
			Common.VoidDelegate action = null;

			bool isDefaultSkin = result == -1;

			if (bougntSkins.Contains(result) || isDefaultSkin)
			{
				SoundManager.Play("int_reward", false, 1000);
				if (result == -1)
				{
					action = () =>
					{
						UserDataStorage.DeactivateSkin(monster.monster_id);
						monster.ApplyPlayerSkin();
					};
				}
				else
				{
					action = () =>
					{
						UserDataStorage.ActivateSkin(result);
						monster.ApplyPlayerSkin();
					};
				}
			}
			else
			{
				if (UserDataStorage.GetResourceCount(cachedSkins[result].priceResource) >= cachedSkins[result].recourceCount)
				{
					action = () =>
					{
						SoundManager.Play("int_buy", false, 1000);
						SoundManager.Play("int_get_chest", false, 1000);
						UserDataStorage.BuySkin(cachedSkins[result]);
						UserDataStorage.ActivateSkin(result);
						monster.ApplyPlayerSkin();
					};
				}
				else
				{
					NoMoneyWindow.ShowNoMoneyWindow(cachedSkins[result].priceResource, cachedSkins[result].recourceCount - UserDataStorage.GetResourceCount(cachedSkins[result].priceResource));
				}
			}

			// Saving, refreshing both windows and playing the effect happen only after a completed
			// apply or purchase. The default skin uses the capture-success effect.
			if (action != null)
			{
				action();

				UserDataStorage.SaveCurrentUserData();
				MonsterCompareWindow.ReinitMonster(monster);
				WindowScriptCore<ChooseHeroWindow>.instance.InitState();
				SoundManager.Play("int_summon_suc", false, 1000);
				
				if (result == -1)
				WindowScriptCore<ChooseHeroWindow>.instance.ShowEffect(SkillEffect.EffectType.CAPTURE_SUCSESS);
				else
				WindowScriptCore<ChooseHeroWindow>.instance.ShowEffect(cachedSkins[result].effectType);
			}

			bougntSkins = UserDataStorage.GetBoughtSkins(monster.monster_id).ConvertAll(x => x.familyId);
		};

		ChooseHeroWindow.LocalizeDelegate localizeName = (int index) =>
		{
			return chooseSkins[index].GetName();
		};

		ChooseHeroWindow.LocalizeDelegate localizeInfo = (int index) =>
		{
			return string.Empty;
		};

		// The label reads "current" for the active skin and shows a plain choose label for owned,
		// default or zero-price skins. Otherwise it shows the price followed by the resource's
		// font sprite.
		ChooseHeroWindow.LocalizeDelegate localizeButton = (int index) =>
		{
			if (index == monster.currentSkin.familyId)
				return Localization.instance.Get("#choose_skin_button_current");
			else if (bougntSkins.Contains(index) || index == -1 || cachedSkins[index].recourceCount <= 0)
				return Localization.instance.Get("#choose_skin_button");
			else
				return cachedSkins[index].recourceCount + UserDataStorage.GetFontSpriteByResourceType(cachedSkins[index].priceResource);
		};

		// The VIP lock is checked before the grade lock, so a skin with both shows only the VIP
		// message.
		ChooseHeroWindow.LocalizeDelegate localizeRestriction = (int index) =>
		{
			if (cachedSkins[index].vipLock > UserDataStorage.vip)
				return Localization.instance.Get("#skin_vip_blocked").Replace("%vip%", Localization.instance.Get("#vip_small_label_" + cachedSkins[index].vipLock));
			else if (cachedSkins[index].lockedGrade > 0)
				return Localization.instance.Get("#skin_grade_blocked").Replace("%grade%", "[grade_" + cachedSkins[index].lockedGrade + "]");
			else return string.Empty;
		};

		// The active skin cannot be re-chosen and the default always can. VIP or grade locks block
		// the rest.
		ChooseHeroWindow.BoolDelegate canBeChoosedCall = (int index) =>
		{
			if (index == monster.currentSkin.familyId)
				return false;
			else if (index == -1)
				return true;
			else if (cachedSkins[index].vipLock > UserDataStorage.vip)
				return false;
			else if (cachedSkins[index].lockedGrade > 0)
				return false;
			return true;
		};

		// The comparison window is depthed while the chooser is open and undepthed only after the
		// closing fade completes.
		Common.VoidDelegate onShowed = () =>
		{
			WindowScriptCore<MonsterCompareWindow>.instance.SetDepthed(true);
		};

		Common.VoidDelegate onClosed = () =>
		{
			Common.VoidDelegate callback = () =>
			{
				WindowManager.HideWindow(ChooseHeroWindow.NAME);
				WindowScriptCore<MonsterCompareWindow>.instance.SetDepthed(false);
			};
			WindowManager.instance.TweenWindowChangeFadeWithDelegate(callback);
		};

		SkinData activeSkin = UserDataStorage.GetActualSkin(monster.monster_id);
		// Preselects the active skin's family, or the default entry -1 when no skin is active.
		int activeSkinFamily = activeSkin == null ? -1 : activeSkin.familyId;

		WindowScriptCore<ChooseHeroWindow>.instance.InitChoosing(chooseSkins, onChoosed, Localization.instance.Get("#choose_your_hero_skin"), localizeName, localizeInfo, localizeButton, localizeRestriction, canBeChoosedCall, activeSkinFamily, onShowed, true, onClosed);
	}

	/// <summary>
	/// Opens the warlord chooser. Starting-army warlords are keyed by negative monster id and are
	/// free; purchasable warlords are keyed by positive monster id. The sign of the key tells the
	/// callbacks which cache to read.
	/// </summary>
	void OnRandomClicked()
	{
		Dictionary<int, MonsterData> monstersToChoose = new Dictionary<int, MonsterData>();
		Dictionary<int, int> armiesCache = new Dictionary<int, int>();
		Dictionary<int, WarlordBuyData> buyCache = new Dictionary<int, WarlordBuyData>();

		int firstOpened = 0;

		foreach (int key in PlayerDataHelper.StartArmies.Keys)
		{
			// Non-positive army keys are skipped.
			if (key <= 0)
				continue;

			MonsterData mon = MonsterDataHelper.GetMonsterDataById(PlayerDataHelper.StartArmies[key].warlordId, true);
			// Walks the evolution chain until the rarity matches the current warlord's or no
			// further step exists, so the offered warlords are shown at a comparable stage.
			while (mon.rarity != _curMonster.rarity && MonsterDataHelper.GetMonsterDataById(mon.next_evolve_step, true) != null)
			{
				mon = MonsterDataHelper.GetMonsterDataById(mon.next_evolve_step, true);
			}

			mon.ApplyPlayerSkin();

			// The preselected entry is the first one added, replaced by any entry matching the
			// current monster.
			if (mon.monster_id == _curMonster.monster_id || firstOpened == 0)
				firstOpened = -mon.monster_id;

			monstersToChoose.Add(-mon.monster_id, mon);
			armiesCache.Add(-mon.monster_id, key);
		}

		foreach (WarlordBuyData buyData in WarlordBuyDataHelper.warlordsToBuy)
		{
			MonsterData mon = MonsterDataHelper.GetMonsterDataById(buyData.monsterId, true);
			while (mon.rarity != _curMonster.rarity && MonsterDataHelper.GetMonsterDataById(mon.next_evolve_step, true) != null)
			{
				mon = MonsterDataHelper.GetMonsterDataById(mon.next_evolve_step, true);
			}
			mon.ApplyPlayerSkin();

			if (mon.monster_id == _curMonster.monster_id || firstOpened == 0)
				firstOpened = mon.monster_id;

			monstersToChoose.Add(mon.monster_id, mon);
			buyCache.Add(mon.monster_id, buyData);
		}

		// Local copy that activateWarlord reassigns, so a second choice in the same window swaps
		// out the warlord activated by the first.
		MonsterData curMon = _curMonster;

		// Moves the current warlord's inborn modifiers and experience onto the chosen one, then
		// puts it in the current one's army place.
		ChooseHeroWindow.ElementChosenDelegate activateWarlord = (int id) =>
		{
			MonsterData monster = monstersToChoose[id];
			monster.Owner = MonsterData.OwnerType.PLAYER;
			monster.ApplyInbornModifiers(curMon.inbornModificator);
			monster.Exp = curMon.Exp;
			monster.CheckForNewLevel();
			UserDataStorage.PlaceMonsterToBackpack(monster);

			// When the current warlord is not in the controller's army list, the swap goes through
			// UserDataStorage army places. Otherwise the controller's list and its display are
			// updated directly.
			if (BackpackUnitsController.instance.armyInBackpack.Find(x => x.real_id == curMon.real_id) == null)
			{
				UserDataStorage.RemoveUnitFromArmyToBackpack(curMon.ArmyPlace, false);
				UserDataStorage.RemoveMonsterFromBackpack(curMon);
				UserDataStorage.PlaceUnitToArmyFromBackpack(curMon.ArmyPlace, monster);
				curMon.GetBackPackMonster().Data = monster;
			}
			else
			{
				UserDataStorage.RemoveMonsterFromBackpack(curMon, true);
				monster.ArmyPlace = curMon.ArmyPlace;
				BackpackUnitsController.instance.armyInBackpack.Remove(curMon);
				BackpackUnitsController.instance.armyInBackpack.Add(monster);
				HeapedMonsterData material = new HeapedMonsterData();
				material.data = monster;
				material.realIds = new List<int> { monster.real_id };
				BackpackUnitsController.instance.ReplaceCurMonster(curMon, material);
				BackpackUnitsController.instance.reInitMonsterPlaces();
			}

			curMon = monster;

			// The stored warlord id now points at the new monster. It starts at full health with
			// set and permanent bonuses recounted.
			UserDataStorage.WarlordRealId = monster.real_id;
			curMon.health = curMon.max_health;
			curMon.RecountSetBonuses();
			curMon.RecountPermanentBonuses();

			MonsterCompareWindow.ReinitMonster(monster);

			WindowScriptCore<ChooseHeroWindow>.instance.InitState();
		};

		// Keys at or below zero are starting warlords and always activate, and bought warlords
		// also activate directly. Others are purchased if the resource covers the price; otherwise
		// the no-money window shows the shortfall as an int.
		ChooseHeroWindow.ElementChosenDelegate onChoosed = (int result) =>
		{
			Common.VoidDelegate action = null;

			bool isPerconalWarlord = result <= 0;

			if (isPerconalWarlord || UserDataStorage.boughtWarlords.Contains(buyCache[result].id))
			{
				action = () => { activateWarlord(result); };
			}
			else
			{
				if (UserDataStorage.GetResourceCount(buyCache[result].resource) >= buyCache[result].price)
				{
					action = () =>
					{
						UserDataStorage.BuyWarlord(buyCache[result]);
						activateWarlord(result);
					};
				}
				else
				{
					NoMoneyWindow.ShowNoMoneyWindow(buyCache[result].resource, (int)(buyCache[result].price - UserDataStorage.GetResourceCount(buyCache[result].resource)));
				}
			}

			if (action != null)
			{
				action();

				UserDataStorage.SaveCurrentUserData();
				WindowScriptCore<MonsterCompareWindow>.instance.SetDepthed(true);
				SoundManager.Play("int_summon_suc", false, 1000);

				if (result <= 0)
					WindowScriptCore<ChooseHeroWindow>.instance.ShowEffect(SkillEffect.EffectType.CAPTURE_SUCSESS);
				else
					WindowScriptCore<ChooseHeroWindow>.instance.ShowEffect(buyCache[result].effect);
			}
		};

		ChooseHeroWindow.LocalizeDelegate localizeName = (int index) =>
		{
			return monstersToChoose[index].GetName();
		};

		ChooseHeroWindow.LocalizeDelegate localizeInfo = (int index) =>
		{
			if (index < 0)
				return Localization.instance.Get("#warlord_descr_" + armiesCache[index]);
			else
				return Localization.instance.Get("#warlord_buy_descr_" + buyCache[index].id);
		};

		// The current warlord is matched under either sign, since it may come from the starting
		// armies (negative key) or the buy list (positive key).
		ChooseHeroWindow.LocalizeDelegate localizeButton = (int index) =>
		{
			if (index == _curMonster.monster_id || index == -_curMonster.monster_id)
				return Localization.instance.Get("#choose_warlord_button_current");
			else if (index <= 0 || UserDataStorage.boughtWarlords.Contains(buyCache[index].id) || buyCache[index].price <= 0)
				return Localization.instance.Get("#choose_warlord_button");
			return buyCache[index].price + UserDataStorage.GetFontSpriteByResourceType(buyCache[index].resource);
		};

		ChooseHeroWindow.LocalizeDelegate localizeRestriction = (int index) =>
		{
			// Starting warlords carry no restriction.
			if (index <= 0) return string.Empty;
			if (buyCache[index].vipLock > UserDataStorage.vip)
				return Localization.instance.Get("#warlord_vip_blocked").Replace("%vip%", Localization.instance.Get("#vip_small_label_" + buyCache[index].vipLock));
			return string.Empty;
		};

		ChooseHeroWindow.BoolDelegate canBeChoosedCall = (int index) =>
		{
			if (index == _curMonster.monster_id || index == -_curMonster.monster_id)
				return false;
			else if (index <= 0)
				return true;
			else if (buyCache[index].vipLock > UserDataStorage.vip)
				return false;
			return true;
		};

		Common.VoidDelegate onShowed = () =>
		{
			WindowScriptCore<MonsterCompareWindow>.instance.SetDepthed(true);
		};

		Common.VoidDelegate onClosed = () =>
		{
			Common.VoidDelegate callback = () =>
			{
				WindowManager.HideWindow(ChooseHeroWindow.NAME);
				WindowScriptCore<MonsterCompareWindow>.instance.SetDepthed(false);
			};
			WindowManager.instance.TweenWindowChangeFadeWithDelegate(callback);
		};

		// Passed to the chooser when the current warlord's rarity reaches the configured downgrade
		// threshold.
		var warlordSale = (int) _curMonster.rarity >= Constants.warlord_downgrade_rarity;

		WindowScriptCore<ChooseHeroWindow>.instance.InitChoosing(monstersToChoose, onChoosed, Localization.instance.Get("#choose_your_hero"), localizeName, localizeInfo, localizeButton, localizeRestriction, canBeChoosedCall, firstOpened, onShowed, true, onClosed, warlordSale);
	}

	/// <summary>
	/// Lists the evolution variants in the order InitMonster set, marking the one that is the
	/// monster's next evolution step.
	/// </summary>
	private void ShowEvolveVariants()
	{
		ResetContent();

		nowhereLabel.text = Localization.instance.Get("#info_menu_no_evolve");
		title.text = Localization.instance.Get("#info_menu_can_be_evolve");

		nowhereLabel.enabled = _evolveVariants.Count == 0;

		for (int i = 0; i < _evolveVariants.Count; i++)
		{
			var _evolveElement = InfoMenuElement.CreateRepresentation(contentDrag.transform, new Vector3(ELEMENTS_X_SHIFT, (1 - i) * ELEMENTS_HEIGHT + ELEMENTS_Y_SHIFT, 0));
			_evolveElement.RescaleToWidth(Initializer.instance.RightScreenPos() + ELEMENTS_WIDTH_SHIFT);
			_evolveElement.InitEvolve(_evolveVariants[i], _evolveVariants[i].monster_id == _curMonster.next_evolve_step, _curMonster.monster_id);

			_elements.Add(_evolveElement);
		}

		RecountCollider();
	}

	/// <summary>
	/// Builds the find list top to bottom: summon lots or the instant-price row, then high-chance
	/// levels, then low-chance levels, then an evolve-to row. elementsCount carries the row index
	/// across the sections so each one starts below the last.
	/// </summary>
	private void ShowFindVariants()
	{
		ResetContent();

		nowhereLabel.text = Localization.instance.Get("#info_menu_nowhere");
		title.text = Localization.instance.Get("#info_menu_can_be_met");

		int elementsCount = 0;

		bool instantBought = _curMonster.instantGetPrice > 0;

		if (!instantBought)
		{
			for (int i = 0; i < _lotsToSummon.Count; i++)
			{
				InfoMenuElement _tempElement = InfoMenuElement.CreateRepresentation(contentDrag.transform, new Vector3(ELEMENTS_X_SHIFT, (1 - i) * ELEMENTS_HEIGHT + ELEMENTS_Y_SHIFT + (0), 0));
				_tempElement.RescaleToWidth(Initializer.instance.RightScreenPos() + ELEMENTS_WIDTH_SHIFT);
				_tempElement.InitSummonLot(_lotsToSummon[i]);

				_elements.Add(_tempElement);

				elementsCount++;
			}
		}
		else
		{
			// Y 195 is the position row 0 would get from the shared formula.
			InfoMenuElement _lotElement = InfoMenuElement.CreateRepresentation(contentDrag.transform, new Vector3(ELEMENTS_X_SHIFT, 195, 0));
			_lotElement.RescaleToWidth(Initializer.instance.RightScreenPos() + ELEMENTS_WIDTH_SHIFT);
			_lotElement.InitInstantGetPrice(_curMonster);
			_elements.Add(_lotElement);

			elementsCount++;
		}

		for (int i = 0; i < _levelsToFindHigh.Count; i++)
		{
			// Example: with two summon lots, the first high-chance level is row 2, at (1 - 2) *
			// 130 + 65 = -65.
			InfoMenuElement _tempElement = InfoMenuElement.CreateRepresentation(contentDrag.transform, new Vector3(ELEMENTS_X_SHIFT, (1 - i - elementsCount) * ELEMENTS_HEIGHT + ELEMENTS_Y_SHIFT, 0));
			_tempElement.RescaleToWidth(Initializer.instance.RightScreenPos() + ELEMENTS_WIDTH_SHIFT);
			_tempElement.InitLocation(_levelsToFindHigh[i], _curMonster, true);

			_elements.Add(_tempElement);
		}

		elementsCount += _levelsToFindHigh.Count;

		for (int i = 0; i < _levelsToFindLow.Count; i++)
		{
			InfoMenuElement _tempElement = InfoMenuElement.CreateRepresentation(contentDrag.transform, new Vector3(ELEMENTS_X_SHIFT, (1 - i - elementsCount) * ELEMENTS_HEIGHT + ELEMENTS_Y_SHIFT, 0));
			_tempElement.RescaleToWidth(Initializer.instance.RightScreenPos() + ELEMENTS_WIDTH_SHIFT);
			_tempElement.InitLocation(_levelsToFindLow[i], _curMonster, false);

			_elements.Add(_tempElement);
		}

		elementsCount += _levelsToFindLow.Count;

		if (_curMonster.CanEvolveTo())
		{
			InfoMenuElement _tempElement = InfoMenuElement.CreateRepresentation(contentDrag.transform, new Vector3(ELEMENTS_X_SHIFT, (1 - elementsCount) * ELEMENTS_HEIGHT + ELEMENTS_Y_SHIFT, 0));
			_tempElement.RescaleToWidth(Initializer.instance.RightScreenPos() + ELEMENTS_WIDTH_SHIFT);

			// Takes the first non-zero value among the first entries of evolve_id_1 to
			// evolve_id_5.
			int evolveToId = _curMonster.evolve_id_1[0];

			if (evolveToId == 0)
				evolveToId = _curMonster.evolve_id_2[0];
			if (evolveToId == 0)
				evolveToId = _curMonster.evolve_id_3[0];
			if (evolveToId == 0)
				evolveToId = _curMonster.evolve_id_4[0];
			if (evolveToId == 0)
				evolveToId = _curMonster.evolve_id_5[0];

			MonsterData evolveTo = MonsterDataHelper.GetMonsterDataById(evolveToId, true);
			_tempElement.InitEvolveTo(evolveTo, _curMonster);

			_elements.Add(_tempElement);

			elementsCount++;
		}

		// The empty-state label shows only when no section has content. The instant-price check
		// short-circuits, so _lotsToSummon is read only when the price is not positive.
		nowhereLabel.enabled = _levelsToFindHigh.Count == 0 && _levelsToFindLow.Count == 0 && !_curMonster.CanEvolveTo() && !(_curMonster.instantGetPrice > 0 || _lotsToSummon.Count > 0);

		RecountCollider();
	}

	/// <summary>
	/// Must run before a list is rebuilt: it hides the other containers, resets the scroll position
	/// and destroys the old rows. The null check skips rows Unity has already destroyed.
	/// </summary>
	private void ResetContent()
	{
		changeContainer.SetActive(false);
		skinContainer.SetActive(false);
		contentDrag.gameObject.SetActive(true);

		contentDrag.KillMomentum();
		contentDrag.MoveToLocalPosition(new Vector3(0f, -18f, 0.8f));

		if (_elements == null)
			_elements = new List<InfoMenuElement>();

		foreach (InfoMenuElement element in _elements)
		{
			if (element != null)
				Destroy(element.gameObject);
		}

		_elements.Clear();
	}

	/// <summary>
	/// Sizes the drag collider to the rows and moves its centre down by half its height, so it
	/// spans from the top downward. For example, 5 rows give height 650 and centre -325. Dragging
	/// is enabled only past three rows.
	/// </summary>
	private void RecountCollider()
	{
		dragCollider.size = new Vector3(dragCollider.size.x, _elements.Count * ELEMENTS_HEIGHT, dragCollider.size.z);
		dragCollider.center = new Vector3(dragCollider.center.x, -dragCollider.size.y / 2f, dragCollider.center.z);

		dragCollider.enabled = _elements.Count > 3;
	}

	private void OnCloseClicked()
	{
		Common.VoidDelegate callback = () =>
		{
			WindowManager.HideWindow(MonsterCompareWindow.NAME);
		};
		WindowManager.instance.TweenWindowChangeFadeWithDelegate(callback);
	}

	private void OnCompareClicked()
	{
		MonsterCompareWindow.SetCompareState();
	}

	/// <summary>
	/// Shows a copy of the monster at its maximum. A monster with no next step (-1) is cloned with
	/// its inborn modifier and bonuses; otherwise the last evolution gets a full mega-evolve
	/// modifier. A non-default skin is carried over by family, then the copy is raised to max
	/// level.
	/// </summary>
	private void OnMaxClicked()
	{
		MonsterData maxLevelCopy = null;

		if (_curMonster.next_evolve_step == -1)
		{
			maxLevelCopy = _curMonster.Clone(true, false);
			maxLevelCopy.tryGetInbornModificator(_curMonster);
			maxLevelCopy.initAdditionalBonuses();
		}
		else
		{
			maxLevelCopy = _curMonster.GetLastEvolveMonster();
			maxLevelCopy.ApplyInbornModifiers(maxLevelCopy.CreateFullMegaEvolveInbornModifier(false, false, false));
		}

		if (_curMonster.currentSkin != _curMonster.defaultSkin)
		{
			maxLevelCopy.ApplySkin(SkinDataHelper.GetSkin(_curMonster.currentSkin.familyId, maxLevelCopy.monster_id));
		}

		maxLevelCopy.ApplyNewLevel(maxLevelCopy.max_level);
		// Set before ShowSecondMonsterInfo, so that call runs with the flag already true.
		WindowScriptCore<MonsterCompareWindow>.instance.isFromMenuCompare = true;
		MonsterCompareWindow.ShowSecondMonsterInfo(maxLevelCopy);
	}

	/// <summary>
	/// Shows only the skin container and hides the list. OnChangeClicked is the counterpart for the
	/// change container.
	/// </summary>
	private void OnSkinCkicked()
	{
		changeContainer.SetActive(false);
		skinContainer.SetActive(true);
		contentDrag.gameObject.SetActive(false);
	}

	private void OnChangeClicked()
	{
		changeContainer.SetActive(true);
		skinContainer.SetActive(false);
		contentDrag.gameObject.SetActive(false);
	}
}
