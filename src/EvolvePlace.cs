/*
 * Drives one slot in the evolve screen, either the evolve target or an ingredient place. The slot
 * shows a monster picture tinted by its MonsterState and an action button whose label, sprite and
 * collider depend on that state. The Init methods work out the state from recipe knowledge,
 * backpack contents and level, then pass it to SetStateUI, which stores it, redraws the picture
 * through SetPicture and toggles the info button. InitEvolvePlace(MonsterData, ...) takes the
 * monster out of the backpack, and ResetEvolvePlace returns it when the state is CAN_EVOLVE or
 * NO_EVOLVE_LEVEL. Clicks are routed to EvolveWindow, BackPackWindow and related windows based on
 * the state and on whether this is the target slot.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvolvePlace : MonoBehaviourExt
{	
	/// <summary>
	/// Delay and flight time passed to SkillEffect.CreateFlyingEffect in ShowEvolveEffect.
	/// </summary>
	public const float FLY_EFFECT_DELAY = 0.8f;
	public const float FLY_EFFECT_TIME = 1.2f;    

	/// <summary>
	/// UNKNOWN_COLOR draws the monster as an opaque black silhouette. Only KNOWN_COLOR's alpha is
	/// used, applied on top of the monster's own color.
	/// </summary>
	private static Color UNKNOWN_COLOR = new Color(0.0f, 0.0f, 0.0f, 1.0f);
	private static Color KNOWN_COLOR = new Color(1.0f, 1.0f, 1.0f, 0.627451f);
	private static Color NORMAL_BG_COLOR = new Color(1.0f, 1.0f, 1.0f, 1.0f);
	private static Color TINTED_BG_COLOR = new Color(0.5f, 0.5f, 0.5f, 1.0f);
	/// <summary>
	/// Offsets the effect's start point along z from the slot's position; the end point is then
	/// given the same z.
	/// </summary>
	private static Vector3 EFFECT_SHIFT   = new Vector3 (0, 0, -3);

	/// <summary>
	/// NO marks a slot cleared by ResetEvolvePlace. CAN_EVOLVE and NO_EVOLVE_LEVEL mean a monster
	/// taken from the backpack sits here, with or without the level it needs.
	/// </summary>
	public enum MonsterState{
		NO = 0,
		UNKNOWN,
		KNOWN,
		NO_EVOLVE_LEVEL,
		CAN_EVOLVE,
		NO_MONSTER,
		NO_IN_BACKPACK
	}     

	/// <summary>
	/// True when the slot holds a monster in one of the two placed states, or when the player still
	/// has an available copy with the same id.
	/// </summary>
	public bool HasInBackpack
	{
		get
		{
			if ( !HasMonster )
				return false;

			return state == MonsterState.CAN_EVOLVE
					|| state == MonsterState.NO_EVOLVE_LEVEL
					|| UserDataStorage.GetAvailableMonsterById(Monster_Pic.Data.monster_id) != null;
		}
	}

	private Monster _Monster_Pic;
	public Monster Monster_Pic {
		get {
			if(_Monster_Pic == null)
				_Monster_Pic = transform.Find("Monster").GetComponent<Monster>();	
			return _Monster_Pic;}
	}

	private UISprite _PlaceImg;
	private UISprite PlaceImg
	{
		get
		{
			if(_PlaceImg == null)
				_PlaceImg = transform.Find("PlaceImg").GetComponent<UISprite>();
			return _PlaceImg;
		}
	}

	GameObject _infoButton;
	private GameObject infoButton
	{
		get
		{
			if (_infoButton == null)
			{
				_infoButton = transform.Find("InfoButton").gameObject;
			}

			return _infoButton;
		}

	}

	GameObject _actionButton;
	private GameObject actionButton
	{
		get
		{
			if (_actionButton == null)
			{
				_actionButton = transform.Find("ActionButton").gameObject;
				// The click handler is attached only once, when the button is first resolved,
				// because the field stays cached afterwards.
				ButtonEventListener.AddFunctionToButton(_actionButton, OnActionClicked);
			}
            
			return _actionButton;
		}   
	}

	BoxCollider _actionButtonBoxCollider;
	BoxCollider actionButtonBoxCollider
	{
		get
		{
			if (_actionButtonBoxCollider == null)
			{
				_actionButtonBoxCollider = actionButton.transform.GetComponent<BoxCollider>();
			}

			return _actionButtonBoxCollider;		
		}
	}


	UILabel _actionButtonLabel;
	UILabel actionButtonLabel
	{
		get
		{
			if (_actionButtonLabel == null)
			{
				_actionButtonLabel = actionButton.transform.Find("Label").GetComponent<UILabel>();
			}

			return _actionButtonLabel;
		}
	}			

	GameObject _actionSearchSprite;
	GameObject actionSearchSprite
	{
		get
		{
			if (_actionSearchSprite == null)
			{
				_actionSearchSprite = actionButton.transform.Find("SearchSprite").gameObject;
			}

			return _actionSearchSprite;
		}    
	}   

	GameObject _actionBGSprite;
	GameObject actionBGSprite
	{
		get
		{
			if (_actionBGSprite == null)
			{
				_actionBGSprite = actionButton.transform.Find("Background").gameObject;
			}

			return _actionBGSprite;
		}
	}     	

	public MonsterState state;
	public int level_for_evolve;
	/// <summary>
	/// Stays -1 until InitEvolveTarget reads it from the monster's evolve_unlock_level.
	/// </summary>
	public int level_unlock_evolve = -1;
	/// <summary>
	/// Set by InitEvolveTarget and never cleared in this class, so a slot used as the target keeps
	/// the target click behavior.
	/// </summary>
	bool isEvolveTarget;

	public bool HasMonster
	{
		// A monster_id of zero or below counts as an empty slot.
		get { return Monster_Pic.Data != null && Monster_Pic.Data.monster_id > 0; }
	}

	public bool HasMonsterInBackpack
	{
		get { return HasMonster && (state == MonsterState.CAN_EVOLVE || state == MonsterState.NO_EVOLVE_LEVEL); }
	}   

	/// <summary>
	/// Marks this slot as the evolve target, loads the monster data with the player's skin applied,
	/// and sets KNOWN or UNKNOWN based on recipe knowledge. evolve_index must be a valid index into
	/// evolve_unlock_level.
	/// </summary>
	public void InitEvolveTarget(int monster_id, int evolve_index = -1)
	{
		isEvolveTarget = true;
		MonsterData monster_data = MonsterDataHelper.GetMonsterDataById(monster_id, true);
		monster_data.ApplyPlayerSkin();

		bool known = monster_data.KnownForRecipeMonster();
		if ( known )
		{
			state = MonsterState.KNOWN;           
		}
		else
		{
			state = MonsterState.UNKNOWN;
		}

		level_unlock_evolve = monster_data.evolve_unlock_level[evolve_index];
		SetStateUI(monster_data, state);
	}

	/// <summary>
	/// Unknown or cleared slots keep their state. Any other state, including NO_EVOLVE_LEVEL and
	/// NO_IN_BACKPACK, becomes CAN_EVOLVE or KNOWN.
	/// </summary>
	public void UpdateEvolveResult(bool can_evolve)
	{
		if (state == MonsterState.UNKNOWN || state == MonsterState.NO)
			return;
      
		state = can_evolve ? MonsterState.CAN_EVOLVE : MonsterState.KNOWN;
		SetStateUI(Monster_Pic.Data, state);
	}   

	/// <summary>
	/// Sets up a place from a monster id without touching the backpack. An unknown recipe gives
	/// UNKNOWN, and a known one gives NO_IN_BACKPACK or KNOWN depending on the flag. A zero id
	/// overrides all of this with NO_MONSTER, which makes SetPicture deactivate the whole slot.
	/// </summary>
	public void InitEvolvePlace(int monster_id, int _level_for_evolve, bool noInBackpack = false)
	{
		level_for_evolve = _level_for_evolve;
		MonsterData monster_data = MonsterDataHelper.GetMonsterDataById(monster_id, true);
		// The null check sends a missing id to UNKNOWN, and SetPicture then skips drawing because
		// the data is null.
		bool known = monster_data != null && monster_data.KnownForRecipeMonster();

		if ( known )
		{
			if ( noInBackpack )
			{
				state = MonsterState.NO_IN_BACKPACK;
			}
			else
			{
				state = MonsterState.KNOWN;
			}
		}
		else
		{
			state = MonsterState.UNKNOWN;
		}

		if(monster_id == 0)
			state = MonsterState.NO_MONSTER;

		SetStateUI(monster_data, state);
	}

	/// <summary>
	/// Places a specific monster. If its recipe is known and an available copy is in the backpack,
	/// that copy is removed and the state depends on level. For example, level 20 against a
	/// level_for_evolve of 25 gives NO_EVOLVE_LEVEL, while level 25 gives CAN_EVOLVE.
	/// </summary>
	public void InitEvolvePlace(MonsterData _monster, int _level_for_evolve)
	{
		level_for_evolve = _level_for_evolve;
		bool known = _monster.KnownForRecipeMonster();

		if ( known )
		{
			bool inBackpack = UserDataStorage.HasAvailableMonsterInBackpack(_monster);
			if ( inBackpack )
			{
				UserDataStorage.RemoveMonsterFromBackpack(_monster, true);
				bool hasLevel = _monster.level >= level_for_evolve;

				state = hasLevel ? MonsterState.CAN_EVOLVE : MonsterState.NO_EVOLVE_LEVEL;
			}
			else
			{
				state = MonsterState.KNOWN;
			}
		}
		else
		{
			state = MonsterState.UNKNOWN;
		}

		SetStateUI(_monster, state);
	}
		
	/// <summary>
	/// Every state change goes through here. The state is stored first so that UpdateButtons reads
	/// the new value.
	/// </summary>
	public void SetStateUI(MonsterData _monster, MonsterState m_state)
	{      
		state = m_state;
		SetPicture(_monster, m_state);        
		UpdateButtons();                    
	}       

	/// <summary>
	/// With data, it replaces the picture's data only when the id or real_id differs, tints the
	/// picture by state, and sets up the action button. Without data, it only hides the action
	/// button. In both cases the GameObject is deactivated only for NO_MONSTER.
	/// </summary>
	public virtual void SetPicture(MonsterData _monster, MonsterState m_state)
	{
		if ( _monster != null )
		{
			if (Monster_Pic is BackpackMonster)
			{
				(Monster_Pic as BackpackMonster).ShowTopLevelIndicator = (m_state != MonsterState.KNOWN);
			}

			if ((Monster_Pic.Data.real_id != _monster.real_id) ||
					(Monster_Pic.Data.monster_id != _monster.monster_id))
			{
				Monster_Pic.Data = _monster;
			}

			// States without a case, NO and NO_MONSTER, keep opaque white.
			Color color = Color.white;          
			color.a = 1.0f;          

			switch (m_state)
			{
			case MonsterState.UNKNOWN:
				color = UNKNOWN_COLOR;
				break;
			case MonsterState.KNOWN:
				color = new Color(_monster.color.r, _monster.color.g, _monster.color.b, KNOWN_COLOR.a);
				break;
			case MonsterState.NO_EVOLVE_LEVEL:
				color = (_monster.color);
				break;
			case MonsterState.CAN_EVOLVE:
				color = (_monster.color);
				break;
			case MonsterState.NO_IN_BACKPACK:
				color = new Color(_monster.color.r, _monster.color.g, _monster.color.b, KNOWN_COLOR.a);
				break;
			}          
            
			Monster_Pic.Image.color = color;            

			Monster_Pic.EvolveRecipeKnown = m_state != MonsterState.UNKNOWN && m_state != MonsterState.NO_MONSTER;

			bool can_evolve_to = _monster.CanEvolveTo();
			// The search icon shows for an unowned monster that cannot be evolved into. A labelled
			// button shows "fuse" when the level is too low, or "evolve" when an unowned monster
			// can be evolved into.
			bool show_search = m_state == MonsterState.NO_IN_BACKPACK && !can_evolve_to;
			bool show_buttons = m_state == MonsterState.NO_EVOLVE_LEVEL || (m_state == MonsterState.NO_IN_BACKPACK && can_evolve_to);

			actionButton.SetActive((m_state == MonsterState.NO_EVOLVE_LEVEL) || (m_state == MonsterState.NO_IN_BACKPACK));
			actionButtonLabel.text = show_buttons ? (m_state == MonsterState.NO_EVOLVE_LEVEL ? Localization.instance.Get("#evolve_action_fuse") : Localization.instance.Get("#evolve_action_evolve")) : string.Empty;

			// Until evolve_find_block_level is completed, the button is grey and its collider is
			// off, so it takes no clicks. After that, NO_EVOLVE_LEVEL gets yellow while fusing is
			// still locked, and every other case gets green.
			if ( UserDataStorage.LevelCompleted(MapLevelDataObscured.evolve_find_block_level ) )
            {
                MyUtil.SetUIButtonSprite(m_state == MonsterState.NO_EVOLVE_LEVEL && !UserDataStorage.LevelCompleted(MapLevelDataObscured.FuseUnlockLevel) ? UIButtonType.Big_Yellow : UIButtonType.Big_Green, actionButton.GetComponent<UIImageButton>(), actionButtonLabel);
                actionButtonBoxCollider.enabled = true;
            }
			else
			{
				MyUtil.SetUIButtonSprite(UIButtonType.Grey, actionButton.GetComponent<UIImageButton>(), actionButtonLabel);
				actionButtonBoxCollider.enabled = false;
			}

			actionSearchSprite.SetActive(show_search);
			actionBGSprite.SetActive(show_buttons);

			// The collider grows to fit the search icon: center y 60 and height 120 when the icon
			// shows, center y 0 and height 60 when it does not.
			float bg_scale = show_search ? 60f : 0.0f;

			actionButtonBoxCollider.center = new Vector3(actionButtonBoxCollider.center.x, bg_scale, actionButtonBoxCollider.center.z);
			actionButtonBoxCollider.size = new Vector3(actionButtonBoxCollider.size.x, bg_scale + 60f, actionButtonBoxCollider.size.z);
		}
		else
		{
			actionButton.SetActive(false);
		}

		gameObject.SetActive(m_state != MonsterState.NO_MONSTER);
 
	}

	public void SetHighlighted(bool _highlighted)
	{
		Color c = _highlighted ? NORMAL_BG_COLOR : TINTED_BG_COLOR;
		PlaceImg.color = c;
	}

	private void UpdateButtons()
	{
		infoButton.SetActive(state == MonsterState.NO_EVOLVE_LEVEL);
	}      

	/// <summary>
	/// Clears the slot to NO with empty data and hides both buttons. When return_to_backpack is set
	/// and the slot held a backpack monster, it first fires a tutorial trigger for monster id 40,
	/// for the warlord, or for a registered EVOLVE_&lt;id&gt;_UNCHOSEN trigger, then returns the
	/// monster to the backpack.
	/// </summary>
	public void ResetEvolvePlace(bool return_to_backpack = true)
	{
		if (return_to_backpack)
		{
			if (state == MonsterState.NO_EVOLVE_LEVEL || state == MonsterState.CAN_EVOLVE)
			{
				if (Monster_Pic.Data.monster_id == 40)
				{
					TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.EVOLVE_WOLF_UNCHOSEN);
				}
				else if (Monster_Pic.Data.real_id == UserDataStorage.WarlordRealId)
				{
					TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.EVOLVE_WARLORD_UNCHOSEN);
				}
                else if( TutorialListener.HasCustomTrigger( "EVOLVE_" + Monster_Pic.Data.monster_id + "_UNCHOSEN" ) )
                    TutorialListener.GetTrigger( "EVOLVE_" + Monster_Pic.Data.monster_id + "_UNCHOSEN" );

				// This runs after the triggers and before Data is replaced, while Monster_Pic.Data
				// still holds the monster being returned.
				UserDataStorage.PlaceMonsterToBackpack(Monster_Pic.Data, true, true, false, false);
			}
		}
        
		state = MonsterState.NO;
		Monster_Pic.Data = new MonsterData();

		infoButton.SetActive(false);
		actionButton.SetActive(false);
	}

	public void ShowEvolveEffect(Vector3 endGlobalPos)
	{
		// The effect flies from a point slightly shifted from this slot to endGlobalPos, which is
		// flattened to the start point's z.
		Vector3 flyFrom   = transform.position + EFFECT_SHIFT;
		endGlobalPos.z    = flyFrom.z;
		SkillEffect.CreateFlyingEffect (transform, SkillEffect.EffectType.EVOLVE_SMALL, flyFrom, endGlobalPos, FLY_EFFECT_TIME, FLY_EFFECT_DELAY); 
	}

	public void DestroyEvolveEffect()
	{
		SkillEffect.DestroyEffect(transform, SkillEffect.EffectType.EVOLVE_SMALL);
	}

	public void OnPlaceClick()
	{
		// Clicks are ignored while another window is open above the evolve window.
		if ( WindowScriptCore<EvolveWindow>.instance.HasWindowsOverThis() )
		{
			return;
		}

		if (isEvolveTarget)
		{
			// Clicking a filled target slot empties the evolve window, clears its stack and goes
			// back to the backpack with the current filters. This happens only while none of the
			// tutorial steps (5,3), (5,4) and (5,5) has been shown.
			if (HasMonster && !TutorialListener.TutorialShown(5, 3) &&
				!TutorialListener.TutorialShown(5, 4)  &&
				!TutorialListener.TutorialShown(5, 5))
			{		                
				SoundManager.Play("int_monster_place");

				WindowScriptCore<EvolveWindow>.instance.EmptyAll();
				EvolveWindow.ClearStack();                
				List<BackPackFilterController.FilterType> cur_filters = BackpackUnitsController.instance.curFilters;
				WindowScriptCore<BackPackWindow>.instance.ShowByFilter(cur_filters, null, false, true);
				BackpackUnitsController.instance.BackToPreviousPosition();            
			}
		}
		else if (state == MonsterState.CAN_EVOLVE || state == MonsterState.NO_EVOLVE_LEVEL)
		{                        
			SoundManager.Play("int_monster_place");

			// Clicking a placed ingredient asks the evolve window to remove it.
			WindowScriptCore<EvolveWindow>.instance.RemoveIngredient(Monster_Pic.Data);
            
		}
	}    

	/// <summary>
	/// Opens the evolve info picture for this monster unless the monster info window is already
	/// shown.
	/// </summary>
	private void ShowNoEvolveLevel()
	{
		if (!WindowScriptCore<MonsterInfoWindow>.IsInstantiatedAndShown())
		{
			WindowScriptCore<MonsterPictureWindow>.instance.ShowEvolveInfo(Monster_Pic.Data, level_for_evolve);
		}
	}

	/// <summary>
	/// In NO_EVOLVE_LEVEL, it opens fusing for this monster once fusing is unlocked, and a locked
	/// notice otherwise. In NO_IN_BACKPACK, it opens the monster's recipe if it can be evolved
	/// into, and its info otherwise. AddCurToStack pushes the current evolve view before switching
	/// away.
	/// </summary>
	private void OnActionClicked()
	{
		if (state == MonsterState.NO_EVOLVE_LEVEL)
		{
			if (UserDataStorage.LevelCompleted(MapLevelDataObscured.FuseUnlockLevel))
			{
				EvolveWindow.AddCurToStack();
				MonsterData monData4Fuse = Monster_Pic.Data;
				WindowScriptCore<BackPackWindow>.instance.SwitchToFuse(monData4Fuse, true);
			}
			else
			{
				FuseLockedWindow.ShowFuseLocked();
			}				
		}
		else if (state == MonsterState.NO_IN_BACKPACK)
		{            
			if (Monster_Pic.Data.CanEvolveTo())
			{
				EvolveWindow.AddCurToStack();                
				WindowScriptCore<EvolveWindow>.instance.SetMonsterOrMaterial(Monster_Pic.Data, EvolveWindow.TargetMonsterState.Recipe);
			}
			else
			{
				MonsterCompareWindow.ShowMonsterInfo(Monster_Pic.Data, true);
			}	
		}
	}
}
