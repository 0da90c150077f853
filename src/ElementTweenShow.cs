/*
 * Fades every UIWidget and ParticleSystem on this object and its children between startAlpha and
 * endAlpha, each scaled by that element's base alpha recorded in Init. TweenShow waits DelayTime,
 * then tweens to endAlpha over ShowTime. TweenHide sets endAlpha at once, then fades to
 * startAlpha, or snaps there when forced. Requests made before Init are kept in flyRequired and
 * hideOnEnableRequired, then replayed by Init and Start. Nothing happens unless FlyAccepted is
 * set, and isFlying stops OnEnable from restarting a show that is still running.
 */
using System.Collections.Generic;
using Holoville.HOTween;

public class ElementTweenShow : MonoBehaviourExt {
	public float startAlpha = 0f;
	public float endAlpha;
	public float ShowTime = .8f;
	public float DelayTime = 1f;
	public bool UseParticleForceAlpha = false;
	public float ParticleForceAlpha = 1f;
	public bool UseWidgetForceAlpha = false;
	public float WidgetForceAlpha = 1f;
	bool isFlying = false;
	public bool hideOnEnableRequired = false;
	public bool flyRequired = false;
	public bool flyOnEnableRequired = true;
	public bool hided = true;
	public bool started = false;
	public bool alphaOnStart = true;

	public bool LittleAlphaDelay;
	public bool FlyAccepted;
	public List<UIWidget> Widgets;
	public List<UnityEngine.ParticleSystem> Particles;
	public Dictionary<string,float> WidgetsAlpha;
	public Dictionary<string,float> ParticlesAlpha;

	void Start() {
		if (!started) Init();
		if (hideOnEnableRequired) {
			hideOnEnableRequired = false;
			TweenHide(true);
		}
	}

	/// <summary>
	/// Base alphas are keyed by the grandparent/parent/name path, so elements with the same path
	/// share the first one's value, and every element needs both a parent and a grandparent.
	/// </summary>
	public void Init () {
		Widgets = new List<UIWidget> ();
		Particles = new List<UnityEngine.ParticleSystem> ();
		WidgetsAlpha = new Dictionary<string, float> ();
		var wIDs = GetComponents<UIWidget> ();
		foreach (var w in wIDs) {
			Widgets.Add (w);
		}
		var ps = GetComponents<UnityEngine.ParticleSystem> ();
		foreach (var p in ps) Particles.Add (p);
		wIDs = GetComponentsInChildren<UIWidget> ();
		foreach (var w in wIDs) Widgets.Add (w);
		ps = GetComponentsInChildren<UnityEngine.ParticleSystem> ();
		foreach (var p in ps) Particles.Add (p);
		foreach (var w in Widgets) {
			// With a force alpha the base is the fixed value rather than the current alpha; for
			// example, endAlpha 1 with WidgetForceAlpha 0.5 fades widgets to 0.5.
			if (!WidgetsAlpha.ContainsKey(w.transform.parent.parent.name + "/" + w.transform.parent.name + "/" + w.name)) WidgetsAlpha.Add (w.transform.parent.parent.name + "/" + w.transform.parent.name + "/" + w.name, UseWidgetForceAlpha?WidgetForceAlpha:w.alpha);
		}
		ParticlesAlpha = new Dictionary<string, float> ();
		foreach (var p in Particles) 
			if (!ParticlesAlpha.ContainsKey(p.transform.parent.parent.name + "/" + p.transform.parent.name + "/" + p.name)) ParticlesAlpha.Add (p.transform.parent.parent.name + "/" + p.transform.parent.name + "/" + p.name, UseParticleForceAlpha?ParticleForceAlpha:p.startColor.a);
		if (flyRequired) TweenShow(true);
		started = true;
	}

	void OnEnable() {
		// Before Init, enabling only flags the show, and Init then runs it with force.
		if ((!started) && (flyOnEnableRequired)) {flyRequired = true; return;}
		if (!isFlying) if (flyOnEnableRequired) TweenShow();
	}
	void OnDisable() {
		flyRequired = false;
	}

