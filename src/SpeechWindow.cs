/*
 * Runs scripted dialog scenes over the battlefield: one conversation is a chain of DialogData
 * records linked by their next ids, each shown as a speech bubble above a left or right
 * FieldMonster. showDialog stores the chain and its callbacks, pauses the field and opens the
 * window; Show then starts the dialog, or leaves StartDialog in onStarted for Start to run if
 * Start has not run yet. Each click goes through nextDialog, or through customButtonClick for
 * records with a custom button, which schedules fades, monster changes and hero choice on timers.
 * EndDialog unpauses the field, hides the window and calls the stored finish callback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class SpeechWindow : WindowScriptCore<SpeechWindow>
{

	#region INSPECTOR SECTION
	/// <summary>
	/// Each child lookup below runs transform.Find once by its child path and caches the result for
	/// later reads.
	/// </summary>
	private GameObject _nextButton = null;
	private GameObject nextButton 
	{get{
			if(_nextButton == null)
			{
				_nextButton = transform.Find("NextButton").gameObject;
			}
			return _nextButton;}}
	
	private GameObject _customButton = null;
	private GameObject customButton 
	{get{
			if(_customButton == null)
			{
				_customButton = transform.Find("CustomButton").gameObject;
			}
			return _customButton;}}

	private UILabel _customButtonLabel = null;
	private UILabel customButtonLabel
	{get{
			if(_customButtonLabel == null)
			{
				_customButtonLabel = transform.Find("CustomButton/Label").GetComponent<UILabel>();
			}
			return _customButtonLabel;}}

	private UISprite _Fade = null;
	private UISprite Fade
	{get{
			if(_Fade == null)
			{
				_Fade = transform.Find("Fade").GetComponent<UISprite>();
			}
			return _Fade;}}

	private UILabel _FadeText = null;
	private UILabel FadeText
	{get{
			if(_FadeText == null)
			{
				_FadeText = transform.Find("FadeText").GetComponent<UILabel>();
			}
			return _FadeText;}}

	private Transform _TopFade = null;
	private Transform TopFade
	{get{
			if(_TopFade == null)
			{
				_TopFade = transform.Find("Fade_top");
			}
			return _TopFade;}}

	private Transform _BotFade = null;
	private Transform BotFade
	{get{
			if(_BotFade == null)
			{
				_BotFade = transform.Find("Fade_bot");
			}
			return _BotFade;}}
	#endregion INSPECTOR SECTION
	
	private const float FLY_TIME = 0.15f;
	private const float FADE_TIME = 0.3f;
	private const float FADE_DELAY = 1.2f;
	
	/// <summary>
	/// Caller's callback for the end of the chain; EndDialog calls it, and so does a new showDialog
	/// that replaces a dialog still shown.
	/// </summary>
	private Common.VoidDelegate onDialogFinished = null;
	
	private DialogData _currentDialog = null; 
	/// <summary>
	/// Set by showDialog and cleared by the teleport timer in customButtonClick; while set,
	/// onTweenFinish does not advance the dialog.
	/// </summary>
	private bool teleportNextBlock = false;
	private bool isStarted = false;

	private Common.VoidDelegate onStarted = null;
	private FieldMonster LeftMonster = null;
	private FieldMonster RightMonster = null;

	/// <summary>
	/// Id of the first record of the current chain; monsters created during the chain get it as
	/// DialogRemoveNum.
	/// </summary>
	private int DialogRemoveID = -1;

	public Common.VoidDelegate onHided = null;
	
	/// <summary>
	/// Acts like a click on whichever button the current record shows.
	/// </summary>
	public static void FakeDialogSkip()
	{
		if(instance._currentDialog.showButton)
		{
			instance.customButtonClick();
		}
		else
		{
			instance.nextDialog();
		}
	}
	
	void Start()
	{
		ButtonEventListener.AddFunctionToButton(nextButton, nextDialog);	
		ButtonEventListener.AddFunctionToButton(customButton, customButtonClick);

		// Show may have run first and stored StartDialog in onStarted; it is run here once and
		// cleared.
		isStarted = true;
		if(onStarted != null)
			onStarted();
		onStarted = null;

		Fade.alpha = 0.0f;
		FadeText.alpha = 0.0f;
		
		customButton.SetActive(false);
	}
	
	
	public void showDialog(DialogData newDialog, FieldMonster leftMonster = null, FieldMonster rightMonster = null, Common.VoidDelegate onDialogShown = null)
	{
		// A dialog is still open and did not end through a teleport, so its callback is called
		// before onDialogFinished is replaced.
		if(isShown && !teleported)
		{
			if(onDialogFinished != null)
			{
				onDialogFinished();
			}
			
		}
		DialogRemoveID = newDialog.id;
		teleportNextBlock = true;
		
		// Stops fade tweens left running by an earlier custom button so both overlays start
		// hidden.
		HOTween.Kill(Fade);
		Fade.alpha = 0.0f;
		HOTween.Kill(FadeText);
		FadeText.alpha = 0.0f;
		
		LeftMonster = leftMonster;
		RightMonster = rightMonster;
		
		BattlefieldWindow.instance.hideBattleMessage();
				
		onDialogFinished = onDialogShown;
		_currentDialog = newDialog;
		
		FieldController.instance.Pause(true);
		FieldController.instance.DestroyAllBubbles();
		if(NewEnemyWindow.IsInstantiatedAndShown())
			NewEnemyWindow.instance.HideNewMonster();
		WindowManager.ShowWindow(NAME);
	}
	
	
	public static System.DateTime lastHideTime = DateTime.MinValue;
	
	public override void Show ()
	{
		if(EnergyWindow.IsInstantiatedAndShown())
			WindowManager.HideWindow(EnergyWindow.NAME, true);
		
		FieldController.instance.DestroyAllBubbles();

		MoveMonstersController.SetMoveMode(MoveMonstersController.MoveMode.DISABLE_ALL_MODE, true);
		
		base.Show ();
		if(isStarted)
		{
			StartDialog();
		}
		else
		{
			onStarted = StartDialog;
		}
		
		BattlefieldWindow.instance.hideBattleFade(0f);
		
		TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.SPEECH_WINDOW_OPENED);
	}
	
	public override void Hide ()
	{
		if(onHided != null)
			onHided();
		onHided = null;
		
		lastHideTime = DateTime.Now;
		
		base.Hide ();

		MoveMonstersController.SetMoveMode(MoveMonstersController.prevSavedMoveMode, false);
		
		TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.SPEECH_WINDOW_CLOSED);

		BattlefieldWindow.setMoveButtonIcon(true);
	}
	
	/// <summary>
	/// Turns the cinema fade on over FLY_TIME and only after that delay hides field effects and
	/// draws the first bubble.
	/// </summary>
	private void StartDialog()
	{		
		Common.VoidDelegate tweenActionFlyIn = delegate()
		{
			FieldController.instance.HideAllEffects(true);
			initDialog();
			CheatButtonListener.EnableHUD(false);
		};
		
		WindowManager.instance.SetCinemaFadeEnabled(true, FLY_TIME, null);
		Initializer.WaitForProcedure(FLY_TIME, tweenActionFlyIn);
	}

	private void EndDialog()
	{
		// Guard against being entered twice; endDialogAction clears it after the window hides.
		if(endingDialog)
		{
			return;
		}
		endingDialog = true;
		
		if(curBubble != null)
		{
			curBubble.HideNDestroy();
		}
		
		// Starts empty; the finish_level timer below calls this variable only when it fires, and
		// by then it holds the body assigned after the if block, because the closure reads the
		// variable, not its value at this point.
		Common.VoidDelegate CompleteAcion = delegate 
		{

		};
		
		if(_currentDialog.finish_level)
		{
			TopPanel.bankBlocked = true;
			UserDataStorage.ResetBuffsAndHealth();

			MoveMonstersController.SetMoveMode(MoveMonstersController.MoveMode.NO_MOVE,  false);

			// Example with 3 units: the loop walks i = 2, 1, 0, so units teleport away at 0.5, 0.3
			// and 0.1 seconds, and the level end runs at 0.2 * 3 + 0.4 = 1.0 seconds, after the
			// last unit.
			int count = FieldArmyController.instance.ArmyUnits.Count;

			for(int i = (FieldArmyController.instance.ArmyUnits.Count -1); i > -1; i--)
			{				
				FieldMonster monster = FieldArmyController.instance.ArmyUnits[i];
				Common.VoidDelegate action = delegate
				{
					monster.ShowEffect(SkillEffect.EffectType.TELEPORT_AWAY);		
					monster.ApplySceneryDamage();
				};
				
				Initializer.WaitForProcedure(0.2f * i + 0.1f, action);
			}

			Common.VoidDelegate finishLevelAction = delegate
			{
				FieldController.TryShowLevelEnded(true);
				CompleteAcion();
				bubble_changing = false;				
			};

			Initializer.WaitForProcedure(0.2f * count + 0.4f, finishLevelAction);

			nextButton.SetActive(false);
		}


		CompleteAcion = delegate 
		{
			FieldController.instance.HideAllEffects(false);
			
			Common.VoidDelegate endDialogAction = delegate
			{
				bubble_changing = false;
				FieldController.instance.Unpause();
				WindowManager.HideWindow(NAME, true);
				if(onDialogFinished != null)
				{
					onDialogFinished();
				}
				endingDialog = false;
			};
			Initializer.WaitForProcedure(FLY_TIME, endDialogAction);
		};

		// For a finish_level record the delayed finishLevelAction calls CompleteAcion instead.
		if (!_currentDialog.finish_level)
			CompleteAcion();


	}
	private SpeechBubble curBubble = null;
	private bool endingDialog = false;
	private bool teleported = false;
	
	private bool bubble_changing = false;
	
	/// <summary>
	/// The localization key is "#dialog_" plus the record id. If the speaker for the record's side
	/// is null, the record is skipped through nextDialog. Positions other than LEFT and RIGHT draw
	/// no bubble.
	/// </summary>
	private void initDialog()
	{
		string localizedDialog = Localization.instance.Get("#dialog_" + _currentDialog.id);
		switch(_currentDialog.monsterPosition)
		{
		case DialogData.MonsterPosition.LEFT: 
			if(LeftMonster != null)
			{
				if(curBubble != null)
					curBubble.HideNDestroy();
				curBubble = SpeechBubble.CreateDialogSpeechBubble(LeftMonster, localizedDialog);
			}
			else
			{
				nextDialog();
			}
			break; 
		case DialogData.MonsterPosition.RIGHT: 
			if(RightMonster != null)
			{
				if(curBubble != null)
					curBubble.HideNDestroy();
				curBubble = SpeechBubble.CreateDialogSpeechBubble(RightMonster, localizedDialog);
			}
			else
			{
				nextDialog();
			}
			break;
		}
		
		if(_currentDialog.showButton)
		{
			customButtonLabel.text = Localization.instance.Get("#dialog_" + _currentDialog.id + "_button");
			FadeText.text = Localization.instance.Get("#dialog_" + _currentDialog.id + "_tween_label");
			customButton.SetActive(true);
			nextButton.SetActive(false);
		}
		else
		{
			customButton.SetActive(false);
			nextButton.SetActive(true);
		}
		// Clears the lock set by a click, so the next click is accepted.
		bubble_changing = false;
	}
	
	
	
	/// <summary>
	/// Ignores clicks while a change is running. Timers, with FADE_DELAY 1.2: overlays tween in
	/// over 0.3 s, then at 0.9 s the teleport flag, NPC damage, monster replacement and custom
	/// command run, at 1.5 s the overlays fade out, and at 1.8 s onTweenFinish advances if the
	/// record has no custom command.
	/// </summary>
	private void customButtonClick()
	{
		if(bubble_changing)
			return;
		bubble_changing = true;
		
		if(curBubble != null)
		{
			curBubble.HideNDestroy();
			curBubble = null;
		}
		Common.VoidDelegate fadeAction = delegate 
		{
			if(_currentDialog.show_fade)
			{	
				HOTween.To(Fade, FADE_TIME,	new TweenParms().Prop("alpha", 0));
				HOTween.To(FadeText, FADE_TIME,	new TweenParms().Prop("alpha", 0));
			}
		};
		
		Common.VoidDelegate teleportAction = delegate 
		{
			teleportNextBlock = false;
			if(_currentDialog.teleportToRow > 0)
			{
				teleported = true;
			}
			
		};
		
		Common.VoidDelegate actionMove = delegate 
		{
			// Default cell is two columns past completedRows in row monster_y; with destroyPrev
			// the removed right monster's cell is reused.
			Vector2 coords = new Vector2(FieldController.instance.completedRows + 2, _currentDialog.monster_y);
			if(_currentDialog.destroyPrev && (RightMonster != null))
			{
				coords = RightMonster.Coords;
				
				FieldController.instance.npcMonsters.Remove(RightMonster);
				if(RightMonster is EnemyMonster)
				{
					FieldController.instance.EnemyMonsters.Remove(RightMonster as EnemyMonster);
				}
				GameObject.Destroy(RightMonster.gameObject);
			}
			
			if(_currentDialog.createMonsterId > 0)
			{
				// Cell to local position: cell (5, 3) gives (396, 146, -1).
				Vector3 pos = new Vector3((coords.x-1) * 99f, (coords.y-1) * 73f, -1f);
				
				MonsterData data = MonsterDataHelper.GetMonsterDataById(_currentDialog.createMonsterId);
				
				FieldMonster mon = (PrefabCreator.CreateFieldMonster(FieldController.instance.MonsterAndObjects, pos, data, coords, MonsterData.OwnerType.NO_OWNER));
				mon.DialogRemoveNum = DialogRemoveID;
				mon.setDepth((int)(coords.y));
				mon.ApplyEulerAngles(FieldCreator.ENEMY_ANGLE);
				mon.Data.Owner = MonsterData.OwnerType.NO_OWNER;
				RightMonster = mon;
				
				FieldController.instance.npcMonsters.Add(mon);
			}
		};
		
		Common.VoidDelegate applyDmgAction = delegate
		{
			if(_currentDialog.apply_damage_to_npc)
				foreach(FieldMonster monster in FieldController.instance.npcMonsters)
				{
					monster.ApplyDamageToNPC();
				}
		};
		
		Common.VoidDelegate onTweenFinish = delegate 
		{
			// After the teleport timer cleared the flag, the dialog moves on; if showDialog set
			// the flag again in between, this call only clears it.
			if(!teleportNextBlock)
			{
				nextButton.SetActive(true);
				nextDialog();
			}
			teleportNextBlock = false;
		};
		
		Common.VoidDelegate complete_streamAction = delegate
		{
			// Builds the warlord list from start armies with a key above 0 and opens
			// ChooseHeroWindow; the dialog goes on only when onTweenFinish runs after a hero is
			// picked.
			if(_currentDialog.customCommand == "show_choose_hero")
			{
				TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.CHOOSE_HERO_WINDOW_OPENED);
				
				Dictionary<int, MonsterData> warlords = new Dictionary<int, MonsterData>();
				foreach(KeyValuePair<int, PlayerDataHelper.StartArmy> pair in PlayerDataHelper.StartArmies)
				{
					if(pair.Key > 0)
					{
						warlords.Add(pair.Key, MonsterDataHelper.GetMonsterDataById(pair.Value.warlordId));
					}
				};
				
				ChooseHeroWindow.ElementChosenDelegate OnElemChosenDel = delegate(int index) 
				{		
					Common.VoidDelegate onTweenedWithDelegate = delegate
					{
						WindowManager.HideWindow(ChooseHeroWindow.NAME, true);
						WindowManager.TempShowAllHiddenWindows();
						
						TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.CHOOSE_HERO_WINDOW_CLOSED);
						
						WindowManager.instance.SetCinemaFadeEnabled(true);
						
						// Each start army entry is swapped for the stock save data of its monster
						// id, keeping only the entry's ArmyPlace.
						List<MonsterSaveDataObscured> armyList = new List<MonsterSaveDataObscured>();
						foreach(MonsterSaveDataObscured monster in PlayerDataHelper.GetStartArmy(index))
						{
							MonsterSaveDataObscured data = MonsterDataHelper.GetMonsterDataById(monster.monster_id).SaveData;
							data.ArmyPlace = monster.ArmyPlace;
							armyList.Add(data);
						}
						
						PlayerDataHelper.StartMonstersList = armyList;
						PlayerDataHelper.WarlordId = PlayerDataHelper.StartArmies[index].warlordId;
						
						MonsterData MonsterForStats = MonsterDataHelper.GetMonsterDataById(PlayerDataHelper.WarlordId);
						Debug.Log(PlayerDataHelper.WarlordId + " CHOSEN AS WARLORD");
						if(StatisticsHelper.STATISTIC_INITED)
						{
							StatisticsHelper.SendGameProgress("WarlordChosen");
							
							string category = "Sections" + ":" + "WarlordChosen" + ":" + MonsterForStats.image;
							GA.API.Design.NewEvent(category);
							
							StatisticsHelper.SendFlury("Warlord_chosen", new Dictionary<string, string> { { "warlord", MonsterForStats.image } });
						}
								
						for(int i = 0; i < PlayerDataHelper.StartMonstersList.Count; i++)
						{
							MonsterData monster = MonsterData.ApplySaveData(PlayerDataHelper.StartMonstersList[i]);
							// Army place to cell and position: with completedRows 4 and ArmyPlace
							// (1, 2), the cell is (5, 1) and the position is (396, 292, -1).
							Vector2 pos = new Vector2(FieldController.instance.completedRows + 1 - monster.ArmyPlace.x, monster.ArmyPlace.y) + new Vector2(1, -1);
							Vector3 realpos = new Vector3(99f * (pos.x-1), 73f * (5f - pos.y), -1f);
							EnemyMonster mon = FieldCreator.instance.PlaceMonster(monster, realpos, pos, true, 1);
							mon.ShowEffect(SkillEffect.EffectType.TRANSFORM);
							// The chosen warlord becomes the right speaker for the records that
							// follow.
							if(monster.monster_id == PlayerDataHelper.WarlordId)
							{
								RightMonster = mon;
							}
						}
						

						
						onTweenFinish();
					};
					
					WindowManager.instance.TweenWindowChangeFadeWithDelegate(onTweenedWithDelegate);
				};
				
				ChooseHeroWindow.LocalizeDelegate HeroNameDel = delegate(int index) 
				{	
					return warlords[index].GetName();
				};
				
				ChooseHeroWindow.LocalizeDelegate HeroDescrDel = delegate(int index) 
				{	
					return Localization.instance.Get("#warlord_descr_" + index);
				};
				
				ChooseHeroWindow.LocalizeDelegate ChooseLabelDel = delegate(int index) 
				{	
					return Localization.instance.Get("#choose");
				};
				
				ChooseHeroWindow.LocalizeDelegate CornerTipDel = delegate(int index) 
				{	
					return Localization.instance.Get("#choose_warlord_tip");
				};
				
				ChooseHeroWindow.BoolDelegate CornerTipActiveDel = delegate(int index) 
				{	
					return true;
				};
				
				int rindex = UnityEngine.Random.Range(0, warlords.Keys.Count-1);
				rindex = new List<int>(warlords.Keys)[rindex];
				
				Common.VoidDelegate OnWindowOpenedDel = delegate
				{
					WindowManager.TempHideAllWindowsExept(ChooseHeroWindow.NAME);
					WindowManager.instance.SetCinemaFadeEnabled(false);
					
				};
				
				ChooseHeroWindow.instance.InitChoosing(warlords, OnElemChosenDel, 
				                                       Localization.instance.Get("#choose_your_hero"), 
				                                       HeroNameDel, HeroDescrDel, ChooseLabelDel, CornerTipDel, CornerTipActiveDel,
				                                       rindex, 
				                                       OnWindowOpenedDel,false);
			}
			else if(_currentDialog.customCommand == "finish_first_level")
			{
			}
			
			
		};
		
		if(_currentDialog.show_fade)
		{	
			HOTween.To(Fade, FADE_TIME,	new TweenParms().Prop("alpha", 0.8f));
			HOTween.To(FadeText, FADE_TIME,	new TweenParms().Prop("alpha", 1));
		}
		
		Initializer.WaitForProcedure(FADE_DELAY * 1.25f, fadeAction);
		Initializer.WaitForProcedure(FADE_DELAY * 0.75f, teleportAction);
		Initializer.WaitForProcedure(FADE_DELAY * 0.75f, applyDmgAction);
		Initializer.WaitForProcedure(FADE_DELAY * 0.75f, actionMove);
		Initializer.WaitForProcedure(FADE_DELAY * 0.75f, complete_streamAction);
		
		
		// Custom commands skip this timer; the hero choice path calls onTweenFinish itself.
		if(_currentDialog.customCommand == string.Empty)
			Initializer.WaitForProcedure(FADE_DELAY * 1.5f, onTweenFinish);
		
		customButton.SetActive(false);
	}
	
	/// <summary>
	/// The guard stops only while a bubble exists; customButtonClick clears curBubble, so its
	/// onTweenFinish can still advance while bubble_changing is set. Quest ids of -1 mean no quest,
	/// and a next id of 0 or below ends the chain.
	/// </summary>
	private void nextDialog()
	{
		if(bubble_changing && curBubble != null)
			return;
		
		
		
		bubble_changing = true;
		
		if(_currentDialog.createDraggableNPC)
		{
			DraggableNPC.CreateDraggableNPC(RightMonster.transform.parent, RightMonster.transform.localPosition, RightMonster.Data, RightMonster.Coords);
		}

		if(_currentDialog.endQuestId != -1)
		{
			QuestHandler.CompleteScriptQuest(_currentDialog.endQuestId);
		}
		
		if(_currentDialog.startQuestId != -1)
		{
			QuestHandler.StartScriptQuest(_currentDialog.startQuestId);
		}
		
		if(_currentDialog.next <= 0)
		{
			EndDialog();
		}
		else
		{
			DialogData nextDialog = DialogDataHelper.getDialogById(_currentDialog.next);
			_currentDialog = nextDialog as DialogData;
			initDialog();
		}
	}
	
	
}
