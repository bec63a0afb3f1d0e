using System.Runtime.CompilerServices;

namespace Melvezo
{
    /// <summary>
    /// Enum and int conversions without boxing, for enums of 32-bit size.
    /// </summary>
    public static class BitConvert
    {
        public static int Enum32ToInt<T>(this T value) where T : struct
        {
            return Unsafe.As<T, int>(ref value);
        }

        public static T IntToEnum32<T>(this int value) where T : struct
        {
            return Unsafe.As<int, T>(ref value);
        }
    }
}
