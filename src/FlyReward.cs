using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// A reward that flies from the field to where it is counted: gold and coins to the gold bar,
/// gems to the gems bar, experience to the experience bar, energy to the energy bar, anything
/// else to the items button of the battle window.
/// </summary>
public class FlyReward : MonoBehaviour
{
	const float FLY_TIME = 0.7f;

	public static Vector3 TakeRewardEndPosition(LevelReward reward, Vector3 from, bool inField = true)
	{
		switch (reward.Type)
		{
			case LevelReward.RewardType.GOLD:
			case LevelReward.RewardType.COIN:
				return TopPanel.goldBarPosition;
			case LevelReward.RewardType.GEMS:
			case LevelReward.RewardType.LUCKY_GEMS:
				return TopPanel.gemsBarPosition;
			case LevelReward.RewardType.EXP:
				return TopPanel.expBarPosition;
			case LevelReward.RewardType.ENERGY:
				return TopPanel.energyBarPosition;
			default:
				return inField ? BattlefieldWindow.ItemsButtonGlobalPos : from;
		}
	}

	/// <summary>
	/// Shows the reward's picture and quantity at position (world) under container and flies it to
	/// its end position (or to 'to' when it is not zero).
	/// </summary>
	public static FlyReward MakeReward(GameObject container, Vector3 position, LevelReward reward, bool inField, Vector3 to)
	{
		GameObject obj = (GameObject)Object.Instantiate(Resources.Load("Prefabs/FlyReward"));
		obj.transform.parent = container.transform;
		obj.transform.position = position;
		obj.transform.Find("Picture").GetComponent<UISprite>().spriteName = reward.GetSmallSpriteByType();
		obj.transform.Find("Label").GetComponent<UILabel>().text = "+" + reward.quantity;
		Vector3 end = to == Vector3.zero ? TakeRewardEndPosition(reward, position, inField) : to;
		end.z = position.z;
		HOTween.To(obj.transform, FLY_TIME, new TweenParms().Prop("position", end).Ease(EaseType.EaseInOutCubic).Delay(0.3f).OnComplete(delegate {
			Object.Destroy(obj);
		}));
		return obj.GetComponent<FlyReward>();
	}
}
