/*
 * Reads a delegate type's Invoke signature into an Info record (argument count, argument types,
 * return type and whether it returns void) and caches one record per type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Melvezo
{
    /// <summary>
    /// The shape of a delegate type, read once per type from its Invoke method.
    /// </summary>
    public static class GeneralDelegate
    {
        public class Info
        {
            public int ArgCount;
            public Type[] ArgTypes;
            public Type RetType;
            public bool IsAction;
        }

        private static readonly Dictionary<Type, Info> infos = new Dictionary<Type, Info>();

        public static Info GetInfo(Type dgType)
        {
            // The static cache is shared by all threads, so lookup and first-time filling happen
            // under one lock; later calls return the same Info object.
            lock (infos)
            {
                Info info;
                if (!infos.TryGetValue(dgType, out info))
                {
                    MethodInfo invoke = dgType.GetMethod("Invoke");
                    ParameterInfo[] ps = invoke.GetParameters();
                    info = new Info();
                    info.ArgCount = ps.Length;
                    info.ArgTypes = Array.ConvertAll(ps, p => p.ParameterType);
                    info.RetType = invoke.ReturnType;
                    // IsAction is true only for a void return; for example, Func<int, string>
                    // gives ArgCount 1, ArgTypes [int], RetType string and IsAction false.
                    info.IsAction = invoke.ReturnType == typeof(void);
                    infos.Add(dgType, info);
                }
                return info;
            }
        }
    }
}
