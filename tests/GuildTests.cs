using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Guilds in server play: players started through the game's own start against the game-server
// stand-in (in-process on a free loopback port); several players are sequential starts with
// different data folders on one server.
public class GuildTests : ServerPlayTest
{
	/// <summary>A player who has reached the guilds (rank 10, the guild unlock level played), started
	/// from the start as a returning player; returns the player's data folder.</summary>
	string StartGuildPlayer(string name)
	{
		string data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		TestGame.StartServer(url, 0, data);
		UserDataStorage.dataobj.user_id = name;
		UserDataStorage.dataobj.level = Constants.GUILDS_UNLOCK_RANK;
		UserDataStorage.dataobj.maxReserveCount = UserDataStorage.GetBackpackMaxCountByRank(Constants.GUILDS_UNLOCK_RANK);
		UserDataStorage.dataobj.levels_completed.Add(MapLevelDataObscured.FirstLevel);
		UserDataStorage.dataobj.levels_completed.Add(MapLevelDataObscured.GUILDS_UNLOCK_LEVEL);
		UserDataStorage.SaveCurrentUserData();
		TestGame.RealFrames(100); // the commit's answer
		PlayerPrefs.Save();
		Restart(data);
		return data;
	}

	/// <summary>The player of that data folder starts the game again, until the guild cache is in.</summary>
	void Restart(string data)
	{
		TestGame.StartServer(url, 30, data);
		TestGame.RunUntilAnswered(() => JalviRo.GuildInfoReady());
	}

	/// <summary>A button a player presses (it must be on screen), and the frames until the next tap.</summary>
	static void Press(Component button)
	{
		Assert.True(button.gameObject.activeInHierarchy, button.name + " is not on screen");
		button.GetComponent<ButtonListener>().OnClick();
		TestGame.RealFrames(10);
	}

	static void Press(Transform parent, string path) { Press(parent.Find(path)); }

	/// <summary>Typing into an input: selected, the text, deselected.</summary>
	static void Type(UIInput input, string text)
	{
		input.selected = true;
		input.text = text;
		input.selected = false;
	}

	/// <summary>The map's guild button.</summary>
	static GuildWindow OpenGuildWindow()
	{
		Press(WindowScriptCore<MapWindow>.instance.transform, "RightButtonContainer/GuildButton");
		TestGame.RealFrames(60);
		Assert.True(WindowScriptCore<GuildWindow>.IsInstantiatedAndShown());
		Assert.False(WindowScriptCore<PictureWindow>.IsInstantiatedAndShown()); // no server error shown on the way
		return WindowScriptCore<GuildWindow>.instance;
	}

	/// <summary>The rows of the guilds tab's list.</summary>
	static GuildElement[] Rows(GuildWindow window)
	{
		return Array.FindAll(window.guildsTab.GetComponentsInChildren<GuildElement>(), e => e.Data != null);
	}

	/// <summary>A member's row in the members tab (its button pressed).</summary>
	static GuildMemberElement MemberRow(GuildWindow window, string name)
	{
		Press(window.guildButtonsPanel.transform, "MembersButton");
		TestGame.RealFrames(60);
		return Array.Find(window.guildMembersTab.GetComponentsInChildren<GuildMemberElement>(), r => r.Data != null && r.Data.player_name == name);
	}

	/// <summary>The guild's names in the guilds tab's list.</summary>
	static string[] ListedGuilds(GuildWindow window)
	{
		return Array.ConvertAll(Rows(window), e => e.Data.name);
	}

	/// <summary>Creating a guild from the guild window's create tab (the player is outside a guild).</summary>
	static void CreateGuild(GuildWindow window, string name)
	{
		Press(window.guildButtonsPanel.transform, "CreateGuildButton");
		TestGame.RealFrames(30);
		GuildEditWindow edit = WindowScriptCore<GuildEditWindow>.instance;
		Type(edit.GuildName_Input, name);
		Press(edit.CreateGuildButton);
		TestGame.RunUntilAnswered(() => JalviRo.AllGuildInfo.PlayerInGuild() && JalviRo.GuildInfoReady());
		TestGame.RealFrames(30);
	}

	/// <summary>A field of the game-server stand-in.</summary>
	object Stand(string field)
	{
		return typeof(GameServer.Server).GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(server);
	}

	/// <summary>The game-server stand-in's handlers by path; a test may replace one.</summary>
	System.Collections.Generic.Dictionary<string, Func<GameServer.Ctx, Newtonsoft.Json.Linq.JToken>> Handlers
	{
		get { return (System.Collections.Generic.Dictionary<string, Func<GameServer.Ctx, Newtonsoft.Json.Linq.JToken>>)Stand("handlers"); }
	}

