/*
 * Fills and clears asset fields by reflection. GetFields finds, once per type, the instance fields
 * that carry AssetAttribute and caches them. Inject loads each one from Resources at its path as
 * the field's type, instantiating a copy when the attribute asks. Uninject destroys those copies
 * and sets every such field to null.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// Fills [Asset] fields with the asset at their path; [AssetInstance] fields get an instance of
    /// it, which Uninject destroys.
    /// </summary>
    public static class AssetInjector
    {
        /// <summary>
        /// Instance fields only, of any access; static fields are never filled.
        /// </summary>
        private const BindingFlags FLAGS = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        private static Dictionary<Type, List<FieldInfo>> fields = new Dictionary<Type, List<FieldInfo>>();

        public static void Inject(object obj)
        {
            foreach (var field in GetFields(obj.GetType()))
            {
                var attr = field.GetAttribute<AssetAttribute>(true);
                var asset = Resources.Load(attr.Path, field.FieldType);
                // A failed load is logged and leaves that field as it was.
                if (asset == null)
                {
                    Debug.LogError("AssetInjector.Inject(): Can't load the asset: " + attr.Path);
                    continue;
                }
                // Instancing stores a new copy; otherwise the loaded asset itself is stored.
                field.SetValue(obj, attr.Instancing ? UnityEngine.Object.Instantiate(asset) : asset);
            }
        }

        public static void Uninject(object obj)
        {
            foreach (var field in GetFields(obj.GetType()))
            {
                var value = field.GetValue(obj) as UnityEngine.Object;
                // Only instances are destroyed; loaded assets are just dropped.
                if (value != null && field.GetAttribute<AssetAttribute>(true).Instancing)
                {
                    UnityEngine.Object.Destroy(value);
                }
                field.SetValue(obj, null);
            }
        }

        private static List<FieldInfo> GetFields(Type type)
        {
            var list = fields.GetOrDefault(type);
            if (list == null)
            {
                list = new List<FieldInfo>();
                foreach (var field in type.GetFields(FLAGS))
                {
                    if (field.HasAttribute<AssetAttribute>(true))
                    {
                        list.Add(field);
                    }
                }
                // Cached even when empty, so a type with no asset fields is scanned only once.
                fields.Add(type, list);
            }
            return list;
        }
    }
}
