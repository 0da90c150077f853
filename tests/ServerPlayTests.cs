using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

// Server play through the client library (JalviRo.Guilds, JalviRo.BillingValidator) against the
// game-server stand-in, started in-process on a free loopback port.
public class ServerPlayTests : IDisposable
{
	readonly GameServer.Server server;
	readonly string url;

	public ServerPlayTests()
	{
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		server = new GameServer.Server(port);
		server.Start();
		url = "http://127.0.0.1:" + port + "/";
		JalviRo.ClientParams.Reset();
		JalviRo.ClientParams.Init("1.0", "test", "device-" + port, "1", "google_play");
		JalviRo.GSRequest.Reset();
		JalviRo.GSRequest.Init();
		JalviRo.Account.Init("Temp", JalviRo.DataFormat.Json, url + "gs_api/profile/load", url + "gs_api/profile/commit", url + "gs_api/profile/clone", url + "gs_api/profile/check_migrate", url + "gs_api/profile/request_reset");
	}

	public void Dispose()
	{
		JalviRo.Guilds.Reset();
		JalviRo.BillingValidator.Reset();
		server.Stop();
		EngineHost.Reset();
	}

	static void RunUntil(Func<bool> done)
	{
		for (int i = 0; i < 2000 && !done(); i++)
		{
			EngineHost.Step();
			Thread.Sleep(5);
		}
		Assert.True(done());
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
		RunUntil(() => created != null);
		Assert.Equal(JalviRo.ErrorCodes.NoError, created.ErrorCode);

		JalviRo.Guilds.Instance.SearchGuilds(new JalviRo.SearchGuildsParams().SetGuildName("wol").SetGuildsCount(10));
		RunUntil(() => searched != null);
		Assert.Equal(JalviRo.ErrorCodes.NoError, searched.ErrorCode);
		GuildInfoData[] guilds = MyUtil.BytesToObject<GuildInfoData[]>(found, true, true, "guilds");
		Assert.Equal("Wolves", Assert.Single(guilds).name);
	}

	[Fact]
	public void PurchaseReceiptEndsUnpaid()
	{
		JalviRo.BillingValidator.Init(url);
		JalviRo.GSErrorDescription checkedReceipt = null;
		string transaction = "none";
		JalviRo.BillingValidator.Instance.CheckGoogleReceiptReceived += (e, id) => { checkedReceipt = e; transaction = id; };

		JalviRo.BillingValidator.Instance.CheckGoogleReciept("com.example.game", "gems_pack_1", MyUtil.EncodeTo64("signature") + "|" + MyUtil.EncodeTo64("{\"orderId\":\"1\"}"));
		RunUntil(() => checkedReceipt != null);

		Assert.Equal(JalviRo.ErrorCodes.GoogleReceiptVerificationRequestError, checkedReceipt.ErrorCode);
		Assert.NotEqual("1", transaction);
	}
}
