// Stand-in for Unity's engine: Debug (to the console), Time (fixed frame step), Application, Screen,
// Input (the pointer that EngineHost is fed), Physics (rays against the colliders' bounds), attributes and small helpers.
using System;
using System.Diagnostics;
using System.Reflection;

namespace UnityEngine
{
    public enum LogType { Error = 0, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); Application.Logged(message + "", "", LogType.Log); }
        public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); Application.Logged(message + "", "", LogType.Warning); }
        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
            Application.Logged(message + "", new StackTrace(1, true).ToString(), LogType.Error);
        }
        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine("Exception: " + exception);
            Application.Logged(exception.GetType().Name + ": " + exception.Message, exception.StackTrace + "", LogType.Exception);
        }
    }

    // Every frame is 1/30 s long, so runs are repeatable.
    public static class Time
    {
        const float Step = 1f / 30f;
        static float scaled;
        public static float time { get { return scaled; } }
        public static float deltaTime { get { return Step * timeScale; } }
        public static float unscaledDeltaTime { get { return Step; } }
        public static float timeScale { get; set; } = 1f;
        internal static int frameCount { get; private set; }

        internal static void Advance() { scaled += deltaTime; frameCount++; }
        internal static void Reset() { scaled = 0f; timeScale = 1f; frameCount = 0; }
    }

    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public static class Application
    {
        public static RuntimePlatform platform
        {
            get { return OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer; }
        }
        public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
        public static bool isPlaying { get { return true; } }
        // The player settings of the program that runs the game (its entry assembly).
        public static string version { get { return (Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0)).ToString(2); } }

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void Logged(string condition, string stackTrace, LogType type) { logMessageReceived?.Invoke(condition, stackTrace, type); }

        public static string dataPath { get; internal set; }
        public static string persistentDataPath { get; internal set; }
        // No browser headless: the address is logged.
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
        public static void Quit()
        {
            EngineHost.SendAll("OnApplicationQuit");
            PlayerPrefs.Save();
            Environment.Exit(0);
        }
    }

    public static class Screen
    {
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
    }

    public enum KeyCode { Escape = 27 }

    // No keys or touches; the pointer is the one that the driver feeds (EngineHost.Pointer): its
    // screen position, and its button's press and release, each reported for one frame, as Unity does.
    public static class Input
    {
        internal static Vector3 position;
        internal static bool fed, held, pressed, released;
        public static Vector3 mousePosition { get { return position; } }
        public static int touchCount { get { return 0; } }
        public static bool GetKeyUp(KeyCode key) { return false; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && pressed; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && released; }

        // At a frame's start: the button's edge since the frame before.
        internal static void Frame()
        {
            pressed = fed && !held;
            released = held && !fed;
            held = fed;
        }
    }

    // A ray hits every active collider whose bounds hold its point (the cameras look along z).
    public static class Physics
    {
        public static RaycastHit[] RaycastAll(Ray ray)
        {
            var hits = new System.Collections.Generic.List<RaycastHit>();
            foreach (GameObject g in EngineHost.objects)
                foreach (Component c in g.components)
                    if (c is Collider col && col.enabled && g.activeInHierarchy)
                    {
                        Bounds b = col.bounds;
                        if (b.Contains(new Vector3(ray.origin.x, ray.origin.y, b.center.z))) hits.Add(new RaycastHit { transform = g.transform });
                    }
            return hits.ToArray();
        }
    }

    public static class StackTraceUtility
    {
        public static string ExtractStackTrace() { return new StackTrace(1, true).ToString(); }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    public class GUIContent
    {
        public string text;
        public GUIContent(string text) { this.text = text; }
    }

    // Copy puts the selected text on the engine's clipboard.
    public class TextEditor
    {
        internal static string clipboard = "";
        public GUIContent content = new GUIContent("");
        bool selected;
        public void SelectAll() { selected = true; }
        public void Copy() { if (selected) clipboard = content.text; }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
}
