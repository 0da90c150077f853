using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Server play through the client library (JalviRo.BillingValidator) against the
// game-server stand-in, started in-process on a free loopback port.
public class ServerPlayTests : IDisposable
{
	readonly GameServer.Server server;
	readonly string url, device;

	public ServerPlayTests()
	{
		int port = TestGame.FreePort();
		server = new GameServer.Server(port);
		server.Start();
		url = "http://127.0.0.1:" + port + "/";
		device = "device-" + port;
		TestGame.InitClient(url, device);
	}

	public void Dispose()
	{
		JalviRo.Guilds.Reset();
		JalviRo.BillingValidator.Reset();
		server.Stop();
		EngineHost.Reset();
	}

	[Fact]
	public void PurchaseReceiptEndsUnpaid()
	{
		JalviRo.BillingValidator.Init(url);
		JalviRo.GSErrorDescription checkedReceipt = null;
		string transaction = "none";
		JalviRo.BillingValidator.Instance.CheckGoogleReceiptReceived += (e, id) => { checkedReceipt = e; transaction = id; };

		JalviRo.BillingValidator.Instance.CheckGoogleReciept("com.example.game", "gems_pack_1", MyUtil.EncodeTo64("signature") + "|" + MyUtil.EncodeTo64("{\"orderId\":\"1\"}"));
		TestGame.RunUntilAnswered(() => checkedReceipt != null);

		Assert.Equal(JalviRo.ErrorCodes.GoogleReceiptVerificationRequestError, checkedReceipt.ErrorCode);
		Assert.NotEqual("1", transaction);
	}
}

// The monster jobs of a returning player in server play against the game-server stand-in: each
// tells the monster count check its change, so the saves after it are taken and kept.
public class ServerPlayMonsterTests : ServerPlayTest
{
	static void Click(Transform button) { button.GetComponent<ButtonListener>().OnClick(); }

	static Transform Backpack(string path) { return WindowScriptCore<BackPackWindow>.instance.transform.Find(path); }

