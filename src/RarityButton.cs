/*
 * Tab button that shows its monster rarity in the backpack window through ShowRarity. The click is
 * skipped while a shown EvolveWindow can evolve a recipe, and the button is labelled with the
 * rarity's numeric value.
 */
using UnityEngine;

public class RarityButton : TabButton
{
	public MonsterData.Rarity rarity;
	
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
	
	public void Init(MonsterData.Rarity _rarity)
	{
		rarity = _rarity;
		ButtonEventListener.AddFunctionToButton(gameObject, delegate {
			if (WindowScriptCore<EvolveWindow>.IsInstantiatedAndShown() && WindowScriptCore<EvolveWindow>.instance.CanEvolveRecipe)
				return;
			WindowScriptCore<BackPackWindow>.instance.ShowRarity(rarity, null, false, true, !WindowScriptCore<FuseWindow>.instance.isShown, true);
		});
		
		if (buttonLabel != null)
		{
			// The label is the enum's integer value, and HEROIC gets a trailing plus sign.
			buttonLabel.text = ((int)rarity).ToString();
			
			if (rarity == MonsterData.Rarity.HEROIC)
				buttonLabel.text += "+";
		}
	}
	
	public override void SetEnabled(bool _enable, bool isLockByRank = false)
	{
		base.SetEnabled(_enable, false);
		
		// The base call handles the button state, and the label colour comes from the inherited
		// normal and disabled colours.
		buttonLabel.color = _enable ? NORMAL_COLOR : DISABLED_COLOR;
	}
}
