/*
 * Builds one row of the collection summary for a set filter. InitSelection counts the collected
 * sets against all sets that match the filter, sums their stat modifiers into groups and lists
 * their skills. It then hands the groups to InitGroups, which fills up to seven effect slots.
 * Child widgets are found by path on first use and cached by the properties, and the seven slot
 * lists are filled together by InitArrays. The filter string also picks the localized title and
 * the icon prefab, and the loaded prefab is cached in a static dictionary that all instances
 * share.
 */
using System.Collections.Generic;
using UnityEngine;

public class SetCollectedElement : MonoBehaviour {
	public enum SelectionType {
		Race,
		Class,
		Rarity,
		Varlord
	}

	/// <summary>
	/// One effect to display: either a stat bonus (hasParameter) or an added skill with its icon
	/// (hasSkill); the parameterless constructor leaves both flags false.
	/// </summary>
	private class SelectionGroup {
		public bool hasParameter;
		public ItemData.ParameterType modifiedParameter;
		public float modifiedValue;
		public bool isProcent;
		
		public bool hasSkill;
		public SkillData addedSkill;
		public string image;

		public SelectionGroup()
		{
			hasParameter = false;
			hasSkill = false;
		}
		public SelectionGroup(ItemData.ParameterType param, float val, bool isProcent = false) {
			hasParameter = true;
			hasSkill = false;
			modifiedParameter = param;
			modifiedValue = val;
			this.isProcent = isProcent;
		}

		public SelectionGroup(SkillData skill, string image ) {
			hasParameter = false;
			hasSkill = true;
			addedSkill = skill;
			this.image = image;
		}
	}

	private UISprite _image;
	private DescriptionShower _imageDescrShower;
	private UILabel _name;
	private UILabel _count;
	private Transform _frame;
	private Transform _bg;
	private List<UISprite> _effectImages;
	private List<UILabel> _effectLabels;
	private List<UIWidget> _effectQuestions;
	private List<BoxCollider> _effectColliders;
	private List<DescriptionShower> _effectDescriptions;
	private Transform _iconContainer;

	/// <summary>
	/// Keyed by filter and shared by every instance, so each prefab path is loaded once per filter.
	/// </summary>
	private static Dictionary<string, GameObject> _iconsPrefabs = new Dictionary<string, GameObject>();

	#region Properties


	private UISprite Image {
		get {
			if( _image == null ) {
				_image = transform.Find( "Image/Image" ).GetComponent<UISprite>();
			}
			return _image;
		}
	}

	private DescriptionShower ImageImageDescrShower {
		get {
			if( _imageDescrShower == null ) {
				_imageDescrShower = transform.Find( "Image" ).GetComponent<DescriptionShower>();
			}
			return _imageDescrShower;
		}
	}

	private UILabel Name {
		get {
			if( _name == null ) {
				_name = transform.Find( "Description" ).GetComponent<UILabel>();
			}
			return _name;
		}
	}

	private UILabel Count {
		get {
			if( _count == null ) {
				_count = transform.Find( "Count" ).GetComponent<UILabel>();
			}
			return _count;
		}
	}

	private Transform Frame {
		get {
			if( _frame == null ) {
				_frame = transform.Find( "Decor/Frame" );
			}
			return _frame;
		}
	}

	private Transform Bg {
		get {
			if( _bg == null ) {
				_bg = transform.Find( "Decor/BG" );
			}
			return _bg;
		}
	}
	
	/// <summary>
	/// InitArrays creates all five slot lists together, so whichever of these properties is read
	/// first fills all of them.
	/// </summary>
	private List<UISprite> EffectImages {
		get {
			if( _effectImages == null ) {
				InitArrays();
			}
			return _effectImages;
		}
	}
	
	private List<UILabel> EffectLabels {
		get {
			if( _effectLabels == null ) {
				InitArrays();
			}
			return _effectLabels;
		}
	}
	
	private List<UIWidget> EffectQuestions {
		get {
			if( _effectQuestions == null ) {
				InitArrays();
			}
			return _effectQuestions;
		}
	}
	
	private List<BoxCollider> EffectColliders {
		get {
			if( _effectColliders == null ) {
				InitArrays();
			}
			return _effectColliders;
		}
	}
	
	private List<DescriptionShower> EffectDescriptions {
		get {
			if( _effectDescriptions == null ) {
				InitArrays();
			}
			return _effectDescriptions;
		}
	}

