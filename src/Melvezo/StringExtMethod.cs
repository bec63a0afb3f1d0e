using System;
using System.Collections.Generic;
using System.IO;

namespace Melvezo
{
    public static class StringExtMethod
    {
        public static bool IsNullOrEmpty(this string str)
        {
            return string.IsNullOrEmpty(str);
        }

        public static bool IsNullOrEmpty<T>(this ICollection<T> collection)
        {
            return collection == null || collection.Count == 0;
        }

        /// <summary>
        /// "true", "yes", "y" or "1" in any letter case, with surrounding whitespace.
        /// </summary>
        public static bool IsBoolTrueString(string str)
        {
            if (str == null)
                return false;
            str = str.Trim();
            return str == "1" || str.Equals("true", StringComparison.OrdinalIgnoreCase)
                || str.Equals("yes", StringComparison.OrdinalIgnoreCase) || str.Equals("y", StringComparison.OrdinalIgnoreCase);
        }

        public static int ToInt(this string str, int defValue = 0)
        {
            return StringConv.ToInt(str, defValue);
        }

        public static long ToLong(this string str, long defValue = 0L)
        {
            return StringConv.ToLong(str, defValue);
        }

        public static T ToEnum<T>(this string str, bool ignoreCase = false)
        {
            return StringConv.ToEnum<T>(str, ignoreCase);
        }

        public static bool IsIntFormat(this string str)
        {
            int n;
            return int.TryParse(str, out n);
        }

        public static bool IgnoreCaseEqual(this string str, string other)
        {
            return string.Equals(str, other, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The text without the prefix, or the text itself when it does not start with it.
        /// </summary>
        public static string RemovePrefix(this string str, string prefix)
        {
            return str.StartsWith(prefix, StringComparison.Ordinal) ? str.Substring(prefix.Length) : str;
        }

        /// <summary>
        /// Splits around the character at pos, which goes to neither part.
        /// </summary>
        public static void Slice(this string str, int pos, out string front, out string back)
        {
            front = str.Substring(0, pos);
            back = str.Substring(pos + 1);
        }

        /// <summary>
        /// Splits at the first separator and trims both parts; false when there is no separator.
        /// </summary>
        public static bool SliceWithTrim(this string str, char separator, out string front, out string back)
        {
            int pos = str.IndexOf(separator);
            if (pos < 0)
            {
                front = null;
                back = null;
                return false;
            }
            front = str.Substring(0, pos).Trim();
            back = str.Substring(pos + 1).Trim();
            return true;
        }

        /// <summary>
        /// The element at index, or null when the array is null or too short.
        /// </summary>
        public static string SafeAccess(this string[] array, int index)
        {
            return (array != null && 0 <= index && index < array.Length) ? array[index] : null;
        }

        /// <summary>
        /// The path with this platform's directory separator.
        /// </summary>
        public static string ToPlatformPath(this string path)
        {
            return path.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Creates the folder that the file path lies in.
        /// </summary>
        public static void AssurePath(this string filePath)
        {
            string dir = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
        }

        /// <summary>
        /// A path in this folder for name + extension that no file takes yet: "name.gif", else
        /// "name_1.gif", "name_2.gif"…
        /// </summary>
        public static string AssureUniqueFilePath(this string folder, string name, string extension)
        {
            string path = Path.Combine(folder, name + extension);
            for (int i = 1; File.Exists(path); i++)
                path = Path.Combine(folder, name + "_" + i + extension);
            return path;
        }
    }
}
