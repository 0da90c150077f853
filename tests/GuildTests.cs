using System;
using System.IO;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

// Guilds in server play: players started through the game's own start against the game-server
// stand-in (in-process on a free loopback port); several players are sequential starts with
// different data folders on one server.
public class GuildTests : IDisposable
{
	readonly GameServer.Server server;
	readonly string url;
	readonly ITestOutputHelper output;

	public GuildTests(ITestOutputHelper output)
	{
		this.output = output;
		int port = TestGame.FreePort();
		server = new GameServer.Server(port);
		server.Start();
		url = "http://127.0.0.1:" + port + "/";
	}

	public void Dispose()
	{
		server.Stop();
		EngineHost.Reset();
	}

	/// <summary>A player who has reached the guilds (rank 10, the guild unlock level played), started
	/// from the start as a returning player; returns the player's data folder.</summary>
	string StartGuildPlayer(string name)
	{
		string data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		TestGame.StartServer(url, 0, data);
		UserDataStorage.dataobj.user_id = name;
		UserDataStorage.dataobj.level = Constants.GUILDS_UNLOCK_RANK;
		UserDataStorage.dataobj.levels_completed.Add(MapLevelDataObscured.FirstLevel);
		UserDataStorage.dataobj.levels_completed.Add(MapLevelDataObscured.GUILDS_UNLOCK_LEVEL);
		UserDataStorage.SaveCurrentUserData();
		RealFrames(100); // the commit's answer
		PlayerPrefs.Save();
		TestGame.StartServer(url, 30, data);
		TestGame.RunUntilAnswered(() => JalviRo.GuildInfoReady());
		return data;
	}

	/// <summary>Frames in real time, for the server's answers.</summary>
	static void RealFrames(int n)
	{
		for (int i = 0; i < n; i++)
		{
			EngineHost.Step();
			System.Threading.Thread.Sleep(5);
		}
	}

	[Fact]
	public void Explore()
	{
		StartGuildPlayer("Alice");
		foreach (var e in TestGame.Exceptions) output.WriteLine(e);
		GuildWindow.ShowGuildWindow();
		TestGame.Frames(60);
		foreach (var e in TestGame.Exceptions) output.WriteLine(e);
		TestGame.AssertNoExceptions();
	}
}
