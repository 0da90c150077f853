/*
 * Builds the backpack filter tab grid, with one FilterTabButton per FilterType value placed row by
 * row. Each button gets an icon, a localized label and a click delegate. The delegate toggles its
 * type in BackpackUnitsController.curFilters and asks BackPackWindow to redraw the units.
 * ChooseCurrentButton keeps a single lit tab within each group recognised by the FilterTabButton
 * predicates (grade, sex, elite, class, race). Init runs once per instance because of the inited
 * flag.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class BackPackFilterController : MonoBehaviourExt
{
	private static BackPackFilterController mInstance;
	
	/// <summary>
	/// Found on first access under the BackPackWindow's AllFilters child and cached after that.
	/// </summary>
	public static BackPackFilterController instance 
	{
		get 
		{
			if (mInstance == null) 
			{
				mInstance = WindowScriptCore<BackPackWindow>.instance.transform.Find("TopPanel/LeftPanel/AllFilters").GetComponent<BackPackFilterController>() as BackPackFilterController;
			}
			return mInstance;
		}
	}
	
	/// <summary>
	/// Declaration order sets each button's grid slot in Init and its index into SpriteScalesByX.
	/// </summary>
	public enum FilterType
	{
		DEMON,
		BEAST,
		HUMAN,
		EVO,
		ATTACKER,
		HP,
		DEFENDER,
		RANGE,
		ELITE,
		NONELITE,
		MEN,
		WOMEN,
		GRADE1,
		GRADE2,
		GRADE3,
		GRADE4,
		GRADE5,
		GRADE6,
		GRADE7,
		ALL		
	}
	
	private static GameObject _filtPref;
	/// <summary>
	/// Loaded from Resources on first use and reused for every button.
	/// </summary>
	private static GameObject filtPref 
	{
		get 
		{
			if (_filtPref == null) 
			{
				_filtPref = (GameObject)Resources.Load("Prefabs/FilterElement");
			}
			return _filtPref;
		}
	}
	
	/// <summary>
	/// Per-type x scale indexed by the enum value; a missing or non-positive entry keeps the prefab
	/// scale.
	/// </summary>
	public float[] SpriteScalesByX;
	public List<FilterTabButton> curButtons;
	public bool inited;
	
	public void Init(Transform parent)
	{
		if(inited) return;
		inited = true;
		curButtons = new List<FilterTabButton>();
		foreach(FilterType curType in Enum.GetValues(typeof(FilterType)))
		{
			// Example: with 4 columns, width 100 and height 50, the fifth button (Count 4) lands
			// at (0, -50) and, after the offset, at (40, -90).
			int posX = (int)(((curButtons.Count)%BackPackWindow.filterColumns) * BackPackWindow.filterElementWidth);
			int posY = -(int)(((curButtons.Count)/BackPackWindow.filterColumns) * BackPackWindow.filterElementHeight);
			curButtons.Add(CreateButton(parent, new Vector3(posX + 40,posY - 40,-2), curType));
		}
	}

	public static string getSpriteByFilterType(FilterType curType)
	{
		
		string curSpriteName = String.Empty;
		switch(curType)
		{
			case FilterType.ALL:
				curSpriteName = "cross_red";
				break;
			case FilterType.BEAST:
				curSpriteName = "animal_icon";
				break;
			case FilterType.ATTACKER:
				curSpriteName = "swords";
				break;
			case FilterType.DEFENDER:
				curSpriteName = "guard";
				break;
			case FilterType.DEMON:
				curSpriteName = "demon_icon";
				break;
			case FilterType.ELITE:
				curSpriteName = "plus_gold";
				break;
			case FilterType.EVO:
				curSpriteName = "egg_icon";
				break;
			case FilterType.HP:
				curSpriteName = "health";
				break;
			case FilterType.HUMAN:
				curSpriteName = "human_icon";
				break;
			case FilterType.MEN:
				curSpriteName = "male_icon";
				break;
			case FilterType.NONELITE:
				curSpriteName = "plus_evolve";
				break;
			case FilterType.RANGE:
				curSpriteName = "arch";
			break;
			case FilterType.WOMEN:
				curSpriteName = "female_icon";
				break;
			case FilterType.GRADE1:
				// Every grade type uses the same icon as WOMEN.
				curSpriteName = "female_icon";
				break;
			case FilterType.GRADE2:
				curSpriteName = "female_icon";
				break;
			case FilterType.GRADE3:
				curSpriteName = "female_icon";
				break;
			case FilterType.GRADE4:
				curSpriteName = "female_icon";
				break;
			case FilterType.GRADE5:
				curSpriteName = "female_icon";
				break;
			case FilterType.GRADE6:
				curSpriteName = "female_icon";
				break;
			case FilterType.GRADE7:
				curSpriteName = "female_icon";
				break;
		}
		return curSpriteName;
	}
	
	public static string getNameByFilterType(FilterType curType)
	{
		// The key is the lowercased enum name; for example GRADE3 reads "#backpack_filter_grade3".
		return Localization.instance.Get("#backpack_filter_" + curType.ToString().ToLower());
	}
	
	public static void ChooseCurrentButton(FilterType curType)
	{
		bool isGrade   = FilterTabButton.isGradePref(curType);
		bool isSex     = FilterTabButton.isSexPref(curType);
		bool isElit    = FilterTabButton.isElitPref(curType);
		bool isClass   = FilterTabButton.isClassPref(curType);
		bool isRace    = FilterTabButton.isRacePref(curType);
		
		foreach(FilterTabButton btn in instance.curButtons)
		{
			// True when the button belongs to the same group as the chosen type, for example WOMEN
			// when MEN is chosen.
			bool isSameBtn2Type  = (isGrade && FilterTabButton.isGradePref(btn.curType))||
								   (isSex   && FilterTabButton.isSexPref(btn.curType))||
								   (isElit  && FilterTabButton.isElitPref(btn.curType))||
								   (isClass && FilterTabButton.isClassPref(btn.curType))||
								   (isRace  && FilterTabButton.isRacePref(btn.curType));
			                  
			if(isSameBtn2Type)
			{
				// Within the group, only the chosen type stays lit.
				btn.Choose_bg.SetActive(btn.curType == curType);
			}
			else
				if(btn.curType == curType || curType == FilterType.ALL)
				{
					// Outside the group, a button changes only if it is the chosen type itself
					// (turned on) or the choice is ALL (turned off).
					btn.Choose_bg.SetActive(btn.curType == curType && curType != FilterType.ALL);
				}
			
		}
	}
	public static void UnChooseCurrentButton(FilterType curType)
	{
		var curButton = instance.curButtons.Find(x=>x.curType == curType);
		if(curButton != null)
		{
			curButton.Choose_bg.SetActive(false);
		}
	}
	
	/// <summary>
	/// The returned delegate captures curType. A click on an active filter removes it, falls back
	/// to ALL if none remain, redraws and unlights the tab; otherwise the window shows that single
	/// type.
	/// </summary>
	public static Common.VoidDelegate getActionByType(FilterType curType)
	{
		Common.VoidDelegate cur_del = () => 
		{
			if(BackpackUnitsController.instance.curFilters.Contains(curType))
			{
				BackpackUnitsController.instance.curFilters.Remove(curType);
				if(BackpackUnitsController.instance.curFilters.Count == 0) 
					BackpackUnitsController.instance.curFilters.Add(FilterType.ALL);
				WindowScriptCore<BackPackWindow>.instance.ShowByFilter(BackpackUnitsController.instance.curFilters, null, false, false, true, true);
				UnChooseCurrentButton(curType);
			}
			else
			{
				WindowScriptCore<BackPackWindow>.instance.ShowByFilter(curType, null, false, false, true, true);
			}
		};
		return cur_del;
	}

	private FilterTabButton CreateButton(Transform item_parent, Vector3 coords, FilterType type)
	{
		var newItem = (GameObject)GameObject.Instantiate (filtPref);
		newItem.transform.parent = item_parent;
		newItem.transform.localPosition = coords;
		newItem.transform.localScale = filtPref.transform.localScale;
		newItem.name = "button_"+type.ToString();
		
		var retUnit = newItem.GetComponent<FilterTabButton>();
		retUnit.curType = type;
		retUnit.SetButtonIcon(getSpriteByFilterType(type));
		int index = (int)type;
		if(SpriteScalesByX.Length > index && SpriteScalesByX.Length != 0 && SpriteScalesByX[index] > 0)
			retUnit.setScaleByX(SpriteScalesByX[index]);
		((UILabel)newItem.transform.Find("ButtonText_TF").GetComponent<UILabel>()).text = getNameByFilterType(type);
		
		// The per-type toggle delegate becomes the button's click handler.
		ButtonEventListener.AddFunctionToButton(newItem, getActionByType(type));
		
		return retUnit;
	}
}
