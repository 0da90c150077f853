/*
 * Shows a floating label and icon that report an aura being gained or lost, then removes itself.
 * InitAura sets the label's colour and text first; AnimateFly then moves the object up, fades both
 * parts in and out, and destroys the GameObject when the move ends.
 */
using UnityEngine;

public class AddAuraIcon : MonoBehaviourExt {
	private const float FLY_IN_TIME = 0.2f;
	private const float FLY_OUT_TIME = 0.2f;
	private const float FLY_MIDDLE_TIME = 0.2f;
	private const float Y_SHIFT = 70f;

	static Color GOOD_AURA_COLOR = new Color(13f / 255f, 215f / 255f, 244f / 255f); 
	static Color BAD_AURA_COLOR = new Color(1f, 0f, 0f);

	UILabel _Aura;
	/// <summary>
	/// On first access this finds the child "Aura" and sets its alpha to 0, so the label stays
	/// hidden until AnimateFly fades it in; Icon works the same way.
	/// </summary>
	private UILabel Aura {
		get {
			if (_Aura == null) {
				_Aura = transform.Find("Aura").GetComponent<UILabel>();
				_Aura.alpha = 0;
			}
			return _Aura;
		}
	}

	UISprite _Icon;
	private UISprite Icon {
		get {
			if (_Icon == null) {
				_Icon = transform.Find("Icon").GetComponent<UISprite>();
				_Icon.alpha = 0;
			}
			return _Icon;
		}
	}

	public void InitAura(AuraData aura, bool friendly, bool added) {
		Aura.color = friendly ? GOOD_AURA_COLOR : BAD_AURA_COLOR;

		string t = "skill";
		// Any skill type other than the five listed falls back to the "skill" key, so the
		// localization key is always one of six.
		switch (SkillData.GetSkillType (aura.AuraSkill.parameter)) {
		case SkillData.SkillType.HEALTH: t = "health"; break;
		case SkillData.SkillType.ATTACK: t = "attack"; break;
		case SkillData.SkillType.DEFENCE: t = "defence"; break;
		case SkillData.SkillType.SPEED: t = "speed"; break;
		case SkillData.SkillType.REGEN: t = "regen"; break;
		default: t = "skill"; break;
		}

		t = Localization.instance.Get ("#aura_fly_text_" + t);

		Aura.text = (added ? "+" : "-") + t;
	}

	public void AnimateFly(float delay = 0) {
		Holoville.HOTween.Core.TweenDelegate.TweenCallback onComplete = () => {
			Destroy(gameObject);
		};

		Vector3 targetPos = transform.localPosition + new Vector3(0, Y_SHIFT, 0);
		// The move lasts 0.6 s, the sum of the three phases. Fade-in ends at delay+0.2, and
		// fade-out runs from delay+0.4 to delay+0.6, so both parts are transparent when Destroy
		// runs.
		Holoville.HOTween.HOTween.To (transform, FLY_IN_TIME + FLY_MIDDLE_TIME + FLY_OUT_TIME, new Holoville.HOTween.TweenParms().Prop("localPosition", targetPos).OnComplete(onComplete).Delay(delay));

		Holoville.HOTween.Core.TweenDelegate.TweenCallback onComplete2 = () => {
			Holoville.HOTween.HOTween.To(Aura, FLY_OUT_TIME, new Holoville.HOTween.TweenParms().Prop("alpha", 0).Delay(FLY_OUT_TIME));
			Holoville.HOTween.HOTween.To(Icon, FLY_OUT_TIME, new Holoville.HOTween.TweenParms().Prop("alpha", 0).Delay(FLY_OUT_TIME));
		};

		Holoville.HOTween.HOTween.To (Aura, FLY_OUT_TIME, new Holoville.HOTween.TweenParms().Prop("alpha", 1).Delay(delay));
		Holoville.HOTween.HOTween.To (Icon, FLY_OUT_TIME, new Holoville.HOTween.TweenParms().Prop("alpha", 1).OnComplete(onComplete2).Delay(delay));
	}
}
