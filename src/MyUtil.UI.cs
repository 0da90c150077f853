using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// MyUtil's helpers for widgets and tweens.
/// </summary>
public static partial class MyUtil
{
	/// <summary>
	/// Gives the button the sprites of the type ("button_&lt;type&gt;_normal" / "_pressed") and its label the matching color.
	/// </summary>
	public static void SetUIButtonSprite(UIButtonType type, UIImageButton button, UILabel label = null)
	{
		string name = "button_" + type.ToString().ToLowerInvariant();
		button.normalSprite = button.hoverSprite = name + "_normal";
		button.pressedSprite = name + "_pressed";
		if (button.target != null)
		{
			button.target.spriteName = button.normalSprite;
		}
		if (label != null)
		{
			label.color = name.Contains("green") || name.Contains("accept") ? BUTTON_LABEL_GREEN_COLOR
				: name.Contains("yellow") || name.Contains("orange") ? BUTTON_LABEL_YELLOW_COLOR
				: name.Contains("gr") || name.Contains("disabled") || name.Contains("inactive") || name.Contains("locked") || name.Contains("no") ? BUTTON_LABEL_DISABLED
				: label.color;
		}
	}

	/// <summary>
	/// Moves the transform by shift (local) over time.
	/// </summary>
	public static void TweenShiftTransform(Transform target, float time, Vector3 shift, Common.VoidDelegate onComplete = null, EaseType ease = EaseType.Linear, float delay = 0f)
	{
		HOTween.To(target, time, new TweenParms().Prop("localPosition", target.localPosition + shift).Ease(ease).Delay(delay).OnComplete(() =>
		{
			if (onComplete != null) onComplete();
		}));
	}

	/// <summary>
	/// Tweens a Vector3 property from 'from' to 'to' and back, 'legs' times in all (2 = there and back).
	/// </summary>
	public static void BounceTween(Transform target, float time, string property, Vector3 from, Vector3 to, float delay, int legs = 2, Common.VoidDelegate onComplete = null, EaseType ease = EaseType.Linear)
	{
		if (legs <= 0)
		{
			if (onComplete != null) onComplete();
			return;
		}
		HOTween.To(target, time, new TweenParms().Prop(property, to).Ease(ease).Delay(delay).OnComplete(() =>
		{
			BounceTween(target, time, property, to, from, 0f, legs - 1, onComplete, ease);
		}));
	}

	/// <summary>
	/// Tweens the widget's color to 'to' (onMiddle is called there) and back to 'from' (then onComplete);
	/// with loop it goes on until the widget's tweens are killed.
	/// </summary>
	public static void BounceTweenColor(UIWidget target, float time, Color from, Color to, Common.VoidDelegate onComplete, Common.VoidDelegate onMiddle, bool loop,
		EaseType easeIn = EaseType.Linear, EaseType easeOut = EaseType.Linear, float delay = 0f)
	{
		HOTween.To(target, time, new TweenParms().Prop("color", to).Ease(easeIn).Delay(delay).OnComplete(() =>
		{
			if (onMiddle != null) onMiddle();
			HOTween.To(target, time, new TweenParms().Prop("color", from).Ease(easeOut).OnComplete(() =>
			{
				if (onComplete != null) onComplete();
				if (loop && target != null) BounceTweenColor(target, time, from, to, null, null, true, easeIn, easeOut);
			}));
		}));
	}

	/// <summary>
	/// Gives the sprite its picture's proportions, keeping its height.
	/// </summary>
	public static void ResizeSpriteByHeight(UISprite sprite)
	{
		float height = sprite.transform.localScale.y;
		sprite.MakePixelPerfect();
		sprite.transform.localScale *= height / sprite.transform.localScale.y;
	}

	public static void ResizeSpriteByWidth(UISprite sprite)
	{
		float width = sprite.transform.localScale.x;
		sprite.MakePixelPerfect();
		sprite.transform.localScale *= width / sprite.transform.localScale.x;
	}

	/// <summary>
	/// Lets only digits into the input, and no digit after a lone "0".
	/// </summary>
	public static char PositiveNumberOrZeroInputValidator(string text, char nextChar)
	{
		return char.IsDigit(nextChar) && text != "0" ? nextChar : '\0';
	}
}
