/*
 * Reads and writes instance members by name through reflection, trying a field first and then a
 * property.
 */
using System;
using System.Reflection;

namespace Melvezo
{
    public static class Reflection
    {
        /// <summary>
        /// Shares Type.EmptyTypes rather than allocating a new empty array.
        /// </summary>
        public static readonly Type[] ZERO_TYPE_ARRAY = Type.EmptyTypes;

        const BindingFlags FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// The value of the field or property of that name, of any visibility.
        /// </summary>
        public static object Get(object obj, string memberName)
        {
            var type = obj.GetType();
            // A field wins over a property of the same name; private members declared on base
            // classes are not found by this lookup on the runtime type.
            var field = type.GetField(memberName, FLAGS);
            if (field != null) return field.GetValue(obj);
            return type.GetProperty(memberName, FLAGS).GetValue(obj);
        }

        public static void Set(object obj, string memberName, object value)
        {
            var type = obj.GetType();
            var field = type.GetField(memberName, FLAGS);
            if (field != null) field.SetValue(obj, value);
            else type.GetProperty(memberName, FLAGS).SetValue(obj, value);
        }
    }
}
