// Stand-in for HOTween's Holoville.HOTween.Core.Easing: the ease curves.
using System;

namespace Holoville.HOTween.Core.Easing
{
	public static class Equations
	{
		/// <summary>The eased share (0 to 1, overshooting for back and elastic) of a tween that is t (0 to 1) through.</summary>
		public static float Ease(EaseType ease, float t)
		{
			switch (ease)
			{
				case EaseType.EaseInSine: return 1 - (float)Math.Cos(t * Math.PI / 2);
				case EaseType.EaseInQuad: return t * t;
				case EaseType.EaseOutQuad: return t * (2 - t);
				case EaseType.EaseInOutQuad: return t < 0.5f ? 2 * t * t : 1 - 2 * (1 - t) * (1 - t);
				case EaseType.EaseInCubic: return t * t * t;
				case EaseType.EaseOutCubic: return 1 - (1 - t) * (1 - t) * (1 - t);
				case EaseType.EaseInOutCubic: return t < 0.5f ? 4 * t * t * t : 1 - 4 * (1 - t) * (1 - t) * (1 - t);
				// The overshoot is fixed at 1.70158 here, while HOTween lets TweenParms.Ease set
				// it.
				case EaseType.EaseOutBack: t -= 1; return t * t * (2.70158f * t + 1.70158f) + 1;
				case EaseType.EaseOutElastic: return (float)(Math.Pow(2, -10 * t) * Math.Sin((t - 0.075) * 2 * Math.PI / 0.3)) + 1;
				case EaseType.EaseOutBounce:
					if (t < 1 / 2.75f) return 7.5625f * t * t;
					if (t < 2 / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
					if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
					t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
				default: return t;
			}
		}
	}
}
