using Melvezo;

namespace MT
{
    /// <summary>
    /// Cube booster placed at stage start: a cube bomb tile on its cell.
    /// </summary>
    public class CubeBooster : ResettableEntity<PointI>
    {
        protected override bool OnSetup(PointI cell)
        {
            var tile = BombTile.Spawn(BombType.Cube);
            if (tile.Deploy(cell))
                return true;
            BombTile.Despawn(tile);
            return false;
        }

        protected override void OnCleanup()
        {
        }
    }
}
