/*
 * Tracks the number of bombs on the board from Deployed and Destroyed messages and broadcasts each
 * change. It also ranks the stage's usable colours by how many ColorTiles of each the grid holds.
 * The ranking is recomputed from the grid on every GetColor or PickMostColorByColorOrder call and
 * is not cached.
 */
using System.Collections.Generic;
using Melvezo;

namespace MT
{
    /// <summary>
    /// Counts the colour tiles and bombs on the board.
    /// </summary>
    public class TileCounter : ResettableEntity
    {
        public class BombCountChanged : MessageBase
        {
            public int BombCount;
            public int PrevBombCount;
        }

        [Injection] Grid grid;
        [Injection] StageData stageData;

        public int BombCount { get; private set; }

        protected override bool OnSetup()
        {
            BombCount = 0;
            return true;
        }

        protected override void OnCleanup()
        {
        }

        /// <summary>
        /// Usable colours ordered from the most tiles on the board to the fewest; ties keep colour
        /// order.
        /// </summary>
        List<TileColor> GetColorsByCount()
        {
            // Indexed by the TileColor value, so each colour's value must lie between 0 and 5.
            var counts = new int[6];
            foreach (var tile in grid.GetTiles<ColorTile>(false))
                ++counts[(int)((ColorTile)tile).TileColor];

            var colors = new List<TileColor>(stageData.UsableColors);
            // The order is by descending count, then by ascending enum value. For colours 0, 1 and
            // 2 with counts 3, 5 and 3, the order is 1, 0, 2.
            colors.Sort((a, b) => counts[(int)b] != counts[(int)a] ? counts[(int)b] - counts[(int)a] : a - b);
            return colors;
        }

        public TileColor GetColor(int rank)
        {
            var colors = GetColorsByCount();
            // The rank is clamped, so -1 gives the most common colour and any rank past the end
            // gives the least common one.
            return colors[UnityEngine.Mathf.Clamp(rank, 0, colors.Count - 1)];
        }

        public TileColor PickMostColorByColorOrder(IEnumerable<TileColor> exclude)
        {
            var colors = GetColorsByCount();
            if (exclude != null)
            {
                foreach (var color in exclude)
                {
                    // The last remaining colour is never removed, so a colour is returned even
                    // when every colour is excluded, as long as UsableColors is not empty.
                    if (colors.Count > 1)
                        colors.Remove(color);
                }
            }
            return colors[0];
        }

        [Handler]
        void Handler(Tile.Deployed msg)
        {
            if (msg.Tile is BombTile)
                SetBombCount(BombCount + 1);
        }

        [Handler]
        void Handler(Tile.Destroyed msg)
        {
            // A Destroyed message with StillAlive set leaves the count unchanged.
            if (msg.Tile is BombTile && !msg.StillAlive)
                SetBombCount(BombCount - 1);
        }

        void SetBombCount(int count)
        {
            var prev = BombCount;
            BombCount = count;
            // Sent on every change, with the previous value so listeners can compare.
            new BombCountChanged { BombCount = count, PrevBombCount = prev }.Dispatch();
        }
    }
}
