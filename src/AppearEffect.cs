/*
 * Plays a FieldMonster's entrance animation in one of three styles. PrepareAppearEffect hides the
 * root, image, InfoIcon, Shadow and Aura panels by setting their alpha to 0. AnimateAppearEffect
 * later reveals them in one of three ways: dropping the image from above the screen, raising it
 * out of the ground while it fills, or fading all five panels in. Each style hands onCompleted to
 * a single tween, so it runs once when that tween ends. GetTypeByString maps a string to a style.
 */
using UnityEngine;
using System.Collections.Generic;

public class AppearEffect {
	public enum Type {
		FromTop,
		FromGround,
		FromAlpha,
	}

	static Dictionary<string, int> atd;


	/************************************
	 * 			Main Stuffs
	 */
	public static void AnimateAppearEffect(FieldMonster monster, Type type, Common.VoidDelegate onCompleted) {
		// A value outside the three styles does nothing, and onCompleted is then never called.
		switch (type) {
		case Type.FromTop: AnimateFromTop(monster, onCompleted); break;
		case Type.FromGround: AnimateFromGround(monster, onCompleted); break;
		case Type.FromAlpha: AnimateFromAlpha(monster, onCompleted); break;
		default: break;
		}
	}

	static void AnimateFromTop(FieldMonster monster, Common.VoidDelegate onCompleted) {
		SoundManager.Play ("int_monster_place", false, 1000, false, 1, false, null);

		Holoville.HOTween.Core.TweenDelegate.TweenCallback onComplete = () => { 
			if (onCompleted != null) { onCompleted(); }
		};


		// The position and scales are read before anything changes because they are the tween
		// targets. Calling this while an earlier appear tween still runs would take a mid-flight
		// value as the target.
		Vector3 initImgPos = monster.Image.transform.localPosition;
		Vector3 shadowScale = monster.Shadow.transform.localScale;
		Vector3 auraScale = monster.monsterAura.transform.localScale;

		monster.GetComponent<UIPanel>().alpha = 1;
		monster.Image.GetComponent<UIPanel>().alpha = 1;
		
		monster.transform.Find("InfoIcon").GetComponent<UIPanel>().alpha = 1;
		monster.transform.Find("Shadow").GetComponent<UIPanel>().alpha = 1;
		monster.transform.Find("Aura").GetComponent<UIPanel>().alpha = 1;

		// Shadow and aura start at zero width and height, with z kept at 1, and grow back to their
		// saved scales alongside the drop.
		monster.Shadow.transform.localScale = monster.monsterAura.transform.localScale = new Vector3(0, 0, 1);
		// This sets the world position, not the local one. It places the image 50 units above the
		// screen top, using the saved local x and z as world values, and the tween then brings it
		// back to its saved local position.
		monster.Image.transform.position = new Vector3(initImgPos.x, Initializer.instance.TopScreenPos() + 50, initImgPos.z); 

		// Only the image tween carries the callback. The shadow and aura tweens use the same 1.5 ×
		// MOVE_TIME duration and elastic ease, so all three end together.
		Holoville.HOTween.HOTween.To(monster.Image.transform, FieldMonster.MOVE_TIME * 1.5f, new Holoville.HOTween.TweenParms().Prop("localPosition", initImgPos).OnComplete(onComplete).Ease(Holoville.HOTween.EaseType.EaseOutElastic));

		Holoville.HOTween.HOTween.To(monster.Shadow.transform, FieldMonster.MOVE_TIME * 1.5f, new Holoville.HOTween.TweenParms().Prop("localScale", shadowScale).Ease(Holoville.HOTween.EaseType.EaseOutElastic));
		Holoville.HOTween.HOTween.To(monster.monsterAura.transform, FieldMonster.MOVE_TIME * 1.5f, new Holoville.HOTween.TweenParms().Prop("localScale", auraScale).Ease(Holoville.HOTween.EaseType.EaseOutElastic));
	}

