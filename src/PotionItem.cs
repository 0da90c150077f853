/*
 * Fills a potion row's labels from the public fields potion_id, count and chance, which must be
 * set before Init is called.
 */
using UnityEngine;

public class PotionItem : MonoBehaviourExt {
	public int potion_id;
	public int count;
	public float chance;
	private GameObject _Button;
	private UILabel _Name_TF;
	private UILabel _Chance_TF;
	private UILabel _Count_TF;

	public GameObject Button { get {if(_Button==null) { _Button = transform.Find("Button").gameObject;} return _Button;}}
	private UILabel Name_TF {get{ if(_Name_TF==null) {_Name_TF = transform.Find("Name_TF").GetComponent<UILabel>();} return _Name_TF;}}
	private UILabel Chance_TF { get {if(_Chance_TF==null){ _Chance_TF = transform.Find("Chance_TF").GetComponent<UILabel>();} return _Chance_TF;}}
	private UILabel Count_TF { get {if(_Count_TF==null){ _Count_TF = transform.Find("Count_TF").GetComponent<UILabel>();} return _Count_TF;}}

	public void Init() {
		// chance is a fraction, so 0.25 shows as 25%.
		Chance_TF.text = (chance * 100f) + "%";
		// The chance label is hidden when the chance is exactly 1.
		Chance_TF.gameObject.SetActive(chance != 1f);
		// A count of 3 shows as x3.
		Count_TF.text = "x"+count;
		// The name comes from a localization key built from the potion id.
		Name_TF.text = Localization.instance.Get("#capture_potion_" + potion_id);
	}
}
