/*
 * Runs an enumerator as a Unity coroutine on the owner and stores the last value it yielded in
 * result.
 */
using UnityEngine;
using System.Collections;

public class CoroutineWithData
{
    public Coroutine coroutine { get; private set; }
    public object result;
    IEnumerator target;
    public CoroutineWithData(MonoBehaviourExt owner, IEnumerator target)
    {
        this.target = target;
        this.coroutine = owner.StartCoroutine(Run());
    }

    IEnumerator Run()
    {
        // The coroutine starts in the constructor, so result stays null until the first step has
        // run.
        while (target.MoveNext())
        {
            result = target.Current;
            yield return result;
        }
    }
}
