/*
 * Balloon tile with levels that plays a ribbon effect each time it loses a level. When it is
 * finally destroyed, it plays a hit effect at the start of destruction and spawns a BalloonBomb on
 * its cell at the end.
 */
using Melvezo;
using UnityEngine;

namespace MT
{
    public class BombBalloonTile : LevelTile, IResettableEntity<int>, IBombSpawnable
    {
        private FXPlayer changeFx;

        /// <summary>
        /// Lifetime in seconds given to the ribbon one-shot effect.
        /// </summary>
        private static readonly float CHANGE_FX_TIME = 1f;

        [PrefabPool("Tile/BombBalloonTile", "2DRoot/Stage")]
        public override TileView View { get; protected set; }

        public bool Setup(int level)
        {
            BeginSetup();

            OnSetup();

            Cell = Coordinates.INVALID_CELL;
            SetHitCase(HitType.E);
            SetMoveType(MoveType.A);

            SetTapTremble(true);
            SetTapSound("BalloonTap");
            SetDestroySound("BalloonBombDestroy");
            SetHitSound("BalloonDestroy");

            Level = level;
            UpdateLevelSprite();
            View.SetSortingOrder(StageSortingOrder.Tile);

            Animator = EntityPool<TileAnimator>.Spawn(this);

            Fsm.Setup(this, Tile.State.Unplaced);

            FixedDestoryAnimation = DestroyAnimation.Manual;

            return EndSetup();
        }

        protected override void OnCleanup()
        {
            base.OnCleanup();

            // Only drops the reference; the one-shot effect is left to finish on its own lifetime.
            changeFx = null;
        }

        public static BombBalloonTile Spawn(int level = 1)
        {
            return EntityPool<BombBalloonTile>.Spawn(level);
        }

        public static void Despawn(BombBalloonTile tile)
        {
            EntityPool<BombBalloonTile>.Despawn(tile);
        }

        public override bool IsSameKindOfTarget(Tile tile)
        {
            return tile is BombBalloonTile;
        }

        protected override void OnDestroyedBegin()
        {
            FXPlayer.PlayOneShot("FX/Prefab/Fx_balloon_hit_02", Coordinates.CellToWorld(Cell), 1f, 0f, 1.2f);
        }

        protected override void OnDestroyedEnd()
        {
            // The balloon passes itself as the source and its Cell as the position of the bomb
            // that replaces it.
            Bomb<BalloonBomb>.Spawn(this, Cell);
        }

        protected override void OnLevelDown()
        {
            // Each lost level plays the ribbon effect at the tile's current world position.
            PlayChangeFx(Coordinates.CellToWorld(Cell));
        }

        private void PlayChangeFx(UnityEngine.Vector3 vec, string parent = "2DRoot")
        {
            changeFx = FXPlayer.PlayOneShot("FX/Prefab/Fx_balloon_ribbon_hit_02", vec, CHANGE_FX_TIME, 0, 1.2f, parent);
            if (changeFx != null)
            {
                // Clears the field when the player is cleaned up, so changeFx never points at a
                // despawned and possibly reused effect player.
                changeFx.SetActionOnCleanup(() =>
                {
                    changeFx = null;
                });
            }
        }
    }
}
