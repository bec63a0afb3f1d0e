/*
 * Converts strings into bool, the integer and floating-point types, enums, DateTime and string, so
 * that a bad input never escapes as a parse exception. Each method wraps the framework's TryParse
 * or Enum.Parse. The ToXXX methods return a fallback on failure, the TryParse overloads return a
 * success flag and write the result to an out value, and the ToNXXX methods return null. The
 * generic To<T> and TryParse<T> and the Type-based To and TryParse compare the requested type
 * against the same list IsSupported checks, then parse the string into that type. No state is
 * kept.
 */
using System;

namespace Melvezo
{
    public class StringConv
    {
        /// <summary>
        /// The instance holds nothing; every method is static, so creating one is never needed.
        /// </summary>
        public StringConv()
        {
        }

        #region IsSupported 계열

        /// <summary>
        /// ToXXX에서 지원하는 타입인지를 반환합니다.
        /// </summary>
        public static bool IsSupported<T>()
        {
            // Forwards to the Type overload so that both forms always agree.
            return StringConv.IsSupported(typeof(T));
        }

        /// <summary>
        /// ToXXX에서 지원하는 타입인지를 반환합니다.
        /// </summary>
        public static bool IsSupported(System.Type t)
        {
            // Accepts exactly the types the To and TryParse dispatchers handle: eleven primitives,
            // any enum, DateTime and string. Nullable forms such as int? are not equal to int here
            // and give false. A null t fails every equality test and then throws a
            // NullReferenceException when IsEnum is read.
            return (
                    (t == typeof(bool))
                ||  (t == typeof(byte))
                ||  (t == typeof(sbyte))
                ||  (t == typeof(short))
                ||  (t == typeof(ushort))
                ||  (t == typeof(int))
                ||  (t == typeof(uint))
                ||  (t == typeof(long))
                ||  (t == typeof(ulong))
                ||  (t == typeof(float))
                ||  (t == typeof(double))
                ||  (t.IsEnum)
                ||  (t == typeof(System.DateTime))
                ||  (t == typeof(string))
            );
        }

        #endregion

        #region 명시적 타입별 ToXXX 계열

        //
        // Exception 발생 없이 변환 처리
        // 변환 실패시에는 defValue를 반환합니다.
        // defValue가 생략될 경우 보통 C#에서는 default를 사용합니다.
        //

        public static bool ToBool(string str, bool defValue = default(bool))
        {
            // bool.TryParse accepts "true" or "false" in any case, with surrounding whitespace;
            // "1", "yes" or null all fail and yield defValue.
            bool r;
            if (bool.TryParse(str, out r)) return r;
            return defValue;
        }

        /// <summary>
        /// Out-of-range text such as "256" or "-1" fails the parse and returns defValue rather than
        /// a wrapped value.
        /// </summary>
        public static byte ToByte(string str, byte defValue = default(byte))
        {
            byte r;
            if (byte.TryParse(str, out r)) return r;
            return defValue;
        }

        public static sbyte ToSByte(string str, sbyte defValue = default(sbyte))
        {
            sbyte r;
            if (sbyte.TryParse(str, out r)) return r;
            return defValue;
        }

        public static short ToShort(string str, short defValue = default(short))
        {
            short r;
            if (short.TryParse(str, out r)) return r;
            return defValue;
        }

        public static ushort ToUShort(string str, ushort defValue = default(ushort))
        {
            ushort r;
            if (ushort.TryParse(str, out r)) return r;
            return defValue;
        }

        /// <summary>
        /// The integer parsers use the current culture with integer-only styles, so "12.5" or
        /// "1,000" fail and give defValue.
        /// </summary>
        public static int ToInt(string str, int defValue = default(int))
        {
            int r;
            if (Int32.TryParse(str, out r)) return r;
            return defValue;
        }

        public static uint ToUInt(string str, uint defValue = default(uint))
        {
            uint r;
            if (uint.TryParse(str, out r)) return r;
            return defValue;
        }

        public static long ToLong(string str, long defValue = default(long))
        {
            long r;
            if (Int64.TryParse(str, out r)) return r;
            return defValue;
        }

