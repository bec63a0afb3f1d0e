// Stands in for the Unity engine: UnityEngine.Resources (loads the plain files of the Resources folder beside the program).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly string[] TextExtensions = { ".csv", ".json", ".txt", ".bytes", ".xml", ".html" };
        static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

        internal static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path) => Load(path, typeof(Object));

        /// <summary>A view (.prefab) as a template GameObject, a text file as a TextAsset, a ScriptableObject from its .json,
        /// art as a blank placeholder of that name (filled from its .json where the asset's data is read, as an animator
        /// controller's clips); null when the file is missing.</summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null)
                return null;
            var key = (path, systemTypeInstance);
            if (loaded.TryGetValue(key, out var cached) && cached)
                return cached;
            var asset = LoadNew(path.Replace('\\', '/').Trim('/'), systemTypeInstance);
            if (asset != null)
                loaded[key] = asset;
            return asset;
        }

        static Object LoadNew(string path, Type type)
        {
            var file = Path.Combine(Root, path);
            if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var prefab = File.Exists(file + ".prefab") ? ViewLoader.LoadPrefab(file + ".prefab") : null;
                if (prefab != null || type != typeof(Object))
                    return prefab == null || type == typeof(GameObject) || type == typeof(Object) ? prefab : prefab.GetComponent(type);
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
                return File.Exists(file + ".json") ? ViewLoader.LoadScriptableObject(type, File.ReadAllText(file + ".json"), Name(path)) : null;
            if (type == typeof(Object) || typeof(TextAsset).IsAssignableFrom(type))
            {
                foreach (var ext in TextExtensions)
                    if (File.Exists(file + ext))
                        return new TextAsset(File.ReadAllBytes(file + ext)) { name = Name(path) };
                return null;
            }
            if (type.IsAbstract || type.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                return null;
            var art = (Object)Activator.CreateInstance(type, true);
            art.name = Name(path);
            if (File.Exists(file + ".json"))
                ViewLoader.FillAsset(art, File.ReadAllText(file + ".json"));
            return art;
        }

        static string Name(string path) => path.Substring(path.LastIndexOf('/') + 1);

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var found = new List<T>();
            var dir = Path.Combine(Root, path);
            if (Directory.Exists(dir))
                foreach (var f in Directory.GetFiles(dir))
                {
                    var a = Load<T>(Path.Combine(path, Path.GetFileNameWithoutExtension(f)).Replace('\\', '/'));
                    if (a != null && !found.Contains(a))
                        found.Add(a);
                }
            return found.ToArray();
        }

        /// <summary>
        /// This only forgets the cached entries, so a later Load builds a fresh object, whereas
        /// Unity frees the asset's memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (var pair in new List<KeyValuePair<(string, Type), Object>>(loaded))
                if (ReferenceEquals(pair.Value, assetToUnload))
                    loaded.Remove(pair.Key);
        }

        /// <summary>
        /// Nothing is freed here and the operation is already done, whereas Unity unloads
        /// unreferenced assets over later frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { done = true };
    }
}
