using UnityEngine;

/// <summary>
/// The game's side of Facebook: the signed-in player's friends and invites to them. Nobody is
/// signed in to Facebook here, so the friend list stays empty and no invite is sent.
/// </summary>
public static class FacebookAPI
{
	public static fbFriendsList myFriends = new fbFriendsList();

	public static void SendFacebookInvite()
	{
		SendFacebookInviteCurUser(null);
	}

	public static void SendFacebookInviteCurUser(string userId)
	{
		if (!Facebook.Unity.FB.IsLoggedIn)
		{
			Debug.Log("Facebook invite not sent: not signed in");
		}
	}

	/// <summary>
	/// Friends' pictures come from Facebook, which nobody is signed in to: nothing is fetched.
	/// </summary>
	public static void ChechSprite(facebookUsersInfo user)
	{
	}
}
