namespace MT
{
    /// <summary>
    /// Goal of clearing colour tiles of one colour.
    /// </summary>
    public class ColorObjective : CollectableObjective
    {
        public TileColor ObjectiveColor { get { return (TileColor)Info.ObjectiveColor; } }

        public override bool IsCollectingTile(Tile tile)
        {
            return !IsCompleteReserved && tile is ColorTile colorTile && colorTile.TileColor == ObjectiveColor;
        }
    }
}
