using MT.Common;

namespace MT
{
    /// <summary>
    /// One goal of a stage as the stage file gives it: what to collect, how many, of which colour.
    /// </summary>
    public struct ObjectiveInfo
    {
        public ObjectiveType ObjectiveType;
        public int ObjectiveValue;
        /// <summary>
        /// A TileColor value, for colour goals.
        /// </summary>
        public int ObjectiveColor;
    }
}
