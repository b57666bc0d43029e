// Stand-in for Unity: GameObject, a named holder of components in the scene hierarchy.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal Transform tf;
        internal bool selfActive = true, dormant;
        internal SceneData sceneData;
        string tagName = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            objName = name;
            dormant = EngineLoop.building > 0;
            bool rect = components != null && Array.IndexOf(components, typeof(RectTransform)) >= 0;
            tf = rect ? new RectTransform() : new Transform();
            tf.go = this;
            comps.Add(tf);
            if (!dormant) SceneManager.AddRoot(this, null);
            if (components != null)
                foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform => tf;
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is stored as the layer here, unlike Unity, which only accepts layers 0 to 31 and
        /// logs an error otherwise.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag and CompareTag only compares strings, unlike Unity,
        /// where setting a tag missing from the project's tag list throws and comparing with one
        /// logs an error.
        /// </summary>
        public string tag { get => tagName; set => tagName = value; }
        public bool CompareTag(string tag) => tagName == tag;
        public bool activeSelf => selfActive;
        public bool activeInHierarchy => !dormant && !destroyed && ActiveChain;
        internal bool ActiveChain => selfActive && (tf.parentTf == null || tf.parentTf.go.ActiveChain);
        public Scene scene => new Scene(tf.root.go.sceneData);

        public void SetActive(bool value)
        {
            if (selfActive == value) return;
            bool was = activeInHierarchy;
            selfActive = value;
            EngineLoop.ActivityChanged(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        /// <summary>
        /// A component type marked DisallowMultipleComponent is added again here even when one is
        /// already present, whereas Unity refuses the second one.
        /// </summary>
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
                return type == typeof(RectTransform) ? tf.ToRect() : tf;
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && GetComponent(req) == null) AddComponent(req);
            var c = (Component)Activator.CreateInstance(type, true);
            Serial.FillEmpty(c);
            c.go = this;
            comps.Add(c);
            EngineLoop.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() { foreach (var c in comps) if (c is T t) return t; return default; }
        public Component GetComponent(Type type) { foreach (var c in comps) if (type.IsInstanceOfType(c)) return c; return null; }
        public T[] GetComponents<T>() { var l = new List<T>(); foreach (var c in comps) if (c is T t) l.Add(t); return l.ToArray(); }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !ActiveChain) return default;
            var own = GetComponent<T>();
            if (own != null) return own;
            foreach (var child in tf.children.ToArray())
            {
                var r = child.go.GetComponentInChildren<T>(includeInactive);
                if (r != null) return r;
            }
            return default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { var l = new List<T>(); Collect(l, includeInactive); return l.ToArray(); }
        void Collect<T>(List<T> l, bool includeInactive)
        {
            if (!includeInactive && !ActiveChain) return;
            foreach (var c in comps) if (c is T t) l.Add(t);
            foreach (var child in tf.children.ToArray()) child.go.Collect(l, includeInactive);
        }
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = tf; t != null; t = t.parentTf)
                if (includeInactive || t.go.ActiveChain) { var c = t.go.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var l = new List<T>();
            for (var t = tf; t != null; t = t.parentTf)
                if (includeInactive || t.go.ActiveChain) l.AddRange(t.go.GetComponents<T>());
            return l.ToArray();
        }

        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                bool rooted = name.StartsWith("/");
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string first = slash < 0 ? path : path.Substring(0, slash), rest = slash < 0 ? null : path.Substring(slash + 1);
                foreach (var root in EngineLoop.Roots())
                    foreach (var t in rooted ? new[] { root.tf } : root.GetComponentsInChildren<Transform>())
                    {
                        if (t.name != first || !t.go.activeInHierarchy) continue;
                        var hit = rest == null ? t : t.Find(rest);
                        if (hit != null && hit.go.activeInHierarchy) return hit.go;
                    }
                return null;
            }
            foreach (var root in EngineLoop.Roots())
                foreach (var t in root.GetComponentsInChildren<Transform>())
                    if (t.name == name) return t.go;
            return null;
        }
    }
}
