using UnityEngine;

/// <summary>
/// One reward card of the victory screen: the reward's picture and quantity, or a booster ticket
/// (booster sprite, boost value, bank item name) when there is no reward.
/// </summary>
public class LevelCompletedReward : MonoBehaviour
{
	private static GameObject _RewardPref;
	public static GameObject RewardPref
	{
		get { return _RewardPref ?? (_RewardPref = Resources.Load("Prefabs/LevelCompletedReward") as GameObject); }
	}

	public LevelReward Data;
	public BoostersData Booster;

	public static LevelCompletedReward CreateReward(LevelReward reward, Transform parent, Vector3 localPosition, BankItemData data = null, BoostersData booster = null, int boosterValue = -1, bool hasTicket = false, float timeBoosterVal = 0)
	{
		GameObject obj = (GameObject)Object.Instantiate(RewardPref);
		obj.transform.parent = parent;
		obj.transform.localPosition = localPosition;
		obj.transform.localScale = RewardPref.transform.localScale;
		LevelCompletedReward card = obj.GetComponent<LevelCompletedReward>();
		card.Data = reward;
		card.Booster = booster;
		UISprite picture = obj.transform.Find("Picture").GetComponent<UISprite>();
		UILabel label = obj.transform.Find("Label").GetComponent<UILabel>();
		UILabel boostLabel = obj.transform.Find("BoostLabel").GetComponent<UILabel>();
		if (reward != null)
		{
			picture.spriteName = reward.GetInterfaceSpriteByType();
			label.text = reward.quantity.ToString();
		}
		else if (booster != null)
		{
			picture.spriteName = booster.boosterSprite;
			label.text = data != null ? data.GetName() : string.Empty;
		}
		float boost = booster != null ? booster.boostCount : 0f;
		boostLabel.enabled = boost > 0f || timeBoosterVal > 0f || hasTicket;
		// The ticket card after the rewards gets the gold picked up as boosterValue: it shows the gold its booster would add to it.
		if (boostLabel.enabled)
			boostLabel.text = "+" + (boosterValue > 0 ? Mathf.RoundToInt(boosterValue * boost / 100f) + "" : Mathf.RoundToInt(boost + timeBoosterVal * 100f) + "%");
		return card;
	}
}
