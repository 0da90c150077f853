/*
 * Shows one reusable confirmation dialog, with title, description, two button labels and two
 * button pictures filled in per DialogType by the static ShowDialogWindow. Child widgets are found
 * by path under the window's transform on first use and cached in private fields. ShowDialogWindow
 * first restores the default layout that the cave variant changes, then picks texts and sprites in
 * a switch and caps each button picture at MAX_PICTURE_SIZE. It then swaps in the current button
 * handlers and shows the window through WindowManager. Show stops monster movement and clears
 * field bubbles, and Hide turns movement back on and unpauses the field.
 */
using UnityEngine;

public class DialogWindow : WindowScriptCore<DialogWindow> 
{
	/// <summary>
	/// Selects the text and picture set in ShowDialogWindow; NoType has no case there, so it shows
	/// empty texts and sprites with whatever handlers the caller passes.
	/// </summary>
	public enum DialogType
	{ 
		NoType,
		QuitBattle,
		ChancelCapture,
		ResetUser,
		SellMonster,
		DefeatConfirmation,
		EnterCave,
		BackpackOverloaded,
		SkipPvp,
		QuitApp,
		OpenPremiumChest,
		ConfirmExitFromCapture,
		AddOpponentToFriends,
		DestroyBundle,
		ResetWarlord,
		DeleteFriend
	};

	private UILabel		_Title_TF;
	/// <summary>
	/// Each accessor below finds its child by a fixed path on first read and caches it; if the
	/// hierarchy lacks that path, Find returns null and that first read throws.
	/// </summary>
	private UILabel 	Title_TF
	{
		get
		{
			if (_Title_TF == null)
			{
				_Title_TF	= transform.Find("Top/QuitTitle_TF").GetComponent<UILabel>();
			}

			return _Title_TF;
		}
	}

	private UILabel		_Descr_TF;
	private UILabel 	Descr_TF
	{
		get
		{
			if (_Descr_TF == null)
			{
				_Descr_TF	= transform.Find("Middle/Descr_TF").GetComponent<UILabel>();
			}
			
			return _Descr_TF;
		}
	}

	private GameObject	_negativeButton;
	private GameObject 	negativeButton
	{
		get
		{
			if (_negativeButton == null)
			{
				_negativeButton	= transform.Find("Bottom/NegativeButton").gameObject;
			}
			
			return _negativeButton;
		}
	}

	private UILabel		_Negative_TF;
	private UILabel 	Negative_TF
	{
		get
		{
			if (_Negative_TF == null)
			{
				// Looked up under the negative button, so the first read also triggers that
				// button's own lazy lookup.
				_Negative_TF	= negativeButton.transform.Find("Negative_TF").GetComponent<UILabel>();
			}
			
			return _Negative_TF;
		}
	}

	private UISprite	_Negative_Pic;
	private UISprite 	Negative_Pic
	{
		get
		{
			if (_Negative_Pic == null)
			{
				_Negative_Pic	= negativeButton.transform.Find("Negative_Pic").GetComponent<UISprite>();
			}
			
			return _Negative_Pic;
		}
	}

	private GameObject	_positiveButton;
	private GameObject 	positiveButton
	{
		get
		{
			if (_positiveButton == null)
			{
				_positiveButton	= transform.Find("Bottom/PositiveButton").gameObject;
			}
			
			return _positiveButton;
		}
	}

	private UILabel		_Positive_TF;
	private UILabel 	Positive_TF
	{
		get
		{
			if (_Positive_TF == null)
			{
				_Positive_TF	= positiveButton.transform.Find("Positive_TF").GetComponent<UILabel>();
			}
			
			return _Positive_TF;
		}
	}

	private UISprite	_Positive_Pic;
	private UISprite 	Positive_Pic
	{
		get
		{
			if (_Positive_Pic == null)
			{
				_Positive_Pic	= positiveButton.transform.Find("Positive_Pic").GetComponent<UISprite>();
			}
			
			return _Positive_Pic;
		}
	}
	
	private UISprite __fade;
	private UISprite _fade
	{
		get
		{
			if (__fade == null)
			{
				__fade = transform.Find("Fade").GetComponent<UISprite>();
			}
			return __fade;
		}
	}

