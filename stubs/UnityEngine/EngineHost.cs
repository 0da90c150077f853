// Stand-in for Unity's engine: the player loop that runs frames headless (life cycle messages,
// coroutines, deferred destroys, fixed-step clock). host/ and tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static int phase;
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        public static void Init(string resourcesDir, string persistentDataPath = null)
        {
            Resources.root = Path.GetFullPath(resourcesDir);
            Application.dataPath = Path.GetDirectoryName(Resources.root);
            Application.persistentDataPath = persistentDataPath ?? Path.Combine(Path.GetTempPath(), "game-data");
            Directory.CreateDirectory(Application.persistentDataPath);
            PlayerPrefs.Load();
        }

        // The pointer, as the driver (host/, a test) moves it: screen position in pixels from the bottom left, and
        // whether its button is down. Input reports it from the next Step on: a press or a release for that frame.
        public static void Pointer(float x, float y, bool down)
        {
            Input.position = new Vector3(x, y, 0f);
            Input.fed = down;
        }

        // One frame: the pointer's edges, Start, FixedUpdate (one fixed step a frame), Update, coroutines, LateUpdate,
        // end-of-frame coroutines, destroys, clock.
        public static void Step()
        {
            phase++;
            Input.Frame();
            MonoBehaviour[] all = behaviours.ToArray();
            foreach (MonoBehaviour mb in all)
                if (!mb.destroyed && mb.awoken && !mb.started && mb.isActiveAndEnabled) { mb.started = true; Send(mb, "Start"); }
            foreach (MonoBehaviour mb in all)
                if (!mb.destroyed && mb.started && mb.isActiveAndEnabled) Send(mb, "FixedUpdate");
            foreach (MonoBehaviour mb in all)
                if (!mb.destroyed && mb.started && mb.isActiveAndEnabled) Send(mb, "Update");
            RunCoroutines(false);
            foreach (MonoBehaviour mb in all)
                if (!mb.destroyed && mb.started && mb.isActiveAndEnabled) Send(mb, "LateUpdate");
            RunCoroutines(true);
            while (pendingDestroy.Count > 0)
            {
                Object[] batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            Time.Advance();
        }

        // Destroys every object and clears the clock, the loaded assets and the in-memory PlayerPrefs.
        public static void Reset()
        {
            // A few rounds, for objects that OnDestroy handlers make.
            for (int round = 0; round < 3 && objects.Exists(g => !g.destroyed); round++)
                foreach (GameObject g in objects.ToArray()) if (g.transform.parent_ == null) DestroyNow(g);
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
            Resources.loaded.Clear();
            PlayerPrefs.prefs.Clear();
            Random.rng = new System.Random(0);
            Time.Reset();
            Pointer(0f, 0f, false);
            Input.Frame();
            phase = 0;
        }

        // Sends OnApplicationPause to every active behaviour, as when the app goes to or leaves the background.
        public static void Pause(bool paused) { SendAll("OnApplicationPause", paused); }

        internal static void SendAll(string message, params object[] args)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray()) if (!mb.destroyed && mb.isActiveAndEnabled) Send(mb, message, args);
        }

        static void RunCoroutines(bool endOfFrame)
        {
            phase++;
            // Passes repeat while a routine that waits on another finished one can go on, so a
            // parent resumes in the frame its nested routine ends.
            for (bool again = true; again;)
            {
                again = false;
                foreach (Coroutine c in coroutines.ToArray())
                {
                    if (c.owner.destroyed) c.done = true;
                    if (!c.Ready(endOfFrame) || c.ranPhase == phase && !(c.wait is Coroutine)) continue;
                    c.Advance();
                    again |= c.done;
                }
            }
            coroutines.RemoveAll(c => c.done);
        }

        // A game object's activeInHierarchy changed: wake/enable or disable its subtree.
        internal static void Activate(GameObject g, bool on)
        {
            foreach (Component c in g.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                if (on) { if (g.activeInHierarchy) Wake(mb); }
                else
                {
                    if (mb.awoken && mb.enabled) Send(mb, "OnDisable");
                    mb.StopAllCoroutines();
                }
            }
            foreach (Transform child in g.transform.children.ToArray())
                if (child.go.activeSelf_) Activate(child.go, on);
        }

        internal static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken) { mb.awoken = true; Send(mb, "Awake"); }
            if (mb.enabled && !mb.destroyed && mb.go.activeInHierarchy) Send(mb, "OnEnable");
        }

        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject g)
            {
                bool active = g.activeInHierarchy;
                foreach (Transform child in g.transform.children.ToArray()) DestroyNow(child.go);
                foreach (Component c in g.components.ToArray()) DestroyComponent(c, active);
                g.destroyed = true;
                g.transform.parent_?.Leave(g.transform);
            }
            else if (o is Component c)
            {
                if (c is Transform) { Debug.LogError("Destroying the transform component is not permitted."); return; }
                c.go.components.Remove(c);
                DestroyComponent(c, c.go.activeInHierarchy);
            }
            else o.destroyed = true;
        }

        static void DestroyComponent(Component c, bool active)
        {
            if (c is MonoBehaviour mb && mb.awoken)
            {
                if (active && mb.enabled) Send(mb, "OnDisable");
                Send(mb, "OnDestroy");
                mb.StopAllCoroutines();
            }
            c.destroyed = true;
        }

        // Calls a message method (any access) if the behaviour has one; errors are logged, as in Unity.
        internal static void Send(MonoBehaviour mb, string message, params object[] args)
        {
            MethodInfo m = FindMethod(mb.GetType(), message, args.Length);
            if (m == null) return;
            try
            {
                if (m.Invoke(mb, args.Length == 0 ? null : args) is IEnumerator routine && !mb.destroyed && mb.go.activeInHierarchy)
                    mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        // argc -1: zero or one parameter.
        internal static MethodInfo FindMethod(Type type, string name, int argc)
        {
            var key = (type, name, argc);
            if (methods.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    int n = m.GetParameters().Length;
                    if (m.Name == name && (argc < 0 ? n <= 1 : n == argc)) { found = m; break; }
                }
            return methods[key] = found;
        }
    }
}
