// Stand-in for Unity's UnityEngine.GameObject: a named node of the scene that owns a Transform and
// components; SetActive sends OnEnable/OnDisable down the hierarchy (see Engine.cs).
using System;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine
{
    /// <summary>
    /// Component lookups walk the live component list and the Transform's child list directly, and
    /// they skip components marked destroyed. activeInHierarchy is worked out on each read by
    /// walking up the parents, so nothing is cached and nothing needs refreshing when an ancestor
    /// changes.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal int m_Scene;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool withTransform)
        {
            this.name = name;
            m_Scene = SceneManagement.SceneManager.ActiveHandle;
            if (withTransform) Engine.AddComponentInternal(this, typeof(Transform), false);
            Engine.Register(this);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is accepted as a layer here; Unity rejects a layer outside 0 to 31 with an
        /// error.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag here, and CompareTag only compares the strings; Unity
        /// throws for a tag that is not defined in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool CompareTag(string tag) => this.tag == tag;
        public SceneManagement.Scene scene => new SceneManagement.Scene(transform.root.gameObject.m_Scene);

        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed) return false;
                for (var t = m_Transform; t != null; t = t.m_Parent)
                    if (!t.gameObject.m_ActiveSelf) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_Destroyed || m_ActiveSelf == value) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            bool now = activeInHierarchy;
            if (!was && now) Engine.Activate(this);
            else if (was && !now) Engine.Deactivate(this);
        }

        public Component AddComponent(Type componentType) => Engine.AddComponentInternal(this, componentType, true);
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() { var l = new List<T>(); GetComponents(l); return l.ToArray(); }
        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (var c in m_Components) if (!c.m_Destroyed && c is T t) results.Add(t);
        }
        public Component[] GetComponents(Type type)
        {
            var l = new List<Component>();
            foreach (var c in m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) l.Add(c);
            return l.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return null;
            var c = GetComponent(type);
            if (c != null) return c;
            foreach (var child in m_Transform.m_Children)
            {
                var r = child.gameObject.GetComponentInChildren(type, includeInactive);
                if (r != null) return r;
            }
            return null;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); GetComponentsInChildren(includeInactive, l); return l.ToArray(); }
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            if (includeInactive || activeInHierarchy) CollectInChildren(this, includeInactive, results);
        }
        static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> results)
        {
            if (!includeInactive && !go.m_ActiveSelf) return;
            foreach (var c in go.m_Components) if (!c.m_Destroyed && c is T t) results.Add(t);
            foreach (var child in go.m_Transform.m_Children) CollectInChildren(child.gameObject, includeInactive, results);
        }
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            var l = new List<T>();
            for (var t = m_Transform; t != null; t = t.m_Parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    foreach (var c in t.gameObject.m_Components) if (!c.m_Destroyed && c is T x) l.Add(x);
            return l.ToArray();
        }

        public static GameObject Find(string name)
        {
            foreach (var go in Engine.s_Objects)
            {
                if (!go.activeInHierarchy || Engine.IsAsset(go)) continue;
                if (name.Contains('/'))
                {
                    if (go.transform.parent == null && name.StartsWith(go.name + "/"))
                    {
                        var t = go.transform.Find(name.Substring(go.name.Length + 1));
                        if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                    }
                }
                else if (go.name == name) return go;
            }
            return null;
        }
    }
}