	// From the army button: a brute fed two brutes, the army's wolf and an imp (both at their top level) evolved into a
	// direwolf (500 gold), two brutes sold (15 gold each); then a summon of the gems lot (30 gems). No monster error
	// window; after a restart the server's profile holds each result and the player info counts them.
	[Fact]
	public void FuseEvolveSaleAndSummonAreKeptByTheServer()
	{
		string data = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		TestGame.StartServer(url, 0, data);
		UserDataStorage.dataobj.levels_completed.AddRange(new[] { MapLevelDataObscured.FirstLevel, MapLevelDataObscured.FuseUnlockLevel, MapLevelDataObscured.EvolveUnlockLevel, MapLevelDataObscured.SellUnlockLevel });
		UserDataStorage.dataobj.level = 3;
		UserDataStorage.dataobj.AddRecipe(6);
		UserDataStorage.Gold = 1000;
		UserDataStorage.GetCurrentArmy().Find(m => m.monster_id == 2).Exp = 100000;
		MonsterTests.Own(4, 100000);
		for (int i = 0; i < 5; i++)
			MonsterTests.Own(5);
		JalviRo.CheckLostAndClonnedMonsters(6); // as a reward's monsters tell the check (UserDataStorage.RewardsAndFriends.cs)
		UserDataStorage.SaveCurrentUserData();
		TestGame.RunUntilAnswered(() => !JalviRo.WaitingForCommitAnswer);
		PlayerPrefs.Save();
		TestGame.StartServer(url, 30, data);
		int gems = UserDataStorage.GetResourceCount(ResourceType.GEMS);
		double gold = UserDataStorage.Gold;

		Click(WindowScriptCore<MapWindow>.instance.transform.Find("ButtonsPanel/ArmyButton"));
		TestGame.Frames(60);
		Click(Backpack("BottomButtonsPanel/FuseStateButton"));
		TestGame.Frames(60);
		MonsterData target = MonsterTests.InBackpack(5).Data;
		for (int i = 0; i < 3; i++)
			IntroAndBattleTests.Tap(MonsterTests.InBackpack(5));
		int revision = JalviRo.Account.Instance.Revision;
		Click(FuseWindow.instance.transform.Find("FuseButton"));
		TestGame.RealFrames(60);
		TestGame.RunUntilAnswered(() => !JalviRo.WaitingForCommitAnswer);
		Assert.True(JalviRo.Account.Instance.Revision > revision); // the fuse's own save was taken
		Click(Backpack("Button_Close"));
		TestGame.RealFrames(60);
		Click(Backpack("BottomButtonsPanel/EvolveStateButton"));
		TestGame.Frames(60);
		MonsterTests.DoubleTap(MonsterTests.InBackpack(2));
		MonsterTests.DoubleTap(MonsterTests.InBackpack(4));
		MonsterTests.PressEvolve();
		Click(Backpack("Button_Close"));
		TestGame.RealFrames(60);
		Click(Backpack("BottomButtonsPanel/SellButton"));
		TestGame.Frames(60);
		for (int i = 0; i < 2; i++)
			IntroAndBattleTests.Tap(BackpackUnitsController.instance.BackPackUnits.Find(p => p.Monster_Pic.gameObject.activeSelf && p.Monster_Pic.Data?.monster_id == 5 && p.Monster_Pic.Data.real_id != target.real_id).Monster_Pic);
		Click(SellWindow.instance.transform.Find("SellButton"));
		TestGame.Frames(60);
		Click(Backpack("Button_Close"));
		TestGame.RealFrames(60);
		ShopWindow.ShowShop(ShopWindow.State.SUMMON, null, 1);
		TestGame.Frames(60);
		Click(SummonWindow.instance.ItemsController.GetTransformOfLotWithId(2).Find("SummonButton"));
		TestGame.RealFrames(60);
		TestGame.RunUntilAnswered(() => !JalviRo.WaitingForCommitAnswer);

		Assert.False(ErrorPictureWindow.HasError() || JalviRo.HasErrorAndForbidToCommit);
		TestGame.AssertNoExceptions();
		int fusedExp = target.Exp;
		MonsterData summoned = UserDataStorage.BackPack_Monsters.OrderBy(m => m.real_id).Last();
		TestGame.StartServer(url, 30, data);
		var owned = UserDataStorage.GetCurrentArmy().Concat(UserDataStorage.BackPack_Monsters).ToList();
		// the start army's knight and archer, the fed brute, the direwolf and the summoned one
		Assert.Equal(new[] { 1, 3, 5, 6, summoned.monster_id }.OrderBy(id => id), owned.Select(m => m.monster_id).OrderBy(id => id));
		Assert.Equal(fusedExp, owned.Single(m => m.real_id == target.real_id).Exp);
		Assert.Contains(owned, m => m.real_id == summoned.real_id);
		Assert.Equal((gems - 30, gold - 500 + 15 + 15), (UserDataStorage.GetResourceCount(ResourceType.GEMS), UserDataStorage.Gold));
		PlayerInfoWindow.initPlayerInfoWindow(JalviRo.GetAccountId(), true); // the team window's info button
		TestGame.RunUntilAnswered(() => !PlayerInfoWindow.WaitingPvPPlayerByAccountId && !PlayerInfoWindow.WaitingPlayerAchievByAccountId);
		Transform achievements = PlayerInfoWindow.instance.transform.Find("Achievements/AchievementsListController");
		Assert.Equal(new[] { "Monsters summoned: 1", "Monsters fused: 1", "Monsters evolved: 1" }, new[] { "UNITSSUMMONED", "UNITSFUSE", "UNITSEVOLVE" }.Select(a => achievements.Find("achieve_" + a + "/Achievement_TF").GetComponent<UILabel>().text));
		TestGame.AssertNoExceptions();
	}
}
