/*
 * Exposes the player's saved state, held in the shared static dataobj, as static properties and
 * helpers of UserDataStorage; most getters read a dataobj field and most setters write one back.
 * Several setters have side effects: resource setters clamp at zero and refresh the map window or
 * broadcast a change, and the Exp setter recounts the level and prepares the new-level window.
 * RecountVip turns accumulated vipPoints into VIP levels and submits their rewards for validation.
 * Timed reduction counters decay through Update methods that step stored timestamps forward
 * against serverNowTime, and the heaped backpack list is rebuilt lazily, with overflow heaps moved
 * to its end.
 */
using System;
using System.Collections.Generic;
using StringExtensions;
using System.Linq;
using UnityEngine;

using CodeStage.AntiCheat.ObscuredTypes;
using Object = UnityEngine.Object;

public partial class UserDataStorage {

	public static float PallPoints {
		get {
			return dataobj.pal_points;
		}
		// The setter works out the change from the old stored value. In the field, that change,
		// positive or negative and truncated to int, is added to the raid counter, while only a
		// gain is added to the achievement tally. Example: stored 10 and set to 14.5 gives a
		// change of 4.5, so both counters grow by 4.
		set {
			if(FieldController.inField)//игрок в поле
			{
				FieldController.instance.pall_points_count += (int) (value - dataobj.pal_points);//увеличиваем кол-во собранных паллом, за этот рейд
			}
			float val = value - dataobj.pal_points;
			if (val > 0) {
				UserDataStorage.achievements.PalPointsGot += (int)val;
			}
			// Written only after both changes are taken from the old value; assigning earlier
			// would make each change zero.
			dataobj.pal_points = value;
			BroadcastResourcesChange();
		}
	}

	public static float Wood {
		get {
			return dataobj.wood;
		}
		set {
            if (value < 0)
            {
                // silent fail to prevent output of the stack trace to japanese players
                UnityEngine.Debug.LogError("Setting Wood to negative value: " + value);
            }
            // A negative input is logged and then clamped, so stored wood stays at 0 or above; the
            // map window is refreshed only when an instance exists.
            dataobj.wood = Math.Max(0, value);
            if (WindowScriptCore<MapWindow>.instance != null)
            {
                WindowScriptCore<MapWindow>.instance.UpdateResourses();
            }

		}
	}

	public static float Stones {
		get {
			return dataobj.stones;
		}
		set {

            if (value < 0) {
                // silent fail to prevent output of the stack trace to japanese players
                UnityEngine.Debug.LogError("Setting Stones to negative value: " + value);
            }
            // Same clamp-and-refresh rule as Wood: a negative value is stored as 0.
            dataobj.stones = Math.Max(0, value);
            if (WindowScriptCore<MapWindow>.instance != null)
            {
                WindowScriptCore<MapWindow>.instance.UpdateResourses();
            }

        }
	}

	public static float holidayResource {
		get {
			// The getter can write state: when the stored holiday id differs from the current one,
			// both the resource and the reduction counter are zeroed and the id is updated. The
			// holidayReduction getter applies the same reset, so whichever is read first does it.
			if(dataobj.holidayId != HolidayDataHelper.curHolidayId)
			{
				dataobj.holidayResource = 0;
				dataobj.holidayReduction = 0;
				dataobj.holidayId = HolidayDataHelper.curHolidayId;
			}
			return dataobj.holidayResource;

		}
		set {
			// The setter does not compare holiday ids, so the reset described above happens on the
			// next read. Negative values are stored as 0.
			dataobj.holidayResource = Mathf.Max(value,0);
			BroadcastResourcesChange ();
		}
	}

	public static float Glory {
		get {
			return dataobj.glory;
		}
		set {
			if (value < 0) {
                // silent fail to prevent output of the stack trace to japanese players
                UnityEngine.Debug.LogError("Setting Glory to negative value: " + value);
            }
			
			dataobj.glory = Math.Max(0, value);
            if (WindowScriptCore<MapWindow>.instance != null)
            {
                WindowScriptCore<MapWindow>.instance.UpdateResourses();
            }

		}
	}

	public static float Exp {
		get {
			return dataobj.exp;
		}
		set {
			// The old level is taken before exp changes, so the window receives both the level
			// before and the level after RecountLevel; a gain of several levels passes the whole
			// jump at once.
			int oldLevel = (int)Level;
			dataobj.exp = value;
			RecountLevel();
			BroadcastResourcesChange();
			WindowScriptCore<NewLevelWindow>.instance.PrepareNewLevelWindow(oldLevel, (int)Level);
		}
	}

