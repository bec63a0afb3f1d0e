using System;
using System.IO;

namespace Melvezo
{
    /// <summary>
    /// File writes that make the folder first, and a delete that ignores a missing file.
    /// </summary>
    public static class FileEx
    {
        public static void WriteAllText(string path, string text)
        {
            path.AssurePath();
            File.WriteAllText(path, text);
        }

        public static void WriteAllBytes(string path, byte[] bytes)
        {
            path.AssurePath();
            File.WriteAllBytes(path, bytes);
        }

        public static void Delete(string path)
        {
            if (File.Exists(path))
                File.Delete(path);
        }

        public static void SetLastWriteTimeUtc(string path, DateTime timeUtc)
        {
            File.SetLastWriteTimeUtc(path, timeUtc);
        }
    }
}
