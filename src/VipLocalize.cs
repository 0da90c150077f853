using UnityEngine;

public class VipLocalize : MonoBehaviourExt
{
	public int vipNum = -1;
	private bool isLocalized = false;
	private UILabel label;

	void OnLocalize (Localization loc)
	{
		LocalizeVip();
	}

	void OnEnable ()
	{
		LocalizeVip();
	}

	void Start () {
		LocalizeVip();
	}

	private void LocalizeVip(){
		if (isLocalized) {
			return;
		}
		// -1 means no vip level was assigned, so the label is left as is.
		if (vipNum == -1) {
			return;
		}
		if (VipDataHelper.GetVipPreferencesForVip(vipNum).Count == 0) {
			return;
		}
		UILabel label = transform.GetComponent<UILabel>();
		if(label == null){
			return;
		}
		// Shows at most the first three bank-multiplier or coming-soon perks. If the level has
		// perks but none of these kinds, the label is left as is.
		var vipGems = VipDataHelper.GetVipPreferencesForVip(vipNum).FindAll(x => x.effect == VipData.EffectType.BankMultiplier || x.effect == VipData.EffectType.ComingSoon);
		if (vipGems.Count == 0) {
			return;
		}
		var text = vipGems[0].GetDescription();
		for (int i = 1; i < vipGems.Count && i < 3; i++)
		{
			text += "\n" + vipGems[i].GetDescription();
		}
		label.text = text;
		// Set only after a successful fill, so later enables and language changes do not redo it.
		isLocalized = true;
	}
}
