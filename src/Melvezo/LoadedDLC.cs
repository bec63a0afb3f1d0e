/*
 * Holds one DLC's definition, metadata, source path, total size and load state; IsLoaded is true
 * in both loaded states, Loaded and LoadedUpToDate.
 */
namespace Melvezo
{
    public class LoadedDLC
    {
        public enum LoadState
        {
            Loading,
            Loaded,
            LoadedUpToDate,
            Failed,
        }

        public DLCDef Def;
        public DLCMetaFile Meta;
        public string SourceWebPath;
        public long TotalSize;
        public LoadState State;

        public bool IsLoaded
        {
            get { return State == LoadState.Loaded || State == LoadState.LoadedUpToDate; }
        }
    }
}