	private UISprite __caveDoor;
	/// <summary>
	/// Picture used only by the EnterCave dialog; ShowDialogWindow disables it on every call and
	/// enables it again only in that case.
	/// </summary>
	private UISprite _caveDoor
	{
		get
		{
			if (__caveDoor == null)
			{
				__caveDoor = transform.Find("Middle/Cave_Img").GetComponent<UISprite>();
			}
			return __caveDoor;
		}
	}
	
	/// <summary>
	/// Static so CaveDialogIsShown can be asked without an instance; it is written on every
	/// ShowDialogWindow call and not cleared on hide, so it only means something while the window
	/// is shown.
	/// </summary>
	public static DialogType curType;
	
	void Start() 
	{
	
	}

	void onQuitClicked() 
	{
		GoToMap(NAME);
	}
	
	void onContinueClicked() 
	{
		WindowManager.HideWindow(NAME);
	}
	
	/// <summary>
	/// Upper bound on each button picture's localScale width and height after it is made pixel
	/// perfect; public and static, so a change affects every later dialog.
	/// </summary>
	public static float MAX_PICTURE_SIZE	= 100f;

	public override void Show()
	{
		// Panel alpha is forced to 1 on each show, so the window is fully opaque whatever value an
		// earlier tween left.
		GetComponent<UIPanel>().alpha = 1.0f;
		base.Show();
		// Inside the field, bubbles and an open new-enemy popup are removed before the dialog
		// appears.
		if (FieldController.inField)
		{
			FieldController.instance.DestroyAllBubbles();
			if (NewEnemyWindow.IsInstantiatedAndShown())
			{
				NewEnemyWindow.instance.HideNewMonster();
			}
		}

		// Monster movement stays off until Hide turns it back on, and the fade sprite is tweened
		// in.
		MoveMonstersController.SetMoveEnabled(false);
		tweenShow(_fade, 0.2f);
	}

	/// <summary>
	/// Mirrors Show and ShowDialogWindow: movement is enabled again and the field is unpaused after
	/// the hide tween starts.
	/// </summary>
	public override void Hide()
	{
		TweenHide();
		MoveMonstersController.SetMoveEnabled(true);
		FieldController.instance.Unpause();
	}
	
	public override void TweenHide()
	{
		TweenHideAndSetIsShown(true, false);
	}

	/// <summary>
	/// True only when the window exists, is shown and was last opened with EnterCave.
	/// </summary>
	public static bool CaveDialogIsShown()
	{
		return IsInstantiatedAndShown() && curType == DialogType.EnterCave;
	}

