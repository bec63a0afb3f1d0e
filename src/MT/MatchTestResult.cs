/*
 * Compact value describing one match test: the origin cell, how far the run extends in each
 * direction, and a 16-bit flag word. The flag word packs success, bomb-tile, axis and diagonal
 * flags, the bomb type and the player-action bit. Compare ranks two results so the best can be
 * chosen, and GetTiles expands a result into the cells it covers. Being a struct, each copy
 * carries its own flags.
 */
using Melvezo;
using System;
using System.Collections.Generic;

namespace MT
{
    public struct MatchTestResult
    {
        /// <summary>
        /// The high bits hold single flags, while bits 4 to 7 hold the bomb type as a small number
        /// reached only through the BombType property.
        /// </summary>
        [Flags]
        public enum Flag : ushort
        {
            Success = 1 << 15,
            IsBombTile = 1 << 14,

            MatchHorizontal = 1 << 13,
            MatchVertical = 1 << 12,

            MatchLT = 1 << 11,
            MatchRT = 1 << 10,
            MatchLB = 1 << 9,
            MatchRB = 1 << 8,

            BombTypeMask = 0b11110000,
            IsByPlayerAction = 1 << 3,
        }

        public PointI Origin;

        public byte MatchLeft;
        public byte MatchRight;
        public byte MatchTop;
        public byte MatchBottom;

        private Flag flagValue;

        public bool Success
        {
            get { return GetFlag(Flag.Success); }
            set { SetFlag(Flag.Success, value); }
        }

        public bool IsBombTile
        {
            get { return GetFlag(Flag.IsBombTile); }
            set { SetFlag(Flag.IsBombTile, value); }
        }

        public bool MatchHorizontal
        {
            get { return GetFlag(Flag.MatchHorizontal); }
            set { SetFlag(Flag.MatchHorizontal, value); }
        }

        public bool MatchVertical
        {
            get { return GetFlag(Flag.MatchVertical); }
            set { SetFlag(Flag.MatchVertical, value); }
        }

        public bool MatchLT
        {
            get { return GetFlag(Flag.MatchLT); }
            set { SetFlag(Flag.MatchLT, value); }
        }

        public bool MatchRT
        {
            get { return GetFlag(Flag.MatchRT); }
            set { SetFlag(Flag.MatchRT, value); }
        }

        public bool MatchLB
        {
            get { return GetFlag(Flag.MatchLB); }
            set { SetFlag(Flag.MatchLB, value); }
        }

        public bool MatchRB
        {
            get { return GetFlag(Flag.MatchRB); }
            set { SetFlag(Flag.MatchRB, value); }
        }

        public BombType BombType
        {
            // The bomb type lives in bits 4 to 7. For example, a BombType with value 3 is stored
            // as 0x30 and read back as (0x30 & 0xF0) >> 4 = 3. The setter clears the masked bits
            // before writing.
            get { return (BombType)((ushort)(flagValue & Flag.BombTypeMask) >> 4); }
            set { flagValue = (Flag)((ushort)(flagValue & ~Flag.BombTypeMask) | (((int)value & 0b11111) << 4)); }
        }

        public bool IsByPlayerAction
        {
            get { return GetFlag(Flag.IsByPlayerAction); }
            set { SetFlag(Flag.IsByPlayerAction, value); }
        }

        private void SetFlag(Flag flag, bool on)
        {
            flagValue = on
                ? (Flag)((ushort)flagValue | (ushort)flag)
                : (Flag)((ushort)flagValue & ~(ushort)flag);
        }

        private bool GetFlag(Flag flag)
        {
            return (flagValue & flag) != 0;
        }

        /// <summary>
        /// Negative means x is better, positive means y is, and zero means neither. Success decides
        /// first, then a bomb over none, then the BombType ordering, then the total run length on
        /// the matched axes. For example, x horizontal with left 1 and right 2 gives 3, and y
        /// vertical with top 2 and bottom 2 gives 4, so the result is 1 and y is preferred.
        /// </summary>
        public static int Compare(MatchTestResult x, MatchTestResult y)
        {
            if (!y.Success)
                return x.Success ? -1 : 0;

            if (!x.Success)
                return 1;

            if (x.BombType != BombType.None && y.BombType == BombType.None)
                return -1;

            if (x.BombType.Compare(y.BombType) > 0)
                return 1;

            if (x.BombType.Compare(y.BombType) < 0)
                return -1;

            int xd = 0;
            int yd = 0;
            if (x.MatchHorizontal)
                xd += x.MatchLeft + x.MatchRight;
            if (x.MatchVertical)
                xd += x.MatchTop + x.MatchBottom;
            if (y.MatchHorizontal)
                yd += y.MatchLeft + y.MatchRight;
            if (y.MatchVertical)
                yd += y.MatchTop + y.MatchBottom;

            if (xd == yd)
                return 0;

            return yd > xd ? 1 : -1;
        }

        public int Compare(MatchTestResult other)
        {
            return Compare(this, other);
        }

        /// <summary>
        /// Always clears the collection first. A failed result yields nothing and a bomb tile
        /// yields only Origin. Otherwise Origin is added first, then one cell per step of distance
        /// outward along each matched direction.
        /// </summary>
        public void GetTiles(ICollection<PointI> cells)
        {
            cells.Clear();

            if (!Success)
                return;

            cells.Add(Origin);

            if (IsBombTile)
                return;

            if (MatchHorizontal)
            {
                FillTilesRange(cells, PointI.Left, MatchLeft);
                FillTilesRange(cells, PointI.Right, MatchRight);
            }

            if (MatchVertical)
            {
                FillTilesRange(cells, PointI.Top, MatchTop);
                FillTilesRange(cells, PointI.Bottom, MatchBottom);
            }


            // Diagonal flags are honoured only for Homing bombs.
            if (BombType == BombType.Homing)
            {
                if (MatchLT)
                {
                    FillTilesDiagonal(cells, new PointI(-1, -1));
                }
                if (MatchRT)
                {
                    FillTilesDiagonal(cells, new PointI(1, -1));
                }
                if (MatchLB)
                {
                    FillTilesDiagonal(cells, new PointI(-1, 1));
                }
                if (MatchRB)
                {
                    FillTilesDiagonal(cells, new PointI(1, 1));
                }
            }

        }

        private void FillTilesRange(ICollection<PointI> cells, PointI dir, int distance)
        {
            for (int i = 0; i < distance; ++i)
            {
                AddIfNotExist(cells, Origin + dir * (i + 1));
            }
        }

        /// <summary>
        /// Adds the diagonal cell plus the two orthogonal cells between it and Origin, forming a
        /// 2x2 block with Origin. Cells already added by the straight runs are skipped.
        /// </summary>
        private void FillTilesDiagonal(ICollection<PointI> cells, PointI dir)
        {
            AddIfNotExist(cells, Origin + dir);
            AddIfNotExist(cells, Origin + new PointI(dir.x, 0));  // 좌우
            AddIfNotExist(cells, Origin + new PointI(0, dir.y));  // 상하
        }

        private void AddIfNotExist(ICollection<PointI> cells, PointI cell)
        {
            if (cells.Contains(cell))
                return;

            cells.Add(cell);
        }
    }
}
