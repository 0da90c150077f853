/*
 * Tab button that shows its monster grade in the backpack window. Init stores the grade, wires a
 * click handler and sets a localized short label. SetEnabled dims or restores the icon and label
 * colours and toggles the collider.
 */
using UnityEngine;

public class GradeButton : TabButton
{
	public MonsterData.Grade grade;
	private Color backColor;
	private Color labelColor;
	private bool _colorsSetted;
	
	private UILabel _buttonLabel;
	private UILabel buttonLabel
	{
		get
		{
			if (_buttonLabel == null)
			{
				_buttonLabel = transform.Find("buton_label").GetComponent<UILabel>();
			}
			return _buttonLabel;
		}
	}
	
	private void Start()
	{
		if (_colorsSetted)
			return;
		
		_colorsSetted = true;
		backColor = button_icon.color;
		labelColor = buttonLabel.color;
	}
	
	public void Init(MonsterData.Grade grade)
	{
		this.grade = grade;
		ButtonEventListener.AddFunctionToButton(gameObject, delegate {
			// Clicks do nothing while a shown EvolveWindow reports that it can evolve a recipe.
			if (WindowScriptCore<EvolveWindow>.IsInstantiatedAndShown() && WindowScriptCore<EvolveWindow>.instance.CanEvolveRecipe)
				return;
			WindowScriptCore<BackPackWindow>.instance.ShowGrade(grade, null, false, true, !WindowScriptCore<FuseWindow>.instance.isShown, true);
		});
		
		if (buttonLabel != null)
			buttonLabel.text = Localization.instance.Get("#rarity_"+(int)grade+"_short");
	}
	
	public override void SetEnabled(bool _enable, bool isLockByRank = false)
	{
		// Colours are also captured here, so a call made before Start still records the undimmed
		// base colours.
		if(!_colorsSetted)
		{
			_colorsSetted = true;
			backColor = button_icon.color;
			labelColor = buttonLabel.color;
		}
		
		// Blends half-way to black, so a white icon (1,1,1) becomes (0.5,0.5,0.5).
		this.button_icon.color = _enable ? backColor : Color.Lerp(backColor, Color.black, 0.5f);
		buttonCollider.enabled = _enable;
		this.isAvailable = _enable;
		
		buttonLabel.color = _enable ? labelColor : Color.Lerp(labelColor, Color.black, 0.5f);
	}
}