        public static ulong ToULong(string str, ulong defValue = default(ulong))
        {
            ulong r;
            if (ulong.TryParse(str, out r)) return r;
            return defValue;
        }

        /// <summary>
        /// Single and Double parsing follow the current culture's decimal separator, so "1.5" can
        /// fail under a culture that uses a comma and return defValue.
        /// </summary>
        public static float ToFloat(string str, float defValue = default(float))
        {
            float r;
            if (Single.TryParse(str, out r)) return r;
            return defValue;
        }

        public static double ToDouble(string str, double defValue = default(double))
        {
            double r;
            if (Double.TryParse(str, out r)) return r;
            return defValue;
        }

        /// <summary>
        /// Enum.Parse throws for null, empty or unknown names, and for a T that is not an enum; the
        /// catch turns all of these into defValue. A numeric string such as "5" parses even when no
        /// member has that value.
        /// </summary>
        public static T ToEnum<T>(string str, T defValue, bool ignoreCase = false)
        {
            try { return (T)Enum.Parse(typeof(T), str, ignoreCase); }
            catch { return defValue; }
        }

        /// <summary>
        /// default(T) for an enum is the zero value, which need not be a declared member.
        /// </summary>
        public static T ToEnum<T>(string str, bool ignoreCase = false)
        {
            try { return (T)Enum.Parse(typeof(T), str, ignoreCase); }
            catch { return default(T); }
        }

        /// <summary>
        /// On failure returns DateTime.MinValue. The default style here is AllowWhiteSpaces, unlike
        /// the AssumeLocal default of TryParse and ToNDateTime. A null provider means the current
        /// culture's formats.
        /// </summary>
        public static System.DateTime ToDateTime(string str, System.Globalization.DateTimeStyles styles = System.Globalization.DateTimeStyles.AllowWhiteSpaces)
        {
            System.DateTime r;
            if (System.DateTime.TryParse(str, null, styles, out r)) return r;
            return default(System.DateTime);
        }

        /// <summary>
        /// Same parse as the overload above, but the caller chooses what failure returns.
        /// </summary>
        public static System.DateTime ToDateTime(string str, System.DateTime defValue, System.Globalization.DateTimeStyles styles = System.Globalization.DateTimeStyles.AllowWhiteSpaces)
        {
            System.DateTime r;
            if (System.DateTime.TryParse(str, null, styles, out r)) return r;
            return defValue;
        }

        //
        // Exception 발생 없이 변환 시도
        // 변환 성공시 true, 실패시 false를 반환합니다.
        // 변환 결과는 value에 쓰여집니다.
        //

        public static bool TryParse(string str, out bool value)
        {
            // Overload resolution picks the parser from the type of the out variable; on failure
            // the framework sets value to false or zero.
            return bool.TryParse(str, out value);
        }

        public static bool TryParse(string str, out byte value)
        {
            return byte.TryParse(str, out value);
        }

        public static bool TryParse(string str, out sbyte value)
        {
            return sbyte.TryParse(str, out value);
        }

        public static bool TryParse(string str, out short value)
        {
            return short.TryParse(str, out value);
        }

        public static bool TryParse(string str, out ushort value)
        {
            return ushort.TryParse(str, out value);
        }

        public static bool TryParse(string str, out int value)
        {
            return Int32.TryParse(str, out value);
        }

        public static bool TryParse(string str, out uint value)
        {
            return uint.TryParse(str, out value);
        }

        public static bool TryParse(string str, out long value)
        {
            return Int64.TryParse(str, out value);
        }

        public static bool TryParse(string str, out ulong value)
        {
            return ulong.TryParse(str, out value);
        }

        public static bool TryParse(string str, out float value)
        {
            return Single.TryParse(str, out value);
        }

        public static bool TryParse(string str, out double value)
        {
            return Double.TryParse(str, out value);
        }

