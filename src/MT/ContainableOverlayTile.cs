namespace MT
{
    /// <summary>
    /// Overlay (pin, ice, cotton, box) that covers another tile on its cell.
    /// </summary>
    public abstract class ContainableOverlayTile : Tile
    {
        public Tile ContainTileRaw { get; protected set; }

        public bool ContainsColorTile()
        {
            return ContainTileRaw is ColorTile || ContainTileRaw is ContainableOverlayTile overlay && overlay.ContainsColorTile();
        }

        public bool ContainsColorTile(TileColor color)
        {
            if (ContainTileRaw is ColorTile colorTile)
                return colorTile.TileColor == color;
            return ContainTileRaw is ContainableOverlayTile overlay && overlay.ContainsColorTile(color);
        }
    }
}