	static void AnimateFromGround(FieldMonster monster, Common.VoidDelegate onCompleted) {
		SoundManager.Play ("fight_rage", false, 1000, false, 1, false, null);
		Holoville.HOTween.Core.TweenDelegate.TweenCallback onComplete = () => { 
			if (onCompleted != null) { onCompleted(); }
		};

		Vector3 initImgPos = monster.Image.transform.localPosition;
		monster.Image.fillAmount = 0;

		monster.GetComponent<UIPanel>().alpha = 1;
		monster.Image.GetComponent<UIPanel>().alpha = 1;
		
		monster.transform.Find("InfoIcon").GetComponent<UIPanel>().alpha = 1;
		monster.transform.Find("Shadow").GetComponent<UIPanel>().alpha = 1;
		monster.transform.Find("Aura").GetComponent<UIPanel>().alpha = 1;
		
		// The image starts empty and is lowered by its own localScale.y; for example, a y scale of
		// 120 starts it 120 units below its place. The move and the fill both run for MOVE_TIME,
		// so it rises as it fills.
		monster.Image.transform.localPosition = initImgPos - new Vector3(0, monster.Image.transform.localScale.y, 0); 

		Holoville.HOTween.HOTween.To(monster.Image.transform, FieldMonster.MOVE_TIME, new Holoville.HOTween.TweenParms().Prop("localPosition", initImgPos).OnComplete(onComplete));

		Holoville.HOTween.HOTween.To(monster.Image, FieldMonster.MOVE_TIME, new Holoville.HOTween.TweenParms().Prop("fillAmount", 1));
	}

	/// <summary>
	/// Unlike the other styles, this one does not set alpha to 1 first but tweens from the current
	/// value, so it only fades in from 0 after PrepareAppearEffect.
	/// </summary>
	static void AnimateFromAlpha(FieldMonster monster, Common.VoidDelegate onCompleted) {
		Holoville.HOTween.Core.TweenDelegate.TweenCallback onComplete = () => { 
			if (onCompleted != null) { onCompleted(); }
		};

		// Only the last of the five tweens has the callback, so onCompleted runs once.
		Holoville.HOTween.HOTween.To(monster.GetComponent<UIPanel>(), FieldMonster.MOVE_TIME, new Holoville.HOTween.TweenParms().Prop("alpha", 1));
		Holoville.HOTween.HOTween.To(monster.Image.GetComponent<UIPanel>(), FieldMonster.MOVE_TIME, new Holoville.HOTween.TweenParms().Prop("alpha", 1));
		
		Holoville.HOTween.HOTween.To(monster.transform.Find("InfoIcon").GetComponent<UIPanel>(), FieldMonster.MOVE_TIME, new Holoville.HOTween.TweenParms().Prop("alpha", 1));
		Holoville.HOTween.HOTween.To(monster.transform.Find("Shadow").GetComponent<UIPanel>(), FieldMonster.MOVE_TIME, new Holoville.HOTween.TweenParms().Prop("alpha", 1));
		Holoville.HOTween.HOTween.To(monster.transform.Find("Aura").GetComponent<UIPanel>(), FieldMonster.MOVE_TIME, new Holoville.HOTween.TweenParms().Prop("alpha", 1).OnComplete(onComplete));
	}

	public static void PrepareAppearEffect(FieldMonster monster, Type type) {
		switch (type) {
		case Type.FromTop: PrepareFromTop(monster); break;
		case Type.FromGround: PrepareFromGround(monster); break;
		case Type.FromAlpha: PrepareFromAlpha(monster); break;
		default: break;
		}
	}

	static void PrepareFromTop(FieldMonster monster) {
		monster.GetComponent<UIPanel>().alpha = 0;
		monster.Image.GetComponent<UIPanel>().alpha = 0; 
		monster.transform.Find("InfoIcon").GetComponent<UIPanel>().alpha = 0;
		monster.transform.Find("Shadow").GetComponent<UIPanel>().alpha = 0;
		monster.transform.Find("Aura").GetComponent<UIPanel>().alpha = 0;
	}

	static void PrepareFromGround(FieldMonster monster) {
		monster.GetComponent<UIPanel>().alpha = 0;
		monster.Image.GetComponent<UIPanel>().alpha = 0;
		monster.transform.Find("InfoIcon").GetComponent<UIPanel>().alpha = 0;
		monster.transform.Find("Shadow").GetComponent<UIPanel>().alpha = 0;
		monster.transform.Find("Aura").GetComponent<UIPanel>().alpha = 0;
	}

	static void PrepareFromAlpha(FieldMonster monster) {
		monster.GetComponent<UIPanel>().alpha = 0;
		monster.Image.GetComponent<UIPanel>().alpha = 0;
		monster.transform.Find("InfoIcon").GetComponent<UIPanel>().alpha = 0;
		monster.transform.Find("Shadow").GetComponent<UIPanel>().alpha = 0;
		monster.transform.Find("Aura").GetComponent<UIPanel>().alpha = 0;
	}


	public static Type GetTypeByString(string t) {
		switch (t) {
		case "top": return Type.FromTop;
		case "ground": return Type.FromGround;
		case "alpha": return Type.FromAlpha;
		// Unknown strings, and null, fall through to FromAlpha.
		default: return Type.FromAlpha; // Default
		}
	}
}
