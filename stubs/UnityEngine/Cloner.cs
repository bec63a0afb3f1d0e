// Stands in for the Unity engine: Object.Instantiate's copy of an object tree and its serialized field values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly object Skip = new object();

        public static Object Clone(Object original, Transform parent, bool worldStays)
        {
            if (ReferenceEquals(original, null) || original.destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var root = CloneTree(srcGo, map);
            foreach (var pair in new List<KeyValuePair<object, object>>(map))
                if (pair.Key is Component)
                    CopyFields(pair.Key, pair.Value, map);
            root.name = srcGo.name + "(Clone)";
            var t = root.transform;
            var src = srcGo.transform;
            if (parent == null)
            {
                World.roots.Add(root);
                if (src.m_Parent != null)
                {
                    t.position = src.position;
                    t.rotation = src.rotation;
                }
            }
            else
            {
                t.m_Parent = parent;
                parent.children.Add(t);
                if (worldStays)
                {
                    // Only position and rotation are restored; Unity also keeps the world scale as
                    // far as the new parent allows.
                    t.position = src.position;
                    t.rotation = src.rotation;
                }
            }
            if (root.activeInHierarchy)
                World.Activate(root);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, false) { m_ActiveSelf = src.m_ActiveSelf, tag = src.tag, layer = src.layer };
            go.components.Clear();
            map[src] = go;
            foreach (var c in src.components)
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in src.transform.children)
            {
                var cg = CloneTree(child.gameObject, map);
                cg.transform.m_Parent = go.transform;
                go.transform.children.Add(cg.transform);
            }
            return go;
        }

        /// <summary>Copies what Unity serializes: public and [SerializeField] fields (every field of the stand-ins), remapping references into the clone.</summary>
        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (var t = src.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                var own = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType))
                        continue;
                    if (!own && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))))
                        continue;
                    var v = Copy(f.GetValue(src), own, map);
                    if (v != Skip)
                        f.SetValue(dst, v);
                }
            }
        }

        static object Copy(object v, bool own, Dictionary<object, object> map)
        {
            // A null stays null; Unity's cloning gives a null field of a serializable plain class
            // a new instance.
            if (v == null)
                return null;
            if (v is Object o)
                return map.TryGetValue(o, out var m) ? m : o;
            var type = v.GetType();
            if (type.IsValueType || v is string)
                return v;
            // UnityEvent fields keep what the clone's constructor made; Unity copies their
            // persistent listeners.
            if (v is Events.UnityEventBase)
                return Skip;
            if (map.TryGetValue(v, out var done))
                return done;
            if (v is Array a)
            {
                var copy = Array.CreateInstance(type.GetElementType(), a.Length);
                map[v] = copy;
                for (var i = 0; i < a.Length; i++)
                    copy.SetValue(Copy(a.GetValue(i), own, map), i);
                return copy;
            }
            if (v is IList list && type.IsGenericType && type.GetConstructor(Type.EmptyTypes) != null)
            {
                var copy = (IList)Activator.CreateInstance(type);
                map[v] = copy;
                foreach (var item in list)
                    copy.Add(Copy(item, own, map));
                return copy;
            }
            // Dictionaries are deep-copied here, though Unity does not serialize them and leaves
            // such a field as the clone's initializer set it.
            if (v is IDictionary dict && type.GetConstructor(Type.EmptyTypes) != null)
            {
                var copy = (IDictionary)Activator.CreateInstance(type);
                map[v] = copy;
                foreach (DictionaryEntry e in dict)
                    copy[e.Key] = Copy(e.Value, own, map);
                return copy;
            }
            if (type.IsSerializable)
            {
                var copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true)
                    : RuntimeHelpers.GetUninitializedObject(type);
                map[v] = copy;
                CopyFields(v, copy, map);
                return copy;
            }
            return own ? v : Skip;
        }
    }
}
