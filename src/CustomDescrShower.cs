/*
 * Shows tooltips for the energy, rage, gold and gems counters. The text is passed to
 * DescriptionListener as a delegate, not as a fixed string, so the listener's Update re-evaluates
 * it each frame and countdowns stay live while the tip is open.
 */
using UnityEngine;

public class CustomDescrShower : DescriptionShower {
	
	public DescrType descr_type;
	
	public enum DescrType
	{
		NO_TYPE=0,
		ENERGY = 1,
		GOLD = 2,
		GEMS = 3,
		RAGE =4,
	}
	
	/// <summary>
	/// Always reports that a description is available, whatever the base class would decide.
	/// </summary>
	public override bool EnableDescr {
		get { return true; }
	}
	
	public override void ShowDescr ()
	{
		// Nothing is shown while TutorialListener.HasShownTutorials is true.
		if (TutorialListener.HasShownTutorials)
			return;
		
		if (needToCount || !showFilter ())
			return;
		
		Vector3 pos = GetTipPosition();
		DescriptionListener.instance.ShowDescription(UpdateDescr, pos, backSizeShift);
	 
	}
	
	private string UpdateDescr ()
	{
		string s = "";
		string time = "";
		// NO_TYPE matches no case and yields an empty string. For energy and rage the full-value
		// text replaces the countdown text when the current value has reached its maximum.
		switch(descr_type) {
		case DescrType.ENERGY:
			int timeUntil = UserDataStorage.TimeUntilEnergyRestore();
			time = MyUtil.GetShortTimeFormat(timeUntil);
			s = Localization.instance.Get("#hint_energy").Replace("%time%", time);
			if( UserDataStorage.Energy >= UserDataStorage.MaxEnergy )
				s = Localization.instance.Get( "#hint_full_energy" );
			break;
		case DescrType.RAGE:
			int timeUntilRage = UserDataStorage.TimeUntilRageRestore();
			time = MyUtil.GetShortTimeFormat(timeUntilRage);
			s = Localization.instance.Get("#hint_rage").Replace("%time%", time);
			if( UserDataStorage.Rage >= UserDataStorage.MaxRage )
				s = Localization.instance.Get( "#hint_full_rage" );
			break;
		case DescrType.GOLD:
			s = Localization.instance.Get("#hint_gold").Replace("%val%", UserDataStorage.Gold.ToString("#"));
			break;
		case DescrType.GEMS:
			s = Localization.instance.Get("#hint_gems").Replace("%val%", UserDataStorage.Gems.ToString("#"));
			break;
		}
		return s;
	}
	
}
