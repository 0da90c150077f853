using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// Texts made on the fly: a flying text rises and fades out, a static text stays until replaced.
/// </summary>
public static class TextField
{
	public static Vector3 DEFAULT_FLY_TEXT_SCALE = new Vector3(1.35f, 1.35f, 1f);
	public static Vector3 DEFAULT_FLY_TEXT_SHIFT = new Vector3(0f, 100f, 0f);
	public static Vector3 GUILD_FLY_TEXT_SHIFT = new Vector3(0f, 60f, -20f);

	private const float FLY_TIME = 1.5f;
	private const float FLY_HEIGHT = 60f;
	private const int TEXT_DEPTH = 100;

	/// <summary>
	/// A text at localPos under parent that rises and fades out, then is destroyed. A zero scale means the default.
	/// </summary>
	public static UILabel MakeFlyingText(Transform parent, Vector3 localPos, string text, Color color, Vector3 scale = default(Vector3), string font = "Badaboom", int depth = 0)
	{
		UILabel label = MakeLabel(parent, localPos, text, color, scale == Vector3.zero ? DEFAULT_FLY_TEXT_SCALE : scale, font, "FlyingText");
		label.depth = TEXT_DEPTH + depth;
		Fly(label);
		return label;
	}

	/// <summary>
	/// Two flying texts, the second under the first, scaled by sizeMultiplier.
	/// </summary>
	public static void MakeFlyingTextTwoFields(Transform parent, Vector3 localPos, string text1, Color color1, string text2, Color color2, float sizeMultiplier, string name)
	{
		Vector3 scale = DEFAULT_FLY_TEXT_SCALE * sizeMultiplier;
		Fly(MakeLabel(parent, localPos, text1, color1, scale, "Badaboom", name));
		if (!string.IsNullOrEmpty(text2))
		{
			Fly(MakeLabel(parent, localPos - new Vector3(0f, 30f * sizeMultiplier, 0f), text2, color2, scale, "Badaboom", name));
		}
	}

	/// <summary>
	/// A text that stays; an earlier text of the same name under the parent is replaced.
	/// </summary>
	public static UILabel MakeStaticText(Transform parent, Vector3 localPos, string text, Color color, string name)
	{
		Transform old = parent.Find(name);
		if (old != null)
		{
			Object.Destroy(old.gameObject);
		}
		return MakeLabel(parent, localPos, text, color, DEFAULT_FLY_TEXT_SCALE, "Badaboom", name);
	}

	private static UILabel MakeLabel(Transform parent, Vector3 localPos, string text, Color color, Vector3 scale, string font, string name)
	{
		GameObject obj = new GameObject(name);
		obj.layer = parent.gameObject.layer;
		obj.transform.parent = parent;
		obj.transform.localPosition = localPos;
		obj.transform.localScale = scale;
		UILabel label = obj.AddComponent<UILabel>();
		GameObject fontObj = Resources.Load(font) as GameObject;
		if (fontObj != null)
		{
			label.font = fontObj.GetComponent<UIFont>();
		}
		label.text = text;
		label.color = color;
		return label;
	}

	private static void Fly(UILabel label)
	{
		HOTween.To(label.transform, FLY_TIME, new TweenParms().Prop("localPosition", label.transform.localPosition + new Vector3(0f, FLY_HEIGHT, 0f)));
		HOTween.To(label, FLY_TIME, new TweenParms().Prop("alpha", 0f).Ease(EaseType.EaseInQuad).OnComplete(() => Object.Destroy(label.gameObject)));
	}
}
