using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace Melvezo
{
    public static class ReflectionExtMethod
    {
        /// <summary>
        /// True when type is a closed form of the open generic type given.
        /// </summary>
        public static bool IsGenericOf(this Type type, Type openGeneric)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == openGeneric;
        }

        public static bool IsSubclassOfInclusive(this Type type, Type baseType)
        {
            return type == baseType || type.IsSubclassOf(baseType);
        }

        public static bool HasInterface<T>(this Type type)
        {
            return typeof(T).IsAssignableFrom(type);
        }

        public static bool IsList(this Type type)
        {
            return type.IsGenericOf(typeof(List<>));
        }

        /// <summary>
        /// The element type of an array or a generic collection.
        /// </summary>
        public static Type GetElementTypeEx(this Type type)
        {
            if (type.IsArray)
                return type.GetElementType();
            return type.IsGenericType ? type.GetGenericArguments()[0] : null;
        }

        /// <summary>
        /// The name as written in C#, e.g. List&lt;Int32&gt;.
        /// </summary>
        public static string GetCodableName(this Type type)
        {
            if (!type.IsGenericType)
                return type.Name;
            var sb = new StringBuilder();
            string name = type.Name;
            int tick = name.IndexOf('`');
            sb.Append(tick < 0 ? name : name.Substring(0, tick));
            sb.Append('<');
            var args = type.GetGenericArguments();
            for (int i = 0; i < args.Length; i++)
            {
                if (i > 0)
                    sb.Append(", ");
                sb.Append(args[i].GetCodableName());
            }
            sb.Append('>');
            return sb.ToString();
        }

        public static T GetAttribute<T>(this MemberInfo member, bool inherit) where T : Attribute
        {
            var attrs = member.GetCustomAttributes(typeof(T), inherit);
            return attrs.Length > 0 ? (T)attrs[0] : null;
        }

        public static bool HasAttribute<T>(this MemberInfo member, bool inherit) where T : Attribute
        {
            return member.IsDefined(typeof(T), inherit);
        }

        /// <summary>
        /// The type of a field or property; null for other members.
        /// </summary>
        public static Type GetFieldOrPropertyType(this MemberInfo member)
        {
            var field = member as FieldInfo;
            if (field != null)
                return field.FieldType;
            var property = member as PropertyInfo;
            return property != null ? property.PropertyType : null;
        }

        /// <summary>
        /// The value of a field or property of target.
        /// </summary>
        public static object GetValue(this MemberInfo member, object target)
        {
            var field = member as FieldInfo;
            if (field != null)
                return field.GetValue(target);
            return ((PropertyInfo)member).GetValue(target, null);
        }

        /// <summary>
        /// True when the property's accessor can be overridden.
        /// </summary>
        public static bool IsVirtual(this PropertyInfo property)
        {
            var method = property.GetGetMethod(true) ?? property.GetSetMethod(true);
            return method != null && method.IsVirtual && !method.IsFinal;
        }

        /// <summary>
        /// Type.Member for log lines; the full name for a type.
        /// </summary>
        public static string DumpString(this MemberInfo member)
        {
            var type = member as Type;
            if (type != null)
                return type.FullName;
            return (member.DeclaringType != null ? member.DeclaringType.FullName + "." : "") + member.Name;
        }
    }
}
