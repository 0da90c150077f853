using System;
using System.IO;
using UnityEngine;
using Xunit;

// Friends, chat, player info, inbox, redeem and settings, each a player's job from the start: offline,
// or in server play against the game-server stand-in (several players are sequential starts with
// their own data folders on one server).
public class SocialTests : IDisposable
{
	readonly GameServer.Server server;
	readonly string url;

	public SocialTests()
	{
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

	static string NewPlayer() { return Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N")); }

	static void Click(GameObject button) { button.GetComponent<ButtonListener>().OnClick(); }

	/// <summary> A start in server play of the player whose data folder is given. </summary>
	void Start(string data, int frames = 60)
	{
		JalviRo.ResetJalviRo(); // as in a new process
		TestGame.StartServer(url, frames, data);
	}

	/// <summary>
	/// A returning player of the given rank in server play: a new player's first start, then the first
	/// levels done and the rank reached as such a player has them, committed; then the start again, on the map.
	/// Returns the player's account id.
	/// </summary>
	string Returning(string data, int rank = 4)
	{
		Start(data, 0);
		UserDataStorage.dataobj.levels_completed.Add(MapLevelDataObscured.FirstLevel);
		UserDataStorage.dataobj.level = rank;
		UserDataStorage.SaveCurrentUserData();
		TestGame.RunUntilAnswered(() => !JalviRo.WaitingForCommitAnswer && JalviRo.GetSocialIdFromPlayerPrefs() != JalviRo.NO_SOCIAL_ID);
		PlayerPrefs.Save();
		Start(data);
		Assert.True(MapWindow.IsInstantiatedAndShown());
		return JalviRo.GetAccountId();
	}

	// Another player's info opened from their account id, as a rival's or member's tap opens it: liked once; the
	// like is kept, and the button is gone when the info is opened again.
	[Fact]
	public void AnotherPlayersInfoIsLikedOnce()
	{
		string a = Returning(NewPlayer());
		string b = NewPlayer();
		Returning(b);

		PlayerInfoWindow.initPlayerInfoWindow(a);
		TestGame.RunUntilAnswered(() => !PlayerInfoWindow.WaitingPvPPlayerByAccountId && !PlayerInfoWindow.WaitingPlayerAchievByAccountId);
		TestGame.Frames(5);
		PlayerInfoWindow info = PlayerInfoWindow.instance;
		GameObject like = info.transform.Find("BottomContainer/LikeButton").gameObject;
		Assert.True(like.activeSelf);
		Click(like);
		UILabel likes = info.transform.Find("TopContainer/AllLikes/like_tf").GetComponent<UILabel>();
		Assert.Equal("1", likes.text);
		TestGame.Frames(30);

		Start(b);
		PlayerInfoWindow.initPlayerInfoWindow(a);
		TestGame.RunUntilAnswered(() => !PlayerInfoWindow.WaitingPvPPlayerByAccountId && !PlayerInfoWindow.WaitingPlayerAchievByAccountId);
		TestGame.Frames(5);
		Assert.False(like.activeSelf);
		Assert.Equal("1", likes.text);
		TestGame.AssertNoExceptions();
	}

	/// <summary> An offline returning player (level 1 done, saved), started again on the map. </summary>
	static string ReturningOffline()
	{
		TestGame.StartOffline(0);
		UserDataStorage.SetLevelCompleted(NewLevelDataHelper.GetLevelData(MapLevelDataObscured.FirstLevel));
		UserDataStorage.SaveCurrentUserData();
		PlayerPrefs.Save();
		string data = Application.persistentDataPath;
		TestGame.StartOffline(60, data);
		return data;
	}

	// The name button of the army screen opens the name window; a new name is typed and accepted, and kept.
	[Fact]
	public void NewNameIsSaved()
	{
		string data = ReturningOffline();
		WindowManager.ShowWindow(TeamPanelWindow.NAME);
		WindowScriptCore<TeamPanelWindow>.instance.SwitchToArmy();
		TestGame.Frames(30);
		Click(BackPackWindow.instance.transform.Find("TopPanel/RightPanel/UnitsInArmy/ChangeNameButton").gameObject);
		TestGame.Frames(10);
		ChangeNameWindow names = ChangeNameWindow.instance;
		Assert.True(names.isShown);
		Click(names.transform.Find("Input/RandomizeButton").gameObject);
		string name = names.transform.Find("Input/InputContainer/Name_Label").GetComponent<UILabel>().text;
		Click(names.transform.Find("Input/AcceptButton").gameObject);
		TestGame.Frames(10);

		Assert.Equal(name, UserDataStorage.UserName);
		TestGame.StartOffline(30, data);
		Assert.Equal(name, UserDataStorage.UserName);
		TestGame.AssertNoExceptions();
	}

	// The top panel's more button opens the settings; sound switched off plays no sound, and stays off.
	[Fact]
	public void SoundSwitchedOffStaysOff()
	{
		string data = ReturningOffline();
		Click(TopPanel.instance.transform.Find("TopLeft/MoreButton").gameObject);
		TestGame.Frames(10);
		MoreWindow more = MoreWindow.instance;
		Click(more.transform.Find("Settings/Sound").gameObject);
		TestGame.Frames(5);
		Assert.False(UserDataStorage.Sound);
		Assert.True(more.transform.Find("Settings/Sound/cross").gameObject.activeSelf);
		SoundManager.Play("int_reward");
		TestGame.Frames(5);
		Assert.Null(GameObject.Find("SOUND_int_reward"));

		TestGame.StartOffline(30, data);
		Assert.False(UserDataStorage.Sound);
		TestGame.AssertNoExceptions();
	}
}
