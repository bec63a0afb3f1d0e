using System;
using System.Collections.Generic;
using System.Reflection;

namespace Melvezo
{
    /// <summary>
    /// The concrete classes of an assembly that derive from the base types added, by full name,
    /// so they can be created by name. A name not found here is passed on to Forward.
    /// </summary>
    public class AssemblyCatalog
    {
        public Dictionary<Type, Dictionary<string, Type>> ImplementedTypes = new Dictionary<Type, Dictionary<string, Type>>();
        public AssemblyCatalog Forward;
        public Assembly Assembly { get; private set; }

        public void Add<T>()
        {
            if (!ImplementedTypes.ContainsKey(typeof(T))) ImplementedTypes[typeof(T)] = new Dictionary<string, Type>();
        }

        /// <summary>
        /// Lists the assembly's classes under each base type added before.
        /// </summary>
        public void Parse(Assembly assembly)
        {
            Assembly = assembly;
            foreach (var type in assembly.GetTypes())
            {
                if (!type.IsClass || type.IsAbstract || type.ContainsGenericParameters) continue;
                foreach (var kv in ImplementedTypes)
                {
                    if (kv.Key.IsAssignableFrom(type)) kv.Value[type.FullName] = type;
                }
            }
        }

        /// <summary>
        /// A new instance of the class named, by full or short name, that is a T; null when there
        /// is none.
        /// </summary>
        public T Create<T>(string name) where T : class
        {
            foreach (var map in ImplementedTypes.Values)
            {
                Type type;
                if (!map.TryGetValue(name, out type))
                {
                    foreach (var candidate in map.Values)
                    {
                        if (candidate.Name == name && typeof(T).IsAssignableFrom(candidate)) type = candidate;
                    }
                }
                if (type != null && typeof(T).IsAssignableFrom(type)) return (T)Activator.CreateInstance(type, true);
            }
            return Forward != null ? Forward.Create<T>(name) : null;
        }

        public void Clear()
        {
            ImplementedTypes.Clear();
            Assembly = null;
        }
    }
}
