/*
 * Defines the basic colored tile. Setup stores the color, draws its sprite and starts the state
 * machine as Unplaced, and OnCleanup releases the state machine and the animator. Matching treats
 * a color tile and a gift box of the same color as one kind, and also accepts a
 * ContainableOverlayTile that holds this color. IsCollectingTile asks each ColorObjective in the
 * entity system whether it is collecting this tile.
 */
using UnityEngine;
using Melvezo;

namespace MT
{
    public class ColorTile : Tile, IResettableEntity<TileColor>
    {
        public TileColor TileColor { get; private set; }

        [PrefabPool("Stage/TileView")]
        public override TileView View { get; protected set; }

        public bool Setup(TileColor tileColor)
        {
            BeginSetup();
            OnSetup();

            Cell = Coordinates.INVALID_CELL;
            SetHitCase(HitType.B);
            SetMoveType(MoveType.C);
            SetTapSound("ElementTap");

            TileColor = tileColor;
            View.SetSprite(tileColor);
            View.SetSortingOrder(StageSortingOrder.Tile);

            Animator = EntityPool<TileAnimator>.Spawn(this);
            Animator.OverrideScale = 0.95f;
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
        // Abstract Extends
        //-----------------------------------------------------------------
        public static ColorTile Spawn(TileColor tileColor)
        {
            return EntityPool<ColorTile>.Spawn(tileColor);
        }

        public static void Despawn(ColorTile colorTile)
        {
            EntityPool<ColorTile>.Despawn(colorTile);
        }

		public override bool IsMatchable(Tile tile)
		{
			// Matching is refused while the tile is in the Drop state, so a falling tile cannot
			// join a match.
			if (CurrentState == State.Drop)
			{
				return false;
			}

            var containableTile = tile as ContainableOverlayTile;
            return IsSameKindOfTarget(tile) ||
                containableTile != null && containableTile.ContainsColorTile(this.TileColor);
		}

		public override bool IsSameKindOfTarget(Tile tile)
		{
            // A ColorTile and a GiftBoxTile with the same TileColor count as the same kind; any
            // other tile type gives false.
            var colorTile = tile as ColorTile;
            if (colorTile != null)
            {
                return colorTile.TileColor == TileColor;
            }
            
            var giftBoxTile = tile as GiftBoxTile;
            return giftBoxTile != null && giftBoxTile.TileColor == this.TileColor;
		}

        protected override void OnDropEnd()
        {
            SoundModule.PlaySound("ElementFall");
        }

        protected override bool IsCollectingTile()
        {
            // Stops at the first ColorObjective that collects this tile. Objectives of other types
            // are skipped, and if none is collecting it the result is false.
            foreach (var objective in EntitySystem.Enumerable<Objective>())
            {
                var colorObjective = objective as ColorObjective;
                if (colorObjective != null)
                {
                    if (colorObjective.IsCollectingTile(this))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
