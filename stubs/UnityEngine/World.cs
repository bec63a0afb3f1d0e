// Stands in for the Unity engine: the in-memory scene and the messages Unity sends to behaviours.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class World
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Object> pending = new List<Object>();
        static readonly List<KeyValuePair<Object, float>> delayed = new List<KeyValuePair<Object, float>>();
        static float fixedTime;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Every object under the scene roots, depth first.</summary>
        public static List<GameObject> AllObjects()
        {
            var all = new List<GameObject>();
            foreach (var r in roots.ToArray())
                Walk(r.transform, all);
            return all;
        }

        static void Walk(Transform t, List<GameObject> all)
        {
            all.Add(t.gameObject);
            foreach (var c in t.children)
                Walk(c, all);
        }

        public static Component AddComponent(GameObject go, Type type, bool live)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError($"AddComponent asking for invalid type {type}");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(go.transform is RectTransform))
                    ToRectTransform(go);
                return go.transform;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && go.GetComponent(t) == null)
                        AddComponent(go, t, live);
            // DisallowMultipleComponent is not checked, so a second copy is added where Unity
            // refuses it.
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = go;
            go.components.Add(c);
            if (live && c is MonoBehaviour mb && go.activeInHierarchy)
                Wake(mb);
            return c;
        }

        static void ToRectTransform(GameObject go)
        {
            var old = go.transform;
            var rt = new RectTransform { gameObject = go, m_Parent = old.m_Parent };
            if (old.m_Parent != null)
                old.m_Parent.children[old.m_Parent.children.IndexOf(old)] = rt;
            rt.children.AddRange(old.children);
            foreach (var c in rt.children)
                c.m_Parent = rt;
            go.components[0] = rt;
            rt.LocalPos = old.m_LocalPosition;
            rt.m_LocalRotation = old.m_LocalRotation;
            rt.m_LocalScale = old.m_LocalScale;
            old.destroyed = true;
        }

        public static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                behaviours.Add(mb);
                Send(mb, "Awake");
            }
            if (mb.m_Enabled && !mb.enableSent && !mb.destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.enableSent = true;
                Send(mb, "OnEnable");
            }
        }

        public static void Enable(MonoBehaviour mb) => Wake(mb);

        public static void Disable(MonoBehaviour mb)
        {
            if (!mb.enableSent)
                return;
            mb.enableSent = false;
            Send(mb, "OnDisable");
        }

        /// <summary>The object became active in the hierarchy: Awake and OnEnable down its tree.</summary>
        public static void Activate(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed && go.activeInHierarchy)
                    Wake(mb);
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.m_ActiveSelf && go.activeInHierarchy)
                    Activate(child.gameObject);
        }

        public static void Deactivate(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb)
                {
                    Coroutines.StopAll(mb);
                    Disable(mb);
                }
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.m_ActiveSelf)
                    Deactivate(child.gameObject);
        }

        public static void Destroy(Object obj, float t)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed)
                return;
            if (t > 0f)
                delayed.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
            else if (!pending.Contains(obj))
                pending.Add(obj);
        }

        public static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed)
                return;
            switch (obj)
            {
                case GameObject go:
                    if (go.activeInHierarchy)
                        Deactivate(go);
                    Kill(go);
                    var t = go.transform;
                    if (t.m_Parent != null)
                        t.m_Parent.children.Remove(t);
                    else
                        roots.Remove(go);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    if (c is MonoBehaviour mb)
                    {
                        Coroutines.StopAll(mb);
                        Disable(mb);
                        if (mb.awoken)
                            Send(mb, "OnDestroy");
                    }
                    c.gameObject.components.Remove(c);
                    c.destroyed = true;
                    break;
                default:
                    // A ScriptableObject gets OnDestroy but no OnDisable here, where Unity sends
                    // OnDisable first.
                    Send(obj, "OnDestroy");
                    obj.destroyed = true;
                    break;
            }
        }

        static void Kill(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb && mb.awoken)
                    Send(mb, "OnDestroy");
            foreach (var child in go.transform.children.ToArray())
                Kill(child.gameObject);
            foreach (var c in go.components)
                c.destroyed = true;
            go.destroyed = true;
        }

        /// <summary>One frame's messages: Start, FixedUpdate (each 0.02 s of game time), Update, coroutines, LateUpdate, end-of-frame work and destroys.</summary>
        public static void Frame()
        {
            var list = behaviours.ToArray();
            foreach (var mb in list)
                if (!mb.destroyed && mb.enableSent && !mb.started)
                {
                    mb.started = true;
                    Send(mb, "Start");
                }
            while (fixedTime + Time.fixedDeltaTime <= Time.time)
            {
                fixedTime += Time.fixedDeltaTime;
                foreach (var mb in list)
                    if (!mb.destroyed && mb.enableSent && mb.started)
                        Send(mb, "FixedUpdate");
            }
            foreach (var mb in list)
                if (!mb.destroyed && mb.enableSent && mb.started)
                    Send(mb, "Update");
            Coroutines.Run(false);
            foreach (var mb in behaviours.ToArray())
                if (!mb.destroyed && mb.enableSent && mb.started)
                    Send(mb, "LateUpdate");
            Coroutines.Run(true);
            for (var i = delayed.Count - 1; i >= 0; i--)
                if (delayed[i].Value <= Time.time)
                {
                    Destroy(delayed[i].Key, 0f);
                    delayed.RemoveAt(i);
                }
            while (pending.Count > 0)
            {
                var now = pending.ToArray();
                pending.Clear();
                foreach (var o in now)
                    DestroyNow(o);
            }
            behaviours.RemoveAll(b => b.destroyed);
        }

        static readonly HashSet<Transform> notifying = new HashSet<Transform>();

        /// <summary>Sends a message to the awake behaviours of an active object and, where deep, its active tree;
        /// a transform already being told is not told again from inside its handler.</summary>
        public static void Notify(Transform t, string method, bool deep, Func<Transform, bool> childFilter = null)
        {
            if (!t.gameObject.activeInHierarchy || !notifying.Add(t))
                return;
            try
            {
                foreach (var c in t.gameObject.components.ToArray())
                    if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed)
                        Send(mb, method);
                if (deep)
                    foreach (var child in t.children.ToArray())
                        if (childFilter == null || childFilter(child))
                            Notify(child, method, true, childFilter);
            }
            finally
            {
                notifying.Remove(t);
            }
        }

        /// <summary>Sends a message to every live behaviour (OnApplicationQuit, OnApplicationPause...).</summary>
        public static void SendToAll(string method, params object[] args)
        {
            foreach (var mb in behaviours.ToArray())
                if (!mb.destroyed)
                    Send(mb, method, args);
        }

        /// <summary>Calls the target's method of that name (any visibility), as Unity sends its messages.</summary>
        public static void Send(object target, string method, params object[] args)
        {
            var type = target.GetType();
            if (!methods.TryGetValue((type, method), out var mi))
            {
                mi = Lookup(type, method, args.Length);
                methods[(type, method)] = mi;
            }
            if (mi == null)
                return;
            try
            {
                var result = mi.Invoke(target, mi.GetParameters().Length == 0 ? null : args);
                // Any message that returns IEnumerator starts a coroutine here; Unity does so for
                // Start and some event messages, not for Update or LateUpdate.
                if (result is IEnumerator routine && target is MonoBehaviour mb)
                    mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        static MethodInfo Lookup(Type type, string name, int argCount)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
                foreach (var m in t.GetMethods(flags))
                    if (m.Name == name && (m.GetParameters().Length == argCount || m.GetParameters().Length == 0))
                        return m;
            return null;
        }
    }
}
