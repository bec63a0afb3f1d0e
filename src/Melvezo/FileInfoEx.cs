using System.IO;

namespace Melvezo
{
    public static class FileInfoEx
    {
        /// <summary>
        /// The file's info, or null when there is no such file.
        /// </summary>
        public static FileInfo Create(string path)
        {
            var info = new FileInfo(path);
            return info.Exists ? info : null;
        }
    }
}