	[Fact]
	public void PlayersBrowseSearchCreateJoinAndLeaveAGuild()
	{
		string alice = StartGuildPlayer("Alice");
		GuildWindow window = OpenGuildWindow();
		Press(window.guildButtonsPanel.transform, "CreateGuildButton");
		TestGame.RealFrames(30);
		GuildEditWindow edit = WindowScriptCore<GuildEditWindow>.instance;
		Type(edit.GuildName_Input, "");
		Press(edit.CreateGuildButton);
		TestGame.RealFrames(30);
		Assert.False(GuildWaitWindow.WaitingForCreateGuild); // an empty name is refused
		Assert.False(JalviRo.AllGuildInfo.PlayerInGuild());
		Press(edit.CloseButton);
		TestGame.RealFrames(30);
		CreateGuild(window, "Wolves");
		Assert.Equal("Wolves", JalviRo.AllGuildInfo.GetPlayerGuild(false).name);
		Assert.Equal(PlayerGuildRank.GM, JalviRo.AllGuildInfo.GetPlayerGuildRank());
		Assert.Equal("Members: 1/20", window.overviewTab.guildContainer.Members_TF.text); // Guilds.xml's rank-I row
		Assert.Equal("Officers: 0/2", window.overviewTab.guildContainer.Officers_TF.text);
		TestGame.AssertNoExceptions();

		// Bob browses the guilds to join, finds Wolves by name and joins it
		string bob = StartGuildPlayer("Bob");
		window = OpenGuildWindow();
		TestGame.RealFrames(60);
		Assert.Equal(new[] { "Wolves" }, ListedGuilds(window));
		window.guildsTab.transform.Find("SearchInput").GetComponent<UIInput>().text = "wol";
		Press(window.guildsTab.transform, "SearchButton");
		TestGame.RunUntilAnswered(() => !window.guildsTab.WaitingForSearchGuilds);
		TestGame.RealFrames(10);
		Assert.Equal(new[] { "Wolves" }, ListedGuilds(window));
		// a busy server: it answers Bob's guild summary after the requests behind it, the rating's answer lands first
		var handlers = Handlers;
		var summary = handlers["guilds/get_guild_summary"];
		var rating = handlers["guilds/guilds_rating"];
		bool rated = false;
		handlers["guilds/guilds_rating"] = c => { rated = true; return rating(c); };
		handlers["guilds/get_guild_summary"] = c =>
		{
			while (!rated)
				typeof(GameServer.Server).GetMethod("Answer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(server, new object[] { ((System.Net.HttpListener)Stand("listener")).GetContext() });
			System.Threading.Thread.Sleep(100); // a few frames later
			return summary(c);
		};
		Press(Rows(window)[0].JoinButton);
		TestGame.RunUntilAnswered(() => JalviRo.AllGuildInfo.PlayerInGuild() && JalviRo.GuildInfoReady());
		TestGame.RealFrames(30);
		handlers["guilds/get_guild_summary"] = summary;
		handlers["guilds/guilds_rating"] = rating;
		Assert.Equal("Wolves", JalviRo.AllGuildInfo.GetPlayerGuild(false).name);
		Assert.Equal(PlayerGuildRank.MEMBER, JalviRo.AllGuildInfo.GetPlayerGuildRank());
		Press(window.guildButtonsPanel.transform, "GuildsButton"); // the guilds tab, drawn with Bob's guild known
		TestGame.RealFrames(60);
		Assert.Equal(new[] { "Wolves" }, ListedGuilds(window));
		TestGame.AssertNoExceptions();

		// the guild master makes Bob an officer (a plain member has no leave button); Bob leaves
		Restart(alice);
		window = OpenGuildWindow();
		Press(window.guildButtonsPanel.transform, "MembersButton");
		TestGame.RealFrames(60);
		GuildMemberElement bobsRow = Array.Find(window.guildMembersTab.GetComponentsInChildren<GuildMemberElement>(), r => r.Data != null && r.Data.player_name == "Bob");
		Press(bobsRow.PromoteButton);
		TestGame.RunUntilAnswered(() => JalviRo.AllGuildInfo.GetGuildMembers(false).Find(m => m.player_name == "Bob").rank == PlayerGuildRank.OFFICER);
		TestGame.AssertNoExceptions();

		Restart(bob);
		window = OpenGuildWindow();
		Press(window.overviewTab.guildContainer.LeaveGuildButton);
		Press(WindowScriptCore<DecisionWindow>.instance.transform, "YesButton");
		TestGame.RunUntilAnswered(() => !JalviRo.AllGuildInfo.PlayerInGuild() && JalviRo.GuildInfoReady());
		TestGame.RealFrames(60);
		Assert.Equal(new[] { "Wolves" }, ListedGuilds(window)); // back among the guilds to join
		Assert.Equal(1, Rows(window)[0].Data.current_members);
		TestGame.AssertNoExceptions();

		// meanwhile 19 players have joined Wolves: its 20 places are taken and Bob's join is refused
		var aliceMember = ServerRows("members")[0];
		ServerRows("members").AddRange(Enumerable.Range(0, 19).Select(i => (Newtonsoft.Json.Linq.JObject)aliceMember.DeepClone()));
		Press(Rows(window)[0].JoinButton);
		TestGame.RealFrames(60);
		Assert.False(JalviRo.AllGuildInfo.PlayerInGuild());
		Assert.Equal(20, ServerRows("members").Count);
		// the window stays open: each tab draws its cache, then the server's answer (a full Wolves is none to join)
		Press(window.guildButtonsPanel.transform, "GuildsAssortmentButton");
		TestGame.RunUntilAnswered(() => ListedGuilds(window).Length == 0);
		Press(window.guildButtonsPanel.transform, "GuildsRatingButton");
		TestGame.RunUntilAnswered(() => Rows(window).Length == 1 && Rows(window)[0].Data.current_members == 20);
		TestGame.AssertNoExceptions();
	}

	/// <summary>A guild master of Wolves and a member, as sequential players; returns their data folders.</summary>
	(string master, string member) WolvesWithAMember()
	{
		string alice = StartGuildPlayer("Alice");
		CreateGuild(OpenGuildWindow(), "Wolves");
		string bob = StartGuildPlayer("Bob");
		GuildWindow window = OpenGuildWindow();
		Press(Rows(window)[0].JoinButton);
		TestGame.RunUntilAnswered(() => JalviRo.AllGuildInfo.PlayerInGuild() && JalviRo.GuildInfoReady());
		return (alice, bob);
	}

	/// <summary>The messages the overview tab's chat shows.</summary>
	static string[] ShownPosts(GuildWindow window)
	{
		return Array.ConvertAll(Array.FindAll(window.overviewTab.chatController.GetComponentsInChildren<GuildMessageElement>(), e => e.Data != null), e => e.Data.message);
	}

	[Fact]
	public void GuildPostIsReadBackByAnotherMember()
	{
		var (alice, bob) = WolvesWithAMember();
		Restart(alice);
		GuildWindow window = OpenGuildWindow();
		TestGame.RealFrames(30);
		Type(window.overviewTab.InputField, "Hello wolves");
		Press(window.overviewTab.SendMessageButton);
		TestGame.RealFrames(30);
		Assert.Contains("Hello wolves", ShownPosts(window));
		TestGame.AssertNoExceptions();

		Restart(bob);
		window = OpenGuildWindow();
		TestGame.RunUntilAnswered(() => !window.overviewTab.WaitingGuildPosts);
		TestGame.RealFrames(10);
		Assert.Equal(new[] { "Hello wolves" }, ShownPosts(window));
		GuildMessageElement post = Array.Find(window.overviewTab.chatController.GetComponentsInChildren<GuildMessageElement>(), e => e.Data != null);
		Assert.EndsWith(" Alice: Hello wolves", post.Message_TF.text); // its time, sender and text
		TestGame.AssertNoExceptions();

		// the chat's guild tab: Alice's post, then Bob's own, shown at once and brought back by the
		// chat's next refresh of new posts
		Press(window.CloseButton);
		Press(WindowScriptCore<MapWindow>.instance.transform, "RightButtonContainer/ChatButton");
		ChatWindow chat = WindowScriptCore<ChatWindow>.instance;
		Press(chat.GuildBtn);
		TestGame.RunUntilAnswered(() => !ChatWindow.WaitingForPosts());
		Assert.Equal("tab_chosen", chat.GuildBtn.transform.Find("Background").GetComponent<UISprite>().spriteName);
		Assert.Equal("tab_normal", chat.MainBtn.transform.Find("Background").GetComponent<UISprite>().spriteName);
		Assert.Equal(new[] { "Hello wolves" }, chat.chatController.Messages_Data.ConvertAll(m => m.message));
		ChatElement shown = Array.Find(chat.chatController.GetComponentsInChildren<ChatElement>(), e => e.Data != null);
		Assert.StartsWith("Alice ", shown.Nick_TF.text); // the sender, then the time
		Assert.Equal("Hello wolves", shown.Message_TF.text);
		Type(chat.InputField, "Hi Alice");
		Press(chat.SendBtn.transform);
		Assert.Single(chat.chatController.ThisPlayerLocalMessages);
		TestGame.RunUntilAnswered(() => chat.chatController.ThisPlayerLocalMessages.Count == 0);
		Assert.Equal(new[] { "Hello wolves", "Hi Alice" }, chat.chatController.Messages_Data.ConvertAll(m => m.message));
		TestGame.AssertNoExceptions();
	}

	/// <summary>The game-server stand-in's rows of one kind (the state players already have there).</summary>
	System.Collections.Generic.List<Newtonsoft.Json.Linq.JObject> ServerRows(string kind)
	{
		var store = (GameServer.Store)typeof(GameServer.Server).GetField("db", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(server);
		return store[kind];
	}

	/// <summary>On the server: every member joined the guild the given days ago (a player may donate
	/// a day after joining, GuildDonateTab.UserCanDonate).</summary>
	void MembersJoinedDaysAgo(int days)
	{
		foreach (var member in ServerRows("members"))
			member["joinedTime"] = GameServer.Server.UtcNow.AddDays(-days).ToString("yyyy-MM-dd'T'HH:mm:ss");
	}

	/// <summary>The guild statue's shop: the gold lot's buy button, and the buy window's.</summary>
	static GuildShopWindow PressBuyGoldLot()
	{
		GuildShopWindow.ShowShop();
		TestGame.RealFrames(60);
		GuildShopWindow shop = WindowScriptCore<GuildShopWindow>.instance;
		Press(shop.itemsButton);
		GuildShopElement gold = Array.Find(shop.controller.GetComponentsInChildren<GuildShopElement>(), e => e.title.text == Localization.instance.Get("#guild_shop_element_title_1"));
		Press(gold.buyButton.transform);
		Press(WindowScriptCore<BuyItemWindow>.instance.transform, "BuyButton");
		return shop;
	}

	/// <summary>The gold lot bought in the guild statue's shop, the shop closed, its reward arrived.</summary>
	static LevelReward BuyGoldLotInGuildShop()
	{
		GuildInfoData guild = JalviRo.AllGuildInfo.GetPlayerGuild(false);
		GuildShopWindow shop = PressBuyGoldLot();
		// the purchase answered, then the guild's summary that follows it
		TestGame.RunUntilAnswered(() => !JalviRo.WaitingForBuyInGuildShopAnswer && JalviRo.guildBuyCount == 0 && JalviRo.AllGuildInfo.GetPlayerGuild(false) != guild);
		Press(shop.backButton.transform);
		TestGame.RunUntilAnswered(() => UserDataStorage.dataobj.custom_rewards.Count > 0);
		TestGame.RealFrames(30);
		return Assert.Single(UserDataStorage.dataobj.custom_rewards).reward;
	}

	[Fact]
	public void GuildMasterDonatesTheAmountChosenWithTheSlider()
	{
		string alice = StartGuildPlayer("Alice");
		CreateGuild(OpenGuildWindow(), "Wolves");
		// a player who joined two days ago and has spent gems on items (donating needs both)
		MembersJoinedDaysAgo(2);
		UserDataStorage.dataobj.items[0].gemsSpentOnItem = Constants.NEED_SPEND_FOR_GUILD_DONATE;
		UserDataStorage.SaveCurrentUserData();
		TestGame.RealFrames(100);
		Restart(alice);
		int gems = (int)UserDataStorage.Gems;

		GuildWindow window = OpenGuildWindow();
		Press(window.guildButtonsPanel.transform, "DonateButton");
		TestGame.RealFrames(30);
		window.donateTab.slider.sliderValue = 30.5f / (gems + 1000); // dragged to 30 gems (the slider spans the player's gems and 1000)
		Assert.Equal(Localization.instance.Get("#guild_donate_button_label").Replace("%val%", "30"), window.donateTab.valLabel.text);
		Press(window.donateTab.donateButton);
		TestGame.RunUntilAnswered(() => !JalviRo.WaitingForDonateAnswer && !UserDataGuildModule.waitingForDonateCheck);
		TestGame.RealFrames(30);
		Assert.Equal(gems - 30, (int)UserDataStorage.Gems);
		Assert.Equal(30, JalviRo.AllGuildInfo.GetPlayerGuild(false).gems);
		TestGame.AssertNoExceptions();
		Restart(alice);
		Assert.Equal("Influence: 30", MemberRow(OpenGuildWindow(), "Alice").Influence_TF.text); // what her gems brought to the guild's influence
		TestGame.AssertNoExceptions();
	}

	// The guild master has no gems of his own: the guild's gems pay the gold lot, and the next is refused above them.
	[Fact]
	public void GuildMasterBuysWithTheGuildsGemsAndIsRefusedALotAboveThem()
	{
		string alice = StartGuildPlayer("Alice");
		CreateGuild(OpenGuildWindow(), "Wolves");
		ServerRows("guilds")[0]["gems"] = 15; // what the members have donated
		UserDataStorage.Gems = 0;
		UserDataStorage.SaveCurrentUserData();
		TestGame.RealFrames(100);
		Restart(alice);
		OpenGuildWindow();

		LevelReward lot = BuyGoldLotInGuildShop();
		Assert.Equal(LevelReward.RewardType.GOLD, lot.Type);
		Assert.Equal(500, lot.quantity);
		Assert.Equal(5, JalviRo.AllGuildInfo.GetPlayerGuild(false).gems); // the lot's price, 10, from the guild
		Assert.Equal("5", WindowScriptCore<GuildShopWindow>.instance.gemCountLabel.text); // the shop showed what is left
		Assert.Equal(0, (int)UserDataStorage.Gems);
		TestGame.AssertNoExceptions();

		PressBuyGoldLot();
		Assert.True(WindowScriptCore<NoMoneyWindow>.IsInstantiatedAndShown());
		TestGame.RealFrames(30);
		Assert.Single(ServerRows("shop"));
		Assert.Equal(5, (int)ServerRows("guilds")[0]["gems"]);
		TestGame.AssertNoExceptions();
	}

	/// <summary>A building of the guild's sector tapped, the sector reached from the guild window's button (the
	/// window opened from the map if it is not shown) once the guild's castle is in; the rate prompt that server play
	/// puts over the map is closed first.</summary>
	static void TapGuildBuilding(GuildCastleData.guildBuildingType type)
	{
		if (MapManager.instance.MapNowAtSectorType != SectorTypeEnum.GuildSector)
		{
			if (!WindowScriptCore<GuildWindow>.IsInstantiatedAndShown())
				OpenGuildWindow();
			TestGame.RunUntilAnswered(() => JalviRo.AllGuildInfo.GuildCastleInited);
			Press(WindowScriptCore<GuildWindow>.instance.guildButtonsPanel.transform, "GuildSectorButton");
			TestGame.RealFrames(60);
			Assert.Equal(SectorTypeEnum.GuildSector, MapManager.instance.MapNowAtSectorType);
		}
		GuildBuildingOnMap building = MapManager.instance.map_colider.guildBuildings.Find(b => b.curType == type);
		if (RateGameWindow.IsInstantiatedAndShown()) // server play asks a player of this rank to rate the game
		{
			TestGame.Press(WindowScriptCore<RateGameWindow>.instance, "TopRight/CloseBtn");
			TestGame.RealFrames(30);
		}
		MapTests.Tap(building);
		TestGame.RealFrames(30);
	}

	/// <summary>Alice, master of Wolves, a guild that has earned influence in its wars, back at the game;
	/// returns her data folder.</summary>
	string GuildMasterWithInfluence(int influence)
	{
		string alice = StartGuildPlayer("Alice");
		CreateGuild(OpenGuildWindow(), "Wolves");
		ServerRows("guilds")[0]["influence"] = influence;
		Restart(alice);
		return alice;
	}

	[Fact]
	public void GuildMasterUpgradesACastleBuilding()
	{
		string alice = GuildMasterWithInfluence(100);
		TapGuildBuilding(GuildCastleData.guildBuildingType.NONE); // the hall, the castle building
		GuildCastleWindow castle = WindowScriptCore<GuildCastleWindow>.instance;
		GuildCastleBuildingItem boosters = castle.UpgradeItems.curBuildings.Find(b => b.id == 1); // BOOSTERS_ALL, level 0
		System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
		System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("fi-FI"); // a device whose clock reads 13.45.00
		Press(boosters.UpgradeBtn);
		Press(castle.UpgradeFullDescr.UpgradeBtn);
		TestGame.RealFrames(30);
		Assert.Equal(GuildCastleData.guildBuildingType.BOOSTERS_ALL, JalviRo.AllGuildInfo.GuildCastle.upgradedType);
		Assert.Equal(0, JalviRo.AllGuildInfo.GetPlayerGuild(false).influence);
		TestGame.AssertNoExceptions();

		// the upgrade's time (2 s) over, the guild master comes back to the castle and collects it
		TestGame.RunUntilAnswered(() => UserDataStorage.serverNowTime > JalviRo.AllGuildInfo.GuildCastle.upgradedEnd.AddSeconds(1));
		System.Globalization.CultureInfo.CurrentCulture = culture;
		TapGuildBuilding(GuildCastleData.guildBuildingType.NONE);
		Assert.True(castle.EffectsShow.gameObject.activeSelf);
		Press(castle.EffectsShow.transform, "frame");
		TestGame.RealFrames(30);
		Assert.Equal(1, JalviRo.AllGuildInfo.GuildCastle.all);
		Restart(alice);
		OpenGuildWindow();
		TestGame.RunUntilAnswered(() => JalviRo.AllGuildInfo.GuildCastleInited);
		Assert.Equal(1, JalviRo.AllGuildInfo.GuildCastle.all);
		Assert.Equal(GuildCastleData.guildBuildingType.NONE, JalviRo.AllGuildInfo.GuildCastle.upgradedType);
		TestGame.AssertNoExceptions();
		// a newly created guild's castle, like the fake one, has no upgrade running
		foreach (GuildCastleSaveData fresh in new[] { GuildCastleSaveData.CreatedGuildCastleSaveData("Wolves", "", "", 0), GuildCastleSaveData.GetFakeGuildCastleSaveData() })
		{
			Assert.Equal(GuildCastleData.guildBuildingType.NONE, fresh.upgradedType);
			Assert.Equal(new DateTime(), fresh.upgradedEnd);
		}
	}

	/// <summary>The OK of the window that shows a new raid (for the guild master it opens the boss's fight window).</summary>
	static void PressRaidStartOk()
	{
		TestGame.RunUntilAnswered(() => GuildBossRaidStartWindow.IsInstantiatedAndShown());
		GuildBossRaidStartWindow start = WindowScriptCore<GuildBossRaidStartWindow>.instance;
		TestGame.RunUntil(() => start.okButton.activeInHierarchy);
		Press(start.okButton.transform);
		TestGame.RealFrames(60);
	}

	/// <summary>The raid's boss fought from its fight window: the level's boss has the raid's health; until the level's end.</summary>
	static LevelCompletedWindow FightRaidBoss(int health)
	{
		TestGame.RunUntil(() => WindowScriptCore<GuildBossFightWindow>.IsInstantiatedAndShown());
		TestGame.RealFrames(10);
		Press(WindowScriptCore<GuildBossFightWindow>.instance.transform, "FightButton");
		TestGame.RunUntil(() => FieldController.inField && FieldController.instance.EnemyMonsters.Count > 0);
		Assert.Equal(health, Assert.Single(FieldController.instance.EnemyMonsters.OfType<BossMonster>()).health);
		return BattleTests.Fight();
	}

	[Fact]
	public void GuildRaidIsStartedAndItsBossFoughtUntilItFalls()
	{
		var (alice, bob) = WolvesWithAMember();
		ServerRows("guilds")[0]["influence"] = 10;
		Restart(alice);
		TapGuildBuilding(GuildCastleData.guildBuildingType.BOSS_RAID); // no raid runs: the bosses to choose from
		Press(WindowScriptCore<GuildBossWindow>.instance.transform, "ChooseButton"); // the boss of raid 1
		TestGame.RunUntilAnswered(() => JalviRo.AllGuildInfo.GetActiveBossRaid(false) != null && JalviRo.AllGuildInfo.GetActiveBossRaid(false).raidId > 0);
		GuildBossRaidData raid = JalviRo.AllGuildInfo.GetActiveBossRaid(false);
		Assert.Equal(140, raid.bossHp); // its boss monster's health
		Assert.Equal(TimeSpan.FromSeconds(3600), raid.endRaidDate - raid.startRaidDate);
		Assert.Equal(0, (int)ServerRows("guilds")[0]["influence"]);

		// the start window's OK leads the guild master to the raid's boss, fought at once; her army falls first
		PressRaidStartOk();
		Assert.False(FightRaidBoss(140).transform.Find("Victory").gameObject.activeSelf);
		TestGame.RunUntilAnswered(() => (int)ServerRows("raids")[0]["bossHp"] < 140);
		int left = (int)ServerRows("raids")[0]["bossHp"];
		Assert.Equal(140 - left, JalviRo.AllGuildInfo.GetActiveBossRaid(false).damage);
		TestGame.AssertNoExceptions();

		// Bob, whose army has grown to its highest level, opens 1-8's choose level window and closes it, is shown the
		// raid, goes to the raid's building and fights the boss with the health it has left and kills it
		Restart(bob);
		UserDataStorage.dataobj.army_monsters.ForEach(m => m.level = m.max_level);
		double gold = UserDataStorage.Gold;
		TestGame.Press(WindowScriptCore<RateGameWindow>.instance, "TopRight/CloseBtn"); // the rate prompt of his rank
		TestGame.RealFrames(30);
		MapTests.OpenAndCloseChooser(8);
		OpenGuildWindow();
		PressRaidStartOk(); // the raid he has not seen, shown once the guild is in
		TapGuildBuilding(GuildCastleData.guildBuildingType.BOSS_RAID);
		LevelCompletedWindow window = FightRaidBoss(left);
		Assert.True(FieldController.JustWon);
		TestGame.RunUntilAnswered(() => JalviRo.AllGuildInfo.GetActiveBossRaid(false).IsWon);
		Assert.Equal(0, (int)ServerRows("raids")[0]["bossHp"]);
		Assert.Equal(left, JalviRo.AllGuildInfo.GetActiveBossRaid(false).damage);
		Assert.Contains("BOSS_DAMAGE:" + left, window.transform.Find("Victory/Rewards").GetComponentsInChildren<LevelCompletedReward>().Where(c => c.Data != null).Select(c => c.Data.Type + ":" + c.Data.quantity));
		TestGame.PressBackToMap();
		Assert.Equal(gold + 90, UserDataStorage.Gold); // the level's gold rewards, no level contract's
		Assert.Empty(UserDataStorage.completedContracts);
		TestGame.AssertNoExceptions();

		// each fighter back at the game is shown his place (most damage first) with its contribution, and takes the
		// raid's completion rewards from the inbox
		bool bobFirst = left > 140 - left;
		TakeRaidEnd(bob, bobFirst ? 1 : 2, bobFirst ? 10 : 5);
		TakeRaidEnd(alice, bobFirst ? 2 : 1, bobFirst ? 5 : 10);
		Assert.Equal("Raids: 1", MemberRow(OpenGuildWindow(), "Bob").LevelsCompleted_TF.text); // his won raid, as Alice's members tab shows it
	}

	/// <summary>A fighter of the fallen boss starts the game again: the raid's end, shown when the guild window opens,
	/// gives his place and rewards (GuildBossRaids.xml: 100 gold, 10 gems, the place's contribution); after its OK the
	/// inbox's rewards are taken (each accept button pressed twice), once.</summary>
	void TakeRaidEnd(string data, int place, int contribution)
	{
		Restart(data);
		double gold = UserDataStorage.Gold, gems = UserDataStorage.Gems;
		float owned = UserDataStorage.Contribution;
		OpenGuildWindow();
		TestGame.RunUntilAnswered(() => GuildBossEndWindow.IsInstantiatedAndShown());
		VictoryAnimationContainer victory = WindowScriptCore<GuildBossEndWindow>.instance.transform.Find("victoryContainer").GetComponent<VictoryAnimationContainer>();
		Assert.Equal(Localization.instance.Get("#boss_raid_victory_place").Replace("%val%", place.ToString()), victory.Place_TF.text);
		Assert.Equal(new[] { "GOLD:100", "GEMS:10", "CONTRIBUTION:" + contribution }, victory.rewardContainer.GetComponentsInChildren<LevelCompletedReward>().Where(c => c.Data != null).Select(c => c.Data.Type + ":" + c.Data.quantity));
		Press(victory.okButton.transform);
		Press(WindowScriptCore<GuildWindow>.instance.CloseButton);
		MapWindow.instance.onRewardsButtonPressed();
		TestGame.RealFrames(5);
		foreach (RemoteRewardItem row in RewardsWindow.instance.GetComponentsInChildren<RemoteRewardItem>())
		{
			row.transform.Find("AcceptButton").GetComponent<ButtonListener>().OnClick();
			row.transform.Find("AcceptButton").GetComponent<ButtonListener>().OnClick();
			TestGame.RealFrames(30);
		}
		Assert.Equal(gold + 100, UserDataStorage.Gold);
		Assert.Equal(gems + 10, UserDataStorage.Gems);
		Assert.Equal(owned + contribution, UserDataStorage.Contribution);
		TestGame.RunUntilAnswered(() => (int)ServerRows("profiles").Find(p => (string)p["name"] == UserDataStorage.dataobj.user_id)["contribution"] == owned + contribution); // kept with the profile
		TestGame.AssertNoExceptions();
	}

	// The war's match won, what the result window showed is what the server keeps.
	[Fact]
	public void GuildWarAttackReachesItsBattleAndItsWinIsKept()
	{
		StartGuildPlayer("Carol");
		CreateGuild(OpenGuildWindow(), "Bears");
		string alice = StartGuildPlayer("Alice");
		CreateGuild(OpenGuildWindow(), "Wolves");
		Restart(alice);

		// Wolves attack Bears from the guilds' list (the first attack is free)
		GuildWindow window = OpenGuildWindow();
		Press(window.guildButtonsPanel.transform, "GuildsButton");
		TestGame.RealFrames(30);
		Press(Array.Find(Rows(window), r => r.Data.name == "Bears").AttackButton);
		Assert.Equal(Localization.instance.Get("#guild_attack_war_title"), WindowScriptCore<GuildPvPStartWindow>.instance.titleLabel.text);
		TestGame.RunUntilAnswered(() => JalviRo.AllGuildInfo.GuildWarsReady() && JalviRo.AllGuildInfo.GetAttackGuildWars(false).Exists(w => w.id > 0));
		Press(window.guildButtonsPanel.transform, "AttackButton"); // the attack tab, with the new war's enemies
		TestGame.RunUntilAnswered(() => !window.attackTab.WaitingForGuildWars && !window.attackTab.WaitingForEnemyMembers);
		TestGame.RealFrames(30);
		GuildWarData war = JalviRo.AllGuildInfo.GetAttackGuildWars(false)[0];
		Assert.True(war.IsAttackWar());
		Assert.Equal("Bears", war.GetEnemyGuild().name);

		// the war's slot counts its day down with the units of the player's language
		Localization.instance.currentLanguage = Language.Russian;
		UILabel time = window.attackTab.transform.Find("Wars/War_1").GetComponent<WarGuildElement>().Time_TF;
		TestGame.RunUntil(() => time.text.StartsWith("23 ч "));
		Assert.Matches(@"^23 ч \d+ мин$", time.text);
		Localization.instance.currentLanguage = Language.English;
		Assert.Equal("Open slot: attack for 50 guild gems", window.attackTab.transform.Find("Wars/War_2").GetComponent<WarGuildElement>().TopInfo_TF.text);

		// in the attack tab, Carol of Bears is attacked: the war's match starts its battle
		GuildMemberElement carol = Array.Find(window.attackTab.GetComponentsInChildren<GuildMemberElement>(), r => r.Data != null && r.Data.player_name == "Carol");
		// her row shows the strength the match counts (83) and the points a win gives (9)
		Assert.Equal("83", carol.Strength_TF.text);
		Assert.Equal("9", System.Text.RegularExpressions.Regex.Match(carol.Points_TF.text, @"\d+").Value);
		Press(carol.AttackButton);
		Assert.Equal("Getting your battle ready...", WaitForResultWindow.instance.transform.Find("Bottom/Loading_TF").GetComponent<UILabel>().text);
		TestGame.RunUntilAnswered(() => WindowScriptCore<BattlefieldWindow>.IsInstantiatedAndShown());
		TestGame.RealFrames(30);
		Assert.True(FieldController.isMultiplayer);
		Assert.Equal(war.id, JalviRo.AllGuildInfo.GetGuildMatch().guildWarId);
		Assert.Equal(ServerRows("profiles").Find(p => (string)p["name"] == "Carol")["account_id"].ToString(), JalviRo.AllGuildInfo.GetGuildMatch().defencePVPPlayer.account_id);
		TestGame.AssertNoExceptions();

		FieldController.TryShowLevelEnded(true);
		TestGame.RunUntilAnswered(() => LevelCompletedWindow.IsInstantiatedAndShown());
		TestGame.RealFrames(60);
		Transform shown = WindowScriptCore<LevelCompletedWindow>.instance.transform.Find("Victory");
		Assert.Equal("+10", shown.Find("GuildResContainer/Contribution/Count_TF").GetComponent<UILabel>().text);
		Assert.Equal("+10", shown.Find("GuildResContainer/Influence/Count_TF").GetComponent<UILabel>().text);
		LevelReward points = Assert.Single(shown.Find("Rewards").GetComponentsInChildren<LevelCompletedReward>(), c => c.Data != null).Data;
		Assert.Equal(LevelReward.RewardType.GUILD_POINTS, points.Type);
		Assert.Equal(9, points.quantity); // the square root of Carol's army strength (83)
		TestGame.PressBackToMap();
		TestGame.RunUntilAnswered(() => !JalviRo.WaitingForCommitAnswer);
		Restart(alice);
		Assert.Equal(10, UserDataStorage.Contribution);
		Assert.Equal(10, JalviRo.AllGuildInfo.GetPlayerGuild(false).influence);
		Assert.Equal(9, JalviRo.AllGuildInfo.GetPlayerGuild(false).points);
		Assert.Equal("Influence: 10", MemberRow(OpenGuildWindow(), "Alice").Influence_TF.text); // the win's influence, brought by her
		TestGame.AssertNoExceptions();

		// Bears' info is opened while the server is down for maintenance: its wars' answer is an error, the window stops waiting
		Handlers["guilds/get_guild_wars"] = c => throw new GameServer.GsError(503, "maintenance");
		window = WindowScriptCore<GuildWindow>.instance;
		Press(window.guildButtonsPanel.transform, "GuildsButton");
		TestGame.RealFrames(30);
		Press(Array.Find(Rows(window), r => r.Data.name == "Bears").InfoButton);
		TestGame.RunUntilAnswered(() => WindowScriptCore<GuildInfoWindow>.IsInstantiatedAndShown() && !GuildInfoWindow.WaitingForGuildWars);
	}

	// The guild's boosters building is at level 1, the player's research at 0: research is offered,
	// and the level it reaches stays with the player's profile.
	[Fact]
	public void CastleResearchFollowsTheGuildsUpgradeAndStaysWithThePlayer()
	{
		string alice = StartGuildPlayer("Alice");
		CreateGuild(OpenGuildWindow(), "Wolves");
		ServerRows("castles")[0]["all"] = 1; // the guild has upgraded its boosters building
		ServerRows("profiles").Find(p => (string)p["name"] == "Alice")["contribution"] = 10; // and Alice earned contribution
		Restart(alice);

		TapGuildBuilding(GuildCastleData.guildBuildingType.BOOSTERS_ALL); // the research building of the guild's boosters
		GuildCastleResearchWindow research = WindowScriptCore<GuildCastleResearchWindow>.instance;
		Press(research.UpgradeItems.curBuilding.UpgradeBtn);
		Press(research.UpgradeFullDescr.UpgradeBtn);
		TestGame.RunUntilAnswered(() => (int)ServerRows("profiles").Find(p => (string)p["name"] == "Alice")["contribution"] == 0);
		Assert.Equal(GuildCastleData.guildBuildingType.BOOSTERS_ALL, UserDataStorage.guildCastleResearch.ResearchType);

		// its time (2 s) over, the research is collected
		TestGame.RunUntilAnswered(() => UserDataStorage.serverNowTime > UserDataStorage.guildCastleResearch.ResearchStart.AddSeconds(3));
		TapGuildBuilding(GuildCastleData.guildBuildingType.BOOSTERS_ALL);
		Press(research.EffectsShow.transform, "frame");
		TestGame.RealFrames(100);
		Assert.Equal(1, GuildCastleDataHelper.GetBuildingResearchLvlByType(GuildCastleData.guildBuildingType.BOOSTERS_ALL));
		TestGame.AssertNoExceptions();

		Restart(alice);
		Assert.Equal(1, GuildCastleDataHelper.GetBuildingResearchLvlByType(GuildCastleData.guildBuildingType.BOOSTERS_ALL));
		TestGame.AssertNoExceptions();
	}

	// A member (not an officer) pays a shop lot with his own gems; the guild's are not touched.
	[Fact]
	public void GuildMemberPaysTheShopLotWithHisOwnGems()
	{
		var (alice, bob) = WolvesWithAMember();
		Restart(bob);
		int gems = (int)UserDataStorage.Gems;
		OpenGuildWindow();

		LevelReward lot = BuyGoldLotInGuildShop();

		Assert.Equal(LevelReward.RewardType.GOLD, lot.Type);
		Assert.Equal(gems - 10, (int)UserDataStorage.Gems);
		Assert.Equal((gems - 10).ToString(), WindowScriptCore<GuildShopWindow>.instance.gemCountLabel.text); // the shop showed what is left
		Assert.Equal(0, (int)ServerRows("guilds")[0]["gems"]);
		TestGame.AssertNoExceptions();

		// the lot's row in the inbox is titled
		Press(WindowScriptCore<GuildWindow>.instance.CloseButton);
		MapWindow.instance.onRewardsButtonPressed();
		TestGame.RealFrames(5);
		RemoteRewardItem row = Assert.Single(RewardsWindow.instance.GetComponentsInChildren<RemoteRewardItem>());
		Assert.Equal("Guild shop purchase", row.transform.Find("Description/Title_TF").GetComponent<UILabel>().text);
		TestGame.AssertNoExceptions();

		// a second lot the server refuses: the gems it took are given back
		Handlers["guilds/buy_guild_shop_item"] = c => throw new GameServer.GsError(13381135, "no such lot");
		PressBuyGoldLot();
		TestGame.RunUntilAnswered(() => !JalviRo.WaitingForBuyInGuildShopAnswer && JalviRo.guildBuyCount == 0);
		TestGame.RealFrames(10);
		Assert.Equal(gems - 10, (int)UserDataStorage.Gems);
	}
}