	private Transform IconContainer {
		get {
			if( _iconContainer == null ) {
				_iconContainer = transform.Find( "Image" );
			}
			return _iconContainer;
		}
	}

	#endregion

	public void Resize() {

	}

	/// <summary>
	/// Returns false, leaving the row unfilled, when no collected set matches and forceShow is
	/// false; the count label is written before that check either way.
	/// </summary>
	public bool InitSelection( string filter, bool forceShow = false ) {
		List<SetData> sets = UserDataStorage.ActualSets.FindAll( x => x.FilterFitsString( filter ) );

		// Shows collected over total, e.g. 3 collected of 10 matching sets gives "3/10".
		Count.text = sets.Count + "/" + SetsDataHelper.AllSetsList.FindAll( x => x.FilterFitsString( filter ) ).Count;

		if( sets.Count == 0 && forceShow == false ) {
			return false;
		}

		List<SelectionGroup> groups = new List<SelectionGroup>();
		// The five base stats always take the first five groups, at zero, so they show even
		// without bonuses; they count as percentage bonuses only for the "warlord" and "all"
		// filters.
		groups.Add( new SelectionGroup( ItemData.ParameterType.HP, 0, filter == "warlord" || filter == "all" ) );
		groups.Add( new SelectionGroup( ItemData.ParameterType.ATTACK, 0, filter == "warlord" || filter == "all" ) );
		groups.Add( new SelectionGroup( ItemData.ParameterType.DEFENCE, 0, filter == "warlord" || filter == "all" ) );
		groups.Add( new SelectionGroup( ItemData.ParameterType.REGEN, 0, filter == "warlord" || filter == "all" ) );
		groups.Add( new SelectionGroup( ItemData.ParameterType.SPEED, 0, filter == "warlord" || filter == "all" ) );
		
		foreach( SetData data in sets ) {
			if( data.hasModifier == true ) {
				// A modifier joins a group only if both the stat and the percentage flag match, so
				// under "warlord" a flat HP bonus starts a new group after the five base ones.
				SelectionGroup group = groups.Find( x => x.hasParameter && x.modifiedParameter == data.modifier && x.isProcent == data.isProcentModifier );
				if( group == null ) {
					groups.Add( new SelectionGroup( data.modifier, data.modifierVal, data.isProcentModifier ) );
				} else {
					group.modifiedValue += data.modifierVal;
				}
			} else if( data.hasSkill == true && data.addedSkill != null ) {
				groups.Add( new SelectionGroup( data.addedSkill, data.icon ) );
			}
		}

		InitGroups( groups );

		Name.text = Localization.instance.Get( "#collected_set_name_" + filter );

		// The prefab for this filter is loaded on first use and then reused from the cache.
		if( !_iconsPrefabs.ContainsKey( filter ) ) {
			GameObject prefab = (GameObject)Resources.Load( "Prefabs/SetCollectedElementIcons/" + filter );
			_iconsPrefabs.Add( filter, prefab );
		}
		GameObject icon = (GameObject)Instantiate( _iconsPrefabs[filter] );

		// Parented under the Image container at z -1, keeping the prefab's own scale.
		icon.transform.parent = IconContainer;
		icon.transform.localScale = _iconsPrefabs[filter].transform.localScale;
		icon.transform.localPosition = new Vector3( 0, 0, -1 );

		// Only prefabs carrying a Monster component get the warlord's monster data.
		Monster monster = icon.GetComponent<Monster>();
		if( monster != null ) {
			monster.Data = UserDataStorage.GetWarlordMonsterData();
		}

		return true;
	}

	/// <summary>
	/// A time of zero or less sets the panel alpha at once; otherwise HOTween animates it over that
	/// many seconds.
	/// </summary>
	public void TweenAlpha( float alpha, float time = 0 ) {
		if( time <= 0 ) {
			GetComponent<UIPanel>().alpha = alpha;
		} else {
			Holoville.HOTween.HOTween.To( GetComponent<UIPanel>(), time, new Holoville.HOTween.TweenParms().Prop( "alpha", alpha ) );
		}
	}

