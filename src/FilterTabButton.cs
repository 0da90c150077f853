/*
 * A tab button for the backpack filter bar that treats grade filters differently. For a grade
 * filter it shows up to three labels (left, center, right) with grade tags instead of the base
 * icon, and it scales those labels on press instead of using the base press effect. Static lists
 * group filter types into grade, sex, elite, class and race families, and the static checks report
 * which family a type belongs to. curType decides which path SetButtonIcon and OnButtonPress take.
 */
using UnityEngine;
using System.Collections.Generic;

public class FilterTabButton : TabButton
{
  /// <summary>
  /// Each grade label's local scale is saved the first time its getter runs. Pressing multiplies
  /// that saved scale by CHOSEN_SCALE, and releasing restores it.
  /// </summary>
  private Vector3 grade_left_Scale;
  private UILabel _grade_left;
  protected UILabel grade_left
  {
    get
    {
      if(_grade_left == null)
      {
        _grade_left =  transform.Find("grade_icon/GradeLeft").GetComponent<UILabel>();
        grade_left_Scale = _grade_left.transform.localScale;
      }
      return _grade_left;
    }
  }
  public GameObject Choose_bg;
  private GameObject _grade_icon;
  protected GameObject grade_icon
  {
    get
    {
      if(_grade_icon == null)
      {
        _grade_icon =  transform.Find("grade_icon").gameObject;
      }
      return _grade_icon;
    }
  }
  private Vector3 grade_right_Scale;
  private UILabel _grade_right;
  protected UILabel grade_right
  {
    get
    {
      if(_grade_right == null)
      {
        _grade_right =  transform.Find("grade_icon/GradeRight").GetComponent<UILabel>();
        grade_right_Scale = _grade_right.transform.localScale;
      }
      return _grade_right;
    }
  }
  private Vector3 grade_center_Scale;
  private UILabel _grade_center;
  protected UILabel grade_center
  {
    get
    {
      if(_grade_center == null)
      {
        _grade_center =  transform.Find("grade_icon/GradeCenter").GetComponent<UILabel>();
        grade_center_Scale = _grade_center.transform.localScale;
      }
      return _grade_center;
    }
  }
	public BackPackFilterController.FilterType curType = BackPackFilterController.FilterType.ALL;

	/// <summary>
	/// These family lists are used only by the static membership checks below; a type can be tested
	/// against each family on its own.
	/// </summary>
	private static BackPackFilterController.FilterType[] gradePrefarr = new BackPackFilterController.FilterType[]
	{ 
		BackPackFilterController.FilterType.GRADE1,
		BackPackFilterController.FilterType.GRADE2,
		BackPackFilterController.FilterType.GRADE3,
		BackPackFilterController.FilterType.GRADE4,
		BackPackFilterController.FilterType.GRADE4,
		BackPackFilterController.FilterType.GRADE5,
		BackPackFilterController.FilterType.GRADE6,
		BackPackFilterController.FilterType.GRADE7
	};
	private static List<BackPackFilterController.FilterType> gradePref = new List<BackPackFilterController.FilterType>(gradePrefarr);
	private static BackPackFilterController.FilterType[] sexPrefarr = new BackPackFilterController.FilterType[]
	{ 
		BackPackFilterController.FilterType.WOMEN,
		BackPackFilterController.FilterType.MEN
	};
	private static List<BackPackFilterController.FilterType> sexPref = new List<BackPackFilterController.FilterType>(sexPrefarr);
	
	private static BackPackFilterController.FilterType[] elitPrefarr = new BackPackFilterController.FilterType[]
	{ 
		BackPackFilterController.FilterType.ELITE,
		BackPackFilterController.FilterType.NONELITE
	};
	private static List<BackPackFilterController.FilterType> elitPref = new List<BackPackFilterController.FilterType>(elitPrefarr);
	private static BackPackFilterController.FilterType[] classPrefarr = new BackPackFilterController.FilterType[]
	{ 
		BackPackFilterController.FilterType.ATTACKER,
		BackPackFilterController.FilterType.HP,
		BackPackFilterController.FilterType.DEFENDER,
		BackPackFilterController.FilterType.RANGE,
		BackPackFilterController.FilterType.EVO
	};
	private static List<BackPackFilterController.FilterType> classPref = new List<BackPackFilterController.FilterType>(classPrefarr);	
	private static BackPackFilterController.FilterType[] racePrefarr = new BackPackFilterController.FilterType[]
	{ 
		BackPackFilterController.FilterType.DEMON,
		BackPackFilterController.FilterType.BEAST,
		BackPackFilterController.FilterType.HUMAN
	};
	private static List<BackPackFilterController.FilterType> racePref = new List<BackPackFilterController.FilterType>(racePrefarr);
	


