using Melvezo;

namespace MT
{
    /// <summary>
    /// Which way tiles fall on each cell: down the board (growing y) on every board cell.
    /// </summary>
    public class Gravity : ResettableEntity
    {
        public struct GravityInfo
        {
            public PointI Dir;
            public bool Activated;
        }

        [Injection] StageData stageData;
        [Injection] Grid grid;

        protected override bool OnSetup()
        {
            return true;
        }

        protected override void OnCleanup()
        {
        }

        public PointI GetGravityDir(PointI cell)
        {
            return PointI.Bottom;
        }

        public GravityInfo GetGravityInfo(PointI cell)
        {
            return new GravityInfo { Dir = GetGravityDir(cell), Activated = stageData.Cells.Contains(cell) };
        }

        /// <summary>
        /// The cell a tile on "cell" falls into next, or "cell" itself when it rests there.
        /// </summary>
        public PointI GetNextCell(PointI cell)
        {
            var next = cell + GetGravityDir(cell);
            if (!grid.IsActive(next) || !grid.IsEmpty(next) || grid.IsLocked(next))
                return cell;
            return next;
        }
    }
}
