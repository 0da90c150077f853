/*
 * A field-wide effect that fades its own and its children's widgets and particle systems out, and
 * back to their starting alpha. While shown, it also clamps ranges and blocks tiles too far past
 * the completed rows. Start records each component's original alpha. Hide and Show call Start
 * first if Unity hasn't yet, so the recorded values are taken before any fading. Field movement is
 * passed on to an attached fog.
 */
using System.Collections.Generic;
using Holoville.HOTween;
using UnityEngine;

public class FieldEffect : MonoBehaviourExt
{
    public float hideTime = 0.4f;
    public float showTime = 0.4f;

    public bool forceShow;
    public bool forceHide;

    public bool hideUnitsInRange;

    /// <summary>
    /// A value of -1 switches each of these limits off.
    /// </summary>
    public int distanceModulation = -1;
    public int maxRange = -1;
    public int minRange = -1;

    public bool hasMusic;

    List<UIWidget> _widgets;
    List<ParticleSystem> _particles;

    /// <summary>
    /// Original alpha per widget or particle system, read back by Show.
    /// </summary>
    Dictionary<Object, float> _alphas = new Dictionary<Object, float>();
    public Fog fog;
    private bool _active;
    private bool _started;


    public void InformShift()
    {
        if (fog != null)
        {
            fog.InformMove();
        }
    }

    private void Start()
    {
        if (_started) return;
        _started = true;

        _widgets = new List<UIWidget>();
        _particles = new List<ParticleSystem>();
        _alphas = new Dictionary<Object, float>();
        UIWidget[] widgets = GetComponents<UIWidget>();
        foreach (UIWidget widget in widgets)
            _widgets.Add(widget);
        ParticleSystem[] ps = GetComponents<ParticleSystem>();
        foreach (ParticleSystem p in ps)
            _particles.Add(p);
        // GetComponentsInChildren also returns this object's own components, so the lists can hold
        // them twice. The ContainsKey guards record one alpha for each.
        widgets = GetComponentsInChildren<UIWidget>();
        foreach (UIWidget widget in widgets)
            _widgets.Add(widget);
        ps = GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem p in ps)
            _particles.Add(p);

        foreach (UIWidget widget in _widgets)
        {
            if (!_alphas.ContainsKey(widget))
                _alphas.Add(widget, widget.alpha);
        }
        foreach (ParticleSystem ps2 in _particles)
            if (!_alphas.ContainsKey(ps2))
                _alphas.Add(ps2, ps2.startColor.a);
    }

    public void Hide(bool force = false, Common.VoidDelegate onComplete = null)
    {
        
        if (!_started) Start();
        _active = false;
        // Forced hiding sets alpha to zero at once and calls onComplete right away. Otherwise
        // alpha is tweened and onComplete is scheduled just after the tween time.
        if (forceHide || force)
        {
            foreach (UIWidget widget in _widgets)
                widget.alpha = 0;
            foreach (ParticleSystem ps in _particles)
                if (ps != null)
                    ps.startColor = new Color(ps.startColor.r, ps.startColor.g, ps.startColor.b, 0);
            if (onComplete != null) onComplete();
        }
        else
        {
            foreach (UIWidget widget in _widgets)
                HOTween.To(widget, hideTime, new TweenParms().Prop("alpha", 0));
            foreach (ParticleSystem ps in _particles)
                if (ps != null)
                    HOTween.To(ps, hideTime, new TweenParms().Prop("startColor", new Color(ps.startColor.r, ps.startColor.g, ps.startColor.b, 0)));
            Initializer.WaitForProcedure(hideTime + 0.01f, onComplete);
        }
    }
    public void Show(bool force = false)
    {
        if (!_started) Start();
        _active = true;
        if (forceShow || force)
        {
            foreach (UIWidget widget in _widgets)
                widget.alpha = _alphas[widget];
            foreach (ParticleSystem ps in _particles)
                if (ps != null)
                    ps.startColor = new Color(ps.startColor.r, ps.startColor.g, ps.startColor.b, _alphas[ps]);
        }
        else
        {
            foreach (UIWidget widget in _widgets)
                HOTween.To(widget, hideTime, new TweenParms().Prop("alpha", _alphas[widget]));
            foreach (ParticleSystem ps in _particles)
                if (ps != null)
                    HOTween.To(ps, hideTime, new TweenParms().Prop("startColor", new Color(ps.startColor.r, ps.startColor.g, ps.startColor.b, _alphas[ps])));
        }
    }

    /// <summary>
    /// Applies only while shown. With minRange 2 and maxRange 4, a range of 6 becomes 4 and a range
    /// of 1 becomes 2.
    /// </summary>
    public int ModulateRange(int range)
    {
        int res = range;
        if (_active)
        {
            if (minRange != -1)
                res = Mathf.Max(minRange, res);
            if (maxRange != -1)
                res = Mathf.Min(maxRange, res);
        }
        return res;
    }

    public bool tileAvailable(Vector2 coords)
    {
        // A column beyond completedRows plus distanceModulation is blocked. With 3 completed rows
        // and modulation 2, x of 6 is unavailable but x of 5 is not.
        if (_active && distanceModulation != -1 && FieldController.inField && coords.x > FieldController.instance.completedRows + distanceModulation)
           return false;
        return true;
    }
}
