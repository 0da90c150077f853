using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine and the game's state are static, as in one running game: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Does Unity's part for the tests, as host/ does: points the engine at Resources/ with a fresh
// persistent-data folder, starts the scene's root object and runs frames.
static class TestGame
{
	public static readonly string Repo = FindRepo();

	static string FindRepo()
	{
		for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
			if (Directory.Exists(Path.Combine(d.FullName, "Resources")) && Directory.Exists(Path.Combine(d.FullName, "src")))
				return d.FullName;
		throw new DirectoryNotFoundException("Resources");
	}

	/// <summary>The exceptions the game logged since the engine was made clean (Unity logs them and goes on).</summary>
	public static readonly System.Collections.Generic.List<string> Exceptions = new System.Collections.Generic.List<string>();

	static TestGame()
	{
		Application.logMessageReceived += (condition, stack, type) =>
		{
			if (type == LogType.Exception) Exceptions.Add(condition + "\n" + stack);
		};
		EngineHost.Init(Path.Combine(Repo, "Resources"), Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N")));
		TakeFreshStatics();
	}

	// The game's static state as a new process has it, taken before any test runs and put back before each
	// start, so that no test sees what an earlier one left (a battle midway, a level, a cached answer).
	static readonly System.Collections.Generic.List<(FieldInfo field, object value, object[] contents)> fresh = new System.Collections.Generic.List<(FieldInfo, object, object[])>();

	static System.Collections.Generic.IEnumerable<FieldInfo> GameStatics()
	{
		var types = new System.Collections.Generic.HashSet<Type>();
		foreach (Type t in typeof(Initializer).Assembly.GetTypes())
			for (Type b = t; b != null && b.Assembly == t.Assembly; b = b.BaseType)
				if (!b.ContainsGenericParameters) types.Add(b); // closed generic bases too (WindowScriptCore<X>)
		foreach (Type t in types)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if (!f.IsLiteral) yield return f;
	}

	static object Read(FieldInfo f)
	{
		try { return f.GetValue(null); }
		catch (TargetInvocationException) { return null; } // a type whose initializer fails outside the game
		catch (TypeInitializationException) { return null; }
	}

	static void TakeFreshStatics()
	{
		var fields = new System.Collections.Generic.List<FieldInfo>(GameStatics());
		foreach (FieldInfo f in fields) Read(f); // every initializer runs first (windows register their loaders)
		foreach (FieldInfo f in fields)
		{
			object v = Read(f);
			var contents = v is System.Collections.IDictionary || v is System.Collections.IList && !(v is Array) ? new System.Collections.ArrayList() : null;
			if (v is System.Collections.IDictionary d) foreach (System.Collections.DictionaryEntry e in d) contents.Add(e);
			else if (contents != null) contents.AddRange((System.Collections.IList)v);
			fresh.Add((f, v, contents?.ToArray()));
		}
	}

	static void PutBackFreshStatics()
	{
		foreach (var (field, value, contents) in fresh)
		{
			if (!field.IsInitOnly) field.SetValue(null, value);
			if (value is System.Collections.IDictionary d)
			{
				d.Clear();
				foreach (System.Collections.DictionaryEntry e in contents) d[e.Key] = e.Value;
			}
			else if (contents != null)
			{
				var l = (System.Collections.IList)value;
				l.Clear();
				foreach (object e in contents) l.Add(e);
			}
		}
	}

	/// <summary>A job is done only if no exception was logged on its way.</summary>
	public static void AssertNoExceptions()
	{
		Assert.True(Exceptions.Count == 0, string.Join("\n", Exceptions));
	}

	/// <summary>A clean engine: no objects, PlayerPrefs of the given persistent-data folder (by default a new one).</summary>
	public static void InitEngine(string data = null)
	{
		// a new run: nothing left of the run before it (the game's statics as a new process has them, the
		// tutorial steps shown)
		TutorialListener.instance.ResetTutorials();
		EngineHost.Reset();
		PutBackFreshStatics();
		Exceptions.Clear();
		// the game's own dice (Common.IsChance off Unity's Random) start from the same seed each test, as Unity's do
		typeof(Common).GetField("systemRandom", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, new System.Random(0));
		EngineHost.Init(Path.Combine(Repo, "Resources"), data ?? Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N")));
	}

	public static void RunUntil(Func<bool> done, int maxFrames = 3000)
	{
		for (int i = 0; i < maxFrames && !done(); i++) EngineHost.Step();
		Assert.True(done(), "not reached in " + maxFrames + " frames");
	}

	public static void Frames(int n)
	{
		for (int i = 0; i < n; i++) EngineHost.Step();
	}

	/// <summary>Seeds the engine stand-in's dice (UnityEngine.Random) anew, so the rolls that follow are known.</summary>
	public static void SeedDice(int seed)
	{
		typeof(UnityEngine.Random).GetField("rng", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, new System.Random(seed));
	}

	/// <summary>Starts the game offline from a clean engine, as host/ does, until the profile is in
	/// (from the saved data of an earlier run when its folder is given; then runs the given frames more).</summary>
	public static void StartOffline(int frames = 30, string data = null)
	{
		Start(false, data);
		RunUntil(() => UserDataStorage.User_Loaded);
		Frames(frames);
	}

	/// <summary>Starts the game in server play against the game-server stand-in at url (GS_URL, as a player's
	/// build is pointed at its server), from a clean engine, until the profile is in; then runs the given frames more.</summary>
	public static void StartServer(string url, int frames = 30, string data = null)
	{
		Environment.SetEnvironmentVariable("GS_URL", url);
		Start(true, data);
		RunUntilAnswered(() => UserDataStorage.User_Loaded);
		RealFrames(frames);
	}

	static void Start(bool server, string data)
	{
		InitEngine(data);
		GameSettings.Options.use_server = server;
		new GameObject("Initializer").AddComponent<Initializer>();
	}

	public static int FreePort()
	{
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return port;
	}

	/// <summary>The client library set up as the game sets it up, for a server at url (ends with '/').</summary>
	public static void InitClient(string url, string device)
	{
		JalviRo.ClientParams.Reset();
		JalviRo.ClientParams.Init("1.0", "test", device, "1", "google_play");
		JalviRo.GSRequest.Reset();
		JalviRo.GSRequest.Init();
		JalviRo.Account.Init("Temp", JalviRo.DataFormat.Json, url + "gs_api/profile/load", url + "gs_api/profile/commit", url + "gs_api/profile/clone", url + "gs_api/profile/check_migrate", url + "gs_api/profile/request_reset");
	}

	/// <summary>Runs frames in real time until done (for answers over the network).</summary>
	public static void RunUntilAnswered(Func<bool> done)
	{
		for (int i = 0; i < 2000 && !done(); i++)
		{
			EngineHost.Step();
			System.Threading.Thread.Sleep(5);
		}
		Assert.True(done());
	}

	/// <summary>Presses a window's button at the given path as a player does, if it is there and on.</summary>
	public static void Press(Component window, string button)
	{
		Transform t = window.transform.Find(button);
		if (t != null && t.gameObject.activeInHierarchy) t.GetComponent<ButtonListener>().OnClick();
	}

	/// <summary>The pointer as a player moves it over what the camera shows: pressed at the first world point, moved
	/// through the others and released at the last, a frame each (one point: a tap).</summary>
	public static void Pointer(Camera cam, params Vector3[] path)
	{
		Vector3 o = cam.ScreenToWorldPoint(Vector3.zero), e = cam.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0f));
		for (int i = 0; i <= path.Length; i++)
		{
			Vector3 p = path[Math.Min(i, path.Length - 1)];
			EngineHost.Pointer((p.x - o.x) / (e.x - o.x) * Screen.width, (p.y - o.y) / (e.y - o.y) * Screen.height, i < path.Length);
			EngineHost.Step();
		}
	}