        /// <summary>
        /// value must be assigned before the throwing call, because exiting through the catch still
        /// has to leave the out parameter set; on failure it stays default(T).
        /// </summary>
        public static bool TryParseEnum<T>(string str, out T value, bool ignoreCase = false)
        {
            value = default(T);
            try {
                value = (T)Enum.Parse(typeof(T), str, ignoreCase);
                return true;
            } catch { 
                return false; 
            }
        }

        /// <summary>
        /// AssumeLocal means a string without an offset is read as local time.
        /// </summary>
        public static bool TryParse(string str, out System.DateTime value, System.Globalization.DateTimeStyles styles = System.Globalization.DateTimeStyles.AssumeLocal)
        {
            return System.DateTime.TryParse(str, null, styles, out value);
        }

        public static bool TryParseFromUtc(string str, out System.DateTime value)
        {
            // AssumeUniversal without AdjustToUniversal reads an offset-free string as UTC, and
            // the framework then converts the result to local time.
            return System.DateTime.TryParse(str, null, System.Globalization.DateTimeStyles.AssumeUniversal, out value);
        }

        //
        // null 허용 타입 (기본형만 지원)
        //

        public static bool? ToNBool(string str)
        {
            // Returning null lets callers tell a failed parse apart from a parsed false or zero.
            bool r;
            if (bool.TryParse(str, out r)) return r;
            return null;
        }

        public static sbyte? ToNSByte(string str)
        {
            sbyte r;
            if (sbyte.TryParse(str, out r)) return r;
            return null;
        }

        public static byte? ToNByte(string str)
        {
            byte r;
            if (byte.TryParse(str, out r)) return r;
            return null;
        }

        public static short? ToNShort(string str)
        {
            short r;
            if (Int16.TryParse(str, out r)) return r;
            return null;
        }

        public static ushort? ToNUShort(string str)
        {
            ushort r;
            if (ushort.TryParse(str, out r)) return r;
            return null;
        }

        public static int? ToNInt(string str)
        {
            int r;
            if (Int32.TryParse(str, out r)) return r;
            return null;
        }

        public static uint? ToNUInt(string str)
        {
            uint r;
            if (uint.TryParse(str, out r)) return r;
            return null;
        }

        public static long? ToNLong(string str)
        {
            long r;
            if (Int64.TryParse(str, out r)) return r;
            return null;
        }

        public static ulong? ToNULong(string str)
        {
            ulong r;
            if (ulong.TryParse(str, out r)) return r;
            return null;
        }

        public static float? ToNFloat(string str)
        {
            float r;
            if (Single.TryParse(str, out r)) return r;
            return null;
        }

        public static double? ToNDouble(string str)
        {
            double r;
            if (Double.TryParse(str, out r)) return r;
            return null;
        }

        /// <summary>
        /// The struct constraint allows T?. A non-enum struct makes Enum.Parse throw, and the
        /// result is null.
        /// </summary>
        public static T? ToNEnum<T>(string str, bool ignoreCase = false) where T : struct
        {
            try { return (T)Enum.Parse(typeof(T), str, ignoreCase); }
            catch { return null; }
        }

        /// <summary>
        /// Defaults to AssumeLocal, matching TryParse rather than ToDateTime.
        /// </summary>
        public static System.DateTime? ToNDateTime(string str, System.Globalization.DateTimeStyles styles = System.Globalization.DateTimeStyles.AssumeLocal)
        {
            System.DateTime r;
            if (System.DateTime.TryParse(str, null, styles, out r)) return r;
            return null;
        }

        /// <summary>
        /// As in TryParseFromUtc, an offset-free string is read as UTC and then converted to local
        /// time.
        /// </summary>
        public static System.DateTime? ToNDateTimeFromUtc(string str)
        {
            System.DateTime r;
            if (System.DateTime.TryParse(str, null, System.Globalization.DateTimeStyles.AssumeUniversal, out r)) return r;
            return null;
        }

        #endregion

        #region 제네릭 타입 To<T> 계열

