/*
 * Extends MonoBehaviour with cached gameObject and transform lookups, a reparenting helper that
 * resets local transform parts chosen by flags, coroutine waits driven by unscaled time, and a
 * destroy callback list. RegisterOnDestroy and UnregisterOnDestroy build the delegate that
 * OnDestroy invokes with this instance, and Instantiate clones a component before placing it.
 */
using System;
using UnityEngine;
using System.Collections;

public class MonoBehaviourExt : MonoBehaviour
{
    /// <summary>
    /// Bit flags: each set flag keeps that local part as it is after reparenting, e.g.
    /// NoRotationAndPosition (6) keeps rotation and position but resets scale.
    /// </summary>
    public enum ParentType
    {
        Default = 0,
        NoScale = 1,
        NoRotation = 1 << 1,
        NoPosition = 1 << 2,
        NoRotationAndPosition = NoRotation | NoPosition,
        NoScaleAndPosition = NoScale | NoPosition,
        NoRotationAndScale = NoRotation | NoScale
    }

    private Action<MonoBehaviourExt> _onDestroyEvent;
    private bool registeredOnDestroy = false;

    #region Cached properties

    private bool _gameObjectInited = false;
    private GameObject _gameObject;
    public new GameObject gameObject { get
    {
        // Unity's overloaded equality makes a destroyed component compare equal to null, so this
        // returns null instead of reading a dead object.
        if (this == null) return null;

        if (!_gameObjectInited)
        {
            _gameObject = base.gameObject;
            _gameObjectInited = true;
        }

        return _gameObject;
    } }

    private bool _transformInited = false;
    private Transform _transform;
    public new Transform transform { get 
    {
        if (this == null) return null;
        if (!_transformInited)
        {
            _transform = base.transform;
            _transformInited = true;
        }
        return _transform;
    } }

    #endregion

    #region Virtual methods

    public virtual Bounds GetBoundsUnity()
    {
        return new Bounds();
    }

    #endregion

    #region Instance methods

    public void SetParent(Transform parent, ParentType parentType = ParentType.Default)
    {
        transform.parent = parent;

        // Each test keeps the part only if its flag bit is set; Default has no bits, so everything
        // resets to identity.
        if (parentType == ParentType.Default || (parentType & ParentType.NoPosition) == 0)
            transform.localPosition = Vector3.zero;

        if (parentType == ParentType.Default || (parentType & ParentType.NoRotation) == 0)
            transform.localRotation = Quaternion.identity;

        if (parentType == ParentType.Default || (parentType & ParentType.NoScale) == 0)
            transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Counts unscaled frame time, so the wait runs even when timeScale is 0; yielding a plain
    /// value resumes next frame.
    /// </summary>
    public IEnumerator WaitForSecondsUnscaled(float time, Action callback = null)
    {
        float timer = 0f;

        while (timer < time)
        {
            timer += Time.unscaledDeltaTime;
            yield return false;
        }

        if (callback != null)
            callback();
    }

    public IEnumerator WaitForSecondsFixedPausable(float time)
    {
        float startTime = 0;

        // The loop ends as soon as timeScale is 0, so a paused game finishes this wait at once.
        while (startTime < time && Time.timeScale != 0)
        {
            startTime += Time.unscaledDeltaTime;
            yield return false;
        }
    }

    public IEnumerator WaitForSecondsFixed(float time)
    {
        float startTime = 0;

        while (startTime < time)
        {
            startTime += Time.unscaledDeltaTime;
            yield return false;
        }
    }

    public void RegisterOnDestroy(Action<MonoBehaviourExt> onDestroy)
    {
        _onDestroyEvent += onDestroy;
        registeredOnDestroy = true;
    }

    /// <summary>
    /// The flag clears only when the last handler is removed.
    /// </summary>
    public void UnregisterOnDestroy(Action<MonoBehaviourExt> onDestroy)
    {
        _onDestroyEvent -= onDestroy;
        if (_onDestroyEvent == null)
            registeredOnDestroy = false;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Virtual, so overrides must call base or registered handlers never run.
    /// </summary>
    public virtual void OnDestroy()
    {
        if (!registeredOnDestroy)
            return;

        if (_onDestroyEvent != null)
            _onDestroyEvent(this);
    }

    #endregion

    #region Static methods

    /// <summary>
    /// Position and rotation are applied in world space after cloning.
    /// </summary>
    public static T Instantiate<T>(T source, Vector3 position, Quaternion rotation)
        where T : MonoBehaviourExt
    {
        T clone = INTERNAL_Clone(source);
        clone.transform.position = position;
        clone.transform.rotation = rotation;
        return clone;
    }

    private static T INTERNAL_Clone<T>(T source) where T : MonoBehaviourExt
    {
        return (T)Instantiate(source);
    }

    #endregion Static methods
}
