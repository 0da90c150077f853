// Stand-in for Unity's engine: Resources (files under the Resources folder, blank placeholders for
// missing art and prefabs) and PlayerPrefs (in memory, kept in a file under persistentDataPath).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Resources
    {
        internal static string root;
        internal static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        // A view `<path>.view` is a prefab (a GameObject, or its component of the asked type). Another
        // file at the path (without its extension, or with it) is a TextAsset. Anything else is a
        // blank placeholder of the asked type: a GameObject for prefabs, an AudioClip under a
        // sound folder when no type is asked.
        public static Object Load(string path, Type type)
        {
            string file = root != null && File.Exists(Path.Combine(root, path + ".view")) ? Path.Combine(root, path + ".view") : FindFile(path);
            bool view = file != null && file.EndsWith(".view", StringComparison.Ordinal);
            if ((file == null || view) && type == typeof(Object))
                type = !view && (path.IndexOf("sound", StringComparison.OrdinalIgnoreCase) >= 0 || path.IndexOf("audio", StringComparison.OrdinalIgnoreCase) >= 0) ? typeof(AudioClip) : typeof(GameObject);
            string key = type.FullName + ":" + path;
            if (loaded.TryGetValue(key, out Object o)) return o;
            if (view && type == typeof(GameObject)) o = View.Load(file, Path.GetFileName(path));
            else if (view && typeof(Component).IsAssignableFrom(type)) o = Load<GameObject>(path).GetComponent(type);
            else if (file != null) o = type.IsAssignableFrom(typeof(TextAsset)) ? new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file)) : null;
            else
            {
                // Unity's Resources.Load gives null for a path with no asset. This stub instead
                // builds and caches a blank object of the asked type, and gives null only for
                // abstract types and TextAsset.
                string name = Path.GetFileName(path);
                if (type == typeof(GameObject)) o = GameObject.Placeholder(name, true);
                else if (typeof(Component).IsAssignableFrom(type)) o = GameObject.Placeholder(name, true).GetComponent(type);
                else if (type == typeof(Texture2D)) o = new Texture2D(1, 1, TextureFormat.RGB24, false) { _name = name };
                else if (type.IsAbstract || type == typeof(TextAsset)) o = null;
                else { o = (Object)Activator.CreateInstance(type, true); o._name = name; }
            }
            return loaded[key] = o;
        }

        // The assets of that type in the folder and its subfolders.
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(root ?? "", path);
            var all = new List<T>();
            if (root != null && Directory.Exists(dir))
            {
                string[] files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
                Array.Sort(files, StringComparer.Ordinal);
                foreach (string f in files)
                {
                    string rel = Path.GetRelativePath(root, f).Replace('\\', '/');
                    if (Load(rel.Substring(0, rel.Length - Path.GetExtension(rel).Length), typeof(T)) is T t && !all.Contains(t)) all.Add(t);
                }
            }
            return all.ToArray();
        }

        // Every object of the type: scene objects (inactive ones too) and loaded assets.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var all = new List<T>();
            var roots = new List<Object>(EngineHost.objects);
            roots.AddRange(loaded.Values);
            foreach (Object o in roots)
            {
                if (o == null) continue;
                if (o is T t) all.Add(t);
                if (o is GameObject g) all.AddRange(g.asset ? g.GetComponentsInChildren<T>(true) : g.GetComponents<T>());
            }
            return all.ToArray();
        }

        static string FindFile(string path)
        {
            if (root == null) return null;
            string dir = Path.Combine(root, Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            string name = Path.GetFileName(path);
            foreach (string f in Directory.GetFiles(dir))
                if (Path.GetFileName(f) == name || Path.GetFileNameWithoutExtension(f) == name) return f;
            return null;
        }

        /// <summary>
        /// This does nothing here, so every asset stays cached in loaded. Unity unloads the assets
        /// that nothing references and returns an AsyncOperation.
        /// </summary>
        public static void UnloadUnusedAssets() { }
    }

    public static class PlayerPrefs
    {
        internal static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();
        static string File_ { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        internal static void Load()
        {
            prefs.Clear();
            if (!File.Exists(File_)) return;
            foreach (var p in JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(File_)))
                prefs[p.Key] = p.Value is long l ? (int)l : p.Value is double d ? (float)d : p.Value;
        }

        public static void Save() { File.WriteAllText(File_, JsonConvert.SerializeObject(prefs)); }

        public static bool HasKey(string key) { return prefs.ContainsKey(key); }
        public static void DeleteKey(string key) { prefs.Remove(key); }
        public static int GetInt(string key, int defaultValue = 0) { return prefs.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { return prefs.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return prefs.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
        public static void SetInt(string key, int value) { prefs[key] = value; }
        public static void SetFloat(string key, float value) { prefs[key] = value; }
        public static void SetString(string key, string value) { prefs[key] = value; }
    }
}