        /// <summary>
        /// Each check compares typeof(T) exactly, and the result is boxed through object so it can
        /// be cast to T. Because the types already match, that unboxing cast cannot fail. An
        /// unsupported T such as decimal or int? falls through to default(T), which looks the same
        /// as a failed parse.
        /// </summary>
        public static T To<T>(string str)
        {
            Type t = typeof(T);
            if (t == typeof(bool)) return (T)(object)ToBool(str, default(bool));
            if (t == typeof(byte)) return (T)(object)ToByte(str, default(byte));
            if (t == typeof(sbyte)) return (T)(object)ToSByte(str, default(sbyte));
            if (t == typeof(short)) return (T)(object)ToShort(str, default(short));
            if (t == typeof(ushort)) return (T)(object)ToUShort(str, default(ushort));
            if (t == typeof(int)) return (T)(object)ToInt(str, default(int));
            if (t == typeof(uint)) return (T)(object)ToUInt(str, default(uint));
            if (t == typeof(long)) return (T)(object)ToLong(str, default(long));
            if (t == typeof(ulong)) return (T)(object)ToULong(str, default(ulong));
            if (t == typeof(float)) return (T)(object)ToFloat(str, default(float));
            if (t == typeof(double)) return (T)(object)ToDouble(str, default(double));
            // Uses the overload without defValue, so a failed enum parse gives the zero value.
            if (t.IsEnum) return ToEnum<T>(str);
            // Uses ToDateTime's AllowWhiteSpaces default.
            if (t == typeof(System.DateTime)) return (T)(object)ToDateTime(str);
            // The string is returned unchanged, including null.
            if (t == typeof(string)) return (T)(object)str;
            return default(T);
        }

        /// <summary>
        /// Each test checks the type before parsing, so &amp;&amp; short-circuiting ensures at most
        /// one parser runs. Example: T = int and "abc" makes the int test pass but the parse fail;
        /// every later test fails on type, and the method returns false with value still
        /// default(int).
        /// </summary>
        public static bool TryParse<T>(string str, out T value)
        {
            value = default(T);
            Type t = typeof(T);
            bool b;
            if ((t == typeof(bool)) && bool.TryParse(str, out b)) { value = (T)(object)b; return true; }
            byte by;
            if ((t == typeof(byte)) && byte.TryParse(str, out by)) { value = (T)(object)by; return true; }
            sbyte sb;
            if ((t == typeof(sbyte)) && sbyte.TryParse(str, out sb)) { value = (T)(object)sb; return true; }
            short s;
            if ((t == typeof(short)) && short.TryParse(str, out s)) { value = (T)(object)s; return true; }
            ushort u;
            if ((t == typeof(ushort)) && ushort.TryParse(str, out u)) { value = (T)(object)u; return true; }
            int i;
            if ((t == typeof(int)) && Int32.TryParse(str, out i)) { value = (T)(object)i; return true; }
            uint ui;
            if ((t == typeof(uint)) && uint.TryParse(str, out ui)) { value = (T)(object)ui; return true; }
            long l;
            if ((t == typeof(long)) && Int64.TryParse(str, out l)) { value = (T)(object)l; return true; }
            ulong ul;
            if ((t == typeof(ulong)) && ulong.TryParse(str, out ul)) { value = (T)(object)ul; return true; }
            float f;
            if ((t == typeof(float)) && Single.TryParse(str, out f)) { value = (T)(object)f; return true; }
            double db;
            if ((t == typeof(double)) && Double.TryParse(str, out db)) { value = (T)(object)db; return true; }
            // Returns straight away, so a failed enum parse does not fall through to the remaining
            // checks.
            if (t.IsEnum) return TryParseEnum<T>(str, out value);
            System.DateTime dt;
            // Parses with AssumeLocal, whereas To<T> uses AllowWhiteSpaces.
            if ((t == typeof(System.DateTime)) && System.DateTime.TryParse(str, null, System.Globalization.DateTimeStyles.AssumeLocal, out dt)) { value = (T)(object)dt; return true; }
            // Always succeeds for string, even when str is null.
            if (t == typeof(string)) { value = (T)(object)str; return true; }
            return false;
        }

        #endregion

        #region 명시적 타입 To(t, str), TryParse(t, str, out value), ToEnum(t, str, ignoreCase) 등