	public void TweenShow (bool force = false) {
		if (!FlyAccepted) return;
		if ((!started) && (!force)) {
			flyRequired = true;
			return;
		}
		hided = false;
		isFlying = true;
		// With alphaOnStart the drop to start alpha happens now, or 0.02 s later with
		// LittleAlphaDelay; otherwise it waits until DelayTime ends. Example: startAlpha 0,
		// endAlpha 1 and base 0.8 give a widget set to 0, then tweened to 0.8 over 0.8 s after a 1
		// s wait.
		if (alphaOnStart) {
			Common.VoidDelegate a = () => {
				foreach (var w in Widgets) w.alpha = startAlpha * WidgetsAlpha[w.transform.parent.parent.name + "/" + w.transform.parent.name + "/" + w.name];
				foreach (var p in Particles) {
					p.startColor = new UnityEngine.Color(p.startColor.r, p.startColor.g, p.startColor.b, startAlpha * ParticlesAlpha[p.transform.parent.parent.name + "/" + p.transform.parent.name + "/" + p.name]);
				}
			};
			if (LittleAlphaDelay) Initializer.WaitForProcedure (0.02f, a);
			else a ();
		}
		Common.VoidDelegate toCall = () => {
			if (!alphaOnStart) {
				foreach (var w in Widgets) w.alpha = startAlpha * WidgetsAlpha[w.transform.parent.parent.name + "/" + w.transform.parent.name + "/" + w.name];
				foreach (var p in Particles) {
					if (p!=null) p.startColor = new UnityEngine.Color(p.startColor.r, p.startColor.g, p.startColor.b, startAlpha * ParticlesAlpha[p.transform.parent.parent.name + "/" + p.transform.parent.name + "/" + p.name]);
				}
			}
			foreach (var w in Widgets) 
				HOTween.To (w, ShowTime, new TweenParms().Prop("alpha", endAlpha * WidgetsAlpha[w.transform.parent.parent.name + "/" + w.transform.parent.name + "/" + w.name]));
			foreach (var p in Particles) {
				if (p!=null) {
					UnityEngine.Color sss = new UnityEngine.Color(p.startColor.r, p.startColor.g, p.startColor.b, endAlpha * ParticlesAlpha[p.transform.parent.parent.name + "/" + p.transform.parent.name + "/" + p.name]);
					HOTween.To (p, ShowTime, new TweenParms().Prop("startColor", sss));
				}
			}
			Common.VoidDelegate tc = () => {
				isFlying = false;
			};
			// isFlying clears on its own timer of ShowTime, matching the tween length rather than
			// waiting for the tweens to finish.
			Initializer.WaitForProcedure (ShowTime, tc);
		};
		Initializer.WaitForProcedure (DelayTime, toCall);
	}

	public void HideOnEnable () {
		if (!started) hideOnEnableRequired = true;
	}

	/// <summary>
	/// Without force, the elements show at endAlpha for DelayTime and then fade; force skips both
	/// the wait and the tween.
	/// </summary>
	public void TweenHide (bool force = false) {
		if (!FlyAccepted) return;
		hided = true;
		foreach (var w in Widgets) w.alpha = endAlpha * WidgetsAlpha[w.transform.parent.parent.name + "/" + w.transform.parent.name + "/" + w.name];
		foreach (var p in Particles) {
			p.startColor = new UnityEngine.Color(p.startColor.r, p.startColor.g, p.startColor.b, endAlpha * ParticlesAlpha[p.transform.parent.parent.name + "/" + p.transform.parent.name + "/" + p.name]);
		}
		isFlying = true;
		Common.VoidDelegate toCall = () => {
			foreach (var w in Widgets) {
				if (force) w.alpha = startAlpha * WidgetsAlpha[w.transform.parent.parent.name + "/" + w.transform.parent.name + "/" + w.name];
				else
					HOTween.To (w, ShowTime, new TweenParms().Prop("alpha", startAlpha * WidgetsAlpha[w.transform.parent.parent.name + "/" + w.transform.parent.name + "/" + w.name]));
			}
			foreach (var p in Particles) {
				UnityEngine.Color sss = new UnityEngine.Color(p.startColor.r, p.startColor.g, p.startColor.b, startAlpha * ParticlesAlpha[p.transform.parent.parent.name + "/" + p.transform.parent.name + "/" + p.name]);
				if (force) p.startColor = sss;
				else
					HOTween.To (p, ShowTime, new TweenParms().Prop("startColor", sss));
			}
			Common.VoidDelegate tc = () => {
				isFlying = false;
			};
			if (force) tc ();
			else Initializer.WaitForProcedure (ShowTime, tc);
		};
		if (force) toCall ();
		else Initializer.WaitForProcedure (DelayTime, toCall);
	}
}
