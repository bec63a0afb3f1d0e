/*
 * Runs a leveled tile with three fragment names. A hit that leaves Level at 1, 2 or 3 launches a
 * fragment, and a hit that leaves 0 destroys the tile through LevelTile. Spawn defaults to level
 * 1, which one hit removes.
 */
using UnityEngine;
using MelvezoClient;
using Melvezo;

namespace MT
{
    public class PuddingTile : LevelTile, IResettableEntity<int>
    {
        [PrefabPool("Tile/PuddingTile", "2DRoot/Stage", null)]
        public override TileView View
        {
            get;
            protected set;
        }

        public PuddingTile()
        {
        }

        public bool Setup(int level)
        {
            BeginSetup();
            OnSetup();
            Cell = Coordinates.INVALID_CELL;
            SetHitCase(HitType.C);
            SetMoveType(MoveType.C);
            SetTapTremble(true);
            SetTapSound("PuddingTap");
            SetDestroySound("PuddingDestroy");
            SetHitSound("PuddingDestroy");
            Level = level;

            UpdateLevelSprite();
            View.SetSortingOrder(StageSortingOrder.Tile);

            Animator = EntityPool<TileAnimator>.Spawn<Tile>(this);
            Fsm.Setup(this, State.Unplaced);

            // 파편은 미리 정의해둔다.
            FragmentName.Add("PuddingTileLv1Fragment");
            FragmentName.Add("PuddingTileLv2Fragment");
            FragmentName.Add("PuddingTileLv3Fragment");

            return EndSetup();
        }

        public static PuddingTile Spawn(int level = 1)
        {
            return EntityPool<PuddingTile>.Spawn<int>(level);
        }

        public static void Despawn(PuddingTile tile)
        {
            EntityPool<PuddingTile>.Despawn(tile);
        }

        public override bool IsSameKindOfTarget(Tile tile)
        {
            return tile is PuddingTile;
        }
    }
}
