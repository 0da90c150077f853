/*
 * Shows the Facebook friend-invite window: a paged friend list, a description containing the
 * player's social id, and a reward monster preview. ShowInviteWindow resets paging through
 * InitOnShow and opens the window. Show then fires the tutorial trigger, hides the top panel and
 * fills the label, monster controller and reward. Friends appear six per page in Users from index
 * 1 on, while Users[0] is set to the invite-all state. ShowPart holds the zero-based page between
 * arrow clicks. UpdateRedeem chooses the reward to display: an invite reward before any friend was
 * invited, otherwise a redeem found by searching right-position and then left-position redeems.
 */
using UnityEngine;
using System.Collections.Generic;

public class InviteFBWindow : WindowScriptCore<InviteFBWindow>
{

    public const int INVITE_ID_LENGTH = 6;

    private GameObject _closeButton;
    private GameObject CloseButton
    {
        get
        {
            return _closeButton ?? (_closeButton = transform.Find("topRight/CloseButton").gameObject);
        }
    }

    private GameObject _redeemButton;
    private GameObject redeemButton
    {
        get
        {
            return _redeemButton ?? (_redeemButton = transform.Find("topLeft/CopyLinkButton").gameObject);
        }
    }

    private UILabel _bottomLabel;
    private UILabel bottomLabel
    {
        get
        {
            return _bottomLabel ?? (_bottomLabel = transform.Find("topLeft/bottomLabel").GetComponent<UILabel>());
        }
    }

    private InviteMonstersController _inviteMonstersController;
    public InviteMonstersController InviteMonstersController
    {
        get
        {
            return _inviteMonstersController ?? (_inviteMonstersController = transform.Find("MonstersContainer").GetComponent<InviteMonstersController>());
        }
    }


    public InviteMonster inviteMonster;
    
    public List<InviteFbItem> Users;
    public GameObject LeftArrow; 
    public GameObject RightArrow; 
    /// <summary>
    /// Current zero-based page. It is -1 before the first page is shown.
    /// </summary>
    public int ShowPart;
    /// <summary>
    /// Number of six-friend pages.
    /// </summary>
    public int maxPart;

    private string _inputedInviteId;


    void Start()
    {
        redeemButton.SetActive(false);
        ButtonEventListener.AddFunctionToButton(CloseButton, OnCloseClick);
        ButtonEventListener.AddFunctionToButton(LeftArrow, ShowPrevPart);
        ButtonEventListener.AddFunctionToButton(RightArrow, ShowNextPart);
    }

    public static fbFriendsList curFriends;

    public static void ShowInviteWindow()
    {
        instance.InitOnShow();
        WindowManager.ShowWindow(NAME);
    }
    
    public void InitOnShow()
    {
        // Starting at -1 lets the first ShowNextPart call reach page 0 even with no friends. With
        // maxPart 0 and ShowPart -1, the guard is -1 >= -1 && (false || false), which is false, so
        // the method continues.
        ShowPart = -1;
        Users[0].setStateToAllInvite();
        
        // For example, 13 friends gives 13 / 6 = 2.17, which rounds up to 3 pages; 0 friends gives
        // 0.
        maxPart = Mathf.CeilToInt((float)FacebookAPI.myFriends.data.Length / 6);
        
        ShowNextPart();
    }

    private void ShowNextPart()
    {
        // Stops on the last page. With 13 friends, maxPart is 3, and ShowPart 2 returns. With no
        // friends, once ShowPart is 0 the check 0 >= -1 && (false || true) returns.
        if (ShowPart >= maxPart - 1 && (maxPart!=0 || ShowPart >= 0)) 
        {
            return;
        }

        ShowPart++;

        for (int i = 1; i < Users.Count; i++)
        {

            // Slot i on page p shows friend 6p + i - 1; for example, page 1, slot 1 shows friend
            // 6.
            int ctr = 6 * ShowPart + i - 1;
            
            bool exists = FacebookAPI.myFriends.data.Length  > ctr;
            
            Users[i].gameObject.SetActive(exists);
            if (exists)
            {
                Users[i].setByfacebookUsersInfo(FacebookAPI.myFriends.data[ctr]);
                
                // Calls ChechSprite for the friend this slot would show on the next page; for
                // example, page 0, slot 2 gives friend 7.
                int nextInd = 6*(ShowPart+1)+i-1;
                bool has_next = FacebookAPI.myFriends.data.Length > nextInd;
                if (has_next)
                {
                    FacebookAPI.ChechSprite(FacebookAPI.myFriends.data[nextInd]);
                }
            }
        }

    }

