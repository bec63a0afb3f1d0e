namespace MT
{
    /// <summary>
    /// Clears the matches of a freshly built board by swapping matched tiles with others.
    /// </summary>
    public class SwapMatchRemover : MatchRemover
    {
        protected override void OnRemove()
        {
            var cells = Grid.GetCells(FindOptions.Occupied).ToArray();
            foreach (var cell in cells)
            {
                // A bomb counts as a match on its own, and stays where it is.
                if (Grid.GetTile<ColorTile>(cell) == null || !IsMatchable(cell))
                    continue;

                if (!SwapAway(cell, cells))
                    failList.Add(cell);
            }
        }

        bool SwapAway(Melvezo.PointI cell, Melvezo.PointI[] cells)
        {
            foreach (var other in cells)
            {
                if (other == cell || Grid.GetTile<ColorTile>(other) == null)
                    continue;

                Grid.Swap(cell, other);
                if (!IsMatchable(cell) && !IsMatchable(other))
                    return true;
                Grid.Swap(cell, other);
            }
            return false;
        }
    }
}
