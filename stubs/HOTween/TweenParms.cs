// Stand-in for HOTween's Holoville.HOTween.TweenParms: what a tween changes (Prop), its ease, delay and callbacks.
using System.Collections.Generic;
using Holoville.HOTween.Core;

namespace Holoville.HOTween
{
	public class TweenParms
	{
		internal readonly List<(string name, object end, bool relative)> props = new List<(string, object, bool)>();
		internal EaseType ease = EaseType.EaseOutQuad;
		internal float delay;
		internal TweenDelegate.TweenCallback onComplete, onPause;

		public TweenParms Prop(string name, object endValue) { return Prop(name, endValue, false); }

		/// <summary>When relative, endValue is added to the value the property has when the tween starts.</summary>
		public TweenParms Prop(string name, object endValue, bool isRelative)
		{
			props.Add((name, endValue, isRelative));
			return this;
		}

		public TweenParms Ease(EaseType easeType) { ease = easeType; return this; }
		public TweenParms Delay(float seconds) { delay = seconds; return this; }
		public TweenParms OnComplete(TweenDelegate.TweenCallback callback) { onComplete = callback; return this; }
		public TweenParms OnPause(TweenDelegate.TweenCallback callback) { onPause = callback; return this; }
	}
}
