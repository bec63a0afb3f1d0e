using System;
using System.Collections.Generic;
using System.Reflection;

namespace Melvezo
{
    /// <summary>
    /// Which fields of a type KeyValueLine writes and reads.
    /// </summary>
    public static class KeyValueLineParser
    {
        public class ClassInfo
        {
            public Type Type;
            public List<FieldInfo> Fields = new List<FieldInfo>();
            /// <summary>
            /// True when every public instance field has a type that StringConv converts.
            /// </summary>
            public bool IsSerializable;
        }

        private static Dictionary<Type, ClassInfo> classInfos = new Dictionary<Type, ClassInfo>();

        public static ClassInfo GetClassInfo(Type type)
        {
            lock (classInfos)
            {
                var info = classInfos.GetOrDefault(type);
                if (info == null)
                {
                    info = new ClassInfo { Type = type, IsSerializable = true };
                    foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                    {
                        info.Fields.Add(field);
                        if (!StringConv.IsSupported(field.FieldType))
                            info.IsSerializable = false;
                    }
                    classInfos.Add(type, info);
                }
                return info;
            }
        }

        /// <summary>
        /// A value may hold neither ',' nor '=', which separate the entries of a line.
        /// </summary>
        public static bool IsValidString(string str)
        {
            return str == null || str.IndexOfAny(INVALID_CHARS) < 0;
        }

        private static readonly char[] INVALID_CHARS = { ',', '=' };
    }
}
