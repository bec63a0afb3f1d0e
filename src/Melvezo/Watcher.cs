/*
 * Reads and sets the public static fields of this assembly's DevVariableGroup classes by the key
 * "TypeName.FieldName". The table is built by reflection on first use and kept afterwards.
 * RegisterDevVariableGroups fills empty ReportVariable fields and loads saved values for
 * DevVariableBind fields. After that, Update and EditVariable write changed bound values back to
 * EditorLocalPrefsAccess under "DevVariable.".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace Melvezo
{
    /// <summary>
    /// Finds the static fields of [DevVariableGroup] classes by "Class.Field" and sets them. Fields
    /// marked [DevVariableBind] are kept in the local prefs.
    /// </summary>
    public class Watcher
    {
        const string PREF_PREFIX = "DevVariable.";

        static Dictionary<string, FieldInfo> variables;
        /// <summary>
        /// Holds the last text stored for each bound field; Update compares against it to spot
        /// changes.
        /// </summary>
        static Dictionary<string, string> boundValues = new Dictionary<string, string>();

        static Dictionary<string, FieldInfo> Variables
        {
            get
            {
                if (variables == null)
                {
                    variables = new Dictionary<string, FieldInfo>();
                    // Only this class's own assembly is scanned, and the attribute must sit on the
                    // type itself. Two types with the same simple Name share keys, and the later
                    // one overwrites the earlier.
                    foreach (var type in typeof(Watcher).Assembly.GetTypes())
                    {
                        if (!type.IsDefined(typeof(DevVariableGroupAttribute), false)) continue;
                        foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                        {
                            variables[type.Name + "." + field.Name] = field;
                        }
                    }
                }
                return variables;
            }
        }

        public void Initialize()
        {
        }

        public void Cleanup()
        {
            boundValues.Clear();
        }

        /// <summary>
        /// Fills unassigned ReportVariable fields and restores the bound values kept in the prefs.
        /// </summary>
        public void RegisterDevVariableGroups()
        {
            foreach (var kv in Variables)
            {
                var field = kv.Value;
                if (IsReport(field.FieldType))
                {
                    // A ReportVariable field is never bound or restored; it only gets a new
                    // instance when it is null.
                    if (field.GetValue(null) == null) field.SetValue(null, Activator.CreateInstance(field.FieldType));
                    continue;
                }
                if (!field.IsDefined(typeof(DevVariableBindAttribute), false)) continue;

                var saved = EditorLocalPrefsAccess.GetString(PREF_PREFIX + kv.Key, null);
                // The saved text goes through EditVariable, so it is parsed and ranged like any
                // edit. The key is not yet in boundValues, so that edit writes nothing back. The
                // result then becomes the baseline.
                if (saved != null) EditVariable(kv.Key, saved);
                boundValues[kv.Key] = ToText(field.GetValue(null));
            }
        }

        /// <summary>
        /// Keeps bound values that code changed since the last frame.
        /// </summary>
        public void Update()
        {
            if (boundValues.Count == 0) return;
            // The keys are copied first so the loop can assign into boundValues while going
            // through them.
            foreach (var name in new List<string>(boundValues.Keys))
            {
                // Values are compared as invariant-culture text, so 0.5f is always "0.5" whatever
                // the machine culture.
                var text = ToText(Variables[name].GetValue(null));
                if (text == boundValues[name]) continue;
                boundValues[name] = text;
                EditorLocalPrefsAccess.SetString(PREF_PREFIX + name, text);
            }
        }

        public static bool HasVariable(string name)
        {
            return Variables.ContainsKey(name);
        }

        /// <summary>
        /// Sets "Class.Field" to value, converted from text or another number type and held to
        /// the field's DevVariableRange. False for an unknown name or a value that does not convert.
        /// </summary>
        public static bool EditVariable(string name, object value)
        {
            FieldInfo field;
            if (!Variables.TryGetValue(name, out field))
            {
                UnityEngine.Debug.LogWarning("Watcher.EditVariable(): No such variable: " + name);
                return false;
            }

            var report = IsReport(field.FieldType);
            // For a ReportVariable, the target type is that of its Value field. The value is set
            // inside the holder, which is then assigned back to the static field.
            var type = report ? field.FieldType.GetField("Value").FieldType : field.FieldType;
            object converted;
            if (!TryConvert(type, value, out converted)) return false;

            var range = field.GetCustomAttribute<DevVariableRangeAttribute>(false);
            if (range != null && converted != null && type.IsPrimitive && type != typeof(bool))
            {
                // The value goes through float and back. Convert.ChangeType rounds a fractional
                // result for integer types to the nearest even number, so an Apply result of 2.5
                // stored in an int becomes 2.
                converted = Convert.ChangeType(range.Apply(Convert.ToSingle(converted)), type);
            }

            if (report)
            {
                var holder = field.GetValue(null) ?? Activator.CreateInstance(field.FieldType);
                field.FieldType.GetField("Value").SetValue(holder, converted);
                converted = holder;
            }
            field.SetValue(null, converted);

            if (boundValues.ContainsKey(name))
            {
                boundValues[name] = ToText(converted);
                EditorLocalPrefsAccess.SetString(PREF_PREFIX + name, boundValues[name]);
            }
            return true;
        }

        static bool IsReport(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(ReportVariable<>);
        }

        static bool TryConvert(Type type, object value, out object converted)
        {
            converted = value;
            // Null and values already of the target type pass unchanged, and strings go to
            // StringConv.TryParse. Enums go through Enum.ToObject, so an int 2 becomes the member
            // whose value is 2.
            if (value == null || type.IsInstanceOfType(value)) return true;
            var text = value as string;
            if (text != null) return StringConv.TryParse(type, text, out converted);
            try
            {
                converted = type.IsEnum ? Enum.ToObject(type, value) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception)
            {
                // Any conversion failure, such as overflow or an unconvertible type, gives false
                // instead of an exception.
                return false;
            }
        }

        static string ToText(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