	//VIP
	public static int vip
	{
		get
		{
			return dataobj.vip;
		}
	}

	public static int vipPoints
	{
		get
		{
			return dataobj.vipPoints;
		}
		set
		{
			dataobj.vipPoints = value;
            WindowScriptCore<ShopWindow>.instance.bankWindow.VipChanged();
		}
	}

	/// <summary>
	/// Raises dataobj.vip one step at a time while vipPoints reaches the threshold for the next
	/// level, and collects each new level's VipData list for the window. Reward entries are stored
	/// in dataobj.vip_rewards and also copied into a payload that is serialized and passed to
	/// JalviRo.ValidateAction, together with the levels gained. When no level is gained, an empty
	/// list is returned and neither the change hook nor validation runs.
	/// </summary>
	public static List<List<VipData>> RecountVip()
	{
		List<List<VipData>> danniesForWindow = new List<List<VipData>>();

		List<RemoteRewardData> vipRewards = new List<RemoteRewardData>();
		List<int> vipLevels = new List<int>();
		while (vipPoints >= VipDataHelper.GetPointsForNextVip())
		{
			// -1 marks the top level. Any non-negative vipPoints passes the while test against -1,
			// so this break is what stops the loop.
			if(VipDataHelper.GetPointsForNextVip() == -1) //текущий уровень - максимальный
			{
				break;
			}

			dataobj.vip++;
			vipLevels.Add(dataobj.vip);

			//накопили новый уровень вип
			List<VipData> vipPreferences = VipDataHelper.GetVipPreferencesForVip(dataobj.vip);

			//Собираем награды вип
			foreach(VipData vipPt in vipPreferences)
			{
				if(vipPt.effect == VipData.EffectType.Reward)
				{
					foreach(LevelReward reward in vipPt.rewards){
						RemoteRewardData remData = new RemoteRewardData(reward);
						remData.id = "1";
						remData.type = RemoteRewardType.vip;
						remData.subtype = PVPRemoteRewardSubtype.None;
						// Example: a reward of a level 3 entry gets the title
						// "#vip_reward_title_3".
						remData.title = "#vip_reward_title_" + vipPt.level;
						remData.message = "#vip_reward_descr" + vipPt.level;
						UserDataStorage.dataobj.vip_rewards.Add(remData);
					}
					// These copies are built separately from the ones stored in vip_rewards, so
					// the id assignment below affects only the validation payload.
					vipRewards.AddRange(vipPt.rewards.ConvertAll<RemoteRewardData>(x => new RemoteRewardData(x)));
				}
			}

			danniesForWindow.Add(vipPreferences);
		}
		if (vipLevels.Count == 0)
			return danniesForWindow;
		VipDataHelper.RecieveVipChanged ();

		foreach(RemoteRewardData rew in vipRewards) {
			rew.id = "1";
		}
		// The serialization format follows JalviRo.UseJsonFormat().
		string newRemRewXml = vipRewards.ToArray().GetObjectString(JalviRo.UseJsonFormat(), true, true, string.Empty);

		// Validation of ACTION_VIP_REWARDS
		Dictionary<string, object> opts = new Dictionary<string, object>();
		opts.Add("list_rewards_xml_b64", newRemRewXml);
		// Each level gained is listed; going from 2 to 4 sends levels 3 and 4.
		opts.Add("vip", vipLevels.ListToString());

		UserData user_data = dataobj.user_data;

		JalviRo.ValidateAction(ActionType.VipRewards, user_data, opts);

		return danniesForWindow;
	}
	
	public static bool EnoughtDaysLeftForGuildDonate {
		get {
			// The comparison is strict, so the result stays false at the exact moment
			// DONATE_LOCK_DAYS days after joining and becomes true only after it.
			return EnterInNewGuild.AddDays(Constants.DONATE_LOCK_DAYS) < serverNowTime;
		}
	}

	public static bool EnoughtSpendForGuildDonate {
		get {
			// Returns false instead of throwing when no user data is loaded.
			if(dataobj == null)
				return false;
			if(dataobj.user_data == null)
				return false;

			return dataobj.user_data.EnoughtSpendToGuildDonate ();
		}
	}

	public static int holidayReduction {
		get {
			if (dataobj.holidayId != HolidayDataHelper.curHolidayId) {
				dataobj.holidayResource = 0;
				dataobj.holidayReduction = 0;
				dataobj.holidayId = HolidayDataHelper.curHolidayId;
			}
			return dataobj.holidayReduction;

		}
		set {
			dataobj.holidayReduction = value;
		}
	}
	public static int rainbowChanceReduction {
		get {
			return dataobj.rainbowChanceReduction;
		}
		set {
			dataobj.rainbowChanceReduction = value;
		}
	}
	
