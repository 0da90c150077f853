using System;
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
