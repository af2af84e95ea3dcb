// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component, Behaviour):
// fake null for destroyed objects, Instantiate of whole hierarchies, Destroy at the end of the frame,
// and the lookups the game's code makes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool _Destroyed;
        public string name { get; set; }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o._Destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().Name + ")";

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        public static Object Instantiate(Object original)
        {
            if (original is GameObject go) return Cloner.Clone(go);
            if (original is Component c) return Cloner.Clone(c.gameObject).GetComponent(c.GetType());
            // Any other object comes back as the same instance here, whereas Unity's Instantiate
            // returns a new copy of it.
            return original;
        }

        public static void Destroy(Object obj)
        {
            if (obj) Engine.DestroyQueue.Add(obj);
        }

        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();

        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (var go in Engine.AllObjects())
                if (go.activeInHierarchy)
                    foreach (var c in go._Components)
                        if (type.IsInstanceOfType(c) && c) found.Add(c);
            return found.ToArray();
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        /// <summary>
        /// The header text is dropped in this stub; Unity keeps it in the attribute's header field.
        /// </summary>
        public HeaderAttribute(string header) { }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component
    {
        bool _Enabled = true;
        internal bool _Awoken, _Started, _EnabledCalled;

        public bool enabled
        {
            get => _Enabled;
            set
            {
                if (_Enabled == value) return;
                _Enabled = value;
                if (!_Awoken || !gameObject.activeInHierarchy) return;
                if (value) Engine.Enable(this); else Engine.Disable(this);
            }
        }

        public bool isActiveAndEnabled => _Enabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public class GameObject : Object
    {
        internal readonly List<Component> _Components = new List<Component>();
        internal SceneManagement.Scene _Scene;
        bool _ActiveSelf = true;

        public Transform transform { get; internal set; }
        public SceneManagement.Scene scene => _Scene;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Engine.Register(this);
            Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            foreach (var type in components)
                if (type != typeof(RectTransform) && type != typeof(Transform)) AddComponent(type);
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            // The name is copied once here, so renaming the GameObject later leaves its
            // components' names behind; in Unity a component's name is always its GameObject's
            // name.
            c.name = name;
            _Components.Add(c);
            if (c is Transform t) transform = t;
        }

        public bool activeSelf => _ActiveSelf;
        internal void SetActiveSilently(bool value) => _ActiveSelf = value;

        public bool activeInHierarchy
        {
            get
            {
                if (!_ActiveSelf || _Destroyed) return false;
                var parent = transform.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (_ActiveSelf == value) return;
            bool wasActive = activeInHierarchy;
            _ActiveSelf = value;
            Engine.ActiveChanged(this, wasActive);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            if (type == typeof(RectTransform) && !(transform is RectTransform))
            {
                var rect = new RectTransform();
                rect.CopyFrom(transform);
                _Components.Remove(transform);
                Attach(rect);
                return rect;
            }
            if (typeof(Transform).IsAssignableFrom(type)) return transform;
            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            if (Graphic.NeedsRect(type) && !(transform is RectTransform)) AddComponent(typeof(RectTransform));
            if (!Engine.Building && activeInHierarchy && component is Behaviour b) Engine.Awaken(b);
            return component;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (var c in _Components)
                if (type.IsInstanceOfType(c) && !c._Destroyed) return c;
            return null;
        }

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            Collect(this, found);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, List<T> found)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go._Components)
                if (c is T t && !c._Destroyed) found.Add(t);
            foreach (var child in go.transform._Children)
                Collect(child.gameObject, found);
        }
    }

    /// <summary>Copies a hierarchy for Instantiate; references into the original point at the clone.</summary>
    static class Cloner
    {
        public static GameObject Clone(GameObject original)
        {
            var map = new Dictionary<Object, Object>();
            var clone = CloneTree(original, null, map);
            foreach (var pair in map.ToList())
                if (pair.Key is Component)
                    CopyFields(pair.Key, pair.Value, map);
            if (clone.activeInHierarchy) Engine.HierarchyActivated(clone);
            return clone;
        }

        static GameObject CloneTree(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            // The clone keeps the original's name here, whereas Unity's Instantiate appends
            // "(Clone)" to the root object's name.
            var go = new GameObject(original.name);
            map[original] = go;
            go.SetActiveSilently(original.activeSelf);
            go._Components.Clear();
            foreach (var c in original._Components)
            {
                if (c._Destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
            }
            if (parent != null) go.transform.SetParentSilently(parent);
            foreach (var child in original.transform._Children.ToList())
                CloneTree(child.gameObject, go.transform, map);
            return go;
        }

        static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            for (var type = from.GetType(); type != null && type != typeof(Object); type = type.BaseType)
            {
                bool engineType = Engine.IsEngineType(type);
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!engineType && !Engine.IsSerialized(f)) continue;
                    if (f.Name.Contains("_Children") || f.Name.Contains("_Parent") || f.Name.Contains("_Awoken") || f.Name.Contains("_Started") || f.Name.Contains("_EnabledCalled")) continue;
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o: return map.TryGetValue(o, out var c) ? c : o;
                // A cloned event starts with no listeners here, whereas Unity's Instantiate copies
                // its persistent listeners into the clone.
                case Events.UnityEventBase e: return Activator.CreateInstance(e.GetType());
                case Array a when typeof(Object).IsAssignableFrom(a.GetType().GetElementType()):
                    var arr = (Array)a.Clone();
                    for (int i = 0; i < arr.Length; i++) arr.SetValue(Remap(arr.GetValue(i), map), i);
                    return arr;
                case System.Collections.IList l when l.GetType().IsGenericType && typeof(Object).IsAssignableFrom(l.GetType().GetGenericArguments()[0]):
                    var list = (System.Collections.IList)Activator.CreateInstance(l.GetType());
                    foreach (var item in l) list.Add(Remap(item, map));
                    return list;
                // Other values, among them arrays and lists whose elements are not engine objects,
                // are assigned by reference here, so the clone shares them with the original;
                // Unity's Instantiate gives the clone its own copies.
                default: return value;
            }
        }
    }
}