	public static DateTime lastRainbowReducionTime {
		get {
			return dataobj.lastRainbowReducionTime;
		}
		set {
			dataobj.lastRainbowReducionTime = value;
		}
	}

	public static int eliteChanceReduction {
		get {
			return dataobj.eliteChanceReduction;
		}
		set {
			dataobj.eliteChanceReduction = value;
		}
	}

	public static int thisWeekShieldBought {
		get {
			return dataobj.thisWeekShieldBought;
		}
		set {
			dataobj.thisWeekShieldBought = value;
		}
	}

	public static DateTime lastGuildShieldBought {
		get {
			return dataobj.lastGuildShieldBought;
		}
		set {
			dataobj.lastGuildShieldBought = value;
		}
	}
	
	
	public static DateTime lastEliteReducionTime {
		get {
			return dataobj.lastEliteReducionTime;
		}
		set {
			dataobj.lastEliteReducionTime = value;
		}
	}

	public static DateTime lastHolidayReducionTime {
		get {
			return dataobj.lastHolidayReducionTime;
		}
		set {
			dataobj.lastHolidayReducionTime = value;
		}
	}

	public static DateTime EnterInNewGuild {
		get {
			return dataobj.enterInNewGuild;
		}
		set {
			dataobj.enterInNewGuild = value;
		}
	}

	public static DateTime lastGuildMessageView {
		get {
			return dataobj.lastGuildMessageView;
		}
		set {
			dataobj.lastGuildMessageView = value;
		}
	}

	public static DateTime lastGuildOfficerMessageView {
		get {
			return dataobj.lastGuildOfficerMessageView;
		}
		set {
			dataobj.lastGuildOfficerMessageView = value;
		}
	}

	/// <summary>
	/// Each whole interval that has passed since lastHolidayReducionTime removes one point. The
	/// timestamp moves forward by exactly one interval per step, so partial progress toward the
	/// next step is kept.
	/// </summary>
	public static void UpdateHolidayReduction() {
		// Reading holidayReduction here may first zero it through the holiday-id reset.
		if (holidayReduction == 0)
			return;

		var timeout = HolidayDataHelper.reductionTime;
		// reductionTime is treated as minutes and split into hours and minutes; 90 gives 1 h 30
		// min.
		TimeSpan timeleft = new TimeSpan(timeout / 60, timeout % 60, 0);
		
		// Example: with 2 points, 200 minutes elapsed and a 90-minute interval, two steps run, the
		// counter reaches 0 and 20 minutes carry over. The counter test also ends the loop when
		// the interval is zero.
		while (lastHolidayReducionTime + timeleft < serverNowTime && holidayReduction > 0) {
			lastHolidayReducionTime = lastHolidayReducionTime + timeleft;
			holidayReduction -= 1;
		}
	}
	
	/// <summary>
	/// Decays the elite counter with the same stepping as UpdateHolidayReduction, using
	/// Constants.elite_reduction_timeout minutes per point.
	/// </summary>
	public static void UpdateEliteChanceReduction() {
		if (eliteChanceReduction == 0)
			return;

		var timeout = Constants.elite_reduction_timeout;
		TimeSpan timeleft = new TimeSpan(timeout / 60, timeout % 60, 0);
		
		while (lastEliteReducionTime + timeleft < serverNowTime && eliteChanceReduction > 0) {
			lastEliteReducionTime = lastEliteReducionTime + timeleft;
			eliteChanceReduction -= 1;
		}
	}
	
	/// <summary>
	/// Decays the rainbow counter with the same stepping as UpdateHolidayReduction.
	/// </summary>
	public static void UpdateRainbowChanceReduction() {
		if (rainbowChanceReduction == 0)
			return;

		var timeout = Constants.elite_reduction_timeout;
		TimeSpan timeleft = new TimeSpan(timeout / 60, timeout % 60, 0);
		
		while (lastRainbowReducionTime + timeleft < serverNowTime && rainbowChanceReduction > 0) {
			lastRainbowReducionTime = lastRainbowReducionTime + timeleft;
			rainbowChanceReduction -= 1;
		}
	}
	
