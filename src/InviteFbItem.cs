/*
 * Fills one row of a Facebook invite list. A row either shows one friend's name and cached avatar,
 * or serves as the "invite all" entry. Its invite button sends a single invite or opens the
 * invite-all window, depending on which setter ran last.
 */
using UnityEngine;
using System.Text.RegularExpressions;

public class InviteFbItem : MonoBehaviour {
	public UILabel name;
	public UISprite avatar;
	public GameObject fade;
	public GameObject inviteButton;
	public GameObject allUsers;
	bool isAllInvite = false;
	facebookUsersInfo curData;

	void Start(){
		ButtonEventListener.AddFunctionToButton(inviteButton, OninviteButton);
	}
	
	/// <summary>
	/// In this mode the row's own user data is not used; the button opens the invite-all window
	/// instead.
	/// </summary>
	public void setStateToAllInvite(){
		isAllInvite = true;
		allUsers.gameObject.SetActive(true);
		avatar.gameObject.SetActive(false);
		name.gameObject.SetActive(false);
		if(fade!=null)
			fade.gameObject.SetActive(false);
	}
	
	public void setByfacebookUsersInfo(facebookUsersInfo data){
		curData = data;
		isAllInvite = false;
		allUsers.gameObject.SetActive(false);
		name.gameObject.SetActive(true);
		string name_ = curData.name;
		// Names containing Cyrillic letters are transliterated with the ISO scheme before display.
		if (Regex.IsMatch(name_, @"\p{IsCyrillic}"))
			name_ = Transliteration.Transliteration.Front(name_, Transliteration.TransliterationType.ISO);
		name.text = name_;
		// The avatar is shown only if an atlas is already cached under the user id, whose sprite
		// is also named by that id. Otherwise the avatar stays hidden.
		if (NewAtlasHandler.fbSpritesCash.ContainsKey(curData.id)) {
			avatar.gameObject.SetActive(true);
			avatar.atlas = NewAtlasHandler.fbSpritesCash[curData.id];
			avatar.spriteName = curData.id;
		}else{
			avatar.gameObject.SetActive(false);
		}
	}
	
	void OninviteButton(){
		if(isAllInvite){
			InviteFbAllWindow.showInviteFbAll();
		}else{
			FacebookAPI.SendFacebookInviteCurUser(curData.id);
		}
	}
}
