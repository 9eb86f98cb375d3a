// Stand-in for the Unity engine (UnityEngine): GameObject, with its components, activity, tags and lookups.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal Transform _transform;
        internal bool _activeSelf = true;
        internal bool _activeNotified;
        internal SceneData _scene;
        internal bool _dying;
        string _tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            _name = name;
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            _transform = rect ? new RectTransform() : new Transform();
            _transform._gameObject = this;
            _components.Add(_transform);
            if (EngineHost.AddRoot(this)) EngineHost.UpdateActivation(this);
            foreach (var t in components) if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
        }

        public Transform transform { get { return _transform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any integer is stored as the layer here, while Unity accepts only layers 0 to 31 and
        /// reports an error for any other value.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        /// <summary>
        /// Any string is accepted as a tag here, and null becomes "Untagged", while Unity throws
        /// when it is given a tag that is not defined in the project's tag list.
        /// </summary>
        public string tag { get { return _tag; } set { _tag = value ?? "Untagged"; } }
        public Scene scene { get { return new Scene(EngineHost.RootOf(this)._scene); } }
        public bool activeSelf { get { return _activeSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                for (var t = _transform; t != null; t = t._parent) if (!t._gameObject._activeSelf) return false;
                return true;
            }
        }
        /// <summary>
        /// Only the strings are compared here, so a tag that is not defined simply gives false,
        /// while Unity reports an error for a tag that is not defined.
        /// </summary>
        public bool CompareTag(string tag) { return _tag == tag; }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            _activeSelf = value;
            EngineHost.UpdateActivation(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && GetComponent(req) == null) AddComponent(req);
            if (type == typeof(RectTransform)) return EngineHost.MakeRect(this);
            if (type == typeof(Transform)) return _transform;
            var c = (Component)Activator.CreateInstance(type, true);
            c._gameObject = this;
            CoreClone.InitSerialized(c);
            _components.Add(c);
            EngineHost.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (var c in _components) if (type.IsInstanceOfType(c) && !c._destroyed) return c;
            return null;
        }
        public T[] GetComponents<T>() { var l = new List<T>(); Collect(l, false, true, false); return l.ToArray(); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            // As in Unity, the object's own components are found even while it is inactive.
            var own = GetComponent(typeof(T));
            if (own != null) return (T)(object)own;
            var l = new List<T>();
            Collect(l, true, includeInactive, true);
            return l.Count > 0 ? l[0] : default(T);
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); Collect(l, true, includeInactive, false); return l.ToArray(); }
        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = _transform; t != null; t = t._parent)
            {
                var go = t._gameObject;
                if (!includeInactive && !go.activeInHierarchy) continue;
                var c = go.GetComponent(typeof(T));
                if (c != null) return (T)(object)c;
            }
            return default(T);
        }

        internal void Collect<T>(List<T> into, bool children, bool includeInactive, bool firstOnly)
        {
            if (!includeInactive && !activeInHierarchy) return;
            CollectRec(into, children, includeInactive, firstOnly);
        }
        bool CollectRec<T>(List<T> into, bool children, bool includeInactive, bool firstOnly)
        {
            foreach (var c in _components)
                if (c is T t && !c._destroyed) { into.Add(t); if (firstOnly) return true; }
            if (!children) return false;
            foreach (var ch in _transform._children)
                if ((includeInactive || ch._gameObject._activeSelf) && ch._gameObject.CollectRec(into, true, includeInactive, firstOnly)) return true;
            return false;
        }

        public static GameObject Find(string name) { return EngineHost.FindGameObject(name); }
    }
}