	/// <summary>
	/// Levels up repeatedly while exp meets the threshold for level + 1, so one large gain can
	/// raise several levels. Each step clears the cached trial availability and reports the new
	/// level.
	/// </summary>
	public static void RecountLevel ()
	{
		while (Exp >= expForNextLevel())
		{
			trialAvailabilityCached = false;
			dataobj.level += 1;
			Dev2DevScript.InformLevel((int)dataobj.level, true);
		} 
	}
	public static void checkForUpdateAllStats(){

        // Placebo method
    }
	/// <summary>
	/// Rebuilds level-derived state from scratch. Army tiles and max energy go back to their start
	/// values and every user item is locked. Unlocks for levels 1 through Level are then reapplied,
	/// so the result depends only on the current level, which this method leaves unchanged.
	/// Monsters in the backpack and army are also recorded as known.
	/// </summary>
	public static void RecountLevelsAndUnlock() {
		// ConvertAll builds a new list, so later edits to ArmyTiles leave StartTiles untouched.
		dataobj.available_army_tiles = UnlockTilesDataHelper.StartTiles.ConvertAll<ObscuredVector2>(v => (ObscuredVector2) v);
		MaxEnergy = Constants.START_ENERGY;

		var _allUserItems = AllUserItems;
		for (int i = 0; i < _allUserItems.Count; i++) {
			ItemLock(_allUserItems[i]);
		}


		// Exp outside the band for the current level is moved to the integer midpoint of the band.
		// Example: thresholds 100 and 200 give 150.
		if (Exp >= expForNextLevel() || Exp < expForPrevLevel())
			dataobj.exp = (expForPrevLevel () + expForNextLevel ())/2;
		
		for (int i = 1; i <= Level; i++) {
			UnlockItem unlock_item = UnlockItemsHelper.GetUnlockItemForLevel(i, true);
			if (unlock_item != null) {
				// Only item, army-slot and max-energy unlocks are reapplied here.
				if (unlock_item.type == UnlockItem.UnlockType.UNLOCK_ITEM || unlock_item.type == UnlockItem.UnlockType.ARMY_SLOT || unlock_item.type == UnlockItem.UnlockType.MAX_ENERGY) {
					ApplyUnlockItem(unlock_item);
				}
			}
		}

		List<ItemData> itemsToUnlock = new List<ItemData>();
		for (int i = 1; i <= (int)Level; i++) {
			itemsToUnlock.AddRange(ItemsDataHelper.GetUnlockItemInLevel(i));
		}
		for (int i = 0; i < itemsToUnlock.Count; i++) {
			ItemUnlock(itemsToUnlock[i]);
		}
		
		for (int i = 0; i < BackPackMonsters.Count; i++) {
			if (!KnownBackpackMonsters.Contains(BackPackMonsters[i].data.monster_id)
			    && !KnownBackpackMonsters.Contains(BackPackMonsters[i].data.monster_id)) {
				KnownBackpackMonsters.Add(BackPackMonsters[i].data.monster_id);
				// UnitsMet takes the larger value, so it never drops below a previously recorded
				// count.
				achievements.UnitsMet = Math.Max(KnownBackpackMonsters.Count, achievements.UnitsMet);
			}
		}
		
		List<MonsterData> tmplist = GetCurrentArmy ();
		for (int j = 0; j < tmplist.Count; j++) {
			// Set bonuses are recounted for every army monster, whether or not it is new.
			tmplist[j].RecountSetBonuses(false);
			if (!KnownBackpackMonsters.Contains(tmplist[j].monster_id)
			    && !KnownBackpackMonsters.Contains(tmplist[j].monster_id)) {
				KnownBackpackMonsters.Add(tmplist[j].monster_id);
				achievements.UnitsMet = Math.Max(KnownBackpackMonsters.Count, achievements.UnitsMet);
			}
		}
	}

	/// <summary>
	/// Counts individual monsters rather than heaps: each matching heap adds its realIds count, so
	/// heaps of 3 and 2 give 5. With only_elite, only heaps whose inborn modifier is GOLD or
	/// RAINBOW are counted.
	/// </summary>
	public static int GetMonsterCountById(int id, bool only_elite = false) {
		int count = 0;
		
		List<HeapedMonsterData> tmplist = BackPackMonsters.FindAll(x => x.data.monster_id == id);

		if(only_elite)
			tmplist = tmplist.FindAll(x => x.data.inbornModificator != null && (x.data.inbornModificator.modifierType == ModifierType.GOLD || x.data.inbornModificator.modifierType == ModifierType.RAINBOW));

		foreach(HeapedMonsterData md in tmplist)
			count += md.realIds.Count;
		
		return count;
	}