	/// <summary>After a won level: the victory, experience and new-rank windows' buttons, as a player presses them, until
	/// the window that is waited for is shown.</summary>
	public static void PressResultsUntil(Func<bool> shown)
	{
		int n = 0;
		RunUntil(() =>
		{
			if (shown()) return true;
			if (++n % 60 == 0)
			{
				if (LevelCompletedWindow.IsInstantiatedAndShown()) Press(WindowScriptCore<LevelCompletedWindow>.instance, "Victory/OkButton");
				if (ExperienceUpWindow.IsInstantiatedAndShown()) Press(WindowScriptCore<ExperienceUpWindow>.instance, "ContinueButton");
				if (NewLevelWindow.IsInstantiatedAndShown()) Press(WindowScriptCore<NewLevelWindow>.instance, "OkButton");
			}
			return false;
		});
	}

	/// <summary>After a level's end: takes the result windows' buttons (victory, experience, new rank, rewards,
	/// collected items with a dropped set taken and its window closed, captures) as a player does, until the map is back.</summary>
	public static void PressBackToMap()
	{
		int n = 0;
		RunUntil(() =>
		{
			if (++n % 60 == 0)
			{
				if (LevelCompletedWindow.IsInstantiatedAndShown()) Press(WindowScriptCore<LevelCompletedWindow>.instance, "Victory/OkButton");
				if (ExperienceUpWindow.IsInstantiatedAndShown()) Press(WindowScriptCore<ExperienceUpWindow>.instance, "ContinueButton");
				if (NewLevelWindow.IsInstantiatedAndShown()) Press(WindowScriptCore<NewLevelWindow>.instance, "OkButton");
				if (RewardWindow.IsInstantiatedAndShown()) Press(RewardWindow.instance, "Bottom/GetRewardButton");
				if (CollectInfoWindow.IsInstantiatedAndShown()) Press(WindowScriptCore<CollectInfoWindow>.instance, "ContinueButton");
				if (NewSetWindow.IsInstantiatedAndShown()) Press(WindowScriptCore<NewSetWindow>.instance, "OkButton");
				CollectedItem set = CollectInfoWindow.IsInstantiatedAndShown() ? Array.Find(WindowScriptCore<CollectInfoWindow>.instance.GetComponentsInChildren<CollectedItem>(), c => c.ItemType == CollectedItem.Type.SET && !c.collected) : null;
				if (set != null) set.GetComponent<ButtonListener>().OnClick();
				if (CaptureInfoWindow.IsInstantiatedAndShown()) Press(WindowScriptCore<CaptureInfoWindow>.instance, "Bottom/SmallItemButton");
				if (CaptureInfoWindow.IsInstantiatedAndShown()) Press(WindowScriptCore<CaptureInfoWindow>.instance, "BottomRight/NextButton");
			}
			return MapWindow.IsInstantiatedAndShown() && !FieldController.inField;
		}, 3000);
	}

