/*
 * Defines a pooled leveled tile. Setup sets its level and matching level sprite, and when its
 * destruction ends it spawns a DyeBottleBomb at the cell it occupied. It counts only other dye
 * bottles as its own kind.
 */
using UnityEngine;
using Melvezo;

namespace MT
{
    public class DyeBottleTile : LevelTile, IResettableEntity<int>, IBombSpawnable
    {
        [PrefabPool("Tile/DyeBottleTile")]
        public override TileView View { get; protected set; }

        public bool Setup(int level)
        {
            BeginSetup();
            OnSetup();

            Cell = Coordinates.INVALID_CELL;
            SetHitCase(HitType.D);
            SetMoveType(MoveType.A);
            SetTapTremble(true);
            SetTapSound("DyeBottleTap");
            SetDestroySound("DyeBottleDestroy");
            SetHitSound("DyeBottleDestroy");
            Level = level;
            UpdateLevelSprite();
            View.SetSortingOrder(StageSortingOrder.Tile);

            Animator = EntityPool<TileAnimator>.Spawn(this);
			Fsm.Setup(this, State.Unplaced);

            return EndSetup();
        }

        //-----------------------------------------------------------------
        // Abstract Extends
        //-----------------------------------------------------------------
        public static DyeBottleTile Spawn(int level = 1)
        {
            return EntityPool<DyeBottleTile>.Spawn(level);
        }

        public static void Despawn(DyeBottleTile tile)
        {
            EntityPool<DyeBottleTile>.Despawn(tile);
        }

        public override bool IsSameKindOfTarget(Tile tile)
        {
            return tile is DyeBottleTile;
        }

        /// <summary>
        /// The bomb gets this tile as its source and the tile's Cell as its position.
        /// </summary>
        protected override void OnDestroyedEnd()
        {
            Bomb<DyeBottleBomb>.Spawn(this, Cell);
        }
    }
}