	public static void RecountLostArmy() {
		// Selects army monsters whose place is not among all known tiles; tmplist is a snapshot,
		// so moves below do not change what is walked.
		List<MonsterData> tmplist = GetCurrentArmy().FindAll (x => !UnlockTilesDataHelper.AllTiles.Contains (x.ArmyPlace));
		for (int i = tmplist.Count - 1; i > -1; i--) {
			Debug.Log(tmplist[i].monster_id+" "+tmplist[i].ArmyPlace);
			// Ordinary units go to the backpack. The warlord instead moves onto the first army
			// tile with no monster on it.
			if(!tmplist[i].IsWarlord) RemoveUnitFromArmyToBackpack(tmplist[i].ArmyPlace, true);
			else {
				List<ObscuredVector2> freeTiles = ArmyTiles.FindAll(x => GetArmyMonsterByPlace((Vector2)x) == null);
				if(freeTiles.Count > 0)
					MoveArmyUnit(tmplist[i].ArmyPlace, freeTiles[0]);
				else {
					// When no tile is free, whatever stands on ArmyTiles[0] is sent to the
					// backpack so the warlord can take that tile.
					RemoveUnitFromArmyToBackpack(ArmyTiles[0], true);
					MoveArmyUnit(tmplist[i].ArmyPlace, ArmyTiles[0]);
				}
			}
		}
	}
	public static BoosterBonusData boosterBonuses {
		get {
			return dataobj.boosterBonuses;
		}
		set {
			dataobj.boosterBonuses = value;
		}
	}

	public static BoosterBonusData EnemyRaidBoosterBonuses {
		get {
			// The getter never returns null: a null field, including one set through the setter,
			// is replaced with a new BoosterBonusData.
			if (_EnemyRaidBoosterBonuses == null) {
				_EnemyRaidBoosterBonuses = new BoosterBonusData();
			}
			return _EnemyRaidBoosterBonuses;
		}
		set {
			_EnemyRaidBoosterBonuses = value;
		}
	}

	public static BoosterBonusData BossRaidBoosterBonuses {
		get {
			// Same lazy creation as EnemyRaidBoosterBonuses.
			if (_BossRaidBoosterBonuses == null) {
				_BossRaidBoosterBonuses = new BoosterBonusData();
			}
			return _BossRaidBoosterBonuses;
		}
		set {
			_BossRaidBoosterBonuses = value;
		}
	}

	public static BoosterBonusData TimeBoosterBonuses {
		get {
			// Same lazy creation; BackPackMaxCount reads its BackPackSizeBonus.
			if (_TimeBoosterBonuses == null) {
				_TimeBoosterBonuses = new BoosterBonusData();
			}
			return _TimeBoosterBonuses;
		}
		set {
			_TimeBoosterBonuses = value;
		}
	}
	
	public static UserAchievements achievements {
		get {
			return dataobj.achievements;
		}
		set { 
			dataobj.achievements = value;
		}
	}
	
	public static float Level {
		get { return dataobj.level; }
	}
	
	public static string UserName {
		get { return dataobj.user_id; }
		set {
			dataobj.user_id = value;
			// Renaming commits the attribute fields at once through a partial save.
			SaveCurrentUserData(UserData.GetFieldsForPartialCommit(PartialCommitType.Attributes), false, false);
		}
	}
	
	public static List<string> CurFriends_IDs_List {
		get { return _CurFriends_IDs_List; }
		set { 
			_CurFriends_IDs_List = value;
			if(User_Loaded)
				achievements.FriendsCount = _CurFriends_IDs_List.Count;
		}
	}

	public static int MaxFriendsCount {
		get { return dataobj.max_friends; }
		set {
			// Before the user is loaded, writes are ignored entirely, including the stored value.
			if (User_Loaded){
				achievements.MaxFriendsCount = value;
				dataobj.max_friends = value;
			}
		}
	}
	
	public static int RateGameShowTimes {
		get { return dataobj.rate_game_show_times; }
		set { dataobj.rate_game_show_times = value; }
	}
	
	public static int LastGotDailyBonus {
		get { return dataobj.last_got_daily_bonus; }
		set { dataobj.last_got_daily_bonus = value; }
	}
	
	public static int GetExpForLevel (float _level) {
		// The level is truncated to int before the lookup.
		return MonsterGrowthHelper.GetUserExpForGrowthAndLevel (Constants.USER_GROWTH_ID, (int)_level);
	}
	
	public static int expForNextLevel () {
		// A player at level 5 sits in the band from GetExpForLevel(5) up to GetExpForLevel(6).
		return GetExpForLevel (dataobj.level + 1);
	}
	public static int expForPrevLevel () {
		return GetExpForLevel (dataobj.level);
	}
	
	public static LocationData currentLocation {
		get {
			return _currentLocation;
		}
		set {
			_currentLocation = value;
		}
	}