	/// <summary>
	/// Fills slot i from group i. Groups beyond the slot count are not shown, and slots beyond the
	/// group count show the question mark instead.
	/// </summary>
	private void InitGroups( List<SelectionGroup> groups ) {
		for( int i = 0; i < groups.Count && i < EffectImages.Count; i++ ) {
			SelectionGroup gr = groups[i];
			
			EffectQuestions[i].enabled = false;
			EffectImages[i].enabled = true;
			EffectColliders[i].enabled = true;
			
			string sprite = string.Empty;
			string label = string.Empty;
			string description = string.Empty;
			if( gr.hasSkill == true ) {
				sprite = gr.image;
				
				// Chance is a fraction, so 0.25 reads "25%"; the cast truncates.
				label = ( int )( gr.addedSkill.chance * 100 ) + "%";

				// The trigger text, when there is any, goes on its own line above the skill
				// description.
				string triggerTip = gr.addedSkill.GetTriggerText() == string.Empty ? string.Empty : gr.addedSkill.GetTriggerText() + "\n";
				description = triggerTip + gr.addedSkill.GetDescription();
			} else if( gr.hasParameter ) {
				// A zero total shows a dash and leaves the tooltip empty, which later disables the
				// slot's collider.
				if( gr.modifiedValue == 0 ) {
					label = "[ffffaa]-";
				} else {
					// Percentage values are fractions, scaled and rounded, so 0.15 gives "+15%";
					// flat values are truncated, so 12.7 gives "+12".
					label = "+" + ( gr.isProcent ? Mathf.RoundToInt( gr.modifiedValue * 100 ) + "%" : ( ( int )gr.modifiedValue ).ToString() );
					// The tooltip key is built from the lowercased stat name, and its %val%
					// placeholder is replaced with the same label.
					description = Localization.instance.Get( "#set_" + gr.modifiedParameter.ToString().ToLower() + "_boost_tip" ).Replace( "%val%", label );
				}
				// Stats outside these five keep an empty sprite name.
				switch( gr.modifiedParameter ) {
				case ItemData.ParameterType.HP:
					sprite = "health";
					break;
				case ItemData.ParameterType.ATTACK:
					sprite = "sword";
					break;
				case ItemData.ParameterType.DEFENCE:
					sprite = "guard";
					break;
				case ItemData.ParameterType.REGEN:
					sprite = "regen";
					break;
				case ItemData.ParameterType.SPEED:
					sprite = "speed";
					break;
				}
			}
			EffectImages[i].spriteName = sprite;
			EffectImages[i].MakePixelPerfect();
			
			// Rescales after MakePixelPerfect so the larger side becomes 62 units: a 124 by 93
			// scale gives a factor of 2 and ends at 62 by 46.5.
			float imageScale = Mathf.Max(EffectImages[i].transform.localScale.x, EffectImages[i].transform.localScale.y)/62;
			EffectImages[i].transform.localScale /= imageScale;

			EffectLabels[i].text = label;
			EffectDescriptions[i].tipString = description;
			EffectColliders[i].enabled = ( description != string.Empty ) ? true : false;
		}
		
		// Resets the unused slots; when there are as many groups as slots or more, this loop does
		// not run.
		for( int i = groups.Count; i < EffectLabels.Count; i++ ) {
			EffectQuestions[i].enabled = true;
			EffectImages[i].enabled = false;
			EffectLabels[i].text = string.Empty;
			EffectColliders[i].enabled = false;
		}
	}

	/// <summary>
	/// Reads the children Effect_1 to Effect_7 under EffectContainer, so every list holds seven
	/// entries in slot order.
	/// </summary>
	private void InitArrays() {
		_effectImages = new List<UISprite>();
		_effectLabels = new List<UILabel>();
		_effectQuestions = new List<UIWidget>();
		_effectColliders = new List<BoxCollider>();
		_effectDescriptions = new List<DescriptionShower>();
		
		for( int i = 1; i < 8; i++ ) {
			Transform effect = transform.Find( "EffectContainer/Effect_" + i );

			_effectImages.Add( effect.Find( "Icon" ).GetComponent<UISprite>() );
			_effectLabels.Add( effect.Find( "Label" ).GetComponent<UILabel>() );
			_effectQuestions.Add( effect.Find( "Question" ).GetComponent<UIWidget>() );
			_effectColliders.Add( effect.GetComponent<BoxCollider>() );
			_effectDescriptions.Add( effect.GetComponent<DescriptionShower>() );
		}
	}
}
