// Stands in for the Unity engine: UnityEngine.GameObject (an object of the in-memory scene).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool m_ActiveSelf = true;
        /// <summary>Set on the root of a prefab template: it and its tree stay out of the scene.</summary>
        [NonSerialized] internal bool asset;
        [NonSerialized] internal bool dontDestroy;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
            World.roots.Add(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components)
                AddComponent(t);
        }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            this.asset = asset;
            var t = new Transform();
            t.gameObject = this;
            components.Add(t);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted in this stub; Unity rejects a tag that is not defined.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is accepted in this stub; Unity allows only layers 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !m_ActiveSelf)
                    return false;
                var p = transform.parent;
                return p == null ? !asset : p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || destroyed)
                return;
            var before = activeInHierarchy;
            m_ActiveSelf = value;
            var after = activeInHierarchy;
            if (before != after)
            {
                if (after)
                    World.Activate(this);
                else
                    World.Deactivate(this);
            }
        }

        /// <summary>
        /// Compares strings only; Unity reports an error for a tag that is not defined.
        /// </summary>
        public bool CompareTag(string tag) => this.tag == tag;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType) => World.AddComponent(this, componentType, true);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c));
        public Component GetComponent(string type) => components.FirstOrDefault(c => c.GetType().Name == type);

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public Component[] GetComponents(Type type) => components.Where(type.IsInstanceOfType).ToArray();

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(components.OfType<T>());
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            if (includeInactive || activeInHierarchy)
            {
                var c = GetComponent(type);
                if (c != null)
                    return c;
            }
            foreach (var child in transform.children)
            {
                var c = child.gameObject.GetComponentInChildren(type, includeInactive);
                if (c != null)
                    return c;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var found = new List<Component>();
            Collect(this, type, includeInactive, found);
            return found.ToArray();
        }

        static void Collect(GameObject go, Type type, bool includeInactive, List<Component> found)
        {
            if (!includeInactive && !go.activeInHierarchy)
                return;
            found.AddRange(go.components.Where(type.IsInstanceOfType));
            foreach (var child in go.transform.children)
                Collect(child.gameObject, type, includeInactive, found);
        }

        public T GetComponentInParent<T>(bool includeInactive = false) => (T)(object)GetComponentInParent(typeof(T), includeInactive);

        public Component GetComponentInParent(Type type, bool includeInactive = false)
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy)
                    continue;
                var c = t.gameObject.GetComponent(type);
                if (c != null)
                    return c;
            }
            return null;
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    found.AddRange(t.gameObject.components.OfType<T>());
            return found.ToArray();
        }

        /// <summary>Finds an active object by name, or by path ("a/b", "/root/b").</summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            var absolute = name.StartsWith("/");
            var path = absolute ? name.Substring(1) : name;
            var slash = path.IndexOf('/');
            var first = slash < 0 ? path : path.Substring(0, slash);
            var rest = slash < 0 ? null : path.Substring(slash + 1);
            var candidates = absolute ? World.roots.ToList() : World.AllObjects();
            foreach (var go in candidates)
            {
                if (go.name != first || !go.activeInHierarchy)
                    continue;
                var t = rest == null ? go.transform : go.transform.Find(rest);
                if (t != null && t.gameObject.activeInHierarchy)
                    return t.gameObject;
            }
            return null;
        }

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) =>
            World.AllObjects().FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);

        /// <summary>
        /// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            World.AllObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
    }
}
