/*
 * Defines a leveled gemstone tile. Setup sets its level sprite, sounds and state machine, then
 * appends three fragment names: null first, then the level 2 name, then the level 3 name.
 */
using UnityEngine;
using Melvezo;

namespace MT
{
    public class GemstoneTile : LevelTile, IResettableEntity<int>
    {
        [PrefabPool("Tile/GemstoneTile")]
        public override TileView View { get; protected set; }

        public bool Setup(int level)
        {
            BeginSetup();
            OnSetup();

            Cell = Coordinates.INVALID_CELL;
            SetHitCase(HitType.B);
            SetMoveType(MoveType.C);
            SetTapTremble(true);
            SetTapSound("GemstoneTap");
            SetDestroySound("GemstoneDestroy");
            SetHitSound("GemstoneDestroy");
            this.Level = level;
            UpdateLevelSprite();
            View.SetSortingOrder(StageSortingOrder.Tile);

            Animator = EntityPool<TileAnimator>.Spawn(this);
			Fsm.Setup(this, State.Unplaced);

            // Entries are appended in order, so index 0 holds no fragment name, index 1 holds the
            // level 2 name and index 2 holds the level 3 name.
            FragmentName.Add(null);
            FragmentName.Add("GemstoneTileLv2Fragment");
            FragmentName.Add("GemstoneTileLv3Fragment");

            return EndSetup();
        }

        public static GemstoneTile Spawn(int level = 1)
        {
            return EntityPool<GemstoneTile>.Spawn(level);
        }

        public static void Despawn(GemstoneTile tile)
        {
            EntityPool<GemstoneTile>.Despawn(tile);
        }

        public override bool IsSameKindOfTarget(Tile tile)
        {
            return tile is GemstoneTile;
        }
    }
}
