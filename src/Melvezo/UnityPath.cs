using System.IO;
using UnityEngine;

namespace Melvezo
{
    public static class UnityPath
    {
        /// <summary>
        /// A file system path, with the platform's separator.
        /// </summary>
        public static string PlatformCombine(string a, string b)
        {
            return Path.Combine(a, b);
        }

        /// <summary>
        /// A URL: exactly one '/' between the parts.
        /// </summary>
        public static string WebCombine(string a, string b)
        {
            return a.TrimEnd('/') + "/" + b.TrimStart('/');
        }

        /// <summary>
        /// Relative to the project folder, the one holding Application.dataPath.
        /// </summary>
        public static string ProjectToFullPath(string path)
        {
            return Path.GetFullPath(Path.Combine(Application.dataPath, "..", path));
        }

        /// <summary>
        /// Relative to Application.dataPath.
        /// </summary>
        public static string AssetToFullPath(string path)
        {
            return Path.GetFullPath(Path.Combine(Application.dataPath, path));
        }
    }
}
