// Stand-in for HOTween's Holoville.HOTween: HOTween.To/Kill/Complete/Play/Pause over tweens that move a target's named field or property on the engine clock.
using System.Collections.Generic;
using Holoville.HOTween.Core;
using UnityEngine;

namespace Holoville.HOTween
{
	public enum EaseType { Linear, EaseInSine, EaseInQuad, EaseOutQuad, EaseInOutQuad, EaseInCubic, EaseOutCubic, EaseInOutCubic, EaseOutBack, EaseOutBounce, EaseOutElastic, OutElastic = EaseOutElastic }

	public class HOTween
	{
		static readonly List<Tweener> tweens = new List<Tweener>();
		static HOTweenRunner runner;

		/// <summary>Starts a tween of the properties named in parms from their current values to the given ones.</summary>
		public static Tweener To(object target, float duration, TweenParms parms)
		{
			if (runner == null)
			{
				// A new scene: the tweens of the old one went with it.
				tweens.Clear();
				runner = new GameObject("HOTween").AddComponent<HOTweenRunner>();
			}
			Tweener t = new Tweener(target, duration, parms);
			tweens.Add(t);
			return t;
		}

		/// <summary>Stops the target's tweens where they are, without their callbacks.</summary>
		public static void Kill(object target)
		{
			tweens.RemoveAll(t => t.target == target);
		}

		/// <summary>Sends the target's tweens to their end and calls their OnComplete.</summary>
		public static void Complete(object target)
		{
			foreach (Tweener t in tweens.FindAll(t => t.target == target))
			{
				tweens.Remove(t);
				t.Finish();
			}
		}

		public static void Pause()
		{
			foreach (Tweener t in tweens.ToArray())
				t.Pause();
		}

		public static void Play()
		{
			foreach (Tweener t in tweens)
				t.paused = false;
		}

		public static void Play(object target)
		{
			foreach (Tweener t in tweens)
				if (t.target == target)
					t.paused = false;
		}

		internal static void Update(float dt)
		{
			foreach (Tweener t in tweens.ToArray())
			{
				if (!tweens.Contains(t) || t.paused)
					continue;
				if (t.target is Object o && o == null)
					tweens.Remove(t);
				else if (t.Step(dt))
				{
					tweens.Remove(t);
					t.Finish();
				}
			}
		}
	}
}