	public static bool InGuildRaidBossLevel	{
		get {
			// Returns false when no level is active; a level without mapLevel is also logged as an
			// error.
			if (currentLevel == null)
				return false;

			if (currentLevel.mapLevel == null) {
				Debug.LogError("IsGuildRaidBossLevel currentLevel.mapLevel == null");
				return false;
			}

			return currentLevel.mapLevel.IsGuildRaidBossLevel ();
		}
	}

	public static LevelData currentLevel {
		get {
			return _currentLevel;
		}
		set {
			// The four per-level collections are cleared on every assignment, null included. Level
			// info is refreshed only for a non-null level, so after null is set currentLevelInfo
			// keeps the previous value.
			CollectedOnLevelRewards = new List<LevelReward>();
			CollectedAfterLevelRewards = new List<LevelReward>();
			CapturedAfterLevelMonsters = new List<MonsterData>();
			SummonedOnLevelMonsters = new List<MonsterData>();
			_currentLevel = value;
			if (_currentLevel != null) {
				_currentLevelInfo = LevelInfoDataHelper.GetLevelInfoData(currentLevel.mapLevel);
			}
		}
	}

	public static LevelInfoData currentLevelInfo {
		get {
			return _currentLevelInfo;
		}
	}

	public static int WarlordRealId 
	{
		get { 
			return dataobj.warlordRealId; 
		}
		set { 
			// The id is stored before the picture is refreshed, so the update shows the new warlord.
			dataobj.warlordRealId = value; 
			// The picture is refreshed only while the map manager's object is active.
			if(MapManager.instance.gameObject.activeSelf) {
				MapManager.instance.WarloardPictureUpdate();
			}
		}
	}

	public static bool HasWarlordInArmy
	{
		get
		{
			return dataobj.HasWarlordInArmy();	
		}
	}

	public static void addGuidCastleShopItemsBoughtToday(int x){
		dataobj.guidCastleShopItemsBoughtToday.Add(x);
	}

	

	public static List<ObscuredInt> FinishedTutorials {
		get { return dataobj.finished_tutorials; }
		set { dataobj.finished_tutorials = value; }
	}
	public static List<ObscuredInt> LastTrialsGenerated {
		get { return dataobj.last_trial_generated; }
		set { dataobj.last_trial_generated = value; }
	}

	public static List<ObscuredString> SentCodes {
		get { return dataobj.collectedCodes; }
		set { dataobj.collectedCodes = value; }
	}
	
	public static List<ObscuredString> LastGeneratedOpponentIds {
		get {
			// The getter calls CheckLastGeneratedOpponents before returning the list. The setter
			// stamps lastGeneratedOpponentsTime with serverNowTime.
			CheckLastGeneratedOpponents();
			return dataobj.last_generated_opponent_ids;
		}
		set { 
			dataobj.last_generated_opponent_ids = value;
			dataobj.lastGeneratedOpponentsTime = serverNowTime;
		}
	}
	
	public static List<ObscuredVector2> ArmyTiles {
		get { return dataobj.available_army_tiles; }
	}

	public static List<ObscuredVector2> WarlordPlaces
	{
		get { return dataobj.warlord_army_places; }
	}
	
	public static List<ObscuredInt> KnownBackpackMonsters {
		get { return dataobj.known_backpack_monsters; }
	}
	
	public static List<ObscuredInt> completedMapIds {
		get { return dataobj.completedMapDialogs; }
		set { dataobj.completedMapDialogs = value; }
	}
	
	public static List<ObscuredInt> SeenActions {
		get { return dataobj.seen_actions; }
		set { dataobj.seen_actions = value; }
	}

	public static List<ObscuredInt> SeenGuildWars {
		get { return dataobj.seen_guild_wars; }
		set { dataobj.seen_guild_wars = value; }
	}
	
	#region Skins
	private static List<ObscuredInt> boughtSkins
	{
		get
		{
			return dataobj.bought_skins;
		}	
		set { dataobj.bought_skins = value; }
	}
	
	private static List<ObscuredInt> activeSkins
	{
		get
		{
			return dataobj.active_skins;
		}
		set { dataobj.active_skins = value; }
	}
	
	#endregion

	public static List<ObscuredInt> boughtWarlords
	{
		get { return dataobj.bought_warlords; }
		set { dataobj.bought_warlords = value; }
	}
	
	public static GuildCastleResearchSaveDataObscured  guildCastleResearch{
		get { return dataobj.guildCastleResearch; }
		set { dataobj.guildCastleResearch = value; }
	}
	
	public static List<GuildBoostSaveDataObscured> guildCastleBoosts{
		get { return dataobj.guildCastleBoosts; }
		set { dataobj.guildCastleBoosts = value;}
	}
	