	/// <summary>A returning player offline: a new player's profile (its start army in) with what `had` sets (levels
	/// completed, rank, monsters...), saved, and the game started again on it; then runs the given frames more.
	/// Returns the player's data folder.</summary>
	public static string StartReturning(Action had, int frames = 30)
	{
		StartOffline(0);
		RunUntil(() => UserDataStorage.dataobj.army_monsters.Count > 0);
		had();
		UserDataStorage.SaveCurrentUserData();
		PlayerPrefs.Save();
		string data = Application.persistentDataPath;
		StartOffline(frames, data);
		return data;
	}

	/// <summary>Frames in real time, for the server's answers.</summary>
	public static void RealFrames(int n)
	{
		for (int i = 0; i < n; i++)
		{
			EngineHost.Step();
			System.Threading.Thread.Sleep(5);
		}
	}
}

/// <summary>A test class in server play: the game-server stand-in in-process on a free loopback port; after each
/// test no server client is up and server play is off, as a new run of the game starts.</summary>
public abstract class ServerPlayTest : IDisposable
{
	protected readonly GameServer.Server server;
	protected readonly string url;

	protected ServerPlayTest()
	{
		int port = TestGame.FreePort();
		server = new GameServer.Server(port);
		server.Start();
		url = "http://127.0.0.1:" + port + "/";
	}

	public virtual void Dispose()
	{
		JalviRo.ResetJalviRo();
		GameSettings.Options.use_server = false;
		server.Stop();
		EngineHost.Reset();
	}
}
