using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// A chest or recipe picked up on the field flies from where it lay to its counter in the battle
/// window, then onComplete runs.
/// </summary>
public class RewardEffect : MonoBehaviour
{
	public enum Effect_Type
	{
		CHEST,
		PREMIUM_CHEST,
		RECIPE
	}

	const float FLY_TIME = 0.7f;

	public static RewardEffect CreateRewardEffect(Transform parent, Vector3 from, Vector3 to, Common.VoidDelegate onComplete, Effect_Type type)
	{
		GameObject obj = (GameObject)Object.Instantiate(Resources.Load("Prefabs/RewardEffect"));
		obj.transform.parent = parent;
		obj.transform.position = from;
		obj.transform.Find("Picture").GetComponent<UISprite>().spriteName = type == Effect_Type.RECIPE ? "recipe_icon" : type == Effect_Type.PREMIUM_CHEST ? "premium_chest" : "chest";
		HOTween.To(obj.transform, FLY_TIME, new TweenParms().Prop("position", to).Ease(EaseType.EaseInOutCubic).OnComplete(delegate {
			Object.Destroy(obj);
			if (onComplete != null)
				onComplete();
		}));
		return obj.GetComponent<RewardEffect>();
	}
}
