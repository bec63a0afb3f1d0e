using Melvezo;

namespace MT
{
    /// <summary>
    /// Goal of bringing ice creams to the vents; an ice cream leaving through a vent is collected.
    /// </summary>
    public class IcecreamObjective : CollectableObjective
    {
        [Injection] Grid grid;

        public override bool IsCollectingTile(Tile tile)
        {
            return !IsCompleteReserved && tile is IcecreamTile;
        }

        /// <summary>
        /// True while the ice creams on the board are fewer than the pieces still wanted.
        /// </summary>
        public bool IsSpawnableIcecream()
        {
            return grid.GetTileCount<IcecreamTile>(false, FindOptions.AllowNotActive) < GetPieceCount();
        }

        [Handler]
        void Handler(Tile.Exiled msg)
        {
            if (IsCollectingTile(msg.Tile))
                CollectPiece();
        }
    }
}
