// Stand-in for Unity's engine: MonoBehaviour (coroutines) and the yield instructions.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) { return StartCoroutine(routine, null); }
        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            MethodInfo m = EngineHost.FindMethod(GetType(), methodName, -1);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null);
            return StartCoroutine(routine, methodName);
        }

        Coroutine StartCoroutine(IEnumerator routine, string methodName)
        {
            if (!go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = this, routine = routine, method = methodName };
            EngineHost.coroutines.Add(c);
            c.Advance();
            return c;
        }

        public void StopCoroutine(string methodName) { Stop(c => c.method == methodName); }
        public void StopCoroutine(IEnumerator routine) { Stop(c => c.routine == routine); }
        public void StopCoroutine(Coroutine routine) { Stop(c => c == routine); }
        public void StopAllCoroutines() { Stop(c => true); }

        internal void Stop(Predicate<Coroutine> match)
        {
            foreach (Coroutine c in EngineHost.coroutines) if (c.owner == (object)this && match(c)) c.done = true;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string method;
        internal object wait;
        internal float resumeAt;
        internal int ranFrame, ranPhase;
        internal bool done;

        // Whether it may run now: endOfFrame tells which phase of the frame is running.
        internal bool Ready(bool endOfFrame)
        {
            if (done) return false;
            if (wait is WaitForEndOfFrame) return endOfFrame && ranPhase != EngineHost.phase;
            if (endOfFrame) return false;
            if (wait is Coroutine c) return c.done;
            if (wait is WWW w) return w.isDone;
            if (wait is WaitForSeconds) return Time.time >= resumeAt;
            return ranFrame != Time.frameCount;
        }

        internal void Advance()
        {
            ranFrame = Time.frameCount;
            ranPhase = EngineHost.phase;
            try
            {
                if (!routine.MoveNext()) { done = true; return; }
            }
            catch (Exception e)
            {
                done = true;
                Debug.LogException(e);
                return;
            }
            wait = routine.Current;
            if (wait is WaitForSeconds s) resumeAt = Time.time + s.seconds;
            else if (wait is IEnumerator nested) wait = owner.StartCoroutine(nested) ?? (object)new Coroutine { done = true };
        }
    }
}
