using System;
using UnityEngine;
using Xunit;

// Server play through the client library (JalviRo.Guilds, JalviRo.BillingValidator) against the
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
	public void CreatedGuildIsFoundBySearch()
	{
		JalviRo.Guilds.Init(url);
		JalviRo.GSErrorDescription created = null, searched = null;
		byte[] found = null;
		JalviRo.Guilds.Instance.OnCreateGuildReceived += (e, guild) => created = e;
		JalviRo.Guilds.Instance.OnSearchGuildsReceived += (e, count, total, guilds) => { searched = e; found = guilds; };

		JalviRo.Guilds.Instance.CreateGuild("Wolves", "We hunt", "badge_1", true);
		TestGame.RunUntilAnswered(() => created != null);
		Assert.Equal(JalviRo.ErrorCodes.NoError, created.ErrorCode);

		JalviRo.Guilds.Instance.SearchGuilds(new JalviRo.SearchGuildsParams().SetGuildName("wol").SetGuildsCount(10));
		TestGame.RunUntilAnswered(() => searched != null);
		Assert.Equal(JalviRo.ErrorCodes.NoError, searched.ErrorCode);
		GuildInfoData[] guilds = MyUtil.BytesToObject<GuildInfoData[]>(found, true, true, "guilds");
		Assert.Equal("Wolves", Assert.Single(guilds).name);
	}

	[Fact]
	public void GuildFounderIsReadAsItsMasterMember()
	{
		JalviRo.Guilds.Init(url);
		JalviRo.AllGuildInfo = new GuildInfoCashed();
		JalviRo.GSErrorDescription created = null;
		JalviRo.Guilds.Instance.OnCreateGuildReceived += (e, guild) => created = e;
		JalviRo.Guilds.Instance.CreateGuild("Wolves", "We hunt", "badge_1", true);
		TestGame.RunUntilAnswered(() => created != null);

		JalviRo.GetGuildMembers();
		TestGame.RunUntilAnswered(() => JalviRo.AllGuildInfo.GetGuildMembers(false) != null);

		GuildMemberData founder = Assert.Single(JalviRo.AllGuildInfo.GetGuildMembers(false));
		Assert.Equal(PlayerGuildRank.GM, founder.rank);
		Assert.Equal(device, founder.profile_id);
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
