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
		// as in a new process: no client service up, no other player's invite code in memory
		JalviRo.ResetJalviRo();
		typeof(JalviRo).GetField("_Social_Id", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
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

	/// <summary> Types text into an input as a player does and submits it (TEMPORARY until the engine's UIInput sends its messages). </summary>
	static void Type(UIInput input, string text)
	{
		input.text = "";
		foreach (char ch in text)
		{
			char c = input.validator != null ? input.validator(input.text, ch) : ch;
			if (c != '\0') input.text += c;
			Send(input, input.onInputChangedFunction);
		}
		Send(input, input.functionName);
	}

	static void Send(UIInput input, string method)
	{
		if (input.eventReceiver == null || string.IsNullOrEmpty(method)) return;
		foreach (var mb in input.eventReceiver.GetComponents<MonoBehaviour>())
		{
			var m = mb.GetType().GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
			if (m != null) m.Invoke(mb, m.GetParameters().Length == 0 ? null : new object[] { input.text });
		}
	}

	/// <summary> Player b invites player a by a's invite code (the friends window's redeem button, the code typed and
	/// sent); a accepts the invite in the friends window. </summary>
	void Befriend(string a, string codeOfA, string b)
	{
		Start(b);
		FriendsWindow.ShowFriendsWindow();
		TestGame.Frames(10);
		Click(FriendsWindow.instance.transform.Find("LeftContainer/RedeemButton").gameObject);
		TestGame.Frames(40);
		RedeemWindow redeem = RedeemWindow.instance;
		Assert.True(redeem.isShown);
		Type(redeem.transform.Find("Top/InputContainer/Invite_Input").GetComponent<UIInput>(), codeOfA);
		Click(redeem.transform.Find("Top/InviteButton").gameObject);
		TestGame.RunUntilAnswered(() => PictureWindow.IsInstantiatedAndShown());

		Start(a);
		FriendsWindow.ShowFriendsWindow();
		TestGame.RunUntilAnswered(() => !FriendsWindow.WaitingForFriends && !FriendsWindow.WaitingForInvites && FriendsWindow.instance.FriendController.ElementNum > 0);
		TestGame.Frames(2);
		FriendElement invite = FriendsWindow.instance.FriendController.GetComponentsInChildren<FriendElement>()[0];
		Assert.False(invite.Data.IsFriend);
		Click(invite.transform.Find("AcceptButton").gameObject);
		TestGame.RunUntilAnswered(() => JalviRo.cachedFriends.Count == 1);
		TestGame.Frames(30);
	}

	// A friend added by code: b sends a's invite code from the redeem window, a accepts it in the friends window;
	// each then has the other as a friend.
	[Fact]
	public void FriendAddedByCodeAndAccepted()
	{
		string a = NewPlayer(), b = NewPlayer();
		Returning(a);
		string codeOfA = JalviRo.GetSocialIdFromPlayerPrefs();
		Returning(b);
		string codeOfB = JalviRo.GetSocialIdFromPlayerPrefs();

		Befriend(a, codeOfA, b);
		Assert.Equal(codeOfB, JalviRo.cachedFriends[0].ID);
		Assert.True(FriendsWindow.instance.FriendController.GetComponentsInChildren<FriendElement>()[0].Data.IsFriend);
		TestGame.AssertNoExceptions();

		Start(b);
		FriendsWindow.ShowFriendsWindow();
		TestGame.RunUntilAnswered(() => !FriendsWindow.WaitingForFriends && FriendsWindow.instance.FriendController.ElementNum > 0);
		Assert.Equal(codeOfA, JalviRo.cachedFriends[0].ID);
		Assert.Contains(codeOfA, UserDataStorage.CurFriends_IDs_List);
		TestGame.AssertNoExceptions();
	}
}
