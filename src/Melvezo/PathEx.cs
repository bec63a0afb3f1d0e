using System.IO;

namespace Melvezo
{
    public static class PathEx
    {
        /// <summary>
        /// Joins two parts with '/', as Unity paths are written.
        /// </summary>
        public static string Combine(string a, string b)
        {
            return Path.Combine(a, b).Replace('\\', '/');
        }
    }
}
