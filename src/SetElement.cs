/*
 * Displays one set in the sets window. InitSet stores the SetData, fills the icon, name,
 * description and tooltip, then calls UpdateSet, which lays out the set's requirements across five
 * element slots and colors the action button by completion. Clicking the button either claims a
 * complete set, with a reward animation and a unit recount, or forgets an incomplete one; both
 * paths remove this row from SetWindow. Child widgets are looked up by path on first use and
 * cached. InitSet must run before UpdateSet or a click, since both read curSet.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class SetElement : MonoBehaviourExt {
	private GameObject _finishedContainer;
	private DescriptionShower _descrShower;
	private UISprite _image;
	private UISprite _round;
	private UISprite _imageCheck;
	private UILabel _description;
	private UILabel _name;
	private UIImageButton _actionButton;
	private UILabel _actionButtonLabel;
	private Transform _frame;
	private Transform _bg;
	private UISprite _customBG;

	private List<UISprite> _checks;
	private List<Monster> _monsters;
	private List<UILabel> _grades;
	private List<GameObject> _sets;
	private List<UISprite> _setsImages;
	private List<Transform> _setsElements;
	private List<DescriptionShower> _elementDescription;

	/// <summary>
	/// Set shown by this row; null until InitSet.
	/// </summary>
	private SetData curSet;

	#region Properties

	private GameObject finishedContainer {
		get {
			if( _finishedContainer == null ) {
				_finishedContainer = transform.Find( "Image/FinishedContainer" ).gameObject;
			}
			return _finishedContainer;
		}
	}

	private DescriptionShower descrShower {
		get {
			if( _descrShower == null ) {
				_descrShower = transform.Find( "Image" ).GetComponent<DescriptionShower>();
			}
			return _descrShower;
		}
	}
	
	private UISprite image {
		get {
			if( _image == null ) {
				_image = transform.Find( "Image/Image" ).GetComponent<UISprite>();
			}
			return _image;
		}
	}

	private UISprite round {
		get {
			if( _round == null ) {
				_round = transform.Find( "Image/Background" ).GetComponent<UISprite>();
			}
			return _round;
		}
	}

	private UISprite imageCheck {
		get {
			if( _imageCheck == null ) {
				_imageCheck = transform.Find( "Image/Check" ).GetComponent<UISprite>();
			}
			return _imageCheck;
		}
	}
	private UILabel description {
		get {
			if( _description == null ) {
				_description = transform.Find( "Description" ).GetComponent<UILabel>();
			}
			return _description;
		}
	}

	private UILabel nameLabel {
		get {
			if( _name == null ) {
				_name = transform.Find( "Name" ).GetComponent<UILabel>();
			}
			return _name;
		}
	}

	private UIImageButton actionButton {
		get {
			if( _actionButton == null ) {
				_actionButton = transform.Find( "ActionButton" ).GetComponent<UIImageButton>();
			}
			return _actionButton;
		}
	}

	private UILabel actionButtonLabel {
		get {
			if( _actionButtonLabel == null ) {
				_actionButtonLabel = actionButton.transform.Find( "Label" ).GetComponent<UILabel>();
			}
			return _actionButtonLabel;
		}
	}

	/// <summary>
	/// Child "frame" under Decor/Frame; Resize divides its width by the parent's x scale.
	/// </summary>
	private Transform frame {
		get {
			if( _frame == null ) {
				_frame = transform.Find( "Decor/Frame/frame" );
			}
			return _frame;
		}
	}

	private Transform bg {
		get {
			if( _bg == null ) {
				_bg = transform.Find( "Decor/BG" );
			}
			return _bg;
		}
	}

	private UISprite customBG {
		get {
			if( _customBG == null ) {
				_customBG = transform.Find( "Decor/CustomBG" ).GetComponent<UISprite>();
			}
			return _customBG;
		}
	}

	/// <summary>
	/// Each per-slot property triggers InitElementsArrays, which fills all seven lists at once.
	/// </summary>
	private List<UISprite> checks {
		get {
			if( _checks == null ) {
				InitElementsArrays();
			}
			return _checks;
		}
	}

	private List<Monster> monsters {
		get {
			if( _monsters == null ) {
				InitElementsArrays();
			}
			return _monsters;
		}
	}

	private List<UILabel> grades {
		get {
			if( _grades == null ) {
				InitElementsArrays();
			}
			return _grades;
		}
	}
	
	private List<GameObject> sets {
		get {
			if( _sets == null ) {
				InitElementsArrays();
			}
			return _sets;
		}
	}	
	
	private List<UISprite> setsImages {
		get {
			if( _setsImages == null ) {
				InitElementsArrays();
			}
			return _setsImages;
		}
	}

	private List<Transform> setsElements {
		get {
			if( _setsElements == null ) {
				InitElementsArrays();
			}
			return _setsElements;
		}
	}
	
	private List<DescriptionShower> elementDescription {
		get {
			if( _elementDescription == null ) {
				InitElementsArrays();
			}
			return _elementDescription;
		}
	}

	#endregion

	#region Methods

	/// <summary>
	/// Reads Elements/Element_1 to Element_5, so each list has five entries in slot order, and at
	/// most five requirements can be shown.
	/// </summary>
	private void InitElementsArrays() {
		_checks = new List<UISprite>();
		_monsters = new List<Monster>();
		_grades = new List<UILabel>();
		_sets = new List<GameObject>();
		_setsImages = new List<UISprite>();
		_elementDescription = new List<DescriptionShower>();
		_setsElements = new List<Transform>();
		
		for( int i = 1; i < 6; i++ ) {
			Transform setEl = transform.Find( "Elements/Element_" + i );
			
			_setsElements.Add( setEl );
			_checks.Add( setEl.Find( "Check" ).GetComponent<UISprite>() );
			_monsters.Add( setEl.Find( "Monster" ).GetComponent<Monster>() );
			_grades.Add( setEl.Find( "Monster/Grade" ).GetComponent<UILabel>() );
			_sets.Add( setEl.Find( "Set" ).gameObject );
			_setsImages.Add( setEl.Find( "Set/Icon" ).GetComponent<UISprite>() );
			_elementDescription.Add( setEl.GetComponent<DescriptionShower>() );
		}
	}

	/// <summary>
	/// Fits the row to the screen with W = world width minus 170. The button sits at W - 115, the
	/// background and frame span W, the custom background spans W - 16 and the description sits at
	/// W - 20. For a world width of 1200, W is 1030 and the button lands at 915.
	/// </summary>
	public void Resize() {
		actionButton.transform.localPosition = new Vector3( Initializer.instance.GetWorldWidth() - 170 - 115, actionButton.transform.localPosition.y, actionButton.transform.localPosition.z );
		// The frame's parent is scaled, so dividing by its x scale keeps the frame's visible width
		// at W.
		frame.localScale = new Vector3( ( Initializer.instance.GetWorldWidth() - 170 ) / frame.parent.localScale.x, frame.localScale.y, frame.localScale.z );
		bg.localScale = new Vector3( Initializer.instance.GetWorldWidth() - 170, bg.localScale.y, bg.localScale.z );
		customBG.transform.localScale = new Vector3( Initializer.instance.GetWorldWidth() - 170 - 16, customBG.transform.localScale.y, customBG.transform.localScale.z );
		description.transform.localPosition = new Vector3( Initializer.instance.GetWorldWidth() - 170 - 20, description.transform.localPosition.y, description.transform.localPosition.z );
	}

	public void InitSet( SetData setData ) {
		curSet = setData;
		string descr = string.Empty;
		// The tooltip uses the skill's trigger text and description when the set adds a skill; the
		// description label below always uses the set's own description.
		if( curSet.hasSkill == true && curSet.addedSkill != null ) {
			string triggerTip = curSet.addedSkill.GetTriggerText() == string.Empty ? string.Empty : curSet.addedSkill.GetTriggerText() + "\n";
			descr = triggerTip + curSet.addedSkill.GetDescription();
		} else {
			descr = curSet.GetDescription();
		}	
		descrShower.tipString = descr;
		// A non-empty customBG replaces the default background sprite; the two are always enabled
		// as opposites.
		customBG.spriteName = setData.customBG;
		customBG.enabled = setData.customBG != string.Empty;
		bg.GetComponent<UISprite>().enabled = setData.customBG == string.Empty;
		image.spriteName = curSet.icon;
		image.MakePixelPerfect();
		// Scales the icon after MakePixelPerfect so its larger side becomes 100 units.
		float imageScale = Mathf.Max(image.transform.localScale.x, image.transform.localScale.y)/100;
		image.transform.localScale /= imageScale;
		description.text = curSet.GetDescription();
		nameLabel.text = curSet.GetName();
		UpdateSet();
	}

	public void UpdateSet() {
		// Whether the set is already owned; checks and grey tints are shown only while it is not.
		bool isactive = UserDataStorage.IsSetActual( curSet.id );
		// Required sets fill the first slots as icons. With two required sets and two required
		// monsters, slots 0-1 show sets, 2-3 show monsters and slot 4 is hidden. Each loop is also
		// capped at the slot count.
		for( int i = 0; i < sets.Count && i < monsters.Count && i < curSet.requiredSets.Count; i++ ) {
			monsters[i].gameObject.SetActive( false );
			sets[i].SetActive( true );
			
			setsImages[i].spriteName = SetsDataHelper.GetSetById( curSet.requiredSets[i] ).icon;
			setsImages[i].MakePixelPerfect();
			
			// Marks a required set that is already collected.
			checks[i].enabled = UserDataStorage.IsSetActual( curSet.requiredSets[i] ) && !isactive;
			
			elementDescription[i].tipString = SetsDataHelper.GetSetById(curSet.requiredSets[i]).GetName();
			elementDescription[i].GetComponent<BoxCollider>().enabled = true;
		}
		// Monster slots start right after the set slots, so slot i reads requiredMonsters[i -
		// requiredSets.Count].
		for( int i = curSet.requiredSets.Count; i < sets.Count && i < monsters.Count && i < curSet.requiredSets.Count + curSet.requiredMonsters.Count; i++ ) {
			monsters[i].gameObject.SetActive( true );
			sets[i].SetActive( false );
			
			int id = curSet.requiredMonsters[i - curSet.requiredSets.Count];
			monsters[i].Data = MonsterDataHelper.GetMonsterDataById( id, true );

			// The grade is written as a markup tag holding the numeric grade, e.g. "[grade_3]".
			grades[i].text = "[grade_" + ( ( int )monsters[i].Data.grade ) + "]";

			// Unknown monsters are tinted grey, and known ones get a check instead.
			if(UserDataStorage.KnownBackpackMonsters.Contains(id)== false && !isactive) {
				monsters[i].applyColorTint( Color.grey );
			} 
			
			checks[i].enabled = UserDataStorage.KnownBackpackMonsters.Contains(id) == true && !isactive;

			elementDescription[i].tipString = monsters[i].Data.GetName() + " [grade_" + ( ( int )monsters[i].Data.grade ) +"]";
			elementDescription[i].GetComponent<BoxCollider>().enabled = true;
		}
		
		// Slots past all requirements are hidden and their tooltip colliders disabled.
		for( int i = curSet.requiredSets.Count + curSet.requiredMonsters.Count; i < sets.Count && i < monsters.Count; i++ ) {
			monsters[i].gameObject.SetActive( false );
			sets[i].SetActive( false );
			
			checks[i].enabled = false;
		
			elementDescription[i].GetComponent<BoxCollider>().enabled = false;
		}

		// The finished marker shows for a complete set that is not yet owned; an owned set shows
		// the check and the light round background instead.
		finishedContainer.SetActive( curSet.isComplete() && !isactive );
		imageCheck.enabled = isactive;
		round.spriteName = isactive ? "icon_bg_big_light" : "icon_bg_big";

		// Complete sets get a green "gain" button and incomplete ones a red "forget" button,
		// matching the two branches of OnActionClicked.
		MyUtil.SetUIButtonSprite( curSet.isComplete() == false ? UIButtonType.RED : UIButtonType.GREEN, actionButton, actionButtonLabel );
		actionButtonLabel.text = curSet.isComplete() == false ? Localization.instance.Get( "#set_forget_button" ) : Localization.instance.Get( "#set_gain_button" );
	}

	/// <summary>
	/// The click handler is attached once here, so it acts on whichever set InitSet stored last.
	/// </summary>
	private void Start() {
		ButtonEventListener.AddFunctionToButton( actionButton.gameObject, OnActionClicked );
	}

	#endregion

	#region parameters
	
	/// <summary>
	/// Each element slot has its own UIPanel, so the alpha goes to the row panel and to all five
	/// slot panels. A time of zero or less applies it at once.
	/// </summary>
	public void TweenAlpha( float alpha, float time = 0 ) {
		if( time <= 0 ) {
			GetComponent<UIPanel>().alpha = alpha;
			for( int i = 0; i < setsElements.Count; i++ ) {
				setsElements[i].GetComponent<UIPanel>().alpha = alpha;
			}
		} else {
			HOTween.To( GetComponent<UIPanel>(), time, new TweenParms().Prop( "alpha", alpha ) ); 
			for( int i = 0; i < setsElements.Count; i++ ) {
				HOTween.To( setsElements[i].GetComponent<UIPanel>(), time, new TweenParms().Prop( "alpha", alpha ) ); 
			}
		}
	}
	
	/// <summary>
	/// For a complete set, the set becomes owned, the row is removed and a reward animation runs;
	/// otherwise the set is forgotten and the row removed. Both paths refresh the window title.
	/// </summary>
	private void OnActionClicked() {
		if( curSet.isComplete() ) {
			UserDataStorage.OwnSet( curSet );
			WindowScriptCore<SetWindow>.instance.RemoveSet( this );

			// The effect starts at the set icon, 15 units forward, and ends 20 units in from the
			// right screen edge and 50 above the bottom, with the label, sprite and sizes set
			// here.
			MapRewardEffect.CustomSettings settings = new MapRewardEffect.CustomSettings();
			settings.useCustomLabel = true;
			settings.customLabel = curSet.GetName() + "\n" + curSet.GetDescription();
			settings.useCustomSprite = true;
			settings.customSprite = curSet.icon;
			settings.useCustomEndPosition = true;
			settings.customEndPosition = new Vector3( Initializer.instance.RightScreenPos() - 20, Initializer.instance.BottomScreenPos() + 50, -15 );
			settings.useCustomSize = true;
			settings.customSize = new Vector3( 1.8f, 1.8f, 1f );
			settings.useCustomLabelSize = true;
			settings.customLabelSize = new Vector3( 28, 28, 1f );
			settings.usePictureSizeMultiplier = true;
			settings.pictureSizeMultiplier = 1.35f;
		    settings.delayTime = 1.1f;
			
			MapRewardEffect.CreateRewardEffect( WindowScriptCore<SetWindow>.instance.transform, image.transform.position + new Vector3( 0, 0, -15 ), new LevelReward( LevelReward.RewardType.NO, 0 ), settings );
			WindowScriptCore<SetWindow>.instance.TweenRewardFade();
			// The daily reward effect starts half a second later, through
			// Initializer.WaitForProcedure.
			Common.VoidDelegate showEffect =  () => {
				SkillEffect.CreateEffect( WindowScriptCore<SetWindow>.instance.transform, new Vector3(0,0,-15), SkillEffect.EffectType.DAILY_REWARD, true, true );
			};
			Initializer.WaitForProcedure(0.5f,showEffect);
			
			// recount units
			BackPackWindow.RecieveMonstersChanged(null);
			// Units already in the team panel recount their set bonuses only while that panel is
			// shown.
			if(WindowScriptCore<TeamPanelWindow>.IsInstantiatedAndShown()) {
				foreach(ArmyMonster army in BackPackArmyController.instance.ArmyUnits) {
					army.Data.RecountSetBonuses();
				}
			}

			WindowScriptCore<SetWindow>.instance.UpdateTitle();
			
		} else {
			// Forgetting needs only the id.
			UserDataStorage.ForgetSet( curSet.id );
			WindowScriptCore<SetWindow>.instance.RemoveSet( this );
			WindowScriptCore<SetWindow>.instance.UpdateTitle();
		}
	}
	#endregion
}
