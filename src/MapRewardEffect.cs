/*
 * Creates a reward popup from a prefab under parent, fills its picture and label from the reward
 * or from the CustomSettings overrides, and chains two HOTween tweens. After delayTime the popup
 * rises for RISE_TIME, and only then flies for FLY_TIME to the end position. When the flight ends,
 * the GameObject is destroyed before onComplete runs, so the callback must not use the component
 * that was returned.
 */
using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// A reward granted outside the battle shown as its picture and quantity that rises at a point
/// and flies to its counter (or to a custom end), then onComplete runs. CustomSettings overrides
/// the label, sprite, sizes, end position and delay.
/// </summary>
public class MapRewardEffect : MonoBehaviour
{
	/// <summary>
	/// Each use* flag decides whether its paired value replaces the default, and values whose flag
	/// is false are ignored. delayTime has no flag and is always applied.
	/// </summary>
	public class CustomSettings
	{
		public bool useCustomLabel;
		public string customLabel;
		public bool useCustomSprite;
		public string customSprite;
		public bool useCustomLabelPosition;
		public Vector3 customLabelPosition;
		public bool useCustomLabelSize;
		public Vector3 customLabelSize;
		public bool useCustomSize;
		public Vector3 customSize;
		public bool usePictureSizeMultiplier;
		public float pictureSizeMultiplier = 1f;
		public bool useCustomEndPosition;
		public Vector3 customEndPosition;
		public float delayTime;
	}

	const float RISE_TIME = 0.4f;
	const float FLY_TIME = 0.7f;

	public static MapRewardEffect CreateRewardEffect(Transform parent, Vector3 position, LevelReward reward, CustomSettings settings = null, bool showBoostInfo = true, Common.VoidDelegate onComplete = null)
	{
		// A null settings means no overrides: a new instance has every flag false and delayTime 0,
		// so the rise starts at once.
		CustomSettings s = settings ?? new CustomSettings();
		GameObject obj = (GameObject)Object.Instantiate(Resources.Load("Prefabs/MapRewardEffect"));
		obj.transform.parent = parent;
		obj.transform.position = position;
		if (s.useCustomSize)
			obj.transform.localScale = s.customSize;
		UISprite picture = obj.transform.Find("Picture").GetComponent<UISprite>();
		picture.spriteName = s.useCustomSprite ? s.customSprite : reward.GetSpriteByType();
		// The multiplier scales the prefab's own picture scale, so a picture at 1 with a
		// multiplier of 1.5 ends at 1.5. A root customSize, set above, scales the whole popup on
		// top of that.
		if (s.usePictureSizeMultiplier)
			picture.transform.localScale *= s.pictureSizeMultiplier;
		UILabel label = obj.transform.Find("Label").GetComponent<UILabel>();
		label.text = s.useCustomLabel ? s.customLabel : "+" + reward.quantity;
		if (s.useCustomLabelPosition)
			label.transform.localPosition = s.customLabelPosition;
		if (s.useCustomLabelSize)
			label.transform.localScale = s.customLabelSize;
		// The end point is worked out once, here, and the flight later goes to that fixed
		// position.
		Vector3 end = s.useCustomEndPosition ? s.customEndPosition : FlyReward.TakeRewardEndPosition(reward, position, false);
		// The rise target is absolute, 40 world units above position. The flight tween is only
		// created in the rise's OnComplete, so the two never overlap.
		HOTween.To(obj.transform, RISE_TIME, new TweenParms().Prop("position", position + new Vector3(0f, 40f, 0f)).Delay(s.delayTime).OnComplete(delegate {
			HOTween.To(obj.transform, FLY_TIME, new TweenParms().Prop("position", end).Ease(EaseType.EaseInOutCubic).OnComplete(delegate {
				Object.Destroy(obj);
				if (onComplete != null)
					onComplete();
			}));
		}));
		return obj.GetComponent<MapRewardEffect>();
	}
}
