/*
 * Defines an invincible ice cream tile that leaves the board when it rests on a vent cell.
 * CheckOnVent exiles it with no destroy animation once its cell is active and listed among the
 * stage's vent cells. The check runs after a drop, after a swap, when the active area changes, and
 * when the tile's own cell is unlocked. GetPathCountToVent follows the gravity direction from a
 * cell and counts the steps to a vent.
 */
using System;
using UnityEngine;
using Melvezo;

namespace MT
{
    public class IcecreamTile : Tile, IResettableEntity
    {
        [Injection] StageData stageData;
        [Injection] Grid grid;
        [Injection] Gravity gravity;

        [PrefabPool("Stage/TileView")]
        public override TileView View { get; protected set; }

        public bool Setup()
        {
            BeginSetup();
            OnSetup();

            Cell = Coordinates.INVALID_CELL;
            SetHitCase(HitType.A);
            SetMoveType(MoveType.C);
            isInvincible = true;
            SetTapTremble(true);
            SetTapSound("IcecreamTap");
            View.SetSprite("Tile/icecream");
            View.SetSortingOrder(StageSortingOrder.Tile);

            Animator = EntityPool<TileAnimator>.Spawn(this);
			Fsm.Setup(this, State.Unplaced);

            return EndSetup();
        }

        protected override void OnCleanup()
        {
            base.OnCleanup();
            Fsm.Cleanup();

            EntityPool<TileAnimator>.Despawn(ref Animator);
        }

        //-----------------------------------------------------------------
        // InjectionMethods.
        //-----------------------------------------------------------------
        [Handler]
        void Handler(Grid.ActiveAreaChanged msg)
        {
            CheckOnVent();
        }

        [Handler]
        protected override void Handler(Grid.Unlocked msg)
        {
            base.Handler(msg);
            if (msg.Cells.Contains(Cell) && !grid.IsLocked(Cell))
            {
                CheckOnVent();
            }
        }

        //-----------------------------------------------------------------
        // Abstract Extends
        //-----------------------------------------------------------------
        public static IcecreamTile Spawn()
        {
            return EntityPool<IcecreamTile>.Spawn();
        }

        public static void Despawn(IcecreamTile tile)
        {
            EntityPool<IcecreamTile>.Despawn(tile);
        }

        public override bool IsSameKindOfTarget(Tile tile)
        {
            return tile is IcecreamTile;
        }

        //-----------------------------------------------------------------
        // Local Methods.
        //-----------------------------------------------------------------
        /// <summary>
        /// 도달경로 해당 셀 포함하지 않음, Vent를 찾지못했다면 0을 돌려준다.
        /// </summary>
        public int GetPathCountToVent(PointI cell)
        {
            // Moves one cell at a time in the gravity direction for at most 29 steps; the first
            // blocked cell or cell outside the active area ends the walk with 0. For example, with
            // a vent two cells along the gravity direction from cell, step 1 lands on a plain cell
            // and step 2 on the vent, so the result is 2.
            var current = cell;
            for (int i = 1; i < 30; i++)
            {
                current = gravity.GetGravityDir(current);
                if (stageData.IsBlocked(current) || !grid.IsInsideActiveArea(current))
                {
                    return 0;
                }

                if (stageData.VentCells.Contains(current))
                {
                    return i;
                }
            }

            return 0;
        }

        protected override void OnDropEnd()
        {
            // The fall sound plays only when the tile did not reach a vent, since reaching one
            // plays its own sound.
            if (!CheckOnVent())
            {
                SoundModule.PlaySound("IcecreamFall");
            }
        }

        protected override void OnSwapped()
        {
            CheckOnVent();
        }

        private bool CheckOnVent()
        {
            // An inactive cell never counts as reaching a vent, even if it is listed among the
            // vent cells.
            if (!grid.IsActive(Cell))
            {
                return false;
            }

            if (stageData.VentCells.Contains(Cell))
            {
                Exile(this, DestroyAnimation.None);
                SoundModule.PlaySound("IcecreamReach");
                return true;
            }

            return false;
        }
    }
}
