/*
 * Resolves the members of an object that carry [Prefab], [SceneObject] or [GameObject] to scene
 * objects or their components, and writes them through reflection. GetParts scans the attributed
 * and [Managed] members of each type once and caches them in classes. Objects the catalog
 * instantiates are recorded per owner in made. Inject and Uninject pair up per owner: Uninject
 * cleans the managed members, unregisters and despawns the recorded objects, and sets the
 * attributed members to null.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UObject = UnityEngine.Object;

namespace Melvezo
{
    /// <summary>
    /// Fills the Unity parts of an object: [SceneObject] members from the scene, [GameObject]
    /// members from a found or created child, [Prefab]/[PrefabPool] members from one instance per
    /// prefab name. Uninject cleans the [Managed] members and takes the parts back.
    /// </summary>
    public class PartCatalog
    {
        /// <summary>
        /// Instance members of every visibility declared on one class; GetParts walks the base
        /// types itself, so each member is seen once.
        /// </summary>
        private const BindingFlags FLAGS = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;

        /// <summary>
        /// One attributed or managed member with its field or property type; Set writes through
        /// whichever kind of member it is.
        /// </summary>
        private class Part
        {
            public MemberInfo Member;
            public Type Type;
            public Attribute Attribute;

            public void Set(object obj, object value)
            {
                var field = Member as FieldInfo;
                if (field != null)
                    field.SetValue(obj, value);
                else
                    ((PropertyInfo)Member).SetValue(obj, value, null);
            }
        }

        /// <summary>
        /// Cached per type: Parts holds the members with one of the three attributes, Managed holds
        /// those with only [Managed].
        /// </summary>
        private class ClassParts
        {
            public List<Part> Parts = new List<Part>();
            public List<Part> Managed = new List<Part>();
        }

        /// <summary>
        /// An object this catalog made for an owner, taken back on Uninject.
        /// </summary>
        private class Made
        {
            public GameObject Object;
            /// <summary>
            /// Set when any member naming the prefab asked for dispatcher registration; Uninject
            /// then unregisters the owner from it.
            /// </summary>
            public bool RegisterDispatcher;
        }

        private Dictionary<Type, ClassParts> classes = new Dictionary<Type, ClassParts>();
        /// <summary>
        /// Owners are keyed by reference, so owners that compare equal still keep separate lists.
        /// </summary>
        private Dictionary<object, List<Made>> made = new Dictionary<object, List<Made>>(ReferenceEqualityComparer.Instance);

        public void Initialize(Cord cord = null)
        {
        }

        public void Cleanup()
        {
            classes.Clear();
            made.Clear();
        }

        public void Inject(object obj)
        {
            var parts = GetParts(obj.GetType());
            // Created at the first prefab member; it makes every member naming the same prefab
            // share one instance within this call.
            Dictionary<string, GameObject> prefabs = null;
            foreach (var part in parts.Parts)
            {
                GameObject go = null;
                bool create = false;
                var prefabAttr = part.Attribute as PrefabAttribute;
                if (prefabAttr != null)
                {
                    prefabs = prefabs ?? new Dictionary<string, GameObject>();
                    if (!prefabs.TryGetValue(prefabAttr.PrefabName, out go))
                    {
                        go = InstantiatePrefab(obj, parts, prefabAttr.PrefabName);
                        // A failed instantiation is stored as null too, so the prefab is not tried
                        // again for the other members in this call.
                        prefabs.Add(prefabAttr.PrefabName, go);
                    }
                    // ChildPath moves from the instance root to one of its children; if that child
                    // is missing, go becomes null and the member is reported below.
                    if (go != null && !prefabAttr.ChildPath.IsNullOrEmpty())
                        go = FindChild(go.transform, prefabAttr.ChildPath);
                }
                else if (part.Attribute is SceneObjectAttribute)
                {
                    go = FindSceneObject(obj, (SceneObjectAttribute)part.Attribute);
                }
                else
                {
                    go = FindOrCreate((GameObjectAttribute)part.Attribute);
                    // Only [GameObject] members may have a missing component added by
                    // ToMemberValue.
                    create = true;
                }

                if (go == null)
                {
                    Debug.LogError("PartCatalog.Inject(): Can't find the part: " + obj.GetType().FullName + "." + part.Member.Name);
                    // The member keeps its current value, and the remaining members are still
                    // filled.
                    continue;
                }
                part.Set(obj, ToMemberValue(go, part.Type, create));
            }
        }

        public void Uninject(object obj)
        {
            // A type that was never injected has no cache entry, so there is nothing to take back.
            var parts = classes.GetOrDefault(obj.GetType());
            if (parts == null)
                return;

            foreach (var part in parts.Managed)
            {
                CleanupManaged(part.Member.GetValue(obj));
                // Value-type members get a fresh default instance; all other members get null.
                part.Set(obj, part.Type.IsValueType ? Activator.CreateInstance(part.Type) : null);
            }

            List<Made> list;
            if (made.TryGetValue(obj, out list))
            {
                // Removed before despawning, so a second Uninject for the same owner finds no
                // list.
                made.Remove(obj);
                foreach (var m in list)
                {
                    // Objects that were already destroyed compare equal to null under Unity and
                    // are skipped.
                    if (m.Object == null)
                        continue;
                    if (m.RegisterDispatcher)
                        DispatcherNodeComponent.Unregister(m.Object.transform, obj);
                    // Both pooled and loaded instances are handed to PrefabPool.Despawn.
                    PrefabPool.Despawn(m.Object);
                }
            }

            foreach (var part in parts.Parts)
            {
                part.Set(obj, null);
            }
        }

        private ClassParts GetParts(Type type)
        {
            var parts = classes.GetOrDefault(type);
            if (parts != null)
                return parts;

            parts = new ClassParts();
            // Derived classes come first; the private members of base classes are reached because
            // each level is read with DeclaredOnly.
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var m in t.GetMembers(FLAGS))
                {
                    var memberType = m.GetFieldOrPropertyType();
                    if (memberType == null)
                        continue;

                    var part = new Part { Member = m, Type = memberType };
                    // Prefab wins over SceneObject, which wins over GameObject; a member with any
                    // of them is never treated as Managed.
                    part.Attribute = (Attribute)m.GetAttribute<PrefabAttribute>(false)
                        ?? (Attribute)m.GetAttribute<SceneObjectAttribute>(false)
                        ?? m.GetAttribute<GameObjectAttribute>(false);
                    if (part.Attribute != null)
                        parts.Parts.Add(part);
                    else if (m.HasAttribute<ManagedAttribute>(false))
                        parts.Managed.Add(part);
                }
            }
            classes.Add(type, parts);
            return parts;
        }

        /// <summary>
        /// Parent path, instance name and flags may be given on any member naming the prefab; the
        /// first one given counts.
        /// </summary>
        private GameObject InstantiatePrefab(object owner, ClassParts parts, string prefabName)
        {
            string parentPath = null;
            string instanceName = null;
            var m = new Made();
            bool usePool = false;
            bool initializeTransform = true;
            foreach (var part in parts.Parts)
            {
                var attr = part.Attribute as PrefabAttribute;
                if (attr == null || attr.PrefabName != prefabName)
                    continue;
                // Settings are merged over every member naming this prefab. For example, one
                // member with UsePool and another with DoNotInitializeTransform give a pooled
                // instance whose transform is left as spawned.
                parentPath = parentPath ?? attr.ParentPath;
                instanceName = instanceName ?? attr.InstanceName;
                usePool |= attr.UsePool;
                m.RegisterDispatcher |= attr.RegisterDispatcher;
                initializeTransform &= !attr.DoNotInitializeTransform;
            }

            Transform parent = null;
            if (!parentPath.IsNullOrEmpty())
            {
                var parentObj = GameObjectEx.Find(parentPath);
                if (parentObj == null)
                {
                    Debug.LogError("PartCatalog.InstantiatePrefab(): Can't find the parent: " + parentPath);
                    // Nothing is recorded in made for a failed instantiation, so Uninject has
                    // nothing to despawn for it.
                    return null;
                }
                parent = parentObj.transform;
            }

            if (usePool)
            {
                m.Object = PrefabPool.Spawn(prefabName, parent, instanceName ?? PrefabPool.NameOf(prefabName), initializeTransform);
            }
            else
            {
                var prefab = Resources.Load<GameObject>(prefabName);
                if (prefab == null)
                {
                    Debug.LogError("PartCatalog.InstantiatePrefab(): Can't load the prefab: " + prefabName);
                    return null;
                }
                m.Object = UObject.Instantiate(prefab, parent);
                // Without this rename, the instance would carry the "(Clone)" suffix that Unity
                // adds.
                m.Object.name = instanceName ?? prefab.name;
                if (initializeTransform)
                {
                    var tr = m.Object.transform;
                    // Resets the local transform that Instantiate copied from the prefab.
                    tr.localPosition = Vector3.zero;
                    tr.localRotation = Quaternion.identity;
                    tr.localScale = Vector3.one;
                }
            }
            if (m.Object == null)
                return null;

            if (m.RegisterDispatcher)
                DispatcherNodeComponent.Register(m.Object.transform, owner);
            // Only objects made here are recorded, so Uninject never despawns scene objects or
            // [GameObject] objects.
            made.GetOrNew(owner).Add(m);
            return m.Object;
        }

        /// <summary>
        /// A path starting with "." is relative to the owner, which must then be a Component.
        /// </summary>
        private GameObject FindSceneObject(object owner, SceneObjectAttribute attr)
        {
            if (!attr.IsLocalPath)
                return GameObjectEx.Find(attr.Path);

            var component = owner as Component;
            // An owner that is not a Component gets null, which Inject reports as a missing part.
            if (component == null)
                return null;
            // Drops the first token: a path of one token yields the owner's own GameObject, and a
            // longer path names a child under it.
            var path = string.Join("/", attr.PathTokens, 1, attr.PathTokens.Length - 1);
            return path.Length == 0 ? component.gameObject : FindChild(component.transform, path);
        }

        /// <summary>
        /// A created object stays in the scene, to be found by the next owner.
        /// </summary>
        private static GameObject FindOrCreate(GameObjectAttribute attr)
        {
            Transform parent = null;
            if (attr.ParentPathTokens != null)
            {
                var parentObj = GameObjectEx.Find(attr.ParentPath);
                // A missing parent yields null rather than creating the object at the root.
                if (parentObj == null)
                    return null;
                parent = parentObj.transform;
            }

            // With a parent, the name is looked up under it with Transform.Find; without one, it
            // is looked up across the scene.
            var found = parent != null ? parent.Find(attr.Name) : GameObjectEx.Find(attr.Name)?.transform;
            if (found != null)
                return found.gameObject;

            var go = new GameObject(attr.Name);
            // Because worldPositionStays is false, the new object sits at the parent's origin with
            // identity rotation and unit scale.
            go.transform.SetParent(parent, false);
            return go;
        }

        private static GameObject FindChild(Transform tr, string path)
        {
            var child = tr.Find(path);
            return child != null ? child.gameObject : null;
        }

        /// <summary>
        /// With add, a component missing on a [GameObject] object is added to it.
        /// </summary>
        private static object ToMemberValue(GameObject go, Type type, bool add)
        {
            if (type == typeof(GameObject))
                return go;
            var component = go.GetComponent(type);
            // For [Prefab] and [SceneObject] members, a missing component gives null, which Inject
            // writes without an error.
            return component == null && add ? go.AddComponent(type) : component;
        }

        private static void CleanupManaged(object value)
        {
            // Chore is checked first, then GameObject, then Component, then EntityBase; any other
            // value, including null, is left alone.
            var chore = value as Chore;
            if (chore != null)
            {
                chore.Cancel();
                return;
            }
            var go = value as GameObject;
            if (go != null)
            {
                Smart.Cleanup(ref go);
                return;
            }
            var component = value as Component;
            if (component != null)
            {
                Smart.Cleanup(ref component);
                return;
            }
            (value as EntityBase)?.Cleanup();
        }
    }
}
