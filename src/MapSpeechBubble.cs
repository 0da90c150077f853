/*
 * Map speech bubble that picks a random localized line, then sizes, positions and fades a bubble
 * around it. CreateSpeechBubble gathers numbered localization keys, instantiates the cached prefab
 * above the monster image and calls SetBubbleScale. SetBubbleScale wraps the text, scales the
 * background, flips the bubble if it would pass the screen top, and fades both parts in. Once the
 * fade-in completes, HideNDestroy is scheduled for two seconds later. Hide fades the bubble out
 * and destroys it, and the hiding flag stops a second run.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class MapSpeechBubble : MonoBehaviourExt
{
	private static string chestSpeechStr = "#map_monster_speech_";
	private static string lockMonsterSpeechStr = "#map_lock_monster_speech_";

	private static GameObject _SpeechBubblePref;
	private static GameObject SpeechBubblePref
	{
		get
		{
			if (_SpeechBubblePref == null)
				_SpeechBubblePref = Resources.Load("Prefabs/MapSpeechBubble") as GameObject;
			return _SpeechBubblePref;
		}
	}

	private UILabel _SpeechText;
	private UILabel SpeechText
	{
		get
		{
			if (_SpeechText == null)
				_SpeechText = transform.Find("SpeechBubbleText").GetComponent<UILabel>();
			return _SpeechText;
		}
	}
	private Transform _SpeechBack;
	private Transform SpeechBack
	{
		get
		{
			if (_SpeechBack == null)
				_SpeechBack = transform.Find("SpeechBubble");
			return _SpeechBack;
		}
	}

	private bool hiding;

	private readonly int LINE_MAX_FIRST_WIDTH = 130;
	private readonly int LINE_MAX_SECOND_WIDTH = 170;
	private readonly int LINE_MAX_WIDTH = 280;
	private readonly float TWEEN_TIME = 0.2f;

	private readonly float MIN_BUBBLE_WIDTH = 164.0f;
	private readonly float MIN_BUBBLE_HEIGHT = 120.0f;

	public static void CreateSpeechBubble(Transform parent, Transform monImage, string betweenStr, bool isLockMonsterSpeech)
	{
		List<string> speechBubleTextList = new List<string>();

		string key_begin = isLockMonsterSpeech ? lockMonsterSpeechStr : chestSpeechStr;
		key_begin += betweenStr;
		
		// Key suffixes run 1, 2, ... up to 99. Localization returns the key itself when the key is
		// missing, so the first gap ends the search; e.g. with _1 and _2 present and _3 missing
		// there are two choices.
		for (int i = 1; i < 100; i++)
		{
			string key = key_begin + i;
			string localText = Localization.instance.Get(key);
			if (key == localText)
				break;
			else
				speechBubleTextList.Add(localText);
		}

		string text = string.Empty;

		if (speechBubleTextList.Count != 0){
			text = speechBubleTextList[UnityEngine.Random.Range(0, speechBubleTextList.Count)];
		}

		// No bubble is created when no text was found.
		if (text != string.Empty)
		{
			GameObject SpeechBack = Instantiate(SpeechBubblePref) as GameObject;
			SpeechBack.transform.parent = parent;
			SpeechBack.transform.localScale = SpeechBubblePref.transform.localScale;
			// Placed one world-scale unit of the image above it and offset -3 on z.
			SpeechBack.transform.position = monImage.position + new Vector3(0, monImage.lossyScale.y, -3);

			MapSpeechBubble script = SpeechBack.GetComponent<MapSpeechBubble>();
			script.SetBubbleScale(text, monImage.lossyScale);
		}

	}

	/// <summary>
	/// Text is measured unwrapped first; if wider than 130 it wraps at 130. If the height divided
	/// by the label's y scale still exceeds 3, the width goes to 170, then grows by 10 up to 280
	/// until it fits.
	/// </summary>
	void SetBubbleScale(string text, Vector3 monImage)
	{
		SpeechText.text = text;
		SpeechText.lineWidth = 0;

		float width = NGUIMath.CalculateAbsoluteWidgetBounds(SpeechText.transform, false).extents.x * 2;
		float height = NGUIMath.CalculateAbsoluteWidgetBounds(SpeechText.transform, false).extents.y * 2;
		if (width > LINE_MAX_FIRST_WIDTH) 
		{
			SpeechText.lineWidth = LINE_MAX_FIRST_WIDTH;
			height = NGUIMath.CalculateAbsoluteWidgetBounds(SpeechText.transform, false).extents.y * 2;
			if((height / SpeechText.transform.localScale.y) > 3)
			{
				SpeechText.lineWidth = LINE_MAX_SECOND_WIDTH;
				height = NGUIMath.CalculateAbsoluteWidgetBounds(SpeechText.transform, false).extents.y * 2;
				while ( (height / SpeechText.transform.localScale.y) > 3 && SpeechText.lineWidth < LINE_MAX_WIDTH) 
				{
					SpeechText.lineWidth += 10;
					height = NGUIMath.CalculateAbsoluteWidgetBounds(SpeechText.transform, false).extents.y * 2;
				}
			}
		}

		// The background gets 40 units of horizontal and 80 of vertical padding, with a minimum
		// size of 164 by 120.
		width = NGUIMath.CalculateAbsoluteWidgetBounds(SpeechText.transform, false).extents.x * 2 + 40.0f;
		height = NGUIMath.CalculateAbsoluteWidgetBounds(SpeechText.transform, false).extents.y * 2 + 80.0f;

		width = (width > MIN_BUBBLE_WIDTH) ? width : MIN_BUBBLE_WIDTH;
		height = (height > MIN_BUBBLE_HEIGHT) ? height : MIN_BUBBLE_HEIGHT;

		SpeechBack.localScale = new Vector3(width, height, 1);

		// Moves the bubble up and right of its anchor by a quarter of its width and half its
		// height.
		transform.localPosition += new Vector3(SpeechBack.localScale.x / 4, SpeechBack.localScale.y / 2, 0);
		// If the top edge would come within 50 units of the screen top, the bubble and text are
		// rotated. The bubble then moves down by its height plus the image's y scale, and left by
		// half its width.
		if (Initializer.instance.TopScreenPos() - 50 < (SpeechBack.lossyScale.y / 2 + SpeechBack.position.y))
		{
			transform.localRotation = new Quaternion(0, 0, 3, 0);
			SpeechText.transform.localRotation = new Quaternion(0, 0, 3, 0);

			transform.position -= new Vector3(SpeechBack.lossyScale.x / 2, SpeechBack.lossyScale.y + monImage.y, 0);
		}

		SpeechBack.GetComponent<UISprite>().alpha = 0;
		SpeechText.alpha = 0;
		HOTween.To(SpeechText, TWEEN_TIME, new TweenParms().Prop("alpha", 1).OnComplete(delegate() { Initializer.WaitForProcedure(2, HideNDestroy); }));
		HOTween.To(SpeechBack.GetComponent<UISprite>(), TWEEN_TIME, new TweenParms().Prop("alpha", 1));


	}

	public void HideNDestroy()
	{
		if (this != null && gameObject != null && !hiding)
		{
			Hide();
		}
	}
	
	void Hide()
	{
		// Clears BattlefieldWindow's bubbleShown flag before fading.
		WindowScriptCore<BattlefieldWindow>.instance.bubbleShown = false;
		hiding = true;
		// Destruction is tied to the text's zero-length fade rather than to the background's 0.4s
		// fade.
		HOTween.To(SpeechText, 0, new TweenParms().Prop("alpha", 0).OnComplete(delegate() { Destroy(gameObject); }));
		HOTween.To(SpeechBack.GetComponent<UISprite>(), 0.4f, new TweenParms().Prop("alpha", 0));
	}
}
