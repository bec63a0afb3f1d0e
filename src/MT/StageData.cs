/*
 * Builds the board model of the stage being played from its stage file. OnSetup loads the file and
 * collects every cell whose code has a type other than None. It also copies the scenes, vents,
 * wires and mufflers and sets the move cap and usable colours; OnCleanup empties all of this
 * again. Usable colours are the first UsableColorCount values of TileColor. Each colour group maps
 * to one of them through a shuffled list that is rebuilt whenever the count is set.
 */
using System.Collections.Generic;
using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// The stage being played: its play info and the layout read from its stage file.
    /// </summary>
    public class StageData : ResettableEntity<StagePlayInfo>
    {
        public class UsableColorChanged : MessageBase
        {
            public int UsableColorCount;
        }

        public StagePlayInfo PlayInfo { get; private set; }
        public StageFile File { get; private set; }
        public PointI Size { get; private set; }
        public HashSet<PointI> Cells { get; } = new HashSet<PointI>();
        public List<SceneInfo> Scenes { get; } = new List<SceneInfo>();
        public HashSet<PointI> VentCells { get; } = new HashSet<PointI>();
        public Dictionary<PointI, WireDir> WireCells { get; } = new Dictionary<PointI, WireDir>();
        public int MaxActionCount { get; private set; }
        public int UsableColorCount { get; private set; }
        public int UsedButterflyCountOnStage { get; private set; }

        public IEnumerable<TileColor> UsableColors
        {
            get
            {
                for (int i = 0; i < UsableColorCount; ++i)
                    yield return (TileColor)i;
            }
        }

        HashSet<PointI> mufflerCells = new HashSet<PointI>();
        List<TileColor> groupColors = new List<TileColor>();

        protected override bool OnSetup(StagePlayInfo playInfo)
        {
            // PlayInfo is stored before loading, so it is set even when the load fails and OnSetup
            // returns false.
            PlayInfo = playInfo;
            File = StageFile.Load(playInfo.StageFileName, true, playInfo.LoadFromHdd);
            if (File == null)
                return false;

            Size = File.GetSize();
            for (int y = 0; y < Size.y; ++y)
            {
                for (int x = 0; x < Size.x; ++x)
                {
                    var cell = new PointI(x, y);
                    // Cells whose type is None are left out of Cells, which makes IsBlocked report
                    // them as blocked.
                    if (StageFile.GetCellType(File.GetCode(cell)) != CellType.None)
                        Cells.Add(cell);
                }
            }

            Scenes.AddRange(File.Scenes);
            // A file with no scenes still gets one default SceneInfo, so Scenes is never empty
            // after a successful setup.
            if (Scenes.Count == 0)
                Scenes.Add(new SceneInfo());
            VentCells.UnionWith(File.VentCells);
            foreach (var wire in File.Wires)
                WireCells[wire.Cell] = wire.Dir;
            mufflerCells.UnionWith(File.MufflerCells);
            MaxActionCount = File.MaxActionCount;
            SetUsableColorCount(File.UsableColorCount);
            return true;
        }

        /// <summary>
        /// PlayInfo is kept: the domain cleans StageData up first and Stage still reads it.
        /// </summary>
        protected override void OnCleanup()
        {
            Size = PointI.Zero;
            Cells.Clear();
            Scenes.Clear();
            VentCells.Clear();
            WireCells.Clear();
            mufflerCells.Clear();
            groupColors.Clear();
            UsedButterflyCountOnStage = 0;
        }

        /// <summary>
        /// Also deals the colour groups 1-6 out to distinct usable colours at random.
        /// </summary>
        public void SetUsableColorCount(int count)
        {
            // The count is clamped to 1..6: 0 gives 1 and 9 gives 6, so after this call
            // groupColors has at least one entry.
            UsableColorCount = Mathf.Clamp(count, 1, 6);
            groupColors.Clear();
            groupColors.AddRange(UsableColors);
            groupColors.Shuffle();
            // The message is dispatched on every call, including the one made from OnSetup.
            new UsableColorChanged { UsableColorCount = UsableColorCount }.Dispatch();
        }

        public TileColor GetGroupColor(int group)
        {
            // Groups count from 1 and wrap around the list: with 4 usable colours, group 1 takes
            // entry 0, group 4 takes entry 3 and group 5 takes entry 0 again.
            return groupColors[(group - 1) % groupColors.Count];
        }

        public TileColor RandomPickUsableTileColor()
        {
            // The integer Random.Range excludes its upper bound, so the result is a colour from 0
            // to UsableColorCount - 1.
            return (TileColor)Random.Range(0, UsableColorCount);
        }

        /// <summary>
        /// Puts the cells of that type into list, clearing it first when clear is set.
        /// </summary>
        public void GetCells(CellType type, List<PointI> list, bool clear, bool shuffle = false)
        {
            if (clear)
                list.Clear();

            // Matches are collected separately so that shuffle mixes only the new cells, not what
            // list already held.
            var found = new List<PointI>();
            foreach (var cell in Cells)
            {
                if (StageFile.GetCellType(File.GetCode(cell)) == type)
                    found.Add(cell);
            }

            if (shuffle)
                found.Shuffle();
            list.AddRange(found);
        }

        /// <summary>
        /// Outside the board or not a board cell.
        /// </summary>
        public bool IsBlocked(PointI cell)
        {
            return !Cells.Contains(cell);
        }

        public bool IsMufflerCell(PointI cell)
        {
            return mufflerCells.Contains(cell);
        }

        [Handler]
        void Handler(BombTile.Used msg)
        {
            if (msg.Tile.BombType == BombType.Homing)
                ++UsedButterflyCountOnStage;
        }
    }
}
