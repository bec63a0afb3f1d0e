/*
 * Cherry tile that destroys itself as soon as it is deployed, with DestroyType.Self and no
 * animation. A failed deploy leaves it intact and returns false.
 */
using UnityEngine;
using Melvezo;

namespace MT
{
    public class CherryTile : Tile, IResettableEntity
    {
        [PrefabPool("Stage/TileView", "2DRoot/Stage")]
        public override TileView View { get; protected set; }

        public bool Setup()
        {
            BeginSetup();

            OnSetup();

            Cell = Coordinates.INVALID_CELL;
            View.SetSprite("Tile/cherry");
            View.SetSortingOrder(StageSortingOrder.Tile);
            SetHitCase(HitType.A);
            SetMoveType(MoveType.A);

            Animator = EntityPool<TileAnimator>.Spawn(this);

            Fsm.Setup(this, Tile.State.Unplaced);

            return EndSetup();
        }

        protected override void OnCleanup()
        {
            base.OnCleanup();

            Fsm.Cleanup(false);

            EntityPool<TileAnimator>.Despawn(ref Animator);
        }

        public override bool Deploy(PointI cell)
        {
            if (!base.Deploy(cell))
            {
                return false;
            }
            // Destroy runs only after base.Deploy succeeds, so the tile is on its cell when it is
            // removed, and Deploy still reports true.
            Destroy(this, MT.DestroyType.Self, Tile.DestroyAnimation.None);
            return true;
        }

        public static CherryTile Spawn()
        {
            return EntityPool<CherryTile>.Spawn();
        }

        public static void Despawn(CherryTile cherryTile)
        {
            EntityPool<CherryTile>.Despawn(cherryTile);
        }

        public override bool IsSameKindOfTarget(Tile tile)
        {
            return (tile is CherryTile);
        }
    }
}
