// Stand-in for Unity's engine: Object (names, null-after-destroy, Destroy, Instantiate).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal string _name = "";
        [NonSerialized] internal bool destroyed;

        public string name
        {
            get { return this is Component c ? c.gameObject._name : _name; }
            set { if (this is Component c) c.gameObject._name = value; else _name = value; }
        }

        static bool Alive(Object o) { return (object)o != null && !o.destroyed; }
        public static implicit operator bool(Object o) { return Alive(o); }
        public static bool operator ==(Object a, Object b)
        {
            bool la = Alive(a), lb = Alive(b);
            return la && lb ? ReferenceEquals(a, b) : la == lb;
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return o is Object x ? this == x : o == null && !Alive(this); }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        // Deferred to the end of the frame, as in Unity.
        public static void Destroy(Object obj) { if (Alive(obj)) EngineHost.pendingDestroy.Add(obj); }

        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Clone(original, position, rotation);
        }

        static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            // A GameObject-free object is copied with MemberwiseClone, a shallow copy whose lists,
            // arrays and class-typed fields are shared with the original; Unity's Instantiate
            // instead builds new objects from the serialized data.
            if (src == null) { Object o = (Object)original.MemberwiseClone(); o.destroyed = false; return o; }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CloneTree(src, null, map);
            copy._name = src._name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map);
            if (position.HasValue) { copy.transform.position = position.Value; copy.transform.rotation = rotation.Value; }
            EngineHost.Activate(copy, true);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            var go = new GameObject(src._name, false);
            go.activeSelf_ = src.activeSelf_;
            go.placeholder = src.placeholder;
            go.linkDepth = src.linkDepth;
            if (src.transform.gone != null) go.transform.gone = new HashSet<string>(src.transform.gone);
            go.layer = src.layer;
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.parent_ = parent;
            parent?.children.Add(go.transform);
            foreach (Component c in src.components)
            {
                if (c is Transform) continue;
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.go = go;
                go.components.Add(n);
                if (n is MonoBehaviour mb) EngineHost.behaviours.Add(mb);
                map[c] = n;
            }
            foreach (Transform child in src.transform.children) CloneTree(child.gameObject, go.transform, map);
            EngineHost.objects.Add(go);
            return go;
        }

        // Copies the serializable state (fields not marked NonSerialized; no delegates), remapping
        // references to objects of the cloned tree onto their clones.
        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Every field not marked NonSerialized is copied, including private fields
                    // without SerializeField. Unity's Instantiate copies only public or
                    // SerializeField fields, so in Unity such a private field keeps the value its
                    // constructor gave it.
                    if (NonSerialized(f) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    object v = f.GetValue(from);
                    if (TryCopy(v, map, 0, out object c)) f.SetValue(to, c);
                }
        }

        static bool NonSerialized(FieldInfo f) { return f.IsDefined(typeof(NonSerializedAttribute), false); }

        static bool TryCopy(object v, Dictionary<object, object> map, int depth, out object copy)
        {
            copy = v;
            if (v == null || v is string || v.GetType().IsValueType) return true;
            if (v is Object) { if (map.TryGetValue(v, out object m)) copy = m; return true; }
            if (depth > 7 || v is Delegate) return false;
            Type t = v.GetType();
            if (v is Array a)
            {
                Array n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    if (!TryCopy(a.GetValue(i), map, depth + 1, out object e)) return false;
                    n.SetValue(e, i);
                }
                copy = n;
                return true;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList n = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v)
                {
                    if (!TryCopy(e, map, depth + 1, out object ec)) return false;
                    n.Add(ec);
                }
                copy = n;
                return true;
            }
            if (!t.IsDefined(typeof(SerializableAttribute), false) || v is IEnumerable) return false;
            copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            for (Type b = t; b != null && b != typeof(object); b = b.BaseType)
                foreach (FieldInfo f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!NonSerialized(f) && TryCopy(f.GetValue(v), map, depth + 1, out object fc)) f.SetValue(copy, fc);
            return true;
        }
    }
}
