using System.Collections.Generic;
using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// Spawns prefabs from Resources and takes the instances back for reuse. Prefabs stay loaded
    /// until UnloadAllExceptMarked, marked ones even then.
    /// </summary>
    public static class PrefabPool
    {
        static Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static Dictionary<string, Stack<GameObject>> free = new Dictionary<string, Stack<GameObject>>();
        static HashSet<string> marked = new HashSet<string>();

        /// <summary>
        /// Null, with an error, when the prefab cannot be loaded. The instance is named
        /// instanceName, else as Instantiate names a copy of the prefab; initializeTransform resets its local position,
        /// rotation and scale.
        /// </summary>
        public static GameObject Spawn(string prefabName, Transform parent, string instanceName = null, bool initializeTransform = true)
        {
            GameObject obj = null;
            Stack<GameObject> stack;
            if (free.TryGetValue(prefabName, out stack))
            {
                while (obj == null && stack.Count > 0) obj = stack.Pop();
            }

            if (obj == null)
            {
                GameObject prefab;
                if (!prefabs.TryGetValue(prefabName, out prefab) || prefab == null)
                {
                    prefab = Resources.Load<GameObject>(prefabName);
                    if (prefab == null)
                    {
                        Debug.LogError("PrefabPool.Spawn(): Can't load the prefab: " + prefabName);
                        return null;
                    }
                    prefabs[prefabName] = prefab;
                }
                obj = Object.Instantiate(prefab, parent);
                var tag = obj.GetComponent<PrefabTag>();
                if (tag == null) tag = obj.AddComponent<PrefabTag>();
                tag.PrefabName = prefabName;
                tag.UsePool = true;
            }
            else
            {
                obj.transform.SetParent(parent, false);
            }

            obj.name = instanceName ?? NameOf(prefabName) + "(Clone)";
            if (initializeTransform)
            {
                obj.transform.localPosition = Vector3.zero;
                obj.transform.localRotation = Quaternion.identity;
                obj.transform.localScale = Vector3.one;
            }
            obj.SetActive(true);
            return obj;
        }

        /// <summary>
        /// The prefab's own name: the last part of its path under Resources.
        /// </summary>
        public static string NameOf(string prefabName)
        {
            return prefabName.Substring(prefabName.LastIndexOf('/') + 1);
        }

        /// <summary>
        /// Under the object at parentPath; null, with an error, when there is none.
        /// </summary>
        public static GameObject Spawn(string prefabName, string parentPath, string instanceName = null, bool initializeTransform = true)
        {
            var parent = GameObjectEx.Find(parentPath);
            if (parent == null)
            {
                Debug.LogError("PrefabPool.Spawn(): Can't find the parent: " + parentPath);
                return null;
            }
            return Spawn(prefabName, parent.transform, instanceName, initializeTransform);
        }

        /// <summary>
        /// A spawned object goes back to the pool, inactive and without a parent. Any other object
        /// is destroyed, at once when immediate.
        /// </summary>
        public static void Despawn(GameObject obj, bool immediate = false)
        {
            if (obj == null) return;

            var tag = obj.GetComponent<PrefabTag>();
            if (tag == null || !tag.UsePool)
            {
                if (immediate) Object.DestroyImmediate(obj);
                else Object.Destroy(obj);
                return;
            }

            obj.SetActive(false);
            obj.transform.SetParent(null, false);
            Stack<GameObject> stack;
            if (!free.TryGetValue(tag.PrefabName, out stack)) free[tag.PrefabName] = stack = new Stack<GameObject>();
            if (!stack.Contains(obj)) stack.Push(obj);
        }

        public static void Despawn(Component component, bool immediate = false)
        {
            if (component == null) return;
            Despawn(component.gameObject, immediate);
        }

        /// <summary>
        /// Keeps the prefab and its pooled instances through UnloadAllExceptMarked.
        /// </summary>
        public static void Mark(string prefabName)
        {
            marked.Add(prefabName);
        }

        /// <summary>
        /// Destroys the pooled instances and forgets the prefabs, except marked ones.
        /// </summary>
        public static void UnloadAllExceptMarked()
        {
            foreach (var name in new List<string>(free.Keys))
            {
                if (marked.Contains(name)) continue;
                foreach (var obj in free[name])
                {
                    if (obj != null) Object.Destroy(obj);
                }
                free.Remove(name);
            }
            foreach (var name in new List<string>(prefabs.Keys))
            {
                if (!marked.Contains(name)) prefabs.Remove(name);
            }
        }

        public static void Cleanup()
        {
            marked.Clear();
            UnloadAllExceptMarked();
        }
    }
}
