/// <summary>
/// One row of the friends lists: a friend, or an incoming invite whose candidate is shown.
/// </summary>
public class FriendElementData
{
	public enum FriendType
	{
		FRIEND,
		INCOMING_INVITE
	}

	public FriendType friendType;
	public LightFriend friend;
	public FriendInvitationRequest invite;

	LightFriend Data { get { return friend ?? invite.friendCandidate; } }

	public bool IsFriend { get { return friendType == FriendType.FRIEND; } }

	public string ID { get { return Data.ID; } }

	public string Account_Id { get { return Data.accountID; } }

	public string Name { get { return Data.name; } }

	public int Level { get { return Data.level; } }

	public int LastLoginDays { get { return Data.lastLoginDays; } }

	public int CanUseWarlord { get { return Data.canUseWarlord; } }

	public bool CanAddToFriends { get { return Data.canBeAddedToFriends; } }

	public MonsterSaveDataObscured WarlordMonster { get { return Data.warlordMonster; } }

	public bool CanSendEnergy()
	{
		return IsFriend && friend.canSendEnergy == 1;
	}

	public string GetSpriteByCountry()
	{
		return Data.GetSpriteByCountry();
	}

	/// <summary>
	/// Puts on the monster the first of the friend's active skins that has a variant for it.
	/// </summary>
	public void ApplySkinToMonster(MonsterData monster)
	{
		foreach (int skinId in Data.skins.active)
		{
			SkinData skin = SkinDataHelper.GetSkin(skinId, monster.monster_id);
			if (skin != null)
			{
				monster.ApplySkin(skin);
				return;
			}
		}
	}
}
