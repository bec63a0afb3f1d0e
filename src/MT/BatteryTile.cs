/*
 * Battery tile that cannot be destroyed and carries one looping light effect at a time.
 * WaitingEffect starts a first loop at a given cell, LinkedEffect swaps it for a second loop at
 * the tile's own Cell, and cleanup despawns whichever loop is live. A Wire.TurnOnBattery message
 * for its cell sets turnedOn, which Setup resets for a pooled tile.
 */
using Melvezo;
using UnityEngine;

namespace MT
{
    public class BatteryTile : Tile, IResettableEntity
    {
        private FXPlayer loop;
        private bool turnedOn;

        /// <summary>
        /// Scale for both light effects; LinkedEffect also applies it to the round_light_01 child
        /// on X and Z.
        /// </summary>
        private const float FX_SCALE = 1.23f;
        /// <summary>
        /// Upward offset in cell units, added before the cell is converted to world space, so the
        /// light sits slightly above the cell.
        /// </summary>
        private const float FX_Y = 0.12f;

        [PrefabPool("Stage/TileView", "2DRoot/Stage")]
        public override TileView View { get; protected set; }

        public bool Setup()
        {
            BeginSetup();

            OnSetup();

            Cell = Coordinates.INVALID_CELL;
            SetHitCase(HitType.A);
            SetMoveType(MoveType.A);
            isInvincible = true;

            View.SetSprite("Tile/battery");
            View.SetSortingOrder(StageSortingOrder.Tile);

            Animator = EntityPool<TileAnimator>.Spawn(this);

            Fsm.Setup(this, Tile.State.Unplaced);

            turnedOn = false;

            return EndSetup();
        }

        protected override void OnCleanup()
        {
            base.OnCleanup();

            // Despawning and nulling loop keeps a pooled tile from carrying an effect into its
            // next Setup.
            if (loop != null)
            {
                loop.Despawn();
                loop = null;
            }

            Fsm.Cleanup(false);

            EntityPool<TileAnimator>.Despawn(ref Animator);
        }

        [Handler]
        void Handler(Wire.TurnOnBattery msg)
        {
            // Only the first message for this tile's cell counts; later ones and other cells are
            // ignored.
            if (!turnedOn && msg.Cell == Cell)
            {
                turnedOn = true;
            }
        }

        public static BatteryTile Spawn()
        {
            return EntityPool<BatteryTile>.Spawn();
        }

        public static void Despawn(BatteryTile tile)
        {
            EntityPool<BatteryTile>.Despawn(tile);
        }

        public override bool IsSameKindOfTarget(Tile tile)
        {
            return tile is BatteryTile;
        }

        public override bool Deploy(PointI cell)
        {
            return base.Deploy(cell);
        }

        public void WaitingEffect(PointI cell)
        {
            // Uses the cell argument, not Cell, so it can run before the tile is placed.
            loop = FXPlayer.Spawn("FX/Prefab/Fx_consent_light_01", Coordinates.CellToWorld(cell.ToVector2() + new Vector2(0f, FX_Y)), 0f, FX_SCALE, "2DRoot");
            loop.Run();
        }

        public void LinkedEffect()
        {
            // The waiting loop is removed first so only one looping effect exists per tile.
            if (loop != null)
            {
                loop.Despawn();
                loop = null;
            }

            loop = FXPlayer.Spawn("FX/Prefab/Fx_consent_light_02", Coordinates.CellToWorld(Cell.ToVector2() + new Vector2(0f, FX_Y)), 0f, FX_SCALE, "2DRoot");
            if (loop.Fx != null)
            {
                var round = loop.Fx.Find("round_light_01");
                if (round)
                {
                    round.SetLocalScaleX(FX_SCALE);
                    round.SetLocalScaleZ(FX_SCALE);
                }
            }

            loop.Run();
        }
    }
}
