using System;
using System.IO;
using UnityEngine;
using Xunit;

// Friends, chat, player info, inbox, redeem and settings, each a player's job from the start: offline,
// or in server play against the game-server stand-in (several players are sequential starts with
// their own data folders on one server).
public class SocialTests : ServerPlayTest
{
	static string NewPlayer() { return Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N")); }

	static void Click(GameObject button) { button.GetComponent<ButtonListener>().OnClick(); }

	/// <summary> A start in server play of the player whose data folder is given. </summary>
	void Start(string data, int frames = 60)
	{
		TestGame.StartServer(url, frames, data);
	}

	/// <summary>
	/// A returning player of the given rank in server play: a new player's first start, then the first
	/// levels done and the rank reached as such a player has them, committed; then the start again, on the map.
	/// Returns the player's account id.
	/// </summary>
	string Returning(string data, int rank = 10)
	{
		Start(data, 0);
		foreach (MapLevelDataObscured level in new[] { MapLevelDataObscured.FirstLevel, MapLevelDataObscured.DAILY_BONUS_UNLOCK_LEVEL, MapLevelDataObscured.MapWindowFriendButtonLockLevel, MapLevelDataObscured.FriendWarlordUnlockLevel })
			UserDataStorage.dataobj.levels_completed.Add(level);
		UserDataStorage.dataobj.level = rank;
		UserDataStorage.SaveCurrentUserData();
		// committed: the invite code is asked for after the first commit
		TestGame.RunUntilAnswered(() => !JalviRo.WaitingForCommitAnswer && (JalviRo.GetSocialIdFromPlayerPrefs() ?? JalviRo.NO_SOCIAL_ID) != JalviRo.NO_SOCIAL_ID);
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
		return TestGame.StartReturning(() => UserDataStorage.SetLevelCompleted(NewLevelDataHelper.GetLevelData(MapLevelDataObscured.FirstLevel)), 60);
	}

	// The name button of the army screen (the map's army button) opens the name window; a new name is typed and
	// accepted, and kept.
	[Fact]
	public void NewNameIsSaved()
	{
		string data = ReturningOffline();
		Click(WindowScriptCore<MapWindow>.instance.transform.Find("ButtonsPanel/ArmyButton").gameObject);
		TestGame.Frames(60);
		Click(BackPackWindow.instance.transform.Find("TopPanel/RightPanel/UnitsInArmy/ChangeNameButton").gameObject);
		TestGame.Frames(10);
		ChangeNameWindow names = ChangeNameWindow.instance;
		Assert.True(names.isShown);
		Type(names.transform.Find("Input/InputContainer/Name_Input").GetComponent<UIInput>(), "Hero_7");
		Click(names.transform.Find("Input/AcceptButton").gameObject);
		TestGame.Frames(10);

		Assert.Equal("Hero_7", UserDataStorage.UserName);
		PlayerPrefs.Save(); // as Unity does when the game quits
		TestGame.StartOffline(30, data);
		Assert.Equal("Hero_7", UserDataStorage.UserName);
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

		PlayerPrefs.Save(); // as Unity does when the game quits
		TestGame.StartOffline(30, data);
		Assert.False(UserDataStorage.Sound);
		TestGame.AssertNoExceptions();
	}

	// The settings' e-mail button opens the e-mail window: an address typed without "@" leaves Apply's collider off;
	// with one, it is on and Apply sends it, the game-server stand-in takes it and the settings mark it sent.
	[Fact]
	public void EmailTypedIsSentOnlyWithAnAt()
	{
		Returning(NewPlayer());
		Click(TopPanel.instance.transform.Find("TopLeft/MoreButton").gameObject);
		TestGame.Frames(10);
		Click(MoreWindow.instance.transform.Find("MiddleButtonContainer/EmailContainer/EmailButton").gameObject);
		TestGame.Frames(10);
		EmailWindow window = EmailWindow.instance;
		UIInput input = window.transform.Find("Email_Input").GetComponent<UIInput>();
		BoxCollider apply = window.ApplyBtn.GetComponent<BoxCollider>();
		Click(input.gameObject);
		input.OnInput("player.mail");
		Assert.False(apply.enabled);
		input.OnInput("@home");
		Assert.True(apply.enabled);
		Click(window.ApplyBtn.gameObject);
		TestGame.RunUntilAnswered(() => UserDataStorage.EmailSendToServer);
		TestGame.RealFrames(60);

		Assert.False(EmailWindow.IsInstantiatedAndShown());
		Assert.True(PictureWindow.IsInstantiatedAndShown());
		TestGame.AssertNoExceptions();
	}

	/// <summary> A tap on the input, then the text typed and Enter. </summary>
	static void Type(UIInput input, string text)
	{
		Click(input.gameObject);
		input.OnInput(text + "\n");
	}

	/// <summary> Two returning players a and b with their invite codes, made friends: b invites a by a's code (the
	/// friends window's invite button, the code typed and sent in the invite window), a accepts the invite in the
	/// friends window. </summary>
	(string a, string b, string codeOfA, string codeOfB) Befriend()
	{
		string a = NewPlayer(), b = NewPlayer();
		Returning(a);
		string codeOfA = JalviRo.GetSocialIdFromPlayerPrefs();
		Returning(b);
		string codeOfB = JalviRo.GetSocialIdFromPlayerPrefs();
		FriendsWindow.ShowFriendsWindow();
		TestGame.Frames(10);
		Click(FriendsWindow.instance.transform.Find("LeftContainer/InviteButton").gameObject);
		TestGame.Frames(40);
		InviteMonster invite = InviteFBWindow.instance.inviteMonster;
		Type(invite.input, codeOfA);
		Click(invite.button.gameObject);
		TestGame.RealFrames(60);
		Assert.True(PictureWindow.IsInstantiatedAndShown());

		Start(a);
		FriendsWindow.ShowFriendsWindow();
		TestGame.RunUntilAnswered(() => !FriendsWindow.WaitingForFriends && !FriendsWindow.WaitingForInvites && FriendsWindow.instance.FriendController.ElementNum > 0);
		TestGame.Frames(2);
		FriendElement row = FriendsWindow.instance.FriendController.GetComponentsInChildren<FriendElement>()[0];
		Assert.False(row.Data.IsFriend);
		Click(row.transform.Find("AcceptButton").gameObject);
		TestGame.RunUntilAnswered(() => JalviRo.cachedFriends.Count == 1);
		TestGame.Frames(30);
		return (a, b, codeOfA, codeOfB);
	}

	// A friend added by code: b sends a's invite code from the invite window, a accepts it in the friends window;
	// each then has the other as a friend.
	[Fact]
	public void FriendAddedByCodeAndAccepted()
	{
		var (_, b, codeOfA, codeOfB) = Befriend();
		Assert.Equal(codeOfB, JalviRo.cachedFriends[0].ID);
		Assert.True(FriendsWindow.instance.FriendController.GetComponentsInChildren<FriendElement>()[0].Data.IsFriend);
		TestGame.AssertNoExceptions();

		Start(b);
		FriendsWindow.ShowFriendsWindow();
		TestGame.RunUntilAnswered(() => !FriendsWindow.WaitingForFriends && !FriendsWindow.WaitingForInvites && FriendsWindow.instance.FriendController.ElementNum > 0);
		Assert.Equal(codeOfA, JalviRo.cachedFriends[0].ID);
		Assert.Contains(codeOfA, UserDataStorage.CurFriends_IDs_List);
		Assert.Equal("", FriendsWindow.instance.transform.Find("Center_Info_TF").GetComponent<UILabel>().text);

		// no social friends: the invite window's arrows leave its friends page at the first
		Click(FriendsWindow.instance.transform.Find("LeftContainer/InviteButton").gameObject);
		TestGame.Frames(40);
		Click(InviteFBWindow.instance.RightArrow);
		Click(InviteFBWindow.instance.LeftArrow);
		Assert.Equal(0, InviteFBWindow.instance.ShowPart);
		TestGame.AssertNoExceptions();
	}

	// Two messages typed and sent in the global chat are read back by another player; an empty one is not sent.
	[Fact]
	public void ChatMessagesAreReadBackByAnotherPlayer()
	{
		string a = NewPlayer(), b = NewPlayer();
		Returning(b);
		string accountOfA = Returning(a);
		ChatWindow.showChatWindow();
		TestGame.RunUntilAnswered(() => !ChatWindow.WaitingForPosts());
		ChatWindow chat = ChatWindow.instance;
		Assert.Equal("Write a message...", chat.InputField.defaultText);
		foreach (string message in new[] { "Hello there", "Good luck", "" })
		{
			chat.InputField.selected = true;
			chat.InputField.OnInput(message);
			Click(chat.SendBtn);
			TestGame.Frames((int)(Constants.NEW_POST_WAITE_TIME_INTERVAL * 30) + 10);
		}
		TestGame.AssertNoExceptions();

		Start(b);
		ChatWindow.showChatWindow();
		TestGame.RunUntilAnswered(() => !ChatWindow.WaitingForPosts());
		Assert.Equal(new[] { "Hello there", "Good luck" }, ChatWindow.instance.chatController.Messages_Data.FindAll(m => m.from_profile_id == accountOfA).ConvertAll(m => m.message));
		TestGame.AssertNoExceptions();
	}

	public override void Dispose()
	{
		GameServer.Server.ClockShift = TimeSpan.Zero;
		base.Dispose();
	}

	/// <summary> The daily reward the server has made for the player, taken from its window (as the tournament windows show it). </summary>
	static int TakeDailyReward()
	{
		TestGame.RunUntilAnswered(() => UserDataStorage.HasDailyReward());
		int day = UserDataStorage.GetCurrentDailyReward().count_days;
		DailyRewardWindow.instance.ShowDailyReward(false);
		TestGame.Frames(5);
		Click(DailyRewardWindow.instance.transform.Find("TakeButton").gameObject);
		TestGame.RealFrames(60); // the server's answer to its acceptance
		return day;
	}

	// Day 1's daily reward taken, the next day on the server's clock brings day 2's.
	[Fact]
	public void DailyRewardOfTheNextDayComesOnTheServersNextDay()
	{
		string data = NewPlayer();
		Returning(data);
		double gold = UserDataStorage.Gold;
		Assert.Equal(1, TakeDailyReward());
		Assert.Equal(gold + 100, UserDataStorage.Gold);
		TestGame.AssertNoExceptions();

		GameServer.Server.ClockShift = TimeSpan.FromDays(1);
		Start(data);
		Assert.Equal(2, TakeDailyReward());
		Assert.Equal(gold + 300, UserDataStorage.Gold);
		TestGame.AssertNoExceptions();
	}

	// A friend's energy gift and the monster for the first invite (b invited a) land in the inbox: each taken once
	// from the rewards window, they are gone from the inbox and kept after a restart.
	[Fact]
	public void InboxRewardsAreTakenOnceAndKeptAfterARestart()
	{
		string b = Befriend().b;
		Click(FriendsWindow.instance.transform.Find("FriendContainer/SendAllButton").gameObject);
		TestGame.RealFrames(60);

		Start(b);
		TestGame.RunUntilAnswered(() => UserDataStorage.GetRewardsFromServer().Exists(r => r.type == RemoteRewardType.social));
		float energy = UserDataStorage.Energy;
		Func<int> monsters = () => UserDataStorage.GetCurrentArmy().Count + UserDataStorage.BackPack_Monsters.Count;
		int owned = monsters();
		MapWindow.instance.onRewardsButtonPressed();
		TestGame.Frames(5);
		foreach (RemoteRewardItem row in RewardsWindow.instance.GetComponentsInChildren<RemoteRewardItem>())
		{
			Click(row.transform.Find("AcceptButton").gameObject);
			Click(row.transform.Find("AcceptButton").gameObject);
			TestGame.Frames(30);
		}
		Assert.Equal(energy + 5, UserDataStorage.Energy);
		Assert.Equal(owned + 1, monsters());
		Assert.False(RewardsWindow.instance.isShown);
		TestGame.RealFrames(60);
		TestGame.AssertNoExceptions();

		Start(b);
		TestGame.RealFrames(60);
		Assert.Empty(UserDataStorage.GetRewardsFromServer());
		Assert.Equal(energy + 5, UserDataStorage.Energy);
		Assert.Equal(owned + 1, monsters());
		TestGame.AssertNoExceptions();
	}

	// A friend's warlord borrowed for a level: chosen in the warlord window at the level's start, it fights, the pal
	// points for using it are paid once the server has taken the use, and it leaves the army back on the map. The imp
	// the level leaves to catch is taken in the capture window, and the player's own info counts it.
	[Fact]
	public void FriendsWarlordIsBorrowedWithThePalPointsPaid()
	{
		string b = Befriend().b;
		Start(b);
		TestGame.RunUntilAnswered(() => JalviRo.cachedFriends.Count == 1);
		float pal = UserDataStorage.PallPoints;

		UserDataStorage.SaveUserBeforeLevelStart();
		BattlefieldWindow.ShowBattleWindow(MapLevelDataObscured.SecondLevel);
		TestGame.RunUntilAnswered(() => FriendWarlordWindow.IsInstantiatedAndShown());
		TestGame.Frames(2);
		Click(FriendWarlordWindow.instance.transform.Find("ButtonsContainer/ChooseButton").gameObject);
		TestGame.RunUntil(() => !FriendWarlordWindow.IsInstantiatedAndShown());
		Assert.True(UserDataStorage.HasFriendWarlord);
		BattleTests.Fight();
		TestGame.RunUntilAnswered(() => UserDataStorage.PallPoints != pal);
		TestGame.PressBackToMap();

		Assert.Equal(pal + Constants.PAL_POINTS_PER_USE_FROM, UserDataStorage.PallPoints);
		Assert.False(UserDataStorage.HasFriendWarlord);
		TestGame.RealFrames(60); // the capture's validation, then its commit
		TestGame.RunUntilAnswered(() => !JalviRo.WaitingForCommitAnswer);
		PlayerInfoWindow.initPlayerInfoWindow(JalviRo.GetAccountId(), true); // the team window's info button
		TestGame.RunUntilAnswered(() => !PlayerInfoWindow.WaitingPvPPlayerByAccountId && !PlayerInfoWindow.WaitingPlayerAchievByAccountId);
		Assert.Equal("Monsters captured: 1", PlayerInfoWindow.instance.transform.Find("Achievements/AchievementsListController/achieve_MONSTERSCATCH/Achievement_TF").GetComponent<UILabel>().text);
		TestGame.AssertNoExceptions();
	}

	/// <summary> The redeem window, opened with the friends window's redeem button. </summary>
	static RedeemWindow OpenRedeem()
	{
		FriendsWindow.ShowFriendsWindow();
		TestGame.Frames(10);
		TestGame.Press(FriendsWindow.instance, "LeftContainer/RedeemButton"); // only as the player sees it
		TestGame.Frames(40);
		Assert.True(RedeemWindow.instance.isShown);
		return RedeemWindow.instance;
	}

	/// <summary> A code typed and sent in the redeem window, until the server's answer is in. </summary>
	static void Redeem(RedeemWindow redeem, string code)
	{
		Type(redeem.transform.Find("Top/InputContainer/Invite_Input").GetComponent<UIInput>(), code);
		Click(redeem.transform.Find("Top/InviteButton").gameObject);
		TestGame.RealFrames(60);
	}

	// A unique redeem code gives its gems once: sent again, or by another player, it gives nothing; nor does a wrong code.
	[Fact]
	public void RedeemCodeIsUsedOnceAndAWrongOneGivesNothing()
	{
		Returning(NewPlayer());
		RedeemWindow redeem = OpenRedeem();
		int gems = UserDataStorage.GetResourceCount(ResourceType.GEMS);
		Redeem(redeem, "welcome");
		Assert.Equal(gems + 10, UserDataStorage.GetResourceCount(ResourceType.GEMS));
		Redeem(redeem, "welcome");
		Redeem(redeem, "nosuch");
		Assert.Equal(gems + 10, UserDataStorage.GetResourceCount(ResourceType.GEMS));
		TestGame.AssertNoExceptions();

		Returning(NewPlayer());
		redeem = OpenRedeem();
		gems = UserDataStorage.GetResourceCount(ResourceType.GEMS);
		Redeem(redeem, "welcome");
		Assert.Equal(gems, UserDataStorage.GetResourceCount(ResourceType.GEMS));
		Assert.Contains(UserDataStorage.SentCodes, c => c == "welcome");
		TestGame.AssertNoExceptions();
	}

	// Offline, the friends window lists fake friends and invites; an accepted invite's row becomes a friend's.
	[Fact]
	public void OfflineAcceptedInviteBecomesAFriend()
	{
		ReturningOffline();
		FriendsWindow.ShowFriendsWindow();
		TestGame.Frames(10);
		FriendElementsController list = FriendsWindow.instance.FriendController;
		int friends = JalviRo.cachedFriends.Count, rows = list.ElementNum;
		FriendElement invite = Array.Find(list.GetComponentsInChildren<FriendElement>(), e => !e.Data.IsFriend);
		string candidate = invite.Data.ID;

		Click(invite.transform.Find("AcceptButton").gameObject);
		TestGame.Frames(5);

		Assert.Equal(rows, list.ElementNum);
		Assert.Equal(friends + 1, JalviRo.cachedFriends.Count);
		Assert.True(Array.Find(list.GetComponentsInChildren<FriendElement>(), e => e.Data.ID == candidate).Data.IsFriend);
		TestGame.AssertNoExceptions();
	}
}
