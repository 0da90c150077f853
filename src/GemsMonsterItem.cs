/*
 * Shows a "+n" gem label that can slide left by a width estimated from the number's digit count,
 * then return to its saved position.
 */
using UnityEngine;

public class GemsMonsterItem : MonoBehaviourExt {

	private UILabel _gemsCount;
	private int countMult = 1;
	private bool atBoosState = false;
	
	private Vector3 normalState;
	private float lengthOfplus = 22;
	private float lengthOfNumb = 18;

    private UILabel gemsCount {
        get {
            if (_gemsCount == null) {
                _gemsCount = transform.Find("RewardsCount").GetComponent<UILabel>();
            }
            return _gemsCount;
        }
    }

    public void setGemsCount(int n) {

        gameObject.SetActive(n > 0);
        gemsCount.text = "+" + n.ToString();
        countMult = n.ToString().Length;
    }
	public void setState(bool state)
	{
		gameObject.SetActive(state);
	}
	
	public void setNormState()
	{
		// A saved position of exactly zero counts as none, and the item stays where it is.
		if(atBoosState && normalState != Vector3.zero)
		{
			atBoosState = false;
			transform.localPosition = normalState;
		}
	}
	
	public void setBoosState()
	{
		atBoosState = true;
		normalState = transform.localPosition;
		// Moves left by 22 plus 18 per digit; for example, 150 moves it 22 + 54 = 76 units.
		transform.localPosition = new Vector3(transform.localPosition.x - lengthOfplus - lengthOfNumb * countMult, transform.localPosition.y, transform.localPosition.z);
	}
}