        /// <summary>
        /// Returns the value boxed as object; null means the type is unsupported, not that parsing
        /// failed. Numeric failures give boxed zero or false, as in To&lt;T&gt;.
        /// </summary>
        public static object To(Type t, string str)
        {
            if (t == typeof(bool)) return ToBool(str, default(bool));
            if (t == typeof(byte)) return ToByte(str, default(byte));
            if (t == typeof(sbyte)) return ToSByte(str, default(sbyte));
            if (t == typeof(short)) return ToShort(str, default(short));
            if (t == typeof(ushort)) return ToUShort(str, default(ushort));
            if (t == typeof(int)) return ToInt(str, default(int));
            if (t == typeof(uint)) return ToUInt(str, default(uint));
            if (t == typeof(long)) return ToLong(str, default(long));
            if (t == typeof(ulong)) return ToULong(str, default(ulong));
            if (t == typeof(float)) return ToFloat(str, default(float));
            if (t == typeof(double)) return ToDouble(str, default(double));
            // Unlike To<T>, a failed enum parse here goes to ToEnum(Type), which returns the first
            // value of Enum.GetValues rather than zero.
            if (t.IsEnum) return ToEnum(t, str);
            if (t == typeof(System.DateTime)) return ToDateTime(str);
            if (t == typeof(string)) return str;
            return null;
        }

        /// <summary>
        /// Follows the same type-first pattern as TryParse&lt;T&gt;, but boxes into object. value
        /// is null on failure or for an unsupported type.
        /// </summary>
        public static bool TryParse(Type t, string str, out object value)
        {
            value = null;
            bool b;
            if ((t == typeof(bool)) && bool.TryParse(str, out b)) { value = b; return true; }
            byte by;
            if ((t == typeof(byte)) && byte.TryParse(str, out by)) { value = by; return true; }
            sbyte sb;
            if ((t == typeof(sbyte)) && sbyte.TryParse(str, out sb)) { value = sb; return true; }
            short s;
            if ((t == typeof(short)) && short.TryParse(str, out s)) { value = s; return true; }
            ushort u;
            if ((t == typeof(ushort)) && ushort.TryParse(str, out u)) { value = u; return true; }
            int i;
            if ((t == typeof(int)) && Int32.TryParse(str, out i)) { value = i; return true; }
            uint ui;
            if ((t == typeof(uint)) && uint.TryParse(str, out ui)) { value = ui; return true; }
            long l;
            if ((t == typeof(long)) && Int64.TryParse(str, out l)) { value = l; return true; }
            ulong ul;
            if ((t == typeof(ulong)) && ulong.TryParse(str, out ul)) { value = ul; return true; }
            float f;
            if ((t == typeof(float)) && Single.TryParse(str, out f)) { value = f; return true; }
            double db;
            if ((t == typeof(double)) && Double.TryParse(str, out db)) { value = db; return true; }
            if (t.IsEnum) return TryParseEnum(t, str, out value);
            System.DateTime dt;
            // Calls the DateTime overload with its AssumeLocal default.
            if ((t == typeof(System.DateTime)) && TryParse(str, out dt)) { value = dt; return true; }
            if (t == typeof(string)) { value = str; return true; }
            return false;
        }

        /// <summary>
        /// Enum.GetValues orders members by unsigned value, so the fallback is the member with the
        /// smallest unsigned value. If the enum has no members, GetValue(0) throws
        /// IndexOutOfRangeException from inside the catch. A non-enum t also throws there.
        /// </summary>
        public static object ToEnum(Type t, string str, bool ignoreCase = false)
        {
            try { return Enum.Parse(t, str, ignoreCase); }
            catch { return Enum.GetValues(t).GetValue(0); }
        }

        /// <summary>
        /// Any exception from Enum.Parse, including one for a non-enum t, gives false with value
        /// null.
        /// </summary>
        public static bool TryParseEnum(Type t, string str, out object value, bool ignoreCase = false)
        {
            try
            {
                value = Enum.Parse(t, str, ignoreCase);
                return true;
            }
            catch {
                value = null;
                return false;
            }
        }

        #endregion
    }
}
