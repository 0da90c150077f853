/*
 * The three public factories all go through Create, which returns null for a null speaker or empty
 * text, hides any bubble the speaker already shows, parents a new bubble prefab to the speaker and
 * fades its back and label in. The speaker's monsterBubble field links the two: Create stores the
 * new bubble there, so the next Create can retire it. HideNDestroy fades both parts out and then
 * destroys the object.
 */
using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// A speech bubble over a field monster: a random line for the speaker (and listener), a scenery
/// line by id, or a dialog line. It fades in and, unless it is a dialog line, hides after a while.
/// </summary>
public class SpeechBubble : MonoBehaviour
{
	const float TWEEN_TIME = 0.2f;
	const float SHOW_TIME = 3f;

	private UILabel _text;
	UILabel Text { get { return _text ?? (_text = transform.Find("SpeechBubbleText").GetComponent<UILabel>()); } }
	private UISprite _back;
	UISprite Back { get { return _back ?? (_back = transform.Find("SpeechBubble").GetComponent<UISprite>()); } }

	private bool hiding;

	static SpeechBubble Create(FieldMonster speaker, string text, bool autoHide)
	{
		if (speaker == null || string.IsNullOrEmpty(text))
			return null;
		if (speaker.monsterBubble != null)
			speaker.monsterBubble.HideNDestroy();
		GameObject obj = (GameObject)Object.Instantiate(Resources.Load("Prefabs/SpeechBubble"));
		obj.transform.parent = speaker.transform;
		// The height grows with the monster's size: a size of 1.5 puts the bubble 135 units above
		// the speaker.
		obj.transform.localPosition = new Vector3(0f, 90f * speaker.Data.size, -5f);
		SpeechBubble bubble = obj.GetComponent<SpeechBubble>();
		speaker.monsterBubble = bubble;
		bubble.Text.text = text;
		bubble.Text.alpha = 0f;
		bubble.Back.alpha = 0f;
		HOTween.To(bubble.Back, TWEEN_TIME, new TweenParms().Prop("alpha", 1));
		// The hide timer starts only when the fade-in ends, so a bubble is fully shown for
		// SHOW_TIME (3 s) after its 0.2 s fade. Dialog bubbles pass false and stay until replaced.
		HOTween.To(bubble.Text, TWEEN_TIME, new TweenParms().Prop("alpha", 1).OnComplete(delegate {
			if (autoHide)
				Initializer.WaitForProcedure(SHOW_TIME, bubble.HideNDestroy);
		}));
		return bubble;
	}

	public static SpeechBubble CreateSpeechBubble(FieldMonster speaker, FieldMonster listener = null, SpeechBubblesDataHelper.BubbleType type = SpeechBubblesDataHelper.BubbleType.ALL)
	{
		return Create(speaker, SpeechBubblesDataHelper.GetBubble(speaker.Data, listener == null ? null : listener.Data, type), true);
	}

	public static SpeechBubble CreateScenerySpeechBubble(FieldMonster speaker, int bubbleId)
	{
		return Create(speaker, Localization.instance.Get("#bubble_" + bubbleId), true);
	}

	public static SpeechBubble CreateDialogSpeechBubble(FieldMonster speaker, string text)
	{
		return Create(speaker, text, false);
	}

	public void HideNDestroy()
	{
		// Unity's overloaded comparison makes this == null true for a destroyed bubble, e.g. when
		// the delayed hide fires after a replacement already removed it. The hiding flag makes a
		// second call do nothing.
		if (this == null || gameObject == null || hiding)
			return;
		hiding = true;
		HOTween.To(Text, TWEEN_TIME, new TweenParms().Prop("alpha", 0));
		HOTween.To(Back, TWEEN_TIME, new TweenParms().Prop("alpha", 0).OnComplete(delegate {
			if (this != null && gameObject != null)
				Destroy(gameObject);
		}));
	}
}