	public static List<int> guidCastleShopItemsBoughtToday{
		// Both directions build new lists with ConvertAll, so adding to the returned list stores
		// nothing; use addGuidCastleShopItemsBoughtToday instead.
		get { return dataobj.guidCastleShopItemsBoughtToday.ConvertAll<int>(x=>(int)x);}
		set { dataobj.guidCastleShopItemsBoughtToday = value.ConvertAll<ObscuredInt>(x=>(ObscuredInt)x);}
	}

	public static float GetMaxArmyStrength {
		get { return dataobj.max_army_strength; }
	}

	public static bool GoldVersionWindowShowed {
		get { return dataobj.GoldVersionWindowShowed; }
		set { dataobj.GoldVersionWindowShowed = value; }
	}

	public static bool RateGameWindowShowed {
		get { return dataobj.RateGameWindowShowed; }
		set { dataobj.RateGameWindowShowed = value; }
	}

    public static bool OkInviteWindowShowed
    {
        get { return dataobj.OkInviteWindowShowed; }
        set { dataobj.OkInviteWindowShowed = value; }
    }

    public static bool EmailSendToServer
    {
        get { return dataobj.EmailSendToServer; }
        set { dataobj.EmailSendToServer = value; }
    }

    public static string RateGameWindowShowAfter {
		get { return dataobj.RateGameWindowShowAfter; }
		set { dataobj.RateGameWindowShowAfter = value; }
	}

	public static string KongRealId {
		get { return dataobj.kongRealId; }
		set { dataobj.kongRealId = value; }
	}

	public static string WebPlatformRealId {
		get { return dataobj.webPlatformRealId; }
		set { dataobj.webPlatformRealId = value; }
	}
	
	public static string TodayUsingRedeems {
		get { return dataobj.TodayUsingRedeems; }
		set { dataobj.TodayUsingRedeems = value; }
	}
	
	public static string steamUsedDLC {
		get { return dataobj.steamUsedDLC; }
		set { dataobj.steamUsedDLC = value; }
	}
	
	public static int EliteSeed {
		get { return dataobj.level_seed; }
		private set { dataobj.level_seed = value; }
	}
	
	public static int CatchSeed {
		get { return dataobj.catch_seed; }
		private set { dataobj.catch_seed = value; }
	}
	
	public static int CaptureSeed {
		get { return dataobj.capture_seed; }
		private set { dataobj.capture_seed = value; }
	}
	
	public static float EnemiesStatsCoeff {
		get { return dataobj.enemies_stats_coeff; }
		set { 
			// Values outside the MIN/MAX enemy stats constants are clamped to the nearer bound.
			dataobj.enemies_stats_coeff = Mathf.Clamp(value, Constants.MIN_ENEMY_STATS_COEFF, Constants.MAX_ENEMY_STATS_COEFF);
		}
	}

	public static bool LostLastLevel {
		get { return dataobj.lost_last_level; }
	}
	
	public static int BackPackMaxCount {
		// The stored base excludes the time booster bonus: with a bonus of 5, setting 30 stores 25
		// and reading gives 30. If the bonus changes later, the read value changes with it.
		get { return dataobj.maxReserveCount + (int)TimeBoosterBonuses.BackPackSizeBonus; }
		set { dataobj.maxReserveCount = value - (int)TimeBoosterBonuses.BackPackSizeBonus; } 
	}
	
	public static int GetBackpackEssencePlaces {
		get {
			int places = 0;
			// Each essence kind with a positive amount takes one slot, so the result is between 0
			// and 5.
			if(Essence > 0)
				places++;
			if(EssenceBlue > 0)
				places++;
			if(EssenceGold > 0)
				places++;
			if(EssenceGreen > 0)
				places++;
			if(EssenceRed > 0)
				places++;
			
			return places;
		}
	}
	
	public static int BackPackCount {
		// Counts heaps, chests, essence slots and lucky gems, minus the army units the backpack
		// controller holds. A heap counts once however many monsters it contains.
		get { return BackPackMonsters.Count + BackPackChests.Count + GetBackpackEssencePlaces + (int)LuckyGems - BackpackUnitsController.instance.armyInBackpack.Count; }
	}
	
	public static int BackpackExtraCount {
		// A positive result is the overflow: a count of 32 against a maximum of 30 gives 2.
		get { return BackPackCount - BackPackMaxCount; }
	}
	
