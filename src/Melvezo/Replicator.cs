/*
 * Deep-copies object graphs through reflection. Copy keeps a map from each original reference
 * object to its copy and registers the copy before filling its fields, so shared and cyclic
 * references stay shared and cyclic in the copy. Clone starts with an empty map. CopyFields seeds
 * the map with from mapped to to, so references back to from inside the graph point at to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Melvezo
{
    /// <summary>
    /// Deep copies: objects, arrays and collections are copied through every instance field;
    /// strings and engine objects (assets, scene objects) are shared.
    /// </summary>
    public static class Replicator
    {
        private const BindingFlags FIELDS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static T Clone<T>(T item)
        {
            return (T)Copy(item, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
        }

        /// <summary>
        /// Sets every instance field of to from a deep copy of the same field of from.
        /// </summary>
        public static void CopyFields(object from, object to)
        {
            var done = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            done[from] = to;
            for (var type = from.GetType(); type != null; type = type.BaseType)
            {
                foreach (var field in type.GetFields(FIELDS | BindingFlags.DeclaredOnly))
                    field.SetValue(to, Copy(field.GetValue(from), done));
            }
        }

        private static object Copy(object obj, Dictionary<object, object> done)
        {
            if (obj == null)
                return null;
            var type = obj.GetType();
            // These are returned as they are: primitives and enums have no fields to copy, strings
            // are immutable, and engine objects, types and delegates are shared by reference.
            if (type.IsPrimitive || type.IsEnum || obj is string || obj is UnityEngine.Object || obj is Type || obj is Delegate)
                return obj;

            object copy;
            // Boxed value types have no identity, so they are neither looked up nor registered in
            // the map.
            if (!type.IsValueType && done.TryGetValue(obj, out copy))
                return copy;

            var array = obj as Array;
            if (array != null)
            {
                var arrayCopy = (Array)array.Clone();
                // Registered before the elements are copied, so an element that points back at the
                // array gets the copy; arrays of rank above one keep the elements of the shallow
                // clone.
                done[obj] = arrayCopy;
                if (array.Rank == 1)
                {
                    for (int i = 0; i < array.Length; i++)
                        arrayCopy.SetValue(Copy(array.GetValue(i), done), i);
                }
                return arrayCopy;
            }

            var dict = obj as IDictionary;
            if (dict != null && type.GetConstructor(Type.EmptyTypes) != null)
            {
                // Entries are added again so that the copied keys are hashed anew.
                var dictCopy = (IDictionary)Activator.CreateInstance(type);
                done[obj] = dictCopy;
                foreach (DictionaryEntry entry in dict)
                    dictCopy.Add(Copy(entry.Key, done), Copy(entry.Value, done));
                return dictCopy;
            }

            // No constructor runs; every field, including the private fields of base classes, is
            // filled from the original. Example: A.next = B and B.next = A copy to A' and B' with
            // B'.next = A', because A' is already mapped when B is copied.
            copy = RuntimeHelpers.GetUninitializedObject(type);
            if (!type.IsValueType)
                done[obj] = copy;
            for (var t = type; t != null; t = t.BaseType)
            {
                foreach (var field in t.GetFields(FIELDS | BindingFlags.DeclaredOnly))
                    field.SetValue(copy, Copy(field.GetValue(obj), done));
            }
            return copy;
        }
    }
}