	/// <summary>
	/// Callers pass handlers for the two buttons, but ResetUser and QuitApp replace them with their
	/// own. additionalString only builds the EnterCave title key, and additionalDescr is either the
	/// EnterCave description or the %count% value for ConfirmExitFromCapture.
	/// </summary>
	public static void ShowDialogWindow(DialogType d_type, Common.VoidDelegate OnNegativeAnswer = null, Common.VoidDelegate OnPositiveAnswer = null, string additionalString = "",  string additionalDescr = "") 
	{
		curType = d_type;

		string 	Title	= string.Empty;

		string 	Descr	= string.Empty;
		
		string	NegativeText = string.Empty;
		string	PositiveText = string.Empty;

		string	NegativeSprite = string.Empty;
		string	PositiveSprite = string.Empty;


		// The instance is reused between dialogs, so the cave picture, the description's x
		// position, line width and pivot that EnterCave changes are reset on every call before the
		// switch.
		instance._caveDoor.enabled = false;
		instance.Descr_TF.transform.position = new Vector3(0f, instance.Descr_TF.transform.position.y, instance.Descr_TF.transform.position.z); 
		instance.Descr_TF.lineWidth = 530;
		instance.Descr_TF.pivot = UIWidget.Pivot.Center;


		switch (d_type)
		{ 
			case DialogType.ChancelCapture:
				Title	= Localization.instance.Get ("#quit_capture_title");
				Descr	= Localization.instance.Get ("#quit_capture_descr");
				NegativeText	= Localization.instance.Get("#quit");
				PositiveText	= Localization.instance.Get ("#cancel");

				NegativeSprite = "sword_big"; 
				PositiveSprite = "door";

				break; 

			case DialogType.ResetWarlord:
				Title	= Localization.instance.Get ("#reset_warlord_title");
				Descr	= Localization.instance.Get ("#reset_warlord_descr");
				NegativeText	= Localization.instance.Get("#reset_warlord_no");
				PositiveText	= Localization.instance.Get ("#reset_warlord_yes");

				NegativeSprite = "no_die";
				PositiveSprite = "cross_red";
				
				break;

			case DialogType.DeleteFriend:
				Title	= Localization.instance.Get ("#delete_friend_title");
				Descr	= Localization.instance.Get ("#delete_friend_descr");
				NegativeText	= Localization.instance.Get("#delete_friend_no");
				PositiveText	= Localization.instance.Get ("#delete_friend_yes");
				
				NegativeSprite = "delete_friend"; 
				PositiveSprite = "cross_red";
			
				break;
			
			case DialogType.QuitBattle:
				Title	= Localization.instance.Get ("#quit_battle_title");
				Descr	= Localization.instance.Get ("#quit_battle_descr");
				NegativeText	= Localization.instance.Get("#quit");
				PositiveText	= Localization.instance.Get ("#continue");

				NegativeSprite = "sword_big"; PositiveSprite = "door";
				
				break; 
			
			case DialogType.ResetUser:
				Title	= Localization.instance.Get ("#reset_user_title");
				Descr	= Localization.instance.Get ("#reset_user_descr");
				NegativeText	= Localization.instance.Get("#ok");
				PositiveText	= Localization.instance.Get ("#cancel");

				NegativeSprite = "sword_big"; PositiveSprite = "door";

				// The caller's negative handler is discarded. Confirming clears items, map and
				// user data, then hides the dialog and refreshes resources. It re-enables the map
				// with moving off, restores the starting army and castle progress, replays the
				// intro and resets tutorials, in that order.
				OnNegativeAnswer	= delegate() 
				{	
					ItemsWindow.instance.itemsController.RemoveAllItems();

					MapManager.instance.ResetMap();
					UserDataStorage.ResetUser();

					WindowManager.HideWindow(NAME);
					TopPanel.instance.ResourcesChanged();
					MapManager.SetMapEnabled(true);
					MoveMonstersController.SetMoveMode(MoveMonstersController.MoveMode.NO_MOVE, false);

					UserDataStorage.chooseZeroLevelArmy();
					UserDataStorage.resetCastleProgress();

					WindowManager.instance.StartShowIntro();

					TutorialListener.instance.ResetTutorials();
				};

				// The cancel handler is replaced too and only hides the dialog.
				OnPositiveAnswer	= delegate() 
				{
					WindowManager.HideWindow(NAME);
				};
				
				break;

			case DialogType.SellMonster:
				Title	= Localization.instance.Get ("#sell_monster_title");
				Descr	= Localization.instance.Get ("#sell_monster_descr");
				PositiveText	= Localization.instance.Get("#yes");
				NegativeText	= Localization.instance.Get ("#no");
				
				NegativeSprite = "coins_big"; PositiveSprite = "cross_red";
				
				break; 
			
			case DialogType.DefeatConfirmation:
				Title	= Localization.instance.Get ("#defeat_title");
				Descr	= Localization.instance.Get ("#defeat_confirm_descr");
				NegativeText	= Localization.instance.Get("#quit");
				PositiveText	= Localization.instance.Get ("#continue");

				NegativeSprite = "sword_big"; PositiveSprite = "door";
				
				break; 
			
			case DialogType.SkipPvp:
				Title	= Localization.instance.Get ("#skip_pvp_title");
				Descr	= Localization.instance.Get ("#skip_pvp_descr");
				NegativeText	= Localization.instance.Get("#skip");
				PositiveText	= Localization.instance.Get ("#continue");

				NegativeSprite = "sword_big"; 
				PositiveSprite = "door";
				
				break; 
			
			case DialogType.QuitApp: 
				Title	= Localization.instance.Get ("#quit_app_title");
				Descr	= Localization.instance.Get ("#quit_app_descr");
				NegativeText	= Localization.instance.Get("#quit");
				PositiveText	= Localization.instance.Get ("#continue");

				NegativeSprite = "sword_big"; PositiveSprite = "door";
				
				// Quitting runs Application.Quit from inside the window-change fade rather than at
				// once.
				OnNegativeAnswer	= delegate() 
				{
					Common.VoidDelegate action = delegate () 
					{
						Application.Quit();
					};
					WindowManager.instance.TweenWindowChangeFadeWithDelegate(action, 1f);
				};
				
				OnPositiveAnswer	= delegate() 
				{
					WindowManager.HideWindow(NAME);
				};
				
				break; 
			
			case DialogType.EnterCave:
				// Left pivot, a local x of -200 and a 300 line width make room for the door
				// picture beside the text; all three are undone at the top of the next call.
				instance.Descr_TF.pivot = UIWidget.Pivot.Left;
				// The title key is built from additionalString, e.g. "forest" gives
				// "#cave_forest_title"; the description is used as passed, without a Localization
				// lookup.
				Title	= Localization.instance.Get ("#cave_" + additionalString + "_title");
				Descr	= additionalDescr;
				NegativeText	= Localization.instance.Get("#skip");
				PositiveText	= Localization.instance.Get ("#enter");
				NegativeSprite	= "door";
				PositiveSprite	= "cross_red";
				instance._caveDoor.enabled = true;
				// The door sprite comes from the current level's decor name; its scale is made
				// pixel perfect and then multiplied by 1.3, so a 60-wide sprite becomes 78.
				instance._caveDoor.spriteName = DecorDataHelper.getDoorByName(UserDataStorage.currentLevel.decorName);
				instance._caveDoor.MakePixelPerfect();
				instance._caveDoor.transform.localScale *= 1.3f;
				instance.Descr_TF.transform.localPosition = new Vector3(-200f,instance.Descr_TF.transform.localPosition.y,instance.Descr_TF.transform.localPosition.z);
				instance.Descr_TF.lineWidth = 300; 
				FieldController.instance.DestroyAllBubbles();
				break;
				
			case DialogType.BackpackOverloaded:
				// These four strings are literal and not looked up in Localization.
				Title	= "backpack overloaded";
				Descr 	= "backpack overloaded";
				NegativeText	= "leave";
				PositiveText	= "deal with it";

				NegativeSprite = "coins_big"; PositiveSprite = "cross_red";
				
				break;
		
			case DialogType.OpenPremiumChest:
				Title	= Localization.instance.Get ("#open_premium_dialog_title");
				Descr	= Localization.instance.Get ("#open_premium_dialog_descr");
				NegativeText	= Localization.instance.Get("#later");
				PositiveText	= Localization.instance.Get ("#open");
				NegativeSprite = "chest_diamond_open";
				PositiveSprite = "cross_red";

				break;
				
			case DialogType.ConfirmExitFromCapture:
				Title	= Localization.instance.Get ("#confirm_capture_exit_title");
				// additionalDescr fills the %count% placeholder, e.g. "3" turns "%count% left"
				// into "3 left".
				Descr	= Localization.instance.Get ("#confirm_capture_exit_descr").Replace("%count%", additionalDescr);
				NegativeText	= Localization.instance.Get("#confirm_capture_exit_yes");
				PositiveText	= Localization.instance.Get ("#confirm_capture_exit_no");

				NegativeSprite = "cage"; PositiveSprite = "cross_red";
				
				break; 
				
			case DialogType.AddOpponentToFriends:
				Title	= Localization.instance.Get ("#add_opponent_to_friends_title");
				Descr	= Localization.instance.Get ("#add_opponent_to_friends_descr");
				NegativeText	= Localization.instance.Get("#add_opponent_to_friends_no");
				PositiveText	= Localization.instance.Get ("#add_opponent_to_friends_yes");

				NegativeSprite = "cage"; PositiveSprite = "cross_red";
				
				break; 
				
			case DialogType.DestroyBundle:
				Title	= Localization.instance.Get ("#destroy_bundle_title");
				Descr	= Localization.instance.Get ("#destroy_bundle_descr");
				NegativeText	= Localization.instance.Get("#destroy_bundle_button_no");
				PositiveText	= Localization.instance.Get ("#destroy_bundle_button_yes");

				NegativeSprite = "cursor_klass"; PositiveSprite = "cross_red";
				
				break; 
		}

		
		instance.Title_TF.text		= Title;
		instance.Descr_TF.text		= Descr;

		instance.Negative_TF.text	= NegativeText;
		instance.Positive_TF.text	= PositiveText;
		
		// Each picture receives the sprite held in the opposite variable: Negative_Pic shows
		// PositiveSprite and Positive_Pic shows NegativeSprite, so the per-case names above are
		// read crosswise.
		instance.Negative_Pic.spriteName	= PositiveSprite;
		instance.Positive_Pic.spriteName	= NegativeSprite;
		
		// Pixel-perfect sizing runs before the caps below, which read the resulting localScale.
		instance.Negative_Pic.MakePixelPerfect();
		instance.Positive_Pic.MakePixelPerfect();

		// костыль для огромных картинок!
		float	maxChange	= 1.0f;
		// Width is checked first, then height, each scaling both axes by one factor to keep the
		// aspect ratio. For example, 150x120 gives 100/150, which makes it 100x80; then 100/80 is
		// not below 1, so it stays. A zero scale gives an infinite ratio, which is skipped.
		maxChange = (MAX_PICTURE_SIZE / instance.Negative_Pic.transform.localScale.x);
		if (maxChange < 1.0f)
		{
			instance.Negative_Pic.transform.localScale = new Vector3(maxChange * instance.Negative_Pic.transform.localScale.x, 
			                                                          maxChange * instance.Negative_Pic.transform.localScale.y, 
			                                                          instance.Negative_Pic.transform.localScale.z);
			
		}
		maxChange	= (MAX_PICTURE_SIZE / instance.Negative_Pic.transform.localScale.y);
		if (maxChange < 1.0f)
		{
			instance.Negative_Pic.transform.localScale = new Vector3(maxChange * instance.Negative_Pic.transform.localScale.x, 
			                                                          maxChange * instance.Negative_Pic.transform.localScale.y, 
			                                                          instance.Negative_Pic.transform.localScale.z);
			
		}

		// The same width-then-height caps for the positive picture.
		maxChange	= (MAX_PICTURE_SIZE / instance.Positive_Pic.transform.localScale.x);
		if (maxChange < 1.0f)
		{
			instance.Positive_Pic.transform.localScale = new Vector3(maxChange * instance.Positive_Pic.transform.localScale.x, 
			                                                         maxChange * instance.Positive_Pic.transform.localScale.y, 
			                                                         instance.Positive_Pic.transform.localScale.z);
		}
		
		maxChange	= (MAX_PICTURE_SIZE / instance.Positive_Pic.transform.localScale.y);
		if (maxChange < 1.0f)
		{
			instance.Positive_Pic.transform.localScale = new Vector3(maxChange * instance.Positive_Pic.transform.localScale.x, 
			                                                         maxChange * instance.Positive_Pic.transform.localScale.y, 
			                                                         instance.Positive_Pic.transform.localScale.z);
		}

		// Old handlers are removed before the new ones are attached, so a reused button fires only
		// the callbacks of the current dialog.
		ButtonEventListener.RemoveFunctionFromButton(instance.negativeButton);
		ButtonEventListener.RemoveFunctionFromButton(instance.positiveButton);
		
		ButtonEventListener.AddFunctionToButton(instance.negativeButton, OnNegativeAnswer);
		ButtonEventListener.AddFunctionToButton(instance.positiveButton, OnPositiveAnswer);

		// The field is paused only when in it; Hide unpauses it.
		if (FieldController.inField)
		{
			FieldController.instance.Pause(false);
		}

 		// Shown last, once texts, pictures and handlers are all in place.
 		WindowManager.ShowWindow(NAME);

	}

	/// <summary>
	/// Simulates a click, running whatever negative handler the last ShowDialogWindow call
	/// attached.
	/// </summary>
	public void FakeNegative()
	{
		instance.negativeButton.GetComponent<ButtonListener>().FakeClick();
	}
	
	/// <summary>
	/// Simulates a click on the positive button, running the handler the last ShowDialogWindow call
	/// attached.
	/// </summary>
	public void FakePositioe()
	{
		instance.positiveButton.GetComponent<ButtonListener>().FakeClick();
	}
}
