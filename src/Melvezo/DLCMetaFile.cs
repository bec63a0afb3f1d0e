using System.Collections.Generic;
using System.IO;

namespace Melvezo
{
    /// <summary>
    /// A DLC's file list, List.txt: one line per file, "path\tsize\tmd5", path relative to the
    /// DLC folder. The last list downloaded is kept in the DLC folder.
    /// </summary>
    public class DLCMetaFile
    {
        public class ContentFile
        {
            public string Path;
            public string FullPath;
            public long Size;
            public string Hash;
        }

        public const string LIST_FILENAME = "List.txt";

        readonly DLCDef def;
        public List<ContentFile> Files = new List<ContentFile>();

        /// <summary>
        /// Local path of the list file.
        /// </summary>
        public string Path
        {
            get { return UnityPath.PlatformCombine(def.Path, LIST_FILENAME); }
        }

        public DLCMetaFile(DLCDef def)
        {
            this.def = def;
        }

        /// <summary>
        /// Null when content does not parse.
        /// </summary>
        public static DLCMetaFile FromContent(DLCDef def, string content)
        {
            var meta = new DLCMetaFile(def);
            return meta.Parse(content) ? meta : null;
        }

        /// <summary>
        /// The kept list; null when there is none or it does not parse.
        /// </summary>
        public static DLCMetaFile FromLocal(DLCDef def)
        {
            var meta = new DLCMetaFile(def);
            if (!File.Exists(meta.Path)) return null;
            return meta.Parse(File.ReadAllText(meta.Path)) ? meta : null;
        }

        /// <summary>
        /// Replaces Files; false, with Files empty, on a malformed line.
        /// </summary>
        public bool Parse(string content)
        {
            Files.Clear();
            if (content == null) return false;
            foreach (var raw in content.Split('\n'))
            {
                var line = raw.Trim();
                if (line.Length == 0) continue;

                var cells = line.Split('\t');
                long size;
                if (cells.Length != 3 || cells[0].Length == 0 || !long.TryParse(cells[1], out size))
                {
                    Files.Clear();
                    return false;
                }
                Files.Add(new ContentFile
                {
                    Path = cells[0],
                    FullPath = UnityPath.PlatformCombine(def.Path, cells[0]),
                    Size = size,
                    Hash = cells[2],
                });
            }
            return true;
        }
    }
}