    private void ShowPrevPart()
    {

        // Page 0 cannot go back. After the decrement ShowPart is at least 0, so ctr is never
        // negative and every slot from 1 on is shown and filled.
        if (ShowPart < 1)
        {
            return;
        }
        ShowPart--;

        for (int i = 1; i < Users.Count; i++)
        {

            int ctr = 6 * ShowPart + i - 1;

            bool exists = ctr >= 0;

            Users[i].gameObject.SetActive(exists);
            if (exists)
            {
                Users[i].setByfacebookUsersInfo(FacebookAPI.myFriends.data[ctr]);
            }
        }
    }

    public override void Show()
    {
        TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.INVITE_WINDOW_OPENED);
        // The tutorial trigger fires before the base Show runs.
        base.Show();
        // The top panel is hidden while this window is open, and Hide shows it again.
        TopPanel.instance.hide(0);
        Init();
    }

    public override void Hide()
    {
        base.Hide();
        TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.INVITE_WINDOW_CLOSED);
        TopPanel.instance.show(0);
    }

    private void Init()
    {
        // The %val% placeholder in the localized text is replaced with the player's social id.
        bottomLabel.text = Localization.instance.Get("#invite_window_descr_fb").Replace("%val%", JalviRo.GetSocialIdFromPlayerPrefs());
        InviteMonstersController.Init();
        UpdateRedeem();
    }

    public void UpdateRedeem()
    {
        // Before any invite, the reward is taken from the first RewardMonsters entry with
        // invite_num -1. monId stays -1 if no entry matches.
        if (!UserDataStorage.FriendWasInvited)
        {
            int monId = -1;

            foreach (var item in InviteRewardMonstersHelper.RewardMonsters)
            {      
                if (item.invite_num == -1)
                {
                    monId = item.reward_monster_id;
                    break;
                }                
            }	          

            // A reward of one monster, with its id set just below.
            LevelReward reward = new LevelReward(LevelReward.RewardType.MONSTER,1);
            reward.item_reward_id = monId;

            string InteradName = Localization.Localize("#invite_friend_placeholder");
            inviteMonster.Init(reward, InteradName);     
        }
        else
        {
            bool isComing = false;
            bool isFired = false;
            // Search order: nearest, then coming, then fired redeem on the right. If none is
            // found, the same three are tried on the left.
            Redeem.RedeemData curRedeem = RedeemDataHelper.GetNearestRedeemInPosition(Redeem.VisualPosition.Right);
            
            if (curRedeem == null)
            {
                curRedeem = RedeemDataHelper.GetComingRedeemInPosition(Redeem.VisualPosition.Right);
                isComing = true;
            }
            if (curRedeem == null)
            {
                curRedeem = RedeemDataHelper.GetFiredRedeemInPosition(Redeem.VisualPosition.Right);
                isFired = true;
            }

            if (curRedeem == null)
            {
                curRedeem = RedeemDataHelper.GetNearestRedeemInPosition(Redeem.VisualPosition.Left);
                if (curRedeem == null)
                {
                    curRedeem = RedeemDataHelper.GetComingRedeemInPosition(Redeem.VisualPosition.Left);
                    isComing = true;
                }     
                if (curRedeem == null)
                {
                    curRedeem = RedeemDataHelper.GetFiredRedeemInPosition(Redeem.VisualPosition.Left);
                    isFired = true;
                }
            }     

            // The title key is built from the redeem code, but Facebook and Twitter origins use
            // fixed titles instead.
            string InteradName = Localization.instance.Get("#redeem_title_" + curRedeem.code);
            if (curRedeem.origin == Redeem.OriginType.Facebook)
            {
                InteradName = Localization.instance.Get("#redeem_title_facebook");
            }
            else if (curRedeem.origin == Redeem.OriginType.Twitter)
            {
                InteradName = Localization.instance.Get("#redeem_title_twitter");
            }

            inviteMonster.Init(curRedeem.reward, InteradName);
        }

    }

    private void OnCloseClick()
    {
        // Hiding is passed as a delegate to the window manager's fade transition instead of
        // happening immediately.
        Common.VoidDelegate acc = delegate()
        {
            WindowManager.HideWindow(NAME);
        };

        WindowManager.instance.TweenWindowChangeFadeWithDelegate(acc);
    }

    private void OnredeemButtonClick()
    {
        string inviteId = string.Empty;

        // Builds "?redeem=" followed by the player's social id.
        inviteId += "?redeem=" + JalviRo.GetSocialIdFromPlayerPrefs();

        // Selecting all text in a TextEditor and calling Copy puts the string on the system
        // clipboard.
        TextEditor te = new TextEditor();
        te.content = new GUIContent(inviteId);
        te.SelectAll();
        te.Copy();

        string addStr = Localization.instance.Get("#inv_window_on_copy_click");

        // Shows the localized confirmation as flying text above the button.
        TextField.MakeFlyingText(redeemButton.transform, new Vector3(0, 20, -22), addStr,
            Color.white, MapWindow.flyTextSize, "Badaboom", 0);
    }
}