	public static List<HeapedMonsterData> BackPackMonsters {
		get { 
			if(_heapedBackPack== null || ShouldRecountBackPack) {
				// The flag is cleared and the list assigned before RecountOverextensionMonsters
				// runs. That method reads BackPackCount, which reads this getter again, and at
				// that point the getter returns the fresh list instead of rebuilding it.
				ShouldRecountBackPack = false;
				
				_heapedBackPack = HeapedMonsterData.GetHeapedMonsterData(dataobj.backpack_monsters);
				RecountOverextensionMonsters();
			}
			return _heapedBackPack;
		}
	}
	
	/// <summary>
	/// Walks the heaps from the end and skips shadow, EVO and Orb heaps. It moves up to
	/// BackpackExtraCount heaps out of the list and records their real ids in overextentionIds,
	/// then appends them back at the end in reverse walk order.
	/// </summary>
	static void RecountOverextensionMonsters() {
		overextentionIds = new List<int>();
		List<HeapedMonsterData> tmp = new List<HeapedMonsterData>();
		// BackpackExtraCount is read once at loop start, before any removal. Example: with an
		// overflow of 2 and heaps [A,B,C,D], D and C are moved and the list becomes [A,B,D,C].
		for (int i = BackpackExtraCount, j = _heapedBackPack.Count - 1; j > -1 && i > 0; j--) {
			if(_heapedBackPack[j].data.IsShadow || _heapedBackPack[j].data.monster_class == MonsterData.Class.EVO || _heapedBackPack[j].data.monster_class == MonsterData.Class.Orb)
				continue;
			foreach(int id in _heapedBackPack[j].realIds)
				overextentionIds.Add(id);
			tmp.Add(_heapedBackPack[j]);
			_heapedBackPack.RemoveAt(j);
			i--;
		}
		foreach(var x in tmp)
			_heapedBackPack.Add(x);
	}
	
	public static List<MonsterData> BackPack_Monsters {
		get {
			return dataobj.backpack_monsters; 
		}
	}

	public static List<RecipeDataObscured> AllKnownRecipes {
		get {
			return dataobj.known_monsters;
		}
	}
	
	public static int ok_close_shown_times {
		get { return dataobj.ok_close_shown_times; }
		set { dataobj.ok_close_shown_times = value; }
	}
	
	public static List<int> KnownMonstersIDs {
		get {
			List<int> ids = new List<int>();
			
			// A new list is built on each read, in the order of known_monsters.
			for (int i = 0; i < dataobj.known_monsters.Count; i++) {
				ids.Add(dataobj.known_monsters[i].monster_id);
			}
			
			return ids;
		}
	}

	public static List<MonsterData> KnownMonsters
	{
		get
		{
			var monsters = new List<MonsterData>();
			for (var i = 0; i < dataobj.known_monsters.Count; i++)
			{
				// Lookups that find no monster return null and are dropped by the FindAll filter
				// below.
				monsters.Add(MonsterDataHelper.GetMonsterDataById(dataobj.known_monsters[i].monster_id, true));
			}
			return monsters.FindAll(x => x != null);
		}
	}

	public static List<HeapedMonsterData> KnownAndCanEvolveMonsters
	{
		get
		{
			var monsters = AllAvailableMonsters();
			List<HeapedMonsterData> canEvolveTo = new List<HeapedMonsterData>();
			foreach(MonsterData md in monsters) {
				// Each evolve variant that can be reached now is added once, as a single-id heap;
				// later duplicates with the same monster_id are skipped by the Find check.
				foreach(MonsterData evlMD in MonsterDataHelper.EvolveVariants[md.monster_id]) {
					MonsterData tmp = evlMD;
					if (canEvolveTo.Find(x => x.data.monster_id == tmp.monster_id) == null && tmp.CanEvolveToNow(null, -1)){
						HeapedMonsterData newMD = new HeapedMonsterData();
						newMD.data = tmp;
						newMD.realIds.Add(tmp.real_id);
						canEvolveTo.Add(newMD);
					}
				}
			}
			return canEvolveTo;
		}
	}

	public static List<HeapedMonsterData> InBackpackAndCanEvolveFrom
	{
		get
		{
			var monsters = new List<HeapedMonsterData>();
			for (var i = 0; i < BackPackMonsters.Count; i++)
			{
				var md = BackPackMonsters[i];
				// BackPackMonsters is read on each iteration, so a pending recount runs at most on
				// the first read.
				bool canEvolveFrom = md.data.CanEvolveFrom();
				if (canEvolveFrom) monsters.Add(md);
			}
			return monsters;
		}
	}
	
	public static bool FinishedTutorialsContains(int tutor_id) {
		// Each stored ObscuredInt is converted to int for the comparison; FindIndex returns -1
		// when no id matches.
		int i = FinishedTutorials.FindIndex(id => (int)id == tutor_id);
		return i != -1;
	}
}
