/*
 * Shows up to nine Facebook friends with names and cached avatars, plus a button that sends a
 * Facebook invite. showInviteFbAll does nothing when the friend data is null or empty; otherwise
 * setCurrentState fills the nine item slots and the window opens. Closing runs through the window
 * manager's fade transition. Its delegate asks the manager to check whether the bundle should
 * show, then hides this window.
 */
using UnityEngine;
using System.Collections.Generic;

public class InviteFbAllWindow : WindowScriptCore<InviteFbAllWindow> 
{
    public GameObject CloseButton;
    public GameObject InviteAllButton;
    
    /// <summary>
    /// Must hold at least nine items, because setCurrentState indexes slots 0 to 8.
    /// </summary>
    public List<FbAllSmallItem> userItems;

	void Start () 
	{
	    ButtonEventListener.AddFunctionToButton(CloseButton, OnCloseClick);
	    ButtonEventListener.AddFunctionToButton(InviteAllButton, OnInviteAllButton);
	}

    private void OnCloseClick()
    {       

        Common.VoidDelegate acc = delegate()
        {
            WindowManager.CheckShouldBundleShow();
            WindowManager.HideWindow(NAME);
        };

        WindowManager.instance.TweenWindowChangeFadeWithDelegate(acc);

    }

    private void OnInviteAllButton()
    {
        FacebookAPI.SendFacebookInvite();
    }

    public static void showInviteFbAll()
    {
        if (FacebookAPI.myFriends.data == null || FacebookAPI.myFriends.data.Length == 0)
            return;

        instance.setCurrentState();
        WindowManager.ShowWindow(NAME);
    }

    public void setCurrentState()
    {
        Debug.Log("**** setCurrentState! ");
        string friendName = Localization.instance.Get("#invite_fb_all_friend_name");
        
        for (int i = 0; i < 9; i++)
        {
            // Slots beyond the friend count are hidden; for example, with 4 friends, items 0 to 3
            // are shown and 4 to 8 are hidden.
            if (FacebookAPI.myFriends != null && FacebookAPI.myFriends.data.Length > i)
            {                
                userItems[i].gameObject.SetActive(true);
                string curName = FacebookAPI.myFriends.data[i].name;
                // A name containing any Cyrillic letter is transliterated with the ISO scheme
                // before it replaces %val%.
                if (System.Text.RegularExpressions.Regex.IsMatch(curName, @"\p{IsCyrillic}"))
                {
                    curName = Transliteration.Transliteration.Front(curName, Transliteration.TransliterationType.ISO);
                }
                userItems[i].Name.text = friendName.Replace("%val%", curName);

                // The avatar is shown only when the sprite cache has an entry for the friend's id.
                // The atlas comes from that entry, and the sprite name is the id itself.
                if (NewAtlasHandler.fbSpritesCash.ContainsKey(FacebookAPI.myFriends.data[i].id))
                {
                    Debug.Log("**** sprite exists!!!! " + i);
                    userItems[i].UserSprite.gameObject.SetActive(true);
                    userItems[i].UserSprite.atlas = NewAtlasHandler.fbSpritesCash[FacebookAPI.myFriends.data[i].id];
                    userItems[i].UserSprite.spriteName = FacebookAPI.myFriends.data[i].id;
                }
                else
                {
                    userItems[i].UserSprite.gameObject.SetActive(false);
                }
            }
            else
            {
                userItems[i].gameObject.SetActive(false);
            }
        }
        
    }

}
