using System;

/// <summary>
/// A friend or friend candidate as the server sends it (friends/get_light_friend_list, and the
/// candidate of an invite): ids, profile, warlord and skins. The int flags read as true only when
/// exactly 1.
/// </summary>
[Serializable]
public class LightFriend
{
	public string ID;
	public string accountID;
	public string name;
	public int level;
	public int lastLoginDays;
	public string user_country;
	public int canUseWarlord;
	public int canSendEnergy;
	public bool canBeAddedToFriends = true;
	public MonsterSaveData warlordMonster;
	public PlayerSkins skins = new PlayerSkins();

	static int fakeCount;

	public string GetSpriteByCountry()
	{
		return AtlasHandler.GetSpriteByCountry(user_country);
	}

	/// <summary>
	/// An offline friend with its own ids, a random level and the first monster as warlord.
	/// </summary>
	public static LightFriend GetFakeFriend()
	{
		return FillFake(new LightFriend());
	}

	protected static T FillFake<T>(T friend) where T : LightFriend
	{
		fakeCount++;
		friend.ID = "fake_friend_" + fakeCount;
		friend.accountID = "fake_account_" + fakeCount;
		friend.name = "Friend " + fakeCount;
		friend.level = UnityEngine.Random.Range(1, 30);
		friend.lastLoginDays = UnityEngine.Random.Range(0, 5);
		friend.user_country = "RU";
		friend.canUseWarlord = 1;
		friend.canSendEnergy = 1;
		friend.warlordMonster = new MonsterSaveData { monster_id = 1 };
		return friend;
	}
}

/// <summary>
/// The full friend record (the current player's own record in the friends list answer, the
/// defender after a PvP match): also counts the player's accepted invites.
/// </summary>
[Serializable]
public class Friend : LightFriend
{
	public int accepted_invites;

	public static new Friend GetFakeFriend()
	{
		return FillFake(new Friend());
	}
}

/// <summary>
/// A friend invitation (incoming or outgoing) as the server sends it.
/// </summary>
[Serializable]
public class FriendInvitationRequest
{
	public string InvitationID;
	public LightFriend friendCandidate;

	static int fakeCount;

	/// <summary>
	/// An offline incoming invitation from a fake candidate.
	/// </summary>
	public static FriendInvitationRequest GetFakeInvitation()
	{
		return GetFake("fake_invite_");
	}

	/// <summary>
	/// An offline outgoing request to a fake candidate.
	/// </summary>
	public static FriendInvitationRequest GetFakeRequest()
	{
		return GetFake("fake_request_");
	}

	static FriendInvitationRequest GetFake(string prefix)
	{
		fakeCount++;
		return new FriendInvitationRequest { InvitationID = prefix + fakeCount, friendCandidate = LightFriend.GetFakeFriend() };
	}
}

/// <summary>
/// How much of the player's resources a friend used (friends/get_resources_usage_stats_by_friends),
/// keyed by the friend's social id.
/// </summary>
[Serializable]
public class FriendUsageStats
{
	public string socialID;
}

/// <summary>
/// The answer to an invite by code (friends/invites create).
/// </summary>
public enum InviteResult
{
	NO,
	INVITE_CREATED,
	ALREADY_IN_FRIENDS,
	ALREADY_HAS_OUTGOING_INVITE,
	ALREADY_HAS_INCOMING_INVITE,
	CANT_FOUND_PLAYER,
	MAX_FRIENDS_REACHED
}
