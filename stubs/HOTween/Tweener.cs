// Stand-in for HOTween's Holoville.HOTween.Tweener: one running tween; takes its start values when its delay is over.
using System;
using System.Reflection;
using Holoville.HOTween.Core.Easing;
using Holoville.HOTween.Plugins;
using UnityEngine;

namespace Holoville.HOTween
{
	public class Tweener
	{
		internal readonly object target;
		internal bool paused;
		readonly float duration;
		readonly TweenParms parms;
		float time;
		Prop[] props;

		class Prop
		{
			public PropertyInfo pi;
			public FieldInfo fi;
			public float[] from, to;
			public Type Type { get { return pi != null ? pi.PropertyType : fi.FieldType; } }
			public object Get(object o) { return pi != null ? pi.GetValue(o) : fi.GetValue(o); }
			public void Set(object o, object v) { if (pi != null) pi.SetValue(o, v); else fi.SetValue(o, v); }
		}

		internal Tweener(object target, float duration, TweenParms parms)
		{
			this.target = target;
			this.duration = duration;
			this.parms = parms;
			time = -parms.delay;
		}

		void Start()
		{
			props = new Prop[0];
			foreach (var p in parms.props)
			{
				Prop prop = new Prop { pi = target.GetType().GetProperty(p.name), fi = target.GetType().GetField(p.name) };
				if (prop.pi == null && prop.fi == null)
				{
					Debug.LogWarning("HOTween: " + target.GetType().Name + " has no " + p.name);
					continue;
				}
				prop.from = PlugValue.Get(prop.Get(target));
				float[] end = PlugValue.Get(p.end);
				prop.to = new float[prop.from.Length];
				for (int i = 0; i < prop.to.Length; i++)
					prop.to[i] = (i < end.Length ? end[i] : 0) + (p.relative ? prop.from[i] : 0);
				Array.Resize(ref props, props.Length + 1);
				props[props.Length - 1] = prop;
			}
		}

		void Apply(float k)
		{
			foreach (Prop p in props)
			{
				float[] v = new float[p.from.Length];
				for (int i = 0; i < v.Length; i++)
					v[i] = p.from[i] + (p.to[i] - p.from[i]) * k;
				p.Set(target, PlugValue.Make(p.Type, v));
			}
		}

		/// <summary>Advances by dt seconds; true when the tween has reached its end.</summary>
		internal bool Step(float dt)
		{
			time += dt;
			if (time < 0)
				return false;
			if (props == null)
				Start();
			if (time >= duration)
				return true;
			Apply(Equations.Ease(parms.ease, time / duration));
			return false;
		}

		internal void Finish()
		{
			if (props == null)
				Start();
			Apply(1);
			parms.onComplete?.Invoke();
		}

		internal void Pause()
		{
			if (paused)
				return;
			paused = true;
			parms.onPause?.Invoke();
		}
	}
}
