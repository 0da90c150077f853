// Stand-in for Unity's prefab files: a plain view, `Resources/<path>.view`, a JSON file naming one
// object tree (names, active flags, components by class name with the values and links of their
// fields and properties, children). Loaded, it is an asset, as a loaded prefab is.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    static class View
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        // Objects and components first, then the values (links may point anywhere in the tree), then
        // the serialized defaults of what the view does not set.
        internal static GameObject Load(string file, string name)
        {
            JObject json = JObject.Parse(File.ReadAllText(file));
            var made = new List<(Component, JObject)>();
            GameObject root = Make(json, null, name, true, made, file);
            foreach (var (c, values) in made)
                foreach (var p in values)
                    Set(c, p.Key, p.Value, root.transform, file);
            foreach (var (c, _) in made)
                if (c is MonoBehaviour) GameObject.SerializedDefaults(c, c.GetType(), c.go);
            return root;
        }

        static GameObject Make(JObject json, Transform parent, string name, bool placeholder, List<(Component, JObject)> made, string file)
        {
            var go = new GameObject((string)json["name"] ?? name, false);
            go.asset = true;
            go.placeholder = (bool?)json["placeholder"] ?? placeholder;
            go.activeSelf_ = (bool?)json["active"] ?? true;
            if (parent != null) { go.transform.parent_ = parent; parent.children.Add(go.transform); }
            if (json["components"] is JObject components)
                foreach (var p in components)
                {
                    Type type = FindType(p.Key) ?? throw new InvalidDataException(file + ": no component class " + p.Key);
                    Component c = type == typeof(Transform) ? go.transform : go.AddComponent(type, false);
                    made.Add((c, (JObject)p.Value));
                }
            if (json["children"] is JArray children)
                foreach (JObject child in children) Make(child, go.transform, "GameObject", go.placeholder, made, file);
            return go;
        }

        // A component class by full name, else by short name, in the loaded assemblies (the game's, the stand-ins').
        static Type FindType(string name)
        {
            if (types.TryGetValue(name, out Type found)) return found;
            Assembly[] all = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly a in all)
                if (found == null && a.GetType(name) is Type t && typeof(Component).IsAssignableFrom(t)) found = t;
            foreach (Assembly a in all)
            {
                if (found != null || a.IsDynamic) break;
                Type[] ts;
                try { ts = a.GetTypes(); } catch (ReflectionTypeLoadException e) { ts = e.Types; }
                foreach (Type t in ts)
                    if (t != null && t.Name == name && typeof(Component).IsAssignableFrom(t)) { found = t; break; }
            }
            return types[name] = found;
        }

        // A field (any access, base classes too) or a settable property.
        static void Set(object target, string member, JToken value, Transform root, string file)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                if (t.GetField(member, Members | BindingFlags.DeclaredOnly) is FieldInfo f) { f.SetValue(target, Value(value, f.FieldType, root, file)); return; }
                if (t.GetProperty(member, Members | BindingFlags.DeclaredOnly) is PropertyInfo p && p.CanWrite) { p.SetValue(target, Value(value, p.PropertyType, root, file)); return; }
            }
            throw new InvalidDataException(file + ": " + target.GetType().Name + " has no field " + member);
        }

        static object Value(JToken value, Type type, Transform root, string file)
        {
            if (value.Type == JTokenType.Null) return null;
            if (typeof(Object).IsAssignableFrom(type) && value.Type == JTokenType.String && ((string)value).StartsWith("@"))
                return Link(((string)value).Substring(1), type, root, file);
            if (type.IsArray && value is JArray items)
            {
                Array a = Array.CreateInstance(type.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++) a.SetValue(Value(items[i], type.GetElementType(), root, file), i);
                return a;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && value is JArray elements)
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (JToken e in elements) list.Add(Value(e, type.GetGenericArguments()[0], root, file));
                return list;
            }
            if (value is JObject members && !type.IsPrimitive && !type.IsEnum && type != typeof(string) && !type.IsValueType)
            {
                object o = Activator.CreateInstance(type, true);
                foreach (var p in members) Set(o, p.Key, p.Value, root, file);
                return o;
            }
            return value.ToObject(type);
        }

        // "@" the root, "@A/B" the object at that path: the GameObject, its Transform or its component of the type.
        static Object Link(string path, Type type, Transform root, string file)
        {
            Transform t = path == "" ? root : root.Find(path);
            Object o = t == null ? null : type == typeof(GameObject) ? t.go : (Object)t.go.GetComponent(type);
            return o ?? throw new InvalidDataException(file + ": no " + type.Name + " at @" + path);
        }
    }
}
