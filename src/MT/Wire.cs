using System.Collections.Generic;
using Melvezo;

namespace MT
{
    /// <summary>
    /// Wires laid on cells (StageData.WireCells). A wire cell lights when the tile on it is
    /// cleared; a path of lit wire from a battery powers the bulb or iron at its other end.
    /// </summary>
    public class Wire : ResettableEntity
    {
        public class TurnOnBattery : MessageBase { public PointI Cell; }
        public class WireTurnedOn : MessageBase { public PointI Cell; }

        static readonly PointI[] DIRS = { PointI.Up, PointI.Bottom, PointI.Left, PointI.Right };
        static readonly WireDir[] FLAGS = { WireDir.Up, WireDir.Down, WireDir.Left, WireDir.Right };

        [Injection] StageData stageData;
        [Injection] Grid grid;

        HashSet<PointI> turnedOn = new HashSet<PointI>();

        protected override bool OnSetup()
        {
            return true;
        }

        protected override void OnCleanup()
        {
            turnedOn.Clear();
        }

        /// <summary>
        /// Every wire path from the cell to a battery, or out of the active area when it meets
        /// none; each path lists its wire cells from the cell outward.
        /// </summary>
        public void FindPath(PointI cell, ref List<List<PointI>> paths)
        {
            paths = paths ?? new List<List<PointI>>();
            paths.Clear();
            Walk(cell, new List<PointI>(), paths);
        }

        void Walk(PointI from, List<PointI> path, List<List<PointI>> paths)
        {
            for (int i = 0; i < DIRS.Length; ++i)
            {
                var next = from + DIRS[i];
                if (path.Contains(next) || !Connects(from, i))
                    continue;

                if (grid.GetTile(next, true) is BatteryTile || !grid.IsInsideActiveArea(next))
                {
                    if (path.Count > 0)
                        paths.Add(new List<PointI>(path));
                    continue;
                }

                if (!stageData.WireCells.ContainsKey(next))
                    continue;

                path.Add(next);
                Walk(next, path, paths);
                path.RemoveAt(path.Count - 1);
            }
        }

        /// <summary>
        /// A wire cell joins the way its flags point; a cell without wire (the bulb's or
        /// battery's) joins a wire pointing back at it.
        /// </summary>
        bool Connects(PointI from, int dir)
        {
            WireDir flags, nextFlags;
            var back = FLAGS[dir ^ 1];
            var hasNext = stageData.WireCells.TryGetValue(from + DIRS[dir], out nextFlags);
            if (stageData.WireCells.TryGetValue(from, out flags))
                return (flags & FLAGS[dir]) != 0 && (!hasNext || (nextFlags & back) != 0);
            return hasNext && (nextFlags & back) != 0;
        }

        /// <summary>
        /// A path is connected when every cell on it is lit.
        /// </summary>
        public bool CheckWireSetConnected(List<PointI> path)
        {
            foreach (var cell in path)
            {
                if (!turnedOn.Contains(cell))
                    return false;
            }
            return true;
        }

        public bool IsTurnedOffWire(PointI cell)
        {
            return stageData.WireCells.ContainsKey(cell) && !turnedOn.Contains(cell);
        }

        [Handler]
        void Handler(Tile.Destroyed msg)
        {
            var cell = msg.Tile.Cell;
            if (msg.StillAlive || !IsTurnedOffWire(cell))
                return;

            turnedOn.Add(cell);
            for (int i = 0; i < DIRS.Length; ++i)
            {
                if (Connects(cell, i) && grid.GetTile(cell + DIRS[i], true) is BatteryTile)
                    new TurnOnBattery { Cell = cell + DIRS[i] }.Dispatch();
            }
            new WireTurnedOn { Cell = cell }.Dispatch();
        }
    }
}