	public static bool isGradePref(BackPackFilterController.FilterType cType)
	{
		return gradePref.Contains(cType);
	}

	public static bool isSexPref(BackPackFilterController.FilterType cType)
	{
		return sexPref.Contains(cType);
	}

	public static bool isElitPref(BackPackFilterController.FilterType cType)
	{
		return elitPref.Contains(cType);
	}

	public static bool isClassPref(BackPackFilterController.FilterType cType)
	{
		return classPref.Contains(cType);
	}

	public static bool isRacePref(BackPackFilterController.FilterType cType)
	{
		return racePref.Contains(cType);
	}

   /// <summary>
   /// For grade filters, pressing scales all three grade labels from their saved scales. Other
   /// filter types use the base press behavior.
   /// </summary>
   protected override void OnButtonPress(bool pressed)
    {
		if(isGradePref(curType))
		{
			grade_center.transform.localScale = pressed ? grade_center_Scale * CHOSEN_SCALE : grade_center_Scale;
			grade_right.transform.localScale = pressed ? grade_right_Scale * CHOSEN_SCALE : grade_right_Scale;
			grade_left.transform.localScale = pressed ? grade_left_Scale * CHOSEN_SCALE : grade_left_Scale;
		}else
		{
			base.OnButtonPress(pressed);
		}
       
    }

	/// <summary>
	/// GRADE1 to GRADE6 each put a single grade tag in the center label. GRADE7 and every other
	/// type leave the center empty.
	/// </summary>
	public string getCenterGradeLabelByType(BackPackFilterController.FilterType cType)
	{
		string gradeLabel = string.Empty;
		switch(cType){
			case BackPackFilterController.FilterType.GRADE1:
			{
				gradeLabel = "[grade_1]";
				break;
			}
			case BackPackFilterController.FilterType.GRADE2:
			{
				gradeLabel = "[grade_2]";
				break;
			}
			case BackPackFilterController.FilterType.GRADE3:
			{
				gradeLabel = "[grade_3]";
				break;
			}
			case BackPackFilterController.FilterType.GRADE4:
			{
				gradeLabel = "[grade_4]";
				break;
			}
			case BackPackFilterController.FilterType.GRADE5:
			{
				gradeLabel = "[grade_5]";
				break;
			}
			case BackPackFilterController.FilterType.GRADE6:
			{
				gradeLabel = "[grade_6]";
				break;
			}
		}

		return gradeLabel;
	}

	/// <summary>
	/// Only GRADE7 fills the left label. Together with " +" on the right and an empty center,
	/// GRADE7 renders as its tag followed by a plus.
	/// </summary>
	public string getLeftGradeLabelByType(BackPackFilterController.FilterType cType)
	{
		string gradeLabel = string.Empty;
		switch(cType){
			case BackPackFilterController.FilterType.GRADE7:
			{
				gradeLabel = "[grade_7]";
				break;
			}
		}
		return gradeLabel;
	}

	public string getRightGradeLabelByType(BackPackFilterController.FilterType cType)
	{
		string gradeLabel = string.Empty;
		switch(cType){
			case BackPackFilterController.FilterType.GRADE7:
			{
				gradeLabel = " +";
				break;
			}
		}
		return gradeLabel;
	}

    /// <summary>
    /// For grade filters, it hides the base icon and fills the three labels from curType, ignoring
    /// icon_sprite. For other filters, it hides the grade labels and uses the base icon.
    /// </summary>
    public override void SetButtonIcon(string icon_sprite)
    {
		if(isGradePref(curType))
		{
			button_icon.gameObject.SetActive(false);
			grade_icon.SetActive(true);

			grade_right.text = getRightGradeLabelByType(curType);
			grade_center.text = getCenterGradeLabelByType(curType);
			grade_left.text = getLeftGradeLabelByType(curType);
		}else
		{
			button_icon.gameObject.SetActive(true);
			grade_icon.SetActive(false);

	        base.SetButtonIcon(icon_sprite);
		}
    }
} 
