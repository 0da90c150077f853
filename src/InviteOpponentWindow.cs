/*
 * Shows another player's card (name, last-visit date, level, country flag and warlord monster)
 * with Invite and Skip buttons. ShowInviteOpponentWindow stores the opponent and an optional close
 * callback, opens the window, then fills it through Init. Invite requires the friend list to be
 * below its maximum. If a pending invite from that player exists, it is accepted and the player is
 * added as a friend; otherwise a new invite is sent and the window closes. Hide clears
 * JalviRo.Can_Add_PvP_Opponent_ToFriends if the window was showing, then runs the close callback
 * once.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class InviteOpponentWindow : WindowScriptCore<InviteOpponentWindow>
{
		private Transform _PlayerContainer;
		/// <summary>
		/// Child lookups are cached on first access. The player labels and sprites are found under
		/// PlayerContainer.
		/// </summary>
		private Transform PlayerContainer
		{
				get
				{
						if (_PlayerContainer == null)
						{
								_PlayerContainer = transform.Find("PlayerContainer");
						}

						return _PlayerContainer;
				}
		}
		
		private UILabel _Player_Title_TF;
		private UILabel Player_Title_TF
		{
				get
				{
						if (_Player_Title_TF == null)
						{
								_Player_Title_TF = PlayerContainer.Find("Player_Title_TF").GetComponent<UILabel>();
						}
						
						return _Player_Title_TF;
				}
		}
		
		private UILabel _Player_Descr_TF;
		private UILabel Player_Descr_TF
		{
				get
				{
						if (_Player_Descr_TF == null)
						{
								_Player_Descr_TF = PlayerContainer.Find("Player_Descr_TF").GetComponent<UILabel>();
						}
						
						return _Player_Descr_TF;
				}
		}
		
	    private UILabel _Player_Level_TF;
	    private UILabel Player_Level_TF
	    {
	        get
	        {
	            if (_Player_Level_TF == null)
	            {
	                _Player_Level_TF = PlayerContainer.Find("Level_TF").GetComponent<UILabel>();
	            }

	            return _Player_Level_TF;
	        }
	    }

		private UISprite _Player_Image;
		private UISprite Player_Image
		{
				get
				{
						if (_Player_Image == null)
						{
								_Player_Image = PlayerContainer.Find("Image_Sprite").GetComponent<UISprite>();
						}
						
						return _Player_Image;
				}
		}
		
		private UISprite _Flag_Sprite;
		private UISprite Flag_Sprite
		{
				get
				{
						if (_Flag_Sprite == null)
						{
								_Flag_Sprite = PlayerContainer.Find("Flag_Sprite").GetComponent<UISprite>();
						}
						
						return _Flag_Sprite;
				}
		}
		
		private FriendWarlordElement _WarlordMonster;
		FriendWarlordElement WarlordMonster
		{
				get
				{
						if (_WarlordMonster == null)
						{
								_WarlordMonster = transform.Find("WarlordMonster").GetComponent<FriendWarlordElement>();
						}
						
						return _WarlordMonster;
				}
		}
		
		private GameObject _InviteButton;
		private GameObject InviteButton
		{
				get
				{
						if (_InviteButton == null)
						{
								_InviteButton = transform.Find("ButtonsContainer/InviteButton").gameObject;
						}
						
						return _InviteButton;
				}
		}
		
		private GameObject _SkipButton;
		private GameObject SkipButton
		{
				get
				{
						if (_SkipButton == null)
						{
								_SkipButton = transform.Find("ButtonsContainer/SkipButton").gameObject;
						}
						
						return _SkipButton;
				}
		}
		
		private UISprite _Main_Frame;
		UISprite Main_Frame
		{
				get
				{
						if (_Main_Frame == null)
						{
								_Main_Frame = transform.Find("Main_Frame").GetComponent<UISprite>();
						}
						
						return _Main_Frame;
				}
		}
		
		private GameObject _CloseButton;
		GameObject CloseButton
		{
				get
				{
						if (_CloseButton == null)
						{
								_CloseButton = transform.Find("CloseButton").gameObject;
						}
						
						return _CloseButton;
				}
		}
		
		private GameObject _MainFade;
		GameObject MainFade
		{
				get
				{
						if (_MainFade == null)
						{
								_MainFade = transform.Find("MainFade").gameObject;
						}
						
						return _MainFade;
				}
		}

		private UILabel _Warlord_Info_TF;
		UILabel Warlord_Info_TF
		{
				get
				{
						if (_Warlord_Info_TF == null)
						{
								_Warlord_Info_TF = transform.Find("Warlord_Info_TF").GetComponent<UILabel>();
						}
						
						return _Warlord_Info_TF;
				}
		}
		
		private Friend OpponentFriend;
		
		/// <summary>
		/// Called from Hide and then set to null, so a later Hide does not run it again.
		/// </summary>
		private Common.VoidDelegate OnClosedDelegate;
		
		private List<GameObject> _Buttons;
		/// <summary>
		/// Rebuilt whenever it is null or empty, holding the invite and skip buttons in that order.
		/// </summary>
		private List<GameObject> Buttons
		{
				get
				{
						if (_Buttons == null || _Buttons.Count == 0)
						{
								_Buttons = new List<GameObject>();
								_Buttons.Add(InviteButton);
								_Buttons.Add(SkipButton);
						}
			
						return _Buttons;
				}
		}
		
				
		void Start ()
		{
				ButtonEventListener.AddFunctionToButton(InviteButton, OnInviteClick);
				ButtonEventListener.AddFunctionToButton(SkipButton, OnSkipClick);
		}
		
		public static void ShowInviteOpponentWindow(Friend _opponent,  Common.VoidDelegate on_closed = null)
		{
				instance.OpponentFriend = _opponent;
				instance.OnClosedDelegate = on_closed;
				WindowManager.ShowWindow(NAME);
				// Init runs after ShowWindow and reads the OpponentFriend that was set just above.
				instance.Init();
		}
		
		void Init()
		{
				string txt = OpponentFriend.name;
				// The last-visit date is now minus lastLoginDays; for example, 3 gives three days
				// before the current local time.
				DateTime lastTime = DateTime.Now.AddDays(-OpponentFriend.lastLoginDays);
				string lastLoginDateTxt = Localization.instance.Get("#last_visit") + " " + MyUtil.GetDateFormat(lastTime);
				Player_Title_TF.text = txt;
				Player_Descr_TF.text = lastLoginDateTxt;
				Player_Level_TF.text = OpponentFriend.level.ToString();
				Flag_Sprite.spriteName = OpponentFriend.GetSpriteByCountry();
				
				MonsterData warlordData = MonsterData.ApplySaveData(OpponentFriend.warlordMonster);

				// Only the first active skin id that SkinDataHelper resolves for the warlord's
				// monster id is applied.
				foreach (int curId in OpponentFriend.skins.active)
				{
						SkinData skData = SkinDataHelper.GetSkin(curId, warlordData.monster_id);
						if (skData != null)
						{
								warlordData.ApplySkin(skData);
								break;
						}
				}

        WarlordMonster.InitData(warlordData);
				
				string infoTxt = "#invite_opponent_descr";
				Warlord_Info_TF.text = Localization.instance.Get(infoTxt);
		}
		
		void OnInviteClick()
		{
				// Both branches below require the current friend count to be under
				// MaxFriendsCount.
				if (UserDataStorage.CurFriends_IDs_List.Count < UserDataStorage.MaxFriendsCount)
				{
						// If a pending invite from this player exists, it is accepted; otherwise a
						// new invite is sent.
						if (UserDataStorage.CurInvites_UserId_InvID_Dic.ContainsKey(OpponentFriend.ID))
						{						
								// Since the outer check has already passed, cantAdd here depends
								// only on canBeAddedToFriends being false, which leads to the
								// overloaded-invites message.
								bool cantAdd = 
										UserDataStorage.CurFriends_IDs_List.Count >= UserDataStorage.MaxFriendsCount ||
										!OpponentFriend.canBeAddedToFriends;
								if (cantAdd)
								{
                                    if (!OpponentFriend.canBeAddedToFriends)
                                    {
                                        PictureWindow.ShowMessage(PictureWindow.ShowMessageType.FRIENDS_INVITE_OVERLOADED_ERROR);
                                    }
                                    else
                                    {
                                        PictureWindow.ShowMessage(PictureWindow.ShowMessageType.CANT_ADD_FRIEND);
                                    }
								}
								else
								{
                                Debug.Log("OpponentFriend.ID = " + OpponentFriend.ID);
                                // If the player is already a friend, nothing happens and the
                                // window stays open.
                                if (!UserDataStorage.CurFriends_IDs_List.Contains(OpponentFriend.ID))
                                {

                                    // The server accept call and the cached Accept action happen
                                    // only when USE_SERVER is set. The local invite removal and
                                    // friend add happen in either case.
                                    if (GameSettings.USE_SERVER)
                                    {
                                        JalviRo.AcceptInvite(UserDataStorage.CurInvites_UserId_InvID_Dic[OpponentFriend.ID]);
                                        JalviRo.CachedInvitesActions.Add(new KeyValuePair<string, JalviRo.CachedActions>(OpponentFriend.ID, JalviRo.CachedActions.Accept));
                                    }
                                    
                                    UserDataStorage.RemoveInvite(OpponentFriend.ID);							
                                    UserDataStorage.AddFriend(OpponentFriend);
                                    // Refreshes the friend and invite counters on the existing
                                    // FriendsWindow instance.
                                    FriendsWindow.instance.UpdateFriendsCount();
                                    FriendsWindow.instance.UpdateInvitesCount();
                                }
								}
						}
						else
						{
								// Sends a statistics event with Action=Invite under the window's
								// object name, and signals one friend invite to the quest handler.
								Dictionary<string, string> parameters = new Dictionary<string, string>();
								parameters.Add("Action", "Invite");
								StatisticsHelper.SendFlury("Window_opened:" + transform.name, parameters);
                QuestHandler.GetSignal(QuestHandler.QuestSignal.FriendInvited, null, 1);
								JalviRo.InvitePlayerAfterPvP(OpponentFriend.ID);
								// Only the new-invite path hides the window; the accept path
								// leaves it open.
								WindowManager.HideWindow(NAME);
						}
				}
				else
				{
						PictureWindow.ShowMessage(PictureWindow.ShowMessageType.CANT_ADD_FRIEND);
				}
		}
		
		/// <summary>
		/// Public entry to the skip path, including its statistics event.
		/// </summary>
		public void FakeSkip()
		{
				OnSkipClick();
		}
		
		void OnSkipClick()
		{
				Dictionary<string, string> parameters = new Dictionary<string, string>();
				parameters.Add("Action", "Skip");
				StatisticsHelper.SendFlury("Window_opened:" + transform.name, parameters);
				WindowManager.HideWindow(NAME);
		}

		public override void Hide()
		{
				// isShown is read before base.Hide runs, and the flag is cleared only when the
				// window was showing.
				if (isShown)
				{
						JalviRo.Can_Add_PvP_Opponent_ToFriends = false;
				}
				base.Hide();
				
				if (OnClosedDelegate != null)
				{
						OnClosedDelegate();
						OnClosedDelegate = null;
				}
		}
		
		
		/// <summary>
		/// Returns the same cached list that the Buttons property builds.
		/// </summary>
		public List<GameObject> ExceptionButtonsForDisable()
		{
			return Buttons;
		}

}
