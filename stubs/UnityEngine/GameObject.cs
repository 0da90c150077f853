// Stand-in for Unity's engine: GameObject (components, activation, Find) and the blank placeholders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool activeSelf_ = true;
        // asset: a loaded prefab (not in the scene); placeholder: blank art that grows children and
        // components on first request.
        [NonSerialized] internal bool asset, placeholder;
        [NonSerialized] internal int linkDepth;
        [NonSerialized] readonly Transform transform_;
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        internal GameObject(string name, bool register)
        {
            _name = name;
            transform_ = new Transform();
            transform_.go = this;
            components.Add(transform_);
            if (register) EngineHost.objects.Add(this);
        }

        public Transform transform { get { return transform_; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return activeSelf_; } }
        public bool activeInHierarchy
        {
            get { return !asset && !destroyed && activeSelf_ && (transform_.parent_ == null || transform_.parent_.go.activeInHierarchy); }
        }
        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

        public void SetActive(bool value)
        {
            if (activeSelf_ == value) return;
            bool was = activeInHierarchy;
            activeSelf_ = value;
            if (was != activeInHierarchy) EngineHost.Activate(this, !was);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type) { return AddComponent(type, true); }
        // defaults: false for a view, which sets its values first.
        internal Component AddComponent(Type type, bool defaults)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            if (defaults && c is MonoBehaviour) SerializedDefaults(c, type, this);
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour mb)
            {
                EngineHost.behaviours.Add(mb);
                if (activeInHierarchy) EngineHost.Wake(mb);
            }
            return c;
        }

        // As Unity's serializer does, a script's serialized lists, arrays and strings start empty, not null.
        // On a placeholder prefab (the start's scene objects are placeholders too), a script's links to
        // objects and components (set in the missing prefab) point at blank children named after the
        // field, a few links deep. Left null: a link to the script's own kind (a monster's nearest
        // monster, a step's next step), as a blank cannot stand for another real one; and a field
        // that a property fills on first read (`_drag` of `drag`), as the property finds its object.
        internal static void SerializedDefaults(Component c, Type type, GameObject owner)
        {
            for (Type t = type; t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.GetValue(c) != null) continue;
                    Type ft = f.FieldType;
                    bool link = owner.placeholder && owner.linkDepth < 3;
                    if (link && (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract && !Kin(type, ft)) && !(f.Name.StartsWith("_") && t.GetProperty(f.Name.Substring(1), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic) != null))
                    {
                        Transform child = owner.transform_.Find(f.Name);
                        if (child == null) continue;
                        child.go.linkDepth = owner.linkDepth + 1;
                        f.SetValue(c, ft == typeof(GameObject) ? (object)child.go : child.go.GetComponent(ft));
                    }
                    else if (ft == typeof(string)) f.SetValue(c, "");
                    else if (ft.IsArray) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(ft));
                }
        }

        // Whether a link's type is of the script's own kind: the script's type, or a base of it below
        // the first (general) class under MonoBehaviour.
        static bool Kin(Type type, Type linked)
        {
            for (Type t = type; t != typeof(MonoBehaviour) && t.BaseType != typeof(MonoBehaviour); t = t.BaseType)
                if (t.IsAssignableFrom(linked)) return true;
            return linked.IsAssignableFrom(type);
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
            return placeholder && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract ? AddComponent(type) : null;
        }
        public T[] GetComponents<T>() { return components.FindAll(c => c is T).ConvertAll(c => (T)(object)c).ToArray(); }

        public T GetComponentInChildren<T>()
        {
            T[] all = GetComponentsInChildren<T>();
            return all.Length > 0 ? all[0] : placeholder ? GetComponent<T>() : default(T);
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }
        void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component c in components) if (c is T t) found.Add(t);
            foreach (Transform child in transform_.children) child.go.Collect(found, includeInactive);
        }

        // An active scene object by name, or by path from a root ("Root/Child").
        public static GameObject Find(string name)
        {
            string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
            foreach (GameObject g in EngineHost.objects.ToArray())
            {
                if (g.destroyed || g._name != parts[0] || !g.activeInHierarchy) continue;
                if (parts.Length == 1) return g;
                if (g.transform_.parent_ != null) continue;
                Transform t = g.transform_.Find(parts[1]);
                if (t != null && t.go.activeInHierarchy) return t.go;
            }
            return null;
        }

        // A blank placeholder object standing in for a prefab or art that is not in Resources/.
        internal static GameObject Placeholder(string name, bool asset)
        {
            var g = new GameObject(name, !asset);
            g.asset = asset;
            g.placeholder = true;
            return g;
        }
    }
}
