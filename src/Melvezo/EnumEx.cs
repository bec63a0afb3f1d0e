using System;

namespace Melvezo
{
    public static class EnumEx
    {
        public static bool HasFlag<T>(T value, T flag) where T : struct
        {
            int f = BitConvert.Enum32ToInt(flag);
            return (BitConvert.Enum32ToInt(value) & f) == f;
        }

        /// <summary>
        /// Returns null when the text names no member, instead of throwing.
        /// </summary>
        public static object Parse(Type enumType, string s, bool ignoreCase)
        {
            object result;
            return Enum.TryParse(enumType, s, ignoreCase, out result) ? result : null;
        }

        /// <summary>
        /// Returns default(T) when the text names no member.
        /// </summary>
        public static T Parse<T>(string s, bool ignoreCase) where T : struct
        {
            T result;
            return Enum.TryParse(s, ignoreCase, out result) ? result : default(T);
        }
    }
}
