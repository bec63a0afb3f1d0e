namespace Melvezo
{
    /// <summary>
    /// Shared separator arrays for string.Split.
    /// </summary>
    public static class Separator
    {
        public static readonly char[] COMMA_SEPARATORS = { ',' };
        public static readonly char[] SLASH_SEPARATOR = { '/' };
        public static readonly char[] DOT_SEPARATORS = { '.' };
    }
}
