/*
 * Defines a pooled tile that never matches, counts only other coffee tiles as its own kind, and
 * plays a hit effect at its cell when its destruction begins. Setup sets the hit case, sounds and
 * view, spawns a TileAnimator bound to the tile and starts its state machine as Unplaced.
 * OnCleanup undoes this in reverse order: base cleanup, then the state machine, then returning the
 * animator to its pool.
 */
using UnityEngine;
using Melvezo;

namespace MT
{
    public class CoffeeTile : Tile, IResettableEntity
    {
        [PrefabPool("Stage/TileView")]
        public override TileView View { get; protected set; }

        public bool Setup()
        {
            BeginSetup();
            OnSetup();

            FixedDestoryAnimation = Tile.DestroyAnimation.Fade;

            Cell = Coordinates.INVALID_CELL;
            SetHitCase(HitType.E);
            SetMoveType(MoveType.A);
            SetTapSound("CoffeeTap");
            SetDestroySound("CoffeeDestroy");

            View.SetSprite("0alpha");

            Animator = EntityPool<TileAnimator>.Spawn(this);

			Fsm.Setup(this, State.Unplaced);

            FixedDestoryAnimation = Tile.DestroyAnimation.Manual;

            return EndSetup();
        }

		protected override void OnCleanup()
		{
			base.OnCleanup();
			Fsm.Cleanup();

            EntityPool<TileAnimator>.Despawn(ref Animator);
		}

        //-----------------------------------------------------------------
        // Abstract Extends
        //-----------------------------------------------------------------
        public new static CoffeeTile Spawn()
        {
            return EntityPool<CoffeeTile>.Spawn();
        }

        public new static void Despawn(CoffeeTile tile)
        {
            EntityPool<CoffeeTile>.Despawn(tile);
        }

		/// <summary>
		/// Returns false for every tile, so a coffee tile never takes part in a match.
		/// </summary>
		public override bool IsMatchable(Tile tile)
		{
			return false;
		}

        protected override void OnDestroyedBegin()
        {
            FXPlayer.PlayOneShot("FX/Prefab/Fx_coffee_hit_01", Coordinates.CellToWorld(Cell), 1.0f, 0.0f, 1.2f, "2DRoot");
        }

		public override bool IsSameKindOfTarget(Tile tile)
		{
			return tile is CoffeeTile;
		}
    }
}
