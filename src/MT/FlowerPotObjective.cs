namespace MT
{
    /// <summary>
    /// Goal of breaking flower pots.
    /// </summary>
    public class FlowerPotObjective : CollectableObjective
    {
        public override bool IsCollectingTile(Tile tile)
        {
            return !IsCompleteReserved && tile is FlowerPotTile;
        }
    }
}
