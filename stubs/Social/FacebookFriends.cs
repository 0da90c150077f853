// Stand-in for the Facebook SDK's friend-list data (the /me/friends answer): nobody is signed in,
// so the list is empty.

public class facebookUsersInfo
{
    public string id;
    public string name;
}

public class fbFriendsList
{
    public facebookUsersInfo[] data = new facebookUsersInfo[0];
}
